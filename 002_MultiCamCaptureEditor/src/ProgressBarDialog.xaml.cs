/*
 * Shows a progress window owned by the main window, with behaviour supplied by the caller through
 * three callback fields. A worker reports progress through ProcessCallback, and the work is
 * finished off with SetCompleteState, which swaps the Cancel button for OK. Loading and closing
 * the dialog show and hide the main window's ProgressBarNomal.
 */
namespace MultiCamCaptureEditor {

    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProgressBarDialog.xaml
    /// </summary>
    public sealed partial class ProgressBarDialog : Window {

        public delegate void ProgressBarClickCallback(ProgressBarDialog progressBar);

        /// <summary>
        /// Starts as null, so the caller must assign it before the matching button can be clicked.
        /// </summary>
        public ProgressBarClickCallback OKCallback = null;

        public ProgressBarClickCallback CancelCallback = null;

        public ProgressBarClickCallback CloseCallback = null;

        /// <summary>
        /// Stays true until SetCompleteState runs.
        /// </summary>
        public bool IsProcessing = true;

        public ProgressBarDialog() {
            InitializeComponent();
            ProgressBar.Value = 0;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // CenterOwner places the window relative to this Owner.
            this.Owner = MainWindow._mainWindow;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            CancelCallback(this);
        }
        public void SetCompleteState(string msg) {
            IsProcessing = false;
            OKButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Hidden;
            MessageTextBlock.Text = msg;
            MessageTextBlock.Visibility = Visibility.Visible;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            CloseCallback(this);
        }
        private void OKButton_Click(object sender, RoutedEventArgs e) {
            OKCallback(this);
        }
        public void ProcessCallback(double value) {

            // Invoke marshals the update onto the UI thread, so worker threads can call this
            // method.
            this.Dispatcher.Invoke((Action)(() => {
                ProgressBar.Value = value;

                // The cast truncates toward zero, so 0.456 becomes 45 and is shown as "45%".
                int msg = (int)(value * 100);
                ProgressString.Text = msg + "%";
            }));
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Hides the main window's indicator that Window_Loaded showed.
            MainWindow._mainWindow.ProgressBarNomal.Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            MainWindow._mainWindow.ProgressBarNomal.Visibility = Visibility.Visible;
        }
    }
}
