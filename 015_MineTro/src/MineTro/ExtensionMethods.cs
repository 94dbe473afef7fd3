using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace MineTro
{
    /// <summary>
    /// Extension methods shared by all parts of the program.
    /// </summary>
    public static class ExtensionMethods
    {
        #region Collections and values
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int index = 0;
            foreach (var item in source)
                action(item, index++);
        }

        /// <summary>
        /// Runs the action on the object and returns it, to fill an object where an expression is expected.
        /// </summary>
        public static T Set<T>(this T target, Action<T> action)
        {
            action(target);
            return target;
        }

        public static bool ContentEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            return first.SequenceEqual(second);
        }

        /// <summary>
        /// The item before the given one, or the default when it is first or missing.
        /// </summary>
        public static T GetPreviousOrDefault<T>(this IList<T> list, T item)
        {
            return list.GetPreviousOrDefault(list.IndexOf(item));
        }

        public static T GetPreviousOrDefault<T>(this IList<T> list, int index)
        {
            return index > 0 && index <= list.Count ? list[index - 1] : default(T);
        }

        /// <summary>
        /// The item after the given one, or the default when it is last or missing.
        /// </summary>
        public static T GetNextOrDefault<T>(this IList<T> list, T item)
        {
            int index = list.IndexOf(item);
            return index >= 0 && index < list.Count - 1 ? list[index + 1] : default(T);
        }

        public static bool IsEqualToAny<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// The value of the element, or null when there is no element.
        /// </summary>
        public static string GetValueOrDefault(this XElement element)
        {
            return element == null ? null : element.Value;
        }

        public static bool ImplementsInterface(this Type type, Type interfaceType)
        {
            return interfaceType.IsInterface && interfaceType.IsAssignableFrom(type);
        }
        #endregion

        #region Events and threads
        public static void RaiseEvent(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }

        public static void RaiseEvent<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Runs the action on the object's thread and waits for it.
        /// </summary>
        public static void Send(this DispatcherObject target, Action action)
        {
            if (target.Dispatcher.CheckAccess())
                action();
            else
                target.Dispatcher.Invoke(action, DispatcherPriority.Send);
        }

        /// <summary>
        /// Queues the action on the object's thread and returns at once.
        /// </summary>
        public static void RunOnDispatcherThreadAsync(this DispatcherObject target, Action action)
        {
            target.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Writes the image to the stream as a PNG.
        /// </summary>
        public static void Save(this System.Windows.Media.Imaging.BitmapSource bitmap, System.IO.Stream stream)
        {
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }

        /// <summary>
        /// The command's parameter, else that of the element that sent it.
        /// </summary>
        public static object GetParameter(this System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var source = e.OriginalSource as System.Windows.Input.ICommandSource;
            return e.Parameter ?? (source != null ? source.CommandParameter : null);
        }

        /// <summary>
        /// The window of the visual as an owner for Windows Forms dialogs.
        /// </summary>
        public static System.Windows.Forms.IWin32Window ToWin32Window(this Visual visual)
        {
            var source = PresentationSource.FromVisual(visual) as System.Windows.Interop.HwndSource;
            return new Win32Window(source == null ? IntPtr.Zero : source.Handle);
        }

        private sealed class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
        #endregion

        #region Visual tree
        public static IEnumerable<UIElement> ToEnumerable(this UIElementCollection collection)
        {
            return collection.Cast<UIElement>();
        }

        public static DependencyObject GetVisualParent(this DependencyObject element)
        {
            return VisualTreeHelper.GetParent(element);
        }

        public static T FindParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T)
                    return (T)parent;
            }
            return null;
        }

        public static IEnumerable<DependencyObject> GetVisualChildren(this Visual visual)
        {
            int count = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < count; i++)
                yield return VisualTreeHelper.GetChild(visual, i);
        }

        public static IEnumerable<DependencyObject> GetAllVisualChildren(this Visual visual)
        {
            foreach (var child in visual.GetVisualChildren())
            {
                yield return child;
                if (child is Visual)
                {
                    foreach (var descendant in ((Visual)child).GetAllVisualChildren())
                        yield return descendant;
                }
            }
        }
        #endregion

        #region Geometry
        public static Vector ToVector(this Point point)
        {
            return new Vector(point.X, point.Y);
        }

        public static Vector ToVector(this Size size)
        {
            return new Vector(size.Width, size.Height);
        }

        public static Point ToPoint(this Vector vector)
        {
            return new Point(vector.X, vector.Y);
        }

        public static Point ToPoint(this Size size)
        {
            return new Point(size.Width, size.Height);
        }

        public static Point GetMidPoint(this Point p1, Point p2)
        {
            return new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
        }

        public static Point CreateWithOffset(this Point point, double dx, double dy)
        {
            return new Point(point.X + dx, point.Y + dy);
        }

        /// <summary>
        /// The four corners of the rectangle, clockwise from the top left.
        /// </summary>
        public static IEnumerable<Point> GetPoints(this Rect rect)
        {
            return new[] { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft };
        }

        /// <summary>
        /// The point turned about the origin by the angle in degrees.
        /// </summary>
        public static Point Rotate(this Point point, double degrees)
        {
            return point.ToVector().Rotate(degrees).ToPoint();
        }

        public static IEnumerable<Point> Rotate(this IEnumerable<Point> points, double degrees)
        {
            return points.Select(p => p.Rotate(degrees));
        }

        public static Point GetCenter(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        public static Rect GetInflated(this Rect rect, double amount)
        {
            rect.Inflate(amount, amount);
            return rect;
        }

        public static Rect GetTranslated(this Rect rect, Vector offset)
        {
            rect.Offset(offset);
            return rect;
        }

        public static IEnumerable<Point> Translate(this IEnumerable<Point> points, Vector offset)
        {
            return points.Select(p => p + offset);
        }

        /// <summary>
        /// The points with their x and y multiplied by the factor's x and y.
        /// </summary>
        public static IEnumerable<Point> Scale(this IEnumerable<Point> points, Point factor)
        {
            return points.Select(p => new Point(p.X * factor.X, p.Y * factor.Y));
        }

        /// <summary>
        /// The vector turned a quarter turn, (x, y) to (-y, x).
        /// </summary>
        public static Vector GetPerpendicular(this Vector vector)
        {
            return new Vector(-vector.Y, vector.X);
        }

        /// <summary>
        /// The vector turned by the angle in degrees.
        /// </summary>
        public static Vector Rotate(this Vector vector, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            return new Vector(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
        }

        public static Vector Round(this Vector vector, int digits)
        {
            return new Vector(Math.Round(vector.X, digits), Math.Round(vector.Y, digits));
        }

        /// <summary>
        /// The start point and the segment points of every figure of the geometry.
        /// </summary>
        public static IEnumerable<Point> GetAllPoints(this PathGeometry geometry)
        {
            foreach (var figure in geometry.Figures)
            {
                yield return figure.StartPoint;
                foreach (var segment in figure.Segments)
                {
                    IEnumerable<Point> points;
                    if (segment is LineSegment) points = new[] { ((LineSegment)segment).Point };
                    else if (segment is PolyLineSegment) points = ((PolyLineSegment)segment).Points;
                    else if (segment is BezierSegment) points = new[] { ((BezierSegment)segment).Point1, ((BezierSegment)segment).Point2, ((BezierSegment)segment).Point3 };
                    else if (segment is PolyBezierSegment) points = ((PolyBezierSegment)segment).Points;
                    else if (segment is QuadraticBezierSegment) points = new[] { ((QuadraticBezierSegment)segment).Point1, ((QuadraticBezierSegment)segment).Point2 };
                    else if (segment is PolyQuadraticBezierSegment) points = ((PolyQuadraticBezierSegment)segment).Points;
                    else if (segment is ArcSegment) points = new[] { ((ArcSegment)segment).Point };
                    else continue;
                    foreach (var point in points)
                        yield return point;
                }
            }
        }

        /// <summary>
        /// True when every turn of the closed polygon goes the same way, clockwise on the screen (y down).
        /// </summary>
        public static bool IsClockwiseConvexPolygon(IEnumerable<Point> polygon)
        {
            var points = polygon.ToArray();
            if (points.Length < 3)
                return false;
            for (int i = 0; i < points.Length; i++)
            {
                Vector v1 = points[(i + 1) % points.Length] - points[i];
                Vector v2 = points[(i + 2) % points.Length] - points[(i + 1) % points.Length];
                if (Vector.CrossProduct(v1, v2) < 0)
                    return false;
            }
            return true;
        }
        #endregion

        #region ScrollViewer
        /// <summary>
        /// The part of the content that the scroll viewer shows, in content coordinates.
        /// </summary>
        public static Rect Viewport(this ScrollViewer scrollViewer)
        {
            return new Rect(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight);
        }

        public static bool CanScrollBy(this ScrollViewer scrollViewer, Vector offset)
        {
            double x = scrollViewer.HorizontalOffset + offset.X, y = scrollViewer.VerticalOffset + offset.Y;
            return x >= 0 && y >= 0 && x <= scrollViewer.ScrollableWidth && y <= scrollViewer.ScrollableHeight;
        }

        public static void ScrollBy(this ScrollViewer scrollViewer, Vector offset)
        {
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + offset.X);
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset.Y);
        }
        #endregion
    }
}
