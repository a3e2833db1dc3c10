/*
 * Code-behind for a small about window. On load it logs, shows the executable's file version, and
 * shows the server base address only when that address contains "DEV" in any letter case. On close
 * it logs and hands focus back to the owner window. The link handler opens a web page and reports
 * any failure in a modal message window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.ComponentModel;
using SlingshotWPF.Code;

namespace SlingshotWPF
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        #region Events
        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("AboutWindow_Loaded", SlingshotLog.Level.Information);

            // Show app version
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The version comes from the file version resource at the assembly's location, not
            // from the assembly version attribute.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string versionText = "Version";
            versionText = versionText + " " + versionInfo.FileMajorPart.ToString() + "." + versionInfo.FileMinorPart.ToString() + "." + versionInfo.FileBuildPart.ToString();
            versionText = versionText + " (" + versionInfo.FileVersion + ")";
            VersionText.Text = versionText;

            // If we're in dev mode, show the server URL
            if (CommandUtility.BaseURLString.ToUpper().Contains("DEV"))
            {
                // The match ignores case because the string is upper-cased first. Otherwise
                // txtServer keeps its existing text.
                txtServer.Text = CommandUtility.BaseURLString;
            }
        }

        private void AboutWindow_Closing(object sender, CancelEventArgs e)
        {
            SlingshotLog.WriteLine("AboutWindow_Closing", SlingshotLog.Level.Information);
        }

        private void AboutWindow_Closed(object sender, EventArgs e)
        {
            SlingshotLog.WriteLine("AboutWindow_Closed", SlingshotLog.Level.Information);
            if (this.Owner != null)
            {
                // Activating the owner returns focus to the window that opened this one.
                this.Owner.Activate();
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("Hyperlink_Click", SlingshotLog.Level.Information);

            try
            {
                Process.Start("http://www.productsite.example");
            }
            catch (Exception ex)
            {
                MessageWindow mw = new MessageWindow("Unable to launch link.  Please try again.");
                mw.ExceptionText = ex.Message;
                // Setting Owner ties the modal dialog to this window.
                mw.Owner = this;
                mw.ShowDialog();
            }
        }
        #endregion
    }
}
