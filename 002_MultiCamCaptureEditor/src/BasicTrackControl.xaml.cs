namespace MultiCamCaptureEditor
{
    using Capture;
    using MultiCamCaptureEditor.Controls.Dialog;
    using MultiCamCaptureEditor.Controls.Settings;
    using MultiCamCaptureEditor.Library;
    using MultiCamCaptureEditor.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using static MultiCamCaptureEditor.PreviewControl;

    /// <summary>
    /// Logic for 
    /// 1. clip edit and trim methods.
    /// 2. Interact with track tree control draw.
    /// </summary>
    public partial class BasicTrackControl : UserControl
    {
        /// <summary>
        /// Set by the constructor, so it holds the most recently constructed control; the static
        /// methods RecordingCreateTx and ClickAddTx use it to reach the instance method
        /// CreateTxClip and its Dispatcher.
        /// </summary>
        public static BasicTrackControl _basicTrackControl;

        // Clip choosed start position
        private Point _clickPosition;
        /// <summary>
        /// Start ClipIn and ClipOut of a single-clip drag, captured on button or touch down. The
        /// move handlers always add the total pointer offset to these values, so positions never
        /// accumulate rounding from step to step; the move handlers rebase them when an adjacent
        /// transition is collapsed mid-drag, and the button-up handler compares them with the clip
        /// to decide whether an undo entry is needed.
        /// </summary>
        private double _startClipIn = 0;
        private double _startClipOut = 0;
        /// <summary>
        /// Sequence snapshot taken by ClipSelect_MouseLeftButtonDown or
        /// ClipTrim_MouseLeftButtonDown before anything moves; the matching button-up handler adds
        /// it to the undo history only if the clip's position changed, so a plain click leaves no
        /// history entry.
        /// </summary>
        BaseUndoRedoItem undoRedoItem = null;

        // Supports undo operating recovery of trimmed clip. 
        private double _trimStartClipIn = 0;
        /// <summary>
        /// Set together with the other trim fields in ClipTrim_MouseLeftButtonDown;
        /// ClipTrim_MouseLeftButtonUp compares the ClipIn and ClipOut pair with the clip to decide
        /// whether the trim is worth an undo entry.
        /// </summary>
        private double _trimStartClipOut = 0;
        private double _trimStartMarkIn = 0;
        private double _trimStartMarkOut = 0;

        /// <summary>
        /// Open-file filter strings use the dialog's "label|patterns" pairs joined by "|", with the
        /// label text taken from StringTranslator; this one chains four pairs so it offers four
        /// choices.
        /// </summary>
        static readonly string ALL_FILES_FILTER = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("AllMediaFilesFilter") + "|*.mp4;*.mov;*.mkv;*.mpg;*.mts;*.m2ts;*.m2t;*.wmv;*.flv;*.avi;*.3gp;" +
                                            "*.3gpp;*.3g2;*.swf;*.divx;*.jpg; *.png; *.jpeg; *.bmp; *.gif; *.tiff; *.ico; *.tif;*.mp3;*.wav;*.wma;*.m4a|" + MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("VideoFilesFilter") + "|*.mp4;*.mov;*.mkv;" +
                                            "*.mpg;*.mts;*.m2ts;*.m2t;*.wmv;*.flv;*.avi;*.3gp;*.3gpp;*.3g2;*.swf;*.divx|" + MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("AudioFilesFilter") + "|*.mp3;*.wav;*.wma;*.m4a|" + MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("ImageFilesFilter") +
                                            "| *.jpg; *.png; *.jpeg; *.bmp; *.gif; *.tiff; *.ico; *.tif";

        /// <summary>
        /// Single-pair filter used by AddFileAction for video tracks.
        /// </summary>
        static readonly string VIDEO_FILES_FILTER = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("VideoFilesFilter") + "|*.mp4;*.mov;*.mkv;" + "*.mpg;*.mts;*.m2ts;*.m2t;*.wmv;*.flv;*.avi;*.3gp;*.3gpp;*.3g2;*.swf;*.divx";

        /// <summary>
        /// Single-pair filter used by AddFileAction for audio tracks.
        /// </summary>
        static readonly string AUDIO_FILES_FILTER = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("AudioFilesFilter") + "|*.mp3;*.wav;*.wma;*.m4a";

        /// <summary>
        /// Single-pair filter used by AddFileAction for picture tracks.
        /// </summary>
        static readonly string IMAGE_FILES_FILTER = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("ImageFilesFilter") + "| *.jpg; *.png; *.jpeg; *.bmp; *.gif; *.tiff; *.ico; *.tif";

        /// <summary>
        /// Start position of one clip in a group drag; entries are added in the same order as
        /// ClipSeletedList so the move handlers can pair entry i with list element i.
        /// </summary>
        public class StartClipInAndOut
        {
            public double startIn;
            public double startOut;
            public StartClipInAndOut(double StartIn, double StartOut)
            {
                startIn = StartIn;
                startOut = StartOut;
            }
        }

        ObservableCollection<ClipModel> _clipModels = new ObservableCollection<ClipModel>();
        /// <summary>
        /// Source duration read from the database by ClipSelect_ChooseCompleted;
        /// ClipTrimRight_DragDelta uses it as the MarkOut ceiling for track types without their own
        /// limit.
        /// </summary>
        double _ClipTime = 0;
        /// <summary>
        /// Visible time span and pixel width of the track tree, refreshed at the start of every
        /// drag step; their ratio converts a pixel offset into a time offset.
        /// </summary>
        double _VisibleTimespan = 0;
        double _ActualWidth = 1;
        /// <summary>
        /// Bounds captured on thumb hover: the ClipOut of the clip model to the left and the ClipIn
        /// of the clip model to the right, or 0 and Double.MaxValue when there is no such
        /// neighbour.
        /// </summary>
        double _clipChooseclipInMin = 0;
        double _clipChooseclipOutMax = Double.MaxValue;
        /// <summary>
        /// Sorted, distinct ClipIn and ClipOut times of clips on other video, PIP and title tracks,
        /// built on mouse down for recording-track clips; drags and trims snap to these points when
        /// within alignRange. An empty list or a zero alignRange turns snapping off.
        /// </summary>
        List<double> alignList = new List<double>();
        /// <summary>
        /// Half-width of the snap window in timeline time; reset to 0 on every mouse down and set
        /// only for recording-track clips.
        /// </summary>
        double alignRange = 0;

        // Supports clip seek
        bool _isClipSeeking = false;
        /// <summary>
        /// Mode flags set by ClipTrim_MouseEnter from the clip under the hovered thumb and its
        /// neighbour, then read by the trim drag handlers to choose between a plain trim, a rolling
        /// edit with the neighbour, or sliding an adjacent transition.
        /// </summary>
        bool IsEditMultClip = false;
        /// <summary>
        /// Set whenever a thumb with a neighbour on that side is hovered; the trim handlers then
        /// mark the neighbour and the clip as seek sources through MarkSeekClip.
        /// </summary>
        bool IsSeekTwoClip = false;
        bool IsSeekTwoClipUseSource = false;
        /// <summary>
        /// True when the hovered left thumb's clip touches a transition on its left (within 1e-7);
        /// ClipTrimLeft_DragDelta reads it to decide whether to slide that transition.
        /// </summary>
        bool IsClipLeftNearTx = false;
        bool IsClipRightNearTx = false;

        // Mouse is in dragging the clip state or not 
        bool _isDragging = false;

        // The clip is choosed and has been repositioned state or not
        bool _isDragged = false;

        /// <summary>
        /// Set after a move handler releases mouse capture because an adjacent transition was
        /// collapsed; the next move event sees it, clears it and captures the mouse again.
        /// </summary>
        bool _bCaptureMouse = false;
        /// <summary>
        /// Largest distances a group can move left (ClipIn side) and right (ClipOut side) without
        /// touching an unselected clip, computed by SetMultSelectClipsCanMoveoffest; MaxValue until
        /// computed.
        /// </summary>
        double _clipInCanMoveOffest = Double.MaxValue;
        double _clipOutCanMoveOffest = Double.MaxValue;
        /// <summary>
        /// Index-aligned with ClipSeletedList; filled when a group drag starts and cleared on
        /// button up.
        /// </summary>
        List<StartClipInAndOut> _startClipInAndOuts = new List<StartClipInAndOut>();
        /// <summary>
        /// Set by either trim DragDelta handler and cleared by ClipTrim_MouseLeftButtonUp, so an
        /// undo entry is pushed only when a drag step actually ran.
        /// </summary>
        bool _isTrimmed = false;

        /// <summary>
        /// Basic track control constructor
        /// </summary>
        public BasicTrackControl()
        {
            InitializeComponent();
            // Static handle overwritten on each construction; the static transition methods rely
            // on it.
            _basicTrackControl = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Stores the duration of the clip's source record in _ClipTime for the trim limit; when
        /// the clip has no source, _ClipTime keeps whatever value the previous call left in it.
        /// </summary>
        void ClipSelect_ChooseCompleted(ClipModel clipModel)
        {
            MCCFileRecord fileRecord = new MCCFileRecord();
            int iErr = 0;
            if (clipModel.ClipSourece != null)
            {
                DBManager.FindRecord(ref fileRecord, clipModel.ClipSourece.RecordID, ref iErr);
                _ClipTime = fileRecord.Duration;
            }

        }

        /// <summary>
        /// Empties the track behind the menu's TrackModel, or removes the whole track when it is an
        /// audio track holding a detached-audio clip. The track is found by the TrackModel's
        /// position in sequenceModel.TrackModels, which relies on that collection being in the same
        /// order as the sequence's tracks.
        /// </summary>
        private void RemovaAll_click(object sender, RoutedEventArgs args)
        {
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            TrackModel trackModel = ((MenuItem)sender).DataContext as TrackModel;

            Document document = DocumentManager.GetDocument((TimelineControl._timeLineControl.DataContext as SequenceModel).DocID);
            // The index of the TrackModel is used directly as the sequence track index; the two
            // lists must stay in the same order.
            int trackIndex = sequenceModel.TrackModels.IndexOf(trackModel);
            Track track = DocumentManager.GetDocument((TimelineControl._timeLineControl.DataContext as SequenceModel).DocID).Sequence.GetTrack(trackIndex);
            if (track == null)
                return;

            if (track.GetClipCount() == 0)
                return;

            // UInt64.MaxValue marks an unlinked track; a linked track is only changed after the
            // user confirms, and the confirmation clears the link before anything is removed.
            if (track.LinkNumber != UInt64.MaxValue)
            {
                string str = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("OutLink_Label");
                bool result = YesOrNoDialog.ShowMessage(str, MainWindow._mainWindow);
                if (result == false)
                {
                    return;
                }
                else
                {
                    // Removes CurrentTrack
                    track.LinkNumber = UInt64.MaxValue;
                    TimelineControl._timeLineControl.CancelSelectClipListState();
                }
            }
            // The decoder is released before the clips are dropped so nothing is still reading
            // them, and the undo snapshot is taken before the first change to the track.
            TimelineControl.ReleaseTrackDecoder(track);
            HistoryActionManager.GlobalUndoAdd();

            // AudioShift_Click gives every clip it creates a non-zero AudioSyncId; a track holding
            // any such clip is removed entirely instead of left empty, and the loop stops at the
            // first match because the track no longer exists.
            bool deletedAudioTrack = false;
            if (track.Type == Track.TrackType.Audio)
            {
                for (int i = 0; i < track.GetClipCount(); i++)
                {
                    Clip clip = track.GetClip(i);
                    if (clip.AudioSyncId != 0)
                    {
                        // Remove audio track
                        document.Sequence.RemoveTrack(track.Id);
                        sequenceModel.OnDocumentChanged(null, null);
                        deletedAudioTrack = true;
                        break;
                    }
                }
            }

            // Ordinary tracks keep existing and only lose their clips.
            if (deletedAudioTrack == false)
            {
                track.RemoveAllClip();
            }

            // The property panel is tied to the single selected clip, so it is cleared when that
            // clip sat on the emptied track.
            if (document.Sequence.ClipSeleted != null && track == document.Sequence.ClipSeleted.ClipTrack)
            {
                // Hide current clip properties
                TimelineControl._timeLineControl.RemoveCurrentSelectClip(document.Sequence);
            }

            // Buttons, main preview and PIP clips are refreshed last, once the document is in its
            // final state, and the sequence model is notified so the track list redraws.
            TimelineControl._timeLineControl.UpdateEditButtonState();
            PreviewControl._previewControl.RefreshAllMainTrack();
            TimelineControl._timeLineControl.RefreshPipClip();
            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
        }

        /// <summary>
        /// Open this file from file explorer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OpenFileFolder(object sender, RoutedEventArgs args)
        {
            // Shows the clip's media file in Explorer. The file path comes from the database
            // record behind the clip source's RecordID; clips without a source do nothing.
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            ClipModel clipModel = ((MenuItem)sender).DataContext as ClipModel;
            Clip clip = clipModel.ClipTrack.GetClip(-1, clipModel.ClipId);
            Source source = clip.Source;
            if (source != null)
            {
                MCCFileRecord fileRecord = DBManager.GetRecordFromGUID(source.RecordID);
                var filePath = fileRecord.GetFullFileName();
                // An existing file is opened with "/select," so Explorer highlights it inside its
                // folder.
                if (System.IO.File.Exists(filePath))
                    System.Diagnostics.Process.Start("Explorer", @"/select," + filePath);
                else
                {
                    // For a missing file the folder is taken as everything before the last
                    // backslash, so "C:\Media\a.mp4" yields "C:\Media"; a warning naming the file
                    // is shown modally first, then that folder is opened.
                    var index = filePath.LastIndexOf('\\');
                    var dirPath = filePath.Remove(index);
                    
                    SaveSuccess sws = new SaveSuccess();
                    sws.Text = string.Format(StringTranslator.GetString("FileNotExisitWarnig"), filePath);
                    sws.ShowDialog();
                    System.Diagnostics.Process.Start("Explorer", dirPath);                    
                }
            }
        }

        /// <summary>
        /// Remove current choosed clip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void RemoveClip_click(object sender, RoutedEventArgs args)
        {
            // Removes the right-clicked clip. The undo snapshot is taken before the link prompt
            // and any change, and the removal of an emptied detached-audio track follows the clip
            // removal so the clip count it checks is already reduced.
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            ClipModel clipModel = ((MenuItem)sender).DataContext as ClipModel;
            Clip clip = clipModel.ClipTrack.GetClip(-1, clipModel.ClipId);
            Track track = clip.ClipTrack;
            // TrackModels is indexed with the sequence track index, so the model list must mirror
            // the sequence's track order.
            TrackModel trackModel = sequenceModel.TrackModels[document.Sequence.GetTrackIndex(track.Id)];

            // The snapshot copies the sequence as it was before this removal so undo can restore
            // it.
            BaseUndoRedoItem undoRedoItem = new BaseUndoRedoItem();
            undoRedoItem.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
            undoRedoItem.SelectedTrackID = TimelineControl._timeLineControl.SelectTrackId;

            // A linked track is only edited after confirmation; the link is then cleared and the
            // track head redrawn without the link.
            if (track.LinkNumber != UInt64.MaxValue)
            {
                string str = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("OutLink_Label");
                bool result = YesOrNoDialog.ShowMessage(str, MainWindow._mainWindow);
                if (result == false)
                {
                    return;
                }
                else
                {
                    // Removes CurrentTrack
                    track.LinkNumber = UInt64.MaxValue;
                    TrackHeadModel trackHeadModel = sequenceModel.TrackHeadModels[document.Sequence.GetTrackIndex(track.Id)];
                    trackHeadModel.Refresh(track);
                    TimelineControl._timeLineControl.CancelSelectClipListState();
                }
            }

            // Transitions are not taken out with RemoveClip; they are collapsed to a zero duration
            // through UpdateTxDuration.
            if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
            {
                (clip as TxClip).UpdateTxDuration(0);
            }
            else
            {
                // The undo entry is registered before RemoveClip so it carries the snapshot made
                // above.
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem);
                track.RemoveClip(-1, 0, clip);

            }
            if (document.Sequence.ClipSeleted != null && clip == document.Sequence.ClipSeleted)
            {
                // Hide current clip properties
                TimelineControl._timeLineControl.RemoveCurrentSelectClip(document.Sequence);
            }

            // The clip's decoder is released after the clip leaves the track and the selection.
            TimelineControl.ReleaseClipDecoder(clip);

            // A detached-audio clip that was the last clip on its audio track takes the track with
            // it; otherwise only the track's model is redrawn.
            if (clip.ClipTrack.Type == Track.TrackType.Audio && clip.AudioSyncId != 0 && clip.ClipTrack.GetClipCount() == 0)
            {
                // Removes all clips in the current track
                document.Sequence.RemoveTrack(clip.ClipTrack.Id);
                sequenceModel.OnDocumentChanged(null, null);
            }
            else
            {
                trackModel.Refresh(track);
            }

            // After the preview and PIP refresh, SeekCurrent redraws the frame at the playhead so
            // the removed clip disappears from the preview.
            PreviewControl._previewControl.RefreshAllMainTrack();
            TimelineControl._timeLineControl.RefreshPipClip();
            TimelineControl._timeLineControl.UpdateEditButtonState();
            PreviewControl._previewControl.SeekCurrent();
        }

        /// <summary>
        /// Remove all selected clip in this selected list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void RemoveSelectClipList_click(object sender, RoutedEventArgs args)
        {
            // Removes every clip in the multi-selection with one undo snapshot for the whole
            // batch; the snapshot is skipped when the list is empty.
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            int count = document.Sequence.ClipSeletedList.Count();
            if (count > 0)
            {
                HistoryActionManager.GlobalUndoAdd();
            }

            // The list is walked from its last element to its first and is only cleared after the
            // loop, so no element is skipped while clips leave their tracks.
            for (int i = count - 1; i > -1; i--)
            {
                Clip clip = document.Sequence.ClipSeletedList[i];
                Track track = clip.ClipTrack;
                TrackModel trackModel = sequenceModel.TrackModels[document.Sequence.GetTrackIndex(track.Id)];
                // Same rule as single removal: transitions collapse to zero duration, other clips
                // are removed from their track.
                if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
                {
                    (clip as TxClip).UpdateTxDuration(0);
                }
                else
                {
                    track.RemoveClip(-1, 0, clip);
                }

                // An audio track whose last detached-audio clip was just removed is deleted,
                // mirroring RemoveClip_click.
                if (clip.ClipTrack.Type == Track.TrackType.Audio)
                {
                    if (clip.AudioSyncId != 0 && clip.ClipTrack.GetClipCount() == 0)
                    {
                        // Removes audio clip
                        document.Sequence.RemoveTrack(clip.ClipTrack.Id);
                    }
                }

                TimelineControl.ReleaseClipDecoder(clip);
            }
            // One model notification after the loop redraws all touched tracks, then the selection
            // list is emptied.
            sequenceModel.OnDocumentChanged(null, null);
            document.Sequence.ClipSeletedList.Clear();
            PreviewControl._previewControl.RefreshAllMainTrack();
            TimelineControl._timeLineControl.RefreshPipClip();

            TimelineControl._timeLineControl.UpdateEditButtonState();
            PreviewControl._previewControl.SeekCurrent();
        }

        /// <summary>
        /// Audio Shift, generate new track that contains the audio of current clip 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AudioShift_Click(object sender, RoutedEventArgs args)
        {
            // Splits the audio of a video, camera or screen-capture clip onto a new audio track
            // placed directly below the clip's track. Both clips get the same new AudioSyncId,
            // which GetDetachAudioClip later uses to find the partner, and both end up
            // multi-selected.
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            int docID = sequenceModel.DocID;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            ClipModel clipModel = ((MenuItem)sender).DataContext as ClipModel;
            Clip clip = clipModel.ClipTrack.GetClip(-1, clipModel.ClipId);
            // Other clip types have no audio to split off and leave the method before any undo
            // snapshot is taken.
            if (clip.Type != MultiCamCaptureEditor.Clip.ClipType.Video &&
                clip.Type != MultiCamCaptureEditor.Clip.ClipType.Camera &&
                clip.Type != MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)
                return;
            HistoryActionManager.GlobalUndoAdd();
            // A fresh id from the sequence pairs the original and the new audio clip.
            UInt64 audioSyncId = document.Sequence.GetAudioSyncId();
            // The waveform moves to the new audio clip: it is switched off on the original here
            // and switched on for the new clip below.
            clip.IsWaveForm = false;  // Turn off this audio wave form.
            // The value is the index of the clip's track; the audio track is inserted at that
            // index plus one, directly below it.
            int clipIndex = document.Sequence.GetTrackIndex(clip.ClipTrack.Id);
            UInt64 trackId = DocumentActions.AddTrack(docID, Track.TrackType.Audio, null, clipIndex + 1);

            MCCFileRecord fileRecord = DBManager.GetRecordFromGUID(clip.Source.RecordID);
            // The same media file is imported again without the flag AddFileAction passes for
            // video tracks; the returned value is passed to AddClip, which receives the original
            // clip's ClipIn, MarkIn and MarkOut so the audio lines up with the picture.
            int iErr = DBImporter.ImportVideo(fileRecord.GetFullFileName(), false);
            Clip newClip = DocumentActions.AddClip(docID, trackId, clip.ClipIn, clip.MarkIn, clip.MarkOut, MultiCamCaptureEditor.Clip.ClipType.Audio, iErr);
            // Both clips carry the same sync id; a zero id elsewhere in this control means "no
            // partner".
            clip.AudioSyncId = audioSyncId;
            newClip.AudioSyncId = audioSyncId;
            Track track = document.Sequence.GetTrack(trackId);
            // GetWaveData fills the new clip's wave data, which is then assigned to the original
            // clip so WaveFormActionForClip can act on the original.
            newClip.IsWaveForm = true;
            newClip.GetWaveData();
            clip.WaveData =  newClip.WaveData;

            TimelineControl._timeLineControl.WaveFormActionForClip(clip);

            // The single selection is dropped and both partners go into the multi-selection, so a
            // following drag moves them together.
            document.Sequence.ClipSeleted = null;
            document.Sequence.ClipSeletedList.Add(clip);
            document.Sequence.ClipSeletedList.Add(newClip);
            newClip.Choosed = System.Windows.Visibility.Visible;
            sequenceModel.OnDocumentChanged(null, null);

        }

        /// <summary>
        /// Opens the modal image duration dialog for the picture clip behind the menu item.
        /// </summary>
        private void ImageDuration_Click(object sender, RoutedEventArgs args)
        {
            ClipModel clipModel = ((MenuItem)sender).DataContext as ClipModel;
            ImageDurationDialog.ShowDialog(MainWindow._mainWindow, clipModel);
        }

        /// <summary>
        /// The menu of right button is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnContextMenuClosed(object sender, RoutedEventArgs args)
        {
            // When the clip context menu closes, a selected clip on a linked track pulls every
            // clip of every track with the same LinkNumber into the selection and prepares a group
            // drag. Example: two linked tracks with one clip each; the first clip becomes
            // ClipSeleted, then the second clip finds ClipSeleted set, moves the first into
            // ClipSeletedList and adds itself, leaving a list of two.
            Document document = DocumentManager.GetDocument(TimelineControl._timeLineControl.DocId);
            if (document.Sequence.ClipSeleted != null)
            {
                Clip currentClip = document.Sequence.ClipSeleted;
                // Unlinked tracks (LinkNumber equal to UInt64.MaxValue) keep the selection made by
                // Clip_MouseRightButtonDown.
                if (currentClip.ClipTrack.LinkNumber != System.UInt64.MaxValue)
                {
                    //if clip choosed and has linknumber
                    UInt64 linkNumber = currentClip.ClipTrack.LinkNumber;
                    TimelineControl._timeLineControl.CancelSelectClipListState();
                    TimelineControl._timeLineControl.CancelSelectClipState();
                    SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                    // Three cases per clip: a pending single selection is converted into a list
                    // together with this clip, an empty selection makes this clip the single
                    // selection, and an existing list just gains this clip.
                    for (int i = 0; i < document.Sequence.GetTrackCount(); i++)
                    {
                        Track _track = document.Sequence.GetTrack(i);
                        if (_track.LinkNumber == linkNumber)
                        {
                            for (int j = 0; j < _track.GetClipCount(); j++)
                            {
                                Clip _clip = _track.GetClip(j);
                                if (document.Sequence.ClipSeleted != null)
                                {
                                    document.Sequence.ClipSeletedList.Add(document.Sequence.ClipSeleted);
                                    document.Sequence.ClipSeleted = null;
                                    document.Sequence.ClipSeletedList.Add(_clip);
                                    _clip.Choosed = System.Windows.Visibility.Visible;

                                }
                                else if (document.Sequence.ClipSeletedList.Count == 0)
                                {
                                    document.Sequence.ClipSeleted = _clip;
                                    _clip.Choosed = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    document.Sequence.ClipSeletedList.Add(_clip);
                                    _clip.Choosed = System.Windows.Visibility.Visible;
                                }

                            }
                            // Each linked track's model is redrawn once, after all its clips are
                            // marked.
                            TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == _track.Id).First();
                            trackModel.Refresh(_track);
                        }
                    }

                    // Start positions are recorded in list order so the move handlers can pair
                    // _startClipInAndOuts[i] with ClipSeletedList[i].
                    if (document.Sequence.ClipSeletedList.Count != 0)
                    {
                        foreach (Clip clip in document.Sequence.ClipSeletedList)
                        {
                            _startClipInAndOuts.Add(new StartClipInAndOut(clip.ClipIn, clip.ClipOut));
                        }
                        TitleViewControl._titleViewControls.Last().UpdateWithClip(null);
                        // Refreshes edit button
                        TimelineControl._timeLineControl.DisableEditButtons(false, true);
                        // Both edit-button sets are disabled, then the source edit buttons are
                        // re-enabled without a clip argument for the group state.
                        TimelineControl._timeLineControl.DisableEditButtons(true, false);
                        TimelineControl._timeLineControl.EnableEditSourceButtons();
                        // The group's allowed move range is computed now, before any move event
                        // can use it.
                        SetMultSelectClipsCanMoveoffest();
                    }
                }
            }
        }

        /// <summary>
        /// Removes this track
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void DeleteTrackAsync(object sender, RoutedEventArgs args)
        {
            // Deletes the track behind the menu item; the item's DataContext may hold a ClipModel
            // (its track is used) or a TrackModel (the track is looked up by id). Source tracks go
            // through the library, PIP tracks get a PIP-specific undo item and camera cleanup, and
            // any other track gets a generic track undo item.
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            int docID = sequenceModel.DocID;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);

            ClipModel clipModel = ((MenuItem)sender).DataContext as ClipModel;
            Track track = null;
            if (clipModel == null)
            {
                TrackModel trackModel = ((MenuItem)sender).DataContext as TrackModel;
                int trackIndex = document.Sequence.GetTrackIndex(trackModel.TrackId);
                track = document.Sequence.GetTrack(trackIndex);
            }
            else
            {
                track = clipModel.ClipTrack;
            }

            // Deleting a linked track needs confirmation; unlike the clip handlers, the link is
            // not cleared here because the track is going away.
            if (track.LinkNumber != UInt64.MaxValue)
            {
                string str = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("OutLink_Label");
                bool result = YesOrNoDialog.ShowMessage(str, MainWindow._mainWindow);
                if (result == false)
                {
                    return;
                }
            }

            // If the deleted track is the selected one, the selection moves to the multicam track
            // first.
            if (TimelineControl._timeLineControl.SelectTrackId == track.Id)
            {
                TimelineControl._timeLineControl.SelectMulticamTrack();
            }

            // The property panel is cleared when the selected clip lives on the doomed track.
            if (document.Sequence.ClipSeleted != null && track == document.Sequence.ClipSeleted.ClipTrack)
            {
                // Hide current clip properties
                TimelineControl._timeLineControl.RemoveCurrentSelectClip(document.Sequence);
            }

            // Camera, screen-capture, video and picture tracks belong to a library source item,
            // and removing that item is the way these tracks are deleted; exactly one SourceItem
            // with the track's id is expected.
            if (track.Type == Track.TrackType.Camera ||
                track.Type == Track.TrackType.ScreenCapture ||
                track.Type == Track.TrackType.Video ||
                track.Type == Track.TrackType.Picture)
            {
                SourceItem sourceItem = LibraryControl._libraryControl.SourceItemPanel.Children.OfType<SourceItem>().Single(c => c.TrackId == track.Id);
                int sourceIndex = sourceItem.SourceIndex;
                if (LibraryControl._libraryControl.RemoveSourceItem(sourceIndex))
                {
                    sourceItem.RemoveThis(sourceIndex);
                }
            }
            else if (track.Type == Track.TrackType.PIP)
            {
                // The PIP undo item stores the track object, its index, its button style, its
                // position and its icon position, so undo can put the PIP back exactly where it
                // was; it is registered before the track is removed.
                PIPUndoRedoItem undoRedoItem = new PIPUndoRedoItem(PIPActionType.Delete);
                Model.TrackHeadModel trackHeadModel = ((TimelineControl._timeLineControl.DataContext as SequenceModel).TrackHeadModels).First(item => item.TrackId == track.Id);
                undoRedoItem.DeletedTrack = track;
                undoRedoItem.TrackID = track.Id;
                undoRedoItem.SelectedTrackID = TimelineControl._timeLineControl.SelectTrackId;
                undoRedoItem.TrackIndex = document.Sequence.GetTrackIndex(track.Id);
                undoRedoItem.PositionStyle = trackHeadModel.PIPButtonStyle;
                // Copy writes the current PIP position into the undo item's own Position.
                undoRedoItem.Position.Copy(track.PIPPosition);
                undoRedoItem.TrackPIPIconPosition = track.PIPIconPosition;
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem);
                // The PIP camera is removed from the main preview, and from the stage preview as
                // well when the window is in multi mode.
                PreviewControl._previewControl.RemovePipCamera(track.Id);
                if (MainWindow._mainWindow.isMulti)
                    StagePreviewControl._stagePreviewControl.RemovePipCamera(track.Id);
                // The track decoder is released before the track leaves the sequence.
                TimelineControl.ReleaseTrackDecoder(track);
                document.Sequence.RemoveTrack(track.Id);
                PreviewControl._previewControl.UpdateStartRecordButton();
                (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                LibraryControl._libraryControl.DeletePIPTrackButton(track.Id);
            }
            else
            {
                // Any other track type gets a generic delete undo item holding the track and its
                // index, then is removed and the model notified.
                TimelineControl.ReleaseTrackDecoder(track);
                TrackUndoRedoItem undoRedoItem = new TrackUndoRedoItem(TrackActionType.Delete);
                undoRedoItem.DeletedTrack = track;
                undoRedoItem.TrackID = track.Id;
                undoRedoItem.TrackIndex = document.Sequence.GetTrackIndex(track.Id);
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem);
                document.Sequence.RemoveTrack(track.Id);
                (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
            }
            // PIP clips are refreshed on every path, since any deleted track may have changed what
            // is composited.
            TimelineControl._timeLineControl.RefreshPipClip();
        }

        /// <summary>
        /// Menu entry point for adding files; a linked track needs confirmation first, and a
        /// running edit preview is stopped so the file dialog and the insertion do not run during
        /// playback.
        /// </summary>
        private void AddFile_click(object sender, RoutedEventArgs args)
        {
            TrackModel trackModel = ((MenuItem)sender).DataContext as TrackModel;
            Document document = DocumentManager.GetDocument(TimelineControl._timeLineControl.DocId);
            Track track = document.Sequence.GetTrack(trackModel.TrackId);

            // The link itself is cleared later by AddFileAction, after the files are in.
            if (track.LinkNumber != UInt64.MaxValue)
            {
                string str = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("OutLink_Label");
                bool result = YesOrNoDialog.ShowMessage(str, MainWindow._mainWindow);
                if (result == false)
                {
                    return;
                }
            }

            if (PreviewControl._previewControl.IsPreviewing)
            {
                PreviewControl._previewControl.StopPlay(ViewType.Edit);
            }

            // The actual work is in the public AddFileAction so it can be called without a menu
            // item.
            AddFileAction(trackModel.TrackId);
        }

        /// <summary>
        /// Lets the user pick files for a video, audio or picture track and inserts them at the
        /// playhead. For each accepted file a Clip is built over the whole source (MarkIn 0,
        /// MarkOut equal to the record duration) starting at the playhead; unsupported files are
        /// collected and reported together in one warning. Afterwards the track is unlinked, the
        /// previews refreshed, the selection cancelled and the timeline range extended to fit.
        /// </summary>
        public void AddFileAction(UInt64 trackId)
        {
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            int docID = sequenceModel.DocID;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            Track track = document.Sequence.GetTrack(trackId);

            // The track model is found by id; its Refresh near the end redraws the inserted clips.
            TrackModel trackModel = (TimelineControl._timeLineControl.DataContext as SequenceModel).TrackModels.First(item => item.TrackId == trackId);

            // Current timeline position
            double currentTime = PreviewControl._previewControl.IsRecordView ? sequenceModel.CurrentTime : sequenceModel.WhiteCurrentTime;
            // Paths for which the importer returned -1 end up here and in the warning dialog.
            List<string> unSupportList = new List<string>();

            // Video files are all imported before the track is touched, so the undo snapshot and
            // RemoveClipFromTime happen only when at least one import succeeded.
            if (track.Type == Track.TrackType.Video)
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

                dialog.InitialDirectory = "Desktop";
                dialog.Filter = VIDEO_FILES_FILTER;
                dialog.FilterIndex = 2;
                dialog.RestoreDirectory = true;
                dialog.Multiselect = true;

                bool? result = dialog.ShowDialog();

                if (result != true)
                {
                    return;
                }

                // With Multiselect on, FileNames holds every picked file.
                string[] fileNameList = dialog.FileNames;
                List<KeyValuePair<int, string>> fileNameIdPairList = new List<KeyValuePair<int, string>>();

                if (fileNameList.Length > 0)
                {
                    for (int i = 0; i < fileNameList.Length; i++)
                    {
                        string filePath = fileNameList[i];

                        // The importer returns -1 for an unsupported file; any other value is kept
                        // as the key passed to DBManager.GetRecord.
                        int iErr = DBImporter.ImportVideo(filePath, true);
                        
                        if (iErr == -1 )
                        {
                            unSupportList.Add(filePath);
                        }
                        else
                            fileNameIdPairList.Add(new KeyValuePair<int, string>(iErr, filePath));
                    }

                    if (fileNameIdPairList.Count > 0)
                    {
                        HistoryActionManager.GlobalUndoAdd();
                        // RemoveClipFromTime is called with the playhead time before any new clip
                        // is inserted there.
                        track.RemoveClipFromTime(currentTime);

                        // Clips are added from the last picked file to the first, each starting at
                        // the same playhead time, and BeforeInsertClip is told each new clip's
                        // range before AddClip runs.
                        for (int i = fileNameIdPairList.Count - 1; i > -1; i--)
                        {
                            string filePath = fileNameIdPairList[i].Value;
                            int iErr = fileNameIdPairList[i].Key;

                            MCCFileRecord fileRecord = null;
                            // A record that cannot be read ends the whole method at once.
                            if (!DBManager.GetRecord(ref fileRecord, iErr) || fileRecord == null)
                                return;
                            Clip clip = new Clip();
                            FileSource fileSource = new FileSource(fileRecord.GetDisplayName());
                            fileSource.RecordID = fileRecord.GetGUID();
                            clip.Source = fileSource;
                            clip.MarkIn = 0;
                            clip.MarkOut = fileRecord.Duration;
                            clip.ClipIn = currentTime;
                            // ClipOut is ClipIn plus the mark span; a file of 8 seconds inserted
                            // at a playhead of 12 spans 12 to 20.
                            clip.ClipOut = clip.ClipIn + clip.MarkOut - clip.MarkIn;
                            clip.Type = MultiCamCaptureEditor.Clip.ClipType.Video;
                            // SourceIndex is the track's clip count at that moment plus one.
                            clip.SourceIndex = track.GetClipCount() + 1;
                            track.BeforeInsertClip(clip.ClipIn, clip.ClipOut);
                            track.AddClip(clip, false);                     
                        }
                    } 
                }
            }

            else if (track.Type == Track.TrackType.Audio)
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

                dialog.InitialDirectory = "Desktop";
                dialog.Filter = AUDIO_FILES_FILTER;
                dialog.FilterIndex = 2;
                dialog.RestoreDirectory = true;
                dialog.Multiselect = true;

                bool? result = dialog.ShowDialog();
                if (result != true)
                {
                    return;
                }

                string[] fileNameList = dialog.FileNames;

                // Audio and picture files take the undo snapshot and clear the playhead position
                // as soon as any file is picked, then import each file inside the loop.
                if (fileNameList.Length > 0)
                {
                    HistoryActionManager.GlobalUndoAdd();
                    track.RemoveClipFromTime(currentTime);
                    for (int i = fileNameList.Length - 1; i > -1; i--)
                    {
                        string filePath = fileNameList[i];
                        // Audio files go through the video importer with the second argument
                        // false, as in AudioShift_Click.
                        int iErr = DBImporter.ImportVideo(filePath, false);
                        if (iErr == -1)
                        {
                            unSupportList.Add(filePath);
                            continue;
                        }
                        MCCFileRecord fileRecord = null;
                        if (!DBManager.GetRecord(ref fileRecord, iErr) || fileRecord == null)
                            return;
                        Clip clip = new Clip();
                        FileSource fileSource = new FileSource(fileRecord.GetDisplayName());
                        fileSource.RecordID = fileRecord.GetGUID();
                        clip.Source = fileSource;
                        clip.MarkIn = 0;
                        clip.MarkOut = fileRecord.Duration;
                        clip.ClipIn = currentTime;
                        clip.ClipOut = clip.ClipIn + clip.MarkOut - clip.MarkIn;
                        clip.Type = MultiCamCaptureEditor.Clip.ClipType.Audio;
                        clip.SourceIndex = track.GetClipCount() + 1;
                        track.BeforeInsertClip(clip.ClipIn, clip.ClipOut);
                        track.AddClip(clip, false);
                    }
                }
            }
            else if (track.Type == Track.TrackType.Picture)
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

                dialog.InitialDirectory = "Desktop";
                dialog.Filter = IMAGE_FILES_FILTER;
                dialog.FilterIndex = 2;
                dialog.RestoreDirectory = true;
                dialog.Multiselect = true;

                bool? result = dialog.ShowDialog();

                if (result != true)
                {
                    return;
                }

                string[] fileNameList = dialog.FileNames;

                if (fileNameList.Length > 0)
                {
                    HistoryActionManager.GlobalUndoAdd();
                    track.RemoveClipFromTime(currentTime);
                    for (int i = fileNameList.Length - 1; i > -1; i--)
                    {
                        string filePath = fileNameList[i];
                        // Pictures use the separate image importer but follow the same -1 rule.
                        int iErr = DBImporter.ImportImage(filePath);
                        if (iErr == -1)
                        {
                            unSupportList.Add(filePath);
                            continue;
                        }
                        MCCFileRecord fileRecord = null;
                        if (!DBManager.GetRecord(ref fileRecord, iErr) || fileRecord == null)
                            return;
                        Clip clip = new Clip();
                        FileSource fileSource = new FileSource(fileRecord.GetDisplayName());
                        fileSource.RecordID = fileRecord.GetGUID();
                        clip.Source = fileSource;
                        clip.MarkIn = 0;
                        clip.MarkOut = fileRecord.Duration;
                        clip.ClipIn = currentTime;
                        clip.ClipOut = clip.ClipIn + clip.MarkOut - clip.MarkIn;
                        // A picture clip's length comes from its database record's Duration, like
                        // the other types.
                        clip.Type = MultiCamCaptureEditor.Clip.ClipType.Picture;
                        clip.SourceIndex = track.GetClipCount() + 1;
                        track.BeforeInsertClip(clip.ClipIn, clip.ClipOut);
                        track.AddClip(clip, false);
                    }
                }
            }
            // Files that any of the branches above could not import are reported in one warning.
            if (unSupportList.Count > 0)
            {
                // The translated message is formatted with the number of rejected files and the
                // dialog lists their paths.
                string strTips = string.Format(StringTranslator.GetString("FileUnsupport"), unSupportList.Count);
                WarningDialog.ShowMessage(strTips, MainWindow._mainWindow, unSupportList);
            }

            // The track is redrawn even when nothing was inserted.
            trackModel.Refresh(track);
            // Adding files breaks any link: the track becomes unlinked (UInt64.MaxValue) and its
            // head is redrawn to show that.
            if (track.LinkNumber != UInt64.MaxValue)
            {
                track.LinkNumber = UInt64.MaxValue;
                TrackHeadModel trackHeadModel = sequenceModel.TrackHeadModels[document.Sequence.GetTrackIndex(track.Id)];
                trackHeadModel.Refresh(track);
            }
            
            // The longest track length is read after the insertion so the range check sees the new
            // clips.
            double document_longest = sequenceModel.GetLargestTrackLen();
            PreviewControl._previewControl.RefreshAllMainTrack();
            TimelineControl._timeLineControl.RefreshPipClip();
            TimelineControl._timeLineControl.CancelSelectClipState();
            TimelineControl._timeLineControl.CancelSelectClipListState();
            // When the content reaches or passes the range end, the range grows to the content
            // length plus half a visible span; content of 120 with a span of 30 sets RangeEnd to
            // 135.
            if (sequenceModel.RangeEnd <= document_longest)
            {
                sequenceModel.RangeEnd = document_longest + sequenceModel.VisibleTimespan / 2;
            }
        }

        /// <summary>
        /// Drives the preview while a clip is dragged or trimmed. A session starts with a Begin
        /// seek at 0 that the preview receives with its extra flag set, goes on with one Seek per
        /// later call, and ends with an End reset followed by an optional final seek;
        /// _isClipSeeking remembers whether a session is open.
        /// </summary>
        private void Seek(Clip clip, double seekTime, SeekPhase phase, bool bCurrent, bool bUpdate)
        {
            // Nothing is sought while the record view is recording.
            if (PreviewControl._previewControl.IsRecordView && PreviewControl._previewControl.IsRecording)
                return;

            // The view type chooses which ruler value is used: CurrentValue for the record view,
            // WhiteCurrentValue for the edit view.
            ViewType viewType;
            if (PreviewControl._previewControl.IsRecordView)
            {
                viewType = ViewType.Record;
                // With bCurrent the passed time is ignored and the ruler's current value is used
                // instead; with bUpdate the ruler is moved to the seek time.
                if (bCurrent)
                    seekTime = Ruler._rulerThis.CurrentValue;
                if (bUpdate)
                    Ruler._rulerThis.CurrentValue = seekTime;
            }
            else
            {
                viewType = ViewType.Edit;
                if (bCurrent)
                    seekTime = Ruler._rulerThis.WhiteCurrentValue;
                if (bUpdate)
                    Ruler._rulerThis.WhiteCurrentValue = seekTime;
            }

            // Ending a session resets the preview with an End seek at 0, clears the clip's seeking
            // state and sets ClipSeekOnce, then seeks to the final time only when bUpdate is set.
            if (phase == SeekPhase.End)
            {
                _isClipSeeking = false;
                // Resets video track.
                PreviewControl._previewControl.Seek(0, viewType, true, SeekPhase.End);

                // Seeks clip again.
                if (clip != null)
                {
                    clip.ClipSeekOnce = true;
                    clip.ClipIsSeeking = false;
                    PreviewControl._previewControl.IsSeeking = false;
                }

                if (bUpdate)
                {
                    PreviewControl._previewControl.Seek(seekTime, viewType);
                }
            }
            else
            {
                // The first call of a session only starts the preview seek at 0 and marks the clip
                // as seeking; it does not move to seekTime, so the first position is shown on the
                // next call.
                if (!_isClipSeeking)
                {
                    //Sets video mute status
                    PreviewControl._previewControl.Seek(0, viewType, true, SeekPhase.Begin, true);

                    _isClipSeeking = true;
                    if (clip != null)
                    {
                        clip.ClipIsSeeking = true;
                        PreviewControl._previewControl.IsSeeking = true;
                    }
                }
                else
                {
                    // Later calls seek to the time and refresh the time code display.
                    PreviewControl._previewControl.Seek(seekTime, viewType, true, SeekPhase.Seek);
                    PreviewControl._previewControl.UpdateTimeCode(seekTime, false, true);
                }
            }
        }

        /// <summary>
        /// Clip edit - the right end (ClipOut)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipTrimRight_DragDelta(object sender, DragDeltaEventArgs e)
        {
            //Interact with trackTree drawing constructor to get a timespan
            //This facilitates the recalculation of the clip in drag after obtaining the timespan
            _VisibleTimespan = TrackTreeControl._trackTreeControl.VisibleTimespan;
            // Adjusts the clip's end (ClipOut) for each step of the right thumb drag. Picture
            // tracks with a clip to the right ripple the clips after it; every other case computes
            // a new end from the pointer offset, applies snapping, the one-frame minimum, the
            // source limit and the neighbour rule chosen by the hover flags, then derives MarkOut
            // from the new length and seeks the preview.
            _ActualWidth = TrackTreeControl._trackTreeControl.ActualWidth;
            ClipModel clipModel = (sender as Thumb).DataContext as ClipModel;
            if (clipModel == null)
                return;
            Track track = clipModel.ClipTrack;
            Clip clip = track.GetClip(-1, clipModel.ClipId);
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            // rangeEnd caps the new end on the normal path.
            double rangeEnd = sequenceModel.RangeEnd;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            if (clip == null)
                return;

            // The clip's index is found from its ClipIn; the picture path and the neighbour checks
            // use it.
            int clipIndex = track.GetClipIndexAt(clip.ClipIn, false);
            Double deltaX = e.HorizontalChange;
            // Pixels become time through the visible span per pixel: 50 px over a 1000 px tree
            // showing 10 s gives 0.5 s.
            Double deltaTime = deltaX * _VisibleTimespan / _ActualWidth;
            double editTime = 0;

            //picture
            if (track.Type == Track.TrackType.Picture)
            {
                // The picture ripple applies only when there is a clip to the right; the last
                // picture clip falls through to the normal path.
                if (clipIndex + 1 < track.GetClipCount())
                {
                    int clipIndexRight = clipIndex + 1;
                    Clip clipRight = track.GetClip(clipIndexRight);
                    editTime = clip.ClipOut + deltaTime;
                    TrackModel trackModel = sequenceModel.TrackModels.Where(m => m.TrackId == track.Id).First();

                    // Extending into the next picture clip pushes it right by the overlap, then
                    // each following clip by whatever overlap that creates. Example: clip end 10
                    // moved to 12, right clip 10 to 15 becomes 12 to 17, the next clip at 16 to 20
                    // overlaps by 1 and becomes 17 to 21, and the loop stops at the first clip
                    // that no longer overlaps.
                    if (editTime > clipRight.ClipIn)
                    {
                        clip.ClipOut = editTime;
                        clip.MarkOut = clip.MarkIn + clip.ClipOut - clip.ClipIn;
                        double delay = editTime - clipRight.ClipIn;
                        do
                        {
                            delay = editTime - clipRight.ClipIn;
                            clipRight.ClipIn = clipRight.ClipIn + delay;
                            clipRight.ClipOut = clipRight.ClipOut + delay;

                            editTime = clipRight.ClipOut;

                            clipIndexRight++;
                            clipRight = track.GetClip(clipIndexRight);

                        } while (clipRight != null && editTime > clipRight.ClipIn);
                        // Picture edits refresh the whole track model and return, skipping the
                        // normal path and the preview seek.
                        trackModel.Refresh(track);
                        return;
                    }
                    else
                    {
                        // Shrinking shifts every clip to the right by the same negative amount so
                        // the gaps between them stay the same; ClipModels is indexed with the clip
                        // index, so the model list must match the track order.
                        if (deltaTime < 0)
                        {
                            do
                            {
                                clipRight.ClipIn = clipRight.ClipIn + deltaTime;
                                clipRight.ClipOut = clipRight.ClipOut + deltaTime;
                                trackModel.ClipModels[clipIndexRight].Refresh(clipRight);

                                clipIndexRight++;
                                clipRight = track.GetClip(clipIndexRight);
                            } while (clipRight != null);
                            // The end and the mark span of the clip shrink by the same amount as
                            // the clips that followed.
                            clip.ClipOut = clip.ClipOut + deltaTime;
                            clip.MarkOut = clip.MarkIn + clip.ClipOut - clip.ClipIn;
                            trackModel.Refresh(track);
                            return;
                        }
                    }
                }
            }


            //normal clip
            editTime = Math.Min(clip.ClipOut + deltaTime, rangeEnd);

            // Snapping looks for the first align point above the new end and compares it with the
            // point before it; the nearer one wins if the end lies strictly inside its window of
            // ±alignRange, with the lower edge never below 0. Example: points 2, 5 and 9 with
            // range 0.2; an end of 4.9 finds 5 first, 5 is nearer than 2, and 4.9 lies inside 4.8
            // to 5.2, so the end becomes 5 and deltaTime is recomputed from it.
            if (alignList.Count != 0 && alignRange != 0)
            {
                double temptime = editTime;
                double tempPreTime = 0;
                double tempNextTime = 0;

                for (int i = 0; i < alignList.Count; i++)
                {
                    if (temptime < alignList[i])
                    {
                        if (i == 0)
                        {
                            tempPreTime = Math.Max(0, alignList[i] - alignRange);
                            tempNextTime = alignList[i] + alignRange;
                            if (temptime < tempNextTime && temptime > tempPreTime)
                            {
                                editTime = alignList[i];
                                deltaTime = editTime - clip.ClipOut;
                            }
                        }
                        else
                        {
                            if (Math.Abs(alignList[i] - temptime) < Math.Abs(alignList[i - 1] - temptime))
                            {
                                tempPreTime = Math.Max(0, alignList[i] - alignRange);
                                tempNextTime = alignList[i] + alignRange;
                                if (temptime < tempNextTime && temptime > tempPreTime)
                                {
                                    editTime = alignList[i];
                                    deltaTime = editTime - clip.ClipOut;
                                }
                            }
                            else
                            {
                                tempPreTime = Math.Max(0, alignList[i - 1] - alignRange);
                                tempNextTime = alignList[i - 1] + alignRange;
                                if (temptime < tempNextTime && temptime > tempPreTime)
                                {
                                    editTime = alignList[i - 1];
                                    deltaTime = editTime - clip.ClipOut;
                                }
                            }
                        }
                        // The loop stops at the first point above the end; only when the end is
                        // not below any point is the last point checked on its own.
                        break;
                    }
                    else if (i == alignList.Count - 1)
                    {
                        tempPreTime = Math.Max(0, alignList[i] - alignRange);
                        tempNextTime = alignList[i] + alignRange;
                        if (temptime < tempNextTime && temptime > tempPreTime)
                        {
                            editTime = alignList[i];
                            deltaTime = editTime - clip.ClipOut;
                        }
                    }
                }
            }

            // Set when a transition right of the clip is moved along with it; the preview then
            // seeks to the transition's middle.
            bool isClipLeftNearTx = false;

            // The mark span may not drop to one frame or less. Example at 25 fps: MarkIn 2 and
            // MarkOut 3 with a step of -1 would give 2, which is not above 2.04, so the step is
            // cut to -0.96 and the span stays 0.04.
            if (clip.MarkOut + deltaTime <= clip.MarkIn + 1 / CaptureManager.GetTimelineFrameRate())
            {
                // Controls limit of this minimum time, must be larger than 1 frame
                deltaTime = clip.MarkIn + 1 / CaptureManager.GetTimelineFrameRate() - clip.MarkOut;
                // The end is recomputed from the clamped step, still capped by rangeEnd.
                editTime = Math.Min(clip.ClipOut + deltaTime, rangeEnd);
            }

            //Max MarkOut
            double maxMarkOut = rangeEnd;
            // For clips cut from a source track (keystroke clips excepted), the limit is the
            // ClipOut of the last clip on that source track; without a source track it stays
            // rangeEnd.
            if (clip.SourceTrack != null && clip.Type != MultiCamCaptureEditor.Clip.ClipType.Keystroke)
            {
                maxMarkOut = clip.SourceTrack.GetClip(clip.SourceTrack.GetClipCount() - 1).ClipOut;
            }

            // When the end would pass the source limit, it is clamped to it.
            if (clip.ClipOut + deltaTime >= maxMarkOut)
            {
                editTime = Math.Min(maxMarkOut, editTime);
            }

            //OnTrimming panel currently focused clip only displays timecode for that clip.
            track.IsSeekLastClip = ((clipIndex == track.GetClipCount() - 1) && track.IsMainTrack());

            // Neighbour rules apply only when a clip follows; the last clip is limited only by the
            // checks above.
            if (clipIndex != track.GetClipCount() - 1)
            {
                Clip clipRight = track.GetClip(clipIndex + 1);
                // In two-clip seek mode the next clip is marked as the seek-in source and this
                // clip as the seek-out source; ClearSeekSource undoes the marks when the drag
                // completes.
                if (IsSeekTwoClip)
                {
                    track.IsSeekTwoClip = true;
                    MarkSeekClip(track, clipIndex + 1, false);
                    clip.IsSeekClipOut = true;
                    clip.IsSeekClipIn = false;
                    clip.IsSeekTwoClipUseSource = true;
                }
                // Multi-clip mode, set on hover for recording-track neighbours that touch or for a
                // transition that touches on both sides, edits the clip and its neighbours
                // together instead of stopping at the boundary.
                if (IsEditMultClip)
                {
                    //otherwise seek_out and seek_in use the same source
                    if (clipRight is TxClip && Math.Abs(clipRight.ClipIn - clip.ClipOut) < 1e-8)
                    {
                        // With a touching transition, the transition slides with the end and keeps
                        // its length, and the clip after it gives up its head.
                        isClipLeftNearTx = true;
                        double maxClipLen = clipRight.MarkOut - clipRight.MarkIn;
                        Clip clipRightRight = track.GetClip(clipIndex + 2);
                        // When dragging right, the transition may not come within one frame of the
                        // end of the clip after it.
                        if (clip.ClipOut + maxClipLen + deltaTime >= clipRightRight.ClipOut - 1 / CaptureManager.GetTimelineFrameRate() && deltaX > 0)
                        {
                            editTime = Math.Min(clipRightRight.ClipOut - 1 / CaptureManager.GetTimelineFrameRate() - maxClipLen, editTime);
                        }
                        // Half the transition length must stay inside the source limit, so the end
                        // is at most maxMarkOut minus half the transition.
                        if (clip.ClipOut + maxClipLen / 2 + deltaTime >= maxMarkOut)
                        {
                            editTime = Math.Min(maxMarkOut - maxClipLen / 2, editTime);
                        }
                        // Example: clip 0 to 10, transition 10 to 11, next clip 11 to 20; a step
                        // of +2 moves the transition to 12 to 13, and the next clip starts at 13
                        // with MarkIn reduced by the same 2 so its MarkOut stays put.
                        clipRight.ClipIn = editTime;
                        clipRight.ClipOut = clipRight.ClipIn + maxClipLen;
                        TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
                        ClipModel rightClipModeTmp = trackModel.ClipModels.Where(c => c.ClipId == clipRight.Id).First();
                        rightClipModeTmp.Refresh(clipRight);
                        //seek_in
                        clipRightRight.ClipIn = clipRight.ClipOut;
                        // MarkIn is derived from the unchanged MarkOut and the new length, keeping
                        // MarkOut - MarkIn equal to ClipOut - ClipIn.
                        clipRightRight.MarkIn = clipRightRight.MarkOut + clipRightRight.ClipIn - clipRightRight.ClipOut;
                        ClipModel rightRightClipModelTmp = trackModel.ClipModels.Where(c => c.ClipId == clipRightRight.Id).First();
                        rightRightClipModelTmp.Refresh(clipRightRight);
                    }
                    else
                    {
                        // Prevents editing exceeding limit of next clip. if drag largen to the right
                        if (clip.ClipOut + deltaTime >= clipRight.ClipOut - 1 / CaptureManager.GetTimelineFrameRate() && deltaX > 0)
                        {
                            // Rolling edit: the end may not come within one frame of the next
                            // clip's end, which keeps that clip at least one frame long.
                            editTime = Math.Min(clipRight.ClipOut - 1 / CaptureManager.GetTimelineFrameRate(), editTime);
                        }

                        // The next clip's head follows the new end, and its MarkIn is derived from
                        // its MarkOut so its source out point stays the same; a clip 10 to 20 with
                        // MarkOut 30 rolled to 12 gets MarkIn 22.
                        if (clipRight.ClipOut > editTime)
                        {
                            // Updates next clip position
                            clipRight.ClipIn = editTime;
                            clipRight.MarkIn = clipRight.MarkOut - clipRight.ClipOut + clipRight.ClipIn;

                            TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
                            ClipModel rightClipModeTmp = trackModel.ClipModels.Where(c => c.ClipId == clipRight.Id).First();
                            rightClipModeTmp.Refresh(clipRight);
                        }
                    }
                }
                else
                {
                    // Outside multi-clip mode, a touching transition still slides with the end
                    // when the right thumb was hovered next to it, keeping its length.
                    if (clipRight is TxClip && Math.Abs(clipRight.ClipIn - clip.ClipOut) < 1e-8 && IsClipRightNearTx)
                    {
                        //Seek_out and seek_in use the same source
                        isClipLeftNearTx = true;
                        double maxClipLen = clipRight.MarkOut - clipRight.MarkIn;
                        int rightIndex = track.GetClipIndex(clipRight.Id);
                        // The transition's limit is the start of the clip after it, or RangeEnd
                        // when the transition is the track's last clip.
                        double nextClipIn = sequenceModel.RangeEnd;
                        if (rightIndex != track.GetClipCount() - 1)
                        {
                            nextClipIn = track.GetClip(rightIndex + 1).ClipIn;
                        }
                        // The transition may not overlap that next clip, so the end is at most
                        // nextClipIn minus the transition length.
                        if (clip.ClipOut + deltaTime + maxClipLen >= nextClipIn)
                        {
                            editTime = Math.Min(nextClipIn - maxClipLen, editTime);
                        }
                        if (clip.ClipOut + maxClipLen + deltaTime >= maxMarkOut)
                        {
                            editTime = Math.Min(maxMarkOut - maxClipLen, editTime);
                        }
                        // Unlike the multi-clip case, the clip after the transition is not trimmed
                        // here.
                        clipRight.ClipIn = editTime;
                        clipRight.ClipOut = clipRight.ClipIn + maxClipLen;
                        TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
                        ClipModel rightClipModeTmp = trackModel.ClipModels.Where(c => c.ClipId == clipRight.Id).First();
                        rightClipModeTmp.Refresh(clipRight);
                    }
                    else
                    {
                        // Prevents editing exceeding limit of next clip
                        if (clip.ClipOut + deltaTime >= clipRight.ClipIn && deltaX > 0)
                        {
                            // Otherwise the end stops at the next clip's start when dragging
                            // right; shrinking leaves a gap.
                            editTime = Math.Min(clipRight.ClipIn, editTime);
                        }
                    }
                }
            }

            // The new end is applied and MarkOut follows it, so a move of ClipOut by d moves
            // MarkOut by d.
            clip.ClipOut = editTime;

            clip.MarkOut = clip.MarkIn + (clip.ClipOut - clip.ClipIn);
            // Keystroke clips cannot extend past their own MaxMarkOut; the end is pulled back to
            // match.
            if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Keystroke)
            {
                KeystrokeClip keystrokeClipTmp = clip as KeystrokeClip;
                if (keystrokeClipTmp.MarkOut >= keystrokeClipTmp.MaxMarkOut)
                {
                    clip.MarkOut = keystrokeClipTmp.MaxMarkOut;
                    clip.ClipOut = clip.ClipIn + (clip.MarkOut - clip.MarkIn);
                }
            }
            // Keeps in time consistency
            if (clip.IsClipInRecordingTrack())
            {
                // Recording-track clips preview the frame at the new end, or at the middle of the
                // moved transition: a transition from 12 to 13 is sought at 12.5.
                double seekingTime = clip.ClipOut;
                if (isClipLeftNearTx)
                {
                    Clip tempClip = track.GetClip(clipIndex + 1);
                    seekingTime = (tempClip.ClipOut + tempClip.ClipIn) / 2;
                }
                // The ruler is updated (bUpdate true) so the playhead follows the dragged edge.
                Seek(clip, seekingTime, SeekPhase.Seek, false, true);
            }
            // Marks that a trim step ran, so the button-up handler can decide on an undo entry.
            _isTrimmed = true;
            if (track.Type != Track.TrackType.Video && track.Type != Track.TrackType.PIP && track.Type != Track.TrackType.Title && track.Type != Track.TrackType.Picture && track.Type != Track.TrackType.Keystroke)
            {
                // For track types not listed here, MarkOut may not exceed _ClipTime, the duration
                // that ClipSelect_ChooseCompleted read from the database for the trimmed clip.
                if (clip.MarkOut > _ClipTime)
                {
                    clip.MarkOut = _ClipTime;
                    clip.ClipOut = clip.ClipIn + (clip.MarkOut - clip.MarkIn);
                }
            }

            // The model is refreshed only after every clamp, so the drawing shows the final
            // values.
            clipModel.Refresh(clip);
            TimelineControl._timeLineControl.UpdateEditButtonState();
        }

        /// <summary>
        /// Ends two-clip seek mode on the track: decoders of clips marked as seek sources are
        /// released unless the clip used the two-clip source, and every clip's seek flags are
        /// cleared.
        /// </summary>
        private void ClearSeekSource(Track track)
        {
            track.IsSeekTwoClip = false;
            track.IsSeekLastClip = false;
            for (int i = 0; i < track.GetClipCount(); i++)
            {
                Clip clip = track.GetClip(i);
                // The flags are read before they are cleared, so the release decision uses the
                // values the drag left behind.
                if ((clip.IsSeekClipIn || clip.IsSeekClipOut) && !clip.IsSeekTwoClipUseSource)
                {
                    TimelineControl.ReleaseClipDecoder(clip);
                }

                clip.IsSeekClipIn = false;
                clip.IsSeekClipOut = false;
                clip.IsSeekTwoClipUseSource = false;
            }
        }

        /// <summary>
        /// Finishes a trim. In multi-clip mode, a neighbour cut from the same source clip as the
        /// trimmed clip is merged back into it; then the preview seek session ends, seek sources
        /// are cleared, previews are refreshed and every transition on the track re-applies its
        /// duration.
        /// </summary>
        private void ClipTrim_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            TimelineControl._timeLineControl.UpdateEditButtonState();
            ClipModel clipModel = (sender as Thumb).DataContext as ClipModel;
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            if (clipModel == null)
                return;
            Track track = clipModel.ClipTrack;

            TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
            Clip clip = track.GetClip(-1, clipModel.ClipId);
            if (clip == null)
            {
                return;
            }

            // The index is taken once, before any merge removes a neighbour.
            int indexTmp = track.GetClipIndex(clipModel.ClipId);
            if (IsEditMultClip)
            {
                if (((FrameworkElement)sender).Name.Equals("RecordLeftThumb"))
                {
                    Clip prevClip = track.GetClip(indexTmp - 1);
                    // The left neighbour is merged only if it is not a transition or title, both
                    // clips share a source track, and the source clip found at this clip's end is
                    // the same one found at the neighbour's start.
                    if (!(prevClip is TxClip) && !(prevClip is TitleClip) && clip.SourceTrack != null && prevClip.SourceTrack != null && clip.SourceTrack.Id == prevClip.SourceTrack.Id)
                    {
                        // GetClipAt is given this clip's end and the neighbour's start; matching
                        // ids mean both pieces come from one continuous source clip.
                        Clip clipSource1 = clip.SourceTrack.GetClipAt(clip.ClipOut, true, true);
                        Clip clipSource2 = clip.SourceTrack.GetClipAt(prevClip.ClipIn, false, true);
                        if (clipSource1 != null && clipSource2 != null && clipSource1.Id == clipSource2.Id)
                        {
                            // The merged clip takes the neighbour's MarkIn and its start is moved
                            // back to match. Example: neighbour 5 to 10 with MarkIn 20, clip 10 to
                            // 15 with MarkIn 25 and MarkOut 30; the clip gets MarkIn 20 and ClipIn
                            // 15 - 10 = 5.
                            clip.MarkIn = prevClip.MarkIn;
                            track.RemoveClip(prevClip.Id);
                            clip.ClipIn = clip.ClipOut - (clip.MarkOut - clip.MarkIn);
                        }
                    }
                }
                else if (((FrameworkElement)sender).Name.Equals("RecordRightThumb"))
                {
                    Clip tmpClip = track.GetClip(indexTmp + 1);
                    // The right thumb mirrors the left one with the next clip: same type
                    // exclusions, same source track, and the same source clip at this clip's start
                    // and the neighbour's end.
                    if (!(tmpClip is TxClip) && !(tmpClip is TitleClip) && clip.SourceTrack != null && tmpClip.SourceTrack != null && clip.SourceTrack.Id == tmpClip.SourceTrack.Id)
                    {
                        Clip clipSource1 = clip.SourceTrack.GetClipAt(clip.ClipIn, false, true);
                        Clip clipSource2 = clip.SourceTrack.GetClipAt(tmpClip.ClipOut, true, true);
                        if (clipSource1 != null && clipSource2 != null && clipSource1.Id == clipSource2.Id)
                        {
                            // The merged clip takes the neighbour's MarkOut and its end grows to
                            // match the new mark span.
                            clip.MarkOut = tmpClip.MarkOut;
                            track.RemoveClip(tmpClip.Id);
                            clip.ClipOut = clip.ClipIn + (clip.MarkOut - clip.MarkIn);
                        }
                    }
                }
            }

            // Ends the seek session using the ruler's current value (bCurrent) and writes it back
            // to the ruler (bUpdate).
            Seek(clip, 0, SeekPhase.End, true, true);
            // Seek flags are cleared after the End seek, so decoders are released only once the
            // preview no longer uses them.
            ClearSeekSource(track);
            PreviewControl._previewControl.ReleaseSeekBackBitmap();
            clipModel.Refresh(clip);


            PreviewControl._previewControl.RefreshAllMainTrack();
            // Picture clips on source tracks have their own refresh.
            if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Picture && !clip.IsClipInRecordingTrack())
            {
                TimelineControl._timeLineControl.RefreshImageClip();
            }
            TimelineControl._timeLineControl.RefreshPipClip();



            // Every transition on the track re-applies its current duration with the second
            // argument false, so transitions next to trimmed clips are recalculated.
            for (int i = 0; i < track.GetClipCount(); i++)
            {
                Clip txClip = track.GetClip(i);
                if (txClip is TxClip)
                {
                    (txClip as TxClip).UpdateTxDuration(txClip.Duration, false);
                }
            }
        }

        /// <summary>
        /// Marks the clip at index as a seek source: left true makes it the seek-out side, false
        /// the seek-in side. A transition is not marked itself; its left or right linked clip is
        /// marked, and when that link is missing the search moves one index further outward.
        /// </summary>
        void MarkSeekClip(Track track, int index, bool left)
        {
            Clip clip = track.GetClip(index);
            if (clip == null)
                return;

            // The recursion ends at the first clip that is not a transition, or at an index with
            // no clip.
            if (clip is TxClip)
            {
                TxClip tx = clip as TxClip;
                if (left)
                {
                    // For the left side the transition's LeftClip becomes the seek-out clip.
                    if (tx.LeftClip != null)
                    {
                        tx.LeftClip.IsSeekClipOut = left;
                        tx.LeftClip.IsSeekClipIn = !left;
                    }
                    else
                    {
                        // Without a linked clip, the clip before the transition is tried instead.
                        MarkSeekClip(track, index - 1, left);
                    }
                }
                else
                {
                    if (tx.RightClip != null)
                    {
                        tx.RightClip.IsSeekClipOut = left;
                        tx.RightClip.IsSeekClipIn = !left;
                    }
                    else
                    {
                        MarkSeekClip(track, index + 1, left);
                    }
                }
            }
            else
            {
                // A normal clip gets the side flags directly.
                clip.IsSeekClipOut = left;
                clip.IsSeekClipIn = !left;
            }
        }

        /// <summary>
        /// Clip edit - the left end (ClipIn)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipTrimLeft_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Adjusts the clip's start (ClipIn) for each step of the left thumb drag. It mirrors
            // ClipTrimRight_DragDelta: a picture roll edit, snapping, a one-frame minimum and
            // neighbour rules picked by the hover flags, then MarkIn is derived from the new
            // length, MarkTime is shifted, and the preview seeks to the new start.
            _VisibleTimespan = TrackTreeControl._trackTreeControl.VisibleTimespan;
            _ActualWidth = TrackTreeControl._trackTreeControl.ActualWidth;
            ClipModel clipModel = (sender as Thumb).DataContext as ClipModel;
            if (clipModel == null)
                return;

            Track track = clipModel.ClipTrack;
            Clip clip = track.GetClip(-1, clipModel.ClipId);
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document document = DocumentManager.GetDocument(sequenceModel.DocID);
            if (clip == null)
            {
                return;
            }

            // The clip's index is taken by id; the neighbour checks use it.
            int clipIndex = track.GetClipIndex(clip.Id);
            Double deltaX = e.HorizontalChange;
            Double deltaTime = deltaX * _VisibleTimespan / _ActualWidth;
            // The old start is kept so MarkTime can be shifted by exactly the distance the start
            // moved.
            double clipInOld = clip.ClipIn;
            double editTime = 0;
            // On picture tracks the start can roll into the previous picture clip: both clips
            // share the new boundary.
            if (track.Type == Track.TrackType.Picture)
            {

                if (clipIndex > 0)
                {
                    int prevIndex = clipIndex-1;
                    Clip clipLeft = track.GetClip(prevIndex);
                    editTime = clip.ClipIn + deltaTime;
                    TrackModel trackModel = sequenceModel.TrackModels.Where(m => m.TrackId == track.Id).First();

                    // The roll applies only when the new start lies before the left clip's end and
                    // leaves the left clip at least one frame long; otherwise the normal path
                    // runs.
                    if (editTime < clipLeft.ClipOut && editTime - clipLeft.ClipIn >= 1 / CaptureManager.GetTimelineFrameRate())
                    {
                        clip.ClipIn = editTime;
                        // The trimmed clip's MarkOut is recomputed from MarkIn and the new length.
                        clip.MarkOut = clip.MarkIn + clip.ClipOut - clip.ClipIn;

                        // The left clip ends at the new boundary and its MarkOut shrinks or grows
                        // by the same amount; the track model is redrawn and the method returns.
                        clipLeft.ClipOut = editTime;
                        clipLeft.MarkOut = clipLeft.MarkIn + clipLeft.ClipOut - clipLeft.ClipIn;
                        trackModel.Refresh(track);
                        return;
                    }
                }
            }

            // The start never goes below 0.
            editTime = Math.Max(0, clip.ClipIn + deltaTime);
            // Same snapping as for the right edge, applied to the start: the nearest align point
            // within alignRange replaces editTime and deltaTime is recomputed from it.
            if (alignList.Count != 0 && alignRange != 0)
            {
                double temptime = editTime;
                double tempPreTime = 0;
                double tempNextTime = 0;

                for (int i = 0; i < alignList.Count; i++)
                {
                    if (temptime < alignList[i])
                    {
                        if (i == 0)
                        {
                            tempPreTime = Math.Max(0, alignList[i] - alignRange);
                            tempNextTime = alignList[i] + alignRange;
                            if (temptime < tempNextTime && temptime > tempPreTime)
                            {
                                editTime = alignList[i];
                                deltaTime = editTime - clip.ClipIn;
                            }
                        }
                        else
                        {
                            if (Math.Abs(alignList[i] - temptime) < Math.Abs(alignList[i - 1] - temptime))
                            {
                                tempPreTime = Math.Max(0, alignList[i] - alignRange);
                                tempNextTime = alignList[i] + alignRange;
                                if (temptime < tempNextTime && temptime > tempPreTime)
                                {
                                    editTime = alignList[i];
                                    deltaTime = editTime - clip.ClipIn;
                                }
                            }
                            else
                            {
                                tempPreTime = Math.Max(0, alignList[i - 1] - alignRange);
                                tempNextTime = alignList[i - 1] + alignRange;
                                if (temptime < tempNextTime && temptime > tempPreTime)
                                {
                                    editTime = alignList[i - 1];
                                    deltaTime = editTime - clip.ClipIn;
                                }
                            }
                        }
                        break;
                    }
                    else if (i == alignList.Count - 1)
                    {
                        tempPreTime = Math.Max(0, alignList[i] - alignRange);
                        tempNextTime = alignList[i] + alignRange;
                        if (temptime < tempNextTime && temptime > tempPreTime)
                        {
                            editTime = alignList[i];
                            deltaTime = editTime - clip.ClipIn;
                        }
                    }
                }
            }
            // The mark span must stay longer than one frame: at 25 fps, MarkIn 2 and MarkOut 3
            // with a step of +1 is cut to +0.96, leaving 0.04.
            if (clip.MarkIn + deltaTime >= clip.MarkOut - 1 / CaptureManager.GetTimelineFrameRate())
            {
                // Controls limits of this minimum time, must be greater than 1 frame
                deltaTime = clip.MarkOut - 1 / CaptureManager.GetTimelineFrameRate() - clip.MarkIn;
                // The start is recomputed from the clamped step and still kept at or above 0.
                editTime = Math.Max(0, clip.ClipIn + deltaTime);
            }

            // This local, not the field of the same name, records whether a transition left of the
            // clip was moved; it chooses the seek point at the end.
            bool IsClipRightNearTx = false;
            if (clipIndex > 0)
            {
                Clip clipLeft = track.GetClip(clipIndex - 1);

                // In two-clip seek mode the previous clip is the seek-out source and this clip the
                // seek-in source.
                if (IsSeekTwoClip)
                {
                    track.IsSeekTwoClip = true;
                    MarkSeekClip(track, clipIndex - 1, true);
                    clip.IsSeekClipIn = true;
                    clip.IsSeekClipOut = false;
                    clip.IsSeekTwoClipUseSource = true;
                }
                if (IsEditMultClip)
                {
                    // With a transition touching on the left in multi-clip mode, the transition
                    // slides with the start, keeping its length, and the clip before it gives up
                    // its tail.
                    if (clipLeft is TxClip && Math.Abs(clipLeft.ClipOut - clip.ClipIn) < 1e-8)
                    {
                        IsClipRightNearTx = true;
                    
                        double maxClipLen = clipLeft.MarkOut - clipLeft.MarkIn;
                        Clip clipLeftLeft = track.GetClip(clipIndex - 2);
                        // When dragging left, the transition may not come within one frame of the
                        // start of the clip before it.
                        if (clip.ClipIn - maxClipLen + deltaTime <= clipLeftLeft.ClipIn + 1 / CaptureManager.GetTimelineFrameRate() && deltaX < 0)
                        {
                            editTime = clipLeftLeft.ClipIn + 1 / CaptureManager.GetTimelineFrameRate() + maxClipLen;
                        }

                        // The limit is the ClipOut of the last clip on the transition's source
                        // track, or 2 * RangeEnd when it has no source track; the start is held so
                        // half the transition stays below it.
                        double minMarkIn = 2 * sequenceModel.RangeEnd;
                        if (clipLeft.SourceTrack != null)
                        {
                            minMarkIn = clipLeft.SourceTrack.GetClip(clipLeft.SourceTrack.GetClipCount() - 1).ClipOut;
                        }
                        if (clip.ClipIn - maxClipLen / 2 + deltaTime >= minMarkIn)
                        {
                            editTime = minMarkIn + maxClipLen / 2;
                        }
                        // Example: clip before 0 to 10, transition 10 to 11, clip 11 to 20; a step
                        // of -2 puts the transition at 8 to 9 and the clip before it ends at 8
                        // with MarkOut reduced by 2.
                        clipLeft.ClipOut = editTime;
                        clipLeft.ClipIn = clipLeft.ClipOut - maxClipLen;
                        TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
                        ClipModel leftClipModeTmp = trackModel.ClipModels.Where(c => c.ClipId == clipLeft.Id).First();
                        leftClipModeTmp.Refresh(clipLeft);
                        //seek_in
                        clipLeftLeft.ClipOut = clipLeft.ClipIn;
                        // MarkOut follows the new end of the clip before the transition, keeping
                        // its MarkIn fixed.
                        clipLeftLeft.MarkOut = clipLeftLeft.ClipOut - clipLeftLeft.ClipIn + clipLeftLeft.MarkIn;
                        ClipModel leftLeftClipModelTmp = trackModel.ClipModels.Where(c => c.ClipId == clipLeftLeft.Id).First();
                        leftLeftClipModelTmp.Refresh(clipLeftLeft);
                    }
                    else
                    {
                        // Prevents editing exceeding limit of next clip. if drag largen to the left
                        if (clip.ClipIn + deltaTime <= clipLeft.ClipIn + 1 / CaptureManager.GetTimelineFrameRate() && deltaX < 0)
                        {
                            // Rolling edit: when dragging left, the start stops one frame after
                            // the previous clip's start, keeping that clip at least one frame
                            // long.
                            editTime = clipLeft.ClipIn + 1 / CaptureManager.GetTimelineFrameRate();
                        }

                        // The previous clip's source-track end, or 2 * RangeEnd, caps how far
                        // right the shared boundary may go.
                        double minMarkIn = 2 * sequenceModel.RangeEnd;
                        if (clipLeft.SourceTrack != null)
                        {
                            minMarkIn = clipLeft.SourceTrack.GetClip(clipLeft.SourceTrack.GetClipCount() - 1).ClipOut;
                        }
                        // When the start would reach that cap, it is set to the cap.
                        if (clip.ClipIn + deltaTime >= minMarkIn)
                        {
                            editTime = minMarkIn;
                        }

                        // The previous clip's end follows the new start and its MarkOut moves with
                        // it; a clip 0 to 10 with MarkIn 5 rolled to 12 gets MarkOut 17.
                        if (clipLeft.ClipIn < editTime)
                        {
                            // Updates next clip position
                            clipLeft.ClipOut = editTime;
                            clipLeft.MarkOut = clipLeft.ClipOut - clipLeft.ClipIn + clipLeft.MarkIn;

                            TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
                            ClipModel leftClipModeTmp = trackModel.ClipModels.Where(c => c.ClipId == clipLeft.Id).First();
                            leftClipModeTmp.Refresh(clipLeft);
                        }
                    }
                }
                else
                {
                    // Outside multi-clip mode, a touching transition slides with the start when
                    // the hovered left thumb sat next to it, keeping its length.
                    if (clipLeft is TxClip && Math.Abs(clipLeft.ClipOut - clip.ClipIn) < 1e-8 && IsClipLeftNearTx)
                    {
                        IsClipRightNearTx = true;
                        //otherwise seek_out and seek_in use the same source
                        double maxClipLen = clipLeft.MarkOut - clipLeft.MarkIn;
                        int leftIndex = track.GetClipIndex(clipLeft.Id);
                        // The limit is the end of the clip before the transition, or 0 when the
                        // transition is the first clip.
                        double preClipOut = 0;
                        if (leftIndex > 0)
                        {
                            preClipOut = track.GetClip(leftIndex - 1).ClipOut;
                        }
                        // The transition may not overlap that clip, so the start is at least
                        // preClipOut plus the transition length.
                        if (clip.ClipIn + deltaTime - maxClipLen <= preClipOut)
                        {
                            editTime = preClipOut + maxClipLen;
                        }
                        // The clip before the transition is not trimmed in this mode.
                        clipLeft.ClipOut = editTime;
                        clipLeft.ClipIn = clipLeft.ClipOut - maxClipLen;
                        TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
                        ClipModel leftClipModeTmp = trackModel.ClipModels.Where(c => c.ClipId == clipLeft.Id).First();
                        leftClipModeTmp.Refresh(clipLeft);
                    }
                    else
                    {
                        // Prevents editing exceeding limit of next clip.
                        if (clip.ClipIn + deltaTime <= clipLeft.ClipOut && deltaX < 0)
                        {
                            // Otherwise the start stops at the previous clip's end when dragging
                            // left; moving right leaves a gap.
                            editTime = clipLeft.ClipOut;
                        }
                    }
                }
            }

            // MarkIn is derived from the unchanged MarkOut and the new length: MarkOut 30 with a
            // clip now 12 to 20 gives MarkIn 22.
            clip.ClipIn = editTime;
            clip.MarkIn = clip.MarkOut - (clip.ClipOut - clip.ClipIn);
            _isTrimmed = true;
            // A negative MarkIn means the start went further left than the source allows. Title,
            // picture, video and PIP tracks keep the new start and set MarkOut to the clip length;
            // other tracks keep MarkOut and push the start back. Example for an audio clip:
            // MarkOut 5, ClipOut 20 and a start dragged to 14 give MarkIn -1, so MarkIn becomes 0
            // and ClipIn 15.
            if (clip.MarkIn < 0)
            {
                clip.MarkIn = 0;
                if (track.Type == Track.TrackType.Title || track.Type == Track.TrackType.Picture || track.Type == Track.TrackType.Video || track.Type == Track.TrackType.PIP)
                {
                    clip.MarkOut = clip.ClipOut - clip.ClipIn;
                }
                else
                {
                    clip.ClipIn = clip.ClipOut - clip.MarkOut;
                }
            }

            // MarkTime moves opposite to the start: moving ClipIn from 10 to 12 lowers MarkTime by
            // 2.
            clip.MarkTime -= clip.ClipIn - clipInOld;

            clipModel.Refresh(clip);

            // Keeps in time consistency
            if (clip.IsClipInRecordingTrack())
            {
                // Recording-track clips preview the new start, or the middle of a moved transition
                // on the left, with the ruler following.
                double seekingTime = clip.ClipIn;
                if (IsClipRightNearTx)
                {
                    Clip tempClip = track.GetClip(clipIndex - 1);
                    seekingTime = (tempClip.ClipIn + tempClip.ClipOut) / 2;
                }
                Seek(clip, seekingTime, SeekPhase.Seek, false, true);
            }
            TimelineControl._timeLineControl.UpdateEditButtonState();
        }

        /// <summary>
        /// Drag out of track controls to generate a new transition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipMulti_DragOver(object sender, DragEventArgs e)
        {
            // Recording has been carried out on the record view is not allowed to add
            if (PreviewControl._previewControl.IsRecording && PreviewControl._previewControl.IsRecordView)
            {
                // Drops are refused while the record view is recording; otherwise the cursor shows
                // a copy, and the event is marked handled either way.
                e.Effects = DragDropEffects.None;
            }
            else
                e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void ClipMulti_Drop(object sender, DragEventArgs e)
        {
            // Creates a transition from a dragged transition item dropped on a clip. Only
            // TxItemModel data is accepted, and nothing happens while the record view is
            // recording.
            Border border = sender as Border;
            Point positionInBorder = e.GetPosition(border);
            TxItemModel draggedItem = null;
            if (PreviewControl._previewControl.IsRecording && PreviewControl._previewControl.IsRecordView)
            {
                return;
            }

            if (e.Data.GetDataPresent(typeof(TxItemModel)))
            {
                draggedItem = (TxItemModel)e.Data.GetData(typeof(TxItemModel));
            }
            else
                return;

            // The drop X is relative to the clip's border; adding ClipInLen, scaling by the tree's
            // time per pixel and adding the visible start gives a timeline time.
            Double x = positionInBorder.X;
            ClipModel clipModel = border.DataContext as ClipModel;

            //Determine if it should be put on the left or right end of the clip
            Double positionTime = (x + clipModel.ClipInLen) * TrackTreeControl._trackTreeControl.RelativeTimeOfLength +
                                  TrackTreeControl._trackTreeControl.VisibleStartTime;
            // left is true when the drop lies in the clip's later half, which CreateTxClip turns
            // into a transition at the clip's end. Example: clip 10 to 20 dropped at 17; 7 is
            // greater than 3, so left is true.
            Boolean left = false;
            if (positionTime - clipModel.ClipIn > clipModel.ClipOut - positionTime)
                left = true;
            else
                left = false;

            // The transition gets its own copy of the dragged item.
            TxItemModel transitionItem = new TxItemModel(draggedItem);
            // Drops show the length warning (needWarning true) and record an undo entry
            // (isRecording false).
            CreateTxClip(clipModel, transitionItem, left, true, false);

        }

        /// <summary>
        /// Runs on a worker thread started by ClickAddTx during recording. It blocks for waitTime
        /// seconds (1.5 gives 1500 ms), finds the clip containing currentTime in the track model,
        /// and asks the UI thread through the Dispatcher to create the transition at that clip's
        /// end without a warning or undo entry.
        /// </summary>
        public static void RecordingCreateTx(TxItemModel txItemModel, double currentTime,TrackModel trackModel, double waitTime)
        {
            //Pauses and wait for the transition clip to release
            //continue after the transition clip is created.
            Thread.Sleep((int)(waitTime * 1000));
            // The first model whose range contains the time is used; empty or Empty-type results
            // end the call without a transition.
            ClipModel clipModel = null;
            foreach (ClipModel model in trackModel.ClipModels)
            {
                if (model.ClipIn <= currentTime && model.ClipOut >= currentTime)
                {
                    clipModel = model;
                    break;
                }
            }
            if (clipModel == null || clipModel.ClipType == MultiCamCaptureEditor.Clip.ClipType.Empty)
            {
                return;
            }
            else
                _basicTrackControl.Dispatcher.BeginInvoke((Action)(() => _basicTrackControl.CreateTxClip(clipModel, txItemModel, true, false, true)));
        }

        /// <summary>
        /// Adds a transition at the playhead on the selected track when the transition button is
        /// enabled. Only video and PIP tracks qualify. A clip with ClipOutNeedUpdate set gets a
        /// transition at its start in the edit view, or in the record view is cut at the playhead
        /// and gets its transition later from a background task; any other clip gets it on the side
        /// of the clip half the playhead is in.
        /// </summary>
        public static void ClickAddTx(TxItemModel txItemModel)
        {
            if (!TimelineControl._timeLineControl.TransitionButton.IsEnabled)
                return;
            UInt64 trackId = TimelineControl._timeLineControl.SelectTrackId;
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            TrackModel trackModel = null;
            foreach (TrackModel model in sequenceModel.TrackModels)
            {
                if (model.TrackId == trackId)
                {
                    trackModel = model;
                    break;
                }
            }
            // The selected track's model is looked up by id; missing models and other track types
            // return.
            if (trackModel == null || (trackModel.TrackType != Track.TrackType.Video && trackModel.TrackType != Track.TrackType.PIP))
                return;
            ClipModel clipModel = null;
            double CurrentTime;
            // The playhead comes from the record ruler value or the edit (white) ruler value,
            // matching the current view.
            if (PreviewControl._previewControl.IsRecordView)
                CurrentTime = TimelineControl._timeLineControl.RulerSlider.CurrentValue;
            else
                CurrentTime = TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue;
            // While recording, the lookup time is moved back by 0.03 before searching for the
            // containing clip.
            if (PreviewControl._previewControl.IsRecordView && PreviewControl._previewControl.IsRecording)
                //Recording stops when the playhead is placed at the position of the transition to be created.
                CurrentTime -= 0.03;
            // The first clip model containing the time is taken; no clip or an Empty clip ends the
            // call.
            foreach (ClipModel model in trackModel.ClipModels)
            {
                if (model.ClipIn <= CurrentTime && model.ClipOut >= CurrentTime)
                {
                    clipModel = model;
                    break;
                }
            }
            if(clipModel == null)
                return;
            if(clipModel.ClipType == MultiCamCaptureEditor.Clip.ClipType.Empty)
                return;
            if (clipModel.RealClip.ClipOutNeedUpdate)
            {
                //Implemented on the edit view.
                if (!PreviewControl._previewControl.IsRecordView)
                {
                    // In the edit view the transition goes at the clip's start (isLeft false),
                    // since CreateTxClip refuses isLeft for such clips.
                    _basicTrackControl.CreateTxClip(clipModel, txItemModel, false);
                }
                else
                {
                    //Cuts and splits at the current position
                    Document document = DocumentManager.GetDocument(DocumentManager.GetLatestDocuemntID());
                    // The track comes from the latest document rather than the sequence model's
                    // document.
                    Track sourceTrack = document.Sequence.GetTrack(trackModel.TrackId);
                    // The clip is cut at the playhead, then the clip containing the playhead is
                    // looked up again because the cut changed the models.
                    TimelineControl._timeLineControl.CutClip(CurrentTime, sourceTrack, false);

                    foreach (ClipModel model in trackModel.ClipModels)
                    {
                        if (model.ClipIn <= CurrentTime && model.ClipOut >= CurrentTime)
                        {
                            clipModel = model;
                            break;
                        }
                    }

                    // The worker waits one default transition duration before creating the
                    // transition, so the clip that follows the cut has had that long to grow.
                    double defaultDuration = CaptureManager.GetProjectSetting().transitionDuration;
                    //Pauses, waits for the transition clip to be created,and sets an asynchronous task when recording.
                    Task.Run(() => RecordingCreateTx(txItemModel, CurrentTime, trackModel, defaultDuration));
                }
            }
            else
            {
                // The playhead's distance to each end chooses the side: in a clip 10 to 20 at 16,
                // 6 is greater than 4, so the transition goes at the end.
                if (CurrentTime - clipModel.ClipIn > clipModel.ClipOut - CurrentTime)
                    _basicTrackControl.CreateTxClip(clipModel, txItemModel, true);
                else
                    _basicTrackControl.CreateTxClip(clipModel, txItemModel, false);
            }
        }

        /// <summary>
        /// Drag out of track controls to generate a new transition
        /// </summary>
        /// <param name="model"></param>
        /// <param name="isLeft"></param>
        private void CreateTxClip(ClipModel model, TxItemModel txModel, bool isLeft, bool needWarning = true, bool isRecording = false)
        {
            //If the clip being dragged is still being opened async,it can't be transitioned together
            if ((isLeft && model.RealClip.ClipOutNeedUpdate))
            {
                return;
            }

            // Builds a transition next to the given clip. isLeft true puts it after the clip
            // (clip, transition, next clip); false puts it before. The clip and any touching
            // neighbour each give up part of their length to make room, the clips and the
            // transition are linked both ways, and a snapshot taken here becomes an undo entry
            // unless isRecording is set.
            BaseUndoRedoItem undoRedoItem = new BaseUndoRedoItem();
            undoRedoItem.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);

            // The transition's timeline range, filled by whichever branch runs below.
            double ClipIn, ClipOut;

            // Default length from the project setting; a touching pair gives up half of it from
            // each side.
            double defaultDuration = CaptureManager.GetProjectSetting().transitionDuration;

            // The clip under the drop or playhead; adjacentClip becomes the clip that touches it
            // on the chosen side.
            Clip newClip = model.RealClip;
            Clip adjacentClip = null;
            Track track = model.ClipTrack;
            TxClip txClip = new TxClip();

            //newClip and adjacentClip are the left clip and the right clip of the transition
            //new clip is to be modified with adjacvent clip closed
            TxViewControl.LastItemModel = new TxItemModel(txModel);
            // Dropping on an existing transition only changes its style and returns.
            if (newClip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)//double-clicking on the transition directly to modify the transition type
            {
                ((TxClip)newClip).TxItem = txModel;
                // A recording session never adds an undo entry for the restyle.
                if (!isRecording)
                    HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem);
                return;
            }
            //when dragging the edge of a recording clip, another clip is automatically attached to it
            //while isLeft is true, dragging the left end of newClip, newClip->txClip->adjacentClip, other wise reverse
            //when double-clicking on a transition to modify it,they are the transition's left clip and right clip 
            if (isLeft)
            {
                // After the clip: the first clip starting at or after its end. Before it: the last
                // clip ending before its start.
                adjacentClip = track.NextClipFrom(newClip.ClipOut);
            }
            else
            {
                // A zero-length clip on either side blocks the transition altogether.
                adjacentClip = track.LastClipBefore(newClip.ClipIn);
            }
            //The adjacent clip or the current clip has a duration of 0
            if ((adjacentClip != null && adjacentClip.Duration == 0) || newClip.Duration == 0)
            {
                //unable to add a transition
                return;
            }

            // The new transition is linked to the clip on its left before the neighbour case is
            // decided.
            if (isLeft)
            {
                txClip.LeftClip = newClip;
                newClip.RightTxClip = txClip;
                // Times are compared after scaling by 1e7 and truncating to ulong, so differences
                // below 1e-7 count as touching: 10.00000001 and 10.00000004 both become 100000000.
                if (adjacentClip == null || (ulong)(newClip.ClipOut * 1e7) != (ulong)(adjacentClip.ClipIn * 1e7))
                {
                    //none adjacentClip, the transition is put at the edge of the left clip
                    txClip.RightClip = null;
                    // Without a touching neighbour the transition is cut from the clip's tail with
                    // the default length, or the whole clip when shorter. Example: clip 0 to 10
                    // with default 1 gives a transition 9 to 10 and the clip ends at 9; a clip 0
                    // to 0.6 becomes a transition 0 to 0.6 and the clip ends at 0.
                    ClipOut = newClip.ClipOut;
                    //At the default or shorter duration.
                    if (newClip.ClipOut - newClip.ClipIn < defaultDuration)
                        ClipIn = newClip.ClipIn;
                    else
                        ClipIn = ClipOut - defaultDuration;
                    // ClipOut and MarkOut shrink by the transition length together, keeping the
                    // mark span equal to the clip length.
                    newClip.ClipOut -= ClipOut - ClipIn;
                    newClip.MarkOut -= ClipOut - ClipIn;
                }
                else
                {                
                    // A touching transition just takes the new style, with no undo entry and no
                    // refresh; the clip stays linked to it, not to the unused new transition.
                    if (adjacentClip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
                    {
                        ((TxClip)adjacentClip).TxItem = txModel;
                        newClip.RightTxClip = adjacentClip;
                        return;
                    }
                    // Each side gives up half the default, or less when a clip is shorter.
                    // Example: default 1, clip 3 long, neighbour 0.3 long; half is 0.5, the
                    // neighbour limits it to 0.3, so the clip ends 0.3 earlier, the neighbour
                    // starts 0.3 later and the transition spans 0.6.
                    double durationTmp;
					
                    // Takes shortest time.
                    if (newClip.ClipOut - newClip.ClipIn < defaultDuration / 2)
                        durationTmp = newClip.ClipOut - newClip.ClipIn;
					else
                        durationTmp = defaultDuration / 2;
					
                    // The neighbour's length caps the amount too, so neither clip is cut below
                    // zero length.
                    if (adjacentClip.ClipOut - adjacentClip.ClipIn < durationTmp)
                        durationTmp = adjacentClip.ClipOut - adjacentClip.ClipIn;
					
                    // The clip's end and MarkOut move back by the same amount, and the neighbour's
                    // start and MarkIn move forward by it.
                    newClip.ClipOut = newClip.ClipOut - durationTmp;
                    newClip.MarkOut = newClip.MarkOut - durationTmp;
                    adjacentClip.ClipIn = adjacentClip.ClipIn + durationTmp;
                    adjacentClip.MarkIn = adjacentClip.MarkIn + durationTmp;
                    // The transition fills the gap just opened between the two clips.
                    ClipIn = newClip.ClipOut;
                    ClipOut = adjacentClip.ClipIn;
                    // The neighbour and the transition are linked both ways.
                    txClip.RightClip = adjacentClip;
                    adjacentClip.LeftTxClip = txClip;
                }
            }
            else
            {
                // Mirror case: the transition sits before the clip and is linked as the clip's
                // LeftTxClip.
                txClip.RightClip = newClip;
                newClip.LeftTxClip = txClip;
                // Same 1e-7 touching test, with the neighbour's end against the clip's start.
                if (adjacentClip == null || (ulong)(adjacentClip.ClipOut * 1e7) != (ulong)(newClip.ClipIn * 1e7))
                {
                    //none adjacentClip, the transition is put at the edge of the right clip
                    ClipIn = newClip.ClipIn;
                    txClip.LeftClip = null;
                    //At the default or shorter duration.
                    if (newClip.ClipOut - newClip.ClipIn < defaultDuration)
                        ClipOut = newClip.ClipOut;
                    else
                        ClipOut = ClipIn + defaultDuration;
                    // Without a touching neighbour the transition is cut from the clip's head;
                    // ClipIn and MarkIn both move forward by its length.
                    newClip.ClipIn += ClipOut - ClipIn;
                    newClip.MarkIn += ClipOut - ClipIn;
                }
                else
                {
                    // An existing transition touching the clip's start is restyled and reused, and
                    // the method returns.
                    if(adjacentClip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
                    {
                        ((TxClip)adjacentClip).TxItem = txModel;
                        newClip.LeftTxClip = adjacentClip;
                        return;
                    }
                    // Same halving and capping as the other side, applied to the neighbour's tail
                    // and the clip's head.
                    double durationTmp;
					
                    // Takes shortest time.
                    if (newClip.ClipOut - newClip.ClipIn < defaultDuration / 2)
                        durationTmp = newClip.ClipOut - newClip.ClipIn;
                    else
                        durationTmp = defaultDuration / 2;
					
                    if (adjacentClip.ClipOut - adjacentClip.ClipIn < durationTmp)
                        durationTmp = adjacentClip.ClipOut - adjacentClip.ClipIn;
					
                    // The neighbour's end and MarkOut move back, and the clip's start and MarkIn
                    // move forward, by the same amount.
                    adjacentClip.ClipOut = adjacentClip.ClipOut - durationTmp;
                    adjacentClip.MarkOut = adjacentClip.MarkOut - durationTmp;
                    newClip.ClipIn = newClip.ClipIn + durationTmp;
                    newClip.MarkIn = newClip.MarkIn + durationTmp;
                    // The transition spans the gap between the two, and is linked as the
                    // neighbour's RightTxClip.
                    ClipIn = adjacentClip.ClipOut;
                    ClipOut = newClip.ClipIn;
                    txClip.LeftClip = adjacentClip;
                    adjacentClip.RightTxClip = txClip;
                }
            }
            // The transition's marks run from 0 to its length and it has no source track.
            txClip.ClipIn = ClipIn;
            txClip.ClipOut = ClipOut;
            txClip.Type = MultiCamCaptureEditor.Clip.ClipType.Transition;
            txClip.MarkIn = 0;
            txClip.MarkOut = ClipOut - ClipIn;
            txClip.TxItem = txModel;
            txClip.ClipTrack = track;
            txClip.SourceTrack = null;
            // When the transition came out shorter than the default by more than 1e-7 and warnings
            // are wanted, a modal message is shown before the transition is added.
            if ( defaultDuration - (ClipOut - ClipIn) > 1e-7&needWarning)
            {
                SaveSuccess ssw = new SaveSuccess();
                ssw.Text = StringTranslator.GetString("TransitionLengthWarning");
                ssw.ShowDialog();
            }
            // The transition is added only after both neighbours are trimmed, so it drops into a
            // free gap.
            track.AddClip(txClip, true);
            // Recording-time transitions skip the undo entry.
            if (!isRecording)
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem);
            // The track model is redrawn after the clip list changes.
            TrackModel trackModelTmp = ((TimelineControl._timeLineControl.DataContext as SequenceModel).TrackModels).Single(item => item.TrackId == model.ClipTrack.Id);
            trackModelTmp.Refresh(model.ClipTrack);
        }

        private void TimeLineCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Builds the right-click menu for an empty spot on a track: remove all, delete track
            // and add file, each shown or enabled by track type and recording state. The menu
            // closes as soon as it loses focus (StaysOpen false).
            ContextMenu contextMenuNewGroup = new ContextMenu();
            Grid grid = sender as Grid;
            Double positionX = e.GetPosition(grid).X;
            TrackModel trackModel = grid.DataContext as TrackModel;
            Track.TrackType trackType = trackModel.TrackType;
            // Picks the wording of the menu texts: multicam, PIP, title and keystroke tracks use
            // the "Remove" keys, others the "Delete" keys.
            bool deleteAllContextMenu = trackType != Track.TrackType.MultiCam &&
               trackType != Track.TrackType.PIP &&
               trackType != Track.TrackType.Title &&
               trackType != Track.TrackType.Keystroke;
            // The multi-selection is cancelled before the menu opens.
            TimelineControl._timeLineControl.CancelSelectClipListState();
            MenuItem removeAll = new MenuItem() { Header = deleteAllContextMenu ? StringTranslator.GetString("DeleteAllContextMenu") : StringTranslator.GetString("RemoveAllContextMenu") };
            removeAll.Click += new RoutedEventHandler(RemovaAll_click);
            removeAll.DataContext = trackModel;
            // Remove all is disabled while recording and when the track has no clips.
            removeAll.IsEnabled = !(PreviewControl._previewControl.IsRecording) && trackModel.ClipModels.Count != 0;
            contextMenuNewGroup.Items.Add(removeAll);

            // Unknown, title, multicam and keystroke tracks cannot be deleted from this menu.
            if (trackType != Track.TrackType.Unknown &&
               trackType != Track.TrackType.Title &&
               trackType != Track.TrackType.MultiCam &&
               trackType != Track.TrackType.Keystroke)
            {
                MenuItem deleteTrack = new MenuItem() { Header = deleteAllContextMenu? StringTranslator.GetString("DeleteTrackContextMenu") : StringTranslator.GetString("RemoveTrackContextMenu") };
                deleteTrack.Click += new RoutedEventHandler(DeleteTrackAsync);
                deleteTrack.DataContext = grid.DataContext as TrackModel;
                deleteTrack.IsEnabled = !(PreviewControl._previewControl.IsRecording);
                contextMenuNewGroup.Items.Add(deleteTrack);
            }
            // Only video, audio and picture tracks can take files, matching the branches in
            // AddFileAction.
            if (trackType == Track.TrackType.Video ||
                trackType == Track.TrackType.Audio ||
                trackType == Track.TrackType.Picture)
            {
                MenuItem addFile = new MenuItem() { Header = StringTranslator.GetString("Add File_Tips") };
                addFile.DataContext = grid.DataContext as TrackModel;
                addFile.Click += new RoutedEventHandler(AddFile_click);
                contextMenuNewGroup.Items.Add(addFile);
            }
            contextMenuNewGroup.StaysOpen = false;

            contextMenuNewGroup.Placement = PlacementMode.Mouse;
            contextMenuNewGroup.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Modify mouse signals,indicating that you can drag clips
        /// </summary>
        private void ClipTrim_MouseEnter(object sender, MouseEventArgs e)
        {
            // On hovering a trim thumb, shows the resize cursor, records the neighbour bounds and
            // sets the mode flags the trim handlers read. For the left thumb the previous clip is
            // examined, for the right thumb the next one; a hover with no neighbour on the thumb's
            // side only clears IsEditMultClip.
            Mouse.OverrideCursor = Cursors.SizeWE;
            ClipModel clipModel = (sender as Thumb).DataContext as ClipModel;
            Track track = clipModel.ClipTrack;
            Clip clip = track.GetClip(-1, clipModel.ClipId);
            // The track's model list is taken from TrackGrid's DataContext and indexed with the
            // clip's track index, so both lists must be in the same order.
            ObservableCollection<ClipModel> clipModelList = ((TrackGrid.DataContext as TrackModel).ClipModels);
            // The clip index is found from the clip's start.
            int clipIndex = track.GetClipIndexAt(clip.ClipIn, false);
            _clipChooseclipInMin = 0;
            _clipChooseclipOutMax = Double.MaxValue;
            if (clipIndex != 0)
            {
                _clipChooseclipInMin = clipModelList[clipIndex - 1].ClipOut;
            }
            if (clipIndex != clipModelList.Count - 1)
            {
                _clipChooseclipOutMax = clipModelList[clipIndex + 1].ClipIn;
            }

            // The thumbs are told apart by their element names.
            if (((FrameworkElement)sender).Name.Equals("RecordLeftThumb") && clipIndex > 0)
            {
                Clip clipTmp1 = track.GetClip(clipIndex - 1);
                // Any hovered thumb with a neighbour on its side turns on two-clip seek mode.
                IsSeekTwoClip = true;
                // The two clips share the boundary when their edges are within 1e-7.
                IsSeekTwoClipUseSource = Math.Abs(clip.ClipIn - clipTmp1.ClipOut)<1e-7;
                // A transition neighbour sets the near flag when it touches, and multi-clip mode
                // only when the transition also touches the clip on its far side.
                if (clipTmp1 is TxClip)
                {
                    IsClipLeftNearTx = Math.Abs(clip.ClipIn - clipTmp1.ClipOut)<1e-7;
                    int tmpIndex = track.GetClipIndexAt(clipTmp1.ClipIn, false);
                    if (tmpIndex > 0)
                    {
                        Clip clipTmp2 = track.GetClip(tmpIndex - 1);
                        if (Math.Abs(clipTmp1.ClipIn - clipTmp2.ClipOut) < 1e-7 && Math.Abs(clip.ClipIn - clipTmp1.ClipOut)<1e-7)
                        {
                            IsEditMultClip = true;
                        }
                        else
                        {
                            IsEditMultClip = false;
                        }
                    }
                    else
                    {
                        IsEditMultClip = false;
                    }
                }
                else
                {
                    // A plain neighbour enables multi-clip mode only on recording tracks and only
                    // when the two clips touch.
                    if (clip.IsClipInRecordingTrack() && Math.Abs(clip.ClipIn - clipTmp1.ClipOut)<1e-7)
                    {
                        IsEditMultClip = true;
                    }
                    else
                        IsEditMultClip = false;
                }
            }
            else if (((FrameworkElement)sender).Name.Equals("RecordRightThumb") && clipIndex < clipModelList.Count - 1)
            {
                // Mirror of the left thumb with the next clip and the clip after it.
                Clip clipTmp1 = track.GetClip(clipIndex + 1);
                IsSeekTwoClip = true;
                IsSeekTwoClipUseSource = Math.Abs(clip.ClipOut - clipTmp1.ClipIn)<1e-7;
                if (clipTmp1 is TxClip)
                {
                    IsClipRightNearTx = Math.Abs(clip.ClipOut - clipTmp1.ClipIn)<1e-7;
                    int tmpIndex = track.GetClipIndexAt(clipTmp1.ClipIn, false);
                    if (tmpIndex != track.GetClipCount() - 1)
                    {
                        Clip clipTmp2 = track.GetClip(tmpIndex + 1);
                        if (Math.Abs(clipTmp1.ClipOut - clipTmp2.ClipIn) < 1e-7 && Math.Abs(clip.ClipOut - clipTmp1.ClipIn)<1e-7)
                        {
                            IsEditMultClip = true;
                        }
                        else
                        {
                            IsEditMultClip = false;
                        }
                    }
                    else
                    {
                        IsEditMultClip = false;
                    }
                }
                else
                {
                    if (clip.IsClipInRecordingTrack() && Math.Abs(clip.ClipOut - clipTmp1.ClipIn)<1e-7)
                    {
                        IsEditMultClip = true;
                    }
                    else
                        IsEditMultClip = false;
                }
            }
            else
            {
                // Hovering without a usable neighbour leaves the thumb in plain trim mode.
                IsEditMultClip = false;
            }
        }

        private void ClipTrim_MouseLeave(object sender, MouseEventArgs e)
        {
            // The cursor override from MouseEnter is removed.
            Mouse.OverrideCursor = null;
        }

        /// <summary> 
        /// Responds to the clip in the selected status of mouse movement
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipSelect_MouseMove(object sender, MouseEventArgs e)
        {
            //click to make the clip selected, select the entire track to make the shift array width change,
            //This time the drag will be inaccurate, so you need to recalculate the value of the shift array width
            e.Handled = true;
            // Moves the dragged clip, or all clips in the multi-selection, while the button is
            // held. The pointer's offset from the press point is converted to time and always
            // added to the start positions recorded on press; a group is clamped to its
            // precomputed free range, a single clip stops against its neighbours or at 0.
            Border border = (Border)sender;
            // Moves only count after a button-down handler set _isDragging.
            if (_isDragging == true && border != null)
            {
                // Positions are measured against the main window so the offset does not depend on
                // the border moving under the pointer.
                Point currentPoint = e.GetPosition(MainWindow._mainWindow);
                Double deltaX = currentPoint.X - _clickPosition.X;

                _VisibleTimespan = TrackTreeControl._trackTreeControl.VisibleTimespan;
                _ActualWidth = TrackTreeControl._trackTreeControl.ActualWidth;
                int docID = MainWindow._mainWindow.DocId;
                Document document = DocumentManager.GetDocument(docID);
                ClipModel model = border.DataContext as ClipModel;
                if (model == null)
                    return;

                // After a previous step released capture, the border recaptures the mouse on this
                // step.
                if (_bCaptureMouse == true)
                {
                    _bCaptureMouse = false;
                    border.CaptureMouse();
                }
                
                Document doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
                // Calculates deltaTime.
                Double deltaTime = deltaX * _VisibleTimespan / _ActualWidth;
                // The clip is looked up by id from the model's track.
                Clip clip = model.ClipTrack.GetClip(-1, model.ClipId);
                // Snapping works on the proposed start, _startClipIn plus the offset; within
                // alignRange of an align point the offset is replaced so the start lands exactly
                // on it.
                if (alignList.Count != 0 && alignRange != 0)
                {
                    double temptime = deltaTime + _startClipIn;
                    double tempPreTime = 0;
                    double tempNextTime = 0;

                    for (int i = 0; i < alignList.Count; i++)
                    {
                        if (temptime < alignList[i])
                        {
                            if (i == 0)
                            {
                                tempPreTime = Math.Max(0, alignList[i] - alignRange);
                                tempNextTime = alignList[i] + alignRange;
                                if (temptime < tempNextTime && temptime > tempPreTime)
                                {
                                    deltaTime = alignList[i] - _startClipIn;
                                }
                            }
                            else
                            {
                                if (Math.Abs(alignList[i] - temptime) < Math.Abs(alignList[i - 1] - temptime))
                                {
                                    tempPreTime = Math.Max(0, alignList[i] - alignRange);
                                    tempNextTime = alignList[i] + alignRange;
                                    if (temptime < tempNextTime && temptime > tempPreTime)
                                    {
                                        deltaTime = alignList[i] - _startClipIn;
                                    }
                                }
                                else
                                {
                                    tempPreTime = Math.Max(0, alignList[i - 1] - alignRange);
                                    tempNextTime = alignList[i - 1] + alignRange;
                                    if (temptime < tempNextTime && temptime > tempPreTime)
                                    {
                                        deltaTime = alignList[i - 1] - _startClipIn;
                                    }
                                }
                            }
                            break;
                        }
                        else if (i == alignList.Count - 1)
                        {
                            tempPreTime = Math.Max(0, alignList[i] - alignRange);
                            tempNextTime = alignList[i] + alignRange;
                            if (temptime < tempNextTime && temptime > tempPreTime)
                            {
                                deltaTime = alignList[i] - _startClipIn;
                            }
                            // Unlike the trim handlers, the last-point check also breaks out of
                            // the loop.
                            break;
                        }
                    }
                }

                // Moves all clips in the selected list.
                if (doc.Sequence.ClipSeletedList.Count != 0)
                {
                    // When the group has no room on either side it does not move at all.
                    if (_clipInCanMoveOffest == 0 && _clipOutCanMoveOffest == 0)
                    {
                        return;
                    }

                    // The offset is clamped to the group's free range: with 3 free on the right
                    // and 2 on the left, +5 becomes +3 and -4 becomes -2.
                    if (deltaTime > _clipOutCanMoveOffest)
                    {
                        deltaTime = _clipOutCanMoveOffest;
                    }
                    else if (deltaTime + _clipInCanMoveOffest < 0)
                    {
                        deltaTime = -_clipInCanMoveOffest;
                    }

                    // Each selected clip moves by the same offset from its own recorded start, so
                    // the group keeps its spacing.
                    for (int i = 0; i < doc.Sequence.ClipSeletedList.Count; i++)
                    {
                        Clip _clip = doc.Sequence.ClipSeletedList[i];
                        // Entries must have been recorded in the same order as ClipSeletedList.
                        StartClipInAndOut startClipInAndOut = _startClipInAndOuts[i];
                        _clip.ClipIn = startClipInAndOut.startIn + deltaTime;
                        _clip.ClipOut = startClipInAndOut.startOut + deltaTime;

                        SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;

                        TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == _clip.ClipTrack.Id).First();
                        ClipModel clipModelTmp = trackModel.ClipModels.Where(c => c.ClipId == _clip.Id).First();
                        clipModelTmp.Refresh(_clip);
                    }
                    // Marks the gesture as a drag so button up pushes undo and refreshes instead
                    // of treating it as a click.
                    _isDragged = true;
                }
                else
                {
                    Track clipTrack = model.ClipTrack;
                    int clipIndex = clipTrack.GetClipIndex(clip.Id);
                    int trackIndex = document.Sequence.GetTrackIndex(clipTrack.Id);

                    // A single clip's proposed range is its recorded start plus the offset.
                    Double clipIn = _startClipIn + deltaTime;
                    Double clipOut = _startClipOut + deltaTime;
                    bool bUpdateBefore = false;
                    // A step without horizontal movement changes nothing and does not count as a
                    // drag.
                    if (deltaX == 0)
                        return;
                    _isDragged = true;
                    // restores next clip position
                    if (deltaX > 0)
                    {
                        // Moving right, a clip that reaches the next clip stops flush against it.
                        // Example: clip 0 to 5, next clip 7 to 10, offset +3; the end 8 passes 7,
                        // the gap is 2, and the clip becomes 2 to 7.
                        bool change = true;
                        if (clipIndex != clipTrack.GetClipCount() - 1)
                        {
                            Clip clipRight = clipTrack.GetClip(clipIndex + 1);
                            if (clipOut >= clipRight.ClipIn)
                            {
                                // change is false when the clip already touches its neighbour,
                                // which keeps the transition below untouched.
                                double delta = clipRight.ClipIn - clip.ClipOut;
                                change = (delta != 0);
                                clipOut = clipRight.ClipIn;
                                clipIn = clip.ClipIn + delta;
                            }
                        }

                        // Moving right away from a transition on the left collapses that
                        // transition to zero duration.
                        if (clipIndex > 0 && change)
                        {
                            if (clip.LeftTxClip != null)
                            {
                                (clip.LeftTxClip as TxClip).UpdateTxDuration(0, false);
                                // Any change UpdateTxDuration made to the clip's start is taken
                                // off clipIn and becomes the new _startClipIn, so later steps keep
                                // working from the adjusted start.
                                clipIn -= _startClipIn - clip.ClipIn;
                                _startClipIn = clip.ClipIn;
                                bUpdateBefore = true;
                            }
                        }
                    }
                    else
                    {

                        // Updates previous clip position
                        bool change = true;
                        // Moving left, a clip that reaches the previous clip stops flush against
                        // its end, with change false when they already touch.
                        if (clipIndex > 0)
                        {
                            Clip clipLeft = clipTrack.GetClip(clipIndex - 1);
                            if (clipIn <= clipLeft.ClipOut)
                            {
                                double delta = clipLeft.ClipOut - clip.ClipIn;
                                change = (delta != 0);
                                clipIn = clipLeft.ClipOut;
                                clipOut = clip.ClipOut + delta;
                            }
                        }
                        else
                        {
                            // The first clip stops at 0 and keeps its length: a proposed start of
                            // -1.5 adds 1.5 to the end and sets the start to 0.
                            if (clipIn < 0)
                            {
                                change = (clip.ClipIn != 0);
                                clipOut -= clipIn;
                                clipIn = 0;
                            }
                        }

                        // Moving left away from a transition on the right collapses it, and the
                        // difference between the clip's end and _startClipOut is added to clipOut
                        // before _startClipOut is reset to the clip's end.
                        int count = clipTrack.GetClipCount();
                        if (count > 1 && change)
                        {
                            if (clipIndex + 1 < count)
                            {
                                if (clip.RightTxClip != null)
                                {
                                    (clip.RightTxClip as TxClip).UpdateTxDuration(0, false);
                                    clipOut += clip.ClipOut - _startClipOut;
                                    _startClipOut = clip.ClipOut;
                                    bUpdateBefore = true;

                                }
                            }
                        }
                    }
                    // The new range is written only after all the checks above.
                    clip.ClipIn = clipIn;
                    clip.ClipOut = clipOut;

                    // For recording-track clips the playhead follows the clip's start: the record
                    // playhead when the record view is not recording, the edit playhead in the
                    // edit view.
                    if (clip.IsClipInRecordingTrack())
                    {
                        if (PreviewControl._previewControl.IsRecordView && !PreviewControl._previewControl.IsRecording)
                        {
                            (TimelineControl._timeLineControl.DataContext as SequenceModel).CurrentTime = clip.ClipIn;
                        }
                        else if (!PreviewControl._previewControl.IsRecordView)
                        {
                            (TimelineControl._timeLineControl.DataContext as SequenceModel).WhiteCurrentTime = clip.ClipIn;
                        }
                    }

                    // When a transition was collapsed, the model is not refreshed on this step;
                    // capture is released and flagged so the next step recaptures it.
                    if (bUpdateBefore)
                    {
                        _bCaptureMouse = true;
                        border.ReleaseMouseCapture();
                    }
                    else
                    {
                        model.Refresh(clip);
                    }
                }

                // The preview seeks to the ruler's current value without moving the ruler.
                Seek(clip, 0, SeekPhase.Seek, true, false);
                TimelineControl._timeLineControl.UpdateEditButtonState();
            }
        }

        /// <summary>
        /// Responds to the clip in the selected status of mouse lift
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipSelect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Finishes a click or drag on a clip. A plain click on a video or PIP track seeks the
            // preview to the clip's first frame and scrolls it into view; a drag whose clip moved
            // pushes the undo snapshot taken on press. Either way the drag state is reset and
            // capture released. Touch up reaches this method with a null event argument, which it
            // does not read.
            Border border = sender as Border;
            ClipModel clip = border.DataContext as ClipModel;

            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            // AlignCurrentTime is set to -1 on every release.
            sequenceModel.AlignCurrentTime = -1;
            if (clip == null)
                return;            

            // No move event changed anything, so the release is treated as a click.
            if (_isDragged == false)
            {
                // Is selected.
                if ((TrackGrid.DataContext as TrackModel).TrackType == Track.TrackType.Video || (TrackGrid.DataContext as TrackModel).TrackType == Track.TrackType.PIP)
                {
                    // The seek lands one frame after the start: at 30 fps a clip starting at 5 is
                    // shown at 5.0333, while the playhead is set to exactly 5.
                    double seek_time = 1 / CaptureManager.GetTimelineFrameRate();
                    // Seeks the first frame of clip
                    PreviewControl._previewControl.UpdateTimeCode(clip.ClipIn + seek_time, false, true);
                    // The record preview is only moved when it is not recording; the edit preview
                    // always is.
                    if (PreviewControl._previewControl.IsRecordView && !PreviewControl._previewControl.IsRecording)
                    {
                        PreviewControl._previewControl.Seek(clip.ClipIn + seek_time, ViewType.Record, false);
                        sequenceModel.CurrentTime = clip.ClipIn;
                    }
                    else if (!PreviewControl._previewControl.IsRecordView)
                    {
                        PreviewControl._previewControl.Seek(clip.ClipIn + seek_time, ViewType.Edit, false);
                        sequenceModel.WhiteCurrentTime = clip.ClipIn;
                    }

                    // A clip starting left of the visible area scrolls it so the clip starts in
                    // the middle of the span: a start of 12 with a span of 10 gives a visible
                    // start of 7, never below 0.
                    if (sequenceModel.VisibleStartTime > clip.ClipIn)
                    {
                        sequenceModel.VisibleStartTime = Math.Max(0, clip.ClipIn - sequenceModel.VisibleTimespan / 2);
                    }
                }
            }
            else
            {
                // Is dragged.
                if ((_startClipIn != clip.ClipIn) || (_startClipOut != clip.ClipOut))
                {
                    // Only a single-clip drag whose range differs from the recorded start pushes
                    // the snapshot taken on press.
                    HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem);
                    PreviewControl._previewControl.RefreshAllMainTrack();
                }
            }
            // After any drag, a timeline shorter than its content grows to the content length plus
            // half a span and scrolls to its end: content 100 with a span of 20 gives a range end
            // of 110 and a visible start of 90.
            if (_isDragged)
            {
                double document_longtest = sequenceModel.GetLargestTrackLen();
                if (sequenceModel.RangeEnd < document_longtest)
                {
                    sequenceModel.RangeEnd = document_longtest + sequenceModel.VisibleTimespan / 2;
                    sequenceModel.VisibleStartTime = sequenceModel.RangeEnd - sequenceModel.VisibleTimespan;
                }
                // The clip is looked up again by id because the drag may have replaced it in the
                // track.
                Clip clipTmp = clip.ClipTrack.GetClip(-1, clip.ClipId);
                // The seek session started by the move handler is closed without moving the ruler.
                Seek(clipTmp, 0, SeekPhase.End, true, false);
                if (clipTmp != null && clipTmp.Type == MultiCamCaptureEditor.Clip.ClipType.Picture && !clipTmp.IsClipInRecordingTrack())
                {
                    TimelineControl._timeLineControl.RefreshImageClip();
                }
                TimelineControl._timeLineControl.RefreshPipClip();

            }

            // Drag state and recorded group starts are reset for the next press.
            _isDragging = false;
            _startClipInAndOuts.Clear();
            Border t_border = sender as Border;
            t_border.ReleaseMouseCapture();
            TimelineControl._timeLineControl.UpdateEditButtonState();
        }

        /// <summary>
        /// Finds the audio clip paired with a clip through AudioSyncId by scanning every audio
        /// track in order; 0 means no pair and returns null at once, and the first matching clip
        /// wins.
        /// </summary>
        private Clip GetDetachAudioClip(UInt64 audioSyncId)
        {
            // 0 is the "no partner" value, so it is never matched against clips.
            if (audioSyncId == 0)
            {
                return null;
            }

            Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);

            // Only audio tracks are searched, because AudioShift_Click puts the partner on an
            // audio track.
            for (int i = 0; i < document.Sequence.GetTrackCount(); i++)
            {
                Track track = document.Sequence.GetTrack(i);
                if (track.Type == Track.TrackType.Audio)
                {
                    for (int j = 0; j < track.GetClipCount(); j++)
                    {
                        Clip clip = track.GetClip(j);
                        if (clip.AudioSyncId == audioSyncId)
                        {
                            return clip;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clip selection by left button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipSelect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handles a click on a clip. After resetting snapping and taking the undo snapshot, it
            // takes one of several paths: a clip on a linked track selects every clip of the
            // linked tracks plus their audio partners and starts a group drag; shift-click builds
            // a multi-selection; a clip with a detached audio partner selects the pair; a click
            // inside an existing group starts a group drag; a double-click on a transition opens
            // its settings; otherwise the clip becomes the single selection, its snap points are
            // built and a single drag starts.
            Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            // Fix the problem of not refreshing immediately after select
            if (e != null)
            {
                e.Handled = true;
            }

            // Snap points are rebuilt for every press, and stay empty for clips outside recording
            // tracks.
            alignList.Clear();
            alignRange = 0;

            TimelineControl._timeLineControl.UseForLostFocus();
            Border border = sender as Border;
            ClipModel clipModel = border.DataContext as ClipModel;
            // The snapshot is taken on every press; button up uses it only when the clip moved.
            undoRedoItem = new BaseUndoRedoItem();
            undoRedoItem.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
            // Linked state and audio pairing are read from the real clip behind the model.
            UInt64 linkNumber = clipModel.RealClip.ClipTrack.LinkNumber;
            UInt64 audioSyncId = clipModel.RealClip.AudioSyncId;
            Clip seletecClip = null;

            // Only video, screen-capture and camera clips can have a detached audio partner.
            if ((clipModel.RealClip.Type == MultiCamCaptureEditor.Clip.ClipType.Video ||
                clipModel.RealClip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture ||
                clipModel.RealClip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera) &&
                audioSyncId != 0)
            {
                seletecClip = GetDetachAudioClip(audioSyncId);
            }
            
            // UInt64.MaxValue means the track is not linked; any other value selects the whole
            // linked group.
            if (linkNumber != UInt64.MaxValue)
            {
                TimelineControl._timeLineControl.CancelSelectClipListState();
                TimelineControl._timeLineControl.CancelSelectClipState();
                SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                // The clicked clip's audio partner joins the list first.
                if (seletecClip != null)
                {
                    document.Sequence.ClipSeleted = null;
                    document.Sequence.ClipSeletedList.Add(seletecClip);
                    seletecClip.Choosed = System.Windows.Visibility.Visible;
                }

                for (int i = 0; i < document.Sequence.GetTrackCount(); i++)
                {
                    Track _track = document.Sequence.GetTrack(i);
                    if (_track.LinkNumber == linkNumber)
                    {
                        for (int j = 0; j < _track.GetClipCount(); j++)
                        {
                            Clip _clip = _track.GetClip(j);
                            // Same promotion rule as OnContextMenuClosed, except that every video
                            // clip added also brings its audio partner when it has one.
                            if (document.Sequence.ClipSeleted != null)
                            {
                                document.Sequence.ClipSeletedList.Add(document.Sequence.ClipSeleted);
                                document.Sequence.ClipSeleted = null;
                                document.Sequence.ClipSeletedList.Add(_clip);
                                _clip.Choosed = System.Windows.Visibility.Visible;

                                if (_clip.Type == MultiCamCaptureEditor.Clip.ClipType.Video)
                                {
                                    var audioClip = GetDetachAudioClip(_clip.AudioSyncId);
                                    if (audioClip != null)
                                    {
                                        document.Sequence.ClipSeletedList.Add(audioClip);
                                        audioClip.Choosed = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                            else if (document.Sequence.ClipSeletedList.Count == 0)
                            {
                                // With nothing selected yet, a video clip with a partner goes
                                // straight into the list together with the partner; without a
                                // partner it becomes the single selection.
                                Clip tmpClip = null;
                                if (_clip.Type == MultiCamCaptureEditor.Clip.ClipType.Video)
                                {
                                    tmpClip = GetDetachAudioClip(_clip.AudioSyncId);
                                }
                                if (tmpClip != null)
                                {
                                    document.Sequence.ClipSeletedList.Add(_clip);
                                    _clip.Choosed = System.Windows.Visibility.Visible;
                                    document.Sequence.ClipSeletedList.Add(tmpClip);
                                    tmpClip.Choosed = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    document.Sequence.ClipSeleted = _clip;
                                    _clip.Choosed = System.Windows.Visibility.Visible;
                                }
                            }
                            else
                            {
                                document.Sequence.ClipSeletedList.Add(_clip);
                                _clip.Choosed = System.Windows.Visibility.Visible;

                                if (_clip.Type == MultiCamCaptureEditor.Clip.ClipType.Video)
                                {
                                    var audioClip = GetDetachAudioClip(_clip.AudioSyncId);
                                    if (audioClip != null)
                                    {
                                        document.Sequence.ClipSeletedList.Add(audioClip);
                                        audioClip.Choosed = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                }
                // One model notification redraws all tracks whose clips were marked.
                sequenceModel.OnDocumentChanged(null, null);
                // When the list is not empty, start positions are recorded in list order, the
                // mouse is captured and a group drag begins; the method returns before the
                // single-selection code.
                if (document.Sequence.ClipSeletedList.Count != 0)
                {
                    foreach (Clip selectedClip in document.Sequence.ClipSeletedList)
                    {
                        _startClipInAndOuts.Add(new StartClipInAndOut(selectedClip.ClipIn, selectedClip.ClipOut));
                    }

                    _isDragging = true;
                    _bCaptureMouse = false;
                    // The press point is measured against the main window, the same reference the
                    // move handler uses.
                    _clickPosition = e.GetPosition(MainWindow._mainWindow);
                    border.CaptureMouse();
                    TitleViewControl._titleViewControls.Last().UpdateWithClip(null);
                    // Refreshes edit button
                    TimelineControl._timeLineControl.DisableEditButtons(false, true);
                    TimelineControl._timeLineControl.DisableEditButtons(true, false);
                    TimelineControl._timeLineControl.EnableEditSourceButtons();
                    SetMultSelectClipsCanMoveoffest();
                    return;
                }
            }
            else
            {
                // Clips on unlinked tracks go through shift multi-selection, partner pairing and
                // group handling before falling through to single selection.
                SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // With shift held, a clip with ClipOutNeedUpdate set ends the handler without
                    // any selection change.
                    if (clipModel.RealClip.ClipOutNeedUpdate)
                    {
                        return;
                    }
                    // Shift-clicking a clip whose track reports IsEditTrack cancels the
                    // multi-selection instead of joining it.
                    if (clipModel.ClipTrack.IsEditTrack())   // If it's not sourceSource track
                    {
                        TimelineControl._timeLineControl.CancelSelectClipListState();
                    }
                    else
                    {
                        // The selection stays as it is when the current single selection is on
                        // such a track or is this same clip.
                        if (document.Sequence.ClipSeleted != null &&
                            (document.Sequence.ClipSeleted.ClipTrack.IsEditTrack()
                            || document.Sequence.ClipSeleted.Id == clipModel.ClipId))
                        {

                        }
                        else if (document.Sequence.ClipSeleted != null &&
                                        !document.Sequence.ClipSeleted.ClipTrack.IsEditTrack()
                                        && document.Sequence.ClipSeleted.Id != clipModel.ClipId)
                        {
                            // Converts it to multi-selection state
                            Clip selectClip = document.Sequence.ClipSeleted;

                            // The models of the previously selected clip are found before the
                            // selection changes, so both can be redrawn.
                            TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == selectClip.ClipTrack.Id).First();
                            ClipModel clipModelTmp = trackModel.ClipModels.Where(c => c.ClipId == selectClip.Id).First();

                            // The single selection and the clicked clip become a two-clip list,
                            // and ClipSeleted is cleared.
                            document.Sequence.ClipSeletedList.Add(document.Sequence.ClipSeleted);
                            Clip tmpClip = clipModel.ClipTrack.GetClip(-1, clipModel.ClipId);
                            document.Sequence.ClipSeletedList.Add(tmpClip);
                            document.Sequence.ClipSeleted = null;
                            tmpClip.Choosed = System.Windows.Visibility.Visible;

                            // A partner of the clicked clip joins too; the model notification then
                            // redraws everything, otherwise only the two clip models are
                            // refreshed.
                            var detachClip = GetDetachAudioClip(tmpClip.AudioSyncId);
                            if (detachClip != null)
                            {
                                document.Sequence.ClipSeletedList.Add(detachClip);
                                detachClip.Choosed = System.Windows.Visibility.Visible;
                                sequenceModel.OnDocumentChanged(null, null);
                            }
                            else
                            {
                                clipModel.Refresh(tmpClip);
                                clipModelTmp.Refresh(selectClip);
                            }
                        }
                        else if (document.Sequence.ClipSeleted == null && document.Sequence.ClipSeletedList.Count == 0)
                        {

                        }
                        else if (document.Sequence.ClipSeleted == null && document.Sequence.ClipSeletedList.Count != 0)
                        {
                            // With a list already present, the clicked clip is added only if not
                            // in it yet, and its partner only if the list does not already hold
                            // it.
                            Clip tmpClip = clipModel.ClipTrack.GetClip(-1, clipModel.ClipId);

                            if (!document.Sequence.IsSeletedListClip(tmpClip.Id))
                            {
                                document.Sequence.ClipSeletedList.Add(tmpClip);
                                tmpClip.Choosed = System.Windows.Visibility.Visible;

                                var detachClip = GetDetachAudioClip(tmpClip.AudioSyncId);
                                if (detachClip != null && !document.Sequence.ClipSeletedList.Contains(detachClip))
                                {
                                    document.Sequence.ClipSeletedList.Add(detachClip);
                                    detachClip.Choosed = System.Windows.Visibility.Visible;
                                    sequenceModel.OnDocumentChanged(null, null);
                                }
                                else
                                {
                                    clipModel.Refresh(tmpClip);
                                }
                            }
                        }
                    }
                }

                // Clicking a clip with a partner that is not yet in the list replaces any
                // selection with exactly the clip and its partner.
                if (seletecClip != null)
                {
                    if (!document.Sequence.ClipSeletedList.Contains(clipModel.RealClip))
                    {
                        // The previous single selection is hidden and cleared before the pair is
                        // added.
                        if (document.Sequence.ClipSeleted != null)
                        {
                            document.Sequence.ClipSeleted.Choosed = System.Windows.Visibility.Collapsed;
                            document.Sequence.ClipSeleted = null;
                        }
                        if (document.Sequence.ClipSeletedList.Count != 0)
                        {
                            TimelineControl._timeLineControl.CancelSelectClipListState();
                        }

                        document.Sequence.ClipSeletedList.Add(clipModel.RealClip);
                        clipModel.RealClip.Choosed = System.Windows.Visibility.Visible;
                        document.Sequence.ClipSeletedList.Add(seletecClip);
                        seletecClip.Choosed = System.Windows.Visibility.Visible;
                        sequenceModel.OnDocumentChanged(null, null);
                    }
                }

                // An existing list decides the next step: a double-click without a partner or a
                // click outside the list cancels the group; a click on a member starts a group
                // drag.
                if (document.Sequence.ClipSeletedList.Count != 0)
                {
                    // A double-click on a clip without a partner leaves group mode and falls
                    // through to single selection.
                    if (e.ClickCount > 1 && seletecClip == null)
                    {
                        TimelineControl._timeLineControl.CancelSelectClipListState();
                    }
                    else if (!document.Sequence.IsSeletedListClip(clipModel.ClipId))
                    {
                        TimelineControl._timeLineControl.CancelSelectClipListState();
                    }
                    else
                    {
                        // A double-click on a paired clip shrinks the group to just the clip and
                        // its partner, hiding the other members first.
                        if (e.ClickCount > 1 && seletecClip != null)
                        {
                            foreach (Clip item in document.Sequence.ClipSeletedList)
                            {
                                if (item.Id == clipModel.RealClip.Id || item.Id == seletecClip.Id)
                                {
                                    continue;
                                }
                                item.Choosed = System.Windows.Visibility.Collapsed;
                            }

                            // The list is rebuilt with the pair, so its order matches the start
                            // positions recorded below.
                            document.Sequence.ClipSeletedList.Clear();
                            document.Sequence.ClipSeletedList.Add(clipModel.RealClip);
                            document.Sequence.ClipSeletedList.Add(seletecClip);
                            sequenceModel.OnDocumentChanged(null, null);
                        }
                    
                        // Start positions are recorded in list order for the group drag, and the
                        // method returns before single selection.
                        foreach (Clip selectedClip in document.Sequence.ClipSeletedList)
                        {
                            _startClipInAndOuts.Add(new StartClipInAndOut(selectedClip.ClipIn, selectedClip.ClipOut));
                        }
                        _isDragging = true;
                        _bCaptureMouse = false;
                        _clickPosition = e.GetPosition(MainWindow._mainWindow);
                        border.CaptureMouse();
                        TitleViewControl._titleViewControls.Last().UpdateWithClip(null);
                        // Refreshes edit button
                        TimelineControl._timeLineControl.DisableEditButtons(false, true);
                        TimelineControl._timeLineControl.DisableEditButtons(true, false);
                        TimelineControl._timeLineControl.EnableEditSourceButtons();
                        SetMultSelectClipsCanMoveoffest();
                        return;
                    }
                }

                // A double-click on a transition opens its settings dialog modally over a dimmed
                // main window and does not select the clip.
                if (clipModel.ClipType == MultiCamCaptureEditor.Clip.ClipType.Transition && e.ClickCount == 2)
                {
                    e.Handled = true;
                    TXSettingDialog txSettingDialog = new TXSettingDialog();
                    txSettingDialog.SelectedTxClip = clipModel.RealClip as TxClip;
                    txSettingDialog.Owner = MainWindow._mainWindow;
                    MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Visible;
                    txSettingDialog.ShowDialog();
                    return;
                }
            }

            // Single selection starts as a click; the move handler sets _isDragged once the clip
            // actually moves.
            _isDragged = false;
            UInt64 clipId = clipModel.ClipId;
            Clip clip = clipModel.ClipTrack.GetClip(-1, clipId);
            // Recording-track clips snap to the edges of clips on other video, PIP and title
            // tracks.
            if (clip.IsClipInRecordingTrack())
            {
                SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                // The snap window is ten pixels' worth of time but at least one frame: a span of
                // 20 over 1000 px gives 0.2, which beats 1/30.
                alignRange = Math.Max(sequenceModel.VisibleTimespan * 10 / TrackTreeControl._trackTreeControl.ActualWidth, 1 / CaptureManager.GetTimelineFrameRate());
                for (int i = 0; i < document.Sequence.GetTrackCount(); i++)
                {
                    Track track = document.Sequence.GetTrack(i);
                    // Clips on the clip's own track are not snap targets.
                    if (track.Id == clip.ClipTrack.Id)
                    {

                    }
                    else if (track.Type == Track.TrackType.Video || track.Type == Track.TrackType.PIP || track.Type == Track.TrackType.Title)
                    {
                        for (int j = 0; j < track.GetClipCount(); j++)
                        {
                            Clip step_clip = track.GetClip(j);
                            // Each edge time is added once, so the list holds distinct values.
                            if (!alignList.Contains(step_clip.ClipIn))
                            {
                                alignList.Add(step_clip.ClipIn);
                            }
                            if (!alignList.Contains(step_clip.ClipOut))
                            {
                                alignList.Add(step_clip.ClipOut);
                            }
                        }
                    }
                }
                // The snapping loops expect ascending order.
                alignList.Sort();
            }

            // Drags clip
            if (IsDraggableClip(clip))
            {
                // Only draggable clips record a start and capture the mouse; others are still
                // selected below.
                _startClipIn = clip.ClipIn;
                _startClipOut = clip.ClipOut;
                _isDragging = true;
                _bCaptureMouse = false;
                _clickPosition = e.GetPosition(MainWindow._mainWindow);
                border.CaptureMouse();
            }

            // Recording-track clips get the edit buttons for that clip; other clips get the source
            // edit buttons.
            bool isRecordTrack = clip.IsClipInRecordingTrack();
            if (isRecordTrack)
            {
                // Refreshes edit button
                TimelineControl._timeLineControl.DisableEditButtons(false, true);
                TimelineControl._timeLineControl.EnableEditButtons(clip);
            }
            else
            {
                //Refresh edit button
                TimelineControl._timeLineControl.DisableEditButtons(true, false);
                TimelineControl._timeLineControl.EnableEditSourceButtons(clip);
            }

            // The previous single selection is cancelled before this clip takes its place.
            TimelineControl._timeLineControl.CancelSelectClipState();
            document.Sequence.ClipSeleted = clip;
            clip.Choosed = System.Windows.Visibility.Visible;
            // The clip's track becomes the selected track.
            if (clip.ClipTrack != null)
                TimelineControl._timeLineControl.SelectTrack(clip.ClipTrack.Id);
            clipModel.Refresh(clip);

            // Title clips load into the title editor; any other clip clears it.
            if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
            {
                TitleViewControl._titleViewControls.Last().UpdateWithClip(clip);
            }
            else
            {
                TitleViewControl._titleViewControls.Last().UpdateWithClip(null);
                // Color and transition clips have no source record, so the duration lookup is
                // skipped.
                if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Color)
                {
                    return;
                }
                if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
                    return;
                // Loads the source duration used as the trim limit.
                ClipSelect_ChooseCompleted(clipModel);
            }
        }

        /// <summary>
        /// A clip can be dragged only when ClipOutNeedUpdate is not set and it is neither an Empty
        /// clip nor a transition.
        /// </summary>
        public bool IsDraggableClip(Clip clip)
        {
            return !clip.ClipOutNeedUpdate && clip.Type != MultiCamCaptureEditor.Clip.ClipType.Empty && clip.Type != MultiCamCaptureEditor.Clip.ClipType.Transition;
        }

        /// <summary>
        /// Clip open right-click menu effect
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clip_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Builds the context menu for a clip after selecting it. The clip becomes the single
            // selection on an unlinked track or a one-clip list on a linked one; when the menu
            // closes, OnContextMenuClosed expands a linked selection to the whole linked group.
            // Entries are added by track type, clip type, source and recording state.
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            ClipModel clipModel = ((Border)sender).DataContext as ClipModel;
            // Actions on a clip with ClipOutNeedUpdate set are disabled in the menu.
            bool clipModelNotInteract = false;
            if (clipModel.RealClip.ClipOutNeedUpdate)
            {
                clipModelNotInteract = true;
            }

            // Picks the wording of the menu texts: PIP, keystroke, title and video tracks use the
            // "Remove" keys, others the "Delete" keys.
            bool deleteAllContextMenu = clipModel.ClipTrack.Type != Track.TrackType.PIP && 
                clipModel.ClipTrack.Type != Track.TrackType.Keystroke && 
                clipModel.ClipTrack.Type != Track.TrackType.Title && 
                clipModel.ClipTrack.Type != Track.TrackType.Video;

            ContextMenu contextMenuNewGroup = new ContextMenu();
            contextMenuNewGroup.Style = (Style)Application.Current.Resources["DefaultContextMenuStyle"];

            Document document = DocumentManager.GetDocument(TimelineControl._timeLineControl.DocId);
            bool isInSelectedGroup = document.Sequence.ClipSeletedList.Find(c => c.Id == clipModel.ClipId) != null;
            bool isTxSetting = false;
            // Any previous selection is cancelled before the clicked clip is selected.
            TimelineControl._timeLineControl.CancelSelectClipListState();
            TimelineControl._timeLineControl.CancelSelectClipState();
            // An unlinked track's clip becomes the single selection.
            if (clipModel.RealClip.ClipTrack.LinkNumber == UInt64.MaxValue)
            {
                document.Sequence.ClipSeleted = clipModel.RealClip;
                clipModel.RealClip.Choosed = System.Windows.Visibility.Visible;
                clipModel.Refresh(clipModel.RealClip);
            }
            else
            {
                // A linked track's clip goes into the list, so the menu's Closed handler can add
                // the rest of the group.
                document.Sequence.ClipSeletedList.Add(clipModel.RealClip);
                clipModel.RealClip.Choosed = System.Windows.Visibility.Visible;
                clipModel.Refresh(clipModel.RealClip);
            }

            // Remove is disabled for clips with ClipOutNeedUpdate set.
            MenuItem removeClip = new MenuItem() { Header = deleteAllContextMenu? StringTranslator.GetString("DeleteContextMenu") : StringTranslator.GetString("RemoveContextMenu") };
            removeClip.DataContext = (sender as Border).DataContext;
            removeClip.Click += new RoutedEventHandler(RemoveClip_click);
            removeClip.IsEnabled = !clipModelNotInteract;
            contextMenuNewGroup.Items.Add(removeClip);

            // Exactly one track model is expected for the clip's track; it feeds the track-level
            // entries.
            var trackModel = sequenceModel.TrackModels.Single(c => c.TrackId == clipModel.ClipTrack.Id);
            MenuItem removeAll = new MenuItem() { Header = deleteAllContextMenu? StringTranslator.GetString("DeleteAllContextMenu") : StringTranslator.GetString("RemoveAllContextMenu") };
            removeAll.Click += new RoutedEventHandler(RemovaAll_click);
            removeAll.DataContext = trackModel;
            // Remove all and delete track are disabled while recording.
            removeAll.IsEnabled = !(PreviewControl._previewControl.IsRecording);
            contextMenuNewGroup.Items.Add(removeAll);
            // Unknown, title, video and keystroke tracks get no delete-track entry from the clip
            // menu.
            if (clipModel.ClipTrack.Type != Track.TrackType.Unknown &&
                clipModel.ClipTrack.Type != Track.TrackType.Title &&
                clipModel.ClipTrack.Type != Track.TrackType.Video &&
                clipModel.ClipTrack.Type != Track.TrackType.Keystroke)
            {
                MenuItem deleteTrack = new MenuItem() { Header = deleteAllContextMenu? StringTranslator.GetString("DeleteTrackContextMenu") : StringTranslator.GetString("RemoveTrackContextMenu"), };
                deleteTrack.Click += new RoutedEventHandler(DeleteTrackAsync);
                deleteTrack.DataContext = trackModel;
                deleteTrack.IsEnabled = !(PreviewControl._previewControl.IsRecording);
                contextMenuNewGroup.Items.Add(deleteTrack);
            }
            // Media-related entries appear for clips on video, camera, screen-capture or picture
            // tracks, or for clips whose source track is one of those types.
            if (clipModel.ClipTrack.Type == Track.TrackType.Video ||
                clipModel.ClipTrack.Type == Track.TrackType.Camera ||
                clipModel.ClipTrack.Type == Track.TrackType.ScreenCapture ||
                clipModel.ClipTrack.Type == Track.TrackType.Picture ||
                (
                    clipModel.RealClip.SourceTrack != null && 
                    (
                        (clipModel.RealClip.SourceTrack.Type == Track.TrackType.Video ||
                        clipModel.RealClip.SourceTrack.Type == Track.TrackType.Camera ||
                        clipModel.RealClip.SourceTrack.Type == Track.TrackType.ScreenCapture) ||
                        clipModel.RealClip.SourceTrack.Type == Track.TrackType.Picture
                    )
                )
            )
            {
                // A transition has no source file, so it gets no detach audio entry.
                if ((clipModel.ClipTrack.Type == Track.TrackType.Video ||
                    clipModel.ClipTrack.Type == Track.TrackType.Camera ||
                    clipModel.ClipTrack.Type == Track.TrackType.ScreenCapture) && clipModel.RealClip.Source != null)
                {
                    MenuItem audioClip = new MenuItem() { Header = StringTranslator.GetString("DetachAudio_TrackName") };
                    audioClip.Click += new RoutedEventHandler(AudioShift_Click);
                    audioClip.DataContext = (sender as Border).DataContext;
                    var fileRecord = DBManager.GetRecordFromGUID(clipModel.RealClip.Source.RecordID);
                    // The media file is queried with the flag that checks for audio.
                    var mediaFileInfo = CaptureManager.GetMediaFileInfo(
                        fileRecord.GetFullFileName(),
                        Capture.MediaInfoFlag.FileContainsAudio);
                    // Detach audio is disabled while recording, when the clip already has an audio
                    // partner, or when the media query returns null.
                    if (PreviewControl._previewControl.IsRecording ||
                        clipModel.RealClip.AudioSyncId != 0 ||
                        mediaFileInfo == null)
                    {
                        audioClip.IsEnabled = false;
                    }
                    contextMenuNewGroup.Items.Add(audioClip);
                }
                // Picture-track clips can change their display duration.
                if (clipModel.ClipTrack.Type == Track.TrackType.Picture)
                {
                    MenuItem imageDuration = new MenuItem() { Header = StringTranslator.GetString("ImageDurationContextMenu") };
                    imageDuration.Click += new RoutedEventHandler(ImageDuration_Click);
                    imageDuration.DataContext = clipModel;
                    contextMenuNewGroup.Items.Add(imageDuration);
                }
                // Rotation is offered only for clips outside recording tracks, and is disabled for
                // clips with ClipOutNeedUpdate set.
                if (!clipModel.RealClip.IsClipInRecordingTrack())
                {
                    MenuItem rotate = new MenuItem() { Header = StringTranslator.GetString("Rotate") };
                    MenuItem rotate_right = new MenuItem() { Header = StringTranslator.GetString("RotateRight") };
                    MenuItem rotate_left = new MenuItem() { Header = StringTranslator.GetString("RotateLeft") };
                    rotate_right.Click += new RoutedEventHandler(TurnRight_Click);
                    rotate_right.DataContext = clipModel;

                    rotate_left.Click += new RoutedEventHandler(TurnLeft_Click);
                    rotate_left.DataContext = clipModel;

                    rotate.Items.Add(rotate_right);
                    rotate.Items.Add(rotate_left);
                    rotate.IsEnabled = !clipModelNotInteract;
                    contextMenuNewGroup.Items.Add(rotate);
                }
            }

            // Transitions get an entry that opens their settings dialog.
            if (clipModel.ClipType == MultiCamCaptureEditor.Clip.ClipType.Transition)
            {
                MenuItem rotateTxDurationSetting = new MenuItem() { Header = StringTranslator.GetString("TransitionDurationContextMenu") };
                rotateTxDurationSetting.Click += new RoutedEventHandler(OpenTxSetting_Click);
                rotateTxDurationSetting.DataContext = clipModel;
                contextMenuNewGroup.Items.Add(rotateTxDurationSetting);
            }

            // Only clips with a source can show their file in Explorer.
            if (clipModel.RealClip.Source != null)
            {
                MenuItem _openFileFolder = new MenuItem() { Header = StringTranslator.GetString("LocationContextMenu") };
                _openFileFolder.DataContext = (sender as Border).DataContext;
                _openFileFolder.Click += new RoutedEventHandler(OpenFileFolder);
                contextMenuNewGroup.Items.Add(_openFileFolder);
            }

            // Add file follows the same track types as the track menu.
            if (trackModel.TrackType == Track.TrackType.Video ||
               trackModel.TrackType == Track.TrackType.Audio ||
               trackModel.TrackType == Track.TrackType.Picture)
            {
                MenuItem addFile = new MenuItem() { Header = StringTranslator.GetString("Add File_Tips") };
                addFile.DataContext = trackModel;
                addFile.Click += new RoutedEventHandler(AddFile_click);
                contextMenuNewGroup.Items.Add(addFile);
            }
            
            // Every entry gets the shared item style before the menu opens.
            foreach(MenuItem _item in contextMenuNewGroup.Items)
            {
                _item.Style = (Style)Application.Current.Resources["DefaultContextMemuItemStyle"];
            }

            // The menu stays open until dismissed, and its Closed event runs OnContextMenuClosed
            // to finish linked-group selection.
            contextMenuNewGroup.StaysOpen = true;
            contextMenuNewGroup.Closed += OnContextMenuClosed;

            contextMenuNewGroup.Placement = PlacementMode.Mouse;
            contextMenuNewGroup.IsOpen = true;
            e.Handled = true;
        }

        //Flips clip to the right 
        private void TurnRight_Click(object sender, RoutedEventArgs e)
        {
            ClipModel clipModel = (sender as MenuItem).DataContext as ClipModel;
            Clip clip = clipModel.RealClip;
            if (clip == null)
                return;
            HistoryActionManager.GlobalUndoAdd();
            // The rotation steps 90 degrees and wraps at 360: 270 becomes 0. The undo snapshot is
            // taken first, and the preview then redraws at the current position.
            clip.RotateDegree = (clip.RotateDegree + 90) % 360;

            TimelineControl.SeekCurrentPos(clip);
        }

        //Flips clip to the left 
        private void TurnLeft_Click(object sender, RoutedEventArgs e)
        {
            ClipModel clipModel = (sender as MenuItem).DataContext as ClipModel;
            Clip clip = clipModel.RealClip;
            if (clip == null)
                return;
            HistoryActionManager.GlobalUndoAdd();
            // Adding 360 before subtracting keeps the result non-negative: 0 becomes 270.
            clip.RotateDegree = (360 + clip.RotateDegree - 90) % 360;
            TimelineControl.SeekCurrentPos(clip);
        }

        /// <summary>
        /// RightClick - Transition – Setting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OpenTxSetting_Click(object sender, RoutedEventArgs e)
        {
            // Shared handler for the menu entry; the dialog edits the transition behind the
            // element's ClipModel.
            ClipModel clipModel = (sender as FrameworkElement).DataContext as ClipModel;
            e.Handled = true;
            TXSettingDialog txSettingDialog = new TXSettingDialog();
            txSettingDialog.SelectedTxClip = clipModel.RealClip as TxClip;
            txSettingDialog.Owner = MainWindow._mainWindow;
            // The main window's black background is shown before the dialog opens modally.
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Visible;
            txSettingDialog.ShowDialog();
        }

        /// <summary>
        /// Tip Dragging; Left Thumb
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipTrim_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a thumb trim: snapshots the sequence for undo, loads the duration limit,
            // raises the clip above its neighbours and records where the clip started.
            ClipModel clip = (sender as Thumb).DataContext as ClipModel;
            if (clip == null)
            {
                return;
            }

            // The snapshot is taken before any drag step changes the clip.
            undoRedoItem = new BaseUndoRedoItem();
            undoRedoItem.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
            // The trim's MarkOut limit comes from this clip's own source file.
            ClipSelect_ChooseCompleted(clip);
            // The clip is drawn above its neighbours while trimmed; button up returns it to 0.
            clip.CanvasZIndex = 10;
            // The starting range and marks are recorded for the release check.
            _trimStartClipIn = clip.ClipIn;
            _trimStartClipOut = clip.ClipOut;
            _trimStartMarkIn = clip.MarkIn;
            _trimStartMarkOut = clip.MarkOut;
        }

        /// <summary>
        /// Tip Drag Completed; Left Thumb
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipTrim_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a thumb trim: restores the clip's z-order and pushes the undo snapshot only if
            // a trim step ran and the clip's range differs from where it started.
            ClipModel clip = (sender as Thumb).DataContext as ClipModel;
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            // AlignCurrentTime is set to -1 on release, as in ClipSelect_MouseLeftButtonUp.
            sequenceModel.AlignCurrentTime = -1;
            if (clip == null)
            {
                return;
            }
            clip.CanvasZIndex = 0;
            // Both conditions must hold, so a press and release without movement adds nothing to
            // the history.
            if (_isTrimmed && (_trimStartClipIn != clip.ClipIn || _trimStartClipOut != clip.ClipOut))
            {
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem);
            }
            // The flag is reset for the next trim.
            _isTrimmed = false;
        }

        /// <summary>
        /// Sets clip positions that can be set in multiple selection state.
        /// </summary>
        private void SetMultSelectClipsCanMoveoffest()
        {
            // Computes how far the whole multi-selection may move. Each selected clip limits the
            // right offset by the gap to the next unselected clip on its track, and the left
            // offset by the gap to the previous unselected clip or to 0; the smallest gaps win.
            // Example: gaps of 3 and 1 on the right and 2 on the left give a right limit of 1 and
            // a left limit of 2.
            Document doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            // Both limits start at MaxValue so the first gap found always replaces them.
            _clipInCanMoveOffest = Double.MaxValue;
            _clipOutCanMoveOffest = Double.MaxValue;

            foreach (Clip clip in doc.Sequence.ClipSeletedList)
            {
                Track track = clip.ClipTrack;
                // The clip's position on its own track decides which neighbours are checked.
                int nIndex = track.GetClipIndex(clip.Id);

                // Min move offest from ClipIn of the clip.
                if (nIndex != track.GetClipCount() - 1)
                {
                    //The last clip in the group movement is not counted as the right end distance of the next clip to the right
                    Clip nextClip = track.GetClip(nIndex + 1);

                    // A selected neighbour moves with the group, so its gap does not count.
                    if (!doc.Sequence.IsSeletedListClip(nextClip.Id))
                    {
                        double newDeltaTimeOut = nextClip.ClipIn - clip.ClipOut;
                        if (newDeltaTimeOut < _clipOutCanMoveOffest)
                        {
                            _clipOutCanMoveOffest = newDeltaTimeOut;
                        }
                    }
                }
                else
                {
                    SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                    // A clip at the end of its track is limited to five times the range end on the
                    // right.
                    double min_offest = sequenceModel.RangeEnd * 5;

                    if (min_offest < _clipOutCanMoveOffest)
                    {
                        _clipOutCanMoveOffest = min_offest;
                    }
                }

                // Min move offest from ClipOut of the clip.
                if (nIndex > 0)
                {
                    Clip prevClip = track.GetClip(nIndex - 1);

                    // Ignores in selected list.
                    if (!doc.Sequence.IsSeletedListClip(prevClip.Id))
                    {
                        // The gap to an unselected previous clip bounds the move to the left.
                        double newDeltaTimeIn = clip.ClipIn - prevClip.ClipOut;
                        if (newDeltaTimeIn < _clipInCanMoveOffest)
                        {
                            _clipInCanMoveOffest = newDeltaTimeIn;
                        }
                    }
                }
                else if (nIndex == 0)
                {
                    // The first clip on a track can move left at most down to 0, so its own start
                    // is the limit.
                    double newDeltaTimeIn = clip.ClipIn;
                    if (newDeltaTimeIn < _clipInCanMoveOffest)
                    {
                        _clipInCanMoveOffest = newDeltaTimeIn;
                    }
                } 
            }
        }

        private void ClipSelect_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Touch version of the clip press: shift multi-selection, a group drag for a clip
            // inside the list, or single selection with a drag start. It has no linked-track,
            // audio-partner or snapping handling, and measures the press from the touch point.
            Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);

            if (e != null)
            {
                e.Handled = true;
            }

            // common part
            {
                // Focus handling runs before any selection change, as in the mouse handler.
                TimelineControl._timeLineControl.UseForLostFocus();
                Border border = sender as Border;
                ClipModel clipModel = border.DataContext as ClipModel;

                //Moving a group of clips,element of the list must be from different tracks
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Shift-touching a clip whose track reports IsEditTrack cancels the
                    // multi-selection.
                    if (clipModel.ClipTrack.IsEditTrack())   // a source track,no mult selected
                    {
                        TimelineControl._timeLineControl.CancelSelectClipListState();
                    }
                    else
                    {
                        // Same multi-selection cases as the mouse handler, without audio partners.
                        if (document.Sequence.ClipSeleted != null && 
                            (document.Sequence.ClipSeleted.ClipTrack.IsEditTrack()
                            || document.Sequence.ClipSeleted.Id == clipModel.ClipId))
                        {

                        }
                        // If currently one clip is selected,another clip is selected at the same time,the two clips are
                        // choosed at the same time, so the selected one is set to the multi selected list - for three clips
                        else if (document.Sequence.ClipSeleted != null && 
                                        !document.Sequence.ClipSeleted.ClipTrack.IsEditTrack()
                                        && document.Sequence.ClipSeleted.Id != clipModel.ClipId)
                        {
                            // Converts it to multi-selection state
                            Clip selectClip = document.Sequence.ClipSeleted;
                            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;

                            TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == selectClip.ClipTrack.Id).First();
                            ClipModel clipModelTmp = trackModel.ClipModels.Where(c => c.ClipId == selectClip.Id).First();

                            // The single selection and the touched clip become a two-clip list and
                            // both models are redrawn.
                            document.Sequence.ClipSeletedList.Add(document.Sequence.ClipSeleted);
                            Clip tmpClip = clipModel.ClipTrack.GetClip(-1, clipModel.ClipId);
                            document.Sequence.ClipSeletedList.Add(tmpClip);
                            document.Sequence.ClipSeleted = null;
                            tmpClip.Choosed = System.Windows.Visibility.Visible;

                            clipModel.Refresh(tmpClip);
                            clipModelTmp.Refresh(selectClip);
                        }
                        //Currently no lip is selected, and no clip has been selected -- for one clip
                        else if (document.Sequence.ClipSeleted == null && document.Sequence.ClipSeletedList.Count == 0)
                        {

                        }

                        //There is no current selected clip, but a group has already been selected
                        //,then a new clip of the same type is selected - for two clips
                        else if (document.Sequence.ClipSeleted == null && document.Sequence.ClipSeletedList.Count != 0)
                        {
                            // The touched clip joins an existing list if not already in it.
                            Clip tmpClip = clipModel.ClipTrack.GetClip(-1, clipModel.ClipId);
                            if (!document.Sequence.IsSeletedListClip(tmpClip.Id))
                            {
                                document.Sequence.ClipSeletedList.Add(tmpClip);
                                tmpClip.Choosed = System.Windows.Visibility.Visible;
                            }

                            clipModel.Refresh(tmpClip);
                        }
                    }
                }

                // Touching a list member starts a group drag; touching any other clip cancels the
                // group.
                if (document.Sequence.ClipSeletedList.Count != 0)
                {
                    if (!document.Sequence.IsSeletedListClip(clipModel.ClipId))
                    {
                        TimelineControl._timeLineControl.CancelSelectClipListState();
                    }
                    else
                    {
                        
                        // Start positions are recorded in list order for the touch move handler.
                        foreach (Clip selectedClip in document.Sequence.ClipSeletedList)
                        {
                            _startClipInAndOuts.Add(new StartClipInAndOut(selectedClip.ClipIn, selectedClip.ClipOut));
                        }
                        _isDragging = true;
                        _bCaptureMouse = false;
                        // The press point comes from the touch position relative to the main
                        // window.
                        _clickPosition = e.GetTouchPoint(MainWindow._mainWindow).Position;
                        border.CaptureMouse();
                        TitleViewControl._titleViewControls.Last().UpdateWithClip(null);
                        // Refreshes edit button
                        TimelineControl._timeLineControl.DisableEditButtons(false, true);
                        TimelineControl._timeLineControl.DisableEditButtons(true, false);
                        TimelineControl._timeLineControl.EnableEditSourceButtons();
                        SetMultSelectClipsCanMoveoffest();
                        return;
                    }
                }

                // There is no current selected clip nor has been selected in the team,These are the multi-selected case
                _isDragged = false;
                UInt64 clipId = clipModel.ClipId;
                Clip clip = clipModel.ClipTrack.GetClip(-1, clipId);

                // Drags clip
                if (IsDraggableClip(clip))
                {
                    // Only draggable clips start a drag.
                    _startClipIn = clip.ClipIn;
                    _startClipOut = clip.ClipOut;
                    _isDragging = true;
                    _bCaptureMouse = false;
                    _clickPosition = e.GetTouchPoint(MainWindow._mainWindow).Position;
                    border.CaptureMouse();
                }

                // Edit buttons follow the clip's track kind, as in the mouse handler.
                bool isRecordTrack = clip.IsClipInRecordingTrack();
                if (isRecordTrack)
                {
                    // Refreshes edit button
                    TimelineControl._timeLineControl.DisableEditButtons(false, true);
                    TimelineControl._timeLineControl.EnableEditButtons(clip);
                }
                else
                {
                    //Refresh edit button
                    TimelineControl._timeLineControl.DisableEditButtons(true, false);
                    TimelineControl._timeLineControl.EnableEditSourceButtons(clip);
                }

                // The touched clip replaces the previous single selection and its track is
                // selected.
                TimelineControl._timeLineControl.CancelSelectClipState();
                document.Sequence.ClipSeleted = clip;
                clip.Choosed = System.Windows.Visibility.Visible;
                if (clip.ClipTrack != null)
                    TimelineControl._timeLineControl.SelectTrack(clip.ClipTrack.Id);
                clipModel.Refresh(clip);

                // Title clips load into the title editor; color and transition clips skip the
                // duration lookup.
                if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
                {
                    TitleViewControl._titleViewControls.Last().UpdateWithClip(clip);

                }
                else
                {
                    TitleViewControl._titleViewControls.Last().UpdateWithClip(null);
                    if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Color)
                    {
                        return;
                    }
                    if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
                        return;
                    ClipSelect_ChooseCompleted(clipModel);
                }
            }
        }

        /// <summary>
        /// Longpress drag clip (selected state)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipSelect_PreviewTouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Selects and drag the piece of clip, there will generate a left click and movement of the event, resulting 
            // in miscellaneous issues.
            e.Handled = true;
            // Touch version of the drag move: the same offset conversion, group clamping and
            // neighbour stops as ClipSelect_MouseMove, without snapping or playhead following.
            // Only the single-clip branch seeks the preview and refreshes the edit buttons.
            Border border = sender as Border;
            // Moves only count after the touch press set _isDragging.
            if (_isDragging == true && border != null)
            {
                // The offset is measured from the touch point recorded on press, relative to the
                // main window.
                Point currentPoint = e.GetTouchPoint(MainWindow._mainWindow).Position;
                Double deltaX = currentPoint.X - _clickPosition.X;

                _VisibleTimespan = TrackTreeControl._trackTreeControl.VisibleTimespan;
                _ActualWidth = TrackTreeControl._trackTreeControl.ActualWidth;
                int docID = MainWindow._mainWindow.DocId;
                Document document = DocumentManager.GetDocument(docID);
                ClipModel model = border.DataContext as ClipModel;
                if (model == null)
                    return;

                if (_bCaptureMouse == true)
                {
                    _bCaptureMouse = false;
                    border.CaptureMouse();
                }
                
                Document doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
                // Calculates deltaTime.
                Double deltaTime = deltaX * _VisibleTimespan / _ActualWidth;

                // Moves all clips in the selected list.
                if (doc.Sequence.ClipSeletedList.Count != 0)
                {
                    // A group with no room on either side does not move.
                    if (_clipInCanMoveOffest == 0 && _clipOutCanMoveOffest == 0)
                    {
                        return;
                    }

                    // The offset is clamped to the group's free range before every selected clip
                    // is moved from its recorded start.
                    if (deltaTime > _clipOutCanMoveOffest)
                    {
                        deltaTime = _clipOutCanMoveOffest;
                    }
                    else if (deltaTime + _clipInCanMoveOffest < 0)
                    {
                        deltaTime = -_clipInCanMoveOffest;
                    }

                    // Entry i of the start list belongs to element i of the selection list.
                    for (int i = 0; i < doc.Sequence.ClipSeletedList.Count; i++)
                    {
                        Clip _clip = doc.Sequence.ClipSeletedList[i];
                        StartClipInAndOut startClipInAndOut = _startClipInAndOuts[i];
                        _clip.ClipIn = startClipInAndOut.startIn + deltaTime;
                        _clip.ClipOut = startClipInAndOut.startOut + deltaTime;

                        SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;

                        TrackModel trackModel = sequenceModel.TrackModels.Where(c => c.TrackId == _clip.ClipTrack.Id).First();
                        ClipModel clipModelTmp = trackModel.ClipModels.Where(c => c.ClipId == _clip.Id).First();
                        clipModelTmp.Refresh(_clip);
                    }
                    _isDragged = true;
                }
                else
                {
                    
                    Track clipTrack = model.ClipTrack;
                    Clip clip = clipTrack.GetClip(-1, model.ClipId);
                    int clipIndex = clipTrack.GetClipIndex(clip.Id);
                    int trackIndex = document.Sequence.GetTrackIndex(clipTrack.Id);

                    // A single clip's proposed range is its recorded start plus the offset.
                    Double clipIn = _startClipIn + deltaTime;
                    Double clipOut = _startClipOut + deltaTime;
                    bool bUpdateBefore = false;
                    // A step without horizontal movement changes nothing.
                    if (deltaX == 0)
                        return;
                    _isDragged = true;
                    //restores next clip position
                    if (deltaX > 0)
                    {
                        bool change = true;
                        // Moving right, the clip stops flush against the next clip, and a
                        // transition on its left is collapsed with the start rebased as in the
                        // mouse handler.
                        if (clipIndex != clipTrack.GetClipCount() - 1)
                        {
                            Clip clipRight = clipTrack.GetClip(clipIndex + 1);
                            if (clipOut >= clipRight.ClipIn)
                            {
                                double delta = clipRight.ClipIn - clip.ClipOut;
                                change = (delta != 0);
                                clipOut = clipRight.ClipIn;
                                clipIn = clip.ClipIn + delta;
                            }
                        }

                        if (clipIndex > 0 && change)
                        {
                            if (clip.LeftTxClip != null)
                            {
                                (clip.LeftTxClip as TxClip).UpdateTxDuration(0, false);
                                clipIn -= _startClipIn - clip.ClipIn;
                                _startClipIn = clip.ClipIn;
                                bUpdateBefore = true;
                            }
                        }
                    }
                    //restores previous clip position
                    else
                    {
                        //the left edge of clip is spread to the left
                        bool change = true;
                        // Moving left, the clip stops flush against the previous clip's end, or at
                        // 0 with its length kept when it is the first clip.
                        if (clipIndex > 0)
                        {
                            Clip clipLeft = clipTrack.GetClip(clipIndex - 1);
                            if (clipIn <= clipLeft.ClipOut)
                            {
                                double delta = clipLeft.ClipOut - clip.ClipIn;
                                change = (delta != 0);
                                clipIn = clipLeft.ClipOut;
                                clipOut = clip.ClipOut + delta;
                            }
                        }
                        else
                        {
                            if (clipIn < 0)
                            {
                                change = (clip.ClipIn != 0);
                                clipOut -= clipIn;
                                clipIn = 0;
                            }
                        }

                        // A transition on the right is collapsed when the clip moves left away
                        // from it, and the end is rebased.
                        int count = clipTrack.GetClipCount();
                        if (count > 1 && change)
                        {
                            if (clipIndex + 1 < count)
                            {
                                if (clip.RightTxClip != null)
                                {
                                    (clip.RightTxClip as TxClip).UpdateTxDuration(0, false);
                                    clipOut += clip.ClipOut - _startClipOut;
                                    _startClipOut = clip.ClipOut;
                                    bUpdateBefore = true;

                                }
                            }
                        }
                    }
                    clip.ClipIn = clipIn;
                    clip.ClipOut = clipOut;

                    // When a transition was collapsed, capture is released and flagged for
                    // recapture instead of refreshing the model.
                    if (bUpdateBefore)
                    {
                        _bCaptureMouse = true;
                        border.ReleaseMouseCapture();
                    }
                    else
                    {
                        model.Refresh(clip);
                    }
                    // The preview seeks to the ruler's current value without moving the ruler.
                    Seek(clip, 0, SeekPhase.Seek, true, false);
                    TimelineControl._timeLineControl.UpdateEditButtonState();
                    
                }
                
            }
        }

        /// <summary>
        /// Mouse is lifted to complete the function of cutting operation,timecode update and timeline display position update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClipSelect_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Touch up reuses the mouse release logic; the event argument is passed as null and
            // that method does not read it.
            ClipSelect_MouseLeftButtonUp(sender, null);
        }
    }
}
