/*
 * Checks that CD and DVD drive folders under CDDEVICE_DRIVES reach the host as events and
 * properties. The constructor makes the drive folders D and E inside the field host's folder and
 * points the variable there. Each test then creates its own Host after the variable is set, and
 * changes media by moving wav tracks in or by making a VIDEO_TS folder. The device polls every 200
 * ms, so the tests wait on events rather than checking right after a change.
 */
using System;
using System.IO;
using System.Threading;
using NCommon;
using Xunit;

namespace NPlayerApi.Tests
{
    public class CdTests : IDisposable
    {
        /// <summary>
        /// Built before the constructor body sets CDDEVICE_DRIVES; it supplies the folder and the
        /// wav writer, while each test's own Host records the events.
        /// </summary>
        readonly Host host = new Host();
        readonly string drives;

        /// <summary>
        /// Drive folders D and E exist before the API starts its CD device; media go in once the
        /// host's callbacks are attached.
        /// </summary>
        public CdTests()
        {
            drives = Path.Combine(host.Dir, "drives");
            Directory.CreateDirectory(Path.Combine(drives, "D"));
            Directory.CreateDirectory(Path.Combine(drives, "E"));
            Environment.SetEnvironmentVariable("CDDEVICE_DRIVES", drives);
        }

        /// <summary>
        /// The track is written in the host folder and then moved, so a poll never sees a partly
        /// written wav in the drive folder.
        /// </summary>
        void Track(string aDrive, string aName, double aSeconds)
        {
            File.Move(host.Wav(aName, aSeconds), Path.Combine(drives, aDrive, aName));
        }

        [Fact]
        public void InsertedCdIsPublished()
        {
            using (Host cd = new Host())
            {
                Track("D", "01.wav", 5);
                Assert.True(cd.WaitFor(TEventCallback.CdInserted));
                Assert.Equal("D", cd.Api.GetProperty<string>(TProperty.CurrentCdDrive));
                // Fourteen info updates at one per 200 ms poll take about 2.8 s, which is under
                // the 5-second track, so track 1 should still be playing and only one track change
                // should have come.
                Assert.True(cd.WaitFor(TEventCallback.CdInfoStateChanged, 14));
                Assert.Equal(1, cd.Count(TEventCallback.CdTrackChanged));
                Assert.Equal(1, cd.Api.GetProperty<long>(TProperty.CdCurrentTrack));
                Assert.Equal(1, cd.Api.GetProperty<long>(TProperty.CdTotalTracks));
                // The 5-second track is expected to show as 00:05 in mm:ss.
                Assert.Equal("00:05", cd.Api.GetProperty<string>(TProperty.CdDuration));
                Assert.Equal(cd.Api.GetProperty<string>(TProperty.CdPosition) + "/00:05", cd.Api.GetProperty<string>(TProperty.RestrictedPosDur));
            }
        }

        [Fact]
        public void RemovedCdIsPublished()
        {
            using (Host cd = new Host())
            {
                Track("E", "01.wav", 1);
                Assert.True(cd.WaitFor(TEventCallback.CdInserted));
                // Deleting the only track leaves E with neither .wav files nor VIDEO_TS, so the
                // next poll counts it as removed; the test expects CdRemoved directly before
                // CdDriveChanged and no current CD drive afterwards.
                File.Delete(Path.Combine(drives, "E", "01.wav"));
                Assert.True(cd.WaitFor(TEventCallback.CdDriveChanged));
                Assert.True(cd.Events.IndexOf(TEventCallback.CdRemoved) == cd.Events.IndexOf(TEventCallback.CdDriveChanged) - 1);
                Assert.Null(cd.Api.GetProperty<string>(TProperty.CurrentCdDrive));
            }
        }

        [Fact]
        public void DvdIsPublished()
        {
            using (Host cd = new Host())
            {
                // A VIDEO_TS folder alone makes E count as holding media; the test expects only
                // DVD events for it and no CdInserted.
                Directory.CreateDirectory(Path.Combine(drives, "E", "VIDEO_TS"));
                Assert.True(cd.WaitFor(TEventCallback.DvdInserted));
                Assert.Equal("E", cd.Api.GetProperty<string>(TProperty.CurrentDvdDrive));
                Directory.Delete(Path.Combine(drives, "E", "VIDEO_TS"));
                Assert.True(cd.WaitFor(TEventCallback.DvdRemoved));
                Assert.Null(cd.Api.GetProperty<string>(TProperty.CurrentDvdDrive));
                Assert.Equal(0, cd.Count(TEventCallback.CdInserted));
            }
        }

        [Fact]
        public void DriveNotOfTheDeviceIsIgnored()
        {
            using (Host cd = new Host())
            {
                Track("D", "01.wav", 1);
                Assert.True(cd.WaitFor(TEventCallback.CdInserted));
                // X is made after the device listed its drives, so it is not in Drives; the 600 ms
                // sleep spans three polls, after which still only one CdInserted and D as the
                // current drive are expected.
                Directory.CreateDirectory(Path.Combine(drives, "X"));
                Track("X", "01.wav", 1);
                Thread.Sleep(600);
                Assert.Equal(1, cd.Count(TEventCallback.CdInserted));
                Assert.Equal("D", cd.Api.GetProperty<string>(TProperty.CurrentCdDrive));
            }
        }

        public void Dispose()
        {
            // Cleared so that later tests in the run see no drive root; disposing the field host
            // deletes its folder, the drive folders included.
            Environment.SetEnvironmentVariable("CDDEVICE_DRIVES", null);
            host.Dispose();
        }
    }
}
