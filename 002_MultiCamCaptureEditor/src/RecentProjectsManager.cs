using MultiCamCaptureEditor.Controls.Settings;
using System;
using System.Collections.Generic;
using System.IO;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// The recently opened and saved projects, oldest first. They are kept one path a line in
    /// RecentProjects.txt beside Settings.ini.
    /// </summary>
    public static class RecentProjectsManager
    {
        private static List<string> _recentProjects = new List<string>();

        public static List<string> RecentProjects
        {
            get { return _recentProjects; }
        }

        private static string RecentFileName
        {
            get { return Path.Combine(ConfigureUtils.SettingsFolderPath, "RecentProjects.txt"); }
        }

        public static void LoadRecentFile()
        {
            _recentProjects = new List<string>();
            if (File.Exists(RecentFileName))
            {
                _recentProjects.AddRange(File.ReadAllLines(RecentFileName));
            }
        }

        /// <summary>
        /// The path becomes the newest entry; an earlier entry for the same file is dropped.
        /// </summary>
        public static void SaveRecentProject(string filePath)
        {
            LoadRecentFile();
            _recentProjects.RemoveAll(path => string.Equals(path, filePath, StringComparison.OrdinalIgnoreCase));
            _recentProjects.Add(filePath);
            File.WriteAllLines(RecentFileName, _recentProjects);
        }
    }
}
