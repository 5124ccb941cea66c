/*
 * Database entity for a physician: key Id, first and last names, a separate string PhysicianId,
 * and a PhysicianImage text value.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class Physician
    {
        [Key]
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhysicianId { get; set; }
        public string PhysicianImage { get; set; }
    }
}
