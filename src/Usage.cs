/*
 * Describes one usage session as read from a CSV file and kept in the Usage table. The CsvHelper
 * map binds each CSV header to its property. Records read through the map carry only the CSV's
 * columns; the key, ImportId and CurrentDate stay at their defaults until something sets them.
 */
using CsvHelper.Configuration;
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class Usage
    {
        /// <summary>
        /// The database fills this key on insert; a record read from CSV arrives with 0.
        /// </summary>
        [Key]
        public int UsageId { get; set; }

        public int ImportId { get; set; }

        public int SessionId { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        /// <summary>
        /// Session Duration and Total Time are read as whole numbers, so a decimal value in either
        /// column fails CsvHelper's conversion for that row.
        /// </summary>
        public int SessionDuration { get; set; }

        public int TotalTime { get; set; }

        public string MaskType { get; set; }

        public string Humidification { get; set; }

        public string MaskFit { get; set; }

        public float AvgMaskPressure { get; set; }

        /// <summary>
        /// This is also an int column, so a fractional event count in the CSV fails to convert.
        /// </summary>
        public int TotalApneaEvents { get; set; }

        public float AHI { get; set; }

        public string ComplianceStatus { get; set; }

        /// <summary>
        /// The map does not bind this field, so a freshly read record has it null.
        /// </summary>
        public string CurrentDate { get; set; }
    }

    /// <summary>
    /// Binds columns by their header text, like the other record maps. UsageId, ImportId and
    /// CurrentDate are not mapped.
    /// </summary>
    public class UsageRecordMap : ClassMap<Usage>
    {
        public UsageRecordMap()
        {
            Map(m => m.SessionId).Name("Session ID");
            Map(m => m.StartTime).Name("Start Time");
            Map(m => m.EndTime).Name("End Time");
            Map(m => m.SessionDuration).Name("Session Duration");
            Map(m => m.TotalTime).Name("Total Time");
            Map(m => m.MaskType).Name("Mask Type");
            Map(m => m.Humidification).Name("Humidification");
            Map(m => m.MaskFit).Name("Mask Fit");
            Map(m => m.AvgMaskPressure).Name("Avg Mask Pressure");
            Map(m => m.TotalApneaEvents).Name("Total Apnea Events");
            Map(m => m.AHI).Name("AHI");
            Map(m => m.ComplianceStatus).Name("Compliance Status");
        }
    }
}
