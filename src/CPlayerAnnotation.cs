using NCommon;
using NDirectX;

namespace NPlayerApi
{
    /// <summary>
    /// Annotation handed to the host's AnnotationCallback.
    /// </summary>
    public interface IPlayerAnnotation
    {
        /// <summary>The timeline annotation.</summary>
        IAnnotation iAnnotation { get; }
        /// <summary>DirectX's entry for the annotation, null when DirectX holds none.</summary>
        IAnnotationWithForms iAnnotationWithForms { get; }
    }

    /// <summary>
    /// Player annotation built from a timeline annotation and DirectX's entry for it.
    /// </summary>
    public class CPlayerAnnotation : IPlayerAnnotation
    {
        public CPlayerAnnotation(IAnnotation aAnnotation, IAnnotationWithForms aAnnotationWithForms)
        {
            iAnnotation = aAnnotation;
            iAnnotationWithForms = aAnnotationWithForms;
        }

        public IAnnotation iAnnotation { get; private set; }
        public IAnnotationWithForms iAnnotationWithForms { get; private set; }
    }
}
