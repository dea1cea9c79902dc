/*
 * Test host shared by the API tests: it wraps one CPlayerApi, records each event, annotation and
 * timeline callback in a list, and owns a fresh temp folder for generated wav and mfx files.
 * WaitFor and Open poll those lists with SpinWait, so tests can wait up to a timeout for callbacks
 * that come asynchronously. Test parallelization is turned off for the assembly, which keeps
 * process-wide state such as the CDDEVICE_DRIVES variable from leaking between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NCommon;
using NPlayerApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NPlayerApi.Tests
{
    /// <summary>
    /// A test host: a CPlayerApi with its three callbacks recorded, and a folder for its files.
    /// </summary>
    sealed class Host : IDisposable
    {
        public readonly CPlayerApi Api;
        /// <summary>
        /// A GUID in the name gives each Host its own folder, so two hosts in one test never share
        /// files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly List<TEventCallback> Events = new List<TEventCallback>();
        public readonly List<KeyValuePair<TAnnotationCallType, IPlayerAnnotation>> Annotations = new List<KeyValuePair<TAnnotationCallType, IPlayerAnnotation>>();
        public readonly List<TimelineInfo> Infos = new List<TimelineInfo>();

        public Host(CPlayerApi aApi = null)
        {
            Directory.CreateDirectory(Dir);
            Api = aApi ?? new CPlayerApi();
            // Callbacks can arrive on other threads, so each list is locked when appended to, and
            // Count locks Events when reading it.
            Api.EventCallback = e => { lock (Events) Events.Add(e); };
            Api.AnnotationCallback = (t, a) => { lock (Annotations) Annotations.Add(new KeyValuePair<TAnnotationCallType, IPlayerAnnotation>(t, a)); };
            Api.EventTimelineInfo = i => { lock (Infos) Infos.Add(i); };
            // With TTS|LAB, mfx files of type LAB open; OpenSaveTests narrows this to TTS to make
            // them fail.
            Api.SetProperty<string>(TProperty.ApplicationTypes, "TTS|LAB");
        }

        public int Count(TEventCallback aEvent)
        {
            lock (Events) return Events.Count(e => e == aEvent);
        }

        /// <summary>Waits until the event has come aCount times in all.</summary>
        public bool WaitFor(TEventCallback aEvent, int aCount = 1, int aMs = 5000)
        {
            // Counts cover the host's whole life, so waiting for 2 after one earlier event waits
            // for just one more.
            return SpinWait.SpinUntil(() => Count(aEvent) >= aCount, aMs);
        }

        /// <summary>Opens the file as a host does and waits for the OpenFile callback.</summary>
        public bool Open(string aFile)
        {
            // Reading the count first lets Open wait for one more OpenFile even when earlier opens
            // already raised some.
            int opened = Count(TEventCallback.OpenFile);
            Api.SetProperty<string>(TProperty.LoadedMediaFile, aFile);
            Api.EventCall(TEventCall.PrepareToOpenFile);
            return WaitFor(TEventCallback.OpenFile, opened + 1);
        }

        /// <summary>Writes a 16-bit PCM wav whose samples all have the amplitude aPeak, alternating in sign.</summary>
        public string Wav(string aName, double aSeconds, short aPeak = 1000, int aRate = 8000, int aChannels = 2)
        {
            string file = Path.Combine(Dir, aName);
            // Data size in bytes, with the frame count truncated: 0.1 s at 8000 Hz stereo gives
            // 800 frames * 2 channels * 2 bytes = 3200 bytes.
            int bytes = (int)(aSeconds * aRate) * aChannels * 2;
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                // A 44-byte RIFF header for PCM format 1: the RIFF size is 36 plus the data size,
                // and the byte rate and block align follow from the rate and channels.
                w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
                w.Write((short)1); w.Write((short)aChannels); w.Write(aRate); w.Write(aRate * aChannels * 2);
                w.Write((short)(aChannels * 2)); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(bytes);
                // The sign alternates per sample, not per frame, so with two channels every left
                // sample is +aPeak and every right one -aPeak.
                for (int i = 0; i < bytes / 2; i++) w.Write((short)(i % 2 == 0 ? aPeak : -aPeak));
            }
            return file;
        }

        /// <summary>Writes an .mfx naming the media with the given bookmarks.</summary>
        public string Mfx(string aName, string aMedia, params long[] aBookmarks)
        {
            string file = Path.Combine(Dir, aName);
            // ApplicationType is left empty, and the media path is written into the XML as given.
            File.WriteAllText(file, "<Mfx><ApplicationType/><MediaFiles><string>" + aMedia + "</string></MediaFiles><Bookmarks>"
                + string.Concat(aBookmarks.Select(b => "<long>" + b + "</long>")) + "</Bookmarks></Mfx>");
            return file;
        }

        public void Dispose()
        {
            // The API is disposed before the folder is deleted with all its contents.
            Api.Dispose();
            Directory.Delete(Dir, true);
        }
    }
}
