/*
 * Shows one source in the library panel: a camera, a screen capture, a media track, or one of the
 * fixed black and blank items. For device tracks it links a timeline Track in the current Document
 * to a CaptureManager device. InitCamera creates, connects and previews the device and reads its
 * adjustable properties, and UpdateIopBitmap draws each incoming frame into a reusable IopBitmap
 * shown in Thumbnail. StartRecord writes a file record and opens recording clips on the source's
 * own track and on each main track switched to this source; StopRecord and StopCamera end the
 * blinking indicator and release the device. Clicking the thumbnail switches the selected main
 * track to this source, RemoveThis deletes the track and its clips with an undo entry, and state
 * is shared through static singletons such as MainWindow._mainWindow,
 * LibraryControl._libraryControl, TimelineControl._timeLineControl and
 * PreviewControl._previewControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Capture;
using static MultiCamCaptureEditor.Clip;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;
using System.IO;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Controls.Dialog;
using static MultiCamCaptureEditor.PreviewControl;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// SourceItem.xaml 的互動邏輯
    /// </summary>
    public sealed partial class SourceItem : UserControl, INotifyPropertyChanged
    {
        private string _displayName;
        private BitmapSource _imageSource;
        /// <summary>
        /// Last name accepted for the track; ItemName_LostFocus puts it back into the text box
        /// whenever an edit is rejected, and TextChanged falls back to it on null text.
        /// </summary>
        private string _lastDisplayName;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Frame buffer reused across UpdateIopBitmap calls; it is recreated when the frame size
        /// changes or Thumbnail shows another image, and RemoveThis disposes it.
        /// </summary>
        private IopBitmap mIopBitmap;
        /// <summary>
        /// Camera settings captured by StopCamera for camera tracks and consumed once by
        /// RestoreCamera, which reapplies them after the device is reopened and then clears this
        /// field.
        /// </summary>
        private CameraUndoRedoItem undoRedoItemForReuse;
        private int _docId;

        /// <summary>
        /// Raises PropertyChanged for XAML bindings; with no subscribers nothing happens.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public int DocId
        {
            get
            {
                return _docId;
            }

            set
            {
                _docId = value;
            }
        }

        /// <summary>
        /// Cleared by StopCamera unless it was called from the enable button, and set again by
        /// RestoreCamera; StartRecord refuses to start while it is false.
        /// </summary>
        public bool IsConnect
        {
            get
            {
                return _isConnect;
            }
            set
            {
                _isConnect = value;
                OnPropertyChanged("IsConnect");
            }
        }

        /// <summary>
        /// Setting false first runs OnCamCanNotUse, so every track that had switched to this source
        /// moves to the blank item before the flag changes. Each set, even with an unchanged value,
        /// asks the timeline to rebuild its source children.
        /// </summary>
        public bool IsCamForUse
        {
            get
            {
                return _isCamUse;
            }

            set
            {
                if (!value)
                {
                    OnCamCanNotUse();
                }

                _isCamUse = value;
                TimelineControl._timeLineControl.UpdateSourceChildren(false, true);
                OnPropertyChanged("IsCamForUse");
            }
        }

        /// <summary>
        /// Set by StartRecord and cleared by StopRecord; the IsRecording setter changes only the
        /// flag, without the clips, capture call or blinking indicator that those methods handle.
        /// </summary>
        private bool _isRecording = false;
        public bool IsRecording
        {
            get
            {
                return _isRecording;
            }
            set
            {
                _isRecording = value;
            }
        }

        private bool _isBlankItem = false;
        /// <summary>
        /// IsBlackItem and IsBlankItem are set only by the black/blank constructor, which makes
        /// exactly one of them true; both stay false for track-backed items.
        /// </summary>
        public bool IsBlackItem
        {
            get
            {
                return _isBlackItem;
            }
        }

        private bool _isBlackItem = false;
        public bool IsBlankItem
        {
            get
            {
                return _isBlankItem;
            }
        }
        private int _sourceIndex;
        /// <summary>
        /// Number that clips carry in their SourceIndex to say which source they show; RemoveThis
        /// uses it to find and drop those clips on Video and PIP tracks.
        /// </summary>
        public int SourceIndex
        {
            get
            {
                return _sourceIndex;
            }

            set
            {
                _sourceIndex = value;
                OnPropertyChanged("SourceIndex");
            }
        }
        private ulong _trackId;
        /// <summary>
        /// For the black and blank items this holds LibraryControl.BLACK_TRACK_ID or BLANK_TRACK_ID
        /// instead of a real track id.
        /// </summary>
        public ulong TrackId
        {
            get
            {
                return _trackId;
            }
            set
            {
                _trackId = value;
            }
        }
        public Track.TrackType TrackType { get; set; }
        /// <summary>
        /// Turns the track id into an IntPtr, for example track id 7 gives IntPtr 7. It is passed
        /// to CaptureManager.Connect and Delete, and InitCamera stores the same value in
        /// SetupInfo.MCCEHandle, so the device is tied to this track.
        /// </summary>
        public IntPtr Hwnd
        {
            get
            {
                return new IntPtr((long)_trackId);
            }
        }
        public DeviceInfo VideoInfo { get; set; }
        public DeviceInfo AudioInfo { get; set; }
        /// <summary>
        /// The field is created once and never replaced; the setter ignores null and passes any
        /// other value to Copy on the existing instance.
        /// </summary>
        private CameraSetupInfo _SetupInfo = new CameraSetupInfo();
        public CameraSetupInfo SetupInfo
        {
            get
            {
                return _SetupInfo;
            }
            set
            {
                if (value != null)
                {
                    _SetupInfo.Copy(value);
                }
            }
        }
        /// <summary>
        /// Raises PropertyChanged only when the value really changes; ItemName_LostFocus writes
        /// _displayName directly and raises nothing.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Replaced with a new dialog each time ItemName_LostFocus rejects a name that another
        /// track already uses.
        /// </summary>
        private MultiCamCaptureEditor.Controls.Dialog.SaveSuccess _sameNameWarn = new MultiCamCaptureEditor.Controls.Dialog.SaveSuccess();

        /// <summary>
        /// Write-only switch that shows or collapses the DockPanel part of the item.
        /// </summary>
        public bool isVisible
        {
            set
            {
                if (value)
                {
                    DockPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    DockPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        private Visibility _isRedPoint;
        /// <summary>
        /// Bound indicator visibility; the blink itself in RedPointTimer_Tick sets
        /// RedPoint.Visibility directly, without this property.
        /// </summary>
        public Visibility IsRedPoint
        {
            get { return _isRedPoint; }
            set
            {
                _isRedPoint = value;
                OnPropertyChanged("IsRedPoint");
            }
        }
        /// <summary>
        /// Encoder selectors for CaptureManager.StartRecord; StartRecord passes IntelEncoder.
        /// </summary>
        public static readonly int IntelEncoder = 1;
        public static readonly int CudaEncoder = 2;
        public static readonly int MainConceptEncoder = 3;

        /// <summary>
        /// Setting this shows the image in Thumbnail, but UpdateIopBitmap later swaps
        /// Thumbnail.Source for the live bitmap without changing this field.
        /// </summary>
        public BitmapSource ImageSource
        {
            get
            {
                return _imageSource;
            }

            set
            {
                _imageSource = value;
                Thumbnail.Source = _imageSource;
            }
        }

        public Image ThumbImage
        {
            get
            {
                return (Image)Thumbnail;
            }
        }

        private bool _isConnect = true;
        private bool _isCamUse = true;

        /// <summary>
        /// Raised by SourceItemClick for track-backed items after the target track has been
        /// switched to this source.
        /// </summary>
        public delegate void ThumbnailTappedEventHandler(object sender);
        public event ThumbnailTappedEventHandler ThumbnailTapped = null;

        /// <summary>
        /// Filled by InitCamera only for Video source types, one entry per queried property;
        /// InitCamera clears it first because Dictionary.Add throws on a key that is already
        /// present when the camera is reopened.
        /// </summary>
        public Dictionary<PropertyID, ControlInfo> CameraControlInfo = new Dictionary<PropertyID, ControlInfo>();
        private Thickness _thickness = new Thickness(0);
        /// <summary>
        /// Border thickness that marks the selected item: 4 while selected, 0 otherwise, as set in
        /// SourceItemClick.
        /// </summary>
        public Thickness Thickness
        {
            get
            {
                return _thickness;
            }

            set
            {
                _thickness = value;
                OnPropertyChanged("Thickness");
            }
        }
        private Visibility _isHasCheckBox = Visibility.Collapsed;
        /// <summary>
        /// Defaults to Collapsed and raises PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public Visibility IsHasCheckBox
        {
            get { return _isHasCheckBox; }
            set
            {
                if (value != _isHasCheckBox)
                    _isHasCheckBox = value;
                OnPropertyChanged("IsHasCheckBox");
            }
        }

        /// <summary>
        /// Builds the fixed black or blank item, which has no track or capture device; its name box
        /// is read-only and disabled, and the source index badge is replaced by the black/blank
        /// border.
        /// </summary>
        public SourceItem(int docId, bool black)
        {
            InitializeComponent();

            // In multi mode the size is fixed. Otherwise it grows linearly with sizeValue:
            // sizeValue 1 gives the minimum size, and each further step adds a third of the range
            // between the minimum and maximum, so sizeValue 4 adds three thirds.
            if (MainWindow._mainWindow.isMulti)
            {
                Width = 456;
                Height = 305;
            }
            else
            {
                Width = (LibraryControl.MAX_SOURCE_ITEM_WIDTH - LibraryControl.MIN_SOURCE_ITEM_WIDTH) / 3 *
                    (LibraryControl._libraryControl.sizeValue - 1) + LibraryControl.MIN_SOURCE_ITEM_WIDTH;
                Height = (LibraryControl.MAX_SOURCE_ITEM_HEIGHT - LibraryControl.MIN_SOURCE_ITEM_HEIGHT) / 3 *
                    (LibraryControl._libraryControl.sizeValue - 1) + LibraryControl.MIN_SOURCE_ITEM_HEIGHT;
            }

            _docId = docId;
            // Uses the library's reserved ids so that a main track's SelectCameraTrackId can point
            // at black or blank like any other source.
            TrackId = black ? LibraryControl.BLACK_TRACK_ID : LibraryControl.BLANK_TRACK_ID;
            DisplayName = black ? StringTranslator.GetString("Black_Label") : StringTranslator.GetString("Blank_Label");
            blankblacktext.Visibility = Visibility.Visible;
            // Badge letter inside the black/blank border.
            blankblacktext.Text = black ? "B" : "0";
            ItemName.IsReadOnly = true;
            ItemName.IsEnabled = false;
            BlackAndBlankBorder.Visibility = Visibility.Visible;
            SourceIndexBorder.Visibility = Visibility.Collapsed;
            if (black)
            {
                _isBlackItem = true;
            }
            else
            {
                _isBlankItem = true;
                // Only the blank item gets a bundled background image; the black item keeps the
                // thumbnail's default look.
                this.Thumbnail.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/blank_bg.png"));

            }
        }

        /// <summary>
        /// Builds an item for an existing track. When videoInfo is given it also opens the capture
        /// device, and setupInfo, if given, replaces the default settings and supplies the audio
        /// device.
        /// </summary>
        public SourceItem(int docId, Track track, BitmapSource imageSource = null,
                          DeviceInfo videoInfo = null, DeviceInfo audioInfo = null,
                          CameraSetupInfo setupInfo = null)
        {
            InitializeComponent();

            if (MainWindow._mainWindow.isMulti)
            {
                Width = 456;
                Height = 305;
            }
            else
            {
                Width = (LibraryControl.MAX_SOURCE_ITEM_WIDTH - LibraryControl.MIN_SOURCE_ITEM_WIDTH) / 3 *
                    (LibraryControl._libraryControl.sizeValue - 1) + LibraryControl.MIN_SOURCE_ITEM_WIDTH;
                Height = (LibraryControl.MAX_SOURCE_ITEM_HEIGHT - LibraryControl.MIN_SOURCE_ITEM_HEIGHT) / 3 *
                    (LibraryControl._libraryControl.sizeValue - 1) + LibraryControl.MIN_SOURCE_ITEM_HEIGHT;
            }

            _docId = docId;
            _trackId = track.Id;
            DisplayName = track.Name;
            _lastDisplayName = DisplayName;
            TrackType = track.Type;
            // The selection check box appears only in record view, only for camera and screen
            // capture tracks, and only before recording has started.
            if (PreviewControl._previewControl.IsRecordView &&
                (TrackType == Track.TrackType.Camera || TrackType == Track.TrackType.ScreenCapture) &&
                !PreviewControl._previewControl.IsRecording)
            {
                IsHasCheckBox = Visibility.Visible;
            }

            // Writes the device identity back onto the Track as CameraSetting.DeviceInfo values.
            // When setupInfo is given, its AudioInfo overrides the audioInfo argument before the
            // track is updated.
            if (videoInfo != null)
                track.VideoInfo = new CameraSetting.DeviceInfo(videoInfo.ID, videoInfo.Name, videoInfo.SerailString);
            if (setupInfo != null)
            {
                SetupInfo.Copy(setupInfo);
                audioInfo = SetupInfo.AudioInfo;
            }
            if (audioInfo != null)
                track.AudioInfo = new CameraSetting.DeviceInfo(audioInfo.ID, audioInfo.Name, audioInfo.SerailString);
            if (imageSource != null)
            {
                _imageSource = imageSource;
                Thumbnail.Source = _imageSource;
            }

            // The device is opened only for capture sources. If GetAddedCamerasCount reports two
            // or more, the camera is stopped right after opening with changeEnableButton true, so
            // IsConnect stays true and the user can enable it later.
            if (videoInfo != null)
            {
                VideoInfo = videoInfo;
                AudioInfo = audioInfo;
                InitCamera();
                if (!(LibraryControl._libraryControl.GetAddedCamerasCount() < 2))
                    StopCamera(true);
            }

            // Attached last, so the name assignments made during construction do not run
            // ChangeDisplayName.
            ItemName.TextChanged += new TextChangedEventHandler(ItemName_TextChanged);
        }

        /// <summary>
        /// Called for each captured frame. If a recording session is running and this source has
        /// not joined it, recording starts here with the current timer ticks. The frame is copied
        /// into mIopBitmap, and the method always returns true.
        /// </summary>
        public bool UpdateIopBitmap(FrameData sample)
        {
            int w, h;

            if (!IsRecording && PreviewControl._previewControl.IsRecording)
            {
                ulong ticks = PreviewControl.GetTimerTickCount();
                StartRecord(ticks);
            }
            w = sample.width;
            h = sample.height;
            if (mIopBitmap != null)
            {
                // The buffer is dropped when Thumbnail shows a different image or the frame size
                // changed, for example from 1280x720 to 1920x1080, so a new bitmap of the right
                // size is made below.
                if ((Thumbnail != null && Thumbnail.Source != mIopBitmap.IoBitmap) ||
                    mIopBitmap.Width != w || mIopBitmap.Height != h)
                {
                    mIopBitmap.Dispose();
                    mIopBitmap = null;
                }
            }
            if (mIopBitmap == null)
            {
                mIopBitmap = new IopBitmap(w, h);
                Thumbnail.Source = mIopBitmap.IoBitmap;
            }

            // A failed read is ignored; the bitmap is still invalidated below and keeps its
            // previous pixels.
            try
            {
                sample.ReadBuffer(mIopBitmap.RawData);
            }
            catch
            {
            }
            // Invalidate makes WPF redraw from the raw buffer that ReadBuffer filled.
            mIopBitmap.IoBitmap.Invalidate();
            if (Thumbnail.Source != mIopBitmap.IoBitmap)
                Thumbnail.Source = mIopBitmap.IoBitmap;

            return true;
        }

        /// <summary>
        /// Opens the capture device and starts its preview. Settings equal to a fresh
        /// CameraSetupInfo count as first use and get defaults; the audio device is chosen if none
        /// was given; and the preview result decides IsCamForUse. Called from the track constructor
        /// and again from RestoreCamera.
        /// </summary>
        private void InitCamera()
        {
            SourceSetting.Visibility = Visibility.Visible;
            var temp = new CameraSetupInfo();
            if (SetupInfo.Equals(temp))
            {
                // Width and height 0 are the first-use defaults. A screen source also gets the
                // first enumerated monitor in full-screen mode at 30 frames with MJPEG; First
                // needs at least one monitor to be returned.
                SetupInfo.Width = 0;
                SetupInfo.Height = 0;
                if (VideoInfo.Sourcetype == SourceType.Screen)
                {
                    var screen = CaptureManager.EnumerateMoniter().First();
                    SetupInfo.MonitorIdentifer = screen.mIdentifer;
                    SetupInfo.Handle = ScreenSettings_Dialog.FULLSCREEN_HANDLE;
                    SetupInfo.CapRect = screen.mRect;
                    SetupInfo.EnableMouseClickAnimation = false;
                    SetupInfo.FrameRate = 30;
                    SetupInfo.CodecType = (int)CodecType.MJPEG;
                }
            }
            // Ties the device to this track through the same handle value as Hwnd before the
            // camera is created.
            SetupInfo.MCCEHandle = new IntPtr((long)_trackId);
            CaptureManager.CreateCamera(VideoInfo.ID, SetupInfo);
            CaptureManager.SetProperty(VideoInfo.ID, PropertyID.BufferCount, 150);
            // Default audio choice: the second device when there are several, the only one when
            // there is one, otherwise none. A device whose serial matches the video device wins.
            // For example, with [A, B, C] and no match B is chosen, and if C's serial matches, C
            // is chosen.
            if (AudioInfo == null)
            {
                var audeioDevices = CaptureManager.EnumerateDeviced(DeviceType.Audio);
                AudioInfo = audeioDevices.Count > 1 ? audeioDevices[1] : audeioDevices.Count == 1 ? audeioDevices[0] : null;
                foreach (var device in audeioDevices)
                {
                    if (device.SerailString == VideoInfo.SerailString)
                    {
                        AudioInfo = device;
                        break;
                    }
                }
            }
            // The special "none" audio id is never connected; the video device is connected with
            // Hwnd as its window handle.
            if (AudioInfo != null &&
                AudioInfo.ID != CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE)
            {
                CaptureManager.Connect(AudioInfo.ID);
            }
            CaptureManager.Connect(VideoInfo.ID, IntPtr.Zero, Hwnd);

            bool preview_result = CaptureManager.Preview(VideoInfo.ID);
            // Stores the chosen audio device in SetupInfo so that later undo, restore and settings
            // dialogs see the same choice.
            SetupInfo.AudioInfo = AudioInfo;
            CameraControlInfo.Clear();
            // Only Video sources get their image properties queried; screen sources only get a
            // different tooltip.
            if (VideoInfo.Sourcetype == SourceType.Video)
            {
                SetControlInfo(PropertyID.Brightness);
                SetControlInfo(PropertyID.Contrast);
                SetControlInfo(PropertyID.Hue);
                SetControlInfo(PropertyID.Saturation);
                SetControlInfo(PropertyID.Sharpness);
                SetControlInfo(PropertyID.Gamma);
                SetControlInfo(PropertyID.ColorEnable);
                SetControlInfo(PropertyID.WhiteBalance);
                SetControlInfo(PropertyID.BacklightCompensation);
                SetControlInfo(PropertyID.Gain);
                SetControlInfo(PropertyID.Exposure);
                SetControlInfo(PropertyID.Iris);
                SetControlInfo(PropertyID.Focus);
                SetControlInfo(PropertyID.Pan);
                SetControlInfo(PropertyID.Tilt);
                SourceSetting.ToolTip = StringTranslator.GetString("Camera Settings_Tips");
            }
            else if (VideoInfo.Sourcetype == SourceType.Screen)
            {
                SourceSetting.ToolTip = StringTranslator.GetString("Screen Settings_Tips");
            }
            // A failed preview marks the source unusable, which also moves tracks off it through
            // OnCamCanNotUse. Only one warning dialog is shown at a time, owned by the library
            // page in multi mode and by the main window otherwise.
            if (!preview_result)
            {
                IsCamForUse = false;
                string content = StringTranslator.GetString("WebcamOccupiedWarnMsg");
                if (WarningDialog.IsThisShow()) return;


                if (MainWindow._mainWindow.isMulti)
                {
                    WarningDialog.ShowMessage(content, LibraryPage._libraryPage, false);
                }
                else
                {
                    WarningDialog.ShowMessage(content, MainWindow._mainWindow, false);
                }
            }
            else
            {
                IsCamForUse = true;
            }
        }

        /// <summary>
        /// Starts recording this source at uTime. The call does nothing if it is already recording,
        /// disconnected or unusable. The flag is set before any work, so calls made while this one
        /// runs return at the guard.
        /// </summary>
        public void StartRecord(ulong uTime)
        {
            if (_isRecording || !_isConnect || !_isCamUse)
                return;

            _isRecording = true;
            Clip splitClip = null;
            MCCFileRecord fileInfo = null;
            Document mcceDoc = DocumentManager.GetDocument(_docId);
            Sequence sequence = mcceDoc.Sequence;
            Track track = sequence.GetTrack(TrackId);
            double fPos = TimelineControl._timeLineControl.RulerSlider.CurrentValue;
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            // Maps the track type to the clip type; track types not listed, such as Audio, keep
            // the Video default.
            ClipType startType = ClipType.Video;

            switch (TrackType)
            {
                case Track.TrackType.Camera:
                    startType = ClipType.Camera;
                    break;
                case Track.TrackType.ScreenCapture:
                    startType = ClipType.ScreenCapture;
                    break;
                case Track.TrackType.Video:
                    startType = ClipType.Video;
                    break;
                case Track.TrackType.Picture:
                    startType = ClipType.Picture;
                    break;
            }

            // Only capture tracks write a file. For other types fileInfo stays null and only the
            // main-track clips below are created.
            if (TrackType == Track.TrackType.Camera ||
                TrackType == Track.TrackType.ScreenCapture)
            {
                string strFolder = CaptureManager.GetVideoStoreFolder();
                string ext = CaptureManager.GetFileExtentsion(VideoInfo.ID);
                // The file name is the track name plus a counter suffix after the first take. For
                // track "Cam1", RecordCount 0 gives "Cam1" and RecordCount 2 gives "Cam1_2"; the
                // count then goes up by one. GetValidFileName gets the folder path and extension
                // to build the final name.
                string strFileName = track.Name + (track.RecordCount > 0 ? "_" + track.RecordCount : "");
                string strFullFileName;
                string strDisplayFileName;
                track.RecordCount++;
                strFullFileName = PreviewControl.GetValidFileName(strFolder + strFileName, "." + ext);
                strDisplayFileName = System.IO.Path.GetFileNameWithoutExtension(strFullFileName);
                fileInfo = new MCCFileRecord(Guid.NewGuid());
                fileInfo.SetFullFileName(strFullFileName);
                fileInfo.SetDisplayName(strDisplayFileName + "." + ext);
                object framerateValue = 0.0;

                // framerateValue starts as a double 0.0 and is passed by ref for GetProperty to
                // fill; the result is cast to double for the file record.
                CaptureManager.GetProperty(VideoInfo.ID, PropertyID.Framerate, ref framerateValue);
                fileInfo.FrameRate = (double)framerateValue;
                int fileID = -1;

                // The record is stored before any clip refers to it; fileID is filled by
                // reference.
                DBManager.AddRecord(ref fileInfo, ref fileID);

                // Add Clip
                Clip newClip = DocumentActions.AddClip(DocId, track.Id, fPos, 0, 0, startType, fileInfo, 0);

                // The new clip on the source's own track starts with zero length at the ruler
                // position. It is flagged as recording with its out point still to be updated
                // while capture runs.
                newClip.SourceIndex = SourceIndex;
                newClip.ClipOutNeedUpdate = true;
                newClip.IsRecording = true;
                // A camera track with chroma key applied gives the clip its own copy of the
                // setting, marked with IsClipHasKey.
                if (TrackType == Track.TrackType.Camera && track.ChromaSetting.Apply)
                {
                    Track.ChromaKeySetting temp = new Track.ChromaKeySetting();
                    temp.Copy(track.ChromaSetting);
                    temp.IsClipHasKey = true;
                    newClip.ChromaSetting = temp;
                }
                // An existing clip under the ruler position is split there, so the new recording
                // does not sit inside it.
                splitClip = track.GetClipAt(fPos);
                if (splitClip != null)
                {
                    TimelineControl._timeLineControl.SplitClip(DocId, track.Id, splitClip, fPos);
                }
                sequenceModel.TrackModels[sequence.GetTrackIndex(TrackId)].Refresh(track);

                // searchValue starts as MPEG4 and is passed by ref for GetProperty to fill. The
                // temporary stream file goes in the store folder with a .h264 extension for MPEG4
                // and .mjpg for any other codec.
                object searchValue = (object)CodecType.MPEG4;
                CaptureManager.GetProperty(VideoInfo.ID, PropertyID.CodecType, ref searchValue);
                CodecType pCodecType = (CodecType)searchValue;
                string strTmpFile = strFolder.TrimEnd(new char[] { '\\' }) + '\\' + strDisplayFileName +
                                    (pCodecType == CodecType.MPEG4 ? ".h264" : ".mjpg");
                fileInfo.SetTmpFilePath(strTmpFile);

                // An empty string is passed as the audio id when no audio device is set.
                CaptureManager.StartRecord(VideoInfo.ID, AudioInfo == null ? "" : AudioInfo.ID, uTime, strDisplayFileName, IntelEncoder);

                // The red point blinks on every rendered frame until StopRecord removes this
                // handler.
                System.Windows.Media.CompositionTarget.Rendering += new EventHandler(RedPointTimer_Tick);
            }

            // Every main track currently switched to this source also gets a recording clip that
            // points back to this track through SourceTrack and carries this SourceIndex. It is
            // split into any clip at the same position, and the track's clips are re-sorted before
            // its model refreshes.
            for (int i = 0; i < sequence.GetTrackCount(); i++)
            {
                Track oTrack = sequence.GetTrack(i);
                if (oTrack.IsMainTrack())
                {
                    if (TrackId == oTrack.SelectCameraTrackId)
                    {
                        ulong ulTrackId = oTrack.Id;
                        Track childTrack = oTrack;
                        if (ulTrackId != ulong.MaxValue)
                        {
                            int index = sequence.GetTrackIndex(ulTrackId);
                            // Add Clip
                            Clip newClip = DocumentActions.AddClip(DocId, ulTrackId, fPos, 0, 0, startType, fileInfo, SourceIndex);
                            newClip.ClipOutNeedUpdate = true;
                            newClip.SourceTrack = track;
                            newClip.IsRecording = true;
                            splitClip = childTrack.GetClipAt(fPos);
                            if (splitClip != null)
                            {
                                TimelineControl._timeLineControl.SplitClip(DocId, childTrack.Id, splitClip, fPos);
                            }

                            childTrack.ReSortClips();
                            sequenceModel.TrackModels[index].Refresh(childTrack);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends only this item's recording state and indicator; it makes no capture call itself.
        /// Removing a new delegate works because delegates with the same target and method compare
        /// equal.
        /// </summary>
        public void StopRecord()
        {
            _isRecording = false;
            System.Windows.Media.CompositionTarget.Rendering -= new EventHandler(RedPointTimer_Tick);
            RedPoint.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Blinks the recording point with a period of 1000 timer ticks, visible in the first half.
        /// For example, 12345 gives 345, which is visible, and 12750 gives 750, which is hidden.
        /// </summary>
        private void RedPointTimer_Tick(object sender, EventArgs e)
        {
            ulong ticks = PreviewControl.GetTimerTickCount();

            ticks %= 1000;
            if (ticks < 500)
            {
                RedPoint.Visibility = Visibility.Visible;
            }
            else
            {
                RedPoint.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Context-menu removal. When called from the menu, a track linked elsewhere (LinkNumber
        /// set) needs a Yes answer first. Called without a sender, it skips the question. The track
        /// is deleted only if the library accepts removing the item at this index.
        /// </summary>
        public void RemoveThisView(object sender = null, RoutedEventArgs args = null)
        {
            int index = SourceIndex;

            if (sender is MenuItem)
            {
                SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                Document mcceDocs = DocumentManager.GetDocument(DocId);
                Track track = mcceDocs.Sequence.GetTrack(TrackId);

                if (track.LinkNumber != ulong.MaxValue)
                {
                    string strMessage = StringTranslator.GetString("OutLink_Label");
                    bool flag = YesOrNoDialog.ShowMessage(strMessage, MainWindow._mainWindow);
                    if (flag == false)
                    {
                        return;
                    }
                }
            }

            if (LibraryControl._libraryControl.RemoveSourceItem(index))
            {
                RemoveThis(index);
            }
        }

        /// <summary>
        /// Deletes this source's track. Without fromUndoRedoItem it builds and pushes an undo entry
        /// typed by the track kind; with one, it fills in that item instead. It then releases the
        /// device, bitmap and decoders, removes the track, and cleans up clips and selections that
        /// used this source index.
        /// </summary>
        public void RemoveThis(int index, BaseUndoRedoItem fromUndoRedoItem = null)
        {
            Document mcceDoc = DocumentManager.GetDocument(LibraryControl._libraryControl.DocId);
            Track removeTrack = mcceDoc.Sequence.GetTrack(TrackId);

            BaseTrackUndoRedoItem newUndoRedoAction = null;

            if (fromUndoRedoItem != null)
            {
                (fromUndoRedoItem as BaseTrackUndoRedoItem).DeletedTrack = removeTrack;
                (fromUndoRedoItem as BaseTrackUndoRedoItem).TrackIndex = mcceDoc.Sequence.GetTrackIndex(TrackId);
                (fromUndoRedoItem as BaseTrackUndoRedoItem).DeletedTrack = removeTrack;
                (fromUndoRedoItem as BaseTrackUndoRedoItem).SourceIndex = SourceIndex;
            }
            else
            {
                // Screen captures keep their setup and device id in the undo item, cameras keep
                // their full camera settings, and other tracks keep only the generic track data
                // set below.
                if (TrackType == Track.TrackType.ScreenCapture)
                {
                    ScreenCaptureUndoRedoItem undo = new ScreenCaptureUndoRedoItem(ScreenCaptureActionType.Delete);
                    undo.SetupInfo.Copy(SetupInfo);
                    undo.DeviceId = VideoInfo.ID;
                    newUndoRedoAction = undo;
                }
                else if (TrackType == Track.TrackType.Camera)
                {
                    CameraUndoRedoItem undo = new CameraUndoRedoItem(CameraActionType.Delete);
                    undo.TrackID = TrackId;
                    undo.StoreSourceItemCameraSetting(this);
                    newUndoRedoAction = undo;
                }
                else
                {
                    TrackUndoRedoItem undo = new TrackUndoRedoItem(TrackActionType.Delete);
                    newUndoRedoAction = undo;
                }
                newUndoRedoAction.TrackID = TrackId;
                newUndoRedoAction.DeletedTrack = removeTrack;
                newUndoRedoAction.TrackIndex = mcceDoc.Sequence.GetTrackIndex(TrackId);
                newUndoRedoAction.SourceIndex = SourceIndex;
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(newUndoRedoAction, true);
            }

            // Only capture tracks own a CaptureManager device to delete.
            if (removeTrack.Type == Track.TrackType.Camera ||
                removeTrack.Type == Track.TrackType.ScreenCapture)
            {
                CaptureManager.Delete(VideoInfo.ID, 0, Hwnd);
            }
            if (mIopBitmap != null)
            {
                mIopBitmap.Dispose();
                mIopBitmap = null;
            }

            TimelineControl.ReleaseTrackDecoder(removeTrack);
            // The current clip selection is cleared if it belongs to the track being removed.
            if (mcceDoc.Sequence.ClipSeleted != null && removeTrack == mcceDoc.Sequence.ClipSeleted.ClipTrack)
            {
                TimelineControl._timeLineControl.RemoveCurrentSelectClip(mcceDoc.Sequence);
            }

            // Only a newly built undo entry gets a snapshot of the whole sequence, taken before
            // RemoveTrack so undo can bring back the clips that are removed below.
            // newUndoRedoAction is null when a caller's item was passed.
            if (fromUndoRedoItem == null)
            {
                BaseUndoRedoItem undoSecondary = new BaseUndoRedoItem();
                undoSecondary.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
                newUndoRedoAction.AddSecondaryUndoAction(undoSecondary);
            }

            // The cleanup below runs only if the sequence actually removed the track.
            if (mcceDoc.Sequence.RemoveTrack(TrackId))
            {
                for (int j = 0; j < mcceDoc.Sequence.GetTrackCount(); j++)
                {
                    Track updateTrack = mcceDoc.Sequence.GetTrack(j);
                    if (updateTrack.Type == Track.TrackType.Video ||
                        updateTrack.Type == Track.TrackType.PIP)
                    {
                        // Decoders of clips showing this source are released before RemoveClip and
                        // ChangeIndexSource are called with the removed index, so no decoder stays
                        // attached to a dropped clip.
                        for (int k = 0; k < updateTrack.GetClipCount(); k++)
                        {
                            Clip clip = updateTrack.GetClip(k);
                            if (clip.SourceIndex == index)
                            {
                                if (clip.Source != null)
                                {
                                    TimelineControl.ReleaseClipDecoder(clip);
                                }
                            }
                        }
                        updateTrack.RemoveClip(-1, index);
                        updateTrack.ChangeIndexSource(index);
                        // A Video or PIP track that had switched to this source moves to the first
                        // source item. The library's selection is updated too when that track is
                        // the one selected in the timeline.
                        if (updateTrack.SelectCameraTrackId == TrackId)
                        {
                            updateTrack.SelectCameraTrackId = LibraryControl._libraryControl.SelectFirstSourceItem();
                            if (updateTrack.Id == TimelineControl._timeLineControl.SelectTrackId)
                            {
                                LibraryControl._libraryControl.SelectFirstSourceItem(true);
                            }
                        }
                    }
                }
                // If the removed track itself was selected in the timeline, the selection moves to
                // the multicam track.
                if (TimelineControl._timeLineControl.SelectTrackId == TrackId)
                    TimelineControl._timeLineControl.SelectMulticamTrack();
                PreviewControl._previewControl.UpdateStartRecordButton();

                TimelineControl._timeLineControl.UpdateEditButtonState();

                SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                // Stops at the first head that is neither Video nor PIP, so only the leading run
                // of such heads has its source combo box updated.
                foreach (Model.TrackHeadModel item in sequenceModel.TrackHeadModels)
                {
                    if (item.TrackType == Track.TrackType.Video || item.TrackType == Track.TrackType.PIP)
                    {
                        TimelineControl._timeLineControl.UpdateSourceComboBoxSelect(item.TrackId);
                    }
                    else
                    {
                        break;
                    }
                }
                TimelineControl._timeLineControl.RefreshPipClip();
                (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
            }
        }

        /// <summary>
        /// Stops the capture device while keeping its track. changeEnableButton true, used by the
        /// enable button and the constructor, leaves IsConnect set. Non-capture tracks only lose
        /// IsCamForUse and recording state.
        /// </summary>
        public void StopCamera(bool changeEnableButton = false)
        {
            if (!changeEnableButton)
            {
                IsConnect = false;
            }

            IsCamForUse = false;
            StopRecord();
            Document mcceDocs = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            Track removeTrack = mcceDocs.Sequence.GetTrack(TrackId);

            if (removeTrack.Type != Track.TrackType.Camera &&
                removeTrack.Type != Track.TrackType.ScreenCapture)
            {
                return;
            }

            if (removeTrack.Type == Track.TrackType.Camera)
            {
                // Camera settings are saved here so RestoreCamera can reapply them after the
                // device is reopened.
                undoRedoItemForReuse = new CameraUndoRedoItem();
                undoRedoItemForReuse.TrackID = TrackId;
                undoRedoItemForReuse.StoreSourceItemCameraSetting(this);
            }

            removeTrack.IsCameraStopped = true;
            int trackToRemoveIndex = mcceDocs.Sequence.IndexOfTrack(removeTrack);
            // The device is deleted while the track stays, marked IsCameraStopped.
            CaptureManager.Delete(VideoInfo.ID, 0, Hwnd);

            // Clips still recording with an open out point are closed and flagged for a length
            // adjustment, since no more frames will arrive for them.
            if (removeTrack.GetClipCount() != 0)
            {
                for (int j = 0; j < removeTrack.GetClipCount(); j++)
                {
                    Clip clip = removeTrack.GetClip(j);
                    if (clip.IsRecording && clip.ClipOutNeedUpdate)
                    {
                        clip.ClipOutNeedUpdate = false;
                        clip.NeedAdjustLength = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reopens a stopped capture device. Without changeEnableButton it first sets IsConnect,
        /// then returns if two or more cameras are added. With the button, two or more added
        /// cameras show a warning instead of reopening.
        /// </summary>
        public void RestoreCamera(bool changeEnableButton = false)
        {
            if (!changeEnableButton)
            {
                IsConnect = true;
                if (!(LibraryControl._libraryControl.GetAddedCamerasCount() < 2))
                    return;
            }

            Document mcceDocs = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            Track removeTrack = mcceDocs.Sequence.GetTrack(TrackId);

            if (removeTrack.Type != Track.TrackType.Camera &&
                removeTrack.Type != Track.TrackType.ScreenCapture)
            {
                return;
            }

            if (!(LibraryControl._libraryControl.GetAddedCamerasCount() < 2))
            {
                string content = StringTranslator.GetString("RestoreCamera");
                WarningDialog dialog = new WarningDialog();
                dialog.updatecontent = false;
                dialog.content.Inlines.Clear();
                dialog.content.Inlines.Add(content);
                dialog.txtTitle.Text = StringTranslator.GetString("MCCEProject");
                dialog.Owner = MainWindow._mainWindow;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.TitleType = MultiCamCaptureEditor.Controls.Dialog.TitleType.CloseButton;
                dialog.ButtonType = MultiCamCaptureEditor.Controls.Dialog.ButtonType.OKButton;
                dialog.ShowDialog();
            }
            else
            {
                removeTrack.IsCameraStopped = false;
                InitCamera();
                // After a camera reopens and is usable, its current settings go into a new undo
                // item and the settings saved by StopCamera are reapplied; the saved item is then
                // dropped.
                if (removeTrack.Type == Track.TrackType.Camera && IsCamForUse && undoRedoItemForReuse != null)
                {
                    CameraUndoRedoItem newUndoRedoItem = new CameraUndoRedoItem();
                    newUndoRedoItem.TrackID = TrackId;
                    newUndoRedoItem.StoreSourceItemCameraSetting(this);
                    undoRedoItemForReuse.IsNewCamera = true;
                    SourceItem tempSourceItem = this;
                    undoRedoItemForReuse.RestoreSourceItemCameraSetting(ref tempSourceItem, ref newUndoRedoItem);
                    undoRedoItemForReuse = null;
                }
            }
        }

        /// <summary>
        /// Opens the link's address through the shell with Process.Start.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Checks a finished name edit in order: null, empty or 50+ characters revert silently (49
        /// is accepted); an unchanged name returns; characters invalid in file names warn and
        /// revert; a name used by another track warns and reverts. Otherwise the rename is stored
        /// with an undo entry holding the old name.
        /// </summary>
        private void ItemName_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = false;
            var itemName = (sender as TextBox);
            itemName.Background = new SolidColorBrush(Color.FromArgb(255, 31, 31, 31));
            // if not valid, restore to last name
            if ((itemName.Text == null) ||
                itemName.Text == "" ||
                itemName.Text.Length >= 50)
            {
                itemName.Text = _lastDisplayName;
                return;
            }
            // same name no need to change
            if (_lastDisplayName == itemName.Text)
            {
                return;
            }
            // The track name is the base of recording file names in StartRecord, so characters
            // such as ':' that Path.GetInvalidFileNameChars lists are refused.
            if (itemName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                WarningDialog.ShowMessage(StringTranslator.GetString("InvalidProjectNameWarnMsg"), MainWindow._mainWindow);
                itemName.Text = _lastDisplayName;
                return;
            }
            Document mcceDocs = DocumentManager.GetDocument(LibraryControl._libraryControl.DocId);
            Sequence sequence = mcceDocs.Sequence;
            var name = (sender as TextBox).Text;
            // The comparison is case-sensitive and skips this track, so "Cam1" clashes with
            // another "Cam1" but not with "cam1".
            for (int i = 0; i < sequence.GetTrackCount(); i++)
            {
                Track track = sequence.GetTrack(i);
                if (track.Name.Equals(name) && track.Id != TrackId)
                {
                    (sender as TextBox).Text = _lastDisplayName;
                    _sameNameWarn = new Controls.Dialog.SaveSuccess();
                    _sameNameWarn.Text = StringTranslator.GetString("WarnTracksSameName");
                    if (MainWindow._mainWindow.isMulti)
                    {
                        _sameNameWarn.Owner = LibraryPage._libraryPage;
                    }
                    _sameNameWarn.ShowDialog();
                    return;
                }
            }
            // The undo entry holds the previous name; the new name is then written to the track,
            // the fields and the timeline's source list.
            var undoAction = new TrackUndoRedoItem(TrackActionType.Rename);
            undoAction.DisplayName = _lastDisplayName;
            undoAction.TrackID = TrackId;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoAction, true);
            ChangeDisplayName(name);
            _displayName = name;
            _lastDisplayName = name;
            TimelineControl._timeLineControl.UpdateSourceChildren(false, true);
        }
        /// <summary>
        /// Writes the name into the Track, marks IsTrackNameChanged and refreshes the matching
        /// track head. Because TextChanged calls it on every edit, the track name follows typing
        /// before LostFocus checks it, and a revert writes the old name back the same way. First
        /// throws if no head has this TrackId.
        /// </summary>
        private void ChangeDisplayName(string text)
        {
            Document mcceDocs = DocumentManager.GetDocument(LibraryControl._libraryControl.DocId);
            int trackindex = mcceDocs.Sequence.GetTrackIndex(TrackId);
            Track track = mcceDocs.Sequence.GetTrack(trackindex);
            track.Name = text;
            track.IsTrackNameChanged = true;
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            var trackhead = sequenceModel.TrackHeadModels.Where(c => c.TrackId == TrackId).First();
            trackhead.Refresh(track);
        }

        /// <summary>
        /// Shows a hand cursor when a source can be chosen and this one is usable, and a no-entry
        /// cursor otherwise. The same answer goes into Settings.Instance.IsCanSelectSourceItem,
        /// which SourceItemClick checks.
        /// </summary>
        private void HostBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (TimelineControl._timeLineControl.IsCanSelectSourceItem() && IsCamForUse)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                Settings.Instance.IsCanSelectSourceItem = true;
            }
            else
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.No;
                Settings.Instance.IsCanSelectSourceItem = false;
            }
        }

        /// <summary>
        /// Clears the cursor override and allows selection again.
        /// </summary>
        private void HostBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            Settings.Instance.IsCanSelectSourceItem = true;
        }

        private void SourceItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marked handled so parent elements do not also process the press.
            e.Handled = true;
            SourceItemClick();
        }

        /// <summary>
        /// Switches a main track to this source. With the default ulong.MaxValue the timeline's
        /// selected track is the target; otherwise it is the track with ComboxtrackId. The call
        /// does nothing while exporting, when selection is disallowed, or when the target is not a
        /// main track.
        /// </summary>
        public void SourceItemClick(ulong ComboxtrackId = ulong.MaxValue)
        {

            if (PreviewControl._previewControl.IsExporting
            || !Settings.Instance.IsCanSelectSourceItem)
            {
                return;
            }

            Document mcceDocs = DocumentManager.GetDocument(_docId);
            Sequence sequence = mcceDocs.Sequence;
            Track targetTrack = sequence.GetTrack(TimelineControl._timeLineControl.SelectTrackId);

            if (ComboxtrackId != ulong.MaxValue)
            {
                targetTrack = sequence.GetTrack(ComboxtrackId);
            }

            if (!targetTrack.IsMainTrack())
            {
                return;
            }
            var tempSourceItem = this;
            // Black and blank items only highlight themselves and hand the work to the library and
            // timeline handlers.
            if (IsBlackItem)
            {
                tempSourceItem.Thickness = new Thickness(4);
                LibraryControl._libraryControl.BlackButtonClick();
                TimelineControl._timeLineControl.OnBlackWhiteTapped(this, null);
            }

            else if (IsBlankItem)
            {
                tempSourceItem.Thickness = new Thickness(4);
                LibraryControl._libraryControl.BlankButtonClick();
                TimelineControl._timeLineControl.OnBlackWhiteTapped(this, null);
            }
            else
            {
                // While recording in record view, clicking the source already selected on the
                // target does nothing, so no duplicate switch is made.
                if (PreviewControl._previewControl.IsRecording &&
                    PreviewControl._previewControl.IsRecordView &&
                    targetTrack.SelectCameraTrackId == tempSourceItem.TrackId)
                {
                    return;
                }

                if (targetTrack.IsTrackSelectEmpty)
                {
                    targetTrack.IsTrackSelectEmpty = false;
                    PreviewControl._previewControl.UpdateStartRecordButton();
                }

                // The highlight moves only when the target is the timeline's selected track. Every
                // sibling in the parent WrapPanel is reset to thickness 0 and this item gets 4, so
                // the parent must be a WrapPanel of SourceItems.
                if (ComboxtrackId == TimelineControl._timeLineControl.SelectTrackId ||
                    ComboxtrackId == ulong.MaxValue)
                {

                    LibraryControl._libraryControl._libraryChoose = LibraryControl.LibraryChoose.SouceItem;
                    for (int j = 0; j < (this.Parent as System.Windows.Controls.WrapPanel).Children.Count; j++)
                    {
                        SourceItem item = (this.Parent as System.Windows.Controls.WrapPanel).Children[j] as SourceItem;
                        item.Thickness = new Thickness(0);
                    }
                    tempSourceItem.Thickness = new Thickness(4);
                    LibraryControl._libraryControl.OnSouceItemTap();

                }

                targetTrack.SelectCameraTrackId = tempSourceItem.TrackId;

                Track track = sequence.GetTrack(tempSourceItem.TrackId);
                // If a recording session is running and this source has not joined yet, it starts
                // now so the switch shows on the timeline.
                if (PreviewControl._previewControl.IsRecording && !_isRecording)
                {
                    ulong ticks = PreviewControl.GetTimerTickCount();
                    StartRecord(ticks);
                }

                if (ThumbnailTapped != null)
                {
                    ThumbnailTapped(this);
                }
                // Set again after ThumbnailTapped so the target keeps this source whatever the
                // handlers did, before the timeline seeks to the current position.
                targetTrack.SelectCameraTrackId = tempSourceItem.TrackId;
                LibraryControl.SeekCurPos();

                //used to lost forcus from displayName.
                FocusMove.Focus();
            }
        }

        /// <summary>
        /// Builds a context menu on right-click; black and blank items get none. Remove is disabled
        /// while recording, and Add File appears only for Video, Audio and Picture tracks.
        /// </summary>
        private void SouceImage_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsBlackItem || IsBlankItem)
                return;

            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Style = (Style)Application.Current.Resources["DefaultContextMenuStyle"];
            Grid sourceImage = sender as Grid;
            double mouseX = e.GetPosition(sourceImage).X;


            MenuItem remove = new MenuItem() { Header = StringTranslator.GetString("RemoveContextMenu") };
            remove.Click += new RoutedEventHandler(RemoveThisView);
            remove.Style = (Style)Application.Current.Resources["DefaultContextMemuItemStyle"];
            remove.IsEnabled = !PreviewControl._previewControl.IsRecording;
            contextMenu.Items.Add(remove);

            if (TrackType == Track.TrackType.Video || TrackType == Track.TrackType.Audio || TrackType == Track.TrackType.Picture)
            {
                MenuItem addItem = new MenuItem()
                {
                    Header = StringTranslator.GetString("Add File_Tips"),
                    DataContext = this
                };
                addItem.Click += new System.Windows.RoutedEventHandler(AddFile_click);
                contextMenu.Items.Add(addItem);
            }
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            contextMenu.StaysOpen = true;
            contextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Adds a file to this track. A linked track needs a Yes answer first, and playing preview
        /// stops in edit view before the timeline's add-file action runs.
        /// </summary>
        private void AddFile_click(object sender, RoutedEventArgs args)
        {
            Document mcceDocs = DocumentManager.GetDocument(TimelineControl._timeLineControl.DocId);
            Track removeTrack = mcceDocs.Sequence.GetTrack(TrackId);
            if (removeTrack.LinkNumber != ulong.MaxValue)
            {
                string strMessage = StringTranslator.GetString("OutLink_Label");
                bool flag = YesOrNoDialog.ShowMessage(strMessage, MainWindow._mainWindow);
                if (flag == false)
                {
                    return;
                }
            }

            if (PreviewControl._previewControl.IsPreviewing)
            {
                PreviewControl._previewControl.StopPlay(ViewType.Edit);
            }
            BasicTrackControl._basicTrackControl.AddFileAction(TrackId);
        }

        /// <summary>
        /// Enter moves focus to FocusMove, which raises LostFocus and so runs the name checks.
        /// </summary>
        private void ItemName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var test = sender as TextBox;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                FocusMove.Focus();
            }
        }

        /// <summary>
        /// Fixed size used when the library is detached, the same as the multi-mode size in the
        /// constructors.
        /// </summary>
        public void DetachStyle()
        {
            Width = 456;
            Height = 305;
        }

        /// <summary>
        /// Fixed compact layout that sets the control and its inner parts to matching widths and
        /// font sizes.
        /// </summary>
        public void NormalStyle()
        {
            Width = 232;
            Height = 155;
            Row1.Width = 232;
            Row1.Height = 130;
            RedPoint.Width = 11;
            RedPoint.Height = 11;
            SourceIndexBorder.Height = 16;
            SourceIndexBorder.Width = 16;
            SourceIndexBlock.FontSize = 12;
            DockPanel.Width = 232;
            DockPanel.Height = 21;
            ItemName.Width = 232;
            ItemName.Height = 16;
            ItemName.FontSize = 12;
            CameraBorder.Width = 232;
            CameraBorder.Height = 130;
        }

        public void MoveFocus()
        {
            ItemName.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Down));
        }

        /// <summary>
        /// Tells the main window that text is being typed and moves the caret to the end of the
        /// name.
        /// </summary>
        private void ItemName_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = true;
            ItemName.SelectionStart = ItemName.Text.Length;
        }

        /// <summary>
        /// temp starts as a fresh ControlInfo passed by ref; the stored entry is temp cast with as,
        /// so a result of another type is stored as null.
        /// </summary>
        private void SetControlInfo(PropertyID id)
        {
            object temp = new ControlInfo();
            CaptureManager.GetProperty(VideoInfo.ID, id, ref temp);
            this.CameraControlInfo.Add(id, temp as ControlInfo);
        }

        /// <summary>
        /// Lets through input made only of digits and '-'; "12-3" passes, while "a1" or empty input
        /// is blocked.
        /// </summary>
        private void ItemName_PreviewTextInput(Object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Text))
            {
                e.Handled = true;
            }
            else
            {
                var text = e.Text;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (!Char.IsDigit(c) && c != '-')
                    {
                        e.Handled = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each text change goes straight to the Track through ChangeDisplayName; null text is
        /// replaced by the last accepted name.
        /// </summary>
        private void ItemName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox test = (sender as TextBox);
            if (test.Text == null)
            {
                test.Text = _lastDisplayName;
            }
            else
                ChangeDisplayName(test.Text);
        }

        /// <summary>
        /// Sets the bound name and writes it to the Track and its head model, with no undo entry or
        /// checks.
        /// </summary>
        public void UpdateName(string strName)
        {
            DisplayName = strName;
            ChangeDisplayName(DisplayName);
        }

        private void ItemName_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            ItemName.Focus();
        }

        private void Button_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            SourceItemClick();
        }

        /// <summary>
        /// Switches only between Hidden and Visible; if the note is Collapsed, neither call changes
        /// it.
        /// </summary>
        public void EmptyNoteVisable(bool vis)
        {
            if (vis)
            {
                if (EmptyNote.Visibility != Visibility.Hidden)
                    return;
                EmptyNote.Visibility = Visibility.Visible;
            }
            else
            {
                if (EmptyNote.Visibility != Visibility.Visible)
                    return;
                EmptyNote.Visibility = Visibility.Hidden;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Enable button toggle. It stops or restores the device with changeEnableButton true, so
        /// IsConnect does not change, and updates the cursor and selection flag to match.
        /// </summary>
        public void CameraEnable_Click(object sender, RoutedEventArgs e)
        {
            if (!IsCamForUse
            )
            {
                RestoreCamera(true);
                Document mcceDocs = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                Settings.Instance.IsCanSelectSourceItem = true;
            }
            else if (IsCamForUse)
            {
                StopCamera(true);
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.No;
                Settings.Instance.IsCanSelectSourceItem = false;
            }
        }

        private void CameraEnable_PreviewTouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
        }

        /// <summary>
        /// Runs when this source becomes unusable. Every track switched to it moves to the blank
        /// item and the library restyles. While recording, each clip with an open out point is
        /// closed, and the clip that follows its ClipOut is flagged to update its in point.
        /// </summary>
        private void OnCamCanNotUse()
        {
            Document mcceDocs = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);

            for (int i = 0; i < mcceDocs.Sequence.GetTrackCount(); i++)
            {
                Track track = mcceDocs.Sequence.GetTrack(i);
                // ulong.MaxValue is excluded so a track with no selection never matches.
                if (track.SelectCameraTrackId == TrackId && track.SelectCameraTrackId != ulong.MaxValue)
                {
                    track.SelectCameraTrackId = LibraryControl.BLANK_TRACK_ID;
                    LibraryControl._libraryControl.UpdateSourceItemStyle();
                    if (PreviewControl._previewControl.IsRecording)
                    {

                        for (int j = 0; j < track.GetClipCount(); j++)
                        {
                            Clip clip = track.GetClip(j);
                            if (clip.ClipOutNeedUpdate)
                            {
                                clip.ClipOutNeedUpdate = false;
                                Clip nextClip = track.NextClipFrom(clip.ClipOut);
                                if (nextClip != null)
                                {
                                    nextClip.ClipInNeedUpdate = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The enable button always shows a hand cursor, even when selecting the source is not
        /// allowed.
        /// </summary>
        private void CameraEnable_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// On leaving the button, the cursor and selection flag are set back the same way as
        /// HostBorder_MouseEnter.
        /// </summary>
        private void CameraEnable_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (TimelineControl._timeLineControl.IsCanSelectSourceItem() && IsCamForUse)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                Settings.Instance.IsCanSelectSourceItem = true;
            }
            else
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.No;
                Settings.Instance.IsCanSelectSourceItem = false;
            }
        }

        /// <summary>
        /// Does nothing while recording. Screen capture tracks open the screen dialog only if
        /// UpdateSettingList returns true. Other tracks get a newly created camera settings dialog
        /// set up for this track on each click.
        /// </summary>
        private void SourceSetting_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewControl._previewControl.IsRecording)
            {

            }
            else
            {
                Document mcceDocs = DocumentManager.GetDocument(DocId);
                Track track = mcceDocs.Sequence.GetTrack(TrackId);
                if (track.Type == Track.TrackType.ScreenCapture)
                {
                    ScreenSettings_Dialog screenSettings_ = new ScreenSettings_Dialog();
                    screenSettings_.Owner = MainWindow._mainWindow;
                    screenSettings_.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    var visible = screenSettings_.UpdateSettingList(TrackId);
                    if (visible)
                        screenSettings_.ShowDialog();

                }
                else
                {
                    CammeraSettings_Dialog cameraSettings = LibraryControl._libraryControl.cameraSettings;
                    cameraSettings = new CammeraSettings_Dialog();
                    cameraSettings.CameraSetting_Init(TrackId);
                    cameraSettings.Owner = MainWindow._mainWindow;
                    cameraSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    cameraSettings.ShowDialog();
                }
            }
        }
    }
}
