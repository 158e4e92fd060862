extern alias web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using SiteMonitorE.Common;
using Xunit;

/// <summary>
/// A visitor of the served pages: keeps cookies and posts forms back with their hidden fields.
/// </summary>
public sealed class Browser
{
    public const string Root = "http://localhost:8090/SiteMonitor/";
    readonly CookieContainer cookies = new CookieContainer();
    public string Location;

    string send(string url, string form)
    {
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url.StartsWith("http") ? url : Root + url);
        req.CookieContainer = cookies;
        if (form != null)
        {
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            byte[] b = Encoding.UTF8.GetBytes(form);
            using (Stream s = req.GetRequestStream()) s.Write(b, 0, b.Length);
        }
        try
        {
            using (HttpWebResponse r = (HttpWebResponse)req.GetResponse())
            {
                Location = r.ResponseUri.AbsolutePath;
                return new StreamReader(r.GetResponseStream()).ReadToEnd();
            }
        }
        catch (WebException e) when (e.Response != null)
        {
            Location = e.Response.ResponseUri.AbsolutePath;
            return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
        }
    }

    public string Get(string url) { return send(url, null); }

    /// <summary>
    /// Posts the page's form: its hidden fields, the given fields (by the end of their names)
    /// and the button.
    /// </summary>
    public string Post(string url, string page, string button, params string[] fields)
    {
        StringBuilder form = new StringBuilder();
        foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            add(form, m.Groups[1].Value, HttpUtility.HtmlDecode(m.Groups[2].Value));
        add(form, name(page, button), "x");
        for (int i = 0; i < fields.Length; i += 2)
            add(form, name(page, fields[i]), fields[i + 1]);
        return send(url, form.ToString());
    }

    static string name(string page, string end)
    {
        return Regex.Match(page, "name=\"([^\"]*\\$" + Regex.Escape(end) + ")\"").Groups[1].Value;
    }

    static void add(StringBuilder form, string n, string v)
    {
        form.Append(form.Length > 0 ? "&" : "").Append(HttpUtility.UrlEncode(n)).Append('=').Append(HttpUtility.UrlEncode(v));
    }
}

[Collection("service")]
public class WebFrontEndTests
{
    readonly RunningService s;
    public WebFrontEndTests(RunningService s) { this.s = s; }

    [Fact]
    public void DashboardListsReportsForTheLocalHost()
    {
        Assert.True(TestUtil.WaitFor(() => File.Exists(Path.Combine(s.Logs, "Home.csv")), 30));
        Browser b = new Browser();
        string page = b.Get("Dashboard.aspx");
        Assert.Contains("<option value='Home'>Home</option>", page);
        Assert.True(web::SiteMonitor.Helper.AllowLocal("127.0.0.1"));
        Assert.False(web::SiteMonitor.Helper.AllowLocal("203.0.113.9"));
        Assert.False(web::SiteMonitor.Helper.AllowLocal("not an ip"));
    }

    [Fact]
    public void JsonData()
    {
        Assert.True(TestUtil.WaitFor(() => s.Activity().Contains("Check Completed."), 30));
        Browser b = new Browser();
        Assert.Equal("\"OK\"", b.Get("JSONdata.aspx?Option=Init"));
        string chart = b.Get("JSONdata.aspx?Option=GetChartData");
        Assert.Matches("^\\[\\{\"Ok\":[1-9]", chart);
        Assert.Contains("\"Name\":\"Home\"", chart);
        Assert.Contains("\"Name\":\"Shop\",\"LastOK\":\"N/A\"", chart);
        Assert.StartsWith("[{\"DT\":", b.Get("JSONdata.aspx?Option=GetResponseData&Host=Home"));
        Assert.Equal("\"Host not found!\"", b.Get("JSONdata.aspx?Option=GetResponseData&Host=Nowhere"));
        Assert.Contains("\"Home\"", b.Get("JSONdata.aspx?Option=GetHosts"));
        Assert.Equal("\"OK\"", b.Get("JSONdata.aspx?Option=SetResponseChartSetting&Num=2&Host=Home"));
        Assert.Equal("\"Home\"", b.Get("JSONdata.aspx?Option=GetResponseChartSetting&Num=2"));
        Assert.Equal("null", new Browser().Get("JSONdata.aspx?Option=GetResponseChartSetting&Num=2"));
        Assert.Contains("{\"Name\":\"Shop\",\"WCR\":" + (int)WebCheckResult.FAILED + "}", b.Get("JSONdata.aspx?Option=GetGroups"));
        Assert.Equal("\"all good\"", b.Get("JSONdata.aspx?Option=GetLastContent&Url=" + HttpUtility.UrlEncode(s.Web.Url + "ok")));
        Assert.Equal("\"Not Available\"", b.Get("JSONdata.aspx?Option=GetLastContent&Url=none"));
        Assert.Equal("\"Invalid Command\"", b.Get("JSONdata.aspx?Option=Nothing"));
    }

    [Fact]
    public void MaintenanceWindowsAreAddedEditedAndDeleted()
    {
        Browser b = new Browser();
        string page = b.Get("Manage/MaintenanceAdd.aspx");
        string[] window = { "TxtBoxName", "Upgrade", "TxtBoxDesc", "new version", "DDLGroup", "Shop", "dtStart", "1 Jan 2030",
            "dtStartTime", "00:00:00", "dtEnd", "2 Jan 2030", "dtEndTime", "23:59:59", "appliesMonday", "on" };
        string bad = b.Post("Manage/MaintenanceAdd.aspx", page, "Submit", window.Select(v => v == "1 Jan 2030" ? "someday" : v).ToArray());
        Assert.Contains("DateTime not recognized", bad);
        bad = b.Post("Manage/MaintenanceAdd.aspx", page, "Submit", window.Concat(new[] { "cBoxApplySpecificTimeOnly", "on", "dtTimeStart", "10:00:00", "dtTimeEnd", "09:00:00" }).ToArray());
        Assert.Contains("Time Start cannot be greater than Time End", bad);

        string list = b.Post("Manage/MaintenanceAdd.aspx", page, "Submit", window);
        Assert.EndsWith("/Manage/MaintenanceList.aspx", b.Location);
        Assert.Contains("Upgrade", list);
        string id = Regex.Match(list, "MaintenanceEdit.aspx\\?id=([0-9a-f-]+)").Groups[1].Value;

        page = b.Get("Manage/MaintenanceEdit.aspx?id=" + id);
        Assert.Contains("value=\"1 Jan 2030\"", page);
        list = b.Post("Manage/MaintenanceEdit.aspx?id=" + id, page, "Submit", window.Select(v => v == "Upgrade" ? "Upgrade 2" : v).ToArray());
        Assert.Contains("Upgrade 2", list);

        page = b.Get("Manage/MaintenanceDelete.aspx?id=" + id);
        list = b.Post("Manage/MaintenanceDelete.aspx?id=" + id, page, "btnOK");
        Assert.EndsWith("/Manage/MaintenanceList.aspx", b.Location);
        Assert.DoesNotContain("Upgrade", list);
    }

    [Fact]
    public void AccountsRegisterLogInChangePasswordAndAreManaged()
    {
        string user = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Browser b = new Browser();
        string page = b.Get("Account/Register.aspx");
        page = b.Post("Account/Register.aspx", page, "StepNextButtonButton", "UserName", user, "Password", "secret1", "ConfirmPassword", "secret1", "Email", user + "@example.com");
        Assert.Contains(user, page);

        page = b.Get("Account/ChangePassword.aspx");
        page = b.Post("Account/ChangePassword.aspx", page, "ChangePasswordPushButton", "CurrentPassword", "secret1", "NewPassword", "secret2", "ConfirmNewPassword", "secret2");
        Assert.Contains("Your password has been changed", page);

        Browser other = new Browser();
        page = other.Get("Account/Login.aspx");
        page = other.Post("Account/Login.aspx", page, "LoginButton", "UserName", user, "Password", "secret2");
        Assert.EndsWith("/SiteMonitor/Default.aspx", other.Location);
        Assert.Contains("<h2>SiteMonitor Enterprise</h2>", page);
        Assert.Contains(user, page);

        Browser admin = new Browser();
        Assert.Contains("[ UnManage Hosts ]", admin.Get("Account/ManageUsers.aspx?app=" + user + "&act=3&de=1"));
        admin.Get("Account/ManageUsers.aspx?app=" + user + "&act=1&de=0");
        Assert.Contains("app=" + user + "&de=1&act=1", admin.Get("Account/ManageUsers.aspx"));
        Browser refused = new Browser();
        page = refused.Get("Account/Login.aspx");
        page = refused.Post("Account/Login.aspx", page, "LoginButton", "UserName", user, "Password", "secret2");
        Assert.DoesNotContain(user, refused.Get("Default.aspx"));

        Assert.DoesNotContain("<td>" + user + "</td>", admin.Get("Account/ManageUsers.aspx?app=" + user + "&act=2"));

        SiteMonitorEnterprise.CConfig cfg = new SiteMonitorEnterprise.CConfig();
        cfg.Start(s.Root);
        GeneralConfig g = cfg.GetGeneralConfig();
        g.AllowUserRegistration = false;
        cfg.SetGeneralConfig(g);
        try { Assert.Contains("Registration of Users disabled", new Browser().Get("Account/Register.aspx")); }
        finally { g.AllowUserRegistration = true; cfg.SetGeneralConfig(g); }
    }

    [Fact]
    public void AboutShowsTheVersion()
    {
        Assert.Contains("Version: 4.00", new Browser().Get("About.aspx"));
    }
}
