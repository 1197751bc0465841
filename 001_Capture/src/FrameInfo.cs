using System;
using System.Linq;

namespace Capture
{
    #region FrameInfo
    public partial class FrameInfo : IDisposable
    {
        /// <summary>
        /// frame buffer acquired from the frame
        /// </summary>
        unsafe public ISampleBuffer* buffer;
        /// <summary>
        /// scale size
        /// </summary>
        public double scale_width;
        /// <summary>
        /// scale size
        /// </summary>
        public double scale_height;
        /// <summary>
        /// left position (percent)
        /// </summary>
        public double left;
        /// <summary>
        /// top position (percent)
        /// </summary>
        public double top;
        /// <summary>
        /// capture the draw layer
        /// </summary>
        public int layer;
        /// <summary>
        /// sample id
        /// </summary>
        public ulong id;

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        unsafe public FrameInfo(FrameData sample)
        {
            // The pointer value is copied, so this frame and the sample refer to the same buffer.
            // A null sample leaves the buffer null.
            buffer = sample == null ? null : sample.buffer;
            // Defaults are a scale factor of 1.0, left and top of 0, layer 0 and id 0 until a
            // caller changes them.
            scale_width = 1.0;
            scale_height = 1.0;
            left = 0.0;
            top = 0.0;
            layer = 0;
            id = 0;
        }
        #endregion

        #region methods
        /// <summary>
        /// Values are stored as given, with no range check. w and h go to the scale fields, and l
        /// and t go to the percent offsets.
        /// </summary>
        public void SetPIPPositionPercentage(double w, double h, double l, double t)
        {
            scale_width = w;
            scale_height = h;
            left = l;
            top = t;
        }
        /// <summary>
        /// ISampleBuffer detach
        /// </summary>
        unsafe public ISampleBuffer* DetachBuffer()
        {
            // Clearing the field hands the pointer to the caller, so this frame no longer refers
            // to it. A second call returns null.
            ISampleBuffer* b = buffer;
            buffer = null;
            return b;
        }
        #endregion

        #region Dispose pateron

        /// <summary>
        /// Only the bDisposing path does any work. With bDisposing false, nothing is released.
        /// </summary>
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
    }
    #endregion // end of FrameInfo
}
