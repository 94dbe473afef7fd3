// Stand-in for DevComponents.WpfRibbon (not served by any registry): the kind of popup a drop-down shows.
namespace DevComponents.WpfRibbon
{
    public enum eDropDownType
    {
        Menu
    }
}
