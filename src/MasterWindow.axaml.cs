/*
 * Hosts the main window, which shows one page control at a time in panel1 and swaps it,
 * highlighting the clicked navigation button. The constructor loads the home page and then starts
 * a WMI watcher for volume-arrival events (EventType 2). Each event is handled on the watcher's
 * thread: it checks the new drive for the DATALOG and SETTINGS folders, SETTINGS.csv and
 * IDENTIFICATION.csv, and validates that file's constants. Results go into static fields that
 * other classes can read, and popups are shown on the Avalonia UI thread through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;

namespace CALRORIX
{
    public partial class MasterWindow : Window
    {
        /// <summary>
        /// Kept as a field so the watcher started in the constructor stays referenced; its
        /// EventArrived handler runs off the UI thread.
        /// </summary>
        private ManagementEventWatcher watcher;
        /// <summary>
        /// Static, so other classes can read the drive name from the latest arrival event; it is
        /// overwritten before any folder check runs.
        /// </summary>
        public static string driveLetterCopy;

        private PatientProfileUC profileView;
        private Patient patientData = new Patient();
        private Identification machineData = new Identification();

        private string[] timestamparray = new string[35];
        private DateTime[] datetimestamparray = new DateTime[35];

        bool allowComboBoxSelection = false;
        /// <summary>
        /// When true, the arrival handler returns after its missing-item popups and skips the
        /// inserted notice, the file listing and the update of areRequiredFilesPresent.
        /// </summary>
        private bool sdCardInsertedHandled = false;
        private bool isSdCardInserted = false;
        /// <summary>
        /// True only when none of DATALOG, SETTINGS, SETTINGS.csv or IDENTIFICATION.csv was
        /// reported missing by the latest arrival event that passed the guard.
        /// </summary>
        public static bool areRequiredFilesPresent;
        public static bool isIdentificationCsvValid;

        /// <summary>
        /// InitializeComponent must run first because MasterWindow_Load uses panel1 from the XAML;
        /// the watcher starts last, so events only reach a window whose content is in place.
        /// </summary>
        public MasterWindow()
        {
            InitializeComponent();

            var msgBroker = new MessageBroker();
            MasterWindow_Load();
            HomeUC homeUC = new HomeUC();
            PatientUC patientUC = new PatientUC();
            PatientProfileUC profileUC = new PatientProfileUC();

            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2");
            watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += new EventArrivedEventHandler(SdCardInsertedEventArrived);
            watcher.Start();

        }

        /// <summary>
        /// Seeds panel1 with a HomeUC; the navigation handlers swap content only when the panel
        /// already has a child, so without it every click would do nothing.
        /// </summary>
        public void MasterWindow_Load()
        {
            // Add the HomeUC as the default content when the window loads
            panel1.IsVisible = true;
            HomeUC defaultUserControl = new HomeUC();
            panel1.Children.Add(defaultUserControl);
            panel1.BringIntoView();
        }




        /// <summary>
        /// Replaces the first child of panel1 with a new HomeUC, clears all button highlights and
        /// highlights the sender; the Patient, History, Settings and Help handlers repeat these
        /// steps with their own page.
        /// </summary>
        public void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            HomeUC homeUC = new HomeUC();
            // Switch to the HomeUC

            if (panel1.Children.Count != 0)
            {
                // Only index 0 is removed, so the panel ends with a single page only if it held
                // one before.
                panel1.Children.Remove(panel1.Children[0]);
                panel1.IsVisible = true;
                panel1.Children.Add(homeUC);
                panel1.BringIntoView();
                ResetButtonBackgroundColors();
                (sender as Avalonia.Controls.Button).Background = new SolidColorBrush(Color.FromRgb(100, 181, 246));
            }
        }
        /// <summary>
        /// Clearing every navigation button first leaves at most one highlighted after a click.
        /// </summary>
        private void ResetButtonBackgroundColors()
        {
            // Reset background color of all buttons
            HomeButton.Background = new SolidColorBrush(Colors.Transparent);
            PatientButton.Background = new SolidColorBrush(Colors.Transparent);
            HistoryButton.Background = new SolidColorBrush(Colors.Transparent);
            SettingsButton.Background = new SolidColorBrush(Colors.Transparent);
            HelpButton.Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Appends a PatientProfileUC without removing the current page, so panel1 then holds two
        /// children and the next navigation click replaces only the first.
        /// </summary>
        public void AddUserControlToPanel()
        {
            PatientProfileUC patient = new PatientProfileUC();
            // Add the UserControl to the panel's Children collection
            panel1.Children.Add(patient);
        }



        public void PatientButton_Click(object sender, RoutedEventArgs e)
        {
            PatientUC patientUC = new PatientUC();
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);
                panel1.IsVisible = true;
                panel1.Children.Add(patientUC);
                panel1.BringIntoView();
                ResetButtonBackgroundColors();
                (sender as Avalonia.Controls.Button).Background = new SolidColorBrush(Color.FromRgb(100, 181, 246));
            }
        }
        public void HistoryButton_Click(object sender, RoutedEventArgs e)
        {
            HistoryUC historyUC = new HistoryUC();
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);
                panel1.IsVisible = true;
                panel1.Children.Add(historyUC);
                panel1.BringIntoView();
                ResetButtonBackgroundColors();
                (sender as Avalonia.Controls.Button).Background = new SolidColorBrush(Color.FromRgb(100, 181, 246));
            }
        }
        public void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            D_SettingsUC settingsUC = new D_SettingsUC();
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);
                panel1.IsVisible = true;
                panel1.Children.Add(settingsUC);
                panel1.BringIntoView();
                ResetButtonBackgroundColors();
                (sender as Avalonia.Controls.Button).Background = new SolidColorBrush(Color.FromRgb(100, 181, 246));
            }
        }

        public void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUC helpUC = new HelpUC();
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);
                panel1.IsVisible = true;
                panel1.Children.Add(helpUC);
                panel1.BringIntoView();
                ResetButtonBackgroundColors();
                (sender as Avalonia.Controls.Button).Background = new SolidColorBrush(Color.FromRgb(100, 181, 246));
            }
        }

        /// <summary>
        /// Runs through the dispatcher, so it can be called from any thread; it awaits a Yes/No
        /// dialog owned by the hosting window and returns the user's choice. Without a hosting
        /// window it shows an error box and returns Cancel without waiting for that box.
        /// </summary>
        public async Task<MessageBox.MessageBoxResult> ShowPopupMessages(string message, bool showPatientPopup = false)
        {
            return await Dispatcher.UIThread.InvokeAsync(async () =>
            {                
                MessageBox msgbox = new MessageBox();
                if (VisualRoot is Window parentWindow)
                {
                    MessageBox.MessageBoxResult res = await MessageBox.Show(parentWindow, message, "Confirmation", MessageBox.MessageBoxButtons.YesNo);
                    parentWindow.Closing += (_, _) =>
                    {
                        msgbox.Close();
                    };

                    return res;
                }
                else
                {
                    MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                    return MessageBox.MessageBoxResult.Cancel;
                }

            });
        }

        /// <summary>
        /// On Yes under a classic desktop lifetime it requests shutdown; on No it returns with
        /// button colours untouched; any other result, such as Cancel from a missing host window,
        /// falls through to highlight the logout button, as does Yes after Shutdown returns.
        /// </summary>
        public async void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty window is shown while the dialog is open and closed once any answer
            // arrives.
            Window mainWindow = new Window();
            mainWindow.IsVisible = true;

            var result = await ShowPopupMessages("Are you sure to exit?", showPatientPopup: true);
            mainWindow.Close();
            if(result == MessageBox.MessageBoxResult.Yes) {
                IApplicationLifetime appLifetime = Avalonia.Application.Current.ApplicationLifetime;

                // Retrieve the application lifetime

                // Cast to IClassicDesktopStyleApplicationLifetime (Avalonia desktop application lifetime)
                var desktopLifetime = appLifetime as IClassicDesktopStyleApplicationLifetime;
                if (desktopLifetime != null)
                    {
                    // Shutdown the application
                    desktopLifetime.Shutdown();
                        }
                    }

            else if(result == MessageBox.MessageBoxResult.No) return;

            ResetButtonBackgroundColors();
            (sender as Avalonia.Controls.Button).Background = new SolidColorBrush(Color.FromRgb(100, 181, 246));

        }
        /// <summary>
        /// Finds the patient whose PatientId matches, then passes the record's Id, not the
        /// PatientId, to readmyhistory. With no match patientData becomes null and nothing else
        /// runs; any exception is written to the console and swallowed.
        /// </summary>
        private void UpdatePatientData(string selectedPatientId)
        {
            try
            {
                using (DataContext dc = new DataContext())
                {
                    // Fetch the patient data
                    patientData = dc.Patients.FirstOrDefault(p => p.PatientId == selectedPatientId);
                    if (patientData != null)
                    {
                        // Fetch the machine data
                        UpdateMachineData(selectedPatientId);
                        profileView.readmyhistory(patientData.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private void UpdateMachineData(string selectedPatientId)
        {
        }

        /// <summary>
        /// Raised on the watcher's thread for each arrival event. It records the drive name, builds
        /// the expected paths under it, collects a phrase for each missing item and validates
        /// IDENTIFICATION.csv, showing popups without waiting for them. Any exception, such as a
        /// missing DriveName property, is logged and the rest is skipped.
        /// </summary>
        private void SdCardInsertedEventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // Get the drive letter from the event
                string driveLetter = e.NewEvent.Properties["DriveName"].Value.ToString();

                Console.WriteLine("SD card detected. Drive letter: " + driveLetter);
                driveLetterCopy = driveLetter;

                // Define the paths to the DATALOG, SETTINGS, and identification.csv files
                string datalogFolderPath = Path.Combine(driveLetter, "DATALOG");
                string settingsFolderPath = Path.Combine(driveLetter, "SETTINGS");
                string settingsCsvFilePath = Path.Combine(settingsFolderPath, "SETTINGS.csv");
                string identificationCsvPath = Path.Combine(driveLetter, "IDENTIFICATION.csv");

                // Check the presence of DATALOG, SETTINGS, and IDENTIFICATION.csv folders and files
                string missingItems = string.Empty;

                // Each missing item appends a phrase ending in ", ", so a card lacking DATALOG and
                // IDENTIFICATION.csv yields "DATALOG folder is missing, IDENTIFICATION.csv file is
                // missing, " with the trailing separator.
                if (!Directory.Exists(datalogFolderPath))
                {
                    Console.WriteLine("DATALOG folder is missing on the SD card.");
                    missingItems += "DATALOG folder is missing, ";
                }

                // SETTINGS.csv is checked only when the folder exists, so a missing folder gives
                // one entry, not two.
                if (!Directory.Exists(settingsFolderPath))
                {
                    Console.WriteLine("SETTINGS folder is missing on the SD card.");
                    missingItems += "SETTINGS folder is missing, ";
                }
                else
                {
                    // Additional check for SETTINGS.csv file within SETTINGS folder
                    if (!File.Exists(settingsCsvFilePath))
                    {
                        Console.WriteLine("SETTINGS.csv file is missing inside SETTINGS folder on the SD card.");
                        missingItems += "SETTINGS.csv file is missing inside SETTINGS folder, ";
                    }
                }

                if (!File.Exists(identificationCsvPath))
                {
                    Console.WriteLine("IDENTIFICATION.csv file is missing on the SD card.");
                    missingItems += "IDENTIFICATION.csv file is missing, ";
                }

                // Runs even when IDENTIFICATION.csv was just found missing; the validator then
                // shows its own missing-file popup and returns false, and the popup below names
                // the file again.
                isIdentificationCsvValid = ValidateIdentificationCsv(identificationCsvPath);
                if (isIdentificationCsvValid)
                {
                    ShowPopupMessage("Identification files are valid");
                }

                // Show popup notifications for missing items
                if (!string.IsNullOrEmpty(missingItems))
                {
                    ShowPopupMessage("The following items are missing on the SD card:\n" + missingItems);
                }

                // Handle the "SD card is inserted" functionality
                if (sdCardInsertedHandled)
                {
                    // Ignore the event if the method has already handled it once
                    return;
                }

                ShowMessageAndPatientPopup("SD card is inserted", showPatientPopup: true);

                //Validate identification file

                ValidateIdentificationCsv(identificationCsvPath);
                ListExistingFilesOnSdCard(driveLetter);

                sdCardInsertedHandled = false;
                areRequiredFilesPresent = string.IsNullOrEmpty(missingItems);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error detecting SD card: " + ex.Message);
            }
            
        }
        /// <summary>
        /// Each line is split on commas and each trimmed piece on single spaces; a piece is kept
        /// only with exactly two tokens whose first starts with '#' and is longer than it. Later
        /// duplicates overwrite earlier ones. "#SRN AB12, #PRN 0001" gives #SRN=AB12 and #PRN=0001,
        /// while "#MDN X 1" has three tokens and is ignored. Returns false after a popup when the
        /// file is missing or a required key is invalid or absent; read errors are only logged.
        /// </summary>
        public bool ValidateIdentificationCsv(string identificationCsvPath)
        {
            try
            {
                if (!File.Exists(identificationCsvPath))
                {
                    ShowPopupMessage("identification.csv is missing.");
                    return false;
                }

                string[] lines = File.ReadAllLines(identificationCsvPath);
                Dictionary<string, string> constants = new Dictionary<string, string>();

                // Parse the constants from the file
                foreach (string line in lines)
                {
                    // Split the line by comma to get individual key-value pairs
                    string[] keyValuePairs = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string pair in keyValuePairs)
                    {
                        // Split each pair by space to get the key and value
                        string[] parts = pair.Trim().Split(' ');
                        if (parts.Length == 2)
                        {
                            string key = parts[0].Trim();
                            string value = parts[1].Trim();
                            if (key.StartsWith("#") && key.Length > 1)
                            {
                                constants[key] = value;
                            }
                        }
                    }
                }

                // Initialize a list to store missing constants
                List<string> missingConstants = new List<string> { "#SRN", "#PRN", "#PCN", "#MDN" };

                // Stops at the first failing value in dictionary order, so later invalid or
                // missing keys go unreported in that call.
                foreach (var constant in constants)
                {

                    // A value needs at least 4 characters of any kind and at least one letter or
                    // digit, so "A---" passes while "----" and "AB1" fail.
                    if (missingConstants.Contains(constant.Key))
                      {
                        // Remove non-missing constants from missingConstants list
                        missingConstants.Remove(constant.Key);

                        // Check if value is missing or has less than 4 characters
                        if (string.IsNullOrEmpty(constant.Value) || constant.Value.Length < 4 ||
                            !constant.Value.Any(char.IsLetterOrDigit))
                        {
                            ShowPopupMessage($"Invalid value found for {constant.Key}. It should have at least 4 letters or numbers.");
                            return false; // Return false if value is invalid
                        }
                    }
                }

                // Check if any constants were missing from the file
                if (missingConstants.Count > 0)
                {
                    // Names all absent keys at once, e.g. "#PCN, #MDN" when only #SRN and #PRN
                    // were found.
                    string missingConstantsString = "Constant parameters are missing:\n" + string.Join(", ", missingConstants);
                    ShowPopupMessage(missingConstantsString);
                    return false;
                }

                return true; // All values are valid
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error validating identification.csv: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Shows an OK dialog owned by this window on the UI thread and completes when it closes;
        /// callers that discard the task carry on at once. Each call adds another Closing handler.
        /// </summary>
        private async Task ShowPopupMessage(string message, bool showPatientPopup = false)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                MessageBox msgbox = new MessageBox();
                await MessageBox.Show(this, message, "Confirmation", MessageBox.MessageBoxButtons.Ok);
                Closing += (_, _) =>
                {
                    msgbox.Close();
                };
            });
        }

        /// <summary>
        /// Awaiting here lets an exception from the popup be caught and logged instead of staying
        /// in the task.
        /// </summary>
        private async Task ShowMessageAndPatientPopup(string message, bool showPatientPopup = false)
        {
            try
            {
                await ShowPopupMessage(message, showPatientPopup);
            }

            catch (Exception ex)
            {
                Console.WriteLine("Error in ShowMessageAndPatientPopup: " + ex.Message);
            }
        }

        //code to list all files inside sd card
        private void ListExistingFilesOnSdCard(string driveLetter)
        {
            // Prints the full paths of files directly in the drive's root, without folders or
            // their contents; errors such as an unreadable drive are logged, not thrown.
            try
            {
                string sdCardRootPath = Path.Combine(driveLetter, @"");
                Console.WriteLine("SD card root path: " + sdCardRootPath);

                string[] existingFiles = Directory.GetFiles(sdCardRootPath);
                if (existingFiles.Length > 0)
                {
                    Console.WriteLine("Existing files on SD card:");
                    foreach (string file in existingFiles)
                    {
                        Console.WriteLine(file);
                    }
                }
                else
                {
                    Console.WriteLine("No files found on SD card.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error listing files on SD card: " + ex.Message);
            }
        }

    }
}
