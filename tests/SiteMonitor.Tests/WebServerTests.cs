/*
 * Runs two self-contained checks. The first starts the embedded Cassini server on a free port,
 * serving the WebApp folder under /app. It checks query strings, the user agent, cookies, form
 * posts, a static file, the redirect from /app to /app/ and a 404 for a path outside the app, and
 * stops the server in finally. The second calls SMCheckA's non-public Main by reflection and
 * checks its exit code with and without the ASP.NET registry key.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using Microsoft.Win32;
using SiteMonitorE.Web;
using Xunit;

public class WebServerTests
{
    [Fact]
    public void ServesPagesFormsCookiesAndFiles()
    {
        int port = TestUtil.FreePort();
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApp");
        Cassini.Server server = new Cassini.Server(port, "/app", dir);
        server.Start();
        try
        {
            string root = "http://localhost:" + port + "/app/";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(root + "?name=Bob");
            req.CookieContainer = new CookieContainer();
            req.UserAgent = "tester";
            string page;
            using (WebResponse r = req.GetResponse()) page = new StreamReader(r.GetResponseStream()).ReadToEnd();
            Assert.Contains("Hello Bob; cookie=none; GET", page);
            Assert.Contains("agent=tester", page);

            CookieContainer jar = new CookieContainer();
            jar.Add(new Uri(root), new Cookie("seen", "yes"));
            WebClient wc = new WebClient();
            // WebClient keeps no cookies itself, so the header is built from a container and set
            // by hand.
            wc.Headers[HttpRequestHeader.Cookie] = jar.GetCookieHeader(new Uri(root));
            page = System.Text.Encoding.UTF8.GetString(wc.UploadValues(root + "Default.aspx", new NameValueCollection { { "field", "42" } }));
            Assert.Contains("cookie=yes; POST field=42", page);
            // The server sends the seen cookie back in Set-Cookie.
            Assert.Contains("seen=yes", wc.ResponseHeaders[HttpResponseHeader.SetCookie]);

            Assert.Equal("static text", new WebClient().DownloadString(root + "static.txt").Trim());

            HttpWebRequest dirReq = (HttpWebRequest)WebRequest.Create("http://localhost:" + port + "/app");
            // Redirects are not followed, so the 302 status and its Location header can be
            // checked.
            dirReq.AllowAutoRedirect = false;
            using (HttpWebResponse r = (HttpWebResponse)dirReq.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Found, r.StatusCode);
                Assert.Equal("/app/", r.Headers["Location"]);
            }
            WebException missing = Assert.Throws<WebException>(() => new WebClient().DownloadString("http://localhost:" + port + "/other/"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
        }
        finally
        {
            server.Stop();
        }
    }
}

public class SMCheckATests
{
    static int run()
    {
        // Main is non-public and static, so it is found with those binding flags and invoked with
        // an empty argument array.
        MethodInfo main = Type.GetType("SMCheckA.Program, SMCheckA").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        return (int)main.Invoke(null, new object[] { new string[0] });
    }

    [Fact]
    public void ReportsWhetherAspNetIsRegistered()
    {
        const string key = @"SOFTWARE\Microsoft\ASP.NET";
        bool had = Registry.LocalMachine.OpenSubKey(key) != null;
        try
        {
            // Without the key Main returns -12; when the key already existed this check is
            // skipped.
            if (!had) Assert.Equal(-12, run());
            // A version subkey whose DllFullPath names the System.Web assembly makes Main return
            // 42.
            Registry.LocalMachine.CreateSubKey(key + @"\4.0.30319.0").SetValue("DllFullPath", typeof(System.Web.HttpRuntime).Assembly.Location);
            Assert.Equal(42, run());
        }
        finally
        {
            // The key is deleted only when this test created it.
            if (!had) Registry.LocalMachine.DeleteSubKeyTree(key);
        }
    }
}
