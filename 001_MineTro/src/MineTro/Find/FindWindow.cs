/*
 * Runs an incremental find-and-replace over mind-map text. Typing, changing the target, toggling
 * the case option or changing categories each request a restart and signal a background thread.
 * That thread clears the list and streams Searcher results back onto the UI thread one by one.
 * Each result's source filter is reference-counted in searchConverters, so one FilterTextChanged
 * subscription per filter lets the window re-search just that filter when its text changes and
 * splice the new matches back in place. searchActive, needSearchRestartRequested and an
 * AutoResetEvent coordinate the two threads. searchModifyingCount stops list rebuilds from
 * navigating, and inReplace stops replacements from re-searching.
 */
namespace MineTro.Find
{
    using MineTro.Controller;
    using MineTro.Search;
    using MineTro.Utils;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for FindWindow.xaml
    /// </summary>
    public partial class FindWindow : Window, INotifyPropertyChanged
    {
        #region Dependency properties

        /// <summary>
        /// Identifies the <see cref="Results"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ResultsProperty = DependencyProperty.Register(
            StringTable.LookupString(36305),
            typeof(ObservableCollection<SearchResultDescriptor>),
            typeof(FindWindow),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="SearchTerm"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SearchTermProperty = DependencyProperty.Register(
            StringTable.LookupString(36313),
            typeof(string),
            typeof(FindWindow),
            new PropertyMetadata(null, new PropertyChangedCallback(OnSearchTermChanged)));

        /// <summary>
        /// Identifies the <see cref="SearchTermChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SearchTermChangedEvent = EventManager.RegisterRoutedEvent(
            StringTable.LookupString(36332),
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>),
            typeof(FindWindow));

        /// <summary>
        /// Identifies the <see cref="SearchTarget"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SearchTargetProperty = DependencyProperty.Register(
            StringTable.LookupString(35847),
            typeof(IFilter),
            typeof(FindWindow),
            new PropertyMetadata(null, new PropertyChangedCallback(OnSearchTargetChanged)));

        /// <summary>
        /// Identifies the <see cref="SearchTargetChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent SearchTargetChangedEvent = EventManager.RegisterRoutedEvent(
            StringTable.LookupString(35848),
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<IFilter>),
            typeof(FindWindow));

        /// <summary>
        /// Identifies the <see cref="EnableReplace"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableReplaceProperty = DependencyProperty.Register(
            StringTable.LookupString(35873),
            typeof(bool),
            typeof(FindWindow),
            new PropertyMetadata(false, new PropertyChangedCallback(OnEnableReplaceChanged)));

        /// <summary>
        /// Identifies the <see cref="EnableReplaceChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent EnableReplaceChangedEvent = EventManager.RegisterRoutedEvent(
            StringTable.LookupString(35891),
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(FindWindow));

        #endregion

        #region Private members

        ///<summary>
        /// Used as storage for <see cref="MatchCase"/>.
        ///</summary>
        private volatile bool matchCase;

        /// <summary>
        /// Selected target name.
        /// </summary>
        private string targetName;

        /// <summary>
        /// Targets.
        /// </summary>
        private SearchTarget[] targets;

        /// <summary>
        /// Used as storage for <see cref="SearchTerm"/>.
        /// </summary>
        private volatile string searchTerm;

        /// <summary>
        /// Indicates that this window is currently performing a search.
        /// </summary>
        private volatile bool searchActive;

        /// <summary>
        /// Used as storage for <see cref="SearchTarget"/>.
        /// </summary>
        private volatile IFilter searchTarget;

        /// <summary>
        /// Number of nested modifications of the search results.
        /// </summary>
        private int searchModifyingCount;

        /// <summary>
        /// If true, indicates that the running search has to be restarted.
        /// </summary>
        private bool needSearchRestartRequested;

        /// <summary>
        /// Search converters count.
        /// </summary>
        private Dictionary<IFilter, int> searchConverters = new Dictionary<IFilter, int>();

        /// <summary>
        /// Search thread waits on this to start search again.
        /// </summary>
        private AutoResetEvent waitForSearchRestartSignal = new AutoResetEvent(false);

        /// <summary>
        /// Called when property is changed.
        /// </summary>
        private PropertyChangedEventHandler onPropertyChanged;

        /// <summary>
        /// Indicates that a replacement is in progress.
        /// </summary>
        private bool inReplace;

        /// <summary>
        /// Set when the window closes; the worker then runs one clearing pass and ends.
        /// </summary>
        private volatile bool isClosed;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FindWindow"/> class.
        /// </summary>
        public FindWindow()
        {
            InitializeComponent();
            Title = "lbFind".Localize();
            // Results must exist before any search pass runs, because the worker thread started
            // below enumerates and clears it through the dispatcher straight away.
            this.Results = new ObservableCollection<SearchResultDescriptor>();
            // Binding to the window itself lets the XAML reach SearchTerm, EnableReplace, Targets
            // and Results directly.
            DataContext = this;

            // Both categories start selected, which matches the two check boxes that are checked
            // in the markup; the click handlers keep this list in step with them afterwards.
            Categories = new List<SearchCategory>(new[] { SearchCategory.Topic, SearchCategory.Notes });

            // The worker is a background thread, so it does not keep the process alive after the
            // window closes. It runs one pass at once; with no search term yet, that pass only
            // clears the list and then waits for the first restart signal.
            var workerThread = new Thread(OnInThread);
            workerThread.IsBackground = true;
            workerThread.Priority = ThreadPriority.BelowNormal;
            workerThread.Name = "MineTro - search item thread";
            workerThread.Start();
        }
        #endregion

        #region Overriden methods
        ///<summary>
        ///Closes the window when <c>ESC</c> key is pressed.
        ///</summary>
        /// <param name="e">Event argument.</param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // Only Escape is handled, and it is marked handled before closing so the key does not
            // go on to other handlers.
            switch (e.Key)
            {
                case Key.Escape:
                    e.Handled = true;
                    Close();
                    break;
            }
        }

        /// <summary>
        /// With no term the worker's next pass only empties the list, which unhooks every listed
        /// filter, and the worker then ends instead of waiting for a signal that never comes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            searchTerm = null;
            isClosed = true;
            SetNeedSearchRestart();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets search result.
        /// </summary>
        public ObservableCollection<SearchResultDescriptor> Results
        {
            get { return (ObservableCollection<SearchResultDescriptor>)GetValue(ResultsProperty); }
            set { SetValue(ResultsProperty, value); }
        }

        /// <summary>
        /// Gets or sets categories.
        /// </summary>
        public List<SearchCategory> Categories { get; set; }

        /// <summary>
        /// Gets or sets search term.
        /// </summary>
        public string SearchTerm
        {
            get { return (string)GetValue(SearchTermProperty); }
            set { SetValue(SearchTermProperty, value); }
        }

        /// <summary>
        /// Implementation of <see cref="SearchTermChanged"/>.
        /// </summary>
        /// <param name="e">Object the dependency property is changed.</param>
        /// <param name="x">Event argument.</param>
        static void OnSearchTermChanged(DependencyObject e, DependencyPropertyChangedEventArgs x)
        {
            // The static callback just forwards to the overridable instance method, so subclasses
            // can hook changes without touching the metadata.
            var target = (FindWindow)e;
            target.OnSearchTermChanged((string)x.OldValue, (string)x.NewValue);
        }

        /// <summary>
        /// Occurs when SearchTerm changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<string> SearchTermChanged
        {
            add { AddHandler(SearchTermChangedEvent, value); }
            remove { RemoveHandler(SearchTermChangedEvent, value); }
        }

        /// <summary>
        /// Overridable method to call <see cref="SearchTermChanged"/>.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnSearchTermChanged(string oldValue, string newValue)
        {
            // The routed event is raised before the new term is stored, so handlers run while the
            // worker still holds the old term.
            var arg = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            arg.RoutedEvent = SearchTermChangedEvent;
            RaiseEvent(arg);
            // The term is copied into a volatile field because the worker thread reads it, and the
            // dependency property may only be read on the UI thread.
            searchTerm = newValue;
            // Every keystroke ends up here through the UpdateSourceTrigger=PropertyChanged
            // binding, so typing "ab" asks for two restarts; a running pass stops and the
            // auto-reset signal folds any extra requests into one more pass.
            SetNeedSearchRestart();
        }

        /// <summary>
        /// Requests a restart of the running search and wakes up the search thread.
        /// </summary>
        private void SetNeedSearchRestart()
        {
            // The restart flag is set only while a pass is running, because an idle worker is
            // woken by the signal alone and would otherwise find a stale flag.
            if (searchActive)
            {
                needSearchRestartRequested = true;
            }

            // This is always set, even during a pass, so that once the current pass ends the
            // worker loops straight into a new one with the latest settings.
            waitForSearchRestartSignal.Set();
        }
        #endregion

        #region Search target
        /// <summary>
        /// Gets or sets search target.
        /// </summary>
        public IFilter SearchTarget
        {
            get { return (IFilter)GetValue(SearchTargetProperty); }
            set { SetValue(SearchTargetProperty, value); }
        }

        /// <summary>
        /// Implementation of <see cref="SearchTargetChanged"/>.
        /// </summary>
        /// <param name="e">Object the dependency property is changed.</param>
        /// <param name="x">Event argument.</param>
        static void OnSearchTargetChanged(DependencyObject e, DependencyPropertyChangedEventArgs x)
        {
            var target = (FindWindow)e;
            target.OnSearchTargetChanged(
                x.OldValue as IFilter, x.NewValue as IFilter);
        }

        /// <summary>
        /// Occurs when search target is changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<IFilter> SearchTargetChanged
        {
            add { AddHandler(SearchTargetChangedEvent, value); }
            remove { RemoveHandler(SearchTargetChangedEvent, value); }
        }

        /// <summary>
        /// Calls <see cref="SearchTargetChanged"/>.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnSearchTargetChanged(IFilter oldValue, IFilter newValue)
        {
            var arg = new RoutedPropertyChangedEventArgs<IFilter>(oldValue, newValue);
            arg.RoutedEvent = SearchTargetChangedEvent;
            RaiseEvent(arg);
            // This follows the same restart protocol as SetNeedSearchRestart, except that the new
            // filter is stored in between, before the worker is woken.
            if (searchActive)
            {
                needSearchRestartRequested = true;
            }

            // searchTarget is the volatile copy the worker reads; listBoxTargets_SelectionChanged
            // also writes it, so whichever of the two was set last decides the target.
            searchTarget = newValue;
            waitForSearchRestartSignal.Set();
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether to enable replacement.
        /// </summary>
        public bool EnableReplace
        {
            get { return (bool)GetValue(EnableReplaceProperty); }
            set { SetValue(EnableReplaceProperty, value); }
        }

        /// <summary>
        /// Implementation of <see cref="EnableReplaceChanged"/>.
        /// </summary>
        /// <param name="e">Object to change its dependency property.</param>
        /// <param name="x">Event argument.</param>
        private static void OnEnableReplaceChanged(DependencyObject e, DependencyPropertyChangedEventArgs x)
        {
            var target = (FindWindow)e;
            target.OnEnableReplaceChanged((bool)x.OldValue, (bool)x.NewValue);
        }

        /// <summary>
        /// Occurs when <see cref="EnableReplace"/> is changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> EnableReplaceChanged
        {
            add { AddHandler(EnableReplaceChangedEvent, value); }
            remove { RemoveHandler(EnableReplaceChangedEvent, value); }
        }

        /// <summary>
        /// Overridable method to fire <see cref="EnableReplaceChanged"/>.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnEnableReplaceChanged(bool oldValue, bool newValue)
        {
            var arg = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue);
            arg.RoutedEvent = EnableReplaceChangedEvent;
            RaiseEvent(arg);
            // The title reads "Find" or "Find and Replace" with localized words; the replace row
            // in the markup is shown or hidden through the same property.
            Title = EnableReplace ? string.Format("{0} and {1}", "lbFind".Localize(), "lbReplace".Localize()) : "lbFind".Localize();
        }

        /// <summary>
        /// Gets or sets a value indicating whether perform case sensitive search.
        /// </summary>
        public bool MatchCase
        {
            get { return matchCase; }
            set
            {
                // The backing field is volatile because the worker reads MatchCase at the start of
                // each pass.
                matchCase = value;
                // Every assignment restarts the search, even when the value does not change.
                SetNeedSearchRestart();
            }
        }

        /// <summary>
        /// Gets or sets navigator.
        /// </summary>
        public ISearchResultNavigator Navigator { get; set; }

        /// <summary>
        /// Gets or sets targets.
        /// </summary>
        public SearchTarget[] Targets
        {
            get
            {
                return targets;
            }
            set
            {
                // Assigning the same array again does nothing, which avoids resetting the user's
                // target choice.
                if (value != targets)
                {
                    targets = value;
                    // Change notification is sent first, so the list box picks up the new items
                    // before the selection is set below.
                    OnPropertyChanged("Targets");
                    var matched = false;
                    // The target the user chose last is found again by name, because a new array
                    // holds new SearchTarget objects. Setting SelectedItem raises
                    // listBoxTargets_SelectionChanged, which updates searchTarget and restarts the
                    // search.
                    foreach (var target in Targets)
                    {
                        if (target.TargetName == targetName)
                        {
                            this.listBoxTargets.SelectedItem = target;
                            matched = true;
                            break;
                        }
                    }

                    if (matched)
                    {
                        return;
                    }

                    // With no target by the remembered name, the first one is selected. An empty
                    // array leaves the selection as the list box left it.
                    if (Targets.Length > 0)
                    {
                        this.listBoxTargets.SelectedItem = Targets[0];
                    }
                }
            }
        }

        /// <summary>
        /// Thread to search.
        /// </summary>
        private void OnInThread()
        {
            while (true)
            {
                var closing = isClosed;
                // ops tracks the dispatcher operations queued by this pass, so the finally block
                // can wait for them or abort them.
                var ops = new List<DispatcherOperation>();
                try
                {
                    // While searchActive is true, UI-side changes set needSearchRestartRequested,
                    // which makes the result loop below stop early.
                    searchActive = true;
                    // The term is read once into a local, so the whole pass uses one value even if
                    // the user keeps typing.
                    var searchTerm = this.searchTerm;
                    var searchOptions = MatchCase ? SearchOptions.MatchCase : SearchOptions.None;
                    // Any additions still queued from an earlier pass are aborted, so they cannot
                    // land after the clear below.
                    ReleaseResults(ops, true);
                    // Invoke blocks until the UI thread has unhooked every listed filter and
                    // emptied the list, so the clear is finished before new results are queued.
                    this.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            foreach (var result in Results)
                            {
                                RemoveConverter(result.SourceObject);
                            }

                            Results.Clear();
                        }));

                    // A null or empty term leaves the list empty and sends the thread straight
                    // back to waiting.
                    if (!string.IsNullOrEmpty(searchTerm))
                    {
                        // The category list is copied to an array here, so that later check box
                        // changes do not alter the collection while Searcher uses it.
                        var searcher = new Searcher(
                            searchTerm,
                            this.searchTarget,
                            searchOptions,
                            Categories.ToArray());
                        foreach (var result in searcher.Results)
                        {
                            // This is checked between results, so a new keystroke stops a long
                            // enumeration at the next match instead of at the end.
                            if (needSearchRestartRequested)
                            {
                                break;
                            }

                            // Each result is added at Background priority, below input and
                            // rendering, so the window stays responsive while matches stream in.
                            // AddConverter runs first, so the filter is hooked before its result
                            // becomes visible.
                            ops.Add(this.Dispatcher.BeginInvoke(
                                DispatcherPriority.Background,
                                (Action<SearchResultDescriptor>)(res =>
                                {
                                    AddConverter(res.SourceObject);
                                    Results.Add(res);
                                }),
                                result));
                        }
                    }
                }
                finally
                {
                    // On a normal end, this waits until every queued addition has reached the
                    // list. If a restart was requested, the pending additions are aborted instead.
                    ReleaseResults(ops, false);
                    // The flag is cleared after ReleaseResults has read it, so the next pass
                    // starts clean; the event that was signalled with it makes that next pass
                    // begin at once.
                    if (needSearchRestartRequested)
                    {
                        needSearchRestartRequested = false;
                    }

                    searchActive = false;
                }

                // The thread blocks until something signals a restart. Because the event is
                // auto-reset, several signals set during one pass wake it only once. After the
                // clearing pass that follows the window's closing, it ends.
                if (closing || !waitForSearchRestartSignal.WaitOne())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Adds converter for the filter.
        /// </summary>
        /// <param name="filter">Filter to add.</param>
        private void AddConverter(IFilter filter)
        {
            // The count holds how many listed results share this filter. For example, two matches
            // in one topic give a count of 2 and a single event subscription.
            if (searchConverters.ContainsKey(filter))
            {
                searchConverters[filter]++;
            }
            else
            {
                // The handler is attached only on the first reference, so a filter with many
                // results calls OnFilterTextChanged once per change.
                filter.FilterTextChanged += OnFilterTextChanged;
                searchConverters[filter] = 1;
            }
        }

        /// <summary>
        /// Removes converter for the filter.
        /// </summary>
        /// <param name="filter">Filter to remove.</param>
        private void RemoveConverter(IFilter filter)
        {
            // Unknown filters are ignored, so an extra release does not throw.
            if (searchConverters.ContainsKey(filter))
            {
                // When the last reference goes, the handler is detached and the entry removed, so
                // the window stops listening to text that no longer shows in the list.
                if (searchConverters[filter] == 1)
                {
                    filter.FilterTextChanged -= OnFilterTextChanged;
                    searchConverters.Remove(filter);
                }
                else
                {
                    searchConverters[filter]--;
                }
            }
        }

        /// <summary>
        /// Increment <see cref="searchModifyingCount"/> by one.
        /// </summary>
        private void StartSearchModifying()
        {
            // This is a nesting counter rather than a flag, so that overlapping modifications keep
            // navigation suppressed until the outermost one ends.
            searchModifyingCount++;
        }

        /// <summary>
        /// Decrement <see cref="searchModifyingCount"/> by one.
        /// </summary>
        private void EndSearchModifying()
        {
            searchModifyingCount--;
        }

        /// <summary>
        /// Called when filter text is changed.
        /// </summary>
        /// <param name="sender">Filter.</param>
        /// <param name="e">Event arguments.</param>
        private void OnFilterTextChanged(object sender, EventArgs e)
        {
            // The counter goes up before the list is rebuilt, so the selection changes caused by
            // removing and inserting rows do not navigate.
            StartSearchModifying();
            try
            {
                // Text edits made by Replace or Replace All are ignored here. Replace removes the
                // result itself, and Replace All reruns the whole search afterwards.
                if (inReplace)
                {
                    return;
                }

                // The selected position is kept by index rather than by item, because the selected
                // descriptor may be one that is about to be replaced.
                var idx = listBoxResults.SelectedIndex;
                InternalAddResult(sender as IFilter);
                // The old index is restored only if it is still in range, since re-searching may
                // return fewer matches for this filter.
                if (idx != -1 && idx < Results.Count)
                {
                    listBoxResults.SelectedItem = Results[idx];
                }
            }
            finally
            {
                EndSearchModifying();
            }
        }

        /// <summary>
        /// Release search results.
        /// </summary>
        /// <param name="ops">Operations currently attempting to add more results.</param>
        /// <param name="abortAll">True to abort all operations; false to wait unless a restart is requested.</param>
        private void ReleaseResults(List<DispatcherOperation> ops, bool abortAll)
        {
            foreach (var op in ops)
            {
                if (op.Status == DispatcherOperationStatus.Completed)
                {
                    continue;
                }

                if (abortAll || needSearchRestartRequested)
                {
                    op.Abort();
                }
                else
                {
                    op.Wait();
                }
            }

            ops.Clear();
        }

        /// <summary>
        /// Adds an event to the list.
        /// </summary>
        /// <param name="i">The source.</param>
        private void InternalAddResult(IFilter i)
        {
            // This re-searches one changed filter and splices its new matches into the place its
            // old matches held, so the rest of the list keeps its order.
            var replaceableResults = new List<SearchResultDescriptor>();
            var itemIndex = -1;
            foreach (SearchResultDescriptor result in Results)
            {
                if (result.SourceObject != i)
                {
                    continue;
                }

                // The first position of this filter's old results becomes the insertion point for
                // the new ones.
                if (itemIndex == -1)
                {
                    itemIndex = Results.IndexOf(result);
                }

                replaceableResults.Add(result);
            }

            // Old matches are removed after the scan, because removing them inside the foreach
            // would change the collection being enumerated.
            foreach (SearchResultDescriptor result in replaceableResults)
            {
                RemoveConverter(result.SourceObject);
                Results.Remove(result);
            }

            // The same term, case option and categories as the main pass are used, but only the
            // changed filter is searched.
            var s = new Searcher(
                this.searchTerm,
                i,
                MatchCase ? SearchOptions.MatchCase : SearchOptions.None,
                Categories.ToArray());

            var results = new List<SearchResultDescriptor>(s.Results);
            // Inserting in reverse at one fixed index keeps the Searcher order. For example, with
            // itemIndex 3 and new matches A, B, C, inserting C, then B, then A at 3 gives A, B, C
            // at positions 3 to 5. A filter that was not listed before has its matches put at the
            // top.
            results.Reverse();
            foreach (var result in results)
            {
                AddConverter(result.SourceObject);
                Results.Insert(itemIndex != -1 ? itemIndex : 0, result);
            }
        }

        /// <summary>
        /// Changes selected item to navigate.
        /// </summary>
        /// <param name="sender">The source if the event.</param>
        /// <param name="e">Selected item event argument.</param>
        private void listBoxResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Navigation is skipped while the list is being rebuilt, so only a selection made by
            // the user moves the view.
            if (searchModifyingCount != 0)
            {
                return;
            }

            var n = Navigator;
            if (n != null)
            {
                // The type check skips a null or foreign selection, and CanNavigateTo lets the
                // navigator decline results it cannot show.
                if (listBoxResults.SelectedItem != null &&
                    listBoxResults.SelectedItem is SearchResultDescriptor)
                {
                    if (Navigator.CanNavigateTo((SearchResultDescriptor)listBoxResults.SelectedItem))
                    {
                        Navigator.NavigateTo((SearchResultDescriptor)listBoxResults.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Called when property is changed.
        /// </summary>
        /// <param name="name">The property name that has changed.</param>
        protected void OnPropertyChanged(string name)
        {
            if (this.onPropertyChanged != null)
            {
                this.onPropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Subscribing is lock-free. The delegate is combined with the value read, and
                // CompareExchange stores it only if no other thread changed the field in between;
                // otherwise the loop retries with the newer value.
                PropertyChangedEventHandler handler = this.onPropertyChanged;
                PropertyChangedEventHandler wasHandler;
                do
                {
                    wasHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(wasHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.onPropertyChanged, newHandler, wasHandler);
                }
                while (handler != wasHandler);
            }
            remove
            {
                PropertyChangedEventHandler handler = this.onPropertyChanged;
                PropertyChangedEventHandler wasHandler;
                do
                {
                    wasHandler = handler;
                    // Removal uses the same compare-and-retry loop as add, so a concurrent add is
                    // not lost.
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(wasHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.onPropertyChanged, newHandler, wasHandler);
                }
                while (handler != wasHandler);
            }
        }

        #endregion

        /// <summary>
        /// Handles selection change in search targets.
        /// </summary>
        /// <param name="sender">Sender of this message.</param>
        /// <param name="e">Event arguments.</param>
        private void listBoxTargets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This loop runs once at most: both paths end in break, and it is used as an if that
            // can exit early.
            while (listBoxTargets.SelectedItem as SearchTarget != null)
            {
                // Selecting the target that is already active does nothing, which avoids a
                // needless restart when the Targets setter selects an item again.
                if (this.searchTarget == ((SearchTarget)listBoxTargets.SelectedItem).Filter)
                {
                    break;
                }

                // The name is remembered so the Targets setter can select the same target again
                // after the array is replaced.
                this.targetName = ((SearchTarget)listBoxTargets.SelectedItem).TargetName;
                this.searchTarget = ((SearchTarget)listBoxTargets.SelectedItem).Filter;
                SetNeedSearchRestart();
                break;
            }
        }

        /// <summary>
        /// Replaces selected result.
        /// </summary>
        /// <param name="sender">The source of event.</param>
        /// <param name="x">Event arguments.</param>
        private void buttonReplace_Click(object sender, RoutedEventArgs x)
        {
            // inReplace stays set until the finally block, so any FilterTextChanged raised by the
            // edit is ignored by OnFilterTextChanged, even if Replacer throws.
            inReplace = true;
            try
            {
                if (this.listBoxResults.SelectedItem is SearchResultDescriptor)
                {
                    var r = this.listBoxResults.SelectedItem as SearchResultDescriptor;
                    if (r.SourceObject is ISearchReplaceTarget)
                    {
                        // Replacer gets every listed match from the same source, not just the
                        // chosen one.
                        var rs = this.GetReplaceableResult(r);
                        Replacer.Replace(r.SourceObject as ISearchReplaceTarget, r, this.textBoxReplace.Text, rs);
                        // The index is read before removal, so the row that moves up into this
                        // slot becomes selected next. For example, replacing item 2 of 5 leaves 4
                        // items and selects the former item 3.
                        var selectedIndex = this.listBoxResults.SelectedIndex;
                        this.Results.Remove(r);
                        // Only this result's share of the filter's reference count is released;
                        // other listed matches from the same source keep the subscription alive.
                        RemoveConverter(r.SourceObject);
                        // When the last row was replaced, the index is out of range and the
                        // selection is left as the list box has it.
                        if (selectedIndex < this.listBoxResults.Items.Count)
                        {
                            this.listBoxResults.SelectedIndex = selectedIndex;
                        }
                    }
                }
            }
            finally
            {
                inReplace = false;
            }
        }

        /// <summary>
        /// Gets replaceable results with respect to given result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>Replaceable result.</returns>
        private List<SearchResultDescriptor> GetReplaceableResult(SearchResultDescriptor result)
        {
            var res = new List<SearchResultDescriptor>();
            foreach (SearchResultDescriptor r in Results)
            {
                if (r.SourceObject != result.SourceObject)
                {
                    continue;
                }

                res.Add(r);
            }

            return res;
        }

        /// <summary>
        /// Replaces all results.
        /// </summary>
        /// <param name="sender">The source of event.</param>
        /// <param name="x">Event arguments.</param>
        private void buttonReplaceAll_Click(object sender, RoutedEventArgs x)
        {
            inReplace = true;
            try
            {
                // Results are grouped by undo manager first, so each document's replacements can
                // be undone as one step.
                var resultsPerManager = this.AggregateUndoManagerResults(this.Results);
                foreach (var resultsPerManagerKey in resultsPerManager.Select(g => g.Key))
                {
                    // Each group is closed when the using block disposes it, even if a replacement
                    // throws. A null key opens no group, because using accepts a null resource.
                    using (var group = resultsPerManagerKey == null ? null : resultsPerManagerKey.BeginGroup())
                    {
                        // All matches are replaced from the list as it stood before the edits,
                        // since inReplace stops per-filter re-searches from changing it meanwhile.
                        foreach (var r in resultsPerManager[resultsPerManagerKey])
                        {
                            if (r.SourceObject is ISearchReplaceTarget)
                            {
                                Replacer.Replace(
                                    r.SourceObject as ISearchReplaceTarget,
                                    r,
                                    this.textBoxReplace.Text,
                                    this.GetReplaceableResult(r));
                            }
                        }
                    }
                }

                // The whole search runs again afterwards, so the list shows what is left to match
                // after the replacements.
                SetNeedSearchRestart();
            }
            finally
            {
                // The flag is cleared even when a replacement throws, so later text changes
                // refresh results again.
                inReplace = false;
            }
        }

        /// <summary>
        /// Aggregates search results per undo manager.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns>Aggregated search result per undo manager.</returns>
        private ILookup<UndoManager, SearchResultDescriptor> AggregateUndoManagerResults(
            ObservableCollection<SearchResultDescriptor> results)
        {
            // Results are keyed by the UndoManager of their source when the source is an
            // IUndoSource, and by null otherwise (a lookup takes a null key). The order of the
            // first result for each manager decides the order in which groups are replaced.
            return results.ToLookup(r => r.SourceObject is IUndoSource ? ((IUndoSource)r.SourceObject).UndoManager : null);
        }

        /// <summary>
        /// This keeps Categories in step with the Topics check box without adding duplicates, then
        /// restarts the search so the change takes effect at once.
        /// </summary>
        private void checkBoxTopicCategory_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkBoxTopicCategory.IsChecked == true)
            {
                if (!this.Categories.Contains(SearchCategory.Topic))
                {
                    this.Categories.Add(SearchCategory.Topic);
                }
            }
            else if (this.Categories.Contains(SearchCategory.Topic))
            {
                this.Categories.Remove(SearchCategory.Topic);
            }

            this.SetNeedSearchRestart();
        }

        /// <summary>
        /// This mirrors the Topics handler for the Notes category; unchecking both boxes leaves
        /// Categories empty for the next Searcher.
        /// </summary>
        private void checkBoxNotesCategory_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkBoxNotesCategory.IsChecked == true)
            {
                if (!this.Categories.Contains(SearchCategory.Notes))
                {
                    this.Categories.Add(SearchCategory.Notes);
                }
            }
            else if (this.Categories.Contains(SearchCategory.Notes))
            {
                this.Categories.Remove(SearchCategory.Notes);
            }

            this.SetNeedSearchRestart();
        }
    }
}
