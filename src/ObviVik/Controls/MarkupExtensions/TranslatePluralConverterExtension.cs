/*
 * Markup extension that produces a value converter which picks a singular or plural French
 * template based on a numeric binding value. Each evaluation copies the three properties into a
 * new private converter. That converter translates the chosen template, formats the value into it,
 * and applies the transformation.
 */
using System;
using System.Globalization;
using ObviVik.Commons.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObviVik.Controls.MarkupExtensions
{
    [ContentProperty(nameof(Singular))]
    public class TranslatePluralConverterExtension : IMarkupExtension<IValueConverter>
    {
        public string Singular { get; set; }
        public string Plural { get; set; }
        public StringTransformations Transformation { get; set; }

        IValueConverter IMarkupExtension<IValueConverter>.ProvideValue(IServiceProvider serviceProvider)
        {
            return new SingularPluralConverter(Singular, Plural, Transformation);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ((IMarkupExtension<IValueConverter>)this).ProvideValue(serviceProvider);
        }
        private class SingularPluralConverter : IValueConverter
        {
            private readonly string _singular;
            private readonly string _plural;
            private readonly StringTransformations _transformation;

            public SingularPluralConverter(string singular, string plural, StringTransformations transformation)
            {
                _singular = singular;
                _plural = plural;
                _transformation = transformation;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A null binding value gives null rather than text.
                if (value == null)
                    return null;

                // This check only tests for IConvertible. The numeric conversion itself happens in
                // Convert.ToInt32 on the next line, which raises its own exceptions for text that
                // is not a number.
                if (CanChangeType(value, typeof(int)))
                {
                    // Only counts above 1 use the plural, so 0 and 1 both take the singular, and 2
                    // takes the plural.
                    var text = System.Convert.ToInt32(value) > 1 ? _plural.TranslateFromFrToCurrentLocale() : _singular.TranslateFromFrToCurrentLocale();
                    // The original value, not the int, goes into {0}, formatted with the current
                    // culture rather than the culture argument. For example, a template "{0}
                    // photos" with value 3 becomes "3 photos".
                    text = string.Format(text, value);

                    return _transformation.Apply(text);
                }
                else
                {
                    throw new ArgumentException("Parameter should be convertible to an int", nameof(value));
                }
            }

            /// <summary>
            /// The converter works one way only, so converting back always throws.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new InvalidOperationException();
            }

            /// <summary>
            /// Returns false only when the type is null. Otherwise the answer depends only on
            /// whether value is IConvertible, not on the requested type.
            /// </summary>
            public static bool CanChangeType(object value, Type conversionType) {
               if (conversionType == null) {
                  return false;
               }
              
               return value is IConvertible;
            }

        }
    }
}
