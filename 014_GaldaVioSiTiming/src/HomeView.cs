/*
 * The application's home view adds navigation entries for local options, training-set download and
 * utilities, and shows a splash image. When there is no database connection, a "Training Set"
 * button appears. Clicking it stores an ini flag and opens the download view. On later openings
 * without a connection, that flag reopens the download view automatically.
 */
using System.Windows.Forms;
using System.Drawing;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.SiReaderSerial;

namespace GaldaVio.SiTiming
{
	public class HomeView : HomeViewBase<SiTiming, SiTimingDatabase>, IViewRestrictionView
	{
		private const string UseTrainingSetDownloadIniSetting = "UseTrainingSetDownload";

		private TrainingSetDownloadView trainingSetDownloadView;

		public HomeView(SiTiming application)
			: base(application)
		{
			AddToNavigationPanel(new SiTimingLocalOptionsView(application, this));
			// The reference is kept so the button handler and OpenView can open this same view
			// instance.
			AddToNavigationPanel(trainingSetDownloadView = new TrainingSetDownloadView(application, this));
			AddToNavigationPanel(new GaldaVioUtilitiesView(application, this));
		}

		private class SplashImageControl : UserControl
		{
			public SplashImageControl()
			{
				PictureBox pBox = new PictureBox();
				pBox.SizeMode = PictureBoxSizeMode.Zoom;
				pBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				pBox.Image = Image.FromStream(GaldaVio.Base.Application.GetResourceStream("SiTimingResultsSoftware.png"));
				Controls.Add(pBox);

				// The control is sized to the image's natural height; the anchored, zoomed picture
				// box then scales within it.
				this.Height = pBox.Image.Height;
			}

		}

		private GaldaVio.WinBase.Button useTrainingSet;

		protected override void DelayedBuild()
		{
			base.DelayedBuild();
			useTrainingSet = new GaldaVio.WinBase.Button(this);
			useTrainingSet.Label = "Training Set";
			useTrainingSet.SetImage("Download-icon.png");
			useTrainingSet.ClickDelegate = UseTrainingSet;
			new CustomControl<SplashImageControl>(this, new SplashImageControl(), false);
		}

		private void UseTrainingSet()
		{
			// Persisting the flag makes OpenView jump straight to the download view on later
			// starts while there is no connection.
			Application.WriteIniSetting(UseTrainingSetDownloadIniSetting, true.ToString());
			Application.OpenView(trainingSetDownloadView);
		}

		public bool ViewRestrictionAllowed(ViewRestriction viewRestrictionSet)
		{
			// Every restriction is allowed, so the home view is never hidden by view restrictions.
			return true;
		}
		
		protected override void OpenView(bool closingChildView)
		{
			base.OpenView(closingChildView);
			useTrainingSet.Visible = !GotConnection;
			// Skipped when returning from a child view, so backing out of the download view
			// doesn't reopen it at once.
			if (!GotConnection && !closingChildView)
			{
				if (Application.GetIniSetting(UseTrainingSetDownloadIniSetting) == true.ToString())
					Application.OpenView(trainingSetDownloadView);
			}
		}
	}
}
