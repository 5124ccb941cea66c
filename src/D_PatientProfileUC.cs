/*
 * Shows one patient's profile: personal details, photo, latest therapy machine, a history grid of
 * imports and a compliance summary of the newest import that has day summaries. Each load opens
 * its own DataContext, and the work is spread over the methods. InitializePage looks the patient
 * up by the text PatientId in UpdatePatientData, which runs readmyhistory and then
 * ReadPatientDetails. ReadPatientDetails refills the labels by numeric Id and then runs
 * newhistoryread and readmycompliance. The fields pId, patientData, the static userpid and the
 * paging state (reslist, _currentPage, totalPage) are shared by these loads, the page buttons and
 * the navigation handlers, which add other controls to the master window's panel1. Exceptions in
 * every method are only written to the console.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia;
using System.Globalization;
using Microsoft.Win32;
using Avalonia.OpenGL;
using Avalonia.Controls.Presenters;
using CsvHelper;
using System.Management;
using CsvHelper.Configuration.Attributes;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace CALRORIX
{
    public partial class D_PatientProfileUC : UserControl
    {
        // Each Page consists of 4 Rows
        private const int PageSize = 4;

        // Global pId property to store the passed pId
        public int pId;

        /// <summary>
        /// Static, so every instance of this control shares it; readmyhistory keeps only the rows
        /// whose text PatientId equals it.
        /// </summary>
        public static string userpid;
        public string therapymode;
        // Create an instance of Patient to store the patient data
        private Patient patientData = new Patient();

        /// <summary>
        /// Set by ReadPatientDetails to the patient's identification row with the latest parsed
        /// WriteDate, or null if the patient has none.
        /// </summary>
        private IdentificationTable machineData = new IdentificationTable();

        private string[] timestamparray = new string[35];

        private DateTime[] datetimestamparray = new DateTime[35];

        /// <summary>
        /// readmycompliance only appends to this list and never clears it, and the day-summary
        /// query filters on everything it holds.
        /// </summary>
        public List<int> latestImportIds = new List<int>();

        /// <summary>
        /// Zero-based index of the history page on screen; GetPage, PreviousPage and NextPage all
        /// read it.
        /// </summary>
        private int _currentPage = 0;

        /// <summary>
        /// Page count set by newhistoryread; it stays 1 until a load finds at least one import.
        /// </summary>
        private int totalPage = 1;

        /// <summary>
        /// Source list that GetPage slices, filled only by newhistoryread, not by readmyhistory.
        /// </summary>
        private List<HistoryData> reslist = new List<HistoryData>();

        /// <summary>
        /// This instance and the two below are created once with the control and reused on every
        /// ReviewPicBtn_Click or ReportPicBtn_Click, unlike the buttons that build a new control
        /// per click.
        /// </summary>
        public ReviewMasterUC userControl = new ReviewMasterUC();

        public ReviewStatisticsUC stat1 = new ReviewStatisticsUC();

        public PatientReportUC reportcontrol = new PatientReportUC();
        
        /// <summary>
        /// InitializeComponent loads the markup that defines the named labels, text boxes, grid and
        /// buttons used below.
        /// </summary>
        public D_PatientProfileUC()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Takes the text PatientId column value, not the numeric key that ReadPatientDetails and
        /// the handlers use.
        /// </summary>
        public void InitializePage(string selectedPatientId)
        {
            UpdatePatientData(selectedPatientId);
        }

        /// <summary>
        /// If no patient matches, nothing on screen changes and neither history nor details are
        /// loaded.
        /// </summary>
        private void UpdatePatientData(string selectedPatientId)
        {
            try
            {
                // load the Patient details using the selectedPatientId
                using (DataContext dt = new DataContext())
                {
                    // FirstOrDefault gives null when no row has this PatientId, which the check
                    // below relies on.
                    patientData = dt.Patients.FirstOrDefault(p => p.PatientId == selectedPatientId);

                    if (patientData != null)
                    {
                        // Update the UI with patient details
                        FullnameLBL.Content = $"{patientData.FirstName} {patientData.LastName}";
                        PatientidLBL.Content = patientData.PatientId;
                        PatientgroupLBL.Content = patientData.GroupName;
                        GenderLBL.Content = patientData.Gender;
                        // Zero and empty values show as "--". For example, Age 0 gives "--" and
                        // Height 172 gives "172 cm".
                        AgeLBL.Content = patientData.Age != 0 ? patientData.Age.ToString() : "--";
                        HeightLBL.Content = patientData.Height == 0 ? "--" : $"{patientData.Height} cm";
                        WeightLBL.Content = patientData.Weight == 0 ? "--" : $"{patientData.Weight} kg";

                        BmiLBL.Content = patientData.BMI != 0 ? patientData.BMI.ToString() : "--";
                        PhoneLBL.Content = patientData.Phone1 == 0 ? "--" : patientData.Phone1.ToString();
                        EmailLBL.Content = string.IsNullOrEmpty(patientData.Email) ? "--" : patientData.Email;
                        DobLBL.Content = string.IsNullOrEmpty(patientData.Dob) ? "--" : patientData.Dob;

                        // Update the image control with the patient's image
                        if (!string.IsNullOrEmpty(patientData.PatientImage))
                        {
                            // Loads the image from a file path; a missing or unreadable file
                            // throws, is only printed, and the history and compliance loads below
                            // still run.
                            try
                            {
                                Bitmap patimageavail = new Bitmap(patientData.PatientImage);
                                PImagefetch.Source = patimageavail;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                        // readmyhistory filters on the static userpid, so it is set to this
                        // patient first. ReadPatientDetails runs newhistoryread afterwards, which
                        // replaces these grid items whenever the patient has day summaries.
                        userpid = patientData.PatientId;
                        readmyhistory(patientData.Id);
                        ReadPatientDetails(patientData.Id);
                    }

                }

            }
            catch (Exception ex)
            {
                // Database or parse errors land here after some labels may already be filled, so
                // the screen can show a mix of old and new values.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Builds one HistoryData row for each import of the patient that has day-summary rows and
        /// sorts them newest ImportId first. It then shows page one of them in the grid. Imports
        /// without day summaries form no group, so they never appear.
        /// </summary>
        public void newhistoryread(int pId)
        {
            try
            {
                using (DataContext dbcontext = new DataContext())
                {
                    DateTime today = DateTime.Today.Date;
                    //read the import Ids using pId
                    List<NewImportcsvs.ImportTab> importdetails = dbcontext.ImportTable
                    .Where(iD => iD.PatientId == pId)
                    .ToList();
                    //extract import Id's and stored in list which is used to compare against DaySummary Import Ids.
                    List<int> importiddata = importdetails.Select(iD => iD.ImportId).ToList();
                    // The Contains filter on the in-memory id list keeps only day summaries of
                    // this patient's imports, and the descending ImportId order sets the order of
                    // the rows in the grid.
                    List<SDCSVsRead.STR> daySummaries = dbcontext.STRDaySumTable
                        .Where(strDaySum => importiddata.Contains(strDaySum.ImportId))
                        .OrderByDescending(strDaySum => strDaySum.ImportId)
                        .ToList();

                    // LINQ GroupBy keeps keys in order of first appearance, so groups come out in
                    // descending ImportId.
                    var DaySummaryGroups = daySummaries
                        .GroupBy(strDaySum => strDaySum.ImportId);

                    List<HistoryData> recentImportGroups = new List<HistoryData>();

                    foreach (var group in DaySummaryGroups)
                    {
                        // Rows inside one ImportId have no order in the query, so First and Last
                        // take whatever order the database returns them in.
                        string minDateTimeMarked = group.First().DateTimeMarked;
                        string maxDateTimeMarked = group.Last().DateTimeMarked;

                        // The group's key came from importdetails through importiddata, so First
                        // always finds a match here.
                        string importDate = importdetails
                            .First(id => id.ImportId == group.Key).ImportDate;

                        // Imports whose ImportDate falls on tomorrow's date are left out of the
                        // history list. ParseExact reads importDate in the form the import
                        // writes and throws on text it cannot read, which ends the whole method in
                        // the catch.
                        if (DateTime.ParseExact(importDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date != today.AddDays(1))
                        {
                            int mode = dbcontext.SettingsTable
                                        .Where(setting => setting.ImportId == group.Key)
                                        .Select(setting => setting.Mode)
                                        .FirstOrDefault();
                            // Null when the import has no identification row, in which case
                            // FirstValue starts with " Therapy".
                            string currentmachine = dbcontext.IdentificationTable.Where(d => d.ImportId == group.Key)
                                .Select(d => d.PartName)
                                .FirstOrDefault();

                            // Inner join of the import's settings row to ModeConfig; null when
                            // either is missing, leaving Mode empty in the grid.
                            string modeconfig = dbcontext.SettingsTable
                                    .Where(setting => setting.ImportId == group.Key)
                                    .Join(dbcontext.ModeConfig, setting => setting.Mode, modeConfig => modeConfig.Id, (setting, modeConfig) => modeConfig.ModeName)
                                    .FirstOrDefault();
                            //create a date string to seperate Start from End
                            string minDay = minDateTimeMarked;
                            // Keeps only the text before the first space. For example, "05-03-2024
                            // 08:00" becomes "05-03-2024".
                            minDay = minDay.Split(' ')[0];
                            string maxDay = maxDateTimeMarked;
                            maxDay = maxDay.Split(' ')[0];
                            // ReviewPicBtn_Click reads the first two dd-dd-dddd matches out of
                            // FirstValue as start and end dates, so changing this format changes
                            // what that button gets. ReportPicBtn_Click gets ImportDate, the
                            // import's own text, which the report compares with the stored dates.
                            recentImportGroups.Add(new HistoryData
                            {
                                ImportId = group.Key,
                                ImportDate = importDate,
                                FirstValue = $"{currentmachine} Therapy : {minDay} - {maxDay}",
                                Mode = modeconfig
                            });
                        }
                    }

                    // Data for the current page  
                    reslist = recentImportGroups;

                    if (recentImportGroups.Count > 0)
                    {
                        MyHistoryDataGrid.ItemsSource = reslist;
                        // The grid goes back to the first page, and so do the label and the
                        // next/previous handlers.
                        _currentPage = 0;
                        MyHistoryDataGrid.ItemsSource = GetPage(0);

                        // Rounds the page count up. For example, 9 rows give 9 / 4 = 2 plus 1, so
                        // 3 pages, and 8 rows give 2.
                        if (reslist.Count % PageSize == 0)
                        {
                            totalPage = reslist.Count / PageSize;
                        }
                        else
                        {
                            totalPage = reslist.Count / PageSize + 1;
                        }
                        pageNumberLBL.Content = "Page " + (_currentPage + 1).ToString() + "/" + totalPage.ToString();
                    }
                    else
                    {
                        // With no rows, reslist is now empty but the grid keeps what readmyhistory
                        // put there, and the page count and label keep their old values.
                        return;
                    }

                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Builds a history of settings rows for all patients, joined to machine, mode, import and
        /// day-summary data, and then keeps those of userpid, newest WriteDate first. Its rows are
        /// anonymous objects, not HistoryData, and they are not paged.
        /// </summary>
        public void readmyhistory(int pId)
        {
            try
            {
                using (DataContext dbcontext = new DataContext())
                {
                    // The whole settings table is loaded so that TryParseDateTime, a C# method,
                    // can run on it. From here on, each join enumerates its DbSet in memory.
                    var allsetting = dbcontext.SettingsTable.ToList();

                    // Groups by patient and the full parsed WriteDate, with all unparseable values
                    // sharing MinValue, and keeps one row per group.
                    var settingInfo = allsetting
                        .GroupBy(setting => new { setting.PatientId, date = TryParseDateTime(setting.WriteDate) })
                        .Select(group => group.OrderByDescending(s => TryParseDateTime(s.WriteDate).TimeOfDay).First());

                    var SeqMachineSummary = settingInfo
                        .Join(dbcontext.Patients, setting => setting.PatientId, patient => patient.Id, (setting, patient) => new
                        { setting, patient })
                        // A row without WriteDate, as Machine Config saves it, gets MinValue here
                        // instead of throwing, and drops out at the ImportTable join below.
                        .Select(c => new { c.setting, c.patient, settingDate = TryParseDateTime(c
                        .setting.WriteDate).Date })
                        .GroupJoin(
                            dbcontext.IdentificationTable,
                            c => new { PatientId = c.setting.PatientId, ImportId = c.setting.ImportId, Date = c.settingDate },
                            identification => new { PatientId = identification.PatientId, ImportId = identification.ImportId, Date = DateTime.ParseExact(identification.WriteDate, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Date },
                            (c, identificationGroup) => new { c.setting, c.patient, identificationGroup }
                        )
                        .SelectMany(c => c.identificationGroup.DefaultIfEmpty(), (c, identification) => new { c.setting, c.patient, identification })
                        .Join(dbcontext.ModeConfig, c => c.setting.Mode, modeConfig => modeConfig.Id, (c, modeConfig) => new { c.setting, c.patient, c.identification, modeConfig })
                        .Join(dbcontext.ImportTable, c => c.setting.ImportId, import => import.ImportId, (c, import) => new { c.setting, c.patient, c.identification, c.modeConfig, import })
                        .GroupJoin(
                            dbcontext.STRDaySumTable,
                            c => c.import.ImportId,
                            strDaySum => strDaySum.ImportId,
                            (c, strDaySumGroup) => new { c.setting, c.patient, c.identification, c.modeConfig, c.import, strDaySumGroup }
                        )
                        .Select(c => new { c.setting, c.patient, c.identification, c.modeConfig, c.import, c.strDaySumGroup, minDateTimeMarked = c.strDaySumGroup.Min(d => d.DateTimeMarked) })
                        .Select(c => new { c.setting, c.patient, c.identification, c.modeConfig, c.import, c.strDaySumGroup, c.minDateTimeMarked, maxDateTimeMarked = c.strDaySumGroup.Max(d => d.DateTimeMarked) })
                        .Select(c => new
                        {
                            c.setting.WriteDate,
                            c.patient.PatientId,
                            FirstValue = c.setting.WriteType + " " + c.identification?.PartName + (c.strDaySumGroup.Any() && c.minDateTimeMarked != c.maxDateTimeMarked ? $" ({c.minDateTimeMarked} - {c.maxDateTimeMarked})" : " " + c.minDateTimeMarked),
                            c.modeConfig.ModeName
                        })
                        .ToList();

                    // userpid is static and is set in UpdatePatientData and ReadPatientDetails,
                    // so it holds whichever patient was loaded last by any instance.
                    var filteredAndSortedList = SeqMachineSummary
                        .Where(p => p.PatientId == userpid)
                        .OrderByDescending(item => TryParseDateTime(item.WriteDate))
                        .ToList();

                    if (filteredAndSortedList.Count > 0)
                    {
                        // An empty result leaves the grid as it was, and the page buttons still
                        // page through reslist, not this list.
                        MyHistoryDataGrid.ItemsSource = filteredAndSortedList;
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Deferred slice of reslist. For example, page 1 is Skip(4).Take(4), rows five to eight.
        /// </summary>
        private IEnumerable<HistoryData> GetPage(int pageNumber)
        {
            return reslist.Skip(pageNumber * PageSize).Take(PageSize);
        }

        /// <summary>
        /// At page 0 it disables PagearrowLBL and stays put. Otherwise it steps back, enables
        /// nxtpage again and refreshes the label.
        /// </summary>
        public void PreviousPage(object sender, RoutedEventArgs args)
        {
            if (_currentPage > 0)
            {
                nxtpage.IsEnabled = true;
                _currentPage--;
                MyHistoryDataGrid.ItemsSource = GetPage(_currentPage);
                pageNumberLBL.Content = "Page " + (_currentPage + 1).ToString() + "/" + totalPage.ToString();
            }
            else
            {
                PagearrowLBL.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables PagearrowLBL and steps forward while below totalPage - 1. For example, with 3
        /// pages, clicks move 0→1→2, and the next click disables nxtpage.
        /// </summary>
        public void NextPage(object sender, RoutedEventArgs args)
        {
            PagearrowLBL.IsEnabled = true;
            System.Console.WriteLine(totalPage);
            System.Console.WriteLine(_currentPage);
            if (_currentPage < totalPage - 1)
            {
                _currentPage++;
                System.Console.WriteLine(GetPage(_currentPage));
                MyHistoryDataGrid.ItemsSource = GetPage(_currentPage);
            }
            else
            {
                nxtpage.IsEnabled = false;
            }
            // Updated in both branches, so the label is refreshed even when the page does not
            // change.
            pageNumberLBL.Content = "Page " + (_currentPage + 1).ToString() + "/" + totalPage.ToString();
        }

        /// <summary>
        /// Fills the compliance boxes from the day summaries of the highest ImportId that has any
        /// and returns that import's first and last dates as text. On any failure it returns two
        /// empty strings.
        /// </summary>
        public (string, string) readmycompliance(int patid)
        {
            string startdate = string.Empty;
            string enddate = string.Empty;

            try
            {
                List<NewImportcsvs.ImportTab> latestImport;
                using (DataContext dbcontext = new DataContext())
                {
                    //to get latest import id in import table using pId
                    latestImport = dbcontext.ImportTable
                                .Where(r => r.PatientId == patid)
                                .OrderByDescending(r => r.ImportDate)
                                .ToList();
                    Console.WriteLine(latestImport);
                    if (latestImport != null)
                    {
                        foreach (var item in latestImport)
                        {
                            latestImportIds.Add(item.ImportId);
                        }
                        Console.WriteLine(latestImportIds);
                    }
                }
                //loading DaySummary table using that importid
                using (var context = new DataContext())
                {
                    // Get the last import ID that matches your criteria
                    int lastMatchingImportId = context.STRDaySumTable
                        .Where(r => latestImportIds.Contains(r.ImportId))
                        .OrderByDescending(r => r.ImportId)
                        .Select(r => r.ImportId)
                        .FirstOrDefault();

                    Console.WriteLine(lastMatchingImportId);

                    // Read data into a list
                    List<SDCSVsRead.STR> readings = new List<SDCSVsRead.STR>();
                    if (lastMatchingImportId != 0)
                    {
                        var items = context.STRDaySumTable
                            .Where(r => r.ImportId == lastMatchingImportId)
                            .ToList();

                        Console.WriteLine(items);
                        readings = items;
                        Console.WriteLine(readings);
                    }
                    int noofdaysUsed = readings.Count;
                    System.Console.WriteLine(noofdaysUsed);
                    float totalDuration = 0;
                    float avgUsedHours = 0;
                    // With no readings, index 0 throws, the catch returns empty strings and the
                    // text boxes keep their previous values. minUsed starts from the first reading
                    // and maxUsed from 0.
                    float minUsed = readings[0].TotalDuration;
                    float maxUsed = 0;
                    foreach (var reading in readings)
                    {
                        totalDuration = totalDuration + reading.TotalDuration;
                        avgUsedHours = avgUsedHours + reading.AvgUsed;
                        if (minUsed > reading.TotalDuration)
                        {
                            minUsed = reading.TotalDuration;
                        }
                        if (maxUsed < reading.TotalDuration)
                        {
                            maxUsed = reading.TotalDuration;
                        }
                    }
                    // Start and end are the first and last rows as the query returned them; no
                    // date ordering is applied.
                    string startdt = readings[0].DateTimeMarked;
                    startdate = startdt.Split(' ')[0];
                    string enddt = readings[noofdaysUsed - 1].DateTimeMarked;
                    enddate = enddt.Split(' ')[0];
                    TherapyDateTxtbox.Text = $"{startdate}  -  {enddate}";
                    TherapyDaysUsedTxtbox.Text = noofdaysUsed.ToString();
                    // The AvgUsed values are summed, divided by the day count and by 60, and shown
                    // to one decimal. For example, 420 and 480 over 2 days give 900 / 2 / 60 =
                    // 7.5, shown as "7.5  Hrs".
                    TherapyAvgUsgTxtbox.Text = $"{(avgUsedHours / noofdaysUsed / 60).ToString("0.0")}  Hrs";
                    // For example, a longest TotalDuration of 450 shows as "7.5  Hrs".
                    TherapyMaxUsedTxtbox.Text = $"{(maxUsed / 60).ToString("0.0")}  Hrs";
                    TherapyMinUsedTxtbox.Text = $"{(minUsed / 60).ToString("0.0")}  Hrs";
                    
                    //using mode config table to put mode name into the UI.
                    using (DataContext dbsetting = new DataContext())
                    {
                        var modeSetting = dbsetting.SettingsTable
                            .Where(r => r.ImportId == lastMatchingImportId)
                            .Join(dbsetting.ModeConfig, setting => setting.Mode,modeConfig => modeConfig.Id,(setting, modeConfig) => new { Mode = setting.Mode, ModeName = modeConfig.ModeName })
                            .FirstOrDefault();

                        // With no settings row joined to a mode, modeSetting is null. This throws
                        // into the catch, so the method returns empty strings even though the date
                        // and usage boxes are already filled.
                        TherapyModeTxtbox.Text = modeSetting.ModeName.ToString();
                    }
                }
                return (startdate, enddate);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                return (string.Empty, string.Empty);
            }
        }

        public DateTime TryParseDateTime(string dateString)
        {
            // Day-first with 12-hour clock (the import's WriteDate), month-first with slashes and
            // 24-hour clock, or ISO with literal T and Z; any other shape returns DateTime.MinValue.
            string[] formats = { "dd-MM-yyyy hh:mm:ss tt", "MM/dd/yyyy HH:mm", "yyyy-MM-ddTHH:mm:ssZ" };
            // InvariantCulture makes "tt" expect AM or PM. For example, "05-03-2024 02:30:00 PM"
            // parses to 14:30 on 5 March.
            if (DateTime.TryParseExact(dateString, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            else
            {
                // Parsing failed
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Loads the patient by numeric Id and refills the labels, the machine labels, the history
        /// grid and the compliance boxes. It returns 1 in every case, found or not, failed or not.
        /// </summary>
        public int ReadPatientDetails(int Pid)
        {
            try
            {
                // pId is stored before the lookup, so the buttons use this Id even when no patient
                // is found.
                pId = Pid;
                using (DataContext dbcontext = new DataContext())
                {
                    //Reading Patients table using pID into patientDetails
                    patientData = dbcontext.Patients.Where(p => p.Id == Pid).FirstOrDefault();
                }
                //assigning the labels & image src to the patientDetails content

                if (patientData != null)
                {
                    string fullName = patientData.FirstName + " " + patientData.LastName;
                    Console.WriteLine(fullName);
                    FullnameLBL.Content = fullName;
                    PatientidLBL.Content = patientData.PatientId;
                    // Sets the shared userpid that readmyhistory filters on.
                    userpid = patientData.PatientId;
                    PatientgroupLBL.Content = patientData.GroupName;
                    GenderLBL.Content = patientData.Gender;
                    string height = patientData.Height == 0 ? "--" : $"{patientData.Height} cm";
                    string weight = patientData.Weight == 0 ? "--" : $"{patientData.Weight} kg";
                    AgeLBL.Content = patientData.Age != 0 ? patientData.Age.ToString() : "--";
                    HeightLBL.Content = height;
                    WeightLBL.Content = weight;
                    BmiLBL.Content = patientData.BMI != 0 ? patientData.BMI.ToString() : "--";
                    PhoneLBL.Content = patientData.Phone1 == 0 ? "--" : patientData.Phone1.ToString();
                    EmailLBL.Content = string.IsNullOrEmpty(patientData.Email) ? "--" : patientData.Email;
                    DobLBL.Content = string.IsNullOrEmpty(patientData.Dob) ? "--" : patientData.Dob;
                    Console.WriteLine(FullnameLBL.Content);
                    if (!string.IsNullOrEmpty(patientData.PatientImage))
                    {
                        // A missing or unreadable file is only printed, so the machine, history
                        // and compliance below still load.
                        try
                        {
                            var patimageavail = new Bitmap(patientData.PatientImage);
                            PImagefetch.Source = patimageavail;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                    //Reading Identication Table to get machineData and assigning it to UI.
                    using (DataContext dbcontexttherapy = new DataContext())
                    {
                        // Keeps the last identification row by parsed WriteDate, and shows that
                        // machine and serial number.
                        machineData = dbcontexttherapy.IdentificationTable
                            .Where(p => p.PatientId == pId)
                            .AsEnumerable()
                            .OrderBy(p => TryParseDateTime(p.WriteDate))
                            .LastOrDefault();
                        // With no identification row, the machine labels keep their previous text.
                        if (machineData != null)
                        {
                            TherapymachineLBL.Content = machineData.PartName;
                            TherapysnLBL.Content = machineData.SerialNo;
                        }
                    }
                    //loading import history using pId
                    newhistoryread(pId);
                    //calling Compliance ui to fill data using Pid
                    readmycompliance(pId);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return 1;
        }

        public void ImportDataBtn_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                // Uses the pId stored by the last ReadPatientDetails call, which is 0 if none has
                // run.
                NewImportcsvs newImport = new NewImportcsvs();
                // The machine, the history grid and the compliance summary are reloaded afterwards
                // so a new import shows at once.
                newImport.GetFolderNames(pId);

                ReadPatientDetails(pId);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }


        /// <summary>
        /// Opens the device configuration for pId by adding a new control to panel1. If the visual
        /// root is not a D_MasterWindow, the as cast gives null and FindControl throws into the
        /// catch.
        /// </summary>
        public void MachineConfigBtn_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                var clickedButton = (Control)sender;
                D_MasterWindow masterWindow = clickedButton.GetVisualRoot() as D_MasterWindow;
                Panel panel1 = masterWindow.FindControl<Panel>("panel1");
                NewDeviceConfigUC therapyDetailsPage = new NewDeviceConfigUC(pId);
                therapyDetailsPage.tagHeader(pId);

                panel1.Children.Add(therapyDetailsPage);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }

        public void Edit_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var clickedButton = (Control)sender;
                D_MasterWindow masterWindow = clickedButton.GetVisualRoot() as D_MasterWindow;
                Panel panel1 = masterWindow.FindControl<Panel>("panel1");
                D_NewPatientUC profileUC = new D_NewPatientUC();
                // Passes the text PatientId of the loaded patient. If none is loaded, patientData
                // is null and this throws into the catch.
                profileUC.PatientDetailsForEdit(patientData.PatientId);
                panel1.Children.Add(profileUC);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void ReviewMasterBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var clickedButton = (Control)sender;
                D_MasterWindow masterWindow = clickedButton.GetVisualRoot() as D_MasterWindow;
                Panel panel1 = masterWindow.FindControl<Panel>("panel1");
                //navigate to ReviewMasterUC
                ReviewStatisticsUC stat1 = new ReviewStatisticsUC();
                stat1.setpatid(pId);
                ReviewMasterUC umc = new ReviewMasterUC();
                // The statistics flag and header are set before the control is added, and
                // UpdateButtonStates runs only once it is in the panel.
                umc.isStatisticsActive = true;
                umc.tagHeader(pId);
                panel1.Children.Add(umc);
                umc.UpdateButtonStates();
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
                var clickedButton = (Control)sender;
                D_MasterWindow masterWindow = clickedButton.GetVisualRoot() as D_MasterWindow;
                Panel panel1 = masterWindow.FindControl<Panel>("panel1");
                // A new report control is made each click, and its header and report are filled
                // before it is added to panel1.
                PatientReportUC Reportcontrol = new PatientReportUC();
                Reportcontrol.tagHeader(pId);
                Reportcontrol.patientreport(pId);
                panel1.Children.Add(Reportcontrol);

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Expects the Tag to hold text with two dd-MM-yyyy dates and opens the reused review
        /// control with them as the date range. For example, "Therapy : 05-03-2024 - 12-03-2024"
        /// gives a start of 5 March and an end of 12 March.
        /// </summary>
        public void ReviewPicBtn_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                // Cast the sender to a button
                Button button = (Button)sender;

                // Retrieve the string from the button's Tag property
                string stringreview = button.Tag.ToString();

                // Check if the string is not null and process it as needed
                if (stringreview != null)
                {
                    // Output the retrieved string
                    Console.WriteLine(stringreview);

                    // Define a regular expression pattern to match the date format
                    string datePattern = @"\d{2}-\d{2}-\d{4}";

                    // Use regular expressions to find the dates in the string
                    MatchCollection dateMatches = Regex.Matches(stringreview, datePattern);

                    // With fewer than two dates in the text, nothing is opened and only a message
                    // is printed.
                    if (dateMatches.Count >= 2)
                    {
                        // Extract the start and end dates from the matched results
                        string startDateStr = dateMatches[0].Value;
                        string endDateStr = dateMatches[1].Value;

                        // Output the extracted dates
                        Console.WriteLine("Start Date: " + startDateStr);
                        Console.WriteLine("End Date: " + endDateStr);

                        var clickedButton = (Control)sender;
                        D_MasterWindow masterWindow = clickedButton.GetVisualRoot() as D_MasterWindow;
                        Panel panel1 = masterWindow.FindControl<Panel>("panel1");
                        // The same userControl field is added each time, after its flag and header
                        // are set.
                        userControl.isStatisticsActive = true;
                        userControl.tagHeader(pId);
                        panel1.Children.Add(userControl);
                        userControl.UpdateButtonStates();

                        stat1.setpatid(pId);
                        // Parse the extracted strings into DateTime objects
                        DateTime startDate = DateTime.ParseExact(startDateStr, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                        userControl.StartDatepicker.SelectedDate = startDate;
                        // A match that is not a real date, such as "31-02-2024", throws here after
                        // the control has already been added.
                        DateTime endDate = DateTime.ParseExact(endDateStr, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                        userControl.EndDatepicker.SelectedDate = endDate;
                    }
                    else
                    {
                        Console.WriteLine("Start and end dates not found.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public void ReportPicBtn_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                Button button = (Button)sender;

                // Expected to be the row's ImportDate text, which periodwisereport receives
                // unchanged.
                string stringreport = button.Tag.ToString();
                if (stringreport != null)
                {
                    var clickedButton = (Control)sender;
                    D_MasterWindow masterWindow = clickedButton.GetVisualRoot() as D_MasterWindow;
                    Panel panel1 = masterWindow.FindControl<Panel>("panel1");
                    // The reused report control gets its header and compliance before it is added
                    // to panel1.
                    reportcontrol.tagHeader(pId);
                    reportcontrol.reportcompliance(pId);
                    panel1.Children.Add(reportcontrol);
                    // Receives the row's full ImportDate text, after the report control has
                    // been added to the panel.
                    reportcontrol.periodwisereport(pId, stringreport);
                }
                else
                {
                    System.Console.WriteLine("Imported date not found");
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        // History Data
        public class HistoryData
        {
            public int ImportId { get; set; }
            public string ImportDate { get; set; }
            public string FirstValue { get; set; }
            public string LastValue { get; set; }
            public string Mode { get; set; }
        }
    }
}
