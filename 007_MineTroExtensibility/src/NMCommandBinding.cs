/*
 * Joins an NMCommand to the handlers that run it and tell whether it can run, in the command
 * bindings of an application context.
 */
namespace MineTro.Extensibility
{
    public class NMCommandBinding
    {
        public NMCommandBinding(INMCommand command, CommandExecuteHandler executed, CommandCanExecuteHandler canExecute)
        {
            this.Command = command;
            this.Executed = executed;
            this.CanExecute = canExecute;
        }

        public INMCommand Command { get; private set; }

        public CommandExecuteHandler Executed { get; private set; }

        public CommandCanExecuteHandler CanExecute { get; private set; }
    }
}
