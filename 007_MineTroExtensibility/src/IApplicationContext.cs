/*
 * Defines what a plugin receives in IPlugin.Initialize: the current document and its lifecycle
 * events, selection and UI services, command bindings, and places to register side panels, GUI
 * commands, ribbon tabs and file converters. GUI commands are registered for a UIArea and read
 * back for that same area through GetGuiCommands, and GuiCommandsChanged is exposed alongside.
 * Plugins reach topic visuals through the InitializeTopicNodeVisual event or through UIProvider.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;

using MineTro.Extensibility.ObjectModel;

#endregion

namespace MineTro.Extensibility {
    public interface IApplicationContext {
        /// <summary>
        /// The property is settable, so the current document can be replaced through the context,
        /// not only observed through the Document events.
        /// </summary>
        IDocument Document { get; set; }
        event EventHandler<DocumentEventArgs> DocumentLoaded;
        event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        event EventHandler<DocumentEventArgs> DocumentClosed;
        event EventHandler<DocumentEventArgs> DocumentCreated;
        event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        event EventHandler ContextClosed;
        bool IsContextActive { get; }
        event EventHandler IsContextActiveChanged;
        bool Activate();
        ISelectionService Selection { get; }
        IUIProvider UIProvider { get; }
        void FocusOnTopic(ITopicNode node);
        IList<NMCommandBinding> CommandBindings { get; }
        /// <summary>
        /// Content is passed as a factory callback rather than as a built element, and the overload
        /// below adds a separate factory for the header.
        /// </summary>
        ISidePanel RegisterSidePanel(string name, Func<UIElement> createContentCallback);
        ISidePanel RegisterSidePanel(string name, Func<UIElement> createHeaderCallback, Func<UIElement> createContentCallback);
        void RegisterGuiCommand(IGuiCommand guiCommand, UIArea targetArea);
        IEnumerable<IGuiCommand> GetGuiCommands(UIArea targetArea);
        event EventHandler GuiCommandsChanged;

        void AddRibbonTab(IRibbonTab tab);

        event EventHandler<TopicNodeVisualEventArgs> InitializeTopicNodeVisual;
        void RegisterImportConverter(IFileConverter converter);
        void RegisterExportConverter(IFileConverter converter);
    }
}
