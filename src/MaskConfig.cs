/*
 * Lookup entity of mask type names, each keyed by its Id.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class MaskConfig
    {
        [Key]
        public int Id { get; set; }

        public string MaskType { get; set; }
    }
}
