/*
 * Attached nullable Weight property for font elements. It has no change handler, so this class
 * only stores the value, and it is read back through GetWeight.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObviVik.Controls.MarkupExtensions
{
    public static class ExtendedFont
    {
        public const string WEIGHT_PROPERTY_NAME = "Weight";
        /// <summary>
        /// The default of null means no weight has been set.
        /// </summary>
        public static readonly BindableProperty WeightProperty =
        BindableProperty.CreateAttached(
            WEIGHT_PROPERTY_NAME,
            typeof(FontWeight?),
            typeof(IFontElement),
            null);

        public static FontWeight? GetWeight(BindableObject view)
            => (FontWeight?)view.GetValue(WeightProperty);

        public static void SetWeight(BindableObject view, FontWeight? value)
            => view.SetValue(WeightProperty, value);

        /// <summary>
        /// Fluent form of SetWeight that returns the same object, typed as the caller's type, so
        /// calls can be chained in UI built in code.
        /// </summary>
        public static TBindableObject WithWeight<TBindableObject>(this TBindableObject view, FontWeight weight) where TBindableObject : BindableObject
        {
            SetWeight(view, weight);

            return view;
        }
    }
}
