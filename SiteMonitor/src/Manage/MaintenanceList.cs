/*
 * Lists maintenance windows for editors and clients accepted by Helper.AllowLocal. It binds the
 * config service's array to a ListView with a DataPager and renders edit and delete links for each
 * row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SiteMonitor;
using SiteMonitorE.Common;
using System.Text;

namespace SiteMonitor.Manage
{
    public class MaintenanceList : System.Web.UI.Page
    {
        protected ListView ListView1;
        protected DataPager DataPagerListView1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Any failure, a service error included, is swallowed, leaving the list empty and
                // showing no message.
                try
                {
                    bool isValid = User.Identity.IsAuthenticated && User.IsInRole("editor");
                    if (Helper.AllowLocal(Request.UserHostAddress)) isValid = true;
                    if (isValid)
                    {
                        ListView1.Visible = true;
                        RefreshGrid();
                    }
                    else
                    {
                        Response.Redirect(@"~/unauthorized.aspx");
                    }
                }
                catch
                {

                }
            }
        }

        private void RefreshGrid()
        {
            SiteMonitorCConfig.CConfigClient proxy = Helper.GetConfigClient();
            MaintenanceConfig[] maintArray = proxy.GetMaintenanceConfig();
            ListView1.DataSource = maintArray;
            ListView1.DataBind();
            proxy.Close();
        }

        /// <summary>
        /// Rebinds before every render so the pager shows data after a page-change postback; the
        /// check repeats because postbacks skip Page_Load's first-load branch.
        /// </summary>
        protected void DataPagerListView1_PreRender(object sender, EventArgs e)
        {
            bool isValid = User.Identity.IsAuthenticated && User.IsInRole("editor");
            if (!isValid && !Helper.AllowLocal(Request.UserHostAddress)) { Response.Redirect(@"~/unauthorized.aspx"); return; }
            RefreshGrid();
        }

        /// <summary>
        /// Runs per row during binding. Eval reads the row's ID and builds edit and delete icon
        /// links that pass it as the id query value, which MaintenanceEdit and MaintenanceDelete
        /// read.
        /// </summary>
        protected void ActionsLabel_DataBinding(object sender, EventArgs e)
        {
            Literal ctrl = (Literal)sender;
            string id = this.Eval("ID").ToString();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"<div style=""min-width:40px;""><a href=""MaintenanceEdit.aspx?id={0}""><span class=""mif-pencil"" alt=""Edit"" title=""Edit""></span></a> ", id);
            sb.AppendFormat(@" &nbsp; <a href=""MaintenanceDelete.aspx?id={0}""><span class=""mif-bin"" alt=""Remove"" title=""Remove""></span></a></div>", id);
            ctrl.Text = sb.ToString();
        }
    }
}
