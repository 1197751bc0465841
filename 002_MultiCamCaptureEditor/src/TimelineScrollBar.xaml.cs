/*
 * Drives a horizontal scroll bar over a time range. The ScrollBar named scroll takes RangeStart
 * and RangeEnd as its limits, VisibleStartTime as its value and VisibleTimespan as its viewport.
 * The decrease and increase buttons move by one visible timespan, thumb drags convert pixel
 * movement into time, and RefreshWidth sizes the columns of the template's Bg grid around the
 * thumb. Each place that writes VisibleStartTime first applies Max(RangeStart) and then
 * Min(RangeEnd - VisibleTimespan). The pixel maths throughout uses ActualWidth - 20 as the width
 * of the track.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for TimelineScrollBar.xaml
    /// </summary>
    public sealed partial class TimelineScrollBar
    {
        /// <summary>
        /// Set to false while RefreshWidth has shortened a side column to keep the thumb visible,
        /// and Thumb_DragCompleted then skips its final correction.
        /// </summary>
        bool ThumIsRealSize = true;

        public TimelineScrollBar()
            : base()
        {
            InitializeComponent();

            // BindingMode.Default uses each target property's own default direction.
            BindingOperations.SetBinding(scroll, RangeBase.MaximumProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("RangeEnd"), Mode = BindingMode.Default, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            BindingOperations.SetBinding(scroll, RangeBase.MinimumProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("RangeStart"), Mode = BindingMode.Default, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            BindingOperations.SetBinding(scroll, RangeBase.ValueProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("VisibleStartTime"), Mode = BindingMode.Default, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            BindingOperations.SetBinding(scroll, ScrollBar.ViewportSizeProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("VisibleTimespan"), Mode = BindingMode.Default, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // The scroll bar's width follows this control's ActualWidth.
            BindingOperations.SetBinding(scroll, WidthProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("ActualWidth"), Mode = BindingMode.Default, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }

        private void DecButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one page. With a range of 0 to 100 and a span of 10, a start of 30
            // becomes 20, and a start of 5 gives -5, which is clamped to 0. If the range is
            // shorter than the span, the Min step wins and the result is RangeEnd -
            // VisibleTimespan.
            var visibleStartTime = VisibleStartTime - VisibleTimespan;
            visibleStartTime = Math.Max(RangeStart, visibleStartTime);
            visibleStartTime = Math.Min(RangeEnd - VisibleTimespan, visibleStartTime);
            VisibleStartTime = visibleStartTime;

            TimelineControl._timeLineControl.UseForLostFocus();
        }

        private void IncButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward one page. With an end of 100 and a span of 10, a start of 85 gives 95,
            // which is clamped to 90.
            var visibleStartTime = VisibleStartTime + VisibleTimespan;
            visibleStartTime = Math.Max(RangeStart, visibleStartTime);
            visibleStartTime = Math.Min(RangeEnd - VisibleTimespan, visibleStartTime);
            VisibleStartTime = visibleStartTime;

            TimelineControl._timeLineControl.UseForLostFocus();
        }

        /// <summary>
        /// The columns are resized before the base update runs.
        /// </summary>
        protected override void Update()
        {
            RefreshWidth();
            base.Update();
        }

        /// <summary>
        /// Does nothing unless Bg has exactly five columns and the range is non-zero. l and r are
        /// the fractions of the range hidden to the left and right of the visible window. With a
        /// range of 0 to 100, a start of 20 and a span of 30, l is 0.2 and r is 0.5. With
        /// ActualWidth 420, column 1 becomes 80 pixels wide and column 3 becomes 200.
        /// </summary>
        private void RefreshWidth()
        {
            var bg = FindChildren(scroll, "Bg") as Grid;
            if (bg != null && bg.ColumnDefinitions != null && bg.ColumnDefinitions.Count == 5
                && RangeEnd - RangeStart != 0)
            {
                var l = Math.Max(0, VisibleStartTime - RangeStart) / (RangeEnd - RangeStart);
                var r = Math.Max(RangeEnd - VisibleStartTime - VisibleTimespan, 0) / (RangeEnd - RangeStart);
                // When the hidden parts add up to at least 98%, the larger side loses 0.02 to keep
                // the thumb visible. For example, l 0.6 and r 0.39 become l 0.58.
                if ((l + r) >= 0.98)
                {
                    if (l > r)
                    {
                        l -= 0.02;
                    }
                    else
                    {
                        r -= 0.02;
                    }
                    ThumIsRealSize = false;
                }
                else
                {
                    ThumIsRealSize = true;
                }
                // A sum of zero means the whole range is visible. The two side columns then split
                // evenly, and the first and fifth children of Bg stop receiving hit tests.
                if ((l + r) == 0)
                {
                    l = 0.5;
                    r = 0.5;
                    if (bg.Children[0].IsHitTestVisible)
                    {
                        bg.Children[0].IsHitTestVisible = false;
                        bg.Children[4].IsHitTestVisible = false;
                    }
                }
                else
                {
                    // Hit testing comes back once part of the range is hidden again. The check
                    // avoids reassigning it on every update.
                    if (!bg.Children[0].IsHitTestVisible)
                    {
                        bg.Children[0].IsHitTestVisible = true;
                        bg.Children[4].IsHitTestVisible = true;
                    }
                }
                bg.ColumnDefinitions[1].Width = new GridLength((ActualWidth - 20) * l);
                bg.ColumnDefinitions[3].Width = new GridLength((ActualWidth - 20) * r);
            }
        }

        /// <summary>
        /// Searches depth-first and checks each child before its descendants. It returns the first
        /// FrameworkElement with the given name, or null if none is found.
        /// </summary>
        public FrameworkElement FindChildren(DependencyObject parent, string name)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement && (child as FrameworkElement).Name == name) return child as FrameworkElement;
                FrameworkElement childOfChild = FindChildren(child, name);
                if (childOfChild != null) return childOfChild;
            }
            return null;
        }
        /// <summary>
        /// Sizes the columns once the control has loaded and its template exists.
        /// </summary>
        private void TimelineTrackControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshWidth();
        }

        /// <summary>
        /// VisibleStartTime at the start of the drag, which Thumb_DragCompleted uses as its base.
        /// </summary>
        double _startVisibleTime = 0;

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _startVisibleTime = VisibleStartTime;
            TimelineControl._timeLineControl.UseForLostFocus();
        }
        /// <summary>
        /// realRange is the number of pixels the thumb can travel, so each pixel equals (RangeEnd -
        /// RangeStart) / (ActualWidth - 20) time units. For example, a range of 100 and an
        /// ActualWidth of 420 give 0.25 per pixel. Nothing happens when there is no time left to
        /// scroll.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (RangeEnd - RangeStart - VisibleTimespan <= 0)
                return;
            double realRange = (ActualWidth - 20) * (RangeEnd - RangeStart - VisibleTimespan) / (RangeEnd - RangeStart);
            var visibleStartTime = e.HorizontalChange / realRange * (RangeEnd - RangeStart - VisibleTimespan);
            visibleStartTime = VisibleStartTime + visibleStartTime;
            visibleStartTime = Math.Max(RangeStart, visibleStartTime);
            visibleStartTime = Math.Min(RangeEnd - VisibleTimespan, visibleStartTime);
            VisibleStartTime = visibleStartTime;
        }
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Recomputes the position from _startVisibleTime and the drag's total change, and
            // skips this while the thumb is drawn wider than its real size.
            if (RangeEnd - RangeStart - VisibleTimespan <= 0 || !ThumIsRealSize)
                return;
            double realRange = (ActualWidth - 20) * (RangeEnd - RangeStart - VisibleTimespan) / (RangeEnd - RangeStart);
            var visibleStartTime = e.HorizontalChange / realRange * (RangeEnd - RangeStart - VisibleTimespan);
            visibleStartTime = _startVisibleTime + visibleStartTime;
            visibleStartTime = Math.Max(RangeStart, visibleStartTime);
            visibleStartTime = Math.Min(RangeEnd - VisibleTimespan, visibleStartTime);
            VisibleStartTime = visibleStartTime;
        }

        /// <summary>
        /// Each resize goes through Update, which refreshes the column widths.
        /// </summary>
        private void TimelineTrackControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }
    }
}
