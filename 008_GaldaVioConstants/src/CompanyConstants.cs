using System;

namespace GaldaVio.Constants
{
	public static class CompanyConstants
	{
		public const string CompanyName = "GaldaVio";
		/// <summary>
		/// The year is taken once, when the class is first used, from the local clock.
		/// </summary>
		public static readonly string CopyrightNameDate = string.Concat(LegalName, " ", DateTime.Today.Year);
		public static readonly string CopyrightNoticeFull = "© " + CopyrightNameDate;
		public const string Website = "www.galdavio.example";
		public const string WebsiteFullURL = "https://" + Website;
		public const string TimingByTag = "GaldaVio Event Timing Solutions";
		public const string LegalName = "RalteRel Limited";
		
	}
}
