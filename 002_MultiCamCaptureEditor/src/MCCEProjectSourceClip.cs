/*
 * Reads and writes one source-track media clip as a Clip element. Times are kept as the raw
 * attribute strings, ids go through the en-US helpers, and Rotate is stored only for Video,
 * Picture and Title clips.
 */
using System.Xml;

namespace MultiCamCaptureEditor
{
    internal class MCCEProjectSourceClip : MCCEProjectClip
    {
        public MCCEProjectSourceClip()
        {
        }

        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement clip = doc.CreateElement("Clip");
            clip.SetAttribute("Type", MCCEProjectHelper.ClipType2String(clipType));
            clip.SetAttribute("ClipId", MCCEProjectHelper.Ulong2String(ClipId));
            clip.SetAttribute("BeginTime", BeginTime);
            clip.SetAttribute("MarkInTime", MarkInTime);
            clip.SetAttribute("Duration", Duration);
            clip.SetAttribute("SourcePath", SourcePath);
            clip.SetAttribute("AudioSyncId", MCCEProjectHelper.Ulong2String(AudioSyncId));
            if (clipType == Clip.ClipType.Video || clipType == Clip.ClipType.Picture || clipType == Clip.ClipType.Title)
            {
                clip.SetAttribute("Rotate", MCCEProjectHelper.Int2String(Rotate));
            }
            parent.AppendChild(clip);

            return true;
        }

        /// <summary>
        /// Returns false for a non-Clip element, or when the media file is neither at its stored
        /// path nor in the project folder. The missing-file case also raises the global
        /// IsFileNotFound flag, and MCCEProjectSourceTrack.Load then drops the clip.
        /// </summary>
        public bool Load(XmlElement ele)
        {
            if (ele.Name != "Clip")
            {
                return false;
            }

            string type = ele.GetAttribute("Type");
            clipType = MCCEProjectHelper.String2ClipType(type);
            ClipId = MCCEProjectHelper.String2Ulong(ele.GetAttribute("ClipId"), 0);
            BeginTime = ele.GetAttribute("BeginTime");
            MarkInTime = ele.GetAttribute("MarkInTime");
            Duration = ele.GetAttribute("Duration");

            string path = ele.GetAttribute("SourcePath");
            AudioSyncId = MCCEProjectHelper.String2Ulong(ele.GetAttribute("AudioSyncId"), 0);
            // Values read above stay set on a rejected clip, but Rotate is not read.
            if (!MCCEProjectHelper.GetSmartLinkPath(path, ref _sourcePath))
            {
                MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsFileNotFound = true;
                return false;
            }
            if (clipType == Clip.ClipType.Video || clipType == Clip.ClipType.Picture || clipType == Clip.ClipType.Title)
            {
                Rotate = MCCEProjectHelper.String2Int(ele.GetAttribute("Rotate"), 0);
            }

            return true;
        }

        public string SourceTrackId { get; set; }
    }
}
