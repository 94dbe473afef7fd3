/*
 * Plain holder of a command, its parameter and its target, usable as an `ICommandSource` wherever
 * no control supplies one, for example with `CommandTool`. The properties raise no change
 * notifications, so bindings do not see later changes.
 */
using System.Windows;
using System.Windows.Input;

namespace MineTro.Wpf {
    public class SimpleCommandSource : ICommandSource {
        private ICommand m_Command;
        /// <inheritdoc />
        public ICommand Command {
            get { return m_Command; }
            set { m_Command = value; }
        }

        private object m_CommandParameter;
        /// <inheritdoc />
        public object CommandParameter {
            get { return m_CommandParameter; }
            set { m_CommandParameter = value; }
        }

        private IInputElement m_CommandTarget;
        /// <inheritdoc />
        public IInputElement CommandTarget {
            get { return m_CommandTarget; }
            set { m_CommandTarget = value; }
        }
    }
}
