// Stand-in for Xceed.Wpf.DataGrid.DataGridControl: a list view whose columns are built from Columns
// (header from Title, cell from DisplayMemberBinding, else from FieldName). With AutoCreateColumns
// and no columns it shows the items as a plain list. It never edits, so ReadOnly is only kept.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ListView
    {
        private readonly ObservableCollection<Column> columns = new ObservableCollection<Column>();

        public DataGridControl()
        {
            columns.CollectionChanged += (s, e) => BuildView();
        }

        public ObservableCollection<Column> Columns
        {
            get { return columns; }
        }

        public bool AutoCreateColumns { get; set; }

        public bool ReadOnly { get; set; }

        private void BuildView()
        {
            var view = new GridView();
            foreach (Column column in columns)
            {
                view.Columns.Add(new GridViewColumn
                {
                    Header = column.Title,
                    DisplayMemberBinding = column.DisplayMemberBinding ?? new Binding(column.FieldName)
                });
            }

            View = view;
        }
    }
}
