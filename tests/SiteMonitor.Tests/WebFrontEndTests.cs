/*
 * Drives the SiteMonitor web front end over HTTP against one running service shared by the
 * "service" test collection. Browser keeps cookies and posts WebForms pages back with their hidden
 * fields. A test therefore fetches a page and then posts that page's text back with field values
 * and a button. Location records where the last response ended after redirects. When Netns is set,
 * Browser sends its requests through curl inside a network namespace that OtherMachine creates and
 * joins to the host by a veth pair. The server then sees the requests coming from another address.
 */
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
    /// <summary>
    /// Relative URLs passed to Get and Post are resolved against this root.
    /// </summary>
    public const string Root = "http://localhost:8090/SiteMonitor/";
    readonly CookieContainer cookies = new CookieContainer();
    /// <summary>
    /// Path of the final URL of the last request, after any redirects were followed.
    /// </summary>
    public string Location;
    /// <summary>A visitor from another machine: its requests leave from this network namespace.</summary>
    public string Netns;
    /// <summary>
    /// Cookie file that curl both reads and writes, so a namespaced visitor keeps its session from
    /// one call to the next.
    /// </summary>
    readonly string jar = Path.GetTempFileName();

    string send(string url, string form)
    {
        // Inside the namespace the host is reached at HostAddress over the veth pair, so localhost
        // in the root is swapped for that address.
        if (Netns != null) return curl(url.StartsWith("http") ? url : Root.Replace("localhost", OtherMachine.HostAddress) + url, form);
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url.StartsWith("http") ? url : Root + url);
        req.CookieContainer = cookies;
        // A non-null form turns the request into a URL-encoded POST; a null form leaves it a GET.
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
            // Error statuses still return their page, so a test can read the error body and the
            // path where the request ended.
            Location = e.Response.ResponseUri.AbsolutePath;
            return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
        }
    }

    string curl(string url, string form)
    {
        // -L follows redirects, and -b and -c share the jar file. --data-binary @- reads the form
        // body from standard input, and -w appends a newline and the final URL after the body.
        var psi = new System.Diagnostics.ProcessStartInfo("ip", "netns exec " + Netns + " curl -s -L -b " + jar + " -c " + jar
            + (form != null ? " --data-binary @-" : "") + " -w \"\n%{url_effective}\" " + url)
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
        {
            // Input is closed in every case, so curl reading a body from standard input reaches
            // its end.
            p.StandardInput.Write(form ?? "");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // The text after the last newline is the URL written by -w; everything before it is
            // the page body.
            int last = output.LastIndexOf('\n');
            Location = new Uri(output.Substring(last + 1)).AbsolutePath;
            return output.Substring(0, last);
        }
    }

    public string Get(string url) { return send(url, null); }

    /// <summary>The link that ManageUsers shows for this user and action.</summary>
    public static string Link(string page, string user, string action)
    {
        // Takes the first ManageUsers link whose query has app=user followed by the action,
        // allowing other parameters before app. The user name is used in the pattern without
        // escaping. With no match the result is just "Account/".
        return "Account/" + Regex.Match(page, "ManageUsers\\.aspx\\?[^'\"]*app=" + user + "&" + Regex.Escape(action)).Value;
    }

    /// <summary>
    /// Posts the page's form: its hidden fields, the given fields (by the end of their names)
    /// and the button.
    /// </summary>
    public string Post(string url, string page, string button, params string[] fields)
    {
        StringBuilder form = new StringBuilder();
        // Hidden inputs are matched only when their attributes come in the order type, name, id,
        // value. Their HTML-encoded values are decoded here and URL-encoded again by add.
        foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            add(form, m.Groups[1].Value, HttpUtility.HtmlDecode(m.Groups[2].Value));
        // The button is posted with the value "x"; the presence of its name in the form is what
        // tells the page which button was pressed.
        add(form, name(page, button), "x");
        // fields alternates a name ending and a value, so an odd count throws when the last value
        // is read.
        for (int i = 0; i < fields.Length; i += 2)
            add(form, name(page, fields[i]), fields[i + 1]);
        return send(url, form.ToString());
    }

    static string name(string page, string end)
    {
        // Server control names carry a prefix ending in "$", so "UserName" finds a name such as
        // "...$UserName". With no match the name is empty and the value is posted under an empty
        // key.
        return Regex.Match(page, "name=\"([^\"]*\\$" + Regex.Escape(end) + ")\"").Groups[1].Value;
    }

    static void add(StringBuilder form, string n, string v)
    {
        form.Append(form.Length > 0 ? "&" : "").Append(HttpUtility.UrlEncode(n)).Append('=').Append(HttpUtility.UrlEncode(v));
    }
}

/// <summary>
/// Another machine: a network namespace joined to this one by a veth pair.
/// </summary>
public sealed class OtherMachine : IDisposable
{
    public const string Name = "smtest", HostAddress = "10.213.0.1";

    static void ip(string args, bool check = true)
    {
        System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardError = true });
        // Standard error is read to its end before waiting, so a full pipe cannot keep the child
        // process from exiting.
        string error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (check && p.ExitCode != 0) throw new InvalidOperationException("ip " + args + ": " + error);
    }

    public OtherMachine()
    {
        // A namespace and link left over from an unfinished run are removed first. That cleanup
        // ignores failures, since they may not exist.
        Dispose();
        ip("netns add " + Name);
        // The veth pair is created first. Then one end moves into the namespace, and each end gets
        // its address and is brought up.
        ip("link add smh0 type veth peer name smv0");
        ip("link set smv0 netns " + Name);
        ip("addr add " + HostAddress + "/30 dev smh0");
        ip("link set smh0 up");
        ip("netns exec " + Name + " ip addr add 10.213.0.2/30 dev smv0");
        ip("netns exec " + Name + " ip link set smv0 up");
    }

    public void Dispose()
    {
        // Failures are ignored so that disposing also works after a setup that stopped part way.
        ip("link del smh0", false);
        ip("netns del " + Name, false);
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
        // Home.csv appearing shows that at least one check of Home was logged, and the dashboard
        // lists Home from that report.
        Assert.True(TestUtil.WaitFor(() => File.Exists(Path.Combine(s.Logs, "Home.csv")), 30));
        Browser b = new Browser();
        string page = b.Get("Dashboard.aspx");
        Assert.Contains("<option value='Home'>Home</option>", page);
        // AllowLocal accepts the loopback address and rejects both an outside address and text
        // that is not an address.
        Assert.True(web::SiteMonitor.Helper.AllowLocal("127.0.0.1"));
        Assert.False(web::SiteMonitor.Helper.AllowLocal("203.0.113.9"));
        Assert.False(web::SiteMonitor.Helper.AllowLocal("not an ip"));
    }

    [Fact]
    public void JsonData()
    {
        // Waiting for a completed check means chart, group and content data exist before they are
        // requested.
        Assert.True(TestUtil.WaitFor(() => s.Activity().Contains("Check Completed."), 30));
        Browser b = new Browser();
        Assert.Equal("\"OK\"", b.Get("JSONdata.aspx?Option=Init"));
        string chart = b.Get("JSONdata.aspx?Option=GetChartData");
        Assert.Matches("^\\[\\{\"Ok\":[1-9]", chart);
        Assert.Contains("\"Name\":\"Home\"", chart);
        // Shop has never been OK, so its LastOK reads N/A.
        Assert.Contains("\"Name\":\"Shop\",\"LastOK\":\"N/A\"", chart);
        Assert.StartsWith("[{\"DT\":", b.Get("JSONdata.aspx?Option=GetResponseData&Host=Home"));
        Assert.Equal("\"Host not found!\"", b.Get("JSONdata.aspx?Option=GetResponseData&Host=Nowhere"));
        Assert.Contains("\"Home\"", b.Get("JSONdata.aspx?Option=GetHosts"));
        Assert.Equal("\"OK\"", b.Get("JSONdata.aspx?Option=SetResponseChartSetting&Num=2&Host=Home"));
        Assert.Equal("\"Home\"", b.Get("JSONdata.aspx?Option=GetResponseChartSetting&Num=2"));
        // The setting saved above belongs to b's session, so a fresh Browser without b's cookies
        // reads null.
        Assert.Equal("null", new Browser().Get("JSONdata.aspx?Option=GetResponseChartSetting&Num=2"));
        Assert.Contains("{\"Name\":\"Shop\",\"WCR\":" + (int)WebCheckResult.FAILED + "}", b.Get("JSONdata.aspx?Option=GetGroups"));
        // Last content is looked up by the full URL of the monitored page, which served "all
        // good".
        Assert.Equal("\"all good\"", b.Get("JSONdata.aspx?Option=GetLastContent&Url=" + HttpUtility.UrlEncode(s.Web.Url + "ok")));
        Assert.Equal("\"Not Available\"", b.Get("JSONdata.aspx?Option=GetLastContent&Url=none"));
        Assert.Equal("\"Invalid Command\"", b.Get("JSONdata.aspx?Option=Nothing"));
    }

    [Fact]
    public void MaintenanceWindowsAreAddedEditedAndDeleted()
    {
        Browser b = new Browser();
        string page = b.Get("Manage/MaintenanceAdd.aspx");
        // Pairs of field name endings and values. The tests below reuse this array with single
        // values swapped out.
        string[] window = { "TxtBoxName", "Upgrade", "TxtBoxDesc", "new version", "DDLGroup", "Shop", "dtStart", "1 Jan 2030",
            "dtStartTime", "00:00:00", "dtEnd", "2 Jan 2030", "dtEndTime", "23:59:59", "appliesMonday", "on" };
        // An unparseable start date is rejected, with a message shown on the same page.
        string bad = b.Post("Manage/MaintenanceAdd.aspx", page, "Submit", window.Select(v => v == "1 Jan 2030" ? "someday" : v).ToArray());
        Assert.Contains("DateTime not recognized", bad);
        // A specific-time window with a start of 10:00 after an end of 09:00 is rejected.
        bad = b.Post("Manage/MaintenanceAdd.aspx", page, "Submit", window.Concat(new[] { "cBoxApplySpecificTimeOnly", "on", "dtTimeStart", "10:00:00", "dtTimeEnd", "09:00:00" }).ToArray());
        Assert.Contains("Time Start cannot be greater than Time End", bad);

        string list = b.Post("Manage/MaintenanceAdd.aspx", page, "Submit", window);
        Assert.EndsWith("/Manage/MaintenanceList.aspx", b.Location);
        Assert.Contains("Upgrade", list);
        // The new window's ID is taken from its edit link in the list.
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
        // A random suffix keeps the user name unique across runs against the same service.
        string user = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Browser b = new Browser();
        string register = "Account/Register.aspx?ReturnUrl=" + HttpUtility.UrlEncode(s.Web.Url);
        string page = b.Get(register);
        page = b.Post(register, page, "StepNextButtonButton", "UserName", user, "Password", "secret1", "ConfirmPassword", "secret1", "Email", user + "@example.com");
        // After registering, the browser lands back under the return URL with the new user shown,
        // so it is logged in.
        Assert.StartsWith("/SiteMonitor/", b.Location);
        Assert.Contains(user, page);

        page = b.Get("Account/ChangePassword.aspx");
        page = b.Post("Account/ChangePassword.aspx", page, "ChangePasswordPushButton", "CurrentPassword", "secret1", "NewPassword", "secret2", "ConfirmNewPassword", "secret2");
        Assert.Contains("Your password has been changed", page);

        Browser other = new Browser();
        string login = "Account/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(s.Web.Url);
        page = other.Get(login);
        // A second browser logs in fresh with the new password.
        page = other.Post(login, page, "LoginButton", "UserName", user, "Password", "secret2");
        Assert.EndsWith("/SiteMonitor/Default.aspx", other.Location);
        Assert.Contains("<h2>SiteMonitor Enterprise</h2>", page);
        Assert.Contains(user, page);

        // The admin browser never logs in; it reaches ManageUsers as a request from this machine.
        Browser admin = new Browser();
        // A hand-typed action URL does not change the user; only the link taken from the listing
        // page does, as the next lines show.
        Assert.DoesNotContain("app=" + user + "&act=3&de=0", admin.Get("Account/ManageUsers.aspx?app=" + user + "&act=3&de=1"));
        page = admin.Get(Browser.Link(admin.Get("Account/ManageUsers.aspx"), user, "act=3&de=1"));
        Assert.Contains("app=" + user + "&act=3&de=0", page);
        // After this change, logging in as the user no longer shows them on Default.aspx.
        admin.Get(Browser.Link(page, user, "de=0&act=1"));
        Assert.Contains("app=" + user + "&de=1&act=1", admin.Get("Account/ManageUsers.aspx"));
        Browser refused = new Browser();
        page = refused.Get("Account/Login.aspx");
        page = refused.Post("Account/Login.aspx", page, "LoginButton", "UserName", user, "Password", "secret2");
        Assert.DoesNotContain(user, refused.Get("Default.aspx"));

        // Following the act=2 link takes the user out of the table.
        Assert.DoesNotContain("<td>" + user + "</td>", admin.Get(Browser.Link(admin.Get("Account/ManageUsers.aspx"), user, "act=2")));

        SiteMonitorEnterprise.CConfig cfg = new SiteMonitorEnterprise.CConfig();
        cfg.Start(s.Root);
        GeneralConfig g = cfg.GetGeneralConfig();
        g.AllowUserRegistration = false;
        cfg.SetGeneralConfig(g);
        // The setting is restored in finally so later tests on the shared service can still
        // register.
        try { Assert.Contains("Registration of Users disabled", new Browser().Get("Account/Register.aspx")); }
        finally { g.AllowUserRegistration = true; cfg.SetGeneralConfig(g); }
    }

    [Fact]
    public void VisitorsManageWindowsOnlyWhileTheyAreEditors()
    {
        string user = "visitor" + Guid.NewGuid().ToString("N").Substring(0, 8);
        using (new OtherMachine())
        {
            Browser v = new Browser { Netns = OtherMachine.Name }, admin = new Browser();
            v.Get("Manage/MaintenanceList.aspx");
            // Before registering, the visitor from the other address is sent to unauthorized.aspx
            // for the maintenance list.
            Assert.EndsWith("/unauthorized.aspx", v.Location);
            string page = v.Get("Account/Register.aspx");
            v.Post("Account/Register.aspx", page, "StepNextButtonButton", "UserName", user, "Password", "secret1", "ConfirmPassword", "secret1", "Email", user + "@example.com");
            Assert.EndsWith("/Account/UserCreated.aspx", v.Location);
            // These two admin links come before the visitor's login, and only after them can the
            // visitor add a window below.
            admin.Get(Browser.Link(admin.Get("Account/ManageUsers.aspx"), user, "de=1&act=1"));
            admin.Get(Browser.Link(admin.Get("Account/ManageUsers.aspx"), user, "act=3&de=1"));
            page = v.Get("Account/Login.aspx");
            v.Post("Account/Login.aspx", page, "LoginButton", "UserName", user, "Password", "secret1");

            string[] window = { "TxtBoxName", "Visitors", "DDLGroup", "Shop", "dtStart", "1 Jan 2031", "dtStartTime", "00:00:00", "dtEnd", "2 Jan 2031", "dtEndTime", "23:59:59" };
            string add = v.Get("Manage/MaintenanceAdd.aspx");
            string list = v.Post("Manage/MaintenanceAdd.aspx", add, "Submit", window);
            string id = Regex.Match(list, "MaintenanceEdit.aspx\\?id=([0-9a-f-]+)").Groups[1].Value;
            Assert.NotEmpty(id);
            // The add, edit, delete and list pages are fetched while the visitor still has access,
            // so their forms can be posted after access is withdrawn.
            string edit = v.Get("Manage/MaintenanceEdit.aspx?id=" + id), delete = v.Get("Manage/MaintenanceDelete.aspx?id=" + id);
            list = v.Get("Manage/MaintenanceList.aspx");

            // act=3&de=0 reverses the act=3&de=1 link applied above.
            admin.Get(Browser.Link(admin.Get("Account/ManageUsers.aspx"), user, "act=3&de=0"));
            v.Post("Manage/MaintenanceAdd.aspx", add, "Submit", window.Select(f => f == "Visitors" ? "Visitors 2" : f).ToArray());
            v.Post("Manage/MaintenanceEdit.aspx?id=" + id, edit, "Submit", window.Select(f => f == "Visitors" ? "Visitors edited" : f).ToArray());
            // Posting the stale list page no longer shows any window.
            Assert.DoesNotContain("Visitors", v.Post("Manage/MaintenanceList.aspx", list, "none"));
            v.Post("Manage/MaintenanceDelete.aspx?id=" + id, delete, "btnOK");
            string windows = admin.Get("Manage/MaintenanceList.aspx");
            // Only the first window is left, so the later add, edit and delete posts all had no
            // effect.
            Assert.Single(Regex.Matches(windows, "<td>Visitors</td>"));
            Assert.DoesNotContain("Visitors 2", windows);

            // The admin deletes the window and the user so the shared service is left as it was.
            page = admin.Get("Manage/MaintenanceDelete.aspx?id=" + id);
            admin.Post("Manage/MaintenanceDelete.aspx?id=" + id, page, "btnOK");
            admin.Get(Browser.Link(admin.Get("Account/ManageUsers.aspx"), user, "act=2"));
        }
    }

    [Fact]
    public void AboutShowsTheVersion()
    {
        Assert.Contains("Version: 4.00", new Browser().Get("About.aspx"));
    }
}
