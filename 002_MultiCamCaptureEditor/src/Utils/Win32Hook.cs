using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MultiCamCaptureEditor.Utils
{
    /// <summary>
    /// wParam values of WM_DEVICECHANGE (DBT_*) and WM_POWERBROADCAST (PBT_APMRESUMEAUTOMATIC).
    /// </summary>
    public enum DbtHookAction
    {
        DBT_RESUMEAUTOMATIC = 0x0012,
        DBT_DEVICEARRIVAL = 0x8000,
        DBT_DEVICEREMOVECOMPLETE = 0x8004
    }

    /// <summary>
    /// The device-interface form of DEV_BROADCAST_HDR that WM_DEVICECHANGE points lParam at.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
        public Guid dbcc_classguid;
        public char dbcc_name;
    }

    /// <summary>
    /// Hooks a window's message loop and hands each registered message to its handlers. A handler
    /// returns true when it has handled the message.
    /// </summary>
    public class Win32Hook
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        private HwndSource _source;
        private readonly Dictionary<int, List<Func<int, IntPtr, IntPtr, bool>>> _handlers = new Dictionary<int, List<Func<int, IntPtr, IntPtr, bool>>>();

        /// <summary>
        /// The window must already have its handle, so this is called from Loaded onward.
        /// </summary>
        public void InitializeHwndSource(Window window)
        {
            _source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            _source.AddHook(WndProc);
            // WM_DEVICECHANGE brings device-interface arrivals and removals only to a window that
            // registered for them: 5 is DBT_DEVTYP_DEVICEINTERFACE, 4 is
            // DEVICE_NOTIFY_ALL_INTERFACE_CLASSES.
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = 5;
            RegisterDeviceNotification(_source.Handle, ref filter, 4);
        }

        public void AddHandler(int msg, Func<int, IntPtr, IntPtr, bool> handler)
        {
            if (!_handlers.ContainsKey(msg))
                _handlers[msg] = new List<Func<int, IntPtr, IntPtr, bool>>();
            _handlers[msg].Add(handler);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            List<Func<int, IntPtr, IntPtr, bool>> handlers;
            if (_handlers.TryGetValue(msg, out handlers))
            {
                foreach (Func<int, IntPtr, IntPtr, bool> handler in handlers)
                {
                    if (handler(msg, wParam, lParam))
                        handled = true;
                }
            }
            return IntPtr.Zero;
        }
    }
}
