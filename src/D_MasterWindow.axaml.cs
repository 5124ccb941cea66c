/*
 * Hosts the main navigation window: five sidebar buttons swap a single content control in panel1
 * and recolour themselves, and a logout button asks for confirmation before shutting the desktop
 * application down. The constructor also starts a WMI watcher for volume arrivals. Each arrival
 * runs on the watcher's thread, checks the new drive for DATALOG, SETTINGS, SETTINGS.csv and
 * IDENTIFICATION.csv, validates the identification keys and records the outcome in static flags.
 * Every message box is marshalled onto the Avalonia UI thread through the dispatcher, because the
 * watcher callback cannot touch controls directly. Patient lookup reads the Patients table through
 * DataContext.
 */
using System;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Timers;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using static CALRORIX.MessageBox;
using Avalonia.Interactivity;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using ScottPlot.Avalonia;
using Microsoft.EntityFrameworkCore;
using CsvHelper.Configuration;
using CsvHelper;
using SkiaSharp;
using PdfSharp.Drawing;
using Avalonia.Layout;
using System.Data.Common;
using System.Collections.Generic;
using static System.Math;
using static System.Net.Mime.MediaTypeNames;
using System.Xml.Serialization;
using static Avalonia.Controls.Button;
using Path = System.IO.Path;

namespace CALRORIX
{
    public partial class D_MasterWindow : Window
    {
        /// <summary>
        /// Kept as a field so the watcher started in the constructor stays referenced for the
        /// window's lifetime.
        /// </summary>
        private ManagementEventWatcher watcher;
        /// <summary>
        /// Drive name from the most recent arrival event; static, so every window instance shares
        /// one value and each arrival overwrites it.
        /// </summary>
        public static string driveLetterCopy;
        private D_PatientProfileUC profileView;
        /// <summary>
        /// Static and written only by the arrival handler, after its early-return check; a thrown
        /// exception leaves the previous value in place.
        /// </summary>
        public static bool areRequiredFilesPresent;
        /// <summary>
        /// Result of the first identification check in the arrival handler; also false when the
        /// file is absent or cannot be read.
        /// </summary>
        public static bool isIdentificationCsvValid;


        /// <summary>
        /// MasterWindow_Load must run after InitializeComponent, since it uses panel1 and the Home
        /// controls that the XAML creates.
        /// </summary>
        public D_MasterWindow()
        {
            InitializeComponent();
            MessageBroker messageBroker = new MessageBroker();

            MasterWindow_Load();

            D_HomeUC homeuc = new D_HomeUC();
            PatientUC patient = new PatientUC();
            D_PatientProfileUC patientProfile = new D_PatientProfileUC();

            // Set up WMI event watcher to monitor USB changes
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2");
            // EventType = 2 limits the query to volume arrivals, so removals do not fire the
            // handler.
            watcher = new ManagementEventWatcher(query);
            // The handler is raised on a WMI thread, not the UI thread, so it reaches the UI only
            // through the dispatcher-based popup methods.
            watcher.EventArrived += new EventArrivedEventHandler(SdCardInsertedEventArrived);
            // Subscribing before Start means no arrival is delivered without a handler attached.
            watcher.Start();
        }

        /// <summary>
        /// Returns all five sidebar buttons to the unselected look (transparent background, grey
        /// 140,140,140 label) so the caller can then highlight exactly one; every navigation
        /// handler calls it first.
        /// </summary>
        private void ResetButtonBackgroundColors()
        {
            HomeButton.Background = new SolidColorBrush(Colors.Transparent, 1);
            HomeLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 140, 140, 140), 1);
            PatientButton.Background = new SolidColorBrush(Colors.Transparent, 1);
            PatientLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 140, 140, 140), 1);
            HistoryButton.Background = new SolidColorBrush(Colors.Transparent, 1);
            HistoryLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 140, 140, 140), 1);
            SettingsButton.Background = new SolidColorBrush(Colors.Transparent, 1);
            SettingsLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 140, 140, 140), 1);
            HelpButton.Background = new SolidColorBrush(Colors.Transparent, 1);
            HelpLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 140, 140, 140), 1);
        }

        /// <summary>
        /// Sets the initial state: a Home control in panel1 and Home highlighted in the selected
        /// blue (0,141,216). The navigation handlers depend on panel1 holding this child, because
        /// they swap views only when the panel is non-empty.
        /// </summary>
        public void MasterWindow_Load()
        {
            panel1.IsVisible = true;

            HomeButton.Background = new SolidColorBrush(Color.FromRgb(0, 141, 216), 1);
            HomeLabel.Foreground = Brushes.White;

            D_HomeUC homeuc = new D_HomeUC();
            panel1.Children.Add(homeuc);

            panel1.BringIntoView();

        }



        /// <summary>
        /// Each navigation handler follows the same steps: unhighlight all, highlight its own
        /// button, then replace panel1's first child with a fresh control. If panel1 is empty, the
        /// highlight still changes but no control is added.
        /// </summary>
        public void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonBackgroundColors();

            HomeButton.Background = new SolidColorBrush(Color.FromRgb(0, 141, 216), 1);
            HomeLabel.Foreground = Brushes.White;
            D_HomeUC homeuc = new D_HomeUC();
            // Only index 0 is removed, so panel1 stays at one child as long as it held exactly one
            // before.
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);

                panel1.IsVisible = true;
                panel1.Children.Add(homeuc);
                panel1.BringIntoView();
            }

        }
        /// <summary>
        /// Same swap as Home, with a new PatientUC each time, so no state from an earlier visit
        /// carries over.
        /// </summary>
        public void PatientButton_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonBackgroundColors();
            PatientUC patient = new PatientUC();

            PatientButton.Background = new SolidColorBrush(Color.FromRgb(0, 141, 216), 1);
            PatientLabel.Foreground = Brushes.White;
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);

                panel1.IsVisible = true;
                panel1.Children.Add(patient);

                panel1.BringIntoView();

            }
        }
        /// <summary>
        /// Shows a fresh HistoryUC in place of the current view.
        /// </summary>
        public void HistoryButton_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonBackgroundColors();
            HistoryUC Huc = new HistoryUC();
            HistoryButton.Background = new SolidColorBrush(Color.FromRgb(0, 141, 216), 1);
            HistoryLabel.Foreground = Brushes.White;
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);

                panel1.IsVisible = true;
                panel1.Children.Add(Huc);

                panel1.BringIntoView();
            }
        }
        /// <summary>
        /// Shows a fresh D_SettingsUC in place of the current view.
        /// </summary>
        public void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonBackgroundColors();
            D_SettingsUC settings = new D_SettingsUC();
            SettingsButton.Background = new SolidColorBrush(Color.FromRgb(0, 141, 216), 1);
            SettingsLabel.Foreground = Brushes.White;
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);

                panel1.IsVisible = true;
                panel1.Children.Add(settings);

                panel1.BringIntoView();
            }
        }
        /// <summary>
        /// Shows a fresh D_HelpUC in place of the current view.
        /// </summary>
        public void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonBackgroundColors();
            D_HelpUC help = new D_HelpUC();
            HelpButton.Background = new SolidColorBrush(Color.FromRgb(0, 141, 216), 1);
            HelpLabel.Foreground = Brushes.White;
            if (panel1.Children.Count != 0)
            {
                panel1.Children.Remove(panel1.Children[0]);

                panel1.IsVisible = true;
                panel1.Children.Add(help);

                panel1.BringIntoView();
            }
        }


        /// <summary>
        /// Appends a profile control without removing the current view, which leaves panel1 with
        /// two children; a later navigation click removes only the first of them.
        /// </summary>
        public void AddUserControlToPanel()
        {
            D_PatientProfileUC profile = new D_PatientProfileUC();

            panel1.Children.Add(profile);
        }
        /// <summary>
        /// Set by UpdatePatientData; becomes null when no patient matches the searched id.
        /// </summary>
        private Patient patientData = new Patient();
        private Identification machineData = new Identification();
        private string[] timestamparray = new string[35];
        private DateTime[] datetimestamparray = new DateTime[35];
        private bool allowComboBoxSelection = false;
        /// <summary>
        /// Read by the arrival handler to decide whether to stop after its validation popups.
        /// </summary>
        private bool sdCardInsertedHandled = false;
        private bool isSdCardInserted = false;



        /// <summary>
        /// Asks a Yes/No question on the UI thread and returns the answer. InvokeAsync at MaxValue
        /// priority lets it be awaited from any thread. The box is owned by the window this control
        /// sits in; when there is none, an error box is shown and Cancel is returned.
        /// </summary>
        public async Task<MessageBoxResult> ShowPopupMessages(string message, bool showPatientPopup = false)
        {
            return await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var msgbox = new MessageBox();
                // VisualRoot is null until the control is attached to a window, which sends the
                // call into the else branch.
                if (this.VisualRoot is Window parentWindow)
                {
                    MessageBoxResult result = await MessageBox.Show(parentWindow, message, "Confirmation", MessageBox.MessageBoxButtons.YesNo);
                    parentWindow.Closing += (_, __) =>
                    {
                        msgbox.Close();
                    };
                    if (showPatientPopup)
                    {
                    }
                    return result;
                }
                else
                {
                    MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                    return MessageBox.MessageBoxResult.Cancel;
                }
            }, DispatcherPriority.MaxValue);
        }
        /// <summary>
        /// Yes shuts the app down through the classic desktop lifetime, and nothing happens under
        /// other lifetimes. No returns at once. Any other answer, such as Cancel, falls through and
        /// re-highlights the clicked button in a lighter blue (100,181,246).
        /// </summary>
        public async void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank window is shown while the question is open and closed once it is answered.
            Window mainWindow = new Window();
            mainWindow.IsVisible = true;
            MessageBoxResult result = await ShowPopupMessages("Are you sure to exit?", true);
            mainWindow.Close();
            if (result == MessageBoxResult.Yes)
            {
                // Close the application
                var lifetime = Avalonia.Application.Current.ApplicationLifetime;
                if (lifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktopLifetime)
                {
                    desktopLifetime.Shutdown(); // Close the application
                }
            }
            else if (result == MessageBoxResult.No)
            {
                // Do nothing, stay in the application
                return;
            }

            // Reset button background colors
            ResetButtonBackgroundColors();
            (sender as Button).Background = new SolidColorBrush(Color.FromRgb(100, 181, 246), 1);
        }



        /// <summary>
        /// Loads the patient whose PatientId equals the given id. When one is found, it asks
        /// profileView to read that patient's history by its database Id. Exceptions, including
        /// database errors, are written to the console instead of propagating.
        /// </summary>
        private void UpdatePatientData(string selectedPatientId)
        {
            try
            {
                // Search the database patient table to find the matching patient
                using (DataContext dbContext = new DataContext())
                {
                    // FirstOrDefault yields null when nothing matches; with duplicate ids, the
                    // first row returned is used.
                    patientData = dbContext.Patients
                                          .FirstOrDefault(p => p.PatientId == selectedPatientId);




                    // Update machine info
                    if (patientData != null)
                    {
                        UpdateMachineData(selectedPatientId);
                        profileView.readmyhistory(patientData.Id);
                    }
                }
            }
            catch (System.Exception er)
            {
                Console.WriteLine(er.ToString());
            }
        }
        private void UpdateMachineData(string selectedPatientId)
        {

        }


        /// <summary>
        /// Runs on the watcher thread for every volume arrival. Each missing item is both logged
        /// and appended to missingItems. Popups are started but not awaited, so the handler keeps
        /// running while they wait for the UI thread.
        /// </summary>
        private void SdCardInsertedEventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                string driveName = e.NewEvent.Properties["DriveName"].Value.ToString();
                Console.WriteLine($"SD card detected. Drive letter: {driveName}");
                driveLetterCopy = driveName;

                string dataLogFolderPath = Path.Combine(driveName, "DATALOG");
                string settingsFolderPath = Path.Combine(driveName, "SETTINGS");
                string settingsFilePath = Path.Combine(settingsFolderPath, "SETTINGS.csv");
                string identificationCsvPath = Path.Combine(driveName, "IDENTIFICATION.csv");

                // Example: with DATALOG and IDENTIFICATION.csv absent, it ends as "DATALOG folder
                // is missing, IDENTIFICATION.csv file is missing, ".
                string missingItems = "";
                if (!Directory.Exists(dataLogFolderPath))
                {
                    Console.WriteLine("DATALOG folder is missing on the SD card.");
                    missingItems += "DATALOG folder is missing, ";
                }

                if (!Directory.Exists(settingsFolderPath))
                {
                    Console.WriteLine("SETTINGS folder is missing on the SD card.");
                    missingItems += "SETTINGS folder is missing, ";
                }
                else
                {
                    // SETTINGS.csv is checked only inside an existing SETTINGS folder, so a
                    // missing folder gives one entry, not two.
                    if (!File.Exists(settingsFilePath))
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

                // Runs even when the file was reported missing above; the validator then shows its
                // own missing-file popup and returns false.
                isIdentificationCsvValid = ValidateIdentificationCsv(identificationCsvPath);
                if (isIdentificationCsvValid)
                {
                    ShowPopupMessage("Identification files are valid");
                }

                if (!string.IsNullOrEmpty(missingItems))
                {
                    ShowPopupMessage("The following items are missing on the SD card:\n" + missingItems);
                }

                // When the flag is true, everything below is skipped: the announcement, the file
                // listing and the areRequiredFilesPresent update.
                if (sdCardInsertedHandled) return;

                // Not awaited, so the announcement is queued on the UI thread while the listing
                // below runs.
                ShowMessageAndPatientPopup("SD card is inserted", true);
                ValidateIdentificationCsv(identificationCsvPath);
                // The listing goes only to the console; nothing on screen changes.
                ListExistingFilesOnSdCard(driveName);
                sdCardInsertedHandled = false;
                areRequiredFilesPresent = string.IsNullOrEmpty(missingItems); // True only when no required item was reported missing
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error detecting SD card: {ex.Message}");
            }
        }
        /// <summary>
        /// Parses the file as comma-separated "#KEY VALUE" pairs. It requires #SRN, #PRN, #PCN and
        /// #MDN, each with a value of at least four characters that contains at least one letter or
        /// digit. Each failure shows a popup and returns false, and any exception returns false
        /// after logging.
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

                // Read the contents of the identification.csv file
                string[] lines = File.ReadAllLines(identificationCsvPath);

                // Parse the contents into a dictionary
                Dictionary<string, string> data = new Dictionary<string, string>();

                foreach (string line in lines)
                {
                    // Split the line by commas
                    string[] items = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    // Iterate over each pair of key-value in the line
                    foreach (string item in items)
                    {
                        // Split the pair by space
                        string[] parts = item.Trim().Split(' ');

                        // Check if there are two parts (key and value)
                        if (parts.Length == 2)
                        {
                            string key = parts[0].Trim();
                            string value = parts[1].Trim();

                            // Check if the key starts with '#' and has at least two characters
                            if (key.StartsWith("#") && key.Length > 1)
                            {
                                // The indexer assignment makes a repeated key keep its last value
                                // instead of throwing.
                                data[key] = value;
                            }
                        }
                    }
                }

                // Validate the parsed data dictionary
                List<string> constantKeys = new List<string> { "#SRN", "#PRN", "#PCN", "#MDN" };

                // Extra "#" keys are ignored. Each required key that is found is removed from
                // constantKeys, so whatever remains names the keys never seen.
                foreach (var item in data)
                {
                    // Check constant keys
                    if (constantKeys.Contains(item.Key))
                    {
                        constantKeys.Remove(item.Key);
                        // Length counts every character, so "A---" passes (four characters, one
                        // letter) while "----" fails. The first bad required key ends validation
                        // before the missing-key check runs.
                        if (item.Value.Length < 4 || !item.Value.Any(char.IsLetterOrDigit))
                        {
                            ShowPopupMessage($"Invalid value found for {item.Key}. It should have at least 4 letters or numbers.");
                            return false;
                        }
                    }
                }

                // If any constant keys are missing, display a message
                if (constantKeys.Count > 0)
                {
                    // Example: a file with only #SRN and #PRN reports "#PCN, #MDN".
                    string message = "Constant parameters are missing:\n" + string.Join(", ", constantKeys);
                    ShowPopupMessage(message);
                    return false;
                }

                // No exceptions occurred, file format seems valid
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error validating identification.csv: {ex.Message}");
                return false;
            }
        }


        /// <summary>
        /// Uses the same dispatching as ShowPopupMessages but with a single OK button. The result
        /// is discarded, so callers learn only when the box has closed.
        /// </summary>
        private async Task ShowPopupMessage(string message, bool showPatientPopup = false)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var msgbox = new MessageBox();
                if (this.VisualRoot is Window parentWindow)
                {
                    MessageBoxResult result = await MessageBox.Show(parentWindow, message, "Confirmation", MessageBox.MessageBoxButtons.Ok);
                    parentWindow.Closing += (_, __) =>
                    {
                        msgbox.Close();
                    };
                    if (showPatientPopup)
                    {
                    }


                }
                else
                {
                    MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                }



            }, DispatcherPriority.MaxValue);
        }
        /// <summary>
        /// Wraps ShowPopupMessage so a failure while showing the box is logged rather than left
        /// unobserved on the returned task.
        /// </summary>
        private async Task ShowMessageAndPatientPopup(string message, bool showPatientPopup = false)
        {
            try
            {
                await ShowPopupMessage(message, showPatientPopup);

                if (showPatientPopup)
                {

                }
            }
            catch (Exception ex)
            {
                // Handle the exception here
                Console.WriteLine($"Error in ShowMessageAndPatientPopup: {ex.Message}");
            }
        }


        /// <summary>
        /// Logs the names of files directly in the drive's root; subfolders are neither listed nor
        /// searched.
        /// </summary>
        private void ListExistingFilesOnSdCard(string driveLetter)
        {
            try
            {
                // Construct the full path to SD card root directory
                string sdCardPath = Path.Combine(driveLetter, "");

                // Print the constructed path for debugging
                Console.WriteLine($"SD card root path: {sdCardPath}");

                // Get a list of files in the SD card root directory
                string[] files = Directory.GetFiles(sdCardPath);

                // An empty root is logged as such; an unreadable or vanished drive throws from
                // GetFiles and is logged by the catch below.
                if (files.Length > 0)
                {
                    Console.WriteLine("Existing files on SD card:");
                    foreach (string file in files)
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
                Console.WriteLine($"Error listing files on SD card: {ex.Message}");
            }
        }
    }
}
