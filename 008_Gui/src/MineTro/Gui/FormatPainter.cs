/*
 * Copies one topic's style onto others, tracked in static state. The first StartCopy on a node
 * arms a one-shot copy that ends after one ApplyCopiedStyle. A second StartCopy on the same node
 * within the double-click time keeps the copy active for repeated pastes, while a slower second
 * call ends it. Escape, through a global key hook, or EndCopy also stops it.
 */
using System;
using System.Windows;
using MineTro.Data;
using System.Windows.Forms;

namespace MineTro.Gui
{
	public static class FormatPainter
	{
		static TopicNode copySource = null;
		static DateTime mouseDownTime;
		static bool isInStart;

		public static event EventHandler CopyStatusChanged;

		public static void StartCopy(TopicNode source)
		{
			// Once copying is kept active, any further StartCopy ends it.
			if (isInStart == false && copySource != null)
			{
				EndCopy();
				return;
			}

			if (copySource == source)
			{
				var time = DateTime.Now - mouseDownTime;
				if (time.TotalMilliseconds > SystemInformation.DoubleClickTime)
					EndCopy();
				else
					isInStart = false;

				return;
			}

			mouseDownTime = DateTime.Now;
			copySource = source;

			isInStart = true;

			// Removing the handler before adding it leaves a single hook subscription when a new
			// source replaces the old one.
			Utils.Win32.GlobalHook.HookManager.KeyUp -= HookManagerKeyUp;
			Utils.Win32.GlobalHook.HookManager.KeyUp += HookManagerKeyUp;
			CopyStatusChanged.RaiseEvent(typeof(FormatPainter), EventArgs.Empty);
		}

		static void HookManagerKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				EndCopy();
		}

		public static void EndCopy()
		{
			System.Windows.Application.Current.MainWindow.Cursor = null;
			copySource = null;

			Utils.Win32.GlobalHook.HookManager.KeyUp -= HookManagerKeyUp;
			CopyStatusChanged.RaiseEvent(typeof(FormatPainter), EventArgs.Empty);
		}

		public static bool IsInCopy
		{
			get
			{
				return copySource != null;
			}
		}

		internal static void ApplyCopiedStyle(TopicNode destination)
		{
			var destinationStyle = destination.View.TopicNodeStyle;
			// Requires an active copy, because copySource must be set.
			var sourceStyle = copySource.View.TopicNodeStyle;

			destinationStyle.CopyFrom(sourceStyle);
			if (isInStart)
				EndCopy();
		}
	}
}
