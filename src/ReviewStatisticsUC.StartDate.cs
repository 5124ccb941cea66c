/*
 * Fills the review statistics panel for the patient in the `patientid` field over a date range
 * given as two strings. `StartdateSelection` first checks that the range is ordered and not in the
 * future. It then joins day-summary rows to import rows and keeps those of this patient whose
 * marked date falls in the range. From them it writes index totals, usage hours, pressure and leak
 * maxima, medians and comfort values, and pulse and respiration minimum, average and maximum into
 * the control's text boxes. Pressure and leak are converted with the `hpa` and `lsc` factors
 * according to the units reported by `GlobalUnit`. An empty result is handed to `nullfetch`, a
 * future date opens a message box, and any exception is written to the console.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
namespace CALRORIX 
{
    public partial class ReviewStatisticsUC : UserControl
    {
        /// <summary>
        /// Both strings are read with `DateTime.Parse` under the current culture, and a string it
        /// cannot read throws into the catch at the end. Being async void, the method can await the
        /// message box, but callers cannot await it and receive no exception from it.
        /// </summary>
        public async void StartdateSelection(string startdate, string enddate)
        {
            try
            {
               // When the start date is later than the end date, none of the branches below run
               // and no message is shown; the else with the message box belongs to the next check,
               // not this one.
               if (DateTime.Parse(startdate) <= DateTime.Parse(enddate))
                {
                    var currentDate = DateTime.Now;

                    // Both dates must also be no later than `DateTime.Now`, including the time of
                    // day, so a date-only string for today (midnight) passes.
                    if ((DateTime.Parse(startdate) <= DateTime.Parse(enddate)) && (DateTime.Parse(startdate) <= currentDate) && (DateTime.Parse(enddate) <= currentDate) ){
                        // These sums are shown as totals over the selected days, not as per-day
                        // averages.
                        float totalAI = 0;
                        float totalHI = 0;
                        float totalAHI = 0;
                        float totalOAI = 0;
                        float totalCAI = 0;
                        float totalRERA = 0;
                        float totalSNI = 0;
                        float totalODI = 0;
                        float totalAvgUsed = 0;

                        // The maximum starts at 0, while the minimum is re-seeded from the first
                        // row below, since a seed of 0 would keep every minimum at 0.
                        float maximumusedPerday = 0;
                        float minimumusedPerday = 0;

                        int totalcountday = 0;
                        int dayCountGTfour = 0;
                        int dayCountLTfour = 0;
                        // Write positions into the four arrays; each advances once per row in the
                        // loop.
                        int pressindex = 0;
                        int leakindex = 0;
                        int pulseindex = 0;
                        int respindex = 0;

                        // The context stays open until every control has been filled, because the
                        // whole computation sits inside this using block.
                        using (DataContext cont = new DataContext())
                        {
                            // The inner join drops day-summary rows without a matching import. The
                            // first `ToList` loads every joined row for every patient, so the
                            // `Where` runs in memory, dropping other patients and rows whose
                            // `DateTimeMarked` does not match the exact 12-hour pattern with
                            // AM/PM. The upper bound is the day after the end date, exclusive, so
                            // the whole end day is kept: a row at 11:30:00 PM on the end day
                            // passes, one at 12:00:00 AM the next day does not.
                            var combinedResult = cont.STRDaySumTable
                            .Join(
                            cont.ImportTable,
                            s => s.ImportId,
                            i => i.ImportId,
                            (s, i) => new
                            {
                                ImportId = i.ImportId,
                                ImportDate = i.ImportDate,
                                PatientId = i.PatientId,
                                DateTimeMarked = s.DateTimeMarked,
                                AvgUsed = s.AvgUsed,
                                AI = s.AI,
                                HI = s.HI,
                                AHI = s.AHI,
                                OAI = s.OAI,
                                CAI = s.CAI,
                                RERA = s.RERA,
                                SNI = s.SNI,
                                ODI = s.ODI,
                                Pressure = s.Pressure, 
                                LeakRate = s.LeakRate,
                                PulseRate = s.PulseRate,
                                RespRate = s.RespRate,
                            })
                            .ToList()
                            .Where(item =>
                                item.PatientId == patientid &&
                                DateTime.TryParseExact(item.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate) &&
                                parsedDate >= DateTime.Parse(startdate) &&
                                parsedDate < DateTime.Parse(enddate).AddDays(1)
                            )
                            .ToList();

                            // The arrays are sized to the row count. After the loop each index counter
                            // equals totalCount, so the later loops cover exactly the filled
                            // slots.
                            var totalCount = combinedResult.Count;
                            var Pressurearray = new float[totalCount];
                            var Leakarray = new float[totalCount];
                            var Pulsearray = new int[totalCount];
                            var Resparray = new int[totalCount];

                            // Perform calculations based on the filtered data

                            if (totalCount > 0) {
                                // Seeding with the first row lets the comparisons below lower the
                                // minimum to the smallest `AvgUsed` in the range.
                                minimumusedPerday = combinedResult[0].AvgUsed;

                                foreach (var item in combinedResult)
                                {
                                    totalAI += item.AI;
                                    totalHI += item.HI;
                                    totalAHI += item.AHI;
                                    totalOAI += item.OAI;
                                    totalCAI += item.CAI;
                                    totalRERA += item.RERA;
                                    totalSNI += item.SNI;
                                    totalODI += item.ODI;
                                    totalAvgUsed += item.AvgUsed;
                                    // `AvgUsed` is treated as minutes, since it is divided by 60
                                    // to show hours, so 240 is the four-hour mark and a day of
                                    // exactly 240 counts in the first group. The two tests are
                                    // complementary, so for ordinary values each row lands in
                                    // exactly one count.
                                    if(item.AvgUsed >= 240){
                                        dayCountGTfour++;
                                    }
                                    if(item.AvgUsed < 240){
                                        dayCountLTfour++;
                                    }
                                    if(maximumusedPerday < item.AvgUsed){
                                        maximumusedPerday = item.AvgUsed;
                                    }
                                    if(minimumusedPerday > item.AvgUsed){
                                        minimumusedPerday = item.AvgUsed;
                                    }
                                    // One row fills the same slot in all four arrays, so the
                                    // arrays stay aligned by row.
                                    Pressurearray[pressindex++] = item.Pressure;
                                    Leakarray[leakindex++] = item.LeakRate;
                                    Pulsearray[pulseindex++] = item.PulseRate;
                                    Resparray[respindex++] = item.RespRate;
                                }
                                AITxtBox.Text = totalAI.ToString();
                                HITxtbox.Text = totalHI.ToString();
                                AHITxtbox.Text = totalAHI.ToString();
                                OAITxtbox.Text = totalOAI.ToString();
                                CAITxtBox.Text = totalCAI.ToString();
                                RERATxtbox.Text = totalRERA.ToString();
                                SNITxtbox.Text = totalSNI.ToString();
                                ODITxtbox.Text = totalODI.ToString();
                                DaysSelectedTxt.Text = totalCount.ToString();
                                // Example: `AvgUsed` values 200, 400 and 480 sum to 1080, giving
                                // 360 minutes and "6.0  Hrs". That same data gives 2 days at or
                                // above 240 and 1 below, longest "8.0  Hrs", and shortest 200/60
                                // rounded to "3.3  Hrs".
                                AvgDailyTxt.Text = ((totalAvgUsed/totalCount)/60).ToString("0.0") + "  Hrs";
                                DayCountGTfourTxt.Text = dayCountGTfour.ToString();
                                DayCountLTfourTxt.Text = dayCountLTfour.ToString();
                                LongusedPerdayTxt.Text = (maximumusedPerday/60).ToString("0.0") + "  Hrs";
                                ShortusedPerdayTxt.Text = (minimumusedPerday/60).ToString("0.0") + "  Hrs";
                            // The maximum starts at 0, so if no pressure is above 0 the shown
                            // maximum is 0.
                            float maxpress = 0;
                            for(int ix = 0; ix < pressindex; ix++){
                                    if(Pressurearray[ix] > maxpress){
                                        maxpress = Pressurearray[ix];
                                    }
                            }
                            // A unit of 0 shows the stored value and 1 multiplies by the class's
                            // `hpa` factor; any other value leaves the previous text in place.
                            // Every pressure output below follows this pattern.
                            if(GlobalUnit.GetPunit() == 0){
                                PressureMaxTxt.Text = maxpress.ToString();
                            }else if(GlobalUnit.GetPunit() == 1){    // COnvert cmh2o to hpa
                                PressureMaxTxt.Text = (maxpress * hpa).ToString();
                            }

                            float maxleak = 0;
                            for(int ix1 = 0; ix1 < leakindex; ix1++){
                                if(Leakarray[ix1] > maxleak){
                                    maxleak = Leakarray[ix1];
                                }
                            }
                            // Leak follows the same scheme with `GetLunit`, dividing by `lsc` for
                            // unit 1 and leaving old text for other values.
                            if(GlobalUnit.GetLunit() == 0){
                                LeakMaxTxt.Text = maxleak.ToString();
                            }else if(GlobalUnit.GetLunit() == 1){   // convert l/min to l/sec
                                LeakMaxTxt.Text = (maxleak / lsc).ToString();                            
                            }
                            // The median pressure is written to PressMedianTxt; totalCount > 0
                            // here, so the array is not empty.
                            float pressmedian = MedianCalc(Pressurearray);
                            // The pressure label is set only here, beside the median, so it is
                            // updated only for units 0 and 1.
                            if(GlobalUnit.GetPunit() == 0){
                                PressureLBL.Content = "Pressure (cmH2O) :";
                                PressMedianTxt.Text = pressmedian.ToString();
                            }else if(GlobalUnit.GetPunit() == 1){
                                PressureLBL.Content = "Pressure (hPa) :";
                                PressMedianTxt.Text = (pressmedian * hpa).ToString();
                            }


                            // This is the median leak value, shown in LeakMedianTxt.
                            float leakmedian = MedianCalc(Leakarray);
                            if(GlobalUnit.GetLunit() == 0){
                                LeakLBL.Content = "Leak (L/min) :";
                                LeakMedianTxt.Text = leakmedian.ToString();
                            }else if(GlobalUnit.GetLunit() == 1){
                                LeakLBL.Content = "Leak (L/sec) :";
                                LeakMedianTxt.Text = (leakmedian / lsc).ToString();
                            }
                            // `ComfortCalc` receives the whole pressure array, and its result goes
                            // through the same conversion as the median.
                            if (GlobalUnit.GetPunit() == 0){
                                ComfortPressTxt.Text = ComfortCalc(Pressurearray).ToString();
                            }else if(GlobalUnit.GetPunit() == 1){
                                ComfortPressTxt.Text = (ComfortCalc(Pressurearray) * hpa).ToString();
                            }
                            if(GlobalUnit.GetLunit() == 0){
                                // Leak comfort uses the full leak array and the `lsc` division for
                                // unit 1.
                                ComfortLeakTxt.Text = ComfortCalc(Leakarray).ToString();
                            }else if(GlobalUnit.GetLunit() == 1){
                                ComfortLeakTxt.Text = (ComfortCalc(Leakarray) / lsc).ToString();
                            }
                            // Seeded with the last filled slot; `pulseindex` equals the row count
                            // here, which is at least 1 inside this branch.
                            int pulsemin = Pulsearray[pulseindex - 1];
                            for(int ix4 = 0; ix4 < pulseindex; ix4++){
                                if(Pulsearray[ix4] < pulsemin){
                                    pulsemin = Pulsearray[ix4];
                                }
                            }
                            // Zero is shown as "--". Because the minimum covers all rows, one day
                            // with pulse 0 makes this field show "--".
                            if(pulsemin != 0){
                                PulseMinimumTxt.Text = pulsemin.ToString();
                            }else{
                                PulseMinimumTxt.Text = "--";
                            }

                            int averagevalpul = 0;
                            for(int ix4 = 0; ix4 < pulseindex; ix4++){
                                averagevalpul += Pulsearray[ix4];
                            }
                            // Integer division truncates: pulses 70, 71 and 73 sum to 214 and give
                            // 71. The divisor is the positive row count, so it cannot be zero
                            // here.
                            averagevalpul = averagevalpul / pulseindex;
                            if(averagevalpul != 0){
                                AvgPulseTxt.Text = averagevalpul.ToString();
                            }else{
                                AvgPulseTxt.Text = "--";
                            }    

                            // The maximum starts at 0, so "--" appears only when no pulse is above
                            // 0.
                            int maxpulse = 0;
                            for(int ix4 = 0; ix4 < pulseindex; ix4++){
                                if(Pulsearray[ix4] > maxpulse){
                                    maxpulse = Pulsearray[ix4];
                                }
                            }            
                            if(maxpulse != 0){
                                PulseMaxTxt.Text = maxpulse.ToString();
                            }else{
                                PulseMaxTxt.Text = "--";
                            }

                            // Respiration repeats the pulse steps on `Resparray`: seeded minimum,
                            // truncating average and "--" for zero.
                            int respmin = Resparray[respindex - 1];
                            for(int ix5 = 0; ix5 < respindex; ix5++){
                                if(Resparray[ix5] < respmin){
                                    respmin = Resparray[ix5];
                                }
                            }
                            if(respmin != 0){
                                RespMinimumTxt.Text = respmin.ToString();
                            }else{
                                RespMinimumTxt.Text = "--";
                            }

                            int ave = 0;
                            for(int ix5 = 0; ix5 < respindex; ix5++){
                                ave += Resparray[ix5];
                            }
                            // Same truncating division as the pulse average; `respindex` is the
                            // positive row count.
                            ave = ave / respindex;
                            if(ave != 0){
                                AvgRespTxt.Text = ave.ToString();
                            }else{
                                AvgRespTxt.Text = "--";
                            }
                            int maxresp = 0;
                            for(int ix5 = 0; ix5 < respindex; ix5++){
                                if(Resparray[ix5] > maxresp){
                                    maxresp = Resparray[ix5];
                                }
                            }
                            if(maxresp != 0){
                                RespMaxTxt.Text = maxresp.ToString();
                            }else{
                                RespMaxTxt.Text = "--";
                            }
                        }
                        else {
                            // No rows matched the patient and range, so the text boxes above are
                            // not written here and `nullfetch` handles the display for this
                            // patient.
                            nullfetch(patientid);
                        }
                        }
                        
                    }
                    else {
                        // Reached when the start is not after the end but a date lies after the
                        // current time. A visible `Window` is created only as the owner passed to
                        // `MessageBox.Show`, and it is closed once the awaited call completes.
                        var msgbox1 = new Window
                        {
                            IsVisible = true
                        };
                        var result1 = await MessageBox.Show(msgbox1, "Dates entered are incorrect", "Validation Error", MessageBox.MessageBoxButtons.Ok);
                        msgbox1.Close();
                        msgbox1 = null;
                    }

                }
            }
                catch (Exception ex) {
                 // Every failure in the method ends here, such as a date string `DateTime.Parse`
                 // rejects or a database error, and is only written to the console. Controls
                 // written before the failure keep their new values.
                 Console.WriteLine("Error ==>" + ex);
               
              }
            }
    }
}
