/*
 * Form for changing an existing maintenance window. On first load Page_Load takes id from the
 * query and keeps it in ViewState, then fills the group list. It fetches the window from the
 * config service and copies its fields into the controls. Submit_Click rebuilds a
 * MaintenanceConfig under the same id, applies the same checks as MaintenanceAdd and calls
 * UpdateMaintenanceConfig. Dates are written as d MMM yyyy and times as HH:mm:ss, so the
 * DateTime.Parse in Submit_Click can read them back. Editors and clients accepted by AllowLocal
 * may use it; others go to the unauthorized page.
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
    public class MaintenanceEdit : System.Web.UI.Page
    {
        protected TextBox TxtBoxName;
        protected TextBox TxtBoxDesc;
        protected DropDownList DDLGroup;
        protected TextBox dtStart;
        protected TextBox dtStartTime;
        protected TextBox dtEnd;
        protected TextBox dtEndTime;
        protected CheckBox cBoxCheckNoNotify;
        protected CheckBox appliesMonday;
        protected CheckBox appliesTuesday;
        protected CheckBox appliesWednesday;
        protected CheckBox appliesThursday;
        protected CheckBox appliesFriday;
        protected CheckBox appliesSaturday;
        protected CheckBox appliesSunday;
        protected CheckBox cBoxApplySpecificTimeOnly;
        protected TextBox dtTimeStart;
        protected TextBox dtTimeEnd;
        protected Button Submit;
        protected Literal ltmsg;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Cleared each request so an old error does not survive a postback.
            ltmsg.Text = string.Empty;
            if (!IsPostBack)
            {
                // These are defaults only; once the window loads, the values below replace them.
                appliesMonday.Checked = true;
                appliesTuesday.Checked = true;
                appliesWednesday.Checked = true;
                appliesThursday.Checked = true;
                appliesFriday.Checked = true;
                appliesSaturday.Checked = true;
                appliesSunday.Checked = true;
                dtStartTime.Text = "00:00";
                dtEndTime.Text = "23:59";
                // Response.Redirect throws ThreadAbortException to end the request; the first
                // catch below swallows it, while other failures show their message in ltmsg.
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
                            // The redirect ends the request, so the lookup below never runs with a
                            // missing id.
                            Response.Redirect(@"~/Manage/MaintenanceList.aspx");
                        }
                        SiteMonitorCUrlDS.CUrlDSClient proxy = Helper.GetUrlDSClient();
                        string[] groups = proxy.GetAllGroups();
                        DDLGroup.DataSource = groups;
                        DDLGroup.DataBind();
                        proxy.Close();
                        SiteMonitorCConfig.CConfigClient cli = Helper.GetConfigClient();
                        // Fetched by the id from the query; the fields below copy it one to one
                        // into the form.
                        MaintenanceConfig maint = cli.GetMaintenanceWindow(id);
                        appliesMonday.Checked = maint.AppliesToMonday;
                        appliesTuesday.Checked = maint.AppliesToTuesday;
                        appliesWednesday.Checked = maint.AppliesToWednesday;
                        appliesThursday.Checked = maint.AppliesToThursday;
                        appliesFriday.Checked = maint.AppliesToFriday;
                        appliesSaturday.Checked = maint.AppliesToSaturday;
                        appliesSunday.Checked = maint.AppliesToSunday;
                        TxtBoxName.Text = maint.Name;
                        TxtBoxDesc.Text = maint.Desc;
                        // A stored group that is not in the fetched list makes this assignment
                        // throw, and the error is shown instead of the filled form.
                        DDLGroup.SelectedValue = maint.Group;
                        cBoxCheckNoNotify.Checked = maint.CheckButNoNotif;
                        // Written as day, abbreviated month and year, with HH:mm:ss in the time
                        // boxes, so Submit_Click can join them with a space into a parseable
                        // value.
                        dtEnd.Text = maint.WindowEnd.ToString("d MMM yyyy");
                        dtStart.Text = maint.WindowStart.ToString("d MMM yyyy");
                        dtEndTime.Text = maint.WindowEnd.ToString("HH:mm:ss");
                        dtStartTime.Text = maint.WindowStart.ToString("HH:mm:ss");
                        // Follows MaintenanceAdd's convention: both times away from midnight mean
                        // specific daily hours; otherwise the box is unticked and both show
                        // 00:00:00.
                        if (maint.TimeStart.ToString("HH:mm:ss") != "00:00:00" && maint.TimeEnd.ToString("HH:mm:ss") != "00:00:00")
                        {
                            dtTimeStart.Text = maint.TimeStart.ToString("HH:mm:ss");
                            dtTimeEnd.Text = maint.TimeEnd.ToString("HH:mm:ss");
                            dtTimeStart.Enabled = true;
                            dtTimeEnd.Enabled = true;
                            cBoxApplySpecificTimeOnly.Checked = true;
                        }
                        else
                        {
                            cBoxApplySpecificTimeOnly.Checked = false;
                            dtTimeStart.Enabled = false;
                            dtTimeEnd.Enabled = false;
                            dtTimeStart.Text = "00:00:00";
                            dtTimeEnd.Text = "00:00:00";
                        }

                        cli.Close();
                    }
                    else
                    {
                        Response.Redirect(@"~/unauthorized.aspx");
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    ltmsg.Text = @"<p class=""fg-red"">" + HttpUtility.HtmlEncode(ex.Message) + "</p>";
                }
            }
        }

        protected void Submit_Click(object sender, EventArgs e)
        {
            bool isValid = User.Identity.IsAuthenticated && User.IsInRole("editor");
            // Checked again on the postback, which skips Page_Load's first-load branch.
            if (!isValid && !Helper.AllowLocal(Request.UserHostAddress)) { Response.Redirect(@"~/unauthorized.aspx"); return; }
            string id = ViewState["MaintID"] as string;
            // Without a stored id the click does nothing.
            if (!string.IsNullOrWhiteSpace(id))
            {
                ltmsg.Text = string.Empty;

                MaintenanceConfig maint = new MaintenanceConfig();
                // The stored id names the window that UpdateMaintenanceConfig is to change.
                maint.ID = id;
                maint.AppliesToMonday = appliesMonday.Checked;
                maint.AppliesToTuesday = appliesTuesday.Checked;
                maint.AppliesToWednesday = appliesWednesday.Checked;
                maint.AppliesToThursday = appliesThursday.Checked;
                maint.AppliesToFriday = appliesFriday.Checked;
                maint.AppliesToSaturday = appliesSaturday.Checked;
                maint.AppliesToSunday = appliesSunday.Checked;
                maint.Name = TxtBoxName.Text;
                maint.Desc = TxtBoxDesc.Text;
                // SetBy and LastModify record the editor and the time of this save, not the
                // original creator.
                maint.SetBy = User.Identity.Name;
                maint.Group = DDLGroup.SelectedValue;
                maint.CheckButNoNotif = cBoxCheckNoNotify.Checked;
                try
                {
                    maint.LastModify = DateTime.Now;
                    // Parsed in the server's culture, which reads back the d MMM yyyy form written
                    // on load; a failure stops with a message.
                    maint.WindowStart = DateTime.Parse(dtStart.Text + " " + dtStartTime.Text);
                    maint.WindowEnd = DateTime.Parse(dtEnd.Text + " " + dtEndTime.Text);
                }
                catch
                {
                    ltmsg.Text = @"<p class=""fg-red"">DateTime not recognized</p>";
                    return;
                }
                try
                {
                    if (cBoxApplySpecificTimeOnly.Checked)
                    {
                        // Same rule as MaintenanceAdd: 00:00:00 is reserved for no specific hours,
                        // and a start after the end, such as 22:00:00 to 02:00:00, is refused.
                        if (dtTimeStart.Text == "00:00:00" || dtTimeEnd.Text == "00:00:00")
                        {
                            ltmsg.Text = @"<p class=""fg-red"">Time Start or End cannot be 00:00:00</p>";
                            return;
                        }
                        maint.TimeStart = DateTime.Parse(dtTimeStart.Text);
                        maint.TimeEnd = DateTime.Parse(dtTimeEnd.Text);
                        if (maint.TimeStart > maint.TimeEnd)
                        {
                            ltmsg.Text = @"<p class=""fg-red"">Time Start cannot be greater than Time End</p>";
                            return;
                        }
                    }
                    else
                    {
                        // No specific hours: both times are stored as the same fixed midnight,
                        // which Page_Load reads back as an unticked box.
                        maint.TimeStart = new DateTime(2000, 1, 1, 0, 0, 0);
                        maint.TimeEnd = new DateTime(2000, 1, 1, 0, 0, 0);
                    }
                }
                catch
                {
                    ltmsg.Text = @"<p class=""fg-red"">Time Start or End not recognized</p>";
                    return;
                }
                SiteMonitorCConfig.CConfigClient proxy = Helper.GetConfigClient();
                bool ret = proxy.UpdateMaintenanceConfig(maint);
                proxy.Close();
                // Returns to the list on success; on false the form stays up with an error
                // message.
                if (ret) Response.Redirect(@"~/Manage/MaintenanceList.aspx");
                else ltmsg.Text = @"<p class=""fg-red"">Failed to Update Maintenance Window</p>";
            }
        }
    }
}
