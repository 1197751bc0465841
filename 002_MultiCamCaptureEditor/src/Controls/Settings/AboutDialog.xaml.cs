/*
 * Presents an about window centered on the main window, showing the program's file version and a
 * translated agreement link. On load, the executing assembly's file version is formatted into a
 * translated template. The button closes the window, and unloading collapses the main window's
 * BlackBackground element. The hyperlink opens a URL taken from the string table.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace MultiCamCaptureEditor.Controls.Settings
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public AboutDialog()
        {
            InitializeComponent();
            // The owner is set in the constructor so that CenterOwner can center the window on the
            // main window when it is shown.
            Owner = MainWindow._mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            // Runs whenever the dialog unloads, so the main window's BlackBackground is collapsed
            // however the window was closed.
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Collapsed;
        }


        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
            // FileVersion is read from the assembly file on disk and fills the {0} slot of the
            // translated "VersionInfo" template.
            VersionInfo.Text = string.Format(StringTranslator.GetString("VersionInfo"), info.FileVersion);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The link target comes from the string table, not from the Hyperlink's NavigateUri.
            string url = StringTranslator.GetString("EulaWebLink_Label");
            // UseShellExecute opens the URL in the default browser.
            System.Diagnostics.Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
