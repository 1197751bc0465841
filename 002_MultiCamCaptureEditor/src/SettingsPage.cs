/*
 * Drives a file-and-settings menu page whose menu clicks swap controls into rootFrame: export,
 * settings, share, save-as and open. Each click hides the previously highlighted rectangle, shows
 * its own, lets changeImage restore the old button's icon, then records the new rectangle and
 * changes the frame content. Save writes to filefullname and falls back to the save-as view when
 * no project path is known yet. New_Click asks whether to save unsaved changes before New()
 * replaces the document and resets the timeline, library and preview to defaults. The constructor
 * stores the instance in the static _settingsPage so other controls can reach the page.
 */
#region Using Derictives

using MultiCamCaptureEditor.Controls;
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Library;
using MultiCamCaptureEditor.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using static MultiCamCaptureEditor.PreviewControl;

#endregion


namespace MultiCamCaptureEditor
{
    public partial class SettingsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Shown in the frame as soon as the page is built, and reused every time Export is
        /// clicked.
        /// </summary>
        private ExportAsVideoFile exportAsVideoFile = new ExportAsVideoFile();
        private SettingsControl settings = new SettingsControl();
        public SaveAsControl saveAs = new SaveAsControl();
        public OpenControl open = new OpenControl();
        public Controls.Settings.ShareControl share = new Controls.Settings.ShareControl();

        public MultiCamCaptureEditor.Model.SaveEnum saveEnum;
        /// <summary>
        /// Tracks the highlight bar of the selected menu entry. changeImage compares it by
        /// reference to decide which icon to reset. The constructor replaces this placeholder with
        /// ExportRect.
        /// </summary>
        private Rectangle rectangle = new Rectangle();
        /// <summary>
        /// New_Click creates a fresh dialog before each ShowDialog, because a WPF window cannot be
        /// shown again once it has closed.
        /// </summary>
        private Controls.Dialog.IsSave_Dialog contentDialog = new Controls.Dialog.IsSave_Dialog();
        private SaveSuccess saveSuccess = new SaveSuccess();
        private DoubleAnimation anim = new DoubleAnimation();
        public static string filePath = string.Empty;
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed page.
        /// </summary>
        public static SettingsPage _settingsPage;
        private string _head = string.Empty;

        /// <summary>
        /// Full path of the current project. An empty value means the project has no save location,
        /// so Save_Click routes to save-as. New clears it.
        /// </summary>
        public string filefullname = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check means nothing is raised while there are no subscribers.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string Head
        {
            get { return _head; }
            set
            {
                _head = value;
                OnPropertyChanged("_head");
            }
        }

        /// <summary>
        /// InitializeComponent must run first so that rootFrame and ExportRect exist. ExportRect
        /// becomes the starting highlight to match the export control placed in the frame. Only the
        /// Completed handler is attached to anim here.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
            _settingsPage = this;
            rootFrame.Content = exportAsVideoFile;
            rectangle = ExportRect;
            anim.Completed += anim_Completed;
        }

        /// <summary>
        /// When the animation finishes, the overlay frame holding this page is hidden, returning
        /// the user to the main view.
        /// </summary>
        private void anim_Completed(object sender, EventArgs e)
        {
            MainWindow._mainWindow.mainPageFrame.Visibility = Visibility.Hidden;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.mainPageFrame.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// changeImage must run before rectangle is reassigned, because it uses the old rectangle
        /// to choose which icon to restore. The pressed icon for this button is set afterwards.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            rectangle.Visibility = Visibility.Hidden;
            SettingsRect.Visibility = Visibility.Visible;
            changeImage();
            rectangle = SettingsRect;
            settingImage.Background = FindResource("Setting_Press_Vector") as System.Windows.Media.Brush;
            rootFrame.Content = settings;

        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            rectangle.Visibility = Visibility.Hidden;
            ExportRect.Visibility = Visibility.Visible;
            changeImage();
            rectangle = ExportRect;
            exportImage.Background = FindResource("Export_Press_Vector") as System.Windows.Media.Brush;
            // Refreshes the export control's data before it is displayed again.
            exportAsVideoFile.SetData();
            rootFrame.Content = exportAsVideoFile;
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other menu entries, no pressed icon is set for Share. changeImage has no
            // case for ShareRect either, so leaving Share changes no icon.
            rectangle.Visibility = Visibility.Hidden;
            ShareRect.Visibility = Visibility.Visible;
            changeImage();
            rectangle = ShareRect;
            share.OnLoad();
            rootFrame.Content = share;
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            rectangle.Visibility = Visibility.Hidden;
            SaveAsRect.Visibility = Visibility.Visible;
            changeImage();
            rectangle = SaveAsRect;
            saveAsImage.Background = FindResource("SaveAs_Press_Vector") as System.Windows.Media.Brush;
            rootFrame.Content = saveAs;
        }

        public void Save_Click(object sender, RoutedEventArgs e)
        {
            // With a known path the project is saved in place; otherwise the save-as view is
            // opened, just as if its button had been clicked.
            if (filefullname != string.Empty)
            {
                Save();
            }
            else
            {
                SaveAs_Click(null, null);
            }            
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            rectangle.Visibility = Visibility.Hidden;
            OpenRect.Visibility = Visibility.Visible;
            changeImage();
            rectangle = OpenRect;
            openImage.Background = FindResource("Open_Press_Vector") as System.Windows.Media.Brush;
            rootFrame.Content = open;
            // The recent-projects list is refreshed after the control is placed in the frame.
            open.UpdateRecents();
        }

        public void New_Click(object sender, RoutedEventArgs e)
        {
            // IsNew is raised before any dialog so later save code can see that a new project is
            // being requested.
            SettingManager.GetData().IsNew = true;
            if (PreviewControl._previewControl.isChange)
            {
                contentDialog = new Controls.Dialog.IsSave_Dialog();
                contentDialog.Owner = MainWindow._mainWindow;
                contentDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (PreviewControl._previewControl.IsRecording)
                {
                    contentDialog.Text = StringTranslator.GetString("IsStopRecordAndSave");
                }
                else
                {
                    contentDialog.Text = StringTranslator.GetString("IsSaveProject");
                }
                // ShowDialog blocks until the dialog closes. The choice is then read back from
                // SettingManager's SaveEnum rather than from a return value.
                contentDialog.ShowDialog();
                if (SettingManager.GetData().SaveEnum == SaveEnum.Yes)
                {
                    // Records dealNew as the pending action before the save-as flow runs. On Yes,
                    // New() is not called here.
                    SettingManager.GetData().SaveDeal = SaveDeal.dealNew;
                    if (PreviewControl._previewControl.IsRecording)
                    {
                        // A running recording is stopped before saving, and also before discarding
                        // on No.
                        StopRecord();
                    }
                    SaveAsControl._saveAsControl.SaveAsMCCE();
                }
                else if (SettingManager.GetData().SaveEnum == SaveEnum.No)
                {
                    if (PreviewControl._previewControl.IsRecording)
                    {
                        StopRecord();
                    }
                    New();
                }
                else
                {
                    // Any other answer abandons the new-project request and leaves the current
                    // project untouched.
                    return;
                }
            }
            else
            {
                New();
            }
        }

        /// <summary>
        /// Restores the unpressed icon of whichever button the current rectangle marks. A rectangle
        /// matching none of the four cases changes nothing.
        /// </summary>
        public void changeImage()
        {
            if (rectangle == OpenRect)
                openImage.Background = FindResource("Open_Vector") as System.Windows.Media.Brush;
            else if (rectangle == SaveAsRect)
                saveAsImage.Background = FindResource("SaveAs_Vector") as System.Windows.Media.Brush;
            else if (rectangle == ExportRect)
                exportImage.Background = FindResource("Export_Vector") as System.Windows.Media.Brush;
            else if (rectangle == SettingsRect)
                settingImage.Background = FindResource("Setting_Vector") as System.Windows.Media.Brush;

        }
        public void New()
        {
            // The old document's first track is fetched before the new document exists, so its
            // clip counter can be reset to zero.
            Document doc = DocumentManager.GetDocument(TimelineControl._timeLineControl.DocId);
            Track videoTrack = doc.Sequence.GetTrack(0);

            filePath = string.Empty;
            //remove all media in library
            LibraryControl._libraryControl.RemoveAllSourceItem();
            //clear all Clips
            videoTrack.TracKCounterToZero();

            // The new document's id is then passed to the timeline model, library and main window,
            // so every view refers to the same empty document.
            int docid = DocumentManager.CreateEmptyDocument(2, true);
            Document newDoc = DocumentManager.GetDocument(docid);
            newDoc.Sequence.ClipSeleted = null;
            newDoc.Sequence.ClipSeletedList.Clear();
            TimelineControl._timeLineControl.SelectTrackId = 0;
            TimelineControl._timeLineControl.LastSelectTrackId = 0;
            (TimelineControl._timeLineControl.DataContext as SequenceModel).DocID = docid;
            LibraryControl._libraryControl.DocId = docid;
            LibraryControl._libraryControl.RefreshSourceItem(docid, true);
            LibraryControl._libraryControl.titleViewControl.UpdatePreview(null);
            LibraryControl._libraryControl.Sources_Click(null, null);
            MainWindow._mainWindow.DocId = docid;
            TimelineControl._timeLineControl.RulerSlider.WhiteCurrentValue = 0d;
            TimelineControl._timeLineControl.RulerSlider.CurrentValue = 0d;
            TimelineControl._timeLineControl.SyncType = Helper.SyncType.Timecode;

            Track multicamTrack = newDoc.Sequence.GetTrack(0);
            // Assumes the library panel holds at least one SourceItem after RefreshSourceItem.
            // Child 0 is paired with track 0, and child 1 is read only when track 1 exists.
            multicamTrack.SelectCameraTrackId = ((LibraryControl._libraryControl.SourceItemPanel.Children[0] as SourceItem).TrackId);

            Track audioTrack = newDoc.Sequence.GetTrack(1);
            if (audioTrack != null)
            {
                audioTrack.SelectCameraTrackId = ((LibraryControl._libraryControl.SourceItemPanel.Children[1] as SourceItem).TrackId);
            }

            TimelineControl._timeLineControl.SelectMulticamTrack();
            LibraryControl._libraryControl.RefreshTrack();
            PreviewControl._previewControl.UpdateStartRecordButton();
            TimelineControl._timeLineControl.UpdateAudioSelection(new HashSet<AudioSelectItem>(), true, false);
            PreviewControl._previewControl.UpdateVolumeValue(0);
            if (PreviewControl._previewControl.IsLoop)
            {
                PreviewControl._previewControl.UpdateLoopPlayBack(false);
            }
            // Resets the zoom and both the visible window and the range to 0–90 on the timeline
            // model.
            TimelineControl._timeLineControl.SetTickFrequencySlider_Value(10);
            SequenceModel model = TimelineControl._timeLineControl.DataContext as SequenceModel;
            model.VisibleStartTime = 0;
            model.VisibleTimespan = 90;
            model.RangeStart = 0;
            model.RangeEnd = 90;
            TimelineControl._timeLineControl.UpdateMuteAllToggleButtonState(true);
            TimelineControl._timeLineControl.UpdateWaveFormToggleButtonState(false);
            TimelineControl._timeLineControl.RestoreTimelinelayout();

            // Both flags are cleared so the new empty project counts as unchanged.
            SettingManager.GetData().IsNew = false;
            PreviewControl._previewControl.isChange = false;
            Capture.CaptureManager.ReleaseAllDecoders();

            //change to record view
            PreviewControl._previewControl.SwitchView(ViewType.Record);

            // Every preview camera is marked blank so none shows content from the previous
            // project.
            foreach (PreviewCamera cam in PreviewControl._previewControl.CameraList)
            {
                cam.IsBlank = true;
            }

            PreviewControl._previewControl.SeekCurrent();

            MainWindow._mainWindow.mainPageFrame.Visibility = Visibility.Hidden;

            // Last() needs at least one entry in the title view collection and resets only that
            // final entry.
            TitleViewControl._titleViewControls.Last()._reset();

            // With the path cleared, the next Save_Click goes to save-as instead of overwriting
            // the previous file.
            filefullname = string.Empty;

            CurrentProject.Text = StringTranslator.GetString("DefaultProjectName");
            ExportAsVideoFile.UpdateExportName(true);
            // Clears undo history so edits from the discarded project cannot be replayed.
            MainWindow._mainWindow.ClearGlobalHistory();
        }

        /// <summary>
        /// Calls the record button's click handler; callers invoke it only while IsRecording is
        /// true.
        /// </summary>
        private void StopRecord()
        {
            PreviewControl._previewControl.RecordButton_Click(null, null);
        }
        
        /// <summary>
        /// Changes only the frame content. The highlight rectangle and button icons stay as they
        /// are.
        /// </summary>
        public void ChangeToSaveAsContent()
        {
            rootFrame.Content = saveAs;
        }
        public void Save()
        {
            // The document comes from the preview control's DocId, not from the timeline.
            int docId = PreviewControl._previewControl.DocId;
            Document currentDoc = DocumentManager.GetDocument(docId);
            //export file
            if (!MCCEProjectHelper.ExportMCCEProject(currentDoc, filefullname, true))
                return;
            // Reached only when the export succeeded. On failure the method returns early, so the
            // recent list and isChange are left as they were.
            RecentProjectsManager.SaveRecentProject(filefullname);
            PreviewControl._previewControl.isChange = false;
            saveSuccess = new SaveSuccess();
            // A fresh SaveSuccess window is created for each save, for the same reason given for
            // contentDialog.
            saveSuccess.Text = StringTranslator.GetString("SaveScuss_Info");
            saveSuccess.ShowDialog();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.mainPageFrame.Visibility = Visibility.Hidden;
            Controls.Settings.AboutDialog aboutDialog = new Controls.Settings.AboutDialog();
            // The dark background is shown before the About window opens. Show does not block, so
            // this method returns at once.
            MainWindow._mainWindow.BlackBackground.Visibility = Visibility.Visible;
            aboutDialog.Show();
        }

        public void OnLoad()
        {
            // The share control is refreshed only when it is the control currently in the frame.
            if (rootFrame.Content == share)
                share.OnLoad();
            if (PreviewControl._previewControl.IsPreviewing)
            {
                // A running preview playback is stopped in edit view whenever the page is loaded.
                PreviewControl._previewControl.StopPlay(ViewType.Edit);
            }
        }
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // The language part of the query string comes from the localized HelpWebLinkLanuage
            // string, so the help page depends on the UI language.
            string helpUrl = "http://help.example/redirect?_redirect=command&subfunction=pdf&function=user-guide&app=mcce&version=v1&" + StringTranslator.GetString("HelpWebLinkLanuage");
            try
            {
                // With UseShellExecute the URL goes to the shell's default handler. If it throws for
                // any reason, Internet Explorer is launched with the same URL.
                Process.Start(new ProcessStartInfo(helpUrl) { UseShellExecute = true });
            }
            catch
            {
                Process.Start("iexplore.exe", helpUrl);
            }
        }
    }
}
