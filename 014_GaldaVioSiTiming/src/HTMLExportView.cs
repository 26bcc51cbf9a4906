/*
 * Builds the HTML results export screen and runs the export. The view holds one
 * CombinedEventControl and one EventControl per previous event, both derived from EventPanel.
 * UIToConfig turns their controls into an HTMLExportConfig and ConfigToUI turns one back, and
 * saved configurations are stored by name on the combined event. Visibility is recomputed by
 * ShowHide, which most checkboxes call through their ChangeDelegate, and Required flags follow
 * visibility so hidden fields do not block validation. WriteFiles hands DoExport to a background
 * process, which builds the files through HTMLExport and then either posts each file to the online
 * service or saves them to a folder and optionally sends that folder through the nested FTP class.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.HTMLExportConfig;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using HTMLExportConfig = GaldaVio.SiTimingBase.HTMLExportConfig;
using EligibilityConfig = GaldaVio.SiTimingBase.EligibilityConfig;

namespace GaldaVio.SiTiming
{
  public partial class HTMLExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
  {
    /// <summary>
    /// Wraps FtpWebRequest calls that upload a local folder and create or delete remote entries. No
    /// public operation throws for a failed request; each returns true or false. Messages from
    /// failed attempts build up in one list for the life of the instance and are read through
    /// Errors, so DoExport creates a fresh instance for each run.
    /// </summary>
    private class FTP
    {
      /// <summary>
      /// Number of attempts each operation makes before it gives up. A STOR that keeps failing with
      /// an ordinary error therefore adds three messages to Errors.
      /// </summary>
      private const int Retries = 3;

      private Base.Application application;
      private string server;
      private string username;
      private string password;
      private bool passive;
      /// <summary>
      /// Gets a message for every failed attempt, including attempts that a later retry recovered
      /// from, so a non-empty list does not by itself mean that an operation failed.
      /// </summary>
      private List<string> errors = new List<string>();

      public FTP(Base.Application application, string server, string username, string password, bool passive)
      {
        this.application = application;
        this.server = server;
        this.username = username;
        this.password = password;
        this.passive = passive;
      }

      /// <summary>
      /// Creates the remote directory, uploads each local file to remoteDirectory/name and, when
      /// recursive is set, repeats this for each subdirectory. A failed file does not stop the
      /// others; it only clears the returned flag, so one bad file out of ten still lets the other
      /// nine go and returns false.
      /// </summary>
      public bool UploadDirectory(string localDirectory, string remoteDirectory, bool recursive)
      {
        // The MKD result is not checked and does not affect the return value. Any MKD failure
        // messages still go into Errors, and the uploads are attempted either way.
        CreateDirectory(remoteDirectory);

        DirectoryInfo directoryInfo = new DirectoryInfo(localDirectory);

        // Only the files directly in this directory; subdirectories are handled further down, and
        // only when recursive is true.
        FileInfo[] files = directoryInfo.GetFiles();

        bool ok = true;

        foreach (FileInfo fileInfo in files)
        {
          if (fileInfo != null)
          {
            if (!UploadFile(fileInfo.FullName, remoteDirectory + "/" + fileInfo.Name))
            {
              ok = false;
            }
          }
        }

        if (recursive)
        {
          DirectoryInfo[] subDirectories = directoryInfo.GetDirectories();

          foreach (DirectoryInfo subDirectoryInfo in subDirectories)
          {
            // The remote child path copies the local folder name, so a local subfolder named y
            // maps to remoteDirectory/y.
            if (!UploadDirectory(subDirectoryInfo.FullName, remoteDirectory + "/" + subDirectoryInfo.Name, true))
            {
              ok = false;
            }
          }
        }

        return ok;
      }

      /// <summary>
      /// Streams the file with STOR, retrying up to Retries times until one attempt succeeds. An
      /// attempt counts as done once GetResponse returns after the whole file has been written. A
      /// failed attempt is either rescued by the listing check below or adds one message to Errors
      /// and the loop goes round again.
      /// </summary>
      public bool UploadFile(string localFileName, string remoteFileName)
      {
        bool ok = false;

        for (int tryUpload = 0; tryUpload < Retries && !ok; tryUpload++)
        {
          // Reset on each attempt, so the size compared in the listing check is the byte count
          // written by this attempt and not a total across retries.
          long byteSize = 0;

          try
          {
            FtpWebRequest request = CreateRequest("STOR", remoteFileName);

            FileInfo fileInfo = new FileInfo(localFileName);
            FileStream fileStream = fileInfo.OpenRead();
            Stream requestStream = request.GetRequestStream();
            // Copies in 1024-byte chunks. A 3000-byte file goes out as writes of 1024, 1024 and
            // 952 bytes, which leaves byteSize at 3000.
            byte[] buffer = new byte[1024];

            int read;

            while ((read = fileStream.Read(buffer, 0, buffer.Length)) > 0)
            {
              requestStream.Write(buffer, 0, read);

              byteSize += read;
            }

            fileStream.Close();
            requestStream.Close();

            // Completes the transfer. An error reply from the server shows up here as an exception
            // and is handled like any other failed attempt.
            request.GetResponse();

            ok = true;
          }
          catch (Exception e)
          {
            // occasional random failure means try again
            if (e.Message.EndsWith("The underlying connection was closed: An unexpected error occurred on a receive."))
            {
              // For this one receive error the file may already have arrived, so the parent
              // directory is listed and the attempt is accepted if a matching entry is found. The
              // listing path keeps the trailing slash: /results/index.html lists /results/.
              try
              {
                FtpWebRequest request = CreateRequest("LIST", remoteFileName.Substring(0, remoteFileName.Length - Path.GetFileName(remoteFileName).Length));
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());

                string line;

                while ((line = reader.ReadLine()) != null)
                {
                  // Splits on runs of spaces and looks only at lines with exactly four fields.
                  // Fields 0, 2 and 3 are compared and field 1 is ignored. A line with today's
                  // date, any second field, 2048 and index.html accepts an attempt that sent 2048
                  // bytes of index.html. A file name that contains a space gives more than four
                  // fields and never matches.
                  string[] fields = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                  if (fields.Length == 4)
                  {
                    if (fields[3] == Path.GetFileName(remoteFileName))
                    {
                      // The first field is parsed with en-US rules and must equal today's date,
                      // and the size must equal byteSize. If the name matches but the date or size
                      // differs, the search ends without accepting, and the attempt is recorded as
                      // failed and retried.
                      if (!(DateTime.Parse(fields[0], new CultureInfo("en-US")) == DateTime.Today && long.Parse(fields[2]) == byteSize))
                      {
                        break;
                      }

                      ok = true;

                      break;
                    }
                  }
                }

                reader.Close();
              }
              catch (Exception verify)
              {
                // A failure during the check is recorded but does not stop the retries. ok stays
                // false, so the original upload error is added as well.
                AddError("File verify on " + localFileName + " failed with error: " + verify.Message);
              }
            }

            if (!ok)
            {
              AddError("Upload of " + localFileName + " failed with error: " + e.Message);
            }
          }
        }

        // True only if some attempt succeeded or passed the listing check; Errors may still hold
        // messages from earlier attempts.
        return ok;
      }

      /// <summary>
      /// Sends MKD up to Retries times. Each failed attempt adds its own message, so a directory
      /// the server will not create leaves three entries in Errors.
      /// </summary>
      public bool CreateDirectory(string remoteDirectory)
      {
        bool ok = false;

        for (int tryCreate = 0; tryCreate < Retries && !ok; tryCreate++)
        {
          try
          {
            FtpWebRequest request = CreateRequest("MKD", remoteDirectory);

            request.GetResponse();

            ok = true;
          }
          catch (Exception e)
          {
            AddError("Create directory " + remoteDirectory + " failed with error: " + e.Message);
          }
        }

        return ok;
      }

      /// <summary>
      /// DELE on one remote path, with the same retry and error pattern as CreateDirectory.
      /// </summary>
      public bool DeleteFile(string remoteFileName)
      {
        bool ok = false;

        for (int tryUpload = 0; tryUpload < Retries && !ok; tryUpload++)
        {
          try
          {
            FtpWebRequest request = CreateRequest("DELE", remoteFileName);

            request.GetResponse();

            ok = true;
          }
          catch (Exception e)
          {
            AddError("Delete of " + remoteFileName + " failed with error: " + e.Message);
          }
        }

        return ok;
      }

      /// <summary>
      /// Removes a remote tree. It lists the directory with retries, deletes each entry (recursing
      /// into subdirectories) and only then sends RMD. If the listing never succeeds, nothing is
      /// deleted and false is returned.
      /// </summary>
      public bool DeleteDirectory(string remoteDirectory)
      {
        bool ok = false;

        List<string> lines = new List<string>();

        for (int tryUpload = 0; tryUpload < Retries && !ok; tryUpload++)
        {
          try
          {
            FtpWebRequest request = CreateRequest("LIST", remoteDirectory);
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            StreamReader reader = new StreamReader(response.GetResponseStream());

            string line;

            while ((line = reader.ReadLine()) != null)
            {
              lines.Add(line);
            }

            reader.Close();

            ok = true;
          }
          catch (Exception e)
          {
            AddError("Delete of " + remoteDirectory + " failed with error: " + e.Message);
          }
        }

        if (ok)
        {
          bool subDirectoryOk = true;

          foreach (string line in lines)
          {
            // Each listing line is classified by its first character: a leading d is treated as a
            // subdirectory and recursed into, and anything else is deleted as a file. The entry
            // name is read from character 55 onward, so this depends on a fixed-column listing
            // layout.
            if (line.Substring(0, 1) == "d")
            {
              if (!DeleteDirectory(remoteDirectory + "/" + line.Substring(55)))
              {
                subDirectoryOk = false;
              }
            }
            else
            {
              if (!DeleteFile(remoteDirectory + "/" + line.Substring(55)))
              {
                subDirectoryOk = false;
              }
            }
          }

          // RMD is sent only when every child deletion reported success. ok is reset first, so
          // from here the return value reflects the RMD attempts.
          if (subDirectoryOk)
          {
            ok = false;

            for (int tryUpload = 0; tryUpload < Retries && !ok; tryUpload++)
            {
              try
              {
                FtpWebRequest request = CreateRequest("RMD", remoteDirectory);

                request.GetResponse();

                ok = true;
              }
              catch (Exception e)
              {
                AddError("Delete of " + remoteDirectory + " failed with error: " + e.Message);
              }
            }
          }
        }

        return ok;
      }

      /// <summary>
      /// Returns a copy, so callers can enumerate it while the instance keeps adding messages.
      /// </summary>
      public string[] Errors
      {
        get { return errors.ToArray(); }
      }

      private void AddError(string error)
      {
        errors.Add(error);
      }

      private void AddStructuredError(string task, Exception e)
      {
        errors.Add(task + " failed with error: " + application.ExceptionMessage(e));
      }

      /// <summary>
      /// Builds a request for one command. Server and path are joined with no separator, so
      /// remotePath must start with a slash to form its own path segment. KeepAlive is off, so each
      /// command uses its own connection and nothing carries over between requests. Binary mode
      /// sends file bytes unchanged, and no proxy is used.
      /// </summary>
      private FtpWebRequest CreateRequest(string method, string remotePath)
      {
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + server + remotePath);

        request.Method = method;
        request.Credentials = new NetworkCredential(username, password);
        request.EnableSsl = false;
        request.Proxy = null;
        request.UseBinary = true;
        request.UsePassive = passive;
        request.KeepAlive = false;

        return request;
      }
    }

    /// <summary>
    /// Editable list of external links, each with a name, a URL and an export flag, plus an Add
    /// button. Rows are never taken out of the list: Remove only marks a row inactive, and Add
    /// reactivates the first inactive row before it builds a new one. The set of controls therefore
    /// only grows, and only active rows reach the config.
    /// </summary>
    class LinkToControl : LayoutPanel
    {
      private class Row
      {
        private HTMLExportView view;
        /// <summary>
        /// Whether the row belongs to the current list. When false the row is hidden and UIToConfig
        /// skips it.
        /// </summary>
        private bool active;
        private TextBoxText name;
        private TextBoxText url;
        private CheckBox export;
        private Button remove;

        public Row(HTMLExportView view, LayoutBase layoutBase)
        {
          this.view = view;

          LayoutPanel layoutPanel = new LayoutPanel(layoutBase, true);

          name = new TextBoxText(layoutPanel);
          name.Label = "External Link Name/URL";
          name.Required = false;

          url = new TextBoxText(layoutPanel);
          url.Required = false;

          export = new CheckBox(layoutPanel);
          export.Text = "Export?";

          remove = new Button(layoutPanel);
          remove.Text = "Remove";
          remove.SetImage("Minus.gif");
          remove.ClickDelegate = Remove;
        }

        /// <summary>
        /// Does not clear the fields. The old text stays and comes back if Add later reactivates
        /// this row. The whole view's ShowHide runs so the row and the Add caption update together.
        /// </summary>
        private void Remove()
        {
          active = false;

          view.ShowHide();
        }

        public HTMLExportLinkTo UIToConfig()
        {
          return new HTMLExportLinkTo()
          {
            Name = name.Value,
            URL = url.Value,
            Export = export.Value
          };
        }

        /// <summary>
        /// A null config clears the name and URL but leaves the export checkbox as it was.
        /// </summary>
        public void ConfigToUI(HTMLExportLinkTo config)
        {
          if (config != null)
          {
            name.Value = config.Name;
            url.Value = config.URL;
            export.Value = config.Export;
          }
          else
          {
            name.Clear();
            url.Clear();
          }
        }

        public bool Active
        {
          get { return active; }
          // Activating a row always ticks Export, so a newly added link is exported by default.
          // ConfigToUI sets Active first and only then overwrites Export with the stored value,
          // which keeps the saved choice.
          set
          {
            active = value;

            if (value)
            {
              export.Value = true;
            }
          }
        }

        /// <summary>
        /// Required follows visibility, so inactive or hidden rows do not fail validation on their
        /// empty fields.
        /// </summary>
        public void ShowHide(bool containerVisible)
        {
          name.Visible = containerVisible && active;
          name.Required = containerVisible && active;
          url.Visible = containerVisible && active;
          url.Required = containerVisible && active;
          export.Visible = containerVisible && active;
          remove.Visible = containerVisible && active;
        }

        public bool Enabled
        {
          set
          {
            name.Enabled = value;
            url.Enabled = value;
            export.Enabled = value;
            remove.Enabled = value;
          }
        }
      }

      private HTMLExportView view;
      private LayoutPanel rowsPanel;
      private List<Row> rows;
      private Button add;

      public LinkToControl(HTMLExportView view, LayoutBase layoutBase) : base(layoutBase, false)
      {
        this.view = view;

        rowsPanel = new LayoutPanel(this, false);
        rows = new List<Row>();

        add = new Button(this);
        add.SetImage("Plus.gif");
        add.ClickDelegate = Add;
      }

      /// <summary>
      /// Runs inside RedrawSmoothly so the row change and the ShowHide that follows are drawn
      /// together. With rows [active, inactive, active], pressing Add reactivates the second row;
      /// only when every row is active is a fourth row built.
      /// </summary>
      private void Add()
      {
        view.RedrawSmoothly(delegate ()
        {
          bool ok = false;

          foreach (Row row in rows)
          {
            if (!row.Active)
            {
              row.Active = true;

              view.ShowHide();

              ok = true;

              break;
            }
          }

          if (!ok)
          {
            Row row = new Row(view, rowsPanel);

            rows.Add(row);

            row.Active = true;

            view.ShowHide();
          }
        });
      }

      /// <summary>
      /// Deactivates every row without clearing its text, so the list starts empty when the view
      /// opens, before any saved config is applied.
      /// </summary>
      public void Configure()
      {
        foreach (Row row in rows)
        {
          row.Active = false;
        }
      }

      /// <summary>
      /// Returns null rather than an empty array when no row is active, so an unused link list is
      /// left out of the config.
      /// </summary>
      public HTMLExportConfig.HTMLExportLinkTo[] UIToConfig()
      {
        List<HTMLExportConfig.HTMLExportLinkTo> configs = new List<HTMLExportConfig.HTMLExportLinkTo>();

        foreach (Row row in rows)
        {
          if (row.Active)
          {
            configs.Add(row.UIToConfig());
          }
        }

        if (configs.Count == 0)
        {
          return null;
        }

        return configs.ToArray();
      }

      /// <summary>
      /// Makes the active rows match the config one to one. With 3 existing rows and a config of 1
      /// link, row 0 is activated and filled, and rows 1 and 2 are deactivated and cleared. With 0
      /// rows and 2 links, two rows are created. A null config deactivates and clears every row.
      /// </summary>
      public void ConfigToUI(HTMLExportConfig.HTMLExportLinkTo[] config)
      {
        if (config == null)
        {
          foreach (Row row in rows)
          {
            row.Active = false;

            row.ConfigToUI(null);
          }
        }
        else
        {
          for (int i = 0; i < config.Length; i++)
          {
            if (rows.Count == i)
            {
              // A row is appended only when the index reaches the current count, so existing rows
              // are reused in order before any new one is built.
              rows.Add(new Row(view, rowsPanel));
            }

            rows[i].Active = true;

            rows[i].ConfigToUI(config[i]);
          }

          for (int i = config.Length; i < rows.Count; i++)
          {
            rows[i].Active = false;

            rows[i].ConfigToUI(null);
          }
        }
      }

      /// <summary>
      /// Rows and the Add button show only when the container is visible. The border and the short
      /// Add caption depend on whether any row is active, so an empty list shows a single Add
      /// External Link button with no border.
      /// </summary>
      public void ShowHide(bool containerVisible)
      {
        bool any = false;

        foreach (Row row in rows)
        {
          row.ShowHide(containerVisible);

          if (row.Active)
          {
            any = true;
          }
        }

        add.Visible = containerVisible;

        add.Text = any ? "Add" : "Add External Link";

        Border = any;
      }

      public bool Enabled
      {
        set
        {
          foreach (Row row in rows)
          {
            row.Enabled = value;
          }

          add.Enabled = value;
        }
      }
    }

    /// <summary>
    /// Shared base for the combined-event panel and the per-event panels. It owns the include
    /// checkbox, the results and series options and a link list, and it defines IsSelected, which
    /// the view and the subclasses use to gate everything else. Subclasses build their own controls
    /// in CreateOtherControls, which the base constructor calls. They must call
    /// CreateResultsControls and CreateSeriesControls there, because ShowHide, Enabled and the
    /// config methods use those fields without null checks.
    /// </summary>
    private abstract class EventPanel
    {
      /// <summary>
      /// Extra options (handicap, category, eligibility) placed under one class or course list. Its
      /// controls go straight into the owning panel's layout when it is constructed, so building it
      /// right after its list puts it directly beneath that list. Configure must run before
      /// ShowHide so the category caption and the eligibility choices match the current combined
      /// event.
      /// </summary>
      protected class CourseClassResultsControl
      {
        private EventPanel eventPanel;
        private CheckBox handicapResults;
        private CheckBox categoryResults;
        private CheckBoxList<EligibilityConfig.EligibilityField> eligibility;
        private CheckBox eligibilityInclude;

        public CourseClassResultsControl(EventPanel eventPanel)
        {
          this.eventPanel = eventPanel;

          handicapResults = new CheckBox(eventPanel.layoutPanel);
          handicapResults.Text = "Handicap Results";

          categoryResults = new CheckBox(eventPanel.layoutPanel);

          LayoutPanel innerLayoutPanel = new LayoutPanel(eventPanel.layoutPanel, true);

          eligibility = new CheckBoxList<EligibilityConfig.EligibilityField>(innerLayoutPanel, CheckBoxListStyle.Vertical);
          eligibility.Label = "Eligibility";

          eligibilityInclude = new CheckBox(innerLayoutPanel);
          eligibilityInclude.Text = "including ineligible as n/c";
        }

        /// <summary>
        /// The category checkbox takes its caption from the combined event's category type. With no
        /// category type, the caption keeps whatever it had before.
        /// </summary>
        public void Configure()
        {
          CombinedEvent combinedEvent = eventPanel.View.DataTableCacheGet.Event.CombinedEvent;

          if (combinedEvent.CategoryType != null)
          {
            categoryResults.Text = combinedEvent.CategoryType.Label;
          }

          eligibility.SetDataDirect(combinedEvent.Eligibility);
        }

        /// <summary>
        /// Each option shows only when the owner asks for it and the event supports it. The
        /// include-ineligible box follows the eligibility list, so both hide when there are no
        /// eligibility fields.
        /// </summary>
        public void ShowHide(bool containerVisible)
        {
          handicapResults.Visible = containerVisible && HandicapResultsApply;
          categoryResults.Visible = containerVisible && CategoryResultsApply;
          eligibility.Visible = containerVisible && eligibility.Count > 0;
          eligibilityInclude.Visible = eligibility.Visible;
        }

        public bool Enabled
        {
          set
          {
            handicapResults.Enabled = value;
            categoryResults.Enabled = value;
            eligibility.Enabled = value;
            eligibilityInclude.Enabled = value;
          }
        }

        private bool HandicapResultsApply
        {
          get
          {
            return eventPanel.View.DataTableCacheGet.Event.CombinedEvent.AnyGotHandicapTypeConfig;
          }
        }

        /// <summary>
        /// Needs both a category type and a category results type. A category type with no results
        /// type hides the option, and UIToConfig then writes false.
        /// </summary>
        private bool CategoryResultsApply
        {
          get
          {
            CombinedEvent combinedEvent = eventPanel.View.DataTableCacheGet.Event.CombinedEvent;

            if (combinedEvent.CategoryType != null)
            {
              return combinedEvent.CategoryResultsType.HasValue;
            }

            return false;
          }
        }

        /// <summary>
        /// Options that do not apply are written as false whatever the checkbox says, so ticks left
        /// over from another event are not saved. Eligibility settings are created only when at
        /// least one field is ticked; otherwise the property stays unset.
        /// </summary>
        public HTMLExportCourseClassSettings UIToConfig()
        {
          HTMLExportCourseClassSettings config = new HTMLExportCourseClassSettings();

          config.HandicapResults = HandicapResultsApply && handicapResults.Value;
          config.CategoryResults = CategoryResultsApply && categoryResults.Value;

          EligibilityConfig.EligibilityField[] eligibilityFields = eligibility.Value;

          if (eligibilityFields.Length > 0)
          {
            config.HTMLExportEligibilitySettings = new HTMLExportEligibilitySettings();
            config.HTMLExportEligibilitySettings.IncludeNonEligibleAsNonComp = eligibilityInclude.Value;
            config.HTMLExportEligibilitySettings.HTMLExportNamedItem = HTMLExport.NamedItemsToConfig(eligibilityFields);
          }

          return config;
        }

        /// <summary>
        /// Handicap and category ticks are restored as stored, and the visibility rules decide
        /// later whether they show. When no eligibility settings were saved, the eligibility ticks
        /// and the include box keep their current state.
        /// </summary>
        public void ConfigToUI(HTMLExportCourseClassSettings config)
        {
          handicapResults.Value = config.HandicapResults;
          categoryResults.Value = config.CategoryResults;

          if (config.HTMLExportEligibilitySettings != null)
          {
            eligibilityInclude.Value = config.HTMLExportEligibilitySettings.IncludeNonEligibleAsNonComp;
            eventPanel.View.ConfigToUINamedItems(config.HTMLExportEligibilitySettings.HTMLExportNamedItem, eligibility);
          }
        }
      }

      private HTMLExportView view;
      private LayoutPanel layoutPanel;
      /// <summary>
      /// True for the combined-event panel. It changes the captions, the certificate check and
      /// which series results apply.
      /// </summary>
      private bool isCombinedEvent;
      /// <summary>
      /// Recomputed in Configure. Together with canDoPhotos it decides whether the URL boxes are
      /// shown and whether their text is saved.
      /// </summary>
      private bool canDoCertificate;
      private bool canDoPhotos;
      private CheckBox include;
      private CheckBox simpleResults;
      private CheckBox resultsPdf;
      private TextBoxText certificateURL;
      private TextBoxText photosURL;
      private CheckBox series;
      private CheckBox seriesHideMembershipNumbers;
      private CheckBoxList<ISeriesResultCalculatorClass> seriesClasses;
      private LinkToControl linkToControl;
      private Label blankLine;

      /// <summary>
      /// CreateOtherControls runs from here, before the subclass constructor body and before the
      /// link list exists. Subclass controls are therefore laid out between the include checkbox
      /// and the link list, and subclass creation code cannot use linkToControl. The blank label
      /// goes on the outer layout, after this panel.
      /// </summary>
      public EventPanel(HTMLExportView view, LayoutBase layoutBase, bool isCombinedEvent)
      {
        this.view = view;

        layoutPanel = new LayoutPanel(layoutBase, false);

        this.isCombinedEvent = isCombinedEvent;

        include = new CheckBox(layoutPanel);
        include.TitleFont = true;
        include.ChangeDelegate = view.ShowHide;

        CreateOtherControls(layoutPanel);

        linkToControl = new LinkToControl(view, layoutPanel);
        blankLine = new Label(layoutBase);
      }

      protected HTMLExportView View
      {
        get { return view; }
      }

      protected abstract void CreateOtherControls(LayoutBase layoutBase);

      /// <summary>
      /// The Results checkbox and the PDF option share an inner panel, while the certificate and
      /// photo URLs sit on the panel itself. Ticking Results reruns the view's ShowHide because
      /// many options depend on it.
      /// </summary>
      protected void CreateResultsControls()
      {
        LayoutPanel innerLayoutPanel = new LayoutPanel(layoutPanel, true);

        simpleResults = new CheckBox(innerLayoutPanel);
        simpleResults.Text = isCombinedEvent ? "Combined Results" : "Results";
        simpleResults.ChangeDelegate = View.ShowHide;

        resultsPdf = new CheckBox(innerLayoutPanel);
        resultsPdf.Text = "Results PDF";

        certificateURL = new TextBoxText(layoutPanel);
        certificateURL.Label = "Certificate URL";
        certificateURL.Required = false;

        photosURL = new TextBoxText(layoutPanel);
        photosURL.Label = "Photos URL";
        photosURL.Required = false;
      }

      /// <summary>
      /// The series tick and the hide-membership option share an inner panel, and the class list
      /// goes below them. Ticking series reruns ShowHide so the list appears.
      /// </summary>
      protected void CreateSeriesControls()
      {
        LayoutPanel innerLayoutPanel = new LayoutPanel(layoutPanel, true);

        series = new CheckBox(innerLayoutPanel);
        series.Text = "Series Results";
        series.ChangeDelegate = View.ShowHide;

        seriesHideMembershipNumbers = new CheckBox(innerLayoutPanel);
        seriesHideMembershipNumbers.Text = "Hide membership numbers?";

        seriesClasses = new CheckBoxList<ISeriesResultCalculatorClass>(layoutPanel, CheckBoxListStyle.Vertical);
        seriesClasses.Label = "Series Classes";
      }

      /// <summary>
      /// Resets the panel for an event, which may be null for a spare per-event panel. Certificates
      /// need a certificate layout whose combined flag matches this panel. Photos need bib numbers,
      /// checked on the combined event for the combined panel. Include and hide-membership default
      /// to ticked, the series class list is rebuilt and the link rows are deactivated.
      /// </summary>
      protected void Configure(Event eventObj)
      {
        canDoCertificate = eventObj != null && eventObj.CertificateLayout != null && eventObj.CertificateLayout.CombinedEvent == isCombinedEvent;
        canDoPhotos = eventObj != null && (isCombinedEvent ? eventObj.CombinedEvent.BibNumberApplies(true) : eventObj.BibNumberApplies(true));

        if (eventObj != null)
        {
          if (isCombinedEvent)
          {
            include.Text = "Combined Event";
          }
          else
          {
            include.Text = eventObj.Name;
          }
        }

        include.Value = true;
        seriesHideMembershipNumbers.Value = true;

        ISeriesResultCalculatorClass[] seriesResultCalculatorClasses = new ISeriesResultCalculatorClass[0];

        // Series classes are offered only when the series calculator uses the same kind of result
        // as this panel (combined or single), its configuration has no errors, and this event is
        // one of its events. Otherwise the list stays empty and CanDoSeries hides the series
        // options.
        if (eventObj != null && eventObj.CanDoSeriesResults && isCombinedEvent == SeriesResultCalculator.UseCombinedEventResult(view.Application, eventObj))
        {
          SeriesResultCalculator seriesResultCalculator = new SeriesResultCalculator(view.Application, eventObj);

          if (seriesResultCalculator.ConfigErrors.Length == 0)
          {
            for (int i = 0; i < seriesResultCalculator.Events.Length; i++)
            {
              if (seriesResultCalculator.Events[i] == eventObj)
              {
                seriesResultCalculatorClasses = seriesResultCalculator.Classes;
                break;
              }
            }
          }
        }

        List<CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData> data = new List<CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData>();

        foreach (ISeriesResultCalculatorClass seriesResultCalculatorClass in seriesResultCalculatorClasses)
        {
          data.Add(new CheckBoxList<ISeriesResultCalculatorClass>.CheckBoxListData(seriesResultCalculatorClass.Name, seriesResultCalculatorClass, false));
        }

        seriesClasses.Data = data.ToArray();

        linkToControl.Configure();
      }

      protected abstract bool ShowControl { get; }

      public bool IsSelected
      {
        get
        {
          // A panel with nothing to show is never selected. When the include box is not shown, as
          // for a single event, the panel counts as selected with no tick needed; otherwise the
          // tick decides.
          return ShowControl && (!ShowInclude || include.Value);
        }
      }

      /// <summary>
      /// The per-event panel overrides this to turn ordinary results off while interim relay
      /// results are chosen.
      /// </summary>
      protected virtual bool CanShowResults
      {
        get { return IsSelected; }
      }

      private bool ShowInclude
      {
        get
        {
          // The include box appears only when the combined event holds more than one event.
          return ShowControl && !view.DataTableCacheGet.Event.CombinedEvent.IsSingleEvent;
        }
      }

      private bool CanDoSeries
      {
        get { return seriesClasses.Count > 0; }
      }

      /// <summary>
      /// The gate for most results options: the panel must allow results and Results must be
      /// ticked.
      /// </summary>
      protected bool SimpleResults
      {
        get { return CanShowResults && simpleResults.Value; }
      }

      public virtual void ShowHide()
      {
        include.Visible = ShowInclude;

        // The border groups the panel when it is selected and the combined event has several
        // events or combined results are available.
        layoutPanel.Border = IsSelected && (!view.DataTableCacheGet.Event.CombinedEvent.IsSingleEvent || CombinedEventClass.CombinedResultsAvailable(view.DataTableCacheGet.Event));

        simpleResults.Visible = CanShowResults;
        // The PDF option is hidden for relays. The certificate URL also needs the online results
        // product licence, and photos need bib numbers.
        resultsPdf.Visible = SimpleResults && !view.DataTableCacheGet.Event.CombinedEvent.IsRelay;
        certificateURL.Visible = SimpleResults && view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.OnlineResults) && canDoCertificate;
        photosURL.Visible = SimpleResults && canDoPhotos;
        series.Visible = IsSelected && CanDoSeries;
        seriesHideMembershipNumbers.Visible = IsSelected && CanDoSeries && series.Value;
        seriesClasses.Visible = IsSelected && CanDoSeries && series.Value;
        linkToControl.ShowHide(IsSelected);
        blankLine.Visible = IsSelected;
      }

      public virtual bool Enabled
      {
        set
        {
          include.Enabled = value;
          simpleResults.Enabled = value;
          resultsPdf.Enabled = value;
          certificateURL.Enabled = value;
          photosURL.Enabled = value;
          series.Enabled = value;
          seriesHideMembershipNumbers.Enabled = value;
          linkToControl.Enabled = value;
        }
      }

      protected void ConfigToUISelected(bool selected)
      {
        include.Value = selected;
      }

      /// <summary>
      /// Returns null when results are off, which is how the config records an unticked Results
      /// box; ConfigToUIResultsSettings reverses this by setting Results from whether the object is
      /// null. URLs are saved only where the event can use them, so a certificate URL typed while
      /// another event was loaded is dropped.
      /// </summary>
      protected HTMLExportResultSettings UIToConfigResultsSettings()
      {
        if (!SimpleResults)
        {
          return null;
        }
        
        HTMLExportResultSettings config = new HTMLExportResultSettings();

        config.ResultsPDF = resultsPdf.Value;

        if (canDoCertificate)
        {
          config.CertificateURL = certificateURL.Value;
        }

        if (canDoPhotos)
        {
          config.PhotosURL = photosURL.Value;
        }

        return config;
      }

      /// <summary>
      /// A null URL leaves its text box unchanged, so text typed earlier can stay on screen even
      /// though the loaded config had no URL.
      /// </summary>
      protected void ConfigToUIResultsSettings(HTMLExportResultSettings resultsConfig)
      {
        simpleResults.Value = resultsConfig != null;

        if (resultsConfig != null)
        {
          resultsPdf.Value = resultsConfig.ResultsPDF;

          if (resultsConfig.CertificateURL != null)
          {
            certificateURL.Value = resultsConfig.CertificateURL;
          }

          if (resultsConfig.PhotosURL != null)
          {
            photosURL.Value = resultsConfig.PhotosURL;
          }
        }
      }

      /// <summary>
      /// Null when series results are unavailable or unticked. Otherwise the ticked classes are
      /// stored by name.
      /// </summary>
      protected HTMLExportSeries UIToConfigSeries()
      {
        if (!CanDoSeries || !series.Value)
        {
          return null;
        }

        return new HTMLExportSeries()
        {
          HideMembershipNumbers = seriesHideMembershipNumbers.Value,
          SeriesClasses = HTMLExport.NamedItemsToConfig(seriesClasses.Value)
        };
      }

      /// <summary>
      /// With no series config, the hide option goes back to its default of ticked and the class
      /// ticks are left as they were.
      /// </summary>
      protected void ConfigToUISeries(HTMLExportSeries seriesConfig)
      {
        series.Value = seriesConfig != null;
        seriesHideMembershipNumbers.Value = seriesConfig == null || seriesConfig.HideMembershipNumbers;

        if (seriesConfig != null)
        {
          view.ConfigToUINamedItems(seriesConfig.SeriesClasses, seriesClasses);
        }
      }

      protected HTMLExportLinkTo[] UIToConfigLinkTo()
      {
        return linkToControl.UIToConfig();
      }

      protected void ConfigToUILinkTo(HTMLExportLinkTo[] config)
      {
        linkToControl.ConfigToUI(config);
      }
    }

    /// <summary>
    /// Panel for results across the whole combined event. It adds lists of combined classes and
    /// combined courses, each followed by its own extra-options control, and saves them into
    /// HTMLExportCombinedEvent.
    /// </summary>
    private class CombinedEventControl : EventPanel
    {
      private CheckBoxList<CombinedEventClass> combinedEventClasses;
      private EventPanel.CourseClassResultsControl combinedEventClassesResultsControl;
      private CheckBoxList<CombinedEventClass> combinedEventCourses;
      private EventPanel.CourseClassResultsControl combinedEventCoursesResultsControl;

      /// <summary>
      /// The view is both the owner and the layout, so this panel sits directly on the view, ahead
      /// of the per-event panels.
      /// </summary>
      public CombinedEventControl(HTMLExportView view) : base(view, view, true)
      {
      }

      /// <summary>
      /// Creation order is layout order: results and series options first, then the class list with
      /// its options beneath it, then the course list with its options beneath it.
      /// </summary>
      protected override void CreateOtherControls(LayoutBase layoutBase)
      {
        CreateResultsControls();
        CreateSeriesControls();

        combinedEventClasses = new CheckBoxList<CombinedEventClass>(layoutBase, CheckBoxListStyle.Vertical);
        combinedEventClasses.Label = "Combined Event Classes";
        combinedEventClasses.ChangeDelegate = View.ShowHide;

        combinedEventClassesResultsControl = new EventPanel.CourseClassResultsControl(this);

        combinedEventCourses = new CheckBoxList<CombinedEventClass>(layoutBase, CheckBoxListStyle.Vertical);
        combinedEventCourses.Label = "Combined Event Courses";
        combinedEventCourses.ChangeDelegate = View.ShowHide;

        combinedEventCoursesResultsControl = new EventPanel.CourseClassResultsControl(this);
      }

      /// <summary>
      /// Rebuilds both lists for the current event, using only the ReturnValue part of each result.
      /// Classes are listed only when AnyTrueClasses reports real classes among the entries;
      /// otherwise the class list stays empty and hidden. Courses are always listed.
      /// </summary>
      public void Configure()
      {
        Event eventObj = View.DataTableCacheGet.Event;

        Configure(eventObj);

        List<CheckBoxList<CombinedEventClass>.CheckBoxListData> data = new List<CheckBoxList<CombinedEventClass>.CheckBoxListData>();

        ReturnValueWithErrors<CombinedEventClass> combinedEventClassesResult = CombinedEventClass.GetCoursesClassesForResults(eventObj, false);

        CombinedEventClass[] combinedEventClassesObj = combinedEventClassesResult.ReturnValue;

        if (CombinedEventClass.AnyTrueClasses(combinedEventClassesObj))
        {
          foreach (CombinedEventClass combinedEventClass in combinedEventClassesObj)
          {
            data.Add(new CheckBoxList<CombinedEventClass>.CheckBoxListData(combinedEventClass.Name, combinedEventClass, false));
          }
        }

        combinedEventClasses.Data = data.ToArray();

        combinedEventClassesResultsControl.Configure();

        {
          List<CheckBoxList<CombinedEventClass>.CheckBoxListData> data2 = new List<CheckBoxList<CombinedEventClass>.CheckBoxListData>();

          ReturnValueWithErrors<CombinedEventClass> combinedEventCoursesResult = CombinedEventClass.GetCoursesClassesForResults(eventObj, true);

          CombinedEventClass[] combinedEventCoursesList = combinedEventCoursesResult.ReturnValue;

          foreach (CombinedEventClass combinedEventClass in combinedEventCoursesList)
          {
            data2.Add(new CheckBoxList<CombinedEventClass>.CheckBoxListData(combinedEventClass.Name, combinedEventClass, false));
          }

          combinedEventCourses.Data = data2.ToArray();

          combinedEventCoursesResultsControl.Configure();
        }
      }

      protected override bool ShowControl
      {
        get
        {
          return CombinedEventClass.CombinedResultsAvailable(View.DataTableCacheGet.Event);
        }
      }

      /// <summary>
      /// A list shows only with results on and at least one entry in it. Its extra-options control
      /// shows only once at least one entry in that list is ticked.
      /// </summary>
      public override void ShowHide()
      {
        base.ShowHide();

        combinedEventClasses.Visible = IsSelected && SimpleResults && combinedEventClasses.Count > 0;
        combinedEventClassesResultsControl.ShowHide(combinedEventClasses.Visible && SimpleResults && combinedEventClasses.Value.Length > 0);
        combinedEventCourses.Visible = IsSelected && SimpleResults && combinedEventCourses.Count > 0;
        combinedEventCoursesResultsControl.ShowHide(combinedEventCourses.Visible && SimpleResults && combinedEventCourses.Value.Length > 0);
      }

      public override bool Enabled
      {
        set
        {
          base.Enabled = value;
          combinedEventClasses.Enabled = value;
          combinedEventClassesResultsControl.Enabled = value;
          combinedEventCourses.Enabled = value;
          combinedEventCoursesResultsControl.Enabled = value;
        }
      }

      /// <summary>
      /// Classes and courses are saved only when their lists are visible, so this depends on
      /// ShowHide having run for the current state. A list hidden because results are off saves
      /// neither names nor options. Settings is always created, even when every part inside it is
      /// null.
      /// </summary>
      public HTMLExportCombinedEvent UIToConfig()
      {
        HTMLExportCombinedEvent config = new HTMLExportCombinedEvent();

        config.Settings = new HTMLExportCombinedEventSettings();
        config.Settings.HTMLExportResultSettings = UIToConfigResultsSettings();
        config.Settings.HTMLExportLinkTo = UIToConfigLinkTo();

        if (combinedEventClasses.Visible)
        {
          config.Classes = HTMLExport.NamedItemsToConfig(combinedEventClasses.Value);

          if (SimpleResults)
          {
            config.Settings.ClassSettings = new HTMLExportCombinedEventSettingsClassSettings();
            config.Settings.ClassSettings.HTMLExportCourseClassSettings = combinedEventClassesResultsControl.UIToConfig();
          }
        }

        if (combinedEventCourses.Visible)
        {
          config.Courses = HTMLExport.NamedItemsToConfig(combinedEventCourses.Value);

          if (SimpleResults)
          {
            config.Settings.CourseSettings = new HTMLExportCombinedEventSettingsCourseSettings();
            config.Settings.CourseSettings.HTMLExportCourseClassSettings = combinedEventCoursesResultsControl.UIToConfig();
          }
        }

        config.HTMLExportSeries = UIToConfigSeries();

        return config;
      }

      /// <summary>
      /// A null config deselects the panel and leaves the other controls as they were. Otherwise
      /// Settings must be present, which UIToConfig always makes sure of. Named ticks are restored
      /// before each extra-options control.
      /// </summary>
      public void ConfigToUI(HTMLExportCombinedEvent combinedEventConfig)
      {
        ConfigToUISelected(combinedEventConfig != null);

        if (combinedEventConfig != null)
        {
          ConfigToUIResultsSettings(combinedEventConfig.Settings.HTMLExportResultSettings);
          ConfigToUILinkTo(combinedEventConfig.Settings.HTMLExportLinkTo);
          View.ConfigToUINamedItems(combinedEventConfig.Classes, combinedEventClasses);

          if (combinedEventConfig.Settings.ClassSettings != null)
          {
            combinedEventClassesResultsControl.ConfigToUI(combinedEventConfig.Settings.ClassSettings.HTMLExportCourseClassSettings);
          }

          View.ConfigToUINamedItems(combinedEventConfig.Courses, combinedEventCourses);

          if (combinedEventConfig.Settings.CourseSettings != null)
          {
            combinedEventCoursesResultsControl.ConfigToUI(combinedEventConfig.Settings.CourseSettings.HTMLExportCourseClassSettings);
          }

          ConfigToUISeries(combinedEventConfig.HTMLExportSeries);
        }
      }
    }

    /// <summary>
    /// Panel for one previous event of the combined event, or a hidden spare when its event is
    /// null. SetEvent scans the event's courses to find which optional outputs exist and rebuilds
    /// the relay, class, course and trophy lists. ShowHide then shows options only where those
    /// results allow. UIToConfig and ConfigToUI map the controls to an HTMLExportEvent, which the
    /// view matches to panels by CombinedEventOrder.
    /// </summary>
    private class EventControl : EventPanel
    {
      /// <summary>
      /// One user-defined leg with a description. Rows are reused in the same way as link rows, and
      /// Remove only deactivates a row.
      /// </summary>
      class SingleLegTimeRow
      {
        private EventControl eventControl;
        private bool active;
        private SingleLegTimeControl singleLegTimeControl;
        private TextBoxText description;
        private Button remove;

        public SingleLegTimeRow(EventControl eventControl)
        {
          this.eventControl = eventControl;

          singleLegTimeControl = new SingleLegTimeControl(eventControl.singleLegTimeRowsPanel, true);

          LayoutPanel layoutPanel = new LayoutPanel(eventControl.singleLegTimeRowsPanel, true);

          description = new TextBoxText(layoutPanel);
          description.Label = "Description";
          description.Required = false;

          remove = new Button(layoutPanel);
          remove.Text = "Remove";
          remove.SetImage("Minus.gif");
          remove.ClickDelegate = Remove;
        }

        private void Remove()
        {
          active = false;

          eventControl.View.ShowHide();
        }

        public bool Active
        {
          get { return active; }
          set { active = value; }
        }

        public void ShowHide(bool containerVisible)
        {
          singleLegTimeControl.Visible = containerVisible && Active;
          // Required follows visibility, so inactive rows skip validation.
          singleLegTimeControl.Required = containerVisible && Active;
          description.Visible = containerVisible && Active;
          remove.Visible = containerVisible && Active;
        }

        public bool Enabled
        {
          set
          {
            singleLegTimeControl.Enabled = value;
            description.Enabled = value;
            remove.Enabled = value;
          }
        }

        /// <summary>
        /// Delegates to the leg control. The panel calls this only for active rows of selected
        /// panels.
        /// </summary>
        public bool ExtraValidation()
        {
          return singleLegTimeControl.ExtraValidation();
        }

        /// <summary>
        /// Stores the leg as one flat list of published codes: from-codes with IsTo false, then
        /// to-codes with IsTo true. HTMLExport.LegFromConfig turns the list back into a leg on
        /// load. A leg from 31 to 45 becomes two entries, 31 with IsTo false and 45 with IsTo true.
        /// </summary>
        public HTMLExportEventSingleLegTime UIToConfig()
        {
          HTMLExportEventSingleLegTime config = new HTMLExportEventSingleLegTime();

          config.ExcludeUnclassified = singleLegTimeControl.ExcludeUnclassified;
          config.Description = description.Value;

          List<HTMLExportEventSingleLegTimeControlMaster> controlMaster = new List<HTMLExportEventSingleLegTimeControlMaster>();

          foreach (string publishedCodeFrom in singleLegTimeControl.Leg.PublishedCodeFrom)
          {
            controlMaster.Add(UIToConfigPublishedCode(publishedCodeFrom, false));
          }

          foreach (string publishedCodeTo in singleLegTimeControl.Leg.PublishedCodeTo)
          {
            controlMaster.Add(UIToConfigPublishedCode(publishedCodeTo, true));
          }

          config.ControlMaster = controlMaster.ToArray();

          return config;
        }

        private HTMLExportEventSingleLegTimeControlMaster UIToConfigPublishedCode(string publishedCode, bool isTo)
        {
          return new HTMLExportEventSingleLegTimeControlMaster()
          {
            PublishedCode = publishedCode,
            IsTo = isTo
          };
        }

        public void ConfigToUI(HTMLExportEventSingleLegTime config)
        {
          singleLegTimeControl.Leg = HTMLExport.LegFromConfig(config.ControlMaster);
          singleLegTimeControl.ExcludeUnclassified = config.ExcludeUnclassified;
          description.Value = config.Description;
        }
      }

      /// <summary>
      /// Caches the event's courses and the classes built from them. It is the course and class
      /// source for the interim results control and the badge control. GetCourses must run before
      /// either array is read; both are null until then.
      /// </summary>
      private class CourseClassSelectionHelperSimple : IAllCoursesAndClasses
      {
        private Course[] allCourses;
        private Class[] allClasses;

        public void GetCourses(Event eventObj)
        {
          allCourses = Course.GetCoursesForEvent(eventObj);
          allClasses = Class.GetClassesForEventFast(eventObj, allCourses);
        }

        public Course[] AllCourses
        {
          get { return allCourses; }
        }

        public Class[] AllClasses
        {
          get { return allClasses; }
        }
      }

      private CourseClassSelectionHelperSimple courseClassSelectionHelper;
      private Event eventObj;
      /// <summary>
      /// Set by RefreshClasses when any listed class prints its own class name. The class list is
      /// offered only when this is true.
      /// </summary>
      private bool gotTrueClasses;
      /// <summary>
      /// The fullest stage output any course supports: None, StageTimes or StageTimesAndSectors.
      /// </summary>
      private HTMLExportConfig.HTMLExportStageTimes gotStages;
      private bool gotActivities;
      private bool gotTimeLimits;
      private bool gotPointsCourses;
      private bool gotLaps;
      private bool canDoSplits;
      /// <summary>
      /// Three states. Null means no inter-club output is possible. True means the class breakdown
      /// applies, or the inter-club configuration had errors and no trophies could be listed. False
      /// means inter-club results exist but no trophy shows classes.
      /// </summary>
      private bool? shouldShowInterClubClassBreakdown;
      private CheckBox relayInterim;
      private CheckBoxList<RelayClass> relayClasses;
      private CheckBox relayResultsPdf;
      private CheckBox relayCategoryResults;
      private CheckBox startTimes;
      private CheckBox stageTimes;
      private CheckBox stageSectorTimes;
      private CheckBox activityTimes;
      private CheckBox timeLimits;
      private CheckBox pointsMatrices;
      private CheckBox lapTimes;
      private CheckBox fastestLaps;
      private CheckBox splitTimes;
      private CheckBox splitTimeLoss;
      private BadgeAndColourCalcControl badgeAndColourCalcControl;
      private InterimResultsControl interimResults;
      private CheckBoxList<Class> classes;
      private EventPanel.CourseClassResultsControl classesResultsControl;
      private CheckBoxList<Course> courses;
      private EventPanel.CourseClassResultsControl coursesResultsControl;
      private CheckBox interClub;
      private CheckBox interClubTeamBreakdown;
      private CheckBox interClubClassBreakdown;
      private CheckBoxList<InterClubCalculator.InterClubTrophyResult> interClubTrophies;
      private LayoutPanel singleLegTimeContainer;
      private LayoutPanel singleLegTimeRowsPanel;
      private List<SingleLegTimeRow> singleLegTimeRows;
      private Button singleLegTimeAdd;
      private Label singleLegBlankLine;

      /// <summary>
      /// Placed on the view's eventControlsPanel, which DelayedBuild creates before any event panel
      /// exists.
      /// </summary>
      public EventControl(HTMLExportView view) : base(view, view.eventControlsPanel, false)
      {
      }

      /// <summary>
      /// Creation order is layout order. The stage, lap, split and inter-club options each share an
      /// inner panel with their sub-options. The interim results control gets the course and class
      /// helper before SetEvent fills it, and a change to its selection rebuilds the class and
      /// course lists.
      /// </summary>
      protected override void CreateOtherControls(LayoutBase layoutBase)
      {
        relayInterim = new CheckBox(layoutBase);
        relayInterim.Text = "Interim Relay Results? (Shows results at the end of each leg and hides gaffle information)";
        relayInterim.ChangeDelegate = View.ShowHide;

        relayClasses = new CheckBoxList<RelayClass>(layoutBase, CheckBoxListStyle.Vertical);
        relayClasses.Label = "Relay Classes";
        relayClasses.ChangeDelegate = View.ShowHide;

        relayResultsPdf = new CheckBox(layoutBase);
        relayResultsPdf.Text = "Relay Results PDF";

        relayCategoryResults = new CheckBox(layoutBase);

        startTimes = new CheckBox(layoutBase);
        startTimes.Text = "Start Times";
        startTimes.ChangeDelegate = View.ShowHide;

        CreateResultsControls();

        LayoutPanel innerLayoutPanel = new LayoutPanel(layoutBase, true);

        stageTimes = new CheckBox(innerLayoutPanel);
        stageTimes.ChangeDelegate = View.ShowHide;

        stageSectorTimes = new CheckBox(innerLayoutPanel);
        stageSectorTimes.Text = "Sector Times";

        activityTimes = new CheckBox(layoutBase);
        activityTimes.Text = "Activity Times";

        timeLimits = new CheckBox(layoutBase);
        timeLimits.Text = "Time Limits";

        pointsMatrices = new CheckBox(layoutBase);
        pointsMatrices.Text = "Points Matrices";

        LayoutPanel innerLayoutPanel2 = new LayoutPanel(layoutBase, true);

        lapTimes = new CheckBox(innerLayoutPanel2);
        lapTimes.ChangeDelegate = View.ShowHide;

        fastestLaps = new CheckBox(innerLayoutPanel2);
        fastestLaps.Text = "Fastest Laps?";

        LayoutPanel innerLayoutPanel3 = new LayoutPanel(layoutBase, true);

        splitTimes = new CheckBox(innerLayoutPanel3);
        splitTimes.Text = "Split Times";
        splitTimes.ChangeDelegate = View.ShowHide;

        splitTimeLoss = new CheckBox(innerLayoutPanel3);
        splitTimeLoss.Text = "Time Loss";

        badgeAndColourCalcControl = new BadgeAndColourCalcControl(layoutBase);

        courseClassSelectionHelper = new CourseClassSelectionHelperSimple();
        interimResults = new InterimResultsControl(layoutBase, courseClassSelectionHelper, true);
        interimResults.ChangeResultsAtDelegate = ChangeResultsAt;

        classes = new CheckBoxList<Class>(layoutBase, CheckBoxListStyle.Vertical);
        classes.Label = "Classes";
        classes.ChangeDelegate = View.ShowHide;

        classesResultsControl = new EventPanel.CourseClassResultsControl(this);

        courses = new CheckBoxList<Course>(layoutBase, CheckBoxListStyle.Vertical);
        courses.Label = "Courses";
        courses.ChangeDelegate = View.ShowHide;

        coursesResultsControl = new EventPanel.CourseClassResultsControl(this);

        LayoutPanel innerLayoutPanel4 = new LayoutPanel(layoutBase, true);

        interClub = new CheckBox(innerLayoutPanel4);
        interClub.Text = "Inter-Club Results";
        interClub.ChangeDelegate = View.ShowHide;

        interClubTeamBreakdown = new CheckBox(innerLayoutPanel4);
        interClubTeamBreakdown.Text = "Team Breakdown?";

        interClubClassBreakdown = new CheckBox(innerLayoutPanel4);
        interClubClassBreakdown.Text = "Class Breakdown?";

        interClubTrophies = new CheckBoxList<InterClubCalculator.InterClubTrophyResult>(layoutBase, CheckBoxListStyle.Vertical);
        interClubTrophies.Label = "Inter-Club Trophies";

        singleLegTimeContainer = new LayoutPanel(layoutBase, false);
        singleLegTimeRowsPanel = new LayoutPanel(singleLegTimeContainer, false);
        singleLegTimeRows = new List<SingleLegTimeRow>();
        singleLegTimeAdd = new Button(singleLegTimeContainer);
        singleLegTimeAdd.SetImage("Plus.gif");
        singleLegTimeAdd.ClickDelegate = SingleLegTimeAdd;
        singleLegBlankLine = new Label(layoutBase);

        CreateSeriesControls();
      }

      /// <summary>
      /// The class and course lists offer only entries whose course applies to the current interim
      /// results selection, so both lists are rebuilt whenever that selection changes.
      /// </summary>
      private void ChangeResultsAt()
      {
        RefreshClasses();
        RefreshCourses();

        View.ShowHide();
      }

      /// <summary>
      /// A spare panel with no event shows nothing and is never selected.
      /// </summary>
      protected override bool ShowControl
      {
        get
        {
          return eventObj != null;
        }
      }

      /// <summary>
      /// Interim relay results replace the ordinary results options, so ticking interim relay turns
      /// SimpleResults off for this panel.
      /// </summary>
      protected override bool CanShowResults
      {
        get
        {
          return base.CanShowResults && (!ShowRelayControls || !relayInterim.Value);
        }
      }

      /// <summary>
      /// IsSelected is checked first and already needs an event, so IsRelay is never read on a
      /// spare panel.
      /// </summary>
      private bool ShowRelayControls
      {
        get { return IsSelected && eventObj.IsRelay; }
      }

      /// <summary>
      /// &amp;&amp; binds tighter than ||, so courses are listed either for results or when the
      /// panel is selected, the event has a start list and Start Times is ticked.
      /// </summary>
      private bool ShowCourses
      {
        get { return SimpleResults || IsSelected && eventObj.StartListApplies && startTimes.Value; }
      }

      /// <summary>
      /// The base panel's results gate comes first. Most options here need SimpleResults plus the
      /// matching capability flag found by SetEvent.
      /// </summary>
      public override void ShowHide()
      {
        base.ShowHide();

        relayInterim.Visible = ShowRelayControls;
        relayClasses.Visible = ShowRelayControls;
        // The relay PDF needs at least one relay class ticked and interim relay off. The relay
        // category option also needs a relay category type that has a results type, and takes its
        // caption from that type.
        relayResultsPdf.Visible = ShowRelayControls && relayClasses.Value.Length > 0 && !relayInterim.Value;
        relayCategoryResults.Visible = ShowRelayControls && relayClasses.Value.Length > 0 && eventObj.RelayCategoryType != null && eventObj.RelayCategoryResultsType.HasValue;

        if (relayCategoryResults.Visible)
        {
          relayCategoryResults.Text = "Relay " + eventObj.RelayCategoryType.Label + " Results";
        }

        startTimes.Visible = IsSelected && eventObj.StartListApplies;
        stageTimes.Text = "Stage Times";
        stageTimes.Visible = SimpleResults && gotStages != HTMLExportConfig.HTMLExportStageTimes.None;
        stageSectorTimes.Visible = SimpleResults && gotStages == HTMLExportConfig.HTMLExportStageTimes.StageTimesAndSectors && stageTimes.Value;
        activityTimes.Visible = SimpleResults && gotActivities;
        timeLimits.Visible = SimpleResults && gotTimeLimits;
        pointsMatrices.Visible = SimpleResults && gotPointsCourses;
        lapTimes.Text = "Lap Times";
        lapTimes.Visible = SimpleResults && gotLaps;
        fastestLaps.Visible = SimpleResults && gotLaps;
        splitTimes.Visible = SimpleResults && canDoSplits;
        // Time loss appears only with split times on, at least one course ticked and no interim
        // results selection.
        splitTimeLoss.Visible = SimpleResults && canDoSplits && splitTimes.Value && courses.Value.Length > 0 && interimResults.Value == null;
        badgeAndColourCalcControl.Active = SimpleResults;
        // Interim results are offered only for non-relay events, and only on the panel whose event
        // is the view's current event.
        interimResults.Visible = SimpleResults && !eventObj.IsRelay && eventObj == View.DataTableCacheGet.Event;
        classes.Visible = ShowCourses && gotTrueClasses;
        classesResultsControl.ShowHide(SimpleResults && gotTrueClasses && classes.Value.Length > 0);
        courses.Visible = ShowCourses;
        coursesResultsControl.ShowHide(SimpleResults && courses.Value.Length > 0);
        // Inter-club options need a non-null tri-state. The class breakdown further needs the
        // state to be true, and checks for an event instead of IsSelected.
        interClub.Visible = IsSelected && shouldShowInterClubClassBreakdown.HasValue;
        interClubTeamBreakdown.Visible = IsSelected && shouldShowInterClubClassBreakdown.HasValue && interClub.Value;
        interClubClassBreakdown.Visible = eventObj != null && shouldShowInterClubClassBreakdown.HasValue && shouldShowInterClubClassBreakdown.Value && interClub.Value;
        interClubTrophies.Visible = IsSelected && shouldShowInterClubClassBreakdown.HasValue && interClub.Value;

        // Single-leg rows follow the link-list pattern: the border, the blank line and the short
        // Add caption depend on whether any row is active.
        bool any = false;

        foreach (SingleLegTimeRow singleLegTimeRow in singleLegTimeRows)
        {
          singleLegTimeRow.ShowHide(IsSelected);

          if (singleLegTimeRow.Active)
          {
            any = true;
          }
        }

        singleLegTimeAdd.Visible = IsSelected;
        singleLegTimeAdd.Text = any ? "Add" : "Add Single Leg Time";
        singleLegTimeContainer.Border = any;
        singleLegBlankLine.Visible = any;
      }

      private void RefreshRelayClasses()
      {
        List<CheckBoxList<RelayClass>.CheckBoxListData> data = new List<CheckBoxList<RelayClass>.CheckBoxListData>();

        if (eventObj != null && eventObj.IsRelay)
        {
          foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
          {
            data.Add(new CheckBoxList<RelayClass>.CheckBoxListData(relayClass.Name, relayClass, false));
          }
        }

        relayClasses.Data = data.ToArray();
      }

      /// <summary>
      /// gotTrueClasses is recomputed from the filtered classes only, so a class that prints its
      /// name but falls outside the interim selection does not count.
      /// </summary>
      private void RefreshClasses()
      {
        gotTrueClasses = false;

        List<CheckBoxList<Class>.CheckBoxListData> data = new List<CheckBoxList<Class>.CheckBoxListData>();

        if (eventObj != null)
        {
          foreach (Class classObj in courseClassSelectionHelper.AllClasses)
          {
            if (interimResults.CourseApplies(classObj.Course))
            {
              data.Add(new CheckBoxList<Class>.CheckBoxListData(classObj.Name, classObj, false));

              if (classObj.ShouldPrintClassName)
              {
                gotTrueClasses = true;
              }
            }
          }
        }

        classes.Data = data.ToArray();
      }

      private void RefreshCourses()
      {
        List<CheckBoxList<Course>.CheckBoxListData> data = new List<CheckBoxList<Course>.CheckBoxListData>();

        if (eventObj != null)
        {
          foreach (Course course in courseClassSelectionHelper.AllCourses)
          {
            if (interimResults.CourseApplies(course))
            {
              data.Add(new CheckBoxList<Course>.CheckBoxListData(course.Name, course, false));
            }
          }
        }

        courses.Data = data.ToArray();
      }

      /// <summary>
      /// Reactivates the first inactive leg row, or builds a new one when every row is active, then
      /// redraws everything in one pass.
      /// </summary>
      private void SingleLegTimeAdd()
      {
        View.RedrawSmoothly(delegate ()
        {
          bool ok = false;

          foreach (SingleLegTimeRow row in singleLegTimeRows)
          {
            if (!row.Active)
            {
              row.Active = true;

              View.ShowHide();

              ok = true;

              break;
            }
          }

          if (!ok)
          {
            SingleLegTimeRow row = new SingleLegTimeRow(this);

            singleLegTimeRows.Add(row);

            row.Active = true;

            View.ShowHide();
          }
        });
      }

      /// <summary>
      /// Must run before ShowHide or UIToConfig for this panel. It resets every capability flag and
      /// recomputes it, so moving a panel to another event keeps no flags from the previous one. At
      /// the end, the interim control is configured before the class and course lists are rebuilt,
      /// because those lists filter through it, and each extra-options control is configured after
      /// its list.
      /// </summary>
      public void SetEvent(Event eventObj)
      {
        this.eventObj = eventObj;

        Configure(eventObj);

        // Team breakdown starts ticked for each event set on the panel.
        interClubTeamBreakdown.Value = true;

        gotStages = HTMLExportConfig.HTMLExportStageTimes.None;
        gotActivities = false;
        gotTimeLimits = false;
        gotPointsCourses = false;
        gotLaps = false;
        canDoSplits = false;
        shouldShowInterClubClassBreakdown = null;

        List<CheckBoxList<InterClubCalculator.InterClubTrophyResult>.CheckBoxListData> interClubTrophyResults = new List<CheckBoxList<InterClubCalculator.InterClubTrophyResult>.CheckBoxListData>();

        if (this.eventObj != null)
        {
          courseClassSelectionHelper.GetCourses(this.eventObj);

          foreach (Course course in courseClassSelectionHelper.AllCourses)
          {
            if (course.UseStages)
            {
              // Stage output only ever goes up. A stage course without sector controls raises None
              // to StageTimes, and any stage course with sector controls raises it to
              // StageTimesAndSectors; a later course never lowers it. Courses A (stages), B
              // (stages with sectors) and C (stages) end at StageTimesAndSectors.
              if (gotStages == HTMLExportConfig.HTMLExportStageTimes.None)
              {
                gotStages = HTMLExportConfig.HTMLExportStageTimes.StageTimes;
              }

              if (course.GotStageSectorControls)
              {
                gotStages = HTMLExportConfig.HTMLExportStageTimes.StageTimesAndSectors;
              }
            }

            // Activity times also need the event's activity reporting option to be on.
            if (course.Activities(null).Length > 0 && eventObj.GetActivityOption(ActivityOptions.UseActivityReporting))
            {
              gotActivities = true;
            }

            if (course.TimeLimitControls.Length > 0)
            {
              gotTimeLimits = true;
            }

            if (course.ResultMethod == ResultMethod.Points)
            {
              gotPointsCourses = true;
            }

            if (course.ResultMethod == ResultMethod.Laps || course.GotLapControls)
            {
              gotLaps = true;
            }

            if (course.CanDoSplits)
            {
              canDoSplits = true;
            }
          }

          // Inter-club output needs a club type on the combined event and inter-club configuration
          // text. The tri-state starts as true, so a configuration with errors still shows the
          // option. With a valid configuration it becomes false unless some trophy shows classes,
          // and each trophy is listed by name.
          if (this.eventObj.CombinedEvent.ClubType != null && !string.IsNullOrEmpty(this.eventObj.InterClubConfigRaw))
          {
            shouldShowInterClubClassBreakdown = true;

            InterClubCalculator interClubCalculator = new InterClubCalculator(this.eventObj);

            if (interClubCalculator.ConfigErrors.Length == 0)
            {
              shouldShowInterClubClassBreakdown = false;

              foreach (InterClubCalculator.InterClubTrophyResult interClubTrophyResult in interClubCalculator.Results)
              {
                interClubTrophyResults.Add(new CheckBoxList<InterClubCalculator.InterClubTrophyResult>.CheckBoxListData(interClubTrophyResult.Name, interClubTrophyResult, false));

                if (interClubTrophyResult.ShouldShowClasses)
                {
                  shouldShowInterClubClassBreakdown = true;
                }
              }
            }
          }
        }

        // A spare panel passes no helper to the badge and colour control.
        badgeAndColourCalcControl.Configure(this.eventObj != null ? courseClassSelectionHelper : null);

        interClubTrophies.Data = interClubTrophyResults.ToArray();

        RefreshRelayClasses();

        // Tells the interim control whether this panel's event is the view's current event.
        interimResults.Configure(this.eventObj == View.DataTableCacheGet.Event);

        RefreshClasses();

        classesResultsControl.Configure();

        RefreshCourses();

        coursesResultsControl.Configure();
      }

      /// <summary>
      /// Null for a spare panel. The view's ConfigToUI skips panels with null and matches the
      /// others to saved events by this number.
      /// </summary>
      public int? CombinedEventOrder
      {
        get
        {
          if (eventObj == null)
          {
            return null;
          }

          return eventObj.CombinedEventOrder;
        }
      }

      /// <summary>
      /// Called only for selected panels, which always have an event. Each output flag is ANDed
      /// with its capability and visibility conditions, so ticks hidden by ShowHide are not saved.
      /// </summary>
      public HTMLExportEvent UIToConfig()
      {
        HTMLExportEvent config = new HTMLExportEvent();

        config.CombinedEventOrder = eventObj.CombinedEventOrder;

        config.Settings = new HTMLExportEventSettings();
        config.Settings.HTMLExportResultSettings = UIToConfigResultsSettings();

        config.Settings.RelayInterim = ShowRelayControls && relayInterim.Value;

        // Start times ignore SimpleResults; only the event's start list and the tick matter.
        config.Settings.StartTimes = eventObj.StartListApplies && startTimes.Value;

        config.Settings.StageTimes = HTMLExportConfig.HTMLExportStageTimes.None;

        if (SimpleResults && gotStages != HTMLExportConfig.HTMLExportStageTimes.None && stageTimes.Value)
        {
          if (gotStages == HTMLExportConfig.HTMLExportStageTimes.StageTimesAndSectors && stageSectorTimes.Value)
          {
            config.Settings.StageTimes = HTMLExportConfig.HTMLExportStageTimes.StageTimesAndSectors;
          }
          else
          {
            config.Settings.StageTimes = HTMLExportConfig.HTMLExportStageTimes.StageTimes;
          }
        }

        config.Settings.ActivityTimes = SimpleResults && gotActivities && activityTimes.Value;

        config.Settings.TimeLimits = SimpleResults && gotTimeLimits && timeLimits.Value;

        config.Settings.PointsMatrices = SimpleResults && gotPointsCourses && pointsMatrices.Value;

        config.Settings.LapTimes = SimpleResults && gotLaps && lapTimes.Value;

        config.Settings.FastestLaps = SimpleResults && gotLaps && fastestLaps.Value;

        // Split mode is built up in steps: None, then Splits when split times are ticked, then
        // SplitsAndTimeLoss when time loss is also ticked and a course is selected.
        config.Settings.SplitTimes = HTMLExportSplits.None;

        if (SimpleResults && canDoSplits && splitTimes.Value)
        {
          config.Settings.SplitTimes = HTMLExportSplits.Splits;
        }

        if (SimpleResults && canDoSplits && splitTimes.Value && courses.Value.Length > 0 && splitTimeLoss.Value)
        {
          config.Settings.SplitTimes = HTMLExportSplits.SplitsAndTimeLoss;
        }

        config.Settings.BadgeStandards = SimpleResults ? badgeAndColourCalcControl.BadgeCalc : BadgeStandardsExport.None;

        config.Settings.ColourStandards = SimpleResults ? badgeAndColourCalcControl.ColourCalc : ColourStandardsExport.None;

        config.Settings.InterimResults = HTMLExport.InterimResultSelectionValueToConfig(interimResults.Value);

        // Relay classes and their settings are saved only while the relay controls show and at
        // least one class is ticked. The relay PDF is forced off under interim relay results.
        if (ShowRelayControls && relayClasses.Value.Length > 0)
        {
          config.RelayClasses = HTMLExport.NamedItemsToConfig(relayClasses.Value);

          config.Settings.RelayClassSettings = new HTMLExportEventSettingsRelayClassSettings();
          config.Settings.RelayClassSettings.ResultsPDF = !relayInterim.Value && relayResultsPdf.Value;
          config.Settings.RelayClassSettings.HTMLExportCourseClassSettings = new HTMLExportCourseClassSettings();
          config.Settings.RelayClassSettings.HTMLExportCourseClassSettings.CategoryResults = eventObj.RelayCategoryType != null && eventObj.RelayCategoryResultsType.HasValue && relayCategoryResults.Value;
        }

        // Class names are saved only when the class list can show, and course names whenever
        // courses can show. The per-list results options are saved only with results on.
        if (ShowCourses && gotTrueClasses)
        {
          config.Classes = HTMLExport.NamedItemsToConfig(classes.Value);

          if (SimpleResults)
          {
            config.Settings.ClassSettings = new HTMLExportEventSettingsClassSettings();
            config.Settings.ClassSettings.HTMLExportCourseClassSettings = classesResultsControl.UIToConfig();
          }
        }

        if (ShowCourses)
        {
          config.Courses = HTMLExport.NamedItemsToConfig(courses.Value);

          if (SimpleResults)
          {
            config.Settings.CourseSettings = new HTMLExportEventSettingsCourseSettings();
            config.Settings.CourseSettings.HTMLExportCourseClassSettings = coursesResultsControl.UIToConfig();
          }
        }

        // Inter-club settings exist only when inter-club output is possible and ticked. Class
        // breakdown is forced off when the tri-state is false.
        if (shouldShowInterClubClassBreakdown.HasValue && interClub.Value)
        {
          config.InterClub = new HTMLExportEventInterClub();
          config.InterClub.TeamBreakdown = interClubTeamBreakdown.Value;
          config.InterClub.ClassBreakdown = shouldShowInterClubClassBreakdown.Value && interClubClassBreakdown.Value;
          config.InterClub.InterClubTrophies = HTMLExport.NamedItemsToConfig(interClubTrophies.Value);
        }

        List<HTMLExportEventSingleLegTime> singleLegTimes = new List<HTMLExportEventSingleLegTime>();

        foreach (SingleLegTimeRow row in singleLegTimeRows)
        {
          if (row.Active)
          {
            singleLegTimes.Add(row.UIToConfig());
          }
        }

        // SingleLegTime stays null when no row is active.
        if (singleLegTimes.Count > 0)
        {
          config.SingleLegTime = singleLegTimes.ToArray();
        }

        config.HTMLExportSeries = UIToConfigSeries();

        config.Settings.HTMLExportLinkTo = UIToConfigLinkTo();

        return config;
      }

      /// <summary>
      /// Rebuilds the controls from a stored event config. The interim selection is restored and
      /// ChangeResultsAt runs before the class and course ticks, because those ticks are matched by
      /// name against lists filtered by that selection.
      /// </summary>
      public void ConfigToUI(HTMLExportEvent eventConfig)
      {
        ConfigToUISelected(eventConfig != null);

        if (eventConfig != null)
        {
          ConfigToUIResultsSettings(eventConfig.Settings.HTMLExportResultSettings);

          relayInterim.Value = eventConfig.Settings.RelayInterim;

          startTimes.Value = eventConfig.Settings.StartTimes;

          // The stage value is split back into two ticks: StageTimesAndSectors ticks both,
          // StageTimes ticks only the first, and None ticks neither.
          stageTimes.Value = eventConfig.Settings.StageTimes == HTMLExportConfig.HTMLExportStageTimes.StageTimes || eventConfig.Settings.StageTimes == HTMLExportConfig.HTMLExportStageTimes.StageTimesAndSectors;
          stageSectorTimes.Value = eventConfig.Settings.StageTimes == HTMLExportConfig.HTMLExportStageTimes.StageTimesAndSectors;

          activityTimes.Value = eventConfig.Settings.ActivityTimes;

          timeLimits.Value = eventConfig.Settings.TimeLimits;

          pointsMatrices.Value = eventConfig.Settings.PointsMatrices;

          lapTimes.Value = eventConfig.Settings.LapTimes;

          fastestLaps.Value = eventConfig.Settings.FastestLaps;

          // Split mode is split back the same way: Splits ticks split times only, and
          // SplitsAndTimeLoss ticks both.
          splitTimes.Value = eventConfig.Settings.SplitTimes != HTMLExportConfig.HTMLExportSplits.None;
          splitTimeLoss.Value = eventConfig.Settings.SplitTimes == HTMLExportConfig.HTMLExportSplits.SplitsAndTimeLoss;

          badgeAndColourCalcControl.BadgeCalc = eventConfig.Settings.BadgeStandards;
          badgeAndColourCalcControl.ColourCalc = eventConfig.Settings.ColourStandards;

          interimResults.Value = HTMLExport.InterimResultSelectionValueFromConfig(eventConfig.Settings.InterimResults, eventObj);

          ChangeResultsAt();

          View.ConfigToUINamedItems(eventConfig.RelayClasses, relayClasses);

          relayResultsPdf.Value = eventConfig.Settings.RelayClassSettings != null && eventConfig.Settings.RelayClassSettings.ResultsPDF;
          relayCategoryResults.Value = eventConfig.Settings.RelayClassSettings != null && eventConfig.Settings.RelayClassSettings.HTMLExportCourseClassSettings != null && eventConfig.Settings.RelayClassSettings.HTMLExportCourseClassSettings.CategoryResults;

          View.ConfigToUINamedItems(eventConfig.Classes, classes);

          if (eventConfig.Settings.ClassSettings != null)
          {
            classesResultsControl.ConfigToUI(eventConfig.Settings.ClassSettings.HTMLExportCourseClassSettings);
          }

          View.ConfigToUINamedItems(eventConfig.Courses, courses);

          if (eventConfig.Settings.CourseSettings != null)
          {
            coursesResultsControl.ConfigToUI(eventConfig.Settings.CourseSettings.HTMLExportCourseClassSettings);
          }

          interClub.Value = eventConfig.InterClub != null;

          if (eventConfig.InterClub != null)
          {
            interClubTeamBreakdown.Value = eventConfig.InterClub.TeamBreakdown;
            interClubClassBreakdown.Value = eventConfig.InterClub.ClassBreakdown;

            View.ConfigToUINamedItems(eventConfig.InterClub.InterClubTrophies, interClubTrophies);
          }

          // Leg rows are matched to stored legs by index and created as needed. Surplus rows are
          // deactivated, but unlike link rows they keep their content.
          if (eventConfig.SingleLegTime == null)
          {
            foreach (SingleLegTimeRow row in singleLegTimeRows)
            {
              row.Active = false;
            }
          }
          else
          {
            for (int i = 0; i < eventConfig.SingleLegTime.Length; i++)
            {
              if (singleLegTimeRows.Count == i)
              {
                singleLegTimeRows.Add(new SingleLegTimeRow(this));
              }

              singleLegTimeRows[i].Active = true;

              singleLegTimeRows[i].ConfigToUI(eventConfig.SingleLegTime[i]);
            }

            for (int i = eventConfig.SingleLegTime.Length; i < singleLegTimeRows.Count; i++)
            {
              singleLegTimeRows[i].Active = false;
            }
          }

          ConfigToUISeries(eventConfig.HTMLExportSeries);

          ConfigToUILinkTo(eventConfig.Settings.HTMLExportLinkTo);
        }
      }

      /// <summary>
      /// Checks only active leg rows and goes through all of them rather than stopping at the first
      /// failure, so every row's check runs.
      /// </summary>
      public bool ExtraValidation()
      {
        bool ok = true;

        foreach (SingleLegTimeRow row in singleLegTimeRows)
        {
          if (row.Active && !row.ExtraValidation())
          {
            ok = false;
          }
        }

        return ok;
      }

      /// <summary>
      /// StartStopTimer uses this to lock the panel while timed export runs and to unlock it
      /// afterwards.
      /// </summary>
      public override bool Enabled
      {
        set
        {
          base.Enabled = value;
          relayInterim.Enabled = value;
          relayClasses.Enabled = value;
          relayResultsPdf.Enabled = value;
          relayCategoryResults.Enabled = value;
          startTimes.Enabled = value;
          stageTimes.Enabled = value;
          stageSectorTimes.Enabled = value;
          activityTimes.Enabled = value;
          timeLimits.Enabled = value;
          pointsMatrices.Enabled = value;
          lapTimes.Enabled = value;
          splitTimes.Enabled = value;
          badgeAndColourCalcControl.Enabled = value;
          interClub.Enabled = value;
          interClubTeamBreakdown.Enabled = value;
          interClubClassBreakdown.Enabled = value;

          foreach (SingleLegTimeRow row in singleLegTimeRows)
          {
            row.Enabled = value;
          }

          singleLegTimeAdd.Enabled = value;

          interimResults.Enabled = value;
          classes.Enabled = value;
          classesResultsControl.Enabled = value;
          courses.Enabled = value;
          coursesResultsControl.Enabled = value;
        }
      }
    }

    /// <summary>
    /// Filled into the drop-down from Enum.GetValues, so declaration order is the order shown.
    /// </summary>
    private enum UploadType
    {
      LoadOnline,
      CreateLocal,
      CreateLocalThenFTP
    }

    /// <summary>
    /// Member names, via ToString, are the keys in the FTP settings string kept in the ini file, so
    /// renaming a member stops previously saved values from loading.
    /// </summary>
    enum FTPConnectionStringNames
    {
      Server,
      Username,
      Password,
      Path,
      Passive
    }

    /// <summary>
    /// Internal stores no Ajax settings, External stores an Ajax block without an interval, and
    /// ExternalWithAutoRefresh also stores the interval. ConfigToUI works out the mode from which
    /// of these is present.
    /// </summary>
    private enum AjaxMode
    {
      Internal,
      External,
      ExternalWithAutoRefresh
    }

    private const string FtpIniSettingsName = "FTP";
    private const string StopSearchEnginesIniName = "StopSearchEngines";
    /// <summary>
    /// Attempts per file for online upload. A file that fails on every attempt stops the remaining
    /// uploads.
    /// </summary>
    private const int MaxAttemptsPerFile = 2;

    /// <summary>
    /// Asks the online service to rebuild its index files with the next successful index.html
    /// upload. Manual writes and starting the timer set it, and that upload clears it.
    /// </summary>
    private bool onlineRebuildIndexFilesNextRun;
    /// <summary>
    /// Config taken from the freshly configured screen when the view opens. Selecting [New
    /// Configuration] loads these defaults.
    /// </summary>
    private HTMLExportConfig.HTMLExportConfig blankConfig;
    
    private CheckBox stopSearchEngines;
    private DataLabel resultsStatus;
    private DropDownList<UploadType> uploadType;
    private TextBoxBrowseDirectory folder;
    private TextBoxText indexFilename;
    private TextBoxText ftpServer;
    private TextBoxText ftpUsername;
    private TextBoxText ftpPassword;
    private TextBoxText ftpPath;
    private CheckBox ftpPassive;
    private LoadOnlineControl<DataTableCacheGetEvent> loadOnlineControl;
    private DropDownList<LoadOnlineControl<DataTableCacheGetEvent>.FolderData> onlineFoldersYear;
    private DataLabel onlineHideStatus;
    private CheckBox useCSSBaseUrlOverride;
    private TextBoxText cssBaseUrlOverride;

    DropDownList<string> configurationSelector;
    TextBoxText configurationName;
    Button configurationSave;
    Button configurationDelete;

    private DropDownList<AjaxMode> useAjax;
    private TextBoxInteger ajaxRefresh;
    private TextBoxText eventNotStartedMessage;
    private LinkToControl homePageLinkToControl;
    private CombinedEventControl combinedEventControl;
    private LayoutPanel eventControlsPanel;
    private List<EventControl> eventControls;
    /// <summary>
    /// Runs WriteFiles on demand or on its timer, and reports starts and stops to StartStopTimer.
    /// </summary>
    private AutoRefreshController write;
    private LogWindow outputLog;
    private LogWindow resultsLog;

    public HTMLExportView(SiTiming application, View parentView) : base(application, parentView, false)
    {
    }

    /// <summary>
    /// Creates the view's own controls in display order. Of the event panels, only the combined one
    /// is created here. Per-event panels are added in OpenViewShowData into eventControlsPanel, so
    /// they appear between the combined panel and the output logs.
    /// </summary>
    protected override void DelayedBuild()
    {
      stopSearchEngines = new CheckBox(this);
      stopSearchEngines.Text = "Flag pages to not be indexed, followed or archived by search engines?";

      resultsStatus = new DataLabel(this);
      resultsStatus.SetFont(Label.FontType.Title);

      Label label = new Label(this);
      label.SetFont(Label.FontType.Title);
      label.Text = "Destination for File(s)";

      uploadType = new DropDownList<UploadType>(this);
      uploadType.Label = "Upload Type";
      uploadType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
      uploadType.ChangeDelegate = ChangeUploadType;
      uploadType.SetDataDirect((UploadType[])Enum.GetValues(typeof(UploadType)));

      folder = new TextBoxBrowseDirectory(this);
      folder.Label = "Folder";

      indexFilename = new TextBoxText(this);
      indexFilename.Label = "Index Filename";

      ftpServer = new TextBoxText(this);
      ftpServer.Label = "Server";

      ftpUsername = new TextBoxText(this);
      ftpUsername.Label = "Username";

      ftpPassword = new TextBoxText(this);
      ftpPassword.Label = "Password";

      ftpPath = new TextBoxText(this);
      ftpPath.Label = "Path";
      ftpPath.Required = false;

      ftpPassive = new CheckBox(this);
      ftpPassive.Text = "Passive Mode?";

      // Messages from the online control go to the file log, and folder lists come back through
      // LoadOnlineShowFoldersYears.
      loadOnlineControl = new LoadOnlineControl<DataTableCacheGetEvent>(this, LoadOnlineShowFoldersYears, (string message) => { outputLog.LogMessage(message); });

      onlineFoldersYear = new DropDownList<LoadOnlineControl<DataTableCacheGetEvent>.FolderData>(this);
      onlineFoldersYear.Label = "Select Folder";
      onlineFoldersYear.BlankMode = DropDownListBlankMode.PickFirstOnClear;

      onlineHideStatus = new DataLabel(this);
      onlineHideStatus.SetFont(Label.FontType.Title);

      LayoutPanel layoutPanel = new LayoutPanel(this, true);

      useCSSBaseUrlOverride = new CheckBox(layoutPanel);
      useCSSBaseUrlOverride.Text = "Override CSS URL (for local WiFi hosting)? (See help)";
      useCSSBaseUrlOverride.ChangeDelegate = ChangeUseCSSBaseUrlOverride;

      cssBaseUrlOverride = new TextBoxText(layoutPanel);
      cssBaseUrlOverride.Required = false;

      Label label2 = new Label(this);
      label2.SetFont(Label.FontType.Title);
      label2.Text = "Results Configuration Settings";

      LayoutPanel layoutPanel2 = new LayoutPanel(this, true);

      configurationSelector = new DropDownList<string>(layoutPanel2);
      configurationSelector.Label = "Select Configuration";
      configurationSelector.BlankMode = DropDownListBlankMode.PickFirstOnClear;
      configurationSelector.ChangeDelegate = ConfigurationChange;

      configurationName = new TextBoxText(layoutPanel2);
      configurationName.Label = "Configuration Name";
      configurationName.Required = false;

      LayoutPanel layoutPanel3 = new LayoutPanel(this, true);

      configurationSave = new Button(layoutPanel3);
      configurationSave.Text = "Save Configuration";
      configurationSave.SetImage("Save.gif");
      configurationSave.ClickDelegate = ConfigurationSave;

      configurationDelete = new Button(layoutPanel3);
      configurationDelete.Text = "Delete Configuration";
      configurationDelete.SetImage("Delete.gif");
      configurationDelete.ClickDelegate = ConfigurationDelete;

      useAjax = new DropDownList<AjaxMode>(this);
      useAjax.Label = "Data Mode";
      useAjax.BlankMode = DropDownListBlankMode.PickFirstOnClear;
      useAjax.SetDataDirect((AjaxMode[])Enum.GetValues(typeof(AjaxMode)));
      useAjax.ChangeDelegate = ChangeUseAjax;

      ajaxRefresh = new TextBoxInteger(this);
      ajaxRefresh.Label = "Refresh Interval (s)";

      eventNotStartedMessage = new TextBoxText(this);
      eventNotStartedMessage.Required = false;
      eventNotStartedMessage.Label = "Not Started Message";

      homePageLinkToControl = new LinkToControl(this, this);

      combinedEventControl = new CombinedEventControl(this);

      eventControlsPanel = new LayoutPanel(this, false);

      eventControls = new List<EventControl>();

      LayoutPanel layoutOutput = new LayoutPanel(this, true);
      write = new AutoRefreshController(layoutOutput, true, false);
      write.RefreshName = "Write Now";
      write.RefreshImage = "Write.gif";
      write.SetRange(5, 0, 60, 1);
      write.Refresh = WriteFiles;
      write.StartStop = StartStopTimer;

      outputLog = new LogWindow(this, true);
      outputLog.Label = "File Messages";
      outputLog.SetHeight(150);

      resultsLog = new LogWindow(this, true);
      resultsLog.Label = "Results Messages";
      resultsLog.SetHeight(150);
    }

    /// <summary>
    /// Adds an action that writes the skins zip to the temp folder and opens it with the shell's
    /// associated program. Failures go to LogException.
    /// </summary>
    protected override Action[] Actions
    {
      get
      {
        return new List<Action>(base.Actions)
        {
          new Action("Skins Zip File", "Help.gif", delegate()
          {
            try
            {
              string fileName = Path.GetTempPath() + Path.DirectorySeparatorChar + Application.Name + "skins.zip";

              HTMLFileBase.SkinZipFile.Create(fileName, true);

              System.Diagnostics.Process.Start(fileName);
            }
            catch (Exception e)
            {
              Application.LogException(e);
            }
          })
        }.ToArray();
      }
    }

    public override string GetName()
    {
      return "HTML Results";
    }

    /// <summary>
    /// Loads stored preferences and the current event into the controls, then applies a
    /// configuration. The order matters: every panel is configured and given its event before
    /// blankConfig is taken, so the blank config holds this event's defaults, and the selector is
    /// filled before ConfigurationConfigure loads the selected entry.
    /// </summary>
    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();

      // The ini value counts as set only when it reads true, ignoring case.
      stopSearchEngines.Value = Application.GetIniSetting(StopSearchEnginesIniName).ToLower() == "true";

      Event eventObj = DataTableCacheGet.Event;

      Application.ShowResultsStatusMessage(eventObj, resultsStatus, false);
      
      ConfigureUploadType();
      
      // ftp

      string ftpSettings = Application.GetIniSetting(FtpIniSettingsName);

      if (!string.IsNullOrEmpty(ftpSettings))
      {
        ConnectionString connectionString = new ConnectionString(ftpSettings);

        ftpServer.Value = connectionString.GetValue(FTPConnectionStringNames.Server.ToString());
        ftpUsername.Value = connectionString.GetValue(FTPConnectionStringNames.Username.ToString());
        ftpPassword.Value = connectionString.GetValue(FTPConnectionStringNames.Password.ToString());
        ftpPath.Value = connectionString.GetValue(FTPConnectionStringNames.Path.ToString());

        bool passive;

        // Passive mode changes only when the stored value parses as a boolean; otherwise the
        // checkbox keeps its state.
        if (bool.TryParse(connectionString.GetValue(FTPConnectionStringNames.Passive.ToString()), out passive))
        {
          ftpPassive.Value = passive;
        }
      }

      // online

      loadOnlineControl.OpenControl(eventObj.Date);

      // The folder list starts empty and is filled later by LoadOnlineShowFoldersYears.
      onlineFoldersYear.SetDataDirect(new LoadOnlineControl<DataTableCacheGetEvent>.FolderData[0]);

      if (eventObj.CombinedEvent.OnlineResultsHideEvent)
      {
        onlineHideStatus.SetText("Event hidden from Club/Organisation's list of results online.", System.Drawing.Color.Red);
      }
      else
      {
        onlineHideStatus.SetText("Event showing from Club/Organisation's list of results online.", System.Drawing.Color.Blue);
      }

      // Gives index, the default name without its extension; DoExport adds .html back.
      indexFilename.Value = Path.GetFileNameWithoutExtension("index.html");

      eventNotStartedMessage.Value = "Results will be added here soon after the event has taken place.";

      homePageLinkToControl.Configure();

      combinedEventControl.Configure();

      // One panel per event returned here. Panels are reused by index, and spare ones get a null
      // event and hide, so the number of panels only grows while the view exists.
      Event[] previousEvents = eventObj.CombinedEvent.PreviousEvents(eventObj, true);

      for (int i = 0; i < previousEvents.Length; i++)
      {
        if (eventControls.Count == i)
        {
          eventControls.Add(new EventControl(this));
        }

        eventControls[i].SetEvent(previousEvents[i]);
      }

      for (int i = previousEvents.Length; i < eventControls.Count; i++)
      {
        eventControls[i].SetEvent(null);
      }

      // Taken after every panel is configured and before any saved configuration is applied.
      blankConfig = UIToConfig();

      ConfigurationSelectorRefresh();
      ConfigurationConfigure();
    }

    protected override string CloseViewQuestion
    {
      get
      {
        // Warns before closing only while the timer is running.
        if (write.Running)
        {
          return "Leaving this screen will stop the export on timer." + Environment.NewLine + Environment.NewLine + "Are you sure?";
        }

        return base.CloseViewQuestion;
      }
    }

    /// <summary>
    /// Online folders are fetched only when the online type is chosen.
    /// </summary>
    private void ChangeUploadType()
    {
      ConfigureUploadType();

      if (uploadType.ValueSelected && uploadType.Value == UploadType.LoadOnline)
      {
        loadOnlineControl.ListFolders();
      }
    }

    private void ChangeUseCSSBaseUrlOverride()
    {
      ConfigureUploadType();
    }

    private void ChangeUseAjax()
    {
      ShowHide();
    }

    /// <summary>
    /// Central visibility pass that most change handlers call. The home-page link list is offered
    /// only when at least two panels are selected, for example the combined panel and one event
    /// panel.
    /// </summary>
    private void ShowHide()
    {
      RedrawSmoothly(delegate ()
      {
        ajaxRefresh.Visible = (useAjax.Value == AjaxMode.ExternalWithAutoRefresh);
        ajaxRefresh.Required = ajaxRefresh.Visible;

        combinedEventControl.ShowHide();

        int eventsSelected = 0;

        foreach (EventControl eventControl in eventControls)
        {
          eventControl.ShowHide();

          if (eventControl.IsSelected)
          {
            eventsSelected++;
          }
        }

        if (combinedEventControl.IsSelected)
        {
          eventsSelected++;
        }

        homePageLinkToControl.ShowHide(eventsSelected >= 2);
      });
    }

    /// <summary>
    /// Shows the destination fields for the chosen upload type. Folder and index name appear for
    /// both local types, FTP fields only for local-then-FTP, and the online folder controls only
    /// for online. At the end Required is copied from Visible, so hidden fields never block
    /// validation.
    /// </summary>
    private void ConfigureUploadType()
    {
      RedrawSmoothly(delegate ()
      {
        folder.Visible = uploadType.ValueSelected && uploadType.Value != UploadType.LoadOnline;

        indexFilename.Visible = uploadType.ValueSelected && uploadType.Value != UploadType.LoadOnline;

        ftpServer.Visible = uploadType.ValueSelected && uploadType.Value == UploadType.CreateLocalThenFTP;
        ftpUsername.Visible = uploadType.ValueSelected && uploadType.Value == UploadType.CreateLocalThenFTP;
        ftpPassword.Visible = uploadType.ValueSelected && uploadType.Value == UploadType.CreateLocalThenFTP;
        ftpPath.Visible = uploadType.ValueSelected && uploadType.Value == UploadType.CreateLocalThenFTP;
        ftpPassive.Visible = uploadType.ValueSelected && uploadType.Value == UploadType.CreateLocalThenFTP;

        loadOnlineControl.Visible = uploadType.ValueSelected && uploadType.Value == UploadType.LoadOnline;

        onlineFoldersYear.Visible = uploadType.ValueSelected && uploadType.Value == UploadType.LoadOnline;

        // The hidden-or-shown status also needs the online results product licence.
        onlineHideStatus.Visible = onlineFoldersYear.Visible && Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.OnlineResults);

        useCSSBaseUrlOverride.Visible = uploadType.ValueSelected && uploadType.Value != UploadType.LoadOnline;
        
        cssBaseUrlOverride.Visible = uploadType.ValueSelected && uploadType.Value != UploadType.LoadOnline && useCSSBaseUrlOverride.Value;

        folder.Required = folder.Visible;
        ftpServer.Required = ftpServer.Visible;
        ftpUsername.Required = ftpUsername.Visible;
        ftpPassword.Required = ftpPassword.Visible;
        ftpPath.Required = ftpPath.Visible;
        onlineFoldersYear.Required = onlineFoldersYear.Visible;
      });
    }

    /// <summary>
    /// Fills the folder list and preselects the first folder whose EventID meta tag equals the
    /// combined event's ID. Folders with no such tag are never preselected.
    /// </summary>
    private void LoadOnlineShowFoldersYears(LoadOnlineControl<DataTableCacheGetEvent>.FolderData[] folderData)
    {
      onlineFoldersYear.SetDataDirect(folderData);

      CombinedEvent combinedEvent = DataTableCacheGet.Event.CombinedEvent;

      foreach (LoadOnlineControl<DataTableCacheGetEvent>.FolderData folderDatum in folderData)
      {
        string idMetaTag = folderDatum.GetMetaTag(OnlineResultsMetaTag.EventID);

        if (!string.IsNullOrEmpty(idMetaTag))
        {
          if (idMetaTag == combinedEvent.ID.ToString())
          {
            onlineFoldersYear.Value = folderDatum;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Adds the leg checks, but only for selected panels, so rows on unselected events do not block
    /// a write.
    /// </summary>
    protected override bool ExtraValidation()
    {
      bool ok = base.ExtraValidation();

      foreach (EventControl eventControl in eventControls)
      {
        if (eventControl.IsSelected && !eventControl.ExtraValidation())
        {
          ok = false;
        }
      }

      return ok;
    }

    /// <summary>
    /// A manual write forces an index rebuild on the online service. The export runs in the
    /// background, and both the success and the failure callbacks end the refresh, so the
    /// controller is told the run has finished either way. Returns true at once, before DoExport
    /// finishes.
    /// </summary>
    private bool WriteFiles(bool fromTimer)
    {
      if (!fromTimer)
      {
        onlineRebuildIndexFilesNextRun = true;
      }

      Application.BackgroundProcess("Writing", DoExport, delegate ()
      {
        write.EndAsyncronousRefresh();

        resultsLog.SetFocus();
      }, delegate (Exception e)
      {
        Application.LogException(e);

        write.EndAsyncronousRefresh();
      });

      return true;
    }

    /// <summary>
    /// Lists saved configurations by name, then a [New Configuration] entry whose value is null.
    /// ConfigurationConfigure and ConfigurationSave treat that null as a new configuration.
    /// </summary>
    private void ConfigurationSelectorRefresh()
    {
      List<DropDownList<string>.DropDownListData> list = new List<DropDownList<string>.DropDownListData>();

      foreach (SiTimingBase.HTMLExportConfig.HTMLExportConfig config in DataTableCacheGet.CombinedEvent.HtmlExportConfig)
      {
        list.Add(new DropDownList<string>.DropDownListData(config.Name));
      }

      list.Add(new DropDownList<string>.DropDownListData("[New Configuration]", null));

      configurationSelector.Data = list.ToArray();
    }

    private void ConfigurationChange()
    {
      ConfigurationConfigure();
    }

    /// <summary>
    /// Loads the selected configuration into the controls. For a new one, the suggested name uses
    /// one more than the number saved: with two saved it is Configuration 3. Delete appears only
    /// for a saved configuration. Errors while applying a stored config are logged inside an
    /// ApplicationException, and ShowHide still runs.
    /// </summary>
    private void ConfigurationConfigure()
    {
      Event eventObj = DataTableCacheGet.Event;

      if (configurationSelector.Value == null)
      {
        configurationName.Value = "Configuration " + (eventObj.CombinedEvent.HtmlExportConfig.Length + 1).ToString();
      }
      else
      {
        configurationName.Value = configurationSelector.Value;
      }

      configurationDelete.Visible = configurationSelector.Value != null;

      HTMLExportConfig.HTMLExportConfig savedConfig;

      if (configurationSelector.Value == null)
      {
        savedConfig = blankConfig;
      }
      else
      {
        savedConfig = Array.Find(eventObj.CombinedEvent.HtmlExportConfig, delegate (HTMLExportConfig.HTMLExportConfig findConfig) { return findConfig.Name == configurationSelector.Value; });
      }

      try
      {
        ConfigToUI(savedConfig);
      }
      catch (Exception e)
      {
        Application.LogException(new ApplicationException("An error occurred retrieving saved configuration:", e));
      }

      ShowHide();
    }

    /// <summary>
    /// Builds the full config from the screen. Combined settings are included only when that panel
    /// is selected. HTMLExportEvent stays null when no event panel is selected, so an empty
    /// selection produces no array at all.
    /// </summary>
    private HTMLExportConfig.HTMLExportConfig UIToConfig()
    {
      HTMLExportConfig.HTMLExportConfig config = new HTMLExportConfig.HTMLExportConfig();

      config.Settings = new HTMLExportConfigSettings();

      if (useAjax.Value != AjaxMode.Internal)
      {
        config.Settings.Ajax = new HTMLExportConfigSettingsAjax();

        if (useAjax.Value == AjaxMode.ExternalWithAutoRefresh)
        {
          config.Settings.Ajax.AutoRefreshSeconds = ajaxRefresh.Value;
        }
      }

      config.Settings.EventNotStartedMessage = eventNotStartedMessage.Value;

      config.Settings.HTMLExportLinkTo = homePageLinkToControl.UIToConfig();

      if (combinedEventControl.IsSelected)
      {
        config.HTMLExportCombinedEvent = combinedEventControl.UIToConfig();
      }

      List<HTMLExportEvent> events = new List<HTMLExportEvent>();

      foreach (EventControl eventControl in eventControls)
      {
        if (eventControl.IsSelected)
        {
          events.Add(eventControl.UIToConfig());
        }
      }

      if (events.Count > 0)
      {
        config.HTMLExportEvent = events.ToArray();
      }

      return config;
    }

    /// <summary>
    /// The Ajax mode is worked out from what is stored. No config or no Ajax block gives Internal.
    /// Ajax without an interval gives External. Ajax with an interval gives ExternalWithAutoRefresh
    /// and restores the interval. Each event panel that has an event gets the stored event with the
    /// same CombinedEventOrder, or null, which deselects the panel.
    /// </summary>
    private void ConfigToUI(HTMLExportConfig.HTMLExportConfig config)
    {
      if (config == null || config.Settings.Ajax == null)
      {
        useAjax.Value = AjaxMode.Internal;
      }
      else if (config.Settings.Ajax.AutoRefreshSeconds == null)
      {
        useAjax.Value = AjaxMode.External;
      }
      else
      {
        useAjax.Value = AjaxMode.ExternalWithAutoRefresh;

        ajaxRefresh.Value = config.Settings.Ajax.AutoRefreshSeconds;
      }

      eventNotStartedMessage.Value = config.Settings.EventNotStartedMessage;

      homePageLinkToControl.ConfigToUI(config.Settings.HTMLExportLinkTo);

      combinedEventControl.ConfigToUI(config.HTMLExportCombinedEvent);

      foreach (EventControl eventControl in eventControls)
      {
        if (eventControl.CombinedEventOrder != null)
        {
          HTMLExportConfig.HTMLExportEvent eventConfig = null;

          if (config.HTMLExportEvent != null)
          {
            foreach (HTMLExportConfig.HTMLExportEvent findConfig in config.HTMLExportEvent)
            {
              if (findConfig.CombinedEventOrder == eventControl.CombinedEventOrder.Value)
              {
                eventConfig = findConfig;
                break;
              }
            }
          }

          eventControl.ConfigToUI(eventConfig);
        }
      }
    }

    /// <summary>
    /// Ticks the list entries whose names match the stored names. For each stored name only the
    /// first entry with that name is taken, and names with no current entry are dropped: stored [A,
    /// C] against entries [A, B] ticks only A. A null stored list unticks everything.
    /// </summary>
    private void ConfigToUINamedItems<T>(HTMLExportNamedItem[] configItems, CheckBoxList<T> targetCheckBoxList) where T : INamedItem
    {
      List<T> valueList = new List<T>();

      if (configItems != null)
      {
        foreach (HTMLExportNamedItem configItem in configItems)
        {
          foreach (CheckBoxList<T>.CheckBoxListData data in targetCheckBoxList.Data)
          {
            if (data.Data.Name == configItem.Name)
            {
              valueList.Add(data.Data);
              break;
            }
          }
        }
      }

      targetCheckBoxList.Value = valueList.ToArray();
    }

    /// <summary>
    /// Runs through Application.BackgroundProcess. It refreshes the cached data so the files show
    /// current results, saves the search-engine preference, builds every file from the current
    /// screen config, then delivers the files by the chosen upload type.
    /// </summary>
    private void DoExport()
    {
      DataTableCacheRefresh();

      Application.WriteIniSetting(StopSearchEnginesIniName, stopSearchEngines.Value.ToString().ToLower());

      string mainFileName;

      switch (uploadType.Value)
      {
        case UploadType.LoadOnline:
          mainFileName = "index.html";
          break;

        default:
          // Local file names go through MakeFilenameNoExtension and get .html added; online
          // uploads always use index.html.
          mainFileName = CommonFunctions.MakeFilenameNoExtension(indexFilename.Value, true) + ".html";
          break;
      }

      // The CSS override applies only to local types, and only when its box is ticked; otherwise
      // null is passed.
      string cssBaseUrlOverrideEnabled = uploadType.ValueSelected && uploadType.Value != UploadType.LoadOnline && useCSSBaseUrlOverride.Value ? cssBaseUrlOverride.Value : null;

      IHTMLFile[] files = HTMLExport.CreateEventFiles(Application, stopSearchEngines.Value, cssBaseUrlOverrideEnabled, DataTableCacheGet.Event, mainFileName, resultsLog.LogMessage, UIToConfig());

      if (uploadType.Value == UploadType.LoadOnline)
      {
        foreach (IHTMLFile file in files)
        {
          bool ok = false;

          // The writer is created on the first attempt and reused for the retry. It renders the
          // file straight into the request stream and supplies the content type.
          WebServiceResult.RequestStreamWriteDelegate fileWriter = null;

          for (int tryUpload = 0; tryUpload < MaxAttemptsPerFile && !ok; tryUpload++)
          {
            NameValueCollection formValues = new NameValueCollection();

            formValues.Add("filename", file.FilenameNoPath);

            bool rebuildIndexFiles = false;

            // The rebuild request goes only with index.html and only while the flag is set. A
            // successful upload clears the flag, so later runs do not ask again until the next
            // manual write or timer start.
            if (file.FilenameNoPath == "index.html" && onlineRebuildIndexFilesNextRun)
            {
              formValues.Add("rebuildindexfiles", bool.TrueString);

              rebuildIndexFiles = true;
            }

            if (fileWriter == null)
            {
              fileWriter = delegate (Stream stream)
              {
                file.Render(stream);

                return file.ContentType;
              };
            }

            if (loadOnlineControl.CallWebService(OnlineResultsCommand.UploadFile, onlineFoldersYear.Value.Folder, formValues, fileWriter, null))
            {
              outputLog.LogMessage(file.FilenameNoPath + " loaded to " + onlineFoldersYear.Value.FullUrl);

              if (rebuildIndexFiles)
              {
                onlineRebuildIndexFilesNextRun = false;
              }

              ok = true;
            }
          }

          // A file that fails every attempt stops the whole load. With files index.html, a.html
          // and b.html, a double failure on a.html means b.html is never sent.
          if (!ok)
          {
            outputLog.LogMessage(file.FilenameNoPath + " FAILED after " + MaxAttemptsPerFile + " attempts! Load aborted.");

            return;
          }
        }

        return;
      }
      
      // Local types first save every file into the folder; FTP then sends that folder.
      foreach (IHTMLFile file in files)
      {
        HTMLExport.Save(file, folder.Value);
      }

      outputLog.LogMessage("HTML files created.");
        
      if (uploadType.Value == UploadType.CreateLocalThenFTP)
      {
        // All five FTP values, the password included, are written to the ini setting before
        // uploading, so the next open restores them.
        ConnectionString ftpConnectionString = new ConnectionString();

        ftpConnectionString.Add(FTPConnectionStringNames.Server.ToString(), ftpServer.Value);
        ftpConnectionString.Add(FTPConnectionStringNames.Username.ToString(), ftpUsername.Value);
        ftpConnectionString.Add(FTPConnectionStringNames.Password.ToString(), ftpPassword.Value);
        ftpConnectionString.Add(FTPConnectionStringNames.Path.ToString(), ftpPath.Value);
        ftpConnectionString.Add(FTPConnectionStringNames.Passive.ToString(), ftpPassive.Value.ToString());

        Application.WriteIniSetting(FtpIniSettingsName, ftpConnectionString.ToString());

        FTP ftp = new FTP(Application, ftpServer.Value, ftpUsername.Value, ftpPassword.Value, ftpPassive.Value);

        // Not recursive, so only files directly in the folder are sent. Errors are printed only
        // when the upload reports failure, so messages from retries that later succeeded are not
        // shown after a successful run.
        if (ftp.UploadDirectory(folder.Value, ftpPath.Value, false))
        {
          outputLog.LogMessage("FTP successful.");
        }
        else
        {
          foreach (string error in ftp.Errors)
          {
            outputLog.LogMessage(error);
          }
        }
      }
    }

    /// <summary>
    /// Locks the settings while the timer runs and unlocks them when it stops. Starting the timer
    /// also requests an index rebuild, so the first timed run refreshes the online index.
    /// </summary>
    private void StartStopTimer(bool nowRunning)
    {
      RedrawSmoothly(delegate ()
      {
        stopSearchEngines.Enabled = !nowRunning;
        uploadType.Enabled = !nowRunning;
        folder.Enabled = !nowRunning;
        indexFilename.Enabled = !nowRunning;
        ftpServer.Enabled = !nowRunning;
        ftpUsername.Enabled = !nowRunning;
        ftpPassword.Enabled = !nowRunning;
        ftpPath.Enabled = !nowRunning;
        loadOnlineControl.Enabled = !nowRunning;
        onlineFoldersYear.Enabled = !nowRunning;
        useCSSBaseUrlOverride.Enabled = !nowRunning;
        useAjax.Enabled = !nowRunning;
        ajaxRefresh.Enabled = !nowRunning;
        eventNotStartedMessage.Enabled = !nowRunning;
        cssBaseUrlOverride.Enabled = !nowRunning;
        homePageLinkToControl.Enabled = !nowRunning;
        combinedEventControl.Enabled = !nowRunning;

        foreach (EventControl eventControl in eventControls)
        {
          eventControl.Enabled = !nowRunning;
        }

        configurationSave.Enabled = !nowRunning;
      });

      if (nowRunning)
      {
        onlineRebuildIndexFilesNextRun = true;
      }
    }

    /// <summary>
    /// Saves the settings under the name given; a name already used by another saved
    /// configuration is refused.
    /// </summary>
    private void ConfigurationSave()
    {
      // Refuses when the typed name differs from the selected one and some saved configuration
      // already has it. Saving under the selected name overwrites that entry. With [New
      // Configuration] selected the value is null, so any name already in use is refused.
      if (configurationSelector.Value != configurationName.Value && Array.Exists(DataTableCacheGet.Event.CombinedEvent.HtmlExportConfig, MatchesConfigurationName))
      {
        Application.ShowError("A configuration with this name already exists.");
        return;
      }
      RunTransactionShowError(SaveConfiguration, ConfigurationSaveCompleted);
    }

    /// <summary>
    /// Asks before deleting the selected configuration; the transaction runs only if the user
    /// confirms.
    /// </summary>
    private void ConfigurationDelete()
    {
      Application.ShowQuestion("Delete configuration " + configurationSelector.Value + "?", delegate
      {
        RunTransactionShowError(DeleteConfiguration, ConfigurationDeleteCompleted);
      });
    }

    /// <summary>
    /// Predicate for Array.Exists in ConfigurationSave; compares saved names with the typed name.
    /// </summary>
    private bool MatchesConfigurationName(HTMLExportConfig.HTMLExportConfig findName)
    {
      return findName.Name == configurationName.Value;
    }

    /// <summary>
    /// Rebuilds the saved list inside the transaction. It drops the selected configuration so a
    /// rename replaces it rather than duplicating it, appends the current screen under the typed
    /// name, sorts by name and saves the combined event. Renaming Configuration 1 to Sprint leaves
    /// one entry, Sprint.
    /// </summary>
    private void SaveConfiguration(DataTransaction transaction)
    {
      CombinedEvent combinedEvent = DataTableCacheGet.Event.CombinedEvent;

      List<HTMLExportConfig.HTMLExportConfig> configurations = new List<HTMLExportConfig.HTMLExportConfig>();

      foreach (SiTimingBase.HTMLExportConfig.HTMLExportConfig config in combinedEvent.HtmlExportConfig)
      {
        if (configurationSelector.Value != config.Name)
        {
          configurations.Add(config);
        }
      }

      HTMLExportConfig.HTMLExportConfig newConfig = UIToConfig();

      newConfig.Name = configurationName.Value;

      configurations.Add(newConfig);

      HTMLExportConfig.HTMLExportConfig[] configurationArray = configurations.ToArray();

      // Sorted with string.CompareTo, a culture-aware comparison, and the selector shows
      // configurations in this order.
      Array.Sort(configurationArray, delegate (HTMLExportConfig.HTMLExportConfig x, HTMLExportConfig.HTMLExportConfig y) { return x.Name.CompareTo(y.Name); });

      combinedEvent.HtmlExportConfig = configurationArray;

      combinedEvent.Save(transaction, false, false);
    }

    /// <summary>
    /// Refreshes the selector and selects the saved name, so the name box and the Delete button
    /// match the stored entry.
    /// </summary>
    void ConfigurationSaveCompleted()
    {
      Application.ShowMessage("Configuration saved.");

      ConfigurationSelectorRefresh();

      configurationSelector.Value = configurationName.Value;
    }

    /// <summary>
    /// Keeps every configuration except the selected one, then saves the combined event in the same
    /// transaction.
    /// </summary>
    private void DeleteConfiguration(DataTransaction transaction)
    {
      CombinedEvent combinedEvent = DataTableCacheGet.Event.CombinedEvent;

      List<HTMLExportConfig.HTMLExportConfig> configurations = new List<HTMLExportConfig.HTMLExportConfig>();

      foreach (SiTimingBase.HTMLExportConfig.HTMLExportConfig config in combinedEvent.HtmlExportConfig)
      {
        if (configurationSelector.Value != config.Name)
        {
          configurations.Add(config);
        }
      }

      combinedEvent.HtmlExportConfig = configurations.ToArray();

      combinedEvent.Save(transaction, false, false);
    }

    /// <summary>
    /// Refreshes the selector, which no longer has the deleted name, and reloads the screen from
    /// whatever entry is now selected.
    /// </summary>
    void ConfigurationDeleteCompleted()
    {
      Application.ShowMessage("Configuration deleted.");

      ConfigurationSelectorRefresh();

      ConfigurationConfigure();
    }
  }
}
