/*
 * One-way binding converter that turns a ulong Bluetooth address into its MAC address text through
 * Utilities; any exception yields UnsetValue, so the binding falls back to its own default.
 */
using System;
using System.Windows.Data;

namespace QuateRix.BluetoothLE.DiagnosisApp.Converters
{
  public class BluetoothAddressToMacAddressConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        // A null or non-ulong value fails this unboxing cast and ends in the catch.
        return Utilities.BluetoothAddressToMacAddress((ulong)value);
      }
      catch { return System.Windows.DependencyProperty.UnsetValue; }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
