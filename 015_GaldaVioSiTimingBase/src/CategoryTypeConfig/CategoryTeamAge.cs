using System;
using System.Xml.Serialization;

namespace GaldaVio.SiTimingBase.CategoryTypeConfig {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    public enum CategoryTeamAge {

        Minimum,

        Average,

        Maximum,
    }

}
