/*
 * Holds a set of media elements and keeps a filtered view of them, matching search text against
 * each element's tags and narrowing by the categories selected in a FilterViewViewModel. A filter
 * change reaches FilterImages, which stores a FilterSnapshot, raises the cancel flag and wakes a
 * background thread. That thread runs the text and category passes, replaces the contents of the
 * output collection, and then recounts elements per category through UpdateFilterView, unless a
 * newer request arrived meanwhile. The tags dictionary, keyed by element id, is locked wherever it
 * is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MineTro.MediaLibrary.Data;
using MineTro.Utils;
using MineTro.Utils.Data;

namespace MineTro.MediaLibrary
{
	public sealed class MediaBrowserViewModel : DependencyObject, IDisposable
	{
		private readonly Thread filterThread;
		/// <summary>
		/// Auto-reset, so several Set calls before the thread wakes yield one pass, which reads the
		/// latest FilterRequest.
		/// </summary>
		private readonly AutoResetEvent threadActivation = new AutoResetEvent(false);

		/// <summary>
		/// Volatile so the flag written by FilterImages on one thread is seen by the filter thread
		/// mid-pass.
		/// </summary>
		private volatile bool shouldCancelActiveSearch;

		private ThreadSafeObservableCollection<Element> filteredItems;
		private FilterViewViewModel filterVM;
		private FilterSnapshot nextFilterRequest;
		private ThreadSafeObservableCollection<Element> unfilteredElements;
		private Dictionary<string, Collection<string>> tags = new Dictionary<string, Collection<string>>();

		public MediaBrowserViewModel()
		{
			UnfilteredElements = new ThreadSafeObservableCollection<Element>();

			filterThread = new Thread(OnFilterThread) {IsBackground = true, Name = "Filter Images"};
			filterThread.Start();
		}

		private FilterSnapshot FilterRequest
		{
			get { return nextFilterRequest; }
			set { nextFilterRequest = value; }
		}

		/// <seealso cref="DependencyProperty"/>
		public static readonly DependencyProperty ElementWidthProperty
			= DependencyProperty.Register(
				"ElementWidth",
				typeof(double),
				typeof(MediaBrowserViewModel),
				new UIPropertyMetadata(64.0));

		/// <seealso cref="DependencyProperty"/>
		public static readonly DependencyProperty ElementHeightProperty
			= DependencyProperty.Register(
				"ElementHeight",
				typeof(double),
				typeof(MediaBrowserViewModel),
				new UIPropertyMetadata(64.0));

		public ThreadSafeObservableCollection<Element> FilteredItems
		{
			get
			{
				// Built on first read from the whole unfiltered set with no search text; later
				// passes replace the contents of the collection passed in their snapshot.
				if (filteredItems == null)
				{
					filteredItems = new ThreadSafeObservableCollection<Element>();

					IEnumerable<Element> results;
					// Filter takes this lock again on the same thread; Monitor locks are
					// reentrant, so this does not block.
					lock (Tags)
					{
						results = Filter(null, UnfilteredElements, Tags);
					}

					foreach (var element in results)
					{
						filteredItems.Add(element);
					}
				}

				return filteredItems;
			}
		}

		public void FilterImages()
		{
			shouldCancelActiveSearch = true;

			// Racy because this is an async update
			FilterRequest = new FilterSnapshot
				{
					Elements = filteredItems,
					Filter = filterVM,
					Unfiltered = UnfilteredElements,
					Tags = Tags
				};
			Thread.MemoryBarrier();
			threadActivation.Set();
		}

		private bool ShouldCancelActiveSearch()
		{
			return shouldCancelActiveSearch;
		}

		/// <summary>
		/// Updates the number of filtered elements picked by each of the current list of filters.
		/// </summary>
		/// <remarks>This method should only be called from the UX thread.</remarks>
		private void UpdateFilterView()
		{
			var categories = new Collection<Category>();
			// Counting works on copies whose order matches FilterVM.Categories, which the index
			// loop at the end relies on.
			foreach (var filter in FilterVM.Categories)
			{
				categories.Add(new Category {ElementCount = filter.ElementCount, Id = filter.Id, Title = filter.Title});
			}

			foreach (var element in FilteredItems)
			{
				// Pairs each of the element's category ids with every copied category and keeps
				// those whose Id equals it.
				var filters =
					from item in element.CategoryIds
					select new {Category = categories, Id = item}
					into results
					from category in results.Category
					where category.Id.Equals(results.Id)
					select category;

				foreach (var category in filters)
				{
					// A count of -1 is lifted to 0 before adding, so a category starting at -1
					// with two matching elements goes -1, 0, 1, 2 and ends at 2.
					if (category.ElementCount == -1)
					{
						category.ElementCount += 1;
					}

					category.ElementCount += 1;
				}
			}

			for (var i = 0; i < FilterVM.Categories.Count; i++)
			{
				// A category still at -1 had no matching elements and is shown as 0.
				FilterVM.Categories[i].ElementCount = categories[i].ElementCount == -1 ? 0 : categories[i].ElementCount;
			}
		}

		private static void Filter(
			ref ThreadSafeObservableCollection<Element> outputItems, ref FilterViewViewModel filters,
			IEnumerable<Element> unfilteredElements, Dictionary<string, Collection<string>> tags)
		{
			IEnumerable<Element> filteredResult;
			lock (tags)
			{
				filteredResult = Filter(filters.FilterText, unfilteredElements, tags);
			}

			// Each cancellation exit returns before outputItems is touched, so the previous
			// results stay in place until a complete pass replaces them.
			if (OperationContext.IsCancelled)
			{
				return;
			}

			var resultsAccumulator = new Collection<Element>();
			var containsCategories = true;

			var activeCategories = new Collection<string>();
			foreach (var category in filters.Categories.Where(v => v.Selected != null && (bool) v.Selected))
			{
				if (OperationContext.IsCancelled)
				{
					return;
				}

				activeCategories.Add(category.Id);
			}

			// With nothing selected, every category id is listed and containsCategories is
			// cleared, so only the text filter decides.
			if (activeCategories.Count == 0)
			{
				foreach (var category in filters.Categories)
				{
					if (OperationContext.IsCancelled)
					{
						return;
					}

					activeCategories.Add(category.Id);
				}

				containsCategories = false;
			}

			foreach (var element in filteredResult)
			{
				if (OperationContext.IsCancelled)
				{
					return;
				}

				// Otherwise an element is kept when it shares at least one id with the selected
				// categories.
				if (!containsCategories || element.CategoryIds.Intersect(activeCategories).Count() > 0)
				{
					resultsAccumulator.Add(element);
				}
			}

			// Clear and refill happen under one lock, so code locking the same collection never
			// sees it half-filled.
			lock (outputItems)
			{
				outputItems.Clear();
				outputItems.AddRange(resultsAccumulator);
			}
		}

		private void OnFilterThread()
		{
			using (var ctx = new OperationContext(ShouldCancelActiveSearch))
			{
				// Blocks until FilterImages signals; each wake runs one pass over the snapshot
				// current at that moment.
				while (threadActivation.WaitOne())
				{
					// So long as this bool is set, interrupt the render thread complete,
					// minus the final UX call.
					shouldCancelActiveSearch = false;

					// The flag is cleared before the snapshot is read, so a FilterImages call
					// during the pass sets it again and the event brings the thread back for that
					// request.
					var activeRequest = FilterRequest;

					var activeFilters = activeRequest.Filter;
					var outputItems = activeRequest.Elements;

					Filter(
						ref outputItems,
						ref activeFilters,
						activeRequest.Unfiltered,
						activeRequest.Tags);

					// A set flag means a newer request arrived during the pass, so the count
					// update is skipped; UpdateFilterView goes through this.Send in line with its
					// UX-thread requirement.
					if (!shouldCancelActiveSearch)
					{
						this.Send(UpdateFilterView);
					}
				}
			}
		}

		public ThreadSafeObservableCollection<Element> UnfilteredElements
		{
			get { return unfilteredElements; }
			private set { unfilteredElements = value; }
		}

		public FilterViewViewModel FilterVM
		{
			get { return filterVM; }
			set
			{
				if (value == null)
				{
					return;
				}

				// The handler moves from the old filter to the new one, so only one source
				// triggers filtering; null is ignored above.
				if (filterVM != null)
				{
					filterVM.FilterChanged -= HandleFilterChanged;
				}

				filterVM = value;

				filterVM.FilterChanged += HandleFilterChanged;
			}
		}

		private void HandleFilterChanged(object sender, EventArgs e)
		{
			FilterImages();
		}

		public Dictionary<string, Collection<string>> Tags
		{
			get { return tags; }
			set { tags = value; }
		}

		/// <summary>
		/// Gets or sets the element width.
		/// </summary>
		/// <value>The width of the element.</value>
		public double ElementWidth
		{
			get { return (double) GetValue(MediaBrowserViewModel.ElementWidthProperty); }
			set { SetValue(MediaBrowserViewModel.ElementWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the height of the element.
		/// </summary>
		/// <value>The height of the element.</value>
		public double ElementHeight
		{
			get { return (double) GetValue(MediaBrowserViewModel.ElementHeightProperty); }
			set { SetValue(MediaBrowserViewModel.ElementHeightProperty, value); }
		}

		public void Dispose()
		{
			threadActivation.Dispose();
		}

		private static bool Filter(Element element, IEnumerable<string> filterStrings, Dictionary<string, Collection<string>> tags)
		{
			lock (tags)
			{
				if (filterStrings != null && filterStrings.Count() > 0)
				{
					// Each element's Id must be a key in tags, or the indexer throws
					// KeyNotFoundException; no lookup happens without filter text.
					var elementTags = tags[element.Id];
					var candidateTags = elementTags.SelectMany(e => e.Split(' '));

					// Every filter word must be a case-insensitive prefix of some space-separated
					// tag word: words red and ca match tags red car, while blue does not.
					if (!filterStrings.All(delegate(string e) { return candidateTags.Where(st => st.ToLower().StartsWith(e.ToLower())).Count() > 0; }))
					{
						return false;
					}
				}
			}

			return true;
		}

		private static IEnumerable<Element> Filter(string inputText, IEnumerable<Element> unfilteredElements,
												   Dictionary<string, Collection<string>> tags)
		{
			// Pull out our array of "tags"
			var filterStrings = string.IsNullOrEmpty(inputText) ? null : inputText.ToLowerInvariant().Split(' ');

			// Accumlate all of the results
			var results = new ThreadSafeObservableCollection<Element>();

			// Iterate over the entire dataset, testing for partial text hits against
			// any of the element tags.
			foreach (var element in unfilteredElements)
			{
				// On cancellation the partial results are returned; the caller checks the flag
				// again before using them.
				if (OperationContext.IsCancelled)
				{
					return results;
				}

				if (Filter(element, filterStrings, tags))
				{
					results.Add(element);
				}
			}

			return results;
		}

		private class FilterSnapshot
		{
			public ThreadSafeObservableCollection<Element> Elements { get; set; }

			public FilterViewViewModel Filter { get; set; }

			public ThreadSafeObservableCollection<Element> Unfiltered { get; set; }

			public Dictionary<string, Collection<string>> Tags { get; set; }
		}
	}
}
