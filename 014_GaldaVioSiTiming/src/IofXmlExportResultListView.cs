/*
 * A results-list export view built on the participant export base. It adds a "Competitive in"
 * dropdown and hides itself when the combined event has a non-competitive event sort order. When
 * opened, it offers only the competitive flags that apply to the event. The dropdown is locked
 * while an export runs. The actual export is done by IofXmlImportExport.ExportResultList, which
 * receives the chosen flag along with the base's selections.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using static GaldaVio.SiTimingBase.IofXmlImportExport;
using GaldaVio.WinBase;
using Version = GaldaVio.SiTimingBase.IofXmlImportExport.Version;
using MembershipTypeConfig = GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
    public class IofXmlExportResultListView : IofXmlExportParticipantViewBase
    {
        /// <summary>
        /// Holds the competitive flags that apply to the current event; its value is passed
        /// straight into the export.
        /// </summary>
        private DropDownList<CompetitiveFlags> competitiveFlags;

        public IofXmlExportResultListView(SiTiming application, View parentView, bool eventorVersion)
            : base(application, parentView, eventorVersion, true)
        {
        }

        protected override void BuildExtraControls()
        {
            base.BuildExtraControls();
            competitiveFlags = new DropDownList<CompetitiveFlags>(this);
            competitiveFlags.Label = "Competitive in";
        }
        protected override string ExportName => "Results";

        /// <summary>
        /// The view is hidden whenever NonCompetitiveEventSortOrder has a value, on top of the
        /// base's own checks.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (DataTableCacheGet.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
            {
                result = false;
            }
            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Gets the combined set of flags that apply to this event; each defined enum value is
            // tested against it below.
            CompetitiveFlags flags = CompetitiveHelper.ApplicableToEvent(DataTableCacheGet.Event);
            List<CompetitiveFlags> validFlags = new List<CompetitiveFlags>();
            foreach (CompetitiveFlags enumFlag in Enum.GetValues(typeof(CompetitiveFlags)))
            {
                // Keeps an enum value if it shares at least one bit with the applicable flags;
                // e.g. applicable A|B keeps A and B but not C, and a zero-valued member never
                // passes.
                if ((ushort) (flags & enumFlag) > 0)
                {
                    validFlags.Add(enumFlag);
                }
            }
            // With exactly one valid flag, the dropdown is hidden and picks that flag, so the
            // export uses it without asking. Otherwise a blank option is added.
            competitiveFlags.BlankMode = validFlags.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
            competitiveFlags.Visible = validFlags.Count != 1;
            competitiveFlags.SetDataDirect(validFlags.ToArray());
        }

        protected override void ConfigureControls(bool running)
        {
            base.ConfigureControls(running);
            // The flag cannot be changed while an export is running.
            competitiveFlags.Enabled = !running;
        }

        protected override XmlWithProcessingResult ExportParticipants(Version version, bool includeCombinedEventDetails,
                                                                      MembershipTypeConfig.MembershipTypeConfig[] membershipTypes,
                                                                      ICourseClass[] selectedCourseClasses,
                                                                      RelayClass[] selectedRelayClasses,
                                                                      bool attemptGenderDobFromCategory,
                                                                      bool eventorVersion)
        {
            // Uses the event from the cache and the dropdown's current flag; the remaining
            // arguments are forwarded from the base.
            return IofXmlImportExport.ExportResultList(Application, DataTableCacheGet.Event, version,
                                                       membershipTypes, competitiveFlags.Value, selectedCourseClasses, selectedRelayClasses,
                                                       attemptGenderDobFromCategory,
                                                       eventorVersion, includeCombinedEventDetails, false);
        }
    }
}
