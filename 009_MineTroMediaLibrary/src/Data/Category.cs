using System.ComponentModel;

namespace MineTro.MediaLibrary.Data
{
    /// <summary>
    /// A category the media browsers filter by: the elements name it in their category ids. The
    /// element count is -1 while it waits to be counted again.
    /// </summary>
    public class Category : INotifyPropertyChanged
    {
        private bool? _selected;
        private int _elementCount;

        public string Id { get; set; }

        public string Title { get; set; }

        public bool? Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                FirePropertyChanged("Selected");
            }
        }

        public int ElementCount
        {
            get { return _elementCount; }
            set
            {
                _elementCount = value;
                FirePropertyChanged("ElementCount");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
