/*
 * Shows the branches of a map that match a set of user-chosen filters, and exposes the grid's
 * selection to callers. Each filter control's handler calls Search, which copies the control
 * values into a predicate and hands it to FindAllAsync. A single long-lived background thread then
 * scans Map.AllBranches and feeds the matches into the bound Data collection on the UI thread in
 * batches. Requesting a search while one is running cancels the current scan and restarts it with
 * the newest predicate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using MineTro.Data;
using System.Windows.Threading;
using Xceed.Wpf.DataGrid;

namespace MineTro.GUI
{
	public partial class ProjectReports
	{

		public ProjectReports()
		{
			InitializeComponent();
			// Any change of the grid's SelectedIndex is forwarded as SelectedBranchesChanged.
			DependencyPropertyDescriptor.FromProperty(DataGridControl.SelectedIndexProperty, typeof(Xceed.Wpf.DataGrid.DataGridControl)).AddValueChanged(dataGrid, delegate(object sender, EventArgs e)
			{
				OnSelectedBranchesChanged();
			});

			// Data must exist before DataContext is set and Search runs, because the bindings and
			// the worker thread both use it.
			Data = new ObservableCollection<NMMapBranch>();

			DataContext = this;
			Search();
		}

		public ObservableCollection<NMMapBranch> Data { get; private set; }

		private void Search()
		{
			// Handlers can fire while the control is still being built; until IsInitialized is
			// true, nothing is searched.
			if(!IsInitialized)
				return;

			// Every filter is read into locals here on the UI thread, so the predicate, which runs
			// on the worker thread, touches only captured values and the branch, never the
			// controls.
			bool filterByOverdue = checkBoxOverdue.IsChecked == true;
			bool overdue = false;
			if(comboBoxOverdue.SelectedValue is bool)
				overdue = (bool)comboBoxOverdue.SelectedValue;

			bool filterByComplete = checkBoxComplete.IsChecked == true;
			bool onlyComplete = false;
			if(comboBoxComplete.SelectedValue is bool)
				onlyComplete = (bool)comboBoxComplete.SelectedValue;

			bool filterByInProgress = checkBoxInProgress.IsChecked == true;
			bool inProgress = false;
			if(comboBoxInProgress.SelectedValue is bool)
				inProgress = (bool)comboBoxInProgress.SelectedValue;

			bool filterByMinPriority = checkBoxMinPriority.IsChecked == true;
			int minPriority = (int)numericTextBoxMinPriority.Value.Value;

			bool filterByMaxPriority = checkBoxMaxPriority.IsChecked == true;
			int maxPriority = (int)numericTextBoxMaxPriority.Value.Value;

			bool filterByDueToStartInDays = checkBoxDueToStartInDays.IsChecked == true;
			int days = (int)numericTextBoxDueToStartInDays.Value.Value;

			bool filterByResources = radioButtonSelectedResources.IsChecked == true;

			List<NMResource> resources = new List<NMResource>();
			foreach(object o in listBoxResources.SelectedItems)
			{
				if(o is NMResource)
					resources.Add(o as NMResource);
			}

			FindAllAsync(delegate(NMMapBranch b)
			{
				if(filterByComplete)
				{
					// Complete filter: true keeps only branches at exactly 100 percent, false
					// keeps every other value.
					if(onlyComplete && b.PercentageComplete != 100)
						return false;

					if(!onlyComplete && b.PercentageComplete == 100)
						return false;
				}

				if(filterByOverdue)
				{
					// The overdue filter drops finished branches and those whose EndDate is
					// DateTime.MinValue; true then keeps end dates that have passed, false keeps
					// those still ahead.
					if(b.PercentageComplete == 100)
						return false;

					if(b.EndDate == DateTime.MinValue)
						return false;

					if(overdue)
					{
						if(b.EndDate > DateTime.Now)
							return false;
					}
					else
					{
						if(b.EndDate < DateTime.Now)
							return false;
					}

				}

				if(filterByInProgress)
				{
					if(inProgress)
					{
						// In progress means any percentage other than -1 and 100; false keeps
						// exactly the -1 and 100 branches.
						if(b.PercentageComplete == -1 || b.PercentageComplete == 100)
							return false;
					}

					if(!inProgress)
					{
						if(!(b.PercentageComplete == -1 || b.PercentageComplete == 100))
							return false;
					}
				}

				if(filterByMinPriority)
				{
					// Both priority bounds are inclusive: with min 2 and max 4, priorities 2, 3
					// and 4 pass.
					if(b.Priority < minPriority)
						return false;
				}

				if(filterByMaxPriority)
				{
					if(b.Priority > maxPriority)
						return false;
				}

				if(filterByDueToStartInDays)
				{
					if(b.StartDate == DateTime.MinValue)
						return false;

					// Keeps branches that start between now and the given number of days from now:
					// with days 7, a start 3.5 days ahead passes, while one 8 days ahead or
					// yesterday fails.
					var t = b.StartDate - DateTime.Now;

					if(t.TotalDays < 0 || t.TotalDays > days)
						return false;
				}

				if(filterByResources)
				{
					// A branch passes only if it shares at least one resource with the selection;
					// with no resources selected, Array.Find returns null, so every branch is
					// dropped.
					if(b.AllocatedResources == null || b.AllocatedResources.Length == 0)
						return false;

					var found = Array.Find(resources.ToArray(), delegate(NMResource res)
					{
						return ((IList<NMResource>)b.AllocatedResources).Contains(res);
					});

					if(found == null)
						return false;
				}


				return true;
			});

		}

		/// <summary>
		/// Created on the first search and never ended; later searches reuse it through
		/// _refreshSearch.
		/// </summary>
		Thread searchThread;

		/// <summary>
		/// Set by the UI thread to stop the current scan early; volatile because the worker reads
		/// it inside its loop.
		/// </summary>
		volatile bool _cancel = false;

		private void FindAllAsync(Predicate<NMMapBranch> filter)
		{
			// A worker already exists: store the new predicate, flag cancel and signal the worker
			// to rerun. The barrier makes _filter visible before the signal.
			if(searchThread != null)
			{
				_cancel = true;
				_filter = filter;
				Thread.MemoryBarrier();
				_refreshSearch.Set();
				return;
			}

			_filter = filter;
			// IsBackground lets the process exit even though the loop below never returns.
			searchThread = new Thread(FindAllThreadLoop) { IsBackground = true, Name = "ProjectReportThread" };
			searchThread.Start();
		}

		/// <summary>
		/// Batch posts queued to the dispatcher during one scan; only the worker thread touches
		/// this list.
		/// </summary>
		private List<DispatcherOperation> pendingOperations = new List<DispatcherOperation>();


		/// <summary>
		/// Because this is an AutoResetEvent, several Set calls made before the worker waits
		/// collapse into one rerun, which uses whatever _filter was stored last.
		/// </summary>
		private AutoResetEvent _refreshSearch = new AutoResetEvent(false);

		Predicate<NMMapBranch> _filter;

		private void FindAllThreadLoop()
		{
			do
			{
				// Reset at the start of each pass, so a cancel arriving during this pass breaks
				// its scan and the pending Set triggers the next pass.
				_cancel = false;

				// Invoke at Send priority blocks until Data is empty, so new rows never mix with
				// the previous result.
				Dispatcher.Invoke(DispatcherPriority.Send, new Utils.VoidTarget(delegate()
				{
					Data.Clear();
				}));

				if(Map != null)
				{
					List<NMMapBranch> result = new List<NMMapBranch>();
					foreach(NMMapBranch b in Map.AllBranches())
					{
						if(_cancel)
							break;

						if(_filter(b))
							result.Add(b);

						// Matches are posted in batches of 21 (the flush happens once the count
						// exceeds 20) so the grid fills progressively; the array copy lets result
						// be cleared and reused.
						if(result.Count > 20)
						{
							NMMapBranch[] content = result.ToArray();

							pendingOperations.Add(Dispatcher.BeginInvoke(DispatcherPriority.Background, new Utils.VoidTarget(delegate()
							{
								foreach(NMMapBranch br in content)
									Data.Add(br);
							})));

							result.Clear();
						}
					}

					// Posts the remainder, which may be empty.
					pendingOperations.Add(Dispatcher.BeginInvoke(DispatcherPriority.Background, new Utils.VoidTarget(delegate()
					{
						foreach(NMMapBranch br in result)
							Data.Add(br);
					})));

					// On cancel, queued batches that have not yet run are aborted so stale rows
					// never appear; otherwise the worker waits for all of them before idling.
					foreach(DispatcherOperation op in pendingOperations)
					{
						if(op.Status == DispatcherOperationStatus.Completed)
							continue;
						if(_cancel)
							op.Abort();
						else
							op.Wait();
					}

					pendingOperations.Clear();
				}
			}
			while(_refreshSearch.WaitOne());
		}

		public NMMap Map
		{
			get { return _map; }
			// Assigning a different map restarts the search; assigning the same one does nothing.
			set { if(!Equals(_map, value)) { _map = value; Search(); } }
		}

		private NMMap _map;

		private void buttonSearch_Click(object sender, RoutedEventArgs e)
		{
			Search();
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			Search();
		}

		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			Search();
		}

		/// <summary>
		/// A combo change triggers a search only while its filter's checkbox is checked.
		/// </summary>
		private void comboBoxComplete_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(checkBoxComplete.IsChecked == true)
				Search();
		}

		private void NumericTextBox_ValueChanged(object sender, EventArgs e)
		{
			Search();
		}

		private void radioButtonAnyResource_Checked(object sender, RoutedEventArgs e)
		{
			Search();
		}

		private void radioButtonAnyResource_Unchecked(object sender, RoutedEventArgs e)
		{
			Search();
		}

		/// <summary>
		/// A selection change matters only in selected-resources mode.
		/// </summary>
		private void listBoxResources_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(radioButtonSelectedResources.IsChecked == true)
				Search();
		}

		/// <summary>
		/// Copies only the NMMapBranch items from the grid selection; the array is empty when
		/// nothing is selected.
		/// </summary>
		public NMMapBranch[] SelectedBranches
		{
			get
			{
				List<NMMapBranch> list = new List<NMMapBranch>();
				foreach(object o in dataGrid.SelectedItems)
				{
					if(o is NMMapBranch)
						list.Add(o as NMMapBranch);
				}
				return list.ToArray();
			}
		}

		public event EventHandler SelectedBranchesChanged;

		protected virtual void OnSelectedBranchesChanged()
		{
			if(SelectedBranchesChanged != null)
				SelectedBranchesChanged(this, EventArgs.Empty);
		}

		private void comboBoxInProgress_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(checkBoxInProgress.IsChecked == true)
				Search();
		}

		private void comboBoxOverdue_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(checkBoxOverdue.IsChecked == true)
				Search();
		}

	}

	/// <summary>
	/// Shows bools as the MsgStr.Yes/No texts and passes any other value through unchanged; it is
	/// one-way only, because ConvertBack throws.
	/// </summary>
	public class BooleanToStringConverter : System.Windows.Data.IValueConverter
	{

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if(value is bool)
			{

				if(!(bool)value)
					return MsgStr.No;
				else
					return MsgStr.Yes;
			}

			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}

}
