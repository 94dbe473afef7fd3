/*
 * A decimal spinner wrapping a numText editor and up/down buttons. It doubles as a command source.
 * While the control is visible, every editor change updates the buttons against MinValue/MaxValue
 * and executes Command through CommandTool. CanExecute is queried with a
 * CommandCanExecuteParameter carrying the current value. Its ReturnValue is written back into the
 * editor. The shared updating flag stops these two paths from triggering each other. The
 * CanExecuteChanged subscription follows visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Utils;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    [DoNotObfuscate]
    public partial class NumericUpDown : UserControl, ICommandSource
    {
        /// <summary>
        /// Defaults to decimal.MaxValue, so there is no upper limit until set. The limit is applied
        /// only by the up button and the button enabling, not to typed or written values.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(decimal), typeof(NumericUpDown), new UIPropertyMetadata(decimal.MaxValue));

        public decimal MaxValue
        {
            get { return (decimal)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(decimal), typeof(NumericUpDown), new UIPropertyMetadata(decimal.MinValue));

        public decimal MinValue
        {
            get { return (decimal)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// This is a plain CLR property, so it cannot be a binding target. It defaults to 0, which
        /// leaves the step buttons producing the same value.
        /// </summary>
        private decimal increaseStep;

        public decimal IncreaseStep
        {
            get { return increaseStep; }
            set { increaseStep = value; }
        }

        public NumericUpDown()
        {
            InitializeComponent();
            DataContext = this;
            // Visibility governs whether the control listens to the command's CanExecuteChanged.
            IsVisibleChanged += NumericUpDown_IsVisibleChanged;
        }

        [DoNotObfuscate]
        private void numText_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal?> e)
        {
            // A hidden control neither updates its buttons nor executes the command.
            if (!IsVisible)
                return;

            // A null value disables both buttons. With MaxValue 10, a value of 10 disables Up, and
            // 9.5 enables it.
            btUp.IsEnabled = e.NewValue < MaxValue && e.NewValue != null;
            btDown.IsEnabled = e.NewValue > MinValue && e.NewValue != null;

            // Set when UpdateCanExecute itself wrote the suggested value, so the command is not
            // executed in response.
            if (updating)
                return;

            // Don't allow recursive updates based on updating the command state.
            try
            {
                // The flag is set before executing so that CanExecuteChanged raised during
                // execution is ignored. The finally block clears it even if the command throws.
                updating = true;
                CommandTool.Execute(this);
            }
            finally
            {
                updating = false;
            }
        }

        [DoNotObfuscate]
        private void UpDownButton_UpButtonClick(object sender, RoutedEventArgs e)
        {
            // An empty value counts as 0. For example, with a null value, step 2 and MaxValue 1,
            // Min(1, 2) gives 1. The assignment then raises numText_ValueChanged.
            numText.Value = Math.Min(MaxValue, (numText.Value ?? 0) + IncreaseStep);
        }

        [DoNotObfuscate]
        private void UpDownButton_DownButtonClick(object sender, RoutedEventArgs e)
        {
            // Example: value 3, step 5, MinValue 0 gives Max(0, -2) = 0.
            numText.Value = Math.Max(MinValue, (numText.Value ?? 0) - IncreaseStep);
        }

        #region Logic based on Button

        /// <summary>
        /// Holds the command currently subscribed to. This lets the handler be detached from the
        /// old command after the dependency property has already changed.
        /// </summary>
        private ICommand command;

        /// <summary>
        /// The same delegate instance must be used for both += and -=. It is created lazily in
        /// OnCommandChanged.
        /// </summary>
        private EventHandler commandCanExecuteChangedHandler;

        /// <summary>
        /// Identifies the Command dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(NumericUpDown),
            new PropertyMetadata((ICommand)null,
                                 CommandPropertyChanged));

        private void NumericUpDown_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming visible subscribes and refreshes the state. Becoming hidden unsubscribes,
            // so a hidden control gets no CanExecuteChanged notifications.
            if (IsVisible)
                AttachCommandCanExecuteChanged();
            else
                DetachCommandCanExecuteChanged();
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        private static void CommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (NumericUpDown)d;
            ctrl.OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }

        public static readonly RoutedEvent CommandChangedEvent = EventManager.RegisterRoutedEvent("CommandChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<ICommand>), typeof(NumericUpDown));

        public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
        {
            add { AddHandler(CommandChangedEvent, value); }
            remove { RemoveHandler(CommandChangedEvent, value); }
        }

        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            var args = new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue);
            args.RoutedEvent = CommandChangedEvent;

            RaiseEvent(args);

            // The handler must exist before detaching and reattaching. Detach runs while the
            // command field still holds the old command.
            if (commandCanExecuteChangedHandler == null)
                commandCanExecuteChangedHandler = CommandCanExecuteChanged;

            DetachCommandCanExecuteChanged();
            command = newValue;

            // With no command there is nothing to listen to, so the handler is dropped. It is
            // recreated on the next non-null command.
            if (command == null)
                commandCanExecuteChangedHandler = null;

            // A hidden control defers attaching until IsVisibleChanged reports it visible.
            if (IsVisible)
                AttachCommandCanExecuteChanged();
        }

        /// <summary>
        /// EventHandler for CanExecuteChanged of the Command.
        /// </summary>
        private void CommandCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        protected virtual void UpdateCanExecute()
        {
            // Skipped while a value write or command execution is in progress, which prevents a
            // loop between the two.
            if (updating)
                return;

            // Reads the dependency property, not the command field; the local variable hides that
            // field.
            ICommand command = Command;

            if (command == null)
            {
                // Without a command the control is always enabled.
                IsEnabled = true;
                return;
            }
            try
            {
                updating = true;

                // The current value is wrapped so that CanExecute can report a suggested value
                // through ReturnValue.
                var unspecifiedParameter = new CommandCanExecuteParameter(CommandParameter);
                bool parameterExecute = CommandTool.CanExecute(this, unspecifiedParameter);
                IsEnabled = parameterExecute;

                // Convert.ToDecimal turns a null ReturnValue into 0. An unconvertible object
                // throws, and the finally block still clears the flag.
                var suggestedValue = Convert.ToDecimal(unspecifiedParameter.ReturnValue);

                // Example: with current value 4 and suggested 4, nothing is written. With a null
                // value, 0 is written. A write raises numText_ValueChanged, which refreshes the
                // buttons but does not execute the command.
                if (suggestedValue != numText.Value || !numText.Value.HasValue)
                    numText.Value = suggestedValue;
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>
        /// An internal flag to signal re-entrant update of the button's state based on
        /// ChangeCanExecute reporting.
        /// </summary>
        private bool updating;

        /// <summary>
        /// Attach CanExecuteChanged event handler
        /// </summary>
        private void AttachCommandCanExecuteChanged()
        {
            var command = this.command;
            if (command != null)
                command.CanExecuteChanged += commandCanExecuteChangedHandler;

            // Runs even with no command, so IsEnabled is reset to true.
            UpdateCanExecute();
        }

        /// <summary>
        /// Deattach CanExecuteChanged event handler
        /// </summary>
        private void DetachCommandCanExecuteChanged()
        {
            // Uses the field so that the previously attached command is the one unsubscribed.
            var cmd = command;
            if (cmd != null)
                cmd.CanExecuteChanged -= commandCanExecuteChangedHandler;
        }



        /// <summary>
        /// Changing the target re-queries CanExecute, since the result may depend on the target.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(
            "CommandTarget", typeof(IInputElement), typeof(NumericUpDown),
            new PropertyMetadata((IInputElement)null,
                                 CommandTargetChanged));

        /// <summary>
        /// Get/Set the target that the command is being issued to.
        /// </summary>
        public IInputElement CommandTarget { get { return (IInputElement)GetValue(CommandTargetProperty); } set { SetValue(CommandTargetProperty, value); } }

        /// <summary>
        /// EventHandler for when the CommandTarget property is changed.
        /// </summary>
        private static void CommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (NumericUpDown)d;
            ctrl.UpdateCanExecute();
        }

        /// <summary>
        /// Get the command Parameter to this command. 
        /// </summary>
        /// <remarks>
        /// Don't use the command parameter attached. Leave that up to other callers of this 
        /// source interface. The whole point of using is this exposure is to allow actual
        /// command values.
        /// </remarks>
        public object CommandParameter { get { return numText.Value; } }

        #endregion


    }

}
