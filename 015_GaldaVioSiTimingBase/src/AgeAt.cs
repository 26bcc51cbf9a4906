using GaldaVio.Constants;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase
{
	[GeneratedCode("xsd", "4.0.30319.18020")]
	[Serializable]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	[XmlRoot(Namespace = "", IsNullable = false)]
	[DebuggerStepThrough]
	public class AgeAt
	{
		private int ageAtMonthNumberField;
		private bool ageAtEndMonthField;
		private int eventYearStartsMonthNumberField;

		public AgeAt()
		{
			ageAtEndMonthField = true;
			eventYearStartsMonthNumberField = 1;
		}

		[XmlAttribute]
		public int AgeAtMonthNumber
		{
			get
			{
				return ageAtMonthNumberField;
			}
			set
			{
				ageAtMonthNumberField = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(true)]
		public bool AgeAtEndMonth
		{
			get
			{
				return ageAtEndMonthField;
			}
			set
			{
				ageAtEndMonthField = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(1)]
		public int EventYearStartsMonthNumber
		{
			get
			{
				return eventYearStartsMonthNumberField;
			}
			set
			{
				eventYearStartsMonthNumberField = value;
			}
		}
	}

	public static class AgeAtHelper
	{
		public static Date GetAgeAtDate(Date eventDate, AgeAt ageAt)
		{
			Date date = eventDate;
			if (ageAt != null)
			{
				Date date2 = new Date(eventDate.Year, ageAt.EventYearStartsMonthNumber, 1);
				if (date2 > eventDate)
				{
					date2 = date2.AddYears(-1);
				}
				date = new Date(eventDate.Year, ageAt.AgeAtMonthNumber, 1);
				if (ageAt.AgeAtEndMonth)
				{
					date = date.AddMonths(1).AddDays(-1);
				}
				if (date < date2)
				{
					date = date.AddYears(1);
				}
				if (date >= date2.AddYears(1))
				{
					date = date.AddYears(-1);
				}
			}
			return date;
		}

		public static int CalcAgeAt(Date at, Date dob)
		{
			int num = at.Year - dob.Year;
			if (at.Month == dob.Month)
			{
				if (at.Day < dob.Day)
				{
					num--;
				}
			}
			else if (at.Month < dob.Month)
			{
				num--;
			}
			return num;
		}

		public static int CalcAgeAt(Date eventDate, AgeAt ageAt, Date dob)
		{
			return CalcAgeAt(GetAgeAtDate(eventDate, ageAt), dob);
		}
	}
}
