/*
 * Static checks over a download's punches, each walking AllPunches in the order it returns. They
 * locate punches by station mode, find the latest resolved punch time, and detect a clear and a
 * check punch that appear identical. DownloadMessages builds warnings for a card that seems not to
 * have been cleared, or a read-out station clock behind the timing punches. Times are resolved
 * through PunchDataHelper.ResolvedPunchTimeSpan with the caller's config, so results depend on
 * that config.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using GaldaVio.Base;

namespace GaldaVio.Base
{
    public static class DownloadDataHelper
    {
        public const int MaxPunchesAnyCardType = 192;

        private const string CardNotClearedMessage = "SI-Card not cleared before use?";
        private const string RDOOutOfSynchMessage = "Download station time appears to be earlier than some timing punches.";

        /// <summary>
        /// Returns the first non-reserve punch with the given mode in AllPunches order, or null
        /// when none matches.
        /// </summary>
        public static IPunchData FindPunch(
            IDownloadData downloadData, StationMode mode)
        {
            foreach (IPunchData punch in downloadData.AllPunches)
            {
                if (punch.PunchStationMode != null &&
                    punch.PunchStationMode == mode &&
				    !punch.Reserve)
                {
                    return punch;
                }
            }
            return null;
        }

        /// <summary>
        /// Punches whose time does not resolve are skipped. Returns TimeSpan.Zero when no punch
        /// resolves to a time later than zero.
        /// </summary>
        public static TimeSpan LatestPunchDateTime(
            IDownloadData downloadData,
            IPunchDataConfig config)
        {
            TimeSpan maxPunchTime = TimeSpan.Zero;
            foreach (IPunchData punch in downloadData.AllPunches)
            {
                TimeSpan? punchTimeSpan = PunchDataHelper.ResolvedPunchTimeSpan(
                    punch, config);
                if (punchTimeSpan != null &&
                    punchTimeSpan > maxPunchTime)
                {
                    maxPunchTime = punchTimeSpan.Value;
                }
            }

            return maxPunchTime;
        }

        /// <summary>
        /// Uses the last non-manual Clear punch and the last non-manual Check punch. Returns true
        /// only when both exist, both have a control code, the codes are equal, and their
        /// PunchDateTime values compare equal with ==.
        /// </summary>
        public static bool ClearCheckIdentical(
            IDownloadData downloadData)
        {
            IPunchData clearPunch = null;
            IPunchData checkPunch = null;

            foreach (IPunchData punch in downloadData.AllPunches)
            {
                if (punch.PunchStationMode != null &&
                    punch.PunchStatus != PunchDataStatus.Manual)
                {
                    if (punch.PunchStationMode == StationMode.Clear)
                    {
                        clearPunch = punch;
                    }
                    if (punch.PunchStationMode == StationMode.Check)
                    {
                        checkPunch = punch;
                    }
                }
            }

            if (clearPunch == null ||
                checkPunch == null)
            {
                return false;
            }

            if (clearPunch.ControlCode != null &&
                checkPunch.ControlCode != null)
            {
                if (clearPunch.ControlCode.Value == checkPunch.ControlCode.Value)
                {
                    return clearPunch.PunchDateTime == checkPunch.PunchDateTime;
                }
            }

            return false;
        }

		/// <summary>
		/// The card number and the punch count, e.g. "8001234 12 punches".
		/// </summary>
		public static string ToString(IDownloadData downloadData)
		{
			return downloadData.CardNumber.ToString() + " " +
                downloadData.AllPunches.Length.ToString() + " punches";
		}

        /// <summary>
        /// Returns zero, one or two messages, in a fixed order: not cleared first, then clock out
        /// of step.
        /// </summary>
        public static string[] DownloadMessages(
            IPunchDataConfig config, IDownloadData downloadData)
        {
            IPunchData firstPunch = null;
            IPunchData firstControlPunch = null;
            IPunchData lastControlPunch = null;
            IPunchData finishPunch = null;
            IPunchData rdoPunch = null;
            foreach (IPunchData punch in downloadData.AllPunches)
            {
                // Reserve punches are ignored. Start, Finish and RDO keep the last match, while
                // Control keeps both the first and the last.
                if (punch.PunchStationMode != null && !punch.Reserve)
                {
                    if (punch.PunchStationMode == StationMode.Start)
                    {
                        firstPunch = punch;
                    }
                    if (punch.PunchStationMode == StationMode.Control)
                    {
                        if (firstControlPunch == null)
                        {
                            firstControlPunch = punch;
                        }
                        lastControlPunch = punch; //assumes in order
                    }
                    if (punch.PunchStationMode == StationMode.Finish)
                    {
                        finishPunch = punch;
                    }
                    if (PunchDataHelper.IsRDOPunch(punch))
                    {
                        rdoPunch = punch;
                    }
                }
            }

            List<string> messages = new List<string>();

            // A resolved time of exactly zero on the Start punch, or else on the first Control
            // punch, is taken as a card that was not cleared.
            bool clearNotDone = false;
            if (firstPunch != null)
            {
                TimeSpan? fpTimeSpan =
                    PunchDataHelper.ResolvedPunchTimeSpan(firstPunch, config);
                if (fpTimeSpan != null &&
                    fpTimeSpan == TimeSpan.Zero)
                {
                    clearNotDone = true;
                }
            }
            if (!clearNotDone &&
                firstControlPunch != null)
            {
                TimeSpan? fcTimeSpan =
                    PunchDataHelper.ResolvedPunchTimeSpan(firstControlPunch, config);
                if (fcTimeSpan != null &&
                    fcTimeSpan == TimeSpan.Zero)
                {
                    clearNotDone = true;
                }
            }
            if (clearNotDone)
            {
                messages.Add(DownloadDataHelper.CardNotClearedMessage);
            }

            // The RDO warning needs a resolved RDO time. It fires when the last control or the
            // finish resolves later. Example: last control at 10:15:00 and RDO at 10:14:00 adds
            // the message.
            if (rdoPunch != null)
            {
                TimeSpan? rdoTimeSpan =
                    PunchDataHelper.ResolvedPunchTimeSpan(rdoPunch, config);
                if (rdoTimeSpan != null)
                {
                    bool rdoInFuture = false;
                    if (lastControlPunch != null)
                    {
                        TimeSpan? lcTimeSpan =
                            PunchDataHelper.ResolvedPunchTimeSpan(lastControlPunch, config);
                        if (lcTimeSpan != null &&
                            lcTimeSpan > rdoTimeSpan)
                        {
                            rdoInFuture = true;
                        }
                    }
                    if (!rdoInFuture &&
                        finishPunch != null)
                    {
                        TimeSpan? finTimeSpan =
                            PunchDataHelper.ResolvedPunchTimeSpan(finishPunch, config);
                        if (finTimeSpan != null &&
                            finTimeSpan > rdoTimeSpan)
                        {
                            rdoInFuture = true;
                        }
                    }
                    if (rdoInFuture)
                    {
                        messages.Add(DownloadDataHelper.RDOOutOfSynchMessage);
                    }
                }
            }

            return messages.ToArray();
        }

        /// <summary>
        /// Unidentified downloads are always blue; otherwise the colour follows the status.
        /// </summary>
        public static Color DownloadColour(
            bool unidentified,
            PunchDataStatus downloadStatus)
        {
            if (unidentified)
            {
                return Color.Blue;
            }

            return PunchDataHelper.StatusColour(downloadStatus);
        }
    }
}
