/*
 * Raises a busy flag for as long as an awaited task runs.
 */
using System;
using System.Threading.Tasks;
using ObviVik.Commons;

namespace ObviVik.Controls.ViewModels
{
    public class ActivityIndicatorComponent : NotifyPropertyChangedObject
    {
        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public async Task ExecuteWithIndicator(Func<Task> loadingMethod)
        {
            IsEnabled = true;

            try
            {
                await loadingMethod();
            }
            finally
            {
                // Cleared in finally, so a failing task still turns the indicator off; the
                // exception still reaches the caller.
                IsEnabled = false;
            }
        }


        public Task ExecuteRefreshWithIndicator(LoaderComponent loader)
        {
            // Passes false so the refresh runs without its own spinner, and this indicator shows
            // instead.
            return ExecuteWithIndicator(() => loader.RefreshStateAsync(false));
        }
    }
}
