/*
 * Binding converter for flag enums. Convert stores the whole value and returns it masked by the
 * parameter flag. ConvertBack sets or flips that flag in the stored value and returns it as the
 * parameter's enum type. The stored value belongs to the converter instance.
 */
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
      var flag = (int) parameter;
      return _value & flag;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var flag = (int) parameter;
      if (value is bool isChecked && isChecked)
      {
        _value |= flag;
        return Enum.ToObject(parameter.GetType(), _value);
      }

      _value ^= flag;
      return Enum.ToObject(parameter.GetType(), _value);
    }
  }
}
