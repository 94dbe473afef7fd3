/*
 * Wraps GUI commands into a tree whose children sit in an observable list, and raises
 * ChildrenChanged whenever that list changes. The static factory turns an IGuiCommand into a
 * ribbon drop-down button and recursively adds its children as toggle sub-items. Each built
 * drop-down rebuilds its items when its command's ChildrenChanged fires. The unsubscribe action
 * for each subscription is kept in a weak table keyed by the drop-down, so a rebuild can detach
 * the handlers of the child drop-downs it discards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using DevComponents.WpfRibbon;
using MineTro.Extensibility;
using MineTro.Wpf.Controls;
using System.Windows.Controls;

namespace MineTro.Gui
{
    public class GuiCommand : IGuiCommand, INMCommandSource
    {
        /// <summary>
        /// Keys are held weakly, so an entry does not keep its drop-down alive.
        /// </summary>
        private static readonly ConditionalWeakTable<NMButtonDropDown, Action> Unsubscribers = new ConditionalWeakTable<NMButtonDropDown, Action>();

        public GuiCommand()
        {
            // Any change to the list raises ChildrenChanged, which triggers rebuilds of drop-downs
            // built from this command.
            Children = new ObservableCollection<IGuiCommand>();
            ((ObservableCollection<IGuiCommand>)Children).CollectionChanged += (sender, e) => ChildrenChanged.RaiseEvent(this, EventArgs.Empty);
        }

        #region IGuiCommand Members

        public IList<IGuiCommand> Children { get; private set; }

        public void Remove()
        {
            RemoveRequested.RaiseEvent(this, EventArgs.Empty);
        }

        public event EventHandler RemoveRequested;

        public Func<object> CreateHeader { get; set; }
        public Func<object> CreateImage { get; set; }
        public INMCommand NMCommand { get; set; }
        public object NMCommandParameter { get; set; }

        #endregion

        #region INMCommandSource Members

        public event EventHandler ChildrenChanged;
        public string Group { get; set; }

        #endregion

        public static NMButtonDropDown CreateNMButtonDropdown(IGuiCommand guiCommand)
        {
            return CreateNMButtonDropdown(guiCommand, false);
        }

        private static NMButtonDropDown CreateNMButtonDropdown(IGuiCommand guiCommand, bool forceSmallImage)
        {
            var dropdown = new NMButtonDropDown
                               {
                                   Header = new ContentPresenter {Content = guiCommand.CreateHeader()},
                                   Image = new ContentPresenter {Content = guiCommand.CreateImage(), Width = forceSmallImage ? 16.0 : 32.0, Height = forceSmallImage ? 16.0 : 32.0},
                                   ImageSmall = new ContentPresenter {Content = guiCommand.CreateImage(), Width = 16.0, Height = 16.0},
                                   ImagePosition = eButtonImagePosition.Top,
                               };
            NMCommandHelper.SetNMCommand(dropdown, guiCommand.NMCommand);
            NMCommandHelper.SetNMCommandParameter(dropdown, guiCommand.NMCommandParameter);

            // Items are built once now and again on every later ChildrenChanged.
            AddToggleMenuItems(dropdown, guiCommand);
            EventHandler handler = (sender,args)=>AddToggleMenuItems(dropdown, guiCommand);
            guiCommand.ChildrenChanged += handler;
            Unsubscribers.Add(dropdown, () => guiCommand.ChildrenChanged -= handler);
            return dropdown;
        }

        /// <summary>
        /// Recursively detaches the rebuild handlers of nested drop-downs and drops their table
        /// entries. Items with no entry, such as separators, are skipped.
        /// </summary>
        private static void ReleaseChildDropdowns(NMButtonDropDown dropdown)
        {
            foreach (var item in dropdown.Items)
            {
                var childDropdown = item as NMButtonDropDown;
                Action unsubscribe;
                if (childDropdown == null || !Unsubscribers.TryGetValue(childDropdown, out unsubscribe))
                {
                    continue;
                }
                unsubscribe();
                Unsubscribers.Remove(childDropdown);
                ReleaseChildDropdowns(childDropdown);
            }
        }

        private static void AddToggleMenuItems(NMButtonDropDown dropdown, IGuiCommand guiCommand)
        {
            // Releasing before clearing stops the discarded children from rebuilding on their
            // commands' changes.
            ReleaseChildDropdowns(dropdown);
            dropdown.Items.Clear();

            string lastGroup = null;

            foreach (var child in guiCommand.Children)
            {
                var childDropdown = CreateNMButtonDropdown(child, true);
                childDropdown.Role = eButtonRole.Toggle;
                // For child groups A, A, B the items become A, A, separator, B. The first child
                // never gets a separator because Items is still empty.
                if (child.Group != lastGroup && dropdown.Items.Count > 0)
                {
                    dropdown.Items.Add(new Separator());
                }
                lastGroup = child.Group;
                dropdown.Items.Add(childDropdown);

            }

            // With no children, Role and PopupType stay unchanged.
            if (dropdown.Items.Count <= 0)
            {
                return;
            }

            dropdown.Role = NMCommandHelper.GetNMCommand(dropdown) != null ? eButtonRole.Button : eButtonRole.Menu;
            dropdown.PopupType = eDropDownType.Menu;
        }
    }
}
