/*
 * Supports a patient-statistics view by clearing its result boxes, computing the most frequent and
 * median value of float readings, and binding named controls. InitializeComponent must run first,
 * because the other helpers use the TextBox fields it fills with FindControl.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Microsoft.EntityFrameworkCore;
using Avalonia.Controls.Primitives;

namespace CALRORIX
{
    public partial class ReviewStatisticsUC : UserControl
    {
        /// <summary>
        /// Static, so every instance of this control shares one 35-slot array, starting as zeros.
        /// </summary>
        public static int[] selectedindices = new int[35];
        
        /// <summary>
        /// Empties each summary box; a field FindControl left null would throw here.
        /// </summary>
        public void nullfetch(int patid)
        {
            AITxtBox.Clear();
            HITxtbox.Clear();
            AHITxtbox.Clear();
            OAITxtbox.Clear();
            CAITxtBox.Clear();
            RERATxtbox.Clear();
            SNITxtbox.Clear();
            ODITxtbox.Clear();
            DaysSelectedTxt.Clear();
            AvgDailyTxt.Clear();
            DayCountGTfourTxt.Clear();
            DayCountLTfourTxt.Clear();
            LongusedPerdayTxt.Clear();
            ShortusedPerdayTxt.Clear();
            PressureMaxTxt.Clear();
            PressMedianTxt.Clear();
            ComfortPressTxt.Clear();
            LeakMaxTxt.Clear();
            LeakMedianTxt.Clear();
            ComfortLeakTxt.Clear();
            RespMaxTxt.Clear();
            RespMinimumTxt.Clear();
            AvgRespTxt.Clear();
            PulseMaxTxt.Clear();
            PulseMinimumTxt.Clear();
            AvgPulseTxt.Clear();
        }

        /// <summary>
        /// Returns the mode by counting each distinct value, then taking the highest count: {8, 9,
        /// 9, 12} gives 9. An empty array makes First throw.
        /// </summary>
        public float ComfortCalc(float[] myarray)
        {

            Dictionary<float, int> comfortcounts = new Dictionary<float, int>();
            foreach (float num in myarray)
            {
                if (comfortcounts.ContainsKey(num))
                {
                    comfortcounts[num]++;
                }
                else
                {
                    comfortcounts[num]=1;
                }
            }
            var mostfrequent = comfortcounts.OrderByDescending(kv => kv.Value).First();
            return mostfrequent.Key;
        }

        /// <summary>
        /// The middle value of the sorted readings, or the mean of the two middle ones when the
        /// count is even. Example: {8, 12, 9} returns 9, {8, 9, 10, 12} returns 9.5.
        /// </summary>
        public static float MedianCalc(float[] myarray)
        {
            // Sorts a copy, so the caller's array is untouched; an empty array reaches sorted[-1]
            // and throws.
            float[] sorted = myarray.OrderBy(v => v).ToArray();
            int mid = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2;
        }

        /// <summary>
        /// Passing false skips loading markup, so lookups search only the current tree.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            DaysSelectedTxt = this.FindControl<TextBox>("DaysSelectedTxt");
            AvgDailyTxt = this.FindControl<TextBox>("AvgDailyTxt");
            DayCountGTfourTxt = this.FindControl<TextBox>("DayCountGTfourTxt");
            DayCountLTfourTxt = this.FindControl<TextBox>("DayCountLTfourTxt");
            LongusedPerdayTxt = this.FindControl<TextBox>("LongusedPerdayTxt");
            ShortusedPerdayTxt = this.FindControl<TextBox>("ShortusedPerdayTxt");
            AITxtBox = this.FindControl<TextBox>("AITxtBox");
            HITxtbox = this.FindControl<TextBox>("HITxtbox");
            AHITxtbox = this.FindControl<TextBox>("AHITxtbox");
            OAITxtbox = this.FindControl<TextBox>("OAITxtbox");
            CAITxtBox = this.FindControl<TextBox>("CAITxtBox");
            ODITxtbox = this.FindControl<TextBox>("ODITxtbox");
            RERATxtbox = this.FindControl<TextBox>("RERATxtbox");
            SNITxtbox = this.FindControl<TextBox>("SNITxtbox");
            PressureLBL=this.FindControl<Label>("PressureLBL");
            LeakLBL = this.FindControl<Label>("LeakLBL");
            PressMedianTxt = this.FindControl<TextBox>("PressMedianTxt");
            LeakMedianTxt = this.FindControl<TextBox>("LeakMedianTxt");
            ComfortPressTxt = this.FindControl<TextBox>("ComfortPressTxt");
            ComfortLeakTxt = this.FindControl<TextBox>("ComfortLeakTxt");
            PressureMaxTxt = this.FindControl<TextBox>("PressureMaxTxt");
            LeakMaxTxt = this.FindControl<TextBox>("LeakMaxTxt");
            RespLBL = this.FindControl<Label>("RespLBL");
            PulseLBL = this.FindControl<Label>("PulseLBL");
            RespMinimumTxt = this.FindControl<TextBox>("RespMinimumTxt");
            PulseMinimumTxt = this.FindControl<TextBox>("PulseMinimumTxt");
            AvgRespTxt = this.FindControl<TextBox>("AvgRespTxt");
            AvgPulseTxt = this.FindControl<TextBox>("AvgPulseTxt");
            RespMaxTxt = this.FindControl<TextBox>("RespMaxTxt");
            PulseMaxTxt = this.FindControl<TextBox>("PulseMaxTxt");
        }
    }
}
