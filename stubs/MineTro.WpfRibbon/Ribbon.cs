// Stand-in for DevComponents.WpfRibbon (not served by any registry): the ribbon, its tabs in a tab
// control, with the application menu shown before the tab headers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevComponents.WpfRibbon
{
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register("ApplicationMenu", typeof(ApplicationMenu), typeof(Ribbon));

        static Ribbon()
        {
            var menu = new FrameworkElementFactory(typeof(ContentPresenter));
            menu.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ApplicationMenuProperty));
            var tabs = new FrameworkElementFactory(typeof(TabPanel));
            tabs.SetValue(Panel.IsItemsHostProperty, true);
            var header = new FrameworkElementFactory(typeof(StackPanel));
            header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            header.AppendChild(menu);
            header.AppendChild(tabs);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.Name = "PART_SelectedContentHost";
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(SelectedContentProperty));
            content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(SelectedContentTemplateProperty));
            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.AppendChild(header);
            root.AppendChild(content);
            TemplateProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Ribbon)) { VisualTree = root }));
        }

        public ApplicationMenu ApplicationMenu
        {
            get { return (ApplicationMenu)GetValue(ApplicationMenuProperty); }
            set { SetValue(ApplicationMenuProperty, value); }
        }
    }
}
