using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using GaldaVio.Base;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;

namespace GaldaVio.Base.SiData
{
    [GeneratedCode("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType=true)]
    [XmlRoot(Namespace="", IsNullable=false)]
    public class XDownloadData : IDownloadData
    {
        [XmlElement("XPunchData")]
        public XPunchData[] XPunchData;

        [XmlAttribute()]
        public string XCardNumber;

        [XmlAttribute()]
        public string XDownloadStatus;

        [XmlAttribute()]
        [DefaultValue(false)]
        public bool XIncomplete;

        public XDownloadData()
        {
            XIncomplete = false;
        }

        public static string SerialiseDownload(
            IDownloadData download)
        {
            XDownloadData xDownload =
                CopyDownloadForSerialise(download);
            return XmlSerialisationHelper.Serialise(xDownload);
        }

        public static string SerialisePunches(
            IPunchData[] punches)
        {
            List<XPunchData> xpunches = new List<XPunchData>();
            foreach (IPunchData punch in punches)
            {
                xpunches.Add(CopyPunchForSerialise(punch));
            }
            XSiData xSiData = new XSiData();
            xSiData.XPunchData = xpunches.ToArray();
            return XmlSerialisationHelper.Serialise(xSiData);
        }

        public static void SerialiseData(
            TextWriter textWriter, IDownloadData[] downloads, IPunchData[] nonDownloadPunches)
        {
            XSiData xSiData = new XSiData();
            if (downloads != null)
            {
                List<XDownloadData> xdList = new List<XDownloadData>();
                foreach (IDownloadData download in downloads)
                {
                    xdList.Add(CopyDownloadForSerialise(download));
                }
                xSiData.XDownloadData = xdList.ToArray();
            }
            if (nonDownloadPunches != null)
            {
                List<XPunchData> xpList = new List<XPunchData>();
                foreach (IPunchData punch in nonDownloadPunches)
                {
                    xpList.Add(CopyPunchForSerialise(punch));
                }
                xSiData.XPunchData = xpList.ToArray();
            }
            XmlSerialisationHelper.Serialise(textWriter, xSiData);
        }

        public static void DeserialiseData(
            TextReader textReader, 
            out XDownloadData[] downloads, out XPunchData[] nonDownloadPunches)
        {
            XSiData xSiData = XmlSerialisationHelper.Deserialise<XSiData>(textReader);
            if (xSiData.XDownloadData != null)
            {
                downloads = xSiData.XDownloadData;
            }
            else
            {
                downloads = new XDownloadData[0];
            }
            if (xSiData.XPunchData != null)
            {
                nonDownloadPunches = xSiData.XPunchData;
            }
            else
            {
                nonDownloadPunches = new XPunchData[0];
            }
        }

        public static void SerialisePrintoutStationBackup(
            TextWriter textWriter, PunchDateTime massStartTime, IDownloadData[] downloads)
        {
            XPrintoutStationBackup backup = new XPrintoutStationBackup();
            if (massStartTime != null)
            {
                backup.XMassStartTime = new XMassStartTime();
                backup.XMassStartTime.XTimeOfDay = massStartTime.TimeOfDay.ToString();
                if (massStartTime.Day != null)
                {
                    backup.XMassStartTime.XDay = massStartTime.Day.Value.ToString();
                    backup.XMassStartTime.XWeekCounter = massStartTime.WeekCounter.Value;
                    backup.XMassStartTime.XWeekCounterSpecified = true;
                }
                if (massStartTime.Date != null)
                {
                    backup.XMassStartTime.XDate = massStartTime.Date.Value.ToDateTime();
                    backup.XMassStartTime.XDateSpecified = true;
                }
            }
            List<XDownloadData> downloadList = new List<XDownloadData>();
            foreach (IDownloadData download in downloads)
            {
                downloadList.Add(CopyDownloadForSerialise(download));
            }
            backup.XDownloadData = downloadList.ToArray();

            XmlSerialisationHelper.Serialise(textWriter, backup);
        }

        public static void DeserialisePrintoutStationBackup(
            TextReader textReader, ref PunchDateTime massStartTime, ref XDownloadData[] downloads)
        {
            XPrintoutStationBackup backup =
                XmlSerialisationHelper.Deserialise<XPrintoutStationBackup>(textReader);
            if (backup.XMassStartTime == null)
            {
                massStartTime = null;
            }
            else
            {
                TimeSpan timeOfDay = TimeSpan.Parse(backup.XMassStartTime.XTimeOfDay);
                if (backup.XMassStartTime.XDateSpecified)
                {
                    massStartTime = new PunchDateTime(timeOfDay, backup.XMassStartTime.XDate);
                }
                else if (!string.IsNullOrEmpty(backup.XMassStartTime.XDay))
                {
                    massStartTime = 
                        new PunchDateTime(timeOfDay, 
                        (DayOfWeek)Enum.Parse(typeof(DayOfWeek), backup.XMassStartTime.XDay), 
                        backup.XMassStartTime.XWeekCounter);
                }
                else
                {
                    massStartTime = new PunchDateTime(timeOfDay);
                }
            }
            downloads = backup.XDownloadData;
        }

        private static XDownloadData CopyDownloadForSerialise(
            IDownloadData download)
        {
            XDownloadData xDownload = new XDownloadData();
            xDownload.CardNumber = download.CardNumber;
            xDownload.DownloadStatus = download.DownloadStatus;
            xDownload.Incomplete = download.Incomplete;

            foreach (IPunchData punch in download.AllPunches)
            {
                XPunchData xPunch =
                    new XPunchData();
                PunchDataHelper.CopyPunch(punch, xPunch);
                xDownload.AddPunch(xPunch);
            }
            return xDownload;
        }

        private static XPunchData CopyPunchForSerialise(
            IPunchData punch)
        {
            XPunchData xPunch = new XPunchData();
            PunchDataHelper.CopyPunch(punch, xPunch);
            return xPunch;
        }

        public static XDownloadData DeserialiseDownload(string xml)
        {
            return
                XmlSerialisationHelper.Deserialise<XDownloadData>(xml);
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int CardNumber
        {
            get
            {
                return new CardNumber(XCardNumber).AsInt;
            }
            set
            {
                XCardNumber = new CardNumber(value).ToString();
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PunchDataStatus DownloadStatus
        {
            get
            {
                return (PunchDataStatus)Enum.Parse(typeof(PunchDataStatus), XDownloadStatus);
            }
            set
            {
                XDownloadStatus = PunchDataHelper.StatusName(value);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Incomplete
        {
            get
            {
                return XIncomplete;
            }
            set
            {
                XIncomplete = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public IPunchData[] AllPunches
        {
            get
            {
                List<IPunchData> punches = new List<IPunchData>();
                if (this.XPunchData != null)
                {
                    foreach (XPunchData punch in this.XPunchData)
                    {
                        punch.DownloadData = this;
                        punches.Add(punch);
                    }
                }

                return punches.ToArray();
            }
        }

        private void AddPunch(XPunchData punch)
        {
            if (punch != null)
            {
                List<XPunchData> punches = new List<XPunchData>();
                if (this.XPunchData != null)
                {
                    punches.AddRange(this.XPunchData);
                }
                punch.DownloadData = this;
                punches.Add(punch);
                this.XPunchData = punches.ToArray();
            }
        }
    }
}
