using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor.Controls.Ruler
{
    /// <summary>
    /// Base of the controls that draw a window of the timeline (Ruler, TimelineRuler,
    /// TimelineScrollBar). The visible window and the whole range are in seconds; every change of
    /// them runs Update, which the derived controls override to redraw.
    /// </summary>
    public class TimelineTrackControl : UserControl
    {
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TimelineTrackControl), new PropertyMetadata(0.0, OnPropertyChangedUpdate));

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TimelineTrackControl), new PropertyMetadata(0.0, OnPropertyChangedUpdate));

        public double RangeStart
        {
            get { return (double)GetValue(RangeStartProperty); }
            set { SetValue(RangeStartProperty, value); }
        }

        public static readonly DependencyProperty RangeStartProperty =
            DependencyProperty.Register("RangeStart", typeof(double), typeof(TimelineTrackControl), new PropertyMetadata(0.0, OnPropertyChangedUpdate));

        public double RangeEnd
        {
            get { return (double)GetValue(RangeEndProperty); }
            set { SetValue(RangeEndProperty, value); }
        }

        public static readonly DependencyProperty RangeEndProperty =
            DependencyProperty.Register("RangeEnd", typeof(double), typeof(TimelineTrackControl), new PropertyMetadata(0.0, OnPropertyChangedUpdate));

        private static void OnPropertyChangedUpdate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineTrackControl).Update();
        }

        /// <summary>
        /// Redraws for the current window; the derived controls call this base last.
        /// </summary>
        protected virtual void Update()
        {
        }
    }
}
