/*
 * Answers AJAX requests with JSON. Page_Load checks access the same way the dashboard does, then
 * dispatches on the "Option" request value to one private method per command, writes that method's
 * JSON text to a cleared response and ends the request. Status and report commands each open a
 * client from Helper.GetClient, make one or two calls and close it before building the output. The
 * chart-setting commands load the caller's Profile from the path given by ProfileName and
 * ProfilePath, and the setter saves it back. Failures and unknown commands come back as a bare
 * JSON string from jsonError rather than as an object, so callers must tell errors from data by
 * shape or content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Text;
using SiteMonitorE.Common;

namespace SiteMonitor
{
    public partial class JSONdata : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Without an Option value the method returns before the access check and writes
            // nothing, so the page's own markup renders as usual.
            if (Request["Option"] == null)
            {
                return;
            }

            bool allowAccess = false;

            if (Helper.AllowLocal(Request.UserHostAddress, Master as SiteMaster))
            {
                allowAccess = true;
            }
            else
            {
                if (User.Identity.IsAuthenticated){ allowAccess = true; }
            }

            // Callers who are denied receive no JSON and no redirect; the handler is simply
            // skipped.
            if (allowAccess)
            {
                // Any output buffered so far is discarded so that the response body holds only the
                // JSON text.
                Response.Clear();

                // A missing Host, Num or Url parameter makes .ToString() throw, and a non-numeric
                // Num makes Int32.Parse throw; both land in the catch below and are sent as "Error
                // Exception " plus the message.
                try
                {
                    string cmd = Request["Option"];

                    if (cmd == "Init")
                    {
                        Response.Write(InitAjax());
                    }
                    else if (cmd == "GetChartData")
                    {
                        Response.Write(GetChartData());
                    }
                    else if (cmd == "GetResponseData")
                    {
                        string host = Request["Host"].ToString();
                        // A Host that is empty or only whitespace is rejected here, while a
                        // missing one has already thrown above.
                        if (!String.IsNullOrWhiteSpace(host))
                        {
                            Response.Write(GetResponseData(host));
                        }
                        else
                        {
                            Response.Write(jsonError("Invalid Host"));
                        }
                    }
                    else if (cmd == "GetHosts")
                    {
                        Response.Write(GetHosts());
                    }
                    else if (cmd == "GetResponseChartSetting")
                    {
                        int num = Int32.Parse(Request["Num"].ToString());
                        Response.Write(GetResponseChartSetting(num));
                    }
                    else if (cmd == "SetResponseChartSetting")
                    {
                        string host = Request["Host"].ToString();
                        int num = Int32.Parse(Request["Num"].ToString());
                        Response.Write(SetResponseChartSetting(num, host));
                    }
                    else if (cmd == "GetGroups")
                    {
                        Response.Write(GetGroups());
                    }
                    else if (cmd == "GetLastContent")
                    {
                        string url = Request["Url"].ToString();
                        Response.Write(GetLastContent(url));
                    }
                    else
                    {
                        Response.Write(jsonError("Invalid Command"));
                    }
                }
                catch (Exception ex) { Response.Write(jsonError("Error Exception " + ex.Message)); }

                // This call sits outside the try block because Response.End ends the request by
                // throwing ThreadAbortException, which the catch would otherwise turn into an
                // error string; it also stops the page markup from being appended after the JSON.
                Response.End();
            }

        }

        /// <summary>
        /// One entry per group, where WCR ends up as the most severe result among that group's
        /// sites, as ranked in GetGroups.
        /// </summary>
        public class GroupStatus
        {
            public string Name { get; set; }
            public WebCheckResult WCR { get; set; }
        }

        /// <summary>
        /// The first site seen in a group sets its starting result, and later sites can only raise
        /// the severity: Failed always wins, NoMatch beats everything but Failed, and Timeout beats
        /// only OK and NotChecked. For example, a group whose sites report OK, Timeout and NoMatch
        /// in that order moves from OK to Timeout to NoMatch. OK and NotChecked never overwrite, so
        /// a group whose first site is NotChecked stays NotChecked when the rest are OK.
        /// </summary>
        private string GetGroups() {
            SiteMonitorCStatus.CStatusClient client = Helper.GetClient();
            CurrentStatus[] statuses = client.GetStatus();
            client.Close();

            Dictionary<string, GroupStatus> dictGroups = new Dictionary<string, GroupStatus>();

            foreach (CurrentStatus s in statuses)
            {
                if (!dictGroups.ContainsKey(s.Group))
                {
                    GroupStatus n = new GroupStatus();
                    n.Name = s.Group;
                    n.WCR = s.wcr;
                    dictGroups.Add(s.Group, n);
                }
                else
                {
                    GroupStatus t = dictGroups[s.Group];

                    switch (s.wcr)
                    {
                        // Timeout replaces any current value except Failed or NoMatch, both of
                        // which rank higher.
                        case SiteMonitorE.Common.WebCheckResult.Timeout: {
                                if (t.WCR != WebCheckResult.Failed && t.WCR != WebCheckResult.NoMatch)
                                {
                                    t.WCR = s.wcr;
                                }
                                break; }
                        case SiteMonitorE.Common.WebCheckResult.Failed: {
                                t.WCR = s.wcr;
                                break; }
                        case SiteMonitorE.Common.WebCheckResult.OK: { break; }
                        case SiteMonitorE.Common.WebCheckResult.NoMatch: {
                                if (t.WCR != WebCheckResult.Failed)
                                {
                                    t.WCR = s.wcr;
                                }
                                break; }
                        case SiteMonitorE.Common.WebCheckResult.NotChecked: { break; }
                    }
                }
            }

            StringBuilder sb = new StringBuilder();

            JavaScriptSerializer jss = new JavaScriptSerializer();
            // The serializer writes one object per group with Name and WCR, and the WCR enum comes
            // out as its numeric value.
            jss.Serialize(dictGroups.Values.ToArray(), sb);
            return sb.ToString();
        }

        /// <summary>
        /// Fetches the last stored content for a URL and returns it as a JSON string; an empty or
        /// whitespace-only result becomes the literal "Not Available".
        /// </summary>
        private string GetLastContent(string url) {

            string result;

            SiteMonitorCStatus.CStatusClient client = Helper.GetClient();

            result = client.GetLastContent(url);
            client.Close();

            if (String.IsNullOrWhiteSpace(result)) { 
                result = "Not Available"; 
            }
            else {
                // The content is HTML-encoded before being serialized, so a page that inserts it
                // as markup shows it as text.
                result = Server.HtmlEncode(result);
            }

            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.Serialize(result, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Maps slot numbers 1 to 4 onto the matching ResponseChart field of the caller's profile;
        /// any other number leaves host null, which serializes as JSON null.
        /// </summary>
        public string GetResponseChartSetting(int i) {

            string host = null;
            string lp = Profile.ProfilePath(Profile.ProfileName(this.User, this.Request, this.Response));

            Profile prof = Profile.Load(lp);

            switch (i) {
                
                case 1:
                    {
                        host = prof.ResponseChart1;break;
                    }
                case 2:
                    {
                        host = prof.ResponseChart2; break;
                    }
                case 3:
                    {
                        host = prof.ResponseChart3; break;
                    }
                case 4:
                    {
                        host = prof.ResponseChart4; break;
                    }
            }

            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.Serialize(host, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Uses the same 1 to 4 slot mapping as GetResponseChartSetting. For any other number no
        /// field changes, yet the profile is still saved and the reply is still "OK".
        /// </summary>
        public string SetResponseChartSetting(int i, string host)
        {
            string profName = Profile.ProfileName(this.User,this.Request,this.Response);
            string lp = Profile.ProfilePath(profName);

            Profile prof = Profile.Load(lp);

            switch (i)
            {
                case 1:
                    {
                        prof.ResponseChart1 =  host;
                        break;
                    }
                case 2:
                    {
                        prof.ResponseChart2 = host;
                        break;
                    }
                case 3:
                    {
                        prof.ResponseChart3 = host;
                        break;
                    }
                case 4:
                    {
                        prof.ResponseChart4 = host;
                        break;
                    }

            }

            // The path is rebuilt from the same profile name, so the profile is written back to
            // the file it was loaded from.
            Profile.Save(Profile.ProfilePath(profName), prof);


            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.Serialize("OK", sb);
            return sb.ToString();
        }

        /// <summary>
        /// A host with no dot gets ".csv" appended, so "web1" requests "web1.csv", while any name
        /// that already contains a dot is passed through unchanged. Only the last 40 report lines
        /// are returned as time and response pairs in report order; with 100 lines start is 60 and
        /// indices 60 to 99 are sent, and with 25 lines start works out to -15 and is clamped to 0.
        /// </summary>
        private string GetResponseData(string host)
        {
            if (host.IndexOf('.') < 0) { host += ".csv"; }

            SiteMonitorCStatus.CStatusClient client = Helper.GetClient();

            ReportLine[] reports = client.GetReportLines(host, 0, 1); 
            client.Close();

            if ((reports != null) && (reports.Length > 0))
            {
                int start = reports.Length - 40;
                if (start <= 0)
                {
                    start = 0;
                }

                  List<ResponseData> responseData = new List<ResponseData>();

                  for (int i = start; i < reports.Length; i++)
                  {
                      ReportLine r = reports[i];

                      responseData.Add(new ResponseData(r.DT,r.TimeTaken));
                  }

                StringBuilder sb = new StringBuilder();

                JavaScriptSerializer jss = new JavaScriptSerializer();
                jss.Serialize(responseData.ToArray(), sb);
                return sb.ToString();
            }

            // A null or empty report array gives this JSON error string instead of an array.
            return  jsonError("Host not found!");
        }

        /// <summary>
        /// The value returned by ProfileName is discarded here; the method only calls it and then
        /// answers "OK".
        /// </summary>
        private string InitAjax()
        {
            Profile.ProfileName(this.User,this.Request,this.Response);

            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.Serialize("OK",sb);
            return sb.ToString();
        }

        /// <summary>
        /// Unlike the dashboard list, these report names keep their ".csv" extension.
        /// </summary>
        private string GetHosts()
        {

            SiteMonitorCStatus.CStatusClient client = Helper.GetClient();
            string[] reports = client.GetReportsAvailable();
            client.Close();

            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.Serialize(reports.ToArray(),sb); 
            return sb.ToString();
        }

        /// <summary>
        /// Returns a four-element JSON array: the per-result counts, the 36 slowest chart entries,
        /// the failing sites, and the time of the latest check. Only enabled sites contribute to
        /// any of the four parts.
        /// </summary>
        private string GetChartData() {

            SiteMonitorCStatus.CStatusClient client = Helper.GetClient();
            SiteMonitorE.Common.CurrentStatus[] statuses = client.GetStatus();

            // When several last-OK records share a URL, only the first one returned is kept and
            // the rest are skipped.
            Dictionary<string, CurrentStatus> dictLastOKs = new Dictionary<string, CurrentStatus>();
            CurrentStatus[] OKs = client.GetLastOKStatus();
            foreach (CurrentStatus c in OKs) {
                if (!dictLastOKs.ContainsKey(c.URL)) {
                    dictLastOKs.Add(c.URL, c);
                }
            }
            // The client is closed only after both status calls have returned.
            client.Close();

            // If no enabled site has a check dated in the current year or later, this 1970-01-01
            // value is what gets sent as the latest check.
            DateTime latestCheck = new DateTime(1970, 1, 1);

            int currentYear = DateTime.Now.Year;

            Statuses s = new Statuses();
            List<Response> wchart = new List<Response>();
            List<FailedSites> fs = new List<FailedSites>();

            foreach (CurrentStatus c in statuses) {
                if ( c.Enabled ) {

                    switch (c.wcr)
                    {

                        case SiteMonitorE.Common.WebCheckResult.OK: {
                                s.Ok++;
                                break; } //ok


                        case SiteMonitorE.Common.WebCheckResult.Failed: {
                                s.Failed++;
                                break;
                            } //failed/noconn

                        case SiteMonitorE.Common.WebCheckResult.NoMatch: {
                                s.NoMatch++;
                                break;
                            }//nomatch

                        case SiteMonitorE.Common.WebCheckResult.Timeout: {
                                s.Timeout++;
                                break;
                            }//timeout

                        // Counts NotChecked and any other result value not matched above.
                        default: { //NotChecked or NNE
                                s.None++;
                                break;
                            }
                    }

                      // Sites that were never checked are left off the response chart, but failing
                      // sites are charted with their recorded response time in milliseconds.
                      if (c.wcr != SiteMonitorE.Common.WebCheckResult.NotChecked) {
                      wchart.Add(new Response(c.FriendlyName, c.Response.TotalMilliseconds));
                      }

                      // Failed, NoMatch and Timeout sites are listed with their last check time
                      // and their last OK time, or "N/A" when the service returned no OK record
                      // for the URL.
                      if (c.wcr == SiteMonitorE.Common.WebCheckResult.Failed || c.wcr == SiteMonitorE.Common.WebCheckResult.NoMatch || c.wcr == SiteMonitorE.Common.WebCheckResult.Timeout) {

                          string lastOK = "N/A";
                          if (dictLastOKs.ContainsKey(c.URL)) {
                              lastOK = dictLastOKs[c.URL].LastCheck.ToString("G");
                          }

                          // The final flag is true for Failed and Timeout and false for NoMatch.
                          fs.Add(new FailedSites(c.FriendlyName, c.LastCheck.ToString("G"), lastOK, (c.wcr == WebCheckResult.Failed || c.wcr == WebCheckResult.Timeout)));
                      }

                      if (c.LastCheck > latestCheck) {

                        // A check dated in an earlier calendar year never becomes latestCheck,
                        // even when it is the newest timestamp seen.
                        if (c.LastCheck.Year >= currentYear) {
                            latestCheck = c.LastCheck;
                        }
                      }

                }

            } //foreach 

            StringBuilder sb = new StringBuilder();

            // Response entries are sorted by response time, descending, and cut to the first 36,
            // so the chart shows the slowest sites.
            object[] data = new object[] {s,wchart.OrderByDescending(x => x.Resp).Take(36).ToArray(), fs.ToArray(), latestCheck.ToString("G")};

            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.Serialize(data, sb);
            return sb.ToString();
        }

        /// <summary>
        /// One point of a host's response history, built by GetResponseData from a report line.
        /// </summary>
        public class ResponseData
        {
            public string DT { get; set; }
            public double TimeTaken { get; set; }

            public ResponseData(DateTime dt, double tt)
            {
                // The "dd HH:mm" format keeps only the day of the month and the 24-hour time, so a
                // check on the 5th at 14:07 becomes "05 14:07", and the month and year are
                // dropped.
                this.DT = dt.ToString("dd HH:mm");
                this.TimeTaken = tt;
            }
        }

        /// <summary>
        /// Serializes the message as a plain JSON string, the same shape that successful commands
        /// such as "OK" use.
        /// </summary>
        private string jsonError(string s) {
            StringBuilder sb = new StringBuilder();
            JavaScriptSerializer jss = new JavaScriptSerializer();
            jss.Serialize(s, sb);
            return sb.ToString();
        }
    }
}
