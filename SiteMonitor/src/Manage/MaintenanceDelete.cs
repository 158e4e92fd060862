/*
 * Confirms and deletes one maintenance window. On first load Page_Load stores the id query value
 * in ViewState. btnOK_Click later reads it back and asks the config service to delete that window,
 * returning to the list on success.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using SiteMonitorE;
using SiteMonitorE.Common;
using SiteMonitor;


namespace SiteMonitor.Manage
{
    public class MaintenanceDelete : System.Web.UI.Page
    {
        protected Button btnOK;
        protected Literal msgLit;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Response.Redirect ends the request by throwing ThreadAbortException; the first
                // catch lets it pass quietly so the general catch does not redirect again.
                try
                {
                    bool isValid = User.Identity.IsAuthenticated && User.IsInRole("editor");
                    if (Helper.AllowLocal(Request.UserHostAddress)) isValid = true;
                    if (isValid)
                    {
                        string id = Request.QueryString["id"];
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            ViewState["MaintID"] = id;
                        }
                        else
                        {
                            // With no id there is nothing to delete, so the client goes back to
                            // the list.
                            Response.Redirect(@"~/Manage/MaintenanceList.aspx");
                        }
                    }
                    else
                    {
                        Response.Redirect(@"~/unauthorized.aspx");
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch
                {
                    Response.Redirect(@"~/unauthorized.aspx");
                }
            }
        }

        protected void btnOK_Click(object sender, EventArgs e)
        {
            bool isValid = User.Identity.IsAuthenticated && User.IsInRole("editor");
            // Checked again because the first-load check does not run on the button's postback.
            if (!isValid && !Helper.AllowLocal(Request.UserHostAddress)) { Response.Redirect(@"~/unauthorized.aspx"); return; }
            // A missing id in ViewState makes the click do nothing.
            string id = ViewState["MaintID"] as string;
            if (!string.IsNullOrWhiteSpace(id))
            {
                SiteMonitorCConfig.CConfigClient proxy = Helper.GetConfigClient();
                bool ret = proxy.DeleteMaintenanceConfig(id);
                proxy.Close();
                if (ret) Response.Redirect(@"~/Manage/MaintenanceList.aspx");
                else msgLit.Text = @"<p>Failed to Delete Maintenance Window</p>";
            }
            
        }
    }
}
