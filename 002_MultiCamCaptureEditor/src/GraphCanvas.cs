using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MultiCamCaptureEditor
{
	/// <summary>
	/// A line series of a waveform: its pen and its figures.
	/// </summary>
	public class GraphSeries
	{
		public Brush PathBrush { get; set; }
		public double StrokeThickness { get; set; }
		public GraphSeriesRenderData RenderData { get; set; }
	}

	/// <summary>
	/// The figures of a series. X is in pixels; Y is a 16-bit audio sample. The series' pen is read
	/// when the canvas draws.
	/// </summary>
	public class GraphSeriesRenderData
	{
		public List<SeriesFigure> Figures { get; private set; }

		public GraphSeriesRenderData(GraphSeries series)
		{
			Figures = new List<SeriesFigure>();
		}

		public void StartFigure(System.Drawing.Point point)
		{
			SeriesFigure figure = new SeriesFigure();
			figure.Points.Add(point);
			Figures.Add(figure);
		}

		public void LineTo(System.Drawing.Point point)
		{
			Figures[Figures.Count - 1].Points.Add(point);
		}
	}

	/// <summary>
	/// Draws a series into a bitmap off the UI thread and hands the bitmap to SetInteropBitmap on
	/// the thread that created the canvas.
	/// </summary>
	public class GraphCanvas
	{
		/// <summary>GDI+ draws no wider bitmap; the waveform is cut off there.</summary>
		private const int MaxImageWidth = 32767;

		private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

		public Action<InteropBitmap> SetInteropBitmap { get; set; }

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Samples are scaled so full scale fills the height, with silence on the middle line, on
		/// an opaque light background.
		/// </summary>
		public void UpdateImageAsync(GraphSeries series, double width, int height)
		{
			// The brush belongs to this thread, so its colour is read before the work starts.
			Color color = ((SolidColorBrush)series.PathBrush).Color;
			float thickness = (float)series.StrokeThickness;
			List<SeriesFigure> figures = series.RenderData.Figures;
			int imageWidth = Math.Max(1, Math.Min(MaxImageWidth, (int)Math.Ceiling(width)));

			Task.Run(() =>
			{
				IntPtr hBitmap;
				using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(imageWidth, height))
				{
					using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
					using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness))
					{
						graphics.Clear(System.Drawing.Color.LightGray);
						foreach (SeriesFigure figure in figures)
						{
							if (figure.Points.Count < 2)
								continue;
							System.Drawing.PointF[] points = new System.Drawing.PointF[figure.Points.Count];
							for (int i = 0; i < points.Length; i++)
							{
								points[i] = new System.Drawing.PointF(figure.Points[i].X, height / 2f - figure.Points[i].Y * (height / 2f) / 32768f);
							}
							graphics.DrawLines(pen, points);
						}
					}
					hBitmap = bitmap.GetHbitmap();
				}

				_dispatcher.BeginInvoke(new Action(() =>
				{
					InteropBitmap image = (InteropBitmap)Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
					DeleteObject(hBitmap);
					SetInteropBitmap(image);
				}));
			});
		}
	}
}
