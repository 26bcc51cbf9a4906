/*
 * Base for views that import or export complex-scoring test data. It requires the ComplexScoring
 * licence, provides an offset time box and defines the column layout of the data. OffsetTime adds
 * the offset on import and subtracts it on export, so one offset value shifts times in both
 * directions.
 */
using System;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public abstract class ImportExportComplexScoringTestDataViewBase
			: View<SiTiming>, ILicenceRestrictedView
	{
		protected const StationMode BlankMode = StationMode.Control;

		TextBoxTime offset;
		
		public ImportExportComplexScoringTestDataViewBase(SiTiming application,
				View parentView)
				: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			offset = new TextBoxTime(this);
			offset.Label = "Offset";
		}
		
		protected abstract bool IsImport
		{
			get;
		}

		public LicenceDetails.Products
				LicenceProductRequired()
		{
			return LicenceDetails.Products.ComplexScoring;
		}
		
		/// <summary>
		/// Example: an offset of 00:05 turns 10:00 into 10:05 on import and into 09:55 on export.
		/// The offset box must hold a value.
		/// </summary>
		protected TimeSpan OffsetTime(TimeSpan timeIn)
		{
			if (IsImport)
			{
				return timeIn + offset.Value.Value;
			}
			return timeIn - offset.Value.Value;
		}
		
		protected class Columns : ColumnsBase
		{
			/// <summary>
			/// Columns are created in this order: bib, notes and card, then maxPunches groups of
			/// three punch columns.
			/// </summary>
			public Columns(int maxPunches)
					: base(false)
			{
				BibNumber = new Column(this.columns);
				Notes = new Column(this.columns);
				CardNumber = new Column(this.columns);
				Punches = new RepeatingColumnPattern(this.columns, maxPunches, 3);
			}

			public Column BibNumber
			{
				get;
				private set;
			}

			public Column Notes
			{
				get;
				private set;
			}

			public Column CardNumber
			{
				get;
				private set;
			}

			public RepeatingColumnPattern Punches
			{
				get;
				private set;
			}

			/// <summary>
			/// A punch column is titled by its place in its three-column group: 0 Code, 1 Mode, 2
			/// Time. All other columns keep the base title.
			/// </summary>
			protected override string ColumnTitle(Column col)
			{
				string text = base.ColumnTitle(col);
				if (this.Punches.ContainsColumnNo(col.Number))
				{
					switch (this.Punches.GetPointersFromColumnNumber(col.Number).PatternPtr)
					{
						case 0:
							text = "Code";
							break;
						case 1:
							text = "Mode";
							break;
						case 2:
							text = "Time";
							break;
					}
				}
				return text;
			}
		}
		
	}
}
