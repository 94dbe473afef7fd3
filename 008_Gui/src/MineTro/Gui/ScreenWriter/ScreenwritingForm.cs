/*
 * Hosts a screenplay editor and republishes its events as property-change notifications. The Tab
 * and Enter style names are read from the editor on every get and never stored. Selection and text
 * changes announce just those two names, while a selection-style change sends a null name so
 * listeners refresh every property.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Text;

namespace MineTro.GUI.ScreenWriter
{
    /// <summary>
    /// Defines an editor designed for applying the screenplay style directly to text.
    /// </summary>
    public partial class ScreenwritingForm : Form, INotifyPropertyChanged
    {
        public ScreenwritingForm()
        {
            InitializeComponent();

            this.View.SelectionChanged += View_SelectionChanged;
            // Text edits reuse the selection handler, because typing can change which styles Tab
            // and Enter would apply next.
            this.View.TextChanged += View_SelectionChanged;
            this.View.SelectionStyleChanged += View_SelectionStyleChanged;
        }

        private void View_SelectionStyleChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(null);
        }

        private void View_SelectionChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("TabStyle");
            this.OnPropertyChanged("EnterStyle");
        }

        public SWView View
        {
            get { return this.swView1; }
        }

        public string TabStyle
        {
            get
            {
                string tabStyle, enterStyle;
                // One call yields both names, so each getter discards the other value.
                this.View.GetNextStylesName(out tabStyle, out enterStyle);
                return tabStyle;
            }
        }

        public string EnterStyle
        {
            get
            {
                string tabStyle, enterStyle;
                this.View.GetNextStylesName(out tabStyle, out enterStyle);
                return enterStyle;
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                // An ArgumentException thrown by a listener is caught here, so it never reaches
                // the editor event that triggered the notification.
                try
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
                }
                catch (ArgumentException)
                {
                }
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
