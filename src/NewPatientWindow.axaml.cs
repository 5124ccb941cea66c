/*
 * Avalonia window that collects a new patient's details and saves them as a Patient record through
 * DataContext. On construction it makes sure a Photos folder exists in the working directory. The
 * height and weight handlers compute BMI, the date picker fills in the age, and the upload button
 * picks a photo whose path is kept in selectedF. Save checks the names, then createPatient
 * converts every field, copies the photo into Photos, clears the form, adds and saves the record
 * and opens a notice window. If the save throws, the error goes to the console and the window
 * stays open.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using System.IO;
using System.Management;
using System.Collections.Generic;
using System.Xml.Linq;

namespace CALRORIX;

public partial class NewPatientWindow : Window
{
    public List<Patient> DatabasePatients { get; set; }
    /// <summary>
    /// Path of the photo picked in the file dialog. It stays empty until a photo is chosen, and
    /// createPatient copies from it on save, or from the bundled picture while it is empty.
    /// </summary>
    private string selectedF ="";
        /// <summary>
        /// Set by createPatient to Photos/&lt;id&gt;.jpg, relative to the working directory that
        /// createFolder prepared.
        /// </summary>
        private string destinationPath;
    
    public NewPatientWindow()
    {
        // InitializeComponent must run first, because FindControl can only find controls that the
        // loaded markup has created.
        InitializeComponent();
        createFolder();
        NameValidationMessage = this.FindControl<Avalonia.Controls.TextBlock>("NameValidationMessage");
    }
    

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
   
    /// <summary>
    /// Runs when the height entry fires, and recomputes BMI from both boxes as Weight_enter does.
    /// </summary>
    public void Height_enter(object sender, RoutedEventArgs e)
    {
        float height = 0;
        float weight =0;
        // The BMI box is enabled by default so it can be typed into by hand. It is disabled only
        // once a value has been computed.
        BmiText.IsEnabled = true;
        
        // Text that isn't a number in the current culture leaves the value 0, so no BMI is shown.
        if(WeightText.Text!=null && HeightText.Text!=null){
             float.TryParse(WeightText.Text, out weight);
             float.TryParse(HeightText.Text, out height);
        }
        if(height!=0 && weight!=0){
            // Height is entered in centimetres, so 180 becomes 1.8 m. With 81 kg the BMI is 81 /
            // 3.24 = 25.
            height = height /100;
            float bmi = weight/(height*height);
            BmiText.Text = bmi.ToString();
            BmiText.IsEnabled = false;
        }
        
    }
    /// <summary>
    /// The relative name resolves against the process working directory. CreateDirectory is skipped
    /// when the folder already exists.
    /// </summary>
    public void createFolder(){
        string folderName = "Photos";
        System.Console.WriteLine(folderName);
       
        if(!Directory.Exists(folderName)){
            Directory.CreateDirectory(folderName);
        }
    }
    /// <summary>
    /// Same BMI calculation as Height_enter, started from the weight box.
    /// </summary>
    public void Weight_enter(object sender, RoutedEventArgs e)
    {
        float height = 0;
        float weight =0;
        BmiText.IsEnabled = true;

        if(HeightText.Text!=null && WeightText.Text!=null){
            float.TryParse(HeightText.Text, out height);
            float.TryParse(WeightText.Text, out weight);
        }
        if(height!=0 && weight!=0){
            height = height /100;
            float bmi = weight/(height*height);
            BmiText.Text = bmi.ToString();
            BmiText.IsEnabled = false;
        }
        
    }

    public void Datepicker_selected(object sender, DatePickerSelectedValueChangedEventArgs e)
    {
        var dob = DobText.SelectedDate.ToString();
        
        var curr = DateTimeOffset.Now.ToString();
        // Both date strings are cut at the first space to drop the time part, then parsed back in
        // the current culture.
        var dobSplit = dob.Split(' ');
        dob = dobSplit[0];
        var currSplit = curr.Split(' ');
        curr = currSplit[0];
        var date1 = Convert.ToDateTime(dob);
        var date2 = Convert.ToDateTime(curr);
        TimeSpan result =  (date2.Subtract(date1));
        TimeSpan diff = date2 - date1;
        // Whole calendar years, one less while this year's birthday is still ahead.
        int age = date2.Year - date1.Year;
        // Someone born in June and checked in March 24 years later gets 24 - 1 = 23, because
        // AddYears(24) still lies ahead.
        if (date1.AddYears(age) > date2) age--;
        AgeText.Text = age.ToString();
        System.Console.WriteLine(result.ToString() + " "+ diff.ToString());
    }
    private async void UploadButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog();
        dialog.Filters.Add(new FileDialogFilter() { Name = "Images", Extensions = { "jpg", "png", "gif" } });
        dialog.AllowMultiple = false;
        // ShowAsync gives null when the dialog is cancelled. AllowMultiple is off, so only the
        // first path is used.
        var result = await dialog.ShowAsync(this);
        if (result != null && result.Length > 0)
        {
            var sourcePath = result[0];
            // The picked file is loaded only to preview it in PImage. The copy into Photos waits
            // until the save.
            var image = new Bitmap(sourcePath);
            PImage.Source = image;
            selectedF = sourcePath;
            
        }
    }
    /// <summary>
    /// Empties the text boxes and radio buttons. The combo boxes and the date picker keep their
    /// selections.
    /// </summary>
    public void clearboxes()
    {
        FirstnameText.Clear();
        LastnameText.Clear();

        PatientidText.Clear();

        AgeText.Clear();
        MaleRadio.IsChecked = false;
        FemaleRadio.IsChecked = false;
        OtherRadio.IsChecked = false;
        HeightText.Clear();
        WeightText.Clear();
        BmiText.Clear();
        AddressText.Clear();
        CityText.Clear();
        StateText.Clear();
        CountryText.Clear();
        PostcodeText.Clear();
        Phone1Text.Clear();
        Phone2Text.Clear();
        EmailText.Clear();
        insCompanyText.Clear();
        insNumberText.Clear();
    }

    /// <summary>
    /// The photo always gets the name Photos/&lt;patient id&gt;.jpg, whatever the source extension.
    /// File.Copy does not overwrite, so it throws if that file already exists. It runs after every
    /// value is read, so a value that does not convert leaves no photo behind.
    /// </summary>
    public void createPatient()
    {
        string sourcePath = selectedF == "" ? "./BELBENEX/uppicture.jpg" : selectedF;
        destinationPath = "Photos/" + PatientidText.Text + ".jpg";
        System.Console.WriteLine(destinationPath);
        // The context is disposed at the end of the using block. Nothing is written unless
        // SaveChanges is reached.
        using (var ctx= new DataContext())
        {
            // Combo boxes with no selection store NIL for title and blood group and an empty
            // string for group. Otherwise the selected item's content text is used.
            var title = "NIL";
            if(TitleCombo.SelectedItem!=null){
            var selectedTitle = (Avalonia.Controls.ComboBoxItem)TitleCombo.SelectedItem;
             title = selectedTitle.Content.ToString();
            }
             
            var firstName = FirstnameText.Text;
            var lastName = LastnameText.Text;
            var patientId =PatientidText.Text;
            var group = "";
            if(GroupCombo.SelectedItem !=null){
                var selectedGroup = (Avalonia.Controls.ComboBoxItem)GroupCombo.SelectedItem;
                 group = selectedGroup.Content.ToString();
            }
    
            // Gender falls back to Other when neither Male nor Female is checked, which includes
            // when no radio is checked.
            var gender = "Other";
            if(MaleRadio.IsChecked == true)
                gender = "Male";
            else if(FemaleRadio.IsChecked == true)
                gender = "Female";
            // The date of birth is stored as culture-formatted date text, with the time part cut
            // off at the first space.
            var date = DobText.SelectedDate.ToString();
            char del = ' ';
            var arrDate = date.Split(del);
            var dob = arrDate[0];
            // These conversions throw on empty or non-numeric text, which stops the save before
            // the photo is copied and anything is added to the context.
            var age = Convert.ToInt32(AgeText.Text);
            var height = float.Parse(HeightText.Text);
            var weight = float.Parse(WeightText.Text);
            var bmi = float.Parse(BmiText.Text);
            var blood = "NIL";
            if(BloodCombo.SelectedItem !=null){
                 var selectedBlood = (Avalonia.Controls.ComboBoxItem)BloodCombo.SelectedItem;
                 blood = selectedBlood.Content.ToString();
            }
            
            var patientImage =  destinationPath.ToString();
            var address = AddressText.Text;
            var city = CityText.Text;
            var statee = StateText.Text;
            var countryy= CountryText.Text;
            // Postcode and both phone numbers are also converted before the copy, so a bad value
            // there stops the save too. Being numbers, they lose leading zeros, so "0412" is kept
            // as 412.
            var postcode = Convert.ToInt32(PostcodeText.Text);
            var phone1 = Convert.ToInt64(Phone1Text.Text);
            var phone2 = Convert.ToInt64(Phone2Text.Text);
            var email= EmailText.Text;
            var iCompany = insCompanyText.Text;
            var iNumber = insNumberText.Text;
            File.Copy(sourcePath,destinationPath);
            // The fields are already held in locals, so clearing the form here does not change the
            // record that is built next.
            clearboxes();
            // A record is added only when the names and id are non-null. Without them the photo
            // has still been copied but no row is saved.
            if(firstName!=null && lastName!=null && patientId!=null ) {
                ctx.Patients.Add(new Patient() {Title = title.ToString(),FirstName = firstName, LastName = lastName,PatientId=patientId,GroupName = group.ToString(), Age=age,PatientImage = patientImage,Gender = gender,Dob=dob,Height=height, Weight=weight, BMI = bmi,BloodGroup=blood,Address=address,City=city,State=statee, Country=countryy,Postcode = postcode ,Phone1=phone1,Phone2=phone2, Email=email, InsuranceCompany =iCompany, InsuranceNumber = iNumber});
                ctx.SaveChanges();
                // Opens the notice window only after SaveChanges has returned.
                setup("Record Added");
                Refresh();
            }
        }
    }
    public void Refresh(){
        PatientUC patientUC = new PatientUC();
    }
    /// <summary>
    /// Builds a 400 by 200 window with the given title and shows it non-modally, owned by and
    /// centred on this window.
    /// </summary>
    private void setup(string message)
    {
            var messageWindow = new Window(); //Create a new window
            messageWindow.Height = 200;
            messageWindow.Width = 400;
            messageWindow.Title = "New Update";

            var componentGrid = new Grid();
            componentGrid.Height = 180;
            componentGrid.Width = 380;
            componentGrid.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            componentGrid.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            var messageTextBlock = new TextBlock();
            messageTextBlock.Text = message;
            messageTextBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            messageTextBlock.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            messageTextBlock.TextAlignment = Avalonia.Media.TextAlignment.Center;

            var messageWindowOk = new Button();
            messageWindowOk.Content = "OK";
            messageWindowOk.Name = "Close";
            messageWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageWindow.Show(this); //Show a message
    }
    /// <summary>
    /// Closes whichever window is passed in, not this one.
    /// </summary>
    public void CloseClick(Window w)
    {
        w.Close();
    }
    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        // Perform validation logic here
        if (string.IsNullOrWhiteSpace(FirstnameText.Text) || string.IsNullOrWhiteSpace(LastnameText.Text))
        {
            // Display validation message
            NameValidationMessage.Text = "First and last names are mandatory.";
        }
        else
        {
            // Clear validation message
            NameValidationMessage.Text = "";

            // Perform save logic here
            try
            {
                // The window closes only if createPatient returns without throwing. Any exception
                // is logged and leaves the window open.
                createPatient();
                Close();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }
    }


    /// <summary>
    /// Closes without saving, so any typed values and a chosen photo are dropped.
    /// </summary>
    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
    
}
