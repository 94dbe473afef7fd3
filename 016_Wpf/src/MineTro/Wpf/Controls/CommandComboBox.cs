using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// A combo box that runs its command with the data of the item the user selects, and selects
    /// the item whose data the command reports (through a <see cref="CommandCanExecuteParameter"/>)
    /// whenever the command's state changes.
    /// </summary>
    public class CommandComboBox : ComboBox, ICommandSource
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandComboBox),
            new PropertyMetadata(null, (d, e) => ((CommandComboBox)d).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue)));

        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CommandComboBox));

        private EventHandler canExecuteChanged;
        private bool updating;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// The data of the selected item: the content of a <see cref="ComboBoxItem"/>, else the item.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                var container = SelectedItem as ComboBoxItem;
                return container != null ? container.Content : SelectedItem;
            }
        }

        /// <summary>
        /// The item that shows the given data, or null.
        /// </summary>
        public virtual object FindItemByData(object data)
        {
            foreach (object item in Items)
            {
                var container = item as ComboBoxItem;
                if (Equals(item, data) || (container != null && Equals(container.Content, data)))
                    return item;
            }
            return null;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (updating || SelectedItem == null)
                return;
            try
            {
                updating = true;
                CommandTool.Execute(this);
            }
            finally
            {
                updating = false;
            }
        }

        private void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            if (oldValue != null)
                oldValue.CanExecuteChanged -= canExecuteChanged;
            // Kept in a field: routed commands hold their CanExecuteChanged handlers weakly.
            canExecuteChanged = (sender, e) => UpdateCanExecute();
            if (newValue != null)
                newValue.CanExecuteChanged += canExecuteChanged;
            UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            if (updating || Command == null)
                return;
            try
            {
                updating = true;
                var parameter = new CommandCanExecuteParameter(CommandParameter);
                IsEnabled = CommandTool.CanExecute(this, parameter);
                if (parameter.ReturnValue != null)
                    SelectedItem = FindItemByData(parameter.ReturnValue);
            }
            finally
            {
                updating = false;
            }
        }
    }
}
