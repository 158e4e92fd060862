/*
 * Page class whose Page_Load is empty and does nothing.
 */
using System;
using System.Web;
using System.Web.UI;

namespace SiteMonitor.Account
{
    public class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
