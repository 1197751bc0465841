#region Using Directives

using Capture;
using Microsoft.Win32;
using MultiCamCaptureEditor.Controls;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Library;
using MultiCamCaptureEditor.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System;
using static MultiCamCaptureEditor.PreviewControl;

#endregion Using Directives

namespace MultiCamCaptureEditor
{
    public partial class LibraryControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Property
        /// <summary>
        /// Backing value for ScrollViewerWidth; the setter raises PropertyChanged so bindings
        /// resolved through DataContext = this pick up the new width.
        /// </summary>
        private double _scrollViewerWidth;
        /// <summary>
        /// Stays -1 until DocId is assigned; every method that calls
        /// DocumentManager.GetDocument(_docId) relies on DocId having been set to an open document
        /// first.
        /// </summary>
        private int _docId = -1;
        //Show Camera Setting 
        public CammeraSettings_Dialog cameraSettings = new CammeraSettings_Dialog();
        //Show Addfile 
        public ScreenSettings_Dialog screenSettings = null;
        /// <summary>
        /// Replaced with a fresh instance on every AddFile click, so the DocId pushed here by the
        /// DocId setter matters only until the first click.
        /// </summary>
        public AddFileDoalog addFileDoalog = new AddFileDoalog();
        /// <summary>
        /// Backing list for the audio-input submenu; AddStream_Button_Click clears and refills it
        /// each time the menu opens.
        /// </summary>
        private ObservableCollection<MenuItemViewModel> _audioInputItems = new ObservableCollection<MenuItemViewModel>();
        /// <summary>
        /// Last fixed choice made through the black or blank buttons; starts as None and is set by
        /// BlankButtonClick and BlackButtonClick even when they then return early for a non-main
        /// track.
        /// </summary>
        public LibraryChoose _libraryChoose = LibraryChoose.None;

        public static readonly string VIRTUAL_CAMERA = "Cyrofen Screen Capture";
        public static readonly string VIRTUAL_MICROPHONE = StringTranslator.GetString("SystemAudioString");
        public static readonly string VIRTUAL_SERAIL = "Cyrofen Virtual Device";
        /// <summary>
        /// Bounds for the source-item thumbnail size; TickFrequencySlider_ValueChanged interpolates
        /// between the MIN and MAX pairs in three steps.
        /// </summary>
        public static int MAX_SOURCE_ITEM_WIDTH = 360;
        public static int MAX_SOURCE_ITEM_HEIGHT = 240;
        public static int MIN_SOURCE_ITEM_WIDTH = 178;
        public static int MIN_SOURCE_ITEM_HEIGHT = 119; //119.25
        /// <summary>
        /// Sentinel track ids for the black and blank entries; they sit just below ulong.MaxValue,
        /// which this class uses separately as "no track" (GetFirstCameraTrackId, default
        /// arguments), so the three values never collide.
        /// </summary>
        public static ulong BLACK_TRACK_ID = ulong.MaxValue - 1;
        public static ulong BLANK_TRACK_ID = ulong.MaxValue - 2;
        /// <summary>
        /// Assigned in the constructor; other controls and this class's own methods reach the live
        /// instance through it, so the most recently constructed LibraryControl is the one they
        /// see.
        /// </summary>
        public static LibraryControl _libraryControl;
        public int DocId
        {
            get { return _docId; }
            set
            {
                // Forwards the id to the add-file dialog, the camera settings dialog and the title
                // view so they act on the same document; dialogs created later get DocId set again
                // just before they are shown.
                this._docId = value;
                this.addFileDoalog.DocId = this._docId;
                
                    this.cameraSettings.DocId = this._docId;
                

                this.titleViewControl.DocId = this._docId;
                Document d = DocumentManager.GetDocument(this._docId);
            }
        }
        public double ScrollViewerWidth
        {
            get
            {
                return this._scrollViewerWidth;
            }

            set
            {
                this._scrollViewerWidth = value;
                this.OnPropertyChanged("ScrollViewerWidth");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when something has subscribed; with no handler attached the
        /// call does nothing.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Read-only: the collection instance never changes, only its contents, so its own change
        /// notifications keep the bound menu current.
        /// </summary>
        public ObservableCollection<MenuItemViewModel> AudioInputItems
        {
            get { return _audioInputItems; }
        }
        #endregion

        #region Constructors        

        public LibraryControl()
        {
            InitializeComponent();
            // Registers this instance as the shared static one so other controls can reach it from
            // here on.
            _libraryControl = this;
            this.ScrollViewerWidth = this.Width;
            // Binding to itself lets XAML bindings such as ScrollViewerWidth and AudioInputItems
            // resolve against this control's own properties.
            this.DataContext = this;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Set the width of sourceitem scroller viewer
        /// </summary>
        /// <param name="width"></param>
        public void SetScrollWidth(double width)
        {
            // Leaves room for the preview control and an 8-pixel gap, never dropping below 10:
            // width 1200 with a preview 800 wide gives 392, while width 700 gives -108 and is
            // clamped to 10.
            this.ScrollViewerWidth = System.Math.Max(10, width - PreviewControl._previewControl.ActualWidth - 8);
        }

        #region LibraryControl Source Controls

        /// <summary>
        /// Builds a SourceItem for an existing track and places it in the panel, returning quietly
        /// when the track id is not in the sequence. sourceIndex is 1-based: -1 places the item
        /// just before the last two children, any other value inserts it at that position and
        /// shifts later items up by one.
        /// </summary>
        public void AddSourceItem(ulong trackId, Capture.DeviceInfo videoInfo = null, Capture.DeviceInfo audioInfo = null, Capture.CameraSetupInfo setupInfo = null,int sourceIndex = -1)
        {
            Sequence seq = DocumentManager.GetDocument(_docId).Sequence;
            Track track = seq.GetTrack(trackId);
            if (track == null)
                return;

            // get thumbnail image 
            BitmapSource bitmap = null;
            // Only file-backed tracks get a thumbnail, taken via the database record of the first
            // clip over the whole time range; camera and screen tracks start with a null bitmap.
            if (track.Type == Track.TrackType.Video || track.Type == Track.TrackType.Picture)
            {
                Clip clip = track.GetClip(0, ulong.MaxValue);
                if (clip != null)
                {
                    if (clip.Source != null)
                    {
                        MCCFileRecord mrd = DBManager.GetRecordFromGUID(clip.Source.RecordID);
                        if (mrd != null)
                        {
                            bitmap = mrd.GetFileThumbSource();
                        }
                    }
                }
            }
            
            // create new source item
            SourceItem item = new SourceItem(_docId, track, bitmap, videoInfo, audioInfo, setupInfo);
            // Taps on the thumbnail go straight to the timeline control's handler.
            item.ThumbnailTapped += new SourceItem.ThumbnailTappedEventHandler(TimelineControl._timeLineControl.OnThumbnailTapped);

            // With -1 the index is one past the slot used below: a panel of [camera, black, blank]
            // has 3 children, the new item goes in at slot 1 and gets SourceIndex 2, keeping
            // SourceIndex equal to slot plus one.
            item.SourceIndex = sourceIndex == -1 ? (SourceItemPanel.Children.Count - 2 + 1) : (sourceIndex);
            

            // Mid-list insert: the MultiCam and PIP tracks adjust their stored source indices
            // through RevertIndexSource before the panel indices are shifted, then the item goes
            // in at slot sourceIndex-1.
            if (sourceIndex != -1)
            {
                Document doc = DocumentManager.GetDocument(_libraryControl.DocId);
                //同一轨道TrackItem的更新
                for (int i = 0; i < doc.Sequence.GetTrackCount(); i++)
                {
                    Track currTrack = doc.Sequence.GetTrack(i);
                    //sourceItem在中心插入之后之前的item的sourceIndex要-1（减一之后中心插入之后的都是正常的了） 
                    if (currTrack.Type == Track.TrackType.MultiCam || currTrack.Type == Track.TrackType.PIP)
                    {
                        currTrack.RevertIndexSource(sourceIndex);
                    }
                }
                //添加SourceItem之后的SourceItem的sourceIndex要加一
                for (int i = (sourceIndex - 1); i < SourceItemPanel.Children.Count; i++)
                {
                    (SourceItemPanel.Children[i] as SourceItem).SourceIndex += 1;
                }
                //添加中心插入
                AddSourceItemToPanel(item, (sourceIndex-1));
            }
            else
            {
                // Inserting at Count-2 keeps the last two children at the end of the panel; this
                // assumes the panel already holds at least two children, such as the pair added by
                // AddBlackAndBlankItem.
                AddSourceItemToPanel(item,(SourceItemPanel.Children.Count - 2));
            }
        }

        /// <summary>
        /// Appends the two special SourceItems, built with the false and then the true flag;
        /// AddSourceItem inserts other items ahead of the last two children, so these stay at the
        /// end.
        /// </summary>
        public void AddBlackAndBlankItem()
        {
            SourceItem blackItem = new SourceItem(_docId, false);
            SourceItemPanel.Children.Add(blackItem);
            blackItem = new SourceItem(_docId, true);
            SourceItemPanel.Children.Add(blackItem);
        }

        /// <summary>
        /// Handles every item whose video device id matches: first the panel entry is removed
        /// through its 1-based SourceIndex, which also renumbers the items after it, then
        /// RemoveThis runs on the item with that same index.
        /// </summary>
        public void RemoveCamera(Capture.DeviceInfo deviceInfo)
        {
            for (int i = 0; i < SourceItemPanel.Children.Count; i++)
            {
                SourceItem items = SourceItemPanel.Children[i] as SourceItem;
                if(items.VideoInfo!=null&&items.VideoInfo.ID == deviceInfo.ID)
                {
                    int SourceIndex = items.SourceIndex;
                    RemoveSourceItem(SourceIndex);
                    items.RemoveThis(SourceIndex);
                }
            }
        }
        /// <summary>
        /// Stops each item bound to the device, passing false to SourceItem.StopCamera;
        /// RestoreCamera below follows the same pattern with RestoreCamera(false).
        /// </summary>
        public void StopCamera(Capture.DeviceInfo devInfo)
        {
            for (int i = 0; i < SourceItemPanel.Children.Count; i++)
            {
                SourceItem items = SourceItemPanel.Children[i] as SourceItem;
                if (items.VideoInfo != null && items.VideoInfo.ID == devInfo.ID)
                {
                    items.StopCamera(false);
                }
            }
        }
        /// <summary>
        /// Reports IsCamForUse of the first item bound to the device; false when no item uses it.
        /// </summary>
        public bool IsSourecItemOpenForDevice(Capture.DeviceInfo devInfo)
        {
            for (int i = 0; i < SourceItemPanel.Children.Count; i++)
            {
                SourceItem items = SourceItemPanel.Children[i] as SourceItem;
                if (items.VideoInfo != null && items.VideoInfo.ID == devInfo.ID)
                {
                    return items.IsCamForUse;
                }
            }
            return false;
        }
        public void RestoreCamera(Capture.DeviceInfo devInfo)
        {
            for (int i = 0; i < SourceItemPanel.Children.Count; i++)
            {
                SourceItem items = SourceItemPanel.Children[i] as SourceItem;
                if (items.VideoInfo != null && items.VideoInfo.ID == devInfo.ID)
                {
                    items.RestoreCamera(false);
                }
            }
        }
        public void AddCemera(Capture.DeviceInfo deviceInfo)
        {
            // Devices that are neither video capture nor screen sources are ignored. The track is
            // added and the timeline model refreshed before AddSourceItem runs, since
            // AddSourceItem looks the track up in the sequence; the start-record button is enabled
            // last.
            if (deviceInfo.Sourcetype != Capture.SourceType.VideoCapture && deviceInfo.Sourcetype != Capture.SourceType.Screen)
                return;

            // Add track
            Track.TrackType trackType = deviceInfo.Sourcetype == Capture.SourceType.Screen ? Track.TrackType.ScreenCapture : Track.TrackType.Camera;
            ulong trackId = DocumentActions.AddTrack(_docId, trackType);

            //Add Split and SourceItem
            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);

            // Add SourceItem
            AddSourceItem(trackId, deviceInfo);

            PreviewControl._previewControl.SetStartRecordButtonState(true);
        }

        #region Virtual Camera, Virtual Mic
        /// <summary>
        /// Prefers the first camera in use, then the first screen capture in use; ulong.MaxValue
        /// means neither exists.
        /// </summary>
        public ulong GetFirstCameraTrackId()
        {
            SourceItem itemCamera = GetFirstCamera(Track.TrackType.Camera,true);
            if (itemCamera != null)
                return itemCamera.TrackId;
            SourceItem screenCam = GetFirstCamera(Track.TrackType.ScreenCapture, true);
            return screenCam != null ? screenCam.TrackId : ulong.MaxValue;
        }

        /// <summary>
        /// Returns the first item of the given track type in panel order; with isUsing true only
        /// items whose IsCamForUse is set qualify, with false any item of that type does. Null when
        /// nothing matches.
        /// </summary>
        public SourceItem GetFirstCamera(Track.TrackType type,bool isUsing)
        {
            SourceItem emptyItem = null;
            for (int i = 0; i < SourceItemPanel.Children.Count; i++)
            {
                SourceItem item = SourceItemPanel.Children[i] as SourceItem;
                if (item.TrackType == type)
                {
                    if (isUsing && item.IsCamForUse || (!isUsing))
                    {
                        return item;
                    }
                }
            }
            return emptyItem;
        }
        #endregion

        #endregion
        /// <summary>
        /// Open Add File Doalog
        /// </summary>

        public void AddFile_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Runs synchronously despite its name: ShowDialog below blocks until the dialog
            // closes.
            PreviewControl._previewControl.IsAddFileDiaOpen = true;
            //ADD 2022/0824 for open dialog again.
            this.addFileDoalog = new AddFileDoalog();
            this.addFileDoalog.DocId = this.DocId;

            // Playback in the edit view is stopped before the modal dialog opens.
            if (PreviewControl._previewControl.IsPreviewing)
            {
                PreviewControl._previewControl.StopPlay(ViewType.Edit);
            }
            this.addFileDoalog.Owner = (Window)MainWindow._mainWindow;
            this.addFileDoalog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            // Init runs after Owner and startup location are set and before ShowDialog.
            this.addFileDoalog.Init();
            this.addFileDoalog.ShowDialog();
        }
        public void Sources_Click(object sender, RoutedEventArgs e)
        {
            // Each tab click switches the library view and tells the timeline whether the title
            // tab is active; only the title tab passes true.
            SwitchToSourceView();
            TimelineControl._timeLineControl.SwitchTitleOrSourceTab(false);
        }
        private void Tittle_Click(object sender, RoutedEventArgs e)
        {
            SwitchToTitleView();
            TimelineControl._timeLineControl.SwitchTitleOrSourceTab(true);
        }

        public void TX_Click(object sender, RoutedEventArgs e)
        {
            SwitchToTxView();
            TimelineControl._timeLineControl.SwitchTitleOrSourceTab(false);
        }

        public void SwitchToTxView()
        {
            // Every tab button exists twice, a plain one and a Copy one, and all six are set on
            // each switch so both headers agree whichever is visible. The TX view leaves
            // IsTitlePreviewing as it was.
            this.SourcesToggleButton.IsChecked = false;
            this.SourcesToggleButtonCopy.IsChecked = false;
            this.TittleToggleButton.IsChecked = false;
            this.TittleToggleButtonCopy.IsChecked = false;
            this.TXToggleButton.IsChecked = true;
            this.TXToggleButtonCopy.IsChecked = true;
            TxView.Visibility = Visibility.Visible;
            SourceView.Visibility = Visibility.Hidden;
            TitleView.Visibility = Visibility.Hidden;
        }
        public void SwitchToSourceView()
        {
            this.SourcesToggleButton.IsChecked = true;
            this.SourcesToggleButtonCopy.IsChecked = true;
            this.TittleToggleButton.IsChecked = false;
            this.TittleToggleButtonCopy.IsChecked = false;
            this.TXToggleButton.IsChecked = false;
            this.TXToggleButtonCopy.IsChecked = false;
            TxView.Visibility = Visibility.Hidden;
            TitleView.Visibility = Visibility.Hidden;
            SourceView.Visibility = Visibility.Visible;
            
            // Turning title previewing off returns the preview to source mode.
            PreviewControl._previewControl.IsTitlePreviewing = false;
        }
        private void SwitchToTitleView()
        {
            Document doc = DocumentManager.GetDocument(this.DocId);
            this.SourcesToggleButton.IsChecked = false;
            this.SourcesToggleButtonCopy.IsChecked = false;
            this.TittleToggleButton.IsChecked = true;
            this.TittleToggleButtonCopy.IsChecked = true;
            this.TXToggleButton.IsChecked = false;
            this.TXToggleButtonCopy.IsChecked = false;
            TxView.Visibility = Visibility.Hidden;
            SourceView.Visibility = Visibility.Hidden;
            TitleView.Visibility = Visibility.Visible;

            // The title preview shows the frame under the playhead: the record view seeks to the
            // ruler's CurrentValue, the edit view to its WhiteCurrentValue.
            PreviewControl._previewControl.IsTitlePreviewing = true;
            
            if (PreviewControl._previewControl.IsRecordView)
                PreviewControl._previewControl.Seek(TimelineControl._timeLineControl.RulerSlider.CurrentValue, ViewType.Record, false, SeekPhase.None, false);
            else
                PreviewControl._previewControl.Seek(TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue,ViewType.Edit,  false, SeekPhase.None, false);
        }

        public void SwitchTitleViewOrSourceView(bool isTitleView)
        {
            // Switches only when the requested state differs from what is visible, so repeated
            // calls do not seek again; asking for the source view while the TX view is shown
            // changes nothing, since only the title view's visibility is tested.
            if (isTitleView && TitleView.Visibility != Visibility.Visible)
            {
                SwitchToTitleView();
            }
            else if(!isTitleView && TitleView.Visibility == Visibility.Visible)
            {
                SwitchToSourceView();
            }
        }



        #endregion LibraryControl Source Controls

        public void ClearSourceItemPanel()
        {
            // Removes every child, the black and blank entries included, so they have to be added
            // again before AddSourceItem's insert-before-the-last-two rule applies.
            SourceItemPanel.Children.Clear();
            
        }
        /// <summary>
        /// Add a new SourceItem to SourceItemPanel
        /// </summary>
        private void AddSourceItemToPanel(SourceItem item, int index = -1)
        {
            // -1 appends; any other value is a 0-based slot passed to Insert. Either way
            // CameraCount is announced as changed so bindings re-read it.
            if (index == -1)
            {
                SourceItemPanel.Children.Add(item);
            }
            else
            {
                    SourceItemPanel.Children.Insert(index, item);
            }
            OnPropertyChanged("CameraCount");
        }
        public bool RemoveSourceItem(int index)
        {
            // index is 1-based like SourceIndex: 1 removes the first child, while 0 or anything
            // past Count returns false without touching the panel. Items after the removed one
            // have their SourceIndex lowered by one so numbering stays contiguous.
            if (((index - 1) < 0) || ((index - 1) >= SourceItemPanel.Children.Count))
                return false;

            SourceItem source = SourceItemPanel.Children[index - 1] as SourceItem;
            SourceItemPanel.Children.RemoveAt(index - 1);
            for (int i = index-1; i < SourceItemPanel.Children.Count; i++)
            {
                (SourceItemPanel.Children[i] as SourceItem).SourceIndex -=1;
            }
            OnPropertyChanged("CameraCount");
            return true;
        }

        public void Settings_Click(object sender, RoutedEventArgs e)
        {
            // Loads the multiple-view settings page and reveals the main page frame that hosts it.
            MainWindow mainWindow = MainWindow._mainWindow;

            mainWindow.Settings_MultipleView.OnLoad();
            mainWindow.mainPageFrame.Visibility = Visibility.Visible;
        }

        #region Interface part

        /// <summary>
        /// Add All Video Camerae/Screen Capture Device
        /// </summary>
        public void AddAllCameras()
        {
            // Adds one camera or screen-capture track and item per enumerated video device,
            // without checking for devices already present; the timeline model is refreshed once
            // after the loop and the preview's isChange flag is cleared.
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence seq = doc.Sequence;

            // get all video capture devices
            var devices = Capture.CaptureManager.EnumerateDeviced(DeviceType.VideoCapture);
            foreach (DeviceInfo info in devices)
            {
                //Add Track
                Track.TrackType trackType = (info.Sourcetype == Capture.SourceType.Screen ? Track.TrackType.ScreenCapture : Track.TrackType.Camera);
                ulong trackId = DocumentActions.AddTrack(_docId, trackType);

                //Add sourceItem
                AddSourceItem(trackId, info);
            }

            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);

            PreviewControl._previewControl.isChange = false;
        }

        public void AddTwoCameras()
        {
            // Same as AddAllCameras but stops after the second device: with three devices, indices
            // 0 and 1 are added and the loop breaks at deviceIndex 1; with fewer than two, every
            // device is added.
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence seq = doc.Sequence;

            // get all video capture devices
            var devices = Capture.CaptureManager.EnumerateDeviced(DeviceType.VideoCapture);
            if (devices.Count >= 2)
            {
                for (int deviceIndex = 0; deviceIndex < devices.Count; deviceIndex++)
                {
                    DeviceInfo info = devices[deviceIndex];
                    //Add Track
                    Track.TrackType trackType = (info.Sourcetype == Capture.SourceType.Screen ? Track.TrackType.ScreenCapture : Track.TrackType.Camera);
                    ulong trackId = DocumentActions.AddTrack(_docId, trackType);

                    //Add sourceItem
                    AddSourceItem(trackId, info);                 
                    if(deviceIndex == 1)
                    {
                        break;
                    }
                }
            }
            else
            {
                foreach (DeviceInfo info in devices)
                {
                    //Add Track
                    Track.TrackType trackType = (info.Sourcetype == Capture.SourceType.Screen ? Track.TrackType.ScreenCapture : Track.TrackType.Camera);
                    ulong trackId = DocumentActions.AddTrack(_docId, trackType);

                    //Add sourceItem
                    AddSourceItem(trackId, info);
                }
            }
            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);

            PreviewControl._previewControl.isChange = false;
        }

        /// <summary>
        /// Check the camera is already added
        /// </summary>
        /// <param name="devId"></param>
        /// <returns></returns>
        public bool IsCameraAdded(string devId)
        {
            // Compares against video device ids only; items without VideoInfo are passed over by
            // the null check.
            foreach (var child in SourceItemPanel.Children)
            {
                SourceItem item = child as SourceItem;
                if (item.VideoInfo != null && item.VideoInfo.ID == devId)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Get SourceItem with trackId
        /// </summary>
        /// <param name="trackId"></param>
        /// <returns></returns>
        public SourceItem GetSourceItem(ulong trackId)
        {
            // Children that are not SourceItem are skipped; the first match wins and null means no
            // item holds that track.
            foreach (var child in SourceItemPanel.Children)
            {
                SourceItem item = child as SourceItem;
                if (item == null)
                {
                    continue;
                }
                if (item.TrackId == trackId)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Check the added camera count:: VideoView use
        /// </summary>
        /// <returns></returns>
        public int GetAddedCamerasCount()
        {
            // Counts camera and screen-capture items whose IsCamForUse is set; two cameras with
            // one in use plus an active screen capture gives 2. File items never count.
            int addedCameraCount = 0;
            foreach (var child in SourceItemPanel.Children)
            {
                SourceItem item = child as SourceItem;
                if (item.TrackType == Track.TrackType.Camera || item.TrackType == Track.TrackType.ScreenCapture)
                {
                    if (item.IsCamForUse)
                        addedCameraCount++;
                }
            }

            return addedCameraCount;
        }

        #endregion

        #region Events

        private void LibraryControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        
        public void OnSouceItemTap()
        {
            // Clears the border on both the plain and Copy black and blank buttons, leaving source
            // item borders as they are.
            Thickness noBorder = new Thickness(0);
            this.BlankButton.BorderThickness = noBorder;
            this.BlackButton.BorderThickness = noBorder;
            this.BlackButtonCopy.BorderThickness = noBorder;
            this.BlankButtonCopy.BorderThickness = noBorder;
        }
        public void UpdateSourceItemStyle()
        {
            // Repaints selection borders from the timeline's selected track; non-main tracks leave
            // the panel untouched. The item whose TrackId equals the track's SelectCameraTrackId
            // gets a 4-pixel border and all others 0, the blank button is highlighted only when
            // the track is not flagged IsTrackSelectEmpty, and the timeline combo box is synced
            // last.
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence sequence = doc.Sequence;
            Track trackTemp = sequence.GetTrack(TimelineControl._timeLineControl.SelectTrackId);
            if (!trackTemp.IsMainTrack())
                return;
            Thickness borderBold = new Thickness(4);
            Thickness noBorder = new Thickness(0);
            foreach (var child in this.SourceItemPanel.Children)
            {
                var item = child as SourceItem;
                if (item.TrackId == trackTemp.SelectCameraTrackId)
                {
                    item.Thickness = borderBold;
                }
                else
                {
                    item.Thickness = noBorder;
                }
            }
            this.BlankButton.BorderThickness = noBorder;
            this.BlackButton.BorderThickness = noBorder;
            if (trackTemp.SelectCameraTrackId == LibraryControl.BLANK_TRACK_ID && !trackTemp.IsTrackSelectEmpty)
            {
                this.BlankButton.BorderThickness = borderBold;
            }
            else if (trackTemp.SelectCameraTrackId == LibraryControl.BLACK_TRACK_ID)
            {
                this.BlackButton.BorderThickness = borderBold;
            }
            TimelineControl._timeLineControl.UpdateSourceComboBoxSelect(trackTemp.SelectCameraTrackId);
        }
        private void BlankButton_PointerPressed(object sender, MouseButtonEventArgs e)
        {
            BlankButtonClick();
        }

        public void BlankButtonClick(ulong ComboxtrackId = ulong.MaxValue)
        {
            // Selects the blank source for a main track. With the default ulong.MaxValue the
            // timeline's selected track is changed; a combo box passes another track id instead.
            // Nothing happens while IsCanSelectSourceItem is false, which the mouse-enter handler
            // sets when the timeline refuses a selection.
            if (!MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsCanSelectSourceItem)
                return;
            _libraryChoose = LibraryChoose.Blank;
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence sequence = doc.Sequence;
            Track trackTemp = sequence.GetTrack(TimelineControl._timeLineControl.SelectTrackId);
            if (ComboxtrackId != ulong.MaxValue)
            {
                trackTemp = sequence.GetTrack(ComboxtrackId);
            }
            if (!trackTemp.IsMainTrack())
                return;
            // A track marked as having no selection is unmarked first and the record button
            // refreshed, since it now has a source.
            if (trackTemp.IsTrackSelectEmpty)
            {
                trackTemp.IsTrackSelectEmpty = false;
                PreviewControl._previewControl.UpdateStartRecordButton();
            }
            trackTemp.SelectCameraTrackId = LibraryControl.BLANK_TRACK_ID;
           
            // Panel borders are repainted only when the change applies to the track the panel
            // shows, i.e. the timeline's selected track or the default call; the highlighted item
            // is the one whose IsBlankItem is set.
            if (ComboxtrackId == TimelineControl._timeLineControl.SelectTrackId || ComboxtrackId == ulong.MaxValue)
            {
                foreach (var child in SourceItemPanel.Children)
                {
                    var item = child as SourceItem;
                    if (item == null)
                    {
                        continue;
                    }
                    else if (item.IsBlankItem)
                    {
                        item.Thickness = new Thickness(4);
                    }
                    else
                        item.Thickness = new Thickness(0);
                }
            }
            // Timeline edit buttons and focus handling are refreshed after the choice.
            TimelineControl._timeLineControl.UpdateEditButtonState();
            TimelineControl._timeLineControl.UseForLostFocus();
        }
        private void BlackButton_PointerPressed(object sender, MouseButtonEventArgs e)
        {
            BlackButtonClick();
        }
        public void BlackButtonClick(ulong ComboxtrackId = ulong.MaxValue)
        {
            // Mirrors BlankButtonClick with BLACK_TRACK_ID and IsBlackItem, using the same gate,
            // target-track choice and repaint condition.
            if (!MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsCanSelectSourceItem)
                return;
            _libraryChoose = LibraryChoose.Black;
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence sequence = doc.Sequence;
            Track trackTemp = sequence.GetTrack(TimelineControl._timeLineControl.SelectTrackId);

            if (ComboxtrackId != ulong.MaxValue)
            {
                trackTemp = sequence.GetTrack(ComboxtrackId);
            }
            if (!trackTemp.IsMainTrack())
                return;
            if (trackTemp.IsTrackSelectEmpty)
            {
                trackTemp.IsTrackSelectEmpty = false;
                PreviewControl._previewControl.UpdateStartRecordButton();
            }
            trackTemp.SelectCameraTrackId = LibraryControl.BLACK_TRACK_ID;
      
            if (ComboxtrackId == TimelineControl._timeLineControl.SelectTrackId || ComboxtrackId == ulong.MaxValue)
            {
                foreach (var child in SourceItemPanel.Children)
                {
                    var item = child as SourceItem;
                    if (item == null)
                    {
                        continue;
                    }
                    else if (item.IsBlackItem)
                    {
                        item.Thickness = new Thickness(4);
                    }
                    else
                        item.Thickness = new Thickness(0);

                }
            }
        }

        public static void SeekCurPos()
        {
            // Re-renders the preview at the playhead of whichever view is active, CurrentValue for
            // record and WhiteCurrentValue for edit; nothing is seeked while recording or while
            // edit playback runs.
            if (PreviewControl._previewControl.IsRecordView)
            {
                if (!PreviewControl._previewControl.IsRecording)
                {
                    double curPos = TimelineControl._timeLineControl.RulerSlider.CurrentValue;
                    PreviewControl._previewControl.Seek(curPos, ViewType.Record, false, SeekPhase.None, false);
                }
            }
            else
            {
                if (!PreviewControl._previewControl.IsPreviewing)
                {
                    double curWhitePos = TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue;
                    PreviewControl._previewControl.Seek(curWhitePos, ViewType.Edit, false, SeekPhase.None, false);
                }
            }
        }
        private void AddStream_Button_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles the menu, so a second click just closes it.
            if (AddStreamMenu.IsOpen)
            {
                AddStreamMenu.IsOpen = false;

            }
            else
            {
                Button button = sender as Button;
                // The device list is rebuilt on every open so it matches the audio devices present
                // now, each flagged IsAdded when a microphone track already uses its id.
                AudioInputItems.Clear();
                var devices = Capture.CaptureManager.EnumerateDeviced(DeviceType.AudioCapture);
                foreach (var dev in devices)
                {
                    MenuItemViewModel viewModel = new MenuItemViewModel();
                    viewModel.Text = dev.Name;
                    viewModel.Id = dev.ID;
                    viewModel.SerialString = dev.SerailString;
                    viewModel.IsAdded = AudioAdded(dev.ID);
                    AudioInputItems.Add(viewModel);
                }

                // Anchors the context menu under the pressed button before opening it.
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = PlacementMode.Bottom;

                AddStreamMenu.IsOpen = !AddStreamMenu.IsOpen;
            }
        }

        /// <summary>
        /// Check if the audio input device has been added.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool AudioAdded(string id)
        {
            // Scans only microphone tracks and compares their AudioInfo.Id; tracks without
            // AudioInfo are skipped.
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence seq = doc.Sequence;

            for (int i = 0; i < seq.GetTrackCount(); i++)
            {
                Track track = seq.GetTrack(i);
                if (track.Type == Track.TrackType.Microphone)
                {
                    if(track.AudioInfo != null && track.AudioInfo.Id == id)
                        return true;
                }
            }
            return false;
        }

        private void CameraMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled keeps the click from travelling on to parent menu
            // elements.
            e.Handled = true;
            // A new dialog each time, with DocId set before AddCamera_Init so the dialog
            // initialises against the current document.
            cameraSettings = new CammeraSettings_Dialog();
            cameraSettings.Owner = (Window)MainWindow._mainWindow;
            cameraSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            cameraSettings.DocId = this.DocId;
            cameraSettings.AddCamera_Init();
            cameraSettings.ShowDialog();
        }

        private void ScreenCaptureMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Screen capture cannot be added during a recording.
            if (PreviewControl._previewControl.IsRecording)
                return;

            screenSettings = new ScreenSettings_Dialog();
            screenSettings.Owner = (Window)MainWindow._mainWindow;
            // CreatScreenCapture runs on the new dialog before it is positioned and shown.
            screenSettings.CreatScreenCapture();
            screenSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            screenSettings.ShowDialog();
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Refresh interface according to the sequence
        /// </summary>
        /// <param name="docId"></param>
        public bool RefreshSourceItem(int docId, bool isDocChanged = true)
        {
            // With isDocChanged, items are added for every video and picture track in the sequence
            // and AddAllCameras then creates a fresh camera track for each enumerated device.
            // AddSourceItem and AddAllCameras use the control's own DocId, so docId is expected to
            // match it.
            Document doc = DocumentManager.GetDocument(docId);
            Sequence seq = doc.Sequence;

            if (isDocChanged)
            {
                for (int i = 0; i < seq.GetTrackCount(); i++)
                {
                    Track track = seq.GetTrack(i);
                    if (track.Type == Track.TrackType.Video || track.Type == Track.TrackType.Picture)
                    {
                        AddSourceItem(track.Id);
                        // add new source item
                    }
                }
                AddAllCameras();
                return true;
            }
            else
            {
                // Otherwise an item is re-added for each existing child. The children are copied
                // to an array first because every AddSourceItem call inserts into this same panel;
                // the snapshot limits the pass to items present at the start. Existing children
                // are not removed here.
                UIElement[] children = this.SourceItemPanel.Children.Cast<UIElement>().ToArray();
                for (int i = 0; i < children.Length; i++)
                {
                    SourceItem sourceItem = children[i] as SourceItem;
                    // The first child that is not a SourceItem ends the pass with false, leaving
                    // items already re-added in place.
                    if (sourceItem == null)
                        return false;
                    if (sourceItem.TrackType == Track.TrackType.Picture || sourceItem.TrackType == Track.TrackType.Video)
                    {
                        this.AddSourceItem(sourceItem.TrackId);
                    }
                    else if (sourceItem.TrackType == Track.TrackType.Camera || sourceItem.TrackType == Track.TrackType.ScreenCapture)
                    {
                        // Camera and screen items keep their device info; file items rebuild their
                        // thumbnail from the track.
                        this.AddSourceItem(sourceItem.TrackId, sourceItem.VideoInfo);
                    }
                }

                return true;
            }
        }

        public void SelectSourceItem(ulong trackId)
        {
            // All borders are cleared before the match is bolded, so an id with no item leaves
            // nothing highlighted.
            this.ClearSelectStatus();

            SourceItem targetItem = null;
            foreach (var child in SourceItemPanel.Children)
            {
                SourceItem item = child as SourceItem;
                if (item.TrackId == trackId)
                {
                    targetItem = item;
                    break;
                }
            }
            if (targetItem != null)
            {
                targetItem.Thickness = new Thickness(4);
            }
        }
        public ulong SelectFirstSourceItem(bool bUpdateUI = true)
        {
            // Returns the first child's track id, or BLANK_TRACK_ID when the panel is empty, in
            // which case the plain and Copy blank buttons are highlighted. Passing false computes
            // the id without touching any border.
            if(bUpdateUI)this.ClearSelectStatus();

            if (SourceItemPanel.Children.Count > 0)
            {
                SourceItem first = SourceItemPanel.Children[0] as SourceItem;
                //Show border
                if (bUpdateUI)first.Thickness = new Thickness(4);

                return first.TrackId;
            }
            else
            {
                if (bUpdateUI)
                {
                    this.BlankButton.BorderThickness = new Thickness(4);
                    this.BlankButtonCopy.BorderThickness = new Thickness(4);
                }
               

                return LibraryControl.BLANK_TRACK_ID;
            }
        }
        public ulong SelectEmpty()
        {
            // Clears all highlighting and reports the blank sentinel.
            this.ClearSelectStatus();
            return LibraryControl.BLANK_TRACK_ID;
        }
        public ulong SelectSecondSource()
        {
            // Picks slot 1 when there are at least two children and that child is a camera or
            // screen capture, or the only child when it is one; any other layout yields
            // BLANK_TRACK_ID, so [camera, file, ...] returns blank even though slot 0 is a camera.
            if ((SourceItemPanel.Children.Count > 1) && ((SourceItemPanel.Children[1] as SourceItem).TrackType == Track.TrackType.Camera || (SourceItemPanel.Children[1] as SourceItem).TrackType == Track.TrackType.ScreenCapture))
            {

                SourceItem second = SourceItemPanel.Children[1] as SourceItem;
                return second.TrackId;

            }
            else if((SourceItemPanel.Children.Count == 1) && ((SourceItemPanel.Children[0] as SourceItem).TrackType == Track.TrackType.Camera || (SourceItemPanel.Children[0] as SourceItem).TrackType == Track.TrackType.ScreenCapture))
            {
                SourceItem second = SourceItemPanel.Children[0] as SourceItem;
                return second.TrackId;
            }
            else
            return LibraryControl.BLANK_TRACK_ID;
        }
        private void ClearSelectStatus()
        {
            // Resets borders on every child and on all four black and blank buttons; every child
            // is treated as a SourceItem.
            if (SourceItemPanel.Children.Count > 0)
            {
                //Remove border for video 1 or blank space
                for (int i = 0; i < SourceItemPanel.Children.Count; i++)
                {
                    SourceItem item = SourceItemPanel.Children[i] as SourceItem;
                    item.Thickness = new Thickness(0);
                }
            }

            this.BlankButton.BorderThickness = new Thickness(0);
            this.BlackButton.BorderThickness = new Thickness(0);
            this.BlackButtonCopy.BorderThickness = new Thickness(0);
            this.BlankButtonCopy.BorderThickness = new Thickness(0);
        }
        public void SelectSourceItem(bool isChoosefirst, ulong sourceTrackId = ulong.MaxValue, ulong MultOrPIPtrackId = 0)
        {
            // Item borders are cleared first, and an empty panel with a specific sourceTrackId
            // stops there. isChoosefirst bolds child 0 and makes it the selected camera of every
            // MultiCam and PIP track, so the panel must not be empty on that path; otherwise the
            // matching item is bolded and only track MultOrPIPtrackId receives sourceTrackId.
            if (SourceItemPanel.Children.Count > 0) { 
                  //Remove border for video 1 or blank space
                    for (int i = 0; i < SourceItemPanel.Children.Count; i++)
                    {
                        SourceItem item = SourceItemPanel.Children[i] as SourceItem;
                        item.Thickness = new Thickness(0);
                    }
            }
            else
            {
                if (sourceTrackId != ulong.MaxValue)
                {
                    return;
                }
            }
            this.OnSouceItemTap();
            //默认First
            if (isChoosefirst)
            {
                SourceItem item = SourceItemPanel.Children[0] as SourceItem;
                item.Thickness = new Thickness(4);
                sourceTrackId = item.TrackId;
                Document doc = DocumentManager.GetDocument(_docId);
                Sequence seq = doc.Sequence;
                //MultiCam默认选中sourceIndex = 1,更新Track内的SelectCameraTrackId
                for (int i = 0; i < seq.GetTrackCount(); i++)
                {
                    Track track = seq.GetTrack(i);
                    if (track.Type == Track.TrackType.MultiCam || track.Type == Track.TrackType.PIP)
                    {
                        track.SelectCameraTrackId = sourceTrackId;
                    }
                }
                PreviewControl._previewControl.UpdateStartRecordButton();
            }
            else
            {
                if (sourceTrackId != ulong.MaxValue)
                {
                    //选中对应的SourceItem
                    SourceItem targetItem = null;
                    foreach (var child in SourceItemPanel.Children)
                    {
                        SourceItem item = child as SourceItem;
                        if (item.TrackId == sourceTrackId)
                        {
                            targetItem = item;
                            break;
                        }
                    }
                    if (targetItem != null)
                    {
                        targetItem.Thickness = new Thickness(4);
                    }
                }
                //设置TrackId的SelectCameraId
                Document doc = DocumentManager.GetDocument(_docId);
                Sequence sequence = doc.Sequence;
                Track track = sequence.GetTrack(MultOrPIPtrackId);
                // sourceTrackId is stored as given, including the ulong.MaxValue default, on
                // whatever track MultOrPIPtrackId names.
                track.SelectCameraTrackId = sourceTrackId;
            }
        }

        #region SourceItem actions

        public void RemoveAllSourceItem()
        {
            // Walks from the last child to the first, so if RemoveThisView takes an item out of
            // the panel, the slots still to be visited keep their positions.
            for (int i = SourceItemPanel.Children.Count - 1; i >= 0 ; i--)
            {
                (SourceItemPanel.Children[i] as SourceItem).RemoveThisView();
                
            }
        }

        #endregion

        public void RefreshTrack()
        {
            // The strip is emptied before the document check, so an unknown DocId leaves it empty.
            // One PIPControl is added per MultiCam or PIP track in sequence order; the MultiCam
            // track shows the localized main-track name, and the timeline's selected track is
            // shown checked.
            this.pipPanel.Children.Clear();
            Document doc = DocumentManager.GetDocument(_libraryControl.DocId);
            
            if (doc == null)
                return;
            Sequence seq = doc.Sequence;
            for(int i = 0; i < seq.GetTrackCount(); i++)
            {
                Track track = seq.GetTrack(i);
                if (track.Type != Track.TrackType.MultiCam && track.Type != Track.TrackType.PIP)
                    continue;
                string trackName = track.Name;
                if (track.Type == Track.TrackType.MultiCam)
                    trackName = StringTranslator.GetString("Main_TrackName");
                PIPControl pip = new PIPControl(track.Id, trackName);
                //橙色边缘处理
                if (track.Id == TimelineControl._timeLineControl.SelectTrackId)
                {
                    pip.isChecked = Visibility.Visible;
                }
                pip.MouseLeftButtonDown += PIP_PointPressed;
                this.pipPanel.Children.Add(pip);
            }
        }

        public void AddPIPTrackButton(ulong trackId)
        {
            // Appends a single button using the same naming and checked rules as RefreshTrack.
            Document doc = DocumentManager.GetDocument(_libraryControl.DocId);
            
            if (doc == null)
                return;
            string trackName = doc.Sequence.GetTrack(trackId).Name;
            if (doc.Sequence.GetTrack(trackId).Type == Track.TrackType.MultiCam)
                trackName = trackName = StringTranslator.GetString("Main_TrackName");
            PIPControl pip = new PIPControl(trackId, trackName);
            //橙色边缘处理
            if (trackId == TimelineControl._timeLineControl.SelectTrackId)
            {
                pip.isChecked = Visibility.Visible;
            }
            pip.MouseLeftButtonDown += PIP_PointPressed;
            this.pipPanel.Children.Add(pip);
        }

        public void DeletePIPTrackButton(ulong trackId)
        {
            // Returns right after Remove, because changing the collection would invalidate the
            // foreach enumerator on its next step. Every child is cast to PIPControl by the loop.
            foreach (PIPControl pip in this.pipPanel.Children)
            {
                if (pip.TrackId == trackId)
                {
                    this.pipPanel.Children.Remove(pip);
                    return;
                }
            }
        }

        private void PIP_PointPressed(object sender, MouseButtonEventArgs e)
        {
            // Clicking the already checked button does nothing. Otherwise the check mark moves to
            // the clicked button, the source item the track has selected is highlighted, and the
            // timeline's selection state and SelectTrackId move to this track.
            PIPControl pipClick = sender as PIPControl;
            //首先处理橙色边缘
            //已经选中的情况下
            if (pipClick.isChecked == Visibility.Visible)
                return;
            //清空所有的橙色边缘
            foreach(PIPControl pip in this.pipPanel.Children)
            {
                pip.isChecked = Visibility.Collapsed;
            }
            //设置自身橙色边缘
            pipClick.isChecked = Visibility.Visible;

            //获取当前选中的pip的id
            ulong trackId = pipClick.TrackId;
            //获取当前选中的id对应的Track
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence sequence = doc.Sequence;
            Track track = sequence.GetTrack(trackId);
            //选中track底部的soucre
            this.SelectSourceItem(track.SelectCameraTrackId);
            //v橙色边缘
            TimelineControl._timeLineControl.SetSelectTrackState(trackId);
            TimelineControl._timeLineControl.SelectTrackId = trackId;
        }
        public void SetPIPState(ulong trackId)
        {
            // Checks exactly the button for trackId and unchecks the rest; an unknown id unchecks
            // all of them.
            foreach (PIPControl pip in this.pipPanel.Children)
            {
                if (pip.TrackId != trackId)
                    pip.isChecked = Visibility.Collapsed;
                else
                {
                    pip.isChecked = Visibility.Visible;
                }
            }
        }
        public void ChangeSourceItemStyle(bool isForDetach)
        {
            // Applies DetachStyle or NormalStyle to every SourceItem child; other children are
            // skipped.
            if (isForDetach)
            {
                for(int i = 0; i < this.SourceItemPanel.Children.Count; i++)
                {
                    SourceItem item = SourceItemPanel.Children[i] as SourceItem;
                    if (item == null)
                        continue;
                    item.DetachStyle();
                }
            }
            if (!isForDetach)
            {
                for (int i = 0; i < this.SourceItemPanel.Children.Count; i++)
                {
                    SourceItem item = SourceItemPanel.Children[i] as SourceItem;
                    if (item == null)
                        continue;
                    item.NormalStyle();
                }
            }
        }
        private void AudioInputItem_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Devices already used by a microphone track are ignored. Otherwise a microphone track
            // is generated with the device id, name and serial string, added straight to the
            // sequence, named after the device, and the timeline refreshed before the capture
            // device is connected.
            MenuItemViewModel viewModel = (sender as MenuItem).DataContext as MenuItemViewModel;
            if(viewModel.IsAdded)
                 return;
            Track track = Track.GenerateTrack(Track.TrackType.Microphone);
            Document doc = DocumentManager.GetDocument(_docId);
            Sequence seq = doc.Sequence;
            track.AudioInfo = new CameraSetting.DeviceInfo(
                viewModel.Id,
                viewModel.Text,
                viewModel.SerialString);

            seq.AddTrack(track);
            track.Name = viewModel.Text;
            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);

            Capture.CaptureManager.Connect(viewModel.Id);
        }
        
        public void ChangeUiForDetach()
        {
            
            //Button style
            this.libraryHeadDetach.Visibility = Visibility.Visible;
            this.libraryHead.Visibility = Visibility.Hidden;
            this.pipPanelGrid.Visibility = Visibility.Visible;
            //SourceItem Panel
            {
                this.BlackBlankGrid.Visibility = Visibility.Hidden;
                this.BlackBlankGridCopy.Visibility = Visibility.Visible;
                
                this.ChangeSourceItemStyle(true);
            }

            //AddStrameFile StreamButton Button
            ((this.AddFile.Parent as FrameworkElement)).Margin = new Thickness(50, 0, 0, 0);
            this.AddFile.MinWidth = 256;
            this.AddFile.Height = 114;

            this.AddFile.Style = Application.Current.FindResource("MultAddFileButton_Style") as Style;
            this.AddStream_Button.MinWidth = 300;
            this.AddStream_Button.Height = 114;
            this.AddStream_Button.Style = Application.Current.FindResource("MultAddStramButton_Style") as Style;
            this.CameraMenuItem.Height = 84;
            this.CameraMenuItem.FontSize = 24;
            this.ScreenCaptureMenuItem.Height = 84;
            this.ScreenCaptureMenuItem.FontSize = 24;
            // Buttons on the shared preview control are widened too.
            PreviewControl._previewControl.EditToggleButton.Width = 419;
            PreviewControl._previewControl.ExportButton.Width = 419;
            this.AudioInputMenuItem.Height = 84;
            this.AudioInputMenuItem.FontSize = 24;
            AudioInputMenuItem.ItemContainerStyle = this.FindResource("AudioInputMenuItemStyleDetach") as Style;//设置自定义样式
            // Under this settings flag the bottom bar is shrunk and the TX view switched through
            // ChangeDetach(false).
            if (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsBRIVERIA)
            {
                LibraryBottomChange(true);
                MultiCamCaptureEditor.Library.TxViewControl._txViewControl.ChangeDetach(false);
            }
        }

        public void ChangeUiForNomarl()
        {
            
            // Inverse of ChangeUiForDetach: normal header, hidden PIP strip, the plain black/blank
            // grid and the small sizes (108 by 48, 127 wide, 48 high at font 12); the preview
            // buttons return to 279 and 280.
            this.libraryHeadDetach.Visibility = Visibility.Hidden;
            this.libraryHead.Visibility = Visibility.Visible;
            this.pipPanelGrid.Visibility = Visibility.Hidden;
            //SourceItem Panel
            {
                _libraryControl.BlackBlankGrid.Visibility = Visibility.Visible;
                this.BlackBlankGridCopy.Visibility = Visibility.Hidden;
                
                this.ChangeSourceItemStyle(false);
            }
            //AddStrameFile StreamButton Button
            ((this.AddFile.Parent as FrameworkElement)).Margin = new Thickness(28, 18, 0, 18);
            this.AddFile.MinWidth = 108;
            this.AddFile.Height = 48;
            this.AddFile.Style = Application.Current.FindResource("AddFileButton_Style") as Style;
            this.AddStream_Button.MinWidth = 127;
            this.AddStream_Button.Height = 48;
            this.AddStream_Button.Style = Application.Current.FindResource("AddStramButton_Style") as Style;
            this.CameraMenuItem.Height = 48;
            this.CameraMenuItem.FontSize = 12;
            this.ScreenCaptureMenuItem.Height = 48;
            this.ScreenCaptureMenuItem.FontSize = 12;

            PreviewControl._previewControl.EditToggleButton.Width = 279;
            PreviewControl._previewControl.ExportButton.Width = 280;
            this.AudioInputMenuItem.Height = 48;
            this.AudioInputMenuItem.FontSize = 12;
            AudioInputMenuItem.ItemContainerStyle = this.FindResource("AudioInputMenuItemStyleNormal") as Style;//设置自定义样式
            if (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsBRIVERIA)
            {
                LibraryBottomChange(false);
                MultiCamCaptureEditor.Library.TxViewControl._txViewControl.ChangeNormal();
            }
        }
        //ASUS质检分辨率需求
        public void ChangeUiForBRIVERIADiffResolution(bool BRIVERIA,bool isLibra=false)
        {
            // With true the first column becomes star-sized between 80 and 128 pixels, the same
            // cap whether isLibra is set or not; with false it is fixed at 80 pixels.
            if (BRIVERIA)
            {
                this.LibraryControlView.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                this.LibraryControlView.ColumnDefinitions[0].MinWidth = 80;
                if (isLibra)
                {
                    this.LibraryControlView.ColumnDefinitions[0].MaxWidth = 128;
                }
                else
                {
                    this.LibraryControlView.ColumnDefinitions[0].MaxWidth = 128;
                }
            }
            else
            {
                this.LibraryControlView.ColumnDefinitions[0].Width = new GridLength(80, GridUnitType.Pixel);
            }
        }
        //BRIVERIA 质检完成后的效果
        public void ChangeUiAfterBRIVERIA()
        {
            // MinWidth is zeroed as well, since a remaining minimum of 80 would keep the column
            // from shrinking to the 0 width set here.
            this.LibraryControlView.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            this.LibraryControlView.ColumnDefinitions[0].MinWidth = 0;
        }
        #region DetachZoomButton
        private void DetachZoomButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the library page, then updates the window rectangle through ConfigureUtils
            // with an empty Rect.
            LibraryPage._libraryPage.Close();
            ConfigureUtils.SetWindowRectForBRIVERIA(true,false, false, false, new Rect() );

        }
        #endregion

        private void DetachZoomOpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a BRIVERIA screen pad the button stays visible on the detached page, and
            // the panel can be detached only once.
            if (MainWindow._mainWindow.isMulti) return;
            // The move-screen-pad flag is raised before sourcePanelDetach runs.
            MainWindow._mainWindow.isMoveScreenPad = true;

            MainWindow._mainWindow.sourcePanelDetach(false);

        }

        public void LibraryBottomChange(bool IsMult)
        {
            // true hides the detach button and shrinks the bottom bar to 28 pixels; false shows it
            // with a 63-pixel bar.
            if (IsMult)
            {
                this.DetachZoomOpenButton.Visibility = Visibility.Hidden;
                this.LibraryBottom.Height = 28;
            }
            else
            {
                this.DetachZoomOpenButton.Visibility = Visibility.Visible;
                this.LibraryBottom.Height = 63;
            }
        }
        private void BlankAndBlackButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing OverrideCursor restores normal cursor handling application-wide, and
            // selection is re-enabled so the gate applies only while the pointer is over these
            // buttons.
            Mouse.OverrideCursor = null;
            MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsCanSelectSourceItem = true;
        }
        private void BlankAndBlackButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Asks the timeline whether a source may be chosen now; the hand or no-entry cursor
            // shows the answer and IsCanSelectSourceItem stores it for BlankButtonClick and
            // BlackButtonClick.
            if (TimelineControl._timeLineControl.IsCanSelectSourceItem(null))
            {
                Mouse.OverrideCursor = Cursors.Hand;
                MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsCanSelectSourceItem = true;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.No;
                MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsCanSelectSourceItem = false;
            }
        }
        public void ChangeStyleForLibra()
        {
        }

        private void TickFrequencySlider_DragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        private void TickSliderReduce_Click(object sender, RoutedEventArgs e)
        {
            // Steps down by one, stopping at 1.
            if (TickFrequencySlider.Value != 1)
               TickFrequencySlider.Value -= 1;
        }

        private void TickSliderAdd_Click(object sender, RoutedEventArgs e)
        {
            // Steps up by one, stopping at 4; the resulting ValueChanged event resizes the items.
            if (TickFrequencySlider.Value != 4)
               TickFrequencySlider.Value += 1;
        }

        /// <summary>
        /// Current size step, 1 to 4 from the slider; stays 2 until the slider first changes.
        /// </summary>
        public int sizeValue = 2;
        private void TickFrequencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double sliderValue = e.NewValue;
            sizeValue = (int)sliderValue;
            foreach (var child in this.SourceItemPanel.Children)
            {
                var item = child as SourceItem;               
                if (item != null)
                {
                    // Integer arithmetic: (360-178)/3 is 60 and (240-119)/3 is 40, so steps 1 to 4
                    // give widths 178, 238, 298, 358 and heights 119, 159, 199, 239; the top step
                    // stays 2 and 1 pixels short of the MAX values.
                    item.Width = ((MAX_SOURCE_ITEM_WIDTH - MIN_SOURCE_ITEM_WIDTH) / 3 * (sizeValue-1))+MIN_SOURCE_ITEM_WIDTH;
                    item.Height = ((MAX_SOURCE_ITEM_HEIGHT - MIN_SOURCE_ITEM_HEIGHT) / 3 * (sizeValue - 1))+MIN_SOURCE_ITEM_HEIGHT;
                }
            }
        }

        /// <summary>
        /// Records whether the last library choice was a source item, the black entry or the blank
        /// entry; None until a choice is made.
        /// </summary>
        public enum LibraryChoose
        {
            SouceItem,
            Black,
            Blank,
            None
        }
    }
}
