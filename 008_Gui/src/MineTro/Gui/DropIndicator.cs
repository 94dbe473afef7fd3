using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MineTro.Gui
{
    /// <summary>
    /// Laid over a topic while something is dragged onto it: shows where the drop would go.
    /// The bands along the four edges place the item on that side, the middle fills the topic,
    /// and the square at the top right corner attaches it. Only the enabled zones are shown and
    /// can be selected; the selected one is drawn stronger.
    /// </summary>
    public class DropIndicator : Canvas
    {
        public enum DropZoneName
        {
            Unknown,
            North,
            South,
            East,
            West,
            Centre,
            Attached
        }

        /// <summary>
        /// The size and outline of the topic the indicator is laid over; a topic drawn as a line
        /// has no inside, so it offers no Centre zone.
        /// </summary>
        public class TargetInfo
        {
            public TargetInfo(Size size, Geometry clipGeometry, bool hasInside)
            {
                Size = size;
                ClipGeometry = clipGeometry;
                HasInside = hasInside;
            }

            public Size Size { get; private set; }

            public Geometry ClipGeometry { get; private set; }

            public bool HasInside { get; private set; }
        }

        private const double BandFraction = 0.25;

        private static readonly Brush ZoneBrush = new SolidColorBrush(Color.FromArgb(48, 28, 81, 128));
        private static readonly Brush SelectedZoneBrush = new SolidColorBrush(Color.FromArgb(128, 28, 81, 128));

        private readonly HashSet<DropZoneName> _enabledZones = new HashSet<DropZoneName>();
        private DropZoneName _selectedZone;
        private TargetInfo _targetSiteInfo;

        static DropIndicator()
        {
            ZoneBrush.Freeze();
            SelectedZoneBrush.Freeze();
        }

        public DropZoneName SelectedZone
        {
            get { return _selectedZone; }
        }

        public TargetInfo TargetSiteInfo
        {
            get { return _targetSiteInfo; }
            set
            {
                _targetSiteInfo = value;
                Clip = value != null ? value.ClipGeometry : null;
                InvalidateVisual();
            }
        }

        public void SetIsEnabled(DropZoneName zone, bool isEnabled)
        {
            if (isEnabled)
                _enabledZones.Add(zone);
            else
                _enabledZones.Remove(zone);
            if (!isEnabled && _selectedZone == zone)
                _selectedZone = DropZoneName.Unknown;
            InvalidateVisual();
        }

        /// <summary>
        /// Selects the zone of that name (an unknown or empty name selects none); true when the
        /// selection changed.
        /// </summary>
        public bool SelectZone(string zoneName)
        {
            DropZoneName zone;
            if (!Enum.TryParse(zoneName, out zone) || !IsOffered(zone))
                zone = DropZoneName.Unknown;
            if (zone == _selectedZone)
                return false;
            _selectedZone = zone;
            InvalidateVisual();
            return true;
        }

        /// <summary>
        /// The name of the offered zone under the point, or an empty string.
        /// </summary>
        public string HitTest(Point point)
        {
            foreach (DropZoneName zone in new[] { DropZoneName.Attached, DropZoneName.Centre, DropZoneName.North, DropZoneName.South, DropZoneName.West, DropZoneName.East })
            {
                if (IsOffered(zone) && ZoneContains(zone, point))
                    return zone.ToString();
            }
            return string.Empty;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            foreach (DropZoneName zone in _enabledZones)
            {
                if (IsOffered(zone))
                    dc.DrawRectangle(zone == _selectedZone ? SelectedZoneBrush : ZoneBrush, null, GetZoneRect(zone));
            }
        }

        private bool IsOffered(DropZoneName zone)
        {
            if (zone == DropZoneName.Unknown || !_enabledZones.Contains(zone))
                return false;
            return zone != DropZoneName.Centre || _targetSiteInfo == null || _targetSiteInfo.HasInside;
        }

        private bool ZoneContains(DropZoneName zone, Point point)
        {
            if (!GetZoneRect(zone).Contains(point))
                return false;
            if (zone == DropZoneName.Attached || zone == DropZoneName.Centre)
                return true;
            // The edge bands meet at the corners: a point belongs to the edge it is nearest to.
            double width = Math.Max(ActualWidth, 1), height = Math.Max(ActualHeight, 1);
            var distances = new Dictionary<DropZoneName, double>
            {
                { DropZoneName.North, point.Y / height },
                { DropZoneName.South, (height - point.Y) / height },
                { DropZoneName.West, point.X / width },
                { DropZoneName.East, (width - point.X) / width }
            };
            foreach (var distance in distances)
            {
                if (distance.Value < distances[zone])
                    return false;
            }
            return true;
        }

        private Rect GetZoneRect(DropZoneName zone)
        {
            double width = ActualWidth, height = ActualHeight;
            double bandWidth = width * BandFraction, bandHeight = height * BandFraction;
            switch (zone)
            {
                case DropZoneName.North:
                    return new Rect(0, 0, width, bandHeight);
                case DropZoneName.South:
                    return new Rect(0, height - bandHeight, width, bandHeight);
                case DropZoneName.West:
                    return new Rect(0, 0, bandWidth, height);
                case DropZoneName.East:
                    return new Rect(width - bandWidth, 0, bandWidth, height);
                case DropZoneName.Centre:
                    return new Rect(bandWidth, bandHeight, width - 2 * bandWidth, height - 2 * bandHeight);
                case DropZoneName.Attached:
                    double side = Math.Min(bandWidth, bandHeight);
                    return new Rect(width - side, 0, side, side);
                default:
                    return Rect.Empty;
            }
        }
    }
}
