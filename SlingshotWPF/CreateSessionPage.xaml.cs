/*
 * Lets the user start a session now or schedule one for later. Both buttons check their inputs,
 * record the goal in ReasonToLoginValue and call Login, which queues a LoginCommand with this page
 * as the callback. When login succeeds, CommandDidFinishSuccessfully reads that goal and queues a
 * create or schedule command. The results of those commands come back through the same callback,
 * which may then queue a verification-email resend or an invite fetch. Meanwhile the start picker,
 * the stop picker and the cbStop dropdown keep the stop time a set distance after the start.
 * Failures and timeouts show a message and turn the fields back on through
 * StopAnimationAndEnableFields.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Bean;
using Controller = SlingshotWPF.Code.Controller;

namespace SlingshotWPF
{
    public partial class CreateSessionPage : UserControl, Code.ICommandCallback
    {
        /// <summary>
        /// Upper limit on a scheduled session's length, checked in btnScheduleSession_Click; 43200
        /// seconds, shown to the user as 12 hours.
        /// </summary>
        private const int MAXSESSIONLENGTHSECONDS = (12 * 60 * 60);  // 12 hrs * 60 min * 60 sec

        /// <summary>
        /// Records which part of the stop picker last took focus. A second focus event on the same
        /// part does not reopen the dropdown, and cbStop_SelectionChanged uses this value to return
        /// focus to that part.
        /// </summary>
        private enum PreviouslyFocussedField
        {
            None = 0,
            Hour = 1,
            Minute = 2
        }

        private MainWindow MainWindow;
        /// <summary>
        /// Set by a button handler just before Login and read in the login success branch to pick
        /// the follow-up command; it is reset to None afterwards.
        /// </summary>
        private ReasonToLogin ReasonToLoginValue = ReasonToLogin.None;
        /// <summary>
        /// True only while a resend that the user asked for from the unverified-account prompt is
        /// pending; it gates the resend success and failure messages.
        /// </summary>
        private bool ShowResentMessage;
        /// <summary>
        /// Guard raised while dttmpkStart_DateTimeChanged moves the stop time, so
        /// dttmpkStop_DateTimeChanged does not treat that code-driven change as a user edit.
        /// </summary>
        private bool IsCurrentlyAutoSettingStopDateTime = false;
        /// <summary>
        /// Hours between start and stop, kept when the start moves. For example, with start 10:00
        /// and stop 12:30 this becomes 2.5, so moving the start to 14:00 puts the stop at 16:30.
        /// </summary>
        private double NumHoursDifference = 1;
        private PreviouslyFocussedField FieldWithLastFocus = PreviouslyFocussedField.None;

        public CreateSessionPage()
        {
            InitializeComponent();
            // The cast requires the application's main window to be a MainWindow; any other type
            // throws InvalidCastException here.
            MainWindow = (MainWindow)Application.Current.MainWindow;
        }


        private void CreateSessionPage_Loaded(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CreateSessionPage_Loaded", SlingshotLog.Level.Information);
        
            // fill in name and email fields, if possible
            string displayName = CookieHolder.DisplayName;
            string email = CookieHolder.Email;

            // Fills in a stored value only when the box is empty, so text the user already typed
            // survives the page being loaded again.
            if (!String.IsNullOrEmpty(displayName) && String.IsNullOrEmpty(DisplayNameTextBox.Text))
            {
                DisplayNameTextBox.Text = displayName;
            }

            if (!String.IsNullOrEmpty(email) && String.IsNullOrEmpty(EmailTextBox.Text))
            {
                EmailTextBox.Text = email;
            }

            // Clears error highlights left over from an earlier attempt.
            DisplayNameTextBox.HasError = false;
            EmailTextBox.HasError = false;

            tglBeginSessionImmediately.FontSize = 13;
            
            DisplayNameTextBox.TextBox.Focus();
        }


        private void Login()
        {
            // The email comes from the page, but the login password comes from CookieHolder rather
            // than from PasswordTextBox, whose text is later used as the session password.
            string email = EmailTextBox.Text.Trim();
            string password = CookieHolder.Password;

            if (String.IsNullOrEmpty(email))
            {
                MessageWindow msgWindow = new MessageWindow("Please specify an email address to log in.");
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();

                EmailTextBox.HasError = true;
                // Turns back on the controls the calling click handler had disabled, so the user
                // can correct the input.
                EnableFields(true);
                return;
            }

            if (String.IsNullOrEmpty(password))
            {
                MessageWindow msgWindow = new MessageWindow("Please specify a password to log in.");
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();

                PasswordTextBox.HasError = true;
                EnableFields(true);
                return;
            }

            // The animation started here is stopped by StopAnimationAndEnableFields in whichever
            // callback ends this request.
            MainWindow.StartAnimating();

            var logInCmd = new SlingshotWPF.Code.LoginCommand(email, password);
            // The outcome arrives later through one of the ICommandCallback methods below.
            Controller.CommandQueueController.Instance.AddCommandToQueueWithCallback(logInCmd, this);
        }


        private void CreateSession()
        {
            // Runs only after a verified login. It takes the user id and cookie from CookieHolder
            // and uses the page's password box as the session password.
            CreateSessionButton.IsEnabled = false;
            string password = PasswordTextBox.Text;
            string name = SessionNameTextBox.Text;
            
            var createSessionCommand = new Code.CreateSessionCommand(CookieHolder.UserId, CookieHolder.LoginCookie, name, false, password, null);
            Controller.CommandQueueController.Instance.AddCommandToQueueWithCallback(createSessionCommand, this);
        }


        private void ScheduleSession(DateTime startDateTime, int durationInSeconds, string name, string pw)
        {
            // Called only from the login success branch, which computes the duration from the two
            // pickers.
            MainWindow.StartAnimating();

            var createSessionCommand = new Code.ScheduleSessionCommand(startDateTime, durationInSeconds, name, pw);
            Controller.CommandQueueController.Instance.AddCommandToQueueWithCallback(createSessionCommand, this);
        }


        private void ResendEmail()
        {
            // No new animation starts here; the one started by Login keeps running until the
            // resend callback stops it.
            var resendVerificationEmail = new Code.Commands.ResendVerificationEmail(CookieHolder.UserId, CookieHolder.DeviceID, CookieHolder.LoginCookie);
            Controller.CommandQueueController.Instance.AddCommandToQueueWithCallback(resendVerificationEmail, this);
        }

        private void GetSessionInviteTempate(string sessionId)
        {
            // A successful result is a mailto URI, which the GetSessionInviteCommand branch opens.
            var getSessionInviteCommand = new Code.GetSessionInviteCommand(sessionId);
            Controller.CommandQueueController.Instance.AddCommandToQueueWithCallback(getSessionInviteCommand, this);
        }


        private void MoveOnFromScheduling()
        {
            // Puts the form back into start-now mode with empty inputs after a scheduled session
            // is handled.
            StopAnimationAndEnableFields();
            SessionNameTextBox.Text = null;
            PasswordTextBox.Text = null; 
            PasswordTextBox.Password = null;
            tglBeginSessionImmediately.IsChecked = true;
            // The pickers are hidden here directly rather than through the toggle's click handler.
            ShowDateTimePickers(false);
            // With the start cleared, the next switch to scheduling mode works out a fresh default
            // start time.
            dttmpkStart.SelectedDateTime = null;
            dttmpkStop.SelectedDateTime = null;

            // Clears the stored session list before the join page is set up again and the start
            // page is shown.
            SessionInfo.RecentAndUpcomingSessions = null;
            MainWindow.SetupJoinPage(true);
            MainWindow.ShowStartPage();
        }


        private void tglBeginSessionImmediately_ToggleSwitchClick(object sender, RoutedEventArgs e)
        {
            // Unchecked means schedule for later, so the pickers and the schedule button are
            // shown.
            if (tglBeginSessionImmediately.IsChecked == false)
            {
                ShowDateTimePickers(true);
            }
            else
            {
                ShowDateTimePickers(false);
            }
        }



        private void dttmpkStart_DateTimeChanged(object sender, RoutedEventArgs e)
        {
            // Ignores changes while the picker is not visible or empty. The guard flag around the
            // stop assignment keeps NumHoursDifference unchanged, and the dropdown is rebuilt from
            // the new start.
            if (dttmpkStart.IsVisible && dttmpkStart.SelectedDateTime != null)
            {
                IsCurrentlyAutoSettingStopDateTime = true;
                dttmpkStop.SelectedDateTime = dttmpkStart.SelectedDateTime.Value.AddHours(NumHoursDifference);
                IsCurrentlyAutoSettingStopDateTime = false;
                PopulateStopDropdown(dttmpkStart.SelectedDateTime);
            }
        }


        private void dttmpkStart_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the start picker clears the record, so the next focus on the stop hour or
            // minute opens the dropdown again.
            FieldWithLastFocus = PreviouslyFocussedField.None;
        }


        private void dttmpkStop_DateTimeChanged(object sender, RoutedEventArgs e)
        {
            // Only user edits of the stop time update the gap; a stop earlier than the start gives
            // a negative gap, which the schedule button's checks later reject.
            if (dttmpkStop.IsVisible && dttmpkStop.SelectedDateTime != null && !IsCurrentlyAutoSettingStopDateTime)
            {
                if (dttmpkStart.SelectedDateTime == null)
                {
                    return;
                }

                NumHoursDifference = (dttmpkStop.SelectedDateTime.Value - dttmpkStart.SelectedDateTime.Value).TotalHours;
            }
        }


        private void dttmpkStop_HourGotFocus(object sender, RoutedEventArgs e)
        {
            // A focus event on the hour while the hour is already recorded, as happens when
            // cbStop_SelectionChanged refocuses it, clears the record instead of opening the
            // dropdown again.
            if (FieldWithLastFocus == PreviouslyFocussedField.Hour)
            {
                FieldWithLastFocus = PreviouslyFocussedField.None;
            }
            else
            {
                FieldWithLastFocus = PreviouslyFocussedField.Hour;

                // Opening the dropdown is posted to the dispatcher at Send priority, so it runs
                // after the current focus event has finished rather than inside it.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                new Action(delegate()
                {
                    cbStop.IsDropDownOpen = true;
                }));
            }
        }


        private void dttmpkStop_HourLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the hour resets the record, so focusing it again opens the dropdown.
            FieldWithLastFocus = PreviouslyFocussedField.None;
        }


        private void dttmpkStop_MinuteGotFocus(object sender, RoutedEventArgs e)
        {
            // Same toggle as for the hour: repeated focus on the minute clears the record rather
            // than reopening the dropdown.
            if (FieldWithLastFocus == PreviouslyFocussedField.Minute)
            {
                FieldWithLastFocus = PreviouslyFocussedField.None;
            }
            else
            {
                FieldWithLastFocus = PreviouslyFocussedField.Minute;

                // Deferred in the same way as for the hour, so the dropdown opens after the focus
                // event completes.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                new Action(delegate()
                {
                    cbStop.IsDropDownOpen = true;
                }));
            }
        }


        private void dttmpkStop_MinuteLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the minute resets the record for the next focus.
            FieldWithLastFocus = PreviouslyFocussedField.None;
        }

  
        private void cbStop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after ItemsSource is
            // replaced, so there is no value to apply.
            if (cbStop.SelectedIndex == -1)
            {
                return;
            }

            // The cast needs SelectedValue to be a DateTime key from the dictionary built by
            // PopulateStopDropdown. Assigning it to the stop picker counts as a user edit, so
            // NumHoursDifference follows the choice.
            DateTime selectedDateTime = (DateTime)cbStop.SelectedValue;
            dttmpkStop.SelectedDateTime = selectedDateTime;

            // Returns focus to the part the user was editing, with the cursor at position 2. The
            // resulting focus event sees the matching record and clears it instead of reopening
            // the dropdown.
            if (FieldWithLastFocus == PreviouslyFocussedField.Hour)
            {
                dttmpkStop.FocusHour();
                dttmpkStop.SetHourCursor(2);
            }

            if (FieldWithLastFocus == PreviouslyFocussedField.Minute)
            {
                dttmpkStop.FocusMinute();
                dttmpkStop.SetMinuteCursor(2);
            }
        }


        private void CreateSessionButton_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("CreateSessionButton_Click", SlingshotLog.Level.Information);

            string displayName = DisplayNameTextBox.Text.Trim();

            // The display name is required and is saved to CookieHolder only after a verified
            // login.
            if (String.IsNullOrEmpty(displayName))
            {
                DisplayNameTextBox.HasError = true;
                return;
            }

            // The session itself is created only after login succeeds, in the LoginCommand branch
            // of the success callback.
            CreateSessionButton.IsEnabled = false;
            ReasonToLoginValue = ReasonToLogin.CreatingSession;
            Login();
        }


        private void btnScheduleSession_Click(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("btnScheduleSession_Click", SlingshotLog.Level.Information);

            // Each check below marks the failing picker, shows a message and turns the fields back
            // on before returning, so the first failing check is the only one reported.
            EnableFields(false);
            dttmpkStart.HasError = false;
            dttmpkStop.HasError = false;

            if (dttmpkStart.SelectedDate == null)
            {
                dttmpkStart.HasError = true;
                MessageWindow msgWindow = new MessageWindow("Please enter a start time.");
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();
                EnableFields(true);
                return;
            }

            if (dttmpkStop.SelectedDate == null)
            {
                dttmpkStop.HasError = true;
                MessageWindow msgWindow = new MessageWindow("Please enter a stop time.");
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();
                EnableFields(true);
                return;
            }

            DateTime startDateTime = (DateTime)dttmpkStart.SelectedDateTime;
            DateTime stopDateTime = (DateTime)dttmpkStop.SelectedDateTime;

            // Compared against local DateTime.Now, so a start earlier than the current minute is
            // rejected.
            if (startDateTime < DateTime.Now)
            {
                dttmpkStart.HasError = true;
                MessageWindow msgWindow = new MessageWindow("Session start time cannot be in the past.");
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();
                EnableFields(true);
                return;
            }

            // Equal start and stop times are rejected as well.
            if (stopDateTime <= startDateTime)
            {
                dttmpkStop.HasError = true;
                MessageWindow msgWindow = new MessageWindow("Session stop time cannot be before session start time.");
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();
                EnableFields(true);
                return;
            }

            // For example, 10:00 to 22:30 gives 45000 seconds, which is over the 43200 limit and
            // rejected, while 10:00 to 22:00 is exactly 43200 and passes.
            int durationInSeconds = (int)stopDateTime.Subtract(startDateTime).TotalSeconds;

            if (durationInSeconds > MAXSESSIONLENGTHSECONDS)
            {
                dttmpkStop.HasError = true;
                int maxHours = (int)( MAXSESSIONLENGTHSECONDS / (60*60));
                MessageWindow msgWindow = new MessageWindow("Session stop time cannot be more than " + maxHours + " hours after session start time.");
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();
                EnableFields(true);
                return;
            }

            // The duration is computed again from the pickers in the login success branch, which
            // uses the values validated here.
            ReasonToLoginValue = ReasonToLogin.SchedulingSession;
            Login();
        }


        public void StopAnimationAndEnableFields()
        {
            // Ends a request started by Login or ScheduleSession.
            MainWindow.StopAnimating();
            EnableFields(true);
        }


        public void EnableFields(bool enable)
        {
            // Covers the identity fields, the pickers and both buttons; SessionNameTextBox and the
            // toggle are left as they are.
            DisplayNameTextBox.IsEnabled = enable;
            EmailTextBox.IsEnabled = enable;
            PasswordTextBox.IsEnabled = enable;
            dttmpkStart.IsEnabled = enable;
            dttmpkStop.IsEnabled = enable;
            CreateSessionButton.IsEnabled = enable;
            btnScheduleSession.IsEnabled = enable;
        }


        private void ShowDateTimePickers(bool show)
        {
            if (show)
            {
                // A default is computed only when no start is set, so an earlier choice is kept
                // when the user switches modes again.
                if (dttmpkStart.SelectedDateTime == null)
                {
                    int minutes = 0;
                    DateTime dt = DateTime.Now;
                    // Rounds up to the next quarter hour: 10:07 becomes 10:15, 10:15 becomes
                    // 10:30, and 10:52 moves to the next hour with minutes 0, giving 11:00. At
                    // 23:50 the added hour rolls the date over to the next day.
                    if (dt.Minute < 15)
                    {
                        minutes = 15;
                    }
                    else if (dt.Minute >= 15 && dt.Minute < 30)
                    {
                        minutes = 30;
                    }
                    else if (dt.Minute >= 30 && dt.Minute < 45)
                    {
                        minutes = 45;
                    }
                    else if (dt.Minute >= 45)
                    {
                        dt = dt.AddHours(1);
                    }

                    // Drops the seconds and keeps the DateTimeKind of DateTime.Now.
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, minutes, 0, dt.Kind);

                    dttmpkStart.SelectedDateTime = dt;
                    if (dttmpkStart.SelectedDateTime != null)
                    {
                        // The default stop is one hour after the start, matching the initial
                        // NumHoursDifference.
                        dttmpkStop.SelectedDateTime = dttmpkStart.SelectedDateTime.Value.AddHours(1);
                    }

                    // Built here explicitly because the start change handler skips changes while
                    // the picker is not visible.
                    PopulateStopDropdown(dttmpkStart.SelectedDateTime);
          
                }

                bdrOuterBorder.Visibility = Visibility.Visible;
                CreateSessionButton.Visibility = Visibility.Hidden;
                btnScheduleSession.Visibility = Visibility.Visible;
            }
            else
            {
                bdrOuterBorder.Visibility = Visibility.Hidden;
                CreateSessionButton.Visibility = Visibility.Visible;
                btnScheduleSession.Visibility = Visibility.Hidden;
            }
        }


        private void PopulateStopDropdown(DateTime? dateTime)
        {
            // An empty start leaves the dropdown with no entries.
            if (dateTime == null)
            {
                cbStop.ItemsSource = null;
                return;
            }

            DateTime currDt = (DateTime)dateTime;

            Dictionary<DateTime, string> dictionary = new Dictionary<DateTime, string>();

            // Builds six entries at 30-minute steps after the start, each keyed by its DateTime.
            // For a 10:00 start: 10:30 is labelled 30 minutes, 11:00 is 1 hour, 11:30 is 1.5
            // hours, and so on up to 13:00 at 3 hours.
            for (int i = 1; i < 7; i++)
            {
                double hoursSpanned = 0;
                string timespanText = "";

                if (i == 1)
                {
                    timespanText = "30 minutes";
                }
                else if (i == 2)
                {
                    timespanText = "1 hour";
                }
                else
                {
                    // For i from 3 to 6 this gives 1.5, 2, 2.5 and 3. The times and decimals are
                    // formatted with the current culture.
                    hoursSpanned = ((i * 30) / 60.0);
                    timespanText = hoursSpanned.ToString() + " hours";
                }

                currDt = currDt.AddMinutes(30);

                // Keys strictly increase, so Add never meets a duplicate key.
                dictionary.Add(currDt, currDt.ToShortTimeString() + " " + timespanText);
            }            

            cbStop.ItemsSource = dictionary;
        }


        #region SlingshotWPF.Code.ICommandCallback implementation

        /// <summary>
        /// Chooses what to do by the type of the finished command; each branch returns, so only one
        /// of them runs.
        /// </summary>
        public void CommandDidFinishSuccessfully(Code.ICommand command, object responseContext)
        {
            // Create session
            if (command is Code.CreateSessionCommand)
            {
                SlingshotLog.WriteLine("Successfully created session.", SlingshotLog.Level.Critical);
                
                // The try covers only the log line; the cast is repeated outside it, where it must
                // succeed to open the session window.
                try
                {
                    SlingshotLog.WriteLine("Session ID: " + ((Session)responseContext).sessionID.ToUpper(), SlingshotLog.Level.Critical);
                }
                catch { }

                StopAnimationAndEnableFields();
                MainWindow.ShowSessionWindow((Session)responseContext);
                return;
            }

            // Log in
            if (command is Code.LoginCommand)
            {
                // The logged-in user is stored on the main window. An unverified account stops the
                // flow here, before any session request is made.
                MainWindow.User = (RCUser)responseContext;

                if (!MainWindow.User.isVerified)
                {
                    string terminologyExtension = "starting";

                    if (ReasonToLoginValue == ReasonToLogin.SchedulingSession)
                    {
                        terminologyExtension = "scheduling";
                    }

                    bool? result = new MessageWindow("Your account must be verified before " + terminologyExtension + " a session. Would you like to resend your account verification email?", "Account is not verified", "Yes", "No") { Owner = MainWindow }.ShowDialog();

                    // A true result means the user chose Yes.
                    if (result == true && result != null)
                    {
                        // The animation is left running; the resend callback stops it and shows
                        // the outcome.
                        ResendEmail();
                        ShowResentMessage = true;
                    }
                    else
                    {
                        ReasonToLoginValue = ReasonToLogin.None;
                        StopAnimationAndEnableFields();
                    }

                    return;
                }

                CookieHolder.DisplayName = DisplayNameTextBox.Text.Trim();
                CookieHolder.SaveToStorage();

                // Follows up with the request chosen by the button that started the login.
                if (ReasonToLoginValue == ReasonToLogin.CreatingSession)
                {
                    CreateSession();
                }
                else if (ReasonToLoginValue == ReasonToLogin.SchedulingSession)
                {
                    DateTime startDateTime = dttmpkStart.SelectedDateTime.Value;
                    DateTime stopDateTime = dttmpkStop.SelectedDateTime.Value;
                    int durationInSeconds = (int)stopDateTime.Subtract(startDateTime).TotalSeconds;
                    string sessionName = SessionNameTextBox.Text;
                    string pw = PasswordTextBox.Text;

                    ScheduleSession(startDateTime, durationInSeconds, sessionName, pw);
                }

                // Reset so that a later login is not routed to this request.
                ReasonToLoginValue = ReasonToLogin.None;
                return;
            }

            if (command is Code.Commands.ResendVerificationEmail)
            {
                // The resend message is shown only when the user asked for the resend at the
                // unverified prompt.
                if (ShowResentMessage)
                {
                    ShowResentMessage = false;
                    MessageWindow msgWindow = new MessageWindow("Your account verification email has been resent.");
                    msgWindow.Owner = MainWindow;
                    msgWindow.ShowDialog();
                    StopAnimationAndEnableFields();
                }

                return;
            }

            if (command is Code.ScheduleSessionCommand)
            {
                Code.SessionInfo sessionInfo = (Code.SessionInfo)responseContext;

                string successMsg = "The session ";

                // The message names the session by its description, or by its Id when the
                // description is empty.
                if (String.IsNullOrEmpty(sessionInfo.Description))
                {
                    successMsg += sessionInfo.Id;
                }
                else
                {
                    successMsg += "\"" + sessionInfo.Description + "\"";
                }

                successMsg += " has been scheduled for ";
                successMsg += sessionInfo.ServerHumanDateTimeString;

                bool? result = new MessageWindow(successMsg, "", "OK", false, "Invite Attendees", true) { Owner = MainWindow }.ShowDialog();

                // A true result requests the invite template; any other result returns straight to
                // the start page.
                if (result == true && result != null)
                {
                    GetSessionInviteTempate(sessionInfo.Id);
                }
                else
                {
                    MoveOnFromScheduling();
                }

                return;  
            }

            if (command is Code.GetSessionInviteCommand)
            {
                string mailToUri = (string)responseContext;
                
                // Only a value starting with "mailto:", in any letter case, is handed to
                // Process.Start, which opens it with the system's default mail handler; anything
                // else shows an error.
                if (mailToUri == null || !mailToUri.StartsWith(Uri.UriSchemeMailto + ":", StringComparison.OrdinalIgnoreCase))
                {
                    new MessageWindow("Unable to send email invite.") { Owner = MainWindow }.ShowDialog();
                }
                else
                {
                    try
                    {
                        System.Diagnostics.Process.Start(mailToUri);
                    }
                    catch (Exception ex)
                    {
                        new MessageWindow("Unable to send email invite.  You may need to check the settings on your system's default email application.") { ExceptionText = ex.Message, Owner = MainWindow }.ShowDialog();
                    }
                }

                // Runs whether or not the invite opened, so the form is reset either way.
                MoveOnFromScheduling();
            }
        }


        public void CommandDidFailWithError(Code.ICommand command, string errorMessage, string errorType, object data)
        {
            // The verb in the error text is "create" unless a branch below changes it, so login
            // failures also read as "create".
            string action = "create";
            bool showYesNoLeaveSessionPopup = false;
            Code.SessionInfo existingSessionInfo = null;
            
            // First, handle resend verification failure case
            if (command is Code.Commands.ResendVerificationEmail)
            {
                // Shows its own message only for a resend the user asked for; either way the
                // fields are turned back on.
                if (ShowResentMessage)
                {
                    ShowResentMessage = false;
                    MessageWindow msgWindow = new MessageWindow("Unable to resend account verification email.  Please try again.");
                    msgWindow.Owner = MainWindow;
                    msgWindow.ShowDialog();
                }

                StopAnimationAndEnableFields();
                return;
            }

            if (command is Code.CreateSessionCommand && !String.IsNullOrEmpty(errorMessage))
            {
                // Update notices are recognised by substrings in the upper-cased message. A
                // message saying the client is too old, or one containing REQUIRED, marks the
                // update as required.
                if (errorMessage.ToUpperInvariant().Contains("UPDATE_") || errorMessage.ToUpperInvariant().Contains("CLIENT SOFTWARE IS TOO OLD"))
                {
                    MainWindow.UpdateAvailable = true;

                    if (errorMessage.ToUpperInvariant().Contains("REQUIRED") || errorMessage.ToUpperInvariant().Contains("CLIENT SOFTWARE IS TOO OLD"))
                    {
                        MainWindow.UpdateRequired = true;
                    }

                    UpdateWindow win = new UpdateWindow(MainWindow.UpdateRequired);
                    win.Owner = MainWindow;
                    bool? result = win.ShowDialog();

                    if (result == true && result != null)
                    {
                        MainWindow.UserAcceptedUpdate = true;
                        MainWindow.CheckForUpdates();
                        StopAnimationAndEnableFields();
                    }
                    else
                    {
                        MainWindow.UserAcceptedUpdate = false;

                        if (MainWindow.UpdateRequired)
                        {
                            StopAnimationAndEnableFields();
                        }
                        else
                        {
                            // When an optional update is declined, the command is resumed through
                            // its Proceed method instead of reporting an error.
                            Code.CreateSessionCommand cs = (Code.CreateSessionCommand)command;
                            cs.Proceed();
                        }
                    }

                    return;
                }
                else if (errorType == "AUTH.LIMIT")
                {
                    string errorSuffix = null;
                    // For AUTH.LIMIT, the active session's details and an error suffix are read
                    // from the data. A Yes/No popup is offered only when that suffix is not empty.
                    existingSessionInfo = Code.BaseCommand.GetActiveSessionInfoFromJson(data, out errorSuffix);

                    if (!String.IsNullOrEmpty(errorSuffix))
                    {
                        errorMessage += errorSuffix;
                        showYesNoLeaveSessionPopup = true;
                    }
                }
            }

            if (command is Code.ScheduleSessionCommand)
            {
                action = "schedule";

                if (errorType == "VALIDATION.CONFLICT")
                {
                    // The fields are turned back on before the prompt. A message ending in "?."
                    // loses its final period, so "Schedule anyway?." becomes "Schedule anyway?".
                    StopAnimationAndEnableFields();

                    if (errorMessage.Substring(errorMessage.Length - 2, 2) == "?.")
                    {
                        errorMessage = errorMessage.Substring(0, errorMessage.Length - 1);
                    }

                    bool? result = new MessageWindow(errorMessage, "Session Scheduling Conflict", "Yes", "No") { Owner = MainWindow }.ShowDialog();

                    if (result == true && result != null)
                    {
                        // On Yes, the same command object is queued again with IgnoreConflict set.
                        var scheduleSessionCmd = (Code.ScheduleSessionCommand)command;
                        scheduleSessionCmd.IgnoreConflict = true;
                        Controller.CommandQueueController.Instance.AddCommandToQueueWithCallback(scheduleSessionCmd, this);
                    }

                    return;
                }
                else if (errorType == "AUTH.LIMIT")
                {
                    string errorSuffix = null;
                    existingSessionInfo = Code.BaseCommand.GetActiveSessionInfoFromJson(data, out errorSuffix);

                    if (!String.IsNullOrEmpty(errorSuffix))
                    {
                        errorMessage += errorSuffix;
                        showYesNoLeaveSessionPopup = true;
                    }
                }
            }

            if (command is Code.GetSessionInviteCommand)
            {
                action = "prepare invites for";
            }

            // Supplies a general message when the server gave none.
            if (String.IsNullOrEmpty(errorMessage))
            {
                errorMessage = "An error occurred processing your request.  Please try again.";
            }

            if (showYesNoLeaveSessionPopup)
            {
                bool? result = new MessageWindow("Unable to " + action + " session: " + errorMessage, "", "Yes", "No") { Owner = MainWindow }.ShowDialog();

                if (result == true && result != null)
                {
                    // On Yes, the page joins the existing session by passing a joinSession
                    // argument with the session's Id to the main window's argument handler.
                    if (errorType == "AUTH.LIMIT")
                    {
                        var arguments = new string[1];
                        arguments[0] = "joinSession?sharingcode=" + existingSessionInfo.Id;
                        MainWindow.ParseAndApplyCommandlineArguments(arguments);
                    }
                }
            }
            else
            {
                MessageWindow msgWindow = new MessageWindow("Unable to " + action + " session: " + errorMessage);
                msgWindow.Owner = MainWindow;
                msgWindow.ShowDialog();
            }
            
            // Every path that does not return earlier ends by stopping the animation and turning
            // the fields back on.
            StopAnimationAndEnableFields();
        }


        public void CommandDidTimeout(Code.ICommand command)
        {
            // Any command other than a schedule request, including a login or a resend, is
            // reported as "create".
            string action = "create";

            if (command is Code.ScheduleSessionCommand)
            {
                action = "schedule";
            }

            MessageWindow msgWindow = new MessageWindow("Attempt to " + action + " session timed out.  Please try again.");
            msgWindow.Owner = MainWindow;
            msgWindow.ShowDialog();

            StopAnimationAndEnableFields();
        }
        #endregion
    }
}
