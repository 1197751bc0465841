/*
 * Draws a time ruler for the timeline and moves three playheads over it: a red one for the record
 * view, a white one for the edit view, and an align marker. Update rebuilds the tick and label
 * collections that two ItemsControls bind to, reusing items by index, and then repositions every
 * playhead from the visible window (VisibleStartTime, VisibleTimespan) and the control width.
 * Clicking the ruler or dragging a thumb turns a pixel position into a time and writes it to the
 * matching dependency property, whose change callback moves the thumb. The same actions drive
 * seeking and the timecode display through the shared PreviewControl instance. A drag opens a seek
 * session on its first move and closes it when the button is released.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MultiCamCaptureEditor.Controls.Ruler;
using static MultiCamCaptureEditor.PreviewControl;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for Ruler.xaml
    /// </summary>
    public partial class Ruler : TimelineTrackControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static handle to the most recently constructed Ruler; the constructor overwrites it each
        /// time.
        /// </summary>
        public static Ruler _rulerThis;

        #region INotifyPropertyChanged implements
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Label items for major ticks; Update refills this collection in place, and the
        /// constructor binds it to textControl.
        /// </summary>
        public ObservableCollection<TimelineItem> TextList
        {
            get { return _textList; }
        }


        /// <summary>
        /// Tick items, one per minor or major tick in the visible window, refilled in place by
        /// Update and bound to RulerTickLine.
        /// </summary>
        public ObservableCollection<TimelineItem> RulerList
        {
            get { return _rulerList; }
        }

        public List<String> listString = new List<String>();
        #endregion

        #region Fields
        private ObservableCollection<TimelineItem> _textList = new ObservableCollection<TimelineItem>();
        private ObservableCollection<TimelineItem> _rulerList = new ObservableCollection<TimelineItem>();

        #endregion

        public Ruler()
        {
            InitializeComponent();



            // Binds the tick ItemsControl to RulerList in code. The collection instance never
            // changes, so the items panel follows Update's Add, in-place Update and RemoveAt calls
            // through the collection's change events.
            Binding b = new Binding();
            b.Source = this;
            b.Path = new System.Windows.PropertyPath("RulerList");
            b.Mode = BindingMode.Default;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(RulerTickLine, ItemsControl.ItemsSourceProperty, b);


            Binding b2 = new Binding();
            b2.Source = this;
            b2.Path = new System.Windows.PropertyPath("TextList");
            b2.Mode = BindingMode.Default;
            b2.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(textControl, ItemsControl.ItemsSourceProperty, b2);
            _rulerThis = this;

            // The handlers are added with handledEventsToo set to true so they still run when the
            // Button has already marked the mouse event handled, which a Button does for
            // left-button presses. The white thumb shares the red thumb's MouseEnter handler.
            WhiteThumb.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(WhiteThumb_MouseLeftButtonDown), true);
            WhiteThumb.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(WhiteThumb_MouseMove), true);
            WhiteThumb.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(WhiteThumb_Release), true);
            WhiteThumb.AddHandler(UIElement.MouseEnterEvent, new MouseEventHandler(RedThumb_MouseEnter), true);

            RedThumb.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(RedThumb_MouseLeftButtonDown), true);
            RedThumb.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(RedThumb_MouseMove), true);
            RedThumb.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(RedThumb_Release), true);
            RedThumb.AddHandler(UIElement.MouseEnterEvent, new MouseEventHandler(RedThumb_MouseEnter), true);
        }

        /// <summary>
        /// Record playhead time, in the same units as VisibleStartTime. Each change repositions the
        /// red thumb and the record-from-here grid through RefreshScrubber.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty =
     DependencyProperty.Register("CurrentValue", typeof(double), typeof(Ruler), new PropertyMetadata(0.0, OnCurrentValueChanged));

        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ruler control = d as Ruler;
            if (control != null)
                control.RefreshScrubber();
        }

        /// <summary>
        /// Edit-view playhead time; each change moves the white thumb through
        /// RefreshWhitePlayheader.
        /// </summary>
        public static readonly DependencyProperty WhiteCurrentValueProperty =
DependencyProperty.Register("WhiteCurrentValue", typeof(double), typeof(Ruler), new PropertyMetadata(0.0, OnWhiteCurrentValueChanged));

        public double WhiteCurrentValue
        {
            get { return (double)GetValue(WhiteCurrentValueProperty); }
            set { SetValue(WhiteCurrentValueProperty, value); }
        }

        public static void OnWhiteCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ruler control = d as Ruler;
            if (control != null)
                control.RefreshWhitePlayheader();
        }

        /// <summary>
        /// Align marker time; -1 hides the marker, and any other value shows it and places it.
        /// </summary>
        public static readonly DependencyProperty AlignCurrentValueProperty =
DependencyProperty.Register("AlignCurrentValue", typeof(double), typeof(Ruler), new PropertyMetadata(0.0, OnAlignCurrentValueChanged));

        public double AlignCurrentValue
        {
            get { return (double)GetValue(AlignCurrentValueProperty); }
            set { SetValue(AlignCurrentValueProperty, value); }
        }

        public static void OnAlignCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Ruler control = d as Ruler;
            if (control != null)
                control.RefreshAlignPlayheader();
        }

        /// <summary>
        /// Tick spacings counted in frames at 30 per second. The defaults put a minor tick every 2
        /// seconds and a labeled major tick every 10 seconds.
        /// </summary>
        double smallSpEx = 60;
        double bigSpEx = 300;

        public void setSpEx(double small, double Big)
        {
            // A zero for either value is ignored and the old spacing is kept, since Update divides
            // by smallSpEx and uses bigSpEx / smallSpEx to pick the major ticks.
            if(small != 0 && Big != 0)
            {
                smallSpEx = small;
                bigSpEx = Big;
            }
        }

        /// <summary>
        /// Set once a drag has opened a seek session with SeekPhase.Begin, so Begin is sent only
        /// once per drag; release clears it.
        /// </summary>
        bool _previewSeeking = false;
        bool _recordSeeking = false;



        /// <summary>
        /// Maps CurrentValue to x with (time - VisibleStartTime) * ActualWidth / VisibleTimespan.
        /// With start 10, span 20, width 800 and value 15 this gives 200, so the grid sits at 202
        /// and the thumb is centred on 200 by subtracting half its width.
        /// </summary>
        private void RefreshScrubber()
        {
            Canvas.SetLeft(RecordFromHereGrid, (CurrentValue - VisibleStartTime) * ActualWidth / VisibleTimespan + 2);
            Canvas.SetLeft(RedThumb, (CurrentValue - VisibleStartTime) * ActualWidth / VisibleTimespan - RedThumb.ActualWidth / 2);
        }

        private void RefreshWhitePlayheader()
        {
            // With a zero span the mapping would divide by zero, so the thumb is left where it is.
            if (VisibleTimespan == 0)
                return;

            Canvas.SetLeft(WhiteThumb, (WhiteCurrentValue - VisibleStartTime) * ActualWidth / VisibleTimespan - WhiteThumb.ActualWidth / 2);
        }

        private void RefreshAlignPlayheader()
        {
            if (VisibleTimespan == 0)
                return;

            // -1 means no align point. Collapsed removes the marker entirely instead of leaving it
            // at some computed position.
            if (AlignCurrentValue == -1)
            {
                AlignThumb.Visibility = Visibility.Collapsed;
            }
            else
            {
                AlignThumb.Visibility = Visibility.Visible;
                Canvas.SetLeft(AlignThumb, (AlignCurrentValue - VisibleStartTime) * ActualWidth / VisibleTimespan - AlignThumb.ActualWidth / 2);
            }
        }

        /// <summary>
        /// A click jumps the playhead of the active view to the clicked time, after marking the
        /// click handled and dropping any clip selection. With start 10, span 20, width 800 and a
        /// click at x 400, the time is 400 * 20 / 800 + 10 = 20.
        /// </summary>
        private void RulerTime_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            TimelineControl._timeLineControl.DeselectCurrentClip();
            Point clickPoint = e.GetPosition(grid);
            double clickTime = clickPoint.X;

            if (PreviewControl._previewControl.IsRecordView)

            {
                // While recording, clicking cannot move the record playhead.
                if(PreviewControl._previewControl.IsRecording)
                {
                    return;
                }
                RedThumb.Focus();

                // Setting CurrentValue moves the thumb through its change callback before the
                // preview seeks to the same time.
                CurrentValue = clickTime * VisibleTimespan / ActualWidth + VisibleStartTime;

                PreviewControl._previewControl.Seek(CurrentValue, ViewType.Record, false, SeekPhase.None, false);
                PreviewControl._previewControl.UpdateTimeCode(CurrentValue, false, true);
            }
            else
            {
                WhiteThumb.Focus();
                WhiteCurrentValue = clickTime * VisibleTimespan / ActualWidth + VisibleStartTime;
                PreviewControl._previewControl.Seek(WhiteCurrentValue, ViewType.Edit, false, SeekPhase.None, false);
                PreviewControl._previewControl.UpdateTimeCode(WhiteCurrentValue, false, true);
            }
            TimelineControl._timeLineControl.UpdateEditButtonState();
        }
        /// <summary>
        /// Formats a frame count as hh:mm:ss:ff. Update passes a frame count with Ex 30, so 5430
        /// frames gives sec 181 % 60 = 1, min 3, hour 0 and frames 0, that is 00:03:01:00.
        /// </summary>
        private string GetTimeString(double time, int Ex)
        {

            int hour = (int)((time / 60) / 60) / Ex;
            int min = ((int)(time) / 60) / Ex % 60;
            int sec = (int)(time) / Ex % 60;

            int frames = (int)(time % 30);

            string str = string.Format("{0:D02}:{1:D02}:{2:D02}:{3:D02}", hour, min, sec, frames);

            return str;
        }
        /// <summary>
        /// Walks from the last minor tick at or before VisibleStartTime to the end of the window in
        /// steps of smallSpEx frames, creating one tick item per step and a label as well for each
        /// major step. Existing items are updated in place by index, only missing ones are added,
        /// and leftovers past the last used index are removed, so the bound views change as little
        /// as possible. Nothing is built while the control has no size or the window has no span.
        /// </summary>
        protected override void Update()
        {
            if (ActualWidth == 0 || ActualHeight == 0)
                return;

            if (VisibleTimespan == 0)
                return;

            int tickIndex = 0;
            int textIndex = 0;


            double width = ActualWidth;
            double time = VisibleTimespan;

            double pix = width / time;

            double smallTk = smallSpEx / 30 * pix;
            double bigTk = bigSpEx / 30 * pix;
            // Index of the first minor tick at or before the window start. With start 7 s and
            // smallSpEx 60, 7 * 30 / 60 = 3.5 truncates to 3, so ticks begin at 3 * 60 / 30 = 6 s.
            int iii = (int)(VisibleStartTime * 30 / (double)smallSpEx);

            double startTime = ((double)iii) * smallSpEx / 30;

            // The loop counts in frames. ttime starts at 180, and for a 20 s span endTime is 27 *
            // 30 = 810, giving ticks at 180, 240, and so on up to 780.
            double endTime = (VisibleStartTime + VisibleTimespan) * 30;

            double ttime = startTime * 30;


            // Ratio of major to minor spacing, 5 by default; a tick whose index is a multiple of
            // it is a major tick.
            double TickV = bigSpEx / (double)smallSpEx;

            while (ttime < endTime)
            {
                int ii = (int)(ttime / (double)smallSpEx);



                // In the example above, tick indices 3 to 13 yield majors at 5 and 10, which are
                // 10 s and 20 s.
                if (ii % TickV == 0)
                {
                    // Major ticks are taller, height 11.1 from top 22.9, against 5.6 from top 28.4
                    // for minor ones; both end at 34.
                    if (tickIndex < _rulerList.Count)
                    {
                        (_rulerList[tickIndex] as TimelineRulerItem).Update((double)ttime / 30, 11.1, 22.9);
                    }
                    else
                    {
                        _rulerList.Add(new TimelineRulerItem() { TimelinePos = (double)ttime / 30, Control = this, Height = 11.1, Top = 22.9 });
                    }

                    // The label takes the frame count, not seconds, which is what GetTimeString
                    // expects with Ex 30.
                    string tc = GetTimeString(ttime, 30);
                    if (textIndex < _textList.Count)
                    {
                        (_textList[textIndex] as TimelineTextItem).Update((double)ttime / 30, tc);
                    }
                    else
                    {
                        _textList.Add(new TimelineTextItem() { TimelinePos = (double)ttime / 30, Text = tc, Control = this });
                    }

                    textIndex++;
                }
                else
                {
                    if (tickIndex < _rulerList.Count)
                    {
                        (_rulerList[tickIndex] as TimelineRulerItem).Update((double)ttime / 30, 5.6, 28.4);
                    }
                    else
                    {
                        _rulerList.Add(new TimelineRulerItem() { TimelinePos = (double)ttime / 30, Control = this, Height = 5.6, Top = 28.4 });
                    }
                }
                tickIndex++;
                ttime = ttime + smallSpEx;
            }

            // Drops the ticks and labels left over from a wider or earlier window.
            while (tickIndex < _rulerList.Count)
                _rulerList.RemoveAt(tickIndex);

            while (textIndex < _textList.Count)
                _textList.RemoveAt(textIndex);

            // The playheads are placed again because the window or the width may have changed.
            RefreshScrubber();
            RefreshWhitePlayheader();
            RefreshAlignPlayheader();
                
            base.Update();
        }

        /// <summary>
        /// Loading and resizing change ActualWidth, on which every tick and playhead position
        /// depends.
        /// </summary>
        private void TimelineTrackControl_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void TimelineTrackControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Set by a left press on the red thumb; a move drags only while this is set and the left
        /// button is still down.
        /// </summary>
        bool _redLinePressed = false;

        /// <summary>
        /// Drags the record playhead. The cursor position relative to the thumb, minus half its
        /// width, is the pointer's offset from the thumb centre, and it is turned into time with
        /// VisibleTimespan / ActualWidth: with span 20 and width 800, a 40-pixel offset moves the
        /// playhead by 1. Because the new value moves the thumb under the pointer, each move adds
        /// only the remaining offset.
        /// </summary>
        private void RedThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (PreviewControl._previewControl.IsRecording)
            {
                return;
            }
            Button thumb = sender as Button;
            if (thumb == null)
                return;

            e.Handled = true;

            Point cursorPoint = e.GetPosition(thumb);

            if (_redLinePressed && e.LeftButton == MouseButtonState.Pressed)
            {
                if(!_recordSeeking)
                {
                    _recordSeeking = true;
                    // Opens the record seek session once per drag; RedThumb_Release ends it.
                    PreviewControl._previewControl.Seek(0, ViewType.Record, true, SeekPhase.Begin, true);
                }
                double offsetPixels = cursorPoint.X - thumb.ActualWidth / 2;
                double newCurrentValue = CurrentValue + offsetPixels * VisibleTimespan / ActualWidth;

                // Keeps the result between 0 and RangeEnd.
                newCurrentValue = Math.Max(0, newCurrentValue);
                newCurrentValue = Math.Min(newCurrentValue, RangeEnd);
                CurrentValue = newCurrentValue;

                // If the playhead leaves the window, the window scrolls by the same time offset.
                // It stops at RangeEnd - VisibleTimespan on the right and at 0 on the left.
                if (newCurrentValue > VisibleStartTime + VisibleTimespan)
                {
                    double Move = (offsetPixels * VisibleTimespan / ActualWidth);
                    VisibleStartTime = Math.Min(VisibleStartTime + Move, RangeEnd - VisibleTimespan);
                }
                else if (newCurrentValue < VisibleStartTime)
                {
                    double Move = (offsetPixels * VisibleTimespan / ActualWidth);
                    VisibleStartTime = VisibleStartTime + Move >= 0 ? VisibleStartTime + Move : 0;
                }
                
                TimelineControl._timeLineControl.UpdateEditButtonState();


                PreviewControl._previewControl.UpdateTimeCode(CurrentValue, false, true);


                // Live seeks during the drag are sent only for times before the source end time of
                // the main window's document, while the timecode follows the playhead regardless.
                if(newCurrentValue < PreviewControl.GetSourceEndTime(MainWindow._mainWindow.DocId))
                    PreviewControl._previewControl.Seek(CurrentValue, ViewType.Record, true, SeekPhase.Seek, false);


            }

        }

        /// <summary>
        /// A drag cannot start while recording or while the record toggle button is disabled.
        /// </summary>
        private void RedThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PreviewControl._previewControl.IsRecording || !PreviewControl._previewControl.RecordToggleButton.IsEnabled)
            {
                return;
            }
            _redLinePressed = true;
        }

        /// <summary>
        /// Ends the drag: clears both flags, closes the seek session with SeekPhase.End, then makes
        /// one final seek outside any session to the resting time and refreshes the timecode.
        /// </summary>
        private void RedThumb_Release(object sender, MouseButtonEventArgs e)
        {
            if (PreviewControl._previewControl.IsRecording || !PreviewControl._previewControl.RecordToggleButton.IsEnabled)
            {
                return;
            }
            Button thumb = sender as Button;
            if (thumb == null)
                return;

            e.Handled = true;
            _redLinePressed = false;
            _recordSeeking = false;

            PreviewControl._previewControl.Seek(0, ViewType.Record, true, SeekPhase.End, false);
            PreviewControl._previewControl.Seek(CurrentValue, ViewType.Record, false, SeekPhase.None, false);
            PreviewControl._previewControl.UpdateTimeCode(CurrentValue, false, true);


        }

        private void RedThumb_MouseEnter(object sender, MouseEventArgs e)
        {
            if (PreviewControl._previewControl.IsRecording)
            {
                return;
            }

            SequenceModel sequence = TimelineControl._timeLineControl.DataContext as SequenceModel;
            Document doc = DocumentManager.GetDocument(sequence.DocID);
        }

        bool _whiteLinePressed = false;

        /// <summary>
        /// Unlike the red thumb, the white thumb can be pressed whatever the recording state.
        /// </summary>
        private void WhiteThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _whiteLinePressed = true;
        }

        /// <summary>
        /// Same drag logic as RedThumb_MouseMove, applied to the edit view and WhiteCurrentValue.
        /// Here the value is written after the window has scrolled, and no recording check applies.
        /// </summary>
        private void WhiteThumb_MouseMove(object sender, MouseEventArgs e)
        {
            Button thumb = sender as Button;
            if (thumb == null)
                return;

            e.Handled = true;

            Point cursorPoint = e.GetPosition(thumb);

            if (_whiteLinePressed && e.LeftButton == MouseButtonState.Pressed)
            {
                if (!_previewSeeking)
                {
                    _previewSeeking = true;
                    PreviewControl._previewControl.Seek(0, ViewType.Edit, true, SeekPhase.Begin, true);
                }
                double offsetPixels = cursorPoint.X - thumb.ActualWidth / 2;
                double newCurrentValue = WhiteCurrentValue + offsetPixels * VisibleTimespan / ActualWidth;

                newCurrentValue = Math.Max(0, newCurrentValue);
                newCurrentValue = Math.Min(newCurrentValue, RangeEnd);

                if (newCurrentValue > VisibleStartTime + VisibleTimespan)
                {
                    double Move = (offsetPixels * VisibleTimespan / ActualWidth);
                    VisibleStartTime = Math.Min(VisibleStartTime + Move, RangeEnd - VisibleTimespan);
                }
                else if (newCurrentValue < VisibleStartTime)
                {
                    double Move = (offsetPixels * VisibleTimespan / ActualWidth);
                    VisibleStartTime = VisibleStartTime + Move >= 0 ? VisibleStartTime + Move : 0;
                }

                WhiteCurrentValue = newCurrentValue;
               
                TimelineControl._timeLineControl.UpdateEditButtonState();
                PreviewControl._previewControl.UpdateTimeCode(WhiteCurrentValue, false, true);

                if(newCurrentValue < PreviewControl.GetSourceEndTime(MainWindow._mainWindow.DocId))
                    PreviewControl._previewControl.Seek(WhiteCurrentValue, ViewType.Edit, true, SeekPhase.Seek, false);

            }

        }

        /// <summary>
        /// Mirrors RedThumb_Release for the edit view, without the recording checks.
        /// </summary>
        private void WhiteThumb_Release(object sender, MouseButtonEventArgs e)
        {
            Button thumb = sender as Button;
            if (thumb == null)
                return;

            e.Handled = true;
            _whiteLinePressed = false;
            _previewSeeking = false;

            PreviewControl._previewControl.Seek(0, ViewType.Edit, true, SeekPhase.End, false);
            PreviewControl._previewControl.Seek(WhiteCurrentValue, ViewType.Edit, false, SeekPhase.None, false);
            PreviewControl._previewControl.UpdateTimeCode(WhiteCurrentValue, false, true);

        }

        /// <summary>
        /// Hidden keeps the thumb in layout while invisible, unlike the Collapsed used for the
        /// align marker.
        /// </summary>
        public void WhiteThumbVisable(bool vis)
        {
            if(vis)
            {
                WhiteThumb.Visibility = Visibility.Visible;
            }
            else
            {
                WhiteThumb.Visibility = Visibility.Hidden;
            }
        }

        public void RedThumbVisable(bool vis)
        {
            if (vis)
            {
                RedThumb.Visibility = Visibility.Visible;
            }
            else
            {
                RedThumb.Visibility = Visibility.Hidden;
            }
        }
    }

}
