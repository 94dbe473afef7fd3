/*
 * Draws a topic node as a flexible line on its own canvas, which sits above the base rendering
 * canvas, and lays the text, outline number, expander, adornments and other parts along that
 * line's path. Model events drive the work: RenderInvalid is deferred through the dispatcher to
 * InvokeInvalidatePrivate, which re-places the parts and rebuilds the drag handles. Drags of the
 * line or of a handle report a changing/changed pair to the shape model. Rendering draws either
 * the animation mask or the full line with its hit band and selection outline. Expand and collapse
 * animations are registered by name and drive _mask through SetMask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Artefact.Animation;
using MineTro;
using MineTro.Extensibility;
using MineTro.Gui;
using MineTro.Gui.Controls;
using MineTro.Gui.Controls.FlexibleLine;
using MineTro.Gui.View;
using MineTro.Gui.ViewModel;
using MineTro.Gui.ViewModel.NodeParts;
using MineTro.Search;
using MineTro.Utils;
using MineTro.Wpf.FlexibleLine;


/// <summary>
/// View that creates visual elements via factory methods and listens model changes to render them.
/// </summary>
class FlexibleLineNodeDecorator : TopicNodePart
{
	#region Field

	/// <summary>
	/// Text part of the node. CreateTextPart and GetPartElement(Text) both return it, and Dispose
	/// removes, disposes and clears it.
	/// </summary>
	private FlexibleLabelControl _label;
	private FlexibleLine _flexibleLine;
	/// <summary>
	/// Created only in CreateOutlineNumber, so it stays null until then;
	/// TopicShapeModel_PartRenderInvalid checks for that.
	/// </summary>
	private OutlineNumberLayout _myOutlineNumberPanel;
	/// <summary>
	/// While non-null, rendering draws only this partial path and skips the hit band and selection
	/// outline. An empty PathGeometry draws nothing, which hides the line before and after an
	/// animation.
	/// </summary>
	private System.Windows.Media.Geometry _mask;

	/// <summary>
	/// Animation names registered in the static constructor; ArtefactAnimator.AddEase uses them to
	/// reach the mask getter/setter pairs.
	/// </summary>
	private const string EXPANDANIMATION_NAME_FLEXIBLE_LINE_ANIMATION_EXPAND = "FLEXIBLE_LINE_ANIMATION_EXPAND";
	private const string EXPANDANIMATION_NAME_FLEXIBLE_LINE_ANIMATION_COLLAPSE = "FLEXIBLE_LINE_ANIMATION_COLLAPSE";
	/// <summary>
	/// Handles exist only while the node is selected. The end handle is used when the shape is not
	/// drawing, the start handle while it is.
	/// </summary>
	private DragPointController dragControllerStart;
	private DragPointController dragControllerEnd;
	/// <summary>
	/// Holds the label, the main rect parts and the drag handles, so all of them share the line's
	/// coordinate space.
	/// </summary>
	private OutsideRenderingCanvas _contentCanvas;
	/// <summary>
	/// Invisible 8-wide stroke drawn along the line so a thin line still has a wide band that
	/// catches the mouse.
	/// </summary>
	static readonly Pen LineHitTestPen = new Pen(Brushes.Transparent, 8);

	#endregion

	/// <summary>
	/// Freezing makes the shared pen immutable so every instance can use it. The collapse setter
	/// receives an inverted value, so one SetMask serves both directions.
	/// </summary>
	static FlexibleLineNodeDecorator()
	{
		LineHitTestPen.Freeze();
		AnimationTypes.RegisterGetterSetter(EXPANDANIMATION_NAME_FLEXIBLE_LINE_ANIMATION_EXPAND,
			new GetterSetter() { Getter = GetMaskAnimationValue, Setter = SetMaskAnimationValue });
		AnimationTypes.RegisterGetterSetter(EXPANDANIMATION_NAME_FLEXIBLE_LINE_ANIMATION_COLLAPSE,
			new GetterSetter() { Getter = GetMaskAnimationValue2, Setter = SetMaskAnimationValue2 });
	}

	public FlexibleLine Line { get { return _flexibleLine; } }

	/// <summary>
	/// Null when ShapeModel is not a FlexibleLineShape. SetMask and InvokeInvalidatePrivate test
	/// for that case.
	/// </summary>
	private FlexibleLineShape TopicShapeModel
	{
		get
		{
			return ShapeModel as FlexibleLineShape;
		}
	}

	/// <summary>
	/// Relies on _contentCanvas and _flexibleLine, which are only assigned in
	/// CreateMainContentCanvas. Handles are created before UpdateSelection so it can set their
	/// visibility.
	/// </summary>
	public FlexibleLineNodeDecorator(TopicNodeVisual view)
		: base(view, false)
	{
		SetupDragPoints();
		UpdateSelection();
		RestoreSettingInEditMode();
		RenderConnector();
	}

	/// <summary>
	/// SetupModelControl must run after _label and _flexibleLine exist, because it subscribes to
	/// their events.
	/// </summary>
	protected override void CreateMainContentCanvas()
	{
		base.CreateMainContentCanvas();
		_contentCanvas = new OutsideRenderingCanvas();
		base.OutsideRenderingCanvas.Children.Add(_contentCanvas);
		// A high Z-index keeps the line canvas above its siblings in the base canvas.
		_contentCanvas.SetValue(Panel.ZIndexProperty, 10000);
		//
		// create FlexibleLine
		//
		_flexibleLine = TopicShapeModel.CreateFlexibleLine();
		_label = new FlexibleLabelControl(TopicShapeModel.TopicNode);
		_contentCanvas.Children.Add(_label);
		//
		SetupModelControl();
		//
		_flexibleLine.BindToCanvas(_contentCanvas);

		_contentCanvas.OnRendering += (_contentCanvas_OnRendering);
	}

	/// <summary>
	/// Parts go into the line canvas rather than the base main rect, so Canvas positions and path
	/// transforms apply to them.
	/// </summary>
	protected override void AddMainRectPartsToCanvas(PartsEnum key)
	{
		_contentCanvas.Children.Add(Parts[key]);
	}

	protected override void RemoveMainRectPartsFromCanvas(PartsEnum key)
	{
		_contentCanvas.Children.Remove(Parts[key]);
	}

	/// <summary>
	/// Normal drawing order is the wide transparent hit band, the model geometry with the fill pen,
	/// then a selection outline whose pen depends on edit mode.
	/// </summary>
	void _contentCanvas_OnRendering(object sender, GenericEventArgs<System.Windows.Media.DrawingContext> e)
	{
		var dc = e.Value;
		var geometry = _flexibleLine.CurrentGeometry;
		if (_mask != null)
		{
			dc.DrawGeometry(null, ViewModel.FillPen, _mask);
			return;
		}
		dc.DrawGeometry(null, LineHitTestPen, geometry);
		dc.DrawGeometry(null, ViewModel.FillPen, ViewModel.TopicShapeModel.Geometry);
		if (ViewModel.TopicNode.IsSelected)
		{
			var pen = ViewModel.TopicNode.View.IsEditing ? TopicNodeViewModel.SelectedPenEditing : TopicNodeViewModel.SelectedPen;
			dc.DrawGeometry(null, pen, geometry);
		}
	}


	/// <summary>
	/// The line canvas renders through its own OnRendering event, so it must be invalidated in
	/// addition to the base.
	/// </summary>
	protected override void InvalidateRender()
	{
		base.InvalidateRender();
		RenderingHelper.InvalidateRender(_contentCanvas);
	}

	/// <summary>
	/// The base result is discarded; the size always comes from the model's MainContentRect, as in
	/// ArrangeOverride.
	/// </summary>
	protected override Size MeasureOverride(Size constraint)
	{
		base.MeasureOverride(constraint);
		return ShapeModel.MainContentRect.Size;
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		base.ArrangeOverride(arrangeSize);
		return ShapeModel.MainContentRect.Size;
	}

	/// <summary>
	/// A plain Canvas, so RestorePositionParts can place each adornment by transform.
	/// </summary>
	protected override Panel CreateAdornmentPanel()
	{
		return new Canvas();
	}

	protected override FrameworkElement CreateTextPart(INodePart iNodePart)
	{
		return _label;
	}

	/// <summary>
	/// Assumes the part is an OutlineNumberPart; the panel later lays the text along the path.
	/// </summary>
	protected override FrameworkElement CreateOutlineNumber(INodePart iNodePart)
	{
		var textBlock = ((OutlineNumberPart)iNodePart).OutlineNumberTextBlock;
		_myOutlineNumberPanel = new OutlineNumberLayout();
		_myOutlineNumberPanel.LoadTextBlock(textBlock, ShapeModel.FlowDirection);
		return _myOutlineNumberPanel;
	}

	/// <summary>
	/// Left empty because placement happens in RestoreSettingInEditMode.
	/// </summary>
	protected override void SetPositionForParts()
	{
	}

	/// <summary>
	/// Parts of the parent figure follow FlexparentFigure, child parts follow FlexchildFigure, and
	/// the fixed parts go to their model location. A key missing from either the view or the model
	/// dictionary is skipped.
	/// </summary>
	private void RestoreSettingInEditMode()
	{
		if (TopicShapeModel.FlexparentFigure != null)
			RestorePositionParts(FlexibleLineShape.FlexparentParts, TopicShapeModel.FlexparentFigure);
		if (TopicShapeModel.FlexchildFigure != null)
			RestorePositionParts(FlexibleLineShape.FlexchildParts, TopicShapeModel.FlexchildFigure);
		var fixedParts = new[]
		                 {
		                 	PartsEnum.Expander,
		                 	PartsEnum.TopPlugInPanels,
		                 	PartsEnum.BottomPlugPanels,
		                 	PartsEnum.ActionItems,
		                 	PartsEnum.PluginIndicatorPanel
		                 };
		foreach (var key in fixedParts)
		{
			if (!Parts.ContainsKey(key) || !ShapeModel._modelparts.ContainsKey(key)) continue;
			var element = Parts[key];
			var location = ShapeModel._modelparts[key].Location;
			Canvas.SetLeft(element, location.X);
			Canvas.SetTop(element, location.Y);
		}
		InvalidateMeasure();
	}

	/// <summary>
	/// Each part's model X is read as a distance along the path, measured once per call. Adornments
	/// are placed in 26-wide slots one after another, and collapsed ones take no slot: starting at
	/// X=10, the first centre lands at 23 and the next at 49.
	/// </summary>
	private void RestorePositionParts(PartsEnum[] parts, PathFigure pathFigure)
	{
		var pathFigs = new[]
		               {
		               	pathFigure
		               };
		var pathGeometry = new PathGeometry(pathFigs);
		var length = FlexibleLineHelper.GetPathFigureLength(pathFigure);
		foreach (var key in parts)
		{
			if (!Parts.ContainsKey(key)) continue;
			if (!TopicShapeModel._modelparts.ContainsKey(key)) continue;
			//
			var m = TopicShapeModel._modelparts[key];
			var r = Parts[key];
			if (key == PartsEnum.Expander)
			{
				ExperimentHelper(pathGeometry, length, r, m.Location.X, m.Size);
			}
			else if (key == PartsEnum.Adornments)
			{
				var startX = m.Location.X;
				var size = new Size(26, 26);
				foreach (var child in ((Canvas)r).Children.Cast<AdornmentVisual>())
				{
					if (!child.Adornment.IsCollapsed)
					{
						ExperimentHelper(pathGeometry, length, child, startX, size);
						startX += size.Width;
					}
				}
			}
			else if (key == PartsEnum.OutlineNumber)
			{
				_myOutlineNumberPanel.LayoutAlongPath(pathFigure, m.Location.X);
			}
			else
			{
				ExperimentHelper(pathGeometry, length, r, m.Location.X, m.Size);
			}
		}
	}

	/// <summary>
	/// Centre distance w = startX + width/2. Past the path's end the element keeps its previous
	/// transform. Example: startX 10, width 40, length 200 gives w=30 and fraction 0.15; a tangent
	/// of (0,1) there gives a 90-degree rotation.
	/// </summary>
	private static void ExperimentHelper(PathGeometry pathGeometry, double length
	, FrameworkElement r, double startX, Size size)
	{
		var w = startX + size.Width / 2;
		if (w > length)
		{
			return;
		}
		//
		var a1 = w / length;
		System.Windows.Point p1;
		System.Windows.Point p2;
		pathGeometry.GetPointAtFractionLength(a1, out p1, out p2);
		//
		var g = r.RenderTransform as TransformGroup;
		// The group is built once and then reused; later calls expect the rotate at index 0 and
		// the translate at index 1.
		if (g == null)
		{
			g = new TransformGroup();
			g.Children.Add(new RotateTransform());
			g.Children.Add(new TranslateTransform());
			r.RenderTransform = g;
		}
		var rt = g.Children[0] as RotateTransform;
		var tt = g.Children[1] as TranslateTransform;
		// GetPointAtFractionLength returns the point and the tangent. Atan2 of the tangent gives
		// radians, which are converted to degrees.
		rt.Angle = Math.Atan2(p2.Y, p2.X) * 180 / Math.PI;
		const double adjustment = 3;
		// Rotation is about the element's centre, with the height padded by 3. The translate uses
		// the same centre, so that centre sits on the path point.
		rt.CenterX = size.Width / 2;
		rt.CenterY = (size.Height + adjustment) / 2;

		tt.X = p1.X - size.Width / 2;
		tt.Y = p1.Y - ((size.Height + adjustment) / 2);
	}

	protected override System.Windows.Media.Geometry CreateGeometry()
	{
		return ViewModel.TopicShapeModel.Geometry;
	}

	/// <summary>
	/// The hit-test polygons are filled with a transparent brush using EvenOdd, which gives a
	/// clickable area with no visible ink. The callout end decoration is drawn only when the node
	/// is not embedded and its connector is a CalloutConnector.
	/// </summary>
	protected override void DrawShape(DrawingContext dc, System.Windows.Media.Geometry geometry)
	{
		var g = WpfGeometry.CreateGeometryFromPolygons(TopicShapeModel.HitTestPolygons, true, FillRule.EvenOdd);
		dc.DrawGeometry(Brushes.Transparent, null, g);
		if (ViewModel.TopicNode.IsCallout && !IsEmbedded)
		{
			var variant = ViewModel.Connector as CalloutConnector;
			if (variant != null)
			{
				dc.DrawGeometry(ViewModel.ThumbBrush, ViewModel.FillPen, variant.EndDecoration());
			}
		}
	}

	/// <summary>
	/// CleanupModelControl removes these handlers. It runs on Dispose and at the start of a
	/// collapse animation.
	/// </summary>
	private void SetupModelControl()
	{
		ViewModel.TopicNode.View.IsEditingChanged += (_ModelIsEditingChanged);

		((AttachedPropertyHost)ViewModel.TopicNode).PropertyChanged += (_TopicNodePropertyChanged);

		_flexibleLine.BeginDrag += (_flexibleLine_BeginDrag);
		_flexibleLine.EndDrag += (_flexibleLine_EndDrag);

		_flexibleLine.ChangeToManualSettingLine += (_flexibleLine_ChangeToManualSettingLine);

		_label.EnterEdit += (_label_EnterEdit);
		_label.BeforeExitEdit += (_label_BeforeExitEdit);
		_label.TextEditorLocationChanged += (_label_TextEditorLocationChanged);

		TopicShapeModel.RenderInvalid += (TopicShapeModel_RenderInvalid);
		TopicShapeModel.PartRenderInvalid += new EventHandler<GenericEventArgs<PartsEnum>>(TopicShapeModel_PartRenderInvalid);
	}

	private void CleanupModelControl()
	{
		ViewModel.TopicNode.View.IsEditingChanged -= (_ModelIsEditingChanged);

		((AttachedPropertyHost)ViewModel.TopicNode).PropertyChanged -= (_TopicNodePropertyChanged);
		if (_label != null)
		{
			_label.EnterEdit -= (_label_EnterEdit);
			_label.BeforeExitEdit -= (_label_BeforeExitEdit);
			_flexibleLine.ChangeToManualSettingLine -= (_flexibleLine_ChangeToManualSettingLine);
		}
		_flexibleLine.BeginDrag -= (_flexibleLine_BeginDrag);
		_flexibleLine.EndDrag -= (_flexibleLine_EndDrag);

		TopicShapeModel.RenderInvalid -= (TopicShapeModel_RenderInvalid);
		// A new delegate still unsubscribes, because delegate equality compares the target and the
		// method.
		TopicShapeModel.PartRenderInvalid -= new EventHandler<GenericEventArgs<PartsEnum>>(TopicShapeModel_PartRenderInvalid);
	}

	/// <summary>
	/// Path-based placement is re-applied after the base refresh, since SetPositionForParts does
	/// nothing.
	/// </summary>
	protected override void RefreshParts(GenericEventArgs<PartsEnum> e)
	{
		base.RefreshParts(e);
		//
		RestoreSettingInEditMode();
	}

	/// <summary>
	/// After a manual edit, the line's current endpoints are copied into the model and automatic
	/// mode is switched off. PreventInvoke is cleared in finally even if an assignment throws.
	/// </summary>
	private void _flexibleLine_ChangeToManualSettingLine(object sender, System.EventArgs e)
	{
		TopicShapeModel.PreventInvoke = true;
		try
		{
			TopicShapeModel.FlexModel.StartPoint = _flexibleLine.StartPoint;
			TopicShapeModel.FlexModel.EndPoint = _flexibleLine.EndPoint;
			TopicShapeModel.FlexModel.IsAutomatic = false;
		}
		finally
		{
			TopicShapeModel.PreventInvoke = false;
		}
	}

	/// <summary>
	/// Ends immediate updates and detaches the editor from the topic visual before the label leaves
	/// edit mode.
	/// </summary>
	private void _label_BeforeExitEdit(object sender, System.EventArgs e)
	{
		TopicShapeModel.UpdateImmediately = false;
		if (_label.TextEditor != null)
		{
			TopicVisual.RemoveTextEditor(_label.TextEditor);
		}
	}

	/// <summary>
	/// Immediate updates are kept on for as long as the label is edited.
	/// </summary>
	private void _label_EnterEdit(object sender, System.EventArgs e)
	{
		TopicShapeModel.UpdateImmediately = true;
		if (_label.TextEditor != null)
		{
			TopicVisual.AddTextEditor(_label.TextEditor);
		}
	}

	/// <summary>
	/// Also wired to the handles' DragOver, so handle drags and line drags report the same
	/// changing/changed pair.
	/// </summary>
	void _flexibleLine_EndDrag(object sender, System.EventArgs e)
	{
		TopicShapeModel.NotifyTopicFlexibleLineChanged();
	}

	void _flexibleLine_BeginDrag(object sender, System.EventArgs e)
	{
		TopicShapeModel.NotifyTopicFlexibleLineChanging();
	}

	void _label_TextEditorLocationChanged(object sender, GenericEventArgs<System.Windows.Point> e)
	{
		TopicVisual.SetTextEditorLocation(_label.TextEditor, e.Value);
	}

	/// <summary>
	/// Defers the work onto the dispatcher queue instead of doing it inside the model's event;
	/// InvokeInvalidatePrivate then checks that the model is still live.
	/// </summary>
	void TopicShapeModel_RenderInvalid(object sender, EventArgs e)
	{
		Dispatcher.BeginInvoke(new Action(InvokeInvalidatePrivate));
	}

	/// <summary>
	/// Only the outline number is handled. It reloads its text block into the existing panel, and
	/// only when both the panel and the model part exist.
	/// </summary>
	void TopicShapeModel_PartRenderInvalid(object sender, GenericEventArgs<PartsEnum> e)
	{
		var p = e.Value;
		if (p == PartsEnum.OutlineNumber && _myOutlineNumberPanel != null)
		{
			if (!TopicShapeModel._modelparts.ContainsKey(PartsEnum.OutlineNumber))
				return;
			var txt = ((OutlineNumberPart)TopicShapeModel._modelparts[PartsEnum.OutlineNumber])
				.OutlineNumberTextBlock;
			_myOutlineNumberPanel.LoadTextBlock(txt, ShapeModel.FlowDirection);
		}
	}

	public override UIElement GetPartElement(PartsEnum key)
	{
		if (key == PartsEnum.Text)
			return _label;
		return base.GetPartElement(key);
	}

	/// <summary>
	/// Copies node selection into the line and the handles; Hidden keeps their layout. Deselecting
	/// also ends edit mode, and label editing is allowed only while the node is selected.
	/// </summary>
	private void UpdateSelection()
	{
		_flexibleLine.IsSelected = ViewModel.TopicNode.IsSelected;
		var visibility = ViewModel.TopicNode.IsSelected ? Visibility.Visible : Visibility.Hidden;
		if (dragControllerEnd != null)
			dragControllerEnd.ControlTarget.Visibility = visibility;
		if (dragControllerStart != null)
			dragControllerStart.ControlTarget.Visibility = visibility;
		if (!ViewModel.TopicNode.IsSelected)
			ViewModel.TopicNode.View.IsEditing = false;
		if (_label != null)
			_label.EnableEditing = ShapeModel.Node.IsSelected;
	}

	void _ModelIsEditingChanged(object sender, System.EventArgs e)
	{
		if (ViewModel.TopicNode.View.IsEditing)
		{
			_label.SwitchToEditMode(null);
		}
		else
		{
			_label.SwitchToCommonMode();
		}
	}

	/// <summary>
	/// Returns early when the line already matches the node's selection, which avoids repeated
	/// refreshes and refocusing. Newly selected nodes give keyboard focus to the label.
	/// </summary>
	void _TopicNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "IsSelected")
		{
			if (_flexibleLine.IsSelected == TopicVisual.TopicNode.IsSelected)
				return;
			UpdateSelection();
			InvalidateRender();
			if (_flexibleLine.IsSelected)
			{
				Keyboard.Focus(_label);
			}
			_label.EnableEditing = ShapeModel.Node.IsSelected;
		}
		else if (e.PropertyName == "ZoomType")
		{
			InvalidateRender();
		}
	}

	/// <summary>
	/// Not selected: both handles are removed. Selected and drawing: only the start handle remains.
	/// Selected and not drawing: only the end handle remains. Existing handles are moved to the
	/// current endpoints rather than recreated.
	/// </summary>
	private void SetupDragPoints()
	{
		// Always true, so handles are the larger yellow ellipse.
		const bool isEnabled = true;
		if (!TopicShapeModel.IsDrawing && TopicVisual.TopicNode.IsSelected)
		{
			if (dragControllerEnd == null)
			{
				dragControllerEnd = new DragPointController(CreateDragPointControlTarget(isEnabled), DragEndPointChanged);
				dragControllerEnd.ControllerBeginDrag += (_flexibleLine_BeginDrag);
				dragControllerEnd.ControllerDragOver += (_flexibleLine_EndDrag);
			}
			dragControllerEnd.SetPosition(_flexibleLine.EndPoint);
		}
		else if (dragControllerEnd != null)
		{
			_contentCanvas.Children.Remove(dragControllerEnd.ControlTarget);
			dragControllerEnd.Dispose();
			dragControllerEnd = null;
		}
		if (TopicShapeModel.IsDrawing && TopicVisual.TopicNode.IsSelected)
		{
			if (dragControllerStart == null)
			{
				dragControllerStart = new DragPointController(CreateDragPointControlTarget(isEnabled), DragStartPointChanged);
				dragControllerStart.ControllerBeginDrag += (_flexibleLine_BeginDrag);
				dragControllerStart.ControllerDragOver += (_flexibleLine_EndDrag);
			}
			dragControllerStart.SetPosition(_flexibleLine.StartPoint);
			return;
		}
		if (dragControllerStart != null)
		{
			_contentCanvas.Children.Remove(dragControllerStart.ControlTarget);
			dragControllerStart.Dispose();
		}
		dragControllerStart = null;
	}

	/// <summary>
	/// The ellipse is added to the line canvas here; SetupDragPoints removes it when its handle
	/// goes away.
	/// </summary>
	FrameworkElement CreateDragPointControlTarget(bool isEnabled)
	{
		FrameworkElement result;
		if (isEnabled)
		{
			result = new Ellipse
			         	{
			         		Fill = Brushes.LightYellow,
			         		Stroke = Brushes.Black,
			         		StrokeThickness = 1,
			         		Height = 11,
			         		Width = 11,
			         		Cursor = Cursors.Hand,
			         	};
		}
		else
		{
			result = new Ellipse
			         	{
			         		Fill = Brushes.White,
			         		Stroke = Brushes.Black,
			         		StrokeThickness = 1,
			         		Height = 8,
			         		Width = 8,
			         		Cursor = Cursors.Hand,
			         	};
		}
		Panel.SetZIndex(result, 999);
		_contentCanvas.Children.Add(result);
		return result;
	}

	/// <summary>
	/// Handlers are removed first so no event reaches half-disposed objects. The label's editor is
	/// detached from the topic visual before the label is disposed.
	/// </summary>
	public override void Dispose()
	{
		CleanupModelControl();
		//
		if (dragControllerStart != null)
			dragControllerStart.Dispose();
		if (dragControllerEnd != null) dragControllerEnd.Dispose();
		_contentCanvas.Children.Remove(_label);
		if (_label.TextEditor != null)
		{
			TopicVisual.RemoveTextEditor(_label.TextEditor);
		}
		_label.Dispose();
		_label = null;
		_flexibleLine.Dispose();
		_flexibleLine = null;
		base.Dispose();
	}

	/// <summary>
	/// Counts as highlighted only while in edit mode.
	/// </summary>
	public override bool IsHighlighted
	{
		get
		{
			return ViewModel.TopicNode.View.IsEditing;
		}
	}



	/// <summary>
	/// Switches to edit mode first so the label can mark the found text.
	/// </summary>
	public override void HighlightSearchResult(SearchResultDescriptor descriptors)
	{
		var isEditing = TopicVisual.TopicNode.View.IsEditing;
		if (!isEditing)
			TopicVisual.TopicNode.View.IsEditing = true;
		_label.OnSelectionChanged(descriptors);
	}

	/// <summary>
	/// Lazy iterator. With the mouse over the edit box it yields only spelling items, possibly
	/// none; otherwise it yields the remove, smooth and toggle-automatic commands.
	/// </summary>
	public override IEnumerable<object> GetSearchTargets()
	{
		if (_label.EditTextBox != null && _label.EditTextBox.IsMouseOver)
		{
			var items = CreateSpellingMenuItems(_label.EditTextBox);
			if (items == null)
				yield break;
			foreach (var item in items)
			{
				yield return item;
			}
			yield break;
		}
		yield return new MenuItem
		             	{
		             		Command = ApplicationCommands.Delete,
		             		Header = "REMOVE_NODE".Localize(),
		             	};
		yield return new MenuItem
		{
			Command = GuiCommands.SmoothLinkLine,
			Header = "SMOOTH_LINK_LINE".Localize(),
		};
		yield return new MenuItem
		{
			Command = GuiCommands.ToggleAutomaticFlexibleLine,
			Header = "TOGGLE_AUTO_FLEXIBLE_LINE".Localize(),
		};
	}

	/// <summary>
	/// None and Move return null with a duration of 0. The duration becomes max(d, min(2.5d,
	/// length/700)), so it never drops below d nor exceeds 2.5d. Example: d=0.3 and length 700 give
	/// 0.75; length 140 keeps 0.3.
	/// </summary>
	public override EaseObject CreateEaseObject(AnimationDirection direction, double duration, double delay, out double actualDuration)
	{
		actualDuration = 0;
		if (direction == AnimationDirection.None || direction == AnimationDirection.Move)
			return null;
		var length = FlexibleLineHelper.GetPathFigureLength(TopicShapeModel.Figure);
		const double speed = 700;
		duration = Math.Max(duration, Math.Min(duration * 2.5, length / speed));
		actualDuration = duration;
		// When a connector exists, it fades in over 0.2 from delay, the line is hidden by an empty
		// mask, and the line ease starts 0.1 later. Parts fade in during the second half.
		if (direction == AnimationDirection.Expand)
		{
			double connectorDelay = 0;
			if (ConnectorPart != null)
			{
				connectorDelay = 0.1;
				ConnectorPart.Visual.Opacity = 0;
				ArtefactAnimatorExtensions.AlphaTo(ConnectorPart.Visual, 1, connectorDelay * 2, null, delay);
				_mask = new PathGeometry();
				InvalidateRender();
			}
			FadeParts(0, 1, duration / 2, duration / 2 + delay);
			return CreateExpandEase(duration, connectorDelay + delay);
		}
		// Handlers are removed before collapsing so model events don't re-place parts
		// mid-animation. Parts fade out during the first half.
		CleanupModelControl();
		FadeParts(1, 0, duration / 2, delay);
		return CreateCollapseEase(duration, delay);
	}

	/// <summary>
	/// When a connector exists, the returned ease is its fade-out over d/4 starting at delay + d/4,
	/// not the mask ease. On completion the mask becomes empty; the connector visual is detached
	/// only when none existed at the start.
	/// </summary>
	private EaseObject CreateCollapseEase(double duration, double delay)
	{
		var hasVisual = ConnectorPart != null;
		var ease = ArtefactAnimator.AddEase(this, EXPANDANIMATION_NAME_FLEXIBLE_LINE_ANIMATION_COLLAPSE, 1, duration, null, delay);
		ease.Complete += (sender, percent) =>
		{
			_mask = new PathGeometry();
			if (!hasVisual)
				DetachConnectorVisual();
		};
		if (hasVisual)
			ease = ArtefactAnimatorExtensions.AlphaTo(ConnectorPart.Visual, 0, duration / 4, null, delay + duration / 4);
		return ease;
	}

	/// <summary>
	/// Completion clears the mask, so normal rendering resumes. With a delay, the line stays hidden
	/// until the ease starts.
	/// </summary>
	private EaseObject CreateExpandEase(double duration, double delay)
	{
		var ease = ArtefactAnimator.AddEase(this, EXPANDANIMATION_NAME_FLEXIBLE_LINE_ANIMATION_EXPAND, 1, duration, null, delay);
		ease.Complete += OnExpandComplete;
		if (delay != 0)
			SetMask(0);
		return ease;
	}

	/// <summary>
	/// Opacity is set to the start value at once, so elements sit at that value during the delay.
	/// </summary>
	private void FadeParts(double from, double to, double duration, double delay)
	{
		foreach (FrameworkElement element in Parts.Values)
		{
			element.Opacity = from;
			ArtefactAnimatorExtensions.AlphaTo(element, to, duration, null, delay);
		}
		_label.Opacity = from;
		ArtefactAnimatorExtensions.AlphaTo(_label, to, duration, null, delay);
	}

	private void OnExpandComplete(EaseObject ease, double percent)
	{
		_mask = null;
		InvalidateRender();
	}

	/// <summary>
	/// The getters return the target itself; the setters cast it back to this class.
	/// </summary>
	static object GetMaskAnimationValue(object target, GetterSetterData data)
	{
		return target;
	}

	static void SetMaskAnimationValue(object target, GetterSetterData data, double value)
	{
		var view = (FlexibleLineNodeDecorator)target;
		view.SetMask(value);
	}

	static object GetMaskAnimationValue2(object target, GetterSetterData data)
	{
		return target;
	}

	/// <summary>
	/// As the ease runs from 0 to 1, SetMask receives values from 1 down to 0.
	/// </summary>
	static void SetMaskAnimationValue2(object target, GetterSetterData data, double value)
	{
		var view = (FlexibleLineNodeDecorator)target;
		view.SetMask(1 - value);
	}

	public bool HasAnimatedGeometry
	{
		get
		{
			return !(_mask == null);
		}
	}

	/// <summary>
	/// 0 gives an empty path. Otherwise the value is flipped, and the figure is cut from the start
	/// side while drawing or from the end side otherwise. Example: length 200 and value 0.25 give
	/// value 0.75, so when not drawing it passes from=0, to=150; value 1 passes 0 and 0.
	/// </summary>
	void SetMask(double value)
	{
		if (TopicShapeModel == null)
		{
			_mask = null;
			return;
		}
		if (value == 0)
		{
			_mask = new PathGeometry();
		}
		else
		{
			var length = FlexibleLineHelper.GetPathFigureLength(TopicShapeModel.Figure);
			double from = 0;
			double to = 0;
			value = 1 - value;
			if (TopicShapeModel.IsDrawing)
			{
				from = length * value;
			}
			else
			{
				to = length * value;
			}
			var fig = FlexibleLineHelper.GetFigureWithMargin(TopicShapeModel.Figure, from, to);
			_mask = new PathGeometry(new PathFigure[] { fig });
		}
		InvalidateRender();
	}

	/// <summary>
	/// Runs later from the dispatcher, so the model may have been dropped or disposed by then.
	/// Otherwise it re-places the parts and rebuilds the handles at the current endpoints.
	/// </summary>
	private void InvokeInvalidatePrivate()
	{
		if (TopicShapeModel == null)
			return;
		if (TopicShapeModel.IsDisposed)
			return;
		//
		RestoreSettingInEditMode();
		SetupDragPoints();
	}

	/// <summary>
	/// Handle movement writes straight to the model, the end handle to the end point and
	/// DragStartPointChanged to the start point.
	/// </summary>
	private void DragEndPointChanged(DragPointController controller, System.Windows.Point point)
	{
		TopicShapeModel.SetEndPoint(point);
	}

	private void DragStartPointChanged(DragPointController controller, System.Windows.Point point)
	{
		TopicShapeModel.SetStartPoint(point);
	}
}
