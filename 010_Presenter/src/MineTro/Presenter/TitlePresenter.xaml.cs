/*
 * Builds a title block for display or printing: a wrapping main title and an optional smaller
 * subtitle, drawn in black for print and in translucent white otherwise. The viewbox is kept at
 * half the control's width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MineTro.Utils;
using MineTro.Wpf;

namespace MineTro.Presenter
{
    /// <summary>
    /// Interaction logic for TitlePresenter.xaml
    /// </summary>
    public partial class TitlePresenter : UserControl
    {
        public TitlePresenter(string title, string subTitle = null, bool createForPrinting = false)
        {
            InitializeComponent();

            // FromScRgb takes alpha first, so the screen colour is white at 80% opacity.
            var baseColor = createForPrinting ? Colors.Black : Color.FromScRgb(0.8f, 1, 1, 1);
            var solidColorBrush = new SolidColorBrush(baseColor);
            // The brush is frozen so both text blocks can share it without change tracking.
            solidColorBrush.Freeze();
            var textBlockMainTitle = new TextBlock(new Run(title)) { Foreground = solidColorBrush, TextWrapping=TextWrapping.Wrap};
            mainTitleContainer.Content = textBlockMainTitle;
            // A null or empty subtitle leaves the subtitle container without new content.
            if (!string.IsNullOrEmpty(subTitle))
            {
                this.subTitleContainer.Content = new TextBlock(new Run(subTitle)) { Foreground = solidColorBrush, FontSize = 7, TextWrapping = TextWrapping.Wrap };
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // For example, a control 600 wide gets a viewbox 300 wide.
            viewbox.Width = sizeInfo.NewSize.Width*0.5;
        }
        
    }
}
