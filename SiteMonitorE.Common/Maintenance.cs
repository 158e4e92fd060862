/*
 * Stores the maintenance windows as XML and decides whether a window holds now for a monitoring
 * group. Load and Save read and rewrite the whole list at once. Each window tests, in order, its
 * group, its date range, its weekday flags and its time of day against the local clock. DoesApply
 * adds the rule that a check-but-no-notify window never stops checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SiteMonitorE.Common
{
    /// <summary>
    /// The maintenance windows, saved in Data\maintenance.xml.
    /// </summary>
    public class Maintenance
    {
        public List<MaintenanceWindow> Windows = new List<MaintenanceWindow>();

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(Maintenance));

        /// <summary>
        /// No windows when the file is missing.
        /// </summary>
        public static Maintenance Load(string file)
        {
            if (!File.Exists(file)) return new Maintenance();
            // Read-write sharing lets the file be loaded while another handle has it open.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return (Maintenance)serializer.Deserialize(fs);
        }

        public static void Save(string file, Maintenance m)
        {
            // GetFullPath gives a bare file name such as maintenance.xml a directory, and creating
            // that directory lets a first save succeed.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                serializer.Serialize(fs, m);
        }
    }

    public class MaintenanceWindow
    {
        public string ID;
        public string Name;
        public string Desc;
        public string SetBy;
        public DateTime LastModify;
        public DateTime WindowStart;
        public DateTime WindowEnd;
        public bool AppliesToMonday;
        public bool AppliesToTuesday;
        public bool AppliesToWednesday;
        public bool AppliesToThursday;
        public bool AppliesToFriday;
        public bool AppliesToSaturday;
        public bool AppliesToSunday;
        public string Group;
        public bool CheckButNoNotif;
        /// <summary>Only the time of day counts; both at midnight means all day.</summary>
        public DateTime TimeStart;
        public DateTime TimeEnd;

        /// <summary>
        /// True when the window stops the group's checks now (a window that checks but does not
        /// notify never does).
        /// </summary>
        public bool DoesApply(string group)
        {
            return !CheckButNoNotif && DoesApplyNotify(group);
        }

        /// <summary>
        /// True when the window stops the group's notifications now.
        /// </summary>
        public bool DoesApplyNotify(string group)
        {
            DateTime now = DateTime.Now;
            // A null group on either side counts as empty, and case is ignored, so a window for
            // "Web" also covers "web".
            if (!string.Equals(Group ?? string.Empty, group ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)) return false;
            // Both ends are full dates and times, and both are inclusive.
            if (now < WindowStart || now > WindowEnd) return false;
            if (!AppliesTo(now.DayOfWeek)) return false;
            if (TimeStart.TimeOfDay == TimeSpan.Zero && TimeEnd.TimeOfDay == TimeSpan.Zero) return true;
            // Both ends are inclusive: with 08:00 to 17:00, a check at exactly 17:00 still falls
            // inside.
            return now.TimeOfDay >= TimeStart.TimeOfDay && now.TimeOfDay <= TimeEnd.TimeOfDay;
        }

        private bool AppliesTo(DayOfWeek d)
        {
            switch (d)
            {
                case DayOfWeek.Monday: return AppliesToMonday;
                case DayOfWeek.Tuesday: return AppliesToTuesday;
                case DayOfWeek.Wednesday: return AppliesToWednesday;
                case DayOfWeek.Thursday: return AppliesToThursday;
                case DayOfWeek.Friday: return AppliesToFriday;
                case DayOfWeek.Saturday: return AppliesToSaturday;
                // Sunday is the only day left for the default.
                default: return AppliesToSunday;
            }
        }
    }
}
