/*
 * Shared loopback servers and small utilities for the tests. TestWeb answers HTTP through a
 * handler passed in and logs every request. TestSmtp speaks enough SMTP for a client to log in and
 * deliver, recording recipients, login pairs and message bodies. TestUtil supplies free ports,
 * unique temporary folders and a polling wait. Each server runs on a background thread started in
 * its constructor, and the record lists are locked because that thread fills them while test
 * threads read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// A web server on a free loopback port; the handler answers each request.
/// </summary>
public sealed class TestWeb : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly string Url;
    /// <summary>
    /// Each entry holds the method with path and query, then the headers, then the body, separated
    /// by newlines, and is added before the handler runs.
    /// </summary>
    public readonly List<string> Requests = new List<string>();

    public TestWeb(Action<HttpListenerContext> handler)
    {
        Url = "http://127.0.0.1:" + TestUtil.FreePort() + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        // The loop exits once Dispose stops the listener; any other exception, including one from
        // the handler, is swallowed so the next request is still served.
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext c = listener.GetContext();
                    // The body is read before the handler runs, so the record holds it whatever
                    // the handler does.
                    string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    lock (Requests) Requests.Add(c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + "\n" + c.Request.Headers + "\n" + body);
                    handler(c);
                    // Closing after the handler sends whatever status and body it set; a handler
                    // that writes nothing gives an empty 200.
                    c.Response.Close();
                }
                catch (Exception) { }
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// The status is set before writing, since headers go out with the first body bytes.
    /// </summary>
    public static void Write(HttpListenerContext c, int status, string text)
    {
        c.Response.StatusCode = status;
        byte[] b = Encoding.UTF8.GetBytes(text);
        c.Response.OutputStream.Write(b, 0, b.Length);
    }

    public void Dispose() { listener.Stop(); }
}

/// <summary>
/// An SMTP server on a free loopback port that records what it receives (AUTH LOGIN/PLAIN
/// accepted).
/// </summary>
public sealed class TestSmtp : IDisposable
{
    readonly TcpListener listener;
    public readonly int Port;
    public readonly List<string> Messages = new List<string>();
    public readonly List<string> Recipients = new List<string>();
    public readonly List<string> Auth = new List<string>();

    public TestSmtp()
    {
        // Port 0 lets the system pick a free port, read back on the next lines.
        listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // One thread takes sessions one after another, so a second client waits until the first
        // quits or disconnects; a failing session is dropped and the next one accepted.
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                try { session(c); } catch (Exception) { }
            }
        }) { IsBackground = true }.Start();
    }

    void session(TcpClient c)
    {
        using (c)
        {
            NetworkStream ns = c.GetStream();
            StreamReader r = new StreamReader(ns);
            StreamWriter w = new StreamWriter(ns) { AutoFlush = true, NewLine = "\r\n" };
            w.WriteLine("220 test");
            string line;
            while ((line = r.ReadLine()) != null)
            {
                string cmd = line.ToUpperInvariant();
                // EHLO gets a two-line reply offering both login methods, so the client may choose
                // either.
                if (cmd.StartsWith("EHLO")) { w.WriteLine("250-test"); w.WriteLine("250 AUTH LOGIN PLAIN"); }
                else if (cmd.StartsWith("AUTH LOGIN"))
                {
                    // The two 334 prompts are sent as written; the client's answers are base64
                    // lines, decoded and stored as user:password.
                    w.WriteLine("334 VXNlcm5hbWU6");
                    string u = r.ReadLine();
                    w.WriteLine("334 UGFzc3dvcmQ6");
                    string p = r.ReadLine();
                    lock (Auth) Auth.Add(b64(u) + ":" + b64(p));
                    w.WriteLine("235 ok");
                }
                else if (cmd.StartsWith("AUTH PLAIN"))
                {
                    // Substring(11) drops the command and its space; the decoded value splits on
                    // NUL into an authorisation id, the user and the password, so NUL user NUL
                    // secret is stored as user:secret.
                    string[] parts = b64(line.Substring(11)).Split('\0');
                    lock (Auth) Auth.Add(parts[1] + ":" + parts[2]);
                    w.WriteLine("235 ok");
                }
                else if (cmd.StartsWith("RCPT TO:")) { lock (Recipients) Recipients.Add(line.Substring(8).Trim(' ', '<', '>')); w.WriteLine("250 ok"); }
                else if (cmd.StartsWith("DATA"))
                {
                    w.WriteLine("354 go");
                    StringBuilder sb = new StringBuilder();
                    while ((line = r.ReadLine()) != null && line != ".") sb.AppendLine(line);
                    lock (Messages) Messages.Add(sb.ToString());
                    w.WriteLine("250 ok");
                }
                else if (cmd.StartsWith("QUIT")) { w.WriteLine("221 bye"); return; }
                else w.WriteLine("250 ok");
            }
        }
    }

    /// <summary>
    /// Decodes base64 to UTF-8 text; input that is not base64 throws, which ends the session.
    /// </summary>
    static string b64(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }

    /// <summary>
    /// Host and port in the form the tests put into SmtpServer.
    /// </summary>
    public string Server { get { return "127.0.0.1:" + Port; } }

    public void Dispose() { listener.Stop(); }
}

public static class TestUtil
{
    /// <summary>
    /// Binds port 0 to get a port the system considers free, then releases it for the caller.
    /// </summary>
    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public static string TempDir()
    {
        // A GUID in N format keeps each folder name unique, so tests never share files.
        string d = Path.Combine(Path.GetTempPath(), "smtest" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    public static bool WaitFor(Func<bool> cond, int seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // Polls every 100 ms until the deadline and then checks once more, so a condition that
        // turns true at the last moment still counts.
        while (DateTime.Now < end) { if (cond()) return true; Thread.Sleep(100); }
        return cond();
    }
}
