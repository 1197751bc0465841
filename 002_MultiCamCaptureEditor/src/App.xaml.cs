/*
 * Starts the application: it picks the UI string resources from a stored language ID or the
 * current culture, allows only one running instance, and then chains dialogs through their Closing
 * events. On first launch an EULA dialog comes first; accepting it leads to the trial dialog, and
 * a trial dialog that closes with time left opens the main window. The startup arguments are kept
 * so that command-line options can be applied when the main window is finally built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using TrialInfo;

using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Controls.Settings;
using Microsoft.Win32;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Calling win dll to show an already opened window at front.
        [DllImport("User32.dll")]  
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);  
        /// <summary>
        /// Process name that GetProcessCount looks up to detect another running instance.
        /// </summary>
        public static string ProcessName = "Cyrofen MultiCam Capture X";
        public static string ApplicationRegKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Cyrofen\Cyrofen MultiCam Capture";

        [DllImport("user32.dll")]
        public static extern void SetForegroundWindow(IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Kept from OnStartup because initMainWindow runs later from an event handler and still
        /// needs the command-line Args.
        /// </summary>
        private StartupEventArgs startupE;

        /// <summary>
        /// Application load function.
        /// <param name="StartupEventArgs"> Start up argvs</param>
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            startupE = e;

            // If the key exists, its LanguageID value is read as a numeric culture ID; otherwise
            // the thread's current culture decides the string resources.
            RegistryKey AppKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Cyrofen\Cyrofen MultiCam Capture");
            if (AppKey == null)
            {
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                GetSystemLanguage(culture.Name);
            }
            else
            {
                // For example, a stored ID that maps to culture "fr-FR" gives the name "fr-FR",
                // and GetSystemLanguage then uses its first two letters.
                int nLangID = Convert.ToInt32(AppKey.GetValue("LanguageID").ToString());
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(nLangID, false);
                GetSystemLanguage(culture.Name);
            }

            Trace.WriteLine("MCCE:start app");
            //single process check
            if (GetProcessCount(ProcessName) > 1)
            {
                // The count includes this process, so a value above one means another instance
                // already runs, and GetProcessCount has brought its window forward.
                Current.Shutdown();
                return;
            }

            // Initialize IPP 
            PurchaseItem.InitializeIPP();

            Trace.WriteLine("MCCE:Start EULA");
            // initialize EULA window
            if (ConfigureUtils.IsFirstLanunchForEULA() == true)
            {
                Trace.WriteLine("MCCE:show EULA");
                EULADialog eulaWnd = new EULADialog();
                this.MainWindow = eulaWnd;
                eulaWnd.Closing += new System.ComponentModel.CancelEventHandler(EULA_Closing);
                eulaWnd.Show();
                // Created now so that initTrialWindow, reached later from EULA_Closing, has a
                // dialog to show.
                trialDialog = new TrialDialog();
            }
            else
            {
                trialDialog = new TrialDialog();
                initTrialWindow();
            }
        }
        /// <summary>
        /// Shared by both startup branches; it must be constructed before initTrialWindow runs.
        /// </summary>
        private TrialDialog trialDialog;
        private void initTrialWindow()
        {
            Trace.WriteLine("MCCE:Start Trial");
            // initialize Trial window
            if (ConfigureUtils.IsFirstLanunchForTrial() == true)
            {
                // Registration and the first-launch flag happen only once; every later launch just
                // reads the remaining trial time.
                TrialManager.registerUser(false);
                ConfigureUtils.SetFirstLanunchValueForTrial();
            }

            int num_time = TrialManager.GetTrialTime();
            Trace.WriteLine("MCCE:show Trial");

            // Making the trial dialog the MainWindow replaces the EULA window, or no window, in
            // that role.
            this.MainWindow = trialDialog;
            trialDialog.SetTrialTime(num_time);
            trialDialog.Closing += new System.ComponentModel.CancelEventHandler(Trial_Closing);
            trialDialog.Show();
            Trace.WriteLine("MCCE:Trial over");
        }
        protected override void OnExit(ExitEventArgs e)
        {
            PurchaseItem.UninitializeIPP();
        }
        private void initMainWindow()
        {
            // The singleton is touched before the arguments are applied and before the main window
            // is built.
            Capture.CaptureManager manager = Capture.CaptureManager.Instance;
            // deal with argvs
            DealArgs(startupE.Args);

            // create the MainWindow
            MainWindow mainwindow = new MainWindow();
            this.MainWindow = mainwindow;
            mainwindow.Show();
        }

        private void Trial_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TrialDialog trialmanager = sender as TrialDialog;
            // The main window opens only when the trial time is positive; with zero or less,
            // closing the dialog opens nothing further.
            if (trialmanager._trialTime > 0)
                initMainWindow();
        }
        private void EULA_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            EULADialog eulaWnd = sender as EULADialog;
            // Nothing follows when the EULA is declined, so no trial or main window is shown.
            if (eulaWnd.accepted == true)
            {
                ConfigureUtils.SetFirstLanunchValueForEULA();

                initTrialWindow();
            }
        }
        /// <summary>
        /// Deal with argvs
        /// <param name="args"> Args</param>
        /// </summary>
        private void DealArgs(string[] args) {
            if (args != null)
            {
                int i = 0;
                for (i = 0; i < args.Count(); i++)
                {
                    if (args[i] == "-debug")
                    {
                        // "-debug" switches the start type to DismissAll, whatever its position
                        // among the arguments.
                        Settings.Instance.StartType = Capture.StartType.DismissAll;
                    }
                    else if (args[i].EndsWith(".mcceproj"))
                    {
                        string proj_name = Capture.CaptureManager.GetProjectSetting().startProject;
                        // A project is set only while startProject is empty, so with args
                        // {"a.mcceproj", "b.mcceproj"} and no prior project, "a.mcceproj" wins.
                        if (proj_name == string.Empty)
                            Capture.CaptureManager.GetProjectSetting().startProject = args[i];
                    }
                }
            }
        }
        private int GetProcessCount(string ProcessName) {
            // The loop below finds the earliest-started process with this name, which is the
            // instance that was already running.
            Process[] processes = Process.GetProcessesByName(ProcessName);
            int len = processes.Length; 
            if (len > 0)
            {
                DateTime time = processes[0].StartTime;
                int i = 0;
                int mark = 0;
                for (i = 0; i < len; i++) {
                    // Compare returns a positive value when the stored time is later, so mark
                    // moves to any process that started earlier.
                    if (DateTime.Compare(time, processes[i].StartTime) > 0)
                    {
                        mark = i;
                        time = processes[i].StartTime;
                    }

                }

                IntPtr h = processes[mark].MainWindowHandle;

                // A minimised window is first passed to ShowWindow before it is brought to the
                // foreground.
                if (IsIconic(h))
                {
                    ShowWindow(h, 4);
                }
                SetForegroundWindow(h);
            }
            return len;
        }

        private void ChangeResourceForSystemLanguage(string newCultrue)
        {
            // Every merged dictionary is gathered, and the last one whose source contains "String"
            // is taken as the current string dictionary.
            List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
            String requestedCulture = String.Empty;
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                //add all resource dictionaries to a list
                dictionaryList.Add(dictionary);
                String name = dictionary.Source.ToString();
                if (name.Contains("String"))
                {
                    requestedCulture = name;
                }
            }
            //find current string dictionary
            ResourceDictionary resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            // The old string dictionary is removed first, so the new one does not sit beside it.
            if (resourceDictionary != null)
            {
                //remove from current resources
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
            }
            //finally find Language
            ResourceDictionary resourceDictionaryUI = null;
            try
            {
                // Building the dictionary loads the given relative XAML path, and a failure lands
                // in the catch below.
                resourceDictionaryUI = new ResourceDictionary() { Source = new Uri(newCultrue, UriKind.RelativeOrAbsolute) };

            }
            catch
            {
                //if a language is not a supported language, just return
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
            // The new dictionary is added only after it loaded without an error.
            if (resourceDictionaryUI != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionaryUI);
            }
        }

        public void GetSystemLanguage(string Lan)
        {
            // Only the two-letter prefix counts, so "de-AT" and "de-DE" both select the German
            // strings; any other prefix keeps the resources already loaded.
            switch (Lan.Substring(0, 2))
            {
                //German Resource 
                case "de": ChangeResourceForSystemLanguage("Resources/String_DE_Resource.xaml"); break;
                //Espanolof Spain Resource
                case "es": ChangeResourceForSystemLanguage("Resources/String_ES_Resource.xaml"); break;
                //Frenth Resource 
                case "fr": ChangeResourceForSystemLanguage("Resources/String_FR_Resource.xaml"); break;
                //Japanese  Resource 
                case "ja": ChangeResourceForSystemLanguage("Resources/String_JP_Resource.xaml"); break;
                //English Window System, and defult Resource 
                default: break;
            }
        }
    }
}
