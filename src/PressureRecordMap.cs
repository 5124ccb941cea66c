/*
 * Maps CSV header names to the properties of Pressure so that CsvHelper matches each column by its
 * header text rather than by position.
 */
using CsvHelper.Configuration;

namespace CALRORIX
{
    public class PressureRecordMap : ClassMap<Pressure>
    {
        public PressureRecordMap()
        {
            // Each Name call matches the header text exactly, so a renamed column in the file
            // needs a matching change here.
            Map(m => m.SessionId).Name("Session ID");
            Map(m => m.StartTime).Name("Start Time");
            Map(m => m.EndTime).Name("End Time");
            Map(m => m.MinPressure).Name("Minimum pressure");
            Map(m => m.MaxPressure).Name("Maximum pressure");
            Map(m => m.AvgPressure).Name("Average pressure");
            Map(m => m.PressureVariablity).Name("Pressure variability");
            Map(m => m.WaveformData).Name("Pressure waveform data");
        }
    }
}
