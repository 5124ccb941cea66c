using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CALRORIX
{
    /// <summary>
    /// A patient group; patients refer to it by GroupName. SerialNo is the row number a list shows.
    /// </summary>
    public class Group
    {
        [Key]
        public int Id { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public string DateCreated { get; set; }
        public bool IsSelected { get; set; }

        [NotMapped]
        public int SerialNo { get; set; }
    }
}
