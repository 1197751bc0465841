/*
 * Runs a separate library window that hosts the main window's shared source panel and keeps it
 * tied to the current document. The constructor registers the window in a static field and copies
 * the library control's document id into DocId, whose setter passes the id to the add-file and
 * camera dialogs and subscribes to that document's changes. Title-bar handlers drag, minimize and
 * toggle maximize, and they call SetWindow first so that a maximized window stays inside the
 * monitor's working area. When the window unloads, it saves its placement, gives the source panel
 * back to the main window and puts the preview, timeline and record buttons back in their normal
 * layout.
 */
using Capture;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Media;
using MultiCamCaptureEditor.Properties;
using Microsoft.Win32;
using System.Windows.Interop;
using Settings = MultiCamCaptureEditor.Controls.Settings;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// LibraryPage.xaml
    /// </summary>
    public partial class LibraryPage : CMainWindow
    {
        /// <summary>
        /// Static handle to the most recently constructed page, which other code and _this_Unloaded
        /// use to reach this window.
        /// </summary>
        public static LibraryPage _libraryPage;
        public LibraryPage()
        {
            // Assigned before InitializeComponent, so the static reference is already valid while
            // the XAML loads.
            _libraryPage = this;
            InitializeComponent();
            // Field initializers run before the constructor body, so the dialogs already exist
            // when the DocId setter writes the id into them.
            DocId = LibraryControl._libraryControl.DocId;
            Document document = DocumentManager.GetDocument(LibraryControl._libraryControl.DocId);
        }

        #region

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int hMsg, int wParam, int lParam);
        private CammeraSettings_Dialog cameraSettings = new CammeraSettings_Dialog();
        private ScreenSettings_Dialog screenSettings = new ScreenSettings_Dialog();
        private AddFileDoalog addFileDoalog = new AddFileDoalog();
        /// <summary>
        /// -1 means no document until the constructor assigns one.
        /// </summary>
        private int _docId = -1;
        private double _scrollViewerWidth;
        public LibraryChoose _libraryChoose = LibraryChoose.None;
        public WindowState DetachState = WindowState.Normal;
        /// <summary>
        /// Both values are updated in _this_Unloaded, and DetachRect changes only when the window
        /// is in the Normal state, so it keeps the last restored bounds.
        /// </summary>
        public Rect DetachRect = new Rect(0, 0, 0, 0);
        public enum LibraryChoose
        {
            SouceItem,
            Black,
            Blank,
            None
        }

        /// <summary>
        /// MessageProc compares these command ids against wParam after masking off its low four
        /// bits.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SCREENSAVE = 0xF140;
        private const int SC_CLOSE = 0xF060;
        private const int SC_MONITORPOWER = 0xF170;
        private const int SC_MAXIMIZE = 0xF030;
        private const int MONITORON = -1;
        private const int MONITOROFF = 2;
        private const int MONITORSTANBY = 1;
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when someone has subscribed; ScrollViewerWidth uses it to notify
        /// bindings.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public int DocId
        {
            get { return _docId; }
            // Removing the handler before adding it means assigning the same document again does
            // not subscribe twice. If no document matches the id, for example -1, nothing is
            // subscribed.
            set
            {
                _docId = value;
                this.addFileDoalog.DocId = _docId;
                this.cameraSettings.DocId = _docId;
                Document doc = DocumentManager.GetDocument(_docId);

                if (doc != null)
                {
                    doc.DocumentChanged -= new DocumentChangedEventHandle(OnDocumentChanged);
                    doc.DocumentChanged += new DocumentChangedEventHandle(OnDocumentChanged);

                }
            }
        }
        async void OnDocumentChanged(object sender, DocumentChangedEventArgs e) { 
            // Returns at once for any change type except AddCamera, AddScreenCapture and None, and
            // also when the sender is not a Document with a Sequence.
            if (e.Type != DocumentChangedEventArgs.ChangeType.AddCamera &&
                e.Type != DocumentChangedEventArgs.ChangeType.AddScreenCapture &&
                e.Type != DocumentChangedEventArgs.ChangeType.None) return;

            Document doc = sender as Document;
            if (doc == null || doc.Sequence == null) return;
        }

        
         public double ScrollViewerWidth { get => _scrollViewerWidth; set { _scrollViewerWidth = value; OnPropertyChanged("ScrollViewerWidth"); } }

        public void SetScrollWidth(double width)
        {
            // Subtracts the preview's actual width and an 8-pixel gap, then keeps the result at 10
            // or more. With width 1200 and a preview 800 wide the result is 392; with width 500 it
            // is 10.
            this.ScrollViewerWidth = Math.Max(10, width - PreviewControl._previewControl.ActualWidth - 8);
        }

        private async void Tittle_Click(object sender, RoutedEventArgs e)
        {

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window first, then calls ConfigureUtils with true to update the stored
            // window rectangle.
            Close();
            ConfigureUtils.SetWindowRectForBRIVERIA(true);
        }


        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets MaxWidth and MaxHeight for the current monitor before toggling, so maximizing
            // fills the working area.
            SetWindow();
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;


        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void LibraryPage_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindow();
            // Seeks back to the beginning and then to the ruler's white marker, but only in record
            // view when no preview is running.
            if (!PreviewControl._previewControl.IsPreviewing  &&  PreviewControl._previewControl.IsRecordView)
            {
                CaptureManager.SeekBegin(true, true, null);
                CaptureManager.Seek(TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue, true);
            }
        }

        #region SIOCapture

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {

        }
        #endregion

        #region 最大化最小化

        /// <summary>
        /// Window message hook for WM_SYSCOMMAND; each case only breaks, and handled is never set,
        /// so every message still gets default processing.
        /// </summary>
        private IntPtr MessageProc(IntPtr hwnd, int msg, IntPtr wParam,
                                    IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                // The low four bits of a system command's wParam are used by the system, so they
                // are masked off before the comparison.
                switch (wParam.ToInt32() & 0xFFF0)
                {
                    case SC_MONITORPOWER:

                        break;

                    case SC_MAXIMIZE:


                        break;

                    case SC_SCREENSAVE:


                        break;

                    case SC_CLOSE:


                        break;

                    case 0xF012:

                        break;
                }
            }
            return IntPtr.Zero;
        }
        #endregion

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Marks the event handled so parent elements do not react to the drag too.
            e.Handled = true;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove returns after the mouse button is released, so the detach info is saved
                // with the final position.
                DragMove();
                Settings.Settings.Instance.SetBRIVERIADetachInfo();

            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // A double-click toggles the maximized state like the max button, and then sets
            // MaxButton by hand because this path does not go through the button.
            if (e.ClickCount == 2)
            {
                SetWindow();
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                MaxButton.IsChecked = (WindowState == WindowState.Maximized);
            }
        }


        /// <summary>
        /// Converts the monitor's working area from device pixels to device-independent units. At
        /// 150% scaling M11 is 1/1.5, so a 2880×1680 working area becomes MaxWidth 1920 and
        /// MaxHeight 1120. EnsureHandle creates the window handle if needed, so this also works
        /// before the window is shown.
        /// </summary>
        public void SetWindow()
        {
            Window _this = (Window)this;
            var helper = new WindowInteropHelper(this);
            // 获取窗口句柄
            var source = HwndSource.FromHwnd(helper.EnsureHandle());
            // 获取缩放系数
            Matrix matrix = source.CompositionTarget.TransformFromDevice;
            double dpiWidthFactor = matrix.M11;
            double dpiHeightFactor = matrix.M22;

            var m_winHandle = new WindowInteropHelper(_this).Handle;

            var screen = System.Windows.Forms.Screen.FromHandle(m_winHandle);

            MaxHeight = screen.WorkingArea.Height * dpiHeightFactor;
            MaxWidth = screen.WorkingArea.Width * dpiWidthFactor;
        }

        public void DisableSetWindow()
        {
            // Takes the settings' multi-screen rectangle as the size limit as it is, with no DPI
            // conversion.
            Settings.Settings.BRIVERIARect briveriaRect = Settings.Settings.Instance.GetMultiScreenSeriesRect();
            MaxHeight = briveriaRect.Height;
            MaxWidth = briveriaRect.Width;
        }

        public void ASUSAPISetting()
        {
        }

        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.isMulti = false;
            DetachState = WindowState;
            if(DetachState == WindowState.Normal)
            {
                DetachRect = new Rect(this.Left, this.Top, this.Width, this.Height);
            }
            if(Settings.Settings.Instance.IsBRIVERIA)
            {
                Settings.Settings.BRIVERIARect briveriaRect = Settings.Settings.Instance.GetMultiScreenSeriesRect();
                // When the settings rectangle is narrower or shorter than 100, the code tests
                // whether the page lies inside that rectangle grown by 300 on every side. For a
                // rectangle from (0,0) to (80,80), a page at (-200,-100) with size 250×150 ends at
                // (50,50), so the flag becomes true.
                if(briveriaRect.Width < 100 || briveriaRect.Height < 100)
                {
                    Rect _libraryRect = new Rect(LibraryPage._libraryPage.Left, LibraryPage._libraryPage.Top, LibraryPage._libraryPage.Width, LibraryPage._libraryPage.Height);
                    if(_libraryRect.Left >= briveriaRect.left - 300 && _libraryRect.Top >= briveriaRect.top - 300 && _libraryRect.Right <= briveriaRect.right + 300 && _libraryRect.Bottom <= briveriaRect.bottom + 300)
                    {
                        Settings.Settings.Instance.IsInScreenPadFormRect = true;
                    }
                    else
                    {
                        Settings.Settings.Instance.IsInScreenPadFormRect = false;
                    }
                }
            }
            MainWindow._mainWindow.stagePreviewPanel.Visibility = Visibility.Collapsed;
            PreviewControl._previewControl.RecordToggleButton.Visibility = Visibility.Visible;

            // In record view the record toggle and ruler stay in recording mode, and the preview
            // seeks to the ruler position unless a recording is running; otherwise edit mode is
            // shown.
            if (PreviewControl._previewControl.IsRecordView)
            {
                PreviewControl._previewControl.RecordToggleButton.IsChecked = true;
                TimelineControl._timeLineControl.UpdateRulerVisable(true);
                PreviewControl._previewControl.EditButtonStackVisable(false);
                PreviewControl._previewControl.RecordButtonStackVisable(true);
                if (!PreviewControl._previewControl.IsRecording)
                {
                    PreviewControl._previewControl.Seek(TimelineControl._timeLineControl.RulerSlider.CurrentValue, PreviewControl.ViewType.Record, false, PreviewControl.SeekPhase.None);
                }
            }
            else
            {
                PreviewControl._previewControl.RecordToggleButton.IsChecked = false;
                TimelineControl._timeLineControl.UpdateRulerVisable(false, true);
            }
            // While recording, the record button works only on the main preview, not on the stage
            // preview.
            if (PreviewControl._previewControl.IsRecording)
            {
                StagePreviewControl._stagePreviewControl.RecButton.IsEnabled = false;
                PreviewControl._previewControl.RecButton.IsEnabled = true;
            }
           
            this.WindowState = WindowState.Minimized;
            // A WPF element can have only one parent panel, so the source panel must be removed
            // from this grid before it is added to the main window's grid1.
            LibraryPageGrid.Children.Remove(MainWindow._mainWindow.sourcePanel);
            
            LibraryControl._libraryControl.ChangeUiForNomarl();
            MainWindow._mainWindow.grid1.Children.Add(MainWindow._mainWindow.sourcePanel);
            MainWindow._mainWindow.mainContainer.AllowDrop = false;
            // Sets both source distances to their largest value.
            MainWindow._mainWindow.SourceDistanceX = double.MaxValue;
            MainWindow._mainWindow.SourceDistanceY = double.MaxValue;
            // Applies the grid change only to the last title view control in the list.
            TitleViewControl._titleViewControls.Last().ChangeGridAfterBRIVERIA();
            TxViewControl._txViewControl.ChangeNormal(); 
            LibraryControl._libraryControl.ChangeUiAfterBRIVERIA();
            Settings.Settings.Instance.IsInScreenPad = false;


        }

        /// <summary>
        /// Lets other code keep MaxButton in step with a window state that was changed outside this
        /// page.
        /// </summary>
        public void ChangeMaxButtonState(bool WindowMax)
        {
            if(WindowMax)
            {
                MaxButton.IsChecked = true;
            }
            else
            {
                MaxButton.IsChecked = false;
            }
        }
    }
}
