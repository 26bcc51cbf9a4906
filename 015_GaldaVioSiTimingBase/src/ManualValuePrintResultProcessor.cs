/*
 * Adds a note to the result line of each punched control that is configured to print a manual
 * value. The competitor's entry is asked for the value under the configured field name, and that
 * value's text, rendered for the course's event, becomes the note. It applies when any control of
 * the only variant has this setting, keeps no storage and never invalidates a punch.
 */
namespace GaldaVio.SiTimingBase
{
    public partial class ComplexScoringResult
    {
        private static partial class ResultProcessorContainer
        {
            private class ManualValuePrintResultProcessor : ResultProcessorBaseNew
            {
                public ManualValuePrintResultProcessor(ComplexScoringResult result) : base(result) { }

                public override bool ProcessorApplies
                {
                    get {
                        foreach (CourseControl control in Result.course.OnlyVariant.Controls) {
                            if (control.ComplexScoringConfig.PrintManualValue != null)
                            {
                                return true;
                            }
                        }
                        return false; 
                    }
                }

                public override void InitaliseStorage() { }

                public override bool IsInvalid(ResultLine line, TeamPunch punch) { return false; }

                public override void ProcessPunch(ResultLine line, TeamPunch punch, bool invalid)
                {
                    if (punch.Control.ComplexScoringConfig.PrintManualValue != null)
                    {
                        ManualValue.IManualValue manualValue = Result.entry.GetManualValue(punch.Control.ComplexScoringConfig.PrintManualValue.ManualValueFieldName);
                        // A missing value is reported with the configured ValueMissingNote, so
                        // such a visit still gets a note.
                        if (manualValue == null)
                        {
                            line.AddNote(punch.Control.ComplexScoringConfig.PrintManualValue.ValueMissingNote);
                        }
                        else
                        {
                            line.AddNote(manualValue.StringValue(Result.course.Event));
                        }
                    }
                }
            }
        }
    }
}
