using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using SlingshotWPF.Code;

namespace SlingshotWPF
{
    /// <summary>
    /// The Slingshot program: loads the stored settings and login, then opens the lobby.
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            SlingshotSettings.LoadSavedSettings();
            CookieHolder.LoadFromStorage();
            SlingshotLog.WriteLine("Slingshot started", SlingshotLog.Level.Information);

            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            // the link is applied once the lobby has started: after the join page has loaded and the startup login was queued
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => mainWindow.ParseAndApplyCommandlineArguments(e.Args)));
        }

        /// <summary>
        /// The folder of the preferences and the logs.
        /// </summary>
        public static string GetOutputFileDirectory()
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Slingshot");
            // CreateDirectory does nothing if the folder exists, so callers can write into the
            // returned path without checking.
            Directory.CreateDirectory(directory);
            return directory;
        }

        public static Window GetCurrentMainWindow()
        {
            return Current.MainWindow;
        }

        /// <summary>
        /// The Windows product name, such as "Windows 10 Pro".
        /// </summary>
        public static string GetOperatingSystemName()
        {
            // Falls back to the version string when the key or value is absent or the value is not
            // text.
            string productName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string;
            return productName ?? Environment.OSVersion.VersionString;
        }
    }
}
