/*
 * Drives the Machine Config screen headlessly. Each test adds a fresh patient and, by default, one
 * settings row, opens that patient's profile in a master window, and clicks Machine Config. It
 * then checks combo lists, preselected values, missing-field messages and the CSV export against
 * the database. Shown messages are read through Dialogs after pumping it. Rows go into the same
 * SQLite file the program uses, so they build up across tests and runs; each test finds its own
 * rows by the new patient's key.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

namespace CALRORIX.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// A patient with the sample card's settings row `1,4.0,20.0,45,4.0,15,1,1,2,3,1,0,1,2`
        /// stored as NewImportcsvs.importSettings stores it, under ImportId 0 so that no real import shares it (none when not imported); the profile's Machine Config opens the screen.
        /// </summary>
        private static (D_MasterWindow window, NewDeviceConfigUC device, ApapCpapModeUC child) OpenMachineConfig(bool imported = true)
        {
            int pid;
            using (var db = new DataContext())
            {
                // A random eight-character suffix keeps this typed patient code distinct from
                // patients left by earlier runs.
                var patient = new Patient { FirstName = "Dev", LastName = "Test", PatientId = "DEV-" + Guid.NewGuid().ToString("N")[..8] };
                db.Patients.Add(patient);
                // SaveChanges fills patient.Id, which the settings row and the profile both need.
                db.SaveChanges();
                pid = patient.Id;
                if (imported) db.SettingsTable.Add(new SettingsTable
                {
                    ImportId = 0, Mode = 1, MinPressure = 4.0f, MaxPressure = 20.0f, MaxRamp = 45, StartPressure = 4.0f,
                    RampTime = 15, SmartStart = 1, TubeDiameter = 1, EPR = 2, Humidity = 3, Preheat = 1, EZStart = 0,
                    SenseAwake = 1, MaskType = 2, WriteDate = "15-01-2024 10:00:00 PM", PatientId = pid, WriteType = "Import"
                });
                db.SaveChanges();
            }
            Dialogs.Start();
            var window = new D_MasterWindow();
            window.Show();
            var profile = new D_PatientProfileUC();
            profile.ReadPatientDetails(pid);
            window.panel1.Children.Add(profile);
            window.UpdateLayout();
            profile.MachineConfigBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Single fails the setup unless exactly one config screen sits in the panel after the
            // click.
            var device = window.panel1.Children.OfType<NewDeviceConfigUC>().Single();
            return (window, device, (ApapCpapModeUC)device.ModePanel.Children.Single());
        }

        /// <summary>
        /// Turns a combo's items into their text, so numeric lists can be compared with strings
        /// such as "4.5".
        /// </summary>
        private static string[] Shown(ComboBox combo) => combo.ItemsSource.Cast<object>().Select(o => o.ToString()).ToArray();

        /// <summary>
        /// Gives a half-step list from "from" to "to" inclusive, as text. Steps(4.0, 9.0) gives
        /// eleven items: 4, 4.5, … 9. Whole values print without a decimal point, and both sides
        /// format with the current culture.
        /// </summary>
        private static string[] Steps(double from, double to) =>
            Enumerable.Range(0, (int)((to - from) * 2) + 1).Select(i => (from + i * 0.5).ToString()).ToArray();

        [AvaloniaFact]
        public void MachineConfigOpensWithThePatientsLastSettings()
        {
            var (window, device, child) = OpenMachineConfig();

            // SelectedItem is compared with doubles and ints, so the pressure combos must hold
            // doubles and the ramp combos ints; a string or an int in place of a double would not
            // be equal.
            Assert.Equal("APAP", device.ModeCombo.SelectedItem);
            Assert.Equal(4.0, device.MinPressCombo.SelectedItem);
            Assert.Equal(20.0, device.MaxPressCombo.SelectedItem);
            Assert.Equal(45, device.MaxRampCombo.SelectedItem);
            Assert.Equal(4.0, child.StartPressureCombo.SelectedItem);
            Assert.Equal(15, child.Ramptimecombo.SelectedItem);
            Assert.Equal(new[] { "ON", "OFF" }, Shown(child.smartstartcombo));
            Assert.Equal(new[] { "OFF", "1", "2", "3" }, Shown(child.EPRCombo));
            Assert.Equal(new[] { "Full Face", "Nasal", "Nasal Pillows" }, Shown(child.MaskTypeCombo));
            // These are the seeded positions read through each list. SmartStart 1 gives OFF, tube
            // 1 gives 19, EPR 2 gives 2, humidity 3 gives 3, preheat 1 gives OFF, EZStart 0 gives
            // ON, and mask 2 gives Nasal Pillows.
            Assert.Equal(new[] { "OFF", "19", "2", "3", "OFF", "ON", "Nasal Pillows" },
                new[] { child.smartstartcombo, child.TubeDiameterCombo, child.EPRCombo, child.HumidityCombo,
                        child.preheatcombo, child.ezstartcombo, child.MaskTypeCombo }.Select(c => c.SelectedItem));
            window.Close();
        }

        [AvaloniaFact]
        public void SwitchingModeChangesThePressureLists()
        {
            var (window, device, _) = OpenMachineConfig();

            // Index 0 is CPAP, which uses one pressure from 5 to 25 in half steps. The max combo
            // is hidden and the min label is renamed.
            device.ModeCombo.SelectedIndex = 0;
            Assert.Equal(Steps(5.0, 25.0), Shown(device.MinPressCombo));
            Assert.Equal("Pressure :", device.MinPressLBL.Content);
            Assert.False(device.MaxPressCombo.IsVisible);
            // Max ramp offers 0 to 60 in steps of 5, which is thirteen entries.
            Assert.Equal(Enumerable.Range(0, 13).Select(i => (i * 5).ToString()), Shown(device.MaxRampCombo));

            // In CPAP, start pressure runs from 4 up to one below the chosen pressure, so choosing
            // 10 gives 4 to 9.
            device.MinPressCombo.SelectedItem = 10.0;
            var child = (ApapCpapModeUC)device.ModePanel.Children.Single();
            Assert.Equal(Steps(4.0, 9.0), Shown(child.StartPressureCombo));

            // Back in APAP, min runs 4 to 24 and max 5 to 25, both in half steps, and the max
            // combo shows again.
            device.ModeCombo.SelectedIndex = 1;
            Assert.Equal(Steps(4.0, 24.0), Shown(device.MinPressCombo));
            Assert.Equal(Steps(5.0, 25.0), Shown(device.MaxPressCombo));
            Assert.True(device.MaxPressCombo.IsVisible);
            window.Close();
        }

        [AvaloniaFact]
        public void APatientWithNoImportChoosesAModeAndTheChildSettingsFill()
        {
            var (window, device, _) = OpenMachineConfig(imported: false);

            Assert.Equal(new[] { "CPAP", "APAP" }, Shown(device.ModeCombo));
            device.ModeCombo.SelectedItem = "CPAP";
            device.MinPressCombo.SelectedItem = 10.0;
            // A max ramp of 30 caps the ramp-time list at 0 to 30 in fives, which is seven
            // entries.
            device.MaxRampCombo.SelectedItem = 30;
            var child = (ApapCpapModeUC)device.ModePanel.Children.Single();
            Assert.Equal(Steps(4.0, 9.0), Shown(child.StartPressureCombo));
            Assert.Equal(Enumerable.Range(0, 7).Select(i => (i * 5).ToString()), Shown(child.Ramptimecombo));
            Assert.Equal(new[] { "Full Face", "Nasal", "Nasal Pillows" }, Shown(child.MaskTypeCombo));
            window.Close();
        }

        [AvaloniaFact]
        public void TheApapMaxPressureListEndsAt25ForAnotherMinimum()
        {
            var (window, device, _) = OpenMachineConfig();

            // In APAP the max list starts one whole unit above the minimum. Choosing 10 gives 11
            // to 25, which is 29 entries.
            device.MinPressCombo.SelectedItem = 10.0;
            Assert.Equal(Steps(11.0, 25.0), Shown(device.MaxPressCombo));
            window.Close();
        }

        [AvaloniaTheory]
        [InlineData("StartPressureCombo", "Start pressure is missing", 0)]
        [InlineData("EPRCombo", "EPR is missing.", 4)]
        [InlineData("MaskTypeCombo", "Mask Type is missing.", 9)]
        public void AnEmptyChildFieldGivesItsMissingMessage(string field, string message, int kept)
        {
            var (window, _, child) = OpenMachineConfig();
            child.FindControl<ComboBox>(field).SelectedIndex = -1;

            // kept is the count of values returned with that one field cleared: 0 for start
            // pressure, 4 for EPR and 9 for mask type.
            Assert.Equal(kept, child.getApapCpapvalues().Count);
            // Pump runs before the messages are read, so the dialog raised by the call is
            // recorded.
            Dialogs.Pump();
            Assert.Equal(new[] { message }, Dialogs.Texts);
            window.Close();
        }

        [AvaloniaFact]
        public void ExportWithoutARemovableDriveSaysNotDetectedAndStoresNothing()
        {
            var (window, device, _) = OpenMachineConfig();
            // The static patientid holds the patient the screen was opened for, which is the new
            // patient's key.
            int pid = ApapCpapModeUC.patientid;

            device.GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string == "Export")
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dialogs.Pump();

            Assert.Equal(new[] { "SD card is not detected" }, Dialogs.Texts);
            using (var db = new DataContext())
            {
                // Only the seeded row exists, so the failed export stored no new settings row.
                Assert.Equal(1, db.SettingsTable.Count(s => s.PatientId == pid));
            }
            window.Close();
        }

        [AvaloniaFact]
        public void ExportWritesSettingsCsvThatTheImporterReadsBack()
        {
            var (window, device, child) = OpenMachineConfig();
            string card = Path.Combine(Path.GetTempPath(), "calrorix-card-" + Guid.NewGuid().ToString("N"));
            // driveLetterCopy is the card root the export writes under. Here it is a fresh temp
            // folder, so SETTINGS/SETTINGS.csv is created beneath it.
            D_MasterWindow.driveLetterCopy = card;

            device.csvSettingsWrite(child.getApapCpapvalues(), device.ModeCombo.SelectedIndex, 4.0f, 20.0f, 45);

            string csv = Path.Combine(card, "SETTINGS", "SETTINGS.csv");
            // Whole floats print without decimals, so 4.0f is written as 4.
            Assert.Equal("1,4,20,45,4,15,1,1,2,3,1,0,0,2", File.ReadAllText(csv).TrimEnd());
            // The patient key -777 cannot be a real patient's key. Earlier runs leave rows under
            // it, so the last row the query returns is taken.
            new NewImportcsvs().importSettings(-777, 0, csv);
            using var db = new DataContext();
            var row = db.SettingsTable.Where(s => s.PatientId == -777).ToList().Last();
            // The read-back row must match the written line field by field, so export and import
            // agree on column order.
            Assert.Equal(new object[] { 1, 4f, 20f, 45, 4f, 15, 1, 1, 2, 3, 1, 0, 0, 2 },
                new object[] { row.Mode, row.MinPressure, row.MaxPressure, row.MaxRamp, row.StartPressure, row.RampTime, row.SmartStart,
                    row.TubeDiameter, row.EPR, row.Humidity, row.Preheat, row.EZStart, row.SenseAwake, row.MaskType });
            window.Close();
        }

        /// <summary>Before any card has arrived the card path is unset: the write fails to its caller, which then shows the error.</summary>
        [AvaloniaFact]
        public void ExportWriteWithNoCardPathFailsToItsCaller()
        {
            var (window, device, child) = OpenMachineConfig();
            D_MasterWindow.driveLetterCopy = null;

            // ThrowsAny accepts any exception type, because only the fact that the call throws is
            // checked.
            Assert.ThrowsAny<Exception>(() => device.csvSettingsWrite(child.getApapCpapvalues(), device.ModeCombo.SelectedIndex, 4.0f, 20.0f, 45));
            window.Close();
        }
    }
}
