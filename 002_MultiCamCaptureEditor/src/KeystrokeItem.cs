/*
 * The key text sits in a read-only, borderless, transparent TextBox inside this Border. The
 * Border's background is the track's background colour. Font and colours are copied from the track
 * when the item is built, so later changes to the track show only in items built afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// One typed key shown on the preview canvas, drawn in the keystroke track's font and colours.
    /// PreviewControl.InsertKeystrokeItem places it in a row.
    /// </summary>
    public class KeystrokeItem : Border
    {
        public TextBox TitleTextEditBox { get; private set; }

        public KeystrokeItem(string text, Track keystrokeTrack)
        {
            TitleTextEditBox = new TextBox();
            TitleTextEditBox.Text = text;
            TitleTextEditBox.IsReadOnly = true;
            TitleTextEditBox.BorderThickness = new Thickness(0);
            TitleTextEditBox.Background = Brushes.Transparent;
            TitleTextEditBox.VerticalAlignment = VerticalAlignment.Center;
            // The track stores the family as a name string, which is made into a FontFamily here.
            TitleTextEditBox.FontFamily = new FontFamily(keystrokeTrack.FontFamily);
            TitleTextEditBox.FontSize = keystrokeTrack.FontSize;
            TitleTextEditBox.Foreground = new SolidColorBrush(keystrokeTrack.FontColor);
            Background = new SolidColorBrush(keystrokeTrack.BackgroundColor);
            Child = TitleTextEditBox;
        }

        public FontFamily TextFontFamily
        {
            get { return TitleTextEditBox.FontFamily; }
        }

        public double TextFontSize
        {
            get { return TitleTextEditBox.FontSize; }
        }

        public double left
        {
            // Canvas.Left is NaN until it is set, and it has an effect only while the item is a
            // child of a Canvas.
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double top
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        public double height
        {
            // This is the Border's own Height, which is NaN until it is set.
            get { return Height; }
            set { Height = value; }
        }
    }
}
