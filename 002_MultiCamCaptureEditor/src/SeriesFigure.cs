/*
 * Holds an ordered list of System.Drawing points, empty at construction.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MultiCamCaptureEditor
{
	public class SeriesFigure
	{
		public List<Point> Points { get; set; }

		public SeriesFigure()
		{
			Points = new List<Point>();
		}
	}
}
