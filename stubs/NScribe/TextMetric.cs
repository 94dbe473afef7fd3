// Stand-in for NScribe (not served by any registry): the metrics of a font on a graphics, in the
// graphics' page unit: the height of a line and the average width of a character.
using System;
using System.Drawing;

namespace NScribe
{
	public class TextMetric : IDisposable
	{
		public TextMetric(Font font, Graphics graphics)
		{
			Height = font.GetHeight(graphics);
			const string sample = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			AveCharWidth = graphics.MeasureString(sample, font, PointF.Empty, StringFormat.GenericTypographic).Width / sample.Length;
		}

		public float Height { get; private set; }

		public float AveCharWidth { get; private set; }

		public void Dispose()
		{
		}
	}
}
