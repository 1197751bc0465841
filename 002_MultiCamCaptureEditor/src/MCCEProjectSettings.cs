/*
 * Saves and restores project-wide settings: the audio source track name, the audio selection and
 * the timeline sync mode. Store reads the selection from the static PreviewControl instance. Load
 * passes what it reads straight to the static TimelineControl instance, and the sync mode lives on
 * that instance too. So both instances must exist before either call.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor
{
    internal class MCCEProjectSettings
    {
        /// <summary>
        /// This default stays when a loaded file has no AudioSource element.
        /// </summary>
        public MCCEProjectSettings()
        {
            AudioSourceTrack = "Video_Track_1";
        }

        public bool Store(XmlDocument doc, ref XmlElement parent)
        {
            // The TV system is always written as NTSC.
            XmlElement tvSystem = doc.CreateElement("TVSystem");
            tvSystem.SetAttribute("Type", "NTSC");
            parent.AppendChild(tvSystem);

            XmlElement audioFile = doc.CreateElement("AudioSource");
            audioFile.SetAttribute("SourceTrackName", AudioSourceTrack);
            parent.AppendChild(audioFile);

            XmlElement audioSelection = doc.CreateElement("AudioSelection");
            // bool.ToString writes "True" or "False", which String2Bool reads back.
            audioSelection.SetAttribute("Auto", PreviewControl._previewControl.AudioSelectionAuto.ToString());
            audioSelection.SetAttribute("None", PreviewControl._previewControl.AudioSelectionNone.ToString());
            foreach (var audioSource in PreviewControl._previewControl.SelectedAudioSource)
            {
                XmlElement item = doc.CreateElement("Item");
                item.SetAttribute("SourcePath", audioSource.FileName);
                item.SetAttribute("ClipId", MCCEProjectHelper.Ulong2String(audioSource.ClipId));
                audioSelection.AppendChild(item);
            }
            parent.AppendChild(audioSelection);

            XmlElement sourceSync = doc.CreateElement("SourceSync");
            string syncType = MCCEProjectHelper.SyncType2String(TimelineSyncType);
            sourceSync.SetAttribute("SyncType", syncType);
            parent.AppendChild(sourceSync);

            return true;
        }

        /// <summary>
        /// Handles child elements in file order and ignores non-element nodes and unknown names, so
        /// a missing element leaves the current value in place. It always returns true, because bad
        /// values fall back to defaults.
        /// </summary>
        public bool Load(XmlElement ele)
        {
            string tagName = string.Empty;

            foreach (var node in ele.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }

                if (element.Name == "TVSystem")
                {
                    tagName = element.GetAttribute("Type");
                }
                else if (element.Name == "AudioSource")
                {
                    AudioSourceTrack = element.GetAttribute("SourceTrackName");
                }
                else if (element.Name == "AudioSelection")
                {
                    bool auto = MCCEProjectHelper.String2Bool(element.GetAttribute("Auto"), false);
                    bool none = MCCEProjectHelper.String2Bool(element.GetAttribute("None"), false);
                    // Items are rebuilt with Update false. A missing or unparsable ClipId becomes
                    // 0, and Auto and None default to false. The timeline receives all of them in
                    // one call.
                    HashSet<AudioSelectItem> selectAudioSource = new HashSet<AudioSelectItem>();
                    foreach (var childNode in element.ChildNodes)
                    {
                        XmlElement childElement = childNode as XmlElement;
                        if (childElement != null)
                        {
                            if (childElement.Name == "Item")
                            {
                                AudioSelectItem item = new AudioSelectItem();
                                item.FileName = childElement.GetAttribute("SourcePath");
                                item.ClipId = MCCEProjectHelper.String2Ulong(childElement.GetAttribute("ClipId"), 0);
                                item.Update = false;
                                selectAudioSource.Add(item);
                            }
                        }
                    }
                    TimelineControl._timeLineControl.UpdateAudioSelection(selectAudioSource, auto, none);
                }
                else if (element.Name == "SourceSync")
                {
                    // Setting this changes the live timeline's sync mode at once. An unknown token
                    // becomes ANALYSE_AUDIO.
                    TimelineSyncType = MCCEProjectHelper.String2SyncType(element.GetAttribute("SyncType"));
                }
            }

            return true;
        }

        public string AudioSourceTrack { get; set; }

        /// <summary>
        /// Has no backing field; the value is read from and written to TimelineControl's SyncType.
        /// </summary>
        public Helper.SyncType TimelineSyncType
        {
            get { return TimelineControl._timeLineControl.SyncType; }
            set { TimelineControl._timeLineControl.SyncType = value; }
        }
    }
}
