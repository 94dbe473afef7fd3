using System;
using System.Windows;
using MineTro.Extensibility;
using MineTro.Gui;

namespace MineTro.MainApplication
{
    /// <summary>
    /// A panel that a plug-in registers for the window's side area: a name, a header for its button,
    /// and content that is built the first time it is asked for.
    /// </summary>
    public class SidePanel : ISidePanel
    {
        private readonly UIElement owner;
        private readonly Func<UIElement> createHeaderCallback;
        private readonly Func<UIElement> createContentCallback;
        private UIElement content;

        public SidePanel(UIElement owner, string name, Func<UIElement> createHeaderCallback, Func<UIElement> createContentCallback)
        {
            this.owner = owner;
            Name = name;
            this.createHeaderCallback = createHeaderCallback;
            this.createContentCallback = createContentCallback;
        }

        public string Name { get; private set; }

        public UIElement Content
        {
            get
            {
                if (content == null && createContentCallback != null)
                    content = createContentCallback();
                return content;
            }
        }

        /// <summary>
        /// Builds the button's header; without a header callback the header is the panel's name.
        /// </summary>
        public UIElement CreateHeader()
        {
            return createHeaderCallback != null ? createHeaderCallback() : new System.Windows.Controls.TextBlock { Text = Name };
        }

        /// <summary>
        /// Asks the window that holds the panel to show it.
        /// </summary>
        public void Activate()
        {
            GuiCommands.ActivateSidePanel.Execute(this, owner);
        }
    }
}
