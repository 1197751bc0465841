using System;
using System.Windows;
using System.Windows.Threading;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// Counts 3, 2, 1 before recording starts and closes itself after three seconds; the caller
    /// may close it earlier to cancel.
    /// </summary>
    public partial class CountDownWindow : Window
    {
        private DispatcherTimer _timer = new DispatcherTimer();
        private int _count = 3;

        public CountDownWindow()
        {
            InitializeComponent();
            CountText.Text = _count.ToString();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _count--;
            if (_count > 0)
                CountText.Text = _count.ToString();
            else
                Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _timer.Stop();
            // The overlay shown for the countdown goes with it.
            MainWindow._mainWindow.TransparentBackground_2.Visibility = Visibility.Collapsed;
        }
    }
}
