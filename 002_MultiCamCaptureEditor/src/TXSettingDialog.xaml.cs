using Capture;
using MultiCamCaptureEditor.Controls.Utils;
using System;
using System.Windows;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Sets the duration of a transition clip. The transition grows into its neighbours, which
    /// keep at least one frame each; a duration of 0 removes it.
    /// </summary>
    public partial class TXSettingDialog : Window
    {
        public TXSettingDialog()
        {
            InitializeComponent();
            TxDuration.OnTimeChange = new TimeCode.OnTimeChangeHandler(OnTimeCodeChange);
        }

        public TxClip SelectedTxClip { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxDuration.UpdateTime(SelectedTxClip.Duration, false);
        }

        /// <summary>
        /// The longest duration the neighbours allow. With both, each gives up half of the growth,
        /// as UpdateTxDuration shares it.
        /// </summary>
        private double MaxDuration()
        {
            double frame = 1 / CaptureManager.GetTimelineFrameRate();
            Clip left = SelectedTxClip.LeftClip;
            Clip right = SelectedTxClip.RightClip;
            double leftRoom = left == null ? double.MaxValue : left.ClipOut - left.ClipIn - frame;
            double rightRoom = right == null ? double.MaxValue : right.ClipOut - right.ClipIn - frame;
            if (left != null && right != null)
                return SelectedTxClip.Duration + 2 * Math.Min(leftRoom, rightRoom);
            return SelectedTxClip.Duration + Math.Min(leftRoom, rightRoom);
        }

        private void OnTimeCodeChange(double time)
        {
            TxDuration.UpdateTime(Math.Max(0, Math.Min(time, MaxDuration())), false);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            double duration = TxDuration.CurrentTime;
            if (duration != SelectedTxClip.Duration)
            {
                // A removal (duration 0) records its own undo step and returns null.
                BaseUndoRedoItem undoItem = SelectedTxClip.UpdateTxDuration(duration, true);
                if (undoItem != null)
                    HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoItem, true);
                PreviewControl._previewControl.SeekCurrent();
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Collapsed;
        }
    }
}
