/*
 * Runs the window for one joined session. It registers itself with SessionController to hear about
 * the session, chat, files, users and devices, and builds the sharing, audio and file cells and
 * the menus. Button and menu clicks are checked against the host's RCDisabledFeatures flags and
 * then passed to SessionController. Controller callbacks come back through the listener methods,
 * which update the table view, the sharing and audio panel heights, the video controls and the
 * unread icons. A chat side drawer opens and closes by animating the window Width between the
 * width measured on load and a fixed maximum. Position and height are saved through a debounce
 * timer and restored on load, and closing tears down video, notes and the session after an
 * optional confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SlingshotWPF.Code;
using System.Windows.Interop;
using SlingshotWPF.Code.Bean;
using SlingshotWPF.Code.Controller;
using System.Media;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using System.Windows.Threading;

namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for SessionWindow.xaml
    /// </summary>
    public partial class SessionWindow : Window, ISessionListener, IChatPaneListener, IFileListener, ICommandCallback, IUserListener, IDeviceListener
    {
        #region Local Constants

        /// <summary>
        /// Total window width while the side drawer is open. The slide animation drives Width up to
        /// this value. The chat page is given the gap between this value and the closed width
        /// measured in Loaded.
        /// </summary>
        private const double SIDEDRAWERMAXWIDTH = 712;

        #endregion Local Constants

        #region Classes

        /// <summary>
        /// Fixed row data for one session file: an image stream, the file name and ID, the open and
        /// delete commands, and whether each button is shown. The commands receive the CellData
        /// itself as their parameter and read Session and FileID from it.
        /// </summary>
        private class CellData
        {
            public CellData(Stream image, string fileName, uint fileID, System.Windows.Input.ICommand openCommand, bool isShowingOpenButton, Session session, System.Windows.Input.ICommand deleteCommand, bool isShowingDeleteButton)
            {
                Image = image;
                FileName = fileName;
                FileID = fileID;
                OpenCommand = openCommand;
                this.isShowingOpenButton = isShowingOpenButton;
                Session = session;
                DeleteCommand = deleteCommand;
                this.isShowingDeleteButton = isShowingDeleteButton;
            }

            public Stream Image { get; private set; }

            public string FileName { get; private set; }

            public uint FileID { get; private set; }

            public System.Windows.Input.ICommand OpenCommand { get; private set; }

            public bool isShowingOpenButton { get; private set; }

            public Session Session { get; private set; }

            public System.Windows.Input.ICommand DeleteCommand { get; private set; }

            public bool isShowingDeleteButton { get; private set; }
        }

        /// <summary>
        /// Command behind a file row's open button. Execute asks SessionController to download the
        /// row's file from the row's session. CanExecute always returns true, so the button is
        /// never greyed out by the command.
        /// </summary>
        private class OpenCommand : System.Windows.Input.ICommand
        {
            #region ICommand Members

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                // The parameter must be the row's CellData, because Session and FileID are read
                // from it. Any other object makes the as-cast yield null.
                CellData cellData = parameter as CellData;
                SessionController.DownloadFile(cellData.Session, cellData.FileID);
            }

            #endregion ICommand Members
        }

        /// <summary>
        /// Command behind a file row's delete button. It mirrors OpenCommand: it takes the CellData
        /// as parameter and asks SessionController to delete that file ID from the row's session.
        /// </summary>
        private class DeleteCommand : System.Windows.Input.ICommand
        {
            #region ICommand Members

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                CellData cellData = parameter as CellData;
                SessionController.DeleteFile(cellData.Session, cellData.FileID);
            }

            #endregion ICommand Members
        }

        #endregion Classes

        /// <summary>
        /// Which pane fills the side drawer. In the shown methods only ChatPane is ever stored in
        /// SideDrawerVisibleContent, and null means the drawer is closed.
        /// </summary>
        private enum SideDrawerContent
        {
            NotesPane,
            ChatPane
        }

        #region Properties

        /// <summary>
        /// Win32 message source for this window. It is set in Loaded, once the window handle
        /// exists, and cleared in Closing after the hook is removed.
        /// </summary>
        public System.Windows.Interop.HwndSource hwndSource { get; set; }

        /// <summary>
        /// Delegate wrapping WndProc. It is kept in a property so the same delegate instance can be
        /// passed to RemoveHook when the window closes.
        /// </summary>
        public System.Windows.Interop.HwndSourceHook hwndHook { get; set; }

        #endregion Properties

        #region Video State Constants

        /// <summary>
        /// State values that DidReceiveVideoStateChange compares against the old and new video
        /// states reported by the controller.
        /// </summary>
        const uint kRCStreamingVideoStateOn = 1;
        const uint kRCStreamingVideoStateHeld = 2;
        uint kRCStreamingVideoStateOff = 0;

        #endregion Video State Constants

        #region Private Constants
        /// <summary>
        /// Placeholder row with the text No Files, file ID 0 and no session, with both the open and
        /// delete buttons hidden.
        /// </summary>
        private CellData noFilesCell = new CellData(null, "No Files", 0, new OpenCommand(), false, null, new DeleteCommand(), false);
        #endregion Private Constants


        #region Local Vars

        /// <summary>
        /// The session this window was created for. It is passed to every SessionController
        /// registration and handed to the chat and notes pages.
        /// </summary>
        public readonly Session Session;
        /// <summary>
        /// Created in Loaded and registered there as the session's video listener. It is torn down
        /// and closed in Closing when the user leaves.
        /// </summary>
        private PrimaryVideoWindow PrimaryVideoWindow;
        /// <summary>
        /// Width of the window grid measured after the first layout. It becomes both the minimum
        /// and the fixed width of the main column.
        /// </summary>
        private double WindowInteriorWidth;

        /// <summary>
        /// Players for the join and leave sounds. Their SoundLocation is set only when both wave
        /// files were found at startup.
        /// </summary>
        private SoundPlayer UserJoinsSound;
        private SoundPlayer UserLeavesSound;

        private MenuItem DebugMenu;

        /// <summary>
        /// Content currently shown in the side drawer, or null while the drawer is closed.
        /// SetAlertFromPage reads it to decide whether a chat alert should light the icon.
        /// </summary>
        private SideDrawerContent? SideDrawerVisibleContent;

        /// <summary>
        /// Window ActualWidth measured in Loaded, that is, the width with the drawer closed. The
        /// close animation returns to this width, SizeChanged pins MaxWidth to it, and the chat
        /// page width is derived from it.
        /// </summary>
        double SIDEDRAWERMINWIDTH;

        /// <summary>
        /// Runs SideDrawerSlideAnimation against this window's Width. Its Completed handler
        /// re-enables the chat button after each slide.
        /// </summary>
        private Storyboard SideDrawerStoryboard;
        private DoubleAnimation SideDrawerSlideAnimation;

        private ChatPage ChatPage;
        private NotesPage NotesPage;

        /// <summary>
        /// Top-level window that outlines the desktop a menu item refers to while the pointer
        /// hovers over that item.
        /// </summary>
        private RCDisplayOverlayWindow DisplayOverlayWindow;
        /// <summary>
        /// Debounce timer for saving placement. Every move or resize after loading restarts it, so
        /// the settings are written 3 seconds after the last change.
        /// </summary>
        private DispatcherTimer LocationAndSizeTrackingTimer;
        /// <summary>
        /// Screen list taken once in Loaded. It is used to restore the saved position, to place a
        /// maximized window when the drawer opens, and to keep the opened drawer on screen.
        /// </summary>
        private List<Forms.Screen> WinFormsScreens;

        #endregion Local Vars

        #region Vars

        /// <summary>
        /// Local user passed to the constructor. Its devicePK tells this client's own events apart
        /// from other users' events in the listener methods.
        /// </summary>
        private RCUser User;
        /// <summary>
        /// Devices last flagged isSelected while the device menus were being built.
        /// </summary>
        private RCVideoDevice SelectedVideoInputDevice;
        private RCAudioDevice SelectedAudioInputDevice;
        private RCAudioDevice SelectedAudioOutputDevice;
        /// <summary>
        /// List position of the desktop shared from this window, or null when none is shared. The
        /// desktop menus compare it to tick the matching entry, and it is cleared on disconnect or
        /// cancel.
        /// </summary>
        private int? SharedDesktopIndex;
        /// <summary>
        /// Window handle of the application shared from this window, or null when none is shared.
        /// The application menus compare it to tick the matching entry.
        /// </summary>
        private int? SharedAppHwnd;

        /// <summary>
        /// Cells found by name in the table view during Loaded. Their button click handlers are
        /// also wired there.
        /// </summary>
        public RCTableViewCell ScreenSharingCell;
        public RCTableViewCell AudioCell;
        public RCTableViewCell FileDropCell;
        public ConnectYourDeviceWindow ConnectYourDeviceWindow;
        /// <summary>
        /// Kind of sharing last started from this window: the iOS device, a desktop or an
        /// application.
        /// </summary>
        public Sharing SharingType;
        public RCTableViewCell LocalUserLobbyCell;
        /// <summary>
        /// Whether the local webcam is streaming. It is taken from the last ToggleVideo result and
        /// cleared by the stop-video and max-streams callbacks. VideoButton_Click and the Session
        /// menu read it.
        /// </summary>
        private bool IsVideoChatEnabled;

        #endregion Vars
        #region Constructor

        /// <summary>
        /// The application's main window, cast from Application.Current.MainWindow. It handles
        /// updates, preferences, help, logs, about and quit, and supplies the local user that
        /// RefreshMenus compares against the sharing user.
        /// </summary>
        MainWindow MainWindow;

        /// <summary>
        /// Listeners are registered before InitializeComponent, so controller callbacks can arrive
        /// before Loaded has run. The join and leave handlers check IsLoaded and play no sound
        /// until the window has loaded.
        /// </summary>
        public SessionWindow(Session session, RCUser user)
        {
            Session = session;
            User = user;
            SessionController.AddSessionListenerForSession(session, this);
            SessionController.AddChatPaneListenerForSession(session, this);
            SessionController.AddFileListenerForSession(session, this);
            SessionController.AddUserListenerForSession(session, this);

            InitializeComponent();

            MainWindow = (MainWindow)Application.Current.MainWindow;

            // create a window that acts as the selection rectangle of a screen when sharing desktop
            DisplayOverlayWindow = new RCDisplayOverlayWindow(new Rect(0, 0, 100, 100));
            // The overlay is shown now at opacity 0, so it already exists as a window. Hovering a
            // desktop menu item later moves its Frame onto that display, and leaving the item sets
            // its opacity back to 0.
            DisplayOverlayWindow.Opacity = 0;
            DisplayOverlayWindow.Show();

            // The session ID is upper-cased for the title. For example, ab12cd gives the title
            // Slingshot - AB12CD.
            Title = "Slingshot - " + Session.sessionID.ToUpper();

            // The slide lasts 0.25 seconds with a power ease. OpenSideDrawer and CloseSideDrawer
            // fill in From and To before each Begin.
            SideDrawerSlideAnimation = new DoubleAnimation();
            SideDrawerSlideAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.25));
            SideDrawerSlideAnimation.EasingFunction = new PowerEase();
            SideDrawerStoryboard = new Storyboard();
            // The animation targets this window's Width, so opening the drawer widens the whole
            // window instead of resizing a child element.
            Storyboard.SetTarget(SideDrawerSlideAnimation, this);
            Storyboard.SetTargetProperty(SideDrawerSlideAnimation, new PropertyPath(Window.WidthProperty));
            SideDrawerStoryboard.Children.Add(SideDrawerSlideAnimation);
            SideDrawerStoryboard.Completed += new EventHandler(SideDrawerStoryboard_Completed);

            InitializeUserSounds();

            // The timer is created stopped. LocationChanged and SizeChanged start it only once
            // IsLoaded is true, so the initial placement done in Loaded is not itself saved back.
            LocationAndSizeTrackingTimer = new System.Windows.Threading.DispatcherTimer();
            LocationAndSizeTrackingTimer.Interval = new TimeSpan(0, 0, 3);
            LocationAndSizeTrackingTimer.Tick += new EventHandler(LocationAndSizeTrackingTimer_Tick);
        }

        #endregion Constructor

        #region User Events

        #region Window Events

        /// <summary>
        /// Runs once layout exists. It restores the saved placement, creates the video window,
        /// wires the cells, fills in users and files, creates the chat and notes pages, builds the
        /// menus, installs the message hook and applies the host's disabled features. Later steps
        /// depend on earlier ones: the chat page width needs SIDEDRAWERMINWIDTH, and the feature
        /// checks at the end need the pages and AudioCell to exist.
        /// </summary>
        private void SessionWindow_Loaded(object sender, RoutedEventArgs e)
        {

            SlingshotLog.WriteLine("SessionWindow_Loaded", SlingshotLog.Level.Information);

            // RenderSize holds real values only after the first layout pass, so the column width
            // is taken here and not in the constructor.
            WindowInteriorWidth = this.WindowGrid.RenderSize.Width;
            SessionWindowMainColumn.MinWidth = WindowInteriorWidth;
            SessionWindowMainColumn.Width = new System.Windows.GridLength(WindowInteriorWidth);

            // Windows Forms screens are used because they expose each monitor's WorkingArea, the
            // area left after the taskbar is removed.
            WinFormsScreens = new List<Forms.Screen>(Forms.Screen.AllScreens);

            //Load the position from prefs
            if (SlingshotSettings.SessionWindowTop.HasValue && !double.IsNaN(Convert.ToDouble(SlingshotSettings.SessionWindowTop))
                && SlingshotSettings.SessionWindowLeft.HasValue && !double.IsNaN(Convert.ToDouble(SlingshotSettings.SessionWindowLeft)))
            {

                // A saved placement is used only if its top-left corner lies inside some screen's
                // working area. For example, a saved Top of 100 and Left of 2000, with screens
                // spanning Left 0 to 1920 and 1920 to 3840, matches the second screen. A saved
                // Left of 5000 matches no screen, and the default position stays.
                SlingshotLog.WriteLine("Check if session window can be put in last saved position",
                    SlingshotLog.Level.Debug);
                foreach (Forms.Screen screen in WinFormsScreens)
                {

                    if (SlingshotSettings.SessionWindowTop >= screen.WorkingArea.Top
                        && SlingshotSettings.SessionWindowTop <= screen.WorkingArea.Bottom
                        && SlingshotSettings.SessionWindowLeft >= screen.WorkingArea.Left
                        && SlingshotSettings.SessionWindowLeft <= screen.WorkingArea.Right)
                    {
                        SlingshotLog.WriteLine("Put session window in last saved position",
                        SlingshotLog.Level.Debug);

                        this.Top = Convert.ToDouble(SlingshotSettings.SessionWindowTop);
                        this.Left = Convert.ToDouble(SlingshotSettings.SessionWindowLeft);

                        if (SlingshotSettings.SessionWindowHeight.HasValue && !double.IsNaN(Convert.ToDouble(SlingshotSettings.SessionWindowHeight)))
                        {
                            SlingshotLog.WriteLine("Check if session window can be set to the last height",
                            SlingshotLog.Level.Debug);

                            // The saved height is used only if it fits the matched screen's
                            // working-area height. A saved height of 1200 on a working area 1040
                            // high is skipped, while the saved position still applies.
                            if (SlingshotSettings.SessionWindowHeight <= screen.WorkingArea.Height)
                            {
                                SlingshotLog.WriteLine("Put session window in last saved size",
                                SlingshotLog.Level.Debug);

                                this.Height = Convert.ToDouble(SlingshotSettings.SessionWindowHeight);
                            }
                        }

                        // The first screen that contains the corner wins, and the remaining
                        // screens are not checked.
                        break;
                    }

                }

                
            }


            // The video window gets this window as its parent before it is registered with the
            // controller as the session's video listener.
            PrimaryVideoWindow = new PrimaryVideoWindow();
            PrimaryVideoWindow.ParentSessionWindow = this;
            SessionController.AddVideoListenerForSession(Session, PrimaryVideoWindow);

            // Each cell lookup is checked for null here. Later steps, such as the desktop count
            // check below and ShowConnectingDevice, use ScreenSharingCell directly, so the table
            // view is expected to contain an element with this name.
            RCTableViewCell screenSharingCell = this.TableView.FindName("ScreenSharingCell") as RCTableViewCell;

            if (screenSharingCell != null)
            {
                ScreenSharingCell = screenSharingCell;
                ScreenSharingCell.ShareDesktopButton.Click += new RoutedEventHandler(ShareDesktop_Click);
                ScreenSharingCell.ShareDeviceButton.Click += new RoutedEventHandler(ShareDevice_Click);
                ScreenSharingCell.ShareAppButton.Click += new RoutedEventHandler(ShareApp_Click);
                ScreenSharingCell.ConnectDeviceCancelButton.Click += new RoutedEventHandler(ConnectDeviceCancelButton_Click);
                ScreenSharingCell.DisconnectDeviceButton.Click += new RoutedEventHandler(DisconnectDevice_Click);
            }

            RCTableViewCell audioCell = this.TableView.FindName("AudioCell") as RCTableViewCell;

            if (audioCell != null)
            {
                AudioCell = audioCell;
                
                // The automatic-mute preference only ticks the mute button here.
                // SessionController.ToggleMute is not called in this step.
                if (SlingshotPreferences.SessionAutomaticallyMuteMyself)
                {
                    AudioCell.MuteButton.IsChecked = true;
                }
                
                AudioCell.MuteButton.Click += new RoutedEventHandler(MuteButton_Click);
                AudioCell.HoldButton.Click += new RoutedEventHandler(HoldButton_Click);
                // Bit test on the flags enum. The phone row appears only when the host allows
                // joining by phone and the session has a phone number. It then shows the number
                // upper-cased and the phone-friendly session ID.
                bool isPhoneDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.AllowJoinByPhone) == RCDisabledFeatures.AllowJoinByPhone;
                if (!isPhoneDisable)
                {
                    if(!(string.IsNullOrEmpty(Session.PhoneNumber))){
                        AudioCell.PhoneButton.Visibility = System.Windows.Visibility.Visible;
                        AudioCell.PhoneButton.Click += new RoutedEventHandler(PhoneButton_Click);
                        AudioCell.PhoneNumberText.Text = Session.PhoneNumber.ToUpper();
                        AudioCell.SessionIdText.Text = Session.SessionIdPhoneFriendly;
                    }
                }
            }

            RCTableViewCell fileDropCell = this.TableView.FindName("FileDropCell") as RCTableViewCell;

            if (fileDropCell != null)
            {
                FileDropCell = fileDropCell;
                FileDropCell.AddFilesButton.Click += new RoutedEventHandler(AddFilesButton_Click);
                FileDropCell.AddFilesGrid.Drop += new DragEventHandler(AddFilesGrid_Drop);
            }


            // The device listener is registered after the cells are wired. Its disconnect callback
            // calls ShowDeviceSharing, which works on ScreenSharingCell.
            SessionController.AddDeviceListenerForSession(Session, this);

            // Seeds the table with the users and files the controller already knows. Later joins
            // and new files arrive one at a time through DidReceiveUserConnect and
            // DidReceiveFileInfo.
            this.TableView.InsertUsers(SessionController.GetUserList(), this);

            this.TableView.InsertFiles(SessionController.GetFileList(), new OpenFileEventHandler(OpenFileButton_Click), this);

            // ActualWidth here is the closed-drawer width. For example, a window 420 wide fixes
            // the chat page at 712 minus 420, which is 292, exactly the extra width the opened
            // drawer adds.
            SIDEDRAWERMINWIDTH = this.ActualWidth;
            NotesPage = new NotesPage();
            NotesPage.session = Session;
            NotesPage.ParentSessionWindow = this;

            ChatPage = new ChatPage();
            ChatPage.session = Session;
            ChatPage.ParentSessionWindow = this;
            ChatPage.MinWidth = SIDEDRAWERMAXWIDTH - SIDEDRAWERMINWIDTH;
            ChatPage.MaxWidth = SIDEDRAWERMAXWIDTH - SIDEDRAWERMINWIDTH;


            // Called with no argument, so every top-level menu is built for the first time.
            RefreshMenus();

            // The disclosure arrow on the desktop button is offered only when there are at least
            // two desktops to choose from. A null list counts as none. WndProc repeats this check
            // after display changes.
            List<RCDesktop> desktopsArray = SessionController.GetDesktops();

            if (desktopsArray == null || desktopsArray.Count <= 1)
            {
                ScreenSharingCell.ScreenDisclosureEnabled = false;
            }
            else
            {
                ScreenSharingCell.ScreenDisclosureEnabled = true;
            }

            // The window handle exists by the time Loaded runs, so the message hook is installed
            // here. Closing removes it with the same delegate.
            hwndSource = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            hwndHook = new HwndSourceHook(WndProc);
            hwndSource.AddHook(hwndHook);

            // Host-disabled features are applied last, after the pages exist. Audio sharing turned
            // off forces the mute button on, and chat or minutes participation turned off disables
            // participation on those pages.
            bool isShareAudioDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ShareAudio) == RCDisabledFeatures.ShareAudio;
            if (isShareAudioDisable)
            {
                this.AudioCell.MuteButton.IsChecked = true;
            }

            bool isChatParticipateDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ChatParticipate) == RCDisabledFeatures.ChatParticipate;
            if (isChatParticipateDisable)
            {
                ChatPage.EnableChatParticipation(false);
            }

            bool isMeetingParticipateDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.MeetingMinutesParticipate) == RCDisabledFeatures.MeetingMinutesParticipate;
            if (isMeetingParticipateDisable)
            {
                NotesPage.EnableParticipation(false);
            }

            // Tells the main window it may enable its join-session page again now that this
            // session window has finished loading.
            MainWindow.EnableJoinSessionPage();
        }

        /// <summary>
        /// Resize handler with two roles. When the window reaches the closed-drawer width, MaxWidth
        /// is pinned there and the size is not saved. Any other size restarts the placement timer.
        /// For example, closing the drawer animates 712 down to 420, and at exactly 420 MaxWidth
        /// becomes 420.
        /// </summary>
        private void SessionWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Save the size
            if (this.IsLoaded)
            {
                LocationAndSizeTrackingTimer.Stop();

                // Exact equality with the measured width. Intermediate widths during the slide do
                // not match, so they restart the timer.
                if (this.Width == SIDEDRAWERMINWIDTH)
                {
                    this.MaxWidth = SIDEDRAWERMINWIDTH;
                    return;
                }

                LocationAndSizeTrackingTimer.Start();
            }
        }

        private void SessionWindow_LocationChanged(object sender, EventArgs e)
        {
            //Save the location
            if (this.IsLoaded)
            {
                // Stopping and then starting restarts the 3-second interval. While the window is
                // being dragged no save happens; the save comes once it has stayed put for 3
                // seconds.
                LocationAndSizeTrackingTimer.Stop();
                LocationAndSizeTrackingTimer.Start();
            }
        }

        /// <summary>
        /// Saves Top, Left and Height; Width is not stored. The timer is stopped first, so each
        /// burst of moves or resizes is written once.
        /// </summary>
        private void LocationAndSizeTrackingTimer_Tick(object sender, EventArgs e)
        {
            LocationAndSizeTrackingTimer.Stop();

            SlingshotSettings.SessionWindowTop = this.Top;
            SlingshotSettings.SessionWindowLeft = this.Left;
            SlingshotSettings.SessionWindowHeight = this.Height;

            SlingshotSettings.Save();
        }

        /// <summary>
        /// When true, the next Closing skips the leave confirmation. Logout, quit, session
        /// disconnect and session end set it, and Closing resets it as soon as it reads it.
        /// </summary>
        private bool OverrideLeaveSessionPrompt = false;

        /// <summary>
        /// Either tears the session down or cancels the close. The local named cancel is true when
        /// the window should really close: the prompt was overridden or the user answered Yes.
        /// Otherwise e.Cancel keeps the window open and nothing is torn down.
        /// </summary>
        private void SessionWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SlingshotLog.WriteLine("SessionWindow_Closing", SlingshotLog.Level.Information);

            bool cancel = false;

            if (OverrideLeaveSessionPrompt)
            {
                cancel = true;
                OverrideLeaveSessionPrompt = false;
            }
            else
            {
                MessageWindow win = new MessageWindow("Are you sure you would like to leave the session?", "", "Yes", "No");
                win.Owner = this;
                var result = win.ShowDialog();


                // ShowDialog returns a nullable bool. A null or false result counts as No.
                if (result != null && (bool)result)
                {
                    cancel = true;
                }
            }

            if (cancel)
            {
                // Teardown order is the video window, then SessionController.Destroy for this
                // session, then the notes window, then the message hook. Any exception is logged
                // and the close still continues, because e.Cancel stays false.
                try
                {
                    if (PrimaryVideoWindow != null)
                    {
                        PrimaryVideoWindow.TearDown();
                        PrimaryVideoWindow.Close();
                    }
                    SessionInfoTeardown();

                    if (NotesPage != null)
                    {
                        NotesPage.Close();
                        SlingshotAppWindow.RemoveFromOpenWindows(NotesPage);
                    }

                    hwndSource.RemoveHook(hwndHook);
                    hwndSource = null;
                    hwndHook = null;
                }
                catch (Exception ex)
                {
                    SlingshotLog.WriteLine("Error leaving the session.", SlingshotLog.Level.Error);
                    SlingshotLog.WriteLine("Exception: " + ex.Message, SlingshotLog.Level.Debug);
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after the close has gone through. The overlay is a separate top-level window shown
        /// in the constructor, so it is closed here explicitly. This window is then removed from
        /// the open-windows list that the Window menu reads.
        /// </summary>
        private void SessionWindow_Closed(object sender, EventArgs e)
        {
            SlingshotLog.WriteLine("SessionWindow_Closed", SlingshotLog.Level.Information);

            DisplayOverlayWindow.Close();


            SlingshotAppWindow.RemoveFromOpenWindows(this);

        }

        #endregion Window Events

        #region Control Events

        /// <summary>
        /// Opens a small invite menu unless the host disabled invites. Each invite item repeats the
        /// same flag check when clicked, so the flag is tested again at the moment the action runs.
        /// </summary>
        private void InviteButton_Click(object sender, System.EventArgs e)
        {
            SlingshotLog.WriteLine("InviteButton_Click", SlingshotLog.Level.Information);
            bool isAllowSessionInviteDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.AllowSessionInvite) == RCDisabledFeatures.AllowSessionInvite;

            if (isAllowSessionInviteDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
            }
            else
            {
                // The invite menu is built on the first click and kept on the button. Later clicks
                // only reopen it.
                if (InviteButton.ContextMenu == null)
                {
                    ContextMenu menu = new ContextMenu();

                    MenuItem copySessionCodeMenuItem = new MenuItem();
                    copySessionCodeMenuItem.Header = "Copy Session Code";
                    copySessionCodeMenuItem.Click += new RoutedEventHandler(CopySessionCodeMenuItem_Click);
                    menu.Items.Add(copySessionCodeMenuItem);

                    MenuItem copyInviteMenuItem = new MenuItem();
                    copyInviteMenuItem.Header = "Copy Invite";
                    copyInviteMenuItem.Click += new RoutedEventHandler(CopyInviteMenuItem_Click);
                    menu.Items.Add(copyInviteMenuItem);

                    MenuItem emailInviteMenuItem = new MenuItem();
                    emailInviteMenuItem.Header = "Email Invite";
                    emailInviteMenuItem.Click += new RoutedEventHandler(EmailInviteMenuItem_Click);
                    menu.Items.Add(emailInviteMenuItem);

                    InviteButton.ContextMenu = menu;
                }

                InviteButton.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Notes open in their own window, not in the side drawer. Each opening re-applies the
        /// participation flag, restores the window from minimized, makes it visible and clears the
        /// blue unread icon that SetAlertFromWindows sets.
        /// </summary>
        private void NotesButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool isWhiteBoardViewDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.MeetingMinutesView) == RCDisabledFeatures.MeetingMinutesView;
            if (isWhiteBoardViewDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
            }
            else
            {
                SlingshotLog.WriteLine("NotesButton_Click", SlingshotLog.Level.Information);

                SlingshotAppWindow.AddToOpenWindows(NotesPage);

                bool isMeetingParticipateDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.MeetingMinutesParticipate) == RCDisabledFeatures.MeetingMinutesParticipate;
                if (isMeetingParticipateDisable)
                {
                    NotesPage.EnableParticipation(false);
                }
                else
                {
                    NotesPage.EnableParticipation(true);
                }

                NotesPage.Activate();
                NotesPage.WindowState = System.Windows.WindowState.Normal;
                NotesPage.Visibility = System.Windows.Visibility.Visible;
                NotesButtonIconBlue.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// The chat button is a toggle. When chat viewing is disabled, the click is undone by
        /// unchecking it. Otherwise the button is disabled and SetSideDrawerContent opens or closes
        /// the drawer depending on IsChecked.
        /// </summary>
        private void ChatButton_Click(object sender, System.EventArgs e)
        {
            SlingshotLog.WriteLine("ChatButton_Click", SlingshotLog.Level.Information);

            bool isChatViewDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ChatView) == RCDisabledFeatures.ChatView;
            if (isChatViewDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
                ChatButton.IsChecked = false;
            }
            else
            {
                ChatButton.IsEnabled = false;

                bool isChatParticipateDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ChatParticipate) == RCDisabledFeatures.ChatParticipate;
                if (isChatParticipateDisable)
                {
                    ChatPage.EnableChatParticipation(false);
                }
                else
                {
                    ChatPage.EnableChatParticipation(true);
                }

                SetSideDrawerContent(SideDrawerContent.ChatPane);
            }
        }

        /// <summary>
        /// Re-enables the chat button when each drawer slide finishes.
        /// </summary>
        private void SideDrawerStoryboard_Completed(object sender, EventArgs e)
        {
            ChatButton.IsEnabled = true;
        }

        /// <summary>
        /// A null sender means the call came from ShareIosDeviceMenuItem_Click, which has already
        /// logged, so the log line is skipped. Any running share is stopped first. The cell then
        /// switches to device mode with the connecting spinner before ShareDevice is requested. The
        /// pairing password arrives later through DidReceiveSharingPassword.
        /// </summary>
        private void ShareDevice_Click(object sender, System.EventArgs e)
        {
            if (sender != null)
            {
                SlingshotLog.WriteLine("ShareDevice_Click", SlingshotLog.Level.Information);
            }
            
            bool isShareiOSDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ShareiOS) == RCDisabledFeatures.ShareiOS;
            if (isShareiOSDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
            }
            else
            {
                if (SessionController.CurrentSharingType() != Sharing.kSharingNone)
                {
                    SessionController.StopSharing();
                }

                SharingType = Sharing.kSharingiOS;
                ScreenSharingCell.SetupSharingDevice();
                ShowConnectingDevice(true);

                SessionController.ShareDevice();
            }
        }

        /// <summary>
        /// With two or more desktops, RebuildDesktopMenu opens a chooser and sharing starts later
        /// from a menu item. With zero or one desktop, desktop 0 is shared at once.
        /// </summary>
        private void ShareDesktop_Click(object sender, System.EventArgs e)
        {
            if(sender != null)
            {
                SlingshotLog.WriteLine("ShareDesktop_Click", SlingshotLog.Level.Information);
            }

            bool isScreenSharingDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ScreenSharing) == RCDisabledFeatures.ScreenSharing;
            if (isScreenSharingDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
                return;
            }

            bool menuBuilt = RebuildDesktopMenu();
            if (menuBuilt)
            {
                return;
            }
            else  // if no menu was built, then share the primary display
            {
                StartSharingDesktop(0);
            }
        }

        /// <summary>
        /// Reached from ShareDesktopSelection_Click with e null, which suppresses the duplicate log
        /// line. The sender's Tag must be the desktop's int list position. The screen-sharing flag
        /// is checked again at selection time.
        /// </summary>
        private void SpecificDesktop_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (e != null)
            {
                SlingshotLog.WriteLine("SpecificDesktop_Click", SlingshotLog.Level.Information);
            }

            bool isScreenSharingDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ScreenSharing) == RCDisabledFeatures.ScreenSharing;
            if (isScreenSharingDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
                return;
            }

            MenuItem menuItem = (MenuItem)sender;
            StartSharingDesktop((int)menuItem.Tag);
        }

        /// <summary>
        /// Opens the application chooser that rebuildAppWindows builds under the share-application
        /// button. The share itself starts in SpecificAppButton_Click when an entry is clicked.
        /// </summary>
        private void ShareApp_Click(object sender, System.EventArgs e)
        {
            if (sender != null)
            {
                SlingshotLog.WriteLine("ShareApp_Click", SlingshotLog.Level.Information);
            }

            bool isScreenSharingDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ScreenSharing) == RCDisabledFeatures.ScreenSharing;
            if (isScreenSharingDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
                return;
            }

            rebuildAppWindows(Session, null);
        }

        /// <summary>
        /// The sender's Tag must be a plain int window handle; a sender that is not a MenuItem
        /// leaves hwnd at 0. If nothing is shared, or an iOS device is, the iOS share is stopped
        /// and the connecting spinner is shown. A running desktop or application share goes
        /// straight to ShareApplication without the spinner.
        /// </summary>
        private void SpecificAppButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (e != null)
            {
                SlingshotLog.WriteLine("SpecificAppButton_Click", SlingshotLog.Level.Information);
            }

            bool isScreenSharingDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ScreenSharing) == RCDisabledFeatures.ScreenSharing;
            if (isScreenSharingDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
                return;
            }

            SharingType = Sharing.kSharingApp;
            int hwnd = 0;
            
            if (sender is MenuItem)
            {
                hwnd = (int)((MenuItem)sender).Tag;
            }
            string name = SessionController.GetApplicationForHWND(hwnd);
            ScreenSharingCell.SetupSharingApplication(name);
            if (SessionController.CurrentSharingType() == Sharing.kSharingNone || (SessionController.CurrentSharingType() == Sharing.kSharingiOS))
            {
                if (SessionController.CurrentSharingType() == Sharing.kSharingiOS) SessionController.StopSharing();
                ShowConnectingDevice(true);

            }
            SessionController.ShareApplication(hwnd, name);

            // Remembered so the Share Application menus tick this window's entry.
            SharedAppHwnd = hwnd;
        }

        /// <summary>
        /// Stores the local device's PK as cancelled before anything else.
        /// DidReceiveAppUserMirroringConnect checks this value and disconnects instead of showing
        /// the device as connected. If the connect window is open, it handles the cancel. Otherwise
        /// the panel collapses and the Session menu headers and ticks are reset.
        /// </summary>
        private void ConnectDeviceCancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
            SlingshotLog.WriteLine("ConnectDeviceCancelButton_Click", SlingshotLog.Level.Information);

            SessionController.SharingWasCancelledUserDevicePk = this.User.devicePK;
            if (this.ConnectYourDeviceWindow != null)
            {
                this.ConnectYourDeviceWindow.CancelSharing();
            }
            else
            {
                ShowDeviceSharing(false);

                ShareDesktop.Header = "Share Desktop";
                ShareApplication.Header = "Share Application";

                SharedDesktopIndex = null;
                SharedAppHwnd = null;

            }

        }

        /// <summary>
        /// Stops whatever is shared, collapses the sharing panel and clears the selection state
        /// that the Session menu shows. It is also reached from DisconnectMenuItem_Click and from a
        /// cancelled mirroring connect, both passing null arguments.
        /// </summary>
        private void DisconnectDevice_Click(object sender, System.EventArgs e)
        {
            SlingshotLog.WriteLine("DisconnectDevice_Click", SlingshotLog.Level.Information);

            SessionController.StopSharing();
            ShowConnectingDevice(false);

            ShareDesktop.Header = "Share Desktop";
            ShareApplication.Header = "Share Application";

            SharedDesktopIndex = null;
            SharedAppHwnd = null;

        }

        /// <summary>
        /// When the host disables audio sharing, the mute button is forced back on and the local
        /// lobby cell is marked muted. Otherwise ToggleMute returns the new mute state, which
        /// overwrites the button's own toggle. The lobby cell update is then queued on the
        /// dispatcher at Send priority and copies that state.
        /// </summary>
        private void MuteButton_Click(object sender, System.EventArgs e)
        {
            SlingshotLog.WriteLine("MuteButton_Click", SlingshotLog.Level.Information);

            bool isShareAudioDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ShareAudio) == RCDisabledFeatures.ShareAudio;
            if (isShareAudioDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();

                AudioCell.MuteButton.IsChecked = true;
                LocalUserLobbyCell.User.isMuted = true;
                LocalUserLobbyCell.User.isMutedBySessionUser = true;
                LocalUserLobbyCell.MuteButton.IsChecked = true;
                LocalUserLobbyCell.SetAudioButtonState();

            }
            else
            {
                AudioCell.MuteButton.IsChecked = SessionController.ToggleMute();

                if (LocalUserLobbyCell != null)
                {
                    System.Windows.Threading.Dispatcher uiDispatcher = Application.Current.Dispatcher;
                    uiDispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                    {
                        // Reads the mute button when the queued action runs, after ToggleMute's
                        // result has been written to it. The lobby cell's flags and audio button
                        // then mirror the audio cell.
                        bool muteStatus = (bool)AudioCell.MuteButton.IsChecked;
                        LocalUserLobbyCell.User.isMuted = muteStatus;
                        LocalUserLobbyCell.User.isMutedBySessionUser = muteStatus;
                        LocalUserLobbyCell.AudioButton.IsChecked = AudioCell.MuteButton.IsChecked;

                        LocalUserLobbyCell.SetAudioButtonState();

                    }));
                }

            }


        }

        /// <summary>
        /// Only toggles hold in the controller. HoldButton's IsChecked is left to the control's own
        /// toggle or to HoldMenuItem_Click.
        /// </summary>
        private void HoldButton_Click(object sender, System.EventArgs e)
        {
            SlingshotLog.WriteLine("HoldButton_Click", SlingshotLog.Level.Information);

            SessionController.ToggleHold();
        }

        /// <summary>
        /// A checked phone button means the user joins audio by phone. The dial-in grid is shown,
        /// the mute button is ticked and the controller is told dial-in is in use; unchecking
        /// reverses all three. Only the mute button's IsChecked changes here, because ToggleMute is
        /// not called.
        /// </summary>
        private void PhoneButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("PhoneButton_Click", SlingshotLog.Level.Information);

            bool isJoinByPhoneDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.AllowJoinByPhone) == RCDisabledFeatures.AllowJoinByPhone;
            if (isJoinByPhoneDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();

                // Undoes the toggle when joining by phone is disabled.
                AudioCell.PhoneButton.IsChecked = false;
            }
            else
            {
                System.Windows.Threading.Dispatcher uiDispatcher = Application.Current.Dispatcher;
                uiDispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                {
                    if (AudioCell.PhoneButton.IsChecked == true)
                    {
                        ShowDialInInfo(true);
                        if (!AudioCell.MuteButton.IsChecked == true)
                        {
                            AudioCell.MuteButton.IsChecked = true;
                        }
                        SessionController.SetIsUsingDialIn(true);
                    }
                    else
                    {
                        ShowDialInInfo(false);
                        if (AudioCell.MuteButton.IsChecked == true)
                        {
                            AudioCell.MuteButton.IsChecked = false;
                        }
                        SessionController.SetIsUsingDialIn(false);
                    }
                }));
            }


        }

        /// <summary>
        /// Accepts only file-drop data. Every dropped path that exists is size-checked before
        /// anything uploads, and one oversized or empty file cancels the whole drop. Empty paths
        /// and paths that are not existing files, such as folders, are skipped without a message.
        /// After a Yes/No confirmation listing the names, the files upload one at a time.
        /// </summary>
        private void AddFilesGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                SlingshotLog.WriteLine("Add files drop", SlingshotLog.Level.Information);

                bool isUploadFileDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.UploadFiles) == RCDisabledFeatures.UploadFiles;
                if (isUploadFileDisable)
                {
                    MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                    messageWindow.Owner = this;
                    messageWindow.ShowDialog();

                    e.Handled = true;
                }
                else
                {
                    // Note that you can have more than one file.
                    string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                    Dictionary<FileInfo, string> allPaths = new Dictionary<FileInfo, string>();
                    string confirmMessage = "Are you sure you want to upload ";
                    if (files.Length > 1)
                    {
                        confirmMessage += "the following files? " + Environment.NewLine;
                    }
                    // A comma goes before every name after index 0. Dropping a.txt and b.txt gives
                    // the following files? then a new line, then a.txt, b.txt. A single file gets
                    // its name followed by a question mark.
                    for (int i = 0; i < files.Length; i++)
                    {
                        var p = files[i];
                        if (!string.IsNullOrEmpty(p) && File.Exists(p))
                        {

                            FileInfo file = new FileInfo(p);
                            // 67108864 bytes is 64 times 1024 times 1024, the 64 MB limit named in
                            // the message. A file of exactly 67108864 bytes passes, and one byte
                            // more is rejected.
                            if (file.Length > 67108864)
                            {
                                MessageWindow tooBigFile = new MessageWindow("The maximum file limit size is 64 MB.");
                                tooBigFile.Owner = this;
                                tooBigFile.ShowDialog();
                                return;
                            }
                            else if (file.Length == 0)
                            {
                                // Zero-length files are refused. Any file with at least one byte
                                // passes this check.
                                MessageWindow zeroByteError = new MessageWindow("The file " + file.Name + " contains no data. Select a file with a size of at least 1KB to upload.");
                                zeroByteError.Owner = this;
                                zeroByteError.ShowDialog();
                                return;
                            }

                            SlingshotLog.WriteLine("File Name: " + file.Name + " Path: " + p, SlingshotLog.Level.Verbose);
                            allPaths.Add(file, p);
                            if (i > 0)
                            {
                                confirmMessage += ", ";
                            }
                            confirmMessage += file.Name;

                        }
                    }

                    // Every dropped path was skipped, so there is nothing to confirm or upload.
                    if (allPaths.Count < 1)
                    {
                        MessageWindow window = new MessageWindow("Cannot retreive file information for upload. Please try again.");
                        window.Owner = this;
                        window.ShowDialog();
                        return;
                    }
                    else if (files.Length == 1)
                    {
                        confirmMessage += "?";
                    }

                    MessageWindow confirmWindow = new MessageWindow(confirmMessage, "", "Yes", "No");
                    confirmWindow.Owner = this;
                    var result = confirmWindow.ShowDialog();
                    // Returns only on an explicit No. A null dialog result continues to the
                    // upload.
                    if (result != null && !(bool)result)
                    {
                        return;
                    }


                    foreach (FileInfo fileToUpload in allPaths.Keys)
                    {
                        var p = allPaths[fileToUpload];

                        //Upload these files one at a time
                        try
                        {
                            // A failed upload shows its exception text and removes from the table
                            // every file with the same name whose Progress is below 100. The
                            // remaining files in the drop still upload.
                            SessionController.UploadFile(fileToUpload.Name, p);
                        }
                        catch (System.Exception ex)
                        {
                            MessageWindow messageWindow = new MessageWindow("File failed to upload.  Please try again.");
                            messageWindow.ExceptionText = ex.Message;
                            messageWindow.Owner = this;
                            messageWindow.ShowDialog();

                            List<RCSessionFile> removedFiles = new List<RCSessionFile>();
                            foreach (RCSessionFile sessionFile in SessionController.GetFileList())
                            {                              
                                if(sessionFile.Name == fileToUpload.Name && sessionFile.Progress < 100)
                                {
                                   removedFiles.Add(sessionFile);
                                }
                            }
                            TableView.RemoveFiles(removedFiles);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Uploads files chosen in a multi-select picker. Files are checked and passed to
        /// UploadFile in selection order. When a later file exceeds 64 MB, the loop returns after
        /// the earlier ones were already sent.
        /// </summary>
        private void AddFilesButton_Click(object sender, System.EventArgs e)
        {
            SlingshotLog.WriteLine("AddFilesButton_Click", SlingshotLog.Level.Information);


            bool isUploadFileDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.UploadFiles) == RCDisabledFeatures.UploadFiles;
            if (isUploadFileDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
            }
            else
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "All Files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.Multiselect = true;

                if (dialog.ShowDialog() == true)
                {
                    string dirName = dialog.InitialDirectory;
                    Array names = dialog.FileNames;

                    SlingshotLog.WriteLine("Opening file directory: " + dirName, SlingshotLog.Level.Verbose);

                    for (int i = 0; i < names.Length; i++)
                    {
                        string fName = (String)names.GetValue(i);
                        FileInfo file = new FileInfo(fName);

                        // Same 64 MB byte limit as the drop handler: 67108864 bytes is allowed and
                        // anything larger stops the loop.
                        if (file.Length > 67108864)
                        {
                            MessageWindow tooBigFile = new MessageWindow("Slingshot does not support files larger than 64MB.");
                            tooBigFile.Owner = this;
                            tooBigFile.ShowDialog();

                            return;
                        }

                        SlingshotLog.WriteLine("File name: " + file.Name + " Path: " + fName, SlingshotLog.Level.Verbose);
                        SessionController.UploadFile(file.Name, fName);
                    }



                }


            }
        }

        /// <summary>
        /// Passed to the table view as the open-file handler. It only writes a log line.
        /// </summary>
        private void OpenFileButton_Click(object sender, System.EventArgs e)
        {
            SlingshotLog.WriteLine("OpenFileButton_Click", SlingshotLog.Level.Information);
        }

        /// <summary>
        /// Turning video on requires at least one device from GetVideoDevices; turning it off skips
        /// that check. ToggleVideo's return value becomes the new state for the button, the on and
        /// off icons, IsVideoChatEnabled and the local lobby cell's stream ID.
        /// </summary>
        private void VideoButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("VideoButton_Click", SlingshotLog.Level.Information);


            bool isShareVideoCamDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.ShareVideoCam) == RCDisabledFeatures.ShareVideoCam;
            if (isShareVideoCamDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();

                VideoButton.IsChecked = false;
            }
            else
            {
                if (!IsVideoChatEnabled)
                {
                    var vids = SessionController.GetVideoDevices(true);

                    if (vids == null || vids.Count < 1)
                    {
                        MessageWindow message = new MessageWindow("Please connect a webcam to enable video chat.");
                        message.Owner = this;
                        message.ShowDialog();
                        VideoButton.IsChecked = false;
                        return;
                    }
                }

                string stopError = "";
                bool videoStarted = SessionController.ToggleVideo(out stopError);

                VideoButton.IsChecked = videoStarted;
                IsVideoChatEnabled = videoStarted;
                if (videoStarted)
                {
                    VideoButtonOff.Visibility = System.Windows.Visibility.Hidden;
                    VideoButtonOn.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    VideoButtonOff.Visibility = System.Windows.Visibility.Visible;
                    VideoButtonOn.Visibility = System.Windows.Visibility.Hidden;
                }
                if (LocalUserLobbyCell != null && LocalUserLobbyCell.User != null)
                {
                    // The lobby cell shows the local preview stream while video runs and no stream
                    // otherwise, then refreshes its sharing status.
                    if (videoStarted) LocalUserLobbyCell.User.videoStreamID = (int)StreamID.Preview;
                    else LocalUserLobbyCell.User.videoStreamID = (int)StreamID.None;
                    LocalUserLobbyCell.UpdateUserSharingStatus();
                }

                // Any message from ToggleVideo is shown after the state update, with a full stop
                // added if missing. For example, Camera busy is shown as Camera busy.
                if (!string.IsNullOrEmpty(stopError))
                {
                    if (stopError.Substring(stopError.Length - 1, 1) != ".")
                    {
                        stopError += ".";
                    }
                    MessageWindow messageWindow = new MessageWindow(stopError);
                    messageWindow.Owner = this;
                    messageWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Builds a new context menu on every click. Device lists, share targets and check marks
        /// therefore reflect the controller and preferences at that moment.
        /// </summary>
        private void SettingsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("SettingsButton_Click", SlingshotLog.Level.Information);

            ContextMenu menu = new ContextMenu();
            SettingsButton.ContextMenu = menu;

            MenuItem shareIOSDeviceMenuItem = new MenuItem();
            shareIOSDeviceMenuItem.Header = "Share iOS Device";
            shareIOSDeviceMenuItem.Click += new RoutedEventHandler(ShareIosDeviceMenuItem_Click);
            menu.Items.Add(shareIOSDeviceMenuItem);

            // share desktop menu item
            MenuItem shareDesktopMenuItem = new MenuItem();
            shareDesktopMenuItem.Header = "Share Desktop";
            shareDesktopMenuItem.ItemsSource = GetShareDesktopMenuItemSources();
            menu.Items.Add(shareDesktopMenuItem);

            // share app menu item
            MenuItem shareAppMenuItem = new MenuItem();
            shareAppMenuItem.Header = "Share Application";
            shareAppMenuItem.ItemsSource = GetShareAppMenuItemSources();
            menu.Items.Add(shareAppMenuItem);

            menu.Items.Add(new Separator());

            // audio input menu item
            MenuItem audioInputDeviceMenuItem = new MenuItem();
            audioInputDeviceMenuItem.Header = "Audio Input Device";
            audioInputDeviceMenuItem.ItemsSource = GetAudioInputDeviceMenuItemSources();
            menu.Items.Add(audioInputDeviceMenuItem);

            // audio output menu item
            MenuItem audioOutputDeviceMenuItem = new MenuItem();
            audioOutputDeviceMenuItem.Header = "Audio Output Device";
            audioOutputDeviceMenuItem.ItemsSource = GetAudioOutputDeviceMenuItemSources();
            menu.Items.Add(audioOutputDeviceMenuItem);

            // disable all audio menu item
            MenuItem disableAllAudioItem = new MenuItem();
            disableAllAudioItem.Header = "Disable All Audio";
            disableAllAudioItem.IsCheckable = true;
            disableAllAudioItem.IsChecked = SessionController.DisableAllAudio;
            disableAllAudioItem.Click += new RoutedEventHandler(disableAllAudio_Click);
            menu.Items.Add(disableAllAudioItem);

            menu.Items.Add(new Separator());

            // video input menu item
            MenuItem videoInputDeviceMenuItem = new MenuItem();
            videoInputDeviceMenuItem.Header = "Video Input Device";
            videoInputDeviceMenuItem.ItemsSource = GetVideoInputDeviceMenuItemSources();
            menu.Items.Add(videoInputDeviceMenuItem);

            // hide/show shared webcams menu item
            MenuItem hideSharedWebcamsMenuItem = new MenuItem();
            hideSharedWebcamsMenuItem.Header = "Hide Shared Webcams";
            hideSharedWebcamsMenuItem.IsCheckable = true;

            if (SlingshotPreferences.SessionHideSharedWebcams)
            {
                hideSharedWebcamsMenuItem.IsChecked = true;
            }
            else
            {
                hideSharedWebcamsMenuItem.IsChecked = false;
            }

            hideSharedWebcamsMenuItem.Click += new RoutedEventHandler(hideSharedWebcams_Click);
            menu.Items.Add(hideSharedWebcamsMenuItem);

            // hide/show shared screens menu item
            MenuItem hideSharedScreenMenuItem = new MenuItem();
            hideSharedScreenMenuItem.Header = "Hide Shared Screens";
            hideSharedScreenMenuItem.IsCheckable = true;

            if (SlingshotPreferences.SessionHideSharedScreens)
            {
                hideSharedScreenMenuItem.IsChecked = true;
            }
            else
            {
                hideSharedScreenMenuItem.IsChecked = false;
            }

            hideSharedScreenMenuItem.Click += new RoutedEventHandler(hideSharedScreens_Click);
            menu.Items.Add(hideSharedScreenMenuItem);


            // Opening the menu in code shows it on a left click without waiting for a right click.
            menu.IsOpen = true;
        }

        /// <summary>
        /// Flips the global disable-all-audio flag and has the controller re-apply its disabled
        /// flags. The log text uses the name muteAllAudio_Click.
        /// </summary>
        private void disableAllAudio_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("muteAllAudio_Click", SlingshotLog.Level.Information);

            SessionController.DisableAllAudio = !SessionController.DisableAllAudio;
            SessionController.ApplyDisabledFlags();
        }

        /// <summary>
        /// Flips the preference and has the controller re-apply its flags. The menu item's tick is
        /// read from the preference the next time a menu is built.
        /// </summary>
        private void hideSharedWebcams_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("hideSharedWebcams_Click", SlingshotLog.Level.Information);

            if (SlingshotPreferences.SessionHideSharedWebcams)
            {
                SlingshotPreferences.SessionHideSharedWebcams = false;
            }
            else
            {
                SlingshotPreferences.SessionHideSharedWebcams = true;
            }

            SessionController.ApplyDisabledFlags();
        }

        /// <summary>
        /// Same pattern as the webcam toggle, for shared screens.
        /// </summary>
        private void hideSharedScreens_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("hideSharedScreens_Click", SlingshotLog.Level.Information);

            if (SlingshotPreferences.SessionHideSharedScreens)
            {
                SlingshotPreferences.SessionHideSharedScreens = false;
            }
            else
            {
                SlingshotPreferences.SessionHideSharedScreens = true;
            }

            SessionController.ApplyDisabledFlags();
        }


        #endregion Control Events

        #region Menu Events

        /// <summary>
        /// Overload that refreshes every top-level menu.
        /// </summary>
        private void RefreshMenus()
        {
            RefreshMenus(null);
        }

        /// <summary>
        /// Rebuilds one top-level menu, or all of them when menuItem is null. Submenu-opened
        /// handlers pass their own menu, so only that menu is rebuilt each time it opens.
        /// </summary>
        private void RefreshMenus(MenuItem menuItem)
        {
            if (menuItem == null || menuItem.Equals(SlingshotMenu))
            {
                // The Slingshot menu is cleared and rebuilt, so its login-dependent items match
                // the current cookie state.
                SlingshotMenu.Items.Clear();

                MenuItem checkForUpdatesMenuItem = new MenuItem();
                checkForUpdatesMenuItem.Header = "Check for Updates...";
                checkForUpdatesMenuItem.Click += new RoutedEventHandler(CheckForUpdatesMenuItem_Click);
                SlingshotMenu.Items.Add(checkForUpdatesMenuItem);

                SlingshotMenu.Items.Add(new Separator());

                MenuItem preferencesMenuItem = new MenuItem();
                preferencesMenuItem.Header = "Preferences...";
                preferencesMenuItem.Click += new RoutedEventHandler(PreferencesMenuItem_Click);
                SlingshotMenu.Items.Add(preferencesMenuItem);

                SlingshotMenu.Items.Add(new Separator());

                // A logged-in user sees Log Out and My Account. Otherwise a Log In item appears,
                // and it uses the same handler as My Account to open the account URL.
                if (CookieHolder.IsLoggedIn() && User != null)
                {
                    MenuItem logOutMenuItem = new MenuItem();
                    logOutMenuItem.Header = "Log Out";
                    logOutMenuItem.Click += new RoutedEventHandler(LogOutMenuItem_Click);
                    SlingshotMenu.Items.Add(logOutMenuItem);

                    MenuItem myAccountMenuItem = new MenuItem();
                    myAccountMenuItem.Header = "My Account";
                    myAccountMenuItem.Click += new RoutedEventHandler(MyAccountMenuItem_Click);
                    SlingshotMenu.Items.Add(myAccountMenuItem);
                }
                else
                {
                    MenuItem logInMenuItem = new MenuItem();
                    logInMenuItem.Header = "Log In";
                    logInMenuItem.Click += new RoutedEventHandler(MyAccountMenuItem_Click);
                    SlingshotMenu.Items.Add(logInMenuItem);
                }

                SlingshotMenu.Items.Add(new Separator());

                MenuItem leaveSessionMenuItem = new MenuItem();
                leaveSessionMenuItem.Header = "Leave Session";
                leaveSessionMenuItem.Click += new RoutedEventHandler(LeaveSessionMenuItem_Click);
                SlingshotMenu.Items.Add(leaveSessionMenuItem);

                SlingshotMenu.Items.Add(new Separator());

                MenuItem quitMenuItem = new MenuItem();
                quitMenuItem.Header = "Quit Slingshot";
                quitMenuItem.Click += new RoutedEventHandler(QuitMenuItem_Click);
                SlingshotMenu.Items.Add(quitMenuItem);
            }

            // The Session menu's items come from markup. Only their texts, checks, visibility and
            // item sources are refreshed here.
            if (menuItem == null || menuItem.Equals(SessionMenu))
            {
                SessionMenuSessionId.Text = Session.sessionID.ToUpperInvariant();


                RCUser sharingUser = SessionController.GetSharingUser();

                // Shows who is sharing and what. An empty sharingDeviceName is shown as Screen.
                if (sharingUser != null)
                {
                    CurrentlySharedMenuItemImage.Source = sharingUser.Avatar;
                    CurrentlySharedMenuItemUser.Text = sharingUser.DisplayName;
                    CurrentlySharedMenuItemSharingSource.Text = "Sharing " + (String.IsNullOrEmpty(sharingUser.sharingDeviceName) ? "Screen" : sharingUser.sharingDeviceName);

                    CurrentlySharedMenuItem.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    CurrentlySharedMenuItem.Visibility = System.Windows.Visibility.Hidden;
                }

                VideoInputDevice.ItemsSource = GetVideoInputDeviceMenuItemSources();

                AudioInputDevice.ItemsSource = GetAudioInputDeviceMenuItemSources();

                AudioOutputDevice.ItemsSource = GetAudioOutputDeviceMenuItemSources();

                if (IsVideoChatEnabled)
                {
                    SessionMenuVideoChatStatus.Text = "Enabled";
                    SessionMenuEnableDisableVideoChat.Text = "Disable";
                }
                else
                {
                    SessionMenuVideoChatStatus.Text = "Disabled";
                    SessionMenuEnableDisableVideoChat.Text = "Enable";
                }

                if (SlingshotPreferences.SessionHideSharedWebcams)
                {
                    SessionMenuHideSharedWebcams.IsChecked = true;
                }
                else
                {
                    SessionMenuHideSharedWebcams.IsChecked = false;
                }

                if (SlingshotPreferences.SessionHideSharedScreens)
                {
                    SessionMenuHideSharedScreens.IsChecked = true;
                }
                else
                {
                    SessionMenuHideSharedScreens.IsChecked = false;
                }

                SessionMenuMuteAllAudio.IsChecked = SessionController.DisableAllAudio;

                // Microphone and hold status are read from the audio cell's buttons, not asked of
                // the controller.
                if (AudioCell.MuteButton.IsChecked == true)
                {
                    SessionMenuMicrophone.Text = "Muted";
                    SessionMenuMuteUnmuteMicrophone.Text = "Un-Mute";
                }
                else
                {
                    SessionMenuMicrophone.Text = "Enabled";
                    SessionMenuMuteUnmuteMicrophone.Text = "Mute";
                }

                if (AudioCell.HoldButton.IsChecked == true)
                {
                    SessionMenuSessionStatus.Text = "On Hold";
                }
                else
                {
                    SessionMenuSessionStatus.Text = "Active";
                }

                // The Disconnect item appears only when the local user is the one sharing, matched
                // by reference or by devicePK. The name comparison ignores case: device gives iOS
                // Device, desktop gives Desktop, and any other name gives Application.
                if (sharingUser != null && !String.IsNullOrEmpty(sharingUser.sharingDeviceName))
                {
                    if (sharingUser == MainWindow.User || sharingUser.devicePK == MainWindow.User.devicePK)
                    {
                        string type;

                        if (sharingUser.sharingDeviceName.ToUpperInvariant() == "DEVICE")
                        {
                            type = "iOS Device";
                        }
                        else if (sharingUser.sharingDeviceName.ToUpperInvariant() == "DESKTOP")
                        {
                            type = "Desktop";
                        }
                        else
                        {
                            type = "Application";
                        }

                        DisconnectMenuItem.Header = "Disconnect " + type;
                        DisconnectMenuItem.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        DisconnectMenuItem.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else
                {
                    DisconnectMenuItem.Visibility = System.Windows.Visibility.Hidden;
                }

                ShareDesktop.ItemsSource = GetShareDesktopMenuItemSources();

                ShareApplication.ItemsSource = GetShareAppMenuItemSources();
            }

            // The Window menu lists every registered window by Title, or by Name when the title is
            // empty. Each item is tagged with its window so BringWindowToFrontMenuItem_Click can
            // show it.
            if (menuItem == null || menuItem.Equals(WindowMenu))
            {
                WindowMenu.Items.Clear();

                MenuItem minimizeMenuItem = new MenuItem();
                minimizeMenuItem.Header = "Minimize";
                minimizeMenuItem.Click += new RoutedEventHandler(MinimizeMenuItem_Click);
                WindowMenu.Items.Add(minimizeMenuItem);

                WindowMenu.Items.Add(new Separator());

                if (SlingshotAppWindow.OpenWindows != null && SlingshotAppWindow.OpenWindows.Count > 0)
                {
                    foreach (Window openWindow in SlingshotAppWindow.OpenWindows)
                    {
                        if (openWindow == null)
                        {
                            SlingshotAppWindow.RemoveFromOpenWindows(openWindow);
                            continue;
                        }

                        MenuItem openWindowMenuItem = new MenuItem();
                        openWindowMenuItem.Header = String.IsNullOrEmpty(openWindow.Title) ? openWindow.Name : openWindow.Title;
                        openWindowMenuItem.Tag = openWindow;
                        openWindowMenuItem.Click += new RoutedEventHandler(BringWindowToFrontMenuItem_Click);
                        WindowMenu.Items.Add(openWindowMenuItem);
                    }

                    WindowMenu.Items.Add(new Separator());
                }

                MenuItem bringAllToFrontMenuItem = new MenuItem();
                bringAllToFrontMenuItem.Header = "Bring all to front";
                bringAllToFrontMenuItem.Click += new RoutedEventHandler(BringAllToFrontMenuItem_Click);
                WindowMenu.Items.Add(bringAllToFrontMenuItem);
            }

            // Only hides DebugMenu when it exists.
            if (DebugMenu != null)
            {
                if (menuItem == null || menuItem.Equals(DebugMenu))
                {
                    DebugMenu.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CheckForUpdatesMenuItem_Click", SlingshotLog.Level.Information);
            MainWindow.CheckForUpdates();
        }

        private void PreferencesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("PreferencesMenuItem_Click", SlingshotLog.Level.Information);
            MainWindow.OpenPreferencesWindow(this);
        }

        /// <summary>
        /// The prompt override is set before LogoutCommand runs, so the Close in
        /// CommandDidFinishSuccessfully skips the leave confirmation. Answering No leaves
        /// everything as it was.
        /// </summary>
        private void LogOutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("LogOutMenuItem_Click", SlingshotLog.Level.Information);

            bool kickUser = false;

            MessageWindow win = new MessageWindow("Are you sure you would like to logout?  Logging out will remove you from the session you are currently in.", "", "Yes", "No");
            win.Owner = this;
            var result = win.ShowDialog();
            if (result != null && (bool)result)
            {
                kickUser = true;
            }


            //Log out user
            if (kickUser)
            {
                OverrideLeaveSessionPrompt = true;
                LogoutCommand cmd = new LogoutCommand();
                cmd.process(this);

            }
        }

        /// <summary>
        /// The URL comes from the user object. Process.Start opens it with the system's default
        /// handler, and any failure is shown with its exception text.
        /// </summary>
        private void MyAccountMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("MyAccountMenuItem_Click", SlingshotLog.Level.Information);

            try
            {
                Process.Start(User.MyAccountURL());
            }
            catch (Exception ex)
            {
                MessageWindow window = new MessageWindow("Unable to open account URL.  Please try again.");
                window.ExceptionText = ex.Message;
                window.Owner = this;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Sets the override so Close tears the session down without asking. It then closes the
        /// notes window and quits the application through the main window.
        /// </summary>
        private void QuitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("QuitMenuItem_Click", SlingshotLog.Level.Information);

            OverrideLeaveSessionPrompt = true;
            Close();

            this.NotesPage.Close();

            MainWindow.Quit();
        }

        /// <summary>
        /// Refreshes the Session menu each time it opens, so the sharing user, devices and statuses
        /// are current.
        /// </summary>
        private void SessionMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("SessionMenu_SubmenuOpened", SlingshotLog.Level.Debug);
            RefreshMenus(SessionMenu);
        }

        private void CopySessionCodeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CopySessionCodeMenuItem_Click", SlingshotLog.Level.Information);

            bool isAllowSessionInviteDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.AllowSessionInvite) == RCDisabledFeatures.AllowSessionInvite;
            if (isAllowSessionInviteDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
            }
            else
            {
                // Copies the upper-cased session ID, the same form used in the title.
                Clipboard.SetText(Session.sessionID.ToUpper());
            }
        }

        private void CopyInviteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CopyInviteMenuItem_Click", SlingshotLog.Level.Information);

            bool isAllowSessionInviteDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.AllowSessionInvite) == RCDisabledFeatures.AllowSessionInvite;
            if (isAllowSessionInviteDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
            }
            else
            {
                // The text is a sentence, then the invite link built from the upper-cased session
                // ID, then a download hint. A pw query parameter is added when the owner is
                // exactly a MainWindow holding a session password. The type comparison is exact,
                // so a subclass of MainWindow would not match.
                string message = "";
                message += "I'm sharing my screen on Slingshot at ";

                string shareURI = "http://invite.example/s/" + Session.sessionID.ToUpper();

                if (Owner.GetType() == typeof(MainWindow))
                {
                    MainWindow win = (MainWindow)Owner;
                    if (!String.IsNullOrEmpty(win.CurrentSessionPassword))
                    {
                        shareURI = shareURI + "?pw=" + win.CurrentSessionPassword;
                    }
                }

                message = message + shareURI + ".";

                message += " Get Slingshot from your device's app store or " + "http://www.product.example";

                Clipboard.SetText(message);
            }
        }

        /// <summary>
        /// Builds a mailto URI with an empty recipient, a subject carrying the session ID, and a
        /// body; %0D%0A is the percent-encoded CR LF that breaks lines. Process.Start passes it to
        /// the default mail client. The phone paragraph appears only when the session has a phone
        /// number.
        /// </summary>
        private void EmailInviteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("EmailInviteMenuItem_Click", SlingshotLog.Level.Information);

            bool isAllowSessionInviteDisable = (SessionController.DisabledFeatures & RCDisabledFeatures.AllowSessionInvite) == RCDisabledFeatures.AllowSessionInvite;
            if (isAllowSessionInviteDisable)
            {
                MessageWindow messageWindow = new MessageWindow("The session host has disabled this feature in this session.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();
            }
            else
            {
                string sessionId = Session.sessionID.ToUpper();
                string displayname = User.DisplayName;

                string password = null;
                if (Owner.GetType() == typeof(MainWindow))
                {
                    MainWindow win = (MainWindow)Owner;
                    if (!String.IsNullOrEmpty(win.CurrentSessionPassword))
                    {
                        password = win.CurrentSessionPassword;
                    }
                }

                string shareUri = "http://invite.example/s/";
                shareUri += sessionId;
                if (!String.IsNullOrEmpty(password))
                {
                    shareUri = shareUri + "?pw=" + password;
                }

                string newLine = "%0D%0A";

                string emailBody = "";
                emailBody += "mailto:";
                emailBody += "?subject=";
                emailBody += "Slingshot Meeting Invite: Session " + sessionId;
                emailBody += "&body=";
                emailBody += "Hello," + newLine;
                emailBody += newLine;
                emailBody += displayname + " would like to share their screen with you on Slingshot at " + shareUri + "." + newLine;
                emailBody += newLine;
                emailBody += "Slingshot is the easiest way to share an iOS, Mac or PC screen with voice and video chat to anyone, anywhere. You can view " + displayname + "'s screen, join the session and share your screen for free by clicking the link above after downloading Slingshot from ";
                emailBody += "http://www.product.example";
                emailBody += " or from the app store on your device." + newLine;
                emailBody += newLine;
                if (!String.IsNullOrEmpty(Session.PhoneNumber))
                {
                    emailBody += "You can also join this session by phone. Dial " + Session.PhoneNumber + " and enter session code " + Session.SessionIdPhoneFriendly + "." + newLine;
                    emailBody += newLine;
                }
                emailBody = emailBody + "Best,";
                emailBody += newLine;
                emailBody = emailBody + "The Slingshot Team";
                emailBody += newLine;

                try
                {
                    Process.Start(emailBody);
                }
                catch (Exception ex)
                {
                    MessageWindow window = new MessageWindow("Unable to send email invite.  Please try again.  If the problem persists, you may need to check the settings on your system's default email application.");
                    window.ExceptionText = ex.Message;
                    window.Owner = this;
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Device items carry their device object in Tag. The selection goes straight to the
        /// controller, and the tick updates when the menu is next built.
        /// </summary>
        private void VideoInputDeviceSelection_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("VideoInputDeviceSelection_Click", SlingshotLog.Level.Information);
            MenuItem menuItem = (MenuItem)sender;
            RCVideoDevice device = (RCVideoDevice)menuItem.Tag;

            SessionController.SetVideoDevice(device);
        }

        private void AudioInputDeviceSelection_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("AudioInputDeviceSelection_Click", SlingshotLog.Level.Information);
            MenuItem menuItem = (MenuItem)sender;
            RCAudioDevice device = (RCAudioDevice)menuItem.Tag;

            SessionController.SetAudioInputDevice(device);
        }

        private void AudioOutputDeviceSelection_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("AudioOutputDeviceSelection_Click", SlingshotLog.Level.Information);
            MenuItem menuItem = (MenuItem)sender;
            RCAudioDevice device = (RCAudioDevice)menuItem.Tag;

            SessionController.SetAudioOutputDevice(device);
        }

        /// <summary>
        /// Reuses the video button handler with null arguments. That handler reads neither
        /// argument, so the result matches a button click.
        /// </summary>
        private void EnableDisableVideoChatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("EnableDisableVideoChatMenuItem_Click", SlingshotLog.Level.Information);

            VideoButton_Click(null, null);
        }

        /// <summary>
        /// Flips the mute button first. MuteButton_Click then overwrites IsChecked with
        /// ToggleMute's result, so the final tick follows the controller.
        /// </summary>
        private void MuteUnmuteMicrophoneMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("MuteUnmuteMicrophoneMenuItem_Click", SlingshotLog.Level.Information);

            AudioCell.MuteButton.IsChecked = !AudioCell.MuteButton.IsChecked;
            MuteButton_Click(null, null);
        }

        /// <summary>
        /// Flips HoldButton and then toggles hold in the controller. The two stay in step only if
        /// they agreed before.
        /// </summary>
        private void HoldMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("HoldMenuItem_Click", SlingshotLog.Level.Information);

            AudioCell.HoldButton.IsChecked = !AudioCell.HoldButton.IsChecked;
            HoldButton_Click(null, null);
        }

        private void DisconnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("DisconnectMenuItem_Click", SlingshotLog.Level.Information);

            DisconnectDevice_Click(null, null);
        }

        private void ShareIosDeviceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ShareIosDeviceMenuItem_Click", SlingshotLog.Level.Information);

            ShareDevice_Click(null, null);
        }

        /// <summary>
        /// Desktop items carry a KeyValuePair of list position and desktop. The key is copied as a
        /// plain int Tag onto a new MenuItem, the format SpecificDesktop_Click casts; the null e
        /// skips its log line. The Session menu header then shows the trimmed desktop name.
        /// </summary>
        private void ShareDesktopSelection_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ShareDesktopSelection_Click", SlingshotLog.Level.Information);

            MenuItem item = (MenuItem)sender;
            var p = (KeyValuePair<int, RCDesktop>)item.Tag;
            ShareDesktop.Header = "Share Desktop: " + p.Value.Name.Trim();
            MenuItem newItem = new MenuItem();
            newItem.Tag = p.Key;
            SpecificDesktop_Click(newItem, null);
        }

        /// <summary>
        /// Hovering moves the overlay onto the desktop's rectangle, showing which display the item
        /// refers to. MouseLeave sets the overlay's opacity back to 0.
        /// </summary>
        private void ShareDesktopSelection_MouseEnter(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            var p = (KeyValuePair<int, RCDesktop>)item.Tag;
            SlingshotLog.WriteLine("Share Desktop Item Enter: " + p.Value.StringRect, SlingshotLog.Level.Debug);
            DisplayOverlayWindow.Frame = p.Value.DesktopRect;
        }

        private void ShareDesktopSelection_MouseLeave(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            var p = (KeyValuePair<int, RCDesktop>)item.Tag;
            SlingshotLog.WriteLine("Share Desktop Item Leave: " + p.Value.StringRect, SlingshotLog.Level.Debug);
            DisplayOverlayWindow.Opacity = 0;
        }

        /// <summary>
        /// Same copying as for desktops: the window-handle key becomes a plain int Tag for
        /// SpecificAppButton_Click, and the header shows the trimmed application name.
        /// </summary>
        private void ShareApplicationSelection_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ShareApplicationSelection_Click", SlingshotLog.Level.Information);

            MenuItem item = (MenuItem)sender;
            var p = (KeyValuePair<int, RCApplication>)item.Tag;
            ShareApplication.Header = "Share Application: " + p.Value.AppName.Trim();
            MenuItem newItem = new MenuItem();
            newItem.Tag = p.Key;
            SpecificAppButton_Click(newItem, null);
        }

        /// <summary>
        /// Goes through the normal Closing path, so the leave confirmation is still shown and No
        /// keeps the session open.
        /// </summary>
        private void LeaveSessionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("LeaveSessionMenuItem_Click", SlingshotLog.Level.Information);

            SlingshotAppWindow.RemoveFromOpenWindows(NotesPage);
            this.Close();
        }

        /// <summary>
        /// Rebuilds the Window menu each time it opens, so newly registered or closed windows are
        /// listed correctly.
        /// </summary>
        private void WindowMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("WindowMenu_SubmenuOpened", SlingshotLog.Level.Debug);
            RefreshMenus(WindowMenu);
        }

        private void MinimizeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("MinimizeMenuItem_Click", SlingshotLog.Level.Information);

            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Windows in the list may be hidden. Each is shown if needed and activated if not already
        /// active.
        /// </summary>
        private void BringWindowToFrontMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("BringWindowToFrontMenuItem_Click", SlingshotLog.Level.Information);

            MenuItem menuItem = (MenuItem)sender;

            if (menuItem == null)
            {
                return;
            }

            Window window = (Window)menuItem.Tag;

            if (window == null)
            {
                return;
            }

            if (window.IsVisible == false)
            {
                window.Show();
            }

            if (window.IsActive == false)
            {
                window.Activate();
            }
        }

        /// <summary>
        /// Skips null entries, then shows and activates every other registered window in list
        /// order. The last window activated ends up on top.
        /// </summary>
        private void BringAllToFrontMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("BringAllToFrontMenuItem_Click", SlingshotLog.Level.Information);

            foreach (Window window in SlingshotAppWindow.OpenWindows)
            {
                if (window == null)
                {
                    continue;
                }

                if (window.IsVisible == false)
                {
                    window.Show();
                }

                if (window.IsActive == false)
                {
                    window.Activate();
                }
            }
        }

        #endregion Menu Events

        #region System Menu Events

        private void SlingshotHelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("SlingshotHelpMenuItem_Click", SlingshotLog.Level.Information);
            MainWindow.OpenHelp();
        }

        private void SlingshotLogFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("Open Logs menu item click", SlingshotLog.Level.Information);
            
            MainWindow.OpenLogs();
        }

        private void AboutSlingshotMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("AboutSlingshotMenuItem_Click", SlingshotLog.Level.Information);
            MainWindow.OpenAboutSlingshotWindow(this);
        }

        /// <summary>
        /// Toggles mute in the controller without updating any button.
        /// </summary>
        private void DebugMenu_Click(object sender, RoutedEventArgs e)
        {
            SessionController.ToggleMute();
        }

        #endregion System Menu Events

        #endregion User Events

        #region Methods

        #region Control Menu Methods?

        /// <summary>
        /// Builds one checkable item per video device, ticked from isSelected and tagged with the
        /// device. The selected device is also stored in SelectedVideoInputDevice, and a null list
        /// gives an empty collection. The audio input and output builders below follow the same
        /// pattern.
        /// </summary>
        private ObservableCollection<MenuItem> GetVideoInputDeviceMenuItemSources()
        {
            SlingshotLog.WriteLine("GetVideoInputDeviceMenuItemSources", SlingshotLog.Level.Debug);

            ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();
            List<RCVideoDevice> vidDevices = SessionController.GetVideoDevices(true);
            if (vidDevices != null)
            {
                foreach (RCVideoDevice device in vidDevices)
                {
                    MenuItem vidDeviceMenuItem = new MenuItem();
                    vidDeviceMenuItem.Header = device.DeviceName.Trim();
                    vidDeviceMenuItem.IsChecked = device.isSelected;
                    if (device.isSelected)
                    {
                        SelectedVideoInputDevice = device;
                    }
                    vidDeviceMenuItem.Tag = device;
                    vidDeviceMenuItem.Click += new RoutedEventHandler(VideoInputDeviceSelection_Click);

                    menuItems.Add(vidDeviceMenuItem);
                }
            }

            return menuItems;
        }

        /// <summary>
        /// Audio input items, built like the video list and tagged for
        /// AudioInputDeviceSelection_Click.
        /// </summary>
        private ObservableCollection<MenuItem> GetAudioInputDeviceMenuItemSources()
        {
            SlingshotLog.WriteLine("GetAudioInputDeviceMenuItemSources", SlingshotLog.Level.Debug);

            ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();
            List<RCAudioDevice> inputDevices = SessionController.GetInputDevices();
            if (inputDevices != null)
            {
                foreach (RCAudioDevice device in inputDevices)
                {
                    MenuItem inputDeviceMenuItem = new MenuItem();
                    inputDeviceMenuItem.Header = device.DeviceName.Trim();
                    inputDeviceMenuItem.IsChecked = device.isSelected;
                    if (device.isSelected)
                    {
                        SelectedAudioInputDevice = device;
                    }
                    inputDeviceMenuItem.Tag = device;
                    inputDeviceMenuItem.Click += new RoutedEventHandler(AudioInputDeviceSelection_Click);

                    menuItems.Add(inputDeviceMenuItem);
                }
            }

            return menuItems;
        }

        /// <summary>
        /// Audio output items, built the same way and tagged for AudioOutputDeviceSelection_Click.
        /// </summary>
        private ObservableCollection<MenuItem> GetAudioOutputDeviceMenuItemSources()
        {
            SlingshotLog.WriteLine("GetAudioOutputDeviceMenuItemSources", SlingshotLog.Level.Debug);

            ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();
            List<RCAudioDevice> outputDevices = SessionController.GetOutputDevices();
            if (outputDevices != null)
            {
                foreach (RCAudioDevice device in outputDevices)
                {
                    MenuItem outputDeviceMenuItem = new MenuItem();
                    outputDeviceMenuItem.Header = device.DeviceName.Trim();
                    outputDeviceMenuItem.IsChecked = device.isSelected;
                    if (device.isSelected)
                    {
                        SelectedAudioOutputDevice = device;
                    }
                    outputDeviceMenuItem.Tag = device;
                    outputDeviceMenuItem.Click += new RoutedEventHandler(AudioOutputDeviceSelection_Click);

                    menuItems.Add(outputDeviceMenuItem);
                }
            }

            return menuItems;
        }

        /// <summary>
        /// One item per desktop, tagged with its list position and the desktop for the click and
        /// hover handlers. The tick compares RCDesktop.Index with SharedDesktopIndex.
        /// </summary>
        private ObservableCollection<MenuItem> GetShareDesktopMenuItemSources()
        {
            SlingshotLog.WriteLine("GetShareDesktopMenuItemSources", SlingshotLog.Level.Debug);

            ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();

            List<RCDesktop> desktopsArray = SessionController.GetDesktops();

            if (desktopsArray != null)
            {
                foreach (RCDesktop item in desktopsArray)
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = item.Name;
                    if (SharedDesktopIndex != null)
                    {
                        if (item.Index == SharedDesktopIndex)
                        {
                            menuItem.IsChecked = true;
                        }
                    }
                    //Add extra meta for highlighting

                    KeyValuePair<int, RCDesktop> menuItemInfo = new KeyValuePair<int, RCDesktop>(desktopsArray.IndexOf(item), item);

                    menuItem.Tag = menuItemInfo;
                    menuItem.Click += new RoutedEventHandler(ShareDesktopSelection_Click);
                    menuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(ShareDesktopSelection_MouseEnter);
                    menuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(ShareDesktopSelection_MouseLeave);
                    menuItems.Add(menuItem);
                }
            }

            return menuItems;
        }

        /// <summary>
        /// Applications with windows become a submenu of window entries, and the rest become single
        /// entries. Each clickable item is tagged with its handle and application, and ticked when
        /// its handle equals SharedAppHwnd.
        /// </summary>
        private ObservableCollection<MenuItem> GetShareAppMenuItemSources()
        {
            SlingshotLog.WriteLine("GetShareAppMenuItemSources", SlingshotLog.Level.Debug);

            ObservableCollection<MenuItem> menuItems = new ObservableCollection<MenuItem>();

            List<RCApplication> appsArray = SessionController.GetApplications();

            if (appsArray != null)
            {
                foreach (RCApplication item in appsArray)
                {
                    if (item.Windows.Count > 0)
                    {
                        MenuItem appMenuItem = new MenuItem();
                        appMenuItem.Header = item.AppName;

                        foreach (RCApplication appItem in item.Windows)
                        {
                            MenuItem appItemMenuItem = new MenuItem();
                            appItemMenuItem.Header = appItem.WindowName;
                            if (SharedAppHwnd != null)
                            {
                                if (appItem.Hwnd == SharedAppHwnd)
                                {
                                    appItemMenuItem.IsChecked = true;
                                }
                            }

                            KeyValuePair<int, RCApplication> menuItemInfo = new KeyValuePair<int, RCApplication>(appItem.Hwnd, appItem);
                            appItemMenuItem.Tag = menuItemInfo;
                            appItemMenuItem.Click += new RoutedEventHandler(ShareApplicationSelection_Click);

                            appMenuItem.Items.Add(appItemMenuItem);
                        }

                        menuItems.Add(appMenuItem);
                    }
                    else
                    {
                        MenuItem appMenuItem = new MenuItem();
                        appMenuItem.Header = item.AppName;
                        if (SharedAppHwnd != null)
                        {
                            if (item.Hwnd == SharedAppHwnd)
                            {
                                appMenuItem.IsChecked = true;
                            }
                        }

                        KeyValuePair<int, RCApplication> menuItemInfo = new KeyValuePair<int, RCApplication>(item.Hwnd, item);
                        appMenuItem.Tag = menuItemInfo;
                        appMenuItem.Click += new RoutedEventHandler(ShareApplicationSelection_Click);

                        menuItems.Add(appMenuItem);
                    }
                }
            }

            return menuItems;
        }

        /// <summary>
        /// Returns false without building a menu when there are zero or one desktops, which makes
        /// ShareDesktop_Click share desktop 0 at once. Otherwise it attaches a new chooser menu to
        /// the desktop button, opens it and returns true. For example, three desktops give items
        /// tagged 0, 1 and 2.
        /// </summary>
        private bool RebuildDesktopMenu()
        {
            List<RCDesktop> desktopsArray = SessionController.GetDesktops();

            if (desktopsArray == null || desktopsArray.Count <= 1)
            {
                ScreenSharingCell.ScreenDisclosureEnabled = false;
                return false;
            }

            ScreenSharingCell.ScreenDisclosureEnabled = true;    // Open up a screen window menu

            ContextMenu menu = new ContextMenu();

            ScreenSharingCell.ShareDesktopButton.ContextMenu = menu;

            for (int i = 0; i < desktopsArray.Count(); i++)
            {
                RCDesktop desk = (RCDesktop)desktopsArray[i];
                KeyValuePair<int, RCDesktop> menuItemInfo = new KeyValuePair<int, RCDesktop>(i, desk);
                MenuItem deskItem = new MenuItem();
                deskItem.Header = desk.Name;
                deskItem.Click += new RoutedEventHandler(ShareDesktopSelection_Click);
                deskItem.MouseEnter += new System.Windows.Input.MouseEventHandler(ShareDesktopSelection_MouseEnter);
                deskItem.MouseLeave += new System.Windows.Input.MouseEventHandler(ShareDesktopSelection_MouseLeave);
                deskItem.Tag = menuItemInfo;
                menu.Items.Add(deskItem);
            }
            ScreenSharingCell.ShareDesktopButton.ContextMenu.IsOpen = true;

            return true;
        }

        /// <summary>
        /// Builds and opens the application chooser under the share-application button. Items carry
        /// the plain int handle as Tag, the format SpecificAppButton_Click casts directly.
        /// </summary>
        private void rebuildAppWindows(Session session, DropDownButton button)
        {
            List<RCApplication> appsArray = SessionController.GetApplications();

            ContextMenu menu = new ContextMenu();
            ScreenSharingCell.ShareAppButton.ContextMenu = menu;
            foreach (RCApplication item in appsArray)
            {
                if (item.Windows.Count > 0)
                {
                    MenuItem appMenuItem = new MenuItem();
                    appMenuItem.Header = item.AppName;

                    foreach (RCApplication appItem in item.Windows)
                    {
                        MenuItem appItemMenuItem = new MenuItem();
                        appItemMenuItem.Header = appItem.WindowName;
                        appItemMenuItem.Click += new RoutedEventHandler(SpecificAppButton_Click);
                        appItemMenuItem.Tag = appItem.Hwnd;

                        appMenuItem.Items.Add(appItemMenuItem);
                    }

                    menu.Items.Add(appMenuItem);
                }
                else
                {
                    MenuItem appMenuItem = new MenuItem();
                    appMenuItem.Header = item.AppName;
                    appMenuItem.Click += new RoutedEventHandler(SpecificAppButton_Click);
                    appMenuItem.Tag = item.Hwnd;

                    menu.Items.Add(appMenuItem);
                }
            }
            ScreenSharingCell.ShareAppButton.ContextMenu.IsOpen = true;
        }

        #endregion Control Menu Methods?

        /// <summary>
        /// While the panel is showing, the share-device button is disabled, so a second device
        /// share cannot be started from it.
        /// </summary>
        private void ShowDeviceSharing(bool show)
        {
            ScreenSharingCell.ShareDeviceButton.IsEnabled = !show;
            ShowConnectingDevice(show);

        }
        /// <summary>
        /// Expands the sharing cell with a running spinner, or collapses it and hides both the
        /// connect and disconnect grids. The panel is then pinned by setting MinHeight, MaxHeight
        /// and Height to header height plus cell height. For example, a 30 header and a 120 cell
        /// give 150 for all three.
        /// </summary>
        public void ShowConnectingDevice(bool show)
        {

            if (show)
            {

                ScreenSharingCell.Height = ScreenSharingCell.ScreenSharingContainer.MaxHeight;
                ScreenSharingCell.ConnectDeviceGrid.Visibility = Visibility.Visible;
                ScreenSharingCell.ConnectDeviceLoadingIndicator.StartAnimating();

            }
            else
            {
                ScreenSharingCell.ConnectDeviceLoadingIndicator.StopAnimating();
                ScreenSharingCell.Height = ScreenSharingCell.ScreenSharingContainer.MinHeight;
                ScreenSharingCell.ConnectDeviceGrid.Visibility = Visibility.Hidden;
                ScreenSharingCell.DisconnectGrid.Visibility = Visibility.Hidden;
            }

            this.TableView.ScreenPanel.MinHeight = this.TableView.ScreenHeader.ActualHeight + ScreenSharingCell.Height;
            this.TableView.ScreenPanel.MaxHeight = this.TableView.ScreenHeader.ActualHeight + ScreenSharingCell.Height;
            this.TableView.ScreenPanel.Height = this.TableView.ScreenHeader.ActualHeight + ScreenSharingCell.Height;

        }

        /// <summary>
        /// Shows or hides the dial-in grid and pins the audio panel the same way, using the audio
        /// cell's MaxHeight or MinHeight.
        /// </summary>
        private void ShowDialInInfo(bool show)
        {
            if (show)
            {
                AudioCell.DialInGrid.Visibility = Visibility.Visible;
                AudioCell.Height = AudioCell.MaxHeight;
            }
            else
            {
                AudioCell.DialInGrid.Visibility = Visibility.Hidden;
                AudioCell.Height = AudioCell.MinHeight;
            }

            this.TableView.AudioPanel.MinHeight = this.TableView.AudioHeader.ActualHeight + this.TableView.AudioCell.Height;
            this.TableView.AudioPanel.MaxHeight = this.TableView.AudioHeader.ActualHeight + this.TableView.AudioCell.Height;
            this.TableView.AudioPanel.Height = this.TableView.AudioHeader.ActualHeight + this.TableView.AudioCell.Height;
        }

        #region Side Drawer

        /// <summary>
        /// The drawer works by animating Width, so a maximized window is first returned to Normal.
        /// It is placed at the top-left of the working area of the screen containing its Top and
        /// Left, keeping its height. The chat button's tick then decides between opening the drawer
        /// with chat and closing it.
        /// </summary>
        private void SetSideDrawerContent(SideDrawerContent sideDrawerContent)
        {

            if (WindowState == WindowState.Maximized)
            {
                int screenX = 0, screenY = 0;
                double height = this.ActualHeight;
                foreach (Forms.Screen screen in WinFormsScreens)
                {
                    if (this.Left >= screen.WorkingArea.Left
                        && this.Left <= screen.WorkingArea.Right
                        && this.Top >= screen.WorkingArea.Top
                        && this.Top <= screen.WorkingArea.Bottom)
                    {
                        // screenX takes the working area's Top and screenY its Left, and they are
                        // assigned to Top and Left in that pairing. The window lands at the
                        // working area's top-left corner, or at 0,0 when no screen matches.
                        screenX = screen.WorkingArea.Top;
                        screenY = screen.WorkingArea.Left;
                        break;
                    }
                }

                this.Top = screenX;
                this.Left = screenY;
                this.Height = height;
                WindowState = WindowState.Normal;
            }

            if (ChatButton.IsChecked == true)
            {
                SideDrawerVisibleContent = SideDrawerContent.ChatPane;

                ChatButtonIconDefault.Visibility = System.Windows.Visibility.Hidden;
                ChatButtonIconWhite.Visibility = System.Windows.Visibility.Visible;
                ChatButtonIconBlue.Visibility = System.Windows.Visibility.Hidden;

                OpenSideDrawer();

                // Scrolls to the newest message, then sets the page as drawer content only if it
                // is not already there.
                ChatPage.ScrollToBottom();

                if (SideDrawer.Content != ChatPage)
                {
                    SideDrawer.Content = ChatPage;
                }
            }
            else
            {
                ChatButtonIconDefault.Visibility = System.Windows.Visibility.Visible;
                ChatButtonIconWhite.Visibility = System.Windows.Visibility.Hidden;

                CloseSideDrawer();
            }

            ChatButton.IsEnabled = true;
        }

        /// <summary>
        /// Sets the animation to widen from the closed width to 712. MaxWidth is raised first,
        /// because SizeChanged pinned it to the closed width. A window in the right third of its
        /// screen is moved left so the full width fits, and MinWidth is raised last. For example,
        /// on a screen from 0 to 1920, coveredByMe is 1280, and a Left of 1400 moves to 1208.
        /// </summary>
        private void OpenSideDrawer()
        {
            SideDrawerSlideAnimation.From = SIDEDRAWERMINWIDTH;
            SideDrawerSlideAnimation.To = SIDEDRAWERMAXWIDTH;
            this.MaxWidth = SIDEDRAWERMAXWIDTH;
            SideDrawerStoryboard.Begin(this);

            foreach (Forms.Screen screen in WinFormsScreens)
            {
                if (this.Left >= screen.WorkingArea.Left
                    && this.Left <= screen.WorkingArea.Right
                    && this.Top >= screen.WorkingArea.Top
                    && this.Top <= screen.WorkingArea.Bottom)
                {
                    // Screens narrower than the open width are left alone, and the window is not
                    // moved.
                    if (screen.WorkingArea.Right - SIDEDRAWERMAXWIDTH < screen.WorkingArea.Left) break;

                    var coveredByMe = screen.WorkingArea.Right - (screen.WorkingArea.Right - screen.WorkingArea.Left) / 3;
                    if (this.Left >= coveredByMe)
                    {

                        SlingshotLog.WriteLine("Moving session window to allow for sidepanel opening", SlingshotLog.Level.Information);
                        this.Left = screen.WorkingArea.Right - SIDEDRAWERMAXWIDTH;
                    }

                    break;
                }
            }

            if (SideDrawerVisibleContent == SideDrawerContent.ChatPane)
            {
                ChatButton.IsChecked = true;
            }

            this.MinWidth = SIDEDRAWERMAXWIDTH;
        }

        /// <summary>
        /// MinWidth is lowered before the animation starts, so Width can shrink back to the closed
        /// value.
        /// </summary>
        private void CloseSideDrawer()
        {
            this.MinWidth = SIDEDRAWERMINWIDTH;

            SideDrawerSlideAnimation.From = SIDEDRAWERMAXWIDTH;
            SideDrawerSlideAnimation.To = SIDEDRAWERMINWIDTH;
            SideDrawerVisibleContent = null;
            SideDrawerStoryboard.Begin(this);

            ChatButton.IsChecked = false;
        }

        #endregion Side Drawer

        #region Alert

        /// <summary>
        /// Lights the blue chat icon when the chat page raises an alert while the chat button is
        /// unticked or the drawer is not showing chat. Alerts from other pages do nothing.
        /// </summary>
        public void SetAlertFromPage(Page page)
        {
            if (page == null)
            {
                return;
            }


            if (page == this.ChatPage)
            {
                if (ChatButton.IsChecked != true || SideDrawerVisibleContent != SideDrawerContent.ChatPane)
                {

                    ChatButtonIconBlue.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The window argument is not read. The notes icon lights whenever the notes window is not
        /// the active window.
        /// </summary>
        public void SetAlertFromWindows(Window window)
        {
            if (!NotesPage.IsActive)
            {
                NotesButtonIconBlue.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion Alert

        #region User Join & Leave Sounds

        /// <summary>
        /// Looks for each wave file under Resources beside the executable, then directly in the
        /// executable's folder. If either is still missing, its preference is turned off and saved,
        /// and no SoundLocation is set. If setting SoundLocation throws, both preferences are
        /// turned off.
        /// </summary>
        private void InitializeUserSounds()
        {
            UserJoinsSound = new SoundPlayer();
            UserLeavesSound = new SoundPlayer();

            string path = AppDomain.CurrentDomain.BaseDirectory;

            string joinsPath = System.IO.Path.Combine(path, @"Resources\user-join-session.wav");
            string leavesPath = System.IO.Path.Combine(path, @"Resources\user-leave-session.wav");

            if (File.Exists(joinsPath) == false)
            {
                joinsPath = System.IO.Path.Combine(path, @"user-join-session.wav");
            }
            if (File.Exists(leavesPath) == false)
            {
                leavesPath = System.IO.Path.Combine(path, @"user-leave-session.wav");
            }

            //If a sound can't be found, turn its pref off
            if (File.Exists(joinsPath) == false || File.Exists(leavesPath) == false)
            {
                if (File.Exists(joinsPath) == false)
                {
                    SlingshotPreferences.SessionPlayUserJoinsSound = false;
                }
                if (File.Exists(leavesPath) == false)
                {
                    SlingshotPreferences.SessionPlayUserLeavesSound = false;
                }

                SlingshotPreferences.SavePreferences();

                SlingshotLog.WriteLine("Unable to find one or both user sounds.  Disabling.", SlingshotLog.Level.Error);
                SlingshotLog.WriteLine("User joins sound path: " + joinsPath, SlingshotLog.Level.Error);
                SlingshotLog.WriteLine("User leaves sound path: " + leavesPath, SlingshotLog.Level.Error);

                return;
            }

            try
            {
                UserJoinsSound.SoundLocation = joinsPath;
                UserLeavesSound.SoundLocation = leavesPath;
            }
            catch
            {
                SlingshotLog.WriteLine("Unable to set user sounds.  Disabling.", SlingshotLog.Level.Error);
                SlingshotLog.WriteLine("User joins sound path: " + joinsPath, SlingshotLog.Level.Error);
                SlingshotLog.WriteLine("User leaves sound path: " + leavesPath, SlingshotLog.Level.Error);
                SlingshotPreferences.SessionPlayUserJoinsSound = false;
                SlingshotPreferences.SessionPlayUserLeavesSound = false;
                SlingshotPreferences.SavePreferences();
            }


        }

        /// <summary>
        /// A playback failure turns the join-sound preference off and saves it, so later joins no
        /// longer try to play.
        /// </summary>
        private void PlayUserJoinsSound()
        {
            SlingshotLog.WriteLine("PlayUserJoinsSound", SlingshotLog.Level.Verbose);
            try
            {
                UserJoinsSound.Play();
            }
            catch (Exception ex)
            {

                SlingshotLog.WriteLine("User joined sound not played. Exception: " + ex.Message, SlingshotLog.Level.Error);
                SlingshotPreferences.SessionPlayUserJoinsSound = false;
                SlingshotPreferences.SavePreferences();

            }
        }

        /// <summary>
        /// A playback failure turns the leave-sound preference off and saves it.
        /// </summary>
        private void PlayUserLeavesSound()
        {
            SlingshotLog.WriteLine("PlayUserLeavesSound", SlingshotLog.Level.Verbose);
            try
            {
                UserLeavesSound.Play();
            }
            catch (Exception ex)
            {

                SlingshotLog.WriteLine("User leaves sound not played. Exception: " + ex.Message, SlingshotLog.Level.Error);
                SlingshotPreferences.SessionPlayUserLeavesSound = false;
                SlingshotPreferences.SavePreferences();

            }
        }

        #endregion User Join & Leave Sounds

        #region Session Listener


        /// <summary>
        /// Adds the user to the table. The join sound plays only for other devices, only when the
        /// preference is on, and only after the window has loaded.
        /// </summary>
        public void DidReceiveUserConnect(RCUser user)
        {
            List<RCUser> connectedUser = new List<RCUser>();
            connectedUser.Add(user);
            this.TableView.InsertUsers(connectedUser, this);

            if (user.devicePK != User.devicePK
                    && SlingshotPreferences.SessionPlayUserJoinsSound
                    && this.IsLoaded)
            {
                PlayUserJoinsSound();
            }
        }

        /// <summary>
        /// Removes the user from the table, with the same three conditions for the leave sound.
        /// </summary>
        public void DidReceiveUserDisconnect(RCUser user)
        {
            List<RCUser> connectedUser = new List<RCUser>();
            connectedUser.Add(user);
            this.TableView.RemoveUsers(connectedUser);

            if (user.devicePK != User.devicePK
                    && SlingshotPreferences.SessionPlayUserLeavesSound
                    && this.IsLoaded)
            {
                PlayUserLeavesSound();
            }
        }

        public void DidReceiveUserMirroringStateConnect(RCUser user)
        {

        }

        /// <summary>
        /// Mirroring-state and app-audio disconnects both collapse the sharing panel and re-enable
        /// the device button.
        /// </summary>
        public void DidReceiveUserMirroringStateDisconnect(RCUser user)
        {
            ShowDeviceSharing(false);
        }

        public void DidReceiveAppUserAudioDisconnect(RCUser user)
        {
            ShowDeviceSharing(false);
        }

        /// <summary>
        /// Only an audio connect from this client's own device prompts the open connect window to
        /// show its reminder.
        /// </summary>
        public void DidReceiveAppUserAudioConnect(RCUser user)
        {
            if (user == null || User == null) return;

            if (this.ConnectYourDeviceWindow != null && user.devicePK == User.devicePK)
            {
                this.ConnectYourDeviceWindow.ShowDontForget();
            }
        }

        /// <summary>
        /// Acts only for the local device. If the user cancelled earlier, this connect becomes a
        /// disconnect. Otherwise the connect window closes and the cell swaps the spinner for the
        /// disconnect grid, staying at its expanded height.
        /// </summary>
        public void DidReceiveAppUserMirroringConnect(RCUser user)
        {


            if (user.devicePK != User.devicePK) return;
            if (!String.IsNullOrEmpty(SessionController.SharingWasCancelledUserDevicePk))
            {
                DisconnectDevice_Click(null, null);
                return;
            }

            if (this.ConnectYourDeviceWindow != null) this.ConnectYourDeviceWindow.Close();

            ScreenSharingCell.Height = ScreenSharingCell.ScreenSharingContainer.MaxHeight;
            ScreenSharingCell.ConnectDeviceGrid.Visibility = Visibility.Hidden;
            ScreenSharingCell.ConnectDeviceLoadingIndicator.StopAnimating();
            ScreenSharingCell.DisconnectGrid.Visibility = Visibility.Visible;

            this.TableView.ScreenPanel.MinHeight = this.TableView.ScreenHeader.ActualHeight + ScreenSharingCell.Height;
            this.TableView.ScreenPanel.MaxHeight = this.TableView.ScreenHeader.ActualHeight + ScreenSharingCell.Height;
            this.TableView.ScreenPanel.Height = this.TableView.ScreenHeader.ActualHeight + ScreenSharingCell.Height;


        }

        /// <summary>
        /// Passes a new device name to the primary video window only while that user is video
        /// sharing and the name is not empty.
        /// </summary>
        public void DidReceiveAppUserMirroringDeviceNameChange(RCUser user)
        {
            if (user.isVideoSharing && !String.IsNullOrEmpty(user.sharingDeviceName))
            {
                this.PrimaryVideoWindow.SharingDeviceNameChanged(user.sharingDeviceName);
            }
        }

        public void DidReceiveAppUserMirroringDisconnect(RCUser user)
        {
            // Mirroring disconnect collapses the panel like the other stop notifications.
            ShowDeviceSharing(false);
        }

        public void DidReceivePaneToggle(string mode)
        {

        }

        public void DidReceiveSessionConnect(Session session)
        {
            SlingshotLog.WriteLine("Connected to session", SlingshotLog.Level.Information);
        }

        /// <summary>
        /// Shows a message, then closes without the leave prompt. Closing still runs the full
        /// teardown.
        /// </summary>
        public void DidReceiveSessionDisconnect(Session session)
        {

            MessageWindow messageWindow = new MessageWindow("Slingshot has disconnected from the session.");
            messageWindow.Owner = this;
            messageWindow.ShowDialog();

            OverrideLeaveSessionPrompt = true;

            SlingshotAppWindow.RemoveFromOpenWindows(this.NotesPage);
            Close();
        }

        public void DidReceiveVideoStateChange(uint oldVideoState, uint newVideoState)
        {
            if (newVideoState == kRCStreamingVideoStateOn
                && oldVideoState == kRCStreamingVideoStateOff)
            {
                return;
            }

            if (newVideoState == kRCStreamingVideoStateOn
                && oldVideoState == kRCStreamingVideoStateHeld)
            {
                return;
            }
        }

        #endregion Session Listener

        #region File Listener

        /// <summary>
        /// Inserts the new file as a single row, wired to the same open handler as the initial
        /// list.
        /// </summary>
        public void DidReceiveFileInfo(Session session, RCSessionFile file)
        {
            List<RCSessionFile> addedFile = new List<RCSessionFile>();
            addedFile.Add(file);
            this.TableView.InsertFiles(addedFile, new OpenFileEventHandler(OpenFileButton_Click), this);
        }

        /// <summary>
        /// Removes the deleted file's row.
        /// </summary>
        public void DidReceiveFileDeletionNotice(Session session, RCSessionFile file)
        {
            List<RCSessionFile> removedFile = new List<RCSessionFile>();
            removedFile.Add(file);
            this.TableView.RemoveFiles(removedFile);
        }

        public void DidReceiveFileProgress(Session session, uint fileId, uint progress)
        {

        }

        public void DidReceiveFileDownloadComplete(Session session, uint fileID, string filePath)
        {

        }

        public void DidReceiveFileDownloadFailed(Session session, uint fileID)
        {

        }

        public void DidReceiveFileUploadComplete(Session session, uint fileID)
        {

        }

        public void DidReceiveFileUploadFailed(Session session, uint fileID)
        {

        }

        #endregion File Listener

        #region Command Listener

        /// <summary>
        /// On logout success the main window's user and cookies are cleared and the window closes;
        /// LogOutMenuItem_Click has already set the prompt override. On end-session success a
        /// message is shown, the override is set here and the window closes.
        /// </summary>
        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            if (command is LogoutCommand)
            {
                MainWindow.User = null;
                //Clear all the cookies
                CookieHolder.EnsureLoggedOut();

                this.Close();
            }
            if (command is EndSessionCommand)
            {

                MessageWindow messageWindow = new MessageWindow("The Slingshot session has ended.");
                messageWindow.Owner = this;
                messageWindow.ShowDialog();

                OverrideLeaveSessionPrompt = true;

                SlingshotAppWindow.RemoveFromOpenWindows(this.NotesPage);

                this.Close();
            }
        }

        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data)
        {
            // Failures are only logged.
            SlingshotLog.WriteLine("Network Request Failed: " + errorMessage, SlingshotLog.Level.Error);
        }

        public void CommandDidTimeout(ICommand command)
        {

        }

        #endregion Command Listener

        #region Device Listener

        public void DidReceiveDeviceConnect(Session session, string deviceName, string password)
        {

        }

        /// <summary>
        /// A device disconnect collapses the panel and re-enables the device button.
        /// </summary>
        public void DidReceiveDeviceDisconnect(Session session, string deviceName)
        {
            ShowDeviceSharing(false);
        }

        /// <summary>
        /// Only the name Desktop switches the cell to desktop mode. Other names leave it unchanged.
        /// </summary>
        public void DidReceiveAppSharingNameChange(Session session, string deviceName)
        {
            if (deviceName.Equals("Desktop"))
            {
                ScreenSharingCell.SetupSharingDesktop();
            }
        }

        /// <summary>
        /// The pairing window is created only for iOS sharing and only when none is visible. It
        /// carries the password and session ID. Passwords that arrive while it is visible are
        /// ignored.
        /// </summary>
        public void DidReceiveSharingPassword(Session session, string password)
        {
            if (SessionController.CurrentSharingType() == Sharing.kSharingiOS)
            {
                if (this.ConnectYourDeviceWindow == null || !this.ConnectYourDeviceWindow.IsVisible)
                {
                    this.ConnectYourDeviceWindow = new ConnectYourDeviceWindow();
                    this.ConnectYourDeviceWindow.Password = password;
                    this.ConnectYourDeviceWindow.SessionId = Session.sessionID;
                    this.ConnectYourDeviceWindow.Owner = this;
                    this.ConnectYourDeviceWindow.Show();

                    SlingshotAppWindow.AddToOpenWindows(this.ConnectYourDeviceWindow);
                }
            }
        }

        #endregion Device Listener

        #region ISessionInfoListener Members

        /// <summary>
        /// Passes the imprecise seconds difference to the chat page when it exists.
        /// </summary>
        public void DidReceiveTimeDiff(long preciseSeconds, long preciseMicroSeconds, double impreciseSeconds)
        {
            if (ChatPage != null)
            {
                ChatPage.SetTimeDiff(impreciseSeconds);
            }
        }

        #endregion

        #region ISessionListener Members

        /// <summary>
        /// Collapses the spinner and tells the user the share request was denied.
        /// </summary>
        public void DidReceiveFailedPermissionToShareResponse(Session session)
        {
            ShowConnectingDevice(false);

            MessageWindow messageWindow = new MessageWindow("Your request to share your screen has been denied.");
            messageWindow.Owner = this;
            messageWindow.ShowDialog();
        }

        /// <summary>
        /// When the share is granted, an open connect window closes and the spinner is removed.
        /// </summary>
        public void DidRespondTrueForRequestToSharePermission(Session session)
        {
            if (this.ConnectYourDeviceWindow != null)
            {
                this.ConnectYourDeviceWindow.Close();
                ShowConnectingDevice(false);
            }
        }

        /// <summary>
        /// Resets the video button, icons and flag to off without calling the controller.
        /// </summary>
        public void DidStopVideoSharing(Session session)
        {
            VideoButton.IsChecked = false;
            IsVideoChatEnabled = false;
            VideoButtonOff.Visibility = System.Windows.Visibility.Visible;
            VideoButtonOn.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Queued on the application dispatcher at Send priority. It shows the error, resets the
        /// same video controls and sets the local lobby cell's stream to none.
        /// </summary>
        public void DidReceiveMaxVideoStreamsError(Session session, string errorMessage)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(() =>
            {
                MessageWindow window = new MessageWindow("Unable to share video: " + errorMessage);
                window.Owner = this;
                window.ShowDialog();

                VideoButton.IsChecked = false;
                IsVideoChatEnabled = false;
                VideoButtonOff.Visibility = System.Windows.Visibility.Visible;
                VideoButtonOn.Visibility = System.Windows.Visibility.Hidden;

                if (LocalUserLobbyCell != null)
                {
                    LocalUserLobbyCell.User.videoStreamID = (int)StreamID.None;
                    LocalUserLobbyCell.UpdateUserSharingStatus();
                }
            }));
        }

        #endregion

        #region IConnectDeviceListener Members

        /// <summary>
        /// Called when the connect window closes. It collapses the panel and re-enables the device
        /// button.
        /// </summary>
        public void ConnectDeviceWindowClosed()
        {
            ShowDeviceSharing(false);
        }

        #endregion

        #region Share Desktop

        /// <summary>
        /// Records desktop sharing and switches the cell to desktop mode. The spinner is shown only
        /// when starting from no share or from an iOS share, which is stopped first. The index is
        /// the list position from the menus and is kept so the menus can tick it.
        /// </summary>
        private void StartSharingDesktop(int index)
        {
            SharingType = Sharing.kSharingDesktop;
            ScreenSharingCell.SetupSharingDesktop();
            if (SessionController.CurrentSharingType() == Sharing.kSharingNone || (SessionController.CurrentSharingType() == Sharing.kSharingiOS))
            {
                if (SessionController.CurrentSharingType() == Sharing.kSharingiOS) SessionController.StopSharing();
                ShowConnectingDevice(true);
            }
            SessionController.ShareDesktop(index);
            SharedDesktopIndex = index;
        }

        #endregion

        /// <summary>
        /// Asks the controller to destroy this session. Closing calls it after the video window is
        /// torn down.
        /// </summary>
        private void SessionInfoTeardown()
        {
            SessionController.Destroy(Session);
        }

        #region WndProc

        // Listen for window messages, specifically display changes.
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 126 = WM_DISPLAYCHANGE
            if (msg == 126) // display settings have changed.
            {
                // The controller re-reads the desktops, and the disclosure arrow follows the new
                // count, enabled at two or more. handled is left false and zero is returned, so
                // WPF keeps processing the message normally.
                SlingshotLog.WriteLine("WM_DISPLAYCHANGE!", SlingshotLog.Level.Debug);

                SessionController.UpdateDesktops();

                List<RCDesktop> desktopsArray = SessionController.GetDesktops();

                if (desktopsArray == null || desktopsArray.Count <= 1)
                {
                    ScreenSharingCell.ScreenDisclosureEnabled = false;
                }
                else
                {
                    ScreenSharingCell.ScreenDisclosureEnabled = true;
                }


            }

            return IntPtr.Zero;
        }

        #endregion WndProc

        #endregion Methods
    }
}
