/*
 * Holds the message, error flag and optional retry action that an error view binds to;
 * RetryCommand invokes whatever action was set last.
 */
using System;
using System.Windows.Input;
using ObviVik.Commons;
using Xamarin.Forms;

namespace ObviVik.Controls.ViewModels
{
    public class ErrorComponent : NotifyPropertyChangedObject
    {
        public ErrorComponent()
        {
            RetryCommand = new Command(Retry);
        }

        private bool _hasError;
        public bool HasError
        {
            get => _hasError;
            private set => SetProperty(ref _hasError, value);
        }

        private bool _canRetry;
        private string _errorString;

        public bool CanRetry
        {
            get => _canRetry;
            private set => SetProperty(ref _canRetry, value);
        }

        private Action _retryAction;

        public ICommand RetryCommand { get; }

        private void Retry()
        {
            _retryAction?.Invoke();
        }

        public string ErrorString
        {
            get => _errorString;
            private set => SetProperty(ref _errorString, value);
        }

        public void SetError(string error, Action retryAction = null)
        {
            ErrorString = error;
            HasError = true;

            _retryAction = retryAction;
            // CanRetry is true only when a retry action was given; SetError("x") without one
            // leaves the command doing nothing.
            CanRetry = retryAction != null;
        }

        public void ClearError()
        {
            // Only HasError is reset: the message, retry action and CanRetry keep their last
            // values, so RetryCommand still runs the previous action.
            HasError = false;
        }
    }
}
