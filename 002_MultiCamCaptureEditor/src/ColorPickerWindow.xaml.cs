using System;
using System.Windows;
using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Picks a colour with one slider for each channel. The alpha slider is shown only when
    /// transparency may be chosen; otherwise the colour comes back opaque.
    /// </summary>
    public partial class ColorPickerWindow : Window
    {
        public ColorPickerWindow()
        {
            InitializeComponent();
        }

        public Color SelectedColor
        {
            get { return Color.FromArgb((byte)AlphaSlider.Value, (byte)RedSlider.Value, (byte)GreenSlider.Value, (byte)BlueSlider.Value); }
        }

        /// <summary>
        /// Returns true when the user chose OK; color then holds the choice, otherwise the initial
        /// colour. Every caller passes a null previewHandler.
        /// </summary>
        public static bool ShowDialog(out Color color, Color initialColor, Action<Color> previewHandler, bool showAlpha)
        {
            ColorPickerWindow window = new ColorPickerWindow();
            window.AlphaSlider.Value = showAlpha ? initialColor.A : 255;
            window.RedSlider.Value = initialColor.R;
            window.GreenSlider.Value = initialColor.G;
            window.BlueSlider.Value = initialColor.B;
            window.AlphaRow.Visibility = showAlpha ? Visibility.Visible : Visibility.Collapsed;
            window.Owner = MainWindow._mainWindow;

            bool accepted = window.ShowDialog() == true;
            color = accepted ? window.SelectedColor : initialColor;
            return accepted;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Preview.Background = new SolidColorBrush(SelectedColor);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
