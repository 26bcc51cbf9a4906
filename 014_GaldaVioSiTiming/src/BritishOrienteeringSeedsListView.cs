/*
 * Builds a seeds list from a ranking CSV. Each row with gender M or F, a numeric birth year and a
 * positive score goes into an age-and-gender division for the chosen event year. Each division's
 * rows are then sorted by score, and the top N are written to a five-column CSV. The controls are
 * made in DelayedBuild, given defaults when the view opens, and read by WriteFile when the Write
 * File button runs; ScoreColumnToUse picks the input column that both ranks the rows and is
 * written out.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GaldaVio.Base;
using GaldaVio.Constants;
using RalteRel = GaldaVio.SiTiming.SiTiming;
using RalteRelDatabase = GaldaVio.SiTimingBase.SiTimingDatabase;

namespace GaldaVio.SiTiming {
	public class BritishOrienteeringSeedsListView : View<RalteRel, RalteRelDatabase, DataTableCacheGetSingleton>, IWriteFileView {
		enum ScoreToUse {
			Total,
			ContributingScoreAverage
		}

		/// <summary>
		/// Zero-based indices into each row of the 15-column input; the positions not named here
		/// are not read.
		/// </summary>
		static class Column {
			public const int LastName = 1;
			public const int FirstName = 2;
			public const int Club = 3;
			public const int DateOfBirthYear = 4;
			public const int Gender = 5;
			public const int TotalScore = 7;
			public const int ContributingScoreAverage = 14;
		}

		/// <summary>
		/// Positions in the output row made by CSV( 5 ).
		/// </summary>
		static class OutputColumn {
			public const int FirstName = 0;
			public const int LastName = 1;
			public const int Division = 2;
			public const int Club = 3;
			public const int Ranking = 4;
		}

		CsvControl inputFile;
		TextBoxInteger seedsPerAgeClass;
		TextBoxInteger yearOfEvent;
		DropDownList<ScoreToUse> scoreToUse;
		CsvControl outputFile;

		/// <summary>
		/// Turns the drop-down choice into the input column used for filtering, sorting and the
		/// written Ranking; the default branch is reached only by a value outside the enum.
		/// </summary>
		int ScoreColumnToUse {
			get {
				switch (scoreToUse.Value) {
					case ScoreToUse.Total:
						return Column.TotalScore;
					case ScoreToUse.ContributingScoreAverage:
						return Column.ContributingScoreAverage;
					default:
						throw new InvalidOperationException( "Unknown score to use!" );
				}
			}
		}

		public BritishOrienteeringSeedsListView( RalteRel application, View parentView ) : base( application, parentView, false ) {
		}

		protected override void DelayedBuild() {
			inputFile = new CsvControl( this, true );
			inputFile.Label = "Input";
			seedsPerAgeClass = new TextBoxInteger( this );
			seedsPerAgeClass.Label = "Seeds per Age Class";
			yearOfEvent = new TextBoxInteger( this );
			yearOfEvent.Label = "Year of Event";
			scoreToUse = new DropDownList<ScoreToUse>( this );
			// Clearing the list falls back to the first value, Total, so ScoreColumnToUse always
			// has a choice to map.
			scoreToUse.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			scoreToUse.Label = "Ranking Score to Use";
			scoreToUse.SetDataDirect( (ScoreToUse[]) Enum.GetValues( typeof( ScoreToUse ) ) );
			outputFile = new CsvControl( this, false );
			outputFile.Label = "Output";
			Button button = new Button( this );
			button.SetAction( WinAction.WriteFile );
		}

		public override String GetName() {
			return "British Orienteering Seeds List";
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			// These defaults are applied on every open, so values entered earlier are replaced by
			// 20 seeds and the current year.
			seedsPerAgeClass.Value = 20;
			yearOfEvent.Value = DateTime.Now.Year;
		}

		public void WriteFile() {
			if ( ValidateView() ) {
				try {
					// Divisions are worked out as at 1 January of the event year, and each birth
					// date below is built on that same month and day, so only the birth year
					// matters.
					Date yearStart = new Date( yearOfEvent.Value.Value, 1, 1 );
					CategoryType categories = CategoryType.GetCategoryType( CategoryTypeConfigHelper.CreateOrienteeringConfig( false, false ), 6 );

					Dictionary<String, List<String[]>> divisionToCompetitors = new Dictionary<String, List<String[]>>();
					foreach ( String[] fields in inputFile.Read( 15, true ).Lines ) { //15 columns in input file. Want to read all or nothing.
						if ( fields[ Column.Gender ] == "M" || fields[ Column.Gender ] == "F" ) {
							int dobYear;
							if ( int.TryParse( fields[ Column.DateOfBirthYear ], out dobYear ) ) {
								// A null or empty division means the category type has no division
								// for that gender and age, and the row is dropped.
								String genderedDivision = categories.CategoryFromGenderDateOfBirth( yearStart, fields[ Column.Gender ] == "M" ? Gender.Male : Gender.Female, new Date( dobYear, yearStart.Month, yearStart.Day ) );
								if ( !String.IsNullOrEmpty( genderedDivision ) ) {
									decimal value;
									if ( decimal.TryParse( fields[ ScoreColumnToUse ], out value ) && value > 0 ) {//Entries without a positive score are not seeded.
										if ( !divisionToCompetitors.ContainsKey( genderedDivision ) ) {
											divisionToCompetitors.Add( genderedDivision, new List<String[]>() );
										}
										divisionToCompetitors[ genderedDivision ].Add( fields );
									}
								}
							}
						}
					}

					CSV csv = new CSV( 5 );
					// Output follows the order of ValidCategories, so a division filled above but
					// not listed there is not written.
					foreach ( String genderedDivision in categories.ValidCategories ) {
						if ( divisionToCompetitors.ContainsKey( genderedDivision ) ) {
							String[][] fieldsForDivision = divisionToCompetitors[ genderedDivision ].ToArray();
							// Parsing again cannot fail here, because a row only reached a list
							// after decimal.TryParse succeeded on the same column.
							Array.Sort( fieldsForDivision, ( x, y ) => -decimal.Parse( x[ ScoreColumnToUse ] ).CompareTo( decimal.Parse( y[ ScoreColumnToUse ] ) ) ); //Highest score first.
							// Writes at most the seeds count per division: with 20 seeds, a
							// division of 35 entries gives 20 lines and one of 3 entries gives 3.
							for ( int f = 0; f < Math.Min( fieldsForDivision.Length, seedsPerAgeClass.Value.Value ); f++ ) {
								String[] line = csv.CreateLineTemplate();
								line[ OutputColumn.FirstName ] = fieldsForDivision[ f ][ Column.FirstName ];
								line[ OutputColumn.LastName ] = fieldsForDivision[ f ][ Column.LastName ];
								line[ OutputColumn.Division ] = genderedDivision;
								line[ OutputColumn.Club ] = fieldsForDivision[ f ][ Column.Club ];
								line[ OutputColumn.Ranking ] = fieldsForDivision[ f ][ ScoreColumnToUse ];
								csv.AddLine( line );
							}
						}
					}
					outputFile.Save( csv );
					Application.ShowMessage( "File written." );
				} catch ( Exception e ) {
					Application.LogException( e );
				}
			}
		}
	}
}
