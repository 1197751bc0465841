/*
 * Shows a track's name in a text block and keeps its numeric track id, letting callers show or
 * hide the rectangle element through a visibility property.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for PIPControl.xaml
    /// </summary>
    public partial class PIPControl : UserControl
    {
        private ulong _trackId;
        public ulong TrackId
        {
            get { return _trackId; }
            set { this._trackId = value; }
        }
        /// <summary>
        /// Reads and writes rect.Visibility directly, so callers pass Visibility values rather than
        /// booleans.
        /// </summary>
        public Visibility isChecked
        {
            get { return rect.Visibility; }
            set { this.rect.Visibility = value; }
        }

        public PIPControl(ulong trackId, string trackName)
        {
            // Must run before textBlock is used, because it creates the elements declared in the
            // markup.
            InitializeComponent();
            this._trackId = trackId;
            textBlock.Text = trackName;
        }

        private void PIP_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
