/*
 * Shows either a blank doctor form or a doctor data view inside panelDoctor, depending on whether
 * the Doctor table holds any row. The constructor calls Read, which sets the shared static doctor
 * flag, and then loads the matching view. LoadDoctorPanel lets callers switch views later.
 */
using Avalonia.Controls;
using System.Collections.Generic;
using System.Linq;

namespace CALRORIX
{
    public partial class D_HomeUC : UserControl
    {
        public List<Doctor> DoctorData { get; set; }

        /// <summary>
        /// Static, so this is shared by all instances. Read overwrites it before the constructor
        /// checks it.
        /// </summary>
        public static int doctor = 0;
        public static int isedit = 0;
        public D_HomeUC()
        {
            this.InitializeComponent();
            Read();

            if(doctor == 0)
            {
                DoctorBlank_Load(isedit);
            }
            else if(doctor == 1)
            {
                DoctorData_Load();
            }
        }

        /// <summary>
        /// The isedit parameter hides the static field, which this method leaves unchanged.
        /// </summary>
        public void LoadDoctorPanel(int doctorState , int isedit)
        {
            doctor = doctorState;
            if (doctor == 0)
            {
                DoctorBlank_Load(isedit);
            }
            else if (doctor == 1)
            {
                DoctorData_Load();
            }
        }
        
        public void DoctorBlank_Load(int isedit)
        {
            // Clearing first keeps only one child view in the panel.
            panelDoctor.Children.Clear();
            panelDoctor.IsVisible = true;
            D_DoctorBlankUC db = new(this , isedit);
            panelDoctor.Children.Add(db);
            panelDoctor.BringIntoView();
        }

        public void DoctorData_Load()
        {
            panelDoctor.Children.Clear();
            panelDoctor.IsVisible = true; 
            D_DoctorDataUC db = new(this);
            panelDoctor.Children.Add(db);
            panelDoctor.BringIntoView();
        }

        private void Read()
        {
                using var _context = new DataContext();

                // Only whether a row exists matters here; the fields of the highest-Id row are not
                // used.
                var doc = _context.Doctor.OrderByDescending(g => g.Id).FirstOrDefault();

                if (doc != null)
                {
                    doctor = 1;
                }
                else
                {
                    doctor = 0;
                    return;
                }
        }
    }
}
