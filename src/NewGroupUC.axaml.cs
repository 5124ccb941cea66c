/*
 * Lets the user add named groups and shows the stored groups in a grid. The constructor loads the
 * grid; the add button validates the two text boxes, rejects a name already used in any letter
 * case, saves a Group row, clears the boxes and reloads the grid.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.VisualTree;
using System.Text.RegularExpressions;

namespace CALRORIX
{
    public partial class NewGroupUC : UserControl
    {
        /// <summary>
        /// Last list loaded by Read, and what the grid is bound to when it holds rows.
        /// </summary>
        public List<Group> DatabaseGroups { get; set; }

        public NewGroupUC()
        {
            InitializeComponent();

            Read();
        }

        public void clearboxes()
        {
            GroupnameText.Clear();
            DescriptionText.Clear();
        }

        public void createGroup()
        {
            // Get the text from the TextBoxes
            using (var context = new DataContext())
            {
                string groupname = GroupnameText.Text;
                string description = DescriptionText.Text;
                // DateTime.Today carries a midnight time and ToString uses the current culture, so
                // DateCreated holds that culture's date-and-time text.
                string datecreated = DateTime.Today.ToString();

                // Remove leading and trailing whitespaces from the group name
                groupname = groupname?.Trim();

                // Validate the input
                if (string.IsNullOrWhiteSpace(groupname) || string.IsNullOrWhiteSpace(description))
                {
                    // Validation failures return before anything is saved; only the name is
                    // trimmed, so the description is stored as typed.
                    ShowErrorMessage("Group name and description cannot be empty.");
                    return;
                }

                // Check if the group name already exists, ignoring case
                var existingGroup = context.Groups.AsEnumerable().FirstOrDefault(group => string.Equals(group.GroupName, groupname, StringComparison.OrdinalIgnoreCase));

                // AsEnumerable loads every group into memory so the case-insensitive comparison
                // runs in C#; a new name "Sleep" is rejected when "sleep" exists.
                if (existingGroup != null)
                {
                    ShowErrorMessage("Group name already exists. Please choose a different name.");
                    return;
                }

                // Store values in the database
                var newGroup = new Group
                {
                    GroupName = groupname,
                    Description = description,
                    DateCreated = datecreated
                };

                context.Groups.Add(newGroup);
                // The boxes are cleared and the grid reloaded only after the save succeeds, so the
                // new group shows at once.
                context.SaveChanges();

                // Clear boxes
                clearboxes();

                // Refresh groups
                Read();

            }
        }

        private void ShowErrorMessage(string message)
        {
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            //Create Group
            createGroup();
        }

        public void Read()
        {
            
            // With no rows the grid's ItemsSource is left as it was.
            using(var context = new DataContext())
            {
                // Read all records from the database
                DatabaseGroups = context.Groups.ToList();

                // Check if there are records in the database
                if (DatabaseGroups.Count > 0)
                {
                    // Bind the records to the DataGrid
                    MyGroupDataGrid.ItemsSource = DatabaseGroups;
                }
            }

      
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {

        }

        private void TextboxTapped(object sender, RoutedEventArgs e)
        {
            // Tapping a text box enables AddButton; nothing in this control disables it again.
            AddButton.IsEnabled = true;
        } 
    }

}
