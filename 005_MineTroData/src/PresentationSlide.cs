/*
 * Represents one presentation slide whose stored values live in attached properties registered in
 * the static constructor and read and written through BaseObject. Changes to the topic-id
 * properties clear the cached IdsForTopicNodesInSlide, and every property change except IsHidden
 * raises SlideSnapshotChanged. Setting IsHidden also copies the value to the owning document's
 * presentation settings when this slide is that document's welcome screen slide, with a flag that
 * blocks re-entry while the copy is made.
 */
using System;
using MineTro.Extensibility;
using System.Xml.Linq;

namespace MineTro.Data
{
    public class PresentationSlide :BaseObject
    {
        /// <summary>
        /// Raised on every IsInEditing assignment, even when the value is unchanged.
        /// </summary>
        public event EventHandler IsInEditingChanged;
        public event EventHandler SlideSnapshotChanged;

        public static AttachedProperty TopicNodeIdsProperty;
        public static AttachedProperty CollapsedTopicIdsProperty;
        public static AttachedProperty ZoomSettingProperty;
        public static AttachedProperty IsHiddenProperty; 

        /// <summary>
        /// True while the IsHidden setter is pushing its value to the document, so a write that
        /// comes back into this setter returns early instead of recursing.
        /// </summary>
        private bool isInChangedHook;
        private bool isInEditing;
        private int sequenceNumber;

        /// <summary>
        /// Cache behind IdsForTopicNodesInSlide; OnTopicNodesChanged sets it to null whenever
        /// TopicNodeIds or CollapsedTopicIds change.
        /// </summary>
        private string[] bufferedIdsInSlide;

        public PresentationSlide() : base("PresentationSlide")
        {
        }

        internal PresentationSlide(XElement node) : base(node)
        { 
        }

        public string[] TopicNodeIds
        {
            get { return GetValue<string[]>(TopicNodeIdsProperty); }
            set { SetValue(TopicNodeIdsProperty, value); }
        }

        public string[] CollapsedTopicIds {
            get { return GetValue<string[]>(CollapsedTopicIdsProperty); }
            set { SetValue(CollapsedTopicIdsProperty, value); }
        }

        public SlideZoomMode ZoomSetting
        {
            get { return GetValue<SlideZoomMode>(ZoomSettingProperty); }
            set { SetValue(ZoomSettingProperty, value); }
        }

        public bool IsHidden
        {
            get
            {
                return GetValue<bool>(IsHiddenProperty);
            }
            set
            {
                // The property is stored before the re-entry check, so a nested call still records
                // its value and only skips the document sync.
                SetValue(IsHiddenProperty, value);
                if (isInChangedHook) 
                    return; 

                isInChangedHook = true;
                try
                {
                    // Only the document's welcome screen slide is mirrored into
                    // PresentationSettings.IsHidden; for other slides, or with no parent, nothing
                    // more happens.
                    Document document = (Document)this.Parent;
                    if (document != null && document.WelcomeScreenSlide == this)
                    {
                        document.PresentationSettings.IsHidden = value;
                    }
                }
                finally
                {
                    isInChangedHook = false;
                }
                 
            }
        }

        public bool IsInEditing
        {
            get
            {
                return this.isInEditing;
            }

            set
            {
                isInEditing = value;
                IsInEditingChanged.RaiseEvent(this, EventArgs.Empty);
            }
        }

        public int SequenceNumber
        {
            get
            {
                return this.sequenceNumber;
            }

            set
            {
                // The equality check keeps OnPropertyChanged from firing when the same number is
                // assigned again.
                if (this.sequenceNumber != value)
                {
                    this.sequenceNumber = value;
                    OnPropertyChanged("SequenceNumber");
                }
            }
        }

        protected override void OnPropertyChanged(AttachedProperty property)
        {
            base.OnPropertyChanged(property);

            // IsHidden is the only property that skips the snapshot event, so hiding or showing a
            // slide does not signal that its snapshot changed.
            if (property.Name == "IsHidden")
                return;
            SlideSnapshotChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the snapshot event on demand, with no property change.
        /// </summary>
        public void UpdateSlide()
        {
            SlideSnapshotChanged.RaiseEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ids for topic nodes across all collaps and zoom levels in the slideshow
        /// </summary>
        public string[] IdsForTopicNodesInSlide
        {
            get { return this.bufferedIdsInSlide; }
            set { this.bufferedIdsInSlide = value; }
        }

        static PresentationSlide()
        {
            // Both topic-id properties share OnTopicNodesChanged, so changing either one clears
            // the cached id list.
            TopicNodeIdsProperty = AttachedProperty.RegisterProperty(
                "TopicNodeIds",
                "Viso.AIW.Core.PresentationSlide",
                typeof(string[]),
                new AttachedPropertyMetadata(OnTopicNodesChanged));

            CollapsedTopicIdsProperty = AttachedProperty.RegisterProperty(
                "CollapsedTopicIds",
                "Viso.AIW.Core.PresentationSlide",
                typeof(string[]),
                new AttachedPropertyMetadata(OnTopicNodesChanged));

            ZoomSettingProperty = AttachedProperty.RegisterProperty(
                "ZoomSetting",
                "Viso.AIW.Core.PresentationSlide",
                typeof(SlideZoomMode),
                new AttachedPropertyMetadata(SlideZoomMode.Normal));

            IsHiddenProperty = AttachedProperty.RegisterProperty("IsHidden",
                "Viso.AIW.Core.PresentationSlide",
                typeof(bool),
                new AttachedPropertyMetadata(false));
        }
         

        /// <summary>
        /// Only clears the cache; it sets no new value.
        /// </summary>
        private static void OnTopicNodesChanged(object o, AttachedPropertyChangedEventArgs e)
        {
            var slideshowSlide = (PresentationSlide)o;
            slideshowSlide.IdsForTopicNodesInSlide = null; 
        }
    }
}
