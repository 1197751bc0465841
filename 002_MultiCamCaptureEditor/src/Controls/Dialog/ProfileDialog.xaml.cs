/*
 * Benchmarks encoding on a 1920x1080 NV12 sample file to pick a capture resolution and a
 * performance level. Window_Loaded builds one radio button per row of Resolution, then starts a
 * background thread that runs native profilers through ProfileWrapper and polls them. It maps the
 * best measured fps to a resolution and stores the level through ConfigureUtils. UI updates go
 * back through Dispatcher.Invoke. The user may then override the choice by clicking a radio
 * button, and GetResolution reports the width_/height_ pair that both the thread and the click
 * handler write.
 */
using Capture;
using MultiCamCaptureEditor.Controls.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// ProfileDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ProfileDialog : Window
    {
        /// <summary>
        /// Each row is a width/height option, and its row index matches a ResolutionType value and
        /// a radio button's position. Length counts all six elements, so Length / 2 gives the three
        /// rows.
        /// </summary>
        int[,] Resolution = new int[,] { { 1920, 1080 }, { 1280, 720 } ,{ 800, 448 } };
        /// <summary>
        /// Holds the selected size, 800x448 until profiling or a click changes it.
        /// </summary>
        int width_ = 800;
        int height_ = 448;
        /// <summary>
        /// The non-negative values double as row indices into Resolution and indices into
        /// ResolutionPanel.Children; None means no benchmark ran.
        /// </summary>
        public enum ResolutionType
        {
            None = -1,
            __1920x1080 = 0,
            __1280x720 = 1,
            __800x448 = 2,
        };
        /// <summary>
        /// The level stored in Settings.ini [Profile]. Resolution_Click stores the reversed row
        /// index, so the levels run from the lowest resolution up.
        /// </summary>
        public enum PerformanceLevel
        {
            _800x600 = 0,
            _1280x720 = 1,
            _1920x1080 = 2,
        };

        public ProfileDialog()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // ProcessRenderMode is process-wide, so software rendering applies to every window in
            // the process, not only this dialog.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < Resolution.Length / 2; i++)
            {
                RadioButton rb = new RadioButton();
                rb.Style = FindResource("Skin02_RadioButton_Style") as Style;
                rb.Margin = new Thickness(20, 0, 20, 0);
                rb.Content =  string.Format("{0}x{1}",Resolution[i, 0],Resolution[i,1]);
                // TabIndex carries the row index that Resolution_Click reads back.
                rb.TabIndex = i;
                rb.Click += Resolution_Click;
                ResolutionPanel.Children.Add(rb);
            }
            // Profiling blocks while polling, so it runs off the UI thread; every control change
            // from it goes through the Dispatcher.
            Thread thrd = new Thread(Profile);
            thrd.Start();
        }

        /// <summary>
        /// Runs on the worker thread: benchmarks the sample file, chooses type, width_/height_ and
        /// level from the fps, then updates the dialog and enables OK.
        /// </summary>
        void Profile()
        {
            CaptureManager cm = CaptureManager.Instance;
            string path = MultiCamCaptureEditor.Controls.Settings.ConfigureUtils.SettingsFolderPath + "\\" + "1920x1080.nv12";
            ResolutionType type = ResolutionType.None;
            // This must run before CreateProfilers, which reads these flags back to decide which
            // encoders to profile.
            MultiCamCaptureEditor.Controls.Settings.ConfigureUtils.SetHardWareStatus(ProfileWrapper.IsIntelHwSupported(), ProfileWrapper.IsCudaSupported());
            PerformanceLevel level = PerformanceLevel._800x600;
            // The sample is looked for first in the settings folder and then in the application
            // base directory.
            if (!File.Exists(path))
            {
                path = AppDomain.CurrentDomain.BaseDirectory + "\\" + "1920x1080.nv12";
            }
            if (File.Exists(path))
            {
                int width = 1920;
                int height = 1080;
                int duplicate = 1;
                int threshold = 19;
                int fps = 0;
                fps = Profile(path, width, height, duplicate, threshold);
                // With fps 120, the first test fails and 120 * 1.8 = 216 > 180 selects 1280x720.
                // With fps 100, 180 is not above 180, so 800x448 is chosen. An fps of 0 from a
                // failed run also lands on 800x448.
                if (fps > 180)
                {
                    type = ResolutionType.__1920x1080;
                    width_ = 1920;
                    height_ = 1080;
                    level = PerformanceLevel._1920x1080;
                }
                else if (fps * 1.8 > 180)
                {
                    type = ResolutionType.__1280x720;
                    width_ = 1280;
                    height_ = 720;
                    level = PerformanceLevel._1280x720;
                }
                else
                {
                    type = ResolutionType.__800x448;
                    width_ = 800;
                    height_ = 448;
                    level = PerformanceLevel._800x600;
                }
            }


            // If the sample file is missing, level is still stored as its initial value 0.
            ConfigureUtils.SetPerformanceLevel((int)level);
            this.Dispatcher.Invoke(() =>
            {
                // When no sample was found, the failure text is shown, but the 800x448 button is
                // still checked so a choice is selected.
                if (type == ResolutionType.None)
                {
                    Status.Text = StringTranslator.GetString("Profiling.State.Failed");
                    type = ResolutionType.__800x448;
                }
                else
                {
                    Status.Text = StringTranslator.GetString("Profiling.State.Complete");
                }

                if (type == ResolutionType.__1920x1080)
                {
                    
                    WarnGrid.Visibility = Visibility.Hidden;
                }
                else if (type == ResolutionType.__1280x720)
                {
                    WarningString2.Visibility = Visibility.Visible;
                }
                else if (type == ResolutionType.__800x448)
                {
                    WarningString1.Visibility = Visibility.Visible;
                    WarningString2.Visibility = Visibility.Visible;
                }
                ProfileProgress.Value = 100;
                // This relies on the buttons being in creation order so the enum value finds the
                // matching row's button.
                RadioButton t = ResolutionPanel.Children[(int)type] as RadioButton;
                t.IsChecked = true;
                ResolutionPanel.Visibility = Visibility.Visible;
                DoingDescribe.Visibility = Visibility.Hidden;
                ProfileProgress.Visibility = Visibility.Hidden;
                // OK stays disabled until now, so the dialog cannot be confirmed before a result
                // exists.
                OK.IsEnabled = true;
            });

        }

        /// <summary>
        /// Creates an Intel profiler when Intel is supported or CUDA is not, and a CUDA profiler
        /// when CUDA is supported. The list therefore has one or two ids.
        /// </summary>
        List<long> CreateProfilers(string path, int width, int height, int duplicate)
        {
            bool intel = false;
            bool cuda = false;
            ConfigureUtils.GetHardWareStatus(ref intel, ref cuda);
            List<long> ids = new List<long>();

            if (intel || !cuda)
            {
                long id = ProfileWrapper.CreateProfiler(path, width, height, MainWindow.IntelEncoder, duplicate);
                ids.Add(id);
            }
            if (cuda)
            {
                long id = ProfileWrapper.CreateProfiler(path, width, height, MainWindow.CudaEncoder, duplicate);
                ids.Add(id);
            }
            return ids;
        }

        /// <summary>
        /// Runs each profiler in turn and returns the highest fps any of them reported, or 0 if an
        /// exception stops the run.
        /// </summary>
        int Profile(string path, int width, int height, int hardware, int duplicate)
        {
            int fps = 0;
            try
            {
                List<long> profilerIds = CreateProfilers(path, width, height, duplicate);
                for (int i = 0; i < profilerIds.Count; ++i)
                {
                    ProfileWrapper.RunProfiler(profilerIds[i], 1);
                    int progress = 0;
                    int stop = 0;
                    int thisfps = 0;
                    // Polls every 100 ms until the native side reports stopped.
                    do
                    {
                        ProfileWrapper.GetInfo(profilerIds[i], ref progress, ref thisfps, ref stop);
                        this.Dispatcher.Invoke(() =>
                        {
                            // Progress is spread across profilers: with two profilers and the
                            // second at 50, (100 + 50) / 2 = 75. Invoke is synchronous, so the
                            // captured i and progress are the current values.
                            ProfileProgress.Value = (i * 100 + progress) / profilerIds.Count;
                        });
                        Thread.Sleep(100);
                    } while (stop == 0);

                    fps = Math.Max(fps, thisfps);
                    // Each profiler is destroyed once its result is read.
                    ProfileWrapper.DestroyProfiler(profilerIds[i]);
                }
            }
            catch (Exception ex)
            {
                // The exception ends the loop, and the fps gathered so far is returned.
                MessageBox.Show(ex.Message);
            }
            return fps;
        }
        
        /// <summary>
        /// Returns the selected size, which is 800x448 if neither profiling nor a click changed it.
        /// </summary>
        public void GetResolution(ref int width, ref int height)
        {
            width = width_;
            height = height_;
        }
        private void Resolution_Click(object sender, RoutedEventArgs e)
        {
            RadioButton item = sender as RadioButton;
            int index = item.TabIndex;
            // The index is checked against the row count before the array is indexed.
            if (index < Resolution.Length / 2)
            {
                width_ = Resolution[index, 0];
                height_ = Resolution[index, 1];
                // Levels are stored in reverse row order: row 0 (1920x1080) gives 3 - 0 - 1 = 2,
                // and row 2 (800x448) gives 0.
                ConfigureUtils.SetPerformanceLevel(Resolution.Length / 2 - index - 1);
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging this grid.
            this.DragMove();
        }
    }

    /// <summary>
    /// P/Invoke entry points: Profile.dll runs benchmarks identified by a long id, and
    /// h264_encode.dll reports which hardware encoders exist.
    /// </summary>
    internal class ProfileWrapper
    {
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern long CreateProfiler([MarshalAs(UnmanagedType.LPTStr)]string path, int width, int height, int hardware, int duplicate);
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern int RunProfiler(long id, int async);
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern int GetInfo(long id, ref int progress, ref int fps, ref int stopped);
        [DllImport("Profile.dll", CharSet = CharSet.Unicode)]
        public static extern void DestroyProfiler(long id);
        [DllImport("h264_encode.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsCudaSupported();
        /// <summary>
        /// The managed name IsIntelHwSupported is bound to the native export
        /// IsAvcHWEncodeSupported.
        /// </summary>
        [DllImport("h264_encode.dll", EntryPoint = "IsAvcHWEncodeSupported", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsIntelHwSupported();
    }
}
