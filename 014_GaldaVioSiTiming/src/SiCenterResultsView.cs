/*
 * A navigation view that groups two enduro views and the three orienteering loaders under one
 * parent. It also shows a title message about the loaders. Each time it opens, the message is
 * rebuilt from AnyViewShowing. When at least one child view is shown, it appears in blue. When
 * none is shown, it appears in red and adds a note that the event setup is not compatible.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Drawing;
using System.Text;

namespace GaldaVio.SiTiming
{
    public class SiCenterResultsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>
    {
        private DataLabel message;

        /// <summary>
        /// Every child is created with this view as its parent, so each one appears in its
        /// navigation panel.
        /// </summary>
        public SiCenterResultsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            this.AddToNavigationPanel(new EnduroResultLoaderView(application, this));
            this.AddToNavigationPanel(new EnduroResultExportFileView(application, this));

            this.AddToNavigationPanel(new SiCenterOrienteeringLoaderViewResultsTime(application, this));
            this.AddToNavigationPanel(new SiCenterOrienteeringLoaderViewResultsPoints(application, this));
            this.AddToNavigationPanel(new SiCenterOrienteeringLoaderViewCourses(application, this));
        }

        protected override void DelayedBuild()
        {
            this.message = new DataLabel(this);
            this.message.SetFont(Label.FontType.Title);
        }

        public override String GetName()
        {
            return "Center Results";
        }

        protected override Boolean OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            StringBuilder sb = new StringBuilder();

            // The same AnyViewShowing test picks the opening words, the extra hint and the colour,
            // so all three always agree.
            if (this.AnyViewShowing)
                sb.Append("These options are");
            else
                sb.Append("NO option is availale");

            sb.Append(" for uploading results on to center.example or timing.example");

            if (!this.AnyViewShowing)
                sb.Append(" - event setup is not compatible - see help");

            this.message.Text = sb.ToString();
            this.message.ForeColour = this.AnyViewShowing ? Color.Blue : Color.Red;
        }
    }
}
