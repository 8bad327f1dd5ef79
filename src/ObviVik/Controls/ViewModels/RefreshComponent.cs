/*
 * Runs a refresh delegate with a spinner flag and a reentrancy guard. Every constructor adapts its
 * delegate to Func<bool, Task>, where the bool is the force flag. The parameterless forms ignore
 * that flag, and the Action forms run synchronously. Command is the pull-to-refresh entry and
 * always forces.
 */
using System;
using System.Threading.Tasks;
using ObviVik.Commons;
using ObviVik.Controls.Errors;
using Xamarin.Forms;

namespace ObviVik.Controls.ViewModels
{
    public class RefreshComponent : NotifyPropertyChangedObject
    {
        private readonly Func<bool, Task> _refreshAction;

        public RefreshComponent(Func<bool, Task> refreshAction)
        {
            _refreshAction = refreshAction;
            Command = new Command(OnRefresh);
        }

        public RefreshComponent(Func<Task> refreshAction) : this((_) => refreshAction())
        {
        }

        public RefreshComponent(Action refreshAction) : this((_) =>
        {
            refreshAction();
            return Task.CompletedTask;
        })
        {
        }

        public RefreshComponent(Action<bool> refreshAction) : this((force) =>
        {
            refreshAction(force);
            return Task.CompletedTask;
        })
        {
        }

        private bool _isRefreshing;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public Command Command { get; }

        public async Task ExecuteRefresh(bool showRefresh = true, bool force = false)
        {
            // A call made while another runs returns at once without waiting for it, so awaiting
            // callers may resume before the data has loaded.
            if (_isRunning)
                return;

            _isRunning = true;

            if (showRefresh)
                IsRefreshing = true;

            try
            {
                await _refreshAction(force);
            }
            catch (Exception e)
            {
                // Exceptions go to ErrorTracker and are not rethrown, so callers see the refresh
                // as completed.
                ErrorTracker.Error(e);
            }
            finally
            {
                if (showRefresh)
                    IsRefreshing = false;

                _isRunning = false;
            }
        }

        private bool _isRunning;

        private async void OnRefresh()
        {
            await ExecuteRefresh(force: true);
        }
    }
}
