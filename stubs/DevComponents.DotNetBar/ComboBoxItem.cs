// Stand-in for DevComponents DotNetBar (not served by any registry): a combo box item; its list
// and selection are those of the ComboBoxEx control that shows it.
using System.Windows.Forms;
using DevComponents.DotNetBar.Controls;

namespace DevComponents.DotNetBar
{
	public class ComboBoxItem : BaseItem
	{
		public ComboBoxItem()
		{
			ComboBoxEx = new ComboBoxEx();
		}

		public ComboBoxEx ComboBoxEx { get; private set; }

		public ComboBox.ObjectCollection Items
		{
			get { return ComboBoxEx.Items; }
		}

		public object SelectedItem
		{
			get { return ComboBoxEx.SelectedItem; }
			set { ComboBoxEx.SelectedItem = value; }
		}

		public int SelectedIndex
		{
			get { return ComboBoxEx.SelectedIndex; }
			set { ComboBoxEx.SelectedIndex = value; }
		}

		public int ComboWidth
		{
			get { return ComboBoxEx.Width; }
			set { ComboBoxEx.Width = value; }
		}

		public int ItemHeight
		{
			get { return ComboBoxEx.ItemHeight; }
			set { ComboBoxEx.ItemHeight = value; }
		}

		/// <summary>The list shows its entries, not the item's caption.</summary>
		protected override string ShownText
		{
			get { return ComboBoxEx.Text; }
		}

		protected override Control CreateControl()
		{
			return ComboBoxEx;
		}
	}
}
