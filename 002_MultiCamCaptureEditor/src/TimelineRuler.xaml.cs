/*
 * Keeps the child element named scroll and this ruler in step by binding four timeline properties
 * two-way: VisibleStartTime, VisibleTimespan, RangeStart and RangeEnd. Scrolling or zooming in
 * either one updates the other.
 */
using System.Windows.Data;
using MultiCamCaptureEditor.Controls.Ruler;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for TimelineRuler.xaml
    /// </summary>
    public partial class TimelineRuler
    {
        public TimelineRuler()
            : base()
        {
            InitializeComponent();

            // The bindings are set after InitializeComponent because scroll exists only once the
            // XAML has loaded. Each one writes back on every property change.
            BindingOperations.SetBinding(scroll, TimelineTrackControl.VisibleStartTimeProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("VisibleStartTime"), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            BindingOperations.SetBinding(scroll, TimelineTrackControl.VisibleTimespanProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("VisibleTimespan"), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            BindingOperations.SetBinding(scroll, TimelineTrackControl.RangeStartProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("RangeStart"), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            BindingOperations.SetBinding(scroll, TimelineTrackControl.RangeEndProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("RangeEnd"), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }
    }
}
