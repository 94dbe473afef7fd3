/*
 * Runs commands and asks whether they can run, dispatching to `RoutedCommand` with a target or to
 * a plain `ICommand` without one. The `ICommandSource` overloads pick the target: `CommandTarget`
 * first, else the source itself when no element has keyboard focus, else null so the routed
 * command uses the focused element. Inside a `CanExecute` handler, the setter helpers write
 * results into a `CommandCanExecuteParameter` when the event's parameter is one, and do nothing
 * otherwise. The overloads that take a `CommandCache` write the same values to the cache first and
 * then to the event args. `GetParameter` and `GetIsPreviewing` read the wrapped value back out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DevComponents.WpfRibbon;
using MineTro.Utils;

namespace MineTro.Wpf {
    /// <summary>
    /// This helper class is here to integrate the use of the <see cref="CommandCanExecuteParameter"/>,
    /// the provide a more semantic API to the CommandParameter.
    /// </summary>
    public static class CommandTool {
        /// <summary>
        /// Determines whether the specified source can execute.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>true when the source can be executed</returns>
        public static bool CanExecute( ICommandSource source ) {
            // A null source can never execute.
            if( source == null ) {
                return false;
            }
            return CanExecute( source, source.CommandParameter );
        }

        /// <summary>
        /// Determines whether the specified source can execute.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// 	<c>true</c> when the <paramref name="source"/> can be executed.
        /// </returns>
        public static bool CanExecute( ICommandSource source, object parameter ) {
            if( source == null ) {
                return false;
            }
            var command = source.Command;
            if( command == null ) {
                return false;
            }
            // A routed command with a null target routes from the focused element. When nothing
            // has focus, the source itself starts the route instead, and the target stays null if
            // the source is not an `IInputElement`.
            IInputElement target = source.CommandTarget;
            if( target == null && Keyboard.FocusedElement == null ) {
                target = source as IInputElement;
            }
            // Walks from the element's window up through its owners, looking for one that is
            // active.
            var element = source as UIElement;
            if( element != null ) {
                Window win = Window.GetWindow( element );
                while( win != null ) {
                    if( win.IsActive ) {
                        break;
                    }
                    win = win.Owner;
                }
                // When no window in the chain is active, or the element is not in a window at all,
                // the command is not queried and the element's current `IsEnabled` is returned. An
                // element in a floating window whose owner is the active main window still gets a
                // real query.
                if( win == null ) {
                    return element.IsEnabled;
                }
            }
            return CanExecute( command, parameter, target );
        }

        /// <summary>
        /// Determines whether the specified command can execute.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="target">The target.</param>
        /// <returns>
        /// 	<c>true</c> if [the command can execute] else <c>false</c>.
        /// </returns>
        public static bool CanExecute( ICommand command, object parameter, IInputElement target ) {
            if( command == null ) {
                return false;
            }
            // Only a routed command uses the target. A plain command sees only the parameter.
            var routed = command as RoutedCommand;
            if( routed == null ) {
                return command.CanExecute( parameter );
            }
            return routed.CanExecute( parameter, target );
        }

        /// <summary>
        /// Executes the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        public static void Execute( ICommandSource source ) {
            // Unlike `CanExecute`, this overload needs a non-null source, because it reads
            // `CommandParameter` before the null check in the next overload.
            Execute( source, source.CommandParameter );
        }

        /// <summary>
        /// Executes the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="parameter">The parameter.</param>
        public static void Execute( ICommandSource source, object parameter ) {
            if( source == null ) {
                return;
            }
            var command = source.Command;
            if( command == null ) {
                return;
            }
            // Picks the target the same way as `CanExecute`, but without the active-window check.
            IInputElement target = source.CommandTarget;
            if( target == null && Keyboard.FocusedElement == null ) {
                target = source as IInputElement;
            }
            Execute( command, parameter, target );
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="target">The target.</param>
        public static void Execute( ICommand command, object parameter, IInputElement target ) {
            if( command == null ) {
                return;
            }
            var routedCommand = command as RoutedCommand;
            if( routedCommand == null ) {
                command.Execute( parameter );
            }
            else {
                routedCommand.Execute( parameter, target );
            }
            // After a non-preview execution with a wrapper parameter, closes the `ButtonDropDown`
            // popup that holds the target. A previewing execution leaves the popup open. With a
            // null target nothing is closed.
            if( target is FrameworkElement && parameter is CommandCanExecuteParameter ) {
                if( ( parameter as CommandCanExecuteParameter ).IsPreviewing == true ) {
                    return;
                }
                ButtonDropDown.ClosePopup( target as FrameworkElement );
            }
        }

        /// <summary>
        /// Gets the name of the commands routed command.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>null when <see cref="ICommandSource.Command"/> is not a <see cref="RoutedCommand"/>.
        /// </returns>
        public static string GetName( ICommandSource source ) {
            // Returns null for a null source or a command that is not routed.
            if( source == null ) {
                return null;
            }
            var command = source.Command as RoutedCommand;
            if( command == null ) {
                return null;
            }
            return command.Name;
        }

        /// <summary>
        /// Sets the value of the command execute parameter.
        /// This also enables it to set the <see cref="CommandCanExecuteParameter.UndoSource"/>
        /// parameter when <paramref name="currentvalue"/> is an <see cref="IUndoSource"/>
        /// and sets <paramref name="currentvalue"/> to
        /// <see cref="CommandCanExecuteParameter.IsChecked"/> when it is a boolean.
        /// </summary>
        /// <param name="e">The event args.</param>
        /// <param name="currentvalue">The currentvalue.</param>
        public static void SetValue( CanExecuteRoutedEventArgs e, object currentvalue ) {
            // `ReturnValue` takes any value. An `IUndoSource` is also stored as the undo source.
            var parameter = e.Parameter as CommandCanExecuteParameter;
            if( parameter != null ) {
                parameter.ReturnValue = currentvalue;
                if( currentvalue is IUndoSource ) {
                    parameter.UndoSource = (IUndoSource)currentvalue;
                }
            }
            // Outside the wrapper check because `SetIsChecked` checks for the wrapper itself.
            // `SetValue(e, true)` sets both `ReturnValue` and `IsChecked` to true.
            if( currentvalue is bool ) {
                SetIsChecked( e, (bool)currentvalue );
            }
        }

        /// <summary>
        /// Sets the undo source on the <see cref="CommandCanExecuteParameter"/> when the event
        /// parameter has not been overwritten by an other type.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="undo">The undo.</param>
        public static void SetUndoSource( CanExecuteRoutedEventArgs e, IUndoSource undo ) {
            // Silently does nothing when the parameter is not a wrapper, so handlers can call this
            // without checking the parameter type.
            var parameter = e.Parameter as CommandCanExecuteParameter;
            if( parameter == null ) {
                return;
            }
            parameter.UndoSource = undo;
        }

        /// <summary>
        /// Sets the is checked.
        /// </summary>
        /// <param name="e">The event.</param>
        /// <param name="isChecked">The value.</param>
        public static void SetIsChecked( CanExecuteRoutedEventArgs e, bool isChecked ) {
            var parameter = e.Parameter as CommandCanExecuteParameter;
            if( parameter == null ) {
                return;
            }
            parameter.IsChecked = isChecked;
        }

        /// <summary>
        /// Sets the min max, when the event parameter contains a <see cref="CommandCanExecuteParameter"/>
        /// after querying CanExecute.
        /// </summary>
        /// <param name="e">The event.</param>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        public static void SetMinMax( CanExecuteRoutedEventArgs e, double min, double max ) {
            var parameter = e.Parameter as CommandCanExecuteParameter;
            if( parameter == null ) {
                return;
            }
            // Stores the range without checking that min is not greater than max.
            parameter.Minimum = min;
            parameter.Maximum = max;
        }

        /// <summary>
        /// Sets whether the requested command can execute.
        /// </summary>
        /// <param name="e">The event.</param>
        /// <param name="can">if set to <c>true</c> the command can execute.</param>
        public static void SetCanExecute( CanExecuteRoutedEventArgs e, bool can ) {
            // The only setter that needs no wrapper: it writes straight to the event args.
            e.CanExecute = can;
        }

        /// <summary>
        /// Overload of <see cref="SetValue(CanExecuteRoutedEventArgs,object)"/> supporting
        /// <see cref="CommandCache"/>.
        /// </summary>
        public static void SetValue( CommandCache cc, CanExecuteRoutedEventArgs e, object currentvalue ) {
            // A null cache is skipped, and the event args are always updated. The same order
            // applies to the other cache overloads below.
            if( cc != null ) {
                cc.SetValue( e, currentvalue );
            }
            SetValue( e, currentvalue );
        }

        /// <summary>
        /// Overload of <see cref="SetUndoSource"/> supporting
        /// <see cref="CommandCache"/>.
        /// </summary>
        public static void SetUndoSource( CommandCache cc, CanExecuteRoutedEventArgs e, IUndoSource undo ) {
            if( cc != null ) {
                cc.SetUndoSource( e, undo );
            }
            SetUndoSource( e, undo );
        }

        /// <summary>
        /// Overload of <see cref="SetIsChecked"/> supporting
        /// <see cref="CommandCache"/>.
        /// </summary>
        public static void SetIsChecked( CommandCache cc, CanExecuteRoutedEventArgs e, bool isChecked ) {
            if( cc != null ) {
                cc.SetIsChecked( e, isChecked );
            }
            SetIsChecked( e, isChecked );
        }

        /// <summary>
        /// Overload of <see cref="SetMinMax"/> supporting
        /// <see cref="CommandCache"/>.
        /// </summary>
        public static void SetMinMax( CommandCache cc, CanExecuteRoutedEventArgs e, double min, double max ) {
            if( cc != null ) {
                cc.SetMinMax( e, min, max );
            }
            SetMinMax( e, min, max );
        }

        /// <summary>
        /// Overload of <see cref="SetCanExecute"/> supporting
        /// <see cref="CommandCache"/>.
        /// </summary>
        public static void SetCanExecute( CommandCache cc, CanExecuteRoutedEventArgs e, bool can ) {
            if( cc != null ) {
                cc.SetCanExecute( e, can );
            }
            SetCanExecute( e, can );
        }

        /// <summary>
        /// Gets the command parameter given through the CommandParameter in xaml.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns>
        /// the unwrapped parameter object, this means when the workflow
        /// executing the command goes the <see cref="CommandCanExecuteParameter"/>,
        /// the wrapper will be unwrapped and the object returned.
        /// </returns>
        public static object GetParameter( ExecutedRoutedEventArgs e ) {
            return GetParameter( e.Parameter );
        }

        /// <summary>
        /// Gets the command parameter given through the CommandParameter in xaml.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns>
        /// the unwrapped parameter object, this means when the workflow
        /// executing the command goes the <see cref="CommandCanExecuteParameter"/>,
        /// the wrapper will be unwrapped and the object returned.
        /// </returns>
        public static object GetParameter( CanExecuteRoutedEventArgs e ) {
            return GetParameter( e.Parameter );
        }

        /// <summary>
        /// A wrapper is replaced by its inner parameter. Any other value, including null, is
        /// returned unchanged.
        /// </summary>
        private static object GetParameter( object p ) {
            CommandCanExecuteParameter parameter = p as CommandCanExecuteParameter;
            if( parameter != null ) {
                p = parameter.Parameter;
            }
            return p;
        }

        /// <summary>
        /// Gets the is previewing.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns></returns>
        public static bool GetIsPreviewing( ExecutedRoutedEventArgs e ) {
            return GetIsPreviewing( e.Parameter as CommandCanExecuteParameter );
        }

        /// <summary>
        /// Gets the is previewing.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns></returns>
        public static bool GetIsPreviewing( CanExecuteRoutedEventArgs e ) {
            return GetIsPreviewing( e.Parameter as CommandCanExecuteParameter );
        }


        /// <summary>
        /// False when the parameter is missing or not a wrapper.
        /// </summary>
        private static bool GetIsPreviewing( CommandCanExecuteParameter parameter ) {
            if( parameter == null ) {
                return false;
            }
            return parameter.IsPreviewing;
        }
    }
}
