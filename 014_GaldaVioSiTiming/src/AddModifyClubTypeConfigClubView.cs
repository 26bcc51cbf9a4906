/*
 * Provides the form for adding a club to the event's fixed club list, or for changing or deleting
 * one club in it. The caller sets Club before the view opens, and a null club means a new one is
 * being added. OpenViewShowData takes the name length and caps lock setting from the club type
 * config and fills in the existing values. ExtraValidation rejects a name or ID that another club
 * already uses. Save and Delete both rebuild the whole list without the edited club and pass it to
 * the base class's UpdateCombinedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClubTypeConfig;

namespace GaldaVio.SiTiming
{
    public class AddModifyClubTypeConfigClubView : ClubTypeConfigClubViewBase, ISaveView, IDeleteView
    {
        /// <summary>
        /// The club being edited. It is matched to list entries by its Name, and null means a new
        /// club is being added.
        /// </summary>
        private Club club;

        private TextBoxText name;
        private TextBoxText id;

        public AddModifyClubTypeConfigClubView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            this.name = new TextBoxText(this);
            this.name.Label = "Name";
            this.id = new TextBoxText(this);
            this.id.Label = "ID";
            // The ID may be left blank, and the duplicate ID check below skips blank values.
            this.id.Required = false;
        }

        public override String GetName()
        {
            if (this.club != null)
            {
                return "Modify Club";
            }
            else
            {
                return "Add Club";
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;

            // Uses the same length and caps lock rules as the club type config, so names typed
            // here follow the limits that import enforces.
            this.name.Length = eventr.ClubType.MaxLength;
            this.name.CapsLock = eventr.ClubType.CapsLock;

            if (this.club != null)
            {
                this.name.Value = this.club.Name;
                this.id.Value = this.club.ID;
            }
        }

        protected override bool ExtraValidation()
        {
            bool result = base.ExtraValidation();

            CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
            if (!String.IsNullOrEmpty(this.name.Value) && eventr.ClubType.ClubList.Club != null)
            {
                foreach(Club untouchedClub in  eventr.ClubType.ClubList.Club)
                {
                    // Names are compared without regard to case through ToUpper, so "abc" clashes
                    // with an existing "ABC".
                    if (this.name.Value.ToUpper() == untouchedClub.Name.ToUpper())
                    {
                        // When editing, a match with the club's own current name is not a
                        // duplicate, so renaming "Abc" to "ABC" passes.
                        if (this.club == null || this.club.Name.ToUpper() != this.name.Value.ToUpper())
                        {
                            this.name.ValidationError = "This is a duplicate name.";
                            result = false;
                        }
                    }
                }
            }
            if (!String.IsNullOrEmpty(this.id.Value) && eventr.ClubType.ClubList.Club != null)
            {
                foreach (Club untouchedClub in eventr.ClubType.ClubList.Club)
                {
                    if (!String.IsNullOrEmpty(untouchedClub.ID) &&
                        this.id.Value == untouchedClub.ID)
                    {
                        // IDs must match exactly, case included, and an entry whose name equals
                        // the edited club's name counts as the club itself.
                        if (this.club == null || this.club.Name != untouchedClub.Name)
                        {
                            this.id.ValidationError = "This is a duplicate ID.";
                            result = false;
                        }
                    }
                }
            }
            return result;
        }

        public void Save()
        {
            this.Update(false);
        }

        public void Delete()
        {
            this.Update(true);
        }

        /// <summary>
        /// Copies every list entry except the edited one, matched by exact name, and then adds the
        /// form's club back unless this is a delete. When adding, the club is null, so every
        /// existing entry is kept.
        /// </summary>
        private void Update(bool isDelete)
        {
            List<Club> clubs = new List<Club>();
            CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
            if (eventr.ClubType.ClubList.Club != null)
            {
                foreach (Club untouchedClub in eventr.ClubType.ClubList.Club)
                {
                    if (this.club == null || this.club.Name != untouchedClub.Name)
                    {
                        clubs.Add(untouchedClub);
                    }
                }
            }
            if (!isDelete)
            {
                Club newClub = new Club();
                newClub.Name = this.name.Value;
                newClub.ID = this.id.Value;
                clubs.Add(newClub);
            }

            // The base method sorts the array by name and writes it in a transaction.
            this.UpdateCombinedEvent(clubs.ToArray());
        }

        /// <summary>
        /// Write-only. The drill-down in ViewClubTypeConfigView sets it before the view opens.
        /// </summary>
        public Club Club
        {
            set
            {
                this.club = value;
            }
        }
    }
}
