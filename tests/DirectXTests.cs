/*
 * Checks how the API passes annotations to the host, how a flush changes the main status, and that
 * a critical error reset builds a fresh DirectX object tied to the same form. Each test observes
 * the API only through the Host's recorded callbacks, its properties or, for the reset, a private
 * field read by reflection.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NCommon;
using NDirectX;
using Xunit;

namespace NPlayerApi.Tests
{
    public class DirectXTests
    {
        [Fact]
        public void AnnotationsGoThroughTheDrawingListToTheHost()
        {
            using (Host host = new Host())
            {
                IAnnotation bookmark = new CAnnotation(TAnnotationType.Bookmark, "a.mfx", 100);
                IAnnotation other = new CAnnotation((TAnnotationType)7, "a.mfx", 200);
                // Mixes async and sync calls with a null annotation; three callbacks are expected,
                // so the null Add yields none, and the 200 ms sleep checks that no late one
                // follows.
                host.Api.AsyncAnnotationCall(TAnnotationCallType.Add, bookmark, 0);
                host.Api.AnnotationCall(TAnnotationCallType.Add, other);
                host.Api.AnnotationCall(TAnnotationCallType.Add, null);
                host.Api.AsyncAnnotationCall(TAnnotationCallType.Remove, bookmark, 0);
                Assert.True(SpinWait.SpinUntil(() => host.Annotations.Count == 3, 5000));
                Thread.Sleep(200);

                Assert.Equal(3, host.Annotations.Count);
                // Sorted by annotation id and then by call type, the bookmark's Add comes first,
                // its Remove second and the type-7 annotation last; only the bookmark's Add
                // carries forms.
                var calls = host.Annotations.OrderBy(a => a.Value.iAnnotation.iId).ThenBy(a => a.Key).ToList();
                Assert.Same(bookmark, calls[0].Value.iAnnotation);
                Assert.Same(bookmark, calls[0].Value.iAnnotationWithForms.iAnnotation);
                Assert.Equal(TAnnotationCallType.Remove, calls[1].Key);
                Assert.Null(calls[1].Value.iAnnotationWithForms);
                Assert.Same(other, calls[2].Value.iAnnotation);
                Assert.Null(calls[2].Value.iAnnotationWithForms);
            }
        }

        [Fact]
        public void FlushBuffersMarksTheRecordingSaved()
        {
            using (Host host = new Host())
            {
                Assert.True(host.Open(host.Wav("a.wav", 0.1)));
                Assert.Equal(1, host.Api.GetProperty<long>(TProperty.MainStatus));
                // After the open MainStatus is 1, and the flush is expected to move it to 3 within
                // 5 s.
                host.Api.EventCall(TEventCall.FlushBuffers);
                Assert.True(SpinWait.SpinUntil(() => host.Api.GetProperty<long>(TProperty.MainStatus) == 3, 5000));
            }
        }

        [Fact]
        public void TheFormReachesDirectXAgainAfterReInit()
        {
            // Reads the private iDirectX field so the test can compare the object before and after
            // the reset.
            FieldInfo directx = typeof(CPlayerApi).GetField("iDirectX", BindingFlags.NonPublic | BindingFlags.Instance);
            using (Form form = new Form())
            using (Host host = new Host(new CPlayerApi(form)))
            {
                CDirectX first = (CDirectX)directx.GetValue(host.Api);
                Assert.Same(form, first.GuiForm);
                // The field is read right after this call, so the test expects the swap to be done
                // when the call returns.
                host.Api.AsyncEventCallback(TEventCallback.CriticalErrorReset);
                CDirectX second = (CDirectX)directx.GetValue(host.Api);
                Assert.NotSame(first, second);
                Assert.Same(form, second.GuiForm);
            }
        }
    }
}
