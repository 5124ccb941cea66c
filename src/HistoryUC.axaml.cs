/*
 * Fills the history grid once, when the control is built, from a fresh database read. Nothing here
 * refreshes the grid afterwards.
 */
using Avalonia.Controls;
using System.Collections.Generic;
using System.Linq;

namespace CALRORIX
{
    public partial class HistoryUC : UserControl
    {
        public HistoryUC()
        {
            InitializeComponent();
            HistoryDataGrid.ItemsSource = Read();
        }

        /// <summary>
        /// One row per import, newest first, with the import's patient, machine and mode; a missing
        /// piece stays an empty string.
        /// </summary>
        public List<PatientList> Read()
        {
            using var context = new DataContext();
            var rows = new List<PatientList>();

            // ToList loads every import first. Each import then costs three further queries, for
            // its patient, its machine and its mode.
            foreach (var import in context.ImportTable.OrderByDescending(i => i.ImportId).ToList())
            {
                // The import's PatientId holds the patient's row key, not the typed code that the
                // grid shows.
                var patient = context.Patients.FirstOrDefault(p => p.Id == import.PatientId);
                var machine = context.IdentificationTable.FirstOrDefault(m => m.ImportId == import.ImportId);
                // Settings store the mode as a ModeConfig id, so the join turns it into CPAP or
                // APAP text. If an import has several settings rows, the first row the query
                // returns decides the mode.
                var mode = context.SettingsTable.Where(s => s.ImportId == import.ImportId)
                    .Join(context.ModeConfig, s => s.Mode, m => m.Id, (s, m) => m.ModeName)
                    .FirstOrDefault();

                rows.Add(new PatientList
                {
                    CurrentDate = import.ImportDate ?? "",
                    PatientId = patient?.PatientId ?? "",
                    PatientName = patient == null ? "" : patient.FirstName + " " + patient.LastName,
                    MachineName = machine?.PartName ?? "",
                    MachineSN = machine?.SerialNo ?? "",
                    Mode = mode ?? ""
                });
            }
            return rows;
        }
    }
}
