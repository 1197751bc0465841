/*
 * Holds Win32 interop declarations, an in-memory record database with a query tree, a static
 * gateway to that database, and importers that turn media files into records. The importers read
 * file info and thumbnails through CaptureManager, convert frames to BGRA bitmaps, fill an
 * MCCFileRecord and pass it to DBManager. DBManager forwards each call to a single MCCDB, which
 * keeps every record in one MCCMainTable behind one lock. Typed lookups work by checking the
 * runtime type of the stored record. DBManager.StartDB must run first; until then adds return
 * false and imports report index -1.
 */
using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using Capture;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Win32 P/Invoke declarations. SetLastError = true lets a caller read the failure code with
    /// Marshal.GetLastWin32Error after a call fails.
    /// </summary>
    public class NativeMethods
    {
        /// <summary>
        /// Creates or opens a named file mapping. The 64-bit maximum size is passed as separate
        /// high and low 32-bit halves.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateFileMapping(
            IntPtr hFile,
           IntPtr lpFileMappingAttributes,
           uint flProtect,
           uint dwMaximumSizeHigh,
           uint dwMaximumSizeLow,
           string lpName);

        /// <summary>
        /// Maps a view of a mapping into this process. The returned pointer is released with
        /// UnmapViewOfFile, and the mapping handle with CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject,
                                                    uint dwDesiredAccess,
                                                    uint dwFileOffsetHigh,
                                                    uint dwFileOffsetLow,
                                                    uint dwNumberOfBytesToMap);



        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);





        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern int CloseHandle(IntPtr hObject);




        /// <summary>
        /// Frees a GDI object handle, such as an HBITMAP; SetLastError is not set for this one.
        /// </summary>
        [DllImportAttribute("gdi32")]
        internal static extern int DeleteObject(IntPtr o);
    }

    /// <summary>
    /// The codes mostly come in pairs, each followed by its negation (CN/DF, EQ/NE, GT/NG and so
    /// on). Of these, only EQ is evaluated by MCCDB's record-type scan.
    /// </summary>
    enum QueryConditions
    {
        CN,	// ( 包含 - contains )
        DF,	// ( 不包含 - does not contain )
        EQ,	// ( 等于 - equal )
        NE,	// ( 不等于 - is not equal )
        BG,	// ( 开始于 - begins with )
        NB,	// ( 不开始于 - not begins with )
        GT,	// ( 大于 - greater than )
        NG,	// ( 不大于 - not greater than  )
        GE,	// ( 大于等于 - greater than or equal to )
        NJ,	// ( 不大于等于 - not greater than or equal to )
        EN,	// ( 结束于 - ends with )
        NN,	// ( 不结束于 - not ends with )
        LS,	// ( 小于 - is less than )
        NL,	// ( 不小于 - not is less than )
        LE,	// ( 小于等于 - less than or equal to )
        NK,	// ( 不小于等于 - not less than or equal to )
    };

    enum QueryOperators
    {
        AND, // to links sub queries.
        OR,
        NOT,
        SELECT // root oerator, means there is only one main condition.
    };

    enum QueryFields
    {
        TAG,
        ACTOR,
        ALBUM,
        DIRECTOR,
        IMAGENAME,
        IMPORTER,
        MEDIACREATIONDATE,
        RECORDTYPE,
        REVIEWSTATUS,
        RIGHTSEXPIRATIONDATE,
        SUBJECT,
        TITLE,
        VALIDDATE,
        VERSION,

    }

    /// <summary>
    /// One leaf test: Field is compared against CompareData using Condition. The defaults are LS on
    /// TAG with no compare value, so callers set all three.
    /// </summary>
    class MCCDBQueryCondition
    {
        public QueryConditions Condition = QueryConditions.LS;
        public QueryFields Field = QueryFields.TAG;
        public object CompareData = null;
    }

    /// <summary>
    /// A node of a query tree. A node with sub-queries is evaluated from them and its own Condition
    /// is ignored; a node without sub-queries uses Condition.
    /// </summary>
    class MCCDBQuery
    {
        public List<MCCDBQuery> SubQuerys
        {
            get
            {
                return _subQuerys;
            }
        }
        public MCCDBQueryCondition Condition
        {
            get
            {
                return _condition;
            }
            set
            {
                _condition = value;
            }
        }

        /// <summary>
        /// In MCCDB.Query, a sub-query's Operator says how its result joins the results of the
        /// sub-queries before it. The first sub-query's operator is not used.
        /// </summary>
        public QueryOperators Operator = QueryOperators.SELECT; // default is select.

        /// <summary>
        /// The list is created once and exposed read-only, so SubQuerys is never null and callers
        /// add children to it in place.
        /// </summary>
        private List<MCCDBQuery> _subQuerys = new List<MCCDBQuery>();
        private MCCDBQueryCondition _condition = null;
    }

    class MCCDB
    {
        public void StartSession()
        {

        }

        public void EndSession()
        {
        }

        bool Save()
        {
            return false;
        }

        /// <summary>
        /// Evaluates the tree recursively and returns record indices. It returns null for a null
        /// query or for a node with neither sub-queries nor a condition. Example: sub-queries A,
        /// B(OR), C(AND) are folded left to right as OperatorResult(OperatorResult(A, B, OR), C,
        /// AND). There is no cycle check, so a node must not appear among its own descendants.
        /// </summary>
        public List<int> Query(MCCDBQuery query)
        {
            if (query == null)
                return null;

            List<int> result = null;

            if (query.SubQuerys != null && query.SubQuerys.Count > 0)
            {
                foreach (var q in query.SubQuerys)
                {
                    // result is also null when an earlier sub-query yielded null, so the next
                    // sub-query seeds the fold again instead of being combined.
                    if (result == null)
                        result = Query(q);
                    else
                        result = OperatorResult(result, Query(q), q.Operator);
                }
            }
            else if (query.Condition != null)
            {
                return QueryCondition(query.Condition);
            }

            return result;
        }

        /// <summary>
        /// A record without a GUID gets one before insertion, so FindRecord can locate it later.
        /// Returns false when the table's Add refuses the record; index receives whatever the
        /// table's Add writes.
        /// </summary>
        public bool AddRecord(ref MCCFileRecord record, ref int index)
        {
            if (record.GetGUID() == Guid.Empty)
                record.CreateGUID();

            lock (m_DBLock)
            {
                if (!m_Table.Add(record, ref index))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the GUID in the shared table and returns true only if the stored record is an
        /// MCCFileRecord. A camera record with that GUID yields false, and Record is left as passed
        /// in.
        /// </summary>
        public bool FindRecord(ref MCCFileRecord Record, Guid guid, ref int index)
        {
            lock (m_DBLock)
            {
                MCCMainRecord r = m_Table.Get(guid, ref index);

                if (r is MCCFileRecord)
                {
                    Record = r as MCCFileRecord;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same type filter as FindRecord, but looks the record up by table position.
        /// </summary>
        public bool GetRecord(ref MCCFileRecord record, int index)
        {
            lock (m_DBLock)
            {
                MCCMainRecord r = m_Table.Get(index);

                if (r is MCCFileRecord)
                {
                    record = r as MCCFileRecord;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The camera overloads mirror the file-record ones. Both kinds live in the same table, so
        /// their indices and GUIDs share one space.
        /// </summary>
        public bool AddRecord(ref MCCCameraRecord record, ref int index)
        {
            if (record.GetGUID() == Guid.Empty)
                record.CreateGUID();

            lock (m_DBLock)
            {
                if (!m_Table.Add(record, ref index))
                    return false;
            }

            return true;
        }

        public bool FindRecord(ref MCCCameraRecord Record, Guid guid, ref int index)
        {
            lock (m_DBLock)
            {
                MCCMainRecord r = m_Table.Get(guid, ref index);

                if (r is MCCCameraRecord)
                {
                    Record = r as MCCCameraRecord;
                    return true;
                }
            }

            return false;
        }

        public bool GetRecord(ref MCCCameraRecord record, int index)
        {
            lock (m_DBLock)
            {
                MCCMainRecord r = m_Table.Get(index);

                if (r is MCCCameraRecord)
                {
                    record = r as MCCCameraRecord;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when CompareData is missing or is not a RecordType. Otherwise it scans
        /// every table row under the lock. Only EQ adds matches, so any other condition yields an
        /// empty list rather than null.
        /// </summary>
        private List<int> QueryCondition_RECORDTYPE(QueryConditions c, object CompareData)
        {
            // this is meaningless for we have only one table.
            // however, we remain this for furture table mode.
            if (CompareData == null || !(CompareData is MCCMainRecord.RecordType))
                return null;

            List<int> result = new List<int>();

            MCCMainRecord.RecordType rc = (MCCMainRecord.RecordType)CompareData;

            lock (m_DBLock)
            {
                // icMax is read once inside the lock, so no Add through this class can change the
                // count during the scan.
                for (int i = 0, icMax = m_Table.GetRecordCount(); i < icMax; i++)
                {
                    switch (c)
                    {
                        case QueryConditions.EQ:
                            if (m_Table.Get(i).GetRecordType() == rc)
                                result.Add(i);
                            break;
                    }
                }
            }

            return result;
        }

        private List<int> QueryCondition(MCCDBQueryCondition c)
        {
            QueryFields fd = c.Field;

            switch (fd)
            {
                case QueryFields.RECORDTYPE:
                    break;
            }

            return null;
        }

        private List<int> OperatorResult(List<int> result1, List<int> result2, QueryOperators op)
        {
            switch (op)
            {
                case QueryOperators.AND:
                    break;
                case QueryOperators.NOT:
                    break;
                case QueryOperators.OR:
                    break;
                case QueryOperators.SELECT:
                    break;
            }

            return null;
        }

        /// <summary>
        /// The one table holding every record type; each access to it in this class goes through
        /// m_DBLock.
        /// </summary>
        private MCCMainTable m_Table = new MCCMainTable();
        private object m_DBLock = new object();
    }

    /// <summary>
    /// A static gateway to one MCCDB shared across the process. Each method checks _db, so a call
    /// before StartDB or after EndDB returns false or null instead of throwing.
    /// </summary>
    class DBManager
    {
        static MCCDB _db = null;

        /// <summary>
        /// Reuses an open database if there is one, and starts a session on it in either case.
        /// Calling StartDB twice therefore starts two sessions on the same instance.
        /// </summary>
        public static void StartDB()
        {
            if (_db == null)
                _db = new MCCDB();

            _db.StartSession();
        }

        /// <summary>
        /// Ending drops the instance. The next StartDB builds a new, empty MCCDB, and earlier
        /// records and indices are gone.
        /// </summary>
        public static void EndDB()
        {
            if (_db != null)
                _db.EndSession();

            _db = null;
        }

        public static bool AddRecord(ref MCCFileRecord record, ref int index)
        {
            if (_db != null)
                return _db.AddRecord(ref record, ref index);

            return false;
        }

        /// <summary>
        /// return true if found, record is changed
        /// return false if not found, record is not changed yet.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool FindRecord(ref MCCFileRecord record, Guid guid, ref int index)
        {
            if (_db != null)
                return _db.FindRecord(ref record, guid, ref index);

            return false;
        }

        /// <summary>
        /// return true if found, record is changed
        /// return false if not found, record is not changed yet.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static bool GetRecord(ref MCCFileRecord record, int index)
        {
            if (_db != null)
                return _db.GetRecord(ref record, index);

            return false;
        }

        public static bool AddRecord(ref MCCCameraRecord record, ref int index)
        {
            if (_db != null)
                return _db.AddRecord(ref record, ref index);

            return false;
        }

        /// <summary>
        /// return true if found, record is changed
        /// return false if not found, record is not changed yet.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool FindRecord(ref MCCCameraRecord record, Guid guid, ref int index)
        {
            if (_db != null)
                return _db.FindRecord(ref record, guid, ref index);

            return false;
        }

        /// <summary>
        /// return true if found, record is changed
        /// return false if not found, record is not changed yet.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static bool GetRecord(ref MCCCameraRecord record, int index)
        {
            if (_db != null)
                return _db.GetRecord(ref record, index);

            return false;
        }

        /// <summary>
        /// The new MCCFileRecord is only a placeholder. On a match, FindRecord assigns the stored
        /// instance to it, so the caller receives the stored object itself. Returns null when the
        /// GUID is not found or no database is open.
        /// </summary>
        public static MCCFileRecord GetRecordFromGUID(Guid guid)
        {
            MCCFileRecord result = new MCCFileRecord();
            if (_db != null)
            {
                int index = -1;

                if (_db.FindRecord(ref result, guid, ref index))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// The camera counterpart; a GUID that belongs to a file record returns null here.
        /// </summary>
        public static MCCCameraRecord GetCameraRecordFromGUID(Guid guid)
        {
            MCCCameraRecord result = new MCCCameraRecord();
            if (_db != null)
            {
                int index = -1;

                if (_db.FindRecord(ref result, guid, ref index))
                {
                    return result;
                }
            }

            return null;
        }
    }


    static class DBImporter
    {
        /// <summary>
        /// Copies a FrameData's pixels into a managed buffer and wraps them as a 96 DPI BGRA
        /// BitmapSource; returns null for a null frame. The frame is released once it has been
        /// read, so the same FrameData must not be read again.
        /// </summary>
        public static unsafe BitmapSource CreateBitmapSource(FrameData frameData)
        {
            if (frameData == null)
                return null;

            PixelFormat format = PixelFormats.Bgra32;

            int width = frameData.width;
            int height = frameData.height;

            // Stride is the number of bytes between rows of pixels. 
            // Often, it is the same as the width of the image (adjusted for bits per pixel).
            int stride = (width * format.BitsPerPixel + 7) / 8;
            // Create byte array of sufficient size (stride  height) to hold pixels from bitmap.

            byte[] pixels = new byte[stride * height];

            // fixed pins the array, so the pointer passed to ReadBuffer stays valid while it
            // writes into the stride * height bytes.
            fixed (byte* unmanaged_bytes = pixels)
            {
                IntPtr unmanaged_ptr = (IntPtr)unmanaged_bytes;
                frameData.ReadBuffer(unmanaged_ptr);
                frameData.Release();
            }


            return (BitmapSource.Create(
                width,
                height,
                96d,
                96d,
                format,
                null,
                pixels,
                stride));
        }

        /// <summary>
        /// Reads the file's info and builds a file record with a new GUID, thumbnail, frame rate,
        /// duration, pixel aspect and size, then adds it to the database. bVideo true asks for a
        /// thumbnail, false for a sample. Returns the new index, or -1 when no info could be read.
        /// It also returns -1 when the database is not started, because DBManager.AddRecord leaves
        /// index untouched then.
        /// </summary>
        public static int ImportVideo(string fullPath, bool bVideo = true)
        {
            string path = Path.GetDirectoryName(fullPath);
            string file = Path.GetFileName(fullPath);
            string displayName = Path.GetFileName(fullPath);

            MCCFileRecord record = new MCCFileRecord(Guid.NewGuid());

            MediaFileInfo finfo = CaptureManager.GetMediaFileInfo(fullPath, bVideo? MediaInfoFlag.Thumbnail: MediaInfoFlag.Sample);
            if (finfo == null)
                return -1;

            // If the info has no thumbnail, CreateBitmapSource returns null and the record is
            // given a null thumbnail source.
            BitmapSource bitmapSource = CreateBitmapSource(finfo.thumbnail);

            record.SetFileThumbSource(bitmapSource);

            record.FrameRate = finfo.framerate;
            record.SetDisplayName(displayName);
            record.SetFullFileName(fullPath);
            record.SetDuration(finfo.duration);
            record.PixelX = finfo.pixelAspectW;
            record.PixelY = finfo.pixelAspectH;
            record.Width = finfo.width;
            record.Height = finfo.height;

            int index = -1;

            DBManager.AddRecord(ref record, ref index);

            return index;
        }

        /// <summary>
        /// Images have no length of their own, so the duration comes from the project's
        /// imageDuration setting. Only name, path, duration and thumbnail are filled. As with
        /// ImportVideo, the result is -1 when the database is not started.
        /// </summary>
        public static int ImportImage(string fullPath)
        {
            string path = Path.GetDirectoryName(fullPath);
            string file = Path.GetFileName(fullPath);
            string displayName = Path.GetFileName(fullPath);

            MCCFileRecord record = new MCCFileRecord(Guid.NewGuid());

            var imgTime = CaptureManager.GetProjectSetting().imageDuration;


            record.SetDisplayName(displayName);
            record.SetFullFileName(fullPath);
            record.SetDuration(imgTime);


            FrameData frameData = CaptureManager.GetImageThumbnail(fullPath);
            BitmapSource bitmapSource = CreateBitmapSource(frameData);

            record.SetFileThumbSource(bitmapSource);

            int index = -1;

            DBManager.AddRecord(ref record, ref index);

            return index;
        }
    }
}
