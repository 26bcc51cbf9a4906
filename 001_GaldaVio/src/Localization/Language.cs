using System;

namespace GaldaVio.Localization
{
    /// <summary>
    /// Stellt eine bestimmte Sprache aus dem Sprachordner dar.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Ruft einen String ab oder legt ihn fest, der den Kommentar der Sprache darstellt.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Ruft einen Code ab oder legt ihn fest (z.B. en-GB), der die Sprache darstellt.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Ruft einen String ab oder legt ihn fest, der den Namen der Sprache darstellt.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ruft einen String ab oder legt ihn fest, der die Beschreibung der Sprache darstellt.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Ruft einen String ab oder legt ihn fest, der den Übersetzer der Sprache darstellt.
        /// </summary>
        public string Translator { get; set; }

        /// <summary>
        /// Ruft einen String ab oder legt ihn fest, der die Copyrightinfo der Sprache darstellt. (Meist der Übersetzer + Copyright-Jahr)
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// Ruft einen String ab, der den Pfad der Sprachdatei (languagefile) darstellt.
        /// </summary>
        public string FilePath { get; private set;}

        /// <summary>
        /// Ruft einen String ab, der die Versionierung der Sprache darstellt.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Ruft einen String ab oder legt ihn fest, der das ISO Alpha Codes der Sprache darstellt (Länderkennung).
        /// </summary>
        public string IsoAlphaCode { get; set; }

        /// <summary>
        /// Ruft einen Boolwert ab oder legt ihn fest, der anzeigt, ob die Sprache die Standartsprache ist.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Ruft einen Boolwert ab oder legt ihn fest, der anzeigt, ob die Sprache mit der aktuellen ANT Software zu verwenden ist.
        /// </summary>
        public bool IsCompatible { get; set; }

        /// <summary>
        /// Ruft das Länderkennungs-Bild ab oder legt es fest.
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// Initalisiert die Klasseninstanz und die Standardwerte.
        /// </summary>
        public Language()
        {
            // Strings start empty rather than null so the loader can leave missing XML elements
            // unset and callers can compare or format without null checks; Image stays null.
            Comments = String.Empty;
            Code = String.Empty;
            Name = String.Empty;
            Description = String.Empty;
            Translator = String.Empty;
            Copyright = String.Empty;
            Version = String.Empty;
            IsoAlphaCode = String.Empty;
            // Only the loader sets IsDefault, and only for the code "en-GB"; DefaultLanguage
            // returns the first such entry.
            IsDefault = false;
            // Stays true unless a required version is set and this language's trimmed version
            // differs from it, so files are usable when no version is required.
            IsCompatible = true;
        }

        /// <summary>
        /// Initialisiert eine neue Klasseninstanz mit dem angegebenen Dateipfad.
        /// </summary>
        /// <param name="filepath"></param>
        internal Language(string filepath) : this()
        {
            // FilePath has a private setter and is set only here and in the other internal
            // constructors. The public constructor leaves it null, so such an instance cannot be
            // made current.
            FilePath = filepath;
        }
        /// <summary>
        /// Initialisiert eine neue Klasseninstanz mit dem angegebenen Dateipfad, dem Ländercode und dem Namen.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="code"></param>
        /// <param name="name"></param>
        internal Language(string filepath, string code, string name) : this()
        {
            // Chaining to this() keeps the empty defaults for every field not passed in.
            FilePath = filepath;
            Code = code;
            Name = name;
        }

        /// <summary>
        /// Initialisiert eine neue Klasseninstanz mit den angegebenen Daten.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="translator"></param>
        /// <param name="copyright"></param>
        internal Language(string filepath, string code, string name, string description, string translator, string copyright) : this()
        {
            // The loader builds each entry through the path-only constructor and then overwrites
            // single fields, so this overload is not the only way fields get filled.
            FilePath = filepath;
            Code = code;
            Name = name;
            Description = description;
            Translator = translator;
            Copyright = copyright;
        }
    }
}
