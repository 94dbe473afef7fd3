/*
 * Warns when the active mind map's drawn content no longer fits its canvas and lets the user pick
 * a new canvas size. CheckTreeSize compares the bounding rectangle of all graphics with the view's
 * scroll area and opens the dialog through ShowResizePanel. That method prefills paired track bars
 * and text boxes with RecommendedCanvasSize. Editing either control syncs its partner and applies
 * the size at once through CanvasSize. A weak-reference list records documents whose owner asked
 * not to be warned again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PowerGui.Utils;
using MineTro.Datas;
using GNUstep.Foundation;

namespace MineTro.GUI
{
	public class ResizeCanvasNetController : Form
	{
		private IContainer components;
		private GroupBox groupBox1;
		private Label sizeSuggested;
		private Label sizeCurrent;
		private Label label2;
		private Label label1;
		private Label label4;
		private Label label3;
		private BoundedTextBox textWidth;
		private PowerGui.Controls.ThinTrackBar trackHeight;
		private BoundedTextBox textHeight;
		private PowerGui.Controls.ThinTrackBar trackWidth;
		private CheckBox checkNoMoreWarning;
		private Button button1;
		private Button button2;

		/// <summary>
		/// Set while code writes to the paired controls, so the ValueChanged handlers skip instead
		/// of bouncing values back and forth.
		/// </summary>
		private bool doNotUpdate = false;

		public ResizeCanvasNetController()
		{
			this.InitializeComponent();
			
		}
		
		private void InitializeComponent()
		{
			this.groupBox1 = new GroupBox();
			
			this.textWidth = new BoundedTextBox();
			this.label4 = new Label();
			this.label3 = new Label();
			this.sizeSuggested = new Label();
			this.sizeCurrent = new Label();
			this.label2 = new Label();
			this.label1 = new Label();
			this.trackWidth = new PowerGui.Controls.ThinTrackBar();
			this.trackHeight = new PowerGui.Controls.ThinTrackBar();
			this.textHeight = new BoundedTextBox();
			this.checkNoMoreWarning = new CheckBox();
			this.button1 = new Button();
			this.button2 = new Button();
			
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			
			this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox1.Controls.Add(this.trackHeight);
			this.groupBox1.Controls.Add(this.textHeight);
			this.groupBox1.Controls.Add(this.trackWidth);
			this.groupBox1.Controls.Add(this.textWidth);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.sizeSuggested);
			this.groupBox1.Controls.Add(this.sizeCurrent);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(300, 113);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Your Mind Map is bigger than the canvas size.";
			
			// this.textWidth
			this.textWidth.AcceptNull = false;
			this.textWidth.Location = new Point(236, 57);
			this.textWidth.Maximum = 16000;
			this.textWidth.Minimum = 4000;
			this.textWidth.Name = "textWidth";
			this.textWidth.Precision = 0;
			this.textWidth.Size = new Size(54, 20);
			this.textWidth.TabIndex = 6;
			this.textWidth.Text = "4000";
			this.textWidth.TextAlign = HorizontalAlignment.Right;
			this.textWidth.Value = 4000;
			this.textWidth.ValueChanged += this.HWidthChanged;
			
			// this.label4
			this.label4.AutoSize = true;
			this.label4.Location = new Point(51, 86);
			this.label4.Name = "label4";
			this.label4.Size = new Size(41, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Height:";
			
			// this.label3
			this.label3.AutoSize = true;
			this.label3.Location = new Point(54, 60);
			this.label3.Name = "label3";
			this.label3.Size = new Size(38, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Width:";
			
			// this.sizeSuggested
			this.sizeSuggested.AutoSize = true;
			this.sizeSuggested.Location = new Point(98, 37);
			this.sizeSuggested.Name = "sizeSuggested";
			this.sizeSuggested.Size = new Size(19, 13);
			this.sizeSuggested.TabIndex = 3;
			this.sizeSuggested.Text = "----";
			
			// this.sizeCurrent
			this.sizeCurrent.AutoSize = true;
			this.sizeCurrent.Location = new Point(98, 20);
			this.sizeCurrent.Name = "sizeCurrent";
			this.sizeCurrent.Size = new Size(19, 13);
			this.sizeCurrent.TabIndex = 2;
			this.sizeCurrent.Text = "----";
			
			// this.label2
			this.label2.AutoSize = true;
			this.label2.Location = new Point(10, 37);
			this.label2.Name = "label2";
			this.label2.Size = new Size(82, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Suggested size:";
			
			// this.label1
			this.label1.AutoSize = true;
			this.label1.Location = new Point(27, 20);
			this.label1.Name = "label1";
			this.label1.Size = new Size(65, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Current size:";
			
			// this.trackWidth
			this.trackWidth.Location = new Point(98, 55);
			this.trackWidth.Maximum = 16000;
			this.trackWidth.Minimum = 4000;
			this.trackWidth.Name = "trackWidth";
			this.trackWidth.Size = new Size(132, 22);
			this.trackWidth.TabIndex = 7;
			this.trackWidth.Value = 4000;
			this.trackWidth.ValueChanged += this.HWidthChanged;
			
			// this.trackHeight
			this.trackHeight.Location = new Point(98, 83);
			this.trackHeight.Maximum = 8000;
			this.trackHeight.Minimum = 2000;
			this.trackHeight.Name = "trackHeight";
			this.trackHeight.Size = new Size(132, 22);
			this.trackHeight.TabIndex = 9;
			this.trackHeight.Value = 2000;
			this.trackHeight.ValueChanged += this.HHeightChanged;
			
			// textHeight
			this.textHeight.AcceptNull = false;
			this.textHeight.Location = new Point(236, 83);
			this.textHeight.Maximum = 8000;
			this.textHeight.Minimum = 2000;
			this.textHeight.Name = "textHeight";
			this.textHeight.Precision = 0;
			this.textHeight.Size = new Size(54, 20);
			this.textHeight.TabIndex = 8;
			this.textHeight.Text = "2000";
			this.textHeight.TextAlign = HorizontalAlignment.Right;
			this.textHeight.Value = 2000;
			this.textHeight.ValueChanged += this.HHeightChanged;
			
			// this.checkNoMoreWarning
			this.checkNoMoreWarning.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.checkNoMoreWarning.AutoSize = true;
			this.checkNoMoreWarning.Location = new Point(189, 131);
			this.checkNoMoreWarning.Name = "checkNoMoreWarning";
			this.checkNoMoreWarning.Size = new Size(123, 17);
			this.checkNoMoreWarning.TabIndex = 1;
			this.checkNoMoreWarning.Text = "Don\'t warn me again";
			this.checkNoMoreWarning.UseVisualStyleBackColor = true;
			this.checkNoMoreWarning.CheckedChanged += this.HNoWarnChanged;
			
			// this.button1
			this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button1.Location = new Point(219, 155);
			this.button1.Name = "button1";
			this.button1.Size = new Size(93, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Resize Canvas";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += this.HResize;
			
			// this.button2
			this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button2.Location = new Point(138, 155);
			this.button2.Name = "button2";
			this.button2.Size = new Size(75, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += this.HCancelResize;
			
			// ResizeCanvasController
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(324, 190);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.checkNoMoreWarning);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "ResizeCanvasController";
			this.ShowInTaskbar = false;
			this.Text = "Mind Map Too Big";
			
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Weak references, so this list does not keep closed documents alive; dead entries are
		/// pruned whenever the list is scanned.
		/// </summary>
		List<PowerGui.Utils.WeakReference<NMMapsDoc>> dontWarn = new List<PowerGui.Utils.WeakReference<NMMapsDoc>>();
		/// <summary>
		/// User, MDI-parent and owner closes are cancelled and only hide the form, so the shared
		/// instance is reused; other close reasons let the form close.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			e.Cancel = false;
			switch (e.CloseReason) {
				case CloseReason.MdiFormClosing:
				case CloseReason.UserClosing:
				case CloseReason.FormOwnerClosing:
					break;
				default:
					return;
			}
			e.Cancel = true;
			Visible = false;
		}

		private static ResizeCanvasNetController shared;
		/// <summary>
		/// Created lazily on first access and then returned on every later call.
		/// </summary>
		public static ResizeCanvasNetController Shared {
			get {
				if (shared == null)
					shared = new ResizeCanvasNetController();
				return shared;
			}
		}
		
		/// <summary>
		/// Returns false when there is no active document or it is in the list. The scan runs
		/// backwards so RemoveAt does not skip entries.
		/// </summary>
		public bool Warn()
		{
			NMMapsDoc mapsdoc = NovaView.ActiveView?.Document?.Document();
			if (mapsdoc == null) return false;
			for (int i = dontWarn.Count; i-- > 0;) {
				PowerGui.Utils.WeakReference<NMMapsDoc> w = dontWarn[i];
				NMMapsDoc d = w.TypedTarget;
				if (d == null)
					dontWarn.RemoveAt(i);
				if (d == mapsdoc)
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Adds the document only if no live entry already points to it, pruning dead entries on
		/// the way.
		/// </summary>
		public void DontWarn(NMMapsDoc doc)
		{
			if (doc == null) return;
			for (int i = dontWarn.Count; i-- > 0;) {
				PowerGui.Utils.WeakReference<NMMapsDoc> w = dontWarn[i];
				NMMapsDoc d = w.TypedTarget;
				if (d == null)
					dontWarn.RemoveAt(i);
				if (d == doc)
					return;
			}
			dontWarn.Add(new PowerGui.Utils.WeakReference<NMMapsDoc>(doc));
		}
		
		/// <summary>
		/// Reads the active view's AutoScrollMinSize, or an empty size when there is no view.
		/// Writes are ignored when either dimension is zero or negative.
		/// </summary>
		public Size CanvasSize {
			get {
				if (NovaView.ActiveView == null) return new Size();
				return NovaView.ActiveView.AutoScrollMinSize;
			}
			set {
				if (value.Width <= 0 || value.Height <= 0) return;
				
				NMMap map = NovaView.ActiveView?.Document;
				if (map == null) return;
				NovaView view = NovaView.ActiveView;
				Size oldSize = view.AutoScrollMinSize;
				Rectangle box = Rectangle.Ceiling(map.GetBoundingDrawingRectForAllGraphics());
				Size delta = value - oldSize;
				delta.Width /= 2;
				delta.Height /= 2;
				if (delta.Width == 0) delta.Width = (oldSize.Width - box.Width)/2 - box.X;
				if (delta.Height == 0) delta.Height = (oldSize.Height - box.Height)/2 - box.Y;
				var center = view.GetCenter();
				center += delta;
				NSSize nsize = new NSSize((float)value.Width, (float)value.Height);
				map.PublicSetCanvasSize(nsize);
			}
		}
		
		/// <summary>
		/// Grows the canvas on each overflowing side by twice the overflow, then adds 200 wide or
		/// 100 high as margin. Example: canvas 4000 wide, content X=-100, Right=4100:
		/// 4000+200=4200, Right fits, plus 200 gives 4400.
		/// </summary>
		public Size RecommendedCanvasSize {
			get {
				NovaView view = NovaView.ActiveView;
				NMMap map = view?.Document;
				if (map == null) return new Size();
				Rectangle box = Rectangle.Ceiling(map.GetBoundingDrawingRectForAllGraphics());
				Size size = CanvasSize;
				Size result = size;
				if (box.X < 0) result.Width += box.X*-2;
				if (box.Right > result.Width) result.Width += (box.Right - result.Width)*2;
				if (box.Y < 0) result.Height += box.Y*-2;
				if (box.Bottom > result.Height) result.Height += (box.Bottom - result.Height)*2;
				if (result.Width > size.Width) result.Width += 200;
				if (result.Height > size.Height) result.Height += 100;
				return result;
			}
		}
		
		public void CheckTreeSize()
		{
			Hide();
			// Does topic tree containes all of our MindMap
			NovaView view = NovaView.ActiveView;
			NMMap map = view?.Document; map?.Document();
			if (map == null) return;
			// The canvas rectangle starts at the origin, so content at negative coordinates also
			// counts as not fitting.
			Rectangle boxSize = new Rectangle(new Point(), view.AutoScrollMinSize);
			Rectangle box = Rectangle.Ceiling(map.GetBoundingDrawingRectForAllGraphics());
			// Ask and Set Resize
			if (!boxSize.Contains(box)) {
				ShowResizePanel();
			}
		}
		
		public void ShowResizePanel()
		{
			NMMap map = NovaView.ActiveView?.Document;
			if (map == null) return;
			Size size = CanvasSize;
			Size recommendedSize = RecommendedCanvasSize;
			sizeCurrent.Text = string.Format("{0} x {1}", size.Width, size.Height);
			sizeSuggested.Text = string.Format("{0} x {1}", recommendedSize.Width, recommendedSize.Height);
			// Filling the controls would otherwise trigger the handlers and resize the canvas
			// before the user chooses.
			doNotUpdate = true;
			try {
				trackWidth.Value = recommendedSize.Width;
				textWidth.Value = recommendedSize.Width;
				trackHeight.Value = recommendedSize.Height;
				textHeight.Value = recommendedSize.Height;
				checkNoMoreWarning.Checked = false;
			}
			finally {
				doNotUpdate = false;
			}
			ShowDialog();
		}
		
		/// <summary>
		/// Mirrors whichever control changed into its partner, then applies both track values as
		/// the canvas size.
		/// </summary>
		void HWidthChanged(object sender, EventArgs e)
		{
			if (doNotUpdate) return;
			doNotUpdate = true;
			try {
				if (sender == trackWidth) {
					textWidth.Value = trackWidth.Value;
				}
				else {
					// An empty text box is refilled from the track bar instead of being copied
					// across.
					if (textWidth.Value != null)
						trackWidth.Value = (int) textWidth.Value;
					else
						textWidth.Value = trackWidth.Value;
				}
			}
			finally {
				doNotUpdate = false;
			}
			CanvasSize = new Size(trackWidth.Value, trackHeight.Value);
		}
		
		/// <summary>
		/// Same as HWidthChanged, for the height pair.
		/// </summary>
		void HHeightChanged(object sender, EventArgs e)
		{
			if (doNotUpdate) return;
			doNotUpdate = true;
			try {
				if (sender == trackHeight) {
					textHeight.Value = trackHeight.Value;
				}
				else {
					if (textHeight.Value != null)
						trackHeight.Value = (int) textHeight.Value;
					else
						textHeight.Value = trackHeight.Value;
				}
			}
			finally {
				doNotUpdate = false;
			}
			CanvasSize = new Size(trackWidth.Value, trackHeight.Value);
		}
		
		void HNoWarnChanged(object sender, EventArgs e)
		{
		}
		
		void HCancelResize(object sender, EventArgs e)
		{
			Hide();
		}
		
		/// <summary>
		/// Records the "don't warn" choice before applying the chosen size.
		/// </summary>
		void HResize(object sender, EventArgs e)
		{
			// Resizing
			Hide();
			NMMap map = NovaView.ActiveView?.Document;
			if (map == null) return;
			if (checkNoMoreWarning.Checked)
				DontWarn(map.Document());
			CanvasSize = new Size(trackWidth.Value, trackHeight.Value);
		}
	}
}
