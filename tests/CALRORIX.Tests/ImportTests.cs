/*
 * Tests the SD card path in two parts. First, D_MasterWindow notices a card folder moved into a
 * watched directory and checks its identification and settings. Second, NewImportcsvs, started
 * from a patient profile's Import Data button, stores the card's settings, identification, BRP,
 * EVE, PLD and STR rows under a new import. WriteCard builds a sample card in a temporary folder,
 * AddPatient and PatientWithImports seed patients and earlier imports, and CardWithStamps replaces
 * the data log with chosen stamps. Tests set the static D_MasterWindow.driveLetterCopy and
 * areRequiredFilesPresent directly, clear Dialogs.Texts, raise the click and poll with WaitFor
 * until a message appears. They then read the stored rows through a fresh DataContext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Xunit;

namespace CALRORIX.Tests
{
    /// <summary>
    /// The SD card's arrival and check in D_MasterWindow, and its import through NewImportcsvs.
    /// </summary>
    public class ImportTests
    {
        /// <summary>Writes the sample card into a new folder and returns its path.</summary>
        public static string WriteCard(string name)
        {
            // Cards sit under a temp folder per process and per caller-given name, always ending
            // in SDCARD, so each test writes its own copy.
            string card = Path.Combine(Path.GetTempPath(), "calrorix-cards-" + Environment.ProcessId, name, "SDCARD");
            // Creates any missing subfolder, such as DATALOG/2024/01/15, before writing the lines,
            // replacing an existing file.
            void Write(string file, params string[] lines)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(card, file)));
                File.WriteAllLines(Path.Combine(card, file), lines);
            }
            Write("IDENTIFICATION.csv", "#SRN CX123456,#PRN CALRORIX,#PCN PCB00042,#MDN MDL00001");
            Write("SETTINGS/SETTINGS.csv", "1,4.0,20.0,45,4.0,15,1,1,2,3,1,0,1,2");
            // Two days are written. Their file names carry yyyyMMdd_HHmmss stamps, which the
            // import stores as dates like 15-01-2024 10:00:00 PM.
            string day = "DATALOG/2024/01/15/";
            // This BRP file has two lines and the next day's has one, giving the three BRP rows
            // ImportDataStoresTheSampleCard expects.
            Write(day + "20240115_220000_BRP.csv", "20.1;22.4;18.9,10.0;10.2;10.1,0", "19.8;21.7;17.5,10.1;10.3;10.2,1");
            Write(day + "20240115_220000_EVE.csv", "1,0,2,0");
            Write(day + "20240115_220000_PLD.csv", "0.5,10.0,11.2,14,480.0,12.0,0.1,9.8;10.0;10.2,8.5,0.5,20240115_220000,20240116_060000,470.0");
            Write(day + "STR.csv", "20240115_220000,10.2,25.0,12.0,2.5,1.0,1.5,0.8,0.2,0.1,0.3,1.2,96.0,3.0,62,480.0,470.0,480.0,14");
            day = "DATALOG/2024/01/16/";
            Write(day + "20240116_213000_BRP.csv", "21.0;23.1;19.2,10.4;10.6;10.5,0");
            Write(day + "20240116_213000_EVE.csv", "0,1,1,1");
            Write(day + "20240116_213000_PLD.csv", "0.4,10.5,11.5,15,470.0,10.0,0.2,10.1;10.3;10.4,8.8,0.6,20240116_213000,20240117_053000,450.0");
            Write(day + "STR.csv", "20240116_213000,10.6,24.0,10.0,1.8,0.6,1.2,0.4,0.2,0.0,0.2,0.9,97.0,3.0,60,480.0,450.0,480.0,15");
            return card;
        }

        /// <summary>
        /// Returns the Id read after SaveChanges; imports are tied to this key, not to the
        /// PatientId text.
        /// </summary>
        public static int AddPatient(string patientId)
        {
            using var db = new DataContext();
            var patient = new Patient { PatientId = patientId, FirstName = "Ann", LastName = patientId, GroupName = "General", Gender = "Female", Age = 50, PatientImage = "BELBENEX/uppicture.jpg" };
            db.Patients.Add(patient);
            db.SaveChanges();
            return patient.Id;
        }

        /// <summary>
        /// Polls for up to 20 seconds, running queued UI-thread jobs between 50 ms sleeps so that
        /// work posted back from the import can run. A final RunJobs handles anything posted after
        /// the last check. On timeout it returns quietly, leaving the caller's assertions to report
        /// the failure.
        /// </summary>
        public static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(50);
            }
            Dispatcher.UIThread.RunJobs();
        }

        // The patient's D_ profile, with the card as D_MasterWindow left it; its Import Data, until a message shows.
        private static D_PatientProfileUC ImportInProfile(int pid, string card, bool present)
        {
            D_MasterWindow.driveLetterCopy = card;
            D_MasterWindow.areRequiredFilesPresent = present;
            var profile = new D_PatientProfileUC();
            profile.ReadPatientDetails(pid);
            new Window { Content = profile }.Show();
            // Texts are cleared just before the click, so WaitFor stops on this import's first
            // message rather than on one from building the profile.
            Dialogs.Texts.Clear();

            profile.ImportDataBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            WaitFor(() => Dialogs.Texts.Count > 0);
            return profile;
        }

        /// <summary>
        /// Same identification line that WriteCard writes; ArrivingCardIsChecked compares against
        /// it to know which cases must report the files as valid.
        /// </summary>
        const string Valid = "#SRN CX123456,#PRN CALRORIX,#PCN PCB00042,#MDN MDL00001";

        /// <summary>
        /// The cases are a full card, a card without its SETTINGS folder, an identification line
        /// lacking #MDN, and a #PCN value of only three characters.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(true, Valid, "Identification files are valid")]
        [InlineData(false, Valid, "The following items are missing on the SD card:\nSETTINGS folder is missing, ")]
        [InlineData(true, "#SRN CX123456,#PRN CALRORIX,#PCN PCB00042", "Constant parameters are missing:\n#MDN")]
        [InlineData(true, "#SRN CX123456,#PRN CALRORIX,#PCN P42,#MDN MDL00001", "Invalid value found for #PCN. It should have at least 4 letters or numbers.")]
        public void ArrivingCardIsChecked(bool withSettings, string identification, string expected)
        {
            string name = Guid.NewGuid().ToString("N");
            string card = WriteCard(name);
            // The case's identification line overwrites the one the sample card was written with.
            File.WriteAllText(Path.Combine(card, "IDENTIFICATION.csv"), identification);
            if (!withSettings)
            {
                Directory.Delete(Path.Combine(card, "SETTINGS"), true);
            }
            string watched = Path.Combine(Path.GetTempPath(), "calrorix-watch-" + name);
            Directory.CreateDirectory(watched);
            // The variable is set only around the constructor, so this window watches the
            // temporary folder and windows built later do not see it.
            Environment.SetEnvironmentVariable("VOLUME_WATCH_DIR", watched);
            var window = new D_MasterWindow();
            Environment.SetEnvironmentVariable("VOLUME_WATCH_DIR", null);
            window.Show();
            Dialogs.Texts.Clear();

            // Moving the whole card into the watched folder is the arrival the window reacts to;
            // the check messages are then expected among Texts.
            Directory.Move(card, Path.Combine(watched, "SDCARD"));
            WaitFor(() => Dialogs.Texts.Contains("SD card is inserted"));

            Assert.Contains("SD card is inserted", Dialogs.Texts);
            Assert.Contains(expected, Dialogs.Texts);
            // The valid message appears exactly when the identification is the full line, even
            // when SETTINGS is missing.
            Assert.Equal(identification == Valid, Dialogs.Texts.Contains("Identification files are valid"));
            // The card path the window keeps is where the card now lies inside the watched folder.
            Assert.Equal(Path.Combine(watched, "SDCARD"), D_MasterWindow.driveLetterCopy);
            window.Close();
        }

        [AvaloniaFact]
        public void ImportDataStoresTheSampleCard()
        {
            int pid = AddPatient("IMP-" + Guid.NewGuid().ToString("N"));
            D_MasterWindow.driveLetterCopy = WriteCard(Guid.NewGuid().ToString("N"));
            D_MasterWindow.areRequiredFilesPresent = true;
            var window = new D_MasterWindow();
            window.Show();
            var profile = new D_PatientProfileUC();
            profile.ReadPatientDetails(pid);
            // Here the profile sits in the master window's panel1 instead of a bare window.
            window.panel1.Children.Add(profile);
            Dialogs.Texts.Clear();

            profile.ImportDataBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            WaitFor(() => Dialogs.Texts.Count > 0);

            Assert.Equal(new[] { "Data Import has been completed successfully" }, Dialogs.Texts);
            using (var db = new DataContext())
            {
                // Single holds because the new patient has exactly one import, and each table's
                // rows are then picked by that ImportId.
                int importId = db.ImportTable.Single(i => i.PatientId == pid).ImportId;
                var settings = db.SettingsTable.Single(s => s.ImportId == importId);
                Assert.Equal((1, 4.0f, 20.0f, 2, pid, "Import"), (settings.Mode, settings.MinPressure.Value, settings.MaxPressure.Value, settings.MaskType.Value, settings.PatientId, settings.WriteType));
                var machine = db.IdentificationTable.Single(d => d.ImportId == importId);
                Assert.Equal(("#SRN CX123456", "#PRN CALRORIX", "#PCN PCB00042", "#MDN MDL00001"), (machine.SerialNo, machine.PartName, machine.PcbNo, machine.ModelNo));
                // The BRP dates come from the file-name stamps: two rows from 20240115_220000 and
                // one from 20240116_213000.
                Assert.Equal(new[] { "15-01-2024 10:00:00 PM", "15-01-2024 10:00:00 PM", "16-01-2024 09:30:00 PM" },
                    db.BRPTable.Where(b => b.ImportId == importId).OrderBy(b => b.BRPId).Select(b => b.DateTimeMarked));
                Assert.Equal(new[] { 2f, 1f }, db.EVETable.Where(e => e.ImportId == importId).OrderBy(e => e.EVEId).Select(e => e.OA));
                // The expected end times match the twelfth field of each PLD line; 20240116_060000
                // becomes 16-01-2024 06:00:00 AM.
                Assert.Equal(new[] { "16-01-2024 06:00:00 AM", "17-01-2024 05:30:00 AM" },
                    db.PLDTable.Where(p => p.ImportId == importId).OrderBy(p => p.PLDId).Select(p => p.EndTime));
                // There is one STR row per day, dated from the first field of that day's STR.csv
                // line.
                Assert.Equal(new[] { "15-01-2024 10:00:00 PM", "16-01-2024 09:30:00 PM" },
                    db.STRDaySumTable.Where(r => r.ImportId == importId).OrderBy(r => r.STRId).Select(r => r.DateTimeMarked));
            }
            // After the import, the profile shows the card's machine and serial, two days used,
            // APAP mode and a single history row.
            Assert.Equal(("#PRN CALRORIX", "#SRN CX123456"), (profile.TherapymachineLBL.Content, profile.TherapysnLBL.Content));
            Assert.Equal("2", profile.TherapyDaysUsedTxtbox.Text);
            Assert.Equal("APAP", profile.TherapyModeTxtbox.Text);
            Assert.Equal("8.0  Hrs", profile.TherapyAvgUsgTxtbox.Text);
            Assert.Single(profile.MyHistoryDataGrid.ItemsSource.Cast<object>());

            // A second import of the card, a second later, finds no file newer than the first.
            Thread.Sleep(1100);
            // The pause of over a second lets the second import's date, kept to whole seconds,
            // fall after the first. That import still stores a settings row, but no BRP or STR
            // rows.
            Dialogs.Texts.Clear();
            profile.ImportDataBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            WaitFor(() => Dialogs.Texts.Count > 0);
            using (var db = new DataContext())
            {
                int second = db.ImportTable.Where(i => i.PatientId == pid).Max(i => i.ImportId);
                Assert.Single(db.SettingsTable.Where(s => s.ImportId == second));
                Assert.False(db.BRPTable.Any(b => b.ImportId == second) || db.STRDaySumTable.Any(r => r.ImportId == second));
            }
            window.Close();
        }

        [AvaloniaFact]
        public void ImportReadsTheDaysAndFilesInNameOrder()
        {
            int pid = AddPatient("ORD-" + Guid.NewGuid().ToString("N"));
            using (var db = new DataContext())
            {
                // An earlier import at 11 PM on 20 November 2026 counts that day's 10 PM data as
                // already imported.
                db.ImportTable.Add(new NewImportcsvs.ImportTab { PatientId = pid, ImportDate = "20-11-2026 11:00:00 PM" });
                db.SaveChanges();
            }
            string card = WriteCard(Guid.NewGuid().ToString("N"));
            Directory.Delete(Path.Combine(card, "DATALOG"), true);
            // Days are written out of date order, so only reading folders by name gives the
            // expected sequence; each day gets a STR row and an EVE file stamped at 22:00.
            foreach (string day in new[] { "20261211", "20261120", "20261210", "20261209" })
            {
                // The day text is cut into folders, so 20261211 becomes DATALOG/2026/12/11.
                string folder = Path.Combine(card, "DATALOG", day[..4], day[4..6], day[6..]);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "STR.csv"), day + "_220000,10.2,25.0,12.0,2.5,1.0,1.5,0.8,0.2,0.1,0.3,1.2,96.0,3.0,62,480.0,470.0,480.0,14");
                File.WriteAllText(Path.Combine(folder, day + "_220000_EVE.csv"), "1,0,2,0");
            }
            ImportInProfile(pid, card, true);

            // The day of the earlier import is skipped; each later day keeps its STR row, in date order.
            using var check = new DataContext();
            int importId = check.ImportTable.Where(i => i.PatientId == pid).Max(i => i.ImportId);
            Assert.Equal(new[] { "09-12-2026 10:00:00 PM", "10-12-2026 10:00:00 PM", "11-12-2026 10:00:00 PM" },
                check.STRDaySumTable.Where(r => r.ImportId == importId).OrderBy(r => r.STRId).Select(r => r.DateTimeMarked));
        }

        /// <summary>A card whose DATALOG holds, for each yyyyMMdd_HHmmss stamp, an EVE file and a STR day row.</summary>
        private static string CardWithStamps(params string[] stamps)
        {
            string card = WriteCard(Guid.NewGuid().ToString("N"));
            Directory.Delete(Path.Combine(card, "DATALOG"), true);
            foreach (string stamp in stamps)
            {
                // Stamp 20261205_120000 goes to DATALOG/2026/12/05, names the file
                // 20261205_120000_EVE.csv and opens the STR line.
                string folder = Path.Combine(card, "DATALOG", stamp[..4], stamp[4..6], stamp[6..8]);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, stamp + "_EVE.csv"), "1,0,2,0");
                File.WriteAllText(Path.Combine(folder, "STR.csv"), stamp + ",10.2,25.0,12.0,2.5,1.0,1.5,0.8,0.2,0.1,0.3,1.2,96.0,3.0,62,480.0,470.0,480.0,14");
            }
            return card;
        }

        /// <summary>
        /// Stores a new patient plus one ImportTable row per given date, in the order given, and
        /// returns the patient's Id.
        /// </summary>
        private static int PatientWithImports(string name, params string[] importDates)
        {
            int pid = AddPatient(name + "-" + Guid.NewGuid().ToString("N"));
            using var db = new DataContext();
            foreach (string date in importDates)
            {
                db.ImportTable.Add(new NewImportcsvs.ImportTab { PatientId = pid, ImportDate = date });
            }
            db.SaveChanges();
            return pid;
        }

        /// <summary>
        /// In both cases the between stamp lies after the older import but before the newer one, so
        /// it is skipped only when the latest import is used. The second case puts 12:00 PM before
        /// 01:00 PM on the same day, an order that a plain text comparison of the date strings
        /// would reverse.
        /// </summary>
        [AvaloniaTheory]
        [InlineData("20-11-2026 11:00:00 PM", "03-12-2026 09:00:00 AM", "20261125_220000", "20261209_220000", "09-12-2026 10:00:00 PM")]
        [InlineData("05-12-2026 11:00:00 AM", "05-12-2026 01:00:00 PM", "20261205_120000", "20261206_150000", "06-12-2026 03:00:00 PM")]
        public void ImportSkipsWhatTheLatestImportHolds(string older, string newer, string between, string after, string expected)
        {
            int pid = PatientWithImports("LAST", older, newer);
            // Clearing the opened windows lets the check below find the one blank window this
            // import opened.
            Dialogs.Opened.Clear();

            ImportInProfile(pid, CardWithStamps(between, after), true);

            using var db = new DataContext();
            int importId = db.ImportTable.Where(i => i.PatientId == pid).Max(i => i.ImportId);
            // Only the after stamp's EVE row is stored under the new import.
            Assert.Equal(new[] { expected }, db.EVETable.Where(e => e.ImportId == importId).Select(e => e.DateTimeMarked));
            // The blank window that owned the success box is closed with it.
            var blank = Dialogs.Opened.Single(w => w.GetType() == typeof(Window) && w.Content == null);
            // WaitFor polls because the blank window may close only once later UI jobs have run.
            WaitFor(() => !blank.IsVisible);
            Assert.False(blank.IsVisible);
        }

        /// <summary>
        /// The two cultures are en-US, which puts the month first, and a copy of the current
        /// culture with blank AM and PM designators.
        /// </summary>
        [AvaloniaTheory]
        [InlineData("en-US")]
        [InlineData("")]
        public void ImportUnderAnotherCultureKeepsDayFirstDates(string name)
        {
            int pid = PatientWithImports("CUL", "20-11-2026 11:00:00 PM");
            using (var before = new DataContext())
            {
                // A STR row at 10 PM on the earlier import's day sits under that import, so the
                // card's 20261120_220000 day is already held.
                before.STRDaySumTable.Add(new SDCSVsRead.STR { DateTimeMarked = "20-11-2026 10:00:00 PM", ImportId = before.ImportTable.Single(i => i.PatientId == pid).ImportId });
                before.SaveChanges();
            }
            string card = CardWithStamps("20261120_220000", "20261209_220000", "20261211_143000");
            var culture = CultureInfo.CurrentCulture;
            // Clone gives a writable copy, which is needed because the current culture can be
            // read-only and its designators are changed below.
            var other = (CultureInfo)(name == "" ? culture : new CultureInfo(name)).Clone();
            if (name == "")
            {
                // The program's own culture without AM/PM designators, as some cultures have.
                other.DateTimeFormat.AMDesignator = other.DateTimeFormat.PMDesignator = "";
            }
            CultureInfo.CurrentCulture = other;
            D_PatientProfileUC profile;
            try
            {
                profile = ImportInProfile(pid, card, true);
            }
            finally
            {
                // Restoring the culture in finally keeps later tests on the original culture even
                // if the import throws.
                CultureInfo.CurrentCulture = culture;
            }

            using var db = new DataContext();
            var import = db.ImportTable.Where(i => i.PatientId == pid).OrderByDescending(i => i.ImportId).First();
            // Under either culture, the import date is stored as dd-MM-yyyy hh:mm:ss with AM or
            // PM, and the settings row carries the same date.
            Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d [AP]M$", import.ImportDate);
            Assert.Equal(import.ImportDate, db.SettingsTable.Single(s => s.ImportId == import.ImportId).WriteDate);
            // Only 9 and 11 December are new, and 20261211_143000 becomes 11-12-2026 02:30:00 PM.
            string[] expected = { "09-12-2026 10:00:00 PM", "11-12-2026 02:30:00 PM" };
            Assert.Equal(expected, db.EVETable.Where(e => e.ImportId == import.ImportId).OrderBy(e => e.EVEId).Select(e => e.DateTimeMarked));
            Assert.Equal(expected, db.STRDaySumTable.Where(r => r.ImportId == import.ImportId).OrderBy(r => r.STRId).Select(r => r.DateTimeMarked));
            // The profile's history, reloaded under that culture, lists both imports.
            Assert.Equal(2, profile.MyHistoryDataGrid.ItemsSource.Cast<object>().Count());
        }

        /// <summary>
        /// No card path with the files present gives the not-inserted message. A card whose
        /// required files are not present gives the refusal, with its leading space.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(false, true, "SD card is not inserted")]
        [InlineData(true, false, " Data will not be imported.")]
        public void ImportStopsWithoutACheckedCard(bool inserted, bool present, string expected)
        {
            int pid = AddPatient("STOP-" + Guid.NewGuid().ToString("N"));
            ImportInProfile(pid, inserted ? WriteCard(Guid.NewGuid().ToString("N")) : null, present);

            Assert.Equal(new[] { expected }, Dialogs.Texts);
            using var db = new DataContext();
            // Neither case creates an ImportTable row for the patient.
            Assert.False(db.ImportTable.Any(i => i.PatientId == pid));
        }
    }
}
