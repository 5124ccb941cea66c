using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    /// <summary>
    /// Tube diameter choices; a setting stores the position of its choice.
    /// </summary>
    public class TubeDiameter
    {
        [Key]
        public int Id { get; set; }
        public string Diameter { get; set; }
    }
}
