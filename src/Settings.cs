/*
 * Declares two shapes for device settings with their CsvHelper maps. Settings keeps most options
 * as text and is read by header name, so its file needs a header row whose titles match the map,
 * such as Min Pressure. SettingsTable holds the options as integer or float codes read by column
 * position, adds SenseAwake, and has no Pressure field. Neither map fills the key, ImportId,
 * PatientId or the date and write-type fields, so those stay at their defaults until other code
 * sets them.
 */
using CsvHelper.Configuration;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace CALRORIX
{
    public class Settings
    {
        [Key]
        public int SettingsId { get; set; }
        public int ImportId { get; set; }
        public string Mode { get; set; }
        /// <summary>
        /// Nullable so an empty field can come back as null instead of failing the number parse.
        /// </summary>
        public float? MinPressure { get; set; }
        public float? MaxPressure { get; set; }
        public float? Pressure { get; set; }
        public int? MaxRamp { get; set; }
        public float? StartPressure { get; set; }
        public int? RampTime { get; set; }
        public string SmartStart { get; set; }
        public string TubeDiameter { get; set; }
        public string EPR { get; set; }
        public string Humidity { get; set; }
        public string Preheat { get; set; }
        public string EZStart { get; set; }
        public string MaskType { get; set; }
        public string CurrentDate { get; set; }
        public int PatientId { get; set; }
    }
    public class SettingsRecordMap : ClassMap<Settings>
    {
        public SettingsRecordMap()
        {
            Map(m => m.Mode).Name("Mode");
            // Names must match the header text exactly, spaces included; a missing header makes
            // reading throw.
            Map(m => m.MinPressure).Name("Min Pressure");
            Map(m => m.MaxPressure).Name("Max Pressure");
            Map(m => m.Pressure).Name("Pressure");
            Map(m => m.MaxRamp).Name("Max Ramp");
            Map(m => m.StartPressure).Name("Start Pressure");
            Map(m => m.RampTime).Name("Ramp Time");
            Map(m => m.SmartStart).Name("Smart Start");
            Map(m => m.TubeDiameter).Name("Tube Diameter");
            Map(m => m.EPR).Name("EPR");
            Map(m => m.Humidity).Name("Humidity");
            Map(m => m.Preheat).Name("Preheat");
            Map(m => m.EZStart).Name("EZ Start");
            Map(m => m.MaskType).Name("Mask Type");
        }
    }
    public class SettingsTable
    {
        [Key]
        public int SettingsId { get; set; }
        public int ImportId { get; set; }
        /// <summary>
        /// Mode is a non-nullable int, so unlike the other options an empty column 0 cannot be read
        /// as null.
        /// </summary>
        public int Mode { get; set; }
        public float? MinPressure { get; set; }
        public float? MaxPressure { get; set; }
        public int? MaxRamp { get; set; }
        public float? StartPressure { get; set; }
        public int? RampTime { get; set; }
        public int? SmartStart { get; set; }
        public int? TubeDiameter { get; set; }
        public int? EPR { get; set; }
        public int? Humidity { get; set; }
        public int? Preheat { get; set; }
        public int? EZStart { get; set; }
        public int? SenseAwake { get; set; }
        public int? MaskType { get; set; }
        public string WriteDate { get; set; }
        public int PatientId { get; set; }
        public string WriteType { get; set; }
    }
    public class SettingsTableMap : ClassMap<SettingsTable>
    {
        public SettingsTableMap()
        {
            // Reads columns 0 to 13 by position, so a row needs at least fourteen fields;
            // WriteDate, WriteType and the ids are left to other code.
            Map(m => m.Mode).Index(0);
            Map(m => m.MinPressure).Index(1);
            Map(m => m.MaxPressure).Index(2);
            Map(m => m.MaxRamp).Index(3);
            Map(m => m.StartPressure).Index(4);
            Map(m => m.RampTime).Index(5);
            Map(m => m.SmartStart).Index(6);
            Map(m => m.TubeDiameter).Index(7);
            Map(m => m.EPR).Index(8);
            Map(m => m.Humidity).Index(9);
            Map(m => m.Preheat).Index(10);
            Map(m => m.EZStart).Index(11);
            Map(m => m.SenseAwake).Index(12);
            Map(m => m.MaskType).Index(13);
        }
    }

}
