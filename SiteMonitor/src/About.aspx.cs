/*
 * Sets the About page's version label on every load, formatting the number 4.0 with the current
 * culture's fixed-point "F" format.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SiteMonitor
{
    public partial class About : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            lbVersion.Text = "Version: " + 4.0.ToString("F");
        }
    }
}
