/*
 * Shows copies of the preview cameras on a canvas and passes its play, loop, frame-step, volume
 * and record buttons on to the PreviewControl held in PreviewControl._previewControl. The
 * constructor stores each new instance in a static field so that other code can reach it.
 * ButtonAddHandler needs PreviewControl._previewControl to be set first, because it subscribes
 * that instance's handlers. Camera copies live both in the cameras list and in
 * PreviewCanvas.Children, and UpdateCameras, AddPIP and RemovePipCamera change both. A click on
 * the canvas hit-tests the PIP cameras to select a timeline track, and a volume drag records an
 * undo entry.
 */
using Capture;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MultiCamCaptureEditor.PreviewControl;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for StagePreviewControl.xaml
    /// </summary>
    public partial class StagePreviewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, which avoids a
        /// NullReferenceException when nothing listens.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds the most recently constructed instance and stays null until the constructor runs.
        /// </summary>
        public static StagePreviewControl _stagePreviewControl = null;

        /// <summary>
        /// Starts as 800 by 450, the same reference size that PreviewCanvas_MouseLeftButtonDown
        /// uses for hit-testing.
        /// </summary>
        Rect _canvasThckness = new Rect(0, 0, 800, 450);
        public Rect CanvasThickness
        {
            get { return _canvasThckness; }
            set { _canvasThckness = value; OnPropertyChanged("CanvasThickness"); }
        }

        public StagePreviewControl()
        {
            InitializeComponent();
            _stagePreviewControl = this;
            // Passing true for handledEventsToo makes EditRecord_Click run even after the toggle
            // button has marked the mouse-up as handled.
            RecordToggleButton.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(EditRecord_Click), true);
        }

        public List<PreviewCamera> cameras = new List<PreviewCamera>();
        private int _oldVolume = 0;

        /// <summary>
        /// Rebuilds from scratch by clearing the canvas and the list, then wrapping each source
        /// camera in a new PreviewCamera and linking the source's CopyCamera to that copy. An empty
        /// list leaves the canvas blank.
        /// </summary>
        public void UpdateCameras(List<PreviewCamera> CameraList)
        {
            PreviewCanvas.Children.Clear();
            cameras.Clear();

            foreach (var cam in CameraList)
            {
                var item = new PreviewCamera(cam);
                cam.CopyCamera = item;
                cameras.Add(item);
                PreviewCanvas.Children.Add(item);
            }
        }

        /// <summary>
        /// Appends without clearing, so two calls for the same camera add two copies and CopyCamera
        /// points to the second one.
        /// </summary>
        public void AddPIP(PreviewCamera camera)
        {
            var item = new PreviewCamera(camera);
            camera.CopyCamera = item;
            cameras.Add(item);
            PreviewCanvas.Children.Add(item);
        }

        /// <summary>
        /// Removes the first item with a matching TrackId from the list and, separately, from the
        /// canvas. An unknown trackId changes neither.
        /// </summary>
        public void RemovePipCamera(UInt64 trackId)
        {
            for (int i = 0; i < cameras.Count; i++)
            {
                var cam = cameras[i];
                if (cam.TrackId == trackId)
                {
                    cameras.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < PreviewCanvas.Children.Count; i++)
            {
                PreviewCamera cam = PreviewCanvas.Children[i] as PreviewCamera;
                if (cam.TrackId == trackId)
                {
                    PreviewCanvas.Children.RemoveAt(i);
                    break;
                }
            }
        }

        private void EditRecord_Click(object sender, MouseButtonEventArgs e)
        {
            PreviewControl._previewControl.SwitchView(ViewType.Record);
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, and comparing it with true treats the unset state as false.
            bool isPlay = this.PlayButton.IsChecked == true;
            PreviewControl._previewControl.SetPlayButtonState(isPlay);
            PreviewControl._previewControl.PlayButton_ClickCopy();
        }

        private void LoopToggleButton_Click(object sender, RoutedEventArgs e)
        {
            bool isLoop = this.LoopToggleButton.IsChecked == true;
            PreviewControl._previewControl.SetToggleButtonState(isLoop);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.Settings_MultipleView.OnLoad();
            MainWindow._mainWindow.mainPageFrame.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Calling this more than once subscribes the same handlers again, and each click then runs
        /// them once per subscription.
        /// </summary>
        public void ButtonAddHandler()
        {
            FirstClipButton.Click += PreviewControl._previewControl.FirstClipButton_Click;
            PreviousFrameButton.Click += PreviewControl._previewControl.PreviousFrameButton_Click;
            NextFrameButton.Click += PreviewControl._previewControl.NextFrameButton_Click;
            LastClipButton.Click += PreviewControl._previewControl.LastClipButton_Click;

            LoopToggleButton.Click += PreviewControl._previewControl.LoopToggleButton_Click;
        }

        /// <summary>
        /// Writes both states through the ref parameters, and an unset IsChecked gives false.
        /// </summary>
        public void GetToggleButtonState(ref bool play, ref bool loop)
        {
            loop = LoopToggleButton.IsChecked == true;
            play = PlayButton.IsChecked == true;
        }

        public void SetToggleButtonState(bool loop)
        {
            LoopToggleButton.IsChecked = loop;
        }

        public void SetPlayButtonState(bool play)
        {
            PlayButton.IsChecked = play;
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var value = e.NewValue;
            // Skips forwarding while no PreviewControl instance has been stored.
            if (PreviewControl._previewControl != null)
                PreviewControl._previewControl.UpdateVolumeValue(value);
        }

        public void UpdateVolumeValue(double value)
        {
            // Assigns only when the value differs, so a value echoed back from PreviewControl does
            // not reassign the slider.
            if (VolumeSlider.Value != value)
                VolumeSlider.Value = value;
        }

        private void VolumeSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Saves the volume at the start of the drag so that
            // VolumeSlider_PreviewMouseLeftButtonUp can compare against it.
            _oldVolume = CaptureManager.GetVolume();
        }

        private void VolumeSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A drag that ends at the starting volume adds no undo entry.
            if (_oldVolume == CaptureManager.GetVolume())
                return;
            // The undo item carries the volume from before the drag, so an undo returns to it.
            var act = new AudioUndoRedoItem(AudioActionType.Volume);
            act.Volume = _oldVolume;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(act, true);
        }

        private void PreviewControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling any further before the timeline is
            // told to drop focus.
            e.Handled = true;
            TimelineControl._timeLineControl.UseForLostFocus();
        }

        /// <summary>
        /// Maps each PIP camera onto the 800 by 450 reference area. Left is PercentX × 800, top is
        /// PercentY × 450, and the size is CameraWidth by CameraHeight. For example, PercentX 0.5,
        /// PercentY 0.25 and a 200 by 112 camera cover 400 to 600 across and 112.5 to 224.5 down,
        /// so a click at (450, 150) hits it. A later match in the list overwrites an earlier one. A
        /// miss leaves trackId at 0, which is passed to SelectTrack as it is.
        /// </summary>
        private void PreviewCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var previewControl = sender as FrameworkElement;
            var point = e.GetPosition(previewControl);
            UInt64 trackId = 0;

            foreach (var camera in cameras)
            {
                if (!camera.IsPIP)
                    continue;
                var previewHeight = 450;
                var rowHeight = camera.CameraHeight;
                var rect = new System.Windows.Rect((double)camera.PercentX * 800, (double)camera.PercentY * previewHeight, camera.CameraWidth, (camera.CameraHeight));
                if (rect.Contains(point))
                {
                    trackId = camera.TrackId;
                }
            }
            // The track is selected first, and then the current clip is deselected.
            TimelineControl._timeLineControl.SelectTrack(trackId);
            TimelineControl._timeLineControl.DeselectCurrentClip();
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes null for both sender and event args.
            PreviewControl._previewControl.RecordButton_Click(null, null);
        }
    }
}
