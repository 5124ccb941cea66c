// Stand-in for FastReport that CALRORIX uses (only ReportGenerator.cs), holding only the members the
// program calls: Report with Pages.Add and Save(fileName), and ReportPage. The package is not served here.
// On this machine Save writes a small XML file (.frx-like) that lists the report's pages by name,
// in order; nothing else of FastReport (layout, printing, export) is there.
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace FastReport
{
    public class Report
    {
        public Report()
        {
            Pages = new PageCollection();
        }

        public PageCollection Pages { get; }

        public void Save(string fileName)
        {
            XElement pages = new XElement("Report");
            for (int i = 0; i < Pages.Count; i++)
            {
                string name = string.IsNullOrEmpty(Pages[i].Name) ? "Page" + (i + 1) : Pages[i].Name;
                pages.Add(new XElement(Pages[i].GetType().Name, new XAttribute("Name", name)));
            }
            new XDocument(new XDeclaration("1.0", "utf-8", null), pages).Save(fileName);
        }
    }

    public class ReportPage
    {
        public string Name { get; set; }
    }

    public class PageCollection : Collection<ReportPage>
    {
    }
}
