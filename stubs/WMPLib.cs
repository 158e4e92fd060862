// Stand-in for Windows Media Player's COM object (WMPLib), which is not on this machine. It reads
// the file it is given and raises PlayStateChange through playing (3), media ended (8) and
// stopped (1), as the player does, so that PlaySound's own code runs; it makes no sound.
using System;
using System.IO;
using System.Threading;

namespace WMPLib
{
    public class WindowsMediaPlayer
    {
        public string URL { get; set; }

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public readonly WMPControls controls;

        public WindowsMediaPlayer()
        {
            controls = new WMPControls(this);
        }

        internal void Play()
        {
            byte[] sound = File.ReadAllBytes(URL);
            Console.WriteLine("Playing " + URL + " (" + sound.Length + " bytes)");
            ThreadPool.QueueUserWorkItem(o =>
            {
                foreach (int state in new int[] { 3, 8, 1 })
                    if (PlayStateChange != null) PlayStateChange(state);
            });
        }
    }

    public class WMPControls
    {
        readonly WindowsMediaPlayer player;

        internal WMPControls(WindowsMediaPlayer player)
        {
            this.player = player;
        }

        public void play()
        {
            player.Play();
        }
    }
}
