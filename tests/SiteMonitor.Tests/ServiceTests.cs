/*
 * End-to-end tests of the running service, where the web alias reaches the web client's WCF client
 * types. RunningService fills the Data and Logs folders beside the service assembly with
 * preferences and four sites pointing at loopback servers. It then starts the service, and every
 * ServiceTests test shares it through an xUnit collection fixture. Those tests talk to it over WCF
 * on port 8091, watch its activity log, its notification files and its servers, and drop request
 * files into Data. Because one service serves them all, they wait on conditions and put back what
 * they change. NewInstallTests starts a second service on emptied folders.
 */
extern alias web;
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using SiteMonitor.SiteMonitorCStatus;
using SiteMonitorE.Common;
using SiteMonitorEnterprise;
using Xunit;

/// <summary>
/// The service started as the service host starts it, with its data in the test's folder, a web
/// site, an SMTP server, the SMS gateway and the update server on this machine.
/// </summary>
public sealed class RunningService : IDisposable
{
    /// <summary>
    /// The service keeps Data and Logs beside its own assembly, so the fixture prepares them there.
    /// </summary>
    public readonly string Root = Path.GetDirectoryName(typeof(SitesWork).Assembly.Location);
    public readonly string Data, Logs, SmsFile, ExecFile;
    public readonly TestWeb Web;
    public readonly TestSmtp Smtp = new TestSmtp();
    /// <summary>
    /// Set on a test thread and read on the web server's thread; volatile makes the change visible
    /// there.
    /// </summary>
    public volatile bool FlakyUp;
    readonly Stubs.SmsGatewayServer sms;
    /// <summary>
    /// Runs on a fixed port, unlike the other servers, and answers every request with 4.5;
    /// UpdateCheckFindsNewVersion expects the service to report a new version from it.
    /// </summary>
    readonly Stubs.UpdateServer update = new Stubs.UpdateServer(18193, "4.5");
    public readonly SiteMonitorEnterpriseService Service = new SiteMonitorEnterpriseService();

    public RunningService()
    {
        Data = Path.Combine(Root, "Data");
        Logs = Path.Combine(Root, "Logs");
        // Folders from earlier runs are removed so the service starts from only what this fixture
        // writes.
        foreach (string d in new[] { Data, Logs }) if (Directory.Exists(d)) Directory.Delete(d, true);
        Directory.CreateDirectory(Data);
        string tmp = TestUtil.TempDir();
        SmsFile = Path.Combine(tmp, "sms.txt");
        ExecFile = Path.Combine(tmp, "exec.txt");
        int smsPort = TestUtil.FreePort();
        sms = new Stubs.SmsGatewayServer(smsPort, SmsFile);
        Web = new TestWeb(c =>
        {
            if (c.Request.Url.AbsolutePath == "/down") TestWeb.Write(c, 500, "down");
            else if (c.Request.Url.AbsolutePath == "/flaky") TestWeb.Write(c, FlakyUp ? 200 : 503, "flaky");
            else TestWeb.Write(c, 200, "all good");
        });
        string script = Path.Combine(tmp, "notify.sh");
        // The script appends its first argument to ExecFile, which shows what the service passed
        // when it ran the script; chmod makes it runnable.
        File.WriteAllText(script, "#!/bin/sh\necho \"$1\" >> " + ExecFile + "\n");
        System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
        string sound = Path.Combine(tmp, "alert.wav");
        File.WriteAllBytes(sound, new byte[44]);

        // A short check interval and failureAfter 1 keep the waits short, and truncate 1 together
        // with the oversize old.log below lets the test see log rotation.
        Preferences p = new Preferences
        {
            checkInterval = 2, logFolder = Logs, csvLogs = true, individualLog = true,
            smtpServer = Smtp.Server, emailAddrFrom = "sm@example.com", emailAddrTo = "ops@example.com", emailporto = (int)EmailPorto.SMTP,
            sms = true, smsTo = "+100", smsRes1 = "http://localhost:" + smsPort + "/",
            exec = script, soundFail = sound, soundFailRepeat = 2, failureAfter = 1, truncate = 1
        };
        // Saved before StartService, which reads it at start.
        Preferences.Save(Path.Combine(Data, "smeconfig.xml"), p);

        urllist ds = new urllist();
        // constDS supplies the table layout that the site rows must follow.
        ds.ReadXml(new StringReader(Utilities.constDS));
        // Home must contain good, which the server's "all good" does. Shop always gets 500, Flaky
        // gets 503 until FlakyUp is set, and Off is disabled.
        addSite(ds, "Home", Web.Url + "ok", "Web", true, "good");
        addSite(ds, "Shop", Web.Url + "down", "Shop", true, null);
        addSite(ds, "Flaky", Web.Url + "flaky", "Flaky", true, null);
        addSite(ds, "Off", Web.Url + "off", "Web", false, null);
        ds.WriteXml(Path.Combine(Data, "SME_sites.xml"));

        Directory.CreateDirectory(Logs);
        // One byte over 1 MiB; TicksCheckLogAndPushStatus expects it renamed to old.log.bak.
        File.WriteAllBytes(Path.Combine(Logs, "old.log"), new byte[1024 * 1024 + 1]);
        Service.StartService();
    }

    /// <summary>
    /// Each site gets a new GUID id with email and SMS on; only Shop has an additional recipient,
    /// which FailuresAndRecoveryNotify looks for.
    /// </summary>
    static void addSite(urllist ds, string name, string url, string group, bool enabled, string txt)
    {
        System.Data.DataRow r = ds.Tables[0].NewRow();
        r["id"] = Guid.NewGuid().ToString();
        r["name"] = name; r["url"] = url; r["group"] = group; r["txt"] = txt;
        r["interval"] = 0; r["enabled"] = enabled; r["email"] = true; r["sms"] = true;
        r["emailadditional"] = name == "Shop" ? "shop@example.com" : "";
        ds.Tables[0].Rows.Add(r);
    }

    public CStatusClient Status()
    {
        // Uses the service's own binding, so client and endpoint agree.
        return new CStatusClient(SitesWork._CreateBinding(), new EndpointAddress("http://localhost:8091/Status"));
    }

    public string Activity()
    {
        string f = Path.Combine(Logs, "sme_activity.log");
        // An empty string before the log exists lets WaitFor keep polling instead of throwing.
        return File.Exists(f) ? File.ReadAllText(f) : "";
    }

    public void Dispose()
    {
        // The service is stopped before the servers it notifies go away.
        Service.StopService();
        Web.Dispose(); Smtp.Dispose(); sms.Dispose(); update.Dispose();
    }
}

/// <summary>
/// xUnit makes one RunningService for all tests in this collection and disposes it after the last
/// one.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<RunningService> { }

[Collection("service")]
public class ServiceTests
{
    readonly RunningService s;
    public ServiceTests(RunningService s) { this.s = s; }

    [Fact]
    public void StartsAndAnswersOverWcf()
    {
        Assert.True(Directory.Exists(s.Data) && Directory.Exists(s.Logs));
        Assert.Contains("SiteMonitor Enterprise Service Started", s.Activity());
        Assert.Contains("Trial Version - ", s.Activity());
        CStatusClient c = s.Status();
        Assert.True(c.Test());
        c.Close();
        // Only the Config endpoint is called; for URLDS the factory is only built and closed.
        foreach (string name in new[] { "Config", "URLDS" })
        {
            var f = new ChannelFactory<ICConfig>(SitesWork._CreateBinding(), "http://localhost:8091/" + name);
            if (name == "Config") Assert.True(f.CreateChannel().Test());
            f.Close();
        }
    }

    [Fact]
    public void ConfigIsSetAndReadBackThroughTheWebClient()
    {
        var c = new web::SiteMonitor.SiteMonitorCConfig.CConfigClient(SitesWork._CreateBinding(), new EndpointAddress("http://localhost:8091/Config"));
        // Each section is fetched twice, so one copy keeps the original values for the finally
        // block.
        GeneralConfig g = c.GetGeneralConfig(), changed = c.GetGeneralConfig();
        EmailConfig e = c.GetEmailConfig(), changedEmail = c.GetEmailConfig();
        changed.SoundRecoverRepeat = g.SoundRecoverRepeat + 5;
        changedEmail.EmailAddrTo = e.EmailAddrTo + ";team@example.com";
        try
        {
            c.SetGeneralConfig(changed);
            c.SetEmailConfig(changedEmail);
            GeneralConfig back = c.GetGeneralConfig();
            Assert.Equal(g.SoundRecoverRepeat + 5, back.SoundRecoverRepeat);
            // Changing one general field must leave the others, such as CheckInterval, as they
            // were.
            Assert.Equal(g.CheckInterval, back.CheckInterval);
            Assert.Equal("ops@example.com;team@example.com", c.GetEmailConfig().EmailAddrTo);
        }
        finally
        {
            // The service is shared, so the original settings are written back even when an
            // assertion fails.
            c.SetGeneralConfig(g);
            c.SetEmailConfig(e);
            c.Close();
        }
    }

    [Fact]
    public void TicksCheckLogAndPushStatus()
    {
        // The first pass of checks can take a while; the activity log becomes the assertion
        // message if it never completes.
        Assert.True(TestUtil.WaitFor(() => s.Activity().Contains("Check Completed."), 30), s.Activity());
        CStatusClient c = s.Status();
        Assert.True(TestUtil.WaitFor(() => c.GetStatus().Any(x => x.FriendlyName == "Shop" && x.wcr == WebCheckResult.FAILED), 20));
        CurrentStatus[] all = c.GetStatus();
        Assert.Equal(WebCheckResult.OK, all.Single(x => x.FriendlyName == "Home").wcr);
        Assert.Equal(200, all.Single(x => x.FriendlyName == "Home").StatusCode);
        // The disabled site is listed with NONE because it is never checked.
        Assert.Equal(WebCheckResult.NONE, all.Single(x => x.FriendlyName == "Off").wcr);
        Assert.DoesNotContain(all, x => x.URL == "dummy");
        // Last content is looked up by URL, not by site name.
        Assert.Equal("all good", c.GetLastContent(s.Web.Url + "ok"));
        Assert.Contains("Home", c.GetReportsAvailable());
        Assert.NotEmpty(c.GetReportLines("Home", 0, 0));
        c.Close();
        Assert.True(File.Exists(Path.Combine(s.Data, "currentstatus.xml")));
        Assert.Contains("] FAILED", File.ReadAllText(Path.Combine(s.Logs, "notifymsg.log")));
        Assert.Contains("Checking Again [Shop]", s.Activity());
        // The disabled site gets no CSV log of its own, although individualLog is on.
        Assert.False(File.Exists(Path.Combine(s.Logs, "Off.csv")));
        // The start-up log over the truncate limit was set aside under the .bak name.
        Assert.True(File.Exists(Path.Combine(s.Logs, "old.log.bak")));
    }

    [Fact]
    public void FailuresAndRecoveryNotify()
    {
        Assert.True(TestUtil.WaitFor(() => s.Smtp.Messages.Any(m => m.Contains("Shop")), 30), s.Activity());
        Assert.Contains("shop@example.com", s.Smtp.Recipients);
        // The SMS server's file holds one to, tab, text line per message.
        Assert.True(TestUtil.WaitFor(() => File.Exists(s.SmsFile) && File.ReadAllText(s.SmsFile).Contains("Shop is down"), 20));
        Assert.True(TestUtil.WaitFor(() => File.Exists(s.ExecFile) && File.ReadAllText(s.ExecFile).Contains("Shop"), 20));
        Assert.Contains("Playing Failed Sound...", s.Activity());

        // Flaky starts down; once its failure mail is seen, bringing it up must produce a recovery
        // mail.
        Assert.True(TestUtil.WaitFor(() => s.Smtp.Messages.Any(m => m.Contains("Flaky is down")), 30));
        s.FlakyUp = true;
        Assert.True(TestUtil.WaitFor(() => s.Smtp.Messages.Any(m => m.Contains("Flaky") && m.Contains("is up again")), 30), s.Activity());
        // Shop stays down through many checks, yet only one SMS about it may be sent.
        Assert.Equal(1, File.ReadAllLines(s.SmsFile).Count(l => l.Contains("Shop")));
    }

    [Fact]
    public void MaintenanceSkipsTheGroup()
    {
        // A separate CConfig on the service's Root writes maintenance.xml, which the running
        // service is expected to pick up on a later check.
        CConfig cfg = new CConfig();
        cfg.Start(s.Root);
        // TimeStart and TimeEnd keep the same default value, which leaves the time of day open.
        cfg.AddMaintenanceWindow(new MaintenanceConfig
        {
            Name = "Shop works", Group = "Shop", WindowStart = DateTime.Now.AddDays(-1), WindowEnd = DateTime.Now.AddDays(1),
            AppliesToMonday = true, AppliesToTuesday = true, AppliesToWednesday = true, AppliesToThursday = true,
            AppliesToFriday = true, AppliesToSaturday = true, AppliesToSunday = true
        });
        try
        {
            Assert.True(TestUtil.WaitFor(() => s.Activity().Contains("Skipping Maintenance [Shop works] Shop"), 30));
        }
        finally
        {
            // Every window is deleted so that Shop is checked again for the other tests.
            foreach (MaintenanceConfig mc in cfg.GetMaintenanceConfig()) cfg.DeleteMaintenanceConfig(mc.ID);
        }
    }

    [Fact]
    public void OnDemandCheckAnswersWithResFile()
    {
        // A text file holding a URL, dropped into Data, asks for an on-demand check of that URL.
        string req = Path.Combine(s.Data, "my-check.txt");
        File.WriteAllText(req, s.Web.Url + "ok");
        // The answer appears beside the request with .res added, and the request file is removed
        // afterwards.
        Assert.True(TestUtil.WaitFor(() => File.Exists(req + ".res"), 30));
        Assert.Contains("Result for Home", File.ReadAllText(req + ".res"));
        Assert.Contains("[OK]", File.ReadAllText(req + ".res"));
        Assert.True(TestUtil.WaitFor(() => !File.Exists(req), 5));
    }

    [Fact]
    public void UpdateCheckFindsNewVersion()
    {
        Assert.True(TestUtil.WaitFor(() => s.Activity().Contains("New Version Available!"), 30), s.Activity());
    }
}

/// <summary>
/// Runs alone, after the "service" collection has stopped its service, on the same ports and
/// folder.
/// </summary>
[CollectionDefinition("new install", DisableParallelization = true)]
public class NewInstallCollection { }

[Collection("new install")]
public class NewInstallTests
{
    [Fact]
    public void ASiteAddedOnTheFirstStartIsDisabledThroughUrlds()
    {
        string root = Path.GetDirectoryName(typeof(SitesWork).Assembly.Location);
        // Data and Logs are deleted so the service starts with no preferences and no sites, as on
        // a new install.
        foreach (string d in new[] { "Data", "Logs" }) if (Directory.Exists(Path.Combine(root, d))) Directory.Delete(Path.Combine(root, d), true);
        SiteMonitorEnterpriseService service = new SiteMonitorEnterpriseService();
        service.StartService();
        try
        {
            var c = new web::SiteMonitor.SiteMonitorCUrlDS.CUrlDSClient(SitesWork._CreateBinding(), new EndpointAddress("http://localhost:8091/URLDS"));
            // Port 9 on loopback; the site only needs to be stored, not reached.
            Assert.True(c.AddUpdateURL(new MonitorURL { Name = "New", URL = "http://127.0.0.1:9/", Group = "Web", Enabled = true }));
            // Single proves the new install had no other sites.
            string id = c.GetAllURLs().Single().ID;
            Assert.True(c.EnableDisable(id, false));
            Assert.False(c.GetMonitorID(id).Enabled);
            c.Close();
        }
        finally
        {
            // Stopped in finally so the WCF port is freed even when an assertion fails.
            service.StopService();
        }
    }
}
