// Stand-in for DevComponents.WpfRibbon (not served by any registry): the header and images a command
// lends to the ribbon buttons that run it.
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    public interface IButtonDropDownCommandExtender
    {
        object Header { get; }

        ImageSource ImageSource { get; }

        ImageSource ImageSmallSource { get; }
    }
}
