/*
 * Extends SensorData with twelve settable signed 16-bit values: three Gyro axes, three Accel axes
 * and six numbered Sensor values, which ThilaCalibrationController writes as CSV columns.
 */
namespace QuateRix.Common.Models
{
    public class MeasurementData : SensorData
    {
        public short GyroX { get; set; }

        public short GyroY { get; set; }

        public short GyroZ { get; set; }

        public short AccelX { get; set; }

        public short AccelY { get; set; }

        public short AccelZ { get; set; }

        public short Sensor1 { get; set; }

        public short Sensor2 { get; set; }

        public short Sensor3 { get; set; }

        public short Sensor4 { get; set; }

        public short Sensor5 { get; set; }

        public short Sensor6 { get; set; }
    }
}
