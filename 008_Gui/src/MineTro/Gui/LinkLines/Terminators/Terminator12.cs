/*
 * Builds an arrow terminator from sizes given in millimetres and multiplied by scale. It is an
 * open V with its tip at the origin, plus a stem from the tip down to the connect point at the
 * base of the V; nothing is filled.
 */
namespace MineTro.Gui.LinkLines.Terminators
{
	using System.Windows;
	using System.Windows.Media;
	using MineTro.Wpf;
	using MineTro.Utils;
public class Terminator12 : ILineTerminatorProvider
{
	#region ILineTerminatorProvider implementation
		public Terminator12 ()
		{
		}


		public System.Windows.Media.Geometry CreateTerminator (double scale, out Point connectPoint)
		{
			var widthMm = 7d;
			// At scale 2 the arrow is 14 wide and 20 tall, its legs end at (-7, 20) and (7, 20),
			// and the connect point is (0, 20).
			var width = widthMm * scale;
			var heightMm = 10d;
			var height = heightMm * scale;
			var size = new Size (width, height);
			connectPoint = new Point (0, size.Height);

			var figure1 = new PathFigure () {
				StartPoint = new Point (-size.Width/2, size.Height),
				IsClosed = false,
				IsFilled = false,
			}.Set (f=>f.Set (f2=> {
				f2.Segments.Add (new LineSegment (new Point (0, 0), true));
			}).Set (f2=>f2.Segments.Add (new LineSegment (new Point (size.Width/2, size.Height), true))));
			var figure2 = new PathFigure () {
				StartPoint = new Point (0, 0),
				IsClosed = false,
				IsFilled = false,
			}.Set (f=>f.Set (f2=> {
				f2.Segments.Add (new LineSegment (new Point (0, size.Height), true));
			}));
			var p = new PathGeometry (new [] {
				figure1,
				figure2,
			});
			return p;
		}


		public string TerminatorName {
			get {
				return ResourceStrings.GetDecodedString (32428);
			}
		}
		#endregion

}
}
