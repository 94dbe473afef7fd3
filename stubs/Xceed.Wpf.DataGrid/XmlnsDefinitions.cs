// Stand-in for the Xceed.Wpf.DataGrid library: the XAML namespace its callers use.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
