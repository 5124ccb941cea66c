using System.IO;
using Avalonia;
using Avalonia.Headless;
using CALRORIX;

[assembly: AvaloniaTestApplication(typeof(CALRORIX.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CALRORIX.Tests
{
    /// <summary>
    /// Starts the program's own App on the headless platform, in a fresh working directory
    /// (the database and Photos/ are relative paths), with the blank pictures the program reads.
    /// </summary>
    public static class TestApp
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "calrorix-tests-" + System.Environment.ProcessId);
            Directory.CreateDirectory(dir);
            CopyFolder(Path.Combine(System.AppContext.BaseDirectory, "BELBENEX"), Path.Combine(dir, "BELBENEX"));
            Directory.SetCurrentDirectory(dir);
            return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
        }
    }
}
