/*
 * Computes outline numbering for a topic node's children, keeping per-node settings as attached
 * properties on a style that each TopicNode view carries. The numbering reach is an integer Depth:
 * a positive value numbers that many levels below the node, DepthAll numbers every level,
 * DepthNone turns numbering off, and the default DepthRecursive inherits it from the parent chain.
 * Changing a reach prunes descendant overrides that the new reach covers. Per-level
 * OutlineFormatStyle entries live in a lazily built list that is persisted through
 * InternalFormatArray on commit. FormatNumber and GetNumberingSeparator walk up the tree to pick
 * the format for a node's own level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Extensibility;
using MineTro.Data.Styles.NumberingSequence;
using MineTro.Utils;
using MineTro.Utils.Collections.Generic;

/// <summary>
/// Result of a format lookup. Number is 0 when Format sits exactly at the requested level,
/// otherwise how many levels past the end of the owner's list the request fell.
/// </summary>
internal class NumberingState
{
    public OutlineFormatStyle Format { get; set; }
    public int Number { get; set; }
}

namespace MineTro.Data
{
    public class ChildrenOutlineNumberingStyle : Style
    {
        /// <summary>
        /// Default for DepthProperty: the node carries no reach of its own and defers to its
        /// parent, one level further away at each step.
        /// </summary>
        private const int DepthRecursive = -2;
        private const int DepthAll = -1;
        private const int DepthNone = 0;

        public static AttachedProperty DepthProperty;
        public static AttachedProperty ResetChildrenNumberingProperty;
        public static AttachedProperty InternalFormatArrayProperty;

        /// <summary>
        /// Internal constructor.
        /// </summary>
        private const string AttachedPropertyName = "ChildrenOutlineNumberingStyle";

        internal ChildrenOutlineNumberingStyle()
            : this(AttachedPropertyName)
        {
        }

        /// <summary>
        /// Creates an instance of ChildrenOutlineNumberingStyle.
        /// </summary>
        /// <param name="name">The name of the Style.</param>
        internal ChildrenOutlineNumberingStyle(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Creates an instance of ChildrenOutlineNumberingStyle using an XML descriptor.
        /// </summary>
        /// <param name="element">The element.</param>
        internal ChildrenOutlineNumberingStyle(XElement element)
            : base(element)
        {
        }

        #region Members

        public bool IsChildrenOutlineNumbering
        {
            // Asks from this node's own level, so a reach of 3 set on the parent answers true here
            // because 3 > 1.
            get { return IsChildrenOutlineNumberingRecursive(TopicNodeView.Node, 0); }
            // Turning numbering on always stores a reach of 3 levels, and turning it off stores
            // DepthNone.
            set
            {
                if (HasParentNode)
                {
                    var defval = TopicNodeView.Node.ParentTopicNode.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.IsChildrenOutlineNumbering; // get default value

                    // If the parent already reports the requested value, the local Depth is
                    // dropped so the node inherits. Depth is only written back when the inherited
                    // result still disagrees.
                    if (defval == value) // if same reset local value
                    {
                        RemoveValue(DepthProperty);

                        if (IsChildrenOutlineNumbering != value) // then set depth
                            Depth = value ? 3 : DepthNone;

                        return;
                    }
                }

                Depth = value ? 3 : DepthNone;
            }
        }

        private bool HasParentNode
        {
            get { return TopicNodeView.Node.ParentTopicNode != null; }
        }

        /// <summary>
        /// currSearchDepth counts how many levels the walk has climbed. Example: a grandparent with
        /// Depth 3 and two DepthRecursive levels below it: the query reaches the grandparent with
        /// currSearchDepth 2, and 3 &gt; 2 gives true.
        /// </summary>
        private static bool IsChildrenOutlineNumberingRecursive(TopicNode node, int currSearchDepth)
        {
            var depth = node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.Depth;

            // Callouts and floating topics never inherit, so a DepthRecursive value (-2) on them
            // yields false here.
            if (node.IsCallout || node.IsFloatingTopic)
                return depth == DepthAll || depth > currSearchDepth;

            if (depth == DepthRecursive)
            {
                if (!node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.HasParentNode)
                    return false;

                return IsChildrenOutlineNumberingRecursive(node.ParentTopicNode, currSearchDepth + 1);
            }
            if (depth == DepthAll)
                return true;

            return depth > currSearchDepth;
        }

        /// <summary>
        /// Reads the local value, falling back to the theme default and then to DepthRecursive.
        /// </summary>
        public int Depth
        {
            get { return GetThemeDefaultOrLocalValue<int>(DepthProperty); }
            set
            {
                SetDefaultOrLocalValue(DepthProperty, value);
                // Only a positive reach or DepthAll can cover descendants, so only those trigger
                // the pruning pass.
                if (Depth > 0 || Depth == DepthAll)
                    UpdateChildrenDepth();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to reset children numbering.
        /// </summary>
        /// <value>
        ///   <c>true</c> if reset children numbering; otherwise, <c>false</c>.
        /// </value>
        public bool ResetChildrenNumbering
        {
            get { return GetThemeDefaultOrLocalValue<bool>(ResetChildrenNumberingProperty); }
            set { SetDefaultOrLocalValue(ResetChildrenNumberingProperty, value); }
        }

        private void UpdateChildrenDepth()
        {
            foreach (var childNode in TopicNodeView.Node.Children)
            {
                childNode.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.UpdateDepth(TopicNodeView.Node.Level, Depth);
            }
        }

        /// <summary>
        /// parentLevel and depth stay fixed for the whole descent, so relativeLevel is measured
        /// from the node that changed.
        /// </summary>
        private void UpdateDepth(int parentLevel, int depth)
        {
            var relativeLevel = TopicNodeView.Node.Level - parentLevel;

            // Nodes at or beyond the new reach keep their settings, and so do their subtrees.
            if (relativeLevel >= depth && depth != DepthAll)
                return;

            // The local value is dropped when it is off, when the new reach extends past where it
            // would end, or when the new reach is unlimited. Example: the parent sets 3 and a
            // child at relative level 1 holds 1: 3 - 1 - 1 = 1 > 0, so it is removed. A child
            // holding 2 gives 0 and keeps it.
            if (Depth == DepthNone || depth - relativeLevel - Depth > 0 || depth == DepthAll)
                RemoveValue(DepthProperty);

            foreach (var childNode in TopicNodeView.Node.Children)
            {
                // Callouts and floating topics start their own numbering, so their subtrees are
                // left untouched.
                if (!childNode.IsCallout && !childNode.IsFloatingTopic)
                    childNode.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.UpdateDepth(parentLevel, depth);
            }
        }

        public void RemoveChildrenSettings()
        {
            RemoveChildrenSettings(TopicNodeView.Node);
        }

        /// <summary>
        /// Clears the local Depth on every descendant, depth first, so the whole subtree falls back
        /// to defaults or inheritance.
        /// </summary>
        private void RemoveChildrenSettings(TopicNode node)
        {
            foreach (var childNode in node.Children)
            {
                childNode.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.ResetOutlineDepth();
                RemoveChildrenSettings(childNode);
            }
        }

        private void ResetOutlineDepth()
        {
            RemoveValue(DepthProperty);
        }

        public OutlineFormatStyle[] InternalFormatArray
        {
            get { return GetValue<OutlineFormatStyle[]>(InternalFormatArrayProperty); }
            set { SetValue(InternalFormatArrayProperty, value); }
        }

        private NMList<OutlineFormatStyle> _formatArray;

        /// <summary>
        /// Built on first access from the persisted array. Population runs with undo registration
        /// disabled, and the add/remove handlers are attached only afterwards, so loading records
        /// no undo step and raises no OnFormatChanged.
        /// </summary>
        public NMList<OutlineFormatStyle> FormatArray
        {
            get
            {
                if (_formatArray == null)
                {
                    _formatArray = new NMList<OutlineFormatStyle>(this);

                    // populated from node info
                    if (InternalFormatArray != null)
                    {
                        using (UndoManager.DisableRegistrations(this))
                        {
                            foreach (var style in InternalFormatArray)
                            {
                                style.UndoParent = this;
                                _formatArray.Add(style);
                                style.PropertyChanged += formatStyle_PropertyChanged;
                            }
                        }
                    }

                    _formatArray.ItemAdded += FormatArray_OnItemAdded;
                    _formatArray.ItemRemoved += FormatArray_OnItemRemoved;
                }

                return _formatArray;
            }
        }

        /// <summary>
        /// Depth and every format are copied into fresh objects owned by the clone, so editing the
        /// theme style does not change the formats of this instance.
        /// </summary>
        public override Style CreateThemeStyle()
        {
            var style = Clone() as ChildrenOutlineNumberingStyle;

            style.Depth = this.Depth;
            if (FormatArray != null)
            {
                var clonedFormatArray = new List<OutlineFormatStyle>();
                foreach (var format in FormatArray)
                {
                    var clonedFormat = style.CreateFormatObject();
                    Debug.Assert(clonedFormat != null);
                    clonedFormat.CopyFrom(format);
                    clonedFormatArray.Add(clonedFormat);
                }

                style.InternalFormatArray = clonedFormatArray.ToArray();
            }

            return style;
        }

        /// <summary>
        /// The new format is only created and wired for change notification; the caller still has
        /// to add it to FormatArray.
        /// </summary>
        public OutlineFormatStyle CreateFormatObject()
        {
            var format = (OutlineFormatStyle)CreateAttachedBaseObject(typeof(OutlineFormatStyle), "Format");
            format.PropertyChanged += formatStyle_PropertyChanged;
            return format;
        }

        public void RemoveFormat(OutlineFormatStyle format)
        {
            format.PropertyChanged -= formatStyle_PropertyChanged;
            if (_formatArray.IndexOf(format) >= 0)
                _formatArray.Remove(format);
        }

        public event EventHandler OnFormatChanged;

        /// <summary>
        /// Edits inside any format, and additions or removals in the list, all surface as the
        /// single OnFormatChanged event.
        /// </summary>
        private void formatStyle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseFormatChanged();
        }

        private void RaiseFormatChanged()
        {
            if (OnFormatChanged != null)
                OnFormatChanged(this, new EventArgs());
        }

        /// <summary>
        /// The list is only written back if it was ever built; otherwise the stored array is left
        /// as it was.
        /// </summary>
        protected override void OnCommitData()
        {
            base.OnCommitData();

            if (_formatArray != null)
            {
                InternalFormatArray = _formatArray.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Looks up the format starting at this node's own list index 0.
        /// </summary>
        internal string FormatNumber(int number)
        {
            var info = GetNumberingInfo(TopicNodeView.Node, 0);

            if (info == null)
                return SequenceProvider.Instance.DefaultSequence.ConvertToSequenceString(number);

            // Prefix and suffix are applied only when a list held an entry for exactly this level.
            // Levels served by reusing a list's last entry get the bare sequence string.
            if (info.Number == 0)
                return string.Format("{0}{1}{2}", info.Format.Prefix,
                    SequenceProvider.Instance[info.Format.Style].ConvertToSequenceString(number), info.Format.Suffix);

            return SequenceProvider.Instance[info.Format.Style].ConvertToSequenceString(number);
        }

        /// <summary>
        /// Callouts and floating topics, and nodes whose ancestors define no format, use ".".
        /// </summary>
        internal string GetNumberingSeparator()
        {
            bool isCallout = TopicNodeView.Node.IsCallout;
            bool isFloatingTopic = TopicNodeView.Node.IsFloatingTopic;

            NumberingState info = null;

            if (!isCallout && !isFloatingTopic)
            {
                info = GetNumberingInfo(TopicNodeView.Node.ParentTopicNode, 0);
            }

            return info != null ? info.Format.Separator : ".";
        }

        /// <summary>
        /// depthCount is the distance from the level being formatted up to node. A format list
        /// whose index depthCount exists answers directly. Otherwise the search climbs to the
        /// parent first, and this node's list is consulted only as a fallback.
        /// </summary>
        private static NumberingState GetNumberingInfo(TopicNode node, int depthCount)
        {
            var finish = node == null;

            if (finish)
                return null;

            if (node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.FormatArray.Count > depthCount)
                return new NumberingState
                {
                    Format = node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.FormatArray[depthCount],
                    Number = 0
                };

            // Do not go up parent tree for callouts/floating topics
            // They always start new numbering sequence
            NumberingState parentInfo = null;
            if (!node.IsCallout && !node.IsFloatingTopic)
            {
                parentInfo = GetNumberingInfo(node.ParentTopicNode, depthCount + 1);
            }

            if (node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.FormatArray.Count == 0)
            {
                return parentInfo;
            }

            // When reached, Count <= depthCount, so relativeDepthCount is at least 1 and the index
            // below is always Count - 1, the last entry. Example: Count 2, depthCount 3 gives
            // relativeDepthCount 2 and index 1.
            var relativeDepthCount = depthCount -
                                     node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.FormatArray.Count + 1;
            // An ancestor's answer wins only when it lies fewer levels past its own list's end
            // than this node does.
            if (parentInfo != null && relativeDepthCount > parentInfo.Number)
                return parentInfo;

            return new NumberingState
            {
                Format = node.View.TopicNodeStyle.ChildrenOutlineNumberingStyle.FormatArray[depthCount - relativeDepthCount],
                Number = relativeDepthCount,
            };
        }

        #region Events

        private void FormatArray_OnItemAdded(object sender, GenericEventArgs<OutlineFormatStyle> e)
        {
            RaiseFormatChanged();
        }

        private void FormatArray_OnItemRemoved(object sender, GenericEventArgs<OutlineFormatStyle> e)
        {
            RaiseFormatChanged();
        }

        #endregion

        /// <summary>
        /// Depth defaults to DepthRecursive, ResetChildrenNumbering defaults to false and is
        /// registered under a separate owner name, and InternalFormatArray is given no metadata.
        /// </summary>
        static ChildrenOutlineNumberingStyle()
        {
            DepthProperty = AttachedProperty.RegisterProperty(
                "Depth", "ChildrenOutlineNumberingStyle",
                typeof(int),
                new AttachedPropertyMetadata(DepthRecursive));

            ResetChildrenNumberingProperty = AttachedProperty.RegisterProperty(
                "ResetChildrenNumbering", "ChildrenOutlineNumberingStyle2", typeof(bool),
                new AttachedPropertyMetadata(false));

            InternalFormatArrayProperty = AttachedProperty.RegisterProperty("InternalFormatArray",
                "ChildrenOutlineNumberingStyle",
                typeof(OutlineFormatStyle[]));
        }
    }
}
