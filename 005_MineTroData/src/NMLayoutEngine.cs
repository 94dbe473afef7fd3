/*
 * Positions the branches of a map around their parent and around the root, in two styles. Tight
 * layout works bottom-up: each child subtree is laid out first through that child's own
 * LayoutEngine, then the parent places its children. Root children are split into four
 * height-balanced quadrants; any other branch gets a centred column. Loose layout only pushes the
 * branches above or below a branch away from it where their boundary outlines overlap. Batch entry
 * points reduce their input to a minimal set of branches, then wrap the work in one undo group and
 * a BeginUpdatingMapCanvas/EndUpdatingMapCanvas pair closed in a finally block; PlaceNewBranch and
 * the comparison helpers use the same undo and canvas bracketing, and the comparison helpers
 * decide sibling order.
 */
namespace MineTro.Data
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using MineTro.Data;
	using MineTro.Data.Graphics;
	using MineTro.Utils;
	using MineTro.Utils.Collections.Generic;

	/// This is home to the layout engine

	public class NMLayoutEngine
	{
		/// <summary>
		/// A null branch or a branch without a map is treated as FreeLayout, so callers still get a
		/// mode without a null check.
		/// </summary>
		public LayoutAssistanceMode GetLayoutMode(NMMapBranch br)
		{
			if (br == null || br.Map == null)
			{
				return LayoutAssistanceMode.FreeLayout;
			}
			return br.Map.LayoutAssistanceMode;
		}

		/// <summary>
		/// Without a map this reports bottom-up numbering (false).
		/// </summary>
		public bool GetChildOutlineNumberingTopDown(NMMapBranch br)
		{
			if (br == null || br.Map == null)
			{
				return false;
			}
			return br.Map.ChildOutlineNumberingTopDown;
		}

		// BranchOrderingMode is a per-map setting

		public BranchOrderingMode GetBranchOrderingMode(NMMapBranch br)
		{
			// A branch without a map falls back to the application-wide preference instead of a
			// fixed value.
			if (br == null || br.Map == null)
			{
				return NMPreferences.Instance.BranchOrderingMode;
			}
			return br.Map.BranchOrderingMode;
		}

		/// <summary>
		/// Also true when the map's BranchHideLevel is at or below this branch's level. A negative
		/// hide level switches that check off. The branch itself must not be null, because it is
		/// dereferenced at once.
		/// </summary>
		public bool ChildrenHidden(NMMapBranch branch)
		{
			if (branch.IsHidden)
				return true;
			if (branch.ChildrenHidden)
				return true;
			// Example: with a hide level of 2, every branch at level 2 or deeper counts as having
			// hidden children.
			if (branch.Map != null && branch.Map.BranchHideLevel >= 0 && branch.Map.BranchHideLevel <= branch.Level)
				return true;
			return false;
		}

		/// <summary>Perform tight layout in an entire map</summary>
		public void TightLayout(NMMap map)
		{
			if (map == null)
			{
				return;
			}
			TightLayout(map.Root);
		}

		public void TightLayout(params NMMapBranch[] branches)
		{
			// The cast picks the IEnumerable overload; passing the array unchanged would resolve
			// back to this params overload and recurse forever.
			if (branches == null)
			{
				return;
			}
			this.TightLayout((IEnumerable<NMMapBranch>)branches);
		}

		public void TightLayout(IEnumerable<NMMapBranch> branches)
		{
			// A branch is dropped when another input branch reports IsAncestor for it, because
			// laying out that branch already recurses into its subtree.
			Set<NMMapBranch> set = NMLayoutEngine.MinimumBranchCoverForBranches(branches);

			if (set.Count == 0)
			{
				return;
			}

			// The first branch of the set only supplies the undo owner and the map whose canvas
			// updates are bracketed for the whole batch.
			NMMapBranch br = set.ToArray()[0];

			// Each per-branch TightLayout call opens its own group inside this one.
			using (UndoManager.BeginGroup(br, MsgStr.Layouting))
			{
				br.Map.BeginUpdatingMapCanvas();
				// The finally block ends the canvas update even if a layout throws, so Begin and
				// End calls stay paired.
				try
				{
					foreach (NMMapBranch ph in set)
					{
						this.TightLayout(ph);
					}
				}
				finally
				{
					br.Map.EndUpdatingMapCanvas();
				}
			}
		}

		// Graphic based variants

		public void TightLayout(params NMGraphic[] graphics)
		{
			if (graphics == null)
			{
				return;
			}
			this.TightLayout((IEnumerable<NMGraphic>)graphics);
		}

		public void TightLayout(IEnumerable<NMGraphic> graphics)
		{
			// Graphics are reduced to their minimal covering branches; link lines that lie outside
			// the cover are left out because the flag is false.
			Set<NMMapBranch> set = NMLayoutEngine.MinimumBranchCoverForGraphics(graphics, false);

			if (set.Count == 0)
			{
				return;
			}

			NMMapBranch branch = set.ToArray()[0];

			using (UndoManager.BeginGroup(branch, MsgStr.Layouting))
			{
				branch.Map.BeginUpdatingMapCanvas();
				try
				{
					foreach (NMMapBranch ph in set)
					{
						this.TightLayout(ph);
					}
				}
				finally
				{
					branch.Map.EndUpdatingMapCanvas();
				}
			}
		}

		/// <summary>
		/// Post-order recursion: every child subtree is finished before TightLayoutImpl places the
		/// children of this branch. The call goes through c.LayoutEngine, so a child with another
		/// engine or override lays out its own subtree.
		/// </summary>
		public void TightLayout(NMMapBranch aBranch)
		{
			if (aBranch == null || aBranch.Map == null)
			{
				return;
			}

			// A leaf has nothing to place, so no undo group is opened for it.
			if (aBranch.Children.Count == 0)
			{
				return;
			}

			using (UndoManager.BeginGroup(aBranch, MsgStr.Layouting))
			{
				aBranch.Map.BeginUpdatingMapCanvas();
				try
				{
					// Children must be laid out first: their boundary outlines, which cover their
					// whole subtrees, are what this level stacks against.
					foreach (NMMapBranch c in aBranch.Children)
					{
						c.LayoutEngine.TightLayout(c);
					}

					TightLayoutImpl(aBranch);
				}
				finally
				{
					aBranch.Map.EndUpdatingMapCanvas();
				}
			}
		}

		/// <summary>
		/// When children are hidden they keep their current positions. The root uses the quadrant
		/// layout; every other branch uses the column layout.
		/// </summary>
		protected virtual void TightLayoutImpl(NMMapBranch aBranch)
		{
			if (ChildrenHidden(aBranch))
			{
				return;
			}

			if (aBranch.IsRoot)
			{
				TightLayout_RootChildren(aBranch);
			}
			else
			{
				TightLayout_OtherChildren(aBranch);
			}
		}

		/// <summary>
		/// Sums the boundary heights of the root children, splits the children in order into four
		/// quadrants of about a quarter of that height each, maps the quadrants to the sides per
		/// ordering mode, then stacks each side.
		/// </summary>
		private void TightLayout_RootChildren(NMMapBranch branch)
		{
			Dictionary<NMMapBranch, RectangleF> bbounds = new Dictionary<NMMapBranch, RectangleF>();

			foreach (NMMapBranch c in branch.Children)
			{
				// GetBoundaryBounds returns an empty rectangle for a branch without boundary
				// points, so such a child adds zero height.
				bbounds[c] = NMLayoutEngine.GetBoundaryBounds(c);
			}

			float acc = 0f;

			foreach (RectangleF bounds in bbounds.Values)
			{
				acc = acc + bounds.Height;
			}

			List<NMMapBranch>[] quadrants = new List<NMMapBranch>[4];
			for (int h = 0; h < 4; h++)
			{
				quadrants[h] = new List<NMMapBranch>();
			}

			// Worked example: heights 40, 40 and 120 give acc 200 and each 50. The first child's
			// middle is 20, not above 50, so it goes to quadrant 1. The second's middle is 60,
			// above 50, so it goes to quadrant 2. The third's middle is 140, above 100 but not
			// above 150, so it goes to quadrant 3. The fourth quadrant stays empty. Because a
			// middle never exceeds acc, q stops at 4 in exact arithmetic. If every height is 0,
			// all children land in quadrant 1.
			float each = acc / 4f;
			float midup = 0f;
			int q = 1;
			float current;
			foreach (NMMapBranch c in branch.Children)
			{
				current = bbounds[c].Height;

				// Hack. Minor improvement to prevent large branches
				// from crowding into one quadrant.

				while (midup + (current / 2f) > ((float)q) * each)
				{
					q++;
				}

				quadrants[q - 1].Add(c);

				midup = midup + current;
			}

			// Index 0 holds the upper list of a side and index 1 the lower. The lists called
			// leftSide are passed with left = false below, which places them to the right of the
			// root's middle; rightSide goes to the left.
			List<NMMapBranch>[] leftSide = new List<NMMapBranch>[2];
			List<NMMapBranch>[] rightSide = new List<NMMapBranch>[2];

			// Prepare for ordering from left side of 9 o'clock or from top
			// 0 = top, 1 = bottom
			switch (GetBranchOrderingMode(branch))
			{
				case BranchOrderingMode.DownBothSidesLeftFirst:
					leftSide[0] = quadrants[2];
					leftSide[1] = quadrants[3];
					rightSide[0] = quadrants[0];
					rightSide[1] = quadrants[1];
					break;
				case BranchOrderingMode.DownBothSidesRightFirst:
					leftSide[0] = quadrants[0];
					leftSide[1] = quadrants[1];
					rightSide[0] = quadrants[2];
					rightSide[1] = quadrants[3];
					break;
				case BranchOrderingMode.ClockwiseFromHorizontal:
					leftSide[0] = quadrants[0];
					leftSide[1] = quadrants[3];
					rightSide[0] = quadrants[2];
					rightSide[1] = quadrants[1];
					rightSide[0].Reverse();
					rightSide[1].Reverse();
					break;
				default:
				case BranchOrderingMode.ClockwiseFromVertical:
					// These need reversed.
					leftSide[0] = quadrants[0];
					leftSide[1] = quadrants[1];
					rightSide[0] = quadrants[3];
					rightSide[1] = quadrants[2];
					rightSide[0].Reverse();
					rightSide[1].Reverse();
					break;
			}

			// Each side is called once for its upper list and once for its lower list. Both calls
			// receive both lists, so each call can tell when the other half is empty and centre on
			// the root instead.
			OrderRootChildren(false, true, branch, bbounds, leftSide[0], leftSide[1]);
			OrderRootChildren(false, false, branch, bbounds, leftSide[0], leftSide[1]);

			OrderRootChildren(true, true, branch, bbounds, rightSide[0], rightSide[1]);
			OrderRootChildren(true, false, branch, bbounds, rightSide[0], rightSide[1]);
		}

		/// <summary>
		/// Stacks one list vertically beside the root. The upper list starts total above the root's
		/// middle so that it ends at the middle; the lower list starts at the middle. X comes from
		/// BranchBounds, so a left-side child's right edge, or a right-side child's left edge, sits
		/// FirstLevelSpacing from the middle.
		/// </summary>
		private void OrderRootChildren(
			bool left,
			bool above,
			NMMapBranch root,
			Dictionary<NMMapBranch, RectangleF> bbounds,
			List<NMMapBranch> upChildren,
			List<NMMapBranch> downChildren)
		{
			List<NMMapBranch> children = (above ? upChildren : downChildren);

			if (children.Count == 0)
			{
				return;
			}

			float total = 0.0f;

			foreach (NMMapBranch c in children)
			{
				total = total + bbounds[c].Height;
			}

			PointF mid = Geometry.Middle(root.BranchBounds);
			float lastx = left ? (mid.X - root.Map.FirstLevelSpacing) : (mid.X + root.Map.FirstLevelSpacing);
			float lasty = above ? (mid.Y - total) : (mid.Y);

			// This adjustment looks up instead of down to
			// center siblings because forward progress in Y is up.
			// If only down branches, start center them.

			if (upChildren.Count == 0)
			{
				// Example: with no upper children and a first lower child 30 high, stacking starts
				// 15 above the middle, so that child is centred on the root.
				lasty = lasty - bbounds[downChildren[0]].Height / 2f;
			}

			// Example: with no lower children and upper heights 20 and 30, stacking starts 50 - 15
			// = 35 above the middle, so the last child spans from -15 to +15 around it.
			if (downChildren.Count == 0)
			{
				lasty = lasty + bbounds[upChildren[upChildren.Count - 1]].Height / 2f;
			}

			foreach (NMMapBranch n in children)
			{
				RectangleF b = n.BranchBounds;
				RectangleF rb = bbounds[n];

				PointF to = b.Location;
				float deltax;
				deltax = left ? (lastx - b.Width - b.X) : (lastx - b.X);
				// Y is aligned on the boundary outline's top, not on the branch location, so whole
				// subtree outlines sit edge to edge.
				float deltay = lasty - rb.Y;

				to = to + new SizeF(deltax, deltay);

				n.BranchLocation = to;

				lasty = lasty + rb.Height;
			}
		}

		/// <summary>
		/// Puts the children in a column at InterChildSpacing beside this branch's bounds. Each
		/// visible child after the first is moved up by the distance measured between its outline
		/// and the previous visible child's outline. Finally the whole column is shifted so that
		/// its outline span is centred on the parent's middle.
		/// </summary>
		private void TightLayout_OtherChildren(NMMapBranch branch)
		{
			bool left = branch.IsLeftOfRoot;

			// This math is a little odd, but returns the correct number

			RectangleF bbounds = branch.BranchBounds;

			float onex = left ? (bbounds.Left - branch.Map.InterChildSpacing) : (bbounds.Right + branch.Map.InterChildSpacing);

			List<NMMapBranch> copy = new List<NMMapBranch>(branch.Children);

			if (left == true)
			{
				// On the left side, in the two clockwise modes, children are walked in reverse
				// order unless outline numbering is top-down. Every other mode keeps the list
				// order.
				switch (GetBranchOrderingMode(branch))
				{
					case BranchOrderingMode.ClockwiseFromVertical:
						if (!(branch.Map.ChildOutlineNumberingTopDown))
						{
							copy.Reverse();
						}

						break;
					case BranchOrderingMode.ClockwiseFromHorizontal:
						if (!(branch.Map.ChildOutlineNumberingTopDown))
						{
							copy.Reverse();
						}

						break;
				}
			}

			using (List<NMMapBranch>.Enumerator en = copy.GetEnumerator())
			{
				// An empty child list leaves here with nothing moved.
				if (!(en.MoveNext())) return;

				NMMapBranch lastchild = en.Current;

				PointF child1Loc = lastchild.BranchLocation;

				if (left)
				{
					child1Loc.X = onex - lastchild.BranchBounds.Width;
				}
				else
				{
					child1Loc.X = onex;
				}
				lastchild.BranchLocation = child1Loc;

				RectangleF lastbounds = GetBoundaryBounds(lastchild);
				// lasttop stays fixed at the first child's outline top; only lastbottom follows
				// later children, and together they give the column span used for centring.
				float lasttop = lastbounds.Y;
				float lastbottom = lastbounds.Bottom;

				while (en.MoveNext())
				{
					NMMapBranch current = en.Current;

					// A hidden child keeps its position and does not become lastchild, but it is
					// still moved by the final centring shift. Only the first child is placed
					// whether hidden or not.
					if (en.Current.IsHidden == false)
					{
						PointF loc = current.BranchLocation;

						if (left)
						{
							loc.X = onex - current.BranchBounds.Width;
						}
						else
						{
							loc.X = onex;
						}

						current.BranchLocation = loc;
						// DistanceBetweenAboveAndBelowBoundary returns 0 when either branch is
						// hidden, so only the X change then applies.
						float dist = DistanceBetweenAboveAndBelowBoundary(
							lastchild,
							current,
							new SizeF(0, 1));

						loc.Y -= dist;
						current.BranchLocation = loc;
						lastbottom = GetBoundaryBounds(current).Bottom;
						lastchild = current;
					}
				}

				// Example: with the parent's middle at Y 100, a first top of 40 and a last bottom
				// of 200, cb is 120 and every child moves by -20.
				float bt = Geometry.Middle(branch.BranchBounds).Y;
				float cb = (lasttop + lastbottom) / 2f;
				float dy = bt - cb;
				float last = Math.Abs(dy);

				// Shifts of a thousandth of a unit or less are skipped, so an already centred
				// column is not touched.
				if (last > 0.001f)
				{
					SizeF move = new SizeF(0f, dy);

					foreach (NMMapBranch c in copy)
					{
						c.BranchLocation = c.BranchLocation + move;
					}
				}
			}
		}

		/// <summary>Perform loose layout in an entire map</summary>
		public void LooseLayout(NMMap map)
		{
			if (map == null)
			{
				return;
			}

			LooseLayout(map.Root);
		}

		public void LooseLayout(params NMMapBranch[] branches)
		{
			if (branches == null)
			{
				return;
			}

			// The cast avoids recursing into the params overload, as in TightLayout.
			this.LooseLayout((IEnumerable<NMMapBranch>)branches);
		}

		public void LooseLayout(IEnumerable<NMMapBranch> branches)
		{
			Set<NMMapBranch> set = NMLayoutEngine.MinimumBranchCoverForBranches(branches);

			if (set.Count == 0)
			{
				return;
			}

			NMMapBranch br = set.ToArray()[0];

			using (UndoManager.BeginGroup(br, MsgStr.Layouting))
			{
				br.Map.BeginUpdatingMapCanvas();
				try
				{
					foreach (NMMapBranch ph in set)
					{
						this.LooseLayout(ph);
					}
				}
				finally
				{
					br.Map.EndUpdatingMapCanvas();
				}
			}
		}

		// add graphics variants

		public void LooseLayout(params NMGraphic[] graphics)
		{
			if (graphics == null)
			{
				return;
			}

			this.LooseLayout((IEnumerable<NMGraphic>)graphics);
		}

		public void LooseLayout(IEnumerable<NMGraphic> graphics)
		{
			Set<NMMapBranch> set = NMLayoutEngine.MinimumBranchCoverForGraphics(graphics, false);
			if (set.Count == 0)
			{
				return;
			}

			NMMapBranch branch = set.ToArray()[0];

			using (UndoManager.BeginGroup(branch, MsgStr.Layouting))
			{
				branch.Map.BeginUpdatingMapCanvas();
				try
				{
					foreach (NMMapBranch ph in set)
					{
						this.LooseLayout(ph);
					}
				}
				finally
				{
					branch.Map.EndUpdatingMapCanvas();
				}
			}
		}

		/// <summary>
		/// Unlike TightLayout, leaves are not skipped, so LooseLayoutImpl runs for every branch of
		/// the subtree, children before their parent.
		/// </summary>
		public void LooseLayout(NMMapBranch branch)
		{
			if (branch == null || branch.Map == null)
			{
				return;
			}

			using (UndoManager.BeginGroup(branch, MsgStr.Layouting))
			{
				branch.Map.BeginUpdatingMapCanvas();
				try
				{
					// Iterates over a snapshot of the children, so changes made to the live
					// collection during the nested layouts cannot break the loop.
					foreach (NMMapBranch c in new List<NMMapBranch>(branch.Children))
					{
						c.LayoutEngine.LooseLayout(c);
					}

					LooseLayoutImpl(branch);
				}
				finally
				{
					branch.Map.EndUpdatingMapCanvas();
				}
			}
		}

		/// <summary>
		/// The root is skipped. For any other branch this finds the most negative distance between
		/// the outline of each branch above and its own outline, and between its own and each
		/// branch below. A negative value is treated as overlap. The branches below are moved by
		/// that amount toward increasing Y, and the branches above toward decreasing Y.
		/// </summary>
		protected virtual void LooseLayoutImpl(NMMapBranch branch)
		{
			if (branch == branch.Map.Root)
			{
				return;
			}

			if (ChildrenHidden(branch))
			{
				return;
			}

			NMMapBranch[] above = branch.AllBranchesAboveMe();
			NMMapBranch[] below = branch.AllBranchesBelowMe();

			// Both minimums start at 0, so positive distances (separated outlines) never cause a
			// move.
			float overlaptop = 0;
			float overlapbottom = 0;

			foreach (NMMapBranch p in above)
			{
				float overlap = DistanceBetweenAboveAndBelowPolygon(
					p.GetBoundaryPoints(),
					branch.GetBoundaryPoints());
				if (overlap < overlaptop)
				{
					overlaptop = overlap;
				}
			}

			foreach (NMMapBranch q in below)
			{
				float overlap = DistanceBetweenAboveAndBelowPolygon(
					branch.GetBoundaryPoints(),
					q.GetBoundaryPoints());
				if (overlap < overlapbottom)
				{
					overlapbottom = overlap;
				}
			}

			// Example: an overlapbottom of -12 moves every branch below by +12 in Y; an overlaptop
			// of -5 moves every branch above by -5.
			if (overlapbottom < 0)
			{
				SizeF move;
				move = new SizeF(0, -overlapbottom);

				foreach (NMMapBranch r in below)
				{
					r.BranchLocation = r.BranchLocation + move;
				}
			}

			if (overlaptop < 0)
			{
				SizeF move;
				move = new SizeF(0, overlaptop);

				foreach (NMMapBranch s in above)
				{
					s.BranchLocation = s.BranchLocation + move;
				}
			}
		}

		/// <summary>
		/// Checks a drag of movingGraphic to toLocation. It may rewrite toLocation and returns
		/// false to refuse the move. Any graphic that is not a branch's main graphic is always
		/// allowed.
		/// </summary>
		public bool IsLooseLayoutAllowingMove(NMGraphic movingGraphic, ref PointF toLocation)
		{
			if (movingGraphic.IsBranchMainGraphic == false)
			{
				return true;
			}

			NMMap map = movingGraphic.Branch.Map;
			RectangleF oldBounds = movingGraphic.Branch.MainGraphic.Bounds;

			RectangleF newbounds = oldBounds;
			newbounds.Location = toLocation;

			RectangleF pb = movingGraphic.Branch.Parent.BranchBounds;
			RectangleF rb = map.Root.BranchBounds;
			SizeF offsetFromRoot = Geometry.Deplacement(Geometry.Middle(rb), Geometry.Middle(newbounds));
			float distanceFromRoot = Geometry.Length(offsetFromRoot);

			// A first-level branch is never refused. If its new middle falls within
			// FirstLevelSpacing of the root's middle, it is pushed out along the same direction to
			// exactly that radius. Example: with spacing 100 and an offset of (30, 40), the length
			// is 50 and the offset is scaled to (60, 80).
			if (movingGraphic.Branch.Parent == map.Root)
			{
				float space = map.FirstLevelSpacing;

				if (distanceFromRoot < space)
				{
					// When the distance is 0.5 or less the direction is not usable, so the old
					// bounds are kept rather than dividing by a near-zero length.
					if (distanceFromRoot <= .5f)
					{
						newbounds = oldBounds;
					}
					else
					{
						offsetFromRoot.Width = (offsetFromRoot.Width * space) / distanceFromRoot;
						offsetFromRoot.Height = (offsetFromRoot.Height * space) / distanceFromRoot;

						PointF pt = Geometry.Middle(rb);
						pt = pt + offsetFromRoot;

						newbounds.Location = new PointF(
							pt.X - (newbounds.Size.Width / 2f),
							pt.Y - (newbounds.Size.Height / 2f));
					}

					toLocation = newbounds.Location;
				}
				return true;
			}

			float spacing = map.InterChildSpacing;

			// A deeper branch is refused if its near edge crosses closer than InterChildSpacing to
			// the parent's facing edge, on the side its IsLeftOfRoot reports.
			if (!movingGraphic.Branch.IsLeftOfRoot)
			{
				PointF left = newbounds.Location;
				if (left.X < pb.Right + spacing)
				{
					return false;
				}
			}
			else
			{
				if (newbounds.Right > pb.Location.X - spacing)
				{
					return false;
				}
			}

			if (distanceFromRoot < spacing)
			{
				return false;
			}

			NMMapBranch[] below = movingGraphic.Branch.AllBranchesBelowMe();
			NMMapBranch[] above = movingGraphic.Branch.AllBranchesAboveMe();

			PointF loc = newbounds.Location;
			// The move is tested by translating the branch's outline points by the drag delta. The
			// branch itself is not moved while testing.
			SizeF delta = new SizeF(loc.X - oldBounds.Location.X, newbounds.Location.Y - oldBounds.Location.Y);

			IEnumerable<PointF> points = TranslatePoints(movingGraphic.Branch.GetBoundaryPoints(), delta.Width, delta.Height);
			float overlaptop = MaxOverlapAboveBelow(below, points, false);
			float overlapbottom = MaxOverlapAboveBelow(above, points, true);

			// Any negative result from either neighbour group means the moved outline would
			// overlap a branch above or below it, so the move is refused.
			if (overlaptop < 0 || overlapbottom < 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A lazy iterator: nothing runs until it is enumerated, and each enumeration reads
		/// outlinePoints again. MaxOverlapAboveBelow enumerates it once per neighbour.
		/// </summary>
		private static IEnumerable<PointF> TranslatePoints(IEnumerable<PointF> outlinePoints, float dx, float dy)
		{
			foreach (PointF p in outlinePoints)
			{
				yield return new PointF(p.X + dx, p.Y + dy);
			}
		}

		/// <summary>
		/// Returns the most negative distance between the given outline and any of the branches, or
		/// 0 when none is negative or there are no branches; it never returns a positive value.
		/// aboveBranches says whether the branches are passed as the upper polygon or the lower
		/// one.
		/// </summary>
		private static float MaxOverlapAboveBelow(
			IEnumerable<NMMapBranch> branches,
			IEnumerable<PointF> points,
			bool aboveBranches)
		{
			float mso = 0f;

			foreach (NMMapBranch ii in branches)
			{
				float overlap;

				if (aboveBranches)
				{
					overlap = DistanceBetweenAboveAndBelowPolygon(
						ii.GetBoundaryPoints(), points);
				}
				else
				{
					overlap = DistanceBetweenAboveAndBelowPolygon(
						points, ii.GetBoundaryPoints());
				}

				if (overlap < mso)
				{
					mso = overlap;
				}
			}

			if (mso < 0)
			{
				// overlap is bad
				// -1 * value = bad
				return mso;
			}

			return mso;
		}

		/// <summary>
		/// Measures straight down (0, 1), passes true as the fourth argument, and returns only the
		/// first output value. Callers read a negative value as overlap.
		/// </summary>
		public static float DistanceBetweenAboveAndBelowPolygon(
			IEnumerable<PointF> aboveBoundaryArray,
			IEnumerable<PointF> belowBoundaryArray)
		{
			SizeF dir;
			float am;
			float bm;

			dir = new SizeF(0f, 1f);

			Geometry.GetConvexPolygonDistance(
				aboveBoundaryArray,
				belowBoundaryArray,
				dir,
				true,
				out am,
				out bm);

			return am;
		}

		/// <summary>
		/// Uses the cached boundary path points, passes false as the fourth argument, and measures
		/// along the direction given by the caller.
		/// </summary>
		public static float DistanceBetweenAboveAndBelowBoundary(NMMapBranch aboveBranch, NMMapBranch belowBranch, SizeF direction)
		{
			// A hidden branch on either side yields 0, which in the column layout means no
			// vertical shift.
			if (aboveBranch.IsHidden || belowBranch.IsHidden)
			{
				return 0f;
			}

			float am;
			float bm;

			Geometry.GetConvexPolygonDistance(
				aboveBranch.GetCachedBoundaryPath().PathPoints,
				belowBranch.GetCachedBoundaryPath().PathPoints,
				direction,
				false,
				out am,
				out bm);

			return am;
		}

		public static RectangleF GetBoundaryBounds(NMMapBranch branch)
		{
			GraphicsPath pa = branch.GetCachedBoundaryPath();
			// An empty rectangle has zero height, so a branch without boundary points adds nothing
			// to the root quadrant sums.
			if (pa == null || pa.PointCount == 0)
				return RectangleF.Empty;
			return Geometry.GetBounds(pa.PathPoints);
		}

		// High level layout functionality

		/// <summary>
		/// Responds to changes in the current layout mode
		/// </summary>

		public virtual void LayoutModeChanged(NMMap map)
		{
			// Virtual. Only ControlledLayout acts, by tight-laying the whole map from the root.
			if (map == null)
			{
				return;
			}

			LayoutAssistanceMode mode = GetLayoutMode(map.Root);

			// Tight layout sets the tight orientation, but does not do anything
			// special in other modes.

			if (mode != LayoutAssistanceMode.ControlledLayout)
			{
				return;
			}

			TightLayout(map.Root);
		}

		/// <summary>
		/// Refreshes the shape of a map if the map is in the 
		/// correct mode.
		/// </summary>

		public void BranchRemoved(NMMapBranch parent, NMMapBranch previousChild)
		{
			// Only in ControlledLayout does a removal trigger a tight layout of the whole map,
			// starting from the root rather than from the parent.
			if (parent == null || parent.Map == null)
			{
				return;
			}
			LayoutAssistanceMode mode = GetLayoutMode(parent);

			if (mode != LayoutAssistanceMode.ControlledLayout)
			{
				return;
			}

			TightLayout(parent.Map.Root);
		}

		/// <summary>
		/// Place a branch just created by the parent.
		/// 1) The branch must not yet be in the map.
		/// 2) The parent is assumed to be using
		/// TightLayout unless the parent is the root:
		/// new branches are placed at the right of
		/// the parent by default.
		/// 3) Postcondition: TightLayout
		/// can be performed lectively and safely.
		/// </summary>

		public void PlaceNewBranch(NMMapBranch branch)
		{
			// Uses no neighbour, so the new branch goes after every existing sibling.
			PlaceNewBranch(branch, null, false);
		}

		/// <summary>
		/// Place a branch just created by the parent.
		/// 1) The branch must not yet be in the map.
		/// 2) The parent is assumed to be using
		/// TightLayout unless the parent is the root:
		/// new branches are placed at the right of
		/// the parent by default.
		/// 3) Postcondition: TightLayout
		/// can be performed lectively and safely.
		/// </summary>

		public void PlaceNewBranch(NMMapBranch branch, NMMapBranch belowThis)
		{
			// This overload always places the branch below belowThis.
			using (UndoManager.BeginGroup(branch, MsgStr.Layouting))
			{

				branch.Map.BeginUpdatingMapCanvas();

				try
				{
					PlaceNewBranchImpl(branch, belowThis, true);
				}
				finally
				{
					branch.Map.EndUpdatingMapCanvas();
				}
			}
		}

		public void PlaceNewBranch(NMMapBranch branch, NMMapBranch neighbor, bool below)
		{
			using (UndoManager.BeginGroup(branch, MsgStr.Layouting))
			{
				branch.Map.BeginUpdatingMapCanvas();

				try
				{
					PlaceNewBranchImpl(branch, neighbor, below);
				}
				finally
				{
					branch.Map.EndUpdatingMapCanvas();
				}
			}
		}

		/// <summary>
		/// Null branch, map or parent means nothing to place. FreeLayout, AssistedLayout and any
		/// unlisted mode place root children by the widest angular gap. Deeper branches are placed
		/// beside their siblings, then loose-laid on their own subtree and on the parent's subtree
		/// to clear overlaps. ControlledLayout re-lays out the whole map.
		/// </summary>
		protected virtual void PlaceNewBranchImpl(NMMapBranch branch, NMMapBranch neighbor, bool below)
		{
			if (branch == null || branch.Map == null || branch.Parent == null)
			{
				return;
			}

			switch (GetLayoutMode(branch))
			{
				default:
				case LayoutAssistanceMode.FreeLayout:
				case LayoutAssistanceMode.AssistedLayout:

					if (branch.Parent == branch.Map.Root)
					{
						PlaceRootChild(branch);
					}
					else
					{
						// This methods adjust the bounds of the parent's children

						PlaceOtherChild(branch, neighbor, below);

						// Brother, can you spare a paradigm?
						// Loose layout on other children can happen during tight layout.
						// It can also happen in loose layout.

						LooseLayout(branch);
						LooseLayout(branch.Parent);
					}

					break;

				case LayoutAssistanceMode.ControlledLayout:

					TightLayout(branch.Map.Root);

					break;
			}
		}

		/// <summary>
		/// A first child goes beside the parent at InterChildSpacing, vertically centred on the
		/// parent's middle. Otherwise the siblings are sorted, room is opened at the insertion
		/// index, and the branch is placed beside the sibling at that index.
		/// </summary>
		private void PlaceOtherChild(NMMapBranch newBranch, NMMapBranch neighbor, bool below)
		{
			PointF loc = PointF.Empty;
			float spacing = newBranch.Map.InterChildSpacing;

			if (newBranch.Parent.Children.Count == 1)
			{
				// the branch is placed to the right if the parent is right of the root
				// or to the left otherwise
				loc.X = newBranch.FirstLevelAncestor.IsLeftOfRoot
						? newBranch.Parent.BranchBounds.X - newBranch.BranchBounds.Width - spacing
						: newBranch.Parent.BranchBounds.Right + spacing;

				PointF parent_middle = Geometry.Middle(newBranch.Parent.BranchBounds);
				loc.Y = parent_middle.Y - (newBranch.BranchBounds.Height / 2);
				newBranch.BranchLocation = loc;
			}
			else
			{
				float repel = newBranch.Map.RepelDistance;

				#region Make room

				// The room opened is the new branch's height plus the map's RepelDistance.
				float space = newBranch.BranchBounds.Height + repel;

				bool left = newBranch.FirstLevelAncestor.IsLeftOfRoot;
				// rightup is true on the left side in the two clockwise modes without top-down
				// numbering, and it flips the direction of both the sibling shifts and the
				// placement.
				bool rightup = false;

				if (left)
				{
					switch (GetBranchOrderingMode(newBranch))
					{
						case BranchOrderingMode.ClockwiseFromVertical:
						case BranchOrderingMode.ClockwiseFromHorizontal:
							rightup = !(newBranch.Map.ChildOutlineNumberingTopDown);
							break;
					}
				}

				List<NMMapBranch> other = new List<NMMapBranch>(newBranch.Parent.Children);
				other.Remove(newBranch);

				other.Sort(GetBranchPositionComparison(newBranch));

				// Old branch. Subtract 1 for the index
				int max = other.Count - 1;

				// By default max is the last sibling, so the new branch follows them all. With a
				// sibling neighbour, max is its index when placing below, or the index before it
				// when placing above. Example: with sorted siblings A, B, C and neighbour B, below
				// gives max 1 and above gives max 0.
				if (neighbor != null &&
					neighbor != newBranch &&
					neighbor.Parent == newBranch.Parent)
				{
					int indexof = other.IndexOf(neighbor);
					max = below ? indexof : (indexof - 1);
				}

				// Any mode other than Free or Assisted returns here and leaves the branch
				// unplaced.
				switch (GetLayoutMode(newBranch))
				{
					default:
						return;
					case LayoutAssistanceMode.FreeLayout:
						// FreeLayout moves only the siblings after max, by the full space.
						SizeF moveup = new SizeF(0f, rightup ? -space : space);
						for (int i = max + 1; i < other.Count; i++)
						{
							other[i].BranchLocation = other[i].BranchLocation + moveup;
						}
						break;
					case LayoutAssistanceMode.AssistedLayout:
						// AssistedLayout splits the room: siblings up to max move half the space
						// one way and the rest move half the other way, so the group stays roughly
						// centred.
						SizeF movetoo = new SizeF(0f, rightup ? (space / 2) : (-space / 2));
						for (int i = 0; i <= max; i++)
						{
							other[i].BranchLocation = other[i].BranchLocation + movetoo;
						}
						movetoo.Height = -movetoo.Height;
						for (int i = max + 1; i < other.Count; i++)
						{
							other[i].BranchLocation = other[i].BranchLocation + movetoo;
						}
						break;
				}

				#endregion

				#region Place the branch

				loc.X = left
							? newBranch.Parent.BranchBounds.X - newBranch.BranchBounds.Width - spacing
							: newBranch.Parent.BranchBounds.Right + spacing;

				// max of -1 means inserting before the first sibling: the branch goes one space
				// before it (after it when rightup). Otherwise it goes right after sibling max, at
				// that sibling's height plus the repel distance, or one space before it when
				// rightup.
				if (max == -1)
				{
					loc.Y = other[0].BranchLocation.Y;
					loc.Y = loc.Y - (rightup ? -space : (space));
				}
				else
				{
					loc.Y = other[max].BranchLocation.Y;
					loc.Y = loc.Y + (rightup ? -space : other[max].BranchSize.Height + repel);
				}

				newBranch.BranchLocation = loc;

				#endregion
			}
		}

		/// <summary>
		/// Picks an angle for a new root child. With no siblings it uses the mode's start angle:
		/// -π/2 puts it below the root's middle, -π to the left, 0 to the right. With one sibling
		/// it aims opposite that sibling. With more, it walks the siblings in
		/// clockwise-from-vertical order and aims at the middle of the widest clockwise gap between
		/// neighbours, including the wrap from last back to first.
		/// </summary>
		private void PlaceRootChild(NMMapBranch newBranch)
		{
			double start;
			BranchOrderingMode bm = GetBranchOrderingMode(newBranch);

			switch (bm)
			{
				case BranchOrderingMode.ClockwiseFromVertical:
					start = Math.PI / -2f; break;
				case BranchOrderingMode.ClockwiseFromHorizontal:
				case BranchOrderingMode.DownBothSidesRightFirst:
					start = -Math.PI; break;
				case BranchOrderingMode.DownBothSidesLeftFirst:
					start = 0; break;
				default:
					start = Math.PI / -2f;
					break;
			}

			List<NMMapBranch> copy = new List<NMMapBranch>(newBranch.Map.Root.Children);
			copy.Remove(newBranch);
			copy.Sort(GetBranchPositionComparison(newBranch, BranchOrderingMode.ClockwiseFromVertical));

			RectangleF rootBounds = newBranch.Map.Root.MainGraphic.Bounds;
			PointF ro = Geometry.Middle(rootBounds);
			double here = 0;
			double offa = 0;
			double first = 0;

			int index = 0;

			foreach (NMMapBranch br in copy)
			{
				double branchAngle = AngleFromRoot(br, ro);

				switch (index)
				{
					// Example: siblings at π/2 (top) and 0 (right). The first sets start to 3π/2.
					// The second gives a gap of -π/2 and a start of π/4. The wrap gap is π/2 - 2π
					// = -3π/2, which is wider, so start becomes 0 - 3π/4: lower left.
					case 0:
						here = first = branchAngle;
						start = here + Math.PI;
						break;
					// Gaps are made non-positive by subtracting 2π, so a more negative value means
					// a wider clockwise gap.
					case 1:
						offa = branchAngle - here;
						if (offa > 0) { offa = offa - (2.0 * Math.PI); }
						start = here + (offa / 2.0);
						here = branchAngle;
						break;
					default:
						double front = branchAngle - here;
						if (front > 0) { front = front - (2.0 * Math.PI); }
						if (front < offa)
						{
							offa = front;
							start = here + (offa / 2.0);
						}
						here = branchAngle;
						break;
				}

				index++;
			}

			// With exactly one sibling the wrap gap is 0, never below offa's 0, so the opposite
			// direction chosen above is kept.
			if (index >= 1)
			{
				double front = first - here;
				if (front > 0) { front = front - (2.0 * Math.PI); }
				if (front < offa)
				{
					start = here + (front / 2);
				}
			}

			/*
			 *  Starting X coordinate for the next root branch, in the calculated 
			 *  radian direction.
			 */

			PointF pos = ro;
			// Only X is corrected for width: on the left, the graphic's right edge lands on the
			// computed point. Y is used as the top edge without centring.
			pos.X = pos.X + (float)Math.Cos(start) * newBranch.Map.FirstLevelSpacing;
			if (pos.X < ro.X)
			{
				pos.X = pos.X - newBranch.MainGraphic.Bounds.Width;
			}

			// Y is subtracted because the angles treat up as positive while screen Y grows
			// downward.
			pos.Y = pos.Y - (float)Math.Sin(start) * newBranch.Map.FirstLevelSpacing;

			newBranch.MainGraphic.Location = pos;
		}

		/// <summary>
		/// Measures from the root's middle to the connection point on the side that faces the root
		/// (the right side for a left-of-root branch). Y is negated, so the result lies in (-π, π],
		/// with 0 to the right and π/2 straight up.
		/// </summary>
		private static double AngleFromRoot(NMMapBranch br, PointF centerOfRoot)
		{
			PointF attach = br.MainGraphic.GetConnectionPoint(br.IsLeftOfRoot ? RectSide.Right : RectSide.Left);
			return Math.Atan2(centerOfRoot.Y - attach.Y, attach.X - centerOfRoot.X);
		}

		/// <summary>
		/// Branches touched through their main graphic, enclosed text area, an enclosed graphic or
		/// connection graphic are reduced to a minimal cover. The result holds each cover branch's
		/// main graphic plus every input graphic whose branch is neither a cover branch nor one for
		/// which a cover branch reports IsAncestor. Link lines among those leftovers are kept only
		/// when includeLinkLines is true.
		/// </summary>
		public static Set<NMGraphic> MinimumGraphicCoverForGraphics(
			IEnumerable graphics,
			bool includeLinkLines)
		{
			Set<NMMapBranch> mins = new Set<NMMapBranch>();

			foreach (NMGraphic p in graphics)
			{
				NMMapBranch br = p.Branch;
				if (p == br.MainGraphic ||
					p == br.EnclosedTextArea ||
					br.IsEnclosedGraphic(p) ||
					p == br.ConnectionGraphic)
				{
					mins.Add(br);
				}
			}

			// Graphics of any other kind do not add their branch to the cover; they can only come
			// back as leftovers.
			Set<NMMapBranch> cover = NMLayoutEngine.MinimumBranchCoverForBranches(mins);

			Set<NMGraphic> nogood = new Set<NMGraphic>();

			foreach (NMGraphic q in graphics)
			{
				NMMapBranch br = q.Branch;
				bool found = false;

				foreach (NMMapBranch p in cover)
				{
					if (p == br ||
						p.IsAncestor(br))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					if (includeLinkLines)
					{
						nogood.Add(q);
					}
					else
					{
						if (!(q is NMLinkLine))
						{
							nogood.Add(q);
						}
					}
				}
			}

			Set<NMGraphic> result = new Set<NMGraphic>();

			foreach (NMGraphic g in nogood)
			{
				result.Add(g);
			}

			foreach (NMMapBranch br in cover)
			{
				result.Add(br.MainGraphic);
			}

			return result;
		}

		/// <summary>
		/// Returns the branch of each graphic from the cover above, so leftover graphics contribute
		/// their own branches as well.
		/// </summary>
		public static Set<NMMapBranch> MinimumBranchCoverForGraphics(
			IEnumerable graphics,
			bool includeLinkLines)
		{
			Set<NMMapBranch> branches = new Set<NMMapBranch>();
			foreach (NMGraphic g in NMLayoutEngine.MinimumGraphicCoverForGraphics(graphics, includeLinkLines))
			{
				branches.Add(g.Branch);
			}
			return branches;
		}

		/// <summary>
		/// Compares every pair, so the input is enumerated once per element and must allow repeated
		/// enumeration.
		/// </summary>
		public static Set<NMMapBranch> MinimumBranchCoverForBranches(IEnumerable branches)
		{
			Set<NMMapBranch> result = new Set<NMMapBranch>();

			foreach (NMMapBranch br in branches)
			{
				bool found = false;

				foreach (NMMapBranch p in branches)
				{
					if (p != br &&
						p.IsAncestor(br))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					result.Add(br);
				}
			}

			return result;
		}

		/// <summary>
		/// Comparer function for branches
		/// </summary>

		public Comparison<NMMapBranch> GetBranchPositionComparison(NMMapBranch br)
		{
			return GetBranchPositionComparison(br, GetBranchOrderingMode(br));
		}

		/// <summary>
		/// Comparer function for branches ordered by supplied ordering
		/// </summary>

		public Comparison<NMMapBranch> GetBranchPositionComparison(NMMapBranch br, BranchOrderingMode ordering)
		{
			// In ControlledLayout every pair compares equal. Otherwise the ordering passed in and
			// the top-down flag read here are captured when the delegate is built, so later
			// changes to the map settings do not affect a comparer already handed out.
			Comparison<NMMapBranch> comp = null;

			bool topDown;

			topDown = GetChildOutlineNumberingTopDown(br);

			LayoutAssistanceMode layout = GetLayoutMode(br);

			// Special case: In ControlledLayout, there is NO specific order. Return -> No Order

			if (layout == LayoutAssistanceMode.ControlledLayout)
			{
				// Return (x, y) as zeros so sorts not happen.
				return (NMMapBranch br1, NMMapBranch br2) => { return 0; };
			}

			if (comp == null)
			{
				comp = (NMMapBranch br1, NMMapBranch br2) => { return Compare(ordering, topDown, br1, br2); };
			}

			return comp;
		}

		/// <summary>
		/// Nulls sort before non-null branches. Identical branches, branches with different parents
		/// or maps, and branches without a map compare equal. Root children are ordered by
		/// normalized angle, larger first; other siblings by the vertical middle of their main
		/// graphic.
		/// </summary>
		public virtual int Compare(BranchOrderingMode ordering, bool topDown, NMMapBranch br1, NMMapBranch br2)
		{
			bool left;
			bool up;

			if (br2 == null && br1 == null)
			{
				return 0;
			}

			if (br2 == null)
			{
				return 1;
			}

			if (br1 == null)
			{
				return -1;
			}
			if (br1 == br2)
			{
				return 0;
			}
			if (br1.Parent != br2.Parent)
			{
				// Never sort unrelated branches
				return 0;
			}
			if (br1.Map != br2.Map)
			{
				// Unclear usefulness, unclear condition
				return 0;
			}
			if (br1.Map == null)
			{
				return 0;
			}

			int cmp;

			if (br1.Parent == br1.Map.Root)
			{
				/*
				 *  Explain the simple special case of two root children.
				 */

				PointF centerOfRoot = Geometry.Middle(br1.Map.Root.MainGraphic.Bounds);

				double angle1 = AngleFromRoot(br1, centerOfRoot);
				double angle2 = AngleFromRoot(br2, centerOfRoot);

				switch (ordering)
				{
					// Shifted by -π/2 and wrapped into (-2π, 0]: top becomes 0, right -π/2, bottom
					// -π and left -3π/2, so the descending order runs clockwise from the top.
					case BranchOrderingMode.ClockwiseFromVertical:
						angle1 = angle1 - (Math.PI / 2.0);
						angle2 = angle2 - (Math.PI / 2.0);
						if (angle1 > 0) { angle1 = angle1 - (2.0 * Math.PI); }
						if (angle2 > 0) { angle2 = angle2 - (2.0 * Math.PI); }
						break;
					// Wrapped into (-2π, 0] without a shift: right becomes 0, bottom -π/2, left -π
					// and top -3π/2, so the order runs clockwise from the right.
					case BranchOrderingMode.ClockwiseFromHorizontal:
						if (angle1 > 0) { angle1 = angle1 - (2.0 * Math.PI); }
						if (angle2 > 0) { angle2 = angle2 - (2.0 * Math.PI); }
						break;
					// After the vertical normalization, left-half values below -π are negated into
					// (π, 2π), above every right-half value. Descending, this lists the left half
					// top to bottom, then the right half top to bottom.
					case BranchOrderingMode.DownBothSidesRightFirst:
						angle1 = angle1 - (Math.PI / 2.0);
						angle2 = angle2 - (Math.PI / 2.0);
						if (angle1 > 0) { angle1 = angle1 - (2.0 * Math.PI); }
						if (angle2 > 0) { angle2 = angle2 - (2.0 * Math.PI); }
						if (angle1 < -Math.PI) { angle1 = -angle1; }
						if (angle2 < -Math.PI) { angle2 = -angle2; }
						break;
					// Left-half values v below -π become -v - 3π, which stays in (-2π, -π) but
					// reverses their order. Descending, this lists the right half top to bottom,
					// then the left half top to bottom.
					case BranchOrderingMode.DownBothSidesLeftFirst:
						angle1 = angle1 - (Math.PI / 2.0);
						angle2 = angle2 - (Math.PI / 2.0);
						if (angle1 > 0) { angle1 = angle1 - (2.0 * Math.PI); }
						if (angle2 > 0) { angle2 = angle2 - (2.0 * Math.PI); }
						if (angle1 < -Math.PI) { angle1 = -angle1 - (3.0 * Math.PI); }
						if (angle2 < -Math.PI) { angle2 = -angle2 - (3.0 * Math.PI); }
						break;
				}

				// The larger angle comes first; equal angles compare equal.
				return angle1 > angle2 ? -1 :
					angle1 == angle2 ? 0 :
					1;
			}
			else
			{
				// Two peers

				left = br1.FirstLevelAncestor.IsLeftOfRoot;

				PointF middle1 = Geometry.Middle(br1.MainGraphic.Bounds);
				PointF middle2 = Geometry.Middle(br2.MainGraphic.Bounds);

				// Branches at equal middle height compare equal whatever the mode.
				if (middle1.Y == middle2.Y)
				{
					return 0;
				}

				up = middle1.Y < middle2.Y;
				cmp = up ? -1 : 1;

				// On the left side, the clockwise modes without top-down numbering reverse the
				// order, putting lower branches first; every other case puts the higher branch
				// first.
				if (left)
				{
					if (topDown)
					{
						return cmp;
					}
					switch (ordering)
					{
						case BranchOrderingMode.ClockwiseFromVertical:
						case BranchOrderingMode.ClockwiseFromHorizontal:
							return -cmp;
						default:
							return cmp;
					}
				}
				return cmp;
			}
		}
	}
}
