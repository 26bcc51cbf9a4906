/*
 * Checks one or more server addresses for an XML description of a product release, compares it
 * with the local product, and can then download the setup file and show the outcome in a dialog.
 * CheckForUpdateAsync and DownloadSetupAsync each run on a reused BackgroundWorker and report back
 * through events, while CheckForUpdate runs the same check on the caller's thread. A check fetches
 * each URI with _downloadStringResource, parses it with _parseUpdateInformation into a
 * ProductUpdate, keeps the highest remote version in RemoteProduct and judges it in
 * _checkForUpdateEx. The download reads RemoteProduct.DirectDownload.Url, so a check has to run
 * first. IsRunning and _globalCancel are shared by both workers, so only one asynchronous
 * operation runs at a time and Cancel applies to whichever one is active.
 */
using System;
using System.Net;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace GaldaVio.UpdateCheck{
   [Serializable]
   public class UpdateCheck{
      // this event is raised when the update check has finished
      public event UpdateCheckCompletedEventHandler UpdateCheckCompleted;
      // defines an eventhandler to notify the user in case of unexpected error
      public event ErrorOccuredEventHandler ErrorOccured;
      // defines eventhandlers to notify the user on download progress changes
      public event ProgressChangedEventHandler DownloadProgressChanged;
      /// <summary>
      /// Raised once the downloaded length matches ContentLength, or at end of stream when the
      /// length is unknown; SetupReadyToInstall is set just before.
      /// </summary>
      public event ProgressChangedEventHandler DownloadProgressCompleted;
      /// <summary>
      /// Raised for cancellation, HTTP 404, request, file or read errors, and when the stream ends
      /// short of the expected length; the handler receives the exception.
      /// </summary>
      public event ErrorOccuredEventHandler DownloadProgressFailed;

      /// <summary>
      /// Called from the download worker's background thread, so handlers that touch controls need
      /// to marshal to the UI thread. Percent is capped at 100 because it is computed from bytes
      /// read against ContentLength.
      /// </summary>
      private void OnDownloadProgressChanged(int percent, long currentPosition, long fileSize, double bytesPerSecond){
         if (percent > 100)  percent = 100;
         if (DownloadProgressChanged != null)
            DownloadProgressChanged(this, new ProgressChangedEventArgs(percent, new DownloadProgressEventArgs(currentPosition, fileSize, bytesPerSecond)));
      }

      private void OnDownloadProgressCompleted(int percent, long currentPosition, long fileSize, double bytesPerSecond){
         if (percent > 100)  percent = 100;
         if (DownloadProgressCompleted != null)
            DownloadProgressCompleted(this, new ProgressChangedEventArgs(percent, new DownloadProgressEventArgs(currentPosition, fileSize, bytesPerSecond)));
      }

      private void OnDownloadProgressFailed(Exception ex){
         if (DownloadProgressFailed != null)
            DownloadProgressFailed(this, ex);
      }

      /// <summary>
      /// Called on the check worker thread after IsRunning is cleared, so a handler may start
      /// another check or DownloadSetupAsync.
      /// </summary>
      private void OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs e){
         if (UpdateCheckCompleted != null)
            UpdateCheckCompleted(this, e);
      }

      /// <summary>
      /// Stores the exception before notifying, so LastException is set even without subscribers;
      /// only XML parsing errors come through here, while network and file errors set LastException
      /// directly.
      /// </summary>
      private void OnErrorOccured(Exception e){
         LastException = e;
         if (ErrorOccured != null)
            ErrorOccured(this, e);
      }

      /// <summary>
      /// RemoteProduct starts as a new ProductUpdate, not null; _checkForUpdateEx replaces it when
      /// its Version is null or lower than a parsed one. Port 80 is the default for manual proxy
      /// mode.
      /// </summary>
      public UpdateCheck(){
         ProxyServerName = string.Empty;
         ProxyPortNumber = 80U;
         LocalProduct = null;
         RemoteProduct = new ProductUpdate();
      }

      /// <summary>
      /// The list is kept by reference, and its entries are tried in list order.
      /// </summary>
      public UpdateCheck(Product localProduct, List<string> updateUriList)
         : this(){
         LocalProduct = localProduct;
         UpdateUriList = updateUriList;
      }

      #region properties
      /// <summary>
      /// Both this flag and a non-empty UpdateInfoFileName are needed before the raw XML of each
      /// check is written to disk.
      /// </summary>
      public bool SaveUpdateInfoToFile{ get; set; }

      public bool AutoDownloadRecentChangelog{ get; set; }

      public string UpdateInfoFileName{ get; set; }

      /// <summary>
      /// When this is empty, the setup download is still read and reported but not stored.
      /// </summary>
      public string SetupDownloadFileName{ get; set; }

      /// <summary>
      /// Becomes true only after a complete download; each check and each new download resets it.
      /// </summary>
      public bool SetupReadyToInstall{ get; set; }

      public Product LocalProduct{ get; set; }

      /// <summary>
      /// Holds the highest version parsed across URIs and checks, and supplies the URL for
      /// DownloadSetupAsync.
      /// </summary>
      public ProductUpdate RemoteProduct{ get; private set; }

      public List<string> UpdateUriList{ get; set; }

      /// <summary>
      /// Chooses how the default proxy is set before each request; Manual uses the proxy name, port
      /// and credentials below.
      /// </summary>
      public UpdateCheckConnectionType ConnectionType{ get; set; }

      public DateTime LastCheckDate{ get; set; }

      /// <summary>
      /// A remote version matched by any entry here is reported as NoNewVersionFound.
      /// </summary>
      public List<ValidVersion> VersionsToIgnore{ get; set; }

      public bool NewVersionFound{ get; private set; }

      public string ProxyServerName{ get; set; }

      public NetworkCredential ProxyCredentials{ get; set; }

      public uint ProxyPortNumber{ get; set; }

      /// <summary>
      /// Not every path sets it: a 404 or a too-short response leaves the previous value in place.
      /// </summary>
      public UpdateCheckResult LastCheckResult{ get; private set; }

      public Exception LastException{ get; private set; }

      /// <summary>
      /// Shared guard for both asynchronous operations; it is cleared before their final events
      /// fire.
      /// </summary>
      public bool IsRunning{ get; private set; }

      #endregion

      /// <summary>
      /// Set by Cancel, read by the download loop before each chunk and by the check worker after
      /// all URIs; both workers reset it when they start.
      /// </summary>
      private bool _globalCancel;
      private readonly NetworkCredential _proxyCredentials;
      /// <summary>
      /// Created on first use and reused for later runs.
      /// </summary>
      private BackgroundWorker _updateChecker;
      private BackgroundWorker _downloader;

      /// <summary>
      /// Writes the raw update XML to UpdateInfoFileName, deleting any existing file first;
      /// failures only set LastException and never stop the check.
      /// </summary>
      private void _saveUpdateInfoFile(string buffer){
         if (!SaveUpdateInfoToFile)
            return;
         if (string.IsNullOrEmpty(UpdateInfoFileName))
            return;

         if (File.Exists(UpdateInfoFileName)){
            try{
               File.Delete(UpdateInfoFileName);
            }
            catch (Exception ex){
               LastException = ex;
               return;
            }
         }
         try{
            File.WriteAllText(UpdateInfoFileName, buffer);
         }
         catch (Exception ex){
            LastException = ex;
         }
      }

      private bool _hasInternetConnection(){
         return NetworkInterface.GetIsNetworkAvailable();
      }

      /// <summary>
      /// Downloads uri as UTF-8 text into resource and returns true on success; on failure it sets
      /// LastCheckResult (except after a 404) and returns false with resource empty.
      /// </summary>
      private bool _downloadStringResource(string uri, out string resource){
         var sb = new StringBuilder();
         WebResponse response;
         Stream responseStream;
         StreamReader reader;
         char[] buffer;
         int charsRead;
         NetworkCredential newCredential = null;
         bool enterCredentials = false;

         // Assigned up front so every early return leaves an empty string, not null.
         resource = string.Empty;

         // check for internet connection
         if (!_hasInternetConnection()){
            LastCheckResult = UpdateCheckResult.ErrorNoConnection;
            return false;
         }

         // Runs once normally; it repeats only when a Manual-mode request gets HTTP 407, so the
         // next pass can ask for credentials and retry with them.
         while (true){
            // set connection type
            try{
               // WebRequest.DefaultWebProxy is process-wide, so this choice also applies to any
               // other WebRequest made in the process.
               switch (ConnectionType){
                  case UpdateCheckConnectionType.Direct:
                     WebRequest.DefaultWebProxy = null;
                     break;
                  case UpdateCheckConnectionType.Automatic:
                     WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                     break;
                  case UpdateCheckConnectionType.Manual:
                     // Credentials entered here are kept in newCredential and used on every later
                     // pass of this call instead of ProxyCredentials; they are not stored back
                     // into ProxyCredentials.
                     if (enterCredentials){
                        var dlg = new FormAuthProxy(ProxyCredentials);
                        if (dlg.ShowDialog() == DialogResult.Cancel){
                           LastCheckResult = UpdateCheckResult.ErrorUserBreak;
                           return false;
                        }
                        newCredential = dlg.Credentials;
                        enterCredentials = false;
                     }
                     // BypassProxyOnLocal sends requests for local addresses directly, skipping
                     // the proxy.
                     var webProxy = new WebProxy(ProxyServerName, (int) ProxyPortNumber){BypassProxyOnLocal = true};
                     WebRequest.DefaultWebProxy = webProxy;
                     if (newCredential != null)
                        webProxy.Credentials = newCredential;
                     else
                        webProxy.Credentials = ProxyCredentials;
                     break;
               }
            }
            catch (Exception ex){
               LastException = ex;
               LastCheckResult = UpdateCheckResult.ErrorUnknownError;
               return false;
            }

            // clear buffer
            sb = new StringBuilder();

            try{
               // get response
               response = WebRequest.Create(uri).GetResponse();
               responseStream = response.GetResponseStream();
               reader = new StreamReader(responseStream, Encoding.UTF8);
               // Reads 512-character chunks until Read returns 0 at end of stream.
               buffer = new char[512];

               // read chunks
               while (true){
                  charsRead = reader.Read(buffer, 0, buffer.Length);
                  if (charsRead <= 0)
                     break;
                  sb.Append(new string(buffer, 0, charsRead));
               }
               response.Close();
            }
            catch (WebException ex){
               // The error response carries the HTTP status that chooses between retry, plain
               // failure and ErrorServerFailure.
               var errorResponse = (HttpWebResponse) ex.Response;
               var exceptionmessage = string.Empty;

               if (errorResponse != null){
                  exceptionmessage = errorResponse.ToString();
                  var statusCode = errorResponse.StatusCode;
                  errorResponse.Close();

                  switch (statusCode){
                     // Returns false without touching LastCheckResult, so the caller sees the
                     // value left from earlier.
                     case HttpStatusCode.NotFound:
                        return false;
                     case HttpStatusCode.ProxyAuthenticationRequired:
                        // Outside Manual mode a 407 falls through to ErrorServerFailure, since
                        // there are no proxy credentials to ask for.
                        if (ConnectionType != UpdateCheckConnectionType.Manual)
                           break;
                        enterCredentials = true;
                        // continue loop and get credentials
                        continue;
                     default:
                        break;
                  }
               }
               else
                  exceptionmessage = ex.ToString();

               // Wraps the response's description, or the original exception text when there is no
               // response, in a new WebException.
               LastException = new WebException(exceptionmessage);
               LastCheckResult = UpdateCheckResult.ErrorServerFailure;
               return false;
            }
            catch (Exception ex){
               LastException = ex;
               LastCheckResult = UpdateCheckResult.ErrorUnknownError;
               return false;
            }

            // all done
            break;
         }


         resource = sb.ToString();
         return true;
      }

      /// <summary>
      /// Fetches RecentChangeLogUrl into RecentChangeLog; the old text is cleared first, so a
      /// failed download leaves it empty. It shares LastCheckResult with the update check, so a
      /// failure here overwrites that value.
      /// </summary>
      private bool _downloadChangeLog(){
         // check
         if (RemoteProduct == null)
            return false;
         if (string.IsNullOrEmpty(RemoteProduct.RecentChangeLogUrl))
            return false;
         RemoteProduct.RecentChangeLog = string.Empty;
         string buffer;
         if (!_downloadStringResource(RemoteProduct.RecentChangeLogUrl, out buffer))
            return false;
         RemoteProduct.RecentChangeLog = buffer;
         return true;
      }

      /// <summary>
      /// Runs on the download worker thread: sets the proxy, opens RemoteProduct.DirectDownload.Url
      /// with the same 407 retry loop as _downloadStringResource, then streams the body into
      /// SetupDownloadFileName in 4096-byte chunks while raising progress events. Every exit clears
      /// IsRunning; a cancelled credentials dialog returns without raising any event.
      /// </summary>
      private void _downloader_DoWork(object sender, DoWorkEventArgs e){
         NetworkCredential newCredential = null;
         WebResponse response;
         bool enterCredentials = false;
         FileStream fs;
         Stopwatch timerBytesPerSecond;
         double bytesPerSecond;
         int intervall;
         int percent;
         long totalBytesRead;
         long fileSize;
         bool endOfStream = false;
         Stream responseStream = null;

         while (true){
            // set connection type
            try{
               switch (ConnectionType){
                  case UpdateCheckConnectionType.Direct:
                     WebRequest.DefaultWebProxy = null;
                     break;
                  case UpdateCheckConnectionType.Automatic:
                     WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                     break;
                  case UpdateCheckConnectionType.Manual:
                     if (enterCredentials){
                        var dlg = new FormAuthProxy(ProxyCredentials);
                        if (dlg.ShowDialog() == DialogResult.Cancel){
                           LastCheckResult = UpdateCheckResult.ErrorUserBreak;
                           IsRunning = false;
                           return;
                        }
                        newCredential = dlg.Credentials;
                        enterCredentials = false;
                     }
                     var webProxy = new WebProxy(ProxyServerName, (int) ProxyPortNumber){BypassProxyOnLocal = true};
                     WebRequest.DefaultWebProxy = webProxy;
                     if (newCredential != null)
                        webProxy.Credentials = newCredential;
                     else
                        webProxy.Credentials = ProxyCredentials;
                     break;
               }
            }
            catch (Exception ex){
               IsRunning = false;
               OnDownloadProgressFailed(ex);
               LastException = ex;
               LastCheckResult = UpdateCheckResult.ErrorUnknownError;
               return;
            }

            try{
               response = WebRequest.Create(RemoteProduct.DirectDownload.Url).GetResponse();
            }
            catch (WebException ex){
               var errorResponse = (HttpWebResponse) ex.Response;
               var exceptionmessage = string.Empty;

               if (errorResponse != null){
                  exceptionmessage = errorResponse.ToString();
                  var statusCode = errorResponse.StatusCode;
                  errorResponse.Close();

                  switch (statusCode){
                     // A 404 raises DownloadProgressFailed with the original exception but, unlike
                     // other HTTP errors, leaves LastException and LastCheckResult unchanged.
                     case HttpStatusCode.NotFound:
                        IsRunning = false;
                        OnDownloadProgressFailed(ex);
                        return;
                     case HttpStatusCode.ProxyAuthenticationRequired:
                        if (ConnectionType != UpdateCheckConnectionType.Manual)
                           break;
                        enterCredentials = true;
                        //continue loop and get credentials
                        continue;
                     default:
                        break;
                  }
               }
               else
                  exceptionmessage = ex.ToString();

               LastException = new WebException(exceptionmessage);
               LastCheckResult = UpdateCheckResult.ErrorServerFailure;
               IsRunning = false;
               OnDownloadProgressFailed(LastException);
               return;
            }
            catch (Exception ex){
               IsRunning = false;
               OnDownloadProgressFailed(ex);
               LastException = ex;
               LastCheckResult = UpdateCheckResult.ErrorUnknownError;
               return;
            }

            // all done
            break;
         }


         // setup FileStream
         fs = null;
         // Without a file name the body is still read and progress reported, but nothing is
         // written. FileMode.Create overwrites an existing file.
         if (!string.IsNullOrEmpty(SetupDownloadFileName)){
            try{
               fs = new FileStream(SetupDownloadFileName, FileMode.Create);
            }
            catch (Exception ex){
               IsRunning = false;
               OnDownloadProgressFailed(ex);
               // The response is already open at this point, so it is closed before leaving.
               response.Close();
               return;
            }
         }

         // initialize timer for elapsed time
         timerBytesPerSecond = new Stopwatch();

         // init variables to track progress
         bytesPerSecond = 0;
         intervall = 0;
         percent = 0;
         totalBytesRead = 0;
         // ContentLength is negative when the server sends no length; percent then stays 0 and
         // completion depends on reaching end of stream.
         fileSize = response.ContentLength;
         responseStream = null;

         // start measuring time
         timerBytesPerSecond.Start();

         // loop
         while (true){
            // cancel?
            if (_globalCancel)
               break;

            // define buffer
            var buffer = new byte[4096];

            // get response stream
            responseStream = response.GetResponseStream();

            // no response
            if (responseStream == null)
               break;

            // bytes read
            int bytesRead = 0;

            // read from stream
            try{
               // A read error raises DownloadProgressFailed and leaves the loop with endOfStream
               // still false.
               bytesRead = responseStream.Read(buffer, 0, buffer.Length);
            }
            catch (Exception ex){
               OnDownloadProgressFailed(ex);
               break;
            }

            // update totalBytes read
            totalBytesRead += bytesRead;

            // update tracker
            intervall++;
            // Speed is the average since the start, refreshed every fifth read: 20480 bytes after
            // 2000 ms gives 10240 bytes per second.
            if (intervall >= 5){
               bytesPerSecond = totalBytesRead/(timerBytesPerSecond.ElapsedMilliseconds/1000.00);
               intervall = 0;
            }

            // update percent
            if (fileSize > 0){
               // Computed before the end-of-stream check so the final value covers all bytes: 4096
               // of 10000 bytes gives 40.
               percent = (int) ((double) totalBytesRead/fileSize*100);
            }

            // zero bytes read= EOF
            if (bytesRead == 0){
               // The zero-byte read that ends the stream raises no progress event.
               endOfStream = true;
               break;
            }

            // write to file
            if (fs != null)
               fs.Write(buffer, 0, bytesRead);

            // raise event ProgressChanged
            OnDownloadProgressChanged(percent, totalBytesRead, fileSize, bytesPerSecond);
         }

         // we are done
         timerBytesPerSecond.Stop();

         // close response and FileStream
         if (responseStream != null)
            responseStream.Close();
         // IsRunning is cleared before the final event so its handler can start another operation.
         response.Close();
         IsRunning = false;
         if (fs != null){
            fs.Flush();
            fs.Close();
         }

         // On cancel the partial file is deleted and the failure event carries a "User cancelled."
         // message; a failed delete only breaks into an attached debugger.
         if (_globalCancel){
            _globalCancel = false;
            // delete attempted download file
            try{
               File.Delete(SetupDownloadFileName);
            }
            catch (Exception){
               if (Debugger.IsAttached)
                  Debugger.Break();
            }
            OnDownloadProgressFailed(new Exception("User cancelled."));
         }
         else if (totalBytesRead == fileSize || (fileSize < 0 && endOfStream)){
            SetupReadyToInstall = true;
            OnDownloadProgressCompleted(percent, totalBytesRead, fileSize, bytesPerSecond);
         }
         else{
            OnDownloadProgressFailed(new WebException("Read() returned no bytes but should."));
         }
      }

      /// <summary>
      /// Parses the update XML into remoteProduct; returns false when loading fails or the /update
      /// root or its product child is missing. Once the load succeeds, remoteProduct is non-null
      /// even on a false return, and may be only partly filled.
      /// </summary>
      private bool _parseUpdateInformation(string buffer, out ProductUpdate remoteProduct){
         var inputReader = new XmlDocument();
         // With no resolver, external DTDs and entities referenced by the document are not
         // fetched.
         inputReader.XmlResolver = null;
         remoteProduct = null;

         // load xml
         try{
            inputReader.LoadXml(buffer);
         }
         catch (Exception ex){
            // Load errors raise ErrorOccured; the caller then reports ErrorWrongData.
            OnErrorOccured(ex);
            return false;
         }

         remoteProduct = new ProductUpdate();
         try{
            // select update
            XmlNode node = inputReader.SelectSingleNode("/update");
            if (node == null)
               return false;

            // get node product
            XmlNode productNode = node.SelectSingleNode("product");
            if (productNode == null)
               return false;
            remoteProduct.Name = productNode.InnerText;

            // get node version
            XmlNode versionNode = node.SelectSingleNode("version");
            // Version stays null unless all four attributes exist; a null version later makes the
            // check report ErrorWrongData.
            remoteProduct.Version = null;
            if (versionNode != null && versionNode.Attributes != null){
               // get version information
               XmlNode verMajorNode = versionNode.Attributes.GetNamedItem("major");
               XmlNode verMinorNode = versionNode.Attributes.GetNamedItem("minor");
               XmlNode verBuildNode = versionNode.Attributes.GetNamedItem("build");
               XmlNode verRevisionNode = versionNode.Attributes.GetNamedItem("revision");
               if (verMajorNode != null && verMinorNode != null && verBuildNode != null && verRevisionNode != null){
                  int major, minor, build, revision;
                  // TryParse leaves 0 for unreadable parts, so major="2" minor="x" build="1"
                  // revision="0" becomes 2.0.1.0.
                  int.TryParse(verMajorNode.InnerText, out major);
                  int.TryParse(verMinorNode.InnerText, out minor);
                  int.TryParse(verBuildNode.InnerText, out build);
                  int.TryParse(verRevisionNode.InnerText, out revision);
                  remoteProduct.Version = new Version(string.Format("{0}.{1}.{2}.{3}", major, minor, build, revision));
               }
            }

            // get node date
            XmlNode dateNode = node.SelectSingleNode("date");
            // Used when there is no date element; an unparseable date instead becomes
            // DateTime.MinValue, because TryParse resets its out value on failure.
            DateTime releaseDate = new DateTime(2000, 1, 1);
            if (dateNode != null)
               DateTime.TryParse(dateNode.InnerText, out releaseDate);
            remoteProduct.ReleaseDate = releaseDate;

            XmlNodeList valids = node.SelectNodes("valid");
            // Always set to a list, possibly empty; entries that ValidVersion.Parse rejects with
            // null are skipped. An empty list makes the check report NoNewVersionFound.
            remoteProduct.ValidVersions = new List<ValidVersion>();
            if (valids != null && valids.Count > 0){
               foreach (XmlNode valid in valids){
                  if (valid.Attributes != null && valid.Attributes["version"] != null){
                     ValidVersion _tmp = ValidVersion.Parse(valid.Attributes["version"].InnerText);
                     if (_tmp != null)
                        remoteProduct.ValidVersions.Add(_tmp);
                  }
               }
            }

            // get node updatedescription
            XmlNode updateDescriptionNode = node.SelectSingleNode("updatedescription");
            remoteProduct.UpdateDescription = updateDescriptionNode != null ? updateDescriptionNode.InnerText : string.Empty;

            // get node downloadurl
            XmlNode downloadUrlNode = node.SelectSingleNode("downloadurl");
            remoteProduct.DownloadUrl = downloadUrlNode != null ? downloadUrlNode.InnerText : string.Empty;

            // get node directdownload
            remoteProduct.DirectDownload = null;
            XmlNode directDownloadNode = node.SelectSingleNode("directdownload");
            if (directDownloadNode != null){
               // set default
               string description = string.Empty;
               string size = string.Empty;
               string format = string.Empty;
               // Tabs and line breaks are removed so that a URL wrapped across lines in the XML
               // still forms one address.
               string url = directDownloadNode.InnerText.Replace("\t", "").Replace("\n", "").Replace("\r", "").Trim();

               // try get info from attributes
               if (directDownloadNode.Attributes != null){
                  description = directDownloadNode.Attributes.GetNamedItem("description") != null
                                   ? directDownloadNode.Attributes.GetNamedItem("description").InnerText
                                   : string.Empty;
                  size = directDownloadNode.Attributes.GetNamedItem("size") != null ? directDownloadNode.Attributes.GetNamedItem("size").InnerText : string.Empty;
                  format = directDownloadNode.Attributes.GetNamedItem("format") != null
                              ? directDownloadNode.Attributes.GetNamedItem("format").InnerText
                              : string.Empty;
               }
               // Missing attributes become empty strings; without the element DirectDownload stays
               // null, and DownloadSetupAsync then does nothing.
               remoteProduct.DirectDownload = new DirectDownload(url, description, size, format);
            }

            // get node infourl
            XmlNode infoUrlNode = node.SelectSingleNode("infourl");
            remoteProduct.InformationUrl = infoUrlNode != null ? infoUrlNode.InnerText : string.Empty;

            // get node changelog
            XmlNode changeLogNode = node.SelectSingleNode("changelog");
            remoteProduct.RecentChangeLogUrl = changeLogNode != null ? changeLogNode.InnerText : string.Empty;

            // get node completehistroy
            XmlNode completeHistoryNode = node.SelectSingleNode("complete_history");
            remoteProduct.CompleteHistoryUrl = completeHistoryNode != null ? completeHistoryNode.InnerText : string.Empty;
         }
         catch (Exception ex){
            OnErrorOccured(ex);
            return false;
         }
         return true;
      }

      /// <summary>
      /// Synchronous; returns false when there is no changelog URL or the download fails.
      /// </summary>
      public bool DownloadChangelog(){
         return _downloadChangeLog();
      }

      /// <summary>
      /// Returns silently, with no event, if an operation is running, there is no direct-download
      /// URL or no network is available; otherwise it starts _downloader_DoWork.
      /// </summary>
      public void DownloadSetupAsync(){
         // check
         if (IsRunning)
            return;
         if (RemoteProduct == null)
            return;
         if (RemoteProduct.DirectDownload == null)
            return;
         if (string.IsNullOrEmpty(RemoteProduct.DirectDownload.Url))
            return;
         if (!_hasInternetConnection())
            return;

         // only create a new thread if there is none
         if (_downloader == null){
            _downloader = new BackgroundWorker {
                                                  WorkerReportsProgress = true,
                                                  WorkerSupportsCancellation = true
                                               };
         }

         // define event always
         _downloader.DoWork -= _downloader_DoWork;
         // Removing and then adding keeps exactly one subscription when the worker is reused.
         _downloader.DoWork += _downloader_DoWork;

         // Set on the calling thread before the worker starts, so a second call made right
         // afterwards is rejected.
         IsRunning = true;
         _globalCancel = false;
         SetupReadyToInstall = false;
         _downloader.RunWorkerAsync();
      }

      /// <summary>
      /// Only raises a flag: a download stops before its next chunk, while a check notices it only
      /// after every URI has been tried and then reports ErrorUserBreak.
      /// </summary>
      public void Cancel(){
         if (!IsRunning)
            return;
         _globalCancel = true;
      }

      /// <summary>
      /// Returns silently while a check or download is running; completion is reported through
      /// UpdateCheckCompleted.
      /// </summary>
      public void CheckForUpdateAsync(){
         // check if thread is running
         if (IsRunning)
            return;

         // only create a new thread if there is none
         if (_updateChecker == null){
            _updateChecker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
         }

         // define event always
         _updateChecker.DoWork -= _updateChecker_DoWork;
         _updateChecker.DoWork += _updateChecker_DoWork;

         IsRunning = true;
         _globalCancel = false;
         _updateChecker.RunWorkerAsync();
      }

      /// <summary>
      /// Tries each URI in order and stops at the first NewVersionFound or
      /// ExperimentalVersionFound; otherwise it keeps the result with the greatest enum value. An
      /// empty or null list leaves ErrorDataMissing.
      /// </summary>
      private void _updateChecker_DoWork(object sender, DoWorkEventArgs e){
         UpdateCheckResult result = UpdateCheckResult.ErrorDataMissing;

         // iterate all uri's
         foreach (string uri in UpdateUriList ?? new List<string>()){
            var checkresult = _checkForUpdateEx(uri);
            if (checkresult == UpdateCheckResult.NewVersionFound || checkresult == UpdateCheckResult.ExperimentalVersionFound){
               result = checkresult;
               break;
            }
            if (checkresult > result)
               result = checkresult;
         }

         // result
         UpdateCheckCompletedEventArgs args = null;
         // Cancellation overrides any result and passes no product.
         if (_globalCancel){
            IsRunning = false;
            OnUpdateCheckCompleted(new UpdateCheckCompletedEventArgs(UpdateCheckResult.ErrorUserBreak, null));
         }
         else{
            // Results not listed here leave args null, so both the handler and e.Result get null.
            switch (result){
               case UpdateCheckResult.NoNewVersionFound:
               case UpdateCheckResult.NewVersionFound:
                  args = new UpdateCheckCompletedEventArgs(result, RemoteProduct);
                  break;
               case UpdateCheckResult.ErrorConvertDataToXml:
               case UpdateCheckResult.ErrorDataMissing:
               case UpdateCheckResult.ErrorNoConnection:
               case UpdateCheckResult.ErrorServerFailure:
               case UpdateCheckResult.ErrorUnknownError:
               case UpdateCheckResult.ErrorWrongData:
               case UpdateCheckResult.ErrorUserBreak:
                  args = new UpdateCheckCompletedEventArgs(result, null);
                  break;
            }
            e.Result = args;
            IsRunning = false;
            OnUpdateCheckCompleted(args);
         }
      }

      /// <summary>
      /// Checks one URI: downloads and parses its XML, may replace RemoteProduct, then decides the
      /// result. Early exits return LastCheckResult, which for an empty URI or a short response is
      /// whatever an earlier step left there.
      /// </summary>
      private UpdateCheckResult _checkForUpdateEx(string updateUri){
         string buffer = string.Empty;
         ProductUpdate remoteProductUpdate;

         // check for update uri list
         if (UpdateUriList == null || UpdateUriList.Count == 0){
            LastCheckResult = UpdateCheckResult.ErrorDataMissing;
            return LastCheckResult;
         }

         // Reset so a setup downloaded before this check is no longer treated as ready.
         SetupReadyToInstall = false;

         // It is valid, but expected, if a product does only allow 
         // direct downloads or only allow a full Update Check
         if (string.IsNullOrEmpty(updateUri) || updateUri == "<<void>>")
            return LastCheckResult;

         // download update information xml from server
         if (!_downloadStringResource(updateUri, out buffer)){
            //LastCheckResult is set in _downloadStringResource
            return LastCheckResult;
         }

         // check for errors
         if (string.IsNullOrEmpty(buffer) || buffer.Length < 75){
            return LastCheckResult;
         }

         // save downloaded file
         _saveUpdateInfoFile(buffer);

         // parse update information xml
         if (!_parseUpdateInformation(buffer, out remoteProductUpdate) || remoteProductUpdate == null){
            LastCheckResult = UpdateCheckResult.ErrorWrongData;
            return LastCheckResult;
         }

         // only update RemoteProduct if it does not exist or version is newer 
         if (RemoteProduct == null || RemoteProduct.Version == null || remoteProductUpdate.Version > RemoteProduct.Version)
            RemoteProduct = remoteProductUpdate;

         // compare the product name
         if (string.Compare(LocalProduct.Name, remoteProductUpdate.Name, StringComparison.InvariantCultureIgnoreCase) != 0){
            LastCheckResult = UpdateCheckResult.ErrorWrongData;
            return LastCheckResult;
         }

         // check if internal version is valid
         if (remoteProductUpdate.Version == null || remoteProductUpdate.Version.ToString() == "0.0.0.0"){
            LastCheckResult = UpdateCheckResult.ErrorWrongData;
            return LastCheckResult;
         }

         // reset newversionfound
         NewVersionFound = false;

         // save date
         LastCheckDate = DateTime.Now;

         //-----------------------------------------------------------------------
         //IMPORTANT
         //-----------------------------------------------------------------------
         //Regardless if we found a new version or not we have to send a result back. 
         //This is not the result of the update process, but the result if we found a
         //new version or not. For this reason there are two results: 
         //NoNewVersionFound and NewVersionFound
         //-----------------------------------------------------------------------

         // check if ValidVersions is empty, technically this means no update is there
         // so return NoNewVersionFound.
         // typically we should break off negative at this point, but if special is desired:
         // possible only to depreciate old version but show no update. Then all versions
         // except the highest version (special case: ignore-all) show up "No new version" by purpose.
         if (remoteProductUpdate.ValidVersions == null || remoteProductUpdate.ValidVersions.Count == 0)
            return UpdateCheckResult.NoNewVersionFound;

         // check whether this version should be explicitly ignored from the ignorelist
         if (VersionsToIgnore != null && VersionsToIgnore.Count > 0){
            // Uses ValidVersion.CompareTo, which returns a bool here, as the match test.
            if (VersionsToIgnore.Any(ignoreVersion => ignoreVersion.CompareTo(remoteProductUpdate.Version)))
               return UpdateCheckResult.NoNewVersionFound;
         }

         // compare versions
         if (remoteProductUpdate.Version <= LocalProduct.Version)
            return UpdateCheckResult.NoNewVersionFound;

         // remote version is higher than local version
         // so check whether version is final or experimental
         // and if this is valid for the product at all
         if (!RemoteProduct.ValidVersions.Any(validVersion => validVersion.CompareTo(LocalProduct.Version)))
            return UpdateCheckResult.NoNewVersionFound;

         // no explicit skip, so automatically download changelog
         // only if AutoDownloadRecentChangelog is set to true
         if (AutoDownloadRecentChangelog)
            _downloadChangeLog();

         // new version found
         NewVersionFound = true;
         return UpdateCheckResult.NewVersionFound;
      }

      /// <summary>
      /// Runs the same per-URI check on the caller's thread without touching IsRunning; unlike the
      /// asynchronous path, it returns the result of the last URI tried when none reports a new
      /// version.
      /// </summary>
      public UpdateCheckResult CheckForUpdate(){
         var result = UpdateCheckResult.ErrorDataMissing;

         // iterate all uri's
         foreach (string uri in UpdateUriList){
            result = _checkForUpdateEx(uri);
            if (result == UpdateCheckResult.NewVersionFound)
               break;
            if (result == UpdateCheckResult.ExperimentalVersionFound)
               break;
         }

         // return result
         return result;
      }

      /// <summary>
      /// Shows FormUpdate modally, with buttons and text set from result and updateParams, and
      /// translates the DialogResult of the button pressed; any other close result becomes
      /// DialogClosed.
      /// </summary>
      private UpdateDialogResult _showResultDialog(UpdateCheckResult result, UpdateDialogParameters updateParams){
         var dlg = new FormUpdate{
                                    lblCurrentVersion = {Text = LocalProduct != null ? LocalProduct.Version.ToString() : string.Empty},
                                    Text = updateParams.TitleText
                                 };

         switch (result){
            case UpdateCheckResult.NewVersionFound:
               dlg.lblUpdateCheckResult.Text = "A new program version has been found.";
               dlg.lblNewVersion.Text = RemoteProduct != null ? RemoteProduct.Version.ToString() : string.Empty;
               if (updateParams.ShowUpdateChannel){
                  dlg.lblUpdateChannelDesc.Visible = true;
                  dlg.lblUpdateChannel.Visible = true;
                  dlg.lblUpdateChannel.Text = !string.IsNullOrEmpty(updateParams.UpdateChannel) ? updateParams.UpdateChannel : "not available";
               }
               dlg.btnDownloadInstall.Enabled = updateParams.AllowDownloadInstall;
               dlg.btnDownload.Enabled = updateParams.AllowDownload;
               dlg.btnViewChangeLog.Enabled = updateParams.AllowShowChangelog;
               dlg.btnSkipThisVersion.Enabled = updateParams.AllowSkipVersion;
               dlg.btnRemindLater.Enabled = updateParams.AllowRemindLater;
               dlg.picProgramLogo.Image = updateParams.ProgramLogo;
               dlg.webChangeLog.Navigate("about:blank");
               // Release notes appear only if AutoDownloadRecentChangelog or DownloadChangelog has
               // filled RecentChangeLog.
               if (updateParams.ShowReleaseNotes && RemoteProduct != null && !string.IsNullOrEmpty(RemoteProduct.RecentChangeLog)){
                  if (dlg.webChangeLog.Document != null)
                     dlg.webChangeLog.Document.Write(string.Empty);
                  dlg.webChangeLog.DocumentText = RemoteProduct.RecentChangeLog;
               }
               break;
            case UpdateCheckResult.NoNewVersionFound:
               dlg.lblUpdateCheckResult.Text = "No new version found, your product is up to date.";
               dlg.lblNewVersion.Text = RemoteProduct != null ? RemoteProduct.Version.ToString() : string.Empty;
               if (updateParams.ShowUpdateChannel){
                  dlg.lblUpdateChannelDesc.Visible = true;
                  dlg.lblUpdateChannel.Visible = true;
                  dlg.lblUpdateChannel.Text = !string.IsNullOrEmpty(updateParams.UpdateChannel) ? updateParams.UpdateChannel : "not available";
               }
               dlg.btnDownloadInstall.Visible = false;
               dlg.btnDownload.Visible = false;
               dlg.btnViewChangeLog.Visible = false;
               dlg.btnSkipThisVersion.Visible = false;
               dlg.btnRemindLater.Visible = false;
               dlg.picProgramLogo.Image = updateParams.ProgramLogo;
               dlg.webChangeLog.Navigate("about:blank");
               // Height minus ClientSize.Height is the border and title bar, so the form is cut
               // off where the changelog browser starts: 400 - 370 + 180 = 210.
               dlg.Height = dlg.Height - dlg.ClientSize.Height + dlg.webChangeLog.Top;
               break;
            default:
               dlg.lblUpdateCheckResult.Text = "Could not check for product updates. See below for details.";
               dlg.lblNewVersion.Text = "unknown";
               dlg.webChangeLog.Navigate("about:blank");
               if (dlg.webChangeLog.Document != null)
                  dlg.webChangeLog.Document.Write(string.Empty);
               // The details come from LastCheckResult and LastException rather than from the
               // result argument.
               dlg.webChangeLog.DocumentText = string.Format("Update check result: {0}\n\nPossible error details:{1}", LastCheckResult, LastException);
               break;
         }

         switch (dlg.ShowDialog()){
            case DialogResult.Yes:
               return UpdateDialogResult.DownloadAndInstall;
            case DialogResult.No:
               return UpdateDialogResult.Download;
            case DialogResult.Ignore:
               return UpdateDialogResult.ShowChangelog;
            case DialogResult.Retry:
               return UpdateDialogResult.SkipThisVersion;
            case DialogResult.Cancel:
               return UpdateDialogResult.RemindLater;
            default:
               return UpdateDialogResult.DialogClosed;
         }
      }

      /// <summary>
      /// Shows nothing and returns DialogClosed while a check or download is running.
      /// </summary>
      public UpdateDialogResult ShowUpdateCheckResultDialog(IWin32Window owner, UpdateCheckResult result, UpdateDialogParameters dialogParams){
         return IsRunning ? UpdateDialogResult.DialogClosed : _showResultDialog(result, dialogParams);
      }
   }
}
