/*
 * Converts an IOF XML organisation list into a four-column CSV without needing a database
 * connection. The Write File button hands CsvControl a callback. The callback imports the
 * organisations, shows the import report in the log window, and returns a CSV with one line per
 * organisation: name, id, country code and type.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.IofXmlImportExport;
using GaldaVio.SiTimingBase.IOF;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class IofXmlImportOrganisationList : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView, IWriteFileView
	{
		private TextBoxBrowseFile inputFile;
	    /// <summary>
	    /// The CSV destination; WriteFile passes it the function that builds the content.
	    /// </summary>
	    private CsvControl outputFile;
	    private LogWindowReportable log;

		public IofXmlImportOrganisationList(SiTiming application, View parentView) : base(application, parentView, false)
		{
		}

        protected override void DelayedBuild()
	    {
            this.inputFile = new TextBoxBrowseFile(this, true);
	        this.inputFile.Label = "Input";
            this.inputFile.SetFileExtension(".xml", ".zip");
	        this.outputFile = new CsvControl(this, false, null);
            this.outputFile.Label = "Output";
	        Button exportButton = new Button(this);
	        exportButton.SetAction(WinAction.WriteFile);
	        this.log = new LogWindowReportable(this);
        }

        public override string GetName()
		{
			return "Import XML Organisation List";
		}
        public void WriteFile()
        {
            // The lambda runs when CsvControl writes, so the import happens at write time, not
            // when the view opens.
            outputFile.WriteFile("Organisation List", () =>
            {
                Organisation[] organisations;
                IReportable result = IofXmlImportExport.ImportOrganisationList(Application, inputFile.Value, out organisations);
                // The report is shown before the null check, so a failed import is still logged
                // and yields a CSV with no lines.
                log.ShowReport(result);
                // Four columns: name, id, country code, type.
                CSV csv = new CSV(4);
                if (organisations != null)
                {
                    foreach (Organisation organisation in organisations)
                    {
                        // Optional fields that are absent keep the template's value for that
                        // column.
                        string[] line = csv.CreateLineTemplate();
                        line[0] = organisation.Name;
                        if (organisation.Id != null)
                        {
                            line[1] = organisation.Id.Value;
                        }
                        if (organisation.Country != null)
                        {
                            line[2] = organisation.Country.code;
                        }
                        if (organisation.type != null)
                        {
                            // The type is written using its string form.
                            line[3] = organisation.type.Value.ToString();
                        }
                        csv.AddLine(line);
                    }
                }
                return csv;
            });
        }
	}
}
