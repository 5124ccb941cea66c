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
    /// <summary>
    /// Answers the program's message boxes as a user would: records each text and clicks the
    /// button named in Reply (the only button when the box has one). Also keeps other windows
    /// that open, such as MultigroupPopup.
    /// </summary>
    internal static class Dialogs
    {
        public static readonly List<string> Texts = new();
        public static readonly List<Window> Opened = new();
        public static string Reply = "Yes";

        static Dialogs()
        {
            Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) =>
            {
                Opened.Add(w);
                if (w is not MessageBox box) return;
                Texts.Add(box.FindControl<TextBlock>("Text").Text);
                var buttons = box.FindControl<StackPanel>("Buttons").Children.OfType<Button>().ToList();
                var button = buttons.Count == 1 ? buttons[0] : buttons.First(b => b.Content.ToString().Trim() == Reply);
                Dispatcher.UIThread.Post(() => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)));
            });
        }

        public static void Start(string reply = "Yes")
        {
            Reply = reply;
            Texts.Clear();
            Opened.Clear();
            // The program's own culture (Program.cs): dates are written and read as dd-MM-yyyy.
            var culture = new CultureInfo("en-US");
            culture.DateTimeFormat.ShortDatePattern = "dd-MM-yyyy";
            CultureInfo.CurrentCulture = culture;
        }

        public static void Pump()
        {
            for (int i = 0; i < 20; i++) Dispatcher.UIThread.RunJobs();
        }

        public static void Click(Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Pump();
        }

        public static Button Find(Visual root, string content, object tag = null) =>
            root.GetVisualDescendants().OfType<Button>().First(b => content.Equals(b.Content) && (tag == null || tag.Equals(b.Tag)));
    }

    public class PatientTests
    {
        private static int seq = Environment.TickCount % 100000;

        private static string Unique(string prefix) => prefix + (++seq);

        private static Patient Store(string group, string pid = null)
        {
            pid ??= Unique("T");
            var p = new Patient { Title = "Mr.", FirstName = "Ann", LastName = "Lee", PatientId = pid, GroupName = group, Gender = "Female", Dob = "01-01-1990", City = "Chennai", Age = 36, Weight = 60, PatientImage = "Photos/" + pid + ".jpg" };
            using (var c = new DataContext()) { c.Patients.Add(p); c.SaveChanges(); }
            Directory.CreateDirectory("Photos");
            File.Copy("BELBENEX/uppicture.jpg", p.PatientImage, true);
            return p;
        }

        /// <summary>The main window with the patient list of one group (a Groups row, so GroupViewCombo offers it).</summary>
        private static (D_MasterWindow, PatientUC) ShowList(string group)
        {
            using (var c = new DataContext()) { c.Groups.Add(new Group { GroupName = group, Description = "t" }); c.SaveChanges(); }
            var window = new D_MasterWindow();
            window.Show();
            var list = new PatientUC();
            window.panel1.Children.Add(list);
            Dialogs.Pump();
            list.GroupViewCombo.SelectedItem = group;
            Dialogs.Pump();
            return (window, list);
        }

        private static D_NewPatientUC OpenAddForm(D_MasterWindow window, PatientUC list)
        {
            Dialogs.Click(Dialogs.Find(list, "Add Patient"));
            return window.panel1.Children.OfType<D_NewPatientUC>().Single();
        }

        private static void Fill(D_NewPatientUC form, string pid, string phone1, string phone2, string weight)
        {
            form.FirstnameText.Text = "John";
            form.LastnameText.Text = "Smith";
            form.PatientidText.Text = pid;
            form.MaleRadio.IsChecked = true;
            form.DobText.SelectedDate = new DateTimeOffset(DateTime.Today.AddYears(-40).AddDays(-3));
            form.HeightText.Text = "175";
            form.HeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            form.WeightText.Text = weight;
            form.WeightText.RaiseEvent(new RoutedEventArgs(InputElement.LostFocusEvent));
            form.AddressText.Text = "12 Main Road";
            form.PostcodeText.Text = "600001";
            form.Phone1Text.Text = phone1;
            form.Phone2Text.Text = phone2;
            form.EmailText.Text = pid + "@example.com";
        }

        private static string Phone() => "9" + (++seq).ToString().PadLeft(9, '0');

        [AvaloniaFact]
        public void ListShowsEightPerPageWithPagingAndEmptyText()
        {
            Dialogs.Start();
            string group = Unique("G"), empty = Unique("G");
            for (int i = 0; i < 10; i++) Store(group);
            using (var c = new DataContext()) { c.Groups.Add(new Group { GroupName = empty, Description = "t" }); c.SaveChanges(); }
            var (window, list) = ShowList(group);

            Assert.Equal(8, ((IEnumerable<Patient>)list.MyDataGrid.ItemsSource).Count());
            Assert.Equal("Page 1/2", list.pageNumberLBL.Content);
            Assert.False(list.EmptyGridTextBlock.IsVisible);
            Dialogs.Click(list.nxtpage);
            Assert.Equal(2, ((IEnumerable<Patient>)list.MyDataGrid.ItemsSource).Count());
            Assert.Equal("Page 2/2", list.pageNumberLBL.Content);
            Dialogs.Click(list.PagearrowLBL);
            Assert.Equal("Page 1/2", list.pageNumberLBL.Content);

            list.GroupViewCombo.SelectedItem = empty;
            Dialogs.Pump();
            Assert.Empty((IEnumerable<Patient>)list.MyDataGrid.ItemsSource);
            Assert.True(list.EmptyGridTextBlock.IsVisible);
            window.Close();
        }

        [AvaloniaFact]
        public void AddSavesThePatientWithItsPhotoAgeAndBmi()
        {
            Dialogs.Start();
            string group = Unique("G"), pid = Unique("N");
            var (window, list) = ShowList(group);
            var form = OpenAddForm(window, list);
            Fill(form, pid, Phone(), Phone(), "72");
            form.GroupCombo.SelectedItem = group;
            File.WriteAllBytes("/tmp/" + pid + ".jpg", File.ReadAllBytes("BELBENEX/uppicture.jpg"));
            typeof(D_NewPatientUC).GetField("selectedF", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(form, "/tmp/" + pid + ".jpg");
            Assert.Equal("40", form.AgeText.Text);
            Assert.Equal("23.51", form.BmiText.Text);

            Dialogs.Click(form.SaveButton);

            Assert.Equal(new[] { "New record added" }, Dialogs.Texts);
            using (var c = new DataContext())
            {
                var p = c.Patients.Single(x => x.PatientId == pid);
                Assert.Equal((group, 40, 23.51f, 72f, "Photos/" + pid + ".jpg"), (p.GroupName, p.Age, p.BMI, p.Weight, p.PatientImage));
            }
            Assert.True(File.Exists("Photos/" + pid + ".jpg"));
            var shown = window.panel1.Children.OfType<PatientUC>().Last();
            shown.GroupViewCombo.SelectedItem = group;
            Dialogs.Pump();
            Assert.Contains(shown.DatabasePatients, p => p.PatientId == pid);
            window.Close();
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
            string pid = Unique("V"), phone = Phone();
            var (window, list) = ShowList(Unique("G"));
            var form = OpenAddForm(window, list);
            Fill(form, pid, phone, fault == "phones" ? phone : Phone(), fault == "weight" ? "20" : "72");
            if (fault == "required") form.LastnameText.Text = " ";
            if (fault == "postcode") form.PostcodeText.Text = "6001";
            if (fault == "email") form.EmailText.Text = "john@";

            Dialogs.Click(form.SaveButton);

            Assert.Equal(new[] { message }, Dialogs.Texts);
            using (var c = new DataContext()) Assert.False(c.Patients.Any(p => p.PatientId == pid));
            Assert.False(File.Exists("Photos/" + pid + ".jpg"));
            window.Close();
        }

        [AvaloniaTheory]
        [InlineData("Yes", "Madurai")]
        [InlineData("No", "Chennai")]
        public void EditChangesThePatientOnlyAfterYes(string answer, string city)
        {
            Dialogs.Start(answer);
            string group = Unique("G");
            var stored = Store(group);
            var (window, list) = ShowList(group);

            Dialogs.Click(Dialogs.Find(list, "Edit", stored.PatientId));
            var form = window.panel1.Children.OfType<D_NewPatientUC>().Single();
            Assert.Equal("Ann", form.FirstnameText.Text);
            Assert.Equal(new DateTime(1990, 1, 1), form.DobText.SelectedDate.Value.Date);
            form.CityText.Text = "Madurai";
            Dialogs.Click(form.SaveButton);

            Assert.Equal(new[] { "Do You want to update?" }, Dialogs.Texts);
            using (var c = new DataContext())
            {
                var p = c.Patients.Single(x => x.Id == stored.Id);
                Assert.Equal((city, "Ann", "01-01-1990", "Photos/" + stored.PatientId + ".jpg"), (p.City, p.FirstName, p.Dob, p.PatientImage));
            }
            window.Close();
        }

        [AvaloniaFact]
        public void DeleteOnARowRemovesThatPatientAndItsPhoto()
        {
            Dialogs.Start();
            string group = Unique("G");
            var gone = Store(group);
            var kept = Store(group);
            var (window, list) = ShowList(group);

            Dialogs.Click(Dialogs.Find(list, "Delete", gone.PatientId));

            Assert.Equal(new[] { "Are you sure you want to delete?" }, Dialogs.Texts);
            using (var c = new DataContext())
                Assert.Equal(new[] { kept.PatientId }, c.Patients.Where(p => p.GroupName == group).Select(p => p.PatientId).ToArray());
            Assert.False(File.Exists(gone.PatientImage));
            Assert.True(File.Exists(kept.PatientImage));
            Assert.Equal(new[] { kept.PatientId }, list.DatabasePatients.Select(p => p.PatientId));
            window.Close();
        }

        [AvaloniaFact]
        public void MultiDeleteRemovesExactlyTheTickedPatients()
        {
            Dialogs.Start();
            string group = Unique("G");
            var stored = new[] { Store(group), Store(group), Store(group) };
            var (window, list) = ShowList(group);

            var boxes = list.MyDataGrid.GetVisualDescendants().OfType<CheckBox>().Where(b => b.DataContext is Patient).ToList();
            foreach (var box in boxes.Where(b => ((Patient)b.DataContext).Id != stored[1].Id))
            {
                box.IsChecked = true;
                box.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            Assert.Equal(2, list.SelectedCountTxt.Content);
            Dialogs.Click(Dialogs.Find(list, "Delete Selected"));

            Assert.Equal(new[] { "Do you confirm to delete ?" }, Dialogs.Texts);
            using (var c = new DataContext())
                Assert.Equal(new[] { stored[1].Id }, c.Patients.Where(p => p.GroupName == group).Select(p => p.Id).ToArray());
            Assert.False(File.Exists(stored[0].PatientImage));
            Assert.True(File.Exists(stored[1].PatientImage));
            window.Close();
        }
    }
}
