// Stand-in for DevComponents.WpfRibbon (not served by any registry): a titled group of ribbon
// buttons laid out in a row, with a dialog launcher button that raises LaunchDialog.
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class RibbonBar : HeaderedItemsControl
    {
        public static readonly RoutedEvent LaunchDialogEvent = EventManager.RegisterRoutedEvent("LaunchDialog", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RibbonBar));

        static RibbonBar()
        {
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(RibbonBar), new FrameworkPropertyMetadata(new ItemsPanelTemplate(row)));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            var launcher = new FrameworkElementFactory(typeof(Button));
            launcher.SetValue(ContentControl.ContentProperty, "\u2198");
            launcher.SetValue(DockPanel.DockProperty, Dock.Right);
            launcher.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(OnLauncherClick));
            var footer = new FrameworkElementFactory(typeof(DockPanel));
            footer.AppendChild(launcher);
            footer.AppendChild(header);
            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            root.AppendChild(footer);
            TemplateProperty.OverrideMetadata(typeof(RibbonBar), new FrameworkPropertyMetadata(new ControlTemplate(typeof(RibbonBar)) { VisualTree = root }));
        }

        private static void OnLauncherClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var bar = (RibbonBar)((FrameworkElement)sender).TemplatedParent;
            bar.RaiseEvent(new RoutedEventArgs(LaunchDialogEvent, bar));
        }

        public event RoutedEventHandler LaunchDialog
        {
            add { AddHandler(LaunchDialogEvent, value); }
            remove { RemoveHandler(LaunchDialogEvent, value); }
        }
    }
}
