/*
 * Keeps a set of selected items and records each effective change with the undo manager of the
 * supplied undo source. Selecting an item adds whatever GetSelectAbleItems yields for it, so a
 * subclass can expand one pick into several items. Deselecting removes both the item and those
 * expansions. Each change records its inverse in a Select undo group and raises SelectionChanged.
 * While a Begin/EndSuspendChangedEvents bracket is open, only one event, carrying the whole
 * selection, fires when the outermost bracket closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MineTro.Data;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;
using MineTro.Utils.Logging;
namespace MineTro.GUI
{
	/// <summary>
	/// Selection of NMElement objects, children of a common parent (inside a map).
	/// Can be used for objects that can be part of the selection, but are not
	/// selected.
	/// </summary>
	public class NMSelection<T>
		: ICollection<T>, IUndoSource
	{
		#region Var

		IUndoSource _undoSource;

		Set<T> _elementSet = new Set<T>();

		/// <summary>
		/// One undo group per open suspension bracket, pushed by BeginSuspendChangedEvents and
		/// closed by the matching EndSuspendChangedEvents.
		/// </summary>
		Stack<UndoManagerGroup> _changeUndoGroups = new Stack<UndoManagerGroup>();
		#endregion

		public NMSelection(IUndoSource undoSource)
		{
			_undoSource = undoSource;
		}

		public void ForEach(Action<T> action)
		{
			Array.ForEach(SelectedItems(), action);
		}

		/// <summary>
		/// Returns the objects that have to be selected when one object is selected.
		/// </summary>
		protected virtual IEnumerable<T> GetSelectAbleItems(T item)
		{
			yield return item;
		}

		public T[] SelectedItems()
		{
			return _elementSet.ToArray();
		}

		public void Select(IEnumerable<T> objects)
		{
			List<T> added = new List<T>();
			foreach (var obj in objects)
			{
				foreach (var selectAble in GetSelectAbleItems(obj))
				{
					// Count is compared before and after Add so that only new items land in added;
					// e.g. picking A whose selectable items are A1 and A2 while A1 is already
					// selected records just A2, and undo deselects only A2.
					int oldCount = _elementSet.Count;
					_elementSet.Add(selectAble);
					if (oldCount < _elementSet.Count)
						added.Add(selectAble);
				}
			}
			if (added.Count > 0)
			{
				using (UndoManager.BeginGroup(this, MsgStr.Select))
				{
					UndoManager.Add(this, delegate
						{
							this.DeSelect(added);
						});
				}
				this.OnSelectionChanged(added);
			}
		}
		public void Select(params T[] objects)
		{
			if (objects == null)
				return;
			this.Select((IEnumerable<T>)objects);
		}

		public void SelectExclusive(params T[] objects)
		{
			if (objects == null)
				return;
			this.SelectExclusive((IEnumerable<T>)objects);
		}
		/// <summary>
		/// Clears and reselects inside one undo group with events suspended, so listeners see a
		/// single change instead of one per step.
		/// </summary>
		public void SelectExclusive(IEnumerable<T> objects)
		{
			if (objects == null)
				return;
			using (UndoManager.BeginGroup(this, MsgStr.Select))
			{
				this.BeginSuspendChangedEvents();
				try
				{
					this.DeSelectAll();
					this.Select(objects);
				}
				finally
				{
					this.EndSuspendChangedEvents();
				}
			}
		}

		/// <summary>
		/// True if the element is selected (and all it's selectable objects, if it has any!)
		/// </summary>
		public bool IsSelected(T obj)
		{
			if (obj == null)
				return false;
			// this element is considered to be selected if he or *all* his
			// selectable objects are selected.
			// This differentiates it from being *unselected* and *partially selected*
			// if only some of those objects are currently selected.
			foreach (var item in GetSelectAbleItems(obj))
				if (!_elementSet.Contains(item))
					return false;
			return true;
		}

		public void DeSelect(params T[] objects)
		{
			if (objects == null)
				return;
			DeSelect((IEnumerable<T>)objects);
		}

		public void DeSelect(IEnumerable<T> objects)
		{
			// remove the selection and their dependant objects
			List<T> removed = new List<T>();

			// The item itself is removed as well as its expansions, because GetSelectAbleItems
			// need not yield the item.
			foreach (T item in objects)
			{
				if (_elementSet.Remove(item))
					removed.Add(item);
				foreach (T selectAble in GetSelectAbleItems(item))
				{
					if (_elementSet.Remove(selectAble))
						removed.Add(selectAble);
				}
			}
			if (removed.Count > 0)
			{
				using (UndoManager.BeginGroup(this, MsgStr.Select))
				{
					UndoManager.Add(this, delegate
						{
							this.Select(removed);
						});
				}
				this.OnSelectionChanged(removed);
			}
		}
		public void DeSelectAll()
		{
			if (_elementSet.Count == 0)
				return;
			// The old contents are copied before clearing, for both the undo action and the event
			// argument.
			Set<T> old = new Set<T>(_elementSet);
			_elementSet.Clear();
			using (UndoManager.BeginGroup(this, MsgStr.Select))
			{
				UndoManager.Add(this, delegate
				{
					this.Select(old);
				});
			}
			this.OnSelectionChanged(old);
		}

		public event EventHandler<GenericEventArgs<ICollection<T>>> SelectionChanged;
		protected virtual void OnSelectionChanged(ICollection<T> list)
		{
			// While suspended the change is only flagged; this list is dropped, and
			// EndSuspendChangedEvents reports the whole selection instead.
			if (_suspendCounter > 0)
			{
				_fireDelayedChangedEvent = true;
			}
			else
			{
				if (SelectionChanged != null)
					SelectionChanged(this, new GenericEventArgs<ICollection<T>>(list));
			}
		}

		int _suspendCounter;
		bool _fireDelayedChangedEvent;
		/// <summary>
		/// Calls nest, and only the first one resets the pending flag. With an undo manager it
		/// opens an undo group and records EndSuspendChangedEvents as its undo action, while the
		/// end call records BeginSuspendChangedEvents, so the undo actions mirror the bracket.
		/// </summary>
		public void BeginSuspendChangedEvents()
		{
			if (this.UndoManager != null)
			{
				_changeUndoGroups.Push(this.UndoManager.BeginGroup(MsgStr.Select));
				this.UndoManager.Add(delegate { this.EndSuspendChangedEvents(); });
			}
			_suspendCounter++;
			if (_suspendCounter == 1)
				_fireDelayedChangedEvent = false;
		}
		public void EndSuspendChangedEvents()
		{
			// undomanager
			if (this.UndoManager != null)
			{
				this.UndoManager.Add(delegate { this.BeginSuspendChangedEvents(); });
				UndoManagerGroup group = _changeUndoGroups.Pop();
				if (group != null)
					group.Dispose();
			}
			// event calling
			if (_suspendCounter > 0)
				_suspendCounter--;
			else Logger.Shared.Log(LogSeverity.Error, "inconsistent call of ResumeChangedEvents()", "NMSelection _suspendCounter had value 0 when ResumeChangedEvents was called!");
			// Fires once, passing the selection itself as the changed collection, when the
			// outermost bracket closes after a change.
			if (_suspendCounter == 0 && _fireDelayedChangedEvent)
			{
				this.OnSelectionChanged(this);
				_fireDelayedChangedEvent = false;
			}
		}

		#region ICollection<T> Members

		void ICollection<T>.Add(T item)
		{
			this.Select(item);
		}
		void ICollection<T>.Clear()
		{
			this.DeSelectAll();
		}

		public bool Contains(T item)
		{
			return _elementSet.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_elementSet.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _elementSet.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Returns true when anything was removed, which includes dependent items even if the item
		/// itself was not in the set.
		/// </summary>
		public bool Remove(T item)
		{
			int oldCount = _elementSet.Count;
			this.DeSelect(item);
			return _elementSet.Count < oldCount;
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return _elementSet.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region IUndoSource Members

		public UndoManager UndoManager
		{
			// Looked up on each access, so it is null without an undo source, and the suspension
			// methods then skip their undo bookkeeping.
			get
			{
				if (_undoSource != null)
					return _undoSource.UndoManager;
				return null;
			}
		}

		#endregion
	}
}
