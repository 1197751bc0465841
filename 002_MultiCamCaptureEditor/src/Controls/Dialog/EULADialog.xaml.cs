using System;
using System.Diagnostics;
using System.Windows;
using MultiCamCaptureEditor.Controls.Settings;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// Shown on first launch. accepted tells the closing handler whether the licence was accepted;
    /// closing without accepting ends the program.
    /// </summary>
    public partial class EULADialog : Window
    {
        public bool accepted = false;

        public EULADialog()
        {
            InitializeComponent();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            accepted = true;
            Close();
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!accepted)
                Application.Current.Shutdown();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(StringTranslator.GetString("EulaWebLink_Label")) { UseShellExecute = true });
        }
    }
}
