/*
 * Wraps an execute delegate and an optional canExecute predicate as an ICommand, with availability
 * re-queried through the command manager.
 */
using System;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    public class TargetCommand : ICommand
    {
        #region constructor

        public TargetCommand(Action<object> execute)
            : this(null, execute)
        {
        }

        public TargetCommand(Predicate<object> canExecute, Action<object> execute)
        {
            m_CanExecute = canExecute;
            m_Execute = execute;
        }

        #endregion constructor

        #region ICommand members

        public virtual bool CanExecute(object parameter)
        {
            // No predicate means the command is always available.
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Runs without consulting CanExecute; a null execute delegate throws here.
            m_Execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are forwarded to CommandManager.RequerySuggested, so availability is
            // re-checked on WPF's general requery signal rather than on a change this class
            // raises.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion ICommand members

        #region private members
        private Predicate<object> m_CanExecute;
        private Action<object> m_Execute;
        #endregion private members
    }
}
