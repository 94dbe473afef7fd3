using System;
using System.Windows;
using System.Windows.Controls;

namespace MineTro.Gui.ViewModel.NodeParts
{
    /// <summary>
    /// The outline number shown before a topic's text.
    /// </summary>
    public class OutlineNumberPart : INodePart
    {
        public OutlineNumberPart(string number)
        {
            OutlineNumberTextBlock = new TextBlock { Text = number };
            OutlineNumberTextBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        public event EventHandler SizeChanged;

        public TextBlock OutlineNumberTextBlock { get; private set; }

        public FrameworkElement OutlineNumberLabel
        {
            get { return OutlineNumberTextBlock; }
        }

        public Size Size
        {
            get { return OutlineNumberTextBlock.DesiredSize; }
        }

        public Point Location { get; set; }
    }
}
