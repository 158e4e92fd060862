namespace SiteMonitor.SiteMonitorCStatus {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SiteMonitorCStatus.ICStatus")]
    public interface ICStatus {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/AddStatus", ReplyAction="http://tempuri.org/ICStatus/AddStatusResponse")]
        void AddStatus(SiteMonitorE.Common.CurrentStatus cs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/GetStatus", ReplyAction="http://tempuri.org/ICStatus/GetStatusResponse")]
        SiteMonitorE.Common.CurrentStatus[] GetStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/GetLastOKStatus", ReplyAction="http://tempuri.org/ICStatus/GetLastOKStatusResponse")]
        SiteMonitorE.Common.CurrentStatus[] GetLastOKStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/RemoveStatus", ReplyAction="http://tempuri.org/ICStatus/RemoveStatusResponse")]
        bool RemoveStatus(string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/UpdateStatusName", ReplyAction="http://tempuri.org/ICStatus/UpdateStatusNameResponse")]
        bool UpdateStatusName(string url, string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/GetReportsAvailable", ReplyAction="http://tempuri.org/ICStatus/GetReportsAvailableResponse")]
        string[] GetReportsAvailable();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/GetReportLines", ReplyAction="http://tempuri.org/ICStatus/GetReportLinesResponse")]
        SiteMonitorE.Common.ReportLine[] GetReportLines(string name, int start, int end);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/SetLogsFolder", ReplyAction="http://tempuri.org/ICStatus/SetLogsFolderResponse")]
        void SetLogsFolder(string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/GetActivityLog", ReplyAction="http://tempuri.org/ICStatus/GetActivityLogResponse")]
        string[] GetActivityLog();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/Test", ReplyAction="http://tempuri.org/ICStatus/TestResponse")]
        bool Test();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/SetContent", ReplyAction="http://tempuri.org/ICStatus/SetContentResponse")]
        void SetContent(string url, string c);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICStatus/GetLastContent", ReplyAction="http://tempuri.org/ICStatus/GetLastContentResponse")]
        string GetLastContent(string url);
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CStatusClient : System.ServiceModel.ClientBase<SiteMonitor.SiteMonitorCStatus.ICStatus>, SiteMonitor.SiteMonitorCStatus.ICStatus {
        
        public CStatusClient() {
        }
        
        public CStatusClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CStatusClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CStatusClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CStatusClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void AddStatus(SiteMonitorE.Common.CurrentStatus cs) {
            base.Channel.AddStatus(cs);
        }
        
        public SiteMonitorE.Common.CurrentStatus[] GetStatus() {
            return base.Channel.GetStatus();
        }
        
        public SiteMonitorE.Common.CurrentStatus[] GetLastOKStatus() {
            return base.Channel.GetLastOKStatus();
        }
        
        public bool RemoveStatus(string url) {
            return base.Channel.RemoveStatus(url);
        }
        
        public bool UpdateStatusName(string url, string newName) {
            return base.Channel.UpdateStatusName(url, newName);
        }
        
        public string[] GetReportsAvailable() {
            return base.Channel.GetReportsAvailable();
        }
        
        public SiteMonitorE.Common.ReportLine[] GetReportLines(string name, int start, int end) {
            return base.Channel.GetReportLines(name, start, end);
        }
        
        public void SetLogsFolder(string path) {
            base.Channel.SetLogsFolder(path);
        }
        
        public string[] GetActivityLog() {
            return base.Channel.GetActivityLog();
        }
        
        public bool Test() {
            return base.Channel.Test();
        }
        
        public void SetContent(string url, string c) {
            base.Channel.SetContent(url, c);
        }
        
        public string GetLastContent(string url) {
            return base.Channel.GetLastContent(url);
        }
    }
}
