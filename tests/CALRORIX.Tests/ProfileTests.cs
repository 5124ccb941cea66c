/*
 * Checks both patient profiles, D_PatientProfileUC and PatientProfileUC, against rows written
 * straight into the database. Patients come from ImportTests.AddPatient, and Import adds an import
 * with its settings, optional identification and day-summary rows. The tap tests build a one-row
 * list and raise tap events on it, and the header test opens a profile from PatientTagHeaderUC.
 * Each theory runs once per profile type. Open, Rows and Machine choose the matching members, so
 * the assertions are the same for both.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace CALRORIX.Tests
{
    /// <summary>
    /// Opening the two patient profiles from the patient list, and the way back from the header.
    /// </summary>
    public class ProfileTests
    {
        /// <summary>
        /// Stores the patient, then binds the grid to a single in-memory Patient with only Id and
        /// PatientId. The tap handlers therefore see just this row. Clearing panel1 lets the
        /// asserts find the list or profile with Single.
        /// </summary>
        private static (D_MasterWindow, PatientUC, Patient) ListWithPatient(string patientId)
        {
            int pid = ImportTests.AddPatient(patientId);
            var window = new D_MasterWindow();
            window.Show();
            var list = new PatientUC();
            window.panel1.Children.Clear();
            window.panel1.Children.Add(list);
            var patient = new Patient { Id = pid, PatientId = patientId };
            list.MyDataGrid.ItemsSource = new[] { patient };
            // Runs pending UI jobs so the grid builds the row before it is tapped.
            Dispatcher.UIThread.RunJobs();
            return (window, list, patient);
        }

        /// <summary>
        /// Builds a mouse press over the grid and wraps it as a tap of the given routed event, so
        /// single and double taps share one builder.
        /// </summary>
        private static TappedEventArgs Tap(RoutedEvent routedEvent, PatientUC list, Window window)
        {
            var pointer = new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true);
            var press = new PointerEventArgs(InputElement.PointerPressedEvent, list.MyDataGrid, pointer, window, default, 0, PointerPointProperties.None, KeyModifiers.None);
            return new TappedEventArgs(routedEvent, press);
        }

        [AvaloniaFact]
        public void TapOnARowOpensTheProfile()
        {
            var (window, list, patient) = ListWithPatient("TAP-" + System.Guid.NewGuid().ToString("N"));
            list.MyDataGrid.SelectedItem = patient;
            // Layout is forced so the row's cells exist as visuals and the id TextBlock can be
            // found.
            window.UpdateLayout();
            var id = list.MyDataGrid.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Text == patient.PatientId);

            // The tap is raised on the id cell, not the grid, so it reaches the grid's handler
            // from inside a row.
            id.RaiseEvent(Tap(InputElement.TappedEvent, list, window));

            var profile = window.panel1.Children.OfType<D_PatientProfileUC>().Single();
            // The profile replaces the list in the panel instead of sitting beside it.
            Assert.DoesNotContain(list, window.panel1.Children);
            Assert.Equal(patient.PatientId, profile.PatientidLBL.Content);
            // The full name is "Ann" followed by the text id passed to AddPatient.
            Assert.Equal("Ann " + patient.PatientId, profile.FullnameLBL.Content);
            Assert.NotNull(profile.PImagefetch.Source);
            window.Close();
        }

        [AvaloniaFact]
        public void DoubleTapOnARowOpensTheOtherProfile()
        {
            var (window, list, patient) = ListWithPatient("DTAP-" + System.Guid.NewGuid().ToString("N"));
            list.MyDataGrid.SelectedItem = patient;

            // The double tap goes to the grid itself and opens the other profile type.
            list.MyDataGrid.RaiseEvent(Tap(InputElement.DoubleTappedEvent, list, window));

            var profile = window.panel1.Children.OfType<PatientProfileUC>().Single();
            Assert.Equal(patient.PatientId, profile.PatientidLBL.Content);
            Assert.Equal("Female", profile.GenderLBL.Content);
            Assert.NotNull(profile.PImagefetch.Source);
            window.Close();
        }

        [AvaloniaFact]
        public void HeaderLeadsBackToTheProfile()
        {
            int pid = ImportTests.AddPatient("HDR-" + System.Guid.NewGuid().ToString("N"));
            var window = new D_MasterWindow();
            window.Show();
            var header = new PatientTagHeaderUC();
            header.Read(pid);
            window.panel1.Children.Add(header);
            window.UpdateLayout();

            ((Button)header.Content).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            var profile = (D_PatientProfileUC)window.panel1.Children.Last();
            Assert.Equal(header.PatientIDLbl.Content, profile.PatientidLBL.Content);
            Assert.Equal(pid, profile.pId);
            window.Close();
        }

        /// <summary>An import of the patient stamped with date: its row, a settings row and, unless machine is null, an identification row.</summary>
        private static int Import(int pid, string date, string machine, int days = 0)
        {
            using var db = new DataContext();
            var import = new NewImportcsvs.ImportTab { ImportDate = date, PatientId = pid };
            db.ImportTable.Add(import);
            db.SaveChanges();
            db.SettingsTable.Add(new SettingsTable { ImportId = import.ImportId, Mode = 1, WriteDate = date, PatientId = pid, WriteType = "Import" });
            if (machine != null)
            {
                db.IdentificationTable.Add(new IdentificationTable { ImportId = import.ImportId, SerialNo = "#SRN CX123456", PartName = machine, WriteDate = date, PatientId = pid });
            }
            for (int d = 0; d < days; d++)
            {
                db.STRDaySumTable.Add(new SDCSVsRead.STR { DateTimeMarked = date, TotalDuration = 480f, AvgUsed = 480f, ImportId = import.ImportId });
            }
            db.SaveChanges();
            return import.ImportId;
        }

        /// <summary>
        /// History rows are read by property name, since the two profiles bind rows of different
        /// types.
        /// </summary>
        private static object Field(object row, string name) => row.GetType().GetProperty(name).GetValue(row);

        /// <summary>Opens one of the two profiles through InitializePage (by the text id) or ReadPatientDetails (by Id).</summary>
        private static UserControl Open(bool dProfile, string patientId, int pid = 0)
        {
            if (dProfile)
            {
                var d = new D_PatientProfileUC();
                if (pid == 0) d.InitializePage(patientId); else d.ReadPatientDetails(pid);
                return d;
            }
            var p = new PatientProfileUC();
            if (pid == 0) p.InitializePage(patientId); else p.ReadPatientDetails(pid);
            return p;
        }

        /// <summary>
        /// Gives an empty array when the grid has no ItemsSource, so the assertions can still count
        /// rows.
        /// </summary>
        private static object[] Rows(UserControl profile) =>
            ((profile as D_PatientProfileUC)?.MyHistoryDataGrid ?? ((PatientProfileUC)profile).MyHistoryDataGrid).ItemsSource?.Cast<object>().ToArray() ?? Array.Empty<object>();

        private static object Machine(UserControl profile) =>
            ((profile as D_PatientProfileUC)?.TherapymachineLBL ?? ((PatientProfileUC)profile).TherapymachineLBL).Content;

        [AvaloniaTheory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProfileHistoryListsOnlyItsOwnPatient(bool dProfile)
        {
            string a = "HA-" + Guid.NewGuid().ToString("N"), b = "HB-" + Guid.NewGuid().ToString("N");
            int pa = ImportTests.AddPatient(a), pb = ImportTests.AddPatient(b);
            // Profile a is opened first, so b's history must not carry any of a's rows.
            Import(pa, "11-11-2026 09:00:00 AM", "#PRN CALRORIX");
            // An import whose identification row was not stored, and the settings row Machine Config saves.
            Import(pb, "12-11-2026 10:00:00 AM", null);
            using (var db = new DataContext())
            {
                // A settings row with no import or date behind it, which must not appear as a
                // history row.
                db.SettingsTable.Add(new SettingsTable { PatientId = pb });
                db.SaveChanges();
            }
            Open(dProfile, a);

            var rows = Rows(Open(dProfile, b));

            // Exactly one history row, belonging to b, even though b's import has no
            // identification row.
            Assert.Equal(new object[] { b }, rows.Select(r => Field(r, "PatientId")));
            Assert.Equal("12-11-2026 10:00:00 AM", Field(rows[0], "WriteDate"));
        }

        [AvaloniaTheory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProfileShowsTheLatestMachineAndHistoryNewestFirst(bool dProfile)
        {
            string id = "LAT-" + Guid.NewGuid().ToString("N");
            int pid = ImportTests.AddPatient(id);
            Import(pid, "11-11-2026 09:00:00 AM", "#PRN OLD");
            Import(pid, "05-12-2026 09:00:00 AM", "#PRN NEW");

            var profile = Open(dProfile, id);

            Assert.Equal("#PRN NEW", Machine(profile));
            // Dates are day-first, so 05-12 (5 December) comes before 11-11 (11 November). A plain
            // descending string sort would put "11-11" first, so this order needs the dates read
            // as dates.
            Assert.Equal(new object[] { "05-12-2026 09:00:00 AM", "11-11-2026 09:00:00 AM" }, Rows(profile).Select(r => Field(r, "WriteDate")));
        }

        [AvaloniaTheory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReloadedHistoryStartsAtTheFirstPage(bool dProfile)
        {
            string id = "PAG-" + Guid.NewGuid().ToString("N");
            int pid = ImportTests.AddPatient(id);
            for (int day = 1; day <= 5; day++)
            {
                // Five imports on days 1 to 5 of November, each with one day row, make five
                // history rows.
                Import(pid, $"{day:00}-11-2026 09:00:00 AM", "#PRN CALRORIX", days: 1);
            }
            var profile = Open(dProfile, id, pid);
            var d = profile as D_PatientProfileUC;
            var p = profile as PatientProfileUC;
            // This first NextPage moves to page 2 before the reload.
            if (d != null) d.NextPage(null, null); else p.NextPage(null, null);

            // Import Data reloads the details, and the history with them.
            if (d != null) d.ReadPatientDetails(pid); else p.ReadPatientDetails(pid);
            // If the reload reset to page 1, this NextPage lands on page 2 again. Five rows with
            // one on page 2 means four on the first page. The two profiles write the page label in
            // different forms.
            if (d != null) d.NextPage(null, null); else p.NextPage(null, null);

            Assert.Equal(dProfile ? "Page 2/2" : "Page 2 of 2", (d?.pageNumberLBL ?? p.pageNumberLBL).Content);
            Assert.Single(Rows(profile));
        }

        [AvaloniaTheory]
        [InlineData(true)]
        [InlineData(false)]
        public void HistoryAndReviewReadDayFirstDatesUnderAMonthFirstCulture(bool dProfile)
        {
            int pid = ImportTests.AddPatient("REV-" + Guid.NewGuid().ToString("N"));
            Import(pid, "20-11-2026 09:00:00 AM", "#PRN CALRORIX", days: 1);
            var window = new D_MasterWindow();
            window.Show();
            // The button's Tag carries the range "15-01-2024 - 16-01-2024", which the review
            // handler reads.
            var button = new Button { Tag = "#PRN CALRORIX Therapy : 15-01-2024 - 16-01-2024" };
            window.panel1.Children.Add(button);
            var culture = CultureInfo.CurrentCulture;
            // Under en-US, "20-11-2026" has no month 20, so the profile must read it day-first to
            // list the row.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            UserControl profile;
            try
            {
                profile = Open(dProfile, null, pid);
                window.panel1.Children.Add(profile);
                if (profile is D_PatientProfileUC d) d.ReviewPicBtn_Click(button, null); else ((PatientProfileUC)profile).ReviewPicBtn_Click(button, null);
            }
            finally
            {
                // The culture is restored even if opening the profile throws, so later tests run
                // under the original culture.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Single(Rows(profile));
            var review = (profile as D_PatientProfileUC)?.userControl ?? ((PatientProfileUC)profile).userControl;
            // The review pickers must get 15 and 16 January 2024, not month-first readings of
            // those strings.
            Assert.Equal((new DateTime(2024, 1, 15), new DateTime(2024, 1, 16)), (review.StartDatepicker.SelectedDate, review.EndDatepicker.SelectedDate));
            window.Close();
        }
    }
}
