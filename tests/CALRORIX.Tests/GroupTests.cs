/*
 * Drives the group windows through headless Avalonia and checks both what they show and what the
 * database holds afterwards. Each test calls Dialogs.Start and then compares Dialogs.Texts with
 * the expected messages in order. Count and fresh DataContext instances read the stored rows apart
 * from the window's own lists, so a test sees what was really saved. Group names come from
 * PatientTests.Unique, and counts are taken per name. Most tests end by checking, through
 * BlankWindowsClosed, that the plain windows opened around message boxes were closed.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Xunit;

namespace CALRORIX.Tests
{
    public class GroupTests
    {
        private static NewGroupWindow Show()
        {
            var window = new NewGroupWindow();
            window.Show();
            Dialogs.Pump();
            return window;
        }

        /// <summary>
        /// Fills both boxes and clicks Add. In the tests below, each call yields exactly one
        /// message, whether the save succeeds or is refused.
        /// </summary>
        private static void Save(NewGroupWindow window, string name, string description)
        {
            window.GroupnameText.Text = name;
            window.DescriptionText.Text = description;
            Dialogs.Click(window.AddButton);
        }

        /// <summary>
        /// Looks through the buttons rendered in the grid's rows for one whose Content equals the
        /// text and whose row is the Group with that name. The cast runs only on buttons whose
        /// content already matched. First throws, failing the test, when no such button exists.
        /// </summary>
        private static Button RowButton(NewGroupWindow window, string content, string group) =>
            window.MyDataGrid.GetVisualDescendants().OfType<Button>()
                .First(b => content.Equals(b.Content) && ((Group)b.DataContext).GroupName == group);

        /// <summary>
        /// Reads the stored rows through a new DataContext, so the count reflects what was saved
        /// rather than what the window lists.
        /// </summary>
        private static int Count(string name)
        {
            using var c = new DataContext();
            return c.Groups.Count(g => g.GroupName == name);
        }

        /// <summary>The plain windows opened since Dialogs.Start to own or stand beside message boxes are all closed again.</summary>
        internal static void BlankWindowsClosed()
        {
            // Matches the exact type Window, so NewGroupWindow, GroupWindow, MultigroupPopup and
            // any other subclass are left out. NotEmpty ensures at least one such window was
            // opened, so the visibility check cannot pass on an empty list.
            var blank = Dialogs.Opened.Where(w => w.GetType() == typeof(Window)).ToList();
            Assert.NotEmpty(blank);
            Assert.DoesNotContain(blank, w => w.IsVisible);
        }

        [AvaloniaFact]
        public void CreateListsTheNewGroupFiveToAPage()
        {
            Dialogs.Start();
            var window = Show();
            // Five earlier saves make the new group the sixth, so the first page is full at five
            // rows and the new group must still head it.
            for (int i = 0; i < 5; i++) Save(window, PatientTests.Unique("Ward "), "Night clinic");
            string name = PatientTests.Unique("Ward ");

            Save(window, name, "Night clinic");

            Assert.Equal(Enumerable.Repeat("New group created", 6), Dialogs.Texts);
            var page = ((IEnumerable<Group>)window.MyDataGrid.ItemsSource).ToList();
            // The new group is first on page one with SerialNo 1, and the name box is emptied
            // after a successful save.
            Assert.Equal((1, 5, 1, name, ""), (Count(name), page.Count, page[0].SerialNo, page[0].GroupName, window.GroupnameText.Text));
            // The page count is the group count divided by five, rounded up: 11 groups give (11 +
            // 4) / 5 = 3, so "Page 1/3".
            Assert.Equal("Page 1/" + ((window.DatabaseGroups.Count + 4) / 5), window.pageNumberLBL.Content);
        }

        [AvaloniaFact]
        public void SavingFromTheLastPageShowsTheFirstPageAndPagesOnFromIt()
        {
            Dialogs.Start();
            var window = Show();
            // Six saves guarantee at least two pages, so there is a last page to step to.
            for (int i = 0; i < 6; i++) Save(window, PatientTests.Unique("Ward "), "Night clinic");
            while (window.nxtpage.IsEnabled) window.NextPage(null, null);
            // Stepping stops once nxtpage is disabled, which must be the last page: 12 groups give
            // (12 + 4) / 5 = 3, so "Page 3/3".
            int pages = (window.DatabaseGroups.Count + 4) / 5;
            Assert.Equal($"Page {pages}/{pages}", window.pageNumberLBL.Content);

            Save(window, PatientTests.Unique("Ward "), "Night clinic");
            // The total is recomputed after the save because one more group can add a page, as 10
            // groups fill two pages and 11 need three.
            string total = "/" + ((window.DatabaseGroups.Count + 4) / 5);
            Assert.Equal(("Page 1" + total, true), (window.pageNumberLBL.Content, window.nxtpage.IsEnabled));
            window.NextPage(null, null);

            Assert.Equal("Page 2" + total, window.pageNumberLBL.Content);
            // Page two shows groups six to ten of DatabaseGroups, in the order the window keeps
            // them.
            Assert.Equal(window.DatabaseGroups.Skip(5).Take(5), (IEnumerable<Group>)window.MyDataGrid.ItemsSource);
            BlankWindowsClosed();
        }

        // The older group window: Add with no description typed saves nothing and says nothing.
        [AvaloniaFact]
        public void GroupWindowReportsOnlyWhatItSaved()
        {
            var window = new GroupWindow();
            window.Show();
            Dialogs.Start();
            string name = PatientTests.Unique("Ward ");
            window.GroupnameText.Text = name;
            Dialogs.Click(window.AddButton);
            Assert.Equal((0, 0), (Dialogs.Texts.Count, Count(name)));

            window.GroupnameText.Text = name;
            window.DescriptionText.Text = "Day clinic";
            Dialogs.Click(window.AddButton);
            // Selecting the row and raising DoubleTapped on the grid picks the group that Rename
            // and later Delete act on.
            window.MyGroupDataGrid.SelectedItem = window.DatabaseGroups.Single(g => g.GroupName == name);
            window.MyGroupDataGrid.RaiseEvent(new RoutedEventArgs(InputElement.DoubleTappedEvent));
            ((Group)window.MyGroupDataGrid.SelectedItem).Description = "Late clinic";
            // The new description is set on the selected Group object itself rather than in a text
            // box, and Rename stores it, as the read through a fresh DataContext shows.
            Dialogs.Click(window.RenameButton);
            using (var c = new DataContext()) Assert.Equal("Late clinic", c.Groups.Single(g => g.GroupName == name).Description);
            window.MyGroupDataGrid.SelectedItem = window.DatabaseGroups.Single(g => g.GroupName == name);
            window.MyGroupDataGrid.RaiseEvent(new RoutedEventArgs(InputElement.DoubleTappedEvent));
            Dialogs.Click(window.DeleteButton);

            // This window's wording differs from NewGroupWindow's, for example "New group Created"
            // with a capital C.
            Assert.Equal(new[] { "New group Created", "Record Updated", "Do you confirm to Delete ?" }, Dialogs.Texts);
            Assert.Equal(0, Count(name));
            BlankWindowsClosed();
            window.Close();
        }

        [AvaloniaFact]
        public void EmptyFieldsAndDuplicateNamesAreRefused()
        {
            Dialogs.Start();
            var window = Show();
            string name = PatientTests.Unique("Ward ");
            Save(window, name, "Day clinic");
            // Every refused save below must leave this total unchanged.
            int before = window.DatabaseGroups.Count;

            // Each refusal gives its own message. Both fields empty gives the name message. A new
            // name with a blank-only description gives the description message. The upper-cased
            // existing name counts as a duplicate. Null texts are answered like empty ones.
            Save(window, "", "");
            Save(window, name + "x", "  ");
            Save(window, name.ToUpperInvariant(), "Other");
            window.GroupnameText.Text = null;
            window.DescriptionText.Text = null;
            Dialogs.Click(window.AddButton);

            Assert.Equal(new[] { "New group created", "Enter the group name", "Enter the description", "Group name already exists", "Enter the group name" }, Dialogs.Texts);
            using (var c = new DataContext()) Assert.Equal(before, c.Groups.Count());
            BlankWindowsClosed();
        }

        [AvaloniaFact]
        public void RowEditRenamesTheGroup()
        {
            Dialogs.Start();
            var window = Show();
            string name = PatientTests.Unique("Ward "), other = PatientTests.Unique("Ward ");
            Save(window, other, "Other");
            Save(window, name, "Day clinic");

            // Edit loads the row's name and description into the form, and the saves that follow
            // update that group instead of adding one.
            Dialogs.Click(RowButton(window, "Edit", name));
            Assert.Equal(("Day clinic", name), (window.DescriptionText.Text, window.GroupnameText.Text));
            // The lower-cased name of another group is refused as a duplicate, so the name check
            // ignores case and leaves the group under edit as it was.
            Save(window, other.ToLowerInvariant(), "Day clinic");
            Save(window, name + "b", "Late clinic");

            Assert.Equal(new[] { "New group created", "New group created", "Group name already exists", "Group updated successfully" }, Dialogs.Texts);
            // After the rename, the old name is gone, the new name is stored once, and the other
            // group is untouched.
            Assert.Equal((0, 1, 1), (Count(name), Count(name + "b"), Count(other)));
            BlankWindowsClosed();
        }

        [AvaloniaTheory]
        [InlineData("Yes", 0)]
        [InlineData("No", 1)]
        public void RowDeleteRemovesTheGroupAfterYes(string answer, int left)
        {
            // The answer given to Dialogs.Start decides the confirmation. "Yes" leaves 0 rows with
            // the name and "No" leaves 1, both in the database and in the window's DatabaseGroups.
            Dialogs.Start(answer);
            var window = Show();
            string name = PatientTests.Unique("Ward ");
            Save(window, name, "Day clinic");

            Dialogs.Click(RowButton(window, "Delete", name));

            Assert.Equal(new[] { "New group created", "Do you confirm to Delete ?" }, Dialogs.Texts);
            Assert.Equal((left, left), (Count(name), window.DatabaseGroups.Count(g => g.GroupName == name)));
            BlankWindowsClosed();
        }

        [AvaloniaFact]
        public void MultigroupMovesExactlyTheTickedPatients()
        {
            Dialogs.Start();
            string from = PatientTests.Unique("From "), to = PatientTests.Unique("To ");
            PatientTests.AddGroup(to);
            // Three patients are stored in the source group; the loop below ticks every row except
            // the second.
            var ids = Enumerable.Range(0, 3).Select(_ => PatientTests.Store(from).PatientId).ToList();
            var (window, list) = PatientTests.ShowList(from);
            // Boxes are matched by the Patient bound to their row, so only patient rows are
            // ticked.
            foreach (var box in list.MyDataGrid.GetVisualDescendants().OfType<CheckBox>().Where(b => b.DataContext is Patient p && p.PatientId != ids[1]))
                box.IsChecked = true;

            Dialogs.Click(list.MultigroupBtn);
            // Single fails if the Multigroup button opened no popup or more than one.
            var popup = Dialogs.Opened.OfType<MultigroupPopup>().Single();
            popup.GroupComboBox.SelectedItem = to;
            Dialogs.Click(Dialogs.Find(popup, "OK"));

            Assert.Contains("Do you confirm to update ?", Dialogs.Texts);
            // Only the ticked patients moved; the unticked one stays in the source group.
            Assert.Equal(new[] { ids[0], ids[2] }, PatientTests.Ids(to));
            Assert.Equal(new[] { ids[1] }, PatientTests.Ids(from));
            // The refreshed list takes the old one's place.
            var shown = window.panel1.Children.OfType<PatientUC>().Single();
            Assert.NotSame(list, shown);
            // In the new list, a moved patient's row carries the target group name.
            Assert.Equal(to, shown.DatabasePatients.Single(p => p.PatientId == ids[0]).GroupName);
            BlankWindowsClosed();
        }
    }
}
