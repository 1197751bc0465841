/*
 * Shows one camera's live frames inside a preview canvas and, when the camera is
 * picture-in-picture (PIP), lets the user move it and resize it with edge, corner and
 * aspect-locked source-corner thumbs. Frames arrive through UpdateIopBitmap, which reuses or
 * reallocates an IopBitmap that matches the frame size and points the Thumbnail image at it. Move
 * and resize handlers change Canvas.Left/Top and the HostBorder size, and repeat each change on an
 * optional copy camera. UpdatePIPTrackInfo then writes the resulting canvas-relative fractions
 * into the track's PIPPosition in the current document. A pointer release or thumb release pushes
 * an undo item holding the position from before the change.
 */
namespace MultiCamCaptureEditor
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using MultiCamCaptureEditor.Library;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for PreviewCamera.xaml
    /// </summary>
    public sealed partial class PreviewCamera : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged for IsPIP, ThumbVis and SourceThumbVis only; every
        /// other property here changes without notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Private Attributes

        /// <summary>
        /// Determines if the host is pressed
        /// </summary>
        private bool _isPressed = false;

        /// <summary>
        /// The x coordinate of the pointer when it is pressed
        /// </summary>
        private double _pointerStartX = 0;

        /// <summary>
        /// The y coordinate of the pointer when it is pressed
        /// </summary>
        private double _pointerStartY = 0;

        /// <summary>
        /// The layer this camera is on
        /// </summary>
        private int _layer = 0;

        /// <summary>
        /// The IoBitmap of this camera
        /// </summary>
        IopBitmap mIopBitmap = null;

        /// <summary>
        /// If true, the preview camera has been shown already, and height, width, and x and y will not be
        /// calculated based on the bounds.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// The width of the input source bitmap of this camera
        /// </summary>
        private double _sourceWidth = 1;

        /// <summary>
        /// The height of the input source bitmap of this camera
        /// </summary>
        private double _sourceHeight = 1;

        /// <summary>
        /// Indicates whether it is a Keystroke path
        /// </summary>
        bool _isKeystroke = false;

        /// <summary>
        /// Indicates whether it is a PIP track
        /// </summary>
        bool _isPip = false;

        /// <summary>
        /// PIP position
        /// </summary>
        PipPosition _position = new PipPosition(0, 0, 1, 1);

        /// <summary>
        /// The visibility of Thumb
        /// </summary>
        private Visibility _thumbVis = Visibility.Collapsed;

        /// <summary>
        /// The visibility of SourceThumb
        /// </summary>
        private Visibility _sourcethumbVis = Visibility.Collapsed;

        /// <summary>
        /// Preview camera before resize position
        /// </summary>
        private PipPosition _beforeResizePosition;

        /// <summary>
        /// Whether the camera is being resized
        /// </summary>
        private bool isSourceResiez = false;

        #endregion Private Attributes

        /// <summary>
        /// PreviewCamera constructor
        /// </summary>
        /// <param name="isPIP">Whether the camera is a PIP camera</param>
        public PreviewCamera(bool isPIP, TitleViewControl TitleView = null)
        {
            // InitializeComponent must run before IsPIP is assigned, because a true IsPIP
            // subscribes to the named XAML elements (HostBorder and the thumbs) that
            // InitializeComponent creates.
            InitializeComponent();
            // Each new camera takes the next value of the shared static counter, so layers follow
            // creation order: the first camera built gets 0, the second 1, and so on.
            _layer = counter++;
            // A true value wires the PIP handlers, shows the edge thumbs and collapses the
            // control; see the IsPIP setter.
            IsPIP = isPIP;
        }

        /// <summary>
        /// PreviewCamera constructor
        /// </summary>
        /// <param name="camera">The PreviewCamera to be copied from</param>
        public PreviewCamera(PreviewCamera camera)
        {
            // The copying constructor does not advance the static counter; it reuses the source
            // camera's layer instead.
            InitializeComponent();
            // Height and Width size the whole control, while CameraWidth and CameraHeight size
            // HostBorder inside it; both pairs are copied.
            this.Height = camera.Height;
            this.Width = camera.Width;
            CameraWidth = camera.CameraWidth;
            CameraHeight = camera.CameraHeight;
            // Writes the backing field directly because TrackId's setter does nothing extra.
            _trackId = camera.TrackId;
            // IsPIP runs before Visibility is copied: a true IsPIP collapses the control, and the
            // later Visibility assignment restores the source camera's state. Swapping these lines
            // would leave every PIP copy hidden.
            IsPIP = camera.IsPIP;
            IsBlack = camera.IsBlack;
            IsBlank = camera.IsBlank;
            _layer = camera.Layer;
            // X and Y set the Canvas attached properties, which keep their values even before this
            // control is added to a Canvas.
            X = camera.X;
            Y = camera.Y;
            // Links the copy back to the source, so every move and resize made on this copy is
            // repeated on the source camera.
            _copyCamera = camera;
            this.Visibility = camera.Visibility;
            // PipPosition is a class (it is assigned null elsewhere), so this shares the source
            // camera's position object rather than duplicating it.
            Position = camera.Position;
            SourceThumbVis = camera.SourceThumbVis;
        }

        /// <summary>
        /// The counterpart camera that receives every move, resize and position update made on this
        /// one; null when there is no counterpart.
        /// </summary>
        private PreviewCamera _copyCamera;
        /// <summary>
        /// The camera to be copied from
        /// </summary>
        public PreviewCamera CopyCamera
        {
            get { return _copyCamera; }
            set { _copyCamera = value; }
        }

        /// <summary>
        /// Key passed to Sequence.GetTrack by every handler that reads or writes this camera's
        /// PIPPosition in the document.
        /// </summary>
        private ulong _trackId;
        /// <summary>
        /// The TrackId of the Track this camera is on
        /// </summary>
        public ulong TrackId
        {
            get { return _trackId; }
            set { _trackId = value; }
        }

        /// <summary>
        /// Whether it is a Keystroke track
        /// </summary>
        public bool IsKeystroke
        {
            get { return _isKeystroke; }
            set { _isKeystroke = value; }
        }

        /// <summary>
        /// Whether it's a PIP or not
        /// </summary>
        public bool IsPIP
        {
            get
            {
                return _isPip;
            }
            set
            {
                // Only a true value has side effects. Assigning false clears the flag and raises
                // the notification, but it neither unsubscribes the handlers nor changes any
                // visibility.
                if (value)
                {
                    AddPIPEvent();
                    ThumbVis = Visibility.Visible;
                    // The control stays hidden until a caller sets Visibility again; the copying
                    // constructor does this by copying the source's value.
                    this.Visibility = Visibility.Collapsed;
                }
                _isPip = value;
                OnPropertyChanged("IsPIP");
            }
        }

        /// <summary>
        /// Indicates that the track is black
        /// </summary>
        public bool IsBlack { get; set; }

        /// <summary>
        /// Indicates that the track is blank
        /// </summary>
        public bool IsBlank { get; set; }

        /// <summary>
        /// The x coordinate of the camera
        /// </summary>
        public double X
        {
            // WPF's default for Canvas.Left is NaN, so X returns NaN until someone sets it.
            get { return (double)GetValue(Canvas.LeftProperty); }
            set { SetValue(Canvas.LeftProperty, value); }
        }

        /// <summary>
        /// The y coordinate of the camera
        /// </summary>
        public double Y
        {
            get { return (double)GetValue(Canvas.TopProperty); }
            set { SetValue(Canvas.TopProperty, value); }
        }

        /// <summary>
        /// The width of the camera
        /// </summary>
        public double CameraWidth
        {
            // Reflects HostBorder rather than the control itself; every resize helper below
            // changes this value. An unset FrameworkElement.Width is NaN.
            get { return HostBorder.Width; }
            set { HostBorder.Width = value; }
        }

        /// <summary>
        /// The height of the camera
        /// </summary>
        public double CameraHeight
        {
            get { return HostBorder.Height; }
            set { HostBorder.Height = value; }
        }

        /// <summary>
        /// The X percentage of the camera out of the canvas
        /// </summary>
        public double PercentX
        {
            get
            {
                // This requires the control's direct parent to be a Canvas whose Width is set;
                // otherwise canvas is null and the next line throws. Example: Left 160 on a canvas
                // 640 wide gives 0.25.
                Canvas canvas = Parent as Canvas;
                double x = (double)GetValue(Canvas.LeftProperty) / canvas.Width;
                return x;
            }
        }

        /// <summary>
        /// The Y percentage of the camera out of the canvas
        /// </summary>
        public double PercentY
        {
            get
            {
                // Same precondition as PercentX, using the canvas Height; for example, Top 90 on a
                // canvas 360 high gives 0.25.
                Canvas canvas = Parent as Canvas;
                double y = (double)GetValue(Canvas.TopProperty) / canvas.Height;
                return y;
            }
        }

        /// <summary>
        /// The height percentage of the camera out of the canvas
        /// </summary>
        public double PercentHeight
        {
            get
            {
                // Example: a HostBorder 90 high on a canvas 360 high gives 0.25.
                Canvas canvas = Parent as Canvas;
                double height = CameraHeight / canvas.Height;
                return height;
            }
        }

        /// <summary>
        /// The width percentage of the camera out of the canvas
        /// </summary>
        public double PercentWidth
        {
            get
            {
                // Example: a HostBorder 320 wide on a canvas 640 wide gives 0.5.
                Canvas canvas = Parent as Canvas;
                double width = CameraWidth / canvas.Width;
                return width;
            }
        }

        /// <summary>
        /// Whether the camera has been shown already
        /// </summary>
        public bool Initalized
        {
            get
            {
                return _initialized;
            }
            set
            {
                _initialized = value;
            }
        }

        /// <summary>
        /// The PIP position of this camera
        /// </summary>
        public PipPosition Position
        {
            // Returns the stored object itself, with no copy. After any move or resize,
            // UpdatePIPTrackInfo makes this the same object as the track's PIPPosition.
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// The layer the camera is on
        /// </summary>
        public int Layer
        {
            get { return _layer; }
            set { _layer = value; }
        }

        /// <summary>
        /// The visibility of Thumb
        /// </summary>
        public Visibility ThumbVis
        {
            get
            {
                return _thumbVis;
            }
            set
            {
                // Notifies only on a real change, so assigning the current value raises no event.
                if (_thumbVis != value)
                {
                    _thumbVis = value;
                    OnPropertyChanged("ThumbVis");
                }
            }
        }

        /// <summary>
        /// The visibility of SourceThumb
        /// </summary>
        public Visibility SourceThumbVis
        {
            get
            {
                return _sourcethumbVis;
            }
            set
            {
                if (_sourcethumbVis != value)
                {
                    _sourcethumbVis = value;
                    OnPropertyChanged("SourceThumbVis");
                }
            }
        }

        private void OnPropertyChanged(string propName)
        {
            // Does nothing when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Creates a new bitmap that represents the current bitmap state
        /// </summary>
        private unsafe void InitIopBitmap()
        {
            // The old bitmap is disposed before being replaced, so the Thumbnail must be repointed
            // below. Until that happens it still references the disposed bitmap.
            if (mIopBitmap != null)
                mIopBitmap.Dispose();
            // Allocates a single 1x1 bitmap and writes zero into its one pixel through the raw
            // pointer.
            mIopBitmap = new IopBitmap(1, 1);
            try
            {
                // Reads RawData as 32-bit units, which assumes four bytes per pixel. Any failure
                // is swallowed, so the thumbnail is assigned even if the write fails.
                uint* d = (uint*)mIopBitmap.RawData;
                *d = 0x00000000;
            }
            catch { }
            // Points the Thumbnail at the new bitmap, then calls Invalidate after the pixel write.
            this.Thumbnail.Source = mIopBitmap.IoBitmap;
            mIopBitmap.IoBitmap.Invalidate();
        }

        /// <summary>
        /// Updates the camera thumbnail
        /// </summary>
        public bool UpdateIopBitmap(Capture.FrameData sample)
        {
            // The frame's size decides whether the existing bitmap can be reused.
            int w = sample.width;
            int h = sample.height;
            if (mIopBitmap != null)
            {
                // The existing bitmap is discarded when the Thumbnail shows something else or the
                // frame size changed. Example: a 640x480 bitmap followed by a 1280x720 frame is
                // disposed and replaced with a 1280x720 one.
                if ((this.Thumbnail != null && this.Thumbnail.Source != mIopBitmap.IoBitmap) || (mIopBitmap.Width != w || mIopBitmap.Height != h))
                {
                    mIopBitmap.Dispose();
                    mIopBitmap = null;
                }
            }
            // Allocates a bitmap when there was none or one was just discarded, and points the
            // Thumbnail at it straight away.
            if (mIopBitmap == null)
            {
                mIopBitmap = new IopBitmap(w, h);
                this.Thumbnail.Source = mIopBitmap.IoBitmap;
            }
            try
            {
                // Copies the frame into the bitmap's raw memory. Exceptions are swallowed, so a
                // failed read leaves the previous contents, or the new bitmap's initial contents,
                // on screen.
                sample.ReadBuffer(mIopBitmap.RawData);
            }
            catch { }
            // Invalidate runs after every write, whether the read succeeded or not.
            mIopBitmap.IoBitmap.Invalidate();
            // Makes sure the Thumbnail shows the current bitmap even when the reuse path above
            // kept an older object.
            if (this.Thumbnail.Source != mIopBitmap.IoBitmap)
                this.Thumbnail.Source = mIopBitmap.IoBitmap;
            // Always returns true, so callers cannot tell whether ReadBuffer failed.
            return true;
        }

        /// <summary>
        /// Fits SourceBorder inside the control's rendered size while keeping the source aspect
        /// ratio. It also switches from the edge thumbs to the source thumbs and stores the source
        /// size for aspect-locked corner drags.
        /// </summary>
        public void UpdateSourceArea(int width, int height)
        {
            // A zero width or height is ignored, as is any call made while a thumb is held down.
            // The Thumb_PreviewMouseLeftButtonDown/Up pair sets and clears that flag, so incoming
            // frame sizes cannot fight the user's resize.
            if (width != 0 && height != 0 && isSourceResiez == false)
            {
                SourceThumbVis = Visibility.Visible;
                ThumbVis = Visibility.Collapsed;
                _sourceHeight = height;
                _sourceWidth = width;
                // If the source is relatively wider than the control, fill the width; otherwise
                // fill the height. Example: a 1920x1080 source in a 400x300 control gives 1.78 >
                // 1.33, so the result is width 400 and height 400*1080/1920 = 225.
                if ((float)width / height > (this.ActualWidth / this.ActualHeight))
                {
                    SourceBorder.Width = this.ActualWidth;
                    SourceBorder.Height = this.ActualWidth * height / width;
                }
                else
                {
                    // Example: a 1080x1920 source in a 400x300 control gives 0.56 < 1.33, so the
                    // result is height 300 and width 300*1080/1920 = 168.75.
                    SourceBorder.Height = this.ActualHeight;
                    SourceBorder.Width = this.ActualHeight * width / height;
                }
            }
        }
        #region PIP
        /// <summary>
        /// Adds resizing event handlers
        /// </summary>
        private void AddPIPEvent()
        {
            // HostBorder's mouse events move the camera. Each thumb's DragDelta resizes it, and
            // its preview press and release bracket the resize for undo.
            this.HostBorder.MouseMove += PIPCameraPointerMoved;
            this.HostBorder.MouseLeftButtonDown += PIPCamera_OnPointerPressed;
            this.HostBorder.MouseLeftButtonUp += PIPCamera_OnPointerReleased;
            this.HostBorder.MouseEnter += PIPCamera_OnPointerEntered;
            this.HostBorder.MouseLeave += PIPCamera_OnPointerExited;

            // Preview (tunnelling) button events reach the handler before the Thumb starts its
            // drag. The undo snapshot is therefore taken before the first DragDelta changes the
            // track.
            this.Right_Thumb.DragDelta += new DragDeltaEventHandler(Right_DragDelta);
            this.Right_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Right_Thumb.MouseEnter += Right_Left_OnPointerEntered;
            this.Right_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Right_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Left_Thumb.DragDelta += new DragDeltaEventHandler(Left_DragDelta);
            this.Left_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Left_Thumb.MouseEnter += Right_Left_OnPointerEntered;
            this.Left_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Left_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Top_Thumb.DragDelta += new DragDeltaEventHandler(Top_DragDelta);
            this.Top_Thumb.MouseEnter += Top_Bottom_OnPointerEntered;
            this.Top_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Top_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Top_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Bottom_Thumb.DragDelta += new DragDeltaEventHandler(Bottom_DragDelta);
            this.Bottom_Thumb.MouseEnter += Top_Bottom_OnPointerEntered;
            this.Bottom_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Bottom_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Bottom_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Top_Left_Thumb.DragDelta += new DragDeltaEventHandler(Top_Left_DragDelta);
            this.Top_Left_Thumb.MouseEnter += Top_Left_OnPointerEntered;
            this.Top_Left_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Top_Left_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Top_Left_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Top_Right_Thumb.DragDelta += new DragDeltaEventHandler(Top_Right_DragDelta);
            this.Top_Right_Thumb.MouseEnter += Top_Right_OnPointerEntered;
            this.Top_Right_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Top_Right_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Top_Right_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            // Bottom-left and top-right share the NE-SW cursor, and bottom-right and top-left
            // share the NW-SE cursor, because each pair lies on one diagonal.
            this.Bottom_Left_Thumb.DragDelta += new DragDeltaEventHandler(Bottom_Left_DragDelta);
            this.Bottom_Left_Thumb.MouseEnter += Top_Right_OnPointerEntered;
            this.Bottom_Left_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Bottom_Left_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Bottom_Left_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Bottom_Right_Thumb.DragDelta += new DragDeltaEventHandler(Bottom_Right_DragDelta);
            this.Bottom_Right_Thumb.MouseEnter += Top_Left_OnPointerEntered;
            this.Bottom_Right_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Bottom_Right_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Bottom_Right_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            // The source-corner thumbs resize with the source aspect ratio locked; see the
            // Source_*_DragDelta handlers.
            this.Source_Top_Left_Thumb.DragDelta += new DragDeltaEventHandler(Source_Top_Left_DragDelta);
            this.Source_Top_Left_Thumb.MouseEnter += Top_Left_OnPointerEntered;
            this.Source_Top_Left_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Source_Top_Left_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Source_Top_Left_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Source_Top_Right_Thumb.DragDelta += new DragDeltaEventHandler(Source_Top_Right_DragDelta);
            this.Source_Top_Right_Thumb.MouseEnter += Top_Right_OnPointerEntered;
            this.Source_Top_Right_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Source_Top_Right_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Source_Top_Right_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Source_Bottom_Left_Thumb.DragDelta += new DragDeltaEventHandler(Source_Bottom_Left_DragDelta);
            this.Source_Bottom_Left_Thumb.MouseEnter += Top_Right_OnPointerEntered;
            this.Source_Bottom_Left_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Source_Bottom_Left_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Source_Bottom_Left_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;

            this.Source_Bottom_Right_Thumb.DragDelta += new DragDeltaEventHandler(Source_Bottom_Right_DragDelta);
            this.Source_Bottom_Right_Thumb.MouseEnter += Top_Left_OnPointerEntered;
            this.Source_Bottom_Right_Thumb.MouseLeave += PIPCamera_OnPointerExited;
            this.Source_Bottom_Right_Thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
            this.Source_Bottom_Right_Thumb.PreviewMouseLeftButtonUp += Thumb_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Updates the PIP track info
        /// </summary>
        private void UpdatePIPTrackInfo()
        {
            // Finds this camera's track in the sequence of the document that the main window
            // currently has open.
            Sequence sequence = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
            Track track = sequence.GetTrack(TrackId);
            // For keystroke tracks, the preview control's keystroke list is cleared before the
            // position changes.
            if (track.IsKeystrokeTrack())
            {
                PreviewControl._previewControl.ClearKeystrokesList();
            }
            // Stores the position as canvas-relative fractions. Example: Left 160 and width 320 on
            // a 640-wide canvas give PercentX 0.25 and PercentW 0.5.
            track.PIPPosition.PercentX = PercentX;
            track.PIPPosition.PercentY = PercentY;
            track.PIPPosition.PercentW = PercentWidth;
            track.PIPPosition.PercentH = PercentHeight;
            // From here on, this camera's Position is the track's own object, so later writes to
            // the track's position show through it.
            _position = track.PIPPosition;
            if (_copyCamera != null)
            {
                // The copy camera gets the same object, keeping both views tied to one position.
                _copyCamera.Position = track.PIPPosition;
            }
            // Sets a flag on the preview control to record that a PIP position changed.
            PreviewControl._previewControl.PIPChanged = true;
        }

        /// <summary>
        /// PIP Camera drag started functions
        /// </summary>
        private void PIPCamera_OnPointerPressed(object sender, MouseButtonEventArgs e)
        {
            // The sender is HostBorder. Two Parent steps reach this control, which assumes
            // HostBorder is a Grid inside a Grid that is the control's content.
            Grid grid = sender as Grid;
            Grid borderGrid = grid.Parent as Grid;
            PreviewCamera camera = borderGrid.Parent as PreviewCamera;
            // Mouse capture keeps MouseMove and MouseLeftButtonUp coming to the grid while the
            // button is held.
            grid.CaptureMouse();
            _isPressed = true;

            // Records where inside the control the user grabbed it. The move handler subtracts
            // this offset so the same point stays under the pointer.
            Point point = e.GetPosition(camera);
            _pointerStartX = point.X;
            _pointerStartY = point.Y;
        }

        /// <summary>
        /// PIP Camera drag end functions
        /// </summary>
        private void PIPCamera_OnPointerReleased(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            // Moving does not touch the track, so here it still holds the position from before the
            // drag. That lets the comparison below detect a real move.
            grid.ReleaseMouseCapture();
            _isPressed = false;
            _pointerStartX = 0;
            _pointerStartY = 0;
            Sequence sequence = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
            Track track = sequence.GetTrack(TrackId);

            // When the on-screen fractions differ from the stored ones, an undo item is pushed
            // holding the old position. This must happen before UpdatePIPTrackInfo overwrites the
            // track.
            if (track.PIPPosition.PercentX != PercentX || track.PIPPosition.PercentY != PercentY ||
                track.PIPPosition.PercentW != PercentWidth || track.PIPPosition.PercentH != PercentHeight)
            {
                PIPUndoRedoItem undoRedoItem = new PIPUndoRedoItem(PIPActionType.Move);
                undoRedoItem.TrackID = TrackId;
                undoRedoItem.Position.Copy(track.PIPPosition);
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem, true);
            }
            // Commits the final dragged position to the track and the copy camera.
            UpdatePIPTrackInfo();
            // Keystroke tracks then ask the preview control to seek to the current position again.
            if (track.IsKeystrokeTrack())
                PreviewControl._previewControl.SeekCurrent();
        }

        /// <summary>
        /// PIP Camera drag function
        /// </summary>
        private void PIPCameraPointerMoved(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            Grid borderGrid = grid.Parent as Grid;
            PreviewCamera camera = borderGrid.Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            if (camera == null)
                return;
            // Marking the event handled stops it bubbling further up the visual tree.
            e.Handled = true;
            Point point = e.GetPosition(canvas);
            if (_isPressed)
            {
                double x = (double)camera.GetValue(Canvas.LeftProperty);
                double y = (double)camera.GetValue(Canvas.TopProperty);
                // The new corner is the pointer's canvas position minus the grab offset. Example:
                // a grab at (20,10) with the pointer at canvas (200,150) gives Left 180 and Top
                // 140.
                x = point.X - _pointerStartX;
                y = point.Y - _pointerStartY;
                // Only keystroke cameras are clamped, and only horizontally. Example: canvas 640,
                // width 200 and x 500 become 440; a negative x becomes 0. The vertical position is
                // never clamped.
                if (IsKeystroke)
                {
                    if (x <= 0)
                        x = 0;
                    if ((x + CameraWidth) > canvas.Width)
                        x = (canvas.Width - CameraWidth);
                }
                camera.SetValue(Canvas.LeftProperty, x);
                camera.SetValue(Canvas.TopProperty, y);
                // The copy camera is moved to exactly the same coordinates.
                if (camera._copyCamera != null)
                {
                    camera._copyCamera.SetValue(Canvas.LeftProperty, x);
                    camera._copyCamera.SetValue(Canvas.TopProperty, y);
                }
            }
        }

        /// <summary>
        /// What happens when the mouse enters a PIP camera
        /// </summary>
        private void PIPCamera_OnPointerEntered(object sender, MouseEventArgs e)
        {
            Cursor cursor = Cursors.Hand;
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Returns to the normal cursor when the mouse leaves the PIP camera
        /// </summary>
        private void PIPCamera_OnPointerExited(object sender, MouseEventArgs e)
        {
            // Leaving HostBorder or any thumb ends a press-drag and restores the default cursor.
            _isPressed = false;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Resizing to the right
        /// </summary>
        private void Right_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Walks Thumb -> Grid -> control, which assumes each thumb sits directly in the Grid
            // that is this control's content.
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            Right(canvas, camera, e);
            // The track is updated on every DragDelta, so the stored position follows the resize
            // as it happens.
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the top
        /// </summary>
        private void Top_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            // Once the top edge is within half a pixel of the canvas top, upward drags are
            // ignored; downward drags still pass.
            if ((double)camera.GetValue(Canvas.TopProperty) < 0.5 && e.VerticalChange < 0)
                return;
            Top(canvas, camera, e);
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the left
        /// </summary>
        private void Left_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            // Once the left edge is within half a pixel of the canvas left, leftward drags are
            // ignored.
            if ((double)camera.GetValue(Canvas.LeftProperty) < 0.5 && e.HorizontalChange < 0)
                return;
            Left(canvas, camera, e);
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the bottom
        /// </summary>
        private void Bottom_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            Bottom(canvas, camera, e);
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the top left corner
        /// </summary>
        private void Top_Left_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            if ((double)camera.GetValue(Canvas.LeftProperty) < 0.5 && e.HorizontalChange < 0)
                return;
            if ((double)camera.GetValue(Canvas.TopProperty) < 0.5 && e.VerticalChange < 0)
                return;
            // Top and Left read the vertical and horizontal parts of the same event, and both edge
            // guards above apply.
            Top(canvas, camera, e);
            Left(canvas, camera, e);
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the top right corner
        /// </summary>
        private void Top_Right_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            // Only the top edge needs a guard here; Right itself limits the width to the canvas.
            if ((double)camera.GetValue(Canvas.TopProperty) < 0.5 && e.VerticalChange < 0)
                return;
            Right(canvas, camera, e);
            Top(canvas, camera, e);
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the bottom left corner
        /// </summary>
        private void Bottom_Left_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            // Only the left edge needs a guard; Bottom itself limits the height to the canvas
            // height.
            if ((double)camera.GetValue(Canvas.LeftProperty) < 0.5 & e.HorizontalChange < 0)
                return;
            Bottom(canvas, camera, e);
            Left(canvas, camera, e);
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the bottom right corner
        /// </summary>
        private void Bottom_Right_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PreviewCamera camera = ((sender as Thumb).Parent as Grid).Parent as PreviewCamera;
            Canvas canvas = camera.Parent as Canvas;
            // No guard is needed because Bottom and Right both clamp against the canvas size.
            Bottom(canvas, camera, e);
            Right(canvas, camera, e);
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the source top left corner
        /// </summary>
        private void Source_Top_Left_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Source-corner drags resize this control directly rather than walking up from the
            // sender. The event is marked handled so no other handler processes it.
            Canvas canvas = this.Parent as Canvas;
            e.Handled = true;
            if ((double)this.GetValue(Canvas.LeftProperty) < 0.5 && e.HorizontalChange < 0)
                return;
            if ((double)this.GetValue(Canvas.TopProperty) < 0.5 && e.VerticalChange < 0)
                return;
            // Rejects any step that would leave HostBorder 30 or less in either dimension.
            if (CameraHeight - e.VerticalChange <= 30 || CameraWidth - e.HorizontalChange <= 30)
                return;
            double width, height;
            // The signed larger change drives the step, and the other is derived from the source
            // ratio. Example: for a 1920x1080 source, H 16 and V 4 give width 16 and height 9. For
            // H -16 and V -4, V drives, giving height -4 and width about -7.11.
            if (e.HorizontalChange > e.VerticalChange)
            {
                width = e.HorizontalChange;
                height = width * _sourceHeight / _sourceWidth;
            }
            else
            {
                height = e.VerticalChange;
                width = height * _sourceWidth / _sourceHeight;
            }
            // The derived pair is packed into a fresh event so Left and Top receive matching
            // changes.
            DragDeltaEventArgs target = new DragDeltaEventArgs(width, height);
            // The order of the two edge updates depends on whether SourceBorder currently fills
            // the control's height.
            if (SourceBorder.Height == this.ActualHeight)
            {
                Left(canvas, this, target, true);
                Top(canvas, this, target, true);
            }
            else
            {
                Top(canvas, this, target, true);
                Left(canvas, this, target, true);
            }
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the source top right corner
        /// </summary>
        private void Source_Top_Right_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Canvas canvas = this.Parent as Canvas;
            e.Handled = true;
            // Stops a growing step (right or up) once the right edge is within half a pixel of the
            // canvas edge or the top edge is within half a pixel of the canvas top.
            if (canvas.Width - (double)this.GetValue(Canvas.LeftProperty) - this.ActualWidth < 0.5 && (e.HorizontalChange > 0 || e.VerticalChange < 0))
                return;
            if ((double)this.GetValue(Canvas.TopProperty) < 0.5 && (e.HorizontalChange > 0 || e.VerticalChange < 0))
                return;
            // Only opposite-signed changes pass: right with up, or left with down, along this
            // corner's diagonal. A zero in either axis is also rejected.
            if (e.HorizontalChange * e.VerticalChange >= 0)
                return;
            if (CameraHeight - e.VerticalChange <= 30 || CameraWidth + e.HorizontalChange <= 30)
                return;
            double width, height;
            // The smaller-magnitude change drives here, and the other gets the opposite sign.
            // Example: for a 1920x1080 source, H 8 and V -20 give width 8 and height -8*1080/1920
            // = -4.5.
            if (Math.Abs(e.HorizontalChange) < Math.Abs(e.VerticalChange))
            {
                width = e.HorizontalChange;
                height = -width * _sourceHeight / _sourceWidth;
            }
            else
            {
                height = e.VerticalChange;
                width = -height * _sourceWidth / _sourceHeight;
            }
            DragDeltaEventArgs target = new DragDeltaEventArgs(width, height);
            if (SourceBorder.Height == this.ActualHeight)
            {
                Right(canvas, this, target, true);
                Top(canvas, this, target, true);
            }
            else
            {
                Top(canvas, this, target, true);
                Right(canvas, this, target, true);

            }
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the source bottom left corner
        /// </summary>
        private void Source_Bottom_Left_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Canvas canvas = this.Parent as Canvas;
            e.Handled = true;
            // Mirrors the top-right case for the left and bottom edges: a growing step (left or
            // down) stops near either canvas edge.
            if ((double)this.GetValue(Canvas.LeftProperty) < 0.5 && (e.HorizontalChange < 0 || e.VerticalChange > 0))
                return;
            if (canvas.Height - (double)this.GetValue(Canvas.TopProperty) - this.ActualHeight < 0.5 && (e.HorizontalChange < 0 || e.VerticalChange > 0))
                return;
            if (e.HorizontalChange * e.VerticalChange >= 0)
                return;
            if (CameraHeight + e.VerticalChange <= 30 || CameraWidth - e.HorizontalChange <= 30)
                return;
            double width, height;
            // Example: for a 1920x1080 source, H -8 and V 20 take the first branch (|-8| < |20|),
            // giving width -8 and height 4.5.
            if (Math.Abs(e.HorizontalChange) < Math.Abs(e.VerticalChange))
            {
                width = e.HorizontalChange;
                height = -width * _sourceHeight / _sourceWidth;
            }
            else
            {
                height = e.VerticalChange;
                width = -height * _sourceWidth / _sourceHeight;
            }
            DragDeltaEventArgs target = new DragDeltaEventArgs(width, height);
            if (SourceBorder.Height == this.ActualHeight)
            {
                Left(canvas, this, target, true);
                Bottom(canvas, this, target, true);
            }
            else
            {
                Bottom(canvas, this, target, true);
                Left(canvas, this, target, true);
            }
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// Resizing from the source bottom right corner
        /// </summary>
        private void Source_Bottom_Right_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Canvas canvas = this.Parent as Canvas;
            e.Handled = true;
            // A growing step stops when either the right or the bottom edge is within half a pixel
            // of the canvas.
            if (canvas.Width - (double)this.GetValue(Canvas.LeftProperty) - this.ActualWidth < 0.5 && (e.HorizontalChange > 0 || e.VerticalChange > 0))
                return;
            if (canvas.Height - (double)this.GetValue(Canvas.TopProperty) - this.ActualHeight < 0.5 && (e.HorizontalChange > 0 || e.VerticalChange > 0))
                return;
            if (CameraHeight + e.VerticalChange <= 30 || CameraWidth + e.HorizontalChange <= 30)
                return;
            double width, height;
            // As in the top-left case, the signed larger change drives. Example: for a 16:9
            // source, H 16 and V 4 give width 16 and height 9.
            if (e.HorizontalChange > e.VerticalChange)
            {
                width = e.HorizontalChange;
                height = width * _sourceHeight / _sourceWidth;
            }
            else
            {
                height = e.VerticalChange;
                width = height * _sourceWidth / _sourceHeight;
            }
            DragDeltaEventArgs target = new DragDeltaEventArgs(width, height);
            if (SourceBorder.Height == this.ActualHeight)
            {
                Right(canvas, this, target, true);
                Bottom(canvas, this, target, true);
            }
            else
            {
                Bottom(canvas, this, target, true);
                Right(canvas, this, target, true);
            }
            UpdatePIPTrackInfo();
        }

        /// <summary>
        /// PIP resizing from the top
        /// </summary>
        private void Top(Canvas canvas, PreviewCamera previewCamera, DragDeltaEventArgs e, bool isSource = false)
        {
            double height = 0, y = 0;
            if (isSource)
            {
                // For source drags, the change is measured against SourceBorder and scaled up to
                // control units. Example: ActualHeight 300, SourceBorder.Height 225 and a change
                // of -9 give -12.
                height = previewCamera.CameraHeight - e.VerticalChange * this.ActualHeight / SourceBorder.Height;
                y = (double)previewCamera.GetValue(Canvas.TopProperty) + e.VerticalChange * this.ActualHeight / SourceBorder.Height;
            }
            else
            {
                height = previewCamera.CameraHeight - e.VerticalChange;
                y = (double)previewCamera.GetValue(Canvas.TopProperty) + e.VerticalChange;
            }
            // Height is held between 30 and the canvas height.
            height = Math.Max(30, height);
            height = Math.Min(height, canvas.Height);
            if (isSource)
            {
                // Keeps SourceBorder at the same ratio to the control's rendered height after the
                // resize.
                SourceBorder.Height = height * SourceBorder.Height / this.ActualHeight;
            }
            previewCamera.CameraHeight = height;
            // The top moves only when the height is above the 30 minimum, so a clamped shrink does
            // not slide the box down.
            if (height > 30)
                previewCamera.SetValue(Canvas.TopProperty, y);
            if (previewCamera._copyCamera != null)
            {
                if (height > 30)
                    previewCamera._copyCamera.SetValue(Canvas.TopProperty, y);
                previewCamera._copyCamera.CameraHeight = height;
                if (isSource)
                {
                    previewCamera._copyCamera.SourceBorder.Height = SourceBorder.Height;
                }
            }
        }

        /// <summary>
        /// PIP resizing from the left
        /// </summary>
        private void Left(Canvas canvas, PreviewCamera previewCamera, DragDeltaEventArgs e, bool isSource = false)
        {
            double width = 0, x = 0;
            if (isSource)
            {
                // Same scaling as Top, but against SourceBorder.Width and ActualWidth.
                width = previewCamera.CameraWidth - e.HorizontalChange * this.ActualWidth / SourceBorder.Width;
                x = (double)previewCamera.GetValue(Canvas.LeftProperty) + e.HorizontalChange * this.ActualWidth / SourceBorder.Width;
            }
            else
            {
                width = previewCamera.CameraWidth - e.HorizontalChange;
                x = (double)previewCamera.GetValue(Canvas.LeftProperty) + e.HorizontalChange;
            }
            // Unlike Top, there is no clamping: a step that would make the width 30 or less is
            // dropped entirely.
            if (width <= 30)
            {
                return;
            }
            if (isSource)
            {
                SourceBorder.Width = width * SourceBorder.Width / this.ActualWidth;
            }
            // For keystroke cameras, moving past the left edge trims the overshoot from the width
            // and pins x to 0. Example: x -10 and width 210 become x 0 and width 200.
            if (IsKeystroke && x <= 0)
            {
                width = width + x;
                x = 0;
                previewCamera.SetValue(Canvas.LeftProperty, x);
            }
            else
            {
                if (width > 30)
                    previewCamera.SetValue(Canvas.LeftProperty, x);
            }
            previewCamera.CameraWidth = width;
            if (previewCamera._copyCamera != null)
            {
                if (width > 30)
                    previewCamera._copyCamera.SetValue(Canvas.LeftProperty, x);
                previewCamera._copyCamera.CameraWidth = width;
            }
        }

        /// <summary>
        /// PIP resizing from the right
        /// </summary>
        private void Right(Canvas canvas, PreviewCamera previewCamera, DragDeltaEventArgs e, bool isSource = false)
        {
            double width = 0;
            if (isSource)
            {
                width = previewCamera.CameraWidth + e.HorizontalChange * this.ActualWidth / SourceBorder.Width;
            }
            else
            {
                width = previewCamera.CameraWidth + e.HorizontalChange;
            }
            // Width is held between 30 and the canvas width.
            width = Math.Max(30, width);
            width = Math.Min(width, canvas.Width);
            if (isSource)
            {
                SourceBorder.Width = width * SourceBorder.Width / this.ActualWidth;
            }
            // Further limits the width so the right edge stops at the canvas edge. Example: Left
            // 500, width 200 and canvas 640 give width 140.
            if ((double)previewCamera.GetValue(Canvas.LeftProperty) + width > canvas.Width)
            {
                width = canvas.Width - (double)previewCamera.GetValue(Canvas.LeftProperty);
            }
            previewCamera.CameraWidth = width;
            if (previewCamera._copyCamera != null)
            {
                previewCamera._copyCamera.CameraWidth = width;
            }
        }

        /// <summary>
        /// PIP resizing from the bottom
        /// </summary>
        private void Bottom(Canvas canvas, PreviewCamera previewCamera, DragDeltaEventArgs e, bool isSource = false)
        {
            double height = 0;
            if (isSource)
            {
                height = previewCamera.CameraHeight + e.VerticalChange * this.ActualHeight / SourceBorder.Height;
            }
            else
            {
                height = previewCamera.CameraHeight + e.VerticalChange;
            }
            // Height is held between 30 and the canvas height. Unlike Right, the bottom edge is
            // not checked against the canvas bottom.
            height = Math.Max(30, height);
            height = Math.Min(height, canvas.Height);
            if (isSource)
            {
                SourceBorder.Height = height * SourceBorder.Height / this.ActualHeight;
            }
            previewCamera.CameraHeight = height;
            if (previewCamera._copyCamera != null)
            {
                previewCamera._copyCamera.CameraHeight = height;
            }
        }

        /// <summary>
        /// Changes the cursor to a resizing cursor when its over the right or left corners
        /// </summary>
        private void Right_Left_OnPointerEntered(object sender, MouseEventArgs e)
        {
            Cursor cursor = Cursors.SizeWE;
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Changes the cursor to a resizing cursor when its over the top or bottom corners
        /// </summary>
        private void Top_Bottom_OnPointerEntered(object sender, MouseEventArgs e)
        {
            Cursor cursor = Cursors.SizeNS;
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Changes the cursor to a resizing cursor when its over the top left corners
        /// </summary>
        private void Top_Left_OnPointerEntered(object sender, MouseEventArgs e)
        {
            // Shared by the top-left and bottom-right thumbs, which lie on the same diagonal.
            Cursor cursor = Cursors.SizeNWSE;
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Changes the cursor to a resizing cursor when its over the top right corners
        /// </summary>
        private void Top_Right_OnPointerEntered(object sender, MouseEventArgs e)
        {
            // Shared by the top-right and bottom-left thumbs.
            Cursor cursor = Cursors.SizeNESW;
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Collect the current preview area before resizing
        /// </summary>
        private void Thumb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Sequence sequence = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
            Track track = sequence.GetTrack(TrackId);
            // Takes a separate copy of the track's position, because UpdatePIPTrackInfo keeps
            // changing the track's own object during the drag.
            _beforeResizePosition = new PipPosition(track.PIPPosition);
            // While set, UpdateSourceArea ignores incoming sizes so the source area is not
            // refitted mid-resize.
            isSourceResiez = true;
        }

        /// <summary>
        /// Save the modified preview area
        /// </summary>
        private void Thumb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Sequence sequence = DocumentManager.GetDocument(MainWindow._mainWindow.DocId).Sequence;
            Track track = sequence.GetTrack(TrackId);
            // An undo item is added only when Diff reports that the position after the resize
            // differs from the snapshot.
            if (_beforeResizePosition.Diff(track.PIPPosition))
            {
                PIPUndoRedoItem undoRedoItem = new PIPUndoRedoItem(PIPActionType.Move);
                undoRedoItem.TrackID = TrackId;
                // The undo item holds the position from before the resize.
                undoRedoItem.Position.Copy(_beforeResizePosition);
                HistoryActionManager.GlobalHistoryActionManager.AddUndoAction(undoRedoItem, true);
            }
            // Clears the snapshot and re-enables UpdateSourceArea once the thumb is released.
            _beforeResizePosition = null;
            isSourceResiez = false;
        }

        /// <summary>
        /// Hides the resizing thumbs except the left and right edges, so the keystroke strip can
        /// still be widened.
        /// </summary>
        public void DisableThumb()
        {
            // Only visibility changes here; the DragDelta handlers wired by AddPIPEvent stay
            // subscribed on every thumb.
            Top_Thumb.Visibility = Visibility.Collapsed;
            Bottom_Thumb.Visibility = Visibility.Collapsed;
            Top_Left_Thumb.Visibility = Visibility.Collapsed;
            Top_Right_Thumb.Visibility = Visibility.Collapsed;
            Bottom_Left_Thumb.Visibility = Visibility.Collapsed;
            Bottom_Right_Thumb.Visibility = Visibility.Collapsed;
            Source_Top_Left_Thumb.Visibility = Visibility.Collapsed;
            Source_Top_Right_Thumb.Visibility = Visibility.Collapsed;
            Source_Bottom_Left_Thumb.Visibility = Visibility.Collapsed;
            Source_Bottom_Right_Thumb.Visibility = Visibility.Collapsed;
        }
        #endregion PIP
        #region member data
        /// <summary>
        /// Shared by all instances and incremented only by the first constructor. Nothing in this
        /// class resets it, so layer numbers keep rising for the life of the process.
        /// </summary>
        static int counter = 0;
        #endregion member data
    }
}
