/*
 * Maps every clip of the timeline's tracks to pixel positions for a visible time window, and turns
 * clicks on a track into playhead seeks. Changes to VisibleStartTime or VisibleTimespan, and
 * resizes, call RefreshClip. RefreshClip reads the SequenceModel from the TimelineControl
 * singleton's DataContext and writes pixel offsets, widths and thumb flags onto each ClipModel.
 * IsSourceTree chooses which template selector the tree uses. The first instance constructed is
 * kept in a static field so other controls can reach it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MultiCamCaptureEditor.PreviewControl;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for TrackTreeControl.xaml
    /// </summary>
    public partial class TrackTreeControl : UserControl
    {
        /// <summary>
        /// Set only by the first constructor call; later instances do not replace it.
        /// </summary>
        public static TrackTreeControl _trackTreeControl;
        #region Dependency Properties
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for VisibleStartTime.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TrackTreeControl), new PropertyMetadata(0.0, OnPropertyChangedUpdate));

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        // Using a DependencyProperty as the backing store for VisibleTimespan.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TrackTreeControl), new PropertyMetadata(0.0, OnPropertyChangedUpdate));

        public bool IsSourceTree
        {
            get { return (bool)GetValue(IsSourceTreeProperty); }
            set { SetValue(IsSourceTreeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsSourceTree.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsSourceTreeProperty =
            DependencyProperty.Register("IsSourceTree", typeof(bool), typeof(TrackTreeControl), new PropertyMetadata(false, OnIsSourceChangedUpdate));
        #endregion

        private ObservableCollection<TrackModel> _TrackModels = new ObservableCollection<TrackModel>();
        public TrackTreeControl()
        {
            InitializeComponent();
            if (_trackTreeControl == null)
            {
                _trackTreeControl = this;
            }
        }

        private void trackTreeControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shared callback for both time-window properties; a change to either rebuilds all clip
        /// geometry.
        /// </summary>
        public static void OnPropertyChangedUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TrackTreeControl).RefreshClip();
        }

        public static void OnIsSourceChangedUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TrackTreeControl).RefreshSeletor();
        }

        /// <summary>
        /// Time per pixel, e.g. a timespan of 10 over a width of 500 gives 0.02.
        /// </summary>
        public double RelativeTimeOfLength
        {
            get
            {
                return VisibleTimespan / ActualWidth;
            }
        }

        /// <summary>
        /// Every conversion here is time / VisibleTimespan * ActualWidth, so results are pixels
        /// relative to the control's left edge.
        /// </summary>
        public void RefreshClip()
        {
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            for (int i = 0; i < sequenceModel.TrackModels.Count; i++)
            {
                for (int j = 0; j < sequenceModel.TrackModels[i].ClipModels.Count; j++)
                {
                    ClipModel clip = sequenceModel.TrackModels[i].ClipModels[j];
                    // Offset of the clip start from the window start, floored at 0 when the clip
                    // begins left of the window.
                    double clipInLen = Math.Max(clip.ClipIn - VisibleStartTime, 0);
                    // Clip end clamped to the window end, then taken as an offset from the window
                    // start. Example: window start 10, span 20, width 400, clip 5..15 gives
                    // clipInLen 0 and clipOutLen 5. That makes ClipInLen 0 and ClipLen 5/20*400 =
                    // 100.
                    double clipOutLen = Math.Max(Math.Min(VisibleStartTime + VisibleTimespan, clip.ClipOut) - VisibleStartTime, 0);
                    clip.ClipInLen = clipInLen / VisibleTimespan * ActualWidth;
                    clip.ClipLen = Math.Max(clipOutLen - clipInLen, 0) / VisibleTimespan * ActualWidth;

                    //Mark
                    if (VisibleStartTime <= clip.ClipIn)
                    {
                        clip.WaveFormXShift = 0;
                        clip.ClipMarkTimeLen = (clip.ClipMarkTime - clip.MarkIn) / VisibleTimespan * ActualWidth;
                    }
                    else
                    {
                        // For a clip starting before the window this shift is negative: with the
                        // numbers above, (5-10)/20*400 = -100. That moves the waveform left so its
                        // hidden part lies off-screen. ClipMarkTimeLen gets the same shift.
                        clip.WaveFormXShift = (clip.ClipIn - VisibleStartTime) / VisibleTimespan * ActualWidth;
                        clip.ClipMarkTimeLen = (clip.ClipMarkTime - clip.MarkIn + clip.ClipIn - VisibleStartTime) / VisibleTimespan * ActualWidth;

                    }

                    // The left thumb is enabled only when ClipIn lies in [start, start+span), that
                    // is, when the clip's left edge is on screen.
                    if (clip.ClipIn >= VisibleStartTime && clip.ClipIn < VisibleStartTime + VisibleTimespan)
                    {
                        clip.LeftThumbCanUse = true;
                    }
                    else
                    {
                        clip.LeftThumbCanUse = false;
                    }

                    // The right thumb uses the half-open range (start, start+span], so a clip
                    // ending exactly at the window end still shows its right thumb.
                    if (clip.ClipOut > VisibleStartTime && clip.ClipOut <= VisibleStartTime + VisibleTimespan)
                    {
                        clip.RightThumbCanUse = true;
                    }
                    else
                    {
                        clip.RightThumbCanUse = false;
                    }

                    // The unclipped width of the whole clip, set before RefreshWaveImage so the
                    // redraw sees all the values just computed.
                    clip.ClipFullLen = (clip.ClipOut - clip.ClipIn) / VisibleTimespan * ActualWidth;
                    clip.RefreshWaveImage();
                }
            }
        }
        /// <summary>
        /// Looks up the selectors by resource key; FindResource throws if a key is not found.
        /// </summary>
        public void RefreshSeletor()
        {
            if (IsSourceTree)
            {
                trackTree.ItemTemplateSelector = FindResource("SourceTreeViewSelector") as DataTemplateSelector;

            }
            else
            {
                trackTree.ItemTemplateSelector = FindResource("RecordingTreeViewSelector") as DataTemplateSelector;
            }
        }

        private void BasicTrackControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored while recording in record view.
            if (PreviewControl._previewControl.IsRecording && PreviewControl._previewControl.IsRecordView)
                return;

            // Marks the click handled so it does not also reach parent elements.
            e.Handled = true;
            // Deselect Clip if there is a selected clip

            TimelineControl._timeLineControl.DeselectCurrentClip();

            Point position = e.GetPosition(sender as UIElement);
            double x = position.X;
            // Inverse of the RefreshClip mapping, e.g. x = 100 with span 20, width 400 and start
            // 10 gives 100*20/400+10 = 15.
            double timeValue = x * this.VisibleTimespan / ActualWidth + this.VisibleStartTime;

            // Record view moves the ruler's CurrentValue and seeks the record view. Otherwise the
            // click moves WhiteCurrentValue and seeks the edit view.
            if (PreviewControl._previewControl.IsRecordView)
            {
                TimelineControl._timeLineControl.UseForLostFocus();

                Ruler._rulerThis.CurrentValue = timeValue;
                PreviewControl._previewControl.Seek(Ruler._rulerThis.CurrentValue, ViewType.Record, false, SeekPhase.None, false);
                PreviewControl._previewControl.UpdateTimeCode(Ruler._rulerThis.CurrentValue, false, true);
            }
            else
            {
                TimelineControl._timeLineControl.UseForLostFocus();

                Ruler._rulerThis.WhiteCurrentValue = timeValue;
                PreviewControl._previewControl.Seek(Ruler._rulerThis.WhiteCurrentValue, ViewType.Edit, false, SeekPhase.None, false);
                PreviewControl._previewControl.UpdateTimeCode(Ruler._rulerThis.WhiteCurrentValue, false, true);
            }
            // Runs after the seek, with the clip deselected and the playhead moved.
            TimelineControl._timeLineControl.UpdateEditButtonState();
        }

        /// <summary>
        /// A width change alters the pixel-per-time scale, so every clip is recomputed.
        /// </summary>
        private void TrackTreeControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshClip();
        }
    }
}
