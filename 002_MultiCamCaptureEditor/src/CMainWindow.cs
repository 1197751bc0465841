/*
 * Runs a window whose template supplies eight named edge and corner rectangles that act as resize
 * handles. Once the window has loaded, the mouse move and mouse down events of each rectangle go
 * to ResizePressed. It turns the rectangle's name into a direction, shows the matching cursor and,
 * while the left button is down, asks Windows through SendMessage to size the window from that
 * edge. The native handle captured at SourceInitialized is shared by that call and by
 * FlashThisIcon, so both need that event to have fired. State changes collapse the edge handles
 * when the window is maximized and restore them when it returns to normal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using MultiCamCaptureEditor.Controls.Settings;

namespace MultiCamCaptureEditor
{
	/// <summary>
	/// Interaction logic for CMainWindow
	/// </summary>
	public class CMainWindow : Window
	{
		#region 상수 정의

		public const Int32 WM_SYSCOMMAND = 0x112;
		public const Int32 SC_MINIMIZE   = 0xF020;

		public const Int32 WM_KEYDOWN = 0x100;
		public const Int32 WM_KEYUP   = 0x101;
		public const Int32 WM_CHAR    = 0x102;

		#endregion

		#region #.cctor

		public CMainWindow()
		{
			// SourceInitialized fires before Loaded, so HwndSource is already set by the time any
			// resize handle is wired up.
			SourceInitialized += CMainWindow_SourceInitialized;
			Loaded            += CMainWindow_Loaded;

			// The handler is registered with handledEventsToo set to true, so the cursor reset
			// still runs for moves that ResizePressed has already marked handled.
			AddHandler(MouseMoveEvent, new MouseEventHandler(CMainWindow_MouseMove), true);

			StateChanged += CMainWindow_StateChanged;
		}

		private void CMainWindow_StateChanged(object sender, EventArgs e)
		{
			// The detached window, recognised by a title equal to the translated detach string,
			// uses a second template; both templates must name their border rectangles the same
			// way.
			var template = Application.Current.Resources["CustomWindowTemplete"] as ControlTemplate;
			if(Title.Equals(StringTranslator.GetString("MCCEProject_Detach")))
				template = Application.Current.Resources["PageCustomWindowTemplete"] as ControlTemplate;

			if(template == null) return;
			var topRect    = template.FindName("ResizeBorderTop",    this) as Rectangle;
			var leftRect   = template.FindName("ResizeBorderLeft",   this) as Rectangle;
			var rightRect  = template.FindName("ResizeBorderRight",  this) as Rectangle;
			var bottomRect = template.FindName("ResizeBorderBottom", this) as Rectangle;

			// Zero size when maximized leaves the four edge strips nothing to grab. The corner
			// rectangles are not changed here, and a minimized state keeps whatever sizes were
			// last set.
			if(WindowState == WindowState.Maximized)
			{
				topRect.Height    = 0;
				leftRect.Width    = 0;
				rightRect.Width   = 0;
				bottomRect.Height = 0;
			}
			else if(WindowState == WindowState.Normal)
			{
				// Restores a 5-unit grab strip on each edge when the window returns to normal
				// size.
				topRect.Height    = 5;
				leftRect.Width    = 5;
				rightRect.Width   = 5;
				bottomRect.Height = 5;
			}
		}
		#endregion

		#region 함수

		private void CMainWindow_MouseMove(object sender, MouseEventArgs e)
		{
			if(Mouse.LeftButton != MouseButtonState.Pressed)
			{
				// The cursor goes back to the default only when the button is up and the pointer
				// is over an element whose name lacks ResizeBorder, undoing the cursor set by
				// ResizePressed.
				if(e.OriginalSource is FrameworkElement source && !source.Name.Contains("ResizeBorder"))
				{
					Cursor = null;
				}
			}
		}

		private void CMainWindow_SourceInitialized(object sender, EventArgs e)
		{
			// The handle comes from the window's own presentation source and feeds the native
			// calls in ResizeWindow and FlashThisIcon.
			HwndSource = PresentationSource.FromVisual((Visual) sender) as HwndSource;
		}

		private void CMainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			var template = Application.Current.Resources["CustomWindowTemplete"] as ControlTemplate;
			if(Title.Equals(StringTranslator.GetString("MCCEProject_Detach")))
				template = Application.Current.Resources["PageCustomWindowTemplete"] as ControlTemplate;

			if(template == null) return;
			// Each handle sends both its move event (to show the cursor) and its down event (to
			// start sizing) to ResizePressed. The template must contain all eight names.
			var topLeftRect = template.FindName("ResizeBorderTopLeft", this) as Rectangle;
			topLeftRect.MouseMove += ResizePressed; ;
			topLeftRect.MouseDown += ResizePressed;

			var topRect = template.FindName("ResizeBorderTop", this) as Rectangle;
			topRect.MouseMove += ResizePressed;
			topRect.MouseDown += ResizePressed;

			var topRightRect = template.FindName("ResizeBorderTopRight", this) as Rectangle;
			topRightRect.MouseMove += ResizePressed;
			topRightRect.MouseDown += ResizePressed;

			var leftRect = template.FindName("ResizeBorderLeft", this) as Rectangle;
			leftRect.MouseMove += ResizePressed;
			leftRect.MouseDown += ResizePressed;

			var rightRect = template.FindName("ResizeBorderRight", this) as Rectangle;
			rightRect.MouseMove += ResizePressed;
			rightRect.MouseDown += ResizePressed;

			var bottomLeftRect = template.FindName("ResizeBorderBottomLeft", this) as Rectangle;
			bottomLeftRect.MouseMove += ResizePressed;
			bottomLeftRect.MouseDown += ResizePressed;

			var bottomRect = template.FindName("ResizeBorderBottom", this) as Rectangle;
			bottomRect.MouseMove += ResizePressed;
			bottomRect.MouseDown += ResizePressed;

			var bottomRightRect = template.FindName("ResizeBorderBottomRight", this) as Rectangle;
			bottomRightRect.MouseMove += ResizePressed;
			bottomRightRect.MouseDown += ResizePressed;
		}

		public void ResizePressed(object sender, MouseEventArgs e)
		{
			// A maximized window is not resized, so the cursor is left as it is and the event is
			// not marked handled.
			if (WindowState == WindowState.Maximized) return;

			// The direction is the element name with the ResizeBorder prefix removed, for example
			// ResizeBorderTopLeft gives TopLeft, value 4. Enum.Parse throws if the remainder names
			// no ResizeDirection member.
			var rectangle = sender as FrameworkElement;
			//NOTE: If you are stuck on figuring out where the strings are coming from check the XAML
			//The names of the Control Template children in the XAML MATTER!
			var direction = (ResizeDirection) Enum.Parse(typeof(ResizeDirection), rectangle.Name.Replace("ResizeBorder", ""));

			Cursor = cursors[direction];

			if (e.LeftButton == MouseButtonState.Pressed)
			{
				//This is the line that does the heavy lifting
				ResizeWindow(direction);
			}

			// Marking the event handled keeps it from bubbling further, while the window's own
			// MouseMove handler still sees it.
			e.Handled = true;
		}

		public void ResizeWindow(ResizeDirection direction)
		{
			const Int32 SC_SIZE = 0xF000;

			// The direction is added to SC_SIZE to pick the edge, for example Bottom (6) gives
			// 0xF006.
			SendMessage(HwndSource.Handle, WM_SYSCOMMAND, new IntPtr(SC_SIZE + (Int32) direction), IntPtr.Zero);
		}

		/// <summary>
		/// Sequential layout keeps the fields in declaration order, so the struct marshals as the
		/// Win32 flash-info record.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FLASHWINFO
		{
			public UInt32 cbSize;
			public IntPtr hwnd;
			public UInt32 dwFlags;
			public UInt32 uCount;
			public UInt32 dwTimeout;
		}



		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern Int32 GetWindowThreadProcessId(IntPtr hwnd, out Int32 ID);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		public static extern int PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);


		[DllImport("user32.dll")]
		public static extern bool FlashWindowEx(ref FLASHWINFO pWFI);

		public void FlashThisIcon()
		{
			var winHandle = HwndSource.Handle;
			var pwfi      = new FLASHWINFO();
			// FlashWindowEx expects cbSize to hold the marshalled size of the struct.
			pwfi.cbSize  = Convert.ToUInt32(Marshal.SizeOf(pwfi));
			pwfi.hwnd    = winHandle;
			pwfi.dwFlags = 6;
			// The largest value the field can hold is used as the flash count.
			pwfi.uCount  = UInt32.MaxValue;
			pwfi.dwTimeout = 0;
			FlashWindowEx(ref pwfi);
		}

		#endregion
		/// <summary>
		/// Values run from 1 in declaration order and go straight into the SC_SIZE message, so
		/// reordering them changes which edge Windows sizes.
		/// </summary>
		public enum ResizeDirection
		{
			Left = 1,
			Right,
			Top,
			TopLeft,
			TopRight,
			Bottom,
			BottomLeft,
			BottomRight,
		}

		/// <summary>
		/// There is an entry for all eight directions, so every name that parses in ResizePressed
		/// finds a cursor.
		/// </summary>
		public Dictionary<ResizeDirection, Cursor> cursors = new Dictionary<ResizeDirection, Cursor>()
		{
			{ ResizeDirection.Top, Cursors.SizeNS},
			{ ResizeDirection.Bottom, Cursors.SizeNS},
			{ ResizeDirection.Left, Cursors.SizeWE},
			{ ResizeDirection.Right, Cursors.SizeWE},
			{ ResizeDirection.TopLeft, Cursors.SizeNWSE},
			{ ResizeDirection.BottomRight, Cursors.SizeNWSE},
			{ ResizeDirection.TopRight, Cursors.SizeNESW},
			{ ResizeDirection.BottomLeft, Cursors.SizeNESW},
		};


		/// <summary>
		/// Null until SourceInitialized has fired.
		/// </summary>
		public HwndSource HwndSource;
	}
}
