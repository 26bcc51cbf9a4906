/*
 * Base for tables that keep a list of named manual values as one XML field on the row. A subclass
 * must call CreateManualValuesField before the ManualValues property is used, because until then
 * the field object is null. Reads turn the stored items into an array. Add and remove copy that
 * array, change the copy and write it all back.
 */
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.GPS;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
	public abstract class ManualValueTable : BibNumberTable
	{
		protected DataFieldXml<ManualValues> manualValues;
		Event eventObj;

		public ManualValueTable(Database database, Event eventObj, string tableName)
			: base(database, tableName)
		{
			this.eventObj = eventObj;
		}

		protected void CreateManualValuesField()
		{
			manualValues = new DataFieldXml<ManualValues>(this, "ManualValues", "ManualValue.xsd", PreDeserialise, null);
		}

		/// <summary>
		/// Changes older value names in the raw XML before it is deserialised; null or empty text
		/// is passed through unchanged.
		/// </summary>
		string PreDeserialise(string configRaw)
		{
			if (!string.IsNullOrEmpty(configRaw))
			{
				configRaw = ManualValuePrototype.PreDeserialiseOldManualValueNames(configRaw);
			}
			return configRaw;
		}

		public IManualValue[] ManualValues
		{
			get
			{
				// A missing document or item list reads as an empty array, so callers never get
				// null.
				if (manualValues.Value == null || manualValues.Value.Items == null) return new IManualValue[] { };
				IManualValue[] allManualValues = new IManualValue[manualValues.Value.Items.Length];
				for (int i = 0; i < manualValues.Value.Items.Length; i++)
				{
					allManualValues[i] = (IManualValue)manualValues.Value.Items[i];
				}
				return allManualValues;
			}
			private set
			{
				// An empty list is stored as null, so removing the last value clears the field.
				if (value == null || value.Length == 0) manualValues.Value = null;
				else
				{
					manualValues.Value = new ManualValues();
					manualValues.Value.Items = value;
				}
			}
		}

		public IManualValue GetManualValue(string name)
		{
			foreach (IManualValue thisManualValue in ManualValues)
			{
				// Gives the first exact, case-sensitive match on Name, or null when there is none.
				if (thisManualValue.Name == name) return thisManualValue;
			}
			return null;
		}

		public string GetManualValueAsString(TimeFormatType timeFormatType, string name)
		{
			IManualValue returnValue = GetManualValue(name);
			// A missing value gives an empty string, not null.
			if (returnValue != null) return returnValue.StringValue(timeFormatType,eventObj, false);
			else return string.Empty;
		}

		public string GetManualValueAsString(CustomFieldsConfig.CustomFieldEvent customField)
		{
			return GetManualValueAsString(TimeFormatType.Display, ManualValuePrototype.CustomFieldName(customField.CustomFieldName));
		}

		public void AddManualValue(IManualValue manualValue)
		{
			List<IManualValue> manualValuesLst = new List<IManualValue>(this.ManualValues);

			manualValuesLst.Add(manualValue);
			this.ManualValues = manualValuesLst.ToArray();
		}

		public void RemoveManualValue(IManualValue manualValue)
		{
			List<IManualValue> manualValuesLst = new List<IManualValue>(this.ManualValues);

			// Removing a value that is not in the list still writes the unchanged list back.
			manualValuesLst.Remove(manualValue);
			this.ManualValues = manualValuesLst.ToArray();
		}
	}
}
