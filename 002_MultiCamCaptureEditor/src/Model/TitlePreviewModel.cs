/*
 * Renders a small fixed-size preview image of a title's text from a private copy of a TitleText
 * taken at construction. The constructor copies the source, uses its font family as the display
 * name and draws the preview once, so later changes to the caller's TitleText never reach the
 * bitmap. The parameterless constructor leaves the source null, and the bitmap then stays blank.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Globalization;
using Media = System.Windows.Media;

namespace MultiCamCaptureEditor.Model
{
    class TitlePreviewModel
    {
        #region Fields
        private static int WIDTH = 120;
        private static int HEIGHT = 88;
        string _name;
        /// <summary>
        /// Allocated for every instance at 96 DPI in premultiplied BGRA before any drawing; the
        /// drawing step renders into this same bitmap.
        /// </summary>
        RenderTargetBitmap _previewBitmap = new RenderTargetBitmap(WIDTH, HEIGHT, 96, 96, PixelFormats.Pbgra32);
        TitleText _titleSource;
        #endregion

        #region Constructor
        public TitlePreviewModel() { }
        public TitlePreviewModel(TitleText titleText)
        {
            _titleSource = new TitleText(titleText);
            _name = titleText.FontFamily;
            _createPreivewBitmap();
        }
        #endregion

        #region Public Property
        public RenderTargetBitmap PreviewBitmap
        {
            get { return _previewBitmap; }
        }

        public TitleText TitleSource
        {
            get { return _titleSource; }
        }

        public string Name
        {
            get { return _name; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Draws the text into a visual and renders that visual onto the existing bitmap. The text
        /// wraps and is centred horizontally within the bitmap width, and the start point centres
        /// the block vertically: text 20 pixels tall gives y = (88 - 20) / 2 = 34.
        /// </summary>
        private void _createPreivewBitmap()
        {
            if (_titleSource == null)
                return;
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                SolidColorBrush brush = new SolidColorBrush(_titleSource.FontColor);
                FormattedText formatText = new FormattedText(_titleSource.TextStr, CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface(_titleSource.FontFamily), _titleSource.FontSize, brush);
                formatText.MaxTextWidth = WIDTH;
                formatText.MaxTextHeight = HEIGHT;
                formatText.TextAlignment = TextAlignment.Center;
                drawingContext.DrawText(formatText, new Point(0, (HEIGHT - formatText.Height) / 2));
            }
            _previewBitmap.Render(drawingVisual);
        }
        #endregion
    }
}
