/*
 * Forms for attaching a membership to an archived SI-Card, and for editing or removing one. The
 * shared base builds a disabled card number, a membership type control supplied by the subclass,
 * and optional membership number and club fields. It checks a membership number against the
 * configured membership type of the same name in the singleton's list. The add form picks a type
 * from that list and saves a new CardArchiveMembership for the card. The modify form shows the
 * stored type read-only, validates against it, and saves or deletes the cached membership.
 */
#pragma warning disable 1591
#pragma warning disable 1573

namespace GaldaVio.SiTiming {
    using GaldaVio.Base;
    using GaldaVio.Data;
    using GaldaVio.SiTimingBase;
    using GaldaVio.SiTimingBase.MembershipTypeConfig;
    using GaldaVio.WinBase;
    using System.Collections.Generic;

    #region AddModifyCardArchiveMembershipViewBase
    public abstract class AddModifyCardArchiveMembershipViewBase<T> : View<SiTiming, SiTimingDatabase, T>
    where T : DataTableCacheGetCardArchive {

        /// <summary>
        /// Display only: it is disabled and not required, filled from the cached card archive on
        /// open, and never written back.
        /// </summary>
        private TextBoxCardNumber cardNumber;
        protected TextBoxText membershipNumber;
        protected TextBoxText club;

        public AddModifyCardArchiveMembershipViewBase(SiTiming application, View parentView)
        : base(application, parentView, false) { }

        /// <summary>
        /// Sealed, so subclasses shape only the type control, through CreateMembershipTypeControl.
        /// That control is therefore placed between the card number and the membership number.
        /// </summary>
        protected sealed override void DelayedBuild() {
            this.cardNumber = new TextBoxCardNumber(this);
            this.cardNumber.Label = "SI-Card Number";
            this.cardNumber.Enabled = false;
            this.cardNumber.Required = false;
            this.CreateMembershipTypeControl();
            this.membershipNumber = new TextBoxText(this);
            this.membershipNumber.Label = "Membership Number";
            this.membershipNumber.Length = 15;
            this.membershipNumber.CapsLock = true;
            this.membershipNumber.Required = false;
            this.club = new TextBoxText(this);
            this.club.Label = "Club";
            this.club.Length = 50;
            this.club.Required = false;
        }

        /// <summary>
        /// Each subclass must create and assign its own membershipType control here, because the
        /// base keeps no reference to it.
        /// </summary>
        protected abstract void CreateMembershipTypeControl();

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            this.cardNumber.Value = this.DataTableCacheGet.CardArchive.CardNumber;
        }

        /// <summary>
        /// Returns true for an empty membership number, so an empty number is never checked.
        /// Otherwise it finds the first type in CardArchiveMembershipTypesAll whose name matches
        /// exactly; the == comparison is ordinal and case-sensitive. If no type matches, validation
        /// fails with a message. If a type matches but MembershipTypeHelper.Validate rejects the
        /// number, the message uses that type's own label for the number.
        /// </summary>
        protected bool ValidateMembershipNumber(string membershipTypeName) {
            bool result = true;
            if(!string.IsNullOrEmpty(this.membershipNumber.Value)) {
                MembershipTypeConfig membershipTypeMatching = System.Array.Find(this.DataTableCacheGet.Singleton.CardArchiveMembershipTypesAll, findMembershipType => findMembershipType.Name == membershipTypeName);
                if(membershipTypeMatching == null) {
                    this.membershipNumber.ValidationError = "This membership type no longer exists, so cannot validate membership number.";
                    result = false;
                }
                else if(!MembershipTypeHelper.Validate(membershipTypeMatching, this.membershipNumber.Value)) {
                    this.membershipNumber.ValidationError = MembershipTypeHelper.MembershipNumberName(membershipTypeMatching) + " is invalid.";
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies only the number and club. The membership type is set when the record is
        /// constructed, and neither form changes it afterwards.
        /// </summary>
        protected void UpdateCardArchiveMembership(CardArchiveMembership cardArchiveMembership) {
            cardArchiveMembership.MembershipNumber = this.membershipNumber.Value;
            cardArchiveMembership.Club = this.club.Value;
        }
    }
    #endregion

    #region AddCardArchiveMembershipView
    public class AddCardArchiveMembershipView : AddModifyCardArchiveMembershipViewBase<DataTableCacheGetCardArchive>, ISaveView {

        private DropDownList<string> membershipType;

        public AddCardArchiveMembershipView(SiTiming application, View parentView)
        : base(application, parentView) { }

        protected override void CreateMembershipTypeControl() {
            this.membershipType = new DropDownList<string>(this);
            this.membershipType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.membershipType.Label = "Membership Type";
            // The data comes through a GetData delegate, so the list reflects the singleton's
            // current types whenever RefreshData runs on open.
            this.membershipType.GetData = this.GetMembershipTypeData;
        }

        /// <summary>
        /// Builds one entry per configured type, in the singleton's order, using the type's name as
        /// the value; an empty configuration gives an empty list.
        /// </summary>
        private DropDownList<string>.DropDownListData[] GetMembershipTypeData() {
            List<DropDownList<string>.DropDownListData> result = new List<DropDownList<string>.DropDownListData>();
            foreach(MembershipTypeConfig singletonMembershipType in this.DataTableCacheGet.Singleton.CardArchiveMembershipTypesAll) {
                result.Add(new DropDownList<string>.DropDownListData(singletonMembershipType.Name));
            }
            return result.ToArray();
        }

        public override string GetName() {
            return "Add Membership to SI-Card";
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            this.membershipType.RefreshData();
        }

        /// <summary>
        /// The membership number is checked only when a type is selected; with no selection this
        /// check is skipped.
        /// </summary>
        protected override bool ExtraValidation() {
            bool result = base.ExtraValidation();
            if(this.membershipType.ValueSelected && !this.ValidateMembershipNumber(this.membershipType.Value)) {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The chosen type name goes into the new record through its constructor.
        /// UpdateCardArchiveMembership then adds the number and club before the save, all in one
        /// transaction.
        /// </summary>
        public void Save() {
            base.RunTransactionShowErrorOrClose(delegate(DataTransaction transaction) {
                CardArchiveMembership newCardArchiveMembership = new CardArchiveMembership(this.DataTableCacheGet.CardArchive, this.membershipType.Value);
                this.UpdateCardArchiveMembership(newCardArchiveMembership);
                newCardArchiveMembership.Save(transaction, false, false);
            });
        }
    }
    #endregion

    #region ModifyCardArchiveMembershipView
    public class ModifyCardArchiveMembershipView : AddModifyCardArchiveMembershipViewBase<DataTableCacheGetCardArchiveMembership>, ISaveView, IDeleteView {

        /// <summary>
        /// Read-only text that shows the stored type name, since an existing membership's type is
        /// not editable.
        /// </summary>
        TextBoxText membershipType;

        public ModifyCardArchiveMembershipView(SiTiming application, View parentView)
        : base(application, parentView) {
        }

        protected override void CreateMembershipTypeControl() {

            this.membershipType = new TextBoxText(this);
            this.membershipType.Label = "Membership Type";
            this.membershipType.Enabled = false;
        }

        public override string GetName() {
            return "Modify Membership for SI-Card";
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            CardArchiveMembership cardArchiveMembership = this.DataTableCacheGet.CardArchiveMembership;
            this.membershipType.Value = cardArchiveMembership.MembershipTypeName;
            this.membershipNumber.Value = cardArchiveMembership.MembershipNumber;
            this.club.Value = cardArchiveMembership.Club;
        }

        /// <summary>
        /// Validates against the stored type name from the cache, not against the disabled
        /// control's text.
        /// </summary>
        protected override bool ExtraValidation() {
            bool result = base.ExtraValidation();
            if(!this.ValidateMembershipNumber(this.DataTableCacheGet.CardArchiveMembership.MembershipTypeName)) {
                result = false;
            }
            return result;
        }

        public void Save() {
            base.RunTransactionShowErrorOrClose(delegate(DataTransaction transaction) {
                CardArchiveMembership cardArchiveMembership = this.DataTableCacheGet.CardArchiveMembership;
                this.UpdateCardArchiveMembership(cardArchiveMembership);
                cardArchiveMembership.Save(transaction, false, false);
            });
        }

        /// <summary>
        /// Deletes the cached membership and passes CardArchiveMembershipDeleted to the delete
        /// runner.
        /// </summary>
        public void Delete() {
            base.RunTransactionDeleteShowErrorOrClose(delegate(DataTransaction transaction) {
                this.DataTableCacheGet.CardArchiveMembership.Delete(transaction, false);
            }, this.DataTableCacheGet.CardArchiveMembershipDeleted);
        }
    }
    #endregion
}
#pragma warning restore 1591
