/*
 * Entity holding one OffnosType text value, with an Id that [Key] marks as its primary key.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class OffnosConfig
    {
        [Key]
        public int Id { get; set; }
        public string OffnosType { get; set; }
       

        public OffnosConfig()
        {


        }
    }
}
