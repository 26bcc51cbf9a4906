/*
 * Stores string-serialised XML in an nvarchar(MAX) column. In WHERE clauses an empty string counts
 * the same as NULL. DataFieldXml<T> keeps the deserialised object. When deserialisation reports
 * errors it instead keeps the offending text, so RawValue, SqlValue and XmlValue return that text
 * unchanged rather than a serialised default. Loading from the database or XML goes through
 * RawValue. Changed compares the serialised text with the snapshot taken by SetOldValue.
 */
using System;
using System.Text;
using GaldaVio.Base;

namespace GaldaVio.Data
{
	public abstract class DataFieldStringOrTextOrXmlBase : DataField
	{
		public DataFieldStringOrTextOrXmlBase(DataTable table, string name, string size, bool nullable, bool calculatedField) : base(table, name, "nvarchar(" + size + ")", nullable, calculatedField)
		{
			ApplyDefaultValue();
		}

		internal override bool GotDefaultValue() => false;

		internal override string SqlForWhereNull(bool useOnlyFieldNameNotTableName, string operatorSymbol)
		{
			StringBuilder result = new StringBuilder();
			result.Append("(");
			result.Append(base.SqlForWhereNull(useOnlyFieldNameNotTableName, operatorSymbol));
			// With "=", the test is "null OR empty", so either case matches. With any other
			// operator, both tests are joined by AND, so both must hold.
			result.Append(operatorSymbol == "=" ? " OR " : " AND ");
			result.Append(SqlNameToUse(useOnlyFieldNameNotTableName) + " " + operatorSymbol + " ''");
			result.Append(")");
			return result.ToString();
		}
	}
	
	public class DataFieldXml<T> : DataFieldStringOrTextOrXmlBase
	{
        public delegate string PreDeserialise(string xml);
        public delegate void PostDeserialise();
        
		/// <summary>
		/// The column is always nullable and sized MAX, and it is never a calculated field.
		/// </summary>
		public DataFieldXml(DataTable table, string name, string schema, PreDeserialise preDeserialise = null, PostDeserialise postDeserialise = null) : base(table, name, "MAX", true, false)
		{
			this.schema = schema;
            this.preDeserialise = preDeserialise;
            this.postDeserialise = postDeserialise;
		}

		private readonly string schema;
        private readonly PreDeserialise preDeserialise;
        private readonly PostDeserialise postDeserialise;
        private string[] deserialiseErrors = new string[0];
		private T value;

		private string rawValueWithError;
		private string oldValueAsString;

		public string RawValue
		{
			// Each read without a held error string serialises Value anew. So comparisons, as in
			// Changed, work on freshly serialised text.
			get => value==null && !string.IsNullOrEmpty(rawValueWithError) ? rawValueWithError : XmlSerialisationHelper.Serialise(Value);
			set
			{
				string old = value;
				// NUL characters are removed before deserialising.
				if(old!=null && old.Contains("" + (char)0))old = old.Replace("" + (char)0,string.Empty);
				string toDeserialise = old;
				// Whatever preDeserialise returns is both deserialised and, on error, kept as the
				// raw text.
				if(preDeserialise != null)toDeserialise = preDeserialise(toDeserialise);
				XmlSerialisationHelper.DeserialisedWithErrors<T> deserialiseResult = XmlSerialisationHelper.DeserialiseWithErrors<T>(toDeserialise, schema);
				this.deserialiseErrors = deserialiseResult.Errors;
				if(this.deserialiseErrors.Length==0)
				{		
					this.value = deserialiseResult.Config;
					rawValueWithError = null;		
				}
				else
				{			
					// On any error the object is reset to default(T), and the text is retained.
					// The getter can return it only while value is null.
					this.value = default(T);				
					rawValueWithError = toDeserialise;	
				}
				// This runs after both the success path and the error path.
				if(postDeserialise!=null)postDeserialise();
			}
		}

		public T Value
		{
			get => value;
			set
			{
				// Assigning an object discards any held raw text and previous errors.
				this.value = value;
				rawValueWithError = null;
				deserialiseErrors = new string[0];
			}
		}

		public string[] DeserialiseErrors => deserialiseErrors;

		internal override void ApplyDefaultValue()
		{
			Value = default(T);
			// Snapshotting right after setting the default means a new field does not report
			// Changed.
			SetOldValue();
		}

		internal override void SetFieldValue(object value)
		{
			// The cast requires a string or null. Any other type throws InvalidCastException.
			RawValue = (string)value;
		}

		internal override void SetOldValue()
		{
			oldValueAsString = RawValue;
		}

		/// <summary>
		/// Edits made inside the held object count as changes only if they alter its serialised
		/// form.
		/// </summary>
		public override bool Changed => RawValue != oldValueAsString;

		internal override object SqlValue() => RawValue;

		internal override string XmlValue
		{
			get => RawValue;
			set => RawValue = value;
		}
	}
}
