// SOAP client of the SI Live stamps service (document/literal, SoapHttpClientProtocol): the eight
// count and list queries SoapDownloader calls, with their request and response types. The URL comes
// from the application setting; callers set Url to the address they were given.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace GaldaVio.SiLiveSoapService;

/// <summary>
/// The binding name and namespace must match the service's binding, or the generated calls are not
/// recognized as belonging to it.
/// </summary>
[WebServiceBinding(Name = "StampsPortBinding", Namespace = Ns)]
public class StampsPortService : SoapHttpClientProtocol
{
    /// <summary>
    /// Every request, response and reply type is declared in this namespace, so elements the
    /// service sends in any other namespace do not bind on deserialization.
    /// </summary>
    internal const string Ns = "https://stamps.example:8453/stamps/soap";

    /// <summary>API key header sent with every call.</summary>
    public SI_Verification SiVerificationHeader;

    /// <summary>
    /// The generated classes stay in this namespace, so every type in the file must use this same
    /// constant.
    /// </summary>
    public StampsPortService()
    {
        // This is only a default, and a caller assigning Url replaces it before the first call.
        Url = Properties.Settings.Default.GaldaVio_Reader_SiLiveSoapService_StampsPortService;
    }

    /// <summary>
    /// With the Bare style, the request object is the whole body element, named after the parameter
    /// through its XmlElement attribute. Renaming a parameter therefore renames the element the
    /// service receives. The string given to Invoke must equal the method's own name, because
    /// Invoke finds this method's attributes by that name. Element 0 is the single response object.
    /// The SoapHeader string names the field above, so renaming that field breaks the header.
    /// </summary>
    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampsCountResponse", Namespace = Ns)]
    public SelectStampsCountResponse SelectStampsCount([XmlElement(Namespace = Ns)] SelectStampsCountRequest SelectStampsCountRequest)
        => (SelectStampsCountResponse)Invoke("SelectStampsCount", new object[] { SelectStampsCountRequest })[0];

    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampsCountBtwTimeResponse", Namespace = Ns)]
    public SelectStampsCountBtwTimeResponse SelectStampsCountBtwTime([XmlElement(Namespace = Ns)] SelectStampsCountBtwTimeRequest SelectStampsCountBtwTimeRequest)
        => (SelectStampsCountBtwTimeResponse)Invoke("SelectStampsCountBtwTime", new object[] { SelectStampsCountBtwTimeRequest })[0];

    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampsCountControlResponse", Namespace = Ns)]
    public SelectStampsCountControlResponse SelectStampsCountControl([XmlElement(Namespace = Ns)] SelectStampsCountControlRequest SelectStampsCountControlRequest)
        => (SelectStampsCountControlResponse)Invoke("SelectStampsCountControl", new object[] { SelectStampsCountControlRequest })[0];

    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampsCountControlBtwTimeResponse", Namespace = Ns)]
    public SelectStampsCountControlBtwTimeResponse SelectStampsCountControlBtwTime([XmlElement(Namespace = Ns)] SelectStampsCountControlBtwTimeRequest SelectStampsCountControlBtwTimeRequest)
        => (SelectStampsCountControlBtwTimeResponse)Invoke("SelectStampsCountControlBtwTime", new object[] { SelectStampsCountControlBtwTimeRequest })[0];

    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampListFromEventResponse", Namespace = Ns)]
    public SelectStampListFromEventResponse SelectStampListFromEvent([XmlElement(Namespace = Ns)] SelectStampListFromEventRequest SelectStampListFromEventRequest)
        => (SelectStampListFromEventResponse)Invoke("SelectStampListFromEvent", new object[] { SelectStampListFromEventRequest })[0];

    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampListFromEventBtwTimeResponse", Namespace = Ns)]
    public SelectStampListFromEventBtwTimeResponse SelectStampListFromEventBtwTime([XmlElement(Namespace = Ns)] SelectStampListFromEventBtwTimeRequest SelectStampListFromEventBtwTimeRequest)
        => (SelectStampListFromEventBtwTimeResponse)Invoke("SelectStampListFromEventBtwTime", new object[] { SelectStampListFromEventBtwTimeRequest })[0];

    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampListByControlResponse", Namespace = Ns)]
    public SelectStampListByControlResponse SelectStampListByControl([XmlElement(Namespace = Ns)] SelectStampListByControlRequest SelectStampListByControlRequest)
        => (SelectStampListByControlResponse)Invoke("SelectStampListByControl", new object[] { SelectStampListByControlRequest })[0];

    [TraceExtension]
    [SoapHeader("SiVerificationHeader")]
    [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
    [return: XmlElement("SelectStampListByControlBtwTimeResponse", Namespace = Ns)]
    public SelectStampListByControlBtwTimeResponse SelectStampListByControlBtwTime([XmlElement(Namespace = Ns)] SelectStampListByControlBtwTimeRequest SelectStampListByControlBtwTimeRequest)
        => (SelectStampListByControlBtwTimeResponse)Invoke("SelectStampListByControlBtwTime", new object[] { SelectStampListByControlBtwTimeRequest })[0];
}

// Requests: param0 is the event id; the others follow the order of the query's name
// (control code, offset, count, start and end time as "yyyy-MM-dd HH:mm:ss").

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountRequest { public long param0; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountBtwTimeRequest { public long param0; public string param1; public string param2; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountControlRequest { public long param0; public int param1; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountControlBtwTimeRequest { public long param0; public int param1; public string param2; public string param3; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListFromEventRequest { public long param0; public int param1; public int param2; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListFromEventBtwTimeRequest { public long param0; public int param1; public int param2; public string param3; public string param4; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListByControlRequest { public long param0; public int param1; public int param2; public int param3; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListByControlBtwTimeRequest { public long param0; public int param1; public int param2; public int param3; public string param4; public string param5; }

/// <summary>
/// All four count queries share the lreturn reply, whose result is a long count.
/// </summary>
[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountResponse { public lreturn @return; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountBtwTimeResponse { public lreturn @return; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountControlResponse { public lreturn @return; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampsCountControlBtwTimeResponse { public lreturn @return; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListFromEventResponse { public @return @return; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListFromEventBtwTimeResponse { public @return @return; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListByControlResponse { public @return @return; }

[XmlType(Namespace = StampsPortService.Ns)]
public class SelectStampListByControlBtwTimeResponse { public @return @return; }

/// <summary>Reply of a count query: error code, number of results and the count itself.</summary>
[XmlType(Namespace = StampsPortService.Ns)]
public class lreturn
{
    public int errorCode;
    public int resultCount;
    /// <summary>
    /// This is a long, matching the long event id, rather than an int like resultCount.
    /// </summary>
    public long result;
}

/// <summary>Reply of a list query: error code, number of stamps returned and the stamps.</summary>
[XmlType(Namespace = StampsPortService.Ns)]
public class @return
{
    public int errorCode;
    public int resultCount;
    /// <summary>
    /// This holds the stamps of one page, as set by the offset and count in the request.
    /// </summary>
    public result result;
}

[XmlType(Namespace = StampsPortService.Ns)]
public class result
{
    /// <summary>
    /// Without a wrapper element, each item element is a direct child of result and maps to one
    /// entry here.
    /// </summary>
    [XmlElement("item")]
    public item[] item;
}

/// <summary>One stamp: its fields in the order the service sends them (id_stamp, id_event, stamp_card_id, …).</summary>
[XmlType(Namespace = StampsPortService.Ns)]
public class item
{
    /// <summary>
    /// Items and ItemsElementName are parallel arrays kept in document order. ItemsElementName at
    /// index i names the element that Items at index i came from, so both arrays must have the same
    /// length and order when one is built by hand. Every choice maps to a string except a nested
    /// item, so check the name before casting an entry.
    /// </summary>
    [XmlElement("id_event", typeof(string))]
    [XmlElement("id_pk", typeof(string))]
    [XmlElement("id_stamp", typeof(string))]
    [XmlElement("item", typeof(item))]
    [XmlElement("last_modification", typeof(string))]
    [XmlElement("stamp_card_id", typeof(string))]
    [XmlElement("stamp_control_code", typeof(string))]
    [XmlElement("stamp_control_mode", typeof(string))]
    [XmlElement("stamp_pointer", typeof(string))]
    [XmlElement("stamp_punch_datetime", typeof(string))]
    [XmlElement("stamp_punch_ms", typeof(string))]
    [XmlElement("stamp_punch_timesi", typeof(string))]
    [XmlElement("stamp_punch_wday", typeof(string))]
    [XmlElement("stamp_readout_datetime", typeof(string))]
    [XmlElement("stamp_station_serial", typeof(string))]
    [XmlElement("stamp_type", typeof(string))]
    [XmlChoiceIdentifier("ItemsElementName")]
    public object[] Items;

    /// <summary>
    /// XmlIgnore keeps this array off the wire. The serializer fills and reads it only through the
    /// XmlChoiceIdentifier above, so renaming it means changing that attribute's string too.
    /// </summary>
    [XmlElement("ItemsElementName")]
    [XmlIgnore]
    public ItemsChoiceType[] ItemsElementName;
}
