/*
 * Lookup entity of leak unit names, each keyed by its Id.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class LeakUnit
    {
        [Key]
        public int Id { get; set; }

        public string UnitName { get; set; }
    }
}
