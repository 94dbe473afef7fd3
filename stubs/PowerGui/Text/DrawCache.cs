// Stand-in for PowerGui.Text (not served by any registry): the pens and brushes a view paints with,
// made once per kind and released together when the cache is disposed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PowerGui.Text
{
	public class DrawCache : IDisposable
	{
		readonly Dictionary<string, IDisposable> _items = new Dictionary<string, IDisposable>();

		public bool IsDisposed { get; private set; }

		T Get<T>(string key, Func<T> create) where T : class, IDisposable
		{
			IDisposable item;
			if (!_items.TryGetValue(key, out item))
				_items[key] = item = create();
			return (T)item;
		}

		public Pen GetPen(Color color, float width)
		{
			return Get("pen" + color.ToArgb() + "|" + width, () => new Pen(color, width));
		}

		public Pen GetPen(Color color, float width, float[] dashPattern)
		{
			return Get("pen" + color.ToArgb() + "|" + width + "|" + string.Join(",", dashPattern),
				() => new Pen(color, width) { DashPattern = dashPattern });
		}

		public Pen GetPen(Color color, DashStyle dashStyle)
		{
			return Get("pen" + color.ToArgb() + "|" + dashStyle, () => new Pen(color, 0) { DashStyle = dashStyle });
		}

		public Brush GetBrush(Color color)
		{
			return Get("brush" + color.ToArgb(), () => new SolidBrush(color));
		}

		public Brush GetBrush(RectangleF rect, Color from, Color to, LinearGradientMode mode)
		{
			return Get("gradient" + rect + from.ToArgb() + "|" + to.ToArgb() + "|" + mode, () => new LinearGradientBrush(rect, from, to, mode));
		}

		public void Dispose()
		{
			foreach (IDisposable item in _items.Values)
				item.Dispose();
			_items.Clear();
			IsDisposed = true;
		}
	}
}
