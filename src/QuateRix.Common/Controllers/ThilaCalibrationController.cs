/*
 * Writes measurements to a CSV file: one fixed header row, then one line per measurement with its
 * values in the header's column order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuateRix.Common.Models;

namespace QuateRix.Common.Controllers
{
    public class ThilaCalibrationController : ICalibrationController
    {
        public void SaveCalibrationDataToCsv(string fileName, IEnumerable<MeasurementData> measurements)
        {
            // This StreamWriter constructor creates or overwrites the file, and the using block
            // flushes and closes it even if a write throws.
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine("Timestamp,PacketId,GyroX,GyroY,GyroZ,AccelX,AccelY,AccelZ,Sensor1,Sensor2,Sensor3,Sensor4,Sensor5,Sensor6");
                foreach (var m in measurements)
                {
                    // The timestamp uses the round-trip "o" format under the invariant culture,
                    // which keeps its offset and full tick precision; the raw Data bytes are not
                    // written.
                    writer.WriteLine(string.Join(",", m.Timestamp.ToString("o", CultureInfo.InvariantCulture), m.PacketId,
                        m.GyroX, m.GyroY, m.GyroZ, m.AccelX, m.AccelY, m.AccelZ,
                        m.Sensor1, m.Sensor2, m.Sensor3, m.Sensor4, m.Sensor5, m.Sensor6));
                }
            }
        }
    }
}
