/*
 * Defines the common record that every editor record derives from, plus a growable array table
 * that stores records by position. A record carries a Guid key, display name, data ID, dates,
 * flags, index and a sub-record counter. Each Set method except SetGUID and SetNSubRecord also
 * raises m_fModified, which IsDirty reports and can clear. Subclasses override GetRecordType,
 * Load, Store and Reset. MCCMainTable keeps records packed in slots 0..m_Index, shifting entries
 * on Insert and Delete and growing the backing array when it fills.
 */
using System;
using System.Xml;

namespace MultiCamCaptureEditor
{
    // part of the Editor file
    public class MCCMainRecord
    {
        /// <summary>
        /// RECORDTYPE_MAX aliases RECORDTYPE_SUBREC (3), so RECORDTYPE_CAMERA, declared after it,
        /// continues from 3 and gets 4, above MAX.
        /// </summary>
        public enum RecordType
        {
            RECORDTYPE_COMMON = 0,
            RECORDTYPE_FILE, //1
            RECORDTYPE_EFFECT, //2
            RECORDTYPE_SUBREC, //3
            RECORDTYPE_MAX = RECORDTYPE_SUBREC,
            RECORDTYPE_CAMERA, //4
        }

        // COMMON , MAIN DATA member
        protected Guid m_guid;	// record ID.
        protected string m_pDisplayName;	// display name.
        protected string m_pDataID;

        protected DateTime m_ftLastModified;
        protected DateTime m_ftCreated;
        /// <summary>
        /// Set to 1 by the Set methods and cleared by IsDirty(true), Reset and the constructors.
        /// </summary>
        protected uint m_fModified;          // dirty bit
        protected uint m_Reserved;
        protected int m_uIndex;
        protected uint m_uDataType;
        protected uint m_dwStatusFlags;
        // sub record counter.
        protected uint m_uNSRec;

        // sub member
        protected XmlElement m_xmlData;

        // The current item is in the Edit Object
        protected bool m_pIsFavorites;

        public virtual Guid GetKey()
        {
            return m_guid;
        }

        /// <summary>
        /// Subclasses return their own type; IsType compares against this virtual result, so an
        /// override changes which type the record matches.
        /// </summary>
        public virtual RecordType GetRecordType()
        {
            return RecordType.RECORDTYPE_COMMON;
        }

        public virtual Boolean Load(XmlElement Parent)
        {
            return false;
        }

        public virtual Boolean Store(XmlElement Parent)
        {
            return false;
        }

        public Boolean SetDisplayName(string value)
        {
            m_pDisplayName = value;
            m_fModified = 1;

            return true;
        }

        public virtual void IncNSubRecord()
        {
            m_uNSRec++;
        }
        public virtual void DecNSubRecord()
        {
            // m_uNSRec is unsigned, so decrementing from 0 wraps to uint.MaxValue in the default
            // unchecked context.
            m_uNSRec--;
        }

        public virtual void SetNSubRecord(uint uNSRec)
        {
            m_uNSRec = uNSRec;
        }

        public virtual uint GetNSubRecord()
        {
            return m_uNSRec;
        }

        /// <summary>
        /// Clears the record to its empty state, including the Guid; m_uIndex and m_Reserved keep
        /// their values.
        /// </summary>
        public virtual void Reset()
        {

            m_guid = Guid.Empty;
            m_ftLastModified = DateTime.MinValue;
            m_fModified = 0;
            m_dwStatusFlags = 0;
            m_ftCreated = DateTime.MinValue;
            m_uDataType = 0;
            m_uNSRec = 0;
            m_pIsFavorites = false;

            m_pDisplayName = String.Empty;
            m_pDataID = String.Empty;
            m_xmlData = null;
        }

        public MCCMainRecord()
        {
            m_guid = Guid.Empty;
            m_ftLastModified = DateTime.MinValue;
            m_fModified = 0;
            m_dwStatusFlags = 0;
            m_ftCreated = DateTime.MinValue;
            m_uDataType = 0;
            m_uNSRec = 0;
            m_pIsFavorites = false;
        }

        public MCCMainRecord(Guid guid)
        {
            m_guid = guid;
            m_ftLastModified = DateTime.MinValue;
            m_fModified = 0;
            m_dwStatusFlags = 0;
            m_ftCreated = DateTime.MinValue;
            m_uDataType = 0;
            m_uNSRec = 0;
            m_pIsFavorites = false;
        }

        /// <summary>
        /// Reports whether any Set method ran since the last clear; passing true clears the flag
        /// after reading it, so a pending change is reported only once.
        /// </summary>
        public bool IsDirty(bool bReset = false)
        {
            bool bReturn = m_fModified != 0;
            if (bReset) m_fModified = 0;

            return bReturn;
        }
        public void CreateGUID()
        {
            m_guid = Guid.NewGuid();
        }
        public void SetGUID(Guid guid)
        {
            m_guid = guid;
        }
        public Guid GetGUID()
        {
            return m_guid;
        }
        public bool IsType(RecordType uRecordType)
        { return uRecordType == GetRecordType(); }

        public string GetDisplayName()
        { return m_pDisplayName; }
        public DateTime GetModified()
        { return m_ftLastModified; }
        public DateTime GetCreated()
        { return m_ftCreated; }
        public uint GetStatusFlags()
        { return m_dwStatusFlags; }
        public int GetIndex()
        { return m_uIndex; }
        public uint GetDataType()
        { return m_uDataType; }
        public string GetDataID()
        { return m_pDataID; }

        public bool SetModified(DateTime ftModified)
        {
            m_ftLastModified = ftModified;
            m_fModified = 1;

            return true;
        }
        public bool SetCreated(DateTime ftCreated)
        {
            m_ftCreated = ftCreated;
            m_fModified = 1;

            return true;
        }
        public bool SetStatusFlags(uint dwFlags)
        {
            m_dwStatusFlags = dwFlags;
            m_fModified = 1;

            return true;
        }
        public bool SetIndex(int uIndex)
        {
            m_uIndex = uIndex;
            m_fModified = 1;

            return true;
        }
        public bool SetDataType(uint uDataType)
        {
            m_uDataType = uDataType;
            m_fModified = 1;

            return true;
        }
        public bool SetDataID(String pDataID)
        {
            m_pDataID = pDataID;
            m_fModified = 1;

            return true;
        }

        public int compareModified(MCCMainRecord rOther)
        {
            return 0;
        }

        public int compareCreated(MCCMainRecord rOther)
        {
            return 0;
        }
    }

    // END CLASS MainRecord

    // Record Save/Load Helper.
    //
    internal class MCCMainTable
    {
        /// <summary>
        /// Index of the last used slot, -1 when the table is empty; GetRecordCount returns m_Index
        /// + 1.
        /// </summary>
        protected int m_Index;
        protected MCCMainRecord[] m_Records;
        public MCCMainTable()
        {
            m_Index = -1;
            m_Records = new MCCMainRecord[128];
        }

        public MCCMainRecord Get(int TID)
        {
            // Rejects negative indices and slots past the last used one, returning null rather
            // than throwing.
            if (TID < 0 || TID > m_Index || TID >= m_Records.Length) return null;

            return m_Records[TID];
        }

        /// <summary>
        /// Linear scan over the used slots; returns the first record with a matching Guid and sets
        /// TID, and leaves TID unchanged when none matches.
        /// </summary>
        public MCCMainRecord Get(Guid guid, ref int TID)
        {
            for (int i = 0; i <= m_Index; i++)
            {
                if (m_Records[i] != null && m_Records[i].GetGUID() == guid)
                {
                    TID = i;
                    return (m_Records[i]);
                }
            }

            return null;
        }

        public bool Delete(int TID)
        {
            // Shifts every slot after TID one place left across the whole array length, then
            // clears the vacated last slot so no stale reference remains.
            Array.Copy(m_Records, TID + 1, m_Records, TID, m_Records.Length - TID - 1);
            m_Records[m_Records.Length - 1] = null;
            m_Index--;

            return true;
        }

        public bool Add(MCCMainRecord record, ref int index)
        {
            // Grows only when the next slot would fall outside the array; for example, with 128
            // slots and m_Index 127 the table grows to 257.
            if (m_Index + 1 >= m_Records.Length)
            {
                int target = GetEnouphLength(m_Index + 2);
                ResizeRecords(target);
            }
            m_Records[m_Index + 1] = record;
            index = m_Index + 1;
            m_Index++;

            return true;
        }

        public bool Insert(MCCMainRecord record, int index)
        {
            // Any index past the end is clamped to an append at m_Index + 1.
            if (index > m_Index) index = m_Index + 1;

            // Asks for room for one more record; ResizeRecords ignores targets that already fit,
            // and when full grows to exactly the new count, e.g. 128 to 129, unlike the doubling
            // in Add.
            int target = m_Index + 2;
            ResizeRecords(target);

            if (index == m_Index + 1)
            {
                m_Records[m_Index + 1] = record;
                m_Index++;
            }
            else
            {
                // Moves slots index..m_Index one place right; Array.Copy handles the overlapping
                // source and destination as if copied through a temporary buffer.
                Array.Copy(m_Records, index, m_Records, index + 1, m_Index - index + 1);
                m_Records[index] = record;
                m_Index++;
            }

            return true;
        }


        public int GetRecordCount()
        {
            return m_Index + 1;
        }

        void ResizeRecords(int target)
        {
            if (target <= m_Records.Length) return;
            MCCMainRecord[] records = new MCCMainRecord[target];
            Array.Copy(m_Records, records, m_Records.Length);
            m_Records = records;
        }

        /// <summary>
        /// Doubles and adds one until the size exceeds target: 128 with target 129 gives 257.
        /// </summary>
        int GetEnouphLength(int target)
        {
            int size = m_Records.Length;

            while (size <= target)
            {
                size = (size * 2) + 1;
            }

            return size;
        }
    }
}
