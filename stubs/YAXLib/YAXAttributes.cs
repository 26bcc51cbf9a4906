// Stand-in for YAXLib (not served by any package registry): the attributes, enums and exceptions
// that the settings classes of ConfigPlus (007) and ReaderUI (011) use. Written from those callers.
using System;
using System.Collections.Generic;

namespace YAXLib
{
    /// <summary>
    /// How severe a problem found while (de)serialising is. Ignore records nothing.
    /// </summary>
    public enum YAXExceptionTypes
    {
        Ignore,
        Warning,
        Error
    }

    /// <summary>
    /// Which recorded problems are also thrown.
    /// </summary>
    public enum YAXExceptionHandlingPolicies
    {
        ThrowWarningsAndErrors,
        ThrowErrorsOnly,
        DoNotThrow
    }

    /// <summary>
    /// Leaves a property out of the XML file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXDontSerializeAttribute : Attribute
    {
    }

    /// <summary>
    /// Writes an XML comment before the element of the property (or at the top of the class's element).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct)]
    public class YAXCommentAttribute : Attribute
    {
        public YAXCommentAttribute(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; }
    }

    /// <summary>
    /// Says how a missing element is treated: recorded as a problem of the given type, and the
    /// property set to DefaultValue when one is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXErrorIfMissedAttribute : Attribute
    {
        public YAXErrorIfMissedAttribute(YAXExceptionTypes treatAs)
        {
            TreatAs = treatAs;
        }

        public YAXExceptionTypes TreatAs { get; }

        public object DefaultValue { get; set; }
    }

    /// <summary>
    /// Base of the problems found while (de)serialising.
    /// </summary>
    public class YAXException : Exception
    {
        public YAXException(string message) : base(message)
        {
        }

        public YAXException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The element of a property is absent from the file.
    /// </summary>
    public class YAXElementMissingException : YAXException
    {
        public YAXElementMissingException(string elementName)
            : base($"No element with the name '{elementName}' is found.")
        {
            ElementName = elementName;
        }

        public string ElementName { get; }
    }

    /// <summary>
    /// The text of an element can't be turned into the property's type.
    /// </summary>
    public class YAXBadlyFormedInput : YAXException
    {
        public YAXBadlyFormedInput(string elementName, string badInput, Exception inner = null)
            : base($"The format of the value '{badInput}' of element '{elementName}' is not valid.", inner)
        {
            ElementName = elementName;
            BadInput = badInput;
        }

        public string ElementName { get; }
        public string BadInput { get; }
    }

    /// <summary>
    /// The root element doesn't belong to the type being read, or a type can't be (de)serialised.
    /// </summary>
    public class YAXBadLocationException : YAXException
    {
        public YAXBadLocationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The problems recorded by the last call, each with its type.
    /// </summary>
    public class YAXParsingErrors : List<KeyValuePair<YAXException, YAXExceptionTypes>>
    {
        public bool ContainsAnyError => Exists(p => p.Value == YAXExceptionTypes.Error);

        public void AddException(YAXException exception, YAXExceptionTypes type)
        {
            Add(new KeyValuePair<YAXException, YAXExceptionTypes>(exception, type));
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, ConvertAll(p => $"{p.Value}: {p.Key.Message}"));
        }
    }
}
