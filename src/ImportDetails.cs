/*
 * One row per imported day folder; its database-generated ImportId ties every saved CSV row to the
 * patient, time and folder path of that import.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class ImportDetails
    {
        [Key]
        public int ImportId { get; set; }

        public string CurrentDate { get; set; }

        public int PatientId { get; set; }
        public string Folderpath { get; set; }
    }
}
