using System;
using System.Globalization;
using System.IO;

namespace SiteMonitorE.Common
{
    public enum ActivityLogType { INFO, ALERT, FATAL }

    /// <summary>
    /// Appends to sme_activity.log in the log folder, one line an entry.
    /// </summary>
    public class ActivityLog : IDisposable
    {
        static readonly object fileLock = new object();
        readonly string fileName;

        public ActivityLog(string logPath)
        {
            Directory.CreateDirectory(logPath);
            fileName = Path.Combine(logPath, "sme_activity.log");
        }

        public void WriteEntry(string text, ActivityLogType type)
        {
            lock (fileLock)
                File.AppendAllText(fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + type + ": " + text + Environment.NewLine);
        }

        public void Close() { }

        public void Dispose() { Close(); }
    }

    /// <summary>
    /// The results log of one site, or of all sites together: &lt;name&gt;.csv with lines
    /// "date,name,ms,status,result", or &lt;name&gt;.log as text.
    /// </summary>
    public class SiteLog : IDisposable
    {
        public static string FolderPath;

        readonly string name;
        StreamWriter writer;
        readonly bool csv;

        /// <summary>The log of one site.</summary>
        public SiteLog(string name, bool csv) : this(name, false, csv) { }

        /// <summary>The log of all sites when allSites is set; each line then names its site.</summary>
        public SiteLog(string name, bool allSites, bool csv)
        {
            this.name = name;
            this.csv = csv;
            string file = name;
            foreach (char c in Path.GetInvalidFileNameChars()) file = file.Replace(c, '_');
            Directory.CreateDirectory(FolderPath);
            writer = new StreamWriter(new FileStream(Path.Combine(FolderPath, file + (csv ? ".csv" : ".log")), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
        }

        public void Write(WebCheckResult wcr, double ms, int status)
        {
            Write(name, wcr, ms, status);
        }

        public void Write(string name, WebCheckResult wcr, double ms, int status)
        {
            string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            string t = ms.ToString("0", CultureInfo.InvariantCulture);
            if (csv)
                writer.WriteLine("{0},{1},{2},{3},{4}", dt, (name ?? string.Empty).Replace(',', ' '), t, status, wcr);
            else
                writer.WriteLine("{0} [{1}] {2} {3}ms status {4}", dt, name, wcr, t, status);
            writer.Flush();
        }

        public void Close()
        {
            if (writer != null) writer.Close();
            writer = null;
        }

        public void Dispose() { Close(); }
    }
}
