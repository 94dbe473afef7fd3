using System;
using System.Windows;

namespace MineTro.Gui.ViewModel.NodeParts
{
    public enum PartsEnum
    {
        None,
        Text,
        OutlineNumber,
        Adornments,
        PriorityIcon,
        PercentageCompleteIcon,
        SeparateLine,
        CheckBox,
        PluginIndicators,
        LeftImage,
        TopImage,
        RightImage,
        BottomImage,
        ActionItems,
        TopPlugInPanels,
        BottomPlugPanels,
        PluginIndicatorPanel,
        Expander
    }

    public interface INodePart
    {
        /// <summary>
        /// Default size will be zero
        /// 
        /// No part will layout itself based on transform
        /// For example: if two nodes have different stretch; they have must have different size
        /// 
        /// So, insteading of using innerButton.LayoutTransform = new ScaleTransform()
        /// We should do: innerButton.Width = this.Width * 1.5    
        /// 
        /// SetBinding might be a good way to do it               
        /// </summary>        
        Size Size { get; }

        Point Location { get; set; }

        event EventHandler SizeChanged;
    }
}
