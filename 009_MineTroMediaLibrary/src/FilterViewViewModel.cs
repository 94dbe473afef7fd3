/*
 * Holds the filter state for a media library view: a list of categories built once from
 * application settings, plus a free-text filter. Setting the filter text calls FireFilterChanged,
 * which sets every category's ElementCount to -1 and then notifies FilterChanged subscribers.
 * Handlers are added to and removed from that event with a compare-and-swap retry loop rather than
 * a lock.
 */
namespace MineTro.MediaLibrary
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using MineTro.MediaLibrary.Data;
    using System.Globalization;

    public class FilterViewViewModel : DependencyObject  
    {
        public FilterViewViewModel()
        {
            Categories = new ObservableCollection<Category>();
            // The counter is incremented before each add, so ids start at "1": settings of
            // ["Films", "Music"] give ids "1" and "2", both unselected.
            var cCategory = 0;
            foreach (var sCategory in Properties.Settings.Default.Categories)
            {
                ++cCategory;
                Categories.Add(new Category() { Id = cCategory.ToString(CultureInfo.InvariantCulture), Selected = false, 
                                                Title = sCategory });
            }
        }
        private ObservableCollection<Category> _categories;
        public ObservableCollection<Category> Categories
        {
            get
            {
                return _categories;
            }
            private set
            {
                _categories = value;
            }
        }
        private string _fWhatToFind;
        public string FilterText
        {
            get
            {
                return _fWhatToFind;
            }
            set
            {
                // The change is raised on every assignment, even when the new text equals the old.
                _fWhatToFind = value;
                FireFilterChanged();
            }
        }


        public delegate void ChangedEventHandler(object sender, EventArgs e);
        private ChangedEventHandler _filterChanged;
        public event ChangedEventHandler FilterChanged
        {
            add
            {
                // Reads the current handler list, builds a combined delegate, and swaps it in only
                // if the field still holds what was read; otherwise it retries with the newer
                // list, so a handler added concurrently is not overwritten.
                ChangedEventHandler prevFilterChanged = _filterChanged;
                ChangedEventHandler tmpFilterChanged;
                do
                {
                    tmpFilterChanged = prevFilterChanged;
                    ChangedEventHandler newFilterChanged = (ChangedEventHandler)Delegate.Combine(tmpFilterChanged, value);
                    prevFilterChanged = System.Threading.Interlocked.CompareExchange(ref _filterChanged, newFilterChanged, tmpFilterChanged);
                } while (tmpFilterChanged != prevFilterChanged);
            }
            remove
            {
                // Uses the same retry loop as add, with Delegate.Remove in place of
                // Delegate.Combine.
                ChangedEventHandler prevFilterChanged = _filterChanged;
                ChangedEventHandler tmpFilterChanged;
                do
                {
                    tmpFilterChanged = prevFilterChanged;
                    ChangedEventHandler newFilterChanged = (ChangedEventHandler)Delegate.Remove(tmpFilterChanged, value);
                    prevFilterChanged = System.Threading.Interlocked.CompareExchange(ref _filterChanged, newFilterChanged, tmpFilterChanged);
                } while (tmpFilterChanged != prevFilterChanged);

            }
        }
        public void FireFilterChanged()
        {
            // Every category's ElementCount is already -1 by the time any handler runs.
            foreach (var psFilter in _categories)
            {
                psFilter.ElementCount = -1;
            }
            // Handlers receive null as the event arguments, not EventArgs.Empty.
            if (_filterChanged != null)
                _filterChanged(this, null);
        }        
    }
}
