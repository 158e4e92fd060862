// Stand-in: the licence key scheme is not part of this source, so this class refuses every key.
// No key is made here and nothing passes the trial through it.
using System;

namespace SiteMonitorE.Common
{
    public static class KeyDE
    {
        public static string DecodeKey(string key)
        {
            throw new NotSupportedException("Licence keys cannot be checked in this build.");
        }

        public static bool CheckKey(string hwid)
        {
            return false;
        }
    }
}
