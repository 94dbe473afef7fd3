using System;
using MineTro.Data;
using MineTro.Utils.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using MineTro.Utils.Logging;
using System.Windows;
using MineTro.Gui.View;
using System.Windows.Input;
using System.Windows.Threading;
using MineTro.Utils;


namespace MineTro.Gui.Presentation
{
    public class SlideList : ListBox, IDisposable
    {
        #region Private fields


        private ScrollViewer _scrollView;



        private Point? _startDrag;
        private SlideScrollIndicator _adorner;
        private MineTro.Data.PresentationSlide _currentDragDropSlide;
        private bool _currentDragDropIsbefore;
        private Document _currentDocument;
        private NMList<MineTro.Data.PresentationSlide> _internalList;
        private DateTime _lastScroll;
        private readonly TimeSpan _minScrollPeriod = TimeSpan.FromMilliseconds(300);
        #endregion

        public static readonly MineTro.Data.PresentationSlide SlideForCreateNewSlide = new MineTro.Data.PresentationSlide();



        public ScrollViewer ScrollView
        {
            get
            {
                return this._scrollView;
            }

            private set
            {
                this._scrollView = value;


            }
        }

        #region Constructor

        public SlideList()
        {
            AllowDrop = true;
            Loaded += Loaded_Handler;
            IsVisibleChanged += (sender, e) => Loaded_Handler(sender, null);
            SelectionChanged += SlideList_SelectionChanged;
            DataContextChanged += SlideList_DataContextChanged;
            


        }

        void SlideList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var view = getDocumentView();
            if (view != null)
            {
                view.DocumentChanged += View_DocumentChanged;
                if (view.Document != null)
                    SetupDocumentEvents(view.Document);
            }
        }

        void View_DocumentChanged(object sender, RoutedPropertyChangedEventArgs<Document> e)
        {
            Document newDoc = e.NewValue;

            SetupDocumentEvents(newDoc);
        }

        private void SetupDocumentEvents(Document newDoc)
        {
            if (_currentDocument != null)
            {
                _currentDocument.View.CurrentPresentationSlideChanged -= ViewCurrentPresentationSlideChanged;

                _currentDocument.PresentationSlides.ItemAdded -= PresentationSlides_Added;
                _currentDocument.PresentationSlides.ListChanged -= PresentationSlides_OnListChanged;
            }

            _currentDocument = null;

            if (newDoc != null)
            {
                _currentDocument = newDoc;

                _currentDocument.View.CurrentPresentationSlideChanged += ViewCurrentPresentationSlideChanged;

                _currentDocument.PresentationSlides.ItemAdded += PresentationSlides_Added;
                _currentDocument.PresentationSlides.ListChanged += PresentationSlides_OnListChanged;

                _internalList = new NMList<MineTro.Data.PresentationSlide>(newDoc.Document.PresentationSlides);

                fillInternalList();

                ItemsSource = _internalList;
            }
        }

        void PresentationSlides_OnListChanged(object sender, EventArgs e)
        {
            fillInternalList();
        }

        private void fillInternalList()
        {
            for (int i = 0; i < _currentDocument.PresentationSlides.Count; i++)
            {
                if (i > _internalList.Count - 1)
                    _internalList.Add(_currentDocument.PresentationSlides[i]);
                else
                {
                    var item = _internalList[i];
                    var newItem = _currentDocument.PresentationSlides[i];
                    if (item != newItem)
                    {
                        _internalList[i] = newItem;
                    }

                }
            }

            for (int i = _internalList.Count - 1; i >= _currentDocument.PresentationSlides.Count; i--)
            {
                _internalList.RemoveAt(i);
            }

            _internalList.Add(SlideForCreateNewSlide);
        }

        private void SlideList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var slide = e.AddedItems.Count > 0 ? e.AddedItems[0] as MineTro.Data.PresentationSlide : null;
            if (slide != null)
                PresentationCommands.SelectPresentationSlide.Execute(slide, null);

        }
        #endregion



        private void Loaded_Handler(object sender, RoutedEventArgs e)
        {
            if (_adorner == null && IsVisible)
            {
                _adorner = new SlideScrollIndicator(this);
                _adorner.Visibility = Visibility.Hidden;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                layer.Add(_adorner);
            }
        }

        void PresentationSlides_Added(object sender, GenericEventArgs<MineTro.Data.PresentationSlide> e)
        {
            _internalList.Insert(_currentDocument.PresentationSlides.IndexOf(e.Value), e.Value);
            SelectedValue = e.Value;
            BringIndexToView(SelectedIndex);
        }

        private void BringIndexToView(int i)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
            {
                try
                {
                    int count = Items.Count;

                    if (count == 0)
                        return null;

                    if (i < 0)
                        this.ScrollIntoView(Items[0]);
                    else if (i < count)
                        this.ScrollIntoView(Items[i]);
                    else
                        this.ScrollIntoView(Items[count - 1]);
                }
                catch (Exception e)
                {
                    Logger.Shared.Log(LogSeverity.Error, "Exception: {0}", e);
                }

                return null;
            }), null);
        }

        void ViewCurrentPresentationSlideChanged(object sender, GenericEventArgs<MineTro.Data.PresentationSlide> e)
        {
            this.SelectedItem = e.Value;
        }

        #region Drag and Drop

        protected override void OnDrop(DragEventArgs e)
        {
            _adorner.Visibility = Visibility.Hidden;

            if (_currentDragDropSlide == null)
                return;

            var data = e.Data.GetData(typeof(MineTro.Data.PresentationSlide)) as MineTro.Data.PresentationSlide;
            if (data == null)
                return;

            var DraggedSlide = data;

            var document = getDocumentView().Document;


            var sourceIndex = _internalList.IndexOf(DraggedSlide);

            var targetIndex = _internalList.IndexOf(_currentDragDropSlide);

            if (targetIndex == sourceIndex)
                return;

            if (targetIndex == 0)
                return;

            if (targetIndex == _internalList.Count - 1)
                return;           

            document.PresentationSlides.MoveElement(sourceIndex, targetIndex);

            SelectedIndex = targetIndex;            
        }

        private MineTro.Gui.View.DocumentView getDocumentView()
        {
            return this.DataContext as MineTro.Gui.View.DocumentView;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var panel = VisualTreeHelper.GetParent(element) as Panel;
            DependencyObject parent = panel;
            while (parent != item && parent != null)
            {
                var scrollview = parent as ScrollViewer;
                if (scrollview != null)
                {
                    ScrollView = scrollview;
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            base.PrepareContainerForItemOverride(element, item);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            var data = e.Data.GetData(typeof(MineTro.Data.PresentationSlide)) as MineTro.Data.PresentationSlide;
            if (data == null)
                return;
            var DraggedSlide = data;

            bool isbefore;
            var pr = getObjectDataFromPoint((e.GetPosition(this)), out isbefore) as MineTro.Data.PresentationSlide;

            if (pr == null)
                return;

            MineTro.Data.PresentationSlide p = pr;
            scrollIfNessesaryToIndex(e, p);

            if (p == SlideForCreateNewSlide && !isbefore)
                return;

            if (getDocumentView().Document.WelcomeScreenSlide == p)
                if (isbefore)
                    return;

            _currentDragDropSlide = p;
            _currentDragDropIsbefore = isbefore;

            if(p!=null && _adorner!=null)
                this._adorner.SetIndicatorPosition(getYForIndex(_internalList.IndexOf(p), isbefore));

            var targetIndex = _internalList.IndexOf(p);
            var sourceIndex = _internalList.IndexOf(DraggedSlide);

            var UpDown = targetIndex < sourceIndex;

            if (isbefore)
            {
                if (UpDown == false)
                    if (targetIndex > 0)
                        _currentDragDropSlide = _internalList[targetIndex - 1];
            }

           


            if (isbefore)
                return;
           

            if(UpDown)
                if(targetIndex<_internalList.Count-1)
                    _currentDragDropSlide = _internalList[targetIndex + 1];
        }

        private void scrollIfNessesaryToIndex(DragEventArgs e, MineTro.Data.PresentationSlide p)
        {
            if (DateTime.Now - _lastScroll < _minScrollPeriod)
                return;

            _lastScroll = DateTime.Now;

            UIElement u = this.ItemContainerGenerator.ContainerFromItem(p) as UIElement;

            var index = _internalList.IndexOf(p);
            while (u != null)
            {
                if ((double)(e.GetPosition(ScrollView).Y) < u.DesiredSize.Height)
                    if (index > 0)
                        this.ScrollIntoView(_internalList[index - 1]);

                var newp = (e.GetPosition(ScrollView));

                if (newp.Y > this.ScrollView.ActualHeight - u.DesiredSize.Height)
                {
                                       
                        
                        if (index < _internalList.Count - 1)
                            this.ScrollIntoView(_internalList[index + 1]);
                        else
                            this.ScrollIntoView(p);
                }
                break;
            }


        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _startDrag = e.GetPosition(this);




        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!_startDrag.HasValue)
                return;


            var diff = e.GetPosition(this) - _startDrag.Value;

            if (diff.Length <= 5)
                return;

            bool isbefore;

            var data = getObjectDataFromPoint(_startDrag.Value, out isbefore) as MineTro.Data.PresentationSlide;

            if (getDocumentView().Document.WelcomeScreenSlide == (data))
                return;

            if (SlideForCreateNewSlide == data)
                return;

            _startDrag = null;

            if (data == null)
                return;

            this._adorner.SetIndicatorPosition(getYForIndex(_internalList.IndexOf(data), isbefore));
            _currentDragDropSlide = null;
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

        }

        private double getYForIndex(int index, bool isbefore)
        {
            var container = this.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
            while (container != null)
            {
                var labelPosition = container.TranslatePoint(new Point(0, 0), this);
                if (!isbefore)
                    labelPosition.Y = labelPosition.Y + container.DesiredSize.Height;

                return labelPosition.Y;
            }
            return 0;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            _startDrag = null;

        }

        private object getObjectDataFromPoint(Point point, out bool isbefore)
        {
            isbefore = true;
            var element = this.InputHitTest(point) as UIElement;

            DependencyObject parent = element;

            while (parent != null)
            {
                object data = DependencyProperty.UnsetValue;

                while (data == DependencyProperty.UnsetValue)
                {
                    data = this.ItemContainerGenerator.ItemFromContainer(parent);

                    if (data == DependencyProperty.UnsetValue)
                        parent = VisualTreeHelper.GetParent(parent);

                    if (parent == this)
                        return null;
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    var content = this.ItemContainerGenerator.ContainerFromItem(data) as UIElement;

                    var labelPosition = content.TranslatePoint(new Point(0, 0), this);

                    
                        if (point.Y > labelPosition.Y + content.DesiredSize.Height / 2)
                            isbefore = false;

                    return data;
                }
            }

            return null;
        }
        #endregion

        public int GetCurrentInsertPosition()
        {
            var currentIndex = this.SelectedIndex;

            var none = -1;
            if (currentIndex == none)
                return -1;

            if (this.SelectedIndex == this.Items.Count - 1)
                return this.Items.Count - 1;

            return this.SelectedIndex + 1;
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.ItemsSource = null;
        }

        #endregion
    }
}
