using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace GaldaVio.Base
{
    /// <summary>
    /// Small helpers for reading XML documents by element paths, as the imports and the XML editor use them
    /// (statics), and a forward-only document builder as the IOF XML 2.0.3 export and the Center SOAP request
    /// use it (instance): openXmlElement adds a child to the current element and makes it current (dispose the
    /// value it returns, or call closeXmlElement, to go back to the parent); namespace prefixes given to
    /// addNamespace are declared on the root element.
    /// </summary>
    public class XML
    {
        private readonly XmlDocument document = new XmlDocument();
        private readonly Dictionary<string, string> namespaces = new Dictionary<string, string>();
        private XmlNode current;

        public XML()
        {
            document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));
            current = document;
        }

        public XmlDocument getXmlDocument()
        {
            return document;
        }

        public void addNamespace(string prefix, string uri)
        {
            namespaces[prefix] = uri;
            if (document.DocumentElement != null)
                document.DocumentElement.SetAttribute("xmlns:" + prefix, uri);
        }

        private XmlElement CreateElement(string name, string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                return document.CreateElement(name);
            string uri;
            if (!namespaces.TryGetValue(prefix, out uri))
                throw new InvalidOperationException("XML namespace prefix '" + prefix + "' has not been added");
            return document.CreateElement(prefix, name, uri);
        }

        public IDisposable openXmlElement(string name)
        {
            return openXmlElement(name, null);
        }

        public IDisposable openXmlElement(string name, string prefix)
        {
            XmlElement element = CreateElement(name, prefix);
            current.AppendChild(element);
            if (ReferenceEquals(current, document))
            {
                foreach (KeyValuePair<string, string> ns in namespaces)
                    element.SetAttribute("xmlns:" + ns.Key, ns.Value);
            }
            current = element;
            return new Closer(this, element);
        }

        public void closeXmlElement()
        {
            if (current is XmlElement)
                current = current.ParentNode;
        }

        public void addXmlElement(string name, string value)
        {
            addXmlElement(name, value, null);
        }

        public void addXmlElement(string name, string value, string prefix)
        {
            XmlElement element = CreateElement(name, prefix);
            if (value != null)
                element.InnerText = value;
            current.AppendChild(element);
        }

        public void addXmlElementWithAttribute(string name, string value, string attributeName, string attributeValue)
        {
            XmlElement element = CreateElement(name, null);
            if (value != null)
                element.InnerText = value;
            element.SetAttribute(attributeName, attributeValue ?? "");
            current.AppendChild(element);
        }

        public void addAttribute(string name, string value)
        {
            ((XmlElement)current).SetAttribute(name, value ?? "");
        }

        public void addAttribute(string name, string value, string prefix)
        {
            string uri;
            if (string.IsNullOrEmpty(prefix) || !namespaces.TryGetValue(prefix, out uri))
            {
                addAttribute(name, value);
                return;
            }
            XmlAttribute attribute = document.CreateAttribute(prefix, name, uri);
            attribute.Value = value ?? "";
            ((XmlElement)current).Attributes.Append(attribute);
        }

        public void addValue(string value)
        {
            if (value != null)
                current.AppendChild(document.CreateTextNode(value));
        }

        private sealed class Closer : IDisposable
        {
            private readonly XML owner;
            private readonly XmlElement element;

            public Closer(XML owner, XmlElement element)
            {
                this.owner = owner;
                this.element = element;
            }

            public void Dispose()
            {
                // An element already closed by hand (closeXmlElement) is not closed twice.
                if (ReferenceEquals(owner.current, element))
                    owner.closeXmlElement();
            }
        }

        public static XmlDocument LoadDocument(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            return document;
        }

        public static XmlDocument LoadDocument(TextReader reader)
        {
            XmlDocument document = new XmlDocument();
            document.Load(reader);
            return document;
        }

        public static XmlDocument loadDocumentFromString(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// The element at the path ("A/B") below the node, or the node itself for an empty path; null when there is none.
        /// </summary>
        public static XmlElement getXmlElement(XmlNode node, string path)
        {
            if (string.IsNullOrEmpty(path)) return node as XmlElement;
            XmlNode current = node;
            foreach (string name in path.Split('/'))
            {
                XmlNode next = null;
                foreach (XmlNode child in current.ChildNodes)
                {
                    if (child is XmlElement && (child.LocalName == name || child.Name == name)) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return (XmlElement)current;
        }

        /// <summary>
        /// The text of the element at the path, or null when there is no such element.
        /// </summary>
        public static string getNodeValue(XmlNode node, string path)
        {
            XmlElement element = getXmlElement(node, path);
            return element == null ? null : element.InnerText;
        }

        /// <summary>
        /// The attribute's value on the element at the path, or null when the element or the attribute is missing.
        /// </summary>
        public static string getAttributeValue(XmlNode node, string path, string attribute)
        {
            XmlElement element = getXmlElement(node, path);
            return element == null || !element.HasAttribute(attribute) ? null : element.GetAttribute(attribute);
        }

        /// <summary>
        /// The document indented for reading; text that is empty or not XML is handed back as it is.
        /// </summary>
        public static string Format(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return xml;
            XmlDocument document = new XmlDocument();
            try { document.LoadXml(xml); } catch (XmlException) { return xml; }
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, NewLineChars = "\r\n", OmitXmlDeclaration = true }))
            {
                document.Save(writer);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The reading helpers as extension methods on an element ("element.getNodeValue(path)").
    /// </summary>
    public static class XMLExtensions
    {
        public static string getNodeValue(this XmlElement element, string path)
        {
            return XML.getNodeValue(element, path);
        }

        public static string getAttributeValue(this XmlElement element, string path, string attribute)
        {
            return XML.getAttributeValue(element, path, attribute);
        }
    }
}
