/*
 * Lists the splits-print options in display order, supplies question text for each, and decides
 * per event which options apply and which can be overridden. Position options are routed through
 * SplitsPrintOptionPosition, which parses their enum names; the remaining options are handled by
 * explicit cases. Applies can take a CheckClasses instance that lazily asks the data layer whether
 * the event has true classes. This way a caller checking many options runs each of those queries
 * at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public static class SplitsPrintOptionsConstants
    {
        public static SplitsPrintOptions[] StandardOrder(Event eventObj)
        {
            List<SplitsPrintOptions> retVal = new List<SplitsPrintOptions>();
            // The order is two general options, the sixteen position combinations, then four more,
            // for twenty-two entries in all. Each position must have a matching enum member, or
            // the conversion throws.
            retVal.Add(SplitsPrintOptions.AutomaticOnDownload);
            retVal.Add(SplitsPrintOptions.CombinedEventResult);
            foreach (SplitsPrintOptionPosition position in SplitsPrintOptionPosition.StandardOrder(eventObj))
                retVal.Add(position.ToSplitsPrintOption());
            retVal.Add(SplitsPrintOptions.IncludeAverageSpeed);
            retVal.Add(SplitsPrintOptions.SuppressSplitTimes);
            retVal.Add(SplitsPrintOptions.PrintLogo);
            retVal.Add(SplitsPrintOptions.PrintCertificate);
            return retVal.ToArray();
        }

        public static string ToString(Event eventObj, SplitsPrintOptions option)
        {
            switch (option)
            {
                case SplitsPrintOptions.AutomaticOnDownload:
                    return "Print automatically on download?";
                case SplitsPrintOptions.CombinedEventResult:
                    return "Print Combined Event Result?";
                case SplitsPrintOptions.IncludeAverageSpeed:
                    return "Print Average Speed?";
                case SplitsPrintOptions.SuppressSplitTimes:
                    return "Suppress Split Times?";
                case SplitsPrintOptions.PrintLogo:
                    return "Print Logo?";
                case SplitsPrintOptions.PrintCertificate:
                    return "Print Certificate?";
                default:
                    // Any other option gets its position question text, or an empty string when it
                    // is not a position option.
                    SplitsPrintOptionPosition position = SplitsPrintOptionPosition.FromSplitsPrintOption(eventObj, option);
                    if (position != null)
                        return position.ToString();
                    return String.Empty;
            }
        }

        /// <summary>
        /// Caches each answer in a nullable bool, where null means not yet computed. Each query
        /// therefore runs at most once per instance, and later changes to the event's classes are
        /// not seen.
        /// </summary>
        public class CheckClasses
        {
            private Event eventObj;
            private bool? gotTrueClasses = null;
            private bool? gotTrueCombinedEventClasses = null;
            
            public CheckClasses(Event eventObj)
            {
                this.eventObj = eventObj;
            }

            public bool GotTrueClasses
            {
                get
                {
                    if (this.gotTrueClasses == null)
                        this.gotTrueClasses = Class.AreAnyTrueClasses(Class.GetClassesForEvent(this.eventObj));
                    return this.gotTrueClasses.Value;
                }
            }

            public bool GotTrueCombinedEventClasses
            {
                get
                {
                    if (this.gotTrueCombinedEventClasses == null)
                        this.gotTrueCombinedEventClasses = CombinedEventClass.AnyTrueClasses(CombinedEventClass.GetCoursesClassesForResults(this.eventObj, false).ReturnValue);
                    return this.gotTrueCombinedEventClasses.Value;
                }
            }
        }

        public static bool Applies(Event eventObj, SplitsPrintOptions option, CheckClasses checkClasses = null)
        {
            // This is computed up front for every option, including the ones that never use it.
            bool combinedResultsAvailable = CombinedEventClass.CombinedResultsAvailable(eventObj);
            switch (option)
            {
                case SplitsPrintOptions.AutomaticOnDownload:
                case SplitsPrintOptions.IncludeAverageSpeed:
                case SplitsPrintOptions.SuppressSplitTimes:
                case SplitsPrintOptions.PrintLogo:
                    return true;
                case SplitsPrintOptions.PrintCertificate:
                    return (eventObj.CertificateLayout != null);
                case SplitsPrintOptions.CombinedEventResult:
                    return combinedResultsAvailable;
                default:
                    SplitsPrintOptionPosition position = SplitsPrintOptionPosition.FromSplitsPrintOption(eventObj, option);
                    if (position == null)
                        return false;

                    // Position options never apply to relay events, or when the event's
                    // non-competitive sort order is set.
                    if (eventObj.IsRelay || eventObj.CombinedEvent.NonCompetitiveEventSortOrder != null)
                        return false;

                    // Category positions need both a category type and a category results type on
                    // the combined event.
                    if (position.IsCategory && (eventObj.CombinedEvent.CategoryType == null || eventObj.CombinedEvent.CategoryResultsType == null))
                        return false;

                    if (position.IsHandicap && eventObj.HandicapTypeConfig == null)
                        return false;

                    // Example: a combined, class-based position with no handicap passes the
                    // earlier checks. It then applies when combined results are available and
                    // either checkClasses is null or combined-event true classes exist.
                    if (position.IsCombinedEvent)
                    {
                        if (!combinedResultsAvailable)
                            return false;

                        if (position.IsCourse)
                            return true;

                        // Course positions have already returned true. For class positions, a null
                        // checkClasses skips the class query and counts as applicable.
                        return (checkClasses == null || checkClasses.GotTrueCombinedEventClasses);
                    }
                    else
                    {
                        if (position.IsCourse)
                            return true;

                        return (checkClasses == null || checkClasses.GotTrueClasses);
                    }
            }
        }

        public static bool CanBeOverriden(Event eventObj, SplitsPrintOptions option)
        {
            // Returns true for automatic printing, the combined result, the certificate and every
            // position option. Average speed, suppressed split times, the logo and any other
            // option return false.
            switch (option)
            {
                case SplitsPrintOptions.AutomaticOnDownload:
                case SplitsPrintOptions.CombinedEventResult:
                case SplitsPrintOptions.PrintCertificate:
                    return true;
                default:
                    SplitsPrintOptionPosition position = SplitsPrintOptionPosition.FromSplitsPrintOption(eventObj, option);
                    if (position != null)
                        return true;
                    return false;
            }
        }
    }
}
