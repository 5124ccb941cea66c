/*
 * Imports four kinds of comma-separated files into database tables, one reader method per kind.
 * Each reader opens the file as UTF-8, treats every line as data, maps columns by position onto a
 * nested record type through a CsvHelper class map, and saves each line through its own
 * DataContext. Every stored row gets the caller's import id. The BRP, EVE and PLD readers also
 * stamp the caller's date, while the STR reader takes its date from the first column.
 * stringprocess turns underscore-joined date and time text into a DateTime, which the PLD and STR
 * readers use to rewrite their time columns before saving. Errors are printed to the console and
 * never reach the caller.
 */
using CsvHelper.Configuration;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Text;


namespace CALRORIX
{
    /// <summary>
    /// The four readers share no state: each call builds its own reader, configuration and
    /// contexts, so one instance can serve any number of imports.
    /// </summary>
    public class SDCSVsRead
    {
        /// <summary>
        /// Reads a three-column file into BRPTable. Columns 0 and 1 are kept as text, and column 2
        /// must parse as an integer. Every saved row also carries strdate formatted as dd-MM-yyyy
        /// hh:mm:ss tt and latestimportid. It returns nothing, so a caller cannot tell from the
        /// call whether any row was stored.
        /// </summary>
        public void ReadBRPCsvFile(string passedpath, string filefullname, DateTime strdate, int latestimportid)
        { // Path to the CSV file
            // Path.Combine returns filefullname unchanged when it is an absolute path, and
            // passedpath is then ignored.
            string filePath = Path.Combine(passedpath, filefullname);
            Console.WriteLine(filePath);
            // This outer try covers opening the file: a missing file or folder makes the
            // StreamReader constructor throw, which lands in the outer catch and ends the method
            // without touching the database.
            try
            {
                // Read the CSV file
                using (var reader = new StreamReader(filePath, Encoding.UTF8)) // Specify the correct encoding
                {


                    //Create the CSV configuration with the specified delimiter
                    var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",", // Specify the delimiter used in the CSV file
                        HasHeaderRecord = false // The CSV file has no header row
                    };

                    //Create the CsvReader object with the CSV configuration
                    using (var csv = new CsvHelper.CsvReader(reader, config))
                    {


                        // The inner try wraps the row loop, so a bad row stops the rest of the
                        // file while the reader and parser are still disposed by their using
                        // blocks.
                        try
                        {
                            // Skip the BOM if present
                            if (reader.Peek() == 65279) // Byte Order Mark (BOM) indicating Unicode encoding
                            {
                                reader.BaseStream.Seek(3, SeekOrigin.Begin); // Skip the first 3 bytes (BOM)
                            }
                            // Register the class map
                            csv.Context.RegisterClassMap<BRPMap>();

                            // Read returns false after the last line, so an empty file stores
                            // nothing. Each row is saved by its own DataContext and SaveChanges,
                            // so if the fifth row fails, the first four stay in the table and
                            // later rows are never read.
                            while (csv.Read())
                            {
                                // GetRecord fills only the three mapped properties, and BRPId,
                                // DateTimeMarked and ImportId stay at their defaults here. A row
                                // with fewer than three fields, or a third field that is not a
                                // whole number such as 2.5, throws and ends the loop.
                                var record = csv.GetRecord<BRP>();
                                Console.WriteLine($"{record.FlowRate}, {record.HighResMaskp.Trim()}, {record.RespEvent}");
                                Console.WriteLine(record.ToString());
                                if (record != null)
                                {
                                    // The format dd-MM-yyyy hh:mm:ss tt uses a 12-hour clock, so
                                    // 14:05:09 is stored as 02:05:09 PM, with the invariant AM/PM
                                    // designator whatever the current culture.
                                    using (var context = new DataContext())
                                    {

                                        // Create a new record
                                        context.BRPTable.Add(new BRP
                                        {
                                            FlowRate = record.FlowRate,
                                            HighResMaskp = record.HighResMaskp,
                                            RespEvent = record.RespEvent,
                                            DateTimeMarked = strdate.ToString("dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),
                                            ImportId = latestimportid,
                                        });
                                        // Save the changes
                                        context.SaveChanges();


                                    }

                                }

                            }
                        }//end of try
                        catch (Exception ex)
                        {
                            // Exceptions from parsing or saving end up here; the full exception
                            // text is printed and the method returns normally.
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
            }//end first try

            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }
        /// <summary>
        /// Reads a four-column file into EVETable with the same flow as ReadBRPCsvFile. All four
        /// columns are parsed as floats under the invariant culture, so a decimal point is
        /// expected, as in 0.5; a comma inside a value would instead split it into two fields.
        /// </summary>
        public void ReadEVECsvFile(string passedpath, string filefullname, DateTime strdate, int latestimportid)
        { // Path to the CSV file
            string filePath = Path.Combine(passedpath, filefullname);
            Console.WriteLine(filePath);
            try
            {
                // Read the CSV file
                using (var reader = new StreamReader(filePath, Encoding.UTF8)) // Specify the correct encoding
                {


                    // Create the CSV configuration with the specified delimiter
                    var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",", // Specify the delimiter used in the CSV file
                        HasHeaderRecord = false // The CSV file has no header row
                    };

                    //Create the CsvReader object with the CSV configuration
                    using (var csv = new CsvHelper.CsvReader(reader, config))
                    {


                        try
                        {
                            // Skip the BOM if present
                            if (reader.Peek() == 65279) // Byte Order Mark (BOM) indicating Unicode encoding
                            {
                                reader.BaseStream.Seek(3, SeekOrigin.Begin); // Skip the first 3 bytes (BOM)
                            }
                            // Register the class map
                            csv.Context.RegisterClassMap<EVEMap>();

                            while (csv.Read())
                            {
                                // A row with fewer than four fields, or a field that is not a
                                // number, throws here and stops the import of the remaining rows.
                                var record = csv.GetRecord<EVE>();
                                Console.WriteLine($"{record.HypoApnea}, {record.Apnea}, {record.OA}, {record.CA}");
                                Console.WriteLine(record.ToString());
                                if (record != null)
                                {
                                    // A new DataContext per row means each insert is committed
                                    // before the next row is read.
                                    using (var context = new DataContext())
                                    {
                                        // Create a new record
                                        context.EVETable.Add(new EVE
                                        {
                                            HypoApnea = record.HypoApnea,
                                            Apnea = record.Apnea,
                                            OA = record.OA,
                                            CA = record.CA,
                                            DateTimeMarked = strdate.ToString("dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),
                                            ImportId = latestimportid,
                                        });
                                        // Save the changes
                                        context.SaveChanges();
                                    }

                                }

                            }
                        }//end of try
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
            }//end first try

            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }
        /// <summary>
        /// Reads a thirteen-column file into PLDTable. Unlike the BRP and EVE readers, it rewrites
        /// the start and end time columns through stringprocess before saving, so both are stored
        /// in the same dd-MM-yyyy hh:mm:ss tt form as DateTimeMarked.
        /// </summary>
        public void ReadPLDCsvFile(string passedpath, string filefullname, DateTime strdate, int latestimportid)
        { // Path to the CSV file
            string filePath = Path.Combine(passedpath, filefullname);
            Console.WriteLine(filePath);
            try
            {
                // Read the CSV file
                using (var reader = new StreamReader(filePath, Encoding.UTF8)) // Specify the correct encoding
                {



                    // Create the CSV configuration with the specified delimiter
                    var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",", // Specify the delimiter used in the CSV file
                        HasHeaderRecord = false // The CSV file has no header row
                    };

                    //Create the CsvReader object with the CSV configuration
                    using (var csv = new CsvHelper.CsvReader(reader, config))
                    {


                        try
                        {
                            // Skip the BOM if present
                            if (reader.Peek() == 65279) // Byte Order Mark (BOM) indicating Unicode encoding
                            {
                                reader.BaseStream.Seek(3, SeekOrigin.Begin); // Skip the first 3 bytes (BOM)
                            }
                            // Register the class map
                            csv.Context.RegisterClassMap<PLDMap>();

                            while (csv.Read())
                            {
                                // StartTime and EndTime arrive as raw text from columns 10 and 11.
                                // The numeric columns are parsed here, and RespRate must be a
                                // whole number.
                                var record = csv.GetRecord<PLD>();
                                Console.WriteLine($"{record.SNI}, {record.TherapyPress}, {record.InspPress}, {record.RespRate}," +
                                    $"{record.TidalVol}, {record.LeakRate}, {record.FlowLimI}," +
                                    $"{record.LowResMaskP}, {record.ExpiPress}," +
                                    $"{record.InspExpiRatio}, {record.StartTime}, {record.EndTime}" +
                                    $",{record.SleepDuration}");
                                //handle string date time problem here.

                                DateTime starttime = stringprocess(record.StartTime);
                                // stringprocess throws on text it cannot read, which ends this
                                // file's loop. Text without an underscore does not throw but
                                // yields the current time.
                                Console.WriteLine(starttime.ToString());

                                // Overwriting the record's own StartTime lets the entity built
                                // below copy the rewritten text; a merged time of 23:30:00 is
                                // written as 11:30:00 PM after the day-first date.
                                record.StartTime = starttime.ToString("dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

                                DateTime endtime = stringprocess(record.EndTime);
                                Console.WriteLine(endtime.ToString());

                                // EndTime goes through the same parse and rewrite, so a row whose
                                // start parses but whose end does not is not saved.
                                record.EndTime = endtime.ToString("dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

                                Console.WriteLine(record);


                                if (record != null)
                                {
                                    // Start and end times come from the rewritten record, while
                                    // DateTimeMarked comes from strdate, not from the file.
                                    using (var context = new DataContext())
                                    {

                                        // Create a new record
                                        context.PLDTable.Add(new PLD
                                        {
                                            SNI = record.SNI,
                                            TherapyPress = record.TherapyPress,
                                            InspPress = record.InspPress,
                                            RespRate = record.RespRate,
                                            TidalVol = record.TidalVol,
                                            LeakRate = record.LeakRate,
                                            FlowLimI = record.FlowLimI,
                                            LowResMaskP = record.LowResMaskP,
                                            ExpiPress = record.ExpiPress,
                                            InspExpiRatio = record.InspExpiRatio,
                                            StartTime = record.StartTime,
                                            EndTime = record.EndTime,
                                            SleepDuration = record.SleepDuration,
                                            DateTimeMarked = strdate.ToString("dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),
                                            ImportId = latestimportid,
                                        });
                                        // Save the changes
                                        context.SaveChanges();

                                    }

                                }
                            }//end while
                        }//end of try
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
            }//end first try

            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }
        /// <summary>
        /// Reads a nineteen-column file into STRDaySumTable. It takes no date parameter:
        /// DateTimeMarked is read from column 0 and rewritten through stringprocess, so each row
        /// carries its own date rather than one per import.
        /// </summary>
        public void ReadSTRCsvFile(string passedpath, string filefullname, int latestimportid)
        { // Path to the CSV file
            string filePath = Path.Combine(passedpath, filefullname);
            Console.WriteLine(filePath);

            try
            {
                // Read the CSV file
                using (var reader = new StreamReader(filePath, Encoding.UTF8)) // Specify the correct encoding
                {

                    // Create the CSV configuration with the specified delimiter
                    var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",", // Specify the delimiter used in the CSV file
                        HasHeaderRecord = false // The CSV file has no header row
                    };

                    //Create the CsvReader object with the CSV configuration
                    using (var csv = new CsvHelper.CsvReader(reader, config))
                    {


                        try
                        {
                            // Skip the BOM if present
                            if (reader.Peek() == 65279) // Byte Order Mark (BOM) indicating Unicode encoding
                            {
                                reader.BaseStream.Seek(3, SeekOrigin.Begin); // Skip the first 3 bytes (BOM)
                            }

                            // Register the class map
                            csv.Context.RegisterClassMap<STRMap>();

                            while (csv.Read())
                            {
                                // The map reads columns 0 to 18, with RespRate taken from the last
                                // one, so a row needs at least nineteen fields. PulseRate and
                                // RespRate must be whole numbers.
                                var record = csv.GetRecord<STR>();
                                Console.WriteLine($"{record.DateTimeMarked}, {record.Pressure}, {record.Flow}, {record.LeakRate}," +
                                    $"{record.AHI}, {record.AI}, {record.HI}," +
                                    $"{record.OAI}, {record.CAI}," +
                                    $"{record.RERA}, {record.SNI}, {record.ODI}," +
                                    $"{record.SPO}, {record.Humidity}," +
                                    $"{record.PulseRate}, {record.TotalDuration}," +
                                    $"{record.SleepDuration}, {record.AvgUsed}");

                                Console.WriteLine(record.ToString());

                                // If column 0 has no underscore, stringprocess prints a message
                                // and returns the current local time, which is then stored as the
                                // row's date.
                                DateTime recordtime = stringprocess(record.DateTimeMarked);
                                Console.WriteLine(recordtime.ToString());

                                // The raw column text is replaced before the copy below, so the
                                // table never holds the underscore-joined form.
                                record.DateTimeMarked = recordtime.ToString("dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

                                Console.WriteLine(record);


                                if (record != null)
                                {
                                    // Unlike the other readers, DateTimeMarked here comes from the
                                    // file and not from the caller.
                                    using (var context = new DataContext())
                                    {
                                        // Create a new record
                                        context.STRDaySumTable.Add(new STR
                                        {
                                            DateTimeMarked = record.DateTimeMarked,
                                            Pressure = record.Pressure,
                                            Flow = record.Flow,
                                            LeakRate = record.LeakRate,
                                            AHI = record.AHI,
                                            AI = record.AI,
                                            HI = record.HI,
                                            OAI = record.OAI,
                                            CAI = record.CAI,
                                            RERA = record.RERA,
                                            SNI = record.SNI,
                                            ODI = record.ODI,
                                            SPO = record.SPO,
                                            Humidity = record.Humidity,
                                            PulseRate = record.PulseRate,
                                            TotalDuration = record.TotalDuration,
                                            SleepDuration = record.SleepDuration,
                                            AvgUsed = record.AvgUsed,
                                            ImportId = latestimportid,
                                            RespRate = record.RespRate,
                                        });
                                        // Save the changes
                                        context.SaveChanges();

                                    }

                                }
                            }//end while
                        }//end of try
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }//close first using

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }


        }

        #region Using Handle DateTime Data
        //use when date and time are in the same fields//////////////////////////////////////////////////////////////////////////////////////////////
        public DateTime stringprocess(string datetimedata)
        {
            // Split keeps empty entries, so "_1230" gives an empty first part and still passes the
            // length check. A null argument throws NullReferenceException before any check.
            string[] parts = datetimedata.Split('_', StringSplitOptions.None);

            // Initialize merged variable
            DateTime mergedDateTime = DateTime.Now;

            // Check if datetimedata contains underscore character and has enough elements
            if (parts.Length >= 2)
            {
                // Get the first and second elements
                string firstPart = parts[0];
                // Only the first two parts are used; anything after a second underscore is
                // ignored.
                string secondPart = parts[1];

                // Merge the date part and the time part into DateTime format
                NewImportcsvs importer = new();
                // The date text is parsed in the dd-MM-yyyy form dateprocess writes; text it
                // cannot read throws to the caller, which ends that file's row loop.
                DateTime parsedDate = DateTime.ParseExact(importer.dateprocess(firstPart), "dd-MM-yyyy", CultureInfo.InvariantCulture);
                // DateTime.Parse follows the current culture, unlike the exact date parse above.
                // Only the hour, minute and second of its result are used, so whatever date it
                // carries is dropped.
                DateTime parsedTime = DateTime.Parse(importer.timeprocess(secondPart));

                // Fractional seconds are dropped and Kind is Unspecified. For example, a parsed
                // date of day 7, month 1 and a parsed time of 14:05:09.500 merge into day 7, month
                // 1 at 14:05:09.
                mergedDateTime = new DateTime(parsedDate.Year, parsedDate.Month, parsedDate.Day, parsedTime.Hour, parsedTime.Minute, parsedTime.Second);

                Console.WriteLine("Merged DateTime: " + mergedDateTime.ToString());
            }
            else
            {
                // No exception is raised here. The method falls through and returns the
                // DateTime.Now value set at the start, so a caller cannot tell this case from a
                // real result.
                Console.WriteLine("Invalid datetime format");
            }

            return mergedDateTime;

        }
        #endregion

        #region Configuration Section For Splb
        /// <summary>
        /// Serves both as the CsvHelper record for a BRP file and as the entity added to BRPTable,
        /// so the same shape carries parsed values in and stored values out.
        /// </summary>
        public class BRP
        {
            /// <summary>
            /// [Key] marks BRPId as the primary key. No map or reader sets it, so it stays 0 on the
            /// entity handed to Add.
            /// </summary>
            [Key]
            public int BRPId { get; set; }
            public string FlowRate { get; set; }
            public string HighResMaskp { get; set; }
            /// <summary>
            /// Stored as an int, so the third CSV column must hold a whole number.
            /// </summary>
            public int RespEvent { get; set; }
            /// <summary>
            /// Not mapped from the file; the reader fills it from strdate as text, not as a
            /// DateTime.
            /// </summary>
            public string DateTimeMarked { get; set; }
            public int ImportId { get; set; }

        }
        /// <summary>
        /// Maps by position because the configuration has no header record. Columns 0, 1 and 2 go
        /// to FlowRate, HighResMaskp and RespEvent, and further columns are ignored.
        /// </summary>
        public class BRPMap : ClassMap<BRP>
        { public BRPMap()
            {
                Map(m => m.FlowRate).Index(0);
                Map(m => m.HighResMaskp).Index(1);
                Map(m => m.RespEvent).Index(2);
            }
        }
        /// <summary>
        /// Record and entity for EVE files; the four event values are floats read from columns 0 to
        /// 3.
        /// </summary>
        public class EVE
        {
            [Key]//for primary identifying, no need to write in the csv
            public int EVEId { get; set; }
            public float HypoApnea { get; set; }
            public float Apnea { get; set; }
            public float OA { get; set; }
            public float CA { get; set; }
            public string DateTimeMarked { get; set; }
            public int ImportId { get; set; }
        }
        /// <summary>
        /// Any column beyond index 3 is ignored. EVEId, DateTimeMarked and ImportId are left for
        /// the reader to set or leave at their defaults.
        /// </summary>
        public class EVEMap : ClassMap<EVE>
        {
            public EVEMap()
            {
                Map(m => m.HypoApnea).Index(0);
                Map(m => m.Apnea).Index(1);
                Map(m => m.OA).Index(2);
                Map(m => m.CA).Index(3);
            }
        }
        /// <summary>
        /// Record and entity for PLD files. StartTime and EndTime are text so the reader can
        /// replace the raw file form with its formatted form before saving.
        /// </summary>
        public class PLD
        {
            [Key]
            public int PLDId { get; set; }

            public float SNI { get; set; }
            public float TherapyPress { get; set; }
            public float InspPress { get; set; }
            public int RespRate { get; set; }
            public float TidalVol { get; set; }
            public float LeakRate { get; set; }
            public float FlowLimI { get; set; }
            /// <summary>
            /// LowResMaskP is the only value here kept as text, so its column is stored exactly as
            /// read.
            /// </summary>
            public string LowResMaskP { get; set; }
            public float ExpiPress { get; set; }
            public float InspExpiRatio { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public float SleepDuration { get; set; }
            public string DateTimeMarked { get; set; }
            public int ImportId { get; set; }

        }
        public class PLDMap : ClassMap<PLD>
        {
            public PLDMap()
            {
                Map(m => m.SNI).Index(0);
                Map(m => m.TherapyPress).Index(1);
                Map(m => m.InspPress).Index(2);
                Map(m => m.RespRate).Index(3);
                Map(m => m.TidalVol).Index(4);
                Map(m => m.LeakRate).Index(5);
                Map(m => m.FlowLimI).Index(6);
                Map(m => m.LowResMaskP).Index(7);
                Map(m => m.ExpiPress).Index(8);
                Map(m => m.InspExpiRatio).Index(9);
                // Columns 10 and 11 are taken as raw strings; ReadPLDCsvFile converts them through
                // stringprocess after GetRecord.
                Map(m => m.StartTime).Index(10);
                Map(m => m.EndTime).Index(11);
                Map(m => m.SleepDuration).Index(12);

            }
        }
        /// <summary>
        /// Record and entity for STR files. Here DateTimeMarked is the first CSV column rather than
        /// a value supplied by the caller.
        /// </summary>
        public class STR
        {
            [Key]
            public int STRId { get; set; }
            public string DateTimeMarked { get; set; }
            public float Pressure { get; set; }
            public float Flow { get; set; }
            public float LeakRate { get; set; }
            public float AHI { get; set; }
            public float AI { get; set; }
            public float HI { get; set; }
            public float OAI { get; set; }
            public float CAI { get; set; }
            public float RERA { get; set; }
            public float SNI { get; set; }
            public float ODI { get; set; }
            public float SPO { get; set; }
            public float Humidity { get; set; }
            /// <summary>
            /// PulseRate is an int while most other values are floats, so its column must hold a
            /// whole number.
            /// </summary>
            public int PulseRate { get; set; }
            public float TotalDuration { get; set; }
            public float SleepDuration { get; set; }
            public float AvgUsed { get; set; }
            public int ImportId { get; set; }

            public int RespRate { get; set; }


        }
        /// <summary>
        /// Index 0 is the underscore-joined date and time text that stringprocess later rewrites.
        /// </summary>
        public class STRMap : ClassMap<STR>
        {
            public STRMap()
            {
                Map(m => m.DateTimeMarked).Index(0);
                Map(m => m.Pressure).Index(1);
                Map(m => m.Flow).Index(2);
                Map(m => m.LeakRate).Index(3);
                Map(m => m.AHI).Index(4);
                Map(m => m.AI).Index(5);
                Map(m => m.HI).Index(6);
                Map(m => m.OAI).Index(7);
                Map(m => m.CAI).Index(8);
                Map(m => m.RERA).Index(9);
                Map(m => m.SNI).Index(10);
                Map(m => m.ODI).Index(11);
                Map(m => m.SPO).Index(12);
                Map(m => m.Humidity).Index(13);
                Map(m => m.PulseRate).Index(14);
                Map(m => m.TotalDuration).Index(15);
                Map(m => m.SleepDuration).Index(16);
                Map(m => m.AvgUsed).Index(17);
                // RespRate at index 18 makes nineteen the smallest field count a row can have
                // without GetRecord throwing.
                Map(m => m.RespRate).Index(18);

            }
        }
        #endregion
    }
}
