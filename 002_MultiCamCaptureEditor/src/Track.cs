/*
 * Defines a timeline track that holds an ordered list of clips and answers time-based queries
 * about them. Clips enter through AddClip, which sorts by ClipIn then ClipOut, or through Load,
 * InsertClip and RestoreAllClip, which keep the order they are given. Most lookups scan the list
 * from the front and return the first match, so their results depend on that sorted order. Removal
 * and trimming methods also update the shared Sequence selection and the neighbouring transition
 * clips, and they shift the times of later clips. Per-track settings such as sound,
 * picture-in-picture placement, chroma key and keystroke text are plain properties. CopyTrack
 * duplicates all of these settings but none of the clips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// 时间线上的一道轨迹，由多个Clip顺序排列组成
    /// </summary>
    public class Track : DocObject
    {
        /// <summary>
        /// 抠图时应用，基于控件坐标系的ChromakeyArea
        /// </summary>
        public struct ChromaKeySetting 
        {
            /// <summary>
            /// When set, the chroma key effect is applied; the constructor and both default
            /// initializers in this class start it as false.
            /// </summary>
            public bool Apply;
            /// <summary>
            /// Always four bytes wide; Copy allocates a fresh array, so a copied setting never
            /// shares this array with its source.
            /// </summary>
            public byte[] Color; /// ARGB
            public double ColorTolerance;   //容差
            public double Softness; //羽化
            public double Transparency; //透明度
            public String FullFileName; //图片全路径

            /// <summary>
            /// Zero until assigned; neither Copy nor Diff interprets these sizes, Copy only carries
            /// them across.
            /// </summary>
            public int CameraActHeight; //摄像头原始Height
            public int CameraActWidth; //摄像头原始Width

            public bool IsTransparentBack; //背景透明

            public bool IsInvertKey; //反向抠图

            public bool IsClipHasKey; //片是否包含抠图处理

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="apply">构造后是否使用抠图特效</param>
            public ChromaKeySetting(bool apply)
            {
                // Every field gets a fixed default here whatever the argument is, so the resulting
                // setting is the same for true and false.
                Apply = false;
                Color = new Byte[4];
                ColorTolerance = 50;
                Softness = 10;
                Transparency = 100;
                FullFileName = null;

                CameraActHeight = 0;
                CameraActWidth = 0;

                IsTransparentBack = false;

                IsInvertKey = false;

                IsClipHasKey = false;
            }

            public void Copy(ChromaKeySetting chromaKeySetting)
            {
                Apply = chromaKeySetting.Apply;
                // A new array is allocated before the bytes are copied, so later edits to one
                // setting's Color do not show up in the other, even though the struct itself would
                // only copy the array reference.
                Color = new Byte[4];
                Color[0] = chromaKeySetting.Color[0];
                Color[1] = chromaKeySetting.Color[1];
                Color[2] = chromaKeySetting.Color[2];
                Color[3] = chromaKeySetting.Color[3];
                ColorTolerance = chromaKeySetting.ColorTolerance;
                Softness = chromaKeySetting.Softness;
                Transparency = chromaKeySetting.Transparency;
                FullFileName = chromaKeySetting.FullFileName;

                CameraActHeight = chromaKeySetting.CameraActHeight;
                CameraActWidth = chromaKeySetting.CameraActWidth;

                IsTransparentBack = chromaKeySetting.IsTransparentBack;

                IsInvertKey = chromaKeySetting.IsInvertKey;

                IsClipHasKey = chromaKeySetting.IsClipHasKey;
            }

            public bool Diff(ChromaKeySetting chromaKeySetting)
            {
                // Returns false only when every field compared here matches; CameraActHeight,
                // CameraActWidth and IsClipHasKey are not part of the comparison, so a change in
                // those alone is reported as no difference.
                if (Apply == chromaKeySetting.Apply &&
                    Transparency == chromaKeySetting.Transparency &&
                    IsTransparentBack == chromaKeySetting.IsTransparentBack &&
                    IsInvertKey == chromaKeySetting.IsInvertKey &&
                    Softness == chromaKeySetting.Softness &&
                    FullFileName == chromaKeySetting.FullFileName &&
                    ColorTolerance == chromaKeySetting.ColorTolerance &&
                    Color[1] == chromaKeySetting.Color[1] &&
                    Color[2] == chromaKeySetting.Color[2] &&
                    Color[3] == chromaKeySetting.Color[3])
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// 道路的类型
        /// </summary>
        public enum TrackType
        {
            MultiCam = 0,
            /// <summary>
            /// Main is an alias with the same value as MultiCam, so a switch or comparison cannot
            /// tell the two names apart.
            /// </summary>
            Main = MultiCam,
            Title = 1,
            PIP = 2,
            Video = 3,
            Audio = 4,
            ScreenCapture = 5,
            Camera = 6,
            Picture = 7,
            Microphone = 8,
            Keystroke = 9,
            Unknown = 10,
        }

        private TrackType _type;    //该道路的类型
        /// <summary>
        /// Set to null by GenerateTrack; CopyTrack passes the same Source reference to the copy
        /// instead of duplicating it.
        /// </summary>
        protected Source _source;    //所属的Source,Track的素材来源
        protected double _height; //该道路控件高度
        protected ulong _guid;    //该轨道的id
        protected bool _isTrackNameChanged; //用户修改过名字
        private List<Clip> _clipList; //轨道上剪辑的list
        protected bool _syncOpen = true; //视音频是否同步

        /// <summary>
        /// ulong.MaxValue is the starting value; CopyTrack carries it across unchanged.
        /// </summary>
        private ulong _linkNumber = ulong.MaxValue; //被链接的的数字

        protected bool _soundOpen = true;       //enable sound
        protected bool _soundButtonEnable = true; //sound button 是否可用

        /// <summary>
        /// Four doubles passed to PipPosition; the default gives (0, 0, 1, 1), while GenerateTrack
        /// replaces it for PIP and Keystroke tracks.
        /// </summary>
        protected PipPosition _pipPosition = new PipPosition(0.0, 0.0, 1.0, 1.0);     //time line画面中的pip位置和大小
        protected PipIconPosition _pipIconPostion = PipIconPosition.UpLeft;     //控制pictrue in picture 图片的位置
        protected bool _isChromakeyInitialized = false; //抠图控件是否初始化

        /// <summary>
        /// Same defaults as GenerateTrack applies, with all four colour bytes at 255;
        /// CameraActHeight, CameraActWidth and IsClipHasKey keep their zero or false defaults.
        /// </summary>
        protected ChromaKeySetting _chromaSetting = new ChromaKeySetting { Apply = false, Color = new Byte[4]{255,255,255,255}, ColorTolerance = 50.0, Softness = 10.0, Transparency = 100.0,
                                                                                FullFileName = null, IsTransparentBack = false, IsInvertKey = false };     //抠图设置

        /// <summary>
        /// ulong.MaxValue until a camera track is picked; the property setter also refreshes the
        /// timeline source combo box.
        /// </summary>
        private ulong _selectCameraTrackId = ulong.MaxValue;    //选中的摄像头ID
        private bool _isTrackSelectEmpty = true;

        /// <summary>
        /// Shared by every Track; GenerateTrack hands out its current value as the new track Id and
        /// then increments it, and TracKCounterToZero resets it.
        /// </summary>
        private static ulong counter = 0;

        private CameraSetting.DeviceInfo _audioInfo = null; //音频源的系统标识
        private CameraSetting.DeviceInfo _videoInfo = null; //视频源的系统标识

        private UInt32 _recordCount = 0; //摄像头所占用拍摄次数

        private bool _isCameraStopped = false; //摄像头是否被停止

        private bool _isSeekTwoClip = false; //摄像头是否需要停止两次

        private bool _isSeekLastClip = false;

        #region keystroke
        private Color _fontColor = Colors.White;
        private Color _backgroundColor = Colors.Gray;

        public bool _keystrokeEnable = false;
        private int _fontSize = 14;         //调用ms 特效的字体大小
        private string _fontFamily = "Verdana";         //调用ms 特效字体

        #endregion

        /// <summary>
        /// 构造一个Track对象
        /// </summary>
        public Track()
        {
            // The clip list is created empty here; every other member assumes it is never null.
            _clipList = new List<Clip>();
            
        }

        /// <summary>
        /// 道路类型
        /// </summary>
        public TrackType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// 所属的Source的指针，该道路的数据由该Source对象提供
        /// </summary>
        public Source Source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// 返回是否同步
        /// </summary>
        public bool SyncOpen
        {
            get
            {
                return _syncOpen;
            }
            set
            {
                _syncOpen = value;
            }
        }

        /// <summary>
        /// 获取连表的的编号
        /// </summary>
        public ulong LinkNumber
        {
            get
            {
                return _linkNumber;
            }
            set
            {
                _linkNumber = value;
            }
        }

        /// <summary>
        ///  sound on/off
        /// </summary>
        public bool SoundOpen
        {
            get
            {
                return _soundOpen;
            }
            set
            {
                _soundOpen = value;
            }
        }

        /// <summary>
        /// bool value  sound button是否可用
        /// </summary>
        public bool SoundButtonEnable
        {
            get
            {
                return _soundButtonEnable;
            }
            set
            {
                _soundButtonEnable = value;
            }
        }

        /// <summary>
        /// 时间线上pip画面在stage中的位置
        /// </summary>
        public PipPosition PIPPosition
        {
            get { return _pipPosition; }
            set { _pipPosition = value; }
        }

        /// <summary>
        /// 仅用来确定 pictrue in picture 图片的位置
        /// </summary>
        public PipIconPosition PIPIconPosition
        {
            get { return _pipIconPostion; }
            set { _pipIconPostion = value; }
        }

        /// <summary>
        /// 获取或者设置当前道路的控件高度
        /// </summary>
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// 获取guid
        /// </summary>
        public ulong Id
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// 用户是否修改过轨道名称
        /// </summary>
        public bool IsTrackNameChanged
        {
            get { return _isTrackNameChanged;}
            set { _isTrackNameChanged = value; }
        }

        /// <summary>
        /// 首次时改为True
        /// </summary>
        public bool IsChromakeyInitialized
        {
            get
            {
                return _isChromakeyInitialized;
            }
            set
            {
                _isChromakeyInitialized = value;
            }
        }

        /// <summary>
        /// 抠图设置
        /// </summary>
        public ChromaKeySetting ChromaSetting
        {
            get
            {
                return _chromaSetting;
            }
            set
            {
                _chromaSetting = value;
            }
        }

        /// <summary>
        /// 摄像机轨迹Id
        /// </summary>
        public ulong SelectCameraTrackId
        {
            get
            {
                return _selectCameraTrackId;
            }
            set
            {
                _selectCameraTrackId = value;
                // Every assignment, including the one inside CopyTrack, calls the static timeline
                // control, so that control must already exist when this setter runs.
                TimelineControl._timeLineControl.UpdateSourceComboBoxSelect(this.Id);
            }
        }

        /// <summary>
        /// track select control is Empty when reopen Project
        /// </summary>
        public bool IsTrackSelectEmpty
        {
            get
            {
                return _isTrackSelectEmpty;
            }

            set
            {
                _isTrackSelectEmpty = value;
            }
        }

        /// <summary>
        /// 音频源的系统标识
        /// </summary>
        public CameraSetting.DeviceInfo AudioInfo
        {
            get
            {
                return _audioInfo;
            }

            set
            {
                _audioInfo = value;
            }
        }

        /// <summary>
        /// 视频源的系统标识
        /// </summary>
        public CameraSetting.DeviceInfo VideoInfo
        {
            get
            {
                return _videoInfo;
            }

            set
            {
                _videoInfo = value;
            }
        }

        /// <summary>
        /// 摄像头轨道的拍摄次序编程
        /// </summary>
        public uint RecordCount
        {
            get
            {
                return _recordCount;
            }

            set
            {
                _recordCount = value;
            }
        }

        /// <summary>
        /// 摄像头轨道被停止拍摄
        /// </summary>
        public bool IsCameraStopped
        {
            get
            {
                return _isCameraStopped;
            }

            set
            {
                _isCameraStopped = value;
            }
        }

        /// <summary>
        /// 摄像头轨道需要被停止两次
        /// </summary>
        public bool IsSeekTwoClip
        {
            get
            {
                return _isSeekTwoClip;
            }

            set
            {
                _isSeekTwoClip = value;
            }
        }

        public bool IsSeekLastClip
        {
            get
            {
                return _isSeekLastClip;
            }

            set
            {
                _isSeekLastClip = value;
            }
        }

        /// <summary>
        /// 输入键的字体的颜色
        /// </summary>
        public Color FontColor
        {
            get => _fontColor;
            set => _fontColor = value;
        }

        /// <summary>
        /// 输入键的字的的背景色
        /// </summary>
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => _backgroundColor = value;
        }

        /// <summary>
        /// 是否启用compute 输入特效
        /// </summary>
        public bool KeystrokeEnable
        {
            get => _keystrokeEnable;
            set => _keystrokeEnable = value;
        }

        /// <summary>
        /// 输入特效的字体大小
        /// </summary>
        public int FontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        /// <summary>
        /// 输入特效的字体
        /// </summary>
        public string FontFamily
        {
            get => _fontFamily;
            set => _fontFamily = value;
        }

        /// <summary>
        /// 生成一个空Track对象，传入这个Track类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Track GenerateTrack(TrackType type)
        {
            Track track = new Track();      // 每次插入新轨道时调用
            // Post-increment, so the first track after a counter reset gets Id 0, the next one 1,
            // and so on.
            track.Id = counter++;           //区分读取的不同的轨道
            track.Type = type;
            track.SyncOpen = true;
            track.SoundOpen = true;
            if (type == TrackType.PIP)
            {
                // PIP tracks start at the preset upper-left position; Keystroke tracks get a wide,
                // short band near the bottom (x 0.03, y 0.85, width 0.94, height 0.0925); all
                // other types keep the field default.
                track.PIPPosition = new PipPosition(PipPosition.UpLeft);
            }
            if (type == TrackType.Keystroke)
            {
                track.PIPPosition = new PipPosition(0.03, 0.85, 0.94, 0.0925);
            }
            track.PIPIconPosition = PipIconPosition.UpLeft;
            track.Height = 50;

            track.Source = null;
            track.IsTrackNameChanged = false;
            track.SoundButtonEnable = true;

            // Replaces the field default with an equal but separate setting, so each generated
            // track owns its own Color array.
            track.ChromaSetting = new ChromaKeySetting{ Apply = false, Color = new Byte[4] { 255, 255, 255, 255 }, ColorTolerance = 50.0, Softness = 10.0, Transparency = 100.0,
                                                                                FullFileName = null, IsTransparentBack = false, IsInvertKey = false };
            return track;
        }

        /// <summary>
        /// 拷贝一个传入的Track对象，需要传入的Track指针不能为null
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        public static Track CopyTrack(Track track)
        {
            // GenerateTrack advances the shared counter even though the generated Id is
            // overwritten two lines below, so the copy keeps the original's Id.
            Track newTrack = Track.GenerateTrack(track.Type);
            newTrack.Name = track.Name;
            newTrack.Id = track.Id;
            newTrack.SyncOpen = track.SyncOpen;
            newTrack.SoundOpen = track.SoundOpen;
            newTrack.SoundButtonEnable = track.SoundButtonEnable;
            // Copies the values into the PipPosition object the new track already owns rather than
            // sharing the original's object.
            newTrack.PIPPosition.Copy(track.PIPPosition);
            newTrack.PIPIconPosition = track.PIPIconPosition;
            newTrack.Height = track.Height;
            newTrack.Source = track.Source;
            newTrack.IsTrackNameChanged = track.IsTrackNameChanged;

            // A fresh setting is built and then filled by Copy, so the new track gets its own
            // Color array.
            Track.ChromaKeySetting cks = new ChromaKeySetting(false);
            cks.Copy(track.ChromaSetting);
            newTrack.ChromaSetting = cks;

            newTrack.RecordCount = track.RecordCount;
            newTrack.IsCameraStopped = track.IsCameraStopped;
            // This assignment runs the property setter, which also updates the timeline combo box
            // for the new track's Id.
            newTrack.SelectCameraTrackId = track.SelectCameraTrackId;
            newTrack.IsChromakeyInitialized = track.IsChromakeyInitialized;
            newTrack.IsTrackNameChanged = track.IsTrackNameChanged;
            newTrack.IsTrackSelectEmpty = track.IsTrackSelectEmpty;
            newTrack.LinkNumber = track.LinkNumber;

            newTrack.IsSeekTwoClip = track.IsSeekTwoClip;
            newTrack.IsSeekLastClip = track.IsSeekLastClip;

            newTrack.KeystrokeEnable = track.KeystrokeEnable;
            newTrack.FontColor = track.FontColor;
            newTrack.BackgroundColor = track.BackgroundColor;
            newTrack.FontSize = track.FontSize;
            newTrack.FontFamily = track.FontFamily;

             // New DeviceInfo objects are built from Id, Name and Serial so the copy does not
             // share device objects; a null AudioInfo or VideoInfo stays null on the copy.
             if(track.AudioInfo != null)
                newTrack.AudioInfo = new CameraSetting.DeviceInfo(track.AudioInfo.Id, track.AudioInfo.Name, track.AudioInfo.Serial);
             if (track.VideoInfo != null)
                newTrack.VideoInfo = new CameraSetting.DeviceInfo(track.VideoInfo.Id, track.VideoInfo.Name, track.VideoInfo.Serial);

            // The clip list is not copied, so the returned track starts with no clips.
            return newTrack;
        }

        /// <summary>
        /// 道路上Clip的数量包括空白片段
        /// </summary>
        /// <returns></returns>
        public int GetClipCount()
        {
            return _clipList.Count;
        }

        /// <summary>
        /// Track  是否为Main 或这Pip
        /// </summary>
        /// <returns></returns>
        public bool IsMainTrack()
        {
            // Treats PIP tracks as main tracks alongside MultiCam (and its alias Main).
            return _type == TrackType.MultiCam || _type == TrackType.PIP;
        }

        /// <summary>
        /// 是不是Title轨道
        /// </summary>
        /// <returns></returns>
        public bool IsTitleTrack()
        {
            return _type == TrackType.Title;
        }

        /// <summary>
        /// 是不是Clip编辑轨道
        /// </summary>
        /// <returns></returns>
        public bool IsEditTrack()
        {
            // Tracks on which clips are edited: MultiCam, PIP, Title and Keystroke; the
            // source-type predicates below cover none of these.
            return _type == TrackType.MultiCam || _type == TrackType.PIP || _type == TrackType.Title || _type == TrackType.Keystroke;
        }

        /// <summary>
        /// 是不是音频媒体轨道
        /// </summary>
        /// <returns></returns>
        public bool IsAudioTrack()
        {
            return _type == TrackType.Audio || _type == TrackType.Microphone;
        }

        /// <summary>
        /// 是不是图片媒体轨道
        /// </summary>
        /// <returns></returns>
        public bool IsImageTrack()
        {
            return _type == TrackType.Picture;
        }


        /// <summary>
        /// Keystroke track
        /// </summary>
        /// <returns></returns>
        public bool IsKeystrokeTrack()
        {
            return _type == TrackType.Keystroke;
        }

        /// <summary>
        /// 是不是视频素材轨道
        /// </summary>
        /// <returns></returns>
        public bool IsSourceTrack()
        {
            // Types overlap between predicates: Picture is also an image track, Audio and
            // Microphone are also audio tracks, and Camera and ScreenCapture are also camera and
            // video tracks.
            return _type == TrackType.Audio || _type == TrackType.Camera || _type == TrackType.Microphone
                       || _type == TrackType.Picture || _type == TrackType.ScreenCapture || _type == TrackType.Video;
        }

        /// <summary>
        /// 是不是摄像机道路
        /// </summary>
        /// <returns></returns>
        public bool IsCameraTrack()
        {
            return  _type ==  TrackType.Camera || _type == TrackType.ScreenCapture;
        }

        /// <summary>
        /// 是不是视频源的素材
        /// </summary>
        /// <returns></returns>
        public bool IsVideoTrack()
        {
            return _type == TrackType.Video || _type == TrackType.Camera || _type == TrackType.ScreenCapture;
        }
        

        /// <summary>
        /// 获取一个指定位置的Clip,index为此Clip索引
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Clip GetClip(int index = -1, ulong id = ulong.MaxValue)
        {
            // The index takes priority; the id is used only when index is left at -1. An
            // out-of-range index gives null without falling back to the id.
            if (index != -1)
            {
                if (index >= 0 && index < _clipList.Count)
                    return _clipList[index];
                else
                    return null;
            }
            else
            {
                // ulong.MaxValue means no id was given, so calling with both defaults returns
                // null.
                if (id != ulong.MaxValue)
                {
                    // Returns the first clip with a matching Id, or null if there is none.
                    Clip clip = _clipList.Find(delegate (Clip c) { return c.Id == id; });
                    if (clip == null)
                        return null;
                    else
                        return clip; 
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 在index的位置插入一个Clip
        /// </summary>
        /// <param name="index"></param>
        /// <param name="clip"></param>
        public void InsertClip(int index, Clip clip)
        {
            // Does not set ClipTrack or re-sort, so the caller decides where the clip sits and
            // must keep times in order; an invalid index throws from List.Insert.
            _clipList.Insert(index, clip);
        }

        /// <summary>
        /// 移除位于index位置的Clip
        /// </summary>
        /// <param name="index"></param>
        public void RemoveClipAt(int index)
        {
            // An out-of-range index throws here, unlike SetClipAt, which ignores it.
            _clipList.RemoveAt(index);
        }

        public void SetClipAt(int index, Clip clip)
        {
            // An out-of-range index is ignored silently; ClipTrack is not set on the new clip.
            if (index < 0 || index >= _clipList.Count)
                return;

            _clipList[index] = clip;
        }

        /// <summary>
        /// 获取 radcam 中完整的拍摄clip
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Clip GetClipSource(ulong id = ulong.MaxValue)
        {
            // Matches on SourceClipId rather than Id and returns the first hit, or null if no clip
            // matches or no id is given.
            if (id != ulong.MaxValue)
            {
                Clip clip = _clipList.Find(delegate (Clip c) { return c.SourceClipId == id; });
                if (clip == null)
                    return null;
                else
                    return clip;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 添加一个Clip，并按时间排序
        /// </summary>
        /// <param name="clip"></param>
        public void AddClip(Clip clip, bool merge = true)
        {
            // The back-reference is set before sorting so the clip can reach its track from any
            // later position in the list.
            clip.ClipTrack = this;                      //添加进track的clip就知道自己在那一个track中了
            _clipList.Add(clip);
            // Re-sorts the whole list on each add, so the new clip ends up at its time position
            // and not at the end.
            _Sort();
        }

        /// <summary>
        /// The call form the player uses: KeyStates.None stands for sourceIndex 0, no removal by
        /// source.
        /// </summary>
        public void RemoveClip(int index, System.Windows.Input.KeyStates sourceIndex, Clip clipDelete, bool bNeedDealWithTx)
        {
            // The KeyStates value is cast straight to its integer, so None (0) disables removal by
            // source index.
            RemoveClip(index, (int)sourceIndex, clipDelete, bNeedDealWithTx);
        }

        /// <summary>
        /// 移除Clip：按index位置、按素材序号sourceIndex或指定的clipDelete，同时处理相邻转场
        /// </summary>
        /// <param name="index"></param>
        public void RemoveClip(int index = -1, int sourceIndex = 0, Clip clipDelete = null, bool bNeedDealWithTx = true)
        {
            // The active document's Sequence is looked up so its single and multiple selections
            // can be cleared of removed clips.
            Document doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            Sequence sequence = doc.Sequence;

            // The three removal modes are independent: index, sourceIndex and clipDelete can all
            // be given in one call and each runs in turn.
            if (index != -1)
            {
                // Any index outside the list other than -1 leaves the method at once, so
                // sourceIndex and clipDelete are skipped as well.
                if (index < 0 || index >= _clipList.Count)
                    return;
                // A clip is removed from either the single selection or the selection list, not
                // both; the list is checked only when the clip is not the single selection.
                if (_clipList[index] == sequence.ClipSeleted)
                {
                    sequence.ClipSeleted = null;
                }
                else if (sequence.IsSeletedListClip(_clipList[index].Id))
                {
                    sequence.ClipSeletedList.Remove(_clipList[index]);
                }

                // Adjacent transitions get duration 0 before the clip goes, so no transition is
                // left with a length that overlaps a clip that no longer exists.
                if (bNeedDealWithTx)
                {
                    var _removeClip = _clipList[index];

                    if (_removeClip.LeftTxClip != null)
                    {
                        TxClip leftclip = _removeClip.LeftTxClip as TxClip;
                        leftclip.UpdateTxDuration(0);
                    }
                    if (_removeClip.RightTxClip != null)
                    {
                        TxClip rightclip = _removeClip.RightTxClip as TxClip;
                        rightclip.UpdateTxDuration(0);
                    }
                }

                _clipList.RemoveAt(index);

            }
            if (sourceIndex != 0)
            {
                // Matching clips are gathered first and removed afterwards, so removing from
                // _clipList never shifts the indexes of a loop still walking it.
                List<Clip> clips = new List<Clip>();
                for (int i = 0; i < _clipList.Count; i++)
                {
                    if (_clipList[i].SourceIndex == sourceIndex)
                    {
                        clips.Add(_clipList[i]);
                    }
                }

                for (int i = 0; i < clips.Count; i++)
                {
                    if (clips[i] == sequence.ClipSeleted)
                    {
                        sequence.ClipSeleted = null;
                    }
                    else if (sequence.IsSeletedListClip(clips[i].Id))
                    {
                        sequence.ClipSeletedList.Remove(clips[i]);
                    }

                    if (bNeedDealWithTx)
                    {
                        var _removeClip = clips[i];

                        if (_removeClip.LeftTxClip != null)
                        {
                            TxClip leftclip = _removeClip.LeftTxClip as TxClip;
                            leftclip.UpdateTxDuration(0);
                        }
                        if (_removeClip.RightTxClip != null)
                        {
                            TxClip rightclip = _removeClip.RightTxClip as TxClip;
                            rightclip.UpdateTxDuration(0);
                        }
                    }


                    _clipList.Remove(clips[i]);
                }
            }
            if (clipDelete != null)
            {
                
                // When a transition itself is deleted, the clips on both sides drop their link to
                // it so they no longer point at a removed clip.
                if (clipDelete.Type == Clip.ClipType.Transition)
                {
                    if ((clipDelete as TxClip).LeftClip != null)
                        (clipDelete as TxClip).LeftClip.RightTxClip = null;
                    if ((clipDelete as TxClip).RightClip != null)
                        (clipDelete as TxClip).RightClip.LeftTxClip = null;
                }

                // For a transition clipDelete this also looks at its own LeftTxClip and
                // RightTxClip, which are separate from the LeftClip and RightClip links cleared
                // above.
                if (bNeedDealWithTx)
                {
                    var _removeClip = clipDelete;

                    if (_removeClip.LeftTxClip != null)
                    {
                        TxClip leftclip = _removeClip.LeftTxClip as TxClip;
                        leftclip.UpdateTxDuration(0);
                    }
                    if (_removeClip.RightTxClip != null)
                    {
                        TxClip rightclip = _removeClip.RightTxClip as TxClip;
                        rightclip.UpdateTxDuration(0);
                    }
                }
                if (clipDelete == sequence.ClipSeleted)
                {
                    sequence.ClipSeleted = null;
                }
                else if (sequence.IsSeletedListClip(clipDelete.Id))
                {
                    sequence.ClipSeletedList.Remove(clipDelete);
                }
                // Removes by reference, so a clip that is not in this track's list leaves the list
                // unchanged.
                _clipList.Remove(clipDelete);
            }

        }


        /// <summary>
        /// 套索选框 删除轨道上所有剪辑  此次修改 之后的 clip 都需要修改 其值
        /// </summary>
        public TrackUndoRedoItem RemoveAllClip()
        {
            Document doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);

            // Each clip is recorded in the undo item before the list is cleared, so RestoreAllClip
            // can put back the same objects in the same order.
            TrackUndoRedoItem trackundoredoitem = new TrackUndoRedoItem(TrackActionType.RemoveAll);
            trackundoredoitem.TrackID = this.Id;

            foreach (Clip clip in _clipList)
            {
                trackundoredoitem.TrackList.Add(clip);
            }

            //ui 移除 clip
            _clipList.Clear();

            // Unlike RemoveClip, this does not touch the Sequence selection or any transition
            // durations.
            return trackundoredoitem;
        }

        /// <summary>
        /// undo
        /// </summary>
        /// <param name="Cliplist"></param>
        public void RestoreAllClip(List<Clip> Cliplist)
        {
            // Appends in the order given without sorting, so a list taken from RemoveAllClip comes
            // back in its earlier order.
            foreach (Clip clip in Cliplist)
            {
                _clipList.Add(clip);
            }
        }

        /// <summary>
        /// 给clip排序
        /// </summary>
        private void _Sort()
        {
            // OrderBy keeps clips with equal times in the order they were added, which List.Sort
            // does not once a track holds more than 16 clips (the add-files dialog's are all 0).
            List<Clip> sorted = _clipList.OrderBy(clip => clip, Comparer<Clip>.Create(delegate (Clip first, Clip second) //给Clip排序
            {
                // Orders by ClipIn and breaks ties with ClipOut; for example clips (5..8), (2..9)
                // and (2..4) sort as (2..4), (2..9), (5..8).
                return Math.Sign(first.ClipIn - second.ClipIn) == 0 ? Math.Sign(first.ClipOut - second.ClipOut) : Math.Sign(first.ClipIn - second.ClipIn);
            })).ToList();
            // The sorted copy is written back into the same List object, so any holder of the
            // Clips reference sees the new order.
            _clipList.Clear();
            _clipList.AddRange(sorted);
        }

        /// <summary>
        /// 返回该视频道路上指定时间的Clip的引用
        /// </summary>
        /// <param name="time"></param>
        /// <returns>没有找到则返回null</returns>
        public Clip GetClipAt(double time, bool canEqual = false,bool bAccurate = true)
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];

                // With bAccurate false both bounds are cut to seven decimal places through a ulong
                // cast; for example 1.23456789 becomes 12345678 units and then 1.2345678.
                double clipin = bAccurate ? clip.ClipIn : ((ulong)(clip.ClipIn * 10000000)) / 10000000.0;       //取消6+ 的位数
                double clipout = bAccurate ? clip.ClipOut : ((ulong)(clip.ClipOut * 10000000)) / 10000000.0;

                // ClipIn is always inclusive; ClipOut counts only when canEqual is set, so at a
                // shared boundary the earlier clip wins with canEqual and the later clip wins
                // without it.
                if (time >= clipin && (canEqual ? time <= clipout: time < clipout))
                {
                    return clip;
                }
            }

            return null;
        }


        //update 和 seek 方法可以不用确定ction out = time
        public Clip GetUpdatingClip()
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];

                // Returns the first clip flagged as needing its ClipOut updated, or null when none
                // is flagged.
                if (clip.ClipOutNeedUpdate)
                    return clip;
            }
            return null;
        }

        public Clip GetSeekingClip()
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];

                // Returns the first clip whose ClipIsSeeking flag is set, or null.
                if (clip.ClipIsSeeking)
                    return clip;
            }
            return null;
        }

        public Clip GetSeekOnceClip() //返回时间轴跳转的clip可以不用确定其Clipout
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];

                // Returns the first clip whose ClipSeekOnce flag is set, or null.
                if (clip.ClipSeekOnce)
                    return clip;
            }
            return null;
        }

        /// <summary>
        /// 返回该视频道路上指定时间的Clip的索引
        /// </summary>
        /// <param name="time"></param>
        /// <returns>没有找到则返回-1</returns>
        public int GetClipIndexAt(double time, bool canEqual = false)
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                // Same bounds test as GetClipAt in accurate mode, but returns the position in the
                // list, or -1 when no clip contains the time.
                if (time >= clip.ClipIn && (canEqual ? time <= clip.ClipOut : time < clip.ClipOut))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// 在道路上的指定时间分割Clip，可能是空白Clip也可能是视频Clip，并去掉分割点右边的部分Clip
        /// </summary>
        /// <param name="time"></param>
        public void RemoveClipFromTime(double time)       //在动态剪辑的时候确定最后一个clip  这个函数影响最后剪辑的clip, 因为动态剪辑时实时更新clip ClipOut
        {
            // The document is found through the timeline control's SequenceModel, not through the
            // main window's DocId as RemoveClip does.
            Document sequencedoc = DocumentManager.GetDocument((TimelineControl._timeLineControl.DataContext as SequenceModel).DocID);
            

            double DurationOffset = double.MaxValue;          //在时间轴上移动
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                // Only a clip that strictly straddles the time is cut; a time exactly on a
                // boundary finds nothing and nothing is shifted.
                if (clip.ClipIn < time && clip.ClipOut > time)          //拍摄时停止摄像
                {
                    // Example: a clip at 5..15 with MarkIn 2 cut at 9 gets MarkOut 9 - 5 + 2 = 6,
                    // DurationOffset 15 - 9 = 6 and ClipOut 9.
                    clip.MarkOut = time - clip.ClipIn + clip.MarkIn;        //切片的时候是日志时间轴时间 + 素材clip在素材上的出入点时间
                    DurationOffset = clip.ClipOut - time;
                    clip.ClipOut = time;


                    // When the selected clip has the trimmed clip's Id, the selection is assigned
                    // this trimmed clip so its new out point is what the selection holds.
                    if (sequencedoc.Sequence.ClipSeleted != null)
                    {
                        if (sequencedoc.Sequence.ClipSeleted.Id == clip.Id)             //安排mutil中的出点要和 alloverview  中的video track 相同
                        {
                            sequencedoc.Sequence.ClipSeleted = clip;
                        }
                    }
                    
                    // Stops after the first straddling clip; the tail is dropped, not kept as a
                    // new clip.
                    break;
                }
            }

            // Clips that start after the cut move left by the removed length; continuing the
            // example, a clip at 15..20 becomes 9..14, closing the gap.
            if (DurationOffset != double.MaxValue)
            {
                for (int i = 0; i < _clipList.Count; i++)
                {
                    Clip clip = _clipList[i];
                    if (clip.ClipIn > time)
                    {
                        clip.ClipIn -= DurationOffset;
                        clip.ClipOut -= DurationOffset;
                    }
                }
            }
        }

        /// <summary>
        /// 在时间轴中从time插入剪辑
        /// </summary>
        /// <param name="_clipin"></param>
        /// <param name="_clipout"></param>
        public void BeforeInsertClip(double _clipin, double _clipout)
        {
            // Example: inserting 10..14 gives an offset of 4, so a clip at 10..12 moves to 14..16
            // and a clip at 8..11 stays put.
            double timeoffset = _clipout - _clipin;		//时间偏移量
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                // A clip that starts exactly at the insert point is also pushed right, so the new
                // clip can take its place.
                if (clip.ClipIn >= _clipin)
                {
                    clip.ClipIn += timeoffset;
                    clip.ClipOut += timeoffset;
                }
            }
        }

        public int GetClipIndex(ulong id)
        {
            // Linear search by Id; -1 means the clip is not in this track.
            int ret = -1;
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                if (clip.Id == id)
                    return i;
            }
            return ret;
        }

        /// <summary>
        /// 返回包含时间的最近的边界
        /// </summary>
        /// <param name="beginTime"></param>
        /// <returns></returns>
        public double FirstBoundFrom(double beginTime)
        {
            // Relies on the sorted order. Example: with clips 0..5 and 8..12, from 3 the answer is
            // 5, from 6 it is 8, from 12 it is double.MaxValue.
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                if (clip.ClipIn > beginTime)
                {
                    return clip.ClipIn;
                }
                else if (clip.ClipOut > beginTime)
                {
                    return clip.ClipOut;
                }
            }

            return double.MaxValue;
        }

        /// <summary>
        /// 返回一个时间附近的Clip,如果该时间正好在Clip上，则返回该Clip，否则返回该时间之前的Clip
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public Clip LastClipBefore(double time)
        {
            // Scans from the end, so the latest clip that ends at or before the time, or starts
            // before it, is returned; with clips 0..5 and 8..12, time 7 gives 0..5 and time 9
            // gives 8..12.
            for (int i = _clipList.Count - 1; i >= 0; i--)
            {
                Clip clip = _clipList[i];
                if (time >= clip.ClipOut)
                    return clip;

                if (time > clip.ClipIn)
                    return clip;
            }

            return null;
        }

        /// <summary>
        /// 返回time之后的第一个Clip，如果该时间正好在Clip上，则返回该Clip
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public Clip NextClipFrom(double time)
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                // Returns the first clip that starts at or after the time or still runs past it;
                // with clips 0..5 and 8..12, time 3 gives 0..5 and time 6 gives 8..12.
                if (clip.ClipIn >= time)
                    return clip;
                if(clip.ClipOut > time)
                    return clip;
            }
            return null;
        }

       
        /// <summary>
        /// 返回一个时间附近的ClipIndex,如果该时间正好在Clip上，则返回该Clip，否则返回该时间之后的ClipIndex
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public int NextClipIndexFrom(double time, bool canEqual = false)
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                if (clip.ClipIn >= time)
                    return i;
                // With canEqual a clip ending exactly at the time still counts; with clips 0..5
                // and 5..9, time 5 returns index 0 with canEqual and index 1 without it.
                if (canEqual ? time <= clip.ClipOut : time < clip.ClipOut)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// 判断当前track是否覆盖了time这个位置
        /// </summary>
        /// <returns></returns>
        public bool IfTrackCoverTime(double time, bool canClipOutEqual = false, bool canClipInEqual = true, bool canClipIsTx = true)
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                // Empty clips are skipped, so gaps filled with empty placeholders never count as
                // covered.
                if (clip.Type == Clip.ClipType.Empty)
                    continue;

                // Each bound's inclusiveness is chosen by a flag; by default ClipIn is inclusive
                // and ClipOut exclusive, and canClipIsTx false ignores transition clips.
                if (((canClipInEqual ? clip.ClipIn <= time : clip.ClipIn < time) && (canClipOutEqual ? clip.ClipOut >= time : clip.ClipOut > time)) && (canClipIsTx || clip.Type != Clip.ClipType.Transition))
                {
                    return true; 
                }

            }

            return false;
        }

        //判断当前Track是否覆盖了time这个位置
        public bool IfTxTrackCoverTime(double time)
        {
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                if (clip.Type == Clip.ClipType.Empty)
                    continue;

                // Besides strict inside, a time equal to one clip's ClipOut counts as covered when
                // the next clip starts exactly there, so a cut between touching clips is treated
                // as covered.
                if (clip.ClipIn < time && clip.ClipOut > time)
                {
                    return true;
                }
                else if (clip.ClipOut == time)
                {
                    if (i != _clipList.Count - 1)
                    {
                        if (_clipList[i + 1].ClipIn == time)
                            return true;
                    }
                }
            }

            return false;
        }


        //删除指定时间之间的所有Clip
        public void RemoveClipBetween(double beginTime, double stopTime)
        {
            // The index only advances when nothing is removed, because RemoveAt shifts the next
            // clip into the current slot.
            int i = 0;
            while( i < _clipList.Count)
            {
                Clip clip = _clipList[i];
                // Only clips wholly inside the range are removed; a ClipOut within 0.0000001 of
                // stopTime also counts as inside, to absorb rounding in the stored times.
                if (clip.ClipIn >= beginTime && (clip.ClipOut <= stopTime || (Math.Abs(clip.ClipOut - stopTime) < 0.0000001 )))
                    _clipList.RemoveAt(i);
                else
                    i++;
            }
        }

        public void RemoveClipBetween(int beginIndex, int endIndex)
        {
            // Removes at beginIndex each time, since later clips shift down; for indexes 2..4 the
            // clip at position 2 is removed three times.
            for(int i = beginIndex; i <= endIndex; i++)
            {
                _clipList.RemoveAt(beginIndex);
            }
        }

        public void RemoveClip(ulong id)
        {
            for(int i = 0; i <_clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                if (clip.Id == id)
                {
                    // Only the first clip with the Id is removed; selection and transitions are
                    // left as they are.
                    _clipList.Remove(clip);
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// 获取从beginTime开始到endTime结束的若干个Clip，返回一个list
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public List<Clip> GetClipBetween(double beginTime, double endTime)      //此api 为了 跳锁自动连接 两个片段
        {
            List<Clip> ret = new List<Clip>();
            // An empty or reversed range gives an empty list.
            if (beginTime >= endTime) return ret;

            // beginIndex is the clip that contains beginTime; endIndex is the clip that contains
            // endTime with ClipOut inclusive; the clips between them come from the
            // NextClipIndexFrom results.
            int beginIndex = GetClipIndexAt(beginTime);
            int endIndex = GetClipIndexAt(endTime,true);
            int beginNextIndex = beginIndex != -1 ? beginIndex + 1 : NextClipIndexFrom(beginTime);
            int endNextIndex = NextClipIndexFrom(endTime, true);

            // The middle range stops one before the clip that holds endTime, or runs to the last
            // clip when nothing lies at or after endTime.
            endNextIndex = endNextIndex == -1 ? GetClipCount() - 1 : endNextIndex - 1;
            Clip clip2 = null;
            if (beginIndex != -1)
            {
                clip2 = this.GetClip(beginIndex);
                // The first clip is cloned and trimmed to start at beginTime. Example: clip 10..20
                // with marks 0..10 and range 12..30 gives ClipIn 12, MarkIn 10 - 8 = 2, ClipOut 20
                // and MarkOut 10.
                Clip clip = new Clip(clip2, false); //将clip2克隆一份
                clip.ClipIn = beginTime;
                clip.MarkIn = clip.MarkOut - (clip.ClipOut - clip.ClipIn);
                clip.ClipOut = Math.Min(endTime, clip2.ClipOut);
                clip.MarkOut = clip.MarkIn + (clip.ClipOut - clip.ClipIn);
                ret.Add(clip);
            }
            // The clip holding endTime is cloned separately and cut to end at endTime, with
            // MarkOut moved back by the same amount; it is skipped when it is also the first clip,
            // already trimmed above.
            if (endIndex != -1 && endIndex != beginIndex)
            {
                clip2 = this.GetClip(endIndex);
                if (endTime > clip2.ClipIn)
                {
                    Clip clip = new Clip(clip2, false);         //将clip2克隆一份
                    clip.ClipOut = endTime;
                    clip.MarkOut = clip.MarkIn + (clip.ClipOut - clip.ClipIn);
                    ret.Add(clip);
                }
            }
           
            // Clips strictly between the two ends are cloned whole; when the start and end fall in
            // the same clip, the bounds cross and nothing is added here.
            for (int i = beginNextIndex; i >= 0 && i <= endNextIndex; i++)
            {
                Clip clip = this.GetClip(i);
                Clip newClip = new Clip(clip, false);
                ret.Add(newClip);
            }

            // Every returned clip is a new Clip built from the originals, so changing the list
            // does not change this track.
            return ret;
        }

        /// <summary>
        /// 素材序列减少一条， sorceindex > index 的索引 都需要 -1
        /// </summary>
        /// <param name="index"></param>
        public void ChangeIndexSource(int index)
        {
            // Example: after source 2 of sources 1..3 is removed, clips with SourceIndex 3 become
            // 2, while clips with 1 or 2 keep their index.
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                if(clip.SourceIndex > index)
                {
                    clip.SourceIndex--;
                }
            }
        }

        /// <summary>
        /// undo 序列增加 一条
        /// </summary>
        /// <param name="index"></param>
        public void RevertIndexSource(int index)
        {
            // Undo of ChangeIndexSource: clips at the index or above move up by one, freeing that
            // index for the restored source.
            for (int i = 0; i < _clipList.Count; i++)
            {
                Clip clip = _clipList[i];
                if (clip.SourceIndex >= index)
                {
                    clip.SourceIndex++;
                }
            }
        }

        /// <summary>
        /// 重新排序
        /// </summary>
        public void ReSortClips()
        {
            _Sort();
        }

        public void TracKCounterToZero()
        {
            // Resets the counter shared by all tracks, so the next GenerateTrack gets Id 0 again.
            counter = 0;
        }

        /// <summary>
        /// 检查clipId对应的剪辑和他左边的剪辑是否可以连接
        /// </summary>
        /// <param name="clipId"></param>
        /// <returns></returns>
        public bool IsLeftClipInSameSource(ulong clipId)
        {
            Clip clip = this.GetClip(-1, clipId);
            int index = this.GetClipIndex(clipId);
            // The first clip has no left neighbour and can never be joined to the left.
            if (index == 0 )
            {
                return false;
            }
            else
            {
                Clip leftclip = this.GetClip(index - 1);
                // The two clips must touch within 0.00000001 seconds, or they are not treated as
                // continuous.
                if(Math.Abs(leftclip.ClipOut - clip.ClipIn) > 0.00000001)
                {
                    return false;
                }
                // Transitions, titles, clips with no source track and clips from different source
                // tracks cannot be joined.
                if(leftclip is TxClip || leftclip is TitleClip || clip.SourceTrack == null || leftclip.SourceTrack == null || clip.SourceTrack.Id != leftclip.SourceTrack.Id)
                {
                    return false;
                }
                // Both time points are looked up on the source track, clip.ClipOut with ClipOut
                // inclusive and leftclip.ClipIn exclusive; the pair can be joined only when both
                // land in the same source clip.
                Clip src = clip.SourceTrack.GetClipAt(clip.ClipOut, true, true);
                Clip left = clip.SourceTrack.GetClipAt(leftclip.ClipIn, false, true);
                if(src.Id == left.Id)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 检查clipId对应的剪辑是否和下一个片段可以链接
        /// </summary>
        /// <param name="clipId"></param>
        /// <returns></returns>
        public bool IsLinkNextClip(ulong clipId)
        {
            Clip clip = this.GetClip(-1, clipId);
            int index = this.GetClipIndex(clipId);
            // The last clip has no right neighbour, so the answer is false.
            if(index == this.GetClipCount() - 1)
            {
                return false;
            }
            else
            {
                Clip rightclip = this.GetClip(index + 1);
                // Only adjacency within 0.00000001 is checked here; source and clip type are not
                // compared.
                if(Math.Abs(rightclip.ClipIn- clip.ClipOut) > 0.00000001)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public void MoveRangeClip(List<Sequence.Range> rangeList)
        {
            // Only PIP and Title tracks are shifted; every other type is left unchanged.
            if (Type != TrackType.PIP && Type != TrackType.Title)
                return;
            foreach(Clip clip in Clips)
            {
                foreach (Sequence.Range rangeItem in rangeList)
                {
                    // A clip moves left by the Move of the first range that fully contains it, and
                    // the break stops a second range from moving it again.
                    if (clip.ClipIn >= rangeItem.clipIn && clip.ClipOut <= rangeItem.clipOut)
                    {
                        clip.ClipIn -= rangeItem.Move;
                        clip.ClipOut -= rangeItem.Move;
                        break;
                    }
                }
            }
        }

        public List<Clip> Clips
        {
            get
            {
                // Returns the live list, not a copy, so callers that change it bypass sorting and
                // the selection and transition handling.
                return _clipList;
            }
        }

        /// <summary>
        /// 从Xml元素中读取轨道上的Clip
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        public override bool Load(XmlElement ele)
        {
            // An element with no children is a valid empty track and loads as success.
            if (ele.ChildNodes.Count == 0)
                return true;

            foreach (var child in ele.ChildNodes)
            {
                // Child nodes that are not elements become null here and are passed on to
                // DocObject.Load.
                XmlElement childEle = child as XmlElement;
                DocObject obj;
                if (DocObject.Load(childEle, out obj))
                {
                    // Objects that are not clips are ignored; clips are appended in stored order,
                    // without a sort and without setting ClipTrack.
                    if (obj is Clip)
                    {
                        _clipList.Add(obj as Clip);
                    }
                }
            }
            // Always reports success, even when some children fail to load or are skipped.
            return true;

        }

        /// <summary>
        /// Writes a Track element holding each clip in list order; if any clip fails to store, the
        /// method returns false before the element is attached, so the parent stays as it was.
        /// </summary>
        public override bool Store(XmlDocument doc, XmlElement parent)
        {
            //1.创建Track节点
            XmlElement child = doc.CreateElement("Track");
            //2.向Track中添加Clip
            foreach (Clip clip in _clipList)
            {
                //调用Clip的Store
                if(!clip.Store(doc, child))
                    return false;
            }
            //3.添加dom树
            parent.AppendChild(child);
            // Track-level settings such as type, height and chroma key are not written here; only
            // the clips go into the Track element.
            return true;
        }
    }
}
