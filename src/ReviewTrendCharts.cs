using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SkiaSharp;
using ScottPlot;
using System.Diagnostics;
using System.Globalization;
using ScottPlot.Avalonia;
using static CALRORIX.SDCSVsRead;
using ScottPlot.Plottable;



namespace CALRORIX
{
    /// <summary>
    /// Fills five stacked charts for one patient: pressure and flow from BRPTable rows of the
    /// latest import date (graph1, graph2), and leak, AHI and pulse rate from STRDaySumTable rows
    /// of one chosen import (graph3 to graph5). Each graphN clears its plot first, so calling it
    /// again for another patient or date replaces the old series.
    /// </summary>
    public class ReviewTrendCharts : UserControl
    {
        /// <summary>
        /// Static, so one value is shared by every instance of this control. The graphN methods
        /// take their own patientId parameter, which hides this field inside them, so they never
        /// read the value set by setpatid.
        /// </summary>
        public static int patientId;
        public static int dateAhis;

        internal TextBlock presstext;
        internal AvaPlot AvaPlot1;
        internal AvaPlot AvaPlot2;
        internal TextBlock leaktxt;
        internal AvaPlot AvaPlot3;
        internal AvaPlot AvaPlot4;
        internal AvaPlot AvaPlot5;

        /// <summary>
        /// graph3, graph4 and graph5 declare a local of the same name, so they never read or fill
        /// this list.
        /// </summary>
        public List<int> latestImportIds = new List<int>();
        public ReviewTrendCharts()
        {
            // Must run before any graphN call, because graph1 and graph2 write presstext, which is
            // only assigned here.
            InitializeComponent();

        }
        public void setpatid(int pid)
        {
            patientId = pid;
        }

        /// <summary>
        /// Draws the pressure chart from HighResMaskp of every BRPTable row in the imports sharing
        /// the patient's most recent ImportDate. With no selectedDate the most recent marked day is
        /// shown; with one, only rows whose date part equals it. Samples are plotted by index, so
        /// they sit evenly spaced whatever the time gaps between rows.
        /// </summary>
        public void graph1(int patientId, DateTime selectedDate = default)
        {
            using (var _context = new DataContext())
            {
                // The latest ImportDate is taken by date, as its dd-MM-yyyy text does not sort in
                // date order.
                var lastImportDate = _context.ImportTable
            .Where(import => import.PatientId == patientId).AsEnumerable()
            .MaxBy(import => DateTime.ParseExact(import.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))?.ImportDate;

                // Several imports can share the latest ImportDate; all of them are kept, not just
                // one.
                List<int> importIds = _context.ImportTable
             .Where(import => import.PatientId == patientId && import.ImportDate == lastImportDate)
             .Select(import => import.ImportId)
             .ToList();
                // Only the ImportId filter runs in SQLite. The date test runs in memory after
                // AsEnumerable because it splits and parses the stored text. The part before the
                // first space must be exactly dd-MM-yyyy, so "07-03-2024 22:15" gives 7 March.
                var latestImports2 = _context.BRPTable
            .Where(s => importIds.Contains(s.ImportId)).AsEnumerable() // Fetch the initial data
            .Where(s =>
            {
                // Parse DateTimeMarked and compare with selectedDate
                if (DateTime.TryParseExact(s.DateTimeMarked.Split(' ')[0], "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                {
                    // default(DateTime) means no date was picked, so every row with a readable
                    // date passes.
                    return selectedDate == default || parsedDate.Date == selectedDate.Date;
                }
                return false; // Exclude rows with invalid DateTimeMarked
            })
            .ToList();

                // Empty when the latest imports have no BRP rows or none on the picked date. The
                // chart is then reset to its short empty form.
                if (latestImports2.Count == 0)
                {
                    DisplayEmptyChart("AvaPlot1", "No data found for selected ImportId: " + patientId);
                    return;
                }


                // Group by DateTimeMarked date and order by descending date
                var latestImportGroup = latestImports2
                    .GroupBy(s => s.DateTimeMarked.Split(' ')[0]) // Split date from time
                    .OrderByDescending(g => DateTime.ParseExact(g.Key, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture)) // Order by date descending
                    .FirstOrDefault(); // Select the most recent date

                // The grouping above orders keys by their parsed date, because dd-MM-yyyy text
                // does not sort by date: as text "31-12-2023" ranks above "02-01-2024". ParseExact
                // cannot throw there, since every key already passed TryParseExact in the filter.
                if (latestImportGroup == null)
                {
                    DisplayEmptyChart("AvaPlot1", "No data found for selected ImportId: " + patientId);
                    return;
                }


                // Extract the records for the latest date
                var latestImport = latestImportGroup.ToList();


                AvaPlot avaPlot1 = this.Find<AvaPlot>("AvaPlot1");
                // Cleared before drawing so the series from an earlier patient or date does not
                // remain on the plot.
                avaPlot1.Plot.Clear();

                avaPlot1.Configuration.ScrollWheelZoom = false;

                // Lists to hold the X-axis (dates) and Y-axis (marker numbers)
                var dates = new List<string>();
                // dates and markerOrder pair by position: index i of one labels index i of the
                // other. xs is built from dates.Count, so both lists must grow by the same amount
                // for AddScatter to get arrays of equal length.
                var markerOrder = new List<double>();

                // Process each record from the latest import
                foreach (var LI in latestImport)
                {

                    // Check if HighResMaskp has content
                    if (string.IsNullOrEmpty(LI.HighResMaskp))
                    {
                        // A record with no samples adds neither labels nor values, which keeps the
                        // two lists aligned.
                        continue;  // Skip if there are no values in HighResMaskp
                    }

                    // Split the HighResMaskp by semicolons to get the Y-axis values
                    var pressureValues = LI.HighResMaskp.Split(';');

                    // Parse DateTimeMarked and assign the same date to all marker points from HighResMaskp
                    DateTime markedDate;
                    // Like the filter above, this reads the stored day-first text whatever the
                    // current culture. Labels are added only when it succeeds.
                    if (DateTime.TryParseExact(LI.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out markedDate))
                    {
                        // Add the same date to match the number of values in HighResMaskp
                        for (int i = 0; i < pressureValues.Length; i++)
                        {
                            // Every sample of one record gets that record's time, so a record
                            // holding 50 samples yields 50 identical ticks. The format leaves a
                            // trailing space in each label.
                            dates.Add(markedDate.ToString("HH:mm ")); // Format the time as hour:minute
                        }
                    }


                    // Convert the pressure string values to double and add them to the Y-axis (markerOrder)
                    foreach (var pressureStr in pressureValues)
                    {
                        // double.TryParse follows the current culture, so the decimal separator in
                        // the stored text must match it.
                        if (double.TryParse(pressureStr, out double pressureValue))
                        {
                            // Punit 1 selects hPa display. Values are scaled from cmH2O at about
                            // 0.98 hPa per cmH2O, so 10 becomes 9.8. The caption changes only when
                            // at least one value parses.
                            if (GlobalUnit.GetPunit() == 1)
                            {
                                presstext.Text = "(hpa)";
                                pressureValue *= 0.98;
                            }
                            markerOrder.Add(pressureValue);
                        }
                        else
                        {
                            // The placeholder keeps each value at the same index as its label.
                            // Unreadable text plots as a dip to zero rather than being dropped.
                            markerOrder.Add(0); // Add 0 if the value can't be converted to a double
                        }
                    }
                }

                // X values are just indices for markers
                var xs = Enumerable.Range(0, dates.Count).Select(i => (double)i).ToArray();
                // Y values are the pressure values

                // Add scatter plot
                var scatterPlot = avaPlot1.Plot.AddScatter(xs, markerOrder.ToArray(), color: System.Drawing.ColorTranslator.FromHtml("#35375A"), markerSize: 5F, lineWidth: 1F, markerShape: MarkerShape.filledCircle);

                // Marker and line properties
                scatterPlot.MarkerSize = 5; // Set marker size for visibility
                scatterPlot.LineWidth = 2;  // Set line width to visualize the line

                // Set X-axis ticks as HH:mm format
                avaPlot1.Plot.XTicks(xs, dates.ToArray());

                // Charts with data grow to 250 and empty ones shrink to 125, overriding the 130
                // set in the XAML.
                avaPlot1.Height = 250;
                // Refresh plot
                avaPlot1.Refresh();
            }
        }

        /// <summary>
        /// Resets one plot to an empty chart and restores automatic X ticks, so time labels from an
        /// earlier draw are removed. The message only goes to the console.
        /// </summary>
        private void DisplayEmptyChart(string plotName, string message = "")
        {

            var emptyPlot = this.Find<AvaPlot>(plotName);
            emptyPlot.Plot.Clear();
            emptyPlot.Plot.XAxis.AutomaticTickPositions(); // Default ticks for empty plot
            emptyPlot.Height = 125; // Default height for empty plot
            emptyPlot.Configuration.ScrollWheelZoom = false;
            emptyPlot.Refresh();
            Console.WriteLine(message); // Log for debugging

        }

        /// <summary>
        /// Same selection and alignment rules as graph1, drawing the FlowRate samples instead of
        /// HighResMaskp.
        /// </summary>
        public void graph2(int patientId, DateTime selectedDate = default)
        {
            using (var _context = new DataContext())
            {
                var lastImportDate = _context.ImportTable
            .Where(import => import.PatientId == patientId).AsEnumerable()
            .MaxBy(import => DateTime.ParseExact(import.ImportDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))?.ImportDate;

                List<int> importIds = _context.ImportTable
             .Where(import => import.PatientId == patientId && import.ImportDate == lastImportDate)
             .Select(import => import.ImportId)
             .ToList();
                var latestImports2 = _context.BRPTable
            .Where(s => importIds.Contains(s.ImportId)).AsEnumerable() // Fetch the initial data
            .Where(s =>
            {
                // Parse DateTimeMarked and compare with selectedDate
                if (DateTime.TryParseExact(s.DateTimeMarked.Split(' ')[0], "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
                {
                    return selectedDate == default || parsedDate.Date == selectedDate.Date;
                }
                return false; // Exclude rows with invalid DateTimeMarked
            })
            .ToList();

                if (latestImports2.Count == 0)
                {
                    DisplayEmptyChart("AvaPlot2", "No data found for selected ImportId: " + patientId);
                    return;
                }


                // Group by DateTimeMarked date and order by descending date
                var latestImportGroup = latestImports2
                    .GroupBy(s => s.DateTimeMarked.Split(' ')[0]) // Split date from time
                    .OrderByDescending(g => DateTime.ParseExact(g.Key, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture)) // Order by date descending
                    .FirstOrDefault(); // Select the most recent date

                if (latestImportGroup == null)
                {
                    DisplayEmptyChart("AvaPlot2", "No data found for selected ImportId: " + patientId);
                    return;
                }


                // Extract the records for the latest date
                var latestImport = latestImportGroup.ToList();

             

                AvaPlot avaPlot2 = this.Find<AvaPlot>("AvaPlot2");
                avaPlot2.Plot.Clear();

                avaPlot2.Configuration.ScrollWheelZoom = false;

                // Lists to hold the X-axis (dates) and Y-axis (marker numbers)
                var dates = new List<string>();
                var markerOrders = new List<double>();

                // Process each record from the latest import
                foreach (var LI in latestImport)
                {
                    // Check if FlowRate has content
                    if (string.IsNullOrEmpty(LI.FlowRate))
                    {
                        continue;  // Skip if there are no values in FlowRate
                    }

                    // Split the FlowRate by semicolons to get the Y-axis values
                    var flowValues = LI.FlowRate.Split(';');

                    // Parse DateTimeMarked and assign the same date to all marker points from FlowRate
                    DateTime markedDate;
                    if (DateTime.TryParseExact(LI.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out markedDate))
                    {
                        // Add the same date to match the number of values in FlowRate
                        for (int i = 0; i < flowValues.Length; i++)
                        {
                            dates.Add(markedDate.ToString("HH:mm ")); // Format the time as hour:minute
                        }
                    }

                    // Convert the flow values to double and add them to the Y-axis (markerOrders)
                    foreach (var flowStr in flowValues)
                    {
                        if (double.TryParse(flowStr, out double flowValue))
                        {
                            if (GlobalUnit.GetPunit() == 1)
                            {
                                presstext.Text = "(hpa)";
                                flowValue *= 0.98;
                            }
                            markerOrders.Add(flowValue);
                        }
                        else
                        {
                            markerOrders.Add(0); // Add 0 if the value can't be converted to a double
                        }

                    }
                }

                // X values are just indices for markers
                var xs = Enumerable.Range(0, dates.Count).Select(i => (double)i).ToArray();
                // Y values are the flow values

                // Add scatter plot
                var scatterPlot = avaPlot2.Plot.AddScatter(xs, markerOrders.ToArray(), color: System.Drawing.ColorTranslator.FromHtml("#E3BF6A"), markerSize: 5F, lineWidth: 1F, markerShape: MarkerShape.filledCircle);

                // Marker and line properties
                scatterPlot.MarkerSize = 5; // Set marker size for visibility
                scatterPlot.LineWidth = 2;  // Set line width to visualize the line

                // Set X-axis ticks as HH:mm format
                avaPlot2.Plot.XTicks(xs, dates.ToArray());

                avaPlot2.Height = 250;
                // Refresh plot
                avaPlot2.Refresh();
            }
        }

        /// <summary>
        /// Draws the leak chart. It first chooses the highest ImportId among this patient's
        /// STRDaySumTable rows, keeping only rows dated on selectedDate when one is given. It then
        /// groups the rows of that import (those on selectedDate when one is given) by date part,
        /// takes the greatest key, and plots one point per distinct HH:mm.
        /// </summary>
        public void graph3(int patientId, DateTime selectedDate = default)
        {
            // Holds every import of the patient, not only those of the latest date. The ImportDate
            // ordering has no effect because the list is used only with Contains.
            List<int> latestImportIds = new List<int>();

            using (var _context = new DataContext())
            {
                var matchingImports = _context.ImportTable
                     .Where(r => r.PatientId == patientId)
                     .OrderByDescending(r => r.ImportDate)
                     .ToList();

                // Check if matchingImports contains a result
                if (matchingImports != null)
                {
                    // Iterate over each import and add its ImportId to latestImportIds
                    foreach (var record in matchingImports)
                    {
                        latestImportIds.Add(record.ImportId);
                    }
                }
            }




            // Query the STRDaySumTable with a Join
            using (var _context = new DataContext())
            {
                // AsEnumerable before Join loads all of STRDaySumTable and ImportTable into
                // memory, so the join and filter run client-side. When a date is picked,
                // each row's stored dd-MM-yyyy text is read whatever the current culture, and
                // ParseExact throws FormatException on text in another form. When no row passes,
                // FirstOrDefault on int gives 0.
                var lastMatchingImportId = _context.STRDaySumTable
         .AsEnumerable() // Transition to in-memory processing at this point
            .Join(
                _context.ImportTable,           // Join with ImportTable
                str => str.ImportId,            // Key in STRDaySumTable
                imp => imp.ImportId,            // Key in ImportTable
                (str, imp) => new
                {
                    str,                        // Include STRDaySumTable object
                    imp                         // Include ImportTable object
                })
            .Where(c =>
            {
                // Check if the ImportId exists in the latestImportIds
                bool isLatestImportId = latestImportIds.Contains(c.str.ImportId);

                // Check if the PatientId matches
                bool isMatchingPatientId = c.imp.PatientId == patientId;

                // Add date check
                bool isDateMatching = (selectedDate == default) ? true :
                    // Parse the DateTimeMarked in-memory
                    DateTime.ParseExact(c.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date == selectedDate.Date;

                // Return true if all conditions are met
                return isLatestImportId && isMatchingPatientId && isDateMatching;
            })
            .OrderByDescending(c => c.str.ImportId) // Order by ImportId in descending order
            .Select(c => c.str.ImportId)           // Take the top ImportId
            .FirstOrDefault();


                // Query the second table to check if data exists for the same ImportId
                var strDetailData = _context.STRDaySumTable
                   .Where(str => str.ImportId == lastMatchingImportId)
                   .ToList().Where(str => selectedDate == default || DateTime.ParseExact(str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date == selectedDate.Date).ToList();

                // With no rows for the chosen import, the chart is reset the way DisplayEmptyChart
                // does it, without the console message.
                if (!strDetailData.Any())
                {

                    var AvaPlot3 = this.Find<AvaPlot>("AvaPlot3");
                    AvaPlot3.Plot.Clear();
                    AvaPlot3.Plot.XAxis.AutomaticTickPositions(); // Default ticks for empty plot
                    AvaPlot3.Height = 125; // Default height for empty plot
                    AvaPlot3.Configuration.ScrollWheelZoom = false;
                    AvaPlot3.Refresh();
                    return;

                }

                // Group by date part of DateTimeMarked and select the latest date
                var groupedData = strDetailData
                   .GroupBy(s => s.DateTimeMarked?.Split(' ')[0] ?? string.Empty) // Split to get the date part safely
                   .ToDictionary(
                       g => g.Key,               // Date
                       g => g.ToList()           // Entries for that date
                   );

                // Sort by date descending and select the latest one
                var latestDateEntry = groupedData
                   .OrderByDescending(kvp => DateTime.ParseExact(kvp.Key, "dd-MM-yyyy", CultureInfo.InvariantCulture)) // Sort by date descending
                   .FirstOrDefault();               // Get the latest date entry

                // Access the "DateTimeMarked" time part of the latest date entry
                if (latestDateEntry.Value != null && latestDateEntry.Value.Any())
                {
                    // Group keys are compared as dates, since dd-MM-yyyy text does not sort in
                    // date order.
                    var latestEntries = latestDateEntry.Value; // Entries for the latest date

                    var dates = new List<string>();
                    var markers = new List<double>();

                    foreach (var entry in latestEntries)
                    {

                        DateTime date = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date;
                        // Entries are deduplicated by minute label: the first entry at a given
                        // HH:mm, in list order, supplies the leak value. Rows at 22:15:10 and
                        // 22:15:40 give one point.
                        string time = DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("HH:mm ");

                        // Only add unique times
                        if (!dates.Contains(time))
                        {
                            dates.Add(time); // Collect the time label
                            // Label and value are added together, so dates and markers always have
                            // the same length.
                            markers.Add((double)entry.LeakRate);
                        }


                    }

                    double[] dataY3 = markers.ToArray();

                    var AvaPlot3 = this.Find<AvaPlot>("AvaPlot3");
                    AvaPlot3.Plot.Clear();
                    AvaPlot3.Configuration.ScrollWheelZoom = false;
                    double[] xs = Enumerable.Range(0, dates.Count).Select(i => (double)i).ToArray();
                    var scatterPlot = AvaPlot3.Plot.AddScatter(xs, dataY3, color: System.Drawing.ColorTranslator.FromHtml("#539EA5"), markerSize: 5F, lineWidth: 1F, markerShape: MarkerShape.filledCircle);
                    scatterPlot.LineWidth = 2;
                    AvaPlot3.Height = 250;

                    // Set custom X axis ticks with corresponding time labels
                    AvaPlot3.Plot.XTicks(xs, dates.ToArray());


                    AvaPlot3.Refresh();
                }
            }
        }
        /// <summary>
        /// Draws the AHI chart using the same import and day selection as graph3. Labels are
        /// 12-hour "hh:mm tt" strings, and each label takes the AHI of the first matching entry.
        /// </summary>
        public void graph4(int patientId, DateTime selectedDate = default)
        {
            List<int> latestImportIds = new List<int>();

            using (var _context = new DataContext())
            {
                var matchingImports = _context.ImportTable
                     .Where(r => r.PatientId == patientId)
                     .OrderByDescending(r => r.ImportDate)
                     .ToList();

                // Check if matchingImports contains a result
                if (matchingImports != null)
                {
                    // Iterate over each import and add its ImportId to latestImportIds
                    foreach (var record in matchingImports)
                    {
                        latestImportIds.Add(record.ImportId);
                    }
                }
            }




            // Query the STRDaySumTable with a Join
            using (var _context = new DataContext())
            {
                var lastMatchingImportId = _context.STRDaySumTable
         .AsEnumerable() // Transition to in-memory processing at this point
            .Join(
                _context.ImportTable,           // Join with ImportTable
                str => str.ImportId,            // Key in STRDaySumTable
                imp => imp.ImportId,            // Key in ImportTable
                (str, imp) => new
                {
                    str,                        // Include STRDaySumTable object
                    imp                         // Include ImportTable object
                })
            .Where(c =>
            {
                // Check if the ImportId exists in the latestImportIds
                bool isLatestImportId = latestImportIds.Contains(c.str.ImportId);

                // Check if the PatientId matches
                bool isMatchingPatientId = c.imp.PatientId == patientId;

                // Add date check
                bool isDateMatching = (selectedDate == default) ? true :
                    // Parse the DateTimeMarked in-memory
                    DateTime.ParseExact(c.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date == selectedDate.Date;

                // Return true if all conditions are met
                return isLatestImportId && isMatchingPatientId && isDateMatching;
            })
            .OrderByDescending(c => c.str.ImportId) // Order by ImportId in descending order
            .Select(c => c.str.ImportId)           // Take the top ImportId
            .FirstOrDefault();


                // Query the second table to check if data exists for the same ImportId
                var strDetailData = _context.STRDaySumTable
                   .Where(str => str.ImportId == lastMatchingImportId)
                   .ToList().Where(str => selectedDate == default || DateTime.ParseExact(str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date == selectedDate.Date).ToList();

                if (!strDetailData.Any())
                {

                    var AvaPlot4 = this.Find<AvaPlot>("AvaPlot4");
                    AvaPlot4.Plot.Clear();
                    AvaPlot4.Plot.XAxis.AutomaticTickPositions(); // Default ticks for empty plot
                    AvaPlot4.Height = 125; // Default height for empty plot
                    AvaPlot4.Configuration.ScrollWheelZoom = false;
                    AvaPlot4.Refresh();
                    return;

                }


                // Group by date part of DateTimeMarked and select the latest date
                var groupedData = strDetailData
                        .GroupBy(s => s.DateTimeMarked?.Split(' ')[0] ?? string.Empty) // Split to get the date part safely
                            .ToDictionary(
                         g => g.Key,               // Date
                        g => g.ToList()           // Entries for that date
                           );

                // Sort by date descending and select the latest one
                var latestDateEntry = groupedData
                   .OrderByDescending(kvp => DateTime.ParseExact(kvp.Key, "dd-MM-yyyy", CultureInfo.InvariantCulture)) // Sort by date descending
                   .FirstOrDefault();               // Get the latest date entry

                // Access the "DateTimeMarked" time part of the latest date entry
                if (latestDateEntry.Value != null && latestDateEntry.Value.Any())
                {
                    var latestEntries = latestDateEntry.Value; // Entries for the latest date

                    var strMax = latestEntries.ToList();

                    if (selectedDate != default)
                    {
                        // Every entry in latestEntries shares one date key. This therefore keeps
                        // the whole group when its date is on or after selectedDate and drops all
                        // of it otherwise, which leaves hours empty.
                        strMax = strMax
    .Where(entry =>
        DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date >= selectedDate.Date)
    .ToList();
                       
                    }

                    // Distinct keeps first-seen order, so labels follow the order the rows were
                    // read, not clock order. 13:05 formats as "01:05 PM".
                    var hours = strMax
                    .Select(dt => DateTime.ParseExact(dt.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))  // Convert to DateTime
                    .Select(dateTime => dateTime.ToString("hh:mm tt")) // Format as hour:minute AM/PM
                    .Distinct()                              // Ensure uniqueness
                    .ToList();

                    var markers = new List<double>();

                    // The lookup runs over latestEntries, not strMax. When a date is picked, only
                    // entries on exactly that date can supply a value, and a label with no such
                    // entry plots as 0.
                    foreach (var time in hours)
                    {
                        // Find the first entry of the selected date where the time matches
                        var firstEntryForHour = latestEntries
                            .FirstOrDefault(entry =>
                            {
                                if (selectedDate != default && DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date != selectedDate.Date)
                                {
                                    return false;
                                }

                                return DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("hh:mm tt") == time;
                            });

                        if (firstEntryForHour != null)
                        {
                            // If an entry is found, add its AHI (as double) to markers
                            markers.Add((double)firstEntryForHour.AHI);
                        }
                        else
                        {
                            // If no entry is found, add 0 to markers
                            markers.Add(0);
                        }
                    }

                    double[] dataY4 = markers.ToArray();


                    var AvaPlot4 = this.Find<AvaPlot>("AvaPlot4");
                    AvaPlot4.Plot.Clear();
                    AvaPlot4.Configuration.ScrollWheelZoom = false;
                    // One X index per distinct label. Each label adds exactly one marker, so xs
                    // and dataY4 match in length.
                    double[] xs = Enumerable.Range(0, hours.Count).Select(i => (double)i).ToArray();
                    var scatterPlot = AvaPlot4.Plot.AddScatter(xs, dataY4, color: System.Drawing.ColorTranslator.FromHtml("#AF9582"), markerSize: 5F, lineWidth: 1F, markerShape: MarkerShape.filledCircle);

                    // Customize the line width
                    scatterPlot.LineWidth = 2;


                    AvaPlot4.Height = 250;
                    // Assign custom axis ticks with hh:mm tt formatted labels
                    AvaPlot4.Plot.XTicks(xs, hours.ToArray());

                    // Refresh the plot
                    AvaPlot4.Refresh();
                }

            }
        }

        /// <summary>
        /// Same as graph4 but plots PulseRate.
        /// </summary>
        public void graph5(int patientId, DateTime selectedDate = default)
        {
            List<int> latestImportIds = new List<int>();

            using (var _context = new DataContext())
            {
                var matchingImports = _context.ImportTable
                     .Where(r => r.PatientId == patientId)
                     .OrderByDescending(r => r.ImportDate)
                     .ToList();

                // Check if matchingImports contains a result
                if (matchingImports != null)
                {
                    // Iterate over each import and add its ImportId to latestImportIds
                    foreach (var record in matchingImports)
                    {
                        latestImportIds.Add(record.ImportId);
                    }
                }
            }




            // Query the STRDaySumTable with a Join
            using (var _context = new DataContext())
            {
                // The date test in this filter is >=, not ==, so any import with a row on or after
                // the picked date qualifies. The highest ImportId among them is used.
                var lastMatchingImportId = _context.STRDaySumTable
         .AsEnumerable() // Transition to in-memory processing at this point
            .Join(
                _context.ImportTable,           // Join with ImportTable
                str => str.ImportId,            // Key in STRDaySumTable
                imp => imp.ImportId,            // Key in ImportTable
                (str, imp) => new
                {
                    str,                        // Include STRDaySumTable object
                    imp                         // Include ImportTable object
                })
            .Where(c =>
            {
                // Check if the ImportId exists in the latestImportIds
                bool isLatestImportId = latestImportIds.Contains(c.str.ImportId);

                // Check if the PatientId matches
                bool isMatchingPatientId = c.imp.PatientId == patientId;

                // Add date check
                bool isDateMatching = (selectedDate == default) ? true :
                    // Parse the DateTimeMarked in-memory
                    DateTime.ParseExact(c.str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date >= selectedDate.Date;

                // Return true if all conditions are met
                return isLatestImportId && isMatchingPatientId && isDateMatching;
            })
            .OrderByDescending(c => c.str.ImportId) // Order by ImportId in descending order
            .Select(c => c.str.ImportId)           // Take the top ImportId
            .FirstOrDefault();


                // Query the second table to check if data exists for the same ImportId
                var strDetailData = _context.STRDaySumTable
                    .Where(str => str.ImportId == lastMatchingImportId)
                    .ToList().Where(str => selectedDate == default || DateTime.ParseExact(str.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date == selectedDate.Date).ToList();

                if (!strDetailData.Any())
                {

                    var AvaPlot5 = this.Find<AvaPlot>("AvaPlot5");
                    AvaPlot5.Plot.Clear();
                    AvaPlot5.Plot.XAxis.AutomaticTickPositions(); // Default ticks for empty plot
                    AvaPlot5.Height = 125; // Default height for empty plot
                    AvaPlot5.Configuration.ScrollWheelZoom = false;
                    AvaPlot5.Refresh();
                    return;

                }


                // Group by date part of DateTimeMarked and select the latest date
                var groupedData = strDetailData
                    .GroupBy(s => s.DateTimeMarked?.Split(' ')[0] ?? string.Empty) // Split to get the date part safely
                    .ToDictionary(
                        g => g.Key,               // Date
                        g => g.ToList()           // Entries for that date
                    );

                // Sort by date descending and select the latest one
                var latestDateEntry = groupedData
                    .OrderByDescending(kvp => DateTime.ParseExact(kvp.Key, "dd-MM-yyyy", CultureInfo.InvariantCulture)) // Sort by date descending
                    .FirstOrDefault();               // Get the latest date entry

                // Access the "DateTimeMarked" time part of the latest date entry
                if (latestDateEntry.Value != null && latestDateEntry.Value.Any())
                {
                    var latestEntries = latestDateEntry.Value; // Entries for the latest date

                    var strMax = latestEntries.ToList();

                    if (selectedDate != default)
                    {
                        strMax = strMax
    .Where(entry =>
        DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date >= selectedDate.Date)
    .ToList();
                    }



                    var hours = strMax
                    .Select(dt => DateTime.ParseExact(dt.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture))  // Convert to DateTime
                    .Select(dateTime => dateTime.ToString("hh:mm tt")) // Format as hour:minute AM/PM
                    .Distinct()                              // Ensure uniqueness
                    .ToList();

                    var markers = new List<double>();

                    foreach (var time in hours)
                    {
                        // Find the first entry of the selected date where the time matches
                        var firstEntryForHour = latestEntries
                            .FirstOrDefault(entry =>
                            {
                                if (selectedDate != default && DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date != selectedDate.Date)
                                {
                                    return false;
                                }

                                return DateTime.ParseExact(entry.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).ToString("hh:mm tt") == time;

                            });

                        if (firstEntryForHour != null)
                        {
                            // If an entry is found, add its PulseRate (as double) to markers
                            markers.Add((double)firstEntryForHour.PulseRate);
                        }
                        else
                        {
                            // If no entry is found, add 0 to markers
                            markers.Add(0);
                        }
                    }

                    double[] dataY5 = markers.ToArray();


                    var AvaPlot5 = this.Find<AvaPlot>("AvaPlot5");
                    AvaPlot5.Plot.Clear();
                    AvaPlot5.Configuration.ScrollWheelZoom = false;
                    double[] xs = Enumerable.Range(0, hours.Count).Select(i => (double)i).ToArray();
                    var scatterPlot = AvaPlot5.Plot.AddScatter(xs, dataY5, color: System.Drawing.ColorTranslator.FromHtml("#882568"), markerSize: 5F, lineWidth: 1F, markerShape: MarkerShape.filledCircle);

                    // Customize the line width
                    scatterPlot.LineWidth = 2;


                    AvaPlot5.Height = 250;
                    // Assign custom axis ticks with hh:mm tt formatted labels
                    AvaPlot5.Plot.XTicks(xs, hours.ToArray());

                    // Refresh the plot
                    AvaPlot5.Refresh();
                }
            }
        }

        /// <summary>
        /// Binds the named XAML controls to fields. Each name must match an x:Name in
        /// ReviewTrendCharts.axaml, otherwise FindControl returns null and the field stays null.
        /// With loadXaml false the XAML is not loaded, so only controls already present can be
        /// found.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
{
if (loadXaml)
{
AvaloniaXamlLoader.Load(this);
}
presstext = this.FindControl<TextBlock>("presstext");
AvaPlot1 = this.FindControl<AvaPlot>("AvaPlot1");
AvaPlot2 = this.FindControl<AvaPlot>("AvaPlot2");
leaktxt = this.FindControl<TextBlock>("leaktxt");
AvaPlot3 = this.FindControl<AvaPlot>("AvaPlot3");
AvaPlot4 = this.FindControl<AvaPlot>("AvaPlot4");
AvaPlot5 = this.FindControl<AvaPlot>("AvaPlot5");
}
    }
}
