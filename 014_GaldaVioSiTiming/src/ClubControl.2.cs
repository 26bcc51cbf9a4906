/*
 * Provides a club input that shows either a free-text box or a drop-down list of club names with a
 * refresh button, chosen by the ClubTypeConfig passed to Configure. The list is used when the type
 * has a ClubList that is not marked IDLookupOnly; otherwise free text is used. Configure rebuilds
 * the list from ClubList.Club names and keeps the current choice when it is still listed. The
 * refresh button reloads the owning view's cache and calls Configure again with the reloaded
 * combined event's ClubType. Value, Enabled and SaveQuestions follow the same list-or-text rule.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClubTypeConfig;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class ClubControl
    {
        /// <summary>
        /// Kept so the refresh button can reload the view's data cache.
        /// </summary>
        private View<SiTiming> view;
        private TextBoxText clubFree;
        private DropDownList<string> clubFixed;
        private Button clubFixedRefresh;
        private ClubTypeConfig clubType;

        public ClubControl( View<SiTiming> view, LayoutBase layoutBase )
        {
            this.view = view;
            this.clubFree = new TextBoxText( layoutBase );
            this.clubFree.Required = false;

            // The drop-down and its refresh button share one panel, so they are laid out together.
            LayoutPanel panel = new LayoutPanel( layoutBase, true );
            this.clubFixed = new DropDownList<string>( panel );
            this.clubFixed.Required = false;
            this.clubFixed.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.clubFixedRefresh = new Button( panel );
            this.clubFixedRefresh.SetImage( "Refresh.gif" );
            this.clubFixedRefresh.ClickDelegate = this.ClubFixedRefresh;
        }

        public void Configure( ClubTypeConfig clubType )
        {
            this.clubType = clubType;

            // UseClubFixed reads clubType, so it must be assigned before these lines run.
            this.clubFree.Visible = ( clubType != null && !this.UseClubFixed );
            this.clubFixed.Visible = ( clubType != null && this.UseClubFixed );
            // The refresh button appears only alongside the fixed list.
            this.clubFixedRefresh.Visible = this.clubFixed.Visible;

            if ( clubType != null )
            {
                this.clubFree.Label = clubType.Label;
                this.clubFixed.Label = clubType.Label;
                this.clubFixedRefresh.Text = "Refresh " + clubType.Label + " List";

                this.clubFree.CapsLock = clubType.CapsLock;
                // The free-text box takes its length limit from the club type's MaxLength.
                this.clubFree.Length = clubType.MaxLength;

                List<string> clubsList = new List<string>();
                // A missing ClubList or Club array gives an empty list.
                if ( clubType.ClubList != null && clubType.ClubList.Club != null )
                {
                    foreach ( Club club in clubType.ClubList.Club )
                    {
                        clubsList.Add( club.Name );
                    }
                }

                // The selection is captured before SetDataDirect replaces the list. It is set back
                // only if the same name is in the new list; otherwise it is not reassigned.
                string currentClub = this.clubFixed.Value;
                this.clubFixed.SetDataDirect( clubsList.ToArray() );

                // reselect previous value, in case it came from the imported list.
                if ( !string.IsNullOrEmpty( currentClub ) && clubsList.Contains( currentClub ) )
                {
                    this.clubFixed.Value = currentClub;
                }
            }
        }

        private void ClubFixedRefresh()
        {
            // The cache is refreshed before CombinedEvent is read, so Configure receives the
            // reloaded ClubType.
            this.view.DataTableCacheRefresh();

            this.Configure( this.view.DataTableCacheGet<CombinedEvent>().ClubType );
        }

        private bool UseClubFixed
        {
            get
            {
                // IDLookupOnly forces free text even when a club list exists.
                return ( ( this.clubType != null && this.clubType.ClubList != null && !this.clubType.ClubList.IDLookupOnly ) );
            }
        }

        public string Value
        {
            get
            {
                // This is the same rule that decides visibility, so the value always comes from
                // the visible control.
                if ( this.UseClubFixed )
                {
                    return this.clubFixed.Value;
                }
                else
                {
                    return this.clubFree.Value;
                }
            }
            set
            {
                if ( this.UseClubFixed )
                {
                    this.clubFixed.Value = value;
                }
                else
                {
                    this.clubFree.Value = value;
                }
            }
        }

        public bool Enabled
        {
            set
            {
                if ( this.UseClubFixed )
                {
                    this.clubFixed.Enabled = value;
                }
                else
                {
                    this.clubFree.Enabled = value;
                }
            }
        }

        public MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>();

                if ( this.clubType != null )
                {
                    // With ShouldHave, a blank club asks the user to confirm rather than blocking
                    // the save.
                    if ( this.clubType.ClubRequired == RequiredField.ShouldHave && string.IsNullOrEmpty( this.Value ) )
                    {
                        questions.Add( new MultipleQuestion( this.clubType.Label + " has been left blank. Continue?", true, null, null ) );
                    }
                }

                return questions.ToArray();
            }
        }
    }
}
