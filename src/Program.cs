using Avalonia;
using Avalonia.ReactiveUI;
using System;

namespace CALRORIX
{
    class Program
    {

        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .LogToTrace()
                .UseReactiveUI()
                .AfterSetup(builder =>
                {
                    // Set the date format to Indian formatting throughout the application

                    var indianCulture = new System.Globalization.CultureInfo("en-US");
                    // Short dates print day-month-year with leading zeros, so day 7 of month 3
                    // shows as 07-03.
                    indianCulture.DateTimeFormat.ShortDatePattern = "dd-MM-yyyy"; // Indian date format
                    // hh with tt gives a 12-hour clock: 14:05:09 shows as 02:05:09 PM.
                    indianCulture.DateTimeFormat.ShortTimePattern = "hh:mm:ss tt"; // 12-hour time format

                    // Only the thread running setup gets this culture; other threads keep their
                    // own.
                    System.Threading.Thread.CurrentThread.CurrentCulture = indianCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = indianCulture;
                });
        }
    }
}
