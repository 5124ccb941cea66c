/*
 * Entity for one identification row (serial number, part name, PCB number and model number) plus
 * import, write date and patient fields, with a CsvHelper map that reads the first four columns by
 * position.
 */
using CsvHelper.Configuration;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CALRORIX
{
    public class IdentificationTable
    {
        [Key]
        public int IdentId { get; set; }

        public int ImportId { get; set; }
        public string SerialNo { get; set; }

        public string PartName { get; set; }

        public string PcbNo { get; set; }

        public string ModelNo { get; set; }

        public string WriteDate { get; set; }

        public int PatientId { get; set; }
    }

    public class IdentificationTableMap : ClassMap<IdentificationTable>
    {
        public IdentificationTableMap()
        {
            // Columns are matched by position, not by header, so the file's column order must stay
            // serial, part, PCB, model.
            Map(m => m.SerialNo).Index(0);
            Map(m => m.PartName).Index(1);
            Map(m => m.PcbNo).Index(2);
            Map(m => m.ModelNo).Index(3);
        }
    }
}
