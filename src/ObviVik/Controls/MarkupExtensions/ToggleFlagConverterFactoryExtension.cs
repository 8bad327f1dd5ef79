/*
 * Markup extension that lets XAML create a ToggleFlagConverter inline. Each call to ProvideValue
 * returns a new converter, and the non-generic ProvideValue forwards to the typed one.
 */
using System;
using ObviVik.Controls.Converters;
using Xamarin.Forms.Xaml;

namespace ObviVik.Controls.MarkupExtensions
{
    public class ToggleFlagConverterFactoryExtension : IMarkupExtension<ToggleFlagConverter>
    {
        public ToggleFlagConverter ProvideValue(IServiceProvider serviceProvider)
        {
            return new ToggleFlagConverter();
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
