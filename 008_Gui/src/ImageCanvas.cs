/*
 * Shows one image node part in a focusable canvas. The image sits in a border that is placed and
 * sized from the model, and the canvas reports the model's size as its own. Model change events,
 * which may come from other threads, reach UpdateImage on the UI thread. The Delete and
 * layout-mode commands are bound on the canvas and forwarded to the model. The drag-source advisor
 * is attached only while the canvas has focus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MineTro.Gui;
using MineTro.Wpf;
using MineTro.Wpf.DragAndDrop;
using MineTro;
using MineTro.Utils;

class ImageCanvas : Canvas
{
	Image _image;
	Border _imageBorder;
	ImageDragSourceAdvisor _dragSourceAdvisor;
	#region Properties
		private IImageNodePart _model;
	internal IImageNodePart Model
	{
		get { return _model; }
		private set { _model = value; }
	}
	#endregion
	public ImageCanvas (IImageNodePart model)
	{
		Model = model;
		Model.ImageChanged += OnModelChanged;

		// Focusable must be true for GotFocus and LostFocus to fire, and those events attach and
		// detach the drag-source advisor. Setting FocusVisualStyle to null hides the focus
		// rectangle.
		this.Focusable = true;
		this.FocusVisualStyle = null;
		this.CommandBindings.Add (
			new CommandBinding(ApplicationCommands.Delete, delegate {
				DeleteImage();
				
			}, delegate(object sender, CanExecuteRoutedEventArgs e){
				e.CanExecute = true;
				
			})
		);
		this.CommandBindings.Add (
			new CommandBinding(GuiCommands.ImageLayoutMode, delegate(object sender, ExecutedRoutedEventArgs e) {
				// A null or empty parameter leaves the layout mode unchanged. A parameter equal to
				// the first resource string gives Uniform, one equal to the second gives
				// UniformToFill, and any other gives Fill.
				var parameter = e.GetParameter() as string;
				if(!String.IsNullOrEmpty(parameter))
				{
					Model.ImageData.LayoutMode = 
						(parameter == ResourceStrings.GetDecodedString (32476) ? Stretch.Uniform :
						 parameter == ResourceStrings.GetDecodedString (32498) ?  Stretch.UniformToFill : 
						 Stretch.Fill);
				}
				
			}, delegate(object sender, CanExecuteRoutedEventArgs e){
				e.CanExecute = true;
			})
		);

		_image = new Image () {
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
		};
		_imageBorder = new Border () {
			Child = _image,
		};

		this.Children.Add (_imageBorder);
		UpdateImage ();
		_dragSourceAdvisor = new ImageDragSourceAdvisor ();
		this.GotFocus += delegate {
			DragDropManager.SetDragSourceAdvisor (this, _dragSourceAdvisor);
		};
		this.LostFocus += delegate {
			DragDropManager.SetDragSourceAdvisor (this, null);
		};

	}

	public IEnumerable<object> CreateContextMenuItems ()
	{
		return new List<object>().Set (l => {
			l.Add(new MenuItem() {
				Header = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32467)),
				Command = GuiCommands.ImageLayoutMode,
				CommandParameter = ResourceStrings.GetDecodedString (32476),
			});
			l.Add(new MenuItem() {
				Header = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32448)),
				Command = GuiCommands.ImageLayoutMode,
				CommandParameter = ResourceStrings.GetDecodedString (32498),
			});
			l.Add(new MenuItem() {
				Header = LocalizeStringExtension.Localize(ResourceStrings.GetDecodedString (32503)),
				Command = GuiCommands.ImageLayoutMode,
				CommandParameter = ResourceStrings.GetDecodedString (32487),
			});
		});
	}
	
	protected override void OnContextMenuOpening (ContextMenuEventArgs e)
	{
		base.OnContextMenuOpening (e);
		// Opening the menu focuses the canvas, so GotFocus attaches the drag advisor even when the
		// user only right-clicked.
		if (!IsFocused) {
			Focus();
		}
	}
	void OnModelChanged (object sender, EventArgs e)
	{
		// Off the UI thread the update is queued with BeginInvoke, so it runs later and the thread
		// that raised the event does not wait for it.
		if (Dispatcher.CheckAccess()) {
			UpdateImage ();
			InvalidateMeasure ();
		} else {
			Dispatcher.BeginInvoke (new Action (delegate {
				UpdateImage ();
				InvalidateMeasure ();
			}));
		}
	}
	void UpdateImage ()
	{
		// The source and stretch go on the Image, while the position and size go on its Border,
		// and the Image is centered inside that Border.
		_Image (Model.Image);
		_ImagePosition (Model.Position);
		_image.Stretch = Model.ImageData.LayoutMode;
		_ImageSize (Model.ImageSize);
	}
	void _Image (BitmapImage image)
	{
		_image.Source = image;
	}
	void _ImagePosition (Point position)
	{
		Canvas.SetLeft (this._imageBorder, position.X);
		Canvas.SetTop (this._imageBorder, position.Y);
	}
	void _ImageSize (Size size)
	{
		_imageBorder.Width = size.Width;
		_imageBorder.Height = size.Height;
	}

	#region Layout & Rendering
	protected override Size MeasureOverride (Size availableSize)
	{
		// The base Canvas still measures the children, but its result is dropped: the desired size
		// is always Model.Size, whatever space is offered.
		base.MeasureOverride (availableSize);
		return Model.Size;
	}

	protected override void OnRender (DrawingContext drawingContext)
	{
		// A transparent fill over Model.Size makes the empty parts of the canvas hit-testable, so
		// clicks and context menus reach it where no image is drawn.
		drawingContext.DrawRectangle (Brushes.Transparent, null, new Rect(Model.Size));
		base.OnRender (drawingContext);
	}


	#endregion

	public Point ScreenPosition
	{
		get {
			// Adds the model offset to this canvas's own Left and Top in its parent. If those are
			// unset, Canvas.GetLeft and GetTop return NaN, and the result is NaN as well.
			return new Point (Canvas.GetLeft (this) + Model.Position.X, Canvas.GetTop (this) + Model.Position.Y);
		}
	}

	internal double GetModelRotation ()
	{
		return Model.GetRotation ();
	}

	public Size ModelSize
	{
		// This is the model's image size, not the Model.Size used when measuring.
		get { return Model.ImageSize; }
	}
	#region Actions
	public void DeleteImage()
	{
		Model.Remove();
	}
	#endregion
}
