/*
 * Writes the sequence of the exported project as XML. The CNGSequence element holds a deep copy of
 * the multi-camera SDK document's root, followed by a TrackList with one CNGTrack per track. Each
 * track holds its clips in list order. Storing runs down from sequence to track to clip, and a
 * false result at any level comes straight back up.
 */
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    /// <summary>
    /// The sequence of the exported project: the multi-camera SDK description of the edit and the
    /// tracks built from it.
    /// </summary>
    internal class PinnacleSequence : MCLObject
    {
        public XmlDocument MultiCamSDKDocument = null;
        public List<Track> TrackList = new List<Track>();

        protected override string ClassName { get { return "CNGSequence"; } }

        protected override bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement sequenceElement = doc.CreateElement("CNGSequence");
            // A node from another XmlDocument can't be appended directly, so ImportNode copies the
            // node into doc first. With no document, or a document without a root, this step is
            // skipped and only the TrackList is written.
            if (MultiCamSDKDocument != null && MultiCamSDKDocument.DocumentElement != null)
                sequenceElement.AppendChild(doc.ImportNode(MultiCamSDKDocument.DocumentElement, true));

            XmlElement trackListElement = doc.CreateElement("TrackList");
            foreach (Track track in TrackList)
            {
                if (!Store(track, doc, ref trackListElement))
                    return false;
            }
            sequenceElement.AppendChild(trackListElement);
            parent.AppendChild(sequenceElement);
            return true;
        }
    }

    /// <summary>
    /// A track of the exported project, holding its clips in time order.
    /// </summary>
    internal class Track : MCLObject
    {
        public string TrackName = string.Empty;
        public List<Clip> ClipList = new List<Clip>();

        protected override string ClassName { get { return "CNGTrack"; } }

        protected override bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement trackElement = doc.CreateElement("CNGTrack");
            // The Name attribute is written even when TrackName is empty.
            trackElement.SetAttribute("Name", TrackName);
            foreach (Clip clip in ClipList)
            {
                if (!Store(clip, doc, ref trackElement))
                    return false;
            }
            parent.AppendChild(trackElement);
            return true;
        }
    }
}
