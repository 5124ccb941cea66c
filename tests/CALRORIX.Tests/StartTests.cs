using System.Linq;
using Avalonia.Headless.XUnit;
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
    }
}
