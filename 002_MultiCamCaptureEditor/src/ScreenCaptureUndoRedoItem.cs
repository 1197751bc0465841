/*
 * Turns screen-capture source changes into undoable steps: parameter changes, adding a source and
 * removing one. DoAction records the source's current setup, device id and frame delay into a new
 * item, applies what this item holds, and passes the new item to DoActionEnd. Add and Delete are
 * each other's opposite, while Paramater stays Paramater, so replaying switches back and forth
 * between the two states. The library control, CaptureManager and the timeline's SequenceModel are
 * all reached through static instances.
 */
using System;
using Capture;
using System.Windows.Forms;
using MultiCamCaptureEditor.Model;
using System.Windows;

namespace MultiCamCaptureEditor
{
    public class ScreenCaptureUndoRedoItem : BaseTrackUndoRedoItem
    {
        /// <summary>
        /// Setup used to rebuild or restore the camera. The constructors give it a fresh
        /// CameraSetupInfo so that Copy can fill it.
        /// </summary>
        private CameraSetupInfo _SetupInfo;
        /// <summary>
        /// Frame delay, applied through PropertyID.FRAME_DELAY.
        /// </summary>
        private int _lantency = 0;
        private String _deviceId;
        private ScreenCaptureActionType _screenCaptureActionType;
        private HistoryActionManager _clipsManager;
        public ScreenCaptureUndoRedoItem()
            : base(ActionType.ScreenCaptureAction)
        {
            _SetupInfo = new CameraSetupInfo();
            _clipsManager = new HistoryActionManager();
        }

        public ScreenCaptureUndoRedoItem(ScreenCaptureActionType screenCaptureActionType)
            : base(ActionType.ScreenCaptureAction)
        {
            _screenCaptureActionType = screenCaptureActionType;
            _SetupInfo = new CameraSetupInfo();
            _clipsManager = new HistoryActionManager();
        }

        public ScreenCaptureActionType ScreenCaptureActionType
        {
            get { return _screenCaptureActionType; }
            set { _screenCaptureActionType = value; }
        }
        public CameraSetupInfo SetupInfo
        {
            get { return _SetupInfo; }
            set { _SetupInfo = value; }
        }
        public int Lantency
        {
            get { return _lantency; }
            set { _lantency = value; }
        }
        public String DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public HistoryActionManager ClipsManager
        {
            get { return _clipsManager; }
            set { _clipsManager = value; }
        }

        public override void DoAction()
        {
            ScreenCaptureUndoRedoItem newUndoItem = new ScreenCaptureUndoRedoItem();
            // Carried over so the opposite step finds the same source. The Delete case replaces it
            // with the restored track's id.
            newUndoItem.TrackID = TrackID;
            // Boxed default for the ref value. Convert.ToInt32 then turns whatever GetProperty
            // returns into the latency.
            Object temp = 0;
            switch (_screenCaptureActionType)
            {
                case ScreenCaptureActionType.Paramater:
                    newUndoItem.ScreenCaptureActionType = ScreenCaptureActionType.Paramater;
                    // Live state comes first: setup, device id and frame delay are all read before
                    // anything is changed.
                    SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(TrackID);
                    newUndoItem.SetupInfo.Copy(sourceItem.SetupInfo);
                    newUndoItem.DeviceId = sourceItem.VideoInfo.ID;

                    CaptureManager.GetProperty(sourceItem.VideoInfo.ID, PropertyID.FRAME_DELAY, ref temp);
                    newUndoItem.Lantency = Convert.ToInt32(temp);

                    // Apply the stored setup, then rebuild the camera in order: delete it, create
                    // it from DeviceId and SetupInfo, connect it to the source's window handle and
                    // start preview. The frame delay is set last, on the recreated camera.
                    sourceItem.SetupInfo.Copy(SetupInfo);
                    sourceItem.AudioInfo = SetupInfo.AudioInfo;
                    CaptureManager.Delete(sourceItem.VideoInfo.ID, 0, sourceItem.Hwnd);
                    CaptureManager.CreateCamera(DeviceId, SetupInfo);
                    CaptureManager.Connect(sourceItem.VideoInfo.ID, IntPtr.Zero, sourceItem.Hwnd);
                    CaptureManager.Preview(sourceItem.VideoInfo.ID);
                    CaptureManager.SetProperty(DeviceId, PropertyID.FRAME_DELAY, Lantency);
                    break;
                case ScreenCaptureActionType.Add:
                    newUndoItem.ScreenCaptureActionType = ScreenCaptureActionType.Delete;
                    // Add is undone by removing the source. The opposite step is Delete, which
                    // re-adds the source from the recorded setup, device id and latency.
                    ClearSecondaryDoAction();
                    SourceItem source1 = LibraryControl._libraryControl.GetSourceItem(TrackID);
                    newUndoItem.SetupInfo.Copy(source1.SetupInfo);
                    newUndoItem.DeviceId = source1.VideoInfo.ID;

                    CaptureManager.GetProperty(source1.VideoInfo.ID, PropertyID.FRAME_DELAY, ref temp);
                    newUndoItem.Lantency = Convert.ToInt32(temp);

                    // RemoveThis runs only when the library reports that it removed the item, and
                    // it receives the opposite step.
                    if (LibraryControl._libraryControl.RemoveSourceItem(source1.SourceIndex))
                    {
                        source1.RemoveThis(source1.SourceIndex, newUndoItem);
                    }
                    newUndoItem.SecondaryManager = SecondaryManager;
                    break;

                case ScreenCaptureActionType.Delete:
                    newUndoItem.ScreenCaptureActionType = ScreenCaptureActionType.Add;
                    // Restores a removed source. The track goes back into the main window's
                    // document at its old index. Then a closed virtual-camera source item is
                    // rebuilt at SourceIndex from DeviceId and the stored setup.
                    int _docId = MainWindow._mainWindow.DocId;
                    Document _document = DocumentManager.GetDocument(_docId);
                    Sequence _sequence = _document.Sequence;
                    _sequence.AddTrack(DeletedTrack, TrackIndex);
                    DeviceInfo deviceInfo = new DeviceInfo(LibraryControl.VIRTUAL_SERAIL, LibraryControl.VIRTUAL_CAMERA, DeviceId, DeviceStatus.CLOSED, SourceType.VIRTUAL_CAMREA);
                    LibraryControl._libraryControl.AddSourceItem(DeletedTrack.Id, deviceInfo, SetupInfo.AudioInfo, SetupInfo, SourceIndex);

                    // The frame delay is reapplied only after the source item exists again.
                    CaptureManager.SetProperty(DeviceId, PropertyID.FRAME_DELAY, Lantency);
                    newUndoItem.TrackID = DeletedTrack.Id;
                    PreviewControl._previewControl.UpdateStartRecordButton();
                    ClearSecondaryDoAction();
                    // The secondary manager is handed to the opposite step, and the timeline's
                    // SequenceModel is then told the document changed.
                    newUndoItem.SecondaryManager = SecondaryManager;
                    (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
                    break;
            }
            DoActionEnd(newUndoItem);
        }
    }
}
