/*
 * Holds one machine identification record as a database entity, with a CsvHelper map that fills it
 * from a CSV file by header name.
 */
using CsvHelper.Configuration;
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class Identification
    {
        [Key]
        public int Id { get; set; }

        public int ImportId { get; set; }

        public string MachineSN { get; set; }

        public string MachineName { get; set; }

        public string CurrentDate { get; set; }

        public int PatientId { get; set; }

    }

    public class IdentificationRecordMap : ClassMap<Identification>
    {
        public IdentificationRecordMap()
        {
            // Only these two columns are mapped, by header text; ImportId, CurrentDate and
            // PatientId are filled in by traversefolder when it saves the row.
            Map(m => m.MachineSN).Name("SRN");
            Map(m => m.MachineName).Name("PRN");
        }
    }
}
