/*
 * Plays the first argument's file through Windows Media Player repeatedly, with each pass blocking
 * on an event that the play-state handler sets at state 1.
 */
using System.Threading;
using System.Runtime.InteropServices;
using WMPLib;

namespace PlaySound
{
    class Program
    {
        static ManualResetEvent mre = new ManualResetEvent(false);

        /// <summary>
        /// PlaySound.exe "file" repeat: plays the file repeat times (at least once), one after
        /// the other.
        /// </summary>
        static void Main(string[] args)
        {
            int repeat = 1;
            // A failed parse leaves repeat at 0, which the next line raises to 1.
            if (args.Length > 1) int.TryParse(args[1], out repeat);
            if (repeat < 1) repeat = 1;

            WindowsMediaPlayer player = new WindowsMediaPlayer();
            player.PlayStateChange += new _WMPOCXEvents_PlayStateChangeEventHandler(PlayState);
            for (int i = 0; i < repeat; i++)
            {
                // Reset first so that a signal from the previous pass cannot release the wait
                // early.
                mre.Reset();
                player.URL = args[0];
                player.controls.play();
                mre.WaitOne();
            }
        }

        private static void PlayState(int NewState)
        {
            if (NewState == 1)
            {
                mre.Set();
            }
        }
    }
}


namespace WMPLib
{
    /// <summary>
    /// Declares the event delegate type locally, matched to the COM type by TypeIdentifier.
    /// </summary>
    [TypeIdentifier("6bf52a50-394a-11d3-b153-00c04f79faa6", "WMPLib._WMPOCXEvents_PlayStateChangeEventHandler")]
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler([In] int NewState);
}
