/*
 * Binding converter that reports whether a value holds two or more elements; any value that is not
 * enumerable, null included, gives false.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class CollectionHasMoreThanOneElementConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // if actual is ICollection,
      if (value is ICollection collection)
        return collection.Count > 1;

      // if actual is any kind of enumerable, we can't get count
      if (value is IEnumerable enumerable)
      {
        var enumerator = enumerable.GetEnumerator();

        // Two successful MoveNext calls prove that a second element exists without counting the
        // rest. For a one-item sequence the first call succeeds and the second fails, giving
        // false.
        return enumerator.MoveNext() && enumerator.MoveNext();
      }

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
