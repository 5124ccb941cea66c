using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Controls.Primitives;
using System.Text.RegularExpressions;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;

using System.ComponentModel;

namespace CALRORIX
{
    public partial class GroupWindow : Window
    {
        public List<Group> DatabaseGroups { get; set; }
        /// <summary>
        /// This is set only by a row double-tap. Delete uses it, not the grid's current selection.
        /// </summary>
        private int groupId;

        public int gId;
        public string groupName;
        public string? description;
        /// <summary>
        /// These hold the name and description captured at double-tap time. EditButton_Click
        /// compares against them to decide whether update runs.
        /// </summary>
        private String originalGroupName;
        private String originalDescription;

        public GroupWindow()
        {
            InitializeComponent();
            Read();
            
        }

        // reset the textboxes
        public void clearboxes()
        {
            GroupnameText.Clear();
            DescriptionText.Clear();
        }




        /// <summary>
        /// This is async void, so AddButton_Click does not wait for it. When a group is added, the
        /// grid reloads only after the user closes the message box.
        /// </summary>
        public async void createGroup()
        {
            using var context = new DataContext();


            string groupname = GroupnameText.Text;
            string? description = DescriptionText.Text;

            // get todays date
            char charSeparatorOne = ' ';
            // The text follows the current culture. The date is taken to be everything before the
            // first space.
            string oldDate = DateTime.Today.ToString();
            string[] strlistoOne = oldDate.Split(charSeparatorOne);
            string datecreated = strlistoOne[0];


            // The boxes are cleared after their text has been read, so the captured values are
            // unaffected.
            clearboxes();
            // Text may be null, and a row is only added when both values are non-null. Empty
            // strings are still saved. The message box below is shown only when the row is added.
            if (groupname != null && description != null )
            {
                

                Group grp = new()
                {
                    GroupName = groupname,
                    Description = description,
                    DateCreated = datecreated
                  
                };


                // add to the table
                context.Groups.Add(grp);

                context.SaveChanges();

                // This visible throwaway window serves as the owner of the message box.
                var mainWindow = new Window
                {
                    IsVisible = true
                };

                await MessageBox.Show(mainWindow, "New group Created", "Warning", MessageBox.MessageBoxButtons.Ok);
                mainWindow.Close();
            }
            Read();

        }


        private void setup(string title)
        {

            var sub = new Window
            {
                Height = 200,
                Width = 200,
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            sub.Show(this);
        }





        private void doubleTapped(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            AddButton.IsEnabled = true;
            RenameButton.IsEnabled = false;
            DeleteButton.IsEnabled = false;


        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            createGroup();

        }

        public void Read()
        {
            // load the group table
            using var context = new DataContext();
            // A fresh context is used each time, so the grid reflects the saved rows, newest Id
            // first. These objects are not tracked once the context is disposed.
            DatabaseGroups = context.Groups.OrderByDescending(g => g.Id).ToList();

            MyGroupDataGrid.ItemsSource = DatabaseGroups;
        }

        // close event
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {


            Close();
        }


        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            //enable editing on the row
            MyGroupDataGrid.IsReadOnly = false;

            // change the text on the edit button
            RenameButton.Content = "Update";





            // The values come from the selected grid item, which holds any edits made in the grid
            // cells.
            var item = MyGroupDataGrid.SelectedItem;

            if (item != null)
            {
                Group myItem = (Group)item;
                gId = myItem.Id;
                groupName = myItem.GroupName;
                description = myItem.Description;

                System.Console.WriteLine(groupName);
            }

            // below is just a failsafe, desnt trigger udate function unless changes made to the record

            if (originalGroupName != groupName || originalDescription != description)
            {
                update();

            }

               
            






        }

        /// <summary>
        /// Nothing is written until the user presses Ok on the box.
        /// </summary>
        public async void update()
        {

            // tell the user the selected row is updated
            var mainWindow = new Avalonia.Controls.Window
            {
                IsVisible = true
            };


            var result1 = await MessageBox.Show(mainWindow, "Record Updated", "Warning", MessageBox.MessageBoxButtons.Ok);
            mainWindow.Close();

            if (result1 == MessageBox.MessageBoxResult.Ok)

            {

                //now the stuff we want to update
                var selectedRow = MyGroupDataGrid.SelectedItem;

                if (selectedRow != null)
                {
                    Group myItem = (Group)selectedRow;
                    gId = myItem.Id;
                    groupName = myItem.GroupName;
                    description = myItem.Description;

                    System.Console.WriteLine(groupName);
                }



                // open context and create the db connection
                using var context = new DataContext();

                // The row is fetched again by Id in a new context because the grid items are not
                // tracked. If the row is gone, this returns null and nothing is saved.
                var recordToUpdate = context.Groups.Where(r => r.Id == gId).FirstOrDefault();




                if (recordToUpdate != null)
                {
                    recordToUpdate.GroupName = groupName;
                    recordToUpdate.Description = description;



                    context.SaveChanges();


                }
                // reload the grid
                Read();


                // This returns the buttons to their starting state: add enabled, edit and delete
                // disabled.
                RenameButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
                AddButton.IsEnabled = true;
                RenameButton.Content = "Edit";


            }



        }




        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {

            // pop a messagebox to check if user wants to delete the selected row
            var mainWindow = new Avalonia.Controls.Window
            {
                IsVisible = true
            };


            var result1 = await MessageBox.Show(mainWindow, "Do you confirm to Delete ?", "Warning", MessageBox.MessageBoxButtons.YesNo);
            mainWindow.Close();

            // Only Yes deletes. Closing the box any other way changes nothing.
            if (result1 == MessageBox.MessageBoxResult.Yes)

            {

                using var context = new DataContext();

                var rowToDelete = context.Groups.FirstOrDefault(row => row.Id == groupId);
                if (rowToDelete != null)
                {
                    // Delete the row from the database
                    context.Groups.Remove(rowToDelete);
                    context.SaveChanges();
                }
                // reload the grid
                Read();


                RenameButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
                AddButton.IsEnabled = true;
            }
            else if (result1 == MessageBox.MessageBoxResult.No)
            {
                System.Console.WriteLine("Sorry... Cant delete");
            }


        }

        private void myDataGridRow_DoubleTapped(object sender, RoutedEventArgs e)
        {
            // A double-tap switches to edit/delete mode and records the row's Id and original
            // values.
            AddButton.IsEnabled = false;
            RenameButton.IsEnabled = true;
            DeleteButton.IsEnabled = true;


            // get the selected item
            var item = MyGroupDataGrid.SelectedItem;

            if (item != null)
            {
                Group myItem = (Group)item;
                groupId = myItem.Id;
                originalGroupName = myItem.GroupName;
                originalDescription = myItem.Description;




            }


        }

        /// <summary>
        /// This is wired to KeyUp on both textboxes. Typing switches back to add mode.
        /// </summary>
        private void TextboxTapped(System.Object sender, Avalonia.Input.KeyEventArgs e)
        {
            AddButton.IsEnabled = true;
            RenameButton.IsEnabled = false;
            DeleteButton.IsEnabled = false;


        }
    }
}
