using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using MineTro.Data.Graphics;
using MineTro.Data.Utils;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
	public partial class NMMapBranch : NMBase, ICommonDataObject, IUndoSource, IXmlSerializable, MineTro.Search.IFilter
	{
		#region codingtime

		public bool IsMovingGraphics
		{
			get { return 0 < isMovingGraphics; }
		}

		public void BeginMovingGraphics()
		{
			if (!IsUndoingOrRedoing)
			{
				if (null != Map)
					Map.BeginUpdatingMapCanvas();
				BeginUpdate();
			}

			UndoManager.Add(this,
				new SimpleAction(() => EndMovingGraphics()));

			++isMovingGraphics;
		}

		public void EndMovingGraphics()
		{
			--isMovingGraphics;

			UndoManager.Add(this,
				new SimpleAction(() => BeginMovingGraphics()));

			if (!IsUndoingOrRedoing)
			{
				EndUpdate();
				if (null != Map)
					Map.EndUpdatingMapCanvas();
			}
		}

		public void BeginUpdateBoundary()
		{
			UndoManager.Add(this,
				new SimpleAction(() => EndUpdateBoundary()));
			if (null != Map)
				Map.BeginUpdateBoundary();
		}

		public void EndUpdateBoundary()
		{
			UndoManager.Add(this,
				new SimpleAction(() => BeginUpdateBoundary()));
			if (null != Map)
			{
				Map.EndUpdateBoundary();
				if (Map.IsUpdatingBoundary)
					InvalidateBoundary(true);
			}
		}

		public bool IsUpdatingBoundary
		{
			get { return null != Map && Map.IsUpdatingBoundary; }
		}

		internal void Graphic_BoundsChanged(NMGraphic gr, RectangleF oldBounds)
		{
			if (IsLoading)
				return;

			// NOTE: if the height or width are equal, we cannot check for location, because SetSize will set the location again

			// Only graphic move, if the item is moved, but not resized, Resized causes both Move and Size changed events
			var graphicMoved = ((oldBounds.Location != gr.Bounds.Location) && (oldBounds.Size == gr.Bounds.Size));

			if (null != Map)
			{
				Map.BeginUpdatingMapCanvas();
				BeginUpdateBoundary();
			}

			try
			{
				if (IsUndoingOrRedoing)
				{
					// correct the boundaries
					if (gr == MainGraphic)
					{
						if (null != ConnectionGraphic)
							ConnectionGraphic.UpdateBounds();


						foreach (var child in Children)
							child.ConnectionGraphic.UpdateBounds();
					}
					return;
				}

				if (null != Map)
					foreach (NMLinkLine line in Map.LinkLines.GetLinesConnectedTo(gr))
						line.GraphicMoved(gr, oldBounds);

				if (!IsMovingGraphics)
				{
					BeginMovingGraphics();
					try
					{
						if (graphicMoved)
						{
							Graphic_Moved(gr, oldBounds);
						}
						else
						{
							Graphic_Resized(gr, oldBounds);
						}
					}
					finally
					{
						EndMovingGraphics();
					}
				}


				if (gr == MainGraphic)
				{
					// probably needed in the event of moving or resizing - to recalculate the points
					UpdateConnectionPoints();
					RepositionOtherEnclosedGraphics();
				}
			}
			finally
			{
				if (null != Map)
				{
					Map.Graphic_BoundsChanged(gr, oldBounds);
					EndUpdateBoundary();
					Map.EndUpdatingMapCanvas();
				}
			}
		}

		#endregion

		#region IXmlSerializable implementation

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("NMMapBranch");

			// Main graphic
			if (null != MainGraphic)
				MainGraphic.WriteXml(writer, "mainGraphic");

			// Enclosed image
			if (null != EnclosedImage)
				EnclosedImage.WriteXml(writer, "enclosedImage");

			NMXmlHelper.WriteString(writer, "enclosedImageLayoutMode", ((int)EnclosedImageLayoutMode).ToString());

			if (null != this.AttachedGraphics && 0 < this.AttachedGraphics.Count)
			{
				writer.WriteStartElement("linkedGraphics");
				foreach (NMGraphic element in this.AttachedGraphics)
					element.WriteXml(writer, "linkedGraphic");
				writer.WriteEndElement();
			}

			if (null != EnclosedTextArea)
				EnclosedTextArea.WriteXml(writer, "enclosedTextArea");

			if (null != EnclosedGraphics && 0 < EnclosedGraphics.Count)
			{
				writer.WriteStartElement("otherEnclosedGraphics");
				foreach (var element in EnclosedGraphics)
					element.WriteXml(writer, "otherEnclosedGraphic");
				writer.WriteEndElement();
			}

			NMXmlHelper.WriteString(writer, "branchNumber", BranchNumber.ToString());

			if (null != ConnectionGraphic)
				ConnectionGraphic.WriteXml(writer, "connectionGraphic");


			if (0 < BranchNotes.Count)
			{
				writer.WriteStartElement("attachedTextArray");
				foreach (var item in BranchNotes)
				{
					writer.WriteStartElement("item");
					item.WriteXml(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}


			if (null != Children && 0 < Children.Count)
			{
				writer.WriteStartElement("children");
				foreach (NMMapBranch child in Children)
					child.WriteXml(writer);
				writer.WriteEndElement();
			}

			NMXmlHelper.WriteBoolean(writer, "textMaxWidthSet", TextMaxWidthSet);
			NMXmlHelper.WriteFloat(writer, "textMaxWidth",TextMaxWidth);


			if (0 < Hyperlinks.Count)
			{
				writer.WriteStartElement("hyperlinks");
				foreach (var item in Hyperlinks)
				{
					writer.WriteStartElement("hyperlink");
					item.WriteXml(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			NMXmlHelper.WriteBoolean(writer, "childrenHidden", ChildrenHidden);


			if (HasScreenwriterText)
				writer.WriteElementString("screenWriterText", ScreenWriterXml.ToXmlString(ScreenwriterText.Text));

			NMXmlHelper.WriteString(writer, "currentDisplay", CurrentDisplay.ToString());

			NMXmlHelper.WriteBoolean(writer, "printScreenWriterText", PrintScreenWriterText);

			NMXmlHelper.WriteString(writer, "textRelativePosition", ((int)TextRelativePosition).ToString());

			NMXmlHelper.WriteBoolean(writer, "expandedInOutlineView", ExpandedInOutlineView);

			NMXmlHelper.WriteBoolean(writer, "hasBoundary", HasBoundary);

			NMXmlHelper.WriteNSColor(writer, "boundaryLineColor", _boundarySettings.LineColor);

			NMXmlHelper.WriteNSColor(writer, "boundaryFillColor", _boundarySettings.FillColor);

			NMXmlHelper.WriteString(writer, "boundaryLineStyle", ((int)_boundarySettings.LineStyle).ToString());

			NMXmlHelper.WriteFloat(writer, "boundaryLineWidth", _boundarySettings.LineWidth);

			NMXmlHelper.WriteFloat(writer, "boundaryCurveRadius", _boundarySettings.CurveRadius);

			NMXmlHelper.WriteString(writer, "boundaryCornerStyle", ((int)_boundarySettings.CornerStyle).ToString());

			NMXmlHelper.WriteFloat(writer, "boundaryMargin", _boundarySettings.Margin);

			NMXmlHelper.WriteBoolean(writer, "boundaryInheritsLineColor", _boundarySettings.InheritsLineColor);

			NMXmlHelper.WriteBoolean(writer, "boundaryDrawsFill", _boundarySettings.DrawsFill);

			NMXmlHelper.WriteBoolean(writer, "boundaryDrawsLine", _boundarySettings.DrawsLine);

			NMXmlHelper.WriteBoolean(writer, "showChildrenOutlineNumbers", ShowChildrenOutlineNumbers);

			NMXmlHelper.WriteBoolean(writer, "resetChildrenOutlineNumbers", ResetChildrenOutlineNumbers);

			if (0 < ChildrenOutlineNumberFormatOverride.Count)
			{
				writer.WriteStartElement("childrenOutlineNumberFormatOverride");
				foreach (var format in ChildrenOutlineNumberFormatOverride)
				{
					NMXmlHelper.WriteString(writer, "string", OutlineFormatEnumHelper.Instance.ToString(format));
				}
				writer.WriteEndElement();
			}

			NMXmlHelper.WriteBoolean(writer, "showCheckBox", ShowCheckBox);

			NMXmlHelper.WriteString(writer, "checkBoxState", CheckStateEnumHelper.ToValue(CheckBoxState).ToString());

			NMXmlHelper.WriteString(writer, "priority", Priority.ToString());

			NMXmlHelper.WriteNSCalendarDate(writer, "startDate", StartDate);

			NMXmlHelper.WriteNSCalendarDate(writer, "endDate", EndDate);

			NMXmlHelper.WriteFloat(writer, "percentageComplete", PercentageComplete);

			if (0 < AllocatedResourcesIdentifiers.Count)
			{
				writer.WriteStartElement("resourcesAllocated");
				foreach (var identifier in AllocatedResourcesIdentifiers)
				{
					writer.WriteElementString("string", identifier);
				}
				writer.WriteEndElement();
			}

			NMXmlHelper.WriteFloat(writer, "duration", Duration);

			NMXmlHelper.WriteString(writer, "durationUnits", ((int)DurationUnits).ToString());

			NMXmlHelper.WriteString(writer, "childrenConnectionStyle", ((int)ConnectionStyleForChildren).ToString());

			NMXmlHelper.WriteNSDictionary(writer, "additionalData", AdditionalData.Data);

			writer.WriteEndElement();
		}

		#endregion

		#region DoStuff

		public void ResizeForEnclosedGraphics()
		{
			if (IsUndoingOrRedoing)
				return;

			CachedEnclosedGraphicWidth = CalculateTotalWidthToAllowForOtherEnclosedGraphics();
		}

		internal float CachedEnclosedGraphicWidth
		{
			get { return previousEnclosedGraphicsWidth; }
			set
			{
				var old = previousEnclosedGraphicsWidth;
				var delta = value - old;
				if (Math.Abs(delta) < 3e-45f)
					return;
				using (UndoManager.BeginGroup(this, string.Empty))
				{
					UndoManager.Add(this, MsgStr.Layouting,
						() => CachedEnclosedGraphicWidth = old);
					previousEnclosedGraphicsWidth = value;

					if (!IsLoading && !IsUndoingOrRedoing)
						GrowBranchWidth(delta, true);
				}
			}
		}

		public void ResizeForSuffixImages()
		{
			if (IsUndoingOrRedoing)
				return;

			CachedSuffixImageWidth = CalculateTotalWidthForSuffixImages();
		}

		internal float CachedSuffixImageWidth
		{
			get { return previousSuffixImagesWidth; }
			set
			{
				var old = previousSuffixImagesWidth;
				var delta = value - old;
				if (Math.Abs(delta) < 3e-45f)
					return;
				using (UndoManager.BeginGroup(this, string.Empty))
				{
					UndoManager.Add(this, MsgStr.Layouting,
						() => CachedSuffixImageWidth = old);
					previousSuffixImagesWidth = value;

					if (!IsLoading && !IsUndoingOrRedoing)
						GrowBranchWidth(delta, false);
				}
			}
		}

		// repositions the text and all the otherenclosedgraphics if the range of one 
		// of the others things changes
		public void RepositionOtherEnclosedGraphics()
		{
			if (IsLoading || IsUndoingOrRedoing)
				return;

			using (UndoManager.BeginGroup(this, MsgStr.Layouting))
			{
				RectangleF mainRect = MainGraphic.Bounds;
				PointF center = Geometry.Middle(MainGraphic.Bounds);

				// calculate position for other enclosed graphics
				float aLeft;

				var rect = MainGraphic.Bounds;
				aLeft = rect.Left + 3;

				float yPosForNextEnclosed;
				foreach (var element in EnclosedGraphics)
				{
					if (element.IsVisible)
					{
						// go to the first free ypos
						if (MainGraphic is NMLine && null == EnclosedImage) // no image, that's above
							yPosForNextEnclosed = mainRect.Top - 3 - element.Graphic.Bounds.Height;
						else if (MainGraphic is NMFlexiBranch)
							yPosForNextEnclosed = ((NMFlexiBranch)MainGraphic).YPositionForLeftEndGraphics - element.Graphic.Bounds.Height;
						else
						{
							// get y value according to TextRelativePosition
							switch (this.TextRelativePosition)
							{
								case TextRelativePosition.Above:
									yPosForNextEnclosed = mainRect.Top + 3;
									break;
								case TextRelativePosition.Below:
									yPosForNextEnclosed = mainRect.Bottom - 3 - element.Graphic.Bounds.Height;
									break;
								default:
									yPosForNextEnclosed = Geometry.Middle(mainRect).Y - element.Graphic.Bounds.Height / 2;
									break;
							}
						}

						// sets the position for the next enclosed graphic
						element.Graphic.Location = new PointF(aLeft, yPosForNextEnclosed);

						// calculate x value for next graphic
						aLeft += element.Graphic.Bounds.Width + 3;
					}
				}
			}
		}

		// sets the width to the natural width
		public void MakeNaturalSize()
		{
			MakeNaturalSize(false);
		}

		// make this branch the size it needs for its text
		public void MakeNaturalSize(bool guess)
		{
			bool honorTextWidth = false;
			bool honorImgheight = true;
			if (guess)
			{
				if (! EnclosedTextArea.IsHorizontallyResizable())
				{
					honorTextWidth = EnclosedTextArea.GetSizeForText().Width < 0.8f * EnclosedTextArea.Bounds.Width;
				}
				if (! honorTextWidth)
				{
					var hf = EnclosedTextArea.Text.GetHeighestFont();
					if ( hf == null)
					{
						honorTextWidth = true;
					}
					else if ( EnclosedTextArea.Bounds.Height > 1.5f * hf.SizeInPoints)
					{
						honorTextWidth = true;
					}
				}
			}
			MakeNaturalSize(honorTextWidth, honorImgheight);
		}

		// make this branch the size it needs for its text
		public void MakeNaturalSize(bool honorTextWidth, bool honorImgHeight)
		{
			using (UndoManager.BeginGroup(this, MsgStr.Layouting))
			{
				MainGraphic.BranchInternalLayoutManager.MakeNaturalSize(this, honorTextWidth, honorImgHeight);
			}
		}

		// moves all graphics of the branch except the given one
		private void TranslateGraphics(SizeF dp, NMGraphic ignoring)
		{
			if (dp.IsEmpty)
				return;

			BeginMovingGraphics();
			try
			{
				if (MainGraphic != ignoring)
					MainGraphic.Location += dp;
				if (null != EnclosedImage && EnclosedImage != ignoring)
					EnclosedImage.Location += dp;
				if (EnclosedTextArea != ignoring)
					EnclosedTextArea.Location += dp;
				foreach (NMGraphic graphic in AttachedGraphics)
				{
					if (graphic != ignoring)
						graphic.Location += dp;
				}
				RepositionOtherEnclosedGraphics();
				TranslateBoundary(dp);
			}
			finally
			{
				EndMovingGraphics();
			}
		}

		private void GrowBranchWidth(float delta, bool fromTheLeft)
		{
			BeginMovingGraphics();
			try
			{
				float offset = IsRoot ? -delta / 2 : (IsLeftOfRoot ? -delta : 0);
				if (offset != 0)
					TranslateGraphics(new SizeF(offset, 0), null);
				MainGraphic.GrowBranchWidth(delta, fromTheLeft);
				RepositionOtherEnclosedGraphics();
				if (fromTheLeft)
					EnclosedTextArea.Location += new SizeF(delta, 0);
			}
			finally
			{
				EndMovingGraphics();
			}
		}
		#endregion

		#region eventhandling
		internal void EnclosedText_Changed()
		{
			OnInvalidateArea(MainGraphic.GetTextDrawingBounds());

			if (IsLoading || IsUndoingOrRedoing)
				return;

			BeginMovingGraphics();
			try
			{
				var honorWidth = EnclosedTextArea.IsHorizontallyResizable();
				var oldRect = EnclosedTextArea.Bounds;
				EnclosedTextArea.Bounds = MainGraphic.BranchInternalLayoutManager
					.GetBoundsForEnclosedText(this, honorWidth);
				if (oldRect != EnclosedTextArea.Bounds)
					MainGraphic.BranchInternalLayoutManager
						.EnclosedTextAreaUpdated(this, oldRect, honorWidth);
				if (null != Map)
					Map.MainText_Changed(this);
			}
			finally
			{
				EndMovingGraphics();
			}
			OnInvalidateArea(MainGraphic.GetTextDrawingBounds());
		}

		private void EncloseImageChanged(Data.Graphics.NMImage oldImg, SizeF newImgSize)
		{
			if (IsLoading || IsUndoingOrRedoing)
				return;

			BeginMovingGraphics();
			try
			{
				MainGraphic.BranchInternalLayoutManager.EnclosedImageChanged(this,
					null != oldImg ? oldImg.Size : SizeF.Empty, newImgSize);
			}
			finally
			{
				EndMovingGraphics();
			}
		}

		void Graphic_Moved(NMGraphic gr, RectangleF oldBounds)
		{
			if (gr == MainGraphic || gr == EnclosedTextArea || gr == EnclosedImage)
					TranslateGraphics(Geometry.Deplacement(oldBounds.Location, gr.Location), gr);
		}

		void Graphic_Resized(NMGraphic gr, RectangleF oldBounds)
		{
			// Someone resized the main graphic.
			if (gr == MainGraphic)
				MainGraphic.BranchInternalLayoutManager.MainGraphic_BoundsResized(this, oldBounds);

			// Someone has resized the enclosed text.
			else if (gr == EnclosedTextArea)
			{
				var tmpArea = EnclosedTextArea.Bounds;
				tmpArea.Height = EnclosedTextArea.RequiredSize(tmpArea.Width).Height;
				tmpArea.Y = oldBounds.Bottom - tmpArea.Height;
				EnclosedTextArea.Bounds = tmpArea;
				MainGraphic.BranchInternalLayoutManager.EnclosedTextAreaUpdated(this, oldBounds, false);
			}
		}

		// If the connection graphics exists - update it. Do the same for my children -- ie, they connect to the parent in a similar manner.
		internal void UpdateConnectionPoints()
		{
			if (IsLoading || IsUndoingOrRedoing)
				return;

			if (null != ConnectionGraphic)
				ConnectionGraphic.UpdateBounds();

			foreach (NMMapBranch child in Children)
				child.ConnectionGraphic.AutoDragChild();

			if (null != Parent && !ConnectionGraphic.IsAutoDragging)
				Parent.ReSortChildrenByPositionRecursively(true);
		}
		#endregion

		public IEnumerable<NMMapBranch> AllBranches(GraphicEnumFlags flags)
		{
			var displayflag = !((flags & GraphicEnumFlags.IncludeHidden) == 0);
			if (!displayflag)
			{
				if (IsHidden)
					yield break;
			}
			var flagSubBranch = !((flags & GraphicEnumFlags.IncludeSubbranch) == 0);
			var frontToBack = !((flags & GraphicEnumFlags.FrontToBack) == 0);
			if (!flagSubBranch)
			{
				yield return this;
				yield break;
			}
			var branches = new List<NMMapBranch>(Children);
			if (frontToBack)
			{
				yield return this;
				for (int i = 0; i < branches.Count; i++)
				{
					foreach (var tmp in branches[i].AllBranches(flags))
					{
						yield return tmp;
					}
				}
				yield break;
			}
			int end = branches.Count;
			while (end-- > 0)
			{
				foreach (var tmp in branches[end].AllBranches(flags))
				{
					yield return tmp;
				}
			}
			yield return this;
		}

		public IEnumerable<NMGraphic> Graphics(GraphicEnumFlags flags)
		{
			bool flagMainGraphic = !((flags & GraphicEnumFlags.MainGraphics) == 0);
			if (flagMainGraphic)
				yield return MainGraphic;
			bool flagEnclosedImage = !((flags & GraphicEnumFlags.IncludeEnclosedImage) == 0);
			if (flagEnclosedImage && null != EnclosedImage)
			{
				yield return EnclosedImage;
			}
			bool flagEnclosedTextBelow = !((flags & GraphicEnumFlags.IncludeEnclosedTextBelow) == 0);
			if (flagEnclosedTextBelow && EnclosedTextArea.HasText)
				yield return EnclosedTextArea;
			bool flagHiddenGraphics = !((flags & GraphicEnumFlags.IncludeHidden) == 0);
			if (flagHiddenGraphics)
			{
				foreach (var graphic in EnclosedGraphics)
				{
					yield return graphic.Graphic;
				}
			}
			bool flagAttachedGraphics = !((flags & GraphicEnumFlags.AttachedGraphics) == 0);
			if (flagAttachedGraphics)
			{
				foreach (var graphic in AttachedGraphics)
				{
					yield return graphic;
				}
			}
		}

		public class ClickCallbacks
		{
			#region delegates

			public delegate void BranchAction(NMMapBranch target);

			public delegate void BranchHyperlinkAction(NMMapBranch branch, NMHyperlink value);

			public delegate void HyperlinkAction(NMHyperlink value);

			#endregion

			#region DelegateVariables

			BranchAction _textIndicatorClicked;

			BranchHyperlinkAction _editHyperlink;

			HyperlinkAction _followHyperlink;

			BranchAction _screenwriterIndicatorClicked;

			#endregion

			#region property

			public BranchAction TextIndicatorClicked
			{
				get { return _textIndicatorClicked; }
			}

			public BranchHyperlinkAction EditHyperlink
			{
				get { return _editHyperlink; }
			}

			public HyperlinkAction FollowHyperlink
			{
				get { return _followHyperlink; }
			}

			public BranchAction ScreenwriterIndicatorClicked
			{
				get { return _screenwriterIndicatorClicked; }
			}

			#endregion

			public ClickCallbacks(BranchAction textIndicatorClicked, BranchHyperlinkAction editHyperlink,
									HyperlinkAction followHyperlink, BranchAction screenWriterIndicatorClicked)
			{
				if (null == textIndicatorClicked || null == editHyperlink || null == followHyperlink || null == screenWriterIndicatorClicked)
					throw new ArgumentNullException("ClickCallbacks have to be set");

				_textIndicatorClicked = textIndicatorClicked;
				_editHyperlink = editHyperlink;
				_followHyperlink = followHyperlink;
				_screenwriterIndicatorClicked = screenWriterIndicatorClicked;
			}
		}
	}
}
