/*
 * Reads and writes one timeline clip as a Clip element whose layout depends on the clip type.
 * Color clips keep only timing and an RGB value. Title and Keystroke clips carry their text items
 * as child elements, and Transition clips carry transition attributes. Other clips carry a source
 * path, which Load resolves through GetSmartLinkPath. Store and Load are linked only by attribute
 * and element names, so the two must change together.
 */
using MultiCamCaptureEditor.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace MultiCamCaptureEditor
{
    public class MCCEProjectTimelineClip : MCCEProjectClip
    {
        /// <summary>
        /// Filled by Load and written by Store for Title clips; Load appends to it without
        /// clearing.
        /// </summary>
        private List<TitleText> _titleTexts = new List<TitleText>();
        private List<KeystrokeText> _keystrokeTexts = new List<KeystrokeText>();

        /// <summary>
        /// A new clip is black and unrotated. Colors and Rotate are read from a file only for the
        /// types that use them.
        /// </summary>
        public MCCEProjectTimelineClip()
        {
            Color_R = 0;
            Color_G = 0;
            Color_B = 0;
            Rotate = 0;
        }

        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement clip = doc.CreateElement("Clip");
            clip.SetAttribute("Type", MCCEProjectHelper.ClipType2String(clipType));
            clip.SetAttribute("ClipId", MCCEProjectHelper.Ulong2String(ClipId));
            // Color clips skip mute, mark-in and source ids, and Load supplies MarkInTime "0" for
            // them.
            if (clipType != Clip.ClipType.Color)
            {
                clip.SetAttribute("IsMute", IsMute ? 1.ToString() : 0.ToString());
                clip.SetAttribute("BeginTime", BeginTime);
                clip.SetAttribute("MarkInTime", MarkInTime);
                clip.SetAttribute("Duration", Duration);
                clip.SetAttribute("SourceTrackID", SourceTrackId);
                clip.SetAttribute("SourceClipID", MCCEProjectHelper.Ulong2String(SourceClipId));

                if (clipType == Clip.ClipType.Title)
                {
                    foreach (TitleText titleText in TitleTexts)
                    {
                        XmlElement item = doc.CreateElement("title_text");
                        item.SetAttribute("TextStr", titleText.TextStr);
                        item.SetAttribute("FontFamily", titleText.FontFamily);
                        // FontSize is written and parsed with the current culture. FontColor is
                        // written by Color.ToString as a hex string, which ColorConverter parses
                        // back.
                        item.SetAttribute("FontSize", titleText.FontSize.ToString());
                        item.SetAttribute("FontColor", titleText.FontColor.ToString());
                        item.SetAttribute("Left", titleText.Left.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        item.SetAttribute("Top", titleText.Top.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        // Only the exact Bold weight and Italic style are stored as 1, so a weight
                        // such as SemiBold reads back as Normal.
                        item.SetAttribute("IsBold", titleText.IsBold.Equals(FontWeights.Bold) ? 1.ToString() : 0.ToString());
                        item.SetAttribute("IsItalic", titleText.IsItalic.Equals(FontStyles.Italic) ? 1.ToString() : 0.ToString());
                        item.SetAttribute("IsUnderline", titleText.IsUnderline ? 1.ToString() : 0.ToString());
                        // Stored as the enum's integer value and cast back on load, so reordering
                        // TitleAnimation values changes how saved titles load.
                        item.SetAttribute("AnimationType", ((int)titleText.AnimationType).ToString());
                        item.SetAttribute("Speed", titleText.AnimationSpeed.ToString());
                        item.SetAttribute("Charsets", ListToString(titleText.CharSetList));
                        clip.AppendChild(item);
                    }
                }
                else if (clipType == Clip.ClipType.Keystroke)
                {
                    clip.SetAttribute("MaxMarkOutTime", MaxMarkOutTime);

                    foreach (KeystrokeText keystrokeText in KeystrokeTexts)
                    {
                        XmlElement item = doc.CreateElement("keystroke_text");
                        item.SetAttribute("TextStr", keystrokeText.Text);
                        // Invariant culture keeps a period as the decimal point; Load parses these
                        // values the same way.
                        item.SetAttribute("StartTime", keystrokeText.StartTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        item.SetAttribute("EndTime", keystrokeText.EndTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        clip.AppendChild(item);
                    }
                }
                else if (clipType == Clip.ClipType.Transition)
                {
                    clip.SetAttribute("TxName", TxName);
                    clip.SetAttribute("TxFileName", TxFileName);
                    clip.SetAttribute("TxDirection", TxDirection.ToString());
                    clip.SetAttribute("TxLeft", TxLeftClip ? "1" : "0");
                    clip.SetAttribute("TxRight", TxRightClip ? "1" : "0");
                }
                else if (SourcePath != null)
                    clip.SetAttribute("SourcePath", SourcePath);
            }
            else
            {
                clip.SetAttribute("BeginTime", BeginTime);
                clip.SetAttribute("Duration", Duration);
                clip.SetAttribute("Color_R", MCCEProjectHelper.Int2String(Color_R));
                clip.SetAttribute("Color_G", MCCEProjectHelper.Int2String(Color_G));
                clip.SetAttribute("Color_B", MCCEProjectHelper.Int2String(Color_B));
            }

            if (clipType == Clip.ClipType.Video || clipType == Clip.ClipType.Picture || clipType == Clip.ClipType.Title)
            {
                clip.SetAttribute("Rotate", MCCEProjectHelper.Int2String(Rotate));
            }
            // Written for every type, but Load reads AudioSyncId only for non-Color clips.
            clip.SetAttribute("AudioSyncId", MCCEProjectHelper.Ulong2String(AudioSyncId));

            parent.AppendChild(clip);

            return true;
        }

        /// <summary>
        /// Returns false for a non-Clip element, or when a path-based clip's media can't be
        /// located. This method only ever sets isFileNotFind to true, so one flag passed across
        /// many clips reports whether any of them was missing.
        /// </summary>
        public bool Load(XmlElement ele, ref bool isFileNotFind)
        {
            if (ele.Name != "Clip")
            {
                return false;
            }

            string type = ele.GetAttribute("Type");
            clipType = MCCEProjectHelper.String2ClipType(type);
            ClipId = MCCEProjectHelper.String2Ulong(ele.GetAttribute("ClipId"), 0);
            if (clipType != Clip.ClipType.Color)
            {
                IsMute = ele.GetAttribute("IsMute") == "1";
                BeginTime = ele.GetAttribute("BeginTime");
                MarkInTime = ele.GetAttribute("MarkInTime");
                Duration = ele.GetAttribute("Duration");
                SourceTrackId = ele.GetAttribute("SourceTrackID");
                SourceClipId = MCCEProjectHelper.String2Ulong(ele.GetAttribute("SourceClipID"), 0);
                AudioSyncId = MCCEProjectHelper.String2Ulong(ele.GetAttribute("AudioSyncId"), 0); 
                if (clipType == Clip.ClipType.Transition)
                {
                    TxName = ele.GetAttribute("TxName");
                    TxFileName = ele.GetAttribute("TxFileName");
                    // GetAttribute returns an empty string for a missing attribute, and
                    // Convert.ToInt32 throws FormatException on it. This method doesn't catch that
                    // exception, and the same holds for the Convert calls in the title and
                    // keystroke items below.
                    TxDirection = Convert.ToInt32(ele.GetAttribute("TxDirection"));
                    // Equivalent to comparing with "1"; only that exact value sets the flag.
                    TxLeftClip = (ele.GetAttribute("TxLeft") == "1" ? 1 : 0) != 0;
                    TxRightClip = (ele.GetAttribute("TxRight") == "1" ? 1 : 0) != 0;
                }
                else if (clipType != Clip.ClipType.Title &&
                         clipType != Clip.ClipType.Keystroke)
                {
                    string path = ele.GetAttribute("SourcePath");
                    // Fields read above stay set on the rejected clip, and both the global flag
                    // and the caller's flag are raised.
                    if (!MCCEProjectHelper.GetSmartLinkPath(path, ref _sourcePath))
                    {
                        MultiCamCaptureEditor.Controls.Settings.Settings.Instance.IsFileNotFound = true;
                        isFileNotFind = true;
                        return false;
                    }
                }
                else
                {
                    if (clipType == Clip.ClipType.Keystroke)
                        MaxMarkOutTime = ele.GetAttribute("MaxMarkOutTime");
                    // Both title_text and keystroke_text children are read whichever of the two
                    // types this clip has. Other child names are ignored.
                    foreach (var node in ele.ChildNodes)
                    {
                        XmlElement element = node as XmlElement;
                        if (element == null)
                        {
                            continue;
                        }

                        if (element.Name == "title_text")
                        {
                            TitleText text = new TitleText();
                            text.TextStr = element.GetAttribute("TextStr");
                            text.FontFamily = element.GetAttribute("FontFamily");
                            text.FontSize = Convert.ToInt32(element.GetAttribute("FontSize"));
                            text.FontColor = (Color)ColorConverter.ConvertFromString(element.GetAttribute("FontColor"));
                            text.Left = Convert.ToDouble(element.GetAttribute("Left"), System.Globalization.CultureInfo.InvariantCulture);
                            text.Top = Convert.ToDouble(element.GetAttribute("Top"), System.Globalization.CultureInfo.InvariantCulture);
                            text.IsBold = element.GetAttribute("IsBold") == "1" ? FontWeights.Bold : FontWeights.Normal;
                            text.IsItalic = element.GetAttribute("IsItalic") == "1" ? FontStyles.Italic : FontStyles.Normal;
                            text.IsUnderline = element.GetAttribute("IsUnderline") == "1";
                            text.AnimationType = (TitleAnimation)Convert.ToInt32(element.GetAttribute("AnimationType"));
                            text.AnimationSpeed = Convert.ToInt32(element.GetAttribute("Speed"));
                            text.CharSetList = StringToList(element.GetAttribute("Charsets"));
                            _titleTexts.Add(text);
                        }
                        else if (element.Name == "keystroke_text")
                        {
                            KeystrokeText text = new KeystrokeText();
                            text.Text = element.GetAttribute("TextStr");
                            text.StartTime = Convert.ToDouble(element.GetAttribute("StartTime"), System.Globalization.CultureInfo.InvariantCulture);
                            text.EndTime = Convert.ToDouble(element.GetAttribute("EndTime"), System.Globalization.CultureInfo.InvariantCulture);
                            _keystrokeTexts.Add(text);
                        }
                    }
                }
            }
            else
            {
                BeginTime = ele.GetAttribute("BeginTime");
                Duration = ele.GetAttribute("Duration");
                // Color clips store no mark-in time, so one is supplied here.
                MarkInTime = "0";
                type = ele.GetAttribute("Color_R");
                // A missing or unparsable channel becomes 0.
                Color_R = MCCEProjectHelper.String2Int(type, 0);
                type = ele.GetAttribute("Color_G");
                Color_G = MCCEProjectHelper.String2Int(type, 0);
                type = ele.GetAttribute("Color_B");
                Color_B = MCCEProjectHelper.String2Int(type, 0);
            }
            if (clipType == Clip.ClipType.Video || clipType == Clip.ClipType.Picture || clipType == Clip.ClipType.Title)
            {
                Rotate = MCCEProjectHelper.String2Int(ele.GetAttribute("Rotate"), 0);
            }

            return true;
        }

        /// <summary>
        /// Joins values with commas and no spaces: [3, 7, 12] becomes "3,7,12", and an empty list
        /// becomes an empty string. list must not be null.
        /// </summary>
        private string ListToString(List<uint> list)
        {
            if (list.Count == 0)
                return "";
            else if (list.Count == 1)
            {
                return list[0].ToString();
            }
            else
            {
                string result = list[0].ToString();
                for (int i = 1; i < list.Count; i++)
                    result = result + "," + list[i].ToString();

                return result;
            }
        }

        /// <summary>
        /// Reverses ListToString: "3,7,12" gives [3, 7, 12], null or empty gives an empty list, and
        /// an invalid entry, as in "3,x", becomes 0.
        /// </summary>
        private List<uint> StringToList(string str)
        {
            List<uint> result = new List<uint>();

            if (str == null || str == "")
                return result;

            string[] strarray = str.Split(',');
            for (int i = 0; i < strarray.Length; i++)
                result.Add(MCCEProjectHelper.String2UInt(strarray[i], 0));

            return result;
        }

        public string SourceTrackId { get; set; }
        public bool IsMute { get; set; }
        public int Color_R { get; set; }
        public int Color_G { get; set; }
        public int Color_B { get; set; }

        /// <summary>
        /// The setter replaces the list that Load fills, so a list set here is the one Store
        /// writes.
        /// </summary>
        public List<TitleText> TitleTexts
        {
            get
            {
                return _titleTexts;
            }
            set
            {
                _titleTexts = value;
            }
        }

        public List<KeystrokeText> KeystrokeTexts
        {
            get
            {
                return _keystrokeTexts;
            }
            set
            {
                _keystrokeTexts = value;
            }
        }

        /// <summary>
        /// Kept as the raw attribute string, and written and read only for Keystroke clips.
        /// </summary>
        public string MaxMarkOutTime { get; set; }

        public string TxName { get; set; }
        public string TxFileName { get; set; }
        public int TxDirection { get; set; }
        public bool TxLeftClip { get; set; }
        public bool TxRightClip { get; set; }
    }
}
