using System;
using CertificateItemAlign = GaldaVio.Base.PrintJobBase.Align;

namespace GaldaVio.SiTimingBase.CertificateLayout
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CertificateLayout
    {

        [System.Xml.Serialization.XmlElementAttribute("CertificateItem")]
        public CertificateItem[] CertificateItem;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Landscape;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CombinedEvent;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(float), "0")]
        public float XAdjust;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(float), "0")]
        public float YAdjust;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool OldStyleXY;

        public CertificateLayout()
        {
            this.Landscape = false;
            this.CombinedEvent = false;
            this.XAdjust = ((float)(0F));
            this.YAdjust = ((float)(0F));
            this.OldStyleXY = false;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CertificateItem
    {

        [System.Xml.Serialization.XmlElementAttribute("CertificateItemAverageSpeed", typeof(CertificateItemAverageSpeed))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemAwardLevel", typeof(CertificateItemAwardLevel))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemCategory", typeof(CertificateItemCategory))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemClass", typeof(CertificateItemClass))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemClub", typeof(CertificateItemClub))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemCourse", typeof(CertificateItemCourse))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemEventDate", typeof(CertificateItemEventDate))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemEventName", typeof(CertificateItemEventName))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemFreeText", typeof(CertificateItemFreeText))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemName", typeof(CertificateItemName))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemPosition", typeof(CertificateItemPosition))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemScore", typeof(CertificateItemScore))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemSplit", typeof(CertificateItemSplit))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemTime", typeof(CertificateItemTime))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemLaps", typeof(CertificateItemLaps))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemCompetitorName", typeof(CertificateItemCompetitorName))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemComplexScoringExportColumn", typeof(CertificateItemComplexScoringExportColumn))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemRelayClass", typeof(CertificateItemRelayClass))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemRelayTeamName", typeof(CertificateItemRelayTeamName))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemRelayTeamNumber", typeof(CertificateItemRelayTeamNumber))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemRelayLegAndParallelNumber", typeof(CertificateItemRelayLegAndParallelNumber))]
        [System.Xml.Serialization.XmlElementAttribute("CertificateItemRelayTime", typeof(CertificateItemRelayTime))]
        public object[] Items;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float X;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Y;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Font;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Size;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Bold;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Italic;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PreLabel;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PostLabel;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CertificateItemAlign.Left)]
        public CertificateItemAlign Align;

        public CertificateItem()
        {
            this.Bold = false;
            this.Italic = false;
            this.Align = CertificateItemAlign.Left;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CertificateItemPosition
    {

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Course;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Category;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseSmartPosition;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Handicap;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CertificateItemPositionType Type;

        public CertificateItemPosition()
        {
            this.Handicap = false;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CertificateItemSplit
    {

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string From;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string To;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("HH:MM:SS")]
        public string Format;

        public CertificateItemSplit()
        {
            this.Format = "HH:MM:SS";
        }
    }
}
