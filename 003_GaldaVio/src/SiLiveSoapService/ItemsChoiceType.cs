using System; using System.Xml.Serialization; using System.ComponentModel;

namespace GaldaVio.SiLiveSoapService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://stamps.example:8453/stamps/soap", IncludeInSchema=false)]
public enum ItemsChoiceType {
    
    id_event,
    
    id_pk,
    
    id_stamp,
    
    item,
    
    last_modification,
    
    stamp_card_id,
    
    stamp_control_code,
    
    stamp_control_mode,
    
    stamp_pointer,
    
    stamp_punch_datetime,
    
    stamp_punch_ms,
    
    stamp_punch_timesi,
    
    stamp_punch_wday,
    
    stamp_readout_datetime,
    
    stamp_station_serial,
    
    stamp_type,
}
