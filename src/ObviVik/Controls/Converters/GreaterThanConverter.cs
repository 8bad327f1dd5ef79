/*
 * Binding converter that converts both the value and the parameter to int and returns whether the
 * value is strictly greater. For example, value 3 with parameter "2" gives true, and 2 with "2"
 * gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class GreaterThanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var compared = System.Convert.ToInt32(value);
      var with = System.Convert.ToInt32(parameter);
      return compared > with;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
