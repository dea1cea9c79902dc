// Stand-in for the host's audio interfaces (CMCCommon): the interfaces the player is handed and
// calls back through, and CWavAudioSource, which stands in for the host's audio object by
// streaming a 16-bit PCM wav file's samples as capture and as playback stream.
using System;
using System.Threading;
using NTimeline;

namespace CMCCommon
{
    public static class CMCCommonDefs
    {
        /// <summary>Sampling rate of the study audio</summary>
        public const int STUDY_AUDIO_SAMPLES_PER_SEC = 44100;
    }

    /// <summary>
    /// Receiver of the host's audio streams.
    /// </summary>
    public unsafe interface IExternalAudioReceiver
    {
        void OnBeginAudioCaptureStream(int samplerate);
        void OnEndAudioCaptureStream();
        void OnAudioCaptureStreamData(sbyte* a_pData, uint ulBytes);
        void OnBeginAudioPlaybackStream(int a_lSamplingRate);
        void OnEndAudioPlaybackStream();
        void OnAudioPlaybackStreamData(sbyte* a_pData, uint ulBytes);
    }

    /// <summary>
    /// The host's audio object.
    /// </summary>
    public interface IExternalAudioSource
    {
        void setExternalAudioReceiver(IExternalAudioReceiver aReceiver);
        void StartExternalCaptureStream();
        void StopExternalCaptureStream();
        void StartExternalPlaybackStream();
        void StopExternalPlaybackStream();
        string GetActivePlaybackDevice();
    }

    /// <summary>
    /// Audio source playing a wav file, in real time, to its receiver on a thread for each stream.
    /// </summary>
    public class CWavAudioSource : IExternalAudioSource
    {
        private readonly string iWavFile;
        private IExternalAudioReceiver iReceiver;
        private Thread iCapture, iPlayback;
        private volatile bool iStopCapture, iStopPlayback;

        public CWavAudioSource(string aWavFile)
        {
            iWavFile = aWavFile;
        }

        public void setExternalAudioReceiver(IExternalAudioReceiver aReceiver)
        {
            iReceiver = aReceiver;
        }

        /// <summary>The playback device is the wav file.</summary>
        public string GetActivePlaybackDevice()
        {
            return iWavFile;
        }

        public void StartExternalCaptureStream()
        {
            StopExternalCaptureStream();
            iStopCapture = false;
            iCapture = StartStream(true);
        }

        public void StopExternalCaptureStream()
        {
            iStopCapture = true;
            if (iCapture != null) iCapture.Join();
            iCapture = null;
        }

        public void StartExternalPlaybackStream()
        {
            StopExternalPlaybackStream();
            iStopPlayback = false;
            iPlayback = StartStream(false);
        }

        public void StopExternalPlaybackStream()
        {
            iStopPlayback = true;
            if (iPlayback != null) iPlayback.Join();
            iPlayback = null;
        }

        private Thread StartStream(bool aCapture)
        {
            Thread thread = new Thread(() => Stream(aCapture, iReceiver));
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Sends the file in blocks of 20 ms, one each 20 ms, until its end or Stop.
        /// </summary>
        private unsafe void Stream(bool aCapture, IExternalAudioReceiver aReceiver)
        {
            int channels, rate;
            byte[] data = CTimeline.ReadWav(iWavFile, out channels, out rate);
            int block = Math.Max(1, rate / 50) * channels * 2;
            if (aCapture) aReceiver.OnBeginAudioCaptureStream(rate); else aReceiver.OnBeginAudioPlaybackStream(rate);
            for (int offset = 0; offset < data.Length && !(aCapture ? iStopCapture : iStopPlayback); offset += block)
            {
                fixed (byte* p = &data[offset])
                {
                    uint bytes = (uint)Math.Min(block, data.Length - offset);
                    if (aCapture) aReceiver.OnAudioCaptureStreamData((sbyte*)p, bytes); else aReceiver.OnAudioPlaybackStreamData((sbyte*)p, bytes);
                }
                Thread.Sleep(20);
            }
            if (aCapture) aReceiver.OnEndAudioCaptureStream(); else aReceiver.OnEndAudioPlaybackStream();
        }
    }
}
