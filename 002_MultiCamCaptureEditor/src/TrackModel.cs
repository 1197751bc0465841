/*
 * Wraps one timeline track as a bindable model. The constructor copies the track's type, height,
 * id, clip list and chroma setting into backing fields. Refresh later pushes a newer Track through
 * the public setters, so only changed values raise PropertyChanged. Clips are mirrored index by
 * index into an observable ClipModel list that is reused, extended or trimmed rather than
 * replaced. When the track has a Source, its record is looked up through DBManager.FindRecord and
 * the camera and microphone ids and names are read from it. Neither the constructor nor Refresh
 * touches the brush properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;

namespace MultiCamCaptureEditor
{
    public class TrackModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Writes straight to the fields rather than through the setters, so no change
        /// notifications fire during construction. ClipCount and the number of ClipModels both come
        /// from GetClipCount.
        /// </summary>
        public TrackModel(Track track)
        {
            _track = track;
            _trackType = track.Type;
            _trackHeight = track.Height;
            _trackSoure = track.Source;
            _clipCount = track.GetClipCount();
            var len = track.GetClipCount();
            _trackId = track.Id;
            _borderSelector = Visibility.Collapsed;
            // Each clip gets its own ClipModel in track order, so ClipModels index i matches track
            // clip i, which Refresh relies on.
            for(int i = 0; i < len; ++i)
            {
                var clip = track.GetClip(i, UInt64.MaxValue);
                _clipModels.Add(new ClipModel(clip));
            }

            if (track.Source != null)
            {
                // The record and its index are passed by ref. The index field keeps its value
                // between calls, because Refresh hands the same field to FindRecord again.
                DBManager.FindRecord(
          ref _trackMCCCameraRecord,
          track.Source.RecordID,
          ref _trackMCCCameraRecordIndex);

                // Read only when Source is non-null. Otherwise the camera and mic strings stay at
                // their default null.
                _cameraId = _trackMCCCameraRecord.GetCameraId();
                _cameraName = _trackMCCCameraRecord.GetCameraName();
                _micId = _trackMCCCameraRecord.GetMicId();
                _micName = _trackMCCCameraRecord.GetMicName();
            }
          
            _chromaSetting = track.ChromaSetting;

        }

        /// <summary>
        /// Assigns through the public properties so bindings see only the values that changed.
        /// TrackSoure is not assigned here, so it keeps the Source captured by the constructor.
        /// </summary>
        public void Refresh(Track track)
        {
            _track = track;
            TrackType = track.Type;
            TrackHeight = track.Height;
            ClipCount = track.GetClipCount();
            TrackId = track.Id;
            var len = track.GetClipCount();

            // Tested after TrackType has been set above, so it uses the refreshed type. For a Main
            // or Keystroke track it recomputes the preview's export button from the latest
            // document, which is not necessarily the one that holds this track.
            if (_trackType == Track.TrackType.Main || _trackType == Track.TrackType.Keystroke)
            {
                int mainId = DocumentManager.GetLatestDocuemntID();
                int trackLen = DocumentManager.GetDocument(mainId).Sequence.GetKeystrokeTrack().GetClipCount();

                // Totals the clips on the keystroke track and on track 0. Example: 0 keystroke
                // clips and 2 on track 0 give 2, which allows export, while 0 and 0 keep the
                // button disabled.
                trackLen += DocumentManager.GetDocument(mainId).Sequence.GetTrack(0).GetClipCount();

                // The button is enabled only when export is otherwise allowed, at least one of
                // those clips exists, and recording is off.
                PreviewControl._previewControl.ExportButtonEnable = (PreviewControl._previewControl.CanExportButtonEnable && trackLen !=0  && PreviewControl._previewControl.IsRecording == false);
            }

            for (int i = 0; i < len; ++i)
            {
                var clip = track.GetClip(i, UInt64.MaxValue);
                // Same index-aligned scheme as the constructor: reuse the ClipModel at i when it
                // exists, and append one when the list has exactly i items.
                if (_clipModels.Count == i)
                {
                    _clipModels.Add(new ClipModel(clip));
                }
                else
                {
                    _clipModels[i].Refresh(clip);
                }
            }
            var length = _clipModels.Count;
            // Removes surplus models at index len until the counts match. Example: with 4 models
            // and 2 clips, passes i=2 and i=3 each remove index 2, leaving 2.
            for (int i = len; i < length; ++i)
                _clipModels.RemoveAt(len);


            // When Source is null, the camera and mic values from the previous refresh or the
            // constructor are kept rather than cleared.
            if (track.Source != null)
            {
                DBManager.FindRecord(
          ref _trackMCCCameraRecord,
          track.Source.RecordID,
          ref _trackMCCCameraRecordIndex);
                CameraId = _trackMCCCameraRecord.GetCameraId();
                CameraName = _trackMCCCameraRecord.GetCameraName();
                MicId = _trackMCCCameraRecord.GetMicId();
                MicName = _trackMCCCameraRecord.GetMicName();
            }
          
            ChromaSetting = track.ChromaSetting;

        }

        /// <summary>
        /// Uses the ClipOut of the last ClipModel as the track's end, relying on the list's order.
        /// An empty track returns 0.
        /// </summary>
        public double GetLargestClipOut()
        {
      
            if (_clipModels.Count != 0)
                return _clipModels.Last().ClipOut;
            else
                return 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public ObservableCollection<ClipModel> ClipModels
        {
            get
            {
                return _clipModels;
            }

        }

        public Track.TrackType TrackType
        {
            get
            {
                return _trackType;
            }
            set
            {
                if (_trackType != value)
                {
                    _trackType = value;
                    OnPropertyChanged("TrackType");
                }
            }

        }

        public double TrackHeight
        {
            get
            {
                return _trackHeight;
            }
            set
            {
                if (_trackHeight != value)
                {
                    _trackHeight = value;
                    OnPropertyChanged("TrackHeight");
                }
            }
        }

        /// <summary>
        /// Set from GetClipCount on each refresh, separately from ClipModels, which is reconciled
        /// to the same count.
        /// </summary>
        public int ClipCount
        {
            get
            {
                return _clipCount;
            }
            set
            {
                if (_clipCount != value)
                {
                    _clipCount = value;
                    OnPropertyChanged("ClipCount");

                }

            }
        }

        public String CameraName
        {
            get
            {
                return _cameraName;
            }
            set
            {
                if (_cameraName != value)
                {
                    _cameraName = value;
                    OnPropertyChanged("CameraName");
                    
                }

            }
        }

        public String CameraId
        {
            get
            {
                return _cameraId;
            }
            set
            {
                if (_cameraId != value)
                {
                    _cameraId = value;
                    OnPropertyChanged("CameraId");

                }

            }
        }

        public String MicId
        {
            get
            {
                return _micId;
            }
            set
            {
                if (_micId != value)
                {
                    _micId = value;
                    OnPropertyChanged("MicId");

                }

            }
        }

        public String MicName
        {
            get
            {
                return _micName;
            }
            set
            {
                if (_micName != value)
                {
                    _micName = value;
                    OnPropertyChanged("MicName");
                    
                }

            }
        }

        public Source TrackSoure
        {
            get
            {
                return _trackSoure;
            }
            set
            {
                if (_trackSoure != value)
                {
                    _trackSoure = value;
                    OnPropertyChanged("TrackSoure");
                }
            }
        }

        /// <summary>
        /// Set to Collapsed by the constructor and never changed by Refresh, so only outside
        /// callers change it.
        /// </summary>
        public Visibility BorderSelector
        {
            get
            {
                return _borderSelector;
            }
            set
            {
                if (_borderSelector != value)
                {
                    _borderSelector = value;
                    OnPropertyChanged("BorderSelector");
                }
            }
        }

        public UInt64 TrackId
        {
            get
            {
                return _trackId;
            }
            set
            {
                if (_trackId != value)
                {
                    _trackId = value;
                    OnPropertyChanged("TrackId");
                }
            }
        }

        public Track.ChromaKeySetting ChromaSetting
        {
            get
            {
                return _chromaSetting;
            }
            set
            {
                // Compares the two settings by their ToString text, so a new value whose text
                // matches the stored one is ignored and raises no notification.
                if (value.ToString() != _chromaSetting.ToString())
                {
                    _chromaSetting = value;
                    OnPropertyChanged("ChromaSetting");
                }
            }
        }

        private MCCCameraRecord _trackMCCCameraRecord;
        private Track.TrackType _trackType;
        //
        // 摘要:
        //  Clip array
        private ObservableCollection<ClipModel> _clipModels = new ObservableCollection<ClipModel>();
        private double _trackHeight;
        private int _clipCount;
        private String _cameraName;
        private String _cameraId;
        private String _micId;
        private String _micName;
        private int _trackMCCCameraRecordIndex = 0;
        private Track _track = null;
        private Source _trackSoure;
        private Visibility _borderSelector;
        private UInt64 _trackId;
        private Track.ChromaKeySetting _chromaSetting;
        /// <summary>
        /// The brush setters compare by reference, so assigning a different brush instance with the
        /// same color still notifies.
        /// </summary>
        public SolidColorBrush TopBorderBrush
        {
            get
            {
                return _topBorderBrush;
            }
            set
            {
                if (_topBorderBrush != value)
                {
                    _topBorderBrush = value;
                    OnPropertyChanged("TopBorderBrush");
                }
            }
        }

        public SolidColorBrush BorderBrush
        {
            get
            {
                return _borderBrush;
            }
            set
            {
                if (_borderBrush != value)
                {
                    _borderBrush = value;
                    OnPropertyChanged("BorderBrush");
                }
            }
        }

        public SolidColorBrush GridBackGroundBrush
        {
            get
            {
                return _gridBackGroundBrush;
            }
            set
            {
                if (_gridBackGroundBrush != value)
                {
                    _gridBackGroundBrush = value;
                    OnPropertyChanged("GridBackGroundBrush");
                }
            }
        }
        /// <summary>
        /// The defaults are black borders and a transparent grid background, and nothing in this
        /// class changes them.
        /// </summary>
        private SolidColorBrush _topBorderBrush = new SolidColorBrush(Colors.Black);
        private SolidColorBrush _borderBrush = new SolidColorBrush(Colors.Black);
        private SolidColorBrush _gridBackGroundBrush = new SolidColorBrush(Colors.Transparent);
       
    }

}
