/*
 * Shows one patient's name, ID, age, gender and photo in a header and opens that patient's profile
 * when clicked. Read loads the record from the database and fills the labels, and it must run
 * before the click handler, which relies on the ID that Read stores.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using System;
using System.Linq;

namespace CALRORIX;

public partial class PatientTagHeaderUC : UserControl
{
    /// <summary>
    /// Set by Read so the click handler loads the profile of the same patient shown here.
    /// </summary>
    public int patid;
    private Patient patientData = new Patient();

    public PatientTagHeaderUC()
    {
        InitializeComponent();
    }
    public void Read(int Id)
    {
        patid = Id;
        using (DataContext _db = new DataContext())
        {
            patientData = _db.Patients.Where(p => p.Id == Id).FirstOrDefault();
        }
        string PatName = patientData.FirstName + " " + patientData.LastName;
        Console.WriteLine(PatName);
        FullNameLbl.Content = PatName;

        PatientIDLbl.Content = patientData.PatientId;
        PatientAgeLbl.Content = patientData.Age;
        PatientGenderLbl.Content = patientData.Gender;
        // A missing or unreadable photo is only printed, so the screen that shows this header
        // still opens, as the profile does.
        try
        {
            // PatientImage is passed to Bitmap as a file path.
            Bitmap bitmap = new Bitmap(patientData.PatientImage);
            PImage.Source = bitmap;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
        }
    }
    public void MainPatPageClick(object sender, RoutedEventArgs e)
    {
        var control = (Control)sender;
        // The control must sit inside a D_MasterWindow that has a panel named "panel1".
        var window = control.GetVisualRoot() as D_MasterWindow;
        var panel = window.FindControl<Panel>("panel1");
        D_PatientProfileUC profilePage = new D_PatientProfileUC();
        profilePage.ReadPatientDetails(patid);
        // The profile is added beside the panel's existing children, and none of them are removed.
        panel.Children.Add(profilePage);
    }
}
