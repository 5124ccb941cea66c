/*
 * Imports the contents of an SD Card folder copied to the desktop into the database for one
 * patient. GetFolderNames stores the patient id, lists the month folders under Datalog and
 * collects the file names of one day folder, then hands both lists to traversefolder.
 * traversefolder creates an ImportDetails row per day folder, reads that folder's COMP, LEAK, PRES
 * and USG files through NewCSVsRead and saves each row tagged with the new import id, then loads
 * the Settings, Identification and STR files once. patientId, latestImportId and CurrentDate are
 * shared fields that carry values between these steps.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Microsoft.EntityFrameworkCore;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CALRORIX
{
    public class Importcsvs
    {
        public List<ImportDetails> DatabaseImport { get; set; }

        public List<Patient> DatabasePatients { get; private set; }

        /// <summary>
        /// Root of every path the importer builds; all files are looked for under an "SD Card"
        /// folder on the current user's desktop.
        /// </summary>
        public string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// Set by GetFolderNames and stamped on every ImportDetails, Settings, Identification and
        /// Review row; traversefolder reads it as it stands, so calling traversefolder directly
        /// without GetFolderNames first uses whatever value the field holds.
        /// </summary>
        public int patientId;

        /// <summary>
        /// Id of the newest ImportDetails row for patientId, refreshed after each day folder's row
        /// is saved; every CSV row saved afterwards carries this value until the next day folder
        /// replaces it. Starts at 0 in a new instance.
        /// </summary>
        public int latestImportId;

        /// <summary>
        /// Text of DateTime.Now in the current culture's format, reset for each day folder; the
        /// Settings, Identification and Review rows get the value from the last day folder, and it
        /// is null in a new instance if no day folder was reached.
        /// </summary>
        public string CurrentDate;
        /// <summary>
        /// Gathers the inputs for traversefolder. Each listing error is printed and swallowed, so a
        /// missing Datalog folder gives empty lists, and traversefolder then imports no day folder
        /// but still tries the Settings, Identification and STR files.
        /// </summary>
        public void GetFolderNames(int pid)
        {
            patientId = pid;
            try
            {
                Console.WriteLine("Desktop Path: " + desktopPath);

                string filePath = Path.Combine(desktopPath, "SD Card", "SD Card", "Datalog");

                List<string> newymfolderlist = new List<string>();
                List<string> newfilelist = new List<string>();

                try
                {
                    // EnumerateDirectories returns full paths; only the last segment is kept, e.g.
                    // ".../Datalog/M1" becomes "M1".
                    List<string> ymFolders = new List<string>(Directory.EnumerateDirectories(filePath));
                    foreach (string folderName in ymFolders)
                    {
                        string ymfolderName = Path.GetFileName(folderName);
                        newymfolderlist.Add(ymfolderName);
                    }


                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: " + ex.Message);
                }


                // The two breaks below limit this loop to the first month folder, and within it to
                // the first day folder that lists without an error, so newfilelist holds the file
                // names of that one day folder.
                foreach (string ymfolder in newymfolderlist)
                {
                    filePath = Path.Combine(filePath, ymfolder);

                    List<string> dayfolderlist = new List<string>();
                    try
                    {
                        List<string> dayFolders = new List<string>(Directory.EnumerateDirectories(filePath));
                        foreach (string folderName in dayFolders)
                        {
                            string dayfolderName = Path.GetFileName(folderName);
                            dayfolderlist.Add(dayfolderName);
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("An error occurred: " + ex.Message);
                    }


                    foreach (string dayfolder in dayfolderlist)
                    {
                        filePath = Path.Combine(filePath, dayfolder);
                        try
                        {
                            List<string> files = new List<string>(Directory.EnumerateFiles(filePath));
                            foreach (string fileName in files)
                            {
                                string filename = Path.GetFileName(fileName);
                                // Only bare names are collected; traversefolder treats them as the
                                // list of files to look for in every day folder.
                                newfilelist.Add(filename);
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("An error occurred: " + ex.Message);
                        }
                    }
                    break;

                }

                // traversefolder runs synchronously up to its only await, the message box at its
                // end, so all database writes are done before this call returns.
                traversefolder(newymfolderlist, newfilelist);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Callers cannot await this method. Every exception is caught here and only printed; a
        /// day or month folder that failed turns the success box into an error box.
        /// </summary>
        public async void traversefolder(List<string> newymfolderlist, List<string> newfilelist)
        {
            // Set by either inner catch and used only to choose the wording and title of the final
            // message box.
            bool importFailed = false;
            try
            {
                string filePath = Path.Combine(desktopPath, "SD Card", "SD Card", "Datalog");

                //YM Folder
                foreach (string newymfolder in newymfolderlist)
                {
                    // Rebuilds the full month path from the bare name, joined with "/" rather than
                    // Path.Combine; the day folders listed from it come back as full paths.
                    string ympath = filePath + "/" + newymfolder;

                    try
                    {
                        //DayFolder
                        List<string> newdayfolderlist = new List<string>(Directory.EnumerateDirectories(ympath));

                        // One reader instance serves every CSV file in this month folder.
                        NewCSVsRead mycsvsRead = new NewCSVsRead();

                        foreach (string newdayfolderName in newdayfolderlist)
                        {
                            // A failure in one day folder skips only the rest of that folder: the
                            // next day folder is still read, and the run does not report success.
                            try
                            {
                                if (newdayfolderName != null)
                                {
                                    // Step 1 for each day folder: record a new ImportDetails row
                                    // stamped with the current time, patient and folder path; the
                                    // database assigns its ImportId.
                                    DateTime dt = DateTime.Now;
                                    CurrentDate = dt.ToString();

                                    using (var context = new DataContext())
                                    {
                                        if (CurrentDate != null)
                                        {
                                            context.ImportDetails.Add(new ImportDetails { CurrentDate = CurrentDate, PatientId = patientId, Folderpath = newdayfolderName});
                                            context.SaveChanges();
                                        }
                                    }

                                    // A second context re-reads the table so the id just assigned
                                    // can be found; the newest ImportId for this patient is taken,
                                    // e.g. rows with ids 3, 7 and 9 for the patient give
                                    // latestImportId 9.
                                    using(var context = new DataContext())
                                    {
                                        List<ImportDetails> dbimport = context.ImportDetails.ToList();

                                        if (dbimport != null)
                                        {
                                            // Every pass picks the same row, so the result is the
                                            // highest ImportId for patientId; when no row matches,
                                            // latestImportId keeps its earlier value.
                                            foreach (var imp in dbimport)
                                            {
                                                if (imp.PatientId == patientId)
                                                {
                                                    var impDetails = context.ImportDetails.Where(r => r.PatientId == patientId).OrderByDescending(r => r.ImportId).FirstOrDefault();
                                                
                                                    if (impDetails != null)
                                                    {
                                                        latestImportId = impDetails.ImportId;
                                                        Console.WriteLine(latestImportId);
                                                    }
                                                    
                                                }
                                            }
                                        }
                                    }
                                }

                                //DataFile
                                foreach (string newfilename in newfilelist)
                                {
                                    // Names are compared exactly and case-sensitively, and any
                                    // other name in the list is skipped. Each branch reads the
                                    // file from this day folder and saves every row with its own
                                    // context and SaveChanges, so rows saved before a failure stay
                                    // in the database.
                                    if (newfilename == "COMP.csv")
                                    {
                                        string newfilePath = newdayfolderName + "/" + newfilename;
                                        // The read rows are copied field by field into new
                                        // entities, so the key is left for the database to
                                        // generate and ImportId comes from latestImportId rather
                                        // than from the file.
                                        List<Compliance> mycomplianceDataList = mycsvsRead.ReadCompCsvFile(newfilePath);
                                        Console.WriteLine(mycomplianceDataList.Count);
                                        foreach (var compliance in mycomplianceDataList)
                                        {
                                            using (var context = new DataContext())
                                            {
                                                context.Compliance.Add(new Compliance { ImportId = latestImportId, SessionId = compliance.SessionId, StartTime = compliance.StartTime, EndTime = compliance.EndTime, ComplianceStatus = compliance.ComplianceStatus });
                                                context.SaveChanges();
                                            }
                                        }
                                    }
                                    else if (newfilename == "LEAK.csv")
                                    {
                                        string newfilePath = newdayfolderName + "/" + newfilename;
                                        List<Leak> myleakDataList = mycsvsRead.ReadLeakCsvFile(newfilePath);
                                        Console.WriteLine(myleakDataList.Count);
                                        foreach (var leak in myleakDataList)
                                        {
                                            using (var context = new DataContext())
                                            {
                                                context.Leak.Add(new Leak { ImportId = latestImportId, SessionId = leak.SessionId, StartTime = leak.StartTime, EndTime = leak.EndTime, LeakSize = leak.LeakSize, LeakDuration = leak.LeakDuration, MaskType = leak.MaskType, MaskFit = leak.MaskFit });
                                                context.SaveChanges();
                                            }
                                        }
                                    }
                                    else if (newfilename == "PRES.csv")
                                    {
                                        string newfilePath = newdayfolderName + "/" + newfilename;
                                        List<Pressure> mypressureDataList = mycsvsRead.ReadPresCsvFile(newfilePath);
                                        Console.WriteLine(mypressureDataList.Count);
                                        foreach (var pressure in mypressureDataList)
                                        {
                                            using (var context = new DataContext())
                                            {
                                                context.Pressure.Add(new Pressure { ImportId = latestImportId, SessionId = pressure.SessionId, StartTime = pressure.StartTime, EndTime = pressure.EndTime, MinPressure = pressure.MinPressure, MaxPressure = pressure.MaxPressure, AvgPressure = pressure.AvgPressure, PressureVariablity = pressure.PressureVariablity, WaveformData = pressure.WaveformData });
                                                context.SaveChanges();
                                            }
                                        }

                                    }
                                    else if (newfilename == "USG.csv")
                                    {
                                        string newfilePath = newdayfolderName + "/" + newfilename;
                                        List<Usage> myusageDataList = mycsvsRead.ReadUsgCsvFile(newfilePath);
                                        Console.WriteLine(myusageDataList.Count);
                                        foreach (var usage in myusageDataList)
                                        {
                                            using (var context = new DataContext())
                                            {
                                                // CurrentDate here comes from the USG file itself,
                                                // unlike the Settings, Identification and Review
                                                // rows, which take the importer's CurrentDate field.
                                                context.Usage.Add(new Usage { ImportId = latestImportId, SessionId = usage.SessionId, StartTime = usage.StartTime, EndTime = usage.EndTime, SessionDuration = usage.SessionDuration, TotalTime = usage.TotalTime, MaskType = usage.MaskType, Humidification = usage.Humidification, MaskFit = usage.MaskFit, AvgMaskPressure = usage.AvgMaskPressure, TotalApneaEvents = usage.TotalApneaEvents, AHI = usage.AHI, ComplianceStatus = usage.ComplianceStatus, CurrentDate = usage.CurrentDate });
                                                context.SaveChanges();
                                            }
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                                importFailed = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A month folder that cannot be listed is skipped; the loop goes on with
                        // the next month, and the run does not report success.
                        Console.WriteLine(ex.Message);
                        importFailed = true;
                    }
                }

                // Step 2, after all day folders: the settings file is read once per run and tagged
                // with latestImportId, which at this point is the id of the last day folder
                // imported.
                string setfilePath = Path.Combine(desktopPath, "SD Card", "SD Card", "Settings");
                string filename = "Settings.csv";
                setfilePath = setfilePath + "/" + filename;
                NewCSVsRead settingcsvsRead = new NewCSVsRead();
                // An exception from this read or from the two reads below is not caught per file;
                // it goes to the outer catch, which skips the remaining files and the message box.
                List<Settings> mysettingsDataList = settingcsvsRead.ReadSettingsCsvFile(setfilePath);
                Console.WriteLine(mysettingsDataList.Count);
                foreach (var setting in mysettingsDataList)
                {
                    using (var context = new DataContext())
                    {
                        context.Settings.Add(new Settings { ImportId = latestImportId, Mode = setting.Mode, MinPressure = setting.MinPressure, MaxPressure = setting.MaxPressure, Pressure = setting.Pressure, MaxRamp = setting.MaxRamp, StartPressure = setting.StartPressure, RampTime = setting.RampTime, SmartStart = setting.SmartStart, TubeDiameter = setting.TubeDiameter, EPR = setting.EPR, Humidity = setting.Humidity, Preheat = setting.Preheat, EZStart = setting.EZStart, MaskType = setting.MaskType, CurrentDate = CurrentDate, PatientId = patientId });
                        context.SaveChanges();
                    }
                }

                // Identification.csv sits one level higher than the other files, directly under
                // the desktop "SD Card" folder.
                string identfilePath = Path.Combine(desktopPath, "SD Card");
                string identfilename = "Identification.csv";
                identfilePath = identfilePath + "/" + identfilename;
                NewCSVsRead identcsvsRead = new NewCSVsRead();
                List<Identification> myidentDataList = identcsvsRead.ReadIdentCsvFile(identfilePath);
                Console.WriteLine(myidentDataList.Count);
                foreach (var ident in myidentDataList)
                {
                    using (var context = new DataContext())
                    {
                        context.Identification.Add(new Identification { ImportId = latestImportId, MachineSN = ident.MachineSN, MachineName = ident.MachineName, CurrentDate = CurrentDate, PatientId = patientId });
                        context.SaveChanges();
                    }
                }

                // STR.csv rows are saved as Review entities, each stamped with the run's
                // CurrentDate and patientId.
                string strfilePath = Path.Combine(desktopPath, "SD Card", "SD Card");
                string strfilename = "STR.csv";
                strfilePath = strfilePath + "/" + strfilename;
                NewCSVsRead strcsvsRead = new NewCSVsRead();
                List<Review> mystrDataList = strcsvsRead.ReadStrCsvFile(strfilePath);
                Console.WriteLine(mystrDataList.Count);
                foreach (var data in mystrDataList)
                {
                    using (var context = new DataContext())
                    {
                        context.Review.Add(new Review { ImportId = latestImportId, TimeStamp = data.TimeStamp, Pressure = data.Pressure, Flow = data.Flow, LeakRate = data.LeakRate, AHI = data.AHI, AI = data.AI, HI = data.HI, OAI = data.OAI, CAI = data.CAI, RERA = data.RERA, SNI = data.SNI, ODI = data.ODI, RespRate = data.RespRate, PulseRate = data.PulseRate, HoursUsed = data.HoursUsed, MinUsed = data.MinUsed, AverageUsed = data.AverageUsed, CurrentDate = CurrentDate, PatientId = patientId });
                        context.SaveChanges();
                    }
                }

                // The message box is given a new blank window as its owner, shown before the call
                // and closed after it.
                Window mainWindow = new Window();
                mainWindow.IsVisible = true;
                // Failures in the Settings, Identification or STR step never reach this line, so
                // they give no box at all, only console output.
                await MessageBox.Show(mainWindow, importFailed ? "Some day folders could not be imported" : "Data Imported Successfully", importFailed ? "Error" : "Information", MessageBox.MessageBoxButtons.Ok);
                mainWindow.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
