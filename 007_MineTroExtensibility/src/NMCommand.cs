/*
 * A command a plug-in defines and binds with an NMCommandBinding in the command bindings of the
 * application context. Executing it runs the first binding of this command that can execute; a
 * binding with no CanExecute handler always can.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MineTro.Extensibility
{
    public class NMCommand : INMCommand
    {
        public void Execute(object sender, CommandExecute e)
        {
            NMCommandBinding binding = GetBindings().FirstOrDefault(b => CanExecute(b, sender, e.Parameter));
            if (binding != null && binding.Executed != null)
            {
                binding.Executed(sender, e);
            }
        }

        public bool CanExecute(object sender, CommandCanExecute e)
        {
            e.CanExecute = GetBindings().Any(b => CanExecute(b, sender, e.Parameter));
            return e.CanExecute;
        }

        private static bool CanExecute(NMCommandBinding binding, object sender, object parameter)
        {
            if (binding.CanExecute == null)
            {
                return true;
            }

            var e = new CommandCanExecute(parameter);
            binding.CanExecute(sender, e);
            return e.CanExecute;
        }

        private IEnumerable<NMCommandBinding> GetBindings()
        {
            var context = Application.Current == null ? null : Application.Current.MainWindow as IApplicationContext;
            if (context == null || context.CommandBindings == null)
            {
                return Enumerable.Empty<NMCommandBinding>();
            }

            return context.CommandBindings.Where(b => b.Command == this).ToArray();
        }
    }
}
