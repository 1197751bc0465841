// Stand-in for the native engine's sample buffers and compositor: reference-counted BGRA frames
// in unmanaged memory, solid fills, pixel copy, scaling and layer composition.
using System;
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe class MCESample
{
    public static ISampleBuffer* Create(int width, int height, uint bgra)
    {
        ISampleBuffer* sample = (ISampleBuffer*)NativeMemory.Alloc((nuint)(sizeof(ISampleBuffer) + (long)width * height * 4));
        sample->RefCount = 1;
        sample->Width = width;
        sample->Height = height;
        sample->Stride = width * 4;
        new Span<uint>(Pixels(sample), width * height).Fill(bgra);
        return sample;
    }

    public static ISampleBuffer* FromPixels(byte[] bgra, int width, int height)
    {
        ISampleBuffer* sample = Create(width, height, 0);
        bgra.AsSpan(0, width * height * 4).CopyTo(new Span<byte>(Pixels(sample), width * height * 4));
        return sample;
    }

    public static byte* Pixels(ISampleBuffer* sample)
    {
        return (byte*)(sample + 1);
    }

    public static void AddRef(ISampleBuffer* sample)
    {
        if (sample != null)
            Interlocked.Increment(ref sample->RefCount);
    }

    /// <summary>Drops one reference; the last one frees the buffer.</summary>
    public static void Release(ISampleBuffer* sample)
    {
        if (sample != null && Interlocked.Decrement(ref sample->RefCount) == 0)
            NativeMemory.Free(sample);
    }

    /// <summary>Copies Height rows of Stride bytes to dst.</summary>
    public static void CopyTo(ISampleBuffer* sample, IntPtr dst)
    {
        long size = (long)sample->Stride * sample->Height;
        Buffer.MemoryCopy(Pixels(sample), dst.ToPointer(), size, size);
    }

    /// <summary>Returns a new frame of the given size, sampled from the source by nearest pixel.</summary>
    public static ISampleBuffer* Scale(ISampleBuffer* source, int width, int height)
    {
        ISampleBuffer* target = Create(width, height, 0);
        Draw(target, source, 0, 0, width, height);
        return target;
    }

    /// <summary>
    /// Composes the layers in the order given onto an opaque black canvas. Each layer is placed at
    /// left/top and scaled to scaleW/scaleH, all as fractions of the canvas size.
    /// </summary>
    public static ISampleBuffer* Merge(int width, int height, ISampleBuffer*[] layers, double[] left, double[] top, double[] scaleW, double[] scaleH)
    {
        ISampleBuffer* canvas = Create(width, height, 0xFF000000);
        for (int i = 0; i < layers.Length; i++)
        {
            if (layers[i] != null)
                Draw(canvas, layers[i], (int)(left[i] * width), (int)(top[i] * height), (int)(scaleW[i] * width), (int)(scaleH[i] * height));
        }
        return canvas;
    }

    /// <summary>Draws source into the rectangle of target, blending by the source alpha.</summary>
    static void Draw(ISampleBuffer* target, ISampleBuffer* source, int x0, int y0, int w, int h)
    {
        uint* dst = (uint*)Pixels(target);
        uint* src = (uint*)Pixels(source);
        for (int y = Math.Max(0, y0); y < Math.Min(target->Height, y0 + h); y++)
        {
            uint* srcRow = src + (long)(y - y0) * source->Height / h * source->Width;
            for (int x = Math.Max(0, x0); x < Math.Min(target->Width, x0 + w); x++)
            {
                uint s = srcRow[(long)(x - x0) * source->Width / w];
                uint a = s >> 24;
                uint* d = dst + (long)y * target->Width + x;
                if (a == 255)
                    *d = s;
                else if (a != 0)
                    *d = Blend(s, *d, a);
            }
        }
    }

    static uint Blend(uint s, uint d, uint a)
    {
        uint result = 0xFF000000;
        for (int shift = 0; shift < 24; shift += 8)
        {
            uint c = (((s >> shift) & 0xFF) * a + ((d >> shift) & 0xFF) * (255 - a)) / 255;
            result |= c << shift;
        }
        return result;
    }
}
