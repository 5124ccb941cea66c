/*
 * Shows a message window with a chosen set of buttons and returns the result once the window
 * closes. A button click stores its result in a local and closes the window. The Closed handler
 * then completes the TaskCompletionSource that Show awaits, so Show resumes on close rather than
 * on the click. Closing the owner window also closes an open box.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Threading.Tasks;

namespace CALRORIX
{
    public partial class MessageBox : Window
    {
        public enum MessageBoxResult
        {
            Ok,
            Cancel,
            Yes,
            No
        }
        public enum MessageBoxButtons
        {
            Ok,
            OkCancel,
            YesNo,
            YesNoCancel
        }

        /// <summary>
        /// Show assigns this before showing the window, and only the Closed handler completes it.
        /// </summary>
        private TaskCompletionSource<MessageBoxResult> tcs;

        public MessageBox()
        {
            this.InitializeComponent();
            this.Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Closed += delegate
            {
                // Every close path ends here: a button click, the title bar, or the owner closing.
                // Show does not use the task's value and returns its own res instead.
                if (tcs != null && !tcs.Task.IsCompleted)
                    tcs.TrySetResult(MessageBoxResult.Cancel);
                else
                    tcs?.TrySetResult(MessageBoxResult.Ok);
            }; 
            this.Activated+= delegate
            {
                this.Topmost=true;
            };
        }
		
        public static async Task<MessageBoxResult> Show(Window parent, string text, string title, MessageBoxButtons buttons)
        {
            var msgbox = new MessageBox
            {
                Title = title,
            };
            msgbox.FindControl<TextBlock>("Text").Text = text;
            var titleTextBlock = msgbox.FindControl<TextBlock>("title");
            titleTextBlock.Text = title;
            titleTextBlock.Foreground = Brushes.White;

            var buttonPanel = msgbox.FindControl<StackPanel>("Buttons");
            // This starting value is kept when the window closes without a button click, so
            // closing it from the title bar returns Ok.
            var res = MessageBoxResult.Ok;
            // Closing the box here runs its Closed handler, which releases Show's await.
            async void Parent_Closed(object? _, EventArgs __)
            {
                if (!msgbox.tcs.Task.IsCompleted)
                    msgbox.Close(true);
            }

            void BuildButton(string content, MessageBoxResult r, bool def)
            {
                Button btn = new Button() { Content = content, IsDefault = def };
                void Btn_Click(object? c, RoutedEventArgs _)
                {
                    res = r;
                    msgbox.Close();
                }

                btn.Click += Btn_Click;
                buttonPanel.Children.Add(btn);
            }

            // Buttons are added in the order OK, Yes, No, Cancel. For example, YesNoCancel adds
            // Yes, No and Cancel.
            if (buttons == MessageBoxButtons.Ok || buttons == MessageBoxButtons.OkCancel)
                BuildButton("  OK  ", MessageBoxResult.Ok, true);
            if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
            {
                BuildButton(" Yes ", MessageBoxResult.Yes, false);
                BuildButton("  No ", MessageBoxResult.No, true);
            }
            if (buttons == MessageBoxButtons.OkCancel || buttons == MessageBoxButtons.YesNoCancel)
                BuildButton("Cancel", MessageBoxResult.Cancel, true);
			
            
            msgbox.tcs = new TaskCompletionSource<MessageBoxResult>();
            msgbox.Owner=parent;
            if (parent != null)
            {
                parent.Closed += Parent_Closed;
            }
            // ShowDialog is not awaited; Show waits on tcs instead, and that works the same way
            // when there is no parent.
            if (parent != null)
                msgbox.ShowDialog(parent);
            else
                msgbox.Show();
            await msgbox.tcs.Task;
            return res;
        }
    }
}
