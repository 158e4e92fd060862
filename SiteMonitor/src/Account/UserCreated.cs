/*
 * Page class whose Page_Load is empty, so it adds no behaviour.
 */
using System;
using System.Web;
using System.Web.UI;

namespace SiteMonitor.Account
{
    public class UserCreated : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
