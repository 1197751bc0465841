/*
 * Turns title text edits into undoable steps, for texts that sit either in the title view or
 * inside a title clip on the timeline. DoAction first finds the target. When ClipID is set, the
 * target is the text at TitleTextIndex in that timeline clip; otherwise it is the TitleTextItem at
 * that index in the last title view. It then records the target's current value of the one
 * property the action type names into a new item, writes this item's stored value, and passes the
 * new item to DoActionEnd. Add and Delete swap, ClipAdd and ClipDelete swap, and the other types
 * stay the same, so each replay yields the opposite step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using MultiCamCaptureEditor.Library;
using MultiCamCaptureEditor.Model;

namespace MultiCamCaptureEditor
{
    public class TitleUndoRedoItem : BaseWithSecondaryManagerUndoRedoItem
    {
        /// <summary>
        /// Position of the text in the view's item list or in the clip's text list. Add and Delete
        /// also use it as the remove and insert position.
        /// </summary>
        private int _titleTextIndex = 0;
        private TitleActionType _titleActionType;
        /// <summary>
        /// Holds the stored property values. Each property case reads only the fields it names; for
        /// example, a Blod step uses only IsBold.
        /// </summary>
        private TitleText _copyTitleText;
        /// <summary>
        /// Texts captured for a Clear step, restored together with _titleClip.
        /// </summary>
        private List<TitleText> _TitleTexts = new List<TitleText>();
        private Clip _titleClip;
        /// <summary>
        /// Starts at 1 and is used only for the first track lookup. The timeline-clip path switches
        /// to the title track.
        /// </summary>
        private ulong _trackId = 1;
        /// <summary>
        /// ulong.MaxValue means the text is not on a timeline clip. Both constructors set it.
        /// </summary>
        private ulong _clipId;

        public TitleUndoRedoItem()
            : base(ActionType.TitleAction)
        {
            _copyTitleText = new TitleText();
            _clipId = ulong.MaxValue;
        }

        public TitleUndoRedoItem(TitleActionType titleActionType)
            : base(ActionType.TitleAction)
        {
            _titleActionType = titleActionType;
            _copyTitleText = new TitleText();
            _clipId = ulong.MaxValue;
        }

        public int TitleTextIndex
        {
            get { return _titleTextIndex; }
            set { _titleTextIndex = value; }
        }
        public TitleText CopyTitleText
        {
            get { return _copyTitleText; }
            // The setter calls Copy on the held instance instead of replacing the reference.
            set { _copyTitleText.Copy(value); }
        }
        public TitleActionType TitleActionType
        {
            get { return _titleActionType; }
            set { _titleActionType = value; }
        }

        public ulong TrackID
        {
            get { return _trackId; }
            set { _trackId = value; }
        }

        public ulong ClipID
        {
            get { return _clipId; }
            set { _clipId = value; }
        }
        public Clip TitleClip
        {
            get { return _titleClip; }
            set { _titleClip = value; }
        }

        public List<TitleText> TitleTexts
        {
            get { return _TitleTexts; }
            set { _TitleTexts = value; }
        }

        public override void DoAction()
        {
            TitleUndoRedoItem newUndoItem = new TitleUndoRedoItem();
            // The manager carries over to the opposite step.
            newUndoItem.Manager = Manager;
            newUndoItem.TitleTextIndex = _titleTextIndex; // 文字框在 TextBoxLsit 中的 Index
            newUndoItem.ClipID = ClipID; // 处理 时间线上面已有的文字框
            // Uses the latest document id, while ClipAdd and ClipDelete take their snapshot from
            // the main window's DocId.
            int _docId = DocumentManager.GetLatestDocuemntID();
            Document _document = DocumentManager.GetDocument(_docId);
            Sequence _sequence = _document.Sequence;
            TitleClip _clip = null;
            TitleText TitleText = null;
            Track _track = _sequence.GetTrack(_trackId);

            // When the last title view is not visible, a click is raised on the library's title
            // toggle button before any item is looked up.
            if (!TitleViewControl._titleViewControls.Last().IsVisible)
            {
                LibraryControl._libraryControl.TittleToggleButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }

            TitleTextItem item = null;
            // 处理 时间线上的文字框
            if (ClipID != ulong.MaxValue)
            {
                // The clip is looked up on the title track, not on the track fetched through
                // _trackId.
                _track = _sequence.GetTitleTrack();
                _clip = _track.GetClip(-1, ClipID) as TitleClip;
                // If the clip is the one the last title view already shows, _clip is cleared, so
                // the edit goes through the view's items below instead of the clip data.
                if (_clip == TitleViewControl._titleViewControls.Last().TitleClip)
                {
                    _clip = null;
                }
                else if (_clip != null)
                {
                    // 根据 newUndoItem.TitleTextIndex 找到对应的Title
                    _clip.GetTitleText(ref TitleText, TitleTextIndex);
                }
            }

            // The view item is used only when no clip was resolved and the index is in range. For
            // example, index 3 with 3 items leaves item null.
            if (_clip == null && TitleViewControl._titleViewControls.Last().TitleTextItems.Count > _titleTextIndex)
            {
                item = TitleViewControl._titleViewControls.Last().TitleTextItems.ElementAt(_titleTextIndex);
            }

            newUndoItem.TrackID = TrackID;

            switch (_titleActionType)
            {
                // Each property case follows one pattern: copy the target's current value into
                // newUndoItem.CopyTitleText, then write the stored value. The clip branch changes
                // data only; the view branch also calls setFocus on the item in the last title
                // view. These cases need either TitleText or item to have been found.
                case TitleActionType.Move:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Move;
                        if (TitleText != null)
                        {
                            // Move records Left, Top and TitleTextPos together.
                            newUndoItem.CopyTitleText.Left = TitleText.Left;
                            newUndoItem.CopyTitleText.Top = TitleText.Top;
                            newUndoItem.CopyTitleText.TitleTextPos = TitleText.TitleTextPos;

                            TitleText.Left = CopyTitleText.Left;
                            TitleText.Top = CopyTitleText.Top;
                            TitleText.TitleTextPos = CopyTitleText.TitleTextPos;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.Left = item.TitleTextSource.Left;
                            newUndoItem.CopyTitleText.Top = item.TitleTextSource.Top;
                            newUndoItem.CopyTitleText.TitleTextPos = item.TitleTextSource.TitleTextPos;
                            // In the view, TitleTextPos is set on the source, and the position
                            // changes through MoveTo rather than through the fields.
                            item.TitleTextSource.TitleTextPos = _copyTitleText.TitleTextPos;
                            item.MoveTo(_copyTitleText.Left, _copyTitleText.Top);
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Edit:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Edit;
                        if (TitleText != null)
                        {
                            // Copy takes the whole TitleText, not just the string.
                            newUndoItem.CopyTitleText.Copy(TitleText);
                            // The stored CharSetList goes in with the text. The current text and
                            // its formatting are read back for the opposite step.
                            TitleText.SetText(_copyTitleText.TextStr,_copyTitleText.CharSetList);
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.Copy(item.TitleTextSource);
                            // Replaces the copied string with the edit box's current text.
                            newUndoItem.CopyTitleText.TextStr = item.TitleTextEditBox.Text;
                            item.SetText(_copyTitleText.TextStr,_copyTitleText.CharSetList);
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Blod:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Blod;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.IsBold = TitleText.IsBold;
                            TitleText.IsBold = _copyTitleText.IsBold;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.IsBold = item.TitleTextSource.IsBold;
                            item.TitleTextSource.IsBold = _copyTitleText.IsBold;
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Underline:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Underline;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.IsUnderline = TitleText.IsUnderline;
                            TitleText.IsUnderline = _copyTitleText.IsUnderline;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.IsUnderline = item.TitleTextSource.IsUnderline;
                            // Underline and font size go through item methods in the view. Bold,
                            // family, italic, speed, animation, alignment and color are set on
                            // TitleTextSource directly.
                            item.setUnderline(_copyTitleText.IsUnderline);
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.FontSize:
                    {
                        newUndoItem.TitleActionType = TitleActionType.FontSize;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.FontSize = TitleText.FontSize;
                            TitleText.FontSize = _copyTitleText.FontSize;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.FontSize = item.TitleTextSource.FontSize;
                            item.SetFontSize(_copyTitleText.FontSize);
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.FontFamily:
                    {
                        newUndoItem.TitleActionType = TitleActionType.FontFamily;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.FontFamily = TitleText.FontFamily;
                            TitleText.FontFamily = _copyTitleText.FontFamily;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.FontFamily = item.TitleTextSource.FontFamily;
                            item.TitleTextSource.FontFamily = _copyTitleText.FontFamily;
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Italic:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Italic;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.IsItalic = TitleText.IsItalic;
                            TitleText.IsItalic = _copyTitleText.IsItalic;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.IsItalic = item.TitleTextSource.IsItalic;
                            item.TitleTextSource.IsItalic = _copyTitleText.IsItalic;
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Speed:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Speed;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.AnimationSpeed = TitleText.AnimationSpeed;
                            TitleText.AnimationSpeed = _copyTitleText.AnimationSpeed;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.AnimationSpeed = item.TitleTextSource.AnimationSpeed;
                            item.TitleTextSource.AnimationSpeed = _copyTitleText.AnimationSpeed;
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Animation:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Animation;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.AnimationType = TitleText.AnimationType;
                            TitleText.AnimationType = _copyTitleText.AnimationType;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.AnimationType = item.TitleTextSource.AnimationType;
                            item.TitleTextSource.AnimationType = _copyTitleText.AnimationType;
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Alignment:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Alignment;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.Alignment = TitleText.Alignment;
                            TitleText.Alignment = _copyTitleText.Alignment;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.Alignment = item.TitleTextSource.Alignment;
                            item.TitleTextSource.Alignment = _copyTitleText.Alignment;
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Color:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Color;
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.FontColor = TitleText.FontColor;
                            TitleText.FontColor = _copyTitleText.FontColor;
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.FontColor = item.TitleTextSource.FontColor;
                            item.TitleTextSource.FontColor = _copyTitleText.FontColor;
                            TitleViewControl._titleViewControls.Last().setFocus(item, true);
                        }

                        break;
                    }
                case TitleActionType.Delete:
                    {
                        // Delete is undone by putting the stored text back at TitleTextIndex,
                        // either into the resolved clip's list or through the view's AddTitle. The
                        // opposite step is Add.
                        newUndoItem.TitleActionType = TitleActionType.Add;
                        if (_clip != null)
                        {
                            // The held _copyTitleText instance itself is inserted.
                            _clip.GetTitleTextList().Insert(TitleTextIndex, _copyTitleText);
                        }
                        else
                        {
                            LibraryControl._libraryControl.titleViewControl.AddTitle(_copyTitleText, _titleTextIndex);
                        }

                        break;
                    }
                case TitleActionType.Add:
                    {
                        newUndoItem.TitleActionType = TitleActionType.Delete;
                        // A full copy is recorded before removal so that the opposite Delete can
                        // put it back at the same index.
                        if (TitleText != null)
                        {
                            newUndoItem.CopyTitleText.Copy(TitleText);
                            _clip.GetTitleTextList().RemoveAt(TitleTextIndex);
                        }
                        else
                        {
                            newUndoItem.CopyTitleText.Copy(item.TitleTextSource);
                            LibraryControl._libraryControl.titleViewControl.RemoveTitleTextIndex(TitleTextIndex);
                        }

                        break;
                    }
                case TitleActionType.Clear:
                    {
                        // Clear is its own opposite: the view's current texts and clip are
                        // recorded, then the stored set replaces them.
                        newUndoItem.TitleActionType = TitleActionType.Clear;
                        foreach (TitleTextItem copyItem in LibraryControl._libraryControl.titleViewControl.TitleTextItems)
                        {
                            // The list holds the items' TitleTextSource objects, not copies.
                            newUndoItem._TitleTexts.Add(copyItem.TitleTextSource);
                        }

                        newUndoItem._titleClip = LibraryControl._libraryControl.titleViewControl.TitleClip;

                        // A null stored clip means the view held a plain list; otherwise the
                        // stored clip is loaded again.
                        if (_titleClip == null)
                            LibraryControl._libraryControl.titleViewControl.UpdateWithList(_TitleTexts);
                        else
                            LibraryControl._libraryControl.titleViewControl.UpdateWithClip(_titleClip,true);

                        break;
                    }
                case TitleActionType.ClipAdd:
                    {
                        // ClipAdd and ClipDelete undo each other. When a timeline clip was
                        // resolved, the view is loaded from it first.
                        newUndoItem.TitleActionType = TitleActionType.ClipDelete;
                        if (_clip != null)
                        {
                            LibraryControl._libraryControl.titleViewControl.UpdateWithClip(_clip, false);
                        }

                        // The current sequence is captured before UpdateSequence replaces it with
                        // this item's OldSequence. Doing these in the other order would record the
                        // restored sequence, and the opposite step would change nothing.
                        newUndoItem.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
                        DocumentActions.UpdateSequence(OldSequence, ulong.MaxValue);
                        break;
                    }
                case TitleActionType.ClipDelete:
                    {
                        newUndoItem.TitleActionType = TitleActionType.ClipAdd;
                        // The view is cleared of any clip before the sequence is swapped.
                        LibraryControl._libraryControl.titleViewControl.UpdateWithClip(null, true);
                        newUndoItem.OldSequence = DocumentActions.GetReproduction(MainWindow._mainWindow.DocId);
                        DocumentActions.UpdateSequence(OldSequence, ulong.MaxValue);
                        break;
                    }
            }

            DoActionEnd(newUndoItem);
        }
    }
}
