/*
 * Tracks which of four states a loading screen is in and keeps the shared ErrorComponent in step.
 * Entering Error sets its message together with a retry, and every other transition clears it.
 * Refreshing runs the RefreshComponent. A retry from the error view starts a new refresh with the
 * spinner shown.
 */
using System;
using System.Threading.Tasks;
using ObviVik.Commons;
using ObviVik.Commons.Extensions;

namespace ObviVik.Controls.ViewModels
{
    public class LoaderComponent : NotifyPropertyChangedObject
    {
        public enum LoaderState
        {
            Normal,
            Error,
            Refreshing,
            Empty
        }

        public LoaderComponent(ErrorComponent error, RefreshComponent refresh)
        {
            Error = error;
            Refresh = refresh;
        }

        public ErrorComponent Error { get; }
        public RefreshComponent Refresh { get; }

        public LoaderState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        /// <summary>
        /// Starts as Refreshing, so a screen shows its loading state before the first refresh has
        /// finished.
        /// </summary>
        private LoaderState _state = LoaderState.Refreshing;

        public void ErrorState(string error)
        {
            State = LoaderState.Error;
            Error.SetError(error, RetryAction);
        }

        public void EmptyState()
        {
            State = LoaderState.Empty;
            Error.ClearError();
        }
        
        public void NormalState()
        {
            State = LoaderState.Normal;
            Error.ClearError();
        }

        public void RefreshState(bool showRefresh = true)
        {
            // Not awaited; callers that need to wait use RefreshStateAsync.
            RefreshStateAsync(showRefresh).FireAndForget();
        }

        public Task RefreshStateAsync(bool showRefresh = true)
        {
            State = LoaderState.Refreshing;
            Error.ClearError();
            return Refresh.ExecuteRefresh(showRefresh);
        }

        public async Task WrapForError(Func<Task> action, string error)
        {
            try
            {
                await action();
            }
            catch
            {
                // Any exception from the action is swallowed here and becomes the Error state with
                // the given message.
                ErrorState(error);
            }
        }

        private void RetryAction()
        {
            RefreshState();
        }
    }
}
