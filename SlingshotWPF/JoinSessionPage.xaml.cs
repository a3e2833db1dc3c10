/*
 * Drives the join-session form: it checks the typed session ID, name, email and optional session
 * password, queues commands on CommandQueueController with this page as their callback, and reacts
 * to the results in the three callback methods. A logged-in user's join first queues a
 * LoginCommand, and ReasonToLoginValue records why, so the LoginCommand success branch knows
 * whether to go on with JoinSession or to request the recent and upcoming sessions. Typing a
 * six-character ID queues a CheckSessionPasswordCommand whose boolean result shows or hides the
 * password row. A failed join is sorted by message text and error type into update prompts,
 * password or session ID errors, an active-session offer or an early-start question, with a
 * generic dialog as the fallback. The history button builds a context menu from
 * SessionInfo.RecentAndUpcomingSessions, shows "Loading..." while that list is null, and a timer
 * closes the placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Bean;
using SlingshotWPF.Code.Controller;
using ICommand = SlingshotWPF.Code.ICommand;

namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for JoinSessionPage.xaml
    /// </summary>
    public partial class JoinSessionPage : UserControl, ICommandCallback
    {
        /// <summary>
        /// Only an ID of exactly this length makes CheckSessionIDText ask the server whether the
        /// session needs a password; for example "ABC123" triggers the check, while "ABC12" or
        /// "ABC1234" hides the password row instead.
        /// </summary>
        private const int SESSIONIDLENGTH = 6;
        /// <summary>
        /// While true, CheckSessionIDText returns at once, so text changes neither query the server
        /// nor touch the password row.
        /// </summary>
        public bool OverrideSessionIdTextChanged;
        /// <summary>
        /// Read by the password-error branch of CommandDidFailWithError: when true, that branch
        /// does not return early. It is cleared after a successful join and after each full pass of
        /// CheckSessionIDText.
        /// </summary>
        public bool JoinInfoProvidedByURI;
        /// <summary>
        /// Shared between Login's callers and the LoginCommand success branch. It must be set
        /// before Login() is called, and it is reset to None once the login result has been
        /// handled. Because it is a single field, a second caller that sets it before the first
        /// login returns replaces the first reason.
        /// </summary>
        private ReasonToLogin ReasonToLoginValue = ReasonToLogin.None;
        private string CurrentSessionId;
        /// <summary>
        /// Kept so that a successful join can hand the password that was used on to MainWindow; it
        /// stays null when the password row was hidden.
        /// </summary>
        private string CurrentPassword;
        private MainWindow MainWindow;

        /// <summary>
        /// Created in JoinSessionPage_Loaded; it closes the "Loading..." history menu after a fixed
        /// delay.
        /// </summary>
        private DispatcherTimer CloseSessionsMenuTimer;
        public JoinSessionPage()
        {
            InitializeComponent();
            SessionIDTextBox.TextBox.TextChanged += SessionIDTextBox_TextChanged;
            Loaded += JoinSessionPage_Loaded;
            // The cast throws InvalidCastException if the application's main window is not a
            // MainWindow, and the reference is taken once, at construction.
            MainWindow = (MainWindow)Application.Current.MainWindow;
        }

        /// <summary>
        /// Runs each time the control is loaded. It prefills only empty fields from the stored
        /// cookie values, so anything the user or a caller has already typed is kept.
        /// </summary>
        private void JoinSessionPage_Loaded(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("JoinSessionPage_Loaded", SlingshotLog.Level.Information);
            // Prefill display name and email if user has been logged.
            // But Only if the field is empty.
            string displayName = CookieHolder.DisplayName;
            string email = CookieHolder.Email;
            if (string.IsNullOrEmpty(displayName) == false && string.IsNullOrEmpty(NameTextBox.Text))
            {
                NameTextBox.Text = displayName;
            }
            if (string.IsNullOrEmpty(email) == false && string.IsNullOrEmpty(EmailTextBox.Text))
            {
                EmailTextBox.Text = email;
            }
            // Force Session ID over to uppercase
           SessionIDTextBox.TextBox.CharacterCasing = CharacterCasing.Upper;

            // The Session History button timer
            CloseSessionsMenuTimer = new DispatcherTimer();
            CloseSessionsMenuTimer.Interval = new TimeSpan(0, 0, 3);  //  Hardcoded 3 second wait before closing session history menu.  
            // A new timer is created on each load, and the tick handler stops it, so it fires once
            // per Start.
            CloseSessionsMenuTimer.Tick += CloseSessionsMenuTimer_Tick;
            // Give focus to session ID field
            SessionIDTextBox.TextBox.Focus();
        }

        /// <summary>
        /// Populate session history drop down
        /// </summary>
        public void InitializeRecentAndUpcomingSessions()
        {
            // Clearing the list makes the history button show "Loading..." until the
            // GetRecentAndUpcomingSessionsCommand result fills it in again.
            SessionInfo.RecentAndUpcomingSessions = null;
            ReasonToLoginValue = ReasonToLogin.GettingRecentAndUpcomingSessions;
            // The login uses the stored credentials; if they are missing, Login flags the email or
            // password box and stops the animation instead of queuing anything.
            Login();
        }

        public void StopAnimationAndEnableFields()
        {
            // Reverses both the StartAnimating call in AttemptToJoinSession and the
            // EnableFields(false) call in the join button handler; every path that ends without a
            // join reaches this.
            MainWindow.StopAnimating();
            EnableFields(true);
        }

        private void EnableFields(bool enable)
        {
            SessionIDTextBox.IsEnabled = enable;
            NameTextBox.IsEnabled = enable;
            EmailTextBox.IsEnabled = enable;
            PasswordTextBox.IsEnabled = enable;
            JoinSessionButton.IsEnabled = enable;
        }

        public void ShowPasswordEntry()
        {
            this.txtPassword.Visibility = Visibility.Visible;
            this.PasswordTextBox.Visibility = Visibility.Visible;
            // The focus change is deferred at Input priority so it runs after the current event
            // has been handled. It moves the caret into the password box only if the user is still
            // in the session ID box, so focus the user has placed elsewhere is not taken away.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (SessionIDTextBox.TextBox.IsFocused)
                {
                    PasswordTextBox.PasswordBox.Focus();
                }
            }));
        }

        public void HidePasswordEntry()
        {
            // Clears both the plain-text and the masked value before collapsing the row, so a
            // password typed for one session is not sent with the next one.
            if (this.PasswordTextBox != null && this.PasswordTextBox.TextBox != null)
            {
                this.PasswordTextBox.TextBox.Text = null;
                this.PasswordTextBox.Password = null;
                this.txtPassword.Visibility = Visibility.Collapsed;
                this.PasswordTextBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true when a command has been queued and false when checking the input stopped
        /// it. In the logged-in path the true value only means the login was queued; the later
        /// JoinSession call's result is not returned to this caller.
        /// </summary>
        public bool AttemptToJoinSession()
        {
            MainWindow.StartAnimating();
            if (string.IsNullOrEmpty(SessionIDTextBox.Text))
            {
                SessionIDTextBox.HasError = true;
                StopAnimationAndEnableFields();
                return false;
            }
            // Chain the join session command on the login command
            if (CookieHolder.IsLoggedIn())
            {
                SlingshotLog.WriteLine("Log user in, then join session.", SlingshotLog.Level.Information);
                ReasonToLoginValue = ReasonToLogin.JoiningSession;
                return Login();
            }
            return JoinSession();
        }
        
        /// <summary>
        /// Takes its credentials from CookieHolder, not from the form's text boxes, and only flags
        /// the boxes when a stored value is missing. Both missing values are flagged before
        /// returning, so the user sees every missing field at once.
        /// </summary>
        private bool Login()
        {
            string email = CookieHolder.Email;
            string password = CookieHolder.Password;
            bool isMissingField = false;
            if (string.IsNullOrEmpty(email))
            {
                EmailTextBox.HasError = true;
                isMissingField = true;
            }
            if (string.IsNullOrEmpty(password))
            {
                PasswordTextBox.HasError = true;
                isMissingField = true;
            }
            if (isMissingField)
            {
                StopAnimationAndEnableFields();
                return false;
            }

            var command = new LoginCommand(email, password);
            
            // The result arrives asynchronously in CommandDidFinishSuccessfully, or in one of the
            // failure callbacks, on this page.
            CommandQueueController.get().AddCommandToQueueWithCallback(command, this);
            return true;
        }

        private bool JoinSession()
        {
            // Sent in lowercase even though the box shows uppercase; the log line below shows it
            // in uppercase again.
            string sessionID = SessionIDTextBox.Text.ToLower().Trim();
            string displayName = NameTextBox.Text.Trim();
            string email = EmailTextBox.Text.Trim();
            string password = null;
            // The password is sent only while the password row is visible, that is, after the
            // server reported that the session needs one or after a password error.
            if (PasswordTextBox.IsVisible)
            {
                password = PasswordTextBox.Password;
            }
            if (string.IsNullOrEmpty(sessionID))
            {
                SessionIDTextBox.HasError = true;
                StopAnimationAndEnableFields();
                return false;
            }
            // Only the fact that a password was applied is logged, never its value.
            SlingshotLog.WriteLine("Session ID: " + sessionID.ToUpper(), SlingshotLog.Level.Critical);
            SlingshotLog.WriteLine("Name: " + displayName, SlingshotLog.Level.Critical);
            SlingshotLog.WriteLine("Email: " + email, SlingshotLog.Level.Critical);
            if (password != null)
            {
                SlingshotLog.WriteLine("Session password applied", SlingshotLog.Level.Critical);
            }

            // A display name is required only for guests; a logged-in user may leave it blank.
            if (string.IsNullOrEmpty(displayName) == true && CookieHolder.IsLoggedIn() == false)
            {
                NameTextBox.HasError = true;
                StopAnimationAndEnableFields();
                return false;
            }

            if (displayName == "") //for some reason an empty string did not check properly above, needed to perform another check here
            {                    // otherwise the string was being used as a userID in the command and causing the app to crash
                displayName = null;
            }

            if (email == "")   
            {                   
                email = null;
            }
            string userId;
            string guestCookie;

            // Guests join with the fixed user ID "0" and the cookie text "guest"; logged-in users
            // send their stored user ID and login cookie.
            if (CookieHolder.IsLoggedIn() == false)
            {
                userId = "0";
                guestCookie = "guest";
            }
            else
            {
                userId = CookieHolder.UserId;
                guestCookie = CookieHolder.LoginCookie;
            }
            // Stored before queuing so that the success callback can pass CurrentPassword on to
            // MainWindow.
            CurrentSessionId = sessionID;
            CurrentPassword = password;
            JoinSessionCommand command = new JoinSessionCommand(userId, sessionID, guestCookie, password,displayName);
            CommandQueueController.get().AddCommandToQueueWithCallback(command, this);

            // These settings are saved as soon as the command is queued, before the server has
            // answered, so they are written even if the join later fails.
            SlingshotSettings.DisplayName = displayName;
            SlingshotSettings.UserId = displayName;
            SlingshotSettings.UserEmail = email;
            SlingshotSettings.Save();
            return true;
        }

        /// <summary>
        /// Check Session ID text and if it matches certain criteria, check if there are
        /// any conditions that allow us to display the Password text box.
        /// This is only fired out of this page and may be overridden by the LaunchPage if JoinInfoProvidedByURI is true
        /// </summary>
        public void CheckSessionIDText()
        {
            // The checks run in this order: the override flag, then the loaded state, then the
            // controls existing, so none of the later work happens while the page is being set up
            // or overridden.
            if (OverrideSessionIdTextChanged)
            {
                return;
            }
            // stops Text changed fro being gired more than once. 
            if (this.IsLoaded == false)
            {
                return;
            }

            if (SessionIDTextBox == null || SessionIDTextBox.TextBox == null)
            {
                return;
            }
            // Text containing "&", "=" or "?" is never sent for a password check; the password row
            // is hidden and JoinInfoProvidedByURI is left unchanged by that early return.
            string sessionID = SessionIDTextBox.TextBox.Text.ToLowerInvariant().Trim();
            if (string.IsNullOrEmpty(sessionID) || sessionID.Contains("&") || sessionID.Contains("=") || sessionID.Contains("?"))
            {
                HidePasswordEntry();
                return;
            }
            if (sessionID.Length == SESSIONIDLENGTH)
            {
                CheckSessionForPassword(sessionID);
            }
            else
            {
                HidePasswordEntry();
            }
            JoinInfoProvidedByURI = false;
        }

        /// <summary>
        /// Clears any earlier password entry before asking, so a value typed for a different ID is
        /// not kept once the server's answer shows the row again.
        /// </summary>
        private void CheckSessionForPassword(string sessionID)
        {
            this.PasswordTextBox.TextBox.Text = null;
            this.PasswordTextBox.Password = null;
            var command = new CheckSessionPasswordCommand(sessionID);
            CommandQueueController.get().AddCommandToQueueWithCallback(command, this);
        }

        /// <summary>
        /// Deferred at Background priority so it runs after pending work of higher priority. It
        /// refetches only for a logged-in user whose list is null or empty, which also means an
        /// empty result from the server is requested again on a later call.
        /// </summary>
        public void CheckRecentAndUpcomingSessions()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // If user is logged in and the history isn't populated yet, populate it
                if (CookieHolder.IsLoggedIn())
                {
                    if (SessionInfo.RecentAndUpcomingSessions == null ||
                        SessionInfo.RecentAndUpcomingSessions.Count < 1)
                    {
                        InitializeRecentAndUpcomingSessions();
                    }
                }
            }));
        }

        /// <summary>
        /// Dispatches on the concrete command type; each branch casts responseContext to the type
        /// that command produces.
        /// </summary>
        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            if (command is CheckSessionPasswordCommand)
            {
                SlingshotLog.WriteLine("CheckSessionPasswordCommand DidFinishSuccessfully", SlingshotLog.Level.Debug);

                // The password check yields a boolean: true shows the password row, false hides
                // and clears it.
                bool needsPassword = (bool)responseContext;
                if (needsPassword)
                {
                    ShowPasswordEntry();
                }
                else
                {
                    HidePasswordEntry();
                }
            }
            else if (command is JoinSessionCommand)
            {
                SlingshotLog.WriteLine("JoiSessionCommand DidFinishSuccessfully", SlingshotLog.Level.Debug);

                string name = NameTextBox.Text.Trim();
                string email = EmailTextBox.Text.Trim();

                // The join result is a dictionary. A missing "session" or "guestAuthToken" key
                // leaves the out value null, and the string cast of null gives null.
                IDictionary<string, object> response = (IDictionary<string, object>)responseContext;
                Object session;
                response.TryGetValue("session", out session);

                Object guestAuthToken;
                response.TryGetValue("guestAuthToken", out guestAuthToken);
                CookieHolder.GuestCookie = (String)guestAuthToken;

                // Name and email are written to storage only when at least one of them is
                // non-empty, so a blank form does not overwrite stored values.
                bool save = false;
                if (string.IsNullOrEmpty(name) == false)
                {
                    CookieHolder.DisplayName = name;
                    save = true;
                }
                if (string.IsNullOrEmpty(email) == false)
                {
                    CookieHolder.Email = email;
                    save = true;
                }
                if (save)
                {
                    CookieHolder.SaveToStorage();
                }

                // A guest gets a new RCUser whose ID and auth token are both the guest token just
                // returned by the server. A logged-in user keeps the RCUser that the LoginCommand
                // branch put on MainWindow.
                if (CookieHolder.IsLoggedIn() == false)
                {
                    RCUser user = new RCUser();
                    user.userID = CookieHolder.GuestCookie;
                    user.fullName = CookieHolder.Name;
                    user.authtoken = CookieHolder.GuestCookie;
                    user.IsGuest = true;

                    Object devicePk;
                    response.TryGetValue("devicePk", out devicePk);
                    user.devicePK = (String)devicePk;

                    user.deviceID = CookieHolder.DeviceID;
                    MainWindow.User = user;
                }
                MainWindow.User.DisplayName = CookieHolder.DisplayName;
                MainWindow.ShowSessionWindow((Session)session);
                // The session password is handed on only when one was used; otherwise
                // MainWindow.CurrentSessionPassword is left as it was.
                if (string.IsNullOrEmpty(this.CurrentPassword) == false)
                {
                    MainWindow.CurrentSessionPassword = this.CurrentPassword;
                }
                JoinInfoProvidedByURI = false;
            }
            else if (command is LoginCommand)
            {
                MainWindow.User = (RCUser)responseContext;

                // The two reasons are mutually exclusive, so at most one follow-up runs, and the
                // reason is cleared whichever one it was.
                if (ReasonToLoginValue == ReasonToLogin.JoiningSession)
                {
                    JoinSession();
                }

                if (ReasonToLoginValue == ReasonToLogin.GettingRecentAndUpcomingSessions)
                {
                    GetRecentAndUpcomingSessionsCommand requestCommand = new GetRecentAndUpcomingSessionsCommand();
                    CommandQueueController.get().AddCommandToQueueWithCallback(requestCommand, this);
                }
                ReasonToLoginValue = ReasonToLogin.None;
            }
            else if (command is GetRecentAndUpcomingSessionsCommand)
            {
                // Filling this list is what replaces "Loading..." with real entries the next time
                // the history button is clicked.
                SessionInfo.RecentAndUpcomingSessions = (List<SessionInfo>)responseContext;
            }
        }

        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data)
        {
            // A failed password check ends silently: no dialog is shown and the password row keeps
            // its current state.
            if (command is CheckSessionPasswordCommand)
            {
                StopAnimationAndEnableFields();
                return;
            }
            else if (command is JoinSessionCommand)
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // The matching is on the uppercased message text. For example,
                    // "UPDATE_AVAILABLE" only marks an update as available, while a message
                    // containing both "UPDATE_" and "REQUIRED", or "CLIENT SOFTWARE IS TOO OLD",
                    // also marks it as required.
                    if (errorMessage.ToUpperInvariant().Contains("UPDATE_") || errorMessage.ToUpperInvariant().Contains("CLIENT SOFTWARE IS TOO OLD"))
                    {
                        MainWindow.UpdateAvailable = true;
                        if (errorMessage.ToUpperInvariant().Contains("REQUIRED") || errorMessage.ToUpperInvariant().Contains("CLIENT SOFTWARE IS TOO OLD"))
                        {
                            MainWindow.UpdateRequired = true;

                        }


                        UpdateWindow window = new UpdateWindow(MainWindow.UpdateRequired);
                        window.Owner = (Window)MainWindow;
                        // Accepting starts the update check and ends the join. Declining a
                        // required update also ends it. Declining an optional one calls Proceed on
                        // the same command, which continues the join with the animation still
                        // running and the fields still disabled.
                        bool? dialogResult = window.ShowDialog();
                        if (dialogResult == true)
                        {
                            MainWindow.UserAcceptedUpdate = true;
                            MainWindow.CheckForUpdates();
                            StopAnimationAndEnableFields();
                            return;
                        }
                        else
                        {
                            MainWindow.UserAcceptedUpdate = false;
                            if (MainWindow.UpdateRequired)
                            {
                                StopAnimationAndEnableFields();
                                return;
                            }
                            else
                            {
                                JoinSessionCommand joinSessionCommand = (JoinSessionCommand)command;
                                joinSessionCommand.Proceed();
                                return;
                            }
                        }
                    }

                    else if (errorMessage.ToUpperInvariant().Contains("PASSWORD"))
                    {
                        // Shows the password row if it is hidden and flags it. Only when
                        // JoinInfoProvidedByURI is false does the handler return here; otherwise
                        // it falls through to the error type checks and then to the generic dialog
                        // below.
                        StopAnimationAndEnableFields();
                        if (this.txtPassword.IsVisible == false || this.PasswordTextBox.IsVisible == false)
                        {
                            ShowPasswordEntry();
                        }
                        this.PasswordTextBox.HasError = true;
                        if (JoinInfoProvidedByURI == false)
                        {
                            StopAnimationAndEnableFields();
                            return;
                        }

                    }
                    else if (errorMessage.ToUpperInvariant().Contains("SESSION") &&
                             errorMessage.ToUpperInvariant().Contains("ID"))
                    {
                        StopAnimationAndEnableFields();
                        SessionIDTextBox.HasError = true;
                        if (errorMessage.ToUpperInvariant().Contains("EXPIRED")) //If in the past do not allow login, show message
                        {
                            MessageWindow window = new MessageWindow(errorMessage) { Owner = MainWindow };
                            window.ShowDialog();
                        }
                        return;
                    }
                    // The server sends the ID of the user's active session in data. When one is
                    // found it is appended to the message, and answering Yes puts it into the ID
                    // box and replays a join click. If no ID is found, handling falls through to
                    // the later checks.
                    if (errorType == "AUTH.LIMIT") // Displayed when user is logged in on another device
                    {
                        string activeSessionId = "";
                        var activeSessionInfo = BaseCommand.GetActiveSessionInfoFromJson(data, out activeSessionId);
                        if (!string.IsNullOrEmpty(activeSessionId))
                        {
                            StopAnimationAndEnableFields();
                            errorMessage = errorMessage + activeSessionId;
                            bool? dialogResult =  new MessageWindow(errorMessage, String.Empty, "Yes", "No") { Owner = MainWindow }.ShowDialog();
                            if (dialogResult == true)
                            {
                                // Deferred at Input priority so that the replayed click runs after
                                // the modal dialog has fully closed.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                                {
                                    SessionIDTextBox.Text = activeSessionInfo.Id;
                                    JoinSessionButton_Click(null, null);
                                }));
                            }
                            return;
                        }
                    }
                    if (errorType == "NOT_FOUND.EARLY" )
                    {
                        // Only a message that ends in "?" is treated as a yes/no question. On Yes,
                        // the same command is queued again with IgnoreTime set and this page as
                        // its callback; other NOT_FOUND.EARLY messages reach the generic dialog.
                        if (errorMessage.Substring(errorMessage.Length - 1, 1) == "?")
                        {
                            StopAnimationAndEnableFields();
                            bool? dialogResult = new MessageWindow(errorMessage, String.Empty, "Yes", "No")
                                {Owner = MainWindow}.ShowDialog();
                            if (dialogResult == true)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                                {
                                    var joinSessionCommand = (JoinSessionCommand) command;
                                    joinSessionCommand.IgnoreTime = true;
                                    CommandQueueController.get().AddCommandToQueueWithCallback(joinSessionCommand, this);
                                }));
                            }
                            return;
                        }
                    }
                }
            }
            // Every path that did not return above ends here, including failed logins, failed
            // history requests and join errors matched by no branch; a blank message is replaced
            // with a default text.
            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = "An error occurred processing your request.  Please try again.";
            }  
            MessageWindow messageWindow = new MessageWindow(errorMessage) { Owner = MainWindow };
            messageWindow.ShowDialog();
            StopAnimationAndEnableFields();
        }
    
        /// <summary>
        /// The same join timeout text is shown for every command type, including password checks,
        /// logins and history requests.
        /// </summary>
        public void CommandDidTimeout(ICommand command)
        {
            MessageWindow messageWindow = new MessageWindow("Attempt to join session timed out.  Please try again.") { Owner = MainWindow };
            messageWindow.ShowDialog();
            StopAnimationAndEnableFields();
        }

        #region Events
        private void JoinSessionButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("JoinSessionButton_Click", SlingshotLog.Level.Information);
            // Fields are disabled before the attempt; every path that stops without a join
            // re-enables them through StopAnimationAndEnableFields.
            EnableFields(false);
            AttemptToJoinSession();
        }

        private void SessionIDTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckSessionIDText();
        }

        //
        // Recent and Upcoming session drop down stuff
        //

        /// <summary>
        /// Show Drop Down. This is very very very convoluted.
        /// Changing anything related to size or fonts can have unpredictable and unintended consequences.
        /// </summary>
        private void btnRecentAndUpcomingSessions_Click(object sender, RoutedEventArgs e)
        {
            // Three spaces that indent every session row and separate the ID, date and time on its
            // detail row.
            const string toFormat = "   ";
            // A new menu is built on each click and assigned to the button, so it always reflects
            // the list as it is at the moment of the click.
            var combo = new ContextMenu();
            btnRecentAndUpcomingSessions.ContextMenu = combo;

            if (SessionInfo.RecentAndUpcomingSessions != null)
            {
                // Stopping the timer keeps a close that is still pending from an earlier
                // "Loading..." menu from shutting this new, filled menu.
                CloseSessionsMenuTimer.Stop();               
                var sep = 5;
                var ht = 22;

                var itms = SessionInfo.RecentAndUpcomingSessions.Where(s => s.IsUpcoming);
                if (itms != null && itms.Count() > 0)
                {
                    var labelU = new MenuItem();
                    labelU.Header = "UPCOMING SESSIONS";
                    labelU.Height = ht;
                    labelU.IsEnabled = false;
                    combo.Items.Add(labelU);

                    // Only when the reported OS version is 6.x with a minor number above 1, a
                    // 5-pixel disabled item is added under the heading as a spacer.
                    if (MainWindow.OsVersion.Version.Major == 6 && MainWindow.OsVersion.Version.Minor > 1)
                    {
                        var separatorU = new MenuItem();
                        separatorU.IsEnabled = false;
                        separatorU.Height = sep;
                        separatorU.MaxHeight = sep;
                        separatorU.Margin = new Thickness(0);
                        combo.Items.Add(separatorU);
                    }

                    var i = 1;
                    // Each session adds a clickable title row, whose Tag carries the SessionInfo,
                    // and a smaller disabled detail row reading "   ID   date   time".
                    foreach (var session in itms)
                    {
                        var topItemU = new MenuItem();
                        if (string.IsNullOrEmpty(session.Description))
                        {
                            topItemU.Header = toFormat + "Session";
                        }
                        else
                        {
                            topItemU.Header = toFormat + session.Description;
                        }
                        topItemU.Tag = session;
                        topItemU.Click += RecentOrUpcomingSession_Click;
                        topItemU.Height = 22;
                        topItemU.Margin = new Thickness(0);
                        topItemU.VerticalContentAlignment = VerticalAlignment.Bottom;
                        combo.Items.Add(topItemU);

                        var validFromToItemU = new MenuItem();
                        validFromToItemU.Header = toFormat +" "+ session.Id + toFormat + session.Date + toFormat + session.Time;
                        validFromToItemU.IsEnabled = false; 
                        validFromToItemU.FontSize = 10;
                        validFromToItemU.Height = 17;
                        validFromToItemU.Margin = new Thickness(0);
                        validFromToItemU.VerticalContentAlignment = VerticalAlignment.Top;
                        combo.Items.Add(validFromToItemU);

                        // Checked before the spacer is added, so on version 6.1 the last session
                        // gets no spacer; for example, three sessions get spacers after only the
                        // first two.
                        if (i == itms.Count() && MainWindow.OsVersion.Version.Major == 6 && MainWindow.OsVersion.Version.Minor == 1) // if there are no recent sessions Dont display separator
                            break;
                        i++;

                        // There is a bug on within windows 7( this is the "Fix/Hack" ) where above about 30 items it will go into a death spiral of display.
                        var separator = new MenuItem();
                        separator.IsEnabled = false;
                        separator.Height = 10; 
                        combo.Items.Add(separator);
                    }
                    // A real Separator divides the upcoming block from the recent block, and it is
                    // added only when there is at least one upcoming session.
                    combo.Items.Add(new Separator());

                   
                }

                // The recent heading is shown whenever the list has loaded, even when it holds no
                // recent sessions.
                var label = new MenuItem();
                label.Header = "RECENT SESSIONS";
                label.IsEnabled = false;
                combo.Items.Add(label);

                if (MainWindow.OsVersion.Version.Major == 6 && MainWindow.OsVersion.Version.Minor > 1)
                {
                    var separator = new MenuItem();
                    separator.IsEnabled = false;
                    separator.Height = sep;
                    separator.MaxHeight = sep;
                    separator.Margin = new Thickness(0);
                    combo.Items.Add(separator);
                }

                var itms1 = SessionInfo.RecentAndUpcomingSessions.Where(s => !s.IsUpcoming);
                if (itms1 != null && itms1.Count() > 0)
                {
                    var i = 1;
                    foreach (var session in itms1)
                    {
                        var topItem = new MenuItem();
                        if (string.IsNullOrEmpty(session.Description))
                        {
                            topItem.Header = toFormat + "Session";
                        }
                        else
                        {
                            topItem.Header = toFormat + session.Description;
                        }
                        topItem.Tag = session;
                        topItem.Click += RecentOrUpcomingSession_Click;
                        topItem.Height = 22;
                        topItem.Margin = new Thickness(0);
                        topItem.VerticalContentAlignment = VerticalAlignment.Bottom;
                        combo.Items.Add(topItem);

                        var validFromToItem = new MenuItem();
                        validFromToItem.Header = toFormat + " " + session.Id + toFormat + session.Date + toFormat + session.Time;
                        validFromToItem.IsEnabled = false;
                        validFromToItem.FontSize = 10;
                        validFromToItem.Height = 17;
                        validFromToItem.Margin = new Thickness(0);
                        validFromToItem.VerticalContentAlignment = VerticalAlignment.Top;
                        combo.Items.Add(validFromToItem);

                        if (i == itms1.Count() && MainWindow.OsVersion.Version.Major == 6 && MainWindow.OsVersion.Version.Minor == 1) // if there are no recent sessions Dont display separator
                            break;
                        i++;

                        // There is a bug on within windows 7( this is the "Fix/Hack" ) where above about 30 items it will go into a death spiral of display.
                        var separator2 = new MenuItem();
                        separator2.IsEnabled = false;
                        separator2.Height = 10;
                        combo.Items.Add(separator2);

                    }
                }
                else
                {
                    // Shown when the list has loaded but every entry is upcoming or the list is
                    // empty.
                    var noSessions = new MenuItem();
                    noSessions.Header = "No recent sessions";
                    noSessions.IsEnabled = false;
                    combo.Items.Add(noSessions);                         
                }
            }
            else
            {
                // The list has not arrived yet; the placeholder is closed by the timer after three
                // seconds, unless a later click stops the timer first.
                var noSessions = new MenuItem();
                noSessions.Header = "Loading...";
                noSessions.IsEnabled = false;
                combo.Items.Add(noSessions);
                CloseSessionsMenuTimer.Start();
            }

            combo.IsOpen = true;
        }

        /// <summary>
        /// Close Drop down
        /// </summary>
        private void CloseSessionsMenuTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick so the close happens only once per Start.
            CloseSessionsMenuTimer.Stop();
            var cm = btnRecentAndUpcomingSessions.ContextMenu;
            // If the user has already closed the menu, or no menu exists, nothing happens.
            if ((cm != null) && (cm.IsOpen)) cm.IsOpen = false;
        }

        /// <summary>
        /// Write the selected session's ID into the session ID text box.
        /// </summary>
        private void RecentOrUpcomingSession_Click(object sender, RoutedEventArgs e)
        {
            // Ignores any sender that is not exactly a MenuItem whose Tag is exactly a
            // SessionInfo, such as the disabled detail and heading rows, which carry no Tag.
            if (sender == null) return;
            if (sender.GetType() != typeof(MenuItem)) return;
            MenuItem item = (MenuItem)sender;

            if (item.Tag == null) return;
            if (item.Tag.GetType() != typeof(SessionInfo)) return;

            // the tag = the original session info.  Used to get the id and thus the password if needed

            SessionInfo info = (SessionInfo)item.Tag;
            // Setting the text raises TextChanged, so a six-character ID goes straight into the
            // password check through CheckSessionIDText.
            SessionIDTextBox.Text = info.Id;
            SessionIDTextBox.TextBox.Focus();
            // A zero-length selection at the end places the caret after the ID, so the user can
            // continue typing from there.
            SessionIDTextBox.TextBox.Select(SessionIDTextBox.Text.Length, 0);
        }

        #endregion
    }
}
