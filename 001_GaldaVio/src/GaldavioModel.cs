/*
 * Holds the model for a card and its readout. GaldavioCard has personal data, fixed punch slots
 * and a control punch list. GaldavioDataEventArgs carries cards, punch data or both. GaldavioTime
 * packs a weekday, a second of the day and a 1/256-second fraction into one uint. Setting a card's
 * Siid also sets its CardType through Helper.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GaldaVio.Common;

namespace GaldaVio
{

	[Serializable()]
	[DataContract]
	public sealed class GaldavioCard
	{
		public GaldavioCard()
		{
			// The order of these two lines matters: the Siid setter derives CardType through
			// Helper, and the next line then forces NotSet. Swapped, CardType would keep whatever
			// Helper returns for this Siid.
			Siid = string.Empty;
			this.CardType = CardType.NotSet;
			this.PersonalData = new CardPersonalData();
			this.CheckPunch = new CardPunchData();
			this.ClearPunch = new CardPunchData();
			this.ClearPunchReserve = new CardPunchData();
			this.StartPunch = new CardPunchData();
			this.StartPunchReserve = new CardPunchData();
			this.FinishPunch = new CardPunchData();
			this.FinishPunchReserve = new CardPunchData();
			// Eight block slots whose inner arrays stay null until filled.
			this.BlockData = new byte[8][];
			this.ControlPunchList = new List<CardPunchData>();
			this.ProductionDate = DateTime.MinValue;
			this.BatteryDate = DateTime.MinValue;
			this.HardwareVersion = new Version(1, 0);
			this.SoftwareVersion = new Version(1, 0);
			this.ControlPunches = new CardPunchData[256];
		}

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

		[DataMember(IsRequired = false)]
		public int ControlPunchPointer { get; set; }

		/// <summary>
		/// ControlPunchList and ControlPunches have no DataMember attribute, so the data contract
		/// serializer skips them.
		/// </summary>
		public List<CardPunchData> ControlPunchList { get; set; }

		public CardPunchData[] ControlPunches { get; set; }

		[DataMember(IsRequired = false)]
		public DateTime ProductionDate { get; set; }

		[DataMember(IsRequired = false)]
		public DateTime ReadoutDateTime { get; set; }


		/// <summary>
		/// Parses Siid as a long; null, empty or non-numeric text gives 0, e.g. "12345" gives 12345
		/// and "abc" gives 0.
		/// </summary>
		public long SiidValue
		{
			get
			{
				long value;
				if (long.TryParse(this.Siid, out value))
					return value;
				else
					return 0;
			}
		}


		private string _siid;

		[DataMember(IsRequired = false)]
		public string Siid
		{
			get { return _siid; }
			set
			{
				_siid = value;
				// Every assignment recomputes CardType, so a CardType set before Siid is replaced.
				this.CardType = Helper.GetCardTypeFromSiid(value);
			}
		}

		[DataMember(IsRequired = false)]
		public CardType CardType { get; set; }

		[DataMember(IsRequired = false)]
		public DateTime BatteryDate { get; set; }

		[DataMember(IsRequired = false)]
		public double BatteryVoltage { get; set; }

		[DataMember(IsRequired = false)]
		public double BatteryLowThreshold { get; set; }

		[DataMember(IsRequired = false)]
		public byte[][] BlockData {get;set;}

		[DataMember(IsRequired = false)]
		public byte CharacterSet {get;set;}

		[DataMember(IsRequired = false)]
		public Version HardwareVersion { get; set; }

		[DataMember(IsRequired = false)]
		public Version SoftwareVersion { get; set; }

		[DataMember(IsRequired = false)]
		public int ClearCounter { get; set; }

		[DataMember(IsRequired = false)]
		public byte[] FeedbackSel {get;set;}

		[DataMember(IsRequired = false)]
		public bool SiacIsLowBattery { get; set; }

		[DataMember(IsRequired = false)]
		public int SiacAlfOnTime { get; set; }

		/// <summary>
		/// Builds a fresh 256-slot array and fills it from slot 0 in list order, passing each entry
		/// through GenericSerializer.Clone. Three entries fill slots 0 to 2; the rest stay null,
		/// and a null or empty list leaves all slots null.
		/// </summary>
		public void UpdateControlPunchArray()
		{
			this.ControlPunches = new CardPunchData[256];
			if (this.ControlPunchList == null || this.ControlPunchList.Count < 1)
				return;
			for (int i = 0; i < this.ControlPunchList.Count; i++)
			{
				this.ControlPunches[i] = GenericSerializer.Clone(this.ControlPunchList[i]);
			}
		}
	}
	

	[Serializable()]
	[DataContract]
	public class CardPersonalData
	{
		/// <summary>
		/// Resolves the card type from the Siid through Helper and defers to the CardType overload.
		/// </summary>
		public static bool FieldIsSupported(string siid, PersonalDataField field)
		{
			return FieldIsSupported(Helper.GetCardTypeFromSiid(siid), field);
		}

		/// <summary>
		/// Answers by field group, then by card type; a field with no case returns false.
		/// </summary>
		public static bool FieldIsSupported(CardType cardType, PersonalDataField field)
		{
			switch (field)
			{
				case PersonalDataField.Class:
				case PersonalDataField.UniqueId:
				case PersonalDataField.StartNo:
					// Card6 is the only type that supports all three field groups.
					return cardType == CardType.Card6;

				case PersonalDataField.City:
				case PersonalDataField.Club:
				case PersonalDataField.Country:
				case PersonalDataField.DateOfBirth:
				case PersonalDataField.Email:
				case PersonalDataField.Sex:
				case PersonalDataField.Street:
				case PersonalDataField.Phone:
				case PersonalDataField.ZipCode:
					switch (cardType)
					{
						case CardType.Card6:
						case CardType.Card10:
						case CardType.Card11:
						case CardType.PCard:
						case CardType.ActiveCard:
						case CardType.ComCardPro:
						case CardType.ComCardAir:
							return true;

						default:
							return false;
					}

				case PersonalDataField.FirstName:
				case PersonalDataField.LastName:
					switch (cardType)
					{
						case CardType.Card6:
						// Names reach further than the address fields: Card8, Card9 and TCard
						// support names only.
						case CardType.Card8:
						case CardType.Card9:
						case CardType.Card10:
						case CardType.Card11:
						case CardType.PCard:
						case CardType.TCard:
						case CardType.ActiveCard:
						case CardType.ComCardPro:
						case CardType.ComCardAir:
							return true;

						default:
							return false;
					}

				default:
					return false;
			}
		}

		[DataMember(IsRequired = false)]
		public string LastName { get; set; }

		[DataMember(IsRequired = false)]
		public string FirstName { get; set; }

		[DataMember(IsRequired = false)]
		public string Club { get; set; }

		[DataMember(IsRequired = false)]
		public string Sex { get; set; }

		[DataMember(IsRequired = false)]
		public string DateOfBirth { get; set; }

		[DataMember(IsRequired = false)]
		public string Street { get; set; }

		[DataMember(IsRequired = false)]
		public string Phone { get; set; }

		[DataMember(IsRequired = false)]
		public string City { get; set; }

		[DataMember(IsRequired = false)]
		public string ZipCode { get; set; }

		[DataMember(IsRequired = false)]
		public string Country { get; set; }

		[DataMember(IsRequired = false)]
		public string Email { get; set; }

		[DataMember(IsRequired = false)]
		public string Class { get; set; }

		[DataMember(IsRequired = false)]
		public string UniqueId { get; set; }

		[DataMember(IsRequired = false)]
		public string StartNo { get; set; }
	}

	/// <summary>
	/// Carries a readout as cards, raw punch data or both, depending on the constructor; private
	/// setters fix the content once built.
	/// </summary>
	[Serializable()]
	[DefaultProperty("Cards")]
	public sealed class GaldavioDataEventArgs : EventArgs
	{
		public CardPunchData[] PunchData { get; private set; }

		public GaldavioCard[] Cards { get; private set; }

		public bool HasCards
		{
			// The single-card constructors always build a one-element array, so this is true even
			// when the card passed was null.
			get { return this.Cards != null && this.Cards.Length > 0; }
		}
		
		public bool HasPunchData
		{
			// Checks only for null, so an empty punch array still counts as present.
			get { return this.PunchData != null; }
		}
		
		public DateTime ReadoutDateTime { get; private set; }
		
		public string EventId { get; private set; }

		public GaldavioDataEventArgs(GaldavioCard card, DateTime readoutDateTime, string eventId = "")
		{
			this.PunchData = null;
			this.Cards = new GaldavioCard[] { card };

			this.ReadoutDateTime = readoutDateTime;
			this.EventId = eventId;
		}

		/// <summary>
		/// Leaves ReadoutDateTime at default(DateTime), which is DateTime.MinValue.
		/// </summary>
		public GaldavioDataEventArgs(GaldavioCard[] cards, string eventId = "")
		{
			this.PunchData = null;
			this.Cards = cards;
			
			this.EventId = eventId;
		}

		public GaldavioDataEventArgs(CardPunchData[] punchData, DateTime readoutDateTime, string eventId = "")
		{
			this.PunchData = punchData;
			this.Cards = null;
			
			this.ReadoutDateTime = readoutDateTime;
			this.EventId = eventId;
		}
		
		public GaldavioDataEventArgs(CardPunchData[] punchData, GaldavioCard card, DateTime readoutDateTime, string eventId = "")
		{
			this.PunchData = punchData;
			this.Cards = new GaldavioCard[] { card };

			this.ReadoutDateTime = readoutDateTime;
			this.EventId = eventId;
		}
	}
	
	[Serializable()]
	[DataContract]
	[DefaultProperty("Value")]
	public sealed class GaldavioTime
	{
		#region private fields

		/// <summary>
		/// 0x1518000 is 22,118,400, that is 86,400 × 256, so a second of the day times
		/// SECONDS_DIVISOR plus a fraction below 256 always stays under one weekday step.
		/// </summary>
		const uint DAY_OF_WEEK_DIVISOR = 0x1518000;
		const uint SECONDS_DIVISOR = 0x100;
		uint _value = INVALID_VALUE;
		public const uint INVALID_VALUE = 0xFFFFFFFF;
		/// <summary>
		/// Equals 7 × DAY_OF_WEEK_DIVISOR − 1 (154,828,799), the last fraction of the last second
		/// of weekday 6.
		/// </summary>
		public const uint MAX_VALUE = 0x93A7FFF;
		public static readonly uint MinValue = 0;

		#endregion

		/// <summary>
		/// Starts false, so a new instance reads as INVALID_VALUE until a valid value is stored.
		/// </summary>
		private bool _isSet = false;

		/// <summary>
		/// Packs dayOfWeek × DAY_OF_WEEK_DIVISOR + secondsOfDay × 256 + fraction and drops the
		/// date. Milliseconds are rounded to units of 1000/256 ms, and DayOfWeek runs from Sunday =
		/// 0. For a Tuesday at 10:00:00.500 this gives 2 × 22,118,400 + 36,000 × 256 + 128 =
		/// 53,452,928.
		/// </summary>
		public static GaldavioTime FromDateTime(DateTime value)
		{
			byte dayOfWeek = 0;
			uint secondsOfDay = 0;
			byte hundredsOfSeconds = 0;
			hundredsOfSeconds = (byte)System.Math.Round(value.Millisecond / (1000.0d / (double)256.0d), 0);
			dayOfWeek = (byte)value.DayOfWeek;
			secondsOfDay = (uint)value.TimeOfDay.TotalSeconds;
			uint timeValue = (uint)(dayOfWeek * GaldavioTime.DAY_OF_WEEK_DIVISOR) + (uint)(secondsOfDay * GaldavioTime.SECONDS_DIVISOR) + hundredsOfSeconds;

			return new GaldavioTime(timeValue);
		}

		public GaldavioTime()
		{
		}
		
		public GaldavioTime(uint value)
		{
			Value = value;
		}

		[DataMember(IsRequired = false)]
		public uint Value
		{
			get { return _isSet ? _value : GaldavioTime.INVALID_VALUE; }
			// INVALID_VALUE clears the time and a value up to MAX_VALUE is stored. Anything
			// between the two is ignored, and the previous state is kept.
			set
			{
				if (value == GaldavioTime.INVALID_VALUE)
				{
					_value = GaldavioTime.INVALID_VALUE;
					_isSet = false;
				}
				else if (value <= GaldavioTime.MAX_VALUE)
				{
					_value = value;
					_isSet = true;
				}
			}
		}
		
		public bool IsMissingOrEmpty
		{
			// Either condition alone gives the same answer, since the setter always changes _value
			// and _isSet together.
			get { return _value == GaldavioTime.INVALID_VALUE || _isSet == false; }
		}

		public DateTime ToDateTime()
		{
			return ToDateTime(DateTime.Now);
		}

		/// <summary>
		/// Decodes _value as stored, whether or not _isSet is true. Places the time on the latest
		/// date, on or before the date of baseDateTime, that falls on the stored weekday.
		/// </summary>
		public DateTime ToDateTime(DateTime baseDateTime)
		{
			uint localValue = _value;
			DateTime dateTime = baseDateTime.Date;
			byte dayOfWeek = 0;
			uint secondsOfDay = 0;
			byte hundredsOfSeconds = 0;

			dayOfWeek = (byte)(localValue / GaldavioTime.DAY_OF_WEEK_DIVISOR);
			localValue = localValue - (dayOfWeek * GaldavioTime.DAY_OF_WEEK_DIVISOR);
			secondsOfDay = localValue / GaldavioTime.SECONDS_DIVISOR;
			localValue = localValue - (secondsOfDay * GaldavioTime.SECONDS_DIVISOR);
			hundredsOfSeconds = (byte)localValue;

			// Days to step back, wrapped into 0–6. With a Thursday (4) base and a stored Tuesday
			// (2), this steps back 2 days. With a Monday (1) base, it steps back 6.
			int daySub = (int)baseDateTime.DayOfWeek - dayOfWeek;
			if (daySub < 0)
				daySub += 7;

			dateTime = dateTime.Subtract(new TimeSpan(daySub, 0, 0, 0));
			dateTime = dateTime.AddSeconds((double)secondsOfDay);
			// Turns the fraction back into whole milliseconds, truncated: 128 × 1000 / 256 = 500
			// ms.
			dateTime = dateTime.AddMilliseconds((int)(((double)hundredsOfSeconds) * 1000.0d / ((double)GaldavioTime.SECONDS_DIVISOR)));

			return dateTime;
		}
	}
}
