/*
 * Keeps a bindable mirror of one document's sequence for the timeline: two observable lists, one
 * head model and one track model per track, plus the visible window, range and playhead times.
 * Assigning DocID moves the DocumentChanged subscription from the old document to the new one and
 * syncs at once, and each later change event runs the same sync. The sync walks the sequence's
 * tracks by index, refreshing models that exist, appending missing ones and trimming extras, so
 * both lists stay in the sequence's track order. The two length helpers read the synced track
 * models, so they reflect the last sync.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Media;
using MultiCamCaptureEditor.Model;
namespace MultiCamCaptureEditor
{
    //
    // 摘要:
    //  Manager the timelinecontrol's trackhead and tracksmodels
    public class SequenceModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged only when a listener is attached. Every setter below calls it
        /// only after the stored value actually differs, so repeating an assignment with the same
        /// number raises nothing.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Each of the two lists is one collection instance, created with the field and never
        /// reassigned, so bindings stay attached while OnDocumentChanged adds, refreshes and
        /// removes items in place.
        /// </summary>
        public ObservableCollection<TrackHeadModel> TrackHeadModels
        {
            get {
                return _TrackHeadModels;
            }
        }

        public ObservableCollection<TrackModel> TrackModels
        {
            get
            {
                return _trackModels;
            }
        }

        public double VisibleStartTime
        {
            get
            {
                return _visibleStart;
            }
            set
            {
                // Doubles are compared exactly, so any nonzero difference, however small, counts
                // as a change and notifies.
                if (_visibleStart != value)
                {
                    _visibleStart = value;
                    OnPropertyChanged("VisibleStartTime");
                }
            }
        }

        public double VisibleTimespan
        {
            get
            {
                return _visibleTimespan;
            }
            set
            {
                if (_visibleTimespan != value)
                {
                    _visibleTimespan = value;
                    OnPropertyChanged("VisibleTimespan");
                }
            }
        }

        public double RangeStart
        {
            get
            {
                return _rangeStart;
            }
            set
            {
                if (_rangeStart != value)
                {
                    _rangeStart = value;
                    OnPropertyChanged("RangeStart");
                }
            }
        }

        public double RangeEnd
        {
            get
            {
                return _rangeEnd;
            }
            set
            {
                if (_rangeEnd != value)
                {
                    _rangeEnd = value;
                    OnPropertyChanged("RangeEnd");
                }
            }
        }

        public double CurrentTime
        {
            get
            {
                return _currentTime;
            }
            set
            {
                if (_currentTime != value)
                {
                    _currentTime = value;
                    OnPropertyChanged("CurrentTime");
                }
            }
        }

        public double WhiteCurrentTime
        {
            get
            {
                return _whiteCurrentTime;
            }
            set
            {
                if (_whiteCurrentTime != value)
                {
                    _whiteCurrentTime = value;
                    OnPropertyChanged("WhiteCurrentTime");
                }
            }
        }

        public double AlignCurrentTime
        {
            get
            {
                return _alignCurrentTime;
            }
            set
            {
                if (_alignCurrentTime != value)
                {
                    _alignCurrentTime = value;
                    OnPropertyChanged("AlignCurrentTime");
                }
            }
        }

        public int DocID
        {
            get
            {
                return _docId;
            }
            set
            {
                if (_docId != value)
                {
                    // Detaches from the previous document first so a rebind never leaves two
                    // documents driving this model. If GetDocument returns null for either id,
                    // that side of the event wiring is skipped.
                    Document doc = DocumentManager.GetDocument(_docId);
                    if (doc != null)
                        doc.DocumentChanged -= OnDocumentChanged;

                    _docId = value;
                    doc = DocumentManager.GetDocument(_docId);
                    if (doc != null)
                        doc.DocumentChanged += OnDocumentChanged;
                    // Syncs at once instead of waiting for the next DocumentChanged. The handler
                    // ignores its sender and arguments, so passing null for both works.
                    OnDocumentChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Takes the maximum of each track's GetLargestClipOut, starting from 0, so an empty
        /// sequence or tracks with no clips yield 0. Example: tracks ending at 12.5, 40 and 0 give
        /// 40.
        /// </summary>
        public double GetLargestTrackLen()
        {
            double l = 0;
            for(int i = 0; i < _trackModels.Count; ++i)
            {
                double trackMaxlen = _trackModels[i].GetLargestClipOut();
                if (l < trackMaxlen)
                    l = trackMaxlen;
            }

            return l;
        }

        public double GetSourceLargestTrackLen()
        {
            double l = 0;
            for (int i = 0; i < _trackModels.Count; ++i)
            {
                // Skips the Main, PIP, Title and Keystroke track types, so the maximum covers only
                // the other tracks. If every track is one of these types, the result is 0.
                if (_trackModels[i].TrackType == Track.TrackType.Main || _trackModels[i].TrackType == Track.TrackType.PIP || _trackModels[i].TrackType == Track.TrackType.Title || _trackModels[i].TrackType == Track.TrackType.Keystroke)
                    continue;

                double trackMaxlen = _trackModels[i].GetLargestClipOut();
                if (l < trackMaxlen)
                    l = trackMaxlen;
            }

            return l;
        }

        public void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Looks the document up by the current id each time, so it serves both the event and
            // the direct call from DocID. With no document or no sequence, the models are left as
            // they were and no flag changes.
            Document doc = DocumentManager.GetDocument(_docId);
            if (doc == null || doc.Sequence == null)
                return;

            Sequence sequence = doc.Sequence;
            int trackCount = sequence.GetTrackCount();
            // Computed before the loop changes anything, so it records whether the track count
            // differs from the count held since the last sync.
            bool trackState = (trackCount != _trackModels.Count);
            // Index-aligned reconciliation: position i in both lists always matches sequence track
            // i. An item is added only when a list's length equals i, so a list shorter than the
            // sequence grows by one per iteration.
            for (int i = 0; i < trackCount; ++i)
            {
                Track t = sequence.GetTrack(i);
                if (_TrackHeadModels.Count == i)
                {
                    _TrackHeadModels.Add(new TrackHeadModel(t));
                }
                else
                {
                    _TrackHeadModels[i].Refresh(t);
                }

                if (_trackModels.Count == i)
                {
                    _trackModels.Add(new TrackModel(t));
                }
                else
                {
                    _trackModels[i].Refresh(t);
                }
            }
            var len = _TrackHeadModels.Count;
            // Trims surplus models from the end by removing at index trackCount repeatedly.
            // Example: with 5 models and 3 tracks, passes i=3 and i=4 each remove index 3, leaving
            // 3. len is captured first because the count shrinks during the loop.
            for (int i = trackCount; i < len; ++i)
            {
                _TrackHeadModels.RemoveAt(trackCount);
            }

            len = _trackModels.Count;
            for (int i = trackCount; i < len; ++i)
            {
                _trackModels.RemoveAt(trackCount);
            }
            // Clears the AddCamOrCap setting flag on every sync that gets past the early return,
            // whether or not any track changed.
            SettingManager.GetData().AddCamOrCap = false;
            if (trackState)
            {
                // Only when the track count changed, this applies the selected state again for the
                // timeline's currently selected track id, because track models may have been added
                // or removed.
                TimelineControl._timeLineControl.SetSelectTrackState(TimelineControl._timeLineControl.SelectTrackId, true);
            }
        }

        private ObservableCollection<TrackHeadModel> _TrackHeadModels = new ObservableCollection<TrackHeadModel>();
        private ObservableCollection<TrackModel> _trackModels = new ObservableCollection<TrackModel>();
        private double _visibleStart = 0;
        private double _visibleTimespan = 90; // 1.5 Min
        private double _rangeStart = 0;
        private double _rangeEnd = 90;
        private double _currentTime = 0;
        private double _whiteCurrentTime = 0;
        private double _alignCurrentTime = -1;
        /// <summary>
        /// Starts at -1, so assigning any other id through DocID counts as a change and triggers
        /// the first sync.
        /// </summary>
        private int _docId = -1;
    }
}
