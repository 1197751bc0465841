/*
 * Runs the preview and record pane of the editor. In Record view it composes live camera, screen
 * and recorded frames under the red playhead; in Edit view it composes the timeline under the
 * white playhead. It turns the document's tracks and clips into MccTrack and MccClip lists for
 * CaptureManager to use for playback, seeking, audio and export. CaptureManager pushes decoded
 * frames through Deliver into back-buffer dictionaries, and a 40 ms dispatcher timer swaps them to
 * the front, merges them per camera layer and releases them. Recording starts after disk,
 * permission and countdown checks, grows clips as the red line advances, and is stopped on a
 * worker thread that hands clip finalisation back to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;
using MultiCamCaptureEditor;
using MultiCamCaptureEditor.Controls.Settings;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Capture;
using System.Threading.Tasks;
using MultiCamCaptureEditor.Model;
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Library;
using System.Collections.Concurrent;
using MultiCamCaptureEditor.Controls.Utils;
using MultiCamCaptureEditor.Controls;
using Path = System.IO.Path;


namespace MultiCamCaptureEditor
{
	public partial class PreviewControl : UserControl, INotifyPropertyChanged
	{
		#region Constant
		/// <summary>
		/// Passed as the last argument of CaptureManager.StartRecord for every microphone track
		/// when recording begins.
		/// </summary>
		public static readonly int WAVE_FORMAT = 0;
		/// <summary>
		/// Free-space threshold in megabytes. CheckDiskSapce refuses to start a recording or an
		/// export below it, and CheckDiskSpace_Tick stops a running recording once free space drops
		/// below it.
		/// </summary>
		public static readonly int DISK_SAPCE_LOW_LIMIT_IN_MB = 100;
		/// <summary>
		/// Width and height of the title editing view in pixels. Title text positions are divided
		/// by these to get fractions of the frame, for example a text Left of 95 gives (95 + 5) /
		/// 512, about 0.195.
		/// </summary>
		public static readonly int TITLEVIEW_WIDTH = 512;
		public static readonly int TITLEVIEW_HEIGHT = 288;
		/// <summary>
		/// Added to a title text's Left and Top before dividing by the title view size, so the
		/// fraction is measured to the text and not to its box edge.
		/// </summary>
		public static readonly int TITLETEXT_LEFT_MARGIN = 5;
		public static readonly int TITLETEXT_TOP_MARGIN = 3;
		/// <summary>
		/// One day in seconds. AddAudioClip gives a seeking audio clip this length so it keeps
		/// sounding for as long as the seek lasts.
		/// </summary>
		public static readonly double MAX_CLIP_DURATION = 86400.0;
		#endregion

		/// <summary>
		/// Record shows the live sources, Edit plays the timeline.
		/// </summary>
		public enum ViewType { Record, Edit }
		/// <summary>
		/// Phases of a continuous seek (scrubbing). Begin stops playback and opens the seek, Seek
		/// moves the position, End closes it. None does nothing, and a plain seek does all three
		/// steps at once.
		/// </summary>
		public enum SeekPhase { None, Begin, Seek, End }

		#region Member Properties

		/// <summary>
		/// Backing field for isChange. Requests to set it to true while the add-file dialog is open
		/// are dropped.
		/// </summary>
		private bool _isChange = false;
		/// <summary>
		/// These flags are volatile because the timer tick, the countdown dialog and worker threads
		/// read them while UI handlers change them.
		/// </summary>
		private volatile bool _isRecording = false;
		private volatile bool _isPreviewing = false;
		public volatile bool IsSeeking = false;
		private volatile bool _isTitlePreviewing = false;
		/// <summary>
		/// True while the modal countdown window is up. A second click on the record button during
		/// that time takes the cancel branch of RecordButton_Click.
		/// </summary>
		private volatile bool _isCountDown = false;
		/// <summary>
		/// Set when the user cancels during the countdown, so CountDown3sToPrepare returns false
		/// and recording never starts.
		/// </summary>
		private volatile bool _isNeedToStopRecording = false;

		private ViewType _currView = ViewType.Record;
		/// <summary>
		/// _isLoop makes preview restart at _previewBeginTime when it runs past its end.
		/// _loopProject is true when playback covers the whole project and false when it covers
		/// only the selected clip, in which case GetPreviewEndTime stops at that clip's ClipOut.
		/// </summary>
		private bool _isLoop = false;
		private bool _loopProject = true;

		private bool _canExportButtonEnable = true;
		private PipPosition _pipPosition = new PipPosition(PipPosition.UpLeft);

		/// <summary>
		/// Last constructed instance. Export callbacks and other controls reach this control
		/// through it, so only one PreviewControl is expected at a time.
		/// </summary>
		public static PreviewControl _previewControl;
		private DispatcherTimer _dispatcherTimer;
		private CountDownWindow countDown;
		/// <summary>
		/// One PreviewCamera per MultiCam, PIP, Title or Keystroke track. Index 0 is used as the
		/// main camera that shows the merged frame, and the export builders sort this list by Layer
		/// in place.
		/// </summary>
		private List<PreviewCamera> cameras = new List<PreviewCamera>();
		/// <summary>
		/// Stays -1 until DocId is set to an existing document.
		/// </summary>
		private int docid = -1;

		public ulong CurrentPos = 0;
		private List<ulong> _sourceTrackIds = new List<ulong>();
		public bool IsExporting = false;

		/// <summary>
		/// Guards the swap of front and back frame dictionaries against Deliver writing into the
		/// back ones from CaptureManager's side.
		/// </summary>
		private readonly object _playreLock = new object();
        /// <summary>
        /// Live device frames fetched by GetCameraBitmap, cached per track id for a single timer
        /// tick and released by ClearBitmaps at the end of that tick.
        /// </summary>
        public ConcurrentDictionary<ulong, FrameData> _cameraBitmaps = new ConcurrentDictionary<ulong, FrameData>();
        /// <summary>
        /// Front dictionaries, read by the timer tick. The Back dictionaries are filled by Deliver,
        /// and SwapBitmaps exchanges the two pairs at the start of each tick.
        /// </summary>
        public ConcurrentDictionary<ulong, FrameData> _recordPlayerBitmaps = new ConcurrentDictionary<ulong, FrameData>();
        public ConcurrentDictionary<ulong, FrameData> _previewPlayerBitmaps = new ConcurrentDictionary<ulong, FrameData>();
        public ConcurrentDictionary<ulong, FrameData> _recordPlayerBackBitmaps = new ConcurrentDictionary<ulong, FrameData>();
        public ConcurrentDictionary<ulong, FrameData> _previewPlayerBackBitmaps = new ConcurrentDictionary<ulong, FrameData>();
        /// <summary>
        /// Last frame delivered per track id, each held with an extra AddRef. DeliverMainFrame
        /// reuses these, so a track with no new frame this tick still appears in the merged
        /// picture.
        /// </summary>
        public Dictionary<ulong, FrameInfo> _recordMainFrames = new Dictionary<ulong, FrameInfo>();
        public Dictionary<ulong, FrameInfo> _previewMainFrames = new Dictionary<ulong, FrameInfo>();
        /// <summary>
        /// Scratch list of layered frames to merge, cleared and refilled for each view on every
        /// tick.
        /// </summary>
        private List<FrameInfo> _deliverFrames = new List<FrameInfo>();
        /// <summary>
        /// Copy of the last record-view frame, kept while a track is in its seek-last-clip state
        /// and merged with a live foreground frame.
        /// </summary>
        private FrameData _seekBackBitmap = null;
        /// <summary>
        /// Sound-on state of each track saved by MuteAllSource when recording starts, and put back
        /// by RecoverAudioSwitch when it ends.
        /// </summary>
        public Dictionary<ulong, bool> _audioSwitchMap = new Dictionary<ulong, bool>();


        /// <summary>
        /// Stopwatch ticks and timeline seconds captured when preview or recording starts. Each
        /// tick computes the playhead as start position plus elapsed ticks divided by
        /// Stopwatch.Frequency.
        /// </summary>
        private long _previewStartTick = 0;
		private long _recordStartTick = 0;
		private double _previewStartPos = 0;
		private double _recordStartPos = 0;

		private Rect _canvasThckness = new Rect(0, 0, 800, 450);
		private Stopwatch _stopWatch = new Stopwatch();
		/// <summary>
		/// _previewEndTime is recomputed every tick. _previewBeginTime is where looping preview
		/// restarts.
		/// </summary>
		private double _previewEndTime = 0.0;
		private double _previewBeginTime = 0.0;

		/// <summary>
		/// The chroma key dialog and the adjust window each set a flag and a track id here. While a
		/// flag is set, the timer feeds that track's live frame to the dialog on every tick.
		/// </summary>
		private bool _isChromaKeyShow = false;
		private ulong _chromaKeySelectID = ulong.MaxValue;

		private bool _isAdjustWindowShow = false;
		private ulong _adjustWindowID = ulong.MaxValue;

		/// <summary>
		/// Audio sources the user picked by hand. AudioSelectItem is compared by file name, clip id
		/// and Update flag together, so lookups build an item with Update false.
		/// </summary>
		private HashSet<AudioSelectItem> _selectedAudioSource = new HashSet<AudioSelectItem>();
		/// <summary>
		/// Shared by the main export and the keystroke export. Whichever export started last owns
		/// it when its finish callback runs.
		/// </summary>
		private ProgressBarDialog _progressBarDialog = null;
		/// <summary>
		/// _audioAuto and _audioNone mirror the Auto and None boxes of the audio popup.
		/// _getAllAudioClip makes IsValidAudioClip accept every clip, and StartPlay sets it only
		/// while building the playback audio document.
		/// </summary>
		private bool _audioAuto = true;
		private bool _audioNone = false;
		private bool _getAllAudioClip = false;
		public bool IsAddFileDiaOpen = false;

		/// <summary>
		/// Set when a PIP camera is removed. The next tick drops stored frames of tracks that no
		/// longer have a camera and forces the merged frame to be rebuilt.
		/// </summary>
		private bool _pipChanged = false;

		private string _exportFilePath = "";
		private string _keystrokeExportFilePath = "";
		private bool _exportButtonStateBack = false;
		//all keystrokes in preview canvas
		List<KeystrokeItem> keystrokesList = new List<KeystrokeItem>();

		/// <summary>
		/// Re-entrancy guard for the audio popup handlers. Setting IsChecked from code raises
		/// Checked and Unchecked again, and while this flag is true those handlers return at once.
		/// </summary>
		private bool _audioSelectionRunning = false;
		/// <summary>
		/// _isCheckSpace, guarded by _checkLock, keeps disk checks from overlapping.
		/// _isLowDiskSpaceNotified makes the low-space stop happen only once per recording.
		/// </summary>
		private object _checkLock = new object();
		bool _isCheckSpace = false;
		bool _isLowDiskSpaceNotified = false;
		/// <summary>
		/// Window state saved before the countdown minimises the main window, and put back when
		/// recording is stopped or cancelled.
		/// </summary>
		private WindowState preMainWindowState = WindowState.Normal;
		/// <summary>
		/// Volume captured on slider mouse-down. Mouse-up records an undo step only if the volume
		/// differs from this value.
		/// </summary>
		private int _oldVolume = 0;

        #endregion
        #region Property Notification

        public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propName)
		{
			if (null != PropertyChanged)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// Switching to another document rebuilds the cameras, releases every cached and stored
		/// frame, and then forces a garbage collection. An id that DocumentManager does not know
		/// leaves docid and the view unchanged.
		/// </summary>
		public int DocId
		{
			get
			{
				return docid;
			}

			set
			{
				if (docid == value)
					return;

				Document doc = DocumentManager.GetDocument(value);
				if (null != doc)
				{
					docid = value;

					UpdateControl(doc);
                    RemoveAllFrames();

					GC.Collect();
				}
			}
		}

		public List<PreviewCamera> CameraList
		{
			get
			{
				return cameras;
			}
		}

		public bool IsLoop
		{
			get
			{
				return _isLoop;
			}

			set
			{
				_isLoop = value;
			}
		}

		public PipPosition PipPosition
		{
			get
			{
				return _pipPosition;
			}

			set
			{
				_pipPosition = value;
			}
		}

		/// <summary>
		/// Setting this also updates both record buttons and the main window's recording timer, so
		/// it has to be set on the UI thread.
		/// </summary>
		public bool IsRecording
		{
			get { return _isRecording; }
			set
			{
				_isRecording = value;
				this.StartRecordingButton.IsChecked = value;
				StagePreviewControl._stagePreviewControl.StartRecordingButton.IsChecked = value;
				MainWindow._mainWindow.UpdateRecordingTimerState(value);
			}
		}

		/// <summary>
		/// Setting this mirrors the play state to this control's and the stage control's play
		/// buttons, so it has to be set on the UI thread.
		/// </summary>
		public bool IsPreviewing
		{
			get { return _isPreviewing; }
			set
			{
				_isPreviewing = value;
				this.PlayButton.IsChecked = value;
				StagePreviewControl._stagePreviewControl.SetPlayButtonState(value);
			}
		}
		
		/// <summary>
		/// Raises PropertyChanged so bindings on the canvas bounds follow SetCameraSize.
		/// </summary>
		public Rect CanvasThickness
		{
			get
			{
				return _canvasThckness;
			}

			set
			{
				_canvasThckness = value;

				OnPropertyChanged("CanvasThickness");
			}
		}

		public bool IsRecordView
		{
			get
			{
				return _currView == ViewType.Record;
			}
		}

		public ViewType CurrView
		{
			get
			{
				return _currView;
			}

			// Notifies both CurrView and IsRecordView, because IsRecordView is derived from the
			// same field.
			set
			{
				if (!_currView.Equals(value))
				{
					_currView = value;

					OnPropertyChanged("CurrView");
					OnPropertyChanged("IsRecordView");
				}
			}
		}

		public Canvas Previewcanvas
		{
			get
			{
				return this.PreviewCanvas;
			}
		}

		public bool ExportButtonEnable
		{
			set
			{
				this.ExportButton.IsEnabled = value;
			}
		}

		public bool CanExportButtonEnable
		{
			get { return _canExportButtonEnable; }
			set { _canExportButtonEnable = value; }
		}

		public HashSet<AudioSelectItem> SelectedAudioSource
		{
			get { return _selectedAudioSource; }
		}

		public bool AudioSelectionAuto
		{
			get { return _audioAuto; }
		}

		public bool AudioSelectionNone
		{
			get { return _audioNone; }
		}
		
		/// <summary>
		/// Setting true is ignored while IsAddFileDiaOpen is true. Setting false is always
		/// accepted.
		/// </summary>
		public bool isChange
		{
			get { return _isChange; }
			set {
				if (IsAddFileDiaOpen && value == true)
				{

				}
				else {
					if (!_isChange.Equals(value))
					{
						_isChange = value;
					}
				}
			} 
		}

		public bool PIPChanged
		{
			get { return _pipChanged; }
			set { _pipChanged = value; }
		}

		public bool NeedExportKeystroke { get; set; }
		#endregion

		/// <summary>
		/// Native tick count from CaptureUtils.dll. The same value is handed to every source item
		/// and recorder at start and to StopAllRecord at stop, so all recordings share one time
		/// reference.
		/// </summary>
		[DllImport("CaptureUtils.dll", EntryPoint = "GetTimerTickCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern UInt64 GetTimerTickCount();
		private static string _recordTmpFolder;
		/// <summary>
		/// The getter trims trailing backslashes. It needs a value set first, because TrimEnd on a
		/// null string throws.
		/// </summary>
		public static string RecordTmpFolder
		{
			get
			{
				return _recordTmpFolder.TrimEnd('\\');
			}
			set
			{
				_recordTmpFolder = value;
			}
		}

		/// <summary>
		/// Carries the stop mode to WaitStopRecordFun. IsNormal means the user stopped recording
		/// and Dialog is a WaitingDialog to close; otherwise Dialog is a WarningDialog to show once
		/// the stop is done.
		/// </summary>
		private class StopRecordParam
		{
			public bool IsNormal = true;
			public Window Dialog = null;
		}

		/// <summary>
		/// Registers this instance's Deliver, GetDocument and GetAudioDocument as CaptureManager
		/// callbacks, replacing any earlier registration. It then starts the 40 ms composition
		/// timer and the stopwatch that the playhead math relies on.
		/// </summary>
		public PreviewControl()
		{
			InitializeComponent();
			_previewControl = this;
			CaptureManager.DeliverEvent = new DeliverEventHandle(this.Deliver);
			CaptureManager.GetDocumentEvent = new GetDocumentEventHandle(this.GetDocument);
			CaptureManager.GetAudioDocumentEvent = new GetAudioDocumentEventHandle(this.GetAudioDocument);

			DispatcherTimerSetup();
			_stopWatch.Start();

			this.StartRecordingButton.DataContext = this;
			this.PlayButton.DataContext = this;
			TimeCodeControl.OnTimeChange = OnTimeCodeChange;

		}

		#region Public Operates

		/// <summary>
		/// Rebuilds the camera list and canvas children from the tracks in sequence order. MultiCam
		/// cameras fill the canvas. PIP and Keystroke cameras go through AddPIP, which also writes
		/// the position back to the track. The Title camera gets Layer int.MaxValue so it sorts
		/// last, and it is kept off this canvas.
		/// </summary>
		public void UpdateControl(Document doc)
		{
			PreviewCanvas.Children.Clear();

			cameras.Clear();

			Sequence sequence = doc.Sequence;
			for (int ii = 0; ii < sequence.GetTrackCount(); ++ii)
			{
				Track track = sequence.GetTrack(ii);
				if (track.Type == Track.TrackType.MultiCam)
				{
					PreviewCamera camera = new PreviewCamera(false,null);
					camera.TrackId = track.Id;
					// A control taller than 500 gets an 800x450 canvas and a shorter one gets
					// 657x370, while the MultiCam camera stays 800x450 in both cases.
					if (this.Height > 500)
					{
						PreviewCanvas.Height = 450;
						PreviewCanvas.Width = 800;

						camera.Height = 450;
						camera.Width = 800;
					}
					else
					{
						PreviewCanvas.Height = 370;
						PreviewCanvas.Width = 657;

						camera.Height = 450;
						camera.Width = 800;
					}

					cameras.Add(camera);
					PreviewCanvas.Children.Add(camera);
				}
				else if (track.Type == Track.TrackType.PIP)
				{
					PreviewCamera camera = new PreviewCamera(true, null);
					camera.TrackId = track.Id;

					cameras.Add(camera);
					AddPIP(PreviewCanvas, camera, track.PIPPosition);
				}
				else if (track.Type == Track.TrackType.Title)
				{
					PreviewCamera camera = new PreviewCamera(false,null);
					camera.TrackId = track.Id;

					camera.Height = 450;
					camera.Width = 800;

					camera.Layer = int.MaxValue;
					cameras.Add(camera);
				}
				else if (track.Type == Track.TrackType.Keystroke)
				{
					PreviewCamera camera = new PreviewCamera(true, null);
					camera.TrackId = track.Id;
					camera.IsKeystroke = true;
					camera.DisableThumb();
					cameras.Add(camera);
					AddPIP(PreviewCanvas, camera, track.PIPPosition);
				}

				// In multi-screen mode the stage control is refreshed after each track, so it sees
				// the camera list as it grows.
				if (MainWindow._mainWindow.isMulti)
				{
					StagePreviewControl._stagePreviewControl.UpdateCameras(cameras);
				}
			}
		}

		/// <summary>
		/// Replaces the whole audio selection, for example from undo or redo. The guard is held
		/// while the popup is refreshed so the Checked handlers neither record undo steps nor push
		/// clip lists to CaptureManager.
		/// </summary>
		public void UpdateAudioSelection(HashSet<AudioSelectItem> sources, bool auto, bool none)
		{
			_audioAuto = auto;
			_audioNone = none;
			_selectedAudioSource = sources;

			_audioSelectionRunning = true;
			UpdateAudioSelectionUI();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Rebuilds the selection, swapping a clip id after a clip was replaced. The first pass
		/// over an item with ClipId oldId and Update false gets newId and Update true, so it is not
		/// swapped twice in one call. Every other item comes back with Update false. Example:
		/// (a.mp4, 5, false) with 5 to 9 becomes (a.mp4, 9, true).
		/// </summary>
		public void UpdateAudioSelectItem(ulong oldId, ulong newId)
		{
			HashSet<AudioSelectItem> sources = new HashSet<AudioSelectItem>();

			foreach (AudioSelectItem item in _selectedAudioSource)
			{
				AudioSelectItem newItem;
				newItem.FileName = item.FileName;
				newItem.Update = false;
				if (item.ClipId == oldId && item.Update == false)
				{
					newItem.ClipId = newId;
					newItem.Update = true;
					sources.Add(newItem);
				}
				else {
					newItem.ClipId = item.ClipId;
					sources.Add(newItem);
				}
			}

			_selectedAudioSource = sources;
		}

		/// <summary>
		/// Lays keystroke labels left to right inside the keystroke track's PIP band on the preview
		/// canvas. Right edge = canvas width × (PercentX + PercentW); with width 800, X 0.1 and W
		/// 0.8 that is 720. It expects the document to have a keystroke track.
		/// </summary>
		public void InsertKeystrokeItem(KeystrokeItem keystroke)
		{
			KeystrokeItem lastone = keystrokesList.LastOrDefault();
			Document doc = DocumentManager.GetDocument(this.DocId);
			Sequence sequence = doc.Sequence;
			Track keystrokeTrack = sequence.GetKeystrokeTrack();

			double left = 0.0;
			double top = this.PreviewCanvas.Height * keystrokeTrack.PIPPosition.PercentY;

			double keystrokecanvasR = this.PreviewCanvas.Width * (keystrokeTrack.PIPPosition.PercentX + keystrokeTrack.PIPPosition.PercentW);
			if (lastone != null)
			{
				// The previous label already reaches the right edge, so the row is cleared and the
				// new label starts at the band's left.
				if (lastone.left + lastone.ActualWidth >= keystrokecanvasR)
				{
					ClearKeystrokesList();
					left = this.PreviewCanvas.Width * keystrokeTrack.PIPPosition.PercentX;
				}
				else {
					left = lastone.left + lastone.ActualWidth;
					FormattedText formattedText = new FormattedText(lastone.TitleTextEditBox.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
						new Typeface(lastone.TextFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), lastone.TextFontSize, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Display);
					// A fixed 31.25 px gap follows the previous label. If the previous label's
					// measured text width plus another gap would pass the edge, the row is
					// restarted instead.
					left += 31.25;
					if (left + formattedText.Width + 31.25 > keystrokecanvasR)
					{
						ClearKeystrokesList();
						left = this.PreviewCanvas.Width * keystrokeTrack.PIPPosition.PercentX;
					}
				}
			}
			else {
				left = this.PreviewCanvas.Width * keystrokeTrack.PIPPosition.PercentX;
			}

			keystroke.left = left;
			keystroke.top = top;
			keystroke.height = this.PreviewCanvas.Height * keystrokeTrack.PIPPosition.PercentH;

			// Keystroke labels are visible only in Record view. SwitchView hides and shows the
			// whole list when the view changes.
			keystroke.Visibility = this.IsRecordView ? Visibility.Visible : Visibility.Hidden;
			keystrokesList.Add(keystroke);
			this.PreviewCanvas.Children.Add(keystroke);
		}

		public void ClearKeystrokesList()
		{
			if (keystrokesList.Count == 0)
				return;
			foreach (KeystrokeItem keystroka in keystrokesList)
			{
				this.PreviewCanvas.Children.Remove(keystroka);
			}

			keystrokesList.Clear();
		}

		public void HideKeystrokes()
		{
			foreach (KeystrokeItem item in keystrokesList)
				item.Visibility = Visibility.Hidden;
		}

		public void ShowKeystrokes()
		{
			foreach (KeystrokeItem item in keystrokesList)
				item.Visibility = Visibility.Visible;
		}
		/// <summary>
		/// Returns the path unchanged if no such directory exists; otherwise appends "(n)" with the
		/// first free n. Example: with "Proj" and "Proj(1)" taken it returns "Proj(2)".
		/// </summary>
		private string GetValidProjectPath(string originPath)
		{
			if (!Directory.Exists(originPath))
				return originPath;
			int index = 0;
			string path = null;
			do
			{
				++index;
				path = originPath + '(' + index + ')';
			} while (Directory.Exists(path));

			return path;
		}

		/// <summary>
		/// Returns the first camera flagged as keystroke, or null when there is none.
		/// </summary>
		public PreviewCamera GetKeyCamera()
		{
			foreach (var camera in cameras)
			{
				if (camera.IsKeystroke)
					return camera;
			}

			return null;
		}

		#region Document


		/// <summary>
		/// Builds the keystroke-only export document: one MccTrack per Keystroke track, taken in
		/// camera layer order and converted clip by clip. canExport comes back true only if some
		/// track produced at least one MccClip.
		/// </summary>
		private List<MccTrack> GetKeystrokeTrackDocument(ref bool canExport)
		{
			List<MccTrack> documents = new List<MccTrack>();

			Document doc = DocumentManager.GetDocument(this.DocId);
			Sequence sequence = doc.Sequence;
			int trackCount = sequence.GetTrackCount();

			// Sorts the shared cameras list in place by ascending Layer, so export tracks come out
			// bottom layer first.
			cameras.Sort((PreviewCamera first, PreviewCamera second) => { return Math.Sign(first.Layer - second.Layer); });

			List<Track> tracks = new List<Track>();
			for (int index = 0; index < cameras.Count; ++index)
			{
				PreviewCamera camera = cameras[index];
				Track track = sequence.GetTrack(camera.TrackId);
				if (track.Type == Track.TrackType.Keystroke)
					tracks.Add(track);
			}

			canExport = false;
			for (int index = 0; index < tracks.Count; ++index)
			{
				Track track = tracks[index];
				MccTrack mccTrack = new MccTrack();
				mccTrack.UID = track.Id;
				PipPosition pipposition = track.PIPPosition;
				// Keystroke tracks always cover the whole frame; the label band is carried per
				// clip in LeftPercent, TopPercent and WidthPercent.
				if (track.IsKeystrokeTrack())
				{
					mccTrack.Left = 0.0; 
					mccTrack.Top = 0.0;
					mccTrack.Width = 1.0;
					mccTrack.Height = 1.0;
				}
				else
				{
					mccTrack.Left = pipposition.PercentX;
					mccTrack.Top = pipposition.PercentY;
					mccTrack.Width = pipposition.PercentW;
					mccTrack.Height = pipposition.PercentH;
				}
				List<MccClip> mccClips = new List<MccClip>();

				int clipCount = track.GetClipCount();
				for (int idx = 0; idx < clipCount; ++idx)
				{
					MCCFileRecord record = null;
					int sourceIndex = -1;
					Clip clip = track.GetClip(idx);
					MccClip mccClip = new MccClip();
					mccClip.uSourceClipId = ulong.MaxValue;
					// Title, keystroke, transition and colour clips all use the clip's index in
					// its track as uID, MarkIn as the source start, ClipIn as the timeline start,
					// and the timeline frame rate.
					if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
					{
						mccClip.uID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Title;
						TitleClip titleClip = clip as TitleClip;
						List<MccTitleText> mccTitleTexts = new List<MccTitleText>();
						foreach (var titleText in titleClip.GetTitleTextList())
						{
							MccTitleText mccTitleText = new MccTitleText();
							mccTitleText.FontSize = titleText.FontSize;
							// ConvertColorToU32 packs RGB as 0x00RRGGBB. Font weight becomes 400
							// for normal and 700 for anything else.
							mccTitleText.FontColor = ConvertColorToU32(titleText.FontColor);
							mccTitleText.FontIsItalic = titleText.IsItalic.Equals(FontStyles.Italic);
							mccTitleText.FontIsUnderline = titleText.IsUnderline;
							mccTitleText.FontWeight = titleText.IsBold == FontWeights.Normal ? 400 : 700;
							mccTitleText.LeftPercent = (titleText.Left + TITLETEXT_LEFT_MARGIN) / TITLEVIEW_WIDTH;
							mccTitleText.TopPercent = (titleText.Top + TITLETEXT_TOP_MARGIN) / TITLEVIEW_HEIGHT;
							mccTitleText.Speed = titleText.AnimationSpeed;
							mccTitleText.Alignment = (int)titleText.Alignment;
							mccTitleText.AnimationType = (int)titleText.AnimationType;
							mccTitleText.TitleText = titleText.TextStr;
							mccTitleText.FontFamily = titleText.FontFamily;
							mccTitleText.TextLen = mccTitleText.TitleText.Length;
							mccTitleTexts.Add(mccTitleText);
						}
						mccClip.TitleTexts = mccTitleTexts;
						mccClips.Add(mccClip);
					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Keystroke)
					{
						mccClip.uID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Keystroke;
						// The keystroke band's position comes from the track, and every keystroke
						// text takes the track's font, colours and alpha, with its own start and
						// end time.
						mccClip.LeftPercent = (float)track.PIPPosition.PercentX;
						mccClip.TopPercent = (float)track.PIPPosition.PercentY;
						mccClip.WidthPercent = (float)track.PIPPosition.PercentW;
						KeystrokeClip keystrokeClip = clip as KeystrokeClip;
						List<MccKeystrokeText> mccKeystrokeTexts = new List<MccKeystrokeText>();
						List<KeystrokeText> passslist = new List<KeystrokeText>();
						foreach (var keystroke in keystrokeClip.GetKeystrokesList())
						{
							MccKeystrokeText mccKeystroke = new MccKeystrokeText();
							mccKeystroke.FontSize = track.FontSize;
							mccKeystroke.FontColor = ConvertColorToU32(track.FontColor);
							mccKeystroke.BackColor = ConvertColorToU32(track.BackgroundColor);
							mccKeystroke.FontColorAlpha = GetAlphaFromColor(track.FontColor);
							mccKeystroke.BackgroundColorAlpha = GetAlphaFromColor(track.BackgroundColor);
							mccKeystroke.KeystrokeText = keystroke.Text;
							mccKeystroke.FontFamily = track.FontFamily;
							mccKeystroke.StartTime = keystroke.StartTime;
							mccKeystroke.EndTime = keystroke.EndTime;
							passslist.Add(keystroke);
							mccKeystrokeTexts.Add(mccKeystroke);
						}
						mccClip.KeystrokeTexts = mccKeystrokeTexts;
 						mccClips.Add(mccClip);
					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
					{
						mccClip.TXID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Tx;
						TxClip txClip = clip as TxClip;
						mccClip.StrTxFileName = txClip.TxItem.FileName;
						// The transition direction is sent as a one-bit mask, so Direction 3
						// becomes 8. Neighbour ids are the adjacent indices idx - 1 and idx + 1
						// when that side has a clip, and idx itself when it does not.
						mccClip.Direction = 1UL << (txClip.TxItem.Direction);
						if (txClip.RightClip != null)
							mccClip.RightClipID = (ulong)idx + 1;
						else
							mccClip.RightClipID = (ulong)idx;

						if (txClip.LeftClip != null)
							mccClip.LeftClipID = (ulong)idx - 1;
						else
							mccClip.LeftClipID = (ulong)idx;
						mccClips.Add(mccClip);

					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Color)
					{
						mccClip.uID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Black;
						mccClips.Add(mccClip);
					}
					else {
						// Any other clip on a track with a SourceTrack is split into segments that
						// follow the source track from ClipIn to ClipOut. Gaps become Blank clips
						// and each source clip adds one segment trimmed to this clip's range.
						Clip updatingClip = null;
						if (null != clip.SourceTrack)
						{
							double time = clip.ClipIn;
							Track sourceTrack = clip.SourceTrack;
							while (time < clip.ClipOut)
							{
								mccClip = new MccClip();
								updatingClip = sourceTrack.NextClipFrom(time);
								// No further source clip inside the range, so the remainder up to
								// ClipOut becomes Blank and the loop ends.
								if (updatingClip == null || updatingClip.ClipIn >= clip.ClipOut)
								{
									MccClip blackClip = new MccClip();
									blackClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
									blackClip.UDuration = clip.ClipOut - time;
									blackClip.UStartPos = 0;
									blackClip.UTLStartPos = time;
									blackClip.RotateDegree = 0;
									blackClip.IsRegularClip = false;
									blackClip.Type = MCCClipType.Blank;
									blackClip.uSourceClipId = ulong.MaxValue;
									mccClips.Add(blackClip);
									time = clip.ClipOut;
								}
								else
								{
									// The next source clip starts later, so the gap before it is
									// filled with a Blank clip.
									if (time < updatingClip.ClipIn)
									{
										MccClip blackClip = new MccClip();
										blackClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
										blackClip.UDuration = updatingClip.ClipIn - time;
										blackClip.UStartPos = 0;
										blackClip.UTLStartPos = time;
										blackClip.RotateDegree = 0;
										blackClip.IsRegularClip = false;
										blackClip.Type = MCCClipType.Blank;
										blackClip.uSourceClipId = ulong.MaxValue;
										mccClips.Add(blackClip);
										time = updatingClip.ClipIn;
									}
									// FindRecord must find the source record, because its file
									// name and frame rate are read straight away.
									DBManager.FindRecord(ref record, updatingClip.Source.RecordID, ref sourceIndex);
									mccClip.StrFileName = record.GetFullFileName();
									mccClip.uID = (ulong)idx;
									// Segment length is clipped to the shorter of the two ends.
									// Example: main clip ending at 10, source clip 6..12 with
									// MarkIn 1, time 6: duration 4 and source start 1 + 6 - 6 = 1.
									// time then jumps to 12, which ends the loop.
									mccClip.UDuration = (clip.ClipOut > updatingClip.ClipOut ? updatingClip.ClipOut : clip.ClipOut) - time;
									mccClip.DFrameRate = record.FrameRate;
									mccClip.UStartPos = updatingClip.MarkIn + time - updatingClip.ClipIn;
									mccClip.UTLStartPos = time;

									// Segment rotation is the main clip's rotation plus the source
									// clip's own.
									mccClip.RotateDegree = clip.RotateDegree;
									mccClip.RotateDegree += updatingClip.RotateDegree;
									mccClip.Type = clip.Type == MultiCamCaptureEditor.Clip.ClipType.Picture?MCCClipType.Picture : MCCClipType.Video;
									time = updatingClip.ClipOut;
									// Chroma key precedence: the source track's key when it
									// applies one and the source clip has none; then the source
									// clip's own key; then this track's key when the clip has
									// none; then the clip's own applied key; otherwise no key.
									if (null != clip.SourceTrack && clip.SourceTrack.ChromaSetting.Apply && updatingClip != null && !updatingClip.ChromaSetting.IsClipHasKey)
									{
										AddChromakey(sourceTrack, mccClip);
									}
									else if (null != clip.SourceTrack && updatingClip != null && updatingClip.ChromaSetting.IsClipHasKey)
									{
										AddChromakey(updatingClip, mccClip);
									}
									else if (track.ChromaSetting.Apply && !clip.ChromaSetting.IsClipHasKey)
									{
										AddChromakey(track, mccClip);
									}
									else if (clip.ChromaSetting.IsClipHasKey && clip.ChromaSetting.Apply)
									{
										AddChromakey(clip, mccClip);
									}
									else
									{
										mccClip.Chromakey = null;
									}
									mccClips.Add(mccClip);
								}
							}
						}
						else
						{
							// A clip with no SourceTrack is exported as a single Blank clip over
							// its whole timeline range.
							mccClip.UDuration = clip.ClipOut - clip.ClipIn;
							mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
							mccClip.UStartPos = 0;
							mccClip.UTLStartPos = clip.ClipIn;
							mccClip.RotateDegree = 0;
							mccClip.IsRegularClip = false;
							mccClip.Type = MCCClipType.Blank;
							mccClip.uSourceClipId = ulong.MaxValue;
							mccClips.Add(mccClip);
						}
					}
				}

				// Any track that produced a clip makes the keystroke export possible.
				canExport = (canExport || (mccClips.Count > 0));

				mccTrack.Clips = mccClips;

				documents.Add(mccTrack);
			}
			return documents;
		}

		/// <summary>
		/// Builds the main export document from every camera's track, in layer order. The clip
		/// conversion matches GetKeystrokeTrackDocument, except that title texts also carry font
		/// alpha and only MultiCam tracks decide whether export is possible.
		/// </summary>
		private List<MccTrack> GetExportVideoDocument(ref bool canExport)
		{
			List<MccTrack> documents = new List<MccTrack>();

			Document doc = DocumentManager.GetDocument(this.DocId);
			Sequence sequence = doc.Sequence;
			int trackCount = sequence.GetTrackCount();

			// This sort changes the order of the shared cameras list too, so later code that reads
			// cameras by index sees it sorted by Layer.
			cameras.Sort((PreviewCamera first, PreviewCamera second) => { return Math.Sign(first.Layer - second.Layer); });

			List<Track> tracks = new List<Track>();
			for (int index = 0; index < cameras.Count; ++index)
			{
				PreviewCamera camera = cameras[index];
				Track track = sequence.GetTrack(camera.TrackId);
				tracks.Add(track);
			}

			canExport = false;
			for (int index = 0; index < tracks.Count; ++index)
			{
				Track track = tracks[index];
				MccTrack mccTrack = new MccTrack();
				mccTrack.UID = (ulong)track.Id;
				PipPosition pipposition = track.PIPPosition;
				if (track.IsKeystrokeTrack())
				{
					mccTrack.Left = 0.0;
					mccTrack.Top = 0.0;
					mccTrack.Width = 1.0;
					mccTrack.Height = 1.0;
				}
				else
				{
					mccTrack.Left = pipposition.PercentX;
					mccTrack.Top = pipposition.PercentY;
					mccTrack.Width = pipposition.PercentW;
					mccTrack.Height = pipposition.PercentH;
				}

				List<MccClip> mccClips = new List<MccClip>();

				int clipCount = track.GetClipCount();
				for (int idx = 0; idx < clipCount; ++idx)
				{
					MCCFileRecord record = null;
					int sourceIndex = -1;
					Clip clip = track.GetClip(idx);
					MccClip mccClip = new MccClip();
					mccClip.uSourceClipId = ulong.MaxValue;
					if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
					{
						mccClip.uID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Title;
						TitleClip titleClip = clip as TitleClip;
						List<MccTitleText> mccTitleTexts = new List<MccTitleText>();
						foreach (var titleText in titleClip.GetTitleTextList())
						{
							MccTitleText mccTitleText = new MccTitleText();
							mccTitleText.FontSize = titleText.FontSize;
							mccTitleText.FontColor = ConvertColorToU32(titleText.FontColor);
							// Unlike the keystroke export builder, title texts here also carry
							// their font alpha, from 0 to 1.
							mccTitleText.FontColorAlpha = GetAlphaFromColor(titleText.FontColor);
							mccTitleText.FontIsItalic = titleText.IsItalic.Equals(FontStyles.Italic);
							mccTitleText.FontIsUnderline = titleText.IsUnderline;
							mccTitleText.FontWeight = titleText.IsBold == FontWeights.Normal ? 400 : 700;
							mccTitleText.LeftPercent = (titleText.Left + TITLETEXT_LEFT_MARGIN) / TITLEVIEW_WIDTH;
							mccTitleText.TopPercent = (titleText.Top + TITLETEXT_TOP_MARGIN) / TITLEVIEW_HEIGHT;
							mccTitleText.Speed = titleText.AnimationSpeed;
							mccTitleText.Alignment = (int)titleText.Alignment;
							mccTitleText.AnimationType = (int)titleText.AnimationType;
							mccTitleText.TitleText = titleText.TextStr;
							mccTitleText.FontFamily = titleText.FontFamily;
							mccTitleText.TextLen = mccTitleText.TitleText.Length;
							mccTitleTexts.Add(mccTitleText);
						}
						mccClip.TitleTexts = mccTitleTexts;
						mccClips.Add(mccClip);
					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Keystroke)
					{
						mccClip.uID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Keystroke;
						
						mccClip.LeftPercent = (float)track.PIPPosition.PercentX;
						mccClip.TopPercent = (float)track.PIPPosition.PercentY;
						mccClip.WidthPercent = (float)track.PIPPosition.PercentW;
						KeystrokeClip keystrokeClip = clip as KeystrokeClip;
						List<MccKeystrokeText> mccKeystrokeTexts = new List<MccKeystrokeText>();
						List<KeystrokeText> passslist = new List<KeystrokeText>();
						foreach (var keystroke in keystrokeClip.GetKeystrokesList())
						{
							MccKeystrokeText mccKeystroke = new MccKeystrokeText();
							mccKeystroke.FontSize = track.FontSize;
							mccKeystroke.FontColor = ConvertColorToU32(track.FontColor);
							mccKeystroke.BackColor = ConvertColorToU32(track.BackgroundColor);
							mccKeystroke.FontColorAlpha = GetAlphaFromColor(track.FontColor);
							mccKeystroke.BackgroundColorAlpha = GetAlphaFromColor(track.BackgroundColor);
							mccKeystroke.KeystrokeText = keystroke.Text;
							mccKeystroke.FontFamily = track.FontFamily;
							mccKeystroke.StartTime = keystroke.StartTime;
							mccKeystroke.EndTime = keystroke.EndTime;
							passslist.Add(keystroke);
							mccKeystrokeTexts.Add(mccKeystroke);
						}
						mccClip.KeystrokeTexts = mccKeystrokeTexts;
						mccClips.Add(mccClip);
					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
					{
						mccClip.TXID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Tx;
						TxClip txClip = clip as TxClip;
						mccClip.StrTxFileName = txClip.TxItem.FileName;
						mccClip.Direction = 1UL << (txClip.TxItem.Direction);
						if (txClip.RightClip != null)
							mccClip.RightClipID = (ulong)idx + 1;
						else
							mccClip.RightClipID = (ulong)idx;

						if (txClip.LeftClip != null)
							mccClip.LeftClipID = (ulong)idx - 1;
						else
							mccClip.LeftClipID = (ulong)idx;
						mccClips.Add(mccClip);
					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Color)
					{
						mccClip.uID = (ulong)idx;
						mccClip.UDuration = clip.MarkOut - clip.MarkIn;
						mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
						mccClip.UStartPos = clip.MarkIn;
						mccClip.UTLStartPos = clip.ClipIn;
						mccClip.RotateDegree = clip.RotateDegree;
						mccClip.IsRegularClip = false;
						mccClip.Type = MCCClipType.Black;
						mccClips.Add(mccClip);
					}
					else {
						Clip updatingClip = null;
						if (null != clip.SourceTrack)
						{
							double time = clip.ClipIn;
							Track sourceTrack = clip.SourceTrack;
							while (time < clip.ClipOut)
							{
								mccClip = new MccClip();
								updatingClip = sourceTrack.NextClipFrom(time);
								if (updatingClip == null || updatingClip.ClipIn >= clip.ClipOut)
								{
									MccClip blackClip = new MccClip();
									blackClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
									blackClip.UDuration = clip.ClipOut - time;
									blackClip.UStartPos = 0;
									blackClip.UTLStartPos = time;
									blackClip.RotateDegree = 0;
									blackClip.IsRegularClip = false;
									blackClip.Type = MCCClipType.Blank;
									blackClip.uSourceClipId = ulong.MaxValue;
									mccClips.Add(blackClip);
									time = clip.ClipOut;
								}
								else
								{
									if (time < updatingClip.ClipIn)
									{
										MccClip blackClip = new MccClip();
										blackClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
										blackClip.UDuration = updatingClip.ClipIn - time;
										blackClip.UStartPos = 0;
										blackClip.UTLStartPos = time;
										blackClip.RotateDegree = 0;
										blackClip.IsRegularClip = false;
										blackClip.Type = MCCClipType.Blank;
										blackClip.uSourceClipId = ulong.MaxValue;
										mccClips.Add(blackClip);
										time = updatingClip.ClipIn;
									}
									DBManager.FindRecord(ref record, updatingClip.Source.RecordID, ref sourceIndex);
									mccClip.StrFileName = record.GetFullFileName();
									mccClip.uID = (ulong)idx;
									mccClip.UDuration = (clip.ClipOut > updatingClip.ClipOut ? updatingClip.ClipOut : clip.ClipOut) - time;
									mccClip.DFrameRate = record.FrameRate;
									mccClip.UStartPos = updatingClip.MarkIn + time - updatingClip.ClipIn;
									mccClip.UTLStartPos = time;

									mccClip.RotateDegree = clip.RotateDegree;
									mccClip.RotateDegree += updatingClip.RotateDegree;
									mccClip.Type = clip.Type == MultiCamCaptureEditor.Clip.ClipType.Picture?MCCClipType.Picture : MCCClipType.Video;
									time = updatingClip.ClipOut;
									if (null != clip.SourceTrack && clip.SourceTrack.ChromaSetting.Apply && updatingClip != null && !updatingClip.ChromaSetting.IsClipHasKey)
									{
										AddChromakey(sourceTrack, mccClip);
									}
									else if (null != clip.SourceTrack && updatingClip != null && updatingClip.ChromaSetting.IsClipHasKey)
									{
										AddChromakey(updatingClip, mccClip);
									}
									else if (track.ChromaSetting.Apply && !clip.ChromaSetting.IsClipHasKey)
									{
										AddChromakey(track, mccClip);
									}
									else if (clip.ChromaSetting.IsClipHasKey && clip.ChromaSetting.Apply)
									{
										AddChromakey(clip, mccClip);
									}
									else
									{
										mccClip.Chromakey = null;
									}
									mccClips.Add(mccClip);
								}
							}
						}
						else
						{
							mccClip.UDuration = clip.ClipOut - clip.ClipIn;
							mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
							mccClip.UStartPos = 0;
							mccClip.UTLStartPos = clip.ClipIn;
							mccClip.RotateDegree = 0;
							mccClip.IsRegularClip = false;
							mccClip.Type = MCCClipType.Blank;
							mccClip.uSourceClipId = ulong.MaxValue;
							mccClips.Add(mccClip);
						}
					}
				}

				// A project with clips only on PIP, title or keystroke tracks gives canExport
				// false here; StartExport then falls back to the keystroke export if one is
				// wanted.
				if (track.Type == Track.TrackType.MultiCam)
					canExport = (canExport || (mccClips.Count > 0));

				mccTrack.Clips = mccClips;

				documents.Add(mccTrack);
			}
			return documents;
		}
		#endregion

		/// <summary>
		/// Trims a trailing separator and creates the directory if needed. Any failure shows a
		/// localised warning naming the directory and returns false; a directory that already
		/// exists returns true.
		/// </summary>
		public static bool CreateDirectory(string dir)
		{
			dir = dir.TrimEnd(Path.DirectorySeparatorChar);
			if (!Directory.Exists(dir))
			{
				try
				{
					Directory.CreateDirectory(dir);
				}
				catch (Exception)
				{
					string infoContent = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("Fail_To_Create_Directory");
					WarningDialog.ShowMessage(string.Format(infoContent, dir), MainWindow._mainWindow);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Keystroke export path: exportPath\projectName_keystroke.mov, built from the current
		/// project settings.
		/// </summary>
		private string GetKeystrokeExportPath()
		{
			ProjectSetting setting = CaptureManager.GetProjectSetting();
			string folder = setting.exportPath;
			folder = folder.TrimEnd(Path.DirectorySeparatorChar);
			string exportFile = CaptureManager.GetProjectSetting().projectName;
			string exportName = folder + @"\" + exportFile + "_keystroke";
			string fileExt = ".mov";

			exportName += fileExt;

			return exportName;
		}

		/// <summary>
		/// Main export path: exportPath\projectName plus an extension picked by formatIndex (0 mp4,
		/// 1 mpg, 2 mts, 3 m2t, anything else mp4). Example: "D:\Out\", "Demo" and index 2 give
		/// "D:\Out\Demo.mts".
		/// </summary>
		private string GetExportPath()
		{
			ProjectSetting setting = CaptureManager.GetProjectSetting();
			string folder = setting.exportPath;
			folder = folder.TrimEnd(Path.DirectorySeparatorChar);
			string exportFile = CaptureManager.GetProjectSetting().projectName;
			string exportName = folder + @"\" + exportFile;
			
			string fileExt = ".mp4";
			switch (CaptureManager.GetProjectSetting().formatIndex)
			{
				case 0:
					fileExt = ".mp4";
					break;
				case 1:
					fileExt = ".mpg";
					break;
				case 2:
					fileExt = ".mts";
					break;
				case 3:
					fileExt = ".m2t";
					break;
			}

			exportName += fileExt;

			return exportName;
		}

		/// <summary>
		/// Finish callback of the main export. Result 0 means success, -2 means not enough disk
		/// space, and any other value just closes the progress dialog.
		/// </summary>
		public void ExportFinishCallback(int result)
		{
			string path = Path.GetDirectoryName(_exportFilePath);
			if (result == 0)
			{
				// On success, Explorer opens the export folder; the path is quoted so folders with
				// spaces open correctly.
				System.Diagnostics.Process.Start("explorer.exe", string.Format("\"{0}\"",path));
			}
			// The dialog work runs through Dispatcher.Invoke, which waits until it is done, so
			// IsExporting is cleared only after the UI has been updated.
			this.Dispatcher.Invoke((Action)(() =>
			{
				ProgressBarDialog bar = _progressBarDialog;
				if (result == 0)
				{
					bar.SetCompleteState(StringTranslator.GetString("Export_Success_Info"));

					bar.Close();
					// A requested keystroke export starts only after the main export has finished,
					// one after the other, reusing _progressBarDialog.
					if(NeedExportKeystroke)
						_previewControl.StartExportKeystrokeEx();
					ExportAsVideoFile.UpdateExportName(false);
				}
				else if (result == -2)
				{
					string info = StringTranslator.GetString("Export_Not_Enough_Space");

					string drive = Path.GetDirectoryName(_exportFilePath);
					// The drive letter shown is the first character of the export directory.
					bar.SetCompleteState(string.Format(info, drive.Substring(0, 1)));
				}
				else
				{
					bar.Close();
				}
				
			}));

			IsExporting = false;
		}

		/// <summary>
		/// Same as ExportFinishCallback for the keystroke file, except that nothing is chained
		/// after it and the export name is left alone.
		/// </summary>
		public void KeystrokeExportFinishCallback(int result)
		{
			string path = Path.GetDirectoryName(_keystrokeExportFilePath);
			if (result == 0)
			{
				System.Diagnostics.Process.Start("explorer.exe", string.Format("\"{0}\"", path));
			}
			this.Dispatcher.Invoke((Action)(() =>
			{
				ProgressBarDialog bar = _progressBarDialog;
				if (result == 0)
				{
					bar.SetCompleteState(StringTranslator.GetString("Export_Success_Info"));

					bar.Close();
				}
				else if (result == -2)
				{
					string info = StringTranslator.GetString("Export_Not_Enough_Space");

					string drive = Path.GetDirectoryName(_keystrokeExportFilePath);
					bar.SetCompleteState(string.Format(info, drive.Substring(0, 1)));
				}
				else
				{
					bar.Close();
				}

			}));

			IsExporting = false;
		}

		/// <summary>
		/// Starts a keystroke export only when the keystroke track has clips. The path is checked
		/// before the progress dialog is created, so a rejected path leaves no dialog behind.
		/// </summary>
		public void StartExportKeystrokeEx()
		{
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			Track keytrack = sequence.GetKeystrokeTrack();
			if (keytrack != null && keytrack.GetClipCount() > 0)
			{
				ExportInfo exportInfo = GetKeystrokeExportInfo();
				_keystrokeExportFilePath = exportInfo.filePath;

				if (!ExportPathCheck(exportInfo.filePath)) return;
				_progressBarDialog = new ProgressBarDialog();
				exportInfo.exportProgressCallback = _progressBarDialog.ProcessCallback;
				exportInfo.exportFinishCallback = KeystrokeExportFinishCallback;
				SetExportProgressBar(_progressBarDialog, exportInfo);
				_progressBarDialog.Show();

				StartExportKeystroke(exportInfo);
			}
		}

		/// <summary>
		/// Builds the keystroke document on the calling thread and runs CaptureManager.StartExport
		/// on a new thread so the UI stays responsive. IsExporting is set just before that thread
		/// starts.
		/// </summary>
		public void StartExportKeystroke(ExportInfo exportInfo)
		{
			bool canExport = false;
			List<MccTrack> videoDoc = GetKeystrokeTrackDocument(ref canExport);

			if (canExport)
			{
				IsExporting = true;
				Thread t = new Thread(() => ExportKeystrokeProc(videoDoc, exportInfo));
				t.Start();
			}
		}

		/// <summary>
		/// Wires the progress dialog. Closing during processing cancels the export instead of
		/// closing; Cancel always cancels; OK closes.
		/// </summary>
		public static void SetExportProgressBar(ProgressBarDialog progressBar, ExportInfo info)
		{
			progressBar.OKCallback = delegate (ProgressBarDialog pb) { pb.Close(); };
			progressBar.CloseCallback = delegate (ProgressBarDialog pb) 
			{
				if (!pb.IsProcessing)
				{
					progressBar.Close();
				}
				else {
					CaptureManager.CancelExport();
				}
			};
			progressBar.CancelCallback = delegate (ProgressBarDialog pb) { CaptureManager.CancelExport(); };
			progressBar.FileNameTextBlock.Text = System.IO.Path.GetFileName(info.filePath);
			progressBar.TitleTextBlock.Text = StringTranslator.GetString("ExportVideo_Label");
		}

		private ExportInfo GetExportInfo()
		{
			string filePath = GetExportPath();
			ProjectSetting prjectSetting = CaptureManager.GetProjectSetting();
			ExportInfo exportInfo = new ExportInfo();
			exportInfo.width = prjectSetting.width;
			exportInfo.height = prjectSetting.height;
			exportInfo.frameRate = prjectSetting.frameRate;
			exportInfo.interlaceType = prjectSetting.interlaceType;
			exportInfo.filePath = filePath;
			exportInfo.volume = CaptureManager.GetVolume();
			exportInfo.frameAspectW = prjectSetting.frameAspectW;
			exportInfo.frameAspectH = prjectSetting.frameAspectH;
			exportInfo.videoCodec = prjectSetting.videoCodec;
			exportInfo.audioCodec = prjectSetting.audioCodec;
			exportInfo.containerType = prjectSetting.containerType;
			exportInfo.bitrate = prjectSetting.bitrate;
			return exportInfo;
		}
		/// <summary>
		/// Same as GetExportInfo, but the keystroke file is always progressive, with the Nuv codec
		/// in a Mov container, whatever the project uses.
		/// </summary>
		private ExportInfo GetKeystrokeExportInfo()
		{
			string filePath = GetKeystrokeExportPath();
			ProjectSetting prjectSetting = CaptureManager.GetProjectSetting();
			ExportInfo exportInfo = new ExportInfo();
			exportInfo.width = prjectSetting.width;
			exportInfo.height = prjectSetting.height;
			exportInfo.frameRate = prjectSetting.frameRate;
			exportInfo.interlaceType = SettingInterlaceType.Progressive;
			exportInfo.filePath = filePath;
			exportInfo.volume = CaptureManager.GetVolume();
			exportInfo.frameAspectW = prjectSetting.frameAspectW;
			exportInfo.frameAspectH = prjectSetting.frameAspectH;
			exportInfo.videoCodec = SettingVideoCodec.Nuv;
			exportInfo.audioCodec = prjectSetting.audioCodec;
			exportInfo.containerType = SettingContainerType.Mov;
			exportInfo.bitrate = prjectSetting.bitrate;
			return exportInfo;
		}

		private static void ExportProc(List<MccTrack> videoDoc, List<MccTrack> audioDoc, ExportInfo exportInfo)
		{
			CaptureManager.StartExport(videoDoc, audioDoc, exportInfo);
		}

		private static void ExportKeystrokeProc(List<MccTrack> videoDoc, ExportInfo exportInfo)
		{
			CaptureManager.StartExport(videoDoc, exportInfo);
		}
		/// <summary>
		/// Refuses to export while previewing or recording. The audio document is built with
		/// isExport true, which puts an index-only copy of track 0 first. If no MultiCam clip can
		/// be exported but a keystroke file is wanted, the keystroke export starts instead. Returns
		/// whether the main export started.
		/// </summary>
		public bool StartExport(ExportInfo exportInfo)
		{
			if(IsPreviewing || IsRecording) return false;

			bool canExport = false;
			List<MccTrack> videoDoc = GetExportVideoDocument(ref canExport);

			if (canExport)
			{
				IsExporting = true;
				List<MccTrack> audioDoc = GetAudioDocument(true);
				Thread t = new Thread(() => ExportProc(videoDoc, audioDoc, exportInfo));
				t.Start();
			}
			else if (NeedExportKeystroke)
			{
				StartExportKeystrokeEx();
			}

			return canExport;
		}

		/// <summary>
		/// Builds the whole export document just to read canExport, then also requires that neither
		/// recording nor preview is running.
		/// </summary>
		public bool CanExport()
		{
			bool canExport = false;
			List<MccTrack> videoDoc = GetExportVideoDocument(ref canExport);
			return canExport && !IsRecording && !IsPreviewing;
		}

		/// <summary>
		/// Callback that CaptureManager uses to get the video tracks to decode at a position. nPos
		/// is in 100-ns units, so 25,000,000 becomes 2.5 s. Each usable track gives one MccTrack,
		/// holding the clip at that position or the clips taking part in a two-clip seek.
		/// </summary>
		public List<MccTrack> GetDocument(bool bIsPreview, ulong nPos)
		{
			double dPos = nPos / 10000000.0;
			List<MccTrack> documents = new List<MccTrack>();
			Document doc = DocumentManager.GetDocument(docid);
			if (doc == null) return documents;

			Sequence sequence = doc.Sequence;
			for (int ii = 0; ii < sequence.GetTrackCount(); ++ii)
			{
				Track track = sequence.GetTrack(ii);

				if (track == null || track.GetClipCount() == 0)
					continue;

				// Only video-like tracks, the track type whose value is 0, PIP, title and
				// keystroke tracks are decoded; audio and microphone tracks are left out.
				if (track.Type != Track.TrackType.Video && (int)track.Type != 0 && track.Type != Track.TrackType.PIP && track.Type != Track.TrackType.Picture && track.Type != Track.TrackType.Camera && track.Type != Track.TrackType.ScreenCapture && track.Type != Track.TrackType.Title && track.Type != Track.TrackType.Keystroke)
					continue;

				// While recording, the record player skips live camera and screen tracks that are
				// still capturing, because their frames come from the devices.
				if (IsRecording && !bIsPreview && (track.Type == Track.TrackType.Camera || track.Type == Track.TrackType.ScreenCapture) && !track.IsCameraStopped)
					continue;

				// In multi-screen mode, when Edit view is active, the record player gets only the
				// type-0 and PIP tracks.
				if (MainWindow._mainWindow.isMulti && !bIsPreview && !IsRecordView && ((int)track.Type != 0 && track.Type != Track.TrackType.PIP))
					continue;
				// Type-0 and PIP tracks are SingleClipVideo; titles, keystrokes and plain source
				// tracks are SingleClipTextAudio.
				MCCTrackType trackType = ((int)track.Type == 0 || track.Type == Track.TrackType.PIP) ? MCCTrackType.SingleClipVideo : MCCTrackType.SingleClipTextAudio;

				// Two-clip seek: only clips flagged as seek-in or seek-out are included, each
				// converted at its ClipIn or ClipOut with its full timeline range.
				if (track.IsSeekTwoClip)
				{
					MccTrack mccTrack = new MccTrack();
					mccTrack.Type = trackType;
					mccTrack.UID = track.Id;
					List<MccClip> mccClips = new List<MccClip>();
					mccTrack.Clips = mccClips;
					for (int i = 0; i < track.GetClipCount(); ++i)
					{
						Clip clip = track.GetClip(i);

						if (!clip.IsSeekClipIn && !clip.IsSeekClipOut)
							continue;

						if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
						{
							MccClip mccClip = ConvertTitleClip(track.Id, clip);
							if (mccClip != null)
								mccClips.Add(mccClip);
						}
						else {
							dPos = (clip.IsSeekClipIn ? clip.ClipIn : clip.ClipOut);
							MccClip mccClip = ConvertClip(track.Id, clip, track, dPos, !clip.IsSeekTwoClipUseSource);
							if (mccClip != null)
							{
								mccClip.UDuration = Math.Max(0.0, clip.ClipOut - clip.ClipIn);
								mccClip.UTLStartPos = clip.ClipIn;
								mccClip.UStartPos = clip.MarkIn;
								// Keeps the source clip id only when the seek uses the source;
								// otherwise all bits are set, the same as ulong.MaxValue.
								mccClip.uSourceClipId = (ulong)(clip.IsSeekTwoClipUseSource ? (long)mccClip.uSourceClipId : -1L);
								if (i > 0)
								{
									Clip leftClip = track.GetClip(i - 1);
									if (leftClip is TxClip)
									{
										TxClip leftTx = (leftClip as TxClip);
										if (leftTx.RightClip == clip)
										{
											// A transition joined on the left moves the clip's
											// start back by the transition length, or by half of
											// it when the transition also has a left clip.
											// Example: a 1 s transition with both neighbours moves
											// the start back by 0.5 s.
											double txRatio = (leftTx.ClipOut - leftTx.ClipIn) / (leftTx.LeftClip == null ? 1 : 2);
											mccClip.UTLStartPos = mccClip.UTLStartPos - txRatio;
											mccClip.UStartPos = mccClip.UStartPos - txRatio;
										}
									}
								}

								if (i < track.GetClipCount() - 1)
								{
									Clip rightClip = track.GetClip(i + 1);
									if (rightClip is TxClip)
									{
										TxClip rightTx = (rightClip as TxClip);
										if (rightTx.LeftClip == clip)
										{
											// A transition joined on the right extends the
											// duration the same way: by its full length, or by
											// half when it also has a right clip.
											double txRatio = (rightTx.ClipOut - rightTx.ClipIn) / (rightTx.RightClip == null ? 1 : 2);
											mccClip.UDuration = mccClip.UDuration + txRatio;
										}
									}
								}
							}
							else
							{
								mccClip = new MccClip();
								mccClip.Type = MCCClipType.Blank;
							}

							mccClips.Add(mccClip);
						}
					}

					// The engine gets the two-clip flag only when exactly two clips were
					// collected.
					mccTrack.Seek2ClipsFlag = (mccTrack.Clips.Count == 2) ? 1 : 0;
					documents.Add(mccTrack);
				}
				else {
					Clip clip = null;

					// While recording, the record player follows the clip that is still growing. A
					// live camera or screen clip whose source is still capturing is skipped.
					if (!bIsPreview && IsRecording && ((int)track.Type == 0 || track.Type == Track.TrackType.PIP))
					{
						clip = track.GetUpdatingClip();
						if (clip != null
							&& (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || clip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)
							&& clip.SourceTrack != null
							&& !clip.SourceTrack.IsCameraStopped)
							continue;
					}
					else if (!bIsPreview && IsRecording && track.Type == Track.TrackType.Keystroke && track.KeystrokeEnable)
					{
						// During recording, a keystroke track with keystroke capture on uses its
						// growing clip, so labels typed so far are included.
						clip = track.GetUpdatingClip();
					}
					else
					{
						// Otherwise the clip is looked up in this order: the clip being dragged in
						// a seek, then a clip flagged to seek once, then the clip under the
						// position.
						if (IsSeeking)
							clip = track.GetSeekingClip();

						if (clip == null)
						{
							clip = track.GetSeekOnceClip();
						}

						if (clip == null)
							clip = track.GetClipAt(dPos);
					}

					if (clip == null)
						continue;

					MccTrack mccTrack = null;

					if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
					{
						mccTrack = ConvertToTxMccTrack(track.Id, clip, track, dPos);
					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Title)
					{
						mccTrack = ConvertToTitleMccTrack(track.Id, clip);
					}
					else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Keystroke)
					{
						mccTrack = ConvertToKeystrokeMccTrack(track, clip);
					}
					else
					{
						mccTrack = ConvertToMccTrack(track.Id, clip, track, dPos);
					}

					// The seek-once flag is cleared after use, so the next call goes back to
					// position lookup.
					clip.ClipSeekOnce = false;

					mccTrack.Type = trackType;
					documents.Add(mccTrack);
					// PIP tracks carry their fractional placement; every other track covers the
					// full frame (0, 0, 1, 1).
					if (track.Type == Track.TrackType.PIP)
					{
						PipPosition pipposition = track.PIPPosition;
						mccTrack.Left = pipposition.PercentX;
						mccTrack.Top = pipposition.PercentY;
						mccTrack.Width = pipposition.PercentW;
						mccTrack.Height = pipposition.PercentH;
                    }
					else
					{
						mccTrack.Left = 0.0;
						mccTrack.Top = 0.0;
						mccTrack.Width = 1.0;
						mccTrack.Height = 1.0;
					}
				}
			}

			return documents;
		}

		/// <summary>
		/// Camera and screen clips that are no longer recording play from their recorded files, so
		/// they map to Video rather than CameraPreview.
		/// </summary>
		private MCCClipType GetClipType(Clip clip)
		{
			MCCClipType type = Capture.MCCClipType.Video;
			
			if (!clip.IsRecording && (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || clip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture))
			{
				type = ConvertClipType(MultiCamCaptureEditor.Clip.ClipType.Video);
            }
			else {
				type = ConvertClipType(clip.Type);
            }

			return type;
		}

		/// <summary>
		/// Clip types without their own case (audio, keystroke and the rest) map to Video.
		/// </summary>
		private MCCClipType ConvertClipType(Clip.ClipType type)
		{
			switch (type)
			{
				case MultiCamCaptureEditor.Clip.ClipType.Video:
					return MCCClipType.Video;
				case MultiCamCaptureEditor.Clip.ClipType.ScreenCapture:
				case MultiCamCaptureEditor.Clip.ClipType.Camera:
					return MCCClipType.CameraPreview;
				case MultiCamCaptureEditor.Clip.ClipType.Picture:
					return MCCClipType.Picture;
				case MultiCamCaptureEditor.Clip.ClipType.Transition:
					return MCCClipType.Tx;
				case MultiCamCaptureEditor.Clip.ClipType.Color:
					return MCCClipType.Black;
				case MultiCamCaptureEditor.Clip.ClipType.Title:
					return MCCClipType.Title;
				default:
					return MCCClipType.Video;
			}
		}

		/// <summary>
		/// Wraps one converted clip in a track. If the clip cannot be resolved the track comes back
		/// with an empty clip list rather than null.
		/// </summary>
		private MccTrack ConvertToMccTrack(ulong trackId, Clip clip, Track track, double dPos)
		{
			MccTrack mccTrack = new MccTrack();
			mccTrack.UID = trackId;
			List<MccClip> mccClips = new List<MccClip>();
			mccTrack.Clips = mccClips;
			MccClip mccClip = ConvertClip(trackId, clip, track, dPos);
			if (mccClip != null) mccClips.Add(mccClip);
			return mccTrack;
		}

		/// <summary>
		/// Converts one clip for playback. On a main track, a video or picture clip is first
		/// resolved to the source track's clip at dPos, and null is returned if there is none
		/// there. Timing comes from the resolved clip; rotation comes from the main clip unless
		/// bIsTxClip is true.
		/// </summary>
		private MccClip ConvertClip(ulong trackId, Clip clip, Track track, double dPos, bool bIsTxClip = false)
		{
            Clip originClip = clip;
			if (track.IsMainTrack() && (clip.IsVideoClip() || clip.Type == MultiCamCaptureEditor.Clip.ClipType.Picture))
			{
				Track sourceTrack = clip.SourceTrack;
				if (sourceTrack != null)
				{
					clip = sourceTrack.GetClipAt(dPos, clip.ClipSeekOnce || clip.IsSeekClipIn || clip.IsSeekClipOut);
				}
				
			}
			
			if (clip == null)
				return null;
            
            MccClip mccClip = new MccClip();
			mccClip.uID = trackId;
			mccClip.UStartPos = clip.MarkIn;
			mccClip.UTLStartPos = clip.ClipIn;
			mccClip.RotateDegree = bIsTxClip ? clip.RotateDegree : originClip.RotateDegree;
			mccClip.UDuration = Math.Max(0, clip.MarkOut - clip.MarkIn);
			mccClip.Type = GetClipType(clip);
			// Main-track clips that have a source track report that source track's id; every other
			// clip gets all bits set.
			mccClip.uSourceClipId = (ulong)((track.IsMainTrack() && originClip.SourceTrack != null) ? (long)originClip.SourceTrack.Id : -1L);
			// Colour clips need no file, so they return before the record lookup with the timeline
			// frame rate.
			if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Color)
			{
				mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
				mccClip.Type = MCCClipType.Black;
				return mccClip;
			}

			int dummy = -1;
			MCCFileRecord record = null;
			if (clip.Source != null)
			{
				DBManager.FindRecord(ref record, clip.Source.RecordID, ref dummy);
				mccClip.DFrameRate = record.FrameRate;
				// A clip still being recorded is read from its temporary file; otherwise the final
				// file is used.
				mccClip.StrFileName = clip.IsRecording ? record.GetTmpFilePath() : record.GetFullFileName();
			}

			// The chroma key is chosen against the source clip under the main clip's ClipIn, not
			// under dPos, with the same precedence as the export builders.
			Clip leftClip = null;
			if (originClip.SourceTrack != null)
			{
				Track leftTrack = originClip.SourceTrack;
				leftClip = leftTrack.GetClipAt(originClip.ClipIn);
			}

			if (originClip.SourceTrack != null && originClip.SourceTrack.ChromaSetting.Apply && leftClip != null && !leftClip.ChromaSetting.IsClipHasKey)
			{
				Track sourceTrack = originClip.SourceTrack;
				AddChromakey(sourceTrack, mccClip);
			}
			else if (originClip.SourceTrack != null && leftClip != null && leftClip.ChromaSetting.IsClipHasKey)
			{
				AddChromakey(leftClip, mccClip);
			}
			else if (track.ChromaSetting.Apply && !originClip.ChromaSetting.IsClipHasKey)
			{
				AddChromakey(track, mccClip);
			}
			else if (originClip.ChromaSetting.IsClipHasKey && originClip.ChromaSetting.Apply)
			{
				AddChromakey(originClip, mccClip);
			}
			else
			{
				mccClip.Chromakey = null;
			}
			return mccClip;
		}

		/// <summary>
		/// Copies a track's chroma key settings. Colour elements 1, 2 and 3 become R, G and B, and
		/// element 0 is not read. UpdateImage is true only when the key is applied and the
		/// background is not transparent.
		/// </summary>
		private void AddChromakey(Track track, MccClip mccClip)
		{
			ChromaKeyInfo chromaKey = new ChromaKeyInfo();
			chromaKey.Apply = track.ChromaSetting.Apply;
			chromaKey.IsTransparentBack = track.ChromaSetting.IsTransparentBack;
			chromaKey.IsInvertKey = track.ChromaSetting.IsInvertKey;
			if (track.ChromaSetting.Color != null)
			{
				chromaKey.R = track.ChromaSetting.Color[1];
				chromaKey.G = track.ChromaSetting.Color[2];
				chromaKey.B = track.ChromaSetting.Color[3];
			}
			chromaKey.CameraActHeight = track.ChromaSetting.CameraActHeight;
			chromaKey.CameraActWidth = track.ChromaSetting.CameraActWidth;
			chromaKey.ColorTolerance = track.ChromaSetting.ColorTolerance;
			chromaKey.Transparency = track.ChromaSetting.Transparency;
			chromaKey.Softness = track.ChromaSetting.Softness;
			chromaKey.UpdateImage = (track.ChromaSetting.Apply && (!track.ChromaSetting.IsTransparentBack) ? 1 : 0) != 0;
			chromaKey.FullFileName = track.ChromaSetting.FullFileName;
			mccClip.Chromakey = chromaKey;
		}

		/// <summary>
		/// Same as the track overload, but takes the settings from the clip's own chroma key.
		/// </summary>
		private void AddChromakey(Clip clip, MccClip mccClip)
		{
			ChromaKeyInfo chromaKey = new ChromaKeyInfo();
			chromaKey.Apply = clip.ChromaSetting.Apply;
			chromaKey.IsTransparentBack = clip.ChromaSetting.IsTransparentBack;
			chromaKey.IsInvertKey = clip.ChromaSetting.IsInvertKey;
			if (clip.ChromaSetting.Color != null)
			{
				chromaKey.R = clip.ChromaSetting.Color[1];
				chromaKey.G = clip.ChromaSetting.Color[2];
				chromaKey.B = clip.ChromaSetting.Color[3];
			}
			chromaKey.CameraActHeight = clip.ChromaSetting.CameraActHeight;
			chromaKey.CameraActWidth = clip.ChromaSetting.CameraActWidth;
			chromaKey.ColorTolerance = clip.ChromaSetting.ColorTolerance;
			chromaKey.Transparency = clip.ChromaSetting.Transparency;
			chromaKey.Softness = clip.ChromaSetting.Softness;
			chromaKey.UpdateImage = (clip.ChromaSetting.Apply && (!clip.ChromaSetting.IsTransparentBack) ? 1 : 0) != 0;
			chromaKey.FullFileName = clip.ChromaSetting.FullFileName;
			mccClip.Chromakey = chromaKey;
		}

		/// <summary>
		/// Builds a track for a transition under the playhead: the left neighbour trimmed to end at
		/// the transition's ClipIn, the transition itself, and the right neighbour trimmed to start
		/// at its ClipOut. Ids index this clip list, so with both neighbours present the transition
		/// has TXID 1 and RightClipID 2.
		/// </summary>
		private MccTrack ConvertToTxMccTrack(ulong trackId, Clip clip, Track track, double dPos, bool center = false)
		{
			MccTrack mccTrack = new MccTrack();
			mccTrack.UID = trackId;
			List<MccClip> mccClips = new List<MccClip>();
			mccTrack.Clips = mccClips;
			MccClip mccClip = new MccClip();
			ulong txId = 0;
			TxClip txClip = (clip as TxClip);
			if (txClip.LeftClip != null)
			{
				MccClip leftClip = ConvertClip(trackId, txClip.LeftClip, track, clip.ClipIn, true);
				if (leftClip != null)
				{
					mccClip.LeftClipID = txId++;
					mccClips.Add(leftClip);
					// The left neighbour keeps its start and is cut to end where the transition
					// begins.
					leftClip.UDuration = clip.ClipIn - leftClip.UTLStartPos;
					leftClip.uSourceClipId = ulong.MaxValue;
				}
			}
			else
				mccClip.LeftClipID = txId;

			mccClip = new MccClip();
			mccClip.uID = trackId;
			mccClip.TXID = txId;
			mccClip.UDuration = clip.MarkOut - clip.MarkIn;
			mccClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
			mccClip.UStartPos = clip.MarkIn;
			mccClip.UTLStartPos = clip.ClipIn;
			mccClip.RotateDegree = clip.RotateDegree;
			mccClip.IsRegularClip = false;
			mccClip.Type = MCCClipType.Tx;
			mccClip.StrTxFileName = txClip.TxItem.FileName;
			mccClip.Direction = 1UL << (txClip.TxItem.Direction);
			mccClip.uSourceClipId = ulong.MaxValue;
			// center pins the transition's progress at one half instead of following the position.
			if (center)
			{
				mccClip.FixedTxDegree = true;
				mccClip.TxDegree = 0.5;
			}

			mccClips.Add(mccClip);

			if (txClip.RightClip != null)
			{
				MccClip rightClip = ConvertClip(trackId, txClip.RightClip, track, clip.ClipOut, true);
				if (rightClip != null)
				{
					mccClip.RightClipID = ++txId;
					mccClips.Add(rightClip);
					// The right neighbour's start moves to the transition's end, and its source
					// start and duration shift by the same amount. Example: timeline start 10,
					// MarkIn 3, duration 8, transition ending at 11 give timeline start 11, MarkIn
					// 4, duration 7.
					rightClip.UStartPos += (clip.ClipOut - rightClip.UTLStartPos);
					rightClip.UDuration -= (clip.ClipOut - rightClip.UTLStartPos);
					rightClip.UTLStartPos = clip.ClipOut;
					rightClip.uSourceClipId = ulong.MaxValue;
				}

            }
            else
				mccClip.RightClipID = txId;

			return mccTrack;
		}

		private MccTrack ConvertToTitleMccTrack(ulong trackId, Clip clip)
		{
			MccTrack mccTrack = new MccTrack();
			mccTrack.UID = trackId;
			List<MccClip> mccClips = new List<MccClip>();
			mccTrack.Clips = mccClips;
			mccClips.Add(ConvertTitleClip(trackId, clip));
			return mccTrack;
		}

		private MccTrack ConvertToKeystrokeMccTrack(Track track, Clip clip)
		{
			MccTrack mccTrack = new MccTrack();
			mccTrack.UID = track.Id;
			List<MccClip> mccClips = new List<MccClip>();
			mccTrack.Clips = mccClips;
			mccClips.Add(ConvertKeystrokeClip(track, clip));
			return mccTrack;
		}

		/// <summary>
		/// Converts a keystroke clip for live playback. While its end is still growing during
		/// recording, 2 s are added to the duration handed to the engine.
		/// </summary>
		private MccClip ConvertKeystrokeClip(Track track, Clip clip)
		{
			MccClip keystrokeClip = new MccClip();
			keystrokeClip.uID = track.Id;
			keystrokeClip.UDuration = clip.MarkOut - clip.MarkIn;
			if (clip.ClipOutNeedUpdate)
				keystrokeClip.UDuration += 2.0;
			keystrokeClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
			keystrokeClip.UStartPos = clip.MarkIn;
			keystrokeClip.UTLStartPos = clip.ClipIn;
			keystrokeClip.RotateDegree = clip.RotateDegree;
			keystrokeClip.IsRegularClip = false;
			keystrokeClip.Type = MCCClipType.Keystroke;

			keystrokeClip.LeftPercent = (float)track.PIPPosition.PercentX;
			keystrokeClip.TopPercent = (float)track.PIPPosition.PercentY;
			keystrokeClip.WidthPercent = (float)track.PIPPosition.PercentW;
			KeystrokeClip keystrokeClipGUI = clip as KeystrokeClip;
			List<MccKeystrokeText> mccKeystrokeTexts = new List<MccKeystrokeText>();
			List<KeystrokeText> passslist =  keystrokeClipGUI.GetKeystrokesList();
			// Locks the list object for the copy, so other code that locks the same list cannot
			// change it while it is read.
			lock (passslist)
			{
				foreach (var keystroke in keystrokeClipGUI.GetKeystrokesList())
				{
					MccKeystrokeText mccKeystroke = new MccKeystrokeText();
					mccKeystroke.FontSize = track.FontSize;
					mccKeystroke.FontColor = ConvertColorToU32(track.FontColor);
					mccKeystroke.FontColorAlpha = GetAlphaFromColor(track.FontColor);
					mccKeystroke.BackgroundColorAlpha = GetAlphaFromColor(track.BackgroundColor);
					mccKeystroke.BackColor = ConvertColorToU32(track.BackgroundColor);
					mccKeystroke.KeystrokeText = keystroke.Text;
					mccKeystroke.FontFamily = track.FontFamily;
					mccKeystroke.StartTime = keystroke.StartTime;
					mccKeystroke.EndTime = keystroke.EndTime;
					mccKeystrokeTexts.Add(mccKeystroke);
				}
			}
			
			keystrokeClip.KeystrokeTexts = mccKeystrokeTexts;
			return keystrokeClip;
		}

		/// <summary>
		/// Converts a title clip and copies its texts under a lock on the text list; the fields
		/// match the export conversion, including font alpha.
		/// </summary>
		private MccClip ConvertTitleClip(ulong trackId, Clip clip)
		{
			MccClip titleClip = new MccClip();
			titleClip.uID = trackId;
			titleClip.UDuration = clip.MarkOut - clip.MarkIn;
			titleClip.DFrameRate = CaptureManager.GetTimelineFrameRate();
			titleClip.UStartPos = clip.MarkIn;
			titleClip.UTLStartPos = clip.ClipIn;
			titleClip.RotateDegree = clip.RotateDegree;
			titleClip.IsRegularClip = false;
			titleClip.Type = MCCClipType.Title;
			TitleClip titleClipGUI = clip as TitleClip;
			List<MccTitleText> mccTitleTexts = new List<MccTitleText>();

			List<TitleText> passslist = titleClipGUI.GetTitleTextList();
			lock (passslist)
			{
				foreach (var titleText in titleClipGUI.GetTitleTextList())
				{
					MccTitleText mccTitleText = new MccTitleText();
					mccTitleText.FontSize = titleText.FontSize;

					mccTitleText.FontColor = ConvertColorToU32(titleText.FontColor);
					mccTitleText.FontColorAlpha = GetAlphaFromColor(titleText.FontColor);
					mccTitleText.FontIsItalic = titleText.IsItalic.Equals(FontStyles.Italic);
					mccTitleText.FontIsUnderline = titleText.IsUnderline;
					mccTitleText.FontWeight = titleText.IsBold == FontWeights.Normal ? 400 : 700;
					mccTitleText.LeftPercent = (titleText.Left + TITLETEXT_LEFT_MARGIN) / TITLEVIEW_WIDTH;
					mccTitleText.TopPercent = (titleText.Top + TITLETEXT_TOP_MARGIN) / TITLEVIEW_HEIGHT;
					mccTitleText.Speed = titleText.AnimationSpeed;
					mccTitleText.Alignment = (int)titleText.Alignment;
					mccTitleText.AnimationType = (int)titleText.AnimationType;
					mccTitleText.TitleText = titleText.TextStr;
					mccTitleText.FontFamily = titleText.FontFamily;
					mccTitleText.TextLen = mccTitleText.TitleText.Length;
					mccTitleTexts.Add(mccTitleText);
				}
			}
			
			titleClip.TitleTexts = mccTitleTexts;
			return titleClip;
		}

		/// <summary>
		/// Called by CaptureManager with a new set of decoded frames. Under the lock, frames still
		/// in the back buffer that were never swapped to the front are released and dropped, and
		/// the new frames take their place. End of stream stops that player asynchronously instead.
		/// Always returns true.
		/// </summary>
		public bool Deliver(Dictionary<ulong, FrameData> bitmaps, bool bisEndOfStream, bool isPreview, bool isSeek)
		{
			lock(_playreLock)
			{
				var bitmapsMap = isPreview ? _previewPlayerBackBitmaps : _recordPlayerBackBitmaps;
				if (bitmapsMap.Count > 0)
				{
					foreach (var bitmap in bitmapsMap)
					{
						bitmapsMap[bitmap.Key].Release();
					}
					bitmapsMap.Clear();
				}

				if (!bisEndOfStream)
				{
					foreach (var bitmap in bitmaps)
					{
						bitmapsMap[bitmap.Key] = bitmap.Value;
					}
				}
                else
                {
                    CaptureManager.StopPlayAsync(isPreview);
                }
            }
			return true;
		}
		
		/// <summary>
		/// Called at the start of each tick, under the same lock as Deliver, so a half-written back
		/// buffer is never swapped to the front.
		/// </summary>
		public void SwapBitmaps()
		{
			lock (_playreLock)
			{
				Swap(ref _previewPlayerBitmaps, ref _previewPlayerBackBitmaps);
				Swap(ref _recordPlayerBitmaps, ref _recordPlayerBackBitmaps);
			}
		}

		private static void Swap<T>(ref T lhs, ref T rhs)
		{
			T temp = lhs;
			lhs = rhs;
			rhs = temp;
		}

		#region simulation player callback

		/// <summary>
		/// Ticks every 40 ms, 25 times a second, on the UI thread. Each tick is one composition
		/// pass over all preview surfaces.
		/// </summary>
		private void DispatcherTimerSetup()
		{
			_dispatcherTimer = new DispatcherTimer();
			_dispatcherTimer.Interval = TimeSpan.FromMilliseconds(40);
			_dispatcherTimer.Tick += new EventHandler(CompositionTarget_Rendering);
			_dispatcherTimer.Start();
		}


		/// <summary>
		/// Composition pass: swap buffers, advance the playheads, refresh source thumbnails and
		/// dialog previews, merge the Record and Edit layers, then release this tick's front
		/// frames. A frame taken from the front buffers is valid only until ClearBitmaps runs at
		/// the end.
		/// </summary>
		private void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			SwapBitmaps();

			Document doc = DocumentManager.GetDocument(docid);

			long nowStopPos = _stopWatch.ElapsedTicks;

			Sequence sequence = doc.Sequence;

			FrameData updatingBitmap = null;

			if (_isPreviewing)
			{
				// Playhead = start position + elapsed seconds. Example: started at 3.0 s with 2 ×
				// Frequency ticks elapsed gives 5.0 s.
				double pos = _previewStartPos + (nowStopPos - _previewStartTick) / (double)Stopwatch.Frequency;
                
                _previewEndTime = GetPreviewEndTime();
				if (pos > _previewEndTime)
				{
					// When looping, preview restarts from _previewBeginTime and this tick returns
					// early, so it composes nothing.
					if (_isLoop)
					{
						UpdateWhiteCurrentTime(_previewBeginTime);
						StartPlay(_previewBeginTime, ViewType.Edit,true);
						return;
					}
					else
					{
						pos = _previewEndTime;
						StopPlay(ViewType.Edit);
					}
				}
				UpdateWhiteCurrentTime(pos);
			}

			if (_isRecording)
			{
				// During recording, the red playhead follows wall-clock time, and
				// UpdateCurrentTime stretches the growing clips to it.
				double pos = _recordStartPos + (nowStopPos - _recordStartTick) / (double)Stopwatch.Frequency;
				UpdateCurrentTime(pos);
			}


			double whiteTime;double redTime;
			bool bIsMulti = MainWindow._mainWindow.isMulti;

            whiteTime = Ruler._rulerThis.WhiteCurrentValue;
            redTime = Ruler._rulerThis.CurrentValue;

			if (!IsRecordView && IsRecording)
			{
				TimelineControl._timeLineControl.UpdateCutButton(sequence, whiteTime);
			}

			// Refreshes the thumbnail of each library source item. The loop stops at the first
			// black or blank item, and a track that cannot be found ends the whole tick.
			foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
			{
				updatingBitmap = null;
				SourceItem sourceItem = child as SourceItem;
				if (sourceItem.IsBlackItem || sourceItem.IsBlankItem)
				{
					break;
				}

                ulong trackId = sourceItem.TrackId;
				Track updatingTrack = sequence.GetTrack(trackId);
				if (updatingTrack == null) return;

				double time = IsRecordView ? TimelineControl._timeLineControl.RulerSlider.CurrentValue : TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue;
				// In Edit view a source shows the preview player's frame when the track covers the
				// white playhead, and an empty note when it does not.
				if (!IsRecordView)
				{
					if (!updatingTrack.IfTrackCoverTime(time, true, true, true))
					{
						sourceItem.EmptyNoteVisable(true);
						SetVisibility(sourceItem.ThumbImage, Visibility.Collapsed);
					}
					else if (_previewPlayerBitmaps.ContainsKey(trackId))
					{
						updatingBitmap = _previewPlayerBitmaps[trackId];
					}
				}
				else
				{
					// In Record view, file and picture tracks show the record player's frame when
					// they cover the red playhead.
					if (updatingTrack.Type == Track.TrackType.Video || updatingTrack.Type == Track.TrackType.Picture)
					{
						if (!updatingTrack.IfTrackCoverTime(time, true, true, true))
						{
							sourceItem.EmptyNoteVisable(true);
							SetVisibility(sourceItem.ThumbImage, Visibility.Collapsed);
						}
						else
						{
							if (_recordPlayerBitmaps.ContainsKey(trackId))
							{
								updatingBitmap = _recordPlayerBitmaps[trackId];
							}
						}
					}
					else
					{
						// A live track shows the played-back recording when it covers the time and
						// is not capturing (or its camera has stopped). A stopped camera outside
						// that range hides its thumbnail, and otherwise the live device frame is
						// used.
						if (updatingTrack.IfTrackCoverTime(time, true, true, true) && (!_isRecording || updatingTrack.IsCameraStopped))
						{
							if (_recordPlayerBitmaps.ContainsKey(trackId))
								updatingBitmap = _recordPlayerBitmaps[trackId];
						}
						else if (updatingTrack.IsCameraStopped)
						{
							SetVisibility(sourceItem.ThumbImage, Visibility.Collapsed);
						}
						else
						{
							updatingBitmap = GetCameraBitmap(sourceItem.VideoInfo.ID, sourceItem.TrackId);
						}
					}
				}

				if (null == updatingBitmap)
				{
					continue;
				}

				sourceItem.EmptyNoteVisable(false);
				sourceItem.UpdateIopBitmap(updatingBitmap);

				SetVisibility(sourceItem.ThumbImage, Visibility.Visible);
			}

			// The title preview reads track id 0. In Record view it shows the frame of the main
			// track's selected camera; otherwise it shows the preview player's frame.
			if (_isTitlePreviewing)
			{
				updatingBitmap = null;
				ulong trackId = 0;
				Track titleTrack = sequence.GetTrack(trackId);
                double time = (IsRecordView && !bIsMulti) ? redTime : whiteTime;

				Clip clip = titleTrack == null ? null : titleTrack.GetClipAt(time, true, true);

				Track mainTrack = DocumentManager.GetDocument(DocId).Sequence.GetTrack(0);
				if (clip != null)
				{
					if (IsRecordView && _recordPlayerBitmaps.ContainsKey(mainTrack.SelectCameraTrackId))
					{
						updatingBitmap = _recordPlayerBitmaps[mainTrack.SelectCameraTrackId];
						TitleViewControl._titleViewControls.Last().UpdatePreview(updatingBitmap);
					}
					else if (_previewPlayerBitmaps.ContainsKey(trackId))
					{
						updatingBitmap = _previewPlayerBitmaps[trackId];
						TitleViewControl._titleViewControls.Last().UpdatePreview(updatingBitmap);
					}
				}
			}

			// While the chroma key dialog is open it receives the selected track's live frame on
			// every tick.
			if (_isChromaKeyShow)
			{
				updatingBitmap = null;
				Track updatingTrack = sequence.GetTrack(_chromaKeySelectID);
				updatingBitmap = GetCameraBitmap(updatingTrack.VideoInfo.Id, updatingTrack.Id);

				CameraSettings_ChromaKeyFrame._cameraSettings_ChromaKey.UpdatePreview(updatingBitmap);
			}

			// The adjust window is updated only when the camera frame has already been fetched
			// earlier in this tick.
			if (_isAdjustWindowShow)
			{
				updatingBitmap = null;
				if (_cameraBitmaps.ContainsKey(_adjustWindowID))
				{
					updatingBitmap = _cameraBitmaps[_adjustWindowID];

					AdjustWindow._adjustWindow.UpdatePreview(updatingBitmap);
				}
			}
			#region RecordView
			// Record composition, also run in multi-screen mode. Each camera's frame is chosen at
			// the red playhead, queued with its layer, and merged onto the main camera when
			// something changed.
			if (IsRecordView || MainWindow._mainWindow.isMulti)
			{
				int firstLayer = 0;

				// Single-screen Record view uses this control's cameras; otherwise the stage
				// control's cameras are used. Both lists must hold at least one camera.
				List<PreviewCamera> cams = ((IsRecordView && !MainWindow._mainWindow.isMulti) ? this.cameras : StagePreviewControl._stagePreviewControl.cameras);
				PreviewCamera mainCam = cams[0];

				_deliverFrames.Clear();

				bool needUpdateMainFrame = false;
				for (int index = 0; index < cams.Count; ++index)
				{
					PreviewCamera cam = cams[index];
					firstLayer = cam.Layer;

					updatingBitmap = null;
					ulong trackId = cam.TrackId;
					Track updatingTrack = sequence.GetTrack(trackId);
					if(updatingTrack == null) continue;

					// Clips whose end is still moving are included while recording or seeking.
					Clip clip = updatingTrack.GetClipAt(redTime,_isRecording||IsSeeking, true);
					// No clip at the red line: the track shows its selected camera instead, either
					// the live device, a file track's player frame or black, depending on that
					// source.
					if (clip == null)
					{
						Track selectTrack = sequence.GetTrack(updatingTrack.SelectCameraTrackId);
						if (selectTrack != null && selectTrack.IsCameraTrack() && !selectTrack.IsCameraStopped)
						{
							updatingBitmap = GetCameraBitmap(selectTrack.VideoInfo.Id, selectTrack.Id);
						}
						else if (selectTrack != null && (selectTrack.IsImageTrack() || selectTrack.IsVideoTrack()))
						{
							if (selectTrack.IfTrackCoverTime(redTime, true, true, true))
							{
								if (_recordPlayerBitmaps.ContainsKey(selectTrack.Id))
								{
									updatingBitmap = _recordPlayerBitmaps[selectTrack.Id];
								}
                                else if (cam.IsPIP && !cam.IsKeystroke && _recordMainFrames.ContainsKey(trackId))
								{
									cam.UpdateSourceArea(_recordMainFrames[trackId].GetWidth(), _recordMainFrames[trackId].GetHeight());
								}
							}
							else
							{
								needUpdateMainFrame = DisableCamera(cam,updatingTrack);
							}
						}
						else
						{
							// The black source or a stopped camera shows black. Any other source
							// is treated as blank.
							if (updatingTrack.SelectCameraTrackId == LibraryControl.BLACK_TRACK_ID || (selectTrack != null && selectTrack.IsCameraStopped))
							{
								BlackCamera(cam, updatingTrack);
							}
							else
							{
								needUpdateMainFrame = needUpdateMainFrame || !cam.IsBlank;
								cam.IsBlack = false;
								cam.IsBlank = true;
							}
							if (cam.IsPIP && !cam.IsKeystroke)
							{
								cam.ThumbVis = Visibility.Visible;
								cam.SourceThumbVis = Visibility.Collapsed;
							}
						}
					}
					else
					{
						// While the last clip is being sought, the latest record frame is kept as
						// a background and merged with a live foreground, the clip's own camera or
						// else the first camera track. With no camera track the foreground is an
						// empty FrameData.
						if (updatingTrack.IsSeekLastClip)
						{
							FrameData seekBackFrame = null;
							if (_recordPlayerBitmaps.ContainsKey(trackId))
							{
								// The previous copy is released before a new one is taken, so only
								// one background copy exists at a time.
								ReleaseSeekBackBitmap();
								_seekBackBitmap = new FrameData(_recordPlayerBitmaps[trackId]);
							}
							seekBackFrame = _seekBackBitmap;

							if (null != seekBackFrame)
							{
								FrameData seekBackForegroundFrame = null;
								if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || clip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)
								{
									if (null != GetCameraBitmap(clip.SourceTrack.VideoInfo.Id, clip.SourceTrack.Id))
									{
										seekBackForegroundFrame = _cameraBitmaps[clip.SourceTrack.Id];
									}
								}
								else {
									ulong trackCamId = LibraryControl._libraryControl.GetFirstCameraTrackId();
									if (trackCamId != ulong.MaxValue)
									{
										Track lastCamTrack = sequence.GetTrack(trackCamId);
										if (null != GetCameraBitmap(lastCamTrack.VideoInfo.Id, lastCamTrack.Id))
										{
											seekBackForegroundFrame = _cameraBitmaps[lastCamTrack.Id];
										}
									}
									else {
										seekBackForegroundFrame = new FrameData();
									}
								}

								if (null != seekBackFrame && null != seekBackForegroundFrame)
									updatingBitmap = CaptureManager.MergeSeekFrames(seekBackFrame, seekBackForegroundFrame);
							}
							if (cam.IsPIP && !cam.IsKeystroke)
							{
								cam.ThumbVis = Visibility.Visible;
								cam.SourceThumbVis = Visibility.Collapsed;
							}
						}
						else if (_isRecording && (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || clip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture))
						{
							// During recording, a live clip shows the device feed; once its camera
							// stops, it shows the recorded playback.
							if (clip.SourceTrack.IsCameraStopped)
							{
								if (_recordPlayerBitmaps.ContainsKey(clip.SourceTrack.Id))
									updatingBitmap = _recordPlayerBitmaps[clip.SourceTrack.Id];
                                else if (cam.IsPIP && !cam.IsKeystroke && _recordMainFrames.ContainsKey(trackId))
								{
									cam.UpdateSourceArea(_recordMainFrames[trackId].GetWidth(), _recordMainFrames[trackId].GetHeight());
								}
							}
							else
								updatingBitmap = GetCameraBitmap(clip.SourceTrack.VideoInfo.Id, clip.SourceTrack.Id);
						}
						else
						{
							// A clip whose source track does not cover the red line disables its
							// camera, black for MultiCam and blank otherwise.
							if (!updatingTrack.IsSeekTwoClip && clip.SourceTrack != null && !clip.SourceTrack.IfTrackCoverTime(redTime, true, true, true))
							{
								needUpdateMainFrame = DisableCamera(cam,updatingTrack);
							}
							else if (_recordPlayerBitmaps.ContainsKey(trackId))
							{
								updatingBitmap = _recordPlayerBitmaps[trackId];
							}
                            else if (cam.IsPIP && !cam.IsKeystroke && _recordMainFrames.ContainsKey(trackId))
							{
								cam.UpdateSourceArea(_recordMainFrames[trackId].GetWidth(), _recordMainFrames[trackId].GetHeight());
							}
						}
					}

					if (null == updatingBitmap)
					{
						continue;
					}

					// Queued frames carry the camera's layer, and PIP cameras resize their source
					// area to the frame's size.
					AddDeliverFrame(updatingBitmap, firstLayer, updatingTrack);
					if (cam.IsPIP && !cam.IsKeystroke)
						cam.UpdateSourceArea(updatingBitmap.width, updatingBitmap.height);

					cam.IsBlack = false;
					cam.IsBlank = false;
				}

				// Merge when any frame was queued, a camera changed state or the PIP set changed.
				// Merged record frames are also passed to the bridge.
				needUpdateMainFrame = needUpdateMainFrame || _deliverFrames.Count > 0 || _pipChanged;
				if (_pipChanged) RemoveUnusedFrame(_recordMainFrames, cams);
				if (needUpdateMainFrame) DeliverMainFrame(mainCam, true, _recordMainFrames, cams);
			}
			#endregion

			#region PreviewView
			// Edit composition, also run in multi-screen mode. It uses the white playhead and this
			// control's cameras, and passes merged frames to the bridge only in single-screen
			// mode.
			if (!IsRecordView || MainWindow._mainWindow.isMulti)
			{
				_deliverFrames.Clear();

				List<PreviewCamera> cams = cameras;
				PreviewCamera mainCam = cams[0];
				
				bool needUpdateMainFrame = false;
				for (int index = 0; index < cams.Count; ++index)
				{
					PreviewCamera cam = cams[index];
					updatingBitmap = null;
					ulong trackId = cam.TrackId;
					Track updatingTrack = sequence.GetTrack(trackId);
					if(updatingTrack == null) continue;

					Clip clip = updatingTrack.GetClipAt(whiteTime, true, true);
					if (clip == null)
					{
						needUpdateMainFrame = DisableCamera(cam,updatingTrack);
						continue;
					}

					// A clip whose source track has nothing at the white playhead shows the PIP
					// placeholder thumbnail instead of a frame.
					if (!updatingTrack.IsSeekTwoClip && clip.SourceTrack != null && !clip.SourceTrack.IfTrackCoverTime(whiteTime, true, true, true))
					{
						needUpdateMainFrame = DisableCamera(cam,updatingTrack);
						if (cam.IsPIP)
						{
							cam.ThumbVis = Visibility.Visible;
							cam.SourceThumbVis = Visibility.Collapsed;
						}
						continue;
					}
					else if (_previewPlayerBitmaps.ContainsKey(trackId))
					{
						updatingBitmap = _previewPlayerBitmaps[trackId];

						cam.IsBlack = false;
						cam.IsBlank = false;

						AddDeliverFrame(updatingBitmap, cam.Layer, updatingTrack);
					}
					else if (cam.IsPIP && !cam.IsKeystroke && _previewMainFrames.ContainsKey(trackId))
					{
						cam.UpdateSourceArea(_previewMainFrames[trackId].GetWidth(), _previewMainFrames[trackId].GetHeight());
					}
                    if (cam.IsPIP && !cam.IsKeystroke && updatingBitmap != null)
					{
						cam.UpdateSourceArea(updatingBitmap.width, updatingBitmap.height);
					}
				}

				needUpdateMainFrame = needUpdateMainFrame || _deliverFrames.Count > 0 || _pipChanged;
				if (_pipChanged) RemoveUnusedFrame(_previewMainFrames, cams);
				if (needUpdateMainFrame) DeliverMainFrame(mainCam, !MainWindow._mainWindow.isMulti, _previewMainFrames, cams);
			}
			#endregion
			// The PIP change has been handled by both passes. Releasing the front buffers here
			// keeps each delivered frame alive for exactly one tick.
			_pipChanged = false;
			ClearBitmaps();
			}

		/// <summary>
		/// Wraps a frame with its track id, layer and placement. Keystroke tracks always span the
		/// whole frame. BlackCamera queues a null frame this way.
		/// </summary>
		private void AddDeliverFrame(FrameData frame, int layer, Track track)
		{
			FrameInfo frameModel = new FrameInfo(frame);
			frameModel.id = track.Id;
			frameModel.layer = layer;
			PipPosition pipposition = track.PIPPosition;
			if (null != pipposition)
			{
				if (track.IsKeystrokeTrack())
				{
					frameModel.scale_width = 1.0;
					frameModel.scale_height = 1.0;
					frameModel.left = 0.0;
					frameModel.top = 0.0;
				}
				else
				{
					frameModel.scale_width = pipposition.PercentW;
					frameModel.scale_height = pipposition.PercentH;
					frameModel.left = pipposition.PercentX;
					frameModel.top = pipposition.PercentY;
				}
			}

			_deliverFrames.Add(frameModel);
		}

		/// <summary>
		/// Stores this tick's queued frames as the tracks' last frames, then adds the last frame of
		/// each visible camera that got nothing new, placed at the camera's current position.
		/// Frames are sorted by ascending layer before merging, and the result is shown on the main
		/// camera.
		/// </summary>
		private void DeliverMainFrame(PreviewCamera mainCam, bool addToBrigde, Dictionary<ulong, FrameInfo> lastFrames, List<PreviewCamera> cameras)
		{
			UpdateLastFrame(lastFrames);

			for (int index = 0; index < cameras.Count; ++index)
			{
				PreviewCamera cam = cameras[index];
				// Blank cameras are left out, so a track that went blank disappears from the
				// merged frame instead of freezing on its last image.
				if (!cam.IsBlank && !DeliverFramesContains(cam.TrackId) && lastFrames.ContainsKey(cam.TrackId))
				{
					FrameInfo last = lastFrames[cam.TrackId];
					if(cam.IsKeystroke) {
						last.scale_width = 1.0;
						last.scale_height = 1.0;
						last.left = 0.0;
						last.top = 0.0;
					}
					else {
						last.scale_width = cam.Position.PercentW;
						last.scale_height = cam.Position.PercentH;
						last.left = cam.Position.PercentX;
						last.top = cam.Position.PercentY;
					}
					_deliverFrames.Add(last);
				}
			}

			List<FrameInfo> frames = _deliverFrames.OrderBy(o => o.layer).ToList();
			FrameData mainFrame = CaptureManager.MergeFrames(frames);

			mainCam.UpdateIopBitmap(mainFrame);

			if(addToBrigde)
                CaptureManager.AddFrameDataToMCEBridge(mainFrame);
		}

		private bool DeliverFramesContains(ulong trackId)
		{
			for (int index = 0; index < _deliverFrames.Count; ++index)
			{
				if (_deliverFrames[index].id == trackId)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Each newly queued frame replaces the stored one for its track; the old one is released
		/// and the new one gets AddRef, so the stored copy outlives this tick's ClearBitmaps.
		/// </summary>
		private void UpdateLastFrame(Dictionary<ulong, FrameInfo> lastFrames)
		{
			for (int index = 0; index < _deliverFrames.Count; ++index)
			{
				FrameInfo frame = _deliverFrames[index];
				ulong id = frame.id;
				if (lastFrames.ContainsKey(id))
				{
					lastFrames[id].Release();
					lastFrames.Remove(id);
				}
				frame.AddRef();
				lastFrames[id] = frame;
			}
		}

		/// <summary>
		/// Iterates over a copy of the pairs, because removing from a Dictionary while enumerating
		/// it throws. Frames of tracks with no camera left are released and removed.
		/// </summary>
		private void RemoveUnusedFrame(Dictionary<ulong, FrameInfo> lastFrames, List<PreviewCamera> cameras)
		{
			var pairs = lastFrames.ToArray();
			foreach (var pair in pairs)
			{
				var id = pair.Key;
				if(!cameras.Exists(cam => cam.TrackId == id))
				{
					pair.Value.Release();
					lastFrames.Remove(pair.Key);
				}
			}
		}

        /// <summary>
        /// Releases every frame held by the stored maps and the frame buffers; DocId calls this
        /// when the document changes.
        /// </summary>
        private void RemoveAllFrames()
        {
            RemoveFrameInfo(_recordMainFrames);
            RemoveFrameInfo(_previewMainFrames);
            RemoveFrameData(_cameraBitmaps);
            RemoveFrameData(_previewPlayerBitmaps);
            RemoveFrameData(_previewPlayerBackBitmaps);
            RemoveFrameData(_recordPlayerBitmaps);
            RemoveFrameData(_recordPlayerBackBitmaps);
        }

        private void RemoveFrameInfo(Dictionary<ulong, FrameInfo> dic)
        {
            foreach (var pair in dic)
            {
                pair.Value.Release();
            }
            dic.Clear();
        }

        private void RemoveFrameData(ConcurrentDictionary<ulong, FrameData> dic)
        {
            foreach (var pair in dic)
            {
                pair.Value.Release();
            }
            dic.Clear();
        }

        /// <summary>
        /// Fetches a live device frame at most once per tick for a track. Later calls in the same
        /// tick return the cached frame, and ClearBitmaps releases it at the end of the tick.
        /// </summary>
        private FrameData GetCameraBitmap(string deviceId, ulong trackId)
		{
			FrameData updatingBitmap = null;
			if (_cameraBitmaps.ContainsKey(trackId))
			{
				updatingBitmap = _cameraBitmaps[trackId];
			}
			else
			{
				updatingBitmap = CaptureManager.GetFrameData(deviceId, (IntPtr)(long)trackId);
				if (null != updatingBitmap)
					_cameraBitmaps.TryAdd(trackId, updatingBitmap);
			}

			return updatingBitmap;
		}

		/// <summary>
		/// Marks the camera black and queues a null frame when it was not black yet or either
		/// stored-frame map lacks the track. Returns whether the merged frame must be rebuilt.
		/// </summary>
		private bool BlackCamera(PreviewCamera cam,Track track)
		{
			bool needUpdateMainFrame = false;
			if (!cam.IsBlack || !_recordMainFrames.ContainsKey(track.Id) || !_previewMainFrames.ContainsKey(track.Id))
			{
				cam.IsBlack = true;
				cam.IsBlank = false;

				AddDeliverFrame(null, cam.Layer,track);
				needUpdateMainFrame = true;
			}

			return needUpdateMainFrame;
		}

		/// <summary>
		/// Marks the camera blank without queuing a frame. Blank cameras are then left out by
		/// DeliverMainFrame.
		/// </summary>
		private bool BlankCamera(PreviewCamera cam,Track track)
		{
			bool needUpdateMainFrame = false;
			if (!cam.IsBlank || !_recordMainFrames.ContainsKey(track.Id) || !_previewMainFrames.ContainsKey(track.Id))
			{
				cam.IsBlack = false;
				cam.IsBlank = true;

				needUpdateMainFrame = true;
			}

			return needUpdateMainFrame;
		}

		/// <summary>
		/// MultiCam tracks turn black; other tracks turn blank and show their placeholder
		/// thumbnail.
		/// </summary>
		private bool DisableCamera(PreviewCamera cam, Track track)
		{
			if (track.Type == Track.TrackType.MultiCam) return BlackCamera(cam, track);

			bool needUpdateMainFrame = BlankCamera(cam, track);
			cam.ThumbVis = Visibility.Visible;
			cam.SourceThumbVis = Visibility.Collapsed;
			return needUpdateMainFrame;
		}

		/// <summary>
		/// Assigns only when the value differs.
		/// </summary>
		private void SetVisibility(FrameworkElement ele, Visibility visibility)
		{
			if (!ele.Visibility.Equals(visibility))
			{
				ele.Visibility = visibility;
			}
		}

		private void ClearBitmaps()
		{
			ClearBitmap(_cameraBitmaps);
			ClearBitmap(_recordPlayerBitmaps);
			ClearBitmap(_previewPlayerBitmaps);
		}

        public void ReleaseSeekBackBitmap()
        {
            if(_seekBackBitmap!=null)
            {
                _seekBackBitmap.Release();
                _seekBackBitmap = null;
            }
        }
        /// <summary>
        ///Clear Outdated Bitmaps
        /// </summary>
        /// <param name="bitmaps"></param>
        private void ClearBitmap(ConcurrentDictionary<ulong, FrameData> bitmaps)
		{
			foreach (var bitmap in bitmaps.Values)
            {
                bitmap.Release();
			}

			bitmaps.Clear();
		}

        #endregion

        #region Dialog Operation

        /// <summary>
        /// These four methods only set flags and ids; the timer reads them on its next tick.
        /// </summary>
        public void ChromaKeyShow(ulong trackId)
		{
			_isChromaKeyShow = true;
			_chromaKeySelectID = trackId;
		}

		public void ChromaKeyClose(ulong trackId)
		{
			_isChromaKeyShow = false;
			_chromaKeySelectID = trackId;
		}

		public void AdjustWindowShow(ulong trackId)
		{
			_isAdjustWindowShow = true;
			_adjustWindowID = trackId;
		}

		public void AdjustWindowClose(ulong trackId)
		{
			_isAdjustWindowShow = false;
			_adjustWindowID = trackId;
		}

		#endregion

		#region TimelineOperation
		/// <summary>
		/// Called each tick while recording. For each track, the first clip flagged
		/// ClipOutNeedUpdate gets ClipOut set to the current time, with MarkOut moved to match, and
		/// clips now overlapped after it are trimmed. A clip flagged ClipInNeedUpdate trims from
		/// itself once the time passes its ClipIn.
		/// </summary>
		private void UpdateCurrentTime(double currentTime)
		{
			Sequence sequence = DocumentManager.GetDocument(DocId).Sequence;
			SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
			int trackCount = sequence.GetTrackCount();
			for (int trackIndex = 0; trackIndex < trackCount; ++trackIndex)
			{
				Track track = sequence.GetTrack(trackIndex);
				for (int clipIndex = 0; clipIndex < track.GetClipCount(); ++clipIndex)
				{
					Clip clip = track.GetClip(clipIndex);
					if (clip.ClipOutNeedUpdate)
					{
						clip.ClipOut = currentTime;
						clip.MarkOut = clip.MarkIn + clip.ClipOut - clip.ClipIn;
						sequenceModel.TrackModels[trackIndex].ClipModels[clipIndex].Refresh(clip);

						UpdateClipsAfterRedLine(track, sequenceModel.TrackModels[trackIndex], currentTime, clipIndex + 1);
						break;
					}

					if (clip.ClipInNeedUpdate)
					{
						if (currentTime > clip.ClipIn)
						{
							UpdateClipsAfterRedLine(track, sequenceModel.TrackModels[trackIndex], currentTime, clipIndex);
						}

						break;
					}
				}
			}

			double rangeEnd = sequenceModel.RangeEnd;
			double visibleStartTime = sequenceModel.VisibleStartTime;
			double visibleTimespan = sequenceModel.VisibleTimespan;
			// When the playhead leaves the visible window while the ruler was still inside it, the
			// view recenters. Example: window 0..20 and time 21 give a start of 11.
			if (currentTime > visibleStartTime + visibleTimespan)
			{
				if (IsRecording && TimelineControl._timeLineControl.RulerSlider.CurrentValue <= visibleStartTime + visibleTimespan)
				{
					sequenceModel.VisibleStartTime = currentTime - visibleTimespan * 0.5;
				}
			}

			// The timeline range grows by one visible span once the playhead is within a span of
			// its end. Example: range 60, span 20, time 41 give 80.
			if (currentTime > rangeEnd  - visibleTimespan)
			{
				sequenceModel.RangeEnd += visibleTimespan;
			}
			TimelineControl._timeLineControl.RulerSlider.CurrentValue = currentTime;

			if (IsRecordView)
			{
				UpdateTimeCode(currentTime, false, true);
			}
		}

		/// <summary>
		/// Pushes the starts of the following clips forward to currentTime, so recording overwrites
		/// them. MarkIn is recomputed to keep MarkOut. Example: clip 10..15 with MarkOut 8 at time
		/// 12 becomes 12..15 with MarkIn 5. The loop moves on only while the clip just handled was
		/// used up.
		/// </summary>
		private void UpdateClipsAfterRedLine(Track track, TrackModel trackModel, double currentTime, int nextClipIndex)
		{
			if (nextClipIndex < track.GetClipCount())
			{
				int index = nextClipIndex;
				Clip currentClip = null;
				do
				{
					currentClip = track.GetClip(index);
					if (currentClip.ClipIn <= currentTime)
						currentClip.ClipIn = currentTime;
					else
					{
						break;
					}
					currentClip.MarkIn = currentClip.MarkOut - (currentClip.ClipOut - currentClip.ClipIn);
					if (currentClip.ClipIn >= currentClip.ClipOut)
					{
						// A used-up clip with a transition on its right gives that transition time
						// up to the clip's new end. When the transition is also used up, both are
						// removed, index + 1 first so that index stays valid.
						if (currentClip.RightTxClip != null)
						{
							TxClip txClip = currentClip.RightTxClip as TxClip;
							if (txClip.RightClip != null)
							{
								txClip.ClipOut -= (currentClip.ClipIn - txClip.ClipIn);
								txClip.MarkOut -= (currentClip.ClipIn - txClip.ClipIn);
								txClip.RightClip.MarkIn -=  (txClip.RightClip.ClipIn - txClip.ClipOut);
								txClip.RightClip.ClipIn = txClip.ClipOut;
							}
							currentClip.ClipOut = currentClip.ClipIn;
							currentClip.MarkOut = currentClip.MarkIn;

							txClip.MarkIn += (currentClip.ClipOut - txClip.ClipIn);
							txClip.ClipIn = currentClip.ClipOut;

							if (txClip.ClipIn >= txClip.ClipOut)
							{
								if (txClip.RightClip != null)
									txClip.RightClip.LeftTxClip = null;
								track.RemoveClip(index + 1, KeyStates.None, null, true);
								track.RemoveClip(index, KeyStates.None, null, true);

								trackModel.Refresh(track);
							}
							else
							{
								trackModel.Refresh(track);
								break;
							}
						}
						else
						{
							track.RemoveClip(index, KeyStates.None, null, true);
							trackModel.Refresh(track);
						}
					}
					++index;
				} while (currentClip.ClipIn >= currentClip.ClipOut && index < track.GetClipCount());

				// The model of the first clip handled is refreshed at the end, because its start
				// has moved.
				if (nextClipIndex < track.GetClipCount())
				{
					currentClip = track.GetClip(nextClipIndex);
					trackModel.ClipModels[nextClipIndex].Refresh(currentClip);
				}
			}
		}

		/// <summary>
		/// Moves the white playhead with the same recentering and range growth as
		/// UpdateCurrentTime, and updates the time code only in Edit view.
		/// </summary>
		private void UpdateWhiteCurrentTime(double time)
		{
			SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
			double rangeEnd = sequenceModel.RangeEnd;
			double visibleStartTime = sequenceModel.VisibleStartTime;
			double visibleTimespan = sequenceModel.VisibleTimespan;
			if (time > visibleStartTime + visibleTimespan)
			{
				if(IsPreviewing && TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue <= visibleStartTime + visibleTimespan)
				{
					sequenceModel.VisibleStartTime = time - visibleTimespan * 0.5;
				}
			}

			if (time > rangeEnd - visibleTimespan)
			{
				sequenceModel.RangeEnd += visibleTimespan;
			}
			TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue = time;
			if (!IsRecordView)
			{
				UpdateTimeCode(time, false, true);
			}
		}
		#endregion


		#region PIP Camera
		/// <summary>
		/// Removes the camera from the list and from the canvas, then sets _pipChanged so the next
		/// tick drops its stored frame and rebuilds the merged frame.
		/// </summary>
		public void RemovePipCamera(ulong trackId)
		{
			for (int index = 0; index < cameras.Count; ++index)
			{
				PreviewCamera camera = cameras[index];
				if (camera.TrackId == trackId)
				{
					cameras.RemoveAt(index);
					break;
				}
			}

			for (int i = 0; i < PreviewCanvas.Children.Count; ++i)
			{
				PreviewCamera camera = PreviewCanvas.Children[i] as PreviewCamera;
				if (camera != null && camera.TrackId == trackId)
				{
					Previewcanvas.Children.RemoveAt(i);
					break;
				}
			}
			_pipChanged = true;
		}
		#endregion

		/// <summary>
		/// The value passed to SetStartRecordButtonState becomes true, which enables the button,
		/// when any MultiCam or PIP track has no selected camera (ulong.MaxValue) or any camera or
		/// screen track exists.
		/// </summary>
		public void UpdateStartRecordButton()
		{
			Sequence trackDoc = DocumentManager.GetDocument(docid).Sequence;
			bool disable = false;
			for (int i = 0; i < trackDoc.GetTrackCount(); ++i)
			{
				if (trackDoc.GetTrack(i).Type == Track.TrackType.MultiCam || trackDoc.GetTrack(i).Type == Track.TrackType.PIP)
				{
					Track track = trackDoc.GetTrack(i);
					if (track.SelectCameraTrackId == ulong.MaxValue)
					{
						disable = true;
					}
				}
				else if (trackDoc.GetTrack(i).Type == Track.TrackType.Camera || trackDoc.GetTrack(i).Type == Track.TrackType.ScreenCapture)
				{
					disable = true;
				}
			}
			SetStartRecordButtonState(disable);
		}

		public bool GetStartRecordButtonState()
		{
			if (this.StartRecordingButton.IsEnabled)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// true enables the start button and both record toggles; false disables them and leaves
		/// Record view for Edit view. onlyChangeRecording is not read.
		/// </summary>
		public void SetStartRecordButtonState(bool state, bool onlyChangeRecording = false)
		{
			if (state)
			{
				this.StartRecordingButton.IsEnabled = true;
				if (!this.RecordToggleButton.IsEnabled)
				{
					this.RecordToggleButton.IsEnabled = true;
					StagePreviewControl._stagePreviewControl.RecordToggleButton.IsEnabled = true;
				}
			}
			else {
				this.StartRecordingButton.IsEnabled = false;
				this.RecordToggleButton.IsEnabled = false;
				StagePreviewControl._stagePreviewControl.RecordToggleButton.IsEnabled = false;
				if (IsRecordView)
				{
					SwitchView(ViewType.Edit);
				}
			}
		}


		private bool IsTrackSelectEmpty()
		{
			Sequence trackDoc = DocumentManager.GetDocument(DocId).Sequence;
			Track trackVideo = trackDoc.GetTrack(0);
			if (trackVideo.IsTrackSelectEmpty)
			{
				return true;
			}
			return false;
		}

		#region Preview or Record Operation

		/// <summary>
		/// Ignored in Record view while recording. A plain seek switches view, stops playback,
		/// opens the seek, updates the enabled audio clips and seeks, all in one call. A continuous
		/// seek does those steps in phases, and callers must send Begin before Seek and End.
		/// </summary>
		public void Seek(double pos, ViewType viewType, bool continuous = false, SeekPhase phase = SeekPhase.None, bool bEnableScrubbing = false)
		{
			if (viewType == ViewType.Record && IsRecording) return;

			bool preview = viewType == ViewType.Edit;
			List<MccTrack> audioDoc = null;

			// The scrubbing audio document is built only when scrubbing is asked for, no recording
			// is running and the project setting allows it.
			if (bEnableScrubbing && !IsRecording)
			{
				if (CaptureManager.GetProjectSetting().enableAudioScrubbing)
					audioDoc = GetAudioDocument(false);
			}

			if (!continuous)
			{
				SwitchView(viewType); 

				StopPlay(viewType);

				CaptureManager.SeekBegin(preview, true, audioDoc);
				CaptureManager.UpdateAudioClips(GetAudioClip());
                CaptureManager.Seek(pos, preview);
			}
			else
			{
				switch (phase)
				{
					case SeekPhase.Begin:
						{
							SwitchView(viewType); StopPlay(viewType);
							CaptureManager.SeekBegin(preview, false, audioDoc);
							CaptureManager.UpdateAudioClips(GetAudioClip());
						}
						break;
					case SeekPhase.Seek:
						CaptureManager.Seek(pos, preview);
						break;
					case SeekPhase.End:
						CaptureManager.SeekEnd(preview);
						break;
					case SeekPhase.None:
						break;
					default:
						break;
				}
			}
		}

		private void WaitCursor()
		{
			Mouse.OverrideCursor = Cursors.Wait;
			MainWindow._mainWindow.TransparentBackground.Visibility = Visibility.Visible;
		}

		private void NormalCursor()
		{
			Mouse.OverrideCursor = null;
			MainWindow._mainWindow.TransparentBackground.Visibility = Visibility.Collapsed;
		}

		private void DisableButtonsBeforePlayback()
		{
			_exportButtonStateBack = ExportButton.IsEnabled;
			ExportButton.IsEnabled = false;
		}

		/// <summary>
		/// The export button comes back enabled only if track 0 has clips, whatever its state was
		/// before playback.
		/// </summary>
		private void RecoverButtonsAfterPlayback()
		{
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			if (sequence.GetTrack(0).GetClipCount() > 0)
			{
				_exportButtonStateBack = true;
			}
			else
			{
				_exportButtonStateBack = false;
			}
			ExportButton.IsEnabled = _exportButtonStateBack;
		}


		/// <summary>
		/// async void: the call returns at the first await. Preview refuses to start past the
		/// project end; after that the end is fixed at one day. Edit playback gets an audio
		/// document listing every clip while the enabled list stays filtered. IsPreviewing and the
		/// start tick are set only after CaptureManager.StartPlay returns.
		/// </summary>
		private async void StartPlay(double pos, ViewType viewType, bool bPlayAudio = true)
		{
			SwitchView(viewType);

			StopPlay(viewType);
			bool isPreview = viewType == ViewType.Edit;
			double endPos = GetSourceEndTime(docid);
			if (isPreview && pos > endPos)
				return;

			WaitCursor();
			endPos = 86400.0;
			if (viewType == ViewType.Edit && !_isRecording && bPlayAudio)
			{
				_getAllAudioClip = true;
				List<MccTrack> audioDoc = GetAudioDocument(false);
				_getAllAudioClip = false;
				await StartPlayAsync(audioDoc, GetAudioClip(), pos, endPos, isPreview);
			}
			else
			{
				await StartPlayAsync(null, null, pos, endPos, isPreview);
			}

			if (isPreview)
			{
				DisableButtonsBeforePlayback();
				IsPreviewing = true;
				_previewStartPos = pos;
				_previewStartTick = _stopWatch.ElapsedTicks;
			}
			NormalCursor();
		}

		/// <summary>
		/// Runs CaptureManager.StartPlay on the thread pool so the UI thread stays free; the await
		/// in StartPlay then resumes on the dispatcher.
		/// </summary>
		private async Task StartPlayAsync(List<MccTrack> mccTracks, List<ulong> enableClips, double ds, double de, bool bp)
		{
			await Task.Run(() =>
			{
				CaptureManager.StartPlay(mccTracks, enableClips, ds, de, bp);
			});
		}

		/// <summary>
		/// Stopping Edit view also restores the export button if preview was running, and clears
		/// IsPreviewing before CaptureManager.StopPlay.
		/// </summary>
		public void StopPlay(ViewType viewType)
		{
			bool preview = viewType == ViewType.Edit;
			if (preview)
			{
				if (IsPreviewing)
				{
					RecoverButtonsAfterPlayback();
				}
				IsPreviewing = false;
			}

			CaptureManager.StopPlay(preview);
		}
		#endregion
		#region Record Work

		/// <summary>
		/// Recording store folder: projectPath\ApplicationsName, with any trailing separator
		/// removed first.
		/// </summary>
		private static string GetStoreFolder()
		{
			string folder = CaptureManager.GetProjectSetting().projectPath;
			folder = folder.TrimEnd(Path.DirectorySeparatorChar);
			return folder + @"\" + ConfigureUtils.ApplicationsName;
		}

		/// <summary>
		/// Creates Records\&lt;current time&gt; under the store folder and sends both video and
		/// audio recordings there. The time uses dots instead of colons, which Windows paths do not
		/// allow.
		/// </summary>
		private bool SetRecordFolder()
		{
			string currRecordFolder = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");
			string vstoreFolder = GetStoreFolder() + @"\Records\" + currRecordFolder + @"\";

			if (!CreateDirectory(vstoreFolder)) return false;

			CaptureManager.SetVideoStoreFolder(vstoreFolder);
			CaptureManager.SetAudioStoreFolder(vstoreFolder);

			return true;
		}

        /// <summary>
        /// Appends "(n)" before the extension until the name is free. Example: "mic.wav" taken
        /// gives "mic(1).wav".
        /// </summary>
        public static string GetValidFileName(string fileName, string ext)
        {
            string name = fileName + ext;
            if (!File.Exists(name)) return name;

            int index = 0;
            do
            {
                ++index;
                name = fileName + "(" + index + ")" + ext;
            } while (File.Exists(name));

            return name;
        }

        /// <summary>
        /// Starts recording. It subscribes the disk check to every rendered frame and starts each
        /// source item with one shared tick count. Main tracks whose selected source is black get a
        /// growing Color clip at the red line, and keystroke tracks with capture on get a growing
        /// Keystroke clip; a clip already at that time is split so the new clip replaces it from
        /// there on.
        /// </summary>
        private void StartRecord()
		{
			_isLowDiskSpaceNotified = false;
			CompositionTarget.Rendering += new EventHandler(CheckDiskSpace_Tick);
			UInt64 count = GetTimerTickCount();
			foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
			{
				SourceItem window = child as SourceItem;
				if (window.IsBlackItem || window.IsBlankItem)
				{
				}
				else window.StartRecord(count);
			}



            TimelineControl._timeLineControl.IsRecording = true;
            TimelineControl._timeLineControl.UpdateEditButtonState();
            MainWindow._mainWindow.UpdateUndoRedoButtonState();
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			double currentTime = TimelineControl._timeLineControl.RulerSlider.CurrentValue;
			SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;

			for (int ii = 0; ii < sequence.GetTrackCount(); ++ii)
			{
				Track track = sequence.GetTrack(ii);
				if (track.IsMainTrack())
				{
					if (track.SelectCameraTrackId == LibraryControl.BLACK_TRACK_ID)
					{
						Clip.ClipType eClipType = track.SelectCameraTrackId == LibraryControl.BLACK_TRACK_ID ? MultiCamCaptureEditor.Clip.ClipType.Color : MultiCamCaptureEditor.Clip.ClipType.Copy;

						ulong trackId = track.Id;
						Track sourceTrack = track;
						if (trackId != ulong.MaxValue)
						{
							int trackIndex = sequence.GetTrackIndex(trackId);

							Clip col = DocumentActions.AddClip(DocId, trackId, currentTime, 0, 0, eClipType, null);
							col.ClipOutNeedUpdate = true;
							col.SourceTrack = sourceTrack;
							col.IsRecording = true;

							// The clip under the red line is split at that time, so the recording
							// covers it from the playhead on.
							Clip cl = sourceTrack.GetClipAt(currentTime,false,true);
							if (cl != null)
							{
								TimelineControl._timeLineControl.SplitClip(DocId, sourceTrack.Id, cl, currentTime);
							}
							sequenceModel.TrackModels[trackIndex].Refresh(sourceTrack);
						}

					}
				}

				if (track.IsKeystrokeTrack() && track.KeystrokeEnable)
				{
					Clip.ClipType eClipType = MultiCamCaptureEditor.Clip.ClipType.Keystroke;
					
					ulong trackId = track.Id;
					Track sourceTrack = track;
					if (trackId != ulong.MaxValue)
					{
						int trackindex = sequence.GetTrackIndex(trackId);

						Clip col = DocumentActions.AddClip(DocId, trackId, currentTime, 0, 0, eClipType, null);
						col.ClipOutNeedUpdate = true;
						col.SourceTrack = sourceTrack;
						col.IsRecording = true;

						Clip cl = sourceTrack.GetClipAt(currentTime, false, true);
						if (cl != null)
						{
							TimelineControl._timeLineControl.SplitClip(DocId, sourceTrack.Id, cl, currentTime);
						}
						sequenceModel.TrackModels[trackindex].Refresh(sourceTrack);
					}
				}
			}
			for (int i = 0; i < sequence.GetTrackCount(); ++i)
			{
				Clip clip = null;
				MCCFileRecord record = null;

				Track track = sequence.GetTrack(i);
				// Each microphone track records to its own WAV named after the track, with _n from
				// the second recording on. Example: track "Mic" with RecordCount 2 gives
				// Mic_2.wav, or Mic_2(1).wav if that file exists.
				if (track.Type == Track.TrackType.Microphone)
				{
					string strFolder = CaptureManager.GetAudioStoreFolder();

					string trackName = track.Name;

					string cleanedDisplayName = trackName + (track.RecordCount > 0u ? ("_" + track.RecordCount):"");
					track.RecordCount++;

					string fileName = GetValidFileName(strFolder + cleanedDisplayName, ".wav");

					cleanedDisplayName = Path.GetFileNameWithoutExtension(fileName);

					record = new MCCFileRecord(Guid.NewGuid());
					record.SetFullFileName(fileName);
					record.SetDisplayName(cleanedDisplayName + ".wav");
					int dummy = -1;
					DBManager.AddRecord(ref record, ref dummy);
					// The audio clip starts at the red line with zero length and grows each tick
					// through ClipOutNeedUpdate.
					clip = DocumentActions.AddClip(DocId, track.Id, currentTime, 0, 0, MultiCamCaptureEditor.Clip.ClipType.Audio, record);
					clip.ClipOutNeedUpdate = true;
					clip.IsRecording = true;

					Clip cl = track.GetClipAt(currentTime, false, true);
					if (cl != null)
					{
						TimelineControl._timeLineControl.SplitClip(DocId, track.Id, cl, currentTime);
					}
					sequenceModel.TrackModels[sequence.GetTrackIndex(track.Id)].Refresh(track);
					CaptureManager.StartRecord(null, track.AudioInfo.Id, count, cleanedDisplayName, WAVE_FORMAT);
				}
			}
		}

		/// <summary>
		/// Stops recording. A WarningDialog is passed in when the stop comes from the low-disk
		/// check; otherwise a waiting dialog is shown. The new handler instance unsubscribes the
		/// disk check, because delegates to the same method on the same object compare equal.
		/// </summary>
		public void StopRecord(WarningDialog dialog)
		{
			CompositionTarget.Rendering -= new EventHandler(CheckDiskSpace_Tick);

			foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
			{
				SourceItem window = child as SourceItem;
				if (window.IsBlackItem || window.IsBlankItem)
				{
				}
				else window.StopRecord();
			}

			StopRecordParam param = new StopRecordParam();
			param.IsNormal = dialog == null;

			WaitingDialog waitingDialog = null;
			if (param.IsNormal)
			{
				waitingDialog = new WaitingDialog();
				waitingDialog.Text = StringTranslator.GetString("Record_Wait_To_Stop");
				param.Dialog = waitingDialog;
			}
			else
			{
				param.Dialog = dialog;
			}

			// CaptureManager.StopAllRecord runs on a worker thread; the UI thread then blocks in
			// ShowDialog until the worker's dispatched action closes that dialog.
			Thread t = new Thread(new ParameterizedThreadStart(WaitStopRecordFun));
			t.Start(param);

			System.Threading.Thread.Sleep(500);
			MainWindow._mainWindow.TransparentBackground.Visibility = Visibility.Visible;
			if (param.IsNormal)
			{
				waitingDialog.ShowDialog();
			}
		}

		/// <summary>
		/// Worker body: stops every recording with one tick count, then queues clip finalisation,
		/// track refresh, dialog handling and button restore on the dispatcher. The queued action
		/// runs inside the waiting dialog's modal loop and closes it.
		/// </summary>
		private void WaitStopRecordFun(object obj)
		{
			UInt64 count = GetTimerTickCount();
			CaptureManager.StopAllRecord(count);

			StopRecordParam param = obj as StopRecordParam;
			
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
			{
				UpdateRecordClip();
				UpdateAllTrack();
				TimelineControl._timeLineControl.RefreshPipClip();

				if (param.IsNormal)
				{
					WaitingDialog d = param.Dialog as WaitingDialog;
					d.Close();
				}
				else
				{
					WarningDialog d = param.Dialog as WarningDialog;
					d.ShowDialog();
				}

				EnableButtons();

				MainWindow._mainWindow.TransparentBackground.Visibility = Visibility.Collapsed;
			}));
		}

		/// <summary>
		/// Finalises clips that were recording. Camera and screen files get thumbnail, duration,
		/// frame rate, pixel aspect and size, and clips marked NeedAdjustLength are resized to the
		/// real file duration. Temporary decoders are released and the ".meta" file next to each
		/// temp file is deleted, for example x\cam1.ts gives x\cam1.meta.
		/// </summary>
		private void UpdateRecordClip()
		{
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
			int trackCount = sequence.GetTrackCount();
			for (int trackIndex = 0; trackIndex < trackCount; ++trackIndex)
			{
				Track track = sequence.GetTrack(trackIndex);
				for (int clipIndex = 0; clipIndex < track.GetClipCount(); ++clipIndex)
				{
					Clip clip = track.GetClip(clipIndex);

					if (clip.IsRecording && clip.Source != null)
					{
						clip.IsRecording = false;

						MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
						if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || clip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture)
						{
							MediaFileInfo info = CaptureManager.GetMediaFileInfo(record.GetFullFileName(), MediaInfoFlag.Thumbnail);
							if (info != null)
							{
								System.Windows.Media.Imaging.BitmapSource thumb = DBImporter.CreateBitmapSource(info.thumbnail);
								record.SetFileThumbSource(thumb);
								record.SetDuration(info.duration);
								record.FrameRate = info.framerate;
                                record.PixelX = info.pixelAspectW;
                                record.PixelY = info.pixelAspectH;
                                record.Width = info.width;
                                record.Height = info.height;
                                if (clip.NeedAdjustLength)
								{
									clip.ClipOut = clip.ClipIn + info.duration;
									clip.MarkOut = clip.MarkIn + info.duration;
								}
							}
						}
						else if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Audio)
						{
							MediaFileInfo info = CaptureManager.GetMediaFileInfo(record.GetFullFileName(), MediaInfoFlag.Duration);
							if (info != null)
							{
								System.Windows.Media.Imaging.BitmapSource thumb = DBImporter.CreateBitmapSource(info.thumbnail);
								record.SetFileThumbSource(thumb);
								record.SetDuration(info.duration);
							}
						}
						string tmpFile = record.GetTmpFilePath();
						if (tmpFile != null)
						{
							CaptureManager.ReleaseDecoder(tmpFile, track.Id);
							string metaFile = tmpFile.Substring(0, tmpFile.LastIndexOf('.')) + ".meta";
							DeleteTmpFile(metaFile);
						}

						sequenceModel.TrackModels[trackIndex].ClipModels[clipIndex].Refresh(clip);
					}
					else
					{
						// Clips without a source only lose their recording flag; keystroke clips
						// also fix MaxMarkOut at their final MarkOut.
						clip.IsRecording = false;
						if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Keystroke)
						{
							(clip as KeystrokeClip).MaxMarkOut = clip.MarkOut;
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Decides whether a clip's audio is used. Main-track clips are refused when the source
		/// clip at their ClipIn is video, camera or screen with a nonzero AudioSyncId, and
		/// otherwise follow Auto. On audio and video tracks, open sound during playback accepts the
		/// clip, except video clips with AudioSyncId; otherwise only clips picked by hand are
		/// accepted.
		/// </summary>
		private bool IsValidAudioClip(Track track, Clip clip,bool isExport)
		{
			if(_getAllAudioClip) return true;

			if (track.IsMainTrack())
			{
				Track sourceTrack = clip.SourceTrack;
				if (sourceTrack != null)
				{
					int index = sourceTrack.GetClipIndexAt(clip.ClipIn, false);
					if(index != -1)
					{
						Clip inSourceClip = sourceTrack.GetClip(index);
						if (inSourceClip.AudioSyncId != 0 && (inSourceClip.Type == MultiCamCaptureEditor.Clip.ClipType.Video || inSourceClip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || inSourceClip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture))
						{
							return false;
						}
					}
				}
				return _audioAuto;
			}
			else
			{
				if (track.IsAudioTrack() || track.IsVideoTrack())
				{
					if (!isExport && track.SoundOpen)
					{
						if(clip.AudioSyncId != 0 && track.IsVideoTrack()) {
							return false;
						}
						return true;
					}

					MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
					string filename = record.GetFullFileName();
					AudioSelectItem item;
					item.FileName = filename;
					item.ClipId = clip.Id;
					item.Update = false;
					// The lookup item has Update false, so it matches only selections stored with
					// Update false.
					if (_selectedAudioSource.Contains(item))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Converts one track's audio. A transition with both neighbours gives the left clip its
		/// first half and the right clip its second half: a 2 s transition from 10 gives the left
		/// clip 10..11 and the right clip 11..12. With one neighbour that clip covers the whole
		/// transition. The loop stops at the first clip that is seeking.
		/// </summary>
		private MccTrack ConvertAudioTrack(Track tk, bool isExport, bool isIndex = false)
		{
			MccTrack mccTrack = new MccTrack();
			List<MccClip> mccClips = new List<MccClip>();
			mccTrack.Clips = mccClips;

			for (int index = 0; index < tk.GetClipCount(); ++index)
			{
				Clip clip = tk.GetClip(index);

				if (clip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
				{
					if ((clip as TxClip).LeftClip != null && (clip as TxClip).RightClip != null)
					{
						Clip leftClip = (clip as TxClip).LeftClip;
						if (AddAudioClip(mccClips, tk, leftClip, isExport, clip.ClipIn, leftClip.MarkIn + clip.ClipIn - leftClip.ClipIn, ((clip.MarkOut - clip.MarkIn) * 0.5), isIndex)) break;

						Clip rightClip = (clip as TxClip).RightClip;
						if (AddAudioClip(mccClips, tk, rightClip, isExport, clip.ClipIn + ((clip.MarkOut - clip.MarkIn) * 0.5), rightClip.MarkIn - (rightClip.ClipIn - clip.ClipIn) * 0.5, (clip.MarkOut - clip.MarkIn) * 0.5, isIndex)) break;
						
					}
					else if ((clip as TxClip).LeftClip != null)
					{
						Clip leftClip = (clip as TxClip).LeftClip;
						if (AddAudioClip(mccClips, tk, leftClip, isExport, clip.ClipIn, leftClip.MarkIn + clip.ClipIn - leftClip.ClipIn, (clip.MarkOut - clip.MarkIn), isIndex)) break;

					}
					else
					{
						Clip rightClip = (clip as TxClip).RightClip;
						if (AddAudioClip(mccClips, tk, rightClip, isExport, clip.ClipIn, rightClip.MarkIn - (rightClip.ClipIn - clip.ClipIn), (clip.MarkOut - clip.MarkIn), isIndex)) break;
					}
					
				}
				else
				{
					if (AddAudioClip(mccClips, tk, clip, isExport, clip.ClipIn, clip.MarkIn, (clip.MarkOut - clip.MarkIn), isIndex)) break;
				}
			}

			return mccTrack;
		}

		/// <summary>
		/// A seeking clip plays from its source start: MarkIn 0, timeline start moved back by its
		/// MarkIn (clamped at 0), length one day, or 0 when its source track has no clip at its
		/// ClipIn. Example: ClipIn 5, MarkIn 2 give a start of 3. Earlier clips get zero duration
		/// so only this one sounds. Returns whether the clip was seeking.
		/// </summary>
		private bool AddAudioClip(List<MccClip> clips,Track tk,Clip clip,bool isExport,double ClipIn,double MarkIn,double duration, bool isIndex = false)
		{
			bool isSeeking = false;
			if (clip.ClipIsSeeking)
			{
				MarkIn = 0;
				ClipIn = Math.Max(0, (clip.ClipIn + MarkIn - clip.MarkIn));
				duration = MAX_CLIP_DURATION;

				if (clip.SourceTrack != null && clip.SourceTrack.GetClipAt(clip.ClipIn, false, true) == null)
					duration = 0;

				MccClip mccClip = ConvertAudioClip(tk, clip, isExport, ClipIn, MarkIn, duration, isIndex);
				if (mccClip != null)
				{
					for (int i = 0; i < clips.Count; ++i)
						clips[i].UDuration = 0.0;
					clips.Add(mccClip);
					isSeeking = true;
				}
			}
			else
			{
				MccClip mccClip = ConvertAudioClip(tk, clip, isExport, ClipIn, MarkIn, duration, isIndex);
				if (mccClip != null)
				{
					clips.Add(mccClip);
				}
			}
			return isSeeking;
		}

		/// <summary>
		/// With isIndex, it returns a timing-only clip with no file and no filtering, used for the
		/// export index track. Otherwise the clip needs a source and a video, camera, screen or
		/// audio type, and must pass IsValidAudioClip. Audio and microphone tracks send Audio;
		/// every other track sends Video.
		/// </summary>
		private MccClip ConvertAudioClip(Track tk, Clip clip, bool isExport, double ClipIn, double MarkIn, double duration, bool isIndex = false)
		{
			if (isIndex)
			{
				MccClip newClip = new MccClip();
				newClip.UTLStartPos = ClipIn;
				newClip.UStartPos = MarkIn;
				newClip.UDuration = duration;
				newClip.Type = MCCClipType.Audio;
				newClip.uID = clip.Id;
				return newClip;
			}
			else
			{
				if (clip.Source == null || (clip.Type != MultiCamCaptureEditor.Clip.ClipType.Video && clip.Type != MultiCamCaptureEditor.Clip.ClipType.Camera && clip.Type != MultiCamCaptureEditor.Clip.ClipType.ScreenCapture && clip.Type != MultiCamCaptureEditor.Clip.ClipType.Audio))
					return null;

				MCCClipType type = ((tk.Type == Track.TrackType.Audio || tk.Type == Track.TrackType.Microphone) ? MCCClipType.Audio : MCCClipType.Video);
				if (IsValidAudioClip(tk, clip, isExport))
				{
					MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
					string filename = record.GetFullFileName();

					MccClip mccClip = new MccClip();
					mccClip.UTLStartPos = ClipIn;
					mccClip.UStartPos = MarkIn;
					mccClip.UDuration = duration;
					mccClip.StrFileName = filename;
					mccClip.Type = type;
					mccClip.uID = clip.Id;
					return mccClip;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Export puts an index copy of track 0 first. Every track then adds one MccTrack, even
		/// when it yields no clips.
		/// </summary>
		private List<MccTrack> GetAudioDocument(bool isExport)
		{
			List<MccTrack> documents = new List<MccTrack>();
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			
			List<Track> tracks = new List<Track>();
			if (isExport)
			{
				Track track = sequence.GetTrack(0);
				documents.Add(ConvertAudioTrack(track, isExport,true));
			}

			for (int i = 0; i < sequence.GetTrackCount(); ++i)
			{
				Track track = sequence.GetTrack(i);

				documents.Add(ConvertAudioTrack(track, isExport));
			}

			return documents;
		}

		/// <summary>
		/// Ids of every clip whose audio is used in playback. CaptureManager receives this list as
		/// the set of enabled clips.
		/// </summary>
		private List<ulong> GetAudioClip()
		{
			List<ulong> enableClips = new List<ulong>();
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			for (int i = 0; i < sequence.GetTrackCount(); ++i)
			{
				Track track = sequence.GetTrack(i);
				for (int j = 0; j < track.GetClipCount(); ++j)
				{
					Clip clip = track.GetClip(j);
					if(IsValidAudioClip(track, clip, false))
						enableClips.Add(clip.Id);
				}
			}

			return enableClips;
		}

		public void UpdateAudioClip()
		{
			CaptureManager.UpdateAudioClips(GetAudioClip());
		}

		#region I/O Operation
		/// <summary>
		/// Skips null or empty names and ignores any error from the delete.
		/// </summary>
		public void DeleteTmpFile(string tmpFile)
		{
			if (tmpFile == null || tmpFile == string.Empty)
				return;
			if (File.Exists(tmpFile))
			{
				try
				{
					File.Delete(tmpFile);
				}
				catch
				{

				}
			}
		}
		#endregion

		/// <summary>
		/// Checks free space on the path's root, its first three characters such as "D:\". A path
		/// shorter than that, or a failed query, returns false without a message. Below the limit,
		/// it shows errorMsgFormat with the drive letter when one is given.
		/// </summary>
		public static bool CheckDiskSapce(string path, string errorMsgFormat = null)
		{
			if (path.Length < 3)
			{
				return false;
			}

			DiskSpace spaceInfo = new DiskSpace();
			if (false == CaptureManager.GetDiskSpace(path.Substring(0, 3), ref spaceInfo))
			{
                return false;
            }

            int limit = DISK_SAPCE_LOW_LIMIT_IN_MB;
			if ((long)spaceInfo.freeSpaceInMB < limit)
            {
                if (errorMsgFormat != null) WarningDialog.ShowMessage(string.Format(errorMsgFormat, path.Substring(0, 1)), MainWindow._mainWindow);
                return false;
            }
			return true;
		}

		public static bool CheckExportDiskSpace(string path)
		{
			string info = StringTranslator.GetString("Export_Not_Enough_Space_To_Start");
			return CheckDiskSapce(path, info);
		}

		/// <summary>
		/// true when the file does not exist or the user agrees to overwrite it.
		/// </summary>
		public static bool CheckFileExistence(string path)
		{
			return !File.Exists(path) || NomarlDialog.ShowMessage(StringTranslator.GetString("ExportFileExisited"),MainWindow._mainWindow);
		}

		/// <summary>
		/// Reads the directory's access rules, inherited ones included, keyed by SID. A rule counts
		/// only if it holds every bit of FileSystemRights.Write. Any deny rule, or no allow rule at
		/// all, shows the write-protected warning and returns false. The directory must already
		/// exist for GetAccessControl.
		/// </summary>
		public static bool HasWritePermissionOnDir(string path)
		{
			bool allow = false, deny = false;

			System.Security.AccessControl.DirectorySecurity dirAccess = new DirectoryInfo(path).GetAccessControl();
			if (dirAccess == null)
				return false;
			System.Security.AccessControl.AuthorizationRuleCollection securityRules = dirAccess.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
			if (securityRules == null)
				return false;

			foreach (System.Security.AccessControl.FileSystemAccessRule rule in securityRules)
			{
				if ((rule.FileSystemRights & System.Security.AccessControl.FileSystemRights.Write) != System.Security.AccessControl.FileSystemRights.Write)
					continue;

				if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
					allow = true;
				else if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Deny)
					deny = true;
			}

			if (deny || !allow)
			{
				WarningDialog.ShowMessage(StringTranslator.GetString("Record_Folder_Write_Protected"), MainWindow._mainWindow);
				return false;
			}

			return allow && !deny;

		}

		/// <summary>
		/// Project end = the largest ClipOut among the last clips of all tracks, 0 for an empty
		/// project. It assumes each track keeps its clips in time order.
		/// </summary>
		public static double GetSourceEndTime(int docId)
		{
			Sequence sequence = DocumentManager.GetDocument(docId).Sequence;
			double dEndPos = 0.0;
			for (int ii = 0; ii < sequence.GetTrackCount(); ++ii)
			{
				Track track = sequence.GetTrack(ii);
				int nClip = track.GetClipCount();
				if (nClip == 0)
					continue;

				Clip clip = track.GetClip(nClip - 1);
				dEndPos = Math.Max(dEndPos,clip.ClipOut);
			}
			return dEndPos;
		}

		/// <summary>
		/// Plays to the selected clip's end when playback was started on that clip, and to the
		/// project end otherwise.
		/// </summary>
		private double GetPreviewEndTime()
		{
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			return (null != sequence.ClipSeleted && !_loopProject) ?
				sequence.ClipSeleted.ClipOut :
				GetSourceEndTime(docid);
		}

		private void ClearUpdateFlag(Track track)
		{
			for (int ii = 0; ii < track.GetClipCount(); ++ii)
			{
				Clip clip = track.GetClip(ii);
				clip.ClipOutNeedUpdate = false;
			}
		}

		/// <summary>
		/// Does nothing while recording; afterwards it rebuilds the type-0 and PIP tracks from
		/// their source tracks.
		/// </summary>
		public void RefreshAllMainTrack()
		{
			if (IsRecording)
				return;

			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;

			for (int ii = 0; ii < sequence.GetTrackCount(); ++ii)
			{
				Track track = sequence.GetTrack(ii);
				if ((int)track.Type == 0 || track.Type == Track.TrackType.PIP)
				{
					RefreshMainTrack(track);
				}
			}
		}

		/// <summary>
		/// Rebuilds a main or PIP track from its source track. Empty clips are removed, and each
		/// video, camera, screen or picture clip is replaced by copies of the source clips it
		/// spans. Transitions are then relinked to neighbours whose times match exactly, and the
		/// rest are removed.
		/// </summary>
		public void RefreshMainTrack(Track mainTrack)
		{
			if (null == mainTrack) return;

			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			ulong mainTrackId = mainTrack.Id;

			List<Clip> addClips = new List<Clip>();
			{
				for (int i = 0; i < mainTrack.GetClipCount();)
				{
					Clip mainClip = mainTrack.GetClip(i);
					if (mainClip.Type == MultiCamCaptureEditor.Clip.ClipType.Empty)
					{
						mainTrack.RemoveClip(i, KeyStates.None, null, true);
					}
					else
					{
						double startTime = mainClip.ClipIn;
						double endTime = mainClip.ClipOut;
						double intervalPos = 0;
						double tempStart = 0;
						double tempDuration = 0;
						double markOut = 0;
						Clip curClip = null;
						Clip lastClip = null;
						MCCFileRecord record = null;
						if ((mainClip.Type == MultiCamCaptureEditor.Clip.ClipType.Video || mainClip.Type == MultiCamCaptureEditor.Clip.ClipType.Camera || mainClip.Type == MultiCamCaptureEditor.Clip.ClipType.ScreenCapture || mainClip.Type == MultiCamCaptureEditor.Clip.ClipType.Picture))
						{
							Track sourceTrack = mainClip.SourceTrack;
							int startIndex = sourceTrack.GetClipIndexAt(startTime);
							int endIndex = sourceTrack.GetClipIndexAt(endTime, true);
							int leftShift = sourceTrack.NextClipIndexFrom(startTime);
							int rightShift = sourceTrack.NextClipIndexFrom(endTime, true);
							rightShift = (rightShift == -1 ? sourceTrack.GetClipCount() - 1 : rightShift - 1);
							// First piece, from the source clip under the start. Example: main
							// 2..10 over source 0..5 with MarkIn 1 gives 2..5 with MarkIn 3 and
							// MarkOut 6. A zero-length piece is kept only when a transition hangs
							// on the right.
							if (startIndex != -1)
							{
								lastClip = sourceTrack.GetClip(startIndex);
								tempStart = startTime;
								tempDuration = Math.Min(lastClip.ClipOut, endTime);
								intervalPos = lastClip.MarkIn + (startTime - lastClip.ClipIn);
								markOut = intervalPos + (tempDuration - tempStart);
								record = DBManager.GetRecordFromGUID(lastClip.Source.RecordID);
								curClip = DocObjCreator.CreateClipFrom(record);
								curClip.ClipIn = tempStart;
								curClip.ClipOut = tempDuration;
								curClip.MarkIn = intervalPos;
								curClip.MarkOut = markOut;
								curClip.Type = lastClip.Type;
								curClip.SourceIndex = mainClip.SourceIndex;
								curClip.SourceClipId = lastClip.Id;
								curClip.SourceTrack = mainClip.SourceTrack;
								curClip.IsRecording = mainClip.IsRecording;
								curClip.RotateDegree = mainClip.RotateDegree;
								curClip.ClipSeekOnce = mainClip.ClipSeekOnce;
								if (tempDuration > tempStart || mainClip.RightTxClip != null)
								{
									addClips.Add(curClip);
								}
								leftShift++;
							}

							// Last piece, when it is a different source clip. Example: source
							// 8..12 with MarkOut 7 and end 10 gives 8..10 with MarkOut 5 and
							// MarkIn 3. A zero-length piece is kept only with a transition on the
							// left.
							if (endIndex != -1 && endIndex != startIndex)
							{
								lastClip = sourceTrack.GetClip(endIndex);
								tempStart = Math.Max(lastClip.ClipIn, startTime);
								markOut = lastClip.MarkOut - (lastClip.ClipOut - endTime);
								tempDuration = endTime;
								intervalPos = markOut - (tempDuration - tempStart);
								record = DBManager.GetRecordFromGUID(lastClip.Source.RecordID);
								curClip = DocObjCreator.CreateClipFrom(record);
								curClip.ClipIn = tempStart;
								curClip.ClipOut = tempDuration;
								curClip.MarkIn = intervalPos;
								curClip.MarkOut = markOut;
								curClip.Type = lastClip.Type;
								curClip.SourceIndex = mainClip.SourceIndex;
								curClip.SourceClipId = lastClip.Id;
								curClip.SourceTrack = mainClip.SourceTrack;
								curClip.IsRecording = mainClip.IsRecording;
								curClip.RotateDegree = mainClip.RotateDegree;
								curClip.ClipSeekOnce = mainClip.ClipSeekOnce;
								if (tempDuration > tempStart || mainClip.LeftTxClip != null)
								{
									addClips.Add(curClip);
								}
							}

							// Whole source clips between the first and last pieces, from leftShift
							// to rightShift, are copied unchanged; a missing right bound means up
							// to the last clip.
							for (int iii = leftShift; leftShift >= 0 && iii <= rightShift; ++iii)
							{
								lastClip = sourceTrack.GetClip(iii);
								Clip cl = new Clip(lastClip,false);
								cl.SourceClipId = lastClip.Id;
								cl.SourceTrack = mainClip.SourceTrack;
								cl.IsRecording = mainClip.IsRecording;
								cl.RotateDegree = mainClip.RotateDegree;

								cl.SourceIndex = mainClip.SourceIndex;
								cl.ClipSeekOnce = mainClip.ClipSeekOnce;

								addClips.Add(cl);
							}

							// The original clip is removed without moving i, so the next clip
							// slides into the same index; non-video clips move i forward instead.
							mainTrack.RemoveClip(i, KeyStates.None, null, false);
						}
						else
						{
							++i;
						}
					}
				}

				foreach (Clip clip in addClips)
				{
					mainTrack.AddClip(clip,true);
				}

				List<Clip> removeClips = new List<Clip>();

				for (int i = 0; i < mainTrack.GetClipCount(); ++i)
				{
					Clip mainClip = mainTrack.GetClip(i);
					if (mainClip.Type == MultiCamCaptureEditor.Clip.ClipType.Transition)
					{
						TxClip txClip = mainClip as TxClip;
						if (txClip.LeftClip != null)
						{
							if (i != 0)
							{
								Clip leftClip = mainTrack.GetClip(i - 1);
								// Times are compared as whole 100-ns units, seconds × 10^7, so 2.5
								// s becomes 25,000,000. Small floating-point differences do not
								// break a link.
								if ((ulong)(leftClip.ClipOut * 10000000.0) == (ulong)(txClip.ClipIn * 10000000.0))
								{
									txClip.LeftClip = leftClip;
									leftClip.RightTxClip = txClip;
								}
								else
								{
									removeClips.Add(mainClip);
									continue;
								}
							}
							else
							{
								removeClips.Add(mainClip);
								continue;
							}
						}
						if (txClip.RightClip != null)
						{
							if (i != mainTrack.GetClipCount() - 1)
							{
								Clip rightClip = mainTrack.GetClip(i + 1);
								if ((ulong)(rightClip.ClipIn * 10000000.0) == (ulong)(txClip.ClipOut * 10000000.0))
								{
									txClip.RightClip = rightClip;
									rightClip.LeftTxClip = txClip;
								}
								else
								{
									removeClips.Add(mainClip);
								}
							}
							else
							{
								removeClips.Add(mainClip);
							}
						}
						else
						{
							continue;
						}
					}
				}

				// A transition that lost a neighbour is cut from both sides before removal, so no
				// clip keeps a link to it.
				foreach (Clip clip in removeClips)
				{
					TxClip txClip = clip as TxClip;
					if(txClip.LeftClip != null)
					{
						txClip.LeftClip.RightTxClip = null;
					}
					if(txClip.RightClip != null)
					{
						txClip.RightClip.LeftTxClip = null;
					}
					mainTrack.RemoveClip(-1, KeyStates.None, clip, true);
				}
				
				SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
				int ii = sequence.GetTrackIndex(mainTrackId);
				sequenceModel.TrackModels[ii].Refresh(mainTrack);
			}
		}

		/// <summary>
		/// Runs when recording starts: export is blocked, every track is muted with its state
		/// saved, and mute-all, audio selection and cut are disabled.
		/// </summary>
		private void DisableButtons()
		{
			this._canExportButtonEnable = false;
			MuteAllSource();
			TimelineControl._timeLineControl.MuteAllToggleButton.IsEnabled = false;
			TimelineControl._timeLineControl.AudioSelectButton.IsEnabled = false;
			TimelineControl._timeLineControl.CutButton.IsEnabled = false;
		}

		/// <summary>
		/// Runs after recording stops: export is enabled if track 0 or the keystroke track has
		/// clips, and sound states and audio buttons are restored. It expects a keystroke track to
		/// exist.
		/// </summary>
		private void EnableButtons()
		{
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;

			Track track = sequence.GetTrack(0);
			Track keytrack = sequence.GetKeystrokeTrack();
			if (track.GetClipCount() > 0 || keytrack.GetClipCount() > 0)
			{
				this.ExportButton.IsEnabled = true;
			}
			this._canExportButtonEnable = true;

			RecoverAudioSwitch();
			TimelineControl._timeLineControl.MuteAllToggleButton.IsEnabled = true;
			TimelineControl._timeLineControl.AudioSelectButton.IsEnabled = true;
			TimelineControl._timeLineControl.UpdateEditButtonState();
		}

		/// <summary>
		/// Saves each track's sound state, then mutes it and locks its sound button, refreshing
		/// each track head.
		/// </summary>
		private void MuteAllSource()
		{
			_audioSwitchMap.Clear();
			SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			for (int i = 0; i < sequence.GetTrackCount(); ++i)
			{
				Track track = sequence.GetTrack(i);
				_audioSwitchMap[track.Id] = track.SoundOpen;
				track.SoundOpen = false;
				track.SoundButtonEnable = false;
				sequenceModel.TrackHeadModels[i].Refresh(track);
			}

		}

		private void RecoverAudioSwitch()
		{
			SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			for (int i = 0; i < sequence.GetTrackCount(); ++i)
			{
				Track track = sequence.GetTrack(i);
				if (_audioSwitchMap.ContainsKey(track.Id))
				{
					track.SoundOpen = _audioSwitchMap[track.Id];
					track.SoundButtonEnable = true;
					sequenceModel.TrackHeadModels[i].Refresh(track);
				}
			}
		}

		/// <summary>
		/// Runs after recording stops. Type-0 and PIP tracks are rebuilt from their sources, and
		/// every clip's ClipOutNeedUpdate is cleared so nothing grows any more.
		/// </summary>
		private void UpdateAllTrack()
		{
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;

			for (int i = 0; i < sequence.GetTrackCount(); ++i)
			{
				Track track = sequence.GetTrack(i);
				if ((int)track.Type == 0 || track.Type == Track.TrackType.PIP)
					RefreshMainTrack(track);
				ClearUpdateFlag(track);
			}
		}

		/// <summary>
		/// The title camera gets Layer int.MaxValue so it merges last, and it is added to the list
		/// but not to the canvas.
		/// </summary>
		public void AddTitleCamera()
		{
			Track track = DocumentManager.GetDocument(docid).Sequence.GetTitleTrack();
			if (track == null) return;

			PreviewCamera camera = new PreviewCamera(false,null);
			camera.TrackId = track.Id;

			camera.Height = 450;
			camera.Width = 800;

			camera.Layer = int.MaxValue;
			cameras.Add(camera);

			if (MainWindow._mainWindow.isMulti)
			{
				StagePreviewControl._stagePreviewControl.UpdateCameras(cameras);
			}
		}

		// create a new pip
		public void AddPIP(UInt64 trackId)
		{
			PreviewCamera pipCamera = new PreviewCamera(true, null);
			pipCamera.TrackId = trackId;

			PipPosition pipPosition = null;
			int pipCount = cameras.Count - 2;
			if (pipCount % 4 == 0)
			{
				pipPosition = PipPosition.BottomRight;
			}
			else if (pipCount % 4 == 1)
			{
				pipPosition = PipPosition.BottomLeft;
			}
			else if (pipCount % 4 == 2)
			{
				pipPosition = PipPosition.UpLeft;
			}
			else
			{
				pipPosition = PipPosition.UpRight;
			}
			cameras.Add(pipCamera);
			AddPIP(PreviewCanvas, pipCamera, pipPosition);
		}

		// add preview camera to canvas, for load project
		public void AddPIP(UInt64 trackId, PipPosition pos)
		{
			PreviewCamera pipCamera = new PreviewCamera(true, null);
			pipCamera.TrackId = trackId;
			cameras.Add(pipCamera);
			AddPIP(PreviewCanvas, pipCamera, pos);

			//tracks update
			Track track = DocumentManager.GetDocument(docid).Sequence.GetTrack(trackId);
			track.PIPPosition.Copy(pos);
			if (pos == PipPosition.BottomRight)
			{
				track.PIPIconPosition = PipIconPosition.BottomRight;
			}
			else if (pos == PipPosition.BottomLeft)
			{
				track.PIPIconPosition = PipIconPosition.BottomLeft;
			}
			else if (pos == PipPosition.UpLeft)
			{
				track.PIPIconPosition = PipIconPosition.UpLeft;
			}
			else
			{
				track.PIPIconPosition = PipIconPosition.UpRight;
			}
		}

		/// <summary>
		/// Writes the position and its matching icon corner to the track, adds the camera to this
		/// canvas and the stage control, and sizes it. A position that is none of the four corners
		/// leaves the icon as it was.
		/// </summary>
		private void AddPIP(Canvas canvas, PreviewCamera pipCamera, PipPosition pos)
		{
			//tracks update
			Track track = DocumentManager.GetDocument(docid).Sequence.GetTrack(pipCamera.TrackId);
			track.PIPPosition.Copy(pos);
			if (pos == PipPosition.BottomRight)
			{
				track.PIPIconPosition = PipIconPosition.BottomRight;
			}
			else if (pos == PipPosition.BottomLeft)
			{
				track.PIPIconPosition = PipIconPosition.BottomLeft;
			}
			else if (pos == PipPosition.UpLeft)
			{
				track.PIPIconPosition = PipIconPosition.UpLeft;
			}
			else if(pos == PipPosition.UpRight)
			{
				track.PIPIconPosition = PipIconPosition.UpRight;
			}

			canvas.Children.Add(pipCamera);
			StagePreviewControl._stagePreviewControl.AddPIP(pipCamera);
			ChangePipPosition(canvas, pipCamera, pos);
		}

		/// <summary>
		/// Moves the camera and, only when a camera for that track exists, updates the icon corner
		/// and refreshes the timeline head.
		/// </summary>
		public void ChangePipPosition(Canvas canvas, UInt64 trackId, PipPosition pos, PipIconPosition pipIconPosition)
		{
			if (!ChangePipPositionEx(canvas, trackId, pos))
				return;

			Track track = DocumentManager.GetDocument(DocId).Sequence.GetTrack(trackId);
			track.PIPIconPosition = pipIconPosition;
			TrackHeadModel head = (TimelineControl._timeLineControl.DataContext as SequenceModel).TrackHeadModels.Where(c => c.TrackId == trackId).First();
			head.Refresh(track);
		}

		// normal change pip position
		public bool ChangePipPositionEx(Canvas canvas, UInt64 trackId, PipPosition pos)
		{
			PreviewCamera pipCamera = null;
			foreach (PreviewCamera camera in this.cameras)
			{
				if (camera.TrackId == trackId)
				{
					pipCamera = camera;
					break;
				}
			}

			if (null == pipCamera)
			{
                return false;
			}

			ChangePipPosition(canvas, pipCamera, pos);

			Track track = DocumentManager.GetDocument(DocId).Sequence.GetTrack(trackId);

			track.PIPPosition.Copy(pos);
			return true;
		}

		/// <summary>
		/// Pixel geometry from fractions of the canvas. Example: canvas 800x450 with PercentW 0.25
		/// and PercentX 0.7 gives width 200 and X 560. The same values go to CopyCamera when there
		/// is one.
		/// </summary>
		private void ChangePipPosition(Canvas canvas, PreviewCamera pipCamera, PipPosition pos)
		{
			pipCamera.Position.Copy(pos);
			pipCamera.CameraHeight = canvas.Height * (pos.PercentH);
			pipCamera.CameraWidth = canvas.Width * (pos.PercentW);
			pipCamera.X = canvas.Width * (pos.PercentX);
			pipCamera.Y = canvas.Height * (pos.PercentY);
			pipCamera.Initalized = true;

			if (null != pipCamera.CopyCamera)
			{
				pipCamera.CopyCamera.Position.Copy(pos);
				pipCamera.CopyCamera.CameraHeight = canvas.Height * (pos.PercentH);
				pipCamera.CopyCamera.CameraWidth = canvas.Width * (pos.PercentW);
				pipCamera.CopyCamera.X = canvas.Width * (pos.PercentX);
				pipCamera.CopyCamera.Y = canvas.Height * (pos.PercentY);
				pipCamera.CopyCamera.Initalized = true;
			}
		}

		/// <summary>
		/// Shows only the PIP camera of the given track, repositioned from its stored position, and
		/// hides every other PIP camera; a null track hides them all. In multi-screen mode the
		/// stage cameras follow too.
		/// </summary>
		public void SetPIPThumb(Track track)
		{
			for (int i = 0; i < cameras.Count; ++i)
			{
				PreviewCamera camera = cameras[i];
				if (camera.IsPIP)
				{
					if (track != null && camera.TrackId == track.Id)
					{
						camera.Visibility = Visibility.Visible;
						ChangePipPosition(PreviewCanvas, camera, track.PIPPosition);
					}
					else
					{
						camera.Visibility = Visibility.Collapsed;
					}
				}
			}

			if (MainWindow._mainWindow.isMulti)
			{
				List<PreviewCamera> previewCameras = StagePreviewControl._stagePreviewControl.cameras;
				for (int i = 0; i < previewCameras.Count; ++i)
				{
					PreviewCamera camera = previewCameras[i];
					if (camera.IsPIP)
					{
						if (track != null && camera.TrackId == track.Id)
						{
							camera.Visibility = Visibility.Visible;
							ChangePipPosition(StagePreviewControl._stagePreviewControl.PreviewCanvas, camera, track.PIPPosition);
						}
						else
						{
							camera.Visibility = Visibility.Collapsed;
						}
					}
				}
			}
		}

		#endregion
		/// <summary>
		/// The toggles are updated even when the view does not change. In single-screen mode
		/// keystroke labels follow the view. On an actual change, single-screen mode resumes the
		/// player for the new view at its playhead and pauses the other one. CurrView is set last,
		/// so its listeners see everything else already updated.
		/// </summary>
		public void SwitchView(ViewType newView)
		{
			this.RecordToggleButton.IsChecked = newView == ViewType.Record;
			this.EditToggleButton.IsChecked = newView == ViewType.Edit;
			if (MainWindow._mainWindow.isMulti) StagePreviewControl._stagePreviewControl.RecordToggleButton.IsChecked = newView == ViewType.Record;
			else
			{
				//只有单屏要控制关键帧
				if (newView == ViewType.Record)
					ShowKeystrokes();
				else
					HideKeystrokes();
			}

			if (_currView == newView) return;

			if (!MainWindow._mainWindow.isMulti)
			{
				EditButtonStackVisable(newView == ViewType.Edit);
				RecordButtonStackVisable(newView == ViewType.Record);
				TimelineControl._timeLineControl.UpdateRulerVisable(newView == ViewType.Record, newView == ViewType.Edit);
			}

			bool preview = newView == ViewType.Edit;
			double pos = newView == ViewType.Edit ? TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue : TimelineControl._timeLineControl.RulerSlider.CurrentValue;
			if (!MainWindow._mainWindow.isMulti)
			{
				CaptureManager.ResumePlayer(preview, pos);
				CaptureManager.PausePlayer(!preview);
			}
			if (newView == ViewType.Record)
			{
				// During recording, Record view forces the library back to source view and
				// disables the transition toggle.
				if (IsRecording)
				{
					if (LibraryControl._libraryControl.TXToggleButton.IsChecked == true)
					{
						LibraryControl._libraryControl.SwitchToSourceView();
					}
					LibraryControl._libraryControl.TXToggleButton.IsEnabled = false;
				}

				// When not recording, camera and screen items show their check boxes in Record
				// view; Edit view hides them.
				if(!IsRecording)
				{
					foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
					{
						if (child is SourceItem)
						{
							SourceItem item = child as SourceItem;
							if (item.TrackType == Track.TrackType.Camera || item.TrackType == Track.TrackType.ScreenCapture)
							{
								item.IsHasCheckBox = Visibility.Visible;
							}
						}
					}
				}
				TimelineControl._timeLineControl.IsButtonVis = Visibility.Collapsed;
				TimelineControl._timeLineControl.IsSyncButtonVis = Visibility.Hidden;
			}

			else if (newView == ViewType.Edit)
			{
				if (!LibraryControl._libraryControl.TXToggleButton.IsEnabled)
				{
					LibraryControl._libraryControl.TXToggleButton.IsEnabled = true;
				}
				foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
				{
					if (child is SourceItem)
					{
						(child as SourceItem).IsHasCheckBox = Visibility.Collapsed;
					}
				}
				TimelineControl._timeLineControl.IsButtonVis = Visibility.Visible;
				TimelineControl._timeLineControl.IsSyncButtonVis = Visibility.Visible;
			}
			UpdateTimeCode(pos, false, true);
			CurrView = newView;
		}

		public void SwitchToRecordView()
		{
		}

		public bool IsTitlePreviewing
		{
			get
			{
				return _isTitlePreviewing;
			}
			set
			{
				if (!_isTitlePreviewing.Equals(value))
					_isTitlePreviewing = value;
			}
		}

		/// <summary>
		/// Packs as 0x00RRGGBB with alpha dropped. Example: R 0x12, G 0x34, B 0x56 gives 0x123456.
		/// </summary>
		private static UInt32 ConvertColorToU32(Color color)
		{
			uint result = 0;
			result |= color.R;
			result <<= 8;
			result |= color.G;
			result <<= 8;
			result |= color.B;

			return result;
		}

		/// <summary>
		/// Alpha as a fraction from 0 to 1; 128 gives about 0.502.
		/// </summary>
		private static float GetAlphaFromColor(Color color)
		{
			return (float)(color.A / 255.0);
		}

		/// <summary>
		/// A null clip with isNone gives the None box, and a null clip without it gives Auto;
		/// otherwise the box shows the clip's file name. The clip is stored as DataContext, and the
		/// source handlers read it back from there. isVideo picks the video or audio handlers.
		/// </summary>
		private CheckBox NewAudioCheckBox(Clip clip,bool isNone, bool isChecked, bool isVideo)
		{
			string displayName = "";
			if (clip != null && clip.Source != null)
			{
				
				MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
				displayName = record.GetDisplayName();
			}

			CheckBox box = new CheckBox();
			box.Style = FindResource("AudioSelectCheckBox") as System.Windows.Style;
			box.Content = (clip == null ? StringTranslator.GetString("None_Label") : displayName);
			if (clip != null)
			{
				box.ToolTip = box.Content;
			}
			if (clip == null&& isNone)
			{
				box.Content = StringTranslator.GetString("None_Label");
			}
			else if (clip == null && !isNone)
			{
				box.Content = StringTranslator.GetString("Auto_Lable");
			}
			else
			{
				box.Content = displayName;
			}
			box.IsChecked = isChecked;
			box.DataContext = clip;
			if (clip == null & isNone)
			{
				box.Checked += DeselectAll_Checked;
				box.Unchecked += DeselecetAll_Unchecked;
			}
			else if (clip == null && !isNone)
			{
				box.Checked += AudioAuto_Checked;
				box.Unchecked += AudioAuto_UnChecked;
			}
			else {
				if (isVideo)
				{
					box.Checked += VideoSource_Checked;
					box.Unchecked += VideoSource_Unchecked;
				}
				else {
					box.Checked += AudioSource_Checked;
					box.Unchecked += AudioSource_Unchecked;
				}
			}
			
			return box;
		}

		private Rectangle NewSplitLine(double width)
		{
			Rectangle rect = new Rectangle();
			rect.Height = 1.0;
			rect.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#454545");
			this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			return rect;
		}

		/// <summary>
		/// A control smaller than 500 high or 800 wide gets a 657x370 canvas and larger ones get
		/// 800x450. Non-PIP cameras follow the canvas, and PIP cameras are only clamped 10 px below
		/// it.
		/// </summary>
		public void SetCameraSize()
		{
			if (this.Height < 500 ||this.Width < 800)
			{
				PreviewCanvas.Height = 370;
				PreviewCanvas.Width = 657;

				foreach (PreviewCamera camera in cameras)
				{
					if (!camera.IsPIP)
					{
						camera.Height = 370;
						camera.Width = 657;
					}
					else {
						camera.Height = Math.Min(camera.Height, 360);
						camera.Width = Math.Min(camera.Width, 647);
					}
				}
				CanvasThickness = new Rect(0, 0, 657, 370);
			}
			else
			{
				PreviewCanvas.Height = 450;
				PreviewCanvas.Width = 800;

				foreach (PreviewCamera camera in cameras)
				{
					if (!camera.IsPIP)
					{
						camera.Height = 450;
						camera.Width = 800;
					}
					else
					{
						camera.Height = Math.Min(camera.Height, 440);
						camera.Width = Math.Min(camera.Width, 790);
					}
				}
				CanvasThickness = new Rect(0, 0, 800, 450);
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.SwitchView(ViewType.Record);
			this.ExportButton.IsEnabled = false;
		}

		/// <summary>
		/// Clicking Edit while already in Edit view only re-asserts the toggle states that the
		/// click changed. Otherwise it switches to Edit view and seeks to the white playhead unless
		/// preview is running.
		/// </summary>
		private void EditToggleButton_Click(object sender, RoutedEventArgs e)
		{
			if (!this.IsRecordView)
			{
				RecordToggleButton.IsChecked = _currView == ViewType.Record;
				EditToggleButton.IsChecked = _currView == ViewType.Edit;
				if (MainWindow._mainWindow.isMulti) StagePreviewControl._stagePreviewControl.RecordToggleButton.IsChecked = _currView == ViewType.Record;
			}
			else
			{
				this.SwitchView(ViewType.Edit);
				TimelineControl._timeLineControl.UpdateEditButtonState();
				if (!_isPreviewing)
				{
					this.Seek(TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue, ViewType.Edit);
				}
			}
		}

		/// <summary>
		/// Mirror of the Edit toggle. It seeks to the red playhead only when no recording is
		/// running.
		/// </summary>
		private void RecordToggleButton_Click(object sender, RoutedEventArgs e)
		{
			if (IsRecordView)
			{
				RecordToggleButton.IsChecked = _currView == ViewType.Record;
				EditToggleButton.IsChecked = _currView == ViewType.Edit;
				if (MainWindow._mainWindow.isMulti) StagePreviewControl._stagePreviewControl.RecordToggleButton.IsChecked = _currView == ViewType.Record;
			}
			else
			{
				this.SwitchView(ViewType.Record);
				TimelineControl._timeLineControl.UpdateEditButtonState();
				if (!_isRecording)
				{
					this.Seek(TimelineControl._timeLineControl.RulerSlider.CurrentValue, ViewType.Record);
				}
			}
		}

		/// <summary>
		/// Recenters only when the time is outside the visible window. Example: span 20 and time 50
		/// give a start of 40, limited to at least 0 and then to at most RangeEnd minus the span.
		/// </summary>
		public void VisibleSpanToCenter(double time)
		{
			SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
			double visibleStartTime = sequenceModel.VisibleStartTime;
			double visibleSpan = sequenceModel.VisibleTimespan;
			double visibleEndTime = visibleStartTime + visibleSpan;
			if (time < visibleStartTime || time > visibleEndTime)
			{
				visibleStartTime = Math.Max(0, time - visibleSpan / 2);
				visibleStartTime = Math.Min(visibleStartTime, sequenceModel.RangeEnd - visibleSpan);
				sequenceModel.VisibleStartTime = visibleStartTime;
			}
		}

		/// <summary>
		/// Jumps to the selected clip's start when the white line is inside a selected MultiCam,
		/// PIP or Title clip, and to 0 otherwise.
		/// </summary>
		public void FirstClipButton_Click(object sender, RoutedEventArgs e)
		{
			SwitchView(ViewType.Edit);

			double time = Ruler._rulerThis.WhiteCurrentValue;
			double toTime = 0;
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			if (null != sequence.ClipSeleted)
			{
				Clip cl = sequence.ClipSeleted;
				Track t = cl.ClipTrack;
				if ((t.Type == Track.TrackType.MultiCam || t.Type == Track.TrackType.PIP || t.Type == Track.TrackType.Title) && (cl.ClipIn <= time && cl.ClipOut >= time))
				{
					toTime = sequence.ClipSeleted.ClipIn;
				}
			}
			UpdateWhiteCurrentTime(toTime);
			Seek(toTime, ViewType.Edit);
			VisibleSpanToCenter(toTime);
			TimelineControl._timeLineControl.UpdateEditButtonState();

		}

		/// <summary>
		/// One frame back at the timeline rate, 1/30 s at 30 fps, clamped at 0.
		/// </summary>
		public void PreviousFrameButton_Click(object sender, RoutedEventArgs e)
		{
			SwitchView(ViewType.Edit);
			double time = TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue
										  - (1.0 / CaptureManager.GetTimelineFrameRate());
			time = (time < 0 ? 0 : time);
			UpdateWhiteCurrentTime(time);
			Seek(time, ViewType.Edit);
			TimelineControl._timeLineControl.UpdateEditButtonState();
		}

		/// <summary>
		/// Toggles preview. A selected main or title clip plays as a range: from its start when the
		/// white line sits exactly at its end and looping is off, or from the current point when
		/// inside it, ending at its end and looping back to its start. Otherwise the whole project
		/// plays, from 0 when the white line is at or past the last clip's end.
		/// </summary>
		public void PlayButton_Click(object sender, RoutedEventArgs e)
		{
			SwitchView(ViewType.Edit);
			if (_isPreviewing)
			{
				this.StopPlay(ViewType.Edit);
				StagePreviewControl._stagePreviewControl.SetPlayButtonState(false);
			}
			else
			{
				_loopProject = true;
				double FromTime = Ruler._rulerThis.WhiteCurrentValue;
				Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
				_previewBeginTime = 0;
				if (null != sequence.ClipSeleted && null != sequence.ClipSeleted.ClipTrack)
				{
					Clip cl = sequence.ClipSeleted;
					Track t = cl.ClipTrack;
					if (t.IsMainTrack() || t.Type == Track.TrackType.Title)
					{
						if (cl.ClipOut == FromTime && !_isLoop)
						{
							_previewBeginTime = sequence.ClipSeleted.ClipIn;
							FromTime = cl.ClipIn;
							_loopProject = false;
						}
						else
						{
							if (FromTime >= cl.ClipIn && FromTime <= cl.ClipOut)
							{
								_previewBeginTime = sequence.ClipSeleted.ClipIn;
								_loopProject = false;
							}
						}
					}
				}

				Clip lastClip = sequence.GetLastClip();
				if (lastClip != null && _loopProject)
					FromTime = (FromTime >= lastClip.ClipOut ? 0 : FromTime);
				StartPlay(FromTime, ViewType.Edit);
				StagePreviewControl._stagePreviewControl.SetPlayButtonState(true);
			}
		}

		/// <summary>
		/// Same as PlayButton_Click, without updating the stage control's play button.
		/// </summary>
		public void PlayButton_ClickCopy()
		{
			SwitchView(ViewType.Edit);
			if (_isPreviewing)
			{
				this.StopPlay(ViewType.Edit);
			}
			else
			{
				_loopProject = true;
				double FromTime = Ruler._rulerThis.WhiteCurrentValue;
				Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
				_previewBeginTime = 0;
				if (null != sequence.ClipSeleted && null != sequence.ClipSeleted.ClipTrack)
				{
					Clip cl = sequence.ClipSeleted;
					Track t = cl.ClipTrack;
					if (t.IsMainTrack() || t.Type == Track.TrackType.Title)
					{
						if (cl.ClipOut == FromTime && !_isLoop)
						{
							_previewBeginTime = sequence.ClipSeleted.ClipIn;
							FromTime = cl.ClipIn;
							_loopProject = false;
						}
						else
						{
							if (FromTime >= cl.ClipIn && FromTime <= cl.ClipOut)
							{
								_previewBeginTime = sequence.ClipSeleted.ClipIn;
								_loopProject = false;
							}
						}
					}
				}

				Clip lastClip = sequence.GetLastClip();
				if (lastClip != null && _loopProject)
					FromTime = (FromTime >= lastClip.ClipOut ? 0 : FromTime);
				StartPlay(FromTime, ViewType.Edit);
			}
		}

		/// <summary>
		/// One frame forward at the timeline rate; the clamp at 0 only matters for negative input.
		/// </summary>
		public void NextFrameButton_Click(object sender, RoutedEventArgs e)
		{
			SwitchView(ViewType.Edit);
			double time = TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue
										  + (1.0 / CaptureManager.GetTimelineFrameRate());
			time = (time < 0 ? 0 : time);
			UpdateWhiteCurrentTime(time);
			Seek(time, ViewType.Edit);
			TimelineControl._timeLineControl.UpdateEditButtonState();
		}

		/// <summary>
		/// Jumps to the end of the selected clip, when the white line is inside it, or to the end
		/// of the last clip. The white line shows that end while the seek goes one frame earlier.
		/// </summary>
		public void LastClipButton_Click(object sender, RoutedEventArgs e)
		{
			SwitchView(ViewType.Edit);
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			Clip lastClip = sequence.GetLastClip();
			if (lastClip != null)
			{
				double time = Ruler._rulerThis.WhiteCurrentValue;
				double toTime = lastClip.ClipOut;
				if (null != sequence.ClipSeleted)
				{
					Clip cl = sequence.ClipSeleted;
					Track t = cl.ClipTrack;
					if ((t.Type == Track.TrackType.MultiCam || t.Type == Track.TrackType.PIP || t.Type == Track.TrackType.Title) && (cl.ClipIn <= time && cl.ClipOut >= time))
					{
						toTime = sequence.ClipSeleted.ClipOut;
					}
				}
				double second = (1.0 / CaptureManager.GetTimelineFrameRate());
				UpdateWhiteCurrentTime(toTime);
				Seek(toTime - second, ViewType.Edit);
				VisibleSpanToCenter(toTime);
				TimelineControl._timeLineControl.UpdateEditButtonState();

			}
		}

		public void LoopToggleButton_Click(object sender, RoutedEventArgs e)
		{
			_isLoop = !_isLoop;
			StagePreviewControl._stagePreviewControl.SetToggleButtonState(_isLoop);
		}

		/// <summary>
		/// Rebuilds the audio popup: None at index 0, a separator, Auto at index 2, then one box
		/// per video clip without AudioSyncId, a separator, and one box per audio clip. The
		/// handlers rely on these fixed indices. If nothing is picked, Auto is checked; that raises
		/// AudioAuto_Checked, which records an undo step and applies Auto.
		/// </summary>
		private void AudioSelectButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			bool selected = false, first = false, anyoneSelected = false;

			AudioSelectStack.Children.Clear();
			AudioSelectStack.Children.Add(NewAudioCheckBox(null,true, _audioNone, true));
			AudioSelectStack.Children.Add(NewSplitLine(AudioSelectStack.ActualWidth));
			AudioSelectStack.Children.Add(NewAudioCheckBox(null, false, _audioAuto, true));

			Sequence doc = DocumentManager.GetDocument(DocId).Sequence;
			for (int i = 0; i < doc.GetTrackCount(); ++i)
			{
				Track t = doc.GetTrack(i);
				if (!t.IsVideoTrack()) continue;

				for (int j = 0; j < t.GetClipCount(); ++j)
				{
					Clip cl = t.GetClip(j);
					if (cl.Source == null || cl.AudioSyncId != 0)
						continue;

					MCCFileRecord rec = DBManager.GetRecordFromGUID(cl.Source.RecordID);
					String filename = rec.GetFullFileName();

					if(first)
					{ 
						AudioSelectStack.Children.Add(NewSplitLine(AudioSelectStack.ActualWidth));

						first = false;
					}

					AudioSelectItem item;
					item.FileName = filename;
					item.ClipId = cl.Id;
					item.Update = false;
					selected = _selectedAudioSource.Contains(item);
					anyoneSelected |= selected;
					CheckBox box = NewAudioCheckBox(cl, false, selected, true);

					if (box != null)
						AudioSelectStack.Children.Add(box);
				}
			}

			first = true;

			for (int i = 0; i < doc.GetTrackCount(); ++i)
			{
				Track t = doc.GetTrack(i);
				if (!t.IsAudioTrack()) continue;

				for (int j = 0; j < t.GetClipCount(); ++j)
				{
					Clip cl = t.GetClip(j);
					if (cl.Source == null)
						continue;

					MCCFileRecord rec = DBManager.GetRecordFromGUID(cl.Source.RecordID);
					String filename = rec.GetFullFileName();

					if (first)
					{
						AudioSelectStack.Children.Add(NewSplitLine(AudioSelectStack.ActualWidth));
						first = false;
					}

					AudioSelectItem item;
					item.FileName = filename;
					item.ClipId = cl.Id;
					item.Update = false;
					selected = _selectedAudioSource.Contains(item);
					anyoneSelected |= selected;
					CheckBox box = NewAudioCheckBox(cl, false, selected, false);

					if (box != null)
						AudioSelectStack.Children.Add(box);
				}
			}

			if (!_audioNone && !_audioAuto && !anyoneSelected)
			{
				CheckBox box = AudioSelectStack.Children[2] as CheckBox;
				box.IsChecked = true;
				_audioAuto = true;
			}
		}

		/// <summary>
		/// Snapshots the selection before a change and pushes it as one undo step.
		/// </summary>
		private void _AudioUndoRedoAdd()
		{
			AudioUndoRedoItem newItem = new AudioUndoRedoItem(AudioActionType.AudioSelection);
			newItem.IsAuto = _audioAuto;
			newItem.IsNone = _audioNone;
			newItem.Source.UnionWith(_selectedAudioSource);
			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(newItem);
		}

		/// <summary>
		/// Resyncs the boxes from state only while the popup is open; boxes with no clip are
		/// skipped.
		/// </summary>
		public void UpdateAudioSelectionUI()
		{
			if (AudioSelectPopup.IsOpen)
			{
				(AudioSelectStack.Children[0] as CheckBox).IsChecked = _audioNone;
				(AudioSelectStack.Children[2] as CheckBox).IsChecked = _audioAuto;

				for (int i = 3; i < AudioSelectStack.Children.Count; ++i)
				{
					UIElement ele = AudioSelectStack.Children[i];
					if (ele is CheckBox)
					{
						CheckBox cb = ele as CheckBox;
						Clip cl = cb.DataContext as Clip;
						if (cl == null || cl.Source == null)
							continue;

						MCCFileRecord rec = DBManager.GetRecordFromGUID(cl.Source.RecordID);
						String filename = rec.GetFullFileName();
						AudioSelectItem item;
						item.FileName = filename;
						item.ClipId = cl.Id;
						item.Update = false;
						cb.IsChecked = _selectedAudioSource.Contains(item);
					}
				}
			}
		}

		/// <summary>
		/// Picking a video clip's audio is an explicit choice, so None and Auto are both cleared
		/// and the new enabled-clip list goes to CaptureManager.
		/// </summary>
		private void VideoSource_Checked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;

			Clip clip = (sender as CheckBox).DataContext as Clip;

			if (clip.Source == null) return;

			_AudioUndoRedoAdd();

			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			String filename = record.GetFullFileName();
			AudioSelectItem item;
			item.FileName = filename;
			item.ClipId = clip.Id;
			item.Update = false;
			_selectedAudioSource.Add(item);

			(AudioSelectStack.Children[0] as CheckBox).IsChecked = false;
			(AudioSelectStack.Children[2] as CheckBox).IsChecked = false;

			_audioAuto = false;
			_audioNone = false;

			UpdateAudioClip();
			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Removes the pick, unchecks Auto, and checks None if no box is left checked.
		/// </summary>
		private void VideoSource_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;

			Clip clip = (sender as CheckBox).DataContext as Clip;

			if (clip.Source == null) return;

			_AudioUndoRedoAdd();

			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			String filename = record.GetFullFileName();
			AudioSelectItem item;
			item.FileName = filename;
			item.ClipId = clip.Id;
			item.Update = false;
			_selectedAudioSource.Remove(item);

			(AudioSelectStack.Children[2] as CheckBox).IsChecked = false;

			UpdateAudioClip();

			CheckNone();

			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Picking an audio clip clears None but leaves Auto as it is.
		/// </summary>
		private void AudioSource_Checked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;

			Clip clip = (sender as CheckBox).DataContext as Clip;
			if (clip.Source == null) return;

			_AudioUndoRedoAdd();

			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			String filename = record.GetFullFileName();
			AudioSelectItem item;
			item.FileName = filename;
			item.ClipId = clip.Id;
			item.Update = false;
			_selectedAudioSource.Add(item);

			(AudioSelectStack.Children[0] as CheckBox).IsChecked = false;

			_audioNone = false;

			UpdateAudioClip();
			_audioSelectionRunning = false;
		}

		private void AudioSource_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;

			Clip clip = (sender as CheckBox).DataContext as Clip;
			if (clip.Source == null) return;

			_AudioUndoRedoAdd();

			MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
			String filename = record.GetFullFileName();
			AudioSelectItem item;
			item.FileName = filename;
			item.ClipId = clip.Id;
			item.Update = false;
			_selectedAudioSource.Remove(item);

			UpdateAudioClip();

			CheckNone();

			_audioSelectionRunning = false;
		}

		/// <summary>
		/// Auto clears every explicit pick. Boxes are unchecked from index 3 up to the first
		/// element that is not a check box.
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

			for (int i = 3; i < AudioSelectStack.Children.Count; ++i)
			{
				UIElement ele = AudioSelectStack.Children[i];
				if (ele is CheckBox)
				{
					CheckBox cb = ele as CheckBox;
					cb.IsChecked = false;
						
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
		/// None clears every pick and unchecks every box after it, including Auto.
		/// </summary>
		private void DeselectAll_Checked(object sender, RoutedEventArgs e)
		{
			if (_audioSelectionRunning) return;
			_audioSelectionRunning = true;

			_AudioUndoRedoAdd();

			_selectedAudioSource.Clear();

			for (int i = 1; i < AudioSelectStack.Children.Count; ++i)
			{
				UIElement ele = AudioSelectStack.Children[i];
				if (ele is CheckBox)
				{
					CheckBox cb = ele as CheckBox;
					cb.IsChecked = false;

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
		/// If no box after None is checked, None is checked and _audioNone set. The handler that
		/// raises stays quiet because the guard is still held.
		/// </summary>
		private void CheckNone()
		{
			for (int i = 1; i < AudioSelectStack.Children.Count; ++i)
			{
				UIElement ele = AudioSelectStack.Children[i];
				if (ele is CheckBox)
				{
					CheckBox cb = ele as CheckBox;
					if (cb.IsChecked == true)
						return;
				}
			}
			CheckBox box = AudioSelectStack.Children[0] as CheckBox;
			box.IsChecked = true;
			_audioNone = true;
		}

		/// <summary>
		/// Three states. While recording it stops; while idle it starts; during the countdown it
		/// cancels. A null e means the low-disk check called it with a WarningDialog as sender.
		/// </summary>
		public void RecordButton_Click(object sender, RoutedEventArgs e)
		{
			if (_isRecording)
			{
				IsRecording = false;
				if (MainWindow._mainWindow.WindowState == WindowState.Minimized)
				{
					MainWindow._mainWindow.WindowState = preMainWindowState;
				}
				TimelineControl._timeLineControl.IsRecording = false;
                TimelineControl._timeLineControl.UpdateEditButtonState();
				// Undo history is cleared when recording stops, so edits from before the recording
				// cannot be undone against the changed timeline.
				MainWindow._mainWindow.ClearGlobalHistory();
				RecButton.IsEnabled = false; StagePreviewControl._stagePreviewControl.RecButton.IsEnabled = false;
				
				LibraryControl._libraryControl.TXToggleButton.IsEnabled = true;
				LibraryControl._libraryControl.TXToggleButtonCopy.IsEnabled = true;
				StopPlay(ViewType.Record);
				WarningDialog waitingDialog = null;
				if (e == null)
				{
					waitingDialog = sender as WarningDialog;
				}
				StopRecord(waitingDialog);
				if (!_isPreviewing)
				{
					// Decoders are released only when Edit preview is not also playing.
					CaptureManager.ReleaseAllDecoders();
				}
                
				MainWindow._mainWindow.ChangeICON(false);
				TimelineControl._timeLineControl.UpdatePIPdeleteButton(true);
				TimelineControl._timeLineControl.UpdateKeystrokeButtonStatus();
				if (IsRecordView)
				{
					
					foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
					{
						if (child is SourceItem)
						{
							SourceItem item = child as SourceItem;
							if (item.TrackType == Track.TrackType.Camera || item.TrackType == Track.TrackType.ScreenCapture)
							{
								item.IsHasCheckBox = Visibility.Visible;
							}
						}
					}
				}
			}
			else if (!_isCountDown)
			{
				// Buttons stay unchecked until the space, write-permission and folder checks pass,
				// so a failed start leaves them off.
				this.StartRecordingButton.IsChecked = false; StagePreviewControl._stagePreviewControl.StartRecordingButton.IsChecked = false;
				string path = CaptureManager.GetProjectSetting().projectPath;
				string info = StringTranslator.GetString("Record_Not_Enough_Space_To_Start");

				if (!CheckDiskSapce(path, info))
					return;

				if (!HasWritePermissionOnDir(path))
					return;

				if (!SetRecordFolder())
					return;
				this.StartRecordingButton.IsChecked = true; StagePreviewControl._stagePreviewControl.StartRecordingButton.IsChecked = true;
				StopPlay(ViewType.Edit);
				SwitchView(ViewType.Record);
				LibraryControl._libraryControl.TXToggleButton.IsEnabled = false;
				LibraryControl._libraryControl.TXToggleButtonCopy.IsEnabled = false;
				if (LibraryControl._libraryControl.TXToggleButton.IsChecked == true)
				{
					LibraryControl._libraryControl.SwitchToSourceView();
				}
				DisableButtons();
				if (MainWindow._mainWindow.isMulti) StagePreviewControl._stagePreviewControl.RecButton.IsEnabled = true; else RecButton.IsEnabled = true;
				_isCountDown = true;
				foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
				{
					if (child is SourceItem)
					{
						(child as SourceItem).IsHasCheckBox = Visibility.Collapsed;
					}
				}
				// The countdown is a modal loop. A click during it re-enters this method and takes
				// the cancel branch, which makes CountDown3sToPrepare return false.
				if (CountDown3sToPrepare())
				{
					// The record player starts at the red line without audio, and the start tick
					// is taken right after so the red line follows wall-clock time from here.
					_recordStartPos = TimelineControl._timeLineControl.RulerSlider.CurrentValue;
					StartPlay(_recordStartPos, ViewType.Record, false);
					_recordStartTick = _stopWatch.ElapsedTicks;
					StartRecord();
					ExportButton.IsEnabled = false;
					TimelineControl._timeLineControl.IsRecording = true;
					IsRecording = true;
					MainWindow._mainWindow.ChangeICON(true);
					TimelineControl._timeLineControl.UpdatePIPdeleteButton(false);
					TimelineControl._timeLineControl.UpdateKeystrokeButtonStatus();

					ClearKeystrokesList();
				}
				// Both countdown flags are reset whether or not recording started.
				_isCountDown = false;
				_isNeedToStopRecording = false;
			}
			else
			{
				_isNeedToStopRecording = true;
				StopCountDown();
				this.StartRecordingButton.IsChecked = false; StagePreviewControl._stagePreviewControl.StartRecordingButton.IsChecked = false;
				RecButton.IsEnabled = false; StagePreviewControl._stagePreviewControl.RecButton.IsEnabled = false;

				if (MainWindow._mainWindow.WindowState == WindowState.Minimized)
				{
					MainWindow._mainWindow.WindowState = preMainWindowState;
				}
				if (IsRecordView)
				{
					foreach (object child in LibraryControl._libraryControl.SourceItemPanel.Children)
					{
						if (child is SourceItem)
						{
							SourceItem item = child as SourceItem;
							if (item.TrackType == Track.TrackType.Camera || item.TrackType == Track.TrackType.ScreenCapture)
							{
								item.IsHasCheckBox = Visibility.Visible;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Opens the settings page and raises a Click on its Export As button, which drives the
		/// export from there.
		/// </summary>
		private void ExportButton_Click(object sender, RoutedEventArgs e)
		{
			LibraryControl._libraryControl.SettingPage.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
			SettingsPage._settingsPage.ExportAsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		}

		/// <summary>
		/// Order matters: space first, then the directory is created before the permission check
		/// reads its access rules, then overwrite confirmation. &amp;&amp; stops at the first
		/// failure, so only that failure's dialog appears.
		/// </summary>
		public static bool ExportPathCheck(string filepath)
		{
			string path = System.IO.Path.GetDirectoryName(filepath);
			return CheckExportDiskSpace(path)
				&& CreateDirectory(path)
				&& HasWritePermissionOnDir(path)
				&& CheckFileExistence(filepath);
		}

		/// <summary>
		/// Exports the main video when track 0 has clips; otherwise only the keystroke file.
		/// </summary>
		public void StartExportEx()
		{
			Sequence sequence = DocumentManager.GetDocument(docid).Sequence;
			Track track = sequence.GetTrack(0);
			if (track.GetClipCount() > 0)
			{
				ExportInfo exportInfo = GetExportInfo();
				_exportFilePath = exportInfo.filePath;
				if (!ExportPathCheck(exportInfo.filePath)) return;
				_progressBarDialog = new ProgressBarDialog();
				exportInfo.exportProgressCallback = _progressBarDialog.ProcessCallback;
				exportInfo.exportFinishCallback = ExportFinishCallback;
				SetExportProgressBar(_progressBarDialog, exportInfo);
				_progressBarDialog.Show();

				StartExport(exportInfo);
			}
			else
			{
				StartExportKeystrokeEx();
			}
		}

		/// <summary>
		/// Runs on every rendered frame while recording. _isCheckSpace, taken under the lock, lets
		/// only one check run at a time; it is released on each early return, or by the dispatched
		/// stop action when space is low.
		/// </summary>
		private void CheckDiskSpace_Tick(object sender, EventArgs e)
		{
			if (!IsRecording)
			{
				return;
			}

			if (_isLowDiskSpaceNotified)
			{
				return;
			}

			lock (_checkLock)
			{
				if (_isCheckSpace)
				{
					return;
				}

				_isCheckSpace = true;
			}

			string path = CaptureManager.GetVideoStoreFolder();
			if (path.Length < 3)
			{
				lock (_checkLock)
				{
					_isCheckSpace = false;
				}

				return;
			}

			DiskSpace spaceInfo = new DiskSpace();
			if (false == CaptureManager.GetDiskSpace(path.Substring(0, 3), ref spaceInfo))
			{
				lock (_checkLock)
				{
					_isCheckSpace = false;
				}

				return;
			}

			int limit = DISK_SAPCE_LOW_LIMIT_IN_MB;
			if ((long)spaceInfo.freeSpaceInMB < limit && false == _isLowDiskSpaceNotified)
			{
				// Low space: recording is stopped on the dispatcher through RecordButton_Click,
				// with a WarningDialog that is shown once the stop is done. The notified flag
				// keeps this from happening twice.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
				{
					_isLowDiskSpaceNotified = true;

					string infoContent = StringTranslator.GetString("Record_Stop_Insuffient_Space");


					WarningDialog waitingDialog = WarningDialog.CreateDialog(string.Format(infoContent, path.Substring(0, 1)), MainWindow._mainWindow);
					this.RecordButton_Click(waitingDialog, null);

					lock (_checkLock)
					{
						_isCheckSpace = false;
					}
				}));
			}
			else
			{
				lock (_checkLock)
				{
					_isCheckSpace = false;
				}
			}

			return;
		}

		/// <summary>
		/// CaptureManager receives the volume as a whole number, and the stage control's slider is
		/// kept in step.
		/// </summary>
		private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			double value = e.NewValue;
			CaptureManager.SetVolume((int)value);
			if (null != StagePreviewControl._stagePreviewControl)
			{
				StagePreviewControl._stagePreviewControl.UpdateVolumeValue(value);
			}
		}

		/// <summary>
		/// Manual start returns at once. Otherwise the main window is minimised, its state saved,
		/// and the modal countdown shown; false means the user cancelled meanwhile.
		/// </summary>
		private bool CountDown3sToPrepare()
		{
			if (Controls.Settings.Settings.Instance.StartType == StartType.Manual)
			{
				return true;
			}

			MainWindow._mainWindow.TransparentBackground_2.Visibility = Visibility.Visible;

			preMainWindowState = MainWindow._mainWindow.WindowState;
			if(Controls.Settings.Settings.Instance.StartType != StartType.Manual)
			{
				MainWindow._mainWindow.WindowState = WindowState.Minimized;
			}
			countDown = new CountDownWindow();
			countDown.Owner = MainWindow._mainWindow;
			countDown.ShowDialog();

			if (_isNeedToStopRecording)
			{
				return false;
			}

			return true;
		}

		private void StopCountDown()
		{
			if (null != countDown)
			{
				countDown.Close();
			}
			countDown = null;
		}

		#region PreviewControllerAPI
		public void GetToggleButtonState(ref bool play, ref bool loop)
		{
			loop = LoopToggleButton.IsChecked == true;
			play = PlayButton.IsChecked == true;
		}

		public void SetToggleButtonState(bool loop)
		{
			LoopToggleButton.IsChecked = loop;
		}

		public void SetPlayButtonState(bool play)
		{
			PlayButton.IsChecked = play;
		}

		public void UpdateVolumeValue(double value)
		{
			if (!VolumeSlider.Value.Equals(value))
			{
				VolumeSlider.Value = value;
			}
		}

		public void EditButtonStackVisable(bool vis)
		{
			if (vis)
			{
				EditButtonStack.Visibility = Visibility.Visible;
			}
			else
			{
				EditButtonStack.Visibility = Visibility.Hidden;
			}
		}

		public void RecordButtonStackVisable(bool vis)
		{
			if (vis)
			{
				RecordButtonStack.Visibility = Visibility.Visible;
			}
			else
			{
				RecordButtonStack.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Sets loop state on this control's toggle and on the stage control's toggle.
		/// </summary>
		public void UpdateLoopPlayBack(bool isloop)
		{
			if (isloop)
			{
				this._isLoop = true;
				this.LoopToggleButton.IsChecked = true;
				StagePreviewControl._stagePreviewControl.SetToggleButtonState(_isLoop);
			}
			else
			{
				this._isLoop = false;
				this.LoopToggleButton.IsChecked = false;
				StagePreviewControl._stagePreviewControl.SetToggleButtonState(_isLoop);
			}
		}
		#endregion


		private void PreviewControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			TimelineControl._timeLineControl.UseForLostFocus();
		}

		/// <summary>
		/// Records one volume undo step per drag, holding the value from before the drag, and only
		/// when the volume really changed.
		/// </summary>
		private void VolumeSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_oldVolume == CaptureManager.GetVolume())
			{
				return;
			}
			AudioUndoRedoItem newItem = new AudioUndoRedoItem(AudioActionType.Volume);
			newItem.Volume = _oldVolume;
			HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(newItem);
		}

		private void VolumeSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_oldVolume = CaptureManager.GetVolume();
		}

        /// <summary>
        /// Called when the user edits the time code; the timeline and player then follow the typed
        /// time.
        /// </summary>
        public void OnTimeCodeChange(double time)
		{
			UpdateTimeCode(time, true);
		}

		/// <summary>
		/// A seek that lands on the time already shown returns at once, and negative times become
		/// 0. With updateTimeline the typed time is limited to the project end; for example, end 30
		/// and typed 45 show 30. The active view then seeks there and its playhead moves. Without
		/// it the display shows newTime after a seek, otherwise the project end.
		/// </summary>
		public void UpdateTimeCode(double newTime, bool updateTimeline = false, bool fromSeek = false)
		{
			if (fromSeek && newTime == TimeCodeControl.CurrentTime)
				return;

			if (newTime < 0 ) newTime = 0;

			SequenceModel sequenceModel =TimelineControl._timeLineControl.DataContext as SequenceModel;

			double maxEnd = 0;
			foreach (var track in sequenceModel.TrackModels)
			{
				if (track.ClipModels.Count == 0) continue;
				if (maxEnd < track.ClipModels.Last().ClipOut)
					maxEnd = track.ClipModels.Last().ClipOut;
			}

			if (fromSeek)
				maxEnd = newTime;
			if (updateTimeline)
			{
				if (newTime < maxEnd)
				{
					maxEnd = newTime;
					TimeCodeControl.UpdateTime(maxEnd, false);
				}
				else
					TimeCodeControl.UpdateTime(maxEnd);
				
				if (IsRecordView)
				{
					Seek(TimeCodeControl.CurrentTime, ViewType.Record);
					TimelineControl._timeLineControl.RulerSlider.CurrentValue = TimeCodeControl.CurrentTime;
				}
				else
				{
					Seek(TimeCodeControl.CurrentTime, ViewType.Edit);
					TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue = TimeCodeControl.CurrentTime;
				}
			}
			else
				TimeCodeControl.UpdateTime(maxEnd, false);
		}

		/// <summary>
		/// Closes gaps on the first MultiCam track only. Each group of linked clips that starts
		/// after the running end is shifted left by the gap; example: unlinked clips 0..5 and 8..12
		/// become 0..5 and 5..9. An empty MultiCam track ends the method at once.
		/// </summary>
		public void RemoveEmptyBeforeExport(ref List<Track> trackList)
		{
			foreach (var track in trackList)
			{
				List<Sequence.Range> ranges = new List<Sequence.Range>();
				if (track.Type != Track.TrackType.MultiCam)
					continue;

				int count = track.GetClipCount();
				if (count == 0)
				{
					return;
				}

				int index = 0;
				double startTime = 0.0;

				while (index <= (count - 1))
				{
					Clip clip = track.GetClip(index);

					ulong next = clip.Id;
					
					if (clip.ClipIn > startTime)
					{
						Sequence.Range range = new Sequence.Range();
						range.clipIn = clip.ClipIn;
						double move = clip.ClipIn - startTime;
						range.Move = move;

						// Every clip in a linked chain moves by the same amount, so the chain
						// keeps its internal spacing.
						while (track.IsLinkNextClip(next))
						{
							Clip c1 = track.GetClip( -1, next);
							int index1 = track.GetClipIndex(c1.Id);
							Clip c2 = track.GetClip(index1 + 1);

							c1.ClipIn -= move;
							c1.ClipOut -= move;

							next = c2.Id;
						}

						Clip lastClip = track.GetClip( -1, next);
						range.clipOut = lastClip.ClipOut;
						double pos = lastClip.ClipOut;
						lastClip.ClipIn -= move;
						lastClip.ClipOut -= move;
						startTime = lastClip.ClipOut;

						index = track.GetClipIndex(lastClip.Id) + 1;
					}
					else
					{
						startTime = clip.ClipOut;

						while (track.IsLinkNextClip(next))
						{
							Clip c1 = track.GetClip( -1, next);
							int index1 = track.GetClipIndex(c1.Id);
							Clip c2 = track.GetClip(index1 + 1);

							next = c2.Id;
						}

						Clip lastClip = track.GetClip( -1, next);
						startTime = lastClip.ClipOut;

						index = track.GetClipIndex(lastClip.Id) + 1;
					}

				}
				break;
			}
		}

		/// <summary>
		/// Hit-tests PIP cameras with fractions scaled to a fixed 800x450 canvas. The last matching
		/// camera wins, and 0 is used when none matches. The timeline then selects that track and
		/// drops its clip selection.
		/// </summary>
		private void PreviewCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			Point p = e.GetPosition(element);
			UInt64 trackId = 0;

			foreach (PreviewCamera cam in cameras)
			{
				if (cam.IsPIP)
				{
					double h = cam.CameraHeight;
					
					Rect r = new Rect(cam.PercentX * 800, cam.PercentY * 450, cam.CameraWidth, cam.CameraHeight);
					if (r.Contains(p))
					{
						trackId = cam.TrackId;
					}
				}
			}
			TimelineControl._timeLineControl.SelectTrack(trackId);
			TimelineControl._timeLineControl.DeselectCurrentClip();
		}

		/// <summary>
		/// Re-seeks the active view at its own playhead, except in Record view while recording,
		/// then refreshes the edit buttons.
		/// </summary>
		public void SeekCurrent()
		{
			if (IsRecordView)
			{
				if (IsRecording)
				{
					return;
				}
				Seek(TimelineControl._timeLineControl.RulerSlider.CurrentValue, ViewType.Record);
			}
			else
			{
				Seek(TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue, ViewType.Edit);
			}
			TimelineControl._timeLineControl.UpdateEditButtonState();
			TimelineControl._timeLineControl.UpdateEditButtonsEx();
		}
	}
}
