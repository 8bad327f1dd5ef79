/*
 * Shows a yes/no popup and lets a caller await the answer as a bool. It manages the popup itself
 * through PopupNavigation, guarded by _isShown. A TaskCompletionSource completes either from a
 * button click with its value or from Hide with false. The popup page is bound to this view model
 * once, in the constructor.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using ObviVik.Commons.Commands;
using ObviVik.Commons.Extensions;
using ObviVik.Controls.Pages.Popups;
using Rg.Plugins.Popup.Services;

namespace ObviVik.Controls.ViewModels.Popups
{
    public class YesNoPopupViewModel : BaseViewModel
    {
        private readonly BasePopupPage _popup;
        public YesNoPopupViewModel(YesNoPopup popup)
        {
            _popup = popup;
            ButtonClicked = new AsyncCommand<bool>(OnButtonClicked);
            _popup.BindingContext = this;

            // Default labels are set by passing fixed strings through
            // TranslateFromFrToCurrentLocale; callers may overwrite YesText and NoText after
            // construction.
            YesText = "Oui".TranslateFromFrToCurrentLocale();
            NoText = "Non".TranslateFromFrToCurrentLocale();
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _message;
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        // Handle the click in here
        protected virtual async Task OnButtonClicked(bool yes)
        {
            // Set before Hide so that Hide does not complete the wait with false ahead of the real
            // answer.
            _hasClickedButton = true;
            await Hide();
            _tcs?.TrySetResult(yes);
        }

        private string _yesText;
        public string YesText
        {
            get => _yesText;
            set => SetProperty(ref _yesText, value);
        }

        private string _noText;
        public string NoText
        {
            get => _noText;
            set => SetProperty(ref _noText, value);
        }


        private bool _isDismissable = true;
        public bool IsDismissable
        {
            get => _isDismissable;
            set => SetProperty(ref _isDismissable, value);
        }

        /// <summary>
        /// Typed on bool, so the command parameter becomes the answer handed to OnButtonClicked.
        /// </summary>
        public ICommand ButtonClicked { get; }

        private TaskCompletionSource<bool> _tcs;
        private bool _hasClickedButton;

        public async Task<bool> ShowAndWaitForResult(bool animated = true)
        {
            // A second caller waits on the pending answer, or gets false if the popup was opened
            // with plain Show.
            if (_isShown)
                return _tcs != null ? await _tcs.Task : false;

            _tcs = new TaskCompletionSource<bool>();

            _hasClickedButton = false;

            IsDismissable = false;

            await Show(animated);
            return await _tcs.Task;
        }

        private bool _isShown;

        public async Task Show(bool animated = true)
        {
            if (_isShown)
                return;

            _isShown = true;
            await PopupNavigation.Instance.PushAsync(_popup, animated);
        }

        public virtual async Task Hide(bool animated = true)
        {
            if (!_isShown)
                return;

            await PopupNavigation.Instance.RemovePageAsync(_popup, animated);
            _isShown = false;

            // Hiding without a click, for example from other code, answers false.
            if (!_hasClickedButton)
                _tcs?.TrySetResult(false);
        }
    }
}
