using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObviVik.Controls.Converters
{
  public class ToggleFlagConverter : IValueConverter
  {
    private int _value;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      _value = (int) value;
      var num = (int) parameter;
      return (object) (_value & num);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var num1 = (int) parameter;
      if (value is bool flag && flag)
      {
        _value |= num1;
        return Enum.ToObject(parameter.GetType(), _value);
      }

      _value ^= num1;
      return Enum.ToObject(parameter.GetType(), _value);
    }
  }
}
