/*
 * Stores the application's settings as keys in a per-user Settings.ini file through the Win32
 * profile-string functions. It also keeps one first-run flag in the current user's registry, and
 * it copies a decoder DLL to a shared folder and registers it with regsvr32. Every read or write
 * builds the file path through SettingsFileName, which makes sure the folder exists first. Flags
 * are stored as "1"/"0" or as "True"/"False". Numbers are stored as decimal text, and most getters
 * pass a default for a missing key and replace values outside a fixed range. Text that may hold
 * paths or names goes through GetString/SetString, which pass UTF-8 bytes to the byte-array
 * overloads of the native calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace MultiCamCaptureEditor.Controls.Settings
{
    public class ConfigureUtils
    {
        /// <summary>
        /// Section that holds the hardware flags and the movie settings (store location, durations,
        /// audio scrubbing, format and resolution indexes, project name, export path).
        /// </summary>
        private static readonly string SectionStr = "Settings";
        /// <summary>
        /// Public and mutable, and part of both folder paths below, so changing it moves where
        /// settings and decoder copies are read and written.
        /// </summary>
        public static string ApplicationsName = "Cyrofen MultiCam Capture X";
        private static readonly string IsIntelHwSupported = "IsIntelHwSupported";
        private static readonly string IsCudaSupported = "IsCudaSupported";
        /// <summary>
        /// Separate section for the stored Width/Height profile and the performance level.
        /// </summary>
        private static readonly string ProfileStr = "Profile";
        private static readonly string WidthKey = "Width";
        private static readonly string HeightKey = "Height";
        private static readonly string PerformanceKey = "PerformanceLevel";
        private static readonly string LocationKey = "StoreLocation";
        private static readonly string ImageDurationKey = "ImageDuration";
        private static readonly string TransitionDurationKey = "TransitionDuration";
        private static readonly string EnableAudioScrubbingKey = "EnableAudioScrubbing";
        private static readonly string FormatIndexKey = "FormatIndex";
        private static readonly string ResolutionIndexKey = "ResolutionIndex";
        private static readonly string ProjectNameKey = "ProjectName";
        private static readonly string ExportPathKey = "ExportPath";

        /// <summary>
        /// String overload used for flags and numbers, whose text is plain ASCII digits or words.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Same native function as above, but the value is passed as a raw byte array, which
        /// SetString fills with NUL-terminated UTF-8.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Ansi)]
        private static extern long WritePrivateProfileString(string section, string key, byte[] val, string filePath);
        /// <summary>
        /// Byte-array counterpart used only by GetString; both the default and the result buffer
        /// are raw bytes.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string section, string key, byte[] defaultValue, byte[] bytes, int size, string filePath);
        /// <summary>
        /// Registration entry point exported by the decoder DLL, declared here as a public import.
        /// </summary>
        [DllImport("CFHDDecoder.dll", EntryPoint = "DllRegisterServer")]
        public static extern int DllRegisterServer();

        /// <summary>
        /// 获取settings.ini的当前路径
        /// </summary>
        public static string SettingsFolderPath
        {
            // Each read creates the folder if it is missing, so the profile calls always target an
            // existing directory.
            get
            {
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                      + @"\Cyrofen\" + ApplicationsName;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string CommonFolderPath
        {
            get
            {
                // Fixed machine-wide folder under c:\ProgramData, shared by all users;
                // registerCFHDDecoder copies its DLLs here.
                string dir = @"c:\ProgramData\Cyrofen\" + ApplicationsName;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;
            }
        }


        public static string SettingsFileName
        {
            get
            {
                // Recomputed on every access, so the folder check in SettingsFolderPath runs
                // before every profile call.
                return (SettingsFolderPath + @"\Settings.ini");
            }
        }

        /// <summary>
        /// 首次启动的状态位更新为非首次
        /// keywords: BRIVERIASetting
        /// </summary>
        public static void SetFirstLanunchValueForBRIVERIA()
        {
            // After this "0" is written, IsFirstLanunchForBRIVERIA reads "0" instead of its
            // default "1" and returns false.
            WritePrivateProfileString("BRIVERIASetting", "ISLanuch", "0", SettingsFileName);
        }

        /// <summary>
        /// 首次启动的TrialDlg状态位更新为否
        /// </summary>
        public static void SetFirstLanunchValueForTrial()
        {
            // Pairs with IsFirstLanunchForTrial, which treats a missing key as "1" (first launch).
            WritePrivateProfileString("Trial", "ISLanuch", "0", SettingsFileName);
        }

        /// <summary>
        /// 首次启动的EULA状态位更新为否
        /// </summary>
        public static void SetFirstLanunchValueForEULA()
        {
            // Opened writable because a value is set below. If the key does not exist yet, it is
            // created.
            RegistryKey cuSftKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Cyrofen\\Cyrofen MultiCam Capture", true);
            if (cuSftKey == null)
            {
                cuSftKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Cyrofen\\Cyrofen MultiCam Capture", true);
            }
            // Stored as the string "false"; IsFirstLanunchForEULA returns true only for the exact
            // string "true".
            cuSftKey.SetValue("FirstRun", "false");
        }

        /// <summary>
        /// 首次启动的状态位更新为非首次
        /// keywords: CFHD
        /// </summary>
        public static void SetFirstLanunchValueForCFHDDecoder()
        {
            // Pairs with IsFirstLanunchForCFHDDecoder, which defaults a missing key to "1".
            WritePrivateProfileString("CFHD", "ISLanuch", "0", SettingsFileName);
        }

        public static void SetSourceDropValue(bool isChecked)
        {
            // Read back by IsSourceDropChecked, which treats a missing key as "0" (not dropped).
            if (isChecked)
                WritePrivateProfileString("SOURCETRACK", "ISDrop", "1", SettingsFileName);
            else
                WritePrivateProfileString("SOURCETRACK", "ISDrop", "0", SettingsFileName);
        }

        public static void CreatFileName()
        {
            // Writing any key makes the profile function create Settings.ini if it is not there
            // yet.
            WritePrivateProfileString("BRIVERIASetting", "Creat", "0", SettingsFileName);
        }


        /// <summary>
        /// Register the CFHD Decoder with admin authority
        /// </summary>
        ///
        public static bool registerCFHDDecoder()
        {
            // Sources are looked up next to the executable, and copies go to CommonFolderPath.
            string dllPath = AppDomain.CurrentDomain.BaseDirectory + "CFHDDecoder.dll";

            string newDllPath = CommonFolderPath + @"\CFHDDecoder.dll";

            string runtimeDllPath = AppDomain.CurrentDomain.BaseDirectory + "vcruntime140.dll";

            string newRuntimeDllPath = CommonFolderPath + @"\vcruntime140.dll";
            // When the decoder copy already exists, the method returns false at once without
            // running regsvr32. So false covers both "already copied earlier" and "failed".
            // File.Copy sits outside the try, so a missing source file throws to the caller.
            if (!File.Exists(newDllPath))
                File.Copy(dllPath, newDllPath);
            else
                return false;
            // The runtime DLL is copied only if absent and is never removed afterwards.
            if (!File.Exists(newRuntimeDllPath))
                File.Copy(runtimeDllPath, newRuntimeDllPath);
            try
            {
                //Execute command  
                string command = string.Format("/S \"{0}\"", newDllPath);

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = "regsvr32";
                proc.StartInfo.Arguments = command;
                // Role check on the current Windows token; an administrator process runs regsvr32
                // directly, without the elevation verb.
                var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal pricipal = new System.Security.Principal.WindowsPrincipal(identity);
                if (!pricipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
                {
                    // Without administrator rights, the runas verb asks the user for elevation.
                    // The verb takes effect only with UseShellExecute.
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.Verb = "runas";
                }
                // A declined elevation prompt or a failed start throws here; the catch below
                // removes the copy so a later call tries again, and returns false. The exit code
                // of regsvr32 is never read, so true means the decoder was copied, not that it
                // registered.
                proc.Start();
                // Blocks the calling thread until regsvr32 exits.
                proc.WaitForExit();
                proc.Close();
                proc.Dispose();
            }
            catch (Exception)
            {
                // Only the decoder copy is deleted, so the next call passes the File.Exists check
                // and retries. The runtime copy stays.
                File.Delete(newDllPath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ASUS机器当用户手动调整时，保存用户的Mult,Screen,FullScreen,Rect的Left,Top,Width,Height
        /// </summary>
        /// 
        public static void SetWindowRectForBRIVERIA(bool isAppClose, bool ismult = false, bool isInScreenPad = false, bool isFullScreen = false, Rect rect = new Rect())
        {
            // IsMult and IsInScreenPad are written only when the app is closing; on other calls
            // their stored values stay as they were.
            if (isAppClose)
            {
                if (ismult)
                {
                    WritePrivateProfileString("BRIVERIASetting", "IsMult", "1", SettingsFileName);
                }
                else
                {
                    WritePrivateProfileString("BRIVERIASetting", "IsMult", "0", SettingsFileName);
                }

                if (isInScreenPad)
                {
                    WritePrivateProfileString("BRIVERIASetting", "IsInScreenPad", "1", SettingsFileName);
                }
                else
                {
                    WritePrivateProfileString("BRIVERIASetting", "IsInScreenPad", "0", SettingsFileName);
                }
            }
            // In full screen only the flag is written, and the last stored left/top/width/height
            // are kept for a later windowed restore.
            if (isFullScreen)
            {
                WritePrivateProfileString("BRIVERIASetting", "IsFullScreen", "1", SettingsFileName);
            }
            else
            {
                // The rectangle is saved as four separate keys in the same section, each as the
                // ToString text of its double.
                string left = rect.Left.ToString();
                string top = rect.Top.ToString();
                string width = rect.Width.ToString();
                string height = rect.Height.ToString();
                WritePrivateProfileString("BRIVERIASetting", "IsFullScreen", "0", SettingsFileName);
                WritePrivateProfileString("BRIVERIASetting", "left", left, SettingsFileName);
                WritePrivateProfileString("BRIVERIASetting", "top", top, SettingsFileName);
                WritePrivateProfileString("BRIVERIASetting", "width", width, SettingsFileName);
                WritePrivateProfileString("BRIVERIASetting", "height", height, SettingsFileName);
            }
        }

        public static void GetWindowRectForBRIVERIA(ref bool ismult, ref bool isInScreenPad, ref bool isFullScreen, ref Rect rect)
        {
            StringBuilder temp = new StringBuilder(1024);
            // A size of 6 lets at most 5 characters come back, enough for "0" or "1" here.
            GetPrivateProfileString("BRIVERIASetting", "IsMult", "0", temp, 6, SettingsFileName);

            if (temp.ToString().Equals("1"))
            {
                ismult = true;
            }
            else
            {
                ismult = false;
            }

            StringBuilder temp1 = new StringBuilder(1024);
            GetPrivateProfileString("BRIVERIASetting", "IsInScreenPad", "0", temp1, 6, SettingsFileName);

            if (temp1.ToString().Equals("1"))
            {
                isInScreenPad = true;
            }
            else
            {
                isInScreenPad = false;
            }

            StringBuilder temp2 = new StringBuilder(1024);
            // A missing IsFullScreen key defaults to "1", so a fresh file restores in full screen
            // with an empty rectangle.
            GetPrivateProfileString("BRIVERIASetting", "IsFullScreen", "1", temp2, 6, SettingsFileName);

            if (temp2.ToString().Equals("1"))
            {
                isFullScreen = true;
                rect = new Rect(0, 0, 0, 0);
            }
            else
            {
                isFullScreen = false;
                StringBuilder temp3 = new StringBuilder(1024);
                // The same 6-character size applies to each coordinate, so longer stored text
                // comes back cut short. For example, a stored "1366.25" reads back as "1366." and
                // parses as 1366.
                GetPrivateProfileString("BRIVERIASetting", "left", "0", temp3, 6, SettingsFileName);

                StringBuilder temp4 = new StringBuilder(1024);
                GetPrivateProfileString("BRIVERIASetting", "top", "0", temp4, 6, SettingsFileName);

                StringBuilder temp5 = new StringBuilder(1024);
                GetPrivateProfileString("BRIVERIASetting", "width", "0", temp5, 6, SettingsFileName);

                StringBuilder temp6 = new StringBuilder(1024);
                GetPrivateProfileString("BRIVERIASetting", "height", "0", temp6, 6, SettingsFileName);

                // Each part goes through String2Double with default 0, so a missing or unparseable
                // value becomes 0. A file with only IsFullScreen=0 gives Rect(0,0,0,0).
                rect = new Rect(String2Double(temp3.ToString(), 0), String2Double(temp4.ToString(), 0), String2Double(temp5.ToString(), 0), String2Double(temp6.ToString(), 0));
            }
        }
        /// <summary>
        /// 用户拖动音量条时，写入当前音频设置值,Key值注意Source ID
        /// keywords: videoID audioID volume
        /// </summary>


        public static void SetSourceVolume(string videoID, string audioID, int volume)
        {
            // The video ID is the section and the audio ID is the key, so each video/audio pair
            // has its own entry, grouped under one section per video source.
            WritePrivateProfileString(videoID, audioID, volume.ToString(), SettingsFileName);
        }

        /// <summary>
        /// 程序启动时，会读取上次保存的音量值，读取成功返回true,否则返回false
        /// keywords: videoID audioID volume
        /// </summary>
        public static bool GetSourceVolume(string videoID, string audioID, ref int volume)
        {
            StringBuilder temp = new StringBuilder(1024);
            // "1000" is the missing-key default and doubles as the "not found" sentinel. A stored
            // volume of exactly 1000 also returns false and leaves volume unchanged.
            GetPrivateProfileString(videoID, audioID, "1000", temp, 1024, SettingsFileName);
            string storedVolume = temp.ToString();
            if (storedVolume.Equals("1000"))
                return false;
            else
            {
                // Convert.ToInt32 throws on non-numeric text rather than returning false.
                volume = Convert.ToInt32(storedVolume);
                return true;
            }
        }

        public static bool GetHardWareStatus(ref bool intelHw, ref bool cuda)
        {
            StringBuilder temp = new StringBuilder(1024);
            // The default is false.ToString(), i.e. "False". Convert.ToBoolean accepts
            // "True"/"False" in any letter case and throws on other text.
            GetPrivateProfileString(SectionStr, IsIntelHwSupported, false.ToString(), temp, 1024, SettingsFileName);
            intelHw = Convert.ToBoolean(temp.ToString());

            // The same buffer is reused for the second key.
            GetPrivateProfileString(SectionStr, IsCudaSupported, false.ToString(), temp, 1024, SettingsFileName);
            cuda = Convert.ToBoolean(temp.ToString());

            // Always returns true; a bad stored value ends in an exception from Convert.ToBoolean
            // instead.
            return true;
        }

        public static bool SetHardWareStatus(bool intelHw, bool cuda)
        {
            // Written as "True"/"False", the form GetHardWareStatus parses.
            WritePrivateProfileString(SectionStr, IsIntelHwSupported, intelHw.ToString(), SettingsFileName);
            WritePrivateProfileString(SectionStr, IsCudaSupported, cuda.ToString(), SettingsFileName);

            return true;
        }

        public static int GetPerformanceLevel()
        {
            StringBuilder temp = new StringBuilder(1024);
            // Default level is 2 when the key is absent. There is no range check, and non-numeric
            // text throws.
            GetPrivateProfileString(ProfileStr, PerformanceKey, "2", temp, 1024, SettingsFileName);
            return Convert.ToInt32(temp.ToString());
        }

        public static void SetPerformanceLevel(int level)
        {
            WritePrivateProfileString(ProfileStr, PerformanceKey, level.ToString(), SettingsFileName);
        }

        public static bool GetProfile(ref int width, ref int height)
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(ProfileStr, WidthKey, 0.ToString(), temp, 1024, SettingsFileName);

            // Width is checked first. A missing, non-numeric or non-positive width returns false
            // before height is read, so height keeps its incoming value. For example, Width=0
            // gives false with width 0.
            if (!Int32.TryParse(temp.ToString(), out width) || width <= 0)
                return false;

            GetPrivateProfileString(ProfileStr, HeightKey, 0.ToString(), temp, 1024, SettingsFileName);
            // Height gets the same check. Only when both are positive does the caller get true.
            if (!Int32.TryParse(temp.ToString(), out height) || height <= 0)
                return false;
            return true;
        }

        public static void SetProfile(int width, int height)
        {
            // No validation on write; GetProfile rejects non-positive values when reading them
            // back.
            WritePrivateProfileString(ProfileStr, WidthKey, width.ToString(), SettingsFileName);
            WritePrivateProfileString(ProfileStr, HeightKey, height.ToString(), SettingsFileName);
        }

        /// <summary>
        /// 判断是否为首次启动,得到的ISLanuch值为0，表示已经不是首次启动，ISLanuch值为1，表示首次启动
        /// keywords: BRIVERIASetting
        /// </summary>

        public static bool IsFirstLanunchForBRIVERIA()
        {
            StringBuilder temp = new StringBuilder(1024);
            // A missing key defaults to "1", so first-launch state ends only when
            // SetFirstLanunchValueForBRIVERIA writes "0".
            GetPrivateProfileString("BRIVERIASetting", "ISLanuch", "1", temp, 6, SettingsFileName);

            if (temp.ToString().Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 源轨是否被Drop
        /// </summary>
        /// <returns>true:源轨被Drop</returns>
        public static bool IsSourceDropChecked()
        {
            StringBuilder temp = new StringBuilder(1024);
            // Missing key defaults to "0", so a fresh file reports not dropped.
            GetPrivateProfileString("SOURCETRACK", "ISDrop", "0", temp, 6, SettingsFileName);

            if (temp.ToString().Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        ///  判断是否为首次启动，得到的ISLanuch值为0，表示已经不是首次启动，ISLanuch值为1，表示首次启动
        /// </summary>
        /// <returns>true:First Lanunch</returns>
        public static bool IsFirstLanunchForTrial()
        {
            StringBuilder temp = new StringBuilder(1024);
            // Same scheme as the BRIVERIASetting flag, in its own section. The default "1" holds
            // until SetFirstLanunchValueForTrial writes "0".
            GetPrivateProfileString("Trial", "ISLanuch", "1", temp, 6, SettingsFileName);

            if (temp.ToString().Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        ///  判断是否为首次启动，注册表中FirstRun值为true表示首次启动
        /// </summary>
        /// <returns>true:First Lanunch</returns>
        public static bool IsFirstLanunchForEULA()
        {
            // Opened read-only for the check. When the key is absent it is created with
            // FirstRun="true", so the first call on a fresh user profile returns true.
            RegistryKey cuSftKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Cyrofen\\Cyrofen MultiCam Capture");
            if (cuSftKey == null)
            {
                cuSftKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Cyrofen\\Cyrofen MultiCam Capture", true);
                cuSftKey.SetValue("FirstRun", "true");
            }
            //在注册表中查找
            if (cuSftKey.GetValue("FirstRun") != null)
            {
                // Compared as the exact string "true". The "false" written by
                // SetFirstLanunchValueForEULA, or any other text, gives false, and so does a
                // missing value.
                return cuSftKey.GetValue("FirstRun").ToString() == "true";//返回一个bool值
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 判断是否为首次启动,得到的ISLanuch值为0，表示已经不是首次启动，ISLanuch值为1，表示首次启动
        /// </summary>
        /// <returns>true:First Lanunch</returns>
        public static bool IsFirstLanunchForCFHDDecoder()
        {
            StringBuilder temp = new StringBuilder(1024);
            // Missing key defaults to "1" (first launch) until SetFirstLanunchValueForCFHDDecoder
            // writes "0".
            GetPrivateProfileString("CFHD", "ISLanuch", "1", temp, 6, SettingsFileName);

            if (temp.ToString().Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Convert a string to double
        /// </summary>
        /// <param name="value">the source string</param>
        ///  <param name="defaultValue">When the value cannot be converted,return this defaultValue double</param>
        /// <returns> the double value</returns>
        public static double String2Double(string value, double defaultValue)
        {
            double dst = 0;
            // Parsed with en-US rules and NumberStyles.Float: whitespace, a sign, a '.' decimal
            // point and an exponent are allowed, thousands separators are not. "1.28e3" gives
            // 1280, while "1,280" or an empty string gives defaultValue.
            if (Double.TryParse(value, NumberStyles.Float, new CultureInfo("en-US"), out dst))
                return dst;
            else
                return defaultValue;
        }

        /// <summary>
        /// Get the store location of the final movie.
        /// </summary>
        /// <returns>
        /// path string
        /// </returns>
        public static string GetStoreLocation()
        {
            // Falls back to the user's My Videos folder when no location has been stored.
            return GetString(SectionStr, LocationKey, Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
        }

        /// <summary>
        /// Set the store location of the final movie.
        /// </summary>
        /// <param name="location">the store location</param>
        public static void SetStoreLocation(string location)
        {
            // Goes through SetString so non-ASCII characters in the path are stored as UTF-8
            // bytes.
            SetString(SectionStr, LocationKey, location);
        }

        /// <summary>
        /// Get the image duration of the final movie.
        /// </summary>
        /// <returns>
        /// image duration
        /// </returns>
        public static int GetImageDuration()
        {
            StringBuilder temp = new StringBuilder(1024);
            // Default 8 when missing. A stored value outside 1..90 is replaced by 8 on read, e.g.
            // 120 becomes 8. Non-numeric text throws from Convert.ToInt32.
            GetPrivateProfileString(SectionStr, ImageDurationKey, "8", temp, 1024, SettingsFileName);
            int nResult = Convert.ToInt32(temp.ToString());
            if (nResult < 1 || nResult > 90)
            {
                nResult = 8;
            }
            return nResult;
        }

        /// <summary>
        /// Set the image duration of the final movie.
        /// </summary>
        /// <param name="level">the image duration</param>
        public static void SetImageDuration(int level)
        {
            // The setter does not clamp; range checks happen only in GetImageDuration.
            WritePrivateProfileString(SectionStr, ImageDurationKey, level.ToString(), SettingsFileName);
        }

        /// <summary>
        /// Get the transition duration of the final movie.
        /// </summary>
        /// <returns>
        /// transition duration
        /// </returns>
        public static int GetTranDuration()
        {
            StringBuilder temp = new StringBuilder(1024);
            // Default 2. Values outside 1..5 read back as 2, e.g. a stored 0 or 7 gives 2.
            GetPrivateProfileString(SectionStr, TransitionDurationKey, "2", temp, 1024, SettingsFileName);
            int nResult = Convert.ToInt32(temp.ToString());
            if (nResult < 1 || nResult > 5)
            {
                nResult = 2;
            }
            return nResult;
        }

        /// <summary>
        /// Set the Transition duration of the final movie.
        /// </summary>
        /// <param name="level">the transition duration</param>
        public static void SetTranDuration(int level)
        {
            // Stored unchecked; GetTranDuration applies the 1..5 range.
            WritePrivateProfileString(SectionStr, TransitionDurationKey, level.ToString(), SettingsFileName);
        }

        /// <summary>
        /// Get the Enable AudioScrubbing or not.
        /// </summary>
        /// <returns>
        /// true or false
        /// </returns>
        public static bool GetEnableAudioScrubbing()
        {
            StringBuilder temp = new StringBuilder(1024);
            // Default "false". SetEnableAudioScrubbing writes "True"/"False", which
            // Convert.ToBoolean accepts regardless of case.
            GetPrivateProfileString(SectionStr, EnableAudioScrubbingKey, "false", temp, 1024, SettingsFileName);
            bool bResult = Convert.ToBoolean(temp.ToString());
            return bResult;
        }

        /// <summary>
        /// Set the AudioScrubbing of the final movie.
        /// </summary>
        /// <param name="bEnable">Enable AudioScrubbing or not</param>
        public static void SetEnableAudioScrubbing(bool bEnable)
        {
            WritePrivateProfileString(SectionStr, EnableAudioScrubbingKey, bEnable.ToString(), SettingsFileName);
        }

        /// <summary>
        /// Get the format index of the final movie.
        /// </summary>
        /// <returns>
        /// index
        /// </returns>
        public static int GetFormatIndex()
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(SectionStr, FormatIndexKey, "0", temp, 1024, SettingsFileName);
            // Default 0. Only 0..3 are kept, e.g. a stored 4 or -1 reads back as 0.
            int nResult = Convert.ToInt32(temp.ToString());
            if (nResult < 0 || nResult > 3)
            {
                nResult = 0;
            }
            return nResult;
        }

        /// <summary>
        /// Set the Format Index of the final movie.
        /// </summary>
        /// <param name="index">the index</param>
        public static void SetFormatIndex(int index)
        {
            // No range check here; GetFormatIndex maps anything outside 0..3 to 0.
            WritePrivateProfileString(SectionStr, FormatIndexKey, index.ToString(), SettingsFileName);
        }

        /// <summary>
        /// Get the Resolution index of the final movie.
        /// </summary>
        /// <returns>
        /// index
        /// </returns>
        public static int GetresolutionIndex()
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(SectionStr, ResolutionIndexKey, "0", temp, 1024, SettingsFileName);
            // Same 0..3 range and fallback to 0 as the format index.
            int nResult = Convert.ToInt32(temp.ToString());
            if (nResult < 0 || nResult > 3)
            {
                nResult = 0;
            }
            return nResult;
        }

        /// <summary>
        /// Set the Resolution Index of the final movie.
        /// </summary>
        /// <param name="index">the index</param>
        public static void SetresolutionIndex(int index)
        {
            // Stored as given; GetresolutionIndex limits it on read.
            WritePrivateProfileString(SectionStr, ResolutionIndexKey, index.ToString(), SettingsFileName);
        }

        /// <summary>
        /// Get the project name of the final movie.
        /// </summary>
        /// <returns>
        /// project name
        /// </returns>
        public static string GetProjectName()
        {
            // The default when no name is stored is the My Videos folder path, the same fallback
            // as the two path getters.
            return GetString(SectionStr, ProjectNameKey, Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
        }

        /// <summary>
        /// Set the project Name of the final movie.
        /// </summary>
        /// <param name="name">the project name</param>
        public static void SetProjectName(string name)
        {
            // Stored through SetString as UTF-8.
            SetString(SectionStr, ProjectNameKey, name);
        }

        /// <summary>
        /// Get the export path of the final movie.
        /// </summary>
        /// <returns>
        /// path string
        /// </returns>
        public static string GetExportPath()
        {
            // Falls back to the My Videos folder when no export path is stored.
            return GetString(SectionStr, ExportPathKey, Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
        }

        /// <summary>
        /// Set the export path of the final movie.
        /// </summary>
        /// <param name="location">the export path</param>
        public static void SetExportPath(string location)
        {
            // Stored through SetString as UTF-8.
            SetString(SectionStr, ExportPathKey, location);
        }

        #region Private Methods

        /// <summary>
        /// Get the string value of key
        /// </summary>
        /// <param name="section">file section</param>
        /// <param name="key">file key</param>
        /// <param name="defaultValue">default value</param>
        /// <returns>the value of key</returns>
        private static string GetString(string section, string key, string defaultValue)
        {
            // The buffer starts zero-filled and holds 1024 bytes, so a longer value comes back
            // truncated.
            byte[] temp = new byte[1024];
            // The default is passed as NUL-terminated UTF-8 bytes, because a byte array carries no
            // terminator of its own.
            GetPrivateProfileString(section, key, System.Text.Encoding.UTF8.GetBytes(defaultValue + "\0"),
                temp, 1024, ConfigureUtils.SettingsFileName);
            // The whole buffer is decoded and the unused zero tail is trimmed. A stored
            // "D:\Videos" fills the first 9 bytes, and the trim leaves just that path.
            string nResult = System.Text.Encoding.UTF8.GetString(temp);
            return nResult.TrimEnd('\0');
        }

        /// <summary>
        /// Set the value of the key
        /// </summary>
        /// <param name="section">file section</param>
        /// <param name="key">file key</param>
        /// <param name="value">value</param>
        private static void SetString(string section, string key, string value)
        {
            // The explicit "\0" ends the value for the native call, which reads a C-style string
            // from the byte array.
            byte[] temp = System.Text.Encoding.UTF8.GetBytes(value + "\0");
            WritePrivateProfileString(section, key, temp, ConfigureUtils.SettingsFileName);
        }



        #endregion
    }
}
