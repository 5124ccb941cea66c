using System;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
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

            Assert.IsType<D_HomeUC>(window.panel1.Children.Single());
            window.Close();
        }

        [AvaloniaFact]
        public void EachMenuButtonOpensItsScreen()
        {
            var window = new D_MasterWindow();
            window.Show();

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

            Dispatcher.UIThread.MainLoop(new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token);

            Assert.False(splash.IsVisible);
            Dialogs.Opened.OfType<D_MasterWindow>().Single().Close();
            splash.Close();
        }
    }
}
