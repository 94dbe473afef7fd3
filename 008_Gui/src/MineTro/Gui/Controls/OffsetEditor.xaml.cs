/*
 * Lets the user pick a two-dimensional offset, each axis limited to ±25, by dragging a mark on a
 * canvas or typing into two numeric boxes, and reports every change through a bound command. Each
 * change passes through SetOffset, which moves the mark, rounds the values into the boxes, stores
 * the point and runs the command via CommandTool, with the stored point as its parameter. While
 * the control is visible it listens for the command's CanExecuteChanged, and UpdateCanExecute then
 * sets IsEnabled, may push a point back into the editor and picks up the undo source. A mouse
 * drag, from button down to button up, is wrapped in one undo group built from that source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Utils;
using MineTro.Wpf;
using MineTro.Wpf.Controls;

namespace MineTro.Gui.Controls
{
    public partial class OffsetEditor : UserControl, ICommandSource
    {
        /// <summary>
        /// Offset at either edge of the mark's travel; values from the mouse are clamped to this
        /// range on both axes.
        /// </summary>
        private const double MaxOffset = 25;

        /// <summary>
        /// Last offset applied by SetOffset, returned as CommandParameter.
        /// </summary>
        private Point offset;

        private ICommand currentCommand;

        public static readonly DependencyProperty CommandProperty;
        public static readonly RoutedEvent CommandChangedEvent;
        private EventHandler canExecuteChangedHandler;
        /// <summary>
        /// True while UpdateCanExecute is querying the command, so that a point it pushes back
        /// through SetOffset does not run the command again.
        /// </summary>
        private bool isUpdating;

        public static readonly DependencyProperty CommandTargetProperty;

        /// <summary>
        /// Supplied by the most recent can-execute query and used to open the undo group when a
        /// drag starts.
        /// </summary>
        private IUndoSource undoSource;

        /// <summary>
        /// Open only between mouse down and mouse up, so that every move during one drag lands in a
        /// single undo group.
        /// </summary>
        private UndoManagerGroup undoGroup;

        private IUndoSource UndoSource
        {
            get { return undoSource; }
            set { undoSource = value; }
        }


        private UndoManagerGroup UndoGroup
        {
            get { return undoGroup; }
            set { undoGroup = value; }
        }


        public OffsetEditor()
        {
            InitializeComponent();
            // The command is hooked and unhooked by visibility, so a hidden editor holds no
            // CanExecuteChanged subscription.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Both box handlers rebuild the point from both boxes, treating an empty box as 0.
        /// </summary>
        private void YOffsetTextBox_ValueChanged(object e, RoutedPropertyChangedEventArgs<decimal?> o)
        {
            SetOffset(new Point((double) xOffsetTextBox.Value.GetValueOrDefault(), (double) yOffsetTextBox.Value.GetValueOrDefault()));
        }

        private void XOffsetTextBox_ValueChanged(object e, RoutedPropertyChangedEventArgs<decimal?> o)
        {
            SetOffset(new Point((double) xOffsetTextBox.Value.GetValueOrDefault(), (double) yOffsetTextBox.Value.GetValueOrDefault()));
        }

        private void OnIsVisibleChanged(object e, DependencyPropertyChangedEventArgs o)
        {
            if (IsVisible)
            {
                HookCommand();
            }
            else
            {
                UnhookCommand();
            }
        }

        private void OffsetEditorCanvas_MouseLeftButtonDown(object e, MouseButtonEventArgs o)
        {
            Mouse.Capture(offsetEditorCanvas);
            // Started after capture so that all MouseMove events until release belong to this
            // group.
            UndoGroup = UndoManager.BeginGroup(UndoSource);
        }

        private void OffsetEditorCanvas_MouseMove(object e, MouseEventArgs o)
        {
            MouseButtonState leftButton = o.LeftButton;
            if (leftButton == MouseButtonState.Pressed)
            {
                // Only a drag that started on this canvas moves the mark.
                if (Mouse.Captured == offsetEditorCanvas)
                {
                    Point position = o.GetPosition(offsetEditorCanvas);
                    SetOffsetFromPosition(position);
                }
            }
        }

        /// <summary>
        /// Converts a canvas position to an offset, taking the canvas centre as zero.
        /// </summary>
        private void SetOffsetFromPosition(Point e)
        {
            // Travel radius in pixels, so the mark stays inside the canvas; for a 200-wide canvas
            // and a 20-wide mark it is 100 − 10 = 90.
            double actualWidth = offsetEditorCanvas.ActualWidth/2 - shadowMark.ActualWidth/2;
            Point point = e -
                          new Vector(offsetEditorCanvas.ActualWidth/2,
                                     offsetEditorCanvas.ActualHeight/2);
            // Both axes are scaled by the width-based radius; with radius 90, a point 45 px right
            // of and 45 px above centre gives (12.5, −12.5), and 100 px right gives 27.8, which is
            // clamped to 25.
            Point point2 = new Point((point.X/actualWidth)*MaxOffset, (point.Y/actualWidth)*MaxOffset);
            if (point2.X > MaxOffset)
            {
                point2.X = MaxOffset;
            }
            if (point2.X < -MaxOffset)
            {
                point2.X = -MaxOffset;
            }
            if (point2.Y > MaxOffset)
            {
                point2.Y = MaxOffset;
            }
            if (point2.Y < -MaxOffset)
            {
                point2.Y = -MaxOffset;
            }
            SetOffset(point2);
        }

        /// <summary>
        /// Shared end point for mouse, text-box and command-driven changes.
        /// </summary>
        private void SetOffset(Point e)
        {
            double actualWidth = offsetEditorCanvas.ActualWidth/2 - shadowMark.ActualWidth/2;
            // Inverse of SetOffsetFromPosition: an offset of 12.5 with radius 90 places the mark
            // 45 px from centre.
            XCanvas.SetXFromCenter(shadowMark, (e.X*actualWidth)/MaxOffset);
            XCanvas.SetYFromCenter(shadowMark, (e.Y*actualWidth)/MaxOffset);
            // Writing the boxes raises their ValueChanged handlers, which rebuild the point from
            // the rounded box values.
            xOffsetTextBox.Value = (decimal) Math.Round(e.X, 2);
            yOffsetTextBox.Value = (decimal) Math.Round(e.Y, 2);
            offset = e;
            ExecuteCommand();
        }

        private void ExecuteCommand()
        {
            // Suppressed during a can-execute query so that displaying the command's value does
            // not feed it back as a new execution.
            if (isUpdating)
            {
                return;
            }
            CommandTool.Execute(this);
        }

        private void OffsetEditorCanvas_MouseUp(object e, MouseButtonEventArgs o)
        {
            Point position = o.GetPosition(offsetEditorCanvas);
            // The release position is applied as a final update before capture is released and the
            // drag's undo group is closed.
            SetOffsetFromPosition(position);
            Mouse.Capture(null);
            // Guards against a button-up that had no matching button-down on this canvas.
            if (UndoGroup != null)
            {
                UndoGroup.Dispose();
            }
            UndoGroup = null;
        }

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }


        private static void OnCommandPropertyChanged(DependencyObject e, DependencyPropertyChangedEventArgs o)
        {
            var offsetEditor = (OffsetEditor) e;
            offsetEditor.OnCommandChanged((ICommand) o.OldValue, (ICommand) o.NewValue);
        }

        public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
        {
            add { AddHandler(CommandChangedEvent, value); }
            remove { RemoveHandler(CommandChangedEvent, value); }
        }

        /// <summary>
        /// Raises CommandChanged, then moves the CanExecuteChanged subscription from the old
        /// command to the new one.
        /// </summary>
        protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
        {
            var eventArg = new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue)
                               {
                                   RoutedEvent = CommandChangedEvent
                               };
            RaiseEvent(eventArg);
            // Created lazily so that the same delegate is attached and later detached.
            if (canExecuteChangedHandler == null)
            {
                canExecuteChangedHandler = OnCanExecuteChanged;
            }
            // Runs while currentCommand still refers to the old command, so the old subscription
            // is the one removed.
            UnhookCommand();
            currentCommand = newValue;
            if (currentCommand == null)
            {
                canExecuteChangedHandler = null;
            }
            // A hidden editor subscribes later, when OnIsVisibleChanged calls HookCommand.
            if (IsVisible)
            {
                HookCommand();
            }
        }

        private void HookCommand()
        {
            if (currentCommand != null)
            {
                currentCommand.CanExecuteChanged += canExecuteChangedHandler;
            }
            // Queried even when no command is set, which re-enables the control.
            UpdateCanExecute();
        }

        private void UnhookCommand()
        {
            if (currentCommand != null)
            {
                currentCommand.CanExecuteChanged -= canExecuteChangedHandler;
            }
        }

        private void OnCanExecuteChanged(object e, EventArgs o)
        {
            UpdateCanExecute();
        }

        /// <summary>
        /// Asks the command whether it can run with the current offset and takes back an optional
        /// point to show and an undo source.
        /// </summary>
        protected virtual void UpdateCanExecute()
        {
            // Guards against a nested call while a query is already running.
            if (isUpdating)
            {
                return;
            }
            ICommand command = Command;
            try
            {
                if (command == null)
                {
                    IsEnabled = true;
                    return;
                }
                isUpdating = true;
                var commandCanExecuteParameter = new CommandCanExecuteParameter(CommandParameter);
                bool flag = CommandTool.CanExecute(this, commandCanExecuteParameter);
                IsEnabled = flag;
                // A returned value is cast to Point and displayed without executing the command,
                // because isUpdating is still true.
                if (commandCanExecuteParameter.ReturnValue != null)
                {
                    var point = (Point) commandCanExecuteParameter.ReturnValue;
                    SetOffset(point);
                }
                UndoSource = commandCanExecuteParameter.UndoSource;
            }
            finally
            {
                isUpdating = false;
            }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement) GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }


        /// <summary>
        /// A new target can change the command's answer, so the state is queried again.
        /// </summary>
        private static void OnCommandTargetPropertyChanged(DependencyObject e, DependencyPropertyChangedEventArgs o)
        {
            var offsetEditor = (OffsetEditor) e;
            offsetEditor.UpdateCanExecute();
        }

        /// <summary>
        /// Boxes the current offset; it has no setter and only changes through SetOffset.
        /// </summary>
        public object CommandParameter
        {
            get { return offset; }
        }

        /// <summary>
        /// Registers the Command and CommandTarget dependency properties with change callbacks, and
        /// the bubbling CommandChanged routed event.
        /// </summary>
        static OffsetEditor()
        {
            CommandProperty = DependencyProperty.Register("Command", typeof (ICommand),
                                                          typeof (OffsetEditor),
                                                          new PropertyMetadata(null,
                                                                               OnCommandPropertyChanged));
            CommandChangedEvent = EventManager.RegisterRoutedEvent("CommandChanged", RoutingStrategy.Bubble,
                                                                   typeof (RoutedPropertyChangedEventHandler<ICommand>),
                                                                   typeof (OffsetEditor));
            CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof (IInputElement),
                                                                typeof (OffsetEditor), new PropertyMetadata(null, OnCommandTargetPropertyChanged));
        }
    }
}
