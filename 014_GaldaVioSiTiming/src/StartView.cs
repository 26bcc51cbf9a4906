/*
 * Start screen shown before any event database is open. It adds the navigation views and offers a
 * training set download when there are no database connections. It also offers to reopen the last
 * event from details stored as INI settings. Reopening sets a flag on the event list view and then
 * opens the stored connection; the base class opens that event list view as the database start
 * view.
 */
using System;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public class StartView : StartViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>
	{
		/// <summary>
		/// Set to the string form of true when the user picks the training set download;
		/// OpenChildViewAuto reads it back.
		/// </summary>
		private const string UseTrainingSetDownloadIniSetting = "UseTrainingSetDownload";
		
		#region Constructor

		public StartView(SiTiming application)
			: base(application)
		{
			// This view is not added to the navigation panel; it is reached through
			// DatabaseStartView.
			eventListView = new EventListView(application, this);
			// Kept in a field so the button handler and OpenChildViewAuto open the same instance.
			AddToNavigationPanel(trainingSetDownloadView = new TrainingSetDownloadView(application, this));
			AddToNavigationPanel(new GaldaVioUtilitiesView(application, this));
			AddToNavigationPanel(new LocalOptionsView(application, this));
			if (application.IsDevelopmentVersion)
			{
				AddToNavigationPanel(new TestBenchView(application, this));
			}
		}
		
		#endregion

		#region Controls
		
		private TrainingSetDownloadView trainingSetDownloadView;
		private EventListView eventListView;
		private Button useTrainingSet;

		private Button openLastEvent;
		private DataLabel[] openLastEventLabels;

		#endregion

		#region Overriden members

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			useTrainingSet = new Button(ButtonRow);
			useTrainingSet.Text = "Training Set Download";
			useTrainingSet.SetImage("Download-icon.png");
			useTrainingSet.ClickDelegate = UseTrainingSet;

			openLastEvent = new Button(this);
			openLastEvent.Text = "Open Last Event";
			openLastEvent.SetImage("eventGo.png");
			openLastEvent.ClickDelegate = OpenLastEvent;

			// Index 0 holds the last event's label and index 1 its server and database. Both stay
			// hidden until OpenViewShowData decides to show them.
			openLastEventLabels = new DataLabel[2];
			for (int i = 0; i < openLastEventLabels.Length; i ++)
				openLastEventLabels[i] = new DataLabel(this);

			new CustomControl<SplashImageControl>(this, new SplashImageControl(), false);
		}

		protected override View DatabaseStartView
		{
			get { return eventListView; }
		}

		#endregion

		private void UseTrainingSet()
		{
			Application.WriteIniSetting(UseTrainingSetDownloadIniSetting, true.ToString());
			Application.OpenView(trainingSetDownloadView);
		}

		private void OpenLastEvent()
		{
			eventListView.OpenLastEvent = true;
			OpenDatabase(new ConnectionString
				(Application.GetIniSetting(SiTiming.LastEventIniFileName.LastEventDatabaseConnectionString.ToString())));
		}

		protected override void PreConnect()
		{
			base.PreConnect();

			eventListView.OpenLastEvent = false;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			// The training button is shown only while there are no database connections.
			useTrainingSet.Visible = ConnectionCount == 0;

			// For the last event setting only show the control if the date is within 5 days, otherwise is confusing.
			openLastEvent.Visible = false;
			foreach (DataLabel lbl in openLastEventLabels)
				lbl.Visible = false;

			Date lastUsed = new Date();
			// For example, a date last used 4 days ago gives 4 < 5 and shows the button, while 5
			// days ago hides it. A date that can't be parsed also hides it.
			if (!String.IsNullOrEmpty(SiTiming.LastEventIniFileName.LastEventLabel.ToString())
				&& Date.TryParse(Application.GetIniSetting(SiTiming.LastEventIniFileName.LastEventLastUsedDate.ToString()),
					out lastUsed)
				&& Date.Today - lastUsed < 5)
			{
				openLastEvent.Visible = true;
				openLastEventLabels[0].Text = Application.GetIniSetting(SiTiming.LastEventIniFileName.LastEventLabel.ToString());
				openLastEventLabels[0].Visible = true;

				if (ConnectionCount > 1)
				{
					// Only show the server and database if there is more than one database.

					try
					{
						ConnectionString cb = new ConnectionString
							(Application.GetIniSetting(SiTiming.LastEventIniFileName.LastEventDatabaseConnectionString.ToString()));

						string server = cb.GetValue("server");
						// Everything from the first comma on is dropped, so "host,port" becomes
						// "host" before the location check.
						if (server.Contains(","))
							server = server.Substring(0, server.IndexOf(","));

						Color colour;

						// Lower-casing makes the localhost match case-insensitive; any other
						// server is labelled as a network computer.
						if (server.ToLower().Contains("localhost"))
						{
							server += " (THIS COMPUTER)";
							colour = Color.Green;
						}
						else
						{
							server += " (NETWORK COMPUTER)";
							colour = Color.Blue;
						}

						server += " - database " + cb.GetValue("database");

						openLastEventLabels[1].SetText(server,colour);
						openLastEventLabels[1].Visible = true;
					}
					catch (Exception ex)
					{
						// A bad stored connection string is only logged. The second label stays
						// hidden while the rest of the screen still shows.
						Application.LogExceptionNonVocal(ex);
					}
				}
			}
		}
		
		protected override View OpenChildViewAuto()
		{
			if (ConnectionCount == 0)
			{
				// true.ToString() gives "True", which matches what UseTrainingSet wrote.
				if (Application.GetIniSetting(UseTrainingSetDownloadIniSetting) == true.ToString())
				{
					return trainingSetDownloadView;
				}
			}
			
			return base.OpenChildViewAuto();
		}

		/* Class for the horizontal layout because cannot easily swap our own PictureBox type widget in.*/

		private class SplashImageControl : System.Windows.Forms.UserControl
		{
			/// <summary>
			/// Zoom keeps the image's aspect ratio, and the four anchors stretch the picture box
			/// with the control. The control's height starts at the image's own pixel height.
			/// </summary>
			public SplashImageControl()
			{
				System.Windows.Forms.PictureBox pb = new System.Windows.Forms.PictureBox();
				pb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
				pb.Anchor = System.Windows.Forms.AnchorStyles.Top
					| System.Windows.Forms.AnchorStyles.Bottom
					| System.Windows.Forms.AnchorStyles.Left
					| System.Windows.Forms.AnchorStyles.Right;
				pb.Image = System.Drawing.Image.FromStream(Base.Application.GetResourceStream("SiTimingResultsSoftware.png"));
				Controls.Add(pb);

				Height = pb.Image.Height;
			}
		}
	}
}
