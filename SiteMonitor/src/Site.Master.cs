/*
 * Gives pages that use this master the general settings, fetched lazily from the Config service
 * through Helper and kept in a field for the life of the page object.
 */
using System;
using System.Web.UI;
using SiteMonitorE.Common;

namespace SiteMonitor
{
    public partial class SiteMaster : MasterPage
    {
        private GeneralConfig generalSMConfig;

        /// <summary>
        /// The general settings, read from the Config service once per request.
        /// </summary>
        public GeneralConfig GeneralSMConfig
        {
            get
            {
                // If the service returns null, the field stays null and the next read calls the
                // service again.
                if (generalSMConfig == null)
                {
                    SiteMonitorCConfig.CConfigClient client = Helper.GetConfigClient();
                    generalSMConfig = client.GetGeneralConfig();
                    client.Close();
                }
                return generalSMConfig;
            }
        }
    }
}
