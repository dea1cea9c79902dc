using System.Threading;

namespace NCommon
{
    /// <summary>
    /// An annotation on the timeline: a bookmark, a preview or a media file.
    /// </summary>
    public interface IAnnotation
    {
        /// <summary>Unique id of the annotation.</summary>
        long iId { get; }
        TAnnotationType iType { get; }
        /// <summary>File the annotation belongs to.</summary>
        string iFilename { get; }
        /// <summary>Position on the timeline in ms.</summary>
        long iPosition { get; }
    }

    /// <summary>
    /// Timeline annotation with an id unique in the process.
    /// </summary>
    public class CAnnotation : IAnnotation
    {
        static long lastid = 0;

        public CAnnotation(TAnnotationType aType, string aFilename, long aPosition)
        {
            iId = Interlocked.Increment(ref lastid);
            iType = aType;
            iFilename = aFilename;
            iPosition = aPosition;
        }

        public long iId { get; private set; }
        public TAnnotationType iType { get; private set; }
        public string iFilename { get; private set; }
        public long iPosition { get; private set; }
    }

    /// <summary>
    /// Waveform data: one peak value each iPeriod ms, starting at iStartPos ms.
    /// </summary>
    public struct TGraphData
    {
        public short[] iData;
        public long iPeriod;
        public long iStartPos;
    }

    /// <summary>
    /// State of the timeline reported to the host. All values in ms.
    /// </summary>
    public class TimelineInfo
    {
        public long iProgramLength;
        public long iStudentLength;
        public long iPauseStart;
        public long iPauseEnd;
    }

    public delegate void eventcallbackdelegate(TEventCallback aEventCallback);
    public delegate void annotationcallbackdelegate(TAnnotationCallType aAnnotationCallType, NPlayerApi.IPlayerAnnotation aAnnotation);
    public delegate void timelineinfoeventdelegate(TimelineInfo aInfo);

    /// <summary>
    /// Members of the player API every component calls back.
    /// </summary>
    public interface IPlayerApi
    {
        T GetProperty<T>(TProperty aPropertyType);
        void SetProperty<T>(TProperty aPropertyType, T aValue);
    }

    /// <summary>
    /// Player API as seen by the timeline.
    /// </summary>
    public interface IPlayerApiTimeline : IPlayerApi
    {
        void AsyncAnnotationCall(TAnnotationCallType aAnnotationCallType, IAnnotation aAnnotation, uint aPropertyContainer);
        void TimelineInfoHandler(TimelineInfo aInfo);
    }

    /// <summary>
    /// Player API as seen by the DirectX renderer.
    /// </summary>
    public interface IPlayerApiDX : IPlayerApi
    {
        void DirectXReady(TError aError, TEventCall aEventCall);
    }

    /// <summary>
    /// Player API as seen by the movie player.
    /// </summary>
    public interface IPlayerApiDim : IPlayerApi
    {
        void DimReady(TError aError, TEventCall aEventCall);
    }

    /// <summary>
    /// Player API as seen by the Xml parser.
    /// </summary>
    public interface IPlayerApiXml : IPlayerApi
    {
        void XmlParserReady(TError aError, TEventCall aEventCall);
    }
}
