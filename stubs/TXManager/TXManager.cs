// Stand-in for the outside transition renderer (TXManager), which renders a transition effect
// file over two input images. This stand-in cannot read effect files: for every effect it draws
// image B sliding in over image A from the side that the direction mask names.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Transition
{
    public static class TXManager
    {
        private const int FRAME_COUNT = 8;

        private static BitmapSource _imageA;
        private static BitmapSource _imageB;

        /// <summary>
        /// Takes the two input images as raw pixel rows of width x height, both in the same
        /// format; the bytes per pixel follow from the length of A.
        /// </summary>
        public static void SetDefaultBMP(byte[] bufferA, byte[] bufferB, int width, int height)
        {
            _imageA = null;
            _imageB = null;
            if (bufferA == null || bufferB == null || width <= 0 || height <= 0)
                return;
            int bytesPerPixel = bufferA.Length / (width * height);
            PixelFormat format = bytesPerPixel == 4 ? PixelFormats.Bgra32 : bytesPerPixel == 3 ? PixelFormats.Bgr24 : PixelFormats.Gray8;
            int stride = width * bytesPerPixel;
            _imageA = BitmapSource.Create(width, height, 96, 96, format, null, bufferA, stride);
            _imageB = BitmapSource.Create(width, height, 96, 96, format, null, bufferB, stride);
        }

        /// <summary>
        /// Adds the frames of the transition from A to B to frames. The direction mask has one bit:
        /// 1 right, 2 down, 4 left, 8 up; B enters moving that way. False when no images are set.
        /// </summary>
        public static bool CreateAnimatedBMP(string fileName, List<BitmapSource> frames, ulong direction)
        {
            if (_imageA == null || _imageB == null)
                return false;
            double width = _imageA.PixelWidth;
            double height = _imageA.PixelHeight;
            for (int i = 1; i <= FRAME_COUNT; i++)
            {
                double progress = (double)i / (FRAME_COUNT + 1);
                Vector offset;
                if (direction == 2)
                    offset = new Vector(0, (progress - 1) * height);
                else if (direction == 4)
                    offset = new Vector((1 - progress) * width, 0);
                else if (direction == 8)
                    offset = new Vector(0, (1 - progress) * height);
                else
                    offset = new Vector((progress - 1) * width, 0);

                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawImage(_imageA, new Rect(0, 0, width, height));
                    context.DrawImage(_imageB, new Rect(new Point(offset.X, offset.Y), new Size(width, height)));
                }
                RenderTargetBitmap frame = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
                frame.Render(visual);
                frame.Freeze();
                frames.Add(frame);
            }
            return true;
        }
    }
}
