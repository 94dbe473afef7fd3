using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Wpf;

namespace MineTro.Gui.Controls
{
    public class DisabledControlHider : Border, ICommandSource
    {
        #region Command

        /// <summary>
        /// Sets the semantics command that will be executed when this button is pressed.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        ///     Registers the <see cref="Command" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(DisabledControlHider),
            new PropertyMetadata((ICommand)null,
                new PropertyChangedCallback(WhenCommandChanged)));

        private static void WhenCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((DisabledControlHider)sender).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
        }


        /// <summary>
        /// Identifies the <see cref="CommandChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent CommandChangedEvent =
            EventManager.RegisterRoutedEvent("CommandChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ICommand>), typeof(DisabledControlHider));

        /// <summary>
        /// Occurs when the Command property changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
        {
            add
            {
                AddHandler(CommandChangedEvent, value);
            }
            remove
            {
                RemoveHandler(CommandChangedEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="CommandChanged"/> routed event.
        /// </summary>
        /// <param name="oldValue">The old value of the command property.</param>
        /// <param name="newValue">The new value of the command property.</param>
        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue) { RoutedEvent = CommandChangedEvent });

            if (command != null)
            {
                command.CanExecuteChanged -= canExecuteChangedHandler;
            }

            command = newValue;

            if (command != null)
            {
                if (canExecuteChangedHandler == null)
                {
                    canExecuteChangedHandler = new EventHandler(canExecuteChanged);
                }

                if (IsVisible)
                {
                    command.CanExecuteChanged += canExecuteChangedHandler;
                }
            }
            else
            {
                canExecuteChangedHandler = null;
            }

            if (IsVisible)
            {
                UpdateCanExecute();
            }
        }

        private void canExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        protected virtual void UpdateCanExecute()
        {
            if (isChangingCanExecute) return;

            try
            {
                isChangingCanExecute = true;
                if ((Command == null))
                {
                    IsEnabled = true;
                    return;
                }
                else
                {
                    var cep = new CommandCanExecuteParameter(CommandParameter);
                    IsEnabled = CommandTool.CanExecute(this, cep);
                    if (IsEnabled)
                    {
                        if (Child != null)
                        {
                            Child.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (Child != null)
                            Child.Visibility = Visibility.Collapsed;
                    }
                }
            }
            finally
            {
                isChangingCanExecute = false;
            }
        }

        #endregion Command

        #region CommandTarget

        /// <summary>
        /// Gets/sets the target element on which to fire the command.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        ///     Registers the <see cref="CommandTarget" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(DisabledControlHider),
            new PropertyMetadata((IInputElement)null, new PropertyChangedCallback(WhenCommandTargetChanged)));

        private static void WhenCommandTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((DisabledControlHider)sender).UpdateCanExecute();
        }
        #endregion CommandTarget

        public object CommandParameter
        {
            get { return null; }
        }
        #region private field

        bool isChangingCanExecute;

        ICommand command;

        EventHandler canExecuteChangedHandler;

        public DisabledControlHider()
        {
            IsVisibleChanged += (o,e) => { if(IsVisible) InitWhenVisible() ;else UninitWhenInvisible(); };
        }

        void InitWhenVisible()
        {
            if (command != null) command.CanExecuteChanged += canExecuteChangedHandler;
            UpdateCanExecute();
        }

        void UninitWhenInvisible()
        {
            if (command != null) command.CanExecuteChanged -= canExecuteChangedHandler;
        }
        #endregion private field
    }
}
