/*
 * Lets the user rebind one hot key by focusing the control and pressing a key. Focus clears the
 * label and raises the static IsSetting flag, a key release assigns the key unless some listed hot
 * key already has its KeyType, and focus then moves on so losing it restores the label.
 */
namespace MultiCamCaptureEditor.Controls.Settings
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    ///     HotkeySetItem.xaml 的交互逻辑
    /// </summary>
    public partial class HotkeySetItem
    {
        #region Define variables and initialize

        /// <summary>
        /// Static, so it is shared by all instances and tells whether any of them is waiting for a
        /// key.
        /// </summary>
        public static bool IsSetting = false;
        #endregion
        #region Event
        public delegate void HotKeyItemChangedEvent(HotKeyItem Item);
        /// <summary>
        /// Static delegate called with the item after its key changes, when OldKey holds the
        /// previous key.
        /// </summary>
        public static HotKeyItemChangedEvent HotKeyItemChanged;
        #endregion
        #region Construction and Load

        /// <summary>
        ///     构造函数.
        /// </summary>
        public HotkeySetItem()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        ///     加载事件通知.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Refresh();
            // Subscribed only after the first Refresh, which covers any DataContext set before
            // loading.
            this.DataContextChanged += this.OnDataContextChange;
        }

        /// <summary>
        ///     DataContext改变事件通知.
        /// </summary>
        private void OnDataContextChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        ///     刷新.
        /// </summary>
        private void Refresh()
        {
            HotKeyItem item = this.DataContext as HotKeyItem;
            if (item == null)
            {
                return;
            }
            this.textBox.Content = item.HotKeyName;
        }
        #endregion
        #region Event
        /// <summary>
        /// 鼠标Focus事件
        /// </summary>
        private void OnGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.textBox.Content = string.Empty;
            IsSetting = true;
        }

        /// <summary>
        /// 鼠标Lost事件.
        /// </summary>
        private void OnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsSetting = false;
            HotKeyItem item = this.DataContext as HotKeyItem;
            if (item == null)
            {
                return;
            }

            this.textBox.Content = item.HotKeyName;
        }

        /// <summary>
        /// 按键抬起事件.
        /// </summary>
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            HotKeyItem item = this.DataContext as HotKeyItem;
            // With Alt held WPF reports Key.System and puts the real key in SystemKey, so Alt+F4
            // is read as F4.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            KeyType type = HotKeyItem.GetNumByKey(key);
            if (item == null || type == KeyType.None)
            {
                // An unsupported key is ignored and focus stays, so the user can try another.
                return;
            }

            // Keys are compared by KeyType, not Key, and the search includes this item, so a key
            // of the type it already has changes nothing.
            if (Settings.Instance.HotKeyList.Find(i => (HotKeyItem.GetNumByKey(i.HotKey) == type)) == null)
            {
                item.OldKey = item.HotKey;
                item.HotKey = key;
                if (HotKeyItemChanged != null)
                    HotKeyItemChanged(item);
            }

            // Moving focus ends editing in either case and fires OnLostFocus, which shows the
            // item's name again.
            this.textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            e.Handled = true;
        }
        #endregion
    }
}
