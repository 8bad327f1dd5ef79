/*
 * Binding converter that divides an integer percentage by 100, so 45 becomes 0.45, and passes the
 * result through InPercentageBounds; ConvertBack only returns null.
 */
using System;
using System.Globalization;
using ObviVik.Commons.Extensions;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class AsPercentageConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return NumberExtensions.InPercentageBounds(System.Convert.ToInt32(value) / 100f);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
