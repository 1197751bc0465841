/*
 * Builds clips and tracks from database records, adds them to a document's sequence, and keeps
 * whole-sequence snapshots for undo and redo. DocObjCreator turns a file or camera record into a
 * clip or track whose source carries the record's GUID. DocumentActions finds the document by id
 * and the track by id before it inserts anything. For history, GlobalUndoAdd pushes a copy of the
 * current sequence onto the global undo stack. Undoing or redoing an item swaps its copy in as the
 * document's sequence and pushes a fresh copy of the replaced state onto the opposite stack, while
 * items with a secondary manager keep a nested history of their own.
 */
using System; 
using System.Collections.Generic;

namespace MultiCamCaptureEditor
{
    //全局公用
    internal static class DocObjCreator
    {
        /// <summary>
        /// Without a record the clip gets no source; with one, its FileSource is named by the
        /// record's display name and points back to the record through its GUID.
        /// </summary>
        public static Clip CreateClipFrom(MCCFileRecord record)
        {
            if (record == null)
                return new Clip();

            var source = new FileSource(record.GetDisplayName());
            source.RecordID = record.GetGUID();
            var clip = new Clip();
            clip.Source = source;
            return clip;
        }

        /// <summary>
        /// Same pattern as CreateClipFrom, for tracks: a null record yields a plain generated track
        /// of the given type, otherwise a RecordSource carrying the camera record's GUID is
        /// attached.
        /// </summary>
        public static Track CreateTrackFrom(Track.TrackType type, MCCCameraRecord record)
        {
            if (record == null)
                return Track.GenerateTrack(type);

            var source = new RecordSource();
            source.RecordID = record.GetGUID();
            var track = Track.GenerateTrack(type);
            track.Source = source;
            
            return track;
        }
    }

    internal static class DocumentActions
    { 
        /// 往文档Document的Sequence的轨道track上添加一个剪辑clip
        /// 
        /// 文档ID
        /// 轨道ID
        /// 待添加的剪辑
        public static Clip AddClip(int docId, ulong id, double clipIn, double markIn, double markOut,
            Clip.ClipType type, int recordIndex,int sourceIndex = 0)
        {
            // Looks the file record up by its database index, then defers to the overload taking a
            // record; if the lookup leaves the record null, a clip without a source is created.
            MCCFileRecord record = null;
            DBManager.GetRecord(ref record, recordIndex);

            return AddClip(docId, id, clipIn, markIn, markOut, type, record, sourceIndex);
        }

        public static Clip AddClip(int docId, ulong id, double clipIn, double markIn, double markOut,
           Clip.ClipType type, Guid recordGuid, int sourceIndex)
        {
            MCCFileRecord record = null;
            int recordIndex = -1;
            // Only the record found for the GUID is passed on and the reported index is dropped; a
            // failed search leads to a clip without a source.
            DBManager.FindRecord(ref record, recordGuid,ref recordIndex);

            return AddClip(docId, id, clipIn, markIn, markOut, type, record, sourceIndex);
        }

        /// <summary>
        /// Returns null without side effects when the document, its sequence or the track with this
        /// id is missing; otherwise the new clip is added to that track and returned.
        /// </summary>
        public static Clip AddClip(int docId, ulong id, double clipIn, double markIn, double markOut,
            Clip.ClipType type, MCCFileRecord record = null, int sourceIndex = 0)
        {
            Document doc = DocumentManager.GetDocument(docId);
            if (doc == null || doc.Sequence == null)
                return null;

            Track track = doc.Sequence.GetTrack(id);
            if (track == null)
                return null;

            Clip clip = null;
            // Keystroke clips are created as KeystrokeClip and ignore any record passed in.
            if (type == Clip.ClipType.Keystroke)
            {
                clip = new KeystrokeClip();
            }
            else
            {
                if (record == null)
                    clip = new Clip();
                else
                {
                    clip = DocObjCreator.CreateClipFrom(record);
                }
            }
            clip.ClipIn = clipIn;
            clip.MarkIn = markIn;
            clip.MarkOut = markOut;

            // The timeline end is the start plus the marked source length: clipIn 10, markIn 2,
            // markOut 5 gives ClipOut 13. A markOut below markIn would put the end before the
            // start.
            clip.ClipOut = clip.ClipIn + clip.MarkOut - clip.MarkIn;
            clip.Type = type;
            clip.SourceIndex = sourceIndex;

            track.AddClip(clip, true);
            return clip;
        }

        /// 添加的track在sequence中的下标，-1表示缺省的末尾
        public static ulong AddTrack(int docId, Track.TrackType type, MCCCameraRecord record=null, int insertIndex  = -1)
        {
            Document doc = DocumentManager.GetDocument(docId);
            // ulong.MaxValue signals failure, the same value UpdateSequence treats as no track to
            // select.
            if (doc == null || doc.Sequence == null)
                return ulong.MaxValue;

            Track track;
            if (record != null)
                track = DocObjCreator.CreateTrackFrom(type, record);
            else
                track = Track.GenerateTrack(type);

            // -1 appends through Sequence.AddTrack(Track), which also names the track and keeps
            // PIP tracks grouped; any other index inserts exactly there, naming the track but
            // without the PIP grouping.
            if(insertIndex == -1)
            {
                doc.Sequence.AddTrack(track);
			 }
			 else
			 {
					doc.Sequence.AddTrack(track, insertIndex, true);
				}
				return track.Id;
        }

        ///  在第docId个文档Document的Sequence中添加一个类型为type的track
        /// <param name="docId">第docid个文档</param>
        public static ulong AddTrack(int docId, Track.TrackType type, int recordIndex)
        {
            // Resolves the camera record by its database index and appends the track; a failed
            // lookup leaves record null and produces a plain generated track.
            MCCCameraRecord record = null;
            DBManager.GetRecord(ref record, recordIndex);

            return AddTrack(docId, type, record);
        }

        /// <summary>
        /// Returns a deep copy of the document's sequence, used as an undo snapshot; the document
        /// must exist, as there is no null check.
        /// </summary>
        public static Sequence GetReproduction(int docId)
        {
            var doc = DocumentManager.GetDocument(docId);
            return doc.Sequence.GetReproduction();
        }

        /// <summary>
        /// The object passed in becomes the live sequence of the main window's current document,
        /// not a copy, so later edits change that very object.
        /// </summary>
        public static void UpdateSequence(Sequence seq, ulong selectedTrackId = ulong.MaxValue)
{ 
            var doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            doc.Sequence = seq;

            // With the default ulong.MaxValue the timeline selection is left as it is.
            if(selectedTrackId != ulong.MaxValue)
            {
                TimelineControl._timeLineControl.SelectTrackId = selectedTrackId;
            }

            (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);

            // After the model is told the document changed, the timeline's source children and the
            // library item styles are refreshed to match the new sequence.
            TimelineControl._timeLineControl.UpdateSourceChildren(false,true);
            LibraryControl._libraryControl.UpdateSourceItemStyle();
        }
    }

    /// <summary>
    /// Keeps undo and redo stacks of history items; one global instance backs the main window's
    /// buttons, while other instances serve as nested histories.
    /// </summary>
    public class HistoryActionManager
    {
        public static HistoryActionManager GlobalHistoryActionManager = new HistoryActionManager();

        public HistoryActionManager()
        {
        }

        #region 外理Undo Redo
        /// <summary>
        /// Call before an edit: it stores a copy of the current sequence and track selection, so
        /// undoing this item brings back the state as it was at this call. Pending redo steps are
        /// dropped.
        /// </summary>
        public static void GlobalUndoAdd()
        {
            var action = new BaseUndoRedoItem();
            action.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
            action.SelectedTrackID = TimelineControl._timeLineControl.SelectTrackId;
            GlobalHistoryActionManager.AddUndoAction(action, true);
        }


        public Stack<BaseUndoRedoItem> UndoList = new Stack<BaseUndoRedoItem>();
        public Stack<BaseUndoRedoItem> RedoList = new Stack<BaseUndoRedoItem>();
        
        /// <summary>
        /// Marks the item as an undo step owned by this manager, so its DoActionEnd later pushes
        /// the counterpart into this same manager. Only the global instance refreshes the main
        /// window's undo and redo buttons.
        /// </summary>
        public void AddUndoAction(BaseUndoRedoItem item,bool clearRedoStack = false)
        {
            item.Manager = this;
            item.IsUndo = true;
            UndoList.Push(item);
            // New edits pass true so stale redo steps vanish; DoActionEnd uses the default false,
            // so redoing one step keeps the rest of the redo stack.
            if(clearRedoStack)
                RedoList.Clear();
            if (this == GlobalHistoryActionManager)
            {
                MainWindow._mainWindow.UpdateUndoRedoButtonState();
            }
        } 

        /// <summary>
        /// Unlike AddUndoAction it leaves IsUndo unchanged; DoActionEnd sets it to false before
        /// calling.
        /// </summary>
        public void AddRedoAction(BaseUndoRedoItem item)
        {
            item.Manager = this;
            RedoList.Push(item);
            if (this == GlobalHistoryActionManager)
            {
                MainWindow._mainWindow.UpdateUndoRedoButtonState();
            }
        } 

        /// <summary>
        /// Pops the newest undo step, or returns null when the stack is empty; the caller then runs
        /// DoAction on it.
        /// </summary>
        public BaseUndoRedoItem GetUndoAction()
        {
            if (UndoList.Count > 0)
                return UndoList.Pop();

            return null;
        }

        public BaseUndoRedoItem GetRedoAction()
        {
            if (RedoList.Count > 0)
                return RedoList.Pop();

            return null;
        }

        /// <summary>
        /// Drops both histories without running any item.
        /// </summary>
        public void ClearUndoRedoList()
        {
            UndoList.Clear();
            RedoList.Clear();
        }
        #endregion
    }

    /// <summary>
    /// One history step: the sequence snapshot to restore, the track to select afterwards, and
    /// which stack it belongs to. IsUndo decides whether running it records a redo or an undo
    /// counterpart.
    /// </summary>
    public class BaseUndoRedoItem
    {
        private ActionType _actionType;
        private HistoryActionManager _instance;
        private Sequence _oldSeq;
        private bool _isUndo = true;
        /// <summary>
        /// Starts at 0, not ulong.MaxValue, so an item whose SelectedTrackID is never set selects
        /// track id 0 when it runs.
        /// </summary>
        private ulong _selectedTrackId = 0;

        public BaseUndoRedoItem(ActionType actionType)
        {
            _actionType = actionType;
        }

        public BaseUndoRedoItem()
        {
            _actionType = ActionType.FileAction;
        }

        public ActionType ActionType { get { return _actionType; } }
        public HistoryActionManager Manager
        {
            get { return _instance; }
            set { _instance = value; }
        }

        public bool IsUndo
        {
            get { return _isUndo; }
            set { _isUndo = value; }
        }

        public Sequence OldSequence
        {
            get { return _oldSeq; }
            set { _oldSeq = value; }
        }

        public ulong SelectedTrackID
        {
            get { return _selectedTrackId; }
            set { _selectedTrackId = value; }
        }

        /// <summary>
        /// Order matters: the current state is copied into newItem before OldSequence replaces it,
        /// otherwise the counterpart would hold the restored state. Example: undoing after an edit
        /// copies the edited sequence, installs the pre-edit one, and pushes the edited copy onto
        /// the redo stack.
        /// </summary>
        public virtual void DoAction()
        {
            var newItem = new BaseUndoRedoItem();
            newItem.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
            newItem.SelectedTrackID = TimelineControl._timeLineControl.SelectTrackId;
            DocumentActions.UpdateSequence(OldSequence, _selectedTrackId);
            PreviewControl._previewControl.SeekCurrent();
            DoActionEnd(newItem);
        }


        /// <summary>
        /// An item never added to a manager records nothing. Otherwise an undo step pushes item as
        /// a redo step and a redo step pushes it as an undo step, into the same manager, without
        /// clearing its redo stack.
        /// </summary>
        public void DoActionEnd(BaseUndoRedoItem item)
        {
            if (_instance != null)
            {
                if (IsUndo)
                {
                    item.IsUndo = false;
                    _instance.AddRedoAction(item);
                }
                else
                {
                    item.IsUndo = true;
                    _instance.AddUndoAction(item);
                }
            }
        }
    }

    /// <summary>
    /// Adds a private HistoryActionManager so the item can carry nested steps, recorded with
    /// AddSecondaryUndoAction and replayed with ClearSecondaryDoAction.
    /// </summary>
    public class BaseWithSecondaryManagerUndoRedoItem : BaseUndoRedoItem, ActionSecondaryManager
    {
        protected HistoryActionManager _secondaryManager;
        public HistoryActionManager SecondaryManager
        {
            get => _secondaryManager;
            set => _secondaryManager = value; 
        }

        public BaseWithSecondaryManagerUndoRedoItem(ActionType type) : base(type)
        { 
            _secondaryManager = new HistoryActionManager();
        }

        /// <summary>
        /// Runs nested steps newest first. While undo steps exist they are all run, each pushing
        /// its counterpart onto the secondary redo stack; when the undo stack is empty the redo
        /// steps run instead and refill it, so successive calls alternate direction as long as
        /// steps exist.
        /// </summary>
        public void ClearSecondaryDoAction()
        {
            BaseUndoRedoItem item;
            if (_secondaryManager.UndoList.Count != 0)
            {
                while ((item = _secondaryManager.GetUndoAction()) != null)
                {
                    item.DoAction();
                }
            }
            else
            {
                while ((item = _secondaryManager.GetRedoAction()) != null)
                {
                    item.DoAction();
                }
            }
        }

        /// <summary>
        /// The nested redo stack is not cleared here, and no buttons are refreshed because this
        /// manager is not the global one.
        /// </summary>
        public void AddSecondaryUndoAction(BaseUndoRedoItem item)
        {
            _secondaryManager.AddUndoAction(item);
        } 
    }

    /// <summary>
    /// 参杂第二撤销器的Undo Redo Item之 删除轨道
    /// </summary>
    public class BaseTrackUndoRedoItem : BaseWithSecondaryManagerUndoRedoItem
    {
        /// <summary>
        /// Data for a track step: the track's id and position, the removed Track object and a
        /// source index; running the item still uses the inherited snapshot restore.
        /// </summary>
        protected ulong _trackId;
        protected Track _deletedTrack;
        protected int _trackIndex;
        protected int _sourceIndex;

        public BaseTrackUndoRedoItem(ActionType type) : base(type){}

        public ulong TrackID
        {
            get
            {
                return _trackId;
            }
            set
            {
                _trackId = value;
            }
        }

        public int TrackIndex
        {
            get
            {
                return _trackIndex;
            }
            set
            {
                _trackIndex = value;
            }
        }

        public Track DeletedTrack
        {
            get { return _deletedTrack; }
            set { _deletedTrack = value; }
        }

        public int SourceIndex
        {
            get { return _sourceIndex; }
            set { _sourceIndex = value; }
        }
    }

    /// <summary>
    /// A timeline step that, instead of swapping sequences, calls a timeline control command and
    /// records a counterpart of the same type.
    /// </summary>
    public class TimelineUndoRedoItem : BaseUndoRedoItem
    {
        private TimelineActionType _timelineActionType;

        public TimelineUndoRedoItem() : base(ActionType.TimelineAction)
        {
            // The parameterless form makes a waveform step.
            _timelineActionType = TimelineActionType.WaveForm;
        }

        public TimelineUndoRedoItem(TimelineActionType timelineActionType) : base(ActionType.TimelineAction)
        {
            _timelineActionType = timelineActionType;
        }

        /// <summary>
        /// The counterpart has the same action type, so undoing and redoing both call the same
        /// command with true. A type not listed in the switch runs nothing but still records its
        /// counterpart.
        /// </summary>
        public override void DoAction()
        {
            var item = new TimelineUndoRedoItem(_timelineActionType);
            switch (_timelineActionType)
            {
                case TimelineActionType.WaveForm:
                    TimelineControl._timeLineControl.WaveFormAction(true);
                    break;
                case TimelineActionType.MuteAll:
                    TimelineControl._timeLineControl.MuteAll(true);
                    break;
            }

            DoActionEnd(item);
        }
    }
}
