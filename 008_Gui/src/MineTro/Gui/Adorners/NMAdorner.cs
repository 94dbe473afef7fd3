/*
 * Adorner base that hosts framework elements as visual children over an adorned element. It
 * registers itself on that element's adorner layer when constructed and re-raises the element's
 * SizeChanged as ContentSizeChanged. Left and Top shift everything through GetDesiredTransform,
 * and setting either one asks the layer to re-run that transform. Dispose undoes the constructor
 * by detaching the size handler and removing the adorner from the layer.
 */
namespace MineTro.Gui.Adorners
{
	using System;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Media;

	public abstract class NMAdorner : Adorner, IDisposable
	{
		#region constructor
		public NMAdorner(UIElement adornedElement) : base(adornedElement)
		{
			// Created before joining the layer, so VisualChildrenCount and GetVisualChild have a
			// collection to read once the layer starts measuring this adorner.
			this.VisualChildren = new VisualCollection(this);
			FrameworkElement aFrameworkElement = adornedElement as FrameworkElement;
			if (aFrameworkElement != null)
				aFrameworkElement.SizeChanged += this.OnSizeHasChanged;
			// GetAdornerLayer returns null when no adorner layer exists above the element, for
			// example before it is in a visual tree; the adorner then joins no layer.
			this.Layer = AdornerLayer.GetAdornerLayer(AdornedElement);
			if (this.Layer == null)
				return;
			this.Layer.Add(this);
		}
		#endregion constructor

		private AdornerLayer Layer;

		public void AddVisual(FrameworkElement visual)
		{
			this.VisualChildren.Add(visual);
		}

		public void RemoveVisual(FrameworkElement visual)
		{
			if (this.VisualChildren.Contains(visual))
				this.VisualChildren.Remove(visual);
		}

		public VisualCollection VisualChildren { get; private set; }

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Every child gets the whole final size at the origin; subclasses that place children
			// individually override this.
			foreach (UIElement aUIElement in this.VisualChildren)
				aUIElement.Arrange(new Rect(finalSize));
			return finalSize;
		}

		protected override int VisualChildrenCount => this.VisualChildren.Count;

		protected override Visual GetVisualChild(int index)
		{
			return this.VisualChildren[index];
		}

		#region properties

		public event SizeChangedEventHandler ContentSizeChanged;

		protected virtual void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (ContentSizeChanged != null)
				ContentSizeChanged(sender, e);
		}

		private void OnSizeHasChanged(object e, SizeChangedEventArgs o)
		{
			this.OnContentSizeChanged(e, o);
		}

		private double _left;

		public double Left
		{
			get { return _left; }
			set
			{
				_left = value;
				this.UpdatePosition();
			}
		}

		private double _top;

		public double Top
		{
			get { return _top; }
			set
			{
				_top = value;
				this.UpdatePosition();
			}
		}

		/// <summary>
		/// The Left/Top translation is added ahead of the layer's own transform. Visibility is only
		/// ever forced to Visible here, and only when Left is positive.
		/// </summary>
		public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
		{
			GeneralTransformGroup aPositionTransform = new GeneralTransformGroup();
			aPositionTransform.Children.Add(new TranslateTransform(this.Left, this.Top));
			if (Left > 0)
				this.Visibility = Visibility.Visible;
			aPositionTransform.Children.Add(base.GetDesiredTransform(transform));
			return aPositionTransform;
		}

		#endregion properties

		#region methods

		/// <summary>
		/// Goes through Parent rather than the stored Layer, so nothing happens until the adorner
		/// actually sits in a layer.
		/// </summary>
		public void UpdatePosition()
		{
			AdornerLayer aLayer = this.Parent as AdornerLayer;
			if (aLayer != null)
				aLayer.Update(AdornedElement);
		}

		public virtual void Dispose()
		{
			// Runs at most once, and detaches the size handler only when the adorned element is a
			// FrameworkElement, matching what the constructor attached.
			for (UIElement anAdornedElement = this.AdornedElement; anAdornedElement != null; anAdornedElement = null)
			{
				FrameworkElement aFrameworkElement = this.AdornedElement as FrameworkElement;
				while (aFrameworkElement != null)
				{
					FrameworkElement aFrameElement = this.AdornedElement as FrameworkElement;
					if (aFrameElement != null)
						aFrameElement.SizeChanged -= this.OnSizeHasChanged;
					aFrameworkElement = null;
				}
			}
			if (this.Layer != null)
				this.Layer.Remove(this);
		}

		#endregion methods
	}
}
