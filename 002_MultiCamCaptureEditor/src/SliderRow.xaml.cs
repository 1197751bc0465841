/*
 * A WPF row control wraps a slider, forwards each value change to subscribers through
 * OnValueChanged with a re-entry guard, and can tint the slider's background with a
 * transparent-to-opaque fade of one color.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for SliderRow.xaml
    /// </summary>
    public partial class SliderRow : UserControl
    {
        public string FormatString { get; set; }
        /// <summary>
        /// Held true while subscribers run, so a handler that moves the slider does not raise the
        /// event again.
        /// </summary>
        protected bool UpdatingValues = false;

        public SliderRow()
        {
            FormatString = "F2";
            this.InitializeComponent();
        }

        public delegate void SliderRowValueChangedHandler(double value);
        public event SliderRowValueChangedHandler OnValueChanged;

        private void Slider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = Slider.Value;
            if (!UpdatingValues)
            {
                UpdatingValues = true;
                OnValueChanged?.Invoke(val);

                UpdatingValues = false;
            }
        }


        public void SetColor(Color color)
        {
            Color left = color;
            Color right = color;
            // Both stops keep the same RGB, so only alpha changes: from 0 at offset 0 to 255 at
            // offset 1.
            left.A = 0;
            right.A = 0xFF;
            LinearGradientBrush strip = new LinearGradientBrush();
            strip.GradientStops.Add(new GradientStop(left, 0.0f));
            strip.GradientStops.Add(new GradientStop(right, 1.0f));
            this.Slider.Background = strip;
        }
    }
}
