/*
 * Shared screen for exporting participants as IOF XML, with subclasses for entries and start
 * times. BuildExtraControls is called from the base build and adds relay-class, course/class,
 * membership-type and inferred gender/date-of-birth controls. OpenViewShowData fills these from
 * the event before the base call configures them. Export gathers their values and hands them to
 * ExportParticipants, which each subclass maps to its own IofXmlImportExport call. Eventor exports
 * never offer the inferred gender option and must select exactly one membership type.
 */
namespace GaldaVio.SiTiming
{
	using System;
	using System.Collections.Generic;
	using GaldaVio.Base;
	using GaldaVio.WinBase;
	using GaldaVio.SiTimingBase;
	using GaldaVio.SiTimingBase.MembershipTypeConfig;

	public abstract class IofXmlExportParticipantViewBase : IofXmlExportViewBase
	{
		/// <summary>
		/// Passed to CourseClassMultiSelectControl; both subclasses shown pass false.
		/// </summary>
		private bool isResults;
		private CheckBoxList<RelayClass> relayClasses;
		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
		private CourseClassMultiSelectControl courseClasses;
		private CheckBoxList<MembershipTypeConfig> membershipTypes;
		private CheckBox attemptGenderDobFromCategory;

		/// <summary>
		/// Receives already-filtered selections. Relay classes are null for non-relay events, and
		/// the inferred gender/date-of-birth flag is false whenever the option is not offered.
		/// </summary>
		protected abstract IofXmlImportExport.XmlWithProcessingResult ExportParticipants(IofXmlImportExport.Version version, bool includeCombinedEventDetails, MembershipTypeConfig[] membershipTypes, ICourseClass[] selectedCourseClasses, RelayClass[] selectedRelayClasses, bool attemptGenderDobFromCategory, bool eventorVersion);
  
		public IofXmlExportParticipantViewBase(SiTiming application, View parentView, bool eventorVersion, bool isResults) : base(application, parentView, eventorVersion)
		{
			this.isResults = isResults;
		}

		protected override void BuildExtraControls()
		{
			relayClasses = new CheckBoxList<RelayClass>(this, CheckBoxListStyle.Vertical);
			relayClasses.Label = "Relay Classes";

			courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
			courseClasses = new CourseClassMultiSelectControl(this, courseClassSelectionHelper, isResults);

			membershipTypes = new CheckBoxList<MembershipTypeConfig>(this, CheckBoxListStyle.Vertical);
			membershipTypes.Label = "Membership Type(s)";
			
			attemptGenderDobFromCategory = new CheckBox(this);
		}

		protected override bool CanShowView()
		{
			var canShowView = base.CanShowView();
			var data = DataTableCacheGet;
			var theEvent = data.Event;
			if (!IofXmlImportExport.CanShowIofXmlView(theEvent.CombinedEvent))
			{
				canShowView = false;
			}

			return canShowView;
		}
		
		/// <summary>
		/// The controls are filled before base.OpenViewShowData, which sets the version and
		/// combined-event visibility and calls ConfigureControls. For non-relay events the relay
		/// list is empty and hidden.
		/// </summary>
		protected override void OpenViewShowData()
		{
			var data = DataTableCacheGet;
			var theEvent = data.Event;
			var relayClassesList = new List<CheckBoxList<RelayClass>.CheckBoxListData>();
			if (theEvent.IsRelay)
			{
				foreach (var relayClass in RelayClass.GetClassesForEvent(theEvent))
				{
					relayClassesList.Add(new CheckBoxList<RelayClass>.CheckBoxListData(relayClass.Name, relayClass, false));
				}
			}
			relayClasses.Data = relayClassesList.ToArray();
			relayClasses.Visible = theEvent.IsRelay;

			// The helper loads the courses before the multi-select control is configured from it.
			courseClassSelectionHelper.GetCourses();
			courseClasses.Configure();

			var membershipTypesList = new List<CheckBoxList<MembershipTypeConfig>.CheckBoxListData>();
			foreach (var membershipType in theEvent.CombinedEvent.MembershipTypes)
			{
				membershipTypesList.Add(new CheckBoxList<MembershipTypeConfig>.CheckBoxListData(membershipType.Name, membershipType, false));
			}
			membershipTypes.Data = membershipTypesList.ToArray();
			// The list is hidden when the event has no membership types. When there is exactly
			// one, it is preselected, so an Eventor export with one type passes the exactly-one
			// check without any ticking.
			membershipTypes.Visible = membershipTypesList.Count > 0;
			if (membershipTypesList.Count == 1)
			{
				membershipTypes.Value = new[] {membershipTypesList[0].Data};
			}

			attemptGenderDobFromCategory.Visible = CanOfferAttemptGenderDobFromCategory;
			if (theEvent.CombinedEvent.CategoryType != null)
			{
				// The text names the category type's label. It is left unset when there is no
				// category type, and in that case the checkbox is also hidden.
				attemptGenderDobFromCategory.Text = "Create inferred Gender/Date of Birth from " + theEvent.CombinedEvent.CategoryType.Label + "?";
			}

			base.OpenViewShowData();
		}

		/// <summary>
		/// Locks every selection while the write timer runs, in addition to the base controls.
		/// </summary>
		protected override void ConfigureControls(bool running)
		{
			base.ConfigureControls(running);

			relayClasses.Enabled = !running;
			courseClasses.Enabled = !running;
			membershipTypes.Enabled = !running;
			attemptGenderDobFromCategory.Enabled = !running;
		}

		/// <summary>
		/// The option is offered only for non-Eventor exports where the combined event has a
		/// category type and does not already use gender and date of birth.
		/// </summary>
		private bool CanOfferAttemptGenderDobFromCategory
		{
			get
			{
				if (eventorVersion)
				{
					return false;
				}
				
				var theEvent = DataTableCacheGet.Event;

				return theEvent.CombinedEvent.CategoryType != null && !theEvent.CombinedEvent.UseGenderDOB;
			}
		}
 
		protected override bool ExtraValidation()
		{
			var valid = base.ExtraValidation();

			// For example, an Eventor export with two types ticked, or none, fails here.
			if (eventorVersion && membershipTypes.Value.Length != 1)
			{
				membershipTypes.ValidationError = "Eventor Export must select exactly one membership type.";
				valid = false;
			}

			return valid;
		}

		protected override IofXmlImportExport.XmlWithProcessingResult Export(IofXmlImportExport.Version version, bool includeCombinedEventDetails)
		{
			var theEvent = DataTableCacheGet.Event;
			// The checkbox value is used only when the option is offered; otherwise false is
			// passed.
			var the_attemptGenderDobFromCategory = false;
			if (CanOfferAttemptGenderDobFromCategory)
			{
				the_attemptGenderDobFromCategory = attemptGenderDobFromCategory.Value;
			}
			
			var the_relayClasses = theEvent.IsRelay ? relayClasses.Value : null;
			return ExportParticipants(version, includeCombinedEventDetails, membershipTypes.Value, courseClasses.Value, the_relayClasses, the_attemptGenderDobFromCategory, eventorVersion);
		}
	}

	public class IofXmlExportEntryListView : IofXmlExportParticipantViewBase
	{
		public IofXmlExportEntryListView(SiTiming application, View parentView, bool eventorVersion) : base(application, parentView, eventorVersion, false)
		{
		}

		protected override string ExportName
		{
			get { return "Entries"; }
		}
		
		protected override IofXmlImportExport.XmlWithProcessingResult ExportParticipants(IofXmlImportExport.Version version, bool includeCombinedEventDetails, MembershipTypeConfig[] membershipTypes, ICourseClass[] selectedCourseClasses, RelayClass[] selectedRelayClasses, bool attemptGenderDobFromCategory, bool eventorVersion)
		{
			return IofXmlImportExport.ExportEntryList(Application, DataTableCacheGet.Event, version, membershipTypes, selectedCourseClasses, selectedRelayClasses, attemptGenderDobFromCategory, eventorVersion, includeCombinedEventDetails);
		}
	}

	public class IofXmlExportStartListView : IofXmlExportParticipantViewBase
	{
		public IofXmlExportStartListView(SiTiming application, View parentView, bool eventorVersion) : base(application, parentView, eventorVersion, false)
		{
		}

		protected override string ExportName
		{
			get { return "Start Times"; }
		}

		/// <summary>
		/// Shown only for relay events or events where a start list applies.
		/// </summary>
		protected override bool CanShowView()
		{
			var canShowView = base.CanShowView();
			var data = DataTableCacheGet;
			var theEvent = data.Event;
			if (!theEvent.IsRelay && !theEvent.StartListApplies)
			{
				canShowView = false;
			}

			return canShowView;
		}
 
		protected override IofXmlImportExport.XmlWithProcessingResult ExportParticipants(IofXmlImportExport.Version version, bool includeCombinedEventDetails, MembershipTypeConfig[] membershipTypes, ICourseClass[] selectedCourseClasses, RelayClass[] selectedRelayClasses, bool attemptGenderDobFromCategory, bool eventorVersion)
		{
			// ExportStartList takes the relay classes before the course classes, the reverse of
			// ExportEntryList.
			return IofXmlImportExport.ExportStartList(Application, DataTableCacheGet.Event, version, membershipTypes, selectedRelayClasses, selectedCourseClasses, attemptGenderDobFromCategory, eventorVersion, includeCombinedEventDetails);
		}
	}
}
