/*
 * Moves keyboard-style focus between graphics on a map by scoring how far, and how directly, one
 * graphic lies from another in a given direction. DeplacementCost gives -1 for a graphic on the
 * wrong side. Otherwise it gives a distance in which the sideways offset weighs five times the
 * offset along the direction, scaled up by how many branch levels separate the two graphics.
 * NextGraphic picks the cheapest selectable candidate on the whole map, while GetEdge walks a
 * collection toward its outermost member in a direction.
 */
#define WPF
using System;
using System.Collections.Generic;
using MineTro.Data.Graphics;
using System.Drawing;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
	public static class Navigation
	{
		static float DeplacementCost(NavigateDirection where, NMGraphic gr1, NMGraphic gr2)
		{
			RectangleF rect1 = gr1.Bounds;
			RectangleF rect2 = gr2.Bounds;
			SizeF size = Size.Empty;
			// Each axis gets a signed offset. When both edges move the same way, the smaller move
			// is kept; when rect2 lies inside rect1 on that axis the offset is 1, otherwise -1.
			// E.g. rect1 (0,0,10,10) and rect2 (20,0,10,10) give a width of 20 and a height of -1,
			// so Right costs 20 + 5*1 = 25 and Left costs -1.
			float dxRight = rect2.Right - rect1.Right;
			float dxLeft = rect2.X - rect1.X;
			if (dxRight > 0 && dxLeft > 0)
				size.Width = dxRight < dxLeft ? dxRight : dxLeft;
            else if (dxRight < 0 && dxLeft < 0)
                size.Width = dxRight > dxLeft ? dxRight : dxLeft;
            else if (dxRight < 0)
				size.Width = 1;
			else
				size.Width = -1;

			float dyBottom = rect2.Bottom- rect1.Bottom;
			float dyTop = rect2.Y - rect1.Y;
			if (dyBottom > 0 && dyTop > 0)
				size.Height = dyBottom < dyTop ? dyBottom : dyTop;
            else if (dyBottom < 0 && dyTop < 0)
                size.Height = dyBottom > dyTop ? dyBottom : dyTop;
            else if (dyBottom < 0)
				size.Height = 1;
			else
				size.Height = -1;

			float lambda = 5;

			float cost = 0;

			switch (where)
			{
				case NavigateDirection.Up:
					if (size.Height > 0)
					{
						cost = -1;
					}
					else
					{
						cost = Math.Abs(size.Height) + lambda * Math.Abs(size.Width);
					}
					break;
				case NavigateDirection.Down:
					if (size.Height < 0)
					{
						cost = -1;
					}
					else
						cost = Math.Abs(size.Height) + lambda * Math.Abs(size.Width);
					break;
				case NavigateDirection.Left:
					if (size.Width > 0)
					{
						cost = -1;
					}
					else
						cost = Math.Abs(size.Width) + lambda * Math.Abs(size.Height);
					break;
				case NavigateDirection.Right:
					if (size.Width < 0)
					{
						cost = -1;
					}
					else
						cost = Math.Abs(size.Width) + lambda * Math.Abs(size.Height);
					break;
				default:
					throw new ArgumentException("No such direction: " + where, "where");
			}

			// Between two branch graphics the cost is multiplied by 1 + 2*depth, where depth
			// counts the steps from gr2's branch up to the first ancestor it shares with gr1's
			// chain. Depth 2 gives a factor of 5, and a -1 stays negative.
			if (gr1.IsBranchGraphic && gr2.IsBranchGraphic)
			{
				Set<NMMapBranch> branches = new Set<NMMapBranch>();
				for (NMMapBranch branch = gr1.Branch; branch != null; branch = branch.Parent)
					branches.Add(branch);

				int depth = 0;
				for (NMMapBranch branch = gr2.Branch; branch != null && !branches.Contains(branch); branch = branch.Parent)
					depth++;
				cost *= 1 + 2 * depth;
			}
			return cost;
		}

		public static NMGraphic GetEdge(NavigateDirection where, params NMGraphic[] graphics)
		{
			return GetEdge(where, (ICollection<NMGraphic>)graphics);
		}
		public static NMGraphic GetEdge(NavigateDirection where, ICollection<NMGraphic> graphics)
		{
			if (graphics == null || graphics.Count == 0)
				return null;
			IEnumerator<NMGraphic> enu = graphics.GetEnumerator();
			if (!enu.MoveNext())
				return null;

			NMGraphic resultGraphic = enu.Current;
			

			// Each later graphic that has a positive cost from the current result replaces it, so
			// the result keeps moving in the direction; if none does, the first element is
			// returned.
			while (enu.MoveNext())
			{
				NMGraphic currentGraphic = enu.Current;
				float deplacementCost = DeplacementCost(where, resultGraphic, currentGraphic);

				if (deplacementCost > 0)
				{
					resultGraphic = currentGraphic;
				}
			}
			return resultGraphic;
		}
		/// <summary>
		/// Find the next graphic according to the direction
		/// </summary>
		/// <param name="where">Direction</param>
		/// <param name="graphic">Starting graphic</param>
		public static NMGraphic NextGraphic(NavigateDirection where, NMGraphic graphic)
		{
			if (graphic == null || graphic.Branch == null || graphic.Branch.Map == null)
				return null;
			NMMap map = graphic.Branch.Map;
			NMGraphic returnGraphic = graphic;
			// Zero means no candidate has been found yet; if none qualifies, the starting graphic
			// is returned.
			float minDeplacement = 0;
			foreach (NMGraphic currentGraphic in map.AllGraphics())
			{
				if (currentGraphic == graphic)
					continue;
				if (!currentGraphic.IsBranchGraphic && !currentGraphic.IsLinkedGraphics)
					continue;
				
				if (!currentGraphic.CanBeSelected())
					continue;

				float deplacementCost = DeplacementCost(where, graphic, currentGraphic);

				// Drops graphics in the wrong direction, which score -1, and any other graphic
				// scoring below 1.
				if (deplacementCost < 1)
					continue;

				if (minDeplacement == 0 || deplacementCost < minDeplacement)
				{
					minDeplacement = deplacementCost;
					returnGraphic = currentGraphic;
				}
			}
			return returnGraphic;
		}
	}
}
