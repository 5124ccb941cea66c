namespace CALRORIX
{
    /// <summary>
    /// This is process-wide static state. The unit values are combo positions from D_SettingsUC,
    /// and the default 0 means the first row.
    /// </summary>
    public class GlobalUnit
    {

        // unit holders
        private static int gPunit = 0;
        private static int gLunit = 0;

        // trend date holder
        static string trendDate = "";

        // setter and getter for the trend date
        public static void SetTrendDate(string date)
        {

            trendDate = date;
        }

        public static string GetTrendDate() => trendDate;

        // setters and getters for unit IDs
        public static void SetPunit(int p)
        {

            gPunit = p;
        }


        public static void SetLunit(int l)
        {
            gLunit = l;
        }


        public static int GetPunit() => gPunit;

        public static int GetLunit() => gLunit;




    }
}
