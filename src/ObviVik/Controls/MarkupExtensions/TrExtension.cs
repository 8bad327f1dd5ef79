/*
 * XAML markup extension that translates a French source string into the current locale and then
 * applies the chosen transformation. OriginalString is the content property, so the text can be
 * written directly inside the element.
 */
using System;
using ObviVik.Controls.MarkupExtensions;
using ObviVik.Commons.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObviVik.Controls.MarkupExtensions
{
    [ContentProperty(nameof(OriginalString))]
    public class TrExtension : IMarkupExtension<string>
    {
        public string OriginalString { get; set; }
        public StringTransformations Transformation { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            // Translation runs before the transformation, so any change of case applies to the
            // translated text. The result is computed once, when the markup is evaluated.
            return Transformation.Apply(OriginalString.TranslateFromFrToCurrentLocale());
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
