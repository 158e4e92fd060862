/*
 * Serves the dashboard only to callers that Helper.AllowLocal accepts for their address or to
 * authenticated users, and redirects everyone else to the unauthorized page. On the first,
 * non-postback load it asks the status service for the available report names and renders each one
 * as an HTML option element.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

namespace SiteMonitor
{
    public partial class Dashboard : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            bool allowAccess = false;

            if (Helper.AllowLocal(Request.UserHostAddress, Master as SiteMaster))
            {
                allowAccess = true;
            }
            else
            {
                if (User.Identity.IsAuthenticated) { allowAccess = true; }
            }
            if (!allowAccess) {
                Response.Redirect("~/unauthorized.aspx");
                return;
            }

            if (!IsPostBack)
            {
                StringBuilder sb = new StringBuilder();


                SiteMonitorCStatus.CStatusClient client = Helper.GetClient();
                string[] reports = client.GetReportsAvailable();
                // The client is closed as soon as the names arrive, because the loop below only
                // needs the returned array.
                client.Close();

                foreach (string r in reports)
                {
                    // Replace removes every ".csv" occurrence, not just a trailing one, so
                    // "web1.csv" becomes "web1" for both the value and the text, and HtmlEncode
                    // keeps quotes out of the single-quoted attribute.
                    sb.AppendFormat("<option value='{0}'>{0}</option>", HttpUtility.HtmlEncode(r.Replace(".csv", String.Empty)));
                }

                selectHostsLiteral.Text = sb.ToString();
            }
        }

    }
}
