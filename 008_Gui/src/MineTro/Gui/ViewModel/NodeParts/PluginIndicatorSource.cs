using System;
using System.Linq;
using System.Windows;
using MineTro.Extensibility;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

namespace MineTro.Gui.ViewModel.NodeParts
{
    /// <summary>
    /// The node part that holds the indicators plug-ins add to a topic; they are shown side by
    /// side, so the part is as wide as all of them and as high as the highest.
    /// </summary>
    public class PluginIndicatorSource : INodePart
    {
        private readonly NMList<IPluginIndicator> _pluginIndicators = new NMList<IPluginIndicator>();

        public PluginIndicatorSource()
        {
            _pluginIndicators.ItemAdded += (s, e) => SizeChanged.RaiseEvent(this, EventArgs.Empty);
            _pluginIndicators.ItemRemoved += (s, e) => SizeChanged.RaiseEvent(this, EventArgs.Empty);
        }

        public NMList<IPluginIndicator> PluginIndicators
        {
            get { return _pluginIndicators; }
        }

        public Size Size
        {
            get
            {
                var size = new Size();
                foreach (UIElement indicator in _pluginIndicators.Select(p => p.Indicator).Where(i => i != null))
                {
                    indicator.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    size.Width += indicator.DesiredSize.Width;
                    size.Height = Math.Max(size.Height, indicator.DesiredSize.Height);
                }
                return size;
            }
        }

        public Point Location { get; set; }

        public event EventHandler SizeChanged;
    }
}
