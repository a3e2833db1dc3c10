using System;
using System.Windows;
using System.Windows.Controls;
using SlingshotWPF.Code;

namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Optional exception text displayed in the Exception textbox
        /// </summary>
        public string ExceptionText = null;
        /// <summary>
        /// A message window with the specified message text
        /// </summary>
        /// <param name="messageText">The text shown in the window</param>
        public MessageWindow(string messageText)
        {
            // InitializeComponent must run first so the named controls exist before
            // CreateMessageWindow fills them.
            InitializeComponent();
            CreateMessageWindow(messageText, null, null, null);
        }
        /// <summary>
        /// A message window with the specified message text and header
        /// </summary>
        /// <param name="messageText">The text shown in the window</param>
        /// <param name="header">The window header</param>
        public MessageWindow(string messageText, string header)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, null, null);
        }
        /// <summary>
        /// A message window with the specified message text, header, and ok button text
        /// </summary>
        /// <param name="messageText">The text shown in the window</param>
        /// <param name="header">The window header</param>
        /// <param name="okButtonText">The text of the ok button, or null not to show it</param>
        public MessageWindow(string messageText, string header, string okButtonText)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, okButtonText, null);
        }
        /// <summary>
        /// A message window with the specified message text, header, ok button text, and cancel button text
        /// </summary>
        /// <param name="messageText">The text shown in the window</param>
        /// <param name="header">The window header</param>
        /// <param name="okButtonText">The text of the ok button, or null not to show it</param>
        /// <param name="cancelButtonText">Teh text of the cancel button, or null not to show it</param>
        public MessageWindow(string messageText, string header, string okButtonText, string cancelButtonText)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, okButtonText, cancelButtonText);
        }

        /// <summary>
        /// Create a window showing a message to the user, with different values for first and second buttons
        /// </summary>
        /// <param name="messageText">The message</param>
        /// <param name="header">The header of the window</param>
        /// <param name="firstButtonText">The text of the first button, returning the firstButtonValue</param>
        /// <param name="firstButtonValue">The boolean value to return if the user presses the first button</param>
        /// <param name="secondButtonText">The text of the second button, returning the secondButtonValue</param>
        /// <param name="secondButtonValue">The boolean value to return if the user presses the second button</param>
        public MessageWindow(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue)
        {
            InitializeComponent();
            CreateMessageWindow(messageText, header, firstButtonText, firstButtonValue, secondButtonText, secondButtonValue);
        }

        /// <summary>
        /// Create a window showing a message to the user, with different values for first and second buttons
        /// </summary>
        /// <param name="messageText">The message</param>
        /// <param name="header">The header of the window</param>
        /// <param name="firstButtonText">The text of the first button, returning the firstButtonValue</param>
        /// <param name="secondButtonText">The text of the second button, returning the secondButtonValue</param>
        private void CreateMessageWindow(string messageText, string header, string firstButtonText, string secondButtonText)
        {
            // Buttons without explicit values return true for the first (OK) and false for the
            // second (Cancel).
            CreateMessageWindow(messageText, header, firstButtonText, true, secondButtonText, false);
        }

        /// <summary>
        /// Create a window for showing a message to the user with optional header, ok and cancel buttons
        /// </summary>
        /// <param name="messageText">The text displayed in the message window</param>
        /// <param name="header">The window header, or null to use default</param>
        /// <param name="firstButtonText">Text to be shown on the ok button, or null not to show it</param>
        /// <param name="firstButtonValue">The boolean value to return if the user presses the ok button</param>
        /// <param name="secondButtonText">Text to be shown on the cancel button, or null not to show it</param>
        /// <param name="secondButtonValue">The boolean value to return if the user presses the cancel button</param>
        private void CreateMessageWindow(string messageText, string header, string firstButtonText, bool firstButtonValue, string secondButtonText, bool secondButtonValue)
        {
            MessageText.Text = messageText;
            // Only null keeps the XAML title. An empty string replaces it with a blank title.
            if (header != null)
            {
                Title = header;
            }

            // The OK button's visibility is never changed here. With null or empty text it keeps
            // its XAML content and an unset Tag.
            if (!string.IsNullOrEmpty(firstButtonText))
            {
                OkButton.Content = firstButtonText;
                OkButton.Tag = firstButtonValue;
            }
            // The cancel button is made visible only when it gets non-empty text, so the
            // one-button overloads show it only if the XAML already does.
            if (!string.IsNullOrEmpty(secondButtonText))
            {
                CancelButton.Visibility = Visibility.Visible;
                CancelButton.Content = secondButtonText;
                CancelButton.Tag = secondButtonValue;
            }
        }

        private void MessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Every shown message is logged at Warning level, whatever its content.
            SlingshotLog.WriteLine("MessageWindow: " + MessageText.Text, SlingshotLog.Level.Warning);
            // ExceptionText is read only when the window loads, so it must be assigned after
            // construction and before the window is shown.
            if (!string.IsNullOrEmpty(ExceptionText))
            {
                ExceptionTextBox.Text = this.ExceptionText;
                SlingshotLog.WriteLine("MessageWindow, ExceptionText: " + this.ExceptionText, SlingshotLog.Level.Debug);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("OkButton_Click", SlingshotLog.Level.Information);
            // If no button text was given, Tag was never set, so the unboxing cast below throws
            // and the OK button falls back to true.
            bool tag = true;
            try
            {
                tag = (bool)OkButton.Tag;
            }
            catch
            {
            }
            // Setting DialogResult throws InvalidOperationException when the window was opened
            // with Show rather than ShowDialog. Swallowing it lets both ways of opening work.
            try
            {
                //the DialogResult was causing a crash somehow...
                this.DialogResult = tag; 
            }
            catch
            {
            }
            // Needed when DialogResult could not be set, since only a successful set closes a
            // modal window by itself.
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CancelButton_Click", SlingshotLog.Level.Information);
            // Falls back to false when Tag is unset, mirroring the OK button's default of true.
            bool tag = false;
            try
            {
                tag = (bool)CancelButton.Tag;
            }
            catch
            {
            }
            try
            {
                //the DialogResult was causing a crash somehow...
                this.DialogResult = tag;
            }
            catch
            {
            }

            this.Close();
        }

    }
}
