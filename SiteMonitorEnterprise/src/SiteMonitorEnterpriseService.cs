/*
 * Runs as a Windows service that wires the monitor together. OnStart creates and starts SitesWork,
 * then starts the three services and hosts each at its own WCF address. It then calls PreInit,
 * starts a timer that drives SitesWork.Tick, and launches the embedded web server. OnStop tears
 * these down, and StartService and StopService reach the same code without the service control
 * manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using SiteMonitorE.Common;
using SiteMonitorE.Web;

namespace SiteMonitorEnterprise
{
    /// <summary>
    /// The Windows service: hosts the Config, Status and URLDS services over WCF, checks the
    /// sites on a timer through SitesWork and serves the web front end.
    /// </summary>
    public class SiteMonitorEnterpriseService : ServiceBase
    {
        /// <summary>
        /// Cleared at the start of OnStart and set before any teardown in OnStop.
        /// </summary>
        public bool Stopped;

        private PortConf portConf;
        private SitesWork sitesWork;
        private Timer timer;
        private Cassini.Server web;
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private readonly List<ICBase> services = new List<ICBase>();

        public SiteMonitorEnterpriseService()
        {
            ServiceName = "SiteMonitorEnterprise";
        }

        public static void Main()
        {
            ServiceBase.Run(new SiteMonitorEnterpriseService());
        }

        protected override void OnStart(string[] args)
        {
            Stopped = false;
            portConf = new PortConf();
            string rootDir = Path.GetDirectoryName(typeof(SiteMonitorEnterpriseService).Assembly.Location);

            sitesWork = new SitesWork(EventLog, portConf, this);
            sitesWork.Start();

            foreach (ICBase svc in new ICBase[] { new CConfig(), new CStatus(), new CUrlDS() })
            {
                svc.Start(rootDir);
                // The address is the configured host and remoting port, with the service's Name as
                // its path.
                ServiceHost host = new ServiceHost(svc, new Uri("http://" + portConf.GetHost() + ":" + portConf.RemotingPort + "/" + svc.Name));
                host.AddServiceEndpoint(svc.WCFContract, SitesWork._CreateBinding(), "");
                host.Open();
                services.Add(svc);
                hosts.Add(host);
            }

            // PreInit runs only after all three hosts are open.
            sitesWork.PreInit();

            // A configured interval below 1 becomes 1 second; the first tick fires at once because
            // the due time is zero.
            int interval = Math.Max(1, Preferences.LoadWithRetry(Path.Combine(rootDir, "Data", "smeconfig.xml")).checkInterval);
            timer = new Timer(o => sitesWork.Tick(null), null, TimeSpan.Zero, TimeSpan.FromSeconds(interval));

            web = new Cassini.Server(portConf.WebPort, "/SiteMonitor", Path.Combine(rootDir, "www"));
            web.Start();
        }

        protected override void OnStop()
        {
            Stopped = true;
            // The timer is disposed first so no new tick starts against parts being torn down.
            if (timer != null) timer.Dispose();
            if (sitesWork != null) sitesWork.Stop();
            foreach (ServiceHost host in hosts)
            {
                // Abort forcibly tears down a host whose graceful Close fails, so the loop still
                // reaches every host.
                try { host.Close(); } catch (Exception) { host.Abort(); }
            }
            hosts.Clear();
            foreach (ICBase svc in services) svc.Stop();
            services.Clear();
            if (web != null) web.Stop();
        }

        internal void StartService() { OnStart(new string[0]); }

        internal void StopService() { OnStop(); }
    }
}
