using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;

namespace CALRORIX
{
    /// <summary>
    /// Reads CSV files and maps records to C# lists.
    /// </summary>
    public class NewCSVsRead
    {
        // ComplianceReports Read from CSV
        public List<Compliance> ReadCompCsvFile(string filePath)
        {
            // Both readers are disposed when the block exits, including when an exception escapes.
            // The returned list therefore has to be fully built before the return. StreamReader
            // throws straight away if the path does not exist. InvariantCulture makes numbers
            // parse with a dot as the decimal separator on every machine, so "12.5" reads as 12.5
            // and "12,5" does not convert.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // The map has to be registered before GetRecords so that ComplianceRecordMap
                // decides which header maps to which property. A header the map expects but the
                // file lacks fails header validation, unless the map itself marks that member as
                // optional or defaulted.
                csv.Context.RegisterClassMap<ComplianceRecordMap>();

                // Read and convert the CSV records all at once
                var records = csv.GetRecords<Compliance>().ToList();

                // Register the new class map for parsing
                csv.Context.RegisterClassMap<ComplianceRecordMap>();

                // Loop through the records and parse them
                while (csv.Read())
                {
                    // Create a Compliance object for the current row
                    Compliance compliance = new Compliance();

                    // Check if the CSV has the "SessionId" column and parse it
                    if (csv.TryGetField("SessionId", out int sessionId))
                    {
                        // TryGetField returns false both when the column is absent and when the
                        // cell text is not a valid int. So "abc" ends up as 1001 just as a missing
                        // column does.
                        compliance.SessionId = sessionId;
                    }
                    else
                    {
                        // If not, set SessionId to a default value
                        compliance.SessionId = 1001;
                    }

                    // Check if the CSV has the "StartTime" column and parse it
                    if (csv.TryGetField("StartTime", out string startTime))
                    {
                        // A string field converts whenever the column exists, so an empty cell
                        // gives an empty string here. The single space is used only when the
                        // column itself is missing.
                        compliance.StartTime = startTime;
                    }
                    else
                    {
                        // If not, set StartTime to a default value
                        compliance.StartTime = " ";
                    }

                    // Check if the CSV has the "EndTime" column and parse it
                    if (csv.TryGetField("EndTime", out string endTime))
                    {
                        compliance.EndTime = endTime;
                    }
                    else
                    {
                        // If not, set EndTime to a default value
                        compliance.EndTime = " ";
                    }

                    // Check if the CSV has the "ComplianceStatus" column and parse it
                    if (csv.TryGetField("ComplianceStatus", out string complianceStatus))
                    {
                        // As with the other text columns, any present value is taken verbatim,
                        // including surrounding spaces or mixed case, so comparisons against this
                        // status should allow for that.
                        compliance.ComplianceStatus = complianceStatus;
                    }
                    else
                    {
                        // If not, set ComplianceStatus to a default value
                        compliance.ComplianceStatus = "Gooood";
                    }

                    // Output the parsed values for testing
                    Console.WriteLine($"SessionId: {compliance.SessionId}, StartTime: {compliance.StartTime}," +
                        $"EndTime: {compliance.EndTime},ComplianceStatus: {compliance.ComplianceStatus} ");

                }
                // ToList above has already pulled every row, so this list stays valid after the
                // readers are disposed. Returning the lazy GetRecords sequence instead would
                // enumerate a closed reader. A file with a header and no data rows gives an empty
                // list. A cell that fails conversion throws from ToList and nothing is returned.
                return records;
            }


        }


        // Leaks Read from CSV
        public List<Leak> ReadLeakCsvFile(string filePath)
        {
            // Same disposal and culture rules as the compliance reader. The decimal columns of
            // this file must use a dot to convert.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // LeakRecordMap must be registered before GetRecords so its header-to-property
                // mapping applies to every row read into the list.
                csv.Context.RegisterClassMap<LeakRecordMap>();

                // Read and convert the CSV records all at once
                var records = csv.GetRecords<Leak>().ToList();

                // Register the new class map for parsing
                csv.Context.RegisterClassMap<LeakRecordMap>();

                // Loop through the records and parse them
                while (csv.Read())
                {
                    // Create a Leak object for the current row
                    Leak leaks = new Leak();

                    // Check if the CSV has the "SessionId" column and parse it
                    if (csv.TryGetField("SessionId", out int sessionId))
                    {
                        leaks.SessionId = sessionId;
                    }
                    else
                    {
                        // If not, set SessionId to a default value
                        leaks.SessionId = 1001;
                    }

                    // Check if the CSV has the "StartTime" column and parse it
                    if (csv.TryGetField("StartTime", out string startTime))
                    {
                        leaks.StartTime = startTime;
                    }
                    else
                    {
                        // If not, set StartTime to a default value
                        leaks.StartTime = " ";
                    }

                    // Check if the CSV has the "EndTime" column and parse it
                    if (csv.TryGetField("EndTime", out string endTime))
                    {
                        leaks.EndTime = endTime;
                    }
                    else
                    {
                        // If not, set EndTime to a default value
                        leaks.EndTime = " ";
                    }

                    // Check if the CSV has the "LeakSize" column and parse it
                    if (csv.TryGetField("LeakSize", out float leakSize))
                    {
                        // A float parsed with InvariantCulture accepts "0.75" and exponent forms
                        // such as "7.5E-1". "0,75" fails to convert and falls back to 0.
                        leaks.LeakSize = leakSize;
                    }
                    else
                    {
                        // If not, set LeakSize to a default value
                        leaks.LeakSize = 0;
                    }

                    // Check if the CSV has the "LeakDuration" column and parse it
                    if (csv.TryGetField("LeakDuration", out int leakDuration))
                    {
                        // LeakDuration is an int, so a decimal value such as "12.5" does not
                        // convert and gives 0 rather than 12.
                        leaks.LeakDuration = leakDuration;
                    }
                    else
                    {
                        // If not, set LeakDuration to a default value
                        leaks.LeakDuration = 0;
                    }

                    // Check if the CSV has the "MaskType" column and parse it
                    if (csv.TryGetField("MaskType", out string maskType))
                    {
                        // MaskType and MaskFit are kept as raw text, and an empty cell yields an
                        // empty string rather than the single-space default.
                        leaks.MaskType = maskType;
                    }
                    else
                    {
                        // If not, set MaskType to a default value
                        leaks.MaskType = " ";
                    }

                    // Check if the CSV has the "MaskFit" column and parse it
                    if (csv.TryGetField("MaskFit", out string maskFit))
                    {
                        leaks.MaskFit = maskFit;
                    }
                    else
                    {
                        // If not, set MaskFit to a default value
                        leaks.MaskFit = " ";
                    }

                    // Output the parsed values for testing
                    Console.WriteLine($"SessionId: {leaks.SessionId}, StartTime: {leaks.StartTime}," +
                        $"EndTime: {leaks.EndTime},LeakSize: {leaks.LeakSize} ," +
                        $"LeakDuration: {leaks.LeakDuration},MaskType: {leaks.MaskType}," +
                        $"MaskFit: {leaks.MaskFit}");

                }
                // The list is complete before the using block ends. Its row order is the file
                // order, and duplicate SessionId values are kept as separate entries.
                return records;
            }


        }

        // Pressures Read from CSV
        public List<Pressure> ReadPresCsvFile(string filePath)
        {
            // Same disposal and culture rules as above. MinPressure, MaxPressure, AvgPressure and
            // PressureVariablity need dot decimals to convert.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // PressureRecordMap must be registered before GetRecords so the exact header
                // spellings it names, including PressureVariablity, match the file's columns.
                csv.Context.RegisterClassMap<PressureRecordMap>();

                // Read and convert the CSV records all at once
                var records = csv.GetRecords<Pressure>().ToList();

                // Register the new class map for parsing
                csv.Context.RegisterClassMap<PressureRecordMap>();

                // Loop through the records and parse them
                while (csv.Read())
                {
                    // Create a Pressure object for the current row
                    Pressure pressures = new Pressure();

                    // Check if the CSV has the "SessionId" column and parse it
                    if (csv.TryGetField("SessionId", out int sessionId))
                    {
                        pressures.SessionId = sessionId;
                    }
                    else
                    {
                        // If not, set SessionId to a default value
                        pressures.SessionId = 1001;
                    }

                    // Check if the CSV has the "StartTime" column and parse it
                    if (csv.TryGetField("StartTime", out string startTime))
                    {
                        pressures.StartTime = startTime;
                    }
                    else
                    {
                        // If not, set StartTime to a default value
                        pressures.StartTime = " ";
                    }

                    // Check if the CSV has the "EndTime" column and parse it
                    if (csv.TryGetField("EndTime", out string endTime))
                    {
                        pressures.EndTime = endTime;
                    }
                    else
                    {
                        // If not, set EndTime to a default value
                        pressures.EndTime = " ";
                    }

                    // Check if the CSV has the "MinPressure" column and parse it
                    if (csv.TryGetField("MinPressure", out float minPressure))
                    {
                        // When the column is missing or unparsable the value becomes 0. A 0 in the
                        // result can therefore mean either a recorded zero or no usable data.
                        pressures.MinPressure = minPressure;
                    }
                    else
                    {
                        // If not, set MinPressure to a default value
                        pressures.MinPressure = 0;
                    }

                    // Check if the CSV has the "MaxPressure" column and parse it
                    if (csv.TryGetField("MaxPressure", out float maxPressure))
                    {
                        pressures.MaxPressure = maxPressure;
                    }
                    else
                    {
                        // If not, set MaxPressure to a default value
                        pressures.MaxPressure = 0;
                    }

                    // Check if the CSV has the "AvgPressure" column and parse it
                    if (csv.TryGetField("AvgPressure", out float avgPressure))
                    {
                        pressures.AvgPressure = avgPressure;
                    }
                    else
                    {
                        // If not, set AvgPressure to a default value
                        pressures.AvgPressure = 0;
                    }

                    // Check if the CSV has the "PressureVariablity" column and parse it
                    if (csv.TryGetField("PressureVariablity", out float pressureVariablity))
                    {
                        // The header looked up here is spelled "PressureVariablity", so a file
                        // whose column is spelled any other way falls back to 0.
                        pressures.PressureVariablity = pressureVariablity;
                    }
                    else
                    {
                        // If not, set PressureVariablity to a default value
                        pressures.PressureVariablity = 0;
                    }

                    // Check if the CSV has the "WaveformData" column and parse it
                    if (csv.TryGetField("WaveformData", out string waveformData))
                    {
                        // WaveformData is read as one text cell. A value containing commas must be
                        // quoted in the file, or the row splits into extra fields.
                        pressures.WaveformData = waveformData;
                    }
                    else
                    {
                        // If not, set WaveformData to a default value
                        pressures.WaveformData = " ";
                    }

                    // Output the parsed values for testing
                    Console.WriteLine($"SessionId: {pressures.SessionId}, StartTime: {pressures.StartTime}," +
                        $"EndTime: {pressures.EndTime},MinPressure: {pressures.MinPressure} ," +
                        $"MaxPressure: {pressures.MaxPressure},AvgPressure: {pressures.AvgPressure}," +
                        $"PressureVariablity: {pressures.PressureVariablity} ," +
                        $"WaveformData: {pressures.WaveformData}");

                }
                // The returned list preserves file order. No check is made that MinPressure is at
                // most AvgPressure or that AvgPressure is at most MaxPressure.
                return records;
            }


        }

        // Usages Read from CSV
        public List<Usage> ReadUsgCsvFile(string filePath)
        {
            // Same disposal and culture rules as the other readers. The float columns
            // AvgMaskPressure and AHI need dot decimals.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // UsageRecordMap must be registered before GetRecords so its mapping applies to
                // every materialized row.
                csv.Context.RegisterClassMap<UsageRecordMap>();

                // Read and convert the CSV records all at once
                var records = csv.GetRecords<Usage>().ToList();

                // Register the new class map for parsing
                csv.Context.RegisterClassMap<UsageRecordMap>();

                // Loop through the records and parse them
                while (csv.Read())
                {
                    // Create a Usage object for the current row
                    Usage usages = new Usage();

                    // Check if the CSV has the "SessionId" column and parse it
                    if (csv.TryGetField("SessionId", out int sessionId))
                    {
                        usages.SessionId = sessionId;
                    }
                    else
                    {
                        // If not, set SessionId to a default value
                        usages.SessionId = 1001;
                    }

                    // Check if the CSV has the "StartTime" column and parse it
                    if (csv.TryGetField("StartTime", out string startTime))
                    {
                        usages.StartTime = startTime;
                    }
                    else
                    {
                        // If not, set StartTime to a default value
                        usages.StartTime = " ";
                    }

                    // Check if the CSV has the "EndTime" column and parse it
                    if (csv.TryGetField("EndTime", out string endTime))
                    {
                        usages.EndTime = endTime;
                    }
                    else
                    {
                        // If not, set EndTime to a default value
                        usages.EndTime = " ";
                    }

                    // Check if the CSV has the "SessionDuration" column and parse it
                    if (csv.TryGetField("SessionDuration", out int sessionDuration))
                    {
                        // SessionDuration and TotalTime are ints, so "90.0" fails conversion and
                        // gives 0, while "90" gives 90.
                        usages.SessionDuration = sessionDuration;
                    }
                    else
                    {
                        // If not, set SessionDuration to a default value
                        usages.SessionDuration = 0;
                    }

                    // Check if the CSV has the "TotalTime" column and parse it
                    if (csv.TryGetField("TotalTime", out int totalTime))
                    {
                        usages.TotalTime = totalTime;
                    }
                    else
                    {
                        // If not, set TotalTime to a default value
                        usages.TotalTime = 0;
                    }

                    // Check if the CSV has the "MaskType" column and parse it
                    if (csv.TryGetField("MaskType", out string maskType))
                    {
                        usages.MaskType = maskType;
                    }
                    else
                    {
                        // If not, set MaskType to a default value
                        usages.MaskType = " ";
                    }

                    // Check if the CSV has the "Humidification" column and parse it
                    if (csv.TryGetField("Humidification", out string humidification))
                    {
                        usages.Humidification = humidification;
                    }
                    else
                    {
                        // If not, set Humidification to a default value
                        usages.Humidification = " ";
                    }

                    // Check if the CSV has the "MaskFit" column and parse it
                    if (csv.TryGetField("MaskFit", out string maskFit))
                    {
                        usages.MaskFit = maskFit;
                    }
                    else
                    {
                        // If not, set MaskFit to a default value
                        usages.MaskFit = " ";
                    }

                    // Check if the CSV has the "AvgMaskPressure" column and parse it
                    if (csv.TryGetField("AvgMaskPressure", out float avgMaskPressure))
                    {
                        usages.AvgMaskPressure = avgMaskPressure;
                    }
                    else
                    {
                        // If not, set AvgMaskPressure to a default value
                        usages.AvgMaskPressure = 0;
                    }

                    // Check if the CSV has the "TotalApneaEvents" column and parse it
                    if (csv.TryGetField("TotalApneaEvents", out int totalApneaEvents))
                    {
                        // TotalApneaEvents is an int. A value above int.MaxValue, such as
                        // "3000000000", does not convert and gives 0.
                        usages.TotalApneaEvents = totalApneaEvents;
                    }
                    else
                    {
                        // If not, set TotalApneaEvents to a default value
                        usages.TotalApneaEvents = 0;
                    }

                    // Check if the CSV has the "AHI" column and parse it
                    if (csv.TryGetField("AHI", out float ahi))
                    {
                        // AHI is a float read with invariant culture, so "4.2" gives 4.2 and "4,2"
                        // gives 0.
                        usages.AHI = ahi;
                    }
                    else
                    {
                        // If not, set AHI to a default value
                        usages.AHI = 0;
                    }

                    // Check if the CSV has the "ComplianceStatus" column and parse it
                    if (csv.TryGetField("ComplianceStatus", out string complianceStatus))
                    {
                        usages.ComplianceStatus = complianceStatus;
                    }
                    else
                    {
                        // If not, set ComplianceStatus to a default value
                        usages.ComplianceStatus = " ";
                    }

                    // Check if the CSV has the "CurrentDate" column and parse it
                    if (csv.TryGetField("CurrentDate", out string currentDate))
                    {
                        // CurrentDate stays as the raw cell text. No date parsing happens here, so
                        // its format is whatever the export wrote.
                        usages.CurrentDate = currentDate;
                    }
                    else
                    {
                        // If not, set CurrentDate to a default value
                        usages.CurrentDate = " ";
                    }

                    // Output the parsed values for testing
                    Console.WriteLine($"SessionId: {usages.SessionId}, StartTime: {usages.StartTime}," +
                        $"EndTime: {usages.EndTime},SessionDuration: {usages.SessionDuration} ," +
                        $"TotalTime: {usages.TotalTime},MaskType: {usages.MaskType}," +
                       $" Humidification: {usages.Humidification}, MaskFit: {usages.MaskFit}, " +
                        $"AvgMaskPressure: {usages.AvgMaskPressure}," +
                        $"TotalApneaEvents: {usages.TotalApneaEvents}, AHI: {usages.AHI}, " +
                        $"ComplianceStatus: {usages.ComplianceStatus}, " +
                        $"CurrentDate: {usages.CurrentDate}");

                }
                // The list is fully read before the readers close. Rows are returned in file
                // order, with no deduplication by SessionId.
                return records;
            }


        }

        // Settings Read from CSV
        public List<Settings> ReadSettingsCsvFile(string filePath)
        {
            // Same disposal and culture rules as the other readers. Pressure values in the
            // settings file need dot decimals.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // SettingsRecordMap must be registered before GetRecords so its header mapping
                // governs conversion of each settings row.
                csv.Context.RegisterClassMap<SettingsRecordMap>();

                // Read and convert the CSV records all at once
                var records = csv.GetRecords<Settings>().ToList();

                // Create a CsvConfiguration object with the required configuration
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HeaderValidated = null
                };

                // Register the new class map for parsing
                csv.Context.RegisterClassMap<SettingsRecordMap>();

                // Loop through the records and parse them
                while (csv.Read())
                {
                    // Create a Settings object for the current row
                    Settings setting = new Settings();

                    // Check if the CSV has the "Mode" column and parse it
                    if (csv.TryGetField("Mode", out string mode))
                    {
                        // Mode is kept verbatim. An empty cell gives an empty string, and only a
                        // missing column gives the single space.
                        setting.Mode = mode;
                    }
                    else
                    {
                        // If not, set Mode to a default value
                        setting.Mode = " ";
                    }

                    // Check if the CSV has the "MinPressure" column and parse it
                    if (csv.TryGetField("MinPressure", out float minPressure))
                    {
                        setting.MinPressure = minPressure;
                    }
                    else
                    {
                        // If not, set MinPressure to a default value
                        setting.MinPressure = 0;
                    }

                    // Check if the CSV has the "MaxPressure" column and parse it
                    if (csv.TryGetField("MaxPressure", out float maxPressure))
                    {
                        setting.MaxPressure = maxPressure;
                    }
                    else
                    {
                        // If not, set MaxPressure to a default value
                        setting.MaxPressure = 0;
                    }

                    // Check if the CSV has the "Pressure" column and parse it
                    if (csv.TryGetField("Pressure", out float pressure))
                    {
                        setting.Pressure = pressure;
                    }
                    else
                    {
                        // If not, set Pressure to a default value
                        setting.Pressure = 0;
                    }

                    // Check if the CSV has the "MaxRamp" column and parse it
                    if (csv.TryGetField("MaxRamp", out int maxRamp))
                    {
                        // MaxRamp and RampTime are ints, so a fractional value such as "15.5" does
                        // not convert and gives 0.
                        setting.MaxRamp = maxRamp;
                    }
                    else
                    {
                        // If not, set MaxRamp to a default value
                        setting.MaxRamp = 0;
                    }

                    // Check if the CSV has the "StartPressure" column and parse it
                    if (csv.TryGetField("StartPressure", out float startPressure))
                    {
                        // StartPressure is a float, so "4.0" and "4" both convert, while "4,0"
                        // gives 0.
                        setting.StartPressure = startPressure;
                    }
                    else
                    {
                        // If not, set StartPressure to a default value
                        setting.StartPressure = 0;
                    }

                    // Check if the CSV has the "RampTime" column and parse it
                    if (csv.TryGetField("RampTime", out int rampTime))
                    {
                        setting.RampTime = rampTime;
                    }
                    else
                    {
                        // If not, set RampTime to a default value
                        setting.RampTime = 0;
                    }

                    // Check if the CSV has the "SmartStart" column and parse it
                    if (csv.TryGetField("SmartStart", out string smartStart))
                    {
                        // SmartStart, EPR, Humidity, Preheat and EZStart are all stored as text,
                        // not as booleans or numbers. Values like "On" or "2" pass through
                        // unchanged.
                        setting.SmartStart = smartStart;
                    }
                    else
                    {
                        // If not, set SmartStart to a default value
                        setting.SmartStart = " ";
                    }

                    // Check if the CSV has the "TubeDiameter" column and parse it
                    if (csv.TryGetField("TubeDiameter", out string tubeDiameter))
                    {
                        setting.TubeDiameter = tubeDiameter;
                    }
                    else
                    {
                        // If not, set TubeDiameter to a default value
                        setting.TubeDiameter = " ";
                    }

                    // Check if the CSV has the "EPR" column and parse it
                    if (csv.TryGetField("EPR", out string epr))
                    {
                        setting.EPR = epr;
                    }
                    else
                    {
                        // If not, set EPR to a default value
                        setting.EPR = " ";
                    }

                    // Check if the CSV has the "Humidity" column and parse it
                    if (csv.TryGetField("Humidity", out string humidity))
                    {
                        setting.Humidity = humidity;
                    }
                    else
                    {
                        // If not, set Humidity to a default value
                        setting.Humidity = " ";
                    }

                    // Check if the CSV has the "Preheat" column and parse it
                    if (csv.TryGetField("Preheat", out string preheat))
                    {
                        setting.Preheat = preheat;
                    }
                    else
                    {
                        // If not, set Preheat to a default value
                        setting.Preheat = " ";
                    }

                    // Check if the CSV has the "EZStart" column and parse it
                    if (csv.TryGetField("EZStart", out string eZStart))
                    {
                        setting.EZStart = eZStart;
                    }
                    else
                    {
                        // If not, set EZStart to a default value
                        setting.EZStart = " ";
                    }

                    // Check if the CSV has the "MaskType" column and parse it
                    if (csv.TryGetField("MaskType", out string maskType))
                    {
                        setting.MaskType = maskType;
                    }
                    else
                    {
                        // If not, set MaskType to a default value
                        setting.MaskType = "";
                    }

                    // Check if the CSV has the "CurrentDate" column and parse it
                    if (csv.TryGetField("CurrentDate", out string currentDate))
                    {
                        // CurrentDate is kept as the raw string, with no date validation.
                        setting.CurrentDate = currentDate;
                    }
                    else
                    {
                        // If not, set CurrentDate to a default value
                        setting.CurrentDate = " ";
                    }

                }
                // The returned list holds one Settings object per data row, in file order, already
                // complete before disposal.
                return records;
            }


        }

        // Identification Read from CSV
        public List<Identification> ReadIdentCsvFile(string filePath)
        {
            // Same disposal and culture rules as the other readers. Every column this file maps is
            // text.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // IdentificationRecordMap must be registered before GetRecords so MachineSN and
                // MachineName come from the headers it names.
                csv.Context.RegisterClassMap<IdentificationRecordMap>();

                // Read and convert the CSV records all at once
                var records = csv.GetRecords<Identification>().ToList();

                // Create a CsvConfiguration object with the required configuration
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HeaderValidated = null
                };

                // Register the new class map for parsing
                csv.Context.RegisterClassMap<IdentificationRecordMap>();

                // Loop through the records and parse them
                while (csv.Read())
                {
                    // Create an Identification object for the current row
                    Identification identification = new Identification();

                    // Check if the CSV has the "MachineSN" column and parse it
                    if (csv.TryGetField("MachineSN", out string machineSN))
                    {
                        // A serial number is kept as text, so leading zeros such as "00123"
                        // survive instead of being lost as they would through int conversion.
                        identification.MachineSN = machineSN;
                    }
                    else
                    {
                        // If not, set MachineSN to a default value
                        identification.MachineSN = " ";
                    }

                    // Check if the CSV has the "MachineName" column and parse it
                    if (csv.TryGetField("MachineName", out string machineName))
                    {
                        identification.MachineName = machineName;
                    }
                    else
                    {
                        // If not, set MachineName to a default value
                        identification.MachineName = " ";
                    }

                }
                // The list is complete before the using block ends. A file listing several
                // machines gives several entries, in file order.
                return records;
            }


        }

        // Review Read from CSV

        public List<Review> ReadStrCsvFile(string filePath)
        {
            // Same disposal and culture rules as the other readers. All the index and rate columns
            // here need dot decimals.
            using (var reader = new StreamReader(filePath))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                // ReviewRecordMap must be registered before GetRecords so its header mapping
                // applies to every review row.
                csv.Context.RegisterClassMap<ReviewRecordMap>();

                // Read and convert the CSV records all at once
                var records = csv.GetRecords<Review>().ToList();

                // Create a CsvConfiguration object with the required configuration
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HeaderValidated = null
                };

                // Register the new class map for parsing
                csv.Context.RegisterClassMap<ReviewRecordMap>();

                // Loop through the records and parse them
                while (csv.Read())
                {
                    // Create a Review object for the current row
                    Review review = new Review();

                    // Check if the CSV has the "TimeStamp" column and parse it
                    if (csv.TryGetField("TimeStamp", out string timeStamp))
                    {
                        // TimeStamp stays as the raw cell text, so ordering or comparing rows by
                        // time depends on the export's string format.
                        review.TimeStamp = timeStamp;
                    }
                    else
                    {
                        // If not, set TimeStamp to a default value
                        review.TimeStamp = " ";
                    }

                    // Check if the CSV has the "Pressure" column and parse it
                    if (csv.TryGetField("Pressure", out float pressure))
                    {
                        // Pressure, Flow and LeakRate are floats read with invariant culture.
                        // "10.4" gives 10.4, and "10,4" or a missing column gives 0.
                        review.Pressure = pressure;
                    }
                    else
                    {
                        // If not, set Pressure to a default value
                        review.Pressure = 0;
                    }

                    // Check if the CSV has the "Flow" column and parse it
                    if (csv.TryGetField("Flow", out float flow))
                    {
                        review.Flow = flow;
                    }
                    else
                    {
                        // If not, set Flow to a default value
                        review.Flow = 0;
                    }

                    // Check if the CSV has the "LeakRate" column and parse it
                    if (csv.TryGetField("LeakRate", out float leakRate))
                    {
                        review.LeakRate = leakRate;
                    }
                    else
                    {
                        // If not, set LeakRate to a default value
                        review.LeakRate = 0;
                    }

                    // Check if the CSV has the "AHI" column and parse it
                    if (csv.TryGetField("AHI", out float ahi))
                    {
                        // AHI, AI, HI, OAI, CAI, RERA, SNI and ODI each fall back to 0
                        // independently. A row can therefore mix real values with defaults.
                        review.AHI = ahi;
                    }
                    else
                    {
                        // If not, set AHI to a default value
                        review.AHI = 0;
                    }

                    // Check if the CSV has the "AI" column and parse it
                    if (csv.TryGetField("AI", out float ai))
                    {
                        review.AI = ai;
                    }
                    else
                    {
                        // If not, set AI to a default value
                        review.AI = 0;
                    }

                    // Check if the CSV has the "HI" column and parse it
                    if (csv.TryGetField("HI", out float hi))
                    {
                        review.HI = hi;
                    }
                    else
                    {
                        // If not, set HI to a default value
                        review.HI = 0;
                    }

                    // Check if the CSV has the "OAI" column and parse it
                    if (csv.TryGetField("OAI", out float oai))
                    {
                        review.OAI = oai;
                    }
                    else
                    {
                        // If not, set OAI to a default value
                        review.OAI = 0;
                    }

                    // Check if the CSV has the "CAI" column and parse it
                    if (csv.TryGetField("CAI", out float cai))
                    {
                        review.CAI = cai;
                    }
                    else
                    {
                        // If not, set CAI to a default value
                        review.CAI = 0;
                    }

                    // Check if the CSV has the "RERA" column and parse it
                    if (csv.TryGetField("RERA", out float rera))
                    {
                        review.RERA = rera;
                    }
                    else
                    {
                        // If not, set RERA to a default value
                        review.RERA = 0;
                    }

                    // Check if the CSV has the "SNI" column and parse it
                    if (csv.TryGetField("SNI", out float sni))
                    {
                        review.SNI = sni;
                    }
                    else
                    {
                        // If not, set SNI to a default value
                        review.SNI = 0;
                    }

                    // Check if the CSV has the "ODI" column and parse it
                    if (csv.TryGetField("ODI", out float odi))
                    {
                        review.ODI = odi;
                    }
                    else
                    {
                        // If not, set ODI to a default value
                        review.ODI = 0;
                    }

                    // Check if the CSV has the "RespRate" column and parse it
                    if (csv.TryGetField("RespRate", out int respRate))
                    {
                        // RespRate and PulseRate are ints, so "14.5" fails conversion and gives 0,
                        // while "14" gives 14.
                        review.RespRate = respRate;
                    }
                    else
                    {
                        // If not, set RespRate to a default value
                        review.RespRate = 0;
                    }

                    // Check if the CSV has the "PulseRate" column and parse it
                    if (csv.TryGetField("PulseRate", out int pulseRate))
                    {
                        review.PulseRate = pulseRate;
                    }
                    else
                    {
                        // If not, set PulseRate to a default value
                        review.PulseRate = 0;
                    }

                    // Check if the CSV has the "HoursUsed" column and parse it
                    if (csv.TryGetField("HoursUsed", out float hoursUsed))
                    {
                        // HoursUsed, MinUsed and AverageUsed are floats, so "7.5" gives 7.5.
                        // Nothing here checks that MinUsed is at most AverageUsed.
                        review.HoursUsed = hoursUsed;
                    }
                    else
                    {
                        // If not, set HoursUsed to a default value
                        review.HoursUsed = 0;
                    }

                    // Check if the CSV has the "MinUsed" column and parse it
                    if (csv.TryGetField("MinUsed", out float minUsed))
                    {
                        review.MinUsed = minUsed;
                    }
                    else
                    {
                        // If not, set MinUsed to a default value
                        review.MinUsed = 0;
                    }

                    // Check if the CSV has the "AverageUsed" column and parse it
                    if (csv.TryGetField("AverageUsed", out float averageUsed))
                    {
                        review.AverageUsed = averageUsed;
                    }
                    else
                    {
                        // If not, set AverageUsed to a default value
                        review.AverageUsed = 0;
                    }


                }
                // The list is fully materialized before the readers are disposed. Rows keep file
                // order, and a header-only file gives an empty list.
                return records;
            }

        }

    }
}
