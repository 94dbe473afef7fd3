/*
 * Shows a document's resources in a details ListView with two columns, the resource text and the
 * number of branches that use it, and reports the chosen resource through SelectedItem and
 * SelectedItemChanged. LoadDataFromDocument rebuilds the wrappers and rows in full, and each row's
 * Tag holds its wrapper so that selection and rename events can find the row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Utils;
using System.Drawing;

namespace MineTro.GUI
{
    public class ResourcesListControl : Control
    {
        ListView _listView = new ListView();
        List<NMResourceWrapper> _data = new List<NMResourceWrapper>();

        public ResourcesListControl()
        {
            this.Controls.Add(_listView);
            _listView.Dock = DockStyle.Fill;
            _listView.SelectedIndexChanged += new EventHandler(_listView_SelectedIndexChanged);
            _listView.View = View.Details;
            _listView.FullRowSelect = true;

            _listView.Columns.Add(MsgStr.Resource, 70);
            _listView.Columns.Add(MsgStr.Assigned, 60, HorizontalAlignment.Center);
            _listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _listView.HideSelection = false;
            _listView.MultiSelect = false;
            _listView.Scrollable = true;
            _listView.BorderStyle = BorderStyle.FixedSingle;
        }

        /// <summary>
        /// MultiSelect is off, so the first selected item is the only one; an empty selection sets
        /// SelectedItem to null.
        /// </summary>
        void _listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_listView.SelectedItems.Count > 0)
            {
                this.SelectedItem = (NMResourceWrapper)_listView.SelectedItems[0].Tag;
            }
            else
            {
                this.SelectedItem = null;
            }
        }

        /// <summary>
        /// Each load creates new wrappers, and handlers attached to wrappers from earlier loads are
        /// not removed. The use counts are computed once here and do not change until the next
        /// load.
        /// </summary>
        public void LoadDataFromDocument(NMMapsDoc document)
        {
            _data.Clear();

            if (document != null)
            {
                foreach (NMResource res in document.Resources)
                {
                    _data.Add(new NMResourceWrapper(res));
                }
            }

            _listView.Items.Clear();
            foreach (NMResourceWrapper rw in _data)
            {
                ListViewItem item = new ListViewItem();
                item.Tag = rw;
                item.Text = rw.ToString();
                item.SubItems.Add(rw.GetNumberOfUses(document).ToString());
                // Items.Count is read before the item is added, so it is this row's index: rows 0,
                // 2, 4 and so on are shaded AliceBlue.
                item.BackColor = (_listView.Items.Count % 2 == 0) ? Color.AliceBlue : Color.Transparent;

                _listView.Items.Add(item);

                rw.NameChanged += new EventHandler(item_NameChanged);
            }

            // Sets SelectedItem to the last wrapper without selecting its row in the ListView, so
            // the list shows no highlight until the user clicks.
            if (_data.Count > 0)
                this.SelectedItem = _data[_data.Count - 1];
            else
                this.SelectedItem = null;
        }

        /// <summary>
        /// Finds the row whose Tag is the renamed wrapper and shows the new Name alone, without the
        /// ShortName that ToString added at load time.
        /// </summary>
        void item_NameChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _listView.Items)
            {
                if (item.Tag == sender)
                {
                    if (item.Tag is NMResourceWrapper)
                    {
                        item.Text = (item.Tag as NMResourceWrapper).Name;
                    }
                }
            }
        }

        NMResourceWrapper _selectedItem;
        public virtual NMResourceWrapper SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // NMResourceWrapper does not override Equals, so this compares references, and the
                // event fires only when another wrapper or null is set.
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;

                OnSelectedItemChanged(new GenericEventArgs<NMResourceWrapper>(value));
            }
        }

        protected virtual void OnSelectedItemChanged(GenericEventArgs<NMResourceWrapper> e)
        {
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<NMResourceWrapper>> SelectedItemChanged;
    }
}
