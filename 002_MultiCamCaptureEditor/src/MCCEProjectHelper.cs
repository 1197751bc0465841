/*
 * Converts project values to and from the text kept in project XML files, and saves or opens a
 * whole project. The number helpers use the en-US culture so a stored number reads back the same
 * under any locale. Each String2 parser returns a caller-given default instead of throwing. The
 * enum helpers map values to fixed tokens and back, so each pair must keep the same tokens.
 * OpenMCCEProject records the project's folder in PROJECT_FOLDER before loading, and
 * GetSmartLinkPath then uses that folder to find media files that are no longer at their stored
 * path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using static MultiCamCaptureEditor.Clip;

namespace MultiCamCaptureEditor
{
    class MCCEProjectHelper
    {
        /// <summary>
        /// Folder of the last opened project file, ending in a backslash so a file name can be
        /// appended directly. It is null until OpenMCCEProject has run, and it is shared by all
        /// callers.
        /// </summary>
        private static string PROJECT_FOLDER;

        /// <summary>
        /// Formats a millisecond time as hh:mm:ss.ff, where ff is the frame index within the
        /// second; frameLenth is one frame's length in seconds. Example: 3723500 with 0.04 gives
        /// 3723 s, so 1 h 2 min 3 s, and 500 / 40 = 12.5 truncates to frame 12, giving
        /// "01:02:03.12". D2 is only a minimum width, so 100 hours prints three digits.
        /// </summary>
        public static string UlongToString(ulong time, double frameLenth)
        {
            ulong hour = (time / 1000) / 3600;
            ulong minute = ((time / 1000) % 3600) / 60;
            ulong second = ((time / 1000) % 60);
            int frameNumber = (int)((time % 1000) / (frameLenth * 1000));
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}", hour, minute, second, frameNumber);
        }

        /// <summary>
        /// Splits the time the same way as UlongToString, then counts frames from zero. Example:
        /// 3723500 at 25 fps is 3723 s × 25 = 93075, plus frame 12, giving 93087.
        /// </summary>
        public static int TimeToFrames(ulong time, double fps)
        {
            double frameLen = 1 / fps;
            ulong hour = (time / 1000) / 3600;
            ulong minute = ((time / 1000) % 3600) / 60;
            ulong second = ((time / 1000) % 60);
            int frameNumber = (int)((time % 1000) / (frameLen * 1000));

            return (int)(((hour * 3600) + (minute * 60) + second) * fps + frameNumber);
        }

        /// <summary>
        /// Writes with the en-US culture so decimals always use a period and parse back through
        /// String2Double on any machine.
        /// </summary>
        public static string Double2String(double value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string Int2String(int value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string Ulong2String(ulong value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// NumberStyles.Float allows surrounding whitespace, a sign, a decimal point and an
        /// exponent, but no thousands separators. Null, empty or malformed text returns
        /// defaultValue.
        /// </summary>
        public static double String2Double(string value, double defaultValue = 0)
        {
            double valueResult = 0.0;
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out valueResult))
            {
                return valueResult;
            }

            return defaultValue;
        }

        /// <summary>
        /// NumberStyles.Number also accepts thousands separators, so "1,234" gives 1234. A missing
        /// attribute arrives as an empty string and yields defaultValue.
        /// </summary>
        public static int String2Int(string value, int defaultValue)
        {
            int valueResult = 0;
            if (int.TryParse(value, System.Globalization.NumberStyles.Number, new System.Globalization.CultureInfo("en-US"), out valueResult))
            {
                return valueResult;
            }

            return defaultValue;
        }

        public static uint String2UInt(string value, uint defaultValue)
        {
            uint valueResult = 0;
            if (uint.TryParse(value, System.Globalization.NumberStyles.Number, new System.Globalization.CultureInfo("en-US"), out valueResult))
            {
                return valueResult;
            }

            return defaultValue;
        }

        public static ulong String2Ulong(string value, ulong defaultValue)
        {
            ulong valueResult = 0;
            if (ulong.TryParse(value, System.Globalization.NumberStyles.Number, new System.Globalization.CultureInfo("en-US"), out valueResult))
            {
                return valueResult;
            }

            return defaultValue;
        }

        /// <summary>
        /// Accepts "True" or "False" in any letter case, as bool.ToString writes them. "1" and "0"
        /// fall back to defaultValue.
        /// </summary>
        public static bool String2Bool(string value, bool defaultValue)
        {
            bool valueResult = false;
            if (bool.TryParse(value, out valueResult))
            {
                return valueResult;
            }

            return defaultValue;
        }

        /// <summary>
        /// Any other value is written as an empty string, which String2SyncType reads back as
        /// ANALYSE_AUDIO.
        /// </summary>
        public static string SyncType2String(Helper.SyncType type)
        {
            if (type == Helper.SyncType.ANALYSE_AUDIO)
            {
                return "Audio";
            }
            else if (type == Helper.SyncType.BY_MARKER)
            {
                return "MARKER";
            }
            else if (type == Helper.SyncType.BY_DATE)
            {
                return "ShootingDate";
            }

            return string.Empty;
        }

        public static Helper.SyncType String2SyncType(string type)
        {
            if (type == "Audio")
            {
                return Helper.SyncType.ANALYSE_AUDIO;
            }
            else if (type == "MARKER")
            {
                return Helper.SyncType.BY_MARKER;
            }
            else if (type == "ShootingDate")
            {
                return Helper.SyncType.BY_DATE;
            }

            return Helper.SyncType.ANALYSE_AUDIO;
        }

        /// <summary>
        /// The Transition token is the literal "Transation", and String2ClipType matches that same
        /// literal, so the two must change together. An unlisted type is written as an empty
        /// string.
        /// </summary>
        public static string ClipType2String(ClipType type)
        {
            if (type == ClipType.Video)
            {
                return "Video";
            }
            else if (type == ClipType.Transition)
            {
                return "Transation";
            }
            else if (type == ClipType.Title)
            {
                return "Title";
            }
            else if (type == ClipType.ScreenCapture)
            {
                return "ScreenCapture";
            }
            else if (type == ClipType.Picture)
            {
                return "Picture";
            }
            else if (type == ClipType.Color)
            {
                return "Color";
            }
            else if (type == ClipType.Camera)
            {
                return "Camera";
            }
            else if (type == ClipType.Audio)
            {
                return "Audio";
            }
            else if (type == ClipType.Keystroke)
            {
                return "Keystroke";
            }

            return string.Empty;
        }

        /// <summary>
        /// Exact, case-sensitive match. Unmatched text, including an empty Type attribute, gives
        /// ClipType.Unknown.
        /// </summary>
        public static ClipType String2ClipType(string type)
        {
            if (type == "Video")
            {
                return ClipType.Video;
            }
            else if (type == "Transation")
            {
                return ClipType.Transition;
            }
            else if (type == "Title")
            {
                return ClipType.Title;
            }
            else if (type == "ScreenCapture")
            {
                return ClipType.ScreenCapture;
            }
            else if (type == "Picture")
            {
                return ClipType.Picture;
            }
            else if (type == "Color")
            {
                return ClipType.Color;
            }
            else if (type == "Camera")
            {
                return ClipType.Camera;
            }
            else if (type == "Audio")
            {
                return ClipType.Audio;
            }
            else if (type == "Keystroke")
            {
                return ClipType.Keystroke;
            }

            return ClipType.Unknown;
        }

        /// <summary>
        /// Track names carry a suffix after this prefix, as in the default "Video_Track_1". Audio
        /// and Microphone share one prefix, so a Microphone track reads back as Audio.
        /// </summary>
        public static string TrackType2String(Track.TrackType type)
        {
            if (type == Track.TrackType.Audio || type == Track.TrackType.Microphone)
            {
                return "Audio_Track_";
            }
            else if (type == Track.TrackType.Camera)
            {
                return "Camera_Track_";
            }
            else if (type == Track.TrackType.MultiCam)
            {
                return "MultiCam_Track";
            }
            else if (type == Track.TrackType.Picture)
            {
                return "Picture_Track_";
            }
            else if (type == Track.TrackType.PIP)
            {
                return "PIP_Track_";
            }
            else if (type == Track.TrackType.ScreenCapture)
            {
                return "ScreenCapture_Track_";
            }
            else if (type == Track.TrackType.Title)
            {
                return "Title_Track_";
            }
            else if (type == Track.TrackType.Video)
            {
                return "Video_Track_";
            }
            else if (type == Track.TrackType.Keystroke)
            {
                return "Keystroke_Track_";
            }

            return string.Empty;
        }

        /// <summary>
        /// Finds the type by substring search, so "Camera_Track_2" gives Camera. The first prefix
        /// found wins, and no match gives Unknown. type must not be null.
        /// </summary>
        public static Track.TrackType String2TrackType(string type)
        {
            if (type.Contains("Audio_Track_"))
            {
                return Track.TrackType.Audio;
            }
            else if (type.Contains("Camera_Track_"))
            {
                return Track.TrackType.Camera;
            }
            else if (type.Contains("MultiCam_Track"))
            {
                return Track.TrackType.MultiCam;
            }
            else if (type.Contains("Picture_Track_"))
            {
                return Track.TrackType.Picture;
            }
            else if (type.Contains("PIP_Track_"))
            {
                return Track.TrackType.PIP;
            }
            else if (type.Contains("ScreenCapture_Track_"))
            {
                return Track.TrackType.ScreenCapture;
            }
            else if (type.Contains("Title_Track_"))
            {
                return Track.TrackType.Title;
            }
            else if (type.Contains("Video_Track_"))
            {
                return Track.TrackType.Video;
            }
            else if (type.Contains("Keystroke_Track_"))
            {
                return Track.TrackType.Keystroke;
            }

            return Track.TrackType.Unknown;
        }

        /// <summary>
        /// Uses the stored path if that file exists. Otherwise it looks for the file name after the
        /// last backslash in PROJECT_FOLDER. Example: a missing C:\old\cam1.mp4 with a project
        /// opened from D:\proj\ is tried as D:\proj\cam1.mp4. If neither file exists, it returns
        /// false with output empty.
        /// </summary>
        public static bool GetSmartLinkPath(string input, ref string output)
        {
            output = string.Empty;

            if (File.Exists(input))
            {
                output = input;
                return true;
            }

            // With no backslash, index is 0 and the whole input is taken as the name. A null
            // PROJECT_FOLDER leaves the bare name, which is then looked for relative to the
            // current directory.
            int index = input.LastIndexOf('\\') + 1;
            string path2 = input.Substring(index);
            path2 = PROJECT_FOLDER + path2;

            if (File.Exists(path2))
            {
                output = path2;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Serialises through MCCEProjectDoc and writes the result as UTF-16, replacing any
        /// existing file. XML, I/O and access-denied errors return false; other exceptions
        /// propagate.
        /// </summary>
        public static bool ExportMCCEProject(Document document, string filePath, bool markCameraAsVideo = false)
        {
            if (document == null)
            {
                return false;
            }

            var m_doc = new System.Xml.XmlDocument();
            var mccedoc = new MCCEProjectDoc(markCameraAsVideo);
            if (!mccedoc.Save(document, ref m_doc))
            {
                return false;
            }

            try
            {
                using (TextWriter tw = new StreamWriter(filePath, false, System.Text.Encoding.Unicode))
                {
                    m_doc.Save(tw);
                }
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the new DocumentManager id, or -1 on a handled failure. The steps run in this
        /// order: open the reader, record the folder, parse the XML, read it into MCCEProjectDoc,
        /// then create and fill an empty document.
        /// </summary>
        public static int OpenMCCEProject(string filePath)
        {
            System.Xml.XmlReader reader;

            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings
            {
                Async = false
            };

            try
            {
                reader = System.Xml.XmlReader.Create(filePath, settings);
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return -1;
            }

            // Recorded before the project is read so that GetSmartLinkPath, used by the clip Load
            // methods, can search next to this file. Only backslash separators are recognised.
            int index = filePath.LastIndexOf('\\') + 1;
            PROJECT_FOLDER = filePath.Substring(0, index);

            var m_doc = new System.Xml.XmlDocument();
            m_doc.PreserveWhitespace = true;
            try
            {
                m_doc.Load(reader);
            }
            catch (System.Xml.XmlException)
            {
                reader.Close();
                return -1;
            }

            var mccedoc = new MCCEProjectDoc(false);
            if (!mccedoc.Load(m_doc))
            {
                reader.Close();
                return -1;
            }

            int docID = DocumentManager.CreateEmptyDocument(0, false);
            var document = DocumentManager.GetDocument(docID);

            if (!mccedoc.UpdateToDocument(document))
            {
                docID = -1;
            }

            reader.Close();
            return docID;
        }
    }
}
