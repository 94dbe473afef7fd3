/*
 * Registers a notes side panel, a menu command that opens it, and an icon on each topic visual
 * whose topic has notes. Initialize builds the panel, registers it with header and panel
 * factories, hands the resulting reference back to the panel, then adds the menu command and its
 * binding. A nested initializer hooks visual initialization: each visual's icon is kept in step
 * with its topic's notes and resynced on every notes change until the visual is disposed. Clicking
 * an icon selects its node and activates the panel, and hovering shows the notes as rich text.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MineTro.Gui;
using MineTro.Data;
using System.Windows;
using System.Windows.Media;
using MineTro.Extensibility.ObjectModel;
using System.Windows.Documents;
using MineTro.Gui.Controls;

namespace MineTro.TopicNotes
{
    public class Plugin : MineTro.Extensibility.IPlugin, MineTro.Extensibility.IPluginDescription
    {
        /// <summary>
        /// Static, so every plugin instance shares this one command object; the binding added in
        /// Initialize ties it to that instance's panel.
        /// </summary>
        private static MineTro.Extensibility.NMCommand notes = new MineTro.Extensibility.NMCommand();

        private static Guid _pluginId = new Guid("1241BF5D-5B6F-4AFB-A41F-6F598D030396");

        public void Initialize(MineTro.Extensibility.IApplicationContext context)
        {
            SidePanel _sidePanel = new SidePanel(this, context);
            // Header and panel are passed as factories; the panel factory returns the same
            // already-built instance on every call.
            MineTro.Extensibility.ISidePanel _sidePanelReference = context.RegisterSidePanel(this.Name, () => CreatePanelHeader(), () => _sidePanel);

            // The reference only exists after registration, so it is assigned here rather than
            // passed to the panel's constructor.
            _sidePanel.SidePanelReference = _sidePanelReference;

            // Loaded once and captured by the icon factory below, which creates a fresh Image per
            // call because a WPF element can have only one parent.
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/MineTro.TopicNotes;component/Resources/TopicNotes.png");
            bitmap.EndInit();

            var command = MineTro.Extensibility.ObjectFactory.CreateGuiCommand(() => "TOPIC_NOTES_NAME".Localize(), () => { Image image = new Image(); image.Source = bitmap; return image; }, notes);
            context.RegisterGuiCommand(command, MineTro.Extensibility.UIArea.ApplicationAreaMenu);
            // Executing activates the panel; CanExecute is false while no topic node is selected,
            // which disables the menu entry.
            context.CommandBindings.Add(new MineTro.Extensibility.NMCommandBinding(notes, (sender, args) => _sidePanelReference.Activate(), (sender, args) => args.CanExecute = !context.Selection.SelectedTopicNodes.IsEmpty()));

            // The instance is not stored; it stays reachable through the event handler its
            // constructor subscribes.
            new PluginInitializer(this, context, _sidePanelReference);
        }

        /// <summary>
        /// Builds the panel header as the plugin image with a tooltip showing the bold name above
        /// the description.
        /// </summary>
        private UIElement CreatePanelHeader()
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/MineTro.TopicNotes;component/Resources/TopicNotes.png");
            bitmap.EndInit();

            var presenter = new ContentPresenter();
            presenter.Content = new Image { Source = bitmap };

            var tooltip = new StackPanel();
            tooltip.Children.Add(new TextBlock { Text = Name, FontWeight = FontWeights.Bold });
            tooltip.Children.Add(new TextBlock { Text = Description });

            presenter.ToolTip = tooltip;
            return presenter;
        }

        private class PluginInitializer
        {
            private MineTro.Extensibility.IApplicationContext _context;
            private MineTro.Extensibility.ISidePanel _sidePanel;
            private static SidePanel _panel = new SidePanel();
            private MineTro.Extensibility.IPlugin _plugin;

            public PluginInitializer(MineTro.Extensibility.IPlugin plugin, MineTro.Extensibility.IApplicationContext context, MineTro.Extensibility.ISidePanel sidePanel)
            {
                _plugin = plugin;
                _context = context;
                _sidePanel = sidePanel;
                context.InitializeTopicNodeVisual += new EventHandler<MineTro.Extensibility.TopicNodeVisualEventArgs>(context_InitializeTopicNodeVisual);
            }

            private void context_InitializeTopicNodeVisual(object sender, MineTro.Extensibility.TopicNodeVisualEventArgs args)
            {
                UpdateActionItem(args.Visual);

                // Only a concrete data topic exposes NotesChanged; other topics get the one icon
                // check above and are never resynced.
                if ((args.Visual.TopicNode.Topic as MineTro.Data.Topic) != null)
                {
                    var topic = (MineTro.Data.Topic)args.Visual.TopicNode.Topic;

                    EventHandler handler = (s, e) =>
                    {
                        UpdateActionItem(args.Visual);
                    };

                    topic.NotesChanged += handler;
                    // Removing the handler when the visual is disposed keeps the topic from
                    // holding the dead visual alive.
                    args.Visual.Disposing += (s, e) => topic.NotesChanged -= handler;
                }
            }

            /// <summary>
            /// Makes icon presence match HasNotes and is safe to repeat: with notes it adds an icon
            /// only if none exists, so two notes changes in a row add one icon; without notes it
            /// removes every icon this plugin added.
            /// </summary>
            private void UpdateActionItem(MineTro.Extensibility.ITopicNodeVisual visual)
            {
                ITopic topic = visual.TopicNode.Topic;

                bool hasNotes =
                    topic != null && 
                    topic is MineTro.Data.Topic && ((MineTro.Data.Topic)topic).HasNotes;

                MineTro.Extensibility.IActionItem item = visual.GetActionItems(_plugin).FirstOrDefault();

                if (hasNotes)
                {
                    if(item == null)
                        visual.AddActionItem(_plugin, CreateIcon(_context, visual.TopicNode, _sidePanel));
                }
                else
                {
                    // ToArray copies the items first, so removing them does not alter the sequence
                    // being enumerated.
                    foreach (var i in visual.GetActionItems(_plugin).ToArray())
                        i.Remove();
                }
            }

            private UIElement CreateIcon(MineTro.Extensibility.IApplicationContext context, MineTro.Extensibility.ObjectModel.ITopicNode node, MineTro.Extensibility.ISidePanel sidePanel)
            {
                MineTro.Data.TopicNode topicNode = node as MineTro.Data.TopicNode;

                var _ = _panel; //THIS LINE WAS ADDED TO ENSURE THAT THE XAML INITIALIZATION DOES NOT OCCUR IN A BACKGROUND THREAD.

                var button = new Button();
                button.Template = System.Windows.Application.Current.FindResource("Icon_Template") as ControlTemplate;

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/MineTro.TopicNotes;component/Resources/TopicNotes.png");
                bitmap.EndInit();

                // The fixed 16 by 16 grid sets the icon size regardless of the bitmap's own pixel
                // size.
                var grid = new Grid() { Width = 16, Height = 16 };
                grid.Children.Add(new Image { Source = bitmap });

                button.Content = grid;
                button.Click += (s, e) =>
                {
                    // Select related topic node before activating the side panel.
                    MineTro.Extensibility.ExtensionMethods.Select(context.Selection, node);

                    sidePanel.Activate();
                };

                var tooltip = new System.Windows.Controls.ToolTip();

                // Caps the tooltip at 256 by 256 so long notes do not produce an oversized popup.
                var border = new Border { MaxHeight = 256, MaxWidth = 256 };

                tooltip.Content = border;
                tooltip.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                // Notes are converted each time the tooltip opens, so it shows the current notes
                // without rebuilding the icon.
                tooltip.Opened += (sender, e) => 
                {
                    TextBlock block = new TextBlock();
                    block.FlowDirection = System.Windows.FlowDirection.LeftToRight;

                    block.Inlines.AddRange( new NMRichTextConverter(null, false).XmlToInlines(topicNode.Topic.Notes) );

                    border.Child = block;
                };
                button.ToolTip = tooltip;
                return button;
            }
        }

        public MineTro.Extensibility.IPluginDescription PluginDescription { get { return this; } }

        public Guid PluginId { get { return _pluginId; } }

        public string Version { get { return "3.0.1"; } }

        public string Author { get { return "Example Software Ltd"; } }

        public string Description { get { return "TOPIC_NOTES_DESCRIPTION".Localize(); } }

        public string EMail { get { return "support@vendor.example"; } }

        public byte[] Logo { get { return null; } }

        public string Name { get { return "TOPIC_NOTES_NAME".Localize(); } }

        public string Website { get { return "www.vendor.example"; } }
    }
}
