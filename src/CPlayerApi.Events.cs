using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NCommon;
using Downloader;

namespace NPlayerApi
{
    /// <summary>
    /// Event call handling, CD device access and the DirectShow filter checks of CPlayerApi.
    /// </summary>
    public partial class CPlayerApi
    {
        /// <summary>
        /// Queues an event for the event worker. This function is safe to call from non-UI thread context.
        /// </summary>
        /// <param name="aEventCall">Event assigned to event delegate.</param>
        /// <param name="aPropertyContainer">Property container of the event.</param>
        public virtual void EventCall(TEventCall aEventCall, uint aPropertyContainer)
        {
            lock (oEventCallLock)
            {
                lastcall = aEventCall;
                eventcount++;
                eventQueue.Queue(EventCallHandler, new object[] { aEventCall, aPropertyContainer });
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Handles a queued event on the event queue's thread.
        /// </summary>
        private void EventCallWorker(TEventCall aEventCall, uint aPropertyContainer)
        {
            Interlocked.Increment(ref eventcountwork);
            WriteLog("-> " + aEventCall);
            switch (aEventCall)
            {
                case TEventCall.PrepareToOpenFile:
                    string file = GetProperty<string>(TProperty.LoadedMediaFile);
                    if (file != null && (file.StartsWith("http://") || file.StartsWith("https://")))
                    {
                        // The download keeps the extension of the URL, so a playlist is recognised
                        // by downloader_DownloadedComplete. The pid in its name lets EnsureCleanUp delete it.
                        string target = Path.Combine(Path.GetTempPath(), string.Format("Download{0}_{1}{2}",
                            Process.GetCurrentProcess().Id, DownloadedMediaFiles.Count, Path.GetExtension(new Uri(file).AbsolutePath)));
                        DownloadedMediaFiles.Add(target);
                        FileDownloader downloader = new FileDownloader(file, target);
                        downloader.DownloadedComplete += new EventHandler(downloader_DownloadedComplete);
                        downloader.Start();
                    }
                    else if (!IsFileSupported(file))
                    {
                        SetProperty<string>(TProperty.ErrorDetailStr, file);
                        SetProperty<long>(TProperty.LastError, (long)TError.InvalidFileType_58);
                        AsyncEventCallback(TEventCallback.ErrorDetails);
                    }
                    else
                        iDim.EventCall(aEventCall, aPropertyContainer);
                    break;
                case TEventCall.OpenFile:
                    AsyncEventCallback(TEventCallback.OpenFile);
                    break;
                case TEventCall.DoCancelAll:
                    iTimeline.DoFeatureClear();
                    break;
                case TEventCall.FlushBuffers:
                    iDirectX.EventCall(aEventCall, aPropertyContainer);
                    break;
                case TEventCall.SaveAsWindowsMedia:
                    // XmlParserReady opens the saved file again while cancelsaving is set.
                    cancelsaving = true;
                    iXmlParser.SetEventCall(aEventCall);
                    ThreadSaveFile = new Thread(new ThreadStart(iXmlParser.EventCall));
                    ThreadSaveFile.Name = "MfxSave Thread";
                    ThreadSaveFile.Start();
                    break;
            }
            Interlocked.Decrement(ref eventcountwork);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Starts the CD device: it probes its drives and reports the media already in them.
        /// </summary>
        public void InitCdDevice()
        {
            iCdDevice.Init();
            GC.KeepAlive(this);
        }

        public TError CdGetCurrentTrack(ref int aTrack) { aTrack = iCdDevice.CurrentTrack; return TError.NoError; }
        public TError CdGetTotalTracks(ref int aTracks) { aTracks = iCdDevice.TotalTracks; return TError.NoError; }
        public TError CdGetTrackPosSec(ref int aSeconds) { aSeconds = iCdDevice.TrackPosSec; return TError.NoError; }
        public TError CdGetTrackDurSec(ref int aSeconds) { aSeconds = iCdDevice.TrackDurSec; return TError.NoError; }
        public TError CdGetTrackPosition(ref string aPosition) { aPosition = iCdDevice.TrackPosition; return TError.NoError; }
        public TError CdGetTrackDuration(ref string aDuration) { aDuration = iCdDevice.TrackDuration; return TError.NoError; }

        private void CheckDspFiltter() { CheckFiltter("DSP Filter"); }
        private void CheckGraphFiltter() { CheckFiltter("Filter Graph"); }
        private void CheckMp3Filtter() { CheckFiltter("MPEG Layer-3 Decoder"); }
        private void CheckAsfFiltter() { CheckFiltter("WM ASF Reader"); }
        private void CheckWavFiltter() { CheckFiltter("Wave Parser"); }
        private void CheckFileWriterFiltter() { CheckFiltter("File writer"); }
        private void CheckAcmWrapperFiltter() { CheckFiltter("ACM Wrapper"); }

        /// <summary>
        /// Raises Error, naming the filter in LastErrorStr, when the DirectShow filter is not registered.
        /// </summary>
        private void CheckFiltter(string aFilter)
        {
            if (!iDim.IsFilterRegistered(aFilter))
            {
                SetProperty<string>(TProperty.LastErrorStr, aFilter + " filter is not registered");
                AsyncEventCallback(TEventCallback.Error);
            }
            GC.KeepAlive(this);
        }
    }
}
