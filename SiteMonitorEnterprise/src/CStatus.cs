/*
 * Holds the latest check result for each monitored URL, the latest OK result, and the last content
 * per URL in three in-memory dictionaries, and serves them over a WCF contract together with
 * reports built from log files. The service runs as one shared instance that takes concurrent
 * calls, so each dictionary is locked on its own around every access. AddStatus and SetContent
 * fill the dictionaries, and the get, rename, remove and clear methods read or change them. The
 * report and activity-log methods load preferences from the file set by Start on every call, and
 * read only the tail of the file they open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

using System.ServiceModel;
using SiteMonitorE.Common;

namespace SiteMonitorEnterprise {
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Exact)]
    public class CStatus: ICStatus {
        #region Data
        /// <summary>
        /// Latest result for each URL, whatever its outcome, keyed by cs.URL exactly as sent.
        /// </summary>
        Dictionary<string, CurrentStatus> status = new Dictionary<string, CurrentStatus>();
        /// <summary>
        /// Latest result whose wcr was OK for each URL; a later failing result leaves the entry
        /// untouched, so it keeps the last success.
        /// </summary>
        Dictionary<string, CurrentStatus> lastOK = new Dictionary<string, CurrentStatus>();
        /// <summary>
        /// Last content stored per URL; its keys are lower-cased, unlike the two status
        /// dictionaries.
        /// </summary>
        Dictionary<string, string> contentData = new Dictionary<string, string>();

        /// <summary>
        /// Path of smeconfig.xml under the root's Data folder, set by Start; the report and log
        /// methods load preferences from it on every call.
        /// </summary>
        string prefFName;
        /// <summary>
        /// Refilled from the preferences on each report or log call, so a changed log folder
        /// applies without a restart.
        /// </summary>
        string logsDir;
        #endregion

        #region ICBase Implementation
        public string Name {
            get { return "Status"; }
        }

        public Type WCFContract {
            get { return typeof(ICStatus); }
        }

        /// <summary>
        /// Only records where the preferences live; nothing is read until a report or log method
        /// runs.
        /// </summary>
        public bool Start(string rootDir) {
            logsDir = null;
            prefFName = Path.Combine(rootDir,"Data","smeconfig.xml");
            return true;
        }

        public bool Stop() {
            // Releases the two status dictionaries; contentData keeps its entries.
            status = null;
            lastOK = null;
            return true;
        }
        #endregion

        #region ICStatus Implementation

        /// <summary>
        /// Replaces or adds the entry for cs.URL. The two locks are taken one after the other and
        /// are never held together.
        /// </summary>
        public void AddStatus(CurrentStatus cs) {
            lock (status) {
                if(status.ContainsKey(cs.URL)) {
                    status[cs.URL] = cs;
                } else {
                    status.Add(cs.URL, cs);
                }
            }

            if(cs.wcr == WebCheckResult.OK) {
                lock (lastOK) {
                    if(lastOK.ContainsKey(cs.URL)) {
                        lastOK[cs.URL] = cs;
                    } else {
                        lastOK.Add(cs.URL, cs);
                    }
                }
            }
        }

        public CurrentStatus[] GetStatus() {
            CurrentStatus[] r = null;
            lock (status) {
                // The array is sized and filled under the same lock, so its length matches the
                // values copied. It is a new array, so later adds and removes do not change it.
                r = new CurrentStatus[status.Keys.Count];
                status.Values.CopyTo(r, 0);
            }
            return r;
        }

        public CurrentStatus[] GetLastOKStatus() {
            CurrentStatus[] r = null;
            lock (lastOK) {
                r = new CurrentStatus[lastOK.Keys.Count];
                lastOK.Values.CopyTo(r, 0);
            }
            return r;
        }

        public bool RemoveStatus(string url) {
            bool ret = false;
            lock (status) {
                if(status.ContainsKey(url)) {
                    status.Remove(url);
                    ret = true;
                } else {
                    url = url.Trim(new char[] { ' ', '/', '\\' });
                    if(status.ContainsKey(url)) {
                        status.Remove(url);
                        ret = true;
                    }
                }
            }
            // If the exact key was missing, url now holds the trimmed form, and that form is the
            // one used for lastOK and contentData.
            lock (lastOK) {
                if(lastOK.ContainsKey(url)) {
                    lastOK.Remove(url);
                }
            }
            // contentData keys are lower-cased by SetContent.
            lock (contentData) {
                if(contentData.ContainsKey(url.ToLowerInvariant())) {
                    contentData.Remove(url.ToLowerInvariant());
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the same two-step key match as RemoveStatus, and the return value reflects only the
        /// status dictionary.
        /// </summary>
        public bool UpdateStatusName(string url, string newName) {
            bool ret = false;
            lock (status) {
                if(status.ContainsKey(url)) {
                    status[url].FriendlyName = newName;
                    ret = true;
                } else {
                    url = url.Trim(new char[] { ' ', '/', '\\' });
                    if(status.ContainsKey(url)) {
                        status[url].FriendlyName = newName;
                        ret = true;
                    }
                }
            }
            lock (lastOK) {
                if(lastOK.ContainsKey(url)) {
                    lastOK[url].FriendlyName = newName;
                }
            }
            return ret;
        }

        /// <summary>
        /// contentData is not cleared, so GetLastContent still returns earlier content after this.
        /// </summary>
        public bool ClearStatuses() {
            lock (status) {
                status.Clear();
            }
            lock (lastOK) {
                lastOK.Clear();
            }
            return true;
        }

        /// <summary>
        /// Each name is a .csv file in the log folder with its 4-character extension cut off:
        /// "site.csv" gives "site", which GetReportLines accepts back. No folder set gives an empty
        /// array, and errors from listing the folder are not caught here.
        /// </summary>
        public string[] GetReportsAvailable() {
            SiteMonitorE.Common.Preferences pref = SiteMonitorE.Common.Preferences.Load(prefFName);
            logsDir = pref.logFolder;

            if(string.IsNullOrWhiteSpace(logsDir)) {
                return new string[0];
            }

            List<string> retVal = new List<string>();
            string[] files = System.IO.Directory.GetFiles(logsDir);
            foreach (string file in files) {
                if(file.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase)) {
                    string fName = Path.GetFileName(file);
                    fName = fName.Substring(0, fName.Length - 4);
                    retVal.Add(fName);
                }
            }
            return retVal.ToArray();
        }

        public ReportLine[] GetReportLines(string name, int start, int end) {
            SiteMonitorE.Common.Preferences pref = SiteMonitorE.Common.Preferences.Load(prefFName);
            logsDir = pref.logFolder;

            if(string.IsNullOrWhiteSpace(logsDir)) {
                return new ReportLine[0];
            }

            // Names from GetReportsAvailable come without an extension, so ".csv" is appended
            // unless it is already there.
            if(!name.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase)) {
                name += ".csv";
            }
            string fName = System.IO.Path.Combine(logsDir, name);
            // Both paths are made absolute, and the resolved file must sit under the log folder
            // followed by a separator. A name such as "..\other" therefore returns an empty array
            // instead of opening a file outside the folder.
            string baseDir = Path.GetFullPath(logsDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if(!Path.GetFullPath(fName).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) {
                return new ReportLine[0];
            }
            if(!File.Exists(fName)) {
                return new ReportLine[0];
            }

            List<ReportLine> retVal = new List<ReportLine>();
            try {
                using (FileStream fs = new FileStream(fName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024, FileOptions.None)) {
                    // Reads at most the last max KB, with max never below 100. A minReportSize of
                    // 50 gives 100, so a 300 KB file is read from 102400 bytes before its end.
                    int max = pref.minReportSize;
                    if(max <= 100) max = 100;
                    bool seeked = false;
                    if(fs.Length > max * 1024) {
                        fs.Seek((max * 1024) * -1, SeekOrigin.End);
                        seeked = true;
                    }
                    StreamReader sr = new StreamReader(fs);
                    // A seek usually lands in the middle of a line, so the partial first line is
                    // read and dropped.
                    if(seeked) sr.ReadLine(); // flush first line

                    string l = string.Empty;
                    char[] split = new char[] { ',' };
                    long lineNo = 0;
                    while(l != null) {
                        try {
                            l = sr.ReadLine();
                            if(l != null) {
                                // RemoveEmptyEntries drops empty fields, so a line with an empty
                                // field shifts the later columns left.
                                string[] pts = l.Split(split, StringSplitOptions.RemoveEmptyEntries);
                                // Date, URL, Total(in ms), StatusCode
                                DateTime dt = DateTime.Parse(pts[0]);
                                double ms = 0;
                                // The total may carry an "ms" suffix: "123ms" trims to "123" and
                                // parses as 123 in invariant culture. A failed parse leaves 0.
                                double.TryParse(pts[2].Trim(new char[] { 'm', 's' }), NumberStyles.Any, CultureInfo.InvariantCulture, out ms);
                                int status = 0;
                                if(pts.Length > 3) {
                                    int.TryParse(pts[3], out status);
                                }
                                // lineNo grows only for lines that parse, so it counts parsed
                                // lines from the start of the read window, not line numbers in the
                                // file.
                                ReportLine rl = new ReportLine(dt, pts[1], ms, status, lineNo++);
                                retVal.Add(rl);
                            }
                        } catch (Exception) { }
                    }
                }
                return retVal.ToArray();
            } catch (Exception ex) {
                // Errors outside the per-line handler, such as opening the file, give an empty
                // array.
                System.Diagnostics.Trace.WriteLine("error:GetReportLines" + ex.Message);
                return new ReportLine[0];
            }
        }

        public void SetLogsFolder(string path) {

        }

        public string[] GetActivityLog() {
            SiteMonitorE.Common.Preferences pref = SiteMonitorE.Common.Preferences.Load(prefFName);
            logsDir = pref.logFolder;

            if(string.IsNullOrWhiteSpace(logsDir)) {
                return new string[0];
            }

            // The activity log has the fixed name sme_activity.log inside the log folder.
            string fName = System.IO.Path.Combine(logsDir, "sme_activity.log");
            if(!File.Exists(fName)) {
                return new string[0];
            }

            List<string> retVal = new List<string>();
            try {
                using (FileStream fs = new FileStream(fName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024, FileOptions.None)) {
                    bool seeked = false;
                    // 150 * 1024 = 153600 bytes. A longer file is read only from that far before
                    // its end, and the first partial line is dropped.
                    int max = 150 * 1024; // last 150 kb
                    if(fs.Length > max) {
                        fs.Seek(max * -1, SeekOrigin.End);
                        seeked = true;
                    }
                    StreamReader sr = new StreamReader(fs);
                    if(seeked) sr.ReadLine(); // flush first line

                    string l = string.Empty;
                    while(l != null) {
                        l = sr.ReadLine();
                        if(l != null) {
                            retVal.Add(l);
                        }
                    }
                }
            } catch (Exception ex) {
                // On an error, the lines read before it are still returned.
                System.Diagnostics.Trace.WriteLine("error:GetActivityLog" + ex.Message);
            }
            return retVal.ToArray();
        }

        public bool Test() {
            return true;
        }

        public void SetContent(string url, string c) {
            // Null is stored as empty, so GetLastContent cannot tell null content from no content.
            if(c == null) c = string.Empty;
            // Lower-casing the key makes lookups ignore case, and RemoveStatus and GetLastContent
            // lower-case their keys the same way.
            url = url.ToLowerInvariant();
            lock (contentData) {
                if(!contentData.ContainsKey(url)) {
                    contentData.Add(url, c);
                } else {
                    contentData[url] = c;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is stored for the URL.
        /// </summary>
        public string GetLastContent(string url) {
            url = url.ToLowerInvariant();
            // Read under the lock that SetContent takes.
            lock (contentData) {
                if(contentData.ContainsKey(url)) {
                    return contentData[url];
                }
            }
            return string.Empty;
        }
        #endregion
    }
}
