/*
 * A menu control whose Home button forwards clicks to a NavigationClass instance as checkValue(1).
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CALRORIX
{

    public partial class MenuUserControl : UserControl
    {
        public Button MyHomeButton { get; set; }

        /// <summary>
        /// Each MenuUserControl owns its own instance.
        /// </summary>
        NavigationClass navi = new NavigationClass();
        public MenuUserControl()
        {
            InitializeComponent();
        }

        public void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            navi.checkValue(1);
        }
    }
}
