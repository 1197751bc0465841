/*
 * Lets the user save the current document as a native .mcceproj project or export it as a .vsp or
 * .mcam project. Each handler looks up the document by id, asks for a target path in a save
 * dialog, calls a helper to write the file, and shows a success dialog only if the helper returns
 * true. A native save also updates shared state in the settings page, the open control, the
 * preview control and the video export. It then runs a follow-up step chosen by the SaveDeal
 * setting.
 */
using Capture;
using Microsoft.Win32;
using MultiCamCaptureEditor.Controls;
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Model;
using MultiCamCaptureEditor.PinnacleProjectHelper;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for SaveAsControl.xaml
    /// </summary>
    public partial class SaveAsControl : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance, because the constructor overwrites it, so
        /// other controls can reach it through this static field.
        /// </summary>
        public static SaveAsControl _saveAsControl = new SaveAsControl();
        public SaveAsControl()
        {
            InitializeComponent();
            _saveAsControl = this;

        }

        public void SaveAsMCCE_Click(object sender, RoutedEventArgs e)
        {
            // Setting dealNo here means a save from this button runs no follow-up step. Code that
            // calls SaveAsMCCE directly can set SaveDeal first to pick new, close or open.
            SettingManager.GetData().SaveDeal = SaveDeal.dealNo;
            SaveAsMCCE();
        }

        public void SaveAsMCCE()
        {
            // The native save reads the document id from the preview control, while the other two
            // exports read it from the main window.
            int docIndex = PreviewControl._previewControl.DocId;
            Document doc = DocumentManager.GetDocument(docIndex);

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = StringTranslator.GetString("Project_MCCE_Filter") + "(*.mcceproj)|*.mcceproj";
            saveFileDialog.FileName = SettingsPage._settingsPage.CurrentProject.Text;
            saveFileDialog.DefaultExt = "MCCE";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = "Documents";
            if (saveFileDialog.ShowDialog() == true)
            {
                string fileFullname = saveFileDialog.FileName;
                string filename = saveFileDialog.SafeFileName;
                // Removes the file name from the full path to leave the folder. For example,
                // "C:\Docs\a.mcceproj" with the file name "a.mcceproj" gives "C:\Docs\".
                SettingsPage.filePath = fileFullname.Replace(filename, "");
                // If the export fails, the method returns before any project state changes, so the
                // recents list, project name and change flag keep their old values.
                if (!MCCEProjectHelper.ExportMCCEProject(doc, fileFullname, true))
                    return;
                RecentProjectsManager.SaveRecentProject(fileFullname); // 保存到最近项目
                OpenControl._openControl.NeedUpdateRecents = true;
                SettingManager.GetData().IsNew = false;
                SettingsPage._settingsPage.filefullname = fileFullname;
                SettingsPage._settingsPage.CurrentProject.Text = System.IO.Path.GetFileNameWithoutExtension(fileFullname);
                ExportAsVideoFile.UpdateProjectName(System.IO.Path.GetFileNameWithoutExtension(fileFullname));
                // Clears the unsaved-changes flag only once the file has been written.
                PreviewControl._previewControl.isChange = false;
                SaveSuccess s = new SaveSuccess();
                s.Text = StringTranslator.GetString("Project_Save_Success");
                // ShowDialog blocks, so the follow-up chosen by SaveDeal runs only after the user
                // closes the success dialog.
                s.ShowDialog();
                //跳转
                if (SettingManager.GetData().SaveDeal == SaveDeal.dealNo)
                {

                }
                else if (SettingManager.GetData().SaveDeal == SaveDeal.dealNew)
                {
                    // The follow-up runs after the save completes: a new project is started, the
                    // main window is closed, or the open flow continues.
                    SettingsPage._settingsPage.New();
                }
                else if (SettingManager.GetData().SaveDeal == SaveDeal.dealClose)
                {
                    MainWindow._mainWindow.Close();
                }
                else if (SettingManager.GetData().SaveDeal == SaveDeal.dealOpen)
                {
                    OpenControl._openControl.OpenDealAsync();
                }
            }
        }

        private void SaveAsVSP_Click(object sender, RoutedEventArgs e)
        {
            int docIndex = MainWindow._mainWindow.DocId;
            Document doc = DocumentManager.GetDocument(docIndex);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = StringTranslator.GetString("Project_VS_Filter") + "(*.vsp)|*.vsp";
            // The default file name comes from the capture project's name, not from the settings
            // page text that the native save uses.
            saveFileDialog.FileName = CaptureManager.GetProjectSetting().projectName;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = "Documents";
            if (saveFileDialog.ShowDialog() == true)
            {
                string fileFullname = saveFileDialog.FileName;
                // No feedback is given here when the helper returns false; the success dialog
                // appears only when it returns true.
                if (VSProjectHelper.CreateVSProject(doc, fileFullname))
                {
                    SaveSuccess s = new SaveSuccess();
                    s.Text = StringTranslator.GetString("Project_Save_Success");
                    s.ShowDialog();
                }
            }
        }

        private void SaveAsPinnacle_Click(object sender, RoutedEventArgs e)
        {
            int docIndex = MainWindow._mainWindow.DocId;
            Document doc = DocumentManager.GetDocument(docIndex);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = StringTranslator.GetString("Project_PS_Filter") + "(*.mcam)|*.mcam";
            saveFileDialog.FileName = CaptureManager.GetProjectSetting().projectName;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = "Documents";

            if (saveFileDialog.ShowDialog() == true)
            {
                string fileFullname = saveFileDialog.FileName;
                // Same flow as the .vsp export, but written through the Pinnacle helper with the
                // .mcam filter.
                if (PinnacleProjectHelper.PinnacleProjectHelper.CreatePinnacleProject(doc, fileFullname))
                {
                    SaveSuccess s = new SaveSuccess();
                    s.Text = StringTranslator.GetString("Project_Save_Success");
                    s.ShowDialog();
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the link's absolute URI. Marking the event handled stops the
            // hyperlink from also trying to navigate.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

    }
}
