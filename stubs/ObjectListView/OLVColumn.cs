// Stand-in for ObjectListView's OLVColumn (BrightIdeasSoftware), which no package registry serves:
// a column that takes its cell value from the row's model object, through an AspectGetter or a
// (dotted) AspectName naming properties, fields or parameterless methods. Written from ConfigPlus's
// callers.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);

    public delegate string AspectToStringConverterDelegate(object value);

    public class OLVColumn : ColumnHeader
    {
        private bool _isVisible = true;

        public OLVColumn()
        {
        }

        public OLVColumn(string title, string aspectName)
        {
            Text = title;
            AspectName = aspectName;
        }

        /// <summary>
        /// The model's member (or dotted path of members) that gives the cell value.
        /// </summary>
        public string AspectName { get; set; }

        /// <summary>
        /// Gives the cell value; when set it wins over AspectName.
        /// </summary>
        public AspectGetterDelegate AspectGetter { get; set; }

        /// <summary>
        /// Turns the value into the cell text; when null AspectToStringFormat or ToString is used.
        /// </summary>
        public AspectToStringConverterDelegate AspectToStringConverter { get; set; }

        /// <summary>
        /// A composite format string such as "{0:d}" for the cell text.
        /// </summary>
        public string AspectToStringFormat { get; set; }

        /// <summary>
        /// Whether the column is shown; the list view applies a change on RebuildColumns.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => _isVisible = value;
        }

        public HorizontalAlignment HeaderTextAlign { get; set; }

        public bool Sortable { get; set; } = true;

        /// <summary>
        /// The cell value of this column for a model object (null when a member on the path is
        /// missing or null).
        /// </summary>
        public object GetValue(object rowObject)
        {
            if (rowObject == null)
                return null;
            if (AspectGetter != null)
                return AspectGetter(rowObject);
            if (string.IsNullOrEmpty(AspectName))
                return null;
            object value = rowObject;
            foreach (var part in AspectName.Split('.'))
            {
                if (value == null)
                    return null;
                value = _getMember(value, part);
            }
            return value;
        }

        /// <summary>
        /// The cell text of this column for a model object.
        /// </summary>
        public string GetStringValue(object rowObject)
        {
            return ValueToString(GetValue(rowObject));
        }

        public string ValueToString(object value)
        {
            if (AspectToStringConverter != null)
                return AspectToStringConverter(value) ?? string.Empty;
            if (value == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(AspectToStringFormat))
                return string.Format(AspectToStringFormat, value);
            return value.ToString();
        }

        private static object _getMember(object target, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            var type = target.GetType();
            var property = type.GetProperty(name, flags);
            if (property != null && property.GetIndexParameters().Length == 0)
                return property.GetValue(target, null);
            var field = type.GetField(name, flags);
            if (field != null)
                return field.GetValue(target);
            var method = type.GetMethod(name, flags, null, Type.EmptyTypes, null);
            if (method != null)
                return method.Invoke(target, null);
            return null;
        }
    }
}
