/*
 * Binding converter that turns a boolean into the word for yes or no, translated from French to
 * the current locale.
 */
using System;
using System.Globalization;
using ObviVik.Commons.Extensions;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class BoolToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var str = (bool) value ? "oui".TranslateFromFrToCurrentLocale() : "non".TranslateFromFrToCurrentLocale();
      // A string parameter is treated as a format, so "State: {0}" with true gives that text with
      // the translated yes in place of {0}.
      if (parameter is string format)
        return string.Format(format, str);
      return str;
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
