/*
 * Connects WPF routed commands raised on a UI element to the formatting properties of a PowerGui
 * TextView. The constructor adds a CommandBinding for each supported command. Its Executed handler
 * writes a property of the view, usually from the command parameter. Its CanExecute handler first
 * applies the shared enable check, then reports the current state through CommandTool: the checked
 * flag, the value and the document's undo source. Each selection change in the view makes WPF
 * query the CanExecute handlers again, so toggle buttons and value pickers follow the caret.
 */
using System.Windows.Documents;
using System.Windows.Controls;
using Text = PowerGui.Text;
using System.Windows;
using System.Windows.Input;
using MineTro.Wpf;
using SD = System.Drawing;
using NScribe;
using MineTro.Utils;
using MineTro.Utils.Drawing;
using MineTro.Wpf.Dialogs;
using MineTro.Gui.Controls;

namespace MineTro.GUI
{
    /// <summary>
    /// Instances are created only through InitializeBindings and are not stored by the caller. They
    /// stay reachable through the handler delegates held by the element's bindings and the view's
    /// SelectionChanged event.
    /// </summary>
    internal class TextViewCommandBindings
    {
        PowerGui.Text.TextView view;

        /// <summary>
        /// Optional predicate from the host that can disable every command here at once, on top of
        /// the view's own Enabled flag.
        /// </summary>
        internal delegate bool GeneralCanExecuteTarget();
        GeneralCanExecuteTarget generalCanExecute;
        /// <summary>
        /// Returns true when no predicate was supplied, so the one-argument InitializeBindings
        /// leaves enabling to view.Enabled alone.
        /// </summary>
        bool CanExecute()
        {
            return generalCanExecute == null || generalCanExecute();
        }

        /// <summary>
        /// Most commands bind a method group of the same name for both handlers, and overload
        /// resolution picks the Executed or CanExecute overload. Commands that only use CanEditText
        /// have no checked state or value to report.
        /// </summary>
        TextViewCommandBindings(UIElement element, PowerGui.Text.TextView view,
                GeneralCanExecuteTarget target)
        {
            generalCanExecute = target;
            this.view = view;
            // The subscription is what keeps checked states current after the caret or selection
            // moves, because WPF would otherwise requery only on its own input triggers.
            view.SelectionChanged += new System.EventHandler(view_SelectionChanged);
            element.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleBold, command_ToggleBold, command_ToggleBold));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleItalic, command_ToggleItalic, command_ToggleItalic));
            element.CommandBindings.Add(new CommandBinding(Commands.ToggleStrikeout, command_ToggleStrikeout, command_ToggleStrikeout));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleUnderline, command_ToggleUnderline, command_ToggleUnderline));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.AlignCenter, command_AlignCenter, command_AlignCenter));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.AlignLeft, command_AlignLeft, command_AlignLeft));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.AlignRight, command_AlignRight, command_AlignRight));
            element.CommandBindings.Add(new CommandBinding(Commands.Kerning, command_Kerning, command_Kerning));
            element.CommandBindings.Add(new CommandBinding(Commands.Baseline, command_Baseline, command_Baseline));
            element.CommandBindings.Add(new CommandBinding(Commands.FontFamily, command_FontFamily, command_FontFamily));
            element.CommandBindings.Add(new CommandBinding(Commands.FontSize, command_FontSize, command_FontSize));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.IncreaseFontSize, command_IncreaseFontSize_exec, CanEditText));
            element.CommandBindings.Add(new CommandBinding(EditingCommands.DecreaseFontSize, command_DecreaseFontSize_exec, CanEditText));
            element.CommandBindings.Add(new CommandBinding(Commands.WritingDirectionLTR, command_WritingDirectionLTR, command_WritingDirectionLTR));
            element.CommandBindings.Add(new CommandBinding(Commands.WritingDirectionRTL, command_WritingDirectionRTL, command_WritingDirectionRTL));
            element.CommandBindings.Add(new CommandBinding(Commands.SetUnderlineColor, command_SetUnderlineColor_exec, CanEditText));
            element.CommandBindings.Add(new CommandBinding(Commands.SetTextColor, command_SetTextColor, command_SetTextColor));
            element.CommandBindings.Add(new CommandBinding(Commands.SetStrikethroughColor, command_SetStrikethroughColor_exec, CanEditText));
            element.CommandBindings.Add(new CommandBinding(Commands.AddHyperlink, command_AddHyperlink_exec, CanEditText));
        }

        void view_SelectionChanged(object sender, System.EventArgs e)
        {
            // Forces CommandManager to raise RequerySuggested, which reruns every CanExecute
            // handler below against the new selection's formatting.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Entry point with no extra predicate, so commands are enabled whenever the view is
        /// enabled.
        /// </summary>
        internal static void InitializeBindings(UIElement element, PowerGui.Text.TextView view)
        {
            InitializeBindings(element, view, null);
        }

        internal static void InitializeBindings(UIElement element, PowerGui.Text.TextView view,
                GeneralCanExecuteTarget target)
        {
            // The new object is deliberately not kept here; the bindings and the event
            // subscription hold it.
            new TextViewCommandBindings(element, view, target);
        }

        #region EventHandlers
        /// <summary>
        /// Shared gate used first by every CanExecute handler. A command runs only when the host
        /// predicate allows it and the view is enabled.
        /// </summary>
        void CanEditText(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute() && view.Enabled;
        }

        void command_ToggleBold(object sender, ExecutedRoutedEventArgs e)
        {
            view.Bold = !view.Bold;
        }

        /// <summary>
        /// The checked state is set only when the command is enabled, so disabled buttons get no
        /// checked state from this handler.
        /// </summary>
        void command_ToggleBold(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, view.Bold);
        }

        void command_ToggleItalic(object sender, ExecutedRoutedEventArgs e)
        {
            view.Italic = !view.Italic;
        }

        void command_ToggleItalic(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, view.Italic);
        }

        /// <summary>
        /// A numeric string parameter sets the style directly. Without one, the value cycles 0, 1,
        /// 2, 0. Example: Strikeout 2 with no parameter becomes 0, and parameter "1" sets 1.
        /// Parameter "300" or "abc" fails byte.TryParse and falls back to cycling.
        /// </summary>
        void command_ToggleStrikeout(object sender, ExecutedRoutedEventArgs e)
        {
            byte value;

            if (CommandTool.GetParameter(e) is string &&
                byte.TryParse(CommandTool.GetParameter(e) as string, out value))
                view.Strikeout = value;
            else
                view.Strikeout = (view.Strikeout < 2) ? (byte)(view.Strikeout + 1) : (byte)0;
        }

        void command_ToggleStrikeout(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
            {
                object parameter = CommandTool.GetParameter(e);
                byte byteValue;
                // Value, undo source and checked state are reported only for a parameter that
                // parses as a byte, so each style button is checked when its number equals the
                // current Strikeout.
                if (parameter is string && byte.TryParse((string)parameter, out byteValue))
                {
                    CommandTool.SetValue(e, view.Strikeout);
                    CommandTool.SetUndoSource(e, view.Document.UndoSource);
                    CommandTool.SetIsChecked(e, byteValue == view.Strikeout);
                }
            }
        }

        /// <summary>
        /// Same rule as strikeout: a byte string picks the underline style directly, and anything
        /// else steps through 0, 1, 2 and back to 0.
        /// </summary>
        void command_ToggleUnderline(object sender, ExecutedRoutedEventArgs e)
        {
            byte value;

            if (CommandTool.GetParameter(e) is string &&
                byte.TryParse(CommandTool.GetParameter(e) as string, out value))
                view.Underline = value;
            else
                view.Underline = (view.Underline < 2) ? (byte)(view.Underline + 1) : (byte)0;
        }

        void command_ToggleUnderline(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
            {
                // Unlike strikeout, the undo source is reported even when the parameter is missing
                // or not a byte; only the checked state needs a valid number.
                CommandTool.SetUndoSource(e, view.Document.UndoSource);
                object parameter = CommandTool.GetParameter(e);
                byte byteValue;
                if (parameter is string && byte.TryParse((string)parameter, out byteValue))
                    CommandTool.SetIsChecked(e, byteValue == view.Underline);
            }
        }

        /// <summary>
        /// The three alignment commands set one shared property, so at most one of their buttons
        /// reports checked at a time.
        /// </summary>
        void command_AlignLeft(object sender, ExecutedRoutedEventArgs e)
        {
            view.TextAlignment = PowerGui.Text.TextAlignment.Left;
        }

        void command_AlignLeft(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, view.TextAlignment == PowerGui.Text.TextAlignment.Left);
        }

        void command_AlignCenter(object sender, ExecutedRoutedEventArgs e)
        {
            view.TextAlignment = PowerGui.Text.TextAlignment.Center;
        }

        void command_AlignCenter(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, view.TextAlignment == PowerGui.Text.TextAlignment.Center);
        }

        void command_AlignRight(object sender, ExecutedRoutedEventArgs e)
        {
            view.TextAlignment = PowerGui.Text.TextAlignment.Right;
        }

        void command_AlignRight(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, view.TextAlignment == PowerGui.Text.TextAlignment.Right);
        }

        /// <summary>
        /// A null parameter leaves kerning unchanged. Any other value goes through
        /// NumericConverter.ConvertTo&lt;float&gt;.
        /// </summary>
        void command_Kerning(object sender, ExecutedRoutedEventArgs e)
        {
            object value = CommandTool.GetParameter(e);
            if (value == null) return;
            view.Kerning = NumericConverter.ConvertTo<float>(value);
        }

        void command_Kerning(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
            {
                object value = CommandTool.GetParameter(e);
                // Returning here leaves e.CanExecute as CanEditText set it, so a parameterless
                // kerning command stays enabled but reports no value or checked state.
                if (value == null) return;
                float actual = NumericConverter.ConvertTo<float>(value);
                CommandTool.SetValue(e, view.Kerning);
                // Kerning uses exact float equality for the checked state, unlike Baseline below.
                CommandTool.SetIsChecked(e, actual == view.Kerning);
                CommandTool.SetUndoSource(e, view.Document.UndoSource);
            }
        }

        void command_Baseline(object sender, ExecutedRoutedEventArgs e)
        {
            object value = CommandTool.GetParameter(e);
            if (value == null) return;
            view.BaseLine = NumericConverter.ConvertTo<float>(value);
        }

        void command_Baseline(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
            {
                object value = CommandTool.GetParameter(e);
                if (value == null) return;
                float actual = NumericConverter.ConvertTo<float>(value);
                CommandTool.SetValue(e, view.BaseLine);
                // Baseline is checked within a tolerance of 0.1. Example: parameter 1.05 against a
                // BaseLine of 1.0 gives a difference of 0.05, so it is checked; 1.2 gives 0.2, so
                // it is not.
                CommandTool.SetIsChecked(e, System.Math.Abs(actual - view.BaseLine) < 0.1f);
                CommandTool.SetUndoSource(e, view.Document.UndoSource);
            }
        }

        /// <summary>
        /// Only a string parameter is applied; a null or non-string parameter leaves the family
        /// unchanged.
        /// </summary>
        void command_FontFamily(object sender, ExecutedRoutedEventArgs e)
        {
            string family = CommandTool.GetParameter(e) as string;
            if (family == null) return;
            view.FontFamily = family;
        }

        void command_FontFamily(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
            {
                string family = CommandTool.GetParameter(e) as string;
                CommandTool.SetValue(e, view.FontFamily);
                // With no string parameter, family is null and the checked state is true only if
                // view.FontFamily is also null.
                CommandTool.SetIsChecked(e, family == view.FontFamily);
                CommandTool.SetUndoSource(e, view.Document.UndoSource);
            }
        }

        /// <summary>
        /// Only a boxed float is accepted. A double 12.0, an int or the string "12" fails the type
        /// test and is ignored.
        /// </summary>
        void command_FontSize(object sender, ExecutedRoutedEventArgs e)
        {
            object obj = CommandTool.GetParameter(e);
            if (!(obj is float)) return;
            float emSize = (float)obj;
            view.EmSize = emSize;
        }

        void command_FontSize(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
            {
                // The current size is reported as a value with no checked state, so one size
                // control can show it for any parameter.
                CommandTool.SetValue(e, view.EmSize);
                CommandTool.SetUndoSource(e, view.Document.UndoSource);
            }
        }

        /// <summary>
        /// Growing or shrinking is left to the view's SelectionBigger and SelectionSmaller.
        /// Enabling comes from CanEditText alone.
        /// </summary>
        void command_IncreaseFontSize_exec(object sender, ExecutedRoutedEventArgs e)
        {
            view.SelectionBigger();
        }

        void command_DecreaseFontSize_exec(object sender, ExecutedRoutedEventArgs e)
        {
            view.SelectionSmaller();
        }

        /// <summary>
        /// Both direction commands set one shared BidiLevel, so their checked states exclude each
        /// other.
        /// </summary>
        void command_WritingDirectionLTR(object sender, ExecutedRoutedEventArgs e)
        {
            view.BidiLevel = BidiLevel.LeftToRight;
        }

        void command_WritingDirectionLTR(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, view.BidiLevel == BidiLevel.LeftToRight);
        }

        void command_WritingDirectionRTL(object sender, ExecutedRoutedEventArgs e)
        {
            view.BidiLevel = BidiLevel.RightToLeft;
        }

        void command_WritingDirectionRTL(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
                CommandTool.SetIsChecked(e, view.BidiLevel == BidiLevel.RightToLeft);
        }

        /// <summary>
        /// Parameters that are not a WPF Media Color are ignored. Accepted colors are converted
        /// with ColorHelper.ToColor before they are assigned to the view.
        /// </summary>
        void command_SetUnderlineColor_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            if (parameter is System.Windows.Media.Color)
            {
                System.Windows.Media.Color mediaColor = (System.Windows.Media.Color)parameter;
                view.UnderlineColor = ColorHelper.ToColor(mediaColor);
            }
        }

        void command_SetTextColor(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            if (parameter is System.Windows.Media.Color)
            {
                System.Windows.Media.Color mediaColor = (System.Windows.Media.Color)parameter;
                view.TextColor = ColorHelper.ToColor(mediaColor);
            }
        }

        void command_SetTextColor(object sender, CanExecuteRoutedEventArgs e)
        {
            CanEditText(sender, e);
            if (e.CanExecute)
            {
                // The view's color is converted back through ColorHelper.ToColor, so a color
                // picker bound to this command can show the current text color.
                CommandTool.SetValue(e, ColorHelper.ToColor(view.TextColor));
            }
        }

        /// <summary>
        /// Same pattern as underline color: only a System.Windows.Media.Color parameter changes the
        /// strikeout color.
        /// </summary>
        void command_SetStrikethroughColor_exec(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = CommandTool.GetParameter(e);
            if (parameter is System.Windows.Media.Color)
            {
                System.Windows.Media.Color mediaColor = (System.Windows.Media.Color)parameter;
                view.StrikeoutColor = ColorHelper.ToColor(mediaColor);
            }
        }

        /// <summary>
        /// The selection is extended to the link first, so the dialog's display name is read from
        /// the extended selection's plain text. The dialog opens with the view's current link.
        /// </summary>
        void command_AddHyperlink_exec(object sender, ExecutedRoutedEventArgs e)
        {
            HyperlinkWindow hyperlinkWindow = new HyperlinkWindow();
            view.ExtendSelectionForLink();
            hyperlinkWindow.DisplayName = view.Selection().Text.ToPlainText();
            hyperlinkWindow.Url = view.Link;
            // ShowDialog returns a nullable bool. The link changes only on true; cancelling or
            // closing the dialog leaves it as it was.
            if (hyperlinkWindow.ShowDialog() == true)
                view.Link = hyperlinkWindow.Url;
        }

        void command_SetTextColor_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute();
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                parameter.ReturnValue = ColorHelper.ToColor(view.TextColor);
            }
        }

        void command_SetUnderlineColor_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute();
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                parameter.ReturnValue = ColorHelper.ToColor(view.UnderlineColor);
            }
        }

        void command_SetStrikethroughColor_can(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute();
            if (e.Parameter is CommandCanExecuteParameter)
            {
                CommandCanExecuteParameter parameter = e.Parameter as CommandCanExecuteParameter;
                parameter.ReturnValue = ColorHelper.ToColor(view.StrikeoutColor);
            }
        }
        #endregion
    }
}
