/*
 * Draws a link line between two topic nodes on a canvas. UpdateGeometry takes each node's outline
 * from MapVisual, sets the FlexibleLine end points to the outline centers and stores the outlines
 * as masks. OnRender then walks the Bézier path, trims it where it leaves each mask, fits the
 * optional start and end terminators, and draws a wide hit-test or highlight stroke under the
 * visible stroke. InitializeLine creates the FlexibleLine and subscribes to data, terminator,
 * style and line events that queue a redraw, and AssignNodes supplies the nodes and MapVisual that
 * geometry, routing and color lookups read. Automatic lines have their segments recomputed on
 * every render, the last rendered geometry serves bounds and hit tests, and Dispose detaches the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui.Controls.FlexibleLine;
using MineTro.Gui.View;
using MineTro.Utils;
using MineTro.Wpf.FlexibleLine;
using ShapeType = MineTro.Data.ShapeType;

namespace MineTro.Gui.LinkLines
{
    ///<summary>
    /// The grafic object of TopicNode.LinkLine.
    ///</summary>
    public class LinkLine : Canvas, IDisposable
    {
        /// <summary>
        /// Owns the editable start point, end point and Bézier segments. It is created in
        /// InitializeLine and set to null in Dispose, so the members that use it need
        /// InitializeLine to have run first.
        /// </summary>
        FlexibleLine _flexibleLine;

        /// <summary>
        /// Trimmed path from the last OnRender. It stays null until the first render, and
        /// GetBoundsInCenterCoordinates and IntersectsRect check for that.
        /// </summary>
        PathGeometry _geometryOfLine;
        /// <summary>
        /// Set by _createListOfBezierSegments to one less than the index of the segment split at
        /// the trimmed end point, counted in the list after both splits. _makeEndPolygone reads it
        /// as an index into the FlexibleLine segments.
        /// </summary>
        int _indexOfLineSegmentAtEnd;
        /// <summary>
        /// Index of the segment split at the trimmed start point, in that same list after both
        /// splits. _makeStartPolygone uses it to pick a FlexibleLine segment.
        /// </summary>
        int _indexOfLineSegmentAtStart;

        /// <summary>
        /// Set by AssignNodes. The start and end nodes are the same object for a line that links a
        /// node to itself.
        /// </summary>
        TopicNode _topicNodeStart;
        TopicNode _topicNodeEnd;
        MapVisual _mapVisual;

        /// <summary>
        /// Gets a reference to the automatic flexibleLine
        /// </summary>
        /// <value>A reference to the FlexibleLine</value>
        public FlexibleLine FlexibleLine => _flexibleLine;

        /// <summary>
        /// Gets the topic node.
        /// </summary>
        /// <value>The topic node.</value>
        public TopicNode LinkLineNode { get; private set; }

        /// <summary>
        /// IsSelectedProperty
        /// </summary>
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof (bool),
                                                                                          typeof (LinkLine),
                                                                                          new FrameworkPropertyMetadata(
                                                                                              false,
                                                                                              FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                              IsSelectedChanged));

        /// <summary>
        /// Gets/Sets the IsSelectedProperty of the LinkLine.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Backing delegate for OnLineChanged. _onLineChange raises it after line edits and after a
        /// switch to manual routing.
        /// </summary>
        EventHandler _onLineChanged;

        /// <summary>
        /// Is always raised when the  LinkLine has changed.
        /// </summary>
        public event EventHandler OnLineChanged
        {
            add { _onLineChanged += value; }
            remove { _onLineChanged -= value; }
        }

        /// <summary>
        /// Gets the start topic node.
        /// </summary>
        /// <value>The start topic node.</value>
        public TopicNode StartTopicNode => _topicNodeStart;

        /// <summary>
        /// Gets the end topic node.
        /// </summary>
        /// <value>The end topic node.</value>
        public TopicNode EndTopicNode => _topicNodeEnd;

        /// <summary>
        /// Returns false until InitializeLine sets LinkLineNode. After that it mirrors the data
        /// model's IsAutomaticLinkLine flag, which decides whether each render reroutes the path.
        /// </summary>
        bool _isAutomaticLine()
        {
            if (LinkLineNode == null)
            {
                return false;
            }
            return LinkLineNode.LinkLineData.IsAutomaticLinkLine;
        }

        void _onLineChange()
        {
            // Checks for subscribers first, because invoking a null delegate throws.
            if (_onLineChanged != null)
            {
                _onLineChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Uses the stroke width from the node's line style, or 1 before InitializeLine. The
        /// highlight pen and the transparent pen both add 5 to this width.
        /// </summary>
        double _getLineWidth()
        {
            if (LinkLineNode == null)
            {
                return 1;
            }
            return LinkLineNode.View.TopicNodeStyle.LineStyle.StrokeWidth;
        }

        /// <summary>
        /// Falls back to blue until the link node and both ends are known. An automatic stroke
        /// color resolves to the map background color through _getColorOfMask instead of through
        /// the style.
        /// </summary>
        System.Windows.Media.Color _getLineColor()
        {
            if ((LinkLineNode == null) || (StartTopicNode == null) || (EndTopicNode == null))
            {
                return Colors.Blue;
            }

            var style = LinkLineNode.View.TopicNodeStyle.LineStyle;
            if (!style.StrokeColor.IsAutomatic)
            {
                return style.StrokeColor.GetColor(LinkLineNode.Map);
            }

            return _getColorOfMask();
        }

        System.Windows.Media.DashStyle _getLineDashStyle()
        {
            if (LinkLineNode == null)
            {
                return DashStyles.Solid;
            }

            return LinkLineNode.View.TopicNodeStyle.LineStyle.StrokeDashStyle.ToMediaDashStyle();
        }

        /// <summary>
        /// Needs AssignNodes to have set _mapVisual.
        /// </summary>
        Color _getColorOfMask()
        {
            return _mapVisual.ViewModel.GetBackgroundColor();
        }

        Pen _penForHighliting()
        {
            // Semi-transparent wide pen with flat caps, drawn under the line while it is selected.
            // It is 5 units wider than the stroke, so the highlight shows on both sides of the
            // line.
            var pen = new Pen(new SolidColorBrush(Color.FromArgb(153, 59, 122, 255)), _getLineWidth() + 5)
                          {
                              StartLineCap = PenLineCap.Flat,
                              EndLineCap = PenLineCap.Flat
                          };
            return pen;
        }

        Pen _penForTransparent()
        {
            // Fully transparent pen of the same width with round caps. Drawing with a transparent
            // brush still counts for WPF hit testing, so an unselected line can be clicked across
            // a band wider than its visible stroke.
            var pen = new Pen(new SolidColorBrush(Color.FromArgb(0, 0, 0, 0)), _getLineWidth() + 5)
                          {
                              StartLineCap = PenLineCap.Round,
                              EndLineCap = PenLineCap.Round
                          };
            return pen;
        }

        ///<summary>
        /// Redraws the linkLines.
        ///</summary>
        protected override void OnRender(DrawingContext dc)
        {
            _drawPolygon(
                dc,
                GeometryOfMaskAtStart,
                Color.FromArgb(0x21, 0xFF, 0x0, 0x0));

            _drawPolygon(
                dc,
                GeometryOfMaskAtEnd,
                Color.FromArgb(0x21, 0x0, 0xFF, 0x0));

            // Drawing order is the wide pen first, then the inner stroke, then the filled
            // terminators, so the visible line always lies on top of the highlight.
            var flColor = _getLineColor();
            var lineBrush = new SolidColorBrush(flColor);

            // The triangle caps and miter joins outline the terminator shapes. _drawFlexibleLine
            // also measures terminator sizes with this same pen.
            var penAroundLine = new Pen(lineBrush, _getLineWidth())
                                    {
                                        StartLineCap = PenLineCap.Triangle,
                                        EndLineCap = PenLineCap.Triangle,
                                        LineJoin = PenLineJoin.Miter
                                    };


            System.Windows.Media.Geometry geoStart;
            System.Windows.Media.Geometry geoEnd;
            // Returns the trimmed path and puts the placed terminator geometries in geoStart and
            // geoEnd. Both stay null when no terminator is created or when trimming fails.
            var flexibleLineGeometry = _drawFlexibleLine(penAroundLine, out geoStart, out geoEnd, dc);

            // MAKE FLEX LINE HIT TESTABLE !!!



            Pen bigPenTransparent;
            // Selection only swaps the pen. Either pen is drawn over the path and over both
            // terminators, so the hit area covers all of them.
            if (IsSelected)
            {
                bigPenTransparent = _penForHighliting();
            }
            else
            {
                bigPenTransparent = _penForTransparent();
            }
            dc.DrawGeometry(null, bigPenTransparent, flexibleLineGeometry);
            if (geoStart != null)
            {
                dc.DrawGeometry(null, bigPenTransparent, geoStart);
            }
            if (geoEnd != null)
            {
                dc.DrawGeometry(null, bigPenTransparent, geoEnd);
            }


            // Flat caps and the style's dash pattern apply to the path only. Terminators are drawn
            // with penAroundLine and filled with the same brush, so dashes never break them.
            var penInner = new Pen(new SolidColorBrush(flColor), _getLineWidth())
                               {
                                   StartLineCap = PenLineCap.Flat,
                                   EndLineCap = PenLineCap.Flat,
                                   DashStyle = _getLineDashStyle()
                               };
            dc.DrawGeometry(null, penInner, flexibleLineGeometry);
            if (geoStart != null)
            {
                dc.DrawGeometry(lineBrush, penAroundLine, geoStart);
            }
            if (geoEnd != null)
            {
                dc.DrawGeometry(lineBrush, penAroundLine, geoEnd);
            }

            // Stores the drawn geometry both in the FlexibleLine and locally. Bounds and hit tests
            // use these values from the last render.
            FlexibleLine.CurrentGeometry = flexibleLineGeometry;
            _geometryOfLine = flexibleLineGeometry;
        }

        /// <summary>
        /// Builds the full path and walks it into each mask to find where it leaves the node
        /// outline. It then rebuilds the segment list between those two points, fits the
        /// terminators there and moves the line ends to the terminator origins. If either mask is
        /// missing, the path has zero length, a walk never leaves its mask, or there is no link
        /// node, the untrimmed path is returned with no terminators.
        /// </summary>
        PathGeometry _drawFlexibleLine(Pen pen, out System.Windows.Media.Geometry geoStart, out System.Windows.Media.Geometry geoEnd, DrawingContext dc)
        {
            geoStart = null;
            geoEnd = null;
            // Linie und Flechen ermitteln
            var tempGeoLine = _getFlexibleLinePathGeometry();

            var geometryLength = 0.0;
            _drawPolygon(dc, tempGeoLine, Colors.Red, false);

            var startTangent = new Point();
            var endTangent = new Point();
            Point startLinePoint;
            Point endLinePoint;
            // The start walk begins at length 0 and moves forward, and geometryLength counts its
            // steps. It is reset to 0 so the end walk starts exactly at the far end.
            var startPoint = _cutGeometryAndGetNewEndPoint(tempGeoLine, GeometryOfMaskAtStart, true, ref geometryLength,
                                                           out startLinePoint);
            geometryLength = 0;
            var endPoint2 = _cutGeometryAndGetNewEndPoint(tempGeoLine, GeometryOfMaskAtEnd, false,
                                                          ref geometryLength, out endLinePoint);

            if (!startPoint.HasValue || !endPoint2.HasValue || LinkLineNode == null)
            {
                return tempGeoLine;
            }


            // Maps the two cut points onto copies of the FlexibleLine segments. The result runs
            // from the start cut to the end cut, with its last point moved onto the end cut.
            var oldList = _createListOfBezierSegments(FlexibleLine.LineSegments, startPoint.Value, endPoint2.Value, dc);


            _drawPolygon(dc, new PathGeometry(new[] {new PathFigure(FlexibleLine.StartPoint, oldList, false)}),
                         Colors.Pink, false);
            // A second pass over the already cut list, begun at the start cut, gives the path
            // whose length turns terminator heights into fractions. This call also overwrites both
            // stored segment indexes.
            var lineWithNewParameters =
                new PathGeometry(new[] {new PathFigure(startPoint.Value, _createListOfBezierSegments(oldList, startPoint.Value, endPoint2.Value, null), false)});
            var lineWithLineLength = FlexibleLineHelper.GetPathFigureLength(lineWithNewParameters.Figures[0]);

            // active line terminators
            // StartTerminator
            Point pointTemp;
            Point cutTangent;
            Point terminatorOrigin;
            // The factory returns null for a type it does not create, which leaves that end plain.
            // terminatorOrigin comes back in the terminator's own coordinates.
            geoStart = LineTerminatorManager.Instance.CreateTerminatorByName(LinkLineNode.LinkLineData.StartTerminator.Type,
                                                                LinkLineNode.LinkLineData.StartTerminator.Scale,
                                                                out terminatorOrigin);
            if (geoStart != null)
            {
                // The terminator's render height divided by the path length gives how far along
                // the path its base sits. For a 10-unit-high shape on a 200-unit path, the tangent
                // is read at fraction 0.05.
                var renderBounds = geoStart.GetRenderBounds(pen);
                var triangleHeight = renderBounds.Height;
                var fraction = triangleHeight/lineWithLineLength;
                lineWithNewParameters.GetPointAtFractionLength(fraction, out pointTemp, out cutTangent);
                if (geoStart != null)
                {
                    // Rotates the shape and moves it to the start cut along that tangent.
                    // terminatorOrigin becomes the point where the line now begins, and
                    // startTangent becomes a control point carried through the same transform.
                    _transformTerminator(geoStart, pen, startPoint.Value, cutTangent, true, ref terminatorOrigin, out startTangent);
                    startPoint = terminatorOrigin;
                } 
            }

            // EndTerminator
            geoEnd = LineTerminatorManager.Instance.CreateTerminatorByName(LinkLineNode.LinkLineData.EndTerminator.Type,
                                                                LinkLineNode.LinkLineData.EndTerminator.Scale,
                                                                out terminatorOrigin);
            if (geoEnd != null)
            {
                var renderBounds = geoEnd.GetRenderBounds(pen);
                var triangleHeight = renderBounds.Height;
                // Measured back from the end: the same 10-unit shape on a 200-unit path reads the
                // tangent at fraction 0.95.
                var fraction = 1 - triangleHeight/lineWithLineLength;
                lineWithNewParameters.GetPointAtFractionLength(fraction, out pointTemp, out cutTangent);
                _transformTerminator(geoEnd, pen, endPoint2.Value, cutTangent, false, ref terminatorOrigin, out endTangent);
                endPoint2 = terminatorOrigin;
            }

            _drawPolygon(dc, new PathGeometry(new[] {new PathFigure(FlexibleLine.StartPoint, oldList, false)}),
                         Colors.DimGray, false);
            // A third split, now between the terminator origins, so the path meets each shape
            // instead of running through it.
            var newList = _createListOfBezierSegments(oldList, startPoint.Value, endPoint2.Value);
            // Pins the first handle to the new start. With a start terminator, this handle is then
            // replaced by the tangent point from _transformTerminator, and the polygon helpers
            // reshape the handles next to each end.
            newList[0].Point1 = startPoint.Value;

            if (geoStart != null)
            {
                newList[0].Point1 = startTangent;
                _makeStartPolygone(startPoint, newList);
            }
            if (geoEnd != null)
            {
                _makeEndPolygone(endPoint2, newList);
            }


            // Debug markers for the control points of the first and last segments.
            _drawDebugPoint(dc, newList[0].Point1, Colors.Red);
            _drawDebugPoint(dc, newList[0].Point2, Colors.DarkRed);
            _drawDebugPoint(dc, newList[0].Point3, Color.FromArgb(0x55, 0xFF, 0x00, 0xFF));

            _drawDebugPoint(dc, newList[newList.Count - 1].Point1, Colors.Red);
            _drawDebugPoint(dc, newList[newList.Count - 1].Point2, Colors.DarkRed);
            _drawDebugPoint(dc, newList[newList.Count - 1].Point3, Color.FromArgb(0x55, 0xFF, 0x00, 0xFF));

            // The returned path starts at the start terminator origin, or at the start cut when
            // there is no start terminator.
            return _makeFlexLine(newList.ToArray(), startPoint.Value);
        }

        /// <summary>
        /// Places the last segment's first handle on the line through the previous segment's second
        /// handle and end point, so the curve keeps its direction into the end terminator. It does
        /// nothing for a one-segment list or when the stored end index is 0 or less. The handle
        /// distance is the gap between the two points times the end cut's position in its original
        /// segment, with the fraction kept at 0.6 or more and the distance at 15 or more. A 40-unit
        /// gap at fraction 0.5 gives 40 × 0.6 = 24.
        /// </summary>
        void _makeEndPolygone(Point? endPoint2, List<BezierSegment> newList)
        {
            int lastIndex = newList.Count - 1;
            if (lastIndex <= 0 || _indexOfLineSegmentAtEnd <= 0)
            {
                return;
            }
            int secondLastIndex = lastIndex - 1;
            var beziersegment = _flexibleLine.LineSegments[_indexOfLineSegmentAtEnd];
            var pathGeo = _makeFlexLine(new[] {beziersegment},
                                  _flexibleLine.LineSegments[_indexOfLineSegmentAtEnd - 1].Point3);
            double fraction;
            // fraction reports where endPoint2 lies on that single original segment, which is
            // drawn from the end point of the segment before it.
            FlexibleLineHelper.FindClosestPointInLine(endPoint2.Value, pathGeo, out fraction);
            fraction = Math.Max(fraction, 0.6);

            double length = Math.Max(15, (newList[secondLastIndex].Point3 - newList[lastIndex].Point1).Length*fraction);
            newList[lastIndex].Point1 =
                FlexibleLineHelper.GetPointInExtendLine(newList[secondLastIndex].Point2, newList[secondLastIndex].Point3, length);
        }

        /// <summary>
        /// Mirror of _makeEndPolygone for the start: it places the first segment's second handle on
        /// the line through the second segment's first handle and the first segment's end point. It
        /// skips a single-segment list or a start index beyond the FlexibleLine segments. The
        /// fraction is inverted, so a cut near the start of its segment gives a large value; it is
        /// kept at 0.6 or more, with a 15-unit minimum. A 30-unit handle span at 1 − 0.1 = 0.9
        /// gives 27.
        /// </summary>
        void _makeStartPolygone(Point? startPoint, List<BezierSegment> newList)
        {
            int lastIndex = newList.Count;
            if (lastIndex <= 1 || _indexOfLineSegmentAtStart >= _flexibleLine.LineSegments.Count)
            {
                return;
            }

            var beziersegment = _flexibleLine.LineSegments[_indexOfLineSegmentAtStart];
            var pathGeo = _makeFlexLine(new[] {beziersegment},
                                  _flexibleLine.StartPoint);
            double fraction;
            FlexibleLineHelper.FindClosestPointInLine(startPoint.Value, pathGeo, out fraction);
            fraction = Math.Max(1 - fraction, 0.6);

            double length = Math.Max(15, (newList[0].Point2 - newList[0].Point3).Length*fraction);
            newList[0].Point2 =
                FlexibleLineHelper.GetPointInExtendLine(newList[1].Point1, newList[0].Point3, length);
        }

        PathGeometry _makeFlexLine(BezierSegment[] li, Point startPoint)
        {
            return
                new PathGeometry(
                    new[] {new PathFigure(startPoint, li, false)});
        }

        /// <summary>
        /// Works on clones, so the FlexibleLine's own segments are not changed here. It splits at
        /// endPoint first and then at startPoint, both measured from the FlexibleLine start. It
        /// keeps the segments up to the end split, drops those up to and including the start split,
        /// and snaps the last kept segment to endPoint. The end segment's index is looked up again
        /// after the start split, because that insertion can shift it.
        /// </summary>
        List<BezierSegment> _createListOfBezierSegments(List<BezierSegment> liste, Point startPoint, Point endPoint,
                                                        DrawingContext dc = null)
        {
            var list = new List<BezierSegment>(liste.Select(_cloneBezierSegment));
            var indexOfInsertEnd = FlexibleLineHelper.InsertNewSegmentWhileKeepingTheLineForm(list, _flexibleLine.StartPoint,
                                                                                             endPoint, false);
            var endSegment = list[indexOfInsertEnd];
            var indexOfInsertStart = FlexibleLineHelper.InsertNewSegmentWhileKeepingTheLineForm(list, _flexibleLine.StartPoint,
                                                                                               startPoint, true);
            var startSegment = list[indexOfInsertStart];
            _indexOfLineSegmentAtStart = list.IndexOf(startSegment);

            _indexOfLineSegmentAtEnd = list.IndexOf(endSegment) - 1;

            var list2 = new List<BezierSegment>(list.Take(list.IndexOf(endSegment) + 1));
            list2 = new List<BezierSegment>(list2.Skip(list2.IndexOf(startSegment) + 1));
            // Sets the final point exactly to endPoint, so the trimmed path ends on the cut.
            list2[list2.Count - 1].Point3 = endPoint;
            return list2;
        }

        void _drawPolygon(DrawingContext dc, System.Windows.Media.Geometry geometry, Color color, bool drawing = true)
        {
        }

        void _drawDebugPoint(DrawingContext dc, Point point, Color color, double size = 4)
        {
        }

        /// <summary>
        /// The rotation angle is the tangent direction plus 90 degrees, plus another 180 degrees at
        /// the start so that terminator faces the other way. The shape is shifted by the pen
        /// thickness along its own Y axis, then rotated, then moved to origin. originPoint, and a
        /// point a third of the shape's height below it, go through the same transform and become
        /// the new line end and the handle returned in target2. A tangent of (1, 0) gives 90
        /// degrees at the end and 270 at the start.
        /// </summary>
        void _transformTerminator(System.Windows.Media.Geometry terminatorGeometry, Pen pen, Point origin, Point tangentOfLine, bool first,
                                  ref Point originPoint, out Point target2)
        {
            var angle = Math.Atan2(tangentOfLine.Y, tangentOfLine.X) + Math.PI/2;

            // puts it to start
            if (first)
            {
                angle += Math.PI;
            }

            var bounds = terminatorGeometry.GetRenderBounds(pen);
            target2 = new Point(originPoint.X, originPoint.Y + bounds.Height/3);
            
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(new TranslateTransform(0, pen.Thickness));
            transformGroup.Children.Add(new RotateTransform(angle*180/Math.PI));
            transformGroup.Children.Add(new TranslateTransform(origin.X, origin.Y));

            terminatorGeometry.Transform = transformGroup;
            originPoint = transformGroup.Transform(originPoint);
            target2 = transformGroup.Transform(target2);
        }

        PathGeometry _getFlexibleLinePathGeometry()
        {
            // Automatic lines get new segments before the figure is built, so every render
            // reroutes them from the current end points.
            if (_isAutomaticLine())
            {
                _calculatePathOfShortestConnection();
            }

            var figures = new[]
                              {
                                  new PathFigure(
                                      _flexibleLine.StartPoint,
                                      _flexibleLine.LineSegments,
                                      false)
                              };
            return new PathGeometry(figures);
        }


        void _calculatePathOfShortestConnection()
        {
            var bezierSegments = new List<BezierSegment>();

            // When either end is a shape and the two ends differ, the path becomes one segment
            // whose points all sit on the end point, a straight line from center to center.
            // Otherwise, including a shape linked to itself, the curved route is computed. Either
            // result replaces the FlexibleLine segments.
            if ((StartTopicNode.IsShape) || (EndTopicNode.IsShape))
            {
                // Let line stick to the centers
                if (_topicNodeStart != _topicNodeEnd)
                {
                    bezierSegments.Add(
                        new BezierSegment
                            {
                                Point1 = _flexibleLine.EndPoint,
                                Point2 = _flexibleLine.EndPoint,
                                Point3 = _flexibleLine.EndPoint
                            });
                }
                else
                {
                    _calculateAutomaticLine(bezierSegments);
                }
            }
            else
            {
                _calculateAutomaticLine(bezierSegments);
            }
            _flexibleLine.SetLineSegments(bezierSegments);
        }

        /// <summary>
        /// Routes the line through one detour point and then the end point. For a line steeper than
        /// 45 degrees, the two candidates lie left and right of both ends at mid height; otherwise
        /// they lie above and below at the middle x. Each is pushed out by half the larger mask
        /// size plus 50, with a minimum of 75. Ends at (0,0) and (100,20) give about 11°, and masks
        /// 60 high give max(30 + 50, 75) = 80, so the candidates are (50, −80) and (50, 100).
        /// </summary>
        void _calculateAutomaticLine(List<BezierSegment> bezierSegments)
        {
            TopicNode commonParent = FindCommonAncestor(StartTopicNode, EndTopicNode);

            // _center is the common ancestor's center, cached by UpdateGeometry. The sign of its Y
            // after the stored-line transform is one of the tests that picks a candidate.
            var point = _center;
            var middle = new Point(
                (_flexibleLine.StartPoint.X + _flexibleLine.EndPoint.X)/2,
                (_flexibleLine.StartPoint.Y + _flexibleLine.EndPoint.Y)/2);


            var transform = FlexibleLineHelper.CreateTransformForStore(
                _flexibleLine.StartPoint,
                _flexibleLine.EndPoint);

            var pointA = transform.Transform(point);
            var angle = Math.Atan2(
                Math.Abs(_flexibleLine.StartPoint.Y - _flexibleLine.EndPoint.Y),
                Math.Abs(_flexibleLine.StartPoint.X - _flexibleLine.EndPoint.X))/Math.PI*180;

            Point target1;
            Point target2;


            // too vertical Linkline
            if (angle > 45)
            {
                var horizontalBounds = 75.0;

                if ((GeometryOfMaskAtStart != null) && (GeometryOfMaskAtEnd != null))
                {
                    horizontalBounds = Math.Max(
                        Math.Max(GeometryOfMaskAtStart.Bounds.Width/2, GeometryOfMaskAtEnd.Bounds.Width/2) + 50, 75);
                }

                target1 = new Point
                              {
                                  Y = middle.Y,
                                  X =
                                      Math.Min(_flexibleLine.StartPoint.X, _flexibleLine.EndPoint.X) -
                                      horizontalBounds
                              };
                target2 = new Point
                              {
                                  Y = middle.Y,
                                  X =
                                      Math.Max(_flexibleLine.StartPoint.X, _flexibleLine.EndPoint.X) +
                                      horizontalBounds

                              };


                // When one end is the common ancestor, the candidate chosen is the one on the side
                // of the other end, relative to the ancestor's end point: right if that end is at
                // or right of the ancestor, otherwise left.
                if (ReferenceEquals(EndTopicNode, commonParent) || ReferenceEquals(StartTopicNode, commonParent))
                {
                    var topNode = ReferenceEquals(EndTopicNode, commonParent)
                                      ? _flexibleLine.StartPoint
                                      : _flexibleLine.EndPoint;
                    var bottomNode = ReferenceEquals(EndTopicNode, commonParent)
                                         ? _flexibleLine.EndPoint
                                         : _flexibleLine.StartPoint;

                    point = topNode.X >= bottomNode.X ? target2 : target1;
                }
                else if ((pointA.Y <= 0) && (StartTopicNode.ParentTopicNode != null) &&
                         (EndTopicNode.ParentTopicNode != null))
                {
                    // Reached when both ends have parents and the ancestor center's transformed Y
                    // is 0 or less. The candidate with a positive transformed Y is chosen, judged
                    // by target1 alone.
                    var tempTarget1 = transform.Transform(target1);
                    point = tempTarget1.Y <= 0 ? target2 : target1;
                }
                else
                {
                    // Here the candidate with a transformed Y of 0 or less is chosen, again judged
                    // by target1. When the ancestor center is on the positive side, this bends the
                    // line away from it.
                    var tempTarget2 = transform.Transform(target1);
                    point = tempTarget2.Y <= 0 ? target1 : target2;
                }
            }
            else
            {
                var verticalBounds = 75.0;
                if ((GeometryOfMaskAtStart != null) && (GeometryOfMaskAtEnd != null))
                {
                    verticalBounds = Math.Max(
                        Math.Max(GeometryOfMaskAtStart.Bounds.Height/2, GeometryOfMaskAtEnd.Bounds.Height/2) + 50, 75);
                }

                target1 = new Point
                              {
                                  X = middle.X,
                                  Y =
                                      Math.Min(_flexibleLine.StartPoint.Y, _flexibleLine.EndPoint.Y) -
                                      verticalBounds
                              };
                target2 = new Point
                              {
                                  X = middle.X,
                                  Y =
                                      Math.Max(_flexibleLine.StartPoint.Y, _flexibleLine.EndPoint.Y) +
                                      verticalBounds
                              };

                // Same choice along the vertical: below when the non-ancestor end lies lower than
                // the ancestor's end point, otherwise above.
                if (ReferenceEquals(EndTopicNode, commonParent) || ReferenceEquals(StartTopicNode, commonParent))
                {
                    var topNode = ReferenceEquals(EndTopicNode, commonParent)
                                      ? _flexibleLine.StartPoint
                                      : _flexibleLine.EndPoint;
                    var bottomNode = ReferenceEquals(EndTopicNode, commonParent)
                                         ? _flexibleLine.EndPoint
                                         : _flexibleLine.StartPoint;

                    point = topNode.Y > bottomNode.Y ? target2 : target1;
                }
                else if ((pointA.Y <= 0) && (StartTopicNode.ParentTopicNode != null) &&
                         (EndTopicNode.ParentTopicNode != null))
                {
                    var tempTarget1 = transform.Transform(target1);
                    point = tempTarget1.Y <= 0 ? target2 : target1;
                }
                else
                {
                    var tempTarget2 = transform.Transform(target1);
                    point = tempTarget2.Y <= 0 ? target1 : target2;
                }
            }
            // Only the end points are set here. RecalculateLine receives the list and the start
            // point to finish the curve.
            bezierSegments.Add(
                new BezierSegment
                    {
                        Point3 = point
                    });

            bezierSegments.Add(
                new BezierSegment
                    {
                        Point3 = _flexibleLine.EndPoint
                    });

            FlexibleLineHelper.RecalculateLine(bezierSegments, _flexibleLine.StartPoint);
        }

        /// <summary>
        /// Walks along the path from the chosen end in steps of one unit of length and returns the
        /// first point outside geo's fill, with the tangent there in linePoint. Returns null when
        /// there is no mask, the path has zero length, or every sample lies inside. geometryLengt
        /// grows by one per inside sample: on a 300-unit path whose start mask covers the first 40
        /// units, it returns the point near 40 with geometryLengt about 40.
        /// </summary>
        Nullable<Point> _cutGeometryAndGetNewEndPoint(PathGeometry geoL, System.Windows.Media.Geometry geo, bool isStart,
                                                      ref double geometryLengt, out Point linePoint)
        {
            linePoint = new Point();
            if (geo == null)
            {
                return null;
            }

            var lineLengt = FlexibleLineHelper.GetPathFigureLength(geoL.Figures[0]);
            if (lineLengt == 0)
            {
                return null;
            }

            double step = 1;

            // Walking the line
            var currPos = isStart ? 0 + geometryLengt : lineLengt - geometryLengt;
            while (currPos >= 0 && currPos <= lineLengt)
            {
                Point point;
                geoL.GetPointAtFractionLength(currPos/lineLengt, out point, out linePoint);

                if (geo.FillContains(point) == false)
                {
                    return point;
                }


                currPos += isStart ? +step : -step;
                geometryLengt = geometryLengt + step;
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the geometry of mask.
        /// </summary>
        /// <value>The geometry of mask.</value>
        public System.Windows.Media.Geometry GeometryOfMaskAtStart { get; set; }

        /// <summary>
        /// Gets or sets the geometry of mask.
        /// </summary>
        /// <value>The geometry of mask.</value>
        public System.Windows.Media.Geometry GeometryOfMaskAtEnd { get; set; }

        /// <summary>
        /// Must run before UpdateGeometry, rendering and hit tests, which read these fields.
        /// </summary>
        internal void AssignNodes(TopicNode topicNodeStart, TopicNode topicNodeEnd, MapVisual mapVisual)
        {
            _topicNodeStart = topicNodeStart;
            _topicNodeEnd = topicNodeEnd;
            _mapVisual = mapVisual;
        }

        internal void UpdateGeometry()
        {
            // Clones of the two node outlines become the masks.
            var tnv1Geo = _mapVisual.GetGeometryOfTopicNode(_topicNodeStart).Clone();
            var tnv2Geo = _mapVisual.GetGeometryOfTopicNode(_topicNodeEnd).Clone();

            // An image node is masked by just one of its polygons: the one whose center is nearest
            // the other node's center. The end check runs second and measures from the start
            // outline as it stands after any replacement.
            if (StartTopicNode.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Image)
            {
                var mgCut = GetCurrentGeometry(
                    tnv2Geo.Bounds.GetCenter(),
                    _mapVisual.GetTopicNodeVisual(StartTopicNode).GetMain());

                tnv1Geo =
                    WpfGeometry.CreateGeometryFromPolygons(new[] {mgCut}, true, FillRule.Nonzero);
            }

            if (EndTopicNode.View.TopicNodeStyle.ShapeStyle.ShapeType == ShapeType.Image)
            {
                var mgCut = GetCurrentGeometry(
                    tnv1Geo.Bounds.GetCenter(),
                    _mapVisual.GetTopicNodeVisual(EndTopicNode).GetMain());

                tnv2Geo =
                    WpfGeometry.CreateGeometryFromPolygons(new[] {mgCut}, true, FillRule.Nonzero);
            }

            // A node linked to itself gets ends 2 units left and right of its center, so the line
            // has a non-zero length. A center of (100, 50) gives (98, 50) and (102, 50).
            var startPoint = OffsetPointLeft(
                tnv1Geo.Bounds.GetCenter(),
                ReferenceEquals(StartTopicNode, EndTopicNode));
            var endPoint = OffsetPointRight(
                tnv2Geo.Bounds.GetCenter(),
                ReferenceEquals(StartTopicNode, EndTopicNode));


            _flexibleLine.StartPoint = startPoint;
            _flexibleLine.EndPoint = endPoint;

            GeometryOfMaskAtStart = tnv1Geo;
            GeometryOfMaskAtEnd = tnv2Geo;

            // Caches the common ancestor's center in _center for automatic routing.
            // RefreshSegments runs after the new end points and masks are set, and selection is
            // copied from the data model before the render is queued.
            var commonParent = FindCommonAncestor(StartTopicNode, EndTopicNode);
            _center = _mapVisual.GetGeometryOfTopicNode(commonParent).Bounds.GetCenter();

            _flexibleLine.RefreshSegments();

            IsSelected = LinkLineNode.IsSelected;

            RenderingHelper.InvalidateRender(this);
        }

        /// <summary>
        /// Climbs from startNode until it finds a node whose subtree, including itself, contains
        /// endNode, or until it reaches the root. The root is returned even if endNode is not under
        /// it. A node linked to itself returns that node, and a root start returns the root at
        /// once.
        /// </summary>
        internal static TopicNode FindCommonAncestor(TopicNode startNode, TopicNode endNode)
        {
            TopicNode parent = startNode.ParentTopicNode;
            if (parent == null)
            {
                return startNode;
            }

            if (startNode.AllTopicNodesIncludingSelf.Contains(endNode))
            {
                return startNode;
            }
            return FindCommonAncestor(startNode.ParentTopicNode, endNode);
        }

        /// <summary>
        /// Returns the polygon whose bounds center is nearest to center, keeping the first one on
        /// ties. Returns null when polygons is empty.
        /// </summary>
        Polygon GetCurrentGeometry(Point center, IEnumerable<Polygon> polygons)
        {
            var maxSize = double.MaxValue;

            Polygon p = null;

            foreach (var polygon in polygons)
            {
                var vec = WpfGeometry.GetBounds(polygon.Points).GetCenter() - center;
                double ctSize = vec.Length;
                if (ctSize >= maxSize)
                {
                    continue;
                }
                maxSize = ctSize;
                p = polygon;
            }

            return p;
        }

        ///<summary>
        /// Returns the bounds of the line.
        ///</summary>
        ///<returns>The bounds of the line, or an empty rectangle if the line has not been drawn yet.</returns>
        public Rect GetBoundsInCenterCoordinates()
        {
            if (_geometryOfLine == null)
            {
                return Rect.Empty;
            }
            return _geometryOfLine.Bounds;
        }

        /// <summary>
        /// Runs a bounds test first, then samples the path every 3 units of length, offset to
        /// screen coordinates. Reports a hit when any sample lies inside the rectangle; a 10-unit
        /// line is sampled at 0, 3, 6 and 9.
        /// </summary>
        internal bool IntersectsRect(Rect rectScreenPosition)
        {
            if (_geometryOfLine == null)
            {
                return false;
            }
            var offset = _mapVisual.GetOffsetToCenter();
            var rectLinkLine = _geometryOfLine.Bounds;
            if (rectLinkLine.IsEmpty)
            {
                return false;
            }
            rectLinkLine.Offset(offset);

            if (!rectLinkLine.IntersectsWith(rectScreenPosition))
            {
                return false;
            }
            var length = FlexibleLineHelper.GetPathFigureLength(_geometryOfLine.Figures[0]);
            for (var i = 0; i <= length; i += 3)
            {
                Point c, left;
                _geometryOfLine.GetPointAtFractionLength(i/length, out c, out left);
                c += offset;
                if (rectScreenPosition.Contains(c))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool HitTestPoint(Point screenPosition)
        {
            // Converts the screen point into the line's coordinates and uses WPF input hit
            // testing. This finds the wide pen strokes drawn in OnRender, so the clickable band is
            // wider than the visible line.
            screenPosition -= _mapVisual.GetOffsetToCenter();
            var hit = InputHitTest(screenPosition);
            return hit != null;
        }

        /// <summary>
        /// Creates the FlexibleLine over the stored control points, with _createControlPoint as the
        /// factory for new points and the map as the undo source, and binds it to this canvas. A
        /// line whose start and end IDs match keeps at least one control point. Automatic routing
        /// at the end reads the start and end nodes, so AssignNodes must already have run for an
        /// automatic line.
        /// </summary>
        internal void InitializeLine(TopicNode ln1)
        {
            _flexibleLine = new FlexibleLine(ln1.LinkLineData.LinkLineControlPoints, _createControlPoint);
            _flexibleLine.UndoSource = ln1.Map;

            _flexibleLine.BindToCanvas(this);

            _flexibleLine.IsAutomaticLine = ln1.LinkLineData.IsAutomaticLinkLine;

            if ((ln1.LinkLineData.StartTopicNodeID == ln1.LinkLineData.EndTopicNodeID) == true)
            {
                _flexibleLine.MinimumControlPointCount = 1;
            }

            LinkLineNode = ln1;

            LinkLineNode.PropertyChanged += _getDataModelPropertyChanged;
            LinkLineNode.LinkLineData.StartTerminator.PropertyChanged += _getChildPropertyChanged;
            LinkLineNode.LinkLineData.EndTerminator.PropertyChanged += _getChildPropertyChanged;
            LinkLineNode.LinkLineData.PropertyChanged += _getLinkLinePropertyChanged;
            LinkLineNode.View.TopicNodeStyle.LineStyle.AttachedPropertyChanged += _getAttachedLineStyleChanged;

            _flexibleLine.ChangeToManualSettingLine += _flexibleLineSettingLine;
            _flexibleLine.LineChanged += _flexlineChangedOrChanging;
            _flexibleLine.LineChanging += _flexlineChangedOrChanging;

            if (_flexibleLine.IsAutomaticLine)
            {
                _calculatePathOfShortestConnection();
            }
            else
            {
                _flexibleLine.RefreshSegments();
            }
        }

        /// <summary>
        /// The same handler serves LineChanging and LineChanged, so listeners get updates during an
        /// edit as well as after it.
        /// </summary>
        void _flexlineChangedOrChanging(object sender, EventArgs e)
        {
            _invalidateRender();
            _onLineChange();
        }

        void _flexibleLineSettingLine(object sender, EventArgs e)
        {
            var ln1 = LinkLineNode.LinkLineData;

            // Clears the data flag, so later renders stop rerouting the line automatically.
            ln1.IsAutomaticLinkLine = false;

            _invalidateRender();

            _onLineChange();
        }

        void _getDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                IsSelected = LinkLineNode.IsSelected;
            }
        }


        void _getLinkLinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SegmentType changes are ignored. Any other link data change redraws, and an
            // IsAutomaticLinkLine change is first copied to the FlexibleLine.
            if (e.PropertyName == "SegmentType")
            {
                return;
            }

            if ((e.PropertyName == "IsAutomaticLinkLine") == true)
            {
                _flexibleLine.IsAutomaticLine = LinkLineNode.LinkLineData.IsAutomaticLinkLine;
            }
            _invalidateRender();
        }

        void _getChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _invalidateRender();
        }

        void _getAttachedLineStyleChanged(object sender, AttachedPropertyChangedEventArgs e)
        {
            _invalidateRender();
        }

        internal void RefreshLine()
        {
            if (LinkLineNode == null)
            {
                return;
            }
            _invalidateRender();
        }

        internal void RefreshAutomaticColor()
        {
            if (LinkLineNode == null)
            {
                return;
            }

            var origColor = LinkLineNode.View.TopicNodeStyle.LineStyle.StrokeColor;

            // Only lines with an automatic stroke color redraw, since only they take their color
            // from the map background.
            if (origColor.IsAutomatic == false)
            {
                return;
            }
            _invalidateRender();
        }

        internal static Point OffsetPointLeft(Point centITN1, bool isSameTN)
        {
            if (isSameTN)
            {
                return new Point(centITN1.X - 2, centITN1.Y);
            }
            return centITN1;
        }

        internal static Point OffsetPointRight(Point centITN2, bool isSameTN)
        {
            if (isSameTN)
            {
                return new Point(centITN2.X + 2, centITN2.Y);
            }
            return centITN2;
        }

        static BezierSegment _cloneBezierSegment(BezierSegment bezierSegment)
        {
            return bezierSegment.Clone();
        }

        FlexibleLineControlPoint _createControlPoint()
        {
            // Called by the FlexibleLine when it needs a new control point; the point is created
            // by the link data.
            return LinkLineNode.LinkLineData.CreateControlPoint();
        }

        /// <summary>
        /// Center of the common ancestor's outline, set in UpdateGeometry and read by automatic
        /// routing. It is (0, 0) until then.
        /// </summary>
        Point _center;

        void _invalidateRender()
        {
            RenderingHelper.InvalidateRender(this);
        }

        static void IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Pushes the new selection state into the FlexibleLine and redraws. d is ignored when
            // it is not a LinkLine.
            var linkLine = d as LinkLine;
            if (linkLine != null)
            {
                linkLine.FlexibleLine.IsSelected = (bool) e.NewValue;
                linkLine.FlexibleLine.UpdateSelectionStatus();
            }
            if (linkLine != null) linkLine._invalidateRender();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the LinkLine.
        /// </summary>
        public void Dispose()
        {
            // Removes exactly the handlers InitializeLine added. It must run at most once, after
            // InitializeLine, since it dereferences LinkLineNode and _flexibleLine.
            LinkLineNode.PropertyChanged -= _getDataModelPropertyChanged;
            LinkLineNode.LinkLineData.StartTerminator.PropertyChanged -= _getChildPropertyChanged;
            LinkLineNode.LinkLineData.EndTerminator.PropertyChanged -= _getChildPropertyChanged;
            LinkLineNode.LinkLineData.PropertyChanged -= _getLinkLinePropertyChanged;
            LinkLineNode.View.TopicNodeStyle.LineStyle.AttachedPropertyChanged -= _getAttachedLineStyleChanged;

            _flexibleLine.ChangeToManualSettingLine -= _flexibleLineSettingLine;
            _flexibleLine.LineChanged -= _flexlineChangedOrChanging;
            _flexibleLine.LineChanging -= _flexlineChangedOrChanging;

            _flexibleLine.Dispose();
            _flexibleLine = null;
        }

        #endregion
    }
}
