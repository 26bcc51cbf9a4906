#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

#endregion

namespace GaldaVio.ConfigPlus
{
	/// <summary>
	/// Provides the list of known countries and lookups by their codes.
	/// </summary>
	public static class Countries
	{
		/// <summary>
		/// List of countries
		/// </summary>
		/// <value>The items.</value>
		public static List<Country> Items { get; set; }

		/// <summary>
		/// Sets up a list of country codes defined by IOC and ISO 3166-1.
		/// </summary>
		public static void Load()
		{
			// Lines are split on CRLF only; an LF-only table would be one line and, with the
			// header skip below, load no countries.
			var map = Resources.countries.countries_table.Split(new[] {"\r\n"}, StringSplitOptions.None);
			var rm = new ResourceManager("GaldaVio.ConfigPlus.Resources.countries", Assembly.GetExecutingAssembly());

			Country c = null;
			System.Drawing.Bitmap f;
			uint numeric = 0;
			uint ioc = 0;

			Items = new List<Country>();

			// Starts at 1 to skip the header row.
			for(var i = 1; i < map.Length; i++)
			{
				// Quotes are removed before splitting, so a quoted field with a comma yields extra
				// columns and that row is dropped.
				map[i] = map[i].Replace("\"", "");
				var row = map[i].Split(new[] {","}, StringSplitOptions.None);
				// Rows must have exactly seven columns; the seventh is never used.
				if (row.Length != 7)
				{
					continue;
				}
				numeric = 0;
				ioc = 0;

				// Failed parses leave 0. A zero or non-numeric first column skips the row, while a
				// zero in the third column is kept.
				uint.TryParse(row[0], out numeric);
				uint.TryParse(row[2], out ioc);

				if (numeric == 0)
				{
					continue;
				}

				c = new Country(numeric, row[1], ioc, row[3], row[4], row[5]);

				try
				{
					//the string values for the flag resources generated for WinForms look like _2_20px
					f = (System.Drawing.Bitmap)rm.GetObject("_" + row[0] + "_20px");
					// A missing resource returns null and leaves the flag unset.
					if (f != null)
					{
						c.FlagSmall = f;
					}
				}
				catch (Exception)
				{
					//flag not available as resource
					c.FlagSmall = null;
				}

				try
				{
					//the string values for the flag resources generated for WinForms look like _2_200px
					f = (System.Drawing.Bitmap)rm.GetObject("_" + row[0] + "_200px");
					if (f != null)
					{
						c.FlagLarge = f;
					}
				}
				catch (Exception)
				{
					//flag not available as resource
					c.FlagLarge = null;
				}

				Items.Add(c);
			}
		}

		/// <summary>
		/// Find a country by a numeric ISO code
		/// </summary>
		/// <returns>The item.</returns>
		/// <param name="identifier">Identifier.</param>
		public static Country FindItem(uint identifier)
		{
			if(Items == null || Items.Count == 0)
			{
				return null;
			}
			// Returns null before Load has run; with duplicate identifiers the first row wins.
			return Items.FirstOrDefault(item => item.Identifier == identifier);
		}

		/// <summary>
		/// find a country by an abbreviation that matches the ISO alpha code.
		/// </summary>
		/// <returns>The item by country code.</returns>
		/// <param name="isoAlphaCode">Iso alpha code.</param>
		public static Country FindItemByIsoAlphaCode(string isoAlphaCode)
		{
			if(Items == null || Items.Count == 0)
			{
				return null;
			}
			if(!string.IsNullOrEmpty(isoAlphaCode))
			{
				return Items.FirstOrDefault(item => string.Compare(item.IsoAlphaCode, isoAlphaCode, StringComparison.OrdinalIgnoreCase) == 0);
			}
			return null;
		}

		/// <summary>
		/// find a country by a any abbreviation
		/// </summary>
		/// <returns>The item by country code.</returns>
		/// <param name="code">Code.</param>
		public static Country FindItemByAnyCode(string code)
		{
			if(Items == null || Items.Count == 0)
			{
				return null;
			}

			if(string.IsNullOrEmpty(code))
			{
				return null;
			}

			// Matching order is IOC alpha, ISO alpha, ISO numeric, then ITU. The first hit wins,
			// so a code that is valid in two schemes resolves to the earlier one.
			foreach (Country i in Items.Where(item => string.Compare(item.IocAlphaCode, code, StringComparison.OrdinalIgnoreCase) == 0))
			{
				return i;
			}
			foreach (Country i in Items.Where(item => string.Compare(item.IsoAlphaCode, code, StringComparison.OrdinalIgnoreCase) == 0))
			{
				return i;
			}
			// The numeric match compares invariant decimal text, so "4" can match but "004"
			// cannot.
			foreach (Country i in Items.Where(item => string.Compare(item.IsoNumericCode.ToString(CultureInfo.InvariantCulture), code, StringComparison.OrdinalIgnoreCase) == 0))
			{
				return i;
			}
			return Items.FirstOrDefault(i => string.Compare(i.ItuCode, code, StringComparison.OrdinalIgnoreCase) == 0);
		}
	}
}
