using FastReport;
using Xamarin.Forms.Xaml;

namespace CALRORIX
{
    public class ReportGenerator
    {
        public void GenerateReport(string xamlContent, string imagePath)
        {
            Report report = new Report();
            
            ReportPage page = new ReportPage();


            // Load XAML content and assign it to the report page
            page.LoadFromXaml(xamlContent);

            // Add the report page to the FastReport report
            report.Pages.Add(page);

            // Save the report
            report.Save("GeneratedReport.frx");
        }
    }
}
