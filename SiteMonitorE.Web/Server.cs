/*
 * Accepts TCP connections on a port and serves each one through a Host living in a separate
 * ASP.NET application domain. Start refreshes this assembly in the application's bin, creates the
 * Host, opens the listener and starts a background loop that hands each accepted socket to the
 * thread pool. serve parses the request line, headers and body by hand, passes them to
 * Host.Process and writes back the returned bytes, recreating the Host once if its domain has
 * unloaded. Stop closes the listener, which ends the accept loop, and then shuts the application
 * down.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Hosting;

namespace SiteMonitorE.Web
{
    /// <summary>
    /// The embedded web server; SiteMonitorE.Web.Cassini.Server is what its callers name.
    /// </summary>
    public static partial class Cassini
    {
        /// <summary>
        /// Serves the ASP.NET application in physicalPath on all the machine's addresses at port
        /// under virtualPath. The application runs in its own domain made by ApplicationHost; each
        /// connection carries one request.
        /// </summary>
        public class Server
        {
            readonly int port;
            readonly string virtualPath;
            readonly string physicalPath;
            TcpListener listener;
            Host host;

            public Server(int port, string virtualPath, string physicalPath)
            {
                this.port = port;
                this.virtualPath = virtualPath;
                this.physicalPath = Path.GetFullPath(physicalPath);
            }

            public void Start()
            {
                // The application's domain loads Host from its own bin folder.
                string bin = Path.Combine(physicalPath, "bin");
                string self = typeof(Server).Assembly.Location;
                string copy = Path.Combine(bin, Path.GetFileName(self));
                // Copies only when the bin copy is missing or older than the running assembly, so
                // a newer build replaces it and an unchanged one is left alone.
                if (!File.Exists(copy) || File.GetLastWriteTimeUtc(copy) < File.GetLastWriteTimeUtc(self))
                {
                    Directory.CreateDirectory(bin);
                    File.Copy(self, copy, true);
                }
                host = createHost();
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                // A background thread, so the accept loop does not keep the process alive.
                new Thread(accept) { IsBackground = true }.Start();
            }

            public void Stop()
            {
                // Stopping the listener makes a blocked AcceptSocket throw, and with listener null
                // the accept loop then returns.
                if (listener != null) listener.Stop();
                listener = null;
                // If the domain has already unloaded, the call through the proxy throws
                // AppDomainUnloadedException, which is ignored.
                try
                {
                    if (host != null) host.Shutdown();
                }
                catch (AppDomainUnloadedException) { }
                host = null;
            }

            private Host createHost()
            {
                return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), virtualPath, physicalPath);
            }

            private void accept()
            {
                while (true)
                {
                    // The field is read once per pass, so a Stop that nulls it ends the loop.
                    TcpListener l = listener;
                    if (l == null) return;
                    Socket s;
                    try { s = l.AcceptSocket(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(o => serve(s));
                }
            }

            private static string readLine(Stream ns)
            {
                StringBuilder sb = new StringBuilder();
                int b;
                while ((b = ns.ReadByte()) >= 0 && b != '\n')
                    if (b != '\r') sb.Append((char)b);
                // Returns null only at end of stream with nothing read; '\r' bytes are dropped and
                // each byte becomes one char, so a CRLF line reads like an LF one.
                return b < 0 && sb.Length == 0 ? null : sb.ToString();
            }

            private void serve(Socket s)
            {
                using (NetworkStream ns = new NetworkStream(s, true))
                {
                    try
                    {
                        string first = readLine(ns);
                        // An empty or missing request line closes the connection without a
                        // response.
                        if (string.IsNullOrEmpty(first)) return;
                        string[] parts = first.Split(' ');
                        StringBuilder headers = new StringBuilder();
                        int length = 0;
                        string line;
                        // Headers end at the first empty line, and each is kept with a '\n' for
                        // Request to split. "Content-Length:" is 15 characters, so
                        // "Content-Length: 42" gives 42; a value that does not parse throws into
                        // the outer catch.
                        while (!string.IsNullOrEmpty(line = readLine(ns)))
                        {
                            headers.Append(line).Append('\n');
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                length = int.Parse(line.Substring(15).Trim());
                        }
                        byte[] body = new byte[length];
                        // If the client closes early, the loop stops and the rest of body stays
                        // zero-filled.
                        for (int read = 0; read < length; )
                        {
                            int n = ns.Read(body, read, length - read);
                            if (n <= 0) break;
                            read += n;
                        }
                        string remote = ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
                        string local = ((IPEndPoint)s.LocalEndPoint).Address.ToString();
                        // A request line without a version, such as "GET /", is treated as
                        // HTTP/1.0.
                        string protocol = parts.Length > 2 ? parts[2] : "HTTP/1.0";
                        // Wrapped in a delegate so the same call can be retried against a new
                        // Host.
                        Func<byte[]> process = () => host.Process(parts[0], parts[1], protocol, headers.ToString(), body, remote, local, port);
                        byte[] response;
                        try
                        {
                            response = process();
                        }
                        catch (AppDomainUnloadedException)
                        {
                            // The application restarted (a changed Web.config or bin): a new domain serves it.
                            host = createHost();
                            response = process();
                        }
                        ns.Write(response, 0, response.Length);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("error:Cassini " + ex.Message);
                    }
                }
            }
        }
    }
}
