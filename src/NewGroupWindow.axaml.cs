/*
 * Manages groups in a window. It loads all groups from the database, numbers them and shows them
 * five per page in a data grid, and lets the user add, edit and delete them. Read is the one place
 * the grid is filled, and every save or delete reloads through it, which sends the grid back to
 * page one. The selection fields and selectedRow are shared state: a grid selection or a row's
 * edit button fills them, AddButton_Click checks selectedRow to choose between creating and
 * updating, and clearboxes resets them after a save. Names and descriptions are checked for blanks
 * and, on focus loss, stripped to letters, digits and whitespace.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using Avalonia.Markup.Xaml;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using System.Text.RegularExpressions;

namespace CALRORIX;
public partial class NewGroupWindow : Window
{
    /// <summary>
    /// Number of grid pages, set by Read as the group count divided by PageSize and rounded up;
    /// NextPage and the page label rely on it.
    /// </summary>
    private int totalPage;
    /// <summary>
    /// Read counts pages by PageSize, and GetPage cuts them by it.
    /// </summary>
    private const int PageSize = 5;
    /// <summary>
    /// All groups as last loaded by Read, newest Id first; GetPage slices this list.
    /// </summary>
    public List<Group> DatabaseGroups { get; set; }
    public List<Patient> DatabasePatients { get; set; }
    /// <summary>
    /// Id, name and description of the group being edited, filled from a grid selection or a row's
    /// edit button and reset to 0 and empty by clearboxes. UpdateGroup uses the id to find the
    /// record and the name to skip the group's own name in its duplicate check.
    /// </summary>
    public int selectedgId;
    public string selectedgName;
    public string selectedgdescrip;
    /// <summary>
    /// When not null, the next Add click updates this group instead of creating a new one.
    /// </summary>
    public Group selectedRow;
    public NewGroupWindow()
    {
        InitializeComponent();

        // Fills the grid as soon as the window is built, so it opens on page one.
        Read();
    }
    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Any key press in a text box enables the Add button.
    /// </summary>
    private void Textbox_Tapped(object sender, KeyEventArgs e)
    {
        AddButton.IsEnabled = true;
    }

    private void Textbox_doubleTapped(object sender, RoutedEventArgs e)
    {
        AddButton.IsEnabled = true;
    }


    /// <summary>
    /// Saves the edited name and description to the record whose Id is selectedgId, after making
    /// sure no other group already uses the name.
    /// </summary>
    private async Task UpdateGroup()
    {
        string groupName = GroupnameText.Text.Trim();
        string description = DescriptionText.Text.Trim();

        using (DataContext context = new DataContext())
        {
            // Get all group names from the database
            List<string> allGroupNames = context.Groups.Select(g => g.GroupName).ToList();

            // Check if the entered group name matches any existing group names
            string existingGroup = allGroupNames.FirstOrDefault(name => name.Equals(groupName, StringComparison.OrdinalIgnoreCase) && name != selectedgName);

            // The match ignores case but skips a name equal to selectedgName, so keeping the
            // group's own name passes. For example, editing "Alpha" and leaving its name unchanged
            // is allowed, while renaming it to "beta" clashes if a group "Beta" exists.
            if (existingGroup != null)
            {
                // Group name already exists, display error message
                Window mainWindow = new Window { IsVisible = true };
                // A throwaway visible window serves as owner of the message box and is closed once
                // the box is dismissed; every message in this class follows the same pattern.
                await MessageBox.Show(mainWindow, "Group name already exists", "Information", MessageBox.MessageBoxButtons.Ok);
                mainWindow.Close();
            }
            else
            {
                // Group name is unique, proceed with updating
                var recordToUpdate = context.Groups.FirstOrDefault(r => r.Id == selectedgId);
                // If no record has that Id, nothing is saved and no message is shown.
                if (recordToUpdate != null)
                {
                    recordToUpdate.GroupName = groupName;
                    recordToUpdate.Description = description;

                    // The record is tracked by this context, so setting its properties and saving
                    // writes the update.
                    await context.SaveChangesAsync();

                    // Read reloads the grid so the new values show. Then clearboxes drops the
                    // selection so the next Add click creates a group.
                    Read();
                    clearboxes();

                    Window mainWindow = new Window { IsVisible = true };
                    await MessageBox.Show(mainWindow, "Group updated successfully", "Information", MessageBox.MessageBoxButtons.Ok);
                    mainWindow.Close();
                }
            }
        }
    }


    /// <summary>
    /// Both fields must hold non-whitespace text before anything is saved. Otherwise only the first
    /// blank field is reported, name before description.
    /// </summary>
    private async void AddButton_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(GroupnameText.Text) && !string.IsNullOrWhiteSpace(DescriptionText.Text))
        {
            // selectedRow is set by a grid selection or an edit button, so its presence picks
            // update over create.
            if (selectedRow == null)
            {
                // Add new group
                await createGroup();
            }
            else
            {
                // Update existing group
                await UpdateGroup();
            }
        }
        else if (string.IsNullOrWhiteSpace(GroupnameText.Text))
        {
            GroupnameEnter();
        }
        else if (string.IsNullOrWhiteSpace(DescriptionText.Text))
        {
            DescriptionEnter();
        }
    }

    public int num = 0;
    /// <summary>
    /// Loads every group ordered by Id descending, numbers them, shows page one and recomputes the
    /// page count.
    /// </summary>
    private void Read()
    {
        using (DataContext c = new DataContext())
        {
            DatabaseGroups = c.Groups.OrderByDescending(g => g.Id).ToList();

            if (DatabaseGroups.Count > 0)
            {
                // Update the SerialNo for each group
                for (int x = 0; x < DatabaseGroups.Count; x++)
                {
                    // SerialNo is display order, not the Id. The newest group gets 1, and the
                    // numbers are rebuilt on each reload, so gaps left by deletes close up.
                    DatabaseGroups[x].SerialNo = x + 1;
                }
                if (DatabaseGroups.Count > 0)
                {
                    // The grid goes back to the first page, so the page number and the next arrow do too.
                    _currentPage = 0;
                    nxtpage.IsEnabled = true;
                    MyDataGrid.ItemsSource = GetPage(0);
                    // The page count rounds up. 12 groups give 12 / 5 = 2 with remainder 2, so 3
                    // pages; 10 groups give exactly 2.
                    if (DatabaseGroups.Count % PageSize == 0)
                    {
                        totalPage = DatabaseGroups.Count / PageSize;
                    }
                    else
                    {
                        totalPage = (DatabaseGroups.Count / PageSize) + 1;
                    }
                    pageNumberLBL.Content = "Page " + ((_currentPage + 1).ToString()) + "/" + totalPage.ToString();
                }
            }
            else
            {
                // With no groups, the grid is emptied and redrawn, and the label shows just 1.
                MyDataGrid.ItemsSource = null;
                MyDataGrid.InvalidateVisual();
                pageNumberLBL.Content = "1";
            }
        }
    }
    private int _currentPage = 0;
    /// <summary>
    /// Keeps each Group's IsSelected flag in step with the grid. Deselected items are cleared
    /// first, then the first selected item is flagged and copied into the selection fields.
    /// </summary>
    private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        foreach (var removedItem in e.RemovedItems)
        {
            if (removedItem is Group removedGroup)
            {
                removedGroup.IsSelected = false;
            }
        }
        if (MyDataGrid.SelectedItems.Count > 0)
        {
            // Get the first selected item
            if (MyDataGrid.SelectedItems[0] is Group selectedGroup)
            {
                selectedGroup.IsSelected = true;

                selectedRow = (Group)MyDataGrid.SelectedItem;
                if (selectedRow != null)
                {
                    selectedgId = selectedRow.Id;
                    selectedgName = selectedRow.GroupName;
                    selectedgdescrip = selectedRow.Description;

                }
            }
        }
        else
        {
            // With nothing selected, the fields reset as in clearboxes, but the text boxes keep
            // their contents.
            selectedRow = null;
            selectedgId = 0;
            selectedgName = string.Empty;
            selectedgdescrip = string.Empty;
        }
    }

    /// <summary>
    /// Steps back one page and re-enables the next arrow. On the first page it disables
    /// PagearrowLBL instead.
    /// </summary>
    public void PreviousPage(object sender, RoutedEventArgs args)
    {


        if (_currentPage > 0)
        {
            nxtpage.IsEnabled = true;
            _currentPage--;
            if (GetPage(_currentPage).Any())
            {
                MyDataGrid.ItemsSource = GetPage(_currentPage);
                pageNumberLBL.Content = "Page " + ((_currentPage + 1).ToString()) + "/" + totalPage.ToString();
            }
            else
            {
                _currentPage--;
                MyDataGrid.ItemsSource = GetPage(_currentPage);
                pageNumberLBL.Content = "Page " + ((_currentPage + 1).ToString()) + "/" + totalPage.ToString();
            }
        }
        else
        {
            PagearrowLBL.IsEnabled = false;
        }

    }
    /// <summary>
    /// Returns the slice for a zero-based page. Page 2 skips 10 groups and takes up to 5, so with
    /// 12 groups it yields the 11th and 12th.
    /// </summary>
    private IEnumerable<Group> GetPage(int pageNumber)
    {
        return DatabaseGroups.Skip(pageNumber * PageSize).Take(PageSize);
    }
    /// <summary>
    /// Re-enables the previous arrow, then advances one page unless already on the last one (index
    /// totalPage - 1). On the last page it disables the next arrow instead. The label is refreshed
    /// either way.
    /// </summary>
    public void NextPage(object sender, RoutedEventArgs args)
    {
        PagearrowLBL.IsEnabled = true;
        Console.WriteLine(totalPage);
        Console.WriteLine(_currentPage);
        if (_currentPage < totalPage - 1)
        {
            _currentPage++;
            MyDataGrid.ItemsSource = GetPage(_currentPage);
        }
        else
        {
            nxtpage.IsEnabled = false;

        }
        pageNumberLBL.Content = "Page " + ((_currentPage + 1).ToString()) + "/" + totalPage.ToString();

    }

    /// <summary>
    /// Inserts a new group after a case-insensitive check that no existing group has the name, so
    /// "alpha" is refused when "Alpha" exists.
    /// </summary>
    private async Task createGroup()
    {
        string groupName = GroupnameText.Text.Trim();
        string description = DescriptionText.Text.Trim();
        using (DataContext context = new DataContext())
        {
            // Get all group names from the database
            List<string> allGroupNames = context.Groups.Select(g => g.GroupName).ToList();

            // Check if the entered group name matches any existing group names
            string existingGroup = allGroupNames.FirstOrDefault(name => name.Equals(groupName, StringComparison.OrdinalIgnoreCase));

            if (existingGroup != null)
            {
                // Group name already exists, display error message
                Window mainWindow1 = new Window { IsVisible = true };
                await MessageBox.Show(mainWindow1, "Group name already exists", "Information", MessageBox.MessageBoxButtons.Ok);
                mainWindow1.Close();
            }
            else
            {
                // Group name is unique, proceed with adding the new group
                Group group = new Group
                {
                    GroupName = groupName,
                    Description = description,
                    DateCreated = DateTime.Today.ToString("d")
                };

                // DateCreated is stored as today's date in the current culture's short date
                // format. After saving, the grid reloads and the inputs clear.
                context.Groups.Add(group);
                await context.SaveChangesAsync();

                Read();
                clearboxes();

                Window mainWindow = new Window { IsVisible = true };
                await MessageBox.Show(mainWindow, "New group created", "Information", MessageBox.MessageBoxButtons.Ok);
                mainWindow.Close();
            }
        }
    }

    /// <summary>
    /// Empties both inputs and drops the selection, so the next Add click creates a new group.
    /// </summary>
    public void clearboxes()
    {
        GroupnameText.Clear();
        DescriptionText.Clear();

        selectedRow = null;
        selectedgId = 0;
        selectedgName = string.Empty;
        selectedgdescrip = string.Empty;
    }

    /// <summary>
    /// Each row's button is bound to its Group through DataContext. The group is loaded into the
    /// now editable text boxes and becomes selectedRow, so the next Add click updates it.
    /// </summary>
    private async void CallButton_Click(object sender, RoutedEventArgs e)
    {
        // Get the sender (the button that was clicked)
        Button button = (Button)sender;

        // Access the corresponding Group instance using the DataContext of the button
        Group selectedGroup = (Group)button.DataContext;
        if (selectedGroup != null)
        {
            selectedgId = selectedGroup.Id;
            selectedgName = selectedGroup.GroupName;
            selectedgdescrip = selectedGroup.Description;

            GroupnameText.IsReadOnly = false;
            DescriptionText.IsReadOnly = false;
            GroupnameText.Text = selectedgName;
            DescriptionText.Text = selectedgdescrip;

            selectedRow = selectedGroup;
        }
        else
        {
            Window mainWindow1 = new Window { IsVisible = true };
            await MessageBox.Show(mainWindow1, "Unable to update the group.", "Information", MessageBox.MessageBoxButtons.Ok);
            mainWindow1.Close();
        }
    }



    /// <summary>
    /// AddButton_Click calls this when the name is blank, and it then shows the "Enter the group
    /// name" message.
    /// </summary>
    public async void GroupnameEnter()
    {
        string newText = GroupnameText.Text;

        TextBox textBox = new TextBox();
        textBox.Text = GroupnameText.Text;

        string grouptextname = GroupnameText.Text;

        if (!string.IsNullOrWhiteSpace(newText))
        {
            // Remove spaces from the text
            newText = newText.Trim();

            if (!Regex.IsMatch(newText, @"^[a-zA-Z0-9\s]*$"))
            {
                // If not, remove invalid characters from the input text
                newText = Regex.Replace(newText, @"[^a-zA-Z0-9\s]", "");

                // Update the text of the textbox
                textBox.Text = newText;

                // Place the cursor at the end of the text
                textBox.CaretIndex = newText.Length;
            }
        }
        else
        {
            if (string.IsNullOrWhiteSpace(grouptextname))
            {
                Window mainWindow3 = new Window { IsVisible = true };
                await MessageBox.Show(mainWindow3, "Enter the group name", "Validation Error", MessageBox.MessageBoxButtons.Ok);
                mainWindow3.Close();
                return;
            }
        }
    }

    /// <summary>
    /// AddButton_Click calls this when the description is blank, and it then shows the "Enter the
    /// description" message.
    /// </summary>
    public async void DescriptionEnter()
    {
        // Remove spaces from the input text
        string newText = DescriptionText.Text;

        TextBox textBox = new TextBox();
        textBox.Text = DescriptionText.Text;

        string descriptiontextname = DescriptionText.Text;

        if (!string.IsNullOrWhiteSpace(newText))
        {
            // Remove spaces from the text
            newText = newText.Trim();

            if (!Regex.IsMatch(newText, @"^[a-zA-Z0-9\s]*$"))
            {
                // If not, remove invalid characters from the input text
                newText = Regex.Replace(newText, @"[^a-zA-Z0-9\s]", "");

                // Update the text of the textbox
                textBox.Text = newText;

                // Place the cursor at the end of the text
                textBox.CaretIndex = newText.Length;
            }
        }
        else
        {
            if (string.IsNullOrWhiteSpace(descriptiontextname))
            {
                Window mainWindow3 = new Window { IsVisible = true };
                await MessageBox.Show(mainWindow3, "Enter the description", "Validation Error", MessageBox.MessageBoxButtons.Ok);
                mainWindow3.Close();
                return;
            }
        }
    }


    /// <summary>
    /// Runs when the name box loses focus. It trims the text and, if anything other than letters,
    /// digits and whitespace remains, strips those characters, writes the result back and moves the
    /// caret to the end. For example, " Team-A! " becomes "TeamA". Text that only needed trimming
    /// is not written back, since the box is updated only when characters are removed.
    /// </summary>
    public void GroupnameFocusLost(object sender, RoutedEventArgs e)
    {
        TextBox textBox = (TextBox)sender;

        // Remove spaces from the input text
        string newText = textBox.Text;

        if (newText != null)
        {
            // Remove spaces from the text
            newText = newText.Trim();

            if (!Regex.IsMatch(newText, @"^[a-zA-Z0-9\s]*$"))
            {
                // If not, remove invalid characters from the input text
                newText = Regex.Replace(newText, @"[^a-zA-Z0-9\s]", "");

                // Update the text of the textbox
                textBox.Text = newText;

                // Place the cursor at the end of the text
                textBox.CaretIndex = newText.Length;
            }
        }
    }

    /// <summary>
    /// Deletes the row's group after a Yes/No confirmation, using a fresh context, then reloads the
    /// grid, which returns it to page one.
    /// </summary>
    private async void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var group = (Group)button.DataContext;

        if (group != null)
        {
            var confirmationWindow = new Window { IsVisible = true };
            var result = await MessageBox.Show(confirmationWindow, "Do you confirm to Delete ?", "Delete", MessageBox.MessageBoxButtons.YesNo);
            confirmationWindow.Close();

            // Any answer other than Yes leaves the group untouched.
            if (result == MessageBox.MessageBoxResult.Yes)
            {
                using (var context = new DataContext())
                {
                    context.Groups.Remove(group);
                    context.SaveChanges();
                    Read();
                }
            }
        }
        else
        {
            Window mainWindow1 = new Window { IsVisible = true };
            await MessageBox.Show(mainWindow1, "Unable to delete the group.", "Information", MessageBox.MessageBoxButtons.Ok);
            mainWindow1.Close();
        }
    }

    /// <summary>
    /// Applies the same cleanup as GroupnameFocusLost to the description box.
    /// </summary>
    public void DescriptionFocusLost(object sender, RoutedEventArgs e)
    {
        TextBox textBox = (TextBox)sender;

        // Remove spaces from the input text
        string newText = textBox.Text;

        if (newText != null)
        {
            // Remove spaces from the text
            newText = newText.Trim();

            if (!Regex.IsMatch(newText, @"^[a-zA-Z0-9\s]*$"))
            {
                // If not, remove invalid characters from the input text
                newText = Regex.Replace(newText, @"[^a-zA-Z0-9\s]", "");

                // Update the text of the textbox
                textBox.Text = newText;

                // Place the cursor at the end of the text
                textBox.CaretIndex = newText.Length;
            }
        }
    }
}
