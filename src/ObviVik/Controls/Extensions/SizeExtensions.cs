/*
 * Attached SizeRequest property that sets a view's width request and height request to the same
 * value in one step. Its change handler copies the value into both.
 */
using Xamarin.Forms;

namespace ObviVik.Controls.Extensions
{
    public static class SizeExtensions
    {
        /// <summary>
        /// The default of -1.0 means "not set", and negative values never reach the view.
        /// </summary>
        public static readonly BindableProperty SizeRequestProperty =
            BindableProperty.CreateAttached(
                "SizeRequest",
                typeof(double),
                typeof(View),
                defaultValue: -1.0,
                propertyChanged: OnSizeRequestChanged);

        public static double GetSizeRequest(BindableObject target)
            => (double)target.GetValue(SizeRequestProperty);

        public static void SetSizeRequest(this BindableObject target, double value)
            => target.SetValue(SizeRequestProperty, value);

        private static void OnSizeRequestChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var sizeRequest = (double)newValue;
            // A negative value leaves the current requests as they are, so setting the property
            // back to -1 does not clear a size applied earlier.
            if (sizeRequest < 0)
                return;

            // The target must be a View, because the handler casts it directly even though
            // SetSizeRequest accepts any BindableObject.
            var view = (View)bindable;
            view.HeightRequest = sizeRequest;
            view.WidthRequest = sizeRequest;
        }
    }
}
