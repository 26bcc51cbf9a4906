/*
 * Writes the current event's classes to a CSV file, one row per class with its name, course name,
 * optional mass start time and optional requirements. The write-file button action calls
 * WriteFile, which passes a builder lambda to the filename control; the lambda fills a CSV using
 * the column layout from the base class. Requirements are written in the short packed text form
 * when CsvPackRequirementsIfPossible can express them, and otherwise as the raw requirements text
 * with CRLF pairs removed so the value stays on one CSV line.
 */
using System;
using System.Web;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClassRequirementsConfig;
using GaldaVio.Base;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ExportCsvClassesView : ImportExportCsvClassesViewBase, IWriteFileView
    {
        private CsvControl filename = null;

        public ExportCsvClassesView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }


        #region View

        // overridden methods
        override protected void DelayedBuild()
        {
            // WriteFile uses this control, so the view must be built before a write is requested.
            filename = new CsvControl(this, false, null);
            filename.Label = "Filename";

            Button buttonWriteFile = new Button(this);
            buttonWriteFile.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Export Classes";
        }

        public void WriteFile()
        {
            filename.WriteFile("Classes", exportCsv: () =>
                {
                    Columns columns = new Columns();
                    CSV csv = new CSV(columns.NumberColumns);
                    csv.Titles = columns.Titles;
                    String[] csvLine;

                    foreach (Class classObj in Class.GetClassesForEvent(DataTableCacheGet.Event))
                    {
                        csvLine = csv.CreateLineTemplate();
                        csvLine[columns.ClassName.Number] = classObj.Name;
                        csvLine[columns.CourseName.Number] = classObj.Course.Name;
                        // A class without a mass start time keeps whatever the line template holds
                        // for that cell.
                        if (classObj.MassStartTime != null)
                            csvLine[columns.MassStartTime.Number] = classObj.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, classObj.MassStartTime.Value, true);

                        if (classObj.Requirements != null)
                        {
                            string packedRequirements = CsvPackRequirementsIfPossible(classObj.Requirements);
                            // Both null (packing not allowed, or a part that cannot be packed) and
                            // empty (neither gender nor age set) fall back to the raw text. Only
                            // "\r\n" pairs are removed; a lone "\n" stays in the value.
                            if (String.IsNullOrEmpty(packedRequirements))
                                packedRequirements = classObj.RequirementsRaw.Replace("\r\n", String.Empty);

                            csvLine[columns.Requirements.Number] = packedRequirements;
                        }

                        csv.AddLine(csvLine);
                    }

                    return csv;
                });
        }

        #endregion // View

        /// <summary>
        /// Builds "&lt;gender text&gt;&lt;min&gt;-&lt;max&gt;&lt;AgeAt letter&gt;", for example an
        /// age range 10 to 14 with no AgeAt gives "10-14E" after any gender text. Returns null as
        /// soon as any present part has no packed equivalent, so a requirement is never written
        /// half packed.
        /// </summary>
        private string CsvPackRequirementsIfPossible(ClassRequirements requirements)
        {
            if (!CsvPackAllowed)
                return null;

            bool allValid = true;
            string output = String.Empty;

            // GENDER requirements
            if (requirements.ClassRequirementGender != null)
            {
                // A gender part packs only when there is exactly one gender entry and its
                // MinNumber is 1.
                if (requirements.ClassRequirementGender.GenderRequirement.Length != 1 ||
                    requirements.ClassRequirementGender.GenderRequirement[0].MinNumber != 1)
                {
                    allValid = false;
                }
                else
                {
                    output += ImportExportCSVMiscellaneous.GenderToString(requirements.ClassRequirementGender.GenderRequirement[0].Gender);
                }
            }

            // AGE requirements
            if (requirements.ClassRequirementAge != null)
            {
                // The age range is appended before AgeAt is checked; if AgeAt then fails, allValid
                // discards the whole output.
                output += requirements.ClassRequirementAge.AgeRequirement.MinAge.ToString() + "-" + requirements.ClassRequirementAge.AgeRequirement.MaxAge.ToString();

                // No AgeAt packs as E. An AgeAt packs as Y only when it is end of month, month 12,
                // with the event year starting in month 1; any other AgeAt cannot be packed.
                if (requirements.ClassRequirementAge.AgeAt == null)
                {
                    output += CsvPackAgeAt.E.ToString();
                }
                else if (
                    requirements.ClassRequirementAge.AgeAt.AgeAtEndMonth == false ||
                    requirements.ClassRequirementAge.AgeAt.AgeAtMonthNumber != 12 ||
                    requirements.ClassRequirementAge.AgeAt.EventYearStartsMonthNumber != 1
                    )
                {
                    allValid = false;
                }
                else
                {
                    output += CsvPackAgeAt.Y.ToString();
                }
            }

            if (!allValid)
                return null;

            return output;
        }
    }
}
