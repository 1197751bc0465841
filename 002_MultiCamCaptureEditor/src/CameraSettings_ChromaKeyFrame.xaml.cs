/*
 * Edits the chroma-key settings of one timeline track's camera and pushes every change to the
 * capture layer as it happens. UserControl_Loaded copies the track's stored setting into a working
 * copy (_chromaSetting) and a snapshot (_oldChromaSetting), then builds a live preview. Sliders,
 * text boxes, check boxes, the color dialog, the screen color picker and the background chooser
 * all edit the working copy and then call OnChromaKeyChangeAsync. That method packs the working
 * copy and the camera's resolution into a ChromaKeyInfo for CaptureManager.SetChromaKey.
 * SetDataContext must run before Loaded to select the track; SaveChromaKeyChange commits the
 * working copy to the track and NoApplyChange reverts it to the snapshot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Capture;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// CameraSettings_ChromaKeyFrame.xaml 的交互逻辑
    /// </summary>
    
    
    public sealed partial class CameraSettings_ChromaKeyFrame : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Points to the most recently constructed instance, since the constructor overwrites it
        /// every time.
        /// </summary>
        public static CameraSettings_ChromaKeyFrame _cameraSettings_ChromaKey;
        private FrameData imageSource;
        /// <summary>
        /// Backing fields for the Transparency, Softness and ColorTolerance properties. They are
        /// separate from the same-named values in _chromaSetting, which the slider handlers write.
        /// </summary>
        private double _colorTolerance;
        private double _softness;
        private double _transparency;

        public CameraSettings_ChromaKeyFrame()
        {
            InitializeComponent();
            // Registered on the whole control so that a click anywhere inside it can complete or
            // cancel a screen color pick. This overload does not receive events already marked
            // handled.
            this.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(This_PointerPressed));
            _cameraSettings_ChromaKey = this;
            // Lets XAML bindings such as ChooseColor, IsApply and IsTransparentBack resolve
            // against this control.
            this.DataContext = this;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// True while a screen color pick is in progress. ColorStart_Click sets it, and it is
        /// cleared by the next click handled in This_PointerPressed or
        /// TransparentFrame_MouseLeftButtonDown.
        /// </summary>
        public bool isColorPicker = false;
        /// <summary>
        /// Reads one pixel from a device context as a COLORREF, laid out as 0x00BBGGRR. Here it is
        /// used with the whole-screen context returned by GetWindowDC(IntPtr.Zero).
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern UInt32 GetPixel(IntPtr hdc, Int32 nXPos, Int32 nYPos);

        [DllImport("User32.dll")]
        static extern IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("User32.dll")]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Mirrors the Win32 POINT layout of two 32-bit integers so that GetCursorPos can fill it
        /// with screen-pixel coordinates.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;
            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);


        /// <summary>
        /// Key color shown in the UI, white by default. The setter only raises a notification;
        /// callers update _chromaSetting.Color themselves.
        /// </summary>
        private Color _chooseColor = Colors.White;
        public Color ChooseColor
        {
            get
            {
                return _chooseColor;
            }
            set
            {
                _chooseColor = value;
                OnPropertyChanged("ChooseColor");
            }
        }


        /// <summary>
        /// ulong.MaxValue means no track is selected, and the public entry points return early on
        /// it.
        /// </summary>
        private ulong _selectTrackId = ulong.MaxValue;
        /// <summary>
        /// Working copy that all editors change. _oldChromaSetting is the snapshot taken on load
        /// and is used to revert and to detect differences on save.
        /// </summary>
        private Track.ChromaKeySetting _chromaSetting = new Track.ChromaKeySetting(false);
        private Track.ChromaKeySetting _oldChromaSetting = new Track.ChromaKeySetting(false);
        /// <summary>
        /// Last background image loaded, kept so it can be shown again when the
        /// transparent-background option is turned off.
        /// </summary>
        BitmapImage _background = null;
        BitmapImage colorPickUser = null;

        /// <summary>
        /// Reads and writes the working copy directly. Pushing the change to capture is left to the
        /// click handlers, which call OnChromaKeyChangeAsync.
        /// </summary>
        public bool IsApply
        {
            get
            {
                return _chromaSetting.Apply;
            }

            set
            {
                _chromaSetting.Apply = value;
                OnPropertyChanged("IsApply");
            }
        
        }

        public bool IsInvertKey
        {
            get
            {
                return _chromaSetting.IsInvertKey;
            }

            set
            {
                _chromaSetting.IsInvertKey = value;
                OnPropertyChanged("IsInvertKey");

            }
        }

        /// <summary>
        /// The comparison uses the raw value but the stored value is rounded by Convert.ToInt32,
        /// which rounds halves to even. Setting 2.5 stores 2, so a later set of 2.5 still compares
        /// unequal and raises the notification again.
        /// </summary>
        public double Transparency
        {
            get { return _transparency; }
            set
            {
                if (value != _transparency)
                {
                    _transparency = Convert.ToInt32(value);
                    OnPropertyChanged("Transparency");
                }
            }

        }

        public double Softness
        {
            get { return _softness; }
            set
            {
                if (value != _softness)
                {
                    _softness = (Convert.ToInt32(value));
                    OnPropertyChanged("Softness");
                }
            }
        }
        public double ColorTolerance
        {
            get { return _colorTolerance; }
            set
            {
                if (value != _colorTolerance)
                {
                    _colorTolerance = (Convert.ToInt32(value));
                    OnPropertyChanged("ColorTolerance");
                }
            }
        }

        public bool IsTransparentBack
        {
            get
            {
                return _chromaSetting.IsTransparentBack;
            }

            set
            {
                _chromaSetting.IsTransparentBack = value;
                OnPropertyChanged("IsTransparentBack");
            }
        }
        /// <summary>
        /// Set true only at the end of UserControl_Loaded. Until then OnChromaKeyChangeAsync does
        /// nothing unless bIsNewCamera is set, so slider events fired while values are loaded do
        /// not reach capture.
        /// </summary>
        private bool _bIsInitialized = false;
        public bool bIsNewCamera = false;
        /// <summary>
        /// Records the track and loads its stored values into the sliders. Each slider change runs
        /// its ValueChanged handler, which also writes the value into _chromaSetting and the
        /// matching text box.
        /// </summary>
        public void SetDataContext(ulong trackId)
        {

            if (trackId == ulong.MaxValue)
            {
                return;
            }
            _selectTrackId = trackId;
            SequenceModel model = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document doc = DocumentManager.GetDocument(model.DocID);
            Track track = doc.Sequence.GetTrack(trackId);
            Color_Tolerance_Slider.Value = track.ChromaSetting.ColorTolerance;
            Softness_Slider.Value = track.ChromaSetting.Softness;
            Transparence_Slider.Value = track.ChromaSetting.Transparency;
        }
        /// <summary>
        /// Resets the key color to white. In the color array, index 0 holds alpha and indexes 1 to
        /// 3 hold R, G and B; alpha is left untouched here.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            ChooseColor = System.Windows.Media.Colors.White;
            _chromaSetting.Color[1] = 255;
            _chromaSetting.Color[2] = 255;
            _chromaSetting.Color[3] = 255;
            OnChromaKeyChangeAsync(false);
        }

        /// <summary>
        /// Starts a screen color pick. Mouse.OverrideCursor applies across the whole application,
        /// so the prohibited-dropper cursor shows everywhere until the preview's MouseEnter
        /// switches it to the dropper. The TransparentFrame overlay is shown while picking.
        /// </summary>
        private void ColorStart_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Resources.StreamResourceInfo stream = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/prohibitdropper.cur"));
            Mouse.OverrideCursor = new System.Windows.Input.Cursor(stream.Stream);
            colorPickUserGet = true;
            isColorPicker = true;
            SetTransparentFrame(true);
        }

        /// <summary>
        /// Completes a pick. A click outside the 640×360 preview area cancels it without changing
        /// the color. A click inside reads the screen pixel under the cursor and makes it the key
        /// color with full alpha.
        /// </summary>
        private void This_PointerPressed(object sender, MouseButtonEventArgs e)
        {
            if (!isColorPicker)
                return;

            // The screen context is taken before the bounds check, so both the cancel path and the
            // success path must release it.
            IntPtr hdc = GetWindowDC(IntPtr.Zero);
            POINT sendpoint = new POINT(0, 0);
            GetCursorPos(out sendpoint);
            Mouse.OverrideCursor = null;
            
            // This preview-relative position is used only for the bounds check. The pixel itself
            // is read at the screen coordinates from GetCursorPos, because GetPixel on the screen
            // context works in screen pixels.
            Point Mouseposition = e.GetPosition(this.ChromaKeyPreview);
            if (Mouseposition.X > 640 || Mouseposition.X < 0 || Mouseposition.Y > 360 || Mouseposition.Y < 0)
            {
                ReleaseDC(IntPtr.Zero, hdc);
                isColorPicker = false;
                SetTransparentFrame(false);
                colorPickUserGet = false;
                // Marking the event handled stops the click from bubbling further once the pick
                // has been cancelled.
                e.Handled = true;
                return;
            }
            uint pixel = GetPixel(hdc, sendpoint.X, sendpoint.Y);
            ReleaseDC(IntPtr.Zero, hdc);
            // Unpacks the COLORREF, whose low byte is red. For example, 0x00336699 gives R=0x99,
            // G=0x66 and B=0x33.
            byte R = (byte)((pixel & 0x000000FF));
            byte G = (byte)((pixel & 0x0000FF00) >> 8);
            byte B = (byte)((pixel & 0x00FF0000) >> 16);
            this._chromaSetting.Color = new byte[] { 255, R, G, B };

            ChooseColor = Color.FromArgb(0xFF, R, G, B);
            OnChromaKeyChangeAsync(false);
            SetTransparentFrame(false);
            isColorPicker = false;
            colorPickUserGet = false;
            e.Handled = true;
        }
        public ulong GetTrackId()
        {
            return _selectTrackId;
        }

        /// <summary>
        /// When a track is selected, takes two separate copies of its setting so that edits never
        /// touch the snapshot. It then creates a preview camera sized to ChromaKeyPreview; the
        /// camera is static, so UpdatePreview always feeds the latest one. A track whose chroma key
        /// was never initialized starts with Apply turned on.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (_selectTrackId != ulong.MaxValue)
            {
                SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                Document document = DocumentManager.GetDocument(sequenceModel.DocID);
                int trackIndex = document.Sequence.GetTrackIndex(_selectTrackId);
                Track track = document.Sequence.GetTrack(trackIndex);
                _chromaSetting.Copy(track.ChromaSetting);
                _oldChromaSetting.Copy(track.ChromaSetting);
                camera = new PreviewCamera(false);
                camera.TrackId = _selectTrackId;
                camera.Height = ChromaKeyPreview.Height;
                camera.Width = ChromaKeyPreview.Width;
                camera.Visibility = System.Windows.Visibility.Visible;
                ChromaKeyPreview.Children.Add(camera);
                if (!track.IsChromakeyInitialized)
                {
                    IsApply = true;
                }
                else
                {
                    IsApply = _chromaSetting.Apply;
                }

            }

            // Writing the sliders fires their ValueChanged handlers, which store the same values
            // back into _chromaSetting and fill the text boxes.
            Color_Tolerance_Slider.Value = _chromaSetting.ColorTolerance;
            Softness_Slider.Value = _chromaSetting.Softness;
            Transparence_Slider.Value = _chromaSetting.Transparency;
            IsTransparentBack = _chromaSetting.IsTransparentBack;

            if (_chromaSetting.FullFileName != null)
            {
                _background = new BitmapImage();
                _background.BeginInit();
                // FullFileName is used as a URI, so it must be an absolute path or URI for this to
                // load.
                _background.UriSource = new Uri(_chromaSetting.FullFileName);
                _background.EndInit();
            }
            // The background stays loaded in _background even when hidden, so turning transparency
            // off can show it again without reloading.
            LoadedImage.Source = IsTransparentBack ? null : _background;

            IsInvertKey = _chromaSetting.IsInvertKey;
            ChooseColor = Color.FromArgb(_chromaSetting.Color[0], _chromaSetting.Color[1], _chromaSetting.Color[2], _chromaSetting.Color[3]);
            OnChromaKeyChangeAsync(false);
            _bIsInitialized = true;
        }

        /// <summary>
        /// Lets the user pick a background image. Both the preview and _background use the opened
        /// file stream, and the path is stored in the setting so that Loaded and capture can reload
        /// it.
        /// </summary>
        private void BackgroundChoose_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Stream myStream = null;
            string FullName = null;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image files(*.jpg,*.png,*.jpeg,*.bmp,*.gif,*.tiff,*.ico)|*.jpg;*.png;*.jpeg;*.bmp;*.gif;*.tiff;*.ico";
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == true)
            {
                myStream = openFileDialog.OpenFile();
                if (myStream == null)
                    return;
                FullName = openFileDialog.FileName;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = myStream;
                bitmapImage.EndInit();
                LoadedImage.Source = bitmapImage;
                _background = bitmapImage;
                _chromaSetting.FullFileName = FullName;
                // This is the only editor call that passes true, which sets UpdateImage on the
                // ChromaKeyInfo sent to capture.
                OnChromaKeyChangeAsync(true);
            }
        }

        /// <summary>
        /// Builds a ChromaKeyInfo from the working copy and sends it to the capture device of the
        /// selected track. The method contains no await, so it runs synchronously despite being
        /// async void.
        /// </summary>
        private async void OnChromaKeyChangeAsync(bool UpdateBack = false)
        {
            if (!_bIsInitialized && !bIsNewCamera)
                return;
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            Track track = document.Sequence.GetTrack(document.Sequence.GetTrackIndex(_selectTrackId));
            string driveId = track.VideoInfo.Id;
            ChromaKeyInfo chromaKeyInfo = new ChromaKeyInfo();
            chromaKeyInfo.Apply = _chromaSetting.Apply;
            chromaKeyInfo.ColorTolerance = _chromaSetting.ColorTolerance;
            int width = 0, height = 0;
            // The camera's actual resolution is queried on every change and also stored in the
            // working copy, so a saved setting carries the resolution it was made with.
            CaptureManager.GetResolution(driveId, ref width, ref height);
            chromaKeyInfo.CameraActHeight = height;
            chromaKeyInfo.CameraActWidth = width;
            _chromaSetting.CameraActHeight = height;
            _chromaSetting.CameraActWidth = width;
            chromaKeyInfo.FullFileName = _chromaSetting.FullFileName;
            chromaKeyInfo.Transparency = _chromaSetting.Transparency;
            chromaKeyInfo.IsTransparentBack = _chromaSetting.IsTransparentBack;
            chromaKeyInfo.IsInvertKey = _chromaSetting.IsInvertKey;
            chromaKeyInfo.Softness = _chromaSetting.Softness;
            // With no color array nothing is sent. Only indexes 1 to 3 (R, G, B) are sent; alpha
            // at index 0 is not.
            if (_chromaSetting.Color == null)
            {
                return;
            }
            chromaKeyInfo.R = _chromaSetting.Color[1];
            chromaKeyInfo.G = _chromaSetting.Color[2];
            chromaKeyInfo.B = _chromaSetting.Color[3];
            chromaKeyInfo.UpdateImage = UpdateBack;
            CaptureManager.SetChromaKey(chromaKeyInfo, driveId);
        }

        /// <summary>
        /// Commits edits to the track. If the control was never loaded, it acts only for a new
        /// camera whose track already has an initialized setting, and then copies the track's
        /// setting into the working copy instead of writing to the track. In both cases the
        /// document-changed notification and a push with UpdateImage set follow.
        /// </summary>
        public void SaveChromaKeyChange(ulong trackId)
        {
            if (trackId == ulong.MaxValue)
            {
                return;
            }
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            Track track = document.Sequence.GetTrack(trackId);
            if (!_bIsInitialized)
            {
                if (!bIsNewCamera || !track.IsChromakeyInitialized)
                {
                    return;
                }
                _chromaSetting.Copy(track.ChromaSetting);
            }
            else
            {
                // The track receives a fresh copy rather than _chromaSetting itself, so later
                // edits in this control cannot change the stored setting.
                Track.ChromaKeySetting newSetting = new Track.ChromaKeySetting(false);
                newSetting.Copy(_chromaSetting);

                track.ChromaSetting = newSetting;
                track.IsChromakeyInitialized = true;
                if (track.ChromaSetting.Diff(_oldChromaSetting))
                {
                    // This is the only place NeedUndoRedo is set to true; this control never sets
                    // it back to false.
                    NeedUndoRedo = true;
                }
            }
            sequenceModel.OnDocumentChanged(null, null);
            OnChromaKeyChangeAsync(true);
        }
        public bool NeedUndoRedo = false;
        /// <summary>
        /// Reverts the track to the snapshot taken on load and re-sends it to capture. It does
        /// nothing if the control was never loaded.
        /// </summary>
        public void NoApplyChange(ulong trackId)
        {
            if (trackId == ulong.MaxValue)
            {
                return;
            }
            if (!_bIsInitialized)
                return;
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            Track track = document.Sequence.GetTrack(trackId);
            track.ChromaSetting.Copy(_oldChromaSetting);
            // After this assignment the working copy and the snapshot are the same object.
            _chromaSetting = _oldChromaSetting;
            OnChromaKeyChangeAsync(true);
        }
        /// <summary>
        /// Ignored until the control is loaded. The background chooser is disabled while the
        /// background is transparent, and the image is hidden the same way Loaded does it.
        /// </summary>
        private void BackgroundComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            BackgroundChoose.IsEnabled = !IsTransparentBack;
            LoadedImage.Source =  IsTransparentBack ? null : _background;
            OnChromaKeyChangeAsync(false);
        }

        public async void OnCameraResolutionChangeAsync()
        {
        }

        /// <summary>
        /// Keeps the text box in the range 0 to 100 and drives the slider. Changing Text here fires
        /// this handler again, so typing "150" becomes "100", and the re-entered call pushes 100 to
        /// the slider. Text that does not parse as an integer leaves the slider unchanged. The
        /// caret is moved to the end because replacing Text resets it.
        /// </summary>
        private void Transparence_TextBox_Changing(object sender, TextChangedEventArgs e)
        {
            if (Transparence_TextBox.Text == "")
            {
                Transparence_TextBox.Text = "0";
            }
            int data;
            bool ret = int.TryParse(Transparence_TextBox.Text, out data);
            if (ret)
            {
                if (data > 100)
                {
                    Transparence_TextBox.Text = "100";
                    Transparence_TextBox.SelectionStart = Transparence_TextBox.Text.Length;
                    return;
                }
                if (data < 0)
                {
                    Transparence_TextBox.Text = "0";
                    Transparence_TextBox.SelectionStart = Transparence_TextBox.Text.Length;
                    return;
                }
                // Normalizes input such as "00" to "0".
                if(data == 0)
                {
                    Transparence_TextBox.Text = "0";
                }
                Transparence_Slider.Value = data;
            }
            Transparence_TextBox.SelectionStart = Transparence_TextBox.Text.Length;
        }

        /// <summary>
        /// Same rules as Transparence_TextBox_Changing, applied to the color tolerance box and
        /// slider.
        /// </summary>
        private void Color_Tolerance_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Color_Tolerance_TextBox.Text == "")
            {
                Color_Tolerance_TextBox.Text = "0";
            }
            int data;
            bool ret = int.TryParse(Color_Tolerance_TextBox.Text, out data);
            if (ret )
            {
                if (data > 100)
                {
                    Color_Tolerance_TextBox.Text = "100";
                    Color_Tolerance_TextBox.SelectionStart = Color_Tolerance_TextBox.Text.Length;
                    return;
                }
                if (data < 0)
                {
                    Color_Tolerance_TextBox.Text = "0";
                    Color_Tolerance_TextBox.SelectionStart = Color_Tolerance_TextBox.Text.Length;
                    return;
                }
                if(data == 0)
                {
                    Color_Tolerance_TextBox.Text = "0";
                }
                Color_Tolerance_Slider.Value = data;
            }
            Color_Tolerance_TextBox.SelectionStart = Color_Tolerance_TextBox.Text.Length;
        }

        /// <summary>
        /// Same rules as Transparence_TextBox_Changing, applied to the softness box and slider.
        /// </summary>
        private void Softness_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Softness_TextBox.Text == "")
            {
                Softness_TextBox.Text = "0";
            }
            int data;
            bool ret = int.TryParse(Softness_TextBox.Text, out data);
            if (ret)
            {
                if (data > 100)
                {
                    Softness_TextBox.Text = "100";
                    Softness_TextBox.SelectionStart = Softness_TextBox.Text.Length;
                    return;
                }
                if (data < 0)
                {
                    Softness_TextBox.Text = "0";
                    Softness_TextBox.SelectionStart = Softness_TextBox.Text.Length;
                    return;
                }
                if(data == 0)
                {
                    Softness_TextBox.Text = "0";
                }
                Softness_Slider.Value = data;
            }
            Softness_TextBox.SelectionStart = Softness_TextBox.Text.Length;
        }
        /*==============sliders ===============*/

        private void Softness_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The text is cut to five characters, so 33.3333 shows as "33.33". That text fails
            // int.TryParse in the TextChanged handler and does not move the slider back. A whole
            // number such as 40 parses and sets the slider to the value it already has, so the
            // loop stops there.
            string val = Softness_Slider.Value.ToString();
            if (val.Length > 5) val = val.Substring(0, 5);
            Softness_TextBox.Text = val;
            _chromaSetting.Softness = Softness_Slider.Value;
            OnChromaKeyChangeAsync(false);
        }

        private void Transparence_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same text sync and push as the softness slider, for transparency.
            string val = Transparence_Slider.Value.ToString();
            if (val.Length > 5) val = val.Substring(0, 5);
            Transparence_TextBox.Text = val;
            _chromaSetting.Transparency = Transparence_Slider.Value;
            OnChromaKeyChangeAsync(false);
        }

        private void Color_Tolerance_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same text sync and push as the softness slider, for color tolerance.
            string val = Color_Tolerance_Slider.Value.ToString();
            if (val.Length > 5) val = val.Substring(0, 5);
            Color_Tolerance_TextBox.Text = val;
            _chromaSetting.ColorTolerance = Color_Tolerance_Slider.Value;
            OnChromaKeyChangeAsync(false);
        }


        // Capture related
        private static PreviewCamera camera = null;
        /// <summary>
        /// Forwards a captured frame to the preview camera. Frames are dropped when they are null
        /// or when Loaded has not created a camera yet.
        /// </summary>
        public void UpdatePreview(FrameData framedata)
        {
            if (framedata != null)
            {
                if (camera != null)
                {
                    camera.UpdateIopBitmap(framedata);
                    camera.IsBlack = false;
                }
            }
        }


        /// <summary>
        /// Re-sends the current working copy after a check box click.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            OnChromaKeyChangeAsync(false);
        }

        /// <summary>
        /// While picking, shows the dropper cursor over the preview and the prohibited cursor
        /// outside it.
        /// </summary>
        private void ChromaKeyPreview_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isColorPicker)
            {
                System.Windows.Resources.StreamResourceInfo stream = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/dropper.cur"));
                Mouse.OverrideCursor = new System.Windows.Input.Cursor(stream.Stream);
            }
        }

        private void ChromaKeyPreview_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isColorPicker)
            {
                System.Windows.Resources.StreamResourceInfo stream = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/prohibitdropper.cur"));
                Mouse.OverrideCursor = new System.Windows.Input.Cursor(stream.Stream);
            }
        }

        private void Invert_Click(object sender, RoutedEventArgs e)
        {
            OnChromaKeyChangeAsync(false);
        }
        /// <summary>
        /// On leaving a box, replaces its text with the slider's full value, discarding partial or
        /// invalid input. Any box other than the tolerance and softness boxes is treated as the
        /// transparency box. It also clears the MainWindow text-input flag that TextBox_GotFocus
        /// set.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if(textBox.Name.Equals("Color_Tolerance_TextBox"))
            {
                textBox.Text = Color_Tolerance_Slider.Value.ToString();
            }
            else if(textBox.Name.Equals("Softness_TextBox"))
            {
                textBox.Text = Softness_Slider.Value.ToString();
            }
            else
            {
                textBox.Text = Transparence_Slider.Value.ToString();
            }
            MainWindow._mainWindow.IsTextInput = false;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {            
            MainWindow._mainWindow.IsTextInput = true;            
        }
        private bool colorPickUserGet = false;
        #region ColorControl

        /// <summary>
        /// Opens the color dialog starting from the current color. The color array is rebuilt from
        /// ChooseColor, including its alpha, and pushed even when the dialog is cancelled.
        /// </summary>
        private void colorPickerButton_Click(object sender, RoutedEventArgs e)
        {

            Color color = this.ChooseColor;

            if (ColorPickerWindow.ShowDialog(out color, color, null, false))
            {
                this.ChooseColor = color;
            }

            _chromaSetting.Color = new byte[] { ChooseColor.A, ChooseColor.R, ChooseColor.G, ChooseColor.B };
            this.OnChromaKeyChangeAsync(false);
        }

        /// <summary>
        /// The overlay is visible only while a screen color pick is active.
        /// </summary>
        public void SetTransparentFrame(bool colorPick)
        {
            if (colorPick)
            {
                TransparentFrame.Visibility = Visibility.Visible;
            }
            else
            {
                TransparentFrame.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A click on the overlay cancels the pick. Marking it handled keeps the bubbling click
        /// from reaching This_PointerPressed, which is registered without handledEventsToo.
        /// </summary>
        private void TransparentFrame_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = null;
            isColorPicker = false;
            SetTransparentFrame(false);
            colorPickUserGet = false;
            e.Handled = true;
        }

        /// <summary>
        /// Filters key presses in the numeric boxes. The real key is taken from SystemKey for Alt
        /// combinations and from ImeProcessedKey under an input method. Only digits, numpad digits,
        /// Tab, Backspace, Delete, Left, Right and Enter are let through.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Key key;
            if (e.Key == Key.System)
            {
                key = e.SystemKey;
            }
            else if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }
            if (e.Key != Key.Tab && (key < Key.D0 || key > Key.D9) && key != Key.Back && e.Key != Key.Enter
                && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && e.Key != Key.Delete && e.Key != Key.Left
                && e.Key != Key.Right)
            {
                e.Handled = true;
            }
            // Blocks a new digit once the text already holds five characters.
            if (tb.Text.Length >= 5 && ((key >= Key.D0 && key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)))
            {
                e.Handled = true;
            }
            // Enter moves focus to FocusMove, which runs TextBox_LostFocus and resyncs the text
            // with its slider.
            if (e.Key == Key.Enter)
                FocusMove.Focus();
        }
        #endregion
    }
}
