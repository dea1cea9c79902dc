// Stand-in for the Direct3D renderer (NDirectX): it keeps the drawing list of annotations and
// answers the player's calls, but draws nothing and plays no DVD.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NCommon;

namespace NDirectX
{
    /// <summary>
    /// An annotation in the drawing list.
    /// </summary>
    public interface IAnnotationPlay
    {
        IAnnotation iAnnotation { get; }
    }

    /// <summary>
    /// A drawing list entry with its forms.
    /// </summary>
    public interface IAnnotationWithForms : IAnnotationPlay
    {
    }

    /// <summary>
    /// Renderer stand-in holding the drawing list.
    /// </summary>
    public class CDirectX : IDisposable
    {
        private class CEntry : IAnnotationWithForms
        {
            public IAnnotation iAnnotation { get; set; }
        }

        private readonly IPlayerApiDX iApi;
        private readonly Dictionary<int, CEntry> iDrawingList = new Dictionary<int, CEntry>();

        public CDirectX(IPlayerApiDX aApi)
        {
            iApi = aApi;
        }

        /// <summary>The anchor form given by SetGuiForm.</summary>
        public Form GuiForm { get; private set; }

        public void SetGuiForm(Form aForm)
        {
            GuiForm = aForm;
        }

        /// <summary>
        /// Adds the annotation to the drawing list or removes it.
        /// </summary>
        public void AnnotationCall(TAnnotationCallType aAnnotationCallType, IAnnotation aAnnotation, uint aPropertyContainer)
        {
            lock (iDrawingList)
            {
                if (aAnnotationCallType == TAnnotationCallType.Add)
                    iDrawingList[(int)aAnnotation.iId] = new CEntry { iAnnotation = aAnnotation };
                else
                    iDrawingList.Remove((int)aAnnotation.iId);
            }
        }

        /// <summary>
        /// The drawing list entry with that id, or null.
        /// </summary>
        public IAnnotationPlay GetAnnotation(int aId)
        {
            lock (iDrawingList)
            {
                CEntry entry;
                return iDrawingList.TryGetValue(aId, out entry) ? entry : null;
            }
        }

        /// <summary>
        /// FlushBuffers: nothing is buffered, so the player is told at once.
        /// </summary>
        public void EventCall(TEventCall aEventCall, uint aPropertyContainer)
        {
            if (aEventCall == TEventCall.FlushBuffers)
                iApi.DirectXReady(TError.NoError, aEventCall);
        }

        /// <summary>
        /// No DVD is played, so there is none to close.
        /// </summary>
        public void CloseDvd()
        {
        }

        public void Dispose()
        {
        }
    }
}
