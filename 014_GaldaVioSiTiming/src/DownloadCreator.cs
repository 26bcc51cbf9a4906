/*
 * Saves a card download or a standalone punch inside the caller's transaction, and links it to a
 * card record when one is found. Each static Save first builds the record from the event and the
 * incoming data and saves it. It then asks the matching link type which card the record should
 * belong to, and saves a link only when that answer is not null. The returned object holds the
 * saved record and the link. The link stays null when no card matched.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class DownloadSave
    {
        /// <summary>
        /// The download and its punches are saved before the card lookup and the link save. All
        /// three writes share the one transaction that was passed in.
        /// </summary>
        public static DownloadSave Save(DataTransaction transaction, Event eventObj, IDownloadData downloadData)
        {
            Download download = new Download(eventObj, downloadData);
            download.SaveAndPunches(transaction);

            SiCard siCard = SiCardDownload.SiCardShouldBe(download);
            SiCardDownload siCardDownload = null;
            if (siCard != null)
            {
                siCardDownload = new SiCardDownload(siCard, download);
                siCardDownload.Save(transaction);
                // Only when the event allows card reuse does the card's FindPunches run, in the
                // same transaction.
                if (download.Event.AllowCardReuse)
                    siCard.FindPunches(transaction);
            }

            return new DownloadSave(download, siCardDownload);
        }

        /// <summary>
        /// The constructor is private, so instances come only from Save. The link may be null.
        /// </summary>
        private DownloadSave(Download download, SiCardDownload siCardDownload)
        {
            this.Download = download;
            this.SiCardDownload = siCardDownload;
        }

        public Download Download { get; private set; }
        public SiCardDownload SiCardDownload { get; private set; }
    }

    public class NonDownloadPunchSave
    {
        /// <summary>
        /// Follows the same steps as DownloadSave.Save for a punch that did not come from a card
        /// download. It has no card-reuse step.
        /// </summary>
        public static NonDownloadPunchSave Save(DataTransaction transaction, Event eventObj, IPunchData punchData)
        {
            NonDownloadPunch nonDownloadPunch = new NonDownloadPunch(eventObj, punchData);
            nonDownloadPunch.Save(transaction);

            SiCard siCard = SiCardNonDownloadPunch.SiCardShouldBe(nonDownloadPunch);
            SiCardNonDownloadPunch siCardNonDownloadPunch = null;
            if (siCard != null)
            {
                siCardNonDownloadPunch = new SiCardNonDownloadPunch(siCard, nonDownloadPunch);
                siCardNonDownloadPunch.Save(transaction);
            }

            return new NonDownloadPunchSave(nonDownloadPunch, siCardNonDownloadPunch);
        }

        private NonDownloadPunchSave(NonDownloadPunch nonDownloadPunch, SiCardNonDownloadPunch siCardNonDownloadPunch)
        {
            this.NonDownloadPunch = nonDownloadPunch;
            this.SiCardNonDownloadPunch = siCardNonDownloadPunch;
        }

        public NonDownloadPunch NonDownloadPunch { get; private set; }
        public SiCardNonDownloadPunch SiCardNonDownloadPunch { get; private set; }
    }
}
