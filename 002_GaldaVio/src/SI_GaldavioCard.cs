/*
 * Holds the data of one card readout and the event arguments that deliver readouts to listeners.
 * GaldavioCard is a data contract whose Siid setter also derives CardType through a helper, and
 * whose constructor fills the punches, the personal data and the block slots with fresh objects,
 * so these start non-null. GaldavioDataEventArgs carries cards, punch records or both, with
 * HasCards and HasPunchData telling which arrays hold entries.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

namespace GaldaVio
{
    [Serializable, DataContract]
    public sealed class GaldavioCard
    {
        [DataMember(IsRequired = false)]
        public int Id { get; set; }

        [DataMember(IsRequired = false)]
        public CardPersonalData PersonalData { get; set; }

        [DataMember(IsRequired = false)]
        public CardPunchData CheckPunch { get; set; }

        [DataMember(IsRequired = false)]
        public CardPunchData ClearPunch { get; set; }

        [DataMember(IsRequired = false)]
        public CardPunchData ClearPunchReserve { get; set; }

        [DataMember(IsRequired = false)]
        public CardPunchData StartPunch { get; set; }

        [DataMember(IsRequired = false)]
        public CardPunchData StartPunchReserve { get; set; }

        [DataMember(IsRequired = false)]
        public CardPunchData FinishPunch { get; set; }

        [DataMember(IsRequired = false)]
        public CardPunchData FinishPunchReserve { get; set; }

        /// <summary>
        /// Starts at -1 rather than 0 until a value is set.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int ClearCounter { get; set; } = -1;

        [DataMember(IsRequired = false)]
        public int ControlPunchPointer { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so data-contract serialization leaves the list out; the
        /// same holds for CardSeries.
        /// </summary>
        public List<CardPunchData> ControlPunchList { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime ProductionDate { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime ReadoutDateTime { get; set; }

        /// <summary>
        /// Returns 0 when Siid is null, empty or not a whole number in long range; e.g. "8001234"
        /// gives 8001234 and "12a" gives 0.
        /// </summary>
        public long SiidValue { get { if (!long.TryParse(this.Siid, out long siidResult)) { return 0; } return siidResult; } }

        private string _siid;

        [DataMember(IsRequired = false)]
        public string Siid
        {
            get
            {
                return _siid;
            }
            set
            {
                _siid = value;
                // Every assignment, the constructor's included, recomputes CardType and overwrites
                // any value set before it.
                CardType = GaldaVio.Common.Helper.GetCardTypeFromSiid(value);
            }
        }

        [DataMember(IsRequired = false)]
        public CardType CardType { get; set; }

        public byte CardSeries { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime BatteryDate { get; set; }

        [DataMember(IsRequired = false)]
        public double BatteryVoltage { get; set; }

        [DataMember(IsRequired = false)]
        public double BatteryLowThreshold { get; set; }

        [DataMember(IsRequired = false)]
        public byte[][] BlockData { get; set; }

        [DataMember(IsRequired = false)]
        public byte CharacterSet { get; set; }
        
        [DataMember(IsRequired = false)]
        public System.Version HardwareVersion { get; set; }

        [DataMember(IsRequired = false)]
        public System.Version SoftwareVersion { get; set; }

        [DataMember(IsRequired = false)]
        public byte[] FeedbackSel { get; set; }

        [DataMember(IsRequired = false)]
        public bool SiacIsLowBattery { get; set; }

        [DataMember(IsRequired = false)]
        public int SiacAlfOnTime { get; set; }

        public GaldavioCard()
        {
            // Siid is set before CardType so that NotSet replaces whatever the setter derived;
            // swapping the two lines would leave the derived value in place.
            Siid = string.Empty;
            CardType = CardType.NotSet;
            PersonalData = new CardPersonalData();
            CheckPunch = new CardPunchData();
            ClearPunch = new CardPunchData();
            ClearPunchReserve = new CardPunchData();
            StartPunch = new CardPunchData();
            StartPunchReserve = new CardPunchData();
            FinishPunch = new CardPunchData();
            FinishPunchReserve = new CardPunchData();
            // Eight slots, each null until a block is stored in it.
            BlockData = new byte[8][];
            ControlPunchList = new List<CardPunchData>();
            ProductionDate = DateTime.MinValue;
            BatteryDate = DateTime.MinValue;
            // Both versions start at 1.0 rather than null.
            HardwareVersion = new System.Version(1, 0);
            SoftwareVersion = new System.Version(1, 0);
        }
    }

    [Serializable, DefaultProperty("Cards")]
    public sealed class GaldavioDataEventArgs : EventArgs
    {
        public CardPunchData[] PunchData { get; private set; }
        public GaldavioCard[] Cards { get; private set; }
        /// <summary>
        /// True only for a non-null array with at least one entry; the single-card constructors
        /// wrap even a null card in a one-element array, so HasCards is then true.
        /// </summary>
        public bool HasCards { get { return this.Cards != null && this.Cards.Length > 0; } }
        public bool HasPunchData { get { return this.PunchData != null && this.PunchData.Length > 0; } }
        public DateTime ReadoutDateTime { get; private set; }
        public string EventId { get; private set; }
        /// <summary>
        /// eventId defaults to an empty string when not given.
        /// </summary>
        public GaldavioDataEventArgs(GaldavioCard card, DateTime readoutDateTime, string eventId = "")
        {
            PunchData = null;
            Cards = new GaldavioCard[] { card };
            ReadoutDateTime = readoutDateTime;
            EventId = eventId;
        }

        /// <summary>
        /// This constructor leaves ReadoutDateTime at its default, DateTime.MinValue.
        /// </summary>
        public GaldavioDataEventArgs(GaldavioCard[] cards, string eventId = "")
        {
            PunchData = null;
            Cards = cards;
            EventId = eventId;
        }

        public GaldavioDataEventArgs(CardPunchData[] punchData, DateTime readoutDateTime, string eventId = "")
        {
            PunchData = punchData;
            Cards = null;
            ReadoutDateTime = readoutDateTime;
            EventId = eventId;
        }

        public GaldavioDataEventArgs(CardPunchData[] punchData, GaldavioCard card, DateTime readoutDateTime, string eventId = "")
        {
            PunchData = punchData;
            Cards = new GaldavioCard[] { card };
            ReadoutDateTime = readoutDateTime;
            EventId = eventId;
        }
    }
}
