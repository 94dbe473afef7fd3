/*
 * Exposes the enabled plugins as a sequence that can only be read.
 */
#region

using System.Collections.Generic;

#endregion

namespace MineTro.Extensibility {
    public interface IPluginHost {
        IEnumerable<IPlugin> EnabledPlugins { get; }
    }
}
