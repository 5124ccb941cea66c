/*
 * Shows one patient's profile. The patient record fills the labels and photo, and the newest
 * device identification fills the machine labels. A history grid lists past imports, and therapy
 * totals come from the daily summary rows of the newest import. UpdatePatientData loads the
 * patient by the PatientId text, runs readmyhistory and then ReadPatientDetails, which reloads the
 * patient by numeric Id and runs newhistoryread and readmycompliance. The fields patientData, pId,
 * reslist, _currentPage and totalPage carry state between these loads, the paging clicks and the
 * buttons that add other views to the window's "panel1" panel; most loaders and handlers print
 * exceptions instead of passing them on.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Input;
using System.Linq;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Avalonia.Threading;
using Avalonia.Controls.Templates;
using SkiaSharp;
using System.Data;
using Avalonia.Input.Platform;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.VisualTree;


namespace CALRORIX
{
    public partial class PatientProfileUC : UserControl
    { 
        //----------------- Global Declaration Starts ---------------------------
        public class HistoryData
        {
            /// <summary>
            /// One row of the paged history grid; newhistoryread sets ImportId, ImportDate,
            /// FirstValue and Mode.
            /// </summary>
            public int ImportId { get; set; }
            public string? ImportDate { get; set; }
            public string? FirstValue { get; set; }
            public string? LastValue { get; set; }
            public string? Mode { get; set; }
        }

        /// <summary>
        /// Replaced by each load, and null when no patient matches; Edit_Button_Click reads
        /// PatientId from it, so with null that handler throws into its catch.
        /// </summary>
        private Patient patientData = new Patient(); 
        /// <summary>
        /// Newest identification row chosen in ReadPatientDetails, or null when the patient has
        /// none.
        /// </summary>
        private IdentificationTable machineData = new IdentificationTable();
        private string[] timestamparray = new string[35];
        private DateTime[] datetimestamparray = new DateTime[35];
        /// <summary>
        /// Rows per page of the history grid, used by GetPage and the page count in
        /// newhistoryread.
        /// </summary>
        private const int PageSize = 4;
        /// <summary>
        /// readmycompliance appends the patient's ImportIds here and searches them for the newest
        /// import that has day-summary rows.
        /// </summary>
        public List<int> latestImportIds = new List<int>();
        /// <summary>
        /// Zero-based page index; the page label shows it plus one.
        /// </summary>
        private int _currentPage = 0;
        /// <summary>
        /// Page count worked out in newhistoryread; it stays at its last value when that method
        /// finds no rows.
        /// </summary>
        private int totalPage = 1;
        /// <summary>
        /// Rows built by newhistoryread; GetPage slices this list for each page.
        /// </summary>
        private List<HistoryData> reslist = new List<HistoryData>();
        /// <summary>
        /// Numeric patient key set by ReadPatientDetails; the click handlers pass it to the views
        /// they open.
        /// </summary>
        public int pId;
        /// <summary>
        /// Static, so every instance shares it. UpdatePatientData and ReadPatientDetails set it and
        /// readmyhistory filters on it; UpdatePatientData sets it before its readmyhistory call.
        /// </summary>
        public static string? userpid;
        public string? therapymode;
        /// <summary>
        /// Single instances kept across clicks. ReviewPicBtn_Click adds userControl and sets stat1,
        /// and ReportPicBtn_Click adds reportcontrol, so repeated clicks reuse the same controls
        /// instead of new ones.
        /// </summary>
        public ReviewMasterUC userControl = new ReviewMasterUC();
        public ReviewStatisticsUC stat1 = new ReviewStatisticsUC();
        public PatientReportUC reportcontrol = new PatientReportUC();

        //----------------- Global Declaration Ends---------------------------
 
        public PatientProfileUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point for showing a patient by the PatientId text rather than the numeric Id.
        /// </summary>
        public void InitializePage(string selectedPatientId)
        {
            UpdatePatientData(selectedPatientId);
        }

        /// <summary>
        /// Loads by the PatientId text and fills labels and photo. With no match, patientData
        /// becomes null and every label keeps what it showed before.
        /// </summary>
        private void UpdatePatientData(string selectedPatientId)
        {
            try
            {
                using (var db = new DataContext())
                {
                    patientData = db.Patients.FirstOrDefault(p => p.PatientId ==selectedPatientId);

                    if (patientData != null)
                    {
                        // Display patient
                        FullnameLBL.Content =  patientData.FirstName + " " + patientData.LastName;
                        PatientidLBL.Content = patientData.PatientId;
                        PatientgroupLBL.Content = patientData.GroupName;
                        GenderLBL.Content = patientData.Gender;
                        // Zero numbers and empty texts show as "--": a Height of 170 shows "170
                        // cm", while a Height of 0 shows "--".
                        AgeLBL.Content = patientData.Age != 0 ? patientData.Age.ToString() : "--";
                        DobLBL.Content = string.IsNullOrEmpty(patientData.Dob) ? "--" : patientData.Dob;
                        HeightLBL.Content = patientData.Height == 0 ? "--" : $"{patientData.Height} cm";
                        WeightLBL.Content =  patientData.Weight == 0 ? "--" : $"{patientData.Weight} kg";
                        BmiLBL.Content =  patientData.BMI == 0 ? "--" : $"{patientData.BMI}";
                        PhoneLBL.Content = patientData.Phone1 == 0 ? "--" : patientData.Phone1.ToString();
                        EmailLBL.Content = string.IsNullOrEmpty(patientData.Email) ? "--" : patientData.Email;

                        if (!string.IsNullOrEmpty(patientData.PatientImage))
                        {
                            // Loads the image from a file path. A missing or unreadable file throws
                            // and is only printed, so both history loads still run.
                            try
                            {
                                Bitmap image = new Bitmap(patientData.PatientImage);
                                PImagefetch.Source = image;
                            }
                            catch (Exception ex){Console.WriteLine(ex.ToString());}
                        }

                        userpid = patientData.PatientId;
                        // readmyhistory fills the grid first. ReadPatientDetails then calls
                        // newhistoryread, which replaces the grid whenever it builds any rows, so
                        // readmyhistory's list stays visible only when that finds none.
                        readmyhistory(patientData.Id);
                        ReadPatientDetails(patientData.Id);
                    }
                }
            }
            catch (Exception ex){Console.WriteLine(ex.ToString());}
             
        }

        /// <summary>
        /// Builds one HistoryData per import of this patient that has day-summary rows, then shows
        /// page one. An import without any STRDaySumTable row forms no group and is not listed.
        /// </summary>
        public void newhistoryread(int pId)
        {
            try
            {
                using (var de = new DataContext()) // New history read start...........
                {
                    // Get the current date
                    DateTime currentDate = DateTime.Today.Date;

                    // Fetch the import IDs for the given patient
                    var imports = de.ImportTable
                        .Where(s => s.PatientId == pId).ToList();

                    // Extract the import IDs into a list
                    var importiddata = imports.Select(s => s.ImportId).ToList();

                    // Only ImportId is ordered, so groups come out with the newest ImportId first;
                    // rows inside a group keep the order the query returned them in.
                    var tempsum = de.STRDaySumTable
                    .Where(s => importiddata.Contains(s.ImportId))
                    .OrderByDescending(s => s.ImportId) // Order by ImportId descending
                    .ToList();

                    var groupedResults = tempsum
                        .GroupBy(s => s.ImportId); // Group the results by ImportId
                     
                    var results = new List<HistoryData>();

                    foreach (var group in groupedResults)
                    {
                        // The group's first and last rows, as returned, give the range shown in
                        // FirstValue.
                        var minDateTimeMarked = group.First().DateTimeMarked;
                        var maxDateTimeMarked = group.Last().DateTimeMarked;

                        // Every group key comes from importiddata, so First always finds the
                        // matching import here.
                        var importDate = imports.First(id => id.ImportId == group.Key).ImportDate;
                        // Parsed in the form the import writes. An ImportDate it cannot read
                        // throws, and the catch leaves reslist, the grid and the page label as
                        // they were.
                        DateTime parsedImportDate = DateTime.ParseExact(importDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

                        // Skips only an import dated tomorrow; imports dated today or earlier are
                        // listed.
                        if (parsedImportDate.Date != currentDate.AddDays(1))
                        {
                            var mode = de.SettingsTable
                                    .Where(setting => setting.ImportId == group.Key)
                                    .Select(setting => setting.Mode)
                                    .FirstOrDefault();

                            // Fetch the device part name of this import
                            var PartName = de.IdentificationTable
                                .Where(d => d.ImportId == group.Key)
                                .Select(d => d.PartName)
                                .FirstOrDefault();

                            // Inner join: if the setting's Mode has no ModeConfig row, or the
                            // import has no setting, ModeName is null and so is Mode in the row.
                            var ModeName = de.SettingsTable
                                .Where(setting => setting.ImportId == group.Key)
                                .Join(de.ModeConfig,
                                    setting => setting.Mode,
                                    modeConfig => modeConfig.Id,   // Assuming ModeConfig's Id is an int
                                    (setting, modeConfig) => modeConfig.ModeName)
                                .FirstOrDefault();

                            // Trimming some text content
                            minDateTimeMarked = minDateTimeMarked.Split(' ')[0];
                            // Keeps the text before the first space, so a "dd-MM-yyyy hh:mm:ss tt"
                            // value becomes its dd-MM-yyyy part.
                            maxDateTimeMarked = maxDateTimeMarked.Split(' ')[0];

                            // FirstValue takes the shape "PartName Therapy : start - end";
                            // ReviewPicBtn_Click later pulls the two dates back out of this shape.
                            results.Add(new HistoryData
                            {
                                ImportId = group.Key,
                                ImportDate = importDate,
                                FirstValue = PartName+" Therapy : "+ minDateTimeMarked + " - " + maxDateTimeMarked,
                                Mode =  ModeName,
                            });
                        }
                    }
                    // With no rows, reslist is emptied, but the grid, totalPage and the label keep
                    // their earlier values.
                    reslist= results.ToList();

                    if(results.Count>0)
                    {
                        MyHistoryDataGrid.ItemsSource = reslist;

                        // Back to the first page, for the label and the next/previous handlers too.
                        _currentPage = 0;
                        MyHistoryDataGrid.ItemsSource = GetPage(0);

                        // Rounds up. For 9 rows, 9 / 4 is 2, plus 1 gives 3 pages; 8 rows give
                        // exactly 2.
                        if (reslist.Count % PageSize != 0)
                        {
                            totalPage = (reslist.Count / PageSize) + 1;
                        }
                        else
                        {
                            totalPage = (reslist.Count / PageSize);
                        }
                        // Always "Page 1 of n" at this point, because the page was just reset.
                        pageNumberLBL.Content = "Page " + (_currentPage + 1).ToString() + " of " + totalPage;
                    }

                } // New history read ends........
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Lists settings writes with device part, mode and day range, kept only for the patient
        /// named by userpid.
        /// </summary>
        public void readmyhistory(int pId)
        {
            // User friendly history
            try
            {
                using (var de = new DataContext())
                {
                    var allSettings = de.SettingsTable.ToList();
                    // The group key holds the full parsed DateTime, time included, so rows share a
                    // group only when PatientId and the whole parsed value match. Unreadable
                    // WriteDates all map to MinValue, so of those only one row per patient
                    // survives the First.
                    var latestSettings = allSettings
                        .GroupBy(setting => new { setting.PatientId, Date = TryParseDateTime(setting.WriteDate) })
                        .Select(group => group.OrderByDescending(s => TryParseDateTime(s.WriteDate).TimeOfDay).First()) // Sort by time and select the latest
                        .ToList();

                    // latestSettings is an in-memory list, so these joins run in memory and read
                    // the whole Patients, IdentificationTable, ModeConfig, ImportTable and
                    // STRDaySumTable tables. ParseExact throws on any identification WriteDate not
                    // in "dd-MM-yyyy hh:mm:ss tt" form, and the catch then leaves the grid unchanged.
                    var res = from setting in latestSettings
                              join patient in de.Patients on setting.PatientId equals patient.Id
                              // A row without WriteDate, as Machine Config saves it, gets MinValue
                              // instead of throwing, and drops out at the import join below.
                              let settingDate = TryParseDateTime(setting.WriteDate).Date
                              join identificationRow in de.IdentificationTable
                                  on new { setting.PatientId, setting.ImportId, Date = settingDate }
                                  equals new { identificationRow.PatientId, identificationRow.ImportId, Date = DateTime.ParseExact(identificationRow.WriteDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date } into identificationGroup
                              from identification in identificationGroup.DefaultIfEmpty() // Use DefaultIfEmpty to include all settings even if there's no matching identification
                              join modeConfig in de.ModeConfig on setting.Mode equals modeConfig.Id
                              join import in de.ImportTable on setting.ImportId equals import.ImportId
                              join strDaySum in de.STRDaySumTable on import.ImportId equals strDaySum.ImportId into strDaySumGroup
                              let minDateTimeMarked = strDaySumGroup.Min(d => d.DateTimeMarked) // Get the minimum DateTimeMarked in the group
                              let maxDateTimeMarked = strDaySumGroup.Max(d => d.DateTimeMarked) // Get the maximum DateTimeMarked in the group
                              select new
                              {
                                  setting.WriteDate,
                                  patient.PatientId,
                                  Fvalue = setting.WriteType + " " + identification?.PartName + (strDaySumGroup.Any() && minDateTimeMarked != maxDateTimeMarked ? $" ({minDateTimeMarked} - {maxDateTimeMarked})" : " " + minDateTimeMarked),
                                  mode = modeConfig.ModeName
                              };

                    // Compared with the static userpid text. Rows sort by newest parsed WriteDate
                    // first, and unreadable ones come last as MinValue.
                    var sortedResults = res
                        .Where(p => p.PatientId == userpid)
                        .OrderByDescending(item => TryParseDateTime(item.WriteDate))
                        .ToList();

                    if (sortedResults.Count > 0)
                    {
                        // The grid gets these rows directly, not in pages; the paging handlers
                        // still slice reslist.
                        MyHistoryDataGrid.ItemsSource = sortedResults;
                        
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Page n covers rows n*4 to n*4+3. With 9 rows, page 2 skips 8 and returns the single
        /// remaining row; a page past the end returns nothing.
        /// </summary>
        private IEnumerable<HistoryData> GetPage(int pageNumber)
        {
            return reslist.Skip(pageNumber * PageSize).Take(PageSize);
        }


        /// <summary>
        /// Steps back one page and re-enables the next button; on the first page it only disables
        /// PagearrowLBL.
        /// </summary>
        public void PreviousPage(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            if (_currentPage > 0)
            {
                nxtpage.IsEnabled = true;
                _currentPage--;
                MyHistoryDataGrid.ItemsSource = GetPage(_currentPage);
                pageNumberLBL.Content = "Page " + (_currentPage + 1).ToString() + " of " + totalPage;
            }
            else
            {
                PagearrowLBL.IsEnabled = false;
            }
        }

        public void NextPage(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            // Any forward click makes the previous control usable again.
            PagearrowLBL.IsEnabled = true;
            Console.WriteLine(totalPage);
            Console.WriteLine(_currentPage);
            // With 3 pages, clicks move the index 0 to 1 to 2. A further click on index 2 takes
            // the else branch, so the next button is disabled only by a click made while already
            // on the last page.
            if (_currentPage < totalPage - 1)
            {
                _currentPage++;
                Console.WriteLine(GetPage(_currentPage));
                MyHistoryDataGrid.ItemsSource = GetPage(_currentPage);
            }
            else
            {
                nxtpage.IsEnabled = false;
            }
            // Update the page label
            pageNumberLBL.Content = "Page " + (_currentPage + 1).ToString() + " of " + totalPage;
        }

        /// <summary>
        /// Fills the therapy compliance boxes from the daily summary rows of the patient's newest
        /// import that has any. It returns the first and last day text, or two empty strings after
        /// any exception.
        /// </summary>
        public (string startDate, string endDate) readmycompliance(int patid)
        {
            string startDate = string.Empty;
            string endDate = string.Empty;
            // Therapy Compliance
            try
            {
                using (var de = new DataContext())// Fetch latest import id
                {
                    var dataList = de.ImportTable.Where(r => r.PatientId == patid).OrderByDescending(r => r.ImportDate).ToList();
                    Console.WriteLine(dataList);
                    if (dataList != null)
                    {
                        // Extract and store the ImportIds
                        foreach (var data in dataList)
                        {
                            latestImportIds.Add(data.ImportId);
                        }

                        // Print the ImportIds
                        Console.WriteLine(latestImportIds);
                    }

                }

                using var context2 = new DataContext();
                // Finds the highest ImportId among the listed ones that has day-summary rows;
                // FirstOrDefault gives 0 when none do.
                var lastMatchingImportId = context2.STRDaySumTable
                    .Where(r => latestImportIds.Contains(r.ImportId))
                    .OrderByDescending(r => r.ImportId)
                    .Select(r => r.ImportId)
                    .FirstOrDefault();

                Console.WriteLine(lastMatchingImportId);
                var resdata = new List<SDCSVsRead.STR>();

                // With 0, resdata stays empty, so resdata[0] below throws and the catch returns
                // empty strings before any box changes.
                if (lastMatchingImportId != 0)
                {
                    var ddata = context2.STRDaySumTable.Where(r => r.ImportId == lastMatchingImportId).ToList();
                    Console.WriteLine(ddata);
                    resdata = ddata;
                    Console.WriteLine(resdata);
                }

                    var length = resdata.Count();
                    Console.WriteLine(length);
                    var TotalUsed = (float)0;
                    var AvgUsed = (float)0;
                    // Min starts from the first row's value so it can only fall to a real
                    // TotalDuration; max starts at 0.
                    var minUsed = resdata[0].TotalDuration;
                    var maxUsed = (float)0;

                    // For example, TotalDuration values of 90, 150 and 120 give a total of 360, a
                    // max of 150 and a min of 90. Divided by 60 below, they show as "6.0", "2.5"
                    // and "1.5" Hrs.
                    foreach (var x in resdata)
                    {
                        TotalUsed = TotalUsed + x.TotalDuration;
                        AvgUsed = AvgUsed + x.AvgUsed;
                        if (minUsed > x.TotalDuration)
                        {
                            minUsed = x.TotalDuration;
                        }
                        if (maxUsed < x.TotalDuration)
                        {
                            maxUsed = x.TotalDuration;
                        }
                    }
                    // Start and end come from the first and last rows in the order the query
                    // returned them, each cut at its first space.
                    var fDate = resdata[0].DateTimeMarked;
                    startDate = fDate.Split(' ')[0];
                    fDate = resdata[length - 1].DateTimeMarked;
                    endDate = fDate.Split(' ')[0];
                    // The day count is the number of summary rows of the import.
                    TherapyDateTxtbox.Text = startDate + "  -  " + endDate + " (" + length + " Days)";
                    TherapyDaysUsedTxtbox.Text = length.ToString();

                    TherapyTotUsgTxtbox.Text = ((TotalUsed) / 60).ToString("0.0") + "  Hrs";
                    // AvgUsed is summed, then averaged over rows: 300 and 420 give 720 / 2 = 360,
                    // then 360 / 60 shows as "6.0 Hrs".
                    TherapyAvgUsgTxtbox.Text = ((AvgUsed / length) / 60).ToString("0.0") + "  Hrs";
                    TherapyMaxUsedTxtbox.Text = (maxUsed / 60).ToString("0.0") + "  Hrs";
                    TherapyMinUsedTxtbox.Text = (minUsed / 60).ToString("0.0") + "  Hrs";

                    using var contextsettings = new DataContext();
                    var modeSetting = contextsettings.SettingsTable
                        .Where(setting => setting.ImportId == lastMatchingImportId)
                        .Join(
                            contextsettings.ModeConfig,
                            setting => setting.Mode,
                            modeConfig => modeConfig.Id,   // Assuming ModeConfig's Id is an int
                            (setting, modeConfig) => new { Mode = setting.Mode, modeConfig.ModeName }
                        )
                        .FirstOrDefault();
                    // If no setting of this import joins a ModeConfig row, modeSetting is null and
                    // this line throws. The catch then returns empty strings, although the usage
                    // boxes are already filled.
                    TherapyModeTxtbox.Text = modeSetting.ModeName.ToString();
                return (startDate, endDate);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return (string.Empty, string.Empty);
            }

        }

        // Parsing datetime multiple formats
        public DateTime TryParseDateTime(string dateString)
        {
            // Exact formats only. A value with slashes and 24-hour time but no seconds matches the
            // second format, and any extra text makes all three fail.
            string[] formats = new[]
            {
                "dd-MM-yyyy hh:mm:ss tt",  // Day first with dashes and 12-hour time, as the import writes
                "MM/dd/yyyy HH:mm",         // Format with slashes and 24-hour time
                "yyyy-MM-ddTHH:mm:ssZ"      // ISO 8601 format with 'Z' to indicate UTC
            };

            DateTime result;
            // Tries each format with the invariant culture; a null input simply fails rather than
            // throwing.
            bool success = DateTime.TryParseExact(dateString, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);

            if (success)
            {
                return result;
            }
            else
            {
                // MinValue sorts before every real date, so unreadable values come first in
                // ascending orders and last in descending ones.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Loads the patient by numeric Id and refreshes every part of the profile. pId is set
        /// first, so the click handlers use this Id even if the load fails. It always returns 1,
        /// even after an exception.
        /// </summary>
        public int ReadPatientDetails(int Pid)
        {
            try
            {
                pId = Pid;
                using (var db = new DataContext())
                {
                    patientData = db.Patients.Where(p => p.Id == Pid).FirstOrDefault();
                } 

                // With no patient, the labels, grid and compliance boxes keep their earlier
                // contents.
                if (patientData != null)
                {
                    string FullName = patientData.FirstName + " " + patientData.LastName;
                    Console.WriteLine(FullName); 
                    //Update the displayed value in the UI
                    FullnameLBL.Content = FullName;
                    PatientidLBL.Content = patientData.PatientId;
                    userpid = patientData.PatientId;
                    PatientgroupLBL.Content = patientData.GroupName;
                    GenderLBL.Content = patientData.Gender;
                    string heightInText = (patientData.Height == 0) ? "--" : $"{patientData.Height} cm";
                    string WeightInText = (patientData.Weight == 0) ? "--" : $"{patientData.Weight} kg";
                    AgeLBL.Content = patientData.Age != 0 ? patientData.Age.ToString() : "--";
                    HeightLBL.Content = (heightInText != null) ? heightInText : "--";
                    WeightLBL.Content = (WeightInText != null) ? WeightInText : "--";
                    BmiLBL.Content = patientData.BMI == 0 ? "--" : $"{patientData.BMI}";
                    PhoneLBL.Content = patientData.Phone1 == 0 ? "--" : patientData.Phone1.ToString();
                    EmailLBL.Content = string.IsNullOrEmpty(patientData.Email) ? "--" : patientData.Email;
                    DobLBL.Content = string.IsNullOrEmpty(patientData.Dob) ? "--" : patientData.Dob; 
                    Console.WriteLine(FullnameLBL.Content);

                    // Load the patient image from its file path; a missing or unreadable file is
                    // only printed, so the device, history and totals below still load.
                    if (!string.IsNullOrEmpty(patientData.PatientImage))
                    {
                        try
                        {
                            Bitmap image = new Bitmap(patientData.PatientImage);
                            PImagefetch.Source = image;
                        }
                        catch (Exception ex){Console.WriteLine(ex.ToString());}
                    }

                    using (var db = new DataContext())
                    {
                        // Latest by the parsed WriteDate, as its day-first text does not sort by date.
                        machineData = db.IdentificationTable.Where(p => p.PatientId == pId).AsEnumerable().OrderBy(p => TryParseDateTime(p.WriteDate)).LastOrDefault();
                        // Unreadable WriteDates sort first as MinValue, so a readable one is
                        // chosen whenever one exists. With no rows, the machine labels keep their
                        // earlier text.
                        if (machineData != null)
                        {
                            TherapymachineLBL.Content = machineData.PartName;
                            TherapysnLBL.Content = machineData.SerialNo;
                        }
                    }

                    // History
                    newhistoryread(pId);
                    // Runs after the paged history. readmycompliance catches its own exceptions,
                    // so a failure there does not end this method.
                    readmycompliance(pId);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());

            }

            return 1;
        }

        /// <summary>
        /// Imports the inserted card for this patient, then reloads the patient's details.
        /// </summary>
        public void ImportDataBtn_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            try
            {
                NewImportcsvs newImport = new NewImportcsvs();
                newImport.GetFolderNames(pId);

                // Reloads after GetFolderNames returns, so labels, history pages and compliance
                // are read again. An exception from the import skips this reload.
                ReadPatientDetails(pId);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        } 

        public void MachineConfigBtn_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            try
            {
                Control currentControl = (Control)sender;
                // If the visual root is not a D_MasterWindow, window is null and the next line
                // throws into the catch.
                var window = currentControl.GetVisualRoot() as D_MasterWindow;
                var splitpanel = window.FindControl<Panel>("panel1");
                // The device view gets pId both in its constructor and through tagHeader before it
                // is added to panel1.
                var deviceConfigUC = new NewDeviceConfigUC(pId);
                deviceConfigUC.tagHeader(pId);
                splitpanel.Children.Add(deviceConfigUC);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        } 

        public void Edit_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Control currentControl = (Control)sender;
                var window = currentControl.GetVisualRoot() as D_MasterWindow;
                var splitpanel = window.FindControl<Panel>("panel1"); 
                var newPatientUC = new D_NewPatientUC();
                // Uses the PatientId text of the last loaded patient.
                newPatientUC.PatientDetailsForEdit(patientData.PatientId);
                splitpanel.Children.Add(newPatientUC); 
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Opens a new ReviewMasterUC on panel1 with statistics marked active for pId.
        /// </summary>
        public void ReviewMasterBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Control currentControl = (Control)sender;
                var window = currentControl.GetVisualRoot() as D_MasterWindow;
                var splitpanel = window.FindControl<Panel>("panel1");

                // Create an instance of ReviewStatisticsUC and set the patient ID
                var statUC = new ReviewStatisticsUC();
                statUC.setpatid(pId);
                 
                // Create an instance of ReviewMasterUC
                var reviewMasterUC = new ReviewMasterUC();

                // Set the isStatisticsActive property to true initially
                reviewMasterUC.isStatisticsActive = true;

                // Set the patient ID and add the UC to the split panel
                reviewMasterUC.tagHeader(pId);
                splitpanel.Children.Add(reviewMasterUC);

                // Call the method to update button states
                reviewMasterUC.UpdateButtonStates();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        public void PatientReportBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Control currentControl = (Control)sender;
                var window = currentControl.GetVisualRoot() as D_MasterWindow;
                var splitpanel = window.FindControl<Panel>("panel1");
                var rept = new PatientReportUC();
                rept.tagHeader(pId);
                // Creates a new report control on each click, headed and filled for pId before it
                // is added.
                rept.patientreport(pId);
                splitpanel.Children.Add(rept);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void ReviewPicBtn_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                if (sender is Button button && button.Tag?.ToString() is string name)
                {
                    // Print the button's tag
                    Console.WriteLine(name);

                    string input = name;
                    // Finds runs of the form dd-dd-dddd in the tag. A tag shaped like
                    // newhistoryread's FirstValue, "Part Therapy : A - B", gives A as the first
                    // match and B as the second. With fewer than two matches, no view opens.
                    string pattern = @"\d{2}-\d{2}-\d{4}";

                    MatchCollection matches = Regex.Matches(input, pattern);

                    if (matches.Count >= 2)
                    {
                        string startDate = matches[0].Value;
                        string endDate = matches[1].Value;

                        Console.WriteLine("Start Date: " + startDate);
                        Console.WriteLine("End Date: " + endDate);
                        Control currentControl = (Control)sender;
                        var window = currentControl.GetVisualRoot() as D_MasterWindow;
                        var splitpanel = window.FindControl<Panel>("panel1");
                        // Reuses the userControl field rather than creating a new control.
                        userControl.tagHeader(pId);
                        splitpanel.Children.Add(userControl);
                        // The tag dates below are parsed as dd-MM-yyyy, the form newhistoryread
                        // writes, whatever the current culture.
                        stat1.setpatid(pId);
                        
                        // Parse the start date and assign it to the SelectedDate
                        DateTime startDateTime = DateTime.ParseExact(startDate, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                        userControl.StartDatepicker.SelectedDate = startDateTime;

                        // Parse the end date and assign it to the SelectedDate
                        DateTime endDateTime = DateTime.ParseExact(endDate, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                        userControl.EndDatepicker.SelectedDate = endDateTime;
                    }
                    else
                    {
                        Console.WriteLine("Start and end dates not found.");
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        public void ReportPicBtn_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                // Check if the sender is a Button and its Tag is not null
                if (sender is Button button && button.Tag != null)
                {
                    // The whole tag text, not just a date, is later passed to periodwisereport.
                    string name = button.Tag.ToString()!;

                    if (name != null)
                    {
                        Control currentControl = (Control)sender;
                        var window = currentControl.GetVisualRoot() as D_MasterWindow;
                        var splitpanel = window.FindControl<Panel>("panel1");
                        // Uses the single reportcontrol field. Compliance is loaded before the
                        // control is added, and the period report after.
                        reportcontrol.tagHeader(pId);
                        reportcontrol.reportcompliance(pId);
                        splitpanel.Children.Add(reportcontrol);
                        reportcontrol.periodwisereport(pId, name);
                    }
                    else
                    {
                        Console.WriteLine("Imported date not found");
                    }

                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }


    } 
}
