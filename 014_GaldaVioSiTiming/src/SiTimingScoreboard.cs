/*
 * Shared base for SI timing scoreboards. It adds the event's scoreboard logo, enables podium and
 * top-N only for competitive events, and restores or saves each board's configuration through the
 * application. Static helpers build the two highlight text rows for an entry and a default width
 * for the club column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public abstract class SiTimingScoreboard : ScoreBoard<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private const string ResultHighlightRowSpacing = "    ";

        /// <summary>
        /// Joins the optional bib number and the display name with four spaces, as in "#12
        /// name". The bib number is added only when the event uses bib numbers and showBibNumber is
        /// true.
        /// </summary>
        public static string ResultHighlightEntryNameRow(EntryEvent entryEvent, bool showBibNumber)
        {
            List<string> components = new List<string>();

            if (entryEvent.Event.BibNumberApplies(true))
            {
                if (showBibNumber)
                    components.Add("#" + entryEvent.BibNumberForDisplay(true).Number);
            }

            components.Add(entryEvent.Entry.NameForDisplay);

            return String.Join(ResultHighlightRowSpacing, components.ToArray());
        }

        /// <summary>
        /// Club and country are each included only when requested, configured for the event and
        /// non-empty; when neither is included, the result is an empty string.
        /// </summary>
        public static string ResultHighlightClubCountryRow(EntryEvent entryEvent, bool showClub, bool showCountry)
        {
            List<string> components = new List<string>();

            if (showClub && entryEvent.Event.CombinedEvent.ClubType != null && !String.IsNullOrEmpty(entryEvent.Club))
                components.Add(entryEvent.Club);

            if (showCountry && entryEvent.Event.CombinedEvent.UseCountry && !String.IsNullOrEmpty(entryEvent.Country))
                components.Add(entryEvent.Country);

            return String.Join(ResultHighlightRowSpacing, components.ToArray());
        }

        public static int DefaultClubWidth(CombinedEvent combinedEvent)
        {
            // Scales a base width of 19 by the club type's factor and rounds up; for example, a
            // factor of 1.5 gives 28.5, which becomes 29.
            return (int)Math.Ceiling(ClubTypeConfigHelper.ClubWidthAdjustmentFactor(combinedEvent.ClubType) * 19);
        }

        public SiTimingScoreboard(SiTiming application, View parentView, int numberColumns)
            : base(application, parentView, numberColumns)
        {
        }

        protected override ScoreboardParameters GetParameters
        {
            get
            {
                var p = base.GetParameters;

                var e = this.DataTableCacheGet.Event;
                p.CustomLogo = EventLogo.GetLogoImage(e, EventLogo.LogoType.Scoreboard, this.SpecificUseForLogo);
                // Podium and top-N apply only when the event has no non-competitive sort order
                // set.
                p.PodiumApplies = e.CombinedEvent.NonCompetitiveEventSortOrder == null;
                p.TopNApplies = e.CombinedEvent.NonCompetitiveEventSortOrder == null;

                return p;
            }
        }

        protected virtual EventLogo.LogoSpecificUse? SpecificUseForLogo { get { return null; } }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Any exception while loading is ignored and a null configuration is skipped, so the
            // board keeps the state the base open left it in.
            try
            {
                var config = this.Application.LoadScoreboardConfiguration(this);
                if (config != null)
                    this.ConfigToUi(config);
            }
            catch (Exception)
            {
            }
        }

        protected override void SaveConfiguration()
        {
            this.Application.SaveScoreboardConfiguration(this, this.UiToConfig());
        }
    }
}
