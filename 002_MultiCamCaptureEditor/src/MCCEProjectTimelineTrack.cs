/*
 * Holds one project timeline track and converts it to and from XML. Store writes a "Track" element
 * with the track name, adds layout attributes when the name converts to the PIP or Keystroke track
 * type, then has each clip append itself before the element is attached to the parent. Load reads
 * that shape back, reports the track type through its ref parameter, and builds clips from the
 * child elements. During Load it drops transition clips whose partner clip failed to load. Store,
 * Load, AddClip and SourceClips all work on the same clip list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    public class MCCEProjectTimelineTrack
    {
        public string TrackName { get; set; }
        /// <summary>
        /// The four percent values are written and read only for PIP and Keystroke tracks. They
        /// start at 0 from the constructor.
        /// </summary>
        public double PercentX { get; set; }
        public double PercentY { get; set; }
        public double PercentWidth { get; set; }
        public double PercentHeight { get; set; }
        /// <summary>
        /// Font and colour settings are written and read only for Keystroke tracks.
        /// </summary>
        public Color TextFontColor { get; set; }
        public Color BackgroundColor { get; set; }
        public int TextFontSize { get; set; }
        public string TextFontFamily { get; set; }

        /// <summary>
        /// Defaults to UpLeft, and LoadPIPSettings leaves the current value unchanged when the
        /// Position attribute matches none of the four names.
        /// </summary>
        private MultiCamCaptureEditor.PipIconPosition _pipIconPosition = MultiCamCaptureEditor.PipIconPosition.UpLeft;
        public MultiCamCaptureEditor.PipIconPosition PIPIconPosition
        {
            get { return _pipIconPosition; }
            set { _pipIconPosition = value;  }
        }

        /// <summary>
        /// SourceClips returns this list itself, so changes made through it alter what Store
        /// writes.
        /// </summary>
        private List<MCCEProjectTimelineClip> _sourceClipList = new List<MCCEProjectTimelineClip>();
        public List<MCCEProjectTimelineClip> SourceClips
        {
            get
            {
                return _sourceClipList;
            }
        }

        /// <summary>
        /// Font family, font size and colours stay at their type defaults until
        /// LoadKeystrokeSettings or a caller sets them.
        /// </summary>
        public MCCEProjectTimelineTrack(string trackName = "")
        {
            TrackName = trackName;
            PercentX = 0;
            PercentY = 0;
            PercentWidth = 0;
            PercentHeight = 0;
        }

        /// <summary>
        /// Stops and returns false at the first clip whose Store fails. The track element is then
        /// never appended, so the parent gets no partial track. The parent reference is not
        /// reassigned.
        /// </summary>
        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement xeTrack = doc.CreateElement("Track");

            xeTrack.SetAttribute("TrackName", TrackName);
            // A name converts to one track type, so at most one of the two settings blocks is
            // written.
            if (Track.TrackType.PIP == MCCEProjectHelper.String2TrackType(TrackName))
                StorePIPSettings(xeTrack);
            if (Track.TrackType.Keystroke == MCCEProjectHelper.String2TrackType(TrackName))
                StoreKeystrokeSettings(xeTrack);

            foreach (MCCEProjectTimelineClip tc in _sourceClipList)
            {
                if (!tc.Store(doc, ref xeTrack))
                    return false;
            }

            //Append track element to parent element
            parent.AppendChild(xeTrack);

            return true;
        }

        /// <summary>
        /// Returns false only when the element is not named "Track"; otherwise it returns true even
        /// if clips were skipped. Clips are appended to the existing list, which is not cleared
        /// first.
        /// </summary>
        public bool Load(XmlElement ele, ref Track.TrackType type)
        {
            if (ele.Name != "Track")
                return false;

            TrackName = ele.GetAttribute("TrackName");
            type = MCCEProjectHelper.String2TrackType(TrackName);
            if (type == Track.TrackType.PIP)
                LoadPIPSettings(ele);
            if (type == Track.TrackType.Keystroke)
                LoadKeystrokeSettings(ele);

            bool bLoadFailure = false;
            // Child nodes that are not elements, such as text or comments, are skipped.
            foreach (Object o in ele.ChildNodes)
            {
                XmlElement e = o as XmlElement;
                if (e == null)
                    continue;

                MCCEProjectTimelineClip tc = new MCCEProjectTimelineClip();
                bool bTxClipLoadFailure = false;

                if (tc.Load(e, ref bTxClipLoadFailure))
                {
                    // bLoadFailure is set by a failed clip that raised its failure flag. It is
                    // cleared only when a later clip that loads is a transition marked TxLeftClip,
                    // and that clip is dropped. Any other clips loaded in between are kept while
                    // the flag stays set.
                    if (bLoadFailure && tc.clipType == Clip.ClipType.Transition && tc.TxLeftClip)
                    {
                        //Drop obsolete transition clip
                        bLoadFailure = false;
                        continue;
                    }

                    _sourceClipList.Add(tc);
                }
                else
                {
                    // Example: for the children A, T1 (transition, TxRightClip), X (fails with
                    // flag), T2 (transition, TxLeftClip), B, the failure of X removes T1 here. T2
                    // is then dropped above, leaving A and B.
                    if (bTxClipLoadFailure)
                    {
                        bLoadFailure = true;

                        if (_sourceClipList.Count > 0)
                        {
                            //If this is left transition clip being followed by obsolete right transition clip, drop this left transition clip
                            MCCEProjectTimelineClip tcClip = _sourceClipList[_sourceClipList.Count - 1];
                            if (tcClip.clipType == Clip.ClipType.Transition && tcClip.TxRightClip)
                            {
                                _sourceClipList.Remove(tcClip);
                            }
                        }
                    }

                    //Continue to load next clip
                    continue;
                }
            }

            return true;
        }


        /// <summary>
        /// Adds the clip as given, with no check for null or duplicates.
        /// </summary>
        public void AddClip(MCCEProjectTimelineClip clip)
        {
            _sourceClipList.Add(clip);
        }

        private bool StorePIPSettings(XmlElement track)
        {
            // Numbers pass through Double2String here and String2Double on load, so both sides use
            // the same text format.
            track.SetAttribute("PercentX", MCCEProjectHelper.Double2String(PercentX));
            track.SetAttribute("PercentY", MCCEProjectHelper.Double2String(PercentY));
            track.SetAttribute("PercentWidth", MCCEProjectHelper.Double2String(PercentWidth));
            track.SetAttribute("PercentHeight", MCCEProjectHelper.Double2String(PercentHeight));
            // Enum ToString writes the member name, which matches the four strings that
            // LoadPIPSettings compares against.
            track.SetAttribute("Position", PIPIconPosition.ToString());

            return true;
        }
        private bool StoreKeystrokeSettings(XmlElement track)
        {
            track.SetAttribute("PercentX", MCCEProjectHelper.Double2String(PercentX));
            track.SetAttribute("PercentY", MCCEProjectHelper.Double2String(PercentY));
            track.SetAttribute("PercentWidth", MCCEProjectHelper.Double2String(PercentWidth));
            track.SetAttribute("PercentHeight", MCCEProjectHelper.Double2String(PercentHeight));
            track.SetAttribute("FontFamily", TextFontFamily);
            track.SetAttribute("FontSize", TextFontSize.ToString());
            // Color.ToString gives a "#AARRGGBB" string, which ColorConverter.ConvertFromString
            // parses back on load.
            track.SetAttribute("FontColor", TextFontColor.ToString());
            track.SetAttribute("BackgroundColor", BackgroundColor.ToString());

            return true;
        }

        private bool LoadPIPSettings(XmlElement track)
        {
            string strAttribute = track.GetAttribute("PercentX");
            PercentX = MCCEProjectHelper.String2Double(strAttribute, 0);
            strAttribute = track.GetAttribute("PercentY");
            PercentY = MCCEProjectHelper.String2Double(strAttribute, 0);

            strAttribute = track.GetAttribute("PercentWidth");
            PercentWidth = MCCEProjectHelper.String2Double(strAttribute, 0);
            strAttribute = track.GetAttribute("PercentHeight");
            PercentHeight = MCCEProjectHelper.String2Double(strAttribute, 0);

            strAttribute = track.GetAttribute("Position");
            if (strAttribute == "UpLeft")
                PIPIconPosition = MultiCamCaptureEditor.PipIconPosition.UpLeft;
            else if (strAttribute == "UpRight")
                PIPIconPosition = MultiCamCaptureEditor.PipIconPosition.UpRight;
            else if (strAttribute == "BottomLeft")
                PIPIconPosition = MultiCamCaptureEditor.PipIconPosition.BottomLeft;
            else if (strAttribute == "BottomRight")
                PIPIconPosition = MultiCamCaptureEditor.PipIconPosition.BottomRight;

            return true;
        }

        private bool LoadKeystrokeSettings(XmlElement track)
        {
            string strAttribute = track.GetAttribute("PercentX");
            PercentX = MCCEProjectHelper.String2Double(strAttribute, 0);
            strAttribute = track.GetAttribute("PercentY");
            PercentY = MCCEProjectHelper.String2Double(strAttribute, 0);

            strAttribute = track.GetAttribute("PercentWidth");
            PercentWidth = MCCEProjectHelper.String2Double(strAttribute, 0);
            strAttribute = track.GetAttribute("PercentHeight");
            PercentHeight = MCCEProjectHelper.String2Double(strAttribute, 0);

            // Unlike the percent values, these settings have no fallback. A missing FontSize
            // attribute yields an empty string, which Convert.ToInt32 rejects with a
            // FormatException that propagates out of Load.
            TextFontSize = Convert.ToInt32(track.GetAttribute("FontSize"));
            TextFontColor = (Color)ColorConverter.ConvertFromString(track.GetAttribute("FontColor"));
            BackgroundColor = (Color)ColorConverter.ConvertFromString(track.GetAttribute("BackgroundColor"));
            // A missing FontFamily attribute yields an empty string rather than null.
            TextFontFamily = track.GetAttribute("FontFamily");

            return true;
        }
    }
}
