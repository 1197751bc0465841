using System;

namespace Capture
{
    /// <summary>
    /// The engine half of FrameData: each FrameData holds one reference on its sample buffer.
    /// </summary>
    public partial class FrameData
    {
        internal unsafe FrameData(ISampleBuffer* sample)
        {
            this.buffer = sample;
            this.width = sample->Width;
            this.height = sample->Height;
            this.timestamp = 0L;
        }

        /// <summary>
        /// Shares the other frame's buffer and takes a reference of its own, so each is released
        /// on its own.
        /// </summary>
        public unsafe FrameData(FrameData frame)
        {
            this.buffer = frame.buffer;
            this.width = frame.width;
            this.height = frame.height;
            this.timestamp = frame.timestamp;
            MCESample.AddRef(this.buffer);
        }

        /// <summary>
        /// Drops this frame's reference; the buffer is cleared, so a later Dispose does nothing.
        /// </summary>
        public unsafe void Release()
        {
            MCESample.Release(this.buffer);
            this.buffer = null;
        }

        /// <summary>Copies height rows of width * 4 BGRA bytes to dst.</summary>
        public unsafe void ReadBuffer(IntPtr dst)
        {
            if (this.buffer != null)
                MCESample.CopyTo(this.buffer, dst);
        }
    }

    /// <summary>
    /// The engine half of FrameInfo. A FrameInfo made from a FrameData shares its buffer without
    /// a reference; AddRef takes one, and each AddRef is matched by a Release. The pointer stays
    /// set after Release, because the program re-adds the same FrameInfo to its cache.
    /// </summary>
    public partial class FrameInfo
    {
        public unsafe void AddRef()
        {
            MCESample.AddRef(this.buffer);
        }

        public unsafe void Release()
        {
            MCESample.Release(this.buffer);
        }

        public unsafe int GetWidth()
        {
            return this.buffer == null ? 0 : this.buffer->Width;
        }

        public unsafe int GetHeight()
        {
            return this.buffer == null ? 0 : this.buffer->Height;
        }
    }
}
