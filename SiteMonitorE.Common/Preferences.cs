/*
 * Holds the service's settings as public fields with defaults, reads and writes them as XML
 * through one shared XmlSerializer, and turns the proxy fields into a WebProxy. Load gives
 * defaults for a missing file, and LoadWithRetry repeats Load for a file another process may be
 * writing. GetProxySettings returns null or a ProxySettings whose CreateProxy builds the WebProxy,
 * as HttpSMSGateway does for SMS.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace SiteMonitorE.Common
{
    /// <summary>
    /// The saved settings of the service (Data\smeconfig.xml). Times are in seconds, truncate in
    /// megabytes and minReportSize in kilobytes.
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// XmlSerializer writes every public field under its own name, so renaming a field leaves
        /// its old element unread and the default in place.
        /// </summary>
        public bool sms;
        public string smsAPIID = string.Empty;
        public string smsPass = string.Empty;
        public int smsProvider;
        /// <summary>Address of the HTTP SMS gateway.</summary>
        public string smsRes1 = string.Empty;
        public string smsRes2 = string.Empty;
        public string smsTo = string.Empty;
        public string smsUser = string.Empty;

        public string proxyAddress = string.Empty;
        public string proxyBypass = string.Empty;
        public string proxyPass = string.Empty;
        public string proxyUser = string.Empty;
        public bool useProxy;
        public bool useProxyForSMS;

        public string emailAddrFrom = string.Empty;
        public string emailAddrTo = string.Empty;
        public string emailpass = string.Empty;
        public int emailporto;
        public bool emailssl;
        public string emailuser = string.Empty;
        public string smtpServer = string.Empty;

        public bool beepFailure;
        /// <summary>
        /// Initial values apply both to a new Preferences and to any element missing from a loaded
        /// file, because XmlSerializer starts from the parameterless constructor.
        /// </summary>
        public int checkInterval = 60;
        public bool checkUpdates = true;
        public bool csvLogs = true;
        public string customHttpHeaders = string.Empty;
        public string exec = string.Empty;
        public int failureAfter = 1;
        public bool individualLog = true;
        public string logFolder = string.Empty;
        public bool oneFailureEmail;
        public int oneFailureEmailReset = 10;
        public bool onReSuccessEmail = true;
        public bool onReSuccessSMS;
        public string soundFail = string.Empty;
        public int soundFailRepeat = 1;
        public string soundRecover = string.Empty;
        public int soundRecoverRepeat = 1;
        public int tcptimeout = 10;
        public int timeout = 30;
        public int truncate = 10;
        public string uiCulture = string.Empty;
        public string unlock = string.Empty;
        public bool HttpsProtSsl3;
        public bool HttpsProtTls;
        public bool HttpsProtTls11;
        public bool HttpsProtTls12 = true;
        public bool AllowUserRegistration = true;
        public bool UnAuthWebAccess;
        public int minReportSize = 100;

        /// <summary>
        /// Built once, since constructing an XmlSerializer generates code for the type and is
        /// costly to repeat.
        /// </summary>
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(Preferences));

        /// <summary>
        /// Defaults when the file is missing.
        /// </summary>
        public static Preferences Load(string file)
        {
            // Only a missing file gives defaults; an unreadable file or invalid XML throws, which
            // is what lets LoadWithRetry retry.
            if (!File.Exists(file)) return new Preferences();
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (Preferences)serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Up to 5 attempts 500 ms apart, for when another process is writing the file.
        /// </summary>
        public static Preferences LoadWithRetry(string file)
        {
            // Example: a file held by a writer fails on tries 1 to 4 with a 500 ms wait after
            // each, and the fifth failure is rethrown, about 2 seconds in all.
            for (int tried = 1; ; tried++)
            {
                try
                {
                    return Load(file);
                }
                catch (Exception)
                {
                    if (tried >= 5) throw;
                    Thread.Sleep(500);
                }
            }
        }

        public static void Save(string file, Preferences p)
        {
            // GetFullPath comes first so that a bare file name still yields a directory;
            // GetDirectoryName of a bare name is empty, and CreateDirectory rejects that.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            // FileShare.Read lets readers open the file during the write, and a Load at that
            // moment may see partial XML and throw.
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                serializer.Serialize(fs, p);
            }
        }

        /// <summary>
        /// Null when no proxy is to be used.
        /// </summary>
        public static ProxySettings GetProxySettings(Preferences p)
        {
            // Both useProxy and a non-blank address are needed; user and password are copied even
            // when blank.
            if (!p.useProxy || string.IsNullOrWhiteSpace(p.proxyAddress)) return null;
            return new ProxySettings
            {
                Address = p.proxyAddress,
                Bypass = p.proxyBypass,
                User = p.proxyUser,
                Password = p.proxyPass
            };
        }
    }

    public class ProxySettings
    {
        public string Address;
        /// <summary>Addresses reached directly, separated by ';'.</summary>
        public string Bypass;
        public string User;
        public string Password;

        public System.Net.IWebProxy CreateProxy()
        {
            // The true argument bypasses the proxy for local addresses as well as for the bypass
            // list.
            System.Net.WebProxy wp = new System.Net.WebProxy(Address, true);
            // Both ';' and ',' separate entries, and empty entries from doubled separators are
            // dropped; WebProxy reads each entry as a regular expression.
            if (!string.IsNullOrWhiteSpace(Bypass))
                wp.BypassList = Bypass.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // A blank user leaves the proxy without credentials; with a user, the password is
            // passed as is, even when null.
            if (!string.IsNullOrWhiteSpace(User))
                wp.Credentials = new System.Net.NetworkCredential(User, Password);
            return wp;
        }
    }
}
