using System.ComponentModel;
using System.Windows;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// The area a screen capture records: the chosen monitor and the capture rectangle. The
    /// ScreenShotSelectArea overlay follows Rect and IsEnabled through PropertyChanged. It derives
    /// from CameraSetting, so CaptureSetting.DeviceInfo is CameraSetting.DeviceInfo.
    /// </summary>
    public class CaptureSetting : CameraSetting, INotifyPropertyChanged
    {
        private Rect _rect = new Rect();
        private bool _isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public MonitorSetting MonitorSetting { get; set; }

        /// <summary>
        /// Every assignment is announced, also one that keeps the value.
        /// </summary>
        public Rect Rect
        {
            get { return _rect; }
            set
            {
                _rect = value;
                OnPropertyChanged("Rect");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
