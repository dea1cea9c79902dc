/*
 * Tests drive the player API's timeline through a Host fixture: a generated WAV yields a program
 * waveform, MFX bookmarks surface as positions and annotations, pause-bookmark changes raise
 * timeline-info events, and a temporary MFX records the loaded media XML-escaped and reopens to
 * it. Each test creates its own Host in a using block. Results that arrive through events are
 * polled with SpinWait for up to five seconds.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NCommon;
using Xunit;

namespace NPlayerApi.Tests
{
    public class TimelineTests
    {
        [Fact]
        public void OpenedWavGivesTheProgramWaveform()
        {
            using (Host host = new Host())
            {
                // Before any media is opened the waveform has no data.
                Assert.Empty(host.Api.GetProgramWaveform().iData);
                Assert.True(host.Open(host.Wav("a.wav", 0.5, 1200)));
                TGraphData graph = host.Api.GetProgramWaveform();
                // A half-second WAV at constant level 1200 should give 50 points, all 1200, with a
                // period of 10.
                Assert.Equal(10, graph.iPeriod);
                Assert.Equal(Enumerable.Repeat((short)1200, 50), graph.iData);
            }
        }

        [Fact]
        public void MfxBookmarksBecomeAnnotations()
        {
            using (Host host = new Host())
            {
                string wav = host.Wav("a.wav", 0.1);
                Assert.True(host.Open(host.Mfx("b.mfx", "a.wav", 1500, 4000)));
                long position = 0;
                host.Api.GetBookmarkPosition(0, ref position);
                Assert.Equal(1500, position);
                host.Api.GetBookmarkPosition(1, ref position);
                Assert.Equal(4000, position);
                host.Api.GetBookmarkPosition(2, ref position);
                // Index 2 is past the two bookmarks, so -1 comes back.
                Assert.Equal(-1, position);

                var annotations = host.Api.GetTimelineAnnotations();
                // The media entry comes first, then one bookmark annotation per bookmark, in file
                // order.
                Assert.Equal(new[] { TAnnotationType.Media, TAnnotationType.Bookmark, TAnnotationType.Bookmark }, annotations.Select(a => a.iType).ToArray());
                Assert.Equal(wav, annotations[0].iFilename);
                // Annotation events arrive asynchronously, so all three are awaited before their
                // ids are compared with the direct query.
                Assert.True(SpinWait.SpinUntil(() => host.Annotations.Count == 3, 5000));
                Assert.Equal(annotations.Select(a => a.iId), host.Annotations.Select(a => a.Value.iAnnotation.iId));
            }
        }

        [Fact]
        public void PauseBookmarkIsReportedInTheTimelineInfo()
        {
            using (Host host = new Host())
            {
                host.Api.EnablePauseBookmark(200, 900);
                host.Api.DisablePauseBookmarks();
                // Enabling and then disabling each produce an info event, and the second reports
                // zeros.
                Assert.True(SpinWait.SpinUntil(() => host.Infos.Count == 2, 5000));
                // Infos is read under its lock, as events may still be adding to it.
                lock (host.Infos) Assert.Equal(new long[] { 200, 900, 0, 0 }, new[] { host.Infos[0].iPauseStart, host.Infos[0].iPauseEnd, host.Infos[1].iPauseStart, host.Infos[1].iPauseEnd });
            }
        }

        [Fact]
        public void TempMfxNamesTheLoadedMediaEscaped()
        {
            using (Host host = new Host())
            {
                string wav = host.Wav("a&b<c>.wav", 0.1);
                Assert.True(host.Open(wav));
                // TempDir points into the test directory so the temp MFX is written there.
                host.Api.SetProperty<string>(TProperty.TempDir, host.Dir);
                string mfx = host.Api.CreateTempMfx();

                // The expected name is Open plus the current process id; backslashes become
                // slashes before GetFullPath.
                Assert.Equal(Path.Combine(host.Dir, "Open" + Process.GetCurrentProcess().Id + ".mfx"), Path.GetFullPath(mfx.Replace('\\', '/')));
                Assert.Equal(mfx, host.Api.GetProperty<string>(TProperty.LoadedMediaFile));
                // The file name holds &, < and >, so it must appear escaped inside a string
                // element.
                Assert.Contains("<string>" + wav.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</string>", File.ReadAllText(mfx));
                Assert.True(host.Open(mfx));
                // Reopening the temp MFX must give back the original, unescaped path.
                Assert.Equal(wav, host.Api.GetTimelineAnnotations().Single(a => a.iType == TAnnotationType.Media).iFilename);
            }
        }
    }
}
