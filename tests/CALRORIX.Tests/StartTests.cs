/*
 * Headless UI tests for start-up and navigation. They build the main windows, raise Click on their
 * buttons and check which user control fills panel1, and they run the dispatcher loop to drive the
 * splash screen. Dialogs answers message boxes and records their texts and the windows that open,
 * so tests call Dialogs.Start first to reset them. The last test points the folder watch at a
 * temporary directory and waits for static flags shared by both windows to change.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace CALRORIX.Tests
{
    public class StartTests
    {
        [AvaloniaFact]
        public void MainWindowStartsWithTheHomePage()
        {
            var window = new D_MasterWindow();
            window.Show();

            // Single() also asserts that panel1 holds exactly one child.
            Assert.IsType<D_HomeUC>(window.panel1.Children.Single());
            window.Close();
        }

        [AvaloniaFact]
        public void EachMenuButtonOpensItsScreen()
        {
            var window = new D_MasterWindow();
            window.Show();

            // Unlike Dialogs.Click this does not pump the dispatcher, so each screen must be in
            // place as soon as the handler returns.
            void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Click(window.PatientButton);
            Assert.IsType<PatientUC>(window.panel1.Children.Single());
            Click(window.HistoryButton);
            Assert.IsType<HistoryUC>(window.panel1.Children.Single());
            Click(window.SettingsButton);
            Assert.IsType<D_SettingsUC>(window.panel1.Children.Single());
            Click(window.HelpButton);
            Assert.IsType<D_HelpUC>(window.panel1.Children.Single());
            Click(window.HomeButton);
            Assert.IsType<D_HomeUC>(window.panel1.Children.Single());
            window.Close();
        }

        [AvaloniaFact]
        public void SplashOpensTheMainWindowAfterFourSeconds()
        {
            Dialogs.Start();
            var splash = new MainWindow();
            splash.Show();

            // Runs the UI loop until the five-second token cancels, giving the splash timer time
            // to hide the splash and open the master window.
            Dispatcher.UIThread.MainLoop(new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token);

            Assert.False(splash.IsVisible);
            // Single() proves exactly one master window opened during the wait. Closing it stops
            // it from lingering into later tests.
            Dialogs.Opened.OfType<D_MasterWindow>().Single().Close();
            splash.Close();
        }

        [AvaloniaFact]
        public void ExitAnsweredNoClosesItsBlankWindow()
        {
            foreach (Window window in new Window[] { new D_MasterWindow(), new MasterWindow() })
            {
                window.Show();
                // Called after Show so the window's own opening is not recorded. "No" makes the
                // confirmation box answer No.
                Dialogs.Start("No");
                // The Exit button's content is either the text itself or a Label holding it.
                // Last() takes the final match in visual order.
                Dialogs.Click(window.GetVisualDescendants().OfType<Button>().Last(b => b.Content is "Exit" || b.Content is Label { Content: "Exit" }));

                Assert.Equal(new[] { "Are you sure to exit?" }, Dialogs.Texts);
                GroupTests.BlankWindowsClosed();
                window.Close();
            }
        }

        // Both main windows watch the folder; each card that arrives is checked afresh.
        [AvaloniaFact]
        public void ACardWithoutSettingsIsNotTakenAsComplete()
        {
            string name = Guid.NewGuid().ToString("N");
            string watched = Path.Combine(Path.GetTempPath(), "calrorix-watch-" + name);
            Directory.CreateDirectory(watched);
            // Set only while the windows are built, then cleared at 85.
            Environment.SetEnvironmentVariable("VOLUME_WATCH_DIR", watched);
            var windows = new Window[] { new D_MasterWindow(), new MasterWindow() };
            Environment.SetEnvironmentVariable("VOLUME_WATCH_DIR", null);
            foreach (var w in windows) w.Show();
            // The flags start opposite to the expected outcome, so any change the watcher makes is
            // visible.
            D_MasterWindow.areRequiredFilesPresent = MasterWindow.areRequiredFilesPresent = true;
            D_MasterWindow.isIdentificationCsvValid = MasterWindow.isIdentificationCsvValid = false;
            (bool, bool, bool, bool) Flags() => (D_MasterWindow.areRequiredFilesPresent, MasterWindow.areRequiredFilesPresent,
                D_MasterWindow.isIdentificationCsvValid, MasterWindow.isIdentificationCsvValid);
            Dialogs.Start();

            string card = ImportTests.WriteCard(name);
            // Without SETTINGS, the first card should clear areRequiredFilesPresent yet pass the
            // identification check.
            Directory.Delete(Path.Combine(card, "SETTINGS"), true);
            Directory.Move(card, Path.Combine(watched, "SDCARD"));
            ImportTests.WaitFor(() => Flags() == (false, false, true, true));
            Assert.Equal((false, false, true, true), Flags());

            Directory.Move(ImportTests.WriteCard(name + "b"), Path.Combine(watched, "SDCARD2"));
            ImportTests.WaitFor(() => Flags() == (true, true, true, true));
            Assert.Equal((true, true, true, true), Flags());
            // Two cards seen by two windows give four notices.
            Assert.Equal(4, Dialogs.Texts.Count(t => t == "SD card is inserted"));
            foreach (var w in windows) w.Close();
        }
    }
}
