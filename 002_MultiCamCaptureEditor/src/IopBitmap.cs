using System;
using System.Windows.Interop;
using System.Windows.Media;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// A 32-bit pixel buffer in a memory section, shown through an InteropBitmap over the same
    /// memory. FrameData.ReadBuffer writes a frame into RawData, and IoBitmap.Invalidate then
    /// shows it. Rows are Width * 4 bytes, blue first; the fourth byte is not shown.
    /// </summary>
    public class IopBitmap : IDisposable
    {
        private const uint PAGE_READWRITE = 0x04;
        private const uint FILE_MAP_ALL_ACCESS = 0xF001F;
        private IntPtr _section;

        public IopBitmap(int width, int height)
        {
            Width = width;
            Height = height;
            uint size = (uint)(width * height * 4);
            // A handle of -1 backs the section with the paging file instead of a disk file.
            _section = NativeMethods.CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PAGE_READWRITE, 0, size, null);
            RawData = NativeMethods.MapViewOfFile(_section, FILE_MAP_ALL_ACCESS, 0, 0, size);
            IoBitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(_section, width, height, PixelFormats.Bgr32, width * 4, 0);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public IntPtr RawData { get; private set; }
        public InteropBitmap IoBitmap { get; private set; }

        /// <summary>
        /// Frees the view and the section. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (RawData != IntPtr.Zero)
            {
                NativeMethods.UnmapViewOfFile(RawData);
                RawData = IntPtr.Zero;
            }
            if (_section != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(_section);
                _section = IntPtr.Zero;
            }
        }
    }
}
