/*
 * Holds the player's timeline: a list of annotations, a program and a student peak waveform, and a
 * pause range, reporting each change back through IPlayerApiTimeline. On OpenFile, EventCall
 * clears everything and reads LoadedMediaFile. For an .mfx it also takes the first listed media
 * file and its bookmarks. It puts a Media annotation first, builds the program waveform from a
 * 16-bit PCM wav, and announces each annotation through AsyncAnnotationCall before sending
 * TimelineInfoHandler the new lengths. The capture and playback stream callbacks append raw blocks
 * to the student and program waveforms. The annotation list and each waveform are locked
 * separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using NCommon;

namespace NTimeline
{
    /// <summary>
    /// Timeline of the player: the loaded program media with its bookmarks and annotations, the
    /// program waveform and the student waveform recorded against it.
    /// </summary>
    public class CTimeline : IDisposable
    {
        /// <summary>
        /// Waveform made of the peak of each 10 ms of 16-bit samples.
        /// </summary>
        private class CWaveform
        {
            /// <summary>
            /// One peak for each completed 10 ms window. iPeak and iFrames carry an unfinished
            /// window over to the next Add, so a window may span two blocks.
            /// </summary>
            public readonly List<short> iPeaks = new List<short>();
            private int iPeak = 0, iFrames = 0;

            public void Add(byte[] aData, int aChannels, int aRate)
            {
                // window is the number of frames in 10 ms, e.g. 441 at 44100 Hz. frame is the
                // number of bytes in a frame, e.g. 4 for stereo. A channel count of 0 counts as 1,
                // and a rate below 100 gives one frame per window.
                int window = Math.Max(1, aRate / 100), frame = 2 * Math.Max(1, aChannels);
                lock (this)
                {
                    // Trailing bytes too few for a whole frame are not kept for the next block.
                    for (int i = 0; i + frame <= aData.Length; i += frame)
                    {
                        // The peak is taken across all channels of the frame. Abs is taken on an
                        // int, so -32768 gives 32768, which the line below clamps to 32767.
                        for (int c = 0; c < frame; c += 2)
                            iPeak = Math.Max(iPeak, Math.Abs((int)BitConverter.ToInt16(aData, i + c)));
                        if (++iFrames == window)
                        {
                            iPeaks.Add((short)Math.Min(iPeak, short.MaxValue));
                            iPeak = 0; iFrames = 0;
                        }
                    }
                }
            }

            public void Get(ref TGraphData aGraphData)
            {
                // The caller gets a copy made under the lock, not the live list.
                lock (this) aGraphData.iData = iPeaks.ToArray();
                aGraphData.iPeriod = Period;
                aGraphData.iStartPos = 0;
            }

            public void Clear()
            {
                lock (this) { iPeaks.Clear(); iPeak = 0; iFrames = 0; }
            }

            public long Length
            {
                // Only completed windows count, e.g. 300 peaks give 3000 ms.
                get { lock (this) return iPeaks.Count * Period; }
            }
        }

        /// <summary>
        /// Period of the waveforms in ms
        /// </summary>
        private const long Period = 10;

        /// <summary>
        /// Number of capture data blocks received, carried over by the player when the timeline is rebuilt
        /// </summary>
        public long iSpeakCount = 0;

        private readonly IPlayerApiTimeline iApi;
        private readonly List<IAnnotation> iAnnotations = new List<IAnnotation>();
        private readonly CWaveform iProgram = new CWaveform();
        private readonly CWaveform iStudent = new CWaveform();
        /// <summary>
        /// These are written and read without a lock and reported exactly as set.
        /// </summary>
        private long iPauseStart = 0, iPauseEnd = 0;

        public CTimeline(IPlayerApiTimeline aApi)
        {
            iApi = aApi;
        }

        /// <summary>
        /// Empties the timeline and resets the replay settings.
        /// </summary>
        public void InitializeTimeline()
        {
            // Removal of the old annotations is reported under container 0.
            Clear(0);
            iApi.SetProperty<long>(TProperty.ReplayMode, 0);
            iApi.SetProperty<long>(TProperty.ReplayTime, 0);
            iApi.SetProperty<long>(TProperty.AutoCalibratePlayPause, 0);
        }

        /// <summary>
        /// OpenFile: loads LoadedMediaFile, a media file or an .mfx naming one, with its
        /// annotations; a 16-bit PCM wav gives the program waveform.
        /// </summary>
        public TError EventCall(TEventCall aEventCall, uint aPropertyContainer)
        {
            if (aEventCall != TEventCall.OpenFile) return TError.NoError;
            TError error = TError.NoError;
            // For a non-.mfx file the loaded file is itself the media.
            string file = iApi.GetProperty<string>(TProperty.LoadedMediaFile), media = file;
            List<IAnnotation> added = new List<IAnnotation>();
            // Removals of the previous file's annotations are reported under the same container as
            // the additions that follow.
            Clear(aPropertyContainer);
            try
            {
                // A null LoadedMediaFile throws here, inside the try, and ends as
                // InvalidFileFormat_59.
                if (file.EndsWith(".mfx", StringComparison.OrdinalIgnoreCase))
                {
                    XmlDocument mfx = new XmlDocument();
                    mfx.Load(file);
                    // Only the first MediaFiles entry is used, resolved against the .mfx's
                    // directory. With no entry there is no Media annotation, only bookmarks.
                    XmlNode node = mfx.DocumentElement.SelectSingleNode("MediaFiles/string");
                    media = node == null ? null : Path.Combine(Path.GetDirectoryName(file), node.InnerText);
                    foreach (XmlNode bookmark in mfx.DocumentElement.SelectNodes("Bookmarks/long"))
                        added.Add(new CAnnotation(TAnnotationType.Bookmark, file, long.Parse(bookmark.InnerText)));
                }
                if (media != null)
                {
                    // Inserted at index 0, so the Media annotation precedes the bookmarks in the
                    // list and in GetIAnnotation.
                    added.Insert(0, new CAnnotation(TAnnotationType.Media, media, 0));
                    if (media.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                    {
                        int channels, rate;
                        // If ReadWav throws, the Media annotation stays in added while the result
                        // becomes InvalidFileFormat_59.
                        byte[] data = ReadWav(media, out channels, out rate);
                        iProgram.Add(data, channels, rate);
                    }
                }
            }
            catch (Exception)
            {
                // Whatever was added before the exception, e.g. bookmarks parsed before a bad
                // number, is still kept and announced below.
                error = TError.InvalidFileFormat_59;
            }
            // The lock is released before AsyncAnnotationCall runs.
            lock (iAnnotations) iAnnotations.AddRange(added);
            foreach (IAnnotation annotation in added)
                iApi.AsyncAnnotationCall(TAnnotationCallType.Add, annotation, aPropertyContainer);
            ReportTimelineInfo();
            return error;
        }

        /// <summary>
        /// Reads a 16-bit PCM RIFF wave file: its sample data, channels and sampling rate.
        /// </summary>
        internal static byte[] ReadWav(string aFile, out int aChannels, out int aRate)
        {
            // Both values stay 0 until a fmt chunk is read.
            aChannels = 0; aRate = 0;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(aFile)))
            {
                string riff = Chunk(reader);
                // The RIFF size is read and not used.
                reader.ReadInt32();
                if (riff != "RIFF" || Chunk(reader) != "WAVE")
                    throw new InvalidDataException(aFile + " is not a wave file");
                // The loop ends only by returning data or by an exception. At end of file Chunk
                // returns a short string and ReadInt32 throws EndOfStreamException.
                while (true)
                {
                    string id = Chunk(reader);
                    int size = reader.ReadInt32();
                    // A data chunk that comes before fmt is skipped, because the channel count is
                    // still 0.
                    if (id == "data" && aChannels > 0)
                        return reader.ReadBytes(size);
                    // RIFF chunks with an odd size are followed by one pad byte.
                    byte[] chunk = reader.ReadBytes(size + (size & 1));
                    if (id == "fmt ")
                    {
                        // In the fmt chunk, offset 0 is the format tag (1 for PCM) and offset 14
                        // is bits per sample. Offset 2 holds the channel count and offset 4 the
                        // sample rate.
                        if (BitConverter.ToInt16(chunk, 0) != 1 || BitConverter.ToInt16(chunk, 14) != 16)
                            throw new InvalidDataException(aFile + " is not 16-bit PCM");
                        aChannels = BitConverter.ToInt16(chunk, 2);
                        aRate = BitConverter.ToInt32(chunk, 4);
                    }
                }
            }
        }

        private static string Chunk(BinaryReader aReader)
        {
            return Encoding.ASCII.GetString(aReader.ReadBytes(4));
        }

        public void DoFeatureOpen() { iApi.SetProperty<long>(TProperty.MainStatus, 1); }
        public void DoFeatureStop() { iApi.SetProperty<long>(TProperty.MainStatus, 2); }
        public void DoFeatureSaved() { iApi.SetProperty<long>(TProperty.MainStatus, 3); }

        /// <summary>
        /// Clears the feature state and empties the timeline.
        /// </summary>
        public void DoFeatureClear()
        {
            iApi.SetProperty<long>(TProperty.MainStatus, 0);
            Clear(0);
        }

        /// <summary>
        /// Removes the annotations, telling the player of each, and empties both waveforms.
        /// </summary>
        private void Clear(uint aPropertyContainer)
        {
            List<IAnnotation> removed;
            lock (iAnnotations)
            {
                // The list is copied and emptied under the lock, and the Remove calls go out after
                // the lock is released.
                removed = new List<IAnnotation>(iAnnotations);
                iAnnotations.Clear();
            }
            foreach (IAnnotation annotation in removed)
                iApi.AsyncAnnotationCall(TAnnotationCallType.Remove, annotation, aPropertyContainer);
            iProgram.Clear();
            iStudent.Clear();
        }

        /// <summary>
        /// Position in ms of the bookmark at that index, -1 when there is none.
        /// </summary>
        public long GetBookmarkPosition(int aBookmark)
        {
            lock (iAnnotations)
            {
                // The index counts bookmarks only, e.g. with the Media annotation at list index 0,
                // bookmark index 0 is list index 1.
                List<IAnnotation> bookmarks = iAnnotations.FindAll(a => a.iType == TAnnotationType.Bookmark);
                return aBookmark >= 0 && aBookmark < bookmarks.Count ? bookmarks[aBookmark].iPosition : -1;
            }
        }

        public List<IAnnotation> GetAnnotations()
        {
            lock (iAnnotations) return new List<IAnnotation>(iAnnotations);
        }

        /// <summary>
        /// The annotation at that index, null when there is none.
        /// </summary>
        public IAnnotation GetIAnnotation(int aIndex)
        {
            lock (iAnnotations) return aIndex >= 0 && aIndex < iAnnotations.Count ? iAnnotations[aIndex] : null;
        }

        public void EnablePauseBookmark(long aStart, long aEnd)
        {
            // No check is made that aStart is below aEnd.
            iPauseStart = aStart; iPauseEnd = aEnd;
            ReportTimelineInfo();
        }

        public void DisablePauseBookmarks()
        {
            iPauseStart = 0; iPauseEnd = 0;
            ReportTimelineInfo();
        }

        private void ReportTimelineInfo()
        {
            iApi.TimelineInfoHandler(new TimelineInfo
            {
                iProgramLength = iProgram.Length,
                iStudentLength = iStudent.Length,
                iPauseStart = iPauseStart,
                iPauseEnd = iPauseEnd
            });
        }

        public void GetProgramWaveform(ref TGraphData aGraphData) { iProgram.Get(ref aGraphData); }
        public void GetStudentWaveform(ref TGraphData aGraphData) { iStudent.Get(ref aGraphData); }

        /// <summary>
        /// A block of the recording stream: appended to the student waveform.
        /// </summary>
        public unsafe void OnAudioCaptureStreamData(sbyte* aData, uint aBytes, int aSamplingRate)
        {
            // Counts blocks, not bytes, and is not locked.
            iSpeakCount++;
            AddStreamData(iStudent, aData, aBytes, aSamplingRate);
        }

        /// <summary>
        /// A block of the playback stream: appended to the program waveform.
        /// </summary>
        public unsafe void OnAudioPlaybackStreamData(sbyte* aData, uint aBytes, int aSamplingRate)
        {
            AddStreamData(iProgram, aData, aBytes, aSamplingRate);
        }

        private unsafe void AddStreamData(CWaveform aWaveform, sbyte* aData, uint aBytes, int aSamplingRate)
        {
            byte[] data = new byte[aBytes];
            // The unmanaged block is copied into a managed array before the peaks are taken.
            Marshal.Copy((IntPtr)aData, data, 0, data.Length);
            // The channel count comes from the AudioChannels property, not from the stream. When
            // unset it reads 0, which CWaveform treats as one channel.
            aWaveform.Add(data, (int)iApi.GetProperty<long>(TProperty.AudioChannels), aSamplingRate);
        }

        public void Dispose()
        {
        }
    }
}
