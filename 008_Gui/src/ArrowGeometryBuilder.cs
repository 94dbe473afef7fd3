using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using MineTro.Utils;


internal class ArrowGeometryBuilder : LineBasedRoutingGeometry
    {
    #region Protected Routines
    protected override void UpdateGeometry( out System.Windows.Media.Geometry lineGeometry, out IEnumerable<Polygon> lineOutlines )
        {
        var pathGeometry = new PathGeometry();
        var pathFigure = new PathFigure
            {
            StartPoint = this.StartPoint
            };
        var endPoint = this.EndPoint;

        const Double controlPointLength = 0.1;
        if( this.PerferEndVector != null )
            {
            var endVector = this.PerferEndVector.Value;
            endVector.Normalize();
            pathFigure.Segments.Add(
                new LineSegment
                    {
                    Point = endPoint - endVector * controlPointLength
                    } );
            pathFigure.Segments.Add(
                new LineSegment
                    {
                    Point = endPoint + endVector * controlPointLength * 2
                    } );
            }
        else
            {
            pathFigure.Segments.Add(
                new LineSegment
                    {
                    Point = endPoint
                    } );
            }

        pathGeometry.Figures.Add( pathFigure );
        var points = new List<Point>();
        var strokeWidth = this.Topic.View.TopicNodeStyle.LineStyle.StrokeWidth / 2;

        points.AddRange( WpfGeometry.CreateLinePolygon( this.StartPoint, this.EndPoint, strokeWidth ) );
        
        lineGeometry = pathGeometry;
        lineOutlines = new[]
            {
            new Polygon( points )
            };
        }
    #endregion
    }
