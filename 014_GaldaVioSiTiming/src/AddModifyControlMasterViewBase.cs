/*
 * Holds the form shared by the add and modify control master screens. DelayedBuild creates the
 * fields, and OpenViewShowData sets the time formats, clears the station rows and shows the
 * lon/lat boxes only under a licence. ExtraValidation checks the published code and the coordinate
 * pair before saving, with subclasses deciding through IsDuplicateControlMaster whether a matching
 * code is a clash. The subclasses in this document call UpdateControlMaster inside their own
 * transaction and then Recalc to recalculate the event.
 */
using GaldaVio.SiTimingBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// T is constrained to DataTableCacheGetEvent, so DataTableCacheGet.Event is available to every
    /// method here whichever cache type the subclass uses.
    /// </summary>
    public abstract class AddModifyControlMasterViewBase<T> : WinBase.View<SiTiming, SiTimingBase.SiTimingDatabase, T> where T : DataTableCacheGetEvent
    {
        protected ControlMasterBasicDetailsControl<T> basicDetails;
        protected WinBase.CheckBox stopControl, suppressSplit, radioControl;
        protected WinBase.TextBoxTime punchWindow;
        protected WinBase.DropDownList<bool?> useMinTimes;
        protected WinBase.TextBoxText stationLabel, threeLetterWord;
        protected WinBase.TextBoxInteger numberStations;
        protected WinBase.TextBoxText stationFittingNotes;
        protected WinBase.TextBoxTime beaconMiniMassStartWindow;
        protected WinBase.TextBoxDecimal x, y;

        public AddModifyControlMasterViewBase(SiTiming application, WinBase.View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            basicDetails = new ControlMasterBasicDetailsControl<T>(this, null);
            stopControl = new WinBase.CheckBox(this);
            stopControl.Text = "Stop Control?";
            suppressSplit = new WinBase.CheckBox(this);
            suppressSplit.Text = "Suppress any non-course punches at this control from public view?";
            radioControl = new WinBase.CheckBox(this);
            radioControl.Text = "Interim Results Control?";
            punchWindow = new WinBase.TextBoxTime(this);
            punchWindow.Label = "Punch Window (override)";
            punchWindow.Required = false;
            useMinTimes = new WinBase.DropDownList<bool?>(this);
            useMinTimes.BlankMode = WinBase.DropDownListBlankMode.AddBlankOption;
            useMinTimes.Label = "Punch Time to Use (override)";
            useMinTimes.Required = false;
            // The override list offers two choices, built from CombinedPunch.MinMaxText for true
            // and false, alongside the blank option added by BlankMode.
            useMinTimes.Data = new WinBase.DropDownList<bool?>.DropDownListData[] { CreateUseMinTimeDropDownListData(true), CreateUseMinTimeDropDownListData(false) };
            beaconMiniMassStartWindow = new WinBase.TextBoxTime(this);
            beaconMiniMassStartWindow.Label = "Beacon Mini-Mass Start";
            beaconMiniMassStartWindow.Required = false;
            stationLabel = new WinBase.TextBoxText(this);
            stationLabel.Label = "Station Labelled";
            stationLabel.Length = 30;
            stationLabel.Required = false;
            threeLetterWord = new WinBase.TextBoxText(this);
            threeLetterWord.Label = "Three Letter Word";
            threeLetterWord.Length = 3;
            threeLetterWord.Required = false;
            numberStations = new WinBase.TextBoxInteger(this);
            numberStations.Label = "Number of Stations";
            // Clearing the form resets the station count to 1, and unlike the other inputs here
            // Required is not set to false.
            numberStations.ClearValue = 1;
            stationFittingNotes = new WinBase.TextBoxText(this);
            stationFittingNotes.Label = "Station Fitting";
            stationFittingNotes.Length = 100;
            stationFittingNotes.Required = false;
            // x and y sit together in one layout panel, and only x carries the Lon/Lat label.
            WinBase.LayoutPanel gpsPnl = new WinBase.LayoutPanel(this, true);
            x = new WinBase.TextBoxDecimal(gpsPnl);
            x.Label = "Lon/Lat";
            x.Required = false;
            y = new WinBase.TextBoxDecimal(gpsPnl);
            y.Required = false;
        }

        private WinBase.DropDownList<bool?>.DropDownListData CreateUseMinTimeDropDownListData(bool useMin)
        {
            // The shown text is MinMaxText's wording for the flag followed by " Punch Time", and
            // the stored value is the flag itself.
            return new WinBase.DropDownList<bool?>.DropDownListData(CombinedPunch.MinMaxText(useMin) + " Punch Time", useMin);
        }

        protected override void OpenViewShowData()
        {
            // Base behaviour runs first, then the event settings; station rows are cleared each
            // time, so a subclass that fills them afterwards starts from empty.
            base.OpenViewShowData();
            Event @event = DataTableCacheGet.Event;
            basicDetails.Configure();
            basicDetails.ClearStationRows();
            // Both time boxes follow the event's display time format.
            punchWindow.TimeFormat = @event.CombinedEvent.TimeFormat(TimeFormatType.Display);
            beaconMiniMassStartWindow.TimeFormat = @event.CombinedEvent.TimeFormat(TimeFormatType.Display);
            // The GPS boxes are visible only when the active licence includes the
            // ControlMasterGPSReference product.
            x.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(Base.LicenceDetails.Products.ControlMasterGPSReference);
            y.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(Base.LicenceDetails.Products.ControlMasterGPSReference);
        }

        protected override bool ExtraValidation()
        {
            // Starts from the base result and only ever turns it false, so every check below still
            // runs and can report its own error.
            bool result = base.ExtraValidation();
            string message = null;
            // An empty published code skips the clash lookup; otherwise the event is searched for
            // that code, the subclass decides whether a match is a clash, and the resulting
            // message is passed to basicDetails.Validate.
            if (!string.IsNullOrEmpty(basicDetails.PublishedCode))
            {
                ControlMaster duplicateFound = DataTableCacheGet.Event.GetControlMasterByPublishedCode(basicDetails.PublishedCode);
                if (duplicateFound != null && IsDuplicateControlMaster(duplicateFound))
                {
                    message = "This code already exists.";
                    result = false;
                }
            }
            if (!basicDetails.Validate(message))
                result = false;
            // Fails when exactly one coordinate parses, e.g. x = 12.5 with y empty; y's error is
            // set only when y has none already, so an earlier error is kept.
            if ((x.ValueAsDouble == null != (y.ValueAsDouble == null)) && String.IsNullOrEmpty(y.ValidationError))
            {
                y.ValidationError = "You must enter both values or neither.";
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns whether a control master found with the same published code should block the
        /// save.
        /// </summary>
        abstract protected bool IsDuplicateControlMaster(ControlMaster duplicateFound);

        public override WinBase.MultipleQuestion[] SaveQuestions
        {
            get
            {
                // Appends the station details' questions to those of the base view.
                List<WinBase.MultipleQuestion> list = new List<WinBase.MultipleQuestion>(base.SaveQuestions);
                list.AddRange(basicDetails.SaveQuestions(false));
                return list.ToArray();
            }
        }

        /// <summary>
        /// Copies each form field onto the given record, then saves it through
        /// SaveAndCheckStopControl in the caller's transaction.
        /// </summary>
        protected void UpdateControlMaster(Data.DataTransaction transaction, ControlMaster controlMaster)
        {
            basicDetails.UpdateControlMaster(controlMaster);
            controlMaster.StopControl = stopControl.Value;
            controlMaster.BeaconMiniMassStartWindow = beaconMiniMassStartWindow.Value;
            controlMaster.SuppressSplit = suppressSplit.Value;
            controlMaster.InterimResults = radioControl.Value;
            controlMaster.PunchWindow = punchWindow.Value;
            controlMaster.UseMinTimesOverride = useMinTimes.Value;
            controlMaster.Label = stationLabel.Value;
            controlMaster.ThreeLetterWord = threeLetterWord.Value;
            // The count is unwrapped directly, so this needs the box to hold a number; a null
            // would throw InvalidOperationException.
            controlMaster.NumberStations = numberStations.Value.Value;
            controlMaster.StationFittingNotes = stationFittingNotes.Value;
            // A point is stored only when both coordinates are present, matching the
            // both-or-neither check in ExtraValidation; otherwise the record's point is set to
            // null.
            if (x.ValueAsDouble != null && y.ValueAsDouble != null)
                controlMaster.LonLat = new GPS.PointDouble(x.ValueAsDouble.Value, y.ValueAsDouble.Value);
            else
                controlMaster.LonLat = null;
            controlMaster.SaveAndCheckStopControl(transaction);
        }
        /// <summary>
        /// Hands this view and the callback to Recalculator.RecalcCheckEvent;
        /// ModifyControlMasterView passes null when nothing should follow.
        /// </summary>
        protected void Recalc(WinBase.WinApplication.WorkerSuccessDelegate successDelegate)
        {
            Recalculator.RecalcCheckEvent(this, successDelegate);
        }

    }
}
