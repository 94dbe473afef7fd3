/*
 * Runs a ribbon button's command as a temporary preview: a focus starts a timer, and when it fires
 * the command runs inside an undo group on the undo source that its handler reports. Leaving or
 * hiding the button schedules a delayed cancel that rolls the group back, while moving straight to
 * another button swaps previews at once. All state is static, so only one element is previewed at
 * a time across the application. The shared PreviewMode command tells the target when a preview
 * begins or ends, and SetMouseOver ends the undo groups to keep the change before it closes the
 * drop-down popup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MineTro.Utils;
using DevComponents.WpfRibbon;
using System.Windows.Threading;

namespace MineTro.Wpf
{
    public partial class CommandPreview : DependencyObject
    {
        /// <summary>
        /// Attached flag whose changes run OnSetCommandCallback. The other three attached
        /// properties take priority over the element's own ICommandSource values when
        /// GetCommandSource builds a source.
        /// </summary>
        public static readonly DependencyProperty IsPreviewProperty =
            DependencyProperty.RegisterAttached("IsPreview", typeof(Boolean),
            typeof(CommandPreview), new PropertyMetadata(false,
                new PropertyChangedCallback(OnSetCommandCallback)));

        public static readonly DependencyProperty
            CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter",
            typeof(object), typeof(CommandPreview),
            new PropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty
            CommandTargetProperty =
            DependencyProperty.RegisterAttached("CommandTarget",
            typeof(IInputElement), typeof(CommandPreview),
            new PropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand),
            typeof(CommandPreview),
            new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets up the preview mode.
        /// </summary>
        public static RoutedCommand PreviewMode { get; private set; }

        /// <summary>
        /// Gets milliseconds until which the command preview will be delayed.
        /// </summary>
        public static double MillisDelay
        {
            // WaitPreview uses this both as the delay before a preview starts and as the grace
            // period before a cancel takes effect.
            get { return 250; }
        }

        static CommandPreview()
        {
            // One routed command shared by all previews; DetectCommandTargetBestSource executes it
            // with true or false so the target can react to the start and end of a preview.
            PreviewMode = new RoutedCommand();
        }

        // Accessors
        public static object GetIsPreview(UIElement obj)
        {
            return obj.GetValue(IsPreviewProperty);
        }

        public static void SetIsPreview(UIElement obj, bool value)
        {
            obj.SetValue(IsPreviewProperty, value);
        }

        static void OnElementVisible(object s, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)s;

            // Hiding the element ends its preview the same way a leave does.
            if (!element.IsVisible)
                CancelPreview(element);
        }

        static void OnElementFocus(object s, RoutedEventArgs e)
        {
            StartPreview(s as DependencyObject);
        }

        static void OnElementLeave(object s, RoutedEventArgs e)
        {
            CancelPreview(s as DependencyObject);
        }

        static void OnElementMouseEnter(object s, RoutedEventArgs e)
        {
            IInputElement iie = s as IInputElement;

            // Commits only while the element still reports the pointer over it; otherwise the
            // event is ignored.
            if (iie != null && iie.IsMouseOver)
                SetMouseOver(s as DependencyObject);
        }

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }


        public static IInputElement GetCommandTarget(DependencyObject obj)
        {
            return (IInputElement)obj.GetValue(CommandTargetProperty);
        }

        public static void SetCommandTarget(DependencyObject obj, IInputElement value)
        {
            obj.SetValue(CommandTargetProperty, value);
        }


        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        #region Preview Execution Methods
        /// <summary>
        /// Static state shared by every element: _isPreviewing holds from the first timer tick
        /// until a cancel tick, _timer holds the pending timer if there is one, and the rest describe
        /// the one element being previewed and the undo group around its changes.
        /// </summary>
        private static bool _isPreviewing = false;
        private static DispatcherTimer _timer = null;
        private static DependencyObject _currentlyPreviewed = null;
        private static SimpleCommandSource _currentCmdSource = null;

        private static IUndoSource _undoSource = null;
        private static UndoManagerGroup _undoGroup = null;

        /// <summary>
        /// Starts previewing the action, after a delay unless a preview is already running.
        /// </summary>
        private static void StartPreview(DependencyObject obj)
        {
            // The first preview waits MillisDelay. Once a preview is running, reaching another
            // button stops the pending cancel timer and swaps at once, so moving across the ribbon
            // doesn't wait again for each button.
            if (!_isPreviewing)
            {
                WaitPreview(obj);
            }
            else
            {
                StopTimer();
                StartPreviewImmediate(obj);
            }
        }

        private static void CancelPreview(DependencyObject obj)
        {
            // While previewing, the cancel is delayed too: the timer ticks with null and
            // EndPreview rolls back, unless StartPreview reaches another element first and stops
            // the timer.
            if (_isPreviewing)
            {
                WaitPreview(null);
                return;
            }

            // No preview is running yet, so only the pending start timer has to be dropped;
            // Refresh clears any leftover state.
            StopTimer();
            Refresh();
        }

        private static void StartPreviewImmediate(DependencyObject obj)
        {
            // Rolls back whatever the previous element previewed before the new one is applied.
            Refresh();

            if (obj == null)
                return;

            _currentlyPreviewed = obj;
            _currentCmdSource = GetCommandSource(obj);
            // The undo source is looked up only when the element has a command.
            _undoSource = _currentCmdSource != null ? GetUndoSource(obj) : null;
            _undoGroup = UndoManager.BeginGroup(_undoSource);
            // Without an undo group the command does not run; the element and command source stay
            // recorded until the next Refresh.
            if (_undoGroup == null)
                return;

            // Tells the target a preview is starting, and lets it redirect CommandTarget before
            // the command runs.
            DetectCommandTargetBestSource(true);

            // Add info to cmd source
            if (!(_currentCmdSource.CommandParameter is CommandCanExecuteParameter))
                _currentCmdSource.CommandParameter =
                    new CommandCanExecuteParameter(_currentCmdSource.CommandParameter);
            (_currentCmdSource.CommandParameter as CommandCanExecuteParameter).IsPreviewing = true;

            // The parameter has just been wrapped in a CommandCanExecuteParameter, reusing an
            // existing wrapper, and flagged IsPreviewing, so the handler can tell this run from a
            // real execution.
            CommandTool.Execute(_currentCmdSource);
        }

        private static void Refresh()
        {
            UndoManagerGroup group = _undoGroup;
            if (group != null)
            {
                UndoManager undoMgr = _undoSource.UndoManager;
                // Example: with GroupingLevel 3 it ends two nested groups, rolls back, reopens two
                // groups to restore the depth, then ends one more. With level 1 neither loop runs,
                // so it is a rollback followed by one EndGroup.
                int count = undoMgr.GroupingLevel;
                for (int i = 1; i < count; i++)
                    undoMgr.EndGroup(_undoGroup);
                _undoSource.UndoManager.Rollback();
                for (int i = 1; i < count; i++)
                    _undoGroup = undoMgr.BeginGroup();
                undoMgr.EndGroup(_undoGroup);

                // Tells the target the preview has ended.
                DetectCommandTargetBestSource(false);
            }
            // The state is cleared even when no group was open.
            _currentlyPreviewed = null;
            _currentCmdSource = null;

            _undoGroup = null;
            _undoSource = null;
        }

        /// <summary>
        /// Wait until a given time until the command preview occurs.
        /// </summary>
        /// <remarks>
        /// Waits a set millis from start time , if possible.
        /// </remarks>
        private static void WaitPreview(DependencyObject obj)
        {
            DependencyObject cobj = obj;
            DispatcherTimer dt;

            StopTimer();

            // A new timer on each call; StopTimer has disabled the old one, so at most one tick is
            // pending. cobj captures the element, and null means a delayed cancel.
            dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(MillisDelay);
            dt.Tick += delegate(object a, EventArgs e)
            {
                EndPreview(cobj);
            };
            _timer = dt;

            // Ticks after MillisDelay; EndPreview stops it, so it fires only once.
            dt.IsEnabled = true;
        }

        private static void EndPreview(DependencyObject obj)
        {
            StopTimer();

            // A null element is the delayed cancel queued by CancelPreview.
            if (obj == null)
            {
                _isPreviewing = false;
                Refresh();
                return;
            }

            _isPreviewing = true;
            StartPreviewImmediate(obj);
        }

        private static void StopTimer()
        {
            if (_timer != null)
                _timer.IsEnabled = false;

            _timer = null;
        }

        private static void SetMouseOver(DependencyObject obj)
        {
            if (_undoGroup != null)
            {
                UndoManager undoManager = _undoSource.UndoManager;
                // Ends every open level and then reopens as many, so the previewed change leaves
                // the group while the nesting depth stays the same; the last BeginGroup result
                // becomes _undoGroup.
                int count = undoManager.GroupingLevel;
                for (int i = 0; i < count; i++)
                    undoManager.EndGroup(_undoGroup);
                for (int i = 0; i < count; i++)
                    _undoGroup = undoManager.BeginGroup();
            }

            (obj as FrameworkElement).Dispatcher.BeginInvoke(
                (Action)delegate()
                {
                    // Queued on the dispatcher, so the popup closes after the current handler
                    // returns.
                    ButtonDropDown.ClosePopup(obj as FrameworkElement);
                },
                DispatcherPriority.Normal, null
                );
        }

        private static void DetectCommandTargetBestSource(bool in_preview)
        {
            if (_currentCmdSource == null)
                return;

            // The target is chosen in this order: the source's own target, then keyboard focus,
            // then the source itself if it is an input element.
            IInputElement iinit = _currentCmdSource.CommandTarget;
            if (iinit == null)
                iinit = Keyboard.FocusedElement;
            if (iinit == null)
                iinit = _currentCmdSource as IInputElement;

            if (in_preview)
            {
                CommandCanExecuteParameter parameters = new CommandCanExecuteParameter(in_preview);
                // A PreviewMode handler may return another element in ReturnValue. That element
                // then becomes the target and is saved on the source, so the previewed command
                // runs against it.
                CommandTool.CanExecute((ICommand)PreviewMode, (object)parameters, iinit);

                if (parameters.ReturnValue is IInputElement)
                {
                    iinit = (IInputElement)parameters.ReturnValue;
                    _currentCmdSource.CommandTarget = iinit;
                }
            }

            // Executing PreviewMode with true or false tells the chosen target that a preview is
            // starting or ending.
            CommandTool.Execute((ICommand)PreviewMode, (object)in_preview, iinit);
        }

        #endregion

        /// <summary>
        /// Gets command source for given dependency object.
        /// </summary>
        /// <param name="depo">Dependency object to find command source of.</param>
        /// <returns>Command source of dependency object.</returns>
        public static SimpleCommandSource GetCommandSource(DependencyObject depo)
        {
            // Every path through the body returns, so only depo itself is examined, never its
            // ancestors.
            while (depo != null)
            {
                SimpleCommandSource csrc = new SimpleCommandSource();
                ICommandSource icsrc = depo as ICommandSource;

                csrc.Command = GetCommand(depo);
                if (csrc.Command == null && icsrc != null)
                    csrc.Command = icsrc.Command;
                // With no command there is no source, and so no preview.
                if (csrc.Command == null)
                    return null;

                csrc.CommandParameter = GetCommandParameter(depo);
                if (csrc.CommandParameter == null && icsrc != null)
                    csrc.CommandParameter = icsrc.CommandParameter;

                csrc.CommandTarget = GetCommandTarget(depo);
                if (csrc.CommandTarget == null && icsrc != null)
                    csrc.CommandTarget = icsrc.CommandTarget;

                // Example: with no target set and a text box focused, the text box becomes the
                // target; with nothing focused, depo becomes the target if it is an input element.
                if (csrc.CommandTarget == null)
                    if (Keyboard.FocusedElement == null)
                    {
                        csrc.CommandTarget = depo as IInputElement;
                    }
                    else
                    {
                        csrc.CommandTarget = Keyboard.FocusedElement;
                    }

                return csrc;
            }

            return null;
        }

        public static IUndoSource GetUndoSource(DependencyObject depo)
        {
            // Returns null when the element has no command. Otherwise the command's CanExecute
            // runs with a wrapping parameter; the handler reports the undo source as ReturnValue
            // or through UndoSource, and ReturnValue takes priority.
            SimpleCommandSource sdo = GetCommandSource(depo);
            ICommandSource ics;

            while(sdo != null)
            {
                ics = sdo;

                while (ics != null)
                {
                    CommandCanExecuteParameter param =
                        new CommandCanExecuteParameter(ics.CommandParameter);
                    CommandTool.CanExecute(ics, param);

                    if (param.ReturnValue is IUndoSource)
                        return param.ReturnValue as IUndoSource;

                    return param.UndoSource;
                }
                return null;
            }
            return null;
        }
    }
}
