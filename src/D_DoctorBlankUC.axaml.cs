using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Linq;

namespace CALRORIX
{
    public partial class D_DoctorBlankUC : UserControl
    {
        private readonly D_HomeUC home;
        private readonly int isedit;

        /// <summary>
        /// isedit 0: empty form, Save adds a doctor. isedit 1: the form holds the latest doctor,
        /// and Save updates that row.
        /// </summary>
        public D_DoctorBlankUC(D_HomeUC home, int isedit)
        {
            InitializeComponent();
            this.home = home;
            this.isedit = isedit;

            if (isedit == 1)
            {
                Read();
            }
        }

        private void Read()
        {
            using var context = new DataContext();
            var doc = context.Doctor.OrderByDescending(g => g.Id).FirstOrDefault();
            if (doc == null)
            {
                return;
            }
            NameTextBox.Text = doc.Name;
            SpecialisationTextBox.Text = doc.Specialisation;
            PhoneNoTextBox.Text = doc.PhoneNo;
            QualificationTextBox.Text = doc.Qualification;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var context = new DataContext())
                {
                    // In edit mode the latest row is changed in place; otherwise (or if it is gone)
                    // a new row is added.
                    Doctor doc = isedit == 1 ? context.Doctor.OrderByDescending(g => g.Id).FirstOrDefault() : null;
                    if (doc == null)
                    {
                        doc = new Doctor();
                        context.Doctor.Add(doc);
                    }
                    doc.Name = NameTextBox.Text;
                    doc.Specialisation = SpecialisationTextBox.Text;
                    doc.PhoneNo = PhoneNoTextBox.Text;
                    doc.Qualification = QualificationTextBox.Text;
                    context.SaveChanges();
                }

                home.LoadDoctorPanel(1, 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
