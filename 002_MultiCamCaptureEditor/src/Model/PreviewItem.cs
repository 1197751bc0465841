/*
 * Holds what one camera preview shows: the current frame, the device id, the file name to save to
 * and the left and right audio levels. It implements INotifyPropertyChanged so bound views can
 * refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Capture;

namespace MultiCamCaptureEditor.Model
{
    public class PreviewItem : INotifyPropertyChanged
    {
        static List<BitmapImage> sources;
        BitmapSource _imageSource;
        string _deviceId;
        string _saveFileName;
        int _volumeL;
        int _volumeR;
        public BitmapSource ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; }
        }

        public string Id
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public string SaveFileName
        {
            get { return _saveFileName; }
            set { _saveFileName = value; }
        }

        /// <summary>
        /// Setting VolumeL raises PropertyChanged with its name, so a bound level meter updates.
        /// The other setters in this class only store the value.
        /// </summary>
        public int VolumeL
        {
            get { return _volumeL; }
            set 
            {
                _volumeL = value;
                OnPropertyChanged("VolumeL");
            }
        }

        public int VolumeR
        {
            get { return _volumeR; }
            set { _volumeR = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // The event is null while no handler is attached, so the check skips raising it when
            // nobody listens.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
