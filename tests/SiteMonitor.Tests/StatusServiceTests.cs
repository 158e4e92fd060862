/*
 * Exercises two file-backed stores, each test in a fresh temporary folder. For CStatus, a helper
 * writes preferences that point the log folder at a new Logs directory and then starts the service
 * on that root. The tests then check in-memory statuses, content kept per URL, CSV reports written
 * by SiteLog, and the activity log read back through the service. For CUrlDS, the test seeds
 * Data/SME_sites.xml with Utilities.constDS and takes one site through add, lookup, update, enable
 * and removal. It ends with a truncated sites file, which must be left untouched.
 */
using System;
using System.IO;
using System.Linq;
using SiteMonitorE.Common;
using SiteMonitorEnterprise;
using Xunit;

public class StatusServiceTests
{
    /// <summary>
    /// Builds a started CStatus rooted in a new temp folder and returns the Logs path it created.
    /// The preferences file is written under Data before Start is called, so it is already on disk
    /// when the service starts on that root.
    /// </summary>
    static CStatus started(out string logs)
    {
        string root = TestUtil.TempDir();
        logs = Path.Combine(root, "Logs");
        Directory.CreateDirectory(logs);
        Preferences.Save(Path.Combine(root, "Data", "smeconfig.xml"), new Preferences { logFolder = logs });
        CStatus s = new CStatus();
        s.Start(root);
        return s;
    }

    [Fact]
    public void StatusesAreKeptRenamedAndRemoved()
    {
        string logs;
        CStatus s = started(out logs);
        s.AddStatus(new CurrentStatus { URL = "http://a/", FriendlyName = "A", wcr = WebCheckResult.OK });
        s.AddStatus(new CurrentStatus { URL = "http://a/", FriendlyName = "A", wcr = WebCheckResult.Failed });
        s.AddStatus(new CurrentStatus { URL = "http://b/", FriendlyName = "B", wcr = WebCheckResult.Timeout });
        Assert.Equal(2, s.GetStatus().Length);
        Assert.Equal(WebCheckResult.FAILED, s.GetStatus().Single(x => x.URL == "http://a/").wcr);
        Assert.Equal("http://a/", s.GetLastOKStatus().Single().URL);

        Assert.True(s.UpdateStatusName("http://a/", "Renamed"));
        Assert.Equal("Renamed", s.GetStatus().Single(x => x.URL == "http://a/").FriendlyName);
        // Renaming an unknown URL reports false rather than throwing, and so does a second removal
        // of the same URL.
        Assert.False(s.UpdateStatusName("http://c/", "x"));

        Assert.True(s.RemoveStatus("http://b/"));
        Assert.False(s.RemoveStatus("http://b/"));
        Assert.True(s.ClearStatuses());
        Assert.Empty(s.GetStatus());
        Assert.Empty(s.GetLastOKStatus());
    }

    [Fact]
    public void ContentIsKeptByUrlWithoutCase()
    {
        string logs;
        CStatus s = started(out logs);
        // Content set under upper case is read back under lower case, so URLs are matched without
        // regard to case.
        s.SetContent("http://A/", "<html>");
        Assert.Equal("<html>", s.GetLastContent("http://a/"));
        // Null content is read back as an empty string, and so is the content of a URL that was
        // never set.
        s.SetContent("http://a/", null);
        Assert.Equal("", s.GetLastContent("http://A/"));
        Assert.Equal("", s.GetLastContent("http://none/"));
    }

    [Fact]
    public void ReportsAreListedAndParsed()
    {
        string logs;
        CStatus s = started(out logs);
        // SiteLog writes wherever its static FolderPath points, so it is aimed at the same Logs
        // folder the service reads.
        SiteLog.FolderPath = logs;
        using (SiteLog sl = new SiteLog("web01", true))
        {
            sl.Write(WebCheckResult.OK, 12.4, 200);
            // The log is disposed before listing so both written lines are on disk.
            sl.Write(WebCheckResult.FAILED, 30, 500);
        }
        // Neither the non-CSV file in Logs nor the CSV file one folder above is expected in the
        // report list.
        File.WriteAllText(Path.Combine(logs, "other.log"), "x");
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(logs), "secret.csv"), "2020-01-01 00:00:00,x,1,200\n");

        Assert.Equal(new[] { "web01" }, s.GetReportsAvailable());
        ReportLine[] lines = s.GetReportLines("web01", 0, 0);
        Assert.Equal(2, lines.Length);
        // The 12.4 written above comes back as 12.
        Assert.Equal(12, lines[0].TimeTaken);
        Assert.Equal(500, lines[1].Status);
        Assert.Equal(DateTime.Today, lines[1].DT.Date);
        // Naming the report with its .csv extension gives the same lines as the bare name.
        Assert.Equal(lines.Length, s.GetReportLines("web01.csv", 0, 0).Length);
        // A name that climbs out of the log folder gets no lines, even though secret.csv exists
        // one level up.
        Assert.Empty(s.GetReportLines("../secret", 0, 0));
        Assert.Empty(s.GetReportLines("missing", 0, 0));
    }

    [Fact]
    public void ActivityLogLinesAreRead()
    {
        string logs;
        CStatus s = started(out logs);
        Assert.Empty(s.GetActivityLog());
        ActivityLog al = new ActivityLog(logs);
        al.WriteEntry("first", ActivityLogType.INFO);
        al.WriteEntry("second", ActivityLogType.FATAL);
        al.Close();
        string[] lines = s.GetActivityLog();
        Assert.Equal(2, lines.Length);
        // Each line ends with the entry type and its text, as in "FATAL: second".
        Assert.EndsWith("FATAL: second", lines[1]);
    }
}

public class SitesStoreTests
{
    [Fact]
    public void SitesAreAddedUpdatedFoundAndRemoved()
    {
        string root = TestUtil.TempDir();
        Directory.CreateDirectory(Path.Combine(root, "Data"));
        string file = Path.Combine(root, "Data", "SME_sites.xml");
        File.WriteAllText(file, Utilities.constDS);
        CUrlDS ds = new CUrlDS();
        ds.Start(root);
        Assert.Empty(ds.GetAllURLs());

        Assert.True(ds.AddUpdateURL(new MonitorURL { Name = "Site A", URL = "http://a/", Group = "Web", Interval = 5, Enabled = true, ECredentials = true, EUser = "u", EPassword = "p@ss" }));
        Assert.True(ds.AddUpdateURL(new MonitorURL { Name = "Host B", URL = "b:22", Group = "Hosts", Enabled = true }));
        // The password does not appear as plain text in the sites file, yet GetMonitorURL returns
        // it unchanged below.
        Assert.DoesNotContain("p@ss", File.ReadAllText(file));

        // Lookups by URL and by ID both ignore case.
        MonitorURL a = ds.GetMonitorURL("HTTP://A/");
        Assert.Equal("p@ss", a.EPassword);
        Assert.Equal(5, a.Interval);
        Assert.Equal("Site A", ds.GetMonitorID(a.ID.ToUpperInvariant()).Name);
        // Groups are listed in the order their first sites were added.
        Assert.Equal(new[] { "Web", "Hosts" }, ds.GetAllGroups());

        a.Name = "Site A2";
        a.EPassword = "";
        // Updating an existing site keeps the count at two, and a password emptied here is saved
        // as empty.
        Assert.True(ds.AddUpdateURL(a));
        Assert.Equal(2, ds.GetAllURLs().Length);
        Assert.Equal("", ds.GetMonitorID(a.ID).EPassword);

        Assert.True(ds.EnableDisable(a.ID, false));
        Assert.False(ds.GetMonitorID(a.ID).Enabled);
        Assert.False(ds.EnableDisable("unknown", false));

        Assert.True(ds.RemoveURL(a.ID));
        Assert.Equal("Host B", ds.GetAllURLs().Single().Name);
        Assert.Null(ds.GetMonitorID(a.ID));

        MonitorURL c = new MonitorURL { Name = "Site C", URL = "http://c/", Group = "Web" };
        string unreadable = File.ReadAllText(file);
        unreadable = unreadable.Substring(0, unreadable.Length / 2);
        File.WriteAllText(file, unreadable);
        // With the sites file cut to half its length, adding fails and the file stays exactly as
        // it was.
        Assert.False(ds.AddUpdateURL(c));
        Assert.Equal(unreadable, File.ReadAllText(file));
    }
}
