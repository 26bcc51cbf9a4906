namespace GaldaVio.SiTimingBase.IOF {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.orienteering.org/datastandard/3.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.orienteering.org/datastandard/3.0", IsNullable=false)]
    public class CompetitorList : BaseMessageElement {
        
        private Competitor[] competitorField;
        
        private Extensions extensionsField;
        
        [System.Xml.Serialization.XmlElementAttribute("Competitor")]
        public Competitor[] Competitor {
            get {
                return this.competitorField;
            }
            set {
                this.competitorField = value;
            }
        }
        
        public Extensions Extensions {
            get {
                return this.extensionsField;
            }
            set {
                this.extensionsField = value;
            }
        }
    }
}
