/*
 * Holds one card read-out: the card number, download status, an incomplete flag, and its punches.
 * Punches are kept in insertion order but handed out sorted.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using GaldaVio.Base;
using System.Linq;

namespace GaldaVio.Base
{
	public class DownloadData : IDownloadData
	{
		private int cardNumber;

		private List<PunchData> punches = new List<PunchData>();
        private PunchDataStatus downloadStatus;
        private bool incomplete;

		public DownloadData(
            int cardNumber,
            PunchDataStatus downloadStatus,
            bool incomplete = false)
		{
            this.cardNumber = cardNumber;
            this.downloadStatus = downloadStatus;
            this.incomplete = incomplete;
		}

		public int CardNumber
		{
			get { return this.cardNumber; }
		}

        public PunchDataStatus DownloadStatus
        {
            get { return this.downloadStatus; }
        }

        public bool Incomplete
        {
            get { return this.incomplete; }
        }

        /// <summary>
        /// Each call builds a new array sorted with PunchDataHelper.CompareCardOrder, so callers
        /// may reorder it without affecting the stored list.
        /// </summary>
        public IPunchData[] AllPunches
        {
            get
            {
                IPunchData[] allPunches = punches.ToArray();
                Array.Sort(allPunches, PunchDataHelper.CompareCardOrder);
                return allPunches;
            }
        }

        /// <summary>
        /// Null is ignored. Each added punch gets a back-reference to this download.
        /// </summary>
        public void AddPunch(PunchData punch)
        {
            if (punch != null)
            {
                punches.Add(punch);
                punch.DownloadData = this;
            }
        }

		public override string ToString()
		{
			return DownloadDataHelper.ToString(this);
		}
	}
}
