/*
 * Declares the services the Windows service hosts. Each one implements ICBase, so the host can
 * start it with the install folder, name its endpoint and stop it. Each also implements one of
 * three WCF contracts: ICConfig for settings and maintenance windows, ICStatus for check results,
 * reports and logs, and ICUrlDS for the monitored sites. ICBase has no contract attributes, so
 * only members marked OperationContract are callable over WCF.
 */
using System;
using System.ServiceModel;
using SiteMonitorE.Common;

namespace SiteMonitorEnterprise
{
    /// <summary>
    /// A service that the Windows service starts and hosts over WCF at /{Name}.
    /// </summary>
    public interface ICBase
    {
        string Name { get; }
        /// <summary>
        /// The interface type passed to AddServiceEndpoint when the service is hosted.
        /// </summary>
        Type WCFContract { get; }
        /// <summary>
        /// Called with the service's installation folder before its ServiceHost opens.
        /// </summary>
        bool Start(string rootDir);
        bool Stop();
    }

    [ServiceContract]
    public interface ICConfig : ICBase
    {
        [OperationContract] void SetSMSConfig(SMSConfig smsConfig);
        [OperationContract] SMSConfig GetSMSConfig();
        [OperationContract] void SetProxyConfig(ProxyConfig proxyConfig);
        [OperationContract] ProxyConfig GetProxyConfig();
        [OperationContract] void SetEmailConfig(EmailConfig proxyConfig);
        [OperationContract] EmailConfig GetEmailConfig();
        [OperationContract] void SetGeneralConfig(GeneralConfig proxyConfig);
        [OperationContract] GeneralConfig GetGeneralConfig();
        [OperationContract] void SetAllConfig(GeneralConfig gc, ProxyConfig pc, EmailConfig ec, SMSConfig sc);
        [OperationContract] bool Test();
        /// <summary>
        /// The out parameter travels back to the caller in the WCF reply alongside the bool.
        /// </summary>
        [OperationContract] bool TestConnection(string url, out string error);
        [OperationContract] bool SendTestEmail(EmailPorto emailporto, EmailConfig ec, out string error);
        [OperationContract] bool AddMaintenanceWindow(MaintenanceConfig mc);
        [OperationContract] MaintenanceConfig[] GetMaintenanceConfig();
        [OperationContract] MaintenanceConfig GetMaintenanceWindow(string id);
        [OperationContract] bool DeleteMaintenanceConfig(string ID);
        [OperationContract] bool UpdateMaintenanceConfig(MaintenanceConfig mc);
    }

    [ServiceContract]
    public interface ICStatus : ICBase
    {
        [OperationContract] void AddStatus(CurrentStatus cs);
        [OperationContract] CurrentStatus[] GetStatus();
        [OperationContract] CurrentStatus[] GetLastOKStatus();
        [OperationContract] bool RemoveStatus(string url);
        [OperationContract] bool UpdateStatusName(string url, string newName);
        [OperationContract] string[] GetReportsAvailable();
        [OperationContract] ReportLine[] GetReportLines(string name, int start, int end);
        [OperationContract] void SetLogsFolder(string path);
        [OperationContract] string[] GetActivityLog();
        /// <summary>
        /// Each contract declares its own Test because ICBase's members are not operations.
        /// </summary>
        [OperationContract] bool Test();
        [OperationContract] void SetContent(string url, string c);
        [OperationContract] string GetLastContent(string url);
    }

    [ServiceContract]
    public interface ICUrlDS : ICBase
    {
        [OperationContract] bool AddUpdateURL(MonitorURL m_url);
        [OperationContract] bool RemoveURL(string id);
        [OperationContract] MonitorURL[] GetAllURLs();
        [OperationContract] MonitorURL GetMonitorURL(string url);
        [OperationContract] MonitorURL GetMonitorID(string id);
        [OperationContract] string[] GetAllGroups();
        [OperationContract] bool EnableDisable(string id, bool enable);
        [OperationContract] bool Test();
    }
}
