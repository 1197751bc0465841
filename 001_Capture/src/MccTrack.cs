/*
 * Holds one track's layout rectangle (left, top, width, height), its type, a 64-bit identifier, a
 * flag and its list of clips, each exposed as a plain get/set property. Disposal uses the standard
 * pattern: the public Dispose calls the protected overload with true, which is what reaches
 * ReleaseResources.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Capture
{
    public class MccTrack : IDisposable
    {
        private double width;
        private double height;
        private double left;
        private double top;
        private MCCTrackType type;
        private ulong m_uID;
        int seek2ClipsFlag;
        /// <summary>
        /// Stays null until a list is assigned through Clips, since the constructor never creates
        /// one.
        /// </summary>
        private List<MccClip> m_Clips;

        public MccTrack()
        {
            // Starts at zero and changes only through the Seek2ClipsFlag setter.
            seek2ClipsFlag = 0;
        }

        public ulong UID
        {
            get { return m_uID; }
            set { m_uID = value; }
        }

        public List<MccClip> Clips
        {
            get { return m_Clips; }
            set { m_Clips = value; }
        }

        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public double Left
        {
            get { return left; }
            set { left = value; }
        }

        public double Top
        {
            get { return top; }
            set { top = value; }
        }

        public MCCTrackType Type
        {
            get { return type; }
            set { type = value; }
        }

        public int Seek2ClipsFlag
        {
            get { return seek2ClipsFlag; }
            set { seek2ClipsFlag = value; }
        }

        private void ReleaseResources()
        {
        }

        /// <summary>
        /// The bool is marshalled as a one-byte value, and ReleaseResources runs only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseResources();
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to finalize this object, since cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
