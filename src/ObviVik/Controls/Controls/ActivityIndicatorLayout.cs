/*
 * Wraps its content in a grid that can show a tinted overlay with a running white spinner on top.
 * The overlay and the spinner are built once in the constructor and kept in fields. Changing
 * IsIndicatorEnabled goes through the static property-changed callback to the instance handler.
 * That handler adds the overlay as a child when the value is true and removes it when false.
 */
using ObviVik.Controls.Extensions;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace ObviVik.Controls.Controls
{
    public class ActivityIndicatorLayout : Grid
    {
        public static readonly BindableProperty IsIndicatorEnabledProperty = BindableProperty.Create(
            propertyName: nameof(IsIndicatorEnabled),
            returnType: typeof(bool),
            declaringType: typeof(ActivityIndicatorLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnIsIndicatorEnabledChanged);

        private readonly Grid _overlay = new Grid().FillAndExpand();
        private readonly ActivityIndicator _indicator = new ActivityIndicator();

        public ActivityIndicatorLayout()
        {
            this.FillAndExpand();
            _indicator.Center();

            SetRow(_indicator, 0);
            SetColumn(_indicator, 0);
            _overlay.Children.Add(_indicator);

            _overlay.BackgroundColor = Color.FromHex("#33000000");

            _indicator.Color = Color.White;
            // The spinner is started once and is never stopped here, so whether it shows depends
            // only on whether the overlay is among the children.
            _indicator.IsRunning = true;
        }

        public bool IsIndicatorEnabled
        {
            get => (bool)GetValue(IsIndicatorEnabledProperty);
            set => SetValue(IsIndicatorEnabledProperty, value);
        }

        /// <summary>
        /// Both branches work on the same overlay instance, so turning the indicator back on
        /// re-adds the spinner that was built earlier.
        /// </summary>
        private void OnIsIndicatorEnabledChanged(bool enabled)
        {
            if (enabled)
                Children.Add(_overlay);
            else
                Children.Remove(_overlay);
        }

        private static void OnIsIndicatorEnabledChanged(
            BindableObject bindable,
            object oldValue,
            object newValue) => ((ActivityIndicatorLayout) bindable)
            .OnIsIndicatorEnabledChanged((bool) newValue);
    }
}
