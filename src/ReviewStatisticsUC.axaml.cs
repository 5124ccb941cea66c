/*
 * Loads a patient's daily therapy summary rows from the database and fills this panel's boxes with
 * event totals, usage hours, pressure and leak figures, and respiratory and pulse rates.
 * defaultfetch uses only the import with the largest ImportId among the patient's imports that
 * have summary rows. filterPeriod instead uses every summary row of the patient marked between a
 * start date and today's midnight, and hands over to nullfetch when none match. Both read
 * GlobalUnit to decide whether pressure is multiplied by hpa and leak divided by lsc, and they
 * rewrite the unit labels to match. patientid and daysused are static, so setpatid on one instance
 * changes what every instance fetches.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.EntityFrameworkCore;
using static CALRORIX.SDCSVsRead;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace CALRORIX
{
    public partial class ReviewStatisticsUC : UserControl
    {
        

        private IObservable<int> myValueObservable;
        public int MyValue { get; set; }
        /// <summary>
        /// Shared by all instances. SubscribeToData overwrites it with the number of matched days,
        /// and filterPeriod sizes selectedindices from it.
        /// </summary>
        public static int daysused;
        /// <summary>
        /// sd and ed hold the range last passed to SubscribeToData, which walks from sd to ed one
        /// day at a time.
        /// </summary>
        private DateTime sd;
        private DateTime ed;
        public static object newlist;
        private IDisposable _subscription;
        MessageBroker _messageBroker;
        public static int latestImportId;
        /// <summary>
        /// Static, so an id set through setpatid on any instance is the id every later
        /// parameterless constructor and filterPeriod call will use.
        /// </summary>
        public static int patientid;
        private string[] timestamparray = new string[35];
        /// <summary>
        /// SubscribeToData compares only slots 0 to 29 of this array; slots 30 to 34 are never
        /// checked there.
        /// </summary>
        private DateTime[] datetimestamparray = new DateTime[35];
        /// <summary>
        /// defaultfetch clears and refills this list with the current patient's ImportIds, newest
        /// ImportDate first, then uses it to find that patient's summary rows.
        /// </summary>
        public List<int> latestImportIds = new List<int>();
        /// <summary>
        /// Factor applied to every pressure figure when GlobalUnit.GetPunit() returns 1, the case
        /// in which the pressure label is set to hPa.
        /// </summary>
        float hpa = 0.98f;
        /// <summary>
        /// Divisor applied to leak figures when GlobalUnit.GetLunit() returns 1, matching the L/sec
        /// label set in that case; for example, a leak of 30 is shown as 0.5.
        /// </summary>
        float lsc = 60.0f;
        /// <summary>
        /// Output boxes written by both defaultfetch and filterPeriod. Both fill the same set, so
        /// whichever method ran last decides what is shown.
        /// </summary>
        private TextBox DaysSelectedTxt, AvgDailyTxt, DayCountGTfourTxt, DayCountLTfourTxt, LongusedPerdayTxt, ShortusedPerdayTxt,
            AITxtBox, HITxtbox, AHITxtbox, OAITxtbox, CAITxtBox, ODITxtbox, RERATxtbox, SNITxtbox, PressMedianTxt, LeakMedianTxt,
            ComfortPressTxt, ComfortLeakTxt, PressureMaxTxt, LeakMaxTxt, RespMinimumTxt, PulseMinimumTxt, AvgRespTxt, AvgPulseTxt,
            RespMaxTxt, PulseMaxTxt;
        /// <summary>
        /// The pressure and leak labels are rewritten with unit text on each fetch, so they follow
        /// the current GlobalUnit setting.
        /// </summary>
        private Label PressureLBL, LeakLBL, RespLBL, PulseLBL;
        /// <summary>
        /// Child controls owned by this instance. setpatid forwards the patient id to summary and
        /// trend but not to report.
        /// </summary>
        private ReviewSummaryUC summary = new ReviewSummaryUC();
        private ReviewTrendCharts trend = new ReviewTrendCharts();
        private PatientReportUC report = new PatientReportUC();
        /// <summary>
        /// Unlike the parameterless constructor, this one stores the broker and fetches nothing, so
        /// the boxes stay unfilled until defaultfetch or filterPeriod is called.
        /// </summary>
        public ReviewStatisticsUC(MessageBroker messageBroker)
        {
            InitializeComponent();  // Initialize the UI components
            _messageBroker = messageBroker; // Initialize the MessageBroker
        }

        /// <summary>
        /// Counts how many days between startDate and endDate appear in the stored timestamps and
        /// records their positions in selectedindices.
        /// </summary>
        public void SubscribeToData(int days, DateTime startDate,DateTime endDate)
        {
            daysused = days;
            sd = startDate;ed= endDate;int j = 0;
            int sel = 0;
            int cnt = 0;
            // Steps one day at a time from sd to ed inclusive, keeping the time of day of
            // startDate, so a stamp matches only when both date and time are equal. Example: a
            // three-day range with stamps equal to the first and third day at slots 4 and 7 gives
            // selectedindices[0] = 4, selectedindices[1] = 7 and cnt 2.
            for (DateTime i = sd; i <= ed; i=i.AddDays(1))
            {
                for(j = 0; j < 30; j++)
                {
                    if (datetimestamparray[j] == i)
                    {
                        // Positions are written consecutively from 0, so selectedindices needs
                        // room for every match. A day that appears in two slots is counted twice.
                        selectedindices[sel] = j; sel++; cnt++;
                    }
                }
               
            }
            
            // The days count passed in is replaced by the number of matching days.
            daysused = cnt;
        }

        /// <summary>
        /// Releases the subscription held in _subscription; the field still refers to it
        /// afterwards.
        /// </summary>
        private void UnsubscribeFromDataButton_Click(object sender, RoutedEventArgs e)
        {
            // Dispose of the subscription
            _subscription.Dispose();
        }

        public ReviewStatisticsUC()
        {
            InitializeComponent();  // Initialize the UI components
            // With an id already stored by setpatid on any instance, a new instance loads that
            // patient's statistics at once. With 0, the boxes are left unfilled.
            if (patientid != 0)
            {
                // Show the statistics of the current patient
                defaultfetch(patientid);
            }
        }
        public Control? sender { get; private set; }

        /// <summary>
        /// Sets the shared patientid and passes the same id to the summary and trend children. It
        /// does not refresh this control's boxes; that happens on the next defaultfetch or
        /// filterPeriod call.
        /// </summary>
        public void setpatid(int pid)
        {
            patientid = pid;
            summary.setpatid(pid);
            trend.setpatid(pid);
        }

        /// <summary>
        /// Fills the panel in two steps. First it collects the patient's ImportIds. Then it takes
        /// the largest ImportId among the STRDaySumTable rows that belong to them and uses every
        /// row of that one import. Exceptions are only written to the console, so boxes set before
        /// a failure keep their new values.
        /// </summary>
        public void defaultfetch(int patid)
        {
            try
            {
                // This context only gathers ids and is disposed before the statistics query opens
                // a second one.
                using (var context = new DataContext())
                {
                    // Query the ImportTable using LINQ, filter by patientId, and sort by ImportDate descending
                    var latestImports = context.ImportTable
                        .Where(r => r.PatientId == patid)
                        .OrderByDescending(r => r.ImportDate)
                        .ToList();
                    Console.WriteLine(latestImports);
                    // Check if we have any imports
                    if (latestImports != null)
                    {
                        // Clearing first keeps ids of a previously shown patient from leaking into
                        // the next query.
                        latestImportIds.Clear();
                        // Loop through each import record
                        foreach (var importData in latestImports)
                        {
                            

                            
                            // The field list is cleared first, so it holds only this patient's ids.
                            latestImportIds.Add(importData.ImportId);
                            
                        }Console.WriteLine(latestImportIds);
                    }
                }
                float ai = 0, hi = 0, ahi = 0, oai = 0, odi = 0, cai = 0, rera = 0, sni = 0;
                float total = 0, max = 0, min = 0;
                int dgt4 = 0, dlt4 = 0, cnt = 0, cnt1 = 0, cnt2 = 0, cnt3 = 0, cnt4 = 0;
                using (var context = new DataContext())
                {
                    // The import chosen has the largest ImportId, not the latest ImportDate.
                    // FirstOrDefault yields 0 when no summary row belongs to the patient.
                    int lastMatchingImportId = context.STRDaySumTable
                   .Where(r => latestImportIds.Contains(r.ImportId)) // Filter records by the patient's imports
                   .OrderByDescending(r => r.ImportId) // Order by ImportId in descending order
                   .Select(r => r.ImportId) // Select the ImportId
                   .FirstOrDefault(); // Get the first (maximum) value

                    Console.WriteLine(lastMatchingImportId);

                    List<STR> mergedJoinedData = new List<STR>();

                    // With 0 the list stays empty, cnt becomes 0 and the whole display block is
                    // skipped, so every box keeps whatever it showed before.
                    if (lastMatchingImportId != 0)
                    {
                        var joinedData = context.STRDaySumTable
                    .Where(r => r.ImportId == lastMatchingImportId)
                    .ToList();
                        Console.WriteLine(joinedData);
                        mergedJoinedData = joinedData;
                        Console.WriteLine(mergedJoinedData);
                    }

                    // Each array gets one slot per row. cnt1 to cnt4 each advance once per row, so
                    // after the loop each equals cnt and the arrays are full.
                    cnt = mergedJoinedData.Count;
                    float[] framps = new float[cnt];
                    float[] flr = new float[cnt];
                    int[] aprate = new int[cnt];
                    int[] arrate = new int[cnt];
                    if (cnt > 0)
                    {
                        // Seeding min with the first row's usage lets the minimum come out right
                        // for any values. max starts at 0, so it stays 0 when no usage is
                        // positive.
                        min = mergedJoinedData[0].AvgUsed;
                        foreach (var item in mergedJoinedData)
                        { 

                            // The event indices are summed over the rows and shown as totals, not
                            // averages.
                            ai = ai + item.AI;
                            
                            hi = hi + item.HI;
                            
                            ahi = ahi + item.AHI;
                            
                            oai = oai + item.OAI;
                            
                            cai = cai + item.CAI;
                            
                            rera = rera + item.RERA;
                            
                            sni = sni + item.SNI;
                            
                            odi = odi + item.ODI;
                            
                            total = total + item.AvgUsed;
                            // AvgUsed is treated as minutes, since the hour boxes divide it by 60,
                            // so 240 splits rows into at least four hours and under four hours.
                            // The two tests are complementary, so each row lands in exactly one
                            // count.
                            if (item.AvgUsed >= 240) {
                                dgt4++;
                            }

                            if (item.AvgUsed < 240)
                            {
                                dlt4++;
                            }

                            if (max < item.AvgUsed)
                            {
                                max = item.AvgUsed;
                            }
                            if (min > item.AvgUsed)
                            {
                                min = item.AvgUsed;
                            }


                            framps[cnt1++] = item.Pressure;
                            flr[cnt2++] = item.LeakRate;
                            aprate[cnt3++] = item.PulseRate;
                            arrate[cnt4++] = item.RespRate;
                            
                        }
                        AITxtBox.Text = ai.ToString();
                        HITxtbox.Text = hi.ToString();
                        AHITxtbox.Text = ahi.ToString();
                        OAITxtbox.Text = oai.ToString();
                        CAITxtBox.Text = cai.ToString();
                        RERATxtbox.Text = rera.ToString();
                        SNITxtbox.Text = sni.ToString();
                        ODITxtbox.Text = odi.ToString();
                        DaysSelectedTxt.Text = cnt.ToString();
                        // Average hours per row are total minutes divided by the row count, then
                        // by 60. Rows of 300, 420 and 360 minutes give 1080 / 3 / 60 = 6.0 Hrs.
                        AvgDailyTxt.Text = (total / cnt / 60).ToString("0.0") + "  Hrs";
                        DayCountGTfourTxt.Text = dgt4.ToString();
                        DayCountLTfourTxt.Text = dlt4.ToString();
                        // Longest and shortest usage are converted from minutes to hours with one
                        // decimal; for example, 450 minutes shows as 7.5 Hrs.
                        LongusedPerdayTxt.Text =  (max/60).ToString("0.0") + "  Hrs";
                        ShortusedPerdayTxt.Text =  (min/60).ToString("0.0") + "  Hrs";
                        
                        // The scan starts from 0, so the maximum pressure shown is never below 0.
                        float maxvalue = 0;
                        for(int i = 0; i < cnt1; i++)
                        {
                            if(framps[i] > maxvalue)
                            {
                                maxvalue = framps[i];
                            }
                        }
                        // Only unit codes 0 and 1 are handled. Any other code leaves
                        // PressureMaxTxt unchanged from its previous value.
                        if (GlobalUnit.GetPunit() == 0)
                        {
                            PressureMaxTxt.Text = maxvalue.ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1)
                        {
                            PressureMaxTxt.Text = (maxvalue * hpa).ToString();
                        }

                        float lmaxvalue = 0;
                        for (int i = 0; i < cnt2; i++)
                        {
                            if (flr[i] > lmaxvalue)
                            {
                                lmaxvalue = flr[i];
                            }
                        }
                        // Same two-way unit choice for leak. Code 1 divides by lsc, and any other
                        // code leaves LeakMaxTxt untouched.
                        if (GlobalUnit.GetLunit() == 0)
                        {
                            LeakMaxTxt.Text = lmaxvalue.ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1)
                        {
                            LeakMaxTxt.Text = (lmaxvalue / lsc).ToString();
                        }
                        // The median needs at least one record, which the cnt > 0 check
                        // guarantees.
                        float medianvalue = MedianCalc(framps);
                        // The label is rewritten together with the value so the unit text matches
                        // the figure beside it.
                        if (GlobalUnit.GetPunit() == 0)
                        {
                            PressureLBL.Content = "Pressure (cmH2O) :";
                            PressMedianTxt.Text = medianvalue.ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1)
                        {
                            PressureLBL.Content = "Pressure (hPa) :";
                            PressMedianTxt.Text = (medianvalue * hpa).ToString();
                        }
                        float lmedianvalue = MedianCalc(flr);
                        if (GlobalUnit.GetLunit() == 0)
                        {
                            LeakLBL.Content = "Leak (L/min) :";
                            LeakMedianTxt.Text = lmedianvalue.ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1)

                        {
                            LeakLBL.Content = "Leak (L/sec) :";
                            LeakMedianTxt.Text = (lmedianvalue / lsc).ToString();
                        }
                        // ComfortCalc is run on the same pressure array as the median. In unit 1
                        // its result is scaled by hpa like the other pressure figures.
                        if (GlobalUnit.GetPunit() == 0)
                        {
                            ComfortPressTxt.Text = ComfortCalc(framps).ToString();
                        }
                        else if (GlobalUnit.GetPunit() == 1)
                        {
                            ComfortPressTxt.Text = (ComfortCalc(framps) * hpa).ToString();
                        }
                        // The comfort leak value follows the leak unit: unscaled for code 0,
                        // divided by lsc for code 1.
                        if (GlobalUnit.GetLunit() == 0)
                        {
                            ComfortLeakTxt.Text = ComfortCalc(flr).ToString();
                        }
                        else if (GlobalUnit.GetLunit() == 1)
                        {
                            ComfortLeakTxt.Text = (ComfortCalc(flr) / lsc).ToString();
                        }
                        // The minimum starts from the last row's respiratory rate and scans all
                        // rows. A result of 0 is shown as -- rather than a number.
                        float amnvalue = arrate[cnt4 - 1];
                        for (int i = 0; i < cnt4; i++)
                        {
                            if (arrate[i] < amnvalue)
                            {
                                amnvalue = arrate[i];
                            }
                        }
                        if (amnvalue != 0)
                        {
                            RespMinimumTxt.Text = amnvalue.ToString();
                        }
                        else
                        {
                            RespMinimumTxt.Text = "--";
                        }
                        // Integer sum and division truncate: rates 15 and 16 give 31 / 2 = 15.
                        // cnt4 is at least 1 here because this block runs only when cnt > 0.
                        int avr = 0;
                        for(int i = 0;i < cnt4; i++)
                        {
                            avr = avr + arrate[i];
                        }
                        avr = avr / cnt4;
                        if(avr != 0)
                        {
                            AvgRespTxt.Text = avr.ToString();
                        }
                        else
                        {
                            AvgRespTxt.Text = "--";
                        }
                        // The maximum starts from 0, so an all-zero set of rates yields 0 and
                        // shows --.
                        float amxvalue = 0;
                        for (int i = 0; i < cnt4; i++)
                        {
                            if (arrate[i] > amxvalue)
                            {
                                amxvalue = arrate[i];
                            }
                        }
                        if (amxvalue != 0)
                        {
                            RespMaxTxt.Text = amxvalue.ToString();
                        }
                        else
                        {
                            RespMaxTxt.Text = "--";
                        }
                        

                        // Pulse minimum is found the same way as the respiratory minimum: seeded
                        // with the last row and shown as -- when it is 0.
                        float pmnvalue = aprate[cnt3-1];
                        for (int i = 0; i < cnt3; i++)
                        {
                            if (aprate[i] < pmnvalue)
                            {
                                pmnvalue = aprate[i];
                            }
                        }
                        if (pmnvalue != 0)
                        {
                            PulseMinimumTxt.Text = pmnvalue.ToString();
                        }
                        else
                        {
                            PulseMinimumTxt.Text = "--";
                        }
                        // Truncating integer average of pulse rates; an average below 1 becomes 0
                        // and shows --.
                        int asr = 0;
                        for (int i = 0; i < cnt3; i++)
                        {
                            asr = asr + aprate[i];
                        }
                        asr = asr / cnt3;
                        if (asr != 0)
                        {
                            AvgPulseTxt.Text = asr.ToString();
                        }
                        else
                        {
                            AvgPulseTxt.Text = "--";
                        }
                        // Pulse maximum starts from 0 and shows -- when every rate is 0.
                        float pmxvalue = 0;
                        for (int i = 0; i < cnt3; i++)
                        {
                            if (aprate[i] > pmxvalue)
                            {
                                pmxvalue = aprate[i];
                            }
                        }
                        if (pmxvalue != 0)
                        {
                            PulseMaxTxt.Text = pmxvalue.ToString();
                        }
                        else
                        {
                            PulseMaxTxt.Text = "--";
                        }


                    }    
                }


            }
            catch (Exception ex)
            {
                // Failures in either query or in the calculations end here and are only logged, so
                // a partly updated panel can remain.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Recomputes the same statistics over every summary row of the shared patientid whose
        /// DateTimeMarked lies from startdate up to today's midnight, across all imports rather
        /// than only the newest. A startdate equal to or after today does nothing. When no row
        /// matches, it calls nullfetch.
        /// </summary>
        public void filterPeriod(DateTime startdate)
        {
            try
            {
                // DateTime.Today is midnight, so rows marked later today fall outside the range.
                DateTime sysdate = DateTime.Today;
                
                // Only start dates strictly before today reach the query; equal or later dates
                // leave the boxes as they are.
                if (startdate != sysdate)
                {
                    if (startdate < sysdate)
                    {

                        float total = 0, max = 0, min = 0;
                        float ai = 0, hi = 0, ahi = 0, oai = 0, odi = 0, cai = 0, rera = 0, sni = 0;
                        int dgt4 = 0, dlt4 = 0, cnt1 = 0, cnt, cnt2 = 0, cnt3 = 0, cnt4 = 0;
                        // These one-slot arrays are replaced once the row count is known.
                        float[] framps1=new float[1];float[] flr1= new float[1];
                        using (var context = new DataContext())
                        {
                            // The join is materialised with ToList before Where because the date
                            // test uses DateTime.TryParseExact, which runs in memory; every joined
                            // row of every patient is loaded before filtering. Rows whose
                            // DateTimeMarked does not parse with the exact pattern dd-MM-yyyy
                            // hh:mm:ss tt in the invariant culture are dropped, and hh with tt
                            // means a 12-hour clock with AM or PM.
                            var joinedData = context.STRDaySumTable
                                .Join(context.ImportTable,
                                    s => s.ImportId,
                                    i => i.ImportId,
                                    (s, i) => new
                                    {
                                        i.ImportId,
                                        i.ImportDate,
                                        i.PatientId,
                                        s.DateTimeMarked,
                                        s.AvgUsed,
                                        s.AI,
                                        s.HI,
                                        s.AHI,
                                        s.OAI,
                                        s.CAI,
                                        s.RERA,
                                        s.SNI,
                                        s.ODI,
                                        s.Pressure,
                                        s.LeakRate,
                                        s.PulseRate,
                                        s.RespRate
                                    })
                                .ToList()
                                .Where(item => item.PatientId == patientid
                                    && DateTime.TryParseExact(item.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTimeMarked)
                                    && dateTimeMarked >= startdate
                                    && dateTimeMarked <= sysdate)
                                .ToList();



                            
                            // One entry per matching day row; the arrays below get exactly this
                            // many slots.
                            cnt = joinedData.Count;
                            framps1 = new float[cnt];
                            flr1 = new float[cnt];
                            int[] aprate = new int[cnt];
                            int[] arrate = new int[cnt];
                            // selectedindices is replaced with a fresh array sized by daysused,
                            // discarding the positions SubscribeToData stored earlier.
                            selectedindices = new int[daysused];
                            if (cnt > 0)
                            {
                                // As in defaultfetch, the minimum is seeded from the first row and
                                // the maximum from 0.
                                min = joinedData[0].AvgUsed;
                                foreach (var item in joinedData)
                                {

                                    ai = ai + item.AI;

                                    hi = hi + item.HI;

                                    ahi = ahi + item.AHI;

                                    oai = oai + item.OAI;

                                    cai = cai + item.CAI;

                                    rera = rera + item.RERA;

                                    sni = sni + item.SNI;

                                    odi = odi + item.ODI;

                                    // Usage is summed in minutes and each row is counted against
                                    // the 240-minute mark for the two day-count boxes.
                                    total = total + item.AvgUsed;
                                    if (item.AvgUsed >= 240)
                                    {
                                        dgt4++;
                                    }

                                    if (item.AvgUsed < 240)
                                    {
                                        dlt4++;
                                    }

                                    if (max < item.AvgUsed)
                                    {
                                        max = item.AvgUsed;
                                    }
                                    if (min > item.AvgUsed)
                                    {
                                        min = item.AvgUsed;
                                    }

                                    framps1[cnt1++] = item.Pressure;
                                    flr1[cnt2++] = item.LeakRate;
                                    aprate[cnt3++] = item.PulseRate;
                                    arrate[cnt4++] = item.RespRate;

                                }
                                AITxtBox.Text = ai.ToString();
                                HITxtbox.Text = hi.ToString();
                                AHITxtbox.Text = ahi.ToString();
                                OAITxtbox.Text = oai.ToString();
                                CAITxtBox.Text = cai.ToString();
                                RERATxtbox.Text = rera.ToString();
                                SNITxtbox.Text = sni.ToString();
                                ODITxtbox.Text = odi.ToString();
                                DaysSelectedTxt.Text = cnt.ToString();
                                // Same average as defaultfetch, total minutes over rows over 60;
                                // only the unit text differs in letter case.
                                AvgDailyTxt.Text = (total / cnt / 60).ToString("0.0") + "  hrs";
                                DayCountGTfourTxt.Text = dgt4.ToString();
                                DayCountLTfourTxt.Text = dlt4.ToString();
                                LongusedPerdayTxt.Text = (max / 60).ToString("0.0") + "  Hrs";
                                ShortusedPerdayTxt.Text = (min / 60).ToString("0.0") + "  Hrs";

                                // Maximum pressure over the filtered rows, starting from 0 and
                                // scaled by hpa when the pressure unit code is 1.
                                float maxvalue = 0;
                                for (int i = 0; i < cnt1; i++)
                                {
                                    if (framps1[i] > maxvalue)
                                    {
                                        maxvalue = framps1[i];
                                    }
                                }
                                if (GlobalUnit.GetPunit() == 0)
                                {
                                    PressureMaxTxt.Text = maxvalue.ToString();
                                }
                                else if (GlobalUnit.GetPunit() == 1)
                                {
                                    PressureMaxTxt.Text = (maxvalue * hpa).ToString();
                                }

                                // Maximum leak over the filtered rows, divided by lsc when the
                                // leak unit code is 1; other codes leave the box unchanged.
                                float lmaxvalue = 0;
                                for (int i = 0; i < cnt2; i++)
                                {
                                    if (flr1[i] > lmaxvalue)
                                    {
                                        lmaxvalue = flr1[i];
                                    }
                                }
                                if (GlobalUnit.GetLunit() == 0)
                                {
                                    LeakMaxTxt.Text = lmaxvalue.ToString();
                                }
                                else if (GlobalUnit.GetLunit() == 1)
                                {
                                    LeakMaxTxt.Text = (lmaxvalue / lsc).ToString();
                                }

                                // Pulse figures are computed before the median and comfort values
                                // here. Each writes only its own box, so the order does not change
                                // what is shown.
                                float pmnvalue = aprate[cnt3-1];
                                for (int i = 0; i < cnt3; i++)
                                {
                                    if (aprate[i] < pmnvalue)
                                    {
                                        pmnvalue = aprate[i];
                                    }
                                }
                                if (pmnvalue != 0)
                                {
                                    PulseMinimumTxt.Text = pmnvalue.ToString();
                                }
                                
                                else
                                {
                                    PulseMinimumTxt.Text = "--";
                                }
                                int asr = 0;
                                for (int i = 0; i < cnt3; i++)
                                {
                                    asr = asr + aprate[i];
                                }
                                // Truncating integer average; cnt3 equals cnt, which is at least 1
                                // inside this block.
                                asr = asr / cnt3;
                                if (asr != 0)
                                {
                                    AvgPulseTxt.Text = asr.ToString();
                                }
                                else
                                {
                                    AvgPulseTxt.Text = "--";
                                }
                                float pmxvalue = 0;
                                for (int i = 0; i < cnt3; i++)
                                {
                                    if (aprate[i] > pmxvalue)
                                    {
                                        pmxvalue = aprate[i];
                                    }
                                }
                                if (pmxvalue != 0)
                                {
                                    PulseMaxTxt.Text = pmxvalue.ToString();
                                }
                                else
                                {
                                    PulseMaxTxt.Text = "--";
                                }
                                // Median and comfort values are taken from the filtered pressure
                                // and leak arrays, with labels rewritten to the current units.
                                float medianvalue = MedianCalc(framps1);
                                if (GlobalUnit.GetPunit() == 0)
                                {
                                    PressureLBL.Content = "Pressure (cmH2O) :";
                                    PressMedianTxt.Text = medianvalue.ToString();
                                }
                                else if (GlobalUnit.GetPunit() == 1)
                                {
                                    PressureLBL.Content = "Pressure (hPa) :";
                                    PressMedianTxt.Text = (medianvalue * hpa).ToString();
                                }
                                float lmedianvalue = MedianCalc(flr1);
                                if (GlobalUnit.GetLunit() == 0)
                                {
                                    LeakLBL.Content = "Leak (L/min) :";
                                    LeakMedianTxt.Text = lmedianvalue.ToString();
                                }
                                else if (GlobalUnit.GetLunit() == 1)

                                {
                                    LeakLBL.Content = "Leak (L/sec) :";
                                    LeakMedianTxt.Text = (lmedianvalue / lsc).ToString();
                                }
                                if (GlobalUnit.GetPunit() == 0)
                                {
                                    ComfortPressTxt.Text = ComfortCalc(framps1).ToString();
                                }
                                else if (GlobalUnit.GetPunit() == 1)
                                {
                                    ComfortPressTxt.Text = (ComfortCalc(framps1) * hpa).ToString();
                                }
                                if (GlobalUnit.GetLunit() == 0)
                                {
                                    ComfortLeakTxt.Text = ComfortCalc(flr1).ToString();
                                }
                                else if (GlobalUnit.GetLunit() == 1)
                                {
                                    ComfortLeakTxt.Text = (ComfortCalc(flr1)/lsc).ToString();
                                }
                                // The respiratory minimum is seeded with the last row's rate; 0
                                // shows as --.
                                float armnvalue = arrate[cnt4 - 1];
                                for (int i = 0; i < cnt4; i++)
                                {
                                    if (arrate[i] < armnvalue)
                                    {
                                        armnvalue = arrate[i];
                                    }
                                }
                                if (armnvalue != 0)
                                {
                                    RespMinimumTxt.Text = armnvalue.ToString();
                                }
                                else
                                {
                                    RespMinimumTxt.Text = "--";
                                }
                                int avr = 0;
                                for (int i = 0; i < cnt4; i++)
                                {
                                    avr = avr + arrate[i];
                                }
                                // Truncating integer average of respiratory rates; rates 12, 13
                                // and 13 give 38 / 3 = 12.
                                avr = avr / cnt4;
                                if (avr != 0)
                                {
                                    AvgRespTxt.Text = avr.ToString();
                                }
                                else
                                {
                                    AvgRespTxt.Text = "--";
                                }
                                // The respiratory maximum starts from 0 and shows -- when every
                                // rate is 0.
                                float amxvalue = 0;
                                for (int i = 0; i < cnt4; i++)
                                {
                                    if (arrate[i] > amxvalue)
                                    {
                                        amxvalue = arrate[i];
                                    }
                                }
                                if (amxvalue != 0)
                                {
                                    RespMaxTxt.Text = amxvalue.ToString();
                                }
                                else
                                {
                                    RespMaxTxt.Text = "--";
                                }
                            } else
                            {
                                // With no rows in the range, control passes to nullfetch with the
                                // shared patientid instead of leaving the earlier figures on
                                // screen.
                                nullfetch(patientid);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in defaultfetch, any exception is only logged, and boxes already updated keep
                // their new values.
                Console.WriteLine(ex);
            }
        }
    }
}
