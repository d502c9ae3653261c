/*
 * Builds a command from delegates. If no CanExecute delegate is given, the command can always run.
 * Execute checks CanExecute again, so a direct call on a disabled command does nothing.
 */
using System;

namespace ELRITOR.Command
{
    /// <summary>
    /// Lambda Command
    /// </summary>
    class LambdaCommand : Command
	{
        #region: Fields
        private readonly Action<object> _Execute;
        private readonly Func<object, bool> _CanExecute;
        #endregion
        #region: Init
        public LambdaCommand(Action<object> Execute, Func<object, bool> CanExecute = null)
		{
			// A null action is rejected here, so _Execute is never null afterwards.
			_Execute = Execute ?? throw new ArgumentNullException(nameof(Execute));
            _CanExecute = CanExecute;
        }        
        #endregion
        #region: Methods
        public override bool CanExecute(object parameter) => _CanExecute?.Invoke(parameter) ?? true;
		public override void Execute(object parameter)
		{
			if (!CanExecute(parameter))
				return;
            _Execute(parameter);
        }
        #endregion
    }
}
