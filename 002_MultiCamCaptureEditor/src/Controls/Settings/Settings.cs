/*
 * Keeps application-wide settings in one lazily created instance: the list of hotkey items, the
 * combined desktop rectangle, DPI and scale factors, and state for a separate panel service
 * reached through native calls. Initialize loads hotkey items from HotKeyManager and recomputes
 * the display geometry. Unless StartType is API, it then registers each hotkey against the main
 * window's handle through the Win32 RegisterHotKey function. The suspend, resume, register and
 * unregister methods walk the same list and build a WindowInteropHelper from
 * MainWindow._mainWindow. The panel methods all pass _rpcClient, which BRIVERIAInitial fills, and
 * turn a non-zero status or a caught exception into false or zero results.
 */
using MultiCamCaptureEditor.Controls.Dialog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using Capture;

namespace MultiCamCaptureEditor.Controls.Settings
{
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Win32 functions whose return is non-zero on success. The public instance
        /// RegisterHotKey() and UnregisterHotKey() reuse these names, and calls with a window
        /// handle and ID resolve to these externs.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint RegisterHotKey(IntPtr hWnd, uint id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        public static extern uint UnregisterHotKey(IntPtr hWnd, uint id);

        #region Delegate

        /// <summary>
        /// Native calls into the panel service, each returning a status where 0 means success. The
        /// StringBuilder arguments are UTF-16 buffers that the native side writes ([Out]) or reads
        /// ([In]).
        /// </summary>
        [DllImport("ScreenXpertRpcClient.dll", EntryPoint = "Api_BRIVERIA_RpcClientInitialize")]
        private static extern long Api_BRIVERIA_RpcClientInitialize([Out] out IntPtr rpcClient);

        [DllImport("ScreenXpertRpcClient.dll", EntryPoint = "Api_BRIVERIA_GetMultiScreenSeriesType")]
        private static extern long Api_BRIVERIA_GetMultiScreenSeriesType(IntPtr rpcClient, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder ipstring);

        [DllImport("ScreenXpertRpcClient.dll", EntryPoint = "Api_BRIVERIA_MoveWindowToCPanel")]
        private static extern long Api_BRIVERIA_MoveWindowToCPanel(IntPtr rpcClient, [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstring);

        [DllImport("ScreenXpertRpcClient.dll", EntryPoint = "Api_BRIVERIA_GetMultiScreenSeriesRect")]
        private static extern long Api_BRIVERIA_GetMultiScreenSeriesRect(IntPtr rpcClient, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder ipstring);

        [DllImport("ScreenXpertRpcClient.dll", EntryPoint = "Api_BRIVERIA_GetMultiScreenSeriesPhysicalPanelSize")]
        private static extern long Api_BRIVERIA_GetMultiScreenSeriesPhysicalPanelSize(IntPtr rpcClient, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder ipstring);

        [DllImport("ScreenXpertRpcClient.dll", EntryPoint = "Api_BRIVERIA_MoveWindowToBPanel")]
        private static extern long Api_BRIVERIA_MoveWindowToBPanel(IntPtr rpcClient, [In, MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstring);

        [DllImport("ScreenXpertRpcClient.dll", EntryPoint = "Api_BRIVERIA_CheckScreenPadMode")]
        private static extern long Api_BRIVERIA_CheckScreenPadMode(IntPtr rpcClient);

        #endregion

        #region NotifyPropertyChange
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Field
        #region  local hotkeys and ext hotkeys
        /// <summary>
        /// Holds the same HotKeyItem objects that HotKeyManager.HotKeyItems held when Initialize
        /// last ran, not copies of them.
        /// </summary>
        private List<HotKeyItem> _hotKeyList = new List<HotKeyItem>();
        private Rect _totalRect = new Rect();
        private Capture.StartType _startType = Capture.StartType.CLICK;
        private bool _isBRIVERIA = false;
        private bool _isInScreenPad = false;
        private bool _isInScreenPadFormRect = false;
        private bool _isFileNotFound = false;
        /// <summary>
        /// Set by BRIVERIAInitial through its out parameter; IntPtr.Zero before that runs.
        /// </summary>
        private IntPtr _rpcClient = IntPtr.Zero;
        private bool _isDetachForBRIVERIA = false;
        #endregion
        #endregion

        #region Property
        private static Settings _instance = null;
        /// <summary>
        /// Created on first read without any locking and reused for every later read.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Settings();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Raises HotKeyList only when a different list object is assigned. Initialize clears and
        /// refills the existing list in place, which raises nothing.
        /// </summary>
        public List<HotKeyItem> HotKeyList
        {
            get { return _hotKeyList; }
            set
            {
                if (_hotKeyList != value)
                {
                    _hotKeyList = value;
                    OnPropertyChanged("HotKeyList");
                }
            }
        }

        /// <summary>
        /// 根据描述得到相应的HotKeyID
        /// </summary>
        public uint GetHotKeyID(string description)
        {
            // Returns the ID of the first item whose Describe matches exactly, or 0 when none
            // matches, so a result of 0 cannot tell "not found" from an item whose ID is 0.
            if (_hotKeyList.Any(i => i.Describe == description))
                return _hotKeyList.Find(i => i.Describe == description).ID;
            return 0;
        }

        public uint StartStopRecordingID
        {
            // Fixed ID. SuspendHotkey and ResumeHotkey compare against the same 0xAA00 literal to
            // leave this hotkey registered while the others are released.
            get { return 0xAA00; }
        }

        public Rect TotalRect
        {
            get { return _totalRect; }
            set { _totalRect = value; }
        }

        public StartType StartType { get => _startType; set => _startType = value; }

        public bool IsBRIVERIA { get => _isBRIVERIA; set => _isBRIVERIA = value; }

        public bool IsInScreenPad { get => _isInScreenPad; set => _isInScreenPad = value; }

        public bool IsInScreenPadFormRect { get => _isInScreenPadFormRect; set => _isInScreenPadFormRect = value; }

        public bool IsFileNotFound { get => _isFileNotFound; set => _isFileNotFound = value; }

        public IntPtr RpcClient { get => _rpcClient; set => _rpcClient = value; }

        public bool IsDetachForBRIVERIA { get => _isDetachForBRIVERIA; set => _isDetachForBRIVERIA = value; }
        public List<MonitorInfo> MonitorInfos { get => _monitorInfos; set => _monitorInfos = value; }

        public bool IsCanSelectSourceItem { get => _isCanSelectSourceItem; set => _isCanSelectSourceItem = value; }

        public float DpiX
        {
            get { return _dpiX; }
            set { _dpiX = value; }
        }

        public float DpiY
        {
            get { return _dpiY; }
            set { _dpiY = value; }
        }

        public float ScaleX
        {
            get { return _scaleX; }
            set { _scaleX = value; }
        }

        public float ScaleY
        {
            get { return _scaleY; }
            set { _scaleY = value; }
        }

        public bool IsUseOnVisualChildrenChanged
        {
            get { return _isUseOnVisualChildrenChanged; }
            set { _isUseOnVisualChildrenChanged = value; }
		}

        #endregion

        #region SettingFunc
        /// <summary>
        /// Unregisters ID, then tries to register the new key with the NM_None modifier value. If
        /// that fails, it registers oldkey under the same ID and NM_None and returns false; the
        /// result of that second registration is not checked.
        /// </summary>
        private bool ReregisterHotKey(IntPtr handle, uint ID, int key, int oldkey)
        {
            UnregisterHotKey(handle, ID);
            if (!RegisterHotKey(handle, ID, key, (uint)SelectKeyValue.NM_None))
            {
                RegisterHotKey(handle, ID, oldkey, (uint)SelectKeyValue.NM_None); //Reregister old hotkey
                return false;
            }
            else
                return true;
        }

        #endregion

        #region Function
        /// <summary>
        /// The list is refilled before registration because RegisterHotKey iterates it. With
        /// StartType.API no hotkeys are registered at all.
        /// </summary>
        public void Initialize()
        {
            _hotKeyList.Clear();
            HotKeyManager.LoadHotKeySettingFile();
            foreach (HotKeyItem item in HotKeyManager.HotKeyItems)
            {
                _hotKeyList.Add(item);
            }
            this.ResetDisplaySetting();
            if (this.StartType != StartType.API)
                RegisterHotKey();
        }

        /// <summary>
        /// Releases every hotkey except ID 0xAA00 (StartStopRecordingID), so that key keeps working
        /// while the others are suspended. ResumeHotkey registers the same set again with each
        /// item's current HotKey and SelectKey.
        /// </summary>
        public void SuspendHotkey()
        {
            System.Windows.Interop.WindowInteropHelper wih = new WindowInteropHelper(MainWindow._mainWindow);
            IntPtr mainWindowPtr = wih.Handle;
            foreach (HotKeyItem item in _hotKeyList)
            {
                if (item.ID.Equals(0xAA00))
                {
                    continue;
                }
                UnregisterHotKey(mainWindowPtr, item.ID);
            }
        }

        public void ResumeHotkey()
        {
            System.Windows.Interop.WindowInteropHelper wih = new WindowInteropHelper(MainWindow._mainWindow);
            IntPtr mainWindowPtr = wih.Handle;
            foreach (HotKeyItem item in _hotKeyList)
            {
                if (item.ID.Equals(0xAA00))
                {
                    continue;
                }
                // Registration failures are ignored here, unlike in RegisterHotKey(), which shows
                // a warning for each failed item.
                RegisterHotKey(mainWindowPtr, item.ID, KeyInterop.VirtualKeyFromKey(item.HotKey), item.SelectKey);
            }
        }

        /// <summary>
        /// Registers every item, including 0xAA00. Each failure shows its own warning dialog,
        /// filling the localized RegisterHotKeyFailWarning format with the localized description as
        /// {0} and the key text as {1}.
        /// </summary>
        public void RegisterHotKey()
        {
            System.Windows.Interop.WindowInteropHelper wih = new WindowInteropHelper(MainWindow._mainWindow);
            IntPtr mainWindowPtr = wih.Handle;
            foreach (HotKeyItem item in _hotKeyList)
            {
                if (!RegisterHotKey(mainWindowPtr, item.ID, KeyInterop.VirtualKeyFromKey(item.HotKey), item.SelectKey))
                {
                    String str = StringTranslator.GetString("RegisterHotKeyFailWarning");
                    String key = "";
                    // Only the Alt, Ctrl and Ctrl+Alt values get a prefix; any other modifier
                    // value shows the bare key. For example, SelectKey NM_CK with Key.F5 gives
                    // "Ctrl + F5".
                    switch (item.SelectKey)
                    {
                        case ((uint)SelectKeyValue.NM_AK):
                            key = "Alt + ";
                            break;
                        case ((uint)SelectKeyValue.NM_CK):
                            key = "Ctrl + ";
                            break;
                        case ((uint)SelectKeyValue.NM_ACK):
                            key = "Ctrl + Alt + ";
                            break;
                        default:
                            key = "";
                            break;
                    }
                    String des = StringTranslator.GetString(item.Describe);
                    String hkey = item.HotKey.ToString();
                    hkey = key + hkey;
                    str = string.Format(str, des, hkey);
                    WarningDialog.ShowMessage(str, MainWindow._mainWindow);
                }
            }
        }

        /// <summary>
        /// Unlike SuspendHotkey, this also releases ID 0xAA00, so every item in the list is
        /// unregistered.
        /// </summary>
        public void UnregisterHotKey()
        {
            System.Windows.Interop.WindowInteropHelper wih = new WindowInteropHelper(MainWindow._mainWindow);
            IntPtr mainWindowPtr = wih.Handle;
            foreach (HotKeyItem item in _hotKeyList)
            {
                UnregisterHotKey(mainWindowPtr, item.ID);
            }
        }


        /// <summary>
        /// Argument order differs from the extern: selectKey goes to fsModifiers and key goes to
        /// vk. A zero native return maps to false, and Convert.ToUInt32 throws OverflowException if
        /// key is negative.
        /// </summary>
        private bool RegisterHotKey(IntPtr handle, uint id, int key, uint selectKey)
        {
            if (RegisterHotKey(handle, id, (uint)selectKey, Convert.ToUInt32(key)) == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Bounds start at 0, so the result always contains the origin. Monitors at
        /// (0,0)–(1920,1080) and (1920,0)–(3840,1080) give Rect(0,0,3840,1080), and a monitor whose
        /// left edge is -1920 pulls Left to -1920. With no monitors the rect is 0×0 at the origin,
        /// and DPI and scale keep their previous values.
        /// </summary>
        public void ResetDisplaySetting()
        {
            double l = 0;
            double t = 0;
            double r = 0;
            double b = 0;
            int count = 0;

            foreach (MonitorInfo info in CaptureManager.EnumerateMoniter())
            {
                // DPI and scale come from the first enumerated monitor only, using a Graphics
                // created for a null window handle. Scale is (monitor width / visible clip width)
                // / (DPI / 96). For example, a 3840-pixel-wide monitor with a clip width of 2560
                // at 144 DPI gives (3840 / 2560) / 1.5 = 1.0.
                if (count == 0)
                {
                    count++;

                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        this._dpiX = graphics.DpiX;
                        this._dpiY = graphics.DpiY;
                        this._scaleX = (float)(info.mRect.Width / graphics.VisibleClipBounds.Width) / (_dpiX / 96);
                        this._scaleY = (float)(info.mRect.Height / graphics.VisibleClipBounds.Height) / (_dpiY / 96);
                    }
                }
                l = Math.Min(info.mRect.left, l);
                t = Math.Min(info.mRect.top, t);
                r = Math.Max(info.mRect.right, r);
                b = Math.Max(info.mRect.bottom, b);
            }
            _totalRect = new Rect(l, t, r - l, b - t);
        }

        #region Self BRIVERIA

        /// <summary>
        /// Rectangle stored as left, top, width and height. Right and bottom are derived, and
        /// IsEmpty is true whenever Width or Height is zero or negative. Empty is the default value
        /// with every field 0.
        /// </summary>
        public struct BRIVERIARect
        {
            public int left;
            public int top;
            public int Width;
            public int Height;

            public int right
            {
                get
                {
                    return left + Width;
                }
            }

            public int bottom
            {
                get
                {
                    return top + Height;
                }
            }

            public BRIVERIARect(int left, int top, int Width, int Height)
            {
                this.left = left;
                this.top = top;
                this.Width = Width;
                this.Height = Height;
            }

            public bool IsEmpty
            {
                get
                {
                    return (left >= right) || (top >= bottom);
                }
            }

            public static readonly BRIVERIARect Empty = new BRIVERIARect();
        }

        public System.Text.StringBuilder screen1 = new System.Text.StringBuilder("ScreenPad");
        public System.Text.StringBuilder screen2 = new System.Text.StringBuilder("Libra");
        public System.Text.StringBuilder screen3 = new System.Text.StringBuilder("ScreenPad Plus");
        /// <summary>
        /// A status of 0 means the panel service answered. On success _rpcClient holds the client
        /// handle used by every other panel call, and IsBRIVERIA records the outcome.
        /// </summary>
        public bool BRIVERIAInitial()
        {
            // There is no try/catch here, so a failure to load the native library or entry point
            // reaches the caller as an exception, unlike most of the other panel calls.
            long status = Api_BRIVERIA_RpcClientInitialize(out this._rpcClient);
            if (status == 0)
            {
                IsBRIVERIA = true;
                return true;
            }
            else
            {
                IsBRIVERIA = false;
                return false;
            }
        }

        /// <summary>
        /// Returns an empty builder without calling native code when _rpcClient is IntPtr.Zero.
        /// Exceptions from the call are swallowed, and whatever the builder holds at that point is
        /// returned.
        /// </summary>
        public StringBuilder GetMutiScreenSeriesType()
        {
            StringBuilder ipstring = new StringBuilder();
            if (this._rpcClient == IntPtr.Zero)
            {
                return ipstring;
            }
            try
            {
                Api_BRIVERIA_GetMultiScreenSeriesType(this._rpcClient, ipstring);
            }
            catch
            {

            }
            return ipstring;
        }

        /// <summary>
        /// Status 0 gives true. Any other status, or any exception such as a missing native
        /// library, gives false.
        /// </summary>
        public bool MoveWindowToCPancel(StringBuilder title)
        {
            try
            {
                long status = Api_BRIVERIA_MoveWindowToCPanel(this._rpcClient, title);
                if (status == 0)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same status and exception handling as MoveWindowToCPancel, applied to the other panel
        /// call.
        /// </summary>
        public bool MoveWindowToBPancel(StringBuilder title)
        {
            try
            {
                long status = Api_BRIVERIA_MoveWindowToBPanel(this._rpcClient, title);
                if (status == 0)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Expects the native call to write four comma-separated integers for left, top, width and
        /// height. For example, "0,1080,1920,515" gives left 0, top 1080, right 1920 and bottom
        /// 1595. An exception, a non-zero status, a field count other than four, or a value
        /// Convert.ToInt32 rejects all give a 0×0 rect, which SetBRIVERIADetachInfo treats as too
        /// small.
        /// </summary>
        public BRIVERIARect GetMultiScreenSeriesRect()
        {
            StringBuilder ipstring = new StringBuilder(1024);
            long status = -1;
            try
            {
                status = Api_BRIVERIA_GetMultiScreenSeriesRect(this._rpcClient, ipstring);
            }
            catch
            {
                return new BRIVERIARect(0, 0, 0, 0);
            }
            if (status == 0)
            {
                string[] rectList = ipstring.ToString().Split(',');
                if (rectList.Length == 4)
                {
                    try
                    {
                        BRIVERIARect ret = new BRIVERIARect(Convert.ToInt32(rectList[0]), Convert.ToInt32(rectList[1]), Convert.ToInt32(rectList[2]), Convert.ToInt32(rectList[3]));
                        return ret;
                    }
                    catch
                    {
                        return new BRIVERIARect(0, 0, 0, 0);
                    }
                }
                else
                {
                    return new BRIVERIARect(0, 0, 0, 0);
                }
            }
            else
            {
                return new BRIVERIARect(0, 0, 0, 0);
            }
        }

        public struct BRIVERIASize
        {
            public int cx;
            public int cy;
            public BRIVERIASize(int x, int y)
            {
                cx = x;
                cy = y;
            }
        }

        public BRIVERIASize GetMultiScreenSeriesPhysicalPanelSize()
        {
            StringBuilder ipstring = new StringBuilder(1024);
            long status = Api_BRIVERIA_GetMultiScreenSeriesPhysicalPanelSize(this._rpcClient, ipstring);
            if (status == 0)
            {

                return new BRIVERIASize(0, 0);
            }
            else
            {
                return new BRIVERIASize(0, 0);
            }
        }

        /// <summary>
        /// Returns true only for status 0 and traces the raw status on each call; an exception is
        /// traced and the method returns false.
        /// </summary>
        public bool IsScreenPadExist()
        {
            bool ret = false;
            try
            {
                long status = Api_BRIVERIA_CheckScreenPadMode(this._rpcClient);
                Trace.WriteLine("MCCE: Api_BRIVERIA_CheckScreenPadMode return value is " + status.ToString());
                if (status == 0)
                {
                    ret = true;
                }
            }
            catch
            {
                Trace.WriteLine("MCCE: Api_BRIVERIA_CheckScreenPadMode error");
            }
            return ret;
        }

        /// <summary>
        /// Does nothing unless IsBRIVERIA is set. In multi mode it returns early when the panel
        /// rect is under 100 in width or height, which includes the 0×0 failure result of
        /// GetMultiScreenSeriesRect.
        /// </summary>
        public void SetBRIVERIADetachInfo()
        {
            if (IsBRIVERIA)
            {
                bool isMulti = MainWindow._mainWindow.isMulti;
                if (isMulti)
                {
                    BRIVERIARect rect = Settings.Instance.GetMultiScreenSeriesRect();
                    if (rect.Width < 100 || rect.Height < 100)
                    {
                        return;
                    }
                    Rect detachWindow = new Rect(LibraryPage._libraryPage.Left, LibraryPage._libraryPage.Top, LibraryPage._libraryPage.Width, LibraryPage._libraryPage.Height);
                    WindowState windowState = LibraryPage._libraryPage.WindowState;
                    bool isTwoSide = false;
                    if (((windowState == WindowState.Maximized) || (LibraryPage._libraryPage.Height < 242)) || LibraryPage._libraryPage.Width < 416)
                        isTwoSide = true;
                    // The detached window counts as on the panel when it lies within the panel
                    // rect grown by 300 on every side. For a panel at (0,1080) sized 1920×515, the
                    // window needs Left ≥ -300, Top ≥ 780, Right ≤ 2220 and Bottom ≤ 1895. The
                    // third argument to ConfigureUtils.SetWindowRectForBRIVERIA carries that
                    // result.
                    if (detachWindow.Left >= rect.left - 300 && detachWindow.Top >= rect.top - 300 && detachWindow.Right <= rect.right + 300 && detachWindow.Bottom <= rect.bottom + 300)
                    {
                        ConfigureUtils.SetWindowRectForBRIVERIA(true, MainWindow._mainWindow.isMulti, true, isTwoSide, detachWindow);
                    }
                    else
                    {
                        ConfigureUtils.SetWindowRectForBRIVERIA(true, isMulti, false, isTwoSide, detachWindow);
                    }
                }
                else
                {
                    // Outside multi mode the third and fourth arguments are false and an empty
                    // Rect is passed, so LibraryPage's geometry is not read.
                    ConfigureUtils.SetWindowRectForBRIVERIA(true, isMulti, false, false, new Rect());
                }
            }
        }

        #endregion

        #endregion


        public List<MonitorInfo> _monitorInfos = new List<MonitorInfo>();
        bool _isCanSelectSourceItem = true;
        public bool isChangeScroll = false;
        /// <summary>
        /// DPI defaults to 96 and scale to 1 until ResetDisplaySetting runs with at least one
        /// monitor.
        /// </summary>
        float _dpiX = 96, _dpiY = 96;
        float _scaleX = 1, _scaleY = 1;
        private bool _isUseOnVisualChildrenChanged = false;
    }
}
