/*
 * Computes therapy statistics for one patient over a chosen date range and writes them into the
 * control's text boxes and labels. EnddateSelection parses the two date strings, loads the
 * patient's day-summary rows joined to their imports, and walks the rows once to build totals,
 * usage figures and per-day arrays of pressure, leak, pulse and respiration. Those arrays then
 * feed the max, median, comfort, min and average figures, with pressure and leak converted by the
 * unit codes read from GlobalUnit. The patientid, hpa and lsc members are read here, so they must
 * be set before the call. When no row matches, nullfetch handles the display instead.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Microsoft.EntityFrameworkCore;

namespace CALRORIX;

public partial class ReviewStatisticsUC : UserControl
{
    /// <summary>
    /// Runs as async void so it can await the error dialog, which means callers get no task to
    /// await and no exception back. Each use of the arguments parses them again with DateTime.Parse
    /// under the current culture.
    /// </summary>
    public async void EnddateSelection(string startdate, string enddate)
    {
        // Any exception, including one from an unparsable date string, is swallowed by the empty
        // catch, so the view simply stays as it was.
        try
        {
            // A start date after the end date falls through this test with no message and no
            // change to the view.
            if (DateTime.Parse(startdate)<=DateTime.Parse(enddate))
            {
                var now = DateTime.Now;
                // Either date later than the current moment sends control to the error dialog; for
                // example, an end date of tomorrow is rejected even when the start date is valid.
                if (DateTime.Parse(startdate)<=DateTime.Parse(enddate) && DateTime.Parse(startdate)<=now && DateTime.Parse(enddate)<=now)
                {
                    // The index totals are plain sums over the selected rows, not averages, so ten
                    // days with AHI 2.0 each show 20.
                    float totalai = 0f,totalhi=0f,totalahi=0f,totaloai=0f,totalcai=0f,totalrera=0f,totalsni=0f,totalodi=0f,totalusg=0f;
                    // maxtime starts at 0, and mintime is later seeded from the first row, so the
                    // minimum comes from real data rather than from the zero start.
                    float maxtime, mintime;
                    totalai = totalhi = totalahi = totaloai= totalcai=totalrera= totalsni= totalodi= totalusg= 0;
                    maxtime = 0;
                    mintime = 0;
                    int dayCount = 0;
                    // The four array indices advance together, one step per row, so each equals
                    // dayCount once the loop ends.
                    int dayCountGTfour = 0,dayCountLTfour = 0,pressindex=0,leakindex=0,pulseindex=0,respindex=0;
                    using (var dbcontext = new DataContext())
                    {
                        // The join is loaded into memory before filtering, and only this patient's
                        // day-summary rows marked from the start date up to the end of the end date
                        // are kept.
                        var importdates = dbcontext.STRDaySumTable
                            .Join(dbcontext.ImportTable,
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
                                }).ToList().Where(i => i.PatientId == patientid && DateTime.TryParseExact(i.DateTimeMarked, "dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var marked) && marked >= DateTime.Parse(startdate) && marked < DateTime.Parse(enddate).AddDays(1)).ToList();
                        // dayCount counts rows, not distinct calendar days, so two summary rows
                        // marked on the same day count twice.
                        dayCount = importdates.Count; 
                        // Each array is sized to exactly the row count and filled in row order,
                        // which lets the later loops bound themselves by the matching index.
                        float[] Pressurearray = new float[dayCount];
                        float[] Leakarray = new float[dayCount];
                        int[] Pulsearray = new int[dayCount];
                        int[] Resparray = new int[dayCount];
                        // Every step inside this block needs at least one row, because the pulse
                        // and respiration minima read the last array slot and the averages divide
                        // by the count.
                        if (dayCount > 0)
                        {
                            mintime = importdates[0].AvgUsed;
                            foreach (var importquery in importdates)
                            {
                                totalai += importquery.AI;
                                totalhi += importquery.HI;
                                totalahi += importquery.AHI;
                                totaloai += importquery.OAI;
                                totalcai += importquery.CAI;
                                totalrera += importquery.RERA;
                                totalsni += importquery.SNI;
                                totalodi += importquery.ODI;
                                totalusg += importquery.AvgUsed;
                                // AvgUsed is compared with 240 and later divided by 60 for hours,
                                // so a day counts toward the long-use tally at four hours or more,
                                // while 239 counts toward the short tally. The two tests place
                                // every row in exactly one of the two counts.
                                if (importquery.AvgUsed >= 240)
                                    dayCountGTfour++;
                                if (importquery.AvgUsed < 240)
                                    dayCountLTfour++;
                                if (maxtime<importquery.AvgUsed)
                                    maxtime = importquery.AvgUsed;

                                if (mintime > importquery.AvgUsed)
                                    mintime = importquery.AvgUsed;

                                Pressurearray[pressindex++] = importquery.Pressure;
                                Leakarray[leakindex++] = importquery.LeakRate;
                                Pulsearray[pulseindex++] = importquery.PulseRate;
                                Resparray[respindex++] = importquery.RespRate;
                            }

                            AITxtBox.Text = totalai.ToString();
                            HITxtbox.Text = totalhi.ToString();
                            AHITxtbox.Text = totalahi.ToString();
                            OAITxtbox.Text = totaloai.ToString();
                            CAITxtBox.Text = totalcai.ToString();
                            RERATxtbox.Text = totalrera.ToString();
                            SNITxtbox.Text = totalsni.ToString();
                            ODITxtbox.Text = totalodi.ToString();
                            DaysSelectedTxt.Text = dayCount.ToString();
                            // Average daily use is the total divided by the row count, then by 60;
                            // for example, 3 rows totalling 900 give 900 / 3 / 60 = 5.0 Hrs.
                            AvgDailyTxt.Text = (totalusg / dayCount / 60f).ToString("0.0") + "  Hrs";
                            DayCountGTfourTxt.Text = dayCountGTfour.ToString();
                            DayCountLTfourTxt.Text = dayCountLTfour.ToString();
                            LongusedPerdayTxt.Text = (maxtime / 60f).ToString("0.0") + "  Hrs";
                            ShortusedPerdayTxt.Text = (mintime / 60f).ToString("0.0") + "  Hrs";

                            //for finding the max value of each statistic.

                            var maxvalue = 0f;
                            // The maximum starts at 0, so if every pressure were negative the
                            // shown maximum would be 0.
                            for (var p = 0; p < pressindex; p++)
                                if (Pressurearray[p] > maxvalue)
                                    maxvalue = Pressurearray[p];
                            // Only unit codes 0 and 1 are handled, and any other code leaves the
                            // previous text in place. Code 1 multiplies the stored value by hpa.
                            if (GlobalUnit.GetPunit() == 0)
                                PressureMaxTxt.Text = maxvalue.ToString();
                            else if (GlobalUnit.GetPunit() == 1)
                                PressureMaxTxt.Text = (maxvalue * hpa).ToString();


                            var maxleak = 0f;
                            for (var p = 0; p < leakindex; p++)
                                if (Leakarray[p] > maxleak)
                                    maxleak = Leakarray[p];

                            // Leak unit code 1 divides the stored value by lsc, and codes other
                            // than 0 and 1 leave the text unchanged.
                            if (GlobalUnit.GetLunit() == 0)
                                LeakMaxTxt.Text = maxleak.ToString();
                            else if (GlobalUnit.GetLunit() == 1)
                                LeakMaxTxt.Text = (maxleak / lsc).ToString();



                            // The median is taken over every kept day; dayCount is above zero.
                            var medianPressure = MedianCalc(Pressurearray);
                            // The label is set together with the value, so for codes 0 and 1 the
                            // shown unit matches the number beside it.
                            if (GlobalUnit.GetPunit() == 0)
                            {
                                PressureLBL.Content = "Pressure (cmH2O) :";
                                PressMedianTxt.Text = medianPressure.ToString();
                            }
                            else if (GlobalUnit.GetPunit() == 1)
                            {
                                PressureLBL.Content = "Pressure (hPa) :";
                                PressMedianTxt.Text = (medianPressure * hpa).ToString();
                            }
                            var medianleak = MedianCalc(Leakarray);
                            if (GlobalUnit.GetLunit() == 0)
                            {
                                LeakLBL.Content = "Leak (L/min) :";
                                LeakMedianTxt.Text = medianleak.ToString();
                            }
                            else if (GlobalUnit.GetLunit() == 1)
                            {
                                LeakLBL.Content = "Leak (L/sec) :";
                                LeakMedianTxt.Text = (medianleak / lsc).ToString();
                            }

                            // ComfortCalc runs on the same arrays as the median, and its result
                            // gets the same unit conversion as the pressure and leak figures
                            // above.
                            if (GlobalUnit.GetPunit() == 0)
                                ComfortPressTxt.Text = ComfortCalc(Pressurearray).ToString();
                            else if (GlobalUnit.GetPunit() == 1)
                                ComfortPressTxt.Text = (ComfortCalc(Pressurearray) * hpa).ToString();

                            if (GlobalUnit.GetLunit() == 0)
                                ComfortLeakTxt.Text = ComfortCalc(Leakarray).ToString();
                            else if (GlobalUnit.GetLunit() == 1)
                                ComfortLeakTxt.Text = (ComfortCalc(Leakarray) / lsc).ToString();

                            // Seeding the minimum from a real reading rather than from 0 keeps the
                            // smallest actual value, because a seed of 0 would win against every
                            // positive reading.
                            var minpulse = Pulsearray[pulseindex - 1];
                            for (var p = 0; p < pulseindex; p++)
                                if (Pulsearray[p] < minpulse)
                                    minpulse = Pulsearray[p];

                            var avgpulse = 0;
                            for (var p = 0; p < pulseindex; p++)
                                avgpulse += Pulsearray[p];

                            // Integer division truncates the average, so readings 60 and 61 sum to
                            // 121 and give 60, not 60.5.
                            avgpulse /= pulseindex;

                            var bigp = 0;
                            for (var p = 0; p < pulseindex; p++)
                                if (Pulsearray[p] > bigp)
                                    bigp = Pulsearray[p];

                            // A zero result is shown as "--", so a single 0 reading in the range
                            // makes the minimum display as a dash rather than a number.
                            if (minpulse != 0)
                                PulseMinimumTxt.Text = minpulse.ToString();
                            else
                                PulseMinimumTxt.Text = "--";
                            if (avgpulse != 0)
                                AvgPulseTxt.Text = avgpulse.ToString();
                            else
                                AvgPulseTxt.Text = "--";
                            if (bigp != 0)
                                PulseMaxTxt.Text = bigp.ToString();
                            else
                                PulseMaxTxt.Text = "--";

                            // Respiration goes through the same minimum, truncated average and
                            // maximum steps as pulse, and a zero result again shows as "--".
                            var minresp = Resparray[respindex - 1];
                            for (var p = 0; p < respindex; p++)
                                if (Resparray[p] < minresp)
                                    minresp = Resparray[p];
                            var avgresp = 0;
                            for (var p = 0; p < respindex; p++)
                                avgresp += Resparray[p];

                            avgresp /= respindex;

                            var bigr = 0;
                            for (var p = 0; p < respindex; p++)
                                if (Resparray[p] > bigr)
                                    bigr = Resparray[p];

                            if (minresp != 0)
                                RespMinimumTxt.Text = minresp.ToString();
                            else
                                RespMinimumTxt.Text = "--";
                            if (avgresp != 0)
                                AvgRespTxt.Text = avgresp.ToString();
                            else
                                AvgRespTxt.Text = "--";
                            if (bigr != 0)
                                RespMaxTxt.Text = bigr.ToString();
                            else
                                RespMaxTxt.Text = "--";
                        }
                        else
                            nullfetch(patientid);
                    }
                }
                else
                {
                    // A new visible Window is created only to own the message box and is closed
                    // once the awaited dialog returns.
                    var window = new Window();
                    window.IsVisible = true;
                    await MessageBox.Show(window, "Dates entered are incorrect", "Validation Error", MessageBox.MessageBoxButtons.Ok);
                    window.Close();
                }
            }
        }
        catch
        {
            // ignored
        }
        
    }
}
