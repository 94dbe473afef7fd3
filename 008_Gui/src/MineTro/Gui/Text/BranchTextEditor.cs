/*
 * Edits a map branch's text inside a NovaView, with a rapid-fire mode: the first Enter inserts a
 * green zap graphic at the caret, and each later Enter turns the text between the caret and the
 * zap into a new child of TargetBranch. While the zap is present, Document exposes only the text
 * before it. A saved original document is kept in step from OnDocumentContentChanged and is put
 * back once the zap is gone. StopEditing, or turning RapidFire off, strips every zap. All drawing
 * and hit-testing is inset by a pixel ContentPadding and a point-based TextPadding.
 */
using System;
using System.Collections.Generic;
using MineTro.Utils;

namespace MineTro.GUI.Text
{
	using NRichEdit;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using MineTro.Data;
	using PowerGui.Text;
	using System.Drawing.Text;
	using System.Windows.Forms;
	using Document = PowerGui.Text.Document;
	
	public class BranchTextEditor : TextViewEx
	{
		private NovaView parentView;
		public BranchTextEditor(NovaView view)
		{
			this.parentView = view;
			// The view is stored before the null check, but the constructor throws before any
			// other setup uses it.
			if (this.parentView == null)
			{
				throw new ArgumentNullException("view");
			}
			
			PageUnit = NMRuntime.PageUnit;
			// Going through the property setter also invalidates the control and raises the
			// line-width and text-padding notifications.
			ContentPadding = 1;
			IsWheelZoom = false;
			
			// Ctrl+Shift+T asks the owning view to paste in text mode.
			this.Shortcut.Add(Keys.Control | Keys.Shift | Keys.T,
			                  new MethodInvoker(
			                  	() =>
			                  	{view.Paste(NovaView.PasteMode.Text);}));

		    this.Move += new EventHandler(BranchTextEditor_Move);			
		}

		void BranchTextEditor_Move(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// The zap is found later by reference to this one instance, so it must never be replaced.
		/// </summary>
		private ImageGraphic _zap = new ImageGraphic(new Bitmap(BaseImage.zapGreen, new Size(16,16)));
		
		private NMMapBranch _targetBranch;
		private Document _originalDocument;
		
		/// <summary>
		/// Rapid fire reads this branch's Level and adds children to it, so it needs a value before
		/// Enter is pressed in rapid-fire mode.
		/// </summary>
		public NMMapBranch TargetBranch
		{
			get {
				return _targetBranch;
			}
			set {
				if (_targetBranch != value) {
					_targetBranch = value;
				}
			}
		}
		
		private bool _allowRapidfire;
		
		protected override bool IsInputKey(Keys keyData)
		{
			return base.IsInputKey(keyData);
		}
		
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{	
			if (AllowRapidFire && RapidFire) {
				if (keyData == Keys.Enter || keyData == Keys.Return) {				
					int index = GetIndexOfRapidFireIndicator();					
					// This is the first Enter. The current document is saved, and the editor
					// switches to a copy of it with the zap at the caret. The saved original is
					// then cut at the caret, so it holds only the text before the zap.
					if (index == -1) {
						this._originalDocument = this.Document;
						
						int anchor = SelectionAnchor.Offset;
						this.Document = this.Document.Subdocument(0);
						this.Select(anchor, 0);
						this.ReplaceSelection(_zap);
						_originalDocument.Replace(anchor, _originalDocument.Length - anchor, "");
						
						Font firstFont = NMPreferences.Instance.FirstLevelFont;
						Font secondFont = NMPreferences.Instance.BranchFont;
						
						// Level 0 uses the first-level font and level 1 the branch font. Deeper
						// levels keep the current font.
						int level = _targetBranch.Level;
						if (level == 0) {							
							Font = firstFont;
						} else 
						if (level == 1) {
							Font = secondFont;
						}
					} else {
						// Enter with the caret right beside the zap, on either side, ends editing
						// instead of creating an empty branch.
						if (Math.Abs(index - SelectionEnd) <= 1) {
							StopEditing();
							return true;
						}
						ProcessZap();
					}
					// The key is always consumed in rapid-fire mode, so Enter never inserts a line
					// break.
					return true;
				}
			}
			
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			return base.ProcessDialogKey(keyData);
		}
		
		private void ProcessZap() {
			int index = GetIndexOfRapidFireIndicator();
			if (index != -1) {
				
				
				// The span runs between the caret and the zap, excluding the zap itself. With the
				// zap at 10 and the caret at 4, a=4 and s=6. With the zap at 3 and the caret at 9,
				// a=4 and s=5.
				int c = index;
				int curP = SelectionEnd;
				int a;
				int s;
				if (c >= curP) {
					a = curP;
					s = c-a;
				} else {
					a = c + 1;
					s = curP - a;
				}
				
				// A zero-length span creates no branch, and the Remove call below then removes
				// nothing.
				if (s > 0) {
					NMMapBranch node = _targetBranch.AddChildOfType(_targetBranch.Map.Document.GraphicClassIdentifier);
					// The slice is taken from the base document, which still contains the zap,
					// using offsets measured in it.
					node.EnclosedTextArea.Text.SetText(base.Document.Subdocument(a, s));
				}
				
				base.Document.Remove(a, s);
			}
		}
		
		public void StopEditing() {
			// Any pending text is turned into a branch before the zaps are removed, because
			// ProcessZap needs the zap to locate the span.
			if (RapidFire) {
				ProcessZap();
				RemoveAllZaps();
			}
			if (this.EditingStopped != null) {
				EditingStopped(this, EventArgs.Empty);
			}
		}
		
		public event EventHandler EditingStopped;
		
		public SizeF GetPreferredSize() {
			return DocumentUI.DocumentPreferredSize;
		}
		
		
		
		protected override void OnDocumentContentChanged(DocumentEventArgs e)
		{
			// When the zap has disappeared, the edited text is copied back into the saved
			// original, which becomes the document again. The caret offset is kept.
			if (GetIndexOfRapidFireIndicator() == -1 && _originalDocument != null) {
				_originalDocument.Replace(0, _originalDocument.Length, Document);
				int anchor = SelectionAnchor.Offset;
				Document = _originalDocument;
				Select(anchor, 0);
				_originalDocument = null;
				return;
			} 
			
			// While the zap is present, the visible text is copied and mirrored into the saved
			// original. The base notification is raised only when Document differs from the
			// previous copy.
			if (_previousSubDocument != Document) {
				this._previousSubDocument = Document.Subdocument(0);
				
				if (_originalDocument != null) {
					_originalDocument.Replace(0,_originalDocument.Length, this._previousSubDocument);
				}				
				base.OnDocumentContentChanged(e);
			}
		}
		
		private Document _previousSubDocument;
		
		/// <summary>
		/// With a zap present, this returns only the text before it, so callers never see the zap
		/// or anything after it.
		/// </summary>
		public override Document Document {
			get {
				int index = GetIndexOfRapidFireIndicator();
				
				if (index != -1) {
					return base.Document.Subdocument(0, index);
				}
				return base.Document;
			}
			set {
				base.Document = value;
			}
		}
		
		private void RemoveAllZaps() {
			// The index is looked up again after each removal, since removing one character shifts
			// later offsets.
			for (int index = GetIndexOfRapidFireIndicator(); index != -1;  index = GetIndexOfRapidFireIndicator()) {
				base.Document.Remove(index, 1);
			}
		}
		
		private int GetIndexOfRapidFireIndicator() {
			// Only the first graphic that is the shared zap instance counts. -1 means there is no
			// zap.
			foreach (var inner in base.Document.Graphics) {
				if (inner.Value == _zap) {
					return inner.Location;
				}
			}
			
			return -1;
		}
		
		public bool IsRapidFiring {
			get {
				return GetIndexOfRapidFireIndicator() > -1;
			}
		}
		
		public bool AllowRapidFire {
			get {
				return _allowRapidfire;
			}
			set {
				if (_allowRapidfire != value) {
					_allowRapidfire = value;
				}
			}
		}

		protected override void OnRapidFireChanged(GenericEventArgs<bool> e)
		{
			// Turning rapid fire off removes the zap before base handlers run.
			if (RapidFire == false) {
				RemoveAllZaps();
			}
			
			base.OnRapidFireChanged(e);
		}
		
		public override Size GetPreferredSize(Size proposedSize)
		{
			// The padding is added on both sides of each axis: 100x20 with ContentPadding 1 gives
			// 102x22.
			Size preferred = base.GetPreferredSize(proposedSize);
			preferred.Width += 2*ContentPadding;
			preferred.Height += 2*ContentPadding;
			return preferred;
		}
		
		public override float LineWidth {
			get {
				// The usable width is the display width minus padding on both sides, converted to
				// page units.
				Size pixelUnit = new Size(DisplayRectangle.Width - 2 * ContentPadding, 1);
				SizeF pageUnit = ToClient(pixelUnit);
				return pageUnit.Width;
			}
			set {
				// The non-client border is measured here and added back. A value of 200 px with a
				// 2 px border and ContentPadding 1 gives Width 204.
				int padding = Width - DisplayRectangle.Width;
				int w = base.ToControl(new SizeF(value, 1f)).Width;
				Width = w + padding + 2*ContentPadding;
			}
		}

		private float textPadding = 3;
		
		/// <summary>
		/// Gets or sets the text padding (Texting indenting)
		/// </summary>
		/// <value>The text padding (Texting indenting).</value>
		public virtual float TextPadding {
			get {return textPadding;}
			set {
				if (textPadding == value)
					return;
				textPadding = value;
				Invalidate();
				OnLineWidthChanged();
				OnTextPaddingChanged();
			}
		}
		
		/// <summary>
		/// Gets the text padding (Texting indenting) in page unit
		/// </summary>
		/// <value>The text padding (Texting indenting) in page unit.</value>
		public float TextPaddingInPageUnit {
			// TextPadding is held in points. For other page units it is converted to screen pixels
			// first, then to the page unit. For example, 3 points at 96 dpi is 4 px.
			get {
				if (this.PageUnit == GraphicsUnit.Point)
					return this.TextPadding;
				else {
					float px = PowerGui.Utils.DpiConverter.ToPixel(
						GraphicsUnit.Point, PowerGui.Utils.DpiConverter.ScreenDPI.Width, false, TextPadding);
					return PowerGui.Utils.DpiConverter.ToUnit(
						this.PageUnit , PowerGui.Utils.DpiConverter.ScreenDPI.Width, false, px);
				}
			}
		}

		private int contentPadding;

		/// <summary>
		/// Gets or sets the content padding in pixel (Must not be a negative integer)		
		/// </summary>
		/// <value>The content padding in pixel.</value>
		public virtual int ContentPadding {
			get {return contentPadding;}
			set {
				if (contentPadding == value)
					return;
				contentPadding = value;
				Invalidate();
				OnLineWidthChanged();
				OnTextPaddingChanged();
			}
		}
		
		/// <summary>
		/// Raised when TextPadding property changed
		/// </summary>
		public event EventHandler TextPaddingChanged;
		protected virtual void OnTextPaddingChanged() {
			if (TextPaddingChanged != null)
				TextPaddingChanged(this, EventArgs.Empty);
		}
		
		#region Point transform
		/// <summary>
		/// Converts a point from pixel device units to page unit coordinates.
		/// </summary>
		/// <param name="point">The point to convert.</param>
		/// <returns></returns>
		public override PointF ToClient(Point point) {
			// Content padding is removed in pixels before the base conversion, and text padding in
			// page units after it. ToControlF does the reverse in mirrored order.
			point.X -= ContentPadding;
			point.Y -= ContentPadding;
			PointF p = base.ToClient(point);
			p.X -= this.TextPaddingInPageUnit;
			return p;
		}
		
		/// <summary>
		/// Converts a rectangle from pixel device units to page unit coordinates.
		/// </summary>
		/// <param name="rect">The rectangle to convert.</param>
		/// <returns></returns>
		public override RectangleF ToClient(Rectangle rect) {
			rect.X -= ContentPadding;
			rect.Y -= ContentPadding;
			RectangleF r = base.ToClient(rect);
			r.X -= this.TextPaddingInPageUnit;
			return r;
		}
		
		/// <summary>
		/// Converts a point from page unit coordinates to pixel device units.
		/// </summary>
		/// <param name="point">The point to convert.</param>
		/// <returns></returns>
		public override PointF ToControlF(PointF point) {
			point.X += this.TextPaddingInPageUnit;
			PointF p = base.ToControlF(point);
			p.X += ContentPadding;
			p.Y += ContentPadding;
			return p;
		}
		
		/// <summary>
		/// Converts a rectangle from page unit coordinates to pixel device units.
		/// </summary>
		/// <param name="rect">The rectangle to convert.</param>
		/// <returns></returns>
		public override RectangleF ToControlF(RectangleF rect) {
			rect.X += this.TextPaddingInPageUnit;
			RectangleF r = base.ToControlF(rect);
			r.X += ContentPadding;
			r.Y += ContentPadding;
			return r;
		}
		
		/// <summary>
		/// Creates a Matrix representing the transform of client coordinate between client and device.
		/// </summary>
		/// <returns></returns>
		public override System.Drawing.Drawing2D.Matrix ClientTransform() {
			// The content-padding shift is appended, so it acts last in device pixels. The
			// text-padding shift is prepended, so it acts first in page units, matching
			// ToControlF.
			Matrix padM = new Matrix(1, 0, 0, 1, ContentPadding, ContentPadding);
			Matrix textPadM = new Matrix(1, 0, 0, 1, TextPaddingInPageUnit, 0);
			
			Matrix m = base.ClientTransform();
			m.Multiply(padM, System.Drawing.Drawing2D.MatrixOrder.Append);
			m.Multiply(textPadM, System.Drawing.Drawing2D.MatrixOrder.Prepend);
			padM.Dispose();
			textPadM.Dispose();
			
			return m;
		}
		#endregion
	}
}
