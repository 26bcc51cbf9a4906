/*
 * Lets the user choose CSV or Excel input. A file-type drop-down decides whether the CSV controls
 * or the Excel file and worksheet controls are shown and required. Choosing an Excel file reloads
 * its sheet names. Value builds read details from whichever type is chosen.
 */
using System;
using System.IO;

namespace GaldaVio.WinBase
{
    public class ReadCsvOrExcelControl
    {
        private View view;
        private DropDownList<bool> useExcel;
        private CsvControl csvControl;
        private TextBoxBrowseFile excelFile;
        private DropDownList<string> excelSheet;

        public ReadCsvOrExcelControl(View view)
        {
            this.view = view;
            useExcel = new DropDownList<bool>(view);
            useExcel.Label = "File Type";
            useExcel.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            useExcel.ChangeDelegate = ChangeUseExcel;
            // PickFirstOnClear makes CSV, the first entry, the default.
            useExcel.Data = new[] { new DropDownList<bool>.DropDownListData("CSV", false),
                new DropDownList<bool>.DropDownListData("Excel", true) };

            csvControl = new CsvControl(view, true);
            csvControl.Label = "File";

            excelFile = new TextBoxBrowseFile(view, true);
            excelFile.Label = "File";
            excelFile.SetFileExtension(".xlsx", ".xlsm");
            excelFile.ChangeDelegate = ChangeExcelFile;

            excelSheet = new DropDownList<string>(view);
            excelSheet.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;
            excelSheet.Label = "Worksheet";
        }

        private void ChangeUseExcel()
        {
            ConfigureControls();
        }

        private void ChangeExcelFile()
        {
            RefillExcelSheets();
            ConfigureControls();
        }

        /// <summary>
        /// Runs the same refill and layout as a file change, for use without a user edit.
        /// </summary>
        public void Configure()
        {
            RefillExcelSheets();
            ConfigureControls();
        }

        private void RefillExcelSheets()
        {
            // Sheets are read only from an existing file. Read failures are logged and leave the
            // list empty. A single sheet is selected automatically; otherwise the list is cleared
            // for the user to pick.
            string[] sheetNames = new string[0];
            if (!string.IsNullOrEmpty(excelFile.Value) && File.Exists(excelFile.Value))
            {
                try
                {
                    using (FileStream sheet = new FileStream(excelFile.Value, FileMode.Open, FileAccess.Read))
                        sheetNames = Base.CSVPlus.GetExcelSheetNames(sheet);
                }
                catch (Exception exc)
                {
                    view.Application.LogException(exc);
                }
            }
            excelSheet.SetDataDirect(sheetNames);
            if (sheetNames.Length == 1)
                excelSheet.Value = sheetNames[0];
            else
                excelSheet.Clear();
        }

        private void ConfigureControls()
        {
            // Required mirrors Visible for each control. The worksheet list is shown only for
            // Excel with more than one sheet, since a single sheet was already picked.
            csvControl.Visible = !useExcel.Value;
            csvControl.Required = csvControl.Visible;
            excelFile.Visible = useExcel.Value;
            excelFile.Required = excelFile.Visible;
            excelSheet.Visible = excelFile.Visible && (excelSheet.Data.Length > 1);
            excelSheet.Required = excelSheet.Visible;
        }

        public GaldaVio.Base.CSV.CsvOrExcelDetails Value
        {
            get
            {
                // For Excel, the chosen file and worksheet are used; otherwise the CSV file name
                // and its delimiter details.
                if (useExcel.Value)
                    return GaldaVio.Base.CSV.CsvOrExcelDetails.CreateExcelDetails(excelFile.Value, excelSheet.Value);
                else
                    return GaldaVio.Base.CSV.CsvOrExcelDetails.CreateCsvDetails(csvControl.Filename, csvControl.FileDetails);
            }
        }
    }
}
