using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Model;
using System.IO;

namespace MultiCamCaptureEditor
{
	/// <summary>
	/// ExportAsVideoFile.xaml に対するインタラクションロジック
	/// </summary>
	public partial class ExportAsVideoFile : UserControl
	{
        #region ■_Variables___________________________________________
        /// <summary>
        /// Each filter is a save-dialog filter string in the "description|pattern" form: the
        /// StringTranslator text for VideoFilesFilter followed by one extension pattern.
        /// SelectExportPathButton_Click picks one by format index.
        /// </summary>
        static readonly string AVC_FILES_FILTER = StringTranslator.GetString("VideoFilesFilter") + "|*.mp4";
        static readonly string MPEG2_FILES_FILTER = StringTranslator.GetString("VideoFilesFilter") + "|*.mpg";
        static readonly string MTS_FILES_FILTER = StringTranslator.GetString("VideoFilesFilter") + "|*.mts";
        static readonly string M2T_FILES_FILTER = StringTranslator.GetString("VideoFilesFilter") + "|*.m2t";
        static readonly string CFHD_FILES_FILTER = StringTranslator.GetString("VideoFilesFilter") + "|*.mov";

        /// <summary>
        /// Names for the format combo box. The position of each entry is the formatIndex stored in
        /// the project setting and switched on by SetText, SetProjectSetting and the dialog filter
        /// switch, so reordering entries means changing all three switches to match.
        /// </summary>
        List<string> formats = new List<string> { "AVC", "MPEG2", "MTS", "M2T", "YouTube 2160p", "YouTube 1080p", "YouTube 720p"};

        /// <summary>
        /// Resolution choices per format, in the order that resolutionIndex counts. For example,
        /// "1920*1080" here is index 1, which SetText and SetProjectSetting map to the 1920x1080
        /// AVC preset. In the single-entry lists, index 0 is the only choice.
        /// </summary>
        List<string> AVCResolutions = new List<string> { "1280*720", "1920*1080", "3840*2160" };
        List<string> MPEGResolutions = new List<string> { "720*480", "1280*720", "1920*1080i", "1920*1080" };
        List<string> MTSResolutions = new List<string> { "720*480" };
        List<string> M2TResolutions = new List<string> { "1280*720", "1920*1080", "3840*2160", "4096*2160" };
        List<string> YouTube2160Resolutions = new List<string> { "3840*2160" };
        List<string> YouTube1080Resolutions = new List<string> { "1920*1080" };
        List<string> YOuTube720Resolutions = new List<string> { "1280*720" };

        /// <summary>
        /// Built in SetData so that resolutions[i] is the list for formats[i].
        /// Format_SelectionChanged indexes it with the selected format, so both lists need the same
        /// length and order.
        /// </summary>
        List<List<string>> resolutions;

        /// <summary>
        /// Last constructed panel, set by the constructor. The static UpdateProjectName and
        /// UpdateExportName read its combo boxes and name box through this field.
        /// </summary>
        public static ExportAsVideoFile _exportAsVideoFile;

        /// <summary>
        /// Settings object from SettingManager, which SetData reinitializes from the project
        /// setting on every call.
        /// </summary>
        SettingData settingData = SettingManager.GetData();

        /// <summary>
        /// Copy of the stored project name, taken at construction and again whenever the name box
        /// gains focus.
        /// </summary>
        string SaveName_text = Capture.CaptureManager.GetProjectSetting().projectName;

        /// <summary>
        /// Static, so one counter serves every panel. It is reset when the name box loses focus, in
        /// UpdateProjectName, when an export path is chosen, and on a reset export.
        /// </summary>
        static int _ExportCount = 0;

        #endregion


        #region ■_Coinstructor / Destructor___________________________
        /// <summary>
        /// Builds the controls from XAML, fills them from the project setting, hooks the panel-wide
        /// click handler that commits the name box, and publishes the instance for the static
        /// helpers.
        /// </summary>
        public ExportAsVideoFile()
		{
			this.InitializeComponent();

            // Runs before the control is loaded, so the IsLoaded checks in the selection handlers
            // stop the combo box changes made here from writing back to the project setting or
            // showing warnings.
            this.SetData();

            // イベントハンドラを追加
            this.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Grid_MouseLeftButtonDown));

            // Must have run before UpdateProjectName or UpdateExportName is called, since both
            // dereference this field.
            _exportAsVideoFile = this;
		}


        #endregion


        #region ■_Event Handnler______________________________________

        /// <summary>
        /// Copies the stored project setting into the panel: name, export folder, format and
        /// resolution. UpdateExportName also calls it at its end, so the panel shows a newly stored
        /// name.
        /// </summary>
        public void SetData()
        {
            // Rebuilt on every call from the same per-format lists, keeping the pairing with
            // formats in one place.
            resolutions = new List<List<string>> { AVCResolutions, MPEGResolutions, MTSResolutions, M2TResolutions, YouTube2160Resolutions, YouTube1080Resolutions, YOuTube720Resolutions};

            settingData.InitializeWithProjectSetting(Capture.CaptureManager.GetProjectSetting());

            Capture.ProjectSetting projectSetting = Capture.CaptureManager.GetProjectSetting();
            // The indices are read into locals first. Setting format.SelectedIndex below can fire
            // Format_SelectionChanged, which resets the resolution to 0 and, once loaded, stores
            // that back; the local resolutionIndex is what restores the real choice afterwards.
            int formatIndex = projectSetting.formatIndex;
            int resolutionIndex = projectSetting.resolutionIndex;

            SaveName.Text = projectSetting.projectName;
            FileLocationTextBox.Text = projectSetting.exportPath;

            format.ItemsSource = formats;
            // Fills the resolution list for the stored format up front, so the resolution index
            // can be applied even when format.SelectedIndex does not change and no
            // SelectionChanged fires.
            resolution.ItemsSource = resolutions[formatIndex];

            // Format goes before resolution: a format change resets the resolution to its first
            // entry, so the reverse order would lose the stored resolution.
            format.SelectedIndex = formatIndex;
            resolution.SelectedIndex = resolutionIndex;
        }


        /// <summary>
        /// Swaps in the new format's resolution list and selects its first entry, so a
        /// resolutionIndex from the previous format is never carried over. For example, moving from
        /// M2T index 3 (4096*2160) to MTS leaves index 0 (720*480).
        /// </summary>
        private void Format_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //choose the resolution depending on format
            resolution.ItemsSource = resolutions[format.SelectedIndex];
            resolution.SelectedIndex = 0;

            // SetText reads both selected indices, so it runs after the resolution index has been
            // reset.
            SetText();

            // Before the control is loaded, only the display is refreshed. After loading, the
            // choice is checked and stored through SetProject together with the current name.
            if (IsLoaded)
            {
                SetProject();
            }
        }

        /// <summary>
        /// Refreshes the preset text for the new resolution and, once loaded, stores it through
        /// SetProject along with the current name.
        /// </summary>
        private void Resolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetText();

            if (IsLoaded)
            {
                SetProject();
            }
        }

        /// <summary>
        /// Shows the preset for the selected format/resolution pair in the detail texts, each value
        /// with a leading space. An index pair with no matching case leaves the previous texts
        /// unchanged. These strings are kept apart from the values SetProjectSetting stores, so
        /// changing a preset means editing both switches.
        /// </summary>
        private void SetText()
        {
            // Enabled again for every format first; only the YouTube cases turn it off, because
            // each of their lists holds a single resolution.
            resolution.IsEnabled = true;

            switch (format.SelectedIndex)
            {
                case 0: //AVC
                    switch (resolution.SelectedIndex)
                    {
                        case 0://1280*720
                            Codec.Text = " AVC1";
                            VideoSize.Text = " 1280x720";
                            Bitrate.Text = " 10000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " AAC";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        case 1://1920*1080
                            Codec.Text = " AVC1";
                            VideoSize.Text = " 1920x1080";
                            Bitrate.Text = " 15000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " AAC";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        case 2://3840*2160
                            Codec.Text = " AVC1";
                            VideoSize.Text = " 3840x2160";
                            Bitrate.Text = " 40000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " AAC";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                    }
                    break;
                case 1://MPEG2
                    switch (resolution.SelectedIndex)
                    {
                        case 0://720 * 480
                            Codec.Text = " MPEG-2";
                            VideoSize.Text = " 720x480";
                            Bitrate.Text = " 6000";
                            FrameAspect.Text = " 4:3";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " MP2";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        case 1://1280 * 720
                            Codec.Text = " MPEG-2";
                            VideoSize.Text = " 1280x720";
                            Bitrate.Text = " 15000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " MP2";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        // Shows the same texts as the progressive 1920 * 1080 entry below. The two
                        // differ only in the interlace type that SetProjectSetting stores.
                        case 2://1920 * 1080i
                            Codec.Text = " MPEG-2";
                            VideoSize.Text = " 1920x1080";
                            Bitrate.Text = " 25000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " MP2";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        case 3://1920 * 1080
                            Codec.Text = " MPEG-2";
                            VideoSize.Text = " 1920x1080";
                            Bitrate.Text = " 25000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " MP2";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                    }
                    break;
                case 2://MTS
                    switch (resolution.SelectedIndex)
                    {
                        case 0://720 * 480
                            Codec.Text = " H264";
                            VideoSize.Text = " 720x480";
                            Bitrate.Text = " 2000";
                            FrameAspect.Text = " 4:3";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " LPCM";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                    }
                    break;
                case 3://M2T
                    switch (resolution.SelectedIndex)
                    {
                        case 0://1280 * 720
                            Codec.Text = " H264";
                            VideoSize.Text = " 1280x720";
                            Bitrate.Text = " 18000";
                            FrameAspect.Text = " 16:9";
                            // The only preset shown at 59.94 frames per second; every other preset
                            // uses 29.97.
                            FrameRate.Text = " 59.94";
                            AudioCodec.Text = " LPCM";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        case 1://1920 * 1080
                            Codec.Text = " H264";
                            VideoSize.Text = " 1920x1080";
                            Bitrate.Text = " 20000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " LPCM";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        case 2://3840 * 2160
                            Codec.Text = " H264";
                            VideoSize.Text = " 3840x2160";
                            Bitrate.Text = " 40000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " LPCM";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                        case 3://4096 * 2160
                            Codec.Text = " H264";
                            VideoSize.Text = " 4096x2160";
                            Bitrate.Text = " 40000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " LPCM";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                    }
                    break;
                case 4://YouTube 2160p
                    resolution.IsEnabled = false;
                    switch (resolution.SelectedIndex)
                    {
                        case 0://3840 * 2160
                            Codec.Text = " H264";
                            VideoSize.Text = " 3840x2160";
                            Bitrate.Text = " 45000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " AAC-LC";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                    }
                    break;

                case 5://YouTube 1080p
                    resolution.IsEnabled = false;
                    switch (resolution.SelectedIndex)
                    {
                        case 0://1920 * 1080
                            Codec.Text = " H264";
                            VideoSize.Text = " 1920x1080";
                            Bitrate.Text = " 10000";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " AAC-LC";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                    }
                    break;

                case 6://YouTube 720p
                    resolution.IsEnabled = false;
                    switch (resolution.SelectedIndex)
                    {
                        case 0://1280 * 720
                            Codec.Text = " H264";
                            VideoSize.Text = " 1280x720";
                            Bitrate.Text = " 6500";
                            FrameAspect.Text = " 16:9";
                            FrameRate.Text = " 29.97";
                            AudioCodec.Text = " AAC-LC";
                            AudioChannels.Text = " Stereo";
                            AudioFormat.Text = " PCM";
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Set to Project setting
        /// </summary>
        private void SetProject()
        {
            // Checks the name box before storing. An empty name, a name containing a character
            // from Path.GetInvalidFileNameChars, or a name too long for the folder shows a warning
            // and puts the stored name back in the box. Only a name that passes reaches
            // SetProjectSetting; on rejection, the format or resolution change that triggered the
            // call is not stored either.
            string newName = SaveName.Text;
            // if new name is empty, set to original name
            if (newName == string.Empty)
            {
                WarningDialog.ShowMessage(StringTranslator.GetString("EmptyProjectNameWarnMsg"), MainWindow._mainWindow);
                SaveName.Text = Capture.CaptureManager.GetProjectSetting().projectName;
            }
            // if new name include invalid character
            else if (newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                WarningDialog.ShowMessage(StringTranslator.GetString("InvalidProjectNameWarnMsg"), MainWindow._mainWindow);
                SaveName.Text = Capture.CaptureManager.GetProjectSetting().projectName;
            }
            // if ExportPath + ProjectName is too long, set to original name
            else
            {
                string exportPath = Capture.CaptureManager.GetProjectSetting().exportPath;
                // The longer of exportPath and projectPath is used for the length check below.
                if (exportPath.Length < Capture.CaptureManager.GetProjectSetting().projectPath.Length)
                {
                    // from multi-camera recording, check project path instead
                    exportPath = Capture.CaptureManager.GetProjectSetting().projectPath;
                }
                // Example: with a 240-character folder, a 14-character name gives 254 and is
                // accepted, while 15 gives 255 and is rejected. The sum leaves out the separator
                // and the extension.
                if (newName.Length + exportPath.Length >= 255) // the maximum length of path is 255 characters
                {
                    WarningDialog.ShowMessage(StringTranslator.GetString("TooLongInvalidProjectNameWarnMsg"), MainWindow._mainWindow);
                    SaveName.Text = Capture.CaptureManager.GetProjectSetting().projectName;
                }
                else
                    SetProjectSetting(format.SelectedIndex, resolution.SelectedIndex, newName);
            }
        }


        /// <summary>
        /// Writes one preset into the shared project setting. The two indices and the name are
        /// always written; the export path only when one is passed, since null keeps the stored
        /// folder. Then every codec, size, bitrate, aspect, frame rate, audio, interlace and
        /// container field for the matched pair is set. A pair with no case keeps the old values of
        /// those fields while still storing the new indices.
        /// </summary>
        public static void SetProjectSetting(int formatIndex, int resIdx, string projectName, string exportPath = null)
        {
            Capture.ProjectSetting prjSetting = Capture.CaptureManager.GetProjectSetting();

            prjSetting.formatIndex = formatIndex;
            prjSetting.resolutionIndex = resIdx;
            prjSetting.projectName = projectName;
            if (exportPath != null)
            {
                prjSetting.exportPath = exportPath;
            }


            // Example: formatIndex 1 with resolutionIndex 2 selects MPEG-2 at 1920x1080 and
            // bitrate 30000, interlaced bottom field first, in an Mpeg2 container. Index 3 of the
            // same format is identical except for progressive scan.
            switch (prjSetting.formatIndex)
            {
                case 0: //AVC
                    switch (prjSetting.resolutionIndex)
                    {
                        case 0://1280*720
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 1280;
                            prjSetting.height = 720;

                            prjSetting.bitrate = 12000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.aac;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mp4;
                            break;
                        case 1://1920*1080
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 1920;
                            prjSetting.height = 1080;

                            prjSetting.bitrate = 100000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.aac;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mp4;
                            break;
                        case 2://3840*2160
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 3840;
                            prjSetting.height = 2160;

                            prjSetting.bitrate = 100000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.aac;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mp4;
                            break;
                    }
                    break;

                case 1://MPEG2
                    switch (prjSetting.resolutionIndex)
                    {
                        case 0://720 * 480
                            prjSetting.videoCodec = Capture.SettingVideoCodec.mpg2;
                            prjSetting.width = 720;
                            prjSetting.height = 480;

                            prjSetting.bitrate = 6000;

                            prjSetting.frameAspectW = 4;
                            prjSetting.frameAspectH = 3;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.mp2;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            // The 720x480 and 1920x1080i MPEG-2 presets and all MTS and M2T
                            // presets are stored as interlaced bottom field first. The AVC,
                            // YouTube and other MPEG-2 presets are progressive.
                            prjSetting.interlaceType = Capture.SettingInterlaceType.InterlaceFieldsBottomFirst;
                            prjSetting.containerType = Capture.SettingContainerType.Mpeg2;
                            break;
                        case 1://1280 * 720
                            prjSetting.videoCodec = Capture.SettingVideoCodec.mpg2;
                            prjSetting.width = 1280;
                            prjSetting.height = 720;

                            prjSetting.bitrate = 15000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.mp2;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mpeg2;
                            break;
                        case 2://1920 * 1080i
                            prjSetting.videoCodec = Capture.SettingVideoCodec.mpg2;
                            prjSetting.width = 1920;
                            prjSetting.height = 1080;

                            prjSetting.bitrate = 30000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.mp2;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.InterlaceFieldsBottomFirst;
                            prjSetting.containerType = Capture.SettingContainerType.Mpeg2;
                            break;
                        case 3://1920 * 1080
                            prjSetting.videoCodec = Capture.SettingVideoCodec.mpg2;
                            prjSetting.width = 1920;
                            prjSetting.height = 1080;

                            prjSetting.bitrate = 30000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.mp2;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mpeg2;
                            break;
                    }
                    break;
                case 2://MTS
                    switch (prjSetting.resolutionIndex)
                    {
                        case 0://720 * 480
                            // MTS stores avc1 video with LPCM audio in an Mts container; the M2T
                            // presets below use the same codec pair and the same container type.
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 720;
                            prjSetting.height = 480;

                            prjSetting.bitrate = 2000;

                            prjSetting.frameAspectW = 4;
                            prjSetting.frameAspectH = 3;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.lpcm;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.InterlaceFieldsBottomFirst;
                            prjSetting.containerType = Capture.SettingContainerType.Mts;
                            break;
                    }
                    break;
                case 3://M2T
                    switch (prjSetting.resolutionIndex)
                    {
                        case 0://1280 * 720
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 1280;
                            prjSetting.height = 720;

                            prjSetting.bitrate = 18000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 59.94;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.lpcm;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.InterlaceFieldsBottomFirst;
                            prjSetting.containerType = Capture.SettingContainerType.Mts;
                            break;
                        case 1://1920 * 1080
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 1920;
                            prjSetting.height = 1080;

                            prjSetting.bitrate = 20000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.lpcm;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.InterlaceFieldsBottomFirst;
                            prjSetting.containerType = Capture.SettingContainerType.Mts;
                            break;
                        case 2://3840 * 2160
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 3840;
                            prjSetting.height = 2160;

                            prjSetting.bitrate = 40000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.lpcm;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.InterlaceFieldsBottomFirst;
                            prjSetting.containerType = Capture.SettingContainerType.Mts;
                            break;
                        case 3://4096 * 2160
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 4096;
                            prjSetting.height = 2160;

                            prjSetting.bitrate = 40000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.lpcm;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.InterlaceFieldsBottomFirst;
                            prjSetting.containerType = Capture.SettingContainerType.Mts;
                            break;
                    }
                    break;

                // The YouTube presets use avc1 video with AAC audio in an Mp4 container, like the
                // AVC ones, and differ from each other only in size and bitrate.
                case 4://YouTube 2160p
                    switch (prjSetting.resolutionIndex)
                    {
                        case 0://3840 * 2160
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 3840;
                            prjSetting.height = 2160;

                            prjSetting.bitrate = 45000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.aac;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mp4;
                            break;
                    }
                    break;

                case 5://YouTube 1080p
                    switch (prjSetting.resolutionIndex)
                    {
                        case 0://1920 * 1080
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 1920;
                            prjSetting.height = 1080;

                            prjSetting.bitrate = 10000;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.aac;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mp4;
                            break;
                    }
                    break;

                case 6://YouTube 720p
                    switch (prjSetting.resolutionIndex)
                    {
                        case 0://1280 * 720
                            prjSetting.videoCodec = Capture.SettingVideoCodec.avc1;
                            prjSetting.width = 1280;
                            prjSetting.height = 720;

                            prjSetting.bitrate = 6500;

                            prjSetting.frameAspectW = 16;
                            prjSetting.frameAspectH = 9;
                            prjSetting.frameRate = 29.97;

                            prjSetting.audioCodec = Capture.SettingAudioCodec.aac;

                            prjSetting.audioChannels = Capture.SettingAudioChannels.Stereo;
                            prjSetting.audioFormat = Capture.SettingAudioFormat.Pcm;

                            prjSetting.interlaceType = Capture.SettingInterlaceType.Progressive;
                            prjSetting.containerType = Capture.SettingContainerType.Mp4;
                            break;
                    }
                    break;
            }

            // Hands the modified setting back to CaptureManager, where SetData and the other
            // GetProjectSetting callers read it.
            Capture.CaptureManager.SetProjectSetting(prjSetting);
        }
        
        /// <summary>
        /// Highlights the name box while it is being edited, sets MainWindow's IsTextInput, and
        /// copies the stored name into SaveName_text.
        /// </summary>
        private void SaveName_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = true;
            NameBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(45, 140, 232));
            NameBorder.Background = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            SaveName.Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34));
            SaveName_text = Capture.CaptureManager.GetProjectSetting().projectName;

            //Cursor position to latest
            SaveName.SelectionStart = SaveName.Text.Length;
         }

        /// <summary>
        /// Removes the editing highlight, clears IsTextInput and resets the export counter, so the
        /// next numbered export starts again at _01. Then, once loaded, it checks and stores the
        /// edited name through SetProject. Return in SaveName_KeyDown and clicks caught by
        /// Grid_MouseLeftButtonDown both end editing by moving focus, so they also arrive here.
        /// </summary>
        private void SaveName_LostFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = false;
            NameBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(102, 102, 102));
            NameBorder.Background = new SolidColorBrush(Color.FromRgb(31, 31, 31));
            SaveName.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));

            _ExportCount = 0;

            if (IsLoaded)
            {
                SetProject();
            }
        }

        /// <summary>
        /// Attached in the constructor to the whole panel for left clicks. A click anywhere while
        /// the name box has focus moves focus on, which raises SaveName_LostFocus and commits the
        /// name.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement parentElement = sender as FrameworkElement;

            if (SaveName.IsFocused)
            {
                parentElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
            }

            // Left unhandled so the click keeps routing to whatever was clicked.
            e.Handled = false;
        }

        /// <summary>
        /// Return moves focus on from the sender, which commits the name through
        /// SaveName_LostFocus; every key is left unhandled.
        /// </summary>
        private void SaveName_KeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement parentElement = sender as FrameworkElement;

            if (e.Key == Key.Return)
            {
                parentElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
            }

            e.Handled = false;
        }

        /// <summary>
        /// Forwards to PreviewControl's StartExportEx, and only while PreviewControl's own export
        /// button is enabled, so this button follows the same rule as that one.
        /// </summary>
        private void Export_click(object sender, RoutedEventArgs e)
        {
            if (PreviewControl._previewControl.ExportButton.IsEnabled)
            {
                PreviewControl._previewControl.StartExportEx();
            }    
        }

        /// <summary>
        /// Each time the panel is shown or hidden, its export button copies the enabled state of
        /// PreviewControl's export button. Between visibility changes, this code does not keep the
        /// two in step.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ExportButton.IsEnabled = PreviewControl._previewControl.ExportButton.IsEnabled;
        }

        /// <summary>
        /// Lets the user choose the output file in a save dialog seeded with the stored folder and
        /// name. The extension filter is chosen by format, and the YouTube formats share the .mp4
        /// filter with AVC.
        /// </summary>
        private void SelectExportPathButton_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click handled so it stops routing to parent elements.
            e.Handled = true;

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.InitialDirectory = Capture.CaptureManager.GetProjectSetting().exportPath;
            dialog.FileName = Capture.CaptureManager.GetProjectSetting().projectName;
            dialog.Title = StringTranslator.GetString("Share_Select_Export_Path_Title");

            switch (format.SelectedIndex)
            {
                case 0: //AVC
                    dialog.Filter = AVC_FILES_FILTER;
                    break;
                case 1://MPEG2
                    dialog.Filter = MPEG2_FILES_FILTER;
                    break;
                case 2://MTS
                    dialog.Filter = MTS_FILES_FILTER;
                    break;
                case 3://M2T
                    dialog.Filter = M2T_FILES_FILTER;
                    break;
                case 4://YouTube 2160p
                    dialog.Filter = AVC_FILES_FILTER;
                    break;
                case 5://YouTube 1080p
                    dialog.Filter = AVC_FILES_FILTER;
                    break;
                case 6://YouTube 720p
                    dialog.Filter = AVC_FILES_FILTER;
                    break;
                case 7://CFHD
                    dialog.Filter = CFHD_FILES_FILTER;
                    break;
            }

            // RestoreDirectory makes the dialog restore the process's current directory when it
            // closes.
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == true)
            {
                string fileName= dialog.FileName;
                // Example: choosing C:\Videos\clip.mp4 puts "clip" in the name box and "C:\Videos"
                // in the folder box; the extension is dropped.
                SaveName.Text = Path.GetFileNameWithoutExtension(fileName);
                FileLocationTextBox.Text = Path.GetDirectoryName(fileName);
                // A new target resets the numbering, so the next export suffix starts again at
                // _01.
                _ExportCount = 0;

                // Stored directly with the new export path, without SetProject's checks on the
                // name.
                SetProjectSetting(format.SelectedIndex, resolution.SelectedIndex, SaveName.Text, FileLocationTextBox.Text);
            }
        }

        /// <summary>
        /// Stores a name supplied by other code with the panel's current format and resolution,
        /// skips SetProject's checks, and restarts the export numbering. The panel's text boxes are
        /// not refreshed here.
        /// </summary>
        public static void UpdateProjectName(string newName)
        {
            SetProjectSetting(_exportAsVideoFile.format.SelectedIndex, _exportAsVideoFile.resolution.SelectedIndex, newName);
            _ExportCount = 0;
        }

        /// <summary>
        /// With reset, it goes back to the first format and resolution, takes the StringTranslator
        /// text for DefaultProjectName, and keeps the stored export path. Otherwise, it builds the
        /// next numbered name from the name box text. Either way, SetData then reloads the panel,
        /// so the name box shows the name just stored, and the next call numbers from that name.
        /// </summary>
        public static void UpdateExportName(bool reset = false)
        {
            if (reset == true)
            {
                _ExportCount = 0;
                SetProjectSetting(0, 0, StringTranslator.GetString("DefaultProjectName"));
            }
            else
            {
                string projName = _exportAsVideoFile.SaveName.Text;
                // Counts exports since the last reset. The first export appends _01 to the name as
                // typed.
                _ExportCount++;

                if (_ExportCount == 1)
                {
                    projName += @"_01";
                }
                else
                {
                    // Later exports cut the text after its last underscore and append the new
                    // number. Example: "My_clip" becomes "My_clip_01" on the first call. On the
                    // second, the box holds "My_clip_01", the cut keeps "My_clip_", and the result
                    // is "My_clip_02".
                    int pos = projName.LastIndexOf('_');
                    projName = projName.Substring(0, pos + 1);

                    // Counts below 10 get a leading zero ("_09"); from 10 on, the number is
                    // appended as it is ("_10", "_100").
                    if (_ExportCount < 10)
                    {
                        projName = projName + @"0" + _ExportCount.ToString();
                    }
                    else
                    {
                        projName = projName + _ExportCount.ToString();
                    }
                }


                SetProjectSetting(_exportAsVideoFile.format.SelectedIndex, _exportAsVideoFile.resolution.SelectedIndex, projName);
            }

            // Reloads the combo boxes and text boxes from the stored setting. Once loaded, any
            // selection change this causes goes through the handlers, which store it again via
            // SetProject.
            _exportAsVideoFile.SetData();
        }

        /// <summary>
        /// Copies the checkbox state into PreviewControl.NeedExportKeystroke on every click.
        /// IsChecked is a nullable bool, and null is passed on as false.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            PreviewControl._previewControl.NeedExportKeystroke = KeystrokeExport.IsChecked ==null ? false:(bool)KeystrokeExport.IsChecked;
        }
        #endregion
    }
}
