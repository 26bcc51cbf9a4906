/*
 * Extends a product record with the links and text describing an available update, read from an
 * update root element. Each string setter trims surrounding whitespace, so values taken from
 * indented XML arrive without stray spaces or line breaks. ValidVersions collects every repeated
 * valid element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace GaldaVio.UpdateCheck
{
    [Serializable,
     XmlRoot("update")]
    public sealed class ProductUpdate : Product
    {
        private string _downloadUrl;
        [XmlElement("downloadurl")]
        public string DownloadUrl
        {
            get { return _downloadUrl; }
            // Trim is called on value, so assigning null throws a NullReferenceException; an
            // element missing from the XML is never assigned and stays null.
            set { _downloadUrl = value.Trim(); }
        }

        [XmlElement("directdownload")]
        public DirectDownload DirectDownload { get; set; }

        private string _informationUrl;
        [XmlElement("infourl")]
        public string InformationUrl
        {
            get { return _informationUrl; }
            set { _informationUrl = value.Trim(); }
        }

        private string _recentChangeLogUrl;
        [XmlElement("changelog")]
        public string RecentChangeLogUrl
        {
            get { return _recentChangeLogUrl; }
            set { _recentChangeLogUrl = value.Trim(); }
        }

        private string _completeHistoryUrl;
        [XmlElement("complete_history")]
        public string CompleteHistoryUrl
        {
            get { return _completeHistoryUrl; }
            set { _completeHistoryUrl = value.Trim(); }
        }

        private string _updateDescription;
        [XmlElement("updatedescription")]
        public string UpdateDescription
        {
            get { return _updateDescription; }
            set { _updateDescription = value.Trim(); }
        }

        private string _recentChangeLog;
        /// <summary>
        /// Holds the changelog text itself rather than its URL, and is set outside the XML because
        /// the serializer ignores it.
        /// </summary>
        [XmlIgnore]
        public string RecentChangeLog
        {
            get { return _recentChangeLog; }
            set { _recentChangeLog = value.Trim(); }
        }

        [XmlElement("valid")]
        public List<ValidVersion> ValidVersions { get; set; }
    }
}
