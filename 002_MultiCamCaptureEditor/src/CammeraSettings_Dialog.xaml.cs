/*
 * A WPF dialog that either adds a camera track or edits an existing track's camera, chroma key,
 * picture and control settings. Callers pick the mode with AddCamera_Init or CameraSetting_Init
 * before showing the dialog; these set _isAddCamera and _trackId, which the OK handler later
 * reads. ContentManage swaps the shared SettingsFrame between the camera page and the chroma key
 * page, which also hosts the picture page for both the Picture and Control tabs. On OK, the camera
 * selection goes to AddCamera or UpdateCamera, and then the chroma key and picture pages save. The
 * undo item snapshotted at init is recorded only if some page flagged a change; Cancel restores
 * the pages instead.
 */
using Capture;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for CammeraSettings_Dialog.xaml
    /// </summary>
    public sealed partial class CammeraSettings_Dialog : Window
    {
        /// <summary>
        /// DocId starts at -1, and the camera page is shown until an init method or a tab click
        /// replaces it.
        /// </summary>
        public CammeraSettings_Dialog()
        {
            InitializeComponent();
            DocId = -1;
            SettingsFrame.Content = cameraFrame;//display camera frame defaultly
        }


        /// <summary>
        /// Store the camera undo redo information
        /// </summary>
        private CameraUndoRedoItem tmpUndoRedoItem = null;

        /// <summary>
        /// Each value selects one tab in ContentManage; Picture and Control both display keyFrame
        /// with the picture page inside it.
        /// </summary>
        private enum CameraContent { CaemraFrame, ChromaKey, Picture, Control };

        public int DocId { get; set; }

        /// <summary>
        /// The pages are created once per dialog and reused on every tab switch, so edits survive
        /// switching between tabs.
        /// </summary>
        private CameraSettings_CameraFrame cameraFrame = new CameraSettings_CameraFrame();
        private CameraSettings_ChromaKeyFrame keyFrame = new CameraSettings_ChromaKeyFrame();
        private CameraSettings_Picture PictureSetting = new CameraSettings_Picture();

        private List<CameraSetting> _cameraSettings = new List<CameraSetting>();

        /// <summary>
        /// UpdateCamera sets this when the audio device or the capture parameters changed; OK
        /// combines it with the pages' own flags.
        /// </summary>
        public bool NeedUndoRedo = false;
        /// <summary>
        /// Remembers the last tab shown, so ResetButton_Click knows which section to reset.
        /// </summary>
        private CameraContent _cameraContent = CameraContent.CaemraFrame;

        /// <summary>
        /// The track passed to the chroma key preview and to save/restore; it stays ulong.MaxValue
        /// in add mode.
        /// </summary>
        public ulong _selectedTrackId = ulong.MaxValue;

        private object Framecontent = null;
        /// <summary>
        /// Add mode shows only the camera page, so the other tab buttons and the detect button are
        /// collapsed, and the latency box is widened to 400.
        /// </summary>
        public void AddCameraStyle()
        {
            CameraToggleButton.IsChecked = true;
            ChromaKeyToggleButton.IsChecked = false;
            SettingsFrame.Content = cameraFrame;
            // Set Visibility of buttons.
            ChromaKeyToggleButton.Visibility = Visibility.Collapsed;
            PictureToggleButton.Visibility = Visibility.Collapsed;
            ControlToggleButton.Visibility = Visibility.Collapsed;
            cameraFrame.LatencyCombox.Width = 400;
            cameraFrame.DetectButton.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Initial camera settings page for add camera
        /// </summary>
        private bool _isAddCamera = false;
        /// <summary>
        /// Must run before the dialog is shown to add a camera; it routes OK to AddCamera and
        /// leaves _trackId as last set.
        /// </summary>
        public void AddCamera_Init()
        {
            _isAddCamera = true;
            ContentManage(CameraContent.CaemraFrame);
            AddCameraStyle();
            cameraFrame.Init(_isAddCamera, _trackId);
        }

        /// <summary>
        /// Holds ulong.MaxValue until CameraSetting_Init assigns the edited track.
        /// </summary>
        ulong _trackId = ulong.MaxValue;
        /// <summary>
        /// Edit mode: titles the window with the track's name, loads each page with the track's
        /// data, and snapshots the source item's camera settings before any change. The undo entry
        /// recorded on OK therefore holds the pre-edit state.
        /// </summary>
        public void CameraSetting_Init(ulong trackId)
        {
            _isAddCamera = false;
            _trackId = trackId;
            _selectedTrackId = trackId;
            // Requires the timeline's DataContext to be a SequenceModel; if no track head matches,
            // the title keeps its default.
            SequenceModel model = (TimelineControl._timeLineControl.DataContext as SequenceModel);
            TrackHeadModel head = model.TrackHeadModels.FirstOrDefault(item => item.TrackId == trackId);
            if (head != null)
            {
                Title = string.Format(StringTranslator.GetString("SettingName"), head.TrackName);
                txtTitle.Text = string.Format(StringTranslator.GetString("SettingName"), head.TrackName);
            }
            ChromaKeyToggleButton.Visibility = Visibility.Visible;
            cameraFrame.Init(_isAddCamera, _trackId);
            keyFrame.SetDataContext(_trackId);
            PictureSetting.init(_trackId);
            CameraToggleButton.IsChecked = true;
            ChromaKeyToggleButton.IsChecked = false;
            SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(trackId);
            tmpUndoRedoItem = new CameraUndoRedoItem(CameraActionType.Paramater);
            tmpUndoRedoItem.TrackID = trackId;
            tmpUndoRedoItem.StoreSourceItemCameraSetting(sourceItem);
            if (Framecontent == null)
            {
                SettingsFrame.Content = cameraFrame;
            }
            else //for cancel behavior
            {
                SettingsFrame.Content = Framecontent;
            }
            // Ends on the camera tab: every other toggle is unchecked, the preview's chroma key is
            // closed and Reset is hidden.
            ContentManage(CameraContent.CaemraFrame);


        }

        /// <summary>
        /// NumberStyles.None accepts only digits, with no sign, decimal point or whitespace. So
        /// "30" gives 30, while "-1", "2.5" or " 30" return defaultValue.
        /// </summary>
        private double String2Double(string value, double defaultValue)
        {
            double result = 0.0;

            if (double.TryParse(value, System.Globalization.NumberStyles.None, CultureInfo.CurrentCulture.NumberFormat, out result))
                return result;
            else
                return defaultValue;
        }

        /// <summary>
        /// Same digits-only rule as String2Double: "1080" gives 1080, and "+5" or "" return
        /// defaultValue.
        /// </summary>
        private int String2Int(string value, int defaultValue)
        {
            int result = 0;

            if (int.TryParse(value, System.Globalization.NumberStyles.None, CultureInfo.CurrentCulture.NumberFormat, out result))
                return result;
            else
                return defaultValue;
        }
        /// <summary>
        /// Splits at the first lowercase 'x': "1920x1080" has nIndex 4, giving width 1920 and
        /// height 1080. Null leaves both refs unchanged, and a non-digit part becomes 0. The string
        /// is expected to contain an 'x'.
        /// </summary>
        private void ParseResolution(string res, ref int width, ref int height)
        {
            if (res == null)
                return;

            int nIndex = res.IndexOf("x");

            width = String2Int(res.Substring(0, nIndex), 0);
            height = String2Int(res.Substring(nIndex + 1, res.Length - nIndex - 1), 0);
        }
        /// <summary>
        /// Applies edit-mode changes by comparing the camera page's current selection against its
        /// SettingBackup. An audio device change reconnects audio. A parameter change deletes and
        /// recreates the video capture, applies the new settings and restarts the preview. Either
        /// change sets NeedUndoRedo.
        /// </summary>
        private void UpdateCamera()
        {
            /*
            *  Update Camera source.
            */
            CameraSetting info = new CameraSetting();

            cameraFrame.GetSelection(ref info);

            // Without a selected video device, nothing is applied.
            if (info.VideoDeviceInfo == null)
                return;

            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_trackId);

            // The source's audio info is replaced only when an audio device is selected.
            if (info.AudioDeviceInfo != null)
                source.AudioInfo = new Capture.DeviceInfo(info.AudioDeviceInfo.Serial, info.AudioDeviceInfo.Name, info.AudioDeviceInfo.Id, DeviceStatus.WaitForConnect, SourceType.Audio);

            CameraSetting backup = cameraFrame.SettingBackup;

            //Need Undo/Redo
            if (info.AudioDeviceInfo.Id != backup.AudioDeviceInfo.Id)
            {
                NeedUndoRedo = true;

                //Apply Change
                if (info.AudioDeviceInfo.Id != CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE)
                {
                    CaptureManager.Connect(source.AudioInfo.ID);
                }
            }

            // Diff compares resolution, encoding, frame rate, latency and anti, not the device
            // itself.
            if (info.Diff(backup))
            {
                // The settings are applied between CreateCamera and Connect, so the recreated
                // capture starts with them.
                CaptureManager.Delete(source.VideoInfo.ID, 0, source.Hwnd);
                CaptureManager.CreateCamera(source.VideoInfo.ID);

                int width = 0, height = 0;
                ParseResolution(info.Resolution, ref width, ref height);
                CaptureManager.SetResolution(info.VideoDeviceInfo.Id, width, height);
                CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.SourceAttributes_CommonFrameRate, (double)info.FrameRate, true);
                // Only an exact "AVC" selects CodecType.AVC; any other string selects MPEGSS.
                CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.CaptureEngine_PSNoCache, info.Encode == "AVC" ? CodecType.AVC : CodecType.MPEGSS, true);
                // The engine level is Anti + 1 (Anti 0 gives level 1), and latency is multiplied
                // by 30 (2 gives 60).
                CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.CaptureEngine_KeyIdentifyLevel, info.Anti + 1);
                CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.RenderEngine_Latency, info.Latency * 30);

                CaptureManager.Connect(source.VideoInfo.ID, IntPtr.Zero, source.Hwnd);
                CaptureManager.Preview(source.VideoInfo.ID);

                // Marks the chroma key page with bIsNewCamera because the capture was recreated.
                keyFrame.bIsNewCamera = true;

                NeedUndoRedo = true;
            }
        }


        /// <summary>
        /// Adds a camera track, and does nothing when no video device is selected or the device is
        /// already in the library. Resolution, frame rate and encoding are set on the device first.
        /// Then a camera track is added to the main window's document and the source item is
        /// registered with both devices. Key level and latency follow, and last an Add undo item is
        /// pushed. An audio device must be selected.
        /// </summary>
        private void AddCamera()
        {
            CameraSetting info = new CameraSetting();

            cameraFrame.GetSelection(ref info);

            if (info.VideoDeviceInfo == null)
                return;

            if (LibraryControl._libraryControl.IsCameraAdded(info.VideoDeviceInfo.Id))
                return;

            int width = 0, height = 0;
            ParseResolution(info.Resolution, ref width, ref height);
            CaptureManager.SetResolution(info.VideoDeviceInfo.Id, width, height);
            CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.SourceAttributes_CommonFrameRate, (double)info.FrameRate, true);
            CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.CaptureEngine_PSNoCache, info.Encode == "AVC" ? CodecType.AVC : CodecType.MPEGSS, true);

            // The new track id keys both the source item and the undo item.
            ulong trackID = DocumentActions.AddTrack(MainWindow._mainWindow.DocId, Track.TrackType.Camera);

            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);

            LibraryControl._libraryControl.AddSourceItem(trackID,
                new Capture.DeviceInfo(info.VideoDeviceInfo.Serial, info.VideoDeviceInfo.Name, info.VideoDeviceInfo.Id, DeviceStatus.WaitForConnect, SourceType.Video),
                new Capture.DeviceInfo(info.AudioDeviceInfo.Serial, info.AudioDeviceInfo.Name, info.AudioDeviceInfo.Id, DeviceStatus.WaitForConnect, SourceType.Audio));

            CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.CaptureEngine_KeyIdentifyLevel, info.Anti + 1);
            CaptureManager.SetProperty(info.VideoDeviceInfo.Id, PropertyID.RenderEngine_Latency, info.Latency * 30);

            CameraUndoRedoItem tmpItem = new CameraUndoRedoItem(CameraActionType.Add);
            tmpItem.TrackID = trackID;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(tmpItem, true);
        }


        /// <summary>
        /// Applies the camera page first. The chroma key and picture pages save only when their tab
        /// button is visible, which CameraSetting_Init ensures and AddCameraStyle prevents. The
        /// undo item is recorded only in edit mode, because AddCamera records its own.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs args)
        {
            Mouse.OverrideCursor = null;

            if (_isAddCamera)
                AddCamera();
            else
                UpdateCamera();


            if (ChromaKeyToggleButton.Visibility == System.Windows.Visibility.Visible)
            {
                // The preview's chroma key display is closed before the chroma key changes are
                // saved.
                PreviewControl._previewControl.ChromaKeyClose(ulong.MaxValue);

                keyFrame.SaveChromaKeyChange(_selectedTrackId);

                PictureSetting.ApplySettingToSource();
            }



            Close();

            // Still runs after Close(), since Close does not end this method; the snapshot is then
            // dropped.
            if (!_isAddCamera && (NeedUndoRedo || keyFrame.NeedUndoRedo || PictureSetting.NeedUndoRedo))
            {
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(tmpUndoRedoItem, true);
            }
            tmpUndoRedoItem = null;
        }

        /// <summary>
        /// Nothing on the camera page has been applied yet, so only the chroma key and picture
        /// pages need restoring. Clearing the snapshot means no undo entry is recorded.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs args)
        {
            Mouse.OverrideCursor = null;

            if (ChromaKeyToggleButton.Visibility == System.Windows.Visibility.Visible)
            {

                //Restore settings if canceled.
                keyFrame.NoApplyChange(_selectedTrackId);
                PreviewControl._previewControl.ChromaKeyClose(ulong.MaxValue);

                PictureSetting.RestoreSetting();
            }

            Close();
            tmpUndoRedoItem = null;
        }

        private void Camera_Settings_Click(object sender, RoutedEventArgs e)
        {
            ContentManage(CameraContent.CaemraFrame);
        }

        private void ChomaKey_Settings_Click(object sender, RoutedEventArgs e)
        {
            ContentManage(CameraContent.ChromaKey);
        }
        private void PictureToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ContentManage(CameraContent.Picture);
        }

        private void ControlToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ContentManage(CameraContent.Control);
        }

        /// <summary>
        /// Every child of ToggleButtonParent is cast to ToggleButton and unchecked before the
        /// chosen one is checked. The camera tab hides the preview's chroma key and Reset. The
        /// other three tabs show the chroma key preview for _selectedTrackId. Picture and Control
        /// differ only in which of PictureItemControl or ControlItemControl is visible.
        /// </summary>
        private void ContentManage(CameraContent content)
        {
            switch (content)
            {
                case CameraContent.CaemraFrame:
                    foreach (System.Windows.Controls.Primitives.ToggleButton item in ToggleButtonParent.Children)
                    {
                        item.IsChecked = false;
                    }
                    SettingsFrame.Content = cameraFrame;
                    PreviewControl._previewControl.ChromaKeyClose(ulong.MaxValue);
                    ResetButton.Visibility = Visibility.Collapsed;

                    CameraToggleButton.IsChecked = true;
                    break;
                case CameraContent.ChromaKey:
                    foreach (System.Windows.Controls.Primitives.ToggleButton item in ToggleButtonParent.Children)
                    {
                        item.IsChecked = false;
                    }
                    SettingsFrame.Content = keyFrame;
                    PreviewControl._previewControl.ChromaKeyShow(_selectedTrackId);
                    ChromaKeyToggleButton.IsChecked = true;
                    ResetButton.Visibility = Visibility.Collapsed;
                    keyFrame.ChromaKeyContent.Visibility = Visibility.Visible;
                    keyFrame.PictureContent.Visibility = Visibility.Collapsed;
                    break;
                case CameraContent.Picture:
                    foreach (System.Windows.Controls.Primitives.ToggleButton item in ToggleButtonParent.Children)
                    {
                        item.IsChecked = false;
                    }
                    // Keep the content visibility for picture and control alive.
                    SettingsFrame.Content = keyFrame;
                    PreviewControl._previewControl.ChromaKeyShow(_selectedTrackId);
                    PictureToggleButton.IsChecked = true;
                    ResetButton.Visibility = Visibility.Visible;

                    // update content settings.
                    {
                        keyFrame.ChromaKeyContent.Visibility = Visibility.Collapsed;
                        keyFrame.PictureContent.Visibility = Visibility.Visible;
                        keyFrame.PictureContent.Content = PictureSetting;
                        PictureSetting.PictureItemControl.Visibility = Visibility.Visible;
                        PictureSetting.ControlItemControl.Visibility = Visibility.Collapsed;
                    }
                    break;

                case CameraContent.Control:
                    foreach (System.Windows.Controls.Primitives.ToggleButton item in ToggleButtonParent.Children)
                    {
                        item.IsChecked = false;
                    }
                    // Keep the content visibility for picture and control alive.
                    SettingsFrame.Content = keyFrame;
                    PreviewControl._previewControl.ChromaKeyShow(_selectedTrackId);
                    ControlToggleButton.IsChecked = true;
                    ResetButton.Visibility = Visibility.Visible;

                    // update content settings.
                    {
                        keyFrame.ChromaKeyContent.Visibility = Visibility.Collapsed;
                        keyFrame.PictureContent.Visibility = Visibility.Visible;
                        keyFrame.PictureContent.Content = PictureSetting;
                        PictureSetting.PictureItemControl.Visibility = Visibility.Collapsed;
                        PictureSetting.ControlItemControl.Visibility = Visibility.Visible;
                    }
                    break;
            }

            // These steps run on every switch, so leaving a tab always turns off the color picker
            // and the transparent frame.
            _cameraContent = content;
            Mouse.OverrideCursor = null;
            keyFrame.isColorPicker = false;
            keyFrame.SetTransparentFrame(false);
        }

        /// <summary>
        /// Fits the dialog to its screen's working area. TransformFromDevice's M11 and M22 convert
        /// screen pixels to WPF units. If the dialog is too tall, its height is clamped and its
        /// width is scaled by 1260/752. At 125% scale with a 1040-pixel area, dy is 0.8, the height
        /// becomes 832 and the width about 1394. The handler also disables recording while the
        /// dialog is open and shows the black background unless the chroma key tab is checked.
        /// </summary>
        private void ContentDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = (this as Window);
            PresentationSource source = System.Windows.PresentationSource.FromVisual(window);
            System.Windows.Media.Matrix m = source.CompositionTarget.TransformFromDevice;
            double dx = m.M11, dy = m.M22;

            IntPtr handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(handle);

            if (this.Height > screen.WorkingArea.Height * dy)
            {
                this.Height = screen.WorkingArea.Height * dy;
                this.Width = this.Height / 752 * 1260; //Width>1260 for Simplified Chinese
            }

            // Centers the window within the working area after any resize, using the same scale
            // factors.
            this.Top = screen.WorkingArea.Top * dy + (screen.WorkingArea.Height * dy - this.Height) * 0.5;
            this.Left = screen.WorkingArea.Left * dx + (screen.WorkingArea.Width * dx - this.Width) * 0.5;

            if (PreviewControl._previewControl.GetStartRecordButtonState())
            {
                PreviewControl._previewControl.StartRecordingButton.IsEnabled = false;
            }

            if (ChromaKeyToggleButton.IsChecked == true)
            {

            }
            else
            {
                CameraToggleButton.IsChecked = true;
                System.Windows.VisualStateManager.GoToState(CameraToggleButton, "Pressed", false);
                MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Dragging with the left button moves the borderless window; marking the event handled
        /// keeps it from bubbling further.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            if (e.LeftButton == MouseButtonState.Pressed)//edited for rendering error
                DragMove();
        }

        /// <summary>
        /// Undoes what Loaded set up: clears the cursor override, refreshes the record button and
        /// hides the black background.
        /// </summary>
        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;

            PreviewControl._previewControl.UpdateStartRecordButton();
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Reset acts only on the Picture or Control tab, the only tabs where ContentManage shows
        /// it.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (_cameraContent == CameraContent.Picture)
            {
                PictureSetting.ResetPictureSettings();
            }
            else if (_cameraContent == CameraContent.Control)
            {
                PictureSetting.ResetControlSettings();
            }
        }
    }
}
