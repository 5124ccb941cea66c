using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.Controls;

using System;
using System.Linq;


namespace CALRORIX
{
    public partial class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
            PdfSharp.Fonts.GlobalFontSettings.FontResolver = new CarlitoFontResolver();
        }

        /// <summary>
        /// D_MasterWindow is created only under the classic desktop lifetime. Any other lifetime logs
        /// a line and runs without a main window.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Avoid duplicate validations from both Avalonia and the CommunityToolkit. 
                // More info: https://docs.avaloniaui.net/docs/guides/development-guides/data-validation#manage-validationplugins
                DisableAvaloniaDataAnnotationValidation();
                // MainWindow is assigned before the base call, so the desktop lifetime shows it at
                // start-up.
                desktop.MainWindow = new D_MasterWindow();
            }
            else {
                Console.WriteLine("UNABLE TO STARTUP MASTERWINDOW WHAT KIND OF DESKTOP IS THIS? " + (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime));
            }

            base.OnFrameworkInitializationCompleted();
        }

        private void DisableAvaloniaDataAnnotationValidation()
        {
            // Get an array of plugins to remove
            var dataValidationPluginsToRemove =
                BindingPlugins.DataValidators.OfType<DataAnnotationsValidationPlugin>().ToArray();

            // remove each entry found
            foreach (var plugin in dataValidationPluginsToRemove)
            {
                BindingPlugins.DataValidators.Remove(plugin);
            }
        }
    }
}
