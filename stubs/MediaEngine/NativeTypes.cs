// Stand-in for the native media engine's object types that Capture holds as pointers (sample
// buffers, documents, exporters, devices, recorders, COM monikers, window handles). Each is an
// unmanaged struct; the engine objects that carry managed state keep it behind a GCHandle.
using System;
using System.Runtime.InteropServices;

/// <summary>A reference-counted BGRA frame; its pixels follow the header in the same block.</summary>
public struct ISampleBuffer
{
    public int RefCount;
    public int Width;
    public int Height;
    public int Stride;
}

public struct IMCEDocument { public IntPtr State; }
public struct CMCEExporter { public IntPtr State; }
public struct RecordManager { public IntPtr State; }
public struct IMCECleaner { public int Unused; }
public struct IDeviceCheck { public int Unused; }
public struct HWND__ { public int Unused; }

/// <summary>The device's moniker; the engine reads the external (DV) device id from it.</summary>
public struct IMoniker { public ulong ExtDeviceId; }

/// <summary>A capture device: its size, state, chroma key and property values, one slot per property id.</summary>
public unsafe struct Camera
{
    public int Width;
    public int Height;
    public uint Color;
    public int Connected;
    public int Running;
    public int Paused;
    public long Track;
    public int KeyApply;
    public uint KeyColor;
    public double KeyTolerance;
    public int KeyInvert;
    public ISampleBuffer* Background;
    public fixed double Value[32];
    public fixed byte Auto[32];
}

public struct Microphone
{
    public int Volume;
    public int Connected;
    public int Running;
}

namespace std
{
    public struct MonitorInfoBlock
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}

internal static unsafe class Native
{
    public static T* New<T>() where T : unmanaged
    {
        return (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));
    }

    public static IntPtr Keep(object state)
    {
        return GCHandle.ToIntPtr(GCHandle.Alloc(state));
    }

    public static T Get<T>(IntPtr handle) where T : class
    {
        return handle == IntPtr.Zero ? null : (T)GCHandle.FromIntPtr(handle).Target;
    }

    public static void Free(IntPtr handle)
    {
        if (handle != IntPtr.Zero)
            GCHandle.FromIntPtr(handle).Free();
    }
}
