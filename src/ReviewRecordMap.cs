/*
 * Maps Review properties to CSV column headers for CsvHelper, so files whose headers use spaced
 * names such as "Time Stamp" read into and write from Review objects.
 */
using CsvHelper.Configuration;
using CsvHelper;


namespace CALRORIX
{
    public class ReviewRecordMap : ClassMap<Review>

    {
        public ReviewRecordMap()

        {
            // Name sets the header text matched on reading and written on writing; for example,
            // the "Leak Rate" column fills LeakRate.
            Map(m => m.TimeStamp).Name("Time Stamp");
            Map(m => m.Pressure).Name("Pressure");
            Map(m => m.Flow).Name("Flow");
            Map(m => m.LeakRate).Name("Leak Rate");
            Map(m => m.AHI).Name("AHI");
            Map(m => m.AI).Name("AI");
            Map(m => m.HI).Name("HI");
            Map(m => m.OAI).Name("OAI");
            Map(m => m.CAI).Name("CAI");
            Map(m => m.RERA).Name("RERA");
            Map(m => m.SNI).Name("SNI");
            Map(m => m.ODI).Name("ODI");
            Map(m => m.RespRate).Name("Resp Rate");
            Map(m => m.PulseRate).Name("Pulse Rate");
            Map(m => m.HoursUsed).Name("Hours Used");
            Map(m => m.MinUsed).Name("Min Used");
            Map(m => m.AverageUsed).Name("Average Used");
        }
    }


}
