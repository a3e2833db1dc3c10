/*
 * Shows the user's preferences in a WPF dialog and writes them back when the user accepts. On load
 * it registers with SlingshotAppWindow, copies the static SlingshotPreferences values into the
 * check boxes and the save-location text box, and then adjusts controls for the platform and for
 * missing sound files. OK copies every control back into SlingshotPreferences, saves, raises
 * PreferencesHandler and closes. Cancel only closes, although the sound-file check on load may
 * already have saved a change. Closing removes the window from SlingshotAppWindow's open-window
 * list.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SlingshotWPF.Code;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SquirrelsControlsWPF;
using System.ComponentModel;
using Microsoft.Win32;

namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        #region Variables

        /// <summary>
        /// Set once in the constructor from Application.Current.MainWindow; the cast throws
        /// InvalidCastException if the application's main window is not a MainWindow.
        /// </summary>
        MainWindow MainWindow;

        #endregion

        #region Constructor

        public PreferencesWindow()
        {

            // Initialize window elements
            InitializeComponent();
            MainWindow = (MainWindow)Application.Current.MainWindow;
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Compares the version reported by Environment.OSVersion with 6.2, the Windows 8 version.
        /// For example, 6.1 returns false, while 6.2 and 10.0 both return true.
        /// </summary>
        public static bool IsWindows8OrGreater()
        {

            OperatingSystem os = Environment.OSVersion;

            // Windows 8 version is 6.2
            Version version = os.Version;
            if (version.Major > 6 || (version.Major == 6 && version.Minor >= 2))
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Returns true only on Windows 8 or later when the process and the OS have the same
        /// bitness. A 64-bit process on a 64-bit OS or a 32-bit process on a 32-bit OS passes, but
        /// a 32-bit process on a 64-bit OS returns false.
        /// </summary>
        public static bool CaptureVideoIsHideHostAppAvailable()
        {

            // Check for the Capture Video.HideHostApp.Available property
            if (IsWindows8OrGreater() == true)
            {

                // This condition is true exactly when Is64BitOperatingSystem equals
                // Is64BitProcess.
                if ((Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == true) || (Environment.Is64BitOperatingSystem == false && Environment.Is64BitProcess == false))
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// The order matters here. Preferences fill the controls first, and the platform and sound
        /// checks then override that state. If CheckForUserSounds ran before LoadSavedPreferences,
        /// the saved values would re-check toggles whose sound files are missing.
        /// </summary>
        private void PreferencesWindow_Loaded(object sender, RoutedEventArgs e)
        {

            SlingshotLog.WriteLine("PreferencesWindow_Loaded", SlingshotLog.Level.Information);

            SlingshotAppWindow.AddToOpenWindows(this);

            // Load soved preferences
            LoadSavedPreferences();

            // Check for the Capture Video.HideHostApp.Available property
            if (IsWindows8OrGreater() == true && Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
            {

                // Hide for this 32-bit app running on a 64-bit OS only with Win >= 8
                chbGeneralShowSlingshotWhileMirroring.IsEnabled = false;
                // In the mismatch case the check box stays visible but disabled, with the error
                // label shown. Its checked state still comes from the preferences, and OK writes
                // that state back unchanged.
                lblGeneralShowSlingshotWhileMirroringError.Visibility = System.Windows.Visibility.Visible;

                // Log this too
                SlingshotLog.WriteLine("64-bit OS/32-bit Slingshot app mismatch detected", SlingshotLog.Level.Debug);
            }
            else if (CaptureVideoIsHideHostAppAvailable() == false)
            {

                // Hide when the property is not available
                chbGeneralShowSlingshotWhileMirroring.Visibility = System.Windows.Visibility.Hidden;
                // Reached only when the mismatch case above did not apply, which in practice means
                // Windows earlier than 8. There both the option and its error label are hidden.
                chbGeneralShowSlingshotWhileMirroring.IsEnabled = false;
                lblGeneralShowSlingshotWhileMirroringError.Visibility = System.Windows.Visibility.Hidden;
            }


            CheckForUserSounds();
        }

        /// <summary>
        /// Looks for each sound in the Resources subfolder first and falls back to the application
        /// base directory, with each file resolved on its own.
        /// </summary>
        private void CheckForUserSounds()
        {

            // Check for audio files
            String baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            String joinSoundPath = Path.Combine(baseDirectory, "Resources\\user-join-session.wav");
            String leaveSoundPath = Path.Combine(baseDirectory, "Resources\\user-leave-session.wav");

            if (File.Exists(joinSoundPath) == false)
            {
                joinSoundPath = Path.Combine(baseDirectory, "user-join-session.wav");
            }

            if (File.Exists(leaveSoundPath) == false)
            {
                leaveSoundPath = Path.Combine(baseDirectory, "user-leave-session.wav");
            }

            // Worked example: the join sound is in Resources but the leave sound is in neither
            // place. Only the leave toggle is disabled and unchecked and its preference set to
            // false. Both final paths are logged, and for the leave sound that is the
            // base-directory path.
            if (File.Exists(joinSoundPath) == false || File.Exists(leaveSoundPath) == false)
            {

                if (File.Exists(joinSoundPath) == false)
                {
                    chbSessionPlayUserJoinsSound.IsEnabled = false;

                    chbSessionPlayUserJoinsSound.IsChecked = false;
                    SlingshotPreferences.SessionPlayUserJoinsSound = false;
                }

                if (File.Exists(leaveSoundPath) == false)
                {
                    chbSessionPlayUserLeavesSound.IsEnabled = false;

                    chbSessionPlayUserLeavesSound.IsChecked = false;
                    SlingshotPreferences.SessionPlayUserLeavesSound = false;
                }

                // The change is saved right away, so it persists even if the user later presses
                // Cancel.
                SlingshotPreferences.SavePreferences();

                SlingshotLog.WriteLine("Unable to find one or both user sounds.  Disabling preference toggles.", SlingshotLog.Level.Error);
                SlingshotLog.WriteLine(String.Format("User joins sound path: {0}", joinSoundPath), SlingshotLog.Level.Error);
                SlingshotLog.WriteLine(String.Format("User leaves sound path: {0}", leaveSoundPath), SlingshotLog.Level.Error);
            }
        }

        #endregion

        #region Event Handlers

        private void PreferencesWindow_Closing(object sender, CancelEventArgs e)
        {

            SlingshotLog.WriteLine("PreferencesWindow_Closing", SlingshotLog.Level.Information);
        }

        private void PreferencesWindow_Closed(object sender, EventArgs e)
        {

            SlingshotLog.WriteLine("PreferencesWindow_Closed", SlingshotLog.Level.Information);

            if (this.Owner != null)
            {
                this.Owner.BringIntoView();
            }

            // Counterpart of AddToOpenWindows in PreferencesWindow_Loaded; without it the closed
            // window would stay in that list.
            SlingshotAppWindow.RemoveFromOpenWindows(this);
        }

        private void FileSharingSaveLocationButton_Click(object sender, RoutedEventArgs e)
        {

            SlingshotLog.WriteLine("FileSharingSaveLocationButton_Click", SlingshotLog.Level.Information);

            // Save path
            String savePath = tbFileSharingSaveLocation.Text;

            // Set folder options
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            // Show folder dialog
            folderDialog.ShowDialog();
            // The dialog result is not checked. A new dialog's SelectedPath stays empty unless a
            // folder was chosen, so cancelling leaves the text box unchanged.
            String selectedPath = folderDialog.SelectedPath;

            if (String.IsNullOrEmpty(selectedPath) == false)
            {

                // Write some data to test the write access, in a new file that is no user's
                string testFilePath = Path.Combine(selectedPath, Path.GetRandomFileName());
                // The probe uses a random file name with FileMode.CreateNew, so it fails rather
                // than overwrite an existing file. Any exception, including one from the delete,
                // is treated as no write access.
                try
                {
                    using (FileStream stream = new FileStream(testFilePath, FileMode.CreateNew))
                    {
                        using (TextWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine("test");
                            writer.Flush();
                            writer.Close();
                        }
                    }

                    // Delete the file
                    File.Delete(testFilePath);
                }
                catch (Exception exception)
                {
                    // Shows a modal warning owned by this window with the exception message
                    // attached. It then returns, leaving the previous save location in the text
                    // box.
                    MessageWindow messageWindow = new MessageWindow("Unable to write to selected directory: " + selectedPath + Environment.NewLine + "Please select another.", "Warning");
                    messageWindow.ExceptionText = exception.Message;
                    messageWindow.Owner = this;
                    messageWindow.ShowDialog();

                    return;
                }

                // Set text box
                tbFileSharingSaveLocation.Text = selectedPath + "\\";
            }
        }

        /// <summary>
        /// Copies each control into the same SlingshotPreferences property that
        /// LoadSavedPreferences read it from. It saves before raising the event, so listeners see
        /// persisted values, and closes last. Each IsChecked is a nullable bool, and the Boolean
        /// cast throws if it is null.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {

            SlingshotLog.WriteLine("OkButton_Click", SlingshotLog.Level.Information);

            // Set preferences

            // General
            SlingshotPreferences.GeneralShowMouseWhileMirroring = (Boolean)chbGeneralShowMouseWhileMirrorring.IsChecked;
            SlingshotPreferences.GeneralShowSlingshotWhileMirroring = (Boolean)chbGeneralShowSlingshotWhileMirroring.IsChecked;
            
            // File Sharing
            SlingshotPreferences.FileSharingAutoOpenFolder = (Boolean)chbFileSharingAutoOpenFolder.IsChecked;
            SlingshotPreferences.FileSharingSaveLocation = tbFileSharingSaveLocation.Text;

            // Session
            SlingshotPreferences.SessionPlayUserJoinsSound = (Boolean)chbSessionPlayUserJoinsSound.IsChecked;
            SlingshotPreferences.SessionPlayUserLeavesSound = (Boolean)chbSessionPlayUserLeavesSound.IsChecked;
            SlingshotPreferences.SessionShowMirroredDevice = (Boolean)chbSessionShowMirroredDevice.IsChecked;
            SlingshotPreferences.SessionDisconnectAppMirroring = (Boolean)chbSessionDisconnectAppMirroring.IsChecked;
            SlingshotPreferences.SessionAutomaticallyMuteMyself = (Boolean)chbSessionAutomaticallyMuteMyself.IsChecked;
            SlingshotPreferences.SessionAutomaticallyDisableAllAudio = (Boolean)chbSessionAutomaticallyDisableAllAudio.IsChecked;
            SlingshotPreferences.SessionHideSharedWebcams = (Boolean)chbSessionHideSharedWebcams.IsChecked;
            SlingshotPreferences.SessionHideSharedScreens = (Boolean)chbSessionHideSharedScreens.IsChecked;

            // Save preferences
            SlingshotPreferences.SavePreferences();

            // Fire changed preferences event
            if (SlingshotPreferences.PreferencesHandler != null)
            {
                // Handlers run synchronously with this window as sender, while it is still open.
                SlingshotPreferences.PreferencesHandler(this, new EventArgs());
            }

            // Close the window
            this.Close();
        }

        /// <summary>
        /// No control values are copied, so SlingshotPreferences keeps its in-memory values.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            SlingshotLog.WriteLine("CancelButton_Click", SlingshotLog.Level.Information);

            // Close the window without setting new preferences
            this.Close();
        }

        #endregion

        #region Saved Preferences

        /// <summary>
        /// Reads storage only the first time preferences are needed. After that the in-memory
        /// values are shown, so values saved earlier in the session reappear here.
        /// </summary>
        private void LoadSavedPreferences()
        {

            // Load preferences if necessary
            if (SlingshotPreferences.PreferencesLoaded == false)
            {
                SlingshotPreferences.LoadSavedPreferences();
            }

            // Update UI with loaded preferences

            // General
            chbGeneralShowMouseWhileMirrorring.IsChecked = SlingshotPreferences.GeneralShowMouseWhileMirroring;
            chbGeneralShowSlingshotWhileMirroring.IsChecked = SlingshotPreferences.GeneralShowSlingshotWhileMirroring;

            // File Sharing
            chbFileSharingAutoOpenFolder.IsChecked = SlingshotPreferences.FileSharingAutoOpenFolder;
            // The stored path is shown as is; only the folder button checks write access to a
            // location.
            tbFileSharingSaveLocation.Text = SlingshotPreferences.FileSharingSaveLocation;

            // Session
            chbSessionPlayUserJoinsSound.IsChecked = SlingshotPreferences.SessionPlayUserJoinsSound;
            chbSessionPlayUserLeavesSound.IsChecked = SlingshotPreferences.SessionPlayUserLeavesSound;
            chbSessionShowMirroredDevice.IsChecked = SlingshotPreferences.SessionShowMirroredDevice;
            chbSessionDisconnectAppMirroring.IsChecked = SlingshotPreferences.SessionDisconnectAppMirroring;
            chbSessionAutomaticallyMuteMyself.IsChecked = SlingshotPreferences.SessionAutomaticallyMuteMyself;
            chbSessionAutomaticallyDisableAllAudio.IsChecked = SlingshotPreferences.SessionAutomaticallyDisableAllAudio;
            chbSessionHideSharedWebcams.IsChecked = SlingshotPreferences.SessionHideSharedWebcams;
            chbSessionHideSharedScreens.IsChecked = SlingshotPreferences.SessionHideSharedScreens;
        }

        #endregion
    }
}
