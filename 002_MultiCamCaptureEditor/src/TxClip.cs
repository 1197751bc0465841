/*
 * A transition clip linked to an optional left and right neighbour on its track. UpdateTxDuration
 * resizes the transition by trimming the neighbours and moving its own in and out points,
 * snapshots the document beforehand as the undo item's old sequence, removes the transition from
 * its track when the new duration is zero, and refreshes that track's model in the timeline view.
 */
using MultiCamCaptureEditor.Model;
using System.Linq;

namespace MultiCamCaptureEditor
{
    public class TxClip : Clip
    {

        public TxClip()
        {
            _leftClip = null;
            _rightClip = null;
            Type = ClipType.Transition;
        }

        /// <summary>
        /// The neighbour links are private to this class, so both always start null here and must
        /// be set afterwards.
        /// </summary>
        public TxClip(Clip clip) : base(clip, false)
        {
            _leftClip = null;
            _rightClip = null;
            Type = ClipType.Transition;
        }

        public Clip LeftClip
        {
            set { _leftClip = value; }
            get { return _leftClip; }
        }

        public Clip RightClip
        {
            set { _rightClip = value; }
            get { return _rightClip; }
        }
        public TxItemModel TxItem
        {
            set { _txItem = value; }
            get { return _txItem; }
        }
        // Update the duration of TX clip
        public BaseUndoRedoItem UpdateTxDuration(double dDuration, bool withHistory = false)
        {
            BaseUndoRedoItem item = new BaseUndoRedoItem();
            // Taken before any point moves, so undo restores the layout from before the resize.
            item.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
            if (_leftClip != null && _rightClip != null)
            {
                // Growth is split evenly around the cut: from Duration 2 to 4 the delta is 1, so
                // the left clip ends 1 earlier, the right starts 1 later, and MarkOut grows by 2.
                double dDelata = (dDuration - Duration) * 0.5;
                _leftClip.ClipOut -= dDelata;
                _leftClip.MarkOut -= dDelata;
                _rightClip.ClipIn += dDelata;
                _rightClip.MarkIn += dDelata;
                ClipIn -= dDelata;
                ClipOut += dDelata;
                MarkOut += dDuration - Duration;
            }
            else if (_leftClip != null)
            {
                // With only a left neighbour, the whole change comes out of that clip's end and
                // the transition's start moves earlier by the same amount.
                double dDelta = dDuration - Duration;
                LeftClip.ClipOut -= dDelta;
                LeftClip.MarkOut -= dDelta;
                ClipIn -= dDelta;
                MarkOut += dDelta;
            }
            else if (_rightClip != null)
            {
                // With only a right neighbour, the whole change is taken from that clip's start
                // and the transition's end moves later.
                double dDelta = dDuration - Duration;
                _rightClip.ClipIn += dDelta;
                _rightClip.MarkIn += dDelta;
                ClipOut += dDelta;
                MarkOut += dDelta;
            }
            int iDocId = DocumentManager.GetLatestDocuemntID();

            // The track is read before a possible removal so its Id can still locate the track
            // model; Single throws unless exactly one model has that Id.
            Track mainTrack = ClipTrack;
            if (dDuration == 0.0)
            {
                // Remove the TX clip from timeline if it can't be added to timeline.
                mainTrack.RemoveClip(-1, 0, this, true);
            }

            (TimelineControl._timeLineControl.DataContext as SequenceModel)
                .TrackModels.Single(trackModel => trackModel.TrackId == mainTrack.Id).Refresh(mainTrack);
            // Only a zero-length removal recorded in history returns null; every other call hands
            // the item back for the caller to record.
            if (dDuration == 0.0 && withHistory)
            {
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(item, true);
                return null;
            }
            else
            {
                return item;
            }
        }
        private Clip _leftClip;
        private Clip _rightClip;
        private TxItemModel _txItem;
    }
}
