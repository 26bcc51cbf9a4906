/*
 * Edits the timing settings of the current event, held in DataTableCacheGet.Event. DelayedBuild
 * creates the controls, and OpenViewShowData fills the duration choices and copies the event's
 * stored values into the controls. ConfigureEarliestPunch keeps the earliest-punch box in step
 * with the chosen maximum duration, both on open and through the duration list's change delegate.
 * ExtraValidation checks the edited values against each other and against data already recorded
 * for the event. Save copies every control back onto the event inside a transaction, and
 * SaveQuestions can add a confirmation before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyEventGaldaVioSettingsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        CheckBox lazyPunching;
        TextBoxTime punchingWindow;
        CheckBox enableForceValidResult;
        DropDownList<MaxDuration> maxDuration;
        TextBoxTime earliestPunch;
        TextBoxTime blockPunchesBefore;
        DropDownList<NumberDownloads> numberDownloads;
        DropDownList<UseNonDownloadData> useNonDownloadData;
        DropDownList<bool> allowCardReuse;
        CheckBoxList<CardType> cardTypesAllowed;
        CheckBox ignorePunchesNotFromThisEvent, externalSourceTimes;

        public ModifyEventGaldaVioSettingsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Only creates and labels the controls. Values and time formats depend on the event, so
        /// they are left to OpenViewShowData.
        /// </summary>
        protected override void DelayedBuild()
        {
            lazyPunching = new CheckBox(this);
            lazyPunching.Text = "Lazy Punching";

            punchingWindow = new TextBoxTime(this);
            punchingWindow.Label = "Punching Window";

            enableForceValidResult = new CheckBox(this);
            enableForceValidResult.Text = "Enable Force Valid Result? (used when you don't want to be too strict with correct punching)";

            maxDuration = new DropDownList<MaxDuration>(this);
            maxDuration.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            maxDuration.Label = "Maximum Duration";
            // ChangeMaxDuration is hooked up here so that the enabled and required state of
            // earliestPunch follows the selected duration.
            maxDuration.ChangeDelegate = ChangeMaxDuration;

            earliestPunch = new TextBoxTime(this);
            earliestPunch.Label = "Earliest Punch";

            blockPunchesBefore = new TextBoxTime(this);
            blockPunchesBefore.Label = "Block Punches Before";
            // This box is optional. Save also stores its value without the TimeSpan cast used for
            // the other two time boxes.
            blockPunchesBefore.Required = false;

            numberDownloads = new DropDownList<NumberDownloads>(this);
            numberDownloads.Label = "Number of Downloads per SI-Card";
            numberDownloads.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            // The choices are every NumberDownloads value, taken straight from the enum.
            numberDownloads.SetDataDirect((NumberDownloads[])Enum.GetValues(typeof(NumberDownloads)));

            useNonDownloadData = new DropDownList<UseNonDownloadData>(this);
            useNonDownloadData.Label = "Use non-download data in the result?";
            useNonDownloadData.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            useNonDownloadData.SetDataDirect((UseNonDownloadData[])Enum.GetValues(typeof(UseNonDownloadData)));

            allowCardReuse = new DropDownBoolean(this);
            allowCardReuse.Label = "Allow re-use of SI-Cards?";

            cardTypesAllowed = new CheckBoxList<CardType>(this, CheckBoxListStyle.Horizontal);
            cardTypesAllowed.Label = "SI-Card Types Allowed";
            // Enum.GetValues returns one entry per named member. Distinct stops two names that
            // share a value from giving two identical boxes. The boxes are read and written as
            // combined flags through ValueFlags.
            cardTypesAllowed.SetDataDirect(((CardType[])Enum.GetValues(typeof(CardType))).Distinct().ToArray());

            ignorePunchesNotFromThisEvent = new CheckBox(this);
            ignorePunchesNotFromThisEvent.Text = "Ignore punches not at controls on this Event?";

            externalSourceTimes = new CheckBox(this);
            externalSourceTimes.Text = "Use FinishLynx times?";
        }

        public override string GetName()
        {
            return "GaldaVio Settings";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            var evt = DataTableCacheGet.Event;
            // The punching window uses the event's duration format. The two time-of-day boxes
            // below use its time-of-day format.
            punchingWindow.TimeFormat = evt.CombinedEvent.TimeFormat(TimeFormatType.Display);
            earliestPunch.TimeFormat = evt.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
            blockPunchesBefore.TimeFormat = evt.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

            // The duration items are assigned before maxDuration.Value is set below, so the stored
            // duration has items to match. Each item's label differs from its enum name.
            maxDuration.Data = new DropDownList<MaxDuration>.DropDownListData[]
            {
                    new DropDownList<MaxDuration>.DropDownListData("12 hours", MaxDuration._12Hour),
                    new DropDownList<MaxDuration>.DropDownListData("24 hours", MaxDuration._24Hour),
                    new DropDownList<MaxDuration>.DropDownListData("3 days", MaxDuration._3Day),
                    new DropDownList<MaxDuration>.DropDownListData("6 days", MaxDuration._6Day),
                    new DropDownList<MaxDuration>.DropDownListData("12 hours rolling", MaxDuration._12HourRolling)
            };

            // Hidden when the combined event does not allow lazy punching. Save applies the same
            // condition, so a hidden box never stores true.
            lazyPunching.Visible = evt.CombinedEvent.LazyPunchingAllowed;
            punchingWindow.Value = evt.PunchWindow;
            maxDuration.Value = evt.MaxDuration;
            numberDownloads.Value = evt.NumberDownloads;
            useNonDownloadData.Value = evt.UseNonDownloadData;
            allowCardReuse.Value = evt.AllowCardReuse;
            cardTypesAllowed.ValueFlags = evt.CardTypesAllowed;
            lazyPunching.Value = evt.LazyPunching;
            enableForceValidResult.Value = evt.EnableForceValidResult;
            earliestPunch.Value = evt.EarliestPunch;
            blockPunchesBefore.Value = evt.BlockPunchesBefore;
            ignorePunchesNotFromThisEvent.Value = evt.IgnorePunchesNotFromThisEvent;
            externalSourceTimes.Value = evt.ExternalSourceTimes;

            // Runs after the values are loaded. If the stored duration is 3 or 6 days, the
            // earliest punch box is disabled and reset to zero, whatever evt.EarliestPunch held.
            ConfigureEarliestPunch();
        }

        private void ChangeMaxDuration()
        {
            ConfigureEarliestPunch();
        }

        /// <summary>
        /// For example, _12Hour enables the box and makes it required. _6Day disables it, sets it
        /// to TimeSpan.Zero and clears Required. Any value not listed falls into the default branch
        /// and is treated like the multi-day durations.
        /// </summary>
        private void ConfigureEarliestPunch()
        {
            switch (maxDuration.Value)
            {
                case MaxDuration._12Hour:
                case MaxDuration._24Hour:
                case MaxDuration._12HourRolling:
                    earliestPunch.Enabled = true;
                    break;
                case MaxDuration._3Day:
                case MaxDuration._6Day:
                default:
                    earliestPunch.Enabled = false;
                    earliestPunch.Value = TimeSpan.Zero;
                    break;
            }

            // Tying Required to Enabled means a disabled, zeroed box is not treated as a missing
            // entry.
            earliestPunch.Required = earliestPunch.Enabled;
        }

        /// <summary>
        /// Starts from the base result and keeps checking after a failure, so each offending
        /// control gets its own ValidationError. The method returns false if any check fails.
        /// </summary>
        protected override bool ExtraValidation()
        {
            var ok = base.ExtraValidation();

            var evt = DataTableCacheGet.Event;

            switch (numberDownloads.Value)
            {
                // Only checked when the stored setting is not already Zero. The change is refused
                // if the event has any downloads.
                case NumberDownloads.Zero:
                    if (evt.NumberDownloads != NumberDownloads.Zero)
                    {
                        var downloads = Download.GetDownloadCountEvent(evt);

                        if (downloads > 0)
                        {
                            numberDownloads.ValidationError = "Cannot change to zero downloads as there are some.";
                            ok = false;
                        }
                    }
                    break;
                // Only a move from Multiple to One needs checking, and it is refused if any card
                // already has more than one download. NumberDownloads.Multiple has no case, so
                // choosing it is never refused here.
                case NumberDownloads.One:
                    if (evt.NumberDownloads == NumberDownloads.Multiple)
                    {
                        if (EntryEvent.AnySiCardMultipleDownload(evt))
                        {
                            numberDownloads.ValidationError = "Cannot change to one download as some SI-Cards have more than one already.";
                            ok = false;
                        }
                    }
                    break;
            }

            // UntilDownload is accepted only together with exactly one download.
            if (useNonDownloadData.Value == UseNonDownloadData.UntilDownload)
            {
                if (numberDownloads.Value != NumberDownloads.One)
                {
                    useNonDownloadData.ValidationError = "Can only use non-download data until download if the number of downloads is one.";
                    ok = false;
                }
            }

            // Card reuse needs exactly one download and a duration other than 12 hours rolling.
            // Because of the else-if chain, at most one reason is reported. For example, reuse
            // with Multiple downloads reports only the multiple-downloads message.
            if (allowCardReuse.Value)
            {
                if (numberDownloads.Value == NumberDownloads.Zero)
                {
                    allowCardReuse.ValidationError = "Cannot allow card reuse when no downloads are being done.";
                    ok = false;
                }
                else if (numberDownloads.Value == NumberDownloads.Multiple)
                {
                    allowCardReuse.ValidationError = "Cannot allow card reuse when multiple downloads are being done.";
                    ok = false;
                }
                else if (maxDuration.Value == MaxDuration._12HourRolling)
                {
                    allowCardReuse.ValidationError = "Cannot allow card reuse for Rolling 12 events.";
                    ok = false;
                }
            }
            else
            {
                // Turning reuse off is checked only when the event currently allows it, and it is
                // refused once any card has been reused.
                if (evt.AllowCardReuse)
                {
                    if (EntryEvent.AnySiCardReuse(evt))
                    {
                        allowCardReuse.ValidationError = "Cannot stop SI-Card reuse as at least one card has already been reused.";
                        ok = false;
                    }
                }
            }

            //Cannot stop some card types if there are cards of that type set up in this event - data changes!!!!

            if (cardTypesAllowed.ValueFlags != evt.CardTypesAllowed)
            {
                // A type is refused when the stored flags have it, the new flags drop it, and the
                // event already has cards of that type. The loop stops at the first such type, so
                // only one type is named.
                foreach (CardType cardType in Enum.GetValues(typeof(CardType)))
                {
                    if (evt.CardTypesAllowed.HasFlag(cardType) && !cardTypesAllowed.ValueFlags.HasFlag(cardType) &&
                        EntryEvent.AnySiCardOfType(evt, cardType))
                    {
                        cardTypesAllowed.ValidationError = "Cannot stop " + cardType.ToString().FormatEnumName() + " use as there are already some entered.";
                        ok = false;
                        break;
                    }
                }
            }

            // With the CardType.UL flag set and downloads enabled, only the 12 and 24 hour
            // durations pass. For example, One download with 3 days is refused. Zero downloads
            // skips this check.
            if (cardTypesAllowed.ValueFlags.HasFlag(CardType.UL) && numberDownloads.Value != NumberDownloads.Zero)
            {
                switch (maxDuration.Value)
                {
                    case MaxDuration._12Hour:
                    case MaxDuration._24Hour:
                        break;
                    default:
                        cardTypesAllowed.ValidationError = "Cannot use Card 5 with this Maximum Duration.";
                        ok = false;
                        break;
                }
            }

            return ok;
        }

        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                // Keeps the base questions and adds one when ignoring punches not at this event's
                // controls is ticked.
                var questions = new List<MultipleQuestion>(base.SaveQuestions);

                if (ignorePunchesNotFromThisEvent.Value)
                    questions.Add(new MultipleQuestion("Are you sure you want to ignore punches not at controls on this Event? (See help)"));

                return questions.ToArray();
            }
        }

        public void Save()
        {
            // All field changes and evt.Save run inside the transaction delegate. The second
            // delegate closes the view.
            RunTransactionShowError((transaction) =>
            {
                var evt = DataTableCacheGet.Event;
                evt.EnableForceValidResult = enableForceValidResult.Value;
                // Stored as true only if the combined event allows lazy punching, whatever the
                // hidden box holds.
                evt.LazyPunching = evt.CombinedEvent.LazyPunchingAllowed && lazyPunching.Value;
                evt.PunchWindow = (TimeSpan)punchingWindow.Value;
                evt.MaxDuration = maxDuration.Value;

                // Mirrors ConfigureEarliestPunch: a disabled box always stores zero.
                if (earliestPunch.Enabled)
                    evt.EarliestPunch = (TimeSpan)earliestPunch.Value;
                else
                    evt.EarliestPunch = TimeSpan.Zero;

                evt.BlockPunchesBefore = blockPunchesBefore.Value;
                evt.NumberDownloads = numberDownloads.Value;
                evt.UseNonDownloadData = useNonDownloadData.Value;
                evt.AllowCardReuse = allowCardReuse.Value;
                evt.CardTypesAllowed = cardTypesAllowed.ValueFlags;
                evt.IgnorePunchesNotFromThisEvent = ignorePunchesNotFromThisEvent.Value;
                evt.ExternalSourceTimes = externalSourceTimes.Value;
                // Called only after every field has been copied from the controls, so the event is
                // saved with all the edits in one call.
                evt.Save(transaction);
            },
                () =>
                {
                    Application.CloseView();
                }
                );
        }
    }
}
