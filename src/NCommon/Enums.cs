namespace NCommon
{
    /// <summary>
    /// Events the host (or the player itself) raises through CPlayerApi.EventCall.
    /// </summary>
    public enum TEventCall
    {
        PrepareToOpenFile,
        OpenFile,
        DoCancelAll,
        FlushBuffers,
        SaveAsWindowsMedia
    }

    /// <summary>
    /// Events reported to the host through the EventCallback delegate.
    /// </summary>
    public enum TEventCallback
    {
        OpenFile,
        Error,
        ErrorDetails,
        CriticalErrorReset,
        CdInserted,
        CdRemoved,
        CdDriveChanged,
        CdTrackChanged,
        CdInfoStateChanged,
        DvdInserted,
        DvdRemoved
    }

    /// <summary>
    /// Names of the properties kept in the property containers.
    /// </summary>
    public enum TProperty
    {
        ApplicationTypes,
        AudioBitsPerSample,
        AudioChannels,
        AudioSamplesPerSec,
        AutoCalibratePlayPause,
        BufferPercentage,
        CdCurrentTrack,
        CdCurrentTrackPos,
        CdDuration,
        CdDurationInSecond,
        CdPosition,
        CdTotalTracks,
        CommDevName,
        CurrentCdDrive,
        CurrentDvdDrive,
        ErrorDetail,
        ErrorDetailStr,
        ErrorPopup,
        LastError,
        LastErrorStr,
        LastStatusInt,
        LoadedMediaFile,
        LoadedMediaFileCount,
        MainStatus,
        MfxRecordingInterval,
        MfxSizeLimit,
        MfxTimeLimit,
        OpenFile,
        ReplayMode,
        ReplayTime,
        RestrictedPosDur,
        TempDir,
        TimeStatus
    }

    /// <summary>
    /// Kinds of timeline annotations.
    /// </summary>
    public enum TAnnotationType
    {
        Bookmark,
        Preview,
        Media
    }

    /// <summary>
    /// What an annotation call does with its annotation.
    /// </summary>
    public enum TAnnotationCallType
    {
        Add,
        Remove
    }

    /// <summary>
    /// Error codes; the number behind the name is the code reported in LastError.
    /// </summary>
    public enum TError
    {
        NoError = 0,
        FileNotFound_2 = 2,
        InvalidFileType_58 = 58,
        InvalidFileFormat_59 = 59
    }
}
