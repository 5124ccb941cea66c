/*
 * Shows the latest saved doctor as read-only labels and passes control to the edit form. The
 * constructor fills the labels once from a fresh database read. Edit asks the home control to load
 * the doctor form in edit mode.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Linq;

namespace CALRORIX
{
    public partial class D_DoctorDataUC : UserControl
    {
        private readonly D_HomeUC home;

        public D_DoctorDataUC(D_HomeUC home)
        {
            InitializeComponent();
            this.home = home;
            Read();
        }

        /// <summary>
        /// Shows the latest doctor row, the same one the edit form updates.
        /// </summary>
        private void Read()
        {
            using var context = new DataContext();
            var doc = context.Doctor.OrderByDescending(g => g.Id).FirstOrDefault();
            if (doc == null)
            {
                // With no doctor saved yet, the labels keep whatever the markup gives them.
                return;
            }
            NameLabel.Content = doc.Name;
            SpecialisationLabel.Content = doc.Specialisation;
            PhoneNoLabel.Content = doc.PhoneNo;
            QualificationLabel.Content = doc.Qualification;
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            home.LoadDoctorPanel(0, 1);
        }
    }
}
