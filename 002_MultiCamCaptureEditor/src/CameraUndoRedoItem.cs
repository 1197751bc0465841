using Capture;
using System;
using System.Collections.Generic;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Undo/redo step for a camera source. Paramater is its own opposite; Add and Delete swap
    /// with each other. The stored setting covers what the camera settings dialog changes: the
    /// microphone, the capture format (resolution, frame rate, codec, anti-flicker, latency), the
    /// picture controls and the track's chroma key.
    /// </summary>
    public class CameraUndoRedoItem : BaseTrackUndoRedoItem
    {
        private CameraActionType _cameraActionType;
        private DeviceInfo _videoInfo;
        private DeviceInfo _audioInfo;
        private CameraSetupInfo _setupInfo = new CameraSetupInfo();
        private int _width;
        private int _height;
        private double _frameRate;
        private CodecType _codec;
        private int _anti;
        private int _latency;
        private Dictionary<PropertyID, ControlInfo> _controlInfos = new Dictionary<PropertyID, ControlInfo>();
        private Track.ChromaKeySetting _chromaSetting = new Track.ChromaKeySetting(false);
        private bool _isChromakeyInitialized;

        public CameraUndoRedoItem()
            : base(ActionType.CameraAction)
        {
        }

        public CameraUndoRedoItem(CameraActionType cameraActionType)
            : base(ActionType.CameraAction)
        {
            _cameraActionType = cameraActionType;
        }

        public CameraActionType CameraActionType
        {
            get { return _cameraActionType; }
            set { _cameraActionType = value; }
        }

        /// <summary>
        /// Set when the camera was created anew since the setting was stored: then everything is
        /// applied again, not only what differs from the camera's current setting.
        /// </summary>
        public bool IsNewCamera { get; set; }

        /// <summary>
        /// Reads the source's camera setting from the source item, its track and the device.
        /// </summary>
        public void StoreSourceItemCameraSetting(SourceItem sourceItem)
        {
            string id = sourceItem.VideoInfo.ID;
            _videoInfo = sourceItem.VideoInfo;
            _audioInfo = sourceItem.AudioInfo;
            _setupInfo.Copy(sourceItem.SetupInfo);

            CaptureManager.GetResolution(id, ref _width, ref _height);
            object val = 0d;
            CaptureManager.GetProperty(id, PropertyID.VIDEOPROCAMP_BACKLIGHTCOMPENSATION, ref val);
            _frameRate = Convert.ToDouble(val);
            val = CodecType.AVC;
            CaptureManager.GetProperty(id, PropertyID.VIDEOPROCAMP_LIGHTINGCONDITIONS, ref val);
            _codec = (CodecType)val;
            val = new ControlInfo();
            CaptureManager.GetProperty(id, PropertyID.DEVPROP_PDO_NAME, ref val);
            _anti = (val as ControlInfo).CurVal;
            val = 0;
            CaptureManager.GetProperty(id, PropertyID.VIDEOPROCAMP_LOUDNESS, ref val);
            _latency = Convert.ToInt32(val);

            _controlInfos.Clear();
            foreach (var item in sourceItem.CameraControlInfo)
            {
                ControlInfo info = new ControlInfo();
                info.Copy(item.Value);
                _controlInfos.Add(item.Key, info);
            }

            Track track = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence.GetTrack(sourceItem.TrackId);
            _chromaSetting = new Track.ChromaKeySetting(false);
            _chromaSetting.Copy(track.ChromaSetting);
            _isChromakeyInitialized = track.IsChromakeyInitialized;
        }

        /// <summary>
        /// Applies the stored setting to the source. current holds the setting in force, stored
        /// just before; the camera is rebuilt only when its capture format differs from it, as the
        /// settings dialog does, or when the camera is new.
        /// </summary>
        public void RestoreSourceItemCameraSetting(ref SourceItem sourceItem, ref CameraUndoRedoItem current)
        {
            string id = sourceItem.VideoInfo.ID;
            if (_audioInfo != null && (IsNewCamera || current._audioInfo == null || current._audioInfo.ID != _audioInfo.ID))
            {
                sourceItem.AudioInfo = _audioInfo;
                sourceItem.SetupInfo.AudioInfo = _audioInfo;
                if (_audioInfo.ID != CameraSettings_CameraFrame.SPECIAL_DEVICE_NONE)
                {
                    CaptureManager.Connect(_audioInfo.ID);
                }
            }

            if (IsNewCamera || _width != current._width || _height != current._height || _frameRate != current._frameRate
                || _codec != current._codec || _anti != current._anti || _latency != current._latency)
            {
                CaptureManager.Delete(id, 0, sourceItem.Hwnd);
                CaptureManager.CreateCamera(id, sourceItem.SetupInfo);
                CaptureManager.SetResolution(id, _width, _height);
                CaptureManager.SetProperty(id, PropertyID.SourceAttributes_CommonFrameRate, _frameRate, true);
                CaptureManager.SetProperty(id, PropertyID.CaptureEngine_PSNoCache, _codec, true);
                CaptureManager.SetProperty(id, PropertyID.CaptureEngine_KeyIdentifyLevel, _anti);
                CaptureManager.SetProperty(id, PropertyID.RenderEngine_Latency, _latency);
                CaptureManager.Connect(id, IntPtr.Zero, sourceItem.Hwnd);
                CaptureManager.Preview(id);
            }

            foreach (var item in _controlInfos)
            {
                if (!sourceItem.CameraControlInfo.ContainsKey(item.Key))
                    continue;
                sourceItem.CameraControlInfo[item.Key].Copy(item.Value);
                CaptureManager.SetProperty(id, item.Key, item.Value.CurVal, item.Value.CurIsAutoState);
            }

            Track track = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence.GetTrack(sourceItem.TrackId);
            Track.ChromaKeySetting chromaSetting = new Track.ChromaKeySetting(false);
            chromaSetting.Copy(_chromaSetting);
            track.ChromaSetting = chromaSetting;
            track.IsChromakeyInitialized = _isChromakeyInitialized;
            if (_isChromakeyInitialized && chromaSetting.Color != null)
            {
                ChromaKeyInfo chromaKeyInfo = new ChromaKeyInfo();
                chromaKeyInfo.Apply = chromaSetting.Apply;
                chromaKeyInfo.ColorTolerance = chromaSetting.ColorTolerance;
                chromaKeyInfo.CameraActHeight = chromaSetting.CameraActHeight;
                chromaKeyInfo.CameraActWidth = chromaSetting.CameraActWidth;
                chromaKeyInfo.FullFileName = chromaSetting.FullFileName;
                chromaKeyInfo.Transparency = chromaSetting.Transparency;
                chromaKeyInfo.IsTransparentBack = chromaSetting.IsTransparentBack;
                chromaKeyInfo.IsInvertKey = chromaSetting.IsInvertKey;
                chromaKeyInfo.Softness = chromaSetting.Softness;
                chromaKeyInfo.R = chromaSetting.Color[1];
                chromaKeyInfo.G = chromaSetting.Color[2];
                chromaKeyInfo.B = chromaSetting.Color[3];
                chromaKeyInfo.UpdateImage = true;
                CaptureManager.SetChromaKey(chromaKeyInfo, id);
            }
        }

        public override void DoAction()
        {
            CameraUndoRedoItem newUndoItem = new CameraUndoRedoItem();
            newUndoItem.TrackID = TrackID;
            switch (_cameraActionType)
            {
                case CameraActionType.Paramater:
                    {
                        newUndoItem.CameraActionType = CameraActionType.Paramater;
                        SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(TrackID);
                        newUndoItem.StoreSourceItemCameraSetting(sourceItem);
                        RestoreSourceItemCameraSetting(ref sourceItem, ref newUndoItem);
                        break;
                    }
                case CameraActionType.Add:
                    {
                        // Undoing an add removes the source; RemoveThis fills the opposite step
                        // with the track, its index and the source index.
                        newUndoItem.CameraActionType = CameraActionType.Delete;
                        ClearSecondaryDoAction();
                        SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(TrackID);
                        newUndoItem.StoreSourceItemCameraSetting(sourceItem);
                        if (LibraryControl._libraryControl.RemoveSourceItem(sourceItem.SourceIndex))
                        {
                            sourceItem.RemoveThis(sourceItem.SourceIndex, newUndoItem);
                        }
                        newUndoItem.SecondaryManager = SecondaryManager;
                        break;
                    }
                case CameraActionType.Delete:
                    {
                        // The track goes back at its old index, then the source item is added with
                        // the stored devices, which creates the camera again, and the stored
                        // setting is applied to it.
                        newUndoItem.CameraActionType = CameraActionType.Add;
                        Sequence sequence = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
                        sequence.AddTrack(DeletedTrack, TrackIndex);
                        LibraryControl._libraryControl.AddSourceItem(DeletedTrack.Id, _videoInfo, _audioInfo, _setupInfo, SourceIndex);
                        // A camera that was stopped at once, because enough cameras run, keeps
                        // its new setting until it is enabled again.
                        SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(DeletedTrack.Id);
                        if (sourceItem.IsCamForUse)
                        {
                            CameraUndoRedoItem current = new CameraUndoRedoItem();
                            current.StoreSourceItemCameraSetting(sourceItem);
                            IsNewCamera = true;
                            RestoreSourceItemCameraSetting(ref sourceItem, ref current);
                        }
                        newUndoItem.TrackID = DeletedTrack.Id;
                        PreviewControl._previewControl.UpdateStartRecordButton();
                        ClearSecondaryDoAction();
                        newUndoItem.SecondaryManager = SecondaryManager;
                        (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                        break;
                    }
            }
            DoActionEnd(newUndoItem);
        }
    }
}
