/*
 * Describes one transition effect item and produces its animated preview as a GIF encoder. A
 * shared pair of default input images, A and B, is decoded once into static pixel buffers by
 * LoadDefaultPNGAsync. LoadAnimatedBMP passes those buffers to TXManager and asks it for frames of
 * the transition in FileName for the chosen direction. The static load must run first, or
 * TXManager receives null buffers and a zero size.
 */
using IPPCS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Transition;

namespace MultiCamCaptureEditor.Model
{
    public class TxItemModel
    {
        #region Fields
        private string _fileName;
        private int _direction;
        private string _txName;
        private int _directionAttr;
        private GifBitmapEncoder _gifEncoder;

        // Transition 的原始 A, B 输入图
        static byte[] BMP_TX_DEFAULT_A = null;
        static byte[] BMP_TX_DEFAULT_B = null;
        static int WIDTH = 0;
        static int HEIGHT = 0;
        #endregion
        #region Constructors

        static readonly string PATH_TX_DEFAULT_PNG_A = AppDomain.CurrentDomain.BaseDirectory + @"Assets\DefaultBMP\VA320.PNG";
        static readonly string PATH_TX_DEFAULT_PNG_B = AppDomain.CurrentDomain.BaseDirectory + @"Assets\DefaultBMP\VB320.PNG";

        public TxItemModel() { }

        /// <summary>
        /// Copies the fields; GifEncoder is a reference, so both items then share one encoder
        /// object.
        /// </summary>
        public TxItemModel(TxItemModel item)
        {
            _txName = item.TxName;
            _fileName = item.FileName;
            _direction = item.Direction;
            _gifEncoder = item.GifEncoder;
            _directionAttr = item.DirectionAttr;
        }
        #endregion
        #region Public Properties
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        public int Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
        public int DirectionAttr
        {
            get { return _directionAttr; }
            set { _directionAttr = value; }
        }
        public GifBitmapEncoder GifEncoder {
            get { return _gifEncoder; }
            set { _gifEncoder = value; }
        }
        public string TxName
        {
            get { return _txName; }
            set { _txName = value; }
        }
        #endregion

        #region Transition Image Helper

        /// <summary>
        /// Decodes both PNGs keeping their own pixel format, and copies the first frame of each
        /// into a byte buffer with no row padding.
        /// </summary>
        public static void LoadDefaultPNGAsync()
        {
            Stream FileStream; Stream FileStream1;
            FileStream = new FileStream(PATH_TX_DEFAULT_PNG_A, FileMode.Open, FileAccess.Read, FileShare.Read);
            PngBitmapDecoder TextureImg = new PngBitmapDecoder(FileStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            BitmapSource TextureImgSource = TextureImg.Frames[0];

            // Bytes per row, rounding bits per pixel up to whole bytes: a 320-pixel row gives 320
            // * 4 = 1280 at 32 bits per pixel and 320 * 3 = 960 at 24 bits.
            int Stride = TextureImgSource.PixelWidth * ((TextureImgSource.Format.BitsPerPixel + 7) / 8);

            var BufferSize = TextureImgSource.PixelHeight * Stride;

            BMP_TX_DEFAULT_A = new byte[BufferSize];
            TextureImgSource.CopyPixels(BMP_TX_DEFAULT_A, Stride, 0);

            FileStream1 = new FileStream(PATH_TX_DEFAULT_PNG_B, FileMode.Open, FileAccess.Read, FileShare.Read);
            PngBitmapDecoder TextureImg1 = new PngBitmapDecoder(FileStream1, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            BitmapSource TextureImgSource1 = TextureImg1.Frames[0];

            Stride = TextureImgSource1.PixelWidth * ((TextureImgSource1.Format.BitsPerPixel + 7) / 8);

            BMP_TX_DEFAULT_B = new byte[TextureImgSource.PixelHeight * Stride];
            TextureImgSource1.CopyPixels(BMP_TX_DEFAULT_B, Stride, 0);

            // The shared size comes from image A alone, and TXManager receives it for both
            // buffers.
            WIDTH = TextureImgSource.PixelWidth;
            HEIGHT = TextureImgSource.PixelHeight;
        }

        public bool LoadAnimatedBMP()
        {
            List<BitmapSource> pBitmapSource = new List<BitmapSource>();

            TXManager.SetDefaultBMP(BMP_TX_DEFAULT_A, BMP_TX_DEFAULT_B, WIDTH, HEIGHT);
            // Direction becomes a one-bit mask, so direction 3 gives 1 << 3 = 8. C# uses only the
            // low six bits of a ulong shift count, so the meaningful directions are 0 to 63.
            ulong txMirrorDirection = 1ul << _direction;

            // On failure GifEncoder keeps its previous value.
            if (!TXManager.CreateAnimatedBMP(_fileName, pBitmapSource, txMirrorDirection))
                return false;

            // Each bitmap becomes one GIF frame, in the order TXManager produced them.
            var gifEncoder = new GifBitmapEncoder();
            foreach (var b in pBitmapSource)
            {
                gifEncoder.Frames.Add(BitmapFrame.Create(b));
            }

            GifEncoder = gifEncoder;
            return true;
        }

        #endregion

    }
}
