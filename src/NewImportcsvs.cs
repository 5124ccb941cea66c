/*
 * Imports one patient's device data from an SD card into the database. GetFolderNames runs the
 * import: it reads the last import time and checks the drive and required-file flags held by
 * D_MasterWindow. It then inserts an ImportTab row stamped with the current time, reads back its
 * ImportId, and loads SETTINGS.csv and IDENTIFICATION.csv through importSettings and
 * importIdentification. Next it walks the DATALOG year, month and day folders in ordinal order and
 * hands each file to fileprocess. fileprocess builds a timestamp from the file name and, for files
 * newer than the last import, sends them through filenameswitch to an SDCSVsRead reader along with
 * the new ImportId. Instance fields and the static CurrentDate and strdate carry state between
 * these steps, and most failures are written to the console while the run goes on.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.VisualTree;
using CsvHelper.Configuration.Attributes;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Data.Common;
using System.Data;

namespace CALRORIX
{
    /// <summary>
    /// Holds one import run's state: the patient, the new import row's id and the last import time.
    /// Its methods read and update these fields and so depend on GetFolderNames setting them first.
    /// </summary>
    public class NewImportcsvs
    {
        public List<ImportDetails> DatabaseImport { get; set; }
        public List<Patient> DatabasePatients { get; private set; }

        /// <summary>
        /// Set at the start of GetFolderNames and read by lastSessionImported and by the import-row
        /// insert and lookup.
        /// </summary>
        public int patientId;
        /// <summary>
        /// ImportId of the row inserted by GetFolderNames. It is passed to every settings,
        /// identification and SD file reader. If the lookup finds no row, it keeps its earlier
        /// value, which is 0 on a new instance.
        /// </summary>
        public int latestImportId;
        /// <summary>
        /// Static, so all instances share it. It holds the run's "dd-MM-yyyy hh:mm:ss tt" text,
        /// which is used as ImportDate and as WriteDate on imported rows.
        /// </summary>
        public static string CurrentDate;
        /// <summary>
        /// Static timestamp built from the most recent three-part file name. Files whose names have
        /// no underscore reuse it, and it stays at DateTime.MinValue until the first such name is
        /// parsed.
        /// </summary>
        public static DateTime strdate;
        /// <summary>
        /// ImportDate text of this patient's latest earlier import, or "" when there is none or the
        /// lookup failed.
        /// </summary>
        public string lastSessionMarked;
        public string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        //Method to find inserted SD card, check for required files and process files found.
        public async void GetFolderNames(int pid)
        {

            // Must be set before lastSessionImported, which filters on this field rather than on
            // its own pid argument.
            this.patientId = pid;

            lastSessionMarked = lastSessionImported(pid);

            Console.WriteLine(lastSessionMarked);

            try
            {
                // The drive path comes from static state on D_MasterWindow. An empty or null value
                // ends the run before anything is written.
                string driveLetter = D_MasterWindow.driveLetterCopy;


                if (string.IsNullOrEmpty(driveLetter))
                {
                    await MessageBox.Show(null, "SD card is not inserted", "Error", MessageBox.MessageBoxButtons.Ok);
                    return;
                }

                // Specify the paths to the DATALOG and SETTINGS folders
                string datalogPath = Path.Combine(driveLetter, "DATALOG");
                string settingsPath = Path.Combine(driveLetter, "SETTINGS");

                // Specify the paths to the SETTINGS.csv and IDENTIFICATION.csv files
                string settingsCsvPath = Path.Combine(settingsPath, "SETTINGS.csv");
                string identificationCsvPath = Path.Combine(driveLetter, "IDENTIFICATION.csv");

                // The flag is set elsewhere on D_MasterWindow. When it is false, the run stops
                // here with no import row created.
                if (!D_MasterWindow.areRequiredFilesPresent)
                {
                    await MessageBox.Show(null, " Data will not be imported.", "Error", MessageBox.MessageBoxButtons.Ok);
                    return;
                }

                Console.WriteLine("Desktop Path: " + desktopPath);

                string path = datalogPath;


                List<string> yearfolderlist = new List<string>();
                try
                {
                    // If DATALOG is missing or unreadable, this throws before the import row is
                    // inserted. The catch below then leaves yearfolderlist empty, so nothing is
                    // imported. Ordinal sorting puts zero-padded numeric folder names in
                    // chronological order.
                    List<string> folderNames = new List<string>(Directory.EnumerateDirectories(path).OrderBy(n => n, StringComparer.Ordinal));
                    Console.WriteLine(folderNames);

                    if (folderNames != null)
                    {
                        DateTime dt = DateTime.Now;



                        // Day first, 12-hour clock with the invariant AM/PM marker: 14:07:09 is
                        // written as 02:07:09 PM. This exact text is later matched to find the new
                        // row, and is stamped as WriteDate on settings and identification rows.
                        string formattedDate = dt.ToString("dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);


                        CurrentDate = formattedDate;


                        // The import row is inserted before settings and identification are read,
                        // because those rows and every SD file reader need its ImportId.
                        using (var context = new DataContext())
                        {
                            if (CurrentDate != null)
                            {

                                context.ImportTable.Add(new ImportTab
                                {
                                    ImportDate = CurrentDate,
                                    PatientId = patientId,
                                });


                                context.SaveChanges();


                            }
                        }



                        // A fresh context re-reads the generated ImportId by patient and by the
                        // exact CurrentDate text. That text has one-second resolution.
                        using (var context = new DataContext())
                        {
                            var dbimport = context.ImportTable
                                                  .Where(r => r.PatientId == patientId && r.ImportDate == CurrentDate)
                                                  .FirstOrDefault();

                            if (dbimport != null)
                            {
                                latestImportId = dbimport.ImportId;

                                Console.WriteLine(latestImportId);
                            }
                        }


                        // Both readers run after latestImportId is known and stamp their rows with
                        // the static CurrentDate.
                        importSettings(pid, latestImportId, settingsCsvPath);

                        importIdentification(pid, latestImportId, identificationCsvPath);


                    }


                    // Collect folder names
                    foreach (string folderName in folderNames)
                    {
                        string lastString = Path.GetFileName(folderName);

                        yearfolderlist.Add(lastString);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: " + ex.Message);
                }
                // path is one mutable variable. Each level appends its folder name with
                // Path.Combine and removes it with Path.GetDirectoryName after its inner loop.
                // This step back happens even when enumeration at that level failed, so path is
                // back at DATALOG before the next year.
                foreach (string ymfolderName in yearfolderlist)
                {


                    path = Path.Combine(path, ymfolderName);
                    List<string> monthfolderlist = new List<string>();
                    try
                    {
                        List<string> folderNames = new List<string>(Directory.EnumerateDirectories(path).OrderBy(n => n, StringComparer.Ordinal));
                        // Collect folder names
                        foreach (string folderName in folderNames)
                        {
                            string lastString = Path.GetFileName(folderName);
                            monthfolderlist.Add(lastString);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("An error occurred: " + ex.Message);
                    }

                    foreach (string monthfolderName in monthfolderlist)
                    {
                        path = Path.Combine(path, monthfolderName);
                        List<string> dayfolderlist = new List<string>();
                        try
                        {
                            List<string> folderNames = new List<string>(Directory.EnumerateDirectories(path).OrderBy(n => n, StringComparer.Ordinal));

                            // Collect folder names
                            foreach (string folderName in folderNames)
                            {
                                string lastString = Path.GetFileName(folderName);
                                dayfolderlist.Add(lastString);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("An error occurred: " + ex.Message);
                        }
                        foreach (string dayfolderName in dayfolderlist)
                        {
                            path = Path.Combine(path, dayfolderName);
                            List<string> filelist = new List<string>();
                            try
                            {
                                // Files within a day folder are handed to fileprocess in ordinal
                                // name order.
                                List<string> fileNames = new List<string>(Directory.EnumerateFiles(path).OrderBy(n => n, StringComparer.Ordinal));

                                // Process each file
                                foreach (string fileName in fileNames)
                                {
                                    string lastString = Path.GetFileName(fileName);
                                    filelist.Add(lastString);





                                    // fileprocess and filenameswitch catch their own exceptions,
                                    // so one bad file does not stop the rest of the folder.
                                    fileprocess(lastString, path);


                                }



                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("An error occurred: " + ex.Message);
                            }
                            // Undoes the day-level Combine, so path points at the month folder
                            // again.
                            path = Path.GetDirectoryName(path);
                        }

                        path = Path.GetDirectoryName(path);
                    }

                    path = Path.GetDirectoryName(path);
                    Console.WriteLine(path);
                }



                // Check for the presence of the required folders and files
                bool areFilesValid = Directory.Exists(datalogPath) && Directory.Exists(settingsPath) &&
                                     File.Exists(settingsCsvPath) && File.Exists(identificationCsvPath);

                // Report the result if the IDENTIFICATION.csv file is valid
                if (areFilesValid)
                {
                    var master = new D_MasterWindow();
                    bool isIdentificationCsvValid = master.ValidateIdentificationCsv(identificationCsvPath);


                    if (isIdentificationCsvValid)
                    {
                        // A new window is shown only to own the message box and is closed once the
                        // user dismisses it.
                        var mainWindow = new Window();
                        mainWindow.IsVisible = true;
                        await MessageBox.Show(mainWindow, "Data Import has been completed successfully", "Data Import", MessageBox.MessageBoxButtons.Ok);
                        mainWindow.Close();
                    }
                    else
                        await MessageBox.Show(null, " Data will not be imported.", "Error", MessageBox.MessageBoxButtons.Ok);


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }




        //method to import settings
        public void importSettings(int pid, int latestImportId, string settingsCsvPath)
        {

            Console.WriteLine(settingsCsvPath);


            try
            {
                // Reads the settings file as UTF-8 with CsvHelper, using invariant culture, commas
                // and no header row.
                using (var reader = new StreamReader(settingsCsvPath, Encoding.UTF8)) // Specify the encoding here, e.g., UTF-8
                {
                    var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",", // Specify the delimiter used in your CSV file
                        HasHeaderRecord = false ,// Set to false if the CSV file has no header row
                     
                    };

                    using (var csv = new CsvHelper.CsvReader(reader, config))
                    {
                        try

                        {
                            // Handle the presence of the BOM (Byte Order Mark) if it exists
                            if (reader.Peek() == 0xFEFF)
                            {
                                // Offset 3 is just past the three bytes a UTF-8 byte order mark
                                // occupies.
                                reader.BaseStream.Seek(3, SeekOrigin.Begin);
                            }

                            // The class map must be registered before the first GetRecord so
                            // columns bind to SettingsTable properties.
                            csv.Context.RegisterClassMap<SettingsTableMap>();
                            while (csv.Read())
                            {

                                var record = csv.GetRecord<SettingsTable>();
                                Console.WriteLine(record.ToString());

                                if (record != null)
                                {
                                    // Each record gets its own context and SaveChanges, so rows
                                    // are committed one at a time. An exception part way through
                                    // leaves the earlier rows saved, and the inner catch ends
                                    // reading of the file.
                                    using (var _dbContext = new DataContext())
                                    {
                                        // Builds a new entity instead of adding the parsed record.
                                        // It copies the setting values and adds ImportId,
                                        // PatientId, the run's CurrentDate and the fixed WriteType
                                        // "Import".
                                        _dbContext.SettingsTable.Add(new SettingsTable
                                        {
                                            ImportId = latestImportId,
                                            Mode = record.Mode,
                                            MinPressure = record.MinPressure,
                                            MaxPressure = record.MaxPressure,
                                            MaxRamp = record.MaxRamp,
                                            StartPressure = record.StartPressure,
                                            RampTime = record.RampTime,
                                            SmartStart = record.SmartStart,
                                            TubeDiameter = record.TubeDiameter,
                                            EPR = record.EPR,
                                            Humidity = record.Humidity,
                                            Preheat = record.Preheat,
                                            EZStart = record.EZStart,
                                            SenseAwake = record.SenseAwake,
                                            MaskType = record.MaskType,
                                            WriteDate = CurrentDate,
                                            PatientId = pid,
                                            WriteType = "Import"
                                        });
                                        _dbContext.SaveChanges();
                                    }
                                }
                            }






                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        //method to import identifiction csv
        public void importIdentification(int pid, int latestImportId, string identificationCsvPath)
        {

            Console.WriteLine(identificationCsvPath);


            try
            {
                using (var reader = new StreamReader(identificationCsvPath, Encoding.UTF8)) // Specify the encoding here, e.g., UTF-8
                {
                    // Same reading setup as importSettings: UTF-8, invariant culture, comma
                    // delimiter and no header row.
                    var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
                    {

                        Delimiter = ",", // Specify the delimiter used in your CSV file
                        HasHeaderRecord = false,

                    };

                    using (var csv = new CsvHelper.CsvReader(reader, config))
                    {
                        try
                        {
                            // Handle the presence of the BOM (Byte Order Mark) if it exists
                            if (reader.Peek() == 0xFEFF)
                            {
                                reader.BaseStream.Seek(3, SeekOrigin.Begin);
                            }

                            // Registered before reading so columns bind to IdentificationTable
                            // through IdentificationTableMap.
                            csv.Context.RegisterClassMap<IdentificationTableMap>();
                            while (csv.Read())
                            {

                                var record = csv.GetRecord<IdentificationTable>();
                                Console.WriteLine(record.SerialNo + "," +
                               $" {record.PartName}, {record.PcbNo}, {record.ModelNo}");

                                Console.WriteLine(record.ToString());

                                if (record != null)
                                {

                                    // One context and one SaveChanges per record, so each
                                    // identification row is committed on its own and a later
                                    // failure leaves earlier rows in place.
                                    using (var _dbContext = new DataContext())
                                    {

                                        _dbContext.IdentificationTable.Add(new IdentificationTable
                                        {
                                            ImportId = latestImportId,
                                            SerialNo = record.SerialNo,
                                            PartName = record.PartName,
                                            PcbNo = record.PcbNo,
                                            ModelNo = record.ModelNo,
                                            WriteDate = CurrentDate,
                                            PatientId = pid
                                        });
                                        _dbContext.SaveChanges();
                                    }
                                }
                            }






                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }





        //Method to process names files found in SD card
        public void fileprocess(string filename, string passedpath)
        {


            try
            {
                if (filename != null)
                {

                    // Names of the form date_time_rest are timestamped from their own parts. Names
                    // with no underscore use the shared strdate, and names with exactly two parts
                    // are rejected.
                    var collection = filename.Split('_');


                    // The third part carries the file type and extension, and any parts after it
                    // are ignored. For the time part, "143005" becomes "14:30:05".
                    if (collection.Length >= 3)
                    {
                        var date = collection[0];
                        var time = collection[1];
                        var filenameString = collection[2];

                        // dateprocess and timeprocess return "" on a bad part. Parsing "" then
                        // throws, and the catch below skips only this file. The date part goes
                        // yyyyMMdd to dd-MM-yyyy text and is parsed back in that exact form.
                        var datedateTime = DateTime.ParseExact(dateprocess(date), "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        // DateTime.Parse gives today's date with the parsed time, and only its
                        // hour, minute and second are kept in the merge below.
                        var timedateTime = DateTime.Parse(timeprocess(time));


                        var newDateTime = new DateTime(
                                          datedateTime.Year,
                                          datedateTime.Month,
                                          datedateTime.Day,
                                          timedateTime.Hour,
                                          timedateTime.Minute,
                                          timedateTime.Second
                                        );
                        Console.WriteLine("Merged DateTime: " + newDateTime.ToString());

                        // Stored in the static field so later names with no underscore, and the
                        // SDCSVsRead calls in filenameswitch, use this same timestamp.
                        strdate = newDateTime;

                        // The "" test comes first so ParseExact never sees an empty string on a
                        // first import. Only files strictly newer than the last import go on; a
                        // file stamped exactly at that time is skipped.
                        if (lastSessionMarked == "" || DateTime.ParseExact(lastSessionMarked, "dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture) < strdate)
                        {
                            filenameswitch(filenameString, newDateTime, passedpath, filename);

                        }

                    }
                    else if (collection.Length == 1)
                    {

                        // Second format
                        if (lastSessionMarked == "" || DateTime.ParseExact(lastSessionMarked, "dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture) < strdate)
                        {
                            // filefullname is passed as "" because the whole name already went in
                            // as filename.
                            filenameswitch(filename, strdate, passedpath, "");

                        }
                    }
                    else
                    {
                        Console.WriteLine("Invalid filename format.");
                    }
                }
                else
                {
                    Console.WriteLine("Filename is null.");
                }



            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.ToString());
            }

        }

        //Method to process date part of file names
        public string dateprocess(string datestring)
        {
            string formattedDate = "";
            // Accepts exactly eight digits in year, month, day order. Anything else returns "",
            // which makes the ParseExact in fileprocess throw for that file.
            if (DateTime.TryParseExact(datestring, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateTime))
            {

                formattedDate = dateTime.ToString("dd-MM-yyyy");
                Console.WriteLine("Formatted Date: " + formattedDate);
            }
            else
            {
                Console.WriteLine("Invalid date string format.");
            }


            return formattedDate;

        }

        //Method to process time part of file names
        public string timeprocess(string timestring)
        {
            string formattedTime = "";
            // Accepts exactly six digits as hours, minutes and seconds. On failure it returns "",
            // and DateTime.Parse in fileprocess then throws for that file.
            if (TimeSpan.TryParseExact(timestring, "hhmmss", null, System.Globalization.TimeSpanStyles.None, out TimeSpan timeSpan))
            {

                // Colons are escaped because TimeSpan custom formats treat unescaped literal
                // characters as errors.
                formattedTime = timeSpan.ToString(@"hh\:mm\:ss");
                Console.WriteLine("Formatted Time: " + formattedTime);
            }
            else
            {
                Console.WriteLine("Invalid time string format.");
            }


            return formattedTime;

        }

        //Method to use after file categorising
        public void filenameswitch(string filename, DateTime newDateTime, string passpath, string filefullname)
        {

            try
            {
                // The type key is the text before the first dot, so "BRP.csv" gives "BRP", and a
                // name without a dot uses the whole name. Matching is case-sensitive.
                var fileNameShort = filename.Split('.');

                // A name starting with a dot gives an empty key and is skipped without a message.
                if (fileNameShort[0] != "")
                {
                    switch (fileNameShort[0])
                    {
                        case "BRP":
                            {

                                SDCSVsRead sDCSVsRead = new SDCSVsRead();
                                // BRP, EVE and PLD readers get the static strdate, which equals
                                // newDateTime in both calls from fileprocess, plus the full file
                                // name. That name is "" for names with no underscore.
                                sDCSVsRead.ReadBRPCsvFile(passpath, filefullname, strdate, latestImportId);
                                break;
                            }
                        case "EVE":
                            {

                                SDCSVsRead sDCSVsRead = new SDCSVsRead();
                                sDCSVsRead.ReadEVECsvFile(passpath, filefullname, strdate, latestImportId);
                                break;
                            }

                        case "PLD":
                            {

                                SDCSVsRead sDCSVsRead = new SDCSVsRead();
                                sDCSVsRead.ReadPLDCsvFile(passpath, filefullname, strdate, latestImportId);
                                break;
                            }

                        case "STR":
                            {

                                SDCSVsRead sDCSVsRead = new SDCSVsRead();
                                // STR receives filename instead of filefullname. For a three-part
                                // name this is only the part after the second underscore, and for
                                // a name with no underscore it is the whole name.
                                sDCSVsRead.ReadSTRCsvFile(passpath, filename, latestImportId);
                                break;
                            }

                        default:
                            Console.WriteLine("File match not found");
                            break;

                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        //method to check last import date
        public string lastSessionImported(int pid)
        {
            string returnValue = "";
            try
            {
                using (var context = new DataContext())
                {

                    // Orders by the parsed ImportDate, as its day-first text does not sort by
                    // date. The catch returns "", so a database error makes every file count as
                    // new.
                    var lastImport = context.ImportTable
                                  .Where(r => r.PatientId == patientId)
                                  .AsEnumerable()
                                  .OrderByDescending(r => DateTime.ParseExact(r.ImportDate, "dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture))
                                  .FirstOrDefault();

                    if (lastImport != null)
                    {
                        returnValue = lastImport.ImportDate;
                        Console.WriteLine(returnValue);
                    }
                }
            }
            catch
            {
                Console.WriteLine();
            }

            return returnValue;

        }

        /// <summary>
        /// Entity for one import run. ImportId is the primary key, and ImportDate is text that
        /// every comparison in this class parses with the "dd-MM-yyyy hh:mm:ss tt" format.
        /// </summary>
        public class ImportTab
        {
            [System.ComponentModel.DataAnnotations.Key]
            public int ImportId { get; set; }
            public string ImportDate { get; set; }
            public int PatientId { get; set; }
        }
    }
}
