/*
 * Keeps two attached values on the base object: the last layout angle and an array of layout
 * groups. MainGroup and LeftSideGroup search that array and, if no group matches, create a child
 * group and append it. They do this with undo registrations disabled, so reading either property
 * never adds an undo step. RemoveLeftSideGroup runs without disabling them. Every change rebuilds
 * the array and writes it back through the LayoutGroups setter.
 */
using System;
using System.Linq;
using Utils=MineTro.Utils;
using ICSharpCode.SharpZipLib.Zip;

namespace MineTro.Data
{
    /// <summary>
    /// Represents the state of children layout.
    /// </summary>
    public class ChildrenLayoutState : AttachedBaseObject
    {
        /// <summary>
        /// Registered once for the type; the declared type double matches the GetValue and SetValue
        /// calls below.
        /// </summary>
        private static Extensibility.AttachedProperty PreviousLayoutAngleProperty =
            Extensibility.AttachedProperty.RegisterProperty(
                PayloadLoader.LookupString(78),
                PayloadLoader.LookupString(90),
                typeof(double));

        /// <summary>
        /// Gets or sets the previous layout angle used.
        /// </summary>
        /// <value>The previous layout angle.</value>
        public double PreviousLayoutAngle
        {
            get
            {
                return GetValue<double>(PreviousLayoutAngleProperty);
            }
            set
            {
                SetValue<double>(PreviousLayoutAngleProperty, value);
            }
        }

        private static Extensibility.AttachedProperty LayoutGroupsDictionaryProperty =
            Extensibility.AttachedProperty.RegisterProperty(
                PayloadLoader.LookupString(132),
                PayloadLoader.LookupString(139),
                typeof(LayoutGroupState[]));

        /// <summary>
        /// Gets or sets the layout groups.
        /// </summary>
        /// <value>The layout groups.</value>
        public LayoutGroupState[] LayoutGroups
        {
            get
            {
                var a = GetValue<LayoutGroupState[]>(
                    LayoutGroupsDictionaryProperty);
                // When nothing is stored, each read returns a new empty array that is not saved.
                // Items written into that array are lost; only the setter persists a change.
                return a ?? new LayoutGroupState[] { };
            }
            set
            {
                SetValue<LayoutGroupState[]>(
                    LayoutGroupsDictionaryProperty,
                    value);
            }
        }

        /// <summary>
        /// Gets the main group.
        /// </summary>
        /// <value>The main group.</value>
        public LayoutGroupState MainGroup
        {
            get
            {
                // The main group is the first group whose Name is null or empty. If several
                // qualify, the earliest in the array wins.
                var a = LayoutGroups.FirstOrDefault(
                    x => string.IsNullOrEmpty(x.Name));
                if (a == null)
                {
                    using (MineTro.Utils.UndoManager.DisableRegistrations(this))
                    {
                        // The new group's Name is left unset, which is exactly what the search
                        // above matches, so the next read finds this group and does not create
                        // another.
                        a = CreateChildObject(
                            typeof(LayoutGroupState),
                            PayloadLoader.LookupString(61)) as LayoutGroupState;
                        // Arrays cannot grow, so the groups are copied to a list, the new one is
                        // appended, and a new array is assigned to store it.
                        var b = LayoutGroups.ToList();
                        b.Add(a);
                        LayoutGroups = b.ToArray();
                    }
                }
                return a;
            }
        }

        /// <summary>
        /// Gets the left side group.
        /// </summary>
        /// <value>The left side group.</value>
        public LayoutGroupState LeftSideGroup
        {
            get
            {
                // The name match is ordinal and ignores case, so an existing group whose name
                // differs only in letter case is reused.
                var a = LayoutGroups.FirstOrDefault(x =>
                    string.Equals(x.Name, PayloadLoader.LookupString(3702), StringComparison.OrdinalIgnoreCase));
                if (a == null)
                {
                    using (MineTro.Utils.UndoManager.DisableRegistrations(this))
                    {
                        a = CreateChildObject(typeof(LayoutGroupState),
                            PayloadLoader.LookupString(61)) as LayoutGroupState;
                        // The name is set before the group is appended, so later reads match it
                        // and do not add a duplicate.
                        a.Name = PayloadLoader.LookupString(3702);
                        var b = LayoutGroups.ToList();
                        b.Add(a);
                        LayoutGroups = b.ToArray();
                    }
                }
                return a;
            }
        }

        /// <summary>
        /// Removes the left side group.
        /// </summary>
        public void RemoveLeftSideGroup()
        {
            var a = LayoutGroups.ToList();
            // Every matching group is removed, not just the first. If none match, the same groups
            // are written back. A later LeftSideGroup read creates the group again.
            a.RemoveAll(x => string.Equals(x.Name, PayloadLoader.LookupString(3702),
                StringComparison.OrdinalIgnoreCase));
            LayoutGroups = a.ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChildrenLayoutState"/>
        /// class with specified manager and content.
        /// </summary>
        /// <param name="undoSource">The undo manager.</param>
        /// <param name="store">The XML backed dictionary.</param>
        public ChildrenLayoutState(MineTro.Utils.IUndoSource undoSource,
            XmlBackedDictionary store)
            : base(undoSource, store)
        {
        }
    }
}
