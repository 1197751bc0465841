/*
 * Holds the per-file metadata of an editor record on top of the shared MCCMainRecord fields: file
 * name, temporary path, duration, thumbnails, frame rate and dimensions. It reports itself as
 * RECORDTYPE_FILE, so MCCMainRecord.IsType can pick file records out. Its Load and Store pass
 * straight to the base record. Unlike the base setters, its own setters do not raise the dirty
 * flag that IsDirty reads.
 */
using System;
using System.Xml;
using System.Windows.Media.Imaging;

namespace MultiCamCaptureEditor
{
    // part of the Editor file
    public class MCCFileRecord : MCCMainRecord
    {
        // COMMON , MAIN DATA member
        protected string m_cpFileName;
        protected string m_cpTmpFilePath;
        protected string m_cpFileVideoCodec;
        protected string m_cpFileAlbum;
        protected string m_cpFileArtist;
        protected string m_cpFileGenre;
        protected string m_cpFileDateTaken;
        protected string m_cpFileDateTakenYear;
        protected uint m_uFileSizeKB;
        protected uint m_uPixelX;
        protected uint m_uPixelY;
        protected Guid m_guidFileCRC;
        protected string m_pGroupPath;
        private Guid m_guidGroupID;

        protected double m_dDuration;
        BitmapImage m_cpFileThumb;
        BitmapSource m_cpFileThumbSource;
        public override MCCMainRecord.RecordType GetRecordType()
        {
            return MCCMainRecord.RecordType.RECORDTYPE_FILE;
        }
        public override bool Load(XmlElement Parent)
        {
            // Returns whatever the base record reports; MCCMainRecord.Load itself returns false,
            // so this override reads no file fields of its own.
            return base.Load(Parent);
        }
        public override bool Store(XmlElement Parent)
        {
            return base.Store(Parent);
        }

        public String GetFullFileName()
        {
            return m_cpFileName;
        }

        public bool SetFullFileName(string name)
        {
            m_cpFileName = name;

            return true;
        }

        public String GetTmpFilePath()
        { return m_cpTmpFilePath; }
        public void SetTmpFilePath(String path)
        { m_cpTmpFilePath = path; }

        /// <summary>
        /// Read-only here; the value changes only through SetDuration.
        /// </summary>
        public double Duration
        {
            get
            { return m_dDuration; }
        }

        public bool SetDuration(double v)
        {
            m_dDuration = v;

            return true;
        }

        /// <summary>
        /// The implicit base() call clears the Guid, dates, flags and sub-record count before these
        /// fields are set.
        /// </summary>
        public MCCFileRecord()
        {
            m_uFileSizeKB = 0;
            m_guidGroupID = Guid.Empty;
        }

        public MCCFileRecord(Guid guid)
            : base(guid)
        {
            m_uFileSizeKB = 0;
            m_guidGroupID = Guid.Empty;
        }

        public BitmapImage GetFileThumb()
        {
            return m_cpFileThumb;
        }

        public void SetFileThunm(BitmapImage bitmap)
        {
            m_cpFileThumb = bitmap;
        }

        public BitmapSource GetFileThumbSource()
        {
            return m_cpFileThumbSource;
        }

        public void SetFileThumbSource(BitmapSource bitmapSource)
        {
            m_cpFileThumbSource = bitmapSource;
        }

        public double FrameRate
        {
            get; set;
        }
        /// <summary>
        /// PixelX and PixelY are auto-properties kept apart from m_uPixelX and m_uPixelY; Reset
        /// zeroes only the fields, not these properties.
        /// </summary>
        public UInt32 PixelX
        {
            get; set;
        }
        public UInt32 PixelY
        {
            get; set;
        }
        public UInt32 Width
        {
            get; set;
        }
        public UInt32 Height
        {
            get; set;
        }

        /// <summary>
        /// Clears the base fields first, then the file metadata; the temporary path, duration,
        /// thumbnails and the auto-properties keep their values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_uFileSizeKB = 0;
            m_cpFileName = String.Empty;
            m_cpFileVideoCodec = String.Empty;
            m_cpFileAlbum = String.Empty;
            m_cpFileArtist = String.Empty;
            m_cpFileGenre = String.Empty;
            m_cpFileDateTaken = String.Empty;
            m_cpFileDateTakenYear = String.Empty;
            m_pGroupPath = String.Empty;
            m_uPixelX = m_uPixelY = 0;
            m_guidGroupID = Guid.Empty;
        }
    }
}
