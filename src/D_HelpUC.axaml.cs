/*
 * Avalonia user control whose content comes from its paired XAML markup.
 */
using Avalonia.Controls;

namespace CALRORIX;

public partial class D_HelpUC : UserControl
{
    public D_HelpUC()
    {
        // Loads the controls declared in the markup; without this call the control renders empty.
        this.InitializeComponent();
    }
}
