/*
 * Gives the sites file a fixed typed schema whose names match the XML in Utilities.constDS: a
 * dataset named urllist with one table, site. Because the columns exist before any file is read,
 * values load as string, int or bool rather than all as text.
 */
using System;
using System.Data;

namespace SiteMonitorE.Common
{
    /// <summary>
    /// The sites and hosts to monitor (Data\SME_sites.xml): one table, one row a site.
    /// </summary>
    public class urllist : DataSet
    {
        public urllist()
        {
            DataSetName = "urllist";
            DataTable t = Tables.Add("site");
            foreach (string c in new string[] { "id", "name", "url", "txt", "scmatch", "group" })
                t.Columns.Add(c, typeof(string));
            // interval is the only integer column; enabled, email, sms, ecred and allowredirect
            // are booleans, and the rest are strings.
            t.Columns.Add("interval", typeof(int));
            t.Columns.Add("enabled", typeof(bool));
            t.Columns.Add("email", typeof(bool));
            t.Columns.Add("sms", typeof(bool));
            t.Columns.Add("emailadditional", typeof(string));
            t.Columns.Add("smsadditional", typeof(string));
            t.Columns.Add("ecred", typeof(bool));
            foreach (string c in new string[] { "euser", "epass", "verb", "contenttype", "headers", "senddata" })
                t.Columns.Add(c, typeof(string));
            t.Columns.Add("allowredirect", typeof(bool));
        }
    }
}
