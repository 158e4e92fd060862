/*
 * Runs inside the ASP.NET application's domain and turns a raw request handed over by Server into
 * a complete HTTP/1.1 response. Host.Process maps the URL to a file under the application folder.
 * It answers a 404 or a trailing-slash redirect itself; otherwise it wraps the request in a
 * Request, hands it to HttpRuntime and blocks until the runtime signals the end. Request feeds the
 * runtime the preloaded headers and body and collects the status, headers and body it sends back.
 * Response then joins these into one byte array with its own Content-Length and Connection: close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace SiteMonitorE.Web
{
    public static partial class Cassini
    {
        /// <summary>
        /// Lives in the application's domain and runs each request through the ASP.NET runtime.
        /// </summary>
        public class Host : MarshalByRefObject
        {
            /// <summary>
            /// Returning null gives the remoting lease no expiry, so the proxy Server holds across
            /// domains stays valid for as long as this domain lives.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }

            /// <summary>
            /// Runs one request and returns the whole HTTP response.
            /// </summary>
            public byte[] Process(string verb, string rawUrl, string protocol, string headers, byte[] body, string remoteAddress, string localAddress, int port)
            {
                string appPath = HttpRuntime.AppDomainAppVirtualPath;
                string path = rawUrl, query = string.Empty;
                // Only the part before the first '?' is URL-decoded; the query string is passed on
                // as sent.
                int q = rawUrl.IndexOf('?');
                if (q >= 0)
                {
                    path = rawUrl.Substring(0, q);
                    query = rawUrl.Substring(q + 1);
                }
                path = HttpUtility.UrlDecode(path);

                // rel is the path below the application's virtual path, without leading slashes:
                // with appPath /SiteMonitor, /SiteMonitor/sites/ gives sites/, and a path not
                // under appPath gives null.
                string rel = path.Length >= appPath.Length && path.StartsWith(appPath, StringComparison.OrdinalIgnoreCase) ? path.Substring(appPath.Length).TrimStart('/') : null;
                // A path outside the application, or any relative part containing .., gets a bare
                // 404 without reaching the runtime.
                if (rel == null || rel.Contains(".."))
                    return simple(404, "Not Found", null);

                string physical = Path.Combine(HttpRuntime.AppDomainAppPath, rel);
                if (Directory.Exists(physical))
                {
                    // A directory requested without a trailing slash is redirected to the same
                    // path with one, keeping the query, so relative links in its page resolve
                    // under it.
                    if (!path.EndsWith("/"))
                        return simple(302, "Found", path + "/" + (query.Length > 0 ? "?" + query : ""));
                    // Because the path ends in '/', rel is empty or ends in '/', so appending
                    // gives Default.aspx or, for example, sites/Default.aspx.
                    if (File.Exists(Path.Combine(physical, "Default.aspx")))
                        rel += "Default.aspx";
                }

                Request wr = new Request(rel, query, verb, rawUrl, protocol, headers, body, remoteAddress, localAddress, port);
                // ProcessRequest may finish on another thread; WaitOne blocks until EndOfRequest
                // sets Done, and only then is the collected response complete.
                HttpRuntime.ProcessRequest(wr);
                wr.Done.WaitOne();
                return wr.Response();
            }

            /// <summary>
            /// Builds a response with no body: simple(302, "Found", "/SiteMonitor/") gives the
            /// status line, a Location header, Content-Length: 0 and Connection: close.
            /// </summary>
            private static byte[] simple(int status, string text, string location)
            {
                string r = "HTTP/1.1 " + status + " " + text + "\r\n" + (location != null ? "Location: " + location + "\r\n" : "") + "Content-Length: 0\r\nConnection: close\r\n\r\n";
                return Encoding.ASCII.GetBytes(r);
            }

            public void Shutdown()
            {
                HostingEnvironment.InitiateShutdown();
            }
        }

        /// <summary>
        /// One request with its headers and body, and the response it collects.
        /// </summary>
        internal class Request : SimpleWorkerRequest
        {
            /// <summary>
            /// Set by EndOfRequest; Process waits on it before calling Response.
            /// </summary>
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            readonly string verb, rawUrl, protocol, remoteAddress, localAddress, page;
            readonly byte[] body;
            readonly int port;
            /// <summary>
            /// Indexed by the runtime's known-header numbers; slots for headers that were not sent
            /// stay null.
            /// </summary>
            readonly string[] known = new string[RequestHeaderMaximum];
            readonly List<string[]> unknown = new List<string[]>();
            int status = 200;
            string statusText = "OK";
            readonly StringBuilder responseHeaders = new StringBuilder();
            readonly MemoryStream responseBody = new MemoryStream();

            public Request(string page, string query, string verb, string rawUrl, string protocol, string headers, byte[] body, string remoteAddress, string localAddress, int port)
                : base(page, query, TextWriter.Null)
            {
                this.page = page;
                this.verb = verb;
                this.rawUrl = rawUrl;
                this.protocol = protocol;
                this.body = body;
                this.remoteAddress = remoteAddress;
                this.localAddress = localAddress;
                this.port = port;
                // Server.readLine has already stripped '\r', so splitting on '\n' is enough. A
                // line with no colon, or one that starts with a colon, is skipped. A repeated
                // known header keeps its last value; a repeated other header keeps every copy, but
                // GetUnknownRequestHeader returns the first.
                foreach (string line in headers.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0) continue;
                    string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                    int index = GetKnownRequestHeaderIndex(name);
                    if (index >= 0) known[index] = value;
                    else unknown.Add(new string[] { name, value });
                }
            }

            // The page's whole path is the file path; SimpleWorkerRequest would take what follows
            // a page's first '/' as path info.
            public override string GetUriPath() { return GetFilePath(); }
            /// <summary>
            /// A virtual path of /SiteMonitor and a page of sites/Default.aspx give
            /// /SiteMonitor/sites/Default.aspx; TrimEnd avoids a double slash when the application
            /// sits at /.
            /// </summary>
            public override string GetFilePath() { return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/" + page; }
            public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, page); }
            public override string GetPathInfo() { return string.Empty; }
            public override string GetHttpVerbName() { return verb; }
            public override string GetHttpVersion() { return protocol; }
            public override string GetRawUrl() { return rawUrl; }
            public override string GetRemoteAddress() { return remoteAddress; }
            public override string GetLocalAddress() { return localAddress; }
            public override int GetLocalPort() { return port; }
            public override string GetServerName() { return "localhost"; }
            public override string GetKnownRequestHeader(int index) { return known[index]; }

            public override string GetUnknownRequestHeader(string name)
            {
                foreach (string[] h in unknown)
                    if (string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase)) return h[1];
                return null;
            }

            public override string[][] GetUnknownRequestHeaders() { return unknown.ToArray(); }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override int GetPreloadedEntityBodyLength() { return body.Length; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int GetTotalEntityBodyLength() { return body.Length; }
            /// <summary>
            /// Server has already read the whole body and it is preloaded, so there is never more
            /// to read.
            /// </summary>
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                status = statusCode;
                statusText = statusDescription;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                // Content-Length and Connection from the runtime are dropped because Response
                // writes its own, counted from the collected body.
                if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase)) return;
                responseHeaders.Append(name).Append(": ").Append(value).Append("\r\n");
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                responseBody.Write(data, 0, length);
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    // A negative length means to the end of the file: offset 100 in a 1000-byte
                    // file reads 900 bytes. If the file turns out shorter, the loop stops early
                    // and only what was read is written.
                    if (length < 0) length = fs.Length - offset;
                    byte[] data = new byte[length];
                    int read = 0;
                    while (read < length)
                    {
                        int n = fs.Read(data, read, (int)length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    responseBody.Write(data, 0, read);
                }
            }

            public override void SendResponseFromFile(IntPtr handle, long offset, long length)
            {
                throw new NotSupportedException();
            }

            public override void FlushResponse(bool finalFlush) { }

            public override void EndOfRequest()
            {
                Done.Set();
            }

            public byte[] Response()
            {
                // The header text is encoded as UTF-8 and the body bytes are appended after it;
                // Content-Length counts only the body.
                string head = "HTTP/1.1 " + status + " " + statusText + "\r\n" + responseHeaders + "Content-Length: " + responseBody.Length + "\r\nConnection: close\r\n\r\n";
                MemoryStream ms = new MemoryStream();
                byte[] h = Encoding.UTF8.GetBytes(head);
                ms.Write(h, 0, h.Length);
                responseBody.WriteTo(ms);
                return ms.ToArray();
            }
        }
    }
}
