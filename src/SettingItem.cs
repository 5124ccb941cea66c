/*
 * Holds a patient id and name, set by the constructor and open to change through public setters.
 */
namespace CALRORIX
{
    public class SettingItem
    {
        public int PatientId { get; set; }
        public string PatientName { get; set; }
        public SettingItem(int patientId, string patientName)
        {
            PatientId = patientId;
            PatientName = patientName;
        }
    }
}
