// Stand-in for Xceed.Wpf.DataGrid.Licenser: holds the licence key that the program hands the grid library.
namespace Xceed.Wpf.DataGrid
{
    public static class Licenser
    {
        /// <summary>
        /// The key the program sets before a grid is shown.
        /// </summary>
        public static string LicenseKey { get; set; }
    }
}
