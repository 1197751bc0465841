/*
 * Ties a document object to an editor record by the record's Guid, and saves that Guid to XML and
 * reads it back. FileSource and RecordSource differ only in the child element name Store writes
 * and in the optional Name that FileSource takes.
 */
using System;
using System.Xml;

namespace MultiCamCaptureEditor
{
    // DataContext base , Abstract class
    public abstract class Source : DocObject
    {
        protected Guid _recordID;

        public Source()
        {
        }

        /// <summary>
        /// Copies only the record Guid from the other source.
        /// </summary>
        public Source(Source source) : this(source.RecordID)
        {
        }

        public Source( System.Guid recordId )
        {
            _recordID = recordId;
        }

        public Guid RecordID
        {
            get
            {
                return _recordID;
            }
            set
            {
                if (_recordID != value)
                {
                    _recordID = value;
                }
            }
        }
        public bool SetRecord( System.Guid recordId )
        {
            _recordID = recordId;

            return true;
        }
    }

    public class FileSource :  Source
    {
        public FileSource(string readableName = "")
        {
            // Name is assigned only for a non-empty argument.
            if (!string.IsNullOrEmpty(readableName))
            {
                Name = readableName;
            }
        }

        public override bool Load(XmlElement ele)
        {
            // A missing attribute yields an empty string, which fails TryParse and leaves the ID
            // as Guid.Empty; Load reports true either way.
            string strParam = ele.GetAttribute("RecordID");
            if ( !Guid.TryParse( strParam , out _recordID ) )
                _recordID = System.Guid.Empty;
            return true;
        }
        public override bool Store(XmlDocument doc , XmlElement parent )
        {
            XmlElement subItem = doc.CreateElement("FileSource");
            // Guid.ToString writes the hyphenated form that Guid.TryParse in Load reads back.
            subItem.SetAttribute("RecordID", _recordID.ToString());
            parent.AppendChild(subItem);
            return true;
        }
    }

    public class RecordSource : Source 
    {
        public override bool Load(XmlElement ele)
        {
            string strParam = ele.GetAttribute("RecordID");
            if (!Guid.TryParse(strParam, out _recordID))
                _recordID = System.Guid.Empty;
            return true;
        }
        public override bool Store(XmlDocument doc, XmlElement parent)
        {
            // Same layout as FileSource, but under a RecordSource element.
            XmlElement subItem = doc.CreateElement("RecordSource");
            subItem.SetAttribute("RecordID", _recordID.ToString());
            parent.AppendChild(subItem);
            return true;
        }
    }
}
