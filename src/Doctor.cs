using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    /// <summary>
    /// The clinic's doctor shown on the home page and in the report; the latest row is the one shown.
    /// </summary>
    public class Doctor
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Specialisation { get; set; }
        public string PhoneNo { get; set; }
        public string Qualification { get; set; }
    }
}
