/*
 * Lets the user open a saved .mcceproj project, either through a file picker or by clicking an
 * entry in the recent-projects list, and shows up to 15 recent entries. Both click handlers first
 * check the preview's isChange flag and, if it is set, ask through IsSave_Dialog whether to save.
 * They then stop any running recording and either save or go on to open. OpenFileAsync does the
 * real work: it records the path as recent, loads the project into a new document id, resets the
 * library, timeline, preview and settings views to that document, and returns to the main page.
 * NeedUpdateRecents links the two halves: opening a file sets it, and UpdateRecents clears it
 * after reloading the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using MultiCamCaptureEditor.Model;
using MultiCamCaptureEditor.Controls.Utils;
using MultiCamCaptureEditor.Controls;
using MultiCamCaptureEditor.Controls.Settings;
using Capture;
using MultiCamCaptureEditor.Controls.Dialog;
using static MultiCamCaptureEditor.PreviewControl;

namespace MultiCamCaptureEditor
{
    //Prepared Projects,open
    public partial class OpenControl : UserControl
    {
        /// <summary>
        /// Backing collection for the recent-projects view; UpdateRecents clears and refills this
        /// same instance rather than replacing it.
        /// </summary>
        private ObservableCollection<RecentProjectModel> _vecRecentProjectModels = new ObservableCollection<RecentProjectModel>();
        /// <summary>
        /// When false, UpdateRecents returns at once; OpenFileAsync sets it, so the next call
        /// reloads the list from RecentProjectsManager.
        /// </summary>
        public bool NeedUpdateRecents = true;
        /// <summary>
        /// Shared handle used by other controls; each constructor run overwrites it, so it points
        /// at the most recently built instance.
        /// </summary>
        public static OpenControl _openControl = new OpenControl();
        public OpenControl()
        {
            this.InitializeComponent();
            _openControl = this;
            Recent.Text = StringTranslator.GetString("RecentProject");
        }

        /// <summary>
        /// The dialog's answer is read back from SettingManager rather than from ShowDialog's
        /// result; any answer other than Yes or No abandons the open.
        /// </summary>
        private async void Open_Click(object sender, RoutedEventArgs e)
        {
            if (PreviewControl._previewControl.isChange)
            {
                IsSave_Dialog contentDialog = new IsSave_Dialog();
                contentDialog.Owner = (Window)MainWindow._mainWindow;
                contentDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (PreviewControl._previewControl.IsRecording)
                {
                    contentDialog.Text = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("IsStopRecordAndSave");
                }
                else
                {
                    contentDialog.Text = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("IsSaveProject");
                }
                contentDialog.ShowDialog();
                if (SettingManager.GetData().SaveEnum == SaveEnum.Yes)
                {
                    // dealOpen is stored as the pending action before SaveAsMCCE runs. The
                    // recent-list handler instead stores dealNo and opens the file itself after
                    // the save.
                    SettingManager.GetData().SaveDeal = SaveDeal.dealOpen;
                    if (PreviewControl._previewControl.IsRecording)
                    {
                        // The stop comes before SaveAsMCCE or OpenDealAsync, so neither of them
                        // runs while recording is still active.
                        await StopRecord();
                    }
                    SaveAsControl._saveAsControl.SaveAsMCCE();
                }
                else if (SettingManager.GetData().SaveEnum == SaveEnum.No)
                {
                    if (PreviewControl._previewControl.IsRecording) {
                        await StopRecord();
                    }
                    OpenDealAsync();
                }
                else
                    return;
            }
            else
            {
                OpenDealAsync();
            }
        }

        /// <summary>
        /// Walks RecentProjects from its last entry backwards and stops at 15 items, so the
        /// last-stored path is listed first; with 20 stored paths, indices 19 down to 5 are shown.
        /// </summary>
        public void UpdateRecents()
        {
            if (!NeedUpdateRecents)
                return;
            RecentProjectsManager.LoadRecentFile();
            _vecRecentProjectModels.Clear();
            RecentProjects.ItemsSource = _vecRecentProjectModels;
            DataContext = _vecRecentProjectModels;
            for (int i = RecentProjectsManager.RecentProjects.Count; i > 0; i--)
            {
                string path = RecentProjectsManager.RecentProjects[i - 1];
                RecentProjectModel recentProjectModel = new RecentProjectModel(path);
                _vecRecentProjectModels.Add(recentProjectModel);
                if (_vecRecentProjectModels.Count == 15)
                {
                    break;
                }
            }
            NeedUpdateRecents = false;
        }

        private async void Recent_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Assumes the sender is a Grid whose DataContext is a RecentProjectModel; the path is
            // read before any dialog is shown.
            RecentProjectModel model = (sender as Grid).DataContext as RecentProjectModel;
            string filepath = model.FilePath;
            if (PreviewControl._previewControl.isChange)
            {
                IsSave_Dialog contentDialog = new IsSave_Dialog();
                contentDialog.Owner = (Window)MainWindow._mainWindow;
                contentDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (PreviewControl._previewControl.IsRecording)
                {
                    contentDialog.Text = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("IsStopRecordAndSave");
                }
                else
                {
                    contentDialog.Text = MultiCamCaptureEditor.Controls.Settings.StringTranslator.GetString("IsSaveProject");
                }
                contentDialog.ShowDialog();
                if (SettingManager.GetData().SaveEnum == SaveEnum.Yes)
                {
                    // No deal runs after the save; the clicked project is opened here once the
                    // save has cleared isChange (a cancelled save leaves it set and opens nothing).
                    SettingManager.GetData().SaveDeal = SaveDeal.dealNo;
                    if (PreviewControl._previewControl.IsRecording)
                    {
                        await StopRecord();
                    }
                    SaveAsControl._saveAsControl.SaveAsMCCE();
                    if (!PreviewControl._previewControl.isChange)
                        OpenFileAsync(filepath);
                }
                else if (SettingManager.GetData().SaveEnum == SaveEnum.No)
                {
                    if (PreviewControl._previewControl.IsRecording)
                    {
                        await StopRecord();
                    }
                    OpenFileAsync(filepath);
                }
                else
                    return;
            }
            else
            {
                OpenFileAsync(filepath);
            }
        }
        /// <summary>
        /// Stops recording by invoking the record button's click handler with null arguments. There
        /// is no await inside, so the method runs to completion synchronously, and the caller's
        /// await only keeps the stop ahead of the save or open.
        /// </summary>
        private async Task StopRecord() {
            PreviewControl._previewControl.RecordButton_Click(null, null);
        }

        /// <summary>
        /// Runs synchronously despite its name. It shows a modal picker filtered to .mcceproj files
        /// and passes the chosen path to OpenFileAsync; cancelling the picker does nothing.
        /// </summary>
        public void OpenDealAsync()
        {
            OpenFileDialog fileChoose = new OpenFileDialog();
            fileChoose.InitialDirectory = "Documents";
            fileChoose.Filter = " MCCE File|*.mcceproj";
            fileChoose.FilterIndex = 2;
            fileChoose.RestoreDirectory = true;
            fileChoose.Multiselect = false;
            if (fileChoose.ShowDialog() == true)
            {
                // Cleared before loading so that the message shown at the end of OpenFileAsync
                // reports only files found missing during this open.
                MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsFileNotFound = false;
                string filePath = fileChoose.FileName;
                OpenFileAsync(filePath);
            }
        }

        /// <summary>
        /// Runs synchronously despite its name. A missing path shows a warning and reloads the
        /// recent list at once. Otherwise the path is stored as recent, the project is loaded, and
        /// every view is reset to the new document when the load succeeds. Back and
        /// ClearGlobalHistory run whether or not the load returned -1.
        /// </summary>
        public void OpenFileAsync(String filePath)
        {
            NeedUpdateRecents = true;
            if (!System.IO.File.Exists(filePath))
            {
                SaveSuccess saveSuccess = new SaveSuccess();
                saveSuccess.Text = string.Format(StringTranslator.GetString("FileNotExisitWarnig"),filePath);
                saveSuccess.ShowDialog();
                // NeedUpdateRecents was just set, so this call reloads the list instead of
                // returning early.
                UpdateRecents();
            }
            else
            {
                RecentProjectsManager.SaveRecentProject(filePath);
  
                int docId = TimelineControl._timeLineControl.DocId;
                Document document = DocumentManager.GetDocument(docId);
                Track track = document.Sequence.GetTrack(0);
                // Track 0 of the document currently shown on the timeline has its counter reset
                // before the new project loads.
                track.TracKCounterToZero();

                // Keeps the folder part including its trailing backslash: for C:\Videos\a.mcceproj
                // the index is 9, and the stored folder is C:\Videos\.
                int index = filePath.LastIndexOf("\\");
                SettingsPage.filePath = filePath.Substring(0,index+1);
                // A return of -1 means the project did not load; any other value is the new
                // document's id.
                int AMCCID = MCCEProjectHelper.OpenMCCEProject(filePath);
                if (-1 != AMCCID)
                {
                    CaptureManager.ReleaseAllDecoders();
                    // Combo-box updates stay off while the library is cleared and refilled, and
                    // are turned back on just before the track loop.
                    TimelineControl._timeLineControl.IsUpdateCombox = false;
                    LibraryControl._libraryControl.RemoveAllSourceItem();
                    Document _docment = DocumentManager.GetDocument(AMCCID);
                    LibraryControl._libraryControl.DocId = AMCCID;
                    LibraryControl._libraryControl.RefreshSourceItem(AMCCID, true);
                    TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue = 0;
                    TimelineControl._timeLineControl.RulerSlider.CurrentValue = 0;
                    ulong _id = LibraryControl._libraryControl.SelectEmpty();
                    // Becomes true if any track holds a clip. It is later copied into the
                    // preview's isChange, so the save prompt in the click handlers appears for a
                    // freshly opened project that has clips.
                    bool isChange = false;
                    Sequence sequence = _docment.Sequence;
                    TimelineControl._timeLineControl.IsUpdateCombox = true;
                    for (int j = 0; j < sequence.GetTrackCount(); j++)
                    {
                        track = sequence.GetTrack(j);
                        // Each main track takes the id returned by SelectEmpty as its selected
                        // camera track.
                        if(track.IsMainTrack()) track.SelectCameraTrackId = _id;
                        if (track.GetClipCount() != 0)   {
                            isChange = true;
                        }
                    }
                    LibraryControl._libraryControl.RefreshTrack();
                    LibraryControl._libraryControl.Sources_Click(null, null);
                    TimelineControl._timeLineControl.SelectMulticamTrack();

                    MainWindow._mainWindow.DocId = AMCCID;
                    PreviewControl._previewControl.SwitchView(ViewType.Record);
                    foreach (PreviewCamera camera in PreviewControl._previewControl.CameraList)
                    {
                        // Every preview camera is marked blank after the switch to the record
                        // view.
                        camera.IsBlank = true;
                    }

                    SettingsPage._settingsPage.filefullname = filePath;
                    SettingsPage._settingsPage.CurrentProject.Text = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    ExportAsVideoFile.UpdateProjectName(System.IO.Path.GetFileNameWithoutExtension(filePath));

                    PreviewControl._previewControl.isChange = isChange;
                    PreviewControl._previewControl.UpdateStartRecordButton();

                    // Enumerable.Last throws on an empty sequence, so at least one title view must
                    // exist here; only the last one is reset.
                    Library.TitleViewControl._titleViewControls.Last<Library.TitleViewControl>()._reset();
                    TimelineControl._timeLineControl.UpdateMuteAllToggleButtonState(true);
                    TimelineControl._timeLineControl.UpdateWaveFormToggleButtonState(false);
                    PreviewControl._previewControl.UpdateVolumeValue(0);
                    if (PreviewControl._previewControl.IsLoop)
                    {
                        PreviewControl._previewControl.UpdateLoopPlayBack(false);
                    }
                    // When the slider already sits at 10, it is first moved to 9, so the following
                    // call to 10 is always a real change of value.
                    if (TimelineControl._timeLineControl.TickFrequencySlider.Value == 10)
                    {
                        TimelineControl._timeLineControl.SetTickFrequencySlider_Value(9);
                    }
                    TimelineControl._timeLineControl.SetTickFrequencySlider_Value(10);
                    TimelineControl._timeLineControl.RestoreTimelinelayout();
                    SequenceModel sequenceModel = TimelineControl._timeLineControl.DataContext as SequenceModel;
                    sequenceModel.VisibleStartTime = 0;
                    TimelineControl._timeLineControl.UpdateSourceChildren(false,true);
                    LibraryControl._libraryControl.SelectEmpty();
                }
                // Back runs even when OpenMCCEProject returned -1.
                Back();
                // Checked after loading, and cleared once its message has been shown.
                if (MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsFileNotFound)
                {
                    SaveSuccess saveSucess = new SaveSuccess();
                    saveSucess.Text = StringTranslator.GetString("MSG_FileNotFound");
                    saveSucess.ShowDialog();
                    MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsFileNotFound = false;
                }
                MainWindow._mainWindow.ClearGlobalHistory();
            }
        }

        /// <summary>
        /// Shows Mainpage and hides mainPageFrame.
        /// </summary>
        static void Back()
        {
            MainWindow._mainWindow.Mainpage.Visibility = Visibility.Visible;
            MainWindow._mainWindow.mainPageFrame.Visibility = Visibility.Hidden;

        }
        /// <summary>
        /// Turns vertical wheel motion into horizontal scrolling: a positive Delta (one notch is
        /// usually 120) moves the offset left by that many units.
        /// </summary>
        private void ScrollViewer_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            ScrollViewer srollviewer = (ScrollViewer)sender;
            srollviewer.ScrollToHorizontalOffset(srollviewer.HorizontalOffset - e.Delta);
            //歸還滑鼠控制權,不讓eventhandler繼續處理
            e.Handled = true;
        }
    }
}
