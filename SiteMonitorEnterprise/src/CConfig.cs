/*
 * Exposes the service's stored settings and maintenance windows over WCF, keeping them in two XML
 * files under the root folder's Data subfolder. Start must run first, because it builds both file
 * paths that every other method reads. No settings are cached: each Get loads its file fresh, and
 * each Set loads the file, copies the fields of one or more sections from the incoming object, and
 * saves the whole file, so fields outside those sections keep their saved values. Maintenance
 * windows are matched by ID and changed by loading the list, editing it and saving it. Two test
 * methods check a web connection through the saved proxy and send a test email, returning failures
 * as text in an out parameter.
 */
using System;
using System.IO;
using SiteMonitorE.Common;
using System.ServiceModel;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;

namespace SiteMonitorEnterprise
{
    /// <summary>
    /// One instance serves every call, and calls are handled one at a time, so two Set calls cannot
    /// interleave their load and save steps. With Exact address filtering, a message must be
    /// addressed to the endpoint's address exactly.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, AddressFilterMode = AddressFilterMode.Exact)]
    public class CConfig : ICConfig
    {
        #region ICBase

        /// <summary>
        /// Fixed display name of this component; it has no setter.
        /// </summary>
        public string Name
        {
            get
            {
                return "Config";
            }
        }

        /// <summary>
        /// Returns the contract type this class implements.
        /// </summary>
        public Type WCFContract
        {
            get
            {
                return typeof(ICConfig);
            }
        }

        #endregion

        /// <summary>
        /// Root folder given to Start; GetGeneralConfig and _GeneralConfig use it to build the
        /// default log folder.
        /// </summary>
        private string rootDir;
        /// <summary>
        /// Full path of the preferences file; it stays null until Start runs.
        /// </summary>
        internal string PrefFName;
        /// <summary>
        /// Full path of the maintenance windows file; like PrefFName it is set only by Start.
        /// </summary>
        internal string MaintFName;

        #region ICBase Methods

        /// <summary>
        /// Only stores paths and does not check that the folder or files exist; it always returns
        /// true. For example, rootDir "C:\SME" gives "C:\SME\Data\smeconfig.xml" and
        /// "C:\SME\Data\maintenance.xml".
        /// </summary>
        public bool Start(string rootDir)
        {
            this.rootDir = rootDir;
            this.PrefFName = Path.Combine(this.rootDir, "Data", "smeconfig.xml");
            this.MaintFName = Path.Combine(this.rootDir, "Data", "maintenance.xml");

            return true;
        }

        /// <summary>
        /// Holds no open resources, so there is nothing to release, and it always returns true.
        /// </summary>
        public bool Stop()
        {
            return true;
        }

        /// <summary>
        /// A failed save is traced and thrown, so the caller of a Set method gets a fault.
        /// </summary>
        private void save(Preferences p)
        {
            try {
                Preferences.Save(this.PrefFName, p);
            } catch (Exception e) {
                // The message is joined straight onto the text with no separator.
                Trace.WriteLine("error:Failed To Save Preferences" + e.Message);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }
        #endregion

        #region ICConfig Implementation

        /// <summary>
        /// The full file is loaded before the SMS fields are copied in, so the proxy, email and
        /// general settings are written back unchanged. If the load or the save throws, the
        /// exception reaches the caller.
        /// </summary>
        public void SetSMSConfig(SMSConfig smsConfig)
        {
            Preferences p = Preferences.Load(this.PrefFName);

            _SMSConfig(p, smsConfig);
            
            this.save(p);
        }

        /// <summary>
        /// Copies all eight SMS fields one to one; sms must not be null, or the first assignment
        /// throws before anything is saved.
        /// </summary>
        private void _SMSConfig(Preferences p, SMSConfig sms)
        {
            p.sms = sms.Sms;
            p.smsAPIID = sms.SmsAPIID;
            p.smsPass = sms.SmsPass;
            p.smsProvider = sms.SmsProvider;
            p.smsRes1 = sms.SmsRes1;
            p.smsRes2 = sms.SmsRes2;
            p.smsTo = sms.SmsTo;
            p.smsUser = sms.SmsUser;
        }

        /// <summary>
        /// Reads the file on every call, so a value saved by another Set call is seen at once.
        /// </summary>
        public SMSConfig GetSMSConfig()
        {
            Preferences f = Preferences.Load(this.PrefFName);
            return new SMSConfig()
            {
                Sms = f.sms,
                SmsAPIID = f.smsAPIID,
                SmsPass = f.smsPass,
                SmsProvider = f.smsProvider,
                SmsRes1 = f.smsRes1,
                SmsRes2 = f.smsRes2,
                SmsTo = f.smsTo,
                SmsUser = f.smsUser
            };
        }

        /// <summary>
        /// Returns true without touching any file or network, so a true result only shows that the
        /// service answered the call.
        /// </summary>
        public bool Test()
        {
            return true;
        }

        /// <summary>
        /// Returns true unless the check reports Failed or Timeout, or something throws. On a
        /// Failed or Timeout result, error stays empty; only exceptions fill it.
        /// </summary>
        public bool TestConnection(string url, out string error)
        {
            error = string.Empty;
            // A blank or whitespace URL is replaced by a fixed default site, so the test still
            // runs.
            if (string.IsNullOrWhiteSpace(url)) url = "http://www.google.com";
            try
            {
                // Proxy settings come from the saved preferences, not from any unsaved form
                // values, so a proxy change must be saved with SetProxyConfig before this test
                // reflects it.
                ProxySettings ps = Preferences.GetProxySettings(Preferences.Load(this.PrefFName));
                try
                {
                    ReturnParameters rp;
                    SiteMonitorE.Common.WebCheckResult c = SiteCheck.CheckWebsiteHost(url, string.Empty, ps, false, null, null, null, null, null, null, null, null, true, out rp);

                    // Only these two results count as failure; every other result value, including
                    // any added later, is reported as success.
                    if (c == SiteMonitorE.Common.WebCheckResult.Failed || c == SiteMonitorE.Common.WebCheckResult.Timeout)
                        return false;

                    return true;
                }
                catch (System.Net.WebException webEx)
                {
                    Trace.WriteLine("error:we:" + webEx.Message);
                    // Error text is the message, the web status and the stack trace, each on its
                    // own line.
                    error = webEx.Message + "\r\nStatus: " + webEx.Status.ToString() + "\r\n" + webEx.StackTrace;
                    return false;
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLine("error:" + ex.Message);
                    error = ex.Message + "\r\n" + ex.StackTrace;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Reached only when loading the file or building the proxy settings throws; the
                // error holds just the message, and control falls through to return false.
                error = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Same load, copy and save cycle as SetSMSConfig, limited to the six proxy fields.
        /// </summary>
        public void SetProxyConfig(ProxyConfig proxyConfig)
        {
            Preferences p = Preferences.Load(this.PrefFName);

            _ProxyConfig(p, proxyConfig);

            this.save(p);
        }

        /// <summary>
        /// proxyConfig must be non-null; the first field read throws otherwise and the file is not
        /// saved.
        /// </summary>
        private void _ProxyConfig(Preferences p, ProxyConfig proxyConfig)
        {
            p.proxyAddress = proxyConfig.ProxyAddress;
            p.proxyBypass = proxyConfig.ProxyBypass;
            p.proxyPass = proxyConfig.ProxyPass;
            p.proxyUser = proxyConfig.ProxyUser;
            p.useProxy = proxyConfig.UseProxy;
            p.useProxyForSMS = proxyConfig.UseProxyForSMS;
        }

        /// <summary>
        /// Maps the saved proxy fields to a new ProxyConfig on each call.
        /// </summary>
        public ProxyConfig GetProxyConfig()
        {
            Preferences f = Preferences.Load(this.PrefFName);
            return new ProxyConfig()
            {
                ProxyAddress = f.proxyAddress,
                ProxyBypass = f.proxyBypass,
                ProxyPass = f.proxyPass,
                ProxyUser = f.proxyUser,
                UseProxy = f.useProxy,
                UseProxyForSMS = f.useProxyForSMS
            };

        }

        /// <summary>
        /// Load, copy and save cycle for the seven email fields; the other sections are left as
        /// saved.
        /// </summary>
        public void SetEmailConfig(EmailConfig emailConfig)
        {
            Preferences p = Preferences.Load(this.PrefFName);
            
            _EmailConfig(p, emailConfig);

            this.save(p);
        }

        /// <summary>
        /// Emailporto is stored as the value SendTestEmail compares against the integer of an
        /// EmailPorto, so the saved protocol and the tested one must use the same numbering.
        /// </summary>
        private void _EmailConfig(Preferences p, EmailConfig emailConfig)
        {
            p.emailAddrFrom = emailConfig.EmailAddrFrom;
            p.emailAddrTo = emailConfig.EmailAddrTo;
            p.emailpass = emailConfig.Emailpass;
            p.emailporto = emailConfig.Emailporto;
            p.emailssl = emailConfig.Emailssl;
            p.emailuser = emailConfig.Emailuser;
            p.smtpServer = emailConfig.SmtpServer;
        }

        /// <summary>
        /// Builds a new EmailConfig from the file on each call; nothing is cached between calls.
        /// </summary>
        public EmailConfig GetEmailConfig()
        {
            Preferences f = Preferences.Load(this.PrefFName);
            return new EmailConfig()
            {
                EmailAddrFrom = f.emailAddrFrom,
                EmailAddrTo = f.emailAddrTo,
                Emailpass = f.emailpass,
                Emailporto = f.emailporto,
                Emailssl = f.emailssl,
                Emailuser = f.emailuser,
                SmtpServer = f.smtpServer
            };
        }

        /// <summary>
        /// Load, copy and save cycle for the general section, which is the largest of the four.
        /// </summary>
        public void SetGeneralConfig(GeneralConfig genConfig)
        {
            Preferences p = Preferences.Load(this.PrefFName);

            _GeneralConfig(p, genConfig);

            this.save(p);
        }

        /// <summary>
        /// Copies every general field, then applies the log folder default, so the default is
        /// written to the file.
        /// </summary>
        private void _GeneralConfig(Preferences p, GeneralConfig genConfig)
        {
            p.beepFailure = genConfig.BeepFailure;
            p.checkInterval = genConfig.CheckInterval;
            p.checkUpdates = genConfig.CheckUpdates;
            p.csvLogs = genConfig.CsvLogs;
            p.customHttpHeaders = genConfig.CustomHttpHeaders;
            p.exec = genConfig.Exec;
            p.failureAfter = genConfig.FailureAfter;
            p.individualLog = genConfig.IndividualLog;
            p.logFolder = genConfig.LogFolder;
            p.oneFailureEmail = genConfig.OneFailureEmail;
            p.oneFailureEmailReset = genConfig.OneFailureEmailReset;
            p.onReSuccessEmail = genConfig.OnReSuccessEmail;
            p.onReSuccessSMS = genConfig.OnReSuccessSMS;
            p.soundFail = genConfig.SoundFail;
            p.soundFailRepeat = genConfig.SoundFailRepeat;
            p.soundRecover = genConfig.SoundRecover;
            p.soundRecoverRepeat = genConfig.SoundRecoverRepeat;
            p.tcptimeout = genConfig.TcpTimeout;
            p.timeout = genConfig.Timeout;
            p.truncate = genConfig.Truncate;
            p.uiCulture = genConfig.UiCulture;
            p.unlock = genConfig.Unlock;
            p.HttpsProtSsl3 = genConfig.HttpsProtSsl3; 
            p.HttpsProtTls = genConfig.HttpsProtTls;
            p.HttpsProtTls11 = genConfig.HttpsProtTls11;
            p.HttpsProtTls12 = genConfig.HttpsProtTls12;
            p.AllowUserRegistration = genConfig.AllowUserRegistration;
            p.UnAuthWebAccess = genConfig.UnAuthWebAccess;
            // A blank log folder is replaced by Logs under the root folder. With rootDir "C:\SME"
            // the saved value becomes "C:\SME\Logs".
            if (string.IsNullOrWhiteSpace(p.logFolder)) p.logFolder = Path.Combine(rootDir, "Logs");
        }

        /// <summary>
        /// Returns every general field from the file; the log folder default is applied only to the
        /// returned object, not written back.
        /// </summary>
        public GeneralConfig GetGeneralConfig()
        {
            Preferences p = Preferences.Load(this.PrefFName);
            GeneralConfig g = new GeneralConfig();

            g.BeepFailure = p.beepFailure;
            g.CheckInterval = p.checkInterval;
            g.CheckUpdates = p.checkUpdates;
            g.CsvLogs = p.csvLogs;
            g.CustomHttpHeaders = p.customHttpHeaders;
            g.Exec = p.exec;
            g.FailureAfter = p.failureAfter;
            g.IndividualLog = p.individualLog;
            g.LogFolder = p.logFolder;
            g.OneFailureEmail = p.oneFailureEmail;
            g.OneFailureEmailReset = p.oneFailureEmailReset;
            g.OnReSuccessEmail = p.onReSuccessEmail;
            g.OnReSuccessSMS = p.onReSuccessSMS;
            g.SoundFail = p.soundFail;
            g.SoundFailRepeat = p.soundFailRepeat;
            g.SoundRecover = p.soundRecover;
            g.SoundRecoverRepeat = p.soundRecoverRepeat;
            g.TcpTimeout = p.tcptimeout;
            g.Timeout = p.timeout;
            g.Truncate = p.truncate;
            g.UiCulture = p.uiCulture;
            g.Unlock = p.unlock;
            g.HttpsProtSsl3 = p.HttpsProtSsl3;
            g.HttpsProtTls = p.HttpsProtTls;
            g.HttpsProtTls11 = p.HttpsProtTls11;
            g.HttpsProtTls12 = p.HttpsProtTls12;
            g.AllowUserRegistration = p.AllowUserRegistration;
            g.UnAuthWebAccess = p.UnAuthWebAccess;
            // Same default rule as _GeneralConfig, so a file saved with a blank folder still
            // reports "rootDir\Logs".
            if (string.IsNullOrWhiteSpace(g.LogFolder)) g.LogFolder = Path.Combine(rootDir, "Logs");
            return g;
        }

        /// <summary>
        /// All four sections are copied into one loaded object and written with a single save. If
        /// any argument is null, the copy throws before the save, and the file keeps all its
        /// earlier values.
        /// </summary>
        public void SetAllConfig(GeneralConfig gc, ProxyConfig pc, EmailConfig ec, SMSConfig sc)
        {
            Preferences p = Preferences.Load(this.PrefFName);

            _EmailConfig(p, ec);
            _ProxyConfig(p, pc);
            _SMSConfig(p, sc);
            _GeneralConfig(p, gc);

            this.save(p);
        }

        #region Test Email Setting
        /// <summary>
        /// The address list is split before the try block, so an empty list and a null ec or
        /// address throw to the caller instead of returning false with an error text.
        /// </summary>
        public bool SendTestEmail(EmailPorto emailporto, EmailConfig ec, out string error)
        {
            string body = "Test Email from SiteMonitor Enterprise \r\n\r\nregards,\r\nSiteMonitor Enterprise";
            string to = ec.EmailAddrTo;
            string from = ec.EmailAddrFrom;
            string server = ec.SmtpServer;
            string user = ec.Emailuser;
            string pass = ec.Emailpass;

            string[] toList = null;

            if (to.IndexOf(';') >= 0)
            {
                toList = to.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Empty entries are dropped, so ";;" leaves no entries and throws here, while "; "
                // leaves one blank entry and continues.
                if (toList.Length == 0) throw new ApplicationException("Empty Email To address list.");
                // Only the first entry is trimmed and used for the checks below; each list entry
                // is sent as split.
                to = toList[0].Trim();
            }
            else if (to.IndexOf(',') >= 0)
            {
                toList = to.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (toList.Length == 0) throw new ApplicationException("Empty Email To address list.");
                to = toList[0].Trim();
            }
            else
            {
                // With no separator, the single address is both the checked value and the only
                // recipient.
                toList = new string[1];
                toList[0] = to;
            }

            try
            {
                // The protocol the caller asks for must equal the one stored in ec. A mismatch is
                // caught below, so the method returns false with this message.
                if (ec.Emailporto != (int)emailporto)
                {
                    throw new NotSupportedException("Email Protocol does not match");
                }

                Trace.WriteLine("info:Email Test To:" + to + " From:" + from + " User" + user);
                Trace.WriteLine("info:Email Prot: " + emailporto.ToString());

                // Each protocol needs different fields. An EmailPorto value with no case goes to
                // default, which sends nothing and still returns true.
                switch (emailporto)
                {
                    // This case needs To, From and a server but no credentials.
                    case EmailPorto.IIS:
                        if (string.IsNullOrWhiteSpace(to)) throw new ApplicationException("Missing Email To");
                        if (string.IsNullOrWhiteSpace(from)) throw new ApplicationException("Missing Email From");
                        if (string.IsNullOrWhiteSpace(server)) throw new ApplicationException("Missing SMTP Server");

                        // Only the first address is validated; later list entries go to SendEmail
                        // unchecked.
                        if (!Utilities.IsValidEmail(to)) throw new ApplicationException("Invalid Email Address in Email To");
                        if (!Utilities.IsValidEmail(from)) throw new ApplicationException("Invalid Email Address in Email From");

                        foreach (var item in toList)
                        {
                            // The first failed send stops the loop, and the recipients before it
                            // have already been sent their mail.
                            if (!Utilities.SendEmail(body, server, item, from, "SiteMonitor Enterprise Test Email", out error))
                            {
                                throw new ApplicationException("Test Email Failed - " + error);
                            }
                        }

                        break;

                    // This case also requires a username and password, and passes the saved SSL
                    // flag to the send.
                    case EmailPorto.CDO:
                        if (string.IsNullOrWhiteSpace(to)) throw new ApplicationException("Missing Email To");
                        if (string.IsNullOrWhiteSpace(from)) throw new ApplicationException("Missing Email From");
                        if (string.IsNullOrWhiteSpace(server)) throw new ApplicationException("Missing SMTP Server");
                        if (string.IsNullOrWhiteSpace(user)) throw new ApplicationException("Missing Username");
                        if (string.IsNullOrWhiteSpace(pass)) throw new ApplicationException("Missing Password");

                        if (!Utilities.IsValidEmail(to)) throw new ApplicationException("Invalid Email Address in Email To");
                        if (!Utilities.IsValidEmail(from)) throw new ApplicationException("Invalid Email Address in Email From");

                        foreach (var item in toList)
                        {
                            if (!Utilities.SendEmail(body, server, item, from, user, pass, "SiteMonitor Enterprise Test Email", ec.Emailssl, out error))
                            {
                                throw new ApplicationException("Test Email Failed - " + error);
                            }
                        }
                        break;

                    // This case checks only To, username and password; the From address and SMTP
                    // server are not used.
                    case EmailPorto.GMAIL:

                        if (string.IsNullOrWhiteSpace(to)) throw new ApplicationException("Missing Email To");
                        if (string.IsNullOrWhiteSpace(user)) throw new ApplicationException("Missing Username");
                        if (string.IsNullOrWhiteSpace(pass)) throw new ApplicationException("Missing Password");

                        if (!Utilities.IsValidEmail(to)) throw new ApplicationException("Invalid Email Address in Email To");

                        foreach (var item in toList)
                        {
                            if (!GMailSender.SendEmail(user,
                                    pass,
                                    item,
                                    "SiteMonitor Enterprise Test Email",
                                    body,
                                    out error))
                            {
                                throw new ApplicationException("GMAIL Test Email Failed - " + error);
                            }
                        }
                        break;

                    default:
                        break;
                }
                
                Trace.WriteLine("info:EmailTest OK");
                // Clears any text the send calls left in error, and assigns the out parameter on
                // paths where no send ran, such as the default case.
                error = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including a protocol mismatch and a failed send,
                // is logged and returned as its message with false.
                Trace.WriteLine("error:EmailTest " + ex.Message);
                error = ex.Message;
            }
            return false;
        }
        #endregion


        #region Maintenance Windows

        /// <summary>
        /// Appends a new window and saves the file. It always returns true; load or save failures
        /// throw to the caller.
        /// </summary>
        public bool AddMaintenanceWindow(MaintenanceConfig mc)
        {
            Maintenance m = Maintenance.Load(this.MaintFName);

            MaintenanceWindow wfile = new MaintenanceWindow();

            // A blank ID gets a new GUID, which is written into mc as well. A non-blank ID is not
            // checked against the stored list, so adding an existing ID stores a second window
            // with it.
            if (string.IsNullOrWhiteSpace(mc.ID)) mc.ID = Guid.NewGuid().ToString();

            wfile.ID = mc.ID;
            wfile.Name = mc.Name;
            wfile.Desc = mc.Desc;
            wfile.SetBy = mc.SetBy;
            wfile.LastModify = mc.LastModify;
            wfile.WindowStart = mc.WindowStart;
            wfile.WindowEnd = mc.WindowEnd;
            wfile.AppliesToMonday = mc.AppliesToMonday;
            wfile.AppliesToTuesday = mc.AppliesToTuesday;
            wfile.AppliesToWednesday = mc.AppliesToWednesday;
            wfile.AppliesToThursday = mc.AppliesToThursday;
            wfile.AppliesToFriday = mc.AppliesToFriday;
            wfile.AppliesToSaturday = mc.AppliesToSaturday;
            wfile.AppliesToSunday = mc.AppliesToSunday;
            wfile.Group = mc.Group;
            wfile.CheckButNoNotif = mc.CheckButNoNotif;
            wfile.TimeEnd = mc.TimeEnd;
            wfile.TimeStart = mc.TimeStart;

            // The window is appended at the end of the list, and that is the order
            // GetMaintenanceConfig returns.
            m.Windows.Add(wfile);
            Maintenance.Save(this.MaintFName, m);

            return true;
        }

        /// <summary>
        /// Copies every stored window, in file order, into new MaintenanceConfig objects; with no
        /// windows stored it returns an empty array.
        /// </summary>
        public MaintenanceConfig[] GetMaintenanceConfig()
        {
            List<MaintenanceConfig> winlist = new List<MaintenanceConfig>();

            Maintenance m = Maintenance.Load(this.MaintFName);

            foreach (var item in m.Windows)
            {
                MaintenanceConfig mc = new MaintenanceConfig();

                mc.ID = item.ID;
                mc.Name = item.Name;
                mc.Desc = item.Desc;
                mc.SetBy = item.SetBy;
                mc.LastModify = item.LastModify;
                mc.WindowStart = item.WindowStart;
                mc.WindowEnd = item.WindowEnd;
                mc.AppliesToMonday = item.AppliesToMonday;
                mc.AppliesToTuesday = item.AppliesToTuesday;
                mc.AppliesToWednesday = item.AppliesToWednesday;
                mc.AppliesToThursday = item.AppliesToThursday;
                mc.AppliesToFriday = item.AppliesToFriday;
                mc.AppliesToSaturday = item.AppliesToSaturday;
                mc.AppliesToSunday = item.AppliesToSunday;
                mc.Group = item.Group;
                mc.CheckButNoNotif = item.CheckButNoNotif;
                mc.TimeEnd = item.TimeEnd;
                mc.TimeStart = item.TimeStart;

                winlist.Add(mc);
            }

            return winlist.ToArray();
        }

        /// <summary>
        /// Uses exact, case-sensitive equality and stops at the first match; it returns null when
        /// no window matches. Delete and Update ignore case, so an ID "ABC" stored as "abc" is
        /// found by them but not here.
        /// </summary>
        public MaintenanceConfig GetMaintenanceWindow(string id)
        {
            MaintenanceConfig mc = null;
            
            Maintenance m = Maintenance.Load(this.MaintFName);

            foreach (var item in m.Windows)
            {
                if (item.ID == id)
                {
                    mc = new MaintenanceConfig();

                    mc.ID = item.ID;
                    mc.Name = item.Name;
                    mc.Desc = item.Desc;
                    mc.SetBy = item.SetBy;
                    mc.LastModify = item.LastModify;
                    mc.WindowStart = item.WindowStart;
                    mc.WindowEnd = item.WindowEnd;
                    mc.AppliesToMonday = item.AppliesToMonday;
                    mc.AppliesToTuesday = item.AppliesToTuesday;
                    mc.AppliesToWednesday = item.AppliesToWednesday;
                    mc.AppliesToThursday = item.AppliesToThursday;
                    mc.AppliesToFriday = item.AppliesToFriday;
                    mc.AppliesToSaturday = item.AppliesToSaturday;
                    mc.AppliesToSunday = item.AppliesToSunday;
                    mc.Group = item.Group;
                    mc.CheckButNoNotif = item.CheckButNoNotif;
                    mc.TimeEnd = item.TimeEnd;
                    mc.TimeStart = item.TimeStart;

                    break;
                }
            }

            return mc;
        }

        /// <summary>
        /// Finds the first window whose ID matches, ignoring case.
        /// </summary>
        public bool DeleteMaintenanceConfig(string ID)
        {
            MaintenanceWindow mw = null;

            Maintenance m = Maintenance.Load(this.MaintFName);

            foreach (var item in m.Windows)
            {
                if (string.Equals(item.ID, ID, StringComparison.InvariantCultureIgnoreCase))
                {
                    mw = item;
                    break;
                }
            }

            // The match is removed after the loop ends, so the list is not changed while it is
            // being enumerated. The file is saved only when a window was found; otherwise it is
            // left untouched and false is returned.
            if (mw != null)
            {
                m.Windows.Remove(mw);
                Maintenance.Save(this.MaintFName, m);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the first window with a matching ID, ignoring case, and overwrites every field
        /// except ID. If none matches, it returns false and adds nothing.
        /// </summary>
        public bool UpdateMaintenanceConfig(MaintenanceConfig mc)
        {
            MaintenanceWindow mw = null;

            Maintenance m = Maintenance.Load(this.MaintFName);

            foreach (var item in m.Windows)
            {
                if (string.Equals(item.ID, mc.ID, StringComparison.InvariantCultureIgnoreCase))
                {
                    mw = item;
                    break;
                }
            }

            if (mw != null)
            {
                mw.Name = mc.Name;
                mw.Desc = mc.Desc;
                mw.SetBy = mc.SetBy;
                mw.LastModify = mc.LastModify;
                mw.WindowStart = mc.WindowStart;
                mw.WindowEnd = mc.WindowEnd;
                mw.AppliesToMonday = mc.AppliesToMonday;
                mw.AppliesToTuesday = mc.AppliesToTuesday;
                mw.AppliesToWednesday = mc.AppliesToWednesday;
                mw.AppliesToThursday = mc.AppliesToThursday;
                mw.AppliesToFriday = mc.AppliesToFriday;
                mw.AppliesToSaturday = mc.AppliesToSaturday;
                mw.AppliesToSunday = mc.AppliesToSunday;
                mw.Group = mc.Group;
                mw.CheckButNoNotif = mc.CheckButNoNotif;
                mw.TimeEnd = mc.TimeEnd;
                mw.TimeStart = mc.TimeStart;

                // The save happens only after all fields are copied, so a throw during the copy
                // leaves the file as it was.
                Maintenance.Save(this.MaintFName, m);
                return true;
            }
            return false;
        }


        #endregion


        #endregion
    }
}
