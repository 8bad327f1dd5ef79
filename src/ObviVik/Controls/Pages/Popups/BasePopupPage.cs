/*
 * Base class for popup pages that keeps the safe-area resources up to date and passes appearing
 * and disappearing on to a BaseViewModel binding context. On appearing, it gives the view model
 * this page and starts its OnAppearing without awaiting it. On disappearing, it drops the
 * safe-area subscription and starts OnDisappearing in the same way.
 */
using System;
using ObviVik.Commons.Extensions;
using ObviVik.Controls.Extensions;
using ObviVik.Controls.Pages;
using ObviVik.Controls.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObviVik.Controls.Pages.Popups
{
    public class BasePopupPage : PopupPage
    {
        public BasePopupPage()
        {
            SafeArea.Subscribe(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing again restores the subscription dropped in OnDisappearing when the popup
            // is shown again. It causes no double handling, because SafeArea removes the handler
            // before adding it.
            SafeArea.Subscribe(this);

            if(BindingContext is BaseViewModel viewModel)
            {
                // The page reference is set before OnAppearing starts, so the view model can use
                // it from the beginning.
                viewModel.Page = this;
                viewModel.OnAppearing().FireAndForget();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SafeArea.Unsubscribe(this);

            if(BindingContext is BaseViewModel viewModel)
            {
                viewModel.OnDisappearing().FireAndForget();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press. So back runs the default handling only when
            // tapping the background would also close the popup; otherwise it is swallowed.
            return CloseWhenBackgroundIsClicked == false;
        }
    }
}
