/*
 * Registration page code. Page_Load stops with an exception when the site config disables
 * registration, and keeps only a local return address. RegisterUser_CreatedUser then either signs
 * the new user in or marks the account unapproved and sends it to UserCreated.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Diagnostics;

namespace SiteMonitor.Account
{
    public class Register : System.Web.UI.Page
    {
        const string _AuditCAT = "AuditLog";
        protected System.Web.UI.WebControls.CreateUserWizard RegisterUser;
        protected System.Web.UI.WebControls.CreateUserWizardStep RegisterUserWizardStep;

        protected void Page_Load(object sender, EventArgs e)
        {
            SiteMaster mast = Master as SiteMaster;
            // If the master page is not a SiteMaster, the setting is not checked and registration
            // goes ahead.
            if (mast != null && !mast.GeneralSMConfig.AllowUserRegistration)
            {
                throw new ApplicationException("Invalid Operation! - Registration of Users disabled");
            }
            string returnUrl = Request.QueryString["ReturnUrl"];
            // Only a local ReturnUrl is kept; anything else leaves null, which the created-user
            // handler turns into the site root.
            RegisterUser.ContinueDestinationPageUrl = Helper.IsLocalUrl(returnUrl) ? returnUrl : null;
        }

        // Users registering from the local host are approved at once; all others need approval
        protected void RegisterUser_CreatedUser(object sender, EventArgs e)
        {
            bool needApprove = true;
            if (Helper.AllowLocal(Request.UserHostAddress, Master as SiteMaster))
            {
                needApprove = false;
            }
            if (needApprove)
            {
                // Clears approval so the new account cannot sign in until someone approves it
                // through ManageUsers act=1; the audit line uses - for the identity since nobody
                // is signed in.
                MembershipUser user = Membership.GetUser(RegisterUser.UserName);
                user.IsApproved = false;
                Membership.UpdateUser(user);
                System.Diagnostics.Trace.WriteLine(Request.UserHostAddress + ",-,Action: Register User" + RegisterUser.UserName, _AuditCAT);
                Response.Redirect("~/Account/UserCreated.aspx");
            }
            else
            {
                // User will be logged in and thats it
                FormsAuthentication.SetAuthCookie(RegisterUser.UserName, false /* createPersistentCookie */);
                string continueUrl = RegisterUser.ContinueDestinationPageUrl;
                if (String.IsNullOrEmpty(continueUrl))
                {
                    continueUrl = "~/";
                }
                Response.Redirect(continueUrl);
            }
        }
    }
}
