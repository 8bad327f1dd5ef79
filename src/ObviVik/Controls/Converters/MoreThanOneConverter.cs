/*
 * Binding converter that gives true when a collection or sequence has at least two elements. It
 * uses Count when available and otherwise makes two MoveNext calls.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class MoreThanOneConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is ICollection collection)
        return collection.Count > 1;

      if (value is IEnumerable enumerable)
      {
        var enumerator = enumerable.GetEnumerator();

        return enumerator.MoveNext() && enumerator.MoveNext();
      }

      // Unlike the similar converters, a value that is not enumerable, null included, makes the
      // conversion throw instead of giving false.
      throw new InvalidOperationException("Value must be a collection");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
