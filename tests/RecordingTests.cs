/*
 * Checks that recording through a CWavAudioSource fills the waveform of the matching side: mic
 * recording fills the student waveform and VoIP recording the program one. An outer Host only
 * writes the wav, and the inner Host wraps an API built on that source. Without a source, start
 * and stop calls are expected to do nothing. An annotation call is expected to set the
 * communication device name to the source's file.
 */
using System.Linq;
using System.Threading;
using CMCCommon;
using NCommon;
using Xunit;

namespace NPlayerApi.Tests
{
    public class RecordingTests
    {
        [Fact]
        public void MicRecordingGivesTheStudentWaveform()
        {
            using (Host host = new Host())
            using (Host recording = new Host(new CPlayerApi(new CWavAudioSource(host.Wav("a.wav", 0.2, 700, 16000)))))
            {
                recording.Api.StartMicRecord();
                // The 700 ms sleep outlasts the 0.2 s file.
                Thread.Sleep(700);
                recording.Api.StopMicRecord();
                TGraphData graph = recording.Api.GetStudentWaveform();
                // Every sample of the file has amplitude 700, so each of the 20 points is 700.
                Assert.Equal(10, graph.iPeriod);
                Assert.Equal(Enumerable.Repeat((short)700, 20), graph.iData);
                Assert.Empty(recording.Api.GetProgramWaveform().iData);
            }
        }

        [Fact]
        public void VoipRecordingGivesTheProgramWaveform()
        {
            using (Host host = new Host())
            using (Host recording = new Host(new CPlayerApi(new CWavAudioSource(host.Wav("a.wav", 0.2, 900)))))
            {
                recording.Api.StartVoipRecord();
                Thread.Sleep(700);
                recording.Api.StopVoipRecord();
                // At 8000 Hz instead of 16000, 0.2 s still gives 20 points, each at the peak of
                // 900.
                Assert.Equal(Enumerable.Repeat((short)900, 20), recording.Api.GetProgramWaveform().iData);
                Assert.Empty(recording.Api.GetStudentWaveform().iData);
            }
        }

        [Fact]
        public void WithoutAHostObjectRecordingDoesNothing()
        {
            using (Host host = new Host())
            {
                // This API has no audio source; the calls are expected not to throw and to leave
                // the waveform empty.
                host.Api.StartMicRecord();
                host.Api.StartVoipRecord();
                host.Api.StopMicRecord();
                host.Api.StopVoipRecord();
                Assert.Empty(host.Api.GetStudentWaveform().iData);
            }
        }

        [Fact]
        public void AnnotationCallRefreshesTheCommunicationDevice()
        {
            using (Host host = new Host())
            {
                string wav = host.Wav("a.wav", 0.1);
                using (Host recording = new Host(new CPlayerApi(new CWavAudioSource(wav))))
                {
                    recording.Api.SetProperty<string>(TProperty.CommDevName, "old");
                    recording.Api.AnnotationCall(TAnnotationCallType.Add, new CAnnotation(TAnnotationType.Bookmark, "a.mfx", 0));
                    // The value set before is replaced by the source's file path after the
                    // annotation call.
                    Assert.Equal(wav, recording.Api.GetProperty<string>(TProperty.CommDevName));
                }
            }
        }
    }
}
