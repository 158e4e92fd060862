/*
 * Monitors a list of sites and hosts for the service passed in as parent, and reports their state
 * to a WCF status endpoint. The constructor sets the paths. Start prepares folders, preferences
 * and the site list file, and attaches a FileSystemWatcher. PreInit loads the site list into urlDS
 * and pushes a blank status for each site. Each Tick pass checks the due sites with SiteCheck,
 * logs the results, runs RunNotifications and saves currentstatus.xml, while fsw_Created handles
 * one-off check requests dropped as files. Per-URL history is kept in dictionaries across passes,
 * and the lock on urlCheck together with tickRunning keeps check passes from overlapping.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using SiteMonitorE.Common;
using System.Data;

namespace SiteMonitorEnterprise
{
	public class SitesWork
    {
        /// <summary>
        /// Full path of SME_sites.xml in the Data folder. It is set in Start, so PreInit and Tick
        /// read the site list from it only after Start has run.
        /// </summary>
        private string _URLFile;
        /// <summary>
        /// Set from the unlock preference in Start and again on every Tick pass. While false, Tick
        /// ends early once the trial period tests pass, and RunNotifications calls
        /// Trial.TrialExpired on each failure notification.
        /// </summary>
        private bool fullVersion;
        
		/// <summary>
		/// Counts Tick calls. Tick uses it to run log truncation and the web ping on every
		/// hundredth call, and to throttle the expiry event log entry.
		/// </summary>
		private ulong _counterlocal = 0;

		/// <summary>
		/// Only stores the collaborators and derives the Data and Logs folders from the assembly's
		/// own folder. Nothing is created on disk until Start runs.
		/// </summary>
		public SitesWork(EventLog eventlog, PortConf portsConfig, SiteMonitorEnterpriseService service)
		{
			eventLog = eventlog;
			portsConfiguration = portsConfig;
			parent = service;
			string appfolder = Path.GetDirectoryName(
				typeof(SitesWork).Assembly.Location
				);
			dataPath = Path.Combine(appfolder, "Data");
			logPath = Path.Combine(appfolder, "Logs");
			// The template is built here so that emt is usable before the first Tick. Each Tick
			// pass builds it again, so template changes in the Data folder take effect on the next
			// pass.
			emt = new EmailNotificationTemplate(dataPath);
		}

		/// <summary>
		/// Must run before PreInit and Tick, because it sets _URLFile and may create the site list
		/// file they read. It also creates the Data and log folders, writes defaults into
		/// smeconfig.xml, and starts the watcher last so that requests only arrive once setup is
		/// done.
		/// </summary>
		public void Start()
		{
			if (!Directory.Exists(dataPath))
			{
				Directory.CreateDirectory(dataPath);
			}
			string prefFile = Path.Combine(dataPath, "smeconfig.xml");
			Preferences p = Preferences.LoadWithRetry(prefFile);

			// An empty logFolder gets the default Logs path, which is saved back. A non-empty
			// value replaces logPath for the rest of Start and for Stop.
			if (string.IsNullOrEmpty(p.logFolder))
			// In case Preferences not initialised correctly
			{
				Trace.WriteLine("INFO: Initialize Preferences");
				p.logFolder = logPath;
				Preferences.Save(prefFile, p);
			}
			else
				logPath = p.logFolder;
            
			if (!Directory.Exists(logPath))
			{
				Directory.CreateDirectory(logPath);
			}
			_URLFile = Path.Combine(dataPath, "SME_sites.xml");
			// A missing site list is seeded with Utilities.constDS so that later ReadXml calls
			// have a file to load.
			if (!File.Exists(_URLFile))
			{
				Trace.WriteLine("INFO: Initialize URL DataSource...");
				System.IO.StreamWriter writer = new System.IO.StreamWriter(_URLFile);
				writer.Write(Utilities.constDS);
				writer.Close();
				Trace.WriteLine("INFO: Initialize URL DataSource...OK");
			}

			ActivityLog al = new ActivityLog(logPath);
			// The "F" format gives two decimals, so the entry ends in "v4.00" under a culture
			// whose decimal separator is a dot.
			al.WriteEntry("SiteMonitor Enterprise Service Started v" + 4.0.ToString("F"), ActivityLogType.INFO);

			// Any exception from KeyDE.DecodeKey or KeyDE.CheckKey is caught and leaves
			// fullVersion false.
			try
			{
				if (!string.IsNullOrEmpty(p.unlock))
				{
					string hwid = KeyDE.DecodeKey(p.unlock);
					fullVersion = KeyDE.CheckKey(hwid);
				}
			}
			catch
			{
				fullVersion = false;
				Trace.WriteLine("ERROR:Key Failure .... Trial");
			}

			if (!fullVersion)
			{
				Trial.SetTrial();

				// TrialActive becomes true when smeconfig.xml was created more than 30 days ago or
				// when Trial.TrialExpired reports true. While it stays false, the number of days
				// left is logged as an alert.
				bool TrialActive = false;
				FileInfo fi = new FileInfo(prefFile);
				if (DateTime.Now > fi.CreationTime.AddDays(30))
				{
					TrialActive = true;
				}

				if (Trial.TrialExpired())
				{
					TrialActive = true;
				}

				if (!TrialActive)
				{
					int daysleft = Trial.DaysLeft();
					string daysString = daysleft.ToString();
					daysString += " days left";
					al.WriteEntry("Trial Version - " + daysString, ActivityLogType.ALERT);
				}
			}

			// The filter passes every .txt file in the Data folder; fsw_Created then keeps only
			// names containing "check.txt".
			fsw = new FileSystemWatcher(dataPath, "*.txt");
			fsw.EnableRaisingEvents = true;
			fsw.Created += new System.IO.FileSystemEventHandler(fsw_Created);
			al.Close();
		}

		/// <summary>
		/// Handles a request file whose text is either a URL from the site list or the word ALL.
		/// ALL runs a full Tick pass with a non-null argument, so interval waits are ignored. A URL
		/// runs one check of the first matching row and writes its result beside the request. The
		/// request file is deleted at the end, and any exception is only traced.
		/// </summary>
		private void fsw_Created(object sender, System.IO.FileSystemEventArgs e)
		{
			try
			{
				Trace.WriteLine("INFO: File Watcher....");
				// The comparison ignores case, so "SiteCHECK.TXT" passes while "other.txt" returns
				// at once.
				if (e.Name.IndexOf("check.txt", StringComparison.InvariantCultureIgnoreCase) < 0)
				{
					return;
				}
                
				// The half-second pause gives the writer of the file time to finish before it is
				// opened.
				System.Threading.Thread.Sleep(500);

				string url = string.Empty;
				// Loop up to 3 times for filesystem issues
				for (int attempt = 0; attempt < 3; attempt++)
					try
					{
						using (System.IO.StreamReader reader = new System.IO.StreamReader(e.FullPath))
						{
							url = reader.ReadToEnd().Trim();
							reader.Close();
						}
						break;
					}
					catch (System.Exception ex)
					{
						Trace.WriteLine("ERROR:FSW: " + ex.Message);
						System.Threading.Thread.Sleep(500); // Sleep before looping again
					}

				try
				{
					// Removes result files left by an earlier request with the same name, so a
					// stale result cannot be mistaken for the new one.
					System.IO.File.Delete(e.FullPath + ".res");
					System.IO.File.Delete(e.FullPath + ".rest");
				}
				catch { }
                
				if (url == "ALL")
				{
					Tick(url);
				}
				else
				{
					int statusCode = 0;
					string strbody = string.Empty;
					TimeSpan responsetime = new TimeSpan();
					ReturnParameters rp;

					// Rows whose url is "dummy" are skipped. A missing urlDS raises an exception,
					// which the outer catch traces.
					foreach (DataRow dr in urlDS.Tables[0].Rows)
					{
						string durl = (string)dr["url"];
						if (durl == "dummy")
							continue;
						// The match ignores case, and only the first matching row is checked
						// because of the break below.
						if (string.Equals(durl, url, StringComparison.InvariantCultureIgnoreCase))
						{
							// Preferences are loaded again here, so the proxy and custom header
							// settings in use are the current ones rather than those seen at
							// Start.
							Preferences pref = Preferences.Load(Path.Combine(dataPath, "smeconfig.xml"));
							ProxySettings ps = null;
							if (pref.useProxy)
								ps = Preferences.GetProxySettings(pref);
                        
							string scmatch = Utilities._readStringDR(dr, "scmatch");
                        
							bool ecred = Utilities._readBooleanDR(dr, "ecred");
							string euser = Utilities._readStringDR(dr, "euser");
							string epass = Utilities._readStringDR(dr, "epass");
                        
							string verb = Utilities._readStringDR(dr, "verb");
							string contenttype = Utilities._readStringDR(dr, "contenttype");
							string headers = Utilities._readStringDR(dr, "headers");
							string senddata = Utilities._readStringDR(dr, "senddata");
							// The Neg variant of the reader is used for allowredirect; the same
							// call appears in Tick, so both paths treat the column the same way.
							bool allowredirect = Utilities._readBooleanDRNeg(dr, "allowredirect");

							WebCheckResult wcr = SiteCheck.CheckWebsiteHost(
								durl, (dr["txt"] as string), ps, 
								ecred, euser, epass, pref.customHttpHeaders,
								scmatch,
								verb, contenttype, headers, senddata, allowredirect,
								out rp
								);
						
							responsetime = rp.TimeTaken;
							strbody = rp.Content;
							statusCode = rp.StatusCode;

							string ofile = e.FullPath + ".rest";
							using (StreamWriter sw = new StreamWriter(ofile))
								sw.WriteLine("Result for {3} \"{1}\" [{0}] in {2}ms", wcr.ToString(), durl, responsetime.TotalMilliseconds, dr["name"]);

							// Sending the result to the status service is optional. A failure here
							// is traced, and the result file is still renamed below.
							try
							{
								WSHttpBinding binding = _CreateBinding();
								System.ServiceModel.EndpointAddress address =
									new System.ServiceModel.EndpointAddress(
										"http://" + portsConfiguration.GetHost() + ":" + portsConfiguration.RemotingPort + "/Status"
										);

								SiteMonitor.SiteMonitorCStatus.CStatusClient client =
									new SiteMonitor.SiteMonitorCStatus.CStatusClient(binding, address);
                            
								List<CurrentStatus> statuses = CurrentStatus.Load(Path.Combine(dataPath, "currentstatus.xml"));
								// The list is loaded only so that an existing entry for this URL
								// can be reused. It is not saved back to disk here.
								CurrentStatus csRem = getCreateCurrentStatus(statuses, durl, dr);

								csRem.wcr = wcr;
								csRem.Response = responsetime;
								csRem.LastCheck = System.DateTime.Now;
								csRem.StatusCode = statusCode;

								client.AddStatus(csRem);
								client.SetContent(durl, strbody);
								client.Close();
							}
							catch (System.Exception ex)
							{
								Trace.WriteLine("ERROR: File Watcher...." + ex.Message);
							}
							// The .res name appears only after the writer above has closed the
							// .rest file, so whoever polls for .res sees a complete line.
							System.IO.File.Move(ofile, e.FullPath + ".res");
							break;
						}
						else
							continue;
					}
				}

				System.IO.File.Delete(e.FullPath);
				Trace.WriteLine("INFO: File Watcher....OK");
			}
			catch (IOException ex)
			{
				Trace.WriteLine("ERROR:fsw_Created " + ex.Message);
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine("ERROR:fsw_Created " + ex.Message);
			}
		}

		/// <summary>
		/// Builds the unsecured WSHttpBinding used by every CStatusClient in this class. Message
		/// and reader quotas are raised to int.MaxValue so that large page bodies sent through
		/// SetContent are accepted. Send and receive time out after 10 minutes, and opening times
		/// out after 3.
		/// </summary>
		internal static WSHttpBinding _CreateBinding()
		{
			WSHttpBinding binding = new WSHttpBinding(SecurityMode.None);

			binding.MaxReceivedMessageSize = int.MaxValue;
			binding.MaxBufferPoolSize = int.MaxValue;
			binding.SendTimeout = new TimeSpan(0, 10, 0);
			binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
			binding.OpenTimeout = new TimeSpan(0, 3, 0);
			binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
			binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

			return binding;
		}

		/// <summary>
		/// Loads the site list only when urlDS is still null. It then sends one CurrentStatus per
		/// site with result NONE and status code 0, so the status service lists every site before
		/// its first check.
		/// </summary>
		public void PreInit()
		{
			try
			{
				if (urlDS == null && File.Exists(_URLFile))
				{
					urlDS = new urllist();
					urlDS.ReadXml(_URLFile);
				}
			}
			catch (IOException ex)
			{
				Trace.WriteLine("ERROR:PreInit: " + ex.Message);
				// Probably being accessed
				return;
			}
            
			try
			{
				WSHttpBinding binding = _CreateBinding();
				System.ServiceModel.EndpointAddress address =
					new System.ServiceModel.EndpointAddress(
						"http://" + portsConfiguration.GetHost() + ":" + portsConfiguration.RemotingPort + "/Status"
						);

				SiteMonitor.SiteMonitorCStatus.CStatusClient client =
					new SiteMonitor.SiteMonitorCStatus.CStatusClient(binding, address);
                
				// If the site list file did not exist, urlDS is still null here, and the resulting
				// exception is only traced by the catch below.
				foreach (DataRow dr in urlDS.Tables[0].Rows)
				{
					string url = (string)dr["url"];
					if (url == "dummy")
						continue;

					CurrentStatus cs = new CurrentStatus();

					cs.URL = url;
					cs.Check = Convert.ToBoolean(dr["enabled"]);
					cs.FriendlyName = dr["name"].ToString();
					cs.Match = dr["txt"].ToString();
					cs.StatusCodeMatch = Utilities._readStringDR(dr, "scmatch");
					cs.wcr = WebCheckResult.NONE;
					cs.Enabled = Convert.ToBoolean(dr["enabled"]);
					cs.Group = dr["group"].ToString();
					cs.StatusCode = 0;
					client.AddStatus(cs);
				}
				client.Close();
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine("error:PreInit: " + ex.Message);
				// Ignore any failures
			}
		}

		/// <summary>
		/// Finds the entry whose URL matches without regard to case, or appends a new one to the
		/// list the caller passed in. Tick later saves that same list, so new sites are persisted.
		/// Every call copies the row's settings onto the entry again and resets wcr to NONE, and
		/// callers then overwrite wcr with the new result.
		/// </summary>
		private CurrentStatus getCreateCurrentStatus(List<CurrentStatus> cstatus, string url, System.Data.DataRow dr)
		{
			CurrentStatus res = null;

			foreach (CurrentStatus c in cstatus)
			{
				if (string.Equals(c.URL, url, StringComparison.InvariantCultureIgnoreCase))
				{
					res = c;
					break;
				}
			}
            
			if (res == null)
			{
				res = new CurrentStatus();
				cstatus.Add(res);
				res.URL = url;
			}

			res.Check = Convert.ToBoolean(dr["enabled"]);
			res.FriendlyName = dr["name"].ToString();
			res.Match = dr["txt"].ToString();
			res.StatusCodeMatch = Utilities._readStringDR(dr, "scmatch");
			res.wcr = WebCheckResult.NONE;
			res.Enabled = Convert.ToBoolean(dr["enabled"]);
			res.Group = dr["group"].ToString();
            
			return res;
		}

		/// <summary>
		/// forNotifications false asks whether checking is suppressed. True asks whether
		/// notifications are. The first matching window decides. With no maintenance data or no
		/// windows, the answer is always false.
		/// </summary>
		private bool UnderMaintenance(Maintenance maintenance, System.Data.DataRow dr, ActivityLog activityLog, bool forNotifications)
		{
			if (maintenance != null && maintenance.Windows.Count > 0)
			{
				bool underMaintenance = false;

				string g = Utilities._readStringDR(dr, "group");
				foreach (MaintenanceWindow mw in maintenance.Windows)
				{
					if (forNotifications == false)
					{
						// Normal Check
						if (mw.DoesApply(g))
						{
							activityLog.WriteEntry("Skipping Maintenance [" + mw.Name + "] " + mw.Group, ActivityLogType.ALERT);
							underMaintenance = true;
							break;
						}
					}
					else
					{
						// Notification Check
						if (mw.DoesApplyNotify(g))
						{
							activityLog.WriteEntry("Skipping Maintenance Notif [" + mw.Name + "] " + mw.Group, ActivityLogType.ALERT);
							underMaintenance = true;
							break;
						}
					}
				}

				return underMaintenance;
			}
			else
				return false;
		}

		/// <summary>
		/// Runs one check pass over all due sites. o is null for an ordinary pass; any other value,
		/// such as "ALL" from fsw_Created, makes every enabled site due regardless of its interval.
		/// A pass that finds the service stopped, a failed site list load or tickRunning already
		/// set returns before any checking.
		/// </summary>
		public void Tick(object o)
		{
			if (parent.Stopped == true)
				return;

			string prefFile = Path.Combine(dataPath, "smeconfig.xml");
			Preferences p = Preferences.Load(prefFile);
			// Static settings on SiteCheck, SiteLog and CUrlDS are refreshed from the preferences
			// on every pass, so edits to smeconfig.xml apply without a restart.
			CUrlDS.uiCulture = p.uiCulture;

			SiteLog.FolderPath = p.logFolder;
			logPath = p.logFolder;
			SiteCheck.HttpTimeout = p.timeout;
			SiteCheck.TcpTimeout = p.tcptimeout;
			ActivityLog al = new ActivityLog(logPath);
			SiteCheck.uiCulture = p.uiCulture;

			// The post-increment makes the first call and every hundredth call after it run this
			// block, at counter values 0, 100 and 200. That is, calls 1, 101, 201 and so on.
			if (_counterlocal++ % 100 == 0)
			{
				TruncateLogs(p);

				try
				{
					// Requests ping.aspx on the local web port. Any failure, including a stopped
					// web server, is only traced.
					WebClient wc = new WebClient();
					wc.DownloadString("http://localhost:" + portsConfiguration.WebPort + "/SiteMonitor/ping.aspx");
				}
				catch (System.Exception ex)
				{
					Trace.WriteLine("error:PingCheck: " + ex.Message);
					// Ignore failures
				}
			}

			try
			{
				// The site list is read again when urlDS is null or when lastCalled plus two
				// minutes is later than now. lastCalled starts in 1990, so the very first pass
				// reloads only because urlDS is null.
				if (urlDS == null || lastCalled.AddMinutes(2) > System.DateTime.Now)
				{
					Trace.WriteLine("INFO: Reload DS");
					if (File.Exists(_URLFile))
					{
						urlDS = new urllist();
						urlDS.ReadXml(_URLFile);
					}
				}
			}
			catch (IOException ex)
			{
				Trace.WriteLine("ERROR:Failed to Load DS: " + ex.Message);
				// Probable read failure
				al.Close();
				return;
			}

			// This check happens outside the lock, so a pass that finds another pass running
			// returns at once instead of waiting behind it.
			if (tickRunning == true)
			{
				al.Close();
				return;
			}

			// The lock on urlCheck serializes passes with each other. tickRunning is set inside it
			// and cleared in the finally block, including on the early trial return.
			lock (urlCheck)
			{
				Trace.WriteLine("INFO: Checking...");
				tickRunning = true;
				lastCalled = System.DateTime.Now;

				// dtUpdate starts in 1970, so the first pass always checks for updates; after
				// that, at most once a day. dtUpdate advances only after a check that raises no
				// exception, so a failed check is retried on the next pass.
				if (dtUpdate.Year < 1990 || dtUpdate.AddDays(1) < DateTime.Now)
				{
					try
					{
						double remoteVersion;
						bool ?newupdate = CheckUpdates.CheckUpdate(4.0, CheckUpdates.url_checkversionS, fullVersion, out remoteVersion);
						if (newupdate.HasValue && newupdate.Value)
						{
							al.WriteEntry("New Version Available!", ActivityLogType.ALERT);
						}
						dtUpdate = DateTime.Now;
					}
					catch (Exception ex)
					{
						al.WriteEntry("Failed to check if program update exists " + ex.Message, ActivityLogType.ALERT);
					}
				}

				SiteMonitor.SiteMonitorCStatus.CStatusClient client = null;
				try
				{
					// The TLS settings are applied before any site is contacted in this pass.
					this.SetHttpsProtocol(p);

					try
					{
						if (!string.IsNullOrEmpty(p.unlock))
						{
							string hwid = KeyDE.DecodeKey(p.unlock);
							fullVersion = KeyDE.CheckKey(hwid);
						}
					}
					catch
					{
						fullVersion = false;
					}

					if (fullVersion == false)
					{
						bool TrialActive = false;
						FileInfo fi = new FileInfo(prefFile);
						if (DateTime.Now > fi.CreationTime.AddDays(30))
						{
							TrialActive = true;
						}

						if (Trial.TrialExpired())
						{
							TrialActive = true;
						}

						if (TrialActive == true)
						{
							// The counter has already been incremented at this point, so the event
							// log entry is written on calls 100, 200 and so on, while the activity
							// log entry below is written on every pass.
							if (_counterlocal % 100 == 0)
								eventLog.WriteEntry("Trial Version Expired Functionality Not Available", EventLogEntryType.Error);

							al.WriteEntry("Trial Version Expired!", ActivityLogType.ALERT);

							tickRunning = false;
							return;
						}
					}

					StringBuilder sbFailureLog = new StringBuilder();

					SiteLog sl = null;
					// With a shared log, a single SiteLog stays open for the whole pass and is
					// closed after the loop. With individual logs, one is opened and closed per
					// site below.
					if (p.individualLog == false)
						sl = new SiteLog("SiteMonitorE", true, p.csvLogs);

					emt = new EmailNotificationTemplate(dataPath);
					// Maintenance windows and the email template are reloaded on each pass, so
					// changes made between passes take effect.
					Maintenance maintenance = Maintenance.Load(Path.Combine(dataPath, "maintenance.xml"));


					string filename = Path.Combine(dataPath, "currentstatus.xml");
					List<CurrentStatus> cstatus = CurrentStatus.Load(filename);
					// connected records whether a client has been set up in this pass and the
					// "Checking Sites/Hosts..." entry written. It is cleared again when the client
					// faults, which causes a reconnect on the next row.
					bool connected = false;
					bool Checked = false;

					// Checking for Failures & SendEmail
					foreach (DataRow dr in urlDS.Tables[0].Rows)
					{
						try
						{

							int interval = Convert.ToInt32(dr["interval"]);

							string url = (string)dr["url"];
							if (url == "dummy")
								continue;

							// The interval wait applies only to ordinary passes. Example: with
							// interval 5 and a last check at 10:00, a pass at 10:03 skips the row
							// and a pass at 10:06 checks it. An interval of 0 or less means the
							// row is checked on every pass.
							if (interval > 0 && (o == null))
							{
								if (urlCheck.ContainsKey(url))
								{
									if (urlCheck[url].AddMinutes(interval) > System.DateTime.Now)
									{
										continue; // skip this one
									}
								}
							}

							if ((client != null) && (client.State == System.ServiceModel.CommunicationState.Faulted))
							{
								connected = false;
							}

							try
							{
								if (connected == false)
								{
									WSHttpBinding binding = _CreateBinding();
									System.ServiceModel.EndpointAddress address =
										new System.ServiceModel.EndpointAddress("http://" + portsConfiguration.GetHost() + ":" + portsConfiguration.RemotingPort + "/Status");

									client = new SiteMonitor.SiteMonitorCStatus.CStatusClient(binding, address);

									// A client that is not in the Created, Opening or Opened state
									// is dropped. The pass continues without status updates, and
									// results still go to the logs and currentstatus.xml.
									if (client.State != System.ServiceModel.CommunicationState.Created
										&& client.State != System.ServiceModel.CommunicationState.Opened
										&& client.State != System.ServiceModel.CommunicationState.Opening)
										client = null;
								}
							}
							catch (ThreadAbortException)
							{
								return;
							}
							catch (System.Exception ex)
							{
								Trace.WriteLine("ERROR:StartWCF: " + ex.Message);

								if (parent.Stopped == true)
								{
									// Service is stopping
									return;
								}

								al.WriteEntry("Remote: " + ex.Message, ActivityLogType.FATAL);
								client = null;
							}

							// The entry is fetched before the enabled test, so disabled sites are
							// still added to, and refreshed in, the saved status list.
							CurrentStatus cs = getCreateCurrentStatus(cstatus, url, dr);
							if (cs.Enabled == false)
							{
								// Skip this URL
								// as its disabled
								continue;
							}

							if (connected == false)
							{
								al.WriteEntry("Checking Sites/Hosts...", ActivityLogType.INFO);
								connected = true;
							}




							// Check if under any maintenance
							if (UnderMaintenance(maintenance, dr, al, false))
							{
								continue;
							}

							int statuscode = -1;
							string strbody = null;
							TimeSpan responsetime;
							WebCheckResult wcr = WebCheckResult.NONE;
							ReturnParameters rp = null;

							// CHECKING STEP

							try
							{
								bool ecred = Utilities._readBooleanDR(dr, "ecred");

								string euser = string.Empty;
								string epass = string.Empty;
								if (dr["euser"] != DBNull.Value)
									euser = dr["euser"] as string;
								if (dr["epass"] != DBNull.Value)
									epass = dr["epass"] as string;

								ProxySettings ps = Preferences.GetProxySettings(p);
								string scmatch = Utilities._readStringDR(dr, "scmatch");
								string verb = Utilities._readStringDR(dr, "verb");
								string contenttype = Utilities._readStringDR(dr, "contenttype");
								string headers = Utilities._readStringDR(dr, "headers");
								string senddata = Utilities._readStringDR(dr, "senddata");
								bool allowredirect = Utilities._readBooleanDRNeg(dr, "allowredirect");

								wcr = SiteCheck.CheckWebsiteHost(url, (dr["txt"] as string), ps, 
									ecred, euser, epass, p.customHttpHeaders, scmatch,
									verb, contenttype, headers, senddata, allowredirect,
									out rp);

								// Any result other than OK or NONE is rechecked once, and the
								// second result replaces the first. For example, a Timeout
								// followed by OK is recorded as OK.
								switch (wcr)
								{
									case WebCheckResult.OK:
										break;
									case WebCheckResult.NONE:
										break;
									default:
										al.WriteEntry("Checking Again [" + dr["name"] + "]", ActivityLogType.ALERT);
										wcr = SiteCheck.CheckWebsiteHost(url, (dr["txt"] as string), ps, ecred, euser, epass, p.customHttpHeaders, 
											scmatch, verb, contenttype, headers, senddata, allowredirect, out rp);
										break;
								}

								responsetime = rp.TimeTaken;
								strbody = rp.Content; 
								statuscode = rp.StatusCode;
							}
							catch (ThreadAbortException)
							{
								return;
							}
							catch (System.Exception ex)
							{
								Trace.WriteLine("error:CheckFailed: " + ex.Message);
								wcr = WebCheckResult.FAILED;
								responsetime = new TimeSpan();
								rp = new ReturnParameters();
								strbody = rp.Content;

								al.WriteEntry("Check Error: " + ex.Message, ActivityLogType.FATAL);
							}

							cs.wcr = wcr;
							cs.Response = responsetime;
							cs.LastCheck = System.DateTime.Now;
							cs.StatusCode = statuscode;

							bool sendSuccess = false;
							bool reFailure = false;

							// sendSuccess marks a recovery, meaning the previous result was not OK
							// and this one is. reFailure marks a repeat failure, meaning neither
							// result was OK. A URL seen for the first time sets neither, even when
							// it fails.
							if (urlCheck.ContainsKey(url))
							{
								urlCheck[url] = System.DateTime.Now;
								if (urlCheckLastStatus[url] != WebCheckResult.OK && wcr == WebCheckResult.OK)
								{
									sendSuccess = true;
								}
								if (urlCheckLastStatus[url] != WebCheckResult.OK && wcr != WebCheckResult.OK)
								{
									reFailure = true;
								}
								urlCheckLastStatus[url] = wcr;
							}
							else
							{
								urlCheck.Add(url, System.DateTime.Now);
								urlCheckLastStatus.Add(url, wcr);
							}

							// Failures are written to the activity log with the IP, and also
							// collected without the IP for notifymsg.log. OK and NONE both fall
							// through to the OK entry.
							if (wcr == WebCheckResult.FAILED)
							{
								string th = "Check [" + dr["name"] + "] " + rp.IP + " FAILED " + statuscode;
								al.WriteEntry(th, ActivityLogType.FATAL);
								th = "Check [" + dr["name"] + "] FAILED " + statuscode;
								sbFailureLog.AppendLine(th);
							}
							else if (wcr == WebCheckResult.NOMATCH)
							{
								string th = "Check [" + dr["name"] + "] " + rp.IP + " NoMatch " + statuscode;
								al.WriteEntry(th, ActivityLogType.ALERT);
								th = "Check [" + dr["name"] + "] NoMatch " + statuscode;
								sbFailureLog.AppendLine(th);
							}
							else if (wcr == WebCheckResult.Timeout)
							{
								string th = "Check [" + dr["name"] + "] " + rp.IP + "Timeout";
								al.WriteEntry(th, ActivityLogType.FATAL);
								th = "Check [" + dr["name"] + "] Timeout";
								sbFailureLog.AppendLine(th);
							}
							else
							{
								al.WriteEntry("Check [" + dr["name"] + "] " + rp.IP + " OK " + statuscode, ActivityLogType.INFO);
							}


							// Notifications have their own maintenance test, so a window can mute
							// alerts while checks continue.
							if (!UnderMaintenance(maintenance, dr, al, true))
							{
								RunNotifications(wcr, p, dr, al, sendSuccess, reFailure);
							}
							Checked = true;

							if (p.individualLog == true)
							{
								sl = new SiteLog(dr["name"] as string, p.csvLogs);
								sl.Write(wcr, responsetime.TotalMilliseconds, statuscode);
								sl.Close();
								sl.Dispose();
							}
							else
							{
								sl.Write(dr["name"] as string, wcr, responsetime.TotalMilliseconds, statuscode);
							}

							if (client != null)
							{
								client.AddStatus(cs);
								// Bodies under 300000 characters are sent whole. Longer ones are
								// cut to their first 10000 characters; a body of 500000
								// characters, for example, sends only 10000.
								if (strbody.Length < 300000)
									client.SetContent(url, strbody);
								else
									client.SetContent(url, strbody.Substring(0, 10000));
							}
						}
						catch (ThreadAbortException)
						{
							return;
						}
						catch (System.Exception ex)
						{
							al.WriteEntry("Check Notificaiton Error: " + ex.Message, ActivityLogType.FATAL);
						}
					}

					if (client != null)
						client.Close();

					if (Checked == true)
						al.WriteEntry("Check Completed.", ActivityLogType.INFO);

					if (p.individualLog == false)
					{
						sl.Close();
						sl.Dispose();
					}


					// notifymsg.log is replaced on each pass that has at least one failure, with a
					// timestamp line followed by one line per failing site. A pass with no
					// failures leaves the previous file in place.
					if (sbFailureLog.Length > 0)
					{
						string fNameAlert = Path.Combine(logPath, "notifymsg.log");
						if (File.Exists(fNameAlert)) File.Delete(fNameAlert);
						using (StreamWriter sw = new StreamWriter(fNameAlert))
						{
							sw.Write(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "\r\n");
							sw.Write(sbFailureLog.ToString());
						}
					}

					// The status list is saved only if the old file could be deleted, so a file
					// that stays locked keeps its previous contents until a later pass.
					SafeDeleteFile(filename);
					if (!File.Exists(filename))
						CurrentStatus.Save(filename, cstatus);
				}
				catch (System.ServiceModel.CommunicationException ex)
				{
					if (client != null)
						client.Abort();

					al.WriteEntry("Communication Failed: " + ex.Message, ActivityLogType.FATAL);
					try
					{
						eventLog.WriteEntry("SiteMonitor Enterprise Communication Failed: " + ex.Message);
					}
					catch
					{
						eventLog.Clear();
					}
				}
				catch (System.TimeoutException ex)
				{
					if (client != null)
						client.Abort();

					al.WriteEntry("Timeout: " + ex.Message, ActivityLogType.FATAL);

					try
					{
						eventLog.WriteEntry("SiteMonitor Enterprise Timeout: " + ex.Message);
					}
					catch
					{
						eventLog.Clear();
					}
				}
				catch (ThreadAbortException)
				{
					return;
				}
				catch (System.Exception ex)
				{
					if (parent.Stopped == true)
					{
						// Service is stopping
						return;
					}

					if (client != null)
						client.Abort();

					try
					{
						eventLog.WriteEntry("SiteMonitor Enterprise failed: " + ex.Message);
					}
					catch
					{
						eventLog.Clear();
					}

					al.WriteEntry(ex.Message, ActivityLogType.FATAL);
				}
				finally
				{
					lastCalled = System.DateTime.Now;
					al.Close();
					al.Dispose();
					tickRunning = false;
				}

				Trace.WriteLine("INFO: Checking...OK");
			}
		}

		/// <summary>
		/// Tries to delete the file while it exists, waiting 5 seconds after each failure. The
		/// counter stops the loop after 11 rounds, so a file that stays locked costs about 55
		/// seconds and is then left in place.
		/// </summary>
		private static void SafeDeleteFile(string fname)
		{
			int counter = 0;
			while (File.Exists(fname))
			{
				try
				{
					File.Delete(fname);
				}
				catch
				{
					System.Threading.Thread.Sleep(5000);
					Trace.WriteLine("SafeDeleteFile...Failed " + counter);
				}
				if (++counter > 10)
					break;
			}
		}

		/// <summary>
		/// Applies alert policy to one site result, using the per-URL counters urlFailures and
		/// sentEmailFailures. On a failure the counter grows, and once it reaches failureAfter the
		/// external program, sound, SMS and email steps run. For example, with failureAfter 3,
		/// alerts start on the third consecutive failure. A non-OK result whose rows exist on both
		/// counters always leads here, and every exception is logged, not rethrown.
		/// </summary>
		private void RunNotifications(WebCheckResult wcr, Preferences preferences, System.Data.DataRow dr, ActivityLog al, bool sendSuccess, bool reFailure)
		{
			string url = (string)dr["url"];
			try
			{
				if (wcr != WebCheckResult.OK)
				{
					// The beep happens on every failure, before the failureAfter threshold is
					// reached.
					if (preferences.beepFailure)
					{
						Trace.WriteLine("Beep");
						Console.Beep();
					}

					if (!this.urlFailures.ContainsKey(url)) { this.urlFailures.Add(url, 0); };
					if (!this.sentEmailFailures.ContainsKey(url)) { this.sentEmailFailures.Add(url, false); };

					this.urlFailures[url]++;

					if (this.urlFailures[url] >= preferences.failureAfter)
					{
						try
						{
							if ((string.IsNullOrWhiteSpace(preferences.exec) == false))
							{
								al.WriteEntry("Exec Application...", ActivityLogType.INFO);
								Trace.WriteLine("Exec Application " + preferences.exec);
								// The site name is passed in quotes as the only argument, so names
								// containing spaces arrive as a single argument.
								string arg = "\"" + dr["name"].ToString() + "\"";
								ProcessStartInfo psi =
										new ProcessStartInfo(preferences.exec, arg);
								psi.CreateNoWindow = false;
								psi.UseShellExecute = true;
								using (Process p = Process.Start(psi))
								{
									Trace.WriteLine("Running " + (!p.HasExited));
								}
							}
						}
						catch (System.Exception ex)
						{
							al.WriteEntry("Failed to Execute Application " + ex.Message, ActivityLogType.FATAL);
							Trace.WriteLine(ex.StackTrace);
						}
						NotificationsSound(preferences.soundFail, al, preferences.soundFailRepeat);

						if (!fullVersion)
						{
							Trial.TrialExpired();
						}

						try
						{
							NotificationsSMS(preferences, dr, al, wcr, "is down");
						}
						catch (System.Exception ex)
						{
							al.WriteEntry("SMS Failed " + ex.Message, ActivityLogType.FATAL);
							Trace.WriteLine(ex.StackTrace);
						}

						// With oneFailureEmail set, a repeated failure clears the sent flag
						// whenever the failure count is a multiple of oneFailureEmailReset. For
						// example, with a reset of 10, a new email goes out at failures 10, 20 and
						// 30. A reset value of 0 throws DivideByZeroException, which the outer
						// catch logs as a notification error.
						if (reFailure == true && preferences.oneFailureEmail == true)
						{
							if (this.sentEmailFailures[url] == true)
							{
								if ((this.urlFailures[url] % preferences.oneFailureEmailReset) == 0)
								{
									al.WriteEntry("Email Reset", ActivityLogType.INFO);
									this.sentEmailFailures[url] = false;
								}
							}
						}

						// After a successful down email, repeat failures return here without
						// emailing until the flag is cleared above. Because of the return, nothing
						// after this point runs for those failures.
						if (reFailure == true && preferences.oneFailureEmail == true)
						{
							if (this.sentEmailFailures[url] == true)
							{
								al.WriteEntry("Email Skipped", ActivityLogType.INFO);
								return;
							}
						}

						try
						{
							bool success = NotificationEMAIL(url, preferences, dr, al, wcr, "is down");
							// The flag records whether this email went out. NotificationEMAIL
							// returns false when nothing was sent, and a throw skips this
							// assignment, so a failed send leaves the earlier value in place.
							this.sentEmailFailures[url] = success;
						}
						catch (System.Exception ex)
						{
							al.WriteEntry("Email Failed " + ex.Message, ActivityLogType.FATAL);
							Trace.WriteLine(ex.StackTrace);
						}
					}
				}
				else
				{
					if (!this.urlFailures.ContainsKey(url)) 
						this.urlFailures.Add(url, 0);
					else
					{
						this.urlFailures[url] = 0;
					}
                    
					bool sent = false;
                    
					if (this.sentEmailFailures.ContainsKey(url))
					{
						sent = this.sentEmailFailures[url];
						this.sentEmailFailures.Remove(url);
					}

					// Recovery notices go out only when this result is a recovery and a down email
					// had actually been sent for the outage. Recovering from failures below
					// failureAfter therefore stays silent.
					if ((sendSuccess == true) && (sent == true))
					{
						try
						{
							if (preferences.onReSuccessSMS)
							{
								NotificationsSMS(preferences, dr, al, wcr, "is up");
							}

							if (preferences.onReSuccessEmail)
							{
								NotificationEMAIL(url, preferences, dr, al, wcr, "is up again");
							}

							NotificationsSound(preferences.soundRecover, al, preferences.soundRecoverRepeat);
						}
						catch (System.Exception ex)
						{
							al.WriteEntry("SMS/Email On Success Send Failed " + ex.Message, ActivityLogType.FATAL);
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (System.Exception ex)
			{
				al.WriteEntry("Notification Error: " + ex.Message, ActivityLogType.FATAL);
			}
		}

		/// <summary>
		/// Launches PlaySound.exe from the application folder with the quoted sound file and a
		/// repeat count. A count of 0 or less becomes 1, giving an argument such as "fail.wav" 1.
		/// An empty sound path plays nothing, and a launch failure is only logged.
		/// </summary>
		private void NotificationsSound(string soundFile, ActivityLog al, int repeat)
		{
			string appfolder = Path.GetDirectoryName(
				typeof(SitesWork).Assembly.Location
				);

			try
			{
				if (repeat <= 0)
					repeat = 1;
				if ((string.IsNullOrWhiteSpace(soundFile) == false))
				{
					al.WriteEntry("Playing Failed Sound...", ActivityLogType.INFO);
					string arg = "\"" + soundFile + "\" " + repeat.ToString();
					using (Process.Start(Path.Combine(appfolder, "PlaySound.exe"), arg)) { }
					Trace.WriteLine("Exec PlaySound.exe " + arg);
				}
			}
			catch (System.Exception ex)
			{
				al.WriteEntry("Failed to Play Sound " + ex.Message, ActivityLogType.FATAL);
			}
		}

		/// <summary>
		/// Sends an SMS only when both the global sms preference and the row's sms flag are on. The
		/// recipients are smsTo and the row's smsadditional, each split on semicolons and merged.
		/// </summary>
		private void NotificationsSMS(Preferences preferences, System.Data.DataRow dr, ActivityLog al, WebCheckResult wcr, string msgSnippet)
		{
			if (
				(preferences.sms) &&
				Utilities._readBooleanDR(dr, "sms")
				)
			{
				bool CanDoSMS = true;
				string key = (string)dr["name"];

				// The shared lastSMS map is locked for the whole send, so the one-per-hour test
				// and the Add below stay consistent across threads.
				lock (SMSGateway.lastSMS)
				{
					if (SMSGateway.lastSMS.ContainsKey(key))
					{
						TimeSpan sp = new TimeSpan(1, 0, 00);
						// A site texted less than an hour ago is skipped. An older entry is
						// removed, so the Add calls below never find the key already present.
						if (DateTime.Now.Subtract(sp) < SMSGateway.lastSMS[key])
						{
							// one SMS per hour
							CanDoSMS = false;
						}
						else
						{
							SMSGateway.lastSMS.Remove(key);
						}
					}

					if (CanDoSMS == false)
						return;

					ISMSGateway gatewayObject = SMSGateway.ConstructGateway(preferences);
					al.WriteEntry("Sending SMS using " + gatewayObject.SMSGatewayName, ActivityLogType.INFO);
					string text = string.Format("{0} {2}: {1}. SiteMonitor", key, wcr.ToString(), msgSnippet);
					string[] recipients = null;
					if (!string.IsNullOrEmpty(preferences.smsTo))
					{
						if (dr.Table.Columns.Contains("smsadditional"))
						{
							// Sites and Hosts
							string addit = Utilities._readStringDR(dr, "smsadditional");

							// Example: smsTo "111;222" and smsadditional "222;333" give the
							// recipients 111, 222, 222, 333, which become 111, 222, 333 after the
							// Distinct below.
							if (!string.IsNullOrEmpty(addit))
							{
								recipients = (preferences.smsTo + ";" + addit).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
							}
							else
							{
								// smsTo MUST have values here
								recipients = preferences.smsTo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
							}
						}
						else
							// Notifications
							recipients = preferences.smsTo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					}
					else
						if (dr.Table.Columns.Contains("smsadditional"))
							// Sites and Hosts
							recipients = Utilities._readStringDR(dr, "smsadditional").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

					if (recipients == null)
						return;

					if (recipients.Length == 0)
						return;

					// With several recipients, success for any one of them records the send time,
					// and each failed recipient is logged separately.
					if (recipients.Length > 1)
					{
						// Sanitise the array
						recipients = recipients.Distinct().ToArray();

						bool hadResult = false;
						foreach (string recipient in recipients)
						{
							if (SMSGateway.SendSMS(gatewayObject, preferences, text, recipient))
							{
								hadResult = true;
							}
							else
							{
								al.WriteEntry("SMS Failed for [" + recipient + "]", ActivityLogType.FATAL);
							}
						}

						if (hadResult == true)
						{
							SMSGateway.lastSMS.Add(key, DateTime.Now);
							al.WriteEntry("SMSes Sent.", ActivityLogType.INFO);
						}
					}
					else
					{
						if (SMSGateway.SendSMS(gatewayObject, preferences, text, recipients[0]))
						{
							SMSGateway.lastSMS.Add(key, DateTime.Now);
							al.WriteEntry("SMS Sent.", ActivityLogType.INFO);
						}
						else
						{
							al.WriteEntry("SMS Failed", ActivityLogType.FATAL);
						}
					}
				}
				return;
			}
		}

		/// <summary>
		/// Returns true only when an email was sent. It returns false when the row's email flag is
		/// off, when no recipient is left, or when the chosen transport lacks its required
		/// settings. A failed send or an unknown EmailPorto value throws, and callers catch this.
		/// </summary>
		private bool NotificationEMAIL(string url, Preferences preferences, System.Data.DataRow dr, ActivityLog al, WebCheckResult wcr, string msgSnippet)
		{
			if (Utilities._readBooleanDR(dr, "email"))
			{
				al.WriteEntry("Sending Email(s)", ActivityLogType.INFO);

				string message = null;
				string subject = null;

				// If the template fails, a fixed subject and body are used so that the alert is
				// still sent.
				try
				{
					message = emt.GetMessageText(System.DateTime.Now, dr["name"].ToString(), url, wcr, msgSnippet, dr["group"].ToString());
					subject = emt.GetSubjectText(System.DateTime.Now, dr["name"].ToString(), url, wcr, msgSnippet, dr["group"].ToString());
				}
				catch (System.Exception ex)
				{
					subject = "Failed Report";
					message = "Failed \r\nSiteMonitor Enterprise";
					Trace.WriteLine("Failed to Get EmailMessageTemplate " + ex.Message);
				}

				string eto = preferences.emailAddrTo;

				try
				{
					if (dr.Table.Columns.Contains("emailadditional"))
					{
						string addit = Utilities._readStringDR(dr, "emailadditional");
						if (!string.IsNullOrEmpty(addit))
						{
							string[] res = null;
							// The separator is taken from the existing list: a semicolon after the
							// first character, else a comma, else a semicolon. Example: "a@x,b@x"
							// with "c@x" splits on commas and is rejoined as "a@x;b@x;c@x".
							// Duplicates are dropped.
							if (eto.IndexOf(';') > 0)
							{
								eto = eto + ";" + addit;
								res = eto.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
							}
							else if (eto.IndexOf(',') > 0)
							{
								eto = eto + "," + addit;
								res = eto.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
							}
							else
							{
								eto = eto + ";" + addit;
								res = eto.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
							}

							res = res.Distinct().ToArray();
							eto = string.Empty;
							foreach (string r in res)
								eto += ";" + r;
							eto = eto.Trim(new char[]{';'});
						}
					}
				}
				catch (System.Exception ex)
				{
					eto = preferences.emailAddrTo;
					Trace.WriteLine("Failed to add additional email To " + ex.Message);
				}

				if (string.IsNullOrEmpty(eto))
				{
					al.WriteEntry("No Email to Sending Email To.", ActivityLogType.ALERT);
					return false;
				}
				switch ((EmailPorto)preferences.emailporto)
				{
					case EmailPorto.SMTP:

						if (
							!string.IsNullOrEmpty(preferences.smtpServer) &&
							!string.IsNullOrEmpty(preferences.emailAddrFrom)
							)
						{
							string res;
							if (Utilities.SendEmail(message, preferences.smtpServer, eto, preferences.emailAddrFrom, subject, out res) == false)
							{
								throw new ApplicationException("Failed to Send Email - " + res);
							}
							return true;
						}
						// Leaving the switch without returning makes the method return false, so
						// missing server or sender settings count as not sent.
						break;

					case EmailPorto.SMTPSSLAuth:

						if (
							!string.IsNullOrEmpty(preferences.smtpServer) &&
							!string.IsNullOrEmpty(preferences.emailAddrFrom)
							)
						{
							string emailpass = null;
							// The stored password is decrypted while the preferences' UI culture
							// is in effect, and SwapCulture is disposed as soon as decryption is
							// done.
							using (SwapCulture sc = SwapCulture.Swap(preferences.uiCulture))
							{
								emailpass = EncDec.decrypt(preferences.emailpass, "EMAIL_PASSWORD_KEY_PLACEHOLDER");
							}

							string res;
							if (Utilities.SendEmail(message, preferences.smtpServer, eto, preferences.emailAddrFrom, preferences.emailuser, emailpass, subject, preferences.emailssl, out res) == false)
							{
								throw new ApplicationException("Failed to Send Email - " + res);
							}
							return true;
						}
						break;


					case EmailPorto.GMAIL:
						if (
							!string.IsNullOrEmpty(preferences.emailuser) &&
							!string.IsNullOrEmpty(preferences.emailpass)
							)
						{
							string emailpass = null;
							using (SwapCulture sc = SwapCulture.Swap(preferences.uiCulture))
							{
								emailpass = EncDec.decrypt(preferences.emailpass, "EMAIL_PASSWORD_KEY_PLACEHOLDER");
							}

							string res;
							if (GMailSender.SendEmail(preferences.emailuser, emailpass, eto, subject, message, out res) == false)
							{
								throw new ApplicationException("Failed to Send Email - " + res);
							}
							return true;
						}
						break;

					default:
						throw new Exception("Unknown EmailPorto");
				}
			}

			return false;
		}

		/// <summary>
		/// Renames each .log or .csv file in the log folder that is larger than truncate megabytes
		/// to a .bak file, replacing any previous .bak. A later write then starts a new file. With
		/// truncate 5, files over 5242880 bytes are rotated, and 0 or less disables rotation. The
		/// extension test is case-sensitive.
		/// </summary>
		private void TruncateLogs(Preferences preferences)
		{
			try
			{
				if (preferences.truncate > 0)
				{
					Trace.WriteLine("Log Truncation...");

					foreach (string fname in System.IO.Directory.GetFiles(preferences.logFolder))
					{
						string ext = Path.GetExtension(fname);
						if (ext == ".csv" || ext == ".log")
						{
							// only truncate log and csv files
							FileInfo fi = new FileInfo(fname);

							if (fi.Length > (preferences.truncate * 1024 * 1024))
							{
								if (System.IO.File.Exists(fname + ".bak"))
									System.IO.File.Delete(fname + ".bak");
								System.IO.File.Move(fname, fname + ".bak");
							}
						}
					}

					Trace.WriteLine("Log Truncation...OK");
				}
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine("error:TruncateLogs: " + ex.Message);
				// Ignore any failures
			}
		}

		/// <summary>
		/// Only writes the stop entry to the activity log; the watcher and the dictionaries are
		/// left as they are.
		/// </summary>
		public void Stop()
		{
			ActivityLog al = new ActivityLog(logPath);
			al.WriteEntry("SiteMonitor Enterprise Service Stopped.", ActivityLogType.INFO);
			al.Close();
		}

		/// <summary>
		/// The first group of tests leaves only the last enabled protocol, and the second group ORs
		/// all enabled protocols back in. The net result is the union of the enabled ones; for
		/// example, Tls and Tls12 give Tls | Tls12. With none enabled, the process-wide setting is
		/// left unchanged.
		/// </summary>
		private void SetHttpsProtocol(Preferences p)
		{
			if (p.HttpsProtSsl3)
				System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
			if (p.HttpsProtTls)
				System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
			if (p.HttpsProtTls11)
				System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
			if (p.HttpsProtTls12)
				System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

			if (p.HttpsProtSsl3)
				System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Ssl3;
			if (p.HttpsProtTls)
				System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;
			if (p.HttpsProtTls11)
				System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
			if (p.HttpsProtTls12)
				System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
		}

        private EventLog eventLog = null;
        private string dataPath;
        private string logPath;
        /// <summary>
        /// The 1970 start value makes the Year &lt; 1990 test in Tick true, forcing an update check
        /// on the first pass.
        /// </summary>
        private DateTime dtUpdate = new DateTime(1970, 1, 1);
        private SiteMonitorE.Common.EmailNotificationTemplate emt;
        private SiteMonitorE.Common.PortConf portsConfiguration;
        private SiteMonitorEnterpriseService parent;
        private System.IO.FileSystemWatcher fsw;
        /// <summary>
        /// Loaded by PreInit or Tick from _URLFile. Table 0 holds one row per site, with the
        /// columns read by name throughout this class.
        /// </summary>
        private SiteMonitorE.Common.urllist urlDS = null;
        /// <summary>
        /// Set when a pass starts and again when it ends, and compared in the reload test at the
        /// start of Tick.
        /// </summary>
        private DateTime lastCalled = new System.DateTime(1990, 1, 1);
        /// <summary>
        /// Marked volatile because Tick reads it outside the lock to drop overlapping passes.
        /// </summary>
        private volatile bool tickRunning = false;

        /// <summary>
        /// Holds the time of each URL's last check, used for its interval. The object also serves
        /// as the lock that serializes Tick passes.
        /// </summary>
        private Dictionary<string, DateTime> urlCheck = new Dictionary<string, DateTime>();
        /// <summary>
        /// Holds the previous result for each URL. Tick compares it with the new result to detect
        /// recoveries and repeat failures.
        /// </summary>
        private Dictionary<string, WebCheckResult> urlCheckLastStatus = new Dictionary<string, WebCheckResult>();
        /// <summary>
        /// Counts consecutive non-OK results for each URL. RunNotifications resets the count on OK
        /// and compares it with failureAfter.
        /// </summary>
        private Dictionary<string, int> urlFailures = new Dictionary<string, int>();
        /// <summary>
        /// Records whether a down email went out during the current outage. It controls the
        /// one-email suppression, and the entry is removed on recovery.
        /// </summary>
        private Dictionary<string, bool> sentEmailFailures = new Dictionary<string, bool>();
	}
}
