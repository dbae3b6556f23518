/*
 * One-way binding converter that renders a byte array as hex text with the X2 format, two
 * uppercase digits per byte; any exception yields UnsetValue for the binding.
 */
using QuateRix.Common.Extensions;
using System;
using System.Windows.Data;

namespace QuateRix.BluetoothLE.DiagnosisApp.Converters
{
  public class BytesToHexStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        return (value as byte[]).ToString("X2");
      }
      catch { return System.Windows.DependencyProperty.UnsetValue; }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
