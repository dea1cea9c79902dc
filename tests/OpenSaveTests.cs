/*
 * Covers opening wav and mfx files, the errors for missing or unsupported files, the
 * ApplicationTypes filter on mfx files, a playlist fetched over HTTP, and saving an mfx with its
 * application type. Opens go through Host.Open or the same order of setting LoadedMediaFile and
 * then calling PrepareToOpenFile. Results show up as OpenFile or ErrorDetails callbacks, LastError
 * and the timeline annotations. A save is also expected to raise OpenFile, and the tests count
 * that toward their waits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NCommon;
using Xunit;

namespace NPlayerApi.Tests
{
    public class OpenSaveTests
    {
        [Fact]
        public void WavAndMfxOpen()
        {
            using (Host host = new Host())
            {
                string wav = host.Wav("a.wav", 0.1);
                Assert.True(host.Open(wav));
                // A plain wav yields one timeline annotation naming the file.
                Assert.Equal(wav, host.Api.GetTimelineAnnotations().Single().iFilename);
                // The mfx names the same wav and holds one bookmark at 100, so two annotations are
                // expected.
                Assert.True(host.Open(host.Mfx("b.mfx", wav, 100)));
                Assert.Equal(2, host.Api.GetTimelineAnnotations().Count);
                Assert.Equal(1, host.Api.GetProperty<long>(TProperty.MainStatus));
            }
        }

        /// <summary>Saves an .mfx of type aType, then opens it with ApplicationTypes aTypes.</summary>
        static Host OpenTyped(string aType, string aTypes)
        {
            Host host = new Host();
            string mfx = host.Mfx("a.mfx", host.Wav("a.wav", 0.1));
            host.Api.SetProperty<string>(TProperty.LoadedMediaFile, mfx);
            host.Api.SetApplicationType(aType);
            // The save is expected to raise OpenFile, which is why the later waits count it.
            host.Api.EventCall(TEventCall.SaveAsWindowsMedia);
            Assert.True(host.WaitFor(TEventCallback.OpenFile));
            host.Api.SetProperty<string>(TProperty.ApplicationTypes, aTypes);
            host.Api.SetProperty<string>(TProperty.LoadedMediaFile, mfx);
            host.Api.EventCall(TEventCall.PrepareToOpenFile);
            return host;
        }

        [Fact]
        public void ApplicationTypeDecidesWhetherTheMfxOpens()
        {
            using (Host host = OpenTyped("LAB", "TTS|LAB"))
            {
                // The save's OpenFile plus the reopen's make two.
                Assert.True(host.WaitFor(TEventCallback.OpenFile, 2));
                Assert.Equal(0, host.Count(TEventCallback.ErrorDetails));
            }
            using (Host host = OpenTyped("LAB", "TTS"))
            {
                Assert.True(host.WaitFor(TEventCallback.ErrorDetails));
                Assert.Equal((long)TError.InvalidFileType_58, host.Api.GetProperty<long>(TProperty.LastError));
                // After the rejected open the timeline is expected to empty, and 300 ms more
                // without a second OpenFile shows the file did not open late.
                Assert.True(SpinWait.SpinUntil(() => host.Api.GetTimelineAnnotations().Count == 0, 5000));
                Thread.Sleep(300);
                Assert.Equal(1, host.Count(TEventCallback.OpenFile));
            }
        }

        [Fact]
        public void MissingOrUnsupportedFilesReportErrors()
        {
            using (Host host = new Host())
            {
                host.Api.SetProperty<string>(TProperty.LoadedMediaFile, Path.Combine(host.Dir, "missing.wav"));
                host.Api.EventCall(TEventCall.PrepareToOpenFile);
                Assert.True(host.WaitFor(TEventCallback.ErrorDetails));
                Assert.Equal((long)TError.FileNotFound_2, host.Api.GetProperty<long>(TProperty.LastError));

                // The content is a valid wav, so only the .txt name sets this file apart.
                host.Api.SetProperty<string>(TProperty.LoadedMediaFile, host.Wav("a.txt", 0.1));
                host.Api.EventCall(TEventCall.PrepareToOpenFile);
                // Counts are cumulative, so 2 means one error for each file.
                Assert.True(host.WaitFor(TEventCallback.ErrorDetails, 2));
                Assert.Equal((long)TError.InvalidFileType_58, host.Api.GetProperty<long>(TProperty.LastError));
                Assert.Equal(0, host.Count(TEventCallback.OpenFile));
            }
        }

        [Fact]
        public void PlaylistFromAUrlOpensTheWavItNames()
        {
            // Binding port 0 lets the system pick a free port, which is then released for
            // HttpListener to use.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using (Host host = new Host())
            using (HttpListener server = new HttpListener())
            {
                string wav = host.Wav("a.wav", 0.1);
                server.Prefixes.Add(url);
                server.Start();
                AsyncCallback serve = null;
                serve = r =>
                {
                    HttpListenerContext context = server.EndGetContext(r);
                    // A .asx request gets a playlist whose entry points at the local wav path; any
                    // other request gets the wav bytes.
                    bool asx = context.Request.Url.AbsolutePath.EndsWith(".asx");
                    byte[] body = asx ? Encoding.UTF8.GetBytes("<asx version=\"3.0\">\n<entry>\n<ref href=\"" + wav + "\">\n</entry>\n</asx>\n") : File.ReadAllBytes(wav);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    // The listener is armed again only after the playlist, so it serves exactly
                    // one later download.
                    if (asx) server.BeginGetContext(serve, null);
                };
                server.BeginGetContext(serve, null);
                Assert.True(host.Open(url + "list.asx"));
                // The playlist's entry is expected to replace the URL as the loaded file.
                Assert.Equal(wav, host.Api.GetProperty<string>(TProperty.LoadedMediaFile));
                Assert.Equal(wav, host.Api.GetTimelineAnnotations().Single().iFilename);

                // A download that is not a playlist is left closed, so nothing keeps it locked.
                host.Api.SetProperty<string>(TProperty.LoadedMediaFile, url + "b.wav");
                host.Api.EventCall(TEventCall.PrepareToOpenFile);
                // The test expects the download under this name in the temp folder.
                string download = Path.Combine(Path.GetTempPath(), "Download" + Process.GetCurrentProcess().Id + "_1.wav");
                Assert.True(SpinWait.SpinUntil(() => File.Exists(download) && new FileInfo(download).Length == new FileInfo(wav).Length, 5000));
                Thread.Sleep(500);
                // FileShare.None throws an IOException while any other handle to the file is open,
                // so the test fails here if the download is still held.
                using (File.Open(download, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
        }

        [Fact]
        public void SaveWritesTheApplicationTypeAndOpensAgain()
        {
            using (Host host = new Host())
            {
                Assert.True(host.Open(host.Wav("a.wav", 0.1)));
                // TempDir points at the host folder before the temp mfx is made.
                host.Api.SetProperty<string>(TProperty.TempDir, host.Dir);
                string mfx = host.Api.CreateTempMfx();
                host.Api.SetApplicationType("LAB");
                host.Api.EventCall(TEventCall.SaveAsWindowsMedia);
                // The open and the save each raise OpenFile, so two are awaited before the file is
                // read.
                Assert.True(host.WaitFor(TEventCallback.OpenFile, 2));
                Assert.Contains("<ApplicationType>LAB</ApplicationType>", File.ReadAllText(mfx));
            }
        }

        [Fact]
        public void FilterChecksReportNothingWhenAllAreRegistered()
        {
            using (Host host = new Host())
            {
                // A new API is expected to report no error text and error 0.
                Assert.Null(host.Api.GetProperty<string>(TProperty.LastErrorStr));
                Assert.Equal(0, host.Api.GetProperty<long>(TProperty.LastError));
            }
        }
    }
}
