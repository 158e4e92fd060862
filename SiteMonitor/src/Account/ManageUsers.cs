/*
 * Lets a client that Helper.AllowLocal accepts manage membership users through query-string links,
 * then lists every user as an HTML table carrying those links. act picks the operation (1 approve
 * or unapprove, 2 delete, 3 editor role, 4 unlock), app names the user and de gives the yes/no
 * choice. A request only acts when its tk value equals the HttpOnly smeToken cookie, which the
 * page issues on the first visit and writes into every action link it renders. The action runs
 * before the list is read, so the table shows its effect.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Collections.Generic;
using System.Diagnostics;

using System.Text;
using System.ServiceModel;

using SiteMonitorE.Common;

namespace SiteMonitor.Account
{
    public class ManageUsers : System.Web.UI.Page
    {
        /// <summary>
        /// Trace category for audit lines; each line reads client address, current identity, then
        /// the action and user name.
        /// </summary>
        const string _AuditCAT = "AuditLog";
        protected System.Web.UI.WebControls.Literal userList;
        protected System.Web.UI.WebControls.Literal ltmessage;

        /// <summary>
        /// When AllowLocal rejects the client address the handler does nothing: no action runs and
        /// the user list is never built.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Ensure that call is made by definitive registered host, or localhost, or IP Address
            if (Helper.AllowLocal(Request.UserHostAddress))
            {
                // by definition, can only have access to this site from the monitoring host OR localhost
                // The page's own links carry this browser's token; a link from elsewhere lacks it.
                HttpCookie tokenCookie = Request.Cookies["smeToken"];
                string token = tokenCookie != null ? tokenCookie.Value : null;
                // A first visit, or a cleared cookie, gets a fresh token from 16 random bytes;
                // UrlTokenEncode gives 22 URL-safe characters plus a padding digit, 23 in all, so
                // it fits in a query string unescaped, and HttpOnly keeps page script from reading
                // it.
                if (string.IsNullOrEmpty(token))
                {
                    byte[] random = new byte[16];
                    using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider()) rng.GetBytes(random);
                    token = HttpServerUtility.UrlTokenEncode(random);
                    Response.Cookies.Add(new HttpCookie("smeToken", token) { HttpOnly = true });
                }
                try
                {
                    // An action runs only when tk equals the cookie token; a missing tk yields no
                    // action. Right after a new token is issued, links rendered earlier hold a
                    // different value, so that request only lists users.
                    string act = Request.QueryString["tk"] == token ? Request.QueryString["act"] : null;
                    if (!string.IsNullOrWhiteSpace(act)) {
                        string result = string.Empty;
                        // Each case reads the target name from app; an unknown act value matches
                        // no case and leaves result empty, so the message is blank.
                        switch (act)
                        {
                            case "1": // Approve/UnApprove Users
                                string appUser = Request.QueryString["app"];
                                if (string.IsNullOrWhiteSpace(appUser))
                                {
                                    break;
                                }
                                string decision = Request.QueryString["de"];
                                // FindUsersByName returns a collection; the indexer below then
                                // takes the entry keyed by exactly appUser.
                                MembershipUserCollection users = Membership.FindUsersByName(appUser);
                                if (users == null || users.Count <= 0)
                                {
                                    break;
                                }
                                MembershipUser user = users[appUser];
                                // de=1 approves; any other value, including a missing de,
                                // unapproves.
                                user.IsApproved = decision == "1";
                                Membership.UpdateUser(user);
                                result = @"User " + appUser + " has been approved!";
                                System.Diagnostics.Trace.WriteLine(Request.UserHostAddress + "," + this.Page.User.Identity.Name + ",Action: Approve User " + appUser, _AuditCAT);
                                break;
                            case "2": // Delete User
                                appUser = Request.QueryString["app"];
                                if (string.IsNullOrWhiteSpace(appUser))
                                {
                                    break;
                                }
                                // The true flag also removes the user's related membership data,
                                // such as role links.
                                Membership.DeleteUser(appUser, true);
                                result = @"User " + appUser + " has been deleted!";
                                System.Diagnostics.Trace.WriteLine(Request.UserHostAddress + "," + this.Page.User.Identity.Name + ",Action: Delete User " + appUser, _AuditCAT);
                                break;
                            // promote to - or remove from - editors.. this allows the ability to manage hosts
                            case "3": 
                                appUser = Request.QueryString["app"];
                                if (string.IsNullOrWhiteSpace(appUser))
                                {
                                    break;
                                }
                                decision = Request.QueryString["de"];
                                // de=1 adds the user to editor; any other value removes them from
                                // it.
                                if (decision == "1")
                                {
                                    // The editor role is created on first promotion, so
                                    // AddUserToRole has a role to add to.
                                    if (!Roles.RoleExists("editor")) Roles.CreateRole("editor");
                                    Roles.AddUserToRole(appUser, "editor");
                                    result = @"User " + appUser + " has been promoted to manage hosts!";
                                    System.Diagnostics.Trace.WriteLine(Request.UserHostAddress + "," + this.Page.User.Identity.Name + ",Action: Promote User " + appUser, _AuditCAT);
                                }
                                else
                                {
                                    Roles.RemoveUserFromRole(appUser, "editor");
                                    result = @"User " + appUser + " has been demoted from managing hosts!";
                                    System.Diagnostics.Trace.WriteLine(Request.UserHostAddress + "," + this.Page.User.Identity.Name + ",Action: Demote User " + appUser, _AuditCAT);
                                }
                                break;
                            // unlock user
                            case "4":
                                appUser = Request.QueryString["app"];
                                if (!string.IsNullOrWhiteSpace(appUser))
                                {
                                    // GetUser returns null for an unknown name; reading
                                    // IsLockedOut then throws, and the catch below reports it as
                                    // Unknown Error.
                                    MembershipUser user1 = Membership.GetUser(appUser);
                                    // Accounts that are not locked are left alone, so result stays
                                    // empty and the message is blank.
                                    if (user1.IsLockedOut)
                                    {
                                        user1.UnlockUser();
                                        result = @"User " + appUser + " has been unlocked!";
                                        System.Diagnostics.Trace.WriteLine(Request.UserHostAddress + "," + this.Page.User.Identity.Name + ",Action: Unlock User " + appUser, _AuditCAT);
                                    }
                                }
                                break;
                        }
                        // result contains the app parameter as sent, so it is HTML-encoded before
                        // display.
                        ltmessage.Text = HttpUtility.HtmlEncode(result);
                    }
                }
                catch(Exception ex)
                {
                    // A failing action ends here, but the user list below is still rebuilt.
                    ltmessage.Text = @"Unknown Error: " + HttpUtility.HtmlEncode(ex.Message);
                }
                // Refresh user list
                StringBuilder outS = new StringBuilder(2500);
                // The list is read after the action, so the table already reflects approval, role
                // or deletion changes made in this request.
                MembershipUserCollection alluser = Membership.GetAllUsers();
                if (alluser == null || alluser.Count <= 0)
                {
                    userList.Text = @"<p>No Users Defined! Users have to individually register via <i>Login...Register</i> to appear here.</p>";
                }
                else
                {
                    // Display List
                    outS.Append(@"<table class=""table striped hovered border bordered"">");
                    outS.AppendLine(@"<tr><th>Username</th><th>Email</th><th>Roles</th><th>Functions</td></tr>");
                    foreach (MembershipUser user in alluser)
                    {
                        // Name for the href query: URL-encoded first, then attribute-encoded; for
                        // example a b&c becomes a+b%26c.
                        string nameUrl = HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(user.UserName));
                        // Name for the confirm() text inside onclick: escaped as a JavaScript
                        // string first, then attribute-encoded, because the browser undoes the
                        // attribute encoding before running the script; an apostrophe becomes \'
                        // and survives both steps.
                        string nameJs = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(user.UserName));
                        outS.Append(@"<tr>");
                        outS.AppendFormat(@"<td>{0}</td>", HttpUtility.HtmlEncode(user.UserName));
                        outS.AppendFormat(@"<td>{0}</td>", HttpUtility.HtmlEncode(user.Email));
                        outS.Append(@"<td>");
                        // If not editor
                        if (!Roles.IsUserInRole(user.UserName, "editor"))
                        {
                            outS.AppendFormat(@" &nbsp; <a href=""ManageUsers.aspx?tk={2}&app={0}&act=3&de=1"" onclick=""return confirm('Are you sure to let user {1} manage hosts?')"" title=""Ability to edit and modify hosts to monitor and check."">[ Manage Hosts ]</a>", nameUrl, nameJs, token);
                        }
                        else
                        {
                            outS.AppendFormat(@" &nbsp; <a href=""ManageUsers.aspx?tk={2}&app={0}&act=3&de=0"" onclick=""return confirm('Are you sure to block user {1} from managing hosts?')"" title=""Read only account with view of checks only"">[ UnManage Hosts ]</a>", nameUrl, nameJs, token);
                        }
                        outS.Append(@"</td><td>");
                        // User operations
                        if (user.IsApproved)
                        {
                            // These format strings use no {1}, so null fills that slot; token goes
                            // into tk so the link passes the check above.
                            outS.AppendFormat(@" <a href='ManageUsers.aspx?tk={2}&app={0}&de=0&act=1' title='Unapprove Approve user and wont be allowed login'>[ UnApprove ]</a> ", nameUrl, null, token);
                        }
                        else
                        {
                            outS.AppendFormat(@" <a href='ManageUsers.aspx?tk={2}&app={0}&de=1&act=1' title='Approve user to allow login from different machines'>[ Approve ]</a>  ", nameUrl, null, token);
                        }
                        // Unlock links appear only for locked-out accounts, the only ones case 4
                        // acts on.
                        if (user.IsLockedOut)
                        {
                            outS.AppendFormat(@" &nbsp; <a href=""ManageUsers.aspx?tk={2}&app={0}&act=4"" onclick=""return confirm('Are you sure to unlock user {1}?')"" title=""UnLock"">[ Unlock ]</a>", nameUrl, nameJs, token);
                        }
                        outS.AppendFormat(@" &nbsp; <a href=""ManageUsers.aspx?tk={2}&app={0}&act=2"" onclick=""return confirm('Are you sure to delete user {1}?')"" title=""Delete User"">[ Delete ]</a>", nameUrl, nameJs, token);
                        outS.Append(@"</td>");
                        outS.AppendLine(@"</tr>");
                    }
                    outS.Append(@"</table>");
                    userList.Text = outS.ToString();
                }
            }
        }
    }
}
