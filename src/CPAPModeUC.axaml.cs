/*
 * A settings panel for CPAP mode, built from eleven drop-down lists. After the markup loads, the
 * lists are filled with fixed ON/OFF and number options, and mask types are read from the
 * database. getCPAPsetvalues reads the current choices into an ordered string list. fetchDBvalues
 * finds the newest CPAP settings row for the current patient and writes it to the console.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRORIX
{
    public partial class CPAPModeUC : UserControl
    {
        /// <summary>
        /// These fields are null until InitializeComponent looks each one up by name, so both
        /// constructors run it before cpapcombofills.
        /// </summary>
        ComboBox cpapcheckcombo,maxrampcombo,ezstartcombo,StartPressureCombo,
            smartstartstopcombo,senseawakecombo,autobrightnesscombo,humidifierpreheatcombo,optistartfeaturecombo
            ,TubeDiameterCombo,MaskTypeCombo;

        /// <summary>
        /// Static, so every instance shares one patient id, and the newest constructor call with an
        /// id sets it for all of them.
        /// </summary>
        public static int patientid;
        public List<MaskConfig> MaskNames {  get; set; }

        /// <summary>
        /// The seven on/off lists all use this same list instance as their items source.
        /// </summary>
        public List<string> yesno = new List<string>() { "ON", "OFF" };

        /// <summary>
        /// Enumerable.Range(start, count) gives 4 through 20, which is seventeen values.
        /// TubeDiaRange below gives 18, 19 and 20.
        /// </summary>
        public List<int> MaxRampRange = Enumerable.Range(4, 17).ToList();
        public List<int> TubeDiaRange = Enumerable.Range(18, 3).ToList();

        public List<int> StartPressureRange = Enumerable.Range(4, 17).ToList();

        public List<Settings> SettingValues { get; set; }
        public CPAPModeUC()
        {
            this.InitializeComponent();
            cpapcombofills();
        }
        /// <summary>
        /// Sets the shared patient id before the lists are filled. fetchDBvalues reads that id
        /// later.
        /// </summary>
        public CPAPModeUC(int patid)
        {
            this.InitializeComponent();
            patientid = patid;
            cpapcombofills();
        }
        public void cpapcombofills()
            {
            // The fixed lists are assigned before the database read, so they are already filled if
            // the read throws. The catch then skips only the mask list.
            try
            {
                cpapcheckcombo.ItemsSource = yesno;
                smartstartstopcombo.ItemsSource = yesno;
                humidifierpreheatcombo.ItemsSource = yesno;
                autobrightnesscombo.ItemsSource = yesno;
                ezstartcombo.ItemsSource = yesno;
                senseawakecombo.ItemsSource = yesno;
                optistartfeaturecombo.ItemsSource = yesno;
                maxrampcombo.ItemsSource = MaxRampRange;
                TubeDiameterCombo.ItemsSource = TubeDiaRange;
                StartPressureCombo.ItemsSource = StartPressureRange;
                using (DataContext dbContext = new DataContext())
                {
                    MaskNames = dbContext.MaskConfig.ToList();
                    Console.WriteLine(MaskNames);
                    // Only the MaskType of each row is shown, in the order the query returns them,
                    // and duplicates are kept.
                    var MaskList = MaskNames.Select(m => m.MaskType).ToList();
                    MaskTypeCombo.ItemsSource = MaskList;
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns twelve strings in a fixed order: "CPAP", then cpapcheck, max ramp, ezstart,
        /// start pressure, smart start/stop, sense awake, auto brightness, humidifier preheat,
        /// optistart, tube diameter and mask type. A list with nothing selected gives an empty
        /// string, so each value keeps its position. For example, a max ramp of 10 gives "10" at
        /// index 2.
        /// </summary>
        public List<string> getCPAPsetvalues()
        {
            List<string> CPAPSetvalues = new List<string>();
             string CPAP = "CPAP";
            CPAPSetvalues.Add(CPAP);
            string cpapcheck = "";
            if (cpapcheckcombo.SelectedItem != null)
            {
                cpapcheck = cpapcheckcombo.SelectedItem.ToString();
                Console.WriteLine(cpapcheck);
            }
            CPAPSetvalues.Add(cpapcheck);
            string maxram = "";
            if (maxrampcombo.SelectedItem != null)
            {
                maxram = maxrampcombo.SelectedItem.ToString();
            }
            CPAPSetvalues.Add(maxram);
            string ezstart = "";
            if (ezstartcombo.SelectedItem != null)
            {
                ezstart = ezstartcombo.SelectedItem.ToString();
            }
            CPAPSetvalues.Add(ezstart);
            string startpressure = "";
            if (StartPressureCombo.SelectedItem != null)
            {
                startpressure = StartPressureCombo.SelectedItem.ToString();
            }

            CPAPSetvalues.Add(startpressure);
            string smartstartstop = "";
            if (smartstartstopcombo.SelectedItem != null)
            {
                smartstartstop = smartstartstopcombo.SelectedItem.ToString();
            }
            CPAPSetvalues.Add(smartstartstop);
            string senseawake = "";
            if (senseawakecombo.SelectedItem != null)
            {
                senseawake = senseawakecombo.SelectedItem.ToString();
            }
            CPAPSetvalues.Add(senseawake);
            string autobrightness = "";
            if (autobrightnesscombo.SelectedItem != null)
            {
                autobrightness = autobrightnesscombo.SelectedItem.ToString();
               
            }
            CPAPSetvalues.Add(autobrightness);
            string humidifierpreheat = "";
            if (humidifierpreheatcombo.SelectedItem != null)
            {
                humidifierpreheat = humidifierpreheatcombo.SelectedItem.ToString();

            }
            CPAPSetvalues.Add(humidifierpreheat);
            string optistartfeature = "";
            if (optistartfeaturecombo.SelectedItem != null)
            {
                optistartfeature = optistartfeaturecombo.SelectedItem.ToString();

            }

            CPAPSetvalues.Add(optistartfeature);
            string tubediameter = "";
            if (TubeDiameterCombo.SelectedItem != null)
            {
                tubediameter = TubeDiameterCombo.SelectedItem.ToString();
            }
            CPAPSetvalues.Add(tubediameter);
            string masktype = "";
            if (MaskTypeCombo.SelectedItem != null)
            {
                masktype = MaskTypeCombo.SelectedItem.ToString();
            }
            CPAPSetvalues.Add(masktype);
            return CPAPSetvalues;
        }

        /// <summary>
        /// Calling with loadXaml false skips loading the markup but still looks up each named combo
        /// box.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            cpapcheckcombo = this.FindControl<ComboBox>("cpapcheckcombo");
            maxrampcombo = this.FindControl<ComboBox>("maxrampcombo");
            ezstartcombo = this.FindControl<ComboBox>("ezstartcombo");
            StartPressureCombo = this.FindControl<ComboBox>("StartPressureCombo");
            smartstartstopcombo = this.FindControl<ComboBox>("smartstartstopcombo");
            senseawakecombo = this.FindControl<ComboBox>("senseawakecombo");
            autobrightnesscombo = this.FindControl<ComboBox>("autobrightnesscombo");
            humidifierpreheatcombo = this.FindControl<ComboBox>("humidifierpreheatcombo");
            optistartfeaturecombo = this.FindControl<ComboBox>("optistartfeaturecombo");
            TubeDiameterCombo = this.FindControl<ComboBox>("TubeDiameterCombo");
            MaskTypeCombo = this.FindControl<ComboBox>("MaskTypeCombo");
        }
        public void fetchDBvalues()
        {
            try
            {
                // The static id is copied here, so the lookup uses the value from the newest
                // constructor call that set it.
                int targetPatientId = patientid;
                string targetMode = "CPAP";

                using (DataContext dbContext = new DataContext())
                {
                    SettingValues = dbContext.Settings.ToList();
                    Console.WriteLine(SettingValues);
                    // LastOrDefault takes the final matching row in the order the Settings query
                    // returns it. With no row for this patient in "CPAP" mode, the result is null.
                    var selectedRow = SettingValues.LastOrDefault(row => row.PatientId == targetPatientId && row.Mode == targetMode);

                    Console.WriteLine(selectedRow);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
