/*
 * Holds the settings of one chroma key effect: the key colour as three bytes, colour tolerance,
 * transparency and softness as doubles, on/off flags for applying, updating the image, a
 * transparent back and an inverted key, the camera's actual size and a full file name. MccClip
 * carries one of these objects through its Chromakey property. Every property is a plain get and
 * set over a private field, with no checks and no side effects, so any range or consistency rule
 * must be kept by the code that sets the values.
 */
using System;

namespace Capture
{
    public sealed class ChromaKeyInfo : IDisposable
    {
        /// <summary>
        /// class members
        /// </summary>
        bool bApply;
        double dColorTolerance;
        double dTransparency;
        double dSoftness;
        byte byteR;
        byte byteG;
        byte byteB;
        int nCameraActHeight;
        int nCameraActWidth;
        string strFullFileName;
        bool bUpdateImage;
        bool bIsTransparentBack;
        bool bIsInvertKey;

        #region constructure, destructure

        /// <summary>
        /// Starts with the effect off, a black key colour (0, 0, 0), zero tolerance, zero
        /// transparency, zero camera size and a null file name; fields not assigned here keep the
        /// language defaults, so Softness is 0 and UpdateImage, IsTransparentBack and IsInvertKey
        /// are false.
        /// </summary>
        public ChromaKeyInfo()
        {
            bApply = false;
            dColorTolerance = 0;
            dTransparency = 0;
            byteR = 0;
            byteG = 0;
            byteB = 0;
            nCameraActHeight = 0;
            nCameraActWidth = 0;
            strFullFileName = null;
        }

        private void Release()
        {
        }
        #endregion

        #region IDisposable Members - Dispose patern

        /// <summary>
        /// Dispose(true) only calls Release, which does no work here, so every setting can still be
        /// read after Dispose.
        /// </summary>
        protected void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                this.Release();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// class members
        /// </summary>
        public bool Apply
        {
            get { return bApply; }
            set { bApply = value; }
        }

        /// <summary>
        /// A double with no range check, so negative or very large tolerances are stored exactly as
        /// given.
        /// </summary>
        public double ColorTolerance
        {
            get { return dColorTolerance; }
            set { dColorTolerance = value; }
        }

        public double Transparency
        {
            get { return dTransparency; }
            set { dTransparency = value; }
        }

        public double Softness
        {
            get { return dSoftness; }
            set { dSoftness = value; }
        }

        /// <summary>
        /// R, G and B are bytes, so each channel of the key colour can only hold 0 to 255; a value
        /// outside that range must be clamped or converted before it reaches this setter.
        /// </summary>
        public byte R
        {
            get { return byteR; }
            set { byteR = value; }
        }

        public byte G
        {
            get { return byteG; }
            set { byteG = value; }
        }

        public byte B
        {
            get { return byteB; }
            set { byteB = value; }
        }

        public int CameraActHeight
        {
            get { return nCameraActHeight; }
            set { nCameraActHeight = value; }
        }

        public int CameraActWidth
        {
            get { return nCameraActWidth; }
            set { nCameraActWidth = value; }
        }

        public string FullFileName
        {
            get { return strFullFileName; }
            set { strFullFileName = value; }
        }

        public bool UpdateImage
        {
            get { return bUpdateImage; }
            set { bUpdateImage = value; }
        }

        public bool IsTransparentBack
        {
            get { return bIsTransparentBack; }
            set { bIsTransparentBack = value; }
        }

        public bool IsInvertKey
        {
            get { return bIsInvertKey; }
            set { bIsInvertKey = value; }
        }

        #endregion

    }
}
