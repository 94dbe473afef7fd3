/*
 * Defines a plugin identified by a Guid and a version string, which receives the host's
 * IApplicationContext through Initialize.
 */
#region

using System;

#endregion

namespace MineTro.Extensibility {
    public interface IPlugin {
        Guid PluginId { get; }
        string Version { get; }
        IPluginDescription PluginDescription { get; }
        void Initialize(IApplicationContext context);
    }
}
