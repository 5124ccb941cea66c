/*
 * Edits and exports a patient's device settings: mode, pressure and ramp combos sit beside an
 * ApapCpapModeUC child in ModePanel that supplies ten further values. Construction with a patient
 * id loads that patient's last SettingsTable row into the combos and fills the child from the
 * database. Selection handlers rebuild the pressure and ramp lists and update the child; the first
 * ramp or minimum-pressure selection makes a new child, and later ones reuse it. Export checks for
 * a ready removable drive, writes one CSV line under SETTINGS on the path held by
 * D_MasterWindow.driveLetterCopy, then saves the same values as a new SettingsTable row. Patient
 * id, ramp, pressure and mode state live in static fields, so every instance shares them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;



namespace CALRORIX
{
    public partial class NewDeviceConfigUC : UserControl
    {
        /// <summary>
        /// Filled from the ModeConfig table by mainfetch or getModeCombovalues; ModeCombo shows the
        /// ModeName values in this order, so the saved mode index is a position in this list.
        /// </summary>
        public List<ModeConfig> ModeNames { get; set; }
        /// <summary>
        /// Every SettingsTable row, loaded by mainfetch to find the patient's latest settings.
        /// </summary>
        public List<SettingsTable> SettingVal { get; set; }

        public List<Settings> SettingValues { get; set; }

        public string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// Ramp choices 0, 5, 10 … 60: the numbers 0 to 60 filtered to multiples of 5, giving 13
        /// items; a stored ramp off this grid matches no item.
        /// </summary>
        public List<int> MaxRampRange = Enumerable.Range(0, 61).Where(x => x % 5 == 0).ToList();
        /// <summary>
        /// Static, so shared by every instance: the constructor and tagHeader set it, and the child
        /// fill calls and the export row read it.
        /// </summary>
        public static int patientid;
        /// <summary>
        /// Static; mainfetch copies the ImportId of the loaded row into it.
        /// </summary>
        public static int importid;
        /// <summary>
        /// Last selected ramp and minimum pressure, stored by the selection handlers before being
        /// passed to the child.
        /// </summary>
        public static int maxrmp;
        public static double minpress;
        /// <summary>
        /// The child that supplies the ten export values; the first ramp selection and the first
        /// minimum-pressure selection each replace it with a new instance.
        /// </summary>
        private ApapCpapModeUC childobj;
        /// <summary>
        /// Index given to ModeCombo by getModeCombovalues when the patient has no saved row;
        /// static, default 0.
        /// </summary>
        public static int modeselect;
        public static string mode;

        /// <summary>
        /// Count every SelectionChanged on the ramp and minimum-pressure combos, including events
        /// with nothing selected, and are never reset; only whether a count is 1 or above 1 picks
        /// the branch in the handlers.
        /// </summary>
        public int maxRampSelections = 0;
        public int minPressSelections = 0;
        /// <summary>
        /// Leaves childobj unset, so export ends in its error popup until a ramp or
        /// minimum-pressure selection has created a child.
        /// </summary>
        public NewDeviceConfigUC()
        {
            InitializeComponent();
        }

        public NewDeviceConfigUC(int pid)
        {
            try
            {
                InitializeComponent();

                // An id of zero or below leaves the combos empty and creates no child.
                if (pid > 0)
                {
                    patientid = pid;
                    // getpid runs before mainfetch and fetchDBvalues so the child has the id
                    // before it is filled; the child goes into ModePanel only after its values are
                    // loaded.
                    childobj = new ApapCpapModeUC();
                    childobj.getpid(pid);
                    mainfetch(pid);
                    childobj.fetchDBvalues();
                    panelview(childobj);
                           
                }

            }
            catch (Exception e)
            {
                // Any failure is only logged; the control keeps whatever was filled so far.
                Console.WriteLine(e);
            }
        }

        // to fetch the initial default values DB to combobox  fills for the older patients
        public void mainfetch(int pid)
        {
            try
            {
                /// Create an instance of your DataContext
                int targetPatientId = pid;

                using (var dbContext = new DataContext())
                {
                    SettingVal = dbContext.SettingsTable.ToList();
                    Console.WriteLine(SettingVal);
                    // Loads the whole table and takes the last matching row in returned order as
                    // the patient's current settings. With no row the mode list is filled and the
                    // other combos stay unselected.
                    var lastValue = SettingVal.LastOrDefault(row => row.PatientId == targetPatientId);

                    Console.WriteLine(lastValue);

                    if (lastValue != null)
                    {
                        importid = lastValue.ImportId;

                        // Mode names are loaded here only when a saved row exists; without one
                        // getModeCombovalues loads them instead.
                        using (var dbContext1 = new DataContext())
                        {

                            ModeNames = dbContext1.ModeConfig.ToList();

                            Console.WriteLine(ModeNames);
                        }
                        var modevalues = ModeNames.Select(m => m.ModeName).ToList();
                        ModeCombo.ItemsSource = modevalues;

                        // Mode holds the saved combo index as an int while the items are name
                        // strings, so the index set in the branch below is what selects the entry.
                        ModeCombo.SelectedItem = lastValue.Mode;

                        // Stored mode 0 selects the first entry and any other value the second;
                        // modeCombo_Selected is where the pressure lists are filled, so the mode
                        // is chosen before the pressures.
                        if (lastValue.Mode == 0)
                        {
                            ModeCombo.SelectedIndex = 0;
                            // The float goes through its text to become a double so it equals a
                            // list entry: the lists hold doubles such as 6.5, and a boxed float
                            // 6.5 does not equal a boxed double 6.5.
                            MinPressCombo.SelectedItem = double.Parse(lastValue.MinPressure.ToString());

                        }
                        else
                        {
                            ModeCombo.SelectedIndex = 1;
                            MinPressCombo.SelectedItem = double.Parse(lastValue.MinPressure.ToString());
                            // Only the second mode restores a maximum pressure.
                            MaxPressCombo.SelectedItem = double.Parse(lastValue.MaxPressure.ToString());
                        }

                        // Matches only a stored ramp that is a multiple of 5 from 0 to 60.
                        MaxRampCombo.SelectedItem = lastValue.MaxRamp;

                    }
                    else
                    {
                        getModeCombovalues();
                    }


                }


            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

        }


        // Import device SD card
        public async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
              
                //For checking SD card is connected or not
                if (!IsSdCardDetected())
                {
                    await ShowPopupMessage("SD card is not detected", "Error", false);
                    return;
                }

                //For checking are values are empty or not while exporting
                var acvalues = childobj.getApapCpapvalues();

                // The child must return at least ten values, which fill the ten columns after the
                // ramp; the maximum pressure is not checked here, so in the second mode an empty
                // maximum combo throws on parsing and ends in the generic error popup.
                if (acvalues.Count < 10 || ModeCombo.SelectedIndex < 0 || MaxRampCombo.SelectedItem == null || MinPressCombo.SelectedItem == null)
                {
                    await ShowPopupMessage("Select all the fields", "Error", false);
                    return;
                }

                // These locals shadow the static mode and minpress fields, which this handler
                // leaves unchanged; a mode index other than 0 or 1 saves both pressures as 0.
                int mode = ModeCombo.SelectedIndex;
                float minpress = 0, maxpress = 0;
                int mxrmp = int.Parse(MaxRampCombo.SelectedItem.ToString());

                if (ModeCombo.SelectedIndex == 0)
                {
                    minpress = float.Parse(MinPressCombo.SelectedItem.ToString());
                }
                else if (ModeCombo.SelectedIndex == 1)
                {
                    minpress = float.Parse(MinPressCombo.SelectedItem.ToString());
                    maxpress = float.Parse(MaxPressCombo.SelectedItem.ToString());
                }


                // Add settings to DBcontext for set the patient's settings
                using (var context = new DataContext())
                {
                    // Export to CSV. A failed write throws to the catch below, so no row is saved
                    // and no success is shown.
                    csvSettingsWrite(acvalues, mode, minpress, maxpress, mxrmp);

                    // The row holds what the file holds, in the columns the import fills.
                    var newPatient = new SettingsTable
                    {
                        PatientId = patientid,
                        Mode = mode,
                        MinPressure = minpress,
                        MaxPressure = maxpress,
                        MaxRamp = mxrmp,
                        StartPressure = float.Parse(acvalues[0]),
                        RampTime = int.Parse(acvalues[1]),
                        SmartStart = int.Parse(acvalues[2]),
                        TubeDiameter = int.Parse(acvalues[3]),
                        EPR = int.Parse(acvalues[4]),
                        Humidity = int.Parse(acvalues[5]),
                        Preheat = int.Parse(acvalues[6]),
                        EZStart = int.Parse(acvalues[7]),
                        SenseAwake = int.Parse(acvalues[8]),
                        MaskType = int.Parse(acvalues[9]),
                        WriteDate = DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture),
                    };
                    // The initializer above parses the child values after the CSV is written, so a
                    // parse failure leaves the new file on the card while no row is saved.
                    context.SettingsTable.Add(newPatient);
                    context.SaveChanges();

                    // The popup task is discarded, so the handler returns without waiting for the
                    // box to close.
                    _ = ShowPopupMessage("\n Device configuration has been successfully \n               exported to the SD card", "Export Configuration", false);
                }
            }
            catch (Exception exg)
            {
                // Failures from the value check, parsing, the CSV write or the save all end here
                // with one generic message.
                Console.WriteLine(exg.ToString());
                _ = ShowPopupMessage("An unexpected error occurred during export.", "Error", false);
            }
           
        }

        /// <summary>
        /// Returns the root name of the first drive that is ready and reported as removable, such
        /// as E:\ on Windows, or an empty string when none is found or enumeration throws.
        /// </summary>
        private string GetSdCardDriveLetter()
        {
            try
            {
                //For check SD card is attached with the device
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    // IsReady skips removable slots with no media; any removable drive counts, not
                    // only an SD card.
                    if (drive.IsReady && drive.DriveType == DriveType.Removable)
                    {
                        return drive.Name;
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Only checks that some removable drive is ready; the CSV path comes from
        /// D_MasterWindow.driveLetterCopy, not from the drive found here.
        /// </summary>
        private bool IsSdCardDetected()
        {
            string sdCardDriveLetter = GetSdCardDriveLetter();
            return !string.IsNullOrEmpty(sdCardDriveLetter);
        }

        /// <summary>
        /// Runs on the UI thread at the highest dispatcher priority and, when the control sits in a
        /// window, awaits the box shown over that window.
        /// </summary>
        private async Task ShowPopupMessage(string message, string title, bool showPatientPopup = false)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // This instance is not passed to MessageBox.Show; only the Closing handler below
                // refers to it.
                MessageBox msgbox = new MessageBox();
                var parentWindow = this.VisualRoot as Window;

                if (parentWindow != null)
                {
                    var result = await MessageBox.Show(parentWindow, message, title, MessageBox.MessageBoxButtons.Ok);
                    // Attached after the box returns, and each call adds another handler to the
                    // window's Closing event.
                    parentWindow.Closing += (_, _) =>
                    {
                        msgbox.Close();
                    };
                    if (showPatientPopup)
                    {
                    }
                }
                else
                {
                    // Without a parent window a fixed error text is shown instead of the message,
                    // and that box is not awaited.
                    MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                }
            }, DispatcherPriority.MaxValue);
        }

        /// <summary>
        /// Fills ModeCombo with the ModeConfig names in table order and selects the static
        /// modeselect index; errors are only logged.
        /// </summary>
        public void getModeCombovalues()
        {
            try
            {
                using (var dbContext1 = new DataContext())
                {

                    ModeNames = dbContext1.ModeConfig.ToList();

                    Console.WriteLine(ModeNames);
                }
                var modevalues = ModeNames.Select(m => m.ModeName).ToList();
                ModeCombo.ItemsSource = modevalues;

                ModeCombo.SelectedIndex = modeselect;

            }

            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

      
        /// <summary>
        /// Handling the Mode combo selection results to filling the MAX, MIN rpm,pressure values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        ///

        public void modeCombo_Selected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The ramp list is set on every mode change, whatever the mode name.
                MaxRampCombo.ItemsSource = MaxRampRange;

                var selectedItem = (string)ModeCombo.SelectedItem;
                Console.WriteLine(selectedItem);

                // Compared by exact name: only CPAP and APAP change the pressure lists and labels;
                // any other name leaves them as they were.
                if (selectedItem == "CPAP")
                {
                    // Half steps 10 to 50 times 0.5, so the CPAP pressure runs 5.0 to 25.0 in 41
                    // items.
                    var CPAPMinPressRange = Enumerable.Range(10, 41).Select(x => x * 0.5).ToList();
                    MinPressCombo.ItemsSource = CPAPMinPressRange;

                    MinPressLBL.Content = ("Pressure :");
                    // CPAP has a single pressure, so the maximum combo, its label and
                    // comboBoxContainer are hidden.
                    MaxPressLBL.IsVisible = false;
                    MaxPressCombo.IsVisible = false;

                    comboBoxContainer.IsVisible = false;

                }
                else if (selectedItem == "APAP")
                {
                    // APAP minimum runs 8 to 48 times 0.5, giving 4.0 to 24.0; the maximum below
                    // runs 5.0 to 25.0 until MinPressCombo_Selected narrows it.
                    var APAPMinPressRange = Enumerable.Range(8, 41).Select(x => x * 0.5).ToList();
                    MinPressCombo.ItemsSource = APAPMinPressRange;
                    MinPressLBL.Content = ("Min Pressure :");


                    var APAPMaxPressRange = Enumerable.Range(10, 41).Select(x => x * 0.5).ToList();
                    MaxPressCombo.ItemsSource = APAPMaxPressRange;
                    
                    MaxPressLBL.IsVisible = true;
                    MaxPressCombo.IsVisible = true;

                    comboBoxContainer.IsVisible = true;

                }

            }

            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }

        /// <summary>
        /// combobox handling and change values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        public void MaxRampCombo_Selected(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                maxRampSelections++;
                if (MaxRampCombo.SelectedIndex > -1 && maxRampSelections == 1)
                {
                    maxrmp = int.Parse(MaxRampCombo.SelectedItem.ToString());

                    // First selection: a new child replaces the one in ModePanel and is filled
                    // from patientid through combofills.
                    childobj = new ApapCpapModeUC();
                    childobj.setmaxramp(maxrmp);
                    panelview(childobj);
                    childobj.combofills(patientid);
                    
                }
                else if(MaxRampCombo.SelectedIndex > -1 && maxRampSelections >1)
                {

                    // Later selections keep the current child and only refill its ramp-time
                    // choices for the new maximum ramp.
                    maxrmp = int.Parse(MaxRampCombo.SelectedItem.ToString());
                    
                    childobj.setmaxramp(maxrmp);
                    panelview(childobj);
                    childobj.ramptimefills(patientid);

                }


            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }
  
        public void MinPressCombo_Selected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                minPressSelections++;

                if (MinPressCombo.SelectedIndex > -1 && minPressSelections == 1)
                 {

                    minpress = float.Parse(MinPressCombo.SelectedItem.ToString());
                    
                    // First selection builds and fills a new child, as the ramp handler does; the
                    // maximum list keeps the range set by the mode.
                    childobj = new ApapCpapModeUC();
                    childobj.setminpress(minpress);
                    panelview(childobj);
                    childobj.combofills(patientid);

                }
                else if (MinPressCombo.SelectedIndex > -1 && minPressSelections > 1)
                {

                    // Later selections reuse the child and narrow the maximum list to values at
                    // least 1.0 above the minimum.
                    minpress = float.Parse(MinPressCombo.SelectedItem.ToString());

                    childobj.setminpress(minpress);

                    //modify max combobox values after min selection

                    // Determine the starting number based on the minpress value
                    double RangeStart;

                    if (minpress % 1 == 0)
                    {
                        RangeStart = minpress + 1;
                    }
                    else
                    {
                        RangeStart = minpress + 1;
                    }

                    // Half steps from minpress + 1 up to 25.0 (half step 50). For example, minpress
                    // 6.5 gives start 15, so the list runs 7.5 to 25.0 in 36 items; a CPAP pressure
                    // above 24.0 gives an empty list.
                    var APAPMaxPressRange = Enumerable.Range((int)(RangeStart*2) ,Math.Max(0, 51 - (int)(RangeStart*2))).Select(x => x * 0.5).ToList();
                    // Replacing ItemsSource swaps the whole list, so a maximum chosen before may
                    // no longer be among the items.
                    MaxPressCombo.ItemsSource = APAPMaxPressRange;

                    //Children panel loading
                    panelview(childobj);
                    // The child's start-pressure choices are then refilled for the new minimum.
                    childobj.startpressurefills(patientid);

                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }

        //View the panel on usercontrol
        public void panelview(ApapCpapModeUC childobj)
        {
            try
            {
                // Removes the first child when the panel already has one, so each call replaces it
                // instead of stacking a second; passing the child already shown removes and
                // re-adds it.
                if (ModePanel.Children.Count !=0)
                {
                    ModePanel.Children.Remove(ModePanel.Children[0]);
                    ModePanel.IsVisible = true;
                    ModePanel.Children.Add(childobj);
                    ModePanel.BringIntoView();

                }
                else if(ModePanel.Children.Count >= 0)
                {
                    ModePanel.IsVisible = true;
                    ModePanel.Children.Add(childobj);
                    ModePanel.BringIntoView();
                }


            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        //Tag header view

        public void tagHeader(int pId)
        {
            try
            {
                //If patient id equals zero meaning, no patient has been selected.
                patientid = pId;

                // Each call adds a new header to TagGrid without removing an earlier one; Read
                // loads it for pId before it is attached.
                PatientTagHeaderUC tagheader = new PatientTagHeaderUC();

                tagheader.Read(pId);

                TagGrid.Children.Add(tagheader);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Writes one line: mode index, min, max, ramp, then the ten child values. Numbers take the
        /// current culture's format. A failed write is logged and thrown to the caller.
        /// </summary>
        public void csvSettingsWrite(List<string>csvWritevalues,int mode, float minpress, float maxpress, int mxrmp)
        {
            try
            {
                // An empty list writes nothing and returns without error; a non-empty list needs
                // at least ten entries, or the indexing below throws and is rethrown.
                if(csvWritevalues.Count > 0)
                {
                    //Get the letter of the SD card
                    string destinationFolder = D_MasterWindow.driveLetterCopy;


                    // The "SETTINGS" directory inside the destination folder
                    string csvFolder = Path.Combine(destinationFolder, "SETTINGS");
                    // Does nothing when SETTINGS already exists.
                    Directory.CreateDirectory(csvFolder);

                    // Specify the file path
                    string filePath = Path.Combine(csvFolder, "SETTINGS.csv");

                    // Example: mode 1, minimum 6.5, maximum 12, ramp 30 gives 1,6.5,12,30 followed
                    // by the ten child values; where the culture uses a decimal comma, 6.5 is
                    // written as 6,5 and adds a field.
                    string[] rows = new[]
                    {
                            $"{mode},{minpress},{maxpress},{mxrmp},{csvWritevalues[0]},{csvWritevalues[1]},{csvWritevalues[2]},{csvWritevalues[3]},{csvWritevalues[4]},{csvWritevalues[5]},{csvWritevalues[6]},{csvWritevalues[7]},{csvWritevalues[8]},{csvWritevalues[9]}",
                    };

                    // Write to CSV
                    WriteToCsv(rows, filePath);

                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
                throw;
            }
        }
        private void WriteToCsv(string[] rows, string filePath)
        {
            try
            {
                // This StreamWriter constructor overwrites any existing SETTINGS.csv, so each
                // export leaves only the latest line.
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    foreach (string row in rows)
                    {
                        writer.WriteLine(row);
                    }
                }
            }
            catch (Exception exg)
            {
                Console.WriteLine(exg.ToString());
                throw;
            }
        }

    }
}
