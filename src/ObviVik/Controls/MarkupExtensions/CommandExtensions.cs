/*
 * Attached Tap and TapParameter properties that connect a command to a view without declaring a
 * gesture recognizer by hand. Both change handlers go through GetOrCreateGestureRecognizer, so
 * they share the view's first TapGestureRecognizer. The parameter can therefore be set before or
 * after the command.
 */
using System.Linq;
using System.Windows.Input;

using Xamarin.Forms;

namespace ObviVik.Controls.MarkupExtensions
{
    public static class CommandExtensions
    {
        #region Tap

        public static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached(
                "Tap",
                typeof(ICommand),
                typeof(View),
                null,
                propertyChanged: OnTapCommandChanged);

        public static ICommand GetTap(BindableObject target)
            => (ICommand)target.GetValue(TapProperty);

        public static void SetTap(this BindableObject target, ICommand value)
            => target.SetValue(TapProperty, value);

        public static readonly BindableProperty TapParameterProperty =
            BindableProperty.CreateAttached(
                "TapParameter",
                typeof(object),
                typeof(View),
                null,
                propertyChanged: OnTapCommandParameterChanged);

        public static object GetTapParameter(BindableObject target)
            => target.GetValue(TapParameterProperty);

        public static void SetTapParameter(this BindableObject target, object value)
            => target.SetValue(TapParameterProperty, value);

        /// <summary>
        /// Setting Tap to null clears the command but leaves the recognizer attached to the view.
        /// </summary>
        private static void OnTapCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var recognizer = ((View)bindable).GetOrCreateGestureRecognizer<TapGestureRecognizer>();
            recognizer.Command = (ICommand)newValue;
        }

        private static void OnTapCommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var recognizer = ((View)bindable).GetOrCreateGestureRecognizer<TapGestureRecognizer>();
            recognizer.CommandParameter = newValue;
        }

        #endregion Tap

        /// <summary>
        /// Reuses the first recognizer of the requested type already on the view, including one
        /// declared in XAML, and adds a new one only when none exists. This way, repeated property
        /// changes never stack up recognizers.
        /// </summary>
        private static TGesture GetOrCreateGestureRecognizer<TGesture>(this View view) where TGesture : GestureRecognizer, new()
        {
            var recognizer = view.GestureRecognizers.OfType<TGesture>().FirstOrDefault();
            if (recognizer != null)
                return recognizer;

            recognizer = new TGesture();
            view.GestureRecognizers.Add(recognizer);
            return recognizer;
        }
    }
}
