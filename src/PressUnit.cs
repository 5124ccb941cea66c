/*
 * Database entity pairing a key Id with a pressure unit's name.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class PressUnit
    {
        [Key]
        public int Id { get; set; }  
        public string UnitName { get; set; }
    }
}
