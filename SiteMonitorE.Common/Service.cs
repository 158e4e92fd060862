using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Collections.Specialized;

namespace SiteMonitorE.Common
{
    /// <summary>
    /// The ports and host of the service, from its configuration file (appSettings WebPort,
    /// RemotingPort, Host).
    /// </summary>
    public class PortConf
    {
        public int WebPort = 8090;
        public int RemotingPort = 8091;
        public string Host = "localhost";

        public PortConf()
        {
            NameValueCollection s = ConfigurationManager.AppSettings;
            if (!string.IsNullOrWhiteSpace(s["WebPort"])) WebPort = int.Parse(s["WebPort"]);
            if (!string.IsNullOrWhiteSpace(s["RemotingPort"])) RemotingPort = int.Parse(s["RemotingPort"]);
            if (!string.IsNullOrWhiteSpace(s["Host"])) Host = s["Host"];
        }

        public string GetHost()
        {
            return Host;
        }
    }

    /// <summary>
    /// Asks the update server (appSettings UpdateUrl) for the latest version number.
    /// </summary>
    public static class CheckUpdates
    {
        public static string url_checkversionS = ConfigurationManager.AppSettings["UpdateUrl"];

        /// <summary>
        /// True when the server has a newer version; null when no address is set.
        /// </summary>
        public static bool? CheckUpdate(double current, string url, bool fullVersion, out double remote)
        {
            remote = 0;
            if (string.IsNullOrWhiteSpace(url)) return null;
            using (WebClient wc = new WebClient())
            {
                wc.Proxy = null;
                wc.QueryString["full"] = fullVersion ? "1" : "0";
                remote = double.Parse(wc.DownloadString(url).Trim(), CultureInfo.InvariantCulture);
            }
            return remote > current;
        }
    }

    /// <summary>
    /// A 30-day trial from the first start, whose date is stored once.
    /// </summary>
    public static class Trial
    {
        const int Days = 30;
        static string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create), "SiteMonitorE", "trial.dat");

        public static void SetTrial()
        {
            if (File.Exists(file)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture));
        }

        private static DateTime started()
        {
            if (!File.Exists(file)) return DateTime.MinValue;
            return new DateTime(long.Parse(File.ReadAllText(file).Trim(), CultureInfo.InvariantCulture));
        }

        public static bool TrialExpired()
        {
            return DateTime.Now > started().AddDays(Days);
        }

        public static int DaysLeft()
        {
            return Math.Max(0, Days - (int)(DateTime.Now - started()).TotalDays);
        }
    }

    /// <summary>
    /// The subject and text of notification e-mails: emailsubject.txt and emailtemplate.txt in
    /// the data folder when present, with {0} date, {1} name, {2} url, {3} result, {4} what
    /// happened ("is down"), {5} group.
    /// </summary>
    public class EmailNotificationTemplate
    {
        readonly string subject = "SiteMonitor: {1} {4} ({3})";
        readonly string message = "{0}\r\n\r\n{1} ({2}) {4}: {3}\r\nGroup: {5}\r\n\r\nregards,\r\nSiteMonitor Enterprise";

        public EmailNotificationTemplate(string dataPath)
        {
            string s = Path.Combine(dataPath, "emailsubject.txt");
            string m = Path.Combine(dataPath, "emailtemplate.txt");
            if (File.Exists(s)) subject = File.ReadAllText(s);
            if (File.Exists(m)) message = File.ReadAllText(m);
        }

        public string GetMessageText(DateTime dt, string name, string url, WebCheckResult wcr, string snippet, string group)
        {
            return string.Format(message, dt, name, url, wcr, snippet, group);
        }

        public string GetSubjectText(DateTime dt, string name, string url, WebCheckResult wcr, string snippet, string group)
        {
            return string.Format(subject, dt, name, url, wcr, snippet, group).Trim();
        }
    }

    public interface ISMSGateway
    {
        string SMSGatewayName { get; }
        bool Send(Preferences p, string text, string to);
    }

    /// <summary>
    /// Posts each message as a form (user, password, api_id, to, text) to the address in the SMS
    /// settings (smsRes1); any 2xx answer counts as sent.
    /// </summary>
    public class HttpSMSGateway : ISMSGateway
    {
        public string SMSGatewayName { get { return "HTTP Gateway"; } }

        public bool Send(Preferences p, string text, string to)
        {
            using (WebClient wc = new WebClient())
            {
                ProxySettings ps = p.useProxyForSMS ? Preferences.GetProxySettings(p) : null;
                wc.Proxy = ps == null ? null : ps.CreateProxy();
                NameValueCollection form = new NameValueCollection();
                form["user"] = p.smsUser;
                form["password"] = p.smsPass;
                form["api_id"] = p.smsAPIID;
                form["to"] = to;
                form["text"] = text;
                wc.UploadValues(p.smsRes1, form);
                return true;
            }
        }
    }

    public static class SMSGateway
    {
        /// <summary>When the last SMS went out, by site name.</summary>
        public static Dictionary<string, DateTime> lastSMS = new Dictionary<string, DateTime>();

        public static ISMSGateway ConstructGateway(Preferences p)
        {
            return new HttpSMSGateway();
        }

        public static bool SendSMS(ISMSGateway gateway, Preferences p, string text, string to)
        {
            try
            {
                return gateway.Send(p, text, to.Trim());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("error:SendSMS " + ex.Message);
                return false;
            }
        }
    }
}
