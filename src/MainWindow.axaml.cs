/*
 * Runs the startup window. A named mutex is taken in the constructor and released when the window
 * closes, so a second process shuts down at once, while the first shows review statistics and, on
 * a one-shot four-second timer, hands over to D_MasterWindow. The contentControl built in
 * InitializeComponent is the slot that the two Navigate methods swap pages into.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using SkiaSharp;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Threading;

namespace CALRORIX
{
    /// <summary>
    /// Splash window. It stops a second instance from running, then after four seconds hides itself
    /// and opens D_MasterWindow.
    /// </summary>
    public class MainWindow : Window
    {
        const string MutexName = "BELBENEX";

        private Mutex singleInstanceMutex;

        private ContentControl? contentControl;
        DispatcherTimer introTime = new DispatcherTimer();

        /// <summary>
        /// The running program's main window, which owns the program's dialogs.
        /// </summary>
        public static Window Instance => (Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        public MainWindow()
        {
            bool createdNew;
            // With initiallyOwned true, createdNew comes back false when another process already
            // created a mutex of this name; this process then ends with exit code 0 without
            // building any UI.
            singleInstanceMutex = new Mutex(true, MutexName, out createdNew);

            if (!createdNew)
            {
                (Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime).Shutdown(0);
            }
            else
            {
                InitializeComponent();

                var statisticsView = new ReviewStatisticsUC();
                var panel = this.FindControl<Panel>("ContentPanel");
                panel.Children.Add(statisticsView);

                introTime.Interval = TimeSpan.FromSeconds(4);
                introTime.Tick += introTime_Tick;
                introTime.Start();
            }
           
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            contentControl = new ContentControl();
            contentControl.Content = new ReviewStatisticsUC();
            this.Content = contentControl;
        }
        /// <summary>
        /// Works only after InitializeComponent has run, since contentControl is created there;
        /// each call builds a fresh page, so the state of the previous page is dropped.
        /// </summary>
        public void NavigateToSettingsPage()
        {
            contentControl.Content = new D_SettingsUC();
        }

        public void NavigateToReviewStatisticsPage()
        {
            contentControl.Content = new ReviewStatisticsUC();
        }

        private void introTime_Tick(object sender, EventArgs e)
        {
            // Stopped first so the tick runs only once and only one D_MasterWindow opens.
            introTime.Stop();
            this.Hide();
            D_MasterWindow m = new D_MasterWindow();
            m.Show();
        }

        protected override void OnClosed(EventArgs e)
        {
            singleInstanceMutex.ReleaseMutex();
            base.OnClosed(e);
        }
    }
}
