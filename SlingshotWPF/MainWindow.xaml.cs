/*
 * Runs the lobby window, where one frame switches between a cached join page, a create page built
 * on first use, and sign-up and forgot-password pages built fresh on each visit. Login state lives
 * in CookieHolder, and RefreshUserUI and RefreshSlingshotMenu re-read it to set the status text
 * and the menu items, and to decide whether the join page's session list is fetched again. Opening
 * a session disables this window, registers the session with SessionController and shows a
 * SessionWindow owned by this one. When that window closes, the lobby is re-enabled, refreshed and
 * brought to the front. Menu handlers log the click and hand off to public methods, and the Closed
 * handler quits the application.
 */
using System;
using System.Diagnostics;
using System.Windows;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Bean;
using SlingshotWPF.Code.Controller;

namespace SlingshotWPF
{
    /// <summary>
    /// The lobby: shows the join, create, sign-up and forgot-password pages, and opens the session window.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opened through OpenUrl, so a launch failure shows a message dialog instead of throwing.
        /// </summary>
        private const string HelpUrl = "http://www.productsite.example/help";

        /// <summary>
        /// Kept for the window's lifetime so its fields and session list survive navigation;
        /// created on first use through JoinPage.
        /// </summary>
        private JoinSessionPage joinSessionPage;
        /// <summary>
        /// Built on the first Create tab click and reused after that.
        /// </summary>
        private CreateSessionPage createSessionPage;

        /// <summary>
        /// Passed to each SessionWindow and to SessionController; log out sets it to null.
        /// </summary>
        public RCUser User { get; set; }
        public string CurrentSessionPassword { get; set; }
        /// <summary>
        /// CheckForUpdates opens UpdateUrl only when this is true and the URL is non-empty.
        /// </summary>
        public bool UpdateAvailable { get; set; }
        public bool UpdateRequired { get; set; }
        public bool UserAcceptedUpdate { get; set; }
        public string UpdateUrl { get; set; }

        public OperatingSystem OsVersion
        {
            get { return Environment.OSVersion; }
        }

        public MainWindow()
        {
            // Registered before anything else so that code casting Application.Current.MainWindow
            // to MainWindow, as RCTableViewCell does, reaches this window even while it is being
            // built.
            Application.Current.MainWindow = this;
            InitializeComponent();
            // RefreshUserUI calls SetupJoinPage, so the join page is created and asked for
            // sessions before ShowStartPage navigates to it.
            RefreshUserUI();
            RefreshSlingshotMenu();
            ShowStartPage();
        }

        private JoinSessionPage JoinPage
        {
            get { return joinSessionPage ?? (joinSessionPage = new JoinSessionPage()); }
        }

        public void StartAnimating()
        {
            // Hidden rather than Collapsed keeps the indicator's layout space, so nothing shifts
            // when it appears.
            BusyIndicator.Visibility = Visibility.Visible;
        }

        public void StopAnimating()
        {
            BusyIndicator.Visibility = Visibility.Hidden;
        }

        public void ShowStartPage()
        {
            frame.Navigate(JoinPage);
        }

        /// <summary>
        /// Has the join page fetch a logged-in user's recent and upcoming sessions, anew with refreshSessions.
        /// </summary>
        public void SetupJoinPage(bool refreshSessions)
        {
            // Dropping the cached list makes the join page fetch it again; RefreshUserUI asks for
            // this whenever nobody is logged in.
            if (refreshSessions)
            {
                SessionInfo.RecentAndUpcomingSessions = null;
            }
            JoinPage.CheckRecentAndUpcomingSessions();
        }

        public void EnableJoinSessionPage()
        {
            // Re-enables the join page's fields after a join attempt and then navigates back to
            // it.
            JoinPage.StopAnimationAndEnableFields();
            ShowStartPage();
        }

        /// <summary>
        /// Opens the session window and connects to the session; the lobby is disabled until the window closes.
        /// </summary>
        public void ShowSessionWindow(Session session)
        {
            CurrentSessionPassword = session.Password;
            SessionWindow sessionWindow = new SessionWindow(session, User);
            // The owner keeps the session window above the lobby; the Closed handler undoes the
            // disabling below.
            sessionWindow.Owner = this;
            sessionWindow.Closed += SessionWindow_Closed;
            // Blocks all lobby input while the session runs; only SessionWindow_Closed turns it
            // back on.
            IsEnabled = false;
            SessionController.Create(session, User);
            sessionWindow.Show();
        }

        private void SessionWindow_Closed(object sender, EventArgs e)
        {
            // Re-enable first, then re-read login state, which may have changed during the
            // session, then restore the join page and bring the lobby forward.
            IsEnabled = true;
            RefreshUserUI();
            RefreshSlingshotMenu();
            EnableJoinSessionPage();
            Activate();
        }

        public void RefreshUserUI()
        {
            UserText.Text = CookieHolder.IsLoggedIn() ? "Logged in as " + CookieHolder.Email : "Not logged in";
            // Logged out passes true and clears the cached sessions; logged in keeps them.
            SetupJoinPage(!CookieHolder.IsLoggedIn());
        }

        public void RefreshSlingshotMenu()
        {
            bool loggedIn = CookieHolder.IsLoggedIn();
            SignUpMenuItem.Visibility = loggedIn ? Visibility.Collapsed : Visibility.Visible;
            ForgotPasswordMenuItem.Visibility = loggedIn ? Visibility.Collapsed : Visibility.Visible;
            LogOutMenuItem.Visibility = loggedIn ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the download of the update that the server announced, or tells the user that there is none.
        /// </summary>
        public void CheckForUpdates()
        {
            // Either condition failing, such as a null UpdateUrl, leads to the message dialog and
            // nothing is opened.
            if (!UpdateAvailable || String.IsNullOrEmpty(UpdateUrl))
            {
                new MessageWindow("No update of Slingshot is available.") { Owner = this }.ShowDialog();
                return;
            }
            OpenUrl(UpdateUrl);
        }

        /// <summary>
        /// Applies a Slingshot link such as "joinSession?sharingcode=ABC123": the session is joined.
        /// </summary>
        public void ParseAndApplyCommandlineArguments(string[] arguments)
        {
            // An argument counts only if the part before '?' ends with joinSession, in any case,
            // after trailing slashes are trimmed. For example, "joinSession/?sharingcode=ABC123"
            // trims to "joinSession", and its query gives "ABC123". Every matching argument starts
            // its own join attempt.
            foreach (string argument in arguments)
            {
                int query = argument.IndexOf('?');
                if (query < 0 || !argument.Substring(0, query).TrimEnd('/').EndsWith("joinSession", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // A missing key gives null, which the next check skips.
                string sharingCode = System.Web.HttpUtility.ParseQueryString(argument.Substring(query + 1))["sharingcode"];
                if (!String.IsNullOrEmpty(sharingCode))
                {
                    ShowStartPage();
                    JoinPage.JoinInfoProvidedByURI = true;
                    // The flag is true only while the code is written into the box, so anything
                    // reading it sees that text change as set by code.
                    JoinPage.OverrideSessionIdTextChanged = true;
                    JoinPage.SessionIDTextBox.Text = sharingCode;
                    JoinPage.OverrideSessionIdTextChanged = false;
                    JoinPage.AttemptToJoinSession();
                }
            }
        }

        public void OpenPreferencesWindow(SessionWindow owner)
        {
            // A null owner makes the lobby the dialog's parent; ShowDialog blocks until the window
            // closes.
            new PreferencesWindow { Owner = (Window)owner ?? this }.ShowDialog();
        }

        public void OpenAboutSlingshotWindow(SessionWindow owner)
        {
            new AboutWindow { Owner = (Window)owner ?? this }.ShowDialog();
        }

        public void OpenHelp()
        {
            OpenUrl(HelpUrl);
        }

        public void OpenLogs()
        {
            // The log directory goes through the same shell launch as a URL, so a failure is
            // reported the same way.
            OpenUrl(SlingshotLog.GetLogFileDirectory());
        }

        public void Quit()
        {
            // The command queue is destroyed before the application shuts down.
            CommandQueueController.destroy();
            Application.Current.Shutdown();
        }

        private void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                // Any launch exception is shown with its message instead of propagating.
                new MessageWindow("Unable to open " + url + ".  Please try again.") { Owner = this, ExceptionText = ex.Message }.ShowDialog();
            }
        }

        private void JoinTab_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("JoinTab_Click", SlingshotLog.Level.Information);

            ShowStartPage();
        }

        private void CreateTab_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CreateTab_Click", SlingshotLog.Level.Information);

            frame.Navigate(createSessionPage ?? (createSessionPage = new CreateSessionPage()));
        }

        private void SignUpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("SignUpMenuItem_Click", SlingshotLog.Level.Information);

            frame.Navigate(new SignupPage());
        }

        private void ForgotPasswordMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ForgotPasswordMenuItem_Click", SlingshotLog.Level.Information);

            frame.Navigate(new ForgotPasswordPage());
        }

        private void LogOutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("LogOutMenuItem_Click", SlingshotLog.Level.Information);

            // Clearing the user and the cookie before refreshing makes both refreshes see the
            // logged-out state, which also clears the cached sessions.
            User = null;
            CookieHolder.EnsureLoggedOut();
            RefreshUserUI();
            RefreshSlingshotMenu();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("AboutMenuItem_Click", SlingshotLog.Level.Information);

            OpenAboutSlingshotWindow(null);
        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CheckForUpdatesMenuItem_Click", SlingshotLog.Level.Information);

            CheckForUpdates();
        }

        private void PreferencesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("PreferencesMenuItem_Click", SlingshotLog.Level.Information);

            OpenPreferencesWindow(null);
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("HelpMenuItem_Click", SlingshotLog.Level.Information);

            OpenHelp();
        }

        private void OpenLogsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("OpenLogsMenuItem_Click", SlingshotLog.Level.Information);

            OpenLogs();
        }

        private void QuitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("QuitMenuItem_Click", SlingshotLog.Level.Information);

            Quit();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Quit();
        }
    }
}
