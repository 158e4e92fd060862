// Replacement for an SMS provider's HTTP gateway, on this machine: it takes the form that
// SiteMonitorE.Common.HttpSMSGateway posts (user, password, api_id, to, text), records each
// message as a line "to<TAB>text" in a file and answers 200.
// Start: mono StubServers.exe sms <port> <file>   (SMS setting smsRes1 = http://localhost:<port>/)
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;

namespace Stubs
{
    public class SmsGatewayServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string file;

        public SmsGatewayServer(int port, string file)
        {
            this.file = file;
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); } catch (Exception) { return; }
                NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
                if (string.IsNullOrEmpty(form["to"]) || string.IsNullOrEmpty(form["text"]))
                {
                    c.Response.StatusCode = 400;
                }
                else
                {
                    lock (this) File.AppendAllText(file, form["to"] + "\t" + form["text"] + Environment.NewLine);
                }
                c.Response.Close();
            }
        }

        public void Dispose() { listener.Stop(); }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            IDisposable server = args[0] == "sms"
                ? (IDisposable)new SmsGatewayServer(int.Parse(args[1]), args[2])
                : new UpdateServer(int.Parse(args[1]), args[2]);
            Console.WriteLine(args[0] + " server on port " + args[1] + "; Enter stops it.");
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            server.Dispose();
        }
    }
}
