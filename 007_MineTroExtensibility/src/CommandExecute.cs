/*
 * Carries the parameter of an NMCommand being executed.
 */
using System;

namespace MineTro.Extensibility
{
    public class CommandExecute : EventArgs
    {
        public CommandExecute(object parameter)
        {
            this.Parameter = parameter;
        }

        public object Parameter { get; private set; }
    }
}
