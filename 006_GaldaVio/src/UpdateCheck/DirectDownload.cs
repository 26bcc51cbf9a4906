/*
 * Holds one download entry read from or written to XML: the URL is the element text, while
 * description, size and format are attributes, and string setters trim surrounding whitespace.
 */
using System;
using System.Xml.Serialization;

namespace GaldaVio.UpdateCheck
{
    [Serializable]
    public sealed class DirectDownload
    {
        private string _url;
        /// <summary>
        /// XmlText maps Url to the element's inner text rather than an attribute.
        /// </summary>
        [XmlText]
        public string Url
        {
            get => _url;
            set => _url = value.Trim();
        }

        private string _description;
        [XmlAttribute("description")]
        public string Description
        {
            get => _description;
            set => _description = value.Trim();
        }
        [XmlAttribute("size")]
        public long Size { get; set; }

        private string _format;
        [XmlAttribute("format")]
        public string Format
        {
            get => _format;
            set => _format = value.Trim();
        }

        public DirectDownload() { }

        public DirectDownload(string url, string description, string size, string format)
        {
            Url = url;
            Description = description;
            // Unparsable size text such as "abc" leaves l at 0, so Size becomes 0.
            long.TryParse(size, out var l);
            Size = l;
            Format = format;
        }
    }
}
