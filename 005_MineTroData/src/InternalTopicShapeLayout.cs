/*
 * Keeps a topic's text sizing and four side image layouts in an XML-backed property store reached
 * through registered attached properties. The two sizes are plain reads and writes of doubles.
 * Each side's image layout is resolved on its first read: an instance already in the store is
 * adopted, otherwise a new child is created and written back. Either way it is cached in a field,
 * and undo registration is off during that step. GetViewImage picks one of the four getters from a
 * location value.
 */
using System;
using MineTro.Extensibility;
using MineTro.Utils;

namespace MineTro.Data
{
    public class InternalTopicShapeLayout : AttachedBaseObject
    {
        /// <summary>
        /// Passes parent and store to the base class; the store is where every property read and
        /// written below lives.
        /// </summary>
        public InternalTopicShapeLayout(AttachedBaseObject parent, XmlBackedDictionary store) :
            base(parent, store)
        {
        }

        /// <summary>
        /// Yields null when there is no undo parent; otherwise it returns the Node of the undo
        /// parent taken as a TopicNodeView.
        /// </summary>
        internal TopicNode ViewNode
        {
            get
            {
                if (UndoParent == null)
                    return null;

                return (UndoParent as TopicNodeView).Node;
            }
        }

        /// <summary>
        /// Defaults to double.NaN, so a read before any write returns NaN; since NaN never equals
        /// itself, callers must test with double.IsNaN rather than ==.
        /// </summary>
        private static AttachedProperty s_prefTextHeightProperty = AttachedProperty.RegisterProperty("PreferTextHeight",
                                                            "PreferTextHeight", typeof(double),
                                                            new AttachedPropertyMetadata(double.NaN));

        public double PreferTextHeight
        {
            get { return GetValue<double>(s_prefTextHeightProperty); }
            set { SetValue(s_prefTextHeightProperty, value); }
        }

        /// <summary>
        /// Registered under the key "TextWidth" with a NaN default, the same as PreferTextHeight,
        /// so an unset width also reads as NaN.
        /// </summary>
        private static AttachedProperty s_maxTextWidthProperty = AttachedProperty.RegisterProperty("TextWidth",
                                                            "TextWidth", typeof(double),
                                                            new AttachedPropertyMetadata(double.NaN));

        public double TextWidth
        {
            get { return GetValue<double>(s_maxTextWidthProperty); }
            set { SetValue(s_maxTextWidthProperty, value); }
        }

        private static AttachedProperty s_topImageProperty = AttachedProperty.RegisterProperty("TopImage",
                                                                          "TopImage", typeof(ImageLayout),
                                                                          new AttachedPropertyMetadata(null));
        /// <summary>
        /// Cache for the resolved top layout; it stays null until TopImage is first read and is
        /// never cleared again here.
        /// </summary>
        private ImageLayout m_topImage = null;

        public ImageLayout TopImage
        {
            get
            {
                // Only the first read does the store lookup; later reads return the cached
                // instance directly.
                if (m_topImage == null)
                {
                    // Suspends undo registration for this object, so creating or adopting the
                    // layout is not recorded as a user change; the using block restores
                    // registration even if an exception is thrown.
                    using (UndoManager.DisableRegistrations(this))
                    {
                        var imageLayout = GetValue<ImageLayout>(s_topImageProperty);
                        // Null means nothing was ever stored for this key, because the property's
                        // default is null.
                        if (imageLayout == null)
                        {
                            // The child name matches the property key. Writing it back with
                            // SetValue stores it under that key, so later loads adopt it instead
                            // of creating another.
                            m_topImage = CreateChildObject(typeof(ImageLayout), "TopImage") as ImageLayout;
                            SetValue(s_topImageProperty, m_topImage);
                        }
                        else
                        {
                            // A layout loaded from the store has its UndoParent pointed at this
                            // instance before it is cached.
                            imageLayout.UndoParent = this;
                            m_topImage = imageLayout;
                        }
                    }
                }
                return m_topImage;
            }
        }


        private static AttachedProperty s_bottomImageProperty = AttachedProperty.RegisterProperty("BottomImage",
                                                                          "BottomImage", typeof(ImageLayout),
                                                                          new AttachedPropertyMetadata(null));
        private ImageLayout m_bottomImage = null;

        /// <summary>
        /// Same first-read resolution as TopImage, using the "BottomImage" key and child name and
        /// its own cache field.
        /// </summary>
        public ImageLayout BottomImage
        {
            get
            {
                if (m_bottomImage == null)
                {
                    using (UndoManager.DisableRegistrations(this))
                    {
                        var imageLayout = GetValue<ImageLayout>(s_bottomImageProperty);
                        if (imageLayout == null)
                        {
                            m_bottomImage = CreateChildObject(typeof(ImageLayout), "BottomImage") as ImageLayout;
                            SetValue(s_bottomImageProperty, m_bottomImage);
                        }
                        else
                        {
                            imageLayout.UndoParent = this;
                            m_bottomImage = imageLayout;
                        }
                    }
                }
                return m_bottomImage;
            }
        }


        private static AttachedProperty s_leftImageProperty = AttachedProperty.RegisterProperty("LeftImage",
                                                                          "LeftImage", typeof(ImageLayout),
                                                                          new AttachedPropertyMetadata(null));
        private ImageLayout m_leftImage = null;

        /// <summary>
        /// Same first-read resolution as TopImage, using the "LeftImage" key and child name.
        /// </summary>
        public ImageLayout LeftImage
        {
            get
            {
                if (m_leftImage == null)
                {
                    using (UndoManager.DisableRegistrations(this))
                    {
                        var imageLayout = GetValue<ImageLayout>(s_leftImageProperty);
                        if (imageLayout == null)
                        {
                            m_leftImage = CreateChildObject(typeof(ImageLayout), "LeftImage") as ImageLayout;
                            SetValue(s_leftImageProperty, m_leftImage);
                        }
                        else
                        {
                            imageLayout.UndoParent = this;
                            m_leftImage = imageLayout;
                        }
                    }
                }
                return m_leftImage;
            }
        }



        private static AttachedProperty s_rightImageProperty = AttachedProperty.RegisterProperty("RightImage",
                                                                          "RightImage", typeof(ImageLayout),
                                                                          new AttachedPropertyMetadata(null));
        private ImageLayout m_rightImage = null;

        /// <summary>
        /// Same first-read resolution as TopImage, using the "RightImage" key and child name.
        /// </summary>
        public ImageLayout RightImage
        {
            get
            {
                if (m_rightImage == null)
                {
                    using (UndoManager.DisableRegistrations(this))
                    {
                        var imageLayout = GetValue<ImageLayout>(s_rightImageProperty);
                        if (imageLayout == null)
                        {
                            m_rightImage = CreateChildObject(typeof(ImageLayout), "RightImage") as ImageLayout;
                            SetValue(s_rightImageProperty, m_rightImage);
                        }
                        else
                        {
                            imageLayout.UndoParent = this;
                            m_rightImage = imageLayout;
                        }
                    }
                }
                return m_rightImage;
            }
        }

        /// <summary>
        /// Maps a location to its getter, so a call such as GetViewImage(NMImageLocation.Left)
        /// returns LeftImage and creates that layout if it does not exist yet.
        /// </summary>
        public ImageLayout GetViewImage(NMImageLocation location)
        {
            switch (location)
            {
                case NMImageLocation.Left:
                case NMImageLocation.Content:
                    return LeftImage;
                case NMImageLocation.Right:
                    return RightImage;
                case NMImageLocation.Top:
                case NMImageLocation.Shape:
                    return TopImage;
                case NMImageLocation.Bottom:
                    return BottomImage;
                // Content is the left image, Shape the top one (where an image shape keeps its
                // picture); any other location, including an integer cast to the enum, throws
                // NotSupportedException.
                default:
                    throw new NotSupportedException("Image either comes before or after");
            }
        }
    }
}
