/*
 * Draws a fixed 70 by 15 preview of a line terminator: a thin gray vertical separator, the
 * provider's terminator shape rotated to point left or right, a horizontal line from its
 * attachment point, and the provider's name. Both dependency properties carry AffectsRender, so
 * changing either one redraws the preview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using MineTro.Gui.LinkLines;

namespace MineTro.Gui.Panels
{
	public class LineTerminatorExample : Canvas
	{
		public ILineTerminatorProvider TerminatorProvider
		{
			get { return (ILineTerminatorProvider)GetValue(TerminatorProviderProperty); }
			set { SetValue(TerminatorProviderProperty, value); }
		}

		public bool IsPointToLeft
		{
			get { return (bool)GetValue(IsPointToLeftProperty); }
			set { SetValue(IsPointToLeftProperty, value); }
		}

		/// <summary>
		/// Register the <see cref="TerminatorProvider" /> property.
		/// </summary>
		public static DependencyProperty TerminatorProviderProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(28136),
																							typeof(ILineTerminatorProvider),
																							typeof(LineTerminatorExample),
																							new FrameworkPropertyMetadata(null,
																													   FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Defaults to true, so a new preview points left until told otherwise.
		/// </summary>
		public static DependencyProperty IsPointToLeftProperty = DependencyProperty.Register(ResourceStrings.GetDecodedString(27679),
																							typeof(bool),
																							typeof(LineTerminatorExample),
																							new FrameworkPropertyMetadata(true,
																													   FrameworkPropertyMetadataOptions.AffectsRender));

		private const double itemWidth = 70;

		private const double terminatorWidth = 8;

		private const double itemHeight = 15;

		private const double margin = 10;

		protected override void OnRender(DrawingContext dc)
		{
			// draw separator
			double springingPoint = (IsPointToLeft ? margin : (itemWidth - terminatorWidth - margin));
			dc.DrawLine(new Pen(Brushes.Gray, 0.3), new Point(springingPoint, 0), new Point(springingPoint, itemHeight));

			// With no provider, only the separator is drawn.
			if (TerminatorProvider != null)
			{
				// style
				Pen pen = new Pen(Brushes.Black, 1);

				// terminator
				Point terminatorSpringingPoint;
				Geometry terminatorGeometry = TerminatorProvider.CreateTerminator(1, out terminatorSpringingPoint);
				TransformGroup tg = new TransformGroup();
				// Rotation comes before translation, so the shape turns about its own origin and
				// is then moved to the separator at half height (7.5).
				tg.Children.Add(new RotateTransform(IsPointToLeft ? -90 : 90));
				tg.Children.Add(new TranslateTransform(springingPoint, itemHeight / 2));
				// The attachment point goes through the same transform so the line meets the drawn
				// shape.
				terminatorSpringingPoint = tg.Transform(terminatorSpringingPoint);

				// terminator line
				dc.DrawLine(pen, terminatorSpringingPoint, IsPointToLeft ? new Point(itemWidth - terminatorWidth - margin, terminatorSpringingPoint.Y) : new Point(margin, terminatorSpringingPoint.Y));

				if (terminatorGeometry != null)
				{
					terminatorGeometry.Transform = tg;
					dc.DrawGeometry(pen.Brush, pen, terminatorGeometry);
				}

				// draw text
				var ft = new FormattedText(TerminatorProvider.TerminatorName,
										  Thread.CurrentThread.CurrentUICulture,
										  FlowDirection.LeftToRight,
										  new Typeface(new FontFamily(ResourceStrings.GetDecodedString(26737)), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
										  11,
										  Brushes.Black);
				// Centers the name in the 8-wide slot at x 62 to 70, and vertically within the 15
				// height.
				dc.DrawText(ft, new Point(itemWidth - terminatorWidth + (terminatorWidth - ft.Width) / 2, (itemHeight - ft.Height) / 2));
			}
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// Ignores the constraint and always asks for the fixed item size.
			return new Size(itemWidth, itemHeight);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			return new Size(itemWidth, itemHeight);
		}
	}
}
