using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Controller;
using SlingshotWPF.Code.Commands;
using ICommand = SlingshotWPF.Code.ICommand;


namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for ForgotPasswordPage.xaml
    /// </summary>
    public partial class ForgotPasswordPage : UserControl, ICommandCallback
    {
        private MainWindow MainWindow;
        public ForgotPasswordPage()
        {
            InitializeComponent();
            EmailTextBox.KeyDown += new KeyEventHandler(EmailKeyDownEvent);
            Loaded += new RoutedEventHandler(ForgotPasswordPage_Loaded); //Added the forgot password loaded event because the Keyboard.Focus(EmailTextBox) kept selecting the wrong TextBox, the next or previous one, on the first use of the application. Condensed into one event.
            // The cast throws if the application's main window is not a MainWindow. It is cached
            // here so later dialogs can use it as their owner.
            this.MainWindow = (MainWindow)Application.Current.MainWindow;
        }



        private void ForgotPasswordPage_Loaded(object sender, RoutedEventArgs e)  //Added the forgot password loaded event because the Keyboard.Focus(EmailTextBox) kept selecting the wrong TextBox, the next or previous one, on the first use of the application. Condensed into one event.
        {
            SlingshotLog.WriteLine("ForgotPasswordPage_Loaded", SlingshotLog.Level.Information);
            EmailTextBox.TextBox.Focus();
        }



        private void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ForgotPassword_Click", SlingshotLog.Level.Information);
            string email = EmailTextBox.Text;
            // Only null or empty input is rejected here; whitespace-only text is sent as the
            // email.
            if (string.IsNullOrEmpty(email))
            {
                new MessageWindow("Please enter a valid email in order to retrieve your password information.") { Owner = MainWindow }.ShowDialog();
                // Returning before StartAnimating keeps the busy animation from being left running
                // when no request is queued.
                return;
            }

            // Show the busy animation
            this.MainWindow.StartAnimating();

            {
                // Use the forgot password command
                ForgotPasswordCommand forgotPasswordCommand = new ForgotPasswordCommand(email);

                // Add the forgot password command to the queue
                CommandQueueController.get().AddCommandToQueueWithCallback(forgotPasswordCommand, this);
            }
        }

        private void EmailKeyDownEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Sender and event args are passed as null, which works only because
                // ForgotPassword_Click never reads them.
                this.ForgotPassword_Click(null, null);
            }
        }

        /// <summary>
        /// Shared by the success, failure and timeout callbacks so that every outcome of the queued
        /// command ends the busy state.
        /// </summary>
        void StopAnimatingAndEnableFields()
        {
            // Stop the animation
            this.MainWindow.StopAnimating();

            // Enable the buttons
            EmailTextBox.IsEnabled = true;

            ResetPasswordButton.IsEnabled = true;
        }

        #region ICommandCallback
        // -----------------------------------------------------
        // ICommandCallback
        // -----------------------------------------------------
        // Callback when a command has completed successfully
        // -----------------------------------------------------
        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            // Check to see if the command is a forgot password command
            if (command is ForgotPasswordCommand)
            {
                // ShowDialog blocks, so the fields are re-enabled and the page navigates back only
                // after the user closes the message. The response context is expected to be the
                // message text.
                new MessageWindow((string)responseContext) { Owner = this.MainWindow }.ShowDialog();

                StopAnimatingAndEnableFields();

                // Clear the entry
                EmailTextBox.Text = "";

                // Go back a page
                this.MainWindow.frame.GoBack();
            }
        }

        // -----------------------------------------------------
        // CommandDidFailWithError
        // -----------------------------------------------------
        // Callback when a command has failed
        // -----------------------------------------------------
        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data)
        {
            // Falls back to a generic message so the user never sees an empty dialog.
            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = "An error occurred processing your request.  Please try again.";
            }
            new MessageWindow(errorMessage) { Owner = this.MainWindow }.ShowDialog();

            StopAnimatingAndEnableFields();
        }

        // -----------------------------------------------------
        // CommandDidTimeout
        // -----------------------------------------------------
        // Callback when a command has timed out
        // -----------------------------------------------------
        public void CommandDidTimeout(ICommand command)
        {
            new MessageWindow("Request timed out.  Please try again.") { Owner = this.MainWindow }.ShowDialog();

            StopAnimatingAndEnableFields();
        }

        #endregion
    }
}
