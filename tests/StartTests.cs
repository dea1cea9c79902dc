/*
 * Checks the API's start-up and shutdown. Every constructor gives the same defaults and answers
 * OpenFile, and property containers start as copies of the shared properties and then diverge.
 * Async callbacks arrive in the order queued, and Dispose runs the queued callbacks and deletes
 * the pid file. Each test wraps the API in a Host to record its callbacks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CMCCommon;
using NCommon;
using Xunit;

namespace NPlayerApi.Tests
{
    public class StartTests
    {
        [Fact]
        public void EachConstructorMakesAWorkingApi()
        {
            using (Form form = new Form())
            {
                // The file does not exist; building the source is expected not to fail.
                CMCCommon.IExternalAudioSource source = new CWavAudioSource("none.wav");
                // All four APIs are built up front; each is then wrapped in a Host and disposed in
                // turn.
                foreach (CPlayerApi api in new[] { new CPlayerApi(source, form), new CPlayerApi(form), new CPlayerApi(source), new CPlayerApi() })
                    using (Host host = new Host(api))
                    {
                        // Each constructor is expected to give these same defaults.
                        Assert.Equal(44100, api.GetProperty<long>(TProperty.AudioSamplesPerSec));
                        Assert.Equal(350, api.GetProperty<long>(TProperty.BufferPercentage));
                        Assert.Equal(9, api.GetProperty<long>(TProperty.LastStatusInt));
                        Assert.Equal(2, api.GetProperty<long>(TProperty.AudioChannels));
                        api.EventCall(TEventCall.OpenFile);
                        Assert.True(host.WaitFor(TEventCallback.OpenFile));
                    }
            }
        }

        [Fact]
        public void PropertyContainersStartAsACopyOfTheSharedOne()
        {
            using (Host host = new Host())
            {
                CPlayerApi api = host.Api;
                api.SetProperty<string>(TProperty.TempDir, "shared");
                // A container id is never 0, and a new container starts as a copy of the shared
                // values.
                uint container = api.GetPropertyContainer();
                Assert.NotEqual(0u, container);
                Assert.Equal("shared", api.GetProperty<string>(TProperty.TempDir, container));
                // Writing to the container leaves the shared value as it was.
                api.SetProperty<string>(TProperty.TempDir, "own", container);
                Assert.Equal("shared", api.GetProperty<string>(TProperty.TempDir));
                Assert.Equal("own", api.GetProperty<string>(TProperty.TempDir, container));

                string value = "unchanged";
                // On a miss TryGetProperty returns false and leaves the ref value untouched.
                Assert.False(api.TryGetProperty<string>(TProperty.RestrictedPosDur, container, ref value));
                Assert.Equal("unchanged", value);
                Assert.Null(api.GetProperty<string>(TProperty.RestrictedPosDur));
                // With no CD drive chosen the track count is 0.
                Assert.Equal(0, api.GetProperty<long>(TProperty.CdTotalTracks));
                long status = 0;
                Assert.True(api.TryGetProperty<long>(TProperty.LastStatusInt, container, ref status));
                Assert.Equal(9, status);
            }
        }

        [Fact]
        public void CallbacksReachTheHostInOrder()
        {
            using (Host host = new Host())
            {
                CPlayerApi api = host.Api;
                api.AsyncEventCallback(TEventCallback.Error);
                api.AsyncEventCallback(TEventCallback.ErrorDetails);
                // Properties set between queued callbacks are read back unchanged.
                api.SetProperty<long>(TProperty.ReplayMode, 2);
                api.SetProperty<long>(TProperty.ReplayTime, 1500);
                api.SetProperty<long>(TProperty.AutoCalibratePlayPause, 1);
                api.AsyncEventCallback(TEventCallback.CriticalErrorReset);
                // The timeline info is expected to reach EventTimelineInfo, which the Host records
                // in Infos.
                api.TimelineInfoHandler(new TimelineInfo { iProgramLength = 42 });

                Assert.True(host.WaitFor(TEventCallback.CriticalErrorReset));
                // The events were queued asynchronously yet must arrive in exactly this order.
                Assert.Equal(new[] { TEventCallback.Error, TEventCallback.ErrorDetails, TEventCallback.CriticalErrorReset }, host.Events.ToArray());
                Assert.Equal(2, api.GetProperty<long>(TProperty.ReplayMode));
                Assert.Equal(1500, api.GetProperty<long>(TProperty.ReplayTime));
                Assert.Equal(1, api.GetProperty<long>(TProperty.AutoCalibratePlayPause));
                Assert.True(System.Threading.SpinWait.SpinUntil(() => host.Infos.Count == 1, 5000));
                lock (host.Infos) Assert.Equal(42, host.Infos[0].iProgramLength);

                // A reset that fails must not silence the events after it.
                api.SetProperty<string>(TProperty.ReplayMode, "off");
                // The earlier Error counts as one, so reaching two needs the Error queued after
                // this reset.
                api.AsyncEventCallback(TEventCallback.CriticalErrorReset);
                api.AsyncEventCallback(TEventCallback.Error);
                Assert.True(host.WaitFor(TEventCallback.Error, 2));
            }
        }

        [Fact]
        public void DisposeRunsWhatIsQueuedAndDeletesPidFiles()
        {
            // Named with this process id; the file with an extra 7 after the id must survive, so
            // only the exact name is deleted.
            string pidfile = Path.Combine(Path.GetTempPath(), "left" + Process.GetCurrentProcess().Id + ".tmp");
            File.WriteAllText(pidfile, "");
            string otherfile = Path.Combine(Path.GetTempPath(), "left" + Process.GetCurrentProcess().Id + "7.tmp");
            File.WriteAllText(otherfile, "");
            Host host = new Host();
            // Fifty queued callbacks; all must be delivered by the time Dispose returns.
            for (int i = 0; i < 50; i++) host.Api.AsyncEventCallback(TEventCallback.Error);
            host.Dispose();
            Assert.Equal(50, host.Count(TEventCallback.Error));
            Assert.False(File.Exists(pidfile));
            Assert.True(File.Exists(otherfile));
            // After Dispose the API is expected to throw NullReferenceException on further calls.
            Assert.Throws<NullReferenceException>(() => host.Api.EventCall(TEventCall.OpenFile));
        }
    }
}
