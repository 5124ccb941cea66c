/*
 * Draws six bar charts that summarise one patient's stored day summaries over a date range. Each
 * chart goes into the AvaPlot with the matching number. Every CreateBarChart method opens its own
 * DataContext and treats the end date as inclusive by adding one day. It picks the newest import
 * of the patient that has a row in range, loads that import's rows, keeps those in range, labels
 * them by MM/dd and plots one value per label. CreateBarChart1 is the only method that fills
 * latestImportIds, and CreateBarChart3, CreateBarChart5 and CreateBarChart6 search only those ids,
 * so CreateBarChart1 must run first for them to find data. Errors inside the try blocks are
 * printed to the console.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using ScottPlot.Avalonia;
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CALRORIX
{
    /// <summary>
    /// A user control whose XAML supplies the plots AvaPlot1 to AvaPlot6 and the text blocks
    /// pressnam and leaktxt, which InitializeComponent binds to the fields at the end of the class.
    /// </summary>
    public class ReviewSummaryUC : UserControl
    {
        /// <summary>
        /// Static, so every instance shares one value. setpatid writes it, but each chart method
        /// has its own patientId parameter, which hides this field inside that method.
        /// </summary>
        public static int patientId;
        /// <summary>
        /// Static count of all rows of the import chosen by the latest CreateBarChart1 call,
        /// counted before the date filter. It is 0 when no import matched.
        /// </summary>
        public static int dateAhis;
        /// <summary>
        /// Each CreateBarChart1 call appends all import ids of its patient without clearing the
        /// list, so ids from earlier calls stay. The join's PatientId test keeps other patients'
        /// ids from matching, and only Contains reads the list, so order and duplicates do not
        /// change results.
        /// </summary>
        public List<int> latestImportIds = new List<int>(); // Store the latest import IDs
        /// <summary>
        /// Loads the XAML, which the chart methods need because they look up their plots by name.
        /// </summary>
        public ReviewSummaryUC()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Only stores the id in the static field; the chart methods below read their parameter
        /// instead.
        /// </summary>
        public void setpatid(int pid)
        {
            patientId = pid;
        }

        /// <summary>
        /// Adds the patient's import ids to latestImportIds, then draws one AHI bar per day label
        /// in AvaPlot1 and sets dateAhis.
        /// </summary>
        public void CreateBarChart1(int patientId, DateTime startDate, DateTime endDate)
        {
            // This block sits outside the try, so a database failure here reaches the caller
            // rather than the console.
            using (var dataContext = new DataContext())
            {
                // Retrieve all imports of the given patient, latest first
                var importList = dataContext.ImportTable
                    .Where(r => r.PatientId == patientId)
                    .OrderByDescending(r => r.ImportDate)
                    .ToList();
                Console.WriteLine(importList);
                if (importList != null)
                {
                    // Every import of the patient is added, so the ordering above does not limit
                    // which ids the later search can match.
                    foreach (var import in importList)
                    {
                        // Access the properties of each row as needed
                        latestImportIds.Add(import.ImportId);
                    }
                    Console.WriteLine(latestImportIds);
                }


            }
            // From here on, failures are caught and written to the console instead of reaching the
            // caller.
            try
            {
                using (var dataContext = new DataContext())
                {


                    // Adding a day turns the inclusive end date into an exclusive bound, so an
                    // endDate of 10 March at midnight becomes 11 March and every row marked on 10
                    // March passes the < test. DateTime.MaxValue is skipped because AddDays on it
                    // would throw ArgumentOutOfRangeException.
                    if (endDate != DateTime.MaxValue)
                    {
                        endDate = endDate.AddDays(1);
                        
                    }
                    // AsEnumerable loads the whole STRDaySumTable into memory, because
                    // DateTime.ParseExact on the stored text cannot be turned into SQL. The join and
                    // filter then run in memory. The result is the ImportId of the most recent
                    // import having at least one day in [startDate, endDate). When none matches,
                    // FirstOrDefault on int returns 0.
                    int lastMatchingImportId = dataContext.STRDaySumTable
                        .AsEnumerable()
                        .Join(dataContext.ImportTable,
                              str => str.ImportId,
                              imp => imp.ImportId,
                              (str, imp) => new { str, imp })
                        .Where(x => latestImportIds.Contains(x.str.ImportId) &&
                                    x.imp.PatientId == patientId &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .OrderByDescending(x => DateTime.ParseExact(x.imp.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))
                        .Select(x => x.str.ImportId)
                        .FirstOrDefault();

                    Console.WriteLine(lastMatchingImportId);
                    // Starts empty so that when no import matched, dateAhis becomes 0 and the
                    // empty chart is drawn.
                    List<SDCSVsRead.STR> matchingStrs = new List<SDCSVsRead.STR>();

                    // FirstOrDefault's 0 is the no-match signal; this test skips loading rows in
                    // that case.
                    if (lastMatchingImportId != 0)
                    {
                        // Filter STRs based on the last/latest import ID
                        matchingStrs = dataContext.STRDaySumTable
                            .Where(str => str.ImportId == lastMatchingImportId)
                            .ToList();

                        Console.WriteLine(matchingStrs);
                        Console.WriteLine(matchingStrs);
                    }
                    // Counts every row of the chosen import, including rows outside the date
                    // range, because the range filter runs only afterwards.
                    dateAhis = matchingStrs.Count;
                    // The import was chosen for having a row in range, so when this count is
                    // positive, selectedSTRs below holds at least one row.
                    if (dateAhis > 0)
                    {
                        // Extract relevant data for day ahis
                        var selectedSTRs = matchingStrs
                            .Where(entry =>
                            {
                                // The stored day-first text is read whatever the current
                                // culture. A FormatException on text in another form ends the
                                // method in the catch below.
                                DateTime entryDateTimeMarked = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture); // Parse the DateTimeMarked property
                                // Same half-open range as the import search: startDate is
                                // inclusive and the widened endDate is exclusive.
                                return entryDateTimeMarked >= startDate && entryDateTimeMarked < endDate;
                            })
                            .ToList();



                        // Labels drop the year, so rows on 10 March of two different years share
                        // the label 03/10. Distinct keeps labels in the order rows first appear,
                        // not sorted by date.
                        var dayList = selectedSTRs.Select(entry => DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd"))
                                               .Distinct()
                                               .ToList();
                        // The plot is looked up by name on each call rather than through the
                        // AvaPlot1 field. Clearing it first keeps bars from an earlier call from
                        // staying on screen.
                        var plt = this.Find<AvaPlot>("AvaPlot1");
                        plt.Plot.Clear();
                        plt.Configuration.ScrollWheelZoom = false;
                        // GroupBy yields groups in the order their keys first appear, the same
                        // order Distinct gave dayList, so bar i matches label i. For example, rows
                        // 03/10 AHI 4, 03/10 AHI 6 and 03/11 AHI 2 give bars 4 and 2.
                        var barValues = selectedSTRs
                            .GroupBy(entry => DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd"))
                            .Select(group => group.First().AHI) // AHI of the first entry of each day
                            .ToArray();
                        // AddBar takes doubles, so each AHI value is cast first.
                        var barValuesAsDoubles = Array.ConvertAll(barValues, x => (double)x);
                        // AddBar given only values places its bars at 0, 1, 2 and so on, so ticks
                        // at these positions sit under the bars.
                        var groupedIndices = Enumerable.Range(0, dayList.Count).Select(i => (double)i).ToArray();
                        var bar = plt.Plot.AddBar(barValuesAsDoubles);
                        bar.BarWidth = 0.1; // Set the width of the bars
                        // Full height when there is data; the empty branch shrinks the control to
                        // 125.
                        plt.Height = 250;
                        // The hex text is turned into the System.Drawing color that the bar fill
                        // uses.
                        bar.FillColor = System.Drawing.ColorTranslator.FromHtml("#AF9582"); 
                        // Replaces the numeric ticks at the bar positions with the day labels.
                        plt.Plot.XTicks(groupedIndices, dayList.ToArray());
                        plt.Refresh();
                    }
                    else
                    {
                        // No import matched. The plot is cleared and collapsed to half height.
                        var plt = this.Find<AvaPlot>("AvaPlot1");
                        plt.Plot.Clear();
                        // Restores automatic ticks so that day labels set by XTicks on an earlier
                        // call do not remain on the empty chart.
                        plt.Plot.XAxis.AutomaticTickPositions();
                        plt.Height = 125;
                        plt.Configuration.ScrollWheelZoom = false;
                        plt.Refresh();
                        
                        return;
                    }

                }
            }

            catch (Exception ex)
            {
                // Parse errors on stored date text, database errors and plot errors end here. The
                // plot keeps whatever state it had reached, which may be cleared but not
                // refreshed.
                Console.WriteLine(ex.ToString());
            }

        }


        /// <summary>
        /// Draws the per-day sum of Pressure in AvaPlot2. It builds its own list of the patient's
        /// import ids, so it works without CreateBarChart1 having run.
        /// </summary>
        public void CreateBarChart2(int patientId, DateTime startDate, DateTime endDate)
        {

            try
            {
                using (var dataContext = new DataContext())
                {
                    // The order does not affect the result, since the list only serves the
                    // Contains test below.
                    var importIds = dataContext.ImportTable
                        .Where(import => import.PatientId == patientId)
                        .OrderByDescending(import => import.ImportDate) // Order by latest import date
                        .Select(import => import.ImportId)
                        .ToList();

                    // Same inclusive-to-exclusive widening of endDate as in CreateBarChart1.
                    if (endDate != DateTime.MaxValue)
                    {
                        endDate = endDate.AddDays(1);
                        
                    }
                    // Picks the newest import having a row in range, or 0 when there is none, as
                    // in CreateBarChart1. Here the candidate ids come from the local importIds.
                    int lastMatchingImportId = dataContext.STRDaySumTable
                        .AsEnumerable()
                        .Join(dataContext.ImportTable,
                              str => str.ImportId,
                              imp => imp.ImportId,
                              (str, imp) => new { str, imp })
                        .Where(x => importIds.Contains(x.str.ImportId) &&
                                    x.imp.PatientId == patientId &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .OrderByDescending(x => DateTime.ParseExact(x.imp.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))
                        .Select(x => x.str.ImportId)
                        .FirstOrDefault();

                    // With no match this asks for ImportId 0, which returns nothing unless stored
                    // rows carry that id, and then the empty chart below is drawn. Out-of-range
                    // rows of the chosen import are loaded too and filtered later.
                    var matchingStrs = dataContext.STRDaySumTable
              .Where(str => str.ImportId == lastMatchingImportId)
              .ToList();


                    // Empty case: the plot is cleared, automatic ticks are restored, the height
                    // becomes 125, and the method returns before any labels or bars are set.
                    if (matchingStrs.Count == 0)
                    {
                        var pltEmpty = this.Find<AvaPlot>("AvaPlot2");
                        pltEmpty.Plot.Clear();
                        pltEmpty.Plot.XAxis.AutomaticTickPositions();
                        pltEmpty.Height = 125;
                        pltEmpty.Configuration.ScrollWheelZoom = false;
                        pltEmpty.Refresh();
                        return;
                    }

                    // Labels come only from in-range rows, without the year, in the order the rows
                    // first appear.
                    var dayList = matchingStrs
                    .Where(entry =>
                    {
                        DateTime entryDateTimeMarked = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                        return entryDateTimeMarked >= startDate && entryDateTimeMarked < endDate;
                    })
                    .Select(entry => DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd"))
                    .Distinct()
                    .ToList();

                    // Wheel zoom is turned off and old bars are cleared before the new bars are
                    // added.
                    var plt = this.Find<AvaPlot>("AvaPlot2");
                    plt.Configuration.ScrollWheelZoom = false;
                    plt.Plot.Clear();
                    plt.Height = 250;

                    var groupedIndices = Enumerable.Range(0, dayList.Count)
                                                    .Select(i => (double)i)
                                                    .ToArray();

                    // Tick i labels the bar that AddBar places at position i.
                    plt.Plot.XTicks(groupedIndices, dayList.ToArray());



                    // In-range rows sharing a day label are added together. For example, two rows
                    // on 03/10 with 8 and 9 give a bar of 17.
                    var sumValues = dayList.Select(date => matchingStrs
                        .Where(s => DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd") == date && DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate && DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .Sum(s => s.Pressure))
                        .ToArray();

                    // sumValues has one entry per label, in dayList order, so the bars line up
                    // with the ticks set above.
                    var bar = plt.Plot.AddBar(sumValues);
                    bar.BarWidth = 0.1; // Set the width of the bars
                    bar.FillColor = System.Drawing.ColorTranslator.FromHtml("#35375A");   // Update color

                    // When the pressure unit setting is 1, the label shows (hpa) and each sum is
                    // multiplied by 0.98. For example, a day summing to 17 becomes 16.66.
                    if (GlobalUnit.GetPunit() == 1)
                    {
                        pressnam.Text = "(hpa)"; // Update pressnam text
                        for (int i = 0; i < sumValues.Length; i++)
                        {
                            sumValues[i] *= 0.98f;
                        }
                    }
                    // Redraws the control with the bars and ticks set above.
                    plt.Refresh();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }



        /// <summary>
        /// Draws the per-day sum of TotalDuration in AvaPlot3. Its import search reads
        /// latestImportIds, so it finds an import only among ids that CreateBarChart1 has already
        /// added in this instance.
        /// </summary>
        public void CreateBarChart3(int patientId, DateTime startDate, DateTime endDate)
        {


            try
            {
                using (var dataContext = new DataContext())
                {
                    var importIds = dataContext.ImportTable
                        .Where(import => import.PatientId == patientId)
                        .OrderByDescending(import => import.ImportDate) // Order by latest import date
                        .Select(import => import.ImportId)
                        .ToList();

                    // Same widening of the end date as the other charts: an inclusive end day
                    // becomes an exclusive bound.
                    if (endDate != DateTime.MaxValue)
                    {
                        endDate = endDate.AddDays(1);
                        
                    }
                    // If CreateBarChart1 has not yet run for this patient in this instance, no id
                    // passes Contains, the result is 0 and the empty chart is drawn.
                    int lastMatchingImportId = dataContext.STRDaySumTable
                        .AsEnumerable()
                        .Join(dataContext.ImportTable,
                              str => str.ImportId,
                              imp => imp.ImportId,
                              (str, imp) => new { str, imp })
                        .Where(x => latestImportIds.Contains(x.str.ImportId) &&
                                    x.imp.PatientId == patientId &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .OrderByDescending(x => DateTime.ParseExact(x.imp.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))
                        .Select(x => x.str.ImportId)
                        .FirstOrDefault();

                    // All rows of the chosen import, in and out of range; the label and sum steps
                    // below apply the range test.
                    var matchingStrs = dataContext.STRDaySumTable
              .Where(str => str.ImportId == lastMatchingImportId)
              .ToList();


                    // Same empty-chart handling as the other charts, applied to AvaPlot3.
                    if (matchingStrs.Count == 0)
                    {
                        var pltEmpty = this.Find<AvaPlot>("AvaPlot3");
                        pltEmpty.Plot.Clear();
                        pltEmpty.Plot.XAxis.AutomaticTickPositions();
                        pltEmpty.Height = 125;
                        pltEmpty.Configuration.ScrollWheelZoom = false;
                        pltEmpty.Refresh();
                        return;
                    }

                    // Distinct day labels of in-range rows, in first-seen order, with no year.
                    var dayList = matchingStrs
                    .Where(entry =>
                    {
                        DateTime entryDateTimeMarked = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                        return entryDateTimeMarked >= startDate && entryDateTimeMarked < endDate;
                    })
                    .Select(entry => DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd"))
                    .Distinct()
                    .ToList();

                    var plt = this.Find<AvaPlot>("AvaPlot3");
                    plt.Configuration.ScrollWheelZoom = false;
                    plt.Plot.Clear();
                    plt.Height = 250;

                    var groupedIndices = Enumerable.Range(0, dayList.Count)
                                                    .Select(i => (double)i)
                                                    .ToArray();

                    // Labels the bar positions 0 to n-1 with the day strings.
                    plt.Plot.XTicks(groupedIndices, dayList.ToArray());



                    // Total durations of in-range rows on the same day label are added into one bar.
                    var sumValues = dayList.Select(date => matchingStrs
                        .Where(s => DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd") == date && DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate && DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .Sum(s => s.TotalDuration))
                        .ToArray();


                    // This chart has no unit conversion; the sums are plotted as read.
                    var bar = plt.Plot.AddBar(sumValues);
                    bar.BarWidth = 0.1; // Set the width of the bars
                    bar.FillColor = System.Drawing.ColorTranslator.FromHtml("#8AC16D");   // Update color
                    plt.Refresh();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }



        /// <summary>
        /// Draws the per-day sum of LeakRate in AvaPlot4 from its own list of import ids, like
        /// CreateBarChart2. The sums are divided by 60 when the leak unit setting is 1.
        /// </summary>
        public void CreateBarChart4(int patientId, DateTime startDate, DateTime endDate)
        {

            try
            {
                using (var dataContext = new DataContext())
                {
                    var importIds = dataContext.ImportTable
                        .Where(import => import.PatientId == patientId)
                        .OrderByDescending(import => import.ImportDate) // Order by latest import date
                        .Select(import => import.ImportId)
                        .ToList();

                    if (endDate != DateTime.MaxValue)
                    {
                        endDate = endDate.AddDays(1);
                        
                    }
                    // Candidate ids come from the local importIds, so this search does not depend
                    // on CreateBarChart1.
                    int lastMatchingImportId = dataContext.STRDaySumTable
                        .AsEnumerable()
                        .Join(dataContext.ImportTable,
                              str => str.ImportId,
                              imp => imp.ImportId,
                              (str, imp) => new { str, imp })
                        .Where(x => importIds.Contains(x.str.ImportId) &&
                                    x.imp.PatientId == patientId &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .OrderByDescending(x => DateTime.ParseExact(x.imp.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))
                        .Select(x => x.str.ImportId)
                        .FirstOrDefault();

                    var matchingStrs = dataContext.STRDaySumTable
              .Where(str => str.ImportId == lastMatchingImportId)
              .ToList();


                    // The empty branch collapses AvaPlot4 and returns before the leaktxt label is
                    // touched.
                    if (matchingStrs.Count == 0)
                    {
                        var pltEmpty = this.Find<AvaPlot>("AvaPlot4");
                        pltEmpty.Plot.Clear();
                        pltEmpty.Plot.XAxis.AutomaticTickPositions();
                        pltEmpty.Height = 125;
                        pltEmpty.Configuration.ScrollWheelZoom = false;
                        pltEmpty.Refresh();
                        return;
                    }

                    // Day labels in first-seen order; a label appears only if at least one row on
                    // that day is in range.
                    var dayList = matchingStrs
                    .Where(entry =>
                    {
                        DateTime entryDateTimeMarked = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                        return entryDateTimeMarked >= startDate && entryDateTimeMarked < endDate;
                    })
                    .Select(entry => DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd"))
                    .Distinct()
                    .ToList();

                    var plt = this.Find<AvaPlot>("AvaPlot4");
                    plt.Configuration.ScrollWheelZoom = false;
                    plt.Plot.Clear();
                    plt.Height = 250;

                    var groupedIndices = Enumerable.Range(0, dayList.Count)
                                                    .Select(i => (double)i)
                                                    .ToArray();

                    plt.Plot.XTicks(groupedIndices, dayList.ToArray());



                    // Leak rates of in-range rows on the same day label are added before any unit
                    // conversion.
                    var sumValues = dayList.Select(date => matchingStrs
                        .Where(s => DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd") == date && DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate && DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .Sum(s => s.LeakRate))
                        .ToArray();

                    var bar = plt.Plot.AddBar(sumValues);
                    bar.BarWidth = 0.1; // Set the width of the bars
                    bar.FillColor = System.Drawing.ColorTranslator.FromHtml("#2E6165");   // Update color

                    // When the leak unit setting is 1, the label reads (L/sec) and each sum is
                    // divided by 60. For example, a day summing to 120 becomes 2.
                    if (GlobalUnit.GetLunit() == 1)
                    {
                        leaktxt.Text = "(L/sec)"; // Update leaktxt text
                        for (int i = 0; i < sumValues.Length; i++)
                        {
                            sumValues[i] /= 60; // Divide by 60 for each value
                        }
                    }
                    plt.Refresh();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }




        /// <summary>
        /// Draws the per-day sum of SleepDuration in AvaPlot5. Like CreateBarChart3, it searches
        /// only the ids that CreateBarChart1 put in latestImportIds.
        /// </summary>
        public void CreateBarChart5(int patientId, DateTime startDate, DateTime endDate)
        {

            try
            {
                using (var dataContext = new DataContext())
                {
                    var importIds = dataContext.ImportTable
                        .Where(import => import.PatientId == patientId)
                        .OrderByDescending(import => import.ImportDate) // Order by latest import date
                        .Select(import => import.ImportId)
                        .ToList();

                    if (endDate != DateTime.MaxValue)
                    {
                        endDate = endDate.AddDays(1);
                        
                    }
                    // The result is 0 unless an id added by CreateBarChart1 belongs to this
                    // patient and has a row in range.
                    int lastMatchingImportId = dataContext.STRDaySumTable
                        .AsEnumerable()
                        .Join(dataContext.ImportTable,
                              str => str.ImportId,
                              imp => imp.ImportId,
                              (str, imp) => new { str, imp })
                        .Where(x => latestImportIds.Contains(x.str.ImportId) &&
                                    x.imp.PatientId == patientId &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .OrderByDescending(x => DateTime.ParseExact(x.imp.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))
                        .Select(x => x.str.ImportId)
                        .FirstOrDefault();

                    var matchingStrs = dataContext.STRDaySumTable
              .Where(str => str.ImportId == lastMatchingImportId)
              .ToList();


                    if (matchingStrs.Count == 0)
                    {
                        var pltEmpty = this.Find<AvaPlot>("AvaPlot5");
                        pltEmpty.Plot.Clear();
                        pltEmpty.Plot.XAxis.AutomaticTickPositions();
                        pltEmpty.Height = 125;
                        pltEmpty.Configuration.ScrollWheelZoom = false;
                        pltEmpty.Refresh();
                        return;
                    }
                    // Here the range filter is applied once to the list itself, so the label and
                    // sum steps below need no date test of their own.
                    matchingStrs = matchingStrs
                        .Where(entry =>
                        {
                            DateTime entryDateTimeMarked = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                            return entryDateTimeMarked >= startDate && entryDateTimeMarked < endDate;
                        })
                        .ToList();

                    // Labels without the year, in the order the filtered rows first appear.
                    var dayList = matchingStrs.Select(entry => DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd"))
                           .Distinct()
                           .ToList();

                    var plt = this.Find<AvaPlot>("AvaPlot5");
                    plt.Configuration.ScrollWheelZoom = false;
                    plt.Plot.Clear();
                    plt.Height = 250;

                    var groupedIndices = Enumerable.Range(0, dayList.Count)
                                                    .Select(i => (double)i)
                                                    .ToArray();

                    plt.Plot.XTicks(groupedIndices, dayList.ToArray());



                    // Each bar adds the SleepDuration of that label's rows. For example, two rows
                    // on 03/10 with 300 and 120 give a bar of 420.
                    var sumValues = dayList.Select(date => matchingStrs
                        .Where(s => DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd") == date)
                        .Sum(s => s.SleepDuration))
                        .ToArray();

                    var bar = plt.Plot.AddBar(sumValues);
                    bar.BarWidth = 0.1; // Set the width of the bars
                    bar.FillColor = System.Drawing.ColorTranslator.FromHtml("#FDAA6F");   // Update color
                    plt.Refresh();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Draws the per-day sum of PulseRate in AvaPlot6. Like CreateBarChart5, it filters the
        /// rows once and depends on latestImportIds having been filled by CreateBarChart1.
        /// </summary>
        public void CreateBarChart6(int patientId, DateTime startDate, DateTime endDate)
        {
            try
            {
                using (var dataContext = new DataContext())
                {
                    var importIds = dataContext.ImportTable
                        .Where(import => import.PatientId == patientId)
                        .OrderByDescending(import => import.ImportDate) // Order by latest import date
                        .Select(import => import.ImportId)
                        .ToList();

                    if (endDate != DateTime.MaxValue)
                    {
                        endDate = endDate.AddDays(1);
                        
                    }
                    // Searches latestImportIds; with nothing matching, the id is 0 and the empty
                    // chart is drawn.
                    int lastMatchingImportId = dataContext.STRDaySumTable
                        .AsEnumerable()
                        .Join(dataContext.ImportTable,
                              str => str.ImportId,
                              imp => imp.ImportId,
                              (str, imp) => new { str, imp })
                        .Where(x => latestImportIds.Contains(x.str.ImportId) &&
                                    x.imp.PatientId == patientId &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) >= startDate &&
                                    DateTime.ParseExact(x.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < endDate)
                        .OrderByDescending(x => DateTime.ParseExact(x.imp.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))
                        .Select(x => x.str.ImportId)
                        .FirstOrDefault();

                    var matchingStrs = dataContext.STRDaySumTable
              .Where(str => str.ImportId == lastMatchingImportId)
              .ToList();


                    if (matchingStrs.Count == 0)
                    {
                        var pltEmpty = this.Find<AvaPlot>("AvaPlot6");
                        pltEmpty.Plot.Clear();
                        pltEmpty.Plot.XAxis.AutomaticTickPositions();
                        pltEmpty.Height = 125;
                        pltEmpty.Configuration.ScrollWheelZoom = false;
                        pltEmpty.Refresh();
                        return;
                    }
                    // The list is narrowed to in-range rows before labelling, so the later per-day
                    // sum does not repeat the date test.
                    matchingStrs = matchingStrs
                        .Where(entry =>
                        {
                            DateTime entryDateTimeMarked = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                            return entryDateTimeMarked >= startDate && entryDateTimeMarked < endDate;
                        })
                        .ToList();

                    var dayList = matchingStrs.Select(entry => DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd"))
                           .Distinct()
                           .ToList();

                    var plt = this.Find<AvaPlot>("AvaPlot6");
                    plt.Configuration.ScrollWheelZoom = false;
                    plt.Plot.Clear();
                    plt.Height = 250;

                    var groupedIndices = Enumerable.Range(0, dayList.Count)
                                                    .Select(i => (double)i)
                                                    .ToArray();

                    plt.Plot.XTicks(groupedIndices, dayList.ToArray());



                    // Rows sharing a day label are added together. For example, rows on 03/11 with
                    // 70 and 75 give a bar of 145.
                    var sumValues = dayList.Select(date => matchingStrs
                        .Where(s => DateTime.ParseExact(s.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("MM/dd") == date)
                        .Sum(s => s.PulseRate))
                        .ToArray();

                    var bar = plt.Plot.AddBar(sumValues);
                    bar.BarWidth = 0.1; // Set the width of the bars
                    bar.FillColor = System.Drawing.ColorTranslator.FromHtml("#882568");   // Update color
                    plt.Refresh();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Copies the alpha, red, green and blue channels one to one from an Avalonia color into a
        /// System.Drawing color.
        /// </summary>
        private System.Drawing.Color ToSystemDrawingColor(Avalonia.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        /// <summary>
        /// Loads the XAML unless loadXaml is false, then binds each named control to the field of
        /// the same name. The chart methods find their plots by name, so they need the XAML loaded
        /// first.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml) AvaloniaXamlLoader.Load(this);
            AvaPlot1 = this.FindControl<ScottPlot.Avalonia.AvaPlot>("AvaPlot1");
            pressnam = this.FindControl<TextBlock>("pressnam");
            AvaPlot2 = this.FindControl<ScottPlot.Avalonia.AvaPlot>("AvaPlot2");
            AvaPlot3 = this.FindControl<ScottPlot.Avalonia.AvaPlot>("AvaPlot3");
            leaktxt = this.FindControl<TextBlock>("leaktxt");
            AvaPlot4 = this.FindControl<ScottPlot.Avalonia.AvaPlot>("AvaPlot4");
            AvaPlot5 = this.FindControl<ScottPlot.Avalonia.AvaPlot>("AvaPlot5");
            AvaPlot6 = this.FindControl<ScottPlot.Avalonia.AvaPlot>("AvaPlot6");


        }


        /// <summary>
        /// Bound by InitializeComponent. CreateBarChart1 reaches the same control through Find
        /// rather than through this field.
        /// </summary>
        internal AvaPlot AvaPlot1;

        /// <summary>
        /// Unit label that CreateBarChart2 sets to (hpa) when the pressure unit setting is 1.
        /// </summary>
        internal TextBlock pressnam;

        /// <summary>
        /// Plot for the Pressure sums of CreateBarChart2.
        /// </summary>
        internal AvaPlot AvaPlot2;

        /// <summary>
        /// Plot for the TotalDuration sums of CreateBarChart3.
        /// </summary>
        internal AvaPlot AvaPlot3;

        /// <summary>
        /// Unit label that CreateBarChart4 sets to (L/sec) when the leak unit setting is 1.
        /// </summary>
        internal TextBlock leaktxt;

        /// <summary>
        /// Plot for the LeakRate sums of CreateBarChart4.
        /// </summary>
        internal AvaPlot AvaPlot4;

        /// <summary>
        /// Plot for the SleepDuration sums of CreateBarChart5.
        /// </summary>
        internal AvaPlot AvaPlot5;

        /// <summary>
        /// Plot for the PulseRate sums of CreateBarChart6.
        /// </summary>
        internal AvaPlot AvaPlot6;

    }
}
