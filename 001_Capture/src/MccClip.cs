/*
 * Describes one clip as plain data: its source and Tx file names, ids of the clip itself, its
 * source, its Tx and the clips to its left and right, its start, duration and original duration,
 * its timeline start, frame rate, rotation, type and direction. It can also hold a list of title
 * texts, a list of keystroke texts, one ChromaKeyInfo and a left, top and width given as
 * percentages. Every property is a bare get and set over a private field, so nothing is derived or
 * checked here; timings, ids and percentages are only as consistent as the caller makes them. The
 * lists and the chroma key object are stored by reference, so a caller that changes them later
 * changes what this clip sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Capture
{
    public class MccClip : IDisposable
    {
        #region constructor
        /// <summary>
        /// Sets the regular flag to true, leaves the chroma key null, sets the source clip id to
        /// UInt64.MaxValue rather than the default 0, and starts the Tx degree at 0 and not fixed;
        /// every other id, time and percentage keeps its language default of 0.
        /// </summary>
        public MccClip()
        {
            m_bRegular = true;
            m_pChromakey = null;
            m_uSourceClipId = UInt64.MaxValue;
            m_bFixedTxDegree = false;
            m_dTxDegree = 0;
        }
        #endregion

        #region Dispose pateron

        private void Release()
        {
        }

        /// <summary>
        /// Release does no work, so disposing a clip does not dispose its ChromaKeyInfo and does
        /// not touch the title and keystroke lists; each of those has to be disposed by whoever
        /// owns it.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // bDisposing = true the called from user Clientside
                this.Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Source Clip File Name
        /// </summary>
        private string m_strFileName;
        public string StrFileName
        {
            get { return m_strFileName; }
            set { m_strFileName = value; }
        }

        /// <summary>
        /// ClipID
        /// </summary>
        private ulong m_uID;
        public ulong uID
        {
            get { return m_uID; }
            set { m_uID = value; }
        }

        private string m_strTxFileName;
        public string StrTxFileName
        {
            get { return m_strTxFileName; }
            set { m_strTxFileName = value; }
        }
       /// <summary>
       /// Starts at UInt64.MaxValue, not 0, so a test of the form "id == 0" does not find a clip
       /// whose source id was never set.
       /// </summary>
       private ulong m_uSourceClipId;
        public ulong uSourceClipId
        {
            get { return m_uSourceClipId; }
            set { m_uSourceClipId = value; }
        }
       private ulong m_uTXID;
        public ulong TXID
        {
            get { return m_uTXID; }
            set { m_uTXID = value; }
        }

        private ulong m_uLeftClipID;
        public ulong LeftClipID
        {
            get { return m_uLeftClipID; }
            set { m_uLeftClipID = value; }
        }
        private ulong m_uRightClipID;
        public ulong RightClipID
        {
            get { return m_uRightClipID; }
            set { m_uRightClipID = value; }
        }
        /// <summary>
        /// Clip StartPosition
        /// </summary>
        private double m_uStartPos;
        /// <summary>
        /// Holds a double even though the name carries a "U" prefix, so fractional positions are
        /// kept; the unit is whatever the caller uses, and no value is checked against UDuration or
        /// OriginalDuration.
        /// </summary>
        public double UStartPos
        {
            get { return m_uStartPos; }
            set { m_uStartPos = value; }
        }
        /// <summary>
        /// Duration
        /// </summary>
        private double m_uDuration;
        public double UDuration
        {
            get { return m_uDuration; }
            set { m_uDuration = value; }
        }

        /// <summary>
        /// Starts at 0 and is separate from UDuration; setting either one never changes the other.
        /// </summary>
        private double m_dOriginalDuration = 0;
        public double OriginalDuration
        {
            get { return m_dOriginalDuration; }
            set { m_dOriginalDuration = value; }
        }

        /// <summary>
        /// TimeLine Start Position
        /// </summary>
        private double m_uTLStartPos;
        public double UTLStartPos
        {
            get { return m_uTLStartPos; }
            set { m_uTLStartPos = value; }
        }

        private double m_dFrameRate;
        public double DFrameRate
        {
            get { return m_dFrameRate; }
            set { m_dFrameRate = value; }
        }
        private bool m_bRegular = true;
        public bool IsRegularClip
        {
            get { return m_bRegular; }
            set { m_bRegular = value; }
        }
        
        /// <summary>
        /// rotate degree
        /// </summary>
        private int m_degree = 0;
        /// <summary>
        /// RotateDegree is an int, while TxDegree below is a double; the two are stored
        /// independently and neither is limited to any range.
        /// </summary>
        public int RotateDegree
        {
            get { return m_degree; }
            set { m_degree = value; }
        }
        
        private bool m_bFixedTxDegree;
        public bool FixedTxDegree
        {
            get { return m_bFixedTxDegree; }
            set { m_bFixedTxDegree = value; }
        }
        private double m_dTxDegree;
        public double TxDegree
        {
            get { return m_dTxDegree; }
            set { m_dTxDegree = value; }
        }

        private MCCClipType m_type;
        public MCCClipType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Starts null and stays null until a list is assigned, so code that walks TitleTexts or
        /// KeystrokeTexts has to check for null first; the setter stores the caller's list itself,
        /// not a copy.
        /// </summary>
        private List<MccTitleText> m_TitleTexts = null;
        public List<MccTitleText> TitleTexts
        {
            get { return m_TitleTexts; }
            set { m_TitleTexts = value; }
        }

        private List<MccKeystrokeText> m_KeystrokeTexts;
        public List<MccKeystrokeText> KeystrokeTexts
        {
            get { return m_KeystrokeTexts; }
            set { m_KeystrokeTexts = value; }
        }

        private UInt64 m_dwDirection;
        public UInt64 Direction
        {
            get { return m_dwDirection; }
            set { m_dwDirection = value; }
        }


        /// <summary>
        /// Null unless a caller assigns one in the constructor's place; a clip with no chroma key
        /// keeps this null, so readers have to check for it before reading the key settings.
        /// </summary>
        private ChromaKeyInfo m_pChromakey = null;
        public ChromaKeyInfo Chromakey
        {
            get { return m_pChromakey; }
            set { m_pChromakey = value; }
        }

        /// <summary>
        /// These percentages are floats, unlike the double percentages of MccTitleText, and none is
        /// checked against a 0 to 100 or 0 to 1 range.
        /// </summary>
        private float m_dLeftPercent;
        private float m_dTopPercent;
        private float m_dWidthPercent;

        public float LeftPercent
        {
            get { return m_dLeftPercent; }
            set { m_dLeftPercent = value; }
        }

        public float TopPercent
        {
            get { return m_dTopPercent; }
            set { m_dTopPercent = value; }
        }
        
        public float WidthPercent
        {
            get { return m_dWidthPercent; }
            set { m_dWidthPercent = value; }
        }

        #endregion
    }
}
