/*
 * Base screen for IOF XML exports, optionally in Eventor form. The sealed DelayedBuild creates the
 * version list, the subclass's extra controls, a combined-event checkbox, a filename box accepting
 * .xml or .zip, an auto-refresh controller and a log. Writes are triggered through the controller.
 * WriteFile runs the subclass Export in the background, saves the XML and reports the outcome.
 * ConfigureControls, which subclasses extend, locks the settings while the timer runs.
 */
namespace GaldaVio.SiTiming
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using GaldaVio.Base;
	using GaldaVio.WinBase;
	using GaldaVio.SiTimingBase;

	public abstract class IofXmlExportViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		/// <summary>
		/// Eventor mode fixes the version to 3.0, requires the Eventor results format and at least
		/// one membership type, and changes the view name.
		/// </summary>
		protected readonly bool eventorVersion;
		private DropDownList<IofXmlImportExport.Version> version;
		protected abstract void BuildExtraControls();
		private CheckBox includeCombinedEventDetails;
		private TextBoxBrowseFile filename;
		private AutoRefreshController write;

		protected abstract string ExportName { get; }
		protected abstract IofXmlImportExport.XmlWithProcessingResult Export(IofXmlImportExport.Version version, bool includeCombinedEventDetails);
		private LogWindowReportable log;
		
		public IofXmlExportViewBase(SiTiming application, View parentView, bool eventorVersion) : base(application, parentView, false)
		{
			this.eventorVersion = eventorVersion;
		}

		protected sealed override void DelayedBuild()
		{
			version = new DropDownList<IofXmlImportExport.Version>(this);
			version.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			version.Label = "Version";
			var data = new List<DropDownList<IofXmlImportExport.Version>.DropDownListData>();
			// One entry is added per Version enum value, in the order Enum.GetValues returns them,
			// labelled by FormatVersionNumber.
			foreach (IofXmlImportExport.Version iofXmlVersion in Enum.GetValues(typeof (IofXmlImportExport.Version)))
			{
				data.Add(new DropDownList<IofXmlImportExport.Version>.DropDownListData(IofXmlImportExport.FormatVersionNumber(iofXmlVersion), iofXmlVersion));
			}

			version.Data = data.ToArray();
			
			// Subclass controls are created here, after the version list and before the
			// combined-event checkbox. They must exist before OpenViewShowData and
			// ConfigureControls use them.
			BuildExtraControls();

			includeCombinedEventDetails = new CheckBox(this);
			includeCombinedEventDetails.Text = "Include Combined Event Details?";

			filename = new TextBoxBrowseFile(this, false);
			filename.Label = "Filename";
			filename.SetFileExtension(new[] {".xml", ".zip"});
			
			write = new AutoRefreshController(this, true, false);
			write.RefreshName = "Write Now";
			write.RefreshImage = "Write.gif";
			write.SetRange(15, 1, 60, 1);
			// Refresh runs WriteFile. StartStop reports timer state changes so ConfigureControls
			// can lock or unlock the settings.
			write.Refresh = WriteFile;
			write.StartStop = StartStopTimer;

			log = new LogWindowReportable(this);
		}
		
		protected override Action[] Actions
		{
			get
			{
				var extraActions = new List<Action>(base.Actions);
				extraActions.AddRange(Application.IofXmlSchemaActions);
				return extraActions.ToArray();
			}
		}

		public sealed override string GetName()
		{
			// For example, ExportName "Entries" gives "Eventor Entries Export" or "Export XML
			// Entries".
			return eventorVersion ? "Eventor " + ExportName + " Export" : "Export XML " + ExportName;
		}
		
		protected override bool CanShowView()
		{
			var canShowView = base.CanShowView();

			if (eventorVersion && !DataTableCacheGet.Event.CombinedEvent.GetSpecialResultsFormat(SpecialResultsFormats.Eventor))
			{
				canShowView = false;
			}
				
			return canShowView;
		}

		protected override string CanOpenViewError()
		{
			var result = base.CanOpenViewError();
			if (eventorVersion && DataTableCacheGet.Event.CombinedEvent.MembershipTypes.Length == 0)
			{
				result = "You must have at least one Membership Type for Eventor.";
			}
			
			return result;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			if (eventorVersion)
			{
				// ConfigureControls keeps the list disabled in Eventor mode, and ExtraValidation
				// rejects any version other than 3.0.
				version.Value = IofXmlImportExport.Version.ThreePointZero;
			}

			includeCombinedEventDetails.Visible = ShowIncludeCombinedEventDetails;

			ConfigureControls(false);
		}

		protected override string CloseViewQuestion
		{
			get
			{
				return write.Running
					? "Leaving this screen will stop the export on timer.\r\n\r\nAre you sure?"
					: base.CloseViewQuestion;
			}
		}
		
		private void StartStopTimer(bool running)
		{
			ConfigureControls(running);
		}
	  	
		protected virtual void ConfigureControls(bool running)
		{
			version.Enabled = !running && !eventorVersion;
			includeCombinedEventDetails.Enabled = !running;
			filename.Enabled = !running;
		}

		private bool ShowIncludeCombinedEventDetails
		{
			get { return !DataTableCacheGet.Event.CombinedEvent.IsSingleEvent; }
		}

		protected override bool ExtraValidation()
		{
			var valid = base.ExtraValidation();

			if (eventorVersion && version.ValueSelected)
			{
				var the_version = version.Value;
				if (the_version != IofXmlImportExport.Version.ThreePointZero)
				{
					version.ValidationError = "Eventor Export not possible on this version.";
					valid = false;
				}
			}

			return valid;
		}
		
		private bool WriteFile(bool fromTimer)
		{
			Application.ClearMessages();
			DataTableCacheRefresh();

			IofXmlImportExport.XmlWithProcessingResult xmlAndResult = null;
			Application.BackgroundProcess("Exporting",
				delegate
				{
					// The combined-event flag is honoured only when the checkbox is shown, that
					// is, when the combined event is not a single event.
					xmlAndResult = Export(version.Value, ShowIncludeCombinedEventDetails && includeCombinedEventDetails.Value);
				},
				delegate
				{
					// No file is written when the export produced no XML, but its processing
					// report is still shown. Exceptions while saving are added to that report
					// rather than propagating.
					if (xmlAndResult.Xml != null)
					{
						try
						{
							var xmlFilename = filename.Value;
							var xmlExtension = ".xml";
							XmlSerialisationHelper.WriteTextFileDelegate writeTextFileDelegate = delegate(TextWriter textWriter) { xmlAndResult.Xml.Save(textWriter); };
							// The helper receives the filename, the .xml extension and the save
							// delegate, and decides whether the output is zipped.
							XmlSerialisationHelper.WriteTextFileWhichMightBeZipped(xmlFilename, xmlExtension, writeTextFileDelegate);
						}
						catch (Exception e)
						{
							xmlAndResult.Result.AddError(e);
						}
					}

					log.ShowReport(xmlAndResult.Result);

					// Both this delegate and the exception delegate end the controller's
					// asynchronous refresh.
					write.EndAsyncronousRefresh();
				},
				delegate(Exception e)
				{
					Application.LogException(e);
					write.EndAsyncronousRefresh();
				});
			
			// Returns true whatever the export outcome, which is reported through the log.
			return true;
		}
	}
}
