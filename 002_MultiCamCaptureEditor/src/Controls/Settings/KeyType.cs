namespace MultiCamCaptureEditor.Controls.Settings
{
    /// <summary>
    /// Hotkey modifier flags as RegisterHotKey takes them (MOD_ALT = 1, MOD_CONTROL = 2).
    /// </summary>
    public enum SelectKeyValue : uint
    {
        NM_None = 0,
        NM_AK = 1,
        NM_CK = 2,
        NM_ACK = 3
    }

    /// <summary>
    /// Key groups in the numbering that HotKeyItem.GetNumByKey builds from the virtual-key code:
    /// digits and numpad keys from 1, F1-F12 from 17, letters from 29, Space to Help from 64.
    /// The names are what GetHotKeyName shows for keys without a symbol of their own.
    /// </summary>
    public enum KeyType
    {
        None = 0,
        N0, N1, N2, N3, N4, N5, N6, N7, N8, N9,
        Multi, Plus, Separator, NumMinus, Point, Slash,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Backspace, Tab, Clear, Enter, Shift, Ctrl, Alt, Pause, CapsLock,
        Space, PageUp, PageDown, End, Home, Left, Up, Right, Down, Select, Print, Execute, PrintScreen, Insert, Delete, Help,
        Esc, Semicolon, Comma, Wave, LeftBrackets, AntiSlash, RightBrackets, Quotation
    }
}
