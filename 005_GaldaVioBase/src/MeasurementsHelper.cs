using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using GaldaVio.Base.Measurements;

namespace GaldaVio.Base
{
    /// <summary>
    /// Makes, finds, converts and writes measurements (a course's distance and climb). As text a
    /// measurement is its value with a full stop for decimals, then its unit's abbreviation
    /// (km, mi, m, ft) if it has one, e.g. "5.4 km" or "120 m"; MeasurementFromString reads that
    /// back.
    /// </summary>
    public static class MeasurementsHelper
    {
        private static readonly Dictionary<UnitOfMeasure, string> Abbreviations = new Dictionary<UnitOfMeasure, string>
        {
            { UnitOfMeasure.Kilometres, "km" },
            { UnitOfMeasure.Miles, "mi" },
            { UnitOfMeasure.Metres, "m" },
            { UnitOfMeasure.Feet, "ft" },
        };

        private static readonly Dictionary<UnitOfMeasure, decimal> MetresPerUnit = new Dictionary<UnitOfMeasure, decimal>
        {
            { UnitOfMeasure.Kilometres, 1000m },
            { UnitOfMeasure.Miles, 1609.344m },
            { UnitOfMeasure.Metres, 1m },
            { UnitOfMeasure.Feet, 0.3048m },
        };

        private static readonly Regex MeasurementPattern = new Regex(@"^([0-9]+(?:\.[0-9]+)?)\s*([A-Za-z]*)$");

        public static Measurement CreateMeasurement(decimal value, UnitOfMeasure? units)
        {
            return new Measurement { Value = value, Units = units };
        }

        public static MeasurementName CreateMeasurementName(string name, Measurement measurement)
        {
            return new MeasurementName { Name = name, Measurement = measurement };
        }

        /// <summary>
        /// The measurement stored under the name, or null when there is none.
        /// </summary>
        public static Measurement GetMeasurement(string name, Measurements.Measurements measurements)
        {
            if (measurements == null || measurements.MeasurementName == null) { return null; }
            foreach (MeasurementName measurementName in measurements.MeasurementName)
            {
                if (measurementName.Name == name) { return measurementName.Measurement; }
            }
            return null;
        }

        /// <summary>
        /// Empty for no measurement.
        /// </summary>
        public static string MeasurementToString(Measurement measurement)
        {
            if (measurement == null) { return string.Empty; }
            string value = measurement.Value.ToString("0.############", CultureInfo.InvariantCulture);
            return measurement.Units.HasValue ? value + " " + Abbreviations[measurement.Units.Value] : value;
        }

        /// <summary>
        /// The given measurements that are set, joined with ", " (e.g. "5.4 km, 120 m").
        /// </summary>
        public static string MeasurementsToString(params Measurement[] measurements)
        {
            List<string> parts = new List<string>();
            foreach (Measurement measurement in measurements)
            {
                if (measurement != null) { parts.Add(MeasurementToString(measurement)); }
            }
            return string.Join(", ", parts.ToArray());
        }

        /// <summary>
        /// Reads a value with an optional unit (its abbreviation or its name); null when the text
        /// is not one.
        /// </summary>
        public static Measurement MeasurementFromString(string text)
        {
            if (text == null) { return null; }
            Match match = MeasurementPattern.Match(text.Trim());
            if (!match.Success) { return null; }
            decimal value = decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            string unitText = match.Groups[2].Value;
            if (unitText.Length == 0) { return CreateMeasurement(value, null); }
            foreach (KeyValuePair<UnitOfMeasure, string> unit in Abbreviations)
            {
                if (string.Equals(unit.Value, unitText, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(unit.Key.ToString(), unitText, StringComparison.OrdinalIgnoreCase))
                {
                    return CreateMeasurement(value, unit.Key);
                }
            }
            return null;
        }

        /// <summary>
        /// The measurement in whole metres, or null when there is none or it has no unit.
        /// </summary>
        public static int? MeasurementToMetres(Measurement measurement)
        {
            if (measurement == null || !measurement.Units.HasValue) { return null; }
            return (int)Math.Round(measurement.Value * MetresPerUnit[measurement.Units.Value]);
        }
    }
}
