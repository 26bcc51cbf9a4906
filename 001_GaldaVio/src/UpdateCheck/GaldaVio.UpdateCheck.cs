/*
 * Checks a list of update URIs for a newer release of a local product, can download that release's
 * setup file in the background, and shows the outcome in a dialog. CheckForUpdate runs on the
 * calling thread and CheckForUpdateAsync on a BackgroundWorker; both hand each URI to
 * _checkForUpdateEx, which fetches the text through _downloadStringResource, optionally saves it,
 * parses the XML into a ProductUpdate and compares versions, stopping at the first URI that
 * reports a new version. RemoteProduct, LastCheckResult, LastException and IsRunning are shared
 * state: DownloadSetupAsync needs the RemoteProduct.DirectDownload filled in by an earlier check,
 * and the result dialog reads RemoteProduct and LastException. Both network paths set the
 * process-wide WebRequest.DefaultWebProxy from ConnectionType and retry with a credentials dialog
 * when a manual proxy answers 407. Background work reports back through events raised on the
 * worker thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace GaldaVio.UpdateCheck
{
    /// <summary>
    /// One instance holds the configuration and the outcome of the last check; IsRunning is shared
    /// by the check and the download, so only one of the two can be started at a time through the
    /// async methods.
    /// </summary>
    [Serializable]
    public class UpdateCheck
    {
        #region "events, event handling"

        /// <summary>
        /// Raised only by the background check, from the worker thread, after every URI has been
        /// tried or a new version was found; CheckForUpdate does not raise it.
        /// </summary>
        public event UpdateCheckCompletedEventHandler UpdateCheckCompleted;

        /// <summary>
        /// Raised only when the downloaded update text cannot be parsed as XML or reading its nodes
        /// throws.
        /// </summary>
        public event ErrorOccuredEventHandler ErrorOccured;
        /// <summary>
        /// Raised once per non-empty block read during the setup download, from the worker thread,
        /// so handlers that update controls have to marshal back to the UI thread.
        /// </summary>
        public event ProgressChangedEventHandler DownloadProgressChanged;
        /// <summary>
        /// Raised once, after the whole setup file arrived, with the final position, size and rate
        /// packed the same way as the progress event.
        /// </summary>
        public event ProgressChangedEventHandler DownloadProgressCompleted;
        /// <summary>
        /// Raised for every kind of setup download failure, including 404, server errors, file
        /// creation errors and a user cancel.
        /// </summary>
        public event ErrorOccuredEventHandler DownloadProgressFailed;

        /// <summary>
        /// The percentage can pass 100 when more bytes arrive than Content-Length announced; for
        /// example 5000 bytes against a declared 4096 gives 122, which is clamped to 100. Position,
        /// size and rate travel as the UserState of the ProgressChangedEventArgs.
        /// </summary>
        private void OnDownloadProgressChanged(int percent, long currentPosition, long fileSize, double bytesPerSecond)
        {
            if (percent > 100)
                percent = 100;

            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, new ProgressChangedEventArgs(percent,
                    new DownloadProgressEventArgs(currentPosition, fileSize, bytesPerSecond)));
            }
        }

        /// <summary>
        /// Clamps the same way as the progress event so handlers can rely on 0 to 100.
        /// </summary>
        private void OnDownloadProgressCompleted(int percent, long currentPosition, long fileSize, double bytesPerSecond)
        {
            if (percent > 100)
                percent = 100;

            if (DownloadProgressCompleted != null)
            {
                DownloadProgressCompleted(this, new ProgressChangedEventArgs(percent, 
                    new DownloadProgressEventArgs(currentPosition, fileSize, bytesPerSecond)));
            }
        }

        /// <summary>
        /// Only forwards the exception; callers set LastException and IsRunning themselves before
        /// or after this call.
        /// </summary>
        private void OnDownloadProgressFailed(Exception ex)
        {
            if (DownloadProgressFailed != null)
                DownloadProgressFailed(this, ex);
        }

        private void OnUpdateCheckCompleted(UpdateCheckCompletedEventArgs e)
        {
            if (UpdateCheckCompleted != null)
                UpdateCheckCompleted(this, e);
        }

        /// <summary>
        /// Stores the exception before raising the event, so the result dialog can show it even
        /// when nobody subscribed.
        /// </summary>
        private void OnErrorOccured(Exception e)
        {
            LastException = e;
            if (ErrorOccured != null)
            {
                ErrorOccured(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateCheck()
        {
            // Proxy name and port are read only when ConnectionType is Manual.
            ProxyServerName = String.Empty;
            ProxyPortNumber = 80;

            // LocalProduct must be set before a check runs, because _checkForUpdateEx reads
            // LocalProduct.Name and LocalProduct.Version without a null test.
            LocalProduct = null;
            
            // Starts as an empty ProductUpdate so code that reads RemoteProduct before any check
            // has an object; _checkForUpdateEx replaces it with parsed data.
            RemoteProduct = new ProductUpdate(); 
        }

        /// <summary>
        /// Initializes Update Checker with current product version and URIs to update
        /// </summary>
        /// <param name="localProduct" type="Product">
        ///    <para>Represents current version of software</para>
        /// </param>
        /// <param name="updateUriList" type="List(Of System.String)">
        ///    <para>Represents list of URIs to download updates from</para>
        /// </param>
        public UpdateCheck(Product localProduct, List<string> updateUriList) : this()
        {
            // Chaining to the parameterless constructor sets the proxy defaults and RemoteProduct
            // before these two assignments.
            this.LocalProduct = localProduct;
            // The list is kept by reference, so later changes by the caller affect the next check.
            this.UpdateUriList = updateUriList;
        }

        /// <summary>
        /// Gets or sets the boolean value which determine if we want to save
        /// also the update informction file.
        /// </summary>
        public bool SaveUpdateInfoToFile { get; set; }

        /// <summary>
        /// Gets or sets a boolean value which determine if the changelog must
        /// also be downloaded whenever a new version is found or not.
        /// </summary>
        public bool AutoDownloadRecentChangelog { get; set; }

        /// <summary>
        /// Gets or sets the filename to save the update information to.
        /// </summary>
        public string UpdateInfoFileName { get; set; }

        /// <summary>
        /// Gets or sets the setup full file name.
        /// </summary>
        public string SetupDownloadFileName { get; set; }
        
        /// <summary>
        /// Gets or sets a boolean value which determine if the setup
        /// is downloaded and ready to be executed.
        /// </summary>
        public bool SetupReadyToInstall { get; set; }

        /// <summary>
        /// Gets or sets local (current) product with name, version and release date
        /// </summary>
        public Product LocalProduct { get; set; }

        /// <summary>
        /// Gets remote (available for update) product
        /// </summary>
        public ProductUpdate RemoteProduct { get; private set; }

        /// <summary>
        /// Gets or sets the list of URLs to update.
        /// </summary>
        public List<string> UpdateUriList { get; set; }

        /// <summary>
        /// Gets or sets the connection type to use with update-check.
        /// Internet explorer proxy settings, manual proxy or direct connect
        /// depending on UpdateCheckConnectionType. 
        /// </summary>
        public UpdateCheckConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Gets last check date.
        /// </summary>
        public DateTime LastCheckDate { get; set; }

        /// <summary>
        /// Gets or sets version user doesn't want to be informed about.
        /// </summary>
        public List<ValidVersion> VersionsToIgnore { get; set; }

        /// <summary>
        /// Reset to false by each check that gets past the data checks, and set to true only just
        /// before _checkForUpdateEx returns NewVersionFound.
        /// </summary>
        public bool NewVersionFound { get; private set; }

        /// <summary>
        /// Gets or sets manual proxy server name (http_proxy).
        /// </summary>
        public string ProxyServerName { get; set; }

        /// <summary>
        /// Gets or sets proxy credentials if needed.
        /// </summary>
        public NetworkCredential ProxyCredentials { get; set; }

        /// <summary>
        /// Gets or sets proxy port number, 80 by default, if ProxyServerName would be supplied.
        /// </summary>
        public uint ProxyPortNumber { get; set; }

        /// <summary>
        /// Gets check result.
        /// </summary>
        public UpdateCheckResult LastCheckResult { get; private set; }

        /// <summary>
        /// Gets last runtime exception if thrown.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// Gets a boolean value which determines if the update-check is
        /// running or not.
        /// </summary>
        public bool IsRunning { get; private set; }

        #region "internal helper functions"

        /// <summary>
        /// Writes the raw update response to disk when SaveUpdateInfoToFile is on and a file name
        /// is set; errors go to LastException instead of being thrown, so a bad path does not abort
        /// the update check.
        /// </summary>
        private void _saveUpdateInfoFile(string buffer)
        {
            if (!SaveUpdateInfoToFile)
                return;

            if (String.IsNullOrEmpty(UpdateInfoFileName))
                return;

            // An existing file is deleted first; if that delete fails the method stops and nothing
            // is written.
            if (File.Exists(UpdateInfoFileName))
            {
                try
                {
                    File.Delete(UpdateInfoFileName);
                }
                catch (Exception e)
                {
                    LastException = e;
                    return;
                }
            }

            try
            {
                File.WriteAllText(UpdateInfoFileName, buffer);
            }
            catch (Exception e)
            {
                LastException = e;
            }
        }

        /// <summary>
        /// GetIsNetworkAvailable only reports whether some network interface is up, not whether the
        /// update server is reachable, so a true result can still end in a web error.
        /// </summary>
        private bool _hasInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
    
        }

        private readonly NetworkCredential _proxyCredentials;
        /// <summary>
        /// Fetches the text at uri as UTF-8 into resource and returns true, or returns false after
        /// setting LastCheckResult, except on 404, which leaves LastCheckResult as the previous
        /// check left it. Each pass of the outer loop configures the proxy and tries the request; a
        /// 407 from a manual proxy sets needAuth and repeats, so the next pass asks for
        /// credentials.
        /// </summary>
        private bool _downloadStringResource(string uri, out string resource)
        {
            bool needAuth = false;
            NetworkCredential userCredentials = null;
            StringBuilder resBuffer = new StringBuilder();
            // The out parameter is assigned up front because every return path must leave it set.
            resource = String.Empty;

            if (!_hasInternetConnection())
            {
                LastCheckResult = UpdateCheckResult.ErrorNoConnection;
                return false;
            }

            // The loop ends by the break after a successful read or by a return; continue is
            // reached only from the 407 branch.
            while (true)
            {
                try
                {
                    // Assigning WebRequest.DefaultWebProxy changes the default proxy for every
                    // WebRequest in the process, not only this request.
                    switch (ConnectionType)
                    {
                        case UpdateCheckConnectionType.Direct:
                            WebRequest.DefaultWebProxy = null;
                            break;

                        case UpdateCheckConnectionType.Automatic:
                            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                            break;

                        case UpdateCheckConnectionType.Manual:
                            // needAuth is true only after a 407 in the previous pass; the modal
                            // dialog is given ProxyCredentials, and Cancel ends the fetch with
                            // ErrorUserBreak.
                            if (needAuth)
                            {
                                var frmAuthProxy = new FormAuthProxy(ProxyCredentials);

                                if (frmAuthProxy.ShowDialog() == DialogResult.Cancel)
                                {
                                    LastCheckResult = UpdateCheckResult.ErrorUserBreak;
                                    return false;
                                }

                                // Entered credentials stay in the local userCredentials, so they
                                // are reused for later retries within this call but are not
                                // written back to ProxyCredentials.
                                userCredentials = frmAuthProxy.Credentials;
                                needAuth = false;
                            }

                            // The uint port is cast to int for WebProxy; local addresses bypass
                            // the proxy, and credentials from the dialog take priority over
                            // ProxyCredentials.
                            var proxy = new WebProxy(ProxyServerName, (int)ProxyPortNumber) { BypassProxyOnLocal = true };
                            WebRequest.DefaultWebProxy = proxy;
                            if (userCredentials != null)
                            {
                                proxy.Credentials = userCredentials;
                            }
                            else
                            {
                                proxy.Credentials = ProxyCredentials;
                            }                             

                            break;
                    }
                }
                catch (Exception e)
                {
                    LastException = e;
                    LastCheckResult = UpdateCheckResult.ErrorUnknownError;
                    return false;
                }
                
                // Each attempt starts with an empty buffer.
                resBuffer = new StringBuilder();
                try
                {
                    WebRequest webRequest = HttpWebRequest.Create(uri);
                    WebResponse webResponse = webRequest.GetResponse();
                    Stream responseStream = webResponse.GetResponseStream();
                    var sr = new StreamReader(responseStream, System.Text.Encoding.UTF8);

                    var buffer = new char[512];
                    int read = 0;

                    // Reads 512-character chunks until Read returns 0, which marks the end of the
                    // response, then closes the reader and the response.
                    while (true)
                    {
                        read = sr.Read(buffer, 0, buffer.Length);

                        if (read > 0)
                        {
                            resBuffer.Append(new string(buffer, 0, read));
                            continue;
                        }
                        
                        sr.Close();
                        webResponse.Close();
                        break;
                    }
                   
                }

                catch (WebException e)
                {
                    // e.Response is set when the server answered with an HTTP status; for failures
                    // without a response, such as a name lookup error or timeout, the exception
                    // text becomes the message.
                    var resp = (HttpWebResponse)e.Response;
                    var errBuf = string.Empty;
                    if (resp != null)
                    {
                        errBuf = resp.ToString();
                        var statusCode = resp.StatusCode;
                        resp.Close();

                        switch (statusCode)
                        {
                            // A 404 returns false without touching LastCheckResult or
                            // LastException.
                            case HttpStatusCode.NotFound: //404; file not found
                                return false;
                            // Only a Manual connection retries on 407; for Direct and Automatic
                            // the break drops through to the generic server failure below.
                            case HttpStatusCode.ProxyAuthenticationRequired: //407 => proxy authentication required
                                if (ConnectionType != UpdateCheckConnectionType.Manual)
                                    break;
                                needAuth = true;
                                continue;
                        }
                    }
                    else
                        errBuf = e.ToString();

                    // Any other status, or no response at all, is reported as ErrorServerFailure
                    // with the details wrapped in a new WebException.
                    LastException = new WebException(errBuf);
                    LastCheckResult = UpdateCheckResult.ErrorServerFailure;
                    return false;
                }
                catch (Exception e)
                {
                    LastException = e;
                    LastCheckResult = UpdateCheckResult.ErrorUnknownError;
                    return false;
                }
                // Reached only after a complete read, leaving the retry loop.
                break;
            }

            resource = resBuffer.ToString();
            return true;
        }

        /// <summary>
        /// Downloads the recent changelog.
        /// </summary>
        /// <returns>true on success</returns>
        private bool _downloadChangeLog()
        {
            // Needs the changelog URL taken from the <changelog> element by
            // _parseUpdateInformation; without it there is nothing to fetch.
            if (RemoteProduct == null || String.IsNullOrEmpty(RemoteProduct.RecentChangeLogUrl))
                return false;

            // Cleared before the fetch, so a failed download leaves an empty changelog rather than
            // one from an earlier check.
            RemoteProduct.RecentChangeLog = String.Empty;

            string buffer;
            // Uses the same fetch as the update check, so proxy settings and the 407 credential
            // prompt apply here too, and a failure can change LastCheckResult.
            if (!_downloadStringResource(RemoteProduct.RecentChangeLogUrl, out buffer))
                return false;

            RemoteProduct.RecentChangeLog = buffer;

            return true;
        }

        /// <summary>
        /// Runs on the downloader worker thread: the same proxy and 407 retry loop as
        /// _downloadStringResource, then streams the response into SetupDownloadFileName in
        /// 4096-byte blocks while raising progress events, and finally judges success by comparing
        /// bytes read with Content-Length. Each of its return paths sets IsRunning to false so
        /// another check or download can start.
        /// </summary>
        private void _downloader_DoWork(object sender, DoWorkEventArgs e)
        {
            // needAuth and userCredentials play the same roles as in _downloadStringResource.
            bool needAuth = false;
            NetworkCredential userCredentials = null;
            WebResponse wres;

            while (true)
            {
                try
                {
                    switch (ConnectionType)
                    {
                        case UpdateCheckConnectionType.Direct:
                            WebRequest.DefaultWebProxy = null;
                            break;

                        case UpdateCheckConnectionType.Automatic:
                            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                            break;

                        case UpdateCheckConnectionType.Manual:
                            if (needAuth)
                            {
                                var frmAuthProxy = new FormAuthProxy(ProxyCredentials);

                                if (frmAuthProxy.ShowDialog() == DialogResult.Cancel)
                                {
                                    LastCheckResult = UpdateCheckResult.ErrorUserBreak;
                                    IsRunning = false;
                                    return;
                                }

                                userCredentials = frmAuthProxy.Credentials;
                                needAuth = false;
                            }
         
                            var proxy = new WebProxy(ProxyServerName, (int)ProxyPortNumber) { BypassProxyOnLocal = true };
                            WebRequest.DefaultWebProxy = proxy;
                            if (userCredentials != null)
                            {
                                proxy.Credentials = userCredentials;
                            }
                            else
                            {
                                proxy.Credentials = ProxyCredentials;
                            }                        

                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while setting up the proxy ends the download as ErrorUnknownError.
                    OnDownloadProgressFailed(ex);
                    LastException = ex;
                    LastCheckResult = UpdateCheckResult.ErrorUnknownError;
                    IsRunning = false;
                    return;
                }

                WebRequest wreq;
                try
                {
                    // DownloadSetupAsync has already checked that DirectDownload and its Url are
                    // present before this worker starts.
                    wreq = WebRequest.Create(RemoteProduct.DirectDownload.Url);
                    wres = wreq.GetResponse();
                }
                catch (WebException ex)
                {
                    var resp = (HttpWebResponse)ex.Response;
                    var errBuf = string.Empty;
                    if (resp != null)
                    {
                        errBuf = resp.ToString();
                        var statusCode = resp.StatusCode;
                        resp.Close();

                        switch (statusCode)
                        {
                            // A 404 raises the failure event without setting LastCheckResult or
                            // LastException.
                            case HttpStatusCode.NotFound: //404; not found 
                                IsRunning = false;
                                OnDownloadProgressFailed(ex);
                                return;
                            // As in _downloadStringResource, only a Manual connection retries on
                            // 407 with a credentials prompt.
                            case HttpStatusCode.ProxyAuthenticationRequired: //407 => proxy authentication required
                                if (ConnectionType != UpdateCheckConnectionType.Manual)
                                    break;
                                needAuth = true;
                                continue;
                        }
                    }
                    else
                        errBuf = ex.ToString();

                    LastException = new WebException(errBuf);
                    LastCheckResult = UpdateCheckResult.ErrorServerFailure;
                    IsRunning = false;
                    OnDownloadProgressFailed(LastException);
                    return;
                }
                catch (Exception ex)
                {
                    OnDownloadProgressFailed(ex);
                    LastException = ex;
                    LastCheckResult = UpdateCheckResult.ErrorUnknownError;
                    IsRunning = false;
                    return;
                }
                break;
            }

            // Without SetupDownloadFileName, fs stays null: the response is still read to the end
            // and progress is reported, but nothing is written to disk.
            FileStream fs = null;
            if (!String.IsNullOrEmpty(SetupDownloadFileName))
            {
                try
                {
                    // FileMode.Create overwrites a file that already exists at that path.
                    fs = new FileStream(SetupDownloadFileName, FileMode.Create);
                }
                catch (Exception ex)
                {
                    wres.Close();
                    IsRunning = false;
                    OnDownloadProgressFailed(ex);
                    return;
                }
            }

            var sw = new Stopwatch();
            double bps = 0;
            // bpsi counts reads; the rate is recalculated on every fifth read. For example, after
            // five full reads of 4096 bytes taking 0.5 s, total is 20480 and bps is 20480 / 0.5 =
            // 40960.
            int bpsi = 0;
            int state = 0;

            long total = 0;
            // ContentLength is -1 when the server sends no length; then the percentage stays 0 and
            // success is judged by reaching the end of the stream.
            long fileSize = wres.ContentLength;
            bool endOfStream = false;

            Stream stream = null;

            sw.Start();
            while (true)
            {
                // _globalCancel is set by Cancel from another thread and is checked once per
                // block, so a cancel takes effect after the current read finishes.
                if (_globalCancel)
                    break;

                byte[] buffer = new byte[4096];
                stream = wres.GetResponseStream();
                if (stream == null)
                    break;

                int read = 0;
                try
                {
                    read = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception ex)
                {
                    OnDownloadProgressFailed(ex);
                    break;
                }

                // total is updated before the end-of-stream test; on the last pass read is 0, so
                // adding it changes nothing.
                total = total + read;

                bpsi++;
                if (bpsi >= 5)
                {
                    // This is the average rate since the download started, because the cumulative
                    // total is divided by the whole elapsed time.
                    bps = total / (sw.ElapsedMilliseconds / 1000d);
                    bpsi = 0;
                }

                // For example, 1,048,576 of 4,194,304 bytes gives 0.25 * 100 = 25; the int cast
                // truncates, so 99.9 becomes 99.
                state = fileSize > 0 ? (int)((double)total / (double)fileSize * 100) : 0;

                // A read of 0 bytes marks the end of the response; endOfStream lets the final
                // check accept downloads whose length was unknown.
                if (read == 0)
                {
                    endOfStream = true;
                    break;
                }

                if (fs != null)
                {
                    fs.Write(buffer, 0, read);
                }

                // Raised after the block is written, so a handler sees a position that is already
                // on disk when a file is used.
                OnDownloadProgressChanged(state, total, fileSize, bps);
            }

            // Stream and response are closed whichever way the loop ended.
            sw.Stop();

            if (stream != null)
                stream.Close();
            wres.Close();

            // IsRunning is cleared before the final events, so handlers may start a new check or
            // download straight away.
            IsRunning = false;

            if (fs != null)
            {
                fs.Flush();
                fs.Close();
            }

            // On cancel the partial file is deleted and the flag reset; a failed delete is
            // otherwise ignored and only breaks into an attached debugger.
            if (_globalCancel)
            {
                _globalCancel = false;
                try
                {
                    File.Delete(SetupDownloadFileName);
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
                OnDownloadProgressFailed(new Exception("User cancelled."));
                return;
            }

            // Success needs the byte count to equal Content-Length, or an unknown length (-1) with
            // the end reached. A server that closes after 3,000 of 4,096 announced bytes gives
            // total != fileSize and a failure; with no length, 3,000 bytes followed by end of
            // stream counts as complete.
            if (total == fileSize || (fileSize < 0 && endOfStream))
            {
                // SetupReadyToInstall is set only here; DownloadSetupAsync and each update check
                // clear it again.
                SetupReadyToInstall = true;
                OnDownloadProgressCompleted(state, total, fileSize, bps);
            }
            else
                OnDownloadProgressFailed(new WebException("Read() returned no bytes but should."));
        }

        /// <summary>
        /// Parses the downloaded XML file to XmlDocument and 
        /// load the informations to our RemoteProduct object.
        /// </summary>
        private bool _parseUpdateInformation(string buffer, out ProductUpdate remoteProduct)
        {
            // Expects a root <update> with children product, version (attributes major, minor,
            // build, revision), date, repeatable valid elements with a version attribute,
            // updatedescription, downloadurl, directdownload (URL as text; description, size and
            // format attributes), infourl, changelog and complete_history. Returns false for
            // invalid XML or a missing <update> or <product>; only product is required, the rest
            // fall back to null or empty values.
            var xmlDocument = new XmlDocument();
            XmlNode xNode, xn;
            XmlNodeList xNodeList;

            // The out value is null first, so the XML load failure hands the caller null.
            remoteProduct = null;

            try
            {
                xmlDocument.LoadXml(buffer);
            }
            catch (Exception ex)
            {
                OnErrorOccured(ex);
                return false;
            }

            // Created before the node checks, so a false return for a missing <update> or
            // <product> still hands back a partly filled object; the caller treats false as
            // failure either way.
            remoteProduct = new ProductUpdate();

            try
            {
                // The absolute path requires the document's root element itself to be named
                // update.
                xNode = xmlDocument.SelectSingleNode("/update");
                if (xNode == null)
                    return false;

                //<product>
                xn = xNode.SelectSingleNode("product");
                if (xn == null)
                    return false;

                remoteProduct.Name = xn.InnerText;

                //<version>
                xn = xNode.SelectSingleNode("version");
                // Version stays null unless all four attributes are present; the caller rejects a
                // null version as ErrorWrongData.
                remoteProduct.Version = null;
                if (xn != null && xn.Attributes != null)
                {
                    var xnAttrMajor = xn.Attributes.GetNamedItem("major");
                    var xnAttrMinor = xn.Attributes.GetNamedItem("minor");
                    var xnAttrBuild = xn.Attributes.GetNamedItem("build");
                    var xnAttrRevision = xn.Attributes.GetNamedItem("revision");

                    if (xnAttrMajor != null && xnAttrMinor != null && xnAttrBuild != null && xnAttrRevision != null)
                    {
                        int versionMajor, versionMinor, versionBuild, versionRevision;

                        int.TryParse(xnAttrMajor.InnerText, out versionMajor);
                        int.TryParse(xnAttrMinor.InnerText, out versionMinor);
                        int.TryParse(xnAttrBuild.InnerText, out versionBuild);
                        int.TryParse(xnAttrRevision.InnerText, out versionRevision);

                        remoteProduct.Version = new Version(string.Format("{0}.{1}.{2}.{3}", versionMajor, versionMinor, versionBuild, versionRevision));
                    }
                }

                //<date>
                xn = xNode.SelectSingleNode("date");
                // A missing <date> gives 1 January 2000, but a date that is present and fails to
                // parse gives DateTime.MinValue, because TryParse writes MinValue on failure;
                // parsing uses the current culture.
                var dtReleaseDate = new DateTime(2000, 1, 1);
                if (xn != null)
                    DateTime.TryParse(xn.InnerText, out dtReleaseDate);

                remoteProduct.ReleaseDate = dtReleaseDate;

                //<valid>
                xNodeList = xNode.SelectNodes("valid");

                // The list is created even when no <valid> elements exist; _checkForUpdateEx
                // treats an empty list as no new version.
                remoteProduct.ValidVersions = new List<ValidVersion>();
                if (xNodeList != null && xNodeList.Count > 0)
                {
                    foreach (XmlNode xnValid in xNodeList)
                    {
                        if (xnValid.Attributes != null && xnValid.Attributes["version"] != null)
                        {
                            // Only entries for which ValidVersion.Parse returns an object are
                            // kept.
                            var validVersion = ValidVersion.Parse(xnValid.Attributes["version"].InnerText);
                            if (validVersion != null)
                                remoteProduct.ValidVersions.Add(validVersion);
                        }
                    }
                }

                //<updatedescription>
                xn = xNode.SelectSingleNode("updatedescription");
                remoteProduct.UpdateDescription = xn != null ? xn.InnerText : String.Empty;

                //<downloadurl>
                xn = xNode.SelectSingleNode("downloadurl");
                remoteProduct.DownloadUrl = xn != null ? xn.InnerText : String.Empty;

                //<directdownload>
                remoteProduct.DirectDownload = null;
                xn = xNode.SelectSingleNode("directdownload");
                if (xn != null)
                {
                    var description = string.Empty;
                    var size = string.Empty;
                    var format = string.Empty;
                    // Tabs and line breaks are stripped and the text trimmed, so the URL may be
                    // wrapped or indented across lines in the XML.
                    var directDlUrl = xn.InnerText.Replace("\t", "").Replace("\n", "").Replace("\r", "").Trim();
                    if (xn.Attributes != null)
                    {
                        description = xn.Attributes.GetNamedItem("description") != null
                            ? xn.Attributes.GetNamedItem("description").InnerText
                            : string.Empty;
                        size = xn.Attributes.GetNamedItem("size") != null
                            ? xn.Attributes.GetNamedItem("size").InnerText
                            : string.Empty;
                        format = xn.Attributes.GetNamedItem("format") != null
                            ? xn.Attributes.GetNamedItem("format").InnerText
                            : string.Empty;
                    }
                    // When the element is absent DirectDownload stays null, and DownloadSetupAsync
                    // then returns without doing anything.
                    remoteProduct.DirectDownload = new DirectDownload(directDlUrl, description, size, format);
                }

                //<infourl>
                xn = xNode.SelectSingleNode("infourl");
                remoteProduct.InformationUrl = xn != null ? xn.InnerText : String.Empty;

                //<changelog>
                xn = xNode.SelectSingleNode("changelog");
                // An empty URL makes _downloadChangeLog return false.
                remoteProduct.RecentChangeLogUrl = xn != null ? xn.InnerText : String.Empty;

                //<complete_history>
                xn = xNode.SelectSingleNode("complete_history");
                remoteProduct.CompleteHistoryUrl = xn != null ? xn.InnerText : String.Empty;
            }
            catch (Exception ex)
            {
                OnErrorOccured(ex);
                return false;
            }
        
            return true;
        }

        #endregion

        /// <summary>
        /// Downloads the recent changelog.
        /// </summary>
        public bool DownloadChangelog()
        {
            // Runs on the calling thread and blocks on the network; with a manual proxy it can
            // show the credentials dialog.
            return _downloadChangeLog();
        }

        /// <summary>
        /// Downloads the setup from RemoteProduct.DirectDownload.
        /// -> to SetupDownloadFileName.
        /// </summary>
        public void DownloadSetupAsync()
        {
            // Each unmet precondition returns silently with no event raised, so a caller can only
            // see that IsRunning stayed false.
            if (IsRunning)
                return;

            if (RemoteProduct == null ||
                RemoteProduct.DirectDownload == null ||
                String.IsNullOrEmpty(RemoteProduct.DirectDownload.Url))
                return;

            if (!_hasInternetConnection())
                return;

            // The worker is created once and reused for later downloads.
            if (_downloader == null)
            {
                _downloader = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
            }

            // Removing before adding keeps exactly one handler attached across repeated calls, so
            // the work does not run twice.
            _downloader.DoWork -= _downloader_DoWork;
            _downloader.DoWork += _downloader_DoWork;

            // IsRunning is set before the worker starts so an immediate second call is rejected,
            // and _globalCancel is cleared so an earlier Cancel does not stop this run.
            IsRunning = true;
            _globalCancel = false;
            SetupReadyToInstall = false;

            _downloader.RunWorkerAsync();
        }

        private BackgroundWorker _downloader;
        /// <summary>
        /// Shared by the check and the download workers; written by Cancel on the caller's thread
        /// and read by the workers.
        /// </summary>
        private bool _globalCancel;

        /// <summary>
        /// Cancels all currently running background-checks/-downloads.
        /// </summary>
        public void Cancel()
        {
            // Only sets the flag: the download loop checks it per block, the background check
            // reads it only after all URIs were tried, and CheckForUpdate does not read it, nor
            // set IsRunning, so Cancel has no effect on it.
            if (!IsRunning)
                return;

            _globalCancel = true;
        }

        private BackgroundWorker _updateChecker;

        /// <summary>
        /// Checks on background-thread, if a new version has been released.
        /// </summary>
        public void CheckForUpdateAsync()
        {
            if (IsRunning)
                return;

            // Created once and reused, as with the download worker.
            if (_updateChecker == null)
            {
                _updateChecker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
            }

            // Same one-handler rule as in DownloadSetupAsync.
            _updateChecker.DoWork -= _updateChecker_DoWork;
            _updateChecker.DoWork += _updateChecker_DoWork;

            // IsRunning is shared with the download, so a check and a download cannot run at the
            // same time through the async methods.
            IsRunning = true;
            _globalCancel = false;

            _updateChecker.RunWorkerAsync();
        }

        /// <summary>
        /// Tries each URI in turn on the worker thread, stopping at the first NewVersionFound or
        /// ExperimentalVersionFound; otherwise keeps the greatest result by the enum's underlying
        /// values, starting from ErrorDataMissing. A null UpdateUriList is treated as empty and
        /// yields ErrorDataMissing.
        /// </summary>
        private void _updateChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            var highestResult = UpdateCheckResult.ErrorDataMissing;

            foreach (var updateUri in UpdateUriList ?? new List<string>())
            {
                var cur = _checkForUpdateEx(updateUri);
                if (cur == UpdateCheckResult.NewVersionFound || cur == UpdateCheckResult.ExperimentalVersionFound)
                {
                    highestResult = cur;
                    break;
                }
                else if (cur > highestResult)
                    highestResult = cur;
            }

            UpdateCheckCompletedEventArgs ucce = null;

            // Cancel is honoured only here, after every pending URI fetch has finished, and is
            // reported as ErrorUserBreak with no product.
            if (_globalCancel)
            {
                IsRunning = false;
                OnUpdateCheckCompleted(new UpdateCheckCompletedEventArgs(UpdateCheckResult.ErrorUserBreak, null));
                return;
            }

            // Error results carry no product; NoNewVersionFound and NewVersionFound carry
            // RemoteProduct, which holds the highest version parsed across the URIs rather than
            // necessarily the one from the URI that gave the result.
            switch (highestResult)
            {
                case UpdateCheckResult.ErrorWrongData:
                case UpdateCheckResult.ErrorDataMissing:
                case UpdateCheckResult.ErrorServerFailure:
                case UpdateCheckResult.ErrorUserBreak:
                case UpdateCheckResult.ErrorNoResponse:
                case UpdateCheckResult.ErrorNoConnection:
                case UpdateCheckResult.ErrorUnknownError:
                    ucce = new UpdateCheckCompletedEventArgs(highestResult, null);
                    break;

                case UpdateCheckResult.NoNewVersionFound:
                case UpdateCheckResult.NewVersionFound:
                    ucce = new UpdateCheckCompletedEventArgs(highestResult, RemoteProduct);
                    break;
            }
        
            // IsRunning is cleared before the event so handlers can call DownloadSetupAsync or
            // ShowUpdateCheckResultDialog at once; the dialog refuses to open while IsRunning is
            // true.
            e.Result = ucce;
            IsRunning = false;
            OnUpdateCheckCompleted(ucce);
        }
        

        /// <summary>
        /// Checks if a new product version is available.
        /// </summary>
        private UpdateCheckResult _checkForUpdateEx(string updateUri)
        {
            // Tests the whole list, not this URI, and reports ErrorDataMissing when it is null or
            // empty.
            if (UpdateUriList == null || UpdateUriList.Count == 0)
            {
                LastCheckResult = UpdateCheckResult.ErrorDataMissing;
                return LastCheckResult;
            }

            string output = string.Empty;
            // Cleared for every URI attempt, so a setup downloaded earlier is no longer marked
            // ready once a new check starts.
            SetupReadyToInstall = false;

            // An empty URI or the "<<void>>" entry is skipped, returning whatever LastCheckResult
            // held before.
            if (String.IsNullOrEmpty(updateUri) || updateUri == "<<void>>")
                return LastCheckResult;

            // On failure _downloadStringResource has set LastCheckResult, except for 404, which
            // leaves the previous value.
            if (!_downloadStringResource(updateUri, out output)) return LastCheckResult;

            // Responses shorter than 75 characters are rejected without parsing or saving,
            // returning the previous LastCheckResult; only longer responses are written to the
            // info file.
            if (String.IsNullOrEmpty(output) || output.Length < 75)
                return LastCheckResult;
            else
            {
                _saveUpdateInfoFile(output);
            }

            ProductUpdate remoteProduct;
            // A false return or a null product is reported as ErrorWrongData.
            if (!_parseUpdateInformation(output, out remoteProduct) || remoteProduct == null)
            {
                LastCheckResult = UpdateCheckResult.ErrorWrongData;
                return LastCheckResult;
            }

            if (RemoteProduct == null || RemoteProduct.Version == null || remoteProduct.Version > RemoteProduct.Version)
                RemoteProduct = remoteProduct;

            // Names are compared case-insensitively with the invariant culture.
            if (String.Compare(LocalProduct.Name, remoteProduct.Name, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                LastCheckResult = UpdateCheckResult.ErrorWrongData;
                return LastCheckResult;
            }

            // Catches both a missing version and the all-zero version produced when every version
            // attribute failed to parse.
            if (remoteProduct.Version == null || remoteProduct.Version.ToString() == "0.0.0.0")
            {
                LastCheckResult = UpdateCheckResult.ErrorWrongData;
                return LastCheckResult;
            }

            // LastCheckDate is updated for every response that passed the data checks, including
            // those that end as no new version.
            NewVersionFound = false;
            LastCheckDate = DateTime.Now;

            // A response with no usable <valid> entries never offers an update.
            if (remoteProduct.ValidVersions == null || remoteProduct.ValidVersions.Count == 0)
                return UpdateCheckResult.NoNewVersionFound;

            if (VersionsToIgnore != null && VersionsToIgnore.Count > 0)
            {
                // A remote version for which any ignore entry's CompareTo returns true is reported
                // as no new version.
                if (VersionsToIgnore.Any(ignoreVersion => ignoreVersion.CompareTo(remoteProduct.Version)))
                    return UpdateCheckResult.NoNewVersionFound;
            }

            // version numver is not greater -> return
            if (remoteProduct.Version <= LocalProduct.Version)
                return UpdateCheckResult.NoNewVersionFound;

            // The local version must match at least one entry in RemoteProduct's valid list,
            // tested through ValidVersion.CompareTo; otherwise no update is offered.
            var ret = RemoteProduct.ValidVersions.Any(validVersion => validVersion.CompareTo(LocalProduct.Version));
            if (!ret)
                return UpdateCheckResult.NoNewVersionFound;

            // The changelog result is ignored; on failure RecentChangeLog stays empty and the
            // dialog shows no release notes.
            if (AutoDownloadRecentChangelog)
                _downloadChangeLog();

            NewVersionFound = true;

            return UpdateCheckResult.NewVersionFound;
        }

        /// <summary>
        /// Checks if a new product version is available.
        /// </summary>
        public UpdateCheckResult CheckForUpdate()
        {
            // Runs on the calling thread without setting IsRunning or raising
            // UpdateCheckCompleted, and returns the result of the last URI tried rather than the
            // greatest one. UpdateUriList must not be null here; an empty list returns
            // ErrorDataMissing.
            var highestResult = UpdateCheckResult.ErrorDataMissing;

            foreach (var updateUri in UpdateUriList)
            {
                highestResult = _checkForUpdateEx(updateUri);
                if (highestResult == UpdateCheckResult.NewVersionFound || highestResult == UpdateCheckResult.ExperimentalVersionFound)
                    break;
            }

            return highestResult;
        }

        #region "GUI: result dialog function"

        /// <summary>
        /// Builds a new FormUpdate for the given result, shows it modally and translates the
        /// DialogResult of the button pressed into an UpdateDialogResult.
        /// </summary>
        private UpdateDialogResult _showResultDialog(IWin32Window owner, UpdateCheckResult result, UpdateDialogParameters updateParams)
        {
            // When LocalProduct is set its Version has to be non-null, because ToString is called
            // on it directly.
            var frmUpdate = new FormUpdate
                            {
                                lblCurrentVersion = { Text = LocalProduct != null ? LocalProduct.Version.ToString() : string.Empty },
                                Text = updateParams.TitleText
                            };

            switch (result)
            {
                // Which actions are offered depends on the Allow flags in updateParams; disabled
                // buttons stay visible but cannot be pressed.
                case UpdateCheckResult.NewVersionFound:

                    frmUpdate.lblUpdateCheckResult.Text = "A new program version has been found.";
                    frmUpdate.lblNewVersion.Text = RemoteProduct != null ? RemoteProduct.Version.ToString() : string.Empty;
                    if (updateParams.ShowUpdateChannel)
                    {
                        frmUpdate.lblUpdateChannelDesc.Visible = true;
                        frmUpdate.lblUpdateChannel.Visible = true;
                        frmUpdate.lblUpdateChannel.Text = !String.IsNullOrEmpty(updateParams.UpdateChannel) ? updateParams.UpdateChannel : "not available";
                    }
                    frmUpdate.btnDownloadInstall.Enabled = updateParams.AllowDownloadInstall;
                    frmUpdate.btnDownload.Enabled = updateParams.AllowDownload;
                    frmUpdate.btnViewChangeLog.Enabled = updateParams.AllowShowChangelog;
                    frmUpdate.btnSkipThisVersion.Enabled = updateParams.AllowSkipVersion;
                    frmUpdate.btnRemindLater.Enabled = updateParams.AllowRemindLater;
                    frmUpdate.picProgramLogo.Image = updateParams.ProgramLogo;
                    frmUpdate.webChangeLog.Navigate("about:blank");
                    // Release notes appear only when ShowReleaseNotes is on and a changelog was
                    // fetched, through AutoDownloadRecentChangelog or DownloadChangelog.
                    if (updateParams.ShowReleaseNotes && RemoteProduct != null && !String.IsNullOrEmpty(RemoteProduct.RecentChangeLog))
                    {
                        if (frmUpdate.webChangeLog.Document != null)
                        {
                            frmUpdate.webChangeLog.Document.Write(String.Empty);
                        }
                        frmUpdate.webChangeLog.DocumentText = RemoteProduct.RecentChangeLog;
                    }

                    break;

                case UpdateCheckResult.NoNewVersionFound:

                    frmUpdate.lblUpdateCheckResult.Text = "No new version found, your product is up to date.";
                    frmUpdate.lblNewVersion.Text = RemoteProduct != null ? RemoteProduct.Version.ToString() : string.Empty;

                    if (updateParams.ShowUpdateChannel)
                    {
                        frmUpdate.lblUpdateChannelDesc.Visible = true;
                        frmUpdate.lblUpdateChannel.Visible = true;
                        frmUpdate.lblUpdateChannel.Text = !String.IsNullOrEmpty(updateParams.UpdateChannel) ? updateParams.UpdateChannel : "not available";
                    }

                    // Nothing can be downloaded, so all action buttons are hidden.
                    frmUpdate.btnDownloadInstall.Visible = false;
                    frmUpdate.btnDownload.Visible = false;
                    frmUpdate.btnViewChangeLog.Visible = false;
                    frmUpdate.btnSkipThisVersion.Visible = false;
                    frmUpdate.btnRemindLater.Visible = false;
                    frmUpdate.picProgramLogo.Image = updateParams.ProgramLogo;
                    frmUpdate.webChangeLog.Navigate("about:blank");

                    // Shrinks the window so its client area ends at the top of the changelog
                    // browser: with Height 500, ClientSize.Height 460 and webChangeLog.Top 200,
                    // the new Height is 500 - 460 + 200 = 240.
                    frmUpdate.Height = frmUpdate.Height - frmUpdate.ClientSize.Height + frmUpdate.webChangeLog.Top;

                    break;

                // Covers every error result; the text shows LastCheckResult and LastException,
                // which come from the last URI tried and can differ from the result passed in.
                default:

                    frmUpdate.lblUpdateCheckResult.Text = "Could not check for product updates. See below for details.";
                    frmUpdate.lblNewVersion.Text = "unknown";
                    frmUpdate.webChangeLog.Navigate("about:blank");
                    if (frmUpdate.webChangeLog.Document != null)
                    {
                        frmUpdate.webChangeLog.Document.Write(String.Empty);
                    }
                    frmUpdate.webChangeLog.DocumentText = String.Format("Update check result: {0}\n\nPossible error details:{1}",
                        LastCheckResult, LastException);

                    break;
            }

            UpdateDialogResult messageBoxResult;
            // Which button returns which DialogResult is set inside FormUpdate; this only
            // translates the values, and any value not listed becomes DialogClosed.
            switch (frmUpdate.ShowDialog())
            {
                case DialogResult.Yes:
                    messageBoxResult = UpdateDialogResult.DownloadAndInstall;
                    break;
                case DialogResult.No:
                    messageBoxResult = UpdateDialogResult.Download;
                    break;
                case DialogResult.Ignore:
                    messageBoxResult = UpdateDialogResult.ShowChangelog;
                    break;
                case DialogResult.Retry:
                    messageBoxResult = UpdateDialogResult.SkipThisVersion;
                    break;
                case DialogResult.Cancel:
                    messageBoxResult = UpdateDialogResult.RemindLater;
                    break;
                default:
                    messageBoxResult = UpdateDialogResult.DialogClosed;
                    break;
            }

            return messageBoxResult;
        }

        #endregion

        /// <summary>
        /// See _showResultDialog.
        /// </summary>
        public UpdateDialogResult ShowUpdateCheckResultDialog(IWin32Window owner, UpdateCheckResult result, UpdateDialogParameters dialogParams)
        {
            // While a check or download runs no dialog is shown and DialogClosed is returned,
            // which a caller cannot tell apart from the user closing the dialog.
            if (!IsRunning)
                return _showResultDialog(owner, result, dialogParams);

            return UpdateDialogResult.DialogClosed;
        }
    }
}
