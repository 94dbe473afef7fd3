/*
 * Holds the plug-ins that ship with the program. Each window initializes them once it has
 * appeared; before any plug-in runs, plug-ins are given the GUI's command class to build their
 * ribbon and menu commands with.
 */
using System.Collections.Generic;
using MineTro.Extensibility;
using MineTro.Gui;

namespace MineTro.MainApplication
{
    public class PluginManager
    {
        private static readonly PluginManager shared = new PluginManager();

        private readonly List<IPlugin> enabledPlugins;

        private PluginManager()
        {
            ObjectFactory.CreateGuiCommandFunction = (h, i, c) => new GuiCommand { CreateHeader = h, CreateImage = i, NMCommand = c };
            enabledPlugins = new List<IPlugin>
            {
                new MineTro.EmbeddedFiles.EmbeddedFiles(),
                new MineTro.MediaLibrary.Plugin(),
                new MineTro.ProjectManagement.Plugin(),
                new MineTro.TopicNotes.Plugin()
            };
        }

        public static PluginManager Shared
        {
            get { return shared; }
        }

        public IEnumerable<IPlugin> EnabledPlugins
        {
            get { return enabledPlugins; }
        }
    }
}
