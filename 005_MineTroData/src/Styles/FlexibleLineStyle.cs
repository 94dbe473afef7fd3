/*
 * Style for a line that has start and end points, an automatic-layout flag and a list of editable
 * control points. Control points are persisted as an array held in an attached property.
 * ControlPoints builds a working list from that array lazily, and OnCommitData writes the list
 * back as an array only when the line is not automatic. A NaN coordinate in any control point
 * forces the line back to automatic, and every attached-property change raises LineChanged.
 */
using System;
using System.Linq;
using MineTro.Extensibility;
using System.Xml.Linq;
using MineTro.Utils;
using System.Windows;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data.Styles
{
    public class FlexibleLineStyle : Data.Style
    {
        /// <summary>
        /// StartPoint and EndPoint both default to (0,0), so a line that was never set has equal
        /// points.
        /// </summary>
        public AttachedProperty StartPointProperty = 
            AttachedProperty.RegisterProperty("StartPoint", "Line", typeof(Point),
            new AttachedPropertyMetadata(new Point(0, 0)));

        public AttachedProperty EndPointProperty =
            AttachedProperty.RegisterProperty("EndPoint", "Line", typeof(Point),
            new AttachedPropertyMetadata(new Point(0, 0)));

        /// <summary>
        /// Defaults to true and is registered under "Link", unlike the other properties, which are
        /// under "Line".
        /// </summary>
        public AttachedProperty IsAutomaticProperty =
            AttachedProperty.RegisterProperty("IsAutomatic", "Link", typeof(bool), 
            new AttachedPropertyMetadata(true));

        /// <summary>
        /// Working copy of the control points: it stays null until ControlPoints is first read, and
        /// OnCommitData writes it back only once it exists.
        /// </summary>
        private NMList<FlexibleLineControlPoint> _controlPoints;

        internal FlexibleLineStyle() : base("FlexibleLine") { }
        
        internal FlexibleLineStyle(string styleId) : base(styleId) { }
        
        internal FlexibleLineStyle(XElement node) : base(node) { }

        private static AttachedProperty _controlPointsProperty = AttachedProperty.RegisterProperty("ControlPoints", "Line", typeof(FlexibleLineControlPoint[]));
        
        private FlexibleLineControlPoint[] _controlPoints_Data
        {
            get { return GetValue<FlexibleLineControlPoint[]>(_controlPointsProperty); }
            set { SetValue<FlexibleLineControlPoint[]>(_controlPointsProperty, value); }
        }

        /// <summary>
        /// Represents the control points for the style.
        /// 
        /// The control points are created lazily from the stored data, so they might
        /// not contain the actual current line's control points.
        /// </summary>
        public NMList<FlexibleLineControlPoint> ControlPoints
        {
            get
            {
                // The list is built once; a later change to _controlPoints_Data does not rebuild
                // it.
                if(_controlPoints == null)
                {
                    _controlPoints = new NMList<FlexibleLineControlPoint>(this);
                    if(_controlPoints_Data != null)
                    {
                        // Loading stored points runs with undo registration disabled, and each
                        // item gets this style as UndoParent before it is added.
                        using(UndoManager.DisableRegistrations(this))
                        {
                            foreach(var item in _controlPoints_Data)
                            {
                                item.UndoParent = this;
                                _controlPoints.Add(item);
                            }
                        }
                    }
                }
                return _controlPoints;
            }
        }

        public FlexibleLineControlPoint CreateControlPoint()
        {
            return CreateAttachedBaseObject(typeof(FlexibleLineControlPoint), "UnspecifiedDataStorage") as FlexibleLineControlPoint;
        }

        /// <summary>
        /// The start point of the style
        /// </summary>
        public System.Windows.Point StartPoint
        {
            get { return GetValue<System.Windows.Point>(StartPointProperty); }
            set { SetValue<System.Windows.Point>(StartPointProperty, value); }
        }

        /// <summary>
        /// The end point of the style
        /// </summary>
        public System.Windows.Point EndPoint
        {
            get { return GetValue<System.Windows.Point>(EndPointProperty); }
            set { SetValue<System.Windows.Point>(EndPointProperty, value); }
        }

        /// <summary>
        /// If true, the line is laid out automatically and no control points are stored.
        /// </summary>
        public bool IsAutomatic
        {
            get { return GetValue<bool>(IsAutomaticProperty); }
            set { SetValue<bool>(IsAutomaticProperty, value); }
        }

        public event EventHandler LineChanged;

        /// <summary>
        /// Runs for every attached property, including the stored control-point array, and raises
        /// LineChanged after the base handling.
        /// </summary>
        protected override void OnPropertyChanged(AttachedProperty property)
        {
            base.OnPropertyChanged(property);
            LineChanged.RaiseEvent(this, EventArgs.Empty);
        }

        protected override void OnCommitData()
        {
            base.OnCommitData();
            // A NaN in any coordinate of any point's vertex or of its two supporting points makes
            // the whole line fall back to automatic layout.
            bool useDefaultLine = _controlPoints != null && _controlPoints.Any(
                x => double.IsNaN(x.NextSupportingControlPoint.X) ||
                    double.IsNaN(x.NextSupportingControlPoint.Y) ||
                    double.IsNaN(x.PreviousSupportingControlPoint.X) ||
                    double.IsNaN(x.PreviousSupportingControlPoint.Y) ||
                    double.IsNaN(x.VertexControlPoint.X) ||
                    double.IsNaN(x.VertexControlPoint.Y));

            if (useDefaultLine)
                IsAutomatic = true;

            // Example: start (0,0) and end (0.5,0.5) are about 0.71 apart, which is under 1, so
            // both are reset to (0,0); equal points skip this step.
            if(IsAutomatic && StartPoint != EndPoint && (StartPoint - EndPoint).Length<1)
            {
                // Reset straight lines to be really straight
                StartPoint = EndPoint = new Point(0, 0);
            }

            // An automatic line keeps no stored control points, but the in-memory list is left as
            // it is.
            if (IsAutomatic)
            {
                _controlPoints_Data = null;
                return;
            }

            // A manual line stores a snapshot array; if the list was never read, the previously
            // stored data stays unchanged.
            if (_controlPoints != null)
                _controlPoints_Data = _controlPoints.ToArray();
        }

        /// <summary>
        /// Fills the list with fresh control points created by this style, so the two styles share
        /// no point objects. Calling ControlPoints.Clear first loads any stored data and then
        /// discards it.
        /// </summary>
        internal void CopyFrom(FlexibleLineStyle tmpLine)
        {
            ControlPoints.Clear();
            foreach (FlexibleLineControlPoint cp in tmpLine.ControlPoints)
            {
                FlexibleLineControlPoint copy = CreateControlPoint();
                copy.CopyFrom(cp);
                ControlPoints.Add(copy);
            }
            StartPoint = tmpLine.StartPoint;
            EndPoint = tmpLine.EndPoint;
            IsAutomatic = tmpLine.IsAutomatic;
        }
    }
}
