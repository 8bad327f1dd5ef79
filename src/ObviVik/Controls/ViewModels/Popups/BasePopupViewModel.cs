/*
 * Pushes and removes one popup page through PopupNavigation, with IsShown making repeated Show or
 * Hide calls do nothing.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;

namespace ObviVik.Controls.ViewModels.Popups
{
    public class BasePopupViewModel<TPopupPage> : BaseViewModel where TPopupPage : Pages.Popups.BasePopupPage
    {
        private readonly TPopupPage _popup;
        protected bool IsShown;

        public BasePopupViewModel(TPopupPage popup)
        {
            _popup = popup;
        }

        public async Task Show(bool animated = true)
        {
            if (IsShown)
                return;

            IsShown = true;
            // The popup is bound to this view model on every show.
            _popup.BindingContext = this;
            await PopupNavigation.Instance.PushAsync(_popup, animated);
        }


        public virtual async Task Hide(bool animated = true)
        {
            if (!IsShown)
                return;

            await PopupNavigation.Instance.RemovePageAsync(_popup, animated);
            // Cleared only after the removal has been awaited, so a Show during removal still
            // returns early.
            IsShown = false;
        }

    }
}
