/*
 * Adapts an asynchronous delegate to ICommand. CanExecute combines the optional predicate with a
 * busy flag, so a second run is refused while one is still pending. ExecuteAsync runs the delegate
 * and sends any exception to the given handler, or else to the shared
 * TaskExtensions.DefaultErrorHandler, then raises CanExecuteChanged. The non-generic subclass
 * adapts parameterless delegates by ignoring the argument.
 */
using System;
using System.Windows.Input;
using ObviVik.Commons.Extensions;

namespace ObviVik.Commons.Commands
{
    public class AsyncCommand<T> : ICommand
    {
        private bool _isExecuting;
        private readonly Func<T, System.Threading.Tasks.Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly Action<Exception> _errorHandler;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, System.Threading.Tasks.Task> execute, Func<T, bool> canExecute = null,
            Action<Exception> errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        /// <summary>
        /// A null predicate counts as true, and because the busy flag is checked first, the
        /// predicate is not called during a run.
        /// </summary>
        public bool CanExecute(T parameter) => !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);

        public async System.Threading.Tasks.Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
            {
                try
                {
                    _isExecuting = true;
                    await _execute(parameter);
                }
                catch (Exception ex)
                {
                    (_errorHandler ?? TaskExtensions.DefaultErrorHandler)?.Invoke(ex);
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            // Raised even when the run was refused, so bound controls re-query and see the cleared
            // busy flag.
            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged()
            => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);

        /// <summary>
        /// ICommand.Execute cannot be awaited, so the task is detached with FireAndForget.
        /// </summary>
        void ICommand.Execute(object parameter) => ExecuteAsync((T)parameter)
            .FireAndForget(_errorHandler);
    }

    public class AsyncCommand : AsyncCommand<object>
    {
        public AsyncCommand(Func<System.Threading.Tasks.Task> execute, Func<bool> canExecute = null,
            Action<Exception> errorHandler = null) : base(_ => execute(), _ => canExecute?.Invoke() ?? true,
            errorHandler: errorHandler)
        {
        }
    }
}
