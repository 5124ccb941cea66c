/*
 * Loads the pressure and leak unit rows from the database, fills two combo boxes with their unit
 * names and preselects the positions stored in GlobalUnit. Saving writes the chosen combo
 * positions back to GlobalUnit and shows a confirmation message box on the UI thread. The stored
 * values are list positions, not row ids, so they depend on the order the tables return their
 * rows.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Linq;
using Avalonia.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;


namespace CALRORIX
{
    public partial class D_SettingsUC : UserControl
    {
        public List<PressUnit> PUnitNames { get; set; }
        public List<LeakUnit> LUnitNames { get; set; }

        public D_SettingsUC()
        {
            InitializeComponent();


            // This must run after InitializeComponent, because it sets properties on the combo box
            // controls.
            combofetch();
        }

        public void combofetch()
        {
            using (var context = new DataContext())
            {
                PUnitNames = context.PressUnitTable.ToList();
                System.Console.WriteLine(PUnitNames);
                

            }

            var namesListP = PUnitNames.Select(m => m.UnitName).ToList();
            PressUnitCombo.ItemsSource = namesListP;
            // GlobalUnit starts at 0, so the first name is selected until a choice is saved.
            PressUnitCombo.SelectedIndex = GlobalUnit.GetPunit();


            using (var context = new DataContext())
            {
                LUnitNames = context.LeakUnitTable.ToList();
                System.Console.WriteLine(LUnitNames);

            }

            var namesListL = LUnitNames.Select(m => m.UnitName).ToList();
            LeakUnitCombo.ItemsSource = namesListL;
            LeakUnitCombo.SelectedIndex = GlobalUnit.GetLunit();

        }

        private async Task ShowPopupMessage(string message, bool showPatientPopup = false)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var msgbox = new MessageBox();
                // VisualRoot is a Window only while the control sits inside one; otherwise the
                // else branch shows an error box with no owner.
                var parentWindow = this.VisualRoot as Avalonia.Controls.Window;
                if (parentWindow != null)
                {
                    var result = await MessageBox.Show(parentWindow, message, "Confirmation", MessageBox.MessageBoxButtons.Ok);


                    parentWindow.Closing += (sender, e) =>
                    {
                        // Code to close MessageBoxWindow
                        msgbox.Close();
                    };
                }
                else
                {

                    var result = MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                }

            }, DispatcherPriority.Normal);
        }



        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {

            //taking selected item value  
            string chosenPunit = PressUnitCombo.SelectedItem.ToString();
            string chosenLunit = LeakUnitCombo.SelectedItem.ToString();


            // SelectedIndex is -1 when no item is selected, and that value is stored as is.
            GlobalUnit.SetPunit(PressUnitCombo.SelectedIndex);
            GlobalUnit.SetLunit(LeakUnitCombo.SelectedIndex);
            // The task is discarded, so the handler returns before the message box is closed.
            _ = ShowPopupMessage("Settings saved successfully", true);


        }

    }
}
