/*
 * Entity for one leak event read from LEAK.csv, with a CsvHelper map that ties each field to its
 * column header.
 */
using CsvHelper.Configuration;
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class Leak
    {
        [Key]
        public int LeakId { get; set; }

        public int ImportId { get; set; }

        public int SessionId { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public float LeakSize { get; set; }

        public int LeakDuration { get; set; }

        public string MaskType { get; set; }

        public string MaskFit { get; set; }
    }

    public class LeakRecordMap : ClassMap<Leak>
    {
        public LeakRecordMap()
        {
            // Header text is matched as written here, spaces included. LeakId and ImportId are not
            // mapped; ImportId is set from latestImportId when traversefolder saves the row.
            Map(m => m.SessionId).Name("Session ID");
            Map(m => m.StartTime).Name("Start Time");
            Map(m => m.EndTime).Name("End Time");
            Map(m => m.LeakSize).Name("Leak size");
            Map(m => m.LeakDuration).Name("Leak duration");
            Map(m => m.MaskType).Name("Mask type");
            Map(m => m.MaskFit).Name("Mask fit");
        }
    }
}
