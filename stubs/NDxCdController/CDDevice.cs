// Stand-in for the CD/DVD drive device (NDxCdController). A drive is a folder under the folder
// named by the environment variable CDDEVICE_DRIVES: it holds an audio CD when it has .wav tracks
// and a DVD when it has a VIDEO_TS folder. The device polls the folders instead of listening to
// the form's device messages, and "plays" the chosen CD from its first track in real time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NTimeline;

namespace NDxCdController
{
    public delegate void CDDeviceAction(string aDrive);
    public delegate void CDDeviceInfoUpdated();

    public static class Module1
    {
        /// <summary>Folder holding the drive folders, null when none is set</summary>
        internal static string Root
        {
            get { return Environment.GetEnvironmentVariable("CDDEVICE_DRIVES"); }
        }

        /// <summary>The .wav tracks of the drive, in name order</summary>
        internal static string[] Tracks(string aDrive)
        {
            string path = Path.Combine(Root ?? "", aDrive);
            string[] tracks = Directory.Exists(path) ? Directory.GetFiles(path, "*.wav") : new string[0];
            Array.Sort(tracks, StringComparer.Ordinal);
            return tracks;
        }

        public static bool CheckCdMediaOnDrive(string aDrive)
        {
            return Tracks(aDrive).Length > 0;
        }

        public static bool CheckDvdMediaOnDrive(string aDrive)
        {
            return Directory.Exists(Path.Combine(Root ?? "", aDrive, "VIDEO_TS"));
        }
    }

    public class CDDevice : IDisposable
    {
        private const int PollMs = 200;
        private readonly HashSet<string> iWithMedia = new HashSet<string>();
        private readonly ManualResetEvent iStop = new ManualResetEvent(false);
        private Thread iThread = null;
        private bool iDisposed = false;
        private int iDrive = -1;
        private int[] iTrackSeconds = new int[0];
        private DateTime iStarted;

        public CDDevice(Form aForm)
        {
            Drives = new List<string>();
        }

        /// <summary>The drives found by Init, in name order</summary>
        public List<string> Drives { get; private set; }

        public event CDDeviceAction OnCdInserted;
        public event CDDeviceAction OnCdRemoved;
        /// <summary>Raised on each poll while a drive is chosen</summary>
        public event CDDeviceInfoUpdated OnCdInfoUpdated;

        /// <summary>
        /// Probes the drives, reports the media already in them and starts polling.
        /// </summary>
        public void Init()
        {
            lock (this)
            {
                if (iDisposed || iThread != null || !Directory.Exists(Module1.Root ?? "")) return;
                Drives.AddRange(DriveFolders().OrderBy(d => d, StringComparer.Ordinal));
                Poll();
                iThread = new Thread(Run);
                iThread.Name = "CDDevice";
                iThread.IsBackground = true;
                iThread.Start();
            }
        }

        private static IEnumerable<string> DriveFolders()
        {
            return Directory.GetDirectories(Module1.Root).Select(Path.GetFileName);
        }

        private void Run()
        {
            while (!iStop.WaitOne(PollMs))
                lock (this)
                {
                    if (iDisposed) return;
                    Poll();
                }
        }

        private void Poll()
        {
            foreach (string drive in DriveFolders().Union(iWithMedia).ToList())
            {
                bool media = Module1.CheckCdMediaOnDrive(drive) || Module1.CheckDvdMediaOnDrive(drive);
                if (media && iWithMedia.Add(drive))
                {
                    if (OnCdInserted != null) OnCdInserted(drive);
                }
                else if (!media && iWithMedia.Remove(drive))
                {
                    if (OnCdRemoved != null) OnCdRemoved(drive);
                }
            }
            if (iDrive >= 0 && OnCdInfoUpdated != null) OnCdInfoUpdated();
        }

        /// <summary>
        /// Chooses the drive at that index of Drives and plays its CD from the first track; -1
        /// chooses none.
        /// </summary>
        public void ChangeDrive(int aDrive)
        {
            lock (this)
            {
                iDrive = aDrive;
                iTrackSeconds = (aDrive >= 0 ? Module1.Tracks(Drives[aDrive]) : new string[0]).Select(TrackSeconds).ToArray();
                iStarted = DateTime.UtcNow;
            }
        }

        private static int TrackSeconds(string aTrack)
        {
            int channels, rate;
            return CTimeline.ReadWav(aTrack, out channels, out rate).Length / (2 * channels * rate);
        }

        /// <summary>
        /// Track number, position and duration in seconds of what is playing; zeros with no CD.
        /// </summary>
        private int[] Playing()
        {
            lock (this)
            {
                int elapsed = (int)(DateTime.UtcNow - iStarted).TotalSeconds;
                for (int i = 0; i < iTrackSeconds.Length; i++)
                {
                    if (elapsed < iTrackSeconds[i] || i == iTrackSeconds.Length - 1)
                        return new int[] { i + 1, Math.Min(elapsed, iTrackSeconds[i]), iTrackSeconds[i] };
                    elapsed -= iTrackSeconds[i];
                }
                return new int[3];
            }
        }

        private static string Time(int aSeconds)
        {
            return string.Format("{0:00}:{1:00}", aSeconds / 60, aSeconds % 60);
        }

        public int CurrentTrack { get { return Playing()[0]; } }
        public int TotalTracks { get { lock (this) return iTrackSeconds.Length; } }
        public int TrackPosSec { get { return Playing()[1]; } }
        public int TrackDurSec { get { return Playing()[2]; } }
        /// <summary>Position in the track as mm:ss</summary>
        public string TrackPosition { get { return Time(Playing()[1]); } }
        /// <summary>Duration of the track as mm:ss</summary>
        public string TrackDuration { get { return Time(Playing()[2]); } }

        public void Dispose()
        {
            lock (this) iDisposed = true;
            iStop.Set();
            if (iThread != null && iThread != Thread.CurrentThread) iThread.Join();
        }
    }
}
