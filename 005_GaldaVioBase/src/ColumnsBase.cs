using System;
using System.Collections.Generic;
using System.Reflection;

namespace GaldaVio.Base
{
    /// <summary>
    /// Base of a column layout: a derived class creates its Column, RepeatingColumn and
    /// RepeatingColumnPattern members in order on the columns list, and each takes the next
    /// number. Titles come from the names of the members holding the columns.
    /// </summary>
    public abstract class ColumnsBase
    {
        /// <summary>
        /// The list the columns are added to; it knows the number of its first column.
        /// </summary>
        internal class ColumnList : List<Column>
        {
            public ColumnList(int firstNumber)
            {
                this.FirstNumber = firstNumber;
            }

            public int FirstNumber { get; private set; }
        }

        protected internal List<Column> columns;

        /// <summary>
        /// One-based numbers suit Excel cells; zero-based ones suit CSV lines and grids.
        /// </summary>
        protected ColumnsBase(bool oneBased)
        {
            this.columns = new ColumnList(oneBased ? 1 : 0);
        }

        public int NumberColumns { get { return this.columns.Count; } }

        /// <summary>
        /// A new array on each call, indexed by column number, so callers may change it.
        /// </summary>
        public string[] Titles
        {
            get
            {
                string[] titles = new string[this.columns.Count + ((ColumnList)this.columns).FirstNumber];
                foreach (Column column in this.columns)
                {
                    titles[column.Number] = ColumnTitle(column);
                }
                return titles;
            }
        }

        /// <summary>
        /// The name of the member holding the column; a repeated column adds its repeat number
        /// from 1 (e.g. "Num2"), and the item number from 1 in a pattern of more than one
        /// (e.g. "Legs2_1"). A placeholder column is "Not Used"; a column no member holds has an
        /// empty title.
        /// </summary>
        protected virtual string ColumnTitle(Column col)
        {
            if (col is NotUsedColumn)
            {
                return NotUsedColumn.Title;
            }
            for (Type type = GetType(); type != null && type != typeof(ColumnsBase); type = type.BaseType)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (PropertyInfo property in type.GetProperties(flags))
                {
                    if (IsColumnType(property.PropertyType) && property.GetIndexParameters().Length == 0)
                    {
                        string title = MemberTitle(property.Name, property.GetValue(this, null), col);
                        if (title != null)
                            return title;
                    }
                }
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (IsColumnType(field.FieldType) && !field.Name.StartsWith("<"))
                    {
                        string title = MemberTitle(field.Name, field.GetValue(this), col);
                        if (title != null)
                            return title;
                    }
                }
            }
            return string.Empty;
        }

        private static bool IsColumnType(Type type)
        {
            return typeof(Column).IsAssignableFrom(type) || typeof(RepeatingColumn).IsAssignableFrom(type) || typeof(RepeatingColumnPattern).IsAssignableFrom(type);
        }

        private static string MemberTitle(string name, object value, Column col)
        {
            if (value == col)
            {
                return name;
            }
            RepeatingColumn repeatingColumn = value as RepeatingColumn;
            if (repeatingColumn != null && Array.IndexOf(repeatingColumn.Columns, col) >= 0)
            {
                return name + (repeatingColumn.GetRepeatPtrFromColumnNumber(col.Number) + 1).ToString();
            }
            RepeatingColumnPattern pattern = value as RepeatingColumnPattern;
            if (pattern != null && pattern.ContainsColumnNo(col.Number))
            {
                RepeatingColumnPattern.Pointers pointers = pattern.GetPointersFromColumnNumber(col.Number);
                if (pattern.GetColumn(pointers.RepeatPtr, pointers.PatternPtr) == col)
                {
                    return name + (pointers.RepeatPtr + 1).ToString() + (pattern.NumberInPattern > 1 ? "_" + (pointers.PatternPtr + 1).ToString() : string.Empty);
                }
            }
            return null;
        }
    }
}
