/*
 * Reads physicians from the database when the control is built and shows one of them by name and
 * photo; it also has a method that adds a physician with fixed values. The constructor builds the
 * XAML controls before calling Read, because Read writes to DoctorNameLabel and DoctorImage. Each
 * method opens and disposes its own DataContext.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System;
using Avalonia.Media;
using System.Linq;
using Avalonia.Media.Imaging;
using System.Collections.Generic;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;

namespace CALRORIX
{
    public partial class HomeUC : UserControl
    {
        /// <summary>
        /// Set by Read, sorted by ascending Id; null until Read runs.
        /// </summary>
        List<Physician> DatabasePhysicians;

        public HomeUC()
        {
            InitializeComponent();
            Read();
        }
        /// <summary>
        /// Adds one physician built from literal values and saves it in the same context.
        /// </summary>
        public void create()
        {
            using (var context = new DataContext())
            {
                int id = 4;
                string firstname = "Peter";
                string lastname = "Parker";
                string physicianid = "D102";
                string physicianImage = "BelbeNex/doctor1.jpg";


                if (firstname != null && lastname != null)
                {
                    context.Physicians.Add(new Physician { Id = id, FirstName = firstname,
                        LastName = lastname,PhysicianId =  physicianid, PhysicianImage = physicianImage});

                    context.SaveChanges();
                }
            }

        }
        public void Read()
        {
            using (var context = new DataContext())
            {
                // ToList runs the query now, while the context is still open.
                DatabasePhysicians = context.Physicians.OrderBy(p => p.Id).ToList();
                Console.WriteLine(DatabasePhysicians);
                // Uses the fourth row in Id order; with fewer than four physicians the name stays
                // empty and the XAML placeholder photo stays.
                if (DatabasePhysicians.Count > 3)
                {
                    DoctorNameLabel.Content = $"Dr. {DatabasePhysicians[3].FirstName} {DatabasePhysicians[3].LastName}";
                    string imagePath = DatabasePhysicians[3].PhysicianImage;
                    // The stored path is passed to Bitmap as given, so it is resolved as a file
                    // path.
                    Bitmap bitmapImage = new Bitmap(imagePath);
                    DoctorImage.Source = bitmapImage;
                }

            }
        }
    }
}
