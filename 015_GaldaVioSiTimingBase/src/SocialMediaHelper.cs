/*
 * Maps social media types to profile links, icon image paths and a display order. It also finds a
 * configured field by type, flags contact types as sensitive, and strips Secret and Token
 * attributes from raw configuration text before it is deserialised. The members are independent
 * static helpers. A caller can walk the types in StandardOrderHTML, pick each matching field with
 * FindFieldForType, then build its link with CreateUrl and GetImage.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase.SocialMedia;
using System;

namespace GaldaVio.SiTimingBase
{
    public static class SocialMediaHelper
    {
        /// <summary>
        /// Builds a fresh array on every read, so a caller that sorts or edits the result does not
        /// change the order seen by later callers. Types that CreateUrl accepts but that are not
        /// listed here get no place in this order.
        /// </summary>
        public static SocialMediaType[] StandardOrderHTML { get { return new SocialMediaType[]
            {
                SocialMediaType.Facebook, SocialMediaType.X, SocialMediaType.Instagram, 
                SocialMediaType.Attackpoint, SocialMediaType.Strava, 
                SocialMediaType.PowerOfTen, SocialMediaType.Flickr, SocialMediaType.LinkedIn, SocialMediaType.Pinterest, 
                SocialMediaType.TikTok, SocialMediaType.Bluesky,
                SocialMediaType.JustGiving, SocialMediaType.VirginMoneyGiving,
            }; } }

        /// <summary>
        /// Returns the first field whose parsed type equals the given one and skips fields whose
        /// type is null. Returns null when nothing matches or the array is empty.
        /// </summary>
        public static SocialMediaField FindFieldForType(SocialMediaType type, SocialMediaField[] fields)
        {
            foreach (SocialMediaField field in fields)
                if (field.TypeAsType != null && field.TypeAsType.Value == type)
                    return field;
            return null;
        }

        public static string CreateUrl(SocialMediaType smType, string accountId)
        {
            // The account id is appended as given, with no escaping; in one case it becomes part
            // of the host name instead of the path. Any type without a case here, including SMS
            // and EMail, throws.
            switch (smType)
            {
                case SocialMediaType.Facebook:
                    return @"http://www.facebook.com/" + accountId;
                case SocialMediaType.X:
                    return @"https://x.com/" + accountId;
                case SocialMediaType.Attackpoint:
                    return @"http://attackpoint.org/log.jsp/user_" + accountId;
                case SocialMediaType.Strava:
                    return @"http://www.strava.com/athletes/" + accountId;
                case SocialMediaType.PowerOfTen:
                    return @"http://www.thepowerof10.info/athletes/profile.aspx?athleteid=" + accountId;
                case SocialMediaType.Instagram:
                    return @"http://instagram.com/" + accountId;
                case SocialMediaType.GooglePlus:
                    return @"https://plus.google.com/" + accountId;
                case SocialMediaType.LinkedIn:
                    return @"https://www.linkedin.com/in/" + accountId;
                case SocialMediaType.Snapchat:
                    return @"https://www.snapchat.com/add/" + accountId;
                case SocialMediaType.Pinterest:
                    return @"https://www.pinterest.com/" + accountId;
                case SocialMediaType.Tumblr:
                    return @"https://" + accountId + ".tumblr.com";
                case SocialMediaType.Flickr:
                    return @"https://www.flickr.com/photos/" + accountId;
                case SocialMediaType.Bluesky:
                    return @"https://bsky.app/profile/" + accountId;
                case SocialMediaType.TikTok:
                    return @"https://www.tiktok.com/@" + accountId;
                case SocialMediaType.JustGiving:
                    return @"https://www.justgiving.com/fundraising/" + accountId;
                case SocialMediaType.VirginMoneyGiving:
                    return @"https://uk.virginmoneygiving.com/" + accountId;
                default:
                    throw new ApplicationException("Unknown social media type: " + smType.ToString());
            }
        }

        public static string GetImage(SocialMediaType smType)
        {
            // The icon file name is the enum member name plus .png, so renaming an enum member
            // changes the image that is requested.
            return @"https://www.timing-vendor.example/sitiming/skins/socialicons/" + smType.ToString() + ".png";
        }

        public static bool IsSensitiveType(SocialMediaType socialMediaType)
        {
            // Only SMS and EMail count as sensitive; every other type returns false.
            switch (socialMediaType)
            {
                case SocialMediaType.SMS:
                case SocialMediaType.EMail:
                    return true;
                default:
                    return false;
            }
        }
        
        public static string SocialMediaPreDeserialise(string configRaw)
        {
            // Need to remove any missing attributes from the configuration, or else it fails.
            if (!string.IsNullOrEmpty(configRaw))
            {
                // Each pass cuts out the text from the first occurrence of Name=" up to and
                // including the next double quote. Example: a Secret="xyz" b becomes a  b. The
                // search is a plain substring match, so any attribute whose name ends in Secret or
                // Token is removed too. The loop repeats until no match remains.
                foreach (string fieldName in new string[] { "Secret", "Token" })
                {
                    string search = fieldName + @"=""";
                    while (configRaw.Contains(search))
                    {
                        string startString = configRaw.Substring(0, configRaw.IndexOf(search));
                        string endString = configRaw.Substring(startString.Length + search.Length);
                        // The +1 skips the closing quote itself. If no quote follows, IndexOf
                        // gives -1 and the whole remainder is kept, so only the Name=" prefix is
                        // dropped and the text still shrinks on each pass.
                        endString = endString.Substring(endString.IndexOf(@"""") + 1);
                        configRaw = startString + endString;
                    }
                }
            }

            // Null or empty input comes back unchanged.
            return configRaw;
        }
    }
}
