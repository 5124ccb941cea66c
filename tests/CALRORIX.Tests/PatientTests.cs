/*
 * Drives the patient screens headlessly against the real database: the list in the main window,
 * the add and edit forms, the profile's Edit, and the older NewPatientUC and NewPatientWindow
 * forms. The static helpers store rows, open and fill forms, and read back ids. Every test calls
 * Dialogs.Start and then checks Dialogs.Texts for the exact messages shown. Most tests also
 * re-read the database through a fresh DataContext and check the Photos folder. Unique and Phone
 * share one counter, so the groups, patient ids and phone numbers made in a run do not repeat.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace CALRORIX.Tests
{
    public class PatientTests
    {
        /// <summary>
        /// Starts from the tick count instead of zero, so ids from separate runs that share one
        /// database are unlikely to meet. Unique and Phone both advance it.
        /// </summary>
        private static int seq = Environment.TickCount % 100000;

        /// <summary>
        /// Pre-increments the counter, so if seq is 4211, Unique("G") gives "G4212" and the next
        /// call gives "G4213".
        /// </summary>
        internal static string Unique(string prefix) => prefix + (++seq);

        /// <summary>
        /// Each list view needs a Groups row, so tests call this before showing a list for a new
        /// group name.
        /// </summary>
        internal static void AddGroup(string name)
        {
            using var c = new DataContext();
            c.Groups.Add(new Group { GroupName = name, Description = "t" });
            c.SaveChanges();
        }

        /// <summary>
        /// Saves a fixed patient ("Ann Lee", Chennai, age 36, 60 kg) under the group, then copies
        /// the sample picture to Photos/&lt;id&gt;.jpg, overwriting any file already there. The
        /// returned entity is the one SaveChanges stored, so tests read its generated Id
        /// afterwards.
        /// </summary>
        internal static Patient Store(string group, string dob = "01-01-1990")
        {
            string pid = Unique("T");
            var p = new Patient { FirstName = "Ann", LastName = "Lee", PatientId = pid, GroupName = group, Gender = "Female", Dob = dob, City = "Chennai", Age = 36, Weight = 60, PatientImage = "Photos/" + pid + ".jpg" };
            using (var c = new DataContext()) { c.Patients.Add(p); c.SaveChanges(); }
            Directory.CreateDirectory("Photos");
            File.Copy("BELBENEX/uppicture.jpg", p.PatientImage, true);
            return p;
        }

        /// <summary>
        /// Reads straight from the database with a new context, so the result shows what was
        /// committed, not what a grid shows.
        /// </summary>
        internal static string[] Ids(string group)
        {
            using var c = new DataContext();
            return c.Patients.Where(p => p.GroupName == group).Select(p => p.PatientId).ToArray();
        }

        /// <summary>
        /// Counts the rows bound to the grid at the moment, which is the current page, not the
        /// whole group.
        /// </summary>
        private static int Rows(PatientUC list) => ((IEnumerable<Patient>)list.MyDataGrid.ItemsSource).Count();

        // The main window showing the list of one group; a Groups row makes GroupViewCombo offer it.
        internal static (D_MasterWindow, PatientUC) ShowList(string group)
        {
            // The group row must exist before the list loads, or the combo cannot select it.
            AddGroup(group);
            var window = new D_MasterWindow();
            window.Show();
            var list = new PatientUC();
            window.panel1.Children.Add(list);
            // The list is pumped once it is in the window, and again after the group is chosen.
            // The assertions then read the grid as it stands after that selection.
            Dialogs.Pump();
            list.GroupViewCombo.SelectedItem = group;
            Dialogs.Pump();
            return (window, list);
        }

        /// <summary>
        /// Every field is filled with a valid value, so each test changes only the one value it
        /// checks. GroupCombo is left for the caller. The phones and weight are parameters because
        /// the invalid-form tests need equal phones or a low weight.
        /// </summary>
        private static D_NewPatientUC OpenFilledForm(string group, string pid, string phone1, string phone2, string weight)
        {
            var (window, list) = ShowList(group);
            Dialogs.Click(Dialogs.Find(list, "Add Patient"));
            // Add Patient puts the form into panel1, and Single also checks that only one form is
            // there.
            var form = window.panel1.Children.OfType<D_NewPatientUC>().Single();
            (form.FirstnameText.Text, form.LastnameText.Text, form.PatientidText.Text) = ("John", "Smith", pid);
            form.MaleRadio.IsChecked = true;
            // Born forty years and three days ago, so the birthday has passed this year and the
            // form should show age 40.
            form.DobText.SelectedDate = new DateTimeOffset(DateTime.Today.AddYears(-40).AddDays(-3));
            (form.HeightText.Text, form.WeightText.Text) = ("175", weight);
            // The form computes BMI when the height and weight boxes lose focus, so those events
            // are raised by hand after the text is set.
            form.HeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            form.WeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            (form.AddressText.Text, form.PostcodeText.Text, form.EmailText.Text) = ("12 Main Road", "600001", pid + "@example.com");
            (form.Phone1Text.Text, form.Phone2Text.Text) = (phone1, phone2);
            return form;
        }

        // The profile a double tap opens (PatientProfileUC), and the form its Edit opens.
        private static D_NewPatientUC EditInProfile(D_MasterWindow window, int id)
        {
            // Builds the profile directly and loads it by the database Id instead of
            // double-tapping a row. Only the Edit path from the profile is needed.
            var profile = new PatientProfileUC();
            profile.ReadPatientDetails(id);
            window.panel1.Children.Add(profile);
            Dialogs.Pump();
            Dialogs.Click(Dialogs.Find(profile, "Edit"));
            return window.panel1.Children.OfType<D_NewPatientUC>().Single();
        }

        /// <summary>
        /// Always ten characters. With seq at 4212 it gives "9" + "000004213" = "9000004213". The
        /// counter moves, so two calls in a row never match.
        /// </summary>
        private static string Phone() => "9" + (++seq).ToString().PadLeft(9, '0');

        // A message box's throwaway owner window is closed once the box is answered.
        private static void Call(object form, string handler, object sender = null) =>
            form.GetType().GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new[] { sender, null });

        [AvaloniaFact]
        public void ListShowsEightPerPageWithPagingAndEmptyText()
        {
            // Start is called first in each test, so Texts holds only the messages raised by that
            // test.
            Dialogs.Start();
            string group = Unique("G"), empty = Unique("G");
            // Ten patients at eight per page make two pages: eight on page 1 and two on page 2.
            for (int i = 0; i < 10; i++) Store(group);
            AddGroup(empty);
            var (_, list) = ShowList(group);

            Assert.Equal((8, "Page 1/2", false), (Rows(list), list.pageNumberLBL.Content, list.EmptyGridTextBlock.IsVisible));
            Dialogs.Click(list.nxtpage);
            Assert.Equal((2, "Page 2/2"), (Rows(list), list.pageNumberLBL.Content));
            // PagearrowLBL is the control that goes back a page, so it returns to the first eight
            // rows.
            Dialogs.Click(list.PagearrowLBL);
            Assert.Equal((8, "Page 1/2"), (Rows(list), list.pageNumberLBL.Content));

            // The second group has a Groups row but no patients, so the grid empties and the
            // empty-text block appears.
            list.GroupViewCombo.SelectedItem = empty;
            Dialogs.Pump();
            Assert.Equal((0, true), (Rows(list), list.EmptyGridTextBlock.IsVisible));
        }

        [AvaloniaFact]
        public void AddSavesThePatientWithItsPhotoAgeAndBmi()
        {
            Dialogs.Start();
            // An absolute path outside Photos, so the check below shows the picture was copied
            // under the patient id instead of kept under its own name.
            string group = Unique("G"), pid = Unique("N"), photo = Path.GetFullPath(pid + "-chosen.jpg");
            var form = OpenFilledForm(group, pid, Phone(), Phone(), "72");
            form.GroupCombo.SelectedItem = group;
            File.Copy("BELBENEX/uppicture.jpg", photo);
            // The file picker's result: UploadButton_Click keeps the chosen path in selectedF.
            typeof(D_NewPatientUC).GetField("selectedF", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, photo);
            // Age 40 comes from the DOB set in OpenFilledForm. BMI is 72 / 1.75² = 72 / 3.0625 =
            // 23.51.
            Assert.Equal(("40", "23.51"), (form.AgeText.Text, form.BmiText.Text));

            Dialogs.Click(form.SaveButton);

            // Texts holds only the success message, so no validation message came up first.
            Assert.Equal(new[] { "New record added" }, Dialogs.Texts);
            using (var c = new DataContext())
            {
                var p = c.Patients.Single(x => x.PatientId == pid);
                // The stored image path is built from the patient id, not from the chosen file's
                // name.
                Assert.Equal((group, 40, 23.51f, 72f, "Photos/" + pid + ".jpg"), (p.GroupName, p.Age, p.BMI, p.Weight, p.PatientImage));
            }
            Assert.True(File.Exists("Photos/" + pid + ".jpg"));
            // After the save, the form's parent panel gets a fresh list. Last takes the newest
            // one, which must already include the new patient.
            var shown = ((Panel)form.Parent).Children.OfType<PatientUC>().Last();
            Assert.Contains(shown.DatabasePatients, p => p.PatientId == pid);
            GroupTests.BlankWindowsClosed();
        }

        [AvaloniaTheory]
        [InlineData("required", "Enter all required fields")]
        [InlineData("weight", "Weight should be at least 30 kg.")]
        [InlineData("phones", "Phone 1 and Phone 2 \n cannot have the same number.")]
        [InlineData("postcode", "Invalid Postcode")]
        [InlineData("email", "Invalid email address format.")]
        public void AddRefusesAnInvalidFormAndSavesNothing(string fault, string message)
        {
            Dialogs.Start();
            string group = Unique("G"), phone = Phone();
            // The fault name selects which single input is made invalid: a duplicate phone 2, or a
            // weight of 20 kg, which is below the 30 kg floor.
            var form = OpenFilledForm(group, Unique("V"), phone, fault == "phones" ? phone : Phone(), fault == "weight" ? "20" : "72");
            form.GroupCombo.SelectedItem = group;
            // A single space must count as an empty required field.
            if (fault == "required") form.LastnameText.Text = " ";
            // Four digits instead of six.
            if (fault == "postcode") form.PostcodeText.Text = "6001";
            // An address with no domain after the @.
            if (fault == "email") form.EmailText.Text = "john@";

            Dialogs.Click(form.SaveButton);

            // Exactly one message, so each fault stops the save at its own check before any later
            // check runs.
            Assert.Equal(new[] { message }, Dialogs.Texts);
            Assert.Empty(Ids(group));
            // The photo is not written when the save is refused.
            Assert.False(File.Exists("Photos/" + form.PatientidText.Text + ".jpg"));
            GroupTests.BlankWindowsClosed();
        }

        [AvaloniaTheory]
        [InlineData("Yes", "Madurai")]
        [InlineData("No", "Chennai")]
        public void EditChangesThePatientOnlyAfterYes(string answer, string city)
        {
            // The answer passed to Start is the reply the update confirmation should get. "No"
            // must leave the city as Chennai.
            Dialogs.Start(answer);
            string group = Unique("G");
            var stored = Store(group);
            var (window, list) = ShowList(group);

            // Find with the patient id picks that row's Edit button, not another row's.
            Dialogs.Click(Dialogs.Find(list, "Edit", stored.PatientId));
            var form = window.panel1.Children.OfType<D_NewPatientUC>().Single();
            // The stored DOB string "01-01-1990" must reach the date picker as 1 January 1990.
            Assert.Equal(("Ann", new DateTime(1990, 1, 1)), (form.FirstnameText.Text, form.DobText.SelectedDate.Value.Date));
            form.CityText.Text = "Madurai";
            Dialogs.Click(form.SaveButton);

            Assert.Equal(new[] { "Do You want to update?" }, Dialogs.Texts);
            GroupTests.BlankWindowsClosed();
            using var c = new DataContext();
            var p = c.Patients.Single(x => x.Id == stored.Id);
            // The DOB string and image path must be stored unchanged after an edit, whatever the
            // answer. Only the city depends on the answer.
            Assert.Equal((city, "Ann", "01-01-1990", stored.PatientImage), (p.City, p.FirstName, p.Dob, p.PatientImage));
        }

        [AvaloniaFact]
        public void DeleteOnARowRemovesThatPatientAndItsPhoto()
        {
            Dialogs.Start();
            string group = Unique("G");
            Patient gone = Store(group), kept = Store(group);
            var (_, list) = ShowList(group);

            Dialogs.Click(Dialogs.Find(list, "Delete", gone.PatientId));

            Assert.Equal(new[] { "Are you sure you want to delete?" }, Dialogs.Texts);
            Assert.Equal(new[] { kept.PatientId }, Ids(group));
            // Only the deleted patient's picture is removed. The other row's file stays.
            Assert.Equal((false, true), (File.Exists(gone.PatientImage), File.Exists(kept.PatientImage)));
            // The grid is refreshed after the delete and shows only the remaining row.
            Assert.Equal(1, Rows(list));
        }

        [AvaloniaFact]
        public void MultiDeleteRemovesExactlyTheTickedPatients()
        {
            Dialogs.Start();
            string group = Unique("G");
            var stored = new[] { Store(group), Store(group), Store(group) };
            var (_, list) = ShowList(group);

            // Only checkboxes bound to a Patient are rows, so the header box is skipped. Setting
            // IsChecked does not raise Click, so Click is raised by hand for the list's handler to
            // count the tick.
            foreach (var box in list.MyDataGrid.GetVisualDescendants().OfType<CheckBox>().Where(b => b.DataContext is Patient p && p.Id != stored[1].Id))
            {
                box.IsChecked = true;
                box.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            // Two of the three rows are ticked, so the count label shows 2.
            Assert.Equal(2, list.SelectedCountTxt.Content);
            Dialogs.Click(Dialogs.Find(list, "Delete Selected"));

            Assert.Equal(new[] { "Do you confirm to delete ?" }, Dialogs.Texts);
            // The unticked middle patient is the only one left, and its picture survives.
            Assert.Equal(new[] { stored[1].PatientId }, Ids(group));
            Assert.Equal((false, true), (File.Exists(stored[0].PatientImage), File.Exists(stored[1].PatientImage)));
        }

        [AvaloniaFact]
        public void EditOfAPatientWithoutADobKeepsItsDetails()
        {
            Dialogs.Start();
            // An empty DOB string checks that both edit paths load and save a patient whose date
            // cannot be read.
            var stored = Store(Unique("G"), "");
            var (window, list) = ShowList(stored.GroupName);
            // The profile's Edit must still fill the form, for example the city, when there is no
            // DOB.
            Assert.Equal("Chennai", EditInProfile(window, stored.Id).CityText.Text);

            Dialogs.Click(Dialogs.Find(list, "Edit", stored.PatientId));
            // The form opened from the profile is still in the panel, so Last takes the one opened
            // from the list.
            var form = window.panel1.Children.OfType<D_NewPatientUC>().Last();
            form.WeightText.Text = "65";
            Dialogs.Click(form.SaveButton);

            using var c = new DataContext();
            var p = c.Patients.Single(x => x.Id == stored.Id);
            // Only the weight changes. The city and image path survive the save.
            Assert.Equal(("Chennai", 65f, stored.PatientImage), (p.City, p.Weight, p.PatientImage));
        }

        [AvaloniaFact]
        public void LeavingAnEmptyLastNameShowsItsMessage()
        {
            Dialogs.Start();
            var (window, list) = ShowList(Unique("G"));
            Dialogs.Click(Dialogs.Find(list, "Add Patient"));
            var form = window.panel1.Children.OfType<D_NewPatientUC>().Single();

            // A blank last name raises its message on losing focus alone, without any save.
            form.LastnameText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            Dialogs.Pump();

            Assert.Equal(new[] { "Please enter the Last Name" }, Dialogs.Texts);
        }

        [AvaloniaFact]
        public void SaveAndImportImportsNothingWhenACheckStopsTheSaveThenFilesItUnderTheNewPatient()
        {
            Dialogs.Start();
            string group = Unique("G"), pid = Unique("S");
            // WriteCard prepares the card that Save & Import reads for this patient id, and the
            // flag lets the import go ahead once the save succeeds.
            D_MasterWindow.driveLetterCopy = ImportTests.WriteCard(pid);
            D_MasterWindow.areRequiredFilesPresent = true;
            // The weight of 20 kg makes the first save fail its weight check.
            var form = OpenFilledForm(group, pid, Phone(), Phone(), "20");
            form.GroupCombo.SelectedItem = group;
            // The import count is taken before the click, so the check below shows the failed save
            // imported nothing.
            int imports = new DataContext().ImportTable.Count();

            Dialogs.Click(Dialogs.Find(form, "Save & Import"));
            // Save & Import reports its messages through a wait, so the test polls Texts instead
            // of checking right after the click.
            ImportTests.WaitFor(() => Dialogs.Texts.Contains("Weight should be at least 30 kg"));
            Dialogs.Pump();
            Assert.Equal(imports, new DataContext().ImportTable.Count());

            form.WeightText.Text = "65";
            // Focus is lost again so the form recomputes from the new weight before the second
            // attempt.
            form.WeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            Dialogs.Click(Dialogs.Find(form, "Save & Import"));
            ImportTests.WaitFor(() => Dialogs.Texts.Contains("Data Import has been completed successfully"));

            using var c = new DataContext();
            int id = c.Patients.Single(p => p.PatientId == pid).Id;
            // The import is filed under the patient's database Id, which is looked up from the
            // text id just saved.
            Assert.Single(c.ImportTable.Where(i => i.PatientId == id));
        }

        [AvaloniaFact]
        public void ChangeGroupAndEditOfferTheGeneralGroupFirst()
        {
            Dialogs.Start();
            var stored = Store(Unique("G"));
            var (window, list) = ShowList(stored.GroupName);
            // Only one row exists, so Single finds its checkbox. The button below works on the
            // ticked rows.
            list.MyDataGrid.GetVisualDescendants().OfType<CheckBox>().Single(b => b.DataContext is Patient).IsChecked = true;

            Dialogs.Click(list.MultigroupBtn);
            var popup = Dialogs.Opened.OfType<MultigroupPopup>().Single();
            // Index 0 is expected to be the General group, per the test's name, in both the popup
            // and the view combo.
            popup.GroupComboBox.SelectedIndex = 0;
            Dialogs.Click(Dialogs.Find(popup, "OK"));
            // Confirming the popup puts a new list in the panel, so Last takes the one now shown.
            var shown = window.panel1.Children.OfType<PatientUC>().Last();
            shown.GroupViewCombo.SelectedIndex = 0;
            Dialogs.Pump();

            Assert.Contains(shown.DatabasePatients, p => p.Id == stored.Id);
            // The edit form must then show General for the moved patient.
            Assert.Equal("General", EditInProfile(window, stored.Id).GroupCombo.SelectedItem);
        }

        [AvaloniaFact]
        public void GroupViewChangeClearsTheTicks()
        {
            Dialogs.Start();
            string group = Unique("G");
            Store(group);
            Store(group);
            var (_, list) = ShowList(group);
            foreach (var box in list.MyDataGrid.GetVisualDescendants().OfType<CheckBox>().Where(b => b.DataContext is Patient))
            {
                box.IsChecked = true;
                box.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            // Ticking every row also sets the select-all box.
            Assert.Equal((2, true), ((int)list.SelectedCountTxt.Content, list.chkSelectAll.IsChecked == true));

            // Switching to another group view must reset both the count and the select-all box.
            list.GroupViewCombo.SelectedIndex = 0;
            Dialogs.Pump();

            Assert.Equal((0, false), ((int)list.SelectedCountTxt.Content, list.chkSelectAll.IsChecked == true));
        }
    
        [AvaloniaTheory]
        [InlineData("Save")]
        [InlineData("Save & Import")]
        public void AddRefusesAnAgeInWordsWithoutAPhotoThenSavesWithBlankOptionalFields(string button)
        {
            Dialogs.Start();
            // With no card set, Save & Import has nothing to import, so both buttons should act
            // like a plain save here.
            D_MasterWindow.driveLetterCopy = null;
            string group = Unique("G"), pid = Unique("B");
            var form = OpenFilledForm(group, pid, Phone(), "", "72");
            form.GroupCombo.SelectedItem = group;
            (form.AgeText.Text, form.PostcodeText.Text, form.HeightText.Text) = ("forty", "", "");
            // Losing focus on the now-empty height lets the form drop the BMI it computed from 175
            // cm.
            form.HeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));

            Dialogs.Click(Dialogs.Find(form, button));
            Assert.Equal(new[] { "Enter all required fields" }, Dialogs.Texts);
            // The refused attempt leaves no photo file.
            Assert.False(File.Exists("Photos/" + pid + ".jpg"));

            form.AgeText.Text = "40";
            Dialogs.Click(Dialogs.Find(form, button));
            Assert.Contains("New record added", Dialogs.Texts);
            using var c = new DataContext();
            var p = c.Patients.Single(x => x.PatientId == pid);
            // Blank optional fields are stored as zero: postcode 0, phone 2 0L, height 0 and BMI
            // 0. The weight stays 72.
            Assert.Equal((40, 0, 0L, 0f, 0f, 72f), (p.Age, p.Postcode, p.Phone2, p.Height, p.BMI, p.Weight));
            GroupTests.BlankWindowsClosed();
        }

        [AvaloniaFact]
        public void BothFormsKeepADecimalWeightAndCountAgeInCalendarYears()
        {
            Dialogs.Start();
            var (window, list) = ShowList(Unique("G"));
            Dialogs.Click(Dialogs.Find(list, "Add Patient"));
            var form = window.panel1.Children.OfType<D_NewPatientUC>().Single();
            var old = new NewPatientUC();
            window.panel1.Children.Add(old);
            Dialogs.Pump();
            // Born forty years ago plus three days, so the birthday is still three days off and
            // both forms must give 39, not 40.
            var born = new DateTimeOffset(DateTime.Today.AddYears(-40).AddDays(3));

            (form.HeightText.Text, form.WeightText.Text, form.DobText.SelectedDate) = ("175", "72.5", born);
            form.HeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            form.WeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            (old.HeightText.Text, old.WeightText.Text, old.DobText.SelectedDate) = ("175", "72.5", born);
            // The older form's handlers are called directly with nulls, in the same order as the
            // focus events raised on the newer form.
            old.Height_enter(null, null);
            old.Weight_enter(null, null);
            old.Datepicker_selected(old.DobText, null);

            // 72.5 keeps its decimal and gains the " kg" suffix. BMI is 72.5 / 3.0625 = 23.673…,
            // shown as 23.67.
            Assert.Equal(("39", "72.5 kg", "23.67"), (form.AgeText.Text, form.WeightText.Text, form.BmiText.Text));
            Assert.Equal(("39", "72.5 kg", "23.67"), (old.AgeText.Text, old.WeightText.Text, old.BmiText.Text));
        }

        // NewPatientUC, the older form: its boxes keep a whole postcode and phone, an age in words or
        // a low weight on Save & Import leaves no photo and imports nothing, and a save without a
        // BMI goes through.
        [AvaloniaFact]
        public void OlderFormKeepsWholeNumbersAndSavesWithoutABmi()
        {
            Dialogs.Start();
            D_MasterWindow.driveLetterCopy = null;
            string pid = Unique("U");
            var (window, _) = ShowList(Unique("G"));
            var form = new NewPatientUC();
            // Null is the value used here to prepare the form for a new patient.
            form.PatientDetailsForEdit(null);
            window.panel1.Children.Add(form);
            Dialogs.Pump();
            (form.FirstnameText.Text, form.LastnameText.Text, form.PatientidText.Text, form.AgeText.Text) = ("John", "Smith", pid, "forty");
            form.MaleRadio.IsChecked = true;
            (form.PostcodeText.Text, form.Phone1Text.Text, form.HeightText.Text, form.WeightText.Text, form.BmiText.Text) = ("600001", Phone(), "", "72 kg", "");
            // The handlers are private and are invoked by reflection with the box as sender. A
            // six-digit postcode and a ten-digit phone must come through unchanged.
            Call(form, "PostcodeTextBox_TextChanged", form.PostcodeText);
            Call(form, "Phone1TextBox_TextChanged", form.Phone1Text);
            Assert.Equal(("600001", 10), (form.PostcodeText.Text, form.Phone1Text.Text.Length));

            // With the age still "forty", the first Save gives the required-fields message.
            Dialogs.Click(form.SaveButton);
            (form.AgeText.Text, form.WeightText.Text) = ("40", "20 kg");
            // Save & Import is called through reflection with a 20 kg weight, so the weight check
            // gives the second message.
            Call(form, "SaveimportButton_Click");
            Dialogs.Pump();
            // Both refusals appear in order, and neither leaves a photo behind.
            Assert.Equal(new[] { "Enter all required fields", "Weight should be at least 30 kg" }, Dialogs.Texts);
            Assert.False(File.Exists("Photos/" + pid + ".jpg"));

            form.WeightText.Text = "72 kg";
            Dialogs.Click(form.SaveButton);
            Assert.Equal("New record added", Dialogs.Texts.Last());
            using var c = new DataContext();
            var p = c.Patients.Single(x => x.PatientId == pid);
            // The weight text "72 kg" is stored as 72, and the blank BMI is stored as 0.
            Assert.Equal((600001, 0f, 72f), (p.Postcode, p.BMI, p.Weight));
            GroupTests.BlankWindowsClosed();
        }

        // NewPatientWindow, the oldest form: age in calendar years, BMI waits for an empty partner
        // box, a value that does not convert leaves no photo behind, and a patient without a chosen
        // photo is saved.
        [AvaloniaFact]
        public void OldestFormSavesWithoutAPhotoAfterAFailedValue()
        {
            Dialogs.Start();
            string pid = Unique("W");
            var window = new NewPatientWindow();
            window.Show();
            (window.FirstnameText.Text, window.LastnameText.Text, window.PatientidText.Text) = ("John", "Smith", pid);
            window.DobText.SelectedDate = new DateTimeOffset(DateTime.Today.AddYears(-40).AddDays(3));
            // Setting the date fills the age at once: one day short of forty birthdays gives 39.
            Assert.Equal("39", window.AgeText.Text);
            (window.HeightText.Text, window.WeightText.Text) = ("175", "");
            window.HeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            window.WeightText.Text = "72";
            window.WeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            (window.PostcodeText.Text, window.Phone1Text.Text, window.Phone2Text.Text) = ("", Phone(), Phone());

            Dialogs.Click(Dialogs.Find(window, "Save"));
            Assert.False(File.Exists("Photos/" + pid + ".jpg"));

            window.PostcodeText.Text = "600001";
            Dialogs.Click(Dialogs.Find(window, "Save"));
            using var c = new DataContext();
            var p = c.Patients.Single(x => x.PatientId == pid);
            // No picture was chosen, yet the saved row points at Photos/<id>.jpg and that file
            // exists.
            Assert.Equal(("Photos/" + pid + ".jpg", 72f), (p.PatientImage, p.Weight));
            Assert.True(File.Exists("Photos/" + pid + ".jpg"));
        }

        // Deletes on the list close the plain windows they open; a multi-delete leaves one list in the main window.
        [AvaloniaFact]
        public void DeletesLeaveOneListAndNoBlankWindow()
        {
            string group = Unique("G");
            Patient row = Store(group), ticked = Store(group);
            var (window, list) = ShowList(group);
            // Start comes after the list is shown, and the messages checked below come from the
            // two deletes.
            Dialogs.Start();

            Dialogs.Click(Dialogs.Find(list, "Delete", row.PatientId));
            // After the row delete, only the ticked patient's checkbox is left to find.
            var box = list.MyDataGrid.GetVisualDescendants().OfType<CheckBox>().Single(b => b.DataContext is Patient p && p.Id == ticked.Id);
            box.IsChecked = true;
            box.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dialogs.Click(Dialogs.Find(list, "Delete Selected"));

            Assert.Equal(new[] { "Are you sure you want to delete?", "Do you confirm to delete ?" }, Dialogs.Texts);
            Assert.Empty(Ids(group));
            // The multi-delete replaces the list with a new one, and Single checks that only one
            // list is in the panel.
            Assert.NotSame(list, window.panel1.Children.OfType<PatientUC>().Single());
            GroupTests.BlankWindowsClosed();
        }
    }
}
