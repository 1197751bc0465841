/*
 * Holds one title caption as plain data: the text and a separately stored length, the font family,
 * size, weight, italic and underline flags, a 32-bit font colour with a float alpha, a left and
 * top position as percentages, an animation type, a speed, an alignment and a list of 32-bit
 * charset values. Field initialisers give null text, font family and charset list, 0 for the
 * numbers and false for the flags, and the constructor adds nothing to that. Every property is a
 * bare get and set, so ranges, units and the link between text and length are left to callers.
 */
using System;
using System.Collections.Generic;

namespace Capture
{
    public class MccTitleText : IDisposable
    {
        private string m_sFontFamily = null;
        private int    m_nFontSize   = 0;

        private UInt32 m_uFontColor;
        private float  m_fFontColorAlpha;

        /// <summary>
        /// Weight is an int and italic and underline are separate bools, so each style setting can
        /// be changed without touching the others.
        /// </summary>
        private int  m_nFontWeight   = 0;
        private bool m_bFontIsItalic = false;
        private bool m_bFontIsUnderline = false;

        /// <summary>
        /// TextLen is stored on its own and is not recomputed when TitleText changes, so the two
        /// must be kept in step by the caller.
        /// </summary>
        private int    m_nTextLen = 0;
        private string m_pTitleText = null;

        /// <summary>
        /// These percentages are doubles starting at 0.0, unlike MccClip's float percentages, and
        /// neither setter checks for a range.
        /// </summary>
        private double m_dLeftPercent = 0.0;
        private double m_dTopPercent   = 0.0;
        /// <summary>
        /// AnimationType, Speed and Alignment are plain ints that start at 0 and are never checked
        /// against a set of allowed values.
        /// </summary>
        private int    m_nAnimationType = 0;
        private int    m_nSpeed       = 0;

        private int    m_nAlignment = 0;
        /// <summary>
        /// Starts null, so code that reads CharsetList must check for null before walking it; the
        /// setter keeps the caller's list by reference, not a copy.
        /// </summary>
        private List<UInt32> m_CharsetList = null;

        public MccTitleText()
        {

        }
        #region Dispose pateron

        private void Release()
        {
        }

        protected virtual void Dispose(bool bDisposing)
        {
            // if disposing
            if (bDisposing)
            {
                // release resource
                this.Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region properties
        public string FontFamily
        {
            get { return m_sFontFamily; }
            set { m_sFontFamily = value; }
        }

        public int FontSize
        {
            get { return m_nFontSize; }
            set { m_nFontSize = value; }
        }

        public UInt32 FontColor
        {
            get { return m_uFontColor; }
            set { m_uFontColor = value; }
        }

        public int FontWeight
        {
            get { return m_nFontWeight; }
            set { m_nFontWeight = value; }
        }

        public bool FontIsItalic
        {
            get { return m_bFontIsItalic; }
            set { m_bFontIsItalic = value; }
        }

        public bool FontIsUnderline
        {
            get { return m_bFontIsUnderline; }
            set { m_bFontIsUnderline = value; }
        }

        public int TextLen
        {
            get { return m_nTextLen; }
            set { m_nTextLen = value; }
        }

        public string TitleText
        {
            get { return m_pTitleText; }
            set { m_pTitleText = value; }
        }

        public double LeftPercent
        {
            get { return m_dLeftPercent; }
            set { m_dLeftPercent = value; }
        }

        public double TopPercent
        {
            get { return m_dTopPercent; }
            set { m_dTopPercent = value; }
        }

        public int Speed
        {
            get { return m_nSpeed; }
            set { m_nSpeed = value; }
        }

        public int AnimationType
        {
            get { return m_nAnimationType; }
            set { m_nAnimationType = value; }
        }

        public int Alignment
        {
            get { return m_nAlignment; }
            set { m_nAlignment = value; }
        }
        public List<UInt32> CharsetList
        {
            get { return m_CharsetList; }
            set { m_CharsetList = value; }
        }
        public float FontColorAlpha
        {
            get { return m_fFontColorAlpha; }
            set { m_fFontColorAlpha = value; }
        }
        #endregion
    }
}
