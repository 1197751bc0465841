/*
 * Lets the user publish video to YouTube through a SocialService.YoutubeService wrapper. The
 * source is either the current capture project, exported to an MP4 first, or an existing video
 * file the user picks. OnLoad refreshes whether the project can be exported and, on first show
 * only, tries to sign in without a prompt. Login then fills the category and privacy choices and
 * swaps the login grid for the upload form. Start_Click branches on the mode flag: project mode
 * starts an export whose finish callback passes the exported file to UploadFile, while file mode
 * uploads the chosen path directly. Upload progress and results arrive through UploadCallback,
 * which moves each message onto the UI thread and drives a ProgressBarDialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Capture;

namespace MultiCamCaptureEditor.Controls.Settings
{
	/// <summary>
	/// ShareControl.xaml 的交互逻辑
	/// </summary>
	public partial class ShareControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Open-dialog filter in "description|patterns" form, with the localized label before the
        /// bar and the extension list after it.
        /// </summary>
        private static readonly string VIDEO_FILES_FILTER = StringTranslator.GetString("VideoFilesFilter") + "|*.mp4;*.mov;*.mkv;*.mpg;*.mts;*.m2ts;*.m2t;*.wmv;*.flv;*.avi;*.3gp;*.3gpp;*.3g2;*.swf;*.divx";
        /// <summary>
        /// Save-dialog filter offering only .mp4, which matches the extension GetExportInfo appends
        /// to every export path.
        /// </summary>
        private static readonly string UPLOAD_FILES_FILTER = StringTranslator.GetString("Share_Upload_File_Filter") + "|*.mp4";

        /// <summary>
        /// Status codes returned by youtubeService. Login treats anything other than SC_SUCCEED as
        /// failure, and CheckUploadResult maps the other codes to warning messages.
        /// </summary>
        private const int SC_SUCCEED = 10;
        private const int SC_NETWORK_INVALID = 11;
        private const int SC_NO_INIT = 12;
        private const int SC_METADATA_NOT_ENTIRE = 15;
        private const int SC_FILEINFO_NOT_ENTIRE = 16;
        private const int SC_UPLOAD_VIDEO_METADATA_VALID = 18;
        private const int SC_NO_AUTH = 19;
        /// <summary>
        /// Argument passed to youtubeService.CallBackSupply once an upload reports that it has
        /// finished.
        /// </summary>
        private const int DELETE_VIDEO_BEFORE_EXIT = 2;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so the XAML bindings on CanUpload and UploadFilePath refresh; the
        /// null check skips the call when nothing has subscribed.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Item sources for the combo boxes, resolved through the DataContext set in the
        /// constructor; CategoryList is refilled by Login from the service's category names.
        /// </summary>
        public ObservableCollection<string> CategoryList { get; set; }
        public ObservableCollection<string> PrivacyList { get; set; }
        public ObservableCollection<string> AVCResolutions { get; set; }

        /// <summary>
        /// True selects project mode (export, then upload) and false selects file mode (upload the
        /// picked file); only SetUploadFileState and SetUploadProjectState change it.
        /// </summary>
        private bool _uploadPrject = true;
        /// <summary>
        /// Computed on every read, so each change to its inputs must be followed by
        /// OnPropertyChanged("CanUpload"). Project mode needs _canExport from the preview, and file
        /// mode needs a non-empty path. For example, file mode with _uploadFilePath "" gives false
        /// even when the project could be exported.
        /// </summary>
        public bool CanUpload
        {
            get 
            {
                return (_uploadPrject && _canExport) || (!_uploadPrject && _uploadFilePath != "");
            }
        }

        private bool _canExport = false;
        private bool _firstLoad = true;

        /// <summary>
        /// Holds the full path. The public getter exposes only the file name for display, while
        /// Start_Click passes the full path to UploadFile.
        /// </summary>
        private string _uploadFilePath = "";
        public string UploadFilePath
        {
            get { return System.IO.Path.GetFileName(_uploadFilePath); }

            set
            {
                _uploadFilePath = value;
                OnPropertyChanged("UploadFilePath");
            }
        }

        /// <summary>
        /// _exportFilePath is the MP4 an export writes and ExportFinishCallback uploads.
        /// _uploadingFilePath is the file currently being uploaded, whose name BeginUpload shows in
        /// the progress dialog.
        /// </summary>
        private string _exportFilePath = "";
        private string _uploadingFilePath = "";

        private SocialService.YoutubeService youtubeService = null;

        /// <summary>
        /// exportProgressBar is replaced on each UploadProject call and read by
        /// ExportFinishCallback. uploadProgressBar is created anew by each BeginUpload and reused
        /// by the later upload messages.
        /// </summary>
        private ProgressBarDialog exportProgressBar = null;
        private ProgressBarDialog uploadProgressBar = null;

        public ShareControl()
        {
            // The login grid starts visible, and the signed-in grids stay hidden until Login
            // succeeds.
            InitializeComponent();

            LogoutGrid.Visibility = Visibility.Hidden;
            UploadVideoGrid.Visibility = Visibility.Hidden;

            // The collections are created before DataContext is set so the bindings find them. The
            // service is initialised here, before OnLoad can call Login.
            CategoryList = new ObservableCollection<string>();
            PrivacyList = new ObservableCollection<string>();
            AVCResolutions = new ObservableCollection<string>();

            SetPrivacyList();
            SetResolutionList();

            youtubeService = new SocialService.YoutubeService();
            youtubeService.Init();

            this.DataContext = this;
        }

        private void SetResolutionList()
        {
            AVCResolutions.Clear();
            AVCResolutions.Add("AVC (1280*720, 30p)");
            AVCResolutions.Add("AVC (1920*1080, 30p)");
            AVCResolutions.Add("AVC (3840*2160, 30p)");
        }

        private void SetPrivacyList()
        {
            PrivacyList.Clear();
            PrivacyList.Add(StringTranslator.GetString("Share_Privacy_Public"));
            PrivacyList.Add(StringTranslator.GetString("Share_Privacy_Unlisted"));
            PrivacyList.Add(StringTranslator.GetString("Share_Privacy_Private"));
        }

        /// <summary>
        /// the dispatch for the share control
        /// </summary>
        public void OnLoad()
        {
            // Read again on every load because the project may have changed since the panel was
            // last shown; the notification makes the bindings re-evaluate CanUpload.
            _canExport = PreviewControl._previewControl.CanExport();
            OnPropertyChanged("CanUpload");
            // The file name and location boxes are reset to the project's settings on each load,
            // discarding any edits or export-path choice made earlier.
            FileNameTextBox.Text = CaptureManager.GetProjectSetting().projectName;
            FileLocationTextBox.Text = CaptureManager.GetProjectSetting().exportPath;

            if (_firstLoad)
            {
                // Only the first load signs in automatically, from stored credentials and with no
                // prompt, so reopening the panel does not repeat it.
                Login(SocialService.CheckAuthMode.CheckAuthMode_CheckConnectionOnly);
                _firstLoad = false;
            }
        }

        /// <summary>
        /// login to google account to check/ get user authentication
        /// then get uploading categories information.
        /// 1. get user name
        /// 2. get categories information
        /// 3. change the login grid to the upload video grid.
        /// </summary>
        private void Login_Click(object sender, RoutedEventArgs e)
        {
            SetUploadProjectState();
            Login(SocialService.CheckAuthMode.CheckAuthMode_AuthConnection);
        }

        private void Login(SocialService.CheckAuthMode checkMode)
        {
            // Login runs three gated steps: a network check, authentication against the main
            // window's handle, and then fetching account info. Any failure returns without a
            // message and leaves the login grid shown, so the first-load attempt simply does
            // nothing when the check fails.
            int ret = youtubeService.CheckConnection();
            if (SC_SUCCEED != ret)
            {
                return;
            }

            // The mode decides how authentication runs: Login_Click passes AuthConnection, while
            // OnLoad passes CheckConnectionOnly.
            ret = youtubeService.CheckAuthentication(new WindowInteropHelper(MainWindow._mainWindow).Handle, checkMode, "");
            if (SC_SUCCEED != ret)
            {
                return;
            }

            Dictionary<string, string> userInfo = new Dictionary<string, string>();
            Dictionary<string, List<string>> userSettings = new Dictionary<string, List<string>>();
            bool gotInfo = youtubeService.GetServiceInfo(userInfo, userSettings);

            if (!gotInfo)
            {
                return;
            }

            UsernameTextBox.Text = userInfo["Username"];

            // Categories are cleared and refilled on each sign-in, and the first one is selected
            // only when the list is non-empty. The privacy list always has three entries, so index
            // 0 always exists.
            CategoryList.Clear();
            List<string> categoryList = userSettings["VideoCategoriesName"];
            foreach (string label in categoryList)
                CategoryList.Add(label);
            if (CategoryList.Count > 0)
                CategoryComboBox.SelectedIndex = 0;
            PrivacyComboBox.SelectedIndex = 0;

            // Resets the project-info choice to its first entry; UploadProject later passes this
            // index to ExportAsVideoFile.SetProjectSetting as the resolution index.
            ProjectInfoComboBox.SelectedIndex = 0;

            LoginGrid.Visibility = Visibility.Hidden;
            LogoutGrid.Visibility = Visibility.Visible;
            UploadVideoGrid.Visibility = Visibility.Visible;

        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            // Only the grids are reset; the user name, the category list and the upload fields
            // keep their values until the next Login overwrites them.
            youtubeService.Logout();

            LoginGrid.Visibility = Visibility.Visible;
            LogoutGrid.Visibility = Visibility.Hidden;
            UploadVideoGrid.Visibility = Visibility.Hidden;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Assumes every TextBox using this handler sits directly inside a Border, which
            // carries the focus highlight; LostFocus restores the unfocused colours.
            TextBox tb = sender as TextBox;
            Border parentBorder = tb.Parent as Border;

            parentBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x2D, 0x8C, 0xE8));
            parentBorder.Background = new SolidColorBrush(Colors.White);
            tb.Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0x22, 0x22));
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Border parentBorder = tb.Parent as Border;

            parentBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66));
            parentBorder.Background = new SolidColorBrush(Color.FromRgb(0x1F, 0x1F, 0x1F));
            tb.Foreground = new SolidColorBrush(Colors.White);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;

            // Enter moves focus to the next control on the right, acting like Tab. Leaving Handled
            // false lets the key event keep routing.
            if (e.Key == Key.Return)
            {
                elem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
            }
            e.Handled = false;
        }

        /// <summary>
        /// if the upload file state is changed, trigger the following methods
        /// </summary>
        private void UploadFileCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The check boxes and their labels call the same state setters, so clicking either the
            // box or its text selects the mode. Each setter keeps the two check boxes mutually
            // exclusive.
            SetUploadFileState();
        }

        private void UploadProjectCheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetUploadProjectState();
        }

        private void UploadFileTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetUploadFileState();
        }

        private void UploadProjectTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetUploadProjectState();
        }

        private void SetUploadFileState()
        {
            // File mode greys out and locks the project export fields and enables file selection.
            // It then notifies CanUpload because the mode flag has changed.
            UploadFileCheckBox.IsChecked = true;
            UploadProjectCheckBox.IsChecked = false;

            SelectFileButton.IsEnabled = true;

            _uploadPrject = false;

            ProjectInfoComboBox.Foreground = new SolidColorBrush(Color.FromRgb(114, 114, 114));
            FileNameTextBox.Foreground = new SolidColorBrush(Color.FromRgb(114, 114, 114));
            FileNameTextBlock.Foreground = new SolidColorBrush(Color.FromRgb(114, 114, 114));
            FileLocationTextBlock.Foreground = new SolidColorBrush(Color.FromRgb(114, 114, 114));

            ProjectInfoComboBox.IsHitTestVisible = false;
            FileNameTextBox.IsHitTestVisible = false;
            SelectExportPathButton.IsEnabled = false;

            OnPropertyChanged("CanUpload");
        }

        private void SetUploadProjectState()
        {
            // Project mode re-enables the export fields and clears the picked file, so returning
            // to file mode requires selecting a file again.
            UploadFileCheckBox.IsChecked = false;
            UploadProjectCheckBox.IsChecked = true;

            SelectFileButton.IsEnabled = false;

            _uploadPrject = true;

            ProjectInfoComboBox.Foreground = new SolidColorBrush(Colors.White);
            FileNameTextBox.Foreground = new SolidColorBrush(Colors.White);
            FileNameTextBlock.Foreground = new SolidColorBrush(Colors.White);
            FileLocationTextBlock.Foreground = new SolidColorBrush(Colors.White);

            ProjectInfoComboBox.IsHitTestVisible = true;
            FileNameTextBox.IsHitTestVisible = true;
            SelectExportPathButton.IsEnabled = true;

            UploadFilePath = "";

            OnPropertyChanged("CanUpload");
        }

        /// <summary>
        /// select a local file to upload
        /// </summary>
        private void SelectFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the dialog leaves the previous selection unchanged. On OK the full path
            // is stored and CanUpload is re-evaluated, since it depends on that path.
            e.Handled = true;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            dlg.Filter = VIDEO_FILES_FILTER;
            dlg.FilterIndex = 2;
            dlg.Title = StringTranslator.GetString("Share_Select_File_Title");
            dlg.RestoreDirectory = true;

            bool? res = dlg.ShowDialog();
            if (res != true)
                return;

            string fileName = dlg.FileName;
            UploadFilePath = fileName;
            OnPropertyChanged("CanUpload");
        }

        private void SelectExportPathButton_Click(object sender, RoutedEventArgs e)
        {
            // The chosen path is split back into the name and location boxes, dropping the
            // extension. UploadProject builds its export from those boxes and overwrites
            // _exportFilePath, so this choice reaches the export only through the text boxes.
            e.Handled = true;

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.InitialDirectory = CaptureManager.GetProjectSetting().projectPath;
            dlg.FileName = CaptureManager.GetProjectSetting().projectName;
            dlg.Title = StringTranslator.GetString("Share_Select_Export_Path_Title");
            dlg.Filter = UPLOAD_FILES_FILTER;
            dlg.RestoreDirectory = true;

            bool? res = dlg.ShowDialog();
            if (res != true)
                return;

            string fileName = dlg.FileName;
            _exportFilePath = fileName; // uploaded video file path
            FileNameTextBox.Text = System.IO.Path.GetFileNameWithoutExtension(fileName); // export file name
            FileLocationTextBox.Text = System.IO.Path.GetDirectoryName(fileName); // export file loaction
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Project mode only starts an export here; the upload begins later, from
            // ExportFinishCallback.
            if (_uploadPrject)
                UploadProject();
            else
                UploadFile(_uploadFilePath);
        }

        private void ExportFinishCallback(int result)
        {
            // Invoke runs the handling on the control's UI thread, which the dialogs and controls
            // it touches belong to. Result 0 closes the dialog and uploads the exported file; -2
            // keeps the dialog open with a not-enough-space message; any other value just closes
            // it. IsExporting is cleared in every case.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                ProgressBarDialog progressBar = exportProgressBar;

                if (result == 0)
                {
                    progressBar.SetCompleteState(StringTranslator.GetString("Export_Success_Info"));
                    progressBar.Close();

                    UploadFile(_exportFilePath);
                }
                else if (result == -2)
                {
                    string errMsg = StringTranslator.GetString("Export_Not_Enough_Space");
                    string dir = System.IO.Path.GetDirectoryName(_exportFilePath);
                    // Takes the first character of the export directory as the drive letter for
                    // the message; for example, "D:\Out" gives "D".
                    progressBar.SetCompleteState((String.Format(errMsg, dir.Substring(0, 1))));
                }
                else
                {
                    progressBar.Close();
                }

                PreviewControl._previewControl.IsExporting = false;
            }));
        }

        private void UploadCallback(SocialService.UploadCallbackMessage message)
        {
            // Uses the same UI-thread hand-off as the export callback. States not listed are
            // ignored, and the four terminal states all go to UploadFinish.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                switch (message.enumState)
                {
                    case SocialService.YouTubeUploadState.YouTubeUpload_BeginUpload:
                        BeginUpload();
                        break;

                    case SocialService.YouTubeUploadState.YouTubeUpload_Uploading:
                        Uploading(message.fRatio);
                        break;

                    case SocialService.YouTubeUploadState.YouTubeUpload_Finished:
                    case SocialService.YouTubeUploadState.YouTubeUpload_NetError:
                    case SocialService.YouTubeUploadState.YouTubeUpload_UnknownError:
                    case SocialService.YouTubeUploadState.YouTubeUpload_ServiceError:
                        UploadFinish(message.enumState);
                        break;
                }
            }));
        }

        public void SetUploadProgressBar(ProgressBarDialog progressBar, string filePath)
        {
            // OK just closes the dialog. Close while the upload is still processing cancels the
            // upload instead of closing, so the dialog stays until the service reports a terminal
            // state. Cancel always asks the service to cancel.
            progressBar.OKCallback = (ProgressBarDialog pb) =>
            {
                pb.Close();
            };

            progressBar.CloseCallback = (ProgressBarDialog pb) =>
            {
                if (!pb.IsProcessing)
                {
                    progressBar.Close();
                }
                else
                {
                    youtubeService.CancelByUser();
                }
            };

            progressBar.CancelCallback = (ProgressBarDialog pb) =>
            {
                youtubeService.CancelByUser();
            };

            progressBar.FileNameTextBlock.Text = System.IO.Path.GetFileName(filePath);
            progressBar.TitleTextBlock.Text = StringTranslator.GetString("UploadVideo_Label");
        }

        private void BeginUpload()
        {
            // A fresh dialog is created for each upload and labelled with the file name that
            // UploadFile recorded; Uploading relies on this having run first.
            uploadProgressBar = new ProgressBarDialog();
            SetUploadProgressBar(uploadProgressBar, _uploadingFilePath);
            uploadProgressBar.Show();
        }

        private void Uploading(double ratio)
        {
            uploadProgressBar.ProcessCallback(ratio);
        }

        private void UploadFinish(SocialService.YouTubeUploadState state)
        {
            // Network errors close the dialog without a message, and service errors close it and
            // show a warning. Unknown errors leave it open with an error text. Success shows
            // completion, closes the dialog and calls CallBackSupply.
            switch (state)
            {
                case SocialService.YouTubeUploadState.YouTubeUpload_NetError:
                    if (uploadProgressBar != null)
                        uploadProgressBar.Close();
                    break;

                case SocialService.YouTubeUploadState.YouTubeUpload_ServiceError:
                    if (uploadProgressBar != null)
                        uploadProgressBar.Close();

                    Controls.Dialog.WarningDialog.ShowMessage(StringTranslator.GetString("Share_Upload_MSG_ERR_Service_Unavailable"), MainWindow._mainWindow);
                    break;

                case SocialService.YouTubeUploadState.YouTubeUpload_UnknownError:
                    if (uploadProgressBar != null)
                        uploadProgressBar.SetCompleteState(StringTranslator.GetString("Share_Upload_MSG_ERR_Unknown"));
                    break;

                case SocialService.YouTubeUploadState.YouTubeUpload_Finished:
                    if (uploadProgressBar != null)
                    {
                        uploadProgressBar.SetCompleteState(StringTranslator.GetString("Share_Upload_MSG_Complete"));
                        uploadProgressBar.Close();
                    }
                    youtubeService.CallBackSupply(DELETE_VIDEO_BEFORE_EXIT);
                    break;
            }
        }

        /// <summary>
        /// Copies the format fields from the current project setting and builds the MP4 path from
        /// the export path and the project name. The trailing separator is trimmed first so it is
        /// not doubled; for example, "C:\Out\" and "Clip" give "C:\Out\Clip.mp4".
        /// </summary>
        private ExportInfo GetExportInfo()
        {
            ProjectSetting project = CaptureManager.GetProjectSetting();

            ExportInfo exportInfo = new ExportInfo();
            exportInfo.width = project.width;
            exportInfo.height = project.height;
            exportInfo.frameRate = project.frameRate;
            exportInfo.interlaceType = project.interlaceType;
            exportInfo.filePath = project.exportPath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + @"\" + project.projectName + ".mp4";
            exportInfo.volume = CaptureManager.GetVolume();
            exportInfo.frameAspectW = project.frameAspectW;
            exportInfo.frameAspectH = project.frameAspectH;
            exportInfo.videoCodec = project.videoCodec;
            exportInfo.audioCodec = project.audioCodec;
            exportInfo.containerType = project.containerType;
            exportInfo.bitrate = project.bitrate;

            return exportInfo;
        }

        private void UploadProject()
        {
            // Stops early when the disk-space check on the chosen location fails, passing the
            // message to show.
            string path = FileLocationTextBox.Text;
            string message = StringTranslator.GetString("Export_Not_Enough_Space_To_Start");
            if (!PreviewControl.CheckDiskSapce(path, message)) return;

            // Saves the project's current format, resolution, name and path, then applies the
            // panel's choices: format 0, the selected resolution index, and the name and location
            // from the boxes. It builds the export info and passes the saved values back, so
            // GetExportInfo must stay between the two SetProjectSetting calls.
            ProjectSetting project = CaptureManager.GetProjectSetting();

            int formatIndex = project.formatIndex;
            int resolutionIndex = project.resolutionIndex;
            string projectName = project.projectName;
            string projectpath = project.exportPath;

            ExportAsVideoFile.SetProjectSetting(0, ProjectInfoComboBox.SelectedIndex, FileNameTextBox.Text, FileLocationTextBox.Text);

            ExportInfo exportInfo = GetExportInfo();

            ExportAsVideoFile.SetProjectSetting(formatIndex, resolutionIndex, projectName, projectpath);

            if (!PreviewControl.ExportPathCheck(exportInfo.filePath))
                return;

            // The dialog's own ProcessCallback receives export progress, while
            // ExportFinishCallback receives the result and continues to the upload.
            exportProgressBar = new ProgressBarDialog();
            exportInfo.exportProgressCallback = exportProgressBar.ProcessCallback;
            exportInfo.exportFinishCallback = ExportFinishCallback;

            // Recorded so that ExportFinishCallback uploads exactly the file this export writes.
            _exportFilePath = exportInfo.filePath;

            PreviewControl.SetExportProgressBar(exportProgressBar, exportInfo);
            exportProgressBar.Show();
            
            PreviewControl._previewControl.StartExport(exportInfo);
        }

        private void UploadFile(string filePath)
        {
            // Remembered for BeginUpload, which runs later from the upload callback and shows this
            // file's name.
            _uploadingFilePath = filePath;

            Dictionary<string, string> inputParams = new Dictionary<string, string>();
            inputParams.Add("FilePath", filePath);
            inputParams.Add("Title", TitleTextBox.Text);
            inputParams.Add("Description", DescriptionTextBox.Text);
            inputParams.Add("Tags", TagTextBox.Text);
            // Category and privacy are sent as their selected indexes in string form. Category
            // indexes follow the list the service returned in Login, and privacy indexes follow
            // the public, unlisted, private order set in SetPrivacyList.
            inputParams.Add("SelectedCategory", CategoryComboBox.SelectedIndex.ToString());
            inputParams.Add("Privacy", PrivacyComboBox.SelectedIndex.ToString());

            string tmpFolderPath = "";
            int retCode = youtubeService.UploadVideo(inputParams, new SocialService.UploadCallback(UploadCallback), tmpFolderPath);

            // Only the immediate return code is checked here; progress and the final result arrive
            // later through UploadCallback.
            CheckUploadResult(retCode);
        }

        private void CheckUploadResult(int res)
        {
            // Maps each known failure code to its localized message; any other non-success code
            // keeps the unknown-error message.
            if (res == SC_SUCCEED)
                return;

            string resMessage = StringTranslator.GetString("Share_Upload_MSG_UNKNOWN_ERROR");

            if (res == SC_NO_INIT)
                resMessage = StringTranslator.GetString("Share_Upload_MSG_NO_INIT");
            else if (res == SC_NO_AUTH)
                resMessage = StringTranslator.GetString("Share_Upload_MSG_NO_AUTH");
            else if (res == SC_NETWORK_INVALID)
                resMessage = StringTranslator.GetString("Share_Upload_MSG_INVALID_NETWORK");
            else if (res == SC_METADATA_NOT_ENTIRE)
                resMessage = StringTranslator.GetString("Share_Upload_MSG_METADATA_MISSED");
            else if (res == SC_FILEINFO_NOT_ENTIRE)
                resMessage = StringTranslator.GetString("Share_Upload_MSG_VIDEOINFO_MISSED");
            else if (res == SC_UPLOAD_VIDEO_METADATA_VALID)
                resMessage = StringTranslator.GetString("Share_Upload_MSG_METADATA_ERROR");

            Controls.Dialog.WarningDialog.ShowMessage(resMessage, MainWindow._mainWindow);
        }

    }
}
