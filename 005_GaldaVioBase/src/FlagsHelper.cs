using System;
using System.Collections.Generic;
using System.Web;

namespace GaldaVio.Base
{
    /// <summary>
    /// Countries by their three-letter IOC code (as IOF results use them), with the UK home
    /// nations, their names and their flags. A flag image is the resource "Flag_CODE.png"; on an
    /// HTML page the flag is a span of class "flag flag-code", drawn by the skin's flags.css.
    /// </summary>
    public static class FlagsHelper
    {
        /// <summary>
        /// Each entry is a three-letter code, a colon and the name, with entries separated by '|'.
        /// LoadCountries relies on the code being exactly three characters and on names holding no
        /// '|'. A code listed twice, even in another case, makes Add throw while the class
        /// initialises.
        /// </summary>
        private const string CountryList =
            "AFG:Afghanistan|ALB:Albania|ALG:Algeria|AND:Andorra|ANG:Angola|ANT:Antigua and Barbuda|ARG:Argentina|ARM:Armenia|ARU:Aruba|ASA:American Samoa|" +
            "AUS:Australia|AUT:Austria|AZE:Azerbaijan|BAH:Bahamas|BAN:Bangladesh|BAR:Barbados|BDI:Burundi|BEL:Belgium|BEN:Benin|BER:Bermuda|BHU:Bhutan|" +
            "BIH:Bosnia and Herzegovina|BIZ:Belize|BLR:Belarus|BOL:Bolivia|BOT:Botswana|BRA:Brazil|BRN:Bahrain|BRU:Brunei|BUL:Bulgaria|BUR:Burkina Faso|" +
            "CAF:Central African Republic|CAM:Cambodia|CAN:Canada|CAY:Cayman Islands|CGO:Congo|CHA:Chad|CHI:Chile|CHN:China|CIV:Ivory Coast|CMR:Cameroon|" +
            "COD:DR Congo|COK:Cook Islands|COL:Colombia|COM:Comoros|CPV:Cape Verde|CRC:Costa Rica|CRO:Croatia|CUB:Cuba|CYP:Cyprus|CZE:Czech Republic|" +
            "DEN:Denmark|DJI:Djibouti|DMA:Dominica|DOM:Dominican Republic|ECU:Ecuador|EGY:Egypt|ENG:England|ERI:Eritrea|ESA:El Salvador|ESP:Spain|EST:Estonia|" +
            "ETH:Ethiopia|FIJ:Fiji|FIN:Finland|FRA:France|FSM:Micronesia|GAB:Gabon|GAM:Gambia|GBR:Great Britain|GBS:Guinea-Bissau|GEO:Georgia|" +
            "GEQ:Equatorial Guinea|GER:Germany|GHA:Ghana|GRE:Greece|GRN:Grenada|GUA:Guatemala|GUI:Guinea|GUM:Guam|GUY:Guyana|HAI:Haiti|HKG:Hong Kong|" +
            "HON:Honduras|HUN:Hungary|INA:Indonesia|IND:India|IRI:Iran|IRL:Ireland|IRQ:Iraq|ISL:Iceland|ISR:Israel|ISV:US Virgin Islands|ITA:Italy|" +
            "IVB:British Virgin Islands|JAM:Jamaica|JOR:Jordan|JPN:Japan|KAZ:Kazakhstan|KEN:Kenya|KGZ:Kyrgyzstan|KIR:Kiribati|KOR:South Korea|KOS:Kosovo|" +
            "KSA:Saudi Arabia|KUW:Kuwait|LAO:Laos|LAT:Latvia|LBA:Libya|LBN:Lebanon|LBR:Liberia|LCA:Saint Lucia|LES:Lesotho|LIE:Liechtenstein|LTU:Lithuania|" +
            "LUX:Luxembourg|MAD:Madagascar|MAR:Morocco|MAS:Malaysia|MAW:Malawi|MDA:Moldova|MDV:Maldives|MEX:Mexico|MGL:Mongolia|MHL:Marshall Islands|" +
            "MKD:North Macedonia|MLI:Mali|MLT:Malta|MNE:Montenegro|MON:Monaco|MOZ:Mozambique|MRI:Mauritius|MTN:Mauritania|MYA:Myanmar|NAM:Namibia|" +
            "NCA:Nicaragua|NED:Netherlands|NEP:Nepal|NGR:Nigeria|NIG:Niger|NIR:Northern Ireland|NOR:Norway|NRU:Nauru|NZL:New Zealand|OMA:Oman|PAK:Pakistan|" +
            "PAN:Panama|PAR:Paraguay|PER:Peru|PHI:Philippines|PLE:Palestine|PLW:Palau|PNG:Papua New Guinea|POL:Poland|POR:Portugal|PRK:North Korea|" +
            "PUR:Puerto Rico|QAT:Qatar|ROU:Romania|RSA:South Africa|RUS:Russia|RWA:Rwanda|SAM:Samoa|SCO:Scotland|SEN:Senegal|SEY:Seychelles|SGP:Singapore|" +
            "SKN:Saint Kitts and Nevis|SLE:Sierra Leone|SLO:Slovenia|SMR:San Marino|SOL:Solomon Islands|SOM:Somalia|SRB:Serbia|SRI:Sri Lanka|SSD:South Sudan|" +
            "STP:Sao Tome and Principe|SUD:Sudan|SUI:Switzerland|SUR:Suriname|SVK:Slovakia|SWE:Sweden|SWZ:Eswatini|SYR:Syria|TAN:Tanzania|TGA:Tonga|" +
            "THA:Thailand|TJK:Tajikistan|TKM:Turkmenistan|TLS:Timor-Leste|TOG:Togo|TPE:Chinese Taipei|TTO:Trinidad and Tobago|TUN:Tunisia|TUR:Turkey|" +
            "TUV:Tuvalu|UAE:United Arab Emirates|UGA:Uganda|UKR:Ukraine|URU:Uruguay|USA:United States|UZB:Uzbekistan|VAN:Vanuatu|VEN:Venezuela|VIE:Vietnam|" +
            "VIN:Saint Vincent and the Grenadines|WAL:Wales|YEM:Yemen|ZAM:Zambia|ZIM:Zimbabwe";

        private static readonly Dictionary<string, string> countries = LoadCountries();

        private static Dictionary<string, string> LoadCountries()
        {
            // Codes match in any case: "ger" finds "GER".
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string country in CountryList.Split('|'))
            {
                // The name starts after the colon: "GER:Germany" gives "GER" and "Germany".
                result.Add(country.Substring(0, 3), country.Substring(4));
            }
            return result;
        }

        public static bool ValidCountry(string countryCode)
        {
            // Surrounding white space is ignored: " ger " is valid. Null and empty are not.
            return !string.IsNullOrEmpty(countryCode) && countries.ContainsKey(countryCode.Trim());
        }

        /// <summary>
        /// The country's name; empty for a code that is not known.
        /// </summary>
        public static string CountryName(string countryCode)
        {
            return ValidCountry(countryCode) ? countries[countryCode.Trim()] : string.Empty;
        }

        /// <summary>
        /// The flag image's resource name; null for a code that is not known.
        /// </summary>
        public static string GetFlagFilename(string countryCode)
        {
            // The resource name is always in upper case: " ger " gives "Flag_GER.png".
            return ValidCountry(countryCode) ? "Flag_" + countryCode.Trim().ToUpperInvariant() + ".png" : null;
        }

        /// <summary>
        /// HTML for a results cell: the flag (for a known code, titled with the country's name)
        /// followed by the code.
        /// </summary>
        public static string CreateFlagsCell(string countryCode)
        {
            // An unknown code is still shown, HTML-encoded and untrimmed. Null shows as empty.
            string code = HttpUtility.HtmlEncode(countryCode ?? string.Empty);
            if (!ValidCountry(countryCode))
            {
                return code;
            }
            // The code is known here, so it is three letters and needs no encoding in the class. "
            // Ger" gives class "flag flag-ger".
            return "<span class=\"flag flag-" + countryCode.Trim().ToLowerInvariant() + "\" title=\"" + HttpUtility.HtmlEncode(CountryName(countryCode)) + "\"></span> " + code;
        }
    }
}
