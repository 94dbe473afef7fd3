// Stand-in for DevComponents DotNetBar (not served by any registry): the items that an item or an
// item control holds; adding an item makes the owner its parent, and every change is announced so
// that the owner lays its items out again.
using System;
using System.Collections.ObjectModel;

namespace DevComponents.DotNetBar
{
	public class SubItemsCollection : Collection<BaseItem>
	{
		readonly BaseItem _owner;

		internal SubItemsCollection(BaseItem owner)
		{
			_owner = owner;
		}

		internal event EventHandler Changed;

		public void AddRange(BaseItem[] items)
		{
			foreach (BaseItem item in items)
				Add(item);
		}

		protected override void InsertItem(int index, BaseItem item)
		{
			item.Parent = _owner;
			base.InsertItem(index, item);
			OnChanged();
		}

		protected override void SetItem(int index, BaseItem item)
		{
			this[index].Parent = null;
			item.Parent = _owner;
			base.SetItem(index, item);
			OnChanged();
		}

		protected override void RemoveItem(int index)
		{
			this[index].Parent = null;
			base.RemoveItem(index);
			OnChanged();
		}

		protected override void ClearItems()
		{
			foreach (BaseItem item in this)
				item.Parent = null;
			base.ClearItems();
			OnChanged();
		}

		void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
	}
}
