using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GaldaVio;
using GaldaVio.Common;

namespace ReaderUI
{
    [YAXLib.YAXComment("GaldaVio.ReaderUI application settings file, please do not edit!")]
    public class ApplicationSettings
    {
        #region private fields

        private Point _location;
        private List<string> _databaseHosts;

        #endregion

        #region construction and destruction

        public ApplicationSettings()
        {
            TextFileEncoding = Encoding.UTF8;
            LogLevel = GaldaVio.Common.LogLevel.Off;
            FractionType = FractionType.Centi;
        }

        #endregion

        #region properties

        [YAXLib.YAXDontSerialize]
        public List<string> UpdateUriList { get; set; }

        [YAXLib.YAXDontSerialize]
        public Encoding TextFileEncoding { get; set; }

        [YAXLib.YAXComment("Defines the event identifier")]
        public ulong EventId { get; set; }

        [YAXLib.YAXComment("Defines the details of the log file")]
        public GaldaVio.Common.LogLevel LogLevel { get; set; }

        [YAXLib.YAXComment("The language code (culture string) to be selected")]
        public string UiLanguageCode { get; set; }

        [YAXLib.YAXComment("Defines the path to the application plugins - if this setting is empty or the directory does not exist, the 'plugins' folder in the application directory will be used")]
        public string PluginsPath { get; set; }

        public DateTime UpdateLastCheck { get; set; }
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = 1)]
        public int UpdateCheckFreqDays { get; set; }
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = "release")]
        public string UpdateChannel { get; set; }
        public List<GaldaVio.UpdateCheck.ValidVersion> UpdateIgnoreVersion { get; set; }
        public bool UpdateNewVersionAvailable { get; set; }

        [YAXLib.YAXComment("Defines whether to use seconds fractions")]
        public FractionType FractionType { get; set; }

        [YAXLib.YAXComment("Last text file location")]
        public string TextFileLocation { get; set; }

        [YAXLib.YAXComment("Defines the format which the text file will be saved in")]
        public ListFormat TextFileFormat { get; set; }

        [YAXLib.YAXComment("The encoding that will be used while saving the plain text files, must be 'UTF-8' (default) - or - 'ASCII' - or - 'ANSI' - or - any numeric code page definition")]
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = "UTF-8")]
        public string TextFileEncodingString
        {
            get
            {
                if (Equals(TextFileEncoding, Encoding.UTF8))
                    return "UTF-8";
                if (Equals(TextFileEncoding, Encoding.ASCII))
                    return "ASCII";
                return Equals(TextFileEncoding, Encoding.Default) ? "ANSI" : TextFileEncoding.CodePage.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                switch (value.ToUpper())
                {
                    case "UTF-8":
                        TextFileEncoding = Encoding.UTF8;
                        break;
                    case "ANSI":
                        TextFileEncoding = Encoding.Default;
                        break;
                    case "ASCII":
                        TextFileEncoding = Encoding.ASCII;
                        break;
                    default:
                        int codepage;
                        if (int.TryParse(value, out codepage))
                        {
                            try
                            {
                                TextFileEncoding = Encoding.GetEncoding(int.Parse(value));
                            }
                            catch (Exception)
                            {
                                TextFileEncoding = Encoding.UTF8;
                            }
                        }
                        break;
                }
            }
        }

        [YAXLib.YAXComment("Last position of the applications main window")]
        public Point Location
        {
            get
            {
                if (Screen.AllScreens.Any(currScreen => currScreen.WorkingArea.Contains(_location))) return _location;
                _location = Screen.PrimaryScreen.WorkingArea.Location;
                return _location;
            }
            set { _location = value; }
        }

        [YAXLib.YAXComment("Last size of the applications main window")]
        public Size Size { get; set; }

        [YAXLib.YAXComment("Last used input device type")]
        public ReaderDeviceType InputDeviceType { get; set; }

        [YAXLib.YAXComment("Last used output device type")]
        public ReaderDeviceType OutputDeviceType { get; set; }

        [YAXLib.YAXComment("Last used input device")]
        public string InputDeviceName { get; set; }

        [YAXLib.YAXComment("Last used output device - or - name of last used plugin")]
        public string OutputDeviceName { get; set; }

        [YAXLib.YAXComment("List of hostnames or IP addresses of the database server, see Database connection strings.txt for details.")]
        public List<string> DatabaseHosts
        {
            get { return _databaseHosts; }
            set { _databaseHosts = value; }
        }

        [YAXLib.YAXComment("Port number of the database server for MySQL Server")]
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = 3306)]
        public int DatabasePortMySql { get; set; }

        [YAXLib.YAXComment("User name to be used to connect to the database server")]
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = "galdavio")]
        public string DatabaseUserName { get; set; }

        [YAXLib.YAXComment("Password to be used to connect to the database server")]
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = "galdavio")]
        public string DatabaseUserPassword { get; set; }

        [YAXLib.YAXComment("Schema (Database) to be used to connect to the database server")]
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = "localhost")]
        public string DatabaseSchemaName { get; set; }

        [YAXLib.YAXComment("The type of the database server")]
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = DatabaseType.MySql)]
        public DatabaseType DatabaseType { get; set; }

        [YAXLib.YAXComment("If you require to have a custom connection string for your database, specify it here. All over Database* properties will be ignored (except DatabaseType). Leave empty to ignore this setting.")]
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Warning, DefaultValue = "")]
        public string DatabaseCustomConnectionString { get; set; }

        [YAXLib.YAXComment("Indicates whether the settings section is shown or not")]
        public bool ShowSettings { get; set; }

        public string SiLiveSoapUrl { get; set; }

        [YAXLib.YAXComment("GaldaVio Live SOAP Service API Key")]
        public string SiLiveSoapApiKey { get; set; }

        [YAXLib.YAXComment("GaldaVio Live SOAP Service event identifier")]
        public string SiLiveSoapEventId { get; set; }

        [YAXLib.YAXComment("GaldaVio Live SOAP Service filter codenumber")]
        public int SiLiveSoapFilterCn { get; set; }

        [YAXLib.YAXComment("GaldaVio Live SOAP Service filter offset")]
        public int SiLiveSoapFilterOffset { get; set; }

        [YAXLib.YAXComment("GaldaVio Live SOAP Service filter start date")]
        public DateTime SiLiveSoapFilterStartDate { get; set; }

        [YAXLib.YAXComment("GaldaVio Live SOAP Service filter end date")]
        public DateTime SiLiveSoapFilterEndDate { get; set; }

        #endregion

        private static void _addItemToList(ref List<string> list, string item, bool insertOnTop)
        {
            if (list == null) list = new List<string>();

            if (list.Count != 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (!string.Equals(list[i], item, StringComparison.CurrentCultureIgnoreCase)) continue;
                    list.RemoveAt(i);
                    break;
                }
            }

            if (insertOnTop)
                list.Insert(0, item);
            else
                list.Add(item);
        }

        #region methods

        #region database

        public void AddDatabaseHost(string host)
        {
            _addItemToList(ref _databaseHosts, host, true);
        }

        #endregion

        #endregion

        #region static methods

        public static void Deserialize(string filename, out ApplicationSettings instance)
        {
            var parser = new YAXLib.YAXSerializer(typeof(ApplicationSettings), YAXLib.YAXExceptionHandlingPolicies.DoNotThrow, YAXLib.YAXExceptionTypes.Warning);
            try
            {
                instance = (ApplicationSettings)parser.DeserializeFromFile(filename);
            }
            catch (Exception e)
            {
                Program.OnLogEvent("Failed to deserialize (load) settings.", e);
                instance = new ApplicationSettings();
            }
            if (parser.ParsingErrors != null && parser.ParsingErrors.Count > 0)
            {
                for (int i = 0; i < parser.ParsingErrors.Count; i++)
                {
                    Program.OnLogEvent(string.Format("ParsingError of type '{1}' occured while loading settings: {0}", parser.ParsingErrors[i].Key.Message, parser.ParsingErrors[i].Value), GaldaVio.Common.LogLevel.Warning);
                }
            }
        }

        public static void Serialize(string filename, ApplicationSettings instance)
        {
            var parser = new YAXLib.YAXSerializer(typeof(ApplicationSettings), YAXLib.YAXExceptionHandlingPolicies.ThrowErrorsOnly, YAXLib.YAXExceptionTypes.Error);
            try
            {
                parser.SerializeToFile(instance, filename);
            }
            catch (Exception e)
            {
                Program.OnLogEvent("Failed to serialize (save) settings.", e);
            }
            if (parser.ParsingErrors != null && parser.ParsingErrors.Count > 0)
            {
                for (int i = 0; i < parser.ParsingErrors.Count; i++)
                {
                    Program.OnLogEvent(string.Format("ParsingError of type '{1}' occured while saving settings: {0}", parser.ParsingErrors[i].Key.Message, parser.ParsingErrors[i].Value), GaldaVio.Common.LogLevel.Warning);
                }
            }
        }

        #endregion
    }
}
