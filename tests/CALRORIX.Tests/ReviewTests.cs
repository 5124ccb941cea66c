/*
 * Drives the Review screen and reads back what it shows. Most tests seed a patient with SampleCard
 * and open ReviewMasterUC through the profile's Review button. They then pick dates or a period
 * and switch between the statistics, summary and trend pages. Statistics are read as text from
 * named TextBoxes. Charts are read through reflection on ScottPlot's private fields, which gives
 * each plottable's values and the x-axis manual labels. GlobalUnit and CultureInfo.CurrentCulture
 * are shared beyond one test, so the tests that change them set them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ScottPlot.Avalonia;
using Xunit;

namespace CALRORIX.Tests
{
    public class ReviewTests
    {
        /// <summary>A patient with the sample card's two days, stored as the import stores them (the first one daysAgo or at first if given).</summary>
        private static int SampleCard(string name, int daysAgo = -1, DateTime? first = null)
        {
            // Reset because the units are static, and an earlier test may have left them at 1.
            GlobalUnit.SetPunit(0);
            GlobalUnit.SetLunit(0);
            // The first day is taken from first if it is given, else 22:00 on the day daysAgo days
            // before today, else 15-01-2024 22:00; for example, daysAgo 3 run on the 10th gives
            // the 7th at 22:00. The second day is always 16-01-2024 21:30.
            DateTime d1 = first ?? (daysAgo < 0 ? new DateTime(2024, 1, 15, 22, 0, 0) : DateTime.Today.AddDays(-daysAgo).AddHours(22));
            DateTime d2 = new DateTime(2024, 1, 16, 21, 30, 0);
            using var db = new DataContext();
            // PatientId, the shown code, is the name, while the method returns the database key.
            var patient = new Patient { FirstName = name, LastName = "Review", PatientId = name, PatientImage = "BELBENEX/uppicture.jpg" };
            db.Patients.Add(patient);
            db.SaveChanges();
            var import = new NewImportcsvs.ImportTab { ImportDate = DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt"), PatientId = patient.Id };
            db.ImportTable.Add(import);
            db.SaveChanges();
            int id = import.ImportId;
            // The 18 values per day are, in order, Pressure, Flow, LeakRate, AHI, AI, HI, OAI,
            // CAI, RERA, SNI, ODI, SPO, Humidity, PulseRate, TotalDuration, SleepDuration, AvgUsed
            // and RespRate, as the initializer maps f[0] to f[17].
            foreach (var (t, v) in new[] { (d1, "10.2,25.0,12.0,2.5,1.0,1.5,0.8,0.2,0.1,0.3,1.2,96.0,3.0,62,480.0,470.0,480.0,14"),
                                           (d2, "10.6,24.0,10.0,1.8,0.6,1.2,0.4,0.2,0.0,0.2,0.9,97.0,3.0,60,480.0,450.0,480.0,15") })
            {
                // Parsed with the invariant culture so the '.' decimals read the same under any
                // current culture, including the en-US switch in a later test.
                float[] f = v.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                // The day row and both of its waveform rows carry this same day-first, 12-hour
                // stamp.
                string mark = t.ToString("dd-MM-yyyy hh:mm:ss tt");
                db.STRDaySumTable.Add(new SDCSVsRead.STR
                {
                    DateTimeMarked = mark, Pressure = f[0], Flow = f[1], LeakRate = f[2], AHI = f[3], AI = f[4], HI = f[5],
                    OAI = f[6], CAI = f[7], RERA = f[8], SNI = f[9], ODI = f[10], SPO = f[11], Humidity = f[12],
                    PulseRate = (int)f[13], TotalDuration = f[14], SleepDuration = f[15], AvgUsed = f[16], ImportId = id, RespRate = (int)f[17],
                });
                // Two waveform rows per day, with RespEvent 0 and 1, each holding three
                // semicolon-separated samples; the trend test expects the first two charts to join
                // them into six points.
                db.BRPTable.Add(new SDCSVsRead.BRP { FlowRate = "20.1;22.4;18.9", HighResMaskp = "10.0;10.2;10.1", RespEvent = 0, DateTimeMarked = mark, ImportId = id });
                db.BRPTable.Add(new SDCSVsRead.BRP { FlowRate = "19.8;21.7;17.5", HighResMaskp = "10.1;10.3;10.2", RespEvent = 1, DateTimeMarked = mark, ImportId = id });
            }
            // A single save for all of the day and waveform rows; the import's key was already
            // fixed by the earlier save.
            db.SaveChanges();
            return patient.Id;
        }

        /// <summary>Opens Review from the patient profile's Review button, as the user does.</summary>
        private static ReviewMasterUC OpenReview(int pid)
        {
            var window = new D_MasterWindow();
            window.Show();
            // pId is set directly rather than through ReadPatientDetails.
            var profile = new D_PatientProfileUC { pId = pid };
            window.panel1.Children.Add(profile);
            window.UpdateLayout();
            // The click is expected to put exactly one ReviewMasterUC into panel1, which Single
            // checks.
            profile.ReviewMasterBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            return window.panel1.Children.OfType<ReviewMasterUC>().Single();
        }

        /// <summary>The picker raises its change from a dispatcher job.</summary>
        private static void Pick(CalendarDatePicker picker, DateTime date)
        {
            picker.SelectedDate = date;
            // RunJobs drains that job, so the shown page has been refreshed by the time Pick
            // returns.
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// panelreview must hold exactly one page; the cast through object lets any T be asked for
        /// and fails with InvalidCastException if another page is shown.
        /// </summary>
        private static T Shown<T>(ReviewMasterUC review) => (T)(object)review.panelreview.Children.Single();

        /// <summary>
        /// FindControl looks the box up in the page's name scope; the result is the text exactly as
        /// the page formatted it.
        /// </summary>
        private static string Box(ReviewStatisticsUC page, string name) => page.FindControl<TextBox>(name).Text;

        /// <summary>
        /// Reads a private instance field by name; a missing field makes GetField return null and
        /// the GetValue call throw.
        /// </summary>
        private static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>What a chart draws now: per plottable its values, and the x labels.</summary>
        private static (List<double[]> Values, string[] Labels) Drawn(AvaPlot plot)
        {
            // The plot's private plottables list yields one array per plottable, in the order they
            // were added. A BarPlot keeps its values behind a Func<double[]>, which is invoked
            // here; other plottables are read from their ys array.
            var values = ((System.Collections.IEnumerable)Field(plot.Plot, "plottables")).Cast<object>()
                .Select(p => p is ScottPlot.Plottable.BarPlot ? ((Func<double[]>)Field(p, "values"))() : (double[])Field(p, "ys")).ToList();
            // ManualLabels are the x tick labels the page set by hand.
            return (values, (string[])Field(plot.Plot.XAxis, "ManualLabels"));
        }

        [AvaloniaFact]
        public void StatisticsShowTheChosenDaysOnThePageShown()
        {
            var review = OpenReview(SampleCard("StatA"));
            var page = Shown<ReviewStatisticsUC>(review);
            Pick(review.StartDatepicker, new DateTime(2024, 1, 15));
            Pick(review.EndDatepicker, new DateTime(2024, 1, 16));
            // The same page instance is kept: picking dates refreshes it rather than replacing it.
            Assert.Same(page, Shown<ReviewStatisticsUC>(review));
            // The median fields show the middle of the two days: (10.2 + 10.6) / 2 and (12 + 10) / 2.
            Assert.Equal(new[] { "2", "8.0  Hrs", "2", "8.0  Hrs", "4.3", "2.7", "1.6", "10.6", ((10.2f + 10.6f) / 2).ToString(), "10.2", "12", "11", "12", "60", "61", "62", "14", "14", "15" },
                new[] { "DaysSelectedTxt", "AvgDailyTxt", "DayCountGTfourTxt", "ShortusedPerdayTxt", "AHITxtbox", "HITxtbox", "AITxtBox", "PressureMaxTxt", "PressMedianTxt", "ComfortPressTxt",
                        "LeakMaxTxt", "LeakMedianTxt", "ComfortLeakTxt", "PulseMinimumTxt", "AvgPulseTxt", "PulseMaxTxt", "RespMinimumTxt", "AvgRespTxt", "RespMaxTxt" }.Select(n => Box(page, n)));

            // Back from another page, in hPa and L/sec: the page shown gets the dates.
            review.SummaryBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The units change after leaving statistics, so the statistics page built again below
            // uses unit 1.
            GlobalUnit.SetPunit(1);
            GlobalUnit.SetLunit(1);
            review.StatisticsBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // An end of 15-01 leaves only the first day in range.
            Pick(review.EndDatepicker, new DateTime(2024, 1, 15));
            page = Shown<ReviewStatisticsUC>(review);
            // Reset before the checks, because the page already holds its text.
            GlobalUnit.SetPunit(0);
            GlobalUnit.SetLunit(0);
            // Pressure 10.2 × 0.98 and leak 12 / 60 = 0.2 are computed in float so their strings
            // match the page's; the other fields are 15-01's values alone.
            Assert.Equal(new[] { "1", "2.5", (10.2f * 0.98f).ToString(), (12f / 60).ToString(), "62", "14" },
                new[] { "DaysSelectedTxt", "AHITxtbox", "PressureMaxTxt", "LeakMaxTxt", "PulseMaxTxt", "RespMaxTxt" }.Select(n => Box(page, n)));
            Assert.Equal("Pressure (hPa) :", page.FindControl<Label>("PressureLBL").Content);
            Assert.Equal("Leak (L/sec) :", page.FindControl<Label>("LeakLBL").Content);
        }

        [AvaloniaFact]
        public void StatisticsOfEachPatientInTurn()
        {
            // The later patient has one day; the page then fetches the earlier patient's two days.
            int earlier = SampleCard("FetchB"), later = SampleCard("FetchA");
            using (var db = new DataContext())
            {
                int id = db.ImportTable.Single(i => i.PatientId == later).ImportId;
                // First with no ordering removes one of the later patient's two days, leaving it
                // with one.
                db.STRDaySumTable.Remove(db.STRDaySumTable.First(s => s.ImportId == id));
                db.SaveChanges();
            }
            // A bare page outside any window, fetched by patient key each time.
            var page = new ReviewStatisticsUC();
            page.defaultfetch(later);
            Assert.Equal("1", Box(page, "DaysSelectedTxt"));
            page.defaultfetch(earlier);
            // The second fetch must replace the first patient's figures rather than keep them.
            Assert.Equal("2", Box(page, "DaysSelectedTxt"));
        }

        [AvaloniaFact]
        public void DatesPickedRefreshThePageShown()
        {
            // A date picked while the period is on "7 day" puts it back on Custom and keeps the trend page and the date.
            var review = OpenReview(SampleCard("PickA"));
            review.PeriodCombo.SelectedItem = "7 day";
            review.TrendChartBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Pick(review.StartDatepicker, new DateTime(2024, 1, 15));
            // The trend pulse chart shows just the picked day, 15-01, with its pulse of 62.
            Assert.Equal(new[] { 62.0 }, Drawn(Shown<ReviewTrendCharts>(review).AvaPlot5).Values.Single());
            Assert.Equal("Custom", review.PeriodCombo.SelectedItem);
            Assert.Equal(new DateTime(2024, 1, 15), review.StartDatepicker.SelectedDate);

            // The summary with a start date and no end date draws every day.
            review = OpenReview(SampleCard("PickB"));
            review.SummaryBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Pick(review.StartDatepicker, new DateTime(2024, 1, 15));
            // Both days' pulses, 62 and 60: the missing end date does not cut off 16-01.
            Assert.Equal(new[] { 62.0, 60 }, Drawn(Shown<ReviewSummaryUC>(review).AvaPlot6).Values.Single());

            // The other profile's Review of a history row shows that row's days on the statistics page.
            var window = new D_MasterWindow();
            window.Show();
            // This is PatientProfileUC, not D_PatientProfileUC, with its key set directly.
            var profile = new PatientProfileUC { pId = SampleCard("PickC") };
            // A row button whose Tag holds the range 16-01-2024 to 16-01-2024, a single day.
            var row = new Button { Tag = "16-01-2024 - 16-01-2024" };
            window.panel1.Children.Add(profile);
            window.panel1.Children.Add(row);
            window.UpdateLayout();
            // ReviewPicBtn_Click is public, so the test attaches it to its own row button.
            row.Click += profile.ReviewPicBtn_Click;
            row.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
            // The profile keeps the review it opened in userControl, and that review's statistics
            // page is the one shown.
            var page = Shown<ReviewStatisticsUC>(profile.userControl);
            // One day, with 16-01's AHI of 1.8.
            Assert.Equal(new[] { "1", "1.8" }, new[] { Box(page, "DaysSelectedTxt"), Box(page, "AHITxtbox") });
        }

        [AvaloniaFact]
        public void SummaryDrawsOneBarPerDayInTheChosenUnits()
        {
            var review = OpenReview(SampleCard("SumA"));
            // The units are set only around the click; the charts are drawn during it and keep
            // their unit-1 values after the reset.
            GlobalUnit.SetPunit(1);
            GlobalUnit.SetLunit(1);
            review.SummaryBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            GlobalUnit.SetPunit(0);
            GlobalUnit.SetLunit(0);
            var summary = Shown<ReviewSummaryUC>(review);
            var charts = new[] { summary.AvaPlot1, summary.AvaPlot2, summary.AvaPlot3, summary.AvaPlot4, summary.AvaPlot5, summary.AvaPlot6 }.Select(Drawn).ToList();
            // Every chart labels the two days month-first, as MM/dd.
            Assert.All(charts, c => Assert.Equal(new[] { "01/15", "01/16" }, c.Labels));
            // In chart order: AHI 2.5 and 1.8; pressure 10.2 × 0.98 = 9.996 and 10.6 × 0.98 =
            // 10.388; 480 twice; leak 12 / 60 = 0.2 and 10 / 60 ≈ 0.167; 470 and 450; pulse 62 and
            // 60. Rounding to three places absorbs inexact float-to-double values.
            Assert.Equal(new[] { new[] { 2.5, 1.8 }, new[] { 9.996, 10.388 }, new[] { 480.0, 480 }, new[] { 0.2, 0.167 }, new[] { 470.0, 450 }, new[] { 62.0, 60 } },
                charts.Select(c => c.Values.Single().Select(v => Math.Round(v, 3)).ToArray()));
            // The summary's pressure caption is matched exactly as written, in lower case.
            Assert.Equal("(hpa)", summary.pressnam.Text);
            Assert.Equal("(L/sec)", summary.leaktxt.Text);
        }

        [AvaloniaFact]
        public void SummaryAddsOnlyTheChosenDays()
        {
            // The import also holds 15-01-2023, which shares its day label with 15-01-2024.
            int pid = SampleCard("SumB");
            using (var db = new DataContext())
            {
                int id = db.ImportTable.Single(i => i.PatientId == pid).ImportId;
                // Pressure 5, leak 7 and duration 100 would change the 01/15 bars if this row were
                // taken in by its label.
                db.STRDaySumTable.Add(new SDCSVsRead.STR { DateTimeMarked = "15-01-2023 10:00:00 PM", Pressure = 5, LeakRate = 7, TotalDuration = 100, ImportId = id });
                db.SaveChanges();
            }
            var review = OpenReview(pid);
            review.SummaryBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Pick(review.StartDatepicker, new DateTime(2024, 1, 15));
            Pick(review.EndDatepicker, new DateTime(2024, 1, 16));
            var summary = Shown<ReviewSummaryUC>(review);
            // Charts 2 to 4 hold pressure, duration and leak, one bar for each 2024 day.
            Assert.Equal(new[] { new[] { 10.2, 10.6 }, new[] { 480.0, 480 }, new[] { 12.0, 10 } },
                new[] { summary.AvaPlot2, summary.AvaPlot3, summary.AvaPlot4 }.Select(p => Drawn(p).Values.Single().Select(v => Math.Round(v, 3)).ToArray()));
        }

        [AvaloniaFact]
        public void TrendDrawsTheChosenDay()
        {
            var review = OpenReview(SampleCard("TrendA"));
            review.TrendChartBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Picking only a start shows that one day.
            Pick(review.StartDatepicker, new DateTime(2024, 1, 15));
            var trend = Shown<ReviewTrendCharts>(review);
            var charts = new[] { trend.AvaPlot1, trend.AvaPlot2, trend.AvaPlot3, trend.AvaPlot4, trend.AvaPlot5 }.Select(Drawn).ToList();
            // Chart 1 joins the HighResMaskp samples of both of the day's waveform rows in row
            // order: 10.0, 10.2, 10.1, then 10.1, 10.3, 10.2. Chart 2 does the same with FlowRate.
            Assert.Equal(new[] { 10.0, 10.2, 10.1, 10.1, 10.3, 10.2 }, charts[0].Values.Single());
            Assert.Equal(new[] { 20.1, 22.4, 18.9, 19.8, 21.7, 17.5 }, charts[1].Values.Single());
            // Every sample is labelled with its row's time, on a 24-hour clock with a trailing
            // space.
            Assert.Equal(Enumerable.Repeat("22:00 ", 6), charts[0].Labels);
            // Chart 3 has one point, the day's LeakRate of 12.
            Assert.Equal(new[] { 12.0 }, charts[2].Values.Single());
            Assert.Equal(new[] { "22:00 " }, charts[2].Labels);
            Assert.Equal(new[] { 2.5 }, charts[3].Values.Single().Select(v => Math.Round(v, 3)));
            // Chart 4 labels its point in the 12-hour form instead.
            Assert.Equal(new[] { "10:00 PM" }, charts[3].Labels);
            // Chart 5 holds the day's pulse of 62.
            Assert.Equal(new[] { 62.0 }, charts[4].Values.Single());
        }

        [AvaloniaFact]
        public void TrendShowsTheLatestDayAcrossAYearChange()
        {
            // No date picked: leak, AHI and pulse show the import's latest day, 16-01-2024, not 31-12-2023.
            var review = OpenReview(SampleCard("TrendB", first: new DateTime(2023, 12, 31, 22, 0, 0)));
            review.TrendChartBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var trend = Shown<ReviewTrendCharts>(review);
            // A text sort of the day-first stamps would rank 31-12-2023 above 16-01-2024; the
            // expected 10.0, 1.8 and 60 are the 16-01 values.
            Assert.Equal(new[] { 10.0, 1.8, 60 }, new[] { trend.AvaPlot3, trend.AvaPlot4, trend.AvaPlot5 }.Select(p => Math.Round(Drawn(p).Values.Single().Single(), 3)));
        }

        [AvaloniaFact]
        public void ChartsTakeTheLatestImportByItsDate()
        {
            // The sample import dated 31-12-2025, and a later one dated 02-01-2026 that holds 17-01-2024.
            int pid = SampleCard("LateA");
            using (var db = new DataContext())
            {
                // As text, '31-12-2025' sorts after '02-01-2026', so only ordering by parsed date
                // picks the later import.
                db.ImportTable.Single(i => i.PatientId == pid).ImportDate = "31-12-2025 10:00:00 AM";
                var later = new NewImportcsvs.ImportTab { ImportDate = "02-01-2026 10:00:00 AM", PatientId = pid };
                db.ImportTable.Add(later);
                db.SaveChanges();
                // The later import's only day, with AHI 3.5, plus one waveform row holding one
                // sample each.
                db.STRDaySumTable.Add(new SDCSVsRead.STR { DateTimeMarked = "17-01-2024 10:00:00 PM", AHI = 3.5f, ImportId = later.ImportId });
                db.BRPTable.Add(new SDCSVsRead.BRP { FlowRate = "30.0", HighResMaskp = "11.0", DateTimeMarked = "17-01-2024 10:00:00 PM", ImportId = later.ImportId });
                db.SaveChanges();
            }
            var review = OpenReview(pid);
            review.SummaryBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // The summary's AHI chart has just 3.5, so the earlier import's two days are left out.
            Assert.Equal(new[] { 3.5 }, Drawn(Shown<ReviewSummaryUC>(review).AvaPlot1).Values.Single());
            review.TrendChartBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var trend = Shown<ReviewTrendCharts>(review);
            // With no date picked, the trend's first two charts show the later import's single
            // samples.
            Assert.Equal(new[] { 11.0, 30.0 }, new[] { trend.AvaPlot1, trend.AvaPlot2 }.Select(p => Drawn(p).Values.Single().Single()));
        }

        [AvaloniaFact]
        public void ChartsReadTheStoredDatesUnderAMonthFirstCulture()
        {
            var review = OpenReview(SampleCard("CultA"));
            var culture = CultureInfo.CurrentCulture;
            // In this month-first culture, 15-01-2024 is not a valid date because it has no month
            // 15, so the stored stamps must be read in their own day-first form.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                review.TrendChartBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Pick(review.StartDatepicker, new DateTime(2024, 1, 15));
                var trend = Shown<ReviewTrendCharts>(review);
                var charts = new[] { trend.AvaPlot1, trend.AvaPlot2, trend.AvaPlot3, trend.AvaPlot4, trend.AvaPlot5 }.Select(Drawn).ToList();
                Assert.Equal(Enumerable.Repeat("22:00 ", 6), charts[0].Labels);
                Assert.Equal(Enumerable.Repeat("22:00 ", 6), charts[1].Labels);
                // Charts 3 to 5 each have one point: leak 12, AHI 2.5 and pulse 62.
                Assert.Equal(new[] { 12.0, 2.5, 62 }, charts.Skip(2).Select(c => Math.Round(c.Values.Single().Single(), 3)));

                review.SummaryBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                var summary = Shown<ReviewSummaryUC>(review);
                Assert.Equal(new[] { 62.0, 60 }, Drawn(summary.AvaPlot6).Values.Single());
            }
            finally
            {
                // Restored in finally, since CurrentCulture would otherwise carry into later tests
                // on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [AvaloniaFact]
        public void DateRules()
        {
            var opened = new List<string>();
            // Records the text of every MessageBox that opens; the pattern match ignores other
            // windows.
            EventHandler<RoutedEventArgs> onOpen = (s, e) => { if (s is MessageBox m) opened.Add(m.FindControl<TextBlock>("Text").Text); };
            // The class handler sees every Window's opened event; disposing it at the end of the
            // test removes it.
            using var watch = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), onOpen);
            Dialogs.Start();
            var review = OpenReview(SampleCard("DateA"));
            var page = Shown<ReviewStatisticsUC>(review);
            Pick(review.StartDatepicker, new DateTime(2024, 1, 16));
            // An end three days after today is expected to be rejected with a message.
            Pick(review.EndDatepicker, DateTime.Today.AddDays(3));
            Dialogs.Pump();
            Assert.Contains("Dates entered are incorrect", opened);
            // The blank windows that own the message boxes are closed with them.
            Assert.Equal(2, Dialogs.Opened.Count(w => w.GetType() == typeof(Window)));
            Assert.DoesNotContain(Dialogs.Opened, w => w.GetType() == typeof(Window) && w.IsVisible);
            // The page keeps the two days it showed before the rejected pick.
            Assert.Equal("2", Box(page, "DaysSelectedTxt"));
            // A start after the end changes nothing.
            Pick(review.EndDatepicker, new DateTime(2024, 1, 15));
            Assert.Equal("2", Box(page, "DaysSelectedTxt"));

            // A period counts the days from its start up to today, on the page shown after a page switch.
            review = OpenReview(SampleCard("DateB", 3));
            review.SummaryBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            review.StatisticsBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // No RunJobs follows, so the period change must reach the shown page before the setter
            // returns.
            review.PeriodCombo.SelectedItem = "7 day";
            page = Shown<ReviewStatisticsUC>(review);
            // Only the first day, three days ago, lies within the last seven days, and 16-01-2024
            // does not, so one day is counted with AHI 2.5 and pulse 62.
            Assert.Equal(new[] { "1", "2.5", "62" }, new[] { Box(page, "DaysSelectedTxt"), Box(page, "AHITxtbox"), Box(page, "PulseMaxTxt") });
        }
    }
}
