using System;
using System.Diagnostics.Contracts;
using System.Windows.Input;

namespace Netperf_UI.Utilities
{
    /// <summary>
    /// A command that calls delegates: one to execute, one (optional) to tell whether it can.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly bool _isAutomaticRequeryDisabled;

        /// <param name="execute">Runs the command with its parameter.</param>
        /// <param name="canExecute">Whether the command can run with that parameter; null: always.</param>
        /// <param name="isAutomaticRequeryDisabled">
        /// False: WPF asks <see cref="CanExecute" /> again whenever it requeries its commands
        /// (<see cref="CommandManager.RequerySuggested" />); true: it is never asked again.
        /// </param>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute, bool isAutomaticRequeryDisabled)
        {
            Contract.Requires(execute != null);
            _execute = execute;
            _canExecute = canExecute;
            _isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }

        /// <summary>
        /// Handlers are passed to CommandManager.RequerySuggested, which keeps only weak references
        /// to them, so a subscriber that holds no reference of its own may be collected. With
        /// requery disabled the handler is dropped and CanExecuteChanged is never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (!_isAutomaticRequeryDisabled)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (!_isAutomaticRequeryDisabled)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            // A null canExecute means the command can always run.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
