/*
 * Declares a void handler taking a sender object and a CommandCanExecute argument.
 */
#region


#endregion

namespace MineTro.Extensibility {
    public delegate void CommandCanExecuteHandler(object sender, CommandCanExecute e);
}
