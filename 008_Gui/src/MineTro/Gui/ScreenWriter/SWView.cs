using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Utils;
using PowerGui.Text;

namespace MineTro.GUI.ScreenWriter
{
	/// <summary>
	/// A text view that writes a screenplay: each line is an element (scene, action, character,
	/// dialogue...) laid out by SWDocUI. In screenwriting mode Tab turns the line into the next
	/// element, Enter starts a line of the element that follows, Ctrl+1..9 pick an element, and
	/// scene headings and character names are completed from the script and the preferences.
	/// </summary>
	public class SWView : TextView
	{
		private readonly SWDocUI docUI = new SWDocUI();
		private AutoCompleteForm autoComplete;
		private SWStyle lastStyle;
		private bool completing;

		public SWView()
		{
			DocumentUI = docUI;
			Document = SWUtility.CreateNewSWScript();
			lastStyle = SelectionStyle;
		}

		public NMMap DocumentMap
		{
			get { return docUI.DocumentMap; }
			set
			{
				docUI.DocumentMap = value;
				Invalidate();
			}
		}

		public bool ScreenWritingMode { get; set; }

		public event EventHandler<GenericEventArgs<SWStyle>> SelectionStyleChanged;

		/// <summary>
		/// The element of the caret's line; setting it turns every selected line into it.
		/// </summary>
		public SWStyle SelectionStyle
		{
			get { return Document == null ? SWStyle.General : SWUtility.GetStyle(Document, CaretLine); }
			set
			{
				if (Document == null || (value == SelectionStyle && SelectionLength == 0))
					return;
				Edit(delegate { Document.ApplyLineStyles(SelectionStart, SelectionLength, SWUtility.CreateSWStyleDict(value)); });
				CheckStyle();
			}
		}

		private int CaretLine
		{
			get { return Document.Text.GetLineIndex(CaretOffset); }
		}

		private string CaretLineText
		{
			get
			{
				Fragment line = Document.Text.GetLine(CaretLine);
				return line.ToString().TrimEnd('\n');
			}
		}

		/// <summary>
		/// The names of the elements that Tab and Enter would give the caret's line.
		/// </summary>
		public void GetNextStylesName(out string tab, out string enter)
		{
			SWStyle style = SelectionStyle;
			bool empty = Document == null || CaretLineText.Trim().Length == 0;
			tab = SWUtility.GetHumanName(SWUtility.NextStyle(style, false, empty));
			enter = SWUtility.GetHumanName(SWUtility.NextStyle(style, true, empty));
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			base.OnSelectionChanged(e);
			CheckStyle();
		}

		private void CheckStyle()
		{
			if (Document == null || SelectionStyle == lastStyle)
				return;
			lastStyle = SelectionStyle;
			if (SelectionStyleChanged != null)
				SelectionStyleChanged(this, new GenericEventArgs<SWStyle>(lastStyle));
		}

		protected override void OnDocumentContentChanged(DocumentEventArgs e)
		{
			base.OnDocumentContentChanged(e);
			CheckStyle();
			if (ScreenWritingMode)
				UpdateAutoComplete();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (!ScreenWritingMode || Document == null)
			{
				base.OnKeyDown(e);
				return;
			}
			bool completing = autoComplete != null && autoComplete.Visible;
			if (completing)
			{
				switch (e.KeyCode)
				{
					case Keys.Up:
					case Keys.Down:
					case Keys.PageUp:
					case Keys.PageDown:
						autoComplete.MoveKey(e.KeyCode);
						e.Handled = true;
						return;
					case Keys.Escape:
						autoComplete.Hide();
						e.Handled = true;
						return;
					case Keys.Enter:
						if (autoComplete.SelectedItem != null)
						{
							Complete();
							e.Handled = true;
							return;
						}
						break;
				}
			}
			if (e.Modifiers == Keys.Control && e.KeyCode >= Keys.D1 && e.KeyCode <= Keys.D9)
			{
				SelectionStyle = (SWStyle)(e.KeyCode - Keys.D0);
				e.Handled = true;
				return;
			}
			if (e.Modifiers != Keys.None || (e.KeyCode != Keys.Tab && e.KeyCode != Keys.Enter))
			{
				base.OnKeyDown(e);
				return;
			}
			bool empty = CaretLineText.Trim().Length == 0;
			SWStyle next = SWUtility.NextStyle(SelectionStyle, e.KeyCode == Keys.Enter, empty);
			if (e.KeyCode == Keys.Tab)
				SelectionStyle = next;
			else
				Edit(delegate
				{
					ReplaceSelection("\n");
					SWUtility.SetStyle(Document, CaretOffset, next);
				});
			e.Handled = true;
		}

		/// <summary>
		/// Offers the completions of the caret's line while it is a scene heading or a character
		/// name and the caret stands at its end.
		/// </summary>
		private void UpdateAutoComplete()
		{
			string line = CaretLineText;
			int lineEnd = Document.Text.GetLineOffset(CaretLine) + line.Length;
			IList<string> items = null;
			if (!completing && SWDocUI.IsLineAutoComplete(SelectionStyle) && CaretOffset == lineEnd && line.Trim().Length > 0)
				items = Completions(SelectionStyle, line);
			if (items == null || items.Count == 0 || !IsHandleCreated)
			{
				if (autoComplete != null)
					autoComplete.Hide();
				return;
			}
			if (autoComplete == null)
			{
				autoComplete = new AutoCompleteForm();
				autoComplete.StringSelected += delegate { Complete(); };
			}
			autoComplete.Items = items;
			if (autoComplete.Suggest(line) == null)
				autoComplete.Hide();
			else
				autoComplete.ShowAt(this, ToControl(CaretBounds));
		}

		/// <summary>
		/// Scene headings: the prefixes and the headings used so far, then the times of day after
		/// " - "; character names: the names used so far, then the extensions after "(". Only
		/// those that go on from what the line holds.
		/// </summary>
		private List<string> Completions(SWStyle style, string line)
		{
			List<string> items = new List<string>();
			int dash = line.LastIndexOf(" - ");
			int paren = line.IndexOf('(');
			if (style == SWStyle.Scene && dash >= 0)
				foreach (string time in SWUtility.SceneTimes)
					items.Add(line.Substring(0, dash + 3) + time);
			else if (style == SWStyle.CharacterName && paren >= 0)
				foreach (string extension in SWUtility.CharacterExtensions)
					items.Add(line.Substring(0, paren).TrimEnd() + " " + extension);
			else
			{
				if (style == SWStyle.Scene)
					items.AddRange(SWUtility.ScenePrefixes);
				for (int i = 0; i < Document.LineCount; i++)
					if (i != CaretLine && SWUtility.GetStyle(Document, i) == style)
						items.Add(Document.Text.GetLine(i).ToString().TrimEnd('\n'));
			}
			string typed = line.Trim().ToUpper();
			return SWUtility.Simplify(items).FindAll(item => item.Length > typed.Length && item.ToUpper().StartsWith(typed));
		}

		/// <summary>
		/// Replaces the caret's line with the chosen completion.
		/// </summary>
		private void Complete()
		{
			string text = autoComplete.SelectedItem;
			autoComplete.Hide();
			if (text == null)
				return;
			int start = Document.Text.GetLineOffset(CaretLine);
			Select(start, CaretLineText.Length);
			completing = true;
			ReplaceSelection(text);
			completing = false;
			Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && autoComplete != null)
				autoComplete.Dispose();
			base.Dispose(disposing);
		}
	}
}
