/*
 * Lets a caller await which button closed the classic popup, completing a TaskCompletionSource
 * from either a click or a hide.
 */
using System.Threading.Tasks;
using ObviVik.Controls.Pages.Popups;

namespace ObviVik.Controls.ViewModels.Popups
{
    public class ClassicPopupViewModel : BaseClassicPopupViewModel
    {
        public ClassicPopupViewModel(ClassicPopup popup) : base(popup)
        {
        }

        protected ClassicPopupViewModel(BasePopupPage popup) : base(popup)
        {
        }

        private TaskCompletionSource<PopupButton> _tcs;
        private PopupButton _lastSelectedButton;

        public async Task<PopupButton> ShowAndWaitForResult(bool animated = true)
        {
            // A second caller joins the pending wait; if the popup was opened with plain Show
            // there is no wait, so PopupButton.Default is returned.
            if (IsShown)
                return _tcs != null ? await _tcs.Task : PopupButton.Default;

            _tcs = new TaskCompletionSource<PopupButton>();

            _lastSelectedButton = null;

            // Background taps are ignored while a result is awaited.
            IsDismissable = false;

            await Show(animated);
            return await _tcs.Task;
        }

        protected override async Task OnButtonClicked(PopupButton button)
        {
            await base.OnButtonClicked(button);

            // Recorded before Hide so the Hide override does not complete the wait with Default
            // ahead of the real button.
            _lastSelectedButton = button;
            await Hide();

            _tcs?.TrySetResult(button);
        }

        public override async Task Hide(bool animated = true)
        {
            await base.Hide(animated);

            if (_lastSelectedButton == null)
                _tcs?.TrySetResult(PopupButton.Default);
        }
    }
}
