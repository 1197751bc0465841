/*
 * Converts an in-memory capture document into a multicam editing project and writes it in two
 * forms. First it writes an XML description. MultiCamSDKDocument builds source tracks, timeline
 * tracks and select-area entries from the document's sequence, and each wrapper class writes
 * itself as child elements of a shared XmlDocument. VSProjectHelper.CreateVSProject saves that XML
 * to disk, then walks the same sequence again to build a list of MccTrack objects. Both the XML
 * text and the track list go to CaptureManager.CreateVSProject. Source tracks must be built before
 * timeline tracks and select areas, because those later steps read the source tracks and their
 * id-to-name map.
 */
using Capture;
using MultiCamCaptureEditor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using MultiCamCaptureEditor;

namespace MultiCamCaptureEditor
{
    #region MultiCamSDK

    /// <summary>
    /// A source clip as written under a source track: its type, its timeline position, its in-point
    /// within the media, its length, and the path of its media file.
    /// </summary>
    internal class MultiCamSDKSourceClip
    {
        #region properties

        public VSClipType Type { get; set; }
        public double BeginTime { get; set; }
        public double MarkInTime { get; set; }
        public double Duration { get; set; }
        public string SourcePath { get; set; }

        #endregion

        #region constructor
        public MultiCamSDKSourceClip()
        {
            
        }
        #endregion

        #region methods

        /// <summary>
        /// Appends one Clip element to the parent and reports success. Each time value goes through
        /// TimeHelper.DoubleToString with the same fixed second argument, and SourcePath is written
        /// as held, even if it was never set.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement subNode = doc.CreateElement("Clip");
            subNode.SetAttribute("Type", Type.ToString());
            subNode.SetAttribute("BeginTime", TimeHelper.DoubleToString(BeginTime, 0.033366700033366704));
            subNode.SetAttribute("MarkInTime", TimeHelper.DoubleToString(MarkInTime, 0.033366700033366704));
            subNode.SetAttribute("Duration", TimeHelper.DoubleToString(Duration, 0.033366700033366704));
            subNode.SetAttribute("SourcePath", SourcePath);
            parent.AppendChild(subNode);
            return true;
        }

        /// <summary>
        /// Returns null for clips that are neither video nor audio, so callers get null rather than
        /// a clip with a default type. The media path is resolved through DBManager from the
        /// source's record id, but only when the clip has a source.
        /// </summary>
        public static MultiCamSDKSourceClip ConvertFrom(Clip clip)
        {
            MultiCamSDKSourceClip to = new MultiCamSDKSourceClip();
            if (clip.IsVideoClip())
                to.Type = VSClipType.Video;
            else if (clip.IsAudioClip())
                to.Type = VSClipType.Audio;
            else
                return null;
            to.BeginTime = clip.ClipIn;
            to.MarkInTime = clip.MarkIn;
            // Length is the span on the timeline. For example, ClipIn 4.0 and ClipOut 9.5 give
            // Duration 5.5.
            to.Duration = clip.ClipOut - clip.ClipIn;
            if (clip.Source != null)
            {
                MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
                to.SourcePath = record.GetFullFileName();
            }
            return to;
        }

        #endregion
    }

    /// <summary>
    /// A named source track holding converted clips in the order they were added. IsVideoTrack
    /// decides whether an IsMute attribute is written.
    /// </summary>
    internal class MultiCamSDKSourceTrack
    {
        #region properties

        public bool IsVideoTrack { get; set; }

        #endregion

        #region fields

        string _trackName = string.Empty;
        List<MultiCamSDKSourceClip> _sourceClipList = new List<MultiCamSDKSourceClip>();

        #endregion

        #region properties
        public string Name
        {
            get { return _trackName; }
            set { _trackName = value; }
        }
        #endregion

        #region constructor

        public MultiCamSDKSourceTrack(string trackName, bool bVideoTrack = true)
        {
            _trackName = trackName;
            this.IsVideoTrack = bVideoTrack; 
        }

        #endregion

        #region methods

        /// <summary>
        /// Writes a Track element with fixed lock and sync flags, followed by its clips in list
        /// order. The element is attached to the parent only after every clip has stored, so a clip
        /// failure leaves the parent untouched.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement subNode = doc.CreateElement("Track");
            subNode.SetAttribute("TrackName", _trackName);
            subNode.SetAttribute("IsTrackLocked", "0");
            subNode.SetAttribute("AllowSync", "0");
            // Only audio tracks carry an IsMute attribute; video tracks omit it.
            if (!IsVideoTrack)
                subNode.SetAttribute("IsMute", "0");
            foreach (MultiCamSDKSourceClip clip in _sourceClipList)
            {
                if (!clip.Store(doc, ref subNode))
                    return false;
            }
            parent.AppendChild(subNode);
            return true;
        }

        /// <summary>
        /// Copies the track's name and video flag, then converts every clip by index. The name is
        /// later replaced by MultiCamSDKDocument with its own numbered name.
        /// </summary>
        public static MultiCamSDKSourceTrack ConvertFrom(Track mcceTrack)
        {
            MultiCamSDKSourceTrack to = new MultiCamSDKSourceTrack(mcceTrack.Name, mcceTrack.IsVideoTrack());
            for (int index = 0; index < mcceTrack.GetClipCount(); index++)
            {
                Clip clip = mcceTrack.GetClip(index, ulong.MaxValue);
                to.AddClip(MultiCamSDKSourceClip.ConvertFrom(clip));
            }
            return to;
        }

        public void AddClip(MultiCamSDKSourceClip clip)
        {
            _sourceClipList.Add(clip);
        }

        /// <summary>
        /// Returns the internal list itself, so callers that add or remove items change this
        /// track's contents.
        /// </summary>
        public List<MultiCamSDKSourceClip> GetClipList()
        {
            return _sourceClipList;
        }

        #endregion
    }

    /// <summary>
    /// A clip placed on a timeline track. Main-track clips (multicam or PIP) carry overlay and zoom
    /// data. Audio clips built from source tracks carry only timing and path.
    /// </summary>
    internal class MultiCamSDKTimelineClip
    {
        #region properties

        public VSClipType ClipType { get; set; }
        public VSTrackType TrackType { get; set; }
        public double BeginTime { get; set; }
        public double MarkInTime { get; set; }
        public double Duration { get; set; }
        public double DisplayAspectRatio { get; set; }
        public double OverlayAnchorX { get; set; }
        public double OverlayAnchorY { get; set; }
        public string SourceTrack { get; set; }
        public string SourcePath { get; set; }
        public bool IsMainTrackClip { get; set; }

        #endregion

        #region constructor

        public MultiCamSDKTimelineClip(bool bIsMainTrackClip = false)
        {
            IsMainTrackClip = bIsMainTrackClip; 
        }

        #endregion

        #region methods

        /// <summary>
        /// Create xml node from stored clip data.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            // Attributes are added in a fixed sequence: type, optional mute, timing, main-track
            // extras, then SourcePath last.
            XmlElement node = doc.CreateElement("Clip");
            node.SetAttribute("Type", ClipType.ToString());
            // Main-track clips are written muted unless they are color clips.
            if (IsMainTrackClip && ClipType != VSClipType.Color)
                node.SetAttribute("IsMute", "1");
            node.SetAttribute("BeginTime", TimeHelper.DoubleToString(BeginTime, 0.033366700033366704));
            node.SetAttribute("MarkInTime", TimeHelper.DoubleToString(MarkInTime, 0.033366700033366704));
            node.SetAttribute("Duration", TimeHelper.DoubleToString(Duration, 0.033366700033366704));
            // The WOTX attributes repeat the plain timing values. Anchors are written with ten
            // decimal places.
            if (IsMainTrackClip)
            {
                // TrackType must be set by the caller before Store, because ConvertFrom does not
                // set it. Any value other than Multicam is treated as PIP here.
                bool isMultiCamClip = TrackType == VSTrackType.Multicam;
                node.SetAttribute("BeginTimeWOTX", TimeHelper.DoubleToString(BeginTime, 0.033366700033366704));
                node.SetAttribute("MarkInTimeWOTX", TimeHelper.DoubleToString(MarkInTime, 0.033366700033366704));
                node.SetAttribute("DurationWOTX", TimeHelper.DoubleToString(Duration, 0.033366700033366704));
                node.SetAttribute("OverlayAnchorX", string.Format("{0:0.0000000000}", OverlayAnchorX));
                node.SetAttribute("OverlayAnchorY", string.Format("{0:0.0000000000}", OverlayAnchorY));
                if (isMultiCamClip)
                {
                    node.SetAttribute("OverlayZoomRatioX", "1.0000000000");
                    node.SetAttribute("OverlayZoomRatioY", "1.0000000000");
                }
                else
                {
                    // For PIP clips the two zoom ratios start equal and one is scaled down by the
                    // clip's shape relative to 16:9. A 4:3 clip (1.333 < 1.778) gives X =
                    // 0.4399999976 × 0.75 ≈ 0.33 with Y unchanged. A 2:1 clip gives Y =
                    // 0.4399999976 × 0.889 ≈ 0.391 with X unchanged.
                    double sourceCaptureWinDAR = 16.0 / 9.0;
                    double xRatio = 0.4399999976;
                    double yRatio = 0.4399999976;
                    if (DisplayAspectRatio < sourceCaptureWinDAR)
                    {
                        xRatio *= (DisplayAspectRatio / sourceCaptureWinDAR);
                    }
                    else
                    {
                        yRatio *= (sourceCaptureWinDAR / DisplayAspectRatio);
                    }
                    node.SetAttribute("OverlayZoomRatioX", string.Format("{0:0.0000000000}", xRatio));
                    node.SetAttribute("OverlayZoomRatioY", string.Format("{0:0.0000000000}", yRatio));
                }
                // Window zoom is fixed per track kind and does not depend on the clip's aspect
                // ratio.
                node.SetAttribute("WindowZoomRatioX", isMultiCamClip ? "1.0000000000" : "0.4399999976");
                node.SetAttribute("WindowZoomRatioY", isMultiCamClip ? "1.0000000000" : "0.4399999976");
                node.SetAttribute("SourceTrack", SourceTrack);
                // Multicam clips get disabled head and tail transition attributes with empty ids
                // and names.
                if (isMultiCamClip)
                {
                    node.SetAttribute("HeadTx_Enable", "0");
                    node.SetAttribute("HeadTx_Duration", "3");
                    node.SetAttribute("HeadTx_TxID", "");
                    node.SetAttribute("HeadTx_TxName", "");
                    node.SetAttribute("TailTx_Enable", "0");
                    node.SetAttribute("TailTx_Duration", "3");
                    node.SetAttribute("TailTx_TxID", "");
                    node.SetAttribute("TailTx_TxName", "");
                }
                // PIP clips are always written with position UpperLeft, whatever anchor
                // ConvertFrom chose.
                if(!isMultiCamClip)
                {
                    node.SetAttribute("PIPPosition", "UpperLeft");
                }
            }
            node.SetAttribute("SourcePath", SourcePath);
            parent.AppendChild(node);
            return true;
        }

        /// <summary>
        /// Accepts video and color clips only and returns null for anything else. The result is not
        /// yet marked as a main-track clip and has no TrackType. AddMainTrack sets both after
        /// conversion.
        /// </summary>
        public static MultiCamSDKTimelineClip ConvertFrom(Track tk, Clip clip)
        {
            MultiCamSDKTimelineClip to = new MultiCamSDKTimelineClip(false);
            if (clip.IsVideoClip())
                to.ClipType = VSClipType.Video;
            else if (clip.Type == Clip.ClipType.Color)
                to.ClipType = VSClipType.Color;
            else
                return null;
            to.BeginTime = clip.ClipIn;
            to.MarkInTime = clip.MarkIn;
            to.Duration = clip.ClipOut - clip.ClipIn;
            if (clip.Source != null)
            {
                MCCFileRecord record = DBManager.GetRecordFromGUID(clip.Source.RecordID);
                to.SourcePath = record.GetFullFileName();
                uint x = record.PixelX;
                uint y = record.PixelY;
                uint w = record.Width;
                uint h = record.Height;
                // Aspect ratio is (PixelX × Width) / (PixelY × Height). For example, square pixels
                // with 640 × 480 give 1.333. A zero PixelY or Height makes the double division
                // yield infinity or NaN instead of throwing.
                to.DisplayAspectRatio = (double)x * (double)w / (y * h);
            }
            // Multicam clips are centered. PIP clips are anchored at a quarter point chosen by the
            // track's icon position. Any other position or track type leaves both anchors at 0.
            if (tk.Type == Track.TrackType.MultiCam)
            {
                to.OverlayAnchorX = 0.5;
                to.OverlayAnchorY = 0.5;
            }
            else if (tk.Type == Track.TrackType.PIP)
            {
                switch (tk.PIPIconPosition)
                {
                    case PipIconPosition.UpLeft:
                        to.OverlayAnchorX = 0.25;
                        to.OverlayAnchorY = 0.25;
                        break;
                    case PipIconPosition.UpRight:
                        to.OverlayAnchorX = 0.75;
                        to.OverlayAnchorY = 0.25;
                        break;
                    case PipIconPosition.BottomLeft:
                        to.OverlayAnchorX = 0.25;
                        to.OverlayAnchorY = 0.75;
                        break;
                    case PipIconPosition.BottomRight:
                        to.OverlayAnchorX = 0.75;
                        to.OverlayAnchorY = 0.75;
                        break;
                }
            }
            return to;
        }

        #endregion
    }

    /// <summary>
    /// A named timeline track holding timeline clips in insertion order. Its Type property is not
    /// written by Store.
    /// </summary>
    internal class MultiCamSDKTimelineTrack
    {
        #region properites

        public VSTrackType Type { get; set; }

        #endregion

        #region fields

        string _trackName = string.Empty;
        List<MultiCamSDKTimelineClip> _sourceClipList = new List<MultiCamSDKTimelineClip>();

        #endregion

        #region properties
        public string Name
        {
            get { return _trackName; }
            set { _trackName = value; }
        }
        #endregion

        #region constructor

        public MultiCamSDKTimelineTrack(string trackName)
        {
            _trackName = trackName;
        }

        #endregion

        #region methods

        /// <summary>
        /// Same pattern as the source track: clips first, then the Track element is attached to the
        /// parent only if all clips stored.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement subNode = doc.CreateElement("Track");
            subNode.SetAttribute("TrackName", _trackName);
            foreach (MultiCamSDKTimelineClip clip in _sourceClipList)
            {
                if (!clip.Store(doc, ref subNode))
                    return false;
            }
            parent.AppendChild(subNode);
            return true;
        }

        public void AddClip(MultiCamSDKTimelineClip clip)
        {
            _sourceClipList.Add(clip);
        }

        #endregion
    }

    /// <summary>
    /// One select-area entry per source track. Only Index, EndTime and EndClipTime are taken from
    /// the object; the other attributes are written as fixed strings.
    /// </summary>
    internal class MultiCamSDKSelectAreaTrack
    {
        public int Index { get; set; }
        public double BeginTime { get; set; }
        public double EndTime { get; set; }
        public int FirstSegmentIndex { get; set; }
        public int EndSegmentIndex { get; set; }
        public double FistClipTime { get; set; }
        public double EndClipTime { get; set; }

        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement subNode = doc.CreateElement("Track");
            subNode.SetAttribute("TrackArea", Index.ToString());
            subNode.SetAttribute("BeginTime", "0.000000");
            // End times are multiplied by 10 before writing. For example, EndTime 25.0 is written
            // as "250".
            subNode.SetAttribute("EndTime", (EndTime * 10.0).ToString());
            subNode.SetAttribute("FirstSegmentIndex", "0");
            subNode.SetAttribute("EndSegmentIndex", "0");
            subNode.SetAttribute("FistClipTime", "0.000000");
            subNode.SetAttribute("EndClipTime", (EndClipTime * 10.0).ToString());
            parent.AppendChild(subNode);
            return true;
        }

        public MultiCamSDKSelectAreaTrack()
        {
            
        }
    }

    /// <summary>
    /// Writes six fixed settings elements; none depend on the converted document.
    /// </summary>
    internal class MultiCamSDKDocumentSettings
    {
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement systemNode = doc.CreateElement("TVSystem");
            systemNode.SetAttribute("Type", "NTSC_DROP");
            parent.AppendChild(systemNode);

            XmlElement effectNode = doc.CreateElement("TransitionEffect");
            effectNode.SetAttribute("AutoApply", "1");
            effectNode.SetAttribute("TxID", "FADE");
            effectNode.SetAttribute("TxName", "Crossfade");
            effectNode.SetAttribute("TxDuration", "3");
            parent.AppendChild(effectNode);

            XmlElement audioSrcNode = doc.CreateElement("AudioSource");
            // "Video_Track_1" is the name AddSourceTrack gives to the first non-empty video track.
            audioSrcNode.SetAttribute("SourceTrackName", "Video_Track_1");
            parent.AppendChild(audioSrcNode);

            XmlElement trackCfg = doc.CreateElement("SourceTrackConfiguration");
            // Six matches the video source-track limit in AddSourceTrack.
            trackCfg.SetAttribute("MaxNumOfVideoSourceTrack", 6.ToString());
            parent.AppendChild(trackCfg);

            XmlElement pipCfg = doc.CreateElement("PIPSetting");
            pipCfg.SetAttribute("Position", "UpperLeft");
            parent.AppendChild(pipCfg);

            XmlElement syncCfg = doc.CreateElement("SourceSync");
            syncCfg.SetAttribute("SyncType", "Audio");
            parent.AppendChild(syncCfg);

            return true;
        }
    }

    /// <summary>
    /// Holds the converted project in memory. It is filled entirely in the constructor and
    /// serialized by Save. _sourceMap maps an original track id to the source-track name it was
    /// given, so timeline clips can refer to their source by name.
    /// </summary>
    internal class MultiCamSDKDocument
    {
        #region fields

        MultiCamSDKDocumentSettings _settings = new MultiCamSDKDocumentSettings();
        List<MultiCamSDKSourceTrack> _sourceTracks = new List<MultiCamSDKSourceTrack>();
        List<MultiCamSDKTimelineTrack> _timelineTracks = new List<MultiCamSDKTimelineTrack>();
        List<MultiCamSDKSelectAreaTrack> _selectAreaTracks = new List<MultiCamSDKSelectAreaTrack>();
        Dictionary<ulong, string> _sourceMap = new Dictionary<ulong, string>();

        #endregion

        #region constructor

        /// <summary>
        /// Order matters here. AddTimelineTrack uses _sourceMap and _sourceTracks, and
        /// AddSelectArea uses _sourceTracks, so AddSourceTrack must run first.
        /// </summary>
        public MultiCamSDKDocument(Document mcceDoc)
        {
            AddSourceTrack(mcceDoc);
            AddTimelineTrack(mcceDoc);
            AddSelectArea();
        }

        /// <summary>
        /// Builds source tracks from non-empty tracks: video tracks first, then audio. Video tracks
        /// are named Video_Track_1 through Video_Track_6 and audio tracks Audio_Track_1 through
        /// Audio_Track_2, numbered in sequence order. Empty tracks are skipped and do not use up a
        /// number.
        /// </summary>
        private void AddSourceTrack(Document mcceDoc)
        {
            int videoTrackCount = 1;
            string videoTrackName = "Video_Track_";
            string audioTrackName = "Audio_Track_";

            Sequence seq = mcceDoc.Sequence;
            // The counter is post-incremented, so the loop stops once six video tracks have been
            // taken. A seventh non-empty video track is never mapped.
            for (int index = 0; index < seq.GetTrackCount() && videoTrackCount <= 6; index++)
            {
                Track tk = seq.GetTrack(index);
                if (tk.IsVideoTrack() && tk.GetClipCount() > 0)
                {
                    string trackName = videoTrackName + (videoTrackCount++);
                    MultiCamSDKSourceTrack t = MultiCamSDKSourceTrack.ConvertFrom(tk);
                    t.Name = trackName;
                    // Dictionary.Add throws if the same track id is added twice.
                    _sourceMap.Add(tk.Id, trackName);
                    _sourceTracks.Add(t);
                }
            }

            int audioTrackCount = 1;
            // Runs a second pass over the whole sequence so that audio tracks come after all video
            // tracks in _sourceTracks, which the later steps rely on.
            for (int index = 0; index < seq.GetTrackCount() && audioTrackCount <= 2; index++)
            {
                Track tk = seq.GetTrack(index);
                if (tk.IsAudioTrack() && tk.GetClipCount() > 0)
                {
                    string trackName = audioTrackName + (audioTrackCount++);
                    MultiCamSDKSourceTrack t = MultiCamSDKSourceTrack.ConvertFrom(tk);
                    t.Name = trackName;
                    _sourceMap.Add(tk.Id, trackName);
                    _sourceTracks.Add(t);
                }
            }
        }

        private void AddTimelineTrack(Document mcceDoc)
        {
            AddMainTrack(mcceDoc);        // multicam & pip
            AddAudioForVideoTrack();      // attach audio of the first video source into [Audio_For_Video_Track]
            AddTimelineAudioTrack();      // import audio source into audio track 1 and 2
        }

        /// <summary>
        /// Converts the first two tracks in sequence order whose type is MultiCam or PIP, whichever
        /// types they are. Each becomes a timeline track named MultiCam_Track or PIP_Track.
        /// </summary>
        private void AddMainTrack(Document mcceDoc)
        {
            // Only add Multicam track and PIP track.
            int mainTrackCount = 0;
            int mainTrackMaxCount = 2;
            Sequence seq = mcceDoc.Sequence;
            // The count limit is checked before each track, so tracks after the second match are
            // ignored.
            for (int index = 0; index < seq.GetTrackCount() && mainTrackCount < mainTrackMaxCount; index++)
            {
                Track tk = seq.GetTrack(index);
                if (tk.Type == Track.TrackType.MultiCam || tk.Type == Track.TrackType.PIP)
                {
                    string trackName = tk.Type == Track.TrackType.MultiCam ? "MultiCam_Track" : "PIP_Track";
                    MultiCamSDKTimelineTrack trackMain = new MultiCamSDKTimelineTrack(trackName);
                    trackMain.Type = tk.Type == Track.TrackType.MultiCam ? VSTrackType.Multicam : VSTrackType.PIP;
                    for (int clipIndex = 0; clipIndex < tk.GetClipCount(); clipIndex++)
                    {
                        Clip clip = tk.GetClip(clipIndex, ulong.MaxValue);
                        MultiCamSDKTimelineClip clip_main = MultiCamSDKTimelineClip.ConvertFrom(tk, clip);
                        // Clips that are neither video nor color (ConvertFrom returned null) are
                        // dropped.
                        if (clip_main == null)
                            continue;
                        // A clip whose source track was never mapped, for example an unmapped
                        // seventh video track, is dropped. A clip with no source track is kept
                        // without a SourceTrack name.
                        if (clip.SourceTrack != null)
                        {
                            string sourceTrack = "";
                            if(GetSourceTrackNameByTrackId(clip.SourceTrack.Id, ref sourceTrack))
                                clip_main.SourceTrack = sourceTrack;
                            else
                                continue;
                        }
                        // These two settings select the main-track branch of Store. Without them
                        // the clip would be written as a plain clip with no overlay data.
                        clip_main.TrackType = tk.Type == Track.TrackType.MultiCam ? VSTrackType.Multicam : VSTrackType.PIP;
                        clip_main.IsMainTrackClip = true;
                        trackMain.AddClip(clip_main);
                    }
                    _timelineTracks.Add(trackMain);
                    mainTrackCount++;
                }
            }
        }

        /// <summary>
        /// Copies the clips of the first video source track only, as audio clips, into a single
        /// track. If there is no video source track, this track is not added.
        /// </summary>
        private void AddAudioForVideoTrack()
        {
            // Audio_For_Video_Track
            MultiCamSDKTimelineTrack trackForVideo = new MultiCamSDKTimelineTrack("Audio_For_Video_Track_1");
            trackForVideo.Type = VSTrackType.Audio;
            foreach (MultiCamSDKSourceTrack tk in _sourceTracks)
            {
                if (tk.IsVideoTrack)
                {
                    var clipList = tk.GetClipList();
                    foreach (var clip in clipList)
                    {
                        MultiCamSDKTimelineClip clip_main = new MultiCamSDKTimelineClip(false);
                        clip_main.ClipType = VSClipType.Audio;
                        clip_main.BeginTime = clip.BeginTime;
                        clip_main.MarkInTime = clip.MarkInTime;
                        clip_main.Duration = clip.Duration;
                        clip_main.SourcePath = clip.SourcePath; 
                        trackForVideo.AddClip(clip_main);
                    }
                    // The track is added and the loop left after the first video track, so at most
                    // one such track exists.
                    _timelineTracks.Add(trackForVideo);
                    break;
                }
            }
        }

        /// <summary>
        /// Each audio source track (at most two) becomes a timeline track with the same name and
        /// the same timing and paths, retyped as audio.
        /// </summary>
        private void AddTimelineAudioTrack()
        {
            // Audio_Track_1 & Audio_Track_2
            foreach (MultiCamSDKSourceTrack tk in _sourceTracks)
            {
                if (tk.IsVideoTrack == false)
                {
                    MultiCamSDKTimelineTrack trackMain = new MultiCamSDKTimelineTrack(tk.Name);
                    var clipList = tk.GetClipList();
                    foreach (var clip in clipList)
                    {
                        MultiCamSDKTimelineClip clip_main = new MultiCamSDKTimelineClip(false);
                        clip_main.ClipType = VSClipType.Audio;
                        clip_main.BeginTime = clip.BeginTime;
                        clip_main.MarkInTime = clip.MarkInTime;
                        clip_main.Duration = clip.Duration;
                        clip_main.SourcePath = clip.SourcePath;
                        trackMain.AddClip(clip_main);
                    }
                    _timelineTracks.Add(trackMain);
                }
            }
        }

        /// <summary>
        /// Creates one select-area entry per source track. Video tracks are indexed from 1 and
        /// audio tracks from 6, in _sourceTracks order. For example, two video tracks and one audio
        /// track give 1, 2, 6.
        /// </summary>
        private void AddSelectArea()
        {
            int videoIndex = 1;
            int audioIndex = 6;
            foreach (MultiCamSDKSourceTrack tk in _sourceTracks)
            {
                var clipList = tk.GetClipList();
                // The end comes from the last clip in the list, not the latest-ending clip. For
                // example, BeginTime 20 and Duration 5 give 25. Source tracks are only created for
                // tracks with clips, so the list is not empty.
                MultiCamSDKSourceClip lastClip = clipList[clipList.Count - 1];
                MultiCamSDKSelectAreaTrack sa = new MultiCamSDKSelectAreaTrack()
                {
                    EndTime = lastClip.BeginTime + lastClip.Duration,
                    EndClipTime = lastClip.BeginTime + lastClip.Duration,
                    Index = tk.IsVideoTrack ? videoIndex++ : audioIndex++,
                };
                _selectAreaTracks.Add(sa);
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Sets trackName only on a hit and otherwise leaves the caller's value unchanged.
        /// </summary>
        private bool GetSourceTrackNameByTrackId(ulong id, ref string trackName)
        {
            if (_sourceMap.ContainsKey(id))
            {
                trackName = _sourceMap[id];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the root element and its four sections, then adds the root to doc. The doc passed
        /// in must not already have a root element, because an XmlDocument accepts only one and a
        /// second append throws.
        /// </summary>
        public bool Save(ref XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("MultiCamEditing");
            XmlElement nodeSource = doc.CreateElement("SourceStreams");
            XmlElement nodeTimeline = doc.CreateElement("TimelineStreams");
            XmlElement nodeSetting = doc.CreateElement("Settings");
            XmlElement nodeSelectArea = doc.CreateElement("SelectArea");

            // Each section is filled before it is attached. A false result from any Store returns
            // early and leaves doc without a root.
            foreach (MultiCamSDKSourceTrack source in _sourceTracks)
            {
                if (!source.Store(doc, ref nodeSource))
                    return false;
            }
            foreach (MultiCamSDKTimelineTrack timeline in _timelineTracks)
            {
                if (!timeline.Store(doc, ref nodeTimeline))
                    return false;
            }
            if (!_settings.Store(doc, ref nodeSetting))
                return false;
            foreach (MultiCamSDKSelectAreaTrack selectArea in _selectAreaTracks)
            {
                if (!selectArea.Store(doc, ref nodeSelectArea))
                    return false;
            }


            // Settings is written first, ahead of the source, timeline and select-area sections.
            node.AppendChild(nodeSetting);
            node.AppendChild(nodeSource);
            node.AppendChild(nodeTimeline);
            node.AppendChild(nodeSelectArea);
            doc.AppendChild(node);

            return true;
        }

        #endregion
    }

    #endregion


    /// <summary>
    /// Static entry point that produces both the project XML file and the native track list passed
    /// to CaptureManager.
    /// </summary>
    class VSProjectHelper
    {
        #region static methods

        /// <summary>
        /// Audio and Microphone both map to the audio track type. Every other type returns
        /// MCC_TRACK_COUNT, which marks it as unsupported.
        /// </summary>
        public static MCCTrackType ConvertTrackType(Track.TrackType type)
        {
            MCCTrackType mccType = MCCTrackType.MCC_TRACK_COUNT;
            switch (type)
            {
                case Track.TrackType.MultiCam:
                    mccType = MCCTrackType.MCC_TRACK_MULTICAM;
                    break;
                case Track.TrackType.Title:
                    mccType = MCCTrackType.MCC_TRACK_TITILE;
                    break;
                case Track.TrackType.PIP:
                    mccType = MCCTrackType.MCC_TRACK_PIP;
                    break;
                case Track.TrackType.Audio:
                case Track.TrackType.Microphone:
                    mccType = MCCTrackType.MCC_TRACK_AUDIO;
                    break;
                default:
                    break;
            }
            return mccType;
        }

        /// <summary>
        /// Video, ScreenCapture and Camera all map to the video clip type. Any other type,
        /// including Color, returns MCC_CLIP_UNKOWN, which CreateVSProject skips.
        /// </summary>
        public static MCCClipType ConvertClipType(Clip.ClipType type)
        {
            MCCClipType mccType = MCCClipType.MCC_CLIP_UNKOWN;
            switch (type)
            {
                case Clip.ClipType.Video:
                case Clip.ClipType.ScreenCapture:
                case Clip.ClipType.Camera:
                    mccType = MCCClipType.MCC_CLIP_VIDEO;
                    break;
                case Clip.ClipType.Picture:
                    mccType = MCCClipType.MCC_CLIP_PICTURE;
                    break;
                case Clip.ClipType.Audio:
                    mccType = MCCClipType.MCC_CLIP_AUDIO;
                    break;
                case Clip.ClipType.Transition:
                    mccType = MCCClipType.MCC_CLIP_TX;
                    break;
                case Clip.ClipType.Title:
                    mccType = MCCClipType.MCC_CLIP_TITLE;
                    break;
                default:
                    break;
            }
            return mccType;
        }

        /// <summary>
        /// Packs a color as 0x00BBGGRR, dropping alpha. For example, R = 0x12, G = 0x34, B = 0x56
        /// gives 0x56, then 0x5634, then 0x563412.
        /// </summary>
        public static uint ColorToBgr(System.Windows.Media.Color color)
        {
            uint retBgr = 0;
            retBgr |= color.B;
            retBgr <<= 8;
            retBgr |= color.G;
            retBgr <<= 8;
            retBgr |= color.R;
            return retBgr;
        }

        /// <summary>
        /// Returns false if the XML cannot be built, cannot be written, or if CaptureManager fails
        /// or throws. Only the three listed exception types are caught during the file write; any
        /// other propagates to the caller.
        /// </summary>
        public static bool CreateVSProject(Document mcceDoc, string path)
        {
            MultiCamSDKDocument sdkDoc = new MultiCamSDKDocument(mcceDoc);
            XmlDocument doc = new XmlDocument();
            bool bRet = sdkDoc.Save(ref doc);
            if (!bRet)
            {
                // error
                return false;
            }
            try
            {
                // The file is path plus ".xml", overwritten rather than appended and encoded as
                // UTF-16.
                using (TextWriter textWriter = new StreamWriter(path + ".xml", false, Encoding.Unicode))
                {
                    doc.Save(textWriter);
                }
            }
            catch (XmlException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            
            // Second pass over the sequence, independent of the XML model. It takes every track of
            // the five supported types, with no count limit, and all their supported clips.
            Sequence seq = mcceDoc.Sequence;
            List<MccTrack> mccTrackList = new List<MccTrack>();
            for (int index = 0; index < seq.GetTrackCount(); index++)
            {
                Track mccTrack = seq.GetTrack(index);
                // Filtering here means ConvertTrackType never returns its unsupported value for
                // the tracks that reach it.
                if (mccTrack.Type != Track.TrackType.MultiCam
                    && mccTrack.Type != Track.TrackType.Title
                    && mccTrack.Type != Track.TrackType.PIP
                    && mccTrack.Type != Track.TrackType.Microphone                
                    && mccTrack.Type != Track.TrackType.Audio)
                    continue;
                MCCTrackType type = ConvertTrackType(mccTrack.Type);
                Capture.MccTrack track = new Capture.MccTrack();
                track.Clips = new List<MccClip>();
                track.Type = type;
                for (int clipIndex = 0; clipIndex < mccTrack.GetClipCount(); ++clipIndex)
                {
                    Clip mccClip = mccTrack.GetClip(clipIndex, ulong.MaxValue);
                    MCCClipType type1 = ConvertClipType(mccClip.Type);
                    // Color and any other unmapped clip types are left out of the native track.
                    if (type1 == MCCClipType.MCC_CLIP_UNKOWN)
                        continue;

                    MccClip clip = new MccClip();
                    clip.Type = type1;
                    clip.UTLStartPos = mccClip.ClipIn;
                    clip.UStartPos = mccClip.MarkIn;
                    clip.UDuration = mccClip.ClipOut - mccClip.ClipIn;
                    // For a transition, the cast to TxClip is assumed to succeed because the clip
                    // type is Transition. A transition with no neighbors, or with only null or
                    // color neighbors, is skipped entirely.
                    if (type1 == MCCClipType.MCC_CLIP_TX)
                    {
                        TxClip txClip = mccClip as TxClip;
                        clip.StrTxFileName = txClip.TxItem.FileName;
                        clip.Direction = (ulong)txClip.TxItem.Direction;
                        if (txClip.LeftClip == null && txClip.RightClip == null)
                            continue;
                        if ((txClip.LeftClip == null || txClip.LeftClip.Type == Clip.ClipType.Color)
                            && (txClip.RightClip == null || txClip.RightClip.Type == Clip.ClipType.Color))
                            continue;
                        // A color neighbor on one side keeps only the other half of the
                        // transition. For example, ClipIn 10 with duration 2 becomes start 11,
                        // duration 1 when the left neighbor is color. It becomes start 10,
                        // duration 1 when the right neighbor is color.
                        if (txClip.LeftClip != null && txClip.LeftClip.Type == Clip.ClipType.Color)
                        {
                            clip.UTLStartPos += clip.UDuration / 2.0;
                            clip.UDuration /= 2.0;
                        }
                        if (txClip.RightClip != null && txClip.RightClip.Type == Clip.ClipType.Color)
                        {
                            clip.UDuration /= 2.0;
                        }
                        // Neighbor ids are the adjacent clip indexes in this track. A missing or
                        // color neighbor gets -1, which the ulong cast turns into ulong.MaxValue.
                        clip.LeftClipID = (ulong)((txClip.LeftClip != null && txClip.LeftClip.Type != Clip.ClipType.Color) ? clipIndex - 1L : -1L);
                        clip.RightClipID = (ulong)((txClip.RightClip != null && txClip.RightClip.Type != Clip.ClipType.Color) ? clipIndex + 1L : -1L);
                    }
                    if (type1 == MCCClipType.MCC_CLIP_TITLE)
                    {
                        TitleClip titleClip = mccClip as TitleClip;
                        List<MccTitleText> titleTextList = new List<MccTitleText>();
                        foreach (var titleText in titleClip.GetTitleTextList())
                        {
                            MccTitleText title = new MccTitleText();
                            title.FontSize = titleText.FontSize;
                            title.FontColor = ColorToBgr(titleText.FontColor);
                            // Italic is true only when the stored font style equals
                            // FontStyles.Italic.
                            title.FontIsItalic = titleText.IsItalic.Equals(System.Windows.FontStyles.Italic) ? true : false; ;
                            title.FontIsUnderline = titleText.IsUnderline;
                            // Any weight other than FontWeights.Normal is written as 700, so every
                            // non-normal weight is treated as bold.
                            title.FontWeight = (titleText.IsBold == System.Windows.FontWeights.Normal ? 400 : 700);
                            // Position is divided by fixed values. For example, Left 128 gives
                            // 0.25 and Top 72 gives 0.25.
                            title.LeftPercent = titleText.Left / 512.0;
                            title.TopPercent = titleText.Top / 288.0;
                            title.Speed = titleText.AnimationSpeed;
                            title.AnimationType = (int)titleText.AnimationType;
                            title.TitleText = titleText.TextStr;
                            title.FontFamily = titleText.FontFamily;
                            // TextLen is the string's Length, which counts UTF-16 code units.
                            title.TextLen = title.TitleText.Length;
                            title.CharsetList = new List<uint>(titleText.CharSetList.ToArray());
                            titleTextList.Add(title);
                        }
                        clip.TitleTexts = titleTextList;
                    }
                    // Rotation adds the degree of the clip found on the source track just after
                    // this clip's ClipIn, then wraps. For example, 270 plus 180 gives 450, which
                    // becomes 90.
                    if (type1 == MCCClipType.MCC_CLIP_VIDEO)
                    {
                        clip.RotateDegree = mccClip.RotateDegree;
                        if (mccClip.SourceTrack != null)      // Only for pip content's rotate degree
                        {
                            Clip pipClip = mccClip.SourceTrack.GetClipAt(mccClip.ClipIn + 0.1, false, true);
                            if (pipClip != null)
                            {
                                clip.RotateDegree += pipClip.RotateDegree;
                            }
                        }
                        clip.RotateDegree %= 360;
                    }
                    if (type1 == MCCClipType.MCC_CLIP_PICTURE)
                    {
                        clip.RotateDegree = mccClip.RotateDegree;
                        if(mccClip.SourceTrack != null)      // Only for pip content's rotate degree
                        {
                            Clip pipClip = mccClip.SourceTrack.GetClipAt(mccClip.ClipIn + 0.1, false, true);
                            if(pipClip != null)
                            {
                                clip.RotateDegree += pipClip.RotateDegree;
                            }
                        }
                        clip.RotateDegree %= 360;
                    }
                    // Clips with a source take length, file name and frame rate from the database
                    // record. Others use their own UDuration, after any transition halving.
                    if (mccClip.Source != null)
                    {
                        MCCFileRecord record = DBManager.GetRecordFromGUID(mccClip.Source.RecordID);
                        clip.OriginalDuration = record.Duration;
                        clip.StrFileName = record.GetFullFileName();
                        clip.DFrameRate = record.FrameRate;
                    }
                    else
                    {
                        clip.OriginalDuration = clip.UDuration;
                    }
                    track.Clips.Add(clip);
                }
                // PIP tracks also carry their position and size as percentages from the track's
                // PIP position.
                if (track.Type == MCCTrackType.MCC_TRACK_PIP)
                {
                    track.Left = mccTrack.PIPPosition.PercentX;
                    track.Top = mccTrack.PIPPosition.PercentY;
                    track.Width = mccTrack.PIPPosition.PercentW;
                    track.Height = mccTrack.PIPPosition.PercentH;
                }
                mccTrackList.Add(track);
            }

            bool bSucceeded = false;
            try
            {
                // The saved XML text is passed along with the native tracks. Any exception from
                // CaptureManager is turned into false.
                bSucceeded = CaptureManager.CreateVSProject(doc.InnerXml, path, mccTrackList);
            }
            catch (Exception)
            {
                bSucceeded = false;
            }
            return bSucceeded;
        }
        #endregion

        List<string> _fileList;
        string _path;

        /// <summary>
        /// The constructor is private, so only code inside this class can create an instance. It
        /// stores the given list and path.
        /// </summary>
        private VSProjectHelper(List<string> fileList, string path)
        {
           _fileList = fileList;
           _path = path;
        }
    }
}
