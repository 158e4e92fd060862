/*
 * Plain public-field classes that GetChartData fills and JavaScriptSerializer turns into JSON:
 * counts per check result, name and response-time pairs for the chart, and rows for failing sites.
 */
using System.Web;

namespace SiteMonitor
{
    public class Statuses
    {
        
        public int Ok;
        public int Failed;
        public int NoMatch;
        public int None;
        public int Timeout;

    }

    public class Response
    {
        public string Name;
        /// <summary>
        /// Response time in milliseconds; GetChartData sorts on this field.
        /// </summary>
        public double Resp;

        public Response(string n, double r)
        {
            this.Name = n;
            this.Resp = r;
        }
    }

    public class FailedSites
    {
        public string Name;
        public string LastOK;
        public string LastCheck;
        /// <summary>
        /// True for Failed or Timeout and false for NoMatch, as GetChartData sets it.
        /// </summary>
        public bool Failed;

        public FailedSites(string n, string dtlastCheck, string dtlastOK, bool f)
        {
            this.Name = n;
            this.LastCheck = dtlastCheck;
            this.LastOK = dtlastOK;
            this.Failed = f;
        }
    }

}
