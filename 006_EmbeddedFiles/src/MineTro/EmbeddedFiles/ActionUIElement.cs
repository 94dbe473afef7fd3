/*
 * The action item that the plugin adds beside a topic with attachments: an icon button that opens
 * the shared ActionPopup with the list of this topic's embedded files.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MineTro.Common;
using MineTro.Data;
using MineTro.Extensibility;

namespace MineTro.EmbeddedFiles
{
    public class ActionUIElement : Button
    {
        private static ActionPopup popup;
        private readonly EmbeddedFiles plugin;

        public ActionUIElement(EmbeddedFiles plugin, IApplicationContext context, TopicNode node)
        {
            this.plugin = plugin;
            ApplicationContext = context;
            TopicNode = node;
            Content = new Image
            {
                Source = new BitmapImage(new Uri(@"pack://application:,,,/EmbeddedFiles;component/Resources/16.png")),
                Width = 16,
                Height = 16
            };
            ToolTip = LocalizeStringExtension.Localize(@"Embedded Files");
            Click += (s, e) => ShowPopup();
        }

        public static ActionPopup Popup
        {
            get
            {
                if (popup == null)
                {
                    popup = new ActionPopup { Owner = Application.Current.MainWindow };
                    popup.Closed += (s, e) => popup = null;
                }
                return popup;
            }
        }

        public IApplicationContext ApplicationContext { get; private set; }

        public TopicNode TopicNode { get; private set; }

        public void HidePopup()
        {
            Popup.Hide();
        }

        private void ShowPopup()
        {
            Popup.Content = new FileListView(plugin, this);
            Popup.Title = LocalizeStringExtension.Localize(@"Embedded Files");
            Point corner = PointToScreen(new Point(0, ActualHeight));
            Popup.Left = corner.X;
            Popup.Top = corner.Y;
            Popup.Show();
            Popup.Activate();
        }
    }
}
