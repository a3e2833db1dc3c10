using System.Windows;
using SlingshotWPF.Code;

namespace SlingshotWPF
{
    /// <summary>
    /// Asks whether to update Slingshot; true when the user chose to update. A required update can only be declined by not joining.
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow(bool updateRequired)
        {
            InitializeComponent();
            MessageText.Text = updateRequired
                ? "This version of Slingshot is too old to join sessions. Please update to continue."
                : "A new version of Slingshot is available. Would you like to update now?";
            LaterButton.Content = updateRequired ? "Cancel" : "Later";
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("UpdateButton_Click", SlingshotLog.Level.Information);

            DialogResult = true;
        }
    }
}
