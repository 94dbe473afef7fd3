/*
 * Virtualizing items panel that lays out fixed-size cells in rows, scrolls vertically only, and
 * acts as its own IScrollInfo for a ScrollViewer. Measure records the viewport and computes the
 * extent from the item count and the items per row. It then realizes containers only for rows
 * between FirstItemIndex and LastItemIndex and removes every other container. Arrange places the
 * realized children starting at the top of the first visible row. Scrolling never moves children
 * one by one: SetVerticalOffset clamps the offset, shifts the whole panel with a translate
 * transform, and re-realizes the visible range. The offset, viewport and extent fields are shared
 * by all these steps and read by the ScrollViewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MineTro.Wpf.Controls
{
	/// <summary>
	/// An implementation of the IScrollInfo interface. This class implements an item
	/// panel that is able to virtualize its items. This panel lays out its items in rows
	/// much like the stock WrapPanel. All items have the same size, given by
	/// <see cref="ElementWidth"/> and <see cref="ElementHeight"/>.
	/// </summary>
	public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
	{
		#region |  Informal Interface  |

		// The viewport's scroll owner.
		private ScrollViewer scrollOwner = null;

		// The size that the panel computed to accommodate its items.
		private Size extendSize;

		// The last size that this panel was constrained to. If the next constraint is
		// different, the scroll owner is asked to re-evaluate the scroll information.
		private Size viewportSize;

		// This value is how the panel will move its items. Changing the offset will scroll
		// the panel accordingly. This value is measured in pixels not items.
		private double verticalOffset = 0.0;

		// The translate transform used to scroll the panel vertically.
		private readonly TranslateTransform verticalTranslation;

		// True when panel will scroll in the vertical direction.
		private bool canVerticallyScroll = false;

		// The constraint used to measure every child.
		private readonly Size infiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

		#endregion

		#region |  Dependency Properties  |

		// Dependency Properties

		/// <summary>
		/// Identifies the <see cref="ElementWidth"/> dependency property. This property's value
		/// controls the width that a single item owned by the panel. All items have the same width.
		/// </summary>
		public static readonly DependencyProperty ElementWidthProperty =
			DependencyProperty.Register("ElementWidth", typeof(double), typeof(VirtualizingWrapPanel),
			new UIPropertyMetadata(64.0));

		/// <summary>
		/// Identifies the <see cref="ElementHeight"/> dependency property. This property's value
		/// control the height that a single item owned by the panel. All items have the same
		/// height.
		/// </summary>
		public static readonly DependencyProperty ElementHeightProperty =
			DependencyProperty.Register("ElementHeight", typeof(double), typeof(VirtualizingWrapPanel),
			new UIPropertyMetadata(64.0));

		/// <summary>
		/// Gets or sets the value assigned to the <see cref="ElementWidthProperty"/> dependency
		/// property.
		/// </summary>
		public double ElementWidth
		{
			get { return (double)GetValue(ElementWidthProperty); }
			set { SetValue(ElementWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the value assigned to the <see cref="ElementHeightProperty"/> dependency
		/// property.
		/// </summary>
		public double ElementHeight
		{
			get { return (double)GetValue(ElementHeightProperty); }
			set { SetValue(ElementHeightProperty, value); }
		}

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public VirtualizingWrapPanel()
		{
			// Items will be moved with a translate transform.
			verticalTranslation = new TranslateTransform();
			RenderTransform = verticalTranslation;

		}

		/// <summary>
		/// This panel will ask each item it owns how large it wishes to be, adjusting
		/// scrolling properties accordingly.
		/// </summary>
		/// <param name="constraint">The size that the panel is allowed to be.</param>
		/// <returns>The given constraint.</returns>
		protected override Size MeasureOverride(Size constraint)
		{
			// A changed constraint alone is enough to make the scroll owner re-read the viewport
			// below.
			bool invalidate = viewportSize != constraint;

			viewportSize = constraint;

			// Make sure there exists at least one child to measure.
			GenerateTopLine();

			// Compute the size of the extent this panel owns based on the number of
			// items per each row.
			int pages = ItemsPerPage;
			// Example: 10 items in a 200-wide viewport with 64x64 cells give 3 per row, ceil(10 /
			// 3) = 4 rows and an extent height of 256.
			Size size = new Size(constraint.Width,
				Math.Ceiling((double)AdditionalChildren / (double)pages) * ElementHeight);

			invalidate = invalidate || size != extendSize;

			extendSize = size;

			// Generate the children that are visible in the viewport.
			RefreshChildren();

			foreach (UIElement element in InternalChildren)
			{
				// Supply all the children with an infinite constraint.
				element.Measure(infiniteSize);
			}

			// Invalidate the viewport size immediately.
			if (invalidate && scrollOwner != null)
			{
				scrollOwner.InvalidateScrollInfo();
			}

			// Returning the constraint makes the panel claim all the space offered; the extent,
			// not the desired size, drives scrolling.
			return constraint;
		}

		/// <summary>
		/// Computed the amount of items per each row owned by this panel. This will return
		/// at least one, even if the elements cannot fully fit in the viewport.
		/// </summary>
		private int ItemsPerPage
		{
			// The zero check avoids dividing by zero, and a viewport narrower than one cell still
			// gets one item per row.
			get
			{
				// Make sure there always exists at least one element per each row, even when
				// that element is overflowing the panel's bounds.
				if (viewportSize.Width <= ElementWidth || ElementWidth == 0.0)
				{
					return 1;
				}

				// The cast truncates, so 200 / 64 = 3.125 gives 3 items per row.
				return (int)(viewportSize.Width / ElementWidth);
			}
		}

		/// <summary>
		/// Computes the index of the first item that must be visible. This will floor the
		/// computed value since we want to remain conservative, such that we compute the
		/// first item that should potentially be visible before it is visible.
		/// </summary>
		private int FirstItemIndex
		{
			get
			{
				// The item height is constant and defined in a dependency property.
				if (ElementHeight == 0)
				{
					// Panel has not been given a size yet.
					return 0;
				}

				// Whole rows scrolled past, times items per row: an offset of 150 with 64-high
				// rows and 3 per row gives row 2, which is index 6.
				return ((int)(verticalOffset / ElementHeight)) * ItemsPerPage;
			}
		}

		/// <summary>
		/// Computes the index of the last item that must be visible. Two additional rows
		/// are generated so that partially visible rows are covered.
		/// </summary>
		private int LastItemIndex
		{
			get
			{
				double dividend = ElementHeight;
				if (dividend == 0.0)
				{
					// Panel has not been given a size yet.
					return 0;
				}

				double remainder = viewportSize.Height / ElementHeight;
				// Rows that fit in the viewport, truncated, plus two: a 300-high viewport gives 4
				// + 2 = 6 rows, or 18 items at 3 per row.
				double unclippedItems = ((int)remainder + 2) * ItemsPerPage;

				int numberOfItemsToGenerate = FirstItemIndex + (int)Math.Ceiling(unclippedItems);

				// Do not let the index fall out out bounds since indices are zero based,
				// while the extents are 1-based.
				numberOfItemsToGenerate -= 1;

				// With a first index of 6 this gives 6 + 18 - 1 = 23, clamped to the last item;
				// with no items the result is -1, so no containers are generated.
				return Math.Min(numberOfItemsToGenerate, AdditionalChildren - 1);
			}
		}

		/// <summary>
		/// Bulk of the virtualization work is done here. This method invalidates and re-evaluates
		/// the children that exist within the viewport, adding new, and removing old children.
		/// </summary>
		private void RefreshChildren()
		{
			// Everything visible exists within the inclusive range defined by
			// FirstItemIndex and LastItemIndex.

			IItemContainerGenerator generator = ItemContainerGenerator;
			// An Offset of 0 means the item already has a container at child Index. Otherwise the
			// position is relative to the preceding realized child, so a new container belongs
			// right after it.
			GeneratorPosition position = generator.GeneratorPositionFromIndex(FirstItemIndex);
			int childIndex = (position.Offset == 0) ? position.Index : position.Index + 1;
			// Passing true lets generation start on an already realized item, which is returned
			// again with newlyRealized false instead of being recreated.
			using (generator.StartAt(position, GeneratorDirection.Forward, true))
			{
				for (int itemIndex = FirstItemIndex; itemIndex <= LastItemIndex; ++itemIndex, ++childIndex)
				{
					bool newlyRealized;

					// Get or create the child.
					UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
					if (newlyRealized)
					{
						// Figure out if we need to insert the child at the end or somewhere in the middle.
						if (childIndex >= AdditionalChildren)
						{
							AddInternalChild(child);
						}
						else
						{
							InsertInternalChild(childIndex, child);
						}
						if (child != null)
						{
							generator.PrepareItemContainer(child);
						}
					}
					// Each visible child is measured at the cell size; MeasureOverride then
					// measures every child again without limits.
					if (child != null)
					{
						// Measurements will depend on layout algorithm.
						child.Measure(new Size(ElementWidth, ElementHeight));
					}
				}
			}

			// Remove the children that are outside the visible range.
			RemoveChildrenOutsideRange(FirstItemIndex, LastItemIndex);
		}

		/// <summary>
		/// Remove all children whose item index lies outside the inclusive range defined
		/// from the specified lower and upper bound.
		/// </summary>
		/// <param name="begin">Lower bound of the range to keep.</param>
		/// <param name="end">Upper bound of the range to keep.</param>
		private void RemoveChildrenOutsideRange(int begin, int end)
		{
			UIElementCollection children = InternalChildren;
			// Walks backwards so that removing a child does not shift the indices of children
			// still to be checked.
			for (int childIndex = children.Count - 1; childIndex >= 0; childIndex--)
			{
				IItemContainerGenerator generator = ItemContainerGenerator;
				GeneratorPosition position = new GeneratorPosition(childIndex, 0);
				int itemIndex = generator.IndexFromGeneratorPosition(position);
				if (itemIndex >= begin && itemIndex <= end)
					continue;

				try
				{
					// A failing generator removal is swallowed, but the child is still removed
					// from the panel below.
					generator.Remove(position, 1);
				}
				catch (Exception)
				{
					// Ignore children that cannot be removed by the generator.
				}

				RemoveInternalChildRange(childIndex, 1);
			}
		}

		/// <summary>
		/// Generates the first line of items in the panel. This is done to ensure at least
		/// one element exists to be measured, so that scroll offsets can be re-evaluated.
		/// </summary>
		private void GenerateFirstLine()
		{
			// Realizes only the container for item 0, or nothing when the list is empty, so
			// measuring starts with at least one child whenever there are items.
			IItemContainerGenerator generator = ItemContainerGenerator;
			GeneratorPosition position = generator.GeneratorPositionFromIndex(0);
			using (generator.StartAt(position, GeneratorDirection.Forward))
			{
				UIElement child = generator.GenerateNext() as UIElement;
				if (child != null)
				{
					generator.PrepareItemContainer(child);
					AddInternalChild(child);
				}
			}
		}

		/// <summary>
		/// The line at the top of the panel is designed to always be visible, so it must
		/// always exist. This method checks that it exists and knows what to do if it
		/// does not.
		/// </summary>
		private void GenerateTopLine()
		{
			if (InternalChildren.Count == 0)
			{
				GenerateFirstLine();
			}
		}

		/// <summary>
		/// Count the number of items owned by the items control that hosts this panel.
		/// </summary>
		private int AdditionalChildren
		{
			get
			{
				int children = 0;
				// Counts the items of the ItemsControl hosting this panel; outside an items host
				// the count is 0.
				ItemsControl host = ItemsControl.GetItemsOwner(this);
				if (host != null && host.Items != null)
				{
					children = host.Items.Count;
				}

				return children;
			}
		}

		/// <summary>
		/// Places the generated children in rows, spreading the remaining width of each
		/// row evenly between the items.
		/// </summary>
		/// <param name="finalSize">The size that this panel is arranged to.</param>
		/// <returns>The given final size.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Go back to the top when there is nothing left to scroll to.
			if (LastItemIndex <= FirstItemIndex)
			{
				// This runs during arrange and re-realizes children through SetVerticalOffset, for
				// example when at most one item is in the visible range.
				SetVerticalOffset(0.0);
			}

			// yExpand rounds the offset down to a row boundary: 150 with 64-high rows gives 128,
			// the top of row 2. The first realized child sits there once the transform shifts the
			// panel up by 150.
			double xPlacement = 0.0;

			// Offset everything to the row of the first item this panel shows.
			double yExpand = verticalOffset - (verticalOffset % ElementHeight);
			double xExpand = 0.0;

			// If there are more children than fit in a row, spread the remaining space
			// between the items.
			if (InternalChildren.Count > ItemsPerPage)
			{
				// Spare width is split evenly per item: 200 wide with 3 cells of 64 leaves 8, so
				// each cell is 66.67 wide and the items start at 1.33, 68 and 134.67. When the
				// children fit in one row, xExpand stays 0 and the items pack to the left.
				xExpand = (finalSize.Width - (ItemsPerPage * ElementWidth)) / ItemsPerPage;
			}

			for (int childIndex = 0; childIndex < InternalChildren.Count; ++childIndex)
			{
				UIElement child = InternalChildren[childIndex];
				if (xPlacement > 0.0 && xPlacement + ElementWidth > finalSize.Width)
				{
					xPlacement = 0.0;
					yExpand += ElementHeight;
				}

				// The column comes from the child index, which matches the item's column because
				// the first realized item always starts a row.
				int indexOffset = childIndex % ItemsPerPage;

				child.Arrange(new Rect(
					(0.5 * xExpand) + (indexOffset * (ElementWidth + xExpand)),
					yExpand,
					ElementWidth,
					ElementHeight));
				xPlacement += ElementWidth;
			}

			return finalSize;
		}

		#region Scrolling

		/// <summary>
		/// Scrolls this panel in the vertical direction by a single line.
		/// </summary>
		public void LineDown()
		{
			// Arrow-key lines move 15 pixels, while wheel and page steps move one row height.
			SetVerticalOffset(this.verticalOffset + 15.0);
		}

		/// <summary>
		/// Scrolls this panel in the vertical direction by a single line.
		/// </summary>
		public void LineUp()
		{
			SetVerticalOffset(this.verticalOffset - 15.0);
		}

		/// <summary>
		/// Scrolls this panel in the vertical direction by a single line.
		/// </summary>
		public void MouseWheelDown()
		{
			SetVerticalOffset(this.verticalOffset + this.ElementHeight);
		}

		/// <summary>
		/// Scrolls this panel in the vertical direction by a single line.
		/// </summary>
		public void MouseWheelUp()
		{
			SetVerticalOffset(this.verticalOffset - this.ElementHeight);
		}

		/// <summary>
		/// Scrolls this panel in the vertical direction by a single line.
		/// </summary>
		public void PageDown()
		{
			SetVerticalOffset(this.verticalOffset + this.ElementHeight);
		}

		/// <summary>
		/// Scrolls this panel in the vertical direction by a single line.
		/// </summary>
		public void PageUp()
		{
			SetVerticalOffset(this.verticalOffset - this.ElementHeight);
		}

		/// <summary>
		/// Sets the absolute amount that the scroll owner should scroll
		/// with regards of the position of the offset.
		/// </summary>
		/// <param name="offset">The new scroll offset.</param>
		public void SetVerticalOffset(double offset)
		{
			offset = Math.Max(0.0, offset);
			// Clamps to the range from 0 to extent minus viewport. When the items are shorter than
			// the viewport that upper bound is negative, so the check below resets the offset to
			// 0.
			offset = Math.Min(this.extendSize.Height - this.viewportSize.Height, offset);

			// Mimic the behavior of the stock panel, do not scroll beyond the limit
			// of the items, always fill up empty space if at the end of the physical
			// viewport.
			if (offset < 0.0)
			{
				offset = 0.0;
			}

			this.verticalOffset = offset;
			// Moving the whole panel up by the offset scrolls it, and the ScrollViewer is then
			// told to read the new offset.
			verticalTranslation.Y = -verticalOffset;

			RefreshChildren();

			if (scrollOwner != null)
			{
				scrollOwner.InvalidateScrollInfo();
			}
		}

		#endregion

		#region IScrollInfo Members

		/// <summary>
		/// Horizontal scrolling is disabled: the horizontal members do nothing and the horizontal
		/// offset is always 0.
		/// </summary>
		public bool CanHorizontallyScroll { get { return false; } set { } }
		public bool CanVerticallyScroll { get { return this.canVerticallyScroll; } set { this.canVerticallyScroll = value; } }
		public double ExtentHeight { get { return extendSize.Height; } }
		public double ExtentWidth { get { return extendSize.Width; } }
		public double HorizontalOffset { get { return 0.0; } }

		public void LineLeft() { }
		public void LineRight() { }
		/// <summary>
		/// Returns the rectangle without scrolling, so bringing a child into view does not move the
		/// panel.
		/// </summary>
		public Rect MakeVisible(Visual visual, Rect rectangle) { return rectangle; }
		public void MouseWheelLeft() { }
		public void MouseWheelRight() { }
		public void PageLeft() { }
		public void PageRight() { }

		public ScrollViewer ScrollOwner
		{
			get { return scrollOwner; }
			set { scrollOwner = value; }
		}

		public void SetHorizontalOffset(double offset) { }
		public double VerticalOffset { get { return this.verticalOffset; } }
		public double ViewportHeight { get { return viewportSize.Height; } }
		public double ViewportWidth { get { return viewportSize.Width; } }

		#endregion
	}
}
