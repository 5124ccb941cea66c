/*
 * Shows one patient's therapy report on screen: detail labels, therapy settings, compliance
 * statistics and six bar charts, all read through DataContext. It can also export the report as a
 * three-page PDF. patientreport fills the details and, for the latest import, calls
 * therapysettings, reportcompliance and readmycompliance; readmycompliance sets the static sdate
 * and edate that the six CreateBarChart methods then take as their range. periodwisereport does
 * the same for one import date, using periodtherapy and periodcompliance instead. The labels
 * filled on screen are the PDF's data source: GeneratePDF_Click and RenderToPDF read their Content
 * back rather than querying again, while the shared list latestImportIds ties the compliance
 * methods and several charts together.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using ScottPlot.Avalonia;
using SkiaSharp;
using System.IO;
using System.Diagnostics;
using PdfSharp.Drawing;
using System.Threading.Tasks;

namespace CALRORIX
{
    public partial class PatientReportUC : UserControl
    {
        /// <summary>
        /// The named Grid from the markup. GeneratePDF_Click measures its Bounds to get the page
        /// scale, and it returns without output when this lookup found nothing.
        /// </summary>
        private Grid contentGrid;
        /// <summary>
        /// Static, so every instance of the control shares one report range. readmycompliance and
        /// periodcompliance set it from the first and last day rows of an import, and the chart
        /// calls that follow read it. If neither succeeds, it keeps its previous value, which is
        /// DateTime.MinValue at first.
        /// </summary>
        public static DateTime sdate;
        /// <summary>
        /// End of the shared range. The charts keep rows whose parsed time is less than or equal to
        /// this value, so the range is inclusive at both ends.
        /// </summary>
        public static DateTime edate;
        /// <summary>
        /// Patient key set by patientreport. The chart calls in periodwisereport and the PDF
        /// summary page read it instead of their own parameters, so patientreport has to run first.
        /// </summary>
        public int ptid;
        /// <summary>
        /// The six chart controls are found once in the constructor and used by
        /// CreateAndSaveBarChartImage to save PNGs. The CreateBarChart methods look up the same
        /// controls again by name into locals.
        /// </summary>
        private AvaPlot avaPlot6;
        private AvaPlot avaPlot5;
        private AvaPlot avaPlot4;
        private AvaPlot avaPlot3;
        private AvaPlot avaPlot2;
        private AvaPlot avaPlot1;
        /// <summary>
        /// therapysettings fills this with the whole settings table; periodtherapy fills it only
        /// with the rows for one patient and one write date.
        /// </summary>
        public List<SettingsTable> SettingVal { get; set; }
        /// <summary>
        /// Lookup from mode id to name. Each settings call reloads it and uses it to turn a
        /// settings row's Mode into the text of ModeLBL.
        /// </summary>
        public List<ModeConfig> ModeNames { get; set; }
        /// <summary>
        /// patientreport replaces this with the query result, so the empty Patient created here is
        /// never read.
        /// </summary>
        private Patient patientData = new Patient();
        /// <summary>
        /// Row count of the import chosen by CreateBarChart1. It decides between the drawn chart
        /// and the empty chart that is 125 high.
        /// </summary>
        private int dateAhis;
        private int patid;
        /// <summary>
        /// Import ids collected across calls. reportcompliance, readmycompliance and
        /// CreateBarChart1 each append every import of the patient without clearing the list, so
        /// ids repeat; repeats do not change the Contains tests that read the list.
        /// periodcompliance clears it first, so after that call it holds only one date's imports
        /// until another method appends again.
        /// </summary>
        public List<int> latestImportIds = new List<int>();
        /// <summary>
        /// Multiplies a stored cmH2O value into hPa for display, whenever GlobalUnit.GetPunit()
        /// returns 1. Example: 10 cmH2O shows as about 9.8.
        /// </summary>
        private float hpa = 0.9800f;
        /// <summary>
        /// Divides a stored L/min value into L/sec whenever GlobalUnit.GetLunit() returns 1.
        /// Example: 60 L/min shows as 1 and 30 L/min as 0.5.
        /// </summary>
        private float lsc = 60f;
        /// <summary>
        /// An empty string means report the latest import. periodwisereport sets it to an import
        /// date before calling patientreport, which then skips its own settings, compliance and
        /// chart calls so the period versions can run.
        /// </summary>
        public string myimportdate = "";
        public PatientReportUC()
        {
            // Must run before the lookups below, because it loads the markup that defines the
            // named controls.
            InitializeComponent();
            // Find returns null when no control has this name. GeneratePDF_Click checks for that
            // and produces nothing.
            contentGrid = this.Find<Grid>("grid");
           
            avaPlot6 = this.Find<AvaPlot>("AvaPlot6");
            avaPlot5 = this.Find<AvaPlot>("AvaPlot5");
            avaPlot4 = this.Find<AvaPlot>("AvaPlot4");
            avaPlot3 = this.Find<AvaPlot>("AvaPlot3");
            avaPlot2 = this.Find<AvaPlot>("AvaPlot2");
            avaPlot1 = this.Find<AvaPlot>("AvaPlot1");

        }
        /// <summary>
        /// Builds a tag header for the patient and adds it to TagGrid. Each call adds another
        /// header; nothing here removes earlier ones.
        /// </summary>
        public void tagHeader(int pId)
        {
            var header =new PatientTagHeaderUC();
            header.Read(pId);
            TagGrid.Children.Add(header);
        }
        /// <summary>
        /// Fills the patient details labels. When myimportdate is empty, it also loads the
        /// settings, the compliance figures and all six charts over the latest import's date range.
        /// It always returns 1. A patient with Id == patientId must exist: FirstOrDefault otherwise
        /// yields null and the first property read below throws.
        /// </summary>
        public int patientreport(int patientId)
        {

            // Stored before anything else because the chart calls below and periodwisereport read
            // ptid rather than patientId.
            ptid = patientId;
            using (DataContext dbContext = new DataContext())
            {
                patientData = dbContext.Patients.Where(p => p.Id == patientId).FirstOrDefault();

                // The latest import, the one with the highest id, gives the last visit.
                var myimportdetails = dbContext.ImportTable?.Where(i => i.PatientId == patientId).OrderByDescending(i => i.ImportId).FirstOrDefault();

                // When the patient has no import, LastVisit keeps the value loaded from the
                // database.
                if (myimportdetails != null)
                {
                    // ImportDate is stored as text. DateTime.Parse reads it in the current culture
                    // and throws FormatException on text it cannot read, and this method has no
                    // catch.
                    DateTime d = DateTime.Parse(myimportdetails.ImportDate);
                    // The "d" format is the current culture's short date pattern, so only the date
                    // part shows and the time of the import is dropped.
                    patientData.LastVisit = d.Date.ToString("d");
                    
                }
            }
            // When no patient matched, patientData is null here and this is the first read that
            // throws.
            string fullname = patientData.FirstName + " " + patientData.LastName;
            Console.WriteLine(fullname);
            FullnameLBL.Content = fullname;
            PatientidLBL.Content = patientData.PatientId;
            GenderLBL.Content = patientData.Gender;
            // Phone1 is numeric, so 0 stands for no phone number and is shown as "--".
            if (patientData.Phone1 == 0)
            {
                PhoneLBL.Content = "--";
            }
            else
            {
                PhoneLBL.Content = patientData.Phone1;
            }
            // Each null field shows "--". RenderToPDF later calls ToString on these labels'
            // Content, and the fallback keeps that Content non-null when the field is missing.
            if (patientData.Email == null)
            {
                EmailLBL.Content = "--";
            }
            else
            {
                EmailLBL.Content = patientData.Email;
            }
            if (patientData.LastVisit == null)
            {
                VisitLBL.Content = "--";
            }
            else
            {
                VisitLBL.Content = patientData.LastVisit;
            }
            if (patientData.Dob == null)
            { 

                DobLBL.Content = "--";
            }
            else
            {
                DobLBL.Content = patientData.Dob;
            }
            if (patientData.Address == null)
            {
                PatientAddress.Content = "--";
            }
            else
            {
                PatientAddress.Content = patientData.Address;
            }
        Console.WriteLine(FullnameLBL.Content);
            // Only the latest-import report loads settings, compliance and charts here; a period
            // report has set myimportdate and loads them itself afterwards.
            if (myimportdate == "")
            {
                // Fills the mode and pressure labels from the last settings row for the patient.
                therapysettings(ptid);
                // Fills the compliance labels; it doesn't touch sdate or edate.
                reportcompliance(ptid);
                // Sets the static sdate and edate from the newest import's day rows, and the two
                // copies below read them, so this call must stay ahead of the charts. If it fails,
                // the range left by an earlier report or DateTime.MinValue is used, and the charts
                // then find nothing and draw their empty state.
                readmycompliance(ptid);
                var startdate = sdate;
                var enddate = edate;
                // Each chart keeps the day rows that fall within the inclusive range and redraws
                // its own control.
                CreateBarChart1(ptid, startdate, enddate);
                CreateBarChart2(ptid, startdate, enddate);
                CreateBarChart3(ptid, startdate, enddate);
                CreateBarChart4(ptid, startdate, enddate);
                CreateBarChart5(ptid, startdate, enddate);
                CreateBarChart6(ptid, startdate, enddate);



            }
            return 1;
        }
        
        /// <summary>
        /// Fills the compliance labels from the day-summary rows of one import, namely the
        /// patient's highest ImportId that has rows in STRDaySumTable. It sums the event indexes
        /// and counts days at or above and below 240 minutes. It also finds the longest and
        /// shortest use and shows maximum, median and most frequent pressure and leak in the units
        /// GlobalUnit selects. Any exception is written to the console and the labels keep their
        /// earlier contents.
        /// </summary>
        public void reportcompliance(int patid)
        {
            try
            {
                using (DataContext db = new DataContext())
                {
                    // Sorted newest first by ImportDate, but only the set of ids matters below, so
                    // the order has no effect on the result.
                    var Importdetails = db.ImportTable
            .Where(r => r.PatientId == patid)
            .OrderByDescending(r => r.ImportDate)
            .ToList();
                    Console.WriteLine(Importdetails);
                    // ToList never returns null, so the loop always runs; an empty result just
                    // adds nothing.
                    if (Importdetails != null)
                    {

                        foreach (var importDetail in Importdetails)
                        {

                            latestImportIds.Add(importDetail.ImportId);
                        }

                        Console.WriteLine(latestImportIds);
                    }
                }
                float totalAI = 0, totalHI = 0, totalAHI = 0, totalOAI = 0, totalCAI = 0, totalRERA = 0, totalSNI = 0, totalODI = 0, totalAvgUsed = 0;
                float longestUse = 0, shortestUse = 0;
                int daysUsed = 0, daysUsedGEfour = 0, UsedLTfour = 0, UsedDaysin = 0, LeakUsedDay = 0;

                using (DataContext db = new DataContext())
                {
                    // Picks the largest collected id that has day rows. Example: imports 7, 9 and
                    // 12 where only 7 and 9 have rows give 9. With no match FirstOrDefault yields
                    // 0, and the list below stays empty.
                    int lastMatchingImportId = db.STRDaySumTable
                                 .Where(r => latestImportIds.Contains(r.ImportId))
                                 .OrderByDescending(r => r.ImportId)
                                 .Select(r => r.ImportId)
                                 .FirstOrDefault();

                    Console.WriteLine(lastMatchingImportId);

                    List<SDCSVsRead.STR> matchingStrs = new List<SDCSVsRead.STR>();

                    // 0 is taken to mean no import matched, so the second query is skipped.
                    if (lastMatchingImportId != 0)
                    {
                        var matchingStrQuery = db.STRDaySumTable
                        .Where(r => r.ImportId == lastMatchingImportId);

                        List<SDCSVsRead.STR> matchingStrs1 = matchingStrQuery.ToList();

                        Console.WriteLine(matchingStrs1);
                        matchingStrs = matchingStrs1;
                        Console.WriteLine(matchingStrs);



                    }
                    // One row per day of the chosen import, so the row count is the Days Used
                    // figure.
                    daysUsed = matchingStrs.Count;

                    // Both arrays are sized for every row. UsedDaysin and LeakUsedDay advance once
                    // per row, so both arrays end up completely filled.
                    float[] ArrPress = new float[daysUsed];
                    float[] ArrLeak = new float[daysUsed];


                    // With no rows nothing below runs, and every compliance label keeps its
                    // previous text.
                    if (daysUsed > 0)
                    {
                        // The minimum is seeded with a real value instead of 0 so the comparison
                        // below can find it; the maximum starts at 0, which suits non-negative
                        // usage.
                        shortestUse = matchingStrs[0].AvgUsed;
                        foreach (var row in matchingStrs)
                        {
                            totalAI += row.AI;
                            totalHI += row.HI;
                            totalAHI += row.AHI;
                            totalOAI += row.OAI;
                            totalCAI += row.CAI;
                            totalRERA += row.RERA;
                            totalSNI += row.SNI;
                            totalODI += row.ODI;
                            totalAvgUsed += row.AvgUsed;
                            // 240 minutes splits the days at four hours, since AvgUsed is divided
                            // by 60 to show hours. Each day falls in exactly one of the two
                            // counts, so together they equal daysUsed.
                            if (row.AvgUsed >= 240)
                            {
                                daysUsedGEfour++;
                            }
                            if (row.AvgUsed < 240)
                            {
                                UsedLTfour++;
                            }

                            // Example: uses of 300, 420 and 180 give a longest of 420 and a
                            // shortest of 180.
                            if (longestUse < row.AvgUsed)
                            {
                                longestUse = row.AvgUsed;
                            }

                            if (shortestUse > row.AvgUsed)
                            {
                                shortestUse = row.AvgUsed;
                            }
                            // Each day's pressure and leak go into the same slot of their arrays;
                            // both counters stay equal to the row's position.
                            ArrPress[UsedDaysin++] = row.Pressure;
                            ArrLeak[LeakUsedDay++] = row.LeakRate;

                        }

                        // The index labels show sums over all days, not averages. Example: an AHI
                        // of 2, 3 and 5 on three days shows 10.
                        AITxtBox.Content = totalAI.ToString();
                        HITxtbox.Content = totalHI.ToString();
                        AHITxtbox.Content = totalAHI.ToString();
                        OAITxtbox.Content = totalOAI.ToString();
                        CAITxtbox.Content = totalCAI.ToString();
                        RERATxtbox.Content = totalRERA.ToString();
                        SNITxtbox.Content = totalSNI.ToString();
                        ODITxtbox.Content = totalODI.ToString();

                        DaysUsedLBL.Content = daysUsed.ToString();
                        // daysUsed is above zero in this branch, so there is no division by zero.
                        // Example: 300, 420 and 180 minutes total 900; 900 / 3 = 300 and 300 / 60
                        // = 5, shown as 5.0 Hrs.
                        float avghr = totalAvgUsed / daysUsed / 60;
                        AvgDailyLBL.Content = avghr.ToString("0.0") + "  Hrs";
                        UsedGEfourLBL.Content = daysUsedGEfour.ToString();
                        UsedLTfourLBL.Content = UsedLTfour.ToString();
                        // Example: a longest use of 510 minutes shows as 8.5 Hrs.
                        LongDailyLBL.Content = (longestUse / 60).ToString("0.0") + "  Hrs";
                        ShortDailyLBL.Content = (shortestUse / 60).ToString("0.0") + "  Hrs";


                        // Starts at 0, so the result is the largest pressure, or 0 when no value
                        // is positive.
                        float maxApp = 0;
                        for (int i = 0; i < UsedDaysin; i++)
                        {
                            if (ArrPress[i] > maxApp)
                            {
                                maxApp = ArrPress[i];
                            }
                        }
                        // Only unit codes 0 and 1 are handled; any other code leaves the label
                        // unchanged.
                        if (GlobalUnit.GetPunit() == 0)  //for cmh20
                        {
                            PressureMaxTxt.Content = maxApp.ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1) //for hpa
                        {
                            // Example: a maximum of 12 cmH2O shows as about 11.76, written with
                            // the float's default formatting rather than a fixed number of
                            // decimals.
                            PressureMaxTxt.Content = (maxApp * hpa).ToString();
                        }



                        // Same maximum search as for pressure, over the leak array.
                        float maxLeak = 0;
                        for (int i = 0; i < LeakUsedDay; i++)
                        {
                            if (ArrLeak[i] > maxLeak)
                            {
                                maxLeak = ArrLeak[i];
                            }
                        }
                        if (GlobalUnit.GetLunit() == 0)  //for l/min
                        {
                            LeakMaxTxt.Content = maxLeak.ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1) //for l/sec
                        {
                            // Example: a maximum leak of 30 L/min shows as 0.5.
                            LeakMaxTxt.Content = (maxLeak / lsc).ToString();
                        }





                        // The median of the day pressures; daysUsed > 0 here.
                        float medianPress = ReviewStatisticsUC.MedianCalc(ArrPress);
                        // The row title is set together with the value, so title and value always
                        // name the same unit.
                        if (GlobalUnit.GetPunit() == 0)  //for cmh20
                        {
                            pressurelab.Content = "Pressure (cmH2O) ";
                            PressMedianTxt.Content = medianPress.ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1) //for hpa
                        {
                             pressurelab.Content = "Pressure (hPa) ";
                            PressMedianTxt.Content = (medianPress * hpa).ToString();
                        }

                        // Same median treatment for leak, converted by division instead of
                        // multiplication.
                        float medianLeak = ReviewStatisticsUC.MedianCalc(ArrLeak);
                        if (GlobalUnit.GetLunit() == 0)  //for l/min
                        {
                            leaklbl.Content = "Leak (L/min) ";
                            LeakMedianTxt.Content = medianLeak.ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1) //for l/sec
                        {
                            leaklbl.Content = "Leak (L/sec) ";
                            LeakMedianTxt.Content = (medianLeak/lsc).ToString();
                        }

                        // ComfortCalc returns the most frequent daily value; in the hPa branch
                        // that single value is converted, not the array.
                        if (GlobalUnit.GetPunit() == 0)  //for cmh20
                        {
                            ComfortPressTxt.Content = ComfortCalc(ArrPress).ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1) //for hpa
                        {
                            ComfortPressTxt.Content = (ComfortCalc(ArrPress) * hpa).ToString();
                        }

                        if (GlobalUnit.GetLunit() == 0)  //for l/min
                        {
                            ComfortLeakTxt.Content = ComfortCalc(ArrLeak).ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1) //for l/sec
                        {
                            ComfortLeakTxt.Content = (ComfortCalc(ArrLeak) / lsc).ToString();
                        }
                    }

                }







            }
            catch (Exception ex)
            {
                // Logged only. No message reaches the user, and the report shows whatever the
                // labels held before.
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Returns the value that occurs most often, counting exact float equality. Example: 10,
        /// 12, 10, 11 gives 10. When counts tie, the winner follows the dictionary's enumeration
        /// order, because OrderByDescending keeps that order for equal counts. An empty array
        /// leaves the dictionary empty and First throws InvalidOperationException; both callers
        /// only pass arrays built inside their daysUsed &gt; 0 branch.
        /// </summary>
        public float ComfortCalc(float[] myarray)
        {
            float mostCommonValue;

            Dictionary<float, int> frequencyMap = new Dictionary<float, int>();

            foreach (float val in myarray)
            {
                if (frequencyMap.ContainsKey(val))
                {
                    frequencyMap[val]++;
                }
                else
                {
                    frequencyMap[val] = 1;
                }
            }

            mostCommonValue = frequencyMap.OrderByDescending(kv => kv.Value).First().Key;

            return mostCommonValue;
        }

        
        /// <summary>
        /// Shows the patient's therapy settings from the last matching row of the whole settings
        /// table and turns its Mode id into a name through ModeConfig. Every settings row is read
        /// and filtered in memory. When the patient has no row, it only writes a console message
        /// and the labels stay as they were. Exceptions are reduced to their message on the
        /// console.
        /// </summary>
        public void therapysettings(int patid)
            {
                try
                {
            {
                
                    
                int targetPatientId = patid;
                using (DataContext db = new DataContext())
                {

                    // ToList never returns null, so the null test below cannot fail; Any decides
                    // whether the table had rows at all.
                    SettingVal = db.SettingsTable.ToList();
                    if (SettingVal != null && SettingVal.Any())
                    {
                        // The query sets no ordering, so "last" is the last matching row in the
                        // order the database returned the table.
                        SettingsTable lastRow = SettingVal.LastOrDefault(row => row.PatientId == targetPatientId);

                        if (lastRow != null)
                        {
                  
                        Console.WriteLine(lastRow);
                      
                            // A second context used only for the mode lookup. ModeNames stays
                            // loaded for the name search that follows.
                            using (DataContext dbContext = new DataContext())
                            {
                                ModeNames = dbContext.ModeConfig.ToList();
                             
                                Console.WriteLine(ModeNames);
                            }
                            // Is null when no ModeConfig Id equals the stored Mode, and the label
                            // then shows nothing. RenderToPDF then prints an empty mode too.
                            string modename = ModeNames.FirstOrDefault(m => m.Id == lastRow.Mode)?.ModeName;


                            ModeLBL.Content = modename;
                            // The numbers are placed into Content as they are; RenderToPDF later
                            // prints them through ToString.
                            MinPressLBL.Content = lastRow.MinPressure;
                            MaxPressLBL.Content = lastRow.MaxPressure;
                            MaxRampLBL.Content = lastRow.MaxRamp;

                        }
                        else
                        {
                            Console.WriteLine("No matching row found for the given patient ID.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("No settings data available.");
                    }

                        


            }
            }




                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        /// <summary>
        /// Shows the settings written for one import: the patient's rows whose WriteDate text
        /// equals importeddate exactly, so a date written in another format finds nothing. The last
        /// such row fills the same labels as therapysettings. With none, the labels keep their
        /// earlier values. ModeNames is reloaded either way.
        /// </summary>
        public void periodtherapy(int patid,string importeddate)
        {
            try
            {
                int targetPatientId = patid;
                using (DataContext db = new DataContext())
                {
                    // The filter runs in the database. Because it is a string equality test, the
                    // caller must pass importeddate in the same form as WriteDate.
                    SettingVal = db.SettingsTable.Where(s => s.PatientId == patid && s.WriteDate == importeddate).ToList();
                        Console.WriteLine(SettingVal);
                    // SettingVal already holds only this patient's rows, so the predicate matches
                    // every row and LastOrDefault takes the last one returned.
                    SettingsTable lastRow = SettingVal.LastOrDefault(row => row.PatientId == targetPatientId);
                    Console.WriteLine(lastRow);
                    using (DataContext dbContext = new DataContext())
                    {
                        ModeNames = dbContext.ModeConfig.ToList();
                        
                        Console.WriteLine(ModeNames);
                    }

                    // No row for the date leaves the mode and pressure labels with whatever the
                    // previous report wrote.
                    if (lastRow != null)
                    {
                        string modename = ModeNames.FirstOrDefault(m => m.Id == lastRow.Mode)?.ModeName;

                        ModeLBL.Content = modename;
                        MinPressLBL.Content = lastRow.MinPressure;
                        MaxPressLBL.Content = lastRow.MaxPressure;
                        MaxRampLBL.Content = lastRow.MaxRamp;

                    }
                }




            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Computes the same compliance figures as reportcompliance, but for the imports whose
        /// ImportDate text equals importeddate. It also sets the static sdate and edate from that
        /// import's first and last day rows, so periodwisereport's charts use the period's range.
        /// The pressure and leak titles end in a colon here. Exceptions go to the console.
        /// </summary>
        public void periodcompliance(int patid, string importeddate)
        {

            try
            {
                using (DataContext db = new DataContext())
                {
                    // Exact string match on ImportDate, so only imports stored with exactly this
                    // text are taken.
                    var Importdetails = db.ImportTable
            .Where(r => r.PatientId == patid && r.ImportDate == importeddate)
            .OrderByDescending(r => r.ImportDate)
            .ToList();
                    Console.WriteLine(Importdetails);
                    if (Importdetails != null)
                    {
                        // Only this period's import counts, not the ones reportcompliance collected.
                        latestImportIds.Clear();

                        foreach (var importDetail in Importdetails)
                        {

                            latestImportIds.Add(importDetail.ImportId);
                        }

                        Console.WriteLine(latestImportIds);
                    }

                }
                float totalAI = 0, totalHI = 0, totalAHI = 0, totalOAI = 0, totalCAI = 0, totalRERA = 0, totalSNI = 0, totalODI = 0, totalAvgUsed = 0;
                float longestUse = 0, shortestUse = 0;
                int daysUsed = 0, daysUsedGEfour = 0, UsedLTfour = 0, UsedDaysin = 0, LeakUsedDay = 0;

                using (DataContext db = new DataContext())
                {
                    // Same choice as in reportcompliance: the highest id in the now one-date list
                    // that has day rows, or 0 when none has any.
                    int lastMatchingImportId = db.STRDaySumTable
                                 .Where(r => latestImportIds.Contains(r.ImportId))
                                 .OrderByDescending(r => r.ImportId)
                                 .Select(r => r.ImportId)
                                 .FirstOrDefault();

                    Console.WriteLine(lastMatchingImportId);

                    List<SDCSVsRead.STR> matchingStrs = new List<SDCSVsRead.STR>();

                    if (lastMatchingImportId != 0)
                    {
                        var matchingStrQuery = db.STRDaySumTable
                        .Where(r => r.ImportId == lastMatchingImportId);

                        List<SDCSVsRead.STR> matchingStrs1 = matchingStrQuery.ToList();

                        Console.WriteLine(matchingStrs1);
                        matchingStrs = matchingStrs1;
                        Console.WriteLine(matchingStrs);
                    }
                    daysUsed = matchingStrs.Count;

                    // Takes the first and last rows in the order the query returned them. With no
                    // rows, indexing throws ArgumentOutOfRangeException and the catch logs it;
                    // sdate, edate and every compliance label then keep their previous values.
                    sdate = DateTime.Parse(matchingStrs[0].DateTimeMarked);
                    edate = DateTime.Parse(matchingStrs[daysUsed-1].DateTimeMarked);

                    float[] ArrPress = new float[daysUsed];
                    float[] ArrLeak = new float[daysUsed];


                    // Always true once the two lines above have succeeded, since they already
                    // needed at least one row.
                    if (daysUsed > 0)
                    {
                        // As in reportcompliance, the minimum starts from a real value and the
                        // maximum from 0.
                        shortestUse = matchingStrs[0].AvgUsed;
                        foreach (var row in matchingStrs)
                        {

                            totalAI += row.AI;
                            totalHI += row.HI;
                            totalAHI += row.AHI;
                            totalOAI += row.OAI;
                            totalCAI += row.CAI;
                            totalRERA += row.RERA;
                            totalSNI += row.SNI;
                            totalODI += row.ODI;
                            totalAvgUsed += row.AvgUsed;
                            // The four-hour split again: each day is counted exactly once in the
                            // two counters.
                            if (row.AvgUsed >= 240)
                            {
                                daysUsedGEfour++;
                            }
                            if (row.AvgUsed < 240)
                            {
                                UsedLTfour++;
                            }

                            if (longestUse < row.AvgUsed)
                            {
                                longestUse = row.AvgUsed;
                            }

                            if (shortestUse > row.AvgUsed)
                            {
                                shortestUse = row.AvgUsed;
                            }
                            ArrPress[UsedDaysin++] = row.Pressure;
                            ArrLeak[LeakUsedDay++] = row.LeakRate;
                        }

                        AITxtBox.Content = totalAI.ToString();
                        HITxtbox.Content = totalHI.ToString();
                        AHITxtbox.Content = totalAHI.ToString();
                        OAITxtbox.Content = totalOAI.ToString();
                        CAITxtbox.Content = totalCAI.ToString();
                        RERATxtbox.Content = totalRERA.ToString();
                        SNITxtbox.Content = totalSNI.ToString();
                        ODITxtbox.Content = totalODI.ToString();

                        DaysUsedLBL.Content = daysUsed.ToString();
                        // Example: 480 and 360 minutes over 2 days give 840 / 2 / 60 = 7.0 Hrs.
                        float avghr = totalAvgUsed / daysUsed / 60;
                        AvgDailyLBL.Content = avghr.ToString("0.0") + "  Hrs";
                        UsedGEfourLBL.Content = daysUsedGEfour.ToString();
                        UsedLTfourLBL.Content = UsedLTfour.ToString();
                        LongDailyLBL.Content = (longestUse / 60).ToString("0.0") + "  Hrs";
                        ShortDailyLBL.Content = (shortestUse / 60).ToString("0.0") + "  Hrs";


                        float maxApp = 0;
                        for (int i = 0; i < UsedDaysin; i++)
                        {
                            if (ArrPress[i] > maxApp)
                            {
                                maxApp = ArrPress[i];
                            }
                        }
                        // Only codes 0 and 1 set the label; other codes leave it unchanged.
                        if (GlobalUnit.GetPunit() == 0)  //for cmh20
                        {
                            PressureMaxTxt.Content = maxApp.ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1) //for hpa
                        {
                            PressureMaxTxt.Content = (maxApp * hpa).ToString();
                        }



                        float maxLeak = 0;
                        for (int i = 0; i < LeakUsedDay; i++)
                        {
                            if (ArrLeak[i] > maxLeak)
                            {
                                maxLeak = ArrLeak[i];
                            }
                        }
                        if (GlobalUnit.GetLunit() == 0)  //for l/min
                        {
                            LeakMaxTxt.Content = maxLeak.ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1) //for l/sec
                        {
                            LeakMaxTxt.Content = (maxLeak / lsc).ToString();
                        }


                        // The median of the period's day pressures, converted below when hPa is
                        // selected.
                        float medianPress = ReviewStatisticsUC.MedianCalc(ArrPress);
                        if (GlobalUnit.GetPunit() == 0)  //for cmh20
                        {
                            pressurelab.Content = "Pressure (cmH2O) :";
                            PressMedianTxt.Content = medianPress.ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1) //for hpa
                        {
                            pressurelab.Content = "Pressure (hPa) :";
                            PressMedianTxt.Content = (medianPress * hpa).ToString();
                        }




                        float medianLeak = ReviewStatisticsUC.MedianCalc(ArrLeak);
                        if (GlobalUnit.GetLunit() == 0)  //for l/min
                        {
                            leaklbl.Content = "Leak (L/min) :";
                            LeakMedianTxt.Content = medianLeak.ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1) //for l/sec
                        {
                            leaklbl.Content = "Leak (L/sec) :";
                            LeakMedianTxt.Content = (medianLeak / lsc).ToString();
                        }
                        // ComfortCalc gets the full arrays; it cannot see an empty array here
                        // because daysUsed > 0.
                        if (GlobalUnit.GetPunit() == 0)  //for cmh20
                        {
                            ComfortPressTxt.Content = ComfortCalc(ArrPress).ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1) //for hpa
                        {
                            ComfortPressTxt.Content = (ComfortCalc(ArrPress) *hpa).ToString();
                        }

                        if (GlobalUnit.GetLunit() == 0)  //for l/min
                        {
                            ComfortLeakTxt.Content = ComfortCalc(ArrLeak).ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1) //for l/sec
                        {
                            // Divided by lsc, like the other leak figures.
                            ComfortLeakTxt.Content = (ComfortCalc(ArrLeak)/lsc).ToString();
                        }

                    }

                }







            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Builds the report for one import date, and the order of calls matters. Setting
        /// myimportdate first makes patientreport fill only the details. periodtherapy and
        /// periodcompliance then fill the labels and set sdate and edate. Only after that are the
        /// dates copied for the charts. The charts take ptid, which patientreport has just set to
        /// patid.
        /// </summary>
        public void periodwisereport(int patid, string importeddate)
        {
            // The value stays set afterwards, so a later patientreport call on this instance also
            // skips the latest-import path until someone resets it to an empty string.
            myimportdate=importeddate;
            patientreport(patid);//for details
            periodtherapy(patid, importeddate);
            periodcompliance(patid, importeddate);
            // Read after periodcompliance, so the charts cover the period's first to last day row;
            // if that call failed, the previous range is used.
            var startdate = sdate;
            var enddate = edate;
            CreateBarChart1(ptid, startdate, enddate);
            CreateBarChart2(ptid, startdate, enddate);
            CreateBarChart3(ptid, startdate, enddate);
            CreateBarChart4(ptid, startdate, enddate);
            CreateBarChart5(ptid, startdate, enddate);
            CreateBarChart6(ptid, startdate, enddate);
        }
        
        /// <summary>
        /// Draws the AHI chart: one bar per MM/dd label, using the AHI of the first day row with
        /// that label from the newest import that has rows in the inclusive range. Before choosing,
        /// it appends all of the patient's import ids to latestImportIds. With no matching rows the
        /// chart is cleared and set to 125 high; otherwise it is 250 high. Bars sit at x = 0, 1, 2
        /// and so on, with the date labels set as ticks at the same positions.
        /// </summary>
        public void CreateBarChart1(int patientId, DateTime startDate, DateTime endDate)
        {
            using (DataContext dbContext = new DataContext())
            {
                

                // Appends to the shared list, so each chart refresh adds the ids again.
                var Importdetails = dbContext.ImportTable
         .Where(r => r.PatientId == patientId)
         .OrderByDescending(r => r.ImportDate)
         .ToList();
                Console.WriteLine(Importdetails);
                if (Importdetails != null)
                {

                    foreach (var importDetail in Importdetails)
                    {

                        latestImportIds.Add(importDetail.ImportId);
                    }

                    Console.WriteLine(latestImportIds);
                }
            }

            using (DataContext db = new DataContext())
            {
                // AsEnumerable brings STRDaySumTable into memory, so the join with ImportTable and
                // the DateTime.Parse range test run as LINQ to Objects rather than in the
                // database. A row counts when its import belongs to the patient and its parsed
                // time lies within startDate..endDate inclusive. The highest such ImportId is
                // chosen, or 0 when there is none.
                int lastMatchingImportId = db.STRDaySumTable
                    .AsEnumerable()
                    .Join(
                        db.ImportTable,
                        str => str.ImportId,
                        imp => imp.ImportId,
                        (str, imp) => new { str, imp }
                    )
                    .Where(c => latestImportIds.Contains(c.str.ImportId) &&
                                c.imp.PatientId == patientId &&
                                DateTime.Parse(c.str.DateTimeMarked) >= startDate &&
                                DateTime.Parse(c.str.DateTimeMarked) <= endDate)
                    .OrderByDescending(c => c.str.ImportId)
                    .Select(c => c.str.ImportId)
                    .FirstOrDefault();

                Console.WriteLine(lastMatchingImportId);

                List<SDCSVsRead.STR> matchingStrs = new List<SDCSVsRead.STR>();

                // 0 means nothing matched, so no second query is made and the list stays empty.
                if (lastMatchingImportId != 0)
                {
                    var matchingStrs1 = db.STRDaySumTable
                        .Where(r => r.ImportId == lastMatchingImportId).ToList();

                    Console.WriteLine(matchingStrs1);
                    matchingStrs = matchingStrs1;
                    Console.WriteLine(matchingStrs);
                }

                // Counts every row of the chosen import, including rows outside the range, because
                // the range filter comes next.
                dateAhis = matchingStrs.Count;

                if (dateAhis > 0)
                {

                    // Rows of the chosen import outside startDate..endDate are dropped. An import
                    // is chosen if any one of its rows falls in range, so some of its other rows
                    // may be removed here.
                    var matchingData = matchingStrs
                        .Where(entry =>

                        {
                            DateTime dateTime = DateTime.Parse(entry.DateTimeMarked);
                            return dateTime >= startDate && dateTime <= endDate;
                        })
                        .ToList();

                    // Distinct and the GroupBy below both keep the order in which labels first
                    // appear, so label i and bar i refer to the same day.
                    var formattedDates = matchingData
                        .Select(entry => DateTime.Parse(entry.DateTimeMarked).ToString("MM/dd"))
                        .Distinct()
                        .ToList();

                    var avaPlot1 = this.Find<AvaPlot>("AvaPlot1");
                    avaPlot1.Plot.Clear();
               
                    avaPlot1.Configuration.ScrollWheelZoom = false;

                    // Rows that share an MM/dd label form one group. The label has no year, so the
                    // same day in two different years ends up in one group.
                    var groupedData = matchingData.GroupBy(entry => DateTime.Parse(entry.DateTimeMarked).ToString("MM/dd")).ToList();

                    // Takes the first row's AHI for each label instead of a sum or an average.
                    // Example: two rows with the same label and AHI 3 and 5 plot a bar of 3.
                    float[] AHIs = groupedData.Select(group => group.First().AHI).ToArray();

                    double[] doubleArray = Array.ConvertAll(AHIs, x => (double)x);
                    double[] xAxisValues = Enumerable.Range(0, formattedDates.Count).Select(i => (double)i).ToArray();

                    // AddBar given only values places the bars at 0, 1, 2 and so on, which the
                    // ticks set below line up with.
                    var plt1 = avaPlot1.Plot.AddBar(doubleArray);
                    // The width is in axis units, so each bar is a thin stroke against the 1.0
                    // spacing between days.
                    plt1.BarWidth = .1;
                    avaPlot1.Height = 250;
                    plt1.FillColor = System.Drawing.ColorTranslator.FromHtml("#AF9582");

                    // Replaces the numeric ticks with the date labels at the bar positions.
                    avaPlot1.Plot.XTicks(xAxisValues, formattedDates.ToArray());

                    avaPlot1.Refresh();
                }
                else
                {
                    // Empty state: the plot is cleared, ticks go back to automatic positions
                    // instead of date labels, and the height is halved.
                    var avaPlot1 = this.Find<AvaPlot>("AvaPlot1");

                    avaPlot1.Plot.Clear();

                    avaPlot1.Plot.XAxis.AutomaticTickPositions();
                    avaPlot1.Height = 125;
                   avaPlot1.Configuration.ScrollWheelZoom = false;
                    avaPlot1.Refresh();






                }
            }
        }
        /// <summary>
        /// Draws the pressure chart in the same way as the AHI chart, with two differences. It
        /// collects the patient's import ids into a local list instead of latestImportIds. Each bar
        /// is the sum of Pressure over every row that shares the date label. When the hPa unit is
        /// active it sets the axis caption to "(hPa)" and multiplies the value array by hpa.
        /// </summary>
        public void CreateBarChart2(int patientId, DateTime startDate, DateTime endDate)
        {
            using (DataContext dbContext = new DataContext())
            {
                var importIds = dbContext.ImportTable
         .Where(import => import.PatientId == patientId)
         .OrderByDescending(import => import.ImportDate)
         .Select(import => import.ImportId)
         .ToList();

                // Same in-memory join and inclusive range test as in CreateBarChart1, using the
                // local id list.
                int lastMatchingImportId = dbContext.STRDaySumTable
             .AsEnumerable()
             .Join(
                 dbContext.ImportTable,
                 str => str.ImportId,
                 imp => imp.ImportId,
                 (str, imp) => new { str, imp }
             )
             .Where(c => importIds.Contains(c.str.ImportId) &&
                         c.imp.PatientId == patientId &&
                         DateTime.Parse(c.str.DateTimeMarked) >= startDate &&
                         DateTime.Parse(c.str.DateTimeMarked) <= endDate)
             .OrderByDescending(c => c.str.ImportId)
             .Select(c => c.str.ImportId)
             .FirstOrDefault();

                // With no match the id is 0, so this asks for rows with ImportId 0; an empty
                // result takes the empty-chart branch.
                var matchingStrs = dbContext.STRDaySumTable
                .Where(str => str.ImportId == lastMatchingImportId)
                .ToList();
                if (matchingStrs.Count == 0)
                {
                    var avaPlot2 = this.Find<AvaPlot>("AvaPlot2");
                    avaPlot2.Plot.Clear();

                    avaPlot2.Plot.XAxis.AutomaticTickPositions();
                    avaPlot2.Height = 125;
                    avaPlot2.Configuration.ScrollWheelZoom = false;
                    avaPlot2.Refresh();
                }
                else
                {
                        // Grouping after the range filter makes the keys the in-range day labels,
                        // in the order they first appear.
                        var groupedData = matchingStrs
                            .Where(str => DateTime.Parse(str.DateTimeMarked) >= startDate && DateTime.Parse(str.DateTimeMarked) <= endDate)
                            .GroupBy(str => DateTime.Parse(str.DateTimeMarked).ToString("MM/dd"))
                            .ToList();

                        var formattedDates = groupedData.Select(group => group.Key).ToList();

                        var avaPlot2 = this.Find<AvaPlot>("AvaPlot2");
                        avaPlot2.Configuration.ScrollWheelZoom = false;
                        avaPlot2.Plot.Clear();
                        avaPlot2.Height = 250;
                        double[] xAxisValues = Enumerable.Range(0, formattedDates.Count).Select(i => (double)i).ToArray();

                        avaPlot2.Plot.XTicks(xAxisValues, formattedDates.ToArray());

                        // Each label's value is the sum of Pressure for the import's rows that
                        // carry that label. Example: rows of 8 and 9 with the same label give a
                        // bar of 17.
                        double[] pressureValues = formattedDates.Select(date =>
                            (double)matchingStrs
                                .Where(s => DateTime.Parse(s.DateTimeMarked).ToString("MM/dd") == date) // Compare formatted dates
                                .Sum(s => s.Pressure)
                        ).ToArray();
                        var plt2 = avaPlot2.Plot.AddBar(pressureValues);
                        plt2.BarWidth = .1;
                        plt2.FillColor = System.Drawing.ColorTranslator.FromHtml("#35375A");
                        // Only unit code 1 changes the caption; for any other code the caption
                        // keeps the text it already has.
                        if (GlobalUnit.GetPunit() == 1)
                        {
                            presslab.Text = "(hPa)";
                            for (int i = 0; i < pressureValues.Length; i++)
                            {
                                pressureValues[i] *= hpa;
                            }
                        }
                  
                        avaPlot2.Refresh();
                    }
                }
        }
        /// <summary>
        /// Draws the total-usage chart: the sum of TotalDuration for each date label, from the
        /// newest in-range import among the ids in latestImportIds. It therefore relies on
        /// CreateBarChart1 or a compliance method having filled that list first. The empty and
        /// drawn states match the other charts.
        /// </summary>
        public void CreateBarChart3(int patientId, DateTime startDate, DateTime endDate)
        {
            using (DataContext dbContext = new DataContext())
            {
                var importIds = dbContext.ImportTable
                    .Where(import => import.PatientId == patientId)
                    .OrderByDescending(import => import.ImportDate)
                    .Select(import => import.ImportId)
                    .ToList();

                // As in the other charts, the join and the date test run in memory over the whole
                // day-summary table.
                int lastMatchingImportId = dbContext.STRDaySumTable
                  .AsEnumerable()
                    .Join(
                        dbContext.ImportTable,
                        str => str.ImportId,
                        imp => imp.ImportId,
                        (str, imp) => new { str, imp }
                    )
                    .Where(c => latestImportIds.Contains(c.str.ImportId) &&
                                c.imp.PatientId == patientId &&
                                DateTime.Parse(c.str.DateTimeMarked) >= startDate &&
                                DateTime.Parse(c.str.DateTimeMarked) <= endDate)
                    .OrderByDescending(c => c.str.ImportId)
                    .Select(c => c.str.ImportId)
                    .FirstOrDefault();


                var matchingStrs = dbContext.STRDaySumTable
                    .Where(str => str.ImportId == lastMatchingImportId)
                    .ToList();
                if (matchingStrs.Count == 0)
                {
                    var avaPlot3 = this.Find<AvaPlot>("AvaPlot3");
                    avaPlot3.Plot.Clear();

                    avaPlot3.Plot.XAxis.AutomaticTickPositions();
                    avaPlot3.Height = 125;
                    avaPlot3.Configuration.ScrollWheelZoom = false;
                    avaPlot3.Refresh();
                }
                else
                {
                    var groupedData = matchingStrs
                        .Where(str => DateTime.Parse(str.DateTimeMarked) >= startDate && DateTime.Parse(str.DateTimeMarked) <= endDate)
                        .GroupBy(str => DateTime.Parse(str.DateTimeMarked).ToString("MM/dd"))
                        .ToList();

                    var formattedDates = groupedData.Select(group => group.Key).ToList();

                    var avaPlot3 = this.Find<AvaPlot>("AvaPlot3");
                    avaPlot3.Plot.Clear();
                    avaPlot3.Configuration.ScrollWheelZoom = false;
                    avaPlot3.Height = 250;
                    double[] xAxisValues = Enumerable.Range(0, formattedDates.Count).Select(i => (double)i).ToArray();

                    avaPlot3.Plot.XTicks(xAxisValues, formattedDates.ToArray());

                    // Example: two rows with TotalDuration 200 and 100 that share a label give a
                    // bar of 300.
                    double[] usageValues = formattedDates.Select(date =>
                    (double)matchingStrs
                        .Where(s => DateTime.Parse(s.DateTimeMarked).ToString("MM/dd") == date) // Compare formatted dates
                        .Sum(s => s.TotalDuration)
                        ).ToArray();

                    var plt3 = avaPlot3.Plot.AddBar(usageValues);
                    plt3.BarWidth = .1;
                    plt3.FillColor = System.Drawing.ColorTranslator.FromHtml("#8AC16D");

                    avaPlot3.Refresh();
                }
            }
        }
        /// <summary>
        /// Draws the leak chart: the sum of LeakRate for each date label, from the newest in-range
        /// import among the patient's ids, collected into a local list. When the L/sec unit is
        /// active, the axis caption changes and the values are divided by lsc.
        /// </summary>
        public void CreateBarChart4(int patientId, DateTime startDate, DateTime endDate)
        {
            using (DataContext dbContext = new DataContext())
            {
                var importIds = dbContext.ImportTable
                    .Where(import => import.PatientId == patientId)
                    .OrderByDescending(import => import.ImportDate)
                    .Select(import => import.ImportId)
                    .ToList();

                int lastMatchingImportId = dbContext.STRDaySumTable
                    .AsEnumerable()
                    .Join(
                        dbContext.ImportTable,
                        str => str.ImportId,
                        imp => imp.ImportId,
                        (str, imp) => new { str, imp }
                    )
                    .Where(c => importIds.Contains(c.str.ImportId) &&
                                c.imp.PatientId == patientId &&
                                DateTime.Parse(c.str.DateTimeMarked) >= startDate &&
                                DateTime.Parse(c.str.DateTimeMarked) <= endDate)
                    .OrderByDescending(c => c.str.ImportId)
                    .Select(c => c.str.ImportId)
                    .FirstOrDefault();


                var matchingStrs = dbContext.STRDaySumTable
                    .Where(str => str.ImportId == lastMatchingImportId)
                    .ToList();
                if (matchingStrs.Count == 0)
                {
                    var avaPlot4 = this.Find<AvaPlot>("AvaPlot4");
                    avaPlot4.Plot.Clear();

                    avaPlot4.Plot.XAxis.AutomaticTickPositions();
                    avaPlot4.Height = 125;
                    avaPlot4.Configuration.ScrollWheelZoom = false;
                    avaPlot4.Refresh();
                   
                }
                else
                {
                    var groupedData = matchingStrs
                        .Where(str => DateTime.Parse(str.DateTimeMarked) >= startDate && DateTime.Parse(str.DateTimeMarked) <= endDate)
                        .GroupBy(str => DateTime.Parse(str.DateTimeMarked).ToString("MM/dd"))
                        .ToList();

                    var formattedDates = groupedData.Select(group => group.Key).ToList();

                    var avaPlot4 = this.Find<AvaPlot>("AvaPlot4");
                    avaPlot4.Plot.Clear();
                    avaPlot4.Configuration.ScrollWheelZoom = false;
                    avaPlot4.Height = 250;
                    double[] xAxisValues = Enumerable.Range(0, formattedDates.Count).Select(i => (double)i).ToArray();

                    avaPlot4.Plot.XTicks(xAxisValues, formattedDates.ToArray());


                    // Sums LeakRate over the import's rows that carry the label, in the same way
                    // as the pressure chart.
                    double[] leakRateValues = formattedDates.Select(date =>
                    (double)matchingStrs
                        .Where(s => DateTime.Parse(s.DateTimeMarked).ToString("MM/dd") == date) // Compare formatted dates
                        .Sum(s => s.LeakRate)
                        ).ToArray();

                    var plt4 = avaPlot4.Plot.AddBar(leakRateValues);
                    plt4.BarWidth = .1;
                    plt4.FillColor = System.Drawing.ColorTranslator.FromHtml("#2E6165");
                    // Example: a bar summing to 120 L/min becomes 2 when L/sec is selected, and
                    // the caption switches to "(L/sec)".
                    if (GlobalUnit.GetLunit() == 1)  //for l/sec
                    {
                        leaktxt.Text = "(L/sec)";
                        for (int i = 0; i < leakRateValues.Length; i++)
                        {
                            leakRateValues[i] /= lsc;
                        }
                    }
                    avaPlot4.Refresh();
                }
            }
        }
        /// <summary>
        /// Draws the therapy-session chart: the sum of SleepDuration for each date label. Unlike
        /// charts 2 to 4, it first replaces matchingStrs with its in-range rows only, so the sums
        /// include only rows inside startDate..endDate. It takes labels from Distinct rather than
        /// GroupBy, which gives the same first-seen order. The import is chosen from
        /// latestImportIds.
        /// </summary>
        public void CreateBarChart5(int patientId, DateTime startDate, DateTime endDate)
        {
            using (DataContext dbContext = new DataContext())
            {
                var importIds = dbContext.ImportTable
                    .Where(import => import.PatientId == patientId)
                    .OrderByDescending(import => import.ImportDate)
                    .Select(import => import.ImportId)
                    .ToList();

                int lastMatchingImportId = dbContext.STRDaySumTable
                    .AsEnumerable()
                    .Join(
                        dbContext.ImportTable,
                        str => str.ImportId,
                        imp => imp.ImportId,
                        (str, imp) => new { str, imp }
                    )
                    .Where(c => latestImportIds.Contains(c.str.ImportId) &&
                                c.imp.PatientId == patientId &&
                                DateTime.Parse(c.str.DateTimeMarked) >= startDate &&
                                DateTime.Parse(c.str.DateTimeMarked) <= endDate)
                    .OrderByDescending(c => c.str.ImportId)
                    .Select(c => c.str.ImportId)
                    .FirstOrDefault();

                var matchingStrs = dbContext.STRDaySumTable
                   .Where(str => str.ImportId == lastMatchingImportId)
                   .ToList();
                if (matchingStrs.Count == 0)
                {
                    var avaPlot5 = this.Find<AvaPlot>("AvaPlot5");
                    avaPlot5.Plot.Clear();

                    avaPlot5.Plot.XAxis.AutomaticTickPositions();
                    avaPlot5.Height = 125;
                    avaPlot5.Configuration.ScrollWheelZoom = false;
                    avaPlot5.Refresh();
                }
                else
                {
                    // Overwrites the list, so the per-label sums below only see rows inside the
                    // range.
                    matchingStrs = matchingStrs
                        .Where(str => DateTime.Parse(str.DateTimeMarked) >= startDate && DateTime.Parse(str.DateTimeMarked) <= endDate)
                        .ToList();

                    var formattedDates = matchingStrs
                        .Select(str => DateTime.Parse(str.DateTimeMarked).ToString("MM/dd"))
                        .Distinct()
                        .ToList();

                    var avaPlot5 = this.Find<AvaPlot>("AvaPlot5");
                    avaPlot5.Plot.Clear();
                    avaPlot5.Configuration.ScrollWheelZoom = false;
                    avaPlot5.Height = 250;
                    double[] xAxisValues = Enumerable.Range(0, formattedDates.Count).Select(i => (double)i).ToArray();
                    avaPlot5.Plot.XTicks(xAxisValues, formattedDates.ToArray());
                    // Example: session rows of 90 and 150 that share a label give a bar of 240.
                    double[] sessionValues = formattedDates.Select(date =>
                        (double)matchingStrs
                            .Where(s => DateTime.Parse(s.DateTimeMarked).ToString("MM/dd") == date)
                            .Sum(s => s.SleepDuration)
                    ).ToArray();
                    var plt5 = avaPlot5.Plot.AddBar(sessionValues);
                    plt5.BarWidth = .1;
                    plt5.FillColor = System.Drawing.ColorTranslator.FromHtml("#FDAA6F");

                    avaPlot5.Refresh();
                }
            }
        }
        /// <summary>
        /// Draws the pulse-rate chart with the same steps as the session chart: the import is
        /// chosen from latestImportIds, rows are narrowed to the range, and PulseRate is summed for
        /// each date label.
        /// </summary>
        public void CreateBarChart6(int patientId, DateTime startDate, DateTime endDate)
        {
            using (DataContext dbContext = new DataContext())
            {
                var importIds = dbContext.ImportTable
                    .Where(import => import.PatientId == patientId)
                    .OrderByDescending(import => import.ImportDate)
                    .Select(import => import.ImportId)
                    .ToList();


                int lastMatchingImportId = dbContext.STRDaySumTable
                    .AsEnumerable()
                    .Join(
                        dbContext.ImportTable,
                        str => str.ImportId,
                        imp => imp.ImportId,
                        (str, imp) => new { str, imp }
                    )
                    .Where(c => latestImportIds.Contains(c.str.ImportId) &&
                                c.imp.PatientId == patientId &&
                                DateTime.Parse(c.str.DateTimeMarked) >= startDate &&
                                DateTime.Parse(c.str.DateTimeMarked) <= endDate)
                    .OrderByDescending(c => c.str.ImportId)
                    .Select(c => c.str.ImportId)
                    .FirstOrDefault();

                var matchingStrs = dbContext.STRDaySumTable
                .Where(str => str.ImportId == lastMatchingImportId)
                .ToList();
                
                if (matchingStrs.Count == 0)
                {
                    var avaPlot6 = this.Find<AvaPlot>("AvaPlot6");
                    avaPlot6.Plot.Clear();

                    avaPlot6.Plot.XAxis.AutomaticTickPositions();
                    avaPlot6.Height = 125;
                    avaPlot6.Configuration.ScrollWheelZoom = false;
                    avaPlot6.Refresh();
                }
                else
                {
                    // The range filter runs before labels and sums are built, as in
                    // CreateBarChart5.
                    matchingStrs = matchingStrs
                        .Where(str => DateTime.Parse(str.DateTimeMarked) >= startDate && DateTime.Parse(str.DateTimeMarked) <= endDate)
                        .ToList();

                    var formattedDates = matchingStrs
                        .Select(str => DateTime.Parse(str.DateTimeMarked).ToString("MM/dd"))
                        .Distinct()
                        .ToList();

                    var avaPlot6 = this.Find<AvaPlot>("AvaPlot6");
                    avaPlot6.Configuration.ScrollWheelZoom = false;
                    avaPlot6.Plot.Clear();
                    avaPlot6.Height = 250;
                    double[] xAxisValues = Enumerable.Range(0, formattedDates.Count).Select(i => (double)i).ToArray();
                    avaPlot6.Plot.XTicks(xAxisValues, formattedDates.ToArray());

                    // Sums PulseRate across rows that share a label; a label with a single row
                    // gives a bar equal to that row's value.
                    double[] pulseRateValues = formattedDates.Select(date =>
                     (double)matchingStrs
                         .Where(s => DateTime.Parse(s.DateTimeMarked).ToString("MM/dd") == date) // Compare formatted dates
                         .Sum(s => s.PulseRate)
                     ).ToArray();
                    var plt6 = avaPlot6.Plot.AddBar(pulseRateValues);
                    plt6.BarWidth = .1;
                    plt6.FillColor = System.Drawing.ColorTranslator.FromHtml("#882568");

                    avaPlot6.Refresh();
                }
            }
        }
      

        /// <summary>
        /// Copies the alpha, red, green and blue channels one to one from an Avalonia colour into a
        /// System.Drawing colour.
        /// </summary>
        private System.Drawing.Color ToSystemDrawingColor(Avalonia.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        /// <summary>
        /// Sets only the static sdate and edate. It first appends all of the patient's imports to
        /// latestImportIds. It then takes the first and last day rows, in returned order, of the
        /// newest import with day rows among those ids. No label changes. With no rows, the index
        /// throws, the catch prints the message and both dates keep their earlier values.
        /// </summary>
        public void readmycompliance(int patid)
        {
            try
            {
                using (DataContext db = new DataContext())
                {
                    var Importdetails = db.ImportTable
            .Where(r => r.PatientId == patid)
            .OrderByDescending(r => r.ImportDate)
            .ToList();
                    Console.WriteLine(Importdetails);
                    if (Importdetails != null)
                    {

                        foreach (var importDetail in Importdetails)
                        {

                            latestImportIds.Add(importDetail.ImportId);
                        }

                        Console.WriteLine(latestImportIds);
                    }
                }
                using (DataContext db = new DataContext())
                {
                    // The highest id in the shared list that has day rows; ids appended by earlier
                    // calls count as well, so they must belong to this patient for the result to
                    // be this patient's.
                    int lastMatchingImportId = db.STRDaySumTable
                                 .Where(r => latestImportIds.Contains(r.ImportId))
                                 .OrderByDescending(r => r.ImportId)
                                 .Select(r => r.ImportId)
                                 .FirstOrDefault();

                    Console.WriteLine(lastMatchingImportId);

                    List<SDCSVsRead.STR> matchingStrs = new List<SDCSVsRead.STR>();

                    if (lastMatchingImportId != 0)
                    {
                        var matchingStrQuery = db.STRDaySumTable
                        .Where(r => r.ImportId == lastMatchingImportId);

                        List<SDCSVsRead.STR> matchingStrs1 = matchingStrQuery.ToList();

                        Console.WriteLine(matchingStrs1);
                        matchingStrs = matchingStrs1;
                        Console.WriteLine(matchingStrs);
                    }
                    // Printed only; the count also gives the index of the last row, used on the
                    // next lines.
                    int daysUsed = matchingStrs.Count;
                    Console.WriteLine(daysUsed);
                    sdate = DateTime.Parse(matchingStrs[0].DateTimeMarked);
                    edate = DateTime.Parse(matchingStrs[daysUsed-1].DateTimeMarked);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }



        /// <summary>
        /// Writes "Page n of total" at footerX, and at pageHeight − footerY, in the graphics'
        /// current coordinate space. A negative footerY pushes the text below pageHeight. Page 3's
        /// −25 puts it at about 824 points (799.2 + 25) on an unscaled page, while pages 1 and 2
        /// pass −2440 or −2450 in their scaled spaces.
        /// </summary>
        private void RenderFooter(XGraphics gfx, double pageWidth, double pageHeight, int pageNumber, int totalPages, double footerX, double footerY, double fontSize, double textMargin)
        {

            var pageText = $"Page {pageNumber} of {totalPages}";
            var font1 = new PdfSharp.Drawing.XFont("Calibri", fontSize);
            var footerColor = PdfSharp.Drawing.XBrushes.Black;

            double textY = pageHeight - footerY;

            // Draw the footer text at the specified position
            gfx.DrawString(pageText, font1, footerColor, footerX, textY);

        }

        /// <summary>
        /// Writes the fixed generated-by text using the same position rule as RenderFooter, once
        /// per page. Page 1 uses x −240, page 2 uses x 65 and page 3 uses x 20, each measured in
        /// that page's own coordinate space.
        /// </summary>
        private void RenderFooters(XGraphics gfx, double pageWidth, double pageHeight, double footerX, double footerY, double fontSize)
        {
            string footerText = "Generated by iMatrix vX.X.X \n Powered by BELBENEX";
            var footerFont = new PdfSharp.Drawing.XFont("Calibri", fontSize);
            var footerColor = PdfSharp.Drawing.XBrushes.Black;

            // Calculate the desired Y position
            double textY = pageHeight - footerY;

            // Draw the footer text at the specified position
            gfx.DrawString(footerText, footerFont, footerColor, footerX, textY);
        }
        /// <summary>
        /// Whole years since dob: subtract the years, then take one off if this year's birthday is
        /// still ahead. Example: someone born late in a year and checked early in a year 24 years
        /// later gives 24 at first, but moving today back 24 years lands before the birthday, so
        /// the result is 23. DateTime.MinValue, used when the date of birth does not parse, gives
        /// the current year minus one.
        /// </summary>
        private int CalculateAge(DateTime dob)
        {
            DateTime today = DateTime.Today;

            int age = today.Year - dob.Year;
            if (dob > today.AddYears(-age))
            {
                age--;
            }

            return age;
        }

        /// <summary>
        /// Draws three stacked lines. The full name goes in the large size at (headerX, headerY).
        /// "PID: …" goes one large font size lower, and gender and age one small size below that.
        /// Example for page 3: name at y 20, PID at 33, gender and age at 44.
        /// </summary>
        private void RenderHeader(XGraphics gfx, double pageWidth, double pageHeight, string fullName, string patientId, string gender, int age, double headerX, double headerY, double bigFontSize, double smallFontSize)
        {

            var boldFont = new PdfSharp.Drawing.XFont("Calibri", bigFontSize);
            var smallFont = new PdfSharp.Drawing.XFont("Calibri", smallFontSize);
            var headerColor = PdfSharp.Drawing.XBrushes.Black;



            gfx.DrawString(fullName, boldFont, headerColor, headerX, headerY);


            double pidY = headerY + bigFontSize;
            gfx.DrawString("PID: " + patientId, smallFont, headerColor, headerX, pidY);


            double genderAgeY = pidY + smallFontSize;
            gfx.DrawString($"{gender}, {age} years", smallFont, headerColor, headerX, genderAgeY);

        }

        /// <summary>
        /// Builds a three-page PDF from the labels on screen, saves it as PatientReport.pdf in the
        /// working directory and opens it. Page 1 is drawn by RenderToPDF under the grid-derived
        /// scale and offset. Page 2 holds the summary header, therapy dates, legend and six
        /// regenerated chart images under the same scale. Page 3 is unscaled and holds the
        /// diagnostic comment, the date and a rule. Footers, the doctor block on page 1 and the
        /// patient headers on pages 2 and 3 are added after all three pages exist.
        /// </summary>
        private void GeneratePDF_Click(object sender, RoutedEventArgs e)
        {
            // Without the grid there is nothing to scale the pages from, so no PDF is made.
            if (contentGrid == null)
            {
                return;
            }
            // Each page is set to A4, PdfSharp 1.x's default size; PdfSharp 6 takes Letter in some
            // regions. pdfPageWidth and pdfPageHeight only feed the layout arithmetic.
            PdfSharp.Pdf.PdfDocument pdfDocument = new PdfSharp.Pdf.PdfDocument();
            PdfSharp.Pdf.PdfPage page = pdfDocument.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            PdfSharp.Drawing.XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
            // Makes code-page encodings available on .NET Core, where only a few are built in; the
            // WinAnsi font options on the next line depend on the Windows-1252 code page.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // This 20-point font draws nothing itself; it is only used later to measure the date
            // line on page 3.
            PdfSharp.Drawing.XFont font = new PdfSharp.Drawing.XFont("Calibri", 20, PdfSharp.Drawing.XFontStyleEx.Regular, new PdfSharp.Drawing.XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.WinAnsi));



            // 8.3 × 72 = 597.6 points wide and 11.1 × 72 = 799.2 points high.
            double pdfPageWidth = PdfSharp.Drawing.XUnit.FromInch(8.3);
            double pdfPageHeight = PdfSharp.Drawing.XUnit.FromInch(11.1);
            // Calculate scaling factors


            double scaleX = pdfPageWidth / contentGrid.Bounds.Width;
            // The footers of pages 1 and 2 are drawn down to pdfPageHeight + 2450 in scaled units,
            // so a shorter grid is scaled as if it were that tall.
            double scaleY = pdfPageHeight / Math.Max(contentGrid.Bounds.Height, pdfPageHeight + 2450);
            // Using the smaller factor keeps the aspect ratio. For example, a 1200 × 3600 grid
            // gives scaleX 0.498 and scaleY 0.222, so 0.222 is used. The offset on the next lines
            // centres the scaled grid and then shifts it 200 units right.
            double scale = Math.Min(scaleX, scaleY);

            // Scale the grid content to match the page dimensions
            gfx.ScaleTransform(scale, scale);

            // Calculate offset to center content on the page
            PdfSharp.Drawing.XUnit offsetX = (pdfPageWidth - (contentGrid.Bounds.Width * scale)) / 2 + 200;
            // Because scale is at most pdfPageHeight divided by the grid height, the scaled grid
            // never exceeds the page height, so this offset is never negative.
            PdfSharp.Drawing.XUnit offsetY = (pdfPageHeight - (contentGrid.Bounds.Height * scale)) / 2;

            // Translate content to center it on the page
            gfx.TranslateTransform(offsetX, offsetY);




            double footerY = 20;
            // Render page 1
            RenderToPDF(gfx, contentGrid, 0, 0, contentGrid.Bounds.Width, contentGrid.Bounds.Height / 2, true);



            // Add a new page for page 2
            PdfSharp.Pdf.PdfPage page2 = pdfDocument.AddPage();
            page2.Size = PdfSharp.PageSize.A4;
            // Page 2 starts with a fresh graphics object, so it has none of page 1's transforms.
            PdfSharp.Drawing.XGraphics gfx2 = PdfSharp.Drawing.XGraphics.FromPdfPage(page2);
            // Page 2 gets the same scale as page 1 but no translation, so its coordinates start at
            // the top-left corner of the page.
            gfx2.ScaleTransform(scale, scale);

            // false selects the summary layout: header, therapy dates and chart images as well as
            // the legend.
            RenderSummaryPageContent(gfx2, pdfPageWidth, pdfPageHeight, false);


            PdfSharp.Pdf.PdfPage page3 = pdfDocument.AddPage();
            page3.Size = PdfSharp.PageSize.A4;
            // Page 3 has no transform, so its numbers are plain points on the A4 page.
            PdfSharp.Drawing.XGraphics gfx3 = PdfSharp.Drawing.XGraphics.FromPdfPage(page3);

            double leftRectX = 50; // X-coordinate (from left side of the page)
            double leftRectY = 55; // Y-coordinate (from top of the page)
            double leftRectWidth = 500; // Width of the rectangle
            double leftRectHeight = 15; // Height of the rectangle

            double textMargin = 0;
            PdfSharp.Drawing.XColor lightBlue = PdfSharp.Drawing.XColor.FromArgb(100, 181, 246); // RGB values for a light blue color
            // A 500 × 15 point band at (50, 55) carries the section title.
            gfx3.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(lightBlue), leftRectX, leftRectY, leftRectWidth, leftRectHeight);

            // Draw a transparent rectangle inside the light blue rectangle
            gfx3.DrawRectangle(PdfSharp.Drawing.XBrushes.Transparent, leftRectX + textMargin, leftRectY, leftRectWidth - 2 * textMargin, leftRectHeight);


            double textPaddingLeft = 5; // Adjust as needed
            double textPaddingTop = 1; // Adjust as needed
            double textWidth = leftRectWidth - 2 * textMargin;
            double textHeight = leftRectHeight;



            // Draw the section title
            string text = "DIAGNOSTICS COMMENTS";
            PdfSharp.Drawing.XFont font1 = new PdfSharp.Drawing.XFont("Calibri", 8);

            // The title box is inset 5 points from the band's left edge and 1 point from its top.
            PdfSharp.Drawing.XRect textRect = new PdfSharp.Drawing.XRect(leftRectX + textMargin + textPaddingLeft, leftRectY + textPaddingTop, textWidth, textHeight);
            gfx3.DrawString(text, font1, PdfSharp.Drawing.XBrushes.White, textRect, PdfSharp.Drawing.XStringFormats.TopLeft);

            string logoPath = "BELBENEX/iMatrix.png";
            // The logo path is relative to the working directory. FromFile throws when the file is
            // missing, and that exception leaves this handler before anything is saved.
            using (PdfSharp.Drawing.XImage logoImage = PdfSharp.Drawing.XImage.FromFile(logoPath))
            {
                double logoWidth = 100;
                double logoHeight = 30;
                double logoX = 30; // Adjust as needed
                double logoY = 10; // Adjust as needed

                gfx3.DrawImage(logoImage, logoX, logoY, logoWidth, logoHeight);
            }
            // Calculate the rectangle position and size for diagnostic comment
            double startX = 25; // X-coordinate of the top-left corner of the rectangle
            double startY = 80; // Y-coordinate of the top-left corner of the rectangle
            double rectWidth = 1100; // Width of the rectangle
            double rectHeight = 35; // Height of the rectangle

            // Draw a rectangle as a background for displaying comments
            PdfSharp.Drawing.XRect rect = new PdfSharp.Drawing.XRect(startX, startY, rectWidth, rectHeight);
            // White fill behind the comment, drawn before the text so the text stays on top.
            gfx3.DrawRectangle(PdfSharp.Drawing.XBrushes.White, rect);

            // Your comment text
            string commentText =  commentsTextBlock.Text ?? "";

            // Set up formatting options
            double paddingX = 25; // Horizontal padding for text inside the rectangle
            double padding = 5; // Vertical padding for text inside the rectangle
            double textWidth11 = rectWidth - 2 * paddingX;
            double textHeight1 = rectHeight - 2 * padding;
            PdfSharp.Drawing.XFont font2 = new PdfSharp.Drawing.XFont("Calibri", 10); // Font for the comment text

            // Draw the comment text onto the PDF page
            PdfSharp.Drawing.XRect textRect11 = new PdfSharp.Drawing.XRect(startX + paddingX, startY + padding, textWidth11, textHeight1);
            // DrawString with a rectangle and TopLeft anchors the text at the box's corner;
            // XGraphics.DrawString does not wrap, so a long comment stays on one line.
            gfx3.DrawString(commentText, font2, PdfSharp.Drawing.XBrushes.Black, textRect11, PdfSharp.Drawing.XStringFormats.TopLeft);


            // Get current date
            DateTime currentDate = DateTime.Now;
            // MMMM gives the full month name in the current culture.
            string formattedDate = currentDate.ToString("MMMM dd, yyyy"); // Change format as needed





            // Draw the date on the third page
            PdfSharp.Drawing.XFont dateFont = new PdfSharp.Drawing.XFont("Calibri", 10); // Adjust font size as needed
            PdfSharp.Drawing.XUnit dateX = 50; // Adjust date position as needed
            PdfSharp.Drawing.XUnit dateBottomMargin = 50;
            // 300 − 50 − the height of the text measured with the 20-point font, so the date's
            // baseline sits somewhat above y 250.
            PdfSharp.Drawing.XUnit dateY = 300 - dateBottomMargin - (gfx3.MeasureString("Date: " + formattedDate, font).Height);

            gfx3.DrawString("Date: " + formattedDate, dateFont, PdfSharp.Drawing.XBrushes.Black, dateX, dateY);


            // Calculate the position of the line
            PdfSharp.Drawing.XUnit centerY = 810;
            PdfSharp.Drawing.XUnit startX1 = 0;
            // pdfPageWidth is 597.6, slightly wider than A4's 595 points, so the rule runs across
            // the full page.
            PdfSharp.Drawing.XUnit lineLength = pdfPageWidth - 0; // Define your desired line length here

            PdfSharp.Drawing.XUnit endX = lineLength;
            PdfSharp.Drawing.XUnit lineThickness = 1;
            // Set line color for the top line
            PdfSharp.Drawing.XPen topLinePen = new PdfSharp.Drawing.XPen(lightBlue, lineThickness); // Change the color and thickness as needed

            // Draw the line
            gfx3.DrawLine(topLinePen, startX1, centerY, endX, centerY);


            // Fixed at three, matching the three AddPage calls above.
            int totalPages = 3;

            // Pages 1 and 2 use large offsets and a font size of 25 because their graphics are
            // scaled down; page 3 uses plain points.
            RenderFooter(gfx, pdfPageWidth, pdfPageHeight, 1, totalPages, 1650, -2450, 25, 0);
            RenderFooter(gfx2, pdfPageWidth, pdfPageHeight, 2, totalPages, 1980, -2440, 25, 0);
            RenderFooter(gfx3, pdfPageWidth, pdfPageHeight, 3, totalPages, 520, -25, 7, 0);

            RenderFooters(gfx, pdfPageWidth, pdfPageHeight, -240, -2450, 30);
            RenderFooters(gfx2, pdfPageWidth, pdfPageHeight, 65, -2440, 30);
            RenderFooters(gfx3, pdfPageWidth, pdfPageHeight, 20, -25, 9);



            using (DataContext dbContext = new DataContext())
            {
                // Takes the first doctor row in database order; with none, the doctor block is
                // skipped.
                Doctor dr = dbContext.Doctor
                    
                 .FirstOrDefault();

                if (dr != null)
                {
                    // Null fields come out as empty lines, because interpolation writes null as an
                    // empty string.
                    string doctorText = $"{dr.Name}\n{dr.Specialisation}\n{dr.PhoneNo}\n{dr.Qualification}";
                    // Draw labels
                    PdfSharp.Drawing.XFont labelFont = new PdfSharp.Drawing.XFont("Calibri", 40, XFontStyleEx.Bold); 
                    // x is pdfPageWidth − 250 = 347.6 in page 1's scaled space, and each line is
                    // centred across a box 2800 wide.
                    PdfSharp.Drawing.XRect rect11 = new PdfSharp.Drawing.XRect(pdfPageWidth- 250, 50, 2800, pdfPageHeight - 100);


                    PdfSharp.Drawing.XBrush brush = PdfSharp.Drawing.XBrushes.SkyBlue; // You can set the desired brush color

                    // Split the text into lines
                    string[] lines = doctorText.Split('\n');

                    // Initialize the vertical position
                    double yPos = 50;

                    // Iterate through each line and draw it
                    foreach (var line in lines)
                    {
                        // Drawn on page 1's graphics. yPos grows by the font's line height, so
                        // each of the four lines starts below the one before.
                        gfx.DrawString(line, labelFont, brush, rect11, XStringFormats.TopCenter);
                        yPos += labelFont.GetHeight(); // Increment vertical position
                        rect11 = new PdfSharp.Drawing.XRect(pdfPageWidth - 250, yPos, 2800, pdfPageHeight - 100);
                    }


                }
            }

            // The header reads back the labels filled by patientreport; a null Content becomes an
            // empty string.
            string pidText = PatientidLBL.Content?.ToString() ?? "";

            string fullName = FullnameLBL.Content?.ToString() ?? "";
            string gender = GenderLBL.Content?.ToString() ?? "";
            string dobText = (DobLBL.Content?.ToString() ?? string.Empty);

            // DobLBL holds either the database value or "--". "--" fails TryParse and falls back
            // to MinValue.
            if (!DateTime.TryParse(dobText, out DateTime dob))
            {
                dob = DateTime.MinValue; // Set a default value if parsing fails
            }





            int age = CalculateAge(dob);

            // Page 2 places the header at (1700, 100) in scaled units with 50 and 44 point fonts;
            // page 3 places it at (450, 20) in points with 13 and 11.
            RenderHeader(gfx2, pdfPageWidth, pdfPageHeight, fullName, pidText, gender, age, 1700, 100, 50, 44);
            RenderHeader(gfx3, pdfPageWidth, pdfPageHeight, fullName, pidText, gender, age, 450, 20, 13, 11);



            string outputFilePath = "PatientReport.pdf";
            // Overwrites any earlier file of the same name; Save throws if the file is locked, and
            // then no viewer is started.
            pdfDocument.Save(outputFilePath);

            // Save the document
            pdfDocument.Close();


            // UseShellExecute hands the file name to the operating system, which opens it with the
            // program associated with .pdf files.
            ProcessStartInfo psi = new ProcessStartInfo(outputFilePath)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        /// <summary>
        /// Draws page 2's title band and logo in scaled units. The band is 1800 × 65 and light
        /// blue, at (220, 250), with "SUMMARY" in white. The logo sits at (150, 80) and is sized
        /// 350 × 100, read from the same relative path as on the other pages.
        /// </summary>
        private void RenderSummaryHeader(XGraphics gfx, double pageWidth, double pageHeight)
        {
            // Title
            PdfSharp.Drawing.XFont headerFont = new PdfSharp.Drawing.XFont("Calibri", 28, PdfSharp.Drawing.XFontStyleEx.Regular, new PdfSharp.Drawing.XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.WinAnsi));

            // Draw  title rect

            string title = "SUMMARY";
            double rectWidth = 1800;
            double rectHeight = 65;
            double rectX = 200;
            double rectY = 250;
            double textMargin = 20;
            double rectPadding = 0;
            double textPadding = 10; // Adjust as needed
            double textOffsetY = 35;

            // Draw the rectangle
            PdfSharp.Drawing.XColor lightBlue = PdfSharp.Drawing.XColor.FromArgb(100, 181, 246);
            // The band runs from y 250 to 315; the title's baseline goes at (230, 295), inside it.
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(lightBlue), rectX + textMargin, rectY, rectWidth, rectHeight);

            // Draw summary title inside the light blue rectangle
            gfx.DrawString(title, headerFont, PdfSharp.Drawing.XBrushes.White, rectX + textMargin + textPadding, rectY + textOffsetY + 10);

            // Draw logo
            string logoPath = "BELBENEX/iMatrix.png";
            using (PdfSharp.Drawing.XImage logoImage = PdfSharp.Drawing.XImage.FromFile(logoPath))
            {
                double logoWidth = 350;
                double logoHeight = 100;
                double logoX = 150; // Adjust as needed
                double logoY = 80; // Adjust as needed

                gfx.DrawImage(logoImage, logoX, logoY, logoWidth, logoHeight);
            }
        }
        /// <summary>
        /// Draws page 2's body. With renderOnFirstPage false it adds the header, the therapy start
        /// and end dates from PatientProfileUC.readmycompliance, and six chart images stacked from
        /// y 400. The legend from RenderTextBlocks is drawn in both cases. Making the images calls
        /// the six CreateBarChart methods for the seven days up to now, which also redraws the
        /// on-screen charts with that range.
        /// </summary>
        private void RenderSummaryPageContent(XGraphics gfx, double pageWidth, double pageHeight, bool renderOnFirstPage)
        {

            PdfSharp.Drawing.XFont dateTimerFont = new PdfSharp.Drawing.XFont("Calibri", 28);
            if (!renderOnFirstPage)
            {
                RenderSummaryHeader(gfx, pageWidth, pageHeight);
            }
            if (!renderOnFirstPage)
            {
                var profile = new PatientProfileUC();
                     // A new PatientProfileUC is created only for this query. Its readmycompliance
                     // returns a pair whose Item1 and Item2 are printed as the start and end
                     // dates.
                     var therapyDates =profile.readmycompliance(ptid);
                double dateY = 350;

                double rightMargin = 20; // Adjust as needed
                // x = pageWidth − 20 − the width of the end-date string; the start-date string is
                // drawn from that point.
                double rectX = pageWidth - rightMargin - gfx.MeasureString("Therapy End Date: " + therapyDates.Item1, dateTimerFont).Width;
                double dateX1 = rectX - 0;


                gfx.DrawString("Therapy Start Date: " + therapyDates.Item1, dateTimerFont, PdfSharp.Drawing.XBrushes.Black, dateX1, dateY);


                double rectX11 = pageWidth - rightMargin - gfx.MeasureString("Therapy End Date: " + therapyDates.Item2, dateTimerFont).Width;
                // The end date goes 380 units right of its own right-aligned position, on the same
                // baseline as the start date.
                double dateX111 = rectX11 + 380;


                gfx.DrawString("Therapy End Date: " + therapyDates.Item2, dateTimerFont, PdfSharp.Drawing.XBrushes.Black, dateX111, dateY);

            }



            RenderTextBlocks(gfx, pageWidth, pageHeight);



            if (!renderOnFirstPage)
            {
                double spacing = 20;
                double chartWidth = 1500; // Adjust as needed
                double chartHeight = 430; // Adjust as needed
                double chartX = pageWidth / 2 + 100;
                double chartY = 400; // Adjust as needed
                // The range runs from DateTime.Now.AddDays(-7) to now, whatever sdate and edate
                // the screen used.
                string[] imagePaths = CreateAndSaveBarChartImage(ptid, DateTime.Now.AddDays(-7), DateTime.Now);

                // Images come in chart 1 to chart 6 order, each 430 high with 20 between them, so
                // their tops fall at 400, 850, 1300, 1750, 2200 and 2650.
                for (int i = 0; i < imagePaths.Length; i++)
                {
                    using (PdfSharp.Drawing.XImage chartImage = PdfSharp.Drawing.XImage.FromFile(imagePaths[i]))
                    {
                        // Draw the image onto the PDF page
                        gfx.DrawImage(chartImage, chartX, chartY, chartWidth, chartHeight);

                        // Adjust the Y position for the next image to the bottom of the current image plus spacing
                        chartY += chartHeight + spacing;
                    }
                }




            }
        }


        /// <summary>
        /// Draws the legend column for page 2's charts: a title, a grey unit line and a coloured
        /// swatch for each chart. The swatch colours match the fill colours set in CreateBarChart1
        /// to CreateBarChart6. Titles sit at x 250 and at y 600, 1100, 1550, 1950, 2350 and 2750. A
        /// sky-blue separator follows at y 3200, from x −150 to 3250. The pressure and leak
        /// captions treat any unit code other than 1 as cmH2O or L/min.
        /// </summary>
        private void RenderTextBlocks(XGraphics gfx, double pageWidth, double pageHeight)
        {
            double blockHeight = 24; // Adjust as needed
            // blockHeight doubles as the font size, so every legend line is 24 units tall.
            PdfSharp.Drawing.XFont blockFont1 = new PdfSharp.Drawing.XFont("Calibri", blockHeight, PdfSharp.Drawing.XFontStyleEx.Regular, new PdfSharp.Drawing.XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.WinAnsi));
            double textX = 250;
            double textY = 600;

            gfx.DrawString("AHI", blockFont1, PdfSharp.Drawing.XBrushes.Black, textX + 60, textY);
            gfx.DrawString("Events/Hours", blockFont1, PdfSharp.Drawing.XBrushes.Gray, textX+20, textY + 40);

            // Draw the rectangle as a dot indicator
            double dotSize = 28; // Adjust as needed
            double dotHeight = 10;
            double dotX = textX + 55; // Adjust this value to center the dot horizontally
            double dotY = textY + 60;
            PdfSharp.Drawing.XColor dotColor = PdfSharp.Drawing.XColor.FromArgb(175, 149, 130); // RGB values for #AF9582
            PdfSharp.Drawing.XRect dotRect = new PdfSharp.Drawing.XRect(dotX, dotY, dotSize, dotHeight);
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(dotColor), dotRect);

            double textY1 = textY + 500;
            gfx.DrawString("Pressure", blockFont1, PdfSharp.Drawing.XBrushes.Black, textX + 35, textY1);
            // Matches the caption CreateBarChart2 sets on screen for the same unit code.
            gfx.DrawString(GlobalUnit.GetPunit() == 1 ? "(hPa)" : "(cmH2O)", blockFont1, PdfSharp.Drawing.XBrushes.Gray, textX + 30, textY1 + 35);

            // Draw the rectangle as a dot indicator
            double dotSize1 = 28; // Adjust as needed
            double dotHeight1 = 10;
            double dotX1 = textX + 55; // Adjust this value to center the dot horizontally
            double dotY1 = textY1 + 55;
            PdfSharp.Drawing.XColor dotColor1 = PdfSharp.Drawing.XColor.FromArgb(53, 55, 90); // RGB values for #35375A
            PdfSharp.Drawing.XRect dotRect1 = new PdfSharp.Drawing.XRect(dotX1, dotY1, dotSize1, dotHeight1);
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(dotColor1), dotRect1);

            double textY2 = textY1 + 450;
            gfx.DrawString("Total Usage", blockFont1, PdfSharp.Drawing.XBrushes.Black, textX + 15, textY2);
            gfx.DrawString("Hours", blockFont1, PdfSharp.Drawing.XBrushes.Gray, textX + 50, textY2+35);

            // Draw the rectangle as a dot indicator
            double dotSize2 = 28; // Adjust as needed
            double dotHeight2 = 10;
            double dotX2 = textX + 55; // Adjust this value to center the dot horizontally
            double dotY2 = textY2 + 55;
            PdfSharp.Drawing.XColor dotColor2 = PdfSharp.Drawing.XColor.FromArgb(138, 193, 109); // RGB values for #8AC16D
            PdfSharp.Drawing.XRect dotRect2 = new PdfSharp.Drawing.XRect(dotX2, dotY2, dotSize2, dotHeight2);
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(dotColor2), dotRect2);

            double textY3 = textY2 + 400;
            // Only code 1 gives L/sec, matching the divisor used in CreateBarChart4.
            gfx.DrawString(GlobalUnit.GetLunit() == 1 ? "Leak (L/sec)" : "Leak (L/min)", blockFont1, PdfSharp.Drawing.XBrushes.Black, textX, textY3);
            gfx.DrawString("Hours", blockFont1, PdfSharp.Drawing.XBrushes.Gray, textX + 30, textY3 + 35);

            double dotSize3 = 28; // Adjust as needed
            double dotHeight3 = 10;
            double dotX3 = textX + 40; // Adjust this value to center the dot horizontally
            double dotY3 = textY3 + 55;
            PdfSharp.Drawing.XColor dotColor3 = PdfSharp.Drawing.XColor.FromArgb(46, 97, 101); // RGB values for #2E6165
            PdfSharp.Drawing.XRect dotRect3 = new PdfSharp.Drawing.XRect(dotX3, dotY3, dotSize3, dotHeight3);
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(dotColor3), dotRect3);

            double textY4 = textY3 + 400;
            gfx.DrawString("Therapy Session", blockFont1, PdfSharp.Drawing.XBrushes.Black, textX-10, textY4);
            gfx.DrawString("Hours", blockFont1, PdfSharp.Drawing.XBrushes.Gray, textX + 40, textY4 + 35);

            double dotSize4 = 28; // Adjust as needed
            double dotHeight4 = 10;
            double dotX4 = textX + 50; // Adjust this value to center the dot horizontally
            double dotY4 = textY4 + 55;
            PdfSharp.Drawing.XColor dotColor4 = PdfSharp.Drawing.XColor.FromArgb(253, 170, 111); // RGB values for #FDAA6F
            PdfSharp.Drawing.XRect dotRect4 = new PdfSharp.Drawing.XRect(dotX4, dotY4, dotSize4, dotHeight4);
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(dotColor4), dotRect4);

            double textY5 = textY4 + 400;
            gfx.DrawString("Pulse Rate", blockFont1, PdfSharp.Drawing.XBrushes.Black, textX - 10, textY5);
            gfx.DrawString("(BPM)", blockFont1, PdfSharp.Drawing.XBrushes.Gray, textX + 30, textY5 + 35);

            PdfSharp.Drawing.XColor dotColor5 = PdfSharp.Drawing.XColor.FromArgb(136, 37, 104); // RGB values for #882568
            // Reuses the pressure swatch's size, 28 × 10, placed 55 below the title like the
            // others.
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(dotColor5), textX + 55, textY5 + 55, dotSize1, dotHeight1);

            // Draw the separator line
            double centerY = textY4 + 850;
            double startX = textX - 400; // Adjust start X position as needed
            double endX = textX + 3000; // Adjust end X position as needed

            gfx.DrawLine(PdfSharp.Drawing.XPens.SkyBlue, startX, centerY, endX, centerY);
        }

        /// <summary>
        /// Redraws the six charts for the given range and saves each control's plot as a PNG in the
        /// working directory, overwriting chart1.png to chart6.png. The returned paths are in chart
        /// 1 to 6 order for RenderSummaryPageContent. The fields used here were found in the
        /// constructor and refer to the same controls the CreateBarChart methods look up by name.
        /// </summary>
        private string[] CreateAndSaveBarChartImage(int patientId, DateTime startDate, DateTime endDate)
        {

            // Call methods to create bar charts
            CreateBarChart6(patientId, startDate, endDate);
            CreateBarChart5(patientId, startDate, endDate);
            CreateBarChart4(patientId, startDate, endDate);
            CreateBarChart3(patientId, startDate, endDate);
            CreateBarChart2(patientId, startDate, endDate);
            // Chart 1 runs last here, so charts 3, 5 and 6 filter with latestImportIds as earlier
            // calls left it; chart 1 then appends the patient's ids once more.
            CreateBarChart1(patientId, startDate, endDate);



            // Path to save the chart images
            string imagePath1 = "chart1.png";
            string imagePath2 = "chart2.png";
            string imagePath3 = "chart3.png";
            string imagePath4 = "chart4.png";
            string imagePath5 = "chart5.png";
            string imagePath6 = "chart6.png";


     // Saved only after all six charts are rebuilt, so every file shows the new range.
     avaPlot6.Plot.SaveFig(imagePath6);
     avaPlot5.Plot.SaveFig(imagePath5);
     avaPlot4.Plot.SaveFig(imagePath4);
     avaPlot3.Plot.SaveFig(imagePath3);
     avaPlot2.Plot.SaveFig(imagePath2);
     avaPlot1.Plot.SaveFig(imagePath1);


            // Return the paths of the saved images
            return new[] { imagePath1, imagePath2, imagePath3, imagePath4, imagePath5, imagePath6 };
        }
        /// <summary>
        /// Draws page 1's content in the scaled space: the logo, the title, the PATIENT DETAILS
        /// block, THERAPY SETTINGS and COMPLIANCE REPORT with their label rows, then the leak and
        /// pressure lines and a separator. Every value comes from a label's Content, so the page
        /// shows what patientreport and the settings and compliance methods last wrote. x and y
        /// shift the layout; width positions the title and separator; height only moves the
        /// separator; withBackground only controls the therapy-settings band.
        /// </summary>
        private void RenderToPDF(XGraphics gfx, Grid contentGrid, double x, double y, double width, double height, bool withBackground)
        {


            // Draw logo

            string logoPath = "BELBENEX/iMatrix.png";
            using (PdfSharp.Drawing.XImage logoImage = PdfSharp.Drawing.XImage.FromFile(logoPath))
            {
                double logoWidth = 350;
                double logoHeight = 100;
                double logoX = -150; // Adjust as needed
                double logoY = 80; // Adjust as needed

                gfx.DrawImage(logoImage, logoX, logoY, logoWidth, logoHeight);
            }

            // Define font styles
            PdfSharp.Drawing.XFont boldFont = new PdfSharp.Drawing.XFont("Calibri", 28);
            PdfSharp.Drawing.XFont boldFont1 = new PdfSharp.Drawing.XFont("Calibri", 30);
            PdfSharp.Drawing.XFont headingFont = new PdfSharp.Drawing.XFont("Calibri", 45);
            // Draw report title
            PdfSharp.Drawing.XSize titleSize = gfx.MeasureString("Sleep Therapy Report", boldFont1);


            // Places the title so that its measured end lies 400 units left of x + width. The
            // measurement uses the 30-point font while the title is drawn at 45.
            double titleX = (x + width) + -400 - titleSize.Width;
            double titleY = y + 200; // Adjust as needed
            gfx.DrawString("Sleep Therapy Report", headingFont, PdfSharp.Drawing.XBrushes.Black, titleX, titleY);


            // Draw patient details heading
            double patientDetailsX = x - 100;
            double patientDetailsY = (y + 320);
            double rectAWidth = 1800; // Set the width of rectangle A
            double rectAHeight = 65; // Set the height of rectangle A
            // With y = 0 the band runs from 255 to 320, and its heading text sits 30 above the
            // band's bottom.
            double rectAY = patientDetailsY - rectAHeight;

            // Draw the rectangle A
            PdfSharp.Drawing.XColor lightBlue = PdfSharp.Drawing.XColor.FromArgb(100, 181, 246); // RGB values for a light blue color
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(lightBlue), patientDetailsX, rectAY, rectAWidth, rectAHeight);

            // Draw "PATIENT DETAILS" text inside the rectangle
            gfx.DrawString("PATIENT DETAILS", boldFont, PdfSharp.Drawing.XBrushes.White, patientDetailsX + 10, patientDetailsY - 30); // Adjust X offset as needed




            double Firstcoloum_x = x - 30;
            // Left-column rows start at y 460 and step by 50: name, gender, date of birth,
            // address.
            double Firstcoloum_y = y + 460;
            // In this column the caption sits at +0, the colon at +270 and the value at +290.
            double Secondcoloum_x = 200;




            gfx.DrawString("Patient Name", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x, Firstcoloum_y);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 70, Firstcoloum_y);
            // ToString on Content needs the label to hold a value, which patientreport ensures for
            // the details labels by writing "--" when a field is null.
            gfx.DrawString(FullnameLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 90, Firstcoloum_y);

            Firstcoloum_y += 50;
            gfx.DrawString("Gender", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x, Firstcoloum_y);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 70, Firstcoloum_y);
            gfx.DrawString(GenderLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 90, Firstcoloum_y);

            Firstcoloum_y += 50;
            gfx.DrawString("Date of Birth", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x, Firstcoloum_y);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 70, Firstcoloum_y);
            gfx.DrawString(DobLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 90, Firstcoloum_y);
            Firstcoloum_y += 50;
            gfx.DrawString("Address", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x, Firstcoloum_y);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 70, Firstcoloum_y);
            gfx.DrawString(PatientAddress.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Firstcoloum_x + Secondcoloum_x + 90, Firstcoloum_y);

            // Second column
            double secondFirstcoloum_x = x + 800;
            // The right column starts 15 higher, at 445, for patient id, phone, email and visit
            // date, again stepping by 50.
            double secondFirstcoloum_y = y + 445;
            double secondSecondcoloum_x = 200;
            gfx.DrawString("Patient ID", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x, secondFirstcoloum_y);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + secondSecondcoloum_x + 70, secondFirstcoloum_y);
            // Values in this column are offset with Secondcoloum_x and colons with
            // secondSecondcoloum_x; both are 200, so values land 20 right of the colon.
            gfx.DrawString(PatientidLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + Secondcoloum_x + 90, secondFirstcoloum_y);


            gfx.DrawString("Phone", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x, secondFirstcoloum_y + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + secondSecondcoloum_x + 70, secondFirstcoloum_y + 50);
            gfx.DrawString(PhoneLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + Secondcoloum_x + 90, secondFirstcoloum_y + 50);

            gfx.DrawString("Email", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x, secondFirstcoloum_y + 100);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + secondSecondcoloum_x + 70, secondFirstcoloum_y + 100);
            gfx.DrawString(EmailLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + Secondcoloum_x + 90, secondFirstcoloum_y + 100);

            gfx.DrawString("Date of Visit", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x, secondFirstcoloum_y + 150);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + secondSecondcoloum_x + 70, secondFirstcoloum_y + 150);
            gfx.DrawString(VisitLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, secondFirstcoloum_x + Secondcoloum_x + 90, secondFirstcoloum_y + 150);



            // Add Therapy Settings




            double Therapy_x = 60;
            // Therapy settings begin 300 below the right column's first row: at 745 for y = 0,
            // with the band from 715 to 780.
            double Therapy_y = (secondFirstcoloum_y + 300);
            double rectX = Therapy_x - 150; // X-coordinate of the rectangle
            double rectY = Therapy_y - 30;  // Y-coordinate of the rectangle
            double rectWidth = 1800;       // Width of the rectangle
            double rectHeight = 65;        // Height of the rectangle


            // Draw rectangle only if background is enabled
            if (withBackground)
            {
                // Only page 1's call passes true; the white heading text below is drawn either
                // way.
                PdfSharp.Drawing.XSolidBrush brush = new PdfSharp.Drawing.XSolidBrush(lightBlue);
                gfx.DrawRectangle(brush, rectX, rectY, rectWidth, rectHeight);
            }
            gfx.DrawString("THERAPY SETTINGS", boldFont, PdfSharp.Drawing.XBrushes.White, Therapy_x - 140, Therapy_y + 10);



           


            // Setting rows are at 845 and 895 for y = 0.
            double Q1stcoloum_y = (Therapy_y + 100);
            double Q2ndcoloum_x = 200;
            gfx.DrawString("Therapy Mode", boldFont1, PdfSharp.Drawing.XBrushes.Black, Therapy_x - 100, Q1stcoloum_y);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Therapy_x + 170, Q1stcoloum_y);
            // Convert.ToString returns an empty string for null Content, which is what ModeLBL
            // holds when no mode name matched; plain ToString on a null Content would throw.
            gfx.DrawString(Convert.ToString(ModeLBL.Content), boldFont1, PdfSharp.Drawing.XBrushes.Black, Therapy_x + 190, Q1stcoloum_y);

            gfx.DrawString("Max Pressure", boldFont1, PdfSharp.Drawing.XBrushes.Black, Therapy_x - 100, Q1stcoloum_y + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Therapy_x + 170, Q1stcoloum_y + 50);
            gfx.DrawString(MaxPressLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Therapy_x + 190, Q1stcoloum_y + 50);

            // secondFirstcoloum_x + 200 + 100 = 1100 for x = 0, so the min-pressure captions start
            // at 850.
            double secondQ2ndcoloum_x = secondFirstcoloum_x + secondSecondcoloum_x + 100;
            gfx.DrawString("Min Pressure", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondQ2ndcoloum_x - 250, Q1stcoloum_y);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondQ2ndcoloum_x + Q2ndcoloum_x - 220, Q1stcoloum_y);
            gfx.DrawString(MinPressLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, secondQ2ndcoloum_x + Q2ndcoloum_x - 200, Q1stcoloum_y);

            gfx.DrawString("Max Ramp", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondQ2ndcoloum_x - 250, Q1stcoloum_y + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, secondQ2ndcoloum_x + Q2ndcoloum_x - 220, Q1stcoloum_y + 50);
            gfx.DrawString(MaxRampLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, secondQ2ndcoloum_x + Q2ndcoloum_x - 200, Q1stcoloum_y + 50);




            // Add Compliance Report
            double compliance_x = secondFirstcoloum_x - 900;
            // Compliance starts 300 below the therapy-settings heading. With x = 0 it sits at x
            // −100 (800 − 900) and at y 1045.
            double compliance_y = (Therapy_y + 300);

            double rectX3 = compliance_x; // X-coordinate of the rectangle
            double rectY3 = compliance_y - 35;  // Y-coordinate of the rectangle
            double rectWidth3 = 1800; // Width of the rectangle
            double rectHeight3 = 65; // Height of the rectangle

            // Draw the rectangle
            gfx.DrawRectangle(new PdfSharp.Drawing.XSolidBrush(lightBlue), rectX3, rectY3, rectWidth3, rectHeight3);
            gfx.DrawString("COMPLIANCE REPORT", boldFont, PdfSharp.Drawing.XBrushes.White, compliance_x + 10, compliance_y + 10);



            double Q1stcoloum_y1 = (compliance_y + 50);
            double Q1stcoloum_x1 = secondFirstcoloum_x - 850;
            double rectY1 = compliance_y + 100;

            // The subheadings use the light-blue brush as their text colour.
            gfx.DrawString("Usage Condition", boldFont, new PdfSharp.Drawing.XSolidBrush(lightBlue), Q1stcoloum_x1, rectY1);
            double Q1stcoloum_y11 = rectY1 + 50;

            double Q2ndcoloum_x1 = 200;
            gfx.DrawString("Days Used", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1, Q1stcoloum_y11);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + Q2ndcoloum_x1 + 40, Q1stcoloum_y11);
            // When the compliance methods found no rows, these labels still hold their earlier
            // text, and that text is printed.
            gfx.DrawString(DaysUsedLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + Q2ndcoloum_x1 + 60, Q1stcoloum_y11);

            gfx.DrawString("Days Used >=4hrs", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1, Q1stcoloum_y11 + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + Q2ndcoloum_x1 + 40, Q1stcoloum_y11 + 50);
            gfx.DrawString(UsedGEfourLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + Q2ndcoloum_x1 + 60, Q1stcoloum_y11 + 50);



            // Three caption columns at +0, +400 and +800, each with its colon and value a little
            // further right.
            gfx.DrawString("Avg Daily Use", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 400, Q1stcoloum_y11);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 620, Q1stcoloum_y11);
            gfx.DrawString(AvgDailyLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 640, Q1stcoloum_y11);

            gfx.DrawString("Longest Daily Use", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 400, Q1stcoloum_y11 + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 620, Q1stcoloum_y11 + 50);
            gfx.DrawString(LongDailyLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 640, Q1stcoloum_y11 + 50);

            gfx.DrawString("Days Used = 4hrs", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 800, Q1stcoloum_y11);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 1040, Q1stcoloum_y11);
            gfx.DrawString(UsedLTfourLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 1060, Q1stcoloum_y11);

            gfx.DrawString("Shortest Daily Use", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 800, Q1stcoloum_y11 + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 1040, Q1stcoloum_y11 + 50);
            gfx.DrawString(ShortDailyLBL.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q1stcoloum_x1 + 1060, Q1stcoloum_y11 + 50);





            double Q2ndFcoloum_x = secondFirstcoloum_x - 850;
            double Q2ndFcoloum_y = rectY1 + 300;

            // Therapy Quality begins 300 below Usage Condition: at y 1445 for y = 0, with index
            // rows at 1495 and 1545.
            gfx.DrawString("Therapy Quality", boldFont, new PdfSharp.Drawing.XSolidBrush(lightBlue), Q2ndFcoloum_x, Q2ndFcoloum_y + 0);
           

            double Q2ndFcoloum_y1 = Q2ndFcoloum_y + 50;
            // Four columns 400 apart; within each, the caption is at +0, the colon at +200 and the
            // value at +220.
            gfx.DrawString("AI", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x, Q2ndFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 200, Q2ndFcoloum_y1);
            gfx.DrawString(AITxtBox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 220, Q2ndFcoloum_y1);
            gfx.DrawString("CAI", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 200, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(CAITxtbox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 220, Q2ndFcoloum_y1 + 50);

            gfx.DrawString("HI", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 400, Q2ndFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 600, Q2ndFcoloum_y1);
            gfx.DrawString(HITxtbox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 620, Q2ndFcoloum_y1);
            gfx.DrawString("RERA", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 400, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 600, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(RERATxtbox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 620, Q2ndFcoloum_y1 + 50);


            gfx.DrawString("AHI", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 800, Q2ndFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1000, Q2ndFcoloum_y1);
            gfx.DrawString(AHITxtbox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1020, Q2ndFcoloum_y1);
            gfx.DrawString("SNI", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 800, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1000, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(SNITxtbox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1020, Q2ndFcoloum_y1 + 50);


            gfx.DrawString("OAI", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1200, Q2ndFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1400, Q2ndFcoloum_y1);
            gfx.DrawString(OAITxtbox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1420, Q2ndFcoloum_y1);
            gfx.DrawString("ODI", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1200, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1400, Q2ndFcoloum_y1 + 50);
            gfx.DrawString(ODITxtbox.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q2ndFcoloum_x + 1420, Q2ndFcoloum_y1 + 50);


            double Q3rdFcoloum_x = secondFirstcoloum_x - 850;
            // The leak row sits 350 below the first index row, at 1845 for y = 0; the pressure row
            // follows at 1905.
            double Q3rdFcoloum_y = Q2ndFcoloum_y1 + 300 + 50;

            gfx.DrawString(GlobalUnit.GetLunit() == 1 ? "Leak (L/sec)" : "Leak (L/min)", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x, Q3rdFcoloum_y);

            // The width of "Median" in the 30-point font shifts all three value groups right by
            // that amount.
            double leakMedianWidth = gfx.MeasureString("Median", boldFont1).Width;

            double Q3rdFcoloum_y1 = Q3rdFcoloum_y + 0;
            gfx.DrawString("Median", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 170, Q3rdFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 260, Q3rdFcoloum_y1);
            gfx.DrawString(LeakMedianTxt.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 280, Q3rdFcoloum_y1);

            gfx.DrawString("95%", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 420, Q3rdFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 620, Q3rdFcoloum_y1);
            gfx.DrawString(ComfortLeakTxt.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 640, Q3rdFcoloum_y1);
            gfx.DrawString("Maximum", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 820, Q3rdFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 1020, Q3rdFcoloum_y1);
            gfx.DrawString(LeakMaxTxt.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q3rdFcoloum_x + leakMedianWidth + 1040, Q3rdFcoloum_y1);




            double Q4rdFcoloum_x = secondFirstcoloum_x - 850;
            double Q4rdFcoloum_y = Q3rdFcoloum_y1 + 30 + 0;

            // Drawn 30 below Q4rdFcoloum_y, on the same baseline as its median, 95% and maximum
            // values.
            gfx.DrawString(GlobalUnit.GetPunit() == 1 ? "Pressure(hPa)" : "Pressure(cmH2O)", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x, Q4rdFcoloum_y + 30);

            double pressMedianWidth = gfx.MeasureString("Median", boldFont1).Width;

            double Q4rdFcoloum_y1 = Q4rdFcoloum_y + 30;
            gfx.DrawString("Median", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 170, Q4rdFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 260, Q4rdFcoloum_y1);
            gfx.DrawString(PressMedianTxt.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 280, Q4rdFcoloum_y1);


            gfx.DrawString("95%", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 420, Q4rdFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 620, Q4rdFcoloum_y1);
            gfx.DrawString(ComfortPressTxt.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 640, Q4rdFcoloum_y1);
            gfx.DrawString("Maximum", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 820, Q4rdFcoloum_y1);
            gfx.DrawString(":", boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 1020, Q4rdFcoloum_y1);
            gfx.DrawString(PressureMaxTxt.Content.ToString(), boldFont1, PdfSharp.Drawing.XBrushes.Black, Q4rdFcoloum_x + pressMedianWidth + 1040, Q4rdFcoloum_y1);





            double startX1 = x - 300; // Adjust start X position as needed
            double endX1 = x + width + 1050; // Adjust end X position as needed


        
            // For page 1, height is half the grid height, so the line lies 1600 below that point.
            double centerY1 = y + height + 1600;

            // Draw the separator line
            gfx.DrawLine(PdfSharp.Drawing.XPens.SkyBlue, startX1, centerY1, endX1, centerY1);
        }
        //PDF
        public void CreatePDFFromAvaloniaAXAML(string axamlContent, string pdfFile)
        {



            // Encodes a Skia surface the size of this control's Width and Height as a PNG at
            // quality 100. The PNG is written to a temporary file, placed at the top-left of a new
            // PDF page, and the document is saved to pdfFile.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (var surface = SKSurface.Create(new SKImageInfo((int)this.Width, (int)this.Height)))
                {
                    using (SKCanvas canvas = surface.Canvas)
                    {

                    }

                    using (SKImage image = surface.Snapshot())
                    {
                        using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                        {
                            using (Stream stream = data.AsStream())
                            {
                                // The stream is rewound and truncated before the copy, so it holds
                                // only this image's bytes.
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                memoryStream.SetLength(0);
                                stream.CopyTo(memoryStream);
                            }
                        }
                    }
                }


                // GetTempFileName creates an empty file with a unique name; the finally block
                // deletes it even when loading the image or saving the PDF throws.
                string tempFile = Path.GetTempFileName();
                try
                {
                    File.WriteAllBytes(tempFile, memoryStream.ToArray());

                    using (PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument())
                    {
                        PdfSharp.Pdf.PdfPage page = document.AddPage();
                        Console.WriteLine(page.Contents);



                        using (PdfSharp.Drawing.XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
                        {
                            //for image to pdf
                            using (PdfSharp.Drawing.XImage image = PdfSharp.Drawing.XImage.FromFile(tempFile))
                            {
                                // Drawn at the image's own size from the page origin.
                                gfx.DrawImage(image, 0, 0);

                            }
                        }

                        document.Save(pdfFile);
                    }
                }
                finally
                {
                    File.Delete(tempFile);
                }
            }
        }


        /// <summary>
        /// Opens a modal comment editor on the UI thread: a borderless 450 × 280 window with a
        /// title, a message, a text box prefilled with initialComment and an OK button, owned by
        /// MainWindow.Instance. OK copies the box's text into commentsTextBlock, which
        /// GeneratePDF_Click prints on page 3, and then closes the window.
        /// </summary>
        private async Task ShowPopupMessage(string message, string title,string initialComment = "", bool showPatientPopup = false)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // SystemDecorations.None removes the title bar and its close button, which leaves
                // OK as the window's own control for closing it.
                var msgbox = new Window
                {
                    Width = 450,
                    Height = 280,
                    CanResize = false,
                    SystemDecorations = SystemDecorations.None
                };

                var textBox = new TextBox
                {
                    Text = initialComment,
                    Width = 400,
                    Height = 100,
                    Margin = new Thickness(25, 7, 7, 7)
                };

                var okButton = new Button
                {
                    Content = "OK",
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
                };

                // Attach event handler for the OK button click
                okButton.Click += (_, __) =>
                {
                    // The box's text replaces the shown comment entirely, so clearing the box
                    // leaves an empty comment.
                    string commentText = textBox.Text;

                    commentsTextBlock.Text = commentText;

                    msgbox.Close(); // Close the window after updating the content
                };


                var gridButon = new StackPanel
                {
                    Orientation = Avalonia.Layout.Orientation.Vertical,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    Children =
        {
            okButton
        }
                };

                var popupmessage = new TextBlock
                {
                    FontSize = 13,
                    Text = message,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    Classes = { "h2" }
                };

                var popuptitle = new TextBlock
                {
                    FontSize = 18,
                    FontWeight = Avalonia.Media.FontWeight.SemiBold,
                    Text = title,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    Margin = new Avalonia.Thickness(0, 0, 0, 15)
                };

                var customContent = new StackPanel
                {
                    Orientation = Avalonia.Layout.Orientation.Vertical,
                    Width = double.NaN,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    Children =
        {
            textBox
        }
                };

                var border = new Avalonia.Controls.Border
                {
                    BorderBrush = Avalonia.Media.Brushes.SkyBlue,
                    BorderThickness = new Avalonia.Thickness(2),
                    Child = new StackPanel
                    {
                        Children =
            {
                popuptitle,
                popupmessage,
                customContent,
                gridButon,
            }
                    }
                };

                msgbox.Content = border;

                // ShowDialog waits inside this lambda until the window closes; MainWindow.Instance
                // must already be set to act as the owner.
                await msgbox.ShowDialog(MainWindow.Instance);
            }, DispatcherPriority.MaxValue);
        }

        /// <summary>
        /// Opens the comment editor prefilled with the current comment, so each edit starts from
        /// the last saved text.
        /// </summary>
        private async void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // Get the last comment from the commentsTextBlock
            string lastComment = commentsTextBlock.Text;

          
                // Pass the last comment to the custom content
                await ShowPopupMessage("Add diagnostic comments below", "Diagnostic Comments", lastComment, true);
        }
    }
}
