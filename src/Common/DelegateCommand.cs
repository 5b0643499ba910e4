/*
 * An ICommand that passes Execute and CanExecute on to the delegates given at construction. It
 * converts the untyped command parameter to T with Convert.ChangeType, or passes default(T) when
 * the parameter is null.
 */
using System;
using System.Windows.Input;

namespace wellevia.Common
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Predicate<T> m_CanExecute;
        private readonly Action<T> m_Execute;

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Predicate<T> canExecute)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            if (m_CanExecute == null)
            {
                return true;
            }

            // Example: with T = int, the string "5" becomes 5; a value that ChangeType cannot
            // convert throws.
            return m_CanExecute(parameter != null ? (T)Convert.ChangeType(parameter, typeof(T)) : default(T));
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// CanExecuteChanged fires only when a caller invokes this; nothing in this class raises
        /// it.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter != null ? (T)Convert.ChangeType(parameter, typeof(T)) : default(T));
        }
    }
}
