/*
 * Defines a command whose Execute and CanExecute both receive a sender and an argument object.
 */
namespace MineTro.Extensibility {
    public interface INMCommand {
        void Execute(object sender, CommandExecute e);
        bool CanExecute(object sender, CommandCanExecute e);
    }
}
