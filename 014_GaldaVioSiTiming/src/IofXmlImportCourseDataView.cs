/*
 * Imports course data from an IOF XML or zip file into the current event. DelayedBuild creates the
 * input controls once. OpenViewShowData adapts them to the event: for relays it hides the
 * class-import choice and uses a relay start precedence, and it replaces that default with any
 * precedence that the event's existing start controls share. ReadFile validates the view and asks
 * the confirmation questions from ReadQuestions. It then runs ImportCourseData in a background
 * process, shows the returned report and triggers an event recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.IofXmlImportExport;
using GaldaVio.WinBase;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming
{
	public class IofXmlImportCourseDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
	{
		TextBoxBrowseFile filename;
		DropDownList<ClassesImport> classesImport;
		DropDownList<CoursePlanningSoftware> coursePlanningSoftware;
		TimePrecedenceEditor<DataTableCacheGetEvent> startTimePrecedence;
		LogWindowReportable log;

		public IofXmlImportCourseDataView(SiTiming application, View parentView) :
			base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			this.filename = new TextBoxBrowseFile(this, true);
			this.filename.Label = "Filename";
			this.filename.SetFileExtension(new string[] {".xml", ".zip"});

			this.classesImport = new DropDownList<ClassesImport>(this);
			// The blank option means no mode is preselected. OpenViewShowData marks the list
			// required whenever it is visible, so a non-relay user has to pick a mode.
			this.classesImport.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.classesImport.Label = "Classes Import Type";
			List<DropDownList<ClassesImport>.DropDownListData> classesImportData = new List<DropDownList<ClassesImport>.DropDownListData>();
			// Each option's text comes from ClassImportModeToString, so the user sees an
			// explanation next to the mode name.
			foreach(ClassesImport mode in Enum.GetValues(typeof(ClassesImport)))
			{
				classesImportData.Add(new DropDownList<ClassesImport>.DropDownListData(this.ClassImportModeToString(mode), mode));
			}
			this.classesImport.Data = classesImportData.ToArray();

			this.coursePlanningSoftware = new DropDownList<CoursePlanningSoftware>(this);
			this.coursePlanningSoftware.Label = "Course Planning Software";
			this.coursePlanningSoftware.SetDataDirect((CoursePlanningSoftware[])Enum.GetValues(typeof(CoursePlanningSoftware)));

			this.startTimePrecedence = new TimePrecedenceEditor<DataTableCacheGetEvent>(this);

			Button buttonImport = new Button(this);
			buttonImport.SetAction(WinAction.ReadFile);

			this.log = new LogWindowReportable(this);
		}

		/// <summary>
		/// Returns the formatted enum name, plus an explanatory suffix for the three modes named in
		/// the switch. Any other member, such as CreateClassWithCourseName, gets only the formatted
		/// name.
		/// </summary>
		string ClassImportModeToString(ClassesImport mode)
		{
			string str = CommonFunctions.FormatEnumName(mode.ToString());

			switch(mode)
			{
				case ClassesImport.CreateDefaultClasses:
					str += " (This will create a class with the same name as the course - use this option if you are running an event which is course based)";
					break;
				case ClassesImport.ImportFromFile:
					str += " (This will use create classes present in the file which the course planner has put in to the course planning software)";
					break;
				case ClassesImport.DoNotCreateClasses:
					str += " (This will create no classes at all - you must create them manually after import)";
					break;
			}

			return str;
		}

		protected override Action[] Actions
		{
			get
			{
				// Extends the base actions with the application's IOF XML schema actions; the
				// Gaffles import view does the same.
				List<Action> actions = new List<Action>(base.Actions);

				actions.AddRange(this.Application.IofXmlSchemaActions);

				return actions.ToArray();
			}
		}

		public override string GetName()
		{
			return "Import XML Courses";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event thisEvent = this.DataTableCacheGet.Event;

			// Relay events hide the class choice because ReadFile ignores it for relays and always
			// uses CreateClassWithCourseName.
			this.classesImport.Visible = !thisEvent.IsRelay;
			this.classesImport.Required = this.classesImport.Visible;

			// Set default precedence
			if(thisEvent.IsRelay)
			{
				this.startTimePrecedence.Value = TimePrecedenceHelper.RelayDefaultStartPrecedenceOrder();
			}
			else
			{
				this.startTimePrecedence.Value = new[] {TimePrecedenceHelper.CreatePunchingPrecedence(CourseControlConfig.TimePrecedencePriority.Never)};
			}

			// Gathers the start control of every variant of every course in the event, skipping
			// variants that have none.
			List<CourseControl> startControls = new List<CourseControl>();
			foreach(Course crs in Course.GetCoursesForEvent(thisEvent))
			{
				foreach(CourseVariant variant in crs.Variants)
				{
					CourseControl startControl = variant.StartControl;
					if(startControl != null)
					{
						startControls.Add(startControl);
					}
				}
			}

			// When the start controls share a precedence, it overrides the default set above. When
			// the result is null, the relay or non-relay default stays.
			CourseControlConfig.CourseControlTimePrecedence[] commonPrecedence = TimePrecedenceHelper.CommonPrecedence(startControls.ToArray());
			if(commonPrecedence != null)
			{
				this.startTimePrecedence.Value = commonPrecedence;
			}
		}

		protected override bool ExtraValidation()
		{
			// ok accumulates, so base validation always runs and a failing precedence editor still
			// marks the view invalid.
			bool ok = base.ExtraValidation();

			if(!this.startTimePrecedence.Validate(0, true))
			{
				ok = false;
			}

			return ok;
		}

		/// <summary>
		/// Always contains the plain confirmation question, followed by up to two warnings about
		/// the chosen start precedence, each checked with argument 0.
		/// </summary>
		MultipleQuestion[] ReadQuestions
		{
			get
			{
				Event thisEvent = this.DataTableCacheGet.Event;

				List<MultipleQuestion> questions = new List<MultipleQuestion>();
				questions.Add(new MultipleQuestion("Do you want to proceed with the import?", true, null, null));
				if(CourseControl.AllocatedStartTimesWarning(thisEvent, 0, this.startTimePrecedence.Value))
				{
					questions.Add(new MultipleQuestion("Event is set to use Allocated Start Times but Start Time Precedence does not include Allocated. Continue?", true, null, null));
				}
				if(CourseControl.RelayStartPrecedenceWarning(thisEvent, 0, this.startTimePrecedence.Value))
				{
					questions.Add(new MultipleQuestion("Start Time Precedence does not include both Relay Mass and Prior Leg Finish. Continue?", true, null, null));
				}

				return questions.ToArray();
			}
		}

		public void ReadFile()
		{
			if(this.ValidateView())
			{
				// The import runs only after the questions are answered. result is assigned in the
				// background delegate and read in the completion delegate. Exceptions from the
				// background work go to LogException.
				this.Application.MultipleQuestions(this.ReadQuestions, delegate
				{
					IReportable result = null;
					this.Application.BackgroundProcess(this.GetName(),
						delegate
						{
							ClassesImport classImports;
							// For relays this overrides whatever the hidden dropdown holds.
							if(this.DataTableCacheGet.Event.IsRelay)
							{
								classImports = ClassesImport.CreateClassWithCourseName;
							}
							else
							{
								classImports = this.classesImport.Value;
							}

							result = IofXmlImportExport.ImportCourseData(this.Application, this.DataTableCacheGet.Event, this.filename.Value, classImports,
								this.coursePlanningSoftware.Value, this.startTimePrecedence.Value);
						}, delegate
						{
							this.log.ShowReport(result);

							// Recalculation runs after the report is shown, so imported courses
							// are reflected in the event's checks.
							Recalculator.RecalcCheckEvent(this, null);
						}, this.Application.LogException);
				});
			}
		}
	}
}
