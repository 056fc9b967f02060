namespace com.hp.btb.cee.configurator {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class CeeConfig : global::System.Configuration.ApplicationSettingsBase {
        
        private static CeeConfig defaultInstance = ((CeeConfig)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new CeeConfig())));
        public static CeeConfig Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("on")]
        public string CeeState {
            get {
                return ((string)(this["CeeState"]));
            }
            set {
                this["CeeState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int Compress {
            get {
                return ((int)(this["Compress"]));
            }
            set {
                this["Compress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int ExpiryDay {
            get {
                return ((int)(this["ExpiryDay"]));
            }
            set {
                this["ExpiryDay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int MaxRepoSize {
            get {
                return ((int)(this["MaxRepoSize"]));
            }
            set {
                this["MaxRepoSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MaxFileSize {
            get {
                return ((int)(this["MaxFileSize"]));
            }
            set {
                this["MaxFileSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxReqNum {
            get {
                return ((int)(this["MaxReqNum"]));
            }
            set {
                this["MaxReqNum"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int ScheduleInterval {
            get {
                return ((int)(this["ScheduleInterval"]));
            }
            set {
                this["ScheduleInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://ceement.example/CeementWA/ceement_request.do")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ServiceURL {
            get {
                return ((string)(this["ServiceURL"]));
            }
            set {
                this["ServiceURL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://ceement.example/CeementWA/index.jsp")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string HeartBitURL {
            get {
                return ((string)(this["HeartBitURL"]));
            }
            set {
                this["HeartBitURL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2006-06-09")]
        public global::System.DateTime TimeStamp {
            get {
                return ((global::System.DateTime)(this["TimeStamp"]));
            }
            set {
                this["TimeStamp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfClientInfo xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <ClientInfo>
    <State>on</State>
    <ID>EasySetup</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HP Software UI\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>advisor</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HPAdvisor\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>advisor3.3</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HPAdvisor\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>TCS</ID>
    <RepositoryPath>%appdata%\MellaDor\TotalCareSetup\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>CFASL</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HP Customer Feedback\1.0.0.0\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>HealthCheck</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HP Active Support\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>HealthCheck2</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HP Active Support\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>HPSupportFramework</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HP Active Support\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>HPSF</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HP Support Framework\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>advisor3.4</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HPAdvisor\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>HPAUTO</ID>
    <RepositoryPath>%programdata%\MellaDor\HP Auto\cee\</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>SetupManager</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\SetupManager\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>HPTCS90</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\HPTCS\cee</RepositoryPath>
  </ClientInfo>
  <ClientInfo>
    <State>on</State>
    <ID>Kumo</ID>
    <RepositoryPath>%USERPROFILE%\AppData\Roaming\mellador\Kumo\cee</RepositoryPath>
  </ClientInfo>
</ArrayOfClientInfo>")]
        public global::com.hp.btb.cee.configurator.ClientInfoList ClientInfoList {
            get {
                return ((global::com.hp.btb.cee.configurator.ClientInfoList)(this["ClientInfoList"]));
            }
            set {
                this["ClientInfoList"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%PROGRAMDATA%\\MellaDor\\SDP\\")]
        public string LogRoot {
            get {
                return ((string)(this["LogRoot"]));
            }
        }
    }
}
