/*
 * Popup view model with a title, a message and a row of buttons built from strings. Every button
 * shares one command, which passes the clicked button to OnButtonClicked. While IsDismissable is
 * true, a background tap counts as a click with no button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObviVik.Commons.Commands;
using ObviVik.Controls.Pages.Popups;

namespace ObviVik.Controls.ViewModels.Popups
{
    public class BaseClassicPopupViewModel : BasePopupViewModel<BasePopupPage>
    {
        public BaseClassicPopupViewModel(BasePopupPage popup) : base(popup)
        {
            ButtonClicked = new AsyncCommand<PopupButton>(OnButtonClicked);
            popup.BackgroundClicked += PopupOnBackgroundClicked;
        }


        private void PopupOnBackgroundClicked(object sender, System.EventArgs e)
        {
            // The task returned for the null button is not awaited.
            if (IsDismissable)
                OnButtonClicked(null);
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

        private List<PopupButton> _buttons;
        public List<PopupButton> Buttons
        {
            get => _buttons;
            private set => SetProperty(ref _buttons, value);
        }

        private bool _isDismissable = true;
        public bool IsDismissable
        {
            get => _isDismissable;
            set => SetProperty(ref _isDismissable, value);
        }

        protected ICommand ButtonClicked { get; }

        public void SetButtons(params string[] buttons)
        {
            // Index follows argument order, so SetButtons("A", "B") gives A index 0 and B index 1.
            Buttons = buttons.Select((text, index) => new PopupButton(index, text, ButtonClicked)).ToList();
        }


        protected virtual Task OnButtonClicked(PopupButton button)
        {
            // Does nothing here; derived classes decide what a click means.
            return Task.CompletedTask;
        }
    }
}
