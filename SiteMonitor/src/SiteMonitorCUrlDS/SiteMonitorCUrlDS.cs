namespace SiteMonitor.SiteMonitorCUrlDS {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SiteMonitorCUrlDS.ICUrlDS")]
    public interface ICUrlDS {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/AddUpdateURL", ReplyAction="http://tempuri.org/ICUrlDS/AddUpdateURLResponse")]
        bool AddUpdateURL(SiteMonitorE.Common.MonitorURL m_url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/RemoveURL", ReplyAction="http://tempuri.org/ICUrlDS/RemoveURLResponse")]
        bool RemoveURL(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/GetAllURLs", ReplyAction="http://tempuri.org/ICUrlDS/GetAllURLsResponse")]
        SiteMonitorE.Common.MonitorURL[] GetAllURLs();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/GetMonitorURL", ReplyAction="http://tempuri.org/ICUrlDS/GetMonitorURLResponse")]
        SiteMonitorE.Common.MonitorURL GetMonitorURL(string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/GetMonitorID", ReplyAction="http://tempuri.org/ICUrlDS/GetMonitorIDResponse")]
        SiteMonitorE.Common.MonitorURL GetMonitorID(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/GetAllGroups", ReplyAction="http://tempuri.org/ICUrlDS/GetAllGroupsResponse")]
        string[] GetAllGroups();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/EnableDisable", ReplyAction="http://tempuri.org/ICUrlDS/EnableDisableResponse")]
        bool EnableDisable(string id, bool enable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICUrlDS/Test", ReplyAction="http://tempuri.org/ICUrlDS/TestResponse")]
        bool Test();
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CUrlDSClient : System.ServiceModel.ClientBase<SiteMonitor.SiteMonitorCUrlDS.ICUrlDS>, SiteMonitor.SiteMonitorCUrlDS.ICUrlDS {
        
        public CUrlDSClient() {
        }
        
        public CUrlDSClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CUrlDSClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CUrlDSClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CUrlDSClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool AddUpdateURL(SiteMonitorE.Common.MonitorURL m_url) {
            return base.Channel.AddUpdateURL(m_url);
        }
        
        public bool RemoveURL(string id) {
            return base.Channel.RemoveURL(id);
        }
        
        public SiteMonitorE.Common.MonitorURL[] GetAllURLs() {
            return base.Channel.GetAllURLs();
        }
        
        public SiteMonitorE.Common.MonitorURL GetMonitorURL(string url) {
            return base.Channel.GetMonitorURL(url);
        }
        
        public SiteMonitorE.Common.MonitorURL GetMonitorID(string id) {
            return base.Channel.GetMonitorID(id);
        }
        
        public string[] GetAllGroups() {
            return base.Channel.GetAllGroups();
        }
        
        public bool EnableDisable(string id, bool enable) {
            return base.Channel.EnableDisable(id, enable);
        }
        
        public bool Test() {
            return base.Channel.Test();
        }
    }
}
