// Stand-in for DevComponents.WpfRibbon (not served by any registry): a tool tip with a header line
// above its content.
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class SuperToolTip : ToolTip
    {
        public static readonly DependencyProperty HeaderProperty = HeaderedContentControl.HeaderProperty.AddOwner(typeof(SuperToolTip));

        static SuperToolTip()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.AppendChild(header);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.InfoBrush);
            border.SetValue(Border.PaddingProperty, new Thickness(4));
            border.AppendChild(root);
            TemplateProperty.OverrideMetadata(typeof(SuperToolTip), new FrameworkPropertyMetadata(new ControlTemplate(typeof(SuperToolTip)) { VisualTree = border }));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
