/*
 * Defines the data exchanged between the monitoring service and the web site: two enums with alias
 * names, settings groups, maintenance windows, monitored URLs, the per-site status list and csv
 * log lines. Besides ReportLine's constructor, the only behaviour is CurrentStatus.Load and Save,
 * which read and write the status list as XML through one shared DataContractSerializer. Every
 * other type is plain properties marked DataMember, so DataContract serialization carries them
 * between processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace SiteMonitorE.Common
{
    /// <summary>
    /// The result of one check. The second spellings are aliases of the first, used by the
    /// configuration and web code.
    /// </summary>
    public enum WebCheckResult
    {
        /// <summary>
        /// Zero is NONE, so a result field that was never assigned, such as wcr on a new
        /// CurrentStatus, reads as NONE or NotChecked.
        /// </summary>
        NONE = 0,
        OK = 1,
        FAILED = 2,
        NOMATCH = 3,
        /// <summary>
        /// SiteCheck returns Timeout when its own TCP, ping or HTTP time limit runs out, which
        /// keeps it separate from FAILED.
        /// </summary>
        Timeout = 4,
        /// <summary>
        /// The aliases are the same numbers, so NotChecked == NONE is true, and one switch cannot
        /// list both spellings as separate cases.
        /// </summary>
        NotChecked = NONE,
        Failed = FAILED,
        NoMatch = NOMATCH
    }

    /// <summary>
    /// IIS is plain SMTP, CDO is SMTP with user, password and SSL.
    /// </summary>
    public enum EmailPorto
    {
        SMTP = 0,
        SMTPSSLAuth = 1,
        GMAIL = 2,
        /// <summary>
        /// IIS and CDO equal SMTP and SMTPSSLAuth, so code that compares either spelling gets the
        /// same answer; GMAIL has no alias.
        /// </summary>
        IIS = SMTP,
        CDO = SMTPSSLAuth
    }

    /// <summary>
    /// Every property in this class and the next three has a like-named field in Preferences, split
    /// here into SMS, proxy, e-mail and general groups; Preferences.minReportSize has no
    /// counterpart.
    /// </summary>
    [DataContract]
    public class SMSConfig
    {
        [DataMember] public bool Sms { get; set; }
        [DataMember] public string SmsAPIID { get; set; }
        [DataMember] public string SmsPass { get; set; }
        [DataMember] public int SmsProvider { get; set; }
        [DataMember] public string SmsRes1 { get; set; }
        [DataMember] public string SmsRes2 { get; set; }
        [DataMember] public string SmsTo { get; set; }
        [DataMember] public string SmsUser { get; set; }
    }

    [DataContract]
    public class ProxyConfig
    {
        [DataMember] public string ProxyAddress { get; set; }
        [DataMember] public string ProxyBypass { get; set; }
        [DataMember] public string ProxyPass { get; set; }
        [DataMember] public string ProxyUser { get; set; }
        [DataMember] public bool UseProxy { get; set; }
        [DataMember] public bool UseProxyForSMS { get; set; }
    }

    [DataContract]
    public class EmailConfig
    {
        [DataMember] public string EmailAddrFrom { get; set; }
        [DataMember] public string EmailAddrTo { get; set; }
        [DataMember] public string Emailpass { get; set; }
        [DataMember] public int Emailporto { get; set; }
        [DataMember] public bool Emailssl { get; set; }
        [DataMember] public string Emailuser { get; set; }
        [DataMember] public string SmtpServer { get; set; }
    }

    [DataContract]
    public class GeneralConfig
    {
        [DataMember] public bool BeepFailure { get; set; }
        /// <summary>
        /// The like-named Preferences field defaults to 60 and is documented there as seconds.
        /// </summary>
        [DataMember] public int CheckInterval { get; set; }
        [DataMember] public bool CheckUpdates { get; set; }
        [DataMember] public bool CsvLogs { get; set; }
        [DataMember] public string CustomHttpHeaders { get; set; }
        [DataMember] public string Exec { get; set; }
        [DataMember] public int FailureAfter { get; set; }
        [DataMember] public bool IndividualLog { get; set; }
        [DataMember] public string LogFolder { get; set; }
        [DataMember] public bool OneFailureEmail { get; set; }
        [DataMember] public int OneFailureEmailReset { get; set; }
        [DataMember] public bool OnReSuccessEmail { get; set; }
        [DataMember] public bool OnReSuccessSMS { get; set; }
        [DataMember] public string SoundFail { get; set; }
        [DataMember] public int SoundFailRepeat { get; set; }
        [DataMember] public string SoundRecover { get; set; }
        [DataMember] public int SoundRecoverRepeat { get; set; }
        [DataMember] public int TcpTimeout { get; set; }
        [DataMember] public int Timeout { get; set; }
        [DataMember] public int Truncate { get; set; }
        [DataMember] public string UiCulture { get; set; }
        [DataMember] public string Unlock { get; set; }
        [DataMember] public bool HttpsProtSsl3 { get; set; }
        [DataMember] public bool HttpsProtTls { get; set; }
        [DataMember] public bool HttpsProtTls11 { get; set; }
        [DataMember] public bool HttpsProtTls12 { get; set; }
        [DataMember] public bool AllowUserRegistration { get; set; }
        /// <summary>
        /// When set, Helper.AllowLocal(ip, master) returns true for any caller, not just the
        /// monitoring host's own addresses.
        /// </summary>
        [DataMember] public bool UnAuthWebAccess { get; set; }
    }

    /// <summary>
    /// Holds two DateTime pairs, WindowStart/WindowEnd and TimeStart/TimeEnd, and one flag per
    /// weekday; nothing in this type checks or combines them.
    /// </summary>
    [DataContract]
    public class MaintenanceConfig
    {
        [DataMember] public string ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Desc { get; set; }
        [DataMember] public string SetBy { get; set; }
        [DataMember] public DateTime LastModify { get; set; }
        [DataMember] public DateTime WindowStart { get; set; }
        [DataMember] public DateTime WindowEnd { get; set; }
        [DataMember] public bool AppliesToMonday { get; set; }
        [DataMember] public bool AppliesToTuesday { get; set; }
        [DataMember] public bool AppliesToWednesday { get; set; }
        [DataMember] public bool AppliesToThursday { get; set; }
        [DataMember] public bool AppliesToFriday { get; set; }
        [DataMember] public bool AppliesToSaturday { get; set; }
        [DataMember] public bool AppliesToSunday { get; set; }
        [DataMember] public string Group { get; set; }
        [DataMember] public bool CheckButNoNotif { get; set; }
        [DataMember] public DateTime TimeStart { get; set; }
        [DataMember] public DateTime TimeEnd { get; set; }
    }

    [DataContract]
    public class MonitorURL
    {
        [DataMember] public string ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string URL { get; set; }
        [DataMember] public string Txt { get; set; }
        [DataMember] public string StatusCodeMatch { get; set; }
        [DataMember] public string Group { get; set; }
        [DataMember] public int Interval { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public bool EmailEnabled { get; set; }
        [DataMember] public bool SMSEnabled { get; set; }
        [DataMember] public string EmailAdditional { get; set; }
        [DataMember] public string SMSAdditional { get; set; }
        [DataMember] public bool ECredentials { get; set; }
        [DataMember] public string EUser { get; set; }
        [DataMember] public string EPassword { get; set; }
        [DataMember] public string Verb { get; set; }
        [DataMember] public string ContentType { get; set; }
        [DataMember] public string Headers { get; set; }
        [DataMember] public string SendData { get; set; }
        [DataMember] public bool AllowAutoRedirect { get; set; }
    }

    /// <summary>
    /// The latest result of one site or host; saved as a list in Data\currentstatus.xml.
    /// </summary>
    [DataContract]
    public class CurrentStatus
    {
        [DataMember] public string URL { get; set; }
        [DataMember] public bool Check { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public string Match { get; set; }
        [DataMember] public string StatusCodeMatch { get; set; }
        /// <summary>
        /// A new status has NONE here until a check result is stored.
        /// </summary>
        [DataMember] public WebCheckResult wcr { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public string Group { get; set; }
        [DataMember] public int StatusCode { get; set; }
        [DataMember] public TimeSpan Response { get; set; }
        [DataMember] public DateTime LastCheck { get; set; }

        /// <summary>
        /// Built once for List&lt;CurrentStatus&gt;, and used by both Load and Save, so a file
        /// written by Save uses the same contract that Load expects.
        /// </summary>
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(List<CurrentStatus>));

        /// <summary>
        /// An empty list when the file is missing or cannot be read.
        /// </summary>
        public static List<CurrentStatus> Load(string file)
        {
            try
            {
                // FileShare.ReadWrite lets the file open while Save still holds it for writing; a
                // half-written file then fails to parse and ends in the catch.
                if (File.Exists(file))
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        return (List<CurrentStatus>)serializer.ReadObject(fs);
            }
            catch (Exception ex)
            {
                // Any error, such as bad XML or a locked file, is only traced, so a file that
                // fails to load gives the same empty list as a missing one.
                System.Diagnostics.Trace.WriteLine("error:CurrentStatus.Load " + ex.Message);
            }
            return new List<CurrentStatus>();
        }

        /// <summary>
        /// FileMode.Create empties an existing file before writing, and unlike in Load, errors here
        /// reach the caller.
        /// </summary>
        public static void Save(string file, List<CurrentStatus> list)
        {
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                serializer.WriteObject(fs, list);
        }
    }

    /// <summary>
    /// One line of a csv site log.
    /// </summary>
    [DataContract]
    public class ReportLine
    {
        [DataMember] public DateTime DT { get; set; }
        [DataMember] public string URL { get; set; }
        /// <summary>Milliseconds.</summary>
        [DataMember] public double TimeTaken { get; set; }
        [DataMember] public int Status { get; set; }
        [DataMember] public long LineNo { get; set; }

        /// <summary>
        /// There is no parameterless constructor; DataContractSerializer can still build instances
        /// because it does not call one.
        /// </summary>
        public ReportLine(DateTime dt, string url, double ms, int status, long lineNo)
        {
            DT = dt;
            URL = url;
            TimeTaken = ms;
            Status = status;
            LineNo = lineNo;
        }
    }
}
