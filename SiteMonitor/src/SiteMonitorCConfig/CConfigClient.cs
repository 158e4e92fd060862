namespace SiteMonitor.SiteMonitorCConfig {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CConfigClient : System.ServiceModel.ClientBase<ICConfig>, ICConfig {
        
        public CConfigClient() {
        }
        
        public CConfigClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CConfigClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CConfigClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CConfigClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SetSMSConfig(SiteMonitorE.Common.SMSConfig smsConfig) {
            base.Channel.SetSMSConfig(smsConfig);
        }
        
        public SiteMonitorE.Common.SMSConfig GetSMSConfig() {
            return base.Channel.GetSMSConfig();
        }
        
        public void SetProxyConfig(SiteMonitorE.Common.ProxyConfig proxyConfig) {
            base.Channel.SetProxyConfig(proxyConfig);
        }
        
        public SiteMonitorE.Common.ProxyConfig GetProxyConfig() {
            return base.Channel.GetProxyConfig();
        }
        
        public void SetEmailConfig(SiteMonitorE.Common.EmailConfig proxyConfig) {
            base.Channel.SetEmailConfig(proxyConfig);
        }
        
        public SiteMonitorE.Common.EmailConfig GetEmailConfig() {
            return base.Channel.GetEmailConfig();
        }
        
        public void SetGeneralConfig(SiteMonitorE.Common.GeneralConfig proxyConfig) {
            base.Channel.SetGeneralConfig(proxyConfig);
        }
        
        public SiteMonitorE.Common.GeneralConfig GetGeneralConfig() {
            return base.Channel.GetGeneralConfig();
        }
        
        public void SetAllConfig(SiteMonitorE.Common.GeneralConfig gc, SiteMonitorE.Common.ProxyConfig pc, SiteMonitorE.Common.EmailConfig ec, SiteMonitorE.Common.SMSConfig sc) {
            base.Channel.SetAllConfig(gc, pc, ec, sc);
        }
        
        public bool Test() {
            return base.Channel.Test();
        }
        
        public bool TestConnection(out string error, string url) {
            return base.Channel.TestConnection(out error, url);
        }
        
        public bool SendTestEmail(out string error, SiteMonitorE.Common.EmailPorto emailporto, SiteMonitorE.Common.EmailConfig ec) {
            return base.Channel.SendTestEmail(out error, emailporto, ec);
        }
        
        public bool AddMaintenanceWindow(SiteMonitorE.Common.MaintenanceConfig mc) {
            return base.Channel.AddMaintenanceWindow(mc);
        }
        
        public SiteMonitorE.Common.MaintenanceConfig[] GetMaintenanceConfig() {
            return base.Channel.GetMaintenanceConfig();
        }
        
        public SiteMonitorE.Common.MaintenanceConfig GetMaintenanceWindow(string id) {
            return base.Channel.GetMaintenanceWindow(id);
        }
        
        public bool DeleteMaintenanceConfig(string ID) {
            return base.Channel.DeleteMaintenanceConfig(ID);
        }
        
        public bool UpdateMaintenanceConfig(SiteMonitorE.Common.MaintenanceConfig mc) {
            return base.Channel.UpdateMaintenanceConfig(mc);
        }
    }
}
