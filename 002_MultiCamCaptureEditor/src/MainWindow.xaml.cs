/*
 * Runs the main editor window. The constructor creates an empty document and gives its id to the
 * source, preview and timeline panels. Window_Loaded fills the source library, installs the hotkey
 * and device hooks and, in IsBRIVERIA mode, decides whether sourcePanel moves into a separate
 * LibraryPage window. Capture-engine errors, device arrival or removal and display changes lead to
 * rebuilding or restarting captures through Capture.CaptureManager, with UI work marshalled onto
 * the dispatcher. A large PreviewKeyDown handler maps shortcuts to the existing button handlers,
 * by raising synthetic events or by passing throw-away controls whose DataContext carries the
 * target model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Library;
using MultiCamCaptureEditor.Model;
using MultiCamCaptureEditor.Utils;
using AppSettings = MultiCamCaptureEditor.Controls.Settings.Settings;
using static MultiCamCaptureEditor.PreviewControl;

namespace MultiCamCaptureEditor
{
    public partial class MainWindow : CMainWindow
    {
        /// <summary>
        /// Win32 message id for a registered hotkey. WndProc acts on it only when wParam equals the
        /// id that AppSettings returns for "Start/StopRecording".
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Window_Loaded routes these message ids through _hook: device changes go to
        /// OnDeviceChanging and power broadcasts go to OnPowerModeChanged.
        /// </summary>
        private static readonly int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Device-type value, read at byte offset 4 of the broadcast header, that marks a
        /// device-interface notification. OnDeviceChanging parses only these notifications any
        /// further.
        /// </summary>
        private static readonly int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private static readonly int WM_POWERBROADCAST = 0x0218;
        public static readonly int IntelEncoder = 1;
        public static readonly int CudaEncoder = 2;

        /// <summary>
        /// Assigned in the constructor. Static helpers such as RestoreCamera reach the window
        /// through it, so it is null until a MainWindow has been constructed.
        /// </summary>
        public static MainWindow _mainWindow;
        /// <summary>
        /// Window list indexed from 2 by GetHandleByIndex. Indexes 0 and 1 never map into it.
        /// </summary>
        public static List<Capture.AppWndInfo> appWndInfos = new List<Capture.AppWndInfo>();
        private static Capture.CaptureManager ins = Capture.CaptureManager.Instance;

        [DllImport("CaptureUtils.dll", EntryPoint = "GetCurrMillis", CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong GetCurrMillis();

        /// <summary>
        /// TrialTimeSetup creates the trial timer, and RecordingTimerSetup creates the recording
        /// blink timer and the overlay image at the very end of Window_Loaded.
        /// UpdateRecordingTimerState therefore does nothing until load has finished.
        /// </summary>
        private DispatcherTimer _trialDispatcherTimer;
        private DispatcherTimer _recordingTimer;
        private DrawingImage _redEllipse;

        /// <summary>
        /// Hosted in mainPageFrame, which the constructor collapses.
        /// </summary>
        public SettingsPage Settings_MultipleView = new SettingsPage();
        /// <summary>
        /// Set to true by sourcePanelDetach once sourcePanel lives in LibraryPage. Drag-detach and
        /// the drop handler refuse to run while it is true, and IsMonitorCountChange uses it to
        /// choose between closing the page and detaching.
        /// </summary>
        public bool isMulti = false;
        /// <summary>
        /// Stays -1 only until the constructor creates the empty document.
        /// </summary>
        private int _docId = -1;
        private SequenceModel _sequenceModel = null;
        private Win32Hook _hook = new Win32Hook();
        /// <summary>
        /// Snapshots of the last device enumeration, filled in Window_Loaded. UpdateCamera and
        /// UpdateAudioDevice compare each new enumeration against them and then replace them. While
        /// a snapshot is null, AddedList and RemovedList return empty lists.
        /// </summary>
        private IList<Capture.DeviceInfo> _cameras = null;
        private IList<Capture.DeviceInfo> _mics = null;
        /// <summary>
        /// When true, sourcePanelDetach shows the library page at Opacity 0 and starts
        /// MoveToCPanel. MoveToCPanel clears the flag on the dispatcher after the move. AfterDetach
        /// and IsMonitorCountChange also set it before detaching.
        /// </summary>
        public bool isMoveScreenPad = false;
        /// <summary>
        /// Written by AfterDetach from the saved maximized flag when the saved detached layout is
        /// not in the pad.
        /// </summary>
        private WindowState BRIVERIAState = WindowState.Normal;
        private bool SourceDragStart = false;
        /// <summary>
        /// Window-relative point of the last left press on the source panel. double.MaxValue means
        /// no press is recorded, and sourcePanel_MouseMove then never starts a drag. A double click
        /// on the title grid resets both values.
        /// </summary>
        public double SourceDistanceX = double.MaxValue;
        public double SourceDistanceY = double.MaxValue;
        /// <summary>
        /// PreviewKeyDown reads these flags and skips the shortcuts that would take plain keys,
        /// such as arrows and single letters, away from text entry or the PIP popup.
        /// </summary>
        public bool IsTextInput = false;
        public bool IsPipPopUp = false;
        /// <summary>
        /// OnPowerModeChanged sets this on automatic resume. The next window activation or
        /// recording hotkey clears it and calls RestoreCamera once.
        /// </summary>
        private bool isResumed = false;

        /// <summary>
        /// _mainWindow is published right after InitializeComponent. The empty document is created
        /// before its id is pushed to the three panels and to the SequenceModel that becomes the
        /// timeline's DataContext.
        /// </summary>
        public MainWindow()
        {
            Trace.WriteLine("MCCE:Start main window");
            InitializeComponent();
            _mainWindow = this;
            DBManager.StartDB();
            mainPageFrame.Content = Settings_MultipleView;
            mainPageFrame.Visibility = Visibility.Collapsed;
            _docId = DocumentManager.CreateEmptyDocument(5, true);
            ExportAsVideoFile.UpdateExportName(true);
            // All three panels and the sequence model share one document id. The DocId setter
            // keeps them in step when the document changes later.
            sourcePanel.DocId = _docId;
            previewPanel.DocId = _docId;
            timeline.DocId = _docId;
            _sequenceModel = new SequenceModel();
            _sequenceModel.DocID = _docId;
            timeline.DataContext = _sequenceModel;
            LibraryPage._libraryPage = new LibraryPage();
            Capture.CaptureManager.SetAudioThumbnailImagePath(AppDomain.CurrentDomain.BaseDirectory + "Assets\\pic_audio@3x.png");
            // Registered with handledEventsToo set to true, so presses and moves reach these
            // handlers even after a child control inside the source panel has marked them handled.
            // Together the two handlers implement drag-to-detach.
            sourcePanel.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(sourcePanel_MouseDown), true);
            sourcePanel.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(sourcePanel_MouseMove), true);
            // OnErrorOccured does its UI lookups and recovery through Dispatcher.Invoke and
            // BeginInvoke rather than touching controls directly.
            Capture.CaptureManager.ErrorOccuredEvent += OnErrorOccured;
            // A static system event. Its handler re-reads the monitors and reapplies window size
            // limits.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            isMoveScreenPad = false;
        }

        /// <summary>
        /// Handles capture-engine errors for a single source track. The source item is looked up
        /// synchronously on the UI thread because the recovery code needs it. Tracks with no
        /// matching item are ignored, and the recovery itself is queued with BeginInvoke.
        /// </summary>
        private void OnErrorOccured(int msg)
        {
            // The track id sits above bit 16 and the error code in the low 16 bits. For example,
            // msg 0x00030214 gives trackId 3 and code 0x214, which is 532.
            ulong trackId = (ulong)(msg >> 16);
            SourceItem item = null;
            Dispatcher.Invoke(new Action(() =>
            {
                // SingleOrDefault throws if two source items share a TrackId, so track ids must be
                // unique within the panel.
                item = LibraryControl._libraryControl.SourceItemPanel.Children
                    .OfType<SourceItem>()
                    .SingleOrDefault(source => source.TrackId == trackId);
            }));

            if (item == null)
                return;

            // Codes other than 2 and 532 fall through with no action.
            switch (msg & 0xFFFF)
            {
                // Code 2 falls back to a full-screen capture of the first enumerated monitor. It
                // clears the track's recording bookkeeping, sizes the setup to that monitor and
                // switches the handle to FULLSCREEN_HANDLE. It then runs Delete, CreateCamera,
                // Connect and Preview, the same order RecreateScreenCapture uses.
                case 2:
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        StopRecordForError(trackId);
                        // First throws if EnumerateMoniter returns no monitors.
                        Capture.MonitorInfo monitor = Capture.CaptureManager.EnumerateMoniter().First();
                        ScreenSettings_Dialog.RECT rect = default(ScreenSettings_Dialog.RECT);
                        rect.top = monitor.mRect.top;
                        rect.bottom = monitor.mRect.bottom;
                        rect.left = monitor.mRect.left;
                        rect.right = monitor.mRect.right;
                        item.SetupInfo.Height = rect.Height;
                        item.SetupInfo.Width = rect.Width;
                        item.SetupInfo.MonitorIdentifer = monitor.mIdentifer;
                        Capture.CaptureManager.Delete(item.VideoInfo.ID, 0, item.Hwnd);
                        item.SetupInfo.Handle = ScreenSettings_Dialog.FULLSCREEN_HANDLE;
                        item.SetupInfo.CapRect = new Capture.CaptureRect(rect.top, rect.bottom, rect.left, rect.right);
                        Capture.CaptureManager.CreateCamera(item.VideoInfo.ID, item.SetupInfo);
                        Capture.CaptureManager.Connect(item.VideoInfo.ID, IntPtr.Zero, item.Hwnd);
                        Capture.CaptureManager.Preview(item.VideoInfo.ID);
                        // If the screen settings dialog is open for this track, its list is
                        // refreshed and selectChangeApply is set, so the dialog shows the new
                        // full-screen setup.
                        if (ScreenSettings_Dialog._screenSettings_Dialog.IsThisShow(trackId))
                        {
                            ScreenSettings_Dialog._screenSettings_Dialog.UpdateSettingList(trackId);
                            ScreenSettings_Dialog._screenSettings_Dialog.selectChangeApply = true;
                        }
                    }));
                    break;
                // Code 532 reads the current rect of the captured window handle and rebuilds the
                // capture at that rect, keeping the same handle.
                case 532:
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        StopRecordForError(trackId);
                        ScreenSettings_Dialog.RECT rect = default(ScreenSettings_Dialog.RECT);
                        ScreenSettings_Dialog.GetWindowRect(item.SetupInfo.Handle, ref rect);
                        RecreateScreenCapture(item, rect);
                    }));
                    break;
            }
        }

        /// <summary>
        /// Rebuilds a screen capture at a new rect. CapRect, Height and Width are written into
        /// item.SetupInfo before CreateCamera, which receives that setup. The old capture is
        /// deleted first, and the new one is connected to the item's window and put into preview.
        /// </summary>
        private static void RecreateScreenCapture(SourceItem item, ScreenSettings_Dialog.RECT rect)
        {
            item.SetupInfo.CapRect = new Capture.CaptureRect(rect.top, rect.bottom, rect.left, rect.right);
            item.SetupInfo.Height = rect.Height;
            item.SetupInfo.Width = rect.Width;
            Capture.CaptureManager.Delete(item.VideoInfo.ID, 0, item.Hwnd);
            Capture.CaptureManager.CreateCamera(item.VideoInfo.ID, item.SetupInfo);
            Capture.CaptureManager.Connect(item.VideoInfo.ID, IntPtr.Zero, item.Hwnd);
            Capture.CaptureManager.Preview(item.VideoInfo.ID);
        }

        /// <summary>
        /// Does nothing unless a recording is running. Otherwise it clears ClipOutNeedUpdate on
        /// every clip of the failed track, and on each Main or PIP clip whose SourceTrack is that
        /// track. Both passes look only at this one track id.
        /// </summary>
        private void StopRecordForError(ulong trackId)
        {
            Track track = DocumentManager.GetDocument(DocId).Sequence.GetTrack(trackId);
            if (!PreviewControl._previewControl.IsRecording)
                return;

            for (int i = 0; i < track.GetClipCount(); i++)
            {
                Clip clip = track.GetClip(i, ulong.MaxValue);
                if (clip.ClipOutNeedUpdate)
                    clip.ClipOutNeedUpdate = false;
            }

            Sequence sequence = DocumentManager.GetDocument(DocId).Sequence;
            for (int t = 0; t < sequence.GetTrackCount(); t++)
            {
                Track mainTrack = sequence.GetTrack(t);
                if (mainTrack.Type != Track.TrackType.Main && mainTrack.Type != Track.TrackType.PIP)
                    continue;

                for (int c = 0; c < mainTrack.GetClipCount(); c++)
                {
                    Clip clip = mainTrack.GetClip(c, ulong.MaxValue);
                    if (clip.ClipOutNeedUpdate && clip.SourceTrack.Id == trackId)
                        clip.ClipOutNeedUpdate = false;
                }
            }
        }

        /// <summary>
        /// Ignores unknown ids and the current id. On a real change it pushes the id to the panels
        /// and the sequence model, selects track 0 as both current and last selected, and refreshes
        /// the timeline edit buttons. The new document must contain at least one track.
        /// </summary>
        public int DocId
        {
            get { return _docId; }
            set
            {
                Document document = DocumentManager.GetDocument(value);
                if (_docId != value && document != null)
                {
                    _docId = value;
                    sourcePanel.DocId = _docId;
                    previewPanel.DocId = _docId;
                    timeline.DocId = _docId;
                    Track firstTrack = document.Sequence.GetTrack(0);
                    timeline.SelectTrackId = firstTrack.Id;
                    timeline.LastSelectTrackId = firstTrack.Id;
                    TimelineControl._timeLineControl.UpdateEditButtonState();
                    _sequenceModel.DocID = _docId;
                }
            }
        }

        /// <summary>
        /// Environment.Exit ends the whole process, including any windows or foreground threads
        /// still running.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// With no unsaved changes, it releases the capture engine and closes at once. Otherwise
        /// IsSave_Dialog puts the user's answer in SettingManager's SaveEnum. Yes stops any
        /// recording, sets SaveDeal to dealClose and runs Save As without closing here. No stops
        /// recording, releases and closes. Any other answer leaves the window open.
        /// </summary>
        private async void CloseButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            if (!PreviewControl._previewControl.isChange)
            {
                Capture.CaptureManager.Release();
                Close();
                return;
            }

            IsSave_Dialog contentDialog = new IsSave_Dialog();
            contentDialog.Owner = _mainWindow;
            contentDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (PreviewControl._previewControl.IsRecording)
                contentDialog.Text = StringTranslator.GetString("IsStopRecordAndSave");
            else
                contentDialog.Text = StringTranslator.GetString("IsSaveProject");
            contentDialog.ShowDialog();

            if (SettingManager.GetData().SaveEnum == SaveEnum.Yes)
            {
                SettingManager.GetData().SaveDeal = SaveDeal.dealClose;
                if (PreviewControl._previewControl.IsRecording)
                    await StopRecord();
                SaveAsControl._saveAsControl.SaveAsMCCE();
            }
            else if (SettingManager.GetData().SaveEnum == SaveEnum.No)
            {
                if (PreviewControl._previewControl.IsRecording)
                    await StopRecord();
                Capture.CaptureManager.Release();
                Close();
            }
        }

        /// <summary>
        /// Stops recording by calling the record button's click handler, the same handler the
        /// start/stop hotkey uses. Callers only await it while IsRecording is true.
        /// </summary>
        private async Task StopRecord()
        {
            PreviewControl._previewControl.RecordButton_Click(null, null);
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Limits are computed before the state flips, so maximizing uses the working area of the
        /// screen the window is on now.
        /// </summary>
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            SetWindow();
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Caps MaxWidth and MaxHeight at the working area of the window's current screen. The
        /// working area excludes the taskbar, and TransformFromDevice converts it from device
        /// pixels to WPF units. At 150% scaling, a 2880 by 1728 working area with M11 and M22 of
        /// 1/1.5 gives 1920 by 1152. The window must already have a PresentationSource.
        /// </summary>
        private void SetWindow()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            Matrix transform = source.CompositionTarget.TransformFromDevice;
            IntPtr handle = new WindowInteropHelper(this).Handle;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(handle);
            MaxHeight = screen.WorkingArea.Height * transform.M22;
            MaxWidth = screen.WorkingArea.Width * transform.M11;
        }

        /// <summary>
        /// Starts drag-to-detach only when the left button is held, IsBRIVERIA is on, the panel is
        /// still docked, a press point was recorded and the pointer has moved at least 30 units on
        /// either axis. For example, with a press at (100,200), moving to (120,215) does nothing,
        /// but (131,200) starts the drag.
        /// </summary>
        private void sourcePanel_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = false;
            LibraryControl library = sender as LibraryControl;
            if (sender == null
                || e.LeftButton != MouseButtonState.Pressed
                || isMulti
                || !AppSettings.Instance.IsBRIVERIA
                || SourceDistanceX == double.MaxValue
                || SourceDistanceY == double.MaxValue)
                return;

            Point position = e.GetPosition(this);
            if (Math.Abs(position.X - SourceDistanceX) < 30 && Math.Abs(position.Y - SourceDistanceY) < 30)
                return;

            // Presses that began on scroll thumbs, repeat buttons, title-editing parts or the
            // named item elements stay with those controls and never start a detach.
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element is Thumb
                || element is RepeatButton
                || element.Name.Equals("TitleTextEditBox")
                || element.Name.Equals("TitlePreviewGrid")
                || element.Name.Equals("border")
                || element.Name.Equals("Bg")
                || element.Name.Equals("show")
                || element.DataContext is TitleText
                || element.Name.Equals("ItemName")
                || element.Name.Equals("TitlePreviewScrollViewer"))
                return;

            // MainWindow_DropAsync checks for this marker text, so drops of other data are
            // ignored. DoDragDrop blocks until the drag ends, so SourceDragStart is set only
            // afterwards.
            DataObject data = new DataObject();
            data.SetText("this Detach Drop");
            mainContainer.AllowDrop = true;
            DragDrop.DoDragDrop(library, data, DragDropEffects.Move);
            SourceDragStart = true;
        }

        /// <summary>
        /// Detaches only when the dropped payload carries the marker text and the panel is still
        /// docked.
        /// </summary>
        private void MainWindow_DropAsync(object sender, DragEventArgs e)
        {
            if (!isMulti && (e.Data as DataObject).GetText().Equals("this Detach Drop"))
                sourcePanelDetach(false);
        }

        /// <summary>
        /// Moves sourcePanel out of grid1 into a new LibraryPage window and switches the main
        /// window to its stage-preview layout. In IsBRIVERIA mode it returns with nothing changed
        /// if IsScreenPadExist is false, and isfirst makes the main window the page's owner. When
        /// isMoveScreenPad is set, the page stays invisible until MoveToCPanel finishes; otherwise
        /// it reopens at its remembered DetachState and DetachRect.
        /// </summary>
        public void sourcePanelDetach(bool isfirst = false)
        {
            if (AppSettings.Instance.IsBRIVERIA)
            {
                Trace.WriteLine("MCCE: Settings.Instance.IsInScreenPadFormRect value is " + AppSettings.Instance.IsInScreenPadFormRect.ToString());
                if (!AppSettings.Instance.IsScreenPadExist())
                {
                    isMoveScreenPad = false;
                    return;
                }
            }

            // The panel has to leave grid1 before LibraryPageGrid adopts it, because a WPF element
            // can have only one parent.
            grid1.Children.Remove(sourcePanel);
            stagePreviewPanel.Visibility = Visibility.Visible;
            stagePreviewPanel.UpdateCameras(PreviewControl._previewControl.CameraList);
            PreviewControl._previewControl.RecordToggleButton.Visibility = Visibility.Collapsed;
            PreviewControl._previewControl.RecButton.Margin = new Thickness(5, 5, 0, 0);
            PreviewControl._previewControl.EditButtonStackVisable(true);
            PreviewControl._previewControl.RecordButtonStackVisable(false);
            TimelineControl._timeLineControl.UpdateRulerVisable(true, true);

            // Each detach creates a new LibraryPage and replaces the static instance that other
            // code reaches.
            LibraryPage._libraryPage = new LibraryPage();
            LibraryControl._libraryControl.ChangeUiForDetach();
            LibraryPage._libraryPage.DocId = DocId;
            LibraryPage._libraryPage.LibraryPageGrid.Children.Add(sourcePanel);
            LibraryPage._libraryPage.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            LibraryPage._libraryPage.Topmost = true;

            // While recording, control of the recording moves with the layout: the stage preview's
            // record button is enabled and the docked one is disabled.
            if (PreviewControl._previewControl.IsRecording)
            {
                StagePreviewControl._stagePreviewControl.RecButton.IsEnabled = true;
                PreviewControl._previewControl.RecButton.IsEnabled = false;
            }

            if (AppSettings.Instance.IsBRIVERIA)
            {
                if (isfirst)
                    LibraryPage._libraryPage.Owner = this;
                if (AppSettings.Instance.IsInScreenPadFormRect)
                    isMoveScreenPad = true;
                if (isMoveScreenPad)
                {
                    LibraryPage._libraryPage.Opacity = 0;
                    LibraryPage._libraryPage.Show();
                }
            }

            if (!isMoveScreenPad || !AppSettings.Instance.IsBRIVERIA)
            {
                LibraryPage._libraryPage.Show();
                // A minimized state is never restored; it becomes Normal. The saved rect is
                // applied only to a Normal window and only when both its width and height are
                // non-zero, so a page with no saved rect keeps CenterScreen.
                WindowState detachState = LibraryPage._libraryPage.DetachState;
                if (detachState == WindowState.Minimized)
                    detachState = WindowState.Normal;
                LibraryPage._libraryPage.WindowState = detachState;
                if (detachState == WindowState.Maximized)
                    LibraryPage._libraryPage.ChangeMaxButtonState(true);

                Rect detachRect = LibraryPage._libraryPage.DetachRect;
                if (detachState == WindowState.Normal && detachRect.Width != 0 && detachRect.Height != 0)
                {
                    LibraryPage._libraryPage.Left = detachRect.Left;
                    LibraryPage._libraryPage.Top = detachRect.Top;
                    LibraryPage._libraryPage.Width = detachRect.Width;
                    LibraryPage._libraryPage.Height = detachRect.Height;
                }
            }

            LibraryControl._libraryControl.ChangeUiForBRIVERIADiffResolution(false, false);
            // Topmost stays on only while the page is being shown and laid out, then it is
            // released.
            LibraryPage._libraryPage.Topmost = false;
            PreviewControl._previewControl.SetCameraSize();
            // isMulti is set before SwitchView, so the view is rebuilt for the detached layout,
            // keeping the current record or edit mode.
            isMulti = true;
            PreviewControl._previewControl.SwitchView(PreviewControl._previewControl.IsRecordView ? ViewType.Record : ViewType.Edit);

            if (!AppSettings.Instance.IsBRIVERIA)
                return;

            Trace.WriteLine("MCCE: while start detach, isMoveScreenPad value is " + isMoveScreenPad.ToString());
            if (isMoveScreenPad)
            {
                TxViewControl._txViewControl.ChangeDetach(true);
                // The screen1 series gets the first layout flag only. screen2 and screen3 count as
                // the wide series, which also sets the second flag and the wide title grid.
                StringBuilder seriesType = AppSettings.Instance.GetMutiScreenSeriesType();
                bool isWideSeries = seriesType.Equals(AppSettings.Instance.screen2) || seriesType.Equals(AppSettings.Instance.screen3);
                LastTitleView.ChangeGridForBRIVERIALibra(isWideSeries);

                if (seriesType.Equals(AppSettings.Instance.screen1))
                    LibraryControl._libraryControl.ChangeUiForBRIVERIADiffResolution(true, false);
                else if (isWideSeries)
                    LibraryControl._libraryControl.ChangeUiForBRIVERIADiffResolution(true, true);

                // The move runs on a new thread, given the page's title. Meanwhile the UI thread
                // goes on to SetWindowRectForBRIVERIA and sets IsInScreenPad.
                LibraryPage._libraryPage.DisableSetWindow();
                StringBuilder title = new StringBuilder(LibraryPage._libraryPage.Title);
                Thread moveThread = new Thread(new ParameterizedThreadStart(MoveToCPanel));
                moveThread.Start(title);
                ConfigureUtils.SetWindowRectForBRIVERIA(true, true, true, false, default(Rect));
                AppSettings.Instance.IsInScreenPad = true;
            }
            else
            {
                // When the page is not moved, the detached layout is passed to
                // SetWindowRectForBRIVERIA with the third flag false.
                ConfigureUtils.SetWindowRectForBRIVERIA(true, true, false, false, default(Rect));
            }
        }

        /// <summary>
        /// Runs on the thread started by sourcePanelDetach. Only MoveWindowToCPancel runs on that
        /// thread; every change to the page is posted back to the dispatcher, because WPF windows
        /// may only be touched from their own thread. Whatever the move returns, the page becomes
        /// visible again and isMoveScreenPad is cleared, and only a successful move maximizes it.
        /// </summary>
        private async void MoveToCPanel(object obj)
        {
            StringBuilder title = new StringBuilder(obj.ToString());
            bool moved = AppSettings.Instance.MoveWindowToCPancel(title);
            Trace.WriteLine("MCCE: MoveToCPanel result is " + moved.ToString());
            await Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                isMoveScreenPad = false;
                LibraryPage._libraryPage.Opacity = 1;
                LibraryPage._libraryPage.SetWindow();
                if (moved)
                {
                    LibraryPage._libraryPage.WindowState = WindowState.Maximized;
                    LibraryPage._libraryPage.ChangeMaxButtonState(true);
                }
            }));
        }

        /// <summary>
        /// Counterpart of MoveToCPanel for the main window, started from Window_Loaded after it set
        /// Opacity 0. After the move it clears the library page's owner, recomputes size limits for
        /// the current screen, and goes Normal then Maximized so that a new maximize takes effect.
        /// It then restores full opacity.
        /// </summary>
        private async void MoveToBPanelAsync(object obj)
        {
            StringBuilder title = obj as StringBuilder;
            AppSettings.Instance.MoveWindowToBPancel(title);
            await Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                LibraryPage._libraryPage.Owner = null;
                SetWindow();
                WindowState = WindowState.Normal;
                WindowState = WindowState.Maximized;
                Opacity = 1;
            }));
        }

        /// <summary>
        /// Records the press point in the same window coordinates that sourcePanel_MouseMove
        /// measures against.
        /// </summary>
        private void sourcePanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SourceDistanceX = e.GetPosition(this).X;
                SourceDistanceY = e.GetPosition(this).Y;
            }
        }

        /// <summary>
        /// Startup runs in a fixed order: trial timer, decoder and file-name setup, then library
        /// content. The library gets either default black and blank items plus all cameras, or the
        /// start project. Then come timeline selection, settings, the hotkey and device hooks,
        /// device and monitor snapshots, the IsBRIVERIA layout and finally the blink timer.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TrialTimeSetup();
            Capture.CaptureManager.AddMultiLanguage("System Audio", StringTranslator.GetString("SystemAudioString"));
            ConfigureUtils.registerCFHDDecoder();
            LibraryControl._libraryControl.BlackButton.MouseLeftButtonDown += TimelineControl._timeLineControl.OnBlackWhiteTapped;
            LibraryControl._libraryControl.BlankButton.MouseLeftButtonDown += TimelineControl._timeLineControl.OnBlackWhiteTapped;
            LibraryControl._libraryControl.BlackButtonCopy.MouseLeftButtonDown += TimelineControl._timeLineControl.OnBlackWhiteTapped;
            LibraryControl._libraryControl.BlankButtonCopy.MouseLeftButtonDown += TimelineControl._timeLineControl.OnBlackWhiteTapped;
            ConfigureUtils.CreatFileName();

            // An empty startProject starts a fresh session. Otherwise the title styles are loaded
            // before the project is opened.
            string startProject = Capture.CaptureManager.GetProjectSetting().startProject;
            if (startProject == string.Empty)
            {
                LibraryControl._libraryControl.AddBlackAndBlankItem();
                LibraryControl._libraryControl.AddAllCameras();
            }
            else
            {
                TxStyleManager.LoadTxStyleFile();
                OpenControl._openControl.OpenFileAsync(startProject);
            }

            ulong emptyTrackId = LibraryControl._libraryControl.SelectEmpty();
            TimelineControl._timeLineControl.UpdateCurrentMainTrackSelection(emptyTrackId);

            // Track 0, when it is the main track, starts on the first source item, and track 1,
            // when present, starts on the second. Both indexes assume the panel already holds that
            // many items.
            Track mainTrack = DocumentManager.GetDocument(_docId).Sequence.GetTrack(0);
            if (mainTrack.IsMainTrack())
                mainTrack.SelectCameraTrackId = (LibraryControl._libraryControl.SourceItemPanel.Children[0] as SourceItem).TrackId;

            TimelineControl._timeLineControl.SelectMulticamTrack();
            TimelineControl._timeLineControl.DeselectCurrentClip();
            LibraryControl._libraryControl.RefreshTrack();
            PreviewControl._previewControl.UpdateStartRecordButton();

            Track secondTrack = DocumentManager.GetDocument(_docId).Sequence.GetTrack(1);
            if (secondTrack != null)
                secondTrack.SelectCameraTrackId = (LibraryControl._libraryControl.SourceItemPanel.Children[1] as SourceItem).TrackId;

            TimelineControl._timeLineControl.UpdateSourceChildren(false, true);
            AppSettings.Instance.Initialize();
            // InstallHotkeyHook adds WndProc to the window's HwndSource, while _hook routes
            // device-change and power messages to their own handlers. Both need the window handle,
            // which exists once Loaded fires.
            InstallHotkeyHook();
            _hook.InitializeHwndSource(this);
            _hook.AddHandler(WM_DEVICECHANGE, new Func<int, IntPtr, IntPtr, bool>(OnDeviceChanging));
            _hook.AddHandler(WM_POWERBROADCAST, new Func<int, IntPtr, IntPtr, bool>(OnPowerModeChanged));
            Capture.CaptureManager.AudioEndPointChangeEvent += OnChkAudioEndPoint;
            // Baseline snapshots. The first device-change refresh compares against these.
            _cameras = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.VideoInput);
            _mics = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.AudioInput);
            StagePreviewControl._stagePreviewControl.ButtonAddHandler();
            // Saved monitor list that IsMonitorResolutionChange and IsMonitorCountChange compare
            // against on later display changes.
            AppSettings.Instance.MonitorInfos = Capture.CaptureManager.EnumerateMoniter().ToList();

            // In IsBRIVERIA mode, the main window is made transparent and moved on another thread.
            // On a supported series with the pad present, the first launch records that the
            // question was asked and then offers to detach; later launches restore the saved
            // layout through AfterDetach. Outside that mode the window is simply maximized on its
            // current screen.
            if (AppSettings.Instance.BRIVERIAInitial())
            {
                LibraryControl._libraryControl.LibraryBottomChange(false);
                StringBuilder title = new StringBuilder(Title);
                Thread moveThread = new Thread(new ParameterizedThreadStart(MoveToBPanelAsync));
                Opacity = 0;
                moveThread.Start(title);
                AppSettings.Instance.IsBRIVERIA = true;

                StringBuilder seriesType = AppSettings.Instance.GetMutiScreenSeriesType();
                if (AppSettings.Instance.IsScreenPadExist()
                    && (seriesType.Equals(AppSettings.Instance.screen1)
                        || seriesType.Equals(AppSettings.Instance.screen2)
                        || seriesType.Equals(AppSettings.Instance.screen3)))
                {
                    if (ConfigureUtils.IsFirstLanunchForBRIVERIA())
                    {
                        ConfigureUtils.SetFirstLanunchValueForBRIVERIA();
                        NomarlDialog dialog = new NomarlDialog();
                        dialog.Owner = this;
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        dialog.Text = StringTranslator.GetString("extendToBRIVERIA_Label");
                        if (dialog.ShowDialog() == true)
                            _mainWindow.sourcePanelDetach(false);
                    }
                    else
                    {
                        AfterDetach();
                    }
                }
            }
            else
            {
                SetWindow();
                WindowState = WindowState.Maximized;
            }

            // Created last, so UpdateRecordingTimerState ignores any call that arrives earlier
            // during load.
            RecordingTimerSetup();
        }

        /// <summary>
        /// Reads the saved layout through GetWindowRectForBRIVERIA. The locals start true and keep
        /// those values if the call leaves them unchanged. A detached layout with the pad still
        /// present is written back and reopened with isfirst true. Otherwise the docked layout is
        /// kept and the library and title views are reset to normal.
        /// </summary>
        public void AfterDetach()
        {
            Rect rect = default(Rect);
            bool isMaximized = true;
            bool isDetached = true;
            bool inScreenPad = true;
            ConfigureUtils.GetWindowRectForBRIVERIA(ref isDetached, ref inScreenPad, ref isMaximized, ref rect);

            if (isDetached && AppSettings.Instance.IsScreenPadExist())
            {
                if (inScreenPad)
                {
                    isMoveScreenPad = true;
                    TxViewControl._txViewControl.ChangeDetach(true);
                }
                else
                {
                    isMoveScreenPad = false;
                    BRIVERIAState = isMaximized ? WindowState.Maximized : WindowState.Normal;
                }
                ConfigureUtils.SetWindowRectForBRIVERIA(true, isDetached, isMoveScreenPad, isMaximized, rect);
                sourcePanelDetach(true);
            }
            else
            {
                isMoveScreenPad = false;
                LibraryControl._libraryControl.LibraryBottomChange(false);
                TxViewControl._txViewControl.ChangeNormal();
            }
        }

        /// <summary>
        /// DragMove throws unless the left button is down, which this check guarantees.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// The press is marked handled. A double click clears the recorded source-panel press so no
        /// drag can start from it. It then toggles maximized with fresh size limits and syncs
        /// MaxButton to the result.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (e.ClickCount == 2)
            {
                SourceDistanceX = double.MaxValue;
                SourceDistanceY = double.MaxValue;
                SetWindow();
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                MaxButton.IsChecked = WindowState == WindowState.Maximized;
            }
        }

        /// <summary>
        /// Uses the same index scheme as GetHandleByIndex and returns whatever rect GetWindowRect
        /// fills in.
        /// </summary>
        public static ScreenSettings_Dialog.RECT GetWindowRecByIndex(int index)
        {
            ScreenSettings_Dialog.RECT rect = default(ScreenSettings_Dialog.RECT);
            ScreenSettings_Dialog.GetWindowRect(GetHandleByIndex(index), ref rect);
            return rect;
        }

        /// <summary>
        /// Indexes 0 and 1, and anything past the list, return IntPtr.Zero, while index 2 maps to
        /// appWndInfos[0]. With three windows, the valid indexes are 2, 3 and 4, because 4 &lt; 3 +
        /// 2.
        /// </summary>
        public static IntPtr GetHandleByIndex(int index)
        {
            if (index < 2 || index >= appWndInfos.Count + 2)
                return IntPtr.Zero;
            return appWndInfos[index - 2].hWindow;
        }

        /// <summary>
        /// A new list replaces the caller's before it is filled, so the caller's previous list
        /// object is left untouched.
        /// </summary>
        public static void FillCapWindowBoxForScreenCapture(ref List<Capture.AppWndInfo> list)
        {
            list = new List<Capture.AppWndInfo>();
            Capture.CaptureManager.EnumerateAppWindow(ref list);
        }

        /// <summary>
        /// Acts only on the recording hotkey. handled stays false and zero is returned for every
        /// message. After a resume, the cameras are restored before anything else, and the record
        /// toggle runs only if GetStartRecordButtonState allows it.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == (int)AppSettings.Instance.GetHotKeyID("Start/StopRecording"))
            {
                if (isResumed)
                {
                    isResumed = false;
                    RestoreCamera();
                }
                if (PreviewControl._previewControl.GetStartRecordButtonState())
                    PreviewControl._previewControl.RecordButton_Click(null, null);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// i counts from the first source track. The leading Main, PIP, Title and Keystroke heads
        /// are skipped by finding the first head of any other type. With heads Main, PIP, Camera,
        /// Microphone, firstSource is 2 and i = 1 targets the Microphone. If no other type exists,
        /// firstSource stays 0.
        /// </summary>
        private void MuteSource(int i)
        {
            int firstSource = 0;
            for (int index = 0; index < _sequenceModel.TrackHeadModels.Count; index++)
            {
                Track.TrackType type = _sequenceModel.TrackHeadModels[index].TrackType;
                if (type != Track.TrackType.Main && type != Track.TrackType.PIP && type != Track.TrackType.Title && type != Track.TrackType.Keystroke)
                {
                    firstSource = index;
                    break;
                }
            }

            // Out-of-range indexes and head types without sound, such as Main, do nothing.
            if (_sequenceModel.TrackHeadModels.Count - firstSource > i)
            {
                TrackHeadModel model = _sequenceModel.TrackHeadModels[i + firstSource];
                if (model.TrackType == Track.TrackType.Video || model.TrackType == Track.TrackType.Microphone
                    || model.TrackType == Track.TrackType.ScreenCapture || model.TrackType == Track.TrackType.Audio
                    || model.TrackType == Track.TrackType.Camera)
                {
                    // The timeline's sound handler is reused through a throw-away ToggleButton
                    // whose DataContext is the model. The model's flag is flipped before that
                    // handler is called.
                    ToggleButton soundSwitch = new ToggleButton();
                    model.TrackSoundOpen = !model.TrackSoundOpen;
                    soundSwitch.DataContext = model;
                    TimelineControl._timeLineControl.HeadSoundSwitch_Click(soundSwitch, null);
                }
            }
        }

        /// <summary>
        /// Uses the same index scheme as MuteSource. It opens screen-capture or camera settings for
        /// the chosen track only if that dialog is not already visible; other track types do
        /// nothing.
        /// </summary>
        private void SettingSource(int i)
        {
            int firstSource = 0;
            for (int index = 0; index < _sequenceModel.TrackHeadModels.Count; index++)
            {
                Track.TrackType type = _sequenceModel.TrackHeadModels[index].TrackType;
                if (type != Track.TrackType.Main && type != Track.TrackType.PIP && type != Track.TrackType.Title && type != Track.TrackType.Keystroke)
                {
                    firstSource = index;
                    break;
                }
            }

            if (_sequenceModel.TrackHeadModels.Count - firstSource > i)
            {
                TrackHeadModel model = _sequenceModel.TrackHeadModels[i + firstSource];
                Button settingButton = new Button();
                settingButton.DataContext = model;
                if (model.TrackType == Track.TrackType.ScreenCapture && !TimelineControl._timeLineControl._screenSettings_Dialog.IsVisible)
                    TimelineControl._timeLineControl.TrackHeadCaptureSetting_Click(settingButton, null);
                else if (model.TrackType == Track.TrackType.Camera && !LibraryControl._libraryControl.cameraSettings.IsVisible)
                    TimelineControl._timeLineControl.TrackHeadCameraSetting_ClickAsync(settingButton, null);
            }
        }

        /// <summary>
        /// Unlike the other digit actions, i indexes the source item panel directly. A synthetic
        /// left mouse-down with timestamp 0 is raised on the item's Row1 to reuse its selection
        /// handling.
        /// </summary>
        private void SelectSource(int i)
        {
            if (IsTextInput || LibraryControl._libraryControl.SourceItemPanel.Children.Count <= i)
                return;

            MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            args.RoutedEvent = Mouse.MouseDownEvent;
            args.Source = LibraryControl._libraryControl.SourceItemPanel.Children[i];
            (LibraryControl._libraryControl.SourceItemPanel.Children[i] as SourceItem).Row1.RaiseEvent(args);
        }

        /// <summary>
        /// Same index scheme and type filter as MuteSource, but it flips TrackSyncOpen and reuses
        /// the timeline's sync handler.
        /// </summary>
        private void TurnSync(int i)
        {
            int firstSource = 0;
            for (int index = 0; index < _sequenceModel.TrackHeadModels.Count; index++)
            {
                Track.TrackType type = _sequenceModel.TrackHeadModels[index].TrackType;
                if (type != Track.TrackType.Main && type != Track.TrackType.PIP && type != Track.TrackType.Title && type != Track.TrackType.Keystroke)
                {
                    firstSource = index;
                    break;
                }
            }

            if (_sequenceModel.TrackHeadModels.Count - firstSource > i)
            {
                TrackHeadModel model = _sequenceModel.TrackHeadModels[i + firstSource];
                if (model.TrackType == Track.TrackType.Video || model.TrackType == Track.TrackType.Microphone
                    || model.TrackType == Track.TrackType.ScreenCapture || model.TrackType == Track.TrackType.Audio
                    || model.TrackType == Track.TrackType.Camera)
                {
                    ToggleButton syncSwitch = new ToggleButton();
                    model.TrackSyncOpen = !model.TrackSyncOpen;
                    syncSwitch.DataContext = model;
                    TimelineControl._timeLineControl.HeadSyncSwitch_Click(syncSwitch, null);
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, testing each child
        /// before its subtree. obj itself is never tested, and null means no match.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                    return (T)child;

                T descendant = FindVisualChild<T>(child);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }

        /// <summary>
        /// PresentationSource.FromVisual returns null before the window is connected to an
        /// HwndSource, so this must run after load.
        /// </summary>
        private void InstallHotkeyHook()
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// The message value is ignored. The audio refresh is always queued to the dispatcher.
        /// </summary>
        private void OnChkAudioEndPoint(int msg)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateAudioDevice));
        }

        /// <summary>
        /// Only notes an automatic resume. Cameras are restored later, on the next activation or
        /// recording hotkey. It returns false for every message.
        /// </summary>
        private bool OnPowerModeChanged(int msg, IntPtr wParam, IntPtr lParam)
        {
            DbtHookAction action = (DbtHookAction)wParam.ToInt32();
            if (action == DbtHookAction.DBT_RESUMEAUTOMATIC)
                isResumed = true;
            return false;
        }

        /// <summary>
        /// Reacts only to device arrival and removal-complete. The device type is read at offset 4
        /// of the broadcast header before the whole structure is marshalled, because lParam holds a
        /// device-interface layout only when that type matches. Only the capture-class and USB
        /// interface GUIDs start a refresh, which runs on a background thread so the hook returns
        /// at once.
        /// </summary>
        private bool OnDeviceChanging(int msg, IntPtr wParam, IntPtr lParam)
        {
            DbtHookAction action = (DbtHookAction)wParam.ToInt32();
            if (action != DbtHookAction.DBT_DEVICEARRIVAL && action != DbtHookAction.DBT_DEVICEREMOVECOMPLETE)
                return false;

            int deviceType = Marshal.ReadInt32(lParam, 4);
            if (deviceType == DBT_DEVTYP_DEVICEINTERFACE)
            {
                DEV_BROADCAST_DEVICEINTERFACE deviceInterface = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                bool isCaptureDevice = deviceInterface.dbcc_classguid == new Guid("65E8773D-8F56-11D0-A3B9-00A0C9223196");
                bool isUsbDevice = deviceInterface.dbcc_classguid == new Guid("a5dcbf10-6530-11d2-901f-00c04fb951ed");
                if (isCaptureDevice || isUsbDevice)
                {
                    Thread updateThread = new Thread(UpdateDevice);
                    updateThread.IsBackground = true;
                    updateThread.Priority = ThreadPriority.Normal;
                    updateThread.Start();
                }
            }
            return false;
        }

        /// <summary>
        /// The two 800 ms sleeps run on the background thread, not the UI thread. The audio refresh
        /// is posted first and the camera refresh about 800 ms later; both run on the dispatcher.
        /// </summary>
        public void UpdateDevice()
        {
            Thread.Sleep(800);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateAudioDevice));
            Thread.Sleep(800);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateCamera));
        }

        /// <summary>
        /// Stops cameras that have disappeared. For each new id it restores an existing item or
        /// adds a new one, then replaces the snapshot. With old {A,B} and new {B,C}, it stops A and
        /// restores or adds C. While _cameras is still null, nothing is stopped or added, but the
        /// snapshot is filled.
        /// </summary>
        private void UpdateCamera()
        {
            IList<Capture.DeviceInfo> cameras = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.VideoInput);
            List<Capture.DeviceInfo> added = AddedList(_cameras, cameras);
            List<Capture.DeviceInfo> removed = RemovedList(_cameras, cameras);

            foreach (Capture.DeviceInfo camera in removed)
                LibraryControl._libraryControl.StopCamera(camera);

            foreach (Capture.DeviceInfo camera in added)
            {
                if (LibraryControl._libraryControl.IsCameraAdded(camera.ID))
                    LibraryControl._libraryControl.RestoreCamera(camera);
                else
                    LibraryControl._libraryControl.AddCemera(camera);
            }

            _cameras = cameras;
        }

        /// <summary>
        /// Handles removals only. Every source item that uses a removed microphone falls back to a
        /// placeholder "None" device, and that microphone's capture is deleted. Added microphones
        /// only enter the snapshot. Every panel child must be a SourceItem.
        /// </summary>
        private void UpdateAudioDevice()
        {
            IList<Capture.DeviceInfo> mics = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.AudioInput);
            List<Capture.DeviceInfo> removed = RemovedList(_mics, mics);
            UIElementCollection sourceItems = sourcePanel.SourceItemPanel.Children;

            foreach (Capture.DeviceInfo mic in removed)
            {
                foreach (object child in sourceItems)
                {
                    SourceItem item = child as SourceItem;
                    if (item.AudioInfo != null && item.AudioInfo.ID != "None" && mic.ID == item.AudioInfo.ID)
                        item.AudioInfo = new Capture.DeviceInfo("None", "None", "None", default(Capture.DeviceStatus), default(Capture.SourceType));
                }
                Capture.CaptureManager.Delete(mic.ID, 0, IntPtr.Zero);
            }

            _mics = mics;
        }

        /// <summary>
        /// Difference by ID: returns the devices in newDevices whose ID is absent from oldDevices,
        /// in new-list order. Null on either side gives an empty list.
        /// </summary>
        private List<Capture.DeviceInfo> AddedList(IList<Capture.DeviceInfo> oldDevices, IList<Capture.DeviceInfo> newDevices)
        {
            List<Capture.DeviceInfo> added = new List<Capture.DeviceInfo>();
            if (oldDevices == null || newDevices == null)
                return added;

            List<string> oldIds = new List<string>();
            foreach (Capture.DeviceInfo device in oldDevices)
                oldIds.Add(device.ID);
            foreach (Capture.DeviceInfo device in newDevices)
            {
                if (!oldIds.Contains(device.ID))
                    added.Add(device);
            }
            return added;
        }

        /// <summary>
        /// Mirror of AddedList: returns the devices in oldDevices whose ID no longer appears in
        /// newDevices, in old-list order.
        /// </summary>
        private List<Capture.DeviceInfo> RemovedList(IList<Capture.DeviceInfo> oldDevices, IList<Capture.DeviceInfo> newDevices)
        {
            List<Capture.DeviceInfo> removed = new List<Capture.DeviceInfo>();
            if (oldDevices == null || newDevices == null)
                return removed;

            List<string> newIds = new List<string>();
            foreach (Capture.DeviceInfo device in newDevices)
                newIds.Add(device.ID);
            foreach (Capture.DeviceInfo device in oldDevices)
            {
                if (!newIds.Contains(device.ID))
                    removed.Add(device);
            }
            return removed;
        }

        /// <summary>
        /// Each activation restores cameras once after a resume, then checks every clip that has a
        /// source for a backing file that no longer exists on disk. If any are missing, all
        /// document decoders are released, and then the decoder for each missing file and track
        /// pair.
        /// </summary>
        private void CMainWindow_Activated(object sender, EventArgs e)
        {
            if (isResumed)
            {
                isResumed = false;
                RestoreCamera();
            }

            List<FilePathTrackIDPair> missingFiles = new List<FilePathTrackIDPair>();
            foreach (TrackModel track in _sequenceModel.TrackModels)
            {
                foreach (ClipModel clip in track.ClipModels)
                {
                    if (clip.ClipSourece == null)
                        continue;

                    MCCFileRecord record = DBManager.GetRecordFromGUID(clip.ClipSourece.RecordID);
                    string fileName = record.GetFullFileName();
                    if (!File.Exists(fileName))
                        missingFiles.Add(new FilePathTrackIDPair(fileName, clip.ClipTrack.Id));
                }
            }

            if (missingFiles.Count != 0)
            {
                Capture.CaptureManager.DocReleaseAllDecoders();
                foreach (FilePathTrackIDPair pair in missingFiles)
                    Capture.CaptureManager.ReleaseDecoder(pair.FilePath, pair.TrackID);
            }
        }

        /// <summary>
        /// Digit shortcuts: Ctrl+Alt toggles sync, Ctrl opens settings, Alt toggles sound, and a
        /// plain digit selects the source item. A plain digit leaves Handled false, so text boxes
        /// still receive it.
        /// </summary>
        private void CtrlAltNumHotkey(int i, KeyEventArgs e)
        {
            bool ctrl = e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl);
            bool alt = e.KeyboardDevice.IsKeyDown(Key.LeftAlt) || e.KeyboardDevice.IsKeyDown(Key.RightAlt);
            if (ctrl)
            {
                e.Handled = true;
                if (alt)
                    TurnSync(i);
                else
                    SettingSource(i);
            }
            else if (alt)
            {
                e.Handled = true;
                MuteSource(i);
            }
            else
            {
                SelectSource(i);
            }
        }

        /// <summary>
        /// Raises ButtonBase.ClickEvent on the element so its click handlers run without a real
        /// mouse click.
        /// </summary>
        private static void RaiseClick(UIElement element)
        {
            element.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Last throws if no TitleViewControl has been registered.
        /// </summary>
        private static TitleViewControl LastTitleView
        {
            get { return TitleViewControl._titleViewControls.Last(); }
        }

        /// <summary>
        /// The timeline's head-click handler is reused through a throw-away Grid whose DataContext
        /// is the model, with null event arguments.
        /// </summary>
        private static void SelectTrackHead(TrackHeadModel model)
        {
            Grid trackHead = new Grid();
            trackHead.DataContext = model;
            TimelineControl._timeLineControl.TrackHead_MouseLeftButtonDown(trackHead, null);
        }

        /// <summary>
        /// Raises a synthetic left mouse-down on the Row1 of the first item that matches the
        /// predicate. Nothing happens when the panel holds fewer than two items. The timestamp is
        /// only the millisecond part of the current time, 0 to 999. Every child must be a
        /// SourceItem for the loop's cast.
        /// </summary>
        private static void ClickSourceItem(Func<SourceItem, bool> predicate)
        {
            Grid source = new Grid();
            int timestamp = new TimeSpan(DateTime.Now.Ticks).Milliseconds;
            MouseButtonEventArgs args = new MouseButtonEventArgs(Mouse.PrimaryDevice, timestamp, MouseButton.Left)
            {
                RoutedEvent = UIElement.MouseLeftButtonDownEvent,
                Source = source
            };

            if (LibraryControl._libraryControl.SourceItemPanel.Children.Count < 2)
                return;

            foreach (SourceItem item in LibraryControl._libraryControl.SourceItemPanel.Children)
            {
                if (item != null && predicate(item))
                {
                    item.Row1.RaiseEvent(args);
                    break;
                }
            }
        }

        /// <summary>
        /// A tunnelling handler, so it sees keys before the focused control. Branches are chosen by
        /// IsKeyDown on the whole keyboard state rather than e.Key, and the first match in this
        /// order wins. Branches that set Handled keep the key from the focused control; branches
        /// that leave it false let a text box still receive it.
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyboardDevice keyboard = e.KeyboardDevice;
            bool ctrl = keyboard.IsKeyDown(Key.LeftCtrl) || keyboard.IsKeyDown(Key.RightCtrl);
            bool alt = keyboard.IsKeyDown(Key.LeftAlt) || keyboard.IsKeyDown(Key.RightAlt);
            bool shift = keyboard.IsKeyDown(Key.LeftShift) || keyboard.IsKeyDown(Key.RightShift);

            // Moves the selection to the previous track head. If the selected id is not found,
            // selected stays -1 and nothing happens; the first head has no previous head.
            if (keyboard.IsKeyDown(Key.Up))
            {
                if (IsTextInput || IsPipPopUp)
                    return;

                int selected = -1;
                ulong selectTrackId = TimelineControl._timeLineControl.SelectTrackId;
                for (int count = _sequenceModel.TrackHeadModels.Count, i = 0; i < count; i++)
                {
                    if (_sequenceModel.TrackHeadModels[i].TrackId == selectTrackId)
                    {
                        selected = i;
                        break;
                    }
                }
                if (selected - 1 >= 0)
                    SelectTrackHead(_sequenceModel.TrackHeadModels[selected - 1]);
            }
            else if (keyboard.IsKeyDown(Key.Down))
            {
                if (IsTextInput || IsPipPopUp)
                    return;

                // If the selected id is not found here, selected is -1 and the head at index 0
                // gets selected.
                int selected = -1;
                ulong selectTrackId = TimelineControl._timeLineControl.SelectTrackId;
                int count = _sequenceModel.TrackHeadModels.Count;
                for (int i = 0; i < count; i++)
                {
                    if (_sequenceModel.TrackHeadModels[i].TrackId == selectTrackId)
                    {
                        selected = i;
                        break;
                    }
                }
                if (selected + 1 < count)
                    SelectTrackHead(_sequenceModel.TrackHeadModels[selected + 1]);
            }
            else if (keyboard.IsKeyDown(Key.D1) || keyboard.IsKeyDown(Key.NumPad1))
            {
                // Digits 1 to 9, on the top row or the keypad, map to zero-based indexes 0 to 8.
                CtrlAltNumHotkey(0, e);
            }
            else if (keyboard.IsKeyDown(Key.D2) || keyboard.IsKeyDown(Key.NumPad2))
            {
                CtrlAltNumHotkey(1, e);
            }
            else if (keyboard.IsKeyDown(Key.D3) || keyboard.IsKeyDown(Key.NumPad3))
            {
                CtrlAltNumHotkey(2, e);
            }
            else if (keyboard.IsKeyDown(Key.D4) || keyboard.IsKeyDown(Key.NumPad4))
            {
                CtrlAltNumHotkey(3, e);
            }
            else if (keyboard.IsKeyDown(Key.D5) || keyboard.IsKeyDown(Key.NumPad5))
            {
                CtrlAltNumHotkey(4, e);
            }
            else if (keyboard.IsKeyDown(Key.D6) || keyboard.IsKeyDown(Key.NumPad6))
            {
                CtrlAltNumHotkey(5, e);
            }
            else if (keyboard.IsKeyDown(Key.D7) || keyboard.IsKeyDown(Key.NumPad7))
            {
                CtrlAltNumHotkey(6, e);
            }
            else if (keyboard.IsKeyDown(Key.D8) || keyboard.IsKeyDown(Key.NumPad8))
            {
                CtrlAltNumHotkey(7, e);
            }
            else if (keyboard.IsKeyDown(Key.D9) || keyboard.IsKeyDown(Key.NumPad9))
            {
                CtrlAltNumHotkey(8, e);
            }
            else if (keyboard.IsKeyDown(Key.H) && ctrl)
            {
                // Ctrl+Alt+H posts a minimize command to every enumerated application window
                // except those with this app's title. Ctrl+H hides this window.
                e.Handled = true;
                if (alt)
                {
                    List<Capture.AppWndInfo> windows = new List<Capture.AppWndInfo>();
                    Capture.CaptureManager.EnumerateAppWindow(ref windows);
                    foreach (Capture.AppWndInfo window in windows)
                    {
                        if (!window.Title.Equals("MultiCamera Capture and Editing"))
                            PostMessage(window.hWindow, WM_SYSCOMMAND, SC_MINIMIZE, 0);
                    }
                }
                else
                {
                    Hide();
                }
            }
            else if (keyboard.IsKeyDown(Key.OemComma) && ctrl)
            {
                // The settings page is opened first. Its Settings entry is clicked only if
                // mainPageFrame then shows.
                e.Handled = true;
                RaiseClick(LibraryControl._libraryControl.SettingPage);
                if (mainPageFrame.IsVisible)
                    RaiseClick(SettingsPage._settingsPage.Settings);
            }
            else if (keyboard.IsKeyDown(Key.P))
            {
                // Alt+P opens the PIP position control of the selected track if that track is a
                // PIP track. Its row is found at the same index i in the head list view. The
                // template button is located through the row container's ContentPresenter, so the
                // row's container must have been generated. Plain P selects head 2 when it is a
                // PIP head.
                if (alt)
                {
                    e.Handled = true;
                    ulong selectTrackId = TimelineControl._timeLineControl.SelectTrackId;
                    // A SelectTrackId of 0 is treated as nothing selected.
                    if (selectTrackId == 0)
                        return;

                    for (int i = 1; i < _sequenceModel.TrackModels.Count; i++)
                    {
                        TrackModel track = _sequenceModel.TrackModels[i];
                        if (track.TrackId != selectTrackId)
                            continue;

                        if (track.TrackType != Track.TrackType.PIP)
                            return;

                        DependencyObject container = TimelineControl._timeLineControl.TrackHeadModelListView.ItemContainerGenerator.ContainerFromIndex(i);
                        ContentPresenter presenter = FindVisualChild<ContentPresenter>(container);
                        DataTemplate template = (presenter.ContentTemplateSelector as HeadTrackTemplateSelector).TrackHeadPIPTemplate;
                        Button positionButton = (Button)template.FindName("PIPPositionButton", presenter);
                        TimelineControl._timeLineControl.PIPPositionButton_Click(positionButton, null);
                        break;
                    }
                }
                else if (!IsTextInput && _sequenceModel.TrackHeadModels.Count > 2 && _sequenceModel.TrackHeadModels[2].TrackType == Track.TrackType.PIP)
                {
                    SelectTrackHead(_sequenceModel.TrackHeadModels[2]);
                }
            }
            else if (keyboard.IsKeyDown(Key.Left))
            {
                // Ctrl+Alt trims and Alt alone moves. A plain arrow falls through unhandled.
                if (alt)
                {
                    e.Handled = true;
                    if (ctrl)
                        RaiseClick(TimelineControl._timeLineControl.TrimLeft);
                    else
                        RaiseClick(TimelineControl._timeLineControl.MoveLeft);
                }
            }
            else if (keyboard.IsKeyDown(Key.Right))
            {
                if (alt)
                {
                    e.Handled = true;
                    if (ctrl)
                        RaiseClick(TimelineControl._timeLineControl.TrimRight);
                    else
                        RaiseClick(TimelineControl._timeLineControl.MoveRight);
                }
            }
            else if (keyboard.IsKeyDown(Key.K))
            {
                // Ctrl+K cuts. Plain K starts playback outside text input and leaves Handled
                // false.
                if (ctrl)
                {
                    e.Handled = true;
                    RaiseClick(TimelineControl._timeLineControl.CutButton);
                }
                else if (!IsTextInput)
                {
                    RaiseClick(PreviewControl._previewControl.PlayButton);
                }
            }
            else if (keyboard.IsKeyDown(Key.Delete))
            {
                // Ignored while typing or recording. A single selected clip is removed through the
                // track control's remove handler with a throw-away MenuItem. Otherwise a
                // multi-selection is removed in one batch. Otherwise, on a main track, the source
                // item selected as its camera is removed.
                if (IsTextInput || PreviewControl._previewControl.IsRecording)
                    return;

                Document document = DocumentManager.GetDocument(_docId);
                Clip selectedClip = document.Sequence.ClipSeleted;
                // The selection list is copied, so the loop below walks a fixed list while clips
                // are removed.
                List<Clip> selectedClips = new List<Clip>(document.Sequence.ClipSeletedList);

                if (selectedClip != null)
                {
                    foreach (TrackModel track in _sequenceModel.TrackModels)
                    {
                        foreach (ClipModel clip in track.ClipModels)
                        {
                            if (clip.RealClip == selectedClip)
                            {
                                MenuItem removeItem = new MenuItem();
                                removeItem.DataContext = clip;
                                BasicTrackControl._basicTrackControl.RemoveClip_click(removeItem, null);
                                return;
                            }
                        }
                    }
                }
                else if (selectedClips.Count != 0)
                {
                    HistoryActionManager.GlobalUndoAdd();
                    // Tracks holding audio clips with a non-zero AudioSyncId are each collected
                    // once. After the removals, any of them left with no clips is removed from the
                    // sequence.
                    List<Track> syncedAudioTracks = new List<Track>();
                    foreach (Clip clip in selectedClips)
                    {
                        if (clip.AudioSyncId != 0 && clip.Type == MultiCamCaptureEditor.Clip.ClipType.Audio && !syncedAudioTracks.Contains(clip.ClipTrack))
                            syncedAudioTracks.Add(clip.ClipTrack);
                        clip.ClipTrack.RemoveClip(-1, 0, clip, true);
                    }
                    foreach (Track track in syncedAudioTracks)
                    {
                        if (track.GetClipCount() == 0)
                            document.Sequence.RemoveTrack(track.Id);
                    }
                    // Main tracks, PIP clips and the sequence model are refreshed once after the
                    // whole batch.
                    PreviewControl._previewControl.RefreshAllMainTrack();
                    TimelineControl._timeLineControl.RefreshPipClip();
                    (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                }
                else
                {
                    // With no clip selected, Delete only applies to the main track. Any other
                    // selected track returns here.
                    Track track = document.Sequence.GetTrack(TimelineControl._timeLineControl.SelectTrackId);
                    if (!track.IsMainTrack())
                        return;

                    foreach (SourceItem item in LibraryControl._libraryControl.SourceItemPanel.Children)
                    {
                        if (item.TrackId == track.SelectCameraTrackId)
                        {
                            item.RemoveThisView(null, null);
                            break;
                        }
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.M))
            {
                // Ctrl+Shift+M minimizes, Ctrl+M opens add-file, and plain M selects head 0
                // outside text input.
                if (ctrl)
                {
                    e.Handled = true;
                    if (shift)
                    {
                        if (WindowState != WindowState.Minimized)
                            WindowState = WindowState.Minimized;
                    }
                    else
                    {
                        RaiseClick(LibraryControl._libraryControl.AddFile);
                    }
                }
                else if (!IsTextInput)
                {
                    SelectTrackHead(_sequenceModel.TrackHeadModels[0]);
                }
            }
            else if (keyboard.IsKeyDown(Key.N))
            {
                // Ctrl+N starts a new project through the settings page. Plain N adds a PIP track
                // outside text input.
                if (ctrl)
                {
                    e.Handled = true;
                    RaiseClick(SettingsPage._settingsPage.NewButton);
                }
                else if (!IsTextInput)
                {
                    RaiseClick(TimelineControl._timeLineControl.AddPIP);
                }
            }
            else if (keyboard.IsKeyDown(Key.Y))
            {
                if (ctrl)
                {
                    e.Handled = true;
                    RaiseClick(TimelineControl._timeLineControl.AllPreSync);
                }
            }
            else if (keyboard.IsKeyDown(Key.R))
            {
                // Ctrl+Alt+R removes the previewed title from the track. Ctrl+R places a mark.
                if (ctrl)
                {
                    e.Handled = true;
                    if (alt)
                    {
                        if (PreviewControl._previewControl.IsTitlePreviewing)
                            RaiseClick(LastTitleView.removeFromTrack);
                    }
                    else
                    {
                        RaiseClick(TimelineControl._timeLineControl.MarkButton);
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.A))
            {
                // Ctrl+Alt+A adds the previewed title. With the add-file dialog open, Ctrl+A
                // switches it to audio, moves its track list to the last item and calls its add
                // handler with that track via a throw-away Button. In other cases Handled goes
                // back to false, so select-all still reaches a text box.
                if (ctrl)
                {
                    e.Handled = true;
                    if (alt)
                    {
                        if (PreviewControl._previewControl.IsTitlePreviewing)
                            RaiseClick(LastTitleView.addToTrack);
                    }
                    else if (!IsTextInput && LibraryControl._libraryControl.addFileDoalog.IsVisible)
                    {
                        RaiseClick(LibraryControl._libraryControl.addFileDoalog.AddAudio);
                        LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.MoveCurrentToLast();
                        Button addButton = new Button();
                        addButton.DataContext = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.CurrentItem as TrackModel;
                        LibraryControl._libraryControl.addFileDoalog.AddAudioButton_Click(addButton, null);
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.V))
            {
                // Same pattern as Ctrl+A, but for media. Without the add-file dialog, Handled goes
                // back to false so paste still works.
                if (ctrl)
                {
                    if (!IsTextInput && LibraryControl._libraryControl.addFileDoalog.IsVisible)
                    {
                        e.Handled = true;
                        RaiseClick(LibraryControl._libraryControl.addFileDoalog.AddMedia);
                        LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.MoveCurrentToLast();
                        Button addButton = new Button();
                        addButton.DataContext = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.CurrentItem as TrackModel;
                        LibraryControl._libraryControl.addFileDoalog.AddFileButton_Click(addButton, null);
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.I))
            {
                if (ctrl)
                {
                    e.Handled = true;
                    if (alt)
                    {
                        if (PreviewControl._previewControl.IsTitlePreviewing)
                            RaiseClick(LastTitleView.italicButton);
                    }
                    else if (LibraryControl._libraryControl.addFileDoalog.IsVisible)
                    {
                        RaiseClick(LibraryControl._libraryControl.addFileDoalog.AddImage);
                        LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.MoveCurrentToLast();
                        Button addButton = new Button();
                        addButton.DataContext = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.CurrentItem as TrackModel;
                        LibraryControl._libraryControl.addFileDoalog.AddImageButton_ClickAsync(addButton, null);
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.C))
            {
                // Ctrl+Alt+C opens the title colour picker. Ctrl+C opens camera settings if that
                // dialog is hidden and no text is being typed; otherwise copy still reaches the
                // focused control.
                if (ctrl)
                {
                    if (alt)
                    {
                        e.Handled = true;
                        if (PreviewControl._previewControl.IsTitlePreviewing)
                            RaiseClick(LastTitleView.colorPickerButton);
                    }
                    else if (!IsTextInput && !LibraryControl._libraryControl.cameraSettings.IsVisible)
                    {
                        e.Handled = true;
                        LibraryControl._libraryControl.CameraMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.S))
            {
                // Ctrl+Alt+S opens screen-capture settings unless they are already visible.
                // Ctrl+Shift+S, or Ctrl+S on a project with no file name yet, goes through the
                // settings page to Save As. A plain Ctrl+S saves in place.
                if (ctrl)
                {
                    e.Handled = true;
                    if (alt)
                    {
                        if (LibraryControl._libraryControl.screenSettings == null || !LibraryControl._libraryControl.screenSettings.IsVisible)
                            LibraryControl._libraryControl.ScreenCaptureMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                    }
                    else if (shift || SettingsPage._settingsPage.filefullname == string.Empty)
                    {
                        RaiseClick(LibraryControl._libraryControl.SettingPage);
                        if (mainPageFrame.IsVisible)
                            RaiseClick(SettingsPage._settingsPage.SaveAsButton);
                    }
                    else
                    {
                        RaiseClick(SettingsPage._settingsPage.SaveButton);
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.T))
            {
                // Ctrl+Alt+T opens the title tool when no title is being previewed. Ctrl+T opens
                // the font control of the previewed title.
                if (ctrl)
                {
                    e.Handled = true;
                    if (alt)
                    {
                        if (!PreviewControl._previewControl.IsTitlePreviewing)
                            RaiseClick(LibraryControl._libraryControl.TittleToggleButton);
                    }
                    else if (PreviewControl._previewControl.IsTitlePreviewing)
                    {
                        RaiseClick(LastTitleView.Font);
                    }
                }
            }
            else if (keyboard.IsKeyDown(Key.B))
            {
                // Ctrl+Alt+B toggles bold on the previewed title and Ctrl+B opens About. Plain B
                // clicks the black source item outside text input.
                if (ctrl)
                {
                    e.Handled = true;
                    if (alt)
                    {
                        if (PreviewControl._previewControl.IsTitlePreviewing)
                            RaiseClick(LastTitleView.boldButton);
                    }
                    else
                    {
                        RaiseClick(SettingsPage._settingsPage.About);
                    }
                }
                else if (!IsTextInput)
                {
                    e.Handled = true;
                    ClickSourceItem(item => item.IsBlackItem);
                }
            }
            else if (keyboard.IsKeyDown(Key.U))
            {
                if (ctrl)
                {
                    e.Handled = true;
                    if (alt && PreviewControl._previewControl.IsTitlePreviewing)
                        RaiseClick(LastTitleView.underlineButton);
                }
            }
            else if (keyboard.IsKeyDown(Key.D))
            {
                // Alt+D deletes the previewed title. Alt+D is marked handled even when no title is
                // previewed.
                if (alt)
                {
                    e.Handled = true;
                    if (PreviewControl._previewControl.IsTitlePreviewing)
                        RaiseClick(LastTitleView.deleteTitle);
                }
            }
            else if (keyboard.IsKeyDown(Key.Q))
            {
                // Raises a click on CloseButton, so quitting goes through the same path as the
                // close button.
                if (ctrl)
                {
                    e.Handled = true;
                    RaiseClick(CloseButton);
                }
            }
            else if (keyboard.IsKeyDown(Key.O))
            {
                // Ctrl+O opens the file browser. Plain O clicks the blank source item outside text
                // input.
                if (ctrl)
                {
                    e.Handled = true;
                    RaiseClick(SettingsPage._settingsPage.open.BrowseButton);
                }
                else if (!IsTextInput)
                {
                    e.Handled = true;
                    ClickSourceItem(item => item.IsBlankItem);
                }
            }
            else if (keyboard.IsKeyDown(Key.E))
            {
                // The export click is raised only while the export button is enabled.
                if (ctrl)
                {
                    e.Handled = true;
                    if (PreviewControl._previewControl.ExportButton.IsEnabled)
                        RaiseClick(PreviewControl._previewControl.ExportButton);
                }
            }
            else if (keyboard.IsKeyDown(Key.Z))
            {
                // Undo and redo are blocked during recording, matching UpdateUndoRedoButtonState.
                // Ctrl+Shift+Z redoes and Ctrl+Z undoes.
                if (PreviewControl._previewControl.IsRecording)
                    return;

                if (ctrl)
                {
                    e.Handled = true;
                    if (shift)
                        Redo_Click(null, null);
                    else
                        Undo_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Runs on any display change. For the screen1 series in IsBRIVERIA mode, it reapplies the
        /// title view's detach state. The saved monitor list is replaced only when a resolution or
        /// count change is reported. After that, display settings are reset and size limits are
        /// recomputed for both windows.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            StringBuilder seriesType = AppSettings.Instance.GetMutiScreenSeriesType();
            if (AppSettings.Instance.IsBRIVERIA && seriesType.Equals(AppSettings.Instance.screen1))
                TxViewControl._txViewControl.ChangeDetach(AppSettings.Instance.IsInScreenPad);

            // Both checks always run because they go into separate variables rather than one
            // short-circuited condition. Both compare against the saved list before it is
            // replaced, and each has side effects of its own.
            bool resolutionChanged = IsMonitorResolutionChange();
            bool countChanged = IsMonitorCountChange();
            if (resolutionChanged || countChanged)
                AppSettings.Instance.MonitorInfos = Capture.CaptureManager.EnumerateMoniter().ToList();

            AppSettings.Instance.ResetDisplaySetting();
            SetWindow();
            if (LibraryPage._libraryPage != null)
                LibraryPage._libraryPage.SetWindow();
        }

        /// <summary>
        /// Returns true if any currently enumerated monitor matches a saved one by identifier but
        /// has a different rect. Every such monitor is processed, not only the first one found.
        /// </summary>
        private bool IsMonitorResolutionChange()
        {
            List<Capture.MonitorInfo> oldMonitors = AppSettings.Instance.MonitorInfos;
            bool changed = false;
            foreach (Capture.MonitorInfo monitor in Capture.CaptureManager.EnumerateMoniter())
            {
                for (int i = 0; i < oldMonitors.Count; i++)
                {
                    if (oldMonitors[i].mIdentifer != monitor.mIdentifer)
                        continue;

                    // A monitor counts as changed when its identifier is in the saved list but its
                    // rect is different. When that happens, the full-screen captures on it are
                    // rebuilt from its new rect; they are the items whose setup names it (cameras
                    // name no monitor, black and blank have no VideoInfo). Monitors missing from
                    // the saved list are left to IsMonitorCountChange.
                    if (!oldMonitors[i].mRect.Equals(monitor.mRect))
                    {
                        foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
                        {
                            SourceItem item = child as SourceItem;
                            if (item.VideoInfo != null
                                && item.SetupInfo.Handle == ScreenSettings_Dialog.FULLSCREEN_HANDLE
                                && monitor.mIdentifer.Equals(item.SetupInfo.MonitorIdentifer))
                            {
                                ulong trackId = item.TrackId;
                                // The track's recording bookkeeping is cleared first. If the
                                // settings dialog is showing this track, the dialog's SetupInfo
                                // replaces the item's before the rebuild, and the dialog list is
                                // refreshed after it.
                                StopRecordForError(trackId);

                                bool dialogShown = ScreenSettings_Dialog._screenSettings_Dialog.IsThisShow(trackId);
                                if (dialogShown)
                                    item.SetupInfo = ScreenSettings_Dialog._screenSettings_Dialog.SetupInfo;

                                ScreenSettings_Dialog.RECT rect = default(ScreenSettings_Dialog.RECT);
                                rect.top = monitor.mRect.top;
                                rect.bottom = monitor.mRect.bottom;
                                rect.left = monitor.mRect.left;
                                rect.right = monitor.mRect.right;
                                RecreateScreenCapture(item, rect);

                                if (dialogShown)
                                {
                                    ScreenSettings_Dialog._screenSettings_Dialog.UpdateSettingList(trackId);
                                    ScreenSettings_Dialog._screenSettings_Dialog.selectChangeApply = true;
                                }
                            }
                        }
                        changed = true;
                    }
                    // Each current monitor is compared only with the first saved entry that has
                    // the same identifier.
                    break;
                }
            }
            return changed;
        }

        /// <summary>
        /// Compares only monitor counts, so replacing one monitor with another keeps the count
        /// equal and reports no change. In IsBRIVERIA mode, fewer monitors closes the detached
        /// library page, and more monitors while docked detaches with isMoveScreenPad set.
        /// </summary>
        private bool IsMonitorCountChange()
        {
            List<Capture.MonitorInfo> oldMonitors = AppSettings.Instance.MonitorInfos;
            List<Capture.MonitorInfo> newMonitors = Capture.CaptureManager.EnumerateMoniter().ToList();
            if (oldMonitors.Count > newMonitors.Count)
            {
                if (AppSettings.Instance.IsBRIVERIA && isMulti)
                    LibraryPage._libraryPage.Close();
                return true;
            }
            if (oldMonitors.Count < newMonitors.Count)
            {
                if (AppSettings.Instance.IsBRIVERIA && !isMulti)
                {
                    isMoveScreenPad = true;
                    sourcePanelDetach(false);
                }
                return true;
            }
            return false;
        }

        public void ClearGlobalHistory()
        {
            HistoryActionManager.GlobalHistoryActionManager.ClearUndoRedoList();
            UpdateUndoRedoButtonState();
        }

        /// <summary>
        /// Both buttons stay disabled during recording whatever the history holds. Otherwise each
        /// is enabled when its list is not empty.
        /// </summary>
        public void UpdateUndoRedoButtonState()
        {
            if (PreviewControl._previewControl.IsRecording)
            {
                Undo.IsEnabled = false;
                Redo.IsEnabled = false;
            }
            else
            {
                Undo.IsEnabled = HistoryActionManager.GlobalHistoryActionManager.UndoList.Count != 0;
                Redo.IsEnabled = HistoryActionManager.GlobalHistoryActionManager.RedoList.Count != 0;
            }
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // A plain save triggers no follow-on action, whatever an earlier cancelled save left.
            SettingManager.GetData().SaveDeal = SaveDeal.dealNo;
            // While recording, the save goes ahead only after Yes, and recording is stopped first.
            // Any other answer cancels the save.
            if (PreviewControl._previewControl.IsRecording)
            {
                IsSave_Dialog contentDialog = new IsSave_Dialog(false);
                contentDialog.Owner = _mainWindow;
                contentDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                contentDialog.Text = StringTranslator.GetString("IsStopRecordAndSave");
                contentDialog.ShowDialog();
                if (SettingManager.GetData().SaveEnum != SaveEnum.Yes)
                    return;

                if (PreviewControl._previewControl.IsRecording)
                    await StopRecord();
            }

            // An empty filefullname means the project has never been saved, so Save As runs
            // instead of an in-place save.
            if (SettingsPage._settingsPage.filefullname == string.Empty)
                SaveAsControl._saveAsControl.SaveAsMCCE();
            else
                SettingsPage._settingsPage.Save();
        }

        /// <summary>
        /// A null action means there is nothing to undo. Edit-view playback is stopped before the
        /// action is applied.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            BaseUndoRedoItem action = HistoryActionManager.GlobalHistoryActionManager.GetUndoAction();
            if (action != null)
            {
                if (PreviewControl._previewControl.IsPreviewing)
                    PreviewControl._previewControl.StopPlay(ViewType.Edit);
                action.DoAction();
            }
        }

        /// <summary>
        /// Mirror of Undo_Click, using the redo list.
        /// </summary>
        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            BaseUndoRedoItem action = HistoryActionManager.GlobalHistoryActionManager.GetRedoAction();
            if (action != null)
            {
                if (PreviewControl._previewControl.IsPreviewing)
                    PreviewControl._previewControl.StopPlay(ViewType.Edit);
                action.DoAction();
            }
        }

        /// <summary>
        /// Swaps the window icon between the recording and normal icons packed in the application's
        /// assets.
        /// </summary>
        public void ChangeICON(bool StartRecording)
        {
            if (StartRecording)
                Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Assets/Splash_Icon/recording_icon.ico"));
            else
                Icon = BitmapFrame.Create(new Uri("pack://application:,,,/Assets/Splash_Icon/icon_256_256.ico"));
        }

        /// <summary>
        /// Marks the press handled so it stops bubbling to parent handlers.
        /// </summary>
        private void TransparentButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        public void ChangeSaveButtonState(bool isEnable)
        {
            Save.IsEnabled = isEnable;
        }

        /// <summary>
        /// Checks the trial status every 60 seconds from window load.
        /// </summary>
        public void TrialTimeSetup()
        {
            _trialDispatcherTimer = new DispatcherTimer();
            _trialDispatcherTimer.Interval = TimeSpan.FromSeconds(60);
            _trialDispatcherTimer.Tick += OnCheckTrialTime;
            _trialDispatcherTimer.Start();
        }

        /// <summary>
        /// Stops the timer as soon as the remaining value is zero or less, so the modal dialog
        /// appears once and the check never fires again. A positive remaining value does nothing.
        /// </summary>
        private void OnCheckTrialTime(object sender, EventArgs e)
        {
            int remaining = TrialInfo.TrialManager.UpdateLocalTrialTime();
            if (remaining <= 0)
            {
                _trialDispatcherTimer.Stop();
                TrialDialog dialog = new TrialDialog();
                dialog.SetTrialTime(remaining);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Created but not started; UpdateRecordingTimerState starts it. The 0.5 s interval toggles
        /// the overlay twice per second, which is one on-off blink each second.
        /// </summary>
        private void RecordingTimerSetup()
        {
            _redEllipse = FindResource("TaskBarRecordingIcon") as DrawingImage;
            _recordingTimer = new DispatcherTimer();
            _recordingTimer.Interval = TimeSpan.FromSeconds(0.5);
            _recordingTimer.Tick += RecordingTimer_Tick;
        }

        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            if (TaskbarItemInfo.Overlay != null)
                TaskbarItemInfo.Overlay = null;
            else
                TaskbarItemInfo.Overlay = _redEllipse;
        }

        /// <summary>
        /// Does nothing until RecordingTimerSetup has run. Starting shows the dot at once instead
        /// of waiting for the first tick, and stopping always leaves no overlay.
        /// </summary>
        public void UpdateRecordingTimerState(bool isRecording)
        {
            if (_redEllipse == null || _recordingTimer == null)
                return;

            if (isRecording)
            {
                TaskbarItemInfo.Overlay = _redEllipse;
                _recordingTimer.Start();
            }
            else
            {
                TaskbarItemInfo.Overlay = null;
                _recordingTimer.Stop();
            }
        }

        /// <summary>
        /// Swaps the string dictionary among the application's merged dictionaries. The last
        /// dictionary whose Source contains "String" is removed, and one loaded from newCultrue is
        /// added. If loading throws, the removed dictionary is added back.
        /// </summary>
        private void ChangeResourceForSystemLanguage(string newCultrue)
        {
            List<ResourceDictionary> dictionaries = new List<ResourceDictionary>();
            string requestedCulture = string.Empty;
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                dictionaries.Add(dictionary);
                string source = dictionary.Source.ToString();
                if (source.Contains("String"))
                    requestedCulture = source;
            }

            ResourceDictionary oldDictionary = dictionaries.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (oldDictionary != null)
                Application.Current.Resources.MergedDictionaries.Remove(oldDictionary);

            ResourceDictionary newDictionary = null;
            try
            {
                newDictionary = new ResourceDictionary() { Source = new Uri(newCultrue, UriKind.RelativeOrAbsolute) };
            }
            catch
            {
                Application.Current.Resources.MergedDictionaries.Add(oldDictionary);
            }

            if (newDictionary != null)
                Application.Current.Resources.MergedDictionaries.Add(newDictionary);
        }

        /// <summary>
        /// Builds the relative resource path and passes it to ChangeResourceForSystemLanguage.
        /// newLan must be at least two characters long for Substring.
        /// </summary>
        public void GetSystemLanguage(string newLan)
        {
            // The first two letters of the culture name pick the string dictionary, e.g. "fr-FR"
            // gives String_FR_Resource.xaml; Japanese is named JP.
            string language = newLan.Substring(0, 2).ToUpperInvariant();
            ChangeResourceForSystemLanguage("Resources/String_" + (language == "JA" ? "JP" : language) + "_Resource.xaml");
        }

        /// <summary>
        /// Closes every other window of the application, including dialogs and the detached
        /// LibraryPage, before this one closes.
        /// </summary>
        private void window_Closing(object sender, CancelEventArgs e)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window != this)
                    window.Close();
            }
        }

        /// <summary>
        /// Records the camera that each Main or PIP track has selected, in track order, and stops
        /// and restores every camera device that has an open source item. It then hands the saved
        /// selections back in order, keeping each only if its item exists and IsCamForUse. For
        /// example, tracks Main(7), Title, PIP(9) save [7,9], and the second pass gives 7 to Main
        /// and 9 to PIP.
        /// </summary>
        public static void RestoreCamera()
        {
            Sequence sequence = DocumentManager.GetDocument(_mainWindow.DocId).Sequence;
            List<ulong> selectedCameras = new List<ulong>();
            int trackCount = sequence.GetTrackCount();
            for (int i = 0; i < trackCount; i++)
            {
                Track track = sequence.GetTrack(i);
                if (track.Type == Track.TrackType.Main || track.Type == Track.TrackType.PIP)
                    selectedCameras.Add(track.SelectCameraTrackId);
            }

            foreach (Capture.DeviceInfo camera in _mainWindow._cameras)
            {
                if (LibraryControl._libraryControl.IsSourecItemOpenForDevice(camera))
                {
                    LibraryControl._libraryControl.StopCamera(camera);
                    LibraryControl._libraryControl.RestoreCamera(camera);
                }
            }

            for (int i = 0; i < trackCount; i++)
            {
                Track track = sequence.GetTrack(i);
                if (track.Type != Track.TrackType.Main && track.Type != Track.TrackType.PIP)
                    continue;

                // The list holds one entry per Main or PIP track, so it empties exactly as the
                // last of those tracks is handled.
                if (selectedCameras.Count == 0)
                    return;

                SourceItem item = LibraryControl._libraryControl.GetSourceItem(selectedCameras.First());
                if (item != null && item.IsCamForUse)
                    track.SelectCameraTrackId = selectedCameras.First();
                selectedCameras.RemoveAt(0);
            }
        }

        /// <summary>
        /// Only a visible main window is used as the purchase window's owner; after a hide, the
        /// owner is null.
        /// </summary>
        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            Window owner = _mainWindow.Visibility == Visibility.Visible ? _mainWindow : null;
            PurchaseMCCE.TryToPurchase(owner, "Lite Upgrade");
        }
    }
}
