/*
 * Gathers several developer test screens under one parent view. Each screen is added to the
 * navigation panel. Each screen builds its controls in DelayedBuild and resets its own state in
 * OpenViewShowData. The download screen times card reads and keeps a running average. The
 * spreadsheet and Word screens read a chosen file when a button fires the ReadFile action. One map
 * screen sums distances between points the user right-clicks. The other loads a GPS file, splits
 * it into laps and draws the selected lap. Lap statistics come from a nested session calculator
 * that makes one pass over the trackpoints.
 */
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Constants;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Parent view with no content of its own. Its constructor registers the six test screens in
    /// the navigation panel, and its DelayedBuild adds nothing.
    /// </summary>
    public class TestBenchView : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView, INoViewHelpView
    {
        public TestBenchView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // NB do not translate
            AddToNavigationPanel(new DongleHandshakeView(application, this));
            AddToNavigationPanel(new DownloadTestView(application, this));
            AddToNavigationPanel(new ExcelTestView(application, this));
            AddToNavigationPanel(new MapTest1View(application, this));
            AddToNavigationPanel(new MapTest2View(application, this));
            AddToNavigationPanel(new WordComparisonView(application, this));
        }

        /// <summary>
        /// Left empty because every control on this branch lives in the child views registered by
        /// the constructor.
        /// </summary>
        protected override void DelayedBuild()
        {

        }

        public override string GetName()
        {
            return "Test Bench";
        }

        /// <summary>
        /// Times card downloads instead of storing them. SaveDownload logs how long each card took,
        /// and a label keeps the running average over all downloads made since the view was last
        /// opened.
        /// </summary>
        private class DownloadTestView : DownloadViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView, INoViewHelpView
        {
            // Note that this test can be done whilst the user is editing a competition! OK as long as SI-Card14 USB handle is separate
            public DownloadTestView(SiTiming application, View parentView)
                : base(application, parentView, true, false, false)
            {
            }

            /// <summary>
            /// The base controls are built first. The average label must exist before
            /// DisplayAverageTime runs, because both OpenViewShowData and SaveDownload call it.
            /// </summary>
            protected override void DelayedBuild()
            {
                base.DelayedBuild();
                average = new DataLabel(this);
                log = new LogWindow(this, false);
            }

            public override string GetName()
            {
                return "Download Test";
            }

            /// <summary>
            /// Every open restarts the totals at zero, so the average never mixes in downloads from
            /// an earlier visit. The label then reads 0s with 0 downloads.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                totalTime = TimeSpan.Zero;
                count = 0;
                DisplayAverageTime();
            }

            /// <summary>
            /// Returns true so the base download logic also accepts Siac cards during this timing
            /// test.
            /// </summary>
            protected override bool CardTypeSiacAllowed
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Uses the download only for timing. Removing the reader's Difference from its last
            /// station time gives the instant the process started, and the elapsed time runs from
            /// there to now. Example: last time 10:00:05 with a Difference of 5s gives a start of
            /// 10:00:00; if now is 10:00:03, the log shows the card number followed by 3s.
            /// </summary>
            protected override void SaveDownload(DownloadData downloadData)
            {
                StationTime downloadTimeSi = Reader.GetLastTime();
                DateTime processStartedWithoutDifferenceTime = downloadTimeSi.DateTime - downloadTimeSi.Difference;
                TimeSpan elapsed = DateTime.Now - processStartedWithoutDifferenceTime;
                log.LogMessage(downloadData.CardNumber.ToString() + " " + elapsed.TotalSeconds.ToString() + "s");
                // The total and the count grow together here and are reset together on open. The
                // average stays meaningful only while they stay in step.
                totalTime += elapsed;
                count++;
                DisplayAverageTime();
            }

            /// <summary>
            /// Divides the total seconds by the count, and skips the division when the count is
            /// zero so the label shows 0s. Example: three downloads totalling 7.5s show an average
            /// of 2.5s (3 downloads).
            /// </summary>
            private void DisplayAverageTime()
            {
                double avSecs = 0;
                if (count > 0)
                {
                    avSecs = totalTime.TotalSeconds / count;
                }
                average.Text = "Average download time " + avSecs.ToString() + "s (" + count.ToString() + " downloads)";
            }

            private DataLabel average;
            private LogWindow log;
            private TimeSpan totalTime;
            private int count;
        }

        /// <summary>
        /// Reads a CSV or Excel file with a chosen number of columns and writes every parsed row
        /// into a log window, so the reader's output can be checked by eye.
        /// </summary>
        private class ExcelTestView : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, IReadFileView, INoDatabaseConnectionRequiredView, INoViewHelpView
        {
            public ExcelTestView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            /// <summary>
            /// The start button is bound to the ReadFile action, which this view serves through its
            /// public ReadFile method.
            /// </summary>
            protected override void DelayedBuild()
            {
                filename = new ReadCsvOrExcelControl(this);
                columns = new TextBoxInteger(this);
                columns.Label = "Columns";
                // Clearing the column box puts it back to 1, so a reset view still asks for a
                // single column.
                columns.ClearValue = 1;
                Button start = new Button(this);
                start.SetAction(WinAction.ReadFile);
                log = new LogWindow(this, false);
            }

            public override string GetName()
            {
                return "Excel Test";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                // The file control is configured again on every open, after the base open logic
                // has run.
                filename.Configure();
            }

            /// <summary>
            /// Does nothing unless the view validates. ReadFile depends on that validation for the
            /// column box to hold a number before its nullable value is read.
            /// </summary>
            public void ReadFile()
            {
                if (ValidateView())
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // The inner value of the nullable column box sets how many columns the reader
                    // returns for each row.
                    CSV csv = CSV.Read(filename.Value, columns.Value.Value, false, null);
                    foreach (CSV.Row csvRow in csv.Rows)
                    {
                        // Each row becomes one text line with its cells joined by commas, in the
                        // order the reader returns them.
                        stringBuilder.AppendLine(string.Join(",", csvRow.Contents));
                    }

                    // Replaces the whole log rather than appending, so each read shows only the
                    // latest file.
                    log.Value = stringBuilder.ToString();
                }
            }

            private ReadCsvOrExcelControl filename;
            private TextBoxInteger columns;
            private LogWindow log;
        }

        /// <summary>
        /// Lets the user drop points on a map by right-clicking and shows the length of the path
        /// through them in km. A button toggles right-click between adding a point and deleting
        /// nearby points.
        /// </summary>
        private class MapTest1View : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView, INoViewHelpView
        {
            public MapTest1View(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                // Points are kept in the order they were added. RefreshMap measures the path in
                // this order, so the points are joined in click sequence.
                mapPoints = new List<MapTrackpoint>();

                LayoutPanel layoutPanel = new LayoutPanel(this, true);

                distance = new DataLabel(layoutPanel);

                addOrRemove = new Button(layoutPanel);
                // Flipping the flag changes what the next right-click does, and RefreshAddRemove
                // updates the button caption to show the current mode.
                addOrRemove.ClickDelegate = delegate {
                    isRemove = !isRemove;
                    RefreshAddRemove();
                };

                mapControlWithMapSelector = new MapControlWithMapSelector(this);
                // In add mode the click position is appended as a magenta point with no label. In
                // remove mode nearby points are deleted. The map and distance are redrawn in
                // either case.
                mapControlWithMapSelector.RightClick = delegate(PointDouble lonLat) {
                    if (!isRemove)
                    {
                        mapPoints.Add(new MapTrackpoint(lonLat, Color.Magenta, string.Empty));
                    }
                    else
                    {
                        // remove a point if close
                        foreach (MapTrackpoint deletable in mapPoints.ToArray()) // copy list in case items are removed
                        {
                            // Every point within 15 metres of the click is removed, so a single
                            // click can delete several clustered points. Points further away are
                            // kept.
                            double metres = LonLatConversions.DistanceMetres(deletable.LonLat, lonLat);
                            if (metres < 15)
                            {
                                mapPoints.Remove(deletable);
                            }
                        }
                    }
                    // Runs even when remove mode found nothing to delete, so the display is always
                    // redrawn after a click.
                    RefreshMap();
                };
            }

            public override string GetName()
            {
                return "Map Test 1";
            }

            /// <summary>
            /// Each open starts fresh: the point list is emptied, the mode goes back to Add, and
            /// the map features are cleared before the empty track and the 0km distance are drawn.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                mapPoints.Clear();
                isRemove = false;
                RefreshAddRemove();
                // Passes true as the second argument, the same position that ShowMap in
                // MapTest2View fills with alsoSetInitialLocation.
                mapControlWithMapSelector.SetMapFeatures(new MapFeature[0], true);
                RefreshMap();
            }

            private void RefreshAddRemove() {
                addOrRemove.Text = isRemove ? "Remove" : "Add";
            }

            /// <summary>
            /// Adds up the distance between each consecutive pair of points, so n points give n-1
            /// legs, and zero or one point shows 0km. Example: legs of 400 m and 600 m display as
            /// 1km.
            /// </summary>
            private void RefreshMap()
            {
                double metres = 0;
                for (int i = 1; i < mapPoints.Count; i++)
                {
                    metres += LonLatConversions.DistanceMetres(mapPoints[i - 1].LonLat, mapPoints[i].LonLat);
                }
                distance.Text = (metres / 1000).ToString() + "km";
                // No stop markers are used here, so null is passed where MapTest2View passes its
                // stop points.
                mapControlWithMapSelector.SetTrack(mapPoints.ToArray(), null);
                mapControlWithMapSelector.RefreshMap();
            }

            private List<MapTrackpoint> mapPoints;
            private bool isRemove;
            private DataLabel distance;
            private Button addOrRemove;
            private MapControlWithMapSelector mapControlWithMapSelector;
        }

        /// <summary>
        /// Loads a .fit, .gpx or .tcx activity, splits it into laps and draws the chosen lap,
        /// coloured by the selected track style, with its statistics in a read-only notes box. Lap
        /// split times come from the first available of four sources: right-clicked temporary
        /// splits, punches in the pasted download XML, splits stored in the file, or fixed
        /// 15-minute intervals.
        /// </summary>
        private class MapTest2View : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, IReadFileView, INoDatabaseConnectionRequiredView, INoViewHelpView
        {
            /// <summary>
            /// Zones are numbered 0 to NumberHRZones, which makes six zones and six thresholds.
            /// Loops over zones use &lt;= for this reason.
            /// </summary>
            private const int NumberHRZones = 5;

            /// <summary>
            /// Used only when no other split source applies. Example: a track from 09:00 to 09:40
            /// gets splits at 09:15, 09:30 and 09:40, which makes three laps.
            /// </summary>
            private static readonly TimeSpan AutoLapInterval = TimeSpan.FromMinutes(15);

            /// <summary>
            /// Upper heart-rate bound of each zone 0 to 5, in ascending order. The first bound at
            /// or above a reading picks its zone, and a reading above the last bound falls into
            /// zone 5. Example: for 150 bpm, 121, 134 and 147 are below it and 160 is not, so the
            /// reading is zone 3.
            /// </summary>
            private static readonly int[] HRZonesDefault = new int[] {
                    121,
                    134,
                    147,
                    160,
                    173,
                    186
                };
            /// <summary>
            /// Added to the punch-to-track offset in LapsToMap. Any non-zero value would shift
            /// every punch-based split by the same amount.
            /// </summary>
            private static readonly TimeSpan PunchTimeAdjustment = TimeSpan.Zero;

            public MapTest2View(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                // Holds the times of right-click splits. It is created once here, cleared only on
                // open, and takes priority over every other split source while it has entries.
                temporarySplitTimes = new List<DateTime>();
                
                dataReader = new DropDownList<string>(this);
                dataReader.Label = "File Type";
                dataReader.ChangeDelegate = ChangeFileType;
                // These three values must match the cases of the switch in ReadFile. A type added
                // here without a matching case there is rejected by the switch's default branch.
                dataReader.SetDataDirect(new string[] { ".fit", ".gpx", ".tcx" });
                

                file = new TextBoxBrowseFile(this, true);
                file.Label = "GPS File";

                // XML editor for a card download. When its text is not empty, LapsToMap
                // deserialises it and turns the punches into lap splits.
                download = new XmlEditor<XDownloadData>(this, "SiData.xsd");
                download.Text = "Download";

                read = new Button(this);
                read.SetAction(WinAction.ReadFile);

                LayoutPanel selectedLayoutPanel = new LayoutPanel(this, true);

                removeStationaryTime = new CheckBox(selectedLayoutPanel);
                removeStationaryTime.Text = "Remove Stationary Time?";
                // Both options change how sessions are calculated, so their handlers rebuild the
                // laps rather than only redrawing the map.
                removeStationaryTime.ChangeDelegate = ChangeRemoveStationaryTime;

                altitudeChangeImpossible = new CheckBox(selectedLayoutPanel);
                altitudeChangeImpossible.Text = "Altitude Change Impossible?";
                altitudeChangeImpossible.ChangeDelegate = ChangeAltitudeChangeImpossible;

                // A blank entry is offered and nothing is required. ShowMap and the right-click
                // handler check ValueSelected and do nothing while the blank entry is chosen.
                lapSelector = new DropDownList<CalculatedSession>(this);
                lapSelector.BlankMode = DropDownListBlankMode.AddBlankOption;
                lapSelector.Required = false;
                lapSelector.Label = "Lap";
                lapSelector.ChangeDelegate = ChangeLap;

                notes = new TextBoxText(this);
                // Unlimited length and disabled, so the box only displays the long statistics text
                // that ShowMap writes.
                notes.Length = int.MaxValue;
                notes.Height = 250;
                notes.Required = false;
                notes.Enabled = false;

                trackDisplayType = new DropDownList<TrackDisplayType>(this);
                trackDisplayType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                trackDisplayType.Label = "Track Style";
                trackDisplayType.ChangeDelegate = ChangeDisplayType;
                // Lists the styles in enum order. With PickFirstOnClear, a cleared selector falls
                // back to the first style, Plain.
                trackDisplayType.SetDataDirect((TrackDisplayType[])Enum.GetValues(typeof(TrackDisplayType)));
    

                mapControlWithMapSelector = new MapControlWithMapSelector(this);
                // Finds the trackpoint of the selected lap nearest the click, ignoring points
                // without a position. If none lies within 15 metres an error is shown. Otherwise
                // that point's time is added as a temporary split and the laps are rebuilt.
                mapControlWithMapSelector.RightClick = delegate(PointDouble lonLat) {
                    GenericTrackpoint closestTrackpoint = null;
                    // With no lap selected there are no trackpoints to search, so the click is
                    // ignored.
                    if (!lapSelector.ValueSelected)
                    {
                        return;
                    }
                    foreach (GenericTrackpoint genericTrackpoint in lapSelector.Value.GenericTrackpoints)
                    {
                        if (genericTrackpoint.LonLat != null) {
                            // A linear scan that recomputes the distance of the current best point
                            // at every comparison. The first positioned point always becomes the
                            // starting candidate.
                            if (closestTrackpoint == null || LonLatConversions.DistanceMetres(genericTrackpoint.LonLat, lonLat) < LonLatConversions.DistanceMetres(closestTrackpoint.LonLat, lonLat)) {
                                closestTrackpoint = genericTrackpoint;
                            }
                        }
                    }
                    // Also catches a lap with no positioned points, where closestTrackpoint stays
                    // null.
                    if (closestTrackpoint == null || LonLatConversions.DistanceMetres(closestTrackpoint.LonLat, lonLat) > 15) {
                        Application.ShowError("Not on the track!");
                        return;
                    }
                    Application.ClearMessages();
                    // Once any temporary split exists, LapsToMap uses only these splits and
                    // ignores punches, file splits and automatic splits until the view is
                    // reopened.
                    temporarySplitTimes.Add(closestTrackpoint.DateTime);
                    // RefreshLaps ends by clearing the lap selector, so the ShowMap call that
                    // follows draws only if a lap is still selected afterwards.
                    RefreshLaps();
                    ShowMap(false);
                };
            }

            public override string GetName()
            {
                return "Map Test 2";
            }

            /// <summary>
            /// Drops the loaded route, temporary splits, laps and map features, then sets control
            /// visibility for the current full-screen state.
            /// </summary>
            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                routeData = null;
                temporarySplitTimes.Clear();
                lapSelector.SetDataDirect(new CalculatedSession[0]);
                mapControlWithMapSelector.SetMapFeatures(new IMapFeature[0], true);
                mapControlWithMapSelector.RefreshMap();
                ConfigureSelectors();
            }

            /// <summary>
            /// Visibility depends on the full-screen state, so it is worked out again whenever that
            /// state changes.
            /// </summary>
            protected override void ChangeFullScreen()
            {
                base.ChangeFullScreen();
                ConfigureSelectors();
            }

            /// <summary>
            /// In full screen the input controls and notes are hidden, leaving the lap selector,
            /// track style and map on screen.
            /// </summary>
            private void ConfigureSelectors()
            {
                dataReader.Visible = !Application.IsFullScreen;
                file.Visible = !Application.IsFullScreen;
                download.Visible = !Application.IsFullScreen;
                read.Visible = !Application.IsFullScreen;
                removeStationaryTime.Visible = !Application.IsFullScreen;
                altitudeChangeImpossible.Visible = !Application.IsFullScreen;
                notes.Visible = !Application.IsFullScreen;
            }

            private void ChangeFileType() {
                ConfigureTextBoxFile();
            }

            /// <summary>
            /// The file box is enabled only once a file type is chosen, and its extension filter is
            /// then set to that single type.
            /// </summary>
            private void ConfigureTextBoxFile()
            {
                file.Enabled = dataReader.ValueSelected;
                if (dataReader.ValueSelected)
                {
                    file.SetFileExtension(new string[] { dataReader.Value });
                }
            }

            /// <summary>
            /// Removing stationary time changes every lap's totals and points, so the lap list is
            /// rebuilt before redrawing.
            /// </summary>
            private void ChangeRemoveStationaryTime() {
                RefreshLaps();
                ShowMap(false);
            }

            /// <summary>
            /// Ignoring altitude changes clears ascent, descent and grade in new sessions, so the
            /// laps are rebuilt first.
            /// </summary>
            private void ChangeAltitudeChangeImpossible() {
                RefreshLaps();
                ShowMap(false);
            }

            /// <summary>
            /// Changing the lap or the track style needs only a redraw, because the sessions
            /// themselves do not change.
            /// </summary>
            private void ChangeLap() {
                ShowMap(false);
            }

            private void ChangeDisplayType() {
                ShowMap(false);
            }

            /// <summary>
            /// Creates the reader for the chosen extension, parses the file, rebuilds the laps and
            /// draws the map with its initial location set. Any exception is logged instead of
            /// thrown.
            /// </summary>
            public void ReadFile()
            {
                if (ValidateView())
                {
                    // Cleared before reading, so a failed read leaves no route from an earlier
                    // file in place.
                    routeData = null;
                    try
                    {
                        IRouteDataReader rdr;
                        switch (dataReader.Value) {
                            case ".fit":
                                rdr = new FITReader();
                                break;
                            case ".gpx":
                                rdr = new GPXReader();
                                break;
                            case ".tcx":
                                rdr = new TCXReader();
                                break;
                            default:
                                // Any other value is caught by the handler below and logged like a
                                // read failure.
                                throw new InvalidOperationException("Unknown file extension: " + dataReader.Value);
                        }

                        // The stream is closed once parsing ends, before the laps are calculated
                        // from the parsed data.
                        using (FileStream stream = System.IO.File.OpenRead(file.Value))
                        {
                            routeData = rdr.ReadData(stream);
                        }
                        RefreshLaps();
                        // Passes true only here, so the map recentres when a new file is loaded
                        // but not when laps or styles change later.
                        ShowMap(true);
                    }
                    catch (Exception e)
                    {
                        Application.LogException(e);
                    }
                }
            }

            /// <summary>
            /// Recalculated on every access. It picks split times from the first available source,
            /// and each split time ends a lap. The first lap starts at DateTime.MinValue and so
            /// takes every point before the first split. A CalculatedSession is built for each lap
            /// every time.
            /// </summary>
            private Lap[] LapsToMap
            {
                get
                {
                    // With no route loaded there are no laps, and RefreshLaps and ShowMap then
                    // have nothing to list or mark.
                    if (routeData == null)
                    {
                        return new Lap[0];
                    }

                    string extraLabel;
                    DateTime[] splitTimes;
                    if (temporarySplitTimes.Count > 0)
                    {
                        extraLabel = "Temp";
                        List<DateTime> splitTimeList = new List<DateTime>();
                        splitTimeList.AddRange(temporarySplitTimes);
                        // The track's last time is added so the stretch after the final click
                        // becomes a lap. Sorting allows clicks in any order. Example: clicks at
                        // 10:20 and 10:05 on a track ending at 10:40 give splits 10:05, 10:20 and
                        // 10:40, which make three laps.
                        splitTimeList.Add(routeData.Trackpoints[routeData.Trackpoints.Length - 1].DateTime);
                        splitTimes = splitTimeList.ToArray();
                        Array.Sort(splitTimes);
                    }
                    else if (!string.IsNullOrEmpty(download.Value))
                    {
                        extraLabel = "Punch";
                        try
                        {
                            XDownloadData downloadData = XmlSerialisationHelper.Deserialise<XDownloadData>(download.Value);
                            if (downloadData == null)
                            {
                                // A null result from deserialising gives no splits, and so no
                                // laps.
                                splitTimes = new DateTime[0];
                            }
                            else
                            {
                                List<DateTime> punchTimes = new List<DateTime>();
                                // The punch times are placed on the date of the local start time.
                                DateTime started = CalculatedSession.CalculateStartedLocalTime(routeData.Trackpoints);
                                // The starting offset is the gap between the local start and the
                                // raw first trackpoint time. Subtracting it later moves punch
                                // times into the trackpoints' own time base.
                                TimeSpan offset = started - routeData.Trackpoints[0].DateTime + PunchTimeAdjustment;
                                GpsPunchDataConfig punchDataConfig = new GpsPunchDataConfig(started);
                                foreach (IPunchData punchData in downloadData.AllPunches)
                                {
                                    if (punchData.PunchStationMode != null)
                                    {
                                        TimeSpan? punchTime = PunchDataHelper.ResolvedPunchTimeSpan(punchData, punchDataConfig);
                                        if (punchTime != null)
                                        {
                                            if (punchData.PunchStationMode.Value == StationMode.Start)
                                            {
                                                // A start punch resets the offset so that the
                                                // punched start lines up with the first trackpoint.
                                                // Example: raw first point 09:00 with a start punch
                                                // at 10:02 gives an offset of 1:02, so a control
                                                // punch at 10:30 becomes a split at 09:28. It
                                                // affects only punches that come after it in
                                                // AllPunches.
                                                offset = started.Date + punchTime.Value - routeData.Trackpoints[0].DateTime + PunchTimeAdjustment;
                                            }
                                            // Only control and finish punches create splits.
                                            // Punches in other modes, or with no resolvable time,
                                            // are skipped.
                                            if (punchData.PunchStationMode.Value == StationMode.Control || punchData.PunchStationMode.Value == StationMode.Finish)
                                            {
                                                punchTimes.Add(started.Date + punchTime.Value - offset);
                                            }
                                        }
                                    }
                                }
                                // Kept in punch order, without the sort that temporary splits get.
                                splitTimes = punchTimes.ToArray();
                            }
                        }
                        catch (Exception e)
                        {
                            // XML that fails to parse is logged and produces no laps, and the
                            // route still loads.
                            Application.LogException(e);
                            splitTimes = new DateTime[0];
                        }
                    }
                    else if (routeData.SplitTimes.Length >= 2)
                    {
                        extraLabel = "GPS";
                        splitTimes = routeData.SplitTimes;
                    }
                    else
                    {
                        extraLabel = "Auto";
                        List<DateTime> autoSplitTimes = new List<DateTime>();
                        DateTime nextSplit = routeData.Trackpoints[0].DateTime + AutoLapInterval;
                        // A track shorter than the interval adds nothing here, so the end time
                        // below makes it a single lap.
                        while (nextSplit < routeData.Trackpoints[routeData.Trackpoints.Length - 1].DateTime)
                        {
                            autoSplitTimes.Add(nextSplit);
                            nextSplit += AutoLapInterval;
                        }
                        autoSplitTimes.Add(routeData.Trackpoints[routeData.Trackpoints.Length - 1].DateTime);
                        splitTimes = autoSplitTimes.ToArray();
                    }

                    // One lap per split time, numbered from 1. ShowMap depends on this numbering
                    // to recognise the last lap as the finish.
                    Lap[] laps = new Lap[splitTimes.Length];
                    for (int i = 0; i < splitTimes.Length; i++)
                    {
                        DateTime lapStart;
                        if (i == 0)
                        {
                            // MinValue makes the first lap take every trackpoint up to its split.
                            lapStart = DateTime.MinValue;
                        }
                        else
                        {
                            lapStart = splitTimes[i - 1];
                        }
                        // Trackpoints between the previous split and this one, filtered by
                        // GPSFunctions.FilterByTime, form this lap's session. The source label is
                        // added to the lap name.
                        laps[i] = new Lap(splitTimes[i], i + 1, CreateCalculatedSession(GPSFunctions.FilterByTime(routeData.Trackpoints, lapStart, splitTimes[i])), extraLabel);
                    }
                    return laps;
                }
            }

            /// <summary>
            /// Fills the lap selector with the whole session first, then one entry per lap, each
            /// labelled with its short summary. The sessions use the checkbox settings in force
            /// when this runs.
            /// </summary>
            private void RefreshLaps()
            {
                List<DropDownList<CalculatedSession>.DropDownListData> lapData = new List<DropDownList<CalculatedSession>.DropDownListData>();
                if (routeData != null)
                {
                    CalculatedSession wholeSession = CreateCalculatedSession(routeData.Trackpoints);
                    // A session with no GPS movement is marked as using the distance sensor and
                    // cannot be mapped, so an error is shown and the list stays empty.
                    if (wholeSession.UsingDistanceSensor)
                    {
                        Application.ShowError("No GPS data on this session.");
                    }
                    else
                    {
                        lapData.Add(new DropDownList<CalculatedSession>.DropDownListData("Whole session - " + wholeSession.ToShortDisplayString(), wholeSession));
                        foreach (Lap lap in LapsToMap)
                        {
                            lapData.Add(new DropDownList<CalculatedSession>.DropDownListData(lap.Name + " - " + lap.CalculatedSession.ToShortDisplayString(), lap.CalculatedSession));
                        }
                    }
                }
                // Replaces the entries and clears the selection, so the user must pick a lap again
                // after any rebuild.
                lapSelector.Data = lapData.ToArray();
                lapSelector.Clear();
            }

            /// <summary>
            /// Draws only while a lap is selected. It fills the notes with that lap's statistics,
            /// places a Start marker and one marker per lap, then builds the coloured track from
            /// the selected session's points.
            /// </summary>
            private void ShowMap(bool alsoSetInitialLocation)
            {
                if (lapSelector.ValueSelected)
                {
                    notes.Value = lapSelector.Value.ToLongDisplayString();

                    List<MapFeature> mapFeatures = new List<MapFeature>();
                    // The Start marker comes from the first positioned point of the whole route,
                    // whichever lap is selected.
                    mapFeatures.Add(new MapFeature(FindLonLat(routeData.Trackpoints, true), MapFeatureType.Start, "Start"));
                    Lap[] laps = LapsToMap;
                    foreach (Lap lap in laps)
                    {
                        MapFeatureType featureType;
                        string featureName;
                        // Laps are numbered 1 to n, so the lap whose number equals the count is
                        // the last one and is shown as the Finish.
                        if (lap.LapNumber == laps.Length)
                        {
                            featureType = MapFeatureType.Finish;
                            featureName = "Finish";
                        }
                        else
                        {
                            featureType = MapFeatureType.Control;
                            featureName = lap.Name;
                        }
                        // Passing false picks the lap's last positioned point, which is where its
                        // split happened.
                        mapFeatures.Add(new MapFeature(FindLonLat(lap.CalculatedSession.GenericTrackpoints, false), featureType, featureName));
                    }
                    // Markers for every lap are shown, whichever lap is selected.
                    mapControlWithMapSelector.SetMapFeatures(mapFeatures.ToArray(), alsoSetInitialLocation);

                    List<MapTrackpoint> trackPoints = new List<MapTrackpoint>();
                    List<MapTrackpoint> stopPoints = new List<MapTrackpoint>();
                    CalculatedSession.CalculatedTrackpoint stoppedAt = null;
                    // Points without a position are skipped entirely, so they add no track point
                    // and cannot start or end a stop in the Stopped style.
                    foreach (CalculatedSession.CalculatedTrackpoint trackpoint in lapSelector.Value.CalculatedTrackpoints)
                    {
                        if (trackpoint.LonLat != null)
                        {
                            Color colour = Color.Magenta;
                            string label = string.Empty;
                            // Each point starts magenta with no label. Plain, and any case that
                            // sets nothing, keeps these defaults.
                            switch (trackDisplayType.Value)
                            {
                                case TrackDisplayType.HeartRate:
                                    // The label reads Z0 to Z5. The colour moves from yellow
                                    // towards red as the green component drops by 51 per zone.
                                    // Points without a zone stay magenta.
                                    if (trackpoint.HRZone != null)
                                    {
                                        label = "Z" + trackpoint.HRZone.Value.ToString();
                                        switch (trackpoint.HRZone.Value)
                                        {
                                            case 0:
                                                colour = Color.FromArgb(255, 255, 0);
                                                break;
                                            case 1:
                                                colour = Color.FromArgb(255, 204, 0);
                                                break;
                                            case 2:
                                                colour = Color.FromArgb(255, 153, 0);
                                                break;
                                            case 3:
                                                colour = Color.FromArgb(255, 102, 0);
                                                break;
                                            case 4:
                                                colour = Color.FromArgb(255, 51, 0);
                                                break;
                                            case 5:
                                                colour = Color.FromArgb(255, 0, 0);
                                                break;
                                        }
                                    }
                                    break;
                                case TrackDisplayType.Pedalling:
                                    // Green when a cadence above zero is recorded. Red when there
                                    // is no cadence or it is zero.
                                    if (trackpoint.Cadence != null && trackpoint.Cadence.Value > 0)
                                    {
                                        colour = Color.Green;
                                    }
                                    else
                                    {
                                        colour = Color.Red;
                                    }
                                    break;
                                // The track is drawn green throughout. When a stop ends at the
                                // first moving point, a red marker is placed where the stop began,
                                // labelled with the TotalTime difference. A stop still running at
                                // the end of the lap gets no marker.
                                case TrackDisplayType.Stopped:
                                    colour = Color.Green;
                                    if (trackpoint.Moving)
                                    {
                                        if (stoppedAt != null)
                                        {
                                            TimeSpan stoppedTime = trackpoint.TotalTime - stoppedAt.TotalTime;
                                            stopPoints.Add(new MapTrackpoint(stoppedAt.LonLat, Color.Red, stoppedTime.ToString()));
                                            stoppedAt = null;
                                        }
                                    }
                                    else if (stoppedAt == null)
                                    {
                                        stoppedAt = trackpoint;
                                    }
                                    break;
                                case TrackDisplayType.Grade:
                                    // Uses the grade worked out by CalculatedSession. Level, the
                                    // default, is yellow.
                                    switch (trackpoint.Grade)
                                    {
                                        case CalculatedSession.Grade.Descent:
                                            colour = Color.Green;
                                            break;
                                        case CalculatedSession.Grade.Level:
                                            colour = Color.Yellow;
                                            break;
                                        case CalculatedSession.Grade.Ascent:
                                            colour = Color.Red;
                                            break;
                                    }
                                    break;
                                case TrackDisplayType.Speed:
                                    // Speed is in metres per second, so multiplying by 3.6 gives
                                    // km/h. The bands are 10 km/h wide. Example: 5 m/s is 18 km/h,
                                    // which gives the label 10-20km/h.
                                    double kmPerHour = trackpoint.Speed * 3.6;
                                    if (kmPerHour < 10)
                                    {
                                        label = "<10";
                                        colour = Color.FromArgb(255, 0, 0);
                                    }
                                    else if (kmPerHour < 20)
                                    {
                                        label = "10-20";
                                        colour = Color.FromArgb(204, 51, 0);
                                    }
                                    else if (kmPerHour < 30)
                                    {
                                        label = "20-30";
                                        colour = Color.FromArgb(153, 102, 0);
                                    }
                                    else if (kmPerHour < 40)
                                    {
                                        label = "30-40";
                                        colour = Color.FromArgb(102, 153, 0);
                                    }
                                    else if (kmPerHour < 50)
                                    {
                                        label = "40-50";
                                        colour = Color.FromArgb(51, 204, 0);
                                    }
                                    else
                                    {
                                        label = ">50";
                                        colour = Color.FromArgb(0, 255, 0);
                                    }
                                    label += "km/h";
                                    break;
                                case TrackDisplayType.Minutes:
                                    // Shows the whole minutes of counted time at each point,
                                    // rounded down.
                                    label = Math.Floor(trackpoint.TotalTime.TotalMinutes).ToString();
                                    break;
                            }
                            trackPoints.Add(new MapTrackpoint(trackpoint.LonLat, colour, label));
                        }
                    }
                    // Stop markers go in a separate collection from the track. They are empty
                    // unless the Stopped style is chosen.
                    mapControlWithMapSelector.SetTrack(trackPoints.ToArray(), stopPoints.ToArray());
                    mapControlWithMapSelector.RefreshMap();
                }
            }

            /// <summary>
            /// Reads the two checkboxes when called, so the settings are fixed into each session at
            /// the moment it is built.
            /// </summary>
            private CalculatedSession CreateCalculatedSession(GenericTrackpoint[] trackpoints)
            {
                return new CalculatedSession(trackpoints, HRZonesDefault, removeStationaryTime.Value, altitudeChangeImpossible.Value);
            }

            /// <summary>
            /// Scans from the front, or from the back when wantFirst is false, and returns the
            /// first point that has a position. It returns null when none has one. Example: from
            /// the back over A, B and C where only A has a position, A is returned.
            /// </summary>
            private PointDouble FindLonLat(GenericTrackpoint[] trackpoints, bool wantFirst)
            {
                for (int i = 0; i < trackpoints.Length; i++)
                {
                    GenericTrackpoint trackpoint = wantFirst ? trackpoints[i] : trackpoints[trackpoints.Length - 1 - i];
                    if (trackpoint.LonLat != null)
                    {
                        return trackpoint.LonLat;
                    }
                }
                return null;
            }

            /// <summary>
            /// Holds one lap: the time that ends it, its number from 1, its calculated session and
            /// the label of its split source.
            /// </summary>
            private class Lap
            {
                private DateTime splitTime;
                private int lapNo;
                private CalculatedSession calcSession;
                private string extraLabel;

                public Lap(DateTime splitTime, int lapNo, CalculatedSession calcSession, string extraLabel)
                {
                    this.splitTime = splitTime;
                    this.lapNo = lapNo;
                    this.calcSession = calcSession;
                    this.extraLabel = extraLabel;
                }

                public CalculatedSession CalculatedSession
                {
                    get
                    {
                        return calcSession;
                    }
                }

                public DateTime SplitTime
                {
                    get
                    {
                        return splitTime;
                    }
                }

                public int LapNumber
                {
                    get
                    {
                        return lapNo;
                    }
                }

                /// <summary>
                /// Example: label Temp and number 2 give Temp Lap 2. An empty label gives Lap 2.
                /// </summary>
                public string Name
                {
                    get
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        if (!string.IsNullOrEmpty(extraLabel))
                        {
                            stringBuilder.Append(extraLabel);
                            stringBuilder.Append(" ");
                        }
                        stringBuilder.Append("Lap ");
                        stringBuilder.Append(lapNo);
                        return stringBuilder.ToString();
                    }
                }

                public TimeSpan Time
                {
                    get
                    {
                        return calcSession.Time;
                    }
                }

                public decimal DistanceInKm
                {
                    get
                    {
                        // Converts the session's whole metres to kilometres as a decimal. Example:
                        // 12345 m becomes 12.345.
                        return ((decimal)calcSession.Distance) / 1000;
                    }
                }

                public int Ascent
                {
                    get
                    {
                        return calcSession.Ascent;
                    }
                }

                public TimeSpan ZoneTime(int zone)
                {
                    return calcSession.ZoneTime(zone);
                }

            }

            private RouteData routeData;
            private List<DateTime> temporarySplitTimes;
            private DropDownList<string> dataReader;
            private TextBoxBrowseFile file;
            private Button read;
            private XmlEditor<XDownloadData> download;
            private CheckBox removeStationaryTime;
            private CheckBox altitudeChangeImpossible;

            private DropDownList<CalculatedSession> lapSelector;
            private TextBoxText notes;
            private DropDownList<TrackDisplayType> trackDisplayType;
            private MapControlWithMapSelector mapControlWithMapSelector;

            /// <summary>
            /// Settings for resolving punch times against the GPS session. The date is that of the
            /// local start, the maximum duration is a day, and punch times are not adjusted.
            /// </summary>
            private class GpsPunchDataConfig : IPunchDataConfig
            {
                private DateTime started;

                public GpsPunchDataConfig(DateTime started)
                {
                    this.started = started;
                }

                public MaxDuration MaxDuration
                {
                    get
                    {
                        return MaxDuration.Day;
                    }
                }

                public Date Date
                {
                    get
                    {
                        return new Date(started);
                    }
                }

                public TimeSpan EarliestPunch
                {
                    get
                    {
                        // Allows punches from 70 minutes before the start's time of day, but no
                        // earlier than midnight. Example: a start at 08:30 gives 07:20, and a
                        // start at 00:45 gives a negative value, which is clamped to zero.
                        TimeSpan ret = started.TimeOfDay - TimeSpan.FromMinutes(70);
                        if (ret < TimeSpan.Zero)
                        {
                            ret = TimeSpan.Zero;
                        }
                        return ret;
                    }
                }

                public string TimeFormatPunchData
                {
                    get
                    {
                        return "HH:MM:SS";
                    }
                }

                public TimeSpan AdjustPunchTime(TimeSpan input, IPunchData punchData)
                {
                    // Returns the input unchanged, so resolved punch times are used exactly as
                    // read.
                    return input;
                }
            }

            /// <summary>
            /// Works out per-point and session-wide figures from raw trackpoints in the
            /// constructor. A first pass chooses between GPS positions and the distance sensor. A
            /// second pass builds a CalculatedTrackpoint for each point, with step time, distance,
            /// speed, altitude change, grade and HR zone, and adds up the totals. The properties
            /// afterwards only read what was stored.
            /// </summary>
            private class CalculatedSession
            {
                private GenericTrackpoint[] trackpoints;
                private int[] hrZones;

                private bool removeStationaryTime;

                private bool usingDistanceSensor;

                private CalculatedTrackpoint[] calculatedTrackpoints;

                private DateTime started = DateTime.MinValue;
                private double ascent;
                private double descent;
                
                private TimeSpan movingTime = TimeSpan.Zero;
                private TimeSpan ascentTime = TimeSpan.Zero;
                private double ascentForAscentTime = 0;
                private TimeSpan descentTime = TimeSpan.Zero;
                private double descentForDescentTime = 0;
                
                private double heartBeats = 0;
                private TimeSpan pedalTime = TimeSpan.Zero;
                private double pedalStrokes = 0; 

                /// <summary>
                /// Loaded with keys 0 to 5 in the constructor, so ZoneTime and the zone update
                /// always find those keys.
                /// </summary>
                private Dictionary<int, TimeSpan> hrZoneTimes = new Dictionary<int, TimeSpan>();
                
                private int maxHr = 0;
                /// <summary>
                /// Start values for the running extremes. Without heart-rate data minHr stays 300
                /// and maxHr stays 0. MinTemp keeps int.MaxValue when no temperature is counted,
                /// which is the test ToLongDisplayString uses.
                /// </summary>
                private int minHr = 300;
                private int minTemp = int.MaxValue;
                private int maxTemp = int.MinValue;
                private double maxSpeed = 0;
                private StandardDeviationCalculator hrStdDev = new StandardDeviationCalculator(true);
                private StandardDeviationCalculator pedalStdDev = new StandardDeviationCalculator(true);

                /// <summary>
                /// Set only when GPS distance is used and the sensor total is plausible, so the
                /// notes can show both distances.
                /// </summary>
                private double? distanceSensorDistance = null;

                /// <summary>
                /// In metres per second, because Speed is metres divided by seconds. 0.25 m/s is
                /// 0.9 km/h. Anything at or below it counts as stopped.
                /// </summary>
                private const double MinSpeedForMoving = 0.25;
                /// <summary>
                /// Max temperature is shown only above 21 and min temperature only below 9.
                /// Readings between the two are left out of the notes.
                /// </summary>
                private const int LowestInterestingMaxTemp = 21;
                private const int HighestInterestingMinTemp = 9;
                /// <summary>
                /// Speed at a point is measured across that point and up to four before it.
                /// </summary>
                private const int NumTrackpointsToUseForSpeed = 5;
                /// <summary>
                /// The grade at a point looks at its own altitude change and at up to ten points
                /// before it.
                /// </summary>
                private const int NumTrackpointsToUseForGrade = 10;

                /// <summary>
                /// Indexes the first trackpoint, so an empty array cannot be used. The time is
                /// converted to local time with the current time zone.
                /// </summary>
                public static DateTime CalculateStartedLocalTime(GenericTrackpoint[] trackpoints) {
                    return TimeZone.CurrentTimeZone.ToLocalTime(trackpoints[0].DateTime);
                }

                /// <summary>
                /// Two passes over the trackpoints. The first totals GPS and sensor distance to
                /// choose a distance source. The second builds the calculated points and the
                /// running totals in order.
                /// </summary>
                public CalculatedSession(GenericTrackpoint[] trackpoints, int[] hrZones, bool removeStationaryTime, bool altitudeChangeImpossible)
                {
                    if (this.hrZones != null && this.hrZones.Length != NumberHRZones + 1) {
                        throw new ArgumentException("Must be " + NumberHRZones.ToString() + " HR Zones!");
                    }

                    this.trackpoints = trackpoints;
                    this.hrZones = hrZones;
                    this.removeStationaryTime = removeStationaryTime;
                    this.started = CalculateStartedLocalTime(trackpoints);

                    // One time bucket per zone, 0 to 5 inclusive.
                    for (int i = 0; i <= NumberHRZones; i++) {
                        hrZoneTimes.Add(i, TimeSpan.Zero);
                    }

                    double distanceWhenGpsOn = 0;
                    double distanceFromSensor = 0;
                    PointDouble prevPointGps = null;
                    double? prevDistance = null;
                    foreach (GenericTrackpoint trackpoint in trackpoints)
                    {
                        if (trackpoint.LonLat != null)
                        {
                            if (prevPointGps != null)
                            {
                                distanceWhenGpsOn += LonLatConversions.DistanceMetres(prevPointGps, trackpoint.LonLat);
                            }
                            prevPointGps = trackpoint.LonLat;
                        }

                        if (trackpoint.Distance != null)
                        {
                            if (prevDistance != null)
                            {
                                // Sensor readings are cumulative, so the distance of a step is the
                                // difference between consecutive readings. Points without a
                                // reading are skipped.
                                distanceFromSensor += trackpoint.Distance.Value - prevDistance.Value;
                            }
                            prevDistance = trackpoint.Distance.Value;
                        }
                    }

                    // see if we can trust the sensor
                    usingDistanceSensor = false;
                    // No GPS movement at all means the sensor is used. RefreshLaps then refuses to
                    // map the session.
                    if (distanceWhenGpsOn == 0)
                    {
                        usingDistanceSensor = true;
                    }
                    else if (distanceFromSensor > 0)
                    {
                        // A sensor total more than five times the GPS total also switches to the
                        // sensor. Example: 10 km by GPS and 60 km by sensor gives 6, so the sensor
                        // is used. With 12 km by sensor the GPS is used and the sensor figure is
                        // only shown.
                        if (distanceFromSensor / distanceWhenGpsOn > 5)
                        {
                            usingDistanceSensor = true;
                        }
                        else
                        {
                            distanceSensorDistance = distanceFromSensor;
                        }
                    }

                    List<CalculatedTrackpoint> calculatedTrackpointList = new List<CalculatedTrackpoint>();

                    TimeSpan totalTime = TimeSpan.Zero;
                    double totalDistance = 0;

                    // Reset so the second pass measures steps from the beginning again.
                    prevPointGps = null;
                    prevDistance = null;

                    // ascent for ascent time, pedal strokes for pedal time
                    for (int i = 0; i < trackpoints.Length; i++)
                    {
                        // Each new point starts with zero time, distance, speed and altitude
                        // change, and Level grade. The first point keeps these values.
                        CalculatedTrackpoint trackpoint = new CalculatedTrackpoint(this, trackpoints[i]);

                        if (i > 0)
                        {
                            // Step time is the gap to the previous raw point, whether or not
                            // either point has a position.
                            trackpoint.Time = trackpoints[i].DateTime - trackpoints[i - 1].DateTime;
                            if (usingDistanceSensor)
                            {
                                if (trackpoints[i].Distance != null)
                                {
                                    if (prevDistance != null)
                                    {
                                        trackpoint.Distance = trackpoints[i].Distance.Value - prevDistance.Value;
                                    }
                                    prevDistance = trackpoints[i].Distance.Value;
                                }
                            }
                            else
                            {
                                if (trackpoints[i].LonLat != null)
                                {
                                    if (prevPointGps != null)
                                    {
                                        // Measured from the last point that had a position, which
                                        // can be several points back when fixes are missing. The
                                        // whole gap is then credited to this step.
                                        trackpoint.Distance = LonLatConversions.DistanceMetres(prevPointGps, trackpoints[i].LonLat);
                                        trackpoint.Heading = Heading.CalcHeading(prevPointGps, trackpoints[i].LonLat);
                                    }
                                    prevPointGps = trackpoints[i].LonLat;
                                }
                            }
                            if (!altitudeChangeImpossible)
                            {
                                // An altitude change is recorded only when both neighbouring
                                // points have an altitude. Otherwise it stays zero.
                                if (trackpoints[i - 1].Altitude != null && trackpoints[i].Altitude != null)
                                {
                                    trackpoint.ChangeAltitude = trackpoints[i].Altitude.Value - trackpoints[i - 1].Altitude.Value;
                                }
                            }
                        }

                        // Window start. Example: at i = 7 it covers points 3 to 7, five in all. At
                        // i = 2 it covers points 0 to 2.
                        int prevFirst = Math.Max(0, i - NumTrackpointsToUseForSpeed + 1);

                        TimeSpan prevTime = trackpoints[i].DateTime - trackpoints[prevFirst].DateTime;
                        // A zero span, as at the first point or with repeated timestamps, leaves
                        // the speed at zero and avoids dividing by zero.
                        if (prevTime > TimeSpan.Zero)
                        {
                            double distance = 0;
                            if (usingDistanceSensor)
                            {
                                // With the sensor, the distance is the range from the smallest to
                                // the largest reading in the window. It stays zero if no point has
                                // a reading.
                                double from = int.MaxValue;
                                double to = int.MinValue;
                                for (int j = prevFirst; j <= i; j++)
                                {
                                    if (trackpoints[j].Distance != null)
                                    {
                                        from = Math.Min(from, trackpoints[j].Distance.Value);
                                        to = Math.Max(to, trackpoints[j].Distance.Value);
                                    }
                                }
                                if (from != int.MaxValue)
                                {
                                    distance = to - from;
                                }
                            }
                            else
                            {
                                // With GPS, the distance is the path length through the window's
                                // positioned points.
                                PointDouble prevPoint = null;
                                for (int j = prevFirst; j <= i; j++)
                                {
                                    if (trackpoints[j].LonLat != null)
                                    {
                                        if (prevPoint != null)
                                        {
                                            distance += LonLatConversions.DistanceMetres(prevPoint, trackpoints[j].LonLat);
                                        }
                                        prevPoint = trackpoints[j].LonLat;
                                    }
                                }
                            }
                            // Example: 50 m over a 10 s window gives 5 m/s, which is well above
                            // the moving threshold.
                            trackpoint.Speed = distance / prevTime.TotalSeconds;
                        }

                        if (!altitudeChangeImpossible) {

                            // Ascent needs this change and every change in the window to be zero
                            // or more. Descent needs them all to be zero or less. An all-zero
                            // window meets both and stays Level, and mixed signs meet neither and
                            // also stay Level.
                            bool ascentOk = (trackpoint.ChangeAltitude >= 0);
                            bool descentOk = (trackpoint.ChangeAltitude <= 0);

                            int firstForGradeCalc = Math.Max(0, calculatedTrackpointList.Count - NumTrackpointsToUseForGrade);

                            for (int j = firstForGradeCalc; j < calculatedTrackpointList.Count; j++)
                            {
                                ascentOk = ascentOk && (calculatedTrackpointList[j].ChangeAltitude >= 0);
                                descentOk = descentOk && (calculatedTrackpointList[j].ChangeAltitude <= 0);
                            }

                            if (ascentOk && !descentOk)
                            {
                                trackpoint.Grade = Grade.Ascent;
                            }

                            if (descentOk && !ascentOk)
                            {
                                trackpoint.Grade = Grade.Descent;
                            }

                        }

                        // With stationary time removed, points at or below the moving speed add
                        // nothing to time, distance, heart rate, cadence or temperature. Otherwise
                        // every point counts.
                        if (trackpoint.Moving || !removeStationaryTime) {
                            totalTime += trackpoint.Time;
                            totalDistance += trackpoint.Distance;
                            maxSpeed = Math.Max(maxSpeed, trackpoint.Speed);
                            if (trackpoint.Moving) {
                                movingTime += trackpoint.Time;
                            }
                            if (trackpoint.ChangeAltitude != 0)
                            {
                                if (trackpoint.ChangeAltitude > 0)
                                {
                                    ascent += trackpoint.ChangeAltitude;
                                }
                                else
                                {
                                    // Descent is stored as a positive total by subtracting the
                                    // negative changes.
                                    descent -= trackpoint.ChangeAltitude;
                                }
                            }
                            if (trackpoint.Grade == Grade.Ascent)
                            {
                                // Only climbs graded Ascent feed the ascent rate. Short rises
                                // between dips count toward Ascent but not toward the rate.
                                ascentForAscentTime += trackpoint.ChangeAltitude;
                                ascentTime += trackpoint.Time;
                            }
                            if (trackpoint.Grade == Grade.Descent)
                            {
                                descentForDescentTime -= trackpoint.ChangeAltitude;
                                descentTime += trackpoint.Time;
                            }
                            if (trackpoints[i].HeartRate != null) {
                                // Beats are bpm times the minutes of the step. Example: 150 bpm
                                // over 0.5 min adds 75 beats.
                                double beats = trackpoints[i].HeartRate.Value * trackpoint.Time.TotalMinutes;
                                heartBeats += beats;
                                minHr = Math.Min(minHr, trackpoints[i].HeartRate.Value);
                                maxHr = Math.Max(maxHr, trackpoints[i].HeartRate.Value);
                                if (hrZones != null) {
                                    // Starts at the top zone, so a reading above every threshold
                                    // stays in zone 5. Otherwise the first threshold at or above
                                    // the reading sets the zone.
                                    trackpoint.HRZone = NumberHRZones; // until told otherwise
                                    for (int zone = 0; zone <= NumberHRZones; zone++) {
                                        if (hrZones[zone] >= trackpoints[i].HeartRate.Value) {
                                            trackpoint.HRZone = zone;
                                            break;
                                        }
                                    }
                                    // NB trackpoint.HRZone is now set
                                    hrZoneTimes[trackpoint.HRZone.Value] = hrZoneTimes[trackpoint.HRZone.Value] + trackpoint.Time;
                                }
                                hrStdDev.AddValue((double)trackpoints[i].HeartRate.Value);
                            }
                            if (trackpoints[i].Cadence != null) {
                                // Strokes are worked out like beats, and pedal time grows only for
                                // steps with strokes. Coasting therefore does not lower the
                                // average cadence.
                                double strokes = trackpoints[i].Cadence.Value * trackpoint.Time.TotalMinutes;
                                pedalStrokes += strokes;
                                if (strokes > 0)
                                {
                                    pedalTime += trackpoint.Time;
                                }
                                pedalStdDev.AddValue((double)trackpoints[i].Cadence.Value);
                            }
                            if (trackpoints[i].Temperature != null) {
                                minTemp = Math.Min(minTemp, trackpoints[i].Temperature.Value);
                                maxTemp = Math.Max(maxTemp, trackpoints[i].Temperature.Value);
                            }
                        }

                        // Running totals are stored on each point. The session's Time and Distance
                        // read them back from the last point.
                        trackpoint.TotalTime = totalTime;
                        trackpoint.TotalDistance = totalDistance;
                        calculatedTrackpointList.Add(trackpoint);
                    }

                    calculatedTrackpoints = calculatedTrackpointList.ToArray();
                }

                public bool UsingDistanceSensor {
                    get {
                        return usingDistanceSensor;
                    }
                }

                public DateTime Started {
                    get
                    {
                        return started;
                    }
                }

                public int Distance {
                    get
                    {
                        // Reads the last point's running distance, rounded to whole metres.
                        return (int)Math.Round(calculatedTrackpoints[calculatedTrackpoints.Length - 1].TotalDistance);
                    }
                }

                public int Ascent
                {
                    get
                    {
                        return (int)Math.Round(ascent);
                    }
                }

                public int Descent
                {
                    get
                    {
                        return (int)Math.Round(descent);
                    }
                }

                public TimeSpan Time
                {
                    get
                    {
                        return calculatedTrackpoints[calculatedTrackpoints.Length - 1].TotalTime;
                    }
                }

                public TimeSpan MovingTime
                {
                    get
                    {
                        return movingTime;
                    }
                }

                public TimeSpan AscentTime
                {
                    get
                    {
                        return ascentTime;
                    }
                }

                public TimeSpan DescentTime
                {
                    get
                    {
                        return descentTime;
                    }
                }

                public TimeSpan PedalTime
                {
                    get
                    {
                        return pedalTime;
                    }
                }

                public TimeSpan ZoneTime(int zone)
                {
                    return hrZoneTimes[zone];
                }

                public int MinHR
                {
                    get
                    {
                        return minHr;
                    }
                }

                public int MaxHR
                {
                    get
                    {
                        return maxHr;
                    }
                }

                public int AvgHR
                {
                    get
                    {
                        // Total beats divided by the minutes of counted time. Example: 9000 beats
                        // over 60 minutes gives 150 bpm.
                        return (int)Math.Round(heartBeats / Time.TotalMinutes);
                    }
                }

                public int AvgCadence
                {
                    get
                    {
                        // Averaged over pedalling time only, so coasting does not lower the
                        // figure.
                        return (int)Math.Round(pedalStrokes / pedalTime.TotalMinutes);
                    }
                }

                public int AvgRateAscent
                {
                    get
                    {
                        // Metres per hour. Example: 200 m of graded ascent over 20 minutes gives
                        // 200 × 60 / 20 = 600 m/hr.
                        return (int)Math.Round(ascentForAscentTime * 60 / AscentTime.TotalMinutes);
                    }
                }

                public int AvgRateDescent
                {
                    get
                    {
                        return (int)Math.Round(descentForDescentTime * 60 / DescentTime.TotalMinutes);
                    }
                }

                public double AvgSpeed
                {
                    get
                    {
                        // Metres divided by 1000 × hours gives km/h to two decimals. Example:
                        // 30000 m in 1.5 h gives 20.
                        return Math.Round(Distance / (1000d * Time.TotalHours), 2);
                    }
                }

                public double MaxSpeed
                {
                    get
                    {
                        // The highest smoothed speed, converted from m/s to km/h.
                        return Math.Round(maxSpeed * 3.6, 2);
                    }
                }

                public int MinTemp
                {
                    get
                    {
                        return minTemp;
                    }
                }

                public int MaxTemp
                {
                    get
                    {
                        return maxTemp;
                    }
                }

                public GenericTrackpoint[] GenericTrackpoints {
                    get {
                        return trackpoints;
                    }
                }

                public CalculatedTrackpoint[] CalculatedTrackpoints
                {
                    get
                    {
                        return calculatedTrackpoints;
                    }
                }

                public int[] HRZones
                {
                    get
                    {
                        return hrZones;
                    }
                }

                /// <summary>
                /// Builds the multi-line notes text. Sections are added only when there is data for
                /// them.
                /// </summary>
                public string ToLongDisplayString()
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.AppendLine("Session: " + Started.ToShortDateString() + " " + Started.ToShortTimeString());
                    stringBuilder.AppendLine("Time: " + Time.ToString());
                    // When stationary time is removed, Time already leaves out stops, so the
                    // wall-clock elapsed time is shown next to it. Otherwise Time is elapsed time,
                    // so moving time is shown.
                    if (removeStationaryTime) {
                        stringBuilder.AppendLine("Elapsed: " + (GenericTrackpoints[GenericTrackpoints.Length - 1].DateTime - GenericTrackpoints[0].DateTime).ToString());
                    }
                    else {
                        stringBuilder.AppendLine("Moving: " + MovingTime.ToString());
                    }            
                    stringBuilder.AppendLine(usingDistanceSensor ? "Distance Sensor" : "GPS Distance");
                    stringBuilder.AppendLine("Distance: " + (((double)Distance) / 1000d).ToString() + "km");
                    if (distanceSensorDistance != null) {
                        stringBuilder.AppendLine("Sensor Distance: " + (((double)distanceSensorDistance.Value) / 1000d).ToString() + "km");
                    }
                    stringBuilder.AppendLine("Avg Speed: " + AvgSpeed.ToString() + "km/h");
                    stringBuilder.AppendLine("Max Speed: " + MaxSpeed.ToString() + "km/h");
                    if (Ascent > 0) {
                        stringBuilder.AppendLine("Ascent: " + Ascent.ToString() + "m");
                        stringBuilder.AppendLine("Ascent Time: " + AscentTime.ToString());
                        stringBuilder.AppendLine("Avg Rate Ascent: " + AvgRateAscent.ToString() + "m/hr");
                    }
                    if (Descent > 0) {
                        stringBuilder.AppendLine("Descent: " + Descent.ToString() + "m");
                        stringBuilder.AppendLine("Descent Time: " + DescentTime.ToString());
                        stringBuilder.AppendLine("Avg Rate Descent: " + AvgRateDescent.ToString() + "m/hr");
                    }
                    if (AvgHR > 0) {
                        // NB Min and Max may not be correct if all HR data is reset
                        stringBuilder.AppendLine("Avg HR: " + AvgHR.ToString() + "bpm");
                        stringBuilder.AppendLine("Min HR: " + MinHR.ToString() + "bpm");
                        stringBuilder.AppendLine("Max HR: " + MaxHR.ToString() + "bpm");
                        stringBuilder.AppendLine("HR Std Dev: " + hrStdDev.StdDev.ToString());
                        for (int i = 0; i <= NumberHRZones; i++) {
                            stringBuilder.AppendLine("HR Z" + i.ToString() + ": " + ZoneTime(i));
                        }
                    }
                    if (PedalTime > TimeSpan.Zero)
                    {
                        stringBuilder.AppendLine("Pedal Time: " + PedalTime.ToString());
                        stringBuilder.AppendLine("Cadence: " + AvgCadence.ToString() + "rpm");
                        // The share of counted time spent pedalling. Example: 45 minutes out of 60
                        // gives 75%.
                        stringBuilder.AppendLine("Pedal Rate: " + (100 * PedalTime.TotalSeconds / Time.TotalSeconds).ToString() + "%");
                        stringBuilder.AppendLine("Pedal Std Dev: " + pedalStdDev.StdDev.ToString());
                    }
                    // The int.MaxValue start value means no temperature was counted, and then the
                    // section is left out.
                    if (MinTemp != int.MaxValue)
                    {
                        if (MaxTemp > LowestInterestingMaxTemp)
                        {
                            stringBuilder.AppendLine("Max Temp: " + MaxTemp.ToString() + "°C");
                        }
                        if (MinTemp < HighestInterestingMinTemp)
                        {
                            stringBuilder.AppendLine("Min Temp: " + MinTemp.ToString() + "°C");
                        }
                    }
                    return stringBuilder.ToString();
                }

                /// <summary>
                /// A one-line summary joined with semicolons, used in the lap selector labels.
                /// </summary>
                public string ToShortDisplayString()
                {
                    List<string> lines = new List<string>();
                    lines.Add("Time: " + Time.ToString());
                    lines.Add("Distance: " + (((double)Distance) / 1000d).ToString() + "km");
                    if (Ascent > 0)
                    {
                        lines.Add("Ascent: " + Ascent.ToString() + "m");
                    }
                    if (Descent > 0)
                    {
                        lines.Add("Descent: " + Descent.ToString() + "m");
                    }
                    if (AvgHR > 0)
                    {
                        lines.Add("AHR: " + AvgHR.ToString() + "bpm");
                        lines.Add("MHR: " + MaxHR.ToString() + "bpm");
                    }
                    if (PedalTime > TimeSpan.Zero)
                    {
                        lines.Add("Cadence: " + AvgCadence.ToString() + "rpm");
                    }
                    return string.Join("; ", lines.ToArray());
                }

                /// <summary>
                /// Level is the default for every calculated point. Only the grade check in the
                /// constructor sets Ascent or Descent.
                /// </summary>
                public enum Grade
                {
                    // NB - non-standard naming to appear nicer!
                    Descent,
                    Level,
                    Ascent
                }

                /// <summary>
                /// Per-point values filled in by the CalculatedSession constructor. Position,
                /// altitude, heart rate and cadence are passed straight through from the raw
                /// trackpoint.
                /// </summary>
                public class CalculatedTrackpoint
                {
                    private CalculatedSession session;
                    private GenericTrackpoint genericTrackpoint;
                    private TimeSpan time = TimeSpan.Zero;
                    private TimeSpan totalTime = TimeSpan.Zero;
                    private double distance = 0;
                    private double totalDistance = 0;
                    private double changeAltitude = 0;
                    private double speed = 0;
                    private int? hrZone = null;
                    private Grade grade = Grade.Level;
                    private Heading heading = Heading.None;

                    public CalculatedTrackpoint(CalculatedSession session, GenericTrackpoint genericTrackpoint)
                    {
                        this.session = session;
                        this.genericTrackpoint = genericTrackpoint;
                    }

                    public PointDouble LonLat
                    {
                        get
                        {
                            return genericTrackpoint.LonLat;
                        }
                    }

                    public TimeSpan Time
                    {
                        get
                        {
                            return time;
                        }
                        set
                        {
                            time = value;
                        }
                    }

                    public TimeSpan TotalTime
                    {
                        get
                        {
                            return totalTime;
                        }
                        set
                        {
                            totalTime = value;
                        }
                    }

                    public double Distance
                    {
                        get
                        {
                            return distance;
                        }
                        set
                        {
                            distance = value;
                        }
                    }

                    public double TotalDistance
                    {
                        get
                        {
                            return totalDistance;
                        }
                        set
                        {
                            totalDistance = value;
                        }
                    }

                    public double ChangeAltitude
                    {
                        get
                        {
                            return changeAltitude;
                        }
                        set
                        {
                            changeAltitude = value;
                        }
                    }

                    public double Speed
                    {
                        get
                        {
                            return speed;
                        }
                        set
                        {
                            speed = value;
                        }
                    }

                    public bool Moving
                    {
                        get
                        {
                            // Points whose speed could not be computed keep 0, so they count as
                            // stopped.
                            return Speed > MinSpeedForMoving;
                        }
                    }

                    public int? HRZone
                    {
                        get
                        {
                            return hrZone;
                        }
                        set
                        {
                            hrZone = value;
                        }
                    }

                    public double? Altitude
                    {
                        get
                        {
                            return genericTrackpoint.Altitude;
                        }
                    }

                    public int? HeartRate
                    {
                        get
                        {
                            return genericTrackpoint.HeartRate;
                        }
                    }

                    public int? Cadence
                    {
                        get
                        {
                            return genericTrackpoint.Cadence;
                        }
                    }

                    public Grade Grade
                    {
                        get
                        {
                            return grade;
                        }
                        set
                        {
                            grade = value;
                        }
                    }

                    public Heading Heading
                    {
                        get
                        {
                            return heading;
                        }
                        set
                        {
                            heading = value;
                        }
                    }
                }
            }

            /// <summary>
            /// The order here is the order of the dropdown, and Plain comes first, so it is what
            /// the track style selector falls back to when cleared.
            /// </summary>
            private enum TrackDisplayType {
                Plain,          // track
                HeartRate,      // HR Zone colour
                Pedalling,      // green if pedalling, red otherwise
                Stopped,        // green if moving, else red with time stopped
                Grade,          // red if ascending, green if descending, yellow otherwise
                Speed,          // 10 - 50 km/h as red, yellow, green
                Minutes         // count of minutes
            }
        }

        /// <summary>
        /// Pulls the text runs out of two .docx files into temporary text files, then starts an
        /// external comparison program with both paths.
        /// </summary>
        private class WordComparisonView : View<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView, INoViewHelpView, IReadFileView
        {
            public WordComparisonView(SiTiming application, View parentView)
                : base(application, parentView, false) {
            }

            protected override void DelayedBuild() {
                file1 = new TextBoxBrowseFile(this, true);
                file1.SetFileExtension(new string[] { ".docx" });
                file1.Label = "File 1";

                file2 = new TextBoxBrowseFile(this, true);
                file2.SetFileExtension(new string[] { ".docx" });
                file2.Label = "File 2";

                // trigger ReadFile() immediately
                Button action = new Button(this);
                action.SetAction(WinAction.ReadFile);
            }

            public override string GetName() {
                return "Word Comparison";
            }

            /// <summary>
            /// Both files are extracted before the program is launched. A failure in either
            /// extraction or in the launch is logged and nothing is started.
            /// </summary>
            public void ReadFile() {
                if (ValidateView()) {
                    try {
                        string tempfile1 = ExtractWordText(file1.Value);
                        string tempfile2 = ExtractWordText(file2.Value);
                        // Started by executable name only. Each temporary path is wrapped in
                        // quotes so that paths with spaces reach the program as single arguments.
                        System.Diagnostics.Process.Start("TortoiseMerge.exe", "\"" + tempfile1 + "\" \"" + tempfile2 + "\"");
                    } catch (Exception e) {
                        Application.LogException(e);
                    }
                }
            }

            /// <summary>
            /// Opens the .docx as a zip, loads its word/document.xml part, and writes the inner
            /// text of each w:t element on its own line. Formatting and paragraph boundaries are
            /// not kept, and a sentence split over several runs spans several lines.
            /// </summary>
            private string ExtractWordText(string filename) {
                // The text file is named after the source document inside the temp folder, with a
                // random part so that each extraction gets its own file.
                string tempfilename = Path.GetTempPath() + Path.GetFileNameWithoutExtension(filename) + "." + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".txt";
                using (Stream stream = System.IO.File.OpenRead(filename)) {
                    using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read)) {
                        ZipArchiveEntry entry = archive.GetEntry("word/document.xml");
                        using (Stream contentStream = entry.Open()) {
                            XmlDocument xmlDocument = XML.LoadDocument(contentStream);
                            using (StreamWriter streamWriter = System.IO.File.CreateText(tempfilename)) {
                                // GetElementsByTagName matches the qualified name, so only
                                // elements written with the w prefix are found.
                                foreach (XmlElement xmlElement in xmlDocument.GetElementsByTagName("w:t")) {
                                    streamWriter.WriteLine(xmlElement.InnerText);
                                }
                            }
                        }
                    }
                }

                return tempfilename;
            }

            private TextBoxBrowseFile file1;
            private TextBoxBrowseFile file2;
        }
    }
}
