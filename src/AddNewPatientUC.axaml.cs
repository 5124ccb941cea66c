/*
 * Avalonia user control with no logic of its own; the constructor loads its layout from the
 * matching XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CALRORIX
{
    public partial class AddNewPatientUC : UserControl
    {
        public AddNewPatientUC()
        {

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
