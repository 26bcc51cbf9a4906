/*
 * Edits the list of time offsets on an event, one bordered panel of controls per offset. Panels
 * are never deleted: removing one hides and clears it, and adding reuses a hidden panel or creates
 * a new one. OpenViewShowData sets each panel's time format, loads the event's offsets into the
 * first panels and hides the rest. Save writes the values of the visible panels back to the event
 * in a transaction. After a successful save it runs the recalculation check and closes the view.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using TimeOffsetConfig = GaldaVio.SiTimingBase.TimeOffsetConfig;

namespace GaldaVio.SiTiming;

/// <summary>
/// View for managing time offsets for an event.
/// </summary>
public partial class TimeOffsetsView(SiTiming application, View parentView)
    : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>(application, parentView, false), ISaveView
{
    /// <summary>
    /// Holds the panel with the time offset configs.
    /// </summary>
    private LayoutPanel timeOffsetsPanel;

    /// <summary>
    /// Holds the time offset controls.
    /// </summary>
    private List<TimeOffsetControl> timeOffsetControls;

    protected override void DelayedBuild()
    {
        this.timeOffsetsPanel = new LayoutPanel(this, false);
        // Every TimeOffsetControl adds itself to this list in its constructor, so the list also
        // holds hidden panels.
        this.timeOffsetControls = [];

        var b1 =
            new Button(this) { Text = "Add Offset", ClickDelegate = AddTimeOffset };
        b1.SetImage("Plus.gif");
    }

    /// <summary>
    /// Adds another time offset.
    /// </summary>
    private void AddTimeOffset()
    {
        // The redraw wraps the change so that showing a panel is redrawn in one go.
        RedrawSmoothly(
            delegate
            {
                // try to reactivate one
                TimeOffsetControl toc = null;
                // The loop resets its pick at every visible control, so it finds the first hidden
                // panel after the last visible one. For example, with panels visible, hidden,
                // visible, hidden, hidden it picks the fourth. A hidden panel that comes before a
                // visible one is not reused.
                foreach (var c in this.timeOffsetControls)
                {
                    if (c.Visible) toc = null;
                    else if (toc == null) toc = c;
                }

                // none to reactivate, add one
                if (toc == null)
                    toc = new TimeOffsetControl(this);

                // Setting Visible also makes the time field required again.
                toc.Visible = true;
            });
    }

    public override string GetName()
    {
        return "Time Offsets";
    }

    protected override void OpenViewShowData()
    {
        // Time formats are set before values are loaded, so the times are shown in the combined
        // event's display format.
        base.OpenViewShowData();

        // configure all offsets
        foreach (var toc in this.timeOffsetControls)
            toc.Configure();

        // set them
        var offsets = this.DataTableCacheGet.Event.TimeOffsets;
        // The index is declared outside the loop so that the second loop hides only the panels
        // beyond the last loaded offset.
        var i = 0;
        for (; i < offsets.Length; i++)
        {
            // The constructor adds the new control to timeOffsetControls, so index i is valid on
            // the next line.
            if (i == this.timeOffsetControls.Count)
                new TimeOffsetControl(this);

            this.timeOffsetControls[i].Visible = true;
            this.timeOffsetControls[i].Value = offsets[i];
        }

        // Leftover panels from an earlier opening are hidden and cleared rather than removed.
        for (; i < this.timeOffsetControls.Count; i++)
        {
            this.timeOffsetControls[i].Visible = false;
            this.timeOffsetControls[i].Value = null;
        }
    }

    /// <summary>
    /// After the save the results are recalculated if the change needs it, then the view closes.
    /// </summary>
    private void SaveSucceeded()
    {
        // The close is passed in as the callback, so the view closes only after the recalculation
        // check has run.
        Recalculator.RecalcCheckEvent(this, Application.CloseView);
    }

    public void Save()
    {
        RunTransactionShowError(
            delegate(DataTransaction transaction)
            {
                var evt = this.DataTableCacheGet.Event;

                var offsets = new List<TimeOffsetConfig.TimeOffset>();
                // A visible panel whose time is blank gives null, and that null still goes into
                // the list.
                foreach (var toc in this.timeOffsetControls)
                    if (toc.Visible) offsets.Add(toc.Value);

                // The saved offsets follow panel order, so a reused hidden panel keeps its earlier
                // place in the list.
                evt.TimeOffsets = offsets.ToArray();
                evt.Save(transaction, false, false);
            },
            SaveSucceeded);
    }

    /// <summary>
    /// Control to configure a time offset.
    /// </summary>
    private class TimeOffsetControl
    {
        /// <summary>
        /// Creates the time offset control.
        /// </summary>
        public TimeOffsetControl(TimeOffsetsView view)
        {
            this.view = view;
            // Adding itself to the list here means callers never add the control themselves.
            this.view.timeOffsetControls.Add(this);

            // Each offset gets its own bordered panel inside the shared offsets panel.
            var panel = new LayoutPanel(this.view.timeOffsetsPanel, false) { Border = true };

            this.timeOffset = new TextBoxTime(panel)
                { Label = "Time Offset" };

            this.stationMode =
                new DropDownList<StationMode>(panel)
                {
                    Label = "Station Mode",
                    BlankMode = DropDownListBlankMode.AddBlankOption,
                    Required = false
                };
            // The station mode list uses the standard station mode order and has a blank option,
            // so no mode can be chosen.
            this.stationMode.SetDataDirect(StationModeConstants.StandardOrder);

            this.electronicCode = new TextBoxInteger(panel) { Label = "Electronic Code", Required = false };

            this.serialNumber = new TextBoxInteger(panel) { Label = "Serial No", Required = false };

            this.removeTimeOffset =
                new Button(panel) { Text = "Remove Offset", ClickDelegate = RemoveTimeOffset };
            this.removeTimeOffset.SetImage("Minus.gif");

            // The label sits in the shared panel, not this control's panel, and is hidden and
            // shown together with it.
            this.blankLine = new Label(this.view.timeOffsetsPanel);

            // already open?
            if (this.view.Application.CurrentOpenView == this.view)
                Configure();
        }

        private TimeOffsetsView view;
        private bool visible;
        private TextBoxTime timeOffset;
        private DropDownList<StationMode> stationMode;
        private TextBoxInteger electronicCode;
        private TextBoxInteger serialNumber;
        private Button removeTimeOffset;
        private Label blankLine;

        /// <summary>
        /// Invoked to remove one of these time offsets.
        /// </summary>
        private void RemoveTimeOffset()
        {
            // Hiding and clearing happen in one redraw, and the control stays in the list for
            // reuse by AddTimeOffset.
            this.view.RedrawSmoothly(
                delegate
                {
                    Visible = false;
                    Value = null;
                });
        }

        /// <summary>
        /// Configures our parent form with details of this time offset.
        /// </summary>
        public void Configure()
        {
            // The time box uses the combined event's time-of-day display format.
            this.timeOffset.TimeFormat =
                this.view.DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
        }

        /// <summary>
        /// The offset is visible or not.
        /// </summary>
        public bool Visible
        {
            get { return this.visible; }

            set
            {
                // Making the time required only while visible means hidden panels with a blank
                // time do not fail validation.
                this.visible = value;

                this.timeOffset.Visible = value;
                this.timeOffset.Required = value;

                this.stationMode.Visible = value;
                this.electronicCode.Visible = value;
                this.serialNumber.Visible = value;
                this.removeTimeOffset.Visible = value;
                this.blankLine.Visible = value;
            }
        }

        /// <summary>
        /// Get/set the time offset.
        /// </summary>
        public TimeOffsetConfig.TimeOffset Value
        {
            get
            {
                // Returns null when the panel is hidden or its time is blank; otherwise it builds
                // a new TimeOffset from the fields.
                TimeOffsetConfig.TimeOffset set = null;
                if (Visible && (this.timeOffset.Value != null))
                {
                    set = new TimeOffsetConfig.TimeOffset();
                    set.Time = (timeOffset.Value).Value;
                    // StationMode is set only when an option is selected, so choosing the blank
                    // option leaves it unset.
                    if (this.stationMode.ValueSelected) set.StationMode = this.stationMode.Value;
                    set.ElectronicCode = this.electronicCode.Value;
                    set.SerialNumber = this.serialNumber.Value;
                }

                return set;
            }

            set
            {
                // A null value clears all four fields; otherwise each field takes the matching
                // property, and station mode is cleared when it has none.
                if (value != null)
                    (timeOffset).Value = value.Time;
                else
                    this.timeOffset.Clear();

                if ((value != null) && (value.StationMode != null))
                    this.stationMode.Value = value.StationMode.Value;
                else
                    this.stationMode.Clear();

                if (value != null)
                    this.electronicCode.Value = value.ElectronicCode;
                else
                    this.electronicCode.Clear();

                if (value != null)
                    this.serialNumber.Value = value.SerialNumber;
                else
                    this.serialNumber.Clear();
            }
        }
    }
}
