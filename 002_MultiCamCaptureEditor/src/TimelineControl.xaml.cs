/*
 * Runs the timeline panel of the editor. It handles track headers, the clip editing buttons (cut,
 * trim, move, rotate, mark, go to start or end), sync across tracks, the PIP track, the zoom
 * slider and the audio source popup. Handlers read and change the Document and Sequence that
 * DocumentManager returns for _docId, then mirror each change into the SequenceModel bound as
 * DataContext by calling Refresh on its TrackModel or ClipModel entries, and usually seek
 * PreviewControl to the red (record) or white (edit) cursor. Many editing handlers push an undo
 * entry to HistoryActionManager before they change the sequence. State shared across calls
 * includes the static _timeLineControl instance, SelectTrackId, syncType, clipInfosList (which
 * passes data from the UI thread to the audio sync thread) and the audio selection fields at the
 * end of the class.
 */
using Capture;
using MultiCamCaptureEditor.Helper;
using MultiCamCaptureEditor.Model;
using MultiCamCaptureEditor.Controls.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static MultiCamCaptureEditor.PreviewControl;

namespace MultiCamCaptureEditor
{
	/// <summary>
	/// Interaction logic for TimelineControl.xaml
	/// </summary>
	public partial class TimelineControl : UserControl, INotifyPropertyChanged
	{
		#region Datamember

		/// <summary>
		/// Raised only through OnPropertyChanged, which the IsButtonVis and IsSyncButtonVis setters
		/// call.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Set by the constructor, so it points to the most recently built instance; static helpers
		/// and other controls reach the timeline through it.
		/// </summary>
		public static TimelineControl _timeLineControl;
		/// <summary>
		/// Scratch list for the clips of one track during AllPreSync_ClickAsync; a fresh list is
		/// made for every track and then added to clipInfosList.
		/// </summary>
		List<ClipInfo> clipInfos = new List<ClipInfo>();
		/// <summary>
		/// One row per track that passed the sync filter, in track order; DealAudioSync runs on a
		/// worker thread and matches row k to the k-th qualifying track, so the rows and that
		/// filter must stay in step.
		/// </summary>
		List<List<ClipInfo>> clipInfosList = new List<List<ClipInfo>>();
		private bool _isRecording = false;
		/// <summary>
		/// Chooses which branch AllPreSync_ClickAsync takes and, through IsValidSyncTrack, which
		/// track types take part; the popup items below write this field directly.
		/// </summary>
		private SyncType syncType = SyncType.AUDIOSYNC;
		/// <summary>
		/// Progress window shown while the audio or date sync thread runs; each run creates a new
		/// one, and DealAudioSync hides it when it finishes.
		/// </summary>
		private Controls.Dialog.NomarlProgressBar _nomarlDialog = new Controls.Dialog.NomarlProgressBar();
		/// <summary>
		/// Keystroke hook window, created the first time keystrokes are enabled and reused after
		/// that.
		/// </summary>
		private Controls.Dialog.KeystrokeHookWindow keystrokeWindow = null;
		/// <summary>
		/// When false, UpdateSourceComboBoxSelect returns at once and leaves the header combo boxes
		/// untouched.
		/// </summary>
		public bool IsUpdateCombox = true;

		/// <summary>
		/// Replaced with a new dialog every time TrackHeadCaptureSetting_Click runs.
		/// </summary>
		public ScreenSettings_Dialog _screenSettings_Dialog = new ScreenSettings_Dialog();

		private void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
			
		/// <summary>
		/// Null when DataContext is not a SequenceModel; handlers check for null before using
		/// IndexOf to turn a header model into a track index.
		/// </summary>
		private ObservableCollection<TrackHeadModel> _TrackHeadModels
		{
			get
			{
				SequenceModel sm = DataContext as SequenceModel;
				return sm == null ? null : sm.TrackHeadModels;
			}
		}

		private ObservableCollection<TrackModel> _TrackModels
		{
			get
			{
				SequenceModel sm = DataContext as SequenceModel;
				return sm == null ? null : sm.TrackModels;
			}
		}

		/// <summary>
		/// Items of the source combo box in the track headers. UpdateSourceChildren clears this
		/// list and rebuilds it from the library panel, and UpdateSourceComboBoxSelect treats the
		/// last entry as black and the one before it as blank.
		/// </summary>
		public ObservableCollection<SourceItemInfo> SourceChildren = new ObservableCollection<SourceItemInfo>
		{
			new SourceItemInfo(LibraryControl.BLANK_TRACK_ID,blank_Label),
			new SourceItemInfo(LibraryControl.BLACK_TRACK_ID,black_Label),
		};

		/// <summary>
		/// Sixteen length thresholds that FitProject_Click scans from index 0; the first one less
		/// than or equal to the longest track length gives the slider level. For a length of 100,
		/// indexes 0 to 8 are larger, index 9 (90) matches, and the level becomes 9.
		/// </summary>
		public static double[] TickFrequencySliderSpanList = new double[]{5400, 3240, 2700, 2160, 1620, 1080,
			5400, 2700, 180, 90, 30, 9, 3,1.8,1.2,0.6};

		private int _docId;
		public int DocId
		{
			get { return _docId; }
			set 
			{
				_docId = value; 
			}
		}

		public bool IsRecording
		{
			get { return _isRecording; }
			set 
			{ 
				_isRecording = value;
			}
		}

		public struct Switch_Info
		{
			public int trackId;
			public double startPos;
			public double durations;
		}

		public static IList<Switch_Info> switch_Infos;
		
		/// <summary>
		/// Id of the highlighted track; SelectTrack compares against it and updates it, while the
		/// public setter stores the value without repainting anything.
		/// </summary>
		private ulong _selectTrackId = 0;
		public ulong SelectTrackId
		{
			get { return _selectTrackId; }
			set 
			{ 
                _selectTrackId = value; 
			}
		}

		/// <summary>
		/// Track that was selected before SwitchTitleOrSourceTab moved to the title track;
		/// switching back selects it again.
		/// </summary>
		private ulong _lastSelectTrackId = 0;
		public ulong LastSelectTrackId
		{
			get { return _lastSelectTrackId; }
			set
			{
				_lastSelectTrackId = value;
			}
		}

		/// <summary>
		/// Unlike the popup click handlers, which write syncType directly, this setter also updates
		/// the three menu checkmarks.
		/// </summary>
		public SyncType SyncType
		{
			get { return syncType; }
			set 
			{ 
				syncType = value;
				AudioSyncItem.IsChecked = syncType == SyncType.AUDIOSYNC;
				MarkerSyncItem.IsChecked = syncType == SyncType.MARKER;
				ShootinDateItem.IsChecked = syncType == SyncType.SHOOTINGDATE;
			}
		}

		/// <summary>
		/// Stores the chosen camera on the selected track, but only when it is a main track;
		/// GetTrack must find SelectTrackId.
		/// </summary>
		public void UpdateCurrentMainTrackSelection(ulong cameraTrackId)
		{
			Sequence seq = DocumentManager.GetDocument(_docId).Sequence;
			Track track = seq.GetTrack(SelectTrackId);
			if (track.IsMainTrack()) track.SelectCameraTrackId = cameraTrackId;
		}

		#endregion

		#region Construct and Destruct
		/// <summary>
		/// Sets up scrolling, the time-code callback and the zoom-slider thumb. It also stores
		/// itself in _timeLineControl, which the static members of this class read.
		/// </summary>
		public TimelineControl()
		{
			this.InitializeComponent();
			TrackHeaderScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
			SourceTrackHeaderScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;	
			
			_timeLineControl = this;

			// Each of the four lists re-raises wheel events through UseTheScrollViewerScrolling,
			// so the headers and the track trees scroll from the wheel.
			UseTheScrollViewerScrolling(TrackHeadModelListView);
			UseTheScrollViewerScrolling(trackTree);
			UseTheScrollViewerScrolling(SourceTrackHeadModelListView);
			UseTheScrollViewerScrolling(SourcetrackTree);	

			// Edits typed into the time-code control come back through OnTimeCodeChange, which
			// seeks the preview.
			TimeCodeControl.OnTimeChange = this.OnTimeCodeChange;

			// ApplyTemplate builds the slider's visual tree first; without it Template.FindName
			// cannot find PART_Track yet.
			this.TickFrequencySlider.ApplyTemplate();
			Thumb thumb = (this.TickFrequencySlider.Template.FindName("PART_Track", this.TickFrequencySlider) as System.Windows.Controls.Primitives.Track).Thumb;
			if (thumb != null)
			{
				thumb.MouseEnter += thumb_MouseEnter;
			}
		}

		/// <summary>
		/// When the pointer enters the zoom thumb with the left button down and no element has
		/// captured the mouse, focus moves to FocusButton through UseForLostFocus.
		/// </summary>
		private void thumb_MouseEnter(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured == null)
			{
				UseForLostFocus();
			}
		}

		private void AllSoundSwitch_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Decides whether a track of this type takes part in a sync of the given kind. AUDIOSYNC
		/// accepts only Video, Audio, Microphone, Camera and ScreenCapture tracks. MARKER and
		/// SHOOTINGDATE reject MultiCam, PIP, Title, Unknown and Keystroke and accept every other
		/// type, so a Picture track qualifies for marker sync but not for audio sync.
		/// </summary>
		private bool IsValidSyncTrack(Track.TrackType trackType, SyncType syncType)
		{
            switch (syncType)
            {
                case SyncType.AUDIOSYNC:
                    switch (trackType)
                    {
                        case Track.TrackType.Video:
                        case Track.TrackType.Audio:
                        case Track.TrackType.Microphone:
                        case Track.TrackType.Camera:
                        case Track.TrackType.ScreenCapture:
                            return true;
                    }
                    return false;

                case SyncType.MARKER:
                case SyncType.SHOOTINGDATE:
                    switch (trackType)
                    {
                        case Track.TrackType.MultiCam:
                        case Track.TrackType.PIP:
                        case Track.TrackType.Title:
                        case Track.TrackType.Unknown:
                        case Track.TrackType.Keystroke:
                            return false;
                    }
                    return true;
            }
			return false;
		}

		/// <summary>
		/// Starts a sync of all open tracks after pushing a global undo snapshot. Audio and
		/// shooting-date sync gather clip data here and finish on a worker thread in DealAudioSync;
		/// marker sync runs entirely on this thread.
		/// </summary>
		private void AllPreSync_ClickAsync(object sender, RoutedEventArgs e)
		{
			if (this.DataContext == null) return;

			HistoryActionManager.GlobalUndoAdd();

			if (syncType == SyncType.AUDIOSYNC || syncType == SyncType.SHOOTINGDATE)
			{
				clipInfosList = new List<List<ClipInfo>>();

				Sequence seq = DocumentManager.GetDocument(_docId).Sequence;
				// One link number is taken per run, so every track touched in this run ends up
				// with the same LinkNumber; SyncLink_Click clears it again by setting MaxValue.
				ulong id = seq.GetLinkNumber();
				for (int i = 0; i < seq.GetTrackCount(); i++)
				{
					Track track = seq.GetTrack(i);
					clipInfos = new List<ClipInfo>();

					Track.TrackType trackType = track.Type;

					// This filter must match the one in DealAudioSync exactly, because that method
					// uses it to map the rows of clipInfosList back onto tracks.
					if (track.SyncOpen && IsValidSyncTrack(trackType,syncType) && track.GetClipCount() > 0)
					{
						for (int j = 0; j < track.GetClipCount(); j++)
						{
							Clip clip = track.GetClip(j);
							// Clips without a source record are left out of the row; DealAudioSync
							// finds the remaining clips again by id, not by position.
							if (clip.Source != null)
							{
								MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
								string fileName = record.GetFullFileName();

								ClipInfo clipInfo = new ClipInfo();
								clipInfo.FileName = fileName;
								clipInfo.nId = clip.Id;
								clipInfo.dBeginTime = clip.ClipIn;
								clipInfos.Add(clipInfo);
								clipInfo.Type = clip.Type == MultiCamCaptureEditor.Clip.ClipType.Picture ? SyncClipType.PICTURE : SyncClipType.AUDIO;
								clipInfo.dClipLen = clip.ClipOut - clip.ClipIn;
								// Picture clips have no time inside a source, so they get a
								// mark-in of 0; audio and video clips pass their MarkIn so the
								// helper knows where in the file each clip starts.
								clipInfo.dMarkInTime = (clipInfo.Type == SyncClipType.PICTURE) ? 0 : clip.MarkIn;
							}
						}
						// A row is added even when no clip had a source, so the row count still
						// equals the number of qualifying tracks.
						clipInfosList.Add(clipInfos);

						track.LinkNumber = id;
					}
				}

				// Nothing qualified, so the thread does not start; the undo snapshot has already
				// been pushed.
				if (clipInfosList.Count == 0)
				{
					return;
				}

				// Playback is stopped before the clips are moved underneath it.
				if (PreviewControl._previewControl.IsPreviewing)
				{
					PreviewControl._previewControl.StopPlay(ViewType.Edit);
				}

				_nomarlDialog = new Controls.Dialog.NomarlProgressBar();
				_nomarlDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				_nomarlDialog.Owner = MainWindow._mainWindow;
				_nomarlDialog.Show();
				MainWindow._mainWindow.ProgressBarNomal.Visibility = Visibility.Visible;

				// DealAudioSync runs off the UI thread; it reads DataContext and changes the view
				// models through Dispatcher.Invoke.
				System.Threading.Thread thread = new System.Threading.Thread(DealAudioSync);
				thread.Start();
			}
			else if (syncType == SyncType.MARKER)
			{
				// Marker sync: the clip with the latest absolute marker time (ClipIn + MarkTime)
				// becomes the reference, and every other qualifying track is shifted right so that
				// its marker lands on the same time.
				SequenceModel sequenceModel = this.DataContext as SequenceModel;

				Sequence seq = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
				ulong id = seq.GetLinkNumber();
				// Starts at -1 so that the first visible marker, even one at time 0, becomes the
				// reference.
				double dMaxClipMarktime = -1;
				bool isSync = false;
				int trackIndex = -1;
				for (int i = 0; i < seq.GetTrackCount(); i++)
				{
					Track track = seq.GetTrack(i);
					if (track.SyncOpen && IsValidSyncTrack(track.Type, syncType))
					{
						for (int j = 0; j < track.GetClipCount(); j++)
						{
							Clip clip = track.GetClip(j);
							if (clip.MarkTimeVisib == Visibility.Visible)
							{
								if (clip.ClipIn + clip.MarkTime > dMaxClipMarktime)
								{
									dMaxClipMarktime = clip.ClipIn + clip.MarkTime;
									trackIndex = i;
								}
								track.LinkNumber = id;
								isSync = true;
								// Only the first clip with a visible marker on each track counts.
								break;
							}
						}
					}
				}
				// No qualifying track has a marker, so nothing moves.
				if (isSync == false) return;
				if (PreviewControl._previewControl.IsPreviewing)
				{
					PreviewControl._previewControl.StopPlay(ViewType.Edit);
				} 
				for (int i = 0; i < seq.GetTrackCount(); i++)
				{
					Track track = seq.GetTrack(i);
					if (track.SyncOpen && IsValidSyncTrack(track.Type, syncType))
					{
						// The reference track keeps its position; trackIndex stays -1 only when
						// isSync is false, which has already returned.
						if (i == trackIndex) continue;
						for (int j = 0; j < track.GetClipCount(); j++)
						{
							Clip clip = track.GetClip(j);
							if (clip.MarkTimeVisib == Visibility.Visible)
							{
								double dClipMarktime = clip.ClipIn + clip.MarkTime;
								// If the reference marker is at 12.0 and this track's marker is at
								// 9.5, fOffsetTime is 2.5 and every clip on the track, not just
								// the marked one, moves 2.5 to the right. A marker already at 12.0
								// leaves the track in place.
								if (dClipMarktime< dMaxClipMarktime)
								{
									double fOffsetTime = dMaxClipMarktime - dClipMarktime;
									// The inner loop reuses j; the break that follows ends the
									// outer loop, so j is not used again.
									for(j = 0;j< track.GetClipCount(); j++)
									{
										Clip pClip = track.GetClip(j);
										pClip.ClipIn += fOffsetTime;
										pClip.ClipOut += fOffsetTime;
									}
								}

								track.LinkNumber = id;
								break;
							}
						}
					}
				}
				// Rebuilds the view models from the changed sequence, then makes sure the scroll
				// range covers the end: with a longest track of 100, RangeEnd 90 and
				// VisibleTimespan 30, RangeEnd becomes 115.
				sequenceModel.OnDocumentChanged(null, null);

				double pos = sequenceModel.GetLargestTrackLen();
				if (sequenceModel.RangeEnd <= pos)
				{
					sequenceModel.RangeEnd = pos + sequenceModel.VisibleTimespan / 2;
				}
			}
		}

		/// <summary>
		/// Worker-thread half of audio or shooting-date sync. It hands clipInfosList to
		/// AudioSyncHelper.Sync and then moves each clip to the begin time left in its ClipInfo.
		/// </summary>
		private void DealAudioSync()
		{
            SequenceModel sequence = null;
            // DataContext is a dependency property and can only be read on the UI thread, so
            // Invoke blocks until the dispatcher has read it.
            Dispatcher.Invoke(() =>
            {
                sequence = this.DataContext as SequenceModel;
            });
            // The loop below reads each ClipInfo's dBeginTime as the clip's new ClipIn and takes
            // the row order as the clip order on the track.
            if (sequence != null) AudioSyncHelper.Sync(clipInfosList, syncType);

            // sequence is used here whether or not the check above was true.
            int docId = sequence.DocID;
            Sequence seq = DocumentManager.GetDocument(docId).Sequence;

            int rowIndex = 0;
            // Walks the tracks with the same filter as AllPreSync_ClickAsync, so rowIndex advances
            // in step with the rows; the tracks' SyncOpen flags and types must not change while
            // the thread runs.
            for (int i = 0; i < seq.GetTrackCount(); i++)
            {
                Track track = seq.GetTrack(i);
                if (track.SyncOpen && IsValidSyncTrack(track.Type, syncType) && track.GetClipCount() > 0)
                {
                    for (int j = 0; j < clipInfosList[rowIndex].Count; j++)
                    {
                        ClipInfo clipInfo = clipInfosList[rowIndex][j];

                        // If the clip for row position j sits elsewhere on the track, the two
                        // clips swap places, so the clip order on the track follows the row order.
                        int rightClipIndex = GetClipIndex(track, clipInfo.nId);
                        if (rightClipIndex != j)
                        {
                            Clip oldClip = track.GetClip(j);
                            Clip oldClip1 = track.GetClip(rightClipIndex);
                            track.SetClipAt(j, oldClip1);
                            track.SetClipAt(rightClipIndex, oldClip);
                        }
                        Clip clip = track.GetClip(j);
                        // Moves the clip without changing its length: a clip at 3..8 with
                        // dBeginTime 5 gets timeOffset 2 and becomes 5..10.
                        double clipTime = clip.ClipIn;
                        clip.ClipIn = clipInfo.dBeginTime;
                        double timeOffset = clip.ClipIn - clipTime;
                        clip.ClipOut = clip.ClipOut + timeOffset;
                    }
                    rowIndex++;
                }
            }

            // Back on the UI thread: rebuild the models, widen the range when the clips now reach
            // past it, refresh the main tracks in the preview, rebuild the PIP and title clips,
            // and drop any selection on a linked track.
            Dispatcher.Invoke(() =>
            {
                sequence.OnDocumentChanged(null, null);

                double pos = sequence.GetLargestTrackLen();
                if (sequence.RangeEnd <= pos)
                {
                    sequence.RangeEnd = pos + sequence.VisibleTimespan / 2;
                }

                PreviewControl._previewControl.RefreshAllMainTrack();
                _timeLineControl.RefreshPipClip();

                RefreshClipChoose();
            });

            // BeginInvoke queues the closing of the progress UI after the work already sent to the
            // dispatcher.
            Dispatcher.BeginInvoke
                (
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        _nomarlDialog.Hide();
                        MainWindow._mainWindow.ProgressBarNomal.Visibility = Visibility.Collapsed;
                    })
                );
        }

		/// <summary>
		/// Linear search by clip id; returns -1 when the track has no such clip.
		/// </summary>
		private int GetClipIndex(Track track, ulong id)
		{
			for (int i = 0; i < track.GetClipCount(); i++)
			{
				Clip clip = track.GetClip(i);
				if (clip.Id == id) return i;
			}
			return -1;
		}

		#endregion

		#region TrackHead
		/// <summary>
		/// The header's index in _TrackHeadModels is used as the track index in the sequence, so
		/// the two lists must stay in the same order. The old SyncOpen value goes into the undo
		/// entry before the toggled model value is copied onto the track.
		/// </summary>
		public void HeadSyncSwitch_Click(object sender, RoutedEventArgs e)
		{
			if (_TrackHeadModels == null) return;
			ToggleButton button = sender as ToggleButton;
			TrackHeadModel model = button.DataContext as TrackHeadModel;
			int trackIndex = _TrackHeadModels.IndexOf(model);

			Document document = DocumentManager.GetDocument(_docId);
			Track trackActiveted = document.Sequence.GetTrack(trackIndex);
            TrackUndoRedoItem unDoRedoItem = new TrackUndoRedoItem(TrackActionType.Sync);
            unDoRedoItem.TrackID = trackActiveted.Id;
            unDoRedoItem.IsChecked = trackActiveted.SyncOpen;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(unDoRedoItem, true);    
			trackActiveted.SyncOpen = model.TrackSyncOpen;
		}

		/// <summary>
		/// Same pattern as the sync switch, but for SoundOpen; afterwards the preview recomputes
		/// which audio clips play.
		/// </summary>
		public void HeadSoundSwitch_Click(object sender, RoutedEventArgs e)
		{
			if (_TrackHeadModels == null) return;
			ToggleButton button = sender as ToggleButton;
			TrackHeadModel model = button.DataContext as TrackHeadModel;
			int trackIndex = _TrackHeadModels.IndexOf(model);

			Document document = DocumentManager.GetDocument(_docId);
			Track trackActiveted = document.Sequence.GetTrack(trackIndex);
            TrackUndoRedoItem unDoRedoItem = new TrackUndoRedoItem(TrackActionType.Mute);
            unDoRedoItem.TrackID = trackActiveted.Id;
            unDoRedoItem.IsChecked = trackActiveted.SoundOpen;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(unDoRedoItem, true);
			trackActiveted.SoundOpen = model.TrackSoundOpen;

			PreviewControl._previewControl.UpdateAudioClip();
		}

		private void TrackHeadVideoSetting_Click(object sender, RoutedEventArgs e)
		{
		}
		private void TrackHeadAudioSetting_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Toggles keystroke capture for the clicked track and flips both the header flag and the
		/// track flag. On enable it shows the hook window and starts the hook; during recording it
		/// also adds a growing keystroke clip at the red cursor. On disable it stops the hook and,
		/// during recording, closes the track's growing clip.
		/// </summary>
		public void KeystrokeEnable_Click(object sender, RoutedEventArgs e)
		{
			if (this._TrackHeadModels == null)
				return;

			LocalCheckBox checkBox = sender as LocalCheckBox;
			TrackHeadModel dataContext = checkBox.DataContext as TrackHeadModel;
			int trackIndex = this._TrackHeadModels.IndexOf(dataContext);
			Document document = DocumentManager.GetDocument(this._docId);
			Track track = document.Sequence.GetTrack(trackIndex);
			dataContext.KeystrokeAvailable = !dataContext.KeystrokeAvailable;
			track.KeystrokeEnable = !track.KeystrokeEnable;
			if (dataContext.KeystrokeAvailable)
			{
				if (this.keystrokeWindow == null)
				{
					this.keystrokeWindow = new Controls.Dialog.KeystrokeHookWindow();
				}
				this.keystrokeWindow.Show();
				this.keystrokeWindow.HookStart();
				// During recording a new Keystroke clip starts at RulerSlider.CurrentValue with no
				// length; ClipOutNeedUpdate lets its end follow the recording.
				if (this.IsRecording)
				{
					Clip.ClipType clipType = MultiCamCaptureEditor.Clip.ClipType.Keystroke;
					ulong id = track.Id;
					Track keystrokeTrack = track;
					// id is the track's own id, so the keystroke clip goes onto the clicked track.
					if (id != ulong.MaxValue)
					{
						int keystrokeTrackIndex = document.Sequence.GetTrackIndex(id);
						Clip clipEx = DocumentActions.AddClip(this.DocId, id, this.RulerSlider.CurrentValue, 0, 0, clipType);
						clipEx.ClipOutNeedUpdate = true;
						clipEx.SourceTrack = track;
						clipEx.IsRecording = true;
						// Any clip found at the cursor on this track after the add is split there
						// with SplitClip.
						Clip clipAt = keystrokeTrack.GetClipAt(this.RulerSlider.CurrentValue, false, true);
						if (clipAt != null)
						{
							_timeLineControl.SplitClip(DocId, keystrokeTrack.Id, clipAt, this.RulerSlider.CurrentValue);
						}
						SequenceModel sequenceModel = this.DataContext as SequenceModel;
						sequenceModel.TrackModels[keystrokeTrackIndex].Refresh(keystrokeTrack);
					}
				}
			}
			else
			{
				if (this.keystrokeWindow != null)
				{
					this.keystrokeWindow.HookStop();
					if (this.IsRecording)
					{
						// Closes the growing clip: it stops recording, its end stops following,
						// and MaxMarkOut is set to its current MarkOut.
						Clip updatingClip = track.GetUpdatingClip();
						updatingClip.IsRecording = false;
						updatingClip.ClipOutNeedUpdate = false;
						(updatingClip as KeystrokeClip).MaxMarkOut = updatingClip.MarkOut;
					}
				}
			}
			this.SelectTrack(track.Id);
			this.UpdateKeystrokeButtonStatus();
		}

		/// <summary>
		/// Opens the font dialog for the sequence's keystroke track, whichever header was clicked.
		/// </summary>
		public void TrackHeadKeystrokeFontSetting_Click(object sender, RoutedEventArgs e)
		{
			if (this._TrackHeadModels == null)
				return;

			Document document = DocumentManager.GetDocument(this._docId);
			Track keystrokeTrack = document.Sequence.GetKeystrokeTrack();
			KeystrokeFontSettingDialog fontSettingDialog = new KeystrokeFontSettingDialog();
			fontSettingDialog.Owner = (Window)MainWindow._mainWindow;
			fontSettingDialog.ShowActivated = true;
			fontSettingDialog.UpdateTrack(keystrokeTrack);
			fontSettingDialog.ShowDialog();
		}

		/// <summary>
		/// ColorPickerWindow.ShowDialog returns true when a color was chosen; only then is an undo
		/// entry made and the color applied.
		/// </summary>
		public void TrackHeadKeystrokeFontColor_Click(object sender, RoutedEventArgs e)
		{
			if (this._TrackHeadModels == null)
				return;
			Document document = DocumentManager.GetDocument(this._docId);
			Track keystrokeTrack = document.Sequence.GetKeystrokeTrack();
			Color selectedColor;
			if (ColorPickerWindow.ShowDialog(out selectedColor, keystrokeTrack.FontColor, null, true))
			{
				// The undo entry records the whole keystroke style (size, family, both colors,
				// height), so undo restores all of it, not just the changed color.
				KeystrokeSettingUndoRedoItem sam = new KeystrokeSettingUndoRedoItem();
				sam.TrackID = keystrokeTrack.Id;
				sam.TextFontSize = keystrokeTrack.FontSize;
				sam.TextFontFamily = keystrokeTrack.FontFamily;
				sam.FontColor = keystrokeTrack.FontColor;
				sam.BackgroundColor = keystrokeTrack.BackgroundColor;
				sam.Height = keystrokeTrack.PIPPosition.PercentH;
				HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(sam, false);
				keystrokeTrack.FontColor = selectedColor;
				// SeekCurrent redraws the preview frame so the new color shows at once.
				PreviewControl._previewControl.SeekCurrent();
			}
		}

		public void TrackHeadKeystrokeBackgroundColor_Click(object sender, RoutedEventArgs e)
		{
			if (this._TrackHeadModels == null)
				return;
			Document document = DocumentManager.GetDocument(this._docId);
			Track keystrokeTrack = document.Sequence.GetKeystrokeTrack();
			Color selectedColor;
			if (ColorPickerWindow.ShowDialog(out selectedColor, keystrokeTrack.BackgroundColor, null, true))
			{
				KeystrokeSettingUndoRedoItem sam = new KeystrokeSettingUndoRedoItem();
				sam.TrackID = keystrokeTrack.Id;
				sam.TextFontSize = keystrokeTrack.FontSize;
				sam.TextFontFamily = keystrokeTrack.FontFamily;
				sam.FontColor = keystrokeTrack.FontColor;
				sam.BackgroundColor = keystrokeTrack.BackgroundColor;
				sam.Height = keystrokeTrack.PIPPosition.PercentH;
				HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(sam, false);
				keystrokeTrack.BackgroundColor = selectedColor;
				PreviewControl._previewControl.SeekCurrent();
			}
		}

		/// <summary>
		/// Opens camera settings for the header's track, except while the preview is recording or
		/// the track's camera is stopped, when the click does nothing. A new dialog is built for
		/// every click.
		/// </summary>
		public void TrackHeadCameraSetting_ClickAsync(object sender, RoutedEventArgs e)
		{
			TrackHeadModel model = (sender as Button).DataContext as TrackHeadModel;
			ulong trackId = model.TrackId;
			Document document = DocumentManager.GetDocument(DocId);
			Track track = document.Sequence.GetTrack(trackId);

			if (PreviewControl._previewControl.IsRecording == true || track.IsCameraStopped == true)
			{
			}
			else
			{
				CammeraSettings_Dialog cameraSettings = LibraryControl._libraryControl.cameraSettings;
				cameraSettings = new CammeraSettings_Dialog();
				cameraSettings.CameraSetting_Init(trackId);
				cameraSettings.Owner = MainWindow._mainWindow;
				cameraSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                cameraSettings.ShowDialog();
			}

		}
		#endregion

		#region Picture In Picture
		private void ToggleMenuFlyoutItem_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// The position menus built by PIPPositionButton_Click put UpLeft at 0, UpRight at 1,
		/// BottomLeft at 2 and BottomRight at 3; this handler checks item 1 and unchecks the rest.
		/// </summary>
		private void PIPUpperRight_Click(object sender, RoutedEventArgs e)
		{
			MenuItem upperRightMenu = sender as MenuItem;
			TrackHeadModel trackHeadModel = upperRightMenu.DataContext as TrackHeadModel;
			ContextMenu contextMenu = upperRightMenu.Parent as ContextMenu;
			for (int i = 0; i < contextMenu.Items.Count; i++)
			{
				if (i == 1)
					(contextMenu.Items[i] as MenuItem).IsChecked = true;
				else
					(contextMenu.Items[i] as MenuItem).IsChecked = false;
			}
			ulong trackId = trackHeadModel.TrackId;
			// The undo entry is taken before ChangePipPosition so that it holds the previous
			// position.
			AddPIPundoRedo(trackId);
			PreviewControl._previewControl.ChangePipPosition(PreviewControl._previewControl.Previewcanvas, trackId, new PipPosition(PipPosition.UpRight), PipIconPosition.UpRight);
            contextMenu.IsOpen = false;
        }

        private void PIPUpperLeft_Click(object sender, RoutedEventArgs e)
		{
			MenuItem upperLeftMenu = sender as MenuItem;
			TrackHeadModel trackHeadModel = upperLeftMenu.DataContext as TrackHeadModel;
			ContextMenu contextMenu = upperLeftMenu.Parent as ContextMenu;
			for (int i = 0; i < contextMenu.Items.Count; i++)
			{
				if (i == 0)
					(contextMenu.Items[i] as MenuItem).IsChecked = true;
				else
					(contextMenu.Items[i] as MenuItem).IsChecked = false;
			}
			ulong trackId = trackHeadModel.TrackId;
			AddPIPundoRedo(trackId);
			PreviewControl._previewControl.ChangePipPosition(PreviewControl._previewControl.Previewcanvas, trackId, new PipPosition(PipPosition.UpLeft), PipIconPosition.UpLeft);
            contextMenu.IsOpen = false;
        }

		private void PIPBottomRight_Click(object sender, RoutedEventArgs e)
		{
			MenuItem bottomRightMenu = sender as MenuItem;
			TrackHeadModel trackHeadModel = bottomRightMenu.DataContext as TrackHeadModel;
			ContextMenu contextMenu = bottomRightMenu.Parent as ContextMenu;
			for (int i = 0; i < contextMenu.Items.Count; i++)
			{
				if (i == 3)
					(contextMenu.Items[i] as MenuItem).IsChecked = true;
				else
					(contextMenu.Items[i] as MenuItem).IsChecked = false;
			}
			ulong trackId = trackHeadModel.TrackId;
			AddPIPundoRedo(trackId);
			PreviewControl._previewControl.ChangePipPosition(PreviewControl._previewControl.Previewcanvas, trackId, new PipPosition(PipPosition.BottomRight), PipIconPosition.BottomRight);
            contextMenu.IsOpen = false;
        }

		private void PIPBottomLeft_Click(object sender, RoutedEventArgs e)
		{
			MenuItem bottomLeftMenu = sender as MenuItem;
			TrackHeadModel trackHeadModel = bottomLeftMenu.DataContext as TrackHeadModel;
			ContextMenu contextMenu = bottomLeftMenu.Parent as ContextMenu;
			for (int i = 0; i < contextMenu.Items.Count; i++)
			{
				if (i == 2)
					(contextMenu.Items[i] as MenuItem).IsChecked = true;
				else
					(contextMenu.Items[i] as MenuItem).IsChecked = false;
			}
			ulong trackId = trackHeadModel.TrackId;
			AddPIPundoRedo(trackId);
			PreviewControl._previewControl.ChangePipPosition(PreviewControl._previewControl.Previewcanvas, trackId, new PipPosition(PipPosition.BottomLeft), PipIconPosition.BottomLeft);
            contextMenu.IsOpen = false;
        }

		/// <summary>
		/// Records a PIP track's current layout (button style, position copy, icon position) as a
		/// Position undo entry. It must be called before the position changes, and the sequence
		/// model needs a header with this track id, because First throws when none matches.
		/// </summary>
		private void AddPIPundoRedo(ulong trackId)
		{
			PIPUndoRedoItem sAction = new PIPUndoRedoItem(PIPActionType.Position);
			sAction.PIPActionType = PIPActionType.Position;
			Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
			Sequence seq = document.Sequence;
			Track track = seq.GetTrack(trackId);
			sAction.PositionStyle = (_timeLineControl.DataContext as SequenceModel).TrackHeadModels.First(item => item.TrackId == trackId).PIPButtonStyle;
			sAction.Position.Copy(track.PIPPosition);
            sAction.TrackPIPIconPosition = track.PIPIconPosition;
            sAction.TrackID = trackId;
			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(sAction, true);
		}
		#endregion

		/// <summary>
		/// Ignored while recording; a null IsChecked (indeterminate) makes no change. Otherwise an
		/// undo entry is pushed and WaveFormAction applies the toggle.
		/// </summary>
		private void AllAudioSync_Click(object sender, RoutedEventArgs e)
		{
			if (PreviewControl._previewControl.IsRecording == true) return;
			if (AllAudioSync.IsChecked != null)
			{
				TimelineUndoRedoItem timelineUndoRedoItem = new TimelineUndoRedoItem(TimelineActionType.WaveForm);
				HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(timelineUndoRedoItem, true);

				WaveFormAction();
			}
		}

		/// <summary>
		/// Turns waveform drawing on or off for the clips of MultiCam, Picture, Title and PIP track
		/// models; other track types are skipped. When replayed from undo or redo it first flips
		/// the toggle, because the entry stands for a toggle.
		/// </summary>
		public void WaveFormAction(bool isFromUndoRedo=false)
		{
			if (isFromUndoRedo)
				AllAudioSync.IsChecked = !AllAudioSync.IsChecked;

			if (AllAudioSync.IsChecked == true)
			{
				SettingManager.GetData().IsShowWaveForm = true;

				SequenceModel csm = _timeLineControl.DataContext as SequenceModel;
				foreach (TrackModel tm in csm.TrackModels)
				{
					// Skips every track except MultiCam, Picture, Title and PIP; the Keystroke
					// test never changes the result, since a Keystroke track already fails the
					// first four checks.
					if ((tm.TrackType != Track.TrackType.MultiCam) && (tm.TrackType != Track.TrackType.Picture)
						&& (tm.TrackType != Track.TrackType.Title) && (tm.TrackType != Track.TrackType.PIP)
						|| (tm.TrackType == Track.TrackType.Keystroke))
					{
						continue;
					}
					ulong trackId = tm.TrackId;
					foreach (ClipModel cm in tm.ClipModels)
					{
						// Video, camera and screen clips that carry an AudioSyncId are skipped and
						// keep their current state.
						if ((cm.RealClip.AudioSyncId != 0) && ((cm.RealClip.Type == MultiCamCaptureEditor.Clip.ClipType.Video) || (cm.RealClip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera) || (cm.RealClip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)))
						{
							continue;
						}

						// A negative pixel shift when the clip starts left of the view: ClipIn 10,
						// view start 16, span 60 and width 600 give (10-16)/60*600 = -60.
						if (cm.ClipIn <= csm.VisibleStartTime) cm.WaveFormXShift = (cm.ClipIn - csm.VisibleStartTime) / csm.VisibleTimespan * TrackTreeControl._trackTreeControl.ActualWidth;
						else
                            cm.WaveFormXShift = 0;

						// Width of the whole clip in pixels at the current zoom.
						cm.ClipFullLen = ((cm.ClipOut - cm.ClipIn) / csm.VisibleTimespan) * TrackTreeControl._trackTreeControl.ActualWidth;
						cm.RealClip.GetWaveData();
						cm.RealClip.IsWaveForm = true;
						cm.Refresh(cm.RealClip);

                        // in1 and out1 are the visible part of the clip measured from the view
                        // start and clamped at 0. For a view of 16..76 and a clip of 10..40, in1 =
                        // 0 and out1 = 24, so ClipLen is 24/60*600 = 240 px and ClipVisibleInTime
                        // is 16.
                        double in1 = Math.Max(cm.ClipIn - TrackTreeControl._trackTreeControl.VisibleStartTime, 0);
                        double out1 = Math.Max(Math.Min((TrackTreeControl._trackTreeControl.VisibleStartTime + TrackTreeControl._trackTreeControl.VisibleTimespan), cm.ClipOut) - TrackTreeControl._trackTreeControl.VisibleStartTime, 0);

						cm.ClipInLen = in1 / TrackTreeControl._trackTreeControl.VisibleTimespan * TrackTreeControl._trackTreeControl.ActualWidth;
						cm.ClipLen = Math.Max(out1 - in1, 0) / TrackTreeControl._trackTreeControl.VisibleTimespan * TrackTreeControl._trackTreeControl.ActualWidth;
                        cm.ClipVisibleInTime = cm.ClipIn > TrackTreeControl._trackTreeControl.VisibleStartTime ? cm.ClipIn : TrackTreeControl._trackTreeControl.VisibleStartTime;
                        cm.ClipVisibleTimeLen = Math.Max(out1 - in1, 0);
						// The waveform image uses the integer zoom level of the slider.
						cm.TimelineLevel = (int)_timeLineControl.TickFrequencySlider.Value;
						cm.RefreshWaveImage();
					}
				}
			}
			else
			{
				// Turning off clears IsWaveForm on the same set of tracks and refreshes each clip
				// model.
				SettingManager.GetData().IsShowWaveForm = false;
				SequenceModel csm = _timeLineControl.DataContext as SequenceModel;
				foreach (TrackModel tm in csm.TrackModels)
				{
					if ((tm.TrackType != Track.TrackType.MultiCam) && (tm.TrackType != Track.TrackType.Picture)
						 && (tm.TrackType != Track.TrackType.Title) && (tm.TrackType != Track.TrackType.PIP)
						|| (tm.TrackType == Track.TrackType.Keystroke))
					{
						continue;
					}
					ulong trackId = tm.TrackId;
					foreach (ClipModel cm in tm.ClipModels)
					{
						cm.RealClip.IsWaveForm = false;
						cm.Refresh(cm.RealClip);
					}
				}
			}
		}

        /// <summary>
        /// Per-clip version of WaveFormAction, used when a single clip changes. It returns when the
        /// clip has no model, when it is an audio-synced video, camera or screen clip, or when it
        /// lies fully outside the visible window.
        /// </summary>
        public void WaveFormActionForClip(Clip clip)
        {
            SequenceModel csm = _timeLineControl.DataContext as SequenceModel;
            TrackModel tm = csm.TrackModels.FirstOrDefault(item => item.TrackId == clip.ClipTrack.Id);
            if (tm == null)
            {
                return;
            }

            ClipModel cm = tm.ClipModels.FirstOrDefault(item => item.ClipId == clip.Id);
            if (cm == null)
            {
                return;
            }

			if (AllAudioSync.IsChecked.HasValue && AllAudioSync.IsChecked.Value)
			{
                if ((clip.Type == MultiCamCaptureEditor.Clip.ClipType.Video || clip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || clip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture) && clip.AudioSyncId != 0)
                {
                    return;
                }

                // A clip that ends at the view start or begins at the view end is outside the
                // window and keeps its current state.
                if (cm.ClipOut <= csm.VisibleStartTime || cm.ClipIn >= csm.VisibleStartTime + csm.VisibleTimespan)
                    return;

                if (cm.ClipIn <= csm.VisibleStartTime)
                    cm.WaveFormXShift = (cm.ClipIn - csm.VisibleStartTime) / csm.VisibleTimespan * TrackTreeControl._trackTreeControl.ActualWidth;
                else
                    cm.WaveFormXShift = 0;

                cm.ClipFullLen = ((cm.ClipOut - cm.ClipIn) / csm.VisibleTimespan) * TrackTreeControl._trackTreeControl.ActualWidth;
                clip.IsWaveForm = true;
                cm.RealClip.GetWaveData();
                cm.Refresh(cm.RealClip);

                double in1 = Math.Max(cm.ClipIn - TrackTreeControl._trackTreeControl.VisibleStartTime, 0);
                double out1 = Math.Max(Math.Min((TrackTreeControl._trackTreeControl.VisibleStartTime + TrackTreeControl._trackTreeControl.VisibleTimespan), cm.ClipOut) - TrackTreeControl._trackTreeControl.VisibleStartTime, 0);

                cm.ClipInLen = in1 / TrackTreeControl._trackTreeControl.VisibleTimespan * TrackTreeControl._trackTreeControl.ActualWidth;
                cm.ClipLen = Math.Max(out1 - in1, 0) / TrackTreeControl._trackTreeControl.VisibleTimespan * TrackTreeControl._trackTreeControl.ActualWidth;
                cm.ClipVisibleInTime = cm.ClipIn > TrackTreeControl._trackTreeControl.VisibleStartTime ? cm.ClipIn : TrackTreeControl._trackTreeControl.VisibleStartTime;
                cm.ClipVisibleTimeLen = Math.Max(out1 - in1, 0);
                cm.TimelineLevel = (int)_timeLineControl.TickFrequencySlider.Value;
                cm.RefreshWaveImage();
            }
			else if(AllAudioSync.IsChecked.HasValue == false || !AllAudioSync.IsChecked.Value)
			{
                clip.IsWaveForm = false;
                cm.Refresh(cm.RealClip); 
            }
        }

		/// <summary>
		/// Setting Value raises TickFrequencySlider_ValueChanged, which rescales the ruler and the
		/// visible window.
		/// </summary>
		public void SetTickFrequencySlider_Value(int value)
		{
			TickFrequencySlider.Value = value;
		}
		/// <summary>
		/// Maps the zoom level (1 to 16) to ruler spacing and visible window size, then sets
		/// RangeEnd, VisibleTimespan and VisibleStartTime of the model.
		/// </summary>
		private void TickFrequencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
            double curValue = e.NewValue;
			// Level 0 and a missing DataContext change nothing.
			if (curValue == 0) return;
			if (this.DataContext == null) return;

			double lineInterval = 1 * 60;//60 seconds
			double lineCount = 5 * 60;//5 mins
			double WindowSize = 1.5 * 60;//1.5 mins

			// Level 16 is the closest zoom (window 0.6) and level 1 the widest (interval 3600,
			// count 18000, window 5400). From level 13 down, count is 5 × interval and the window
			// is 1.5 × interval, so level 10 gives 60, 300 and 90. Any value not listed keeps the
			// defaults above, which equal level 10.
			switch ((int)curValue)
			{
				case 16:
					lineInterval = 1;
					lineCount = 2;
					WindowSize = 0.6;
					break;
				case 15:
					lineInterval = 1;
					lineCount = 4;
					WindowSize = 1.2;
					break;
				case 14:
					lineInterval = 1;
					lineCount = 6;
					WindowSize = 1.8;
					break;
				case 13:
					lineInterval = 2;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 12:
					lineInterval = 6;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 11:
					lineInterval = 20;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;

				case 10:
					lineInterval = 60;//60 seconds
					lineCount = 5 * lineInterval;//5 mins
					WindowSize = 1.5 * lineInterval;//1.5 mins			
					break;
				case 9:
					lineInterval = 120;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 8:
					lineInterval = 180;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 7:
					lineInterval = 360;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 6:
					lineInterval = 720;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 5:
					lineInterval = 1080;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 4:
					lineInterval = 1440;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 3:
					lineInterval = 1800;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 2:
					lineInterval = 2160;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
				case 1:
					lineInterval = 3600;
					lineCount = 5 * lineInterval;
					WindowSize = 1.5 * lineInterval;
					break;
			}
							
			// Sets the ruler's tick interval and count for this level.
			Ruler._rulerThis.setSpEx(lineInterval, lineCount);

			double timespan = WindowSize;

			// Zoom centers on the red cursor in record view and on the white cursor in edit view.
			double time = PreviewControl._previewControl.IsRecordView ? (this.DataContext as SequenceModel).CurrentTime : (this.DataContext as SequenceModel).WhiteCurrentTime;

			// end is the later of the cursor and the longest track, so the range covers both.
			double end = Math.Max(time, (this.DataContext as SequenceModel).GetLargestTrackLen());
			// Empty timeline: zooming out only widens the range when the new window is larger than
			// RangeEnd; zooming in sets both the window and RangeEnd to WindowSize, since end is
			// 0.
			if (end == 0)
			{
				if (e.NewValue < e.OldValue)
				{
					if (timespan > (this.DataContext as SequenceModel).RangeEnd)
					{
						(this.DataContext as SequenceModel).VisibleTimespan = WindowSize;
						(this.DataContext as SequenceModel).RangeEnd = timespan;
					}
				}
				else
				{
					(this.DataContext as SequenceModel).VisibleTimespan = WindowSize;
					timespan = end;
					(this.DataContext as SequenceModel).RangeEnd = timespan + (this.DataContext as SequenceModel).VisibleTimespan;
				}
			}
			else
			{
				// Both directions set RangeEnd to max(end + window/2, window) and center the view
				// on the cursor, no earlier than 0. With end 200, window 90 and cursor 100,
				// RangeEnd is 245 and VisibleStartTime is 55.
				if (e.NewValue < e.OldValue)
				{
					timespan = Math.Max(end + WindowSize / 2, WindowSize);
					(this.DataContext as SequenceModel).RangeEnd = timespan;
					(this.DataContext as SequenceModel).VisibleTimespan = WindowSize;
					(this.DataContext as SequenceModel).VisibleStartTime = Math.Max(0, time - WindowSize / 2);
				}
				else
				{
					timespan = Math.Max(end + WindowSize / 2, WindowSize);
					(this.DataContext as SequenceModel).VisibleTimespan = WindowSize;
					(this.DataContext as SequenceModel).RangeEnd = timespan;
					(this.DataContext as SequenceModel).VisibleStartTime = Math.Max(0, time - WindowSize / 2);
				}
			}
		}

		/// <summary>
		/// Steps the zoom down by one level, stopping at 0.
		/// </summary>
		private void TickSliderReduce_Click(object sender, RoutedEventArgs e)
		{
			if (!(TickFrequencySlider.Value == 0))
				TickFrequencySlider.Value -= 1;
		}

		/// <summary>
		/// Steps the zoom up by one level, stopping at 16, the closest level.
		/// </summary>
		private void TickSliderAdd_Click(object sender, RoutedEventArgs e)
		{
			if (!(TickFrequencySlider.Value == 16))
				TickFrequencySlider.Value += 1;
		}

		/// <summary>
		/// Adds the sequence's PIP track; when one already exists the click does nothing.
		/// </summary>
		private void AddPIP_Click(object sender, RoutedEventArgs e)
		{
			Document document = DocumentManager.GetDocument(DocId);
			Sequence seq = document.Sequence;
			int pipCount = 0;

			for (int i = 0; i < seq.GetTrackCount(); i++)
			{
				if (seq.GetTrack(i).Type == Track.TrackType.PIP)
				{
					++pipCount;
				}
			}

			if (pipCount > 0)
			{
				return;
			}

			// The button is disabled first; UpdateAddPIPButtonState enables it again once no PIP
			// track remains.
			AddPIP.IsEnabled = false;

			ulong pipId = DocumentActions.AddTrack(_docId, Track.TrackType.PIP, null);

			PreviewControl._previewControl.AddPIP(pipId);
			document.NotifyDocumentChanged(DocumentChangedEventArgs.ChangeType.AddPIP);
			if (LibraryPage._libraryPage != null)
				LibraryControl._libraryControl.AddPIPTrackButton(pipId);

			// The undo entry keeps the new track id and the track that was selected before.
			PIPUndoRedoItem unDoRedoItem = new PIPUndoRedoItem(PIPActionType.Add);
			unDoRedoItem.TrackID = pipId;
			unDoRedoItem.SelectedTrackID = SelectTrackId;
			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(unDoRedoItem, true);

			// A new PIP track starts on the blank source with an empty selection, then becomes the
			// selected track, and any selected clip is cleared.
			Track track = seq.GetTrack(pipId);
			track.IsTrackSelectEmpty = true;
			track.SelectCameraTrackId = LibraryControl.BLANK_TRACK_ID;
			SelectTrack(pipId);
			DeselectCurrentClip();

		}

		/// <summary>
		/// Enables the Cut and Transition buttons for the selected track at the given time. Both
		/// are turned off on the record view during a live recording, except that Transition stays
		/// on when the main track has a growing clip. When the selected track is not found, the
		/// method returns without touching the Transition button.
		/// </summary>
		public void UpdateCutButton(Sequence seq, double time)
		{
			if (IsRecording && PreviewControl._previewControl.IsRecordView)
			{
				CutButton.IsEnabled = false;
			}
			else
			{
				Track curTrack = seq.GetTrack(SelectTrackId);
				if (curTrack == null) return;

				// Cut is possible only where the selected track has a clip at that time.
				CutButton.IsEnabled = curTrack.IfTrackCoverTime(time);
			}


			// During live recording Transition needs a main track with a growing clip; otherwise
			// it needs a main track where IfTxTrackCoverTime allows one at that time.
			if (IsRecording && PreviewControl._previewControl.IsRecordView)
			{
				Track curTrack = seq.GetTrack(SelectTrackId);
				if (curTrack == null) return;
				if (curTrack.IsMainTrack() && curTrack.GetUpdatingClip() != null)
					TransitionButton.IsEnabled = true;
				else TransitionButton.IsEnabled = false;
			}
			else
			{
				Track curTrack = seq.GetTrack(SelectTrackId);
				if (curTrack == null) return;
				if (!curTrack.IsMainTrack()) TransitionButton.IsEnabled = false;
				else TransitionButton.IsEnabled = curTrack.IfTxTrackCoverTime(time);
			}

		}
		/// <summary>
		/// Enables Mark for the selected clip and sets its Tag to "mark" or "unmark". It is
		/// disabled with no selection, on MultiCam, PIP, Title or Keystroke tracks, when the time
		/// lies outside the clip (the clip's ends count as inside), or while the clip is still
		/// growing.
		/// </summary>
		public void UpdateMarkButton(Sequence seq, double time)
		{
			Clip curClip = seq.ClipSeleted;

			if (curClip == null)
			{
				MarkButton.IsEnabled = false;
			}
			else
			{
				if ((curClip.ClipTrack.Type == Track.TrackType.MultiCam) || (curClip.ClipTrack.Type == Track.TrackType.PIP) || (curClip.ClipTrack.Type == Track.TrackType.Title) || (curClip.ClipTrack.Type == Track.TrackType.Keystroke))
				{
					MarkButton.IsEnabled = false;
				}
				else if ((time < curClip.ClipIn) || (time > curClip.ClipOut) || (curClip.ClipOutNeedUpdate == true))
				{
					MarkButton.IsEnabled = false;
				}
				else
				{
					// Without a marker the button adds one; with a marker it removes it when the
					// cursor is within MarkerCoverTime's hit zone, and otherwise it moves the
					// marker.
					if(curClip.MarkTimeVisib == Visibility.Collapsed)
					{
						MarkButton.Tag = "mark";
						MarkButton.IsEnabled = true;
					}
					else
					{
						if (MarkerCoverTime(curClip, time))
						{
							MarkButton.Tag = "unmark";
							MarkButton.IsEnabled = true;
						}
						else
						{
							MarkButton.Tag = "mark";
							MarkButton.IsEnabled = true;
						}
					}
				}
			}
		}
		/// <summary>
		/// Refreshes every edit button at the active cursor: the red cursor in record view, the
		/// white cursor otherwise.
		/// </summary>
		public void UpdateEditButtonState()
		{
            double time = PreviewControl._previewControl.IsRecordView ? Ruler._rulerThis.CurrentValue : Ruler._rulerThis.WhiteCurrentValue;

            Sequence seq = DocumentManager.GetDocument(_docId).Sequence;

            UpdateRecordingControlPanelVis();

			UpdateCutButton(seq, time);
			UpdateMarkButton(seq, time);

			UpdateSourceCutButtonState(seq, time);

			UpdateAddPIPButtonState();
		}
		/// <summary>
		/// Add PIP is enabled only while the sequence has no PIP track.
		/// </summary>
		public void UpdateAddPIPButtonState()
		{
			Document document = DocumentManager.GetDocument(DocId);
			Sequence seq = document.Sequence;
			int pipCount = 0;

			for (int i = 0; i < seq.GetTrackCount(); i++)
			{
				if (seq.GetTrack(i).Type == Track.TrackType.PIP)
				{
					++pipCount;
				}
			}

			if (pipCount > 0)
			{
				AddPIP.IsEnabled = false;
			}
			else
			{
				AddPIP.IsEnabled = true;
			}
		}

		/// <summary>
		/// A selected clip on a recording track enables the recording buttons and disables the
		/// source buttons; any other selected clip does the reverse, and no selection disables both
		/// sets.
		/// </summary>
		public void UpdateEditButtonsEx()
		{
			Sequence seq = DocumentManager.GetDocument(_docId).Sequence;

			if (seq.ClipSeleted != null)
			{
				if (seq.ClipSeleted.IsClipInRecordingTrack())
				{
					DisableEditButtons(false, true);
					EnableEditButtons(seq.ClipSeleted);
				}
				else
				{
					DisableEditButtons(true, false);
					EnableEditSourceButtons(seq.ClipSeleted);
				}
			}
			else
			{
				DisableEditButtons(true, true);
			}
		}
		/// <summary>
		/// Both control panels are hidden only on the record view during a live recording.
		/// </summary>
		public void UpdateRecordingControlPanelVis()
		{
			if (PreviewControl._previewControl.IsRecordView && IsRecording)
			{
				RecordingControlPanel.Visibility = Visibility.Hidden;
				SourceControlPanel.Visibility = Visibility.Hidden;
			}
			else
			{
				RecordingControlPanel.Visibility = Visibility.Visible;
				SourceControlPanel.Visibility = Visibility.Visible;
			}
		}
		/// <summary>
		/// Source Cut needs a selected clip on a source track, a time strictly inside the clip and
		/// a clip that is no longer growing; this matches CutClip, which ignores times on the
		/// clip's edges.
		/// </summary>
		public void UpdateSourceCutButtonState(Sequence seq, double time)
		{
			Clip curClip = seq.ClipSeleted;

			if (curClip == null)
			{
				SourceCutButton.IsEnabled = false;
			}
			else
			{

				if ((curClip.ClipTrack.Type == Track.TrackType.MultiCam) || (curClip.ClipTrack.Type == Track.TrackType.PIP) || (curClip.ClipTrack.Type == Track.TrackType.Title) || (curClip.ClipTrack.Type == Track.TrackType.Keystroke))
				{
					SourceCutButton.IsEnabled = false;
				}
				else if ((time <= curClip.ClipIn) || (time >= curClip.ClipOut) || (curClip.ClipOutNeedUpdate == true))
				{
					SourceCutButton.IsEnabled = false;
				}
				else
				{
					SourceCutButton.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Tests whether time falls within 7 pixels of the clip's marker, with pixels converted to
		/// time at the current zoom and the zone clamped to the clip. With span 60 and width 600,
		/// showPix is 0.7, so ClipIn 10 and MarkTime 5 give a zone of 14.3..15.7.
		/// </summary>
		private bool MarkerCoverTime(Clip curClip, double time)
		{
			SequenceModel sModel = this.DataContext as SequenceModel;
			double showTime = sModel.VisibleTimespan;
			double xShow = TrackTreeControl._trackTreeControl.ActualWidth;
			double xPix = 7;
			double showPix = (xPix / xShow) * showTime;
			double tipLeft = curClip.ClipIn + curClip.MarkTime - showPix;
			tipLeft = Math.Max(tipLeft, curClip.ClipIn);
			double tipRight = curClip.ClipIn + curClip.MarkTime + showPix;
			tipRight = Math.Min(tipRight, curClip.ClipOut);

			return (time >= tipLeft) && (time <= tipRight);
		}

		#region Edit Button Event
		/// <summary>
		/// Splits the clip under time into two clips on the same track. The right part is a copy
		/// that keeps the subclass (TitleClip, KeystrokeClip), takes over the right transition link
		/// and, during recording, the growing end. Clip 10..30 with MarkIn 2 cut at 18 gives a left
		/// part of 10..18 with MarkOut 10 and a right part of 18..30 with MarkIn 10.
		/// </summary>
		public void CutClip(double time, Track track, bool bNeedAddUndo = false)
		{
			Clip clip = track.GetClipAt(time);
			if (clip == null) return;

			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			int tackIndex = document.Sequence.GetTrackIndex(track.Id);

			// Title and keystroke clips go through their own copy constructors so the copy keeps
			// their type-specific data.
			Clip rightClip;
			if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
			{
				rightClip = new TitleClip(clip as TitleClip);
			}
			else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Keystroke)
			{
				rightClip = new KeystrokeClip(clip as KeystrokeClip);
			}
			else
			{
				rightClip = new Clip(clip, false);
			}

			// A cut exactly on either edge would leave an empty part, so it is ignored; the copy
			// made above is then dropped.
			if ((clip.ClipIn >= time) || (clip.ClipOut <= time))
			{
				return;
			}

            if (bNeedAddUndo)
            {
                HistoryActionManager.GlobalUndoAdd();

            }

			// Only the right part keeps growing while recording; for a keystroke clip the left
			// part's MaxMarkOut is fixed at the red cursor.
			if (PreviewControl._previewControl.IsRecording && clip.ClipOutNeedUpdate)
			{
				clip.ClipOutNeedUpdate = false;
				rightClip.ClipOutNeedUpdate = true;

				if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Keystroke)
				{
					(clip as KeystrokeClip).MaxMarkOut = RulerSlider.CurrentValue;
				}
			}

			// A transition on the right edge now belongs to the right part and is unlinked from
			// the left.
			if (clip.RightTxClip != null)
			{
				(clip.RightTxClip as TxClip).LeftClip = rightClip;
				rightClip.RightTxClip = clip.RightTxClip;
				clip.RightTxClip = null;
			}

			// The right part continues the same source: its MarkIn equals the left part's mark-in
			// plus the time cut off.
			rightClip.ClipIn = time;
			rightClip.MarkIn = time - clip.ClipIn + clip.MarkIn;
			//for avoid split pip clip as original videoclip had been choosed
			rightClip.Choosed = Visibility.Collapsed;
			clip.ClipOut = time;
			clip.MarkOut = rightClip.MarkIn;

			// The track model is refreshed by index, so the model list must match the sequence's
			// track order.
			track.AddClip(rightClip, false);
			(_timeLineControl.DataContext as SequenceModel).TrackModels[tackIndex].Refresh(track);

		}

		/// <summary>
		/// Splits clip at time and returns the new right part, or null for a transition. It is
		/// called from recording paths (thumbnail taps, black/blank, keystrokes) and recursively
		/// for transitions.
		/// </summary>
		public Clip SplitClip(int docId, ulong trackId, Clip clip, double time)
		{
			if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
			{
				TxClip txClip = clip as TxClip;
				// Transition with both neighbours: the left clip is extended by half the duration
				// and the right clip is pulled back by half, so the transition shrinks to zero
				// length at its middle. The neighbour now covering time is split, and
				// UpdateTxDuration is passed twice the Duration of the piece next to the
				// transition.
				double offset = txClip.Duration * 0.5;
				double duration = txClip.Duration;
				Clip rightClip = txClip.RightClip;
				Clip leftClip = txClip.LeftClip;
				if ((rightClip != null) && (leftClip != null))
				{
					leftClip.ClipOut += offset;
					leftClip.MarkOut += offset;

					rightClip.ClipIn -= offset;
					rightClip.MarkIn -= offset;

					txClip.ClipOut -= offset;
					txClip.MarkOut -= offset;
					txClip.ClipIn += offset;
					txClip.MarkIn += offset;

					// After the collapse ClipIn equals ClipOut, so this tests whether time is past
					// the middle: a transition at 10..12 collapses to 11, and time 11.5 splits the
					// right clip.
					if (((time - txClip.ClipIn) > (txClip.ClipOut - time)))
					{
						SplitClip(docId, trackId, rightClip, time);
                        txClip.UpdateTxDuration(rightClip.Duration * 2, false);
					}
					else
					{
						// The new right half of the left clip now sits next to the transition, so
						// the link moves to it.
						Clip splitClip = SplitClip(docId, trackId, leftClip, time);
						leftClip.RightTxClip = null;
						txClip.LeftClip = splitClip;
						splitClip.RightTxClip = txClip;
						txClip.UpdateTxDuration(splitClip.Duration * 2, false);
					}
				}
				else if (rightClip == null)
				{
					// No right neighbour: the left clip takes back the whole duration, the
					// transition collapses to time, and its new duration is the old duration minus
					// the split-off piece's Duration.
					leftClip.ClipOut += duration;
					leftClip.MarkOut += duration;

					txClip.MarkIn = 0;
					txClip.MarkOut = 0;
					txClip.ClipOut = time;
					txClip.ClipIn = time;

					Clip lastSplitClip=SplitClip(docId, trackId, leftClip, time);

					txClip.UpdateTxDuration(duration - lastSplitClip.Duration, false);
				}
				else if (leftClip == null)
				{
					// No left neighbour: the mirror case, where the right clip takes back the
					// duration before it is split.
					rightClip.ClipIn -= duration;
					rightClip.MarkIn -= duration;

					txClip.MarkIn = 0;
					txClip.MarkOut = 0;
					txClip.ClipOut = time;
					txClip.ClipIn = time;
					
					Clip lastSplitClip = SplitClip(docId, trackId, rightClip, time);

					rightClip.LeftTxClip = null;
					txClip.RightClip = lastSplitClip;
					lastSplitClip.LeftTxClip = txClip;

					txClip.UpdateTxDuration(duration - rightClip.Duration, false);
				}

				return null;
			}
			else
			{
				double insert = time;
				double clipOutReserve = clip.ClipOut;
				double markOutReserve = clip.MarkOut;
				// Mark-in of the right part: MarkOut - (ClipOut - time). Clip 10..30 with MarkOut
				// 22 split at 18 gives 22 - 12 = 10.
				double deltaTime = markOutReserve - (clipOutReserve - insert);

				// Color and keystroke clips have no source record, so a new empty record is
				// passed.
				MCCFileRecord record = new MCCFileRecord();
				if (clip.Type != MultiCamCaptureEditor.Clip.ClipType.Color && clip.Type != MultiCamCaptureEditor.Clip.ClipType.Keystroke)
				{
					record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
				}
				// The right part is created through DocumentActions.AddClip and copies the source
				// ids, rotation and source track.
				Clip rightClip = DocumentActions.AddClip(docId, trackId, insert, deltaTime, markOutReserve, clip.Type, record, clip.SourceIndex);
				rightClip.ClipOutNeedUpdate = false;
				rightClip.SourceClipId = clip.SourceClipId;
				rightClip.RotateDegree = clip.RotateDegree;
				rightClip.SourceTrack = clip.SourceTrack;

				// The left part ends at time and its MarkOut follows its new length.
				clip.ClipOut = time;
				clip.MarkOut = clip.MarkIn + clip.ClipOut - clip.ClipIn;
				clip.ClipOutNeedUpdate = false;

				return rightClip;
			}
		}

		/// <summary>
		/// Puts the tapped source onto the selected main track. During a live recording on the
		/// record view it starts a growing clip at the red cursor; otherwise ExchanggeClip replaces
		/// the span at the cursor with clips from the source track.
		/// </summary>
		public void OnThumbnailTapped(object sender)
		{
			SourceItem source = sender as SourceItem;

			ulong srcTrackId = source.TrackId;
			ulong desTrackId = SelectTrackId;
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			int sourceIndex = source.SourceIndex;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			Track srcTrack = document.Sequence.GetTrack(srcTrackId);
			Track desTrack = document.Sequence.GetTrack(desTrackId);
			// Nothing happens unless both tracks exist and the destination is a main track.
			if ((srcTrack == null) || (desTrack == null) || (!desTrack.IsMainTrack()))
			{
				return;
			}

			int desTrackIndex = document.Sequence.GetTrackIndex(desTrackId);

			bool isRecord = PreviewControl._previewControl.IsRecordView;
			// Red cursor in record view, white cursor otherwise.
			double posTime = isRecord == true ? sequenceModel.CurrentTime : sequenceModel.WhiteCurrentTime;

			double clipIn = 0;
			double markTime = 0;
			Guid recordId = Guid.Empty;
			MCCFileRecord record = null;

			Clip clip = null;
			Clip lastClip = null;
			// The clip type follows the source track: Camera, ScreenCapture or Picture, with Video
			// for anything else.
			Clip.ClipType type = MultiCamCaptureEditor.Clip.ClipType.Video;
			if (srcTrack.Type == Track.TrackType.Camera)
			{
				type = MultiCamCaptureEditor.Clip.ClipType.Camera;
			}
            else if (srcTrack.Type == Track.TrackType.ScreenCapture)
            {
                type = MultiCamCaptureEditor.Clip.ClipType.ScreenCapture;
            }
            else if (srcTrack.Type == Track.TrackType.Picture)
			{
				type = MultiCamCaptureEditor.Clip.ClipType.Picture;
			}

			if (IsRecording && isRecord)
			{
				lastClip = desTrack.GetClipAt(posTime, true);
				clip = srcTrack.GetClipAt(posTime, true);
				if (clip != null)
				{
					recordId = clip.Source.RecordID;
					record = DBManager.GetRecordFromGUID(recordId);
					// Starts the new clip at the matching point in the source: a source clip at
					// ClipIn 5 with MarkIn 1 and posTime 12 gives clipIn 8.
					clipIn = clip.MarkIn + (posTime - clip.ClipIn);
					markTime = clipIn;
				}
				if (lastClip != null)
				{
					// The destination's current clip still runs past the cursor, so a growing clip
					// starts at posTime and the old clip is split there.
					if (lastClip.ClipOut > posTime)
					{
						Clip expCurrentClip = DocumentActions.AddClip(docId, desTrack.Id, posTime, clipIn, markTime, type, record, sourceIndex);
						expCurrentClip.SourceTrack = srcTrack;
						expCurrentClip.ClipOutNeedUpdate = true;
						if (type == MultiCamCaptureEditor.Clip.ClipType.Camera || type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)
						{
							expCurrentClip.IsRecording = true;
						}
						if (clip != null) expCurrentClip.SourceClipId = clip.Id;
						SplitClip(docId, desTrack.Id, lastClip, posTime);
					}
					else
					{
						// The previous clip has ended and already shows this source, so a second
						// tap changes nothing.
						if (lastClip.SourceIndex == sourceIndex) return;

						Clip addClip = DocumentActions.AddClip(docId, desTrack.Id, posTime, clipIn, markTime, type, record, sourceIndex);
						if (clip != null) addClip.SourceClipId = clip.Id;
						addClip.ClipOutNeedUpdate = true;
						addClip.SourceTrack = srcTrack;
						if (type == MultiCamCaptureEditor.Clip.ClipType.Camera || type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)
						{
							addClip.IsRecording = true;
						}
					}
					// Only the newly added clip keeps growing from now on.
					lastClip.ClipOutNeedUpdate = false;
				}
				else
				{
					Clip addClip = DocumentActions.AddClip(docId, desTrack.Id, posTime, clipIn, markTime, type, record, sourceIndex);
					if (clip != null) addClip.SourceClipId = clip.Id;
					addClip.ClipOutNeedUpdate = true;
					addClip.SourceTrack = srcTrack;
					if (type == MultiCamCaptureEditor.Clip.ClipType.Camera || type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)
					{
						addClip.IsRecording = true;
					}
				}
			}
			else
			{
				// Outside live recording, ExchanggeClip does the replacement and records its own
				// undo entry; the PIP and title clips are then rebuilt.
				ExchanggeClip(posTime, srcTrack, desTrack, sourceIndex);
				RefreshPipClip();
				return;
			}
			UpdateEditButtonState();

			sequenceModel.TrackModels[desTrackIndex].Refresh(desTrack);
		}

		/// <summary>
		/// Replaces the content of mainTrack from currentTime up to the next boundary with copies
		/// of the contiguous run of clips on the source track. Any part of the old destination clip
		/// beyond that span is kept as a new tail clip, and transitions on the old clip are
		/// relinked to the new clips. The undo entry holds a snapshot of the sequence from before
		/// the edit.
		/// </summary>
		public void ExchanggeClip(double currentTime, Track track, Track mainTrack, int sourceIndex, bool fromUndoRedo = false)
		{

			double insert = 0, inReserve = 0, outReserve = 0, deltaTime = 0;
			Guid recordId = Guid.Empty;
			MCCFileRecord record = null;
			Clip newClip, currentClip = null, leftClip = null, rightClip = null;

			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			int docId = sequenceModel.DocID;
			Sequence seq = DocumentManager.GetDocument(docId).Sequence;

			// For a PIP destination the span is limited to the interval from
			// GetMultTrackClipInterval that contains currentTime; if currentTime comes before an
			// interval, the span starts at that interval, and past the last interval nothing is
			// done.
			var cutrange = new List<Sequence.Range>();
			seq.GetMultTrackClipInterval(ref cutrange);

			Clip.ClipType type = MultiCamCaptureEditor.Clip.ClipType.Video;
			if (track.Type == Track.TrackType.Camera)
			{
				type = MultiCamCaptureEditor.Clip.ClipType.Camera;
			}
            else if (track.Type == Track.TrackType.ScreenCapture)
            {
                type = MultiCamCaptureEditor.Clip.ClipType.ScreenCapture;
            }
            else if (track.Type == Track.TrackType.Picture)
			{
				type = MultiCamCaptureEditor.Clip.ClipType.Picture;
			}

			double inTime = currentTime;
			// outTime starts at the next boundary on the destination track after currentTime.
			double outTime = mainTrack.FirstBoundFrom(currentTime);
			double outMintime = mainTrack.FirstBoundFrom(currentTime);

			if (mainTrack.Type == Track.TrackType.PIP)
			{
                foreach (Sequence.Range cut in cutrange)
                {
                    if (cut.IsInRange(currentTime))
                    {
                        outMintime = cut.clipOut;
                        break;
                    }
                    else if (currentTime < cut.clipIn)
                    {
                        inTime = cut.clipIn;
                        outMintime = cut.clipOut;
                        break;
                    }
                    else if (cutrange.IndexOf(cut) == (cutrange.Count - 1))
                        return;
                }
			}
			// If the source has no clip at the cursor, the next clip after it is used; with none,
			// nothing is done.
			currentClip = track.GetClipAt(currentTime);
			if (currentClip == null)
			{
				currentClip = track.NextClipFrom(currentTime);
				if (currentClip == null) return;
			}

			BaseUndoRedoItem baseUndoRedo = new BaseUndoRedoItem();
			// The snapshot is taken here but pushed only at the end, so the early returns below
			// push no undo entry.
			baseUndoRedo.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);

			// Walks over clips that touch end to start to find where the source's continuous run
			// ends; outTime is then capped there.
			while (track.GetClipAt(currentClip.ClipOut) != null)
			{
				currentClip = track.GetClipAt(currentClip.ClipOut);
			}

			outTime = Math.Min(outTime, currentClip.ClipOut);
			if (mainTrack.Type == Track.TrackType.PIP)
			{
				outTime = Math.Min(outTime, outMintime);
			}

			// rightClip is the destination clip at inTime, the one being overwritten. A transition
			// there, or a clip already taken from this same source track, stops the exchange.
			rightClip = mainTrack.GetClipAt(inTime);
			if (rightClip != null)
			{
				if (rightClip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
				{
					return;
				}

				if ((rightClip.SourceTrack != null) && ((rightClip.SourceTrack) == track))
					return;

				// If the old clip reaches past outTime, its remainder becomes a new clip from
				// outTime. Old 10..30 with MarkOut 25 and outTime 20 gives a tail at 20 with
				// mark-in 15.
				if ((outTime < rightClip.ClipOut) || (_isRecording == true && (outTime == rightClip.ClipOut) && rightClip.ClipOutNeedUpdate == true))
				{
					inReserve = outTime;
					outReserve = rightClip.ClipOut;
					deltaTime = rightClip.MarkOut - (outReserve - inReserve);

					MCCFileRecord rightClipRecord = rightClip.Source == null ? null : DBManager.GetRecordFromGUID(rightClip.Source.RecordID);
					newClip = DocumentActions.AddClip(docId, mainTrack.Id, inReserve, deltaTime, rightClip.MarkOut, rightClip.Type, rightClipRecord, rightClip.SourceIndex);
					newClip.SourceClipId = rightClip.SourceClipId;
					newClip.RotateDegree = rightClip.RotateDegree;
					newClip.SourceTrack = rightClip.SourceTrack;

					// The tail keeps growing only when recording and the source run ends exactly
					// where the old clip ended.
					newClip.ClipOutNeedUpdate = (_isRecording == true && (outTime == rightClip.ClipOut));
					newClip.IsRecording = rightClip.IsRecording;

					// The old clip's right transition moves to the tail.
					if (rightClip.RightTxClip != null)
					{
						newClip.RightTxClip = rightClip.RightTxClip;
						(rightClip.RightTxClip as TxClip).LeftClip = newClip;
						rightClip.RightTxClip = null;
					}
				}
				else if ((outTime >= rightClip.ClipOut) && ((rightClip.RightTxClip != null)))
				{
					// When the old clip is fully covered, its right transition is detached and
					// later linked to the last new clip through leftClip.
					leftClip = rightClip.RightTxClip;
					rightClip.RightTxClip = null;
					(leftClip as TxClip).LeftClip = null;
				}

				// The old clip is cut back to inTime; if that leaves no length and it has no left
				// transition, it is removed.
				rightClip.ClipOut = inTime;
				if ((rightClip.ClipOut == rightClip.ClipIn) && (rightClip.LeftTxClip == null))
				{
					mainTrack.RemoveClip(-1, 0, rightClip, true);
				}
				rightClip.MarkOut = rightClip.MarkIn + rightClip.ClipOut - rightClip.ClipIn;
				rightClip.ClipOutNeedUpdate = false;
			}

			// First new clip: it starts at the later of inTime and the source clip's start, and
			// its mark-in is the offset into that source clip. Source clip at 10 with MarkIn 3,
			// inTime 14, outTime 20 and source ClipOut 18 gives start 14, mark-in 7 and mark-out
			// 11.
			currentClip = track.GetClipAt(inTime);
			if (currentClip == null)
			{
				currentClip = track.NextClipFrom(currentTime);
				if (currentClip == null) return;
			}
			inReserve = Math.Max(inTime, currentClip.ClipIn);
			insert = currentClip.MarkIn + inReserve - currentClip.ClipIn;
			outReserve = insert + (Math.Min(outTime, currentClip.ClipOut) - inReserve);
			recordId = currentClip.Source.RecordID;
			record = DBManager.GetRecordFromGUID(recordId);
			newClip = DocumentActions.AddClip(docId, mainTrack.Id, inReserve, insert, outReserve, type, record, sourceIndex);
			newClip.SourceClipId = currentClip.SourceClipId;
			newClip.SourceTrack = track;
			currentClip = track.GetClipAt(inReserve);
			newClip.IsRecording = (currentClip == null) ? false : currentClip.IsRecording;

			// When the old clip shrank to nothing but kept a left transition, that transition now
			// links to the new clip.
			if ((rightClip != null) && (rightClip.LeftTxClip != null) && ((currentTime == inReserve) && (rightClip.ClipOut == rightClip.ClipIn)))
			{
				mainTrack.RemoveClip(-1, 0, rightClip, false);

				newClip.LeftTxClip = rightClip.LeftTxClip;
				(rightClip.LeftTxClip as TxClip).RightClip = newClip;
			}

			// If the first source clip ends before outTime, the copying moves on to the next
			// contiguous clip.
			bool bIsForward = false;
			if (currentClip.ClipOut < outTime)
			{
				currentClip = track.GetClipAt(currentClip.ClipOut);
				bIsForward = true;
			}

			// Whole source clips are copied while they end before outTime; GetClipAt(ClipOut)
			// steps to the clip that starts where the current one ends.
			while (currentClip.ClipOut < outTime)
			{
				recordId = currentClip.Source.RecordID;
				record = DBManager.GetRecordFromGUID(recordId);
				newClip = DocumentActions.AddClip(docId, mainTrack.Id, currentClip.ClipIn, currentClip.MarkIn, currentClip.MarkOut, type, record, sourceIndex);
				newClip.SourceClipId = currentClip.SourceClipId;
				newClip.SourceTrack = track;
				newClip.IsRecording = (currentClip == null) ? false : currentClip.IsRecording;

				currentClip = track.GetClipAt(currentClip.ClipOut);
			}

			// The last source clip is copied only up to outTime: its mark-out is MarkIn + (outTime
			// - ClipIn).
			if (bIsForward)
			{
				recordId = currentClip.Source.RecordID;
				record = DBManager.GetRecordFromGUID(recordId);
				newClip = DocumentActions.AddClip(docId, mainTrack.Id, currentClip.ClipIn, currentClip.MarkIn, currentClip.MarkIn + outTime - currentClip.ClipIn, type, record, sourceIndex);
				newClip.SourceClipId = currentClip.SourceClipId;
				newClip.SourceTrack = track;
				newClip.IsRecording = (currentClip == null) ? false : currentClip.IsRecording;

			}

			if (leftClip != null)
			{
				newClip.RightTxClip = leftClip;
				(leftClip as TxClip).LeftClip = newClip;
			}
			UpdateEditButtonState();

			TrackModel trackModel = sequenceModel.TrackModels.FirstOrDefault(item => item.TrackId == mainTrack.Id);
			if (trackModel != null)
			{
				trackModel.Refresh(mainTrack);
			}
			// The undo entry holding the earlier snapshot is pushed only after a successful
			// exchange.
			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(baseUndoRedo, true);
		}

		/// <summary>
		/// Handles the blank and black items and the library's Blank and Black buttons. During a
		/// live recording in record view it starts a growing clip at the playhead. Otherwise
		/// BlankOrBlackChange fills the span.
		/// </summary>
		public void OnBlackWhiteTapped(object sender, RoutedEventArgs e)
		{
			if (PreviewControl._previewControl.IsExporting) return;
			if (!Controls.Settings.Settings.Instance.IsCanSelectSourceItem) return;

			// A SourceItem sender answers through IsBlackItem; any other sender counts as black
			// only when it is one of the library's two Black buttons.
			bool isBlack = (sender as SourceItem)?.IsBlackItem ?? (sender == LibraryControl._libraryControl.BlackButton || sender == LibraryControl._libraryControl.BlackButtonCopy);

			ulong desTrackId = SelectTrackId;
			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			Track desTrack = document.Sequence.GetTrack(desTrackId);
			if ((desTrack == null) || (!desTrack.IsMainTrack()))
			{
				return;
			}

			int desTrackIndex = document.Sequence.GetTrackIndex(desTrackId);
			Clip.ClipType type = MultiCamCaptureEditor.Clip.ClipType.Color;

			double posTime = sequenceModel.CurrentTime;
			// isRecord is the negation of IsRecordView, so posTime is the white cursor when not on
			// the record view.
			bool isRecord = !PreviewControl._previewControl.IsRecordView;
			if (isRecord)
			{
				posTime = sequenceModel.WhiteCurrentTime;
			}

			MCCFileRecord record = null;
			Clip expBlankorBlack = new Clip();
			Clip currentClip = null;
			Clip leftClip = null;
			Clip rightClip = null;
			double insert = 0;
			double inReserve = 0;
			double outReserve = 0;
			double outTime = 0;
			Track track = new Track();

			// Anything not black is handled as a blank, the Empty clip type.
			if (!isBlack)
			{
				type = MultiCamCaptureEditor.Clip.ClipType.Empty;
			}
			if (IsRecording && (!isRecord))
			{
				currentClip = desTrack.GetClipAt(posTime, true);
				expBlankorBlack.Type = type;

				// A blank during recording adds no clip: the current clip stops growing and the
				// next clip is marked ClipInNeedUpdate.
				if (type == MultiCamCaptureEditor.Clip.ClipType.Empty)
				{
					if (currentClip != null)
					{
						currentClip.ClipOutNeedUpdate = false;
					}
					Clip clip = desTrack.NextClipFrom(posTime);
					if (clip != null) clip.ClipInNeedUpdate = true;
					RefreshPipClip();
					return;
				}

				// Black during recording: a growing Color clip starts at posTime, splitting the
				// current clip when it reaches past the cursor.
				if (currentClip != null)
				{
					if (currentClip.ClipOut > posTime)
					{
						Clip expCurrentClip = DocumentActions.AddClip(docId, desTrack.Id, posTime, 0, 0, type);
						expCurrentClip.ClipOutNeedUpdate = true;
						SplitClip(docId, desTrack.Id, currentClip, posTime);
					}
					else
					{
						// The current clip has ended and is already this type, so nothing is
						// added.
						if (currentClip.Type == expBlankorBlack.Type) return;

						Clip addClip = DocumentActions.AddClip(docId, desTrack.Id, posTime, 0, 0, type);
						addClip.ClipOutNeedUpdate = true;
					}
					currentClip.ClipOutNeedUpdate = false;
				}
				else
				{
					Clip addClip = DocumentActions.AddClip(docId, desTrack.Id, posTime, 0, 0, type);
					addClip.ClipOutNeedUpdate = true;
				}
			}
			else
			{
				// Outside live recording, BlankOrBlackChange does the work and pushes its own undo
				// entry.
				BlankOrBlackChange(posTime, track, desTrack, type);
				RefreshPipClip();

				return;
			}
			UpdateEditButtonState();

			sequenceModel.TrackModels[desTrackIndex].Refresh(desTrack);
		}

		/// <summary>
		/// Fills mainTrack from currentTime to the next boundary with a black Color clip, or clears
		/// that span for a blank. The clip covering currentTime is cut there; a clip is inserted
		/// for Color, or for either type while recording.
		/// </summary>
		public void BlankOrBlackChange(double currentTime, Track track, Track mainTrack, Clip.ClipType clipType, bool fromUndoRedo = false)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			int docId = sequenceModel.DocID;

			// The snapshot is taken before any change, but the undo entry is pushed only at the
			// end, so early returns push nothing.
			BaseUndoRedoItem sAction = new BaseUndoRedoItem();
			sAction.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);

			Clip expBlankorBlack = new Clip();
			Clip currentClip = null;
			double insert = 0;
			double inReserve = 0;
			double outReserve = 0;
			double outTime = 0;

			expBlankorBlack.Type = clipType;

			double inTime = currentTime;
			double outMinTime = mainTrack.FirstBoundFrom(currentTime);

			// Outside the record view the span also stops at the longest source track, or 180
			// after inTime when there are no sources: inTime 20 gives a cap of 200.
			if (!PreviewControl._previewControl.IsRecordView)
			{
				double len = sequenceModel.GetSourceLargestTrackLen();
				if (len == 0) len = inTime + 180;
				outMinTime = Math.Min(outMinTime, len);
			}

			Sequence seq = DocumentManager.GetDocument(docId).Sequence;
			var cutrange = new List<Sequence.Range>();
			seq.GetMultTrackClipInterval(ref cutrange);
			// A PIP track can only be filled inside the intervals from GetMultTrackClipInterval;
			// the span moves to or is clipped by the matching interval, and nothing is done when
			// the interval has no length or currentTime is past all intervals.
			if (mainTrack.Type == Track.TrackType.PIP)
			{
				foreach (Sequence.Range cut in cutrange)
				{
					if (cut.IsInRange(currentTime))
					{
						outMinTime = Math.Min(outMinTime, cut.clipOut);
						break;
					}
					else if (currentTime < cut.clipIn)
					{
						inTime = cut.clipIn;
						outMinTime = Math.Min(outMinTime, cut.clipOut);
						if (inTime == outMinTime) return;
						break;
					}
					else if (cutrange.IndexOf(cut) == (cutrange.Count - 1))
						return;
				}
			}

			TxClip leftClip = null;
			TxClip rightClip = null;
			// MaxValue means no boundary was found, so there is no span to fill.
			if (outMinTime == double.MaxValue) return;

			bool bCurrentClipOutNeedUpdate = false;

			// A clip covering inTime is cut back to inTime; a transition found there stops the
			// whole operation.
			if (mainTrack.IfTrackCoverTime(inTime, false, true, true))
			{
				currentClip = mainTrack.GetClipAt(inTime);

				if (currentClip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
				{
					return;
				}

				// For a blank, the right transition collapses to zero duration; for black it is
				// detached and later linked to the new Color clip.
				if (currentClip.RightTxClip != null)
				{
					if (clipType == MultiCamCaptureEditor.Clip.ClipType.Empty)
					{
						(currentClip.RightTxClip as TxClip).UpdateTxDuration(0);
					}
					else
					{
						rightClip = currentClip.RightTxClip as TxClip;
						rightClip.LeftClip = null;
						currentClip.RightTxClip = null;
					}
				}

				// If the cut leaves the clip empty, its left transition is handled the same way
				// and the clip is removed.
				currentClip.ClipOut = inTime;
				if (currentClip.ClipIn >= currentClip.ClipOut)
				{
					if (currentClip.LeftTxClip != null)
					{
						if (clipType == MultiCamCaptureEditor.Clip.ClipType.Empty)
						{
							(currentClip.LeftTxClip as TxClip).UpdateTxDuration(0);
						}
						else
						{
							leftClip = currentClip.LeftTxClip as TxClip;
							leftClip.RightClip = null;
							currentClip.LeftTxClip = null;
						}
					}
					mainTrack.RemoveClip(currentClip.Id);
				}
				else
				{
					currentClip.MarkOut = currentClip.MarkIn + currentClip.ClipOut - currentClip.ClipIn;

					// A clip that was still growing hands that state to the inserted clip.
					bCurrentClipOutNeedUpdate = currentClip.ClipOutNeedUpdate;
					currentClip.ClipOutNeedUpdate = false;
				}
			}
			// A blank outside recording only trims; a Color clip, or any clip while recording,
			// fills inTime..outMinTime.
			if ((clipType == MultiCamCaptureEditor.Clip.ClipType.Color) || (_isRecording == true))
			{
				if (inTime < outMinTime)
				{
					insert = inTime;
					inReserve = 0;
					outReserve = outMinTime - inTime;

					Clip rightIdle = DocumentActions.AddClip(docId, mainTrack.Id, insert, inReserve, outReserve, clipType);
					rightIdle.ClipOutNeedUpdate = bCurrentClipOutNeedUpdate;

					// A clip that is not growing may end past the scroll range, so RangeEnd moves
					// half a view beyond it.
					if (!bCurrentClipOutNeedUpdate && sequenceModel.RangeEnd <= rightIdle.ClipOut)
					{
						sequenceModel.RangeEnd = rightIdle.ClipOut + sequenceModel.VisibleTimespan / 2;
					}

					if (leftClip != null)
					{
						leftClip.RightClip = rightIdle;
						rightIdle.LeftTxClip = leftClip;
					}

					if (rightClip != null)
					{
						rightClip.LeftClip = rightIdle;
						rightIdle.RightTxClip = rightClip;
					}
				}
			}
			UpdateEditButtonState();

			var tmod = sequenceModel.TrackModels.FirstOrDefault(item => item.TrackId == mainTrack.Id);
			if (tmod != null)
			{
				tmod.Refresh(mainTrack);
			}

            // Seeks the preview again so the changed frame shows.
            LibraryControl.SeekCurPos();

			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(sAction, true);
		}

		/// <summary>
		/// Cuts the selected track at the active cursor; the white cursor is used in edit view and
		/// also while recording. The undo snapshot is pushed inside CutClip only when a cut
		/// happens.
		/// </summary>
		private void Cut_Click(object sender, RoutedEventArgs e)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			double posTime = RulerSlider.CurrentValue;
			if (!PreviewControl._previewControl.IsRecordView || PreviewControl._previewControl.IsRecording) posTime = RulerSlider.WhiteCurrentValue;
			Track desTrack = document.Sequence.GetTrack(document.Sequence.GetTrackIndex(SelectTrackId));

			CutClip(posTime, desTrack, true);
		}
		/// <summary>
		/// Cuts the selected clip's own track, but not MultiCam, PIP, Title or Keystroke tracks.
		/// </summary>
		private void SourceCut_Click(object sender, RoutedEventArgs e)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			double posTime = RulerSlider.CurrentValue;
			if (!PreviewControl._previewControl.IsRecordView || PreviewControl._previewControl.IsRecording) posTime = RulerSlider.WhiteCurrentValue;
			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null) return;

			Track track = clip.ClipTrack;
			if ((track.Type == Track.TrackType.MultiCam) || (track.Type == Track.TrackType.PIP) || (track.Type == Track.TrackType.Title) || (track.Type == Track.TrackType.Keystroke))
				return;
            CutClip(posTime, track, true);
		}
		/// <summary>
		/// Trims the selected clip's start by one timeline frame per click. A clip still waiting
		/// for its start is left alone, and a clip trimmed to nothing is removed and deselected.
		/// </summary>
		private void TrimLeft_Click(object sender, RoutedEventArgs e)
		{
			bool isRecord = PreviewControl._previewControl.IsRecordView;
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			Document document = DocumentManager.GetDocument(sequenceModel.DocID);
			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null) return;
			if (clip.ClipInNeedUpdate) return;

			HistoryActionManager.GlobalUndoAdd();

			// A left transition is collapsed first, because the clip's start is about to move.
			if (clip.LeftTxClip != null)
			{
				TxClip tmode = clip.LeftTxClip as TxClip;
				tmode.UpdateTxDuration(0);
			}

			double start = sequenceModel.VisibleStartTime;
			double end = start + sequenceModel.VisibleTimespan;
			// If the clip's start is outside the view, the view is centered on it.
			if (clip.ClipIn < start || clip.ClipIn > end)
			{
				sequenceModel.VisibleStartTime = Math.Max(0, clip.ClipIn - sequenceModel.VisibleTimespan / 2);
			}

			Track track = clip.ClipTrack;
			// One frame at the timeline rate: at 30 fps that is about 0.0333.
			double time = 1 / Capture.CaptureManager.GetTimelineFrameRate();
			clip.ClipIn += time;
			clip.MarkIn += time;
			// MarkTime is relative to ClipIn, so lowering it by the same step keeps the marker at
			// the same absolute time.
			clip.MarkTime -= time;
			if (isRecord)
			{
				Ruler._rulerThis.CurrentValue = clip.ClipIn;
			}
			else
			{
				Ruler._rulerThis.WhiteCurrentValue = clip.ClipIn;
			}
			PreviewControl._previewControl.UpdateTimeCode(clip.ClipIn, false, true);
			var tmod = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();

			// Once nothing is left, the clip's decoders are released before the clip is removed,
			// then the selection is cleared.
			if (clip.ClipIn >= clip.ClipOut)
			{
				ReleaseClipDecoder(clip);
				track.RemoveClip(-1, 0, clip, true);
				tmod.Refresh(track);
				RemoveCurrentSelectClip(document.Sequence);
				SeekCurrentPos(null);

			}
			else
			{
				UpdateEditButtonState();
				SeekCurrentPos(clip);
				ClipModel cm = tmod.ClipModels.Where(c => c.ClipId == clip.Id).First();
				cm.Refresh(clip);
			}

			return;
		}

		/// <summary>
		/// Mirror of TrimLeft_Click: the clip's end moves one frame earlier, the right transition
		/// is collapsed, and an emptied clip is removed.
		/// </summary>
		private void TrimRight_Click(object sender, RoutedEventArgs e)
		{
			bool isRecord = PreviewControl._previewControl.IsRecordView;
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			Document document = DocumentManager.GetDocument(sequenceModel.DocID);
			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null) return;
			if (clip.ClipInNeedUpdate) return;

			HistoryActionManager.GlobalUndoAdd();

			if (clip.RightTxClip != null)
			{
				TxClip tmode = clip.RightTxClip as TxClip;
				tmode.UpdateTxDuration(0);
			}

			double start = sequenceModel.VisibleStartTime;
			double end = start + sequenceModel.VisibleTimespan;
			if (clip.ClipOut < start || clip.ClipOut > end)
			{
				// The new view start is capped so the view does not run past RangeEnd.
				sequenceModel.VisibleStartTime = Math.Min(sequenceModel.RangeEnd - sequenceModel.VisibleTimespan, clip.ClipOut - sequenceModel.VisibleTimespan / 2);
			}


			Track track = clip.ClipTrack;
			double time = 1 / Capture.CaptureManager.GetTimelineFrameRate();
			clip.ClipOut -= time;
			clip.MarkOut -= time;
			if (isRecord)
			{
				Ruler._rulerThis.CurrentValue = clip.ClipOut;
			}
			else
			{
				Ruler._rulerThis.WhiteCurrentValue = clip.ClipOut;
			}
			PreviewControl._previewControl.UpdateTimeCode(clip.ClipOut, false, true);
			var tmod = (this.DataContext as SequenceModel).TrackModels.Where(c => c.TrackId == track.Id).First();

			if (clip.ClipIn >= clip.ClipOut)
			{
				ReleaseClipDecoder(clip);
				track.RemoveClip(-1, 0, clip, true);
				tmod.Refresh(track);
				RemoveCurrentSelectClip(document.Sequence);
				SeekCurrentPos(null);
			}
			else
			{
				UpdateEditButtonState();
				SeekCurrentPos(clip);
				ClipModel cm = tmod.ClipModels.Where(c => c.ClipId == clip.Id).First();
				cm.Refresh(clip);
			}
			return;
		}

		/// <summary>
		/// Releases the track's decoders for the clip's temporary file and full file. Unless
		/// bForceRelease is set, a path stays open when any other clip on the same track uses it.
		/// Clips without a track or a source release nothing.
		/// </summary>
		public static void ReleaseClipDecoder(Clip clip,bool bForceRelease=false)
		{
			if (clip.ClipTrack == null||clip.Source==null) return;

			Track track = clip.ClipTrack;
			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			string file_tmp = record.GetTmpFilePath();
			string file = record.GetFullFileName();
			bool bReleaseTmp = true, bReleaseFile = true;
			if (!bForceRelease)
			{
				for (int i = 0; i < track.GetClipCount(); ++i)
				{
					Clip c = track.GetClip(i);
					if (c.Source != null && c != clip)
					{
						MCCFileRecord rd = DBManager.GetRecordFromGUID(c.Source.RecordID);
						string tmp = rd.GetTmpFilePath();
						string f = rd.GetFullFileName();
						if (tmp == file_tmp) bReleaseTmp = false;
						if (f == file) bReleaseFile = false;
					}
				}
			}
			// Null paths are skipped.
			if (bReleaseTmp && file_tmp != null) CaptureManager.ReleaseDecoder(file_tmp, track.Id);
			if (bReleaseFile && file != null) CaptureManager.ReleaseDecoder(file, track.Id);          
		}

		/// <summary>
		/// Releases the decoders of every sourced clip on the track without checking for shared
		/// paths, so the same path can be released more than once.
		/// </summary>
		public static void ReleaseTrackDecoder(Track track)
		{
			for (int i = 0; i < track.GetClipCount(); ++i)
			{
				Clip c = track.GetClip(i);
				if (c.Source != null)
				{
					MCCFileRecord rd = DBManager.GetRecordFromGUID(c.Source.RecordID);
					string tmp = rd.GetTmpFilePath();
					string f = rd.GetFullFileName();
					if (tmp != null) CaptureManager.ReleaseDecoder(tmp, track.Id);
					if (f != null) CaptureManager.ReleaseDecoder(f, track.Id);
				}
			}

		}

		#region Move Button
		/// <summary>
		/// Moves the selected clip, or each clip of a multi-selection, one frame left, stopping at
		/// the previous clip's end or at 0.
		/// </summary>
		private void MoveLeft_Click(object sender, RoutedEventArgs e)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			Sequence seq = document.Sequence;

			if (document.Sequence.ClipSeleted != null)
			{
				Clip clip = document.Sequence.ClipSeleted;
				if (clip == null || clip.ClipInNeedUpdate) return;

				Track track = clip.ClipTrack;

				int clipIndex = track.GetClipIndexAt(clip.ClipIn);
				Clip cLeft = clipIndex > 0 ? track.GetClip(clipIndex - 1) : null;

				// A clip already touching its left neighbour, or already at 0, does not move and
				// no undo entry is pushed.
				if ((cLeft == null && clip.ClipIn == 0) || (cLeft != null && clip.ClipIn == cLeft.ClipOut)) return;

				HistoryActionManager.GlobalUndoAdd();

				double time;
				double inTmpPos;
				double leftClipOut;

				// The right transition is collapsed, because the gap to the right changes.
				if (clip.RightTxClip != null)
				{
					TxClip tmode = clip.RightTxClip as TxClip;
					tmode.UpdateTxDuration(0);
				}

				clipIndex = track.GetClipIndexAt(clip.ClipIn);
				time = 1 / Capture.CaptureManager.GetTimelineFrameRate();
				inTmpPos = clip.ClipIn - time;
				leftClipOut = cLeft == null ? 0 : cLeft.ClipOut;
				// The new start never goes before the previous clip's end: with 30 fps, a clip at
				// 5.0..8.0 and a neighbour ending at 4.99, the clip moves to 4.99..7.99.
				inTmpPos = Math.Max(leftClipOut, inTmpPos);

				clip.ClipOut = clip.ClipOut + (inTmpPos - clip.ClipIn);
				clip.ClipIn = inTmpPos;

				int indexOfTrack = seq.GetTrackIndex(track.Id);
				// The clip model is found by clip index, so the model list must match the track's
				// clip order.
				sequenceModel.TrackModels[indexOfTrack].ClipModels[clipIndex].Refresh(clip);

				UpdateEditButtonState();
				SeekCurrentPos(clip);
			}
			else if (document.Sequence.ClipSeletedList.Count != 0)
			{
				// The multi-selection path pushes no undo entry and does not touch transitions.
				List<Clip> cpllap = document.Sequence.ClipSeletedList;

				foreach (var clip in cpllap)
				{
					Track track = clip.ClipTrack;

					int clipIndex = track.GetClipIndexAt(clip.ClipIn);
					Clip cLeft = clipIndex > 0 ? track.GetClip(clipIndex - 1) : null;

					// The whole group stays put if any clip touches an unselected neighbour or
					// sits at 0.
					if ((cLeft == null && clip.ClipIn == 0) || (cLeft != null && !document.Sequence.IsSeletedListClip(cLeft.Id) && clip.ClipIn == cLeft.ClipOut))
						return;
				}

				foreach (var clip in cpllap)
				{
					Track track = clip.ClipTrack;
					int clipIndex = track.GetClipIndexAt(clip.ClipIn);
					Clip cLeft = clipIndex > 0 ? track.GetClip(clipIndex - 1) : null;

					double time = 1 / Capture.CaptureManager.GetTimelineFrameRate();
					double inTmpPos = clip.ClipIn - time;
					double leftClipOut = cLeft == null ? 0 : cLeft.ClipOut;

					// A selected left neighbour moves too, so it does not limit this clip.
					if ((cLeft != null) && (document.Sequence.IsSeletedListClip(cLeft.Id)))
					{
						leftClipOut = 0;
					}

					inTmpPos = Math.Max(leftClipOut, inTmpPos);

					clip.ClipOut = clip.ClipOut + (inTmpPos - clip.ClipIn);
					clip.ClipIn = inTmpPos;

					int indexOfTrack = seq.GetTrackIndex(track.Id);

					sequenceModel.TrackModels[indexOfTrack].ClipModels[clipIndex].Refresh(clip);
					SeekCurrentPos(clip);
				}
			}
		}

		/// <summary>
		/// Moves the selected clip, or each clip of a multi-selection, one frame right, stopping at
		/// the next clip's start. The scroll range grows by one visible span when the clip passes
		/// RangeEnd.
		/// </summary>
		private void MoveRight_Click(object sender, RoutedEventArgs e)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			Sequence seq = document.Sequence;

			if (document.Sequence.ClipSeleted != null)
			{
				Clip clip = document.Sequence.ClipSeleted;
				// A clip whose end is still growing does not move.
				if (clip == null || clip.ClipOutNeedUpdate) return;


				Track track = clip.ClipTrack;
				int clipIndex = track.GetClipIndexAt(clip.ClipIn);
				Clip cRight = (clipIndex == (track.GetClipCount() - 1)) ? null : track.GetClip(clipIndex + 1);

				if ((cRight != null) && (clip.ClipOut == cRight.ClipIn))
				{
					return;
				}

				HistoryActionManager.GlobalUndoAdd();

				if (clip.LeftTxClip != null)
				{
					TxClip tmode = clip.LeftTxClip as TxClip;
					tmode.UpdateTxDuration(0);
				}

				clipIndex = track.GetClipIndexAt(clip.ClipIn);
				double time = 1 / Capture.CaptureManager.GetTimelineFrameRate();
				double outTmpPos = clip.ClipOut + time;
				// With no next clip the move has no limit.
				double nextInPos = cRight == null ? double.MaxValue : cRight.ClipIn;

				outTmpPos = Math.Min(outTmpPos, nextInPos);

				int indexOfTrack = seq.GetTrackIndex(track.Id);

				clip.ClipIn += (outTmpPos - clip.ClipOut);
				clip.ClipOut = outTmpPos;

				double last = sequenceModel.RangeEnd;
				double timeSpan = sequenceModel.VisibleTimespan;
				if (clip.ClipOut > last)
				{
					sequenceModel.RangeEnd = sequenceModel.RangeEnd + timeSpan;
				}

				sequenceModel.TrackModels[indexOfTrack].ClipModels[clipIndex].Refresh(clip);

				UpdateEditButtonState();
				SeekCurrentPos(clip);
			}
			else if (document.Sequence.ClipSeletedList.Count != 0)
			{
				List<Clip> cpllap = document.Sequence.ClipSeletedList;

				foreach (var clip in cpllap)
				{
					Track track = clip.ClipTrack;
					int clipIndex = track.GetClipIndexAt(clip.ClipIn);
					Clip cRight = (clipIndex == (track.GetClipCount() - 1)) ? null : track.GetClip(clipIndex + 1);

					if (cRight != null && clip.ClipOut == cRight.ClipIn && !document.Sequence.IsSeletedListClip(cRight.Id))
					{
						return;
					}
				}

				foreach (var clip in cpllap)
				{
					Track track = clip.ClipTrack;

					// In the multi-selection path the clip index is looked up at the clip's middle
					// rather than at its start.
					int clipIndex = track.GetClipIndexAt((clip.ClipIn + clip.ClipOut) / 2.0);
					Clip cRight = (clipIndex == (track.GetClipCount() - 1)) ? null : track.GetClip(clipIndex + 1);
					double time = 1 / Capture.CaptureManager.GetTimelineFrameRate();
					double outTmpPos = clip.ClipOut + time;
					double nextInPos = cRight == null ? double.MaxValue : cRight.ClipIn;

					// A selected right neighbour moves too, so it does not limit this clip.
					if (cRight != null && (document.Sequence.IsSeletedListClip(cRight.Id)))
					{
						nextInPos = double.MaxValue;
					}
					outTmpPos = Math.Min(outTmpPos, nextInPos);

					int indexOfTrack = seq.GetTrackIndex(track.Id);

					clip.ClipIn += outTmpPos - clip.ClipOut;
					clip.ClipOut = outTmpPos;

					double last = sequenceModel.RangeEnd;
					double timeSpan = sequenceModel.VisibleTimespan;
					if (clip.ClipOut > last)
					{
						sequenceModel.RangeEnd = sequenceModel.RangeEnd + timeSpan;
					}

					sequenceModel.TrackModels[indexOfTrack].ClipModels[clipIndex].Refresh(clip);
					SeekCurrentPos(clip);
				}
			}
		}
		#endregion

		#region Turn Button
		/// <summary>
		/// Rotates the selected clip 90° clockwise in place, with an undo snapshot first; 270
		/// becomes 0.
		/// </summary>
		private void TurnRight_Click(object sender, RoutedEventArgs e)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			int trackCount = document.Sequence.GetTrackCount();

			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null) return;

			HistoryActionManager.GlobalUndoAdd();

			clip.RotateDegree = (clip.RotateDegree + 90) % 360;
            SeekCurrentPos(clip);
        }

		private void TurnLeft_Click(object sender, RoutedEventArgs e)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			int trackCount = document.Sequence.GetTrackCount();

			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null) return;

			HistoryActionManager.GlobalUndoAdd();
			// Adding 360 before subtracting keeps the result between 0 and 270: 0 becomes 270.
			clip.RotateDegree = (360 + clip.RotateDegree - 90) % 360;

            SeekCurrentPos(clip);
        }
		#endregion

		/// <summary>
		/// Seeks the preview and the time code to the active cursor, the red one in record view and
		/// the white one otherwise.
		/// </summary>
		public static void SeekCurrentPos(Clip selectClip)
		{
			// ClipSeekOnce is set on the clip before the seek.
			if (selectClip != null) selectClip.ClipSeekOnce = true;
			double posTime = 0;

			ViewType viewType;
			if (PreviewControl._previewControl.IsRecordView)
			{
				posTime = Ruler._rulerThis.CurrentValue;
				viewType = ViewType.Record;
			}
			else
			{
				posTime = Ruler._rulerThis.WhiteCurrentValue;
				viewType = ViewType.Edit;
			}

			PreviewControl._previewControl.Seek(posTime, viewType);
			PreviewControl._previewControl.UpdateTimeCode(posTime, false, true);
		}

		/// <summary>
		/// Toggles the marker used by marker sync. A track keeps at most one visible marker, so
		/// setting one clears the others on that track. Clicking within MarkerCoverTime's zone of
		/// an existing marker removes it; clicking elsewhere on that clip moves it.
		/// </summary>
		public void MarkClip(Track track, Clip clip, double currentTime)
		{
			HistoryActionManager.GlobalUndoAdd();

			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			int docId = sequenceModel.DocID;
			Document document = DocumentManager.GetDocument(docId);
			int trackIndex = document.Sequence.GetTrackIndex(track.Id);
			TrackModel tModel = sequenceModel.TrackModels[trackIndex];
			ClipModel cm = tModel.ClipModels.Where(c => c.ClipId == clip.Id).First();

			// tModel.ClipModels[i] must line up with track.GetClip(i).
			if (clip.MarkTimeVisib == Visibility.Collapsed)
			{
				for (int i = 0; i < track.GetClipCount(); i++)
				{
					Clip clipFind = track.GetClip(i);
					if (clipFind.MarkTimeVisib == Visibility.Visible)
					{
						clipFind.MarkTimeVisib = Visibility.Collapsed;
						tModel.ClipModels[i].Refresh(clipFind);
					}
				}
			}
			else
			{
				// The cursor is on the existing marker, so the marker is removed and the method
				// returns.
				if (MarkerCoverTime(clip, currentTime) == true)
				{
					MarkButton.Tag = "mark";
					clip.MarkTimeVisib = Visibility.Collapsed;
					cm.Refresh(clip);
					return;
				}
			}

			clip.MarkTimeVisib = Visibility.Visible;
			// MarkTime is stored relative to the clip start: a clip at 10 marked at 14 stores 4.
			clip.MarkTime = currentTime - clip.ClipIn;
			MarkButton.Tag = "unmark";
			cm.Refresh(clip);
		}


		/// <summary>
		/// Marks the selected clip at the active cursor, but only on source tracks and only while
		/// the cursor lies within the clip.
		/// </summary>
		private void MarkButton_Click(object sender, RoutedEventArgs e)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			Document document = DocumentManager.GetDocument(sequenceModel.DocID);
			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null) return;

			Track track = clip.ClipTrack;
			if ((track.Type == Track.TrackType.MultiCam) || (track.Type == Track.TrackType.PIP) || (track.Type == Track.TrackType.Title) || (track.Type == Track.TrackType.Keystroke))
				return;
			double time = PreviewControl._previewControl.IsRecordView == true ? sequenceModel.CurrentTime : sequenceModel.WhiteCurrentTime;
			if ((time < clip.ClipIn) || (time > clip.ClipOut))
			{
				return;
			}
			MarkClip(track, clip, time);
		}
		#endregion

		#region DefaultValueSettingItem
		/// <summary>
		/// Writes syncType directly (the SyncType setter also exists), sets the checkmarks and
		/// closes the popup.
		/// </summary>
		private void AudioSyncItem_Click(object sender, RoutedEventArgs e)
		{
			syncType = SyncType.AUDIOSYNC;
			AudioSyncItem.IsChecked = true;
			MarkerSyncItem.IsChecked = false;
			ShootinDateItem.IsChecked = false;
			MarkChoose_Popup.IsOpen = false;
		}

		private void MarkerSyncItem_Click(object sender, RoutedEventArgs e)
		{
			syncType = SyncType.MARKER;
			AudioSyncItem.IsChecked = false;
			MarkerSyncItem.IsChecked = true;
			ShootinDateItem.IsChecked = false;
			MarkChoose_Popup.IsOpen = false;
		}

		/// <summary>
		/// Inserts a transition clip spanning clipIn..clipOut on the track and returns its id.
		/// withLeft cuts the clip under clipIn back to end there; withRight cuts the clip at
		/// clipOut forward to start there; each is linked to the transition. A left clip at 0..10
		/// with clipIn 9 ends up at 0..9 with MarkOut reduced by 1.
		/// </summary>
		public ulong CreateTxClip(TxItemModel itemModel, double clipIn, double clipOut, bool withLeft, bool withRight, ulong trackId, ulong clipId = ulong.MaxValue)
		{
			TxClip txClip = new TxClip();
			// ulong.MaxValue means the new clip's own id is kept; any other value overrides it.
			if (clipId != ulong.MaxValue)
			{
				txClip.Id = clipId;
			}
			txClip.TxItem = itemModel;
			Document document = DocumentManager.GetDocument(DocId);
			Sequence seq = document.Sequence;
			Track track = seq.GetTrack(trackId);

			if (withLeft)
			{
				// The flags passed to GetClipAt select the clip ending at clipIn, so withLeft
				// requires such a clip to exist.
				Clip leftClip = track.GetClipAt(clipIn, false, true);
				leftClip.MarkOut -= leftClip.ClipOut - clipIn;
				leftClip.ClipOut = clipIn;
				txClip.LeftClip = leftClip;
				leftClip.RightTxClip = txClip;
			}

			if (withRight)
			{
				Clip rightClip = track.GetClipAt(clipOut, true, true);
				rightClip.MarkIn += clipOut - rightClip.ClipIn;
				rightClip.ClipIn = clipOut;
				txClip.RightClip = rightClip;
				rightClip.LeftTxClip = txClip;
			}

			txClip.ClipIn = clipIn;
			txClip.ClipOut = clipOut;
			txClip.Type = MultiCamCaptureEditor.Clip.ClipType.Transition;
			txClip.MarkIn = 0;
			txClip.MarkOut = clipOut - clipIn;
			txClip.ClipTrack = track;
			txClip.SourceTrack = null;
			track.AddClip(txClip, true);

			// Single throws unless exactly one model has this track id; the exception is
			// swallowed, and the clip stays added without a model refresh.
			try
			{
				(_timeLineControl.DataContext as SequenceModel).TrackModels.Single(item => item.TrackId == trackId).Refresh(track);
			}
			catch (Exception)
			{
			}

			return txClip.Id;
		}

		private void ShootinDateItem_Click(object sender, RoutedEventArgs e)
		{
			syncType = SyncType.SHOOTINGDATE;
			AudioSyncItem.IsChecked = false;
			MarkerSyncItem.IsChecked = false;
			ShootinDateItem.IsChecked = true;
			MarkChoose_Popup.IsOpen = false;
		}
		#endregion

		/// <summary>
		/// Clicking a track header selects that track and clears the clip selection.
		/// </summary>
		public void TrackHead_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			TrackHeadModel tm = (sender as Grid).DataContext as TrackHeadModel;
			SelectTrack(tm.TrackId);

			DeselectCurrentClip();
		}
		/// <summary>
		/// Selects a track and updates the highlight, the preview's PIP thumb and the library view.
		/// Only MultiCam, PIP, Title and Keystroke tracks can be selected; other ids, or the one
		/// already selected, change nothing.
		/// </summary>
		public void SelectTrack(ulong trackId)
		{
			if (trackId == _selectTrackId) return;

			Sequence seq = DocumentManager.GetDocument(_docId).Sequence;
			Track track = seq.GetTrack(trackId);
			if ((track.Type != Track.TrackType.MultiCam) && (track.Type != Track.TrackType.PIP)&& (track.Type != Track.TrackType.Title)&& (track.Type != Track.TrackType.Keystroke))
				return;

			// SetSelectTrackState reads SelectTrackId as the previous track to un-highlight, so it
			// must run before _selectTrackId changes.
			SetSelectTrackState(trackId);
			PreviewControl._previewControl.SetPIPThumb(track);
			_selectTrackId = trackId;

			if (track.IsTitleTrack())
			{
				LibraryControl._libraryControl.SwitchTitleViewOrSourceView(true);
			}

			if (track.IsMainTrack())
			{
				LibraryControl._libraryControl.SelectSourceItem(track.SelectCameraTrackId);
				LibraryControl._libraryControl.SwitchTitleViewOrSourceView(false);
			}

			LibraryControl._libraryControl.SetPIPState(SelectTrackId);
			UpdateEditButtonState();
		}
		/// <summary>
		/// Track 0 is taken as the multicam track; _selectTrackId is set again after SelectTrack.
		/// </summary>
		public void SelectMulticamTrack()
		{
			Sequence seq = DocumentManager.GetDocument(_docId).Sequence;
			Track track = seq.GetTrack(0);

			SelectTrack(track.Id);
			LibraryControl._libraryControl.SelectSourceItem(track.SelectCameraTrackId);
			_selectTrackId = track.Id;
		}

		/// <summary>
		/// Repaints the headers and track rows so that trackId shows as selected. The previous
		/// selection comes from SelectTrackId; clearAll resets every row instead. When the previous
		/// id is not in the sequence nothing is repainted.
		/// </summary>
		public void SetSelectTrackState(ulong trackId, bool clearAll = false)
		{
			Sequence seq = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;

			int index = seq.GetTrackIndex(trackId);
			int lastIndex = seq.GetTrackIndex(SelectTrackId);
			if (lastIndex == -1)
			{
				return;
			}
			else
			{
				SequenceModel sequence = _timeLineControl.DataContext as SequenceModel;
				if (sequence == null) return;
				TrackHeadModel trackHeadModel = sequence.TrackHeadModels[index];
				TrackModel track = sequence.TrackModels[index];

				int indexOfTotal = sequence.TrackHeadModels.Count;
				Color gray = (Color)ColorConverter.ConvertFromString("#B8B8B8");

				if (!clearAll)
				{
					TrackHeadModel lastTrackHeadModel = sequence.TrackHeadModels[lastIndex];
					TrackModel lastTrack = sequence.TrackModels[lastIndex];

					lastTrackHeadModel.LeftBorderBrush = new SolidColorBrush(Colors.Transparent);
					lastTrackHeadModel.TopBorderBrush = new SolidColorBrush(Colors.Black);
					lastTrackHeadModel.RightBorderBrush = new SolidColorBrush(Colors.Black);
					lastTrackHeadModel.BottomBorderBrush = new SolidColorBrush(Colors.Black);
					lastTrackHeadModel.GridBackGroundBrush = new SolidColorBrush(Colors.Transparent);
					lastTrackHeadModel.TextBlockBrush = new SolidColorBrush(gray);

					lastTrack.BorderBrush = new SolidColorBrush(Colors.Black);
					lastTrack.TopBorderBrush = new SolidColorBrush(Colors.Black);
					lastTrack.GridBackGroundBrush = new SolidColorBrush(Colors.Transparent);
				}
				else
				{
					foreach (var clearHeadModel in sequence.TrackHeadModels)
					{
						clearHeadModel.LeftBorderBrush = new SolidColorBrush(Colors.Transparent);
						clearHeadModel.TopBorderBrush = new SolidColorBrush(Colors.Black);
						clearHeadModel.RightBorderBrush = new SolidColorBrush(Colors.Black);
						clearHeadModel.BottomBorderBrush = new SolidColorBrush(Colors.Black);
						clearHeadModel.GridBackGroundBrush = new SolidColorBrush(Colors.Transparent);
						clearHeadModel.TextBlockBrush = new SolidColorBrush(gray);
					}
					foreach (var clearTrackModel in sequence.TrackModels)
					{
						clearTrackModel.BorderBrush = new SolidColorBrush(Colors.Black);
						clearTrackModel.TopBorderBrush = new SolidColorBrush(Colors.Black);
						clearTrackModel.GridBackGroundBrush = new SolidColorBrush(Colors.Transparent);
					}
				}
				// The row below the old selection had a yellow top edge as the lower border of the
				// highlight, so it is reset to black.
				if (lastIndex + 1 < indexOfTotal)
				{
					sequence.TrackHeadModels[lastIndex + 1].TopBorderBrush = new SolidColorBrush(Colors.Black);
					sequence.TrackModels[lastIndex + 1].TopBorderBrush = new SolidColorBrush(Colors.Black);
				}
				Color yellow = Colors.Yellow;
				Color darkGray = (Color)ColorConverter.ConvertFromString("#464545");

				trackHeadModel.LeftBorderBrush = new SolidColorBrush(yellow);
				trackHeadModel.TopBorderBrush = new SolidColorBrush(yellow);
				trackHeadModel.BottomBorderBrush = new SolidColorBrush(yellow);
				trackHeadModel.GridBackGroundBrush = new SolidColorBrush(darkGray);
				trackHeadModel.TextBlockBrush = new SolidColorBrush(Colors.White);

				track.BorderBrush = new SolidColorBrush(yellow);
				track.TopBorderBrush = new SolidColorBrush(yellow);
				track.GridBackGroundBrush = new SolidColorBrush(darkGray);

				// The next row's top border turns yellow to close the highlight, except when that
				// row is the first non-composite track from GetFirstTrackId.
				if ((index + 1 < indexOfTotal) && (sequence.TrackHeadModels[index + 1].TrackId != GetFirstTrackId()))
				{
					sequence.TrackHeadModels[index + 1].TopBorderBrush = new SolidColorBrush(yellow);
					sequence.TrackModels[index + 1].TopBorderBrush = new SolidColorBrush(yellow);
				}
			}
		}

		/// <summary>
		/// Entering the title tab remembers the current track (unless it is already the title
		/// track) and selects the title track; leaving it selects the remembered track again.
		/// </summary>
		public void SwitchTitleOrSourceTab(bool isTitleTab)
		{
			if (isTitleTab)
			{
				Sequence seq = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
				Track track = seq.GetTitleTrack();
				if (track == null) return;
				if (!(_selectTrackId == track.Id))
				{
					_lastSelectTrackId = _selectTrackId;
				}
				SelectTrack(seq.GetTitleTrack().Id);
			}
			else
			{
				SelectTrack(_lastSelectTrackId);
			}
		}


		/// <summary>
		/// Clears the single selection and the multi-selection and disables the clip edit buttons.
		/// </summary>
		public void DeselectCurrentClip()
		{
			CancelSelectClipState();
			UpdateEditButtonState();
			DisableEditButtons();

			CancelSelectClipListState();
		}

		/// <summary>
		/// Clears the selected clip without refreshing its model; when no sequence is given, the
		/// main window's document is used.
		/// </summary>
		public void RemoveCurrentSelectClip(Sequence seq = null)
		{
			if (seq == null)
			{
				Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);

				seq = document.Sequence;
			}
			seq.ClipSeleted = null;
			UpdateEditButtonState();
			DisableEditButtons();
		}
		/// <summary>
		/// Unmarks the selected clip, clears it from the sequence and refreshes its model. A track
		/// model for the clip's track must exist, because First throws otherwise.
		/// </summary>
		public void CancelSelectClipState()
		{
			Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
			SequenceModel sm = _timeLineControl.DataContext as SequenceModel;

			Clip clipLast = document.Sequence.ClipSeleted;

			if (clipLast != null)
			{
				clipLast.Choosed = Visibility.Collapsed;

				TrackModel tModel = sm.TrackModels.First(c => c.TrackId == clipLast.ClipTrack.Id);

				ClipModel clipModel = tModel.ClipModels.FirstOrDefault(c => c.ClipId == clipLast.Id);

				document.Sequence.ClipSeleted = null;
				if (clipModel != null)
				{
					clipModel.Refresh(clipLast);
				}

				// Deselecting a title clip also empties the last title editor.
				if (clipLast.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
				{
					(Library.TitleViewControl._titleViewControls.Last()).UpdateWithClip(null);
				}
			}
		}
		/// <summary>
		/// Unmarks every clip of the multi-selection, skipping clips whose models are gone, then
		/// empties the list.
		/// </summary>
		public void CancelSelectClipListState()
		{
			Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
			SequenceModel sm = _timeLineControl.DataContext as SequenceModel;

			List<Clip> cpLast = document.Sequence.ClipSeletedList;
			if (cpLast.Count != 0)
			{
				foreach (var clipLast in cpLast)
				{
					clipLast.Choosed = Visibility.Collapsed;

					IEnumerable<TrackModel> expTModels = sm.TrackModels.Where(c => c.TrackId == clipLast.ClipTrack.Id);
					if (expTModels.Count() != 0)
					{
						TrackModel tModel = expTModels.First();

						IEnumerable<ClipModel> expCModels = tModel.ClipModels.Where(c => c.ClipId == clipLast.Id);

						if (expCModels.Count() != 0)
						{
							ClipModel clipModel = expCModels.First();
							clipModel.Refresh(clipLast);
						}
					}
				}
			}
			document.Sequence.ClipSeletedList.Clear();
		}
		/// <summary>
		/// Disables the recording-side buttons, the source-side buttons, or both.
		/// </summary>
		public void DisableEditButtons(bool disableRecording = true, bool disableSource = true)
		{
			if (disableRecording)
			{
				TrimLeft.IsEnabled = false;
				TrimRight.IsEnabled = false;
				MoveLeft.IsEnabled = false;
				MoveRight.IsEnabled = false;
				TurnLeft.IsEnabled = false;
				TurnRight.IsEnabled = false;
				GoToStart.IsEnabled = false;
				GoToEnd.IsEnabled = false;
			}

			if (disableSource)
			{
				SourceTrimLeft.IsEnabled = false;
				SourceTrimRight.IsEnabled = false;
				SourceTurnLeft.IsEnabled = false;
				SourceTurnRight.IsEnabled = false;
				SourceMoveLeft.IsEnabled = false;
				SourceMoveRight.IsEnabled = false;
				SourceGoToStart.IsEnabled = false;
				SourceGoToEnd.IsEnabled = false;
			}


		}
		/// <summary>
		/// Trim, move and go-to buttons stay off while the clip is still growing; rotation is off
		/// on title and keystroke tracks and for clips without a track.
		/// </summary>
		public void EnableEditButtons(Clip clip)
		{
			TrimLeft.IsEnabled = !clip.ClipOutNeedUpdate;
			TrimRight.IsEnabled = !clip.ClipOutNeedUpdate;
			MoveLeft.IsEnabled = !clip.ClipOutNeedUpdate;
			MoveRight.IsEnabled = !clip.ClipOutNeedUpdate;
			GoToStart.IsEnabled = !clip.ClipOutNeedUpdate;
			GoToEnd.IsEnabled = !clip.ClipOutNeedUpdate;

			if (clip.ClipTrack != null && (clip.ClipTrack.Type != Track.TrackType.Title && clip.ClipTrack.Type != Track.TrackType.Keystroke))
			{
				TurnLeft.IsEnabled = true;
				TurnRight.IsEnabled = true;
			}
			else
			{
				TurnLeft.IsEnabled = false;
				TurnRight.IsEnabled = false;
			}
		}
		/// <summary>
		/// Source-side version: rotation is off for clips on audio and microphone tracks.
		/// </summary>
		public void EnableEditSourceButtons(Clip clip)
		{
			SourceTrimLeft.IsEnabled = !clip.ClipOutNeedUpdate;
			SourceTrimRight.IsEnabled = !clip.ClipOutNeedUpdate;
			SourceMoveLeft.IsEnabled = !clip.ClipOutNeedUpdate;
			SourceMoveRight.IsEnabled = !clip.ClipOutNeedUpdate;
			SourceGoToStart.IsEnabled = !clip.ClipOutNeedUpdate;
			SourceGoToEnd.IsEnabled = !clip.ClipOutNeedUpdate;

			if (clip.ClipTrack != null && (clip.ClipTrack.Type != Track.TrackType.Audio && clip.ClipTrack.Type != Track.TrackType.Microphone))
			{
				SourceTurnLeft.IsEnabled = true;
				SourceTurnRight.IsEnabled = true;
			}
			else
			{
				SourceTurnLeft.IsEnabled = false;
				SourceTurnRight.IsEnabled = false;
			}
		}
		/// <summary>
		/// A multi-selection only allows the two move buttons.
		/// </summary>
		public void EnableEditSourceButtons()
		{
			Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
			if (document.Sequence.ClipSeletedList.Count > 0)
			{
				SourceMoveLeft.IsEnabled = true;
				SourceMoveRight.IsEnabled = true;
			}

		}

		private void PreSyncModeChoose_Click(object sender, RoutedEventArgs e)
		{
			MarkChoose_Popup.IsOpen = true;
		}

		/// <summary>
		/// Adds a PreviewMouseWheel handler that raises a copy of each wheel event as a bubbling
		/// MouseWheelEvent from the element itself; the preview event is not marked handled.
		/// </summary>
		public void UseTheScrollViewerScrolling(FrameworkElement fElement)
		{
			fElement.PreviewMouseWheel += (sender, e) =>
			{
				var eventCopy = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
				eventCopy.RoutedEvent = MouseWheelEvent;
				eventCopy.Source = sender;
				fElement.RaiseEvent(eventCopy);
			};
		}

		#region TransitionButton
		/// <summary>
		/// Adds the transition last chosen in the transition library, then refreshes the edit
		/// buttons.
		/// </summary>
		private void Transition_Click(object sender, RoutedEventArgs e)
		{
			BasicTrackControl.ClickAddTx(Library.TxViewControl.LastItemModel);
			UpdateEditButtonState();
		}
		#endregion

		#region Source Record Button

		// Button for open use config setting dialog.
		public void TrackHeadCaptureSetting_Click(object sender, RoutedEventArgs e)
		{
            // Settings cannot be opened while the preview is recording.
            if (PreviewControl._previewControl.IsRecording)
                return;

            TrackHeadModel tm = (sender as FrameworkElement).DataContext as TrackHeadModel;

			_screenSettings_Dialog = new ScreenSettings_Dialog();
			_screenSettings_Dialog.Owner = MainWindow._mainWindow;
			_screenSettings_Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Before settings of camera, validation is necessary.
            bool valid = _screenSettings_Dialog.UpdateSettingList(tm.TrackId);
            // The dialog opens only when UpdateSettingList accepts the track.
            if (valid)
			    _screenSettings_Dialog.ShowDialog();
		}
		#endregion

		#region PIP
		/// <summary>
		/// Rebuilds the four-item PIP position menu, checks the current position and toggles the
		/// menu. The item order (UpLeft, UpRight, BottomLeft, BottomRight) must match the indexes
		/// that the PIP click handlers check. An icon position outside these four opens nothing.
		/// </summary>
		public void PIPPositionButton_Click(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			TrackHeadModel tm = button.DataContext as TrackHeadModel;
			int menuindex = 0;
			if (tm.TrackPIPIconPosition == PipIconPosition.UpLeft)
			{
				menuindex = 0;
			}
			else if (tm.TrackPIPIconPosition == PipIconPosition.UpRight)
			{
				menuindex = 1;
			}
			else if (tm.TrackPIPIconPosition == PipIconPosition.BottomLeft)
			{
				menuindex = 2;
			}
			else if (tm.TrackPIPIconPosition == PipIconPosition.BottomRight)
			{
				menuindex = 3;
			}
			else
			{
				return;
			}
			button.ContextMenu.PlacementTarget = button;
			button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
			button.ContextMenu.Items.Clear();
			// Items are recreated on every click, so no handler is attached twice.
			for (int i = 0; i < 4; i++)
			{
				MenuItem menuItem = new MenuItem();
				menuItem.Style = this.FindResource("PIPMemuItemStyle") as Style;
				menuItem.IsChecked = false;
				if (i == menuindex)
				{
					menuItem.IsChecked = true;
				}
				if (i == 0)
				{
					menuItem.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(PIPUpperLeft_Click));
					menuItem.Header = Controls.Settings.StringTranslator.GetString("PIPUpperLeft");
				}
				else if (i == 1)
				{
					menuItem.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(PIPUpperRight_Click));
					menuItem.Header = Controls.Settings.StringTranslator.GetString("PIPUpperRight");
				}
				else if (i == 2)
				{
					menuItem.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(PIPBottomLeft_Click));
					menuItem.Header = Controls.Settings.StringTranslator.GetString("PIPBottomLeft");
				}
				else if (i == 3)
				{
					menuItem.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(PIPBottomRight_Click));
					menuItem.Header = Controls.Settings.StringTranslator.GetString("PIPBottomRight");
				}
				button.ContextMenu.Items.Add(menuItem);
			}
			button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;

		}
		#endregion

		#region Audio Button
		/// <summary>
		/// Pushes a MuteAll undo entry and applies the toggle; an indeterminate state is ignored.
		/// </summary>
		private void MuteAllToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton btn = sender as ToggleButton;
			if (btn.IsChecked != null)
			{
				TimelineUndoRedoItem timelineUndoRedoItem = new TimelineUndoRedoItem(TimelineActionType.MuteAll);
				HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(timelineUndoRedoItem, true);
				MuteAll();
			}
		}

		/// <summary>
		/// Copies the toggle state into SoundOpen of every track, so checked means all tracks have
		/// sound. When replayed from undo or redo, the toggle is flipped first.
		/// </summary>
		public void MuteAll(bool fromUndoRedo = false)
		{
			if (fromUndoRedo)
				MuteAllToggleButton.IsChecked = !MuteAllToggleButton.IsChecked;
			bool bIsChecked = MuteAllToggleButton.IsChecked.Value;

			Sequence seq = DocumentManager.GetDocument(_docId).Sequence;
			SequenceModel sm = this.DataContext as SequenceModel;
			for (int i = 0; i < seq.GetTrackCount(); i++)
			{
				Track track = seq.GetTrack(i);
				// Header models are indexed by track index, so both lists must be in the same
				// order.
				track.SoundOpen = bIsChecked;
				sm.TrackHeadModels[i].Refresh(track);
			}
			PreviewControl._previewControl.UpdateAudioClip();
		}

		/// <summary>
		/// Sets the toggle without touching the tracks or pushing undo.
		/// </summary>
		public void UpdateMuteAllToggleButtonState(bool ischeck)
		{
			if (ischeck)
			{
				MuteAllToggleButton.IsChecked = true;
			}
			else
			{
				MuteAllToggleButton.IsChecked = false;
			}
		}

		/// <summary>
		/// Sets the toggle and the saved IsShowWaveForm setting, without redrawing any clip.
		/// </summary>
		public void UpdateWaveFormToggleButtonState(bool ischeck)
		{
			if (ischeck)
			{
				SettingManager.GetData().IsShowWaveForm = true;
				AllAudioSync.IsChecked = true;
			}
			else
			{
				SettingManager.GetData().IsShowWaveForm = false;
				AllAudioSync.IsChecked = false;
			}
		}

		#endregion

		#region PIPMenuItem
		/// <summary>
		/// IsPipPopUp tells the main window whether a PIP context menu is open.
		/// </summary>
		private void ContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			MainWindow._mainWindow.IsPipPopUp = false;
		}

		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			MainWindow._mainWindow.IsPipPopUp = true;
		}

		/// <summary>
		/// Deletes a PIP track. The undo entry keeps the track object, its index, layout and the
		/// selection, and is pushed before the track is removed.
		/// </summary>
		private void PIPDeleteButton_Click(object sender, RoutedEventArgs e)
		{
			Document document = DocumentManager.GetDocument(DocId);
			Sequence seq = document.Sequence;
			TrackHeadModel tm = (sender as FrameworkElement).DataContext as TrackHeadModel;
			Track track = document.Sequence.GetTrack(tm.TrackId);

			PIPUndoRedoItem sUPAction = new PIPUndoRedoItem(PIPActionType.Delete);
			sUPAction.DeletedTrack = track;
			sUPAction.TrackID = track.Id;
			sUPAction.SelectedTrackID = _timeLineControl.SelectTrackId;
			sUPAction.TrackIndex = document.Sequence.GetTrackIndex(track.Id);
			sUPAction.PositionStyle = tm.PIPButtonStyle;
			sUPAction.Position.Copy(track.PIPPosition);
            sUPAction.TrackPIPIconPosition = track.PIPIconPosition;
			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(sUPAction, true);

			// Decoders are released while the track's clips are still reachable.
			ReleaseTrackDecoder(track);

			// If the deleted track was selected, the selection falls back to the multicam track.
			if (SelectTrackId == track.Id)
			{
				SelectMulticamTrack();
			}
			if (seq.ClipSeleted != null && (track == seq.ClipSeleted.ClipTrack))
			{
				RemoveCurrentSelectClip(seq);
			}

			// The track is removed from the preview (and from the stage preview in multi mode)
			// before it leaves the sequence.
			PreviewControl._previewControl.RemovePipCamera(track.Id);
            if (MainWindow._mainWindow.isMulti) StagePreviewControl._stagePreviewControl.RemovePipCamera(track.Id);
            document.Sequence.RemoveTrack(track.Id);

			PreviewControl._previewControl.UpdateStartRecordButton();
			(DataContext as SequenceModel).OnDocumentChanged(null, null);
			LibraryControl._libraryControl.DeletePIPTrackButton(track.Id);

			UpdateEditButtonState();
		}
		#endregion

		#region ToolbarButton
		/// <summary>
		/// Zooms so the whole project fits. The slider level is picked from
		/// TickFrequencySliderSpanList, and the ruler spacing and window are computed from the
		/// project length. Ignored while recording or when the project is empty.
		/// </summary>
		private void FitProject_Click(object sender, RoutedEventArgs e)
		{
            if (PreviewControl._previewControl.IsRecording)
                return;

            SequenceModel sequenceModel = this.DataContext as SequenceModel;
			double len = sequenceModel.GetLargestTrackLen();
            // Stays 16 when the length is below every threshold.
            int scaleIndex = 16;

			if (len == 0)
			{
				return;
			}

			// The handler is detached so that setting Value below does not apply that level's
			// preset window over the one computed here.
			TickFrequencySlider.RemoveHandler(RangeBase.ValueChangedEvent, new RoutedPropertyChangedEventHandler<double>(TickFrequencySlider_ValueChanged));
			for (int i = 0; i < 16; i++)
			{
				if (len >= TickFrequencySliderSpanList[i])
				{
					scaleIndex = i;
					break;
				}
			}
			// A match at index 0 becomes level 1, because TickFrequencySlider_ValueChanged ignores
			// level 0.
			TickFrequencySlider.Value = (scaleIndex == 0) ? scaleIndex + 1 : scaleIndex;

			double lineInterval = 0;
			double lineCount = 0;
			double WindowSize = 0;

			// Interval is the whole part of a third of the length, plus one: length 100 gives 34,
			// a count of 170, a window of 51 and RangeEnd 102, with the view starting at 0.
			double pos = len / 3;
			int posCount = (int)(pos - (pos % 1) + 1);
			lineInterval = posCount ;
			lineCount = lineInterval * 5;
			WindowSize = lineInterval * 1.5;

			Ruler._rulerThis.setSpEx(lineInterval, lineCount);
			double timespan = WindowSize * 2;

			(this.DataContext as SequenceModel).RangeEnd = timespan;
			(this.DataContext as SequenceModel).VisibleTimespan = WindowSize;
			(this.DataContext as SequenceModel).VisibleStartTime = 0;
			// Re-attached with handledEventsToo set to true.
			TickFrequencySlider.AddHandler(RangeBase.ValueChangedEvent, new RoutedPropertyChangedEventHandler<double>(TickFrequencySlider_ValueChanged), true);
		}

		/// <summary>
		/// Callback from the time-code control: applies the typed time to the timeline.
		/// </summary>
		public void OnTimeCodeChange(double time)
		{
			UpdateTimeCode(time, true);
		}
		/// <summary>
		/// Updates the time-code display and, with updateTimeline, seeks the preview and moves the
		/// cursor. The end of the latest clip on MultiCam, PIP, Title and Keystroke tracks caps the
		/// time, so a time past the end is shown as that end.
		/// </summary>
		public void UpdateTimeCode(double newTime, bool updateTimeline = false, bool fromSeek = false)
		{
			// A seek to the time already shown changes nothing.
			if (fromSeek && newTime == TimeCodeControl.CurrentTime) return;
			if (newTime < 0) newTime = 0;

			SequenceModel sequenceModel = this.DataContext as SequenceModel;

			double lastTime = 0;
			foreach (TrackModel tmod in sequenceModel.TrackModels)
			{
				if ((tmod.TrackType == Track.TrackType.MultiCam) || (tmod.TrackType == Track.TrackType.PIP) || (tmod.TrackType == Track.TrackType.Title) || (tmod.TrackType == Track.TrackType.Keystroke))
				{
					if (tmod.ClipModels.Count == 0) continue;
					if (lastTime < tmod.ClipModels.Last().ClipOut) lastTime = tmod.ClipModels.Last().ClipOut;
				}
			}

			// A seek is not capped: the end is set to the requested time.
			if (fromSeek) lastTime = newTime;

			if (updateTimeline)
			{
				if (newTime < lastTime)
				{
					lastTime = newTime;
					TimeCodeControl.UpdateTime(lastTime, false);
				}
				else TimeCodeControl.UpdateTime(lastTime, true);

				// The cursor that moves follows the view: red in record view, white otherwise.
				if (PreviewControl._previewControl.IsRecordView)
				{
					PreviewControl._previewControl.Seek(TimeCodeControl.CurrentTime, ViewType.Record);
					RulerSlider.CurrentValue = TimeCodeControl.CurrentTime;
				}
				else
				{
					PreviewControl._previewControl.Seek(TimeCodeControl.CurrentTime, ViewType.Edit);
					RulerSlider.WhiteCurrentValue = TimeCodeControl.CurrentTime;
				}
			}
			else
				TimeCodeControl.UpdateTime(lastTime, false);
		}


		#endregion

		#region MouseEvent
		/// <summary>
		/// Clicks on empty grid space are consumed and move focus to FocusButton.
		/// </summary>
		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			UseForLostFocus();
		}
		public void UseForLostFocus()
		{
			FocusButton.Focus();
		}
		#endregion

		#region Undo Redo
		/// <summary>
		/// Empties both history lists and disables Undo and Redo to match.
		/// </summary>
		public void ClearGlobalHistory()
		{
			HistoryActionManager.GlobalHistoryActionManager.ClearUndoRedoList();
			UpdateUndoRedoButtonState();
		}

		/// <summary>
		/// Undo and Redo are off while recording; otherwise each is enabled when its list has
		/// entries.
		/// </summary>
		public void UpdateUndoRedoButtonState()
		{
			if (IsRecording)
			{
				Undo.IsEnabled = false;
				Redo.IsEnabled = false;
			}
			else
			{
				if (HistoryActionManager.GlobalHistoryActionManager.UndoList.Count != 0)
				{
					Undo.IsEnabled = true;
				}
				else
				{
					Undo.IsEnabled = false;
				}
				if (HistoryActionManager.GlobalHistoryActionManager.RedoList.Count != 0)
				{
					Redo.IsEnabled = true;
				}
				else
				{
					Redo.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// Pops the next undo entry and runs it; with an empty list nothing happens.
		/// </summary>
		private void Undo_Click(object sender, RoutedEventArgs e)
		{
			BaseUndoRedoItem unDoRedoItem = HistoryActionManager.GlobalHistoryActionManager.GetUndoAction();
			if (unDoRedoItem != null)
				unDoRedoItem.DoAction();
		}
		private void Redo_Click(object sender, RoutedEventArgs e)
		{
			BaseUndoRedoItem unDoRedoItem = HistoryActionManager.GlobalHistoryActionManager.GetRedoAction();
			if (unDoRedoItem != null)
				unDoRedoItem.DoAction();
		}
		#endregion

		public void UpdateRulerVisable(bool redVis, bool whiteVis = false)
		{
			RulerSlider.RedThumbVisable(redVis);
			RulerSlider.WhiteThumbVisable(whiteVis);
		}

		/// <summary>
		/// Returns the first track that is not MultiCam, PIP, Title or Keystroke, which is where
		/// the source section starts, or MaxValue when there is none.
		/// </summary>
		public ulong GetFirstTrackId()
		{
			Sequence seq = DocumentManager.GetDocument(DocId).Sequence;
			if (seq == null)
			{
				return ulong.MaxValue;
			}
			int trackCount = seq.GetTrackCount();
			for (int i = 0; i < trackCount; i++)
			{
				Track.TrackType type = seq.GetTrack(i).Type;
				if ((type != Track.TrackType.MultiCam) && (type != Track.TrackType.PIP) && (type != Track.TrackType.Title) && (type != Track.TrackType.Keystroke))
				{
					return seq.GetTrack(i).Id;
				}
			}
			return ulong.MaxValue;
		}


		/// <summary>
		/// Rebuilds the combo box items from the library's source panel, skipping non-SourceItem
		/// children and camera or screen items that are not in use. It then resets the selection of
		/// the leading MultiCam and PIP headers.
		/// </summary>
		public void UpdateSourceChildren(bool isAdd, bool IsUpdate = false)
		{
			UIElementCollection uic = LibraryControl._libraryControl.SourceItemPanel.Children;

			SourceChildren.Clear();
			foreach (var item in uic)
			{
				var it = item as SourceItem;
				if (it == null || (!it.IsCamForUse && (it.TrackType == Track.TrackType.Camera || it.TrackType == Track.TrackType.ScreenCapture))) continue;
				SourceChildren.Add(new SourceItemInfo(it.TrackId, it.DisplayName));
			}

			SequenceModel sm = _timeLineControl.DataContext as SequenceModel;
			// Stops at the first header that is neither MultiCam nor PIP, so those headers must
			// come first.
			foreach (TrackHeadModel tin in sm.TrackHeadModels)
			{
				if ((tin.TrackType == Track.TrackType.MultiCam) || (tin.TrackType == Track.TrackType.PIP))
				{
					UpdateSourceComboBoxSelect(tin.TrackId);
				}
				else
				{
					break;
				}
			}
		}

		private void SourceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Points a header's combo box at the track's selected source: black is the last item,
		/// blank the one before it, and a source that is not in the list falls back to index 0.
		/// </summary>
		public void UpdateSourceComboBoxSelect(ulong trackId)
		{
			if (IsUpdateCombox == false) return;

			// IsUseOnVisualChildrenChanged is switched off while the index changes and switched
			// back on at the end.
			Controls.Settings.Settings.Instance.IsUseOnVisualChildrenChanged = false;

			TrackHeadModel tin = (this.DataContext as SequenceModel).TrackHeadModels.FirstOrDefault(c => c.TrackId == trackId);
			if (tin == null)
			{
				return;
			}

			Document document = DocumentManager.GetDocument(LibraryControl._libraryControl.DocId);
			Track track = document.Sequence.GetTrack(trackId);
			if (track.SelectCameraTrackId == LibraryControl.BLACK_TRACK_ID)
			{
				tin.ComboxSelectIndex = SourceChildren.Count - 1;
			}
			else if (track.SelectCameraTrackId == LibraryControl.BLANK_TRACK_ID)
			{
				tin.ComboxSelectIndex = SourceChildren.Count - 2;
			}
			else
			{
				SourceItem si = LibraryControl._libraryControl.GetSourceItem(track.SelectCameraTrackId);
				SourceItemInfo sourceitem = SourceChildren.FirstOrDefault(c => c.Id == track.SelectCameraTrackId);
				if (sourceitem == null)
				{
					tin.ComboxSelectIndex = 0;
				}
				else
				{
					tin.ComboxSelectIndex = SourceChildren.IndexOf(sourceitem);
				}
			}

			Controls.Settings.Settings.Instance.IsUseOnVisualChildrenChanged = true;
		}

		/// <summary>
		/// Set when the mouse goes down on an item of an open drop-down; ComboBox_DropDownClosed
		/// acts only when it is set, so closing without picking an item changes nothing.
		/// </summary>
		private bool IsSourceComboxSelect = false;
		/// <summary>
		/// Blocks the drop-down while source items cannot be selected. A press on a closed box
		/// selects its track and clears the clip selection.
		/// </summary>
		private void ComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var combox = sender as ComboBox;
			if (!Controls.Settings.Settings.Instance.IsCanSelectSourceItem)
			{
				((ComboBox)sender).IsDropDownOpen = false;
				return;
			}

			var tin = combox.DataContext as TrackHeadModel;
			if (combox.IsDropDownOpen == true)
			{
				FrameworkElement ssm = e.OriginalSource as FrameworkElement;
				if (ssm is ComboBox)
				{
					return;
				}
				// Item text or the item border named "Bd" counts as picking an item; a press on
				// the box itself does not.
				if (ssm is TextBlock || (ssm is Border && ssm.Name.Equals("Bd")))
				{
					IsSourceComboxSelect = true;
				}
			}
			else
			{
				SelectTrack(tin.TrackId);
				DeselectCurrentClip();
			}
		}

		/// <summary>
		/// Applies the picked item to the header's track: black and blank go through the library
		/// buttons and OnBlackWhiteTapped, and other sources through their SourceItem.
		/// </summary>
		private void ComboBox_DropDownClosed(object sender, EventArgs e)
		{
			if (!IsSourceComboxSelect) return;
			IsSourceComboxSelect = false;

			ComboBox combox = sender as ComboBox;
			TrackHeadModel tin = (combox.DataContext as TrackHeadModel);
			SourceItemInfo si = (combox.SelectedItem as SourceItemInfo);
			Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
			Track track = document.Sequence.GetTrack(tin.TrackId);
			if (si == null)
			{
				return;
			}
			// The library panel's last child is used as the black item and the one before it as
			// the blank item.
			if (si.Id == LibraryControl.BLACK_TRACK_ID)
			{
				LibraryControl._libraryControl.BlackButtonClick(tin.TrackId);
				OnBlackWhiteTapped(LibraryControl._libraryControl.SourceItemPanel.Children[LibraryControl._libraryControl.SourceItemPanel.Children.Count - 1], null);
			}
			else if (si.Id == LibraryControl.BLANK_TRACK_ID)
			{
				LibraryControl._libraryControl.BlankButtonClick(tin.TrackId);
				OnBlackWhiteTapped(LibraryControl._libraryControl.SourceItemPanel.Children[LibraryControl._libraryControl.SourceItemPanel.Children.Count - 2], null);
			}
			else
			{
				SourceItem si1 = LibraryControl._libraryControl.GetSourceItem(si.Id);
				si1.SourceItemClick(tin.TrackId);
			}
		}

		#region Source AND RecordControlPanel

		/// <summary>
		/// Shows or hides the recording area (grid row 2) and the source area (row 5) according to
		/// the two toggles, and saves the source toggle. With both on, the heights saved from the
		/// last drag are restored.
		/// </summary>
		private void SourceAndRecordDrop_Click(object sender, RoutedEventArgs e)
		{
			bool bSource = (SourceDrop.IsChecked == true);
			bool bRecord = (RecordDrop.IsChecked == true);
			Controls.Settings.ConfigureUtils.SetSourceDropValue(bSource);

			if (bSource && bRecord)
			{
				TimeLineGrid.RowDefinitions[2].Height = RecordingGridLength;
				TimeLineGrid.RowDefinitions[5].Height = SourceGridLength;

				SourceTrackHeadModelListView.Visibility = Visibility.Visible;
				SourcetrackTree.Visibility = Visibility.Visible;
				TrackTreeControl._trackTreeControl.RefreshClip();
			}
			else if (!bSource && bRecord)
			{
				TimeLineGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
				TimeLineGrid.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Star);
				TrackTreeControl._trackTreeControl.RefreshClip();
			}
			else if (bSource && !bRecord)
			{
				TimeLineGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
				TimeLineGrid.RowDefinitions[5].Height = new GridLength(1, GridUnitType.Star);

				SourceTrackHeadModelListView.Visibility = Visibility.Visible;
				SourcetrackTree.Visibility = Visibility.Visible;
				TrackTreeControl._trackTreeControl.RefreshClip();
			}
			else if (!bSource && !bRecord)
			{
				// With both off, the recording row is collapsed and the source row keeps the space
				// with its lists hidden.
				TimeLineGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
				TimeLineGrid.RowDefinitions[5].Height = new GridLength(1, GridUnitType.Star);

				SourceTrackHeadModelListView.Visibility = Visibility.Hidden;
				SourcetrackTree.Visibility = Visibility.Hidden;

			}
		}

		/// <summary>
		/// Moves the active cursor to the selected clip's start, scrolling the view when the start
		/// is outside it; a clip still waiting for its start is ignored.
		/// </summary>
		private void GoToStart_Click(object sender, RoutedEventArgs e)
		{
			bool isRecord = PreviewControl._previewControl.IsRecordView;
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			Document document = DocumentManager.GetDocument(sequenceModel.DocID);
			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null || clip.ClipInNeedUpdate) return;

			double start = sequenceModel.VisibleStartTime;
			double end = start + sequenceModel.VisibleTimespan;
			// Centers the view on the clip start, no earlier than 0.
			if (clip.ClipIn < start || clip.ClipIn > end)
			{
				sequenceModel.VisibleStartTime = Math.Max(0, clip.ClipIn - sequenceModel.VisibleTimespan / 2);
			}

			if (isRecord)
			{
				Ruler._rulerThis.CurrentValue = clip.ClipIn;
			}
			else
			{
				Ruler._rulerThis.WhiteCurrentValue = clip.ClipIn;
			}

			SeekCurrentPos(clip);
		}

		private void GoToEnd_Click(object sender, RoutedEventArgs e)
		{
			bool isRecord = PreviewControl._previewControl.IsRecordView;
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			Document document = DocumentManager.GetDocument(sequenceModel.DocID);
			Clip clip = document.Sequence.ClipSeleted;
			if (clip == null || clip.ClipInNeedUpdate) return;

			double start = sequenceModel.VisibleStartTime;
			double end = start + sequenceModel.VisibleTimespan;
			if (clip.ClipOut < start || clip.ClipOut > end)
			{
				sequenceModel.VisibleStartTime = Math.Min(sequenceModel.RangeEnd - sequenceModel.VisibleTimespan, clip.ClipOut - sequenceModel.VisibleTimespan / 2);
			}

			if (isRecord)
			{
				Ruler._rulerThis.CurrentValue = clip.ClipOut;
			}
			else
			{
				Ruler._rulerThis.WhiteCurrentValue = clip.ClipOut;
			}

			SeekCurrentPos(clip);

		}

		/// <summary>
		/// Resets the two areas to equal heights, shows the recording area and restores the source
		/// toggle from the configuration.
		/// </summary>
		public void RestoreTimelinelayout()
		{
			SourceDrop.IsChecked = Controls.Settings.ConfigureUtils.IsSourceDropChecked();
			RecordDrop.IsChecked = true;
			RecordingGridLength = new GridLength(1, GridUnitType.Star);
			SourceGridLength = new GridLength(1, GridUnitType.Star);
			SourceAndRecordDrop_Click(null, null);
		}
		#endregion

		#region Source AND Record Boundary
		/// <summary>
		/// The resize cursor appears only when both areas are shown.
		/// </summary>
		private void SourceRecordingBoundary_MouseEnter(object sender, MouseEventArgs e)
		{
			e.Handled = true;
			Thumb t = sender as Thumb;
			if (SourceDrop.IsChecked == false || RecordDrop.IsChecked == false) return;

			Mouse.OverrideCursor = Cursors.SizeNS;
		}

		private void SourceRecordingBoundary_MouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = true;
			Mouse.OverrideCursor = null;
		}

		/// <summary>
		/// Dragging the divider sets both rows to star heights in proportion to their new pixel
		/// heights: with 200 and 200 and a drag of +50, the rows become 0.625* and 0.375*.
		/// </summary>
		private void SourceRecordingBoundary_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			e.Handled = true;

			double recordHeight = TrackHeaderScroll.ActualHeight;
			double sourceHeight = SourceTrackHeaderScroll.ActualHeight;
			double cd = e.VerticalChange;

			if (SourceDrop.IsChecked == false || RecordDrop.IsChecked == false) return;

			// The drag is refused when either area would drop below 10 px.
			if (recordHeight + cd < 10 || sourceHeight - cd < 10)
			{
				return;
			}
			else
			{
				TimeLineGrid.RowDefinitions[2].Height = new GridLength((recordHeight + cd) / (recordHeight + sourceHeight), GridUnitType.Star);
				TimeLineGrid.RowDefinitions[5].Height = new GridLength((sourceHeight - cd) / (recordHeight + sourceHeight), GridUnitType.Star);

			}
		}

		/// <summary>
		/// Keeps the dragged heights so that SourceAndRecordDrop_Click can restore them.
		/// </summary>
		private void SourceRecordingBoundary_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (SourceDrop.IsChecked == false || RecordDrop.IsChecked == false) return;

			RecordingGridLength = TimeLineGrid.RowDefinitions[2].Height;
			SourceGridLength = TimeLineGrid.RowDefinitions[5].Height;
		}

		#endregion

		/// <summary>
		/// Merges runs of adjacent clips from the same source on MultiCam and PIP tracks into a
		/// single clip, then refreshes their models.
		/// </summary>
		public void RefreshImageClip()
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			Document document = DocumentManager.GetDocument(sequenceModel.DocID);

			for (int j = 0; j < document.Sequence.GetTrackCount(); j++)
			{			
                Track track = document.Sequence.GetTrack(j);
                TrackModel tModel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();                

                // TrackModels.First throws when a track has no model.
                if (track.Type == Track.TrackType.MultiCam || track.Type == Track.TrackType.PIP)
                {
                    int clipIndex = track.GetClipCount();
                    if (clipIndex == 0)
                    {
                        continue;
                    }

                    int i = clipIndex - 1;
                    while (i >= 0)
                    {
                        Clip curclip = track.GetClip(i);
                        if (i != 0)
                        {
                            // Walking right to left, the current clip takes over the start and
                            // mark-in of each same-source left neighbour, which is then removed.
                            while (track.IsLeftClipInSameSource(curclip.Id))
                            {
                                Clip t = track.GetClip(track.GetClipIndex(curclip.Id) - 1);
                                curclip.ClipIn = t.ClipIn;
                                curclip.MarkIn = t.MarkIn;
                                track.RemoveClip(t.Id);
                            }
                        }
                        // The index is looked up again because the removals shifted positions.
                        i = track.GetClipIndex(curclip.Id) - 1;
                    }
                    tModel.Refresh(track);
                }
                else if (track.Type != Track.TrackType.Title)
                {
                    // Title tracks are skipped; the first track of any other type ends the method,
                    // so the tracks after it are not merged.
                    return;
                }
            }
		}

		/// <summary>
		/// Enables or disables the delete button on every PIP header.
		/// </summary>
		public void UpdatePIPdeleteButton(bool enable)
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			foreach (TrackHeadModel headModel in sequenceModel.TrackHeadModels)
			{
				if (headModel.TrackType == Track.TrackType.PIP)
				{
					headModel.DeleteButtonEnable = enable;
				}
			}
		}

		public void UpdateKeystrokeButtonStatus()
		{
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			if (sequenceModel == null) return;

			foreach (TrackHeadModel headModel in sequenceModel.TrackHeadModels)
			{
				if (headModel.TrackType == Track.TrackType.Keystroke)
				{
					// The keystroke button stays enabled unless a recording is running with
					// keystrokes on.
					headModel.KeystrokeButtonEnable = !IsRecording || !headModel.KeystrokeAvailable;
				}
			}
		}

		/// <summary>
		/// Rebuilds the clips of PIP and Title tracks so that they lie only inside the intervals
		/// from GetMultTrackClipInterval, then relinks or drops transitions. Skipped while
		/// recording. Scanning stops at the first track that is not MultiCam, PIP or Title.
		/// </summary>
		public void RefreshPipClip()
		{
			if (PreviewControl._previewControl.IsRecording) return;
			SequenceModel sequenceModel = this.DataContext as SequenceModel;
			Document document = DocumentManager.GetDocument(sequenceModel.DocID);

			List<Sequence.Range> refreshInterval = new List<Sequence.Range>();
			document.Sequence.GetMultTrackClipInterval(ref refreshInterval);

			int i = 0;
			while (i < document.Sequence.GetTrackCount())
			{
				Track track = document.Sequence.GetTrack(i);

				if (track.Type == Track.TrackType.MultiCam)
				{
				}
				else if (track.Type == Track.TrackType.PIP || track.Type == Track.TrackType.Title)
				{
					// TrackModels.First throws when the track has no model.
					TrackModel tmodel = sequenceModel.TrackModels.Where(c => c.TrackId == track.Id).First();
					int number = track.GetClipCount();
					List<Clip> tcpl = new List<Clip>();

					// First pass: transitions that lie fully inside an interval are kept as they
					// are.
					for (int count = number - 1; count > -1; count--)
					{
						Clip currentClip = track.GetClip(count);
						if (currentClip is TxClip)
						{
							for (int refreshCount = refreshInterval.Count - 1; refreshCount > -1; refreshCount--)
							{
								Sequence.Range range = refreshInterval[refreshCount];

								if (range.clipIn <= currentClip.ClipIn && range.clipOut >= currentClip.ClipOut)
								{
									tcpl.Add(currentClip);
								}
							}
						}
					}

					number = track.GetClipCount();
					// Second pass: each other clip is copied once for every interval it overlaps,
					// trimmed to that interval; a clip that overlaps no interval is dropped.
					for (int count = number - 1; count > -1; count--)
					{
						Clip currentClip = track.GetClip(count);
						if (currentClip is TxClip)
						{
							continue;
						}
						for (int refreshCount = refreshInterval.Count - 1; refreshCount > -1; refreshCount--)
						{
							Sequence.Range range = refreshInterval[refreshCount];
							// The clip lies fully inside the interval and is copied unchanged.
							if (range.clipIn <= currentClip.ClipIn && range.clipOut >= currentClip.ClipOut)
							{
								Clip addClip = new Clip(currentClip, false);
								if (currentClip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
								{
									addClip = new TitleClip(currentClip as TitleClip);
								}
								tcpl.Add(addClip);
							}
							else if ((range.clipIn > currentClip.ClipIn) && (range.clipIn < currentClip.ClipOut) && (range.clipOut >= currentClip.ClipOut))
							{
								Clip addClip = new Clip(currentClip, false);
								if (currentClip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
								{
									addClip = new TitleClip(currentClip as TitleClip);
								}
								// The interval starts inside the clip: the copy starts at the
								// interval and its MarkIn moves so that MarkOut stays the same.
								// Clip 10..30 with MarkOut 20 and interval 15..40 gives a copy at
								// 15..30 with MarkIn 5.
								addClip.ClipIn = range.clipIn;
								addClip.MarkIn = addClip.MarkOut - (addClip.ClipOut - addClip.ClipIn);
								tcpl.Add(addClip);
							}
							else if ((range.clipIn <= currentClip.ClipIn) && (range.clipOut < currentClip.ClipOut) && (range.clipOut > currentClip.ClipIn))
							{
								Clip addClip = new Clip(currentClip, false);
								if (currentClip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
								{
									addClip = new TitleClip(currentClip as TitleClip);
								}
								// The interval ends inside the clip: the copy ends there and its
								// MarkOut shrinks to match.
								addClip.ClipOut = range.clipOut;
								addClip.MarkOut = addClip.MarkIn + (addClip.ClipOut - addClip.ClipIn);
								tcpl.Add(addClip);
							}
							else if ((range.clipIn > currentClip.ClipIn) && (range.clipOut < currentClip.ClipOut))
							{
								Clip addClip = new Clip(currentClip, false);
								if (currentClip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
								{
									addClip = new TitleClip(currentClip as TitleClip);
								}
								// The interval lies strictly inside the clip: both ends are
								// trimmed, first the end and then the start.
								addClip.ClipOut = range.clipOut;
								addClip.MarkOut = addClip.MarkIn + (addClip.ClipOut - addClip.ClipIn);
								addClip.ClipIn = range.clipIn;
								addClip.MarkIn = addClip.MarkOut - (addClip.ClipOut - addClip.ClipIn);
								tcpl.Add(addClip);
							}
						}
					}

					// The track is emptied and filled again from the collected list.
					track.RemoveAllClip();
					if (tcpl.Count != 0)
					{
						foreach (var ad in tcpl)
						{
							track.AddClip(ad, true);
						}
					}

					List<Clip> txforremoval = new List<Clip>();
					// A transition that had a neighbour keeps it only if the neighbouring clip now
					// touches it. Times are compared after scaling by 10^7 and truncating to
					// ulong, so differences below 1e-7 count as equal.
					for (int j = 0; j < track.GetClipCount(); j++)
					{
						Clip c = track.GetClip(j);
						if (c.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
						{
							TxClip tc = c as TxClip;
							if (tc.LeftClip != null)
							{
								if (j != 0)
								{
									Clip clip = track.GetClip(j - 1);
									if ((ulong)(clip.ClipOut * 10000000) == (ulong)(tc.ClipIn * 10000000))
									{
										tc.LeftClip = clip;
										clip.RightTxClip = tc;
									}
									else
									{
										txforremoval.Add(c);
										continue;
									}
								}

							}
							if (tc.RightClip != null)
							{
								if (j != track.GetClipCount() - 1)
								{
									Clip clip = track.GetClip(j + 1);
									if ((ulong)(clip.ClipIn * 10000000) == (ulong)(tc.ClipOut * 10000000))
									{
										tc.RightClip = clip;
										clip.LeftTxClip = tc;
									}
									else
									{
										txforremoval.Add(c);
									}
								}

							}

						}
					}

					// Unmatched transitions are unlinked from both neighbours and removed.
					foreach (Clip cp in txforremoval)
					{
						TxClip t = cp as TxClip;
						if (t.LeftClip != null)
						{
							t.LeftClip.RightTxClip = null;
						}
						if (t.RightClip != null)
						{
							t.RightClip.LeftTxClip = null;
						}
						track.RemoveClip(-1, 0, cp, true);
					}

					tmodel.Refresh(track);
				}
				else
				{
					return;

				}
				i++;
			}

		}


		/// <summary>
		/// Decides whether a source may be assigned to a track (the selected one by default).
		/// Outside the record view, any track except MultiCam needs a clip on track 0 at the white
		/// cursor.
		/// </summary>
		public bool IsCanSelectSourceItem(Track track = null)
		{
			Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
			Track curTrack = document.Sequence.GetTrack(SelectTrackId);
			if (track != null)
			{
				curTrack = track;
			}
			// A MultiCam track or the record view always allows it.
			if (curTrack.Type != Track.TrackType.MultiCam)
			{
				Track muticamTrack = document.Sequence.GetTrack(0);
				if (muticamTrack.GetClipAt(Ruler._rulerThis.WhiteCurrentValue, true) == null && (!PreviewControl._previewControl.IsRecordView))
				{
					return false;
				}
			}
			return true;
		}



		/// <summary>
		/// Enables the header's combo box, the first child of the Grid, only where
		/// IsCanSelectSourceItem allows.
		/// </summary>
		private void PIPComboBox_MouseEnter(object sender, MouseEventArgs e)
		{
			Track track = DocumentManager.GetDocument(DocId).Sequence.GetTrack(((sender as FrameworkElement).DataContext as TrackHeadModel).TrackId);
			if (IsCanSelectSourceItem(track))
			{
				((sender as Grid).Children[0] as ComboBox).IsEnabled = true;
			}
			else
			{
				((sender as Grid).Children[0] as ComboBox).IsEnabled = false;
			}
		}



		private void TickFrequencySlider_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			UseForLostFocus();
		}




		#region SyncLink
		/// <summary>
		/// Unlinks the clicked track from its sync group after an undo snapshot; MaxValue is the
		/// unlinked value that RefreshClipChoose checks for.
		/// </summary>
		private void SyncLink_Click(object sender, RoutedEventArgs e)
		{
			if (_TrackHeadModels == null) return;

			HistoryActionManager.GlobalUndoAdd();

			ToggleButton button = sender as ToggleButton;
			TrackHeadModel model = button.DataContext as TrackHeadModel;
			int trackIndex = _TrackHeadModels.IndexOf(model);

			Document document = DocumentManager.GetDocument(_docId);
			Track trackActiveted = document.Sequence.GetTrack(trackIndex);

			trackActiveted.LinkNumber = ulong.MaxValue;
			model.Refresh(trackActiveted);
		}
		/// <summary>
		/// Clears the selection when the selected clip sits on a linked track; the whole
		/// multi-selection is cleared when any of its clips is linked.
		/// </summary>
		private void RefreshClipChoose()
		{
			Document document = DocumentManager.GetDocument(DocId);
			if (document.Sequence.ClipSeleted != null)
			{
				Clip clip = document.Sequence.ClipSeleted;
				if (clip.ClipTrack.LinkNumber != ulong.MaxValue)
				{
					CancelSelectClipState();
				}
			}
			if (document.Sequence.ClipSeletedList.Count != 0)
			{
				List<Clip> ls = document.Sequence.ClipSeletedList;
				foreach (var cl in ls)
				{
					if (cl.ClipTrack.LinkNumber != ulong.MaxValue)
					{
						CancelSelectClipListState();
						return;
					}
				}
			}

		}

		/// <summary>
		/// Clears the AudioSyncId of the first video-track clip carrying it and redraws that clip's
		/// waveform state; only that first match changes.
		/// </summary>
		public void RecoverVideoClip(ulong AudioSyncId)
		{
			Sequence seq = DocumentManager.GetDocument(DocId).Sequence;
			for (int i = 0; i < seq.GetTrackCount(); i++)
			{
				Track track = seq.GetTrack(i);

				if (!track.IsVideoTrack())
				{
					continue;
				}

				for (int j = 0; j < track.GetClipCount(); j++)
				{
					Clip clip = track.GetClip(j);
					if (clip.AudioSyncId == AudioSyncId)
					{
						clip.AudioSyncId = 0;
                        WaveFormActionForClip(clip);
                        return;
					}
				}
			}
		}

		#endregion

        /// <summary>
        /// Opens or closes the keystroke settings menu to match the toggle.
        /// </summary>
        private void keystrokeSettingButton_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as ToggleButton;
			button.ContextMenu.PlacementTarget = button;
			var menu = button.ContextMenu;
			menu.IsOpen = button.IsChecked ?? false;
		}

		/// <summary>
		/// Keeps the toggle in step when the menu closes by itself.
		/// </summary>
		private void keystrokeSettingMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var menu = sender as ContextMenu;
			var button = menu.PlacementTarget as ToggleButton;

			button.IsChecked = (bool)e.NewValue;
		}


		#region AudioSelect

		/// <summary>
		/// Bound visibility; PropertyChanged is raised only when the value really changes.
		/// </summary>
		private Visibility _isButtonVis=Visibility.Collapsed;
        public Visibility IsButtonVis
		{
			get { return _isButtonVis; }
			set 
            {
				if (_isButtonVis != value)
				{  
					_isButtonVis = value;
					OnPropertyChanged("IsButtonVis");
				}
			}
		}

		private Visibility _isSyncButtonVis = Visibility.Hidden;
		public Visibility IsSyncButtonVis
		{
			get { return _isSyncButtonVis; }
			set
			{
				if (_isSyncButtonVis != value)
				{
					_isSyncButtonVis = value;
					OnPropertyChanged("IsSyncButtonVis");
				}
			}
		}


		/// <summary>
		/// Rebuilds the audio-source popup in a fixed layout: None at child 0, a separator at 1 and
		/// Auto at 2, then unsynced video clips, a separator and the audio-track clips. Other
		/// handlers index children 0 and 2 and scan from 1 or 3, so this order must be kept.
		/// </summary>
		private void AudioSelectButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			bool bIsChecked;
			bool bVideoAppeared = false;
			bool bAllSourceDeselect = false;
			AudioSelectStack.Children.Clear();

			// The None box starts checked whatever _audioNone holds; the Auto box starts checked.
			AudioSelectStack.Children.Add(NewAudioCheckBox(null, true, _audioNone, true));
			AudioSelectStack.Children.Add(NewSplitLine(AudioSelectStack.ActualWidth));
			AudioSelectStack.Children.Add(NewAudioCheckBox(null, false, _audioAuto, true));

			Sequence sequence = DocumentManager.GetDocument(DocId).Sequence;

			for (int iTrack = 0; iTrack < sequence.GetTrackCount(); iTrack++)
			{
				Track track = sequence.GetTrack(iTrack);
				if (!track.IsVideoTrack())
					continue;

				for (int jclip = 0; jclip < track.GetClipCount(); jclip++)
				{
					Clip clip = track.GetClip(jclip);
					if (clip.Source == null)
						continue;
					if (clip.AudioSyncId != 0)
						continue;

					MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
					string filename = record.GetFullFileName();
					// bVideoAppeared is false in the first loop, so no separator goes before the
					// video entries.
					if (bVideoAppeared)
					{
						AudioSelectStack.Children.Add(NewSplitLine(AudioSelectStack.ActualWidth));
						bVideoAppeared = false;
					}
					AudioSelectItem source;
					source.FileName = filename;
					source.ClipId = clip.Id;
					source.Update = false;
					// AudioSelectItem is found in the set by file name, clip id and Update =
					// false, so every lookup must build it the same way.
					bIsChecked = _selectedAudioSource.Contains(source) ? true : false;
					bAllSourceDeselect = bAllSourceDeselect || bIsChecked;

					CheckBox checkBox = NewAudioCheckBox(clip, false, bIsChecked, true);
					if (checkBox != null)
						AudioSelectStack.Children.Add(checkBox);
				}
			}

			// Set to true so that exactly one separator goes before the first audio entry.
			bVideoAppeared = true;
			for (int iTrack = 0; iTrack < sequence.GetTrackCount(); iTrack++)
			{
				Track track = sequence.GetTrack(iTrack);
				if (!track.IsAudioTrack())
					continue;

				for (int jclip = 0; jclip < track.GetClipCount(); jclip++)
				{
					Clip clip = track.GetClip(jclip);
					if (clip.Source == null)
						continue;

					MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
					string filename = record.GetFullFileName();
					if (bVideoAppeared)
					{
						AudioSelectStack.Children.Add(NewSplitLine(AudioSelectStack.ActualWidth));
						bVideoAppeared = false;
					}

					AudioSelectItem source;
					source.FileName = filename;
					source.ClipId = clip.Id;
					source.Update = false;
					bIsChecked = _selectedAudioSource.Contains(source) ? true : false;
					bAllSourceDeselect = bAllSourceDeselect || bIsChecked;

					CheckBox checkBox = NewAudioCheckBox(clip, false, bIsChecked, false);
					if (checkBox != null)
						AudioSelectStack.Children.Add(checkBox);
				}
			}
			// When neither None nor Auto is set and no clip is ticked, Auto is ticked; that raises
			// Checked, so AudioAuto_Checked runs as well.
			if (!_audioNone && !_audioAuto && !bAllSourceDeselect)
			{
				CheckBox checkBox = AudioSelectStack.Children[2] as CheckBox;
				checkBox.IsChecked = true;
				_audioAuto = true;
			}
		}

		/// <summary>
		/// Records the current None, Auto and source selection as an undo entry; the handlers call
		/// it before they change anything.
		/// </summary>
		private void _AudioUndoRedoAdd()
		{
			AudioUndoRedoItem sAction = new AudioUndoRedoItem(AudioActionType.AudioSelection);
			sAction.IsAuto = _audioAuto;
			sAction.IsNone = _audioNone;
			sAction.Source.UnionWith(_selectedAudioSource);
			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(sAction, true);
		}

		/// <summary>
		/// Builds a popup check box: a null clip with isNone makes the None box, a null clip
		/// without it the Auto box, and a clip an entry named after its record. DataContext holds
		/// the clip for the handlers.
		/// </summary>
		private CheckBox NewAudioCheckBox(Clip clip, bool isNone, bool isChecked, bool isVideo)
		{
			string name = "";
			if (clip != null && clip.Source != null)
			{
				MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
				name = record.GetDisplayName();
			}
            CheckBox checkBox = new CheckBox();
			checkBox.Style = this.FindResource("AudioSelectCheckBox") as Style;
			checkBox.Content = (clip == null) ? Controls.Settings.StringTranslator.GetString("None_Label") : name;
            if (clip != null)
            {
                checkBox.ToolTip = checkBox.Content;
            }

			// This second assignment decides the content; for a clip entry it repeats the name set
			// above.
			if ((clip == null) && isNone)
				checkBox.Content = Controls.Settings.StringTranslator.GetString("None_Label");
			else if ((clip == null) && !isNone)
				checkBox.Content = Controls.Settings.StringTranslator.GetString("Auto_Lable");
			else
				checkBox.Content = name;

			checkBox.IsChecked = isChecked;
			checkBox.DataContext = clip;

			// The handler pair depends on the box's role; video entries and audio entries use
			// different pairs.
			if ((clip == null) && isNone)
			{
				checkBox.Checked += this.DeselectAll_Checked;
				checkBox.Unchecked += this.DeselecetAll_Unchecked;
			}
			else if ((clip == null) && !isNone)
			{
				checkBox.Checked += this.AudioAuto_Checked;
				checkBox.Unchecked += this.AudioAuto_UnChecked;
			}
			else
			{
				if (isVideo)
				{
					checkBox.Checked += this.VideoSource_Checked;
					checkBox.Unchecked += this.VideoSource_Unchecked;
				}
				else
				{
					checkBox.Checked += this.AudioSource_Checked;
					checkBox.Unchecked += this.AudioSource_Unchecked;
				}
			}

			return checkBox;
		}

		/// <summary>
		/// A 1 px separator for the popup.
		/// </summary>
		private System.Windows.Shapes.Rectangle NewSplitLine(double width)
		{
            var line = new System.Windows.Shapes.Rectangle();
			line.Height = 1;
			line.Fill = (SolidColorBrush)(new BrushConverter().ConvertFrom("#454545"));
			this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			return line;
		}

		/// <summary>
		/// While the popup is open, sets each box from the current selection state without
		/// rebuilding the list.
		/// </summary>
		public void UpdateAudioSelectionUI()
		{
			if (AudioSelectPopup.IsOpen)
			{
				(AudioSelectStack.Children[0] as CheckBox).IsChecked = _audioNone;
				(AudioSelectStack.Children[2] as CheckBox).IsChecked = _audioAuto;
				for (int i = 3; i < AudioSelectStack.Children.Count; i++)
				{
					var cbx = AudioSelectStack.Children[i];
					if (cbx is CheckBox)
					{
						CheckBox checkBox = cbx as CheckBox;
						Clip clip = checkBox.DataContext as Clip;
						if (clip == null || clip.Source == null)
							continue;

						MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
						string filename = record.GetFullFileName();
						AudioSelectItem source;
						source.FileName = filename;
						source.ClipId = clip.Id;
						source.Update = false;
						checkBox.IsChecked = (_selectedAudioSource.Contains(source) ? true : false);
					}
				}
			}
		}


		/// <summary>
		/// The _audioSelectionRunning flag ignores nested Checked and Unchecked events raised while
		/// this handler ticks or unticks other boxes. Picking a video source unticks both None and
		/// Auto.
		/// </summary>
		private void VideoSource_Checked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;

			Clip clip = (sender as CheckBox).DataContext as Clip;
			if (clip.Source == null) return;
			_AudioUndoRedoAdd();
			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			string filename = record.GetFullFileName();
			AudioSelectItem source;
			source.FileName = filename;
			source.ClipId = clip.Id;
			source.Update = false;
			_selectedAudioSource.Add(source);
			(AudioSelectStack.Children[0] as CheckBox).IsChecked = false;
			(AudioSelectStack.Children[2] as CheckBox).IsChecked = false;
			// A chosen video source means the selection is neither automatic nor empty.
			_audioAuto = false;
			_audioNone = false;
			UpdateAudioClip();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Removing a video source also unticks Auto; CheckNone ticks None when nothing else is
		/// left.
		/// </summary>
		private void VideoSource_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;
			Clip clip = (sender as CheckBox).DataContext as Clip;
			if (clip.Source == null) return;
			_AudioUndoRedoAdd();
			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			string filename = record.GetFullFileName();
			AudioSelectItem source;
			source.FileName = filename;
			source.ClipId = clip.Id;
			source.Update = false;
			_selectedAudioSource.Remove(source);
			(AudioSelectStack.Children[2] as CheckBox).IsChecked = false;
			UpdateAudioClip();
			CheckNone();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Picking an audio-track source unticks only None, so Auto can stay on alongside audio
		/// sources.
		/// </summary>
		private void AudioSource_Checked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;
			Clip clip = (sender as CheckBox).DataContext as Clip;
			if (clip.Source == null) return;
			_AudioUndoRedoAdd();
			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			string filename = record.GetFullFileName();
			AudioSelectItem source;
			source.FileName = filename;
			source.ClipId = clip.Id;
			source.Update = false;
			_selectedAudioSource.Add(source);
			(AudioSelectStack.Children[0] as CheckBox).IsChecked = false;
			// Auto is left unchanged here, unlike the video handler.
			_audioNone = false;
			UpdateAudioClip();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Removing an audio source leaves Auto as it is; CheckNone ticks None when nothing is
		/// left.
		/// </summary>
		private void AudioSource_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;
			Clip clip = (sender as CheckBox).DataContext as Clip;
			if (clip.Source == null) return;
			_AudioUndoRedoAdd();
			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			string filename = record.GetFullFileName();
			AudioSelectItem source;
			source.FileName = filename;
			source.ClipId = clip.Id;
			source.Update = false;
			_selectedAudioSource.Remove(source);
			UpdateAudioClip();
			CheckNone();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Auto empties the chosen sources and unticks None.
		/// </summary>
		private void AudioAuto_Checked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;
			_AudioUndoRedoAdd();
			(AudioSelectStack.Children[0] as CheckBox).IsChecked = false;
			_audioNone = false;
			_audioAuto = true;
			_selectedAudioSource.Clear();
			// Starts after Auto and stops at the first child that is not a CheckBox, the separator
			// before the audio entries, so only video entries are unticked on screen.
			for (int i = 3; i < AudioSelectStack.Children.Count; i++)
			{
				var cbx = AudioSelectStack.Children[i];
				if (cbx is CheckBox)
				{
					CheckBox checkBox = cbx as CheckBox;
					checkBox.IsChecked = false;
				}
				else
				{
					break;
				}
			}
			UpdateAudioClip();
			_audioSelectionRunning = false;
		}

		private void AudioAuto_UnChecked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;
			_AudioUndoRedoAdd();
			_audioAuto = false;
			UpdateAudioClip();
			CheckNone();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// None empties the selection and unticks every other box.
		/// </summary>
		private void DeselectAll_Checked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;
			_AudioUndoRedoAdd();
			_selectedAudioSource.Clear();
			// Starts at 1 so the None box itself stays ticked.
			for (int i = 1; i < AudioSelectStack.Children.Count; i++)
			{
				var cbx = AudioSelectStack.Children[i];
				if (cbx is CheckBox)
				{
					CheckBox checkBox = cbx as CheckBox;
					checkBox.IsChecked = false;
				}
			}
			_audioAuto = false;
			_audioNone = true;
			UpdateAudioClip();
			_audioSelectionRunning = false;
		}

		private void DeselecetAll_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;
			_AudioUndoRedoAdd();
			_audioNone = false;
			UpdateAudioClip();
			CheckNone();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Ticks None when no other box is ticked. It is called from handlers while the flag is
		/// set, so the Checked event this raises does not run DeselectAll_Checked.
		/// </summary>
		private void CheckNone()
		{
			for (int i = 1; i < AudioSelectStack.Children.Count; i++)
			{
				var cbx = AudioSelectStack.Children[i];
				if (cbx is CheckBox)
				{
					CheckBox checkBox = cbx as CheckBox;
					if (checkBox.IsChecked == true) return;
				}
			}
			// Reached only when no box from child 1 onward is ticked.
			var CheckBox = AudioSelectStack.Children[0] as CheckBox;
			CheckBox.IsChecked = true;
			_audioNone = true;
		}


		/// <summary>
		/// Replaces the whole selection state with the given set object and flags, refreshes the
		/// popup with the flag held so that no handler reacts, then passes the state to the
		/// preview.
		/// </summary>
		public void UpdateAudioSelection(HashSet<AudioSelectItem> sources, bool auto, bool none)
		{
			_audioAuto = auto;
			_audioNone = none;
			_selectedAudioSource = sources;
			// Held while the boxes are set, so their Checked and Unchecked handlers return at
			// once.
			_audioSelectionRunning = true;

			UpdateAudioSelectionUI();

			_audioSelectionRunning = false;
			PreviewControl._previewControl.UpdateAudioSelection(_selectedAudioSource, _audioAuto, _audioNone);
		}

		/// <summary>
		/// Passes the current selection to the preview and has it recompute which audio clips play.
		/// </summary>
		public void UpdateAudioClip()
		{
			PreviewControl._previewControl.UpdateAudioSelection(_selectedAudioSource, _audioAuto, _audioNone);
			PreviewControl._previewControl.UpdateAudioClip();
		}

		#endregion

		/// <summary>
		/// Clips chosen as audio sources; the preview receives this set object itself.
		/// </summary>
		private HashSet<AudioSelectItem> _selectedAudioSource = new HashSet<AudioSelectItem>();
		/// <summary>
		/// Auto is the starting mode.
		/// </summary>
		private bool _audioAuto = true;
		private bool _audioNone = false;
		/// <summary>
		/// Re-entrancy flag for the audio selection handlers.
		/// </summary>
		private bool _audioSelectionRunning = false;

        /// <summary>
        /// Combo box item for a source: the track id plus a display name.
        /// </summary>
        public class SourceItemInfo
        {
            public SourceItemInfo(ulong id, string name)
            {
                Id = id;
                Name = name;
            }
            public ulong Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// The combo box shows the display name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

		/// <summary>
		/// Labels for the blank and black entries, read once through StringTranslator when the
		/// class is initialised.
		/// </summary>
		public static string blank_Label = Controls.Settings.StringTranslator.GetString("Blank_Label");
		public static string black_Label = Controls.Settings.StringTranslator.GetString("Black_Label");

		/// <summary>
		/// Row heights from the last divider drag, restored when both areas are shown.
		/// </summary>
		private GridLength RecordingGridLength = new GridLength(1, GridUnitType.Star);
		private GridLength SourceGridLength = new GridLength(1, GridUnitType.Star);

		/// <summary>
		/// Applies the saved source-area setting once the control has loaded.
		/// </summary>
		private void _this_Loaded(object sender, RoutedEventArgs e)
		{
			SourceDrop.IsChecked = Controls.Settings.ConfigureUtils.IsSourceDropChecked();
			SourceAndRecordDrop_Click(null, null);
		}
	}
}
