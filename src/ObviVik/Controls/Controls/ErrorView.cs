/*
 * A centred error panel with a label for the message and a retry button. The constructor binds the
 * view's own properties to the binding context's CanRetry, RetryCommand, ErrorString and HasError.
 * Each property's change callback copies the new value into the label or button, so the view shows
 * whatever the context reports and hides itself when HasError is false.
 */
using System.Windows.Input;
using ObviVik.Commons.Extensions;
using Xamarin.Forms;

namespace ObviVik.Controls.Controls
{
    public class ErrorView : StackLayout
    {
        public static readonly BindableProperty CanRetryProperty = BindableProperty.Create(
            nameof(CanRetry),
            typeof(bool),
            typeof(ErrorView),
            null,
            BindingMode.TwoWay,
            propertyChanged: OnCanRetryChanged);

        public static readonly BindableProperty RetryCommandProperty = BindableProperty.Create(
            nameof(RetryCommand),
            typeof(ICommand),
            typeof(ErrorView),
            null,
            BindingMode.TwoWay,
            propertyChanged: OnRetryCommandChanged);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(ErrorView),
            null,
            BindingMode.TwoWay,
            propertyChanged: OnTextChanged);

        /// <summary>
        /// Created once in the constructor and only updated afterwards by the change callbacks.
        /// </summary>
        private readonly Label _errorLabel;
        private readonly Button _retryButton;

        public bool CanRetry
        {
            get => (bool)GetValue(CanRetryProperty);
            set => SetValue(CanRetryProperty, value);
        }

        public ICommand RetryCommand
        {
            get => (ICommand)GetValue(RetryCommandProperty);
            set => SetValue(RetryCommandProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ErrorView()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            Margin = new Thickness(24, 48, 24, 48);

            // Each binding path is resolved against the BindingContext, so the context is expected
            // to expose these four names; Text reads ErrorString and IsVisible reads HasError.
            this.SetBinding(CanRetryProperty, nameof(CanRetry));
            this.SetBinding(RetryCommandProperty, nameof(RetryCommand));
            this.SetBinding(TextProperty, "ErrorString");
            this.SetBinding(IsVisibleProperty, "HasError");

            _errorLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = Xamarin.Forms.Color.Black,
            };

            // The caption is given in French and passed through TranslateFromFrToCurrentLocale.
            // The button starts hidden, and only OnCanRetryChanged makes it visible, when CanRetry
            // changes to true.
            _retryButton = new Button
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex("#14AFE6"),
                Text = "Réessayer".TranslateFromFrToCurrentLocale(),
                TextColor = Xamarin.Forms.Color.White,
                FontSize = 15,
                CornerRadius = 10,
                Margin = new Thickness(12, 8),
                IsVisible = false
            };

            Children.Add(_errorLabel);
            Children.Add(_retryButton);
        }

        private static void OnCanRetryChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ErrorView)bindable;
            // Visibility tracks CanRetry exactly.
            view._retryButton.IsVisible = (bool)newValue;
        }

        private static void OnRetryCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ErrorView)bindable;
            // The button runs whatever command it is given here on tap; a null value leaves it
            // with no command.
            view._retryButton.Command = (ICommand)newValue;
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ErrorView)bindable;
            view._errorLabel.Text = (string)newValue;
        }
    }
}
