/*
 * Base screen for backing up a set of data tables, either once or repeatedly on a timer, to a
 * local file or to an online upload service. Two drop-downs pick the destination and the mode, and
 * Configure shows and requires only the fields that combination needs. One-off backups go through
 * the write button and WriteFile. Timer backups are driven by an AutoRefreshController in minutes
 * whose refresh delegate runs DoBackup. DoBackup works in a background process and, in timer mode,
 * tells the controller when it has finished so the next run is scheduled. Subclasses supply the
 * tables and name and may enable online upload.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.GPS;
using System.Collections.Specialized;

namespace GaldaVio.WinBase
{
	public abstract class BackupViewBase<T1, T2, T3> : View<T1, T2, T3>, IWriteFileView
		where T1 : WinDataApplication<T2>
		where T2 : Database
		where T3 : View.DataTableCacheGetBase
	{
		/// <summary>
		/// For the selected value, loadOnline false means local and true means online; isTimer
		/// false means one-off and true means timer.
		/// </summary>
		private DropDownList<bool> loadOnline, isTimer;
		private TextBoxBrowseFile filename;
		private TextBoxBrowseDirectory directory;
		private TextBoxText serviceURL;
		private Button writeButton;
		private AutoRefreshController writeController;
		private LogWindow log;

		protected abstract string BackupItemName { get; }
		protected abstract DataTable[] BackupItems { get; }

		public BackupViewBase(T1 application, View parentView)
			: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			loadOnline = new DropDownList<bool>(this);
			loadOnline.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			loadOnline.Label = "Backup Destination";
			loadOnline.ChangeDelegate = ChangeLoadOnline;
			isTimer = new DropDownList<bool>(this);
			isTimer.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			isTimer.Label = "Backup Type";
			isTimer.ChangeDelegate = ChangeIsTimer;
			isTimer.Data = new DropDownList<bool>.DropDownListData[] 
				{
					new DropDownList<bool>.DropDownListData("Write a one-off backup", false),
					new DropDownList<bool>.DropDownListData("Write files regularly on a timer or an ad-hoc basis", true),
				};

			filename = new TextBoxBrowseFile(this, false);
			filename.Label = "Filename";
			filename.SetFileExtension(new string[] { ".zip", ".xml" });

			directory = new TextBoxBrowseDirectory(this);
			directory.Label = "Directory";

			serviceURL = new TextBoxText(this);
			serviceURL.Label = "Backup Upload Service URL";

			// Subclass hook, called after the destination fields are created and before the write
			// button and controller.
			CreateExtraControls();

			writeButton = new Button(this);
			writeButton.SetAction(WinAction.WriteFile);

			// Minutes mode with default 15 and range 1–60, so timer backups run every 1 to 60
			// minutes.
			writeController = new AutoRefreshController(this, true);
			writeController.RefreshName = "Write Now";
			writeController.RefreshImage = "Write.gif";
			writeController.SetRange(15, 1, 60);
			writeController.Refresh = DoBackupTimer;
			writeController.StartStop = StartStopTimer;

			log = new LogWindow(this, true);
		}

		public override string GetName()
		{
			return "Backup " + BackupItemName;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			DropDownList<bool>.DropDownListData loadLocally = new DropDownList<bool>.DropDownListData("Local", false);
			// Without online support the only option is Local and the drop-down is hidden, so
			// IsLoadOnline reads false.
			if (!LoadOnlineAllowed)
			{
				loadOnline.Data = new DropDownList<bool>.DropDownListData[] { loadLocally };
				loadOnline.Visible = false;
			}
			else
			{
				loadOnline.Data = new DropDownList<bool>.DropDownListData[] 
					{
						loadLocally,
						new DropDownList<bool>.DropDownListData("Online", true),
					};
				loadOnline.Visible = true;
			}
			serviceURL.Value = DefaultServiceURL;
			Configure();
		}

		private void ChangeLoadOnline()
		{
			Configure();
		}
		
		private void ChangeIsTimer()
		{
			Configure();
		}

		protected bool IsLoadOnline
		{
			get
			{
				return loadOnline.Value;
			}
		}
		protected bool IsTimer
		{
			get
			{
				return isTimer.Value;
			}
		}

		#region Overrides

		protected internal override string CloseViewQuestion
		{
			get
			{
				if (writeController.Running)
				{
					return "Leaving this screen will stop the backup on timer.\r\n\r\nAre you sure?";
				}
				return base.CloseViewQuestion;
			}
		}

		#endregion

		#region IWriteFileView

		public void WriteFile()
		{
			if (ValidateView())
			{
				DoBackup();
			}
		}

		#endregion

		private void StartStopTimer(bool running)
		{
			// While the timer runs the settings are disabled, so the destination cannot be changed
			// mid-cycle.
			RedrawSmoothly(
				delegate
				{
					EnableControls(running);
				});
		}
		protected virtual void EnableControls(bool running)
		{
			loadOnline.Enabled = !running;
			isTimer.Enabled = !running;
			filename.Enabled = !running;
			directory.Enabled = !running;
			serviceURL.Enabled = !running;
			writeButton.Enabled = !running;
		}

		private bool DoBackupTimer(bool fromTimer)
		{
			DoBackup();
			// Returning true keeps the controller refreshing until DoBackup's completion or error
			// callback calls EndAsyncronousRefresh.
			return true;
		}
		private void DoBackup()
		{
			// These locals are set by the background work and read by the completion callback;
			// backupFilename and result stay null when no file is written or no upload is made.
			ReplicationRecord[] records = null;
			string backupFilename = null;
			WebServiceResult result = null;
			Application.BackgroundProcess("Backing up", 
				delegate
				{
					records = ReplicationHelper.DoBackup(BackupItems);
					// An empty set writes no file and makes no call, and the completion callback
					// reports nothing to back up.
					if (records.Length > 0)
					{
						if (!loadOnline.Value)
						{
							if (!isTimer.Value)
							{
								backupFilename = filename.Value;
							}
							else
							{
								// Timer files are named from the first record's ID and the current
								// local time, so ID 42 gives 42_yyyyMMddHHmmss.zip in the chosen
								// directory and each run writes a new file.
								backupFilename = directory.Value + Path.DirectorySeparatorChar + records[0].ID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
							}
							// No file is written when the path is empty.
							if (!string.IsNullOrEmpty(backupFilename))
							{
								XmlSerialisationHelper.WriteTextFileWhichMightBeZipped(backupFilename, ".xml", delegate(TextWriter textWriter)
								{
									ReplicationHelper.SerialiseRecords(textWriter, Application.Version.ToString(), records);
								});
							}
						}
						else
						{
							NameValueCollection parameters = GetWebServiceParameters();
							ReplicationCollection collection = new ReplicationCollection();
							collection.ApplicationVersion = Application.Version.ToString();
							collection.ReplicationRecord = records;
							// The collection is serialised as XML straight into the request
							// stream, and the delegate returns its content type.
							result = WebServiceResult.CallGaldaVioWebService(serviceURL.Value, 20, parameters, null, delegate(Stream requestStream)
							{
								using (TextWriter textWriter = new StreamWriter(requestStream))
								{
									XmlSerialisationHelper.Serialise(textWriter, collection);
								}
								return "text/xml";

							}, null);
						}
					}
				},
				delegate
				{
					string results;
					if (records.Length == 0)
					{
						results = "Nothing to backup.";
					}
					else
					{
						results = "Backup complete.";
						if (!string.IsNullOrEmpty(backupFilename))
						{
							results += " " + backupFilename;
						}
						// result is set only in online mode; a failure replaces the completion
						// message with the service's messages, and success calls the
						// SuccessfulLoadOnline hook.
						if (result != null)
						{
							if (!result.Success)
							{
								results = "The following errors occurred:\r\n\r\n" + string.Join("\r\n", result.Messages);
							}
							else
							{
								SuccessfulLoadOnline();
							}
						}
					}
					log.LogMessage(results);
					// Both this and the error callback end the controller's refresh in timer mode,
					// so the next timed backup is scheduled even after a failure.
					if (isTimer.Value)
					{
						writeController.EndAsyncronousRefresh();
					}
				}, 
				delegate(Exception ex)
				{
					Application.LogExceptionNonVocal(ex);
					log.LogMessage(Application.ExceptionMessage(ex));
					if (isTimer.Value)
					{
						writeController.EndAsyncronousRefresh();
					}
				});
		}

		protected virtual void Configure()
		{
			// Local one-off shows Filename, local timer shows Directory, online shows the URL; the
			// write button serves one-off mode and the controller serves timer mode. Required
			// follows Visible, so hidden fields are never required.
			filename.Visible = !loadOnline.Value && !isTimer.Value;
			directory.Visible = !loadOnline.Value && isTimer.Value;
			serviceURL.Visible = loadOnline.Value;
			writeButton.Visible = !isTimer.Value;
			writeController.Visible = isTimer.Value;
			filename.Required = filename.Visible;
			directory.Required = directory.Visible;
			serviceURL.Required = serviceURL.Visible;
		}

		/// <summary>
		/// Online upload is off by default; subclasses override this, DefaultServiceURL and
		/// GetWebServiceParameters to enable it and supply the URL and request parameters.
		/// </summary>
		protected virtual bool LoadOnlineAllowed
		{
			get
			{
				return false;
			}
		}

		protected virtual void CreateExtraControls()
		{
		}

		protected virtual string DefaultServiceURL
		{
			get
			{
				return string.Empty;
			}
		}

		protected virtual NameValueCollection GetWebServiceParameters()
		{
			return new NameValueCollection();
		}

		protected virtual void SuccessfulLoadOnline()
		{
		}
	}
}
