/*
 * Binding converter that reports whether a value holds at least one element; any other value, null
 * included, gives false.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
    public class CollectionHasElementsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // if actual is ICollection,
            if (value is ICollection collection)
                return collection.Count > 0;

            // A value with no count is probed with a single MoveNext, so a lazy sequence produces
            // at most one item here.
            if (value is IEnumerable enumerable)
                return enumerable.GetEnumerator().MoveNext();

            return false;
        }

        public object ConvertBack(
      object value,
      Type targetType,
      object parameter,
      CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
