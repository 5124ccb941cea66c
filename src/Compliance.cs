using CsvHelper.Configuration;
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class Compliance
    {
        [Key]
        public int ComplianceId { get; set; }

        public int ImportId { get; set; }

        public int SessionId { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string ComplianceStatus { get; set; }
    }

    /// <summary>
    /// Binds columns by their header text, like the other record maps. ComplianceId and ImportId
    /// are not mapped.
    /// </summary>
    public class ComplianceRecordMap : ClassMap<Compliance>
    {
        public ComplianceRecordMap()
        {
            Map(m => m.SessionId).Name("Session ID");
            Map(m => m.StartTime).Name("Start Time");
            Map(m => m.EndTime).Name("End Time");
            Map(m => m.ComplianceStatus).Name("Compliance Status");
        }
    }
}
