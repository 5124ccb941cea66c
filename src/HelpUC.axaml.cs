/*
 * Avalonia user control whose only behaviour is loading the layout declared in its paired XAML
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CALRORIX;

public partial class HelpUC : UserControl
{
    public HelpUC()
    {
        InitializeComponent();
    }
}
