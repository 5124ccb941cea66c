using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Xunit;

namespace CALRORIX.Tests
{
    public class GroupTests
    {
        private static int seq = Environment.TickCount % 100000;

        private static NewGroupWindow Show()
        {
            var window = new NewGroupWindow();
            window.Show();
            Dialogs.Pump();
            return window;
        }

        private static void Save(NewGroupWindow window, string name, string description)
        {
            window.GroupnameText.Text = name;
            window.DescriptionText.Text = description;
            Dialogs.Click(window.AddButton);
        }

        private static Button RowButton(NewGroupWindow window, string content, string group) =>
            window.MyDataGrid.GetVisualDescendants().OfType<Button>()
                .First(b => content.Equals(b.Content) && ((Group)b.DataContext).GroupName == group);

        private static int Count(string name)
        {
            using var c = new DataContext();
            return c.Groups.Count(g => g.GroupName == name);
        }

        [AvaloniaFact]
        public void CreateListsTheNewGroupFiveToAPage()
        {
            Dialogs.Start();
            var window = Show();
            for (int i = 0; i < 5; i++) Save(window, "Ward " + (++seq), "Night clinic");
            string name = "Ward " + (++seq);

            Save(window, name, "Night clinic");

            Assert.Equal(Enumerable.Repeat("New group created", 6), Dialogs.Texts);
            Assert.Equal(1, Count(name));
            var page = ((IEnumerable<Group>)window.MyDataGrid.ItemsSource).ToList();
            Assert.Equal(5, page.Count);
            Assert.Equal((1, name), (page[0].SerialNo, page[0].GroupName));
            int total = window.DatabaseGroups.Count;
            Assert.Equal("Page 1/" + ((total + 4) / 5), window.pageNumberLBL.Content);
            Assert.Equal("", window.GroupnameText.Text);
            window.Close();
        }

        [AvaloniaFact]
        public void EmptyFieldsAndDuplicateNamesAreRefused()
        {
            Dialogs.Start();
            var window = Show();
            string name = "Ward " + (++seq);
            Save(window, name, "Day clinic");
            int before = window.DatabaseGroups.Count;

            Save(window, "", "");
            Save(window, name + "x", "  ");
            Save(window, name.ToUpperInvariant(), "Other");
            window.GroupnameText.Text = null;
            window.DescriptionText.Text = null;
            Dialogs.Click(window.AddButton);

            Assert.Equal(new[] { "New group created", "Enter the group name", "Enter the description", "Group name already exists", "Enter the group name" }, Dialogs.Texts);
            using (var c = new DataContext()) Assert.Equal(before, c.Groups.Count());
            window.Close();
        }

        [AvaloniaFact]
        public void RowEditRenamesTheGroup()
        {
            Dialogs.Start();
            var window = Show();
            string name = "Ward " + (++seq), other = "Ward " + (++seq);
            Save(window, other, "Other");
            Save(window, name, "Day clinic");

            Dialogs.Click(RowButton(window, "Edit", name));
            Assert.Equal(("Day clinic", name), (window.DescriptionText.Text, window.GroupnameText.Text));
            Save(window, other.ToLowerInvariant(), "Day clinic");
            Save(window, name + "b", "Late clinic");

            Assert.Equal(new[] { "New group created", "New group created", "Group name already exists", "Group updated successfully" }, Dialogs.Texts);
            Assert.Equal((0, 1, 1), (Count(name), Count(name + "b"), Count(other)));
            window.Close();
        }

        [AvaloniaTheory]
        [InlineData("Yes", 0)]
        [InlineData("No", 1)]
        public void RowDeleteRemovesTheGroupAfterYes(string answer, int left)
        {
            Dialogs.Start(answer);
            var window = Show();
            string name = "Ward " + (++seq);
            Save(window, name, "Day clinic");

            Dialogs.Click(RowButton(window, "Delete", name));

            Assert.Equal(new[] { "New group created", "Do you confirm to Delete ?" }, Dialogs.Texts);
            Assert.Equal(left, Count(name));
            Assert.Equal(left, window.DatabaseGroups.Count(g => g.GroupName == name));
            window.Close();
        }

        [AvaloniaFact]
        public void MultigroupMovesExactlyTheTickedPatients()
        {
            Dialogs.Start();
            string from = "From " + (++seq), to = "To " + (++seq);
            var groups = Show();
            Save(groups, from, "Source");
            Save(groups, to, "Target");
            groups.Close();
            var ids = new List<int>();
            using (var c = new DataContext())
            {
                for (int i = 0; i < 3; i++)
                {
                    var p = new Patient { FirstName = "Ann", LastName = "Lee", PatientId = "M" + seq + i, GroupName = from, Gender = "Female" };
                    c.Patients.Add(p);
                    c.SaveChanges();
                    ids.Add(p.Id);
                }
            }
            var window = new D_MasterWindow();
            window.Show();
            var list = new PatientUC();
            window.panel1.Children.Add(list);
            Dialogs.Pump();
            list.GroupViewCombo.SelectedItem = from;
            Dialogs.Pump();
            foreach (var box in list.MyDataGrid.GetVisualDescendants().OfType<CheckBox>().Where(b => b.DataContext is Patient p && p.Id != ids[1]))
                box.IsChecked = true;

            Dialogs.Click(list.MultigroupBtn);
            var popup = Dialogs.Opened.OfType<MultigroupPopup>().Single();
            popup.GroupComboBox.SelectedItem = to;
            Dialogs.Click(Dialogs.Find(popup, "OK"));

            Assert.Contains("Do you confirm to update ?", Dialogs.Texts);
            using (var c = new DataContext())
            {
                Assert.Equal(new[] { ids[0], ids[2] }, c.Patients.Where(p => p.GroupName == to).Select(p => p.Id).OrderBy(i => i).ToArray());
                Assert.Equal(new[] { ids[1] }, c.Patients.Where(p => p.GroupName == from).Select(p => p.Id).ToArray());
            }
            var shown = window.panel1.Children.OfType<PatientUC>().Last();
            Assert.NotSame(list, shown);
            Assert.Equal(to, shown.DatabasePatients.Single(p => p.Id == ids[0]).GroupName);
            window.Close();
        }
    }
}
