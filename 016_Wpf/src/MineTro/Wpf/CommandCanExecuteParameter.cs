using MineTro.Extensibility;
using MineTro.Utils;

namespace MineTro.Wpf
{
    /// <summary>
    /// Parameter passed to a command when querying whether it can execute.
    /// </summary>
    public class CommandCanExecuteParameter
    {
        /// <summary>
        /// Initializes a new instance of a <see cref="CommandCanExecuteParameter"/> class.
        /// </summary>
        public CommandCanExecuteParameter(object parameter)
        {
            Parameter = parameter;
        }

        private object parameter;
        /// <summary>
        /// Gets the parameter of the command.
        /// </summary>
        public object Parameter { get { return parameter; } private set { parameter = value; } }

        private object returnValue;
        /// <summary>
        /// Gets or sets the return value of the command.
        /// </summary>
        public object ReturnValue { get { return returnValue; } set { returnValue = value; } }

        private double? minimum;
        /// <summary>
        /// Gets or sets the minimum for a <see cref="Slider"/> implementation.
        /// </summary>
        public double? Minimum { get { return minimum; } set { minimum = value; } }
        private double? maximum;
        /// <summary>
        /// Gets or sets the maximum for a <see cref="Slider"/> implementation.
        /// </summary>
        public double? Maximum { get { return maximum; } set { maximum = value; } }
        private bool? isChecked;
        /// <summary>
        /// Gets or sets if the <see cref="Button"/> implementation has to be checked.
        /// </summary>
        public bool? IsChecked { get { return isChecked; } set { isChecked = value; } }
        private IUndoSource undoSource;
        /// <summary>
        /// Gets or sets the undo source to register.
        /// </summary>
        public IUndoSource UndoSource { get { return undoSource; } set { undoSource = value; } }

        private bool isPreviewing;
        /// <summary>
        /// Gets or sets if the command is currently used for previewing an action.
        /// </summary>
        public bool IsPreviewing { get { return isPreviewing; } set { isPreviewing = value; } }
    }
}
