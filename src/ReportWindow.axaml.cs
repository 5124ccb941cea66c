/*
 * Defines a window that loads its markup and, by default, attaches Avalonia developer tools when
 * constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CALRORIX
{
    public class ReportWindow : Window
    {
        public ReportWindow()
        {
            this.InitializeComponent();
        }

        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            if (attachDevTools)
            {
                this.AttachDevTools();
            }
        }
    }
}
