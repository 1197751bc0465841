/*
 * Shows a modal dialog that edits the duration of one clip on the timeline. The dialog expects its
 * DataContext to be a ClipModel; it loads that clip's duration into the ImageDuration time code
 * and clamps edits below zero to zero. On OK it finds the matching Clip and passes it to
 * ChangeDuration. ChangeDuration sets the clip's new out points and shifts the later clips on the
 * same track. It removes the clip when the new duration is zero, then refreshes the preview and
 * timeline controls.
 */
using MultiCamCaptureEditor.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;
using MultiCamCaptureEditor.Controls.Utils;
using System.Linq;
using System.Collections.Generic;


namespace MultiCamCaptureEditor.Controls.Dialog {
    /// <summary>
    /// Interaction logic for ImageDurationDialog.xaml
    /// </summary>
    public partial class ImageDurationDialog : Window {
        public ImageDurationDialog() {
            InitializeComponent();

            // Routes each time code edit back through OnTimeCodeChange, so negative values are
            // clamped before they are shown.
            ImageDuration.OnTimeChange = new TimeCode.OnTimeChangeHandler(OnTimeCodeChange);
        }

        public static void ShowDialog(Window owner, Object dataContext = null) {
            ImageDurationDialog dialog = new ImageDurationDialog();
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = dataContext;
            dialog.ShowDialog();
        }

        /// <summary>
        /// The DataContext must be a ClipModel here, or reading RealClip fails. The shared black
        /// background shown here is hidden again in Window_Unloaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            var model = DataContext as ClipModel;
            double currentTime = model.RealClip.Duration;
            ImageDuration.UpdateTime(currentTime, false);
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Visible;
        }

        public void OnTimeCodeChange(double time) {
            if (time <= 0)
                time = 0;
            ImageDuration.UpdateTime(time, false);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e) {
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Collapsed;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            var model = DataContext as ClipModel;
            var track = model.ClipTrack;

            var timeLineModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            // The clip is looked up by its position in the track model's ClipModels, so this only
            // works while that list keeps the same order as the track's clips.
            var trackModel = timeLineModel.TrackModels.Where(m => m.TrackId == track.Id).First();
            int index = trackModel.ClipModels.IndexOf(model);
            var clip = track.GetClip(index);
            double currentTime = ImageDuration.CurrentTime;

            // Called before ChangeDuration, so it runs while the clip still has its old duration.
            HistoryActionManager.GlobalUndoAdd();
            ChangeDuration(currentTime, clip);
            Close();
        }

        public static void ChangeDuration(double currentTime, Clip clip) {
            // Must be computed before ClipOut is overwritten. A positive value means the clip got
            // shorter by that many seconds.
            double oldDuration = clip.Duration - currentTime;
            var track = clip.ClipTrack;
            var timeLineModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            var trackModel = timeLineModel.TrackModels.Where(m => m.TrackId == track.Id).First();
            int index = track.GetClipIndex(clip.Id);

            //Extend or reduce time clip.ClipIn Unchanged
            clip.ClipOut = clip.ClipIn + currentTime;
            clip.MarkOut = clip.MarkIn + currentTime;

            if (index + 1 < track.GetClipCount()) {
                int clipIndex = index + 1;
                var model = track.GetClip(clipIndex);
                // When the clip shrinks, every later clip moves left by the same amount. Only
                // ClipIn and ClipOut change; MarkIn and MarkOut stay as they are.
                if (oldDuration > 0) {
                    while (model != null) {
                        //Modifies other clips synchronously
                        model.ClipIn -= oldDuration;
                        model.ClipOut -= oldDuration;
                        clipIndex += 1;
                        model = track.GetClip(clipIndex);
                    }
                }
                else {
                    double preClipOut = clip.ClipOut;
                    // When the clip grows, each later clip that now overlaps is pushed to start at
                    // the previous clip's end, keeping its length. For example, a clip extended to
                    // end at 8 pushes a following clip at 5 to 10 to 8 to 13. The loop stops at
                    // the first clip that does not overlap.
                    while (model != null && model.ClipIn < preClipOut) {
                        model.ClipOut += preClipOut - model.ClipIn;
                        model.ClipIn = preClipOut;
                        model.MarkOut = model.MarkIn + model.ClipOut - model.ClipIn;
                        preClipOut = model.ClipOut;
                        clipIndex += 1;
                        model = track.GetClip(clipIndex);
                    }
                }
                trackModel.Refresh(track);
            }
            else {
                var clipModel = trackModel.ClipModels.First(item => item.ClipId == clip.Id);
                clipModel.Refresh(clip);
            }
            // A zero duration (the clamp floor) deletes the clip. This happens after the
            // neighbours have already been shifted left.
            if (currentTime == 0) {
                track.RemoveClip(-1, 0, clip);
                trackModel.Refresh(track);
            }

            PreviewControl._previewControl.RefreshAllMainTrack();

            TimelineControl._timeLineControl.RefreshImageClip();
            TimelineControl._timeLineControl.RefreshPipClip();

            PreviewControl._previewControl.SeekCurrent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Appends " s" to each value, for example 2.5 becomes "2.5 s". The number is formatted
        /// with the current culture.
        /// </summary>
        public List<string> ListDoubleToSting(List<double> list) {
            var result = new List<string>();
            foreach (double temp in list) {
                result.Add(temp + " s");
            }
            return result;
        }
    }
}
