/*
 * Base for commands whose CanExecuteChanged hooks into CommandManager.RequerySuggested, so WPF
 * asks CanExecute again on its own requery passes instead of being told by each command.
 */
using System;
using System.Windows.Input;

namespace ELRITOR.Command
{
    abstract class Command : ICommand
    {
        #region: Interface ICommand
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);
        #endregion
    }
}
