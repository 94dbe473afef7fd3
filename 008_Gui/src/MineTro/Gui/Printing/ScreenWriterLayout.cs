/*
 * Links six checkboxes to the script print options: Set copies a PrintDictionary into the boxes,
 * Get writes the boxes back into one, and GetOptions builds an SWPrintElement.SWOption from the
 * same boxes. Every box change raises SettingsChanged, and the map-text box also enables or
 * disables the panel holding the branch-note, attached-text and no-script boxes, whose values are
 * still read while greyed.
 */
using System;
using System.Windows.Forms;

using MineTro.Data;

namespace MineTro.GUI.Printing
{
	public partial class ScreenWriterLayout : UserControl
	{
		public ScreenWriterLayout()
		{
			InitializeComponent();
			// CheckedChanged fires only on a change, so the panel's enabled state is synced to the
			// initial value by a direct call.
			HIncludeMindMapTextChanged(null, null);
			// handlers
			checkIncludeMindMap.CheckedChanged += delegate { OnSettingsChanged(); };
			checkIncBranchNote.CheckedChanged += delegate { OnSettingsChanged(); };
			checkIncAttachedTextGr.CheckedChanged += delegate { OnSettingsChanged(); };
			checkIncBranchWithoutScr.CheckedChanged += delegate { OnSettingsChanged(); };
			checkIncludeHiddenBr.CheckedChanged += delegate { OnSettingsChanged(); };
			checkIncAllScr.CheckedChanged += delegate { OnSettingsChanged(); };
		}

		private void OnSettingsChanged()
		{
			if (SettingsChanged != null)
				SettingsChanged(this, EventArgs.Empty);
		}

		public event EventHandler SettingsChanged;

		public SWPrintElement.SWOption GetOptions()
		{
			var opt = new SWPrintElement.SWOption();
			opt.includeMindMapText = checkIncludeMindMap.Checked;
			opt.includeBranchLongText = checkIncBranchNote.Checked;
			opt.includeAttachTextGraphics = checkIncAttachedTextGr.Checked;
			opt.includeBranchWithoutScript = checkIncBranchWithoutScr.Checked;
			opt.includeHiddenBranches = checkIncludeHiddenBr.Checked;
			opt.allScriptEvenIfDisabled = checkIncAllScr.Checked;
			return opt;
		}

		private void HIncludeMindMapTextChanged(object sender, EventArgs e)
		{
			pMindMapSettings.Enabled = checkIncludeMindMap.Checked;
		}

		/// <summary>
		/// Each box whose value differs raises SettingsChanged, so one call can fire it up to six
		/// times, and setting checkIncludeMindMap also greys or re-enables the sub-panel.
		/// </summary>
		public void Set(PrintDictionary pd)
		{
			checkIncludeMindMap.Checked = pd.SWIncludeMapText;
			checkIncBranchNote.Checked = pd.SWIncludeNotesText;
			checkIncAttachedTextGr.Checked = pd.SWIncludesAttachedText;
			checkIncBranchWithoutScr.Checked = pd.SWIncludeBranchWithoutScript;
			checkIncludeHiddenBr.Checked = pd.SWIncludeHiddenBranches;
			checkIncAllScr.Checked = pd.SWAllScript;
		}

		public void Get(PrintDictionary pd)
		{
			pd.SWIncludeMapText = checkIncludeMindMap.Checked;
			pd.SWIncludeNotesText = checkIncBranchNote.Checked;
			pd.SWIncludesAttachedText = checkIncAttachedTextGr.Checked;
			pd.SWIncludeBranchWithoutScript = checkIncBranchWithoutScr.Checked;
			pd.SWIncludeHiddenBranches = checkIncludeHiddenBr.Checked;
			pd.SWAllScript = checkIncAllScr.Checked;
		}
	}
}
