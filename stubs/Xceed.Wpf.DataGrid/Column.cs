// Stand-in for Xceed.Wpf.DataGrid.Column: one grid column, shown by DataGridControl as a list view column.
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class Column
    {
        /// <summary>
        /// The item property shown when no DisplayMemberBinding is given.
        /// </summary>
        public string FieldName { get; set; }

        public object Title { get; set; }

        public BindingBase DisplayMemberBinding { get; set; }
    }
}
