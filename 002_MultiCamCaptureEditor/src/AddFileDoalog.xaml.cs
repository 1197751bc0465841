using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Interop;
using MultiCamCaptureEditor.Controls.Dialog;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// AddFileDoalog.xaml 的交互逻辑
    /// </summary>
    public sealed partial class AddFileDoalog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Open-file filter with four label|pattern pairs: all media first, then video, audio and
        /// image. Each label comes from the localized string table, and the patterns match the
        /// extensions DetermineFileType maps to a clip type.
        /// </summary>
        private static readonly string ALL_FILES_FILTER = Controls.Settings.StringTranslator.GetString("AllMediaFilesFilter") + "|*.mp4;*.mov;*.mkv;*.mpg;*.mts;*.m2ts;*.m2t;*.wmv;*.flv;*.avi;*.3gp;*.3gpp;*.3g2;*.swf;*.divx;*.jpg; *.png; *.jpeg; *.bmp; *.gif; *.tiff; *.ico; *.tif;*.mp3;*.wav;*.wma;*.m4a|"
                                                                          + Controls.Settings.StringTranslator.GetString("VideoFilesFilter") + "|*.mp4;*.mov;*.mkv;*.mpg;*.mts;*.m2ts;*.m2t;*.wmv;*.flv;*.avi;*.3gp;*.3gpp;*.3g2;*.swf;*.divx|"
                                                                          + Controls.Settings.StringTranslator.GetString("AudioFilesFilter") + "|*.mp3;*.wav;*.wma;*.m4a|"
                                                                          + Controls.Settings.StringTranslator.GetString("ImageFilesFilter") + "| *.jpg; *.png; *.jpeg; *.bmp; *.gif; *.tiff; *.ico; *.tif";

        /// <summary>
        /// Single-pair filters used by the per-track buttons, so each dialog shows only the file
        /// kinds that track type accepts.
        /// </summary>
        private static readonly string VIDEO_FILES_FILTER = Controls.Settings.StringTranslator.GetString("VideoFilesFilter") + "|*.mp4;*.mov;*.mkv;*.mpg;*.mts;*.m2ts;*.m2t;*.wmv;*.flv;*.avi;*.3gp;*.3gpp;*.3g2;*.swf;*.divx";

        private static readonly string AUDIO_FILES_FILTER = Controls.Settings.StringTranslator.GetString("AudioFilesFilter") + "|*.mp3;*.wav;*.wma;*.m4a";

        private static readonly string IMAGE_FILES_FILTER = Controls.Settings.StringTranslator.GetString("ImageFilesFilter") + "| *.jpg; *.png; *.jpeg; *.bmp; *.gif; *.tiff; *.ico; *.tif";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bindings that use this window as DataContext; nothing
        /// happens when no handler is attached.
        /// </summary>
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Bound as MinWidth of every track row. ChangeWindowRectForBRIVERIA can lower it.
        /// </summary>
        private double _gridMinWidth = 980.0;
        public double GridMinWidth
        {
            get { return _gridMinWidth; }
            set
            {
                // Only a real change raises the notification, so assigning the same width again
                // does not trigger a layout pass.
                if (_gridMinWidth != value)
                {
                    _gridMinWidth = value;
                    OnPropertyChanged("GridMinWidth");
                }
            }
        }

        /// <summary>
        /// Rows bound to the track list. Entry i always describes _tracks[i], so every add or
        /// remove must touch both lists at the same index.
        /// </summary>
        private ObservableCollection<TrackModel> _trackModels;
        public ObservableCollection<TrackModel> TrackModels
        {
            get { return this._trackModels; }
        }       

        /// <summary>
        /// Track data handed to the sequence on confirm; entries stay parallel to _trackModels.
        /// </summary>
        private List<Track> _tracks;

        private List<Track> copyTracks;

        /// <summary>
        /// Id of the document whose sequence gets the tracks; DocumentManager looks it up in the
        /// primary button handler, so it must be set before the user confirms.
        /// </summary>
        private int _docId;

        public int DocId
        {
            get { return _docId; }
            set { _docId = value; }
        }

        /// <summary>
        /// True only while DoDragDrop is running in ListBoxItem_MouseMove, because that call blocks
        /// until the drop finishes.
        /// </summary>
        bool isItemDrag = false;

        /// <summary>
        /// Running end of the timeline range. Init seeds it from the sequence's RangeEnd, and the
        /// confirm handler extends it past each added track.
        /// </summary>
        private double RangeEndSave = 0.0;

        /// <summary>
        /// Timeline model and insertion time captured by Init; startTime stays at double.MaxValue
        /// until Init runs.
        /// </summary>
        private SequenceModel _sequence = null;
        private double startTime = double.MaxValue;

        /// <summary>
        /// Throttle flags for drag auto-scroll. trackList_DragOver clears a flag when it scrolls,
        /// and a worker thread sets it back after one second.
        /// </summary>
        bool isScrollVertical = true;
        bool isScrollHorizontal = true;

        /// <summary>
        /// DataContext is the window itself, so the XAML binds straight to TrackModels and
        /// GridMinWidth.
        /// </summary>
        public AddFileDoalog()
        {
            InitializeComponent();
            _tracks = new List<Track>();
            copyTracks = new List<Track>();
            _trackModels = new ObservableCollection<TrackModel>();
            this.DataContext = this;
        }
        /// <summary>
        /// Must run each time before the window is shown. It resets both lists, captures the
        /// timeline model and start time, then seeds the default tracks.
        /// </summary>
        public void Init()
        {
            Clear();

            this._sequence = TimelineControl._timeLineControl.DataContext as SequenceModel;
            // Saved so the confirm handler only ever grows the range, never shrinks it below what
            // the timeline already had.
            this.RangeEndSave = _sequence.RangeEnd;
            // In record view the new clips start at the ruler's current value; otherwise they
            // start at the white playhead's value.
            this.startTime = PreviewControl._previewControl.IsRecordView ? TimelineControl._timeLineControl.RulerSlider.CurrentValue : TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue;

            //3个V轨道 1个A轨道 1个Image轨道
            for (int i = 0; i < 3; i++)
            {
                Track track = Track.GenerateTrack(Track.TrackType.Video);
                TrackModel trackModel = new TrackModel(track);
                _tracks.Add(track);
                _trackModels.Add(trackModel);
            }

            Track track2 = Track.GenerateTrack(Track.TrackType.Audio);
            TrackModel trackModel2 = new TrackModel(track2);
            _tracks.Add(track2);
            _trackModels.Add(trackModel2);

            Track track3 = Track.GenerateTrack(Track.TrackType.Picture);
            TrackModel trackModel3 = new TrackModel(track3);
            _tracks.Add(track3);
            _trackModels.Add(trackModel3);
        }

        /// <summary>
        /// Empties both parallel lists together so their indices stay aligned.
        /// </summary>
        public void Clear()
        {
            _tracks.Clear();
            _trackModels.Clear();
        }


        /// <summary>
        /// Adds one or more video files to the track row whose button was pressed. The row is found
        /// through the sender's DataContext, so the keyboard shortcut can pass a throwaway Button
        /// that carries a TrackModel.
        /// </summary>
        public void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = "Desktop";
            dialog.Filter = VIDEO_FILES_FILTER;
            dialog.FilterIndex = 2;
            dialog.Title = Controls.Settings.StringTranslator.GetString("AddMediaFilesTitle");
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;

            // A cancelled or closed file dialog leaves the tracks unchanged.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            string[] fileNames = dialog.FileNames;
            List<string> noSupportFilePathList = new List<string>();
            if (fileNames.Length > 0)
            {
                // Position of the row in _trackModels, which also indexes the matching Track in
                // _tracks.
                TrackModel trackModel = (sender as FrameworkElement).DataContext as TrackModel;
                int targetIndex = this._trackModels.IndexOf(trackModel);

                Controls.Settings.Settings.Instance.isChangeScroll = true;
                foreach (string fileName in fileNames)
                {
                    // The second argument is true here and false in the audio handler. A return of
                    // -1 means the importer rejected the file, which is then only listed for the
                    // warning.
                    int nRecordId = DBImporter.ImportVideo(fileName, true);
                    if (-1 == nRecordId)
                    {
                        noSupportFilePathList.Add(fileName);
                        continue;
                    }
                    MCCFileRecord record = null;
                    // If the stored record cannot be read, the handler returns at once; clips
                    // added earlier in the loop stay, and no warning is shown.
                    if (!DBManager.GetRecord(ref record, nRecordId) || record == null) return;

                    Clip clip = new Clip();
                    FileSource fileSource = new FileSource(record.GetDisplayName());
                    fileSource.RecordID = record.GetGUID();
                    clip.Source = fileSource;
                    // MarkIn 0 and MarkOut at the record's duration make the clip span the whole
                    // file, so its length on the timeline is the file's duration.
                    clip.MarkIn = 0;
                    clip.MarkOut = record.Duration;
                    clip.Type = MultiCamCaptureEditor.Clip.ClipType.Video;
                    // One-based position of the clip in its track. For example, a track already
                    // holding two clips gives the new clip the value 3.
                    clip.SourceIndex = _tracks[targetIndex].GetClipCount() + 1;
                    // The clip is appended to the Track and, in the same step, to the row's
                    // ClipModels, keeping data and view in order.
                    _tracks[targetIndex].AddClip(clip, false);
                    _trackModels[targetIndex].ClipModels.Add(new ClipModel(clip));
                }
            }
            // All rejected files are reported together once the loop ends; the message format
            // receives their count, and the list of paths is passed along.
            if (noSupportFilePathList.Count > 0)
            {
                string msg = string.Format(Controls.Settings.StringTranslator.GetString("FileUnsupport"), noSupportFilePathList.Count);
                WarningDialog.ShowMessage(msg, this, noSupportFilePathList);
            }
        }

        /// <summary>
        /// Files the importer rejects are skipped and reported in one warning after the loop.
        /// </summary>
        public void AddImageButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = "Desktop";
            dialog.Filter = IMAGE_FILES_FILTER;
            dialog.FilterIndex = 2;
            dialog.Title = Controls.Settings.StringTranslator.GetString("AddImageFilesTitle");
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            string[] fileNames = dialog.FileNames;
            List<string> noSupportFilePathList = new List<string>();
            if (fileNames.Length > 0)
            {
                TrackModel trackModel = (sender as FrameworkElement).DataContext as TrackModel;
                int targetIndex = this._trackModels.IndexOf(trackModel);

                Controls.Settings.Settings.Instance.isChangeScroll = true;
                foreach (string fileName in fileNames)
                {
                    // Pictures go through the image importer and become Picture clips; -1 again
                    // marks a rejected file.
                    int nRecordId = DBImporter.ImportImage(fileName);
                    if (-1 == nRecordId)
                    {
                        noSupportFilePathList.Add(fileName);
                        continue;
                    }
                    MCCFileRecord record = null;
                    if (!DBManager.GetRecord(ref record, nRecordId) || record == null) return;

                    Clip clip = new Clip();
                    FileSource fileSource = new FileSource(record.GetDisplayName());
                    fileSource.RecordID = record.GetGUID();
                    clip.Source = fileSource;
                    clip.MarkIn = 0;
                    clip.MarkOut = record.Duration;
                    clip.Type = MultiCamCaptureEditor.Clip.ClipType.Picture;
                    clip.SourceIndex = _tracks[targetIndex].GetClipCount() + 1;
                    _tracks[targetIndex].AddClip(clip, false);
                    _trackModels[targetIndex].ClipModels.Add(new ClipModel(clip));
                }
            }
            if (noSupportFilePathList.Count > 0)
            {
                string msg = string.Format(Controls.Settings.StringTranslator.GetString("FileUnsupport"), noSupportFilePathList.Count);
                WarningDialog.ShowMessage(msg, this, noSupportFilePathList);
            }
        }

        /// <summary>
        /// Same flow as the video button, but the importer is called with false and the clips are
        /// typed Audio.
        /// </summary>
        public void AddAudioButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = "Desktop";
            dialog.Filter = AUDIO_FILES_FILTER;
            dialog.FilterIndex = 2;
            dialog.Title = Controls.Settings.StringTranslator.GetString("AddAudioFilesTitle");
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            string[] fileNames = dialog.FileNames;
            List<string> noSupportFilePathList = new List<string>();
            if (fileNames.Length > 0)
            {
                TrackModel trackModel = (sender as FrameworkElement).DataContext as TrackModel;
                int targetIndex = this._trackModels.IndexOf(trackModel);

                Controls.Settings.Settings.Instance.isChangeScroll = true;
                foreach (string fileName in fileNames)
                {
                    // The same importer as video, with the second argument false for audio-only
                    // input.
                    int nRecordId = DBImporter.ImportVideo(fileName, false);
                    if (-1 == nRecordId)
                    {
                        noSupportFilePathList.Add(fileName);
                        continue;
                    }
                    MCCFileRecord record = null;
                    if (!DBManager.GetRecord(ref record, nRecordId) || record == null) return;

                    Clip clip = new Clip();
                    FileSource fileSource = new FileSource(record.GetDisplayName());
                    fileSource.RecordID = record.GetGUID();
                    clip.Source = fileSource;
                    clip.MarkIn = 0;
                    clip.MarkOut = record.Duration;
                    clip.Type = MultiCamCaptureEditor.Clip.ClipType.Audio;
                    clip.SourceIndex = _tracks[targetIndex].GetClipCount() + 1;
                    _tracks[targetIndex].AddClip(clip, false);
                    _trackModels[targetIndex].ClipModels.Add(new ClipModel(clip));
                }
            }
            if (noSupportFilePathList.Count > 0)
            {
                string msg = string.Format(Controls.Settings.StringTranslator.GetString("FileUnsupport"), noSupportFilePathList.Count);
                WarningDialog.ShowMessage(msg, this, noSupportFilePathList);
            }
        }

        /// <summary>
        /// Adds a mixed selection of files, choosing a track for each file by its extension instead
        /// of by a clicked row.
        /// </summary>
        private void AddMediaFile_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = "Desktop";
            dialog.Filter = ALL_FILES_FILTER;
            // FilterIndex is one-based, so 1 selects the all-media pair.
            dialog.FilterIndex = 1;
            dialog.Title = Controls.Settings.StringTranslator.GetString("AddAllMediaFilesTitle");
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            string[] fileNames = dialog.FileNames;
            List<string> noSupportFilePathList = new List<string>();
            if (fileNames.Length > 0)
            {
                foreach (string fileName in fileNames)
                {
                    // The extension decides both the importer and the track type. Any extension
                    // outside the three lists is treated as video.
                    Clip.ClipType clipType = DetermineFileType(fileName);
                    Track.TrackType trackType = Track.TrackType.Video;
                    int nRecordId = -1;
                    int targetIndex = 0;
                    if (clipType == MultiCamCaptureEditor.Clip.ClipType.Video)
                    {
                        nRecordId = DBImporter.ImportVideo(fileName, true);
                        trackType = Track.TrackType.Video;
                    }
                    else if (clipType == MultiCamCaptureEditor.Clip.ClipType.Audio)
                    {
                        nRecordId = DBImporter.ImportVideo(fileName, false);
                        trackType = Track.TrackType.Audio;
                    }
                    else if (clipType == MultiCamCaptureEditor.Clip.ClipType.Picture)
                    {
                        nRecordId = DBImporter.ImportImage(fileName);
                        trackType = Track.TrackType.Picture;
                    }
                    if (-1 == nRecordId)
                    {
                        noSupportFilePathList.Add(fileName);
                        continue;
                    }
                    MCCFileRecord record = null;
                    if (!DBManager.GetRecord(ref record, nRecordId) || record == null) return;

                    Clip clip = new Clip();
                    FileSource fileSource = new FileSource(record.GetDisplayName());
                    fileSource.RecordID = record.GetGUID();
                    clip.Source = fileSource;
                    clip.MarkIn = 0;
                    clip.MarkOut = record.Duration;
                    clip.Type = clipType;
                    // Stays -1 when no existing track takes the clip and a new track is generated
                    // for it below.
                    clip.SourceIndex = -1; //放置轨道未定                                        
                    //从上往下看。轨道有没有类型匹配的 且是空的。
                    for (targetIndex = 0; targetIndex < _tracks.Count; targetIndex++)
                    {
                        // Scans from the top for the first track of the right type that has no
                        // clips. Example: picking three videos with three empty video tracks puts
                        // one file on each track, because each track stops matching once it holds
                        // a clip; a fourth video would get a new track.
                        if (_tracks[targetIndex].Type == trackType && _tracks[targetIndex].GetClipCount() == 0)
                        {
                            clip.SourceIndex = _tracks[targetIndex].GetClipCount() + 1;
                            _tracks[targetIndex].AddClip(clip, false);
                            _trackModels[targetIndex].ClipModels.Add(new ClipModel(clip));
                            break;
                        }
                    }
                    // 没有符合的轨道，需要新建
                    if (targetIndex == _tracks.Count)
                    {
                        // The loop ran off the end, so no empty matching track exists. A new track
                        // holding the clip is appended to both lists.
                        Track track = Track.GenerateTrack(trackType);
                        track.AddClip(clip, false);
                        TrackModel trackModel = new TrackModel(track);
                        _tracks.Add(track);
                        _trackModels.Add(trackModel);
                    }
                }
            }
            if (noSupportFilePathList.Count > 0)
            {
                string msg = string.Format(Controls.Settings.StringTranslator.GetString("FileUnsupport"), noSupportFilePathList.Count);
                WarningDialog.ShowMessage(msg, this, noSupportFilePathList);
            }
        }

        /// <summary>
        /// Appends an empty video row; the Ctrl+V shortcut raises this button's Click when no empty
        /// video track exists.
        /// </summary>
        private void AddMedia_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Track track = Track.GenerateTrack(Track.TrackType.Video);
            TrackModel trackModel = new TrackModel(track);
            _tracks.Add(track);
            _trackModels.Add(trackModel);
        }

        /// <summary>
        /// Appends an empty audio row; the Ctrl+A shortcut uses it the same way.
        /// </summary>
        private void AddAudio_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Track track = Track.GenerateTrack(Track.TrackType.Audio);
            TrackModel trackModel = new TrackModel(track);
            _tracks.Add(track);
            _trackModels.Add(trackModel);
        }

        private void AddImage_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Track track = Track.GenerateTrack(Track.TrackType.Picture);
            TrackModel trackModel = new TrackModel(track);
            _tracks.Add(track);
            _trackModels.Add(trackModel);
        }

        //删除item
        private void Delete(object sender, RoutedEventArgs args)
        {
            // Removes the selected clips of one track. It serves two callers: the right-click menu
            // item, whose DataContext is a ClipModel, and the Delete key, whose sender is the
            // ListView whose DataContext is a TrackModel.
            TrackModel trackModel = null;
            ListView listView = null;
            Track track = null;

            //右键删除item
            if ((sender as FrameworkElement).DataContext is ClipModel)
            {
                // For the menu path, the ListView comes from the ContextMenu's DataContext, which
                // AudioImage_MouseRightButtonUp sets to the clip's owning ListView.
                ClipModel clipModel = (sender as FrameworkElement).DataContext as ClipModel;
                listView = ((sender as MenuItem).Parent as FrameworkElement).DataContext as ListView;
                track = clipModel.ClipTrack;

                for (int i = 0; i < _trackModels.Count; i++)
                {
                    // The row is matched by track id because the menu path only has the clip's
                    // Track, not its row.
                    if (_trackModels[i].TrackId == track.Id)
                    {
                        trackModel = _trackModels[i];
                        break;
                    }
                }
            }
            else if ((sender as FrameworkElement).DataContext is TrackModel)
            {
                // For the keyboard path, the owning Track is read from the first clip; an empty
                // row has nothing to delete and returns early.
                listView = sender as ListView;
                trackModel = listView.DataContext as TrackModel;

                if (trackModel.ClipModels.Count == 0)
                {
                    return;
                }

                track = trackModel.ClipModels[0].ClipTrack;
            }
            else
            {
                return;
            }
            

            // Every selected ClipModel is deleted, not only the one that was right-clicked.
            for(int j = 0; j < listView.SelectedItems.Count; j++)
            {
                ulong id = (listView.SelectedItems[j] as ClipModel).ClipId;

                // Walks backwards so removing a clip does not shift the indices still to be
                // checked.
                for (int i = track.GetClipCount() - 1; i >= 0; --i)
                {
                    Clip clip = track.GetClip(i);
                    if (clip.Id == id)
                    {
                        track.RemoveClip(i);
                    }
                }
            }
            
            // Only the Track data is changed above; Refresh then rebuilds the row from it after
            // the stale selection is dropped.
            listView.UnselectAll();
            trackModel.Refresh(track);        
        }


        //右键删除
        private void AudioImage_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Builds a one-item context menu on the fly for the clip under the mouse and opens it
            // at the pointer.
            ContextMenu cm = new ContextMenu();
            ListBoxItem clipModelObject = sender as ListBoxItem;
            ListView trackModelObject = ItemsControl.ItemsControlFromItemContainer(clipModelObject) as ListView;

            MenuItem delete = new MenuItem { Header = "Delete" };
            delete.Click += new RoutedEventHandler(Delete);
            // The menu item carries the ClipModel so Delete can find the clip's track.
            delete.DataContext = clipModelObject.DataContext as ClipModel;

            // The ContextMenu carries the owning ListView so Delete can reach its selection
            // through the MenuItem's Parent.
            cm.DataContext = trackModelObject;
            cm.Items.Add(delete);
            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            cm.IsOpen = true;

            e.Handled = true;
        }

        /// <summary>
        /// Confirms the import. Each non-empty track gets its clip times set and is added to the
        /// document's sequence, and all additions are pushed as one undo item before the window
        /// closes.
        /// </summary>
        private void ContentDialog_PrimaryButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            PreviewControl._previewControl.IsAddFileDiaOpen = false;

            Document activeDoc = DocumentManager.GetDocument(_docId);
            Sequence sequence = activeDoc.Sequence;

            // Parent undo item; each added track contributes one Add child, so a single undo
            // removes the whole import.
            FileUndoRedoItem fileUndoRedoItem = new FileUndoRedoItem();

            for (int i = 0; i < _tracks.Count; i++)
            {
                // Empty tracks, including untouched default ones, are left out of the sequence.
                if (_tracks[i].GetClipCount() == 0)
                    continue;

                Track track = _tracks[i];

                //01 sequence compute
                for (int j = 0; j < track.GetClipCount(); j++)
                {
                    Clip clip = track.GetClip(j);
                    clip.IsWaveForm = Model.SettingManager.GetData().IsShowWaveForm;
                    // Waveform data is fetched only when the setting is on, the clip has none yet,
                    // and the track type can carry sound (not the default value, Picture, Title or
                    // PIP).
                    if (Model.SettingManager.GetData().IsShowWaveForm && clip.WaveData == null)
                    {
                        if (track.Type != default(MultiCamCaptureEditor.Track.TrackType) && track.Type != MultiCamCaptureEditor.Track.TrackType.Picture && track.Type != MultiCamCaptureEditor.Track.TrackType.Title && track.Type != MultiCamCaptureEditor.Track.TrackType.PIP)
                        {
                            clip.GetWaveData();
                        }
                    }
                    // Clips are packed end to end from startTime. Example: startTime 10 with clips
                    // of length 5 and 3 gives 10–15 and 15–18.
                    clip.ClipIn = j == 0 ? startTime : track.GetClip(j - 1).ClipOut;
                    // Timeline length equals the source span MarkOut − MarkIn.
                    clip.ClipOut = clip.ClipIn + clip.MarkOut - clip.MarkIn;

                    if (j == track.GetClipCount() - 1)
                    {
                        // Only the last clip's end counts, since it is the track's furthest point.
                        RangeEndSave = Math.Max(RangeEndSave, clip.ClipOut);
                    }
                }
                // Half the visible span is added after every added track, so the range grows with
                // each track and leaves room after the new content.
                RangeEndSave += _sequence.VisibleTimespan / 2;
                _sequence.RangeEnd = Math.Max(_sequence.RangeEnd, RangeEndSave);

                // The same Track object built in this window goes into the document's sequence.
                sequence.AddTrack(track);

                TrackUndoRedoItem trackUndoRedoItem = new TrackUndoRedoItem(TrackActionType.Add);
                trackUndoRedoItem.TrackID = track.Id;
                fileUndoRedoItem.AddSecondaryUndoAction(trackUndoRedoItem);

                // Every added track except audio tracks gets a source entry in the library panel.
                if (track.Type != MultiCamCaptureEditor.Track.TrackType.Audio)
                {
                    LibraryControl._libraryControl.AddSourceItem(track.Id);
                }

                //更新录制中的音频开关状态
                if (PreviewControl._previewControl.IsRecording && track.Type != Track.TrackType.Picture)
                {
                    // While recording, the track's current sound state is saved in the preview's
                    // switch map, then the track is muted and its sound button disabled.
                    PreviewControl._previewControl._audioSwitchMap[track.Id] = track.SoundOpen;
                    track.SoundOpen = false;
                    track.SoundButtonEnable = false;
                }
            }
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(fileUndoRedoItem);
            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
            // The record button state is refreshed because the set of tracks has changed.
            PreviewControl._previewControl.UpdateStartRecordButton();
            Close();
        }

        /// <summary>
        /// Cancels the import: both lists are cleared so none of the prepared tracks reach the
        /// document.
        /// </summary>
        private void ContentDialog_SecondaryButtonClick(object sender, RoutedEventArgs e)
        {

            PreviewControl._previewControl.UpdateStartRecordButton();
            Clear();
            Close();
            e.Handled = true;
        }

        /// <summary>
        /// Shows the main window's dark backdrop while this window is open.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.BlackBackground.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Runs on every close path. It refreshes the record button, clears the open flag and hides
        /// the backdrop.
        /// </summary>
        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            PreviewControl._previewControl.UpdateStartRecordButton();
            PreviewControl._previewControl.IsAddFileDiaOpen = false;
            MainWindow._mainWindow.BlackBackground.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Starts a drag of the clip while the left button is held. DoDragDrop blocks until the
        /// drop ends, which brackets isItemDrag.
        /// </summary>
        private void ListBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
            if ((sender) is ListBoxItem && e.LeftButton == MouseButtonState.Pressed)
            {
                ListBoxItem listBoxItem = (ListBoxItem)sender;
                isItemDrag = true;
                DragDrop.DoDragDrop(listBoxItem, listBoxItem.DataContext, DragDropEffects.All);
                isItemDrag = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// 放下 ListBoxItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {
            // Handles a clip dropped onto another clip: within one track it reorders, and across
            // tracks it moves the clip to the target's position. Track and row lists are changed
            // in the same order.
            ClipModel dragItem = e.Data.GetData(typeof(ClipModel)) as ClipModel;    //被拖拽的源
            Track fromTrack = dragItem.ClipTrack;                                   //被拖拽的源所属轨道
            TrackModel fromTrackModel = GetTrackModel(fromTrack.Id);

            ClipModel dropItem = ((ListBoxItem)sender).DataContext as ClipModel;    //拖拽目标源
            Track toTrack = dropItem.ClipTrack;                              //滴入的
            TrackModel toTrackModel = GetTrackModel(toTrack.Id);

            e.Handled = true;
            // A drop whose target clip has no known row is ignored.
            if (toTrackModel == null || toTrack == null)
                return;

            if (fromTrack.Id == toTrack.Id)
            {
                var source = toTrackModel.ClipModels;
                var sourceTrack = toTrack;
                int oldIndex = source.IndexOf(dragItem);
                int newIndex = source.IndexOf(dropItem);
                Clip clip = sourceTrack.GetClip(oldIndex);

                // Moving down: inserting after the target and then removing the old slot leaves
                // the clip at the target's index. Example: [A,B,C,D] with A dropped on C becomes
                // [A,B,C,A,D], then [B,C,A,D].
                if (oldIndex < newIndex)
                {
                    source.Insert(newIndex + 1, dragItem);
                    source.RemoveAt(oldIndex);

                    sourceTrack.InsertClip(newIndex + 1, clip);
                    sourceTrack.RemoveClipAt(oldIndex);
                }
                else
                {
                    // Moving up or onto itself: inserting first shifts the old entry one place, so
                    // it is removed at oldIndex + 1. Example: D dropped on B in [A,B,C,D] gives
                    // [A,D,B,C,D], then [A,D,B,C].
                    int nIndex = oldIndex + 1;
                    if (source.Count + 1 > nIndex)
                    {
                        source.Insert(newIndex, dragItem);
                        source.RemoveAt(nIndex);

                        sourceTrack.InsertClip(newIndex, clip);
                        sourceTrack.RemoveClipAt(nIndex);
                    }
                }
            }
            else
            {
                var source = fromTrackModel.ClipModels;
                var target = toTrackModel.ClipModels;

                int oldIndex = source.IndexOf(dragItem);
                int newIndex = target.IndexOf(dropItem);
                Clip clip = fromTrack.GetClip(oldIndex);

                // Removal comes first so oldIndex still points at the dragged clip; the clip is
                // then inserted at the drop target's index in the other track.
                source.RemoveAt(oldIndex);
                fromTrack.RemoveClipAt(oldIndex);
                target.Insert(newIndex, dragItem);
                toTrack.InsertClip(newIndex, clip);
                // Both the clip and its model are re-pointed to the new track, so later drags and
                // deletes find it there.
                clip.ClipTrack = toTrack;
                dragItem.ClipTrack = toTrack;
            }


            // Scrolls the target row into view when the two track ids differ by at least
            // ActualHeight/100 (a 517-unit list gives 5). CanContentScroll is turned off only for
            // the ScrollIntoView call, so that scroll uses physical rather than item-based
            // scrolling.
            var scrollViewer = this.FindVisualChild<ScrollViewer>(AddFileTrack);
            int dragX = TrackModels.IndexOf(toTrackModel);
            int scrollBarPosition = (int)(AddFileTrack.ActualHeight / 100);
            int dropX = (int)(fromTrackModel.TrackId - toTrackModel.TrackId);
            if (Math.Abs(dropX) >= scrollBarPosition)
            {
                AddFileTrack.SelectedIndex = dragX;
                scrollViewer.CanContentScroll = false;
                AddFileTrack.ScrollIntoView(AddFileTrack.SelectedItem);
                scrollViewer.CanContentScroll = true;
            }
        }

        /// <summary>
        /// 在源listbox的item拖动到track时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItem_DragOver(object sender, DragEventArgs e)
        {
            // Allows a move only onto a clip in a track of the same type; anything else shows the
            // no-drop cursor.
            ClipModel dragItem = e.Data.GetData(typeof(ClipModel)) as ClipModel;
            ClipModel dropItem = ((ListBoxItem)sender).DataContext as ClipModel;
            Track track = dropItem.ClipTrack;
            if (dragItem == null || dragItem.ClipTrack.Type != track.Type) e.Effects = DragDropEffects.None;
            else e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>
        /// The ListBox Drop is under the ListBoxItem Drop and the ListBox is under the Button
        /// Therefore, when the source listview's item is dragged to the button area, it is treated as dragging on the ListBox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_DragOver(object sender, DragEventArgs e)
        {
            // The row's Track is looked up by id in _tracks; a missing track, missing data or a
            // type mismatch refuses the drop.
            ClipModel dragItem = e.Data.GetData(typeof(ClipModel)) as ClipModel;
            TrackModel target = ((ListBoxItem)sender).DataContext as TrackModel;
            Track track = this._tracks.Find(c => { return c.Id == target.TrackId; });
            if (track == null || dragItem == null || dragItem.ClipTrack.Type != track.Type) e.Effects = DragDropEffects.None;
            else e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        private void AddFileButton_DragOver(object sender, DragEventArgs e)
        {
            // The dragged clip's track type must match the row's TrackType for the add button to
            // accept it.
            ClipModel dragItem = e.Data.GetData(typeof(ClipModel)) as ClipModel;
            TrackModel dropItem = ((Button)sender).DataContext as TrackModel;
            Track track = dragItem?.ClipTrack;
            if (track != null && track.Type == dropItem.TrackType) e.Effects = DragDropEffects.Move;
            else e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void AddFileButton_Drop(object sender, DragEventArgs e)
        {
            // Handles a clip dropped on a row's add button: the clip is moved to the end of that
            // row's track.
            ClipModel dragItem = e.Data.GetData(typeof(ClipModel)) as ClipModel;
            TrackModel target = ((FrameworkElement)sender).DataContext as TrackModel;
            Track toTrack = GetTrack(target.TrackId);
            Track fromTrack = dragItem.ClipTrack;
            TrackModel fromTrackModel = GetTrackModel(fromTrack.Id);

            // Same track: the clip is taken out and appended again in both the row and the Track,
            // making it the last clip.
            if (fromTrack.Id == toTrack.Id)
            {
                //Track Model
                var track = fromTrackModel.ClipModels;
                int index = track.IndexOf(dragItem);
                Clip clip = fromTrack.GetClip(index);    //track的模型

                track.RemoveAt(index);
                track.Add(dragItem);

                //track-clip model
                fromTrack.RemoveClipAt(index);          //track的数据
                fromTrack.AddClip(clip, true);           //定位to行尾
            }
            else
            {
                // Different tracks: the clip leaves the source at its old index and is appended to
                // the target row and Track.
                var fromTrackModels = fromTrackModel.ClipModels;
                var toTrackModels = target.ClipModels;

                //模型
                int oldIndex = fromTrackModels.IndexOf(dragItem);
                Clip clip = fromTrack.GetClip(oldIndex);    //track的模型

                fromTrackModels.RemoveAt(oldIndex);

                //track-clip model
                fromTrack.RemoveClipAt(oldIndex);
                toTrackModels.Add(dragItem);
                toTrack.AddClip(clip, true); //必须到track里做删除、增加。不然顺序会有问题，指引线也会连错
                // Ownership moves to the target track for both the clip and its model.
                clip.ClipTrack = toTrack;
                dragItem.ClipTrack = toTrack;
            }

            // Uses the same scroll-into-view rule as ListBoxItem_Drop, with the target row as the
            // destination.
            var scrollViewer = this.FindVisualChild<ScrollViewer>(AddFileTrack);
            int dragX = TrackModels.IndexOf(target);
            int scrollBarPosition = (int)(AddFileTrack.ActualHeight / 100);
            int dropX = (int)(fromTrackModel.TrackId - target.TrackId);
            if (Math.Abs(dropX) >= scrollBarPosition)
            {
                AddFileTrack.SelectedIndex = dragX;
                scrollViewer.CanContentScroll = false;
                AddFileTrack.ScrollIntoView(AddFileTrack.SelectedItem);
                scrollViewer.CanContentScroll = true;
            }
        }

        /// <summary>
        /// 查找内存树TrackModel:查不到返回空
        /// </summary>
        /// <param name="trackId"></param>
        /// <returns></returns>
        private TrackModel GetTrackModel(ulong trackId)
        {
            // Linear search by track id; it returns null when no row matches.
            foreach (TrackModel trackModel in this._trackModels)
            {
                if (trackModel.TrackId == trackId)
                    return trackModel;
            }
            return null;
        }

        private Track GetTrack(ulong trackId)
        {
            // Linear search of the Track data by id; it returns null when none matches.
            foreach (Track track in this._tracks)
            {
                if (track.Id == trackId)
                    return track;
            }
            return null;
        }

        /// <summary>
        /// Lets the user move the window by dragging its grid. DragMove is called only while the
        /// left button is down, because it throws otherwise.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Ctrl+I, Ctrl+V and Ctrl+A open the picture, video and audio pickers for the first empty
        /// track of that type. These branches act on LibraryControl._libraryControl.addFileDoalog,
        /// not on this.
        /// </summary>
        private void _this_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.I))
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    e.Handled = true;
                    TrackModel trackModel = null;
                    // The loop leaves trackModel set only when it breaks on an empty picture row;
                    // otherwise it resets the value to null each time.
                    for (int i = 0; i < LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.Count; i++)
                    {
                        trackModel = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items[i] as TrackModel;
                        if (trackModel.TrackType == Track.TrackType.Picture && trackModel.ClipModels.Count == 0)
                        {
                            break;
                        }
                        trackModel = null;
                    }
                    // With no empty picture row, the AddImage button's Click appends one, and
                    // moving the item view's current position to the last item selects that new
                    // row.
                    if (trackModel == null)
                    {
                        LibraryControl._libraryControl.addFileDoalog.AddImage.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.MoveCurrentToLast();
                        trackModel = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.CurrentItem as TrackModel;
                    }


                    // A throwaway Button carries the row as DataContext, because the picker
                    // handler finds its row through the sender.
                    Button button = new Button();
                    button.DataContext = trackModel;
                    LibraryControl._libraryControl.addFileDoalog.AddImageButton_ClickAsync(button, new RoutedEventArgs(ButtonBase.ClickEvent));
                    LibraryControl._libraryControl.addFileDoalog.AddFileTrack.ScrollIntoView(trackModel);
                }
            }
            else if (e.KeyboardDevice.IsKeyDown(Key.V))
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    e.Handled = true;
                    TrackModel trackModel = null;
                    for (int i = 0; i < LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.Count; i++)
                    {
                        trackModel = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items[i] as TrackModel;
                        if (trackModel.TrackType == Track.TrackType.Video && trackModel.ClipModels.Count == 0)
                        {
                            break;
                        }
                        trackModel = null;
                    }
                    if (trackModel == null)
                    {
                        LibraryControl._libraryControl.addFileDoalog.AddMedia.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.MoveCurrentToLast();
                        trackModel = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.CurrentItem as TrackModel;
                    }


                    Button button = new Button();
                    button.DataContext = trackModel;
                    LibraryControl._libraryControl.addFileDoalog.AddFileButton_Click(button, new RoutedEventArgs(ButtonBase.ClickEvent));
                    LibraryControl._libraryControl.addFileDoalog.AddFileTrack.ScrollIntoView(trackModel);
                }
            }
            else if (e.KeyboardDevice.IsKeyDown(Key.A))
            {
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    e.Handled = true;
                    TrackModel trackModel = null;
                    for (int i = 0; i < LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.Count; i++)
                    {
                        trackModel = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items[i] as TrackModel;
                        if (trackModel.TrackType == Track.TrackType.Audio && trackModel.ClipModels.Count == 0)
                        {
                            break;
                        }
                        trackModel = null;
                    }
                    if (trackModel == null)
                    {
                        LibraryControl._libraryControl.addFileDoalog.AddAudio.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.MoveCurrentToLast();
                        trackModel = LibraryControl._libraryControl.addFileDoalog.AddFileTrack.Items.CurrentItem as TrackModel;
                    }

                    Button button = new Button();
                    button.DataContext = trackModel;
                    LibraryControl._libraryControl.addFileDoalog.AddAudioButton_Click(button, new RoutedEventArgs(ButtonBase.ClickEvent));
                    LibraryControl._libraryControl.addFileDoalog.AddFileTrack.ScrollIntoView(trackModel);
                }
            }
        }

        /// <summary>
        /// The Delete key routes to Delete with the ListView as sender, which takes the TrackModel
        /// branch.
        /// </summary>
        private void Listview_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Delete))
            {
                Delete(sender, null);
            }
        }

        //修正触摸/Touch

        private void Button_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            (sender as FrameworkElement).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
       
        /// <summary>
        /// Fits the window to the screen's working area. TransformFromDevice turns device pixels
        /// into device-independent units, so the work-area height is compared in the window's own
        /// units.
        /// </summary>
        public void ChangeWindowRectForBRIVERIA(Window win)
        {
            PresentationSource source = PresentationSource.FromVisual(win);
            System.Windows.Media.Matrix m = source.CompositionTarget.TransformFromDevice;
            double dDpiWidthFactor = m.M11;
            double dDpiHeightFactor = m.M22;

            IntPtr _hwnd = new WindowInteropHelper(win).Handle;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(_hwnd);
            if (MainWindow._mainWindow.isMulti && Controls.Settings.Settings.Instance.IsBRIVERIA)
            {
                // A window taller than the work area is shrunk to fit, keeping the 1000:685
                // width-to-height ratio. Example: 1040 px at 150 % scale gives about 693 units of
                // height and about 1012 units of width.
                if (this.Height > (screen.WorkingArea.Height * dDpiHeightFactor))
                {
                    this.Height = (screen.WorkingArea.Height * dDpiHeightFactor);
                    this.Width = (this.Height / 685) * 1000;
                }

                // In multi mode with the BRIVERIA setting, the grid takes 80 % of the window, and
                // the track rows' minimum width is 20 less. A 1000-unit window gives an 800-unit
                // grid and a 780 minimum.
                this.AddFileGrid.Width = this.Width * 0.8;
                this.AddFileGrid.Height = this.Height * 0.8;
                GridMinWidth = this.AddFileGrid.Width - 20;
            }
            else
            {
                if (this.Height > (screen.WorkingArea.Height * dDpiHeightFactor))
                {
                    this.Height = (screen.WorkingArea.Height * dDpiHeightFactor);
                    this.Width = (this.Height / 685) * 1000;
                }

                // Otherwise the track list gets a fixed height of 517.
                this.AddFileTrack.Height = 517;
            }

        }
       
        /// <summary>
        /// Maps a path to a clip type by its extension, ignoring case, testing the video, audio and
        /// image lists in that order.
        /// </summary>
        private Clip.ClipType DetermineFileType(string filepath)
        {

            Regex mediaCheck = new Regex(@"^*\.(mp4|mov|mkv|mpg|mts|m2ts|m2t|wmv|flv|avi|3gp|3gpp|3g2|swf|divx)$", RegexOptions.IgnoreCase);
            Regex audioCheck = new Regex(@"^*\.(mp3|wav|wma|m4a)$", RegexOptions.IgnoreCase);
            Regex imageCheck = new Regex(@"^*\.(jpg|png|jpeg|bmp|gif|tiff|ico|tif)$", RegexOptions.IgnoreCase);

            if (mediaCheck.IsMatch(filepath))
            {
                return MultiCamCaptureEditor.Clip.ClipType.Video;
            }
            else if (audioCheck.IsMatch(filepath))
            {
                return MultiCamCaptureEditor.Clip.ClipType.Audio;
            }
            else if (imageCheck.IsMatch(filepath))
            {
                return MultiCamCaptureEditor.Clip.ClipType.Picture;
            }

            // Unknown extensions fall through to Video, so AddMediaFile_Click sends them to the
            // video importer.
            return MultiCamCaptureEditor.Clip.ClipType.Video;
        }

        /// <summary>
        /// Opens a context menu at the pointer with one localized item that removes the whole track
        /// row.
        /// </summary>
        private void Track_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu cm = new ContextMenu();
            Border border = sender as Border;

            MenuItem deleteLine = new MenuItem { Header = Controls.Settings.StringTranslator.GetString("DeleteTrackContent") };
            deleteLine.Click += new RoutedEventHandler(DeleteTrack);
            // The menu item carries the row's TrackModel for DeleteTrack to read.
            deleteLine.DataContext = border.DataContext as TrackModel;


            cm.Items.Add(deleteLine);
            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            cm.IsOpen = true;

            e.Handled = true;
        }

        private void DeleteTrack(object sender, RoutedEventArgs args)
        {
            TrackModel trackModel = (sender as FrameworkElement).DataContext as TrackModel;
            // The Track is found by id and removed along with its row, so both lists shrink
            // together and stay aligned.
            int index = this._tracks.FindIndex(item => item.Id == trackModel.TrackId);
            this._tracks.RemoveAt(index);
            this._trackModels.Remove(trackModel);
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested, then searched into before
        /// its next sibling, and the first match is returned. It returns null when there is no
        /// match.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Auto-scrolls the track list while a drag nears an edge. The pointer is measured against
        /// AddFileGrid, and the bands are fractions of ListViewGrid's size.
        /// </summary>
        private void trackList_DragOver(object sender, DragEventArgs e)
        {
            Point p = e.GetPosition(this.AddFileGrid);
            var scrollViewer = this.FindVisualChild<ScrollViewer>(AddFileTrack);
            if (scrollViewer != null)
            {
                // Below 93 % of the height the list scrolls down by one offset unit, and above 16
                // % it scrolls up. Each axis moves at most once per second because of the flag and
                // the worker thread.
                if (p.Y > this.ListViewGrid.ActualHeight * 0.93)
                {
                    if (isScrollVertical)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 1);
                        isScrollVertical = false;
                        // A new thread resets the flag after its sleep, so DragOver events keep
                        // flowing during the wait without blocking the UI.
                        Thread thread = new Thread(SetIsScrollVerticalTrue);
                        thread.Start();
                    }
                }
                else if (p.Y < this.ListViewGrid.ActualHeight * 0.16)
                {
                    if (isScrollVertical)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 1);
                        isScrollVertical = false;
                        Thread thread = new Thread(SetIsScrollVerticalTrue);
                        thread.Start();
                    }
                }

                // Within 5 % of the right or left edge the list scrolls sideways by 48 units,
                // throttled by the same kind of flag.
                if (p.X > this.ListViewGrid.ActualWidth * 0.95)
                {
                    if (isScrollHorizontal)
                    {
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 48);
                        isScrollHorizontal = false;
                        Thread thread = new Thread(SetIsScrollHorizontalTrue);
                        thread.Start();
                    }
                }
                else if (p.X < this.ListViewGrid.ActualWidth * 0.05)
                {
                    if (isScrollHorizontal)
                    {
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 48);
                        isScrollHorizontal = false;
                        Thread thread = new Thread(SetIsScrollHorizontalTrue);
                        thread.Start();
                    }
                }
            }

        }
        /// <summary>
        /// Runs on a worker thread: it waits one second, then allows the next vertical scroll step.
        /// </summary>
        private void SetIsScrollVerticalTrue()
        {
            Thread.Sleep(1000);
            isScrollVertical = true;
        }
        /// <summary>
        /// Runs on a worker thread: it waits one second, then allows the next horizontal scroll
        /// step.
        /// </summary>
        private void SetIsScrollHorizontalTrue()
        {
            Thread.Sleep(1000);
            isScrollHorizontal = true;
        }
    }
}
