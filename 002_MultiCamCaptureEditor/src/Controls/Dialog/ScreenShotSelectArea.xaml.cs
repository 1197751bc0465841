/*
 * Shows a topmost, transparent window over the whole capture area, with a bordered rectangle that
 * mirrors the bound CaptureSetting's Rect, eight resize handles and a central move handle.
 * Pressing a handle records the handle and the cursor position. On every WPF render frame during a
 * drag, the code builds a candidate rect from the total cursor movement and draws only the border
 * preview. When the left button is found released, that rect is written to setting.Rect.
 * Screen-pixel rects are turned into WPF units by dividing by Dpi/96. The static
 * ShowWindow/ShutDown pair keeps one window in _instance, which the Unloaded handler also clears.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MultiCamCaptureEditor.Controls.Settings;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    public class ScreenShotSelectArea : Window
    {
        /// <summary>
        /// Window opened by ShowWindow. ShutDown and the Unloaded handler both reset it to null,
        /// which lets ShowWindow open a new window later.
        /// </summary>
        public static ScreenShotSelectArea _instance = null;

        /// <summary>
        /// These names are set as Button.Name in InitButton and matched in the switch of
        /// CompositionTarget_Rendering. A handle whose name matches no case hits default, and
        /// dragging it does nothing.
        /// </summary>
        private const string _LeftTopButtonName = "LeftTop";
        private const string _CenterTopButtonName = "CenterTop";
        private const string _RightTopButtonName = "RightTop";
        private const string _LeftCenterButtonName = "LeftCenter";
        private const string _RightCenterButtonName = "RightCenter";
        private const string _LeftBottomButtonName = "LeftBottom";
        private const string _CenterBottomButtonName = "CenterBottom";
        private const string _RightBottomButtonName = "RightBottom";
        private const string _DragButtonName = "DragButton";
        /// <summary>
        /// Limits for moves and locked resizes, in the same screen-pixel space as
        /// CaptureSetting.Rect. Rect is a struct, so this is a copy taken in the constructor, and
        /// later changes to Settings.TotalRect do not reach it.
        /// </summary>
        public Rect _totalRect = new Rect();
        /// <summary>
        /// Set by a handle press and cleared by the render loop once it sees the left button
        /// released.
        /// </summary>
        private bool _isDrag = false;
        private Button _dragButton = null;

        /// <summary>
        /// Cursor position at press time. Each frame measures the delta from here, not from the
        /// previous frame. setting.Rect stays unchanged until release, so the preview is always the
        /// original rect plus the total movement.
        /// </summary>
        private Point _startPoint = new Point();

        /// <summary>
        /// Builds the visual tree in code: the window content is a Canvas whose first child is a
        /// Border wrapping a Grid that holds the handles. ResetSize looks for this exact shape.
        /// </summary>
        public ScreenShotSelectArea()
        {
            Loaded += this_Loaded;
            Unloaded += this_UnLoaded;
            AllowsTransparency = true;
            Style = FindResource("WindowStyle") as Style;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Background = FindResource("Skin02_ScreenShotSelectAreaBackground_Brush") as SolidColorBrush;
            Topmost = true;
            BorderThickness = new Thickness(0);
            BorderBrush = FindResource("Skin02_ScreenShotSelectAreaBorder_Brush") as SolidColorBrush;
            _totalRect = Settings.Settings.Instance.TotalRect;
            Canvas c = new Canvas();
            Border b = new Border();
            b.BorderBrush = FindResource("Skin02_ScreenShotSelectAreaBorder_Brush") as SolidColorBrush;
            b.BorderThickness = new Thickness(1);
            Grid g = new Grid();
            b.Child = g;
            c.Children.Add(b);
            AddChild(c);
            InitButton(g);
            // Places the window over the total area before it is shown.
            ResetPlace();
        }

        /// <summary>
        /// Converts TotalRect from screen pixels to WPF units. Left and Top are also divided by
        /// ScaleX/ScaleY, but Width and Height are not. For example, DpiX 144 gives a factor of
        /// 1.5, so a Width of 2880 becomes 1920.
        /// </summary>
        private void ResetPlace()
        {
            Left = Settings.Settings.Instance.TotalRect.Left /
                   Settings.Settings.Instance.ScaleX/
                   (Settings.Settings.Instance.DpiX/96);
            Top = Settings.Settings.Instance.TotalRect.Top /
                   Settings.Settings.Instance.ScaleY /
                  (Settings.Settings.Instance.DpiY/96);
            Width = Settings.Settings.Instance.TotalRect.Width/
                   (Settings.Settings.Instance.DpiX/96);
            Height = Settings.Settings.Instance.TotalRect.Height /
                   (Settings.Settings.Instance.DpiY/96);
        }

        /// <summary>
        /// ShowWindow sets DataContext before Show, so it is already present here and
        /// PropertyChanged is attached directly. Later DataContext replacements are handled by
        /// OnDataContextChanged.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            DataContextChanged += OnDataContextChanged;

            // Drag tracking runs once per rendered frame rather than on mouse-move events. It
            // polls the cursor through ScreenShot.GetCursorPoint and the button state through
            // Mouse.LeftButton.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
            CaptureSetting setting = DataContext as CaptureSetting;
            if (setting == null)
                return;
            setting.PropertyChanged += OnDataContextPropertyChanged;
            // Draws the border for the current rect, then repositions the window from Settings.
            ResetSize(setting.Rect);
            ResetPlace();
        }

        /// <summary>
        /// Undoes every subscription made in this_Loaded. This includes the static
        /// CompositionTarget.Rendering event, whose handler would otherwise keep firing for this
        /// window.
        /// </summary>
        private void this_UnLoaded(object sender, RoutedEventArgs e)
        {
            DataContextChanged -= OnDataContextChanged;
            CaptureSetting setting = DataContext as CaptureSetting;
            if (setting != null)
                setting.PropertyChanged -= OnDataContextPropertyChanged;
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            _instance = null;
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old CaptureSetting to the new one.
        /// Values of any other type are ignored on either side.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CaptureSetting oldV = e.OldValue as CaptureSetting;
            if (oldV != null)
            {
                oldV.PropertyChanged -= OnDataContextPropertyChanged;
            }
            CaptureSetting newV = e.NewValue as CaptureSetting;
            if (newV != null)
            {
                newV.PropertyChanged += OnDataContextPropertyChanged;
            }
        }

        /// <summary>
        /// 子Class(CaptureSetting)の
        /// プロパティが変更された時
        ///                        </summary>
        public void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CaptureSetting setting = DataContext as CaptureSetting;
            if (setting == null)
                return;
            // IsEnabled is read from the sender, while Rect is read from DataContext.
            if ("IsEnabled".Equals(e.PropertyName) && sender is CaptureSetting)
            {
                IsEnabled = (sender as CaptureSetting).IsEnabled;
            }
            // A drag commits by assigning setting.Rect, so this redraws the border at its
            // committed place.
            if (e.PropertyName == "Rect")
            {
                ResetSize(setting.Rect);
            }
        }

        /// <summary>
        /// Positions and sizes the border on the Canvas from a screen-pixel rect. Its Canvas offset
        /// is the DPI-scaled position minus the window's Left/Top. For example, with factor 1,
        /// window Left 0 and rec.Left 100, the border goes to Canvas.Left 100. If the tree is not
        /// shaped as the constructor built it, the method returns and draws nothing.
        /// </summary>
        private void ResetSize(Rect rec)
        {
            var canvas = Content as Canvas;

            if (canvas == null || canvas.Children.Count == 0)
                return;

            var b = canvas.Children[0] as Border;
            if (b == null)
                return;
            // The border is placed relative to the window's own Left/Top; rec is in screen pixels, so it
            // is divided by the same DPI factor as ResetPlace before Left/Top is subtracted.
            Canvas.SetLeft(b, rec.Left / (Settings.Settings.Instance.DpiX/96) - Left);
            Canvas.SetTop(b, rec.Top / (Settings.Settings.Instance.DpiY /96) - Top);
            b.Width = rec.Width/ (Settings.Settings.Instance.DpiX/96);
            b.Height = rec.Height/(Settings.Settings.Instance.DpiY/96);
        }

        /// <summary>
        /// Attached to PreviewMouseLeftButtonDown of every handle. It only starts the drag; all
        /// geometry is computed in CompositionTarget_Rendering.
        /// </summary>
        private void this_MouseDown(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null)
                return;
            _dragButton = b;
            _startPoint = ScreenShot.GetCursorPoint();
            _isDrag = true;
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_isDrag == false)
                return;
            // On the frame the button is seen released, the rect is computed once more and
            // committed instead of previewed.
            bool isFinish = false;
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                _isDrag = false;
                isFinish = true;
            }
            var setting = DataContext as CaptureSetting;
            // If the context is not a CaptureSetting on the release frame, _isDrag is already
            // false, so the drag ends without writing anything.
            if (setting == null)
                return;
            var point = ScreenShot.GetCursorPoint();
            var sr = new Rect();
            // Total cursor movement since the press, in screen pixels.
            double sx = (point.X - _startPoint.X);
            double sy = point.Y - _startPoint.Y;
            const double minWidth = 160;
            const double minHeight = 120;
            // Candidate edges for an unlocked resize: each edge is shifted by the delta but kept
            // at least 160 wide and 120 high from the opposite edge. For example, with Left 0,
            // Right 300 and sx +200, left = min(140, 200) = 140, giving width 160. Only the locked
            // branches and the move handle consult _totalRect.
            double left = Math.Min(setting.Rect.Right - minWidth, setting.Rect.Left + sx);
            double top = Math.Min(setting.Rect.Bottom - minHeight, setting.Rect.Top + sy);

            double right = Math.Max(setting.Rect.Left + minWidth, setting.Rect.Right + sx);
            double bottom = Math.Max(setting.Rect.Top + minHeight, setting.Rect.Bottom + sy);
            // The lock flag is read from the static settings dialog instance on every frame.
            var islock = ScreenSettings_Dialog._screenSettings_Dialog.IsLock;
            // The edge-middle handles use these centres when locked, resizing symmetrically about
            // them.
            double centerX = (setting.Rect.Left + setting.Rect.Right) /2;
            double centerY = (setting.Rect.Top + setting.Rect.Bottom)/2;
            switch (_dragButton.Name)
            {
                // When locked, a corner handle uses one scale for both axes. The larger requested
                // scale wins, so the rect follows the edge moved farther. The scale is then capped
                // by minScale so the moved corner stays inside _totalRect, and the opposite corner
                // stays fixed. Each requested scale already respects 160x120, so the result does
                // too unless the cap is smaller.
                case _LeftTopButtonName:
                    if (islock)
                    {
                        double scale = Math.Max((setting.Rect.Right - left) /setting.Rect.Width, (setting.Rect.Bottom - top)/setting.Rect.Height);
                        double minScale = Math.Min((setting.Rect.Right - _totalRect.Left)/setting.Rect.Width, (setting.Rect.Bottom - _totalRect.Top)/setting.Rect.Height);
                        scale = Math.Min(minScale, scale);
                        left = setting.Rect.Right - setting.Rect.Width*scale;
                        top = setting.Rect.Bottom - setting.Rect.Height*scale;
                    }
                    Point pl = new Point(left, top);
                    sr = GetRec(pl, setting.Rect.BottomRight);
                    break;
                // When locked, dragging the top edge also scales the width about centerX.
                // minWidth/Width keeps the width at least 160. minScale checks the top, right and
                // left limits, and the side limits are doubled because the width grows by half on
                // each side. When unlocked, only the top moves.
                case _CenterTopButtonName:
                    
                    if (islock)
                    {
                        double scale = Math.Max(minWidth/setting.Rect.Width, (setting.Rect.Bottom - top)/setting.Rect.Height);
                        double minScale = (setting.Rect.Bottom - _totalRect.Top)/setting.Rect.Height; //上端判定
                         minScale = Math.Min(minScale, (_totalRect.Right - centerX)/setting.Rect.Width*2); //右端判定
                         minScale = Math.Min(minScale, (centerX - _totalRect.Left)/setting.Rect.Width*2); //左端判定
                        scale = Math.Min(minScale, scale);
                        top = setting.Rect.Bottom - setting.Rect.Height*scale;
                        right = centerX + setting.Rect.Width*scale/2;
                        left = centerX - setting.Rect.Width*scale/2;
                        
                    }
                    else
                    {
                        left = setting.Rect.Left;
                        right = setting.Rect.Right;
                    }
                    Point pc = new Point(left, top);
                    Point pr = new Point(right, setting.Rect.Bottom);
                    sr = GetRec(pc, pr);
                    break;
                // Mirror of the top-left case, anchored at the bottom-left corner.
                case _RightTopButtonName:
                    if (islock)
                    {
                        double scale = Math.Max((right - setting.Rect.Left)/setting.Rect.Width, (setting.Rect.Bottom - top)/setting.Rect.Height);
                        double minScale = Math.Min((_totalRect.Right - setting.Rect.Left)/setting.Rect.Width, (setting.Rect.Bottom - _totalRect.Top)/setting.Rect.Height);
                        scale = Math.Min(minScale, scale);
                        top = setting.Rect.Bottom - setting.Rect.Height*scale;
                        right = setting.Rect.Left + setting.Rect.Width*scale;
                    }
                    Point plt = new Point(setting.Rect.Left, top);
                    Point plr = new Point(right, setting.Rect.Bottom);
                    sr = GetRec(plt, plr);
                    break;
                // Same rule as the top-middle handle on the other axis: the height scales about
                // centerY, and minHeight keeps it at least 120.
                case _LeftCenterButtonName:
                    
                    if (islock)
                    {
                        double scale = Math.Max((setting.Rect.Right - left)/setting.Rect.Width, minHeight/setting.Rect.Height);
                        double minScale = (setting.Rect.Right - _totalRect.Left)/setting.Rect.Width;
                            minScale = Math.Min(minScale, (_totalRect.Bottom - centerY)/setting.Rect.Height*2); //下端判定
                            minScale = Math.Min(minScale, (centerY - _totalRect.Top)/setting.Rect.Height*2); // 上端判定
                        scale = Math.Min(minScale, scale);
                        left = setting.Rect.Right - setting.Rect.Width * scale;
                        top = centerY - setting.Rect.Height * scale / 2;
                        bottom = centerY + setting.Rect.Height * scale / 2;
                    }
                    else
                    {
                        top = setting.Rect.Top;
                        bottom = setting.Rect.Bottom;
                    }
                    Point pcl = new Point(left, top);
                    Point pbr = new Point(setting.Rect.Right, bottom);
                    sr = GetRec(pcl, pbr);
                    break;
                // Mirror of the left-middle case, anchored at the left edge.
                case _RightCenterButtonName:
                    if (islock)
                    {
                        double scale = Math.Max((right - setting.Rect.Left)/setting.Rect.Width, minHeight/setting.Rect.Height);
                        double minScale = (_totalRect.Right - setting.Rect.Left)/setting.Rect.Width;
                        minScale = Math.Min(minScale, (_totalRect.Bottom - centerY)/setting.Rect.Height*2);
                        minScale = Math.Min(minScale, (centerY - _totalRect.Top)/setting.Rect.Height*2);
                        scale = Math.Min(minScale, scale);
                        right = setting.Rect.Left + setting.Rect.Width * scale;
                        top = centerY - setting.Rect.Height * scale/2;
                        bottom = centerY + setting.Rect.Height * scale/2;
                    }
                    else
                    {
                        top = setting.Rect.Top;
                        bottom = setting.Rect.Bottom;
                    }
                    Point prc = new Point(setting.Rect.Left, top);
                    Point psb = new Point(right, bottom);
                    sr = GetRec(prc, psb);
                    break;
                // Mirror of the top-left case, anchored at the top-right corner.
                case _LeftBottomButtonName:
                    if (islock)
                    {
                        double scale = Math.Max((setting.Rect.Right - left)/setting.Rect.Width, (bottom - setting.Rect.Top)/setting.Rect.Height);
                        double minScale = Math.Min((setting.Rect.Right - _totalRect.Left)/setting.Rect.Width, (_totalRect.Bottom - setting.Rect.Top)/setting.Rect.Height);
                        scale = Math.Min(minScale, scale);
                        left = setting.Rect.Right - setting.Rect.Width * scale;
                        bottom = setting.Rect.Top + setting.Rect.Height * scale;
                    }
                    Point pbl = new Point(left, setting.Rect.Top);
                    Point plbr = new Point(setting.Rect.Right, bottom);
                    sr = GetRec(pbl, plbr);
                    break;
                // Mirror of the top-middle case, anchored at the top edge.
                case _CenterBottomButtonName:
                    
                    if (islock)
                    {
                        double scale = Math.Max(minWidth/setting.Rect.Width, (bottom - setting.Rect.Top)/setting.Rect.Height);
                        double minScale = (_totalRect.Bottom - setting.Rect.Top)/setting.Rect.Height;
                        minScale = Math.Min(minScale, (_totalRect.Right - centerX)/setting.Rect.Width*2);
                        minScale = Math.Min(minScale, (centerX - _totalRect.Left)/setting.Rect.Width*2);
                        scale = Math.Min(minScale, scale);
                        bottom = setting.Rect.Top + setting.Rect.Height * scale;
                        right = centerX + setting.Rect.Width * scale / 2;
                        left = centerX - setting.Rect.Width * scale / 2;
                        
                    }
                    else
                    {
                        left = setting.Rect.Left;
                        right = setting.Rect.Right;
                    }
                    Point pbc = new Point(left, setting.Rect.Top);
                    Point pcbr = new Point(right, bottom);
                    sr = GetRec(pbc, pcbr);
                    break;
                // Example with Rect (100,100,400,300), sx 100, sy 20 and _totalRect 0,0 to
                // 1920x1080. Then right = 600 and bottom = 420, so scale = max(500/400, 320/300) =
                // 1.25. The cap is min(1820/400, 980/300), about 3.27, so the result is 500x375
                // from the top-left corner.
                case _RightBottomButtonName:
                    if (islock)
                    {
                        double scale = Math.Max((right - setting.Rect.Left) / setting.Rect.Width, (bottom - setting.Rect.Top) / setting.Rect.Height);
                        double minScale = Math.Min((_totalRect.Right - setting.Rect.Left) / setting.Rect.Width, (_totalRect.Bottom - setting.Rect.Top) / setting.Rect.Height);
                        scale = Math.Min(minScale, scale);
                        bottom = setting.Rect.Top + setting.Rect.Height * scale;
                        right = setting.Rect.Left + setting.Rect.Width * scale;
                    }
                    Point pr1 = new Point(right, bottom);
                    sr = GetRec(setting.Rect.TopLeft,pr1);
                    break;
                // Moving uses the raw delta, not the minimum-clamped edges. First left/top are
                // pulled into _totalRect, then the rect is pushed back so its right/bottom edge
                // fits. For example, with right limit 1920, width 400 and candidate left 1700, sx
                // becomes -180 and left becomes 1520.
                case _DragButtonName:
                    left = setting.Rect.Left + sx;
                    top = setting.Rect.Top + sy;
                    left = Math.Max(_totalRect.Left, Math.Min(_totalRect.Right, left));
                    top = Math.Max(_totalRect.Top, Math.Min(_totalRect.Bottom, top));
                    if (left + setting.Rect.Width > _totalRect.Right)
                    {
                        sx = _totalRect.Right - left - setting.Rect.Width;
                        left += sx;
                    }
                    if (top + setting.Rect.Height > _totalRect.Bottom)
                    {
                        sy = _totalRect.Bottom - top - setting.Rect.Height;
                        top += sy;
                    }
                        sr = new Rect(left, top, setting.Rect.Width, setting.Rect.Height);
                    break;
                default:
                    return;
            }
            // setting.Rect is written only here, on release; every earlier frame only redraws the
            // border preview.
            if (isFinish)
            {
                setting.Rect = sr;
            }
            else
            {
                ResetSize(sr);
            }
            
        }

        /// <summary>
        /// Builds a Rect from two corners given in either order by taking the per-axis minimum and
        /// maximum.
        /// </summary>
        private Rect GetRec(Point pt1,Point pt2)
        {
            Point l = new Point(Math.Min(pt1.X, pt2.X), Math.Min(pt1.Y, pt2.Y));
            Point r = new Point(Math.Max(pt1.X, pt2.X), Math.Max(pt1.Y, pt2.Y));
            Rect rec = new Rect(l, r);
            return rec;
        }

        /// <summary>
        /// Every handle gets the same press handler. Its Name is what later selects the resize
        /// rule.
        /// </summary>
        private Button NewButton(HorizontalAlignment hor,VerticalAlignment ver,double width,double height,string name,Cursor cursor )
        {
            Button b = new Button();
            b.Name = name;
            b.HorizontalAlignment = hor;
            b.VerticalAlignment = ver;
            b.Width = width;
            b.Height = height;
            b.PreviewMouseLeftButtonDown += this_MouseDown;
            b.Cursor = cursor;
            return b;

        }

        /// <summary>
        /// The handles are aligned inside the Grid that fills the border, so they stay at the
        /// corners and edge midpoints as ResetSize changes the border's size. The larger move
        /// handle sits at the centre.
        /// </summary>
        private void InitButton(Grid g)
        {
            
            g.Children.Add(NewButton(HorizontalAlignment.Left, VerticalAlignment.Top, 10, 10, _LeftTopButtonName, Cursors.SizeNWSE));
            g.Children.Add(NewButton(HorizontalAlignment.Center, VerticalAlignment.Top, 10, 10, _CenterTopButtonName, Cursors.SizeNS));
            g.Children.Add(NewButton(HorizontalAlignment.Right, VerticalAlignment.Top, 10, 10, _RightTopButtonName, Cursors.SizeNESW));
            g.Children.Add(NewButton(HorizontalAlignment.Left, VerticalAlignment.Center, 10, 10, _LeftCenterButtonName, Cursors.SizeWE)); 
            g.Children.Add(NewButton(HorizontalAlignment.Right, VerticalAlignment.Center, 10, 10, _RightCenterButtonName, Cursors.SizeWE)); 
            g.Children.Add(NewButton(HorizontalAlignment.Left, VerticalAlignment.Bottom, 10, 10, _LeftBottomButtonName, Cursors.SizeNESW));
            g.Children.Add(NewButton(HorizontalAlignment.Center, VerticalAlignment.Bottom, 10, 10, _CenterBottomButtonName, Cursors.SizeNS));
            g.Children.Add(NewButton(HorizontalAlignment.Right, VerticalAlignment.Bottom, 10, 10, _RightBottomButtonName, Cursors.SizeNWSE));
            var b = NewButton(HorizontalAlignment.Center, VerticalAlignment.Center, 20, 20, _DragButtonName, Cursors.Hand); 
            b.Style = FindResource("Skin02_SelectAreaDragButton_Style") as Style;
            g.Children.Add(b);
        }

        /// <summary>
        /// Does nothing while a window is open. DataContext is set before Show so that this_Loaded
        /// finds the CaptureSetting.
        /// </summary>
        public static void ShowWindow(object obj)
        {
            if (_instance != null)
                return;
            _instance = new ScreenShotSelectArea();
            _instance.DataContext = obj;
            _instance.Show();
        }

        /// <summary>
        /// Closes the open window and clears _instance here as well, so a later ShowWindow creates
        /// a fresh one.
        /// </summary>
        public static void ShutDown()
        {
            if (_instance == null)
                return;
            _instance.Close();
            _instance = null;
        }
    }
}
