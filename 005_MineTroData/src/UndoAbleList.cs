using System;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Data
{
	/// <summary>
	/// A list of the document model whose changes are undone through its owner's undo manager.
	/// It tells before each change (ListChanging) and lets subclasses follow the items that are
	/// added and removed.
	/// </summary>
	public class UndoAbleList<T> : NMList<T>
	{
		public UndoAbleList(IUndoSource owner)
			: base(owner)
		{
		}

		public event EventHandler ListChanging;

		protected override void InsertItem(int index, T item)
		{
			if (!AllowDuplicates && Contains(item))
				return;
			OnListChanging();
			base.InsertItem(index, item);
			OnItemAdded(item);
		}

		protected override void RemoveItem(int index)
		{
			T item = this[index];
			OnListChanging();
			base.RemoveItem(index);
			OnItemRemoved(item, index);
		}

		protected virtual void OnListChanging()
		{
			if (ListChanging != null)
				ListChanging(this, EventArgs.Empty);
		}

		protected virtual void OnItemAdded(T item)
		{
		}

		protected virtual void OnItemRemoved(T item, int index)
		{
		}
	}
}
