/*
 * Implements ICommand by handing Execute and CanExecute to the given delegates; CanExecuteChanged
 * is raised only on request.
 */
using System;
using System.Windows.Input;

namespace Evdeza.WPF.Common.Commands
{
    public class CommandBase : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Func<object, bool> m_CanExecute;

        public event EventHandler CanExecuteChanged;

        public CommandBase(Action<object> pExecute, Func<object, bool> pCanExecute)
        {
            m_Execute = pExecute;
            m_CanExecute = pCanExecute;
        }

        public bool CanExecute(object pParameter)
        {
            // A null predicate makes the command always executable, and a null action makes
            // Execute do nothing.
            return m_CanExecute?.Invoke(pParameter) ?? true;
        }

        public void Execute(object pParameter)
        {
            m_Execute?.Invoke(pParameter);
        }

        /// <summary>
        /// Owners call this when their condition changes, because nothing else in this class raises
        /// the event.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
