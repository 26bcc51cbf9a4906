using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Fonts;

namespace GaldaVio.Base
{
    /// <summary>
    /// Finds TrueType files for PDFsharp in this machine's font folders (the Windows fonts folder,
    /// /usr/share/fonts and the like). A family that is not installed falls back to Liberation
    /// Sans, DejaVu Sans or FreeSans, then to any font found; a missing bold or italic face is
    /// simulated from the regular one.
    /// </summary>
    internal class PdfFontResolver : IFontResolver
    {
        /// <summary>
        /// These are normalised family names, tried in this order once the requested family is
        /// missing.
        /// </summary>
        private static readonly string[] FallbackFamilies = { "liberationsans", "dejavusans", "freesans", "arial" };

        private Dictionary<string, string> files;
        private Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();

        private static string Normalise(string name)
        {
            // Lowercases the name and drops everything but letters and digits, so "Liberation
            // Sans" and the file "LiberationSans-Bold" become "liberationsans" and
            // "liberationsansbold".
            char[] chars = Array.FindAll(name.ToLowerInvariant().ToCharArray(), char.IsLetterOrDigit);
            return new string(chars);
        }

        private Dictionary<string, string> Files
        {
            get
            {
                // The folders are scanned once, on first use. The first file found for a key wins,
                // in folder order.
                if (files == null)
                {
                    files = new Dictionary<string, string>();
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    string[] folders = { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts") };
                    foreach (string folder in folders)
                    {
                        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                            continue;
                        foreach (string file in Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories))
                        {
                            string key = Normalise(Path.GetFileNameWithoutExtension(file));
                            // Only .ttf files are indexed; other font formats are never offered.
                            if (Path.GetExtension(file).ToLowerInvariant() == ".ttf" && !files.ContainsKey(key))
                                files.Add(key, file);
                        }
                    }
                }
                return files;
            }
        }

        private string Find(string family, string[] suffixes)
        {
            string file;
            foreach (string suffix in suffixes)
                if (Files.TryGetValue(family + suffix, out file))
                    return file;
            return null;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string[] regular = { "", "regular", "book", "roman" };
            // The suffixes follow common file names. For example, "bd" matches "arialbd" and "bi"
            // matches "arialbi".
            string[] styled = bold && italic ? new[] { "bolditalic", "boldoblique", "bi", "z" } : bold ? new[] { "bold", "bd", "b" } : italic ? new[] { "italic", "oblique", "i" } : regular;
            List<string> families = new List<string> { Normalise(familyName) };
            families.AddRange(FallbackFamilies);
            foreach (string family in families)
            {
                string file = Find(family, styled);
                if (file != null)
                    return new FontResolverInfo(file);
                file = Find(family, regular);
                if (file != null)
                    return new FontResolverInfo(file, bold, italic);
            }
            // The last resort is the first indexed file, simulated to the requested style.
            foreach (string file in Files.Values)
                return new FontResolverInfo(file, bold, italic);
            throw new InvalidOperationException("No TrueType font was found on this machine for printing to PDF.");
        }

        /// <summary>
        /// faceName is the file path ResolveTypeface returned. The lock guards the cache because
        /// the resolver is shared by all destinations.
        /// </summary>
        public byte[] GetFont(string faceName)
        {
            byte[] bytes;
            lock (data)
            {
                if (!data.TryGetValue(faceName, out bytes))
                {
                    bytes = File.ReadAllBytes(faceName);
                    data.Add(faceName, bytes);
                }
            }
            return bytes;
        }
    }
}
