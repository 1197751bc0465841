/*
 * A camera source record: it holds a camera's id and name, a paired microphone's id and name, and
 * a media-frame format alongside the base record data. It reports RECORDTYPE_CAMERA, and MCCDB
 * tells camera records from file records in its shared table by their runtime type. Load and Store
 * delegate wholly to the base, so these overrides neither read nor write the camera and microphone
 * fields in XML.
 */
using System;
using System.Windows.Controls;
using System.Xml;

namespace MultiCamCaptureEditor
{
    public class MCCCameraRecord : MCCMainRecord
    {
        /// <summary>
        /// The resolution pair; Reset sets both values to 0.
        /// </summary>
        private struct M_resloution
        {
            public uint width;
            public uint height;
        }
        string m_RecordId;   // URL

        string m_RecordName;    // display name

        string m_MicrphoneId;   // URL

        string m_MicrphoneName;    // display name

        /// <summary>
        /// Reset replaces this with a new empty list; no other shown member reads or writes it.
        /// </summary>
        System.Collections.Generic.List<MediaElement> mediaFrames;

        MediaElement m_mediaFrameFormat;    // maybe null.

        uint m_farmeRate;

        M_resloution m_Resloution;

        public override MCCMainRecord.RecordType GetRecordType()
        {
            return RecordType.RECORDTYPE_CAMERA;
        }

        public override bool Load(XmlElement Parent)
        {
            return base.Load(Parent);
        }

        public override bool Store(XmlElement Parent)
        {
            return base.Store(Parent);
        }

        /// <summary>
        /// MCCDB.AddRecord assigns a GUID to a record created here if GetGUID returns Guid.Empty.
        /// </summary>
        public MCCCameraRecord()
        {

        }

        public MCCCameraRecord(Guid guid) : base(guid)
        {
        }

        public void SetCameraName(string name)
        {
            m_RecordName = name;
        }

        public void SetCameraId(string id)
        {
            m_RecordId = id;
        }

        public void SetMicId(string id)
        {
            m_MicrphoneId = id;
        }

        public void SetMicName(string name)
        {
            m_MicrphoneName = name;
        }

        public void SetMediaFrame(MediaElement mediaFrameFormat)
        {
            m_mediaFrameFormat = mediaFrameFormat;
        }

        public string GetCameraName()
        {
            return m_RecordName;
        }

        public string GetCameraId()
        {
            return m_RecordId;
        }

        public string GetMicId()
        {
            return m_MicrphoneId;
        }

        public string GetMicName()
        {
            return m_MicrphoneName;
        }

        public MediaElement GetMediaFrame()
        {
            return m_mediaFrameFormat;
        }

        /// <summary>
        /// After the base reset, clears the camera id and name, the frame list, the frame format
        /// and the resolution. The microphone fields and frame rate are not touched here.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_RecordId = string.Empty;
            m_RecordName = string.Empty;

            mediaFrames = new System.Collections.Generic.List<MediaElement>();

            m_mediaFrameFormat = null;

            m_Resloution.height = 0;
            m_Resloution.width = 0;
        }
    }
}
