/*
 * Builds the clip part of an exported project as XML. Clip writes a CNGClip element with its
 * RecIn, MarkIn and MarkOut, then its stream, then a FilterList element with its filters, and,
 * when HasTrans is set, a FadeOut element. StreamSource writes the file path, track index and
 * clip-out time, and adds the media file's ID when one is set. Each Store attaches its element to
 * the parent only after all its children are stored. When a child's Store returns false, the call
 * returns false at once and the partly built element is never attached.
 */
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    /// <summary>
    /// A clip of the exported project: the marked part of its stream, placed at RecIn, with its
    /// filters and the transition that fades it out.
    /// </summary>
    internal class Clip : MCLObject
    {
        public StreamSource Stream = null;
        public double RecIn = 0;
        public double MarkIn = 0;
        public double MarkOut = 0;
        public FilterList FilterList = new FilterList();
        public bool HasTrans = false;
        public double TransDur = 0;
        public Transition FadeOut = null;

        protected override string ClassName { get { return "CNGClip"; } }

        /// <summary>
        /// The order is fixed: attributes first, then the stream, then the filters, then the
        /// fade-out. The FilterList element is written even when the list is empty, so an empty
        /// list gives an empty FilterList child.
        /// </summary>
        protected override bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement clipElement = doc.CreateElement("CNGClip");
            AddAttribute(clipElement, "RecIn", RecIn);
            AddAttribute(clipElement, "MarkIn", MarkIn);
            AddAttribute(clipElement, "MarkOut", MarkOut);
            if (Stream != null && !Store(Stream, doc, ref clipElement))
                return false;

            XmlElement filtersElement = doc.CreateElement("FilterList");
            foreach (Filter filter in FilterList.Filters)
            {
                if (!Store(filter, doc, ref filtersElement))
                    return false;
            }
            clipElement.AppendChild(filtersElement);

            // TransDur is written only when HasTrans is set. With HasTrans set and FadeOut null, a
            // FadeOut element that carries only its Duration is still written.
            if (HasTrans)
            {
                XmlElement transElement = doc.CreateElement("FadeOut");
                AddAttribute(transElement, "Duration", TransDur);
                if (FadeOut != null && !Store(FadeOut, doc, ref transElement))
                    return false;
                clipElement.AppendChild(transElement);
            }
            parent.AppendChild(clipElement);
            return true;
        }
    }

    internal class FilterList
    {
        public List<Filter> Filters = new List<Filter>();
    }

    /// <summary>
    /// The media file a clip plays, as one stream of the archive's file list.
    /// </summary>
    internal class StreamSource : MCLObject
    {
        public string FilePath = string.Empty;
        public double ClipOut = 0;
        public int TrackIndex = 0;
        public FileInfo MediaSource = null;

        /// <summary>
        /// SetFile sets only the path; ClipOut, TrackIndex and MediaSource keep their values.
        /// </summary>
        public void SetFile(string filePath)
        {
            FilePath = filePath;
        }

        protected override string ClassName { get { return "CNGStreamSource"; } }

        protected override bool Store(XmlDocument doc, ref XmlElement parent)
        {
            XmlElement streamElement = doc.CreateElement("CNGStreamSource");
            streamElement.SetAttribute("File", FilePath);
            // With no MediaSource, the FileID attribute is left out rather than written empty.
            if (MediaSource != null)
                streamElement.SetAttribute("FileID", MediaSource.PinnacleFileID.ToString());
            streamElement.SetAttribute("TrackIndex", TrackIndex.ToString());
            AddAttribute(streamElement, "ClipOut", ClipOut);
            parent.AppendChild(streamElement);
            return true;
        }
    }
}
