using System; using System.Xml; using System.Collections.Generic; using System.ComponentModel; using System.Data; using System.Diagnostics; using System.Linq; using System.Web.Services; using System.Web.Services.Description; using System.Web.Services.Protocols; using System.Xml.Serialization; using GaldaVio.SiLiveSoapService;

namespace GaldaVio.SiLiveSoapService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampListByControlCompletedEventHandler(object sender, SelectStampListByControlCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampListByCardIdCompletedEventHandler(object sender, SelectStampListByCardIdCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampListFromEventCompletedEventHandler(object sender, SelectStampListFromEventCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampListByCardIdBtwTimeCompletedEventHandler(object sender, SelectStampListByCardIdBtwTimeCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampListByControlBtwTimeCompletedEventHandler(object sender, SelectStampListByControlBtwTimeCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampListFromEventBtwTimeCompletedEventHandler(object sender, SelectStampListFromEventBtwTimeCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectEventNameByIdCompletedEventHandler(object sender, SelectEventNameByIdCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectEventIdByNameCompletedEventHandler(object sender, SelectEventIdByNameCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampsCountCompletedEventHandler(object sender, SelectStampsCountCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampsCountControlCompletedEventHandler(object sender, SelectStampsCountControlCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampsCountCardIdCompletedEventHandler(object sender, SelectStampsCountCardIdCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampsCountBtwTimeCompletedEventHandler(object sender, SelectStampsCountBtwTimeCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampsCountControlBtwTimeCompletedEventHandler(object sender, SelectStampsCountControlBtwTimeCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void SelectStampsCountCardIdBtwTimeCompletedEventHandler(object sender, SelectStampsCountCardIdBtwTimeCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void InsertStampCompletedEventHandler(object sender, InsertStampCompletedEventArgs e);

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
public delegate void InsertStampListCompletedEventHandler(object sender, InsertStampListCompletedEventArgs e);
