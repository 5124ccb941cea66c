using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    /// <summary>
    /// ON/OFF choices; a setting stores the position of its choice.
    /// </summary>
    public class YesNoConfig
    {
        [Key]
        public int Id { get; set; }
        public string YesNoType { get; set; }
    }
}
