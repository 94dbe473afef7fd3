// Stand-in for DevComponents.WpfRibbon (not served by any registry): the ribbon's application
// (file) menu, a drop-down button.
namespace DevComponents.WpfRibbon
{
    public class ApplicationMenu : ButtonDropDown
    {
    }
}
