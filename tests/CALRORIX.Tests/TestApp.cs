using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CALRORIX;

[assembly: AvaloniaTestApplication(typeof(CALRORIX.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CALRORIX.Tests
{
    /// <summary>
    /// Starts the program's own App and culture on the headless platform, in a fresh working directory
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
            return Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions()).AfterSetup(_ =>
            {
                // Program.cs sets its culture on the setup thread; every other thread gets it too.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
                Dialogs.Register();
            });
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

    /// <summary>Answers each message box with Reply (or its only button) and keeps its text and every opened window.</summary>
    internal static class Dialogs
    {
        public static readonly List<string> Texts = new();
        public static readonly List<Window> Opened = new();
        public static string Reply = "Yes";

        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;
            Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) =>
            {
                Opened.Add(w);
                if (w is not MessageBox box) return;
                Texts.Add(box.FindControl<TextBlock>("Text").Text);
                var buttons = box.FindControl<StackPanel>("Buttons").Children.OfType<Button>().ToList();
                var button = buttons.Count == 1 ? buttons[0] : buttons.First(b => b.Content.ToString().Trim() == Reply);
                Dispatcher.UIThread.Post(() => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)));
            });
        }

        public static void Start(string reply = "Yes")
        {
            Reply = reply;
            Texts.Clear();
            Opened.Clear();
        }

        public static void Pump()
        {
            for (int i = 0; i < 20; i++) Dispatcher.UIThread.RunJobs();
        }

        public static void Click(Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Pump();
        }

        public static Button Find(Visual root, string content, object tag = null) =>
            root.GetVisualDescendants().OfType<Button>().First(b => content.Equals(b.Content) && (tag == null || tag.Equals(b.Tag)));
    }
}
