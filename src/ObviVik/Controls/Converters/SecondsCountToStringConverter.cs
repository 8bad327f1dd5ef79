/*
 * Binding converter that reads a number of seconds as an int and wraps it in a TimeSpan.
 * Formatting, parameter included, is left to one shared TimeSpanToStringConverter instance.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class SecondsCountToStringConverter : IValueConverter
  {
    private static readonly TimeSpanToStringConverter TimeSpanToStringConverter =
      new TimeSpanToStringConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var seconds = System.Convert.ToInt32(value);

      // For example, 90 seconds becomes a 1:30 TimeSpan, which the delegate shows in minutes
      // because it is under an hour.
      return TimeSpanToStringConverter.Convert(
        TimeSpan.FromSeconds(seconds), targetType, parameter, culture);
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
