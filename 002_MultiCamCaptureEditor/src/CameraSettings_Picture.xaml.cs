/*
 * Presents two bindable lists of PictureSettingItem rows: one for brightness through gain, and one
 * for zoom, focus, exposure, aperture, pan and tilt. Each user change is sent straight to the
 * capture device through CaptureManager.SetProperty. init fills both lists from the selected
 * source's stored CameraControlInfo while valueChangeApply is false, so the slider, check box and
 * text box handlers ignore any events raised during setup. Every property sent to the device is
 * recorded in propertyIDs. Afterwards the caller either calls RestoreSetting to send the stored
 * values back to the device, or ApplySettingToSource to copy the row values into the stored info
 * and raise NeedUndoRedo when something differs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Capture;
using Microsoft.Win32;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using MultiCamCaptureEditor.Controls.Settings;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// CameraSettings_Picture.xaml 的交互逻辑
    /// </summary>
    public partial class CameraSettings_Picture : UserControl, INotifyPropertyChanged
    {
        #region Public Property and Event

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Rows built by init for brightness, contrast, hue, saturation, sharpness, gamma, white
        /// balance, backlight compensation and gain.
        /// </summary>
        public ObservableCollection<PictureSettingItem> settingItemList
        {
            get;
            set;
        }

        /// <summary>
        /// Rows built by init for zoom, focus, exposure, aperture, pan and tilt.
        /// </summary>
        public ObservableCollection<PictureSettingItem> controlSettingItemsList
        {
            get;
            set;
        }

        /// <summary>
        /// Ids sent to the device since the last init, with no duplicates; RestoreSetting and
        /// ApplySettingToSource walk this list in order.
        /// </summary>
        public List<PropertyID> propertyIDs = new List<PropertyID>();

        /// <summary>
        /// ulong.MaxValue means no track is selected; init and the value-change handlers return
        /// early on it.
        /// </summary>
        ulong _selectTrackId = ulong.MaxValue;

        /// <summary>
        /// Id of the selected source's video device, read again from the source item before each
        /// device call.
        /// </summary>
        string DeviceId = string.Empty;

        /// <summary>
        /// False while init builds the rows, so any slider, check box or text box event raised
        /// meanwhile sends nothing to the device.
        /// </summary>
        private bool valueChangeApply = false;

        /// <summary>
        /// Set by ApplySettingToSource when a stored value or auto state actually changed; nothing
        /// here sets it back to false.
        /// </summary>
        public bool NeedUndoRedo = false;

        /// <summary>
        /// True only while a value text box has focus, so TextBox_TextChanged ignores text that was
        /// not typed by the user.
        /// </summary>
        private bool SettingTextInput = false;
        #endregion

        public CameraSettings_Picture()
        {
            InitializeComponent();
            settingItemList = new ObservableCollection<PictureSettingItem>();
            controlSettingItemsList = new ObservableCollection<PictureSettingItem>();
            // Binding paths resolve against this control itself, which is why the lists are public
            // properties.
            this.DataContext = this;
        }

        public void init(ulong trackid)
        {
            // The sentinel leaves the current rows untouched.
            if (trackid == ulong.MaxValue)
                return;
            propertyIDs = new List<PropertyID>();
            valueChangeApply = false;
            settingItemList.Clear();
            controlSettingItemsList.Clear();
            _selectTrackId = trackid;

            // A property cannot be passed by ref, so the collection is copied to a local first;
            // both refer to the same collection, and items added through the local appear in
            // settingItemList.
            ObservableCollection<PictureSettingItem> tempItemsCollection = settingItemList;
            // The first argument must match a case in GetPropertyId exactly, because the handlers
            // map the row name back to its id.
            initSettingInfo("Brightness", StringTranslator.GetString("Brightness_Lable"), PropertyID.Brightness, ref tempItemsCollection);
            initSettingInfo("Constrast", StringTranslator.GetString("Contrast_Lable"), PropertyID.Contrast, ref tempItemsCollection);
            initSettingInfo("Hue", StringTranslator.GetString("Hue_Lable"), PropertyID.Hue, ref tempItemsCollection);
            initSettingInfo("Saturation", StringTranslator.GetString("Saturation_Lable"), PropertyID.Saturatiown, ref tempItemsCollection);
            initSettingInfo("Sharpness", StringTranslator.GetString("Sharpness_Lable"), PropertyID.Sharpness, ref tempItemsCollection);
            initSettingInfo("Gamma", StringTranslator.GetString("Gamma_Lable"), PropertyID.Gamma, ref tempItemsCollection);
            initSettingInfo("WhiteBalance", StringTranslator.GetString("WhiteBalance_Lable"), PropertyID.WhiteBalance, ref tempItemsCollection);
            initSettingInfo("BacklightCompensation", StringTranslator.GetString("BacklightCompensation_Lable"), PropertyID.BacklightCompensation, ref tempItemsCollection);
            initSettingInfo("Gain", StringTranslator.GetString("Gain_Lable"), PropertyID.Gain, ref tempItemsCollection);

            ObservableCollection<PictureSettingItem> tempSettingItemCollection = controlSettingItemsList;
            initSettingInfo("Zoom", StringTranslator.GetString("Zoom_Label"), PropertyID.Zoom, ref tempSettingItemCollection);
            initSettingInfo("Focus", StringTranslator.GetString("Focus_Label"), PropertyID.Focus, ref tempSettingItemCollection);
            initSettingInfo("Exposure", StringTranslator.GetString("Exposure_Label"), PropertyID.Exposure, ref tempSettingItemCollection);
            initSettingInfo("Aperture(lris)", StringTranslator.GetString("ApertureIris_Label"), PropertyID.Aperture_Iris, ref tempSettingItemCollection);
            initSettingInfo("Pan", StringTranslator.GetString("Pan_Label"), PropertyID.Pan, ref tempSettingItemCollection);
            initSettingInfo("Tilt", StringTranslator.GetString("Tilt_Label"), PropertyID.Tilt, ref tempSettingItemCollection);

            // Handlers start reacting only once both lists are complete.
            valueChangeApply = true;

        }

        /// <summary>
        /// Builds one row from the stored ControlInfo for id and appends it; First throws if the
        /// source has no entry for id. A row that is in auto mode, or whose property allows no
        /// manual control, starts with its slider disabled, and ShowDescribe follows model.Valid.
        /// </summary>
        public void initSettingInfo(string name, string describe, PropertyID id, ref ObservableCollection<PictureSettingItem> list)
        {
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;

            PictureSettingItem item = new PictureSettingItem(name);
            ControlInfo model = info.Where(c => c.Key == id).First().Value;
            // MaxValue and MinValue are set before CurValue because the CurValue setter clamps to
            // them; with both still 0 the current value would become 0.
            item.MaxValue = model.MaxVal;
            item.MinValue = model.MinVal;
            item.DefaultValue = model.DefaultVal;
            item.CurValue = model.CurVal;
            item.CanAuto = model.AutoEnabled;
            item.CanDrag = model.ManualEnabled;
            item.PropertyID = id;
            item.Describe = describe;
            item.IsChecked = model.CurIsAutoState;
            item.DragEnable = !model.CurIsAutoState && model.ManualEnabled;
            if (model.Valid)
                item.ShowDescribe = true;
            else
                item.ShowDescribe = false;
            list.Add(item);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Raises the window-wide text input flag and the local one; TextBox_LostFocus clears
            // both.
            MainWindow._mainWindow.IsTextInput = true;
            SettingTextInput = true;
        }

        /// <summary>
        /// Sends the value to the device as an int, so a fraction is truncated (12.9 becomes 12),
        /// and remembers the id for RestoreSetting and ApplySettingToSource.
        /// </summary>
        private void SetProperty(PropertyID id, double value, bool isAuto)
        {
            CaptureManager.SetProperty(DeviceId, id, (int)value, isAuto);
            if (!propertyIDs.Contains(id))
            {
                propertyIDs.Add(id);
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = false;
            SettingTextInput = false;
            // The focus flags are cleared before these guards, so they are reset even when nothing
            // is applied.
            if (!valueChangeApply || _selectTrackId == ulong.MaxValue)
                return;
            TextBox valueTxb = sender as TextBox;
            if (valueTxb == null)
            {
                return;
            }
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;
            // The row is the PictureSettingItem the text box is bound to through its DataContext.
            PictureSettingItem item = (sender as FrameworkElement).DataContext as PictureSettingItem;
            PropertyID id = GetPropertyId(item.Name);
            try
            {
                // Convert.ToInt32 throws on empty, non-numeric or out-of-Int32 text, which the
                // catch handles. With range 0..100 and current 40, "70" sets 70, while "150" or
                // "40" keeps 40 and refreshes the text. This path only updates the row and makes
                // no device call itself.
                int v = Convert.ToInt32(valueTxb.Text);
                if (v <= item.MaxValue && v >= item.MinValue && item.CurValue != v)
                {
                    item.CurValue = v;
                }
                else
                {
                    //TextBox变更的值超出[min,max]的范围，则把原来item.CurValue的值重新赋值给TextBox
                    item.OnPropertyChangedCur();
                }
            }
            catch
            {
                //TextBox为空或非数字时，则把原来item.CurValue的值重新赋值给TextBox
                item.OnPropertyChangedCur();
            }
        }

        /// <summary>
        /// Lets through only digits, minus, Back, Delete, Left, Right, Tab and Return. Once the
        /// text has six characters, it blocks any further digit or minus, and Return moves focus
        /// away.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //也可以使用之前判断textbox.Text是否为数值的方式是不允许输入非数值类型。
            TextBox valueTxb = sender as TextBox;
            Key PressKey;
            // Alt combinations arrive as Key.System and keys taken by an input method as
            // Key.ImeProcessed, so the real key is read from SystemKey or ImeProcessedKey; only
            // the digit and Back checks use this resolved key.
            if (e.Key == Key.System)
                PressKey = e.SystemKey;
            else if (e.Key == Key.ImeProcessed)
                PressKey = e.ImeProcessedKey;
            else
                PressKey = e.Key;
            if (!((e.Key == Key.Tab)
                    || (((PressKey >= Key.D0 && PressKey <= Key.D9)
                    || PressKey == Key.Back)
                    || (e.Key == Key.Return || e.Key == Key.OemMinus)
                    || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                    || (e.Key == Key.Delete || e.Key == Key.Left)
                    || (e.Key == Key.Right))))
                e.Handled = true;

            // The six-character cap keeps typed numbers such as "999999" or "-99999" within Int32,
            // so Convert.ToInt32 does not overflow on them.
            if (valueTxb.Text.Length >= 6 && ((PressKey >= Key.D0 && PressKey <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key==Key.OemMinus))
            {
                e.Handled = true;
            }
            if(e.Key == Key.Return)
            {
                // Moving focus to FocusMove makes the text box lose focus, so TextBox_LostFocus
                // commits the typed value.
                FocusMove.Focus();
            }
        }

        /// <summary>
        /// Sends the row's CurValue, not the event's NewValue, together with its current auto flag;
        /// rows that cannot be dragged or are in auto mode send nothing.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!valueChangeApply || _selectTrackId == ulong.MaxValue)
                return;
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;
            PictureSettingItem item = (sender as FrameworkElement).DataContext as PictureSettingItem;
            PropertyID id = GetPropertyId(item.Name);

            if (!item.CanDrag || !item.DragEnable)
                return;
            SetProperty(item.PropertyID, (int)item.CurValue, item.IsChecked);
        }

        /// <summary>
        /// Maps a row name from init back to its id; the strings must match init exactly, and any
        /// name not listed yields Roll.
        /// </summary>
        private PropertyID GetPropertyId(string name)
        {
            PropertyID id = PropertyID.Brightness;
            switch (name)
            {
                case "Brightness":
                    id = PropertyID.Brightness;
                    break;
                case "Constrast":
                    id = PropertyID.Contrast;
                    break;
                case "Sharpness":
                    id = PropertyID.Sharpness;
                    break;
                case "Hue":
                    id = PropertyID.Hue;
                    break;
                case "Saturation":
                    id = PropertyID.Saturatiown;
                    break;
                case "Gamma":
                    id = PropertyID.Gamma;
                    break;
                case "WhiteBalance":
                    id = PropertyID.WhiteBalance;
                    break;
                case "BacklightCompensation":
                    id = PropertyID.BacklightCompensation;
                    break;

                case "Gain":
                    id = PropertyID.Gain;
                    break;
                case "Volume":
                    id = PropertyID.Volume;
                    break;
                case "Zoom":
                    id = PropertyID.Zoom;
                    break;
                case "Focus":
                    id = PropertyID.Focus;
                    break;
                case "Exposure":
                    id = PropertyID.Exposure;
                    break;
                case "Aperture(lris)":
                    id = PropertyID.Aperture_Iris;
                    break;
                case "Pan":
                    id = PropertyID.Pan;
                    break;
                case "Tilt":
                    id = PropertyID.Tilt;
                    break;
                default:
                    id = PropertyID.Roll;
                    break;
            }
            return id;
        }

        /// <summary>
        /// Sends the values stored in the source's CameraControlInfo back to the device for every
        /// id changed since init, undoing changes that were never applied. A Roll entry ends the
        /// whole loop, so ids after it are not resent.
        /// </summary>
        public void RestoreSetting()
        {
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;
            for (int i = 0; i < propertyIDs.Count; i++)
            {
                PropertyID id = propertyIDs[i];
                if (id == PropertyID.Roll)
                    return;
                ControlInfo model = source.CameraControlInfo[id];
                CaptureManager.SetProperty(DeviceId, propertyIDs[i], model.CurVal, model.CurIsAutoState);
            }
        }

        /// <summary>
        /// Copies each changed row's value and auto state into the source's stored
        /// CameraControlInfo, the reverse of RestoreSetting. It sets NeedUndoRedo when any stored
        /// value differs, and a Roll entry ends the loop as in RestoreSetting.
        /// </summary>
        public void ApplySettingToSource()
        {
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;
            for (int i = 0; i < propertyIDs.Count; i++)
            {
                if (propertyIDs[i] == PropertyID.Roll)
                    return;
                // Each id belongs to one list only, so one query has a single match and the other
                // none. For Zoom, 0 picture matches against 1 control match picks
                // controlsItem.First().
                var pictureControls = settingItemList.Where(c => c.PropertyID == propertyIDs[i]);
                var controlsItem = controlSettingItemsList.Where(c => c.PropertyID == propertyIDs[i]);
                var Item = pictureControls.Count() > controlsItem.Count() ?
                    pictureControls.First() : controlsItem.First();
                // The comparison reads the stored values before they are overwritten below.
                if (source.CameraControlInfo[propertyIDs[i]].CurVal != (int)Item.CurValue
                    || source.CameraControlInfo[propertyIDs[i]].CurIsAutoState != Item.IsChecked)
                {
                    NeedUndoRedo = true;
                }
                source.CameraControlInfo[propertyIDs[i]].CurVal = (int)Item.CurValue;
                source.CameraControlInfo[propertyIDs[i]].CurIsAutoState = Item.IsChecked;
            }
        }

        /// <summary>
        /// Switches a row to auto mode on the device, keeping its current value, and disables its
        /// slider; rows that do not allow auto send nothing.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!valueChangeApply || _selectTrackId == ulong.MaxValue)
                return;
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;
            PictureSettingItem item = (sender as FrameworkElement).DataContext as PictureSettingItem;
            if (!item.CanAuto)
                return;
            PropertyID id = GetPropertyId(item.Name);
            SetProperty(item.PropertyID, (int)item.CurValue, true);            
            object model = new ControlInfo();
            CaptureManager.GetProperty(DeviceId, item.PropertyID, ref model);
            if (!propertyIDs.Contains(id))
            {
                propertyIDs.Add(id);
            }
            item.DragEnable = false;

        }

        /// <summary>
        /// Switches the row back to manual mode with its current value and re-enables its slider;
        /// unlike CheckBox_Checked, it does not test CanAuto.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!valueChangeApply || _selectTrackId == ulong.MaxValue)
                return;
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;
            PictureSettingItem item = (sender as FrameworkElement).DataContext as PictureSettingItem;
            PropertyID id = GetPropertyId(item.Name);
            SetProperty(item.PropertyID, (int)item.CurValue, false);
            item.DragEnable = true;
        }
        /// <summary>
        /// NumberStyles.None allows digits only: no sign, spaces, decimal point or thousands
        /// separator. "12" gives 12, while "-5", " 3" or "1.5" return defaultValue.
        /// </summary>
        private double String2Double(string value, double defaultValue)
        {
            double val = 0;
            if (double.TryParse(value, System.Globalization.NumberStyles.None, new CultureInfo("en-US"), out val))
                return val;
            else
                return defaultValue;
        }
        /// <summary>
        /// Uses the same digits-only rule for int; text above Int32.MaxValue also returns
        /// defaultValue.
        /// </summary>
        private int String2Int(string value, int defaultValue)
        {
            int val = 0;
            if (int.TryParse(value, NumberStyles.None, new CultureInfo("en-US"), out val))
                return val;
            else
                return defaultValue;
        }

        /// <summary>
        /// Puts draggable picture rows back to their defaults, which the CurValue setter rounds and
        /// clamps; no device call is made here directly.
        /// </summary>
        public void ResetPictureSettings()
        {
            foreach(var item in settingItemList)
            {
                if (item.CanDrag)
                {
                    item.CurValue = item.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Does the same as ResetPictureSettings for the zoom-to-tilt rows.
        /// </summary>
        public void ResetControlSettings()
        {
            foreach(var item in controlSettingItemsList)
            {
                if (item.CanDrag)
                {
                    item.CurValue = item.DefaultValue;
                }
            }
        }

        /// <summary>
        /// Applies text as it is typed, but only while the user is editing. Unlike
        /// TextBox_LostFocus, it clamps out-of-range numbers: with range 0..100, "150" sets 100 and
        /// "-20" sets 0, raising CurValue's change.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!SettingTextInput)
                return;
            if (!valueChangeApply || _selectTrackId == ulong.MaxValue)
                return;
            TextBox valueTxb = sender as TextBox;
            if (valueTxb == null)
            {
                return;
            }
            SourceItem source = LibraryControl._libraryControl.GetSourceItem(_selectTrackId);
            var info = source.CameraControlInfo;
            DeviceId = source.VideoInfo.ID;
            PictureSettingItem item = (sender as FrameworkElement).DataContext as PictureSettingItem;
            PropertyID id = GetPropertyId(item.Name);
            try
            {
                int v = Convert.ToInt32(valueTxb.Text);
                if (v <= item.MaxValue && v >= item.MinValue && item.CurValue != v)
                {
                    item.CurValue = v;
                }
                else
                {
                    // Also reached when v is in range but equal to CurValue; then only the change
                    // notification is raised.
                    if (v > item.MaxValue)
                    {
                        item.CurValue = item.MaxValue;
                    }
                    else if (v < item.MinValue)
                    {
                        item.CurValue = item.MinValue;
                    }
                    else
                    { 
                        //TextBox变更的值超出[min,max]的范围，则把原来item.CurValue的值重新赋值给TextBox
                        item.OnPropertyChangedCur();
                    }
                }
            }
            catch
            {
                // An empty box sets MinValue and then falls through to the refresh below. Text
                // containing a minus, such as a lone "-" typed at the start of a negative number,
                // is left as it is.
                if (valueTxb.Text.Equals(""))
                {
                    //TextBox为空时
                    item.CurValue = item.MinValue;
                }
                else if (valueTxb.Text.Contains("-"))
                {
                    //TextBox输入"-"时不操作
                    return;
                }
                //非数字时，则把原来item.CurValue的值重新赋值给TextBox
                item.OnPropertyChangedCur();
            }
            //需要在赋值后设置输入文本的光标定位问题，否则在SetCurValue中赋值时光标会回到左边
            valueTxb.SelectionStart = valueTxb.Text.Length;
        }
    }
}
