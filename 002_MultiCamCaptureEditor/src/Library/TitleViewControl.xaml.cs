using Capture;
using MultiCamCaptureEditor.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MultiCamCaptureEditor.Library
{
    /// <summary>
    /// The title editor in the library: the current frame with the title texts laid over it at
    /// the 512x288 title view scale, the text tools and the preset styles. It either composes a
    /// new title, which addToTrack puts on the title track, or edits the title clip chosen on the
    /// timeline in place. Every change is recorded as a TitleUndoRedoItem.
    /// </summary>
    public partial class TitleViewControl : UserControl
    {
        public static List<TitleViewControl> _titleViewControls = new List<TitleViewControl>();

        internal static readonly int[] FONT_SIZES = { 8, 10, 12, 14, 16, 18, 20, 24, 28, 32, 36, 48, 60, 72 };

        private List<TitleTextItem> _titleTextItems = new List<TitleTextItem>();
        private TitleClip _titleClip = null;
        private TitleTextItem _focusItem = null;
        private PreviewCamera _camera;
        private bool _isFontListUpdating = false;

        public TitleViewControl()
        {
            InitializeComponent();
            // The frame under the titles is shown by a preview camera, below the title canvas.
            _camera = new PreviewCamera(false, this);
            _camera.Width = PreviewControl.TITLEVIEW_WIDTH;
            _camera.Height = PreviewControl.TITLEVIEW_HEIGHT;
            _camera.IsHitTestVisible = false;
            TitlePreviewGrid.Children.Insert(0, _camera);
            FontFamilyList.ItemsSource = Fonts.SystemFontFamilies.Select(family => family.Source).OrderBy(name => name).ToList();
            FontSizeList.ItemsSource = FONT_SIZES;
            _titleViewControls.Add(this);
        }

        public int DocId { get; set; }

        /// <summary>
        /// The title clip being edited, or null while a new title is composed.
        /// </summary>
        public TitleClip TitleClip
        {
            get
            {
                SyncClip();
                return _titleClip;
            }
        }

        /// <summary>
        /// The title texts in the view, in the order of the clip's title text list.
        /// </summary>
        public List<TitleTextItem> TitleTextItems
        {
            get { return _titleTextItems; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (TitleStyleList.ItemsSource == null)
            {
                TitleStyleManager.LoadTitleStyleFile();
                TitleStyleList.ItemsSource = TitleStyleManager.TITLE_MODELS;
            }
        }

        /// <summary>
        /// Shows a frame under the titles; null clears it.
        /// </summary>
        public void UpdatePreview(FrameData frame)
        {
            if (frame != null)
                _camera.UpdateIopBitmap(frame);
            else
                _camera.Thumbnail.Source = null;
        }

        /// <summary>
        /// With isEditClip the view edits the clip's own title texts, so every change shows on the
        /// timeline. Otherwise it composes a new title from copies of them. A null clip empties the
        /// view.
        /// </summary>
        public void UpdateWithClip(Clip clip, bool isEditClip = true)
        {
            TitleClip titleClip = clip as TitleClip;
            _titleClip = isEditClip ? titleClip : null;
            List<TitleText> texts = new List<TitleText>();
            if (titleClip != null)
            {
                texts = isEditClip ? titleClip.GetTitleTextList().ToList() : titleClip.GetTitleTextList().Select(text => new TitleText(text)).ToList();
            }
            ShowTexts(texts);
        }

        /// <summary>
        /// Composes a new title from these title texts themselves.
        /// </summary>
        public void UpdateWithList(List<TitleText> titleTexts)
        {
            _titleClip = null;
            ShowTexts(titleTexts);
        }

        public void _reset()
        {
            UpdateWithClip(null);
        }

        /// <summary>
        /// Inserts a copy of titleText at index (at the end when index is out of range) and
        /// chooses it.
        /// </summary>
        public TitleTextItem AddTitle(TitleText titleText, int index)
        {
            SyncClip();
            TitleText text = new TitleText(titleText);
            if (index < 0 || index > _titleTextItems.Count)
                index = _titleTextItems.Count;
            if (_titleClip != null)
                _titleClip.GetTitleTextList().Insert(index, text);
            TitleTextItem item = AddItem(text, index);
            setFocus(item, true);
            RefreshTimelinePreview();
            return item;
        }

        public void RemoveTitleTextIndex(int index)
        {
            SyncClip();
            // SyncClip empties the view when its clip has left the timeline, so the caller's index
            // may be gone.
            if (index < 0 || index >= _titleTextItems.Count)
                return;
            TitleTextItem item = _titleTextItems[index];
            _titleTextItems.RemoveAt(index);
            TitleCanvas.Children.Remove(item);
            if (_focusItem == item)
                _focusItem = null;
            if (_titleClip != null)
                _titleClip.GetTitleTextList().RemoveAt(index);
            RefreshTimelinePreview();
        }

        /// <summary>
        /// Makes item the one the tools act on; forceFocus also marks it as chosen.
        /// </summary>
        public bool setFocus(TitleTextItem item, bool forceFocus = false)
        {
            foreach (TitleTextItem other in _titleTextItems)
            {
                if (other != item)
                    other.Unchosed();
            }
            if (forceFocus)
                item.SetChosed();
            _focusItem = item;

            _isFontListUpdating = true;
            FontFamilyList.SelectedIndex = -1;
            FontSizeList.SelectedIndex = -1;
            FontFamilyList.SelectedItem = item.TitleTextSource.FontFamily;
            FontSizeList.SelectedItem = item.TitleTextSource.FontSize;
            _isFontListUpdating = false;
            return true;
        }

        public void ChangeGridForBRIVERIALibra(bool isWideSeries)
        {
            // On a wide screen pad the styles sit beside the title view instead of below it.
            Grid.SetRow(TitleStyleList, isWideSeries ? 1 : 2);
            Grid.SetColumn(TitleStyleList, isWideSeries ? 1 : 0);
        }

        public void ChangeGridAfterBRIVERIA()
        {
            ChangeGridForBRIVERIALibra(false);
        }

        private void ShowTexts(List<TitleText> texts)
        {
            TitleCanvas.Children.Clear();
            _titleTextItems.Clear();
            _focusItem = null;
            foreach (TitleText text in texts)
            {
                AddItem(text, _titleTextItems.Count);
            }
        }

        private TitleTextItem AddItem(TitleText text, int index)
        {
            TitleTextItem item = new TitleTextItem(text);
            item.parentView = this;
            item.itemSetFocus = setFocus;
            item.moveActionEnd = OnMoveActionEnd;
            item.editActionEnd = OnEditActionEnd;
            _titleTextItems.Insert(index, item);
            TitleCanvas.Children.Add(item);
            return item;
        }

        /// <summary>
        /// An undo or another edit may have replaced the timeline's clips by copies with the same
        /// id; the view then follows the copy, or empties when the clip is gone.
        /// </summary>
        private void SyncClip()
        {
            if (_titleClip == null)
                return;
            Track titleTrack = DocumentManager.GetDocument(DocId).Sequence.GetTitleTrack();
            Clip clip = titleTrack == null ? null : titleTrack.GetClip(-1, _titleClip.Id);
            if (clip != _titleClip)
                UpdateWithClip(clip);
        }

        private TitleTextItem GetFocusItem()
        {
            SyncClip();
            return _focusItem;
        }

        private void RefreshTimelinePreview()
        {
            if (_titleClip != null)
                PreviewControl._previewControl.SeekCurrent();
        }

        private void RefreshTitleTrack(Track titleTrack)
        {
            SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
            sequenceModel.TrackModels.Single(trackModel => trackModel.TrackId == titleTrack.Id).Refresh(titleTrack);
        }

        /// <summary>
        /// Records the item's present state, to be set back by the undo.
        /// </summary>
        private TitleUndoRedoItem AddUndoItem(TitleActionType actionType, TitleTextItem item)
        {
            TitleUndoRedoItem undoItem = new TitleUndoRedoItem(actionType);
            undoItem.TitleTextIndex = _titleTextItems.IndexOf(item);
            if (_titleClip != null)
                undoItem.ClipID = _titleClip.Id;
            undoItem.CopyTitleText = item.TitleTextSource;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoItem, true);
            return undoItem;
        }

        private void OnMoveActionEnd(TitleTextItem item, double left, double top)
        {
            TitleUndoRedoItem undoItem = AddUndoItem(TitleActionType.Move, item);
            undoItem.CopyTitleText.Left = left;
            undoItem.CopyTitleText.Top = top;
            RefreshTimelinePreview();
        }

        private void OnEditActionEnd(TitleTextItem item, TitleText oldText)
        {
            TitleUndoRedoItem undoItem = AddUndoItem(TitleActionType.Edit, item);
            undoItem.CopyTitleText = oldText;
            // The item stores its new text only after this returns.
            Dispatcher.BeginInvoke((Action)RefreshTimelinePreview);
        }

        private void TitleCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click beside every title lets go of the chosen one.
            if (e.OriginalSource != TitleCanvas)
                return;
            foreach (TitleTextItem item in _titleTextItems)
                item.Unchosed();
            _focusItem = null;
        }

        private void TitleStyle_Click(object sender, RoutedEventArgs e)
        {
            TitlePreviewModel style = (TitlePreviewModel)(sender as FrameworkElement).DataContext;
            TitleTextItem item = AddTitle(style.TitleSource, -1);
            item.IsNewTitle = true;
            AddUndoItem(TitleActionType.Add, item);
        }

        /// <summary>
        /// Puts the composed title on the title track at the playhead, for the image duration but
        /// not past the end of the multicam clip there. Titles under it are cut back or removed.
        /// </summary>
        private void AddToTrack_Click(object sender, RoutedEventArgs e)
        {
            SyncClip();
            if (_titleClip != null || _titleTextItems.Count == 0)
                return;
            Document document = DocumentManager.GetDocument(DocId);
            Track titleTrack = document.Sequence.GetTitleTrack();
            double time = PreviewControl._previewControl.IsRecordView ? TimelineControl._timeLineControl.RulerSlider.CurrentValue : TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue;
            List<Sequence.Range> ranges = new List<Sequence.Range>();
            document.Sequence.GetMultTrackClipInterval(ref ranges);
            int rangeIndex = ranges.FindIndex(range => range.clipIn <= time && time < range.clipOut);
            if (rangeIndex < 0)
                return;
            double clipOut = Math.Min(time + CaptureManager.GetProjectSetting().imageDuration, ranges[rangeIndex].clipOut);

            if (titleTrack == null)
            {
                // A new document has no title track: the first title makes it, and the timeline
                // gets its row. It is made before the undo snapshot, so undo keeps the track
                // that the preview's title camera shows.
                titleTrack = document.Sequence.AddTitleTrack();
                (TimelineControl._timeLineControl.DataContext as SequenceModel).OnDocumentChanged(null, null);
            }
            TitleUndoRedoItem undoItem = new TitleUndoRedoItem(TitleActionType.ClipAdd);
            undoItem.OldSequence = DocumentActions.GetReproduction(DocId);
            titleTrack.RemoveClipBetween(time, clipOut);
            foreach (Clip other in titleTrack.Clips)
            {
                if (other.ClipIn < time && other.ClipOut > time)
                {
                    other.MarkOut -= other.ClipOut - time;
                    other.ClipOut = time;
                }
                else if (other.ClipIn < clipOut && other.ClipOut > clipOut)
                {
                    other.MarkIn += clipOut - other.ClipIn;
                    other.ClipIn = clipOut;
                }
            }

            TitleClip clip = new TitleClip();
            clip.SetTitleTextList(_titleTextItems.Select(item => new TitleText(item.TitleTextSource)).ToList());
            clip.ClipIn = time;
            clip.ClipOut = clipOut;
            clip.MarkIn = 0;
            clip.MarkOut = clipOut - time;
            titleTrack.AddClip(clip, true);
            undoItem.ClipID = clip.Id;
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoItem, true);

            RefreshTitleTrack(titleTrack);
            _reset();
            PreviewControl._previewControl.SeekCurrent();
        }

        /// <summary>
        /// Takes the edited clip off the title track; its texts stay in the view as a new title.
        /// </summary>
        private void RemoveFromTrack_Click(object sender, RoutedEventArgs e)
        {
            TitleClip clip = TitleClip;
            if (clip == null)
                return;
            TitleUndoRedoItem undoItem = new TitleUndoRedoItem(TitleActionType.ClipDelete);
            undoItem.OldSequence = DocumentActions.GetReproduction(DocId);
            // Redoing the removal then puts the texts back in the view, as this does.
            undoItem.ClipID = clip.Id;
            Track titleTrack = clip.ClipTrack;
            titleTrack.RemoveClip(-1, 0, clip, true);
            HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoItem, true);

            TimelineControl._timeLineControl.RemoveCurrentSelectClip();
            RefreshTitleTrack(titleTrack);
            UpdateWithClip(clip, false);
            PreviewControl._previewControl.SeekCurrent();
        }

        private void Font_Click(object sender, RoutedEventArgs e)
        {
            FontPopup.IsOpen = true;
        }

        /// <summary>
        /// Applies change to the chosen title text, with an undo step that sets it back.
        /// </summary>
        private void ChangeFocusItem(TitleActionType actionType, Action<TitleTextItem> change)
        {
            TitleTextItem item = GetFocusItem();
            if (item == null)
                return;
            AddUndoItem(actionType, item);
            change(item);
            RefreshTimelinePreview();
        }

        private void FontFamilyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string fontFamily = FontFamilyList.SelectedItem as string;
            if (!_isFontListUpdating && fontFamily != null)
                ChangeFocusItem(TitleActionType.FontFamily, item => item.TitleTextSource.FontFamily = fontFamily);
        }

        private void FontSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isFontListUpdating && FontSizeList.SelectedItem != null)
                ChangeFocusItem(TitleActionType.FontSize, item => item.SetFontSize((int)FontSizeList.SelectedItem));
        }

        private void Bold_Click(object sender, RoutedEventArgs e)
        {
            ChangeFocusItem(TitleActionType.Blod, item => item.TitleTextSource.IsBold = item.TitleTextSource.IsBold == FontWeights.Bold ? FontWeights.Normal : FontWeights.Bold);
        }

        private void Italic_Click(object sender, RoutedEventArgs e)
        {
            ChangeFocusItem(TitleActionType.Italic, item => item.TitleTextSource.IsItalic = item.TitleTextSource.IsItalic == FontStyles.Italic ? FontStyles.Normal : FontStyles.Italic);
        }

        private void Underline_Click(object sender, RoutedEventArgs e)
        {
            ChangeFocusItem(TitleActionType.Underline, item => item.setUnderline(!item.TitleTextSource.IsUnderline));
        }

        private void ColorPicker_Click(object sender, RoutedEventArgs e)
        {
            TitleTextItem focusItem = GetFocusItem();
            Color color;
            if (focusItem != null && ColorPickerWindow.ShowDialog(out color, focusItem.FontColor, null, true))
                ChangeFocusItem(TitleActionType.Color, item => item.TitleTextSource.FontColor = color);
        }

        private void DeleteTitle_Click(object sender, RoutedEventArgs e)
        {
            TitleTextItem item = GetFocusItem();
            if (item == null)
                return;
            TitleUndoRedoItem undoItem = AddUndoItem(TitleActionType.Delete, item);
            RemoveTitleTextIndex(undoItem.TitleTextIndex);
        }
    }
}
