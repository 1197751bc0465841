// Stand-in for the native engine's media decoder and file writers. It reads three kinds of file:
// the stand-in video file that the recorder and exporter write (one text line: "MCEVIDEO width
// height framerate duration hasAudio colour"), PCM .wav files, and images (through StbImageSharp).
// Decoders opened for a document's track are kept per (file, track) until released.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using StbImageSharp;

public class MCEMediaInfo
{
    public int Width;
    public int Height;
    public double FrameRate;
    public double Duration;
    public bool HasVideo;
    public bool HasAudio;
    public uint Color;
    public byte[] Pixels;
    public short[] Samples;
    public int Channels;
    public int SampleRate;
}

public static unsafe class MCEDecoder
{
    const string VideoMagic = "MCEVIDEO";

    static readonly Dictionary<string, MCEMediaInfo> s_decoders = new Dictionary<string, MCEMediaInfo>();

    /// <summary>Reads the file's streams, or returns null when it is missing or of no known kind.</summary>
    public static MCEMediaInfo Open(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return null;
        byte[] data = File.ReadAllBytes(path);
        if (data.Length > 8 && Encoding.ASCII.GetString(data, 0, 8) == VideoMagic)
        {
            string[] f = Encoding.ASCII.GetString(data).Trim().Split(' ');
            return new MCEMediaInfo
            {
                Width = int.Parse(f[1]), Height = int.Parse(f[2]),
                FrameRate = double.Parse(f[3], CultureInfo.InvariantCulture), Duration = double.Parse(f[4], CultureInfo.InvariantCulture),
                HasVideo = true, HasAudio = f[5] == "1", Color = uint.Parse(f[6], NumberStyles.HexNumber)
            };
        }
        if (data.Length > 44 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
            return ReadWave(data);
        try
        {
            ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            for (int i = 0; i < image.Data.Length; i += 4)
                (image.Data[i], image.Data[i + 2]) = (image.Data[i + 2], image.Data[i]);
            return new MCEMediaInfo { Width = image.Width, Height = image.Height, HasVideo = true, Pixels = image.Data };
        }
        catch (Exception)
        {
            return null;
        }
    }

    static MCEMediaInfo ReadWave(byte[] data)
    {
        MCEMediaInfo info = new MCEMediaInfo { HasAudio = true };
        for (int chunk = 12; chunk + 8 <= data.Length; chunk += 8 + BitConverter.ToInt32(data, chunk + 4))
        {
            string id = Encoding.ASCII.GetString(data, chunk, 4);
            int size = Math.Min(BitConverter.ToInt32(data, chunk + 4), data.Length - chunk - 8);
            if (id == "fmt ")
            {
                info.Channels = BitConverter.ToInt16(data, chunk + 10);
                info.SampleRate = BitConverter.ToInt32(data, chunk + 12);
            }
            else if (id == "data" && info.SampleRate > 0)
            {
                info.Samples = new short[size / 2];
                Buffer.BlockCopy(data, chunk + 8, info.Samples, 0, size / 2 * 2);
                info.Duration = (double)info.Samples.Length / info.Channels / info.SampleRate;
                return info;
            }
        }
        return null;
    }

    /// <summary>A frame of the file at pos seconds, with one reference for the caller, or null.</summary>
    public static ISampleBuffer* ReadFrame(MCEMediaInfo info, double pos)
    {
        if (info == null || !info.HasVideo)
            return null;
        if (info.Pixels != null)
            return MCESample.FromPixels(info.Pixels, info.Width, info.Height);
        return MCESample.Create(info.Width, info.Height, info.Color);
    }

    /// <summary>
    /// count peak values over [from, to) seconds of the file; silence (and a file with no audio)
    /// gives zeros.
    /// </summary>
    public static short[] ReadWave(MCEMediaInfo info, double from, double to, int count)
    {
        short[] wave = new short[count];
        if (info == null || info.Samples == null)
            return wave;
        int frames = info.Samples.Length / info.Channels;
        for (int i = 0; i < count; i++)
        {
            int begin = (int)((from + (to - from) * i / count) * info.SampleRate);
            int end = (int)((from + (to - from) * (i + 1) / count) * info.SampleRate);
            for (int frame = Math.Max(0, begin); frame < Math.Min(frames, end); frame++)
            {
                short sample = info.Samples[frame * info.Channels];
                if (Math.Abs((int)sample) > Math.Abs((int)wave[i]))
                    wave[i] = sample;
            }
        }
        return wave;
    }

    /// <summary>The decoder that a document's track holds on a file, opened on first use.</summary>
    public static MCEMediaInfo Get(string path, ulong track)
    {
        string key = path + "|" + track;
        lock (s_decoders)
        {
            MCEMediaInfo info;
            if (!s_decoders.TryGetValue(key, out info))
            {
                info = Open(path);
                if (info != null)
                    s_decoders[key] = info;
            }
            return info;
        }
    }

    public static void Release(string path, ulong track)
    {
        lock (s_decoders)
            s_decoders.Remove(path + "|" + track);
    }

    public static void RemoveAllDecoders()
    {
        lock (s_decoders)
            s_decoders.Clear();
    }
}

/// <summary>Stand-in for the engine's encoders: the file kinds that MCEDecoder reads back.</summary>
public static class MCEMediaFile
{
    public static void WriteVideo(string path, int width, int height, double frameRate, double duration, bool hasAudio, uint color)
    {
        File.WriteAllText(path, string.Format(CultureInfo.InvariantCulture, "MCEVIDEO {0} {1} {2} {3:0.000} {4} {5:X8}\n",
            width, height, frameRate, duration, hasAudio ? 1 : 0, color));
    }

    /// <summary>A silent 16-bit PCM stereo file at 48 kHz.</summary>
    public static void WriteWave(string path, double duration)
    {
        int rate = 48000, channels = 2;
        int dataSize = (int)(duration * rate) * channels * 2;
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataSize);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(rate);
            writer.Write(rate * channels * 2);
            writer.Write((short)(channels * 2));
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);
            writer.Write(new byte[dataSize]);
        }
    }
}

/// <summary>Stand-in for the engine's project writer: it keeps the SDK project XML it is given.</summary>
public static class MCEProject
{
    public static bool WriteVSProject(string path, string xml)
    {
        File.WriteAllText(path, xml, Encoding.Unicode);
        return true;
    }
}
