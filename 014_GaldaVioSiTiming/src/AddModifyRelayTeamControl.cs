/*
 * Builds the relay team fields of an add/modify form on the given layout: team name, category,
 * club, country code and a non-competitive flag. The owning view calls OpenViewShowData to set up
 * the country field and the category and club controls for the current event. It then uses
 * ShowRelayTeam to copy a team into the fields and UpdateRelayTeam to write them back and save.
 * SaveQuestions adds a confirmation prompt when the team is flagged non-competitive.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class AddModifyRelayTeamControl<T>
        where T : DataTableCacheGetEvent
    {
        /// <summary>
        /// The view's DataTableCacheGet supplies the current event, which is read when the form
        /// opens and whenever the category control asks for its category type.
        /// </summary>
        private View<SiTiming, SiTimingDatabase, T> view;

        private TextBoxText teamName;

        private CategoryControl<T> categoryControl;

        private ClubControl<T> clubControl;

        private TextBoxText country;

        private CheckBox nonComp;

        public AddModifyRelayTeamControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase)
        {
            this.view = view;
            //
            teamName = new TextBoxText(layoutBase);
            teamName.Label = "Team Name";
            teamName.Length = 50;
            //
            categoryControl = new CategoryControl<T>(view, layoutBase, GetCategoryType);
            //
            clubControl = new ClubControl<T>(view, layoutBase);
            //
            country = new TextBoxText(layoutBase);
            country.Label = "Country Code";
            country.Length = 3;
            country.CapsLock = true;
            //
            nonComp = new CheckBox(layoutBase);
            nonComp.Text = "Non-Competitive?";
        }

        public void OpenViewShowData()
        {
            Event event_ = view.DataTableCacheGet.Event;
            //
            country.Visible = event_.CombinedEvent.UseCountry;
            country.Required = event_.CombinedEvent.UseCountry;
            //
            categoryControl.Configure();
            clubControl.Configure(true);
        }

        /// <summary>
        /// Passed to the category control as a callback rather than a value, so the relay category
        /// type is read from the current event when the control asks for it, not when it is
        /// constructed.
        /// </summary>
        private CategoryType GetCategoryType()
        {
            return view.DataTableCacheGet.Event.RelayCategoryType;
        }

        public void ShowRelayTeam(RelayTeam relayTeam)
        {
            teamName.Value = relayTeam.TeamName;
            categoryControl.Value = relayTeam.Category;
            clubControl.Value = relayTeam.Club;
            country.Value = relayTeam.Country;
            nonComp.Value = relayTeam.NonCompetitive;
        }

        /// <summary>
        /// Copies all five field values onto the team and saves it inside the caller's transaction,
        /// so this save is part of whatever else the caller does in that transaction.
        /// </summary>
        public void UpdateRelayTeam(DataTransaction transaction, RelayTeam relayTeam)
        {
            relayTeam.TeamName = teamName.Value;
            relayTeam.Category = categoryControl.Value;
            relayTeam.Club = clubControl.Value;
            relayTeam.Country = country.Value;
            relayTeam.NonCompetitive = nonComp.Value;
            //
            relayTeam.Save(transaction, false, false);
        }

        /// <summary>
        /// Returns an empty array when non-competitive is unchecked and a single confirmation
        /// question when it is checked.
        /// </summary>
        public MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>();
                //
                if (nonComp.Value)
                {
                    questions.Add(
                        new MultipleQuestion(
                            "Are you sure you want to mark this team as non-competitve?",
                            true,
                            null,
                            null));
                }
                //
                return questions.ToArray();
            }
        }
    }
}
