using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using MineTro.Data;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// Lists the maps of the document in VM by name; the maps selected in the list are the
    /// view model's SelectedMaps.
    /// </summary>
    public class MapSelectionControl : ListBox
    {
        public MapSelectionControl()
        {
            VM = new MapSelectionViewModel();
            SelectionMode = SelectionMode.Multiple;
            DisplayMemberPath = "Name";
            VM.PropertyChanged += OnViewModelPropertyChanged;
            SelectionChanged += (s, e) => VM.SelectedMaps = SelectedItems.Cast<Map>().ToList();
        }

        public MapSelectionViewModel VM { get; private set; }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Document")
                return;
            var selectedMaps = VM.SelectedMaps;
            ItemsSource = VM.Document != null ? VM.Document.Maps : null;
            foreach (Map map in selectedMaps)
                SelectedItems.Add(map);
        }
    }
}
