/*
 * Undo and redo of picture-in-picture changes on one camera track in the latest document. DoAction
 * applies the state this item stores. Before changing anything, it fills a new item with the
 * track's current state, so that item can reverse the change, and passes it to DoActionEnd.
 * Executing an Add item removes the track and yields a Delete item; executing a Delete item
 * reinserts the stored track and yields an Add item. All work goes through static control
 * instances: timeline, preview, stage preview, library and main window.
 */
using System.Linq;
using System.Windows;
using MultiCamCaptureEditor.Model;

namespace MultiCamCaptureEditor
{
    public class PIPUndoRedoItem : BaseTrackUndoRedoItem
    {
        #region Private Members
        /// <summary>
        /// Chooses the branch DoAction takes.
        /// </summary>
        private PIPActionType _PIPActionType;
        private ulong _selectCameraTrackId;
        /// <summary>
        /// Preview rectangle applied by Position and Move, and passed to AddPIP when a deleted
        /// track is restored.
        /// </summary>
        private PipPosition _position;
        /// <summary>
        /// Track-head button style that is restored along with the position.
        /// </summary>
        private System.Windows.Style _positionStyle;
        private PipPosition _trackHeadPosition;
        /// <summary>
        /// Corner icon kept apart from the rectangle, because AddPIP does not keep it.
        /// </summary>
        public PipIconPosition _trackPIPIconPosition;
		
        #endregion

        #region Constructor
        public PIPUndoRedoItem()
            : base(ActionType.PIPAction)
        {
			// Both positions start as zero rectangles rather than null, so DoAction can Copy into
			// a fresh item's Position.
			_position = new PipPosition(0, 0, 0, 0);
            _trackHeadPosition = new PipPosition(0, 0, 0, 0);
        }

        public PIPUndoRedoItem(PIPActionType type)
            : base(ActionType.PIPAction)
        {
			_position = new PipPosition(0, 0, 0, 0);
            _trackHeadPosition = new PipPosition(0, 0, 0, 0);
            _PIPActionType = type;
        }
        #endregion
        #region Public Member
        public PIPActionType PIPActionType
        {
            get { return _PIPActionType; }
            set { _PIPActionType = value; }
        }

        public PipPosition Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public System.Windows.Style PositionStyle
        {
            get { return _positionStyle; }
            set { _positionStyle = value; }
        }

        public ulong SelectCameraTrackId
        {
            get { return _selectCameraTrackId; }
            set { _selectCameraTrackId = value; }
        }

        public PipIconPosition TrackPIPIconPosition
        {
            get { return _trackPIPIconPosition; }
            set
            {
                if (_trackPIPIconPosition != value)
                {
                    _trackPIPIconPosition = value;
                }
            }
        }
        #endregion


        #region Public Methods
        public override void DoAction()
        {
            // Reverse item: every value written to it below is read before the track or UI is
            // changed.
            PIPUndoRedoItem item = new PIPUndoRedoItem();
            item.TrackID = TrackID;
            Document document = DocumentManager.GetDocument(DocumentManager.GetLatestDocuemntID());
            Sequence sequence = document.Sequence;

            Track track;
            Model.TrackHeadModel trackheadModel;
            switch (this.PIPActionType)
            {
                case PIPActionType.Position:
                    {
                        item.PIPActionType = PIPActionType.Position;
                        track = sequence.GetTrack(TrackID);
                        // First throws if no track head has this TrackID.
                        trackheadModel = (TimelineControl._timeLineControl.DataContext as SequenceModel).TrackHeadModels.First(head => head.TrackId == TrackID);
                        item.PositionStyle = trackheadModel.PIPButtonStyle;
                        // Copy writes the track's current rectangle into the item's own
                        // zero-initialised PipPosition.
                        item.Position.Copy(track.PIPPosition);
                        item.TrackPIPIconPosition = track.PIPIconPosition;

                        // Only after capture are this item's style, corner and rectangle applied
                        // to the head, the track and the preview.
                        trackheadModel.PIPButtonStyle = PositionStyle;
                        trackheadModel.TrackPIPIconPosition = TrackPIPIconPosition;
                        track.PIPIconPosition = TrackPIPIconPosition;
                        PreviewControl._previewControl.ChangePipPositionEx(PreviewControl._previewControl.Previewcanvas, TrackID, Position);
                    }
                    break;
                case PIPActionType.Move:
                    {
                        item.PIPActionType = PIPActionType.Move;
                        track = sequence.GetTrack(TrackID);
                        // Move captures and restores only the rectangle, leaving style and corner
                        // alone.
                        item.Position.Copy(track.PIPPosition);

                        PreviewControl._previewControl.ChangePipPositionEx(PreviewControl._previewControl.Previewcanvas, TrackID, Position);
                        // Re-seeks the current position so the moved overlay shows without
                        // playback.
                        PreviewControl._previewControl.SeekCurrent();
                    }
                    break;
                case PIPActionType.Add:
                    {
                        // Undoing an add is a delete, so the reverse item re-adds the track.
                        item.PIPActionType = PIPActionType.Delete;
                        track = sequence.GetTrack(TrackID);
                        trackheadModel = (TimelineControl._timeLineControl.DataContext as SequenceModel).TrackHeadModels.First(head => head.TrackId == TrackID);

                        ClearSecondaryDoAction();

                        item.PositionStyle = trackheadModel.PIPButtonStyle;
                        item.Position.Copy(track.PIPPosition);
                        item.TrackPIPIconPosition = track.PIPIconPosition;
                        // The track object, its index and the selection are kept so a later Delete
                        // item can reinsert the same track at the same place.
                        item.DeletedTrack = track;
                        item.TrackID = track.Id;
                        item.TrackIndex = sequence.GetTrackIndex(track.Id);
                        item.SelectedTrackID = TimelineControl._timeLineControl.SelectTrackId;

                        // The stage preview holds its own PIP camera only in multi mode, so it is
                        // cleared only then.
                        PreviewControl._previewControl.RemovePipCamera(track.Id);
                        if (MainWindow._mainWindow.isMulti) StagePreviewControl._stagePreviewControl.RemovePipCamera(track.Id);
                        // The decoder is released while the track is still in the sequence.
                        TimelineControl.ReleaseTrackDecoder(track);
                        sequence.RemoveTrack(track.Id);
                        PreviewControl._previewControl.UpdateStartRecordButton();
                        LibraryControl._libraryControl.DeletePIPTrackButton(track.Id);

                        // Restores the selection stored in this item, not the one captured above.
                        TimelineControl._timeLineControl.SelectTrackId = SelectedTrackID;
                        item.SecondaryManager = SecondaryManager;
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                    }
                    break;
                case PIPActionType.Delete:
                    {
                        item.PIPActionType = PIPActionType.Add;
                        int currDocId = MainWindow._mainWindow.DocId;
                        // Reinserts the kept track at its old index.
                        sequence.AddTrack(DeletedTrack, TrackIndex, false);

                        item.SelectedTrackID = TimelineControl._timeLineControl.SelectTrackId;

                        // The stored rectangle is given to the preview before the corner is reset
                        // on the track.
                        PreviewControl._previewControl.AddPIP(TrackID, Position);
                        // AddPIP guesses the corner from Position; the stored one is put back,
                        // and the library gets its PIP button again.
                        DeletedTrack.PIPIconPosition = TrackPIPIconPosition;
                        LibraryControl._libraryControl.AddPIPTrackButton(TrackID);

                        ClearSecondaryDoAction();

                        item.SecondaryManager = SecondaryManager;

                        // The head's style is set after OnDocumentChanged, on the head found by
                        // TrackID, using the style captured at removal.
                        TimelineControl._timeLineControl.SelectTrackId = SelectedTrackID;
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).TrackHeadModels.First(head => head.TrackId == TrackID).PIPButtonStyle = PositionStyle;
                    }
                    break;
                // Other action types change nothing, yet an item with the default action type
                // still reaches DoActionEnd.
                default:
                    break;
            }

            // Hands over the reverse item built above, which holds the state from before this
            // action.
            DoActionEnd(item);
        }
        #endregion
    }
}
