using System;

namespace GaldaVio.SiTimingBase.CombinedEventStartCalculatorConfig
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ChasingStartBaseTime : IChasingStartBaseOrStartTime {
        
        private System.DateTime timeField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField.TimeOfDay;
            }
            set {
                var v = value;
                var negative = false;
                if (v < TimeSpan.Zero)
                {
                    v = -v;
                    negative = true;
                }
                var days = (int)Math.Floor(v.TotalDays);
                v -= TimeSpan.FromDays(days);
                this.timeField = DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (negative)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.TimeOfDay.ToString();
            }
            set {
                var time = value;
                if (!String.IsNullOrEmpty(time) && time.Contains("+"))
                {
                    // Some implementations of the TimeSpan ToString use the format [d.]hh:mm:ss.fffffff[+|-zz:zz] (no days)
                    // in this case the +|-zz:zz is supposed to be timezone info but may cause parse problems in older .Net versions
                    // -> cut it
                    time = time.Substring(0, time.IndexOf("+"));
                }
                this.timeField = DateTime.MinValue + TimeSpan.Parse(time);
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class ChasingStartStartTime : IChasingStartBaseOrStartTime {
        
        private System.DateTime timeField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Time {
            get {
                return this.timeField.TimeOfDay;
            }
            set {
                var v = value;
                var negative = false;
                if (v < TimeSpan.Zero)
                {
                    v = -v;
                    negative = true;
                }
                var days = (int)Math.Floor(v.TotalDays);
                v -= TimeSpan.FromDays(days);
                this.timeField = DateTime.MinValue + v;
                if (days > 0)
                {
                    throw new NotSupportedException("Times > 24hrs not allowed here.");
                }
                if (negative)
                {
                    throw new NotSupportedException("Negative times not allowed here.");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Time")]
        public string TimeForXmlSerialiser {
            get {
                return this.timeField.TimeOfDay.ToString();
            }
            set {
                var time = value;
                if (!string.IsNullOrEmpty(time) && time.Contains("+"))
                {
                    // Some implementations of the TimeSpan ToString use the format [d.]hh:mm:ss.fffffff[+|-zz:zz] (no days)
                    // in this case the +|-zz:zz is supposed to be timezone info but may cause parse problems in older .Net versions
                    // -> cut it
                    time = time.Substring(0, time.IndexOf("+"));
                }
                this.timeField = DateTime.MinValue + TimeSpan.Parse(time);
            }
        }
    }
}
