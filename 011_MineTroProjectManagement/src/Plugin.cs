namespace MineTro.ProjectManagement
{
    #region Uses

    using System;

    using MineTro.Common;
    using MineTro.Extensibility;
    using MineTro.ProjectManagement.OnTopicUI;
    using MineTro.Utils;

    #endregion

    /// <summary>
    /// Represents plugin.
    /// </summary>
    public class Plugin : IPlugin, IPluginDescription
    {
        /// <summary>
        /// Gets plugin identifier.
        /// </summary>
        /// <value>Plugin identifier.</value>
        public Guid PluginId
        {
            get
            {
                return new Guid("FC547131-023E-42a7-8E46-C11081D325CF");
            }
        }

        /// <summary>
        /// Gets plugin version.
        /// </summary>
        /// <value>Plugin version.</value>
        public string Version
        {
            get
            {
                return "1.0.0.0";
            }
        }

        /// <summary>
        /// Gets plugin description object. Optional - can return null.
        /// </summary>
        /// <value>The plugin description.</value>
        public IPluginDescription PluginDescription
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Initializes plugin and provides IApplicationContext.
        /// </summary>
        /// <param name="context">The IApplicationContext instance.</param>
        public void Initialize(IApplicationContext context)
        {
            if (Common.Context.Instance.PlatinumFeaturesEnabled)
            {
                context.RegisterSidePanel("Project Management".Localize(), () => this.CreateTooltip(), () => new SidePanel(context));
            }

            new OnTopicUIController(this, context);
        }

        private System.Windows.UIElement CreateTooltip()
        {
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(@"pack://application:,,,/MineTro.ProjectManagement;component/Resources/Images/ProjectManagement.png");
            image.EndInit();

            var toolTip = new System.Windows.Controls.ContentPresenter
            {
                Content = new System.Windows.Controls.Image { Source = image }
            };

            var panel = new System.Windows.Controls.StackPanel();
            panel.Children.Add(new System.Windows.Controls.TextBlock { Text = "Project Management".Localize(), FontWeight = System.Windows.FontWeights.Bold });
            panel.Children.Add(new System.Windows.Controls.TextBlock { Text = "Project Management tools".Localize() });
            toolTip.ToolTip = panel;

            return toolTip;
        }

        #region IPluginDescription Members

        /// <summary>
        /// Gets localized plugin name.
        /// </summary>
        public string Name
        {
            get
            {
                return "Project Management".Localize();
            }
        }

        /// <summary>
        /// Gets localized plugin description.
        /// </summary>
        public string Description
        {
            get
            {
                return "Tools for Project Management".Localize();
            }
        }

        /// <summary>
        /// Gets plugin author.
        /// </summary>
        public string Author
        {
            get
            {
                return "MineTro Inc.";
            }
        }

        /// <summary>
        /// Gets plugin website.
        /// </summary>
        public string Website
        {
            get
            {
                return "http://www.minetro.com";
            }
        }

        /// <summary>
        /// Gets plugin email.
        /// </summary>
        public string EMail
        {
            get
            {
                return "info@minetro.com";
            }
        }

        /// <summary>
        /// Gets plugin logo as 32x32 PNG image.
        /// </summary>
        public byte[] Logo
        {
            get
            {
                return null;
            }
        }

        #endregion
    }
}
