// Stand-in for DevComponents.WpfRibbon (not served by any registry): how a ribbon button acts when clicked.
namespace DevComponents.WpfRibbon
{
    public enum eButtonRole
    {
        Button,
        Toggle,
        Menu
    }
}
