/*
 * Plain data holder for one list row, with current date, patient id and name, machine name,
 * MachineSN and mode, all stored as strings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class PatientList
    {
        public string CurrentDate { get; set; }
        public string PatientId { get; set; }
        public string PatientName { get; set; }
        public string MachineName { get; set; }

        public string MachineSN { get; set; }

        public string Mode { get; set; }


        public PatientList()
        {
        }
    }
}
