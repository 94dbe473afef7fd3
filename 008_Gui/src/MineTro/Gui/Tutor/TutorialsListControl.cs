/*
 * Shows each tutorial as a horizontal row holding an image-and-text button and a right-hand tick
 * box, with the row, button and box all tagged with the same TutorialData instance. The tags are
 * how the handlers find the data behind a clicked item. Clicking a button sets SelectedTutorial,
 * which checks only the matching button and raises SelectedTutorialChanged. A user tick or untick
 * rewrites the tutorial's State and writes the updated ID array back to the shared window
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using MineTro.Utils;

namespace MineTro.GUI.Tutor
{
    public partial class TutorialsListControl : UserControl
    {
        #region Construction

        public TutorialsListControl()
        {
            this.InitializeComponent();
        }        

        #endregion

        #region Public Methods

        /// <summary>
        /// A null array leaves the current rows untouched, while an empty array clears them; the
        /// current selection is not reset either way.
        /// </summary>
        public void LoadData(TutorialData[] items)
        {
            if (items != null)
            {
                this.itemPanel1.Items.Clear();
                foreach (TutorialData item in items)
                {
                    this.AddTutorial(item);
                }
            }
        }

        private void AddTutorial(TutorialData item)
        {
            ItemContainer container = new ItemContainer
            {
                Orientation = eOrientation.Horizontal
            };
            
            ButtonItem button = new ButtonItem()
            {
                Text = string.Format("{0}  ", item.Title),
                ImagePosition = eImagePosition.Left,
                Image = item.Image,
                ButtonStyle = eButtonStyle.ImageAndText
            };
            // The box starts ticked only when the tutorial's State is Completed.
            CheckBoxItem box = new CheckBoxItem()
            {
                CheckBoxPosition =  eCheckBoxPosition.Right, Text = "", Checked = item.State == TutorialData.TutorialState.Completed };
            // The handler is attached after Checked is set in the initializer, so that initial
            // value never reaches checkBox_CheckedChanged.
            box.CheckedChanged += new CheckBoxChangeEventHandler(this.checkBox_CheckedChanged);
            box.Tag = item;
            button.Tag = item;
            container.Tag = item;
            container.SubItems.Add(button);
            container.SubItems.Add(box);
            button.Click += new EventHandler(container_Click);         

            this.itemPanel1.Items.Add(container);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the single button tagged with this instance and unchecks every other one, so
        /// passing null unchecks them all.
        /// </summary>
        private void CheckButton(TutorialData data)
        {
            foreach (BaseItem item in this.itemPanel1.Items)
            {
                if (item is ItemContainer)
                {
                    foreach (BaseItem subItem in (item as ItemContainer).SubItems)
                    {
                        if (subItem is ButtonItem)
                        {
                            ButtonItem button = subItem as ButtonItem;
                            // Tag is typed as object, so == compares references, not values.
                            button.Checked = button.Tag == data;
                        }
                    }
                }
            }
        }

        #endregion

        #region Events

        private void container_Click(object sender, EventArgs e)
        {
            if (sender is ButtonItem && (sender as ButtonItem).Tag is TutorialData)
            {
                this.SelectedTutorial = (sender as ButtonItem).Tag as TutorialData;
            }
        }

        void checkBox_CheckedChanged(object sender, CheckBoxChangeEventArgs e)
        {
            // Ticks changed from code are ignored, so only the user's clicks alter the tutorial's
            // State and the saved settings.
            if (e.EventSource == eEventSource.Code)
            {
                return;
            }
            if (sender is CheckBoxItem && (sender as CheckBoxItem).Tag is TutorialData)
            {
                TutorialData data = (sender as CheckBoxItem).Tag as TutorialData;

                data.State = e.NewChecked.Checked ? TutorialData.TutorialState.Completed : TutorialData.TutorialState.NotStarted;

                // Builds a fresh list and assigns the whole array back to the settings. For
                // example, stored ["a","b"] becomes ["b"] after unticking "a".
                List<string> ids = new List<string>();
                ids.AddRange(WindowSettings.Shared.CompletedTutorialIDs);
                if (data.State == TutorialData.TutorialState.Completed)
                {
                    // The Contains guard keeps the IDs unique, so ticking "b" again still leaves
                    // ["b"].
                    if (!ids.Contains(data.ID))
                    {
                        ids.Add(data.ID);
                    }
                }
                else
                {
                    if (ids.Contains(data.ID))
                    {
                        ids.Remove(data.ID);
                    }
                }
                WindowSettings.Shared.CompletedTutorialIDs = ids.ToArray();
            }
        }

        #endregion

        #region Properties

        private TutorialData _selectedTutorial = null;

        public virtual TutorialData SelectedTutorial
        {
            get
            {
                return _selectedTutorial;
            }
            set
            {
                // object.Equals also handles null, so re-selecting the same tutorial neither
                // re-checks the buttons nor raises the event.
                if (object.Equals(_selectedTutorial, value))
                {
                    return;
                }
                _selectedTutorial = value;
                // The buttons are updated before the event fires, so listeners already see the new
                // selection highlighted.
                this.CheckButton(value);
                OnSelectedTutorialChanged(new GenericEventArgs<TutorialData>(value));
            }
        }

        public event EventHandler<GenericEventArgs<TutorialData>> SelectedTutorialChanged;

        protected virtual void OnSelectedTutorialChanged(GenericEventArgs<TutorialData> e)
        {
            // Copying the delegate into a local means an unsubscribe made between the null check
            // and the call cannot cause a null invocation.
            var changed = SelectedTutorialChanged;

            if (changed != null)
                changed(this, e);
        }
        #endregion
    }
}
