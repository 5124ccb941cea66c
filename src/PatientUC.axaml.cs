/*
 * Shows the stored patients as a paged grid in an Avalonia user control, filtered by the group
 * picked in GroupViewCombo, and handles single and bulk delete, bulk group change, and the move to
 * add, edit and profile views. Read loads the matching patients into DatabasePatients, returns to
 * page 0 and clears the tick count; GetPage cuts that list into pages of eight, and PreviousPage
 * and NextPage move _currentPage within totalPage. Bulk actions collect the Ids of rows whose
 * isSelected is true, and deleting a patient also deletes Photos/<PatientId>.jpg. Other views are
 * opened by swapping children of panel1 in D_MasterWindow, and gotorefresh swaps in a freshly
 * loaded PatientUC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Data;
using System.Globalization;
using Avalonia.Input;
using Avalonia.VisualTree;
using Avalonia.Controls.ApplicationLifetimes;
using Image = Avalonia.Controls.Image;
using System.IO;
using Avalonia.Threading;
using System.Text.RegularExpressions;
using System.IO.Compression;
using CsvHelper;
using CsvHelper.Configuration;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Layout;
using System.Text;
using Encoding = System.Text.Encoding;
using SkiaSharp;
using static CALRORIX.NewImportcsvs;

namespace CALRORIX
{
    public partial class PatientUC : UserControl
    {
        /// <summary>
        /// Found inside MyDataGrid by the constructor; CheckGridEmpty shows it only while the
        /// loaded list is empty.
        /// </summary>
        private TextBlock? emptyGridTextBlock;
        /// <summary>
        /// The list for the current group; paging, tick counting and bulk actions all work on it,
        /// and both Read and CheckBox_CheckedAll replace it.
        /// </summary>
        public List<Patient>? DatabasePatients { get; private set; }
        public List<Patient> DatabasePat { get; private set; }
        public List<Group> GroupNames { get; set; }
        public List<NewImportcsvs.ImportTab> ImportTable { get; private set; }    

        /// <summary>
        /// Set while a NewGroupWindow is open so a second click opens no second popup; the popup's
        /// Closed handler clears it.
        /// </summary>
        private bool isPopupOpen = false;
        /// <summary>
        /// Same guard for the MultigroupPopup.
        /// </summary>
        private bool isMultigroupPopupOpen = false;
        private Patient patientData = new Patient();
        /// <summary>
        /// Holds the row found by the last DeleteButton_Click.
        /// </summary>
        private object rowtodelete;
        /// <summary>
        /// Zero-based page index; the label shows it plus one.
        /// </summary>
        private int _currentPage = 0;
        private const int PageSize = 8; // Set the desired page size
        /// <summary>
        /// Set by Read and CheckBox_CheckedAll from the loaded count; PreviousPage and NextPage
        /// only read it.
        /// </summary>
        private int totalPage;
        /// <summary>
        /// Number of ticked rows shown in SelectedCountTxt; CheckCount and CheckBox_CheckedAll
        /// change it and Read sets it back to 0.
        /// </summary>
        public int num = 0;

        private DataTable dt = null;

        public PatientUC()
        {
            InitializeComponent();

            emptyGridTextBlock = MyDataGrid.FindControl<TextBlock>("EmptyGridTextBlock");
            emptyGridTextBlock.IsVisible = false;
            // Any group change reloads the list, so the page goes back to 1 and all ticks are
            // cleared.
            GroupViewCombo.SelectionChanged += (_, _) => Read();

            // No group is selected yet, so GetPatientsForGroup gets null and every patient is
            // loaded.
            Read(); //Initial

        }

        /// <summary>
        /// Fills GroupViewCombo from the Groups table with "General" put first; picking any entry,
        /// "General" included, filters on that exact GroupName.
        /// </summary>
        public void GroupView(object sender, RoutedEventArgs e)
        {
            using (DataContext context = new DataContext())
            {
                GroupNames = context.Groups.ToList();
                Console.WriteLine(GroupNames);
            }

            List<string> groups = GroupNames.Select(p => p.GroupName).ToList();
            groups.Insert(0, "General");
            GroupViewCombo.ItemsSource = groups;
        }

        // To Delete multible Records
        public async void MultideleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation through ShowPopupMessage; the blank Window made here is closed
            // as soon as the answer comes back.
            var mainWindow = new Window();
            mainWindow.IsEnabled = false;
            mainWindow.IsVisible = true;
            var result = await ShowPopupMessage("Do you confirm to delete ?", showPatientPopup: true);
            mainWindow.Close();
            if (result == MessageBox.MessageBoxResult.Yes)
            {
                mainWindow.IsEnabled = true;
                // Ids come from the isSelected flags across the whole loaded list, so ticked rows
                // on other pages are included.
                List<Patient> dbpat = DatabasePatients;
                List<int> idlist = new List<int>();
                if (dbpat != null)
                {
                    foreach (Patient pat in dbpat)
                    {
                        if (pat.isSelected == true)
                        {
                            idlist.Add(pat.Id);
                        }
                    }
                }
                using (DataContext context = new DataContext())
                {

                    // Each stored patient whose Id was ticked is found again, removed and saved
                    // one at a time, then its photo, named after PatientId, is removed from
                    // Photos/.
                    List<Patient> dbpats = context.Patients.ToList();
                    if (dbpats != null)
                    {
                        foreach (Patient pat in dbpats)
                        {
                            foreach (int id in idlist)
                            {
                                if (pat.Id == id)
                                {
                                    var rowtodleete = context.Patients.Where(r => r.Id == id).FirstOrDefault();
                                    var patid = rowtodleete.PatientId;
                                    if (rowtodleete != null)
                                    {
                                        context.Patients.Equals(rowtodleete);
                                        context.Remove(rowtodleete);
                                        context.SaveChanges();
                                    }
                                    var filename = patid + ".jpg";
                                    var path = "Photos/";
                                    DeleteJpgFile(filename, path);
                                }
                            }
                        }
                    }
                    Read();
                }
            }
            else if (result == MessageBox.MessageBoxResult.No)
            {
                Console.WriteLine("Sorry... Can't delete");
            }
            // Runs after Yes and after No alike, so the panel gets a freshly loaded PatientUC
            // either way.
            gotorefresh(sender);
        }

        //To change group for Multiple records
        public void MultigroupBtn_Click(object sender, RoutedEventArgs e)
        {
            // The ticked Ids are gathered before the open-popup check and handed to the popup
            // together with the clicked sender.
            List<Patient> dbpat = DatabasePatients;
            List<int> idlist = new List<int>();
            if (dbpat != null)
            {
                foreach (Patient pat in dbpat)
                {
                    if (pat.isSelected == true)
                    {
                        idlist.Add(pat.Id);
                    }
                }
            }

            if (isMultigroupPopupOpen)
            {
                // If popup is already open, do nothing
                return;
            }
            // Open the popup window
            isMultigroupPopupOpen = true;
            MultigroupBtn.IsEnabled = false;
            var mainWindow = this.VisualRoot as Window;
            var multigroupPopup = new MultigroupPopup();
            multigroupPopup.getGroupsupdating(idlist, sender);
            // The button stays disabled and the flag stays set until the popup closes.
            multigroupPopup.Closed += (s, args) =>
            {
                isMultigroupPopupOpen = false;
                MultigroupBtn.IsEnabled = true;
            };
            multigroupPopup.ShowDialog(mainWindow);
        }

        /// <summary>
        /// Sets GroupName to newGroupname on every patient in idlists after a Yes/No prompt;
        /// senderold is used by gotorefresh to find D_MasterWindow.
        /// </summary>
        public async void getGroupsChange(string newGroupname, List<int> idlists, object senderold)
        {
            var mainWindow = new Window();
            mainWindow.IsVisible = true;
            var result = await MessageBox.Show(mainWindow, "Do you confirm to update ?", "Warning", MessageBox.MessageBoxButtons.YesNo);
            mainWindow.Close();
            if (result == MessageBox.MessageBoxResult.Yes)
            {
                List<int> idlist = idlists;
                Console.WriteLine(idlist.Count);
                using (DataContext context = new DataContext())
                {

                    List<Patient> dbpats = context.Patients.ToList();
                    if (dbpats != null)
                    {
                        foreach (Patient pat in dbpats)
                        {
                            foreach (int id in idlist)
                            {
                                if (pat.Id == id)
                                {
                                    var recordToUpdate = context.Patients.Where(r => r.Id == id).FirstOrDefault();
                                    if (recordToUpdate != null)
                                    {
                                        // Each record is changed and saved on its own, so an
                                        // update ends after as many saves as matching Ids.
                                        recordToUpdate.GroupName = newGroupname;
                                        Console.WriteLine(recordToUpdate.GroupName);
                                        context.SaveChanges();
                                    }
                                }
                            }
                        }
                    }
                    Read();
                }
            }
            else if (result == MessageBox.MessageBoxResult.No)
            {
                Console.WriteLine("Sorry... Can't update");
            }
            // Reload and panel swap run whatever the answer was.
            Read();
            gotorefresh(senderold);
        }


        /// <summary>
        /// Hands the box's new state to CheckCount; a null state counts as unchecked.
        /// </summary>
        public void CheckBoxSingle_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked;
            var checkBox = (CheckBox)sender;
            if (checkBox.IsChecked == true)
            {
                isChecked = true;
                CheckCount(isChecked);
            }
            else
            {
                isChecked = false;
                CheckCount(isChecked);
            }
        }

        /// <summary>
        /// Keeps num in step with single ticks. Ticking raises num, and once it equals the loaded
        /// count the header box is ticked too (with 3 patients, the third tick gives num 3 and
        /// checks chkSelectAll); any untick lowers num and clears the header box.
        /// </summary>
        private void CheckCount(bool isChecked)
        {
            if (isChecked)
            {
                num++;
                if (num == DatabasePatients.Count)
                {
                    chkSelectAll.IsChecked = true;
                }
            }
            else
            {
                num--;
                if (chkSelectAll.IsChecked == true)
                {
                    chkSelectAll.IsChecked = false;
                }
            }

            SelectedCountTxt.Content = num;
        }


        //To check all Records in a page
        private void CheckBox_CheckedAll(object sender, RoutedEventArgs e)
        {
            // Reloads the current group, then sets IsSelected on every loaded patient, on all
            // pages; num steps up to the count or down to 0, e.g. 10 patients with num 2 end at
            // num 10 when checked.
            var myDataGrid = this.FindControl<DataGrid>("MyDataGrid");
            var myCheckBox = myDataGrid.FindControl<CheckBox>("chkSelectAll");
            using (DataContext context = new DataContext())
            {
                string GroupViewName = (string)GroupViewCombo.SelectedItem;
                // The reload puts new patient objects in DatabasePatients, so ticks held only on
                // the old objects are dropped.
                DatabasePatients = GetPatientsForGroup(context, GroupViewName);
                var checkBox = (CheckBox)sender;
                if (checkBox.IsChecked == true)
                {
                    // checkbox is checked, perform your action here
                    foreach (Patient patient in DatabasePatients)
                    {
                        patient.IsSelected = true;
                        if (num < DatabasePatients.Count) num++;
                    }
                    SelectedCountTxt.Content = num;
                }
                else if (checkBox.IsChecked == false)
                {
                    // checkbox is unchecked, perform your action here
                    foreach (Patient patient in DatabasePatients)
                    {
                        patient.IsSelected = false;
                        if (num > 0) num--;
                    }

                    SelectedCountTxt.Content = num;
                }
                // The grid is bound again to the current page so its boxes show the new flags, and
                // totalPage is worked out again.
                if (DatabasePatients.Count > 0)
                {
                    MyDataGrid.ItemsSource = GetPage(_currentPage);
                    this.totalPage = (DatabasePatients.Count / PageSize) + 1;
                    pageNumberLBL.Content = "Page " + (_currentPage + 1).ToString() + "/" + this.totalPage.ToString();
                }
            }
        }

        public DateTime TryParseDateTime(string dateString)
        { // Date and time formats used in the dataset
            // Day-month-year formats in 12-hour form with AM/PM and in 24-hour form, each with and
            // without seconds; h and H also accept single-digit hours.
            string[] dateFormats = new string[]{ "dd-MM-yyyy h:mm tt", "dd-MM-yyyy hh:mm tt", "dd-MM-yyyy H:mm",
                "dd-MM-yyyy HH:mm", "dd-MM-yyyy h:mm:ss tt", "dd-MM-yyyy hh:mm:ss tt",
                "dd-MM-yyyy H:mm:ss", "dd-MM-yyyy HH:mm:ss" };
            if (DateTime.TryParseExact(dateString, dateFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out DateTime parsedDate))
            {
                return parsedDate;
            }
            // DateTime.MinValue stands for any string that matches none of the formats under the
            // invariant culture.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Steps back one page and turns nxtpage on again; on page 0 it turns off PagearrowLBL
        /// instead.
        /// </summary>
        public void PreviousPage(object sender, RoutedEventArgs args)
        {
            // Move to the previous page
            if (_currentPage > 0)
            {
                nxtpage.IsEnabled = true;
                _currentPage--;
                MyDataGrid.ItemsSource = GetPage(_currentPage);
                int tpage = _currentPage + 1;
                pageNumberLBL.Content = "Page " + tpage.ToString() + "/" + this.totalPage.ToString();
            }
            else
            {
                PagearrowLBL.IsEnabled = false;
            }
        }

        /// <summary>
        /// Turns PagearrowLBL back on, then moves forward only while the current page is below
        /// totalPage - 1; with 3 pages, a click on index 2 stays there and disables nxtpage. The
        /// label is refreshed in both cases.
        /// </summary>
        public void NextPage(object sender, RoutedEventArgs args)
        {
            // Move to the next page
            PagearrowLBL.IsEnabled = true;
            Console.WriteLine(this.totalPage);
            Console.WriteLine(_currentPage);
            if (_currentPage < this.totalPage - 1)
            {
                _currentPage++;
                Console.WriteLine(GetPage(_currentPage));
                MyDataGrid.ItemsSource = GetPage(_currentPage);
            }
            else
            {
                nxtpage.IsEnabled = false;
            }
            int tpage = _currentPage + 1;
            pageNumberLBL.Content = "Page " + tpage.ToString() + "/" + this.totalPage.ToString();
        }

        /// <summary>
        /// Replaces this list in panel1 with a new D_NewPatientUC, passing null where
        /// Edit_Button_Click passes the row's Tag.
        /// </summary>
        public void AddPatientButton_Click(object sender, RoutedEventArgs args)
        {
            var control = (Control)sender;
            var mainWindow = control.GetVisualRoot() as D_MasterWindow;
            var panel1 = mainWindow.FindControl<Panel>("panel1");

            var existingPatientUC = panel1.Children.OfType<PatientUC>().FirstOrDefault();
            if (existingPatientUC != null)
            {
                panel1.Children.Remove(existingPatientUC);
            }
            D_NewPatientUC ncc = new D_NewPatientUC();
            ncc.PatientDetailsForEdit(null);
            panel1.Children.Add(ncc);
            ncc.Focus();
        }

        /// <summary>
        /// Opens one modal NewGroupWindow over the owning window; the button stays disabled until
        /// that window closes.
        /// </summary>
        public void OnPatientGroupClick(object sender, RoutedEventArgs args)
        {
            if (isPopupOpen)
            {
                // If popup is already open, do nothing
                return;
            }
            // Open the popup window
            isPopupOpen = true;
            PatientGroupBtn.IsEnabled = false;
            var mainWindow = this.VisualRoot as Window;
            var popup = new NewGroupWindow();
            popup.Closed += (s, e) =>
            {
                isPopupOpen = false;
                PatientGroupBtn.IsEnabled = true;
            };
            popup.ShowDialog(mainWindow);
        }

        private void MyDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When the list is empty the grid is bound to the empty page 0 and the message is shown;
        /// otherwise the message is hidden.
        /// </summary>
        private void CheckGridEmpty(List<Patient> DatabasePatients)
        {
            bool isGridEmpty = false;
            if (!(DatabasePatients.Count > 0))
            {
                isGridEmpty = true;
            }
            if (isGridEmpty)
            {
                MyDataGrid.ItemsSource = GetPage(0);
            }
            emptyGridTextBlock.IsVisible = isGridEmpty;
        }
        /// <summary>
        /// Returns the first 10 characters of a string at least 10 long (a 16-character input gives
        /// its first 10); shorter, null or empty input gives string.Empty.
        /// </summary>
        private static string GetDateFromString(string importDate)
        {
            if (!string.IsNullOrEmpty(importDate) && importDate.Length >= 10)
            {
                return importDate.Substring(0, 10);
            }

            return string.Empty;
        }

        /// <summary>
        /// Page n covers items n*8 to n*8+7, e.g. page 2 skips 16 and takes the next 8; a page past
        /// the end is empty.
        /// </summary>
        private IEnumerable<Patient> GetPage(int pageNumber)
        {
            // Retrieve the subset of data for the specified page number
            return DatabasePatients.Skip(pageNumber * PageSize).Take(PageSize);
        }

        /// <summary>
        /// The clicked button's Tag holds the patient key given to PatientDetailsForEdit; the edit
        /// view is added to panel1 without removing this list, and any exception is only written to
        /// the console.
        /// </summary>
        public void Edit_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                {
                    var control = (Control)sender;
                    var mainWindow = control.GetVisualRoot() as D_MasterWindow;
                    var panel1 = mainWindow.FindControl<Panel>("panel1");
                    D_NewPatientUC newPatient = new D_NewPatientUC();
                    Button btn = (Button)sender;
                    String param = btn.Tag.ToString();
                    if (param != null)
                    {
                        newPatient.PatientDetailsForEdit(param);
                    }
                    panel1.Children.Add(newPatient);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public async Task<MessageBox.MessageBoxResult> ShowPopupMessage(string message, bool showPatientPopup = false)
        {
            // Runs on the UI thread at MaxValue priority and returns the Yes/No answer from a box
            // titled "Delete" owned by this control's window.
            return await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var msgbox = new MessageBox();

                if (this.VisualRoot is Window parentWindow)
                {
                    var result = await MessageBox.Show(parentWindow, message, "Delete", MessageBox.MessageBoxButtons.YesNo);

                    parentWindow.Closing += (_, _) =>
                    {
                        msgbox.Close();
                    };

                    if (showPatientPopup)
                    {
                    }
                    return result;
                }
                else
                {
                    // Without an owning window an error box is shown and Cancel is returned, which
                    // the callers treat as neither Yes nor No.
                    MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                    return MessageBox.MessageBoxResult.Cancel; //not cool, cancel for nothing found dude!
                }
            },priority: DispatcherPriority.MaxValue);
        }

        /// <summary>
        /// Deletes one patient after confirmation; the button's Tag is matched against PatientId,
        /// not against Id.
        /// </summary>
        public async void DeleteButton_Click(object sender, RoutedEventArgs args)
        {
            var mainWindow = new Window();
            mainWindow.IsVisible = true;
            var result = await ShowPopupMessage("Are you sure you want to delete?", showPatientPopup: true);
            mainWindow.Close();
            if (result == MessageBox.MessageBoxResult.Yes)
            {
                var button = (Button)sender;
                var id = button.Tag.ToString();
                using (DataContext context = new DataContext())
                {
                    rowtodelete = context.Patients.Where(row => row.PatientId == id).FirstOrDefault();
                    if (rowtodelete != null)
                    {
                        context.Patients.Equals(rowtodelete);
                        context.Remove(rowtodelete);
                        context.SaveChanges();
                    }
                    // The photo is removed even when no row matched, since the file name comes
                    // straight from the Tag.
                    var filename = id + ".jpg";
                    var path = "Photos/";
                    DeleteJpgFile(filename, path);
                }
                Read();
                // The count is taken again from the IsSelected flags of the list Read has just
                // loaded.
                int selectedCount = DatabasePatients.Count(p => p.IsSelected == true);
                SelectedCountTxt.Content = selectedCount;
            }
            else if (result == MessageBox.MessageBoxResult.No)
            {
                Console.WriteLine("Sorry... Can't delete");
            }
        }

        /// <summary>
        /// Joins path and filename, deletes the file if it is there, and logs either outcome.
        /// </summary>
        public void DeleteJpgFile(string filename, string path)
        {
            var imagePath = Path.Combine(path, filename);
            if (File.Exists(imagePath))
            {
                File.Delete(imagePath);
                Console.WriteLine(imagePath + " has been deleted.");
            }
            else
            {
                Console.WriteLine(imagePath + " does not exist.");
            }
        }

        /// <summary>
        /// Opens a D_PatientProfileUC for the selected row's Id in place of this list; with no
        /// selected row nothing happens.
        /// </summary>
        private void myDataGridRow_Tapped(object sender, RoutedEventArgs e)
        {
            var selectedRow = MyDataGrid.SelectedItem;
            if (selectedRow != null)
            {
                var row = (Patient)selectedRow;

                var control = (Control)sender;
                var mainWindow = control.GetVisualRoot() as D_MasterWindow;
                var panel1 = mainWindow.FindControl<Panel>("panel1");
                var existingPatientUC = panel1.Children.OfType<PatientUC>().FirstOrDefault();
                if (existingPatientUC != null)
                {
                    panel1.Children.Remove(existingPatientUC);
                }
                var profileUC = new D_PatientProfileUC();
                profileUC.ReadPatientDetails(row.Id);
                panel1.Children.Add(profileUC);
                profileUC.Focus();

            }
        }

        /// <summary>
        /// Same as a single tap, but opens a PatientProfileUC instead.
        /// </summary>
        private void myDataGridRow_DoubleTapped(object sender, RoutedEventArgs e)
        {
            var selectedRow = MyDataGrid.SelectedItem;
            if (selectedRow != null)
            {
                var row = (Patient)selectedRow;

                var control = (Control)sender;
                var mainWindow = control.GetVisualRoot() as D_MasterWindow;
                var panel1 = mainWindow.FindControl<Panel>("panel1");
                var existingPatientUC = panel1.Children.OfType<PatientUC>().FirstOrDefault();
                if (existingPatientUC != null)
                {
                    panel1.Children.Remove(existingPatientUC);
                }
                var profileUC = new PatientProfileUC();
                profileUC.ReadPatientDetails(row.Id);
                panel1.Children.Add(profileUC);
                profileUC.Focus();
            }
        }

        /// <summary>
        /// Loads the patients of the group chosen in GroupViewCombo (every patient while none is
        /// chosen) and shows the first page.
        /// </summary>
        public void Read()
        {
            using (DataContext context = new DataContext())
            {
                DatabasePatients = GetPatientsForGroup(context, (string)GroupViewCombo.SelectedItem);
            }
            _currentPage = 0;
            // Integer division plus one, e.g. 20 patients give 20/8 = 2, plus 1 = 3 pages.
            this.totalPage = (DatabasePatients.Count / PageSize) + 1;
            MyDataGrid.ItemsSource = GetPage(_currentPage);
            pageNumberLBL.Content = "Page 1/" + this.totalPage.ToString();
            // Runs after the grid is bound so that an empty list shows the message.
            CheckGridEmpty(DatabasePatients);
            // A fresh list has no ticked rows.
            num = 0;
            SelectedCountTxt.Content = num;
            chkSelectAll.IsChecked = false;
        }

        /// <summary>
        /// A null groupName means no filter; ToList runs the query at once, so the result can still
        /// be used after the context is disposed.
        /// </summary>
        public List<Patient> GetPatientsForGroup(DataContext context, string groupName)
        {
            return context.Patients.Where(p => groupName == null || p.GroupName == groupName).ToList();
        }

        public List<string> People { get; set; }

        // Current search result
        public List<Patient> SearchResult { get; private set; }

        /// <summary>
        /// Puts a fresh, reloaded PatientUC in panel1 in place of the list there and resets the
        /// tick count. senderold must sit inside D_MasterWindow.
        /// </summary>
        public void gotorefresh(object senderold)
        {
            var control = (Control)senderold;
            var mainWindow = control.GetVisualRoot() as D_MasterWindow;
            var panel1 = mainWindow.FindControl<Panel>("panel1");
            var existingPatientUC = panel1.Children.OfType<PatientUC>().FirstOrDefault();
            if (existingPatientUC != null)
            {
                panel1.Children.Remove(existingPatientUC);
            }
            // The new control loads its own list before it is added; this instance is reloaded
            // too.
            PatientUC ucNewPatient = new PatientUC();
            ucNewPatient.Read();
            panel1.Children.Add(ucNewPatient);
            Read();
            panel1.BringIntoView();
            Read();
            num = 0;
        }
    }
}
