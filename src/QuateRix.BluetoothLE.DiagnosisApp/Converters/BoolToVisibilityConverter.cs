/*
 * One-way binding converter that maps true to Visible and false to Collapsed; a null or non-bool
 * value throws on the unboxing cast and is treated as Collapsed too.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace QuateRix.BluetoothLE.DiagnosisApp.Converters
{
  public class BoolToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        return (bool)value ? Visibility.Visible : Visibility.Collapsed;
      }
      catch { return Visibility.Collapsed; }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
