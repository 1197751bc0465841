/*
 * Holds one hotkey binding for the settings UI: an ID, a description, a WPF Key and a modifier
 * value. It raises PropertyChanged when ID, Describe, SelectKey or HotKey change to a different
 * value. Two static helpers turn a WPF Key into a display string. GetNumByKey converts the key to
 * a Win32 virtual-key code and then to a KeyType value, and GetHotKeyName maps that KeyType to a
 * short label or falls back to the enum member's name.
 */
using System;
using System.Windows.Input;

namespace MultiCamCaptureEditor.Controls.Settings
{
    public class HotKeyItem : System.ComponentModel.INotifyPropertyChanged
    {
        #region NotifyPropertyChange
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Field
        private uint _id = 0;
        private string _describe = string.Empty;
        /// <summary>
        /// Modifier value that Settings passes as the fsModifiers argument of the Win32
        /// RegisterHotKey; it starts as SelectKeyValue.NM_None.
        /// </summary>
        private uint _selectKey = (uint)SelectKeyValue.NM_None;
        private Key _hotKey = Key.None;
        #endregion
        #region Constructors
        /// <summary>
        /// Leaves SelectKey at NM_None, so the item carries that modifier value. Neither
        /// constructor raises PropertyChanged.
        /// </summary>
        public HotKeyItem(string describe, Key hotkey, uint id)
        {
            _describe = describe;
            _hotKey = hotkey;
            _selectKey = (uint)SelectKeyValue.NM_None;
            _id = id;
        }

        public HotKeyItem(string describe, Key hotkey, uint selectKey, uint id)
        {
            _describe = describe;
            _hotKey = hotkey;
            _selectKey = selectKey;
            _id = id;
        }

        #endregion
        #region Property
        /// <summary>
        /// Every setter in this region compares first and raises PropertyChanged only on a real
        /// change, so assigning the same value again notifies nobody.
        /// </summary>
        public uint ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        public string Describe
        {
            get { return _describe; }
            set
            {
                if (_describe != value)
                {
                    _describe = value;
                    OnPropertyChanged("Describe");
                }
            }
        }
        public uint SelectKey
        {
            get { return _selectKey; }
            set
            {
                if (_selectKey != value)
                {
                    _selectKey = value;
                    OnPropertyChanged("SelectKey");
                }
            }
        }
        public Key HotKey
        {
            get { return _hotKey; }
            set
            {
                if (_hotKey != value)
                {
                    _hotKey = value;
                    OnPropertyChanged("HotKey");
                }
            }
        }

        /// <summary>
        /// Plain auto-property: setting it raises no PropertyChanged.
        /// </summary>
        public Key OldKey { get; set; }

        /// <summary>
        /// Returns the numeric value of the WPF Key enum, not the Win32 virtual-key code; Settings
        /// converts through KeyInterop instead when it registers hotkeys.
        /// </summary>
        public int HotKeyValue
        {
            get { return (int)HotKey; }
        }

        /// <summary>
        /// Recomputed from _hotKey on every read. The HotKey setter raises a change only for
        /// "HotKey", not for this name.
        /// </summary>
        public string HotKeyName
        {
            get
            {
                return GetHotKeyName(_hotKey);
            }
        }
        #endregion
        #region Function
        /// <summary>
        /// Converts the WPF key to its Win32 virtual-key code and folds it into KeyType values by
        /// range. Letters A–Z (65–90) become 29–54, top-row digits 0–9 (48–57) become 1–10, codes
        /// 96–123 (numpad digits and operators, F1–F12) become 1–28, and 32–47 become 64–79. The
        /// ranges do not overlap, so branch order does not matter. However, a top-row digit and the
        /// matching numpad digit share one value: vk 53 and vk 101 both give 6.
        /// </summary>
        public static KeyType GetNumByKey(Key key)
        {
            int virkey = KeyInterop.VirtualKeyFromKey(key);
            {
                if (virkey >= 65 && virkey <= 90)
                    return (KeyType)(29 + virkey - 65);
                else if (virkey >= 48 && virkey <= 57)
                    return (KeyType)(1 + virkey - 48);
                else if (virkey >= 96 && virkey <= 123)
                    return (KeyType)(1 + virkey - 96);
                else if (virkey >= 32 && virkey <= 47)
                    return (KeyType)(64 + virkey - 32);
                else
                {
                    // Remaining codes are matched one by one. Left and right Shift, Ctrl and Alt
                    // (160–165) collapse onto the same values as the generic 16, 17 and 18, and
                    // any code not listed returns KeyType.None.
                    switch (virkey)
                    {
                        case 8:
                            return KeyType.Backspace;
                        case 9:
                            return KeyType.Tab;
                        case 12:
                            return KeyType.Clear;
                        case 13:
                            return KeyType.Enter;
                        case 16:
                            return KeyType.Shift;
                        case 17:
                            return KeyType.Ctrl;
                        case 18:
                            return KeyType.Alt;
                        case 19:
                            return KeyType.Pause;
                        case 20:
                            return KeyType.CapsLock;
                        case 27:
                            return KeyType.Esc;
                        case 186:
                            return KeyType.Semicolon;
                        case 187:
                            return KeyType.Plus;
                        case 188:
                            return KeyType.Comma;
                        case 189:
                            return KeyType.NumMinus;
                        case 190:
                            return KeyType.Point;
                        case 191:
                            return KeyType.Slash;
                        case 192:
                            return KeyType.Wave;
                        case 219:
                            return KeyType.LeftBrackets;
                        case 220:
                            return KeyType.AntiSlash;
                        case 221:
                            return KeyType.RightBrackets;
                        case 222:
                            return KeyType.Quotation;
                        case 160:
                            return KeyType.Shift;
                        case 161:
                            return KeyType.Shift;
                        case 162:
                            return KeyType.Ctrl;
                        case 163:
                            return KeyType.Ctrl;
                        case 164:
                            return KeyType.Alt;
                        case 165:
                            return KeyType.Alt;
                        default:
                            return KeyType.None;
                    }
                }
            }
        }

        /// <summary>
        /// Labels come from GetNumByKey, so any key it cannot map (KeyType.None) yields an empty
        /// string. Listed members get a symbol or a spaced name such as "Caps Lock". Every other
        /// value falls to the default, which returns the KeyType member's name, or the bare number
        /// if no member has that value.
        /// </summary>
        public static String GetHotKeyName(Key key)
        {
            uint num = (uint)GetNumByKey(key);
            switch (num)
            {
                case ((uint)KeyType.None):
                    return String.Empty;
                case ((uint)KeyType.N1):
                    return "1";
                case ((uint)KeyType.N2):
                    return "2";
                case ((uint)KeyType.N3):
                    return "3";
                case ((uint)KeyType.N4):
                    return "4";
                case ((uint)KeyType.N5):
                    return "5";
                case ((uint)KeyType.N6):
                    return "6";
                case ((uint)KeyType.N7):
                    return "7";
                case ((uint)KeyType.N8):
                    return "8";
                case ((uint)KeyType.N9):
                    return "9";
                case ((uint)KeyType.N0):
                    return "0";
                case ((uint)KeyType.Multi):
                    return "*";
                case ((uint)KeyType.Plus):
                    return "+";
                case ((uint)KeyType.NumMinus):
                    return "-";
                case ((uint)KeyType.Point):
                    return ".";
                case ((uint)KeyType.Slash):
                    return "/";
                case ((uint)KeyType.CapsLock):
                    return "Caps Lock";
                case ((uint)KeyType.PageUp):
                    return "Page Up";
                case ((uint)KeyType.PageDown):
                    return "Page Down";
                case ((uint)KeyType.Semicolon):
                    return ";";
                case ((uint)KeyType.Wave):
                    return "~";
                case ((uint)KeyType.LeftBrackets):
                    return "[";
                case ((uint)KeyType.RightBrackets):
                    return "]";
                case ((uint)KeyType.AntiSlash):
                    return "\\";
                case ((uint)KeyType.Quotation):
                    return "'";
                case ((uint)KeyType.Comma):
                    return ",";
                default:
                    return ((KeyType)num).ToString();
            }
        }
        #endregion
    }
}
