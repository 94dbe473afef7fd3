using System.Windows;

namespace MineTro.Extensibility
{
    /// <summary>
    /// Runs the <see cref="INMCommand"/> that <see cref="NMCommandHelper"/> attached to an element.
    /// Internal, so that it does not clash with System.Windows.Input.CommandManager elsewhere.
    /// </summary>
    internal static class CommandManager
    {
        public static void Execute(DependencyObject source)
        {
            INMCommand command = NMCommandHelper.GetNMCommand(source);
            if (command != null)
                command.Execute(source, new CommandExecute(NMCommandHelper.GetNMCommandParameter(source)));
        }
    }
}
