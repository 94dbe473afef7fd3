/*
 * Wraps List<T> so that each mutating call first offers the affected items to every OnListChanging
 * handler, which may cancel it, and then raises OnListChanged after the base list has changed.
 * Each handled method builds an item list, asks HandleOnListChangingEvents for permission, calls
 * the base List<T> method and finally calls FireOnListChangedEvent. Reverse is reported as a Sort
 * action. Indexer sets, Insert and InsertRange are not hidden here, so they raise no events.
 */
namespace MineTro.Utils.Collections.Generic
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// The methods below use new rather than override, so a call made through a List&lt;T&gt;
  /// reference runs the base method and raises no events.
  /// </summary>
  public class ObservedList<T> : List<T>
  {
    #region Events

    /// <summary>
    /// Backing delegate for OnListChanging; the custom accessors below write to it instead of a
    /// compiler-generated field.
    /// </summary>
    private EventHandler<ObservedListChangingEventArgs> _onListChangingEvent;
    /// <summary>
    /// Occurs before the List is modified.
    /// </summary>
    public event EventHandler<ObservedListChangingEventArgs> OnListChanging
    {
      // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls on the
      // same list do not lose each other's handlers.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this._onListChangingEvent += value; }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this._onListChangingEvent -= value; }
    }

    private EventHandler<ObservedListChangedEventArgs> _onListChangedEvent;
    /// <summary>
    /// Occurs after the List has been modified.
    /// </summary>
    public event EventHandler<ObservedListChangedEventArgs> OnListChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this._onListChangedEvent += value; }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this._onListChangedEvent -= value; }
    }

    /// <summary>
    /// Runs after the change has been applied, and passes the list itself as Items rather than a
    /// copy of the changed items. Any exception from a handler is caught and discarded, so later
    /// handlers in the same delegate are skipped.
    /// </summary>
    private void FireOnListChangedEvent(ChangeAction action)
    {
      if (this._onListChangedEvent != null)
      {
        try
        {
          this._onListChangedEvent(this, new ObservedListChangedEventArgs(action, this));
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Wraps the single item in a one-element list so single-item and range calls share one
    /// cancellation path.
    /// </summary>
    private bool HandleOnListChangingEvents(ChangeAction action, T item)
    {
      List<T> temp = new List<T>();
      temp.Add(item);
      return HandleOnListChangingEvents(action, temp);
    }

    /// <summary>
    /// Returns true when there are no handlers, so the operation goes ahead.
    /// </summary>
    private bool HandleOnListChangingEvents(ChangeAction action, List<T> items)
    {
      if (this._onListChangingEvent != null)
      {
        ObservedListChangingEventArgs temp = new ObservedListChangingEventArgs(action, items);
        // Handlers are called one by one and share one args object, so each sees any Cancel set
        // before it; the loop stops at the first handler that leaves Cancel true, and later
        // handlers never run.
        foreach (EventHandler<ObservedListChangingEventArgs> handler in this._onListChangingEvent.GetInvocationList())
        {
          handler(this, temp);
          if (temp.Cancel == true) break;
        }
        return !temp.Cancel;
      }
      return true;
    }
    #endregion

    #region ctor
    public ObservedList()
      : base()
    {
    }

    public ObservedList(IEnumerable<T> collection)
      : base(collection)
    {
    }

    public ObservedList(int capacity)
      : base(capacity)
    {
    }
    #endregion

    #region Handled List-Methods
    public enum ChangeAction
    {
      Add,
      Remove,
      Clear,
      Sort
    }

    public new void Add(T item)
    {
      if (HandleOnListChangingEvents(ChangeAction.Add, item))
      { 
        base.Add(item);
        FireOnListChangedEvent(ChangeAction.Add);
      }
    }

    public new void AddRange(IEnumerable<T> collection)
    {
      // Copying first enumerates the collection only once, so the items shown to handlers are
      // exactly the items added.
      List<T> temp = new List<T>(collection);
      if (HandleOnListChangingEvents(ChangeAction.Add, temp))
      {
        base.AddRange(temp);
        FireOnListChangedEvent(ChangeAction.Add);
      }
    }

    public new void Clear()
    {
      // Passes the live list as Items, so handlers see the contents that are about to be cleared.
      if (HandleOnListChangingEvents(ChangeAction.Clear, this))
      {
        base.Clear();
        FireOnListChangedEvent(ChangeAction.Clear);
      }
    }

    public new bool Remove(T item)
    {
      // Handlers run even when the item is absent; then base.Remove returns false, no changed
      // event fires and false is returned.
      if (HandleOnListChangingEvents(ChangeAction.Remove, item) && base.Remove(item))
      {
        FireOnListChangedEvent(ChangeAction.Remove);
        return true;
      }
      return false;
    }

    public new void RemoveAt(int index)
    {
      // An index at or past Count does nothing: with 3 items, RemoveAt(3) returns without calling
      // handlers.
      if (this.Count > index)
      {
        T item = base[index];
        if (HandleOnListChangingEvents(ChangeAction.Remove, item))
        {
          base.RemoveAt(index);
          FireOnListChangedEvent(ChangeAction.Remove);
        }
      }
    }

    public new int RemoveAll(Predicate<T> predicate)
    {
      // FindAll shows handlers the current matches, and base.RemoveAll evaluates the predicate
      // again. The changed event fires even when nothing matched and 0 is returned.
      if (HandleOnListChangingEvents(ChangeAction.Remove, this.FindAll(predicate)))
      {
        int result = base.RemoveAll(predicate);
        FireOnListChangedEvent(ChangeAction.Remove);
        return result;
      }
      else return 0;
    }

    public new void RemoveRange(int index, int count)
    {
      // A range running past the end is ignored without raising any event: with 4 items,
      // RemoveRange(2, 3) gives 5 > 4 and does nothing.
      if ((index + count) <= this.Count)
      {
        if (HandleOnListChangingEvents(ChangeAction.Remove, this.GetRange(index, count)))
        {
          base.RemoveRange(index, count);
          FireOnListChangedEvent(ChangeAction.Remove);
        }
      }
    }

    public new void Reverse()
    {
      if (HandleOnListChangingEvents(ChangeAction.Sort, this))
      {
        base.Reverse();
        FireOnListChangedEvent(ChangeAction.Sort);
      }
    }

    public new void Reverse(int index, int count)
    {
      if ((index + count) <= this.Count)
      {
        if (HandleOnListChangingEvents(ChangeAction.Sort, this.GetRange(index, count)))
        {
          base.Reverse(index, count);
          FireOnListChangedEvent(ChangeAction.Sort);
        }
      }
    }

    public new void Sort()
    {
      if (HandleOnListChangingEvents(ChangeAction.Sort, this))
      {
        base.Sort();
        FireOnListChangedEvent(ChangeAction.Sort);
      }
    }

    public new void Sort(Comparison<T> comparison)
    {
      if (HandleOnListChangingEvents(ChangeAction.Sort, this))
      {
        base.Sort(comparison);
        FireOnListChangedEvent(ChangeAction.Sort);
      }
    }

    public new void Sort(IComparer<T> comparer)
    {
      if (HandleOnListChangingEvents(ChangeAction.Sort, this))
      {
        base.Sort(comparer);
        FireOnListChangedEvent(ChangeAction.Sort);
      }
    }

    public new void Sort(Int32 index, Int32 count, IComparer<T> comparer)
    {
      if ((index + count) <= this.Count)
      {
        if (HandleOnListChangingEvents(ChangeAction.Sort, this.GetRange(index, count)))
        {
          base.Sort(index, count, comparer);
          FireOnListChangedEvent(ChangeAction.Sort);
        }
      }
    }
    #endregion  // Handled List-Methods

    #region EventArgs
    public class ObservedListChangedEventArgs : EventArgs
    {
      private List<T> _items;
      private ChangeAction _action;

      public ObservedListChangedEventArgs(ChangeAction action, List<T> list)
      {
        // Keeps the list reference as given; the changed event passes the whole observed list
        // here.
        this._items = list;
        this._action = action;
      }

      public List<T> Items
      {
        get { return this._items; }
        set { this._items = value; }
      }

      public ChangeAction Action
      {
        get { return this._action; }
        set { this._action = value; }
      }
    }

    /// <summary>
    /// Adds a Cancel flag that HandleOnListChangingEvents reads after each handler to decide
    /// whether to stop and whether to allow the change.
    /// </summary>
    public class ObservedListChangingEventArgs : ObservedListChangedEventArgs
    {
      private Boolean _cancel;
      private Boolean _handled;

      public ObservedListChangingEventArgs(ChangeAction action, List<T> item)
        : base(action, item)
      {
      }

      public Boolean Cancel
      {
        get { return _cancel; }
        set { this._cancel = value; }
      }

      public Boolean Handled
      {
        get { return this._handled; }
        set { this._handled = value; }
      }
    }
    #endregion

  }
}
