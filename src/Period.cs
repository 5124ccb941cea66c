/*
 * Database entity holding a key Id and a PeriodType name.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class Period
    {
        [Key]
        public int Id { get; set; }
        public string PeriodType { get; set; }
    }
}
