/*
 * Dialog for moving patients to a group. It lists the database groups with "General" first and
 * holds the ids and sender passed to getGroupsupdating. On OK it passes the chosen name and those
 * values to getGroupsChange on a new PatientUC. getGroupsupdating must run before OK for the ids
 * to be set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CALRORIX
{
    public partial class MultigroupPopup : Window
    {
        public List<Group> GroupNames { get; set; }
        public List<Patient> DatabasePatients { get; private set; }
        /// <summary>
        /// These are static, so every popup instance shares them and they keep the values from the
        /// last call.
        /// </summary>
        public  static List<int> idlist;
        public static object senderold;
        public string newGroupname;
        private ObservableCollection<Patient> _patients;

        public MultigroupPopup()
        {
            InitializeComponent();
            Insert_value_toCombobox();           
        }

        public void Insert_value_toCombobox()
        {
            var defaultgrp = "General";
            // The context is disposed as soon as the groups have been read into a list.
            using (var context = new DataContext())
            {
                GroupNames = context.Groups.ToList();
            }
              
            var groupname = GroupNames.Select(p => p.GroupName).ToList();
            // "General" sits first and is offered even when the table has no groups.
            groupname.Insert(0, defaultgrp);

            GroupComboBox.ItemsSource = groupname;
        }

        public void getGroupsupdating(List<int> idlists, object sender)
        {
            senderold = sender;
            idlist = idlists;
        }

        public void OKButton_click(object sender, RoutedEventArgs args)
        {
            // With nothing selected, OK does nothing and the window stays open.
            if (GroupComboBox.SelectedItem != null)
            {
                newGroupname = GroupComboBox.SelectedItem.ToString();
                Console.WriteLine(newGroupname);
                this.Close();
                PatientUC patientUC = new PatientUC();
                patientUC.getGroupsChange(newGroupname, idlist, senderold);
            }
        }

        public void CancelButton_click(object sender, RoutedEventArgs args)
        {
            this.Close();
        }

        public void gotoPatientUc()
        {
        }
    }
}
