using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Xml;
using NCommon;
using NTimeline;
using NDirectX;
using NDim;
using NXmlParser;
using CMCCommon;

using System.Threading;

using NDxCdController;
using Downloader;

namespace NPlayerApi
{
    /// <summary>
    /// CPlayerApi class containing all application logic. The class connects and implements all interfaces
    /// required for the desired operation.
    /// </summary>
    public partial class CPlayerApi : IExternalAudioReceiver, IPlayerApi, IPlayerApiTimeline, IPlayerApiDX, IPlayerApiDim, IPlayerApiXml, IDisposable
    {

        #region Static members

        /// <summary>
        /// stores last event call for debug purpose
        /// </summary>
        static TEventCall lastcall;
        /// <summary>
        /// statistics counter for number of event calls (incoming)
        /// </summary>
        static long eventcount = 0;
        /// <summary>
        /// statistics counter for number of currently processing event calls
        /// </summary>
        static long eventcountwork = 0;
        #endregion

        #region Properties
        /// <summary>
        /// The reference to Empower Audio interface for playback only.
        /// </summary>
        IExternalAudioSource iReceiver;
        /// <summary>
        /// The object stores list of filenames that should be deleted at the end.
        /// </summary>
        private ArrayList DownloadedMediaFiles;
        /// <summary>
        /// Reference to UI window. This window mainly serves as anchor for Direct X
        /// so there should be no visible controls on the window.
        /// </summary>
        Form iGuiForm;
        /// <summary>
        /// Root COM object
        /// </summary>
        object CmcInstance;
        /// <summary>
        /// Object used for locking event call queue
        /// </summary>
        object oEventCallLock = null;
        /// <summary>
        /// Cancel opening
        /// </summary>
        private bool cancelopening = false;
        /// <summary>
        /// Cancel saving
        /// </summary>
        private bool cancelsaving = false;

        private int resetting = 0;

        private AsyncDelegateQueue eventQueue = null;
        private AsyncDelegateQueue eventCallbackQueue = null;
        /// <summary>
        /// Delegate used for callbacks.
        /// </summary>
        public eventcallbackdelegate EventCallback;
        /// <summary>
        /// Delegate used for annotation callbacks.
        /// </summary>
        public annotationcallbackdelegate AnnotationCallback;
        /// <summary>
        /// Delegate used for timeline infos.
        /// </summary>
        public timelineinfoeventdelegate EventTimelineInfo;
        /// <summary>
        /// Thread handle for asynchronous save.
        /// </summary>
        System.Threading.Thread ThreadSaveFile;
        /// <summary>
        /// Thread handle for asynchronous open.
        /// </summary>
        System.Threading.Thread ThreadOpenFile;
        /// <summary>
        /// contains previous CD track
        /// </summary>
        int iPreviousTrack;
        /// <summary>
        /// realtime playback stream sampling rate
        /// </summary>
        long iVoipSamplingRate;
        /// <summary>
        /// realtime input stream sampling rate
        /// </summary>
        long iCaptureSamplingRate;

        /// <summary>
        /// Reference to event call handling delegate
        /// </summary>
        public EventCallDelegate EventCallHandler = null;
        /// <summary>
        /// Reference to annotation call handling delegate
        /// </summary>
        public AnnotationCallDelegate AnnotationCallHandler = null;
        /// <summary>
        /// Local storage of component properties
        /// </summary>
        PropertyContainer<TProperty> properties = null;
        /// <summary>
        /// Keeps track of number of additional property containers allocated (cloned) but not deleted
        /// </summary>
        private int collectpt = 0;
        /// <summary>
        /// Reference to application type like "TTS", 
        /// </summary>
        private string myAppType = null;

        private static System.Threading.Mutex apievcall = new System.Threading.Mutex();

        #endregion
        #region Declarations
        /// <summary>
        /// Delegate used for event call handling.
        /// </summary>
        public delegate void EventCallDelegate(TEventCall aEventCall, uint aPropertyContainer);
        /// <summary>
        /// Delegate used for annotation call handling.
        /// </summary>
        public delegate void AnnotationCallDelegate(TAnnotationCallType aAnnotationCallType, IAnnotation aAnnotation, uint aPropertyContainer);

        #endregion
        #region Implementation

        /// <summary>
        /// Timeline handling object
        /// </summary>
        private CTimeline iTimeline = null;
        /// <summary>
        /// DirectX3D handling object
        /// </summary>
        private CDirectX iDirectX = null;
        /// <summary>
        /// Movie playback handling object
        /// </summary>
        private CDim iDim = null;
        /// <summary>
        /// CD device handling object
        /// </summary>
        private CDDevice iCdDevice = null;
        /// <summary>
        /// Xml handling object
        /// </summary>
        private CXmlParser iXmlParser = null;

        /// <summary>
        ///Event called after file is downloaded.
        ///reads XML and the sets the LOADED_MEDIA_FILE property
        ///which then starts the player process
        /// </summary>
        private void downloader_DownloadedComplete(object sender, EventArgs e)
        {
            string file = null; string lin = null;
            FileDownloader downloader = null;
            int ptr; FileStream stream = null; StreamReader sr = null;
            downloader = (FileDownloader)sender;
            if (null == downloader) return;
            file = downloader.DownloadingTo;
            stream = new System.IO.FileStream(file, FileMode.Open, FileAccess.Read);
            sr = new System.IO.StreamReader(stream);
            if (null == file || stream == null || sr == null) { GC.KeepAlive(this); return; }
            // Only playlist files with these exact lower-case extensions are scanned for a media
            // reference. Any other downloaded file is left as it is and nothing is opened.
            if (file.EndsWith(".asx") || file.EndsWith(".vax") || file.EndsWith(".wvx"))
            {
                while (sr.Peek() > 0)
                {
                    lin = sr.ReadLine();
                    ptr = 0; if (lin != null) ptr = lin.IndexOf("<ref href=");
                    if (ptr != -1)
                    {
                        file = "";
                        if (lin != null)
                            for (int i = ptr; i < lin.Length; i++)
                            {
                                if (!lin.Substring(i, 1).Equals(">"))
                                {
                                    file = file + lin.Substring(i, 1);
                                }
                                else
                                {
                                    // The text gathered so far runs from `<ref href=` up to, but
                                    // not including, the closing `>`. Skipping 11 characters
                                    // removes `<ref href="` and dropping one more at the end
                                    // removes the closing quote. For example, `<ref href="a.wmv"`
                                    // has length 17, so Substring(11, 5) gives "a.wmv".
                                    file = file.Substring(11, file.Length - 12);
                                    // Setting LoadedMediaFile before raising PrepareToOpenFile
                                    // means the open sequence sees the referenced media, not the
                                    // playlist.
                                    SetProperty(TProperty.LoadedMediaFile, file);
                                    EventCall(TEventCall.PrepareToOpenFile);
                                    sr.Close(); stream.Close();
                                    break;
                                }
                            }
                        // Only the first line that contains a `<ref href=` tag is used. The outer
                        // loop ends here whether or not a closing `>` was found on that line.
                        break;
                    }
                }
            }
            sr.Close(); stream.Close();
            // GC.KeepAlive(this) closes most methods in this class. It keeps the instance
            // reachable until the method returns, even when the only caller is a native, COM or
            // queue callback that holds no managed reference.
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Test if media file is supported by the application.
        /// </summary>
        /// <param name="aFilename">Filename to the file which should be tested.</param>
        /// <returns>True if file is supported.</returns>
        private bool IsFileSupported(string aFilename)
        {
            bool __retval = NCommon.CCommon.IsFileSupported(aFilename);
            GC.KeepAlive(this);
            return __retval;
        }
        /// <summary>
        /// Delete unsued temp files
        /// </summary>
        private void EnsureCleanUp()
        {
            string[] fileEntries; List<string> lstRemovedDirs;
            string tempfolder = null;
            List<string> lstFiles = new List<string>();
            tempfolder = System.IO.Path.GetTempPath();
            if (tempfolder == null) { GC.KeepAlive(this); return; }
            fileEntries = null;
            try
            {
                //Screencapture files are recorded asynchronously and can be deleted
                //only when the Empower itself exits. So we are deleting them at the future start up.
                fileEntries = Directory.GetFiles(tempfolder, "screencapure*.wmv");
                if (fileEntries != null)
                {
                    lstFiles.AddRange(fileEntries);
                }

            }
            catch (Exception) { }

            lstRemovedDirs = new List<string>();

            string[] dirEntries = null;
            try
            {
                //Get all the per-process directories
                dirEntries = Directory.GetDirectories(tempfolder, string.Format("pridelio*{0}", Convert.ToString(Process.GetCurrentProcess().Id)));
                if (dirEntries != null)
                {
                    lstRemovedDirs.AddRange(dirEntries);
                }
            }
            catch (Exception) { }

            // The temp root is scanned for pid files as well, but it is taken off the list again
            // before directories are deleted, so the root itself is never removed.
            lstRemovedDirs.Add(tempfolder);

            //For all the directories get the pid-envoked files.
            foreach (string d in lstRemovedDirs)
            {
                // For example, with pid 4312 the pattern "*4312*.*" matches the Open4312.mfx file
                // made by CreateTempMfx. Names where the pid is only part of a longer number, such
                // as "tmp43120.tmp", belong to others and are skipped.
                fileEntries = Directory.GetFiles(d, string.Format("*{0}*.*", Convert.ToString(Process.GetCurrentProcess().Id)));
                if (fileEntries != null)
                {
                    lstFiles.AddRange(Array.FindAll(fileEntries, f => System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(f), string.Format("(?<![0-9]){0}(?![0-9])", Process.GetCurrentProcess().Id))));
                }
            }

            //Delete files. Note that the file might be still handled by the 
            //OS. IOException errors are ignored.
            foreach (string s in lstFiles)
            {
                try
                {
                    FileInfo fileinfo = new FileInfo(s);
                    if (fileinfo != null)
                    {
                        // The attributes are reset to Normal first, so that files marked read-only
                        // can still be deleted.
                        fileinfo.Attributes = FileAttributes.Normal;
                        System.IO.File.Delete(s);
                    }
                }
                catch (Exception) { }
            }

            //Delete directories. Pid-based directories will be removed
            //if empty.
            lstRemovedDirs.Remove(tempfolder);
            foreach (string s in lstRemovedDirs)
            {
                try
                {
                    // Directory.Delete without the recursive flag removes only empty directories.
                    // A directory that still holds a locked file makes this call throw, the
                    // exception is ignored, and the directory is kept.
                    Directory.Delete(s);
                }
                catch (Exception) { }
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Reinitialize timeline and related objects
        /// </summary>
        private void ReInit()
        {
            long speakCount;
            try
            {
                WriteLog("Reinit iDirectX & iTimeline started");
                // While Resetting is set, AnnotationCall and AsyncEventCallback drop their work.
                // The flag is cleared again at the end, also when an exception is thrown below.
                this.Resetting = true;
                long replayTime, autoCalibrate, replayMode;

                // The old DirectX object is disposed before the new one is created. The new one
                // must be given the GUI form again, because the form binding belongs to the
                // instance.
                if (iDirectX != null) { iDirectX.Dispose(); iDirectX = null; }
                //crate new Direct X object
                iDirectX = new CDirectX(this);
                if (iGuiForm != null && iDirectX != null)
                    iDirectX.SetGuiForm(iGuiForm);

                // Replay mode, replay time and the auto-calibrate value are read before the
                // timeline is replaced. They are written back after InitializeTimeline, so the
                // values in effect before the reset survive whatever the new timeline sets during
                // initialization.
                replayMode = this.GetProperty<long>(TProperty.ReplayMode);
                replayTime = this.GetProperty<long>(TProperty.ReplayTime);
                autoCalibrate = this.GetProperty<long>(TProperty.AutoCalibratePlayPause);
                speakCount = 0;
                if (iTimeline != null)
                {
                    // The speak counter is carried over from the old timeline to the new one, so
                    // the count continues across a reset instead of starting again at zero.
                    speakCount = iTimeline.iSpeakCount;
                    iTimeline.Dispose();
                    iTimeline = null;
                }
                iTimeline = new CTimeline(this);
                if (iTimeline != null)
                {
                    iTimeline.InitializeTimeline();
                    iTimeline.iSpeakCount = speakCount;
                }

                this.SetProperty<long>(TProperty.AutoCalibratePlayPause, autoCalibrate);
                this.SetProperty<long>(TProperty.ReplayMode, replayMode);
                this.SetProperty<long>(TProperty.ReplayTime, replayTime);
                Resetting = false;
            }
            catch (Exception e) { Resetting = false; WriteLog("Reinit iDirectX & iTimeline exception " + e.ToString()); }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Empty callback function to be used as an asynchronous callback
        /// </summary>
        public void AsyncEventCallbackResult(IAsyncResult ar) { }
        /// <summary>
        /// Empty callback function to be used as an asynchronous callback
        /// </summary>
        public void AsyncAnnotationCallResult(IAsyncResult ar) { }
        /// <summary>
        /// Processes or forwards input error code information
        /// </summary>
        public virtual void DirectXReady(TError aError, TEventCall aEventCall)
        {
            if (aEventCall == TEventCall.FlushBuffers)
            {
                if (iTimeline != null) { iTimeline.DoFeatureStop(); iTimeline.DoFeatureSaved(); }
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Processes the result reported by the Xml parser
        /// </summary>
        public virtual void XmlParserReady(TError aError, TEventCall aEventCall)
        {
            bool sflagfound = false;
            int cnt; String temp = null; String[] tokens; char[] splitter;
            if (TError.NoError != aError)
            {
                // The error is stored in LastError before ErrorDetails is queued, so the host
                // reads the matching value when the callback runs. This is skipped while there is
                // no timeline.
                if (iTimeline != null)
                {
                    SetProperty<long>(TProperty.LastError, (long)aError);
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.ErrorDetails });
                }
            }
            if (aEventCall == TEventCall.PrepareToOpenFile)
            {
                if (TError.NoError == aError)
                {
                    //open
                    temp = this.GetProperty<string>(TProperty.OpenFile);
                    if (temp != null && !temp.Equals(""))
                    {
                        sflagfound = false;
                        String st = this.GetProperty<String>(TProperty.ApplicationTypes);
                        splitter = new char[1];
                        splitter[0] = '|';
                        // ApplicationTypes is a '|'-separated list. Empty entries are dropped, and
                        // OpenFile must equal one entry exactly, including case. For example,
                        // "TTS|LAB" accepts "LAB" but not "lab".
                        tokens = st.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                        for (cnt = 0; cnt < tokens.Length; cnt++)
                        {
                            if (tokens[cnt].Equals(temp) == true)
                            {
                                sflagfound = true;
                                break;
                            }
                        }
                        if (sflagfound == false)
                        {
                            cancelopening = true;
                        }
                    }
                    else
                    {
                        // An empty or missing OpenFile value counts as a match, so no
                        // InvalidFileType error is raised for it.
                        sflagfound = true;
                    }
                }
                else
                    cancelopening = true;

                if (!cancelopening)
                {
                    EventCall(TEventCall.OpenFile);
                    cancelopening = false;
                }
                else
                {
                    if (sflagfound == false)
                    {
                        // A type that is not in the list is reported to the host as
                        // InvalidFileType_58 through ErrorDetails before the open is cancelled.
                        SetProperty<long>(TProperty.LastError, (long)TError.InvalidFileType_58);
                        eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.ErrorDetails });
                    }
                    EventCall(TEventCall.DoCancelAll);
                    cancelopening = false;
                }
            }
            // After a successful save made while cancelsaving is set, the file is opened again and
            // the flag is cleared, so the reopen happens only once per save.
            if (aEventCall == TEventCall.SaveAsWindowsMedia && aError == TError.NoError && cancelsaving)
            {
                EventCall(TEventCall.OpenFile);
                cancelsaving = false;
            }
        }
        /// <summary>
        /// Processes or forwards input error code information
        /// </summary>
        public virtual void DimReady(TError aError, TEventCall aEventCall)
        {
            if (aError != TError.NoError)
            {
                if (iTimeline != null)
                {
                    SetProperty<long>(TProperty.LastError, (long)aError);
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.ErrorDetails });
                    // On any Dim error the timeline feature state is cleared after the host has
                    // been told about the error.
                    iTimeline.DoFeatureClear();
                }
            }
            if (aEventCall == TEventCall.PrepareToOpenFile && aError == TError.NoError)
            {
                if (iTimeline != null)
                {
                    if (iXmlParser != null)
                    {
                        // The open sequence runs in this order: the timeline prepares and opens
                        // first, then the Xml parser is told which event it handles, and only then
                        // does it run. The parser runs on its own MTA thread, so this Dim callback
                        // returns without waiting for the parse.
                        iTimeline.DoFeatureOpen();
                        aError = iTimeline.EventCall(TEventCall.OpenFile, 0);
                        iXmlParser.SetEventCall(aEventCall);
                        ThreadOpenFile = new System.Threading.Thread(new System.Threading.ThreadStart(iXmlParser.EventCall));
                        if (ThreadOpenFile != null)
                        {
                            ThreadOpenFile.Name = "MffOpenAfterDim Thread";
                            ThreadOpenFile.Priority = System.Threading.ThreadPriority.Normal;
                            ThreadOpenFile.ApartmentState = System.Threading.ApartmentState.MTA;
                            ThreadOpenFile.Start();
                        }
                    }
                }
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Called when CD and/or DVD is inserted into one of the drives
        /// </summary>
        private void OnOnCdInserted(string aDrive)
        {
            int drive_ind;
            List<string> drives = null;

            if (aDrive != null && iCdDevice != null)
            {
                drives = iCdDevice.Drives;
                if (drives == null) { GC.KeepAlive(this); return; }

                for (drive_ind = 0; drive_ind < drives.Count; drive_ind++)
                {
                    // Drives are matched without regard to case. The index found is passed to
                    // ChangeDrive, so it must follow the order of iCdDevice.Drives.
                    if (drives[drive_ind].ToUpperInvariant().Equals(aDrive.ToUpperInvariant()))
                        break;
                }
                if (drive_ind == drives.Count)//not found in vector
                {
                    GC.KeepAlive(this);
                    return;
                }

                //Does it contain Audio Cd media?
                if (Module1.CheckCdMediaOnDrive(aDrive))
                {
                    SetProperty<string>(TProperty.CurrentCdDrive, aDrive.ToUpperInvariant());
                    // The CD properties are reset to zero and empty strings before CdInserted is
                    // queued, so the host never reads values left from the previous disc.
                    ResetCdValues();
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.CdInserted });
                    iCdDevice.ChangeDrive(drive_ind);
                }

                //Does it contain DVD media?
                if (Module1.CheckDvdMediaOnDrive(aDrive))
                {
                    SetProperty<string>(TProperty.CurrentDvdDrive, aDrive.ToUpperInvariant());
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.DvdInserted });
                }
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Called when CD and/or DVD is removed from one of the drives
        /// </summary>
        private void OnOnCdRemoved(string aDrive)
        {
            string currcd, currdvd;
            currcd = this.GetProperty<string>(TProperty.CurrentCdDrive);
            currdvd = this.GetProperty<string>(TProperty.CurrentDvdDrive);

            if (currcd != null && aDrive != null)
            {
                if (iCdDevice != null && currcd.ToUpperInvariant().Equals(aDrive.ToUpperInvariant()))
                {
                    this.SetProperty<String>(TProperty.CurrentCdDrive, null);
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.CdRemoved });
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.CdDriveChanged });
                    // Passing -1 detaches the CD device from any drive once the current CD drive
                    // is gone. The host gets CdRemoved and then CdDriveChanged, in that order.
                    iCdDevice.ChangeDrive(-1);
                }
            }

            if (currdvd != null && currdvd.ToUpperInvariant().Equals(aDrive.ToUpperInvariant()))
            {
                if (iDirectX != null)
                {
                    this.SetProperty<String>(TProperty.CurrentDvdDrive, null);
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.DvdRemoved });
                    iDirectX.CloseDvd();
                }
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Get actual information from CD device
        /// </summary>
        private void OnOnCdInfoUpdated()
        {
            try
            {
                // The CD device is locked while it is being read, so that all the values published
                // below come from one consistent state.
                using (new SingleLock(iCdDevice))
                {
                    UpdateCdValues();
                    int currtrack = (int)GetProperty<long>(TProperty.CdCurrentTrack);
                    // CdTrackChanged is raised only when the stored CdCurrentTrack value
                    // differs from the previous one. CdInfoStateChanged is raised on every update.
                    if (iPreviousTrack != currtrack)
                    {
                        eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.CdTrackChanged });
                        iPreviousTrack = currtrack;
                    }
                    //fire event using asynchronous delegate
                    eventCallbackQueue.Queue(EventCallback, new object[] { TEventCallback.CdInfoStateChanged });
                }
            }
            catch (Exception e)
            {
                WriteLog("NPlayerApi OnTimer (CDPlayer) ");
                WriteLog(e.Message);
                WriteLog(e.StackTrace);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Method for asynchrounus InitCdDevice invocation
        /// </summary>
        private void InitCdDeviceProc(Object state)
        {
            InitCdDevice();
        }
        /// <summary>
        /// Refresh Cd properties
        /// </summary>
        private void UpdateCdValues()
        {
            int pos = 0; String strpos = null, strdur = null; string restrack = null;
            // The returned error codes are not checked, so each property receives whatever value
            // is in pos after its call. pos is reused from one call to the next and is set back to
            // 0 only before the duration-in-seconds call.
            this.CdGetCurrentTrack(ref pos);
            this.SetProperty<long>(TProperty.CdCurrentTrack, pos);
            this.CdGetTotalTracks(ref pos);
            this.SetProperty<long>(TProperty.CdTotalTracks, pos);
            this.CdGetTrackPosSec(ref pos);
            this.SetProperty<long>(TProperty.CdCurrentTrackPos, pos);
            strpos = null;
            this.CdGetTrackPosition(ref strpos);
            this.SetProperty<string>(TProperty.CdPosition, strpos);
            this.CdGetTrackDuration(ref strdur);
            this.SetProperty<string>(TProperty.CdDuration, strdur);
            pos = 0;
            this.CdGetTrackDurSec(ref pos);
            this.SetProperty<long>(TProperty.CdDurationInSecond, pos);
            //setting restricted track information
            restrack = iCdDevice.TrackPosition + "/" + iCdDevice.TrackDuration;
            this.SetProperty<string>(TProperty.RestrictedPosDur, restrack);
        }

        /// <summary>
        /// Reset all Cd property values
        /// </summary>
        private void ResetCdValues()
        {
            this.SetProperty<long>(TProperty.CdCurrentTrack, 0);
            this.SetProperty<long>(TProperty.CdTotalTracks, 0);
            this.SetProperty<long>(TProperty.CdCurrentTrackPos, 0);
            this.SetProperty<string>(TProperty.CdPosition, "");
            this.SetProperty<string>(TProperty.CdDuration, "");
            this.SetProperty<long>(TProperty.CdDurationInSecond, 0);
        }
        /// <summary>
        /// Constructor of the PlayerApi class. Accepts any given GUI Form as anchor window which is
        /// required if the application handles DVD playback as well.
        /// </summary>
        /// <param name="CmcObj">The root COM object providing the audio interface.</param>
        /// <param name="aForm">The reference to GUI anchor Form.</param>
        public CPlayerApi(Object CmcObj, Form aForm)
        {
            myAppType = null;
            CmcInstance = CmcObj;
            iGuiForm = aForm;
            InitializePlayerApi();
        }
        /// <summary>
        /// Constructor of the PlayerApi class without CMC Interface 
        /// Uses Wave Out device of the system.
        /// </summary>
        /// <param name="aForm">The reference to GUI anchor Form.</param>
        public CPlayerApi(Form aForm)
        {
            myAppType = null;
            iGuiForm = aForm; CmcInstance = null;
            InitializePlayerApi();
        }

        /// <summary>
        /// Constructor of the PlayerApi class without GUI anchor Form.
        /// </summary>
        /// <param name="CmcObj">The root COM object providing the audio interface.</param>
        public CPlayerApi(Object CmcObj)
        {
            myAppType = null;
            iGuiForm = null;  CmcInstance = CmcObj;
            InitializePlayerApi();
        }

        /// <summary>
        /// Constructor of the PlayerApi class without CMC Interface and GUI anchor Form.
        /// Uses Wave Out device of the system.
        /// </summary>
        public CPlayerApi()
        {
            myAppType = null;
            iGuiForm = null; CmcInstance = null;
            InitializePlayerApi();
        }
        /// <summary>
        /// Cleanup
        /// </summary>
        private void ReleaseResources()
        {
            // The temp files are removed first, while the owning objects still exist. The queues
            // are disposed after every component, because the components can still queue callbacks
            // while they are being disposed.
            EnsureCleanUp();

            if (iDirectX != null)
            {
                iDirectX.Dispose();
            }
            if (iDim != null)
            {
                iDim.Dispose();
            }
            if (iXmlParser != null)
            {
                iXmlParser.Dispose();
            }
            if (iTimeline != null)
            {
                iTimeline.Dispose();
            }

            if (iCdDevice != null)
            {
                iCdDevice.Dispose();
            }

            // The empty using block only disposes the property container, if it implements
            // IDisposable.
            using (IDisposable X = properties as IDisposable)
            {
            }

            if (eventCallbackQueue != null)
            {
                eventCallbackQueue.Dispose();
            }
            if (eventQueue != null)
            {
                eventQueue.Dispose();
            }

            // After release both queues are null, so any later call that queues an event or
            // annotation throws.
            eventCallbackQueue = null;
            eventQueue = null;
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Initialize PlayerApi. Must be called for all constructors.
        /// </summary>
        public void InitializePlayerApi()
        {
            if (CmcInstance != null)
            {
                // The COM root object must implement IExternalAudioSource. If it does not, this
                // cast throws and construction fails.
                iReceiver = (IExternalAudioSource)CmcInstance;
            }
            else
                iReceiver = null;

            //Create queue for event processing
            eventQueue = new AsyncDelegateQueue("nnplayerapi.event");
            Thread.Sleep(1);
            eventCallbackQueue = new AsyncDelegateQueue("nplayerapi.callback");

            EventCallHandler += new EventCallDelegate(this.EventCallWorker);
            AnnotationCallHandler += new AnnotationCallDelegate(this.AnnotationCall);

            oEventCallLock = new Object();

            DownloadedMediaFiles = new System.Collections.ArrayList();

            Resetting = false;
            eventcount = 0;
            WriteLog("PlayerApi started...");
            iPreviousTrack = 0;
            // The property container is created and filled before the timeline, parser, Dim and
            // DirectX objects are constructed, because each of them is given this instance.
            properties = new PropertyContainer<TProperty>();
            PropertyInit();
            iTimeline = new CTimeline(this);
            iXmlParser = new CXmlParser(this);
            iDim = new CDim(this);
            iDirectX = new CDirectX(this);
            if (iGuiForm != null && iDirectX != null)
                iDirectX.SetGuiForm(iGuiForm);

            iCdDevice = new CDDevice(iGuiForm);
            iCdDevice.OnCdInserted += new CDDeviceAction(this.OnOnCdInserted);
            iCdDevice.OnCdRemoved += new CDDeviceAction(this.OnOnCdRemoved);
            iCdDevice.OnCdInfoUpdated += new CDDeviceInfoUpdated(this.OnOnCdInfoUpdated);

            // CD device initialization runs on the thread pool, so constructing the API does not
            // wait for the drives to be probed.
            ThreadPool.QueueUserWorkItem(new WaitCallback(InitCdDeviceProc));


            cancelopening = false;
            cancelsaving = false;
            this.CheckDspFiltter();
            this.CheckGraphFiltter();
            this.CheckMp3Filtter();
            this.CheckAsfFiltter();
            this.CheckWavFiltter();
            this.CheckFileWriterFiltter();
            this.CheckAcmWrapperFiltter();
            // The timeline is initialized last, after the filter checks have run.
            iTimeline.InitializeTimeline();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Callback provided by empower API when the capture stream begins.
        /// </summary>
        /// <param name="samplerate">Sampling rate of the capture stream.</param>
        public virtual void OnBeginAudioCaptureStream(int samplerate)
        {
            // The capture rate is stored here and used for every later capture data block. Data
            // that arrives before this call uses a rate of 0.
            iCaptureSamplingRate = samplerate;
        }

        /// <summary>
        /// Callback provided by empower API 
        /// </summary>
        public virtual void OnEndAudioCaptureStream() { }
        /// <summary>
        /// Callback provided by empower API 
        /// It passes to the timeline recorder
        /// </summary>
        /// <param name="a_lSamplingRate">The a_l sampling rate.</param>
        public virtual void OnBeginAudioPlaybackStream(int a_lSamplingRate)
        {
            // The VoIP playback rate is stored here and used for every later playback data block.
            iVoipSamplingRate = a_lSamplingRate;
        }

        /// <summary>
        /// Callback provided by empower API 
        /// </summary>
        public virtual void OnEndAudioPlaybackStream() { }

       /// <summary>
       /// Callback provided by empower API about the availability of audio data
       /// passes it to the timeline record
       /// </summary>
        public virtual unsafe void OnAudioPlaybackStreamData(SByte* a_pData, uint ulBytes)
        {
            if (iTimeline != null)
                iTimeline.OnAudioPlaybackStreamData(a_pData, ulBytes, (int)iVoipSamplingRate);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Callback provided by empower API about the availability of audio data
        /// passes it to the timeline record
        /// </summary>
        public virtual unsafe void OnAudioCaptureStreamData(SByte* a_pData, uint ulBytes)
        {
            if (iTimeline != null)
                iTimeline.OnAudioCaptureStreamData(a_pData, ulBytes, (int)iCaptureSamplingRate);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Overloaded version of the event delegate that should be used when no special information
        /// must be passed. Property container is set to 0.
        /// </summary>
        /// <param name="aEventCall">Event assigned to event delegate.</param>
        public virtual void EventCall(TEventCall aEventCall)
        {
            EventCall(aEventCall, 0);
        }
        /// <summary>
        /// Sending annotations to the AnnotationCall event. The event and its parameters
        /// are queued by asynchronouse function delegate.
        /// This function is safe to call from non-UI thread context.
        /// </summary>
        /// <param name="aAnnotationCallType">Type of the annotation.</param>
        /// <param name="aAnnotation">Reference to annotation instance.</param>
        public virtual void AsyncAnnotationCall(TAnnotationCallType aAnnotationCallType, IAnnotation aAnnotation, uint aPropertyContainer)
        {
            if (null == aAnnotation) return;
            // The annotation is queued to the event queue, so AnnotationCall runs later on that
            // queue's thread and not on the caller's thread. A null annotation is dropped before
            // anything is queued.
            eventQueue.Queue(AnnotationCallHandler, new object[] { aAnnotationCallType, aAnnotation, aPropertyContainer });
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Overloaded version of the annotation call that should be used when no special information
        /// must be passed. Property container is set to 0.
        /// </summary>
        /// <param name="aAnnotationCallType">Type of the annotation.</param>
        /// <param name="aAnnotation">Reference to annotation instance.</param>
        public virtual void AnnotationCall(TAnnotationCallType aAnnotationCallType, IAnnotation aAnnotation)
        {
            AnnotationCall(aAnnotationCallType, aAnnotation, 0);
        }
        /// <summary>
        /// Provides information about new annotations and passes it to the application
        /// using AnnotationCall event.
        /// </summary>
        /// <param name="aAnnotation">Reference to annotation instance.</param>
        public virtual void AnnotationCall(TAnnotationCallType aAnnotationCallType, IAnnotation aAnnotation, uint aPropertyContainer)
        {
            if (null == aAnnotation) return;

            try
            {
                // Annotations that arrive during a reset are discarded, not delayed.
                if (true == Resetting) return;

                WriteLog("AnnotationCall Start" + aAnnotationCallType);
                if (CmcInstance != null)
                {
                    iReceiver = (IExternalAudioSource)CmcInstance;
                }
                if (iDirectX != null)
                {
                    //preview, bookmark, media or items in IDirect lists are forwarded
                    if ((aAnnotation.iType == TAnnotationType.Bookmark || aAnnotation.iType == TAnnotationType.Preview || aAnnotation.iType == TAnnotationType.Media ||
                        iDirectX.GetAnnotation((int)aAnnotation.iId) != null))
                    {
                        string ss = this.GetProperty<string>(TProperty.CommDevName);
                        // The communication device name is refreshed from the receiver only when
                        // it is already set to a non-empty value. This needs a CMC instance;
                        // without one the exception is caught and logged below.
                        if (ss != null && ss != "") this.SetProperty<string>(TProperty.CommDevName, iReceiver.GetActivePlaybackDevice());
                        string[] element = new string[1] { String.Format("{0} -> {1}", aAnnotationCallType, aAnnotation.iFilename) };
                        Logger.LoggerClient.Log.LogInformation("NPlayerApi", element);
                        iDirectX.AnnotationCall(aAnnotationCallType, aAnnotation, aPropertyContainer);
                    }
                }

                //serve player annotation to the callback
                    WriteLog("NPlayerApi AnnotationCallBack: ");
                    WriteLog(aAnnotationCallType.ToString());
                    IPlayerAnnotation pa = this.GetPlayerAnnotation(aAnnotation);
                    eventCallbackQueue.Queue(AnnotationCallback, new object[] { aAnnotationCallType, pa });
            }
            catch (Exception e)
            {
                WriteLog("NPlayerApi AnnotationCall ");
                WriteLog(e.Message);
                WriteLog(e.StackTrace);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Fire event to the application using callback to inform about an event.
        /// </summary>
        /// <param name="aEventCallback">TEventCallback</param>
        public virtual void AsyncEventCallback(TEventCallback aEventCallback)
        {
            try
            {
                if (Resetting == false)
                {
                    WriteLog("<-" + aEventCallback);
                    // Memory usage is logged with every outgoing event. Passing false to
                    // GetTotalMemory means no collection is forced to get the number.
                    long totmem = GC.GetTotalMemory(false);
                    WriteLog("Current Memory Usagereported by GC: " + totmem.ToString());
                    WriteLog("****************************************************");
                    if (aEventCallback == TEventCallback.ErrorDetails)//ErrorDetails
                    {
                        WriteLog("!!" + this.GetProperty<string>(TProperty.ErrorDetailStr));
                    }
                    else if (aEventCallback == TEventCallback.Error)//Error
                    {
                        WriteLog("!!" + this.GetProperty<string>(TProperty.LastErrorStr));
                    }
                    else if (aEventCallback == TEventCallback.CriticalErrorReset)
                    {
                        WriteLog("Timeline reseted due an error");
                        // A CriticalErrorReset rebuilds DirectX and the timeline before the event
                        // is forwarded. ReInit clears Resetting again, so the callback below is
                        // still queued.
                        ReInit();
                    }

                    WriteLog("NPlayerApi EventCallBack: ");
                    WriteLog(aEventCallback.ToString());
                    eventCallbackQueue.Queue(EventCallback, new object[] { aEventCallback });
                }
            }
            catch (Exception e) { WriteLog("NPlayerApi Eventcallback exception "); WriteLog(e.Message); WriteLog(e.StackTrace); }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Timeline infos handling event triggered by the timeline
        /// </summary>
        /// <param name="aInfo"> information about the timeline state </param>
        public virtual void TimelineInfoHandler(TimelineInfo aInfo)
        {
            if (null != EventTimelineInfo)
            {
                // Timeline info goes through the event queue, not the callback queue, and only
                // when a handler is attached.
                eventQueue.Queue(EventTimelineInfo, new object[] { aInfo });
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Initialize comnponent's properties
        /// </summary>
        public void PropertyInit()
        {

            Resetting = false;
            SetProperty<long>(TProperty.AudioSamplesPerSec, CMCCommonDefs.STUDY_AUDIO_SAMPLES_PER_SEC);

            SetProperty<long>(TProperty.AudioBitsPerSample, 16);
            SetProperty<long>(TProperty.AudioChannels, 2);

            SetProperty<long>(TProperty.MfxRecordingInterval, 5);
            // The recording interval, size limit and time limit are written here as 5, 1024 and
            // 60. The units are the ones the timeline applies to these properties.
            SetProperty<long>(TProperty.MfxSizeLimit, 1024);
            SetProperty<long>(TProperty.MfxTimeLimit, 60);

            //
            SetProperty<long>(TProperty.MainStatus, 0);
            SetProperty<long>(TProperty.TimeStatus, 0);
            SetProperty<long>(TProperty.LoadedMediaFileCount, 1);
            SetProperty<long>(TProperty.ReplayMode, 0);
            // The value is in tenths of a percent.
            SetProperty<long>(TProperty.BufferPercentage, 350);//35.0% buffer limit

            SetProperty<long>(TProperty.LastStatusInt, 9);

            SetProperty<long>(TProperty.ErrorPopup, 0);
            SetProperty<long>(TProperty.ErrorDetail, 0);
        }
        /// <summary>
        /// Provides access to BookmarkPosition
        /// </summary>
        public void GetBookmarkPosition(int bookmark, ref long position)
        {
            // This needs a timeline; if iTimeline is null the call throws.
            position = iTimeline.GetBookmarkPosition(bookmark);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Enable Pause Bookmark Feature with the given loops
        /// </summary>
        public void EnablePauseBookmark(long start, long end)
        {
            iTimeline.EnablePauseBookmark(start, end);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Disable Pause Bookmark Feature
        /// </summary>
        public void DisablePauseBookmarks()
        {
            iTimeline.DisablePauseBookmarks();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Set application type
        /// </summary>
        /// <param name="aAppType"></param>
        public void SetApplicationType(string aAppType)
        {
            myAppType = aAppType;
            if (iXmlParser != null)
                iXmlParser.SetApplicationType(aAppType);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Query properties of a specific component and store them inside the property container
        /// shared property container uses container 0.
        /// </summary>
        public virtual bool TryGetProperty<T>(TProperty aPropertyType, uint aPropContainer, ref T aOutValue)
        {
            // Container 0 is the shared container. Other numbers come from GetPropertyContainer.
            bool __retval = properties.TryGetProperty<T>(aPropertyType, aPropContainer, ref aOutValue);
            GC.KeepAlive(this);
            return __retval;
        }
        /// <summary>
        /// Query property using shared property container (container 0)
        /// </summary>
        public virtual T GetProperty<T>(TProperty aPropertyType)
        {
            T __retval = properties.GetProperty<T>(aPropertyType, 0);
            GC.KeepAlive(this);
            return __retval;
        }
        /// <summary>
        /// Query property with support for propertycontainers
        /// </summary>
        public virtual T GetProperty<T>(TProperty aPropertyType, uint aPropContainer)
        {
            T __retval = properties.GetProperty<T>(aPropertyType, aPropContainer);
            GC.KeepAlive(this);
            return __retval;
        }
        /// <summary>
        /// Set property using shared property container (container 0)
        /// </summary>
        public virtual void SetProperty<T>(TProperty aPropertyType, T aValue)
        {
            properties.SetProperty<T>(aPropertyType, aValue, 0);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Set property with support for propertycontainers
        /// </summary>
        public virtual void SetProperty<T>(TProperty aPropertyType, T aValue, uint aPropContainer)
        {
            properties.SetProperty<T>(aPropertyType, aValue, aPropContainer);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Get a new property container from the shared property storage
        /// </summary>
        public virtual uint GetPropertyContainer()
        {
            uint __retval = properties.GetPropertyContainer();
            GC.KeepAlive(this);
            return __retval;
        }
        /// <summary>
        /// Get list of current annotations
        /// </summary>
        public virtual List<IAnnotation> GetTimelineAnnotations()
        {
            List<IAnnotation> __retval;
            if (iTimeline == null)
                __retval = null;
            else
            {
                __retval = iTimeline.GetAnnotations();
                GC.KeepAlive(this);
            }
            return __retval;

        }
        ///<summary>
        /// get a IAnnotation from the timeline at a valid index position
        ///</summary>
        private IAnnotation GetAnnotation(short aIndex)
        {
            IAnnotation __retval;
            if (iTimeline != null)
            {
                __retval = iTimeline.GetIAnnotation(aIndex);
                GC.KeepAlive(this);
            }
            else
            {
                GC.KeepAlive(this);
                __retval = null;
            }
            return __retval;
        }

        /// <summary>
        /// Get player annotation for given annotation
        /// </summary>
        private IPlayerAnnotation GetPlayerAnnotation(IAnnotation aAnnotation)
        {
            CPlayerAnnotation pa = null;
            // find if exists annotation in drawing list
            IAnnotationPlay aip = null;

            // aip is null when DirectX holds no annotation with this id, and the player annotation
            // is then built without one.
            aip = iDirectX.GetAnnotation((int)aAnnotation.iId);
            pa = new CPlayerAnnotation(aAnnotation, (IAnnotationWithForms)aip);
            GC.KeepAlive(this);
            return pa;
        }

        /// <summary>
        /// Log debug messages. 
        /// </summary>
        /// <param name="text"></param>
        private void WriteLog(String text)
        {
        }
        /// <summary>
        /// Provides access to ProgramWaveform
        /// As it is retreiving the waveform from the handled wave file 
        ///   it must be called after the Load (OpenFile) callback of the player
        /// </summary>
        public TGraphData GetProgramWaveform()
        {
            TGraphData gd = new TGraphData()
            {
                iData = null,
                iPeriod = 0,
                iStartPos = 0
            };
            // If there is no timeline, the result has null data and a period and start of 0.
            if (iTimeline != null)
                iTimeline.GetProgramWaveform(ref gd);
            GC.KeepAlive(this);
            return gd;
        }
        /// <summary>
        /// Provides access to GetStudentWaveform
        ///  the student waveform computed during work and recordings.
        /// </summary>
        public TGraphData GetStudentWaveform()
        {
            TGraphData gd = new TGraphData() { iData = null, iPeriod = 0, iStartPos = 0 };
            if (iTimeline != null)
                iTimeline.GetStudentWaveform(ref gd);
            GC.KeepAlive(this);
            return gd;
        }
        /// <summary>
        /// Creates temp .MFX recordings to avoid asynchronous file saving 
        ///  Creates a temp .MFX file for the CTimeline recording
        ///  User can saves it as wanted.
        ///  The returned string is the path and name of this temp file.
        ///  This file should be deleted on unload.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Required file is to be created and recording should be possible
        /// </remarks>
        public string CreateTempMfx()
        {
            string s, s2, temp, sPath = null, strResuPath = null;
            StreamReader sr = null; StreamWriter sw = null; String line = null;
            FileStream fsr = null, fsw = null;
            //file to be referenced by the temporary mfx
            s = this.GetProperty<string>(TProperty.LoadedMediaFile);
            //find the directory of the assembly to open our TEMPLATE.MFX file.
            string MyExePath = null;
            MyExePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            sPath = MyExePath + "\\" + "Temp";
            strResuPath = sPath + "\\" + "template.mfx";
            fsr = new System.IO.FileStream(strResuPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            sr = new System.IO.StreamReader(fsr);
            // The streams are closed whatever happens below, so a failed copy leaves no file open.
            try
            {
                //MAKE the temporary file and make it ready
                //to record properly as well
                temp = this.GetProperty<string>(TProperty.TempDir);
                // The temp directory falls back in this order: the TempDir property, then %TEMP%, then
                // %TMP%.
                if (temp == null || temp.Equals("")) temp = System.Environment.GetEnvironmentVariable("TEMP");
                if (temp == null || temp.Equals("")) temp = System.Environment.GetEnvironmentVariable("TMP");
                temp = temp + "\\" + "Open";
                // The name contains the process id, so EnsureCleanUp removes it when this instance is
                // released. For example, pid 4312 gives "Open4312.mfx".
                temp = temp + Convert.ToString(Process.GetCurrentProcess().Id) + ".mfx";
                // A file left over from an earlier call is deleted first, so the copy never contains
                // stale tail bytes from a longer previous file.
                if (File.Exists(temp)) File.Delete(temp);
                fsw = new System.IO.FileStream(temp, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write);
                sw = new System.IO.StreamWriter(fsw);
                while (sr.Peek() > -1)
                {
                    line = sr.ReadLine();
                    if (line.EndsWith("<string>file.ext</string>"))
                    {
                        // Every line that ends with the template placeholder is replaced as a whole by
                        // a single `<string>` element holding the escaped media path. Any text before
                        // the placeholder on that line is dropped.
                        s = s.Replace("&", "&amp;"); s = s.Replace("<", "&lt;"); s = s.Replace(">", "&gt;");
                        s = s.Replace("'", "&apos;");
                        s = s.Replace("\"", "&quot;");
                        s2 = "<string>" + s + "</string>";
                        sw.WriteLine(s2);
                    }
                    else
                        sw.WriteLine(line);
                }
            }
            finally
            {
                if (sw != null) sw.Close();
                if (fsw != null) fsw.Close();
                sr.Close(); fsr.Close();
            }
            //inform app about temp file
            this.SetProperty<string>(TProperty.LoadedMediaFile, temp);
            return temp;
        }

        /// <summary>
        /// Start microphone recording procedure
        /// </summary>
        public virtual void StartMicRecord()
        {
            if (iReceiver != null)
            {
                // This instance registers itself as the receiver before the stream is started, so
                // the first data callback can be delivered.
                iReceiver.setExternalAudioReceiver(this);
                iReceiver.StartExternalCaptureStream();
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Stop microphone recording procedure
        /// </summary>
        public virtual void StopMicRecord()
        {
            if (iReceiver != null)
                iReceiver.StopExternalCaptureStream();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Start MCU sound drawing in any work mode (if this is enabled)
        /// </summary>
        public virtual void StartVoipRecord()
        {
            if (iReceiver != null)
            {
                iReceiver.setExternalAudioReceiver(this);
                iReceiver.StartExternalPlaybackStream();
            }
            GC.KeepAlive(this);
            //intercept the voip and present to the players
        }
        /// <summary>
        /// Stop MCU sound drawing in any work mode (if this is enabled)
        /// </summary>
        public virtual void StopVoipRecord()
        {
            if (iReceiver != null)
                iReceiver.StopExternalPlaybackStream();
            GC.KeepAlive(this);
        }

        private bool Resetting
        {
            set
            {
                // The flag is an int changed with Interlocked, because it is written and read from
                // the queue threads, the CD callbacks and the caller's thread.
                Interlocked.Exchange(ref this.resetting, value ? 1 : 0);
                GC.KeepAlive(this);
            }
            get
            {
                // CompareExchange with 0 and 0 never changes the value. It is used only as an
                // atomic read with a memory barrier.
                bool __retval = Interlocked.CompareExchange(ref this.resetting, 0, 0) != 0;
                GC.KeepAlive(this);
                return __retval;
            }
        }

        /// <summary>
        /// Helper destructor function to ensure proper release
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, because this class has
            // no finalizer path that calls this method with false.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        /// <summary>
        /// Release all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion
    }
}
