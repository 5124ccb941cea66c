using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CALRORIX
{
    /// <summary>
    /// A registered patient. Id is the key that every data table's PatientId holds; PatientId is
    /// the code the user types. The group is held as its name.
    /// </summary>
    public class Patient
    {
        [Key]
        public int Id { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PatientId { get; set; }
        public string GroupName { get; set; }
        public string Gender { get; set; }
        public string Dob { get; set; }
        public int Age { get; set; }
        public float Height { get; set; }
        public float Weight { get; set; }
        public float BMI { get; set; }
        public string BloodGroup { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public int Postcode { get; set; }
        public long Phone1 { get; set; }
        public long Phone2 { get; set; }
        public string Email { get; set; }
        public string InsuranceCompany { get; set; }
        public string InsuranceNumber { get; set; }
        public string PatientImage { get; set; }
        public bool isSelected { get; set; }

        /// <summary>
        /// The tick is one value: the list's check boxes set it under this name.
        /// </summary>
        [NotMapped]
        public bool IsSelected { get => isSelected; set => isSelected = value; }

        [NotMapped]
        public string LastVisit { get; set; }
    }
}
