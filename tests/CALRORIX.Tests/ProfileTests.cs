using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

namespace CALRORIX.Tests
{
    /// <summary>
    /// Opening the two patient profiles from the patient list, and the way back from the header.
    /// </summary>
    public class ProfileTests
    {
        private static (D_MasterWindow, PatientUC, Patient) ListWithPatient(string patientId)
        {
            int pid = ImportTests.AddPatient(patientId);
            var window = new D_MasterWindow();
            window.Show();
            var list = new PatientUC();
            window.panel1.Children.Clear();
            window.panel1.Children.Add(list);
            var patient = new Patient { Id = pid, PatientId = patientId };
            list.MyDataGrid.ItemsSource = new[] { patient };
            Dispatcher.UIThread.RunJobs();
            return (window, list, patient);
        }

        private static TappedEventArgs Tap(RoutedEvent routedEvent, PatientUC list, Window window)
        {
            var pointer = new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true);
            var press = new PointerEventArgs(InputElement.PointerPressedEvent, list.MyDataGrid, pointer, window, default, 0, PointerPointProperties.None, KeyModifiers.None);
            return new TappedEventArgs(routedEvent, press);
        }

        [AvaloniaFact]
        public void TapOnARowOpensTheProfile()
        {
            var (window, list, patient) = ListWithPatient("TAP-" + System.Guid.NewGuid().ToString("N"));
            list.MyDataGrid.SelectedItem = patient;
            window.UpdateLayout();
            var id = list.MyDataGrid.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Text == patient.PatientId);

            id.RaiseEvent(Tap(InputElement.TappedEvent, list, window));

            var profile = window.panel1.Children.OfType<D_PatientProfileUC>().Single();
            Assert.DoesNotContain(list, window.panel1.Children);
            Assert.Equal(patient.PatientId, profile.PatientidLBL.Content);
            Assert.Equal("Ann " + patient.PatientId, profile.FullnameLBL.Content);
            Assert.NotNull(profile.PImagefetch.Source);
            window.Close();
        }

        [AvaloniaFact]
        public void DoubleTapOnARowOpensTheOtherProfile()
        {
            var (window, list, patient) = ListWithPatient("DTAP-" + System.Guid.NewGuid().ToString("N"));
            list.MyDataGrid.SelectedItem = patient;

            list.MyDataGrid.RaiseEvent(Tap(InputElement.DoubleTappedEvent, list, window));

            var profile = window.panel1.Children.OfType<PatientProfileUC>().Single();
            Assert.Equal(patient.PatientId, profile.PatientidLBL.Content);
            Assert.Equal("Female", profile.GenderLBL.Content);
            Assert.NotNull(profile.PImagefetch.Source);
            window.Close();
        }

        [AvaloniaFact]
        public void HeaderLeadsBackToTheProfile()
        {
            int pid = ImportTests.AddPatient("HDR-" + System.Guid.NewGuid().ToString("N"));
            var window = new D_MasterWindow();
            window.Show();
            var header = new PatientTagHeaderUC();
            header.Read(pid);
            window.panel1.Children.Add(header);
            window.UpdateLayout();

            ((Button)header.Content).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            var profile = (D_PatientProfileUC)window.panel1.Children.Last();
            Assert.Equal(header.PatientIDLbl.Content, profile.PatientidLBL.Content);
            Assert.Equal(pid, profile.pId);
            window.Close();
        }
    }
}
