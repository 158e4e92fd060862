/*
 * Form for creating a maintenance window for a host group. On first load only, Page_Load sets
 * defaults (all days ticked, whole-day times, no specific hours) and fills the group list from the
 * URL data service. Submit_Click builds a MaintenanceConfig from the form, validates the dates and
 * the optional daily hours, and hands it to the config service's AddMaintenanceWindow. Both
 * methods admit editors and clients that Helper.AllowLocal accepts; others go to the unauthorized
 * page.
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
    public class MaintenanceAdd : System.Web.UI.Page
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
            // Cleared on every request so an earlier error does not linger after a postback.
            ltmsg.Text = string.Empty;
            if (!IsPostBack)
            {
                appliesMonday.Checked = true;
                appliesTuesday.Checked = true;
                appliesWednesday.Checked = true;
                appliesThursday.Checked = true;
                appliesFriday.Checked = true;
                appliesSaturday.Checked = true;
                appliesSunday.Checked = true;
                dtStartTime.Text = "00:00:00";
                dtEndTime.Text = "23:59:59";
                TxtBoxName.Text = "Maintenance Window";
                cBoxApplySpecificTimeOnly.Checked = false;
                // The hour boxes start disabled, matching the unticked specific-time box.
                dtTimeStart.Enabled = false;
                dtTimeEnd.Enabled = false;
                try
                {
                    bool isValid = User.Identity.IsAuthenticated && User.IsInRole("editor");
                    // A client accepted by AllowLocal passes even without signing in.
                    if (Helper.AllowLocal(Request.UserHostAddress)) isValid = true;
                    if (isValid)
                    {
                        SiteMonitorCUrlDS.CUrlDSClient proxy = Helper.GetUrlDSClient();
                        string[] groups = proxy.GetAllGroups();
                        DDLGroup.DataSource = groups;
                        DDLGroup.DataBind();
                        proxy.Close();
                    }
                    else
                    {
                        Response.Redirect(@"~/unauthorized.aspx");
                    }
                }
                catch
                {
                    // Any failure, including the group service call, also sends the client to the
                    // unauthorized page.
                    Response.Redirect(@"~/unauthorized.aspx");
                }
            }
        }

        protected void Submit_Click(object sender, EventArgs e)
        {
            bool isValid = User.Identity.IsAuthenticated && User.IsInRole("editor");
            // Checked again because postbacks skip the check in Page_Load's first-load branch.
            if (!isValid && !Helper.AllowLocal(Request.UserHostAddress)) { Response.Redirect(@"~/unauthorized.aspx"); return; }
            ltmsg.Text = string.Empty;

            MaintenanceConfig maint = new MaintenanceConfig();
            // Each new window gets a fresh GUID string as its ID, which MaintenanceEdit and
            // MaintenanceDelete later pass back.
            maint.ID = Guid.NewGuid().ToString();
            maint.AppliesToMonday = appliesMonday.Checked;
            maint.AppliesToTuesday = appliesTuesday.Checked;
            maint.AppliesToWednesday = appliesWednesday.Checked;
            maint.AppliesToThursday = appliesThursday.Checked;
            maint.AppliesToFriday = appliesFriday.Checked;
            maint.AppliesToSaturday = appliesSaturday.Checked;
            maint.AppliesToSunday = appliesSunday.Checked;
            maint.Name = TxtBoxName.Text;
            maint.Desc = TxtBoxDesc.Text;
            maint.SetBy = User.Identity.Name;
            maint.Group = DDLGroup.SelectedValue;
            maint.CheckButNoNotif = cBoxCheckNoNotify.Checked;
            try 
            { 
                maint.LastModify = DateTime.Now;
                // Date and time boxes are joined with a space and parsed in the server's culture;
                // any parse failure stops with a message.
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
                    // 00:00:00 is kept for the no-specific-hours case, which stores both times as
                    // the same fixed midnight; MaintenanceEdit reads a pair of non-midnight times
                    // as specific hours.
                    if (dtTimeStart.Text == "00:00:00" || dtTimeEnd.Text == "00:00:00")
                    {
                        ltmsg.Text = @"<p class=""fg-red"">Time Start or End cannot be 00:00:00</p>";
                        return;
                    }
                    // Parsing a bare time gives today's date at that time, so the check below
                    // compares only times of day: 22:00:00 to 02:00:00 is refused as start greater
                    // than end.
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
            // The service answers true on success; on false the form stays up with an error.
            bool ret = proxy.AddMaintenanceWindow(maint);
            proxy.Close();
            if (ret) Response.Redirect(@"~/Manage/MaintenanceList.aspx");
            else ltmsg.Text = @"<p class=""fg-red"">Failed to Add Maintenance Window</p>";
        }
    }
}
