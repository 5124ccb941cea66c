/*
 * Entity whose primary key is Id, holding a mode name.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class ModeConfig
    {
        [Key]
        public int Id { get; set; }
       
        public string ModeName { get; set; }
    }
    
    
}
