/*
 * Checks the doctor panel on the home page, the units page and the physician label, using headless
 * Avalonia windows. The doctor tests empty the Doctor table first, so the home page opens on the
 * blank form. Saving swaps in the data view, and its Edit button swaps the form back, filled from
 * the saved row. Results are read both from the controls and from a fresh DataContext. The
 * settings test restores the global units in a finally block.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

namespace CALRORIX.Tests
{
    public class HomeTests
    {
        private static readonly RoutedEventArgs Click = new RoutedEventArgs(Button.ClickEvent);

        /// <summary>Starts from an empty Doctor table and shows the home page.</summary>
        private static (Window window, D_HomeUC home) OpenHomeWithoutDoctor()
        {
            using (var db = new DataContext())
            {
                db.Doctor.RemoveRange(db.Doctor);
                db.SaveChanges();
            }
            var home = new D_HomeUC();
            var window = new Window { Content = home };
            window.Show();
            return (window, home);
        }

        /// <summary>
        /// Reads the four labels in the order the expected arrays use: name, specialisation, phone,
        /// qualification.
        /// </summary>
        private static string[] Shown(D_DoctorDataUC data) =>
            new[] { data.NameLabel, data.SpecialisationLabel, data.PhoneNoLabel, data.QualificationLabel }.Select(l => (string)l.Content).ToArray();

        [AvaloniaFact]
        public void DoctorEnteredOnTheBlankFormIsSavedAndShown()
        {
            var (window, home) = OpenHomeWithoutDoctor();
            // With no doctor row, the panel holds exactly one child, the blank form; Single and
            // IsType fail otherwise.
            var form = Assert.IsType<D_DoctorBlankUC>(home.panelDoctor.Children.Single());

            form.NameTextBox.Text = "Dr Asha Rao";
            form.SpecialisationTextBox.Text = "Pulmonology";
            form.PhoneNoTextBox.Text = "9876543210";
            form.QualificationTextBox.Text = "MD";
            form.SaveButton.RaiseEvent(Click);

            var expected = new[] { "Dr Asha Rao", "Pulmonology", "9876543210", "MD" };
            Assert.Equal(expected, Shown(Assert.IsType<D_DoctorDataUC>(home.panelDoctor.Children.Single())));
            using (var db = new DataContext())
            {
                var doc = db.Doctor.Single();
                Assert.Equal(expected, new[] { doc.Name, doc.Specialisation, doc.PhoneNo, doc.Qualification });
            }
            // A new home page, as after a restart, shows the saved doctor.
            Assert.Equal(expected, Shown(Assert.IsType<D_DoctorDataUC>(new D_HomeUC().panelDoctor.Children.Single())));
            window.Close();
        }

        [AvaloniaFact]
        public void EditShowsTheSavedDoctorAndUpdatesTheSameRow()
        {
            var (window, home) = OpenHomeWithoutDoctor();
            var form = (D_DoctorBlankUC)home.panelDoctor.Children.Single();
            form.NameTextBox.Text = "Dr Old";
            form.QualificationTextBox.Text = "MBBS";
            form.SaveButton.RaiseEvent(Click);
            // The id is taken before editing, so the check below can show that the update kept the
            // same row; Single also fails if a second row appeared.
            int id;
            using (var db = new DataContext())
            {
                id = db.Doctor.Single().Id;
            }

            ((D_DoctorDataUC)home.panelDoctor.Children.Single()).EditButton.RaiseEvent(Click);
            // Edit replaces the data view with the blank form, filled with the saved name and
            // qualification.
            form = Assert.IsType<D_DoctorBlankUC>(home.panelDoctor.Children.Single());
            Assert.Equal("Dr Old", form.NameTextBox.Text);
            Assert.Equal("MBBS", form.QualificationTextBox.Text);
            form.NameTextBox.Text = "Dr New";
            form.SaveButton.RaiseEvent(Click);

            Assert.Equal("Dr New", Shown((D_DoctorDataUC)home.panelDoctor.Children.Single())[0]);
            using (var db = new DataContext())
            {
                var doc = db.Doctor.Single();
                Assert.Equal((id, "Dr New", "MBBS"), (doc.Id, doc.Name, doc.Qualification));
            }
            window.Close();
        }

        [AvaloniaFact]
        public void SettingsListsTheUnitsAndSaveKeepsTheChosenOnesInGlobalUnit()
        {
            var settings = new D_SettingsUC();
            var window = new Window { Content = settings };
            window.Show();
            try
            {
                // The combos list pressure units cmH2O and hPa and leak units L/min and L/sec, so
                // index 1 picks hPa and L/sec.
                Assert.Equal(new[] { "cmH2O", "hPa" }, settings.PressUnitCombo.ItemsSource.Cast<string>());
                Assert.Equal(new[] { "L/min", "L/sec" }, settings.LeakUnitCombo.ItemsSource.Cast<string>());

                Dialogs.Texts.Clear();
                settings.PressUnitCombo.SelectedIndex = 1;
                settings.LeakUnitCombo.SelectedIndex = 1;
                settings.GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string == "Save").RaiseEvent(Click);
                Dialogs.Pump();

                Assert.Equal(new[] { "Settings saved successfully" }, Dialogs.Texts);
                // GlobalUnit keeps the chosen indexes, 1 and 1, and a new settings page selects
                // the matching names from them.
                Assert.Equal((1, 1), (GlobalUnit.GetPunit(), GlobalUnit.GetLunit()));
                // Settings opened again shows the kept units.
                var again = new D_SettingsUC();
                Assert.Equal(("hPa", "L/sec"), (again.PressUnitCombo.SelectedItem, again.LeakUnitCombo.SelectedItem));
            }
            finally
            {
                // Resetting both units to index 0 in finally puts later tests back on cmH2O and
                // L/min, even when an assertion fails.
                GlobalUnit.SetPunit(0);
                GlobalUnit.SetLunit(0);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void HomePageWithFewerThanFourPhysiciansOpensWithoutAName()
        {
            // The table is emptied and then given a single physician, fewer than four, which must
            // leave DoctorNameLabel.Content null.
            using (var db = new DataContext())
            {
                db.Physicians.RemoveRange(db.Physicians);
                db.Physicians.Add(new Physician { FirstName = "Asha", LastName = "Rao" });
                db.SaveChanges();
            }

            Assert.Null(new HomeUC().DoctorNameLabel.Content);
        }
    }
}
