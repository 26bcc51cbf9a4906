using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Reflection;
using GaldaVio.Resources;

namespace ReaderUI
{
    /// <summary>
    /// GaldaVio country table
    /// </summary> 
    public static class Countries
    {
        /// <summary>
        /// Items from country list
        /// </summary> 
        public static List<Country> Items { get; set; }

        /// <summary>
        /// Load items from resource to list
        /// </summary> 
        public static void Load()
        {
            int iterator;
            // The table is split on CRLF only, so a table with bare LF endings becomes one header
            // line and nothing loads.
            string[] lines = countries.countries_table.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            ResourceManager rm = new ResourceManager("GaldaVio.Resources.countries", Assembly.GetExecutingAssembly());

            Country item = null;
            Bitmap flag;

            uint identifier = 0, isoNumericCode = 0;

            // Each call replaces the list, so countries are never added twice.
            Items = new List<Country>();

            // Starts at 1 because the first line of the table is a header row.
            for (iterator = 1; iterator < lines.Length; iterator++)
            {
                // Every quote is stripped before splitting, so a quoted field that holds a comma
                // yields more than seven values and its row is skipped.
                lines[iterator] = lines[iterator].Replace("\"", "");

                string[] values = lines[iterator].Split(new string[] { "," }, StringSplitOptions.None);

                // Only rows with exactly seven values are loaded; blank lines, such as a trailing
                // empty line, fall through here.
                if (values.Length == 7)
                {
                    identifier = 0;
                    isoNumericCode = 0;
                    
                    uint.TryParse(values[0], out identifier);
                    uint.TryParse(values[2], out isoNumericCode);

                    // Identifier 0 means the first field was missing or not a number, and the row
                    // is dropped; an unparsable numeric code is kept as 0.
                    if (identifier != 0)
                    {

                        item = new Country(
                            identifier,
                            values[1],
                            isoNumericCode,
                            values[3],
                            values[4],
                            values[5]);

                        try
                        {
                            // The resource name is "_" plus the first field as written, e.g. "12"
                            // looks up "_12". A missing resource gives null; a resource that is
                            // not a Bitmap throws and lands in the catch.
                            flag = (Bitmap)rm.GetObject("_" + values[0]);
                            item.Flag = flag;
		            }
                        catch (Exception) 
                        {
                            item.Flag = null;
                        }

                        Items.Add(item);
                    }
                }
            }
        }
        
        /// <summary>
        /// Get item from country list
        /// </summary>
        /// <param name="identifier">The identifier of country</param>
        /// <returns>The country item or null if not found.</returns>
        public static Country FindItem(uint identifier)
        {
            // Returns null when called before Load.
            if (Items == null)
                return null;

            if (Items.Count == 0)
                return null;

            // If identifiers repeat, the first loaded row wins.
            return Items.FirstOrDefault(item => item.Identifier == identifier);
        }
        
        public static Country FindItemByIsoAlphaCode(string isoAlphaCode)
        {
            if (Items == null)
                return null;

            if (Items.Count == 0)
                return null;

            if (!String.IsNullOrEmpty(isoAlphaCode))
                return Items.FirstOrDefault(item => item.IsoAlphaCode == isoAlphaCode);

            return null;
        }
    }

    /// <summary>
    /// GaldaVio country table item
    /// </summary> 
    public class Country
    {
        /// <summary>
        /// Unique GaldaVio identifier
        /// </summary> 
        public uint Identifier { get; set; }

        /// <summary>
        /// Country name
        /// </summary> 
        public string Name { get; set; }
    
        /// <summary>
        /// ISO 3166-1 numeric code
        /// </summary> 
        public uint IsoNumericCode { get; set; }

        /// <summary>
        /// ISO 3166-1 alpha-2 code
        /// </summary> 
        public string IsoAlphaCode { get; set; }

        /// <summary>
        /// International Olympic Committee (IOC) three character code
        /// </summary> 
        public string IocAlphaCode { get; set; }
    
        /// <summary>
        /// ITU Emergency Telecommunications Service three character code
        /// </summary> 
        public string ItuCode { get; set; }

        /// <summary>
        /// Country flag in 32 x 32 pixels.
        /// </summary> 
        public Image Flag { get; set; }

        /// <summary>
        /// Has country flag
        /// </summary> 
        public bool HasFlag
        {
            get
            {
                return this.Flag != null;
            }
        }
        
        /// <summary>
        /// Country table item constructor
        /// </summary>
        /// <param name="identifier">The GaldaVio country identifier</param>
        /// <param name="name">The country English Name</param>
        /// <param name="isoNumericCode">The ISO 3166-1 numeric code</param>
        /// <param name="isoAlphaCode">The ISO 3166-1 alpha-2 code</param>
        /// <param name="iocAlphaCode">The International Olympic Committee (IOC) code</param>
        /// <param name="ituCode">The ITU Emergency Telecommunications Service code</param>
        public Country(uint identifier, string name, uint isoNumericCode, string isoAlphaCode, string iocAlphaCode, string ituCode)
        {
            this.Identifier = identifier;
            this.Name = name;
            this.IsoNumericCode = isoNumericCode;
            this.IsoAlphaCode = isoAlphaCode;
            this.IocAlphaCode = iocAlphaCode;
            this.ItuCode = ituCode;            
        }        
        
        /// <summary>
        /// Country table item constructor
        /// </summary>
        /// <param name="identifier">The GaldaVio country identifier</param>
        /// <param name="name">The country English Name</param>
        /// <param name="isoNumericCode">The ISO 3166-1 numeric code</param>
        /// <param name="isoAlphaCode">The ISO 3166-1 alpha-2 code</param>
        /// <param name="iocAlphaCode">The International Olympic Committee (IOC) code</param>
        /// <param name="ituCode">The ITU Emergency Telecommunications Service code</param>
        /// <param name="flag">The country flag image in 32 x 32 pixels</param>
        public Country(uint identifier, string name, uint isoNumericCode, string isoAlphaCode, string iocAlphaCode, string ituCode, Image flag) : this(identifier, name, isoNumericCode, isoAlphaCode, iocAlphaCode, ituCode)
        {
            this.Flag = flag;
        }
    
    }
}
