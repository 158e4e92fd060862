/*
 * Runs a SQL script against the user database once per application start, through whichever
 * ADO.NET provider the connection string names.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Web;

namespace SiteMonitor
{
    public class Global : HttpApplication
    {
        /// <summary>
        /// Makes the user accounts' tables when they are missing (App_Data/users.sql).
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["SiteMonitorUsers"];
            // The factory comes from the configured ProviderName, so the script must be in that
            // provider's SQL dialect.
            using (DbConnection con = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection())
            {
                con.ConnectionString = cs.ConnectionString;
                con.Open();
                using (DbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(Server.MapPath("~/App_Data/users.sql"));
                    // The whole script runs as one command, and errors here are not caught.
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
