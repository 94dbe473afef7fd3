/*
 * Asks whether an NMCommand can run with the given parameter; a handler sets CanExecute.
 */
using System;

namespace MineTro.Extensibility
{
    public class CommandCanExecute : EventArgs
    {
        public CommandCanExecute(object parameter)
        {
            this.Parameter = parameter;
        }

        public object Parameter { get; private set; }

        public bool CanExecute { get; set; }
    }
}
