// Stand-in for NRichEdit (not served by any registry): the rich text view that text is edited in: a
// PowerGui text view laid out by PowerGui's document UI, with its own shortcut keys, a font that
// styles the selection or what is typed next, images in the text and a rapid-fire switch for hosts
// that enter one line after another.
using System;
using System.Windows.Forms;
using MineTro.Utils;
using PowerGui.Text;

namespace NRichEdit
{
	public class TextViewEx : TextView
	{
		bool _rapidFire;
		Range _selection;

		public TextViewEx()
		{
			Shortcut = new ShortcutKeys();
			base.DocumentUI = new DocumentUI(new ThreadedGraphicSource());
			Document = new Document();
		}

		public ShortcutKeys Shortcut { get; private set; }

		protected new DocumentUI DocumentUI
		{
			get { return (DocumentUI)base.DocumentUI; }
		}

		/// <summary>The fixed end of the selection.</summary>
		public TextOffset SelectionAnchor
		{
			get { return new TextOffset(CaretOffset == SelectionStart ? SelectionStart + SelectionLength : SelectionStart); }
		}

		/// <summary>The moving end of the selection, where the caret stands.</summary>
		public int SelectionEnd
		{
			get { return CaretOffset; }
		}

		public event EventHandler<ChangedEventArgs<Range>> SelectionOffsetChanged;

		public event EventHandler<GenericEventArgs<bool>> RapidFireChanged;

		public bool RapidFire
		{
			get { return _rapidFire; }
			set
			{
				if (_rapidFire == value)
					return;
				_rapidFire = value;
				OnRapidFireChanged(new GenericEventArgs<bool>(value));
			}
		}

		protected virtual void OnRapidFireChanged(GenericEventArgs<bool> e)
		{
			if (RapidFireChanged != null)
				RapidFireChanged(this, e);
		}

		public void SelectAll()
		{
			Select(0, Document.Length);
		}

		/// <summary>Puts the image in place of the selection.</summary>
		public void ReplaceSelection(ImageGraphic graphic)
		{
			int at = SelectionStart;
			ReplaceSelection("\uFFFC");
			Document.SetGraphic(at, graphic);
		}

		/// <summary>Applies the line width to the layout after it changed.</summary>
		protected void OnLineWidthChanged()
		{
			DocumentUI.LineWidth = LineWidth;
			Invalidate();
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			base.OnSelectionChanged(e);
			Range old = _selection;
			_selection = new Range(SelectionAnchor.Offset, SelectionEnd);
			if (SelectionOffsetChanged != null)
				SelectionOffsetChanged(this, new ChangedEventArgs<Range>(old, _selection));
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (Document != null)
				Document.ApplyTextStyles(SelectionStart, SelectionLength, new TextStyle(Font).ToHashtable());
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			MethodInvoker action = Shortcut.Find(keyData);
			if (action != null)
			{
				action();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			bool undo = e.KeyData == (Keys.Control | Keys.Z), redo = e.KeyData == (Keys.Control | Keys.Y);
			if ((undo && Shortcut.KeyUndo != e.KeyData) || (redo && Shortcut.KeyRedo != e.KeyData))
				return;
			if (e.KeyData == Shortcut.KeyUndo && !undo)
				Undo();
			else if (e.KeyData == Shortcut.KeyRedo && !redo)
				Redo();
			else
				base.OnKeyDown(e);
		}
	}
}
