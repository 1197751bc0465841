/*
 * View model for one timeline clip. It copies timing, track, selection, mark and recording state
 * from a Clip, then turns sequence times into pixel offsets and widths using the shared
 * TrackTreeControl's visible start time, visible timespan and pixel width. It looks up the file
 * record through DBManager for the clip's name and thumbnail. The constructor and Refresh use the
 * same math, but Refresh goes through the property setters so bound views are notified. For the
 * waveform, changes to ClipFullLen, ClipVisibleInTime or ClipVisibleTimeLen set a dirty flag.
 * RefreshWaveImage draws only while that flag is set, and the render callback SetInteropBitmap
 * publishes the bitmap and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MultiCamCaptureEditor
{
    public class ClipModel : INotifyPropertyChanged
    {
        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// The string must match the property name exactly for bindings to react.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        private Clip _clip;            // 对应的 clip
        private double _clipIn;       // 在整个序列中的起始时间
        private double _clipOut;      // 在整个序列中的结束时间
        private double _markIn;      // 在源视频中的起始时间
        private double _markOut;      // 在源视频中的终点时间
        private Source _clipSource;    // 对应的源
        private double _clipLen;//clip图标的长度
        private string _clipName;//clip的名字
        private string _clipFullName;//带扩展名的clip名字
        private double _clipFullLen;   // clip的长度
        private MCCFileRecord _clipMCCFileRecord;//MCCFileRecord对应clip的数据库
        private System.Windows.Media.Imaging.BitmapSource _clipThumb;//视频的缩略图
        private double _clipInLen;//clip在track坐标系的起点
        private Clip.ClipType _clipType;//clip的类型
        private int _sourceIndex;//在源中的编号
        /// <summary>
        /// Pixel offset for drawing the waveform. It is 0 when the clip starts inside the view, and
        /// negative by the width of the hidden part when the clip starts before the view.
        /// </summary>
        private double _waveFormXShift = 0;
        /// <summary>
        /// Position of the record found by DBManager.FindRecord, written through its ref parameter.
        /// </summary>
        private int _clipMCCFileRecordIndex = 0;
        private bool _isRecording = false;//是否为正在录制的clip
        private Track _clipTrack;//在哪个轨道上
        private System.Windows.Visibility _clipChoosed;//是否被选中
        private ulong _clipId;
        private double _clipMarkTime = 0;//标记的片段
        private System.Windows.Visibility _clipMarkTimeVis;//标记的显示
        private double _clipMarkTimeLen = 0;//标记的片段的长度
        private bool _isWaveForm = false;
        private double _clipVisibleInTime;//可见部分的起点
        private double _clipVisibleTimeLen;//可见部分的时间长度
        /// <summary>
        /// Dirty flag for the waveform bitmap. It is set when ClipFullLen, ClipVisibleInTime or
        /// ClipVisibleTimeLen change and cleared only in SetInteropBitmap. RefreshWaveImage
        /// requires it before drawing.
        /// </summary>
        private bool _NeedUpdateWaveImage = false;
        private int _timelineLevel = 16;//放大级别
        /// <summary>
        /// Samples read by RefreshWaveImage, indexed at 48000 entries per unit of MarkIn/MarkOut.
        /// Only the list reference taken from the Clip is held here.
        /// </summary>
        private List<short> _waveData;
        /// <summary>
        /// Per-clip renderer. Its SetInteropBitmap delegate is pointed at this instance before any
        /// render request is made.
        /// </summary>
        private GraphCanvas graphCanvas = new GraphCanvas();
        private System.Windows.Interop.InteropBitmap _waveBitmap;//波形的图像
        private bool _leftThumbCanUse = true;//clip左边框是否可用
        private bool _rightThumbCanUse = true;//clip右边框是否可用
        private double _canvasZIndex = 0;//图层的位置


        /// <summary>
        /// Copies the clip's state straight into backing fields, so no PropertyChanged is raised
        /// for those. It then derives pixel geometry from the current view and starts the first
        /// waveform render.
        /// </summary>
        public ClipModel(Clip clip)
        {
            _clip = clip;

            _clipIn = clip.ClipIn;
            _sourceIndex = clip.SourceIndex;
            _markIn = clip.MarkIn;
            _markOut = clip.MarkOut;
            _clipTrack = clip.ClipTrack;
            // ClipOut is derived, not read from the clip: the sequence start plus the used source
            // length. For example, ClipIn 15, MarkIn 2 and MarkOut 27 give 40.
            _clipOut = _markOut - _markIn + _clipIn;
            _clipSource = clip.Source;
            _clipType = clip.Type;
            _clipChoosed = clip.Choosed;
            _clipId = clip.Id;
            _clipMarkTime = clip.MarkTime;
            _clipMarkTimeVis = clip.MarkTimeVisib;
            _isRecording = clip.IsRecording;
            _isWaveForm = clip.IsWaveForm;
            // This must be wired before RefreshWaveImage so the asynchronous render result reaches
            // this instance.
            graphCanvas.SetInteropBitmap = SetInteropBitmap;
            WaveData = clip.WaveData;
            PreviewControl._previewControl.isChange = true;
            // The shared track view supplies the visible window: its start time, its length in
            // time and its width in pixels. These scale every time value to pixels below.
            double visibleStartTime = TrackTreeControl._trackTreeControl.VisibleStartTime;
            double visibleTimespan = TrackTreeControl._trackTreeControl.VisibleTimespan;
            double renderWidth = TrackTreeControl._trackTreeControl.ActualWidth;

            // preSpanTime is how far into the view the clip starts, and postSpanTime is where its
            // visible part ends, both measured from the view start. With view start 10, span 20,
            // width 400 and the clip covering 15 to 40, pre is 5 and post is 20. That gives
            // ClipInLen 100 px and ClipLen (20-5)/20*400 = 300 px. A clip wholly before or after
            // the view gets ClipLen 0.
            double preSpanTime = Math.Max(_clipIn - visibleStartTime, 0);
            double postSpanTime = Math.Max(Math.Min(visibleStartTime + visibleTimespan, _clipOut) - visibleStartTime, 0);
            _clipInLen = preSpanTime / visibleTimespan * renderWidth;
            _clipLen = Math.Max(postSpanTime - preSpanTime, 0) / visibleTimespan * renderWidth;

            double visibleMarkTimeLen = this._clipMarkTime;



            // If the clip starts inside the view, the mark sits ClipMarkTime - MarkIn from the
            // clip's left edge. If the clip starts before the view, the hidden part (view start -
            // ClipIn) is also subtracted, and the waveform is shifted left by that many pixels.
            // For example, ClipIn 5, view start 10, span 20 and width 400 give WaveFormXShift
            // -100.
            if (visibleStartTime <= this.ClipIn)
            {
                this.WaveFormXShift = 0;
                visibleMarkTimeLen = this.ClipMarkTime - this.MarkIn;
            }
            else
            {
                this.WaveFormXShift = (this.ClipIn - visibleStartTime) / visibleTimespan * renderWidth;
                visibleMarkTimeLen = this.ClipMarkTime - this.MarkIn + this.ClipIn - visibleStartTime;
            }

            // Width of the whole clip at the current scale, visible or not (25/20*400 = 500 px in
            // the example above). Changing it marks the waveform dirty.
            this.ClipFullLen = ((ClipOut - ClipIn) / visibleTimespan) * renderWidth;
            this.ClipMarkTimeLen = visibleMarkTimeLen / visibleTimespan * renderWidth;
            // The file record is looked up only when the clip has a source. Otherwise the record
            // stays null here, and name, full name and thumbnail stay null.
            if (_clipSource != null)
                DBManager.FindRecord(ref _clipMCCFileRecord, clip.Source.RecordID,ref _clipMCCFileRecordIndex);

            _clipName = _clipMCCFileRecord?.GetDisplayName();

            // A null thumbnail from the record leaves the current one in place.
            if (_clipMCCFileRecord?.GetFileThumbSource() != null)
                _clipThumb = _clipMCCFileRecord?.GetFileThumbSource();

            _clipFullName = _clipMCCFileRecord?.GetFullFileName();
            // Edge handles are usable only when that edge lies in the view. The left one needs
            // view start <= ClipIn < view end, and the right one needs view start < ClipOut <=
            // view end. So a clip starting exactly at the view end has no left handle.
            if ((this.ClipIn >= visibleStartTime) && (this.ClipIn < (visibleStartTime + visibleTimespan)))
            {
                _leftThumbCanUse = true;
            }
            else
            {
                _leftThumbCanUse = false;
            }
            if ((this.ClipOut > visibleStartTime) && (this.ClipOut <= (visibleStartTime + visibleTimespan)))
            {
                _rightThumbCanUse = true;
            }
            else
            {
                _rightThumbCanUse = false;
            }

           
            // The visible part begins at the later of ClipIn and the view start. Its length is the
            // whole view span, not trimmed to ClipOut. Both setters mark the waveform dirty.
            ClipVisibleInTime = ClipIn > TrackTreeControl._trackTreeControl.VisibleStartTime ? ClipIn : TrackTreeControl._trackTreeControl.VisibleStartTime;
            ClipVisibleTimeLen = TrackTreeControl._trackTreeControl.VisibleTimespan;
            // Draws only if one of the setters above flagged a change.
            RefreshWaveImage();
        }

        /// <summary>
        /// Re-syncs with a Clip, possibly a new object that RealClip then returns, using the same
        /// math as the constructor. Values go through the property setters, so bound views get
        /// PropertyChanged for each value that actually changed.
        /// </summary>
        public void Refresh(Clip clip)
        {
            _clip = clip;
            this.ClipIn = clip.ClipIn;
            this.MarkIn = clip.MarkIn;
            this.MarkOut = clip.MarkOut;
            this.ClipTrack = clip.ClipTrack;
            // Relies on the three setters above having already updated _clipIn, _markIn and
            // _markOut.
            this.ClipOut = _markOut - _markIn + _clipIn;
            // The source is written to the field directly, so no ClipSourece notification is
            // raised.
            _clipSource = clip.Source;
            this.ClipType = clip.Type;
            this.SourceIndex = clip.SourceIndex;
            this.ClipChoosed = clip.Choosed;
            this.ClipId = clip.Id;
            this.ClipMarkTime = clip.MarkTime;
            this.ClipMarkTimeVis = clip.MarkTimeVisib;
            this.IsRecording = clip.IsRecording;
            this.IsWaveForm = clip.IsWaveForm;
            graphCanvas.SetInteropBitmap = SetInteropBitmap;
            WaveData = clip.WaveData;

            double visibleStartTime = TrackTreeControl._trackTreeControl.VisibleStartTime;
            double visibleTimespan = TrackTreeControl._trackTreeControl.VisibleTimespan;
            double renderWidth = TrackTreeControl._trackTreeControl.ActualWidth;

            double preSpanTime = Math.Max(_clipIn - visibleStartTime, 0);
            double postSpanTime = Math.Max(Math.Min(visibleStartTime + visibleTimespan, _clipOut) - visibleStartTime, 0);
            this.ClipInLen =preSpanTime / visibleTimespan * renderWidth;
            this.ClipLen = Math.Max(postSpanTime - preSpanTime, 0) / visibleTimespan * renderWidth;

            double visibleMarkTimeLen = this._clipMarkTime;


            if (visibleStartTime <= this.ClipIn)
            {
                visibleMarkTimeLen = this.ClipMarkTime - this.MarkIn;
                this.WaveFormXShift = 0;
            }
            else
            {
                this.WaveFormXShift = (this.ClipIn - visibleStartTime) / visibleTimespan * renderWidth;
                visibleMarkTimeLen = this.ClipMarkTime - this.MarkIn + this.ClipIn - visibleStartTime;
            }

            this.ClipFullLen = ((ClipOut - ClipIn) / visibleTimespan) * renderWidth;
            this.ClipMarkTimeLen = visibleMarkTimeLen / visibleTimespan * renderWidth;

            // With no source the previous record is kept, so name, full name and thumbnail keep
            // their old values.
            if (_clipSource != null)
                DBManager.FindRecord(ref _clipMCCFileRecord, clip.Source.RecordID, ref _clipMCCFileRecordIndex);
            this.ClipFullName = _clipMCCFileRecord?.GetFullFileName();
            this.ClipName = _clipMCCFileRecord?.GetDisplayName();

            if (_clipMCCFileRecord?.GetFileThumbSource() != null)
                this.ClipThumb = _clipMCCFileRecord?.GetFileThumbSource();
            // Unlike the constructor, edge handles are also disabled whenever the current
            // document's sequence has any entry in ClipSeletedList.
            Document doc = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            if ((this.ClipIn >= visibleStartTime) && (this.ClipIn < (visibleStartTime + visibleTimespan))&&doc.Sequence.ClipSeletedList.Count==0)
            {
                this.LeftThumbCanUse = true;
            }
            else
            {
                this.LeftThumbCanUse = false;
            }
            if ((this.ClipOut > visibleStartTime) && (this.ClipOut <= (visibleStartTime + visibleTimespan))&&doc.Sequence.ClipSeletedList.Count==0)
            {
                this.RightThumbCanUse = true;              
            }
            else
            {
                this.RightThumbCanUse = false;
            }

            ClipVisibleInTime = ClipIn > TrackTreeControl._trackTreeControl.VisibleStartTime ? ClipIn : TrackTreeControl._trackTreeControl.VisibleStartTime;
            ClipVisibleTimeLen = TrackTreeControl._trackTreeControl.VisibleTimespan;
            // If no geometry value changed, the dirty flag stays clear and the existing WaveBitmap
            // is kept.
            RefreshWaveImage();
        }

        /// <summary>
        /// 在整个序列中的起始时间
        /// </summary>
        public double ClipIn
        {
            get
            {
                return _clipIn;
            }
            set
            {
                if (_clipIn != value)
                {
                    _clipIn = value;
                    OnPropertyChanged("ClipIn");
                }
            }
        }

        /// <summary>
        /// 在整个序列中的结束时间
        /// </summary>
        public double ClipOut
        {
            get
            {
                return _clipOut;
            }
            set
            {
                if (_clipOut != value)
                {
                    _clipOut = value;
                    OnPropertyChanged("ClipOut");
                }
            }
        }
        /// <summary>
        /// 在源视频中的起始时间
        /// </summary>
        public double MarkIn
        {
            get
            {
                return _markIn;
            }
            set
            {
                if (_markIn != value)
                {
                    _markIn = value;
                    OnPropertyChanged("MarkIn");
                }
            }
        }

        /// <summary>
        /// 在源视频中的结束时间
        /// </summary>
        public double MarkOut
        {
            get
            {
                return _markOut;
            }
            set
            {
                if (_markOut != value)
                {
                    _markOut = value;
                    OnPropertyChanged("MarkOut");
                }
            }
        }

        public Source ClipSourece
        {
            get
            {
                return _clipSource;
            }
            set
            {
                if (_clipSource != value)
                {
                    _clipSource = value;
                    OnPropertyChanged("ClipSourece");
                }
            }
        }

        public double ClipLen
        {
            get
            {
                return _clipLen;
            }
            set
            {
                if (_clipLen != value)
                {
                    _clipLen = value;
                    OnPropertyChanged("ClipLen");
                }
            }
        }

        public string ClipName
        {
            get
            {
                return _clipName;
            }
            set
            {
                if (_clipName != value)
                {
                    _clipName = value;
                    OnPropertyChanged("ClipName");
                }
            }
        }

        public string ClipFullName
        {
            get
            {
                return _clipFullName;
            }
            set
            {
                if (_clipFullName != value)
                {
                    _clipFullName = value;
                    OnPropertyChanged("ClipFullName");
                }
            }
        }

        /// <summary>
        /// Whole-clip width in pixels. Any change sets the waveform dirty flag so the next
        /// RefreshWaveImage redraws at the new width.
        /// </summary>
        public double ClipFullLen
        {
            get
            {
                return _clipFullLen;
            }
            set
            {
                if (_clipFullLen != value)
                {
                    _clipFullLen = value;
                    this._NeedUpdateWaveImage = true;
                    OnPropertyChanged("ClipFullLen");
                }
            }
        }

        public double WaveFormXShift
        {
            get
            {
                return _waveFormXShift;
            }
            set
            {
                if (_waveFormXShift != value)
                {
                    _waveFormXShift = value;
                    OnPropertyChanged("WaveFormXShift");
                }
            }
        }

        public System.Windows.Media.Imaging.BitmapSource ClipThumb
        {
            get
            {
                return _clipThumb;
            }
            set
            {
                if (_clipThumb != value)
                {
                    _clipThumb = value;
                    OnPropertyChanged("ClipThumb");
                }
            }
        }

        public double ClipInLen
        {
            get
            {
                return _clipInLen;
            }
            set
            {
                if (_clipInLen != value)
                {
                    _clipInLen = value;
                    OnPropertyChanged("ClipInLen");
                }
            }
        }


        public Clip.ClipType ClipType
        {
            get
            {
                return _clipType;
            }
            set
            {
                if (_clipType != value)
                {
                    _clipType = value;
                    OnPropertyChanged("ClipType");
                }
            }
        }

        public int SourceIndex
        {
            get
            {
                return _sourceIndex;
            }
            set
            {
                if (_sourceIndex != value)
                {
                    _sourceIndex = value;
                    OnPropertyChanged("SourceIndex");
                }
            }
        }


        /// <summary>
        /// 是否为正在录制的Clip
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return _isRecording;
            }
            set
            {
                if (_isRecording != value)
                {
                    _isRecording = value;
                    OnPropertyChanged("IsRecording");
                }
            }
        }

        public Track ClipTrack
        {
            get
            {
                return _clipTrack;
            }
            set
            {
                if (_clipTrack != value)
                {
                    _clipTrack = value;
                    OnPropertyChanged("ClipTrack");
                }
            }
        }

        public System.Windows.Visibility ClipChoosed
        {
            get
            {
                return _clipChoosed;
            }
            set
            {
                if (_clipChoosed != value)
                {
                    _clipChoosed = value;
                    OnPropertyChanged("ClipChoosed");
                }
            }
        }
        public UInt64 ClipId
        {
            get
            {
                return _clipId;
            }
            set
            {
                if (_clipId != value)
                {
                    _clipId = value;
                    OnPropertyChanged("ClipChoosed");
                }
            }
        }

        public double ClipMarkTime
        {
            get
            {
                return _clipMarkTime;
            }
            set
            {
                if (_clipMarkTime != value)
                {
                    _clipMarkTime = value;
                    OnPropertyChanged("ClipMarkTime");
                }
            }
        }

        public System.Windows.Visibility ClipMarkTimeVis
        {
            get
            {
                return _clipMarkTimeVis;
            }
            set
            {
                if (_clipMarkTimeVis != value)
                {
                    _clipMarkTimeVis = value;
                    OnPropertyChanged("ClipMarkTimeVis");
                }
            }
        }
        public double ClipMarkTimeLen
        {
            get
            {
                return _clipMarkTimeLen;
            }
            set
            {
                if (_clipMarkTimeLen != value)
                {
                    _clipMarkTimeLen = value;
                    OnPropertyChanged("ClipMarkTimeLen");
                }
            }
        }

        /// <summary>
        /// The Clip given to the constructor or to the latest Refresh.
        /// </summary>
        public Clip RealClip
        {
            get
            {
                return _clip;
            }
        }

        public bool IsWaveForm
        {
            get
            {
                return _isWaveForm;
            }
            set
            {
                if (_isWaveForm != value)
                {
                    _isWaveForm = value;
                    OnPropertyChanged("IsWaveForm");
                }
            }
        }

        /// <summary>
        /// Setting either this or ClipVisibleTimeLen to a new value also marks the waveform dirty.
        /// </summary>
        public double ClipVisibleInTime
        {
            get
            {
                return _clipVisibleInTime;
            }
            set
            {
                if (_clipVisibleInTime != value)
                {
                    _clipVisibleInTime = value;
                    _NeedUpdateWaveImage = true;
                    OnPropertyChanged("ClipVisibleInTime");
                }
            }
        }

        public double ClipVisibleTimeLen
        {
            get
            {
                return _clipVisibleTimeLen;
            }
            set
            {
                if (_clipVisibleTimeLen != value)
                {
                    _clipVisibleTimeLen = value;
                    _NeedUpdateWaveImage = true;
                    OnPropertyChanged("ClipVisibleTimeLen");
                }
            }
        }

        public int TimelineLevel
        {
            get
            {
                return _timelineLevel;
            }
            set
            {
                if (_timelineLevel != value)
                {
                    _timelineLevel = value;

                    OnPropertyChanged("TimelineLevel");
                }
            }
        }

        /// <summary>
        /// Stores the reference only and raises no notification. The waveform is redrawn only
        /// through RefreshWaveImage.
        /// </summary>
        public List<Int16> WaveData
        {
            get
            {
                return _waveData;
            }
            set
            {
                if (_waveData != value)
                    _waveData = value;
            }
        }

        public System.Windows.Interop.InteropBitmap WaveBitmap
        {
            get
            {
                return _waveBitmap;
            }
            set
            {
                if (_waveBitmap != value)
                {
                    _waveBitmap = value;
                    OnPropertyChanged("WaveBitmap");
                }
            }
        }

        /// <summary>
        /// Builds a polyline of the samples between MarkIn and MarkOut, stretched across
        /// ClipFullLen pixels, and hands it to graphCanvas. It does nothing unless waveforms are
        /// on, the dirty flag is set, samples exist and the timeline control exists. An early
        /// return leaves the flag set, so a later call retries.
        /// </summary>
        public void RefreshWaveImage()
        {
            if (_isWaveForm&&_NeedUpdateWaveImage && _waveData !=null&& TimelineControl._timeLineControl != null)
            {
                // A zero width leaves nothing to draw.
                if (ClipFullLen == 0)
                    return;

                GraphSeries graphSeries = new GraphSeries();
                graphSeries.PathBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                graphSeries.StrokeThickness = 1;
                graphSeries.RenderData = new GraphSeriesRenderData(graphSeries);
                // Times become sample indexes at 48000 per unit. For example, MarkIn 2 and MarkOut
                // 3 give start 96000 and length 48000.
                int markInIndex = (int)((this.MarkIn) * 48000);
                int markTimeLenIndex = (int)((MarkOut - MarkIn) * 48000);
                int step = 1;
                // The timeline slider's level picks how many samples to skip between points.
                // Levels 12 to 16 and any unlisted value draw every sample, while lower levels
                // draw fewer; for example, level 9 keeps every 60th sample.
                switch ((int)TimelineControl._timeLineControl.TickFrequencySlider.Value)
                {
                    case 16: step = 1; break;
                    case 15: step = 1; break;
                    case 14: step = 1; break;
                    case 13: step = 1; break;
                    case 12: step = 1; break;
                    case 11: step = 10; break;
                    case 10: step = 30; break;
                    case 9: step = 60; break;
                    case 8: step = 90; break;
                    case 7: step = 180; break;
                    case 6: step = 360; break;
                    case 5: step = 410; break;
                    case 4: step = 720; break;
                    case 3: step = 900; break;
                    case 2: step = 1080; break;
                    case 1: step = 1800; break;
                    default: step = 1; break;
                }
                // When samples are skipped, the start index is rounded down to a multiple of 10,
                // so 24004 becomes 24000.
                if (step != 1)
                {
                    markInIndex = markInIndex - markInIndex % 10;
                }
                // A start index past the end of the data draws nothing.
                if (markInIndex >= _waveData.Count)
                    return;
                graphSeries.RenderData.StartFigure(new System.Drawing.Point(0, _waveData[markInIndex]));
                // x maps sample offset i across the full clip width: with length 48000 and
                // ClipFullLen 500, i = 24000 lands at x = 250. y is the raw sample value. Points
                // stop at MarkOut or at the end of the data, whichever comes first.
                for (int i = 1; i < markTimeLenIndex; i += step)
                {
                    if (markInIndex + i < _waveData.Count)
                        graphSeries.RenderData.LineTo(new System.Drawing.Point((int)(i * ClipFullLen / markTimeLenIndex), Convert.ToInt32(_waveData[markInIndex + i])));
                    else
                        break;
                }
                // The rendered bitmap comes back later through SetInteropBitmap.
                graphCanvas.UpdateImageAsync(graphSeries, this.ClipFullLen, 50);
            }
        }

        /// <summary>
        /// Callback from graphCanvas. It publishes the bitmap for binding and clears the dirty
        /// flag, so RefreshWaveImage won't redraw until the geometry changes again.
        /// </summary>
        public void SetInteropBitmap(System.Windows.Interop.InteropBitmap bitmap)
        {
            this.WaveBitmap = bitmap;
            this._NeedUpdateWaveImage = false;
        }

        /// <summary>
        /// Set by the constructor and Refresh from where ClipIn falls in the visible window.
        /// </summary>
        public bool LeftThumbCanUse
        {
            get
            {
                return _leftThumbCanUse;
            }
            set
            {
                if (_leftThumbCanUse != value)
                {
                    _leftThumbCanUse = value;
                    OnPropertyChanged("LeftThumbCanUse");
                }
            }
        }

        public bool RightThumbCanUse
        {
            get
            {
                return _rightThumbCanUse;
            }
            set
            {
                if (_rightThumbCanUse != value)
                {
                    _rightThumbCanUse = value;
                    OnPropertyChanged("RightThumbCanUse");
                }
            }
        }
        public double CanvasZIndex {
            get
            {
                return _canvasZIndex;
            }
            set
            {
                if (_canvasZIndex != value)
                {
                    _canvasZIndex = value;
                    OnPropertyChanged("CanvasZIndex");
                }
            }
        }
    }
}
