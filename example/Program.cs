/*
 * Runs the player once on the media file named on the command line, with a wav-streaming audio
 * source over that same file. It registers callbacks that print what the player reports, then
 * opens the file and waits for the OpenFile event. It records one second, prints the waveform peak
 * counts, the timeline annotations and a temp MFX path, then saves as LAB. Exit code 2 means bad
 * usage, 1 means no open or no save, and 0 means success.
 */
using System;
using System.IO;
using System.Threading;
using CMCCommon;
using NCommon;
using NPlayerApi;

/// <summary>
/// A host of the player: opens the media file given on the command line, records from the
/// CMCCommon stand-in playing that same file, prints what the player reports, saves a temp MFX.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1) { Console.Error.WriteLine("usage: Example.exe <file.wav|file.mfx>"); return 2; }
        string media = Path.GetFullPath(args[0]);
        AutoResetEvent opened = new AutoResetEvent(false);
        CPlayerApi player = new CPlayerApi(new CWavAudioSource(media));
        // The AutoResetEvent clears after each successful wait, so both waits below need their own
        // OpenFile event.
        player.EventCallback = e => { Console.WriteLine("event: " + e); if (e == TEventCallback.OpenFile) opened.Set(); };
        player.AnnotationCallback = (t, a) => Console.WriteLine("annotation: {0} {1} {2} at {3} ms", t, a.iAnnotation.iType, a.iAnnotation.iFilename, a.iAnnotation.iPosition);
        player.EventTimelineInfo = i => Console.WriteLine("timeline: program {0} ms, student {1} ms", i.iProgramLength, i.iStudentLength);
        player.SetProperty<string>(TProperty.TempDir, Path.GetTempPath());
        player.SetProperty<string>(TProperty.ApplicationTypes, "TTS|LAB");

        // LoadedMediaFile must be set before PrepareToOpenFile, because the event worker reads it
        // when it handles the call.
        player.SetProperty<string>(TProperty.LoadedMediaFile, media);
        player.EventCall(TEventCall.PrepareToOpenFile);
        if (!opened.WaitOne(5000)) { Console.Error.WriteLine("not opened"); player.Dispose(); return 1; }

        player.StartMicRecord();
        Thread.Sleep(1000);
        player.StopMicRecord();
        Console.WriteLine("program waveform: {0} peaks, student waveform: {1} peaks",
            player.GetProgramWaveform().iData.Length, player.GetStudentWaveform().iData.Length);
        foreach (IAnnotation annotation in player.GetTimelineAnnotations())
            Console.WriteLine("timeline annotation: {0} {1}", annotation.iType, annotation.iFilename);

        Console.WriteLine("temp mfx: " + player.CreateTempMfx());
        player.SetApplicationType("LAB");
        player.EventCall(TEventCall.SaveAsWindowsMedia);
        // This wait passes only if an OpenFile event arrives after the save, because the first
        // wait already consumed the earlier signal.
        bool saved = opened.WaitOne(5000);
        Console.WriteLine(saved ? "saved and opened again" : "not saved");
        player.Dispose();
        return saved ? 0 : 1;
    }
}
