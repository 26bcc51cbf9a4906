using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;
using System.IO;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// This is the View to export and write (serialise) GaldaVio Data.
    /// </summary>
    public class DataSerialiseView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ILicenceRestrictedView
    {
        private TextBoxBrowseFile filename;
        private CheckBoxList<Download[]> downloadData;
        private CheckBoxList<NonDownloadPunch[]> punchData;

        /// <summary>
        /// Create a new DataSerialiseView using super View code.
        /// </summary>
        /// <param name="application">The application hosting the View.</param>
        /// <param name="parentView">The View that opened this View.</param>
        public DataSerialiseView(SiTiming application, View parentView)
            : base(application, parentView, false)
        { }
        
        /// <summary>
        /// Build the contents on the first open (but after constructor and after OpenStartup)
        /// </summary>
        /// <remarks>
        /// Although this code is called on IWin.OpenStartup and IWin.OpenMenu, it is only called once in the parent View's life as IWin.OpenEnd calls this if necessary.
        /// This method is only called if the View's the first to open. Consider caching object values in here if they are reused and may be slow to fetch.
        /// </remarks>
        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile(this, false);
            filename.Label = "Filename";
            filename.SetFileExtension(".xml");

            downloadData = new CheckBoxList<Download[]>(this, CheckBoxListStyle.SelectAllExpanded);
            downloadData.Label = "Download Data";

            punchData = new CheckBoxList<NonDownloadPunch[]>(this, CheckBoxListStyle.SelectAllExpanded);
            punchData.Label = "Non-Downloaded Punch Data";

            Button saveButton = new Button(this);
            saveButton.SetAction(WinAction.WriteFile);
        }

        /// <summary>
        /// Get the name of this View, used for TabPage text.
        /// </summary>
        /// <returns>The name of this View.</returns>
        public override string GetName()
        {
            return "Serialise GaldaVio Data";
        }
        
        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.TimingProjectorResults;
        }

        /// <summary>
        /// This shows data when the View is opened the second time.
        /// </summary>
        /// <remarks>
        /// This should be event-independent ie. it occurs when a view is selected, even if the event changes.
        /// This occurrs only when View is opened a second time, so child Views may be open.
        /// This presumes activeCombinedEvent and activeEvent are non-null.
        /// The IWin will try to avoid calling this when there are pending changes, but this may not always be avoided.
        /// </remarks>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            
            // Download Data
            var downloads = Download.GetAllForEventFast(DataTableCacheGet.Event);

            List<CheckBoxList<Download[]>.CheckBoxListData> downloadCheckboxDatas = new List<CheckBoxList<Download[]>.CheckBoxListData>();

            List<int> serialNumbersUsed = new List<int>();
            Dictionary<int, List<Download>> downloadsSortedBySerial = new Dictionary<int, List<Download>>();

            foreach (var download in downloads)
            {
                // Downloads with no readout punch or no serial number share the int.MaxValue
                // bucket, so after sorting they appear last, labelled "Unknown".
                int serialNumber = int.MaxValue;

                var rdoPunch = download.RDOPunch;

                if (rdoPunch != null && rdoPunch.SerialNumber != null)
                    serialNumber = rdoPunch.SerialNumber.Value;

                // serialNumbersUsed records first-seen order and is then sorted. For example,
                // serials 5, 2, 5 and an unknown one give the groups "2 (1)", "5 (2)" and "Unknown
                // (1)".
                if (!serialNumbersUsed.Contains(serialNumber))
                {
                    serialNumbersUsed.Add(serialNumber);
                    downloadsSortedBySerial.Add(serialNumber, new List<Download>());
                }

                downloadsSortedBySerial[serialNumber].Add(download);
            }

            var serialNumbersUsedArray = serialNumbersUsed.ToArray();
            Array.Sort(serialNumbersUsedArray);

            foreach (var serialNumber in serialNumbersUsedArray)
            {
                string descriptor;

                if (serialNumber == int.MaxValue)
                    descriptor = "Unknown";
                else
                    descriptor = serialNumber.ToString();

                descriptor += " (" + downloadsSortedBySerial[serialNumber].Count.ToString() + ")";

                downloadCheckboxDatas.Add(new CheckBoxList<Download[]>.CheckBoxListData(descriptor, downloadsSortedBySerial[serialNumber].ToArray(), false));
            }

            this.downloadData.Data = downloadCheckboxDatas.ToArray();

            // Non-Download Data
            var punches = NonDownloadPunch.GetAllForEvent(DataTableCacheGet.Event);

            List<CheckBoxList<NonDownloadPunch[]>.CheckBoxListData> punchCheckboxDatas = new List<CheckBoxList<NonDownloadPunch[]>.CheckBoxListData>();

            List<PunchKey> punchesUsed = new List<PunchKey>();
            Dictionary<PunchKey, List<NonDownloadPunch>> punchesSorted = new Dictionary<PunchKey, List<NonDownloadPunch>>();
            Dictionary<PunchKey, StationMode?> punchModes = new Dictionary<PunchKey, StationMode?>();

            foreach (var punch in punches)
            {
                // Punches are grouped by control code and serial number together; either value may
                // be null, and PunchKey treats two nulls in the same position as equal.
                PunchKey key = new PunchKey(punch.ControlCode, punch.SerialNumber);

                // List.Contains relies on PunchKey.Equals, so keys with equal values are merged
                // into one group even though they are separate instances.
                if (!punchesUsed.Contains(key))
                {
                    punchesUsed.Add(key);
                    punchesSorted.Add(key, new List<NonDownloadPunch>());
                    punchModes.Add(key, null);
                }

                punchesSorted[key].Add(punch);

                // The last non-null station mode seen in a group becomes that group's label, so a
                // later null mode never clears an earlier value.
                if(punch.PunchStationMode != null)
                    punchModes[key] = punch.PunchStationMode;
            }

            var punchesUsedArray = punchesUsed.ToArray();
            // Array.Sort uses PunchKey.CompareTo: control code first, then serial number, with
            // null values placed after numbered ones.
            Array.Sort(punchesUsedArray);

            foreach (var punchKey in punchesUsedArray)
            {
                List<string> descriptors = new List<string>();

                if (punchModes[punchKey] != null)
                    descriptors.Add(punchModes[punchKey].ToString());

                if (punchKey.ControlCode != null)
                    descriptors.Add(punchKey.ControlCode.Value.ToString());

                if (punchKey.SerialNumber != null)
                    descriptors.Add("(" + punchKey.SerialNumber.Value.ToString() + ")");

                descriptors.Add("[" + punchesSorted[punchKey].Count.ToString() + " punches]");

                // Example label: "<mode> 31 (2045) [3 punches]". Any part whose value is null is
                // left out.
                punchCheckboxDatas.Add(new CheckBoxList<NonDownloadPunch[]>.CheckBoxListData(string.Join(" ", descriptors.ToArray()), punchesSorted[punchKey].ToArray(), false));
            }

            this.punchData.Data = punchCheckboxDatas.ToArray();
        }

        /// <summary>
        /// Write the GaldaVio Data as XML.
        /// </summary>
        public void WriteFile()
        {
            if(ValidateView())
            {
                try
                {
                    //
                    // Do the combining
                    //
                    List<Download> downloadsSelected = new List<Download>();

                    // Each checked item holds a whole group, so selecting one serial exports every
                    // download in that group.
                    foreach (Download[] downloadArray in downloadData.Value)
                        downloadsSelected.AddRange(downloadArray);

                    var downloadsSelectedArray = downloadsSelected.ToArray();
                    // Downloads are sorted by readout punch and loose punches by time, so the
                    // written file is ordered the same way whatever was selected.
                    Array.Sort(downloadsSelectedArray, Download.CompareByRDOPunch);

                    List<NonDownloadPunch> punchesSelected = new List<NonDownloadPunch>();

                    foreach (NonDownloadPunch[] punchArray in punchData.Value)
                        punchesSelected.AddRange(punchArray);

                    var punchesSelectedArray = punchesSelected.ToArray();
                    Array.Sort(punchesSelectedArray, PunchBase.CompareTimeOrder);

                    //
                    // Write the file
                    //

                    using (TextWriter file = new StreamWriter(this.filename.Value, false, Encoding.UTF8))
                    {
                        Base.SiData.XDownloadData.SerialiseData(file, downloadsSelectedArray, punchesSelectedArray);
                    }

                    Application.ShowMessage("File saved.");
                }
                catch (Exception ex)
                {
                    // Any failure while gathering or writing is logged, and the "File saved."
                    // message is skipped.
                    Application.LogException(ex);
                }
            }
        }



        /// <summary>
        /// This class retains descriptor information about Punch objects for display.
        /// </summary>
        private class PunchKey : IComparable<PunchKey>
        {
            /// <summary>
            /// Not equals comparison.
            /// </summary>
            /// <param name="x">1st object to compare.</param>
            /// <param name="y">2nd object to compare.</param>
            /// <returns>True if unequal, false if equal or impossible to get both values.</returns>
            public static bool operator !=(PunchKey x, PunchKey y)
            {
                // Defined through ==, so the null handling there also applies here.
                return !(x == y);
            }

            /// <summary>
            /// Equals comparison.
            /// </summary>
            /// <param name="x">1st object to compare.</param>
            /// <param name="y">2nd object to compare.</param>
            /// <returns>True if equal, false if unequal or impossible to get both values.</returns>
            public static bool operator ==(PunchKey x, PunchKey y)
            {
                // If both are the same object instance
                if (object.ReferenceEquals(x, y))
                    return true;

                // If one is null, but not the other
                if (((object)x == null) || ((object)y == null))
                    return false;

                return x.Equals(y);
            }

            private int? controlCode;
            private int? serialNumber;

            /// <summary>
            /// Create a new PunchKeyas per input.
            /// </summary>
            /// <param name="controlCode">The controlCode of the Punch.</param>
            /// <param name="serialNumber">The serialNumber of the Punch.</param>
            public PunchKey(int? controlCode, int? serialNumber)
            {
                this.controlCode = controlCode;
                this.serialNumber = serialNumber;
            }

            /// <summary>
            /// Get the controlCode of the Punch.
            /// </summary>
            public int? ControlCode
            {
                get
                {
                    return this.controlCode;
                }
            }

            /// <summary>
            /// Get the serialNumber of the Punch.
            /// </summary>
            public int? SerialNumber
            {
                get
                {
                    return this.serialNumber;
                }
            }

            /// <summary>
            /// Compares this object to another if it is of the same type.
            /// </summary>
            /// <param name="obj">The object to compare this object with.</param>
            /// <returns>True if the object is equal to this, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                // A PunchKey argument is sent to the typed overload. Anything else falls back to
                // reference equality, which is false for any non-PunchKey.
                if (obj is PunchKey)
                    return this.Equals(obj as PunchKey);
                else
                    return base.Equals(obj);
            }

            /// <summary>
            /// Compares this object to another of the same type.
            /// </summary>
            /// <param name="other">The object to compare this object with.</param>
            /// <returns>True if the object is equal to this, false otherwise.</returns>
            public bool Equals(PunchKey other)
            {
                // Two keys are equal only when each field is null in both or holds the same value
                // in both.
                if (this.controlCode.HasValue != other.controlCode.HasValue)
                    return false;

                if (this.serialNumber.HasValue != other.serialNumber.HasValue)
                    return false;

                if (this.controlCode.HasValue)
                {
                    if (this.controlCode.Value != other.controlCode.Value)
                        return false;
                }

                if (this.serialNumber.HasValue)
                {
                    if (this.serialNumber.Value != other.serialNumber.Value)
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Gets a hash code for the PunchKey.
            /// </summary>
            /// <returns>A hash code unique to this object.</returns>
            public override int GetHashCode()
            {
                // Equal keys always produce equal hashes, as dictionary lookups in punchesSorted
                // require. Because XOR is used, swapping the control code and serial number values
                // gives the same hash.
                int result = 0;

                if (this.controlCode != null)
                    result ^= this.controlCode.GetHashCode();

                if (this.serialNumber != null)
                    result ^= this.serialNumber.GetHashCode();

                return result;
            }

            /// <summary>
            /// Compare this object to another of the same type for ordering (equality is based on instance).
            /// </summary>
            /// <param name="other">The other object to compare this object with.</param>
            /// <returns>On comparison, -1 if this item should precede other or 0 if indifferent or 1 if this should come after other.</returns>
            public int CompareTo(PunchKey other)
            {
                // Unlike the class summary, equality here is by value; a result of 0 means both
                // fields match.
                int result = 0;

                // Order by control code
                if (this.controlCode == null && other.controlCode == null)
                    result = 0;
                else if (this.controlCode != null && other.controlCode == null)
                    result = -1;
                else if (this.controlCode == null && other.controlCode != null)
                    result = 1;
                else
                    result = this.controlCode.Value.CompareTo(other.controlCode.Value);

                // Then order by serial number
                if (result == 0)
                {
                    if (this.serialNumber == null && other.serialNumber == null)
                        result = 0;
                    else if (this.serialNumber != null && other.serialNumber == null)
                        result = -1;
                    else if (this.serialNumber == null && other.serialNumber != null)
                        result = 1;
                    else
                        result = this.serialNumber.Value.CompareTo(other.serialNumber.Value);
                }

                return result;
            }
        }
    }
}
