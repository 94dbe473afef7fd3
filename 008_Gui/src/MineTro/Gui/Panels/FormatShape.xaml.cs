using System;
using System.Windows;
using System.Windows.Controls;
using MineTro.Extensibility;

namespace MineTro.Gui.Panels
{
    /// <summary>
    /// Interaction logic for FormatShape.xaml
    /// </summary>
    public partial class FormatShape
    {
        IApplicationContext context;
        bool isLoaded;

        #region construct

        public FormatShape(IApplicationContext context)
        {
            InitializeComponent();

            this.context = context;
            this.Loaded += (s, e) =>
                {
                    if (!isLoaded)
                    {
                        _numbering.SetApplicationContext(this.context);
                        isLoaded = true;
                    }                    
                };
        }
        #endregion construct


        public void SelectTab(string header)
        {
            if (string.IsNullOrEmpty(header))
                return;
            TabItem ti = findTabItem(header);
            tabControl.SelectedItem = ti;
        }

        private TabItem findTabItem(string header)
        {
            TabItem targetTabItem = null;
            foreach (var obj in tabControl.Items)
            {
                if (obj is TabItem)
                {
                    var ti = obj as TabItem;
                    var t = ti.Tag as string;
                    if (String.Equals(t, header, StringComparison.OrdinalIgnoreCase))
                        targetTabItem = obj as TabItem;
                }
            }
            return targetTabItem;
        }
    }
}
