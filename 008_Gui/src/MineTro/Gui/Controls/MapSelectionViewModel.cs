using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MineTro.Data;

namespace MineTro.Gui.Controls
{
    /// <summary>
    /// The maps of a document and which of them are picked; a new document starts with all its
    /// maps picked.
    /// </summary>
    public class MapSelectionViewModel : INotifyPropertyChanged
    {
        private Document _document;
        private List<Map> _selectedMaps = new List<Map>();

        public event PropertyChangedEventHandler PropertyChanged;

        public Document Document
        {
            get { return _document; }
            set
            {
                _document = value;
                SelectedMaps = value != null ? value.Maps.ToList() : new List<Map>();
                OnPropertyChanged("Document");
            }
        }

        public List<Map> SelectedMaps
        {
            get { return _selectedMaps; }
            set
            {
                _selectedMaps = value;
                OnPropertyChanged("SelectedMaps");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
