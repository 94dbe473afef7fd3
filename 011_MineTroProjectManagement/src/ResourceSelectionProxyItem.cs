/*
 * Wraps one ProjectResource as a WPF dependency object for a checkable resource list: ResourceName
 * follows the resource through its PropertyChanged event, and every change to the three-state
 * IsChecked raises OnValueChanged so a listener can react to each tick.
 */
using System;
using System.Windows;
using MineTro.Data.ProjectManagement;
using MineTro.Extensibility;

namespace MineTro.ProjectManagement
{
    public class ResourceSelectionProxyItem : DependencyObject
    {
        /// <summary>
        /// Assigned in the static constructor, where its metadata gives it a false default, two-way
        /// binding by default and the change callback.
        /// </summary>
        public static DependencyProperty IsCheckedProperty;
        public static DependencyProperty ResourceNameProperty = DependencyProperty.Register("ResourceName", typeof(string), typeof(ResourceSelectionProxyItem));
        public static DependencyProperty IsInEditingProperty = DependencyProperty.Register("IsInEditing", typeof(bool), typeof(ResourceSelectionProxyItem));

        public event EventHandler OnValueChanged;
        
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public string ResourceName
        {
            get { return (string)GetValue(ResourceNameProperty); }
            set { SetValue(ResourceNameProperty, value); }
        }
        public bool IsInEditing
        {
            get { return (bool)GetValue(IsInEditingProperty); }
            set { SetValue(IsInEditingProperty, value); }
        }
        
        /// <summary>
        /// Plain field with no change notification, unlike the dependency properties above.
        /// </summary>
        private int _CheckedCount;
        public int CheckedCount
        {
            get { return _CheckedCount; }
            set { _CheckedCount = value; }
        }

        private ProjectResource _RelatedResource;
        public ProjectResource RelatedResource
        {
            get { return _RelatedResource; }
        }

        static ResourceSelectionProxyItem()
        {
            IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ResourceSelectionProxyItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChangedCallback)));
        }
        /// <summary>
        /// Static callback cast back to the instance; it fires for every change of IsChecked,
        /// including changes made through a binding.
        /// </summary>
        private static void OnValueChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ResourceSelectionProxyItem)sender).RaiseValueChangedEvent();
        }
        /// <summary>
        /// With no subscriber the change is dropped.
        /// </summary>
        private void RaiseValueChangedEvent()
        {
            if (OnValueChanged != null)
                OnValueChanged(this, new EventArgs());
        }

        /// <summary>
        /// relatedResource must not be null, because its name is read at once and its event is
        /// subscribed.
        /// </summary>
        public ResourceSelectionProxyItem(ProjectResource relatedResource)
        {
            _RelatedResource = relatedResource;
            ResourceName = _RelatedResource.ResourceName;

            _RelatedResource.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(RelatedResource_PropertyChanged);
        }

        /// <summary>
        /// Any property change on the resource, whichever property it names, re-reads the name.
        /// </summary>
        void RelatedResource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ResourceName = _RelatedResource.ResourceName;
        }
    }
}
