/*
 * Records a safety punch for an entry. The user picks one of the entry's SI cards, a control
 * master and a time of day. When the entry has exactly one card, the card list is hidden and
 * preselected. Save creates a non-download punch marked as a safety punch and links it to the
 * card, all in one transaction. The punch's station mode and control code come from the control
 * master's first station, and validation ensures that station exists.
 */
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class AddSafetyPunchView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>, ISaveView
    {
        private DropDownList<SiCard> siCard;
        private DropDownList<ControlMaster> controlMaster;
        private TextBoxTime timeOfDay;

        public AddSafetyPunchView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            siCard = new DropDownList<SiCard>(this)
            {
                Label = "SI-Card",
                GetData = GetSiCardData
            };

            controlMaster = new DropDownList<ControlMaster>(this)
            {
                Label = "Control Master",
                GetData = GetControlMasterData
            };

            timeOfDay = new TextBoxTime(this)
            {
                Label = "Time of Day",
            };
        }

        public override string GetName()
        {
            return "Add Punch";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            siCard.RefreshData();

            // Example: with one card the list is hidden and set to Data[0]. With zero or several
            // cards it stays visible, and with zero the list is empty.
            siCard.Visible = siCard.Data.Length != 1;

            if (!siCard.Visible)
            {
                siCard.Value = siCard.Data[0].Data;
            }

            controlMaster.RefreshData();

            // The time box uses the combined event's display time-of-day format.
            timeOfDay.TimeFormat = DataTableCacheGet.EntryEvent.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
        }

        private DropDownList<SiCard>.DropDownListData[] GetSiCardData()
        {
            List<DropDownList<SiCard>.DropDownListData> list = new List<DropDownList<SiCard>.DropDownListData>();

            foreach (SiCard siCard in DataTableCacheGet.EntryEvent.SiCards)
            {
                // Cards are labelled by card number.
                list.Add(new DropDownList<SiCard>.DropDownListData(siCard.CardNumber.ToString(), siCard));
            }

            return list.ToArray();
        }

        private DropDownList<ControlMaster>.DropDownListData[] GetControlMasterData()
        {
            List<DropDownList<ControlMaster>.DropDownListData> list = new List<DropDownList<ControlMaster>.DropDownListData>();

            foreach (ControlMaster controlMaster in DataTableCacheGet.EntryEvent.Event.ControlMasters)
            {
                // Control masters are labelled with the event's control naming model's long name.
                list.Add(new DropDownList<ControlMaster>.DropDownListData(DataTableCacheGet.EntryEvent.Event.ControlNamingModel.ControlMasterNameLong(controlMaster), controlMaster));
            }

            return list.ToArray();
        }

        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();

            // The station check runs only if base validation passed; a null control master is not
            // checked here.
            if (valid)
            {
                if (controlMaster.Value != null)
                {
                    // Save reads Stations[0], so a control master with no stations is rejected
                    // here.
                    if (controlMaster.Value.Stations.Length == 0)
                    {
                        controlMaster.ValidationError = "Control Master selected does not have any station modes and/or codes assigned.";
                        valid = false;
                    }
                }
            }

            return valid;
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate (DataTransaction transaction)
            {
                // create the non-download punch

                Event event_ = DataTableCacheGet.Event;

                PunchData pd = new PunchData();
                pd.CardNumber = siCard.Value.CardNumber;
                // The manually entered time of day is converted to a punch date and time for this
                // event.
                pd.PunchDateTime = Base.PunchDateTime.ParseManualEntry(timeOfDay.Value.Value, event_);
                // Only the first station's mode and code are used, even if the control master has
                // several.
                StationConfigCourse sc = controlMaster.Value.Stations[0];
                pd.PunchStationMode = sc.StationMode;
                pd.ControlCode = sc.ControlCode;

                NonDownloadPunch ndp = new NonDownloadPunch(event_, pd);

                ndp.PunchStatus = Base.PunchDataStatus.SafetyPunch;

                ndp.Save(transaction, false, false);

                // link it to the card

                (new SiCardNonDownloadPunch(siCard.Value, ndp)).Save(transaction, false, false);
            });
        }
    }
}
