/*
 * The tutor's content: the tutorials list on the left and, on the right, the selected tutorial's
 * description above its document, opened in a browser control made when the first tutorial is
 * selected.
 */
using System;
using System.Windows.Forms;
using MineTro.Utils;

namespace MineTro.GUI.Tutor
{
    public class TutorControl : UserControl
    {
        private TutorialData[] _data;
        private readonly TutorialsListControl list = new TutorialsListControl();
        private readonly Label description = new Label();
        private WebBrowser browser;

        public TutorControl()
        {
            list.Dock = DockStyle.Left;
            list.Width = 220;
            list.SelectedTutorialChanged += list_SelectedTutorialChanged;
            description.Dock = DockStyle.Top;
            description.AutoSize = false;
            description.Height = 48;
            description.Padding = new Padding(6);
            Controls.Add(description);
            Controls.Add(list);
        }

        public TutorialData[] Data
        {
            get { return _data; }
            set
            {
                _data = value;
                list.LoadData(value ?? new TutorialData[0]);
            }
        }

        private void list_SelectedTutorialChanged(object sender, GenericEventArgs<TutorialData> e)
        {
            TutorialData tutorial = e.Value;
            description.Text = tutorial == null ? "" : tutorial.Description;
            if (tutorial == null || string.IsNullOrEmpty(tutorial.DocumentUri))
                return;
            if (browser == null)
            {
                browser = new WebBrowser();
                browser.Dock = DockStyle.Fill;
                Controls.Add(browser);
                browser.BringToFront();
            }
            browser.Navigate(tutorial.DocumentUri);
        }
    }
}
