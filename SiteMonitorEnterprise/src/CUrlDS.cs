/*
 * Keeps the list of monitored URLs in an XML file through the typed urllist dataset. Every
 * operation reads the whole file into a fresh dataset and finds rows by id or URL. Changes write
 * the whole file back, after the old file is copied to a backup. Start gives any row without an id
 * a GUID so the id lookups can reach it. Reads and writes retry a few times when they fail, and
 * passwords are stored encrypted with EncDec and decrypted when rows become MonitorURL objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Threading;

using System.ServiceModel;
using SiteMonitorE.Common;

namespace SiteMonitorEnterprise {
    /// <summary>
    /// No ConcurrencyMode is set, so the one shared instance uses WCF's default of one call at a
    /// time, and this service's own calls never overlap on the file.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Exact)]
    public class CUrlDS: ICUrlDS {
        #region data
        /// <summary>
        /// Encryption and decryption of passwords run inside SwapCulture.Swap with this value.
        /// </summary>
        internal static string uiCulture; // back culture setting for Encrypt
        /// <summary>
        /// Full path of SME_sites.xml in the Data folder, set by Start; every operation reads this
        /// file and every change writes it.
        /// </summary>
        string URLFile;
        #endregion

        #region ICBase Implementation
        public string Name {
            get { return "URLDS"; }
        }

        public Type WCFContract {
            get { return typeof(ICUrlDS); }
        }

        /// <summary>
        /// Saves once, and only if at least one row got a new id. Load or save errors are only
        /// traced, and Start still returns true.
        /// </summary>
        public bool Start(string rootDir) {
            string datDir = Path.Combine(rootDir, "Data");
            URLFile = Path.Combine(datDir, "SME_sites.xml");

            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                bool modified = false;
                foreach (DataRow urow in urlDS.Tables[0].Rows) {
                    string _id = Utilities._readStringDR(urow, "id");
                    if(string.IsNullOrWhiteSpace(_id)) {
                        urow["id"] = Guid.NewGuid().ToString();
                        urow.AcceptChanges();
                        modified = true;
                    }
                }

                if(modified) {
                    SaveURLList(urlDS);
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:Load URLDS Error " + ex.Message);
            }
            return true;
        }

        public bool Stop() {
            return true;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Up to 4 attempts 200 ms apart, for when another process holds the file. If all fail,
        /// the last error is thrown when the file exists; a missing file reads as empty.
        /// </summary>
        private void ReadURLList(out urllist urlDS) {
            urlDS = new urllist();
            int tried = 0;
            while (tried < 4) {
                tried++;
                try {
                    urlDS.ReadXml(URLFile);
                } catch {
                    if(tried == 4 && File.Exists(URLFile)) throw;
                    Thread.Sleep(200);
                    continue;
                }
                break;
            }
        }
        /// <param name="urlDS">Url Table to save</param>
        private void SaveURLList(urllist urlDS) {
            
            try {
                // The backup name is the full file name followed by the current tick count and
                // ".bak". A failed copy, as when the file does not exist yet, is ignored, and each
                // save leaves one more backup file.
                File.Copy(URLFile, URLFile + DateTime.Now.Ticks.ToString() + ".bak");
            } catch {}

            int tried = 0;
            // Up to 4 attempts 300 ms apart on IOException only. Other exceptions pass to the
            // caller, and so does the last IOException when all attempts fail.
            while (tried < 4) {
                tried++;
                try {
                    urlDS.WriteXml(URLFile);
                } catch (IOException) {
                    if(tried == 4) throw;
                    Thread.Sleep(300);
                    continue;
                }
                break;
            }
        }
        #endregion

        #region ICUrlDS Implementation
        /// <summary>
        /// Updates the row whose id equals m_url.ID, ignoring case. An empty ID or no match adds a
        /// new row with a fresh GUID instead of the given ID. Every column is overwritten from
        /// m_url, and any error, including a failed save, returns false.
        /// </summary>
        public bool AddUpdateURL(MonitorURL m_url) {
            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                DataRow r = null;
                if(!string.IsNullOrWhiteSpace(m_url.ID)) {
                    foreach (DataRow dr in urlDS.Tables[0].Rows) {
                        if(string.Equals(dr["id"].ToString(), m_url.ID, StringComparison.InvariantCultureIgnoreCase)) {
                            r = dr;
                            break;
                        }
                    }
                }
                bool isNew = false;
                if(r == null) {
                    r = urlDS.Tables[0].NewRow();
                    r["id"] = Guid.NewGuid().ToString();
                    isNew = true;
                }
                r["name"] = m_url.Name;
                r["url"] = m_url.URL;
                r["txt"] = m_url.Txt;
                r["scmatch"] = m_url.StatusCodeMatch;
                r["group"] = m_url.Group;
                r["interval"] = m_url.Interval;
                r["enabled"] = m_url.Enabled;
                r["email"] = m_url.EmailEnabled;
                r["sms"] = m_url.SMSEnabled;
                r["emailadditional"] = m_url.EmailAdditional;
                r["smsadditional"] = m_url.SMSAdditional;
                r["ecred"] = m_url.ECredentials;
                r["euser"] = m_url.EUser;
                // An empty EPassword stores an empty string, so an update without a password
                // clears the saved one.
                if(!string.IsNullOrEmpty(m_url.EPassword)) {
                    using (SwapCulture.Swap(uiCulture)) {
                        r["epass"] = EncDec.encrypt(m_url.EPassword, "<ENCRYPTION_KEY>");
                    }
                } else {
                    r["epass"] = string.Empty;
                }

                r["verb"] = m_url.Verb;
                r["contenttype"] = m_url.ContentType;
                r["headers"] = m_url.Headers;
                r["senddata"] = m_url.SendData;
                r["allowredirect"] = m_url.AllowAutoRedirect;

                // A new row must be added to the table to be written out, while an edited row
                // already belongs to it.
                if(isNew) {
                    urlDS.Tables[0].Rows.Add(r);
                } else {
                    r.AcceptChanges();
                }
                SaveURLList(urlDS);
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:AddUpdateURL " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Also returns true when no row has the id; it returns false only when reading or saving
        /// throws.
        /// </summary>
        public bool RemoveURL(string id) {
            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                DataRow r = null;
                foreach (DataRow dr in urlDS.Tables[0].Rows) {
                    if(string.Equals(dr["id"].ToString(), id, StringComparison.InvariantCultureIgnoreCase)) {
                        r = dr;
                        break;
                    }
                }
                if(r!=null) {
                    // Delete marks the row as deleted, and WriteXml leaves deleted rows out of the
                    // saved file.
                    r.Delete();
                    SaveURLList(urlDS);
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:RemoveURL " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a MonitorURL from one row and decrypts the stored password. Convert.ToInt32
        /// throws when the interval can't convert, and the caller's catch then returns its
        /// fallback, so one such row affects the whole call.
        /// </summary>
        private MonitorURL _row(DataRow drow) {
            MonitorURL m = new MonitorURL();
            m.ID = Utilities._readStringDR(drow, "id");
            m.Name = Utilities._readStringDR(drow, "name");
            m.URL = Utilities._readStringDR(drow, "url");
            m.Txt = Utilities._readStringDR(drow, "txt");
            m.StatusCodeMatch = Utilities._readStringDR(drow, "scmatch");
            m.Group = Utilities._readStringDR(drow, "group");
            m.Interval = Convert.ToInt32(drow["interval"]);
            m.Enabled = Utilities._readBooleanDR(drow, "enabled");
            m.EmailEnabled = Utilities._readBooleanDR(drow, "email");
            m.SMSEnabled = Utilities._readBooleanDR(drow, "sms");
            m.EmailAdditional = Utilities._readStringDR(drow, "emailadditional");
            m.SMSAdditional = Utilities._readStringDR(drow, "smsadditional");
            m.ECredentials = Utilities._readBooleanDR(drow, "ecred");
            m.EUser = Utilities._readStringDR(drow, "euser");
            // A blank stored password skips decryption and gives an empty string.
            if(!string.IsNullOrWhiteSpace(Utilities._readStringDR(drow, "epass"))) {
                using (SwapCulture.Swap(uiCulture)) {
                    m.EPassword = EncDec.decrypt(Utilities._readStringDR(drow, "epass"), "<ENCRYPTION_KEY>");
                }
            } else {
                m.EPassword = string.Empty;
            }
            m.Verb = Utilities._readStringDR(drow, "verb");
            m.ContentType = Utilities._readStringDR(drow, "contenttype");
            m.Headers = Utilities._readStringDR(drow, "headers");
            m.SendData = Utilities._readStringDR(drow, "senddata");
            // make negative to support new columns in older records
            m.AllowAutoRedirect = Utilities._readBooleanDRNeg(drow, "allowredirect");

            return m;
        }

        /// <summary>
        /// Rows named "dummy" are left out, and any error yields an empty array.
        /// </summary>
        public MonitorURL[] GetAllURLs() {
            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                List<MonitorURL> ret = new List<MonitorURL>();
                foreach (DataRow drow in urlDS.Tables[0].Rows) {
                    MonitorURL m = _row(drow);
                    if(m.Name != "dummy") ret.Add(m);
                }
                return ret.ToArray();
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:GetAllURLs " + ex.Message);
            }
            return new MonitorURL[0];
        }

        /// <summary>
        /// Compares ids with == rather than the case-insensitive match the other lookups use. It
        /// saves and returns true at the first match, and returns false when nothing matches or on
        /// error.
        /// </summary>
        public bool EnableDisable(string id, bool enable) {
            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                foreach (DataRow r in urlDS.Tables[0].Rows) {
                    if((string)r["id"] == id) {
                        r["enabled"] = enable;
                        SaveURLList(urlDS);
                        return true;
                    }
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:EnableDisable " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns the first row whose URL matches ignoring case, including a row named "dummy".
        /// Returns null when nothing matches or on error.
        /// </summary>
        public MonitorURL GetMonitorURL(string url) {
            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                foreach (DataRow r in urlDS.Tables[0].Rows) {
                    if(string.Equals(r["url"].ToString(), url, StringComparison.InvariantCultureIgnoreCase)) {
                        return _row(r);
                    }
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:GetMonitorURL " + ex.Message);
            }
            return null;
        }

        public MonitorURL GetMonitorID(string id) {
            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                foreach (DataRow r in urlDS.Tables[0].Rows) {
                    if(string.Equals(r["id"].ToString(), id, StringComparison.InvariantCultureIgnoreCase)) {
                        return _row(r);
                    }
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:GetMonitorID " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The dictionary serves as a set of distinct group names from rows not named "dummy". An
        /// empty list gives an empty array, and only an error gives the single default "Web".
        /// </summary>
        public string[] GetAllGroups() {
            try {
                urllist urlDS;
                ReadURLList(out urlDS);

                Dictionary<string, int> cnt = new Dictionary<string, int>();
                foreach (DataRow drow in urlDS.Tables[0].Rows) {
                    MonitorURL m = _row(drow);
                    if(m.Name != "dummy") {
                        if(!cnt.ContainsKey(m.Group)) {
                            cnt.Add(m.Group, 1); // value not used
                        }
                    }
                }
                return cnt.Keys.ToArray();
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error:GetAllGroups " + ex.Message);
            }
            return new string[] { "Web" };
        }

        public bool Test() {
            return true;
        }
        #endregion
    }
}
