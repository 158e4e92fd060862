namespace SiteMonitor.SiteMonitorCConfig {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SiteMonitorCConfig.ICConfig")]
    public interface ICConfig {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/SetSMSConfig", ReplyAction="http://tempuri.org/ICConfig/SetSMSConfigResponse")]
        void SetSMSConfig(SiteMonitorE.Common.SMSConfig smsConfig);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/GetSMSConfig", ReplyAction="http://tempuri.org/ICConfig/GetSMSConfigResponse")]
        SiteMonitorE.Common.SMSConfig GetSMSConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/SetProxyConfig", ReplyAction="http://tempuri.org/ICConfig/SetProxyConfigResponse")]
        void SetProxyConfig(SiteMonitorE.Common.ProxyConfig proxyConfig);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/GetProxyConfig", ReplyAction="http://tempuri.org/ICConfig/GetProxyConfigResponse")]
        SiteMonitorE.Common.ProxyConfig GetProxyConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/SetEmailConfig", ReplyAction="http://tempuri.org/ICConfig/SetEmailConfigResponse")]
        void SetEmailConfig(SiteMonitorE.Common.EmailConfig proxyConfig);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/GetEmailConfig", ReplyAction="http://tempuri.org/ICConfig/GetEmailConfigResponse")]
        SiteMonitorE.Common.EmailConfig GetEmailConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/SetGeneralConfig", ReplyAction="http://tempuri.org/ICConfig/SetGeneralConfigResponse")]
        void SetGeneralConfig(SiteMonitorE.Common.GeneralConfig proxyConfig);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/GetGeneralConfig", ReplyAction="http://tempuri.org/ICConfig/GetGeneralConfigResponse")]
        SiteMonitorE.Common.GeneralConfig GetGeneralConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/SetAllConfig", ReplyAction="http://tempuri.org/ICConfig/SetAllConfigResponse")]
        void SetAllConfig(SiteMonitorE.Common.GeneralConfig gc, SiteMonitorE.Common.ProxyConfig pc, SiteMonitorE.Common.EmailConfig ec, SiteMonitorE.Common.SMSConfig sc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/Test", ReplyAction="http://tempuri.org/ICConfig/TestResponse")]
        bool Test();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/TestConnection", ReplyAction="http://tempuri.org/ICConfig/TestConnectionResponse")]
        bool TestConnection(out string error, string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/SendTestEmail", ReplyAction="http://tempuri.org/ICConfig/SendTestEmailResponse")]
        bool SendTestEmail(out string error, SiteMonitorE.Common.EmailPorto emailporto, SiteMonitorE.Common.EmailConfig ec);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/AddMaintenanceWindow", ReplyAction="http://tempuri.org/ICConfig/AddMaintenanceWindowResponse")]
        bool AddMaintenanceWindow(SiteMonitorE.Common.MaintenanceConfig mc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/GetMaintenanceConfig", ReplyAction="http://tempuri.org/ICConfig/GetMaintenanceConfigResponse")]
        SiteMonitorE.Common.MaintenanceConfig[] GetMaintenanceConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/GetMaintenanceWindow", ReplyAction="http://tempuri.org/ICConfig/GetMaintenanceWindowResponse")]
        SiteMonitorE.Common.MaintenanceConfig GetMaintenanceWindow(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/DeleteMaintenanceConfig", ReplyAction="http://tempuri.org/ICConfig/DeleteMaintenanceConfigResponse")]
        bool DeleteMaintenanceConfig(string ID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICConfig/UpdateMaintenanceConfig", ReplyAction="http://tempuri.org/ICConfig/UpdateMaintenanceConfigResponse")]
        bool UpdateMaintenanceConfig(SiteMonitorE.Common.MaintenanceConfig mc);
    }
}
