/*
 * Plain data holders describe a capture session: screen or window rectangles, monitors, devices,
 * camera setup, media files, audio levels, OCR results and adjustable device properties.
 * CaptureRect, DeviceInfo and CameraSetupInfo each provide Reset, Copy and Equals methods that
 * work field by field. CameraSetupInfo copies into its nested CaptureRect and DeviceInfo instances
 * instead of swapping references, so objects handed out through its properties stay bound to their
 * owner. FrameData carries an unmanaged ISampleBuffer pointer whose ownership either moves out
 * through DetachBuffer or ends with Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Capture
{
    public class OcrInfo
    {
        /// <summary>
        /// A default-constructed result reports Canceled with zero times, while the timed
        /// constructor starts as Failed; the status changes only when eStatus is assigned.
        /// </summary>
        public OcrInfo()
        {
            this.OcrTime = 0.0;
            this.Latency = 0.0;
            this.eStatus = OCRStatus.Canceled;
        }

        public OcrInfo(double ocrTime, double latency)
        {
            this.OcrTime = ocrTime;
            this.Latency = latency;
            this.eStatus = OCRStatus.Failed;
        }

        public double OcrTime;

        public double Latency;

        public OCRStatus eStatus;
    }

    public class VSPInfo
    {
        /// <summary>
        /// Every field starts empty, zero or false, so a new instance names no file and carries no
        /// timing.
        /// </summary>
        public VSPInfo()
        {
            this.FilePath = "";
            this.BeginTime = 0;
            this.Duration = 0;
            this.OrigDuration = 0;
            this.AudioDisabled = false;
        }

        public string FilePath;

        public int BeginTime;

        public int Duration;

        public int OrigDuration;

        public bool AudioDisabled;
    }

    public class AppWndInfo
    {
        public AppWndInfo()
        {
            this.Title = "";
            this.hWindow = IntPtr.Zero;
        }

        public string Title;
        public IntPtr hWindow;
    }

    public class CaptureRect
    {
        /// <summary>
        /// Arguments are taken as top, bottom, left, right; passing them in left, top, right,
        /// bottom order builds a different rectangle without any error.
        /// </summary>
        public CaptureRect(int t, int b, int l, int r)
        {
            top = t;
            bottom = b;
            left = l;
            right = r;
        }

        public CaptureRect()
        {
            this.Reset();
        }

        // for reuse
        //
        public void Reset()
        {
            // Zeroing all four edges leaves Width and Height at 0, so IsValid becomes false.
            top = 0;
            bottom = 0;
            left = 0;
            right = 0;
        }


        /// <summary>
        /// Copies edge values rather than keeping the reference, so later changes to rect do not
        /// reach this instance; rect must not be null.
        /// </summary>
        public void Copy(CaptureRect rect)
        {
            top = rect.top;
            bottom = rect.bottom;
            left = rect.left;
            right = rect.right;
        }

        /// <summary>
        /// Compares all four edges by value; this is an overload, not an override of object.Equals,
        /// so == and hashed collections still use reference equality.
        /// </summary>
        public bool Equals(CaptureRect rect)
        {
            return (top == rect.top
               && bottom == rect.bottom
               && left == rect.left
               && right == rect.right);
        }

        public int Width
        {
            get
            {
                // Example: left 10 and right 110 give a width of 100; a rect whose right edge is
                // left of its left edge gives a negative width.
                return right - left;
            }
        }

        public int Height
        {
            get
            {
                return bottom - top;
            }
        }

        public bool IsValid
        {
            get
            {
                // Both dimensions must be positive, so a zeroed rect and a rect whose bottom is
                // above its top are both invalid.
                return (this.Width > 0 && this.Height > 0);
            }
        }

        // Top of the CaptureRect
        public int top;

        // Bottom of the CaptureRect
        public int bottom;

        // Left of the CaptureRect
        public int left;

        // Right of the CaptureRect
        public int right;
    }

    // Hold monitor info
    //
    public class MonitorInfo
    {
        /// <summary>
        /// No constructor sets this, so it stays null until assigned.
        /// </summary>
        public CaptureRect mRect;

        // // < The name of the monitor
        public string mMonitorName;

        // // < The identifer of the monitor
        public string mIdentifer;
    }

    public class DiskSpace
    {
        public uint freeSpaceInMB;
        public uint totalSpaceInMB;

        public DiskSpace()
        {
            freeSpaceInMB = 0;
            totalSpaceInMB = 0;
        }
    }

    public partial class FrameData : IDisposable
    {
        /// <summary>
        /// Unmanaged sample buffer held by this frame until DetachBuffer hands it to a caller; it
        /// is null for an empty frame.
        /// </summary>
        public unsafe ISampleBuffer* buffer;
        public int width;
        public int height;
        public ulong timestamp;

        public unsafe FrameData()
        {
            this.buffer = null;
            this.width = 0;
            this.height = 0;
            this.timestamp = 0L;
        }

        /// <summary>
        /// Ownership moves to the caller: the pointer is returned and the field is cleared, so this
        /// object no longer refers to the buffer.
        /// </summary>
        public unsafe ISampleBuffer* DetachBuffer()
        {
            ISampleBuffer* result = this.buffer;
            this.buffer = null;
            return result;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Release runs only on explicit disposal; a call with disposing false does nothing
            // here.
            if (disposing)
            {
                this.Release();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class MediaFileInfo
    {
        /// <summary>
        /// Starts with zero sizes, rates and aspect values and no thumbnail; a thumbnail, once set,
        /// is a disposable FrameData.
        /// </summary>
        public MediaFileInfo()
        {
            this.framerate = 0;
            this.width = 0;
            this.height = 0;
            this.rotate = 0;
            this.duration = 0;
            this.pixelAspectW = 0;
            this.pixelAspectH = 0;
            this.thumbnail = null;
        }

        public uint width;
        public uint height;
        public uint rotate;
        public double framerate;
        public double duration;
        public uint pixelAspectW;
        public uint pixelAspectH;
        public FrameData thumbnail;
    }

    public class AudioLevel
    {
        public AudioLevel()
        {
            // Both channels start at -96 rather than 0, and time starts at 0.
            this.left = -96;
            this.right = -96;
            this.time = 0;
        }

        public int left;
        public int right;
        public uint time;
    }

    public class ControlInfo
    {
        public int MinVal;
        public int MaxVal;
        public int CurVal;
        public int DefaultVal;
        public bool Valid;
        public bool AutoEnabled;
        public bool ManualEnabled;
        public bool CurIsAutoState;

        public ControlInfo()
        {
            // Defaults give a range of 0 to 100, current and default values of 0, and every flag
            // false, including Valid.
            this.MinVal = 0;
            this.MaxVal = 100;
            this.CurVal = 0;
            this.DefaultVal = 0;
            this.Valid = false;
            this.AutoEnabled = false;
            this.ManualEnabled = false;
            this.CurIsAutoState = false;
        }

        public void Copy(ControlInfo info)
        {
            // A null source is ignored and the current values stay in place.
            if (info != null)
            {
                this.MinVal = info.MinVal;
                this.MaxVal = info.MaxVal;
                this.CurVal = info.CurVal;
                this.DefaultVal = info.DefaultVal;
                this.Valid = info.Valid;
                this.CurIsAutoState = info.CurIsAutoState;
                this.AutoEnabled = info.AutoEnabled;
                this.ManualEnabled = info.ManualEnabled;
            }
        }
    }

    public class ControlItems
    {
        public Dictionary<PropertyID, ControlInfo> _ControlInfos;

        public ControlItems()
        {
            // One default ControlInfo is stored for each of the 21 listed properties, so indexing
            // with one of them does not throw KeyNotFoundException; any other PropertyID is absent
            // until added.
            this._ControlInfos = new Dictionary<PropertyID, ControlInfo>();

            this._ControlInfos[PropertyID.Brightness] = new ControlInfo();
            this._ControlInfos[PropertyID.Contrast] = new ControlInfo();
            this._ControlInfos[PropertyID.Hue] = new ControlInfo();
            this._ControlInfos[PropertyID.Saturation] = new ControlInfo();
            this._ControlInfos[PropertyID.Sharpness] = new ControlInfo();
            this._ControlInfos[PropertyID.Gamma] = new ControlInfo();
            this._ControlInfos[PropertyID.WhiteBalance] = new ControlInfo();
            this._ControlInfos[PropertyID.BacklightCompensation] = new ControlInfo();
            this._ControlInfos[PropertyID.Gain] = new ControlInfo();
            this._ControlInfos[PropertyID.Pan] = new ControlInfo();
            this._ControlInfos[PropertyID.Tilt] = new ControlInfo();
            this._ControlInfos[PropertyID.Roll] = new ControlInfo();
            this._ControlInfos[PropertyID.Zoom] = new ControlInfo();
            this._ControlInfos[PropertyID.Exposure] = new ControlInfo();
            this._ControlInfos[PropertyID.Iris] = new ControlInfo();
            this._ControlInfos[PropertyID.Focus] = new ControlInfo();
            this._ControlInfos[PropertyID.Volume] = new ControlInfo();
            this._ControlInfos[PropertyID.CaptureWindow] = new ControlInfo();
            this._ControlInfos[PropertyID.Resolution] = new ControlInfo();
            this._ControlInfos[PropertyID.FrameRate] = new ControlInfo();
            this._ControlInfos[PropertyID.Bitrate] = new ControlInfo();
        }
    }

    //
    // Device detail info
    //
    public class DeviceInfo
    {
        private string _serailString;

        // <  Device Name
        private string _deviceName;

        // <  Device display ID
        private string _displayName;

        // <  Device status
        private DeviceStatus _status;

        // < Device source type;
        private SourceType _sourceType;

        public DeviceInfo(string serail, string deviceName, string displayName, DeviceStatus status, SourceType sourceType)
        {
            _serailString = serail;
            _deviceName = deviceName;
            _displayName = displayName;
            _status = status;
            _sourceType = sourceType;
        }

        public string Name
        {
            get
            {
                return _deviceName;
            }
        }

        public string ID
        {
            get
            {
                // ID returns the display name, not the serial string.
                return _displayName;
            }
        }

        public DeviceStatus Status
        {
            get
            {
                return _status;
            }
        }

        public string SerailString
        {
            get
            {
                return _serailString;
            }
        }

        public SourceType Sourcetype
        {
            get
            {
                return _sourceType;
            }
        }

        public void Copy(DeviceInfo info)
        {
            // Copies serial, name, display name and status from a non-null source; the source type
            // keeps its current value.
            if (null != info)
            {
                this._serailString = info._serailString;
                this._deviceName = info._deviceName;
                this._displayName = info._displayName;
                this._status = info._status;
            }
        }

        public void Reset()
        {
            // Blanks the three strings and marks the device Removed; the source type is left
            // unchanged.
            this._serailString = "";
            this._deviceName = "";
            this._displayName = "";
            this._status = DeviceStatus.Removed;
        }

        public bool Equals(DeviceInfo info)
        {
            // Compares the three strings and status by value; source type takes no part, and info
            // and this instance's strings must be non-null.
            return (this._serailString.Equals(info._serailString)
               && this._deviceName.Equals(info._deviceName)
               && this._displayName.Equals(info._displayName)
               && this._status == info._status);
        }
    }

    public class CameraSetupInfo
    {
        private int nWidth;
        private int nHeight;
        private int nCodecType;
        private IntPtr hWnd;
        private IntPtr hMCCEHwnd;
        private string sTitle;
        private double dFrameRate;
        private DeviceInfo _AudioInfo;
        private CaptureRect _CapRect;
        private string _dispIdentifer;

        // Mouse click animation enabled
        private bool bEnableMouseClickAnimation;

        public CameraSetupInfo(string title, IntPtr ptr)
        {
            // Keeps the given title and handle; audio starts as a placeholder DeviceInfo whose
            // three strings are "Disabled", with status Removed and source type None.
            this.nWidth = 0;
            this.nHeight = 0;
            this.sTitle = title;
            this.hWnd = ptr;
            dFrameRate = 0;
            this.nCodecType = 0;
            this._dispIdentifer = null;
            _CapRect = new CaptureRect();
            this.bEnableMouseClickAnimation = false;
            string sNoSourceAudioCaptured = "Disabled";
            this._AudioInfo = new DeviceInfo(sNoSourceAudioCaptured, sNoSourceAudioCaptured, sNoSourceAudioCaptured, DeviceStatus.Removed, SourceType.None);
        }

        public CameraSetupInfo()
        {
            // Same defaults as the titled constructor, except the title is "Full Screen" and the
            // handle is zero.
            nWidth = 0;
            nHeight = 0;
            this.nCodecType = 0;
            dFrameRate = 0;
            this.sTitle = "Full Screen";
            this._dispIdentifer = null;
            _CapRect = new CaptureRect();
            this.bEnableMouseClickAnimation = false;
            string sNoSourceAudioCaptured = "Disabled";
            this._AudioInfo = new DeviceInfo(sNoSourceAudioCaptured, sNoSourceAudioCaptured, sNoSourceAudioCaptured, DeviceStatus.Removed, SourceType.None);
            this.hWnd = IntPtr.Zero;
        }

        public void Reset()
        {
            // Restores the defaults in place; nested objects are reset rather than replaced, so
            // the audio strings become empty instead of "Disabled", and MCCEHandle keeps its
            // value.
            nWidth = 0;
            nHeight = 0;
            dFrameRate = 0;
            this.nCodecType = 0;
            this._dispIdentifer = null;
            sTitle = "Full Screen";
            this._AudioInfo.Reset();
            this.hWnd = IntPtr.Zero;
            _CapRect.Reset();
            this.bEnableMouseClickAnimation = false;
        }

        public void Copy(CameraSetupInfo info)
        {
            // Resetting first means a null source leaves this object in its reset state rather
            // than keeping its old values.
            this.Reset();
            if (null != info)
            {
                nWidth = info.nWidth;
                nHeight = info.nHeight;
                this.sTitle = info.sTitle;
                dFrameRate = info.dFrameRate;
                this._dispIdentifer = info._dispIdentifer;
                this.nCodecType = info.nCodecType;

                // Audio and rect values are copied into this object's own instances, so later
                // changes to the source do not carry over.
                this._AudioInfo.Copy(info._AudioInfo);
                this.hWnd = info.hWnd;
                _CapRect.Copy(info._CapRect);
                this.bEnableMouseClickAnimation = info.bEnableMouseClickAnimation;
            }
        }

        public bool Equals(CameraSetupInfo info)
        {
            // Audio info and MCCEHandle take no part in the comparison; the monitor identifier is
            // compared by string value through ==, and info and sTitle must not be null.
            return (nWidth == info.nWidth
               && nHeight == info.nHeight
               && this.sTitle.Equals(info.sTitle)
               && this.hWnd == info.hWnd
               && _dispIdentifer == info._dispIdentifer
               && this.nCodecType == info.nCodecType
               && dFrameRate == info.dFrameRate
               && this._CapRect.Equals(info._CapRect)
               && (this.bEnableMouseClickAnimation == info.bEnableMouseClickAnimation));
        }

        public DeviceInfo AudioInfo
        {
            get
            {
                return this._AudioInfo;
            }
            set
            {
                // Copies into the existing DeviceInfo instead of storing value, so a reference
                // taken from the getter stays current; a null value is ignored by DeviceInfo.Copy.
                this._AudioInfo.Copy(value);
            }
        }

        public string MonitorIdentifer
        {
            get
            {
                return this._dispIdentifer;
            }
            set
            {
                this._dispIdentifer = value;
            }
        }
        // int
        public int CodecType
        {
            get
            {
                return nCodecType;
            }
            set
            {
                this.nCodecType = value;
            }
        }

        // int
        public int Width
        {
            get
            {
                return nWidth;
            }
            set
            {
                this.nWidth = value;
            }
        }

        // string
        public string Title
        {
            get
            {
                return this.sTitle;
            }
            set
            {
                this.sTitle = value;
            }
        }

        // int
        public int Height
        {
            get
            {
                return nHeight;
            }
            set
            {
                this.nHeight = value;
            }
        }

        // double
        public double FrameRate
        {
            get
            {
                return dFrameRate;
            }
            set
            {
                dFrameRate = value;
            }
        }

        // IntPtr
        public IntPtr Handle
        {
            get
            {
                return this.hWnd;
            }
            set
            {
                this.hWnd = value;
            }
        }

        public IntPtr MCCEHandle
        {
            get
            {
                return this.hMCCEHwnd;
            }
            set
            {
                this.hMCCEHwnd = value;
            }
        }

        // bool
        public bool EnableMouseClickAnimation
        {
            get
            {
                return this.bEnableMouseClickAnimation;
            }
            set
            {
                this.bEnableMouseClickAnimation = value;
            }
        }

        // CaptureRect
        public CaptureRect CapRect
        {
            get
            {
                return this._CapRect;
            }
            set
            {
                // Copies the edges into the existing rect, so the caller's object stays separate;
                // a null value throws inside CaptureRect.Copy.
                this._CapRect.Copy(value);
            }
        }
    }
}
