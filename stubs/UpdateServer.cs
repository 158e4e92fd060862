// Replacement for the product's update server, on this machine: it answers every request with the
// latest version number it was given, which SiteMonitorE.Common.CheckUpdates compares with its own.
// Start: mono StubServers.exe update <port> <version>   (service setting UpdateUrl = http://localhost:<port>/version)
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class UpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public UpdateServer(int port, string version)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            byte[] answer = Encoding.ASCII.GetBytes(version);
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext c = listener.GetContext();
                        c.Response.OutputStream.Write(answer, 0, answer.Length);
                        c.Response.Close();
                    }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Stop(); }
    }
}
