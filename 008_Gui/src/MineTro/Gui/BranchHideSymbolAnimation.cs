/*
 * Tracks which map branch shows the show/hide symbol and queues each branch it replaces, including
 * a null first value. Every read of Bounds consumes one queued entry and returns its bounds. Paint
 * draws nothing, and NeedRepaint stays true, until that queue is empty.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

using PowerGui.Controls;

using MineTro;
using MineTro.Data;

namespace MineTro.GUI
{
	internal class BranchHideSymbolAnimation : PowerGui.Controls.Animation
	{
		private NMMapBranch _branch;

		public NMMapBranch Branch
		{
			get { return _branch; }
			set
			{
				if (object.Equals(_branch, value))
					return;
				_previousBranches.Add(_branch);
				_branch = value;
				_currentAlpha = 0;
			}
		}
		private int _targetAlpha = 255;
		private int _currentAlpha = 100;
		private List<NMMapBranch> _previousBranches = new List<NMMapBranch>();

		public override void Paint(System.Drawing.Graphics g, Rectangle clip)
		{
			if (_previousBranches.Count > 0)
				return;
			
			if (Branch != null)
				MineTro.Utils.Drawing.Drawing.DrawBranchShowHideSymbol(g, Bounds, false);
		}

		public override RectangleF Bounds
		{
			get
			{
				if (_previousBranches.Count > 0)
				{
					try
					{
						if (_previousBranches[0] != null)
							return _previousBranches[0].BoundsOfShowAndHideImage();
					}
					finally
					{
						// Removal sits in finally so the entry is dropped even when its bounds
						// call throws; a null entry is dropped and the current branch's bounds are
						// returned instead.
						_previousBranches.RemoveAt(0);
					}
				}
				if (Branch == null)
					return RectangleF.Empty;
				return Branch.BoundsOfShowAndHideImage();
			}
		}

		public override bool NeedRepaint
		{
			get { return _previousBranches.Count > 0; }
		}
	}
}
