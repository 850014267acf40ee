/*
 * ICommand that forwards Execute to a delegate and CanExecute to an optional predicate. A null
 * predicate means the command can always execute.
 */
using System;
using System.Windows.Input;

namespace GetVoices.ViewModels
{
    public class RelayCommand : ICommand
    {
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null execute delegate throws at construction time instead of on the first Execute.
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute(parameter);
        }

        /// <summary>
        /// CanExecuteChanged is routed to CommandManager.RequerySuggested. WPF therefore re-checks
        /// CanExecute whenever it requeries commands, and this class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }

        private readonly Action<object> m_execute;
        private readonly Predicate<object> m_canExecute;
    }
}
