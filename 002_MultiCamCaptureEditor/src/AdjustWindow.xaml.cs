/*
 * Maximized dialog that previews one track's camera while CaptureManager runs OCR detection on its
 * device, and closes with DialogResult true once OCR reports new data. Call Init first: it sets
 * TrackId and, through the library's source item, DeviceId. Window_Loaded then uses both to start
 * the preview and OCR. UpdatePreview feeds frames into the shared camera control, and OnRender
 * refreshes the millisecond text on every WPF render pass. Cancelling or unloading stops or
 * unhooks OCR and resets the static camera and TrackId.
 */
using Capture;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MultiCamCaptureEditor.Library;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for AdjustWindow.xaml
    /// </summary>
    public partial class AdjustWindow : Window
    {
        /// <summary>
        /// Holds the most recently constructed window, because the constructor overwrites it.
        /// </summary>
        public static AdjustWindow _adjustWindow = new AdjustWindow();
        /// <summary>
        /// Static, so all instances share it. It is created only while null and cleared on unload,
        /// so each load builds a fresh control.
        /// </summary>
        private static PreviewCamera camera;
        public ulong TrackId { get; set; }
        public string DeviceId { get; set; }

        public AdjustWindow()
        {
            InitializeComponent();
            _adjustWindow = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;

            CompositionTarget.Rendering += OnRender;

            PreviewControl._previewControl.AdjustWindowShow(TrackId);

            if (camera == null)
            {
                camera = new PreviewCamera(false, null);
                camera.TrackId = TrackId;
                camera.Height = preview.Height;
                camera.Width = preview.Width;
                camera.Visibility = Visibility.Visible;

                preview.Children.Add(camera);
            }


            CaptureManager.DoOcrDetect(DeviceId, true);
            CaptureManager.OcrFinishedEvent += new OcrFinishedEventHandle(OnOcrFinished);
        }

        public void Init(ulong trackid)
        {
            TrackId = trackid;


            // ulong.MaxValue means no track and is the value Window_Unloaded resets to. In that
            // case DeviceId keeps its previous value.
            if (TrackId != ulong.MaxValue)
            {
                SourceItem sourceitem = LibraryControl._libraryControl.GetSourceItem(TrackId);
                if (sourceitem != null)
                {
                    DeviceId = sourceitem.VideoInfo.ID;
                }
            }
        }

        public void UpdatePreview(FrameData framedata)
        {
                    // Frames that arrive before the window has loaded, or after it unloads, are
                    // dropped because camera is null then.
                    if (framedata != null)
                    {
                        if (camera != null)
                        {
                            camera.UpdateIopBitmap(framedata);
                            camera.IsBlack = false;
                        }
                    }
        }

        /// <summary>
        /// Gets or sets the Ocr Latency
        /// </summary>
        public double OcrLatency { get; set; }

        public void OnOcrFinished(OcrInfo value)
        {
            // Reset to -1 first. Only an OCR_STATUS_NEW_DATA result replaces it with a real
            // latency; any other status leaves -1 and the window stays open.
            OcrLatency = -1;

            CaptureManager.OcrFinishedEvent -= OnOcrFinished;

            if (value.eStatus == OCRStatus.OCR_STATUS_NEW_DATA)
            {
                // The OCR event may fire off the UI thread, so the latency and DialogResult are
                // set through the dispatcher. Setting DialogResult closes a window shown with
                // ShowDialog.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        OcrLatency = value.Latency;

                        this.DialogResult = true;
                    }));
            }
        }

        private void OnRender(object sender, EventArgs e)
        {
            LongTimeString.Text = MainWindow.GetCurrMillis().ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes the window with false and turns OCR detection off for the device.
            this.DialogResult = false;

            CaptureManager.DoOcrDetect(DeviceId, false);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Resetting to the no-track value and clearing the static camera lets the next load
            // start clean.
            TrackId = UInt64.MaxValue;
            camera = null;
            CompositionTarget.Rendering -= OnRender;
            CaptureManager.OcrFinishedEvent -= OnOcrFinished;
        }
    }
}
