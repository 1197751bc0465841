/*
 * Turns track-level changes into undoable steps: mute, sync, rename, adding and removing tracks,
 * clearing and restoring clips, and file additions. DoAction looks up the track by _trackId in the
 * latest document, records its current state in a new item, applies this item's stored state, and
 * passes the new item to DoActionEnd. Flag changes are written both to the Track and to the
 * matching track head in the timeline's SequenceModel.
 */
using MultiCamCaptureEditor.Model;
using System.Collections.Generic;
using System.Linq;
namespace MultiCamCaptureEditor
{
    public class TrackUndoRedoItem : BaseTrackUndoRedoItem
    {
        private TrackActionType _trackActionType;
        /// <summary>
        /// New flag value for a Mute or Sync step.
        /// </summary>
        private bool _isChecked;
        /// <summary>
        /// Name to apply in a Rename step.
        /// </summary>
        private string _lastDisplayName;
        /// <summary>
        /// Clips passed to RestoreAllClip in a RemoveAll step.
        /// </summary>
        private List<Clip> _trackList = new List<Clip>();

        public TrackUndoRedoItem() : base(ActionType.TrackAction)
        {
            _isChecked = false;
        }
        public TrackUndoRedoItem(TrackActionType type)
            : base(ActionType.TrackAction)
        {
            _trackActionType = type;
            _isChecked = false;
        }

        public TrackActionType TrackActionType
        {
            get { return _trackActionType; }
            set { _trackActionType = value; }
        }
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; }
        }
        public string DisplayName
        {
            get { return _lastDisplayName; }
            set { _lastDisplayName = value; }
        }

        public List<Clip> TrackList
        {
            get { return _trackList; }
            set { _trackList = value; }
        }

        public override void DoAction()
        {
            TrackUndoRedoItem newUndoItem = new TrackUndoRedoItem();
            newUndoItem.TrackID = TrackID;
            int _docId = DocumentManager.GetLatestDocuemntID();
            Document _document = DocumentManager.GetDocument(_docId);
            Sequence _sequence = _document.Sequence;
            // The track is fetched up front for every case, so any case that reads it needs the id
            // to exist in the sequence.
            Track _track = _sequence.GetTrack(_trackId);

            switch (TrackActionType)
            {
                case TrackActionType.Mute:
                    {
                        newUndoItem.TrackActionType = TrackActionType.Mute;
                        // Record the old flag, then set the new one on the track and on the head
                        // model. First needs a head model whose TrackId matches.
                        newUndoItem.IsChecked = _track.SoundOpen;

                        _track.SoundOpen = IsChecked;
                         (TimelineControl._timeLineControl.DataContext as SequenceModel).TrackHeadModels.First(item => item.TrackId == TrackID).TrackSoundOpen = IsChecked;
                        // The preview's UpdateAudioClip runs after the mute change.
                        PreviewControl._previewControl.UpdateAudioClip();
                        break;
                    }
                case TrackActionType.Sync:
                    {
                        newUndoItem.TrackActionType = TrackActionType.Sync;
                        newUndoItem.IsChecked = _track.SyncOpen;

                        _track.SyncOpen = IsChecked;
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).TrackHeadModels.First(item => item.TrackId == TrackID).TrackSyncOpen = IsChecked;
                        break;
                    }
                case TrackActionType.Rename:
                    {
                        newUndoItem.TrackActionType = TrackActionType.Rename;
                        SourceItem item = LibraryControl._libraryControl.GetSourceItem(TrackID);
                        // The old name comes from the library's source item for this track.
                        newUndoItem.DisplayName = item.DisplayName;
                        item.UpdateName(DisplayName);
                        break;
                    }
                case TrackActionType.Add:
                    {
                        // Add is undone by deleting the track. Video and picture tracks are
                        // removed through their library source item, which receives the opposite
                        // step. Other tracks release their decoder, are recorded with their id and
                        // index, and are then removed from the sequence.
                        newUndoItem.TrackActionType = TrackActionType.Delete;
                        ClearSecondaryDoAction();
                        SourceItem item = LibraryControl._libraryControl.GetSourceItem(TrackID);
                        if (_track.Type == Track.TrackType.Video || _track.Type == Track.TrackType.Picture)
                        {
                            if (LibraryControl._libraryControl.RemoveSourceItem(item.SourceIndex))
                            {
                                item.RemoveThis(item.SourceIndex, newUndoItem);
                            }
                        }
                        else
                        {
                            TimelineControl.ReleaseTrackDecoder(_track);

                            newUndoItem.DeletedTrack = _track;
                            newUndoItem.TrackID = _track.Id;
                            // The index is read while the track is still in the sequence.
                            newUndoItem.TrackIndex = _document.Sequence.GetTrackIndex(_track.Id);
                            _sequence.RemoveTrack(_track.Id);
                        }
                        newUndoItem.SecondaryManager = SecondaryManager;
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                        break;
                    }
                case TrackActionType.Delete:
                    {
                        newUndoItem.TrackActionType = TrackActionType.Add;
                        newUndoItem.TrackID = TrackID;
                        // Delete is undone by putting DeletedTrack back at TrackIndex. Video and
                        // picture tracks also get a library source item at SourceIndex, with null
                        // device, audio and setup info.
                        _sequence.AddTrack(DeletedTrack, TrackIndex);
                        if (DeletedTrack.Type == Track.TrackType.Video || DeletedTrack.Type == Track.TrackType.Picture)
                        {
                            LibraryControl._libraryControl.AddSourceItem(DeletedTrack.Id, null, null, null, SourceIndex);
                        }
                        ClearSecondaryDoAction();
                        newUndoItem.SecondaryManager = SecondaryManager;
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                        break;
                    }
                case TrackActionType.RemoveAll:
                    {
                        newUndoItem.TrackActionType = TrackActionType.RestoreAll;
                        // RemoveAll restores the clips held in TrackList and is recorded as
                        // RestoreAll.
                        _track.RestoreAllClip(TrackList);
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                        break;
                    }
                case TrackActionType.RestoreAll:
                    {
                        newUndoItem.TrackActionType = TrackActionType.RestoreAll;
                        // The opposite step is the item that RemoveAllClip returns.
                        newUndoItem = _track.RemoveAllClip();
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                        break;
                    }
                case TrackActionType.AddFile:
                    {
                        // AddFile only hands the secondary manager over; the track itself is left
                        // unchanged.
                        newUndoItem.TrackActionType = TrackActionType.AddFile;
                        ClearSecondaryDoAction();
                        newUndoItem.SecondaryManager = SecondaryManager;
                        break;
                    }
            }
            DoActionEnd(newUndoItem);
        }
    }
}
