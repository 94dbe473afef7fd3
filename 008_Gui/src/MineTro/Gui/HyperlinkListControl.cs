using System;
using System.Windows.Forms;
using MineTro.Data;
using MineTro.Utils;

namespace MineTro.GUI
{
    /// <summary>
    /// Lists a branch's hyperlinks and follows changes to them; picking one raises
    /// SelectedHyperlinkChanged, except between BeginUpdate and EndUpdating.
    /// </summary>
    public class HyperlinkListControl : ListBox
    {
        NMMapBranch _branch;
        bool _updating;

        public event EventHandler<GenericEventArgs<NMHyperlink>> SelectedHyperlinkChanged;

        public NMHyperlink SelectedHyperlink
        {
            get { return SelectedItem as NMHyperlink; }
            set { SelectedItem = value; }
        }

        public void EditBranch(NMMapBranch branch)
        {
            if (_branch != null)
                _branch.Hyperlinks.ListChanged -= Hyperlinks_ListChanged;
            _branch = branch;
            _branch.Hyperlinks.ListChanged += Hyperlinks_ListChanged;
            Reload();
        }

        public new void BeginUpdate()
        {
            _updating = true;
            base.BeginUpdate();
        }

        public void EndUpdating()
        {
            base.EndUpdate();
            _updating = false;
        }

        void Hyperlinks_ListChanged(object sender, EventArgs e)
        {
            NMHyperlink selected = SelectedHyperlink;
            Reload();
            if (selected != null && Items.Contains(selected))
                SelectedHyperlink = selected;
        }

        void Reload()
        {
            Items.Clear();
            foreach (NMHyperlink link in _branch.Hyperlinks)
                Items.Add(link);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (!_updating && SelectedHyperlinkChanged != null)
                SelectedHyperlinkChanged(this, new GenericEventArgs<NMHyperlink>(SelectedHyperlink));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _branch != null)
                _branch.Hyperlinks.ListChanged -= Hyperlinks_ListChanged;
            base.Dispose(disposing);
        }
    }
}
