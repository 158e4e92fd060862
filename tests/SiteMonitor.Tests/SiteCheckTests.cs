/*
 * Tests SiteCheck.CheckWebsiteHost against TestWeb servers and a bare TCP listener. It covers how
 * status codes, expected text, accepted codes, redirects and the timeout map to a WebCheckResult,
 * and what a request with verb, headers, body and credentials looks like on the wire. It also
 * covers the plain port check used for a host:port address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SiteMonitorE.Common;
using Xunit;

public class SiteCheckTests
{
    /// <summary>
    /// Fills the arguments these tests do not vary with null or false. Here txt is text the body
    /// must contain, scmatch a comma list of accepted codes, and redirect whether redirects are
    /// followed.
    /// </summary>
    static WebCheckResult check(string url, string txt, string scmatch, out ReturnParameters rp, bool redirect = true)
    {
        return SiteCheck.CheckWebsiteHost(url, txt, null, false, null, null, null, scmatch, null, null, null, null, redirect, out rp);
    }

    [Fact]
    public void ResultsOfAWebCheck()
    {
        ReturnParameters rp;
        using (TestWeb web = new TestWeb(c =>
        {
            if (c.Request.Url.AbsolutePath == "/err") TestWeb.Write(c, 500, "boom");
            else if (c.Request.Url.AbsolutePath == "/slow") { Thread.Sleep(3000); TestWeb.Write(c, 200, "late"); }
            else if (c.Request.Url.AbsolutePath == "/move") { c.Response.Redirect("/"); }
            else TestWeb.Write(c, 200, "Welcome home");
        }))
        {
            // "home" appears in "Welcome home", so the check passes and fills in the response
            // details.
            Assert.Equal(WebCheckResult.OK, check(web.Url, "home", null, out rp));
            Assert.Equal(200, rp.StatusCode);
            Assert.Equal("Welcome home", rp.Content);
            Assert.Equal("127.0.0.1", rp.IP);

            Assert.Equal(WebCheckResult.NOMATCH, check(web.Url, "away", null, out rp));
            // A 200 that is not in the accepted list 201,204 gives NOMATCH even with no text to
            // find.
            Assert.Equal(WebCheckResult.NOMATCH, check(web.Url, null, "201,204", out rp));
            Assert.Equal(WebCheckResult.FAILED, check(web.Url + "err", null, null, out rp));
            Assert.Equal(500, rp.StatusCode);
            // Listing 500 as accepted and finding boom turns a server error into OK.
            Assert.Equal(WebCheckResult.OK, check(web.Url + "err", "boom", "500", out rp));
            // Without following the redirect, the 302 itself is checked against 200.
            Assert.Equal(WebCheckResult.NOMATCH, check(web.Url + "move", null, "200", out rp, false));
            Assert.Equal(302, rp.StatusCode);

            // HttpTimeout is static, so it is put back in finally for the other tests; the test
            // expects the handler's 3-second sleep to exceed a timeout of 1.
            int old = SiteCheck.HttpTimeout;
            SiteCheck.HttpTimeout = 1;
            try { Assert.Equal(WebCheckResult.Timeout, check(web.Url + "slow", null, null, out rp)); }
            finally { SiteCheck.HttpTimeout = old; }
        }
        // A freshly released port has no listener, so the request fails outright.
        Assert.Equal(WebCheckResult.FAILED, check("http://127.0.0.1:" + TestUtil.FreePort() + "/", null, null, out rp));
    }

    [Fact]
    public void RequestCarriesVerbBodyHeadersAndCredentials()
    {
        ReturnParameters rp;
        using (TestWeb web = new TestWeb(c =>
        {
            // Answers 401 with a Basic challenge until a request carries Authorization, so an OK
            // result shows the check sent credentials.
            if (c.Request.Headers["Authorization"] == null) { c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"t\""); TestWeb.Write(c, 401, ""); }
            else TestWeb.Write(c, 200, "ok");
        }))
        {
            // The password is passed encrypted, while the header checked below carries the plain
            // pw, so the check must decrypt it before use.
            string pass = EncDec.encrypt("pw", "<ENCRYPTION_KEY>");
            // Global headers, site headers, content type and body are all given, and the lowercase
            // verb is expected to go out as POST.
            WebCheckResult r = SiteCheck.CheckWebsiteHost(web.Url + "api", "ok", null, true, "user", pass, "X-Global: 1", null,
                "post", "application/json", "X-Site: 2", "{\"a\":1}", true, out rp);
            Assert.Equal(WebCheckResult.OK, r);
            // The last request recorded is the one that got through with credentials.
            string last = web.Requests[web.Requests.Count - 1];
            Assert.StartsWith("POST /api", last);
            Assert.Contains("X-Global: 1", last);
            Assert.Contains("X-Site: 2", last);
            Assert.Contains("application/json", last);
            Assert.Contains("Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("user:pw")), last);
            Assert.EndsWith("{\"a\":1}", last);
        }
    }

    [Fact]
    public void HostCheckConnectsToThePort()
    {
        ReturnParameters rp;
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        // An address without a scheme is checked by connecting to the port: OK while the listener
        // is open, FAILED once it is stopped.
        Assert.Equal(WebCheckResult.OK, check("127.0.0.1:" + port, null, null, out rp));
        l.Stop();
        Assert.Equal(WebCheckResult.FAILED, check("127.0.0.1:" + port, null, null, out rp));
    }
}
