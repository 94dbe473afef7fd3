/*
 * Shows a filtered list of task topics from the current document and exports that list to a
 * delimited file. The constructor stores the application context, publishes the document's project
 * resources under the ProjectResources key, then calls Refresh. Refresh turns the filter controls
 * into a list of predicates, chains them onto the topic query and stores the resulting list under
 * the NodesAndTasks key. The export handler later reads that stored list back. Filter, selection
 * and refresh events all re-run Refresh.
 */
namespace MineTro.ProjectManagement
{
    #region Uses

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using Microsoft.Win32;

    using MineTro.Data;
    using MineTro.Data.ProjectManagement;
    using MineTro.Extensibility;
    using MineTro.Extensibility.ObjectModel;
    using MineTro.Utils;
    using MineTro.Wpf.Controls;

    using Xceed.Wpf.DataGrid;

    #endregion

    /// <summary>
    /// Represents a project report window
    /// </summary>
    public partial class ProjectReportWindow
    {
        #region Constants

        /// <summary>
        /// Keys into this window's Resources dictionary; NodesAndTasks also holds the last filtered
        /// list, which export reads back.
        /// </summary>
        private const string ProjectResources = @"ProjectResources";
        private const string NodesAndTasks = @"NodesAndTasks";

        #endregion

        #region Fields

        private IApplicationContext applicationContext;

        #endregion

        #region Init

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public ProjectReportWindow(IApplicationContext applicationContext)
        {
            this.InitializeComponent();
            // Copies the main window's icon, so Application.Current.MainWindow must already exist
            // when this window is built.
            this.Icon = Application.Current.MainWindow.Icon;

            this.ApplicationContext = applicationContext;
            // Project resources are published before the first Refresh, which then adds the
            // filtered task list under its own key.
            this.FillProjectResourcesAndAddToResources();
            this.Refresh();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current application context.
        /// </summary>
        /// <value>
        /// The application context.
        /// </value>
        private IApplicationContext ApplicationContext
        {
            get { return this.applicationContext; }
            set { this.applicationContext = value; }
        }

        #endregion

        #region Event Handlers

        private void FilterChanged(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void FillProjectResourcesAndAddToResources()
        {
            // If the document is not the concrete Document type, nothing is published and the
            // method returns without error.
            var document = this.ApplicationContext.Document as Document;
            if (document == null)
            {
                return;
            }

            this.FillProjectResourcesAndAddToResources(ProjectResources, document.ProjectResources);
        }

        private void FillProjectResourcesAndAddToResources(string key, object resource)
        {
            // Adds the key on first use and overwrites it on later calls, so each Refresh replaces
            // the previous task list.
            if (this.Resources[key] == null)
            {
                this.Resources.Add(key, resource);
            }
            else
            {
                this.Resources[key] = resource;
            }
        }

        /// <summary>
        /// With no context it returns before storing anything, so export then finds no list and
        /// does nothing.
        /// </summary>
        private void Refresh()
        {
            // supposed to filter the list

            if (this.ApplicationContext == null)
            {
                return;
            }

            // The query is deferred; each predicate is chained onto it below, and nothing is
            // evaluated until the list is built at the end.
            var topics = this.ApplicationContext.Document.Topics.Select(t => t as Topic);
            // A task is kept only if every predicate holds; the first predicate always drops
            // topics whose task data is empty.
            var funcs = new List<Func<Topic, bool>>();

            // standard filter
            funcs.Add((t) => !t.TaskData.IsEmptyTask());

            if (this.cbFilterComplete.IsChecked == true)
            {
                // In each mode combo box, index 0 selects the negated test and any other index
                // selects the positive one.
                if (this.cbbCompleteFilterMode.SelectedIndex == 0)
                {
                    // not completed: less than 100
                    funcs.Add((t) => t.TaskData.PercentComplete < 100);
                }
                else
                {
                    // completed: exactly 100
                    funcs.Add((t) => t.TaskData.PercentComplete == 100);
                }
            }


            if (this.cbFilterOverdue.IsChecked == true)
            {
                if (this.cbbOverdueFilterMode.SelectedIndex == 0)
                {
                    // Not overdue means no end time set (DateTime.MinValue) or an end time still
                    // ahead, for unfinished tasks only; e.g. a task ending yesterday at 80 % fails
                    // this test and passes the overdue one.
                    funcs.Add((t) => (t.TaskData.EndTime == DateTime.MinValue || DateTime.Now <= t.TaskData.EndTime) && t.TaskData.PercentComplete < 100);
                }
                else
                {
                    // overdue: finish time is set and is smaller than current time
                    funcs.Add((t) => (t.TaskData.EndTime != DateTime.MinValue && DateTime.Now > t.TaskData.EndTime) && t.TaskData.PercentComplete < 100);
                }
            }

            if (this.cbFilterInProgress.IsChecked == true)
            {
                // Under the in-progress test, a task at 0 % counts as in progress; the negated
                // test keeps only values below 0 or exactly 100.
                if (this.cbbInProgressFilterMode.SelectedIndex == 0)
                {
                    // not in progress: completed less than 0 or completed 100 %
                    funcs.Add((t) => t.TaskData.PercentComplete < 0 || t.TaskData.PercentComplete == 100);
                }
                else
                {
                    // in progress: completed greater or equal than 0 but less than 100
                    funcs.Add((t) => t.TaskData.PercentComplete >= 0 && t.TaskData.PercentComplete < 100);
                }
            }

            // An empty number box counts as 0; e.g. with the max filter checked and the box empty,
            // only priorities at or below 0 remain.
            if (this.cbFilterMaxPriority.IsChecked == true)
            {
                // priority: smaller then max one
                funcs.Add((t) => t.TaskData.Priority <= (int)this.ntbMaxPriority.Value.GetValueOrDefault());
            }

            if (this.cbFilterMinPriority.IsChecked == true)
            {
                // priority: greater then min one
                funcs.Add((t) => t.TaskData.Priority >= (int)this.ntbMinPriority.Value.GetValueOrDefault());
            }

            if (this.cbFilterDueToStartIn.IsChecked == true)
            {
                // The window end is fixed when Refresh runs, while the start is today's date at
                // test time; both compare dates only. With 3 entered on a Monday, tasks starting
                // Monday through Thursday pass.
                var lastDate = DateTime.Now.AddDays((double)(this.ntbDueToStartIn.Value ?? 0));
                funcs.Add((t) =>
                {
                    var currentDate = DateTime.Now;
                    return currentDate.Date <= t.TaskData.StartTime.Date && t.TaskData.StartTime.Date <= lastDate.Date;
                });
            }

            if (this.rbSelectedResource.IsChecked == true)
            {
                // Resource IDs are captured once. A task passes if IndexOf finds at least one of
                // them in its AssignedResources. A null AssignedResources, or an empty selection,
                // rejects the task.
                var assignedResources = this.GetCheckedResources();
                funcs.Add((t) => assignedResources.Count(s => t.TaskData.AssignedResources != null && t.TaskData.AssignedResources.IndexOf(s) >= 0) > 0);
            }

            foreach (var func in funcs)
            {
                topics = topics.Where(func);
            }

            // Building the list runs all chained predicates now, against the control values as
            // they are at this moment.
            this.FillProjectResourcesAndAddToResources(NodesAndTasks, new List<Topic>(topics));
        }

        private string[] GetCheckedResources()
        {
            var data = new List<string>();
            // The foreach casts each selected item to ProjectResource, so every item in the list
            // box must be of that type.
            foreach (ProjectResource r in this.lbResources.SelectedItems)
            {
                data.Add(r.ResourceID);
            }

            return data.ToArray();
        }

        private void OnResourcesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection changes only matter when filtering by selected resource, so other modes
            // skip the refresh.
            if (this.rbSelectedResource.IsChecked != true)
            {
                return;
            }

            this.Refresh();
        }

        private void RefreshClick(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void btExportToCSV_Click(object sender, RoutedEventArgs e)
        {
            // Exports exactly the list stored by the last Refresh. If no list was stored, the
            // handler returns.
            var resource = this.Resources[NodesAndTasks] as List<Topic>;
            if (resource == null)
            {
                return;
            }

            var saveFileDialog = new SaveFileDialog();

            saveFileDialog.AddExtension = true;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.DefaultExt = ".csv";
            // All four extensions share one filter entry; whichever is chosen, the content written
            // is the same semicolon-delimited text.
            saveFileDialog.Filter = "Comma Separated Values (CSV), MS Excel Workbook (Excel 2003, XLS), MS Excel Workbook (Excel 2007, XLSX), Text Document (Tab delimited, TXT)|*.csv;*.xls;*.xlsx;*.txt";

            var dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult != true)
            {
                return;
            }

            try
            {
                this.ExportTasks(resource, saveFileDialog.FileName);
            }
            catch (Exception ex)
            {
                // Any exception from deleting or writing the file is shown in a message box
                // instead of propagating.
                MessageBox.Show("Error during exporting tasks to CSV: ".Localize() + ex.Message);
            }
        }

        /// <summary>
        /// The header uses the grid's column titles, while each row always holds the six GetData
        /// values. The two line up only while the grid has those six columns in that order.
        /// </summary>
        private void ExportTasks(List<Topic> tasks, string fileName)
        {
            // delete old
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }

            // create new
            using (var file = new System.IO.StreamWriter(fileName, false))
            {
                var first = true;
                foreach (Column column in this.dataGrid.Columns)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        // The separator is written before every title except the first.
                        file.Write(";");
                    }

                    file.Write(column.Title.ToString());
                }

                file.WriteLine();

                foreach (var task in tasks)
                {
                    // Six fields per row, matching cases 0 through 5 of GetData.
                    for (int i = 0; i < 6; i++)
                    {
                        if (i > 0)
                        {
                            file.Write(";");
                        }

                        file.Write(QuoteCsv(this.GetData(task, i)));
                    }

                    file.WriteLine();
                }
            }
        }

        private string GetData(Topic task, int column)
        {
            switch (column)
            {
                case 0:
                    return task.PlainText;

                case 1:
                    return task.TaskData.Priority.ToString();

                case 2:
                    // Duration and unit joined by a space; e.g. a duration of 3 gives "3 "
                    // followed by the unit's text.
                    return string.Format("{0} {1}", task.TaskData.Duration, task.TaskData.DurationUnit);

                case 3:
                    // An unset start time (DateTime.MinValue) exports as an empty cell; otherwise
                    // it is the short date and time in the current culture.
                    return task.TaskData.StartTime == DateTime.MinValue ? string.Empty : string.Format("{0} {1}", task.TaskData.StartTime.ToShortDateString(), task.TaskData.StartTime.ToShortTimeString());

                case 4:
                    return task.TaskData.EndTime == DateTime.MinValue ? string.Empty : string.Format("{0} {1}", task.TaskData.EndTime.ToShortDateString(), task.TaskData.EndTime.ToShortTimeString());

                case 5:
                    return string.Format("{0} %", task.TaskData.PercentComplete);
            }

            // Any column index outside 0 to 5 yields an empty cell.
            return string.Empty;
        }

        private static string QuoteCsv(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Values without a semicolon, quote or line break are written unchanged.
            if (value.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0)
            {
                return value;
            }

            // Other values are wrapped in quotes with inner quotes doubled; e.g. a;"b becomes
            // "a;""b".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        #endregion
    }
}
