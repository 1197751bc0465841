/*
 * Edits the screen-capture settings of one timeline track, either for a new track that
 * CreatScreenCapture adds or for an existing one that UpdateSettingList loads from its source
 * item. Both setup methods fill the monitor, microphone, window, frame-rate, codec and latency
 * lists and must run before the dialog is shown. SetupInfo.Handle encodes the capture mode:
 * FULLSCREEN_HANDLE, COSTUM_HANDLE or a real window handle. Most selection handlers act only once
 * _this_Loaded sets selectChangeApply, so selections made during setup have no side effects.
 * Custom width and height entries are clamped, recentred and kept inside _totalRect. On OK the
 * capture is added, or an undo entry is recorded and the capture rebuilt; closing without OK
 * removes a newly added track.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Model;
using static MultiCamCaptureEditor.Controls.Settings.StringTranslator;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for ScreenSettings_Dialog.xaml
    /// </summary>
    public sealed partial class ScreenSettings_Dialog : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// One entry per enumerated monitor, in enumeration order, so a MonitorCombox index indexes
        /// this list directly.
        /// </summary>
        public List<MonitorSetting> MonitorList {get; set; }
        /// <summary>
        /// Backing field for CaptureWindowList; its entries are compared by index with
        /// Capture.TITLE values.
        /// </summary>
        public ObservableCollection<string> _captureWindowList = null;
        /// <summary>
        /// Backing field for DetailWindowList, whose entries follow MainWindow.appWndInfos index
        /// for index.
        /// </summary>
        public ObservableCollection<string> _detailWindowList = null;
        /// <summary>
        /// Enumerated audio devices followed by a trailing "none" entry, so an AudioCombox index
        /// indexes this list.
        /// </summary>
        public ObservableCollection<CaptureSetting.DeviceInfo> MicrophoneList { get; set; }
        public ObservableCollection<string> EncodeList { get; set; }
        public ObservableCollection<string> FrameRateList { get; set; }
        /// <summary>
        /// Eleven latency choices from 0 to 10 * FRAME_LENGTH, filled by InitVideoLatency.
        /// </summary>
        public ObservableCollection<string> LatencyList { get; set; }
        /// <summary>
        /// Holds the selected monitor and the capture area as a WPF Rect (left, top, width,
        /// height); each setup method replaces it.
        /// </summary>
        public CaptureSetting captureSetting { get; set; }
        /// <summary>
        /// ulong.MaxValue means no track is bound; Clear restores it, and IsThisShow compares
        /// against it.
        /// </summary>
        private ulong _trackId = ulong.MaxValue;
        /// <summary>
        /// When false, the monitor, audio, capture-mode and window selection handlers return at
        /// once. Clear turns it off, _this_Loaded turns it on, and the window-matching code turns
        /// it off briefly.
        /// </summary>
        public bool selectChangeApply = false;
        /// <summary>
        /// Bounding box of all monitors, used as the limit for custom areas. Its accumulation
        /// starts at zero, so the origin is always inside it.
        /// </summary>
        public Rect _totalRect = new Rect(0, 0, 0, 0);
        private string _sHeight = string.Empty;
        /// <summary>
        /// Bound to the custom-height text box; a null is ignored so the box never loses its text.
        /// </summary>
        public string SHeight
        {
            get => _sHeight;
            set
            {
                if (value != null)
                {
                    _sHeight = value;
                    OnPropertyChanged(nameof(SHeight));
                }
            }
        }

        /// <summary>
        /// Raises the change notification only when a new collection is assigned; entries added
        /// later are announced by the collection itself.
        /// </summary>
        public ObservableCollection<string> DetailWindowList
        {
            get { return _detailWindowList; }
            set
            {
                if (value != _detailWindowList)
                {
                    _detailWindowList = value;
                    OnPropertyChanged(nameof(DetailWindowList));
                }
            }
        }
        /// <summary>
        /// Reassigned by the setup methods and GetAppWindowsSelect, so the combo is rebound to
        /// freshly translated labels.
        /// </summary>
        public ObservableCollection<string> CaptureWindowList
        {
            get { return _captureWindowList; }
            set
            {
                if (value != _captureWindowList)
                {
                    _captureWindowList = value;
                    OnPropertyChanged(nameof(CaptureWindowList));
                }
            }
        }
        private string _sWidth = string.Empty;
        /// <summary>
        /// Bound to the custom-width text box; like SHeight, it ignores null.
        /// </summary>
        public string SWidth
        {
            get => _sWidth;
            set
            {
                if (value != null)
                {
                    _sWidth = value;
                    OnPropertyChanged(nameof(SWidth));
                }
            }
        }
        /// <summary>
        /// Field order is left, top, right, bottom, matching the Win32 RECT that GetWindowRect
        /// fills by reference. Width is an absolute difference, while Height is signed.
        /// </summary>
        public struct RECT
        {
            /// <summary>
            /// Specifies the x-coordinate of the upper-left corner of the rectangle.
            /// </summary>
            public int left;
            /// <summary>
            /// Specifies the y-coordinate of the upper-left corner of the rectangle.
            /// </summary>
            public int top;
            /// <summary>
            /// Specifies the x-coordinate of the lower-right corner of the rectangle.
            /// </summary>
            public int right;
            /// <summary>
            /// Specifies the y-coordinate of the lower-right corner of the rectangle.
            /// </summary>
            public int bottom;
            /// <summary>
            /// The width of the rectangle.
            /// </summary>
            public int Width { get { return Math.Abs(right - left); } }
            /// <summary>
            /// The height of the rectangle.
            /// </summary>
            public int Height { get { return bottom - top; } }
            /// <summary>
            /// Initializes a new instance of the <see cref="RECT"/> structure that has the specified properties for the top left and bottom right corners.
            /// </summary>
            /// <param name="left">The x-coordinate of the upper-left corner of the rectangle.</param>
            /// <param name="top">The y-coordinate of the upper-left corner of the rectangle.</param>
            /// <param name="right">The x-coordinate of the lower-right corner of the rectangle.</param>
            /// <param name="bottom">The y-coordinate of the lower-right corner of the rectangle.</param>
            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="RECT"/> structure that represents the same rectangle as the specified structure.
            /// </summary>
            /// <param name="rcSrc">The structure from which to copy the members.</param>
            public RECT(ScreenSettings_Dialog.RECT rcSrc)
            {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }
            /// <summary>
            /// Gets a value indicating whether this rectangle has any area.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    // Zero width or height counts as empty; for example, left 10 and right 10 is
                    // empty.
                    return ((left >= right) || (top >= bottom));
                }
            }
            /// <summary>An empty rectangle, a rectangle with left, top, right, and bottom set to zero (0).</summary>
            public static readonly ScreenSettings_Dialog.RECT Empty = new ScreenSettings_Dialog.RECT();
        }

        /// <summary>
        /// Fills a RECT with a window's bounds in screen coordinates.
        /// </summary>
        [DllImport("User32.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetWindowRect(IntPtr hwnd, ref ScreenSettings_Dialog.RECT rect);
        /// <summary>
        /// Used only by ShowWindowIfMinimized.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Returns true when the window is minimized.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies the bindings set up through DataContext = this in the constructor.
        /// </summary>
        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// A single instance for the dialog's lifetime; the setter copies into it, so references
        /// taken earlier stay valid.
        /// </summary>
        private Capture.CameraSetupInfo _SetupInfo = new Capture.CameraSetupInfo();
        /// <summary>
        /// Assigning null is ignored; any other value is copied field by field into _SetupInfo
        /// rather than replacing it.
        /// </summary>
        public Capture.CameraSetupInfo SetupInfo
        {
            get { return _SetupInfo; }
            set
            {
                if (value != null)
                {
                    _SetupInfo.Copy(value);
                }
            }
        }
        private string _deviceId = string.Empty;
        /// <summary>
        /// Video device ID of the edited source item. It is used for latency reads and writes and
        /// for CreateCamera; null is ignored.
        /// </summary>
        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                if (value != null)
                {
                    _deviceId = value;
                }
            }
        }
        /// <summary>
        /// True when the dialog is adding a new track. It picks the OK path, and it makes
        /// _this_Unloaded remove the track on cancel.
        /// </summary>
        private bool CreatCapture = false;
        /// <summary>
        /// True between Loaded and Unloaded; read by IsThisShow.
        /// </summary>
        private bool isthisShow = false;
        /// <summary>
        /// Set just before Close in OKButton_Click, so _this_Unloaded keeps a newly added track.
        /// </summary>
        private bool ClickOkButtonClose = false;
        /// <summary>
        /// Created eagerly, and then overwritten by every constructor, so it refers to the most
        /// recently constructed dialog.
        /// </summary>
        public static ScreenSettings_Dialog _screenSettings_Dialog = new ScreenSettings_Dialog();
        /// <summary>
        /// Step between latency choices; eleven steps give 0, 30, …, 300.
        /// </summary>
        public static readonly int FRAME_LENGTH = 30; 
        /// <summary>
        /// Sentinel handle value that marks full-screen capture of the monitor in
        /// SetupInfo.MonitorIdentifer.
        /// </summary>
        public static readonly IntPtr FULLSCREEN_HANDLE = IntPtr.Zero;
        /// <summary>
        /// Sentinel handle value that marks capture of the custom area in captureSetting.Rect.
        /// </summary>
        public static readonly IntPtr COSTUM_HANDLE = new IntPtr(1);
        /// <summary>
        /// Device latency read by InitVideoLatency; OKButton_Click compares it with the current
        /// selection to detect a change.
        /// </summary>
        private int LastLatency = 0;

        private double _volume = 0.0;
        public double Volume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    OnPropertyChanged(nameof(Volume));
                }
            }
        }
        private bool _isFreeHandVis = false;
        /// <summary>
        /// Bound visibility of the custom width and height controls; UpdateUIVis sets it.
        /// </summary>
        public bool IsFreeHandVis
        {
            get { return _isFreeHandVis; }
            set 
            {
                if (_isFreeHandVis != value)
                {
                    _isFreeHandVis = value;
                    OnPropertyChanged(nameof(IsFreeHandVis));
                }
            }
        }
        private bool _isWindowVis = false;
        /// <summary>
        /// Bound visibility of the window list; UpdateUIVis sets it.
        /// </summary>
        public bool IsWindowVis
        {
            get { return _isWindowVis; }
            set
            {
                if (_isWindowVis != value)
                {
                    _isWindowVis = value;
                    OnPropertyChanged(nameof(IsWindowVis));
                }
            }
        }

        /// <summary>
        /// When true, width and height edits keep the aspect ratio. Both setup methods set it to
        /// true, and the lock toggle changes it.
        /// </summary>
        public bool IsLock = false;
        private bool isTextInput = false;

        /// <summary>
        /// Builds default lists and binds the window to itself. The setup methods later rebuild
        /// most of these lists.
        /// </summary>
        public ScreenSettings_Dialog()
        {
            InitializeComponent();
            MonitorList = new List<MonitorSetting>();
            MicrophoneList = new ObservableCollection<CaptureSetting.DeviceInfo>();
            EncodeList = new ObservableCollection<string>();
            // Order must match the index mapping in FrameCombox_SelectionChanged: 15, 25, 30.
            FrameRateList = new ObservableCollection<string> { "15", "25", "30" };
            // Order must match Capture.TITLE, since combo indices are compared with FULLSCREEN,
            // CUSTOM and WINDOW.
            CaptureWindowList = new ObservableCollection<string> { StringTranslator.GetString("FullScreen_Label"), StringTranslator.GetString("Custom_Label"), StringTranslator.GetString("Window_Label") };
            LatencyList = new ObservableCollection<string> { };
            captureSetting = new CaptureSetting();
            SHeight = string.Empty;
            SWidth = string.Empty;
            DataContext = this;
            _screenSettings_Dialog = this;
        }

        /// <summary>
        /// Closes without setting ClickOkButtonClose, so _this_Unloaded treats this as a cancel.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(object sender, RoutedEventArgs e)
        {

            Close();
        }



        /// <summary>
        /// Also called with null arguments from CaptureCombox_SelectionChanged; it reads only
        /// control state. If the mode is not full screen, selecting FULLSCREEN re-enters
        /// CaptureCombox_SelectionChanged. That handler calls back here, now in full-screen mode,
        /// so the else branch copies the monitor's area.
        /// </summary>
        private void MonitorCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = MonitorCombox.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            if (!selectChangeApply) return;
            captureSetting.MonitorSetting = MonitorList[index];
            if (CaptureCombox.SelectedIndex != ((int)Capture.TITLE.FULLSCREEN))
            {
                CaptureCombox.SelectedIndex = ((int)Capture.TITLE.FULLSCREEN);
                UpdateUIVis();
            }
            else
            {
                // Converts the monitor's edge coordinates into a Rect with width and height, then
                // shows the rounded size in the text boxes.
                Capture.CaptureRect rect = captureSetting.MonitorSetting.Rect;
                captureSetting.Rect = new Rect(rect.left, rect.top, rect.Width, rect.Height);
                SetupInfo.MonitorIdentifer = captureSetting.MonitorSetting.MonitorIdentifer;
                ResetText();
                // Marks full-screen mode for ApplyAppSetupInfo and AddScreenCapture.
                SetupInfo.Handle = FULLSCREEN_HANDLE;
            }
        }

        /// <summary>
        /// NumberStyles.None accepts only plain digits: "1280" gives 1280, while "12.5", "-5" or "
        /// 80" give defaultValue.
        /// </summary>
        double String2Double(string value, double defaultValue) 
        {
            Double result = 0;
            if (Double.TryParse(value, System.Globalization.NumberStyles.None, new System.Globalization.CultureInfo("en-US"), out result)) return result;
            else return defaultValue;
        }
        /// <summary>
        /// Same digit-only parsing as String2Double, for Int32.
        /// </summary>
        int String2Int(string value, int defaultValue) 
        {
            int result = 0;
            if (Int32.TryParse(value, System.Globalization.NumberStyles.None, new System.Globalization.CultureInfo("en-US"), out result)) return result;
            else return defaultValue;
        }

        /// <summary>
        /// Uses Convert.ToInt32, so format and overflow errors are caught and return false; a null
        /// string converts to 0 and returns true.
        /// </summary>
        protected bool isNumberic(string message)
        {
            int result = -1;
            try
            { //将string类型的数据转换为int类型
                result = Convert.ToInt32(message);
                //能走到这里就说明转换成功了
                return true;
            }
            catch
            {//到这里说明转换失败
                return false;
            }
        }

        /// <summary>
        /// Also raised when _this_Loaded sets IsChecked from SetupInfo, which writes back the same
        /// value.
        /// </summary>
        private void MouseAnimationCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetupInfo.EnableMouseClickAnimation = true;
        }

        private void MouseAnimationCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SetupInfo.EnableMouseClickAnimation = false;
        }

        /// <summary>
        /// Index 0 (AVC) maps to codec 1 and index 1 (MJPEG) to codec 2, following EncodeList
        /// order. This handler is not gated by selectChangeApply, so selections made during setup
        /// also write the codec.
        /// </summary>
        private void EncodeCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int cIndex = (sender as ComboBox).SelectedIndex;
            if (cIndex == 0)
            {
                SetupInfo.CodecType = 1;
            }
            else if (cIndex == 1)
            {
                SetupInfo.CodecType = 2;
            }
        }

        /// <summary>
        /// Maps indices 0, 1 and 2 to 15, 25 and 30 fps, following FrameRateList order; it is
        /// ungated like the codec handler.
        /// </summary>
        private void FrameCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int cIndex = (sender as ComboBox).SelectedIndex;
            if (cIndex == 0)
            {
                SetupInfo.FrameRate = 15;
            }
            else if (cIndex == 1)
            {
                SetupInfo.FrameRate = 25;
            }
            else if (cIndex == 2)
            {
                SetupInfo.FrameRate = 30;
            }
        }

        /// <summary>
        /// Copies the chosen entry, including the trailing "none" entry, into SetupInfo.AudioInfo.
        /// </summary>
        private void AudioCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = (sender as ComboBox).SelectedIndex;
            if (index == -1)
            {
                return;
            }
            if (!selectChangeApply) return;
            IList<Capture.DeviceInfo> deviceInfos = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.AudioDevice);
            SetupInfo.AudioInfo = new Capture.DeviceInfo(MicrophoneList[index].Serial, MicrophoneList[index].Name, MicrophoneList[index].Id, Capture.DeviceStatus.Device_DISCONNECT, Capture.SourceType.Camera);
        }

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so 1279.5 shows as 1280 and 1280.5 also shows as
        /// 1280.
        /// </summary>
        void ResetText() 
        {
            ScreenShotSelectArea dialog = ScreenShotSelectArea._instance;
            if (captureSetting == null) return;
            SWidth = Convert.ToInt32(captureSetting.Rect.Width).ToString();
            SHeight = Convert.ToInt32(captureSetting.Rect.Height).ToString();
        }
        /// <summary>
        /// Lets through only digits from the main row or keypad, Backspace, Delete, Tab, Enter and
        /// the left and right arrows. Other keys are marked handled so they produce no text. System
        /// and IME keys are first resolved to the underlying key.
        /// </summary>
        void Freehand_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tbSender = sender as TextBox;
            Key trueKey;
            if (e.Key == Key.System)
            {
                trueKey = e.SystemKey;
            }
            else if (e.Key == Key.ImeProcessed)
            {
                trueKey = e.ImeProcessedKey;
            }
            else
            {
                trueKey = e.Key;
            }

            if (!(e.Key == Key.Tab
                || (trueKey >= Key.D0 && trueKey <= Key.D9)
                || trueKey == Key.Back
                || e.Key == Key.Return
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.Delete
                || e.Key == Key.Left
                || e.Key == Key.Right))
            {
                e.Handled = true;
            }
            // Caps entry at five digits; with "12345" in the box, a sixth digit is blocked.
            if (tbSender.Text.Length >= 5 && ((trueKey >= Key.D0 && trueKey <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)))
            {
                e.Handled = true;
            }
            // Moves focus away so Freehand_LostFocus applies the value.
            if (e.Key == Key.Return)
            {
                FocusMove.Focus();
            }
        }

        private void Freehand_GotFocus(object sender, RoutedEventArgs e)
        {
            isTextInput = true;
        }

        private void Freehand_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbSender = sender as TextBox;
            if (tbSender == null) return;
            try
            {
                if (captureSetting == null) { return; };
                double minWidth = 160.0;
                double minHeight = 120.0;
                double maxWidth = _totalRect.Width;
                double maxHeight = _totalRect.Height;
                System.Windows.Rect rect = new System.Windows.Rect();
                // The control name tells which dimension changed.
                if (tbSender.Name == "FreehandW")
                {
                    double newWidth = String2Double(tbSender.Text, minWidth);
                    // Stops when the text already equals the current size. This ends the loop
                    // where ResetText rewrites the boxes and raises TextChanged again.
                    if (newWidth == captureSetting.Rect.Width)
                    {
                        return;
                    }
                    rect = DealWidthChanged(captureSetting, minWidth, minHeight, maxWidth, maxHeight);
                }
                else if (tbSender.Name == "FreehandH")
                {
                    double newHeight = String2Double(tbSender.Text, minHeight);
                    if (newHeight == captureSetting.Rect.Height)
                    {
                        return;
                    }
                    rect = DealHeightChanged(captureSetting, minWidth, minHeight, maxWidth, maxHeight);
                }
                // Typing a size switches to Custom mode. The selection change re-enters
                // CaptureCombox_SelectionChanged, which sets COSTUM_HANDLE once selectChangeApply
                // is on.
                if (CaptureCombox.SelectedIndex != ((int)Capture.TITLE.CUSTOM))
                {
                    CaptureCombox.SelectedIndex = ((int)Capture.TITLE.CUSTOM);
                    UpdateUIVis();
                }
                DealRect(ref rect);
                // If clamping leaves the area unchanged, for example when typing 50 while the
                // width is already 160, the text is reset to the real size.
                if (rect == captureSetting.Rect)
                {
                    ResetText();
                }
                else
                {
                    captureSetting.Rect = rect;
                    RECTChanged();
                }  
            }
            catch
            {
                SWidth = Convert.ToInt32(captureSetting.Rect.Width).ToString();
                SHeight = Convert.ToInt32(captureSetting.Rect.Height).ToString();
            }
            // Puts the caret at the end after a programmatic rewrite of the text.
            tbSender.SelectionStart = tbSender.Text.Length;
        }

        /// <summary>
        /// Same logic as Freehand_TextChanged, run when the box loses focus, for example after
        /// Enter. It leaves the caret alone.
        /// </summary>
        private void Freehand_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbSender = sender as TextBox;
            if (tbSender == null) return;
            try
            {
                if (captureSetting == null) { return;}
                double minWidth = 160.0;
                double minHeight = 120.0;
                double maxWidth = _totalRect.Width;
                double maxHeight = _totalRect.Height;
                System.Windows.Rect rect; 
                rect = default(System.Windows.Rect);
                if (tbSender.Name == "FreehandW")
                {
                    double newWidth = String2Double(tbSender.Text, minWidth);
                    if (newWidth == captureSetting.Rect.Width)
                    {
                        return;
                    }
                    rect = DealWidthChanged(captureSetting, minWidth, minHeight, maxWidth, maxHeight);
                }
                else if (tbSender.Name == "FreehandH")
                {
                    double newHeight = String2Double(tbSender.Text, minHeight);
                    if (newHeight == captureSetting.Rect.Height)
                    {
                        return;
                    }
                    rect = DealHeightChanged(captureSetting, minWidth, minHeight, maxWidth, maxHeight);
                }
                if (CaptureCombox.SelectedIndex != ((int)Capture.TITLE.CUSTOM))
                {
                    CaptureCombox.SelectedIndex = ((int)Capture.TITLE.CUSTOM);
                    UpdateUIVis();
                }
                DealRect(ref rect);
                if (rect == captureSetting.Rect)
                {
                    ResetText();
                }
                else
                {
                    captureSetting.Rect = rect;

                   RECTChanged();
                }
            }
            catch
            {
                SWidth = Convert.ToInt32(captureSetting.Rect.Width).ToString();
                SHeight = Convert.ToInt32(captureSetting.Rect.Height).ToString();
            }
        }



        /// <summary>
        /// Opens the area-selection window for captureSetting; a false result leads to one more
        /// call.
        /// </summary>
        private void FreehandButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ScreenShot.ShowWindow(captureSetting))
            {
                ScreenShot.ShowWindow(captureSetting);
            }
        }
        /// <summary>
        /// Forces Custom mode and updates control visibility.
        /// </summary>
        public void SelectCaptureCombox() 
        {
            CaptureCombox.SelectedIndex = ((int)Capture.TITLE.CUSTOM);
            UpdateUIVis();
        }
        /// <summary>
        /// Stores the mode label as SetupInfo.Title, then applies the mode. Full screen copies the
        /// selected monitor's area, and Custom sets COSTUM_HANDLE. Window mode falls through to the
        /// last branch.
        /// </summary>
        private void CaptureCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = (sender as ComboBox).SelectedIndex;
            if (index == -1)
            {
                return;
            }
            if (!selectChangeApply) return;
            SetupInfo.Title = (sender as ComboBox).SelectedValue.ToString();
            UpdateUIVis();
            if (index == (int)Capture.TITLE.FULLSCREEN)
            {
                MonitorCombox_SelectionChanged(null, null);
            }
            else if (index == (int)Capture.TITLE.CUSTOM)
            {
                SetupInfo.Handle = COSTUM_HANDLE;
            }
            else
            {
                // Only when no window is chosen yet: takes the first window, restores it if
                // minimized and uses its bounds. Index i of appWndInfos pairs with
                // GetWindowRecByIndex(i + 2) throughout this class.
                if (DetailWindowCombox.SelectedIndex == -1)
                {
                    DetailWindowCombox.SelectedIndex = 0;
                    SetupInfo.Title = DetailWindowCombox.SelectedValue.ToString();
                    SetupInfo.Handle = MainWindow.appWndInfos[0].hWindow;
                    ShowWindowIfMinimized(SetupInfo.Handle);
                    RECT r = MainWindow.GetWindowRecByIndex(2);
                    captureSetting.Rect = new Rect(r.left, r.top, r.Width, r.Height);
                    ResetText();
                }
            }
        }

        /// <summary>
        /// Points SetupInfo at the chosen window, restores it if minimized and copies its bounds
        /// into captureSetting.Rect.
        /// </summary>
        private void DetailWindowCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = (sender as ComboBox).SelectedIndex;
            if (index == -1)
            {
                return;
            }
            if (!selectChangeApply) return;
            SetupInfo.Title = (sender as ComboBox).SelectedValue.ToString();
            SetupInfo.Handle = MainWindow.appWndInfos[index].hWindow;
            ShowWindowIfMinimized(SetupInfo.Handle);
            RECT r = MainWindow.GetWindowRecByIndex(index + 2);
            captureSetting.Rect = new Rect(r.left, r.top, r.Width, r.Height);
            ResetText();
        }


        /// <summary>
        /// Shows the size boxes only in Custom mode and the window list only in Window mode.
        /// </summary>
        void UpdateUIVis()
        {
            int index = CaptureCombox.SelectedIndex;
            IsFreeHandVis = (index == ((int)Capture.TITLE.CUSTOM));
            IsWindowVis = (index == ((int)Capture.TITLE.WINDOW));
        }

        /// <summary>
        /// Acts only on minimized windows, so a window that is already visible keeps its size and
        /// position.
        /// </summary>
        public void ShowWindowIfMinimized(IntPtr hWnd)
        {
            int SW_SHOWNOACTIVATE = 9;

            if (IsIconic(hWnd))
            {
                ShowWindow(hWnd, SW_SHOWNOACTIVATE); // If it's minimized, restore it
            }
        }

        /// <summary>
        /// Rebuilds the capture of an existing track; it returns at once for a new track. It
        /// recomputes CapRect for the full-screen and custom modes, while window mode keeps the
        /// CapRect set when the window was chosen. It then deletes the item's capture, creates the
        /// camera again with DeviceId and SetupInfo, reconnects it to the item's window and
        /// previews it. Finally it applies the selected latency.
        /// </summary>
        public void ApplyAppSetupInfo()
        {
            if (CreatCapture)
                return;
            var info = SetupInfo;
            // Carries the track ID as a pointer-sized value.
            info.MCCEHandle = new IntPtr((long)_trackId);
            SourceItem item;
            // Looks up the stored monitor by identifier; if none matches, rect keeps the values of
            // a new CaptureRect.
            if (info.Handle == FULLSCREEN_HANDLE)
            {
                Capture.CaptureRect rect = new Capture.CaptureRect();
                Capture.MonitorInfo[] monitors = Capture.CaptureManager.EnumerateMoniter();
                foreach (Capture.MonitorInfo monitor in monitors)
                {
                    if(monitor.mIdentifer.Equals(info.MonitorIdentifer))
                    {
                        rect.top = monitor.mRect.top;
                        rect.bottom = monitor.mRect.bottom;
                        rect.left = monitor.mRect.left;
                        rect.right = monitor.mRect.right;
                        break;
                    }
                }
                // CaptureRect takes its arguments as top, bottom, left, right.
                info.CapRect = new Capture.CaptureRect(
                   rect.top,
                   rect.bottom,
                   rect.left,
                   rect.right);
            }
            else if (info.Handle == COSTUM_HANDLE)
            {
                // Converts the dialog-unit area to pixels by multiplying by the scale and DPI /
                // 96. For example, Left 100 with ScaleX 1 and DpiX 144 gives 150.
                info.CapRect = new Capture.CaptureRect(
                    Convert.ToInt32(captureSetting.Rect.Top * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleY * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiY / 96.0f)),
                    Convert.ToInt32(captureSetting.Rect.Bottom * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleY * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiY / 96.0f)),
                    Convert.ToInt32(captureSetting.Rect.Left * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleX * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiX / 96.0f)),
                    Convert.ToInt32(captureSetting.Rect.Right * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleX * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiX / 96.0f))
                );
            }

            // Width and height are derived from whichever CapRect the mode left in place.
            SetupInfo.Height = SetupInfo.CapRect.Height;
            SetupInfo.Width = SetupInfo.CapRect.Width;

            item = LibraryControl._libraryControl.GetSourceItem(_trackId);
            item.AudioInfo = SetupInfo.AudioInfo;

            Capture.CaptureManager.Delete(item.VideoInfo.ID, 0, item.Hwnd);

            Capture.CaptureManager.CreateCamera(DeviceId, SetupInfo);


            Capture.CaptureManager.Connect(item.VideoInfo.ID, IntPtr.Zero, item.Hwnd);

            Capture.CaptureManager.Preview(item.VideoInfo.ID);

            // An out-of-range selection falls back to 150; see GetLantencySelete.
            int latency = GetLantencySelete();
            Capture.CaptureManager.SetProperty(DeviceId, Capture.PropertyID.Camera_Latency, latency);
        }

        /// <summary>
        /// For a new track this adds the capture. For an existing track it applies changes only
        /// when something differs, and it records an undo step first. A track whose source item is
        /// gone just closes the dialog.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (CreatCapture)
            {
                AddScreenCapture();
            }
            else
            {
                SourceItem item = LibraryControl._libraryControl.GetSourceItem(_trackId);
                if (item == null)
                {
                    Close();
                    return;
                }
                // Same pixel conversion as the custom branch of ApplyAppSetupInfo, so it can be
                // compared with the stored CapRect.
                Capture.CaptureRect rect = new Capture.CaptureRect(
                   Convert.ToInt32(captureSetting.Rect.Top * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleY * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiY / 96.0f)),
                   Convert.ToInt32(captureSetting.Rect.Bottom * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleY * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiY / 96.0f)),
                   Convert.ToInt32(captureSetting.Rect.Left * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleX * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiX / 96.0f)),
                   Convert.ToInt32(captureSetting.Rect.Right * MultiCamCaptureEditor.Controls.Settings.Settings.Instance.ScaleX * (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.DpiX / 96.0f))
               );
                // Counts as a change when the settings, the audio device ID or the latency differ.
                // In Custom mode, a pixel area that differs from the stored one also counts.
                if (!(SetupInfo.Equals(item.SetupInfo) && (SetupInfo.AudioInfo.ID == item.SetupInfo.AudioInfo.ID) && LastLatency == GetLantencySelete()) || (SetupInfo.Handle == COSTUM_HANDLE && !rect.Equals(item.SetupInfo.CapRect)))
                {
                    // The undo entry keeps the item's previous settings and the latency the device
                    // reports now, both read before they are overwritten.
                    var undoItem = new ScreenCaptureUndoRedoItem(ScreenCaptureActionType.Paramater);
                    undoItem.TrackID = _trackId;
                    undoItem.SetupInfo.Copy(item.SetupInfo);
                    object cp = 0;
                    Capture.CaptureManager.GetProperty(item.VideoInfo.ID, Capture.PropertyID.Camera_Latency, ref cp);
                    undoItem.Lantency = Convert.ToInt32(cp);
                    undoItem.DeviceId = item.VideoInfo.ID;
                    HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoItem);

                    SetupInfo.CapRect = rect;
                    item.SetupInfo.Copy(SetupInfo);

                    ApplyAppSetupInfo();
                }
            }
            // Tells _this_Unloaded that the dialog closed through OK.
            ClickOkButtonClose = true;
            Close();
        }
        /// <summary>
        /// Builds CapRect for the chosen mode; the custom area is rounded as is, with no scaling.
        /// It registers a virtual-camera source item for the new track and sets its latency. It
        /// then refreshes the timeline model and records an Add undo step.
        /// </summary>
        private void AddScreenCapture()
        {

            int docId = MainWindow._mainWindow.DocId;
            Document doc = DocumentManager.GetDocument((int)docId);
            Sequence sequence = doc.Sequence;

            var info = SetupInfo;
            info.MCCEHandle = new IntPtr((long)_trackId);
            if (info.Handle == FULLSCREEN_HANDLE)
            {
                Capture.CaptureRect rect = new Capture.CaptureRect();
                Capture.MonitorInfo[] monitors = Capture.CaptureManager.EnumerateMoniter();
                foreach (Capture.MonitorInfo monitor in monitors)
                {
                    if(monitor.mIdentifer.Equals(info.MonitorIdentifer))
                    {
                        rect.top = monitor.mRect.top;
                        rect.bottom = monitor.mRect.bottom;
                        rect.left = monitor.mRect.left;
                        rect.right = monitor.mRect.right;
                        break;
                    }
                }
                info.CapRect = new Capture.CaptureRect(
                   rect.top,
                   rect.bottom,
                   rect.left,
                   rect.right);
            }
            else if (info.Handle == COSTUM_HANDLE)
            {
                info.CapRect = new Capture.CaptureRect(
                 Convert.ToInt32(captureSetting.Rect.Top),
                 Convert.ToInt32(captureSetting.Rect.Bottom),
                 Convert.ToInt32(captureSetting.Rect.Left),
                 Convert.ToInt32(captureSetting.Rect.Right)
                );
            }

            // Device ID is VIRTUAL_CAMERA followed by the decimal track ID; for track 5 it ends in
            // "5".
            String id = LibraryControl.VIRTUAL_CAMERA + _trackId;
            Capture.DeviceInfo dInfo = new Capture.DeviceInfo(LibraryControl.VIRTUAL_SERAIL, LibraryControl.VIRTUAL_CAMERA, id, Capture.DeviceStatus.Device_DISCONNECT, Capture.SourceType.Video);

            // Deletes any capture already registered under this ID before the source item is
            // added.
            Capture.CaptureManager.Delete(id, 0, new IntPtr((long)_trackId));
            LibraryControl._libraryControl.AddSourceItem(_trackId, dInfo, info.AudioInfo, info);
            int latency = GetLantencySelete();
            // The latency is set on the new virtual-camera ID, not on DeviceId.
            Capture.CaptureManager.SetProperty(dInfo.ID, Capture.PropertyID.Camera_Latency, latency);

            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
            
            // The Add undo step needs only the track ID.
            var undoItem = new ScreenCaptureUndoRedoItem(ScreenCaptureActionType.Add);
            undoItem.TrackID = _trackId;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoItem, true);
        }

        /// <summary>
        /// Syncs SetupInfo.CapRect with a custom-area edit, in dialog units. The casts truncate, so
        /// 99.7 becomes 99, unlike the rounding in ResetText.
        /// </summary>
        void RECTChanged() 
        {
            Capture.CaptureRect rect = new Capture.CaptureRect();
            rect.top = (int)captureSetting.Rect.Top;
            rect.left = (int)captureSetting.Rect.Left;
            rect.bottom = (int)captureSetting.Rect.Bottom;
            rect.right = (int)captureSetting.Rect.Right;
            SetupInfo.CapRect = rect;
        }

        /// <summary>
        /// A checked toggle locks the aspect ratio for DealWidthChanged and DealHeightChanged.
        /// </summary>
        private void FreehandLockButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked == true)
            {
                IsLock = true;
            }
            else
            {
                IsLock = false;
            }
        }





        //将Tranform由物理像素转成设备独立像素,并除去在第二台显示器的偏移量
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks the dialog as shown for IsThisShow.
            isthisShow = true;

            //调整位置
            Window window = this;
            // TransformFromDevice scales device pixels to device-independent units. At 150%
            // scaling M11 is about 0.667, so a 1080-pixel working area is 720 units tall.
            var source = PresentationSource.FromVisual(window);
            var m = source.CompositionTarget.TransformFromDevice;

            var dpiX = m.M11;
            var dpiY = m.M22;

            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            var screen = System.Windows.Forms.Screen.FromHandle(hwnd);

            // If the dialog is taller than the working area, it shrinks to fit and the width keeps
            // the 1068:680 ratio. For example, a height of 720 gives a width of about 1130.8.
            if (Height > screen.WorkingArea.Height * dpiY)
            { 
                Height = screen.WorkingArea.Height * dpiY;
                Width = Height / 680.0 * 1068.0;
            }
            // Centres the dialog in the working area of the screen it is on.
            Top = (screen.WorkingArea.Top * dpiY + (screen.WorkingArea.Height * dpiY - Height) * 0.5);
            Left = (screen.WorkingArea.Left * dpiX + (screen.WorkingArea.Width * dpiX - Width) * 0.5);

            if (SetupInfo.EnableMouseClickAnimation)
                MouseAnimationCheckBox.IsChecked = true;
            else
                MouseAnimationCheckBox.IsChecked = false;

            // Selection handlers act only from here on, so the selections made during setup had no
            // side effects.
            selectChangeApply = true;
            // The main window's dim layer stays visible while the dialog is open; _this_Unloaded
            // hides it.
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Visible;
            UpdateUIVis();
        }

        /// <summary>
        /// Appends each monitor name to list, which must already exist; always returns true.
        /// </summary>
        public bool GetMonitorSetting(ref List<string> list)
        {
            Capture.MonitorInfo[] monitorInfos = Capture.CaptureManager.EnumerateMoniter();
            foreach (Capture.MonitorInfo info in monitorInfos)
            {
                list.Add(info.mMonitorName);
            }
            return true;
        }


        /// <summary>
        /// Loads an existing track into the dialog; call it before showing. It copies the source
        /// item's settings, picks the matching microphone, monitor, capture mode, latency, frame
        /// rate and codec, and computes _totalRect.
        /// </summary>
        public bool UpdateSettingList(ulong trackId)
        {
            // Empties the lists that are filled in place, so reopening does not add duplicates,
            // and turns off selectChangeApply.
            Clear();
            CreatCapture = false;
            _trackId = trackId;
            SequenceModel sModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            TrackHeadModel model = sModel.TrackHeadModels.FirstOrDefault(m => m.TrackId == trackId);
            if (model != null)
            {
                this.Title = String.Format(StringTranslator.GetString("SettingName"), model.TrackName);
                txtTitle.Text = String.Format(StringTranslator.GetString("SettingName"), model.TrackName);
            }
            IsLock = true;
            FrameRateList = new ObservableCollection<string> { "15", "25", "30" };
            CaptureWindowList = new ObservableCollection<string> { StringTranslator.GetString("FullScreen_Label"), StringTranslator.GetString("Custom_Label"), StringTranslator.GetString("Window_Label") };
            SourceItem item = LibraryControl._libraryControl.GetSourceItem((ulong)_trackId);
            DeviceId = item.VideoInfo.ID;
            // Works on a copy, so the item's own settings change only when OK applies them.
            SetupInfo.Copy(item.SetupInfo);

            EncodeList = new ObservableCollection<string> { "AVC", "MJPEG" };
            int i = 0;
            IList<Capture.DeviceInfo> deviceInfos = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.AudioDevice);
            captureSetting = new CaptureSetting();
            // Selects the device whose ID matches the stored audio; the last match wins, and with
            // no match index 0 is used.
            for (int index = 0; index < deviceInfos.Count; index++)
            {
                Capture.DeviceInfo deviceInfo = deviceInfos[index];
                MicrophoneList.Add(new CaptureSetting.DeviceInfo(deviceInfo.ID, deviceInfo.Name, deviceInfo.SerailString));
                if (item.SetupInfo != null && deviceInfo.ID.Equals(item.SetupInfo.AudioInfo.ID))
                {
                    i = index;
                }
                else if (item.SetupInfo == null && item.AudioInfo != null && deviceInfo.ID.Equals(item.AudioInfo.ID))
                {
                    i = index;
                }
            }
            // The "none" entry comes last; a track stored with the none ID selects that last
            // index.
            MicrophoneList.Add(new CaptureSetting.DeviceInfo(CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE, CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE, CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE));
            if (item.AudioInfo != null && (CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE == item.AudioInfo.ID))
                i = MicrophoneList.Count - 1;
            AudioCombox.SelectedIndex = i;
    

       

            i = 0;

            MonitorSetting _tempMonitorSetting = new MonitorSetting();
            double minLeft = 0.0;
            double minTop = 0.0;
            double maxRight = 0.0;
            double maxBottom = 0.0;
            Capture.MonitorInfo[] monitorInfos = Capture.CaptureManager.EnumerateMoniter();
            foreach (Capture.MonitorInfo info in monitorInfos)
            {
                MonitorSetting monitorSetting = new MonitorSetting();

                monitorSetting.MonitorName = (info.mMonitorName != "") ? info.mMonitorName : StringTranslator.GetString("DefaultMonitorName");
                monitorSetting.Rect = info.mRect;
                monitorSetting.Height = info.mRect.Height;
                monitorSetting.Width = info.mRect.Width;
                monitorSetting.MonitorIdentifer = (info.mIdentifer);
                MonitorList.Add(monitorSetting);
                // Grows the bounding box. Monitors at (0,0)-(1920,1080) and (-1280,0)-(0,1024)
                // give _totalRect (-1280, 0, 3200, 1080).
                minLeft = Math.Min(info.mRect.left, minLeft);
                minTop = Math.Min(info.mRect.top, minTop);
                maxRight = Math.Max(info.mRect.right, maxRight);
                maxBottom = Math.Max(info.mRect.bottom, maxBottom);
                // A monitor is preselected only if the track is in full-screen mode and its
                // identifier matches.
                if (monitorSetting.MonitorIdentifer == SetupInfo.MonitorIdentifer && SetupInfo.Handle == FULLSCREEN_HANDLE)
                {
                    _tempMonitorSetting = monitorSetting;
                    MonitorCombox.SelectedIndex = i;
                }
                i++;
            }
            // Any other mode falls back to the first monitor; the check compares the stored title
            // with the translated full-screen label.
            if((!SetupInfo.Title.Equals(StringTranslator.GetString("FullScreen_Label"))) && MonitorList.Count!=0)
            {
                MonitorCombox.SelectedIndex = 0;
            }
            _totalRect = new Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
            captureSetting.MonitorSetting = _tempMonitorSetting;
            // The text boxes start from the pixel size in CapRect.
            SWidth = SetupInfo.CapRect.Width.ToString();
            SHeight = SetupInfo.CapRect.Height.ToString();
            // Sets the capture mode and window selection from SetupInfo.Handle.
            GetAppWindowsSelect();

            i = 0;
            // Reads the device's current latency and returns the index to select.
            LatencyList = InitVideoLatency(ref i);
            LatencyCombox.ItemsSource = LatencyList;
            LatencyCombox.SelectedIndex = i;

            // A stored rate within 1.0 of a listed rate selects it; for example, 29.97 selects 30.
            for (int index = 0; index < FrameRateList.Count; ++index)
            {
                var Volume = String2Double(FrameRateList[index], 30.0);
                if (Math.Abs(Volume - SetupInfo.FrameRate) < 1.0)
                {
                    FrameCombox.SelectedIndex = index;
                }
            }
            // Codec 1 selects AVC and codec 2 selects MJPEG.
            for (var index = 0; index < EncodeList.Count; index++)
            {
                var item1 = EncodeList[index];
                if (item1.Equals("MJPEG") && 2 == SetupInfo.CodecType)
                {
                    EncodeCombox.SelectedIndex = index;
                }
                if (item1.Equals("AVC") && 1 == SetupInfo.CodecType)
                {
                    EncodeCombox.SelectedIndex = index;
                }
            }

            // Converts CapRect edges into the Rect form that the size handlers work on.
            captureSetting.Rect = new Rect(SetupInfo.CapRect.left, SetupInfo.CapRect.top, (SetupInfo.CapRect.right - SetupInfo.CapRect.left), (SetupInfo.CapRect.bottom - SetupInfo.CapRect.top));
            ResetText();
            return true;
        }
        /// <summary>
        /// Adds a ScreenCapture track to the current document at once; _this_Unloaded removes it if
        /// the dialog is cancelled. The defaults are the first microphone, the first monitor in
        /// full screen, MJPEG, 30 fps and latency index 0.
        /// </summary>
        public bool CreatScreenCapture()
        {
            Clear();
            int docId = MainWindow._mainWindow.DocId;
            _trackId = DocumentActions.AddTrack(docId, Track.TrackType.ScreenCapture);
            CreatCapture = true;

            FrameRateList = new ObservableCollection<string> { "15", "25", "30" };
            CaptureWindowList = new ObservableCollection<string> { StringTranslator.GetString("FullScreen_Label"), StringTranslator.GetString("Custom_Label"), StringTranslator.GetString("Window_Label") };
            EncodeList = new ObservableCollection<string> { "AVC", "MJPEG" };
            // Goes through the copying setter, so the existing instance is reset to default
            // values.
            SetupInfo = new Capture.CameraSetupInfo();
            SetupInfo.CodecType = 2;
            SetupInfo.Width = 0;
            SetupInfo.Height = 0;
            IsLock = true;
            int i = 0;
            IList<Capture.DeviceInfo> deviceInfos = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.AudioDevice);
            captureSetting = new CaptureSetting();
            for (int index = 0; index < deviceInfos.Count; index++)
            {
                Capture.DeviceInfo deviceInfo = deviceInfos[index];
                MicrophoneList.Add(new CaptureSetting.DeviceInfo(deviceInfo.ID, deviceInfo.Name, deviceInfo.SerailString));
            }
            MicrophoneList.Add(new CaptureSetting.DeviceInfo(CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE, CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE, CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE));

            // With no audio devices only the "none" entry exists, nothing is selected and
            // AudioInfo is left as is.
            if (deviceInfos.Count > 0)
            {
                AudioCombox.SelectedIndex = i;
                SetupInfo.AudioInfo = deviceInfos[0];
            }
            i = 0;
            SetupInfo.Handle = FULLSCREEN_HANDLE;
            GetAppWindowsSelect();

            MonitorSetting _tempMonitorSetting = new MonitorSetting();
            double minLeft = 0.0;
            double minTop = 0.0;
            double maxRight = 0.0;
            double maxBottom = 0.0;
            Capture.MonitorInfo[] monitorInfos = Capture.CaptureManager.EnumerateMoniter();
            foreach (Capture.MonitorInfo info in monitorInfos)
            {
                MonitorSetting monitorSetting = new MonitorSetting();
                monitorSetting.MonitorName = (info.mMonitorName != "") ? info.mMonitorName : StringTranslator.GetString("DefaultMonitorName");
                monitorSetting.Rect = info.mRect;
                monitorSetting.Height = info.mRect.Height;
                monitorSetting.Width = info.mRect.Width;
                monitorSetting.MonitorIdentifer = (info.mIdentifer);
                MonitorList.Add(monitorSetting);
                minLeft = Math.Min(info.mRect.left, minLeft);
                minTop = Math.Min(info.mRect.top, minTop);
                maxRight = Math.Max(info.mRect.right, maxRight);
                maxBottom = Math.Max(info.mRect.bottom, maxBottom);
                // The first enumerated monitor becomes the default capture area.
                if (i == 0)
                {
                    _tempMonitorSetting = monitorSetting;
                    MonitorCombox.SelectedIndex = i;
                    SetupInfo.MonitorIdentifer = monitorSetting.MonitorIdentifer;
                    SetupInfo.CapRect = info.mRect;
                }
                i++;
            }

            LatencyList = InitVideoLatency();
            LatencyCombox.ItemsSource = LatencyList;
            LatencyCombox.SelectedIndex = 0;

            _totalRect = new Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
            // Also publishes the monitor bounding box through Settings.Instance.
            Settings.Instance.TotalRect = _totalRect;
            captureSetting.MonitorSetting = _tempMonitorSetting;

            SWidth = SetupInfo.CapRect.Width.ToString();
            SHeight = SetupInfo.CapRect.Height.ToString();

            // These selections also run the ungated frame and codec handlers, which write 30 fps
            // and codec 2.
            FrameCombox.SelectedIndex = 2;
            SetupInfo.FrameRate = 30;
            EncodeCombox.SelectedIndex = 1;

            captureSetting.Rect = new Rect(SetupInfo.CapRect.left, SetupInfo.CapRect.top, (SetupInfo.CapRect.right - SetupInfo.CapRect.left), (SetupInfo.CapRect.bottom - SetupInfo.CapRect.top));

            return true;
        }

        /// <summary>
        /// Resets per-opening state so the same dialog instance can be reused for another track.
        /// </summary>
        public void Clear()
        {
            selectChangeApply = false;
            _trackId = ulong.MaxValue;
            MicrophoneList.Clear();
            MonitorList.Clear();
            LatencyList.Clear();
            ClickOkButtonClose = false;
        }

        /// <summary>
        /// Refreshes the list of application windows and rebuilds DetailWindowList from it. It
        /// selects the capture mode from SetupInfo.Handle: a matching window, a sentinel, or full
        /// screen when nothing is found. Sentinels are checked only inside the loop, so with no
        /// windows listed even COSTUM_HANDLE falls back to full screen on the main monitor.
        /// </summary>
        public void GetAppWindowsSelect()
        {
            MainWindow.appWndInfos = new List<Capture.AppWndInfo>();
            CaptureWindowList = new ObservableCollection<string> { StringTranslator.GetString("FullScreen_Label"), StringTranslator.GetString("Custom_Label"), StringTranslator.GetString("Window_Label") };
            MainWindow.FillCapWindowBoxForScreenCapture(ref MainWindow.appWndInfos);
            bool isfind = false;
            DetailWindowList = new ObservableCollection<string>();
            for (int i = 0; i < MainWindow.appWndInfos.Count; i++)
            {
                Capture.AppWndInfo appWndInfo = MainWindow.appWndInfos[i];
                DetailWindowList.Add(appWndInfo.Title);
                if (isfind)
                {
                    continue;
                }
                else if (appWndInfo.hWindow == SetupInfo.Handle)
                {
                    // Turns off the handlers while selecting programmatically, so they do not
                    // rewrite Title and Handle, then turns them back on.
                    if (selectChangeApply)
                    {
                        selectChangeApply = false;
                        CaptureCombox.SelectedIndex = ((int)Capture.TITLE.WINDOW);
                        DetailWindowCombox.SelectedIndex = i;
                        RECT c = MainWindow.GetWindowRecByIndex(i + 2);
                        captureSetting.Rect = new Rect(c.left, c.top, c.Width, c.Height);
                        SetupInfo.CapRect = new Capture.CaptureRect(c.top, c.bottom, c.left, c.right);
                        ResetText();
                        isfind = true;
                        selectChangeApply = true;
                    }
                    else
                    {
                        CaptureCombox.SelectedIndex = ((int)Capture.TITLE.WINDOW);
                        DetailWindowCombox.SelectedIndex = i;
                        RECT c = MainWindow.GetWindowRecByIndex(i + 2);
                        captureSetting.Rect = new Rect(c.left, c.top, c.Width, c.Height);
                        SetupInfo.CapRect = new Capture.CaptureRect(c.top, c.bottom, c.left, c.right);
                        ResetText();
                        isfind = true;
                    }
                }
                else if (SetupInfo.Handle == FULLSCREEN_HANDLE)
                {
                    CaptureCombox.SelectedIndex = ((int)Capture.TITLE.FULLSCREEN);
                    isfind = true;
                }
                else if (SetupInfo.Handle == COSTUM_HANDLE)
                {
                    CaptureCombox.SelectedIndex = ((int)Capture.TITLE.CUSTOM);
                    isfind = true;
                }
            }
            if (!isfind)
            {
                CaptureCombox.SelectedIndex = ((int)Capture.TITLE.FULLSCREEN);
                selectMainMonitor();
            }
            ResetText();
            UpdateUIVis();
        }
        /// <summary>
        /// Shifts the area without resizing it until it lies inside _totalRect. With bounds
        /// (0,0,1920,1080), an area at left 1800 with width 200 moves left by 80 to 1720. For an
        /// area wider than the bounds, the right-edge shift is applied last.
        /// </summary>
        void DealRect(ref Rect rect)
        {
            if (rect.Left < _totalRect.Left)
            {
                rect.Offset(_totalRect.Left - rect.Left, 0);
            }
            if (rect.Right > _totalRect.Right)
            {
                rect.Offset(_totalRect.Right - rect.Right, 0);
            }
            if (rect.Top < _totalRect.Top)
            {
                rect.Offset(0, _totalRect.Top - rect.Top);
            }
            if (rect.Bottom > _totalRect.Bottom)
            {
                rect.Offset(0, _totalRect.Bottom - rect.Bottom);
            }
        }

        /// <summary>
        /// Clamps the typed width to [minWidth, maxWidth]; Max runs last, so minWidth wins when
        /// maxWidth is smaller. Unlocked, it keeps the height and top and recentres horizontally.
        /// Locked, it scales both sides about the centre, with the factor limited by the height
        /// bounds. For example, an 800x600 area at (100,100) given width 400, with maxHeight 1080,
        /// has factor 0.5 and becomes 400x300 at (300,250).
        /// </summary>
        Rect DealWidthChanged(CaptureSetting item, double minWidth, double minHeight, double maxWidth, double maxHeight)
        {
            double newWidth = Convert.ToDouble(FreehandW.Text);
            newWidth = Math.Min(newWidth, maxWidth);
            newWidth = Math.Max(newWidth, minWidth);
            Rect rect;
            rect = default(Rect);
            // A zero width would divide by zero in the locked branch, so it takes the unlocked
            // path.
            if (!IsLock || item.Rect.Width == 0)
            {
                rect = new Rect((item.Rect.Left + item.Rect.Right) / 2 - newWidth / 2, item.Rect.Top, newWidth, item.Rect.Height);
            }
            else 
            {
                double maxH = maxHeight / item.Rect.Height;
                double minH = minHeight / item.Rect.Height;
                double factor = Math.Min(maxH, Math.Max(minH, newWidth / item.Rect.Width));
                newWidth = item.Rect.Width * factor;
                double newHeight = item.Rect.Height / item.Rect.Width * newWidth;
                rect = new Rect((item.Rect.Left + item.Rect.Right) / 2 - newWidth / 2, (item.Rect.Top + item.Rect.Bottom) / 2 - newHeight / 2, newWidth, newHeight);   
            }
            return rect;
        }
        /// <summary>
        /// Mirror of DealWidthChanged for height. Unlocked, it keeps the left edge and width and
        /// recentres vertically; locked, the factor is limited by the width bounds.
        /// </summary>
        Rect DealHeightChanged(CaptureSetting item, double minWidth,double minHeight, double maxWidth, double maxHeight)
        {
            double newHeight =  Convert.ToDouble(FreehandH.Text);
            newHeight = Math.Min(newHeight, maxHeight);
            newHeight = Math.Max(newHeight, minHeight);
            Rect rect;
            rect = default(Rect);
            // A zero height takes the unlocked path to avoid dividing by zero.
            if (!IsLock || item.Rect.Height == 0)
            {
                rect = new Rect(item.Rect.Left, (item.Rect.Top + item.Rect.Bottom) / 2 - newHeight / 2, item.Rect.Width, newHeight);
            }
            else
            {
                double maxW = maxWidth / item.Rect.Width;
                double minW = minWidth / item.Rect.Width;
                double factor = Math.Min(maxW, Math.Max(minW, newHeight / item.Rect.Height));
                newHeight = item.Rect.Height * factor;
                double newWidth = item.Rect.Width / item.Rect.Height * newHeight;
                rect = new Rect((item.Rect.Left + item.Rect.Right) / 2 - newWidth / 2, (item.Rect.Top + item.Rect.Bottom) / 2 - newHeight / 2, newWidth, newHeight);
            }
            return rect;
        }

        private void DetailWindowCombox_DropDownOpened(object sender, EventArgs e)
        {
            DetailWindowComboxDropDownOpened();
        }
        /// <summary>
        /// Fills the window list only when it is empty. A window matching SetupInfo.Handle is
        /// selected; otherwise the first window becomes the capture target.
        /// </summary>
        private void DetailWindowComboxDropDownOpened()
        {
            if (DetailWindowList == null || DetailWindowList.Count == 0)
            {
                MainWindow.appWndInfos = new List<Capture.AppWndInfo>();
                MainWindow.FillCapWindowBoxForScreenCapture(ref MainWindow.appWndInfos);
                bool isfind = false;
                DetailWindowList = new ObservableCollection<string>();
                for (int i = 0; i < MainWindow.appWndInfos.Count; i++)
                {
                    Capture.AppWndInfo appWndInfo = MainWindow.appWndInfos[i];
                    DetailWindowList.Add(appWndInfo.Title);
                    if (isfind)
                    {
                        continue;
                    }
                    else if (appWndInfo.hWindow == SetupInfo.Handle)
                    {
                        if (selectChangeApply)
                        {
                            selectChangeApply = false;
                            CaptureCombox.SelectedIndex = ((int)Capture.TITLE.WINDOW);
                            DetailWindowCombox.SelectedIndex = i;
                            RECT rect = MainWindow.GetWindowRecByIndex(i + 2);
                            captureSetting.Rect = new Rect(rect.left, rect.top, rect.Width, rect.Height);
                            SetupInfo.CapRect = new Capture.CaptureRect(rect.top, rect.bottom, rect.left, rect.right);
                            ResetText();
                            isfind = true;
                            selectChangeApply = true;
                        }
                        else
                        {
                            DetailWindowCombox.SelectedIndex = i;
                            CaptureCombox.SelectedIndex = ((int)Capture.TITLE.WINDOW);                          
                            RECT rect = MainWindow.GetWindowRecByIndex(i + 2);
                            captureSetting.Rect = new Rect(rect.left, rect.top, rect.Width, rect.Height);
                            SetupInfo.CapRect = new Capture.CaptureRect(rect.top, rect.bottom, rect.left, rect.right);
                            ResetText();
                            isfind = true;
                        }
                    }
                }
                // No match: the first window becomes the target, is restored if minimized and
                // supplies the area.
                if (!isfind)
                {
                    DetailWindowCombox.SelectedIndex = 0;
                    SetupInfo.Title = DetailWindowCombox.SelectedValue.ToString();
                    SetupInfo.Handle = MainWindow.appWndInfos[0].hWindow;
                    ShowWindowIfMinimized(SetupInfo.Handle);
                    RECT r = MainWindow.GetWindowRecByIndex(2);
                    captureSetting.Rect = new Rect(r.left, r.top, r.Width, r.Height);
                }
                ResetText();

            }
        }
        /// <summary>
        /// Resets the selection to -1 first, so selecting index 0 always raises SelectionChanged,
        /// even when it was already 0.
        /// </summary>
        private void selectMainMonitor()
        {
            if (MonitorCombox.SelectedIndex != -1)
            {
                MonitorCombox.SelectedIndex = -1;
            }
            MonitorCombox.SelectedIndex = 0;
            if (CaptureCombox.SelectedIndex != ((int)Capture.TITLE.FULLSCREEN))
            {
                CaptureCombox.SelectedIndex = ((int)Capture.TITLE.FULLSCREEN);
                UpdateUIVis();
            }         
        }
        /// <summary>
        /// Hides the dim layer and, on cancel, removes a track added by CreatScreenCapture. It then
        /// closes the area-selection windows and refreshes the record button.
        /// </summary>
        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Collapsed;
            if (!ClickOkButtonClose)
            {
                if (CreatCapture)
                {
                    int docId = MainWindow._mainWindow.DocId;
                    Sequence sequence = DocumentManager.GetDocument((int)docId).Sequence;
                    sequence.RemoveTrack(_trackId);
                }

            }
            ScreenShot.ShutDown();
            ScreenShotSelectArea.ShutDown();
            PreviewControl._previewControl.UpdateStartRecordButton();
            isthisShow = false;
        }

        /// <summary>
        /// Refreshes the size boxes after the area changes, but only in Custom mode; it does
        /// nothing before the combo exists.
        /// </summary>
        public void SelectAreaChanged()
        {
            if (CaptureCombox != null)
            {
                if (CaptureCombox.SelectedIndex == ((int)Capture.TITLE.CUSTOM))
                {
                    ResetText();
                }
            }
        }

        /// <summary>
        /// True only while the dialog is shown for the given track.
        /// </summary>
        public bool IsThisShow(ulong trackid)
        {
            if (trackid == _trackId && isthisShow)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lets the dialog be dragged by the grid while the left button is held.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }



        /// <summary>
        /// Reads the device's current latency into LastLatency and returns choices from 0 to 300.
        /// nIndex gets the matching position: 90 gives 3, and 100 matches nothing and leaves 0.
        /// </summary>
        private ObservableCollection<String> InitVideoLatency(ref int nIndex)
        {
            nIndex = 0;
            object result = 0;
            Capture.CaptureManager.GetProperty(DeviceId, Capture.PropertyID.Camera_Latency, ref result);
            LastLatency = Convert.ToInt32(result);
            ObservableCollection<String> latencyArray = new ObservableCollection<String>();
            for (int i = 0; i < 11; i++)
            {
                int latency = i * FRAME_LENGTH;
                latencyArray.Add(latency.ToString());
                if (Convert.ToInt32(result) == latency)
                    nIndex = i;
            }
            return latencyArray;
        }

        /// <summary>
        /// Same eleven choices without reading a device, for a new track.
        /// </summary>
        private ObservableCollection<String> InitVideoLatency()
        {
            ObservableCollection<String> latencyArray = new ObservableCollection<String>();
            for (int i = 0; i < 11; i++)
            {
                int latency = i * FRAME_LENGTH;
                latencyArray.Add(latency.ToString());

            }
            return latencyArray;
        }



        /// <summary>
        /// Shows the basic settings page and unchecks the advanced tab.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsButton.IsChecked = true;
            AdvancedButton.IsChecked = false;
            SettingContent.Visibility = Visibility.Visible;
            AdvancedContent.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the advanced page and unchecks the settings tab.
        /// </summary>
        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsButton.IsChecked = false;
            AdvancedButton.IsChecked = true;
            SettingContent.Visibility = Visibility.Collapsed;
            AdvancedContent.Visibility = Visibility.Visible;
        }

        private void Latency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the profile dialog modally, then passes the chosen resolution to
        /// ConfigureUtils.SetProfile.
        /// </summary>
        private void PerformanceCheck_Click(object sender, RoutedEventArgs e)
        {
            int width = 0;
            int height = 0;
            ProfileDialog dialog = new ProfileDialog();
            dialog.ShowDialog();
            dialog.GetResolution(ref width, ref height);
            ConfigureUtils.SetProfile(width, height);
        }

        /// <summary>
        /// Returns 150 when nothing is selected (index -1); otherwise it converts the selected
        /// string, so "90" gives 90.
        /// </summary>
        int GetLantencySelete()
        {
            if (LatencyCombox.SelectedIndex < 0 || LatencyCombox.SelectedIndex > 11)
            { 
                return 150;
            }
            else
            {
                var result = LatencyCombox.SelectedValue;
                return Convert.ToInt32(result);
            }
        }



    }
}
