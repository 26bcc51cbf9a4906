namespace GaldaVio.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://stamps-ns.example:8453/stamps/soap")]
        public string GaldaVio_Reader_SiLiveSoapServiceStaging_StampsPortService {
            get {
                return ((string)(this["GaldaVio_Reader_SiLiveSoapServiceStaging_StampsPortService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://stamps-ns.example:8453/stamps/soap")]
        public string GaldaVio_Reader_SiLiveSoapService_StampsPortService {
            get {
                return ((string)(this["GaldaVio_Reader_SiLiveSoapService_StampsPortService"]));
            }
        }
    }
}
