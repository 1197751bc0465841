using System;
using System.Windows;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// Shows the trial time left, or that the trial has ended. An ended trial ends the program
    /// when this dialog closes.
    /// </summary>
    public partial class TrialDialog : Window
    {
        public int _trialTime = 0;

        public TrialDialog()
        {
            InitializeComponent();
        }

        public void SetTrialTime(int time)
        {
            _trialTime = time;
            if (_trialTime > 0)
                TrialText.Text = string.Format("Trial time left: {0}", _trialTime);
            else
                TrialText.Text = "The trial has ended.";
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (_trialTime <= 0)
                Application.Current.Shutdown();
        }
    }
}
