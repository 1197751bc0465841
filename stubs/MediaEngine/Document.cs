// Stand-in for the native engine's timeline document and renderer: tracks of clips that the
// player and exporter render frame by frame. It draws what a plain renderer can: media frames,
// black and blank (transparent) clips; title, keystroke and transition clips draw transparent.
using System;
using System.Collections.Generic;

/// <summary>Clip kinds as the engine numbers them (Capture.MCCClipType uses the same values).</summary>
public enum MCEClipKind { Unknown = 0, Video = 1, Audio = 2, Picture = 3, Title = 4, Tx = 5, Black = 6, Blank = 7, Keystroke = 8, CameraPreview = 9 }

public class MCEClip
{
    public ulong Id;
    public MCEClipKind Kind;
    public string File;
    public double TimelineStart;
    public double SourceStart;
    public double Duration;
}

public class MCETrack
{
    public ulong Id;
    public double Left, Top, Width = 1, Height = 1;
    public List<MCEClip> Clips = new List<MCEClip>();
}

public class MCEDocumentState
{
    public int Width = 1920;
    public int Height = 1080;
    public List<MCETrack> Tracks = new List<MCETrack>();
    public HashSet<ulong> EnabledClips;
}

public static unsafe class MCEDocument
{
    public static IMCEDocument* Create()
    {
        IMCEDocument* doc = Native.New<IMCEDocument>();
        doc->State = Native.Keep(new MCEDocumentState());
        return doc;
    }

    public static void Release(IMCEDocument* doc)
    {
        Native.Free(doc->State);
        System.Runtime.InteropServices.NativeMemory.Free(doc);
    }

    /// <summary>Replaces the document's tracks in one step, so a running player sees old or new.</summary>
    public static void SetTracks(IMCEDocument* doc, int width, int height, List<MCETrack> tracks)
    {
        MCEDocumentState state = Native.Get<MCEDocumentState>(doc->State);
        lock (state)
        {
            state.Width = width;
            state.Height = height;
            state.Tracks = tracks;
        }
    }

    /// <summary>Only the listed clips are heard; null lets every clip be heard.</summary>
    public static void SetEnabledClips(IMCEDocument* doc, IEnumerable<ulong> clipIds)
    {
        MCEDocumentState state = Native.Get<MCEDocumentState>(doc->State);
        lock (state)
            state.EnabledClips = clipIds == null ? null : new HashSet<ulong>(clipIds);
    }

    public static int GetWidth(IMCEDocument* doc)
    {
        return Native.Get<MCEDocumentState>(doc->State).Width;
    }

    public static int GetHeight(IMCEDocument* doc)
    {
        return Native.Get<MCEDocumentState>(doc->State).Height;
    }

    /// <summary>The end of the last clip, in seconds.</summary>
    public static double GetDuration(IMCEDocument* doc)
    {
        double end = 0;
        foreach (MCETrack track in Tracks(doc))
            foreach (MCEClip clip in track.Clips)
                end = Math.Max(end, clip.TimelineStart + clip.Duration);
        return end;
    }

    /// <summary>Closes the decoders that this document's tracks hold on their files.</summary>
    public static void ReleaseDecoders(IMCEDocument* doc)
    {
        foreach (MCETrack track in Tracks(doc))
            foreach (MCEClip clip in track.Clips)
                if (clip.File != null)
                    MCEDecoder.Release(clip.File, track.Id);
    }

    /// <summary>
    /// One frame per track that has a visual clip at pos seconds, keyed by track id; each frame
    /// carries one reference for the caller.
    /// </summary>
    public static Dictionary<ulong, IntPtr> Render(IMCEDocument* doc, double pos)
    {
        Dictionary<ulong, IntPtr> frames = new Dictionary<ulong, IntPtr>();
        int width = GetWidth(doc), height = GetHeight(doc);
        foreach (MCETrack track in Tracks(doc))
        {
            foreach (MCEClip clip in track.Clips)
            {
                if (pos < clip.TimelineStart || pos >= clip.TimelineStart + clip.Duration || clip.Kind == MCEClipKind.Audio)
                    continue;
                ISampleBuffer* frame;
                if (clip.Kind == MCEClipKind.Video || clip.Kind == MCEClipKind.Picture || clip.Kind == MCEClipKind.CameraPreview)
                    frame = MCEDecoder.ReadFrame(MCEDecoder.Get(clip.File, track.Id), pos - clip.TimelineStart + clip.SourceStart);
                else
                    frame = MCESample.Create(width, height, clip.Kind == MCEClipKind.Black ? 0xFF000000 : 0);
                if (frame != null)
                    frames[track.Id] = (IntPtr)frame;
                break;
            }
        }
        return frames;
    }

    /// <summary>The tracks' frames at pos composed in track order at each track's placement.</summary>
    public static ISampleBuffer* Compose(IMCEDocument* doc, double pos, int width, int height)
    {
        Dictionary<ulong, IntPtr> frames = Render(doc, pos);
        List<MCETrack> tracks = Tracks(doc);
        ISampleBuffer*[] layers = new ISampleBuffer*[tracks.Count];
        double[] left = new double[tracks.Count], top = new double[tracks.Count], w = new double[tracks.Count], h = new double[tracks.Count];
        for (int i = 0; i < tracks.Count; i++)
        {
            IntPtr frame;
            layers[i] = frames.TryGetValue(tracks[i].Id, out frame) ? (ISampleBuffer*)frame : null;
            left[i] = tracks[i].Left;
            top[i] = tracks[i].Top;
            w[i] = tracks[i].Width;
            h[i] = tracks[i].Height;
        }
        ISampleBuffer* canvas = MCESample.Merge(width, height, layers, left, top, w, h);
        foreach (IntPtr frame in frames.Values)
            MCESample.Release((ISampleBuffer*)frame);
        return canvas;
    }

    /// <summary>Whether any enabled clip's file has an audio stream.</summary>
    public static bool HasAudio(IMCEDocument* doc)
    {
        MCEDocumentState state = Native.Get<MCEDocumentState>(doc->State);
        foreach (MCETrack track in Tracks(doc))
            foreach (MCEClip clip in track.Clips)
            {
                MCEMediaInfo info = MCEDecoder.Get(clip.File, track.Id);
                if (info != null && info.HasAudio && (state.EnabledClips == null || state.EnabledClips.Contains(clip.Id)))
                    return true;
            }
        return false;
    }

    static List<MCETrack> Tracks(IMCEDocument* doc)
    {
        MCEDocumentState state = Native.Get<MCEDocumentState>(doc->State);
        lock (state)
            return state.Tracks;
    }
}
