/*
 * Font families are listed by their name strings, so selecting the track's FontFamily string
 * matches an item directly. Sizes come from the title editor's shared list. UpdateTrack must run
 * before OK, since OK reads and changes the stored track.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Chooses the font family and size of the keystroke track's text. A change is recorded as a
    /// KeystrokeSettingUndoRedoItem.
    /// </summary>
    public partial class KeystrokeFontSettingDialog : Window
    {
        private Track _track;

        public KeystrokeFontSettingDialog()
        {
            InitializeComponent();
            FontFamilyList.ItemsSource = Fonts.SystemFontFamilies.Select(family => family.Source).OrderBy(name => name).ToList();
            FontSizeList.ItemsSource = Library.TitleViewControl.FONT_SIZES;
        }

        public void UpdateTrack(Track track)
        {
            _track = track;
            // A family that is not installed matches no item, so nothing is selected and nothing
            // is scrolled.
            FontFamilyList.SelectedItem = track.FontFamily;
            if (FontFamilyList.SelectedItem != null)
                FontFamilyList.ScrollIntoView(FontFamilyList.SelectedItem);
            // Sizes are boxed ints; a size outside the list, such as 13, leaves nothing selected.
            FontSizeList.SelectedItem = track.FontSize;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the track keeps its own value, so a size of 13 stays 13.
            string fontFamily = FontFamilyList.SelectedItem as string ?? _track.FontFamily;
            int fontSize = FontSizeList.SelectedItem == null ? _track.FontSize : (int)FontSizeList.SelectedItem;
            // Choosing the values already in force adds no undo step.
            if (fontFamily != _track.FontFamily || fontSize != _track.FontSize)
            {
                KeystrokeSettingUndoRedoItem undoItem = new KeystrokeSettingUndoRedoItem();
                undoItem.TrackID = _track.Id;
                // The step saves the whole style, colours and height too, because its DoAction
                // sets back all of them.
                undoItem.TextFontSize = _track.FontSize;
                undoItem.TextFontFamily = _track.FontFamily;
                undoItem.FontColor = _track.FontColor;
                undoItem.BackgroundColor = _track.BackgroundColor;
                undoItem.Height = _track.PIPPosition.PercentH;
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoItem, false);
                _track.FontFamily = fontFamily;
                _track.FontSize = fontSize;
                // Redraws the preview so the keystrokes show in the new font.
                PreviewControl._previewControl.SeekCurrent();
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
