/*
 * Keeps an editable chain of cubic Bezier segments on a WPF canvas in step with a list of stored
 * control points. Model changes rebuild the segments through CreateLine in RefreshSegments. Mouse
 * edits change the segments directly and are written back through FillControlPointsData or
 * SaveControlPointIntoModel, and isInRebuildFlags stops the model events from those writes from
 * rebuilding the segments again. While the line is selected each vertex gets a draggable ellipse,
 * and the selected vertex also gets a control stick for its two handles. A drag runs inside one
 * undo group and holds back LineChanged until it ends. Points are stored through a transform built
 * from StartPoint and EndPoint and shown through the matching display transform, so the stored
 * values depend on both points.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MineTro.Data;
using MineTro.Wpf.FlexibleLine;
using MineTro.Utils;

using MineTro.Utils.Collections.Generic;

namespace MineTro.Gui.Controls.FlexibleLine
{
    /// <summary>
    /// 一种比较灵活的线对象。
    /// 使用Bezier线对象构建的。
    /// 可以手工调整每一个节点的控制点来调整线对象的形状。
    /// </summary>
    public class FlexibleLine : IDisposable
    {
        /// <summary>
        /// Segment i ends at vertex i (Point3), and its Point2 is that vertex's incoming handle.
        /// Segment i+1's Point1 is the same vertex's outgoing handle. The last segment ends at the
        /// end point, so there is always one segment more than there are vertices: two stored
        /// points give three segments.
        /// </summary>
        private List<BezierSegment> lineSegments = new List<BezierSegment>();
        /// <summary>
        /// One entry per vertex, true when that vertex's handles are recalculated rather than set
        /// by hand. IsSelfAutomaticAtIndex reads an empty list as all automatic.
        /// </summary>
        private List<bool> automaticControlPointFlags = new List<bool>();
        /// <summary>
        /// Drag controllers for the vertex ellipses, keyed by the segment whose Point3 they move.
        /// The dictionary is filled only while the line is selected and bound to a canvas.
        /// </summary>
        private Dictionary<BezierSegment,DragPointController> vertexControllers = new Dictionary<BezierSegment,DragPointController>();

        /// <summary>
        /// Undo group of a drag in progress. It is opened on drag start or on a canvas click and
        /// disposed when the drag ends.
        /// </summary>
        private UndoManagerGroup undoGroup;
        /// <summary>
        /// Set while this object writes into linkLineControlPoints, so the add, remove and property
        /// events that write raises do not call RefreshSegments and rebuild the segments being
        /// saved.
        /// </summary>
        private bool isInRebuildFlags;
        private NMList<FlexibleLineControlPoint> linkLineControlPoints;
        private PathGeometry currentGeometry;
        /// <summary>
        /// Segment whose end vertex is selected, or null when no vertex is selected.
        /// </summary>
        private BezierSegment selectedVertex;
        private BezierControlStick bezierController;
        private Point startPoint;
        private Point endPoint;
        private ControlPointFactoryMethod createControlPointCallback;
        private bool isSelected;
        private bool isAutomaticLine;
        private Canvas canvas;
        /// <summary>
        /// Hover marker that follows the closest point on the line while the mouse is over the
        /// canvas. It is created on first use.
        /// </summary>
        private Ellipse lineEditingPoint;
        private int minimumControlPointCount;
        private IUndoSource undoSource;
        private bool showControllerForEndPoint;
        private bool showControllerForStartPoint;

        public event EventHandler LineChanged;
        public event EventHandler LineChanging;
        public event EventHandler GeometrySet;
        public event EventHandler ChangeToManualSettingLine;
        public event EventHandler OnControlPointSelected;
        public event EventHandler BeginDrag;
        public event EventHandler EndDrag;

        public bool IsInEditing { get { return isInEditing; }}
        public List<BezierSegment> LineSegments { get { return lineSegments; }}
        public List<bool> AutomaticControlPointFlags { get { return automaticControlPointFlags; }}

        /// <summary>
        /// 当前线对象，由于有核心对象的新创建的线用户可能无法重新赋值，
        /// 因此当前线对象是可以更新的。但是使用对象的地方可能无法
        /// 知道对象是否更新，因此需要特别的事件在适当的时候修改
        /// 正在显示的线对象。
        /// </summary>
        public PathGeometry CurrentGeometry
        {
            get { return currentGeometry; }
            set 
            { 
                currentGeometry = value;
                // GeometrySet is raised on every assignment, including the same instance, so
                // listeners can swap the geometry they display.
                GeometrySet.RaiseEvent(this, EventArgs.Empty);
            }
        }

        #region 控制线对象的开始和结束位置

        /// <summary>
        /// 线的起始点，实际上他不是线段而是一个起始控制点，每一次重新
        /// 调整线段都需要根据这一线段重新计算线段。
        /// </summary>
        public Point StartPoint
        {
            get { return startPoint; }
            // Only stores the value. SetStartPoint also recalculates the first segment and
            // rewrites the model.
            set { startPoint = value; }
        }

        /// <summary>
        /// 线对象的最小控制点个数。
        /// </summary>
        public int MinimumControlPointCount
        {
            get { return minimumControlPointCount; }
            set { minimumControlPointCount = value; }
        }

        /// <summary>
        /// 线的结束点。他也是一个控制点，每一次重新
        /// 调整线段都需要根据这一线段重新计算线段。
        /// </summary>
        public Point EndPoint
        {
            get { return endPoint; }
            // Only stores the value. SetEndPoint also moves the last segment's end, recalculates
            // it and rewrites the model.
            set { endPoint = value; }
        }

        #endregion

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Assigning the same value returns early, so vertex ellipses are only rebuilt or
                // removed on a real change.
                if (isSelected == value)
                    return;
                isSelected = value;
                UpdateSelectionStatus();
            }
        }

        public bool IsAutomaticLine
        {
            get { return isAutomaticLine; }
            set
            {
                if (value == isAutomaticLine)
                    return;

                isAutomaticLine = value;
                // Switching to manual rebuilds the segments from the stored points and raises a
                // change. Switching to automatic only recolors the vertex ellipses and leaves the
                // model as it is.
                UpdateSelectionStatus();
                if (!isAutomaticLine)
                {
                    RefreshSegments();
                    OnAnyDataChanged();
                }
            }
        }

        public bool ShowControllerForEndPoint
        {
            get { return showControllerForEndPoint; }
            set { showControllerForEndPoint = value; }
        }

        public bool ShowControllerForStartPoint
        {
            get { return showControllerForStartPoint; }
            set { showControllerForStartPoint = value; }
        }

        /// <summary>
        /// True from drag start to drag end. While it is set, OnAnyDataChanged defers LineChanged.
        /// </summary>
        private bool isInEditing = false;
        /// <summary>
        /// Subscribes to the model list at once, and Dispose detaches these handlers. Segments are
        /// built only when RefreshSegments runs.
        /// </summary>
        public FlexibleLine(NMList<FlexibleLineControlPoint> linkLineControlPoints, ControlPointFactoryMethod createControlPointCallback)
        {
            this.linkLineControlPoints = linkLineControlPoints;
            this.createControlPointCallback = createControlPointCallback;

            BindToLineControlPoints();
        }

        /// <summary>
        /// 绑定到画布，监听画布上的鼠标事件。
        /// </summary>
        public void BindToCanvas(Canvas canvas)
        {
            this.canvas = canvas;
            BindToCanvasInternal();
        }

        /// <summary>
        /// Hooks list add and remove events plus PropertyChanged on each existing point. Points
        /// added later are hooked in OnLinkLineControlPointAdded.
        /// </summary>
        private void BindToLineControlPoints()
        {
            linkLineControlPoints.ItemAdded += OnLinkLineControlPointAdded;
            linkLineControlPoints.ItemRemoved += OnLinkLineControlPointRemoved;
            foreach (FlexibleLineControlPoint data in linkLineControlPoints)
            {
                data.PropertyChanged += FlexibleLineControlPointPropertyChanged;
            }
        }

        private void BindToCanvasInternal()
        {
            // Hooked to MouseDown rather than to the left button only. The handler clears the
            // vertex selection for any button but inserts a point only for the left one.
            canvas.MouseDown += OnCanvasMouseLeftButtonDown;
            canvas.MouseMove += OnCanvasMouseMove;
            canvas.MouseLeave += OnCanvasMouseLeave;
        }

        private void UnBindToLineControlPoints()
        {
            linkLineControlPoints.ItemAdded -= OnLinkLineControlPointAdded;
            linkLineControlPoints.ItemRemoved -= OnLinkLineControlPointRemoved;
            foreach (FlexibleLineControlPoint data in linkLineControlPoints)
            {
                data.PropertyChanged -= FlexibleLineControlPointPropertyChanged;
            }
        }

        private void UnBindToCanvas()
        {
            // Canvas is null when BindToCanvas was never called.
            if (canvas == null)
                return;
            canvas.MouseDown -= OnCanvasMouseLeftButtonDown;
            canvas.MouseMove -= OnCanvasMouseMove;
            canvas.MouseLeave -= OnCanvasMouseLeave;
        }

        private long lineVersion;

        /// <summary>
        /// 由于当前对象使用PathGeometry，PathGeometry实际上没有提供模型改变事件。
        /// 为了更新模型的界面等，需要额外提供一个版本号用于判定数据是否发生了更新。
        /// </summary>
        public long LineVersion
        {
            get { return lineVersion; }
            private set { lineVersion = value; }
        }

        /// <summary>
        /// During a drag only LineChanging is raised and the change is remembered.
        /// OnVertexControllerEndDrag then raises one LineChanged and one LineVersion step for the
        /// whole drag. Outside a drag, each change bumps LineVersion.
        /// </summary>
        private void OnAnyDataChanged()
        {
            if (isInEditing)
            {
                didLineChangeNotifyInDrag = true;
                LineChanging.RaiseEvent(this, EventArgs.Empty);
            }
            else
            {
                LineChanged.RaiseEvent(this, EventArgs.Empty);
                LineVersion++;
            }
        }

        /// <summary>
        /// 核心数据改变后的属性改变事件处理
        /// </summary>
        private void FlexibleLineControlPointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Writes made by this object, and model edits during a drag, do not rebuild the
            // segments.
            if (isInRebuildFlags)
                return;

            if (isInEditing)
                return;

            RefreshSegments();
            OnAnyDataChanged();
        }

        private void OnLinkLineControlPointRemoved(object sender, GenericEventArgs<FlexibleLineControlPoint> e)
        {
            // Unhooked before the rebuild check, so a removed point never keeps this handler, even
            // when this object removed it.
            e.Value.PropertyChanged -= FlexibleLineControlPointPropertyChanged;

            if (isInRebuildFlags)
                return;

            RefreshSegments();
            OnAnyDataChanged();
        }

        private void OnLinkLineControlPointAdded(object sender, GenericEventArgs<FlexibleLineControlPoint> e)
        {
            // Hooked before the rebuild check, so points this object adds while rewriting the list
            // are still watched afterwards.
            e.Value.PropertyChanged += FlexibleLineControlPointPropertyChanged;

            if (isInRebuildFlags)
                return;

            RefreshSegments();
            OnAnyDataChanged();
        }

        /// <summary>
        /// 根据显示的线段重建数据
        /// </summary>
        public void RebuildData()
        {
            if (linkLineControlPoints == null)
                return;
            // The guard stays set until the write ends, even on an exception, so the events from
            // clearing and refilling the list are ignored.
            isInRebuildFlags = true;
            try
            {
                FillControlPointsData(linkLineControlPoints, IsAutomaticLine);
            }
            finally
            {
                isInRebuildFlags = false;
            }
        }

        /// <summary>
        /// 根据数据重建显示的线段
        /// </summary>
        internal void RefreshSegments()
        {
            // Ignored while this object writes to the model, because the segments are the source
            // at that moment.
            if (isInRebuildFlags)
                return;
            //记录当前选择的顶点，重建后重新选择
            int firstVertexSelecedIndex = selectedVertex != null ? lineSegments.IndexOf(selectedVertex) : -1;

            // Clearing also resets selectedVertex to null, which is why the selected index is
            // taken first.
            ClearAllSegments();
            // CreateLine gives one segment per stored point plus the closing segment that ends at
            // EndPoint.
            lineSegments.AddRange(CreateLine(StartPoint, EndPoint, linkLineControlPoints));

            automaticControlPointFlags.Clear();
            for (int i = 0; i < linkLineControlPoints.Count; i++)
            {
                automaticControlPointFlags.Add(linkLineControlPoints[i].IsAutomatic);
            }
            // Recreates the vertex ellipses for the new segment objects when the line is selected.
            UpdateSelectionStatus();
            if (firstVertexSelecedIndex == -1)
                return;
            // Reselects only if the old index still names a vertex. With 3 segments, an old index
            // of 0 or 1 is reselected, while 2 (the end segment) or higher is not.
            if (lineSegments.Count - 1 <= firstVertexSelecedIndex)
                return;
            OnVertexClicked(lineSegments[firstVertexSelecedIndex]);
        }

        /// <summary>
        /// 根据控制点数据创建线段
        /// </summary>
        public static IList<BezierSegment> CreateLine(Point startPoint, Point endPoint,
            IList<FlexibleLineControlPoint> controlPoints)
        {
            var createLineSegments = new List<BezierSegment>();
            // Stored points are relative to the start and end points, and this transform turns
            // them into canvas coordinates.
            var transformForDisplay = FlexibleLineHelper.CreateTransformForDisplay(startPoint, endPoint);
            createLineSegments.Add(new BezierSegment());
            // Each pass fills segment i's Point2 and Point3 from point i, then starts segment i+1
            // with that point's outgoing handle. With 2 points this gives 3 segments, and the last
            // one gets Point3 = endPoint below.
            for (var i = 0; i < controlPoints.Count; i++)
            {
                createLineSegments[i].Point2 = transformForDisplay.Transform(controlPoints[i].PreviousSupportingControlPoint);
                createLineSegments[i].Point3 = transformForDisplay.Transform(controlPoints[i].VertexControlPoint);
                var local = new BezierSegment();
                local.Point1 = transformForDisplay.Transform(controlPoints[i].NextSupportingControlPoint);
                var segment = local;
                createLineSegments.Add(segment);
            }
            createLineSegments[createLineSegments.Count - 1].Point3 = endPoint;
            for (var i = 0; i < controlPoints.Count; i++)
            {
                // An automatic point keeps only its vertex. Its handles are recalculated here,
                // once every vertex is placed.
                if (controlPoints[i].IsAutomatic)
                {
                    FlexibleLineHelper.RecalculateControlPointForOneSegment(createLineSegments, i, startPoint);
                }
            }
            // With no stored points, the single segment gets both handles on endPoint, which gives
            // a straight cubic from startPoint to endPoint.
            if (createLineSegments.Count == 1)
            {
                createLineSegments[0].Point1 = endPoint;
                createLineSegments[0].Point2 = endPoint;
            }
            else
            {
                FlexibleLineHelper.RecalculateBezierLineFirstPoint(createLineSegments, startPoint);
            }
            // The handles of the last segment are recalculated by the helper whether or not the
            // last vertex is automatic.
            FlexibleLineHelper.RecalculateBezierLineLastPoint(createLineSegments);
            return createLineSegments;
        }

        /// <summary>
        /// 将指定线段的控制点保存到数据中
        /// </summary>
        private void SaveControlPointIntoModel(int lineIndex)
        {
            if (linkLineControlPoints == null)
                return;

            // Writes one model entry in place. isInRebuildFlags keeps the entry's PropertyChanged
            // events from rebuilding the segments, and the writes are grouped under UndoSource.
            isInRebuildFlags = true;
            try
            {
                using (var editGroup = UndoManager.BeginGroup(UndoSource))
                {
                    var flexLineData = linkLineControlPoints[lineIndex];
                    var inverseTransform = FlexibleLineHelper.CreateTransformForStore(StartPoint, EndPoint);

                    var lineSegment = lineSegments[lineIndex];
                    // An automatic vertex stores only its vertex point. CreateLine recalculates
                    // its handles when the point is read back.
                    if (IsSelfAutomaticAtIndex(lineIndex))
                    {
                        flexLineData.IsAutomatic = true;
                        flexLineData.VertexControlPoint = inverseTransform.Transform(lineSegment.Point3);
                    }
                    else
                    {
                        flexLineData.PreviousSupportingControlPoint = inverseTransform.Transform(lineSegment.Point2);
                        flexLineData.VertexControlPoint = inverseTransform.Transform(lineSegment.Point3);
                        // The outgoing handle lives in the next segment, so lineIndex must name a
                        // vertex and not the end segment.
                        flexLineData.NextSupportingControlPoint = inverseTransform.Transform(lineSegments[lineIndex + 1].Point1);
                        flexLineData.IsAutomatic = false;
                    }
                }
            }
            finally
            {
                isInRebuildFlags = false;
            }
        }

        private bool IsSelfAutomaticAtIndex(int lineIndex)
        {
            if (automaticControlPointFlags.Count == 0)
                return true;
            return automaticControlPointFlags[lineIndex];
        }

        /// <summary>
        /// Rewrites the whole model list from the segments. It creates one new point through
        /// createControlPointCallback per vertex, which is the segment count minus one. For an
        /// automatic line no points are stored and the list is only cleared. RebuildData and
        /// TransformIntoNonAutomaticLine set isInRebuildFlags around this call.
        /// </summary>
        public void FillControlPointsData(IList<FlexibleLineControlPoint> data, bool isAutomaticLine = false)
        {
            var inverseTransform = FlexibleLineHelper.CreateTransformForStore(StartPoint, EndPoint);
            using (var editGroup = UndoManager.BeginGroup(UndoSource))
            {
                // ReSharper disable LoopCanBeConvertedToQuery
                if (!isAutomaticLine)
                {
                    data.Clear();
                    for (var i = 0; i < lineSegments.Count - 1; i++)
                    {
                        var lineSegment = lineSegments[i];
                        var flexLineData = createControlPointCallback();
                        if (IsSelfAutomaticAtIndex(i))
                        {
                            flexLineData.IsAutomatic = true;
                            //只存Point3，因为其他点都自动计算。
                            flexLineData.VertexControlPoint = inverseTransform.Transform(lineSegment.Point3);
                        }
                        else
                        {
                            flexLineData.PreviousSupportingControlPoint = inverseTransform.Transform(lineSegment.Point2);
                            flexLineData.VertexControlPoint = inverseTransform.Transform(lineSegment.Point3);
                            flexLineData.NextSupportingControlPoint = inverseTransform.Transform(lineSegments[i + 1].Point1);
                            flexLineData.IsAutomatic = false;
                        }
                        data.Add(flexLineData);
                    }
                }
                else
                {
                    data.Clear();
                }
            }
        }

        /// <summary>
        /// 添加一个新的点，并装配他的控制点
        /// </summary>
        public void AddNewPoint(Point point)
        {
            // A point less than 20 units from the current last end moves that end instead of
            // adding a vertex. For example, with the last end at (0,0), the point (12,16) lies
            // exactly 20 away, which is not below 20, so a vertex is added.
            if (lineSegments.Count > 0)
            {
                if ((lineSegments[lineSegments.Count - 1].Point3 - point).Length < 20)
                {
                    lineSegments[lineSegments.Count - 1].Point3 = point;
                    FlexibleLineHelper.RecalculateLineSegment(lineSegments, lineSegments.Count - 1, StartPoint);
                }
                else
                {
                    // MakePointIntoLine raises its own change notification as well.
                    MakePointIntoLine(point);
                }
            }
            else
            {
                MakePointIntoLine(point);
            }

            OnAnyDataChanged();
        }

        #region 正在编辑线段的控制点

        public bool IsSelectedVertexAutomatic
        {
            get
            {
                if (selectedVertex == null)
                    return false;
                // The selected segment's index doubles as its vertex index in the flag list.
                return automaticControlPointFlags[lineSegments.IndexOf(selectedVertex)];
            }
        }

        /// <summary>
        /// 将当前选择的顶点恢复成自动计算
        /// </summary>
        internal void ResetSelectedVertex()
        {
            if (selectedVertex == null)
                return;

            var index = lineSegments.IndexOf(selectedVertex);
            FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, index, StartPoint);
            automaticControlPointFlags[index] = true;

            if (bezierController != null) //在控制器对象的控制下才重置它
            {
                bezierController.IsFilledHandler = false;
                bezierController.ResetPosition();
            }
            // The vertex is stored again as an automatic, vertex-only entry.
            RebuildData();

            OnAnyDataChanged();
        }

        /// <summary>
        /// 将当前的线对象所有数据恢复成自动计算
        /// </summary>
        internal void SetAllSegmentsAutomatic()
        {
            // Recalculates every handle, marks every vertex automatic and rewrites the model.
            // IsAutomaticLine itself is left unchanged.
            FlexibleLineHelper.RecalculateLine(lineSegments, StartPoint);
            for (var i = 0; i < automaticControlPointFlags.Count; i++)
            {
                automaticControlPointFlags[i] = true;
            }
            RebuildData();

            OnAnyDataChanged();
        }

        /// <summary>
        /// Appends a vertex at the end of the chain. A point equal to the current last end, or
        /// equal to the start when the chain is empty, is ignored.
        /// </summary>
        private void MakePointIntoLine(Point point)
        {
            if (lineSegments.Count > 0)
            {
                if (lineSegments[lineSegments.Count - 1].Point3 == point)
                    return;
            }
            else if (point == startPoint)
            {
                return;
            }
            var insertLine = FlexibleLineHelper.InsertPointToLine(lineSegments, lineSegments.Count, point, startPoint);
            // The new vertex starts automatic, and its flag goes at the index of the segment the
            // helper inserted.
            automaticControlPointFlags.Insert(lineSegments.IndexOf(insertLine), true);
            RebuildData();

            OnAnyDataChanged();
        }

        internal bool HasSelectedVertex()
        {
            return selectedVertex != null;
        }

        internal void DeselectVertex()
        {
            ClearVertexSelection(selectedVertex);
        }

        private DragPointController CreateDragController(BezierSegment controller, bool isBezier)
        {
            DragPointController result = CreateVertexController(controller.Point3, (dragPointController, point) =>
            {
                // Dragging a vertex of an automatic line first turns the whole line manual,
                // storing every vertex as an automatic, vertex-only entry.
                var shouldMakeItManual = IsAutomaticLine;
                if (shouldMakeItManual)
                    TransformIntoNonAutomaticLine();

                int indexInVerties = lineSegments.IndexOf(controller);
                // The stick's handles are moved by the same offset as the vertex, so the handles
                // travel with it.
                var offset = new Point(point.X - controller.Point3.X, point.Y - controller.Point3.Y);
                controller.Point3 = point;
                if (bezierController != null)
                {
                    bezierController.OffsetPosition(offset);
                }
                // The first and last segments touch the fixed start and end points, so they are
                // recalculated when their inner vertex moves. The last vertex is the one at index
                // Count - 2.
                if (indexInVerties == 0)
                {
                    FlexibleLineHelper.RecalculateBezierLineFirstPoint(lineSegments, startPoint);
                }
                if (lineSegments.IndexOf(controller) == lineSegments.Count - 2)
                {
                    FlexibleLineHelper.RecalculateBezierLineLastPoint(lineSegments);
                }
                if (automaticControlPointFlags[indexInVerties])
                {
                    FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, indexInVerties, StartPoint);
                }

                RecalculateAdjacentSegments(indexInVerties);
                OnAnyDataChanged();
            });
            // ControllerDragOver ends the drag, which saves this vertex and closes the undo group.
            result.ControllerBeginDrag += OnVertexControllerBeginDrag;
            result.ControllerDragOver += OnVertexControllerEndDrag;
            // Dictionary.Add throws if the segment already has a controller, so callers check for
            // one first or pass a newly inserted segment.
            vertexControllers.Add(controller, result);
            // Clicking the ellipse selects its vertex and shows the handle stick.
            result.TargetMouseDown += (sender, args) => OnVertexClicked(controller);
            return result;
        }

        #endregion

        /// <summary>
        /// Turns an automatic line into a manual one without touching the segments. Every vertex is
        /// flagged automatic and stored as vertex only, so later edits can mark single vertices
        /// manual.
        /// </summary>
        public void TransformIntoNonAutomaticLine()
        {
            try
            {
                automaticControlPointFlags.Clear();
                for (var i = 0; i < lineSegments.Count - 1; i++)
                {
                    automaticControlPointFlags.Add(true);
                }

                isInRebuildFlags = true;
                FillControlPointsData(linkLineControlPoints);
                // Set through the field, so the setter's refresh and change notification do not
                // run. UpdateSelectionStatus below recolors the ellipses instead.
                isAutomaticLine = false;
                ChangeToManualSettingLine.RaiseEvent(this, EventArgs.Empty);
            }
            finally
            {
                isInRebuildFlags = false;
            }
            UpdateSelectionStatus();
        }

        #region 线段折线点的编辑

        /// <summary>
        /// 在一条线段上选择一个顶点，并调出这个顶点前后的两个控制点来
        /// 进行控制。顶点点本身，始终只能根据屏幕上的不同显示进行调整。
        /// </summary>
        private void OnVertexClicked(BezierSegment controlLine)
        {
            // Clicking the already selected vertex again keeps its existing stick.
            if (controlLine == selectedVertex)
                return;

            //先清除原先的选择
            var tmpSelectedVertex = selectedVertex;
            ClearVertexSelection(tmpSelectedVertex);

            var vertexController = vertexControllers[controlLine];
            var target = (Ellipse)vertexController.ControlTarget;
            SetControllEllipseAsSelected(target);

            var i = lineSegments.IndexOf(controlLine);
            // The end segment has no following segment to hold an outgoing handle. Its ellipse is
            // highlighted, but no stick is made and selectedVertex stays null.
            if (i < 0 || i + 1 >= lineSegments.Count)
                return;

            //设置新的顶点选择，同时创建控制柄
            bezierController = new BezierControlStick(canvas, controlLine, lineSegments[i + 1]);
            bezierController.OnControlChanged += OnBezierControlerChanged;

            bezierController.OnControlDragStart += OnVertexControllerBeginDrag;  
            bezierController.OnControlDragOver += OnVertexControllerEndDrag;
            bezierController.OnClicked += (sender, e) =>
            {
                var bezierController1 = (BezierControlStick)sender;
                if (selectedVertex != bezierController1.TargetSegment) //没必要重复选择
                    OnVertexClicked(bezierController1.TargetSegment);
            };
            // Filled handles mark a manual vertex.
            bezierController.IsFilledHandler = (!IsAutomaticLine && !automaticControlPointFlags[i]);

            selectedVertex = controlLine;

            if (OnControlPointSelected != null)
            {
                OnControlPointSelected(this, EventArgs.Empty);
            }
        }

        private static void SetControllEllipseAsUnSelected(Ellipse target)
        {
            target.Fill = Brushes.White;
            target.Stroke = Brushes.DarkBlue;
        }

        /// <summary>
        /// Moving a handle makes that vertex manual. On an automatic line, the whole line becomes
        /// manual first so that the flag list is filled.
        /// </summary>
        private void OnBezierControlerChanged(object sender, EventArgs eventArgs)
        {
            var lineIsAutomatic = IsAutomaticLine;
            if (lineIsAutomatic)
            {
                TransformIntoNonAutomaticLine();
            }

            var target = sender as BezierControlStick;
            var index = lineSegments.IndexOf(target.TargetSegment);
            // After TransformIntoNonAutomaticLine every flag is true, so only this vertex turns
            // manual.
            automaticControlPointFlags[index] = false;
            bezierController.IsFilledHandler = true;

            if (selectedVertex != target.TargetSegment) //没必要重复选择
                OnVertexClicked(target.TargetSegment);
            // Automatic neighbours get their handles recalculated.
            RecalculateAdjacentSegments(index);

            OnAnyDataChanged();
        }

        /// <summary>
        /// Recalculates the vertices on either side of index if they are automatic. The upper bound
        /// Count - 2 stops at the last vertex: with 4 segments, index 2 recalculates only index 1.
        /// </summary>
        private void RecalculateAdjacentSegments(int index)
        {
            if (index > 0 && automaticControlPointFlags[index - 1])
                FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, index - 1, StartPoint);
            if (index < lineSegments.Count - 2 && automaticControlPointFlags[index + 1])
                FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, index + 1, StartPoint);
        }

        /// <summary>
        /// Ends any drag on the old vertex's ellipse, restores its colors, clears the selection,
        /// and unhooks and disposes the stick.
        /// </summary>
        private void ClearVertexSelection(BezierSegment previousActive)
        {
            if (previousActive == null)
                return;

            var previousVertexController = vertexControllers[previousActive];
            previousVertexController.EndDrag();
            var target = (Ellipse)previousVertexController.ControlTarget;
            SetControllEllipseAsUnSelected(target);
            selectedVertex = null;

            if (bezierController != null)
            {
                bezierController.OnControlChanged -= OnBezierControlerChanged;
                bezierController.OnControlDragOver -= OnVertexControllerEndDrag;
                bezierController.OnControlDragStart -= OnVertexControllerBeginDrag;
                bezierController.Dispose();
            }
            bezierController = null;
        }

        private static void SetControllEllipseAsSelected(Ellipse target)
        {
            target.Fill = Brushes.DarkBlue;
            target.Stroke = Brushes.White;
        }

        /// <summary>
        /// Creates a vertex ellipse centred on vertexPoint at Z-index 100, above the hover marker
        /// at 0.
        /// </summary>
        private DragPointController CreateVertexController(Point vertexPoint, VertexChangedCallback callback)
        {
            #region 创建控制原点

            var vertexEllipse = CreateVertexOfBezier();
            canvas.Children.Add(vertexEllipse);
            Canvas.SetLeft(vertexEllipse, vertexPoint.X - vertexEllipse.Width / 2);
            Canvas.SetTop(vertexEllipse, vertexPoint.Y - vertexEllipse.Height / 2);
            Panel.SetZIndex(vertexEllipse, 100);

            #endregion

            return new DragPointController(vertexEllipse, callback);
        }

        /// <summary>
        /// An undo group still open here means the last drag never ended. In that case it breaks
        /// into an attached debugger, closes the old group and opens a new one.
        /// </summary>
        private void OnVertexControllerBeginDrag(object sender, EventArgs e)
        {
            if (undoGroup != null)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                undoGroup.Dispose();
            }

            undoGroup = UndoManager.BeginGroup(UndoSource);

            isInEditing = true;
            // Reset so that only changes made in this drag trigger the LineChanged raised at its
            // end.
            didLineChangeNotifyInDrag = false;

            BeginDrag.RaiseEvent(this, e);
        }

        private bool didLineChangeNotifyInDrag = false;
        /// <summary>
        /// Ends a drag from either the handle stick or a vertex ellipse. It saves the touched
        /// vertex into the model, raises the held-back LineChanged if anything changed, and always
        /// closes the undo group.
        /// </summary>
        private void OnVertexControllerEndDrag(object sender, EventArgs e)
        {
            try
            {
                var bezierControlStick = sender as BezierControlStick;

                //保存当前选择的顶点的数据
                if (bezierControlStick != null)
                {
                    var activeSegment = selectedVertex;
                    // When the selected vertex is the last one, its next segment is the end
                    // segment, and the helper recalculates at that index. When the selected vertex
                    // is the first one, the segment from StartPoint is recalculated.
                    if (lineSegments.IndexOf(activeSegment) + 1 == lineSegments.Count - 1)
                    {
                        FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, lineSegments.IndexOf(activeSegment) + 1, StartPoint);
                    }
                    if (lineSegments.IndexOf(activeSegment) == 0)
                    {
                        FlexibleLineHelper.RecalculateBezierLineFirstPoint(lineSegments, StartPoint);
                    }
                    if (activeSegment != null)
                        SaveControlPointIntoModel(lineSegments.IndexOf(activeSegment));
                }
                //拖动的是顶点控制器，保存这个顶点的数据
                else
                {
                    // Finds the vertex whose controller raised the event by scanning the
                    // dictionary.
                    var lineWhichBelongsSamePoint = vertexControllers.Keys.FirstOrDefault(x => (object)vertexControllers[x] == sender);
                    if (lineWhichBelongsSamePoint != null)
                        SaveControlPointIntoModel(lineSegments.IndexOf(lineWhichBelongsSamePoint));
                }
                // Cleared before OnAnyDataChanged so that call raises LineChanged and bumps
                // LineVersion instead of raising LineChanging.
                isInEditing = false;
                if (didLineChangeNotifyInDrag)
                {
                    OnAnyDataChanged();
                }
                EndDrag.RaiseEvent(this, e);
            }
            finally
            {
                if (undoGroup != null)
                {
                    undoGroup.Dispose();
                }
                undoGroup = null;
            }
        }

        private Ellipse CreateVertexOfBezier()
        {
            var vertexEllipse = new Ellipse
            {
                Width = 9,
                Height = 9,
                StrokeThickness = 0.6
            };
            SetControllEllipseAsUnSelected(vertexEllipse);
            return vertexEllipse;
        }

        /// <summary>
        /// Deletes the selected vertex while keeping at least MinimumControlPointCount vertices.
        /// With a minimum of 2 and 3 segments (2 vertices), nothing is removed.
        /// </summary>
        public void RemoveSelectedVertex()
        {
            if (selectedVertex == null)
                return;

            if (lineSegments.Count <= MinimumControlPointCount + 1)
                return;

            if (IsAutomaticLine)
            {
                TransformIntoNonAutomaticLine();
            }

            var shouldRemove = selectedVertex;
            var vertexIndex = lineSegments.IndexOf(shouldRemove);
            if (vertexControllers.ContainsKey(shouldRemove))
            {
                // The vertex ellipse is removed and unhooked before the segment goes, because its
                // controller is keyed by that segment.
                canvas.Children.Remove((UIElement)vertexControllers[shouldRemove].ControlTarget);
                vertexControllers[shouldRemove].ControllerBeginDrag -= OnVertexControllerBeginDrag;
                vertexControllers[shouldRemove].ControllerDragOver -= OnVertexControllerEndDrag;
                vertexControllers[shouldRemove].Dispose();
                vertexControllers.Remove(shouldRemove);
            }
            if (bezierController != null)
            {
                bezierController.Dispose();
                bezierController = null;
            }
            //设置一个当前控制点为空。
            selectedVertex = null;

            if (vertexIndex < lineSegments.Count - 1)
            {
                // The following segment takes the removed segment's Point1, which is the outgoing
                // handle of the previous vertex, so that handle survives the merge.
                lineSegments[vertexIndex + 1].Point1 = lineSegments[vertexIndex].Point1;
            }
            lineSegments.RemoveAt(vertexIndex);
            automaticControlPointFlags.RemoveAt(vertexIndex);

            // Only the end segment is left, so its last handle and its end both go to EndPoint.
            if (lineSegments.Count == 1)
            {
                lineSegments[0].Point2 = EndPoint;
                lineSegments[0].Point3 = EndPoint;
            }
            else
            {
                if (vertexIndex == 0)
                {
                    FlexibleLineHelper.RecalculateBezierLineFirstPoint(lineSegments, StartPoint);
                }
                if (vertexIndex == lineSegments.Count - 1)
                {
                    FlexibleLineHelper.RecalculateBezierLineLastPoint(lineSegments);
                }
            }
            // After removal, the old previous vertex sits at vertexIndex - 1 and the old next
            // vertex at vertexIndex. Each is recalculated if automatic; otherwise the start or end
            // segment is recalculated when the removal touched it.
            if (vertexIndex > 0 && automaticControlPointFlags[vertexIndex - 1])
                FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, vertexIndex - 1, startPoint);
            else if (vertexIndex == 0)
                FlexibleLineHelper.RecalculateBezierLineFirstPoint(lineSegments, StartPoint);

            if (vertexIndex < lineSegments.Count - 1 && automaticControlPointFlags[vertexIndex])
                FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, vertexIndex, startPoint);
            else if (vertexIndex == lineSegments.Count - 2)
                FlexibleLineHelper.RecalculateBezierLineLastPoint(lineSegments);

            RebuildData();
            OnAnyDataChanged();
        }
        #endregion

        /// <summary>
        /// 鼠标移动到画布上，用于计算显示坐标点信息
        /// </summary>
        private void OnCanvasMouseMove(object sender, MouseEventArgs e)
        {
            // The hover marker shows only for a selected line that has a model. It shows only
            // while the mouse is over the bare canvas or over the marker itself, and is hidden
            // over other elements.
            if (linkLineControlPoints == null)
                return;

            if (!IsSelected)
                return;

            if (e.OriginalSource != canvas)
            {
                if (e.OriginalSource != lineEditingPoint)
                {
                    if (lineEditingPoint != null)
                        lineEditingPoint.Visibility = Visibility.Hidden;
                    return;
                }
            }
            double posOffset;
            // Snaps the mouse position to the closest point of CurrentGeometry.
            Point point = FlexibleLineHelper.FindClosestPointInLine(
                e.GetPosition(canvas), CurrentGeometry, out posOffset);

            if (lineEditingPoint == null)
            {
                // Created once and reused afterwards. Z-index 0 keeps it below the vertex
                // ellipses.
                lineEditingPoint = new Ellipse
                                   {
                                       Fill = Brushes.LemonChiffon,
                                       Stroke = Brushes.Black,
                                       StrokeThickness = 0.5,
                                       Width = 8,
                                       Height = 8
                                   };
                canvas.Children.Add(lineEditingPoint);
                Panel.SetZIndex(lineEditingPoint, 0);
            }
            lineEditingPoint.Visibility = Visibility.Visible;
            Canvas.SetLeft(lineEditingPoint, point.X - lineEditingPoint.Width / 2d);
            Canvas.SetTop(lineEditingPoint, point.Y - lineEditingPoint.Height / 2d);
        }

        /// <summary>
        /// 鼠标移出画布范围，取消显示坐标点信息
        /// </summary>
        private void OnCanvasMouseLeave(object sender, MouseEventArgs e)
        {
            if (lineEditingPoint != null)
            {
                lineEditingPoint.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 鼠标左键事件
        /// </summary>
        private void OnCanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on vertex ellipses, sticks or other elements are left to those elements.
            if (e.OriginalSource != canvas)
            {
                if (e.OriginalSource != lineEditingPoint)
                    return;
            }

            if (!IsSelected)
                return;

            // Any mouse button on the bare canvas clears the vertex selection, but only the left
            // button goes on to insert a point.
            var shouldDeselected = selectedVertex;
            ClearVertexSelection(shouldDeselected);

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // This group spans the insert and the drag that follows. It is closed by
            // OnVertexControllerEndDrag, or right here when no segment is near the click.
            undoGroup = UndoManager.BeginGroup(UndoSource);

            if (IsAutomaticLine)
            {
                TransformIntoNonAutomaticLine();
            }
            var point = e.GetPosition(canvas);

            // Returns the segment index where the new vertex was inserted, or a negative value
            // when the click was not near the line.
            var index = RebuildLinesForInsertPoint(point);
            if (index < 0)
            {
                undoGroup.Dispose();
                undoGroup = null;
                return;
            }
            var lineSegment = lineSegments[index];

            var newVertexController = CreateDragController(lineSegment, true);
            // Offset of the mouse from the new ellipse's top-left corner, handed to NotifyInDrag
            // so the new vertex starts being dragged at once.
            var mousePoint = new Point(point.X - Canvas.GetLeft(newVertexController.ControlTarget), point.Y - Canvas.GetTop(newVertexController.ControlTarget));
            newVertexController.NotifyInDrag(mousePoint);
            OnVertexClicked(lineSegment);

            if (bezierController != null)
            {
                //自动将顶点调整为Normal。
                bezierController.ResetPosition();
            }

            // The new vertex is written to the model before the drag begins.
            RebuildData();

            // Set by hand here, as OnVertexControllerBeginDrag would, so changes made while the
            // mouse is held are deferred until the drag ends.
            isInEditing = true;

            // The insertion itself is announced at once with a version step, followed by
            // BeginDrag.
            LineChanged.RaiseEvent(this, EventArgs.Empty);
            LineVersion++;

            BeginDrag.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// 根据鼠标位置插入点。
        /// </summary>
        private int RebuildLinesForInsertPoint(Point point)
        {
            // The helper moves point onto the line and returns the nearest segment's index. A new
            // automatic segment ending at point is then inserted before that segment and takes
            // over its Point1. For example, a click on segment 1 of 3 gives 4 segments, with the
            // new vertex at index 1 and the old vertex 1 moved to index 2.
            var index = FlexibleLineHelper.FindClosestSegmentIndex(StartPoint, lineSegments, ref point);
            if (index >= 0)
            {
                var newSegment = new BezierSegment(point, point, point, true);
                lineSegments.Insert(index, newSegment);
                automaticControlPointFlags.Insert(index, true);
                newSegment.Point1 = lineSegments[index + 1].Point1;

                // The previous vertex, the new one and the next one are recalculated when
                // automatic. If the new vertex is first, the start segment is recalculated instead
                // of a previous vertex.
                if (index > 0 && automaticControlPointFlags[index - 1])
                    FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, index - 1, StartPoint);
                else if (index == 0)
                    FlexibleLineHelper.RecalculateBezierLineFirstPoint(lineSegments, StartPoint);

                FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, index, StartPoint);

                if (index < lineSegments.Count - 2 && automaticControlPointFlags[index + 1])
                    FlexibleLineHelper.RecalculateControlPointForOneSegment(lineSegments, index + 1, StartPoint);
                else if (index == lineSegments.Count - 1)
                    FlexibleLineHelper.RecalculateBezierLineLastPoint(lineSegments);
            }
            return index;
        }

        public void UpdateSelectionStatus()
        {
            // Does nothing before BindToCanvas.
            if (canvas == null)
                return;//说明还没有初始化，下面的代码都无法执行
            if (isSelected)
            {
                // Makes sure every vertex has an ellipse, stopping before the end segment unless
                // showControllerForEndPoint is set. Ellipses are gray on an automatic line and
                // inverted for the selected vertex.
                for (var i = 0; i < lineSegments.Count; i++)
                {
                    if (i == lineSegments.Count - 1)
                    {
                        if (!showControllerForEndPoint)
                            return;
                    }
                    var key = lineSegments[i];
                    if (!vertexControllers.ContainsKey(key))
                        CreateDragController(key, isAutomaticLine || automaticControlPointFlags[i]);

                    if (isAutomaticLine)
                    {
                        ((Ellipse)vertexControllers[key].ControlTarget).Fill = Brushes.Gray;
                    }
                    else if (selectedVertex == key)
                    {
                        SetControllEllipseAsSelected((Ellipse)vertexControllers[key].ControlTarget);
                    }
                    else
                    {
                        SetControllEllipseAsUnSelected((Ellipse)vertexControllers[key].ControlTarget);
                    }
                }
            }
            else
            {
                // Removes every ellipse and the stick when the line is not selected.
                DeleteAllVertexAndControllers();
            }
        }

        private void DeleteAllVertexAndControllers()
        {
            if (selectedVertex != null)
                ClearVertexSelection(selectedVertex);
            // ToArray takes a snapshot of the values before the ellipses are removed and the
            // controllers disposed.
            foreach (var vertexController in vertexControllers.Values.ToArray())
            {
                canvas.Children.Remove((UIElement)vertexController.ControlTarget);
                vertexController.Dispose();
            }
            vertexControllers.Clear();
        }

        /// <summary>
        /// Removes every visual and empties the segment and flag lists. RefreshSegments refills
        /// them, and Dispose leaves them empty.
        /// </summary>
        private void ClearAllSegments()
        {
            if (selectedVertex != null)
                ClearVertexSelection(selectedVertex);
            foreach (var vertexController in vertexControllers.Values)
            {
                canvas.Children.Remove((UIElement)vertexController.ControlTarget);
                vertexController.Dispose();
            }
            vertexControllers.Clear();
            lineSegments.Clear();
            automaticControlPointFlags.Clear();
            if (bezierController != null)
            {
                bezierController.Dispose();
                bezierController = null;
            }
        }

        /// <summary>
        /// Uses the first figure of CurrentGeometry when one is set. Otherwise it builds an open
        /// figure from StartPoint over the segments.
        /// </summary>
        public PathFigure GetDisplayFigure()
        {
            if (CurrentGeometry != null)
            {
                return CurrentGeometry.Figures.First();
            }

            return new PathFigure(startPoint, lineSegments, false);
        }

        #region 数据支持

        public IUndoSource UndoSource
        {
            get { return undoSource; }
            set { undoSource = value; }
        }
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Detaches from the model list and the canvas, then removes all ellipses and the stick.
        /// </summary>
        public void Dispose()
        {
            UnBindToLineControlPoints();
            UnBindToCanvas();
            ClearAllSegments();
            createControlPointCallback = null;
        }

        #endregion

        /// <summary>
        /// Replaces the segments with ready-made ones and puts the line into automatic mode. The
        /// old ellipses are keyed by the old segments, so all are removed and rebuilt for the new
        /// ones when the line is selected. The flag list and the model are not touched.
        /// </summary>
        internal void SetLineSegments(List<BezierSegment> segments)
        {
            IsAutomaticLine = true;
            this.lineSegments.Clear();
            this.lineSegments.AddRange(segments);
            DeleteAllVertexAndControllers();
            UpdateSelectionStatus();
        }

        /// <summary>
        /// Moves EndPoint and the last segment's end together, recalculates that segment and
        /// rewrites the model, whose stored points are relative to the start and end points.
        /// </summary>
        internal void SetEndPoint(Point point)
        {
            var end = lineSegments.Last();
            end.Point3 = point;
            EndPoint = point;
            FlexibleLineHelper.RecalculateLineSegment(lineSegments, lineSegments.Count - 1, StartPoint);
            RebuildData();
            OnAnyDataChanged();
        }

        /// <summary>
        /// Moves the start point and recalculates the first segment. The segments start from
        /// StartPoint rather than storing it, so only the field changes before the recalculation.
        /// </summary>
        internal void SetStartPoint(Point point)
        {
            StartPoint = point;
            FlexibleLineHelper.RecalculateLineSegment(lineSegments, 0, StartPoint);
            RebuildData();
            OnAnyDataChanged();
        }
    }
}
