/*
 * Runs the settings panel's two duration combo boxes, its audio-scrubbing check box and its
 * storage-location field. It keeps each one in step with both CaptureManager's project setting and
 * the values persisted through ConfigureUtils. The constructor builds the numeric choice lists and
 * their " s" labels before SetSettingData, because that method sets SelectedIndex, which raises
 * the selection handlers that index those lists. Each handler writes the chosen value to the
 * project setting and persists it, so loading the stored values also writes them back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using MessageBox = System.Windows.MessageBox;
using Button = System.Windows.Controls.Button;
using ListBox = System.Windows.Controls.ListBox;
using ScrollBar = System.Windows.Controls.Primitives.ScrollBar;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Microsoft.Win32;
using MultiCamCaptureEditor.Controls.Utils;
using MultiCamCaptureEditor.Controls;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Model;
using Capture;

namespace MultiCamCaptureEditor
{
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Display labels such as "30 s", index-aligned with _imageDurationList; the transition
        /// lists are paired in the same way.
        /// </summary>
        private List<string> _imageDurations;
        private List<string> _transitionDurations;
        /// <summary>
        /// Seconds offered for images (1 to 10, then 30, 60 and 90) and for transitions (1 to 5); a
        /// combo-box index maps straight into these lists.
        /// </summary>
        private List<double> _imageDurationList;
        private List<double> _transitionDurationList;
        /// <summary>
        /// Taken once when the control is built; the selection handlers store the chosen indexes on
        /// it.
        /// </summary>
        private SettingData settingData = SettingManager.GetData();
        public SettingsControl()
        {
            InitializeComponent();
            _imageDurationList = new List<double>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 30, 60, 90 };
            _imageDurations = ListDoubleToSting(_imageDurationList);
            _transitionDurationList = new List<double>() { 1, 2, 3, 4, 5 };
            _transitionDurations = ListDoubleToSting(_transitionDurationList);
            SetSettingData();
        }

        public void SetSettingData()
        {
            //ComboBox清單中的內容
            imageDuration.ItemsSource = _imageDurations;
            transitionDuration.ItemsSource = _transitionDurations;
            //觸發SelectionChanged事件，讀上次設定
            int imageDurationValue = ConfigureUtils.GetImageDuration();
            int tranDurationValue = ConfigureUtils.GetTranDuration();
            bool isAudioScrubbing = ConfigureUtils.GetEnableAudioScrubbing();
            CaptureManager.GetProjectSetting().imageDuration = (double)imageDurationValue;
            // LastIndexOf compares the stored whole number with the double list, so a stored 30
            // gives index 10; a value not in the list gives -1, which leaves nothing selected.
            imageDuration.SelectedIndex = _imageDurationList.LastIndexOf(imageDurationValue);
            CaptureManager.GetProjectSetting().transitionDuration = (double)tranDurationValue;
            transitionDuration.SelectedIndex = _transitionDurationList.LastIndexOf(tranDurationValue);
            CaptureManager.GetProjectSetting().enableAudioScrubbing = isAudioScrubbing;
            // Setting IsChecked raises Checked or Unchecked only when the value changes, and the
            // handler then writes the same flag back.
            EnableAudioScrubbingCheckBox.IsChecked = isAudioScrubbing;
            String projectPath = ConfigureUtils.GetStoreLocation();
            // A stored folder that no longer exists falls back to the user's Videos folder; the
            // fallback is kept only in the project setting and is not written back to the
            // configuration.
            if (!Directory.Exists(projectPath))
            {
                projectPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            }
            CaptureManager.GetProjectSetting().projectPath = projectPath;
            StorageLocation.Text = CaptureManager.GetProjectSetting().projectPath;
        }

        /// <summary>
        /// Appends " s" to each value formatted with the current culture, so 30 becomes "30 s".
        /// </summary>
        public List<string> ListDoubleToSting(List<double> list)
        {
            List<string> result = new List<string>();
            foreach (double item in list)
            {
                result.Add(item + " s");
            }
            return result;
        }

        /// <summary>
        /// The folder dialog opens at the current project path; only OK changes the project
        /// setting, the displayed text and the stored location.
        /// </summary>
        private void BrowseStorageLocation_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog.SelectedPath = CaptureManager.GetProjectSetting().projectPath;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string folder = folderBrowserDialog.SelectedPath;
                CaptureManager.GetProjectSetting().projectPath = folder;
                StorageLocation.Text = folder;
                ConfigureUtils.SetStoreLocation(folder);

            }
        }

        /// <summary>
        /// Stores the chosen index, converts it to seconds through _imageDurationList and persists
        /// the result as an int; index 10 gives 30 s.
        /// </summary>
        private void ImageDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            settingData.ImageDurationIndex = comboBox.SelectedIndex;
            CaptureManager.GetProjectSetting().imageDuration = _imageDurationList[comboBox.SelectedIndex];
            ConfigureUtils.SetImageDuration((int)_imageDurationList[comboBox.SelectedIndex]);
        }

        /// <summary>
        /// Follows the image handler's pattern over the 1 to 5 second list, so index 2 stores 3 s.
        /// </summary>
        private void TransitionDuration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            settingData.TransitionDurationIndex = comboBox.SelectedIndex;
            CaptureManager.GetProjectSetting().transitionDuration = _transitionDurationList[comboBox.SelectedIndex];
            ConfigureUtils.SetTranDuration((int)_transitionDurationList[comboBox.SelectedIndex]);
        }

        /// <summary>
        /// Together with the Unchecked handler, keeps the project setting and the stored flag equal
        /// to the box's state.
        /// </summary>
        private void EnableAudioScrubbingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CaptureManager.GetProjectSetting().enableAudioScrubbing = true;
            ConfigureUtils.SetEnableAudioScrubbing(true);
        }

        private void EnableAudioScrubbingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CaptureManager.GetProjectSetting().enableAudioScrubbing = false;
            ConfigureUtils.SetEnableAudioScrubbing(false);
        }
    }
}
