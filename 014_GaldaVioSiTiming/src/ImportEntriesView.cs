/*
 * Acts as a navigation container for views that import and export entries. It has no controls of
 * its own; its constructor registers each import and export view in the navigation panel in the
 * listed order.
 */
using System;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ImportEntriesView : View<SiTiming,SiTimingDatabase,DataTableCacheGetSingleton>
	{
		public ImportEntriesView(SiTiming application, View parentView) : base(application, parentView, false)
		{
			AddToNavigationPanel(new IofXmlImportEntryListIndividualView(application,this));
			AddToNavigationPanel(new IofXmlImportEntryListRelayView(application,this));
			AddToNavigationPanel(new ImportCsvEntriesView(application,this));
			AddToNavigationPanel(new ImportFromSiEntriesView(application,this));
			// ImportOEView is registered twice, once with false and once with true, giving two
			// separate entries in the panel.
			AddToNavigationPanel(new ImportOEView(application,this,false));
			AddToNavigationPanel(new ImportOEView(application,this,true));
			AddToNavigationPanel(new IofXmlImportGafflesView(application,this));
			AddToNavigationPanel(new RelayGafflesImportView(application,this));
			AddToNavigationPanel(new RelayTeamsImportView(application,this));
			AddToNavigationPanel(new IofXmlExportEntryListView(application,this,false));
			AddToNavigationPanel(new ExportCsvEntriesView(application,this));
			AddToNavigationPanel(new RelayTeamSetupExportView(application,this));
			AddToNavigationPanel(new ExportFinishLynxEntriesView(application,this));
		}

		/// <summary>
		/// Left empty because this view only hosts navigation entries.
		/// </summary>
		protected override void DelayedBuild()
		{
		}

		public override String GetName()
		{
			return "Import/Export Entries";
		}
	}
}
