using System;
using System.Windows;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Controller;

namespace SlingshotWPF
{
    /// <summary>
    /// Tells the user how to mirror an iOS device into the session, with the AirPlay password.
    /// </summary>
    public partial class ConnectYourDeviceWindow : Window
    {
        public ConnectYourDeviceWindow()
        {
            InitializeComponent();
        }

        public string Password
        {
            get { return PasswordText.Text; }
            set { PasswordText.Text = value; }
        }

        public string SessionId
        {
            get { return SessionIdText.Text; }
            // A null id shows just the prefix. The getter returns the prefixed text, so assigning
            // it back adds the prefix again. For example, "ab12" is shown as "Slingshot AB12".
            set { SessionIdText.Text = "Slingshot " + (value ?? "").ToUpperInvariant(); }
        }

        /// <summary>
        /// The device's audio arrived without its screen: reminds the user to turn on mirroring.
        /// </summary>
        public void ShowDontForget()
        {
            DontForgetText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stops sharing the device and closes the instructions.
        /// </summary>
        public void CancelSharing()
        {
            // Sharing is stopped before the owner is updated. An owner that is not a SessionWindow
            // is left untouched.
            SessionController.StopSharing();
            SessionWindow sessionWindow = Owner as SessionWindow;
            if (sessionWindow != null)
            {
                sessionWindow.ShowConnectingDevice(false);
            }
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CancelButton_Click", SlingshotLog.Level.Information);

            CancelSharing();
        }

        private void ConnectYourDeviceWindow_Closed(object sender, EventArgs e)
        {
            // Deregisters on every close path, not only on cancel.
            SlingshotAppWindow.RemoveFromOpenWindows(this);
        }
    }
}
