/*
 * Shows a wait window whose Text property raises PropertyChanged so bindings pick up a new
 * message. The constructor makes the static MainWindow._mainWindow its owner, so that field must
 * be set before any instance is built.
 */
using System.ComponentModel;
using System.Windows;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// WaitingDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WaitingDialog : Window, INotifyPropertyChanged
    {

        //Change Event
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));

            }
        }

        /// <summary>
        /// Starts null, and every assignment raises a notification, even when the value is
        /// unchanged.
        /// </summary>
        private string _text = null;
        public string Text
        {
            get { return _text; }
            set { _text = value;
                this.OnPropertyChanged("Text");
            }
        }

        public WaitingDialog()
        {
            InitializeComponent();
            Owner = MainWindow._mainWindow;

            // A minimized owner has no visible area to center on, so the window is centered on the
            // screen instead.
            if (MainWindow._mainWindow.WindowState == WindowState.Minimized)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }
    }
}
