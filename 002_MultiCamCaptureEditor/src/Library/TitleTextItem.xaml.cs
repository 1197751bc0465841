/*
 * Implements a title text box placed on a canvas that can be chosen, dragged and edited in place.
 * It keeps a TitleText model's position, text, font size, colour, underline and per-character
 * charset list in step with the on-screen TextBox. Mouse handlers drive a chosen/editing state: a
 * first click chooses the item and starts a drag, a double click enters editing, and a triple
 * click selects all. In preview mode, positions and font sizes are multiplied by 1.5625 for
 * display and scaled back by 0.64 when stored. Optional owner callbacks report placement, focus
 * requests, finished moves and finished edits, and a linked copy item is moved together with this
 * one.
 */
using MultiCamCaptureEditor.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace MultiCamCaptureEditor.Library
{
    public partial class TitleTextItem : UserControl, INotifyPropertyChanged
    {
        #region Dll Import
        /// <summary>
        /// Native export whose byte result is widened to uint and stored for every typed character
        /// in TitleTextEditBox_TextChanged.
        /// </summary>
        [DllImport("CaptureUtils.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern byte GetCharSet();

        /// <summary>
        /// Returns true when the native side has written a charset into the ref argument; on false
        /// the caller falls back to GuessCJKFromUnicode.
        /// </summary>
        [DllImport("CaptureUtils.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool GuessCharsetFromUnicode(char uni, ref uint charset);

        /// <summary>
        /// Second-stage guess for pasted characters; the caller gives res and prevCJK the same
        /// fresh starting value for every character, so nothing carries over between characters.
        /// </summary>
        [DllImport("CaptureUtils.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GuessCJKFromUnicode(char uni, ref uint charset, ref uint prevCJK);
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the TextFontSize setter calls this in this class.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #region fields

        /// <summary>
        /// Owner callbacks, each invoked only when set: InitLocation after the item is placed on
        /// load, MoveActionEnd with the position before a drag that really moved, EditActionEnd
        /// with a snapshot taken before an edit that changed the text, and SetFocus on clicks,
        /// focus and editing. The bool results are ignored here.
        /// </summary>
        public delegate bool InitLocation(TitleTextItem titleTextItem);
        public InitLocation itemInitLocation = null;
        public delegate void MoveActionEnd(TitleTextItem titleTextItem, double left, double top);
        public MoveActionEnd moveActionEnd = null;
        public delegate void EditActionEnd(TitleTextItem titleTextItem, TitleText oldText);
        public EditActionEnd editActionEnd = null;
        public delegate bool SetFocus(TitleTextItem titleTextItem, bool forceFocus = false);
        public SetFocus itemSetFocus = null;
        public TitleViewControl parentView = null;
        /// <summary>
        /// Links the two items made by the copy constructor; dragging one also moves the other on
        /// its canvas and writes the same position into its model.
        /// </summary>
        public TitleTextItem CopyTitleTextItem = null;
        private TitleText _titleTextSource = null;
        /// <summary>
        /// Pointer position inside this control, recorded when the drag starts.
        /// </summary>
        private Point presentPoint;
        private bool _isPreview;
        /// <summary>
        /// Set when a click starts a drag and cleared on release; Title_Move moves the item only
        /// while this is set and the left button is down.
        /// </summary>
        private bool MoveFlag = false;
        private double _FontSize = 14;
        /// <summary>
        /// Preview-area offset on the canvas: it is added after scaling to get the display position
        /// and subtracted before scaling back.
        /// </summary>
        private double _preLeft = 0;
        private double _preTop = 0;
        private bool _isChosed = false;
        private bool _isEditing = false;
        /// <summary>
        /// Model position at drag start; it is passed to moveActionEnd when the drag ends somewhere
        /// else.
        /// </summary>
        private double _leftBeforeMove = 0;
        private double _topBeforeMove = 0;
        /// <summary>
        /// Model snapshot taken when editing starts and compared with the box text when editing
        /// ends.
        /// </summary>
        private TitleText _textBeforeEdit = new TitleText();
        /// <summary>
        /// Set by OnPaste before the TextChanged the paste causes, so that change gets
        /// per-character charset guesses; cleared after each tracked change.
        /// </summary>
        private bool _isPasting = false;
        /// <summary>
        /// False while text is set from code, so TextChanged leaves CharSetList alone during init
        /// and SetText.
        /// </summary>
        private bool _fireTextChange = true;
        #endregion

        #region property

        public bool IsPreview
        {
            get
            {
                return _isPreview;
            }
            set
            {
                if (_isPreview != value)
                {
                    _isPreview = value;
                }
            }
        }

        #endregion

        public bool IsNewTitle = false;

        public TitleTextItem()
        {
            InitializeComponent();
            _titleTextSource = new TitleText();
            init();
        }

        /// <summary>
        /// The new item shares the source item's TitleText instance rather than copying it, and the
        /// two items reference each other through CopyTitleTextItem.
        /// </summary>
        public TitleTextItem(TitleTextItem titleTextItem)
        {
            InitializeComponent();
            _isPreview = titleTextItem.IsPreview;
            _titleTextSource = titleTextItem.TitleTextSource;
            TextFontSize = titleTextItem.TextFontSize;
            PreLeft = titleTextItem.PreLeft;
            PreTop = titleTextItem.PreTop;
            titleTextItem.CopyTitleTextItem = this;
            CopyTitleTextItem = titleTextItem;
            init();
        }

        /// <summary>
        /// Mouse handlers are added with handledEventsToo set to true, so they still run when the
        /// TextBox has already marked the event handled.
        /// </summary>
        private void init()
        {
            _fireTextChange = false;
            TitleTextEditBox.AddHandler(Border.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Title_Click), true);
            TitleTextEditBox.AddHandler(Border.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Title_Release), true);
            TitleTextEditBox.AddHandler(Border.MouseMoveEvent, new MouseEventHandler(Title_Move), true);
            // This assignment raises TextChanged while _fireTextChange is false, so the model's
            // charset list is not changed by the initial load.
            TitleTextEditBox.Text = _titleTextSource.TextStr;
            setUnderline(_titleTextSource.IsUnderline);
            DataObject.AddPastingHandler(TitleTextEditBox, OnPaste);
            _fireTextChange = true;
        }

        /// <summary>
        /// Does nothing while editing, so the TextBox handles caret placement itself. A first click
        /// on an unchosen item chooses it. A double click enters editing and returns before any
        /// drag begins. Any other click falls through to start a drag.
        /// </summary>
        private void Title_Click(object sender, MouseButtonEventArgs e)
        {
            if (_isEditing)
            {
                // no action
            }
            else
            {
                if (!_isChosed && e.ClickCount == 1)
                {
                    SetChosed();
                    Mouse.OverrideCursor = Cursors.Hand;
                    itemSetFocus?.Invoke(this, false);
                }
                else if (e.ClickCount == 2)
                {
                    setReadOnly(false);
                    itemSetFocus?.Invoke(this, false);
                    SetEditing(true);
                    TitleTextEditBox.SelectionLength = 0;
                    // With snap set to true, the nearest character index is returned even when the
                    // point is not over a character, so the caret lands where the user
                    // double-clicked.
                    TitleTextEditBox.CaretIndex = TitleTextEditBox.GetCharacterIndexFromPoint(Mouse.GetPosition(TitleTextEditBox), true);
                    return;
                }
                // move action
                Canvas c = this.Parent as Canvas;
                // Records the grab point and the model position so Title_Release can tell whether
                // the item actually moved.
                presentPoint = e.GetPosition(this);
                MoveFlag = true;
                e.Handled = true;
                _leftBeforeMove = _titleTextSource.Left;
                _topBeforeMove = _titleTextSource.Top;
            }
        }

        /// <summary>
        /// Enters editing with all text selected and also marks the item chosen; used for new
        /// titles on load and for triple clicks.
        /// </summary>
        public void SelectAll()
        {
            setReadOnly(false);
            itemSetFocus?.Invoke(this, false);
            SetEditing(true);
            _isChosed = true;
            TitleTextEditBox.Focus();
            TitleTextEditBox.SelectAll();
        }

        private void Title_Release(object sender, MouseButtonEventArgs e)
        {
            if (MoveFlag)
            {
                // Reports a move only when the model position changed, so a click without motion
                // produces no moveActionEnd call.
                if (_leftBeforeMove != _titleTextSource.Left || _topBeforeMove != _titleTextSource.Top) moveActionEnd?.Invoke(this, _leftBeforeMove, _topBeforeMove);
            }
            MoveFlag = false;
            e.Handled = true;
        }

        /// <summary>
        /// Applies no preview scaling or offset: the same numbers go to Canvas.Left/Top and to the
        /// model.
        /// </summary>
        public void MoveTo(double left, double top)
        {
            this.SetValue(Canvas.LeftProperty, left);
            this.SetValue(Canvas.TopProperty, top);
            _titleTextSource.Left = left;
            _titleTextSource.Top = top;
        }

        private void Title_Move(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            // Any move over a chosen item that is not being edited clears the selection and makes
            // the box read-only, even with no button pressed.
            if (!_isChosed || _isEditing)
                return;
            TitleTextEditBox.SelectionLength = 0;
            setReadOnly(true);
            Canvas c = this.Parent as Canvas;
            Point currentPoint = e.GetPosition(this);
            if (e.LeftButton == MouseButtonState.Pressed && MoveFlag)
            {
                double left = (double)this.GetValue(Canvas.LeftProperty);
                double top = (double)this.GetValue(Canvas.TopProperty);
                // The control moves with the pointer, so the pointer's offset from the grab point
                // stays small and is added on each step. Example: grab at (10,5), pointer now at
                // (13,5), so Left 200 becomes 203.
                left += currentPoint.X - presentPoint.X;
                top += currentPoint.Y - presentPoint.Y;
                this.SetValue(Canvas.LeftProperty, left);
                this.SetValue(Canvas.TopProperty, top);
                if (CopyTitleTextItem != null)
                {
                    CopyTitleTextItem.SetValue(Canvas.LeftProperty, left);
                    CopyTitleTextItem.SetValue(Canvas.TopProperty, top);
                }
                if (_isPreview)
                {
                    // 0.64 is 1 / 1.5625 and turns a preview position, less the preview offset,
                    // back into source units. For example, with no offset a preview left of 100 is
                    // stored as 64.
                    _titleTextSource.Left = (left - _preLeft) * 0.64;
                    _titleTextSource.Top = (top - _preTop) * 0.64;
                    if (CopyTitleTextItem != null)
                    {
                        CopyTitleTextItem._titleTextSource.Left = (left - _preLeft) * 0.64;
                        CopyTitleTextItem._titleTextSource.Top = (top - _preTop) * 0.64;
                    }
                }
                else
                {
                    // Outside preview, display and model coordinates are the same.
                    _titleTextSource.Left = left;
                    _titleTextSource.Top = top;
                    if (CopyTitleTextItem != null)
                    {
                        CopyTitleTextItem._titleTextSource.Left = left;
                        CopyTitleTextItem._titleTextSource.Top = top;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the given TitleText directly as the model, so changes made here are visible to
        /// anyone else holding that instance.
        /// </summary>
        public TitleTextItem(TitleText titleText)
        {
            InitializeComponent();
            _titleTextSource = titleText;
            init();
        }

        /// <summary>
        /// Display font size, which notifies listeners on change. It is the model size times 1.5625
        /// in preview mode and equal to the model size otherwise.
        /// </summary>
        public double TextFontSize
        {
            get
            {
                return _FontSize;
            }
            set
            {
                if (_FontSize != value)
                {
                    _FontSize = value;
                    OnPropertyChanged("TextFontSize");
                }
            }
        }


        public TitleText TitleTextSource
        {
            get
            {
                return _titleTextSource;
            }
            // Replaces only the reference; the box text, colour and underline are not refreshed
            // from the new model.
            set
            {
                _titleTextSource = value;
            }
        }

        public bool IsFocus()
        {
            return TitleTextEditBox.IsFocused;
        }


        private void TitleTextEditBox_GotFocus(object sender, RoutedEventArgs e)
        {
            itemSetFocus?.Invoke(this, false);
        }

        /// <summary>
        /// Sets the text and the charset list together with change tracking off, so the list is a
        /// copy of the given one and is not rebuilt by TextChanged. Later edits index CharSetList
        /// by text offset, so the list should hold one entry per character of str.
        /// </summary>
        public void SetText(string str, List<uint> charsetList)
        {
            _fireTextChange = false;
            TitleTextEditBox.Text = str;
            TitleTextSource.TextStr = str;
            TitleTextSource.CharSetList = new List<uint>(charsetList);
            _fireTextChange = true;
        }

        public void SetFontColor(Color color)
        {
            _titleTextSource.FontColor = color;
            TitleTextEditBox.Foreground = new SolidColorBrush(color);
        }

        public Color FontColor
        {
            get
            {
                return _titleTextSource.FontColor;
            }
        }

        public TextAlignment Alignment
        {
            get
            {
                return _titleTextSource.Alignment;
            }
        }

        /// <summary>
        /// The model keeps the unscaled size. Example: size 20 is shown at 31.25 in preview mode
        /// and at 20 otherwise.
        /// </summary>
        public void SetFontSize(int size)
        {
            _titleTextSource.FontSize = size;
            if (_isPreview) TextFontSize = size * 1.5625;
            else TextFontSize = size;
        }

        public double PreLeft
        {
            get { return _preLeft; }
            set
            {
                if (!_preLeft.Equals(value))
                    _preLeft = value;
            }
        }
        public double PreTop
        {
            get { return _preTop; }
            set
            {
                if (!_preTop.Equals(value)) _preTop = value;
            }
        }

        /// <summary>
        /// Converts the model position to the display position once the control has loaded.
        /// Example: in preview, model Left 64 with PreLeft 10 gives a display left of 64×1.5625+10
        /// = 110. The 1600 width cap is 1024×1.5625, so it scales the same way.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            double displayLeft, displayTop;
            if (_isPreview)
            {
                displayLeft = _titleTextSource.Left * 1.5625 + _preLeft;
                displayTop = _titleTextSource.Top * 1.5625 + _preTop;
                TextFontSize = _titleTextSource.FontSize * 1.5625;
                TitleTextEditBox.MaxWidth = 1600;
            }
            else
            {
                displayLeft = _titleTextSource.Left;
                displayTop = _titleTextSource.Top;
                TextFontSize = _titleTextSource.FontSize;
                TitleTextEditBox.MaxWidth = 1024;
            }
            this.SetValue(Canvas.LeftProperty, displayLeft);
            this.SetValue(Canvas.TopProperty, displayTop);
            itemInitLocation?.Invoke(this);
            this.DataContext = this.TitleTextSource;
            TitleTextEditBox.IsReadOnly = true;
            // Runs after the box is made read-only, so a new title goes straight into editing with
            // its text selected.
            if (IsNewTitle) SelectAll();
        }

        /// <summary>
        /// Disabling clears the editing flag directly rather than through SetEditing, so no
        /// editActionEnd is raised and the border is not changed.
        /// </summary>
        public void setEnable(bool isEnable)
        {
            if (!isEnable) _isEditing = false;
            TitleTextEditBox.IsEnabled = isEnable;
        }

        public void setReadOnly(bool isReadOnly)
        {
            TitleTextEditBox.IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// Returns false and leaves the model untouched when the box is empty; otherwise it copies
        /// the box text into the model.
        /// </summary>
        public bool updateText()
        {
            string str = TitleTextEditBox.Text;
            if (str.Length == 0)
            {
                return false;
            }
            _titleTextSource.TextStr = str;
            return true;
        }

        public void setUnderline(bool bUnderline)
        {
            _titleTextSource.IsUnderline = bUnderline;
            if (bUnderline)
            {
                TitleTextEditBox.SetValue(TextBox.TextDecorationsProperty, TextDecorations.Underline);
            }
            else
            {
                TitleTextEditBox.ClearValue(TextBox.TextDecorationsProperty);
            }
        }

        /// <summary>
        /// Hides the border and resets its stroke to blue, the colour shown when the pointer hovers
        /// over an unchosen item.
        /// </summary>
        public void Unchosed()
        {
            _isChosed = false;
            setReadOnly(true);
            realBorder.Opacity = 0d;
            realBorder.Stroke = new SolidColorBrush(Colors.Blue);
        }

        public void SetChosed()
        {
            _isChosed = true;
            realBorder.Stroke = new SolidColorBrush(Colors.LightYellow);
            realBorder.Opacity = 1d;
            TitleTextEditBox.SelectionLength = 0;
        }

        /// <summary>
        /// Entering editing snapshots the model. Leaving editing compares that snapshot with the
        /// box text. Only when editing was on, the text differs and editActionEnd is set does the
        /// owner receive the old snapshot; the model text is then updated and a new snapshot is
        /// taken. In both cases the main window's IsTextInput follows the new state.
        /// </summary>
        public void SetEditing(bool isEditing)
        {
            bool wasEditing = _isEditing;
            _isEditing = isEditing;
            if (isEditing)
            {
                realBorder.Stroke = new SolidColorBrush(Colors.White);
                realBorder.StrokeDashArray = null;
                realBorder.Opacity = 1d;
                Mouse.OverrideCursor = null;

                _textBeforeEdit.Copy(_titleTextSource);
            }
            else
            {
                setReadOnly(true);
                realBorder.StrokeDashArray = new DoubleCollection() { 2, 2, 2, 2 };
                realBorder.Opacity = 0d;

                if (wasEditing && _textBeforeEdit.TextStr != TitleTextEditBox.Text && editActionEnd != null)
                {
                    editActionEnd(this, _textBeforeEdit);
                    TitleTextSource.TextStr = TitleTextEditBox.Text;
                    _textBeforeEdit.Copy(_titleTextSource);
                }
                if (TitleTextEditBox.IsFocused)
                {
                    // Moving focus raises LostFocus, which calls SetEditing(false) again;
                    // _isEditing is already false by then, so wasEditing blocks a second
                    // editActionEnd.
                    TitleTextEditBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            MainWindow._mainWindow.IsTextInput = isEditing;
        }

        private void titleBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            // Only items that are neither chosen nor being edited, and not in preview, show the
            // hover border; chosen items show a hand cursor instead.
            if (!_isChosed && !_isEditing && !_isPreview)
            {
                realBorder.Opacity = 1d;
                Mouse.OverrideCursor = null;
            }
            if (_isChosed && !_isEditing) Mouse.OverrideCursor = Cursors.Hand;
        }

        private void titleBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isChosed && !_isEditing && !_isPreview) realBorder.Opacity = 0d;
            Mouse.OverrideCursor = null;
        }

        private void TitleTextEditBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ending editing hides the border, so a chosen item gets its chosen border back
            // afterwards.
            SetEditing(false);
            if (_isChosed) SetChosed();
        }

        /// <summary>
        /// Keeps CharSetList at one entry per character by applying each TextChange at its offset:
        /// removed ranges are cut out and added ranges are filled in. Typed text gets the single
        /// current charset from GetCharSet, while pasted text is guessed character by character.
        /// Example: typing 2 characters at offset 3 of a 5-character text inserts two copies of the
        /// charset at index 3, giving 7 entries.
        /// </summary>
        private void TitleTextEditBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_fireTextChange) return;
            TextBox box = sender as TextBox;
            ICollection<TextChange> textChangeCollection = e.Changes;
            if (!_isPasting)
            {
                uint charset = GetCharSet();
                foreach (TextChange change in textChangeCollection)
                {
                    if (change.RemovedLength > 0)
                        _titleTextSource.CharSetList.RemoveRange(change.Offset, change.RemovedLength);
                    if (change.AddedLength > 0)
                        _titleTextSource.CharSetList.InsertRange(change.Offset, Enumerable.Repeat<uint>(charset, change.AddedLength).ToList());
                }
            }
            else
            {
                foreach (TextChange change in textChangeCollection)
                {
                    if (change.RemovedLength > 0)
                        _titleTextSource.CharSetList.RemoveRange(change.Offset, change.RemovedLength);
                    if (change.AddedLength > 0)
                    {
                        // Added characters are read from the box's current text at change.Offset
                        // plus i.
                        string changeText = box.Text;
                        for (int i=0;i<change.AddedLength;i++)
                        {
                            char uni = changeText[change.Offset + i];
                            uint res = 0x88;
                            uint prevCJK = 0x88;
                            if (!GuessCharsetFromUnicode(uni, ref res))
                                GuessCJKFromUnicode(uni, ref res, ref prevCJK);
                            _titleTextSource.CharSetList.Insert(change.Offset + i, res);
                        }
                    }
                }
            }
            // Reset so that the next change is treated as typed unless another paste sets the flag
            // again.
            _isPasting = false;
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            _isPasting = true;
        }

        /// <summary>
        /// PreviewMouseDown tunnels before the bubbling MouseLeftButtonDown, so on a triple click
        /// SelectAll sets the editing flag first and Title_Click then does nothing for that click.
        /// </summary>
        private void TitleTextEditBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3)
            {
                SelectAll();
            }
        }
    }
    #region other class
    /// <summary>
    /// Pairs a font family name with the FontFamily built from it once in the constructor, and
    /// exposes both as read-only values.
    /// </summary>
    public class FontFamilyStr
    {
        private FontFamily _fontfamilyname;
        private string _strFontFamily = "";
        public FontFamilyStr(string str)
        {
            _strFontFamily = str;
            _fontfamilyname = new FontFamily(str);
        }
        public string name
        {
            get { return _strFontFamily; }
        }

        public FontFamily fontfamilyname
        {
            get { return _fontfamilyname; }
        }
    }
    #endregion
}
