/*
 * Seeds a patient with one import, its settings, identification and two day rows, then opens that
 * patient's report through the profile's Report button inside a shown D_MasterWindow. The tests
 * check the report's figures, its last visit and the PDF that Generate PDF writes. Every test
 * calls AddSampleCardPatient first, which resets the static GlobalUnit units to 0. The PDF tests
 * delete PatientReport.pdf, put a do-nothing xdg-open first on PATH and click Generate PDF. They
 * then read the file back with PdfSharp and, in two tests, with pdftotext.
 */
using System;
using System.Diagnostics;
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
    public class ReportTests
    {
        /// <summary>
        /// The rows the import makes for the sample card: one import, its settings and
        /// identification stamped with the import time, and the two STR day rows.
        /// </summary>
        private static Patient AddSampleCardPatient(string code)
        {
            // GlobalUnit is reached statically, so both units are put back to 0 here; a test that
            // left them at 1 would otherwise change the captions and figures this patient's report
            // shows.
            GlobalUnit.SetPunit(0);
            GlobalUnit.SetLunit(0);
            // Twelve-hour clock with an AM/PM designator, in the same day-first pattern as the
            // stored day rows; this one stamp is shared by the import row and the settings and
            // identification rows.
            string now = DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt");
            using var db = new DataContext();
            var patient = new Patient { FirstName = "Rita", LastName = "Report", PatientId = code, Gender = "Female", Dob = "02-03-1970" };
            db.Patients.Add(patient);
            // Saved before the import is built so that patient.Id has been assigned by the
            // database; the import, settings and identification rows all point to it.
            db.SaveChanges();
            var import = new NewImportcsvs.ImportTab { ImportDate = now, PatientId = patient.Id };
            db.ImportTable.Add(import);
            // Saved again so that import.ImportId exists before the settings, identification and
            // day rows reference it.
            db.SaveChanges();
            // Mode 1 is the value the first test expects to read as APAP, with minimum and maximum
            // pressure 4 and 20.
            db.SettingsTable.Add(new SettingsTable { ImportId = import.ImportId, Mode = 1, MinPressure = 4.0f, MaxPressure = 20.0f, MaxRamp = 45, StartPressure = 4.0f, RampTime = 15, SmartStart = 1, TubeDiameter = 1, EPR = 2, Humidity = 3, Preheat = 1, EZStart = 0, SenseAwake = 1, MaskType = 2, WriteDate = now, PatientId = patient.Id, WriteType = "Import" });
            db.IdentificationTable.Add(new IdentificationTable { ImportId = import.ImportId, SerialNo = "#SRN CX123456", PartName = "#PRN CALRORIX", PcbNo = "#PCN PCB00042", ModelNo = "#MDN MDL00001", WriteDate = now, PatientId = patient.Id });
            // The two days differ in pressure (10.2 and 10.6) and leak (12 and 10), which gives
            // the expected pressure maximum 10.6 and midpoint 10.4, and leak maximum 12 and
            // midpoint 11. Both days carry 480 in TotalDuration and AvgUsed.
            db.STRDaySumTable.Add(new SDCSVsRead.STR { DateTimeMarked = "15-01-2024 10:00:00 PM", Pressure = 10.2f, Flow = 25.0f, LeakRate = 12.0f, AHI = 2.5f, AI = 1.0f, HI = 1.5f, OAI = 0.8f, CAI = 0.2f, RERA = 0.1f, SNI = 0.3f, ODI = 1.2f, SPO = 96.0f, Humidity = 3.0f, PulseRate = 62, TotalDuration = 480.0f, SleepDuration = 470.0f, AvgUsed = 480.0f, ImportId = import.ImportId, RespRate = 14 });
            db.STRDaySumTable.Add(new SDCSVsRead.STR { DateTimeMarked = "16-01-2024 09:30:00 PM", Pressure = 10.6f, Flow = 24.0f, LeakRate = 10.0f, AHI = 1.8f, AI = 0.6f, HI = 1.2f, OAI = 0.4f, CAI = 0.2f, RERA = 0.0f, SNI = 0.2f, ODI = 0.9f, SPO = 97.0f, Humidity = 3.0f, PulseRate = 60, TotalDuration = 480.0f, SleepDuration = 450.0f, AvgUsed = 480.0f, ImportId = import.ImportId, RespRate = 15 });
            // The doctor table is shared by every test on this database, so a row is added only
            // when none exists; the history-row test reads the first doctor's name back from page
            // 1 of the PDF.
            if (!db.Doctor.Any())
            {
                db.Doctor.Add(new Doctor { Name = "Dr. Test", Specialisation = "Sleep", PhoneNo = "12345", Qualification = "MD" });
            }
            db.SaveChanges();
            return patient;
        }

        /// <summary>Opens the patient's profile in the main window and presses its Report button.</summary>
        private static PatientReportUC OpenReport(D_MasterWindow window, Patient patient)
        {
            var profile = new D_PatientProfileUC();
            // The profile holds this patient before it enters the window, so the Report button
            // later acts on it.
            profile.ReadPatientDetails(patient.Id);
            // Clearing panel1 first leaves the new report as the only PatientReportUC there, which
            // the Single at the end requires.
            window.panel1.Children.Clear();
            window.panel1.Children.Add(profile);
            // Lays out the profile so its button is part of a measured tree before the click is
            // raised.
            window.UpdateLayout();
            profile.PatientReportBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Runs the dispatcher's queued jobs so any work the click posted has finished before
            // panel1 is searched.
            Dispatcher.UIThread.RunJobs();
            // Single throws unless the click put exactly one PatientReportUC into panel1.
            return window.panel1.Children.OfType<PatientReportUC>().Single();
        }

        /// <summary>The program opens the PDF with the desktop's opener (xdg-open); a silent one stands in.</summary>
        private static void SilentOpener()
        {
            // A shell script holding only its interpreter line, so running it returns at once and
            // opens nothing.
            File.WriteAllText("xdg-open", "#!/bin/sh\n");
            // Marks the script executable for its owner; File.SetUnixFileMode is not supported on
            // Windows, so these PDF tests need a Unix host.
            File.SetUnixFileMode("xdg-open", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // Prepends the working directory with the Unix ':' separator, so this script is found
            // ahead of any installed xdg-open; the changed PATH lasts for the rest of the test
            // process.
            Environment.SetEnvironmentVariable("PATH", Directory.GetCurrentDirectory() + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        [AvaloniaFact]
        public void ReportShowsTheSampleCardFigures()
        {
            var patient = AddSampleCardPatient("REP-FIG");
            var window = new D_MasterWindow();
            window.Show();
            var report = OpenReport(window, patient);

            Assert.Equal("Rita Report", report.FullnameLBL.Content);
            Assert.Equal("APAP", report.ModeLBL.Content);
            // The minimum and maximum pressure labels hold the float itself rather than text, so
            // the expected values are floats too.
            Assert.Equal(4.0f, report.MinPressLBL.Content);
            Assert.Equal(20.0f, report.MaxPressLBL.Content);
            // Both days count: 2 days used, with UsedGEfourLBL counting both days and
            // UsedLTfourLBL none.
            Assert.Equal("2", report.DaysUsedLBL.Content);
            // 8.0 equals 480 / 60, the value both days carry; the expected text keeps two spaces
            // before Hrs.
            Assert.Equal("8.0  Hrs", report.AvgDailyLBL.Content);
            Assert.Equal("2", report.UsedGEfourLBL.Content);
            Assert.Equal("0", report.UsedLTfourLBL.Content);
            // 4.3 is the sum of the two days' AHI, 2.5 + 1.8, not their mean of 2.15.
            Assert.Equal("4.3", report.AHITxtbox.Content);
            Assert.Equal("10.6", report.PressureMaxTxt.Content);
            // 10.4 is the midpoint of 10.2 and 10.6; likewise for leak below, 11 is the midpoint
            // of 12 and 10.
            Assert.Equal("10.4", report.PressMedianTxt.Content);
            Assert.Equal("12", report.LeakMaxTxt.Content);
            Assert.Equal("11", report.LeakMedianTxt.Content);
            // Charts 1 and 6 are both expected to be 250 units tall.
            Assert.Equal(250, report.AvaPlot1.Height);
            Assert.Equal(250, report.AvaPlot6.Height);
            window.Close();
        }

        /// <summary>A patient imported twice: the report's last visit is the later import's date.</summary>
        [AvaloniaFact]
        public void ReportLastVisitIsTheLatestImport()
        {
            var patient = AddSampleCardPatient("REP-VISIT");
            using (var db = new DataContext())
            {
                // A text sort of dd-MM-yyyy would put 01-01-2099 before most current dates, so the
                // label below matches only if the imports are ordered by their parsed dates. This
                // import has no settings or days of its own.
                db.ImportTable.Add(new NewImportcsvs.ImportTab { ImportDate = "01-01-2099 10:00:00 AM", PatientId = patient.Id });
                db.SaveChanges();
            }
            var window = new D_MasterWindow();
            window.Show();
            var report = OpenReport(window, patient);

            // Only the date part of the import stamp is shown, without its time.
            Assert.Equal("01-01-2099", report.VisitLBL.Content);
            window.Close();
        }

        [AvaloniaFact]
        public void GeneratePdfWritesThreePages()
        {
            var patient = AddSampleCardPatient("REP-PDF");
            var window = new D_MasterWindow();
            window.Show();
            var report = OpenReport(window, patient);
            // Removes any earlier test's file so the read below sees only what this click writes;
            // File.Delete does nothing when the file is absent.
            File.Delete("PatientReport.pdf");
            SilentOpener();

            // Single throws unless exactly one button in the report's logical tree has the text
            // Generate PDF.
            var generate = report.GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string == "Generate PDF");
            // No dispatcher jobs are run after the click, so the PDF must be complete by the time
            // RaiseEvent returns.
            generate.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            // Import mode opens the file read-only for its pages, which is enough to count them.
            using var pdf = PdfSharp.Pdf.IO.PdfReader.Open("PatientReport.pdf", PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
            Assert.Equal(3, pdf.PageCount);
            // The click also leaves chart6.png in the working directory.
            Assert.True(File.Exists("chart6.png"));
            window.Close();
        }

        /// <summary>
        /// A stored mode with no name shows no mode, and the PDF is still written. With the hPa and
        /// L/sec units the PDF's captions name those units, as the screen does.
        /// </summary>
        [AvaloniaFact]
        public void GeneratePdfWithAModeOfNoNameNamesTheChosenUnits()
        {
            var patient = AddSampleCardPatient("REP-MODE");
            using (var db = new DataContext())
            {
                // Single holds because the sample card has one settings row; Mode 2 is the stored
                // value the report shows as no mode at all.
                db.SettingsTable.Single(s => s.PatientId == patient.Id).Mode = 2;
                db.SaveChanges();
            }
            // The units are set before the report opens, so both the screen and the PDF are built
            // with unit 1.
            GlobalUnit.SetPunit(1);
            GlobalUnit.SetLunit(1);
            try
            {
                var window = new D_MasterWindow();
                window.Show();
                var report = OpenReport(window, patient);
                File.Delete("PatientReport.pdf");
                SilentOpener();

                Dialogs.Click(Dialogs.Find(report, "Generate PDF"));

                // The content is null rather than an empty string for this mode.
                Assert.Null(report.ModeLBL.Content);
                using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open("PatientReport.pdf", PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                    Assert.Equal(3, pdf.PageCount);
                Assert.Equal("(hPa)", report.presslab.Text);
                // pdftotext writes the text of pages 1 and 2 ('-l 2') to standard output ('-' as
                // the output file).
                var text = Process.Start(new ProcessStartInfo("pdftotext", "-l 2 PatientReport.pdf -") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
                Assert.Contains("Leak (L/sec)", text);
                Assert.Contains("Pressure(hPa)", text);
                // Removing the Pressure(hPa) caption and still finding (hPa) shows that a second
                // caption on those pages also names hPa.
                Assert.Contains("(hPa)", text.Replace("Pressure(hPa)", ""));
                // Neither of the other unit names, L/min and cmH2O, may appear on the two pages.
                Assert.DoesNotContain("L/min", text);
                Assert.DoesNotContain("cmH2O", text);
                window.Close();
            }
            finally
            {
                // Runs even when an assertion fails, so the static units do not carry unit 1 into
                // later tests.
                GlobalUnit.SetPunit(0);
                GlobalUnit.SetLunit(0);
            }
        }

        /// <summary>
        /// A history row's Report opens the report for that import: its settings and its days. Its
        /// Generate PDF writes three A4 pages, and page 1 shows the doctor within the page.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(true)]
        [InlineData(false)]
        public void HistoryRowReportShowsThatImportAndItsPdf(bool dProfile)
        {
            var patient = AddSampleCardPatient("REP-ROW");
            using var db = new DataContext();
            // Single holds because the sample card has only one import so far; its date is how the
            // history row's Report button is picked below.
            string importDate = db.ImportTable.Single(i => i.PatientId == patient.Id).ImportDate;
            // AddSampleCardPatient adds a doctor whenever the table is empty, so First always
            // finds one.
            string doctor = db.Doctor.First().Name;
            // A later import of another day: the older row's report still shows its own import.
            var later = new NewImportcsvs.ImportTab { ImportDate = "01-01-2099 10:00:00 AM", PatientId = patient.Id };
            db.ImportTable.Add(later);
            db.SaveChanges();
            // One day in the later import, dated 20-01-2024 with AvgUsed 60. The older row's
            // report must leave it out, which the day count of 2 and the end date of 16 January
            // check.
            db.STRDaySumTable.Add(new SDCSVsRead.STR { DateTimeMarked = "20-01-2024 10:00:00 PM", ImportId = later.ImportId, AvgUsed = 60 });
            db.SaveChanges();
            var window = new D_MasterWindow();
            window.Show();
            // Both profile types are run; each as-cast yields null unless the profile is of that
            // type, and the ?. call is then skipped.
            UserControl profile = dProfile ? new D_PatientProfileUC() : new PatientProfileUC();
            (profile as D_PatientProfileUC)?.ReadPatientDetails(patient.Id);
            (profile as PatientProfileUC)?.ReadPatientDetails(patient.Id);
            window.panel1.Children.Add(profile);
            Dialogs.Pump();

            // The row is chosen by the first import's date, so the report must be for that import
            // and not for the later one.
            Dialogs.Click(Dialogs.Find(window, "Report", importDate));
            var report = window.panel1.Children.OfType<PatientReportUC>().Single();
            Assert.Equal("APAP", report.ModeLBL.Content);
            Assert.Equal(20.0f, report.MaxPressLBL.Content);
            Assert.Equal("2", report.DaysUsedLBL.Content);
            // sdate and edate are static on PatientReportUC and hold the first and last day of the
            // chosen import: 15-01-2024 10 PM and 16-01-2024 9:30 PM.
            Assert.Equal(new DateTime(2024, 1, 15, 22, 0, 0), PatientReportUC.sdate);
            Assert.Equal(new DateTime(2024, 1, 16, 21, 30, 0), PatientReportUC.edate);
            Assert.Equal("10.4", report.PressMedianTxt.Content);
            Assert.Equal("11", report.LeakMedianTxt.Content);

            File.Delete("PatientReport.pdf");
            SilentOpener();
            Dialogs.Click(Dialogs.Find(report, "Generate PDF"));
            using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open("PatientReport.pdf", PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                Assert.Equal(3, pdf.PageCount);
                // 595 × 842 points is the A4 page size; the int casts drop any fraction before the
                // sizes are compared.
                Assert.All(pdf.Pages.Cast<PdfSharp.Pdf.PdfPage>(), p => Assert.Equal((595, 842), ((int)p.Width.Point, (int)p.Height.Point)));
            }
            // pdftotext leaves out text drawn outside the page.
            var text = Process.Start(new ProcessStartInfo("pdftotext", "-f 1 -l 1 PatientReport.pdf -") { RedirectStandardOutput = true });
            // The extraction covers page 1 alone ('-f 1 -l 1'), so the doctor's name must be drawn
            // there.
            Assert.Contains(doctor, text.StandardOutput.ReadToEnd());
            window.Close();
        }
    }
}
