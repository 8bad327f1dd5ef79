/*
 * Binding converter that renders a TimeSpan as a localized duration whose unit depends on its
 * length: seconds below a minute, minutes below an hour, and otherwise hours and minutes.
 */
using System;
using System.Globalization;
using ObviVik.Commons.Extensions;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class TimeSpanToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is TimeSpan timeSpan))
        throw new ArgumentException("Expecting a TimeSpan", nameof(value));
      var totalSeconds = (long)timeSpan.TotalSeconds;
      // TotalSeconds is truncated, so 59.9 seconds still counts as under a minute.
      if (totalSeconds < 60L)
        return string.Format("{0:%s} sec".TranslateFromFrToCurrentLocale(), timeSpan);
      if (totalSeconds < 3600L)
        return string.Format("{0:%m} min".TranslateFromFrToCurrentLocale(), timeSpan);
      // TotalHours is truncated and Minutes is the minute part, so 2h45m gives 2 and 45. Durations
      // of a day or more keep counting hours, for example 26.
      var totalHours = (int)timeSpan.TotalHours;
      var minutes = timeSpan.Minutes;
      // The "compact" parameter only drops the min suffix from the hours format; the shorter
      // branches ignore the parameter.
      return parameter is string str && str == "compact"
        ? string.Format("{0}h{1}".TranslateFromFrToCurrentLocale(), totalHours, minutes)
        : string.Format("{0}h{1}min".TranslateFromFrToCurrentLocale(), totalHours,
          minutes);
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
