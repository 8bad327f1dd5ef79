/*
 * Base content page that hides the navigation bar, subscribes to SafeArea, and forwards appearing
 * and disappearing to a BaseViewModel binding context.
 */
using ObviVik.Commons.Extensions;
using ObviVik.Controls.ViewModels;
using Xamarin.Forms;

namespace ObviVik.Controls.Pages
{
    public abstract class BasePage : ContentPage
    {
        protected BasePage()
        {
            SetValue(NavigationPage.HasNavigationBarProperty, false);
            Title = "<default>";
            SafeArea.Subscribe(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed again here because OnDisappearing unsubscribes, so a page shown a second
            // time regains its subscription.
            SafeArea.Subscribe(this);
            var viewModel = BindingContext as BaseViewModel;
            if (viewModel != null)
            {
                // The view model gets its page before its hook runs, and the hook is not awaited.
                viewModel.Page = this;
                viewModel.OnAppearing().FireAndForget();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SafeArea.Unsubscribe(this);
            var viewModel = BindingContext as BaseViewModel;
            if (viewModel != null) viewModel.OnDisappearing().FireAndForget();
        }
    }
}
