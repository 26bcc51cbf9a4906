using System.IO;
using System.Text;
using System.Xml;

namespace GaldaVio.Base
{
    /// <summary>
    /// Small helpers for reading XML documents by element paths, as the imports and the XML editor use them.
    /// </summary>
    public static class XML
    {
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
}
