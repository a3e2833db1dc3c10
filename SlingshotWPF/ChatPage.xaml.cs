/*
 * Chat page for one session. It registers itself as the session's chat listener, turns each
 * received or prepared chat message into a CellData row in ChatListBox, and sends typed text
 * through SessionController when Return is released. CellData formats message text, builds a
 * wrapped TextBlock with a Copy context menu, and keeps a static list of its cells. A 5-second
 * timer and changes to ServerOffset use that list to refresh the relative timestamp labels through
 * property change notifications. A second 250 ms timer lets the input box accept returns and tabs
 * for a short time after a text paste, then turns them off again. The font family is picked once,
 * by whichever of the input box or a message cell needs it first, and both then share it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Text;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Bean;
using SlingshotWPF.Code.Controller;
using ICommand = SlingshotWPF.Code.ICommand;

namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for ChatPage.xaml
    /// </summary>
    public partial class ChatPage : Page, IChatListener, ICommandCallback
    {
        /// <summary>
        /// Backing field for session; assign through the session property so that the listener
        /// registration also happens.
        /// </summary>
        private Session _session;
        public Session session
        {
            get { return _session; }
            set
            {
                _session = value;
                // Registers this page as a chat listener for the new value on every assignment, so
                // setting the property again registers again.
                SessionController.AddChatListenerForSession(_session, this);
            }
        }

        /// <summary>
        /// When set, messages from other devices raise an alert on this window; while it is null,
        /// no alert is raised.
        /// </summary>
        public SessionWindow ParentSessionWindow = null;

        /// <summary>
        /// Controls both sending on Return and focusing the input box; EnableChatParticipation
        /// toggles it.
        /// </summary>
        private bool IsChatParticipationAllowed = true;
        
        private DispatcherTimer ChatTimestampTimer;
        private bool RunningChatTimestampUpdate = false;

        /// <summary>
        /// One-shot timer that ends the short period after a paste during which the input box
        /// accepts returns and tabs.
        /// </summary>
        private DispatcherTimer ChatTextAllowTimer;
        private MainWindow MainWindow;

        public ChatPage()
        {
            this.InitializeComponent();
            this.Loaded += ChatPage_Loaded;

            // DidReceiveMessageFromUser reads this window's User to tell local devices from remote
            // ones.
            MainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

            ChatTimestampTimer = new DispatcherTimer();
            ChatTimestampTimer.Tick += ChatTimestampTimer_Tick;
            // Every 5 seconds the relative timestamps (for example "now", "12s", "3m") are
            // recomputed for all tracked cells.
            ChatTimestampTimer.Interval = new TimeSpan(0, 0, 5);
            ChatTimestampTimer.Start();

            // These InputGestures collections belong to the static NavigationCommands, so clearing
            // them removes the default navigation shortcuts, such as Backspace or F5, for the
            // whole application and not just this page. Keys typed into the chat box then can't
            // navigate the hosting frame.
            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Clear();
            NavigationCommands.BrowseHome.InputGestures.Clear();
            NavigationCommands.BrowseStop.InputGestures.Clear();
            NavigationCommands.Favorites.InputGestures.Clear();
            NavigationCommands.FirstPage.InputGestures.Clear();
            NavigationCommands.GoToPage.InputGestures.Clear();
            NavigationCommands.LastPage.InputGestures.Clear();
            NavigationCommands.NavigateJournal.InputGestures.Clear();
            NavigationCommands.NextPage.InputGestures.Clear();
            NavigationCommands.PreviousPage.InputGestures.Clear();
            NavigationCommands.Refresh.InputGestures.Clear();
            NavigationCommands.Search.InputGestures.Clear();

            // The pasting handler runs before the pasted data is inserted, which is why it can
            // still change what the box accepts.
            DataObject.AddPastingHandler(ChatTextBox, ChatTextBox_Paste);

            ChatTextAllowTimer = new DispatcherTimer();
            ChatTextAllowTimer.Tick += ChatTextAllowTimer_Tick;
            ChatTextAllowTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            // Started here, so its first tick, 250 ms after construction, puts the box into its
            // normal non-paste state.
            ChatTextAllowTimer.Start();
        }

        private void ChatPage_Loaded(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ChatPage_Loaded", SlingshotLog.Level.Information);
        }

        private void ChatTextBox_Paste(object sender, DataObjectPastingEventArgs e)
        {
            SlingshotLog.WriteLine("ChatTextBox_Paste", SlingshotLog.Level.Information);
            // Only data that is text, or can be converted to text, switches the box into paste
            // mode; other formats leave it as it is.
            var isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText)
            {
                return;
            }

            SetChatTextAllowPaste(true);
        }

        private void ChatTextAllowTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer on its first tick makes it one-shot; SetChatTextAllowPaste(true)
            // starts it again on the next paste.
            ChatTextAllowTimer.Stop();

            SetChatTextAllowPaste(false);
        }

        private void ChatTimestampTimer_Tick(object sender, EventArgs e)
        {
            if (RunningChatTimestampUpdate)
            {
                return;
            }

            // The refresh is queued at Background priority so that it runs after pending input and
            // rendering work on the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                RunningChatTimestampUpdate = true;

                CellData.UpdateChatTimestamps();

                RunningChatTimestampUpdate = false;
            }));
        }

        private void ChatTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (!IsChatParticipationAllowed)
            {
                return;
            }

            if (sender != ChatTextBox)
            {
                return;
            }

            // Acts on key release rather than key press; empty text sends nothing.
            if (e.Key == Key.Return)
            {
                string chatText = ChatTextBox.Text;
                if (string.IsNullOrEmpty(chatText))
                {
                    return;
                }

                // The box is cleared before the send call; the text that is sent is the copy taken
                // above.
                ChatTextBox.Clear();

                SessionController.SendChatMessage(session, chatText);
            }
        }

        private void ChatTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ChatTextBox_FocusChanged(object sender, RoutedEventArgs e)
        {
            // The watermark shows only while the box is both unfocused and empty; focus or any
            // text hides it.
            if (ChatTextBox.IsFocused || !(string.IsNullOrEmpty(ChatTextBox.Text)))
            {
                lblChatTextBoxWatermark.Visibility = Visibility.Hidden;
            }
            else
            {
                lblChatTextBoxWatermark.Visibility = Visibility.Visible;
            }
        }

        private void ChatTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            SlingshotLog.WriteLine("ChatTextBox_Loaded", SlingshotLog.Level.Information);

            // Picks the shared font on first use, or reuses it, so typed text and message cells
            // use the same family.
            CellData.IntializeFontFamily();
            ChatTextBox.FontFamily = CellData.FontFamily;
        }
        
        public void DidReceiveMessageFromUser(RCChatMessage message)
        {
            bool scrollToBottom = true;

            CellData newCell = new CellData(message);
            ChatListBox.Items.Add(newCell);

            // A message whose device key differs from the local user's device counts as remote and
            // flags this page on the parent window; with no parent window the alert is skipped.
            if (message.User.devicePK != MainWindow.User.devicePK &&
                ParentSessionWindow != null)
            {
                ParentSessionWindow.SetAlertFromPage(this);
            }

            if (scrollToBottom)
            {
                ScrollToBottom();
            }
        }

        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            // Only prepared chat cells are handled; results of any other command are ignored.
            if (command is PrepareChatCellCommand)
            {
                // The response context must be a string-keyed dictionary; the direct cast throws
                // for anything else.
                var prepared = (IDictionary<string, object>)responseContext;

                object avatar, userId, message;
                // TryGetValue leaves the out value null for a missing key, and casting null to
                // string gives null, so absent fields become null properties.
                prepared.TryGetValue("avatar", out avatar);
                prepared.TryGetValue("userId", out userId);
                prepared.TryGetValue("message", out message);
                RCChatMessage chatMessage = new RCChatMessage();
                // The new user carries only the userID from the response, so CellData reads the
                // avatar and display name from an otherwise fresh RCUser.
                chatMessage.User = new RCUser();
                chatMessage.User.userID = (string)userId;
                // The timestamp is the local time of arrival, not a time taken from the response.
                chatMessage.Timestamp = DateTime.Now;
                chatMessage.Message = (string)message;

                RCUser localUser = ((MainWindow)Parent).User;
                // Here local or remote is decided by matching userID, whereas
                // DidReceiveMessageFromUser compares device keys.
                if (localUser != null && chatMessage.User.userID == localUser.userID)
                {
                    chatMessage.IsFromLocalUser = true;
                }
                else
                {
                    chatMessage.IsFromLocalUser = false;
                }

                CellData newCell = new CellData(chatMessage);
                // Unlike a received message, this row raises no alert and does not scroll the
                // list.
                ChatListBox.Items.Add(newCell);
            }
        }

        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data) { }

        public void CommandDidTimeout(ICommand command) { }

        #region PRIVATE METHODS

        private void SetChatTextAllowPaste(bool allow)
        {
            // Both settings change together. While true, pasted text keeps its returns and tabs;
            // while false, the box stays single-line and Return is handled by
            // ChatTextBox_PreviewKeyUp.
            ChatTextBox.AcceptsReturn = allow;
            ChatTextBox.AcceptsTab = allow;

            if (allow)
            {
                //remove this after roughly 1/4 seconds
                ChatTextAllowTimer.Start();
            }
        }

        #endregion //PRIVATE METHODS

        #region PUBLIC METHODS

        public void SetTextBoxFocus()
        {
            // Focus is not moved while participation is off and the input container is collapsed.
            if (IsChatParticipationAllowed)
            {
                ChatTextBox.Focus();
            }
        }

        public void SetTimeDiff(double timeDiff)
        {
            // The offset is static, so it applies to every chat page's cells, and its setter
            // refreshes all timestamps at once.
            CellData.ServerOffset = timeDiff;
        }

        public void ScrollToBottom()
        {
            svChatListBox.ScrollToBottom();
        }

        public void EnableChatParticipation(bool enable)
        {
            // Disabling collapses the input container and turns Return and SetTextBoxFocus into
            // no-ops; received messages still appear.
            if (enable)
            {
                IsChatParticipationAllowed = true;
                bdrChatContainer.Visibility = Visibility.Visible;
            }
            else
            {
                IsChatParticipationAllowed = false;
                bdrChatContainer.Visibility = Visibility.Collapsed;
            }
        }

        #endregion //PUBLIC METHODS

        /// <summary>
        /// NESTED CLASS -- used to expose the data from the response as key-value pairs that the binding in the xaml can access 
        /// </summary>
        private class CellData : INotifyPropertyChanged
        {
            /// <summary>
            /// Seconds subtracted from every message's age; one value shared by all cells.
            /// </summary>
            private static double _ServerOffset = 0;
            public static double ServerOffset
            {
                get { return _ServerOffset; }
                set
                {
                    _ServerOffset = value;
                    UpdateChatTimestamps();
                }
            }

            /// <summary>
            /// Used for message text and also as the size of the probe font when testing which
            /// families are installed.
            /// </summary>
            private const double FONTSIZE = 14d;
            /// <summary>
            /// Every cell built with a non-null message is added here, from all pages, so
            /// UpdateChatTimestamps can refresh them; the first such cell creates the collection.
            /// </summary>
            private static ObservableCollection<CellData> Messages;

            public RCChatMessage Message { get; private set; }

            public BitmapImage Avatar{ get; private set; }

            public RCUser User { get; private set; }
            public string UserName { get; private set; }
            public string MessageText { get; private set; }
            /// <summary>
            /// Built in code so that it can split lines into runs and carry its own context menu.
            /// </summary>
            public TextBlock MessageTextBlock { get; private set; }

            private DateTime _MessageTime;
            public DateTime MessageTime
            {
                get { return _MessageTime; }
                private set {
                    _MessageTime = value;
                    // Raising the change lets bindings on MessageTime update when it is assigned.
                    NotifyPropertyChanged("MessageTime");
                }
            }
            public bool MessageIsFromLocalUser { get; private set; }
            /// <summary>
            /// Always the opposite of MessageIsFromLocalUser, for bindings that need the reverse
            /// flag.
            /// </summary>
            public bool MessageIsFromRemoteUser
            {
                get
                {
                    if (MessageIsFromLocalUser)
                    {
                        return false;
                    }

                    return true;
                }
            }

            public double RelativeMessageTimeDouble
            {
                get {
                    // Age in seconds minus ServerOffset. For example, a message stamped 130 s ago
                    // with an offset of 10 gives 120, which is shown as "2m".
                    var relativeTotalSeconds = (DateTime.Now - MessageTime).TotalSeconds;
                    relativeTotalSeconds = relativeTotalSeconds - ServerOffset;
                    return relativeTotalSeconds;
                }
            }

            private string _RelativeMessageTime;
            public string RelativeMessageTime
            {
                get { return _RelativeMessageTime; }
                private set
                {
                    _RelativeMessageTime = value;
                    NotifyPropertyChanged("RelativeMessageTime");
                }
            }

            /// <summary>
            /// Shared by all cells and the chat input; it stays null until IntializeFontFamily
            /// picks a family.
            /// </summary>
            internal static FontFamily FontFamily;

            /// <summary>
            /// A null message leaves every property at its default and keeps the cell out of
            /// Messages, so it never receives timestamp refreshes.
            /// </summary>
            public CellData(RCChatMessage message)
            {
                this.Message = message;

                if (this.Message != null)
                {
                    this.Avatar = this.Message.User.Avatar;
                    this.User = this.Message.User;
                    this.UserName = this.User.DisplayName;
                    // The formatted text is stored first so that the TextBlock and the Copy menu
                    // work from the same string.
                    this.MessageText = FormatStringForWindows(message.Message);
                    this.MessageTextBlock = MakeTextBlock(this.MessageText);
                    this.MessageTextBlock.ContextMenu = SetupContextMenu();
                    // MessageTime must be set before the next line, because
                    // RelativeMessageTimeDouble reads it.
                    this.MessageTime = message.Timestamp;

                    this.RelativeMessageTime = SetRelativeMessageTime(RelativeMessageTimeDouble);

                    // This property raises no change notification; it is fixed at construction.
                    this.MessageIsFromLocalUser = message.IsFromLocalUser;

                    if (Messages == null)
                    {
                        Messages = new ObservableCollection<CellData>();
                    }

                    Messages.Add(this);
                }
            }

            private ContextMenu SetupContextMenu()
            {
                ContextMenu newContextMenu = new ContextMenu();

                MenuItem copyMenuItem = new MenuItem();
                copyMenuItem.Header = "Copy";
                copyMenuItem.Click += Copy_Click;
                newContextMenu.Items.Add(copyMenuItem);

                return newContextMenu;
            }

            private void Copy_Click(object sender, RoutedEventArgs e)
            {
                SlingshotLog.WriteLine("Copy_Click", SlingshotLog.Level.Information);
                // Copies the formatted text, before MakeTextBlock does its line splitting.
                Clipboard.SetText(MessageText);
            }

            private void Debug_Click(object sender, RoutedEventArgs e)
            {
                SlingshotLog.WriteLine("Debug_Click", SlingshotLog.Level.Information);

                if (sender == null)
                {
                    return;
                }

                var fromMenuItem = (MenuItem)sender;

                var fromContextMenu = (ContextMenu)fromMenuItem.Parent;

                var fromTextBlock = (TextBlock)fromContextMenu.PlacementTarget;
            }

            /// <summary>
            /// Null or empty input is returned unchanged. Otherwise fixed string replacements run
            /// in order: quote sequences, then backslash escapes, then the letter groups, each step
            /// working on the previous step's output.
            /// </summary>
            public static string FormatStringForWindows(string text)
            {
                if (string.IsNullOrEmpty(text) == false)
                {
                    #region SINGLE AND DOUBLE QUOTES

                    // The four quote replacements run only when both marker characters occur. The
                    // two-character sequence in the last replacement is a prefix of the three
                    // longer ones before it, so it has to come last or it would break their
                    // matches.
                    if (text.Contains("â") && text.Contains("€"))
                    {
                        text = text.Replace("â€˜", "'");
                        text = text.Replace("â€™", "'");
                        text = text.Replace("â€œ", "\"");
                        text = text.Replace("â€", "\"");
                    }
                    // Removes backslash escapes. For example, say \"hi\" becomes say "hi", and
                    // a\/b becomes a/b.
                    text = text.Replace(@"\""", "\"");
                    text = text.Replace(@"\\", @"\");
		            text = text.Replace(@"\/", @"/");

                    #endregion //SINGLE AND DOUBLE QUOTES

                    #region CAPITAL LETTER WITH PRECEDING DIACRITIC

                    // Criteria A
                    if (text.Contains("Ã") || text.Contains("Ä"))
                    {
                        // Each letter group is guarded by a Contains check on its lead characters,
                        // which only skips the Replace calls when no lead character occurs. Each
                        // listed two-character sequence becomes the single plain letter named by
                        // the group.
                        text = text.Replace("Ãƒ", "A");
                        text = text.Replace("Ã…", "A");
                        text = text.Replace("Ä€", "A");
                        text = text.Replace("Ã€", "A");
                        text = text.Replace("Ã\u0081", "A");
                        text = text.Replace("Ã‚", "A");
                        text = text.Replace("Ã„", "A");
                        text = text.Replace("Ã†", "A");
                    }
                    
                    // Criteria a
                    if (text.Contains("Ã") || text.Contains("Ä"))
                    {
                        // The lowercase group uses the same scheme and runs on text the uppercase
                        // group has already rewritten.
                        text = text.Replace("Ã£", "a");
                        text = text.Replace("Ã¥", "a");
                        text = text.Replace("Ä\u0081", "a");
                        text = text.Replace("Ã\u00A0", "a");
                        text = text.Replace("Ã¡", "a");
                        text = text.Replace("Ã¢", "a");
                        text = text.Replace("Ã¤", "a");
                        text = text.Replace("Ã¦", "a");
                    }

                    // Criteria E
                    if (text.Contains("Ä") || text.Contains("Ã"))
                    {
                        text = text.Replace("Ä–", "E");
                        text = text.Replace("Ä˜", "E");
                        text = text.Replace("Ä’", "E");
                        text = text.Replace("ÃŠ", "E");
                        text = text.Replace("Ãˆ", "E");
                        text = text.Replace("Ã‰", "E");
                        text = text.Replace("Ã‹", "E");
                    }

                    // Criteria e
                    if (text.Contains("Ä") || text.Contains("Ã"))
                    {
                        text = text.Replace("Ä—", "e");
                        text = text.Replace("Ä™", "e");
                        text = text.Replace("Ä“", "e");
                        text = text.Replace("Ãª", "e");
                        text = text.Replace("Ã¨", "e");
                        text = text.Replace("Ã©", "e");
                        text = text.Replace("Ã«", "e");
                    }
                    
                    // Criteria I
                    if (text.Contains("Ã") || text.Contains("Ä"))
                    {
                        text = text.Replace("ÃŒ", "I");
                        text = text.Replace("Ä®", "I");
                        text = text.Replace("Ã\u008D", "I");
                        text = text.Replace("ÃŽ", "I");
                        text = text.Replace("Ã\u008F", "I");
                        text = text.Replace("Äª", "I");
                    }

                    // Criteria i
                    if (text.Contains("Ã") || text.Contains("Ä"))
                    {
                        text = text.Replace("Ã¬", "i");
                        text = text.Replace("Ä¯", "i");
                        text = text.Replace("Ã\u00AD", "i");
                        text = text.Replace("Ã®", "i");
                        text = text.Replace("Ã¯", "i");
                        text = text.Replace("Ä«", "i");
                    }

                    // Criteria O
                    if (text.Contains("Ã") || text.Contains("Å"))
                    {
                        text = text.Replace("Ã•", "O");
                        text = text.Replace("Ã˜", "O");
                        text = text.Replace("ÅŒ", "O");
                        text = text.Replace("Å’", "O");
                        text = text.Replace("Ã’", "O");
                        text = text.Replace("Ã”", "O");
                        text = text.Replace("Ã–", "O");
                        text = text.Replace("Ã“", "O");
                    }

                    // Criteria o
                    if (text.Contains("Ã") || text.Contains("Å"))
                    {
                        text = text.Replace("Ãµ", "o");
                        text = text.Replace("Ã¸", "o");
                        text = text.Replace("Å\u008D", "o");
                        text = text.Replace("Å“", "o");
                        text = text.Replace("Ã²", "o");
                        text = text.Replace("Ã´", "o");
                        text = text.Replace("Ã¶", "o");
                        text = text.Replace("Ã³", "o");
                    }

                    // Criteria U
                    if (text.Contains("Å") || text.Contains("Ã"))
                    {
                        text = text.Replace("Åª", "U");
                        text = text.Replace("Ã™", "U");
                        text = text.Replace("Ã›", "U");
                        text = text.Replace("Ãœ", "U");
                        text = text.Replace("Ãš", "U");
                    }

                    // Criteria u
                    if (text.Contains("Å") || text.Contains("Ã"))
                    {
                        text = text.Replace("Å«", "u");
                        text = text.Replace("Ã¹", "u");
                        text = text.Replace("Ã»", "u");
                        text = text.Replace("Ã¼", "u");
                        text = text.Replace("Ãº", "u");
                    }

                    // Criteria Y
                    text = text.Replace("Å¸", "Y");

                    // Criteria y
                    text = text.Replace("Ã¿", "y");
                    #endregion //CAPITAL LETTER WITH PRECEDING DIACRITIC

                }

                // Text without any of the lead characters passes through the letter groups
                // unchanged.
                return text;
            }

            private static TextBlock MakeTextBlock(string text)
            {
                TextBlock textBlock = new TextBlock();

                // Makes sure the shared font exists, since message cells can be built before the
                // input box has loaded.
                IntializeFontFamily();

                textBlock.FontFamily = FontFamily;
                textBlock.FontSize = FONTSIZE;
                textBlock.TextWrapping = TextWrapping.Wrap;

                // Replaces the literal four-character text backslash r backslash n (the verbatim
                // string is not a real line break) with the platform newline before checking for
                // line breaks.
                text = text.Replace(@"\r\n", Environment.NewLine);

                if (text.Contains(Environment.NewLine))
                {
                    bool hasPreviousEmptyLine = false;

                    // Splits on each character of Environment.NewLine separately, so on Windows a
                    // CR LF pair yields an empty entry between its halves. For example, "a" CR LF
                    // "b" gives "a", "", "b".
                    string[] lines = text.Split(Environment.NewLine.ToArray(), StringSplitOptions.None);
                    foreach (var line in lines)
                    {
                        textBlock.Inlines.Add(new Run(line));
                        // Each entry gets a Run. A LineBreak follows it unless the entry before it
                        // was empty and set the flag. The flag turns on for an empty entry only
                        // when it was off, so across consecutive empty entries it alternates on
                        // and off.
                        if (!hasPreviousEmptyLine)
                        {
                            textBlock.Inlines.Add(new LineBreak());
                        }

                        if (string.IsNullOrEmpty(line) && !hasPreviousEmptyLine)
                        {
                            hasPreviousEmptyLine = true;
                        }
                        else
                        {
                            hasPreviousEmptyLine = false;
                        }
                    }

                    // Drops a trailing LineBreak so the block doesn't end with a break; a block
                    // with a single inline is left as it is.
                    if (textBlock.Inlines.Count > 1 && textBlock.Inlines.LastInline is LineBreak)
                    {
                        textBlock.Inlines.Remove(textBlock.Inlines.ElementAt(textBlock.Inlines.Count - 1));
                    }
                }
                else
                {
                    // Without a newline the text is set directly as one string, with no runs.
                    textBlock.Text = text;
                }

                return textBlock;
            }
            
            /// <summary>
            /// Runs its search once. Later calls return as soon as FontFamily is set, so the first
            /// pick is shared by all cells and the input box.
            /// </summary>
            internal static void IntializeFontFamily()
            {
                if (FontFamily != null)
                {
                    return;
                }

                SlingshotLog.WriteLine("CellData IntializeFontFamily", SlingshotLog.Level.Debug);

                List<string> preferredFontNames = new List<string>();

                // List order is the preference order; the first installed family wins.
                preferredFontNames.Add("Segoe UI Emoji");
                preferredFontNames.Add("Segoe UI");
                preferredFontNames.Add("Verdana");

                try
                {
                    foreach (var name in preferredFontNames)
                    {

                        // Constructing a GDI+ font with a family that isn't installed substitutes
                        // another family. The Name comparison below is therefore what detects
                        // whether this preferred font exists; the probe font is disposed after the
                        // check.
                        using (var testFontFamily = new System.Drawing.Font(name, (float)FONTSIZE))
                        {
                            if (testFontFamily == null)
                            {
                                SlingshotLog.WriteLine("Unable to find font: " + name, SlingshotLog.Level.Information);
                                continue;
                            }

                            if (name.Equals(testFontFamily.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                SlingshotLog.WriteLine("Setting chat font family: " + name, SlingshotLog.Level.Information);
                                FontFamily = new FontFamily(name);
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // do nothing
                }

                // If no preferred name matched, or probing threw and the catch swallowed it, the
                // family of a fresh TextBlock, the WPF default, is used.
                if (FontFamily == null)
                {
                    TextBlock fontTextBlock = new TextBlock();

                    SlingshotLog.WriteLine("Setting chat font family (system default): " + fontTextBlock.FontFamily.Source, SlingshotLog.Level.Information);
                    FontFamily = fontTextBlock.FontFamily;
                }
            }

            /// <summary>
            /// Thresholds are in seconds: below 5, including negative ages from a large offset,
            /// gives "now"; below 60 gives seconds; below 3600 minutes; below 86400 hours;
            /// otherwise days. N0 rounds to a whole number, so 7200 gives "2h" and 90000 gives
            /// "1d".
            /// </summary>
            private static string SetRelativeMessageTime(double time)
            {
                if (time < 5)
                {
                    return "now";
                }

                if (time < 60)
                {
                    return string.Format("{0:N0}s", time);
                }
                
                if (time < 3600)
                {
                    return string.Format("{0:N0}m", time / 60);
                }

                if (time < 86400)
                {
                    return string.Format("{0:N0}h", time / 3600);
                }

                return string.Format("{0:N0}d", time / 86400);
            }

            /// <summary>
            /// Walks every tracked cell; assigning RelativeMessageTime raises PropertyChanged, so
            /// bound labels update. A missing or empty list returns early.
            /// </summary>
            public static void UpdateChatTimestamps()
            {
                if (Messages == null || Messages.Count < 1)
                {
                    return;
                }

                foreach (var message in Messages)
                {
                    var relativeMessageTime = SetRelativeMessageTime(message.RelativeMessageTimeDouble);

                    message.RelativeMessageTime = relativeMessageTime;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Only the MessageTime and RelativeMessageTime setters call this; the other properties
            /// are set once in the constructor.
            /// </summary>
            public void NotifyPropertyChanged(string propertyName)
            { 
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
