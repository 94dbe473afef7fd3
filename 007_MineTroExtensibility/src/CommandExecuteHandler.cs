/*
 * Declares a void handler taking a sender object and a CommandExecute argument.
 */
#region


#endregion

namespace MineTro.Extensibility {
    public delegate void CommandExecuteHandler(object sender, CommandExecute e);
}
