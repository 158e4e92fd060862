using System.Threading;
using System.Runtime.InteropServices;
using WMPLib;

namespace PlaySound
{
    class Program
    {
        /// <summary>
        /// Manual reset, so once set it stays signaled for every waiter.
        /// </summary>
        static ManualResetEvent mre = new ManualResetEvent(false);

        private static void PlayState(int NewState)
        {
            // State 1 is the player's stopped state; any other state leaves the event unsignaled.
            if (NewState == 1)
            {
                mre.Set();
            }
        }
    }
}


namespace WMPLib
{
    [TypeIdentifier("6bf52a50-394a-11d3-b153-00c04f79faa6", "WMPLib._WMPOCXEvents_PlayStateChangeEventHandler")]
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler([In] int NewState);
}
