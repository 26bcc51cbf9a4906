// Stand-in for YAXLib (not served by any package registry): serialises an object's public read/write
// properties to an XML file and reads them back, as the settings classes of ConfigPlus (007) and
// ReaderUI (011) need (simple values, enums, DateTime, Version, Point/Size and other classes or
// structs, lists and dictionaries). Missing elements and values that can't be read are recorded in
// ParsingErrors and thrown as the handling policy says. Written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace YAXLib
{
    public class YAXSerializer
    {
        private readonly Type _type;
        private readonly YAXExceptionHandlingPolicies _policy;
        private readonly YAXExceptionTypes _defaultExceptionType;

        public YAXSerializer(Type type)
            : this(type, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors, YAXExceptionTypes.Error)
        {
        }

        public YAXSerializer(Type type, YAXExceptionHandlingPolicies exceptionPolicy)
            : this(type, exceptionPolicy, YAXExceptionTypes.Error)
        {
        }

        public YAXSerializer(Type type, YAXExceptionHandlingPolicies exceptionPolicy, YAXExceptionTypes defaultExType)
        {
            _type = type ?? throw new ArgumentNullException(nameof(type));
            _policy = exceptionPolicy;
            _defaultExceptionType = defaultExType;
            ParsingErrors = new YAXParsingErrors();
        }

        /// <summary>
        /// The problems found by the last Serialize or Deserialize call.
        /// </summary>
        public YAXParsingErrors ParsingErrors { get; private set; }

        #region Serialising

        public string Serialize(object obj)
        {
            return ToDocument(obj).ToString();
        }

        public void SerializeToFile(object obj, string fileName)
        {
            ToDocument(obj).Save(fileName);
        }

        private XDocument ToDocument(object obj)
        {
            ParsingErrors = new YAXParsingErrors();
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            var root = new XElement(ElementNameOf(_type));
            var classComment = _type.GetCustomAttribute<YAXCommentAttribute>();
            if (classComment != null)
                root.Add(new XComment(classComment.Comment));
            WriteMembers(root, obj, _type);
            return new XDocument(new XDeclaration("1.0", "utf-8", null), root);
        }

        private void WriteMembers(XElement parent, object obj, Type type)
        {
            foreach (var property in SerializableProperties(type))
            {
                object value;
                try
                {
                    value = property.GetValue(obj, null);
                }
                catch (Exception ex)
                {
                    OnException(new YAXException($"Could not read property '{property.Name}'.", ex), _defaultExceptionType);
                    continue;
                }
                if (value == null)
                    continue;
                var comment = property.GetCustomAttribute<YAXCommentAttribute>();
                if (comment != null)
                    parent.Add(new XComment(comment.Comment));
                parent.Add(WriteValue(property.Name, value, property.PropertyType));
            }
        }

        private XElement WriteValue(string name, object value, Type declaredType)
        {
            var element = new XElement(name);
            var type = value.GetType();
            if (IsSimple(type))
            {
                element.Value = ToText(value);
            }
            else if (value is IDictionary dictionary)
            {
                var (keyType, valueType) = DictionaryTypes(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    var item = new XElement("Item", WriteValue("Key", entry.Key, keyType));
                    if (entry.Value != null)
                        item.Add(WriteValue("Value", entry.Value, valueType));
                    element.Add(item);
                }
            }
            else if (value is IList list)
            {
                var itemType = ListItemType(type);
                foreach (var item in list)
                {
                    if (item != null)
                        element.Add(WriteValue(ElementNameOf(itemType), item, itemType));
                }
            }
            else
            {
                WriteMembers(element, value, type);
            }
            return element;
        }

        #endregion

        #region Deserialising

        public object Deserialize(string input)
        {
            return FromDocument(XDocument.Parse(input));
        }

        public object DeserializeFromFile(string fileName)
        {
            return FromDocument(XDocument.Load(fileName));
        }

        private object FromDocument(XDocument document)
        {
            ParsingErrors = new YAXParsingErrors();
            var root = document.Root;
            if (root == null || root.Name.LocalName != ElementNameOf(_type))
            {
                OnException(new YAXBadLocationException(
                    $"The root element '{root?.Name.LocalName}' does not belong to type '{_type.Name}'."), YAXExceptionTypes.Error);
                return null;
            }
            var obj = Activator.CreateInstance(_type, true);
            ReadMembers(root, ref obj, _type);
            return obj;
        }

        private void ReadMembers(XElement parent, ref object obj, Type type)
        {
            foreach (var property in SerializableProperties(type))
            {
                var element = parent.Element(property.Name);
                var ifMissed = property.GetCustomAttribute<YAXErrorIfMissedAttribute>();
                if (element == null)
                {
                    OnException(new YAXElementMissingException(property.Name),
                        ifMissed?.TreatAs ?? _defaultExceptionType);
                    if (ifMissed?.DefaultValue != null)
                        SetValue(property, obj, ChangeType(ifMissed.DefaultValue, property.PropertyType));
                    continue;
                }

                if (TryReadValue(element, property.PropertyType, out var value))
                    SetValue(property, obj, value);
            }
        }

        private bool TryReadValue(XElement element, Type type, out object value)
        {
            value = null;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (IsSimple(underlying))
                {
                    value = FromText(element.Value, underlying);
                    return true;
                }
                if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    var dictionary = (IDictionary)Activator.CreateInstance(type);
                    var (keyType, valueType) = DictionaryTypes(type);
                    foreach (var item in element.Elements("Item"))
                    {
                        var keyElement = item.Element("Key");
                        if (keyElement == null || !TryReadValue(keyElement, keyType, out var key) || key == null)
                            continue;
                        object itemValue = null;
                        var valueElement = item.Element("Value");
                        if (valueElement != null && !TryReadValue(valueElement, valueType, out itemValue))
                            continue;
                        dictionary[key] = itemValue;
                    }
                    value = dictionary;
                    return true;
                }
                // Arrays are written as lists but never read back. They are left out here, so they
                // reach Activator.CreateInstance below, which fails for an array type and is
                // recorded as badly formed input. YAXLib reads arrays.
                if (typeof(IList).IsAssignableFrom(type) && !type.IsArray)
                {
                    var list = (IList)Activator.CreateInstance(type);
                    var itemType = ListItemType(type);
                    foreach (var item in element.Elements())
                    {
                        if (TryReadValue(item, itemType, out var itemValue))
                            list.Add(itemValue);
                    }
                    value = list;
                    return true;
                }
                var obj = Activator.CreateInstance(type, true);
                ReadMembers(element, ref obj, type);
                value = obj;
                return true;
            }
            catch (YAXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                OnException(new YAXBadlyFormedInput(element.Name.LocalName, element.Value, ex), _defaultExceptionType);
                return false;
            }
        }

        private void SetValue(PropertyInfo property, object obj, object value)
        {
            try
            {
                property.SetValue(obj, value, null);
            }
            catch (Exception ex)
            {
                OnException(new YAXException($"Could not set property '{property.Name}'.", ex), _defaultExceptionType);
            }
        }

        #endregion

        #region Helpers

        private void OnException(YAXException exception, YAXExceptionTypes type)
        {
            if (type == YAXExceptionTypes.Ignore)
                return;
            ParsingErrors.AddException(exception, type);
            if (_policy == YAXExceptionHandlingPolicies.ThrowWarningsAndErrors
                || (_policy == YAXExceptionHandlingPolicies.ThrowErrorsOnly && type == YAXExceptionTypes.Error))
                throw exception;
        }

        /// <summary>
        /// Only public read/write properties are taken, and YAXDontSerialize is the only one of
        /// YAXLib's member attributes looked at. YAXLib also honours others, such as YAXSerializeAs
        /// and YAXAttributeFor, which this stub never reads, so names and layout always follow the
        /// property names.
        /// </summary>
        private static IEnumerable<PropertyInfo> SerializableProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                            && p.GetSetMethod() != null
                            && p.GetCustomAttribute<YAXDontSerializeAttribute>() == null);
        }

        private static string ElementNameOf(Type type)
        {
            var name = type.Name;
            var tick = name.IndexOf('`');
            return tick > 0 ? name.Substring(0, tick) : name;
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                   || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                   || type == typeof(Version) || type == typeof(DateTimeOffset);
        }

        private static Type ListItemType(Type type)
        {
            var generic = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            return generic?.GetGenericArguments()[0] ?? typeof(string);
        }

        private static (Type, Type) DictionaryTypes(Type type)
        {
            var generic = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            var args = generic?.GetGenericArguments() ?? new[] { typeof(string), typeof(string) };
            return (args[0], args[1]);
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.ToString("o", CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "True" : "False";
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            text = text.Trim();
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            if (type == typeof(Version))
                return Version.Parse(text);
            if (type == typeof(char))
                return text.Length > 0 ? text[0] : '\0';
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static object ChangeType(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsInstanceOfType(value))
                return value;
            if (underlying.IsEnum)
                return value is string s ? Enum.Parse(underlying, s, true) : Enum.ToObject(underlying, value);
            if (IsSimple(underlying) && value is string text)
                return FromText(text, underlying);
            return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
