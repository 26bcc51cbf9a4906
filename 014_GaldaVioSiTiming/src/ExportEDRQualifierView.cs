/*
 * Exports race results for the selected course classes to an Excel workbook with one row per
 * result, under a fixed ten-column header. DelayedBuild creates the controls, and OpenViewShowData
 * fills them from the current event. WriteFile validates the view and asks for confirmation. It
 * then walks each chosen class's results, builds a row of cells by column index, and saves the
 * sheet to the chosen .xlsx path. Course choice is limited by CourseAllowed through the selection
 * helper.
 */
using System;
using System.Collections.Generic;

using OfficeOpenXml.Style;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.SiTimingBase.SocialMedia;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ExportEDRQualifierView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ICourseTypeRestrictedView
	{
		// Constants

		private const string EmailCustomFieldName = "EmailAddress";


		// Controls

		private TextBoxBrowseFile file;
		/// <summary>
		/// Optional selection that decides which membership number goes into the UCI ID column;
		/// with nothing selected that column stays empty.
		/// </summary>
		private DropDownList<MembershipTypeConfig> membershipType;
		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
		private CourseClassMultiSelectControl courseClasses;

		// Constructors
		
		public ExportEDRQualifierView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}
		
		// Others

		protected override void DelayedBuild()
		{
			this.file = new TextBoxBrowseFile(this, false);
			this.file.Label = "File";
			this.file.SetFileExtension(".xlsx");

			this.membershipType = new DropDownList<MembershipTypeConfig>(this);
			this.membershipType.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.membershipType.Required = false;
			this.membershipType.Label = "Membership Type";

			this.courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
			// Only courses for which CourseAllowed returns true are offered for selection.
			this.courseClassSelectionHelper.AppliesDelegate = CourseAllowed;

			this.courseClasses = new CourseClassMultiSelectControl(this, this.courseClassSelectionHelper, true);

			Button button = new Button(this);
			button.SetAction(WinAction.WriteFile);
		}

		public override string GetName()
		{
			return "EDR Qualifier";
		}

		/// <summary>
		/// Admits a course only when it uses stages.
		/// </summary>
		public bool CourseAllowed(Course course)
		{
			return course.UseStages;
		}

		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
		{
			get
			{
				return this.DataTableCacheGet;
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			List<DropDownList<MembershipTypeConfig>.DropDownListData> controlData = new List<DropDownList<MembershipTypeConfig>.DropDownListData>();

			foreach (MembershipTypeConfig data in this.DataTableCacheGet.Event.CombinedEvent.MembershipTypes)
			{
				controlData.Add(new DropDownList<MembershipTypeConfig>.DropDownListData(data.Name, data));
			}

			this.membershipType.Data = controlData.ToArray();

			// The drop-down is hidden when the event defines no membership types; with exactly one
			// type, that type is preselected.
			this.membershipType.Visible = controlData.Count > 0;

			if (controlData.Count == 1)
			{
				this.membershipType.Value = controlData[0].Data;
			}

			// The multi-select was built on this helper, so courses are fetched through the helper
			// before the control is configured.
			this.courseClassSelectionHelper.GetCourses();
			this.courseClasses.Configure();
		}

		public void WriteFile()
		{
			// The export runs only when validation passes and the user answers the question.
			if (ValidateView())
			{
				Application.ShowQuestion("Export " + GetName() + "?", delegate
				{
					CSVPlus result = new CSVPlus("Sheet1", 10);

					result.AddLine("UCI ID", "First Name", "Surname", "Nationality", "Category", "Position", "Overall Time", "Gender", "Date of birth", "Email address");

					foreach (var courseClass in this.courseClasses.Value)
					{
						foreach (EntryEvent entry in EntryEvent.GetResults(courseClass).ReturnValue)
						{
							// The array is sized to the header's column count, so indexes 0 to 9
							// follow the header order; any cell not assigned stays null.
							CSVPlus.Cell[] cells = new CSVPlus.Cell[result.ColumnCount];

							cells[4] = new CSVPlus.Cell(courseClass.Name);

							if (entry.Position != null && entry.Position.GotResult)
							{
								cells[5] = new CSVPlus.Cell(entry.Position.PositionOrdinal);
							}

							// A disqualified entry shows its reason in the Overall Time column
							// instead of a time.
							if (entry.Result.Disq)
							{
								cells[6] = new CSVPlus.Cell(entry.Result.DisqReason);
							}
							else if (entry.Result.TotalTime != null)
							{
								cells[6] = new CSVPlus.Cell(entry.Result.TotalTime.Value, "[MM]:SS.00");
							}

							if (courseClass.Event.CombinedEvent.UseCountry)
							{
								cells[3] = new CSVPlus.Cell(entry.Entry.Country);
							}

							// The email comes first from the entry's custom field; an email-type
							// social media account found later replaces it.
							cells[9] = new CSVPlus.Cell(entry.Entry.GetManualValueAsString(TimeFormatType.Display, ManualValuePrototype.CustomFieldName(EmailCustomFieldName)));


							// Only the first competitor supplies name, date of birth, gender,
							// social media email and membership number. Entries with no
							// competitors get only category, position, time, country and the
							// custom-field email.
							if (entry.Entry.Competitors.Length > 0)
							{
								if (courseClass.Event.CombinedEvent.NameStyleType.UseCompetitorNames)
								{
									cells[1] = new CSVPlus.Cell(entry.Entry.Competitors[0].ForenameSurname.Forename);
									cells[2] = new CSVPlus.Cell(entry.Entry.Competitors[0].ForenameSurname.Surname);
								}

								if (courseClass.Event.CombinedEvent.UseGenderDOB)
								{
									if (entry.Entry.Competitors[0].DateOfBirth != null)
									{
										cells[8] = new CSVPlus.Cell(entry.Entry.Competitors[0].DateOfBirth.Value, "yyyy-mm-dd");
									}
									if (entry.Entry.Competitors[0].Gender != null)
									{
										// Gender values other than Male and Female leave the
										// Gender cell unset.
										switch (entry.Entry.Competitors[0].Gender.Value)
										{
											case Gender.Male:
												cells[7] = new CSVPlus.Cell("Male");
												break;

											case Gender.Female:
												cells[7] = new CSVPlus.Cell("Female");
												break;
										}
									}
								}

								foreach (SocialMediaField socialMedia in entry.Entry.Competitors[0].SocialMedia)
								{
									// Fields with no recognised type are skipped, and the loop
									// stops at the first email-type account.
									if (socialMedia.TypeAsType == null)
									{
										continue;
									}

									if (socialMedia.TypeAsType == SocialMediaType.EMail)
									{
										cells[9] = new CSVPlus.Cell(socialMedia.AccountId);
										break;
									}
								}

								if (this.membershipType.ValueSelected)
								{
									cells[0] = new CSVPlus.Cell(entry.Entry.Competitors[0].GetMembershipNumber(this.membershipType.Value));
								}
							}

							result.AddLine(cells);
						}
					}

					// The save runs inside the confirmation callback, so no file is written when
					// the user declines.
					CSVPlus.SaveExcelFile(this.file.Value, result);
				});
			}
		}

		private void ShowMessage()
		{
			Application.ShowMessage("File created.");
		}
	}
}
