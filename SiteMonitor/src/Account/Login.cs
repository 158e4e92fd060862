/*
 * Sign-in page code. Page_Load carries ReturnUrl onto the register link. After sign-in,
 * LoginUserLoggedIn signs out accounts that are not approved and writes an audit line for approved
 * ones.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Diagnostics;

namespace SiteMonitor.Account
{
    public class Login : System.Web.UI.Page
    {
        const string _AuditCAT = "AuditLog";
        protected System.Web.UI.WebControls.HyperLink RegisterHyperLink;
        protected System.Web.UI.WebControls.Login LoginUser;

        protected void Page_Load(object sender, EventArgs e)
        {
            // UrlEncode stops a ReturnUrl that holds ? or & from splitting this query; with no
            // ReturnUrl the link ends in an empty value.
            RegisterHyperLink.NavigateUrl = "Register.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
        }

        // Login will only succeed if validated plus approved
        protected void LoginUserLoggedIn(Object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LoginUser.UserName))
            {
                return;
            }
            MembershipUser cUser = Membership.GetUser(LoginUser.UserName);
            if (cUser == null)
            {
                return;
            }
            if (!cUser.IsApproved)
            {
                // Removes the forms cookie just issued, so an unapproved account ends up signed
                // out at the site root.
                FormsAuthentication.SignOut();
                Response.Redirect(@"~/");
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(Request.UserHostAddress + "," + this.Page.User.Identity.Name + ",Action: Logged In Site " + LoginUser.UserName, _AuditCAT);
                // A return address elsewhere is not followed.
                string returnUrl = Request.QueryString["ReturnUrl"];
                // A local or missing ReturnUrl triggers no redirect here, which leaves the Login
                // control's own redirect in place.
                if (!string.IsNullOrEmpty(returnUrl) && !Helper.IsLocalUrl(returnUrl)) Response.Redirect(FormsAuthentication.DefaultUrl);
            }
        }
    }
}
