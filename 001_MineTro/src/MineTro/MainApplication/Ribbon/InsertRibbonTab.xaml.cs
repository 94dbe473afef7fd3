/*
 * Builds the topicElements ribbon bar from the GUI commands that the main DocumentWindow reports
 * for UIArea.Ribbon, one drop-down button per command that expands downward. It rebuilds the bar
 * whenever the window raises GuiCommandsChanged.
 */
using System.Collections.Generic;

using System.Windows.Controls.Primitives;
using DevComponents.WpfRibbon;
using MineTro.Gui;
using MineTro.Extensibility;
using System.Windows;
using System.Windows.Controls;
using MineTro.Wpf.Controls;

namespace MineTro.MainApplication.Ribbon
{
    /// <summary>
    /// Interaction logic for InsertRibbonTab.xaml
    /// </summary>
    public partial class InsertRibbonTab
    {
        /// <summary>
        /// Tracks only the buttons this tab added, so a refresh removes exactly those from
        /// topicElements and no other items.
        /// </summary>
        readonly List<NMButtonDropDown> buttonDropDowns =
            new List<NMButtonDropDown>();

        public InsertRibbonTab()
        {
            InitializeComponent();
            RefreshControls();
            (Application.Current.MainWindow as DocumentWindow).GuiCommandsChanged += (e,x)
                => RefreshControls();
        }

        void RefreshControls()
        {
            // Old buttons must leave the bar before new ones are added, or every refresh would
            // show each command twice.
            buttonDropDowns.ForEach(RemoveCommand);
            buttonDropDowns.Clear();

            var commands =
                (Application.Current.MainWindow as DocumentWindow).GetGuiCommands(UIArea.Ribbon);

            foreach(var i in commands)
                AddCommand(i);

            // With no commands the bar is collapsed rather than shown as an empty group.
            topicElements.Visibility = topicElements.Items.IsEmpty ?
                Visibility.Collapsed : Visibility.Visible;
        }

        void AddCommand(IGuiCommand i)
        {
            var btn = GuiCommand.CreateNMButtonDropdown(i);
            btn.ExpandPosition = eExpandPosition.Bottom;
            buttonDropDowns.Add(btn);

            topicElements.Items.Add(btn);
        }

        void RemoveCommand(NMButtonDropDown btn) =>
            topicElements.Items.Remove(btn);
    }
}
