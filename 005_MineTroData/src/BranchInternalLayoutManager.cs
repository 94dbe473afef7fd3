using System;
using System.Drawing;
using MineTro.Utils;
using MineTro.Data.Graphics;

namespace MineTro.Data {
	/// <summary>
	/// Manages the layout of the graphics inside a branch
	/// </summary>
	public class BranchInternalLayoutManager {

		/*
		 * Events that need to be dealt with:
		 * 
		 * - The MainGraphic may be resized
		 *   - Triggered from the main graphic: MainGraphic_BoundsResized
		 * - The MainGraphic may be repositioned
		 *   - Triggered from the main graphic: MainGraphic_BoundsResized
		 * - The EnclosedTextArea (and therefore the text it encloses) may be resized for either free or fixed/wrapping text
		 *   - Both triggered from the EnclosedTextArea: EnclosedTextAreaUpdated
		 * - The TextRelativePosition may be changed, moving the EnclosedTextArea within the branchbounds
		 *   - Triggered from the branch: BranchTextPositionChanged
		 * - The main graphic type can change
		 *   - Handled by this class: MainGraphicTypeChanged
		 * - The enclosed image can be added/removed or change its size
		 */

		/// <summary>
		/// Handles a call to change the bounds of an NMMapBranch's main graphic
		/// </summary>
		/// <param name="branch">The map branch being modified</param>
		/// <param name="oldBounds">The bounds prior to change</param>
		public virtual void MainGraphic_BoundsResized(NMMapBranch branch, RectangleF oldBounds) {
			if(branch == null) {
				throw new ArgumentNullException("branch");
			}

			if(branch.IsLoading) {
				return;
			}

			branch.BeginMovingGraphics();

			try {
				// Consider the change to the MainGraphic caused by the resize event:
				var newBounds = branch.MainGraphic.Bounds;

				// First, the new bounds of the enclosed text area
				var oldRealTextArea = branch.EnclosedTextArea.Bounds;
				var newRealTextArea = oldRealTextArea;

				RectangleF oldTextArea = GetTextArea(branch, oldBounds);

				// Check if the width represented by the textarea was previously at an extreme
				bool atLeftEdge = oldRealTextArea.X <= oldTextArea.X + 0.001f;
				bool atRightEdge = oldRealTextArea.Right >= oldTextArea.Right - 0.001f;

				// Similarly for top and bottom, although this would only be in circumstances where at least 
				// one of the branch is not small (so the text area cannot be vertically centered)
				bool atTopEdge = oldRealTextArea.Y <= oldTextArea.Y + 0.001f;
				bool atBottomEdge = oldRealTextArea.Bottom >= oldTextArea.Bottom - 0.001f;

				// Now see what the new text area would be:
				var newTextArea = GetTextArea(branch, newBounds);

				// The X-position and width of the new real area:
				if(atLeftEdge) {
					// If it was at an extreme it should now start at the start of the calculated new text area:
					newRealTextArea.X = newTextArea.X;
				}
				if(atRightEdge) {
					// if it was at the right edge, make sure the width is set to the extremity of the calculated text area:
					newRealTextArea.Width = newTextArea.Right - newRealTextArea.X;
				}
				// In practice this shouldn't happen (because as elsewhere in the code, the text area should be narrower to allow for the images):
				if(newRealTextArea.Right > newTextArea.Right) {
					newRealTextArea.X = newTextArea.Right - newRealTextArea.Width;
				}
				// Make sure the text area doesn't stick out over the left edge
				if(newRealTextArea.X < newTextArea.X) {
					newRealTextArea.X = newTextArea.X;
				}

				// Because the width may have changed we need to recalculate the height:
				if(newRealTextArea.Width != oldRealTextArea.Width) {
					newRealTextArea.Height = branch.EnclosedTextArea.RequiredSize(newRealTextArea.Width).Height;
				}

				// Check whether the height of the text area is more than that of its container
				// (lines and flexibranches are left as they are):
				if(!(branch.MainGraphic is NMLine) && !(branch.MainGraphic is NMFlexiBranch)) {
					// Check the main graphic is big enough
					float vertincrease = 0;
					if(newRealTextArea.Height < oldRealTextArea.Height && (atTopEdge || atBottomEdge)) {
						vertincrease = newRealTextArea.Height - oldRealTextArea.Height;
					} else if(newTextArea.Height < newRealTextArea.Height) {
						vertincrease = newRealTextArea.Height - newTextArea.Height;
					}
					if(vertincrease != 0) {
						newBounds.Y -= vertincrease/2;
						newBounds.Height += vertincrease;
						branch.MainGraphic.Bounds = newBounds;
					}
				}

				// Y-position of the new real area:
				if(branch.MainGraphic is NMLine && branch.EnclosedImage == null) {
					// reset Y to just above the branch
					newRealTextArea.Y = newBounds.Y - 3 - newRealTextArea.Height;
				} else if(branch.MainGraphic is NMFlexiBranch) {
					newRealTextArea.Y = ((NMFlexiBranch)branch.MainGraphic).YPositionForEnclosedTextArea;
				} else {
					switch(branch.TextRelativePosition) {
						case TextRelativePosition.Above:
							newRealTextArea.Y = newBounds.Y + 3;
							break;
						case TextRelativePosition.Centered:
						default:
							newRealTextArea.Y = Geometry.Middle(newBounds).Y - newRealTextArea.Height/2;
							break;
						case TextRelativePosition.Below:
							newRealTextArea.Y = newBounds.Bottom - 3 - newRealTextArea.Height;
							break;
					}
				}

				// Finally, set the new text area
				branch.EnclosedTextArea.Bounds = newRealTextArea;

				// The enclosed image gets bounds resized as well:
				if(branch.EnclosedImage != null) {
					branch.EnclosedImage.Bounds = GetEnclosedImageArea(branch);
				}

			} finally {
				branch.EndMovingGraphics();
			}
		}

		/// <summary>
		/// Handles a call to change the EnclosedTextArea in some way (e.g. by changing its position, width or height)
		/// </summary>
		/// <param name="branch">The map branch being modified</param>
		/// <param name="oldBounds">The bounds prior to change</param>
		/// <param name="autoshrink">Whether the main graphic can shrink if we need it to</param>
		public virtual void EnclosedTextAreaUpdated(NMMapBranch branch, RectangleF oldBounds, bool autoshrink) {
			if(branch == null) {
				throw new ArgumentNullException("branch");
			}

			if(branch.IsLoading) {
				return;
			}

			// FlexiBranches are not adjusted to their text area here
			if(branch.MainGraphic is NMFlexiBranch) {
				return;
			}

			branch.BeginMovingGraphics();

			try {
				var newBounds = branch.EnclosedTextArea.Bounds;
				var oldMainGrBounds = branch.MainGraphic.Bounds;
				var mainGrBounds = oldMainGrBounds;

				// new position of the main graphic due to the resize event for the text area
				float requiredTextPadding = branch.TotalWidthToAllowForOtherEnclosedGraphics();
				float requiredImagePadding = branch.TotalWidthForSuffixImages();

				// If text was originally up against an edge then it needs to be up against it after resizing
				bool atLeftEdge  = oldBounds.X <= oldMainGrBounds.X + requiredTextPadding + 0.001f;
				bool atRightEdge = oldBounds.Right >= oldMainGrBounds.Right - requiredImagePadding - 0.001f;

				if(autoshrink) {
					// So if it was at an edge then we need to move the edge accordingly
					if(atLeftEdge) {
						float newL = newBounds.X - requiredTextPadding;
						mainGrBounds.Width = mainGrBounds.Right - newL;
						mainGrBounds.X = newL;
					}
					if(atRightEdge) {
						mainGrBounds.Width = newBounds.Right + requiredImagePadding - mainGrBounds.X;
					}
				}

				// If the text would stick out over either edge, grow the branch width on that side to fit the text.
				if(mainGrBounds.Right < newBounds.Right + requiredImagePadding) {
					mainGrBounds.Width = newBounds.Right + requiredImagePadding - mainGrBounds.X;
				}
				if(mainGrBounds.X > newBounds.X - requiredTextPadding) {
					float newL = newBounds.X - requiredTextPadding;
					mainGrBounds.Width = mainGrBounds.Right - newL;
					mainGrBounds.X = newL;
				}

				// Lines without an image are left as they are
				if((!(branch.MainGraphic is NMLine) || branch.EnclosedImage != null) &&
				   // For an NMFlexiBranch, we rely on the graphic to change to accommodate its area
				   !(branch.MainGraphic is NMFlexiBranch) && oldBounds.Height != newBounds.Height) {
					float change = newBounds.Height - oldBounds.Height;
					mainGrBounds.Height += change;
					mainGrBounds.Y -= change;
				}

				branch.MainGraphic.Bounds = mainGrBounds;

				// The enclosed image gets bounds resized as well:
				if(branch.EnclosedImage != null) {
					branch.EnclosedImage.Bounds = GetEnclosedImageArea(branch);
				}
			} finally {
				branch.EndMovingGraphics();
			}
		}

		/// <summary>
		/// Gets the area the enclosed image of a branch should expand over
		/// </summary>
		/// <returns>The RectangleF for the enclosed image</returns>
		/// <param name="branch">The branch being considered</param>
		public virtual RectangleF GetEnclosedImageArea(NMMapBranch branch) {
			if(branch.MainGraphic is NMFlexiBranch) {
				return branch.MainGraphic.Bounds;
			}
			RectangleF algn = branch.EnclosedTextArea.Bounds;
			RectangleF mainb = branch.MainGraphic.Bounds;

			switch(branch.TextRelativePosition) {
				case TextRelativePosition.Above:
					// Make the image whatever's left at the bottom:
					mainb.Y += algn.Height + 3;
					mainb.Height -= algn.Height + 3;
					break;
				case TextRelativePosition.Below:
					mainb.Height -= algn.Height + 3	+ 3;
					break;
					// In the case of the text being centered vertically we don't adjust anything here:
			}

			return mainb;
		}

		// find the text area given the maingraphic bounds
		private RectangleF GetTextArea(NMMapBranch branch, RectangleF mainGrBounds) {
			float left = mainGrBounds.X + branch.TotalWidthToAllowForOtherEnclosedGraphics();
			float right = mainGrBounds.Right - branch.TotalWidthForSuffixImages();
			float top, bottom;

			if(branch.MainGraphic is NMLine && branch.EnclosedImage == null) {
				// top is determined by text area:
				bottom = mainGrBounds.Bottom;
				top = bottom - (branch.EnclosedTextArea.Bounds).Width;
			} else if(branch.MainGraphic is NMFlexiBranch) {
				var flexi = (NMFlexiBranch) branch.MainGraphic;
				// top is determined by text area:
				top = flexi.YPositionForEnclosedTextArea;
				bottom = top + (branch.EnclosedTextArea.Bounds).Width;
				// left and right calculated earlier are correct here, because we deal with the possibility of an enclosed image with the calls:
				// TotalWidthToAllowForOtherEnclosedGraphics() and TotalWidthForSuffixImages()
			} else {
				if(branch.MainGraphic is NMCircle) {
					// Because the maingraphic X and width values take the tapering into account, we want to ignore them for the height:
					switch(branch.TextRelativePosition) {
						case TextRelativePosition.Above:
							top = mainGrBounds.Y + 3;
							bottom = mainGrBounds.Bottom - 3 - 6;
							break;
						case TextRelativePosition.Centered:
						default:
							top = mainGrBounds.Y + 3;
							bottom = mainGrBounds.Bottom - 3;
							break;
						case TextRelativePosition.Below:
							top = mainGrBounds.Y + 3 + 6;
							bottom = mainGrBounds.Bottom - 3;
							break;
					}
				} else {
					top = mainGrBounds.Y + 3;
					bottom = mainGrBounds.Bottom - 3;
				}
			}
			return Geometry.GetBounds(new PointF(left, top), new PointF(right, bottom));
		}

		/// <summary>
		/// Gets a bounds for the enclosed text area within a branch
		/// </summary>
		/// <returns>The RectangleF for the text area</returns>
		/// <param name="branch">The branch to consider</param>
		/// <param name="resizable">Whether or not the text area is auto-sized for the text</param>
		public RectangleF GetBoundsForEnclosedText(NMMapBranch branch, bool resizable) {
			return GetBoundsForEnclosedText(branch, resizable, false);
		}

		/// <summary>
		/// Gets a bounds for the enclosed text area within a branch, with the option to center it horizontally
		/// </summary>
		/// <returns>The RectangleF for the text area</returns>
		/// <param name="branch">The branch to consider</param>
		/// <param name="resizable">Whether or not the text area is auto-sized for the text</param>
		/// <param name="absoluteXPositioning">If true, positions the text area horizontally centered within the branch</param>
		public virtual RectangleF GetBoundsForEnclosedText(NMMapBranch branch, bool resizable,
		                                                   bool absoluteXPositioning) {
			if(branch == null) {
				throw new ArgumentNullException("branch");
			}

			RectangleF oldArea = branch.EnclosedTextArea.Bounds;
			RectangleF newArea = new RectangleF(oldArea.Location, branch.EnclosedTextArea.GetSizeForText(!resizable));
			RectangleF mainG = branch.MainGraphic.Bounds;

			// first maintain the horizontal alignment
			if(absoluteXPositioning) {
				newArea.X = mainG.X + (mainG.Width - newArea.Width)/2;
			} else {
				switch(branch.ExpansionSide()) {
					case BranchExpands.Right:
						break;

					case BranchExpands.Left:
						newArea.X = oldArea.Right - newArea.Width;
						break;

					case BranchExpands.BothSides:
						newArea.X = oldArea.X - (newArea.Width - oldArea.Width)/2;
						break;
				}
			}

			// then position vertically
			if(branch.MainGraphic is NMLine && branch.EnclosedImage == null) {
				newArea.Y = mainG.Y /* registration point */ - 3 - newArea.Height;
			} else if(branch.MainGraphic is NMFlexiBranch) {
				newArea.Y = ((NMFlexiBranch)branch.MainGraphic).YPositionForEnclosedTextArea;
			} else {
				// for other positions, just stay aligned with branch
				newArea.Y = mainG.Y - newArea.Height/2;
				float heightDiff = newArea.Height - oldArea.Height;
				switch(branch.TextRelativePosition) {
					case TextRelativePosition.Above:
						newArea.Y = mainG.Y + 3;
						newArea.Y -= heightDiff;
						break;
					case TextRelativePosition.Centered:
						newArea.Y = mainG.Y + mainG.Height/2 - newArea.Height/2;
						newArea.Y -= heightDiff/2;
						break;
					case TextRelativePosition.Below:
						newArea.Y = mainG.Bottom /* registration point */ - 3 - newArea.Height;
						mainG.Y -= heightDiff;
						break;
				}
			}
			return newArea;
		}

		/// <summary>
		/// Determines what a size for the entire maingraphic would be
		/// </summary>
		/// <returns>The RectangleF for the maingraphic</returns>
		/// <param name="branch">The NMMapBranch being considered</param>
		/// <param name="text">The RectangleF for the text area supposed to go inside it </param>
		/// <param name="imgheight">The height of the enclosed image</param>
		public virtual RectangleF GetTightMainGraphicBounds(NMMapBranch branch, RectangleF text, float imgheight) {
			float prefixwidth = branch.TotalWidthToAllowForOtherEnclosedGraphics();
			float suffixwidth = branch.TotalWidthForSuffixImages();

			RectangleF ret = text;
			ret.X -= prefixwidth;
			ret.Width += prefixwidth + suffixwidth;

			if(branch.MainGraphic is NMLine && branch.EnclosedImage == null) {
				// special case for lines, because they expand around the text which is altered to account for images
				ret.Y = text.Bottom + 3;
				ret.Height = 0;
			} else if(branch.MainGraphic is NMFlexiBranch) {
				ret.Y = text.Y - 3 - 8;
				ret.Height = 0;
			} else {
				if((branch.MainGraphic is NMCircle || branch.MainGraphic is NMRectangle) && imgheight < 6) {
					// special case for circles/rectangles to allow for the rounding
					imgheight = 6;
				}
				switch(branch.TextRelativePosition) {
					case TextRelativePosition.Above:
						ret.Y = text.Y - 3;
						ret.Height = text.Height + 3 + 3 + imgheight;
						break;
					case TextRelativePosition.Centered:
						ret.Y = text.Y - 3;
						ret.Height = text.Height + 3 + 3;
						if(imgheight > text.Height + 3 + 3) {
							ret.Y -= (imgheight - 3 - 3 - text.Height)/2;
							ret.Height = imgheight;
						}
						break;
					case TextRelativePosition.Below:
						ret.Y = text.Y - 3 - imgheight;
						ret.Height = text.Height + 3 + 3 + imgheight;
						break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Called when the EnclosedImage bounds changes (normally because of a different image)
		/// </summary>
		/// <param name="branch">The branch being considered</param>
		/// <param name="oldImgSize">The old size of the enclosed image</param>
		/// <param name="newImgsize">The new size of the enclosed image</param>
		public virtual void EnclosedImageChanged(NMMapBranch branch, SizeF oldImgSize, SizeF newImgsize) {
			if(branch.IsLoading) {
				return;
			}

			branch.BeginMovingGraphics();
			try {
				if(newImgsize.Width > branch.MainGraphic.Bounds.Width && newImgsize.Width != 0) {
					RectangleF oldBounds;
					// width cannot be smaller than the image
					oldBounds = branch.MainGraphic.Bounds;
					var newMain = oldBounds;
					// keep same ratio:
					newMain.Height *= (newImgsize.Width/newMain.Width);
					newMain.Width = newImgsize.Width;

					branch.MainGraphic.Bounds = newMain;
					MainGraphic_BoundsResized(branch, oldBounds);
				}

				// on top of that, main graphic may need to grow height to accommodate image:
				float newH = branch.MainGraphic.Bounds.Height;
				if((branch.MainGraphic is NMLine) && (newImgsize.Height == 0)) {
					// Special case for NMLines, because they will fit the text in before they are expanded for the image
					// by ConnectionGraphic:
					newH = 0;
				} else {
					float h = GetHeightForImage(branch, newImgsize.Height);
					if(h > newH) {
						newH = h;
					}
				}
				GrowBranchHeight(branch, newH);
				branch.EnclosedTextArea.Bounds = GetBoundsForEnclosedText(branch, false);

				// The enclosed image gets bounds resized as well:
				if(branch.EnclosedImage != null) {
					branch.EnclosedImage.Bounds = GetEnclosedImageArea(branch);
				}
			} finally {
				branch.EndMovingGraphics();
			}
		}

		private void GrowBranchHeight(NMMapBranch branch, float newH) {
			float hdelta = newH - branch.MainGraphic.Bounds.Height;
			if(Math.Abs(hdelta) <= 0.001f) {
				return; // nothing to see here
			}

			// get bounds
			var bounds = branch.MainGraphic.Bounds;
			if(branch.Parent == null) {
				// no/disconnected parent, just expand from center
				bounds.Y -= hdelta/2;
				bounds.Height += hdelta;
				branch.MainGraphic.Bounds = bounds;
				return;
			}

			// a more subtle expansion is needed
			// 1. get the size of my connecting edge
			RectSide mySide = branch.ConnectionGraphic.GetChildSide();
			var oldc = branch.ConnectionGraphic.GetConnectionPoint(mySide);

			// 2. do the expansion
			bounds.Height += hdelta;
			branch.MainGraphic.Bounds = bounds;

			// 3. get connection position to see what's changed
			var newc = branch.ConnectionGraphic.GetConnectionPoint(mySide);

			// 4. realign
			branch.MainGraphic.Location += new SizeF(0, oldc.Y - newc.Y);
		}

		/// <summary>
		/// Called when the text should change it's relative position in relation to the maingraphic
		/// </summary>
		/// <param name="branch">The branch being considered</param>
		public virtual void BranchTextPositionChanged(NMMapBranch branch) {
			if(branch == null) {
				throw new ArgumentNullException("branch");
			}

			if(branch.IsLoading) {
				return;
			}

			branch.BeginMovingGraphics();
			try {
				branch.EnclosedTextArea.Bounds = GetBoundsForEnclosedText(branch, false);
				if(branch.EnclosedImage != null) {
					branch.EnclosedImage.Bounds = GetEnclosedImageArea(branch);
				}

				branch.UpdateConnectionPoints();
			} finally {
				branch.EndMovingGraphics();
			}
		}

		private float GetHeightForImage(NMMapBranch branch, float imgHeight) {
			// lines and flexibranches without an image need no height of their own
			if(branch.MainGraphic is NMLine || branch.MainGraphic is NMFlexiBranch) {
				if(imgHeight == 0) {
					return 0;
				}
			}

			RectangleF textbounds = branch.EnclosedTextArea.Bounds;
			switch(branch.TextRelativePosition) {
				default: // centered
					return Math.Max(textbounds.Height + 6, imgHeight);
				case TextRelativePosition.Above:
				case TextRelativePosition.Below:
					return 3 + textbounds.Height + 3 + imgHeight;
			}
		}
		
		/// <summary>
		/// Called when the main graphic type is changed
		/// </summary>
		/// <param name="branch">The branch being considered</param>
		/// <param name="oldMG">The old main graphic</param>
		/// <param name="oldTextLoc">The location of the text (which remains unchanged)</param>
		public virtual void MainGraphicTypeChanged(NMMapBranch branch, NMGraphic oldMG, PointF oldTextLoc) {
			if(branch == null) {
				throw new ArgumentNullException("branch");
			}

			if(branch.IsLoading) {
				return;
			}

			if(oldMG == null) {
				return;
			}

			branch.BeginMovingGraphics();
			try {
				var oldMGBounds = oldMG.Bounds;
				float h = oldMGBounds.Height;
				if((branch.MainGraphic is NMLine || branch.MainGraphic is NMFlexiBranch) && branch.EnclosedImage == null) {
					h = 0;
				} else {
					if(h == 0) {
						// no previous height, so use the height required for the text
						h = GetHeightForImage(branch, 0);
					}
				}
				GrowBranchHeight(branch, h);
				branch.EnclosedTextArea.Bounds = GetBoundsForEnclosedText(branch, false);
				var d = Geometry.Deplacement(branch.MainGraphic.GetTextLocation(), oldTextLoc);
				branch.EnclosedTextArea.Location += d;
				branch.MainGraphic.Location += d;
				if(branch.EnclosedImage != null) {
					branch.EnclosedImage.Bounds = GetEnclosedImageArea(branch);
				}
				if(branch.MainGraphic is NMFlexiBranch) {
					// reinitialize the points for the new flexibranch
					(branch.MainGraphic as NMFlexiBranch).InitializePoints();
				}
			} finally {
				branch.EndMovingGraphics();
			}
		}

		/// <summary>
		/// Makes the branch bounds to accommodate the enclosed text and also the enclosed image (if present)
		/// </summary>
		/// <param name="branch">The branch being considered</param>
		/// <param name="honorImgHeight">Honors the current image height (this is the priority) rather than just rounding to the next largest ok size</param>
		/// <param name="honorTextWidth">Honors the enclosed textarea width, otherwise the text is recalculated to nearly fill the branch</param>
		public virtual void MakeNaturalSize(NMMapBranch branch, bool honorTextWidth, bool honorImgHeight) {
			if(branch == null) {
				throw new ArgumentNullException("branch");
			}

			branch.BeginMovingGraphics();
			try {
				var img = branch.EnclosedImage == null ? SizeF.Empty : branch.EnclosedImage.Size;
				float imgheight = honorImgHeight ? img.Height : GetHeightForImage(branch, img.Height);
				SizeF textarea = GetBoundsForEnclosedText(branch, !honorTextWidth).Size;
				if((branch.MainGraphic is NMLine || branch.MainGraphic is NMFlexiBranch) && branch.EnclosedImage == null) {
					// without an image the line sits close to the text itself
					imgheight = 0;
				} else {
					if(textarea.Height > imgheight) {
						imgheight = textarea.Height;
					}
				}

				// recalculate text area (but use new width)
				if(honorImgHeight && img.Width > 0) {
					// note that text must be slightly more narrow so it doesn't overlap images
					var newwidth = img.Width - branch.TotalWidthForSuffixImages() - branch.TotalWidthToAllowForOtherEnclosedGraphics() - 3 - 3;
					if(newwidth > textarea.Width) {
						textarea = branch.EnclosedTextArea.RequiredSize(newwidth);
						textarea.Width = newwidth;
					}
				}
				branch.EnclosedTextArea.Size = textarea;
				branch.MainGraphic.Bounds = GetTightMainGraphicBounds(branch, branch.EnclosedTextArea.Bounds, imgheight);

				if(branch.EnclosedImage != null) {
					branch.EnclosedImage.Bounds = GetEnclosedImageArea(branch);
				}
				// only flexibranch update required
				if(branch.MainGraphic is NMFlexiBranch) {
					(branch.MainGraphic as NMFlexiBranch).InitializePoints();
				}
			} finally {
				branch.EndMovingGraphics();
			}
		}
		
	}
}
