/*
 * Holds one source track and its clips while a project is saved or loaded, and converts it to and
 * from a Track element whose Clip children are handled by MCCEProjectSourceClip. The track type is
 * not stored as its own attribute; Load derives it from the track name.
 */
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor
{
    internal class MCCEProjectSourceTrack
    {
        private string _trackName = string.Empty;
        private List<MCCEProjectSourceClip> _sourceClipList = new List<MCCEProjectSourceClip>();

        public MCCEProjectSourceTrack(string trackName = "", Track.TrackType trackType = Track.TrackType.Unknown)
        {
            _trackName = trackName;
            TrackType = trackType;
            IsTrackLocked = false;
            AllowSync = false;
            IsMute = false;
        }

        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement track = doc.CreateElement("Track");
            track.SetAttribute("TrackName", _trackName);
            // Flags are written as "1" or "0". Load treats anything but "1" as false.
            track.SetAttribute("IsTrackLocked", IsTrackLocked ? 1.ToString() : 0.ToString());
            track.SetAttribute("AllowSync", AllowSync ? 1.ToString() : 0.ToString());
            track.SetAttribute("IsMute", IsMute ? 1.ToString() : 0.ToString());

            foreach (MCCEProjectSourceClip outputClip in _sourceClipList)
            {
                if (!outputClip.Store(doc, ref track))
                {
                    return false;
                }
            }

            // Appended only after every clip is written, so a failing clip leaves no partial Track
            // in the parent.
            parent.AppendChild(track);

            return true;
        }

        /// <summary>
        /// Adds loaded clips to the existing list without clearing it, so loading twice duplicates
        /// them. Child elements that fail to load, such as clips with missing media, are skipped,
        /// and Load still returns true.
        /// </summary>
        public bool Load(XmlElement ele)
        {
            if (ele.Name != "Track")
            {
                return false;
            }

            _trackName = ele.GetAttribute("TrackName");
            IsTrackLocked = ele.GetAttribute("IsTrackLocked") == "1";
            AllowSync = ele.GetAttribute("AllowSync") == "1";
            TrackType = MCCEProjectHelper.String2TrackType(_trackName);
            IsMute = ele.GetAttribute("IsMute") == "1";

            foreach (var node in ele.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }

                MCCEProjectSourceClip outputClip = new MCCEProjectSourceClip();
                if (outputClip.Load(element))
                    _sourceClipList.Add(outputClip);
            }

            return true;
        }

        public void AddClip(MCCEProjectSourceClip clip)
        {
            _sourceClipList.Add(clip);
        }

        public bool IsTrackLocked { get; set; }
        public bool IsMute { get; set; }
        public bool AllowSync { get; set; }
        public Track.TrackType TrackType { get; set; }

        public string TrackName
        {
            get { return _trackName; }
            set
            {
                _trackName = value;
            }
        }

        /// <summary>
        /// Returns the live list, so changing it changes what Store writes.
        /// </summary>
        public List<MCCEProjectSourceClip> SourceClips
        {
            get { return _sourceClipList; }
        }
    }
}
