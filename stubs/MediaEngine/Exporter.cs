// Stand-in for the native engine's exporter: a thread that walks the document frame by frame,
// composes the tracks at their placement, reports progress from 0 to 1 and writes a stand-in
// video file (see Decoder.cs) holding the output size, frame rate, length and the colour at the
// centre of the last frame. Finish reports 0, or -1 after a cancel (then no file is written).
using System;
using System.Collections.Generic;
using System.Threading;

public delegate void MCEProgressCallback(double progress);
public delegate void MCEFinishCallback(int result);

class ExporterState
{
    public volatile bool Cancelled;
    public Thread Thread;
}

public static unsafe class MCEExporter
{
    public static CMCEExporter* StartExport(IMCEDocument* pDoc, IMCEDocument* pAudioDoc, string path, int width, int height,
        double frameRate, MCEProgressCallback progress, MCEFinishCallback finish)
    {
        ExporterState state = new ExporterState();
        CMCEExporter* exporter = Native.New<CMCEExporter>();
        exporter->State = Native.Keep(state);
        IntPtr doc = (IntPtr)pDoc, audioDoc = (IntPtr)pAudioDoc;
        state.Thread = new Thread(() => Run(state, (IMCEDocument*)doc, (IMCEDocument*)audioDoc, path, width, height, frameRate, progress, finish)) { IsBackground = true };
        state.Thread.Start();
        return exporter;
    }

    static void Run(ExporterState state, IMCEDocument* doc, IMCEDocument* audioDoc, string path, int width, int height,
        double frameRate, MCEProgressCallback progress, MCEFinishCallback finish)
    {
        bool hasAudio = audioDoc != null && MCEDocument.HasAudio(audioDoc);
        double duration = Math.Max(MCEDocument.GetDuration(doc), audioDoc == null ? 0 : MCEDocument.GetDuration(audioDoc));
        int frames = (int)Math.Ceiling(duration * frameRate);
        uint color = 0xFF000000;
        for (int index = 0; index < frames; index++)
        {
            if (state.Cancelled)
            {
                finish(-1);
                return;
            }
            ISampleBuffer* canvas = MCEDocument.Compose(doc, index / frameRate, width, height);
            color = ((uint*)MCESample.Pixels(canvas))[(height / 2) * width + width / 2];
            MCESample.Release(canvas);
            progress((index + 1.0) / frames);
        }
        MCEMediaFile.WriteVideo(path, width, height, frameRate, duration, hasAudio, color);
        finish(0);
    }

    /// <summary>Cancels a running export; its finish then reports failure.</summary>
    public static void StopExport(CMCEExporter* exporter)
    {
        Native.Get<ExporterState>(exporter->State).Cancelled = true;
    }

    public static void Release(CMCEExporter* exporter)
    {
        ExporterState state = Native.Get<ExporterState>(exporter->State);
        if (state.Thread != Thread.CurrentThread)
            state.Thread.Join();
        Native.Free(exporter->State);
        System.Runtime.InteropServices.NativeMemory.Free(exporter);
    }
}
