using System;
using System.Net;
using SiteMonitor.SiteMonitorCConfig;
using SiteMonitor.SiteMonitorCStatus;
using SiteMonitor.SiteMonitorCUrlDS;

namespace SiteMonitor
{
    public static class Helper
    {
        /// <summary>
        /// True for the monitoring host itself: a loopback address or one of its own addresses.
        /// </summary>
        public static bool AllowLocal(string ip)
        {
            IPAddress address;
            if (string.IsNullOrWhiteSpace(ip) || !IPAddress.TryParse(ip, out address)) return false;
            if (IPAddress.IsLoopback(address)) return true;
            try
            {
                foreach (IPAddress own in Dns.GetHostAddresses(Dns.GetHostName()))
                    if (own.Equals(address)) return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("error:AllowLocal " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Also true for anyone when the settings allow web access without login.
        /// </summary>
        public static bool AllowLocal(string ip, SiteMaster master)
        {
            if (AllowLocal(ip)) return true;
            return master != null && master.GeneralSMConfig.UnAuthWebAccess;
        }

        /// <summary>
        /// A path of this site, which a return address may name; an address elsewhere is not.
        /// </summary>
        public static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            return url.StartsWith("~/") || (url.StartsWith("/") && !url.StartsWith("//") && !url.StartsWith("/\\"));
        }

        public static CStatusClient GetClient()
        {
            return new CStatusClient();
        }

        public static CUrlDSClient GetUrlDSClient()
        {
            return new CUrlDSClient();
        }

        public static CConfigClient GetConfigClient()
        {
            return new CConfigClient();
        }
    }
}
