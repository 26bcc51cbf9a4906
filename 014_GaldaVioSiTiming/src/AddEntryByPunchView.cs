using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Waits for an SI-Card to be punched at the station and opens Add Entry with that card number
    /// filled in. A card already allocated in this event is refused with a message instead.
    /// </summary>
    public class AddEntryByPunchView : SerialPortReaderView<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private AddEntryFromCardNumberView addEntryView;

        public AddEntryByPunchView(SiTiming application, View parentView)
            : base(application, parentView, false, false, true, null, null)
        {
            this.addEntryView = new AddEntryFromCardNumberView(application, this);
        }

        public override string GetName()
        {
            return "Add Entry by Punch";
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            return HardwareIncorrect.AutoSendCheck(masterConfig);
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            Reader.WaitForAutosend();
        }

        protected override void CheckForData()
        {
            PunchData punchData = Reader.GetNextPunch();
            if (punchData != null)
            {
                // Cards allocated since the view opened must be seen as taken.
                DataTableCacheRefresh();
                this.AddEntry(punchData);
            }
        }

        private void AddEntry(IPunchData punch)
        {
            SiCard[] uses = EntryEvent.GetByCardNumber(this.DataTableCacheGet.Event, punch.CardNumber);
            if (uses.Length > 0)
            {
                this.Application.ShowError(punch.CardNumber + " is already allocated to " + uses[0].EntryEvent.RecordRepresentationLong + ".");
                return;
            }
            this.Application.ClearMessages();
            this.addEntryView.AddEntryByPunch(punch);
            this.Application.OpenView(this.addEntryView);
        }
    }
}
