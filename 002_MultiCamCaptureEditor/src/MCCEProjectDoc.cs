/*
 * Converts between the editor's Document, a Sequence of Tracks holding Clips, and an XML project
 * file, using lists of intermediate track and clip objects as the shared state in both directions.
 * Save first calls ParseDocument, which walks the sequence and fills the source-track list and the
 * multicam, PIP, title and keystroke timeline lists, then writes them under one root with
 * Settings, SourceStreams and TimelineStreams children. For loading, Load fills the same lists
 * from XML, and UpdateToDocument must run afterwards to build tracks and clips in a Document.
 * UpdateToDocument then links timeline clips to their source tracks and file records through
 * _clipMap. MarkCameraTrackAsVideoTrack decides whether camera and screen-capture tracks are
 * dropped or saved as video.
 */
using MultiCamCaptureEditor.Model;
using System;
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// MCCE项目文件
    /// 负责MCCE项目文件读取和存储的类
    /// 封装了Document类，并使用XML形式存储
    /// </summary>
    class MCCEProjectDoc
    {
        /// <summary>
        /// Written out by Save through Store and filled by Load; nothing else in this class reads
        /// or changes it.
        /// </summary>
        private MCCEProjectSettings _settings = new MCCEProjectSettings();
        /// <summary>
        /// Media tracks (video, picture, audio and others) with their clips; filled by
        /// ParseDocument or by Load and never cleared in this class.
        /// </summary>
        private List<MCCEProjectSourceTrack> _sourceTracks = new List<MCCEProjectSourceTrack>();

        /// <summary>
        /// The single top-level multicam timeline; Save writes it first in TimelineStreams, and
        /// Load replaces this default object when the file holds a MultiCam element.
        /// </summary>
        private MCCEProjectTimelineTrack _multiCamTrack = new MCCEProjectTimelineTrack("MultiCam_Track");
        private List<MCCEProjectTimelineTrack> _pipTracks = new List<MCCEProjectTimelineTrack>();
        private List<MCCEProjectTimelineTrack> _titleTracks = new List<MCCEProjectTimelineTrack>();
        private List<MCCEProjectTimelineTrack> _keystrokeTracks = new List<MCCEProjectTimelineTrack>();

        /// <summary>
        /// Maps each project clip to the Clip that UpdateToDocument generated from it.
        /// UpdateTimelineTrackSourceRecord uses it to reach both a timeline clip and its source
        /// clip in the new document; it is cleared at the end of UpdateToDocument.
        /// </summary>
        private Dictionary<MCCEProjectClip, Clip> _clipMap = new Dictionary<MCCEProjectClip, Clip>();

        /// <summary>
        /// The flag only affects saving: ParseDocument, ParsePIPClips and ParseClips read it, while
        /// the load path does not.
        /// </summary>
        public MCCEProjectDoc(bool markCameraAsVideo = false)
        {
            MarkCameraTrackAsVideoTrack = markCameraAsVideo;
        }

        #region 保存时解析Document 生成临时数据结构
        /// <summary>
        /// 解析Document对象并生成临时数据结构
        /// </summary>
        private bool ParseDocument(Document doc)
        {
            // With no document, Save returns false before creating any XML element.
            if (doc == null) return false;

            Sequence sequence = doc.Sequence;
            int count = sequence.GetTrackCount();

            // Per-type counter for numbered track names: a type is set to 1 when first seen and is
            // raised at the bottom of the loop, so tracks skipped by continue do not use up a
            // number. For example, two PIP tracks get the suffixes 1 and 2.
            Dictionary<Track.TrackType, int> trackTypeNameMap = new Dictionary<Track.TrackType, int>();

            // Only the PIP list is emptied here; the other lists keep what they already hold.
            _pipTracks.Clear();
  
            string trackName = "";

            // Capture tracks turned into video are numbered after the sequence's video-track
            // count. With 2 video tracks, the first one becomes "...&Video 3" and the next
            // "...&Video 4".
            int videoNameId = sequence.GetVideoTrackCount() + 1;
            // Pre-incremented where used, so the first audio track is named "Audio 1".
            int audioNameId = 0;

            for (int i = 0; i < count; i++)
            {
                bool isFromCamera = false;

                Track track = sequence.GetTrack(i);

                Track.TrackType type = track.Type;

                // Capture tracks without clips are skipped in every case. With the flag off, all
                // capture tracks are skipped.
                if (type == Track.TrackType.Camera || type == Track.TrackType.ScreenCapture)
                {
                    if (track.GetClipCount() == 0) continue;

                    if (this.MarkCameraTrackAsVideoTrack)
                    {
                        type = Track.TrackType.Video;

                        // Only a capture track whose name was never changed gets a generated
                        // "Video N" name; a renamed one keeps its own name in the video branch.
                        if (!track.IsTrackNameChanged)
                        {
                            isFromCamera = true;
                        }
                    }
                    else
                    {
                        continue;
                    }

                }

                if (!trackTypeNameMap.ContainsKey(type)) trackTypeNameMap[type] = 1;

                // Base name for the type; most branches append a number or a suffix to it.
                trackName = MCCEProjectHelper.TrackType2String(type);

                if (type == Track.TrackType.PIP) // PIP轨道
                {
                    // PIP tracks keep their position and size as percentages plus the icon
                    // position, which UpdateToDocument restores into a PipPosition.
                    trackName = trackName + trackTypeNameMap[type].ToString();

                    MCCEProjectTimelineTrack timelineTrack = new MCCEProjectTimelineTrack(trackName);
                    //百分比值发生变化，不再使用位置（万分之XX）信息
                    timelineTrack.PercentX = track.PIPPosition.PercentX;
                    timelineTrack.PercentY = track.PIPPosition.PercentY;
                    timelineTrack.PercentWidth = track.PIPPosition.PercentW;
                    timelineTrack.PercentHeight = track.PIPPosition.PercentH;
                    timelineTrack.PIPIconPosition = track.PIPIconPosition;

                    ParsePIPClips(track, ref timelineTrack);

                    _pipTracks.Add(timelineTrack);

                }
                else if (type == Track.TrackType.MultiCam) // 多机位轨道（顶层轨道）
                {
                    // All MultiCam tracks append into the one _multiCamTrack, and no numbered name
                    // is given.
                    ParseMultiCamClips(track, ref _multiCamTrack);
                }
                else if (type == Track.TrackType.Title) //字幕轨道
                {
                    // Title tracks store no position or font data, only their clips.
                    trackName = trackName + trackTypeNameMap[type].ToString();

                    MCCEProjectTimelineTrack timelineTrack = new MCCEProjectTimelineTrack(trackName);
  
                    ParsePIPClips(track, ref timelineTrack);

                    _titleTracks.Add(timelineTrack);
                }
                else if (type == Track.TrackType.Keystroke) //按键轨道
                {
                    trackName = trackName + trackTypeNameMap[type].ToString();

                    MCCEProjectTimelineTrack timelineTrack = new MCCEProjectTimelineTrack(trackName);
                    // Keystroke tracks store position plus font and background settings, which
                    // UpdateToDocument writes back onto the new track.
                    timelineTrack.PercentX = track.PIPPosition.PercentX;
                    timelineTrack.PercentY = track.PIPPosition.PercentY;
                    timelineTrack.PercentWidth = track.PIPPosition.PercentW;
                    timelineTrack.PercentHeight = track.PIPPosition.PercentH;
                    timelineTrack.TextFontColor = track.FontColor;
                    timelineTrack.TextFontFamily = track.FontFamily;
                    timelineTrack.TextFontSize = track.FontSize;
                    timelineTrack.BackgroundColor = track.BackgroundColor;
                    ParsePIPClips(track, ref timelineTrack);

                    _keystrokeTracks.Add(timelineTrack);
                }
                else if (type == Track.TrackType.Video || type == Track.TrackType.Picture)
                {
                    // Video and picture names take the form "<type string>&<name>". On load,
                    // everything through the first '&' is removed, so a track named "Intro" is
                    // restored as "Intro". These tracks are kept even when empty.
                    if (isFromCamera)
                    {
                        trackName += "&";
                        trackName = trackName + "Video " + videoNameId.ToString();
                        videoNameId++;
                    }
                    else
                    {
                        trackName += "&";
                        trackName += track.Name;
                    }
                    //视频或图片
                    MCCEProjectSourceTrack sourceTrack = new MCCEProjectSourceTrack(trackName, type);

                    ParseClips(track, ref sourceTrack);

                    _sourceTracks.Add(sourceTrack);
                }
                else if (type == Track.TrackType.Audio || type == Track.TrackType.Microphone) //音频
                {
                    // Empty audio and microphone tracks are left out. Their names have no '&', so
                    // loading gives them no name.
                    if (track.GetClipCount() == 0) continue;

                    trackName = trackName + "Audio " + (++audioNameId).ToString();

                    MCCEProjectSourceTrack sourceTrack = new MCCEProjectSourceTrack(trackName, type);

                    ParseClips(track, ref sourceTrack);

                    _sourceTracks.Add(sourceTrack);
                }
                else //除以上之外的所有轨道
                {
                    // Any other track type is kept only when it has clips, and is named by type
                    // plus its per-type number.
                    if (track.GetClipCount() == 0) continue;

                    trackName = trackName + trackTypeNameMap[type].ToString();

                    MCCEProjectSourceTrack sourceTrack = new MCCEProjectSourceTrack(trackName, type);

                    ParseClips(track, ref sourceTrack);

                    _sourceTracks.Add(sourceTrack);
                }
                // Reached only by tracks that were kept, so numbering counts stored tracks of each
                // type.
                trackTypeNameMap[type]++;
            }

            return true;
        }

        /// <summary>
        /// 解析MultiCam多机位轨道（实为Timeline）
        /// 多机位也就是PIP轨道 但是、片段相对位置信息没有保存
        /// </summary>
        private bool ParseMultiCamClips(Track track, ref MCCEProjectTimelineTrack tk)
        {
            // Multicam clips are parsed exactly like PIP clips.
            return ParsePIPClips(track, ref tk);
        }

        /// <summary>
        /// 解析PIP轨道/字幕轨道的片段
        /// 都是同一种知识片段-暂无主素材概念
        /// </summary>
        private bool ParsePIPClips(Track track, ref MCCEProjectTimelineTrack tk)
        {
            int count = track.GetClipCount();

            for (int i = 0; i < count; i++)
            {
                Clip clip = track.GetClip(i, ulong.MaxValue);
                // Set by FindRecord; -1 after the call means no record was found.
                int recordId = -1;

                Clip.ClipType type = clip.Type;

                // Same camera rule as at track level: converted to video when the flag is on,
                // dropped otherwise.
                if (type == Clip.ClipType.ScreenCapture || type == Clip.ClipType.Camera)
                {
                    if (this.MarkCameraTrackAsVideoTrack)
                        type = Clip.ClipType.Video;
                    else
                        continue;
                }

                // 纯色和其他视频片段解析到的素材信息里、包括了素材来源(string) 和record_id
                // 其他都是被文件分割后的路径、需要继续进行获取 即分割之前的record_id
                MCCFileRecord record = null;
                // Any clip with a Source, other than a Color clip, must resolve to a file record
                // or it is left out of the file. Clips without a Source, and all Color clips, go
                // on with record left null.
                if (clip.Source != null && type != Clip.ClipType.Color)
                {
                    DBManager.FindRecord(ref record, clip.Source.RecordID, ref recordId);

                    if (record == null || -1 == recordId)
                    {
                        continue;
                    }

                }

                MCCEProjectTimelineClip tkClip = new MCCEProjectTimelineClip();

                tkClip.clipType = type;

                //这里的时间使用字符串格式秒表示
                tkClip.BeginTime = MCCEProjectHelper.Double2String(clip.ClipIn);
                // Duration is MarkOut minus MarkIn. For example, MarkIn 2.0 and MarkOut 5.5 store
                // 3.5, and GenerateClip rebuilds MarkOut as MarkIn plus Duration.
                tkClip.Duration = MCCEProjectHelper.Double2String(clip.MarkOut - clip.MarkIn);

                tkClip.Rotate = clip.RotateDegree;
                tkClip.ClipId = clip.Id;
                tkClip.SourceClipId = clip.SourceClipId;
                tkClip.AudioSyncId = clip.AudioSyncId;
                //不同片段类型进行各自参数的解析
                if (type == Clip.ClipType.Color)
                {
                    // Color clips always store black. They skip MarkIn and SourceTrackId, so on
                    // load their MarkIn is 0.
                    tkClip.Color_R = 0; //暂留接口
                    tkClip.Color_G = 0;
                    tkClip.Color_B = 0;
                }
                else
                {
                    #region Title and Keystroke

                    if (type == Clip.ClipType.Title)
                    {
                        //将title的序列化存储起来
                        tkClip.TitleTexts = (clip as TitleClip).GetTitleTextList();
                    }
                    else if (type == Clip.ClipType.Keystroke)
                    {
                        //将keystroke的序列化存储起来
                        tkClip.KeystrokeTexts = (clip as KeystrokeClip).GetKeystrokesList();
                        //将keystroke clip添加一个MaxMarkOutTime的属性
                        tkClip.MaxMarkOutTime = MCCEProjectHelper.Double2String((clip as KeystrokeClip).MaxMarkOut);
                    }
                    #endregion

                    #region Transition

                    else if(type == Clip.ClipType.Transition)
                    {
                        // A transition stores its style by file name, name and direction, and
                        // whether a left or right neighbour existed. On load these flags decide
                        // which neighbour links UpdateToDocument rebuilds.
                        tkClip.TxFileName = (clip as TxClip).TxItem.FileName;
                        tkClip.TxName = (clip as TxClip).TxItem.TxName;
                        tkClip.TxDirection = (clip as TxClip).TxItem.Direction;
                        tkClip.TxLeftClip = (clip as TxClip).LeftClip == null ? false : true;
                        tkClip.TxRightClip = (clip as TxClip).RightClip == null ? false : true;
                    }

                    #endregion

                    else if (record != null) tkClip.SourcePath = record.GetFullFileName();


                    // Every non-color clip stores MarkIn and SourceTrackId, titles and keystrokes
                    // included. IsMute is always true on timeline clips.
                    tkClip.MarkInTime = MCCEProjectHelper.Double2String(clip.MarkIn);
                    tkClip.IsMute = true;
                    // SourceTrackId is the 1-based position of the clip's source track among
                    // video-like tracks, or 0 when the clip has no source track. On load,
                    // GetTrackFromIndex turns it back into a track.
                    tkClip.SourceTrackId = (clip.SourceTrack != null ? GetActualSourceIndex(clip.SourceTrack.Id) : 0).ToString();
                }

                tk.SourceClips.Add(tkClip);
            }

            return true;
        }

        /// <summary>
        /// Counts video and picture tracks, plus camera and screen-capture tracks that hold clips,
        /// until trackId is found, and returns that count plus one. For [MultiCam, Video A, empty
        /// Camera, Video B], B gives 2. An id that is not found returns the total counted.
        /// </summary>
        private int GetActualSourceIndex(ulong trackId)
        {
            // Reads the document open in the main window through DocumentManager, not the Document
            // passed to Save.
            Sequence se = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
            int newIndex = 0;
            for (int i = 0; i < se.GetTrackCount(); i++)
            {
                Track tk = se.GetTrack(i);
                if (tk.Id == trackId)
                {
                    return newIndex + 1;
                }
                else if (tk.Type == Track.TrackType.Video || tk.Type == Track.TrackType.Camera
                    || tk.Type == Track.TrackType.ScreenCapture || tk.Type == Track.TrackType.Picture)
                {
                    if (tk.Type == Track.TrackType.Video || tk.Type == Track.TrackType.Picture || tk.GetClipCount() > 0)
                        newIndex++;
                }
            }

            return newIndex;
        }

        /// <summary>
        /// 解析轨道的片段
        /// </summary>
        private bool ParseClips(Track track, ref MCCEProjectSourceTrack tk)
        {
            // Source tracks are always stored unlocked.
            tk.IsTrackLocked = false;

            // The file stores mute as the inverse of the track's sound switch; UpdateToDocument
            // inverts it back.
            tk.IsMute = !track.SoundOpen;
            tk.AllowSync = track.SyncOpen;

            int count = track.GetClipCount();

            for (int i = 0; i < count; i++)
            {
                Clip clip = track.GetClip(i, ulong.MaxValue);

                Clip.ClipType type = clip.Type;

                if (type == Clip.ClipType.ScreenCapture || type == Clip.ClipType.Camera)
                {
                    if (this.MarkCameraTrackAsVideoTrack)
                        type = Clip.ClipType.Video;
                    else
                        continue;
                }

                int recordId = -1;
                MCCFileRecord record = null;

                // Every kept source clip must resolve to a file record, whose full path is stored;
                // clips that do not resolve are left out.
                DBManager.FindRecord(ref record, clip.Source.RecordID, ref recordId);
                if (record == null || -1 == recordId) continue;

                MCCEProjectSourceClip skClip = new MCCEProjectSourceClip();

                skClip.SourcePath = record.GetFullFileName();

                //这里的时间使用字符串格式秒表示

                //片段序列时间、原素材In点 Out点及持续时间
                //In点和Out点这里指的是Clip相对于原素材的，而Duration只表示Clip的持续时间
                //并没有针对原素材使用MarkIn和MarkOut
                skClip.BeginTime = MCCEProjectHelper.Double2String(clip.ClipIn);
                skClip.MarkInTime = MCCEProjectHelper.Double2String(clip.MarkIn);
                skClip.Duration = MCCEProjectHelper.Double2String(clip.MarkOut - clip.MarkIn);
                skClip.clipType = type;
                skClip.Rotate = clip.RotateDegree;
                // Unlike timeline clips, source clips store the clip's own SourceIndex as
                // SourceTrackId.
                skClip.SourceTrackId = clip.SourceIndex.ToString();
                skClip.ClipId = clip.Id;
                skClip.AudioSyncId = clip.AudioSyncId;

                tk.SourceClips.Add(skClip);
 
            }

            return true;
        }
        #endregion

        #region 保存到XML文件
        /// <summary>
        /// 保存到XML文件
        /// </summary>
        public bool Save(Document document, ref XmlDocument doc)
        {
            // Builds the lists first. The root element is attached to doc only at the end, so any
            // failed Store leaves doc without this root.
            if (!ParseDocument(document)) return false;

            XmlElement root = doc.CreateElement("MultiCamCaptureAndEditing");

            //Settings
            XmlElement Settings = doc.CreateElement("Settings");

            //SourceStreams
            XmlElement SourceStreams = doc.CreateElement("SourceStreams");

            //TimelineStreams
            XmlElement TimelineStreams = doc.CreateElement("TimelineStreams");

            // Settings
            if (!_settings.Store(doc, ref Settings)) return false;
            // Elements are written in a fixed order: Settings, then sources, then the multicam,
            // title, keystroke and PIP timelines. Load picks lists by each track's type, not by
            // position.
            root.AppendChild(Settings);

            // SourceStreams
            foreach (MCCEProjectSourceTrack track in _sourceTracks)
            {
                if (!track.Store(doc, ref SourceStreams)) return false;
            }
            root.AppendChild(SourceStreams);

            // TimelineStreams
            if (!_multiCamTrack.Store(doc, ref TimelineStreams)) return false;

            foreach (MCCEProjectTimelineTrack track in _titleTracks)
            {
                if (!track.Store(doc, ref TimelineStreams)) return false;
            }

            foreach (MCCEProjectTimelineTrack track in _keystrokeTracks)
            {
                if (!track.Store(doc, ref TimelineStreams)) return false;
            }

            foreach (MCCEProjectTimelineTrack track in _pipTracks)
            {
                if (!track.Store(doc, ref TimelineStreams)) return false;
            }

            root.AppendChild(TimelineStreams);


            // An XmlDocument takes only one root element, so doc must not already have one.
            doc.AppendChild(root);

            return true;
        }


        #endregion

        #region 加载MCCE工程文件并更新Document对象信息
        /// <summary>
        /// 将临时数据结构中的信息更新到Document对象中
        /// </summary>
        private Clip GenerateClip(MCCEProjectClip c, int index)
        {
            // Only source clips of video, picture or audio type import a file into the database;
            // other source clip types return null and are dropped. Timeline clips skip this step
            // and keep a null record; UpdateTimelineTrackSourceRecord gives them a source later.
            MCCFileRecord record = null;
            //序列相关权重分析：转换成素材片段未完成
            if (c.clipType != Clip.ClipType.Color &&
                c.clipType != Clip.ClipType.Title && c.clipType != Clip.ClipType.Keystroke &&
                c.clipType != Clip.ClipType.Transition &&
                c is MCCEProjectSourceClip)
            {
                int recordId = -1;
                if (c.clipType == Clip.ClipType.Video)
                {
                    // Video is imported through ImportVideo with true and audio with false; a
                    // return of -1 means the import failed and the clip is dropped.
                    recordId = DBImporter.ImportVideo(c.SourcePath, true);
                }
                else if (c.clipType == Clip.ClipType.Picture)
                {
                    recordId = DBImporter.ImportImage(c.SourcePath);
                }
                else if (c.clipType == Clip.ClipType.Audio)
                {
                    recordId = DBImporter.ImportVideo(c.SourcePath, false);
                }
                else return null; //hack
                //每个素材仅入库一次 因此不可能在入库同时 进行的源文件转换

                if (-1 == recordId) return null;

                if (!DBManager.GetRecord(ref record, recordId) || record == null) return null;
            }

            Clip newClip;
            // Title, transition and keystroke clips need their own subclasses for the casts below;
            // every other type uses a plain Clip.
            if (c.clipType == Clip.ClipType.Title)
                newClip = new TitleClip();
            else if (c.clipType == Clip.ClipType.Transition)
                newClip = new TxClip();
            else if (c.clipType == Clip.ClipType.Keystroke)
                newClip = new KeystrokeClip();
            else
                newClip = new Clip();

            newClip.Type = c.clipType;

            //加载到序列中的片段信息
            newClip.ClipIn = MCCEProjectHelper.String2Double(c.BeginTime);
            newClip.RotateDegree = c.Rotate;
            //newClip.ClipOut 片段持续时间根据Clip的MarkIn和MarkOut决定
            newClip.AudioSyncId = c.AudioSyncId;
            // Color and title clips always start at MarkIn 0; all other types restore the stored
            // MarkIn.
            if (c.clipType == Clip.ClipType.Color)
            {
                newClip.MarkIn = 0;
            }
            else if (c.clipType == Clip.ClipType.Title)
            {
                newClip.MarkIn = 0;
                (newClip as TitleClip).SetTitleTextList((c as MCCEProjectTimelineClip).TitleTexts);
            }
            else if (c.clipType == Clip.ClipType.Keystroke)
            {
                newClip.MarkIn = MCCEProjectHelper.String2Double(c.MarkInTime);
                //恢复MaxMarkOut
                (newClip as KeystrokeClip).MaxMarkOut = MCCEProjectHelper.String2Double((c as MCCEProjectTimelineClip).MaxMarkOutTime);
                (newClip as KeystrokeClip).SetKeystrokeTextList((c as MCCEProjectTimelineClip).KeystrokeTexts);
            }
            else if (c.clipType == Clip.ClipType.Transition)
            {
                //通过文件名来找到具体的转场样式
                TxItemModel model = TxStyleManager.TX_MODELS.Find(item => item.FileName.Equals((c as MCCEProjectTimelineClip).TxFileName) && item.Direction == (c as MCCEProjectTimelineClip).TxDirection);
                // A style is found by file name and direction among the loaded transition models
                // (the Slide styles share one file). A file naming an unknown style loses that
                // transition.
                if (model == null) return null;

                //使用全新的模型创建转场片段
                TxItemModel temp = new TxItemModel(model);
                (newClip as TxClip).TxItem = temp;
                // Placeholder clips only mark that a neighbour existed; UpdateToDocument replaces
                // them with the real adjacent clips.
                if ((c as MCCEProjectTimelineClip).TxLeftClip)
                    (newClip as TxClip).LeftClip = new Clip();
                if ((c as MCCEProjectTimelineClip).TxRightClip)
                    (newClip as TxClip).RightClip = new Clip();
            }
            else
            {
                newClip.MarkIn = MCCEProjectHelper.String2Double(c.MarkInTime);

                if (record != null)
                {
                    // The file record's display name and GUID become the clip's source, which
                    // links it back to the imported file.
                    FileSource fileSource = new FileSource(record.GetDisplayName()); ;
                    fileSource.RecordID = record.GetGUID();
                    newClip.Source = fileSource;
                }

                if (c is MCCEProjectTimelineClip)
                {
                    // Timeline clips take SourceIndex from the stored SourceTrackId through
                    // String2Int, with the clip's track position passed as its second argument.
                    newClip.SourceIndex = MCCEProjectHelper.String2Int((c as MCCEProjectTimelineClip).SourceTrackId, index);
                }
                else
                    newClip.SourceIndex = index; //对于视频或音频轨道上的片段 其SourceIndex即为轨道index

            }
            // Restores timing from the stored duration: MarkIn 2.0 with Duration 3.5 gives MarkOut
            // 5.5, and ClipOut = ClipIn + 3.5.
            newClip.MarkOut = newClip.MarkIn + MCCEProjectHelper.String2Double(c.Duration);
            newClip.ClipOut = newClip.ClipIn + newClip.MarkOut - newClip.MarkIn;
            return newClip;
        }

        /// <summary>
        /// Builds tracks in this order: multicam, PIP, title, keystroke, then source tracks. It
        /// reads each new track back with GetTrack(trackOrder++), so it expects the sequence to
        /// start with no tracks and AddTrack to append.
        /// </summary>
        public bool UpdateToDocument(Document doc)
        {
            if (doc == null) return false;

            int trackOrder = 0;

            Sequence seq = doc.Sequence;
            seq.AddTrack(Track.TrackType.MultiCam, null);

            Track tk = seq.GetTrack(trackOrder++);

            // Set after a transition that had a right neighbour, so the next generated clip is
            // linked as that neighbour. For A, T, B: T's left placeholder becomes A and
            // A.RightTxClip becomes T; then B becomes T.RightClip and B.LeftTxClip becomes T.
            bool isadd = false;
            foreach (MCCEProjectTimelineClip c in _multiCamTrack.SourceClips)
            {
                //以下为了将转场片段正确的与两边素材片段关联起来
                Clip clip = GenerateClip(c, tk.GetClipCount() + 1);
                // Clips that cannot be rebuilt are skipped and never enter _clipMap. The index
                // argument is the clip's 1-based position in this track.
                if (clip == null) continue;
                _clipMap.Add(c, clip);
                if (isadd)
                {
                    (tk.GetClip(tk.GetClipCount() - 1, ulong.MaxValue) as TxClip).RightClip = clip;
                    clip.LeftTxClip = tk.GetClip(tk.GetClipCount() - 1, ulong.MaxValue);
                    isadd = false;
                }
                if (clip.Type == Clip.ClipType.Transition)
                {
                    TxClip txTemp = clip as TxClip;
                    if (txTemp.LeftClip != null)
                    {
                        txTemp.LeftClip = tk.GetClip(tk.GetClipCount() - 1, ulong.MaxValue);
                        txTemp.LeftClip.RightTxClip = txTemp;
                    }

                    if (txTemp.RightClip != null)
                        isadd = true;
                }
                // The transition linking above relies on the last clip in the track being the
                // previous one added, so clips are appended in file order.
                tk.AddClip(clip, true);
            }

            List<ulong> pipIdList = new List<ulong>();

            foreach (MCCEProjectTimelineTrack timelineTrack in _pipTracks)
            {
                seq.AddTrack(Track.TrackType.PIP, null);
                tk = seq.GetTrack(trackOrder++);
       
                // Restores the PIP rectangle from the stored percentages.
                PipPosition pipxx = new PipPosition(timelineTrack.PercentX, timelineTrack.PercentY, timelineTrack.PercentWidth, timelineTrack.PercentHeight);
                tk.PIPPosition = pipxx;
                tk.PIPIconPosition = timelineTrack.PIPIconPosition;
                foreach (MCCEProjectTimelineClip c in timelineTrack.SourceClips)
                {
                    Clip clip = GenerateClip(c, tk.GetClipCount() + 1);
                    if (clip == null) continue;
                    _clipMap.Add(c, clip);
                    if (isadd)
                    {
                        (tk.GetClip(tk.GetClipCount() - 1, ulong.MaxValue) as TxClip).RightClip = clip;
                        clip.LeftTxClip = tk.GetClip(tk.GetClipCount() - 1, ulong.MaxValue);
                        isadd = false;
                    }
                    if (clip.Type == Clip.ClipType.Transition)
                    {
                        TxClip txTemp = clip as TxClip;
                        if (txTemp.LeftClip != null)
                        {
                            txTemp.LeftClip = tk.GetClip(tk.GetClipCount() - 1, ulong.MaxValue);
                            txTemp.LeftClip.RightTxClip = txTemp;
                        }

                        if (txTemp.RightClip != null)
                            isadd = true;
                    }
                    tk.AddClip(clip, true);
                }

                pipIdList.Add(tk.Id);
            }

            foreach (MCCEProjectTimelineTrack timelineTrack in _titleTracks)
            {
                // Title clips are added without transition linking.
                seq.AddTrack(Track.TrackType.Title, null);
                tk = seq.GetTrack(trackOrder++);

                foreach (MCCEProjectTimelineClip c in timelineTrack.SourceClips)
                {
                    Clip clip = GenerateClip(c, tk.GetClipCount() + 1);
                    if (clip == null) continue;
                    _clipMap.Add(c, clip);

                    tk.AddClip(clip, true);
                }
            }

            foreach (MCCEProjectTimelineTrack timelineTrack in _keystrokeTracks)
            {
                seq.AddTrack(Track.TrackType.Keystroke, null);
                tk = seq.GetTrack(trackOrder++);

                // Restores keystroke position, font and background settings before adding its
                // clips.
                PipPosition pipxx = new PipPosition(timelineTrack.PercentX, timelineTrack.PercentY, timelineTrack.PercentWidth, timelineTrack.PercentHeight);
                tk.PIPPosition = pipxx;
                tk.FontColor = timelineTrack.TextFontColor;
                tk.FontFamily = timelineTrack.TextFontFamily;
                tk.FontSize = timelineTrack.TextFontSize;
                tk.BackgroundColor = timelineTrack.BackgroundColor;
                foreach (MCCEProjectTimelineClip c in timelineTrack.SourceClips)
                {
                    Clip clip = GenerateClip(c, tk.GetClipCount() + 1);
                    if (clip == null) continue;
                    _clipMap.Add(c, clip);

                    tk.AddClip(clip, true);
                }
            }

            // Source tracks are added last, so the video tracks exist by the time
            // UpdateTimlineTrack resolves SourceIndex values.
            foreach (MCCEProjectSourceTrack p in _sourceTracks)
            {
                if (p.TrackType == Track.TrackType.Video || p.TrackType == Track.TrackType.Picture || p.TrackType == Track.TrackType.Audio)
                {
                    string name = null;
                    // Takes the text after the first '&', for example "...&Intro" becomes "Intro";
                    // names without '&' give null.
                    if (p.TrackName.Contains("&"))
                    {
                        int index = p.TrackName.IndexOf("&");
                        name = p.TrackName.Remove(0, index + 1);
                    }

                    seq.AddTrack(p.TrackType, name);
                }
                else
                {
                    seq.AddTrack(p.TrackType, null);
                }

                tk = seq.GetTrack(trackOrder++);

                // Inverts the stored mute flag back into the sound switch.
                tk.SoundOpen = !p.IsMute;
                tk.SyncOpen = p.AllowSync;
                foreach (MCCEProjectSourceClip c in p.SourceClips)
                {
                    Clip clip = GenerateClip(c, tk.GetClipCount() + 1);
                    // For each kept clip, the clip id stored in the file and the new clip's id are
                    // passed to the preview control.
                    if (clip == null) continue;
                    //10.2 存储旧的clip id
                    PreviewControl._previewControl.UpdateAudioSelectItem(c.ClipId, clip.Id);

                    _clipMap.Add(c, clip);

                    tk.AddClip(clip, true);
                }
            }

            // Runs only after all tracks and clips exist, since it needs both the video tracks and
            // every entry in _clipMap.
            UpdateTimlineTrack(doc);
       
            // Emptied so that a later call starts with no stale mappings.
            _clipMap.Clear();
            return true;
        }

        /// <summary>
        /// 由于工程文件的timeline片段不存储record信息，因此在此步骤中通过
        /// 主素材信息来为非主素材片段生成record信息
        /// 2017-5-24：Clip的record信息已经不在需要
        /// </summary>
        private void UpdateTimlineTrack(Document doc)
        {
            // Order matters: source tracks are attached first, then file records.
            if (doc == null) return;

            Sequence seq = doc.Sequence;

            //1.为所有timeline片段添加其SourceTrack信息
            //如果被导入的MCCE工程文件是多机位拍摄但未进行过多机位合成的
            //在Document类中创建SourceTrack的方法无效（找不到轨道时返回null）
            //具体原因在于：Sequence类成员GetTrackFromIndex无法找到正确的轨道
            //解决方法：先为Sequence对象添加轨道 然后再解析Clip的SourceTrack
            UpdateTimelineClipSourceTrack(seq);

            //2.为timeline替代片段生成record信息
            UpdateTimelineClipSouceRecord();

        }

        /// <summary>
        /// SourceIndex is matched by GetTrackFromIndex, so the result is null when the index is out
        /// of range.
        /// </summary>
        private void UpdateTimelineClipSourceTrack(Sequence seq)
        {
            //遍历所有轨道 并直接暴力地为Picture和Video类型的片段设置SourceTrack
            for (int i = 0; i < seq.GetTrackCount(); i++)
            {
                Track tk = seq.GetTrack(i);

                // Title and keystroke tracks are not touched here.
                if (tk.Type == Track.TrackType.MultiCam || tk.Type == Track.TrackType.PIP)
                {
                    for (int j = 0; j < tk.GetClipCount(); j++)
                    {
                        Clip c = tk.GetClip(j, ulong.MaxValue);

                        if (c.Type == Clip.ClipType.Video || c.Type == Clip.ClipType.Picture)
                        {
                            c.SourceTrack = GetTrackFromIndex(seq, c.SourceIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index-th video or picture track, counting from 1. For [MultiCam, PIP, Video
        /// X, Audio, Video Y], index 2 returns Y; an index of 0 or below, or above the count,
        /// returns null.
        /// </summary>
        private Track GetTrackFromIndex(Sequence seq, int index)
        {
            int count = 0;
            for (int i = 0; i < seq.GetTrackCount(); i++)
            {
                Track tk = seq.GetTrack(i);
                if (tk.Type == Track.TrackType.Video || tk.Type == Track.TrackType.Picture)
                {
                    if (++count == index)
                        return tk;
                }
            }

            return null;
        }

        /// <summary>
        /// 为Timeline的存储信息重新录入record信息
        /// </summary>
        private void UpdateTimelineClipSouceRecord()
        {
            // Only multicam and PIP timelines get records; title and keystroke clips carry no file
            // source.
            UpdateTimelineTrackSourceRecord(_multiCamTrack);
            for (int i = 0; i < _pipTracks.Count; i++)
                UpdateTimelineTrackSourceRecord(_pipTracks[i]);
        }

        private void UpdateTimelineTrackSourceRecord(MCCEProjectTimelineTrack timelineTrack)
        {
            for (int i = 0; i < timelineTrack.SourceClips.Count; i++)
            {
                MCCEProjectTimelineClip c = timelineTrack.SourceClips[i];
                // Only video and picture timeline clips need a file source.
                if (c.clipType != Clip.ClipType.Video && c.clipType != Clip.ClipType.Picture) continue;

                // A timeline clip that names a saved source clip through SourceClipId shares that
                // clip's file.
                MCCEProjectSourceClip s = GetSourceClip(c);
                if (s != null) //对于替代片段 连接record
                {
                    Clip clip = _clipMap[c];
                    Clip sourceClip;
                    // If the source clip could not be rebuilt, this timeline clip keeps no source.
                    if (!_clipMap.TryGetValue(s, out sourceClip)) continue;

                    // Reuses the record of the rebuilt source clip by its GUID. SourceClipId is
                    // then pointed at that clip's Id in the new document.
                    MCCFileRecord record = DBManager.GetRecordFromGUID(sourceClip.Source.RecordID);
                    FileSource fileSource = new FileSource(record.GetDisplayName());
                    fileSource.RecordID = record.GetGUID();
                    clip.Source = fileSource;
                    //当有替代片段存在时 PIP片段也需要指向该替代片段
                    clip.SourceClipId = sourceClip.Id;
                }
                else //对于非替代片段 暴力录入record信息
                {
                    // With no matching source clip, the file at the stored path is imported
                    // directly; failed imports leave the clip without a source.
                    MCCFileRecord record = null;

                    int recordId = -1;
                    if (c.clipType == Clip.ClipType.Video)
                    {
                        recordId = DBImporter.ImportVideo(c.SourcePath, true);
                    }
                    else if (c.clipType == Clip.ClipType.Picture)
                    {
                        recordId = DBImporter.ImportImage(c.SourcePath);
                    }
                    else continue;

                    if (-1 == recordId) continue;

                    if (!DBManager.GetRecord(ref record, recordId) || record == null) continue;

                    FileSource fileSource = new FileSource(record.GetDisplayName());
                    fileSource.RecordID = record.GetGUID();

                    Clip clip = _clipMap[c];
                    clip.Source = fileSource;
                }
            }
        }
   
        /// <summary>
        /// Linear search over every source clip in every track; the first clip whose ClipId equals
        /// the timeline clip's SourceClipId wins, and null means none matched.
        /// </summary>
        private MCCEProjectSourceClip GetSourceClip(MCCEProjectTimelineClip timelineClip)
        {
            for (int i = 0; i < _sourceTracks.Count; i++)
            {
                for (int j = 0; j < _sourceTracks[i].SourceClips.Count; j++)
                {
                    MCCEProjectSourceClip s = _sourceTracks[i].SourceClips[j];
                    if (s.ClipId == timelineClip.SourceClipId)
                        return s;
                }
            }

            return null;
        }
        #endregion


        #region 加载MCCE工程文件

        /// <summary>
        /// 加载MCCE工程文件
        /// </summary>
        public bool Load(XmlDocument doc)
        {
            // Reads only the first top-level element named MultiCamCaptureAndEditing and returns
            // true once it has been processed. It returns false when there is no such element or
            // when any exception is thrown; in that case the lists may already be partly filled.
            try
            {
                foreach (var node in doc.ChildNodes)
                {
                    XmlElement ele = node as XmlElement;

                    if (ele != null && ele.Name == "MultiCamCaptureAndEditing")
                    {
                        foreach (var node1 in ele.ChildNodes)
                        {
                            XmlElement ele1 = node1 as XmlElement;

                            if (ele1 == null) continue;

                            if (ele1.Name == "Settings")
                            {

                                _settings.Load(ele1);
                            }
                            else if (ele1.Name == "SourceStreams")
                            {

                                foreach (var node2 in ele1.ChildNodes)
                                {
                                    XmlElement ele2 = node2 as XmlElement;

                                    if (ele2 == null) continue;

                                    // Name and type start empty and are filled by the track's own
                                    // Load; tracks that fail to load are left out.
                                    MCCEProjectSourceTrack track = new MCCEProjectSourceTrack("", Track.TrackType.Unknown);

                                    if (track.Load(ele2))
                                    {
                                        _sourceTracks.Add(track);
                                    }
                                }
                            }
                            else if (ele1.Name == "TimelineStreams")
                            {
                             
                                foreach (var node2 in ele1.ChildNodes)
                                {
                                    XmlElement ele2 = node2 as XmlElement;

                                    if (ele2 == null) continue;
                                    Track.TrackType type = Track.TrackType.Unknown;
                                    MCCEProjectTimelineTrack track = new MCCEProjectTimelineTrack("");

                                    // Load reports the track type through type; the list is chosen
                                    // by that type, and other types are ignored.
                                    if (track.Load(ele2, ref type))
                                    {
                                        if (type == Track.TrackType.PIP)
                                            _pipTracks.Add(track);
                                        else if (type == Track.TrackType.Title)
                                            _titleTracks.Add(track);
                                        else if (type == Track.TrackType.MultiCam)
                                            _multiCamTrack = track;
                                        else if (type == Track.TrackType.Keystroke)
                                            _keystrokeTracks.Add(track);
                                    }
                                }
                            }
                        }

                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }
        #endregion


        /// <summary>
        /// Set by the constructor and read only while saving.
        /// </summary>
        public bool MarkCameraTrackAsVideoTrack { get; set; }

    }
}
