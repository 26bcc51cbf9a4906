/*
 * Pairs a file browser with a delimiter drop-down to read or save CSV files. The chosen delimiter
 * and a double quote are packed into a FileDetails, which Read and Save pass on with the file
 * name. WriteFile validates the view first. It then builds the CSV in a background step and saves
 * it in the completion step. Required, Enabled and Visible are pushed to both inner controls.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public class CsvControl : IControl
    {
        private View view;
        private TextBoxBrowseFile filename;
        private DropDownList<string> delimiterType;

        public CsvControl(View view, bool isOpen, string suggestedDelimiter = null)
        {
            this.view = view;
            filename = new TextBoxBrowseFile(view, isOpen);
            filename.SetFileExtension(".csv", ".txt");

            delimiterType = new DropDownList<string>(view);
            delimiterType.Label = "Delimiter";
            delimiterType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            // Options are ordered as the suggested delimiter, then the culture's list separator,
            // then comma, semicolon and tab, with duplicates skipped. PickFirstOnClear makes the
            // first one the default. For example, suggested ";" with culture separator "," gives
            // ";", ",", "\t".
            List<string> delimiterOptions = new List<string>();
            if (!string.IsNullOrEmpty(suggestedDelimiter))
                delimiterOptions.Add(suggestedDelimiter);
            if (!delimiterOptions.Contains(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator))
                delimiterOptions.Add(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            if (!delimiterOptions.Contains(","))
                delimiterOptions.Add(",");
            if (!delimiterOptions.Contains(";"))
                delimiterOptions.Add(";");
            if (!delimiterOptions.Contains("\t"))
                delimiterOptions.Add("\t");

            List<DropDownList<string>.DropDownListData> dropDownContents = new List<DropDownList<string>.DropDownListData>();
            foreach (string delimiter in delimiterOptions)
                dropDownContents.Add(new DropDownList<string>.DropDownListData(DelimiterToName(delimiter), delimiter));
            delimiterType.Data = dropDownContents.ToArray();
        }

        /// <summary>
        /// Delimiters other than comma, semicolon and tab are shown as their own character.
        /// </summary>
        private static string DelimiterToName(string delimiter)
        {
            switch (delimiter)
            {
                case ",": return "Comma";
                case ";": return "Semicolon";
                case "\t": return "Tab";
                default: return delimiter;
            }
        }

        public string Label
        {
            set { filename.Label = value; }
        }

        public string Filename { get { return filename.Value; } }

        public Base.CSV.FileDetails FileDetails
        {
            // A new FileDetails is built on each read, so it always reflects the current drop-down
            // choice.
            get { return new Base.CSV.FileDetails(delimiterType.Value, "\""); }
        }

        public Base.CSV Read(int columns, bool gotTitleRow)
        {
            return Base.CSV.Read(filename.Value, columns, gotTitleRow, FileDetails);
        }

        public void Save(Base.CSV csv)
        {
            csv.Save(filename.Value, FileDetails);
        }

        public delegate Base.CSV ExportCsv();

        public void WriteFile(string exportName, ExportCsv exportCsv)
        {
            if (view.ValidateView())
            {
                // Shared by the two delegates: the first assigns the exported CSV and the second
                // saves it.
                Base.CSV csv = null;
                view.Application.BackgroundProcess("Exporting",
                    delegate
                    {
                        csv = exportCsv();
                    },
                    delegate
                    {
                        // Save and message errors are logged here rather than escaping the
                        // completion handler.
                        try
                        {
                            Save(csv);
                            view.Application.ShowMessage(exportName + " exported.");
                        }
                        catch (Exception exc)
                        {
                            view.Application.LogException(exc);
                        }
                    },
                    view.Application.LogException);
            }
        }

        public bool Required
        {
            // Only the delimiter's flag is read; the setter keeps both flags the same.
            get { return delimiterType.Required; }
            set
            {
                filename.Required = value;
                delimiterType.Required = value;
            }
        }

        public bool Enabled
        {
            set
            {
                filename.Enabled = value;
                delimiterType.Enabled = value;
            }
        }

        public bool Visible
        {
            // Only the delimiter's visibility is read; the setter keeps both in step.
            get { return delimiterType.Visible; }
            set
            {
                filename.Visible = value;
                delimiterType.Visible = value;
            }
        }
    }
}
