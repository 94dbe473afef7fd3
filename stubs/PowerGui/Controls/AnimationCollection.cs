// Stand-in for PowerGui.Controls (not served by any registry): the animations of one scroll view. It
// repaints an animation's area when it is added or removed, and about twenty times a second while any
// of them needs repainting; the view paints them through Paint.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PowerGui.Controls
{
	public class AnimationCollection : IEnumerable<Animation>
	{
		readonly ScrollView _owner;
		readonly List<Animation> _animations = new List<Animation>();
		readonly Timer _timer = new Timer { Interval = 50 };

		public AnimationCollection(ScrollView owner)
		{
			_owner = owner;
			_timer.Tick += (sender, e) => UpdateAnimations();
		}

		public void Add(Animation animation)
		{
			if (animation == null || _animations.Contains(animation))
				return;
			_animations.Add(animation);
			InvalidateAnimation(animation);
			_timer.Enabled = true;
		}

		public void Remove(Animation animation)
		{
			if (animation == null || !_animations.Remove(animation))
				return;
			InvalidateAnimation(animation);
			_timer.Enabled = _animations.Count > 0;
		}

		/// <summary>Repaints the areas of the animations that change.</summary>
		public void UpdateAnimations()
		{
			foreach (Animation animation in _animations)
				if (animation.NeedRepaint)
					InvalidateAnimation(animation);
		}

		public void Paint(Graphics g, Rectangle clip)
		{
			foreach (Animation animation in _animations)
				if (animation.Bounds.IntersectsWith(clip))
					animation.Paint(g, clip);
		}

		void InvalidateAnimation(Animation animation)
		{
			if (_owner.IsDisposed)
				return;
			Rectangle r = _owner.ToControl(animation.Bounds);
			r.Inflate(2, 2);
			_owner.Invalidate(r);
		}

		public IEnumerator<Animation> GetEnumerator()
		{
			return _animations.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
