/*
 * Drives a patient form that creates a new patient record or edits an existing one through an
 * Entity Framework DataContext. The constructor binds the XAML controls, makes the Photos folder
 * and fills the group and title combos. Field handlers then strip bad characters, warn on short
 * phone or postcode values, and derive BMI and age. SaveButton_Click picks createPatient or
 * UpdatePatient by the idGot field that PatientDetailsForEdit sets, while the import button runs
 * newsave and passes the new row's Id to the CSV import. Saves copy the picture to
 * Photos/<PatientId>.jpg and then add another control to the master window's panel1; most methods
 * log exceptions to the console.
 */
using Avalonia.VisualTree;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;
using Avalonia.Threading;
using Avalonia.Media;
using System.Threading.Tasks;
using System.IO;
using System.IO.Enumeration;
using Avalonia.Input;
using Avalonia.Interactivity;
using Microsoft.EntityFrameworkCore;
using CsvHelper;
using CsvHelper.Configuration;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Text.RegularExpressions;



namespace CALRORIX
{
    public class D_NewPatientUC : UserControl
    {
        /// <summary>
        /// Patient ID the edit form was loaded with. UpdatePatient finds the row and the old photo
        /// file by this value, not by the current text of the ID box.
        /// </summary>
        public string oldpatid;
        object sng;
        /// <summary>
        /// Reads and writes SaveButton.IsVisible directly, so it depends on InitializeComponent
        /// having bound SaveButton; while that field is null, both accessors throw.
        /// </summary>
        public bool IsSaveButtonVisible
    {
        get { return SaveButton.IsVisible; }
        set { SaveButton.IsVisible = value; }
    }
    public List<Patient> DatabasePatients { get; set; }
    /// <summary>
    /// Filled from the Groups table by Insert_val_toCombobox, and stays null if that query throws.
    /// </summary>
    public List<Group> GroupNames { get; set; }
     /// <summary>
     /// Set to Male, Female or Other by createPatient and newsave from the radio buttons. Because
     /// it is a field, a value from an earlier save stays until a checked radio replaces it, and
     /// clearboxes does not reset it.
     /// </summary>
     public string gender = null;
      /// <summary>
      /// Path of the picture picked in UploadButton_Click, or the default picture path that a save
      /// fills in when none was picked. The file is copied into Photos only when a save runs.
      /// </summary>
      private string selectedF=null;
        /// <summary>
        /// Row loaded by PatientDetailsForEdit; only that method reads it.
        /// </summary>
        private Patient patientData = new Patient();
        /// <summary>
        /// Image path stored on the loaded row. UpdatePatient writes it back unchanged when no new
        /// picture was picked and the ID is the same. It is assigned only after the bitmap loads,
        /// so a missing image file leaves it empty.
        /// </summary>
        private string patientImageFromdb="";
        /// <summary>
        /// ID passed to PatientDetailsForEdit. SaveButton_Click calls createPatient only when this
        /// is null; the initial empty string and any loaded ID route to UpdatePatient.
        /// </summary>
        private string idGot = "";
        /// <summary>
        /// Date text captured in Datepicker_selected while DobText is null. SaveButton_Click passes
        /// it to UpdatePatient in place of the picker's value.
        /// </summary>
        public string pubnewdate;
        /// <summary>
        /// Photos/&lt;PatientId&gt;.jpg, set by each save just before the copy and then stored as
        /// the row's PatientImage.
        /// </summary>
        private string destinationPath;
        /// <summary>
        /// Id of the row newsave added, set through SetPatientId; newimport passes it on.
        /// </summary>
        public int pId;
        private string filename;
        private string passedpath;
        /// <summary>
        /// Used only by UpdatePatient; createPatient and newsave declare a local sourcePath that
        /// hides this field.
        /// </summary>
        private string sourcePath="";

        /// <summary>
        /// Bound to the XAML controls by name in InitializeComponent. Any name missing from the
        /// markup leaves its field null.
        /// </summary>
        internal global::Avalonia.Controls.Label HomeLinkText;
        internal global::Avalonia.Controls.Label PatientsLinkText;
        internal global::Avalonia.Controls.Label HeaderLabel;
        internal global::Avalonia.Controls.Image PImage;
        internal global::Avalonia.Controls.ComboBox TitleCombo;
        internal global::Avalonia.Controls.TextBox FirstnameText;
        internal global::Avalonia.Controls.TextBox LastnameText;
        internal global::Avalonia.Controls.TextBox PatientidText;
        internal global::Avalonia.Controls.ComboBox GroupCombo;
        internal global::Avalonia.Controls.RadioButton MaleRadio;
        internal global::Avalonia.Controls.RadioButton FemaleRadio;
        internal global::Avalonia.Controls.RadioButton OtherRadio;
        internal global::Avalonia.Controls.DatePicker DobText;
        internal global::Avalonia.Controls.TextBox AgeText;
        internal global::Avalonia.Controls.TextBox HeightText;
        internal global::Avalonia.Controls.TextBox WeightText;
        internal global::Avalonia.Controls.TextBox BmiText;
        internal global::Avalonia.Controls.TextBox AddressText;
        internal global::Avalonia.Controls.TextBox CityText;
        internal global::Avalonia.Controls.TextBox StateText;
        internal global::Avalonia.Controls.TextBox CountryText;
        internal global::Avalonia.Controls.TextBox PostcodeText;
        internal global::Avalonia.Controls.TextBox Phone1Text;
        internal global::Avalonia.Controls.TextBox Phone2Text;
        internal global::Avalonia.Controls.TextBox EmailText;
        internal global::Avalonia.Controls.TextBox insCompanyText;
        internal global::Avalonia.Controls.TextBox insNumberText;
        internal global::Avalonia.Controls.Button SaveButton;


      
        public D_NewPatientUC()
        {   
             

             

             
             
           // Order matters here: the controls are bound before the combos and the date picker are
           // touched. Any failure is logged, the remaining steps are skipped, and the control is
           // left partly set up.
           try{
            InitializeComponent(true);

            
            createFolder();  
          

        
                Insert_val_toCombobox();
    
                // The picker offers years from 120 years ago up to the current year, both taken
                // from the clock when the control is built.
                DobText.MinYear=DateTimeOffset.Now.AddYears(-120);
                DobText.MaxYear=DateTimeOffset.Now;
             
                
               
           
            }
           catch(Exception ex)
           {
            Console.WriteLine(ex.ToString());
           } 
           



        }


        //insert data into combobox
        public void Insert_val_toCombobox()
        {

            // The group list comes from the database. If the query throws, the catch also skips
            // the title list below, which leaves both combos empty.
            try{
          //insert val to group combo
            using ( DataContext context = new DataContext ())
            {   
              // The DataContext is disposed at the end of the using block, so only the
              // materialized list is kept.
              GroupNames = context.Groups.ToList();
              Console.WriteLine(GroupNames);
             
            }
            var list = GroupNames.Select(p => p.GroupName).ToList();
            
            
             // General is always the first entry and is selected by default. A stored group that
             // is also named General therefore appears twice.
             list.Insert(0, "General");
            GroupCombo.ItemsSource=list;
            
            GroupCombo.SelectedIndex=0;
            


             //insert val to title combo
            TitleCombo.ItemsSource=new  List<string> {"Mr.","Ms.","Mrs." };
            // Index 0 makes Mr. the default title.
            TitleCombo.SelectedIndex=0;
            
            }
             catch(Exception ex)
           {
            Console.WriteLine(ex.ToString());
           } 
        }

        /// <summary>
        /// Shows an OK message box on the UI thread, owned by the window this control sits in, and
        /// completes after the box is dismissed. Every call attaches one more Closing handler to
        /// that window, and none are removed here.
        /// </summary>
        private async Task ShowPopupMessage(string message, string title, bool showPatientPopup = false)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var msgbox = new MessageBox();
                // Get the parent window
                var parentWindow = this.VisualRoot as Window;

                // VisualRoot is a Window only while this control is shown inside one. Otherwise a
                // fixed error box is shown without being awaited, and the given message is
                // dropped.
                if (parentWindow != null)
                {
                    // Show the message box with OK button and get the result
                   

                     var result = await MessageBox.Show(parentWindow, message, title, MessageBox.MessageBoxButtons.Ok);
                       parentWindow.Closing +=  (_,__) => msgbox.Close();
                     

                    if (showPatientPopup)
                    {
                    }
                }
                else
                {
                    // Handle the case where the UserControl is not part of a window hierarchy
                    // Show a default Message box using the new API

                    MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                }
            }, DispatcherPriority.Normal);
        }
        /// <summary>
        /// Removes every character outside A–Z and a–z, then prompts if nothing is left. Example:
        /// "J0hn" becomes "Jhn", "Mary-Ann" becomes "MaryAnn", and "123" becomes empty and raises
        /// the prompt. Null text raises the prompt at once.
        /// </summary>
        public async void PatientFirstnameEnter (object sender, RoutedEventArgs e)
        {    
               try{
                var textBox = (TextBox)sender;
                var newText = textBox.Text;
                String firstname= FirstnameText.Text;
                if(newText!=null)
                {
                if (!Regex.IsMatch(newText, @"^[a-zA-Z]*$"))
                {
                    newText = Regex.Replace(newText, @"[^a-zA-Z]", "");
                    textBox.Text = newText;
                    // Replacing Text moves the caret, so it is put back at the end to keep the
                    // typing position.
                    textBox.CaretIndex = newText.Length;
                }
                }
                else
                {
                     if (string.IsNullOrWhiteSpace(firstname)) 
                    { var mainWindow = new Window();
                            mainWindow.IsVisible=true;
                            await ShowPopupMessages((Window)VisualRoot, "Please enter the First Name", true);
                            mainWindow.Close();
                           
                           return;
                    }
                }

                // Re-read after the replacement, because the stripped text may now be empty.
                firstname=FirstnameText.Text;
                     if (string.IsNullOrWhiteSpace(firstname)) 
                    { var mainWindow = new Window();
                            mainWindow.IsVisible=true;
                            await ShowPopupMessages((Window)VisualRoot, "Please enter the First Name", true);
                            mainWindow.Close();
                           
                           return;
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
        }



        /// <summary>
        /// Same filtering and prompt as PatientFirstnameEnter, applied to the last name.
        /// </summary>
        public async void PatientLastnameEnter (object sender, RoutedEventArgs e)
        {    
               try{
                var textBox = (TextBox)sender;
                var newText = textBox.Text;
                String lastname= LastnameText.Text;
                if(newText!=null)
                {
                if (!Regex.IsMatch(newText, @"^[a-zA-Z]*$"))
                {
                    newText = Regex.Replace(newText, @"[^a-zA-Z]", "");
                    textBox.Text = newText;
                    textBox.CaretIndex = newText.Length;
                }
                }
                else
                {
                     if (string.IsNullOrWhiteSpace(lastname)) 
                    {
                            await ShowPopupMessages((Window)VisualRoot, "Please enter the Last Name", true);
                           
                           return;
                    }
                }

                lastname=LastnameText.Text;
                     if (string.IsNullOrWhiteSpace(lastname)) 
                    {
                            await ShowPopupMessages((Window)VisualRoot, "Please enter the Last Name", true);
                           
                           return;
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
        }


 /// <summary>
 /// Like ShowPopupMessage, but the caller supplies the owner window and the title is always
 /// Confirmation, so the name prompts appear under that title.
 /// </summary>
 private async Task ShowPopupMessages(Window parentWindow, string message, bool showPatientPopup = false)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var msgbox = new MessageBox();

                if (parentWindow != null)
                {
                   

                     var result = await MessageBox.Show(parentWindow, message, "Confirmation", MessageBox.MessageBoxButtons.Ok);
                     parentWindow.Closing +=  (_,__) => msgbox.Close();
                 

                    if (showPatientPopup)
                    {
                    }
                }
                else
                {
                    // Handle the case where the UserControl is not part of a window hierarchy
                    // Show a default Message box using the new API

                    MessageBox.Show(null, "Error: User control is not part of a window hierarchy.", "Error", MessageBox.MessageBoxButtons.Ok);
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Looks up the typed ID in the Patients table. On a match it warns and empties the box, so
        /// a duplicate ID is not left in the form.
        /// </summary>
        public async void PatientIdEnter(object sender, RoutedEventArgs e)
        {
             try{ 
               
              

            // Any non-null text is looked up, an empty string included.
            if(PatientidText.Text !=null)
            {
                
                var pidtxt = PatientidText.Text;
                using (DataContext context = new DataContext())
                {
                    var idexists= context.Patients.FirstOrDefault(row => row.PatientId == pidtxt);
                            if(idexists != null)
                            {

                                var mainWindow = new Window();
                                mainWindow.IsVisible=true;
                                 await ShowPopupMessage("This ID already exists", "Error");
                                 mainWindow.Close();
                                PatientidText.Text="";
                                return;

                            }

                }

            }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


 /// <summary>
 /// Keeps only letters and whitespace. Example: "Health &amp; Co. 2" becomes "Health  Co " with the
 /// ampersand, period and digit removed.
 /// </summary>
 public void InsuranceCompanyEnter (object sender, RoutedEventArgs e)
        {    
               try{
                var textBox = (TextBox)sender;
                var newText = textBox.Text;
                String firstname= FirstnameText.Text;
                if(newText!=null)
                {
                if (!Regex.IsMatch(newText, @"^[a-zA-Z\s]*$"))
                {
                    newText = Regex.Replace(newText, @"[^a-zA-Z\s]", "");
                    textBox.Text = newText;
                    textBox.CaretIndex = newText.Length;
                }
                }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
        }

        


        /// <summary>
        /// Warns when a non-empty box holds any non-digit or fewer than 10 characters, then focuses
        /// the box and selects its text for correction. Longer values and an empty box pass here,
        /// because the exact length-10 rule is applied at save. The method is async void, so its
        /// callers return before the popup closes.
        /// </summary>
        private async void ValidatePhoneNumberInput (TextBox textBox, string errorMessage, string messageType)
            
        {   
            try{
            

            if (!string.IsNullOrEmpty(textBox.Text))
            {   
                if (!textBox.Text.All(char.IsDigit)|| textBox.Text.Length<10)
                {
                    
                    await ShowPopupMessage(errorMessage, messageType);
                    textBox.Focus();
                    textBox.SelectAll();
                    return;
                }
            }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


         private async void Phone1ValidateDigitInput (object sender, RoutedEventArgs e)
        {
           
                ValidatePhoneNumberInput(Phone1Text, "Enter a valid phone number", "Error");
            
        }

 private async void Phone2ValidateDigitInput (object sender, RoutedEventArgs e)
        {
                // Phone 2 gets the same check, but its popup is titled Warning instead of Error.
                ValidatePhoneNumberInput(Phone2Text, "Enter a valid phone number", "Warning");
            
            
        }



         /// <summary>
         /// Marks the key as handled, which keeps it from reaching the box, unless char.IsDigit
         /// accepts the Key value cast to char or the key is Back, Space or OemMinus.
         /// </summary>
         private void PhoneTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!char.IsDigit((char)e.Key) && e.Key != Key.Back && e.Key != Key.Space && e.Key != Key.OemMinus)
            {
                e.Handled = true;
            }
        }

         /// <summary>
         /// Only the first character of each text-input event is tested, so a digit there lets the
         /// whole input through.
         /// </summary>
         private void PhoneTextBox_PreviewTextInput(object sender, TextInputEventArgs e)
        {
            if (!char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }


 

        /// <summary>
        /// Warns when the postcode is shorter than 6 characters. A blank box holds an empty string,
        /// which is not null, so leaving the box blank also shows the warning; only null text is
        /// skipped.
        /// </summary>
        private async void PostcodeValidateDigitInput (object sender, RoutedEventArgs e)
        {
           try{
                if(PostcodeText.Text!=null)
                {
                if(PostcodeText.Text.Length<6)
                {
                    var mainWindow = new Window();
                        mainWindow.IsVisible=true;
                        await ShowPopupMessage("Enter a valid Postcode", "Warning");
                        mainWindow.Close();
                   return;

                }}}
                    catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            }

        
        /// <summary>
        /// Shows the gender prompt. It is async void, so createPatient and newsave go on without
        /// waiting for it.
        /// </summary>
        public async void inputGender()
        {       
            
            var mainWindow = new Window();
                    mainWindow.IsVisible=true;

                await ShowPopupMessage("Please select Gender", "Warning");
                mainWindow.Close();
            
        }

        //create a photos folder
        public void createFolder()
        {   try{
            // The folder path is relative, so the folder lands under the process's current working
            // directory. Saves copy pictures to Photos/<PatientId>.jpg there, and File.Copy throws
            // DirectoryNotFoundException if the folder is absent.
            string pathimage="Photos";
            Console.WriteLine(pathimage);
            if (!Directory.Exists(pathimage))
            {
                // If it doesn't exist, create the folder
                Directory.CreateDirectory(pathimage);
            }
            
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            }

        



        //weight enter
        public void Weight_enter(object sender, RoutedEventArgs e)
        {try{
            // The unit text is normalised first so that CalculateBMI can strip "kg" and "cm" and
            // parse the rest. A parse failure there is caught here.
            UpdateTextBoxWithUnit(WeightText, "kg");
            CalculateBMI();

            }
             catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        //height enter
        public void Height_enter(object sender, RoutedEventArgs e)
        {try{
            UpdateTextBoxWithUnit(HeightText, "cm");
            CalculateBMI();}
             catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        //to update text with units like cm for height and kg for weight
        private void UpdateTextBoxWithUnit(TextBox textBox, string unit)
        {
            string newText = textBox.Text;
            if(newText!=null)
            {
            // Keeps digits and the decimal point: "72.5kg" becomes "72.5 kg". Input with no digit
            // or point leaves the box empty.
            newText = Regex.Replace(newText, "[^0-9.]", "");
            // Rerunning on text that already has a unit gives the same result: "72.5 kg" strips
            // back to "72.5" and becomes "72.5 kg" again. A value such as "1.2.3" is kept as it is
            // and makes CalculateBMI's parse throw.
            if (!string.IsNullOrWhiteSpace(newText))
            {
                textBox.Text = newText + " " + unit;
            }
            else
            {
                textBox.Text = ""; 
            }

            // Reset caret position
            textBox.CaretIndex = textBox.Text.Length;
        }}



    //calculate bmi
        private void CalculateBMI()
        {  
           // Works from the displayed text: it strips the unit suffix, parses, converts
           // centimetres to metres and divides. Example: 170 cm and 65 kg give 1.7 m, and 65 /
           // 2.89 shows as 22.49. An empty box, or a value of zero in either box, clears BMI.
           // There is no catch here, so unparsable text throws to the calling handler.
           float height=0;
           float weight =0;

                if (!string.IsNullOrWhiteSpace(HeightText.Text) && !string.IsNullOrWhiteSpace(WeightText.Text))
                {
                height = float.Parse(HeightText.Text.Replace("cm", "").Trim());
                weight =float.Parse(WeightText.Text.Replace("kg","").Trim());

               
                

                    // The zero test also prevents a division by zero when the height is 0.
                    if (height != 0 && weight != 0)
                    {
                        // BMI = Weight (kg) / [Height (m)]^2
                        
                        height /= 100; // Convert cm to meters

                        float bmicalc = weight / (height * height);

                        // Display BMI value up to 2 decimal places
                        string formattedBMI = bmicalc.ToString("0.00");
                    
                       BmiText.Text = formattedBMI;

                       BmiText.IsEnabled=true;
                    }
                    else
                    { 
                        BmiText.Text="";
                        BmiText.IsEnabled=true;
                    }
                }
                else
                {
                        BmiText.Text="";
                        BmiText.IsEnabled=true;

                }

        }


        // calculate age when dob is given
public async void Datepicker_selected(object sender, DatePickerSelectedValueChangedEventArgs e)
{
    // When PatientDetailsForEdit has set DobText to null, the date is read from the sender and
    // also kept in pubnewdate for SaveButton_Click; otherwise it comes from DobText.
    try
    {   string olddate="";
        if(DobText==null)
       {
        
         var datePicker = sender as DatePicker;
         if (datePicker != null)
        {
            var selectedDate = datePicker.SelectedDate;
            olddate = selectedDate.ToString();
            pubnewdate=olddate;

           
        }
       }
        else
       olddate = DobText.SelectedDate.ToString();

        // Both dates go through their default string form so they can be parsed back and cut at
        // the first space, which drops the time part. This relies on the current culture printing
        // the date before a space.
        string newdate = DateTimeOffset.Now.ToString();

        // A date less than one year before now, or in the future, is rejected with a warning, and
        // the age box keeps its old value. A cleared picker gives an empty string, which
        // Convert.ToDateTime rejects with an exception that the catch logs.
        if (Convert.ToDateTime(olddate) < Convert.ToDateTime(newdate).AddYears(-1))
        {
            char separator = ' ';
            string[] strlisto = olddate.Split(separator);
            olddate = strlisto[0];

            string[] strlistn = newdate.Split(separator);
            newdate = strlistn[0];

            DateTime firstDate = Convert.ToDateTime(olddate);
            DateTime secondDate = Convert.ToDateTime(newdate);

            TimeSpan diff = secondDate.Subtract(firstDate);
            TimeSpan diff1 = secondDate - firstDate;
            // Age is whole calendar years, one less while this year's birthday is still ahead.
            int age = secondDate.Year - firstDate.Year;
            // Example: with a year difference of 24 and the birthday still later in the year,
            // AddYears(24) lands after today, so the age shown is 23.
            if (firstDate.AddYears(age) > secondDate) age--;

            AgeText.Text = age.ToString();
            Console.WriteLine(diff.ToString() + " " + diff1.ToString());
        }
        else
        {
            var mainWindow = new Window();
                    mainWindow.IsVisible=true;
            await ShowPopupMessage("Please select a Valid date", "Warning");
            mainWindow.Close();
                return;
          
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine(ex.Message);
    }
}




        //uploadButton functionality

           private async void UploadButton_Click(object sender, RoutedEventArgs e)
        {   
          // Lets the user pick one jpg, png or gif file, shows it in PImage and records its path
          // in selectedF; the file is not copied until a save runs. Cancelling returns null and
          // changes nothing.
          try{

            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filters.Add(new FileDialogFilter
            {
                Name = "Images",
                Extensions = { "jpg", "png", "gif" }
            });

            openFileDialog.AllowMultiple = false;
            D_NewPatientUC nw = new D_NewPatientUC();

            // The dialog is owned by this control's root, cast to Window.
            var selectedFiles = await openFileDialog.ShowAsync((Window)VisualRoot);

            if (selectedFiles != null && selectedFiles.Length > 0)
            { 

                var selectedFile = selectedFiles[0];


                // Display the selected image in your Avalonia Image control (e.g., PImage)
                var bitmap = new Avalonia.Media.Imaging.Bitmap(selectedFile);
                PImage.Source = bitmap;
                selectedF=selectedFile;
                                
            }

            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }



        //clear all fields
        public void clearboxes()
        {
            // Resets the text boxes and the gender radios only. The title and group combos, the
            // date picker, the picture, selectedF and the gender field keep their values.
            FirstnameText.Clear();
            LastnameText.Clear();
            PatientidText.Clear();

            AgeText.Clear();
            MaleRadio.IsChecked=false;
            FemaleRadio.IsChecked=false;
            OtherRadio.IsChecked=false;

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
        /// Accepts letters joined by single separators, each an apostrophe, comma, period, space or
        /// hyphen followed by a letter or space. Example: "O'Neil" and "Mary-Ann" match, while
        /// "Ann--Lee" and "J2" do not. On a mismatch it shows msg over a throwaway window and
        /// returns nothing to the caller.
        /// </summary>
        public async void ValidateName(string name,string msg)
        {
            string pattern = @"^[a-zA-Z]+(([',. -][a-zA-Z ])?[a-zA-Z]*)*$";
            if(!Regex.IsMatch(name,pattern))
            {
                var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                await MessageBox.Show(mainWindow, msg, "Validation Error", MessageBox.MessageBoxButtons.Ok);
                mainWindow.Close();

                return;
            }
        }


        /// <summary>
        /// True as soon as any character is a digit, not only when all of them are. Example: "ab3"
        /// gives true and "" gives false.
        /// </summary>
        public bool IsNumber(string str)
        {
            foreach (char c in str)
            {
                if (char.IsDigit(c))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// char.IsSymbol counts math, currency, modifier and other symbols but not punctuation.
        /// Example: "a+b" and "5$" give true, while "a!b" and "a@b" give false.
        /// </summary>
        public bool IsSpecialCharacter(string str)
        {
            foreach (char c in str)
            {
                if (char.IsSymbol(c))
                {
                    return true;
                }
            }
            return false;
        }


         private void Phone1TextBox_TextChanged(object sender, KeyEventArgs e)
        {
            // Ensures text only contains numbers and has 10 digits max
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (textBox.Text != null)
                {
                string text = textBox.Text;
                // Example: pasting "98-765 43210 99" leaves "9876543210". The text is assigned
                // back only when the filtering changed it.
                string newText = new string(text.Where(char.IsDigit).ToArray());

                int maxLength = 10;
                if (newText.Length > maxLength)
                {
                    newText = newText.Substring(0, maxLength);
                }

                if (text != newText)
                {
                    textBox.Text = newText;
                }
            };
        }}


         private void Phone2TextBox_TextChanged(object sender, KeyEventArgs e)
        {
             // Ensures text only contains numbers and has 10 digits max
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (textBox.Text != null)
                {
                string text = textBox.Text;
                string newText = new string(text.Where(char.IsDigit).ToArray());

                int maxLength = 10;
                if (newText.Length > maxLength)
                {
                    newText = newText.Substring(0, maxLength);
                }

                if (text != newText)
                {
                    textBox.Text = newText;
                }
            };
        }}

         private void PostcodeTextBox_TextChanged(object sender, KeyEventArgs e)
        {
             // Ensures text only contains numbers and has 6 digits max
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (textBox.Text != null)
                {
                string text = textBox.Text;
                // Example: "56 00-12a3" becomes "560012", because the seventh digit is dropped.
                string newText = new string(text.Where(char.IsDigit).ToArray());

                int maxLength = 6;
                if (newText.Length > maxLength)
                {
                    newText = newText.Substring(0, maxLength);
                }

                if (text != newText)
                {
                    textBox.Text = newText;
                }
            };
        }}

        //email validation 
       public bool IsEmailValid(string email)
        {
            if (string.IsNullOrEmpty(email))
                return true;

            string pattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,4}$";
            return Regex.IsMatch(email, pattern);
        }


        /// <summary>
        /// Returns false below 30 kg; the save methods apply the same threshold inline.
        /// </summary>
        private bool ValidateWeight(float weight)
{
   

    if (weight < 30)
    {
       return false;
    }
    
    return true;
}

     
        public async void createPatient()
{
    // Checks run in order, and each one stops the save with a popup. Phones 1 and 2 must differ,
    // the email must be well formed and not on another row, and neither phone may appear in either
    // phone column of any row. Weight must be at least 30 when it parses, phones must be 10 long,
    // the postcode 6 long, and the required fields present. Only then is the picture copied and
    // the row added.
    try
    {
        // Ensure Phone1Text and Phone2Text are not empty and have valid values
        if (!string.IsNullOrWhiteSpace(Phone1Text.Text) && !string.IsNullOrWhiteSpace(Phone2Text.Text))
        {
            // The phones are compared only when both are filled, so two blank phones are allowed.
            if (Phone1Text.Text == Phone2Text.Text)
            {
                var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                // Phone numbers are the same, display the error message
                await ShowPopupMessage("Phone 1 and Phone 2 \n cannot have the same number.", "Warning");
                mainWindow.Close();
                return;
            }
        }

        // Check if email address is valid
        if (!IsEmailValid(EmailText.Text))
        {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
           
            await ShowPopupMessage("Invalid email address format.", "Warning");
            mainWindow.Close();
            return;
        }

        // Check if email address is already in use
        if (!string.IsNullOrEmpty(EmailText.Text))
        {
            using (var context = new DataContext())
            {
                var existingPatientWithEmail = context.Patients.FirstOrDefault(p => p.Email == EmailText.Text);
                if (existingPatientWithEmail != null)
                {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                  
                    await ShowPopupMessage("Email address is already in use.", "Warning");
                    mainWindow.Close();
                    return;
                }
            }
        }

         if (!string.IsNullOrEmpty(Phone1Text.Text))
            {
                using (var context = new DataContext())
                {
                    // Phone 1 is matched against both stored columns, so a number stored as
                    // another patient's second phone also counts as taken.
                    var existingPatientWithPhone = context.Patients.FirstOrDefault(p => p.Phone1 == Convert.ToInt64(Phone1Text.Text) ||p.Phone2 == Convert.ToInt64(Phone1Text.Text));
                    if (existingPatientWithPhone != null)
                    {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                       
                        await ShowPopupMessage("Phone number is already in use.", "Warning");
                        mainWindow.Close();
                        return;
                    }
                }
            }
        

            if (!string.IsNullOrEmpty(Phone2Text.Text))
            {
                using (var context = new DataContext())
                {
                    var existingPatientWithPhone = context.Patients.FirstOrDefault(p => p.Phone1 == Convert.ToInt64(Phone2Text.Text) || p.Phone2 == Convert.ToInt64(Phone2Text.Text));
                    if (existingPatientWithPhone != null)
                    {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                        await ShowPopupMessage("Phone number is already in use.", "Warning");
                        mainWindow.Close();
                        return;
                    }
                }
            }

          // Weight text that does not parse leaves weight at 0, because TryParse sets its out
          // value to 0 on failure, and the save goes on to store 0.
          float weight=0;
       if((!string.IsNullOrWhiteSpace(WeightText.Text)))
       {
        var weightWithoutUnit=WeightText.Text.Replace("kg", "").Trim();
        if (float.TryParse(weightWithoutUnit, out weight))
            {
                
                    if (weight < 30)
                    {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                      
                        await ShowPopupMessage("Weight should be at least 30 kg.", "Warning");
                        mainWindow.Close();
                        return;
                    }
            }
       }


        float height=0;
        if(!string.IsNullOrEmpty(HeightText.Text))
        {
            // Height text that is not empty must parse. Otherwise float.Parse throws, the outer
            // catch logs it, and nothing is saved.
            height = float.Parse(HeightText.Text.Replace("cm", "").Trim());
        }

         // Filled phone boxes must hold exactly 10 characters. The uniqueness lookups above have
         // already run by this point.
         if ((!string.IsNullOrEmpty(Phone1Text.Text) && Phone1Text.Text.Length != 10) || (!string.IsNullOrEmpty(Phone2Text.Text) && Phone2Text.Text.Length != 10))
        {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
           
            await ShowPopupMessage("Invalid phone number", "Warning");
            mainWindow.Close();
            return;
        }

        if (!string.IsNullOrEmpty(PostcodeText.Text) && PostcodeText.Text.Length != 6)
        {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
            
            await ShowPopupMessage("Invalid Postcode", "Warning");
            mainWindow.Close();
            return;
        }

        // Required: first name, last name, patient ID, a whole-number age and one gender radio.
        // The trimmed names only feed the check below; the untrimmed text is what gets stored.
        string firstName = FirstnameText.Text?.Trim();
string lastName = LastnameText.Text?.Trim();

        // Check for mandatory fields
            if (!(string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName) ||
            string.IsNullOrWhiteSpace(PatientidText.Text) || !int.TryParse(AgeText.Text, out _) ||
            !(MaleRadio.IsChecked == true || FemaleRadio.IsChecked == true || OtherRadio.IsChecked == true)))
        {
            // Reached only when every required field passes: the inner OR turns true on the first
            // failing test and the leading ! inverts it. For example, a blank last name sends
            // control to the else branch with "Enter all required fields".
            string sourcePath;
           
            // Without an upload, the default picture path is used. PatientidText is non-blank
            // here, so its null test always passes, and selectedF keeps the default for later
            // saves.
            if(selectedF==null)
            {
                if (PatientidText.Text != null)
                {
                 selectedF="./BELBENEX/uppicture.jpg";   
                }
            }

                sourcePath=selectedF;
        
            // Copy the selected image to the destination folder
           
            destinationPath = "Photos/"+PatientidText.Text+".jpg";


             Console.WriteLine(destinationPath);

         

          if (sourcePath != null)
          {
            // Copy the selected image to the destination folder
           
             try
             {
                // File.Copy does not overwrite, so an existing Photos/<PatientId>.jpg makes it
                // throw. The save then stops after logging and no row is added. A missing source
                // file ends the same way.
                File.Copy(sourcePath, destinationPath);
             }  
                catch (Exception ex)
            {Console.WriteLine("File Exists" + ex.Message);
                return;
            }
          
            }

        
           

        

            using (var context = new DataContext())
            {       
                // Fallbacks when nothing is selected: the title becomes NIL and the group an empty
                // string.
                string selectedtitle="NIL";
                if (TitleCombo.SelectedItem != null)
                    {
                        selectedtitle = (TitleCombo.SelectedItem).ToString();
                    }
                    var title=selectedtitle;
                    var firstname=FirstnameText.Text;
                    var lastname=LastnameText.Text;
                    var patientid=PatientidText.Text;
                    string groupName = "";
                        if (GroupCombo.SelectedItem != null)
                        {
                            groupName = (GroupCombo.SelectedItem).ToString();
                            Console.WriteLine(groupName);
                        }
                    var groupname=groupName;
                    
                    if (MaleRadio.IsChecked == true)
                    {
                        gender = "Male";
                    }
                    else if (FemaleRadio.IsChecked == true)
                    {
                        gender = "Female";
                    }
                    else if (OtherRadio.IsChecked == true)
                    {
                        gender = "Other";
                    }

                    // SelectedDate's string form is cut at the first space to keep only the date
                    // part. With no date picked, SelectedDate is null, its ToString is empty, and
                    // Dob is stored as an empty string.
                    string olddate=DobText.SelectedDate.ToString();
                    
                    
                    

                    char separator = ' ';
                   string[] strlisto = olddate.Split(separator);
                   var  dob =strlisto[0];


                    var age =0;
                    if(AgeText.Text!=null)
                    {
                        // AgeText already passed int.TryParse in the required-field test, so this
                        // parse succeeds.
                        age =int.Parse(AgeText.Text);
                    }
                    else
                    {
                        age=0;
                    }
                    float bmi = 0;
                    if(!string.IsNullOrEmpty(BmiText.Text))
                    {
                         // BmiText holds CalculateBMI's two-decimal text, such as 22.49.
                         bmi = float.Parse(BmiText.Text);
                    }
                    else
                    {
                        bmi=0;
                    }

                    var patientImage= destinationPath.ToString();
                    var address=AddressText.Text;
                    var city= CityText.Text;
                    var state=StateText.Text;
                    var country=CountryText.Text;
                    // Numeric columns drop leading zeros: postcode "012345" is stored as 12345 and
                    // phone "0123456789" as 123456789, and PatientDetailsForEdit shows them that
                    // way. Empty boxes are stored as 0.
                    var postcode=string.IsNullOrEmpty(PostcodeText.Text)?0:Convert.ToInt32(PostcodeText.Text);
                    var phone1=string.IsNullOrEmpty(Phone1Text.Text)?0:Convert.ToInt64(Phone1Text.Text);
                    var phone2=string.IsNullOrEmpty(Phone2Text.Text)?0:Convert.ToInt64(Phone2Text.Text);
                    var email=EmailText.Text;
                    var companyname=insCompanyText.Text;
                    var insuranceno=insNumberText.Text;
                    var checkselected = false;


                    // These test the untrimmed text; IsNullOrWhiteSpace gives the same answer as
                    // it did for the trimmed copies checked above.
                    if (string.IsNullOrWhiteSpace(firstname) )
                {   var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                   await ShowPopupMessage("Please enter the First name", "Warning");
                   mainWindow.Close();
                    return;
                }
                if (string.IsNullOrWhiteSpace(lastname) )
                {   
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                   await ShowPopupMessage("Please enter the Last name", "Warning");
                   mainWindow.Close();
                    return;
                }
                if (string.IsNullOrWhiteSpace(patientid) )
                {   
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                   await ShowPopupMessage("Please enter the patient id", "Warning");
                   mainWindow.Close();
                    return;
                }

                // Every path that reaches here has one radio checked, so gender was set just
                // above.
                if(gender==null)
                {
                    inputGender();

                }


                    if(firstname!=null && lastname!=null &&patientid != null && gender!=null)
                    {
                 


                    // The row is added and saved within the same context, and isSelected starts as
                    // false.
                    context.Patients.Add(new Patient {
                        Title=(title).ToString(), 
                        FirstName= firstname,
                        LastName=lastname,
                        PatientId=patientid,
                        GroupName=(groupname).ToString(),
                        Age=age,
                        PatientImage=patientImage,
                        Gender=gender,
                        Dob=dob,
                        Height=height,
                        Weight=weight,
                        BMI=bmi,
                        Address=address,
                        City=city,
                        State=state,
                        Country=country,
                        Postcode=postcode,
                        Phone1=phone1,
                        Phone2=phone2,
                        Email=email,
                        InsuranceCompany=companyname,
                        InsuranceNumber=insuranceno,
                        isSelected=checkselected
                    });
                    // SaveChanges writes the row before the confirmation popup. After the popup is
                    // dismissed, Refresh runs and panel1 gets a fresh PatientUC.
                    context.SaveChanges();
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                       await ShowPopupMessage("New record added", "Confirmation");
                       mainWindow.Close();
                       Refresh();
                       gotoPatientUc();
                    }
                    
            }
            
       }
       else
        {
                    
                    // Any missing required field ends here with one generic message.
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                       await ShowPopupMessage("Enter all required fields", "Warning");
                       mainWindow.Close();
            return;
        
       }

    }
    catch(Exception ex)
    {
        Console.WriteLine(ex.ToString());
    }
}


       /// <summary>
       /// Builds a separate PatientUC and calls its Read. That instance is not added to any panel
       /// here; navigation adds its own new PatientUC.
       /// </summary>
       public void Refresh()
        {
            PatientUC patientUc = new PatientUC();
            patientUc.Read();

        }
        private void setup(string message)
        {
            Window popupWindow = new Window
            {
                Height = 200,
                Width = 400,
                Title = "New Update"
            };             
            Grid grid = new Grid
            {
                Height = 180,
                Width = 380,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            };            
            var textBlock = new Avalonia.Controls.TextBlock
            {
                Text = message,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                TextAlignment = Avalonia.Media.TextAlignment.Center
            }; 
            var btn = new Avalonia.Controls.Button
            {
                Content = "OK",
                Name = "Close"
            };
            // Show is non-modal, so setup returns while the window stays open.
            popupWindow.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen;
            popupWindow.Show();
        }

        public void CloseClick(Window w)
        {
            w.Close();
        }


        /// <summary>
        /// Called by newsave with the database-generated Id once SaveChanges has filled it in.
        /// </summary>
        public void SetPatientId(int patientId)
        {
            pId = patientId;
        }

//save for import

 public async void newsave()
{
    // Save path for the import button. The checks match createPatient up to the required fields,
    // except that the phone-length and postcode checks are absent and the email-format popup is
    // titled Error. Inside the required branch, weight is mandatory.
    try
    {
        // Ensure Phone1Text and Phone2Text are not empty and have valid values
        if (!string.IsNullOrWhiteSpace(Phone1Text.Text) && !string.IsNullOrWhiteSpace(Phone2Text.Text))
        {
            if (Phone1Text.Text == Phone2Text.Text)
            {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                // Phone numbers are the same, display the error message
                await ShowPopupMessage("Phone 1 and Phone 2 \n cannot have the same number.", "Warning");
                mainWindow.Close();
                return;
            }
        }

        // Check if email address is valid
        if (!IsEmailValid(EmailText.Text))
        {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
           
            await ShowPopupMessage("Invalid email address format.", "Error");
            mainWindow.Close();
            return;
        }

        // Check if email address is already in use
        if (!string.IsNullOrEmpty(EmailText.Text))
        {
            using (var context = new DataContext())
            {
                var existingPatientWithEmail = context.Patients.FirstOrDefault(p => p.Email == EmailText.Text);
                if (existingPatientWithEmail != null)
                {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                  
                    await ShowPopupMessage("Email address is already in use.", "Warning");
                    mainWindow.Close();
                    return;
                }
            }
        }

         if (!string.IsNullOrEmpty(Phone1Text.Text))
            {
                using (var context = new DataContext())
                {
                    var existingPatientWithPhone = context.Patients.FirstOrDefault(p => p.Phone1 == Convert.ToInt64(Phone1Text.Text) ||p.Phone2 == Convert.ToInt64(Phone1Text.Text));
                    if (existingPatientWithPhone != null)
                    {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                       
                        await ShowPopupMessage("Phone number is already in use.", "Warning");
                        mainWindow.Close();
                        return;
                    }
                }
            }
        

            if (!string.IsNullOrEmpty(Phone2Text.Text))
            {
                using (var context = new DataContext())
                {
                    var existingPatientWithPhone = context.Patients.FirstOrDefault(p => p.Phone1 == Convert.ToInt64(Phone2Text.Text) || p.Phone2 == Convert.ToInt64(Phone2Text.Text));
                    if (existingPatientWithPhone != null)
                    {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                        await ShowPopupMessage("Phone number is already in use.", "Warning");
                        mainWindow.Close();
                        return;
                    }
                }
            }


        string firstName = FirstnameText.Text?.Trim();
string lastName = LastnameText.Text?.Trim();

        // Check for mandatory fields
        if (!(string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName) ||
            string.IsNullOrWhiteSpace(PatientidText.Text) || !int.TryParse(AgeText.Text, out _) ||
            !(MaleRadio.IsChecked == true || FemaleRadio.IsChecked == true || OtherRadio.IsChecked == true)))
        {
                    float weight = 0;
                    if(!string.IsNullOrWhiteSpace(WeightText.Text))
                    {
                        // The TryParse result is ignored. Empty or unparsable text leaves weight
                        // at 0, which the next test rejects.
                        float.TryParse(WeightText.Text.Replace("kg", "").Trim(), out weight);
                    }
                    if(weight< 30)
                    {var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                       await ShowPopupMessage("Weight should be at least 30 kg", "Warning");
                       mainWindow.Close();
                        return;

                    }
            string sourcePath;
            if(selectedF==null)
            {
                if (PatientidText.Text != null)
                {
                 selectedF="./BELBENEX/uppicture.jpg";   
                }
            }
                 sourcePath = selectedF;
        

        destinationPath = "Photos/" + PatientidText.Text + ".jpg";
         Console.WriteLine(destinationPath);
        

    
      // Same copy rule as createPatient: an existing Photos/<PatientId>.jpg stops the save before
      // any row is added, and pId keeps its previous value.
      if (sourcePath != null)
        {
            // Copy the selected image to the destination folder
            
            try
            {
                File.Copy(sourcePath, destinationPath);
            }
            catch (Exception ex)
            {Console.WriteLine("File Exists" + ex.Message);
                return;
            }
          
           
        }
        

        
                 

            using (var context = new DataContext())
            {       
                string selectedtitle="NIL";
                if (TitleCombo.SelectedItem != null)
                    {
                        selectedtitle = (TitleCombo.SelectedItem).ToString();
                    }
                    var title=selectedtitle;
                    var firstname=FirstnameText.Text;
                    var lastname=LastnameText.Text;
                    var patientid=PatientidText.Text;
                    string groupName = "";
                        if (GroupCombo.SelectedItem != null)
                        {
                            groupName = (GroupCombo.SelectedItem).ToString();
                            Console.WriteLine(groupName);
                        }
                    var groupname=groupName;
                    
                    if (MaleRadio.IsChecked == true)
                    {
                        gender = "Male";
                    }
                    else if (FemaleRadio.IsChecked == true)
                    {
                        gender = "Female";
                    }
                    else if (OtherRadio.IsChecked == true)
                    {
                        gender = "Other";
                    }

                   
                    
                    string olddate=DobText.SelectedDate.ToString();
                    
                    
                    

                    char separator = ' ';
                   string[] strlisto = olddate.Split(separator);
                   var  dob =strlisto[0];


                    var age =0;
                    if(AgeText.Text!=null)
                    {
                        age =int.Parse(AgeText.Text);
                    }
                    else
                    {
                        age=0;
                    }

                    
                    float height=0;
                    if(!string.IsNullOrEmpty(HeightText.Text))
                    {
                        // Unlike createPatient, height is parsed after the picture copy. Bad
                        // height text throws here, the catch logs it, no row is added, and the
                        // copied file stays in Photos.
                        height = float.Parse(HeightText.Text.Replace("cm", "").Trim());
                    }
                    else
                    {
                        height=0;
                    }
                    float bmi = 0;
                    if(!string.IsNullOrEmpty(BmiText.Text))
                    {
                         bmi = float.Parse(BmiText.Text);
                    }
                    else
                    {
                        bmi=0;
                    }
                    var patientImage= destinationPath.ToString();
                    var address=AddressText.Text;
                    var city= CityText.Text;
                    var state=StateText.Text;
                    var country=CountryText.Text;
                    var postcode=string.IsNullOrEmpty(PostcodeText.Text)?0:Convert.ToInt32(PostcodeText.Text);
                    var phone1=string.IsNullOrEmpty(Phone1Text.Text)?0:Convert.ToInt64(Phone1Text.Text);
                    var phone2=string.IsNullOrEmpty(Phone2Text.Text)?0:Convert.ToInt64(Phone2Text.Text);
                    var email=EmailText.Text;
                    var companyname=insCompanyText.Text;
                    var insuranceno=insNumberText.Text;
                    var checkselected = false;




                 if (string.IsNullOrWhiteSpace(firstname) )
                {   var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                   await ShowPopupMessage("Please enter the First name", "Warning");
                   mainWindow.Close();
                    return;
                }
                if (string.IsNullOrWhiteSpace(lastname) )
                {   
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                   await ShowPopupMessage("Please enter the Last name", "Warning");
                   mainWindow.Close();
                    return;
                }
                if (string.IsNullOrWhiteSpace(patientid) )
                {   
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                   await ShowPopupMessage("Please enter the patient id", "Warning");
                   mainWindow.Close();
                    return;
                }

                if(gender==null)
                {
                    inputGender();

                }

                   



                    if(firstname!=null && lastname!=null &&patientid != null && gender!=null)
                    {
                 

                


                    // The returned EntityEntry is kept so that the generated Id can be read after
                    // SaveChanges.
                    var added=context.Patients.Add(new Patient {
                        Title=(title).ToString(), 
                        FirstName= firstname,
                        LastName=lastname,
                        PatientId=patientid,
                        GroupName=(groupname).ToString(),
                        Age=age,
                        PatientImage=patientImage,
                        Gender=gender,
                        Dob=dob,
                        Height=height,
                        Weight=weight,
                        BMI=bmi,
                        Address=address,
                        City=city,
                        State=state,
                        Country=country,
                        Postcode=postcode,
                        Phone1=phone1,
                        Phone2=phone2,
                        Email=email,
                        InsuranceCompany=companyname,
                        InsuranceNumber=insuranceno,
                        isSelected=checkselected
                    });
                    context.SaveChanges();
                    // Must follow SaveChanges, because that call fills in the database-generated
                    // Id.
                    SetPatientId(added.Entity.Id);
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                       await ShowPopupMessage("New record added", "Confirmation");
                       mainWindow.Close();
                       Refresh();
                       gotoPatientUc();
                    }

                    
            }
            
       }
       else
        {
                    var mainWindow = new Window();
                    mainWindow.IsVisible=true;
                       await ShowPopupMessage("Enter all required fields", "Warning");
                       mainWindow.Close();
                        return;
        
       }

    }
    catch(Exception ex)
    {
        Console.WriteLine(ex.ToString());
    }
}

// for new import
public void newimport()
{   
    try{
        
        
         NewImportcsvs GetNewData= new NewImportcsvs();
        // pId is the Id of the record newsave has just added (it calls SetPatientId after
        // SaveChanges).
        GetNewData.GetFolderNames(pId);

    }
    catch(Exception ex)
    {
        Console.WriteLine(ex.ToString());
    }
}
    /// <summary>
    /// newsave is not awaited. When every check passes, its lookups, file copy and SaveChanges all
    /// run before its first await, so pId is set by the time it returns. When a check stops the
    /// save, pId stays 0 and nothing is imported.
    /// </summary>
    private void SaveimportButton_Click(object sender, RoutedEventArgs e)
        {   
            newsave(); //This is to save the Patient Details
            if (pId != 0)
            newimport();// This is to import the csvs to the immediately created patients

        }


        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {   try{
            
            // idGot starts as an empty string, so createPatient runs only after
            // PatientDetailsForEdit was called with null. In every other case the form is treated
            // as an edit.
            if(idGot==null)
            {

                createPatient();

            }
            else
            {
                string myolddate;
                // DobText is null after editing a record with no stored Dob, and the date then
                // comes from pubnewdate, which Datepicker_selected fills. If no date was picked at
                // all, pubnewdate is null.
                if(DobText==null || !DobText.SelectedDate.HasValue)
                {
                    myolddate=pubnewdate;
                }
                else
                {
                    myolddate = DobText.SelectedDate.ToString();
                }
                UpdatePatient(PatientidText.Text, myolddate);
                
            }

        }
        catch(Exception e1)
                {
                    Console.WriteLine(e1.ToString());
                }

        }

        /// <summary>
        /// True only for exactly 10 digits, such as "9876543210". Empty text, "98765 4321" and 11
        /// digits all give false.
        /// </summary>
        private bool IsPhoneNumberValid(string phoneNumber)
   {
    // Perform validation on the phone number (e.g., check if it's not empty and is of valid format)
    
    return !string.IsNullOrEmpty(phoneNumber) && phoneNumber.Length == 10 && phoneNumber.All(char.IsDigit);
}


        /// <summary>
        /// Finds the master window through the clicked control and adds a new PatientUC to its
        /// panel1 without removing existing children. A root that is not a D_MasterWindow gives
        /// null, and the resulting exception is logged.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {   
          try
         {
            Control ucp=(Control)sender;
            var parentWindow = ucp?.GetVisualRoot() as D_MasterWindow;
             var layoutPanel = parentWindow.FindControl<Panel>("panel1");
            PatientUC pUC=new PatientUC();
            layoutPanel.Children.Add(pUC);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

        }
        //when editing the grid button event
   public void PatientDetailsForEdit(String id)
{
      // Loads the row whose PatientId equals id into the controls and switches the header to
      // update mode. idGot is stored before the try, so SaveButton_Click routes to an update even
      // if the loading below fails.
      idGot=id;
    try
    {
        
        if (id != null)
        {
            HeaderLabel.Content = $"/ UPDATE PATIENT";
           
            var groupname="";
            using (var context = new DataContext())
            {
                // A missing row leaves patientData null, so the next read throws; the catch logs
                // it after the header has already changed.
                patientData = context.Patients.Where(p => p.PatientId == id).FirstOrDefault();
                
            }
            var firstname=patientData.FirstName;
            groupname=patientData.GroupName;
            Console.WriteLine(firstname);

            GroupCombo.SelectedItem = groupname;
            TitleCombo.SelectedItem = patientData.Title;
            FirstnameText.Text = firstname;
            LastnameText.Text = patientData.LastName;
            PatientidText.Text = patientData.PatientId;
            // The ID box is shown read-only with a grey background, and oldpatid keeps the loaded
            // value for UpdatePatient's lookup.
            PatientidText.IsEnabled=true;
            PatientidText.IsReadOnly=true;
            PatientidText.Background=new SolidColorBrush(Avalonia.Media.Color.Parse("#8C8C8C"),1);
            oldpatid=PatientidText.Text;
            AgeText.Text = patientData.Age.ToString();
            // Any stored gender other than Male or Female checks Other.
            if (patientData.Gender.Equals("Male")){
               MaleRadio.IsChecked=true;
            }
            else if (patientData.Gender.Equals("Female")){
                FemaleRadio.IsChecked=true;
            }
            else
            {
               OtherRadio.IsChecked=true;
            }

            // Zero in a numeric column means empty, so a stored 0 for height, weight, BMI,
            // postcode or phone shows as a blank box.
            if (patientData.Height!=0){
                HeightText.Text =$"{patientData.Height} cm";
            }
            else
            {
                HeightText.Text ="";
            }

            if(patientData.Weight!=0)
            { 
                WeightText.Text = $"{patientData.Weight} kg";
            }else
            {
                WeightText.Text ="";
            }
            if(patientData.BMI!=0)
            {
                BmiText.Text = patientData.BMI.ToString();
            }
            else
            {
                BmiText.Text = "";
            }

            if(!string.IsNullOrEmpty(patientData.Dob))
            {string serverDateStr =patientData.Dob+",0,0,0," ;
        string littleEndianPatternStr = "dd-MM-yyyy,H,m,s,";

        DateTimeOffset date1 = DateTimeOffset.ParseExact(serverDateStr, littleEndianPatternStr, System.Globalization.CultureInfo.InvariantCulture);
            DobText.SelectedDate=date1;
            }
            else
            {
                // With no stored Dob the field is set to null, though the picker stays on screen.
                // Datepicker_selected and SaveButton_Click then take the date from pubnewdate.
                DobText=null;
            }
            
           
           AddressText.Text =patientData.Address;
           CityText.Text =patientData.City;
           StateText.Text =patientData.State;
           CountryText.Text=patientData.Country;
            if(patientData.Postcode!=0)
            {PostcodeText.Text=(patientData.Postcode).ToString();
            }
            else
            {
                 PostcodeText.Text="";
            }
            if(patientData.Phone1 != 0)
            {
           Phone1Text.Text=(patientData.Phone1).ToString();
            }
            else
            {
                 Phone1Text.Text="";
            }
            if(patientData.Phone2 != 0)
            {
           Phone2Text.Text=(patientData.Phone2).ToString();
            }
            else
            {
                 Phone2Text.Text="";
            }
            EmailText.Text=patientData.Email;
            insCompanyText.Text=patientData.InsuranceCompany;
           insNumberText.Text=patientData.InsuranceNumber;
           
           // Loading the bitmap from the stored path throws if the file is gone.
           // patientImageFromdb is set only after the load succeeds.
           var bitmap = new Avalonia.Media.Imaging.Bitmap(patientData.PatientImage);
           PImage.Source = bitmap;
           patientImageFromdb=patientData.PatientImage;


            
        }
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
}





        //update patient into Table
        public async void UpdatePatient(string patientId, string mynewdate)
        {   
            // Validates the edited form, asks Yes or No, and then rewrites the row found by
            // oldpatid. The uniqueness lookups skip the row whose PatientId equals patientId, and
            // only Phone 1 is checked for reuse. Changes are saved only when the answer is Yes.
            try{
                
                // Check if email address is valid
        if (!IsEmailValid(EmailText.Text))
        {var mainWindows = new Window();
                    mainWindows.IsVisible=true;
           
            await ShowPopupMessage("Invalid email address format.", "Error");
            mainWindows.Close();
            return;
        }

        // Check if email address is already in use
        if (!string.IsNullOrEmpty(EmailText.Text))
        {
            using (var context = new DataContext())
            {
                var existingPatientWithEmail = context.Patients.FirstOrDefault(p => p.Email == EmailText.Text && p.PatientId != patientId);
                if (existingPatientWithEmail != null)
                {
                    var mainWindows = new Window();
                    mainWindows.IsVisible=true;
                    await ShowPopupMessage("Email address is already in use.", "Warning");
                    mainWindows.Close();
                    return;
                }
            }
        }
          if (!string.IsNullOrEmpty(Phone1Text.Text))
            {
                using (var context = new DataContext())
                {
                    var existingPatientWithPhone = context.Patients.FirstOrDefault(p => (p.Phone1 == Convert.ToInt64(Phone1Text.Text) || p.Phone2 == Convert.ToInt64(Phone1Text.Text)) && p.PatientId!=patientId);
                    if (existingPatientWithPhone != null)
                    {
                        var mainWindows = new Window();
                    mainWindows.IsVisible=true;
                        await ShowPopupMessage("Phone number is already in use.", "Warning");
                        mainWindows.Close();
                        return;
                    }
                }
            }



        
            // Checking mandatory fields
            if (string.IsNullOrWhiteSpace(FirstnameText.Text?.Trim()) || string.IsNullOrWhiteSpace(LastnameText.Text?.Trim()))
            {
                var mainWindows = new Window();
                    mainWindows.IsVisible=true;
                await ShowPopupMessage("First name and last name are required.", "Warning");
                mainWindows.Close();
                return;
            }

            // Phone number validation
        if (!string.IsNullOrEmpty(Phone1Text.Text))
        {
            // A filled phone must be 10 characters long and parse as a long.
            if (Phone1Text.Text.Length != 10 || !long.TryParse(Phone1Text.Text, out _))
            {
               var mainWindows = new Window();
                    mainWindows.IsVisible=true;
                await ShowPopupMessage("Phone 1 is invalid.", "Warning");
                mainWindows.Close();
                return;
            }
        }

        if (!string.IsNullOrEmpty(Phone2Text.Text))
        {
            if (Phone2Text.Text.Length != 10 || !long.TryParse(Phone2Text.Text, out _))
            {
               var mainWindows = new Window();
                    mainWindows.IsVisible=true;
                await ShowPopupMessage("Phone 2 is invalid.", "Warning");
                mainWindows.Close();
                return;
            }
        }

        if (!string.IsNullOrEmpty(PostcodeText.Text) && PostcodeText.Text.Length != 6)
        {
            var mainwindow = new Window();
                    mainwindow.IsVisible=true;
                await ShowPopupMessage("Postcode Invalid", "Warning");
                mainwindow.Close();
                return;
        }
     
    float weight = 0;
       if (!string.IsNullOrEmpty(WeightText.Text))
{
    var weightWithoutUnit = WeightText.Text.Replace("kg", "").Trim();

    // Weight text that does not parse leaves weight at 0, and 0 is stored.
    if (float.TryParse(weightWithoutUnit, out float parsedWeight))
    {
        weight = parsedWeight;

        if (weight < 30)
        {
            var mainWindows = new Window();
            mainWindows.IsVisible = true;
            await ShowPopupMessage("Weight should be at least 30 kg.", "Warning");
            mainWindows.Close();
            return;
        }
    }
}

        var mainWindow = new Window();
                    mainWindow.IsVisible=true;
     // The confirmation uses a throwaway window as its owner. Any answer other than Yes only logs,
     // leaving the row and the files untouched.
     var result1 = await MessageBox.Show(mainWindow, "Do You want to update?", "Confirmation", MessageBox.MessageBoxButtons.YesNo);
     mainWindow.Close();
               
     if (result1 == MessageBox.MessageBoxResult.Yes)
{
    // A new picture or a changed ID first deletes Photos/<oldpatid>.jpg. Deleting frees that name,
    // so the copy, which does not overwrite, can reuse it when the ID is unchanged. File.Delete
    // does nothing when the file is absent.
    if (selectedF != null || oldpatid != PatientidText.Text)

    {string sourceFilePath = "Photos/" + oldpatid + ".jpg";
      File.Delete(sourceFilePath);
       sourcePath = selectedF;
        


        destinationPath = "Photos/" + PatientidText.Text + ".jpg";

        System.Console.WriteLine(sourcePath);
        System.Console.WriteLine(destinationPath);

        File.Copy(sourcePath, destinationPath);

     
       
    }
    else
    {
        // With no new picture and the same ID, the stored image path is kept.
        destinationPath= patientImageFromdb;
    }

                using (var context = new DataContext())
                {       string selectedtitle="NIL";
                    if (TitleCombo.SelectedItem != null)
                    {
                        selectedtitle = (TitleCombo.SelectedItem).ToString();
                    }
                    var title=selectedtitle;
                    var firstname=FirstnameText.Text;
                    var lastname=LastnameText.Text;
                    var patientid=PatientidText.Text;
                    string groupName = "";
                        if (GroupCombo.SelectedItem != null)
                        {
                            groupName = (GroupCombo.SelectedItem).ToString();
                            Console.WriteLine(groupName);
                        }
                    var groupname=groupName;
                    // This local gender hides the field and stays Other when neither Male nor
                    // Female is checked.
                    var gender="Other";
                    if (MaleRadio.IsChecked == true)
                    {
                        gender = "Male";
                    }
                    else if (FemaleRadio.IsChecked == true)
                    {
                        gender = "Female";
                    }
                    System.Console.WriteLine(gender);
                    
                    // DobText wins when it is present; otherwise the caller's date is used. A null
                    // date stores a null Dob, and an empty one stores an empty string.
                    string olddate=mynewdate;
                    if (DobText != null)
                    olddate = DobText.SelectedDate.ToString();
                    else
                    {
                        olddate = mynewdate;
                    }

                   
                    

                    char separator = ' ';
                    string dob;
                   if(olddate!=null)
                   {string[] strlisto = olddate.Split(separator);
                    dob =strlisto[0];
                   }
                   else
                   dob=null;


                    // Convert.ToInt32 returns 0 for null text but throws for an empty string, and
                    // the outer catch logs that.
                    var age =  Convert.ToInt32(AgeText.Text);
                    float height=0;
                    if(!string.IsNullOrEmpty(HeightText.Text))
                    {height = float.Parse(HeightText.Text.Replace("cm", "").Trim());}

                    float bmi =0;
                    if(BmiText.Text!="")
                    {
                        bmi = float.Parse(BmiText.Text);
                    }
                    var patientImage= destinationPath.ToString();
                    var address=AddressText.Text;
                    var city= CityText.Text;
                    var state=StateText.Text;
                    var country=CountryText.Text;
                    var postcode=0;
                        if(PostcodeText.Text!="")
                        {
                             postcode=Convert.ToInt32(PostcodeText.Text);
                        }

                        var phone1=0L;
                        if(Phone1Text.Text!="")
                        {
                             phone1=Convert.ToInt64(Phone1Text.Text);
                        }

                    var phone2=0L;
                        if(Phone2Text.Text!="")
                        {
                            phone2=Convert.ToInt64(Phone2Text.Text);
                        }

                    var email=EmailText.Text;
                    var companyname=insCompanyText.Text;
                    var insuranceno=insNumberText.Text;
                    // Every value is already in a local, so clearing the form here does not change
                    // what is saved. If no row matches oldpatid, the form is cleared and nothing
                    // is written.
                    clearboxes();

                
                    // The lookup uses oldpatid, not the current ID, so the row is found even
                    // though its PatientId column is rewritten below.
                    var recordToUpdate = context.Patients.Where(r => r.PatientId == oldpatid).FirstOrDefault();
                    if (recordToUpdate != null)
                    {
                           recordToUpdate.Title=(title).ToString(); 
                           recordToUpdate.FirstName=firstname;
                           recordToUpdate.LastName=lastname;
                           recordToUpdate.PatientId=patientid;
                           recordToUpdate.GroupName=(groupname).ToString();
                           recordToUpdate.Age=age;
                           recordToUpdate.PatientImage= patientImage;
                           recordToUpdate.Gender=gender;
                           recordToUpdate.Dob=dob;
                           recordToUpdate.Height=height;
                           recordToUpdate.Weight=weight;
                           recordToUpdate.BMI=bmi;
                           recordToUpdate.Address=address;
                           recordToUpdate.City=city;
                            recordToUpdate.State=state;
                           recordToUpdate.Country=country;
                           recordToUpdate.Postcode=postcode;
                           recordToUpdate.Phone1=phone1;
                           recordToUpdate.Phone2=phone2;
                           recordToUpdate.Email=email;
                           recordToUpdate.InsuranceCompany=companyname;
                           recordToUpdate.InsuranceNumber=insuranceno;

                          

                            
                            // After saving, the profile view opens for this row's Id.
                            context.SaveChanges();
                            Refresh();

                                        

                           gotopatientProfileUc(recordToUpdate.Id);
                      
                    }
                    
                }
                
}
else
{
     Console.WriteLine("Updation Cancelled");
}
           
    }
    catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

/// <summary>
/// Adds a new PatientUC to the master window's panel1; this form is not removed here. Outside a
/// D_MasterWindow the root is null, and the resulting exception is logged.
/// </summary>
public  void gotoPatientUc()
{   try
        {   
            var parentWindow = this.GetVisualRoot() as D_MasterWindow;
            var layoutPanel = parentWindow.FindControl<Panel>("panel1");
            PatientUC pUC=new PatientUC();
            layoutPanel.Children.Add(pUC);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
}
    /// <summary>
    /// Calls ReadPatientDetails with the Id on a new D_PatientProfileUC before adding it to panel1.
    /// Outside a D_MasterWindow the exception is logged.
    /// </summary>
    public  void gotopatientProfileUc(int Id)
{    
    try
        {
            var parentWindow = this.GetVisualRoot() as D_MasterWindow;
            
            var layoutPanel = parentWindow.FindControl<Panel>("panel1");
            D_PatientProfileUC patientprofileUC = new D_PatientProfileUC();
            patientprofileUC.ReadPatientDetails(Id);
            layoutPanel.Children.Add(patientprofileUC);
            

            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
}
        /// <summary>
        /// With loadXaml true, the markup is loaded first so that FindControl can resolve each
        /// name. With false, only the lookups run, against whatever content the control already
        /// has.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml) {
                Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            HomeLinkText = this.FindControl<global::Avalonia.Controls.Label>("HomeLinkText");
            PatientsLinkText = this.FindControl<global::Avalonia.Controls.Label>("PatientsLinkText");
            HeaderLabel = this.FindControl<global::Avalonia.Controls.Label>("HeaderLabel");
            PImage = this.FindControl<global::Avalonia.Controls.Image>("PImage");
            TitleCombo = this.FindControl<global::Avalonia.Controls.ComboBox>("TitleCombo");
            FirstnameText = this.FindControl<global::Avalonia.Controls.TextBox>("FirstnameText");
            LastnameText = this.FindControl<global::Avalonia.Controls.TextBox>("LastnameText");
            PatientidText = this.FindControl<global::Avalonia.Controls.TextBox>("PatientidText");
            GroupCombo = this.FindControl<global::Avalonia.Controls.ComboBox>("GroupCombo");
            MaleRadio = this.FindControl<global::Avalonia.Controls.RadioButton>("MaleRadio");
            FemaleRadio = this.FindControl<global::Avalonia.Controls.RadioButton>("FemaleRadio");
            OtherRadio = this.FindControl<global::Avalonia.Controls.RadioButton>("OtherRadio");
            DobText = this.FindControl<global::Avalonia.Controls.DatePicker>("DobText");
            AgeText = this.FindControl<global::Avalonia.Controls.TextBox>("AgeText");
            HeightText = this.FindControl<global::Avalonia.Controls.TextBox>("HeightText");
            WeightText = this.FindControl<global::Avalonia.Controls.TextBox>("WeightText");
            BmiText = this.FindControl<global::Avalonia.Controls.TextBox>("BmiText");
            AddressText = this.FindControl<global::Avalonia.Controls.TextBox>("AddressText");
            CityText = this.FindControl<global::Avalonia.Controls.TextBox>("CityText");
            StateText = this.FindControl<global::Avalonia.Controls.TextBox>("StateText");
            CountryText = this.FindControl<global::Avalonia.Controls.TextBox>("CountryText");
            PostcodeText = this.FindControl<global::Avalonia.Controls.TextBox>("PostcodeText");
            Phone1Text = this.FindControl<global::Avalonia.Controls.TextBox>("Phone1Text");
            Phone2Text = this.FindControl<global::Avalonia.Controls.TextBox>("Phone2Text");
            EmailText = this.FindControl<global::Avalonia.Controls.TextBox>("EmailText");
            insCompanyText = this.FindControl<global::Avalonia.Controls.TextBox>("insCompanyText");
            insNumberText = this.FindControl<global::Avalonia.Controls.TextBox>("insNumberText");
            SaveButton = this.FindControl<global::Avalonia.Controls.Button>("SaveButton");
        }
	}
}
