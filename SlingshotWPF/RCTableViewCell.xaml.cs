/*
 * One control serves five row kinds, and CellStyle chooses which parts are visible and how tall
 * the row is. Setting User binds the user as DataContext and makes the cell that user's listener;
 * setting File makes the cell the file's listener. Every listener callback re-runs
 * SetAudioButtonState, UpdateUserSharingStatus or UpdateFileStatus, so the row redraws from the
 * model's current fields, not from the callback arguments. The file action button's meaning
 * follows the file's status and is carried out through SessionController. SetParentSessionWindow
 * checks CellStyle and User when it is called, so both must already be set for the local user's
 * lobby cell to be found.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Controller;

namespace SlingshotWPF
{
    /// <summary>
    /// A cell of the session window's table: the screen-sharing, audio or file-drop cell, a shared file, or a user in the lobby.
    /// </summary>
    public partial class RCTableViewCell : UserControl, IRCUserListener, IRCSessionFileListener
    {
        public enum RCTableViewCellStyle
        {
            RCTableViewCellStyleScreenSharingCell,
            RCTableViewCellStyleAudioCell,
            RCTableViewCellStyleFileDropCell,
            RCTableViewCellStyleFileCell,
            RCTableViewCellStyleLobbyCell
        }

        private RCTableViewCellStyle cellStyle;
        private RCUser user;
        private RCSessionFile file;
        private SessionWindow parentSessionWindow;
        /// <summary>
        /// Controls only the Desktop button's label, which gains a glyph when this is true.
        /// </summary>
        private bool screenDisclosureEnabled;

        public RCTableViewCell()
        {
            InitializeComponent();
        }

        public RCTableViewCellStyle CellStyle
        {
            get { return cellStyle; }
            set
            {
                cellStyle = value;
                bool isAudio = value == RCTableViewCellStyle.RCTableViewCellStyleAudioCell;
                bool isFile = value == RCTableViewCellStyle.RCTableViewCellStyleFileCell;
                bool isLobby = value == RCTableViewCellStyle.RCTableViewCellStyleLobbyCell;
                // The screen-sharing cell shows only its container and the file-drop cell only the
                // add-files grid. Audio, file and lobby rows share RowPanel; mute shows on audio
                // and lobby rows, hold on audio rows, the audio button and avatar on lobby rows,
                // and the action button on file rows.
                ScreenSharingContainer.Visibility = Show(value == RCTableViewCellStyle.RCTableViewCellStyleScreenSharingCell);
                AddFilesGrid.Visibility = Show(value == RCTableViewCellStyle.RCTableViewCellStyleFileDropCell);
                RowPanel.Visibility = Show(isAudio || isFile || isLobby);
                MuteButton.Visibility = Show(isAudio || isLobby);
                HoldButton.Visibility = Show(isAudio);
                AudioButton.Visibility = Show(isLobby);
                AvatarImage.Visibility = Show(isLobby);
                FileActionButton.Visibility = Show(isFile);
                // Hidden keeps the dial-in grid's space on audio rows; Collapsed removes it
                // everywhere else.
                DialInGrid.Visibility = isAudio ? Visibility.Hidden : Visibility.Collapsed;

                if (value == RCTableViewCellStyle.RCTableViewCellStyleScreenSharingCell)
                {
                    Height = ScreenSharingContainer.MinHeight;
                }
                else if (isAudio)
                {
                    // An audio row can grow from the row alone up to the row plus the dial-in
                    // grid, and it starts at the smaller height. File, drop and lobby rows are not
                    // sized here.
                    MinHeight = RowPanel.Height;
                    MaxHeight = RowPanel.Height + DialInGrid.Height;
                    Height = MinHeight;
                }
            }
        }

        public RCUser User
        {
            get { return user; }
            set
            {
                user = value;
                // DataContext is set even to null so bindings clear when the user is removed.
                DataContext = user;
                if (user == null)
                {
                    return;
                }
                // This cell becomes the user's listener, so hold, mute, camera, sharing and voice
                // events refresh this row.
                user.UserListener = this;
                NameText.Text = user.DisplayName;
                SetAudioButtonState();
                UpdateUserSharingStatus();
            }
        }

        public RCSessionFile File
        {
            get { return file; }
            set
            {
                file = value;
                file.FileListener = this;
                NameText.Text = file.Name;
                // The delete button shows only for files marked deletable.
                DeleteFileButton.Visibility = Show(file.IsDeleteable);
                UpdateFileStatus();
            }
        }

        public bool ScreenDisclosureEnabled
        {
            get { return screenDisclosureEnabled; }
            set
            {
                screenDisclosureEnabled = value;
                ShareDesktopButton.Content = screenDisclosureEnabled ? "Desktop \u25BE" : "Desktop";
            }
        }

        /// <summary>
        /// Keeps the session window; the lobby cell of the local user becomes its LocalUserLobbyCell.
        /// </summary>
        public void SetParentSessionWindow(SessionWindow sessionWindow)
        {
            parentSessionWindow = sessionWindow;
            // Only a lobby cell with a user is checked. A device key that matches the lobby's
            // logged-in user makes this the session window's LocalUserLobbyCell and hides its mute
            // button.
            if (cellStyle == RCTableViewCellStyle.RCTableViewCellStyleLobbyCell && user != null)
            {
                RCUser localUser = ((MainWindow)Application.Current.MainWindow).User;
                if (localUser != null && user.devicePK == localUser.devicePK)
                {
                    sessionWindow.LocalUserLobbyCell = this;
                    MuteButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        public void SetupSharingDevice()
        {
            ConnectingText.Text = "Connect your iOS device...";
            SharingText.Text = "Sharing your iOS device";
        }

        public void SetupSharingApplication(string applicationName)
        {
            ConnectingText.Text = "Connecting " + applicationName + "...";
            SharingText.Text = "Sharing " + applicationName;
        }

        public void SetupSharingDesktop()
        {
            ConnectingText.Text = "Connecting your desktop...";
            SharingText.Text = "Sharing your desktop";
        }

        /// <summary>
        /// Shows whether the user's audio is muted, by the user or by this session's user.
        /// </summary>
        public void SetAudioButtonState()
        {
            // A null user or no mute flag reads as unmuted.
            bool muted = user != null && (user.isMuted || user.isMutedBySessionUser);
            AudioButton.IsChecked = muted;
            AudioButton.Content = muted ? "Muted" : "Audio";
        }

        /// <summary>
        /// Shows what the user is doing: host, on hold, video, sharing.
        /// </summary>
        public void UpdateUserSharingStatus()
        {
            if (user == null)
            {
                return;
            }
            List<string> status = new List<string>();
            if (user.isHost) status.Add("Host");
            if (user.isHeld) status.Add("On Hold");
            if (user.videoStreamID != (int)StreamID.None) status.Add("Video");
            // Trim drops the trailing space when the device name is empty or null. A host with
            // video sharing an iPad reads "Host · Video · Sharing iPad", and an empty list gives
            // empty text.
            if (user.isVideoSharing) status.Add(("Sharing " + user.sharingDeviceName).Trim());
            DetailText.Text = String.Join(" \u00B7 ", status);
        }

        private void UpdateFileStatus()
        {
            // Transfers in progress show size with progress and offer Cancel. Finished files offer
            // Show, and failures get their own text. Any other status, such as not yet downloaded,
            // offers Download.
            switch (file.Status)
            {
                case RCSessionFileStatus.RCSessionFileStatusUploading:
                case RCSessionFileStatus.RCSessionFileStatusDownloading:
                    DetailText.Text = file.FileSizeWithProgress(file.Progress);
                    FileActionButton.Content = "Cancel";
                    break;
                case RCSessionFileStatus.RCSessionFileStatusDownloaded:
                case RCSessionFileStatus.RCSessionFileStatusFinishedUpload:
                    DetailText.Text = file.FileSize();
                    FileActionButton.Content = "Show";
                    break;
                case RCSessionFileStatus.RCSessionFileStatusUploadFailed:
                    DetailText.Text = "Upload failed";
                    FileActionButton.Content = "Remove";
                    break;
                case RCSessionFileStatus.RCSessionFileStatusDownloadFailed:
                    DetailText.Text = "Download failed";
                    FileActionButton.Content = "Download";
                    break;
                default:
                    DetailText.Text = file.FileSize();
                    FileActionButton.Content = "Download";
                    break;
            }
        }

        private void FileActionButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("FileActionButton_Click", SlingshotLog.Level.Information);

            switch (file.Status)
            {
                case RCSessionFileStatus.RCSessionFileStatusUploading:
                case RCSessionFileStatus.RCSessionFileStatusUploadFailed:
                    // A cancelled or failed upload also removes its row, which needs
                    // SetParentSessionWindow to have been called.
                    SessionController.CancelFileUpload(file.ID);
                    parentSessionWindow.TableView.RemoveFiles(new List<RCSessionFile> { file });
                    break;
                case RCSessionFileStatus.RCSessionFileStatusDownloading:
                    SessionController.CancelFileDownload(file.ID);
                    break;
                case RCSessionFileStatus.RCSessionFileStatusDownloaded:
                case RCSessionFileStatus.RCSessionFileStatusFinishedUpload:
                    SessionController.ViewFileInExplorer(file);
                    break;
                default:
                    SessionController.DownloadFile(file.ID);
                    // Redraws at once instead of waiting for a listener callback.
                    UpdateFileStatus();
                    break;
            }
        }

        private void DeleteFileButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("DeleteFileButton_Click", SlingshotLog.Level.Information);

            // Only asks SessionController to delete; the row is not changed here.
            SessionController.DeleteFile(file.ID);
        }

        // In a lobby cell, mutes that user's audio here only.
        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("MuteButton_Click", SlingshotLog.Level.Information);

            if (cellStyle == RCTableViewCellStyle.RCTableViewCellStyleLobbyCell)
            {
                // IsChecked is nullable, so null counts as unmuted. The mute applies only when
                // this is a lobby row.
                SessionController.MuteUser(MuteButton.IsChecked == true, user);
                SetAudioButtonState();
            }
        }

        private static Visibility Show(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #region IRCUserListener

        public void RCUserDidHold(RCUser user, bool isHeld)
        {
            UpdateUserSharingStatus();
        }

        public void RCUserDidMute(RCUser user, bool isMuted)
        {
            SetAudioButtonState();
        }

        public void RCUserDidConnectCamera(RCUser user, bool isCameraConnected)
        {
            UpdateUserSharingStatus();
        }

        public void RCUserDidBeginSharing(RCUser user, bool isSharing)
        {
            UpdateUserSharingStatus();
        }

        public void RCUserDidChangeVoiceRating(RCUser user, int voiceRating)
        {
            // Any positive rating bolds the name; zero or below restores normal weight.
            NameText.FontWeight = voiceRating > 0 ? FontWeights.Bold : FontWeights.Normal;
        }

        #endregion

        #region IRCSessionFileListener

        public void RCSessionFileDidCancelDownload(RCSessionFile file)
        {
            // Every file callback re-reads the file's status and progress instead of using its
            // arguments.
            UpdateFileStatus();
        }

        public void RCSessionFileDidChangeProgress(RCSessionFile file, int progress)
        {
            UpdateFileStatus();
        }

        public void RCSessionFileDidFinishDownload(RCSessionFile file)
        {
            UpdateFileStatus();
        }

        public void RCSessionFileDidFailDownload(RCSessionFile file)
        {
            UpdateFileStatus();
        }

        public void RCSessionFileDidFinishUpload(RCSessionFile file)
        {
            UpdateFileStatus();
        }

        public void RCSessionFileDidFailUpload(RCSessionFile file)
        {
            UpdateFileStatus();
        }

        #endregion
    }
}
