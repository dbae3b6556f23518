/*
 * Declares one operation: writing a sequence of MeasurementData to a CSV file named by the caller.
 */
using System.Collections.Generic;
using QuateRix.Common.Models;

namespace QuateRix.Common.Controllers
{
    public interface ICalibrationController
    {
        void SaveCalibrationDataToCsv(string fileName, IEnumerable<MeasurementData> measurements);
    }
}
