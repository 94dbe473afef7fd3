using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MineTro.Utils;

namespace MineTro.Wpf
{
    /// <summary>
    /// Caching of return values for commands in order to prevent executing the command twice.
    /// </summary>
    public class CommandCache
    {
        private class CachedParameter : CommandCanExecuteParameter
        {
            public CachedParameter(object parameter) : base(parameter) { }

            private bool canExecute;
            public bool CanExecute
            {
                get { return canExecute; }
                set { canExecute = value; }
            }
        }
        private class CachedItem
        {
            public CachedItem(CanExecuteRoutedEventArgs e)
            {
                if (e == null)
                    throw new ArgumentNullException("e");
                Command = e.Command;
                Parameter = CommandTool.GetParameter(e);
            }

            private ICommand command;
            public ICommand Command
            {
                get { return command; }
                private set { command = value; }
            }
            private object parameter;
            public object Parameter
            {
                get { return parameter; }
                private set { parameter = value; }
            }


            public override int GetHashCode()
            {
                int hash = Command.GetHashCode();
                if (Parameter != null)
                    hash ^= Parameter.GetHashCode();

                return hash;
            }
            public override bool Equals(object obj)
            {
                CachedItem item = obj as CachedItem;
                if (item == null)
                    return false;

                if (!Object.Equals(Command, item.Command))
                    return false;
                if (!Object.Equals(Parameter, item.Parameter))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandCache"/> instance.
        /// </summary>
        public CommandCache()
        {
        }

        Dictionary<CachedItem, CachedParameter> _cache = new Dictionary<CachedItem, CachedParameter>();

        /// <summary>
        /// Sets the properties of <paramref name="e"/> to the cached values.
        /// </summary>
        /// <returns>True if the cache was found and used, otherwise false.</returns>
        public bool GetCached(CanExecuteRoutedEventArgs e)
        {
            CachedItem obj = new CachedItem(e);
            CachedParameter item;
            if (_cache.TryGetValue(obj, out item))
            {
                e.CanExecute = item.CanExecute;

                CommandTool.SetValue(e, item);

                CommandTool.SetUndoSource(e, item.UndoSource);

                if (item.Minimum.HasValue && item.Maximum.HasValue)
                    CommandTool.SetMinMax(e, item.Minimum.Value, item.Maximum.Value);

                if(item.IsChecked.HasValue)
                    CommandTool.SetIsChecked(e, item.IsChecked.Value);

                return true;
            }
            return false;
        }



        /// <summary>
        /// Clears all the cached elements.
        /// </summary>
        public void Clear()
        {
            _cache.Clear();
        }
        /// <summary>
        /// Clears the cached elements for <paramref name="e"/>.
        /// </summary>
        public void Clear(ExecutedRoutedEventArgs e)
        {
            Clear(e.Command);
        }
        /// <summary>
        /// Clears the cached elements for the <see cref="ICommand"/> <paramref name="cmd"/>.
        /// </summary>
        public void Clear(ICommand cmd)
        {
            List<CachedItem> lst = new List<CachedItem>(_cache.Count);
            foreach (CachedItem item in _cache.Keys)
                if (item.Command == cmd)
                    lst.Add(item);
            foreach (CachedItem item in lst)
                _cache.Remove(item);
        }

        private CachedParameter GetItem(CanExecuteRoutedEventArgs e)
        {
            CachedItem item = new CachedItem(e);
            CachedParameter data;
            if (!_cache.TryGetValue(item, out data))
                _cache[item] = data = new CachedParameter(CommandTool.GetParameter(e));
            return data;
        }

        /// <summary>
        /// Sets the canexecute cache for <paramref name="e"/> to the value of <see cref="CanExecuteRoutedEventArgs.CanExecute"/>.
        /// </summary>
        public void SetCanExecute(CanExecuteRoutedEventArgs e)
        {
            SetCanExecute(e, e.CanExecute);
        }
        /// <summary>
        /// Sets the canexecute cache for <paramref name="e"/> to the value of <paramref name="can"/>.
        /// </summary>
        public void SetCanExecute(CanExecuteRoutedEventArgs e, bool can)
        {
            GetItem(e).CanExecute = can;
        }

        /// <summary>
        /// Sets the return value cache for <paramref name="e"/> to the value of <paramref name="currentvalue"/>.
        /// </summary>
        public void SetValue(CanExecuteRoutedEventArgs e, object currentvalue)
        {
            CachedParameter item = GetItem(e);
            item.ReturnValue = currentvalue;
            if (currentvalue is IUndoSource)
                GetItem(e).UndoSource = (IUndoSource)currentvalue;
        }
        /// <summary>
        /// Sets the undo source cache for <paramref name="e"/> to the value of <paramref name="undo"/>.
        /// </summary>
        public void SetUndoSource(CanExecuteRoutedEventArgs e, IUndoSource undo)
        {
            GetItem(e).UndoSource = undo;
        }
        /// <summary>
        /// Sets the ischecked cache for <paramref name="e"/> to the value of <paramref name="isChecked"/>.
        /// </summary>
        public void SetIsChecked(CanExecuteRoutedEventArgs e, bool isChecked)
        {
            GetItem(e).IsChecked = isChecked;
        }
        /// <summary>
        /// Sets the minium and maximum cache for <paramref name="e"/> to the value of <paramref name="min"/> and <paramref name="max"/>.
        /// </summary>
        public void SetMinMax(CanExecuteRoutedEventArgs e, double min, double max)
        {
            CachedParameter item = GetItem(e);
            item.Minimum = min;
            item.Maximum = max;
        }
    }
}
