/*
 * Makes a check box follow its bound command. A change callback on the inherited Command property
 * moves a CanExecuteChanged subscription from the old command to the new one. Each notification
 * asks the command through CommandTool, sets IsEnabled from the answer and sets IsChecked from the
 * parameter object it fills in. Checking, unchecking or going indeterminate stores true, false or
 * null in CommandParameter, so the command receives the box's state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MineTro.Wpf.Controls
{
    public class CommandCheckBox : CheckBox 
    {
        /// <summary>
        /// Kept in a field so the exact delegate added to a command can later be removed from it.
        /// </summary>
        private EventHandler CanExecuteChangedHandler;
        
        static CommandCheckBox()
        {
            ButtonBase.CommandProperty.OverrideMetadata(typeof(CommandCheckBox), new FrameworkPropertyMetadata(OnCommandChanged));
        }
        private static void OnCommandChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ((CommandCheckBox)s).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if(CanExecuteChangedHandler == null)
                CanExecuteChangedHandler = new EventHandler(OnCanExecuteChanged);

            if(oldCommand != null)
                oldCommand.CanExecuteChanged -= CanExecuteChangedHandler;

            // When the command is cleared the handler is dropped, and the next command gets a
            // newly created one.
            if(newCommand != null)
                newCommand.CanExecuteChanged += CanExecuteChangedHandler;
            else
                CanExecuteChangedHandler = null;

            UpdateCanExecuteState();
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecuteState();
        }

        bool _isUpdating = false;
        
        private void UpdateCanExecuteState()
        {
            // Nested calls made while IsEnabled and IsChecked are being set below return at once,
            // so applying the state cannot start another query.
            if(_isUpdating)
                return;

            ICommand command = Command;
            if(command == null)
            {
                // With no command the box is always enabled.
                IsEnabled = true;
                return;
            }
            _isUpdating = true;
            try
            {
                _isUpdating = true;
                CommandCanExecuteParameter param = new CommandCanExecuteParameter(CommandParameter);
                IsEnabled = CommandTool.CanExecute(this, param);

                // This little thing is what differs from a normal command button
                IsChecked = param.IsChecked;
            }
            finally
            {
                _isUpdating = false;
            }
        }

        #region Commander emulation

        protected override void OnChecked(RoutedEventArgs e)
        {
            CommandParameter = true;
            base.OnChecked(e);
        }
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            CommandParameter = false;
            base.OnUnchecked(e);
        }
        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            CommandParameter = null;
            base.OnIndeterminate(e);
        }
        #endregion
    }
}
