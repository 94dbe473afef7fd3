/*
 * Extension methods that collect the points a WPF visual tree draws. GetPoints takes a visual's
 * own drawing, recursing through nested DrawingGroups and flattening each GeometryDrawing's
 * geometry at the given tolerance; if the visual has no drawing, it gathers points from its direct
 * children instead. GetChildrenPoints walks all descendants and maps each FrameworkElement's
 * points into the ancestor's coordinates.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Utils.Windows.Media
{
	public static class VisualHelper
	{
		public static IEnumerable<Point> GetChildrenPoints(this Visual visual)
		{
			var result = new Set<Point>();
			
			foreach (DependencyObject o in visual.GetAllVisualChildren())
				if (o is Visual)
				{
					Visual visualChild = o as Visual;
					IEnumerable<Point> points = visualChild.GetPoints();
					
					// Children with no points are skipped before any transform is computed.
					if (points.IsEmpty())
						continue;
					
					if (visualChild is FrameworkElement)
					{
						GeneralTransform transform = (visualChild as FrameworkElement).TransformToVisual(visual);
						
						foreach (Point point in points)
							result.Add(transform.Transform(point));
					}
					else
						result.AddRange(points);
				}

			return result;
		}
		
		
		
		public static IEnumerable<Point> GetPoints(this Visual visual)
		{
			// Uses WPF's standard flattening tolerance, treated as an absolute distance.
			return visual.GetPoints(System.Windows.Media.Geometry.StandardFlatteningTolerance, ToleranceType.Absolute);
		}
		
		public static IEnumerable<Point> GetPoints(this Visual visual, double toleranceValue, ToleranceType toleranceType)
		{
			var points = new Set<Point>();
			
			if (visual != null)
			{
				var drawing = System.Windows.Media.VisualTreeHelper.GetDrawing(visual);
				
				if (drawing != null)
				{
					points.AddRange(GetPoints(drawing, toleranceValue, toleranceType));
					// A visual with its own drawing returns only those points, and its children
					// are not visited.
					return points;
				}
				
				foreach (DependencyObject o in visual.GetVisualChildren())
					points.AddRange((o as Visual).GetPoints(toleranceValue, toleranceType));
			}
			
			return points;
		}
		
		static IEnumerable<Point> GetPoints(DrawingGroup drawingGroup, double toleranceValue, ToleranceType toleranceType)
		{
			if (drawingGroup == null)
				yield break;
			
			foreach (object o in drawingGroup.Children)
			{
				if (o is DrawingGroup)
					foreach (Point point in GetPoints(o as DrawingGroup, toleranceValue, toleranceType))
						yield return point;
				
				if (o is GeometryDrawing)
					foreach (Point point in (o as GeometryDrawing).Geometry.GetFlattenedPathGeometry(toleranceValue, toleranceType).GetAllPoints())
						yield return point;
			}
		}
	}
}
