/*
 * Add and modify forms for the award levels of a course. The shared generic base builds gender,
 * age range, time and standard controls, and only shows the view for time-based courses whose
 * combined event allows exactly one competitor. It copies the control values onto an AwardLevel
 * and saves it inside the caller's transaction. AddAwardLevelView saves a new AwardLevel tied to
 * the cached course and then clears the form. ModifyAwardLevelView loads the cached award level
 * into the controls, then saves it back or deletes it.
 */
#pragma warning disable 1573
namespace GaldaVio.SiTiming {
    using GaldaVio.SiTimingBase;
    using GaldaVio.Data;
    using GaldaVio.WinBase;

    public abstract class AddModifyAwardLevelViewBase<T> : View<SiTiming, SiTimingDatabase, T>
    where T : DataTableCacheGetCourse {

        /// <summary>
        /// Nullable gender type lets this optional control hold no gender; its value is copied
        /// unchanged to AwardLevel.Gender.
        /// </summary>
        protected DropDownList<Gender?> gender;
        protected TextBoxInteger _objAgeFrom;
        protected TextBoxInteger _objAgeTo;
        protected TextBoxTime _objTime;
        protected TextBoxText _objStandard;

        public AddModifyAwardLevelViewBase(SiTiming application, View parentView)
        : base(application, parentView, false) {
        }

        /// <summary>
        /// Gender and both age bounds are optional, and the standard is capped at 15 characters;
        /// the time and standard controls keep their default Required setting.
        /// </summary>
        protected override void DelayedBuild() {
            this.gender = new DropDownList<Gender?>(this);
            this.gender.Label = "Gender";
            this.gender.BlankMode = DropDownListBlankMode.AddBlankOption;
            this.gender.Data = this.Application.GetStandardGenderData();
            this.gender.Required = false;
            this._objAgeFrom = new TextBoxInteger(this);
            this._objAgeFrom.Label = "Age From";
            this._objAgeFrom.Required = false;
            this._objAgeTo = new TextBoxInteger(this);
            this._objAgeTo.Label = "Age To";
            this._objAgeTo.Required = false;
            this._objTime = new TextBoxTime(this);
            this._objTime.Label = "Time";
            this._objStandard = new TextBoxText(this);
            this._objStandard.Label = "Standard";
            this._objStandard.Length = 15;
        }

        /// <summary>
        /// Both conditions must hold or the view is hidden. For example, a time-scored course in an
        /// event allowing two competitors is rejected, and so is a one-competitor course not scored
        /// by time.
        /// </summary>
        protected override bool CanShowView() {
            bool result = base.CanShowView();
            if(this.DataTableCacheGet.Course.ResultMethod != ResultMethod.Time || this.DataTableCacheGet.Course.Event.CombinedEvent.MaxNumberCompetitors != 1) {
                result = false;
            }
            return result;
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            // The display format comes from the combined event, so it is set on every open, before
            // a derived form loads a stored time into the control.
            this._objTime.TimeFormat = this.DataTableCacheGet.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
        }

        /// <summary>
        /// Shared by the add and modify forms: it writes every control into the given record and
        /// saves it within the caller's transaction. The time is read through .Value.Value, so this
        /// relies on the time control holding a value. Age bounds are stored as entered, including
        /// null.
        /// </summary>
        protected void UpdateAwardLevel(DataTransaction transaction, AwardLevel awardLevel) {
            awardLevel.Gender = this.gender.Value;
            awardLevel.AgeFrom = this._objAgeFrom.Value;
            awardLevel.AgeTo = this._objAgeTo.Value;
            awardLevel.Time = this._objTime.Value.Value;
            awardLevel.Standard = this._objStandard.Value;
            awardLevel.Save(transaction, false, false);
        }
    }

    public class AddAwardLevelView : AddModifyAwardLevelViewBase<DataTableCacheGetCourse>, ISaveView {

        public AddAwardLevelView(SiTiming application, View parentView)
        : base(application, parentView) {
        }

        public override string GetName() {
            return "Add Award Level";
        }

        /// <summary>
        /// Clears the view after a successful save instead of closing it, so further levels can be
        /// added to the same course.
        /// </summary>
        public void Save() {
            this.RunTransactionShowError(delegate(DataTransaction transaction) {
                this.UpdateAwardLevel(transaction, new AwardLevel(this.DataTableCacheGet.Course));
            }, this.ClearView);
        }
    }

    public class ModifyAwardLevelView : AddModifyAwardLevelViewBase<DataTableCacheGetAwardLevel>, ISaveView, IDeleteView {

        public ModifyAwardLevelView(SiTiming application, View parentView)
        : base(application, parentView) {
        }

        public override string GetName() {
            return "Modify Award Level";
        }

        protected override void OpenViewShowData() {
            // The base call runs first, so the time format is already set when the stored time is
            // placed in the control.
            base.OpenViewShowData();
            AwardLevel awardLevel = this.DataTableCacheGet.AwardLevel;
            this.gender.Value = awardLevel.Gender;
            this._objAgeFrom.Value = awardLevel.AgeFrom;
            this._objAgeTo.Value = awardLevel.AgeTo;
            this._objTime.Value = awardLevel.Time;
            this._objStandard.Value = awardLevel.Standard;
        }

        public void Save() {
            this.RunTransactionShowErrorOrClose(delegate(DataTransaction transaction) {
                this.UpdateAwardLevel(transaction, this.DataTableCacheGet.AwardLevel);
            });
        }

        /// <summary>
        /// Deletes through the cached instance and passes AwardLevelDeleted to the delete runner
        /// along with the transaction body.
        /// </summary>
        public void Delete() {
            this.RunTransactionDeleteShowErrorOrClose(delegate(DataTransaction transaction) {
                this.DataTableCacheGet.AwardLevel.Delete(transaction, false);
            }, this.DataTableCacheGet.AwardLevelDeleted);
        }
    }
}
