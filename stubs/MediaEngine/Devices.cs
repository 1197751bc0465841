// Stand-in for the capture devices and OS services behind the native engine: the program's own
// virtual screen-capture device, one camera, one microphone and one 1920x1080 monitor. The camera
// gives solid-colour frames at its set size; its property values live in the Camera struct, one
// slot per native property id.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

public class MCEDeviceEntry
{
    public string Id;
    public string Name;
    public string Serial;
    /// <summary>The program's own virtual screen-capture device.</summary>
    public bool Screen;
}

public class MCEFormat
{
    public string Codec;
    public int Width;
    public int Height;
    public int FrameRate;
}

public static unsafe class MCEDevice
{
    // Native property ids that the engine treats specially; the rest are plain device controls.
    public const int PropAntiFlicker = 9, PropVolume = 20, PropFrameRate = 24, PropLatency = 28, PropCodec = 29;
    public const int CodecAVC = 1, CodecMJPEG = 2;

    static readonly MCEDeviceEntry s_screen = new MCEDeviceEntry { Id = "standin-screen-0", Name = "Stand-in Screen Capture", Serial = "standin-virtual", Screen = true };
    static readonly MCEDeviceEntry s_camera = new MCEDeviceEntry { Id = "standin-camera-0", Name = "Stand-in Camera", Serial = "standin-0" };
    static readonly MCEDeviceEntry s_microphone = new MCEDeviceEntry { Id = "standin-microphone-0", Name = "Stand-in Microphone", Serial = "standin-0" };

    static CancellationTokenSource s_detection = new CancellationTokenSource();

    /// <summary>The virtual screen-capture device comes first, as where the program is installed.</summary>
    public static MCEDeviceEntry[] EnumerateCameras()
    {
        return new MCEDeviceEntry[] { s_screen, s_camera };
    }

    public static MCEDeviceEntry[] EnumerateMicrophones()
    {
        return new MCEDeviceEntry[] { s_microphone };
    }

    /// <summary>Every codec offers the same sizes and rates; an unknown device offers none.</summary>
    public static MCEFormat[] EnumerateFormats(string deviceId)
    {
        List<MCEFormat> formats = new List<MCEFormat>();
        if (deviceId != s_camera.Id)
            return formats.ToArray();
        foreach (string codec in new string[] { "AVC", "MJPEG" })
            foreach (int[] size in new int[][] { new int[] { 1920, 1080 }, new int[] { 1280, 720 }, new int[] { 640, 480 } })
                foreach (int fps in new int[] { 30, 25, 15 })
                    formats.Add(new MCEFormat { Codec = codec, Width = size[0], Height = size[1], FrameRate = fps });
        return formats.ToArray();
    }

    /// <summary>
    /// Opens the camera, or a screen capture when a capture area is given (its size is the
    /// area's). Returns null for a device that does not exist.
    /// </summary>
    public static Camera* CreateCamera(string deviceId, int width, int height, double frameRate, int codec, int areaWidth, int areaHeight)
    {
        bool screen = areaWidth > 0 && areaHeight > 0;
        if (!screen && deviceId != s_camera.Id)
            return null;
        Camera* camera = Native.New<Camera>();
        camera->Width = screen ? areaWidth : (width > 0 ? width : 1920);
        camera->Height = screen ? areaHeight : (height > 0 ? height : 1080);
        camera->Color = 0xFF000000 | ((uint)deviceId.GetHashCode() & 0x00FFFFFF);
        for (int id = 0; id < 20; id++)
        {
            int min, max;
            GetRange(id, out min, out max, out int def);
            camera->Value[id] = def;
        }
        camera->Value[PropFrameRate] = frameRate > 0 ? frameRate : 30;
        camera->Value[PropCodec] = codec > 0 ? codec : CodecAVC;
        return camera;
    }

    public static void ReleaseCamera(Camera* camera)
    {
        MCESample.Release(camera->Background);
        NativeMemory.Free(camera);
    }

    public static Microphone* CreateMicrophone(string deviceId)
    {
        if (deviceId != s_microphone.Id)
            return null;
        Microphone* microphone = Native.New<Microphone>();
        microphone->Volume = 100;
        return microphone;
    }

    public static void ReleaseMicrophone(Microphone* microphone)
    {
        NativeMemory.Free(microphone);
    }

    /// <summary>The moniker of an enumerated device; the stand-in devices are no DV camcorders.</summary>
    public static IMoniker* GetMoniker(string deviceId)
    {
        if (deviceId != s_screen.Id && deviceId != s_camera.Id && deviceId != s_microphone.Id)
            return null;
        return Native.New<IMoniker>();
    }

    public static void SetProperty(Camera* camera, int id, double value, bool auto)
    {
        camera->Value[id] = value;
        camera->Auto[id] = (byte)(auto ? 1 : 0);
    }

    public static double GetProperty(Camera* camera, int id, out bool auto)
    {
        auto = camera->Auto[id] != 0;
        return camera->Value[id];
    }

    /// <summary>Controls run 0..255 from 128; anti-flicker is off, 50 Hz or 60 Hz (0..2) from 50 Hz.</summary>
    public static void GetRange(int id, out int min, out int max, out int def)
    {
        min = 0;
        max = id == PropAntiFlicker ? 2 : 255;
        def = id == PropAntiFlicker ? 1 : 128;
    }

    public static void SetChromaKey(Camera* camera, bool apply, uint keyBgr, double tolerance, bool invert, ISampleBuffer* background)
    {
        camera->KeyApply = apply ? 1 : 0;
        camera->KeyColor = keyBgr;
        camera->KeyTolerance = tolerance;
        camera->KeyInvert = invert ? 1 : 0;
        MCESample.Release(camera->Background);
        camera->Background = background;
    }

    /// <summary>
    /// The current frame of a running, unpaused camera, with one reference for the caller, or null. With a
    /// chroma key, a colour within the tolerance (percent of full scale) is keyed out, showing the
    /// background image or leaving the frame transparent.
    /// </summary>
    public static ISampleBuffer* GetFrame(Camera* camera)
    {
        if (camera->Running == 0 || camera->Paused != 0)
            return null;
        uint color = camera->Color;
        if (camera->KeyApply != 0 && (ColorDistance(color, camera->KeyColor) * 100 <= camera->KeyTolerance * 255) != (camera->KeyInvert != 0))
        {
            if (camera->Background != null)
                return MCESample.Scale(camera->Background, camera->Width, camera->Height);
            color &= 0x00FFFFFF;
        }
        return MCESample.Create(camera->Width, camera->Height, color);
    }

    /// <summary>
    /// The OCR latency check. The engine reads a clock that the camera films; the stand-in camera
    /// films none, so a second later it reports the latency the camera is set to (-1: no camera,
    /// or cancelled).
    /// </summary>
    public static void DetectLatency(Camera* camera, Action<long, int> done)
    {
        int latency = camera == null ? -1 : (int)camera->Value[PropLatency];
        s_detection = new CancellationTokenSource();
        Task.Delay(1000, s_detection.Token).ContinueWith(task => done(Environment.TickCount64, task.IsCanceled ? -1 : latency));
    }

    /// <summary>Ends the running latency check at once.</summary>
    public static void CancelLatencyDetection()
    {
        s_detection.Cancel();
    }

    static int ColorDistance(uint a, uint b)
    {
        int distance = 0;
        for (int shift = 0; shift < 24; shift += 8)
            distance = Math.Max(distance, Math.Abs((int)((a >> shift) & 0xFF) - (int)((b >> shift) & 0xFF)));
        return distance;
    }
}

/// <summary>Stand-in for the monitor and window services of the engine's UI layer.</summary>
public static unsafe class MoniterUtil
{
    public static std.MonitorInfoBlock* _EnumerateMonitors(out int count)
    {
        count = 1;
        std.MonitorInfoBlock* block = Native.New<std.MonitorInfoBlock>();
        block->Right = 1920;
        block->Bottom = 1080;
        return block;
    }

    public static string _GetMonitorName(int index)
    {
        return "Stand-in Monitor " + (index + 1);
    }

    public static string _GetMonitorIdentifer(int index)
    {
        return "\\\\.\\DISPLAY" + (index + 1);
    }

    /// <summary>The overlay and launcher services are not present, so they refuse.</summary>
    public static bool _ConnectService()
    {
        return false;
    }

    public static bool _SendWindowToUiOverlay(HWND__* hwnd)
    {
        return false;
    }

    public static bool _PinAPPToLauncher(HWND__* hwnd)
    {
        return false;
    }
}
