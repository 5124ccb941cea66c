/*
 * Imports a sample card twice, each time for a new patient. It then checks that the history grid
 * lists the newest import first, with the patient's name, the card's machine identification and
 * mode, and a dd-MM-yyyy hh:mm:ss AM/PM date.
 */
using System;
using System.Linq;
using Avalonia.Headless.XUnit;
using Xunit;

namespace CALRORIX.Tests
{
    public class HistoryTests
    {
        [AvaloniaFact]
        public void HistoryListsEveryImportNewestFirst()
        {
            string[] ids = { "HIS1-" + Guid.NewGuid().ToString("N"), "HIS2-" + Guid.NewGuid().ToString("N") };
            D_MasterWindow.driveLetterCopy = ImportTests.WriteCard(Guid.NewGuid().ToString("N"));
            D_MasterWindow.areRequiredFilesPresent = true;
            foreach (string id in ids)
            {
                // Texts are cleared before each import, so WaitFor returns on that import's own
                // message and the second import starts only after the first has reported.
                Dialogs.Texts.Clear();
                new NewImportcsvs().GetFolderNames(ImportTests.AddPatient(id));
                ImportTests.WaitFor(() => Dialogs.Texts.Count > 0);
            }

            var rows = new HistoryUC().HistoryDataGrid.ItemsSource.Cast<PatientList>().Take(2).ToList();

            Assert.Equal(ids.Reverse(), rows.Select(r => r.PatientId));
            Assert.Equal("Ann " + ids[1], rows[0].PatientName);
            Assert.All(rows, r => Assert.Equal(("#PRN CALRORIX", "#SRN CX123456", "APAP"), (r.MachineName, r.MachineSN, r.Mode)));
            Assert.All(rows, r => Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d [AP]M$", r.CurrentDate));
        }
    }
}
