namespace GaldaVio.Localization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using Common;

    /// <summary>
    /// Stellt Funktionen zum Laden einzelner Resourcen einer bestimmten Sprache (z.B. control ".Text") zur Verfügung.
    /// </summary>
    public class Localization
    {
        /// <summary>
        /// Wird aufgerufen, wenn ein Fehler aufgetreten ist.
        /// </summary>
        public event FileLoggerEventHandler ErrorOccured;

        /// <summary>
        /// Wird aufgerufen wenn die Resourceklasse den Wert nicht finden kann.
        /// </summary>
        public event ItemMissingEventHandler ItemMissing;

        const string ROOT_TAG = "localization";
        const string LANGUAGE_TAG = "language";
        const string STRINGS_ROOT = "strings";
        const string STRING_TAG = "string";
        const string STRING_KEY_ATTRIBUTE = "key";
        const string STRING_DIALOG_ATTRIBUTE = "dialog";
        const string DEFAULT_VAL = "ÜPoiuztrDfghJKlöLkjVCvbn";
        const string DEFAULT_LANGUAGE_CODE = "en-GB";

        private List<Language> _availLanguages;
        private Language _currentLanguage;
        private XmlDocument _xmlCurrLang;

        /// <summary>
        /// Löst das ItemMissingLocalization aus.
        /// </summary>
        private void OnItemMissing(string dialog, string key)
        {
            if (ItemMissing != null)
            {
                ItemMissing(this, new ItemMissingEventArgs(dialog, key));
            }
        }

        /// <summary>
        /// Löst das ErrorOccured-Ereignis aus.
        /// </summary>
        private void OnErrorOccured(Exception e)
        {
            if (ErrorOccured != null)
            {
                ErrorOccured(null, new FileLoggerEventArgs(e));
            }
        }

        /// <summary>
        /// Überprüft und strukturiert eine Formatierungsstring.
        /// </summary>
        /// <param name="format">Der ursprünglich geladene Formatstring.</param>
        /// <param name="args">Die Argumente für die String.Format()-Funktion.</param>
        /// <returns>Der formatierte String.</returns>
        private static string _parseArgumentsToString(string format, params object[] args)
        {
            // Replace escaped strings in pattern
            format = format.Replace(@"\n", "\n");
            format = format.Replace(@"\r", "\r");
            format = format.Replace(@"\t", "\t");

            // If there are no args, we cannot use string.format.
            // Return raw string.
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return String.Format(format, args);
            }
            catch (Exception)
            {
                return format;
            }
        }

        /// <summary>
        /// Wandelt einen Wert in ein XPath-Stringliteral um.
        /// </summary>
        /// <param name="value">Der umzuwandelnde Wert.</param>
        /// <returns>Das XPath-Literal.</returns>
        private static string _toXPathLiteral(string value)
        {
            if (value == null) return "''";
            if (!value.Contains('\'')) return "'" + value + "'";
            if (!value.Contains('"')) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        #region Properties

        /// <summary>
        /// Gibt an oder setzt an, ob die Sprachdatei schreibgeschützt ist.
        /// </summary>
        public bool IsFileReadOnly { get; set; }

        /// <summary>
        /// Gibt an oder setzt an, ob Exceptions von den Methoden geworfen werden dürfen.
        /// </summary>
        public bool ThrowExceptions { get; set; }

        /// <summary>
        /// Gibt an oder setzt an, in welchem Pfad die zu ladenden Sprachdateien liegen.
        /// </summary>
        public string LanguageFilesPath { get; set; }

        /// <summary>
        /// Gibt an oder setzt an, welche Version der Language Files benötigt wird.
        /// </summary>
        public string RequiredVersion { get; set; }

        /// <summary>
        /// Ruft die aktuell geladene Sprache ab.
        /// </summary>
        public Language CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                if (!File.Exists(value.FilePath))
                {
                    OnErrorOccured(new ArgumentException("value: The file defined in the argument does not exists."));
                    if (ThrowExceptions) throw new ArgumentException("value: The file defined in the argument does not exists.");
                    return;
                }
                _xmlCurrLang = new XmlDocument();
                _xmlCurrLang.XmlResolver = null;
                try
                {
                    _xmlCurrLang.Load(value.FilePath);
                }
                catch (Exception e)
                {
                    OnErrorOccured(e);
                    if (ThrowExceptions) throw;
                    return;
                }
                _currentLanguage = value;
            }
        }

        /// <summary>
        /// Ruft eine Liste von geladenen Sprachen ab.
        /// </summary>
        public List<Language> AvailableLanguages
        {
            get { return _availLanguages ?? (_availLanguages = new List<Language>()); }
        }

        /// <summary>
        /// Ruft die aktuelle Standardsprache ab.
        /// </summary>
        public Language DefaultLanguage
        {
            get
            {
                if (_availLanguages == null || _availLanguages.Count == 0)
                {
                    return null;
                }
                return _availLanguages.FirstOrDefault(item => item.IsDefault);
            }
        }

        /// <summary>
        /// Ruft den Code der Standardsprache ab.
        /// </summary>
        public string DefaultLanguageCode
        {
            get
            {
                return DEFAULT_LANGUAGE_CODE;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse
        /// </summary>
        public Localization()
        {
            _availLanguages = new List<Language>();
            ThrowExceptions = true;
            IsFileReadOnly = true;
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse mit einem angegebenen Sprachdateipfad.
        /// </summary>
        /// <param name="languageFilesPath">Pfad zu den Sprachdateien.</param>
        public Localization(string languageFilesPath)
            : this()
        {
            LanguageFilesPath = languageFilesPath;
        }

        /// <summary>
        /// Initialisiert eine neue Klasseninstanz mit den angegebenen Sprachdateien. Aktuell wird überprüft. ob die Version die der Sprachdatei entspricht mit der gegebenen Version übereinstimmt.
        /// </summary>
        /// <param name="languageFilesPath">Pfad zu den Sprachdateien.</param>
        /// <param name="requiredVersion">Die benötige Version der Sprachdateien.</param>
        public Localization(string languageFilesPath, string requiredVersion)
            : this(languageFilesPath)
        {
            RequiredVersion = requiredVersion;
        }

        /// <summary>
        /// Gibt eine Sprache per Code zurück.
        /// </summary>
        /// <param name="code">Language-Code (z.B. en-GB)</param>
        public Language FindLanguageByCode(string code)
        {
            if (_availLanguages == null || _availLanguages.Count == 0)
            {
                return null;
            }

            return _availLanguages.FirstOrDefault(item => String.Equals(item.Code, code, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Ruft die verfügbaren Sprachen ab.
        /// </summary>
        /// <returns>Eine Liste der verfügbaren Sprachen</returns>
        public List<Language> GetAvailableLanguages()
        {
            _availLanguages = new List<Language>();
            if (!Directory.Exists(LanguageFilesPath))
            {
                return _availLanguages;
            }

            string[] langFiles = Directory.GetFiles(LanguageFilesPath, "*.language");
            if (langFiles.Length == 0)
            {
                OnErrorOccured(new FileNotFoundException("No file results for '*.language' in " + LanguageFilesPath));
                return _availLanguages;
            }

            XmlDocument xmlDoc = null;
            XmlNode rootNode = null;
            XmlNode languageNode = null;
            XmlNode childNode = null;
            Language lanItem = null;
            foreach (string file in langFiles)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                try
                {
                    xmlDoc.Load(file);
                }
                catch (Exception e)
                {
                    OnErrorOccured(e);
                    continue;
                }

                rootNode = xmlDoc[ROOT_TAG];
                if (rootNode == null)
                {
                    OnErrorOccured(new XmlException("The root tag localization has not been found."));
                    continue;
                }
                languageNode = rootNode[LANGUAGE_TAG];
                if (languageNode == null)
                {
                    OnErrorOccured(new XmlException("The root tag language has not been found."));
                    continue;
                }
                lanItem = new Language(file);

                childNode = languageNode["code"];
                if (childNode != null)
                {
                    lanItem.Code = childNode.InnerText;
                }
                if (lanItem.Code == DEFAULT_LANGUAGE_CODE)
                {
                    lanItem.IsDefault = true;
                }

                childNode = languageNode["name"];
                if (childNode != null)
                {
                    lanItem.Name = childNode.InnerText;
                }

                childNode = languageNode["description"];
                if (childNode != null)
                {
                    lanItem.Description = childNode.InnerText;
                }

                childNode = languageNode["translator"];
                if (childNode != null)
                {
                    lanItem.Translator = childNode.InnerText;
                }

                childNode = languageNode["copyright"];
                if (childNode != null)
                {
                    lanItem.Copyright = childNode.InnerText;
                }

                childNode = languageNode["version"];
                if (childNode != null)
                {
                    lanItem.Version = childNode.InnerText.Trim();
                }

                childNode = languageNode["IsoAlphaCode"];
                if (childNode != null)
                {
                    lanItem.IsoAlphaCode = childNode.InnerText;
                }

                childNode = languageNode["image"];
                if (childNode != null)
                {
                    lanItem.Image = Convert.FromBase64String(childNode.InnerText);
                }

                if (!String.IsNullOrEmpty(RequiredVersion))
                {
                    lanItem.IsCompatible = RequiredVersion == lanItem.Version;
                }

                _addLanguageToList(lanItem);
            }

            return _availLanguages;
        }

        /// <summary>
        /// Überprüft, ob eine bestimmte Sprache verfügbar ist.
        /// </summary>
        /// <param name="code">Der Suchbegriff nach dem Sprachcode</param>
        /// <returns>true, falls die Sprache verfügbar ist, ansosnten false.</returns>
        public bool HasLanguage(string code)
        {
            if (_availLanguages == null || _availLanguages.Count == 0)
            {
                return false;
            }
            return _availLanguages.Any(item => String.Equals(item.Code, code, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Setzt eine Sprache für die Localization.
        /// </summary>
        /// <param name="code">Die Sprache die geladnen werden soll, kann mit Hilfe von HasLanguage abgeprüft werden.</param>
        /// <returns>true wenn das Setzen geklappt hat.</returns>
        public bool SetLanguage(string code)
        {
            if (_availLanguages == null || _availLanguages.Count == 0) return false;

            foreach (Language item in _availLanguages.Where(item => String.Equals(item.Code, code, StringComparison.CurrentCultureIgnoreCase)))
            {
                CurrentLanguage = item;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stellt die Standardsprache wieder her.
        /// </summary>
        /// <returns></returns>
        public bool SetDefaultLanguage()
        {
            return SetLanguage(DEFAULT_LANGUAGE_CODE);
        }

        /// <summary>
        /// Läd einen Wert aus der Resource.
        /// </summary>
        /// <param name="key">Lädt auf Basis des Keys aus der Resource.</param>
        /// <param name="defaultValue">Rückgabewert falls aus der Resource nicht geladen werden kann.</param>
        /// <returns>Den geladenen Resourcestring für den verlangten Wert.</returns>
        public string LoadStringResource(string key, string defaultValue)
        {
            return LoadStringResource(String.Empty, key, defaultValue);
        }

        /// <summary>
        /// Lädt einen String aus der Resource und den gegebenen Argumenten.
        /// </summary>
        /// <param name="key">Zu ladender Key.</param>
        /// <param name="defaultValue">Standardstring falls nicht geladen werden kann.</param>
        /// <param name="args">Argumente des zu ladenden Strings.</param>
        /// <returns></returns>
        public string LoadStringResource(string key, string defaultValue, params object[] args)
        {
            return LoadStringResource(String.Empty, key, defaultValue, args);
        }

        /// <summary>
        /// Läd einen Wert aus der Resource.
        /// </summary>
        /// <param name="dialog">Das Form aus der Resource</param>
        /// <param name="key">Lädt auf Basis des Keys aus der Resource.</param>
        /// <param name="defaultValue">Rückgabewert falls aus der Resource nicht geladen werden kann.</param>
        /// <returns>Den geladenen Resourcestring für den verlangten Wert.</returns>
        public string LoadStringResource(string dialog, string key, string defaultValue)
        {
            return LoadStringResource(dialog, key, defaultValue, null);
        }

        /// <summary>
        /// Lädt einen String aus der Resource anhand der angegeben Argumente.
        /// </summary>
        /// <param name="dialog">Der Dialog/Form aus dem der String gesucht werden soll.</param>
        /// <param name="key">Der Key für den gesuchten String.</param>
        /// <param name="args">Argumente für den gesuchten String.</param>
        /// <returns>Der gesuchte geladene String, der Argumente beinhaltet.</returns>
        public string LoadStringResource(string dialog, string key, string defaultValue, params object[] args)
        {
            if (_currentLanguage == null || _xmlCurrLang == null) return _parseArgumentsToString(defaultValue, args);

            XmlNode node = null;
            try
            {
                if (String.IsNullOrEmpty(dialog))
                {
                    // Use this code for dialog="" or without dialog properties (default value "")
                    node =
                        _xmlCurrLang.SelectSingleNode(
                            String.Format("/{0}/{1}/{2}[@{3}={4} and (not(@{5}) or @{5}='')]", ROOT_TAG, STRINGS_ROOT, STRING_TAG, STRING_KEY_ATTRIBUTE, _toXPathLiteral(key), STRING_DIALOG_ATTRIBUTE));
                }
                else
                {
                    node =
                        _xmlCurrLang.SelectSingleNode(
                            String.Format("/{0}/{1}/{2}[@{3}={4} and @{5}={6}]", ROOT_TAG, STRINGS_ROOT, STRING_TAG, STRING_KEY_ATTRIBUTE, _toXPathLiteral(key), STRING_DIALOG_ATTRIBUTE, _toXPathLiteral(dialog)));
                }
            }
            catch (Exception e)
            {
                OnErrorOccured(e);
                if (ThrowExceptions) throw;
                return _parseArgumentsToString(defaultValue, args);
            }

            if (node != null && node.ChildNodes.Count > 0)
            {
                node = node.ChildNodes[0];
                if (!String.IsNullOrEmpty(node.InnerText)) return _parseArgumentsToString(node.InnerText, args);
            }
            OnItemMissing(dialog, key);
            return _parseArgumentsToString(defaultValue, args);
        }

        /// <summary>
        /// Speichert einen Wert in der Resource.
        /// </summary>
        /// <param name="key">Der Key des Werts.</param>
        /// <param name="value">Der Wert der gespeichert werden soll.</param>
        /// <returns>true wenn der Wert erfolgreich gespeichert wurde.</returns>
        public bool SaveStringResource(string key, string value)
        {
            return SaveStringResource(String.Empty, key, value);
        }

        /// <summary>
        /// Speichert einen Wert unter dem angegebenen Key in der Resource für das angegebene From.
        /// </summary>
        /// <param name="dialog">Das Form wo der Wert abgelegt werden soll.</param>
        /// <param name="key">Der Key des Werts.</param>
        /// <param name="value">Der Wert der gespeichert werden soll.</param>
        /// <returns>true wenn der Wert erfolgreich gespeichert wurde.</returns>
        public bool SaveStringResource(string dialog, string key, string value)
        {
            if (key == null)
                throw new ArgumentNullException(STRING_KEY_ATTRIBUTE);
            if (IsFileReadOnly)
                throw new InvalidOperationException("Cannot save a string resource, the file is marked as readonly. Please set IsFileReadOnly property to false before you invoke this method.");
            if (_currentLanguage == null || _xmlCurrLang == null || String.IsNullOrEmpty(key)) return false;

            try
            {
                XmlNode stringsNode = _xmlCurrLang.SelectSingleNode(String.Format("/{0}/{1}", ROOT_TAG, STRINGS_ROOT));
                XmlNode stringNode;

                if (stringsNode == null)
                {
                    stringsNode = _xmlCurrLang.CreateElement(STRINGS_ROOT);
                    var xRoot = _xmlCurrLang.SelectSingleNode(String.Format("/{0}", ROOT_TAG));
                    if (xRoot != null)
                    {
                        xRoot.AppendChild(stringsNode);
                    }
                }

                if (String.IsNullOrEmpty(dialog))
                {
                    stringNode =
                        _xmlCurrLang.SelectSingleNode(String.Format("/{0}/{1}/{2}[attribute::{3}={4} and (not(attribute::{5}) or attribute::{5}='')]", ROOT_TAG, STRINGS_ROOT, STRING_TAG, STRING_KEY_ATTRIBUTE, _toXPathLiteral(key), STRING_DIALOG_ATTRIBUTE));
                }
                else
                {
                    stringNode =
                        _xmlCurrLang.SelectSingleNode(String.Format("/{0}/{1}/{2}[attribute::{3}={4} and attribute::{5}={6}]",
                            ROOT_TAG, STRINGS_ROOT, STRING_TAG, STRING_KEY_ATTRIBUTE, _toXPathLiteral(key), STRING_DIALOG_ATTRIBUTE, _toXPathLiteral(dialog)));
                }

                if (stringNode == null)
                {
                    stringNode = _xmlCurrLang.CreateElement(STRING_TAG);
                    // Add dialog if is set
                    if (!String.IsNullOrEmpty(dialog) && stringNode.Attributes != null)
                    {
                        stringNode.Attributes.Append(_xmlCurrLang.CreateAttribute(STRING_DIALOG_ATTRIBUTE));
                        stringNode.Attributes[0].Value = dialog;
                    }

                    // Add key
                    if (stringNode.Attributes != null)
                    {
                        stringNode.Attributes.Append(_xmlCurrLang.CreateAttribute(STRING_KEY_ATTRIBUTE));
                        stringNode.Attributes[stringNode.Attributes.Count - 1].Value = key;
                    }
                    var xRoot = _xmlCurrLang.SelectSingleNode(String.Format("/{0}/{1}", ROOT_TAG, STRINGS_ROOT));
                    if (xRoot != null)
                    {
                        xRoot.AppendChild(stringNode);
                    }
                }
                // Check if string containing illegal LF and CR characters
                string newText = Helper.RemoveInvalidXmlCharacters(value);
                if (newText.Contains('\t') || newText.Contains('\r') || newText.Contains('\n'))
                {
                    var cData = _xmlCurrLang.CreateCDataSection(newText);
                    stringNode.InnerText = String.Empty;
                    stringNode.AppendChild(cData);
                }
                else
                {
                    stringNode.InnerText = Helper.RemoveInvalidXmlCharacters(value);
                }
                _xmlCurrLang.Save(CurrentLanguage.FilePath);
            }
            catch (Exception e)
            {
                OnErrorOccured(e);
                if (ThrowExceptions) throw;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Überprüft, ob ein String für ein bestimmtes Steuerelement in der Resource vorhanden ist.
        /// </summary>
        /// <param name="dialog">Das Dialog-Element im aktuellen Language-File mit dem Namen des controls</param>
        /// <param name="key">Der Key nach dem gesucht werden soll.</param>
        /// <returns>true falls der String vorhanden ist</returns>
        public bool HasStringResource(string dialog, string key)
        {
            string resultString = LoadStringResource(dialog, key, DEFAULT_VAL);
            return resultString != DEFAULT_VAL;
        }

        /// <summary>
        /// Überprüft, ob ein String für ein bestimmtes Steuerelement in der Resource vorhanden ist.
        /// </summary>
        /// <param name="key">Der Key nach dem gesucht werden soll.</param>
        /// <returns>true falls der String vorhanden ist</returns>
        public bool HasStringResource(string key)
        {
            string resultString = LoadStringResource(String.Empty, key, DEFAULT_VAL);
            return resultString != DEFAULT_VAL;
        }
        #endregion Public mehtods

        #region Helper Methods
        /// <summary>
        /// Fügt eine geladene Sprache in die einträgliste (_avaiableLanguages) ein, wenn die Sprache noch nicht vorhanden ist.
        /// </summary>
        /// <param name="item">Das zu ladene Sprachdateitem.</param>
        private void _addLanguageToList(Language item)
        {
            if (_availLanguages.Any(currItem => currItem.Code == item.Code)) return;
            _availLanguages.Add(item);
        }
        #endregion

        #region Static Members

        /// <summary>
        /// Erstellt eine neue leere Sprachdatei.
        /// </summary>
        /// <param name="fileName">FIlename incuding path.</param>
        /// <param name="language">Language reference with the data to be saved to the file.</param>
        public static void CreateEmptyLanguageFile(string fileName, Language language)
        {
            const string METADATA = "<language><code/><name/><description/><translator/><copyright/><version/><IsoAlphaCode/><image/></language>";
            string metaData = METADATA;
            var doc = new XmlDocument();
            if (language != null)
            {
                metaData = String.Format("<language><code>{0}</code><name>{1}</name><description>{2}</description><translator>{3}</translator><copyright>{4}</copyright><version>{5}</version><IsoAlphaCode>{6}</IsoAlphaCode><image/></language>",
                System.Security.SecurityElement.Escape(language.Code),
                System.Security.SecurityElement.Escape(language.Name),
                System.Security.SecurityElement.Escape(language.Description),
                System.Security.SecurityElement.Escape(language.Translator),
                System.Security.SecurityElement.Escape(language.Copyright),
                System.Security.SecurityElement.Escape(language.Version),
                System.Security.SecurityElement.Escape(language.IsoAlphaCode)
                );
            }

            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><localization>" + metaData + "<strings></strings></localization>");
            if (File.Exists(fileName)) throw new ArgumentException("The file already exists. Cannot overwrite existing files.");
            string directoryName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
            doc.Save(fileName);
        }

        /// <summary>
        /// Weist einem bestimmten Steuerelement einen Localization Wert aus der Resource zu.
        /// </summary>
        /// <param name="item">Das zu übersetzende Steuerelement</param>
        private static void _getLocalizationToControl(Localization localization, ToolStripItem item, string parentFormName)
        {
            string tagString = string.Empty;
            if (item.Tag != null)
            {
                tagString = item.Tag.ToString();
            }
            if (tagString.ToLower() == "no_translate" || string.IsNullOrEmpty(item.Name))
            {
                return;
            }
            if (!string.IsNullOrEmpty(parentFormName) && localization.HasStringResource(parentFormName, item.Name))
            {
                item.Text = localization.LoadStringResource(parentFormName, item.Name, item.Text);
            }
            else
            {
                item.Text = localization.LoadStringResource(item.Name, item.Text);
            }
            if (item.GetType() != typeof(ToolStripMenuItem))
            {
                return;
            }
            if (((ToolStripMenuItem)item).DropDownItems.Count == 0)
            {
                return;
            }
            foreach (ToolStripItem sItem in ((ToolStripMenuItem)item).DropDownItems)
            {
                _getLocalizationToControl(localization, sItem, parentFormName);
            }
        }

        /// <summary>
        /// Überträgt Sprachenwert vom Language File in eine Combobox
        /// </summary>
        /// <param name="control">Das zu übersetzende ComboBox-Steuerelement</param>
        /// <param name="text">Die Liste von Werten, welche vom Languagefile kommen</param>
        public static void GetLocalizationToComboBox(ComboBox control, string text)
        {
            // get selected Index
            var selectedIdx = control.SelectedIndex;
            control.Items.Clear();
            var strTokens = text.Split(',');
            if (strTokens.Length < 1)
            {
                return;
            }
            // check items
            control.Items.AddRange(strTokens.Where(x => x != null).Select(y => y.Trim(new[] { '"', ' ', '\'' })).Where(z => !String.IsNullOrEmpty(z)).ToArray());
            // set selected index
            if (selectedIdx < control.Items.Count)
            {
                control.SelectedIndex = selectedIdx;
            }
        }

        /// <summary>
        /// Überträgt Sprachenwert vom Language File in eine Combobox
        /// </summary>
        /// <param name="control">Das zu übersetzende ComboBox-Steuerelement</param>
        /// <param name="text">Die Liste von Werten, welche vom Languagefile kommen</param>
        public static void GetLocalizationToComboBox(ToolStripComboBox control, string text)
        {
            // get selected Index
            var selectedIdx = control.SelectedIndex;
            control.Items.Clear();
            var strTokens = text.Split(',');
            if (strTokens.Length < 1)
            {
                return;
            }
            // check items
            control.Items.AddRange(strTokens.Where(x => x != null).Select(y => y.Trim(new[] { '"', ' ', '\'' })).Where(z => !String.IsNullOrEmpty(z)).ToArray());
            // set selected index
            if (selectedIdx < control.Items.Count)
            {
                control.SelectedIndex = selectedIdx;
            }
        }

        /// <summary>
        /// Überträgt eine durch '|' getrennte Werteliste vom Language File in eine Combobox. Hat die
        /// Übersetzung nicht so viele Werte wie die Vorgabe, gelten die Werte der Vorgabe.
        /// </summary>
        /// <param name="control">Das zu übersetzende ComboBox-Steuerelement</param>
        /// <param name="text">Die Liste von Werten, welche vom Languagefile kommen</param>
        /// <param name="defaultText">Die Liste der Vorgabewerte</param>
        public static void GetLocalizationToComboBox(ComboBox control, string text, string defaultText)
        {
            var selectedIdx = control.SelectedIndex;
            control.Items.Clear();
            control.Items.AddRange(_getComboBoxItems(text, defaultText));
            if (selectedIdx < control.Items.Count)
            {
                control.SelectedIndex = selectedIdx;
            }
        }

        /// <summary>
        /// Überträgt eine durch '|' getrennte Werteliste vom Language File in eine Combobox. Hat die
        /// Übersetzung nicht so viele Werte wie die Vorgabe, gelten die Werte der Vorgabe.
        /// </summary>
        /// <param name="control">Das zu übersetzende ComboBox-Steuerelement</param>
        /// <param name="text">Die Liste von Werten, welche vom Languagefile kommen</param>
        /// <param name="defaultText">Die Liste der Vorgabewerte</param>
        public static void GetLocalizationToComboBox(ToolStripComboBox control, string text, string defaultText)
        {
            GetLocalizationToComboBox(control.ComboBox, text, defaultText);
        }

        private static string[] _getComboBoxItems(string text, string defaultText)
        {
            var defaults = defaultText.Split('|');
            var items = (text ?? defaultText).Split('|');
            return items.Length == defaults.Length ? items : defaults;
        }

        /// <summary>
        /// Weist einem bestimmten Steuerelement einen Localization Wert aus der Resource zu.
        /// </summary>
        /// <param name="item">Das zu übersetzende Steuerelement</param>
        public static void GetLocalizationToControl(Localization localization, Control item)
        {
            // does this control has a from the it belongs to?
            Form parentForm = item.FindForm();
            string parentFormName = (parentForm == null) ? string.Empty : parentForm.Name;
            string tagString = string.Empty;
            if (item.Tag != null)
            {
                tagString = item.Tag.ToString();
            }
            if (tagString.ToLower() != "no_translate" && !string.IsNullOrEmpty(item.Name))
            {
                if (!string.IsNullOrEmpty(parentFormName) && localization.HasStringResource(parentFormName, item.Name))
                {
                    item.Text = localization.LoadStringResource(parentFormName, item.Name, item.Text);
                }
                else
                {
                    item.Text = localization.LoadStringResource(item.Name, item.Text);
                }
            }
            // Strips behandeln
            if (item.GetType() == typeof(ToolStrip))
            {
                if (((ToolStrip)item).Items.Count == 0)
                {
                    return;
                }
                foreach (ToolStripItem sItem in ((ToolStrip)item).Items)
                {
                    _getLocalizationToControl(localization, sItem, parentFormName);
                }
            }
            else if (item.GetType() == typeof(StatusStrip))
            {
                if (((StatusStrip)item).Items.Count == 0)
                {
                    return;
                }
                foreach (ToolStripItem sItem in ((StatusStrip)item).Items)
                {
                    _getLocalizationToControl(localization, sItem, parentFormName);
                }
            }
            else if (item.GetType() == typeof(MenuStrip))
            {
                if (((MenuStrip)item).Items.Count == 0)
                {
                    return;
                }
                foreach (ToolStripItem sItem in ((MenuStrip)item).Items)
                {
                    _getLocalizationToControl(localization, sItem, parentFormName);
                }
            }
            else if (!item.HasChildren)
            {
                return;
            }

            foreach (Control citem in item.Controls)
            {
                GetLocalizationToControl(localization, citem);
            }
        }

        /// <summary>
        /// Schreibt items vom ToolStrip rekursive in die StringResource datei
        /// Wird nur verwendet wenn die Sprachdateien generiert bzw. erstellt werden.
        /// </summary>
        /// <param name="localization">Das Localization Objekt.</param>
        /// <param name="item">Das Item welches rekursive geprüft werden soll.</param>
        /// <param name="overwriteExisting">Soll ein bereits existierender Eintrag überschrieben werden.</param>
        private static void _enumFormToFile(Localization localization, ToolStripItem item, bool overwriteExisting, string parentFormName)
        {
            string tagString = string.Empty;
            if (item.Tag != null)
            {
                tagString = item.Tag.ToString();
            }
            localization.IsFileReadOnly = false;
            localization.SetLanguage(DEFAULT_LANGUAGE_CODE);
            if (tagString.ToLower() == "no_translate" || string.IsNullOrEmpty(item.Text))
            {
                return;
            }
            if (overwriteExisting)
            {
                localization.SaveStringResource(parentFormName, item.Name, item.Text);
            }
            else if (!localization.HasStringResource(parentFormName, item.Name))
            {
                localization.SaveStringResource(parentFormName, item.Name, item.Text);
            }
            if (item.GetType() != typeof(ToolStripMenuItem))
            {
                return;
            }
            if (((ToolStripMenuItem)item).DropDownItems.Count == 0)
            {
                return;
            }
            foreach (ToolStripItem sItem in ((ToolStripMenuItem)item).DropDownItems)
            {
                _enumFormToFile(localization, sItem, overwriteExisting, parentFormName);
            }
        }

        /// <summary>
        /// Erstellt oder ergänzt in der Standardsprachdatei die Einträge für die Steuerelemente des gegebenen Forms.
        /// </summary>
        /// <param name="localization">Das Localization Objekt, welches mit der Datei arbeiten soll.</param>
        /// <param name="item">Das zu lesende Form.</param>
        /// <param name="overwriteExisting">True wenn bestehende Einträge überschrieben werden sollen.</param>
        public static void EnumControlToLanguageFile(Localization localization, Control item, bool overwriteExisting)
        {
            // does this control has a from the it belongs to?
            Form parentForm = item.FindForm();
            string parentFormName = (parentForm != null) ? parentForm.Name : string.Empty;
            string tagString = string.Empty;
            if (item.Tag != null)
            {
                tagString = item.Tag.ToString();
            }
            localization.IsFileReadOnly = false;
            localization.SetLanguage(DEFAULT_LANGUAGE_CODE);
            if (tagString.ToLower() != "no_translate" && !string.IsNullOrEmpty(item.Text))
            {
                if (overwriteExisting)
                {
                    localization.SaveStringResource(parentFormName, item.Name, item.Text);
                }
                else if (!localization.HasStringResource(parentFormName, item.Name))
                {
                    localization.SaveStringResource(parentFormName, item.Name, item.Text);
                }
            }
            // Behandeln der Strips
            if (item.GetType() == typeof(ToolStrip))
            {
                if (((ToolStrip)item).Items.Count == 0)
                {
                    return;
                }
                foreach (ToolStripItem sItem in ((ToolStrip)item).Items)
                {
                    _enumFormToFile(localization, sItem, overwriteExisting, parentFormName);
                }
            }
            else if (item.GetType() == typeof(StatusStrip))
            {
                if (((StatusStrip)item).Items.Count == 0)
                {
                    return;
                }
                foreach (ToolStripItem sItem in ((StatusStrip)item).Items)
                {
                    _enumFormToFile(localization, sItem, overwriteExisting, parentFormName);
                }
            }
            else if (item.GetType() == typeof(MenuStrip))
            {
                if (((MenuStrip)item).Items.Count == 0)
                {
                    return;
                }
                foreach (ToolStripItem sItem in ((MenuStrip)item).Items)
                {
                    _enumFormToFile(localization, sItem, overwriteExisting, parentFormName);
                }
            }
            else if (!item.HasChildren)
            {
                return;
            }

            foreach (Control citem in item.Controls)
            {
                EnumControlToLanguageFile(localization, citem, overwriteExisting);
            }
        }
        #endregion
    }
}
