using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Undo/redo step for the keystroke track's style: font, colours and height. It is its own
    /// opposite: the values in force are stored in the opposite step before the stored ones are
    /// set back.
    /// </summary>
    public class KeystrokeSettingUndoRedoItem : BaseUndoRedoItem
    {
        public KeystrokeSettingUndoRedoItem()
            : base(ActionType.KeystrokeAction)
        {
        }

        public ulong TrackID { get; set; }
        public int TextFontSize { get; set; }
        public string TextFontFamily { get; set; }
        public Color FontColor { get; set; }
        public Color BackgroundColor { get; set; }
        public double Height { get; set; }

        public override void DoAction()
        {
            Document document = DocumentManager.GetDocument(MainWindow._mainWindow.DocId);
            Track track = document.Sequence.GetTrack(TrackID);

            KeystrokeSettingUndoRedoItem newUndoItem = new KeystrokeSettingUndoRedoItem();
            newUndoItem.TrackID = TrackID;
            newUndoItem.TextFontSize = track.FontSize;
            newUndoItem.TextFontFamily = track.FontFamily;
            newUndoItem.FontColor = track.FontColor;
            newUndoItem.BackgroundColor = track.BackgroundColor;
            newUndoItem.Height = track.PIPPosition.PercentH;

            track.FontSize = TextFontSize;
            track.FontFamily = TextFontFamily;
            track.FontColor = FontColor;
            track.BackgroundColor = BackgroundColor;
            track.PIPPosition.PercentH = Height;
            PreviewControl._previewControl.SeekCurrent();
            DoActionEnd(newUndoItem);
        }
    }
}
