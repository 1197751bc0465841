using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// Picks the screen capture area: shows the ScreenShotSelectArea overlay over a
    /// CaptureSetting and keeps the screen settings dialog's width and height boxes in step with
    /// the area the overlay sets.
    /// </summary>
    public static class ScreenShot
    {
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT pt);

        private static CaptureSetting _setting = null;

        /// <summary>
        /// Returns false, and opens nothing, when an overlay was open: that one is closed, so the
        /// next call shows a fresh overlay for the given setting.
        /// </summary>
        public static bool ShowWindow(CaptureSetting setting)
        {
            bool wasOpen = ScreenShotSelectArea._instance != null;
            ShutDown();
            if (wasOpen)
                return false;
            _setting = setting;
            _setting.PropertyChanged += OnSettingPropertyChanged;
            ScreenShotSelectArea.ShowWindow(setting);
            return true;
        }

        public static void ShutDown()
        {
            if (_setting != null)
            {
                _setting.PropertyChanged -= OnSettingPropertyChanged;
                _setting = null;
            }
            ScreenShotSelectArea.ShutDown();
        }

        /// <summary>
        /// The cursor position in screen pixels, the unit of CaptureSetting.Rect.
        /// </summary>
        public static Point GetCursorPoint()
        {
            POINT pt;
            GetCursorPos(out pt);
            return new Point(pt.X, pt.Y);
        }

        private static void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Typing in the size boxes sets Rect too; the boxes keep what is being typed.
            if (e.PropertyName == "Rect" && !(Keyboard.FocusedElement is TextBox))
            {
                ScreenSettings_Dialog._screenSettings_Dialog.SelectAreaChanged();
            }
        }
    }
}
