using System;
using System.Collections.Generic;
using System.Web;
using GaldaVio.Constants;

namespace GaldaVio.Base
{
    /// <summary>
    /// The licence held by a club: its name and key. The format of the key (what it encodes and
    /// how it is checked) is not part of this code, so a key is never decoded here: every key is
    /// taken as no valid licence. It is not valid, it has no expiry and no product is licensed,
    /// so every check that uses it (views, saving, dates) keeps refusing.
    /// </summary>
    public class LicenceDetails
    {
        /// <summary>
        /// The products and features a licence can cover.
        /// </summary>
        public enum Products
        {
            Administrator, Advanced, CombinedEvent, CombinedEvents, ComplexScoring, ControlMasterGPSReference,
            ControlPointEditorLicence, EventorResultPublishing, Express, FinishTimeThousands, GaldaVioWeb,
            GaldaVio_Autosend_Course, GaldaVio_Sprinter, Hire, IdapProcessing, Karrier, Licence, LiveEventMonitor,
            LiveSpectatorView, MANUAL_REGISTRATION, MULTI_STAGE_EVENTS, Mail, MainEvent, Map, MapControl,
            MapExport, MassStart, MultipleResultsOnline, OMeTiming, OnlineDownloading, OnlineEntries, OnlineResults,
            PROFESSIONAL, PepsPlugin, Professional, PhotographerPack, Planner, PlusLazyPunch, Presentation, Pro, ProductGaldavioOnlineResults,
            ProfessionalPlus, ReplayOrFinish, Report, Results, ResultsOnline, ResultsUploadingAndDownloadingClubPermissioning,
            SINET, SIThreeTimingCombinedEvents, SITiming_Pro, SiAC, SiLiveBasic, SiLiveTelemetry, SiProcessing,
            SiTiming, Siac, SiacRadioTest, Stage, StripLaps, StripTimePoints, SubsidiaryScoring, Timing,
            TimingProjectorResults, TimingSimulator, TrailO, Venus, Web, XmlExports
        }

        private const string OnlineLicenceRenewalDefaultBaseUrl = "https://www.vendor.example";
        private const string OnlineLicenceRenewalPage = "licencerenewal";

        public LicenceDetails(string club, string key)
        {
            Club = club;
            Key = key;
        }

        public string Club { get; private set; }
        public string Key { get; private set; }

        /// <summary>
        /// Always false: the key is not decoded (see the class comment).
        /// </summary>
        public bool IsValidLicence
        {
            get { return false; }
        }

        /// <summary>
        /// Always null: no expiry is known for a key that is not decoded.
        /// </summary>
        public Date? Expiry
        {
            get { return null; }
        }

        public bool Expired
        {
            get { return Expiry != null && Expiry.Value < Date.Today; }
        }

        /// <summary>
        /// False: with no expiry there is no renewal period.
        /// </summary>
        public bool InRenewalPeriod
        {
            get { return false; }
        }

        public bool LicensedProduct(Products product)
        {
            return false;
        }

        public string Representation
        {
            get { return Club; }
        }

        /// <summary>
        /// The licensed products, comma separated (none here).
        /// </summary>
        public string ProductDetail
        {
            get
            {
                List<string> products = new List<string>();
                foreach (Products product in Enum.GetValues(typeof(Products)))
                {
                    if (LicensedProduct(product)) { products.Add(product.ToString()); }
                }
                return string.Join(", ", products.ToArray());
            }
        }

        /// <summary>
        /// The web page where this club renews its licence; overrideUrl (development builds)
        /// replaces the site's base address when set.
        /// </summary>
        public string OnlineLicenceRenewalUrl(string overrideUrl)
        {
            string baseUrl = string.IsNullOrEmpty(overrideUrl) ? OnlineLicenceRenewalDefaultBaseUrl : overrideUrl;
            if (!baseUrl.EndsWith("/")) { baseUrl += "/"; }
            return baseUrl + OnlineLicenceRenewalPage + "?club=" + HttpUtility.UrlEncode(Club) + "&key=" + HttpUtility.UrlEncode(Key);
        }
    }
}
