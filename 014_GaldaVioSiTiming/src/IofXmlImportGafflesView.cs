/*
 * Imports gaffle course data from an IOF XML or zip file into a relay event. CanShowView hides the
 * view unless the event is a relay and CanShowIofXmlView accepts the combined event. Each time the
 * view opens it refills the optional default relay class list from the event's current classes.
 * ReadFile validates the view, asks for confirmation, runs ImportCourseDataGaffles in a background
 * process, then shows the report and recalculates the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.IofXmlImportExport;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class IofXmlImportGafflesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView
	{
		TextBoxBrowseFile filename;
		DropDownList<CoursePlanningSoftware> coursePlanningSoftware;
		DropDownList<RelayClass> relayClass;
		LogWindowReportable log;

		public IofXmlImportGafflesView(SiTiming application, View parentView) :
			base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			this.filename = new TextBoxBrowseFile(this, true);
			this.filename.Label = "Filename";
			this.filename.SetFileExtension(new string[] {".xml", ".zip"});

			this.coursePlanningSoftware = new DropDownList<CoursePlanningSoftware>(this);
			this.coursePlanningSoftware.Label = "Course Planning Software";
			this.coursePlanningSoftware.SetDataDirect((CoursePlanningSoftware[])Enum.GetValues(typeof(CoursePlanningSoftware)));

			this.relayClass = new DropDownList<RelayClass>(this);
			// The blank option and Required = false make the default relay class optional; the
			// selected value is passed straight to the import.
			this.relayClass.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.relayClass.Label = "Default Relay Class";
			this.relayClass.Required = false;

			Button buttonImport = new Button(this);
			buttonImport.SetAction(WinAction.ReadFile);

			this.log = new LogWindowReportable(this);
		}

		protected override Action[] Actions
		{
			get
			{
				List<Action> actions = new List<Action>(base.Actions);

				actions.AddRange(this.Application.IofXmlSchemaActions);

				return actions.ToArray();
			}
		}

		public override string GetName()
		{
			return "Import XML Gaffles";
		}

		protected override bool CanShowView()
		{
			// Both conditions must hold. Either one failing hides the view, whatever the base
			// class decided.
			bool can = base.CanShowView();

			if(!this.DataTableCacheGet.Event.IsRelay)
			{
				can = false;
			}

			if(!IofXmlImportExport.CanShowIofXmlView(this.DataTableCacheGet.Event.CombinedEvent))
			{
				can = false;
			}

			return can;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			// The list is rebuilt on every open, so classes added since the last opening appear.
			List<DropDownList<RelayClass>.DropDownListData> relayClassData = new List<DropDownList<RelayClass>.DropDownListData>();
			foreach(RelayClass classForEvent in RelayClass.GetClassesForEvent(this.DataTableCacheGet.Event))
			{
				relayClassData.Add(new DropDownList<RelayClass>.DropDownListData(classForEvent.Name, classForEvent));
			}
			this.relayClass.Data = relayClassData.ToArray();
		}

		public void ReadFile()
		{
			if(this.ValidateView())
			{
				this.Application.ShowQuestion("Do you want to proceed with the import?", delegate
				{
					// result is set by the background delegate and shown by the completion
					// delegate; exceptions are routed to LogException.
					IReportable result = null;
					this.Application.BackgroundProcess(this.GetName(),
						delegate
						{
							result = IofXmlImportExport.ImportCourseDataGaffles(this.Application, this.DataTableCacheGet.Event, this.filename.Value,
								this.coursePlanningSoftware.Value, this.relayClass.Value);
						}, delegate
						{
							this.log.ShowReport(result);

							Recalculator.RecalcCheckEvent(this, null);
						}, this.Application.LogException);
				}, null);
			}
		}
	}
}
