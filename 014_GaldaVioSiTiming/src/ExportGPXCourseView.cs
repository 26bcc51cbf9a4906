/*
 * Writes the current course variant's controls to a GPX file as one track. DelayedBuild adds a
 * file box limited to .gpx and a write button. The button calls WriteFile, which validates the
 * view and asks for confirmation. Only then does OutputWriteFile turn each course control's master
 * position and published code into a track point and serialise the result to the chosen path. The
 * view also declares the licence product it needs.
 */
using GaldaVio.Base;
using GaldaVio.GPS.GPX;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.IO;

namespace GaldaVio.SiTiming
{
    public class ExportGPXCourseView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, IWriteFileView, ILicenceRestrictedView
    {
        private TextBoxBrowseFile filename;

        public ExportGPXCourseView(SiTiming application, View parentView) : base(application, parentView, false) {}

        protected override void DelayedBuild()
        {
            this.filename = new TextBoxBrowseFile(this, false);
            this.filename.Label = "Filename";
            this.filename.SetFileExtension(".gpx");

            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

        public override string GetName() { return "Export GPX Waypoints"; }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return (LicenceDetails.Products.OMeTiming);
        }

        public void WriteFile()
        {
            if(!ValidateView()) return;

            // Nothing is written unless validation passes and the user answers the question,
            // because the export runs only inside the confirmation callback.
            this.Application.ShowQuestion("Export GPX file?", delegate { this.OutputWriteFile(); });
        }

        private void OutputWriteFile()
        {
            CourseVariant courseVariant = this.DataTableCacheGet.CourseVariant;

            // Create list of waypoints
            List<wptType> wptTypeList = new List<wptType>();
            // LonLat.X becomes longitude and LonLat.Y latitude. Both are converted from double to
            // decimal because the GPX types hold decimals.
            foreach (CourseControl courseControl in courseVariant.Controls) {
                wptType courseControlWpt = new wptType();
                courseControlWpt.lon = System.Convert.ToDecimal(courseControl.ControlMaster.LonLat.X);
                courseControlWpt.lat = System.Convert.ToDecimal(courseControl.ControlMaster.LonLat.Y);
                courseControlWpt.name = courseControl.ControlMaster.PublishedCode;
                wptTypeList.Add(courseControlWpt);
            }

            trksegType trkSeg = new trksegType();
            // The points keep the order of courseVariant.Controls, so the track follows the course
            // sequence. A course with no controls gives a segment with no points.
            trkSeg.trkpt = wptTypeList.ToArray();

            trkType trk = new trkType();
            // The track is named after the variant including its course, and the file's creator is
            // the application name.
            trk.name = courseVariant.VariantNameIncCourse;
            trk.trkseg = new trksegType[] { trkSeg };

            gpxType gpx = new gpxType();
            gpx.creator = this.Application.Name;
            gpx.trk = new trkType[] { trk };

            // StreamWriter creates or overwrites the file at the chosen path. The using block
            // closes it even if serialisation throws.
            using (TextWriter writer = new StreamWriter(this.filename.Value)) {
                XmlSerialisationHelper.Serialise(writer, gpx);
            }
        }

        private void OutputFinished() { this.Application.ShowMessage("File exported."); }
    }
}
