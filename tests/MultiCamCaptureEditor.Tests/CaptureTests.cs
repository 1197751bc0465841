using System.Runtime.InteropServices;
using Capture;

namespace MultiCamCaptureEditor.Tests;

// CaptureManager is one shared instance, so its jobs run one after another in this class.
public class CaptureTests
{
    /// <summary>
    /// Used as the track handle for Connect, GetFrameData and Delete, and as the UID in BlackTrack;
    /// a frame is fetched with the handle its camera was connected with.
    /// </summary>
    const ulong TrackId = 7;

    static CaptureTests()
    {
        // Reading Instance creates the shared manager before any test runs.
        CaptureManager manager = CaptureManager.Instance;
    }

    static string NewFolder()
    {
        // A fresh folder per call. The trailing separator lets callers append file names directly,
        // as in folder + "Cam.mp4".
        string folder = Path.Combine(Path.GetTempPath(), "capture-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        return folder;
    }

    static string CameraId()
    {
        // Single throws unless exactly one camera is listed besides the screen source.
        return CaptureManager.EnumerateDeviced(DeviceType.VideoCapture).Single(device => device.Sourcetype == SourceType.Camera).ID;
    }

    static string AddCamera(string id, CameraSetupInfo setup)
    {
        Assert.True(CaptureManager.CreateCamera(id, setup));
        Assert.Equal(0, CaptureManager.Connect(id, IntPtr.Zero, new IntPtr((long)TrackId)));
        Assert.True(CaptureManager.Preview(id));
        return id;
    }

    static string AddCamera(int width, int height)
    {
        CameraSetupInfo setup = new CameraSetupInfo();
        setup.Width = width;
        setup.Height = height;
        return AddCamera(CameraId(), setup);
    }

    static List<MccTrack> BlackTrack(double duration)
    {
        MccClip clip = new MccClip { Type = MCCClipType.Black, UDuration = duration };
        return new List<MccTrack> { new MccTrack { UID = TrackId, Width = 1, Height = 1, Clips = new List<MccClip> { clip } } };
    }

    [Fact]
    public void CameraPreviewGivesFramesOfTheSetSize()
    {
        string id = AddCamera(640, 480);

        FrameData frame = CaptureManager.GetFrameData(id, new IntPtr((long)TrackId));
        Assert.Equal((640, 480), (frame.width, frame.height));
        // Four bytes per pixel: 640 × 480 × 4 = 1,228,800 bytes. The array stays pinned while
        // ReadBuffer writes into it.
        byte[] pixels = new byte[640 * 480 * 4];
        GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        frame.ReadBuffer(pin.AddrOfPinnedObject());
        pin.Free();
        frame.Release();
        Assert.Equal(255, pixels[3]);
        // The first pixel must equal the last one.
        Assert.Equal(pixels.AsSpan(0, 4).ToArray(), pixels.AsSpan(pixels.Length - 4).ToArray());
        CaptureManager.Delete(id, 0, new IntPtr((long)TrackId));
    }

    [Fact]
    public void PropertiesAndResolutionAreKeptUnderEveryName()
    {
        string id = AddCamera(0, 0);

        CaptureManager.SetProperty(id, PropertyID.Brightness, 200, false);
        object control = new ControlInfo();
        // The seed's type is the type the value is read back as: ControlInfo here, an int for
        // latency, a double for frame rate and a CodecType for codec. Assert.Equal compares boxed
        // values, so the types must match.
        CaptureManager.GetProperty(id, PropertyID.Brightness, ref control);
        Assert.Equal(200, ((ControlInfo)control).CurVal);

        CaptureManager.SetProperty(id, PropertyID.RenderEngine_Latency, 60);
        object latency = 0;
        // Set under one alias and read under another; both names are 28.
        CaptureManager.GetProperty(id, PropertyID.FRAME_DELAY, ref latency);
        Assert.Equal(60, latency);

        CaptureManager.SetProperty(id, PropertyID.SourceAttributes_CommonFrameRate, 25.0, true);
        object frameRate = 0.0;
        CaptureManager.GetProperty(id, PropertyID.Framerate, ref frameRate);
        Assert.Equal(25.0, frameRate);

        CaptureManager.SetProperty(id, PropertyID.CaptureEngine_PSNoCache, CodecType.MPEGSS, true);
        object codec = CodecType.AVC;
        // MPEGSS is set and MJPEG is expected back, since both are 2.
        CaptureManager.GetProperty(id, PropertyID.VIDEOPROCAMP_LIGHTINGCONDITIONS, ref codec);
        Assert.Equal(CodecType.MJPEG, codec);
        Assert.Equal("avi", CaptureManager.GetFileExtentsion(id));

        CaptureManager.SetResolution(id, 1280, 720);
        int width = 0, height = 0;
        CaptureManager.GetResolution(id, ref width, ref height);
        Assert.Equal((1280, 720), (width, height));
        // Resolutions are keyed by codec name, then by "WxH".
        Assert.Contains("1280x720", CaptureManager.EnumerateResolution(id)["MJPEG"].Keys);
        CaptureManager.Delete(id, 0, new IntPtr((long)TrackId));
    }

    [Fact]
    public void VideoDevicesListTheScreenCaptureFirstThenTheCameras()
    {
        IList<DeviceInfo> devices = CaptureManager.EnumerateDeviced(DeviceType.VideoCapture);

        Assert.Equal(SourceType.Screen, devices[0].Sourcetype);
        Assert.Equal(new[] { CameraId() }, devices.Skip(1).Select(device => device.ID));
        MonitorInfo monitor = CaptureManager.EnumerateMoniter().First();
        CameraSetupInfo setup = new CameraSetupInfo();
        setup.MonitorIdentifer = monitor.mIdentifer;
        string screen = AddCamera(devices[0].ID, setup);
        FrameData frame = CaptureManager.GetFrameData(screen, new IntPtr((long)TrackId));
        Assert.Equal((monitor.mRect.Width, monitor.mRect.Height), (frame.width, frame.height));
        frame.Release();
        CaptureManager.Delete(screen, 0, new IntPtr((long)TrackId));
    }

    [Fact]
    public void SettingsMadeBeforeTheCameraIsCreatedAreTheOnesItGets()
    {
        string id = CameraId();
        CaptureManager.SetResolution(id, 640, 480);
        CaptureManager.SetProperty(id, PropertyID.SourceAttributes_CommonFrameRate, 15.0, true);
        CaptureManager.SetProperty(id, PropertyID.CaptureEngine_PSNoCache, CodecType.MPEGSS, true);

        // The resolution, frame rate and codec set before CreateCamera must survive creation.
        AddCamera(id, new CameraSetupInfo());

        int width = 0, height = 0;
        CaptureManager.GetResolution(id, ref width, ref height);
        Assert.Equal((640, 480), (width, height));
        object frameRate = 0.0;
        CaptureManager.GetProperty(id, PropertyID.FrameRate, ref frameRate);
        Assert.Equal(15.0, frameRate);
        Assert.Equal("avi", CaptureManager.GetFileExtentsion(id));
        CaptureManager.Delete(id, 0, new IntPtr((long)TrackId));
    }

    [Fact]
    public void ACancelledLatencyDetectionReportsCanceledAndNoResult()
    {
        string id = AddCamera(0, 0);
        CaptureManager.SetProperty(id, PropertyID.Latency, 60);
        List<OCRStatus> reports = new List<OCRStatus>();
        // The list is locked because the report may arrive on another thread.
        CaptureManager.OcrFinishedEvent = info => { lock (reports) reports.Add(info.eStatus); };

        CaptureManager.DoOcrDetect(id, true);
        CaptureManager.DoOcrDetect(id, false);

        // The wait gives a late report time to arrive. The handler is cleared so later tests add
        // nothing, and exactly one Canceled is expected.
        Thread.Sleep(1500);
        CaptureManager.OcrFinishedEvent = null;
        lock (reports)
            Assert.Equal(new[] { OCRStatus.Canceled }, reports);
        CaptureManager.Delete(id, 0, new IntPtr((long)TrackId));
    }

    [Fact]
    public void RecordingWritesFilesThatReadBack()
    {
        string folder = NewFolder();
        CaptureManager.SetVideoStoreFolder(folder);
        CaptureManager.SetAudioStoreFolder(folder);
        string camera = AddCamera(1280, 720);
        string microphone = CaptureManager.EnumerateDeviced(DeviceType.AudioCapture).Single().ID;
        Assert.Equal(0, CaptureManager.Connect(microphone));

        // Times are in milliseconds: stopping at 3500 after a start at 1000 gives 2.5 s.
        CaptureManager.StartRecord(camera, microphone, 1000, "Cam", 1);
        CaptureManager.StartRecord(null, microphone, 1000, "Mic", 0);
        List<string> files = CaptureManager.StopAllRecord(3500).ToList();

        // Sorted, since StopAllRecord gives no fixed order.
        Assert.Equal(new[] { folder + "Cam.mp4", folder + "Mic.wav" }, files.OrderBy(f => f));
        MediaFileInfo video = CaptureManager.GetMediaFileInfo(CaptureManager.GetFilePath(camera), MediaInfoFlag.Thumbnail);
        Assert.Equal((1280u, 720u, 2.5), (video.width, video.height, video.duration));
        Assert.Equal(160, video.thumbnail.width);
        Assert.NotNull(CaptureManager.GetMediaFileInfo(folder + "Cam.mp4", MediaInfoFlag.FileContainsAudio));
        Assert.Equal(2.5, CaptureManager.GetMediaFileInfo(folder + "Mic.wav", MediaInfoFlag.Duration).duration, 3);
        CaptureManager.Delete(camera, 0, new IntPtr((long)TrackId));
        CaptureManager.Delete(microphone, 0, IntPtr.Zero);
    }

    [Fact]
    public void PlayDeliversFramesThenEndOfStream()
    {
        List<int> widths = new List<int>();
        ManualResetEventSlim ended = new ManualResetEventSlim();
        CaptureManager.GetDocumentEvent = (preview, pos) => BlackTrack(10);
        CaptureManager.DeliverEvent = (bitmaps, endOfStream, preview, seek) =>
        {
            foreach (FrameData bitmap in bitmaps.Values)
            {
                widths.Add(bitmap.width);
                bitmap.Release();
            }
            if (endOfStream)
                ended.Set();
            return true;
        };

        CaptureManager.StartPlay(null, null, 0, 0.2, false);

        Assert.True(ended.Wait(5000));
        Assert.Equal(Enumerable.Repeat(1920, 6), widths);
        CaptureManager.StopPlay(false);
    }

    [Fact]
    public void ExportReportsProgressAndWritesTheFileAndCancelFails()
    {
        string output = NewFolder() + "out.mp4";
        List<double> progress = new List<double>();
        TaskCompletionSource<int> finished = new TaskCompletionSource<int>();
        ExportInfo info = new ExportInfo { filePath = output, width = 64, height = 36, frameRate = 30 };
        info.exportProgressCallback = value => progress.Add(value);
        // SetResult throws if called twice, so a second finish report fails the test.
        info.exportFinishCallback = result => finished.SetResult(result);

        CaptureManager.StartExport(BlackTrack(1), new List<MccTrack>(), info);

        Assert.True(finished.Task.Wait(5000));
        Assert.Equal(0, finished.Task.Result);
        // One report per frame: 1 s at 30 fps gives 30 reports, and the last one is 1.0.
        Assert.Equal(30, progress.Count);
        Assert.Equal(1.0, progress.Last());
        Assert.Equal(1.0, CaptureManager.GetMediaFileInfo(output, MediaInfoFlag.Duration).duration);

        TaskCompletionSource<int> cancelled = new TaskCompletionSource<int>();
        info.filePath = output + ".cancelled.mp4";
        info.exportFinishCallback = result => cancelled.SetResult(result);
        // An hour-long export is still running when CancelExport is called; a nonzero result and
        // no file are expected.
        CaptureManager.StartExport(BlackTrack(3600), new List<MccTrack>(), info);
        CaptureManager.CancelExport();

        Assert.True(cancelled.Task.Wait(5000));
        Assert.NotEqual(0, cancelled.Task.Result);
        Assert.False(File.Exists(info.filePath));
    }

    [Fact]
    public void UnknownDevicesNullAudioAndMissingOrUnsupportedFilesAreRefused()
    {
        Assert.False(CaptureManager.CreateCamera("no such camera", new CameraSetupInfo()));
        Assert.Equal(-1, CaptureManager.Connect("no such camera", IntPtr.Zero, new IntPtr((long)TrackId)));
        Assert.Equal(-1, CaptureManager.Connect("no such microphone"));
        Assert.False(CaptureManager.Preview("no such camera"));
        Assert.Null(CaptureManager.GetFrameData("no such camera", new IntPtr((long)TrackId)));

        // With neither a camera nor a microphone, nothing is recorded.
        CaptureManager.StartRecord(null, null, 0, "nothing", 0);
        Assert.Empty(CaptureManager.StopAllRecord(1000));

        string folder = NewFolder();
        Assert.Null(CaptureManager.GetMediaFileInfo(folder + "missing.mp4", MediaInfoFlag.Thumbnail));
        // A text file with an .mp4 name is refused like a missing one.
        File.WriteAllText(folder + "notes.mp4", "not a media file");
        Assert.Null(CaptureManager.GetMediaFileInfo(folder + "notes.mp4", MediaInfoFlag.Thumbnail));
    }
}
