using Avalonia.Controls;

namespace CALRORIX
{
    public class NavigationClass
    {

        /// <summary>
        /// Only 1 acts; any other value does nothing.
        /// </summary>
        public void checkValue(int val)
        {
            if(val==1)
            {
                // Each call puts a new HomeUC inside panel1 of the running D_MasterWindow.
                D_MasterWindow masterWindow = (D_MasterWindow)MainWindow.Instance;
                masterWindow.panel1.IsVisible = true;
              HomeUC  homeUC= new HomeUC();
                masterWindow.panel1.Children.Add(homeUC);
                masterWindow.panel1.BringIntoView();
            }
        }
    }

   
}
