/*
 * Runs one availability check and reports its result along with time taken, status code, body and
 * resolved address. CheckWebsiteHost chooses by URL scheme: checkWeb builds an HttpWebRequest from
 * the site settings and judges the status code and body text, while checkHost resolves the host
 * and then either opens a TCP connection or pings. Both use the static timeouts, which are shared
 * by every check, and both fill the caller's ReturnParameters. Exceptions inside the two checks
 * become FAILED or Timeout instead of reaching the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace SiteMonitorE.Common
{
    /// <summary>
    /// What a check found besides its result.
    /// </summary>
    public class ReturnParameters
    {
        /// <summary>
        /// Measured from before DNS resolution, so name lookup time is included.
        /// </summary>
        public TimeSpan TimeTaken;
        public string Content = string.Empty;
        public int StatusCode;
        /// <summary>
        /// Stays empty when resolution fails.
        /// </summary>
        public string IP = string.Empty;
    }

    public static class SiteCheck
    {
        /// <summary>Seconds.</summary>
        public static int HttpTimeout = 30;
        /// <summary>Seconds.</summary>
        public static int TcpTimeout = 10;
        /// <summary>Culture used to decrypt the stored site passwords.</summary>
        public static string uiCulture;

        /// <summary>
        /// An http or https URL is fetched; anything else is a host: "host:port" is a TCP
        /// connect, a plain "host" a ping. txt must occur in the body and scmatch lists the
        /// accepted status codes (',' or ';' separated); without scmatch an error status fails.
        /// Headers are "Name: value" lines.
        /// </summary>
        public static WebCheckResult CheckWebsiteHost(string url, string txt, ProxySettings proxy, bool ecred, string euser, string epass,
            string customHttpHeaders, string scmatch, string verb, string contenttype, string headers, string senddata,
            bool allowredirect, out ReturnParameters rp)
        {
            // Assigned first, as an out parameter must be, so the caller has one on every return.
            rp = new ReturnParameters();
            url = url.Trim();
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return checkWeb(url, txt, proxy, ecred, euser, epass, customHttpHeaders, scmatch, verb, contenttype, headers, senddata, allowredirect, rp);
            return checkHost(url, rp);
        }

        private static string resolve(string host)
        {
            IPAddress ip;
            if (IPAddress.TryParse(host, out ip)) return ip.ToString();
            // Takes the first DNS answer, which may be IPv6; an unknown name throws, and the
            // calling check turns that into FAILED.
            return Dns.GetHostAddresses(host).First().ToString();
        }

        private static WebCheckResult checkHost(string host, ReturnParameters rp)
        {
            int port = -1;
            int colon = host.LastIndexOf(':');
            // Example: "example.org:443" splits into example.org and port 443, while a non-numeric
            // tail or a leading colon leaves the whole text as host; TryParse sets port to 0 on
            // failure, so it is reset to -1.
            if (colon > 0 && int.TryParse(host.Substring(colon + 1), out port))
                host = host.Substring(0, colon);
            else
                port = -1;
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                rp.IP = resolve(host);
                // A parsed port of 0 or less fails this test, so "host:0" pings "host" with the
                // port stripped.
                if (port > 0)
                {
                    using (TcpClient tc = new TcpClient())
                    {
                        IAsyncResult ar = tc.BeginConnect(rp.IP, port, null, null);
                        // Waits TcpTimeout seconds, 10 by default, and returns Timeout while the
                        // connect may still be pending; the using then disposes the client.
                        if (!ar.AsyncWaitHandle.WaitOne(TcpTimeout * 1000))
                            return WebCheckResult.Timeout;
                        // EndConnect rethrows a refused or failed connect, which the catch turns
                        // into FAILED.
                        tc.EndConnect(ar);
                    }
                }
                else
                {
                    using (Ping ping = new Ping())
                    {
                        // The same TcpTimeout applies; any status other than TimedOut or Success,
                        // such as an unreachable destination, gives FAILED.
                        PingReply reply = ping.Send(rp.IP, TcpTimeout * 1000);
                        if (reply.Status == IPStatus.TimedOut) return WebCheckResult.Timeout;
                        if (reply.Status != IPStatus.Success) return WebCheckResult.FAILED;
                    }
                }
                return WebCheckResult.OK;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error:CheckHost " + ex.Message);
                return WebCheckResult.FAILED;
            }
            finally
            {
                // Runs on every path, including the early returns, so TimeTaken is always set.
                rp.TimeTaken = sw.Elapsed;
            }
        }

        /// <summary>
        /// Lines with no colon or a leading colon are skipped, and a repeated name keeps the last
        /// value; User-Agent, Accept, Referer and Content-Type go through properties because
        /// HttpWebRequest rejects them in Headers.
        /// </summary>
        private static void addHeaders(HttpWebRequest req, string lines)
        {
            if (string.IsNullOrWhiteSpace(lines)) return;
            foreach (string line in lines.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (string.Equals(name, "User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = value;
                else if (string.Equals(name, "Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = value;
                else if (string.Equals(name, "Referer", StringComparison.OrdinalIgnoreCase)) req.Referer = value;
                else if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = value;
                else req.Headers[name] = value;
            }
        }

        private static WebCheckResult checkWeb(string url, string txt, ProxySettings proxy, bool ecred, string euser, string epass,
            string customHttpHeaders, string scmatch, string verb, string contenttype, string headers, string senddata,
            bool allowredirect, ReturnParameters rp)
        {
            Stopwatch sw = Stopwatch.StartNew();
            HttpWebResponse resp = null;
            try
            {
                Uri uri = new Uri(url);
                rp.IP = resolve(uri.Host);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                // Example: " post " becomes "POST", and a blank verb gives GET.
                req.Method = string.IsNullOrWhiteSpace(verb) ? "GET" : verb.Trim().ToUpperInvariant();
                // Seconds to milliseconds: the default 30 becomes 30000, applied both to getting
                // the response and to each read or write.
                req.Timeout = HttpTimeout * 1000;
                req.ReadWriteTimeout = HttpTimeout * 1000;
                req.AllowAutoRedirect = allowredirect;
                // Set before the header lines, so a User-Agent line in either header string
                // replaces it.
                req.UserAgent = "SiteMonitor Enterprise";
                // Null means the request goes direct, not through the system default proxy.
                req.Proxy = proxy == null ? null : proxy.CreateProxy();
                if (ecred && !string.IsNullOrEmpty(euser))
                {
                    string pass = string.Empty;
                    if (!string.IsNullOrEmpty(epass))
                        using (SwapCulture.Swap(uiCulture))
                            pass = EncDec.decrypt(epass, "<ENCRYPTION_KEY>");
                    req.Credentials = new NetworkCredential(euser, pass);
                }
                // The global headers go first, so a site's own headers override a global header of
                // the same name.
                addHeaders(req, customHttpHeaders);
                addHeaders(req, headers);
                // A non-empty contenttype overrides any Content-Type header line.
                if (!string.IsNullOrEmpty(contenttype)) req.ContentType = contenttype;
                if (!string.IsNullOrEmpty(senddata))
                {
                    // The body is sent as UTF-8, and ContentLength must be set before the request
                    // stream is opened; with GET, GetRequestStream throws and the check reports
                    // FAILED.
                    byte[] data = Encoding.UTF8.GetBytes(senddata);
                    req.ContentLength = data.Length;
                    using (Stream s = req.GetRequestStream())
                        s.Write(data, 0, data.Length);
                }

                try
                {
                    resp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException we)
                {
                    // A 4xx or 5xx answer arrives as a ProtocolError with a response, which is
                    // judged below like any other; all other errors go to the outer catch.
                    if (we.Status != WebExceptionStatus.ProtocolError || we.Response == null) throw;
                    resp = (HttpWebResponse)we.Response;
                }

                rp.StatusCode = (int)resp.StatusCode;
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    rp.Content = sr.ReadToEnd();
                // The time includes reading the whole body.
                rp.TimeTaken = sw.Elapsed;

                if (!string.IsNullOrWhiteSpace(scmatch))
                {
                    // Spaces also separate codes: "200, 301" gives 200 and 301, so a 404 yields
                    // NOMATCH here rather than FAILED.
                    string[] codes = scmatch.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!codes.Contains(rp.StatusCode.ToString())) return WebCheckResult.NOMATCH;
                }
                else if (rp.StatusCode >= 400)
                {
                    // Without a list, 400 and above fail while 3xx passes, for example a 302 when
                    // redirects are off.
                    return WebCheckResult.FAILED;
                }

                // The text match is ordinal, so case and accents must match exactly.
                if (!string.IsNullOrEmpty(txt) && rp.Content.IndexOf(txt, StringComparison.Ordinal) < 0)
                    return WebCheckResult.NOMATCH;
                return WebCheckResult.OK;
            }
            catch (WebException we)
            {
                rp.TimeTaken = sw.Elapsed;
                Trace.WriteLine("error:CheckWeb " + we.Status + " " + we.Message);
                // Only WebExceptionStatus.Timeout maps to Timeout; DNS, connect and TLS errors
                // give FAILED.
                return we.Status == WebExceptionStatus.Timeout ? WebCheckResult.Timeout : WebCheckResult.FAILED;
            }
            catch (Exception ex)
            {
                rp.TimeTaken = sw.Elapsed;
                Trace.WriteLine("error:CheckWeb " + ex.Message);
                return WebCheckResult.FAILED;
            }
            finally
            {
                // Runs on every path, including the NOMATCH returns, so the connection is
                // released.
                if (resp != null) resp.Close();
            }
        }
    }
}
