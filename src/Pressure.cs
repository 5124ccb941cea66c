/*
 * Database entity with one pressure summary per record: key PressureId, links through ImportId and
 * SessionId, start and end times stored as strings, minimum, maximum and average pressure,
 * variability, and waveform data kept as text.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class Pressure
    {
        [Key]
        public int PressureId { get; set; }
        public int ImportId { get; set; }
        public int SessionId { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public float MinPressure { get; set; }
        public float MaxPressure { get; set; }
        public float AvgPressure { get; set; }
        public float PressureVariablity { get; set; }
        public string WaveformData { get; set; }
    }
}
