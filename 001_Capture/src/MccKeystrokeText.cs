/*
 * Holds one keystroke caption as plain data: the text, a separately stored text length, the font
 * family and size, font and background colours as 32-bit values with their own float alphas, and
 * the start and end times of the caption. Every property is a bare get and set, so nothing keeps
 * these values consistent with one another.
 */
using System;

namespace Capture
{
    public class MccKeystrokeText : IDisposable
    {
        #region Data Members

        private string m_sFontFamily = null;
        private int    m_nFontSize   = 0;

        /// <summary>
        /// The colours are raw 32-bit values and their alphas are kept in separate floats, so a
        /// reader has to combine the two pairs itself.
        /// </summary>
        private UInt32 m_uFontColor;
        private UInt32 m_uBackColor;
        private float  m_fFontColorAlpha;
        private float  m_fBackgroundColorAlpha;

        /// <summary>
        /// Both times start at 0 and neither setter checks them against the other, so an EndTime
        /// earlier than StartTime is stored as given.
        /// </summary>
        private double m_dStartTime = 0;
        private double m_dEndTime   = 0;

        /// <summary>
        /// TextLen is not derived from KeystrokeText; setting one leaves the other unchanged, so a
        /// caller that changes the text must update the length too.
        /// </summary>
        private int    m_nTextLen = 0;
        private string m_pKeystrokeText = null;

        #endregion

        public MccKeystrokeText()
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

        #region Properties

        public string FontFamily
        {
            get { return  m_sFontFamily; }
            set { m_sFontFamily = value; }
        }

        public int FontSize
        {
            get { return  m_nFontSize; }
            set { m_nFontSize = value; }
        }

        public UInt32 FontColor
        {
            get { return  m_uFontColor; }
            set { m_uFontColor = value; }
        }

        public UInt32 BackColor
        {
            get { return  m_uBackColor; }
            set { m_uBackColor = value; }
        }

        public int TextLen
        {
            get { return  m_nTextLen; }
            set { m_nTextLen = value; }
        }

        public string KeystrokeText
        {
            get { return  m_pKeystrokeText; }
            set { m_pKeystrokeText = value; }
        }

        public double StartTime
        {
            get { return  m_dStartTime; }
            set { m_dStartTime = value; }
        }

        public double EndTime
        {
            get { return  m_dEndTime; }
            set { m_dEndTime = value; }
        }
        public float FontColorAlpha
        {
            get { return  m_fFontColorAlpha; }
            set { m_fFontColorAlpha = value; }
        }
        public float BackgroundColorAlpha
        {
            get { return  m_fBackgroundColorAlpha; }
            set { m_fBackgroundColorAlpha = value; }
        }

        #endregion
    }
}
