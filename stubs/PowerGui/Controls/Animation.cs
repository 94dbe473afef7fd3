// Stand-in for PowerGui.Controls (not served by any registry): something painted over a scroll view's
// page, in page units, that may ask to be repainted on every tick.
using System;
using System.Drawing;

namespace PowerGui.Controls
{
	public abstract class Animation : IDisposable
	{
		/// <summary>The page area the animation paints in.</summary>
		public abstract RectangleF Bounds { get; }

		/// <summary>True while the animation changes from tick to tick.</summary>
		public abstract bool NeedRepaint { get; }

		public abstract void Paint(Graphics g, Rectangle clip);

		public virtual void Dispose()
		{
		}
	}
}
