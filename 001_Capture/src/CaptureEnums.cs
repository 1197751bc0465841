/*
 * Holds the shared vocabulary of the capture layer: device, source, property, clip, track, codec
 * and export-setting enums, plus the callback signatures the engine half of CaptureManager
 * invokes. The numeric values matter more than the names. They are cast straight to engine kinds,
 * used as property-map keys, ORed into bit sets, or compared against flags.
 */
using System;
using System.Collections.Generic;

namespace Capture
{
    // Several names stand for one value: the program spells some members differently from this
    // library, and each spelling is an alias of the same value.

    public enum DeviceType
    {
        VIDEO = 0,
        Video = VIDEO,
        VideoCapture = VIDEO,
        VideoInput = VIDEO,
        Audio = 1,
        AudioCapture = Audio,
        AudioDevice = Audio,
        AudioInput = Audio
    }

    /// <summary>
    /// Device enumeration assigns only WaitForConnect or Removed (Removed when the id is in the
    /// removed list). CLOSED shares the value of Device_DISCONNECT.
    /// </summary>
    public enum DeviceStatus
    {
        WaitForConnect = 0,
        Device_DISCONNECT = 1,
        CLOSED = Device_DISCONNECT,
        Removed = 2
    }

    /// <summary>
    /// Enumeration gives microphones Audio, screen entries Screen and every other camera
    /// VideoCapture. Because VIRTUAL_CAMREA has Screen's value, code cannot tell it apart from
    /// Screen.
    /// </summary>
    public enum SourceType
    {
        None = 0,
        Video = 1,
        VideoCapture = Video,
        Camera = Video,
        Audio = 2,
        Screen = 3,
        ScreenCapture = Screen,
        VIRTUAL_CAMREA = Screen
    }

    public enum StartType
    {
        CLICK = 0,
        DismissAll = 1,
        API = 2,
        Manual = 3
    }

    public enum OCRStatus
    {
        OCR_STATUS_NEW_DATA = 0,
        Failed = 1,
        Canceled = 2
    }

    /// <summary>
    /// The values are the engine's property ids (see CaptureManager._InitPropertyMap); BufferCount
    /// has none.
    /// </summary>
    public enum PropertyID
    {
        Brightness = 0,
        Contrast = 1,
        Hue = 2,
        Saturation = 3,
        Saturatiown = Saturation,
        Sharpness = 4,
        Gamma = 5,
        WhiteBalance = 6,
        BacklightCompensation = 7,
        Gain = 8,
        AntiFlicker = 9,
        /// <summary>
        /// These aliases share AntiFlicker's value, so any _PropertyMap lookup by them hits the
        /// same entry.
        /// </summary>
        CaptureEngine_KeyIdentifyLevel = AntiFlicker,
        DEVPROP_PDO_NAME = AntiFlicker,
        Useless_VideoProcAmp = 10,
        Pan = 11,
        Tilt = 12,
        Roll = 13,
        Zoom = 14,
        Exposure = 15,
        Iris = 16,
        Aperture_Iris = Iris,
        Focus = 17,
        Useless_CameraControl = 19,
        /// <summary>
        /// _GetProperty returns a plain int for a property whose mapped id is at or above Volume's,
        /// and a ControlInfo with range and auto state for lower ids.
        /// </summary>
        Volume = 20,
        CaptureWindow = 21,
        Resolution = 23,
        FrameRate = 24,
        Framerate = FrameRate,
        SourceAttributes_CommonFrameRate = FrameRate,
        /// <summary>
        /// _GetProperty tests key == PropertyID.FrameRate, so this alias, having FrameRate's value,
        /// is boxed as a double frame rate.
        /// </summary>
        VIDEOPROCAMP_BACKLIGHTCOMPENSATION = FrameRate,
        Bitrate = 25,
        MouseClickEnable = 26,
        CaptureRect = 27,
        Latency = 28,
        Camera_Latency = Latency,
        FRAME_DELAY = Latency,
        RenderEngine_Latency = Latency,
        VIDEOPROCAMP_LOUDNESS = Latency,
        Codec = 29,
        CodecType = Codec,
        CaptureEngine_PSNoCache = Codec,
        VIDEOPROCAMP_LIGHTINGCONDITIONS = Codec,
        PixelFormat = 30,
        /// <summary>
        /// Equal to Zoom (14), so setting or reading ColorEnable goes to the zoom slot.
        /// </summary>
        ColorEnable = Zoom,
        /// <summary>
        /// With no _PropertyMap entry, _SetProperty ignores it and _GetProperty leaves the caller's
        /// value unchanged.
        /// </summary>
        BufferCount = 32
    }

    /// <summary>The values are the engine's clip kinds (MCEClipKind).</summary>
    public enum MCCClipType
    {
        /// <summary>
        /// _UpdateMCEDocument casts these through int to MCEClipKind, so each number must match the
        /// engine's kind.
        /// </summary>
        MCC_CLIP_UNKOWN = 0,
        Video = 1,
        MCC_CLIP_VIDEO = Video,
        Audio = 2,
        MCC_CLIP_AUDIO = Audio,
        Picture = 3,
        MCC_CLIP_PICTURE = Picture,
        Title = 4,
        MCC_CLIP_TITLE = Title,
        Tx = 5,
        MCC_CLIP_TX = Tx,
        Black = 6,
        Blank = 7,
        Keystroke = 8,
        CameraPreview = 9
    }

    public enum MCCTrackType
    {
        MCC_TRACK_MULTICAM = 0,
        MCC_TRACK_TITILE = 1,
        MCC_TRACK_PIP = 2,
        MCC_TRACK_AUDIO = 3,
        MCC_TRACK_COUNT = 4,
        SingleClipVideo = 5,
        SingleClipTextAudio = 6
    }

    public enum SettingVideoCodec
    {
        AVC = 0,
        avc1 = AVC,
        mpg2 = 1,
        Nuv = 2
    }

    public enum SettingAudioCodec
    {
        AAC = 0,
        aac = AAC,
        mp2 = 1,
        lpcm = 2
    }

    public enum SettingContainerType
    {
        MP4 = 0,
        Mp4 = MP4,
        Mpeg2 = 1,
        Mts = 2,
        Mov = 3
    }

    public enum SettingInterlaceType
    {
        PROGRESSIVE = 0,
        Progressive = PROGRESSIVE,
        InterlaceFieldsBottomFirst = 1
    }

    public enum SettingAudioChannels
    {
        Stereo = 0
    }

    public enum SettingAudioFormat
    {
        PCM = 0,
        Pcm = PCM
    }

    /// <summary>MPEG4 (.h264) is AVC and MPEGSS is MJPEG, as the settings dialogs use them.</summary>
    public enum CodecType
    {
        /// <summary>
        /// AVC and MJPEG are distinct bits, so _GetNativeCodecs ORs them: a device offering both
        /// formats yields 3.
        /// </summary>
        AVC = 1,
        MPEG4 = AVC,
        MJPEG = 2,
        MPEGSS = MJPEG
    }

    public enum TITLE
    {
        FULLSCREEN = 0,
        CUSTOM = 1,
        WINDOW = 2
    }

    /// <summary>
    /// GetMediaFileInfo compares the flag with ==, so FileContainsAudio | Thumbnail (9) is not
    /// treated as FileContainsAudio. A file with no audio is then not refused, and a thumbnail is
    /// made.
    /// </summary>
    public enum MediaInfoFlag
    {
        Thumbnail = 1,
        Sample = 2,
        Duration = 4,
        FileContainsAudio = 8
    }

    public delegate void ErrorOccuredEventHandle(int A_0);
    public delegate void AudioEndPointChangeEventHandle(int A_0);
    public delegate void OcrFinishedEventHandle(OcrInfo info);
    /// <summary>
    /// Returning false makes _DeliverSamples release every frame in bitmaps; returning true leaves
    /// them to the handler.
    /// </summary>
    public delegate bool DeliverEventHandle(Dictionary<ulong, FrameData> bitmaps, bool bIsEndOfStream, bool bIsPreview, bool bIsSeek);
    public delegate void PreviewEventHandle(FrameData frame);
    public delegate List<MccTrack> GetDocumentEventHandle(bool bIsPreview, UInt64 nPos);
    public delegate List<MccTrack> GetAudioDocumentEventHandle(bool bIsExport);
    public delegate void ExportProgressCallback(double progress);
    public delegate void ExportFinishCallback(int result);
}
