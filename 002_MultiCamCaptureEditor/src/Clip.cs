/*
 * Models a clip on the editing timeline: its in and out points and mark points on a source, its
 * track placement, rotation, selection and mark-time display state, seek flags and a cached audio
 * waveform. A clip is built empty with a fresh Id, copied from another clip, or filled from XML
 * through Load. Store writes it back as a "Clip" element. Only the nested source element and the
 * ClipIn, ClipOut, MarkIn and MarkOut values go through XML; callers set the type, tracks and
 * other fields. GetWaveData looks up the source's record, fetches samples from the capture layer
 * and scales them once into a cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Capture;

namespace MultiCamCaptureEditor
{
    public class Clip : DocObject
    {
        /// <summary>
        /// Volatile, so a write on one thread is seen by reads on other threads without a lock.
        /// </summary>
        public volatile bool ClipSeekOnce = false;
        /// <summary>
        /// Shared by every Clip. The default and copy constructors each take the next value,
        /// starting at 0. The eleven-argument constructor does not advance it, so a clip built only
        /// through that constructor keeps Id 0.
        /// </summary>
        static ulong counter = 0;
        public Clip()
        {
            Id = counter++;
            _rotateDegree = 0;
            // A clip built this way starts as its own source clip.
            _sourceClipId = Id;
            _markTimeVisib = Visibility.Collapsed;
            _markTime = -1;
            _audioSyncId = 0;
        }

        /// <summary>
        /// Chains to the full constructor for timing, source, type and track fields, then takes a
        /// fresh Id. Mark time and its visibility are copied only when all is true; otherwise they
        /// reset to -1 and Collapsed. SourceClipId, LeftTxClip, RightTxClip and ChromaSetting are
        /// not carried over, so SourceClipId stays 0 and the chroma setting is a fresh default.
        /// </summary>
        public Clip(Clip clip, bool all = false) :
            this(clip.ClipIn, clip.ClipOut, clip.MarkIn, clip.MarkOut, clip.Source, clip.Type, clip.ClipTrack, clip.SourceIndex, clip.Choosed, clip.SourceTrack, clip.RotateDegree)
        {
            Id = counter++;
            _markTimeVisib = all ? clip.MarkTimeVisib : Visibility.Collapsed;
            _markTime = all ? clip.MarkTime : -1;
            IsRecording = clip.IsRecording;
            IsSeekClipIn = clip.IsSeekClipIn;
            IsSeekClipOut = clip.IsSeekClipOut;
            IsSeekTwoClipUseSource = clip.IsSeekTwoClipUseSource;
            ClipIsSeeking = clip.ClipIsSeeking;
            ClipSeekOnce = clip.ClipSeekOnce;
            // AudioSyncId must be copied before IsWaveForm, because the IsWaveForm setter reads it
            // when deciding whether to accept true.
            AudioSyncId = clip.AudioSyncId;
            IsWaveForm = clip.IsWaveForm;
            // Copies the list reference, so both clips share one waveform list.
            WaveData = clip.WaveData;
        }

        /// <summary>
        /// Stores every argument as given, without range checks. Id and SourceClipId are not
        /// assigned here, so they stay 0 unless the caller sets them.
        /// </summary>
        public Clip(double clipIn, double clipOut, double markIn, double markOut, Source source, Clip.ClipType type, Track track, int souceIndex, Visibility choosed, Track sourceTrack, int rotateDegree)
        {
            _clipIn = clipIn;
            _clipOut = clipOut;
            _markIn = markIn;
            _markOut = markOut;

            _source = source;
            _type = type;
            _clipTrack = track;
            _sourceIndex = souceIndex;
            _choosed = choosed;
            _sourceTrack = sourceTrack;
            _rotateDegree = rotateDegree;
        }

        /// <summary>
        /// The last recognised child that loads as a Source becomes the clip's source. The four
        /// timing attributes are then read, and a missing or unparsable value becomes NaN. Returns
        /// true in every case; all other fields keep their constructor defaults.
        /// </summary>
        public override bool Load(XmlElement ele)
        {
            if (ele.ChildNodes.Count != 0)
            {
                foreach (object i in ele.ChildNodes)
                {
                    // Text or comment nodes give null here, and DocObject.Load returns false for
                    // null, so they are skipped.
                    XmlElement element = i as XmlElement;
                    DocObject TimelineObj;
                    if (DocObject.Load(element, out TimelineObj))
                    {
                        if (TimelineObj is Source) _source = TimelineObj as Source;
                    }
                }
            }
            _clipIn = GlobleString2Double(ele.GetAttribute("ClipIn"), double.NaN);
            _clipOut = GlobleString2Double(ele.GetAttribute("ClipOut"), double.NaN);
            _markIn = GlobleString2Double(ele.GetAttribute("MarkIn"), double.NaN);
            _markOut = GlobleString2Double(ele.GetAttribute("MarkOut"), double.NaN);
            return true;
        }

        /// <summary>
        /// The source is written first, into the new element. If that fails, false is returned and
        /// the element is never attached, so the parent is left unchanged. _source must be set
        /// before this is called.
        /// </summary>
        public override bool Store(XmlDocument doc, XmlElement parent)
        {
            XmlElement clipele = doc.CreateElement("Clip");
            if (!_source.Store(doc, clipele))
                return false;

            // en-US formatting lets Load parse the values back on a machine with any culture.
            clipele.SetAttribute("ClipIn", double2GlobleString(_clipIn));
            clipele.SetAttribute("ClipOut", double2GlobleString(_clipOut));
            clipele.SetAttribute("MarkIn", double2GlobleString(_markIn));
            clipele.SetAttribute("MarkOut", double2GlobleString(_markOut));

            parent.AppendChild(clipele);

            return true;
        }

        #region enum ClipType
        /// <summary>
        /// Each member has an explicit number, so int casts keep their meaning if members are
        /// reordered.
        /// </summary>
        public enum ClipType
        {
            Title = 0,
            Video = 1,
            Audio = 2,
            ScreenCapture = 3,
            Camera = 4,
            Color = 5,
            Transition = 6,
            Picture = 7,
            Keystroke = 8,
            Unknown = 9,
            Empty = 10,
            Copy = 11,
        }
        #endregion

        #region public interface
        #region properity
        public bool ClipIsSeeking
        {
            get;
            set;
        }

        /// <summary>
        /// Like the other setters here, it writes only when the value changes, raises no
        /// notification and does not check ClipIn against ClipOut.
        /// </summary>
        public double ClipIn
        {
            get { return _clipIn; }
            set
            {
                if (_clipIn != value)
                {
                    _clipIn = value;
                }
            }
        }

        public double ClipOut
        {
            get { return _clipOut; }
            set
            {
                if (_clipOut != value)
                {
                    _clipOut = value;
                }
            }
        }

        /// <summary>
        /// Built from the mark points, not ClipIn and ClipOut. For example, MarkIn 2 and MarkOut
        /// 7.5 give 5.5. If either value was loaded as NaN, the result is NaN.
        /// </summary>
        public double Duration
        {
            get { return (MarkOut - MarkIn); }
        }

        public double MarkIn
        {
            get { return _markIn; }
            set
            {
                if (_markIn != value)
                {
                    _markIn = value;
                }
            }
        }

        public double MarkOut
        {
            get { return _markOut; }
            set
            {
                if (_markOut != value)
                {
                    _markOut = value;
                }
            }
        }

        private Clip _leftTxClip;
        /// <summary>
        /// a new start clip at left edit point
        /// </summary>
        public Clip LeftTxClip
        {
            get
            {
                return _leftTxClip;
            }
            set
            {
                _leftTxClip = value;
            }
        }

        private Clip _rightTxClip;
        /// <summary>
        /// a new end clip at right edit point
        /// </summary>
        public Clip RightTxClip
        {
            get
            {
                return _rightTxClip;
            }
            set
            {
                _rightTxClip = value;
            }
        }

        public Source Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                }
            }
        }

        public int RotateDegree
        {
            get { return _rotateDegree; }
            set
            {
                if (_rotateDegree != value)
                {
                    _rotateDegree = value;
                }
            }
        }

        public Clip.ClipType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                }
            }
        }

        public Track ClipTrack
        {
            get { return _clipTrack; }
            set
            {
                if (_clipTrack != value)
                {
                    _clipTrack = value;
                }
            }
        }

        public Track SourceTrack
        {
            get { return _sourceTrack; }
            set
            {
                if (_sourceTrack != value)
                {
                    _sourceTrack = value;
                }
            }
        }

        public int SourceIndex
        {
            get { return _sourceIndex; }
            set
            {
                if (_sourceIndex != value)
                {
                    _sourceIndex = value;
                }
            }
        }

        public Visibility Choosed
        {
            get { return _choosed; }
            set
            {
                if (_choosed != value)
                {
                    _choosed = value;
                }
            }
        }

        #region mark time
        /// <summary>
        /// -1 is the value the constructors use when no mark time is kept.
        /// </summary>
        private double _markTime = -1;
        public double MarkTime
        {
            get { return _markTime; }

            set
            {
                if (_markTime != value)
                {
                    _markTime = value;
                }
            }
        }

        private Visibility _markTimeVisib = Visibility.Collapsed;
        public Visibility MarkTimeVisib
        {
            get { return _markTimeVisib; }

            set
            {
                if (_markTimeVisib != value)
                {
                    _markTimeVisib = value;
                }
            }
        }

        public bool ClipOutNeedUpdate
        {
            get { return _clipOutNeedUpdate; }
            set
            {
                _clipOutNeedUpdate = value;
            }
        }

        public bool ClipInNeedUpdate { get; set; }
        #endregion

        public bool NeedAdjustLength { get; set; }

        public bool IsRecording { get; set; }
        public bool IsSeekClipIn { get; set; }
        public bool IsSeekClipOut { get; set; }
        public bool IsSeekTwoClipUseSource { get; set; }

        /// <summary>
        /// Backed by _guid. It is settable, so a caller can replace the counter value.
        /// </summary>
        public ulong Id
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// Equals the clip's own Id after the default constructor and 0 after the other
        /// constructors, until a caller sets it.
        /// </summary>
        public ulong SourceClipId
        {
            get { return _sourceClipId; }
            set { _sourceClipId = value; }
        }
               
        public Track.ChromaKeySetting ChromaSetting
        {
            get { return _chromaSetting; }
            set { _chromaSetting = value; }
        }
        #endregion

        #region
        /// <summary>
        /// These setters write straight to the field, skip the change check and always return true.
        /// </summary>
        public bool SetSource(Source s)
        {
            _source = s;
            return true;
        }

        public bool SetClipIn(double v)
        {
            _clipIn = v;
            return true;
        }

        public bool SetMarkIn(double v)
        {
            _markIn = v;
            return true;
        }

        public bool SetMarkOut(double v)
        {
            _markOut = v;
            return true;
        }

        /// <summary>
        /// Compares the source record IDs, not clip Ids. Two clips on the same recording match even
        /// when their in and out points differ. Both clips must have a Source.
        /// </summary>
        public bool IsIdentical(Clip clip)
        {
            return Source.RecordID.Equals(clip.Source.RecordID);
        }
        #endregion
        #region
        /// <summary>
        /// Camera, ScreenCapture and Video count as video. Every other type, including Audio, does
        /// not.
        /// </summary>
        public bool IsVideoClip()
        {
            if ((_type == ClipType.Camera) || (_type == Clip.ClipType.ScreenCapture)
                || (_type == Clip.ClipType.Video))//in MCC, screencapture = video
                return true;
            else
                return false;
        }
        public bool IsAudioClip() { return _type == ClipType.Audio; }
        /// <summary>
        /// Only MultiCam, PIP, Title and Keystroke tracks count. _clipTrack must be non-null.
        /// </summary>
        public bool IsClipInRecordingTrack()
        {
            switch (_clipTrack.Type)
            {
                case Track.TrackType.MultiCam:
                case Track.TrackType.PIP:
                case Track.TrackType.Title:
                case Track.TrackType.Keystroke:
                    return true;
            }
            return false;
        }
        #endregion

        public bool IsWaveForm
        {
            get
            {
                return _isWaveForm;
            }

            set
            {
                // Turning the waveform on is ignored for a Video clip with a nonzero AudioSyncId.
                // For example, with Type Video and AudioSyncId 3, setting true leaves the old
                // value. Setting false always takes effect.
                if (value && (_audioSyncId != 0) && (_type == ClipType.Video))
                {

                }
                else
                {
                    _isWaveForm = value;
                }
            }
        }

        public ulong AudioSyncId
        {
            get { return _audioSyncId; }
            set { _audioSyncId = value; }
        }

        public List<short> WaveData
        {
            get { return _waveData; }
            set { _waveData = value; }
        }

        /// <summary>
        /// The result is cached: once WaveData is non-null the method returns at once, so a caller
        /// must set WaveData to null to force a rebuild. If the record is not found, WaveData stays
        /// null.
        /// </summary>
        public void GetWaveData()
        {
            if (WaveData != null)
                return;

            MCCFileRecord record = null;
            MccClip mccClip = new MccClip();
            int recordIndex = -1;
            if (!DBManager.FindRecord(ref record, Source.RecordID, ref recordIndex))
                return;

            // The request covers the whole recorded file from position 0, placed on the timeline
            // at ClipIn, with no rotation.
            double duration = record.Duration;
            mccClip.StrFileName = record.GetFullFileName();
            mccClip.uID = 0;
            mccClip.UDuration = duration;
            mccClip.DFrameRate = record.FrameRate;
            mccClip.UStartPos = 0;
            mccClip.UTLStartPos = ClipIn;
            mccClip.RotateDegree = 0;
            mccClip.Type = (_type == ClipType.Audio) ? MCCClipType.Audio : MCCClipType.Video;

            List<short> wave = new List<short>();
            // Samples are requested from ClipIn to ClipIn plus the full record duration and are
            // added to wave.
            CaptureManager.GetClipWaveInfo(mccClip, ClipIn, ClipIn + duration, wave);

            // Each sample is widened to int before Math.Abs, because the absolute value of
            // short.MinValue does not fit in a short.
            int peak = wave.Count == 0 ? 0 : wave.Max(s => Math.Abs((int)s));
            double scale;
            // The scale maps the peak to 22.5. An empty or all-zero wave gets scale 0, so every
            // sample becomes the baseline 25.
            if (peak == 0)
                scale = 0;
            else
                scale = 22.5 / peak;

            for (int index = 0; index < wave.Count; index++)
            {
                // Values are centred on 25 and stay between about 2 and 48. For example, with peak
                // 1000, the sample -500 gives -11.25 + 25 = 13.75, which Convert.ToInt16 rounds to
                // 14.
                wave[index] = Convert.ToInt16(wave[index] * scale + 25);
            }
            // Assigned only after scaling, so a non-null WaveData always holds scaled values.
            WaveData = wave;
        }

        #endregion

        #region Protected area
        #region Properity
        protected ulong _guid;

        protected ulong _audioSyncId;

        private double _clipIn;
        // start frame of a video/audio stream to play

        private double _clipOut;
        // end frame of a video/audio stream to play

        private double _markIn;
        // adjust the start frame of video/audio stream to create some markers

        private double _markOut;
        // adjust the end frame of video/audio stream to create some markers

        private Source _source;

        private ClipType _type;

        private Track _clipTrack;

        private Track _sourceTrack;

        private int _sourceIndex;

        private int _rotateDegree;

        private Visibility _choosed = Visibility.Collapsed;

        private bool _isWaveForm = false;

        private ulong _sourceClipId; //refer MCC guid

        private List<short> _waveData;

        /// <summary>
        /// Each clip gets its own default chroma-key setting, with keying turned off.
        /// </summary>
        protected Track.ChromaKeySetting _chromaSetting = new Track.ChromaKeySetting { Apply = false, Color = new byte[4] { 255, 255, 255, 255 }, ColorTolerance = 10.0, Softness = 50.0, Transparency = 100.0, FullFileName = null, IsTransparentBack = false, IsInvertKey = false, IsClipHasKey = false };

        private bool _clipOutNeedUpdate = false;
        #endregion
        #endregion
    }
}
