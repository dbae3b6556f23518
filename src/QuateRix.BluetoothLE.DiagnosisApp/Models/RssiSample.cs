/*
 * Holds one chart point: the average dBm over a batch of RSSI readings, the batch's first and last
 * timestamps, its reading count, and its 1-based position, which is the chart's x value.
 */
using System;

namespace QuateRix.BluetoothLE.DiagnosisApp.Models
{
  public class RssiSample
  {
    public double RawSignalStrengthInDBmAverage { get; set; }

    public DateTimeOffset BeginTimestamp { get; set; }

    public DateTimeOffset EndTimestamp { get; set; }

    public int Index { get; set; } = 1;//Start at 1, Linechart x value cannot be zero.

    public int RssiSampleCount { get; set; }

    public override string ToString()
    {
      return string.Format("BeginTimestamp={0}, EndTimestamp={1}, RawSignalStrengthInDBmAverage={2}, RssiSampleCount={3}",
        BeginTimestamp.ToString("MM:ss.fff"),
        EndTimestamp.ToString("MM:ss.fff"),
        RawSignalStrengthInDBmAverage,
        RssiSampleCount);
    }
  }
}
