/*
 * Tests CConfig on its own, without the service running. Each test starts a CConfig on its own
 * temporary folder, then drives saving and reading back settings, the connection and test-email
 * checks, and maintenance windows, against loopback servers from the helpers. MaintenanceTests
 * also checks MaintenanceWindow's rules for group, date range, weekday, time of day and the
 * check-but-don't-notify flag. These windows are built relative to the current clock, so the rules
 * hold whenever the test runs.
 */
using System;
using System.IO;
using System.Linq;
using SiteMonitorE.Common;
using SiteMonitorEnterprise;
using Xunit;

public class ConfigServiceTests
{
    /// <summary>
    /// Gives each caller a fresh folder, so no test sees another's saved files; the folder is
    /// returned through root for the file checks.
    /// </summary>
    static CConfig started(out string root)
    {
        root = TestUtil.TempDir();
        CConfig c = new CConfig();
        c.Start(root);
        return c;
    }

    [Fact]
    public void SettingsAreSavedAndReadBack()
    {
        string root;
        CConfig c = started(out root);
        // Saves all four sections at once; the SMS section set here is replaced whole by the next
        // call.
        c.SetAllConfig(new GeneralConfig { CheckInterval = 45, FailureAfter = 3, LogFolder = "", UnAuthWebAccess = true },
            new ProxyConfig { ProxyAddress = "http://proxy:3128", UseProxy = true },
            new EmailConfig { EmailAddrTo = "ops@example.com", Emailporto = (int)EmailPorto.CDO },
            new SMSConfig { Sms = true, SmsTo = "123" });
        // A new SMSConfig leaves Sms at false, so afterwards the saved SMS section has SmsTo 456
        // and Sms false, not the true written just before.
        c.SetSMSConfig(new SMSConfig { SmsTo = "456", SmsRes1 = "http://gw" });

        Assert.True(File.Exists(Path.Combine(root, "Data", "smeconfig.xml")));
        // A second CConfig on the same root sees only what reached smeconfig.xml, so these reads
        // prove the values were written to disk.
        CConfig again = new CConfig();
        again.Start(root);
        GeneralConfig g = again.GetGeneralConfig();
        Assert.Equal(45, g.CheckInterval);
        Assert.Equal(3, g.FailureAfter);
        Assert.True(g.UnAuthWebAccess);
        // An empty LogFolder is expected back as the Logs folder under the root.
        Assert.Equal(Path.Combine(root, "Logs"), g.LogFolder);
        Assert.Equal("http://proxy:3128", again.GetProxyConfig().ProxyAddress);
        // The protocol saved as CDO is expected back as SMTPSSLAuth.
        Assert.Equal(EmailPorto.SMTPSSLAuth, (EmailPorto)again.GetEmailConfig().Emailporto);
        Assert.Equal("456", again.GetSMSConfig().SmsTo);
        Assert.False(again.GetSMSConfig().Sms);

        string noFolder;
        CConfig unsaved = started(out noFolder);
        // A plain file named Data stops the Data folder from being created, so the save must fail
        // with IOException; this holds only while Start has left no Data folder behind.
        File.WriteAllText(Path.Combine(noFolder, "Data"), "");
        Assert.Throws<IOException>(() => unsaved.SetSMSConfig(new SMSConfig { SmsTo = "789" }));
    }

    [Fact]
    public void TestConnectionTellsConnectedFromNot()
    {
        string root, error;
        CConfig c = started(out root);
        using (TestWeb web = new TestWeb(ctx => TestWeb.Write(ctx, 200, "hello")))
            Assert.True(c.TestConnection(web.Url, out error));
        // FreePort returns a port that was just released, so nothing listens there and the
        // connection is refused.
        Assert.False(c.TestConnection("http://127.0.0.1:" + TestUtil.FreePort() + "/", out error));
    }

    [Fact]
    public void TestEmailIsDeliveredPlainAndAuthenticated()
    {
        string root, error;
        CConfig c = started(out root);
        using (TestSmtp smtp = new TestSmtp())
        {
            EmailConfig plain = new EmailConfig { EmailAddrTo = "a@example.com;b@example.com", EmailAddrFrom = "sm@example.com", SmtpServer = smtp.Server, Emailporto = (int)EmailPorto.IIS };
            // The error text is the assertion message, so a failed send shows why.
            Assert.True(c.SendTestEmail(EmailPorto.IIS, plain, out error), error);
            // Two addresses joined by a semicolon must arrive as two RCPT commands, in this order.
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, smtp.Recipients.ToArray());

            EmailConfig auth = new EmailConfig { EmailAddrTo = "a@example.com", EmailAddrFrom = "sm@example.com", SmtpServer = smtp.Server, Emailuser = "user", Emailpass = "secret", Emailporto = (int)EmailPorto.CDO };
            Assert.True(c.SendTestEmail(EmailPorto.CDO, auth, out error), error);
            // Single proves the plain IIS send did not log in and the CDO send logged in once with
            // the given user and password.
            Assert.Equal("user:secret", smtp.Auth.Single());
            // The count of 3 covers both sends together; index 2 is the last DATA block received,
            // from the authenticated send.
            Assert.Equal(3, smtp.Messages.Count);
            Assert.Contains("Test Email from SiteMonitor Enterprise", smtp.Messages[2]);
        }
    }

    [Fact]
    public void TestEmailErrors()
    {
        string root, error;
        CConfig c = started(out root);
        // Port 1 on loopback has no listener, so once every earlier check passes, delivery itself
        // fails; Emailporto 0 is what the protocol argument is compared with.
        EmailConfig ec = new EmailConfig { EmailAddrTo = " ", EmailAddrFrom = "sm@example.com", SmtpServer = "127.0.0.1:1", Emailporto = 0 };
        Assert.False(c.SendTestEmail(EmailPorto.IIS, ec, out error));
        // The To field is checked first, and whitespace alone counts as missing.
        Assert.Equal("Missing Email To", error);
        ec.EmailAddrTo = "not an address";
        Assert.False(c.SendTestEmail(EmailPorto.IIS, ec, out error));
        Assert.Equal("Invalid Email Address in Email To", error);
        ec.EmailAddrTo = "a@example.com";
        // A protocol argument that differs from the config's Emailporto is refused before any
        // connection is tried.
        Assert.False(c.SendTestEmail(EmailPorto.GMAIL, ec, out error));
        Assert.Equal("Email Protocol does not match", error);
        Assert.False(c.SendTestEmail(EmailPorto.IIS, ec, out error));
        // With all checks passed, the delivery error is reported after this prefix.
        Assert.StartsWith("Test Email Failed - ", error);
    }
}

public class MaintenanceTests
{
    [Fact]
    public void WindowsAreAddedListedUpdatedAndDeleted()
    {
        CConfig c = new CConfig();
        string root = TestUtil.TempDir();
        c.Start(root);
        MaintenanceConfig mc = new MaintenanceConfig { Name = "Patch", Group = "Web", WindowStart = DateTime.Today, WindowEnd = DateTime.Today.AddDays(1) };
        // Adding sets an ID on the passed object and writes maintenance.xml.
        Assert.True(c.AddMaintenanceWindow(mc));
        Assert.False(string.IsNullOrEmpty(mc.ID));
        Assert.True(File.Exists(Path.Combine(root, "Data", "maintenance.xml")));
        Assert.Equal("Patch", c.GetMaintenanceConfig().Single().Name);

        mc.Name = "Patch 2";
        // The ID is upper-cased here and looked up lower-cased below, so IDs are expected to match
        // without regard to case.
        mc.ID = mc.ID.ToUpperInvariant();
        Assert.True(c.UpdateMaintenanceConfig(mc));
        Assert.Equal("Patch 2", c.GetMaintenanceWindow(mc.ID.ToLowerInvariant()).Name);
        // An ID with no saved window makes the update return false rather than add a window.
        Assert.False(c.UpdateMaintenanceConfig(new MaintenanceConfig { ID = "nope" }));

        Assert.True(c.DeleteMaintenanceConfig(mc.ID));
        Assert.Empty(c.GetMaintenanceConfig());
        // Deleting the same ID a second time returns false.
        Assert.False(c.DeleteMaintenanceConfig(mc.ID));
    }

    /// <summary>
    /// Builds a window for the Web group on every weekday, from an hour ago to an hour from now.
    /// TimeStart and TimeEnd are the same instant, which the first assertions show leaves the time
    /// of day unrestricted.
    /// </summary>
    static MaintenanceWindow window()
    {
        return new MaintenanceWindow
        {
            Group = "Web", WindowStart = DateTime.Now.AddHours(-1), WindowEnd = DateTime.Now.AddHours(1),
            AppliesToMonday = true, AppliesToTuesday = true, AppliesToWednesday = true, AppliesToThursday = true,
            AppliesToFriday = true, AppliesToSaturday = true, AppliesToSunday = true,
            TimeStart = new DateTime(2000, 1, 1), TimeEnd = new DateTime(2000, 1, 1)
        };
    }

    [Fact]
    public void WindowRules()
    {
        MaintenanceWindow w = window();
        // The group matches without regard to case; any other group does not.
        Assert.True(w.DoesApply("web"));
        Assert.False(w.DoesApply("Db"));

        // With this flag DoesApply turns false, so the group is still checked, while
        // DoesApplyNotify stays true and notifications are held back.
        w.CheckButNoNotif = true;
        Assert.False(w.DoesApply("Web"));
        Assert.True(w.DoesApplyNotify("Web"));

        w = window();
        // A window that ended a minute ago applies to nothing, not even for notifications.
        w.WindowEnd = DateTime.Now.AddMinutes(-1);
        Assert.False(w.DoesApplyNotify("Web"));

        w = window();
        // Turning off only today's weekday must stop the window; default stands for Sunday, the
        // one day left.
        switch (DateTime.Now.DayOfWeek)
        {
            case DayOfWeek.Monday: w.AppliesToMonday = false; break;
            case DayOfWeek.Tuesday: w.AppliesToTuesday = false; break;
            case DayOfWeek.Wednesday: w.AppliesToWednesday = false; break;
            case DayOfWeek.Thursday: w.AppliesToThursday = false; break;
            case DayOfWeek.Friday: w.AppliesToFriday = false; break;
            case DayOfWeek.Saturday: w.AppliesToSaturday = false; break;
            default: w.AppliesToSunday = false; break;
        }
        Assert.False(w.DoesApply("Web"));

        w = window();
        // Time of day is kept on the fixed base day: this slot opens 30 seconds from now and lasts
        // one second, so the current time falls before it.
        w.TimeStart = new DateTime(2000, 1, 1).Add(DateTime.Now.TimeOfDay).AddSeconds(30);
        w.TimeEnd = w.TimeStart.AddSeconds(1);
        // Near midnight the added 30 seconds move the slot to day 2; at 23:59:40, for example,
        // TimeStart becomes 00:00:10 on day 2. So the assertion is made only while TimeEnd stays
        // on day 1.
        if (w.TimeEnd.Day == 1) Assert.False(w.DoesApply("Web"));
    }
}
