using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO.Compression;

namespace GaldaVio.Common
{
	/// <summary>
	/// A lightweight file-based logging solution with several features including splitting files, maintenance, zipping old log files etc.
	/// </summary>
	public sealed class FileLogger
	{
		#region WindowsCompressorAPI

		[DllImport("kernel32.dll")]
		private static extern int DeviceIoControl(IntPtr hDevice, int dwIoControlCode,
			ref short lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize,
			ref int lpBytesReturned, IntPtr lpOverlapped);

		/// <summary>
		/// Compress a file on NTFS using native compression
		/// </summary>
		/// <param name="fileName">Absolute path of the file to compress</param>
		/// <returns>True on success, false otherwise</returns>
		private bool _ntfsCompressFile(string fileName)
		{
			// Returns true when compression is turned off so callers cannot tell it from success.
			if (!CompressLogFiles) return true;

			try
			{
				// is the file already compressed ?
				if ((File.GetAttributes(fileName) & FileAttributes.Compressed) == FileAttributes.Compressed)
					return true;
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to set file compression for the file " + this.CurrentFullPath, exc);
				return false;
			}

			// FSCTL_SET_COMPRESSION with format 1 (the default) asks NTFS to compress the file in
			// place. The file must be opened for read and write to allow that.
			const int FSCTL_SET_COMPRESSION = 0x9C040;
			int IgnoreReturnValue = 0;
			short CompressionFormatDefaultValue = 1;
			FileStream OFile = null;
			try
			{
				OFile = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to set file compression for the file " + this.CurrentFullPath, exc);
				return false;
			}
			int retVal = 0;
			if (OFile.SafeFileHandle != null)
			{
				retVal = DeviceIoControl(
					   OFile.SafeFileHandle.DangerousGetHandle(),
					   FSCTL_SET_COMPRESSION,
					   ref CompressionFormatDefaultValue, 2, IntPtr.Zero, 0, ref IgnoreReturnValue, IntPtr.Zero);
			}
			OFile.Close();

			// DeviceIoControl returns nonzero on success.
			return (retVal != 0);
		}

		#endregion

		#region GZipCompressor

		/// <summary>
		/// Compress a file using GZip method; creates a new file with .gz extension
		/// </summary>
		/// <param name="fileName">Name of the file to compress</param>
		/// <returns>Returns true on success, false otherwise</returns>
		private bool _gZipCompressFile(string fileName)
		{
			if (String.IsNullOrEmpty(fileName))
				return false;

			// is the file already compressed?
			if (System.IO.Path.GetExtension(fileName).ToLower() == ".gz")
				return true;

			FileStream SourceFile, DestinationFile;
			DateTime lastWrite = DateTime.MinValue;
			// Extension ".log" is replaced, not appended to, so "app.1.log" becomes "app.1.gz",
			// which later matches the ".gz" alternatives in the rotation patterns.
			String destFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileName), String.Format("{0}.gz", System.IO.Path.GetFileNameWithoutExtension(fileName)));
			try
			{
				lastWrite = System.IO.File.GetLastWriteTime(fileName);
				SourceFile = File.OpenRead(fileName);
				DestinationFile = File.Create(destFileName);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to zip the file " + fileName, exc);

				return false;
			}

			// The whole file is read into memory in one buffer, so memory use grows with the size
			// of the log file.
			byte[] buffer = new byte[SourceFile.Length];
			SourceFile.Read(buffer, 0, buffer.Length);

			try
			{
				using (GZipStream CompressionStream = new GZipStream(DestinationFile, CompressionMode.Compress))
					CompressionStream.Write(buffer, 0, buffer.Length);
			}
			catch (Exception ex)
			{
				OnWriteEntryFailed("Failed to zip the file " + fileName, ex);
				return false;
			}

			SourceFile.Close();
			DestinationFile.Close();

			try
			{
				// The source is only deleted after the compressed copy has been written and
				// closed.
				System.IO.File.SetAttributes(fileName, System.IO.File.GetAttributes(fileName) & ~FileAttributes.ReadOnly);
				System.IO.File.Delete(fileName);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to zip the file " + fileName, exc);
				return false;
			}

			try
			{
				// The original write time is copied over so retention and ordering by age still
				// treat the archive as the old file.
				System.IO.FileInfo fi = new System.IO.FileInfo(destFileName) { LastWriteTime = lastWrite };
				// Archives are marked read-only, as rotated files are.
				fi.Attributes = fi.Attributes | FileAttributes.ReadOnly;
			}
			catch (Exception exc)
			{
				return false;
			}

			return true;
		}

		#endregion

		#region Events

		public event FileLoggerEntryFailedEventHandler EntryFailed;
		public event FileLoggerEntryWrittenEventHandler EntryWritten;

		/// <summary>
		/// Raises an event when a log entry was successfully written
		/// </summary>
		/// <param name="e"></param>
		private void OnEntryWritten(FileLoggerEventArgs e)
		{
			if (!EnableRaisingEvents) return;

			if (null != EntryWritten)
				EntryWritten(this, new FileLoggerEntryWrittenEventArgs(e));
		}

		/// <summary>
		/// Raises an event when saving a log entry failed
		/// </summary>
		/// <param name="message"></param>
		/// <param name="thrownException"></param>
		private void OnWriteEntryFailed(String message, Exception thrownException)
		{
			// The system event log is written even when events are disabled.
			if (WriteLogFailuresToSystemEventLog)
				try { _logToSysLog(new FileLoggerEventArgs(message, thrownException)); } catch (Exception) { }

			if (!EnableRaisingEvents) return;

			if (null != EntryFailed)
				EntryFailed(this, new FileLoggerEntryFailedEventArgs(new FileLoggerEventArgs(message, thrownException)));
		}

		#endregion

		#region Declarations

		/// <summary>
		/// Indicates whether the log files should be compressed or not, using native NTFS compression
		/// </summary>
		public bool CompressLogFiles { get; set; }
		/// <summary>
		/// Indicates whether the old log files should be Zip compressed or not
		/// </summary>
		public bool ZipOldLogFiles { get; set; }
		/// <summary>
		/// Gets the options for logging information to the file.
		/// </summary>
		public OverflowAction OverflowAction { get; private set; }
		/// <summary>
		/// Gets or sets whether the EntryWritten and EntryFailed events are raised
		/// </summary>
		public bool EnableRaisingEvents { get; set; }
		/// <summary>
		/// True while earlier entries that failed to write are waiting to be flushed on the next
		/// WriteEntry.
		/// </summary>
		public bool HasPostPonedEntries { get { return _postponedEntries.Length > 0; } }
		/// <summary>
		/// Determines how to split log files
		/// </summary>
		public SplitMode SplitMode { get; set; }
		/// <summary>
		/// Gets or sets the number of days to retain log files; 0 keeps all files.
		/// </summary>
		public Int32 MinimumRetentionDays { get; set; }
		/// <summary>
		/// Gets or sets the maximum size (in kilobytes) of the log.
		/// </summary>
		public long MaximumKilobytes { get; set; }
		/// <summary>
		/// Gets or sets the minimum level of entries saved to the log.
		/// </summary>
		public LogLevel Level { get; set; }
		/// <summary>
		/// Gets or sets the directory path to save log files in
		/// </summary>
		public String Path { get; set; }
		/// <summary>
		/// Gets or sets the filename to save log entries in
		/// </summary>
		public String FileName { get; set; }
		/// <summary>
		/// Gets the full path of the log files (including FileName)
		/// </summary>
		public String FullPath { get { return System.IO.Path.Combine(Path, FileName); } }
		/// <summary>
		/// Gets or sets whether to save log failures to the system event log
		/// </summary>
		public bool WriteLogFailuresToSystemEventLog { get; set; }

		/// <summary>
		/// Stores the latest calculated file name
		/// </summary>
		public String CurrentFullPath { get; set; }
		StringBuilder _postponedEntries = new StringBuilder();

		#endregion

		#region Constructor

		public FileLogger()
		{
			OverflowAction = OverflowAction.DoNotOverwrite;
			EnableRaisingEvents = false;
			SplitMode = SplitMode.None;
			MinimumRetentionDays = 0;
			MaximumKilobytes = 0;
			Level = LogLevel.Severe;
			Path = String.Empty;
			FileName = String.Empty;
			WriteLogFailuresToSystemEventLog = false;
		}

		/// <summary>
		/// Initialize a new instance of FileLogger
		/// </summary>
		/// <param name="filePath">the absolute file path to save log files in</param>
		/// <param name="fileName">the filename for the log file</param>
		/// <param name="splitMode">mode to split the log files automatically</param>
		/// <param name="level">the log savel level</param>
		public FileLogger(String filePath, String fileName, SplitMode splitMode, LogLevel level)
			: this()
		{
			Path = filePath;
			FileName = fileName;
			SplitMode = splitMode;
			Level = level;
		}

		#endregion
		#region Methods
		
		/// <summary>
		/// Remove old log files.
		/// </summary>
		public void ForceRemoveOldFiles()
		{
			if (String.IsNullOrEmpty(this.Path) || !Directory.Exists(this.Path)) return;

			_createCurrentFilePath();
			_removeOldFiles();
		}

		/// <summary>
		/// Saves a log entry
		/// <para/>
		/// Returns silently on any exception
		/// </summary>
		/// <param name="text"></param>
		/// <param name="ex"></param>
		public void WriteEntry(String text, Exception ex)
		{
			WriteEntry(new FileLoggerEventArgs(text, ex));
		}
		/// <summary>
		/// Saves a log entry
		/// <para/>
		/// Returns silently on any exception
		/// </summary>
		/// <param name="text"></param>
		/// <param name="level"></param>
		public void WriteEntry(String text, LogLevel level)
		{
			WriteEntry(new FileLoggerEventArgs(text, level));
		}
		/// <summary>
		/// Saves a log entry
		/// <para/>
		/// Returns silently on any exception
		/// </summary>
		/// <param name="e">the FileLoggerEventArgs encapsulating the values to save</param>
		public void WriteEntry(FileLoggerEventArgs e)
		{
			// FullPath is never empty once Path and FileName are both empty, since Combine gives
			// an empty string only then; in that case logging falls back to a "log" folder next to
			// the assembly, named after it.
			if (String.IsNullOrEmpty(this.FullPath))
			{
				Path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "log");
				FileName = String.Format("{0}.log", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
			}

			string message = String.Empty;

			// Entries below the configured level are dropped before any disk work.
			if (Level > e.Level) return;

			if (!String.IsNullOrEmpty(e.Message))
				message += String.Format("{0} # {1} # {2}", e.TimeStampString, e.Level.ToString().ToUpper().PadLeft(8), e.Message);
			if (e.IsException)
				message += "\n" + String.Format("{0} # {1} # {2}", e.TimeStampString, e.Level.ToString().ToUpper().PadLeft(8), e.ThrownException);

			if (String.IsNullOrEmpty(message)) return;

			if (!_createLogPath())
				return;

			_createCurrentFilePath();
			_removeOldFiles();
			// Must run before the append so that a full file is renamed away first and the new
			// message starts a fresh file at the same path.
			_checkFileSize(message.Length); // requires CurrentFullPath to be set
			// Postponed entries are flushed before the new message so the file keeps chronological
			// order; the buffer is only cleared once the append succeeds.
			if (_postponedEntries.Length > 0)
			{
				try
				{
					File.AppendAllText(CurrentFullPath, String.Format("{0}{1}", _postponedEntries, Environment.NewLine));
					_postponedEntries = new StringBuilder();
				}
				catch (Exception exc)
				{
					OnWriteEntryFailed("Failed to save postponed entries to log file at System.IO.File.AppendAllText().", exc);
				}
			}
			try
			{
				File.AppendAllText(CurrentFullPath, String.Format("{0}{1}", message, Environment.NewLine));
			}
			catch (Exception exc)
			{
				// On failure the message is kept and retried with the next call, so an entry is
				// not lost while the file is locked.
				_postponedEntries.AppendLine(message);
				OnWriteEntryFailed("Failed to save entry to log file at System.IO.File.AppendAllText()", exc);
				return;
			}
			_ntfsCompressFile(CurrentFullPath);
			_zipOldFiles();

			OnEntryWritten(e);
		}

		private void _logToSysLog(FileLoggerEventArgs e)
		{
			EventLog myLog = new EventLog();
			myLog.Log = "Application";
			myLog.Source = String.Format("{0} v{1}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name,
						System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
			myLog.WriteEntry(e.Message);
			if (e.IsException)
				myLog.WriteEntry(e.ThrownException.ToString());
		}

		/// <summary>
		/// Checks the path for logging and creates it if required
		/// </summary>
		private bool _createLogPath()
		{
			if (Directory.Exists(this.Path))
				return true;

			try
			{
				Directory.CreateDirectory(this.Path);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to execute System.IO.Directory.CreateDirectory()", exc);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines and sets CurrentFullPath
		/// </summary>
		private void _createCurrentFilePath()
		{
			string fileName = this.FileName;

			switch (this.SplitMode)
			{
				case SplitMode.Date:
				case SplitMode.DateAndSize:
					// Only the file-name part of FileName is kept, so a date such as
					// "2024-01-05_app.log" is put in front of it. Size rotation then adds an index
					// inside that name.
					fileName = String.Format("{0:yyyy-MM-dd}_{1}", DateTime.Now, System.IO.Path.GetFileName(this.FileName));
					break;
			}

			this.CurrentFullPath = System.IO.Path.Combine(this.Path, fileName);
		}

		/// <summary>
		/// Remove log files older that the specified number of days
		/// </summary>
		private void _removeOldFiles()
		{
			// Zero means keep every file.
			if (MinimumRetentionDays == 0) return;

			string[] files;
			try
			{
				files = Directory.GetFiles(this.Path);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to remove old log files", exc);
				return;
			}
			if (files.Length == 0) return;

			// Age is measured from midnight today: with 7 days, anything last written before
			// midnight seven days ago is deleted.
			var threshold = DateTime.Today.Subtract(new TimeSpan(MinimumRetentionDays, 0, 0, 0));
			// Deliberately loose: any file that contains the base name and ends in the log
			// extension or ".gz" counts, which also covers date prefixes and numeric indexes.
			var regex = new Regex(String.Format("^.*{0}.*({1}|\\.gz)$",
					Regex.Escape(System.IO.Path.GetFileNameWithoutExtension(this.FileName)),
					Regex.Escape(System.IO.Path.GetExtension(CurrentFullPath))));
			System.IO.FileInfo fileInfo;

			foreach (String file in files)
				if (regex.IsMatch(System.IO.Path.GetFileName(file))) // file name is that of a log file
				{
					try
					{
						fileInfo = new FileInfo(file);

						if (fileInfo.LastWriteTime < threshold)
						{
							fileInfo.Attributes = fileInfo.Attributes & ~FileAttributes.ReadOnly;
							System.IO.File.Delete(file);
						}
					}
					catch (Exception exc)
					{
						OnWriteEntryFailed("Failed to remove old log file " + file, exc);
					}
				}
		}

		/// <summary>
		/// Checks the current file size and archives if required
		/// </summary>
		/// <param name="newMessageLength">the length of the text to append to the current log</param>
		private void _checkFileSize(int newMessageLength)
		{
			if (!File.Exists(this.CurrentFullPath)) return;

			System.IO.FileInfo fileInfo;
			try
			{
				fileInfo = new FileInfo(this.CurrentFullPath);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to query file information for the file " + this.CurrentFullPath, exc);
				return;
			}

			// Integer division by 1024 rounds down: with MaximumKilobytes 100, a 102,300 byte file
			// plus a 100 character message gives 99 and does not rotate, while 102,400 gives 100
			// and rotates. Zero disables the size limit.
			if ((MaximumKilobytes > 0) && ((fileInfo.Length + newMessageLength) / 1024 >= MaximumKilobytes))
				_createNewLogFileIndex();
		}

		/// <summary>
		/// Zip all old log files (everything except the latest 2)
		/// </summary>
		private void _zipOldFiles()
		{
			if (!ZipOldLogFiles) return;

			string[] files;
			try
			{
				files = Directory.GetFiles(this.Path);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to sort old log files", exc);
				return;
			}
			if (files.Length == 0) return;

			FileLoggerFileInfoList fileInfoList = new FileLoggerFileInfoList();

			DateTime lastWrite = DateTime.MinValue;
			String originalFile;
			// Built from FullPath rather than CurrentFullPath, so with date splitting the date
			// prefix keeps names from matching this pattern.
			var regex = new Regex(String.Format("^{0}\\..*({1})$",
				Regex.Escape(System.IO.Path.GetFileNameWithoutExtension(this.FullPath)),
				Regex.Escape(System.IO.Path.GetExtension(this.FullPath))));
			System.IO.FileInfo fileInfo;

			foreach (String file in files)
			{
				if (regex.IsMatch(System.IO.Path.GetFileName(file)))
				{
					originalFile = System.IO.Path.GetFileNameWithoutExtension(file);
					lastWrite = DateTime.MinValue;
					try
					{
						fileInfo = new FileInfo(file);
						lastWrite = fileInfo.LastWriteTime;
					}
					catch (Exception exc)
					{
						continue;
					}

					fileInfoList.Items.Add(new FileLoggerFileInfo()
					{
						Index = -1,
						OriginalFileName = originalFile,
						FullPath = file,
						LastChanged = lastWrite
					});
				}
			}

			fileInfoList.SortByLastChanged();

			if (fileInfoList.Items.Count <= 2) return;

			// The two most recently changed files are skipped, so the file just written and its
			// latest predecessor stay readable.
			for (int i = 2; i < fileInfoList.Items.Count; i++)
				_gZipCompressFile(fileInfoList.Items[i].FullPath);
		}

		/// <summary>
		/// Shift existing log files to a new index
		/// </summary>
		private void _createNewLogFileIndex()
		{
			string[] files;
			try
			{
				files = Directory.GetFiles(this.Path);
			}
			catch (Exception exc)
			{
				OnWriteEntryFailed("Failed to sort old log files", exc);
				return;
			}
			if (files.Length == 0) return;

			FileLoggerFileInfoList fileInfoList = new FileLoggerFileInfoList();

			DateTime lastWrite = DateTime.MinValue;
			int index = -1;
			string fileName;
			// Matches any file that starts with the current base name followed by a dot, either
			// plain or gzipped; files without a numeric suffix keep Index -1.
			var regex = new Regex(String.Format("^{0}\\..*({1}|\\.gz)$",
				Regex.Escape(System.IO.Path.GetFileNameWithoutExtension(CurrentFullPath)),
				Regex.Escape(System.IO.Path.GetExtension(CurrentFullPath))));
			// Captures the base name and numeric index, e.g. "2024-01-05_app.3.log" gives
			// "2024-01-05_app" and 3.
			var regexFileName = new Regex(String.Format("^({0})\\.([0-9]+)({1}|\\.gz)$",
				Regex.Escape(System.IO.Path.GetFileNameWithoutExtension(CurrentFullPath)),
				Regex.Escape(System.IO.Path.GetExtension(CurrentFullPath))));
			System.IO.FileInfo fileInfo;

			foreach (String file in files)
			{
				if (regex.IsMatch(System.IO.Path.GetFileName(file)))
				{
					index = -1;
					fileName = System.IO.Path.GetFileNameWithoutExtension(file);
					lastWrite = DateTime.MinValue;
					if (regexFileName.IsMatch(System.IO.Path.GetFileName(file)))
					{
						// extract index and filename minus index
						fileName = regexFileName.Match(System.IO.Path.GetFileName(file)).Result("$1");
						// On a parse failure TryParse leaves index at 0, so such a file is treated
						// like the current file.
						Int32.TryParse(regexFileName.Match(System.IO.Path.GetFileName(file)).Result("$2"), out index);
					}
					try
					{
						fileInfo = new FileInfo(file);
						lastWrite = fileInfo.LastWriteTime;
					}
					catch (Exception exc)
					{
						continue;
					}

					fileInfoList.Items.Add(new FileLoggerFileInfo()
					{
						Index = index,
						OriginalFileName = fileName,
						FullPath = file,
						LastChanged = lastWrite
					});
				}
			}

			lastWrite = DateTime.MinValue;
			try
			{
				fileInfo = new FileInfo(CurrentFullPath);
				lastWrite = fileInfo.LastWriteTime;
			}
			catch (Exception exc) { }
			// The current file joins the list as index 0 so it is shifted to ".1" with the rest;
			// its write time stays MinValue if it cannot be read.
			fileInfoList.Items.Add(new FileLoggerFileInfo()
			{
				Index = 0,
				OriginalFileName = System.IO.Path.GetFileNameWithoutExtension(CurrentFullPath),
				FullPath = CurrentFullPath,
				LastChanged = lastWrite
			});

			// Index order is required by the reverse loop below; entries with Index -1 are skipped
			// there and never renamed.
			fileInfoList.SortByIndex();

			string newFile = String.Empty;
			// Walks from the highest index down so each rename targets a name already vacated;
			// going upward, "app.1" would collide with the existing "app.2" and File.Move would
			// throw.
			for (int i = fileInfoList.Items.Count - 1; i >= 0; i--)
			{
				if (fileInfoList[i].Index != -1)
				{
					// Renames to OriginalFileName.(Index+1) with the same extension, so "app.log"
					// at index 0 becomes "app.1.log" and "app.1.log" becomes "app.2.log". Files
					// already gzipped keep their ".gz" extension.
					newFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileInfoList[i].FullPath), String.Format("{0}.{1}{2}", fileInfoList[i].OriginalFileName, fileInfoList[i].Index + 1, System.IO.Path.GetExtension(fileInfoList[i].FullPath)));
					try
					{
						File.Move(fileInfoList[i].FullPath, newFile);
						FileInfo fi = new System.IO.FileInfo(newFile);
						fi.Attributes = fi.Attributes | System.IO.FileAttributes.ReadOnly;
					}
					catch (Exception exc) { continue; }

					// Index 0 is the file just rotated and stays uncompressed; only files that
					// were already rotated at least once get gzipped.
					if (ZipOldLogFiles && fileInfoList[i].Index > 0)
						_gZipCompressFile(newFile);
				}
			}
		}

		#endregion
	}
}
