/*
 * Password-change page code that only declares the ChangePassword control field; its Page_Load
 * adds no logic.
 */
using System;
using System.Web;
using System.Web.UI;

namespace SiteMonitor.Account
{
    public class ChangePassword : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.ChangePassword ChangeUserPassword;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
