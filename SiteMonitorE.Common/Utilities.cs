/*
 * Helpers shared across the program: reading a DataRow column with defaults for a missing column
 * or a null cell, checking an email address, and sending mail over SMTP. Both SendEmail overloads
 * and GMailSender go through send, which parses the server string, builds the message and turns
 * any failure into false with the exception's message in error.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Mail;

namespace SiteMonitorE.Common
{
    public static class Utilities
    {
        /// <summary>
        /// The text of a new sites file: one "dummy" row, which every reader skips.
        /// </summary>
        public const string constDS =
            "<?xml version=\"1.0\" standalone=\"yes\"?>\r\n<urllist>\r\n  <site>\r\n    <name>dummy</name>\r\n    <url>dummy</url>\r\n    <txt />\r\n    <group>Web</group>\r\n    <interval>0</interval>\r\n    <enabled>false</enabled>\r\n  </site>\r\n</urllist>\r\n";

        /// <summary>
        /// Returns the empty string both when the table has no such column and when the cell is
        /// DBNull, so a row loaded without that column still reads.
        /// </summary>
        public static string _readStringDR(DataRow dr, string column)
        {
            if (!dr.Table.Columns.Contains(column) || dr[column] == DBNull.Value) return string.Empty;
            return dr[column].ToString();
        }

        /// <summary>
        /// A missing column or DBNull reads as false; otherwise Convert.ToBoolean decides, and it
        /// throws FormatException on a string other than True or False in any case.
        /// </summary>
        public static bool _readBooleanDR(DataRow dr, string column)
        {
            if (!dr.Table.Columns.Contains(column) || dr[column] == DBNull.Value) return false;
            return Convert.ToBoolean(dr[column]);
        }

        /// <summary>
        /// Like _readBooleanDR, but a missing value reads as true.
        /// </summary>
        public static bool _readBooleanDRNeg(DataRow dr, string column)
        {
            if (!dr.Table.Columns.Contains(column) || dr[column] == DBNull.Value) return true;
            return Convert.ToBoolean(dr[column]);
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;
            try
            {
                MailAddress a = new MailAddress(email.Trim());
                // MailAddress also accepts a form with a display name and angle brackets;
                // requiring its Address to equal the trimmed input rejects that form, so only a
                // bare address passes.
                return a.Address == email.Trim() && a.Host.Length > 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Plain SMTP; server is "host" or "host:port".
        /// </summary>
        public static bool SendEmail(string body, string server, string to, string from, string subject, out string error)
        {
            return send(body, server, to, from, null, null, subject, false, out error);
        }

        /// <summary>
        /// SMTP with the account's credentials, over SSL when ssl is set.
        /// </summary>
        public static bool SendEmail(string body, string server, string to, string from, string user, string pass, string subject, bool ssl, out string error)
        {
            return send(body, server, to, from, user, pass, subject, ssl, out error);
        }

        internal static bool send(string body, string server, string to, string from, string user, string pass, string subject, bool ssl, out string error)
        {
            error = string.Empty;
            try
            {
                string host = server.Trim();
                // The default port follows the SSL flag: 587 with SSL, 25 without, and an explicit
                // port overrides it.
                int port = ssl ? 587 : 25;
                // Splits at the last colon, so "mail:2525" gives host mail and port 2525; colon >
                // 0 ignores a leading colon. A non-numeric port throws and lands in the catch
                // below.
                int colon = host.LastIndexOf(':');
                if (colon > 0)
                {
                    port = int.Parse(host.Substring(colon + 1));
                    host = host.Substring(0, colon);
                }
                using (MailMessage msg = new MailMessage())
                using (SmtpClient smtp = new SmtpClient(host, port))
                {
                    msg.From = new MailAddress(from);
                    // Several recipients may be separated by ';' or ','; empty pieces from doubled
                    // separators are dropped.
                    foreach (string t in to.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        msg.To.Add(t.Trim());
                    msg.Subject = subject;
                    msg.Body = body;
                    smtp.EnableSsl = ssl;
                    // Credentials are set only when a user is given, so the plain overload sends
                    // without authentication.
                    if (!string.IsNullOrEmpty(user))
                        smtp.Credentials = new NetworkCredential(user, pass);
                    smtp.Send(msg);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from parsing the server string to the SMTP send, ends here as false
                // with its message.
                error = ex.Message;
                return false;
            }
        }
    }

    public static class GMailSender
    {
        public static bool SendEmail(string user, string pass, string to, string subject, string body, out string error)
        {
            // The account name serves as both the sender and the login, with SSL on port 587.
            return Utilities.send(body, "smtp.gmail.com:587", to, user, user, pass, subject, true, out error);
        }
    }
}
