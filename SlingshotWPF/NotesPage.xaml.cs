/*
 * Shows a session's shared notes document in a rich text box and keeps it in sync in both
 * directions. Setting the session registers the window as a document listener with
 * SessionController. Remote events then arrive as ranges or JSON, become RCChange objects and are
 * applied to DocumentRichTextBox. Local edits are caught in TextChanged, turned into Change
 * records and queued in globalChangesList; a 3-second timer later sends them through
 * SessionController. Local edits are queued only after a full document has been received and
 * loaded. A separate debounce timer saves the window's position and height to SlingshotSettings,
 * and Loaded restores them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Controller;
using SlingshotWPF.Code.Bean;
using SlingshotWPF.Code.Layout;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Threading;
namespace SlingshotWPF
{
    /// <summary>
    /// Interaction logic for NotesPage.xaml
    /// </summary>
    public partial class NotesPage : Window, IDocumentListener, IRCTextBoxListener 
    {
		/// <summary>
		/// Default size applied on every load; the saved settings can then override only the
		/// position and the height, since width is never saved.
		/// </summary>
		const double NOTESWIDTH = 560.0;
		const double NOTESHEIGHT = 700.0;
		/// <summary>
		/// Last full document text received, after Regex.Unescape, as passed to
		/// DocumentContentUpdate.
		/// </summary>
		string currentDocument = null;
		/// <summary>
		/// Stays false until a full document has been received and loaded, and is cleared again
		/// while a new one is loaded. This keeps the text changes raised by that load from being
		/// queued as local edits.
		/// </summary>
		bool isAcceptingChanges = false;
		/// <summary>
		/// Restarted on each move or resize, so settings are written 3 seconds after the last of a
		/// burst of changes rather than on every pixel.
		/// </summary>
		private DispatcherTimer LocationAndSizeTrackingTimer;
		/// <summary>
		/// Batches local edits: each text change restarts it, and its Tag points to
		/// globalChangesList so the tick handler can reach the queue.
		/// </summary>
		private DispatcherTimer dispatcherTimer = new DispatcherTimer();
		public UTF8Encoding utf8 = new UTF8Encoding();
		/// <summary>
		/// Pending local edits in the order they happened; DocumentShouldSend sends them and then
		/// empties this same list instance.
		/// </summary>
		private List<Change> globalChangesList = new List<Change>();

		Session _session;
		/// <summary>
		/// Assigning the session also registers this window for that session's document events, so
		/// the setter must run before remote changes can arrive here.
		/// </summary>
		public Session session
		{
			get { return _session;}
			set 
			{
				 _session = value;
				SessionController.AddDocumentListenerForSession(_session, this);
			}
		}
		public SessionWindow ParentSessionWindow;
		private MainWindow MainWindow;
		/// <summary>
		/// Hooks the textbox's listener to this window, so RCTextBox reports edits and formatting
		/// through the IRCTextBoxListener methods below.
		/// </summary>
		public NotesPage()
		{
			InitializeComponent();
			DocumentRichTextBox.rcListener = this;
			this.Loaded += new RoutedEventHandler(NotesPage_Loaded);
			this.MainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
			LocationAndSizeTrackingTimer = new DispatcherTimer();
			LocationAndSizeTrackingTimer.Interval = new TimeSpan(0, 0, 3);
			LocationAndSizeTrackingTimer.Tick += new EventHandler(LocationAndSizeTrackingTimer_Tick);
			// Adds 62 sizes, 10 through 71. Key and value are both the point size, so
			// SelectedValue is a double, and 15 picks the default entry.
			for (int i = 10; i < 72; i++)
			{
				NotesWindowFontSize.Items.Add(new KeyValuePair<double, double>(i, i));
			}
			NotesWindowFontSize.SelectedValue = 15d;
		}
		/// <summary>
		/// Resets the default size and asks SessionController for the local document. It then
		/// restores the saved position only when the saved top-left point lies inside the working
		/// area of some screen. The first such screen is used, and the saved height is applied only
		/// if it fits that screen's working-area height.
		/// </summary>
		private void NotesPage_Loaded(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("NotesPage_Loaded", SlingshotLog.Level.Information);
			this.Width = NOTESWIDTH;
			this.Height = NOTESHEIGHT;
			SessionController.RequestLocalDocument();
			Console.WriteLine(SlingshotSettings.NotesWindowLeft);
			Console.WriteLine(SlingshotSettings.NotesWindowTop);
			Console.WriteLine(SlingshotSettings.NotesWindowHeight);

			// Retrive saved position of windows
			if ((SlingshotSettings.NotesWindowTop != null && !Double.IsNaN(Convert.ToDouble(SlingshotSettings.NotesWindowTop)))
				&& ((SlingshotSettings.NotesWindowLeft != null && !Double.IsNaN(Convert.ToDouble(SlingshotSettings.NotesWindowLeft)))))
			{
				SlingshotLog.WriteLine("Check if Notes window can be put in last saved position", SlingshotLog.Level.Debug);
				// Screens are tested in the order Windows Forms returns them, and the loop stops
				// at the first match.
				List<System.Windows.Forms.Screen> screens = System.Windows.Forms.Screen.AllScreens.ToList<System.Windows.Forms.Screen>();
				foreach (System.Windows.Forms.Screen screen in screens)
				{
					var rect = screen.WorkingArea;

					// Check if window new top position is within screen bounds
					if (SlingshotSettings.NotesWindowTop >= screen.WorkingArea.Top && SlingshotSettings.NotesWindowTop != null &&
						SlingshotSettings.NotesWindowTop <= screen.WorkingArea.Bottom && SlingshotSettings.NotesWindowTop != null &&
						// Check if window new left position is within screen bounds
						SlingshotSettings.NotesWindowLeft >= screen.WorkingArea.Left && SlingshotSettings.NotesWindowLeft != null &&
						SlingshotSettings.NotesWindowLeft <= screen.WorkingArea.Right && SlingshotSettings.NotesWindowLeft != null
						)
					{
						SlingshotLog.WriteLine("Put Notes window in last saved position", SlingshotLog.Level.Debug);
						// update window position
						Top = Convert.ToDouble(SlingshotSettings.NotesWindowTop);
						Left = Convert.ToDouble(SlingshotSettings.NotesWindowLeft);

						// check if main window can support the last saved size
						if (SlingshotSettings.NotesWindowHeight != null && !Convert.ToDouble(SlingshotSettings.NotesWindowHeight).Equals(Double.NaN))
						{
							SlingshotLog.WriteLine("Check if Notes window can be set to the last height", SlingshotLog.Level.Debug);
							if (SlingshotSettings.NotesWindowHeight <= screen.WorkingArea.Height && SlingshotSettings.NotesWindowHeight != null)
							{
								// Update window size
								SlingshotLog.WriteLine("Put Notes window in last saved size", SlingshotLog.Level.Debug);
								this.Height = Convert.ToDouble(SlingshotSettings.NotesWindowHeight);
							}
						}
						break;
					}
				}


			}
		}
		
		/// <summary>
		/// Cancelling keeps the window instance alive, so the session can show it again with its
		/// document and listener registration intact; it is only hidden.
		/// </summary>
		private void NotesPage_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			ParentSessionWindow.NotesButton.IsEnabled = false;
			this.Visibility = System.Windows.Visibility.Hidden;
			SlingshotLog.WriteLine("SessionWindow_Closed", SlingshotLog.Level.Information);

			ParentSessionWindow.NotesButton.IsEnabled = true;
		}
		/// <summary>
		/// Runs only when a close is not cancelled; it removes the window from the app's
		/// open-window list and re-enables the session's Notes button.
		/// </summary>
		private void NotesPage_Closed(object sender, EventArgs e)
		{
			SlingshotAppWindow.RemoveFromOpenWindows(this);
			ParentSessionWindow.NotesButton.IsEnabled = true;
		}
		/// <summary>
		/// Walks forward over insertion positions from startPointer, counting one step for every
		/// move whether the position is text or an element boundary. It stops at ContentEnd or when
		/// no next position exists, in which case it returns null. Because the loop runs while
		/// currentOffset &lt;= charOffset, charOffset 2 takes three moves: 0→1, 1→2 and 2→3.
		/// </summary>
		public TextPointer GetPointerFromCharOffset(int charOffset, TextPointer startPointer, FlowDocument document)
		{
			TextPointer currentPointer = startPointer;
			if (charOffset == 0) return currentPointer;
			TextPointer nextPointer = currentPointer;
			int currentOffset = 0;
			while (nextPointer != null && currentOffset <= charOffset)
			{
				if (nextPointer.CompareTo(document.ContentEnd) == 0)
					return nextPointer;
				if (nextPointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
				{
					nextPointer = nextPointer.GetNextInsertionPosition(LogicalDirection.Forward);
					currentOffset++;
				}
				else
				{
					nextPointer = nextPointer.GetNextInsertionPosition(LogicalDirection.Forward);
					currentOffset++;
				}
			}
			return nextPointer;
		}
		/// <summary>
		/// Copies the string's UTF-16 code units byte for byte into a buffer exactly Length*2 long,
		/// then converts them to ASCII. Encoding.ASCII replaces each character above 127 with '?',
		/// so "é" reaches ApplyMemoryStream as '?'. A null document throws here.
		/// </summary>
		void DocumentContentUpdate(string document)
		{
			byte[] unicodeBytes = new byte[document.Length * 2];
			Buffer.BlockCopy(document.ToCharArray(), 0, unicodeBytes, 0, unicodeBytes.Length);
			byte[] asciiBytes = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, unicodeBytes);
			MemoryStream asciiMemoryStream = new MemoryStream(asciiBytes);
			DocumentRichTextBox.ApplyMemoryStream(asciiMemoryStream);
		}

		#region IDocumentListener
		/// <summary>
		/// Ignored until the window has loaded; the JSON is parsed by RCChange and applied as one
		/// revision.
		/// </summary>
		public void DidReceiveDocumentRevision(Session session, string json)
		{
			if (IsLoaded == false) 
				return;

			RCChange change = new RCChange(json);
			DocumentRichTextBox.ApplyRevision(change);
		}
		/// <summary>
		/// Replaces the whole document. Local change capture is switched off first, so loading the
		/// text does not queue edits back to the session.
		/// </summary>
		public void DidReceiveDocumentCurrentDocument(Session session, string contentChange, UInt32 atLocation, UInt32 withLength)
		{
			if (IsLoaded == false) return;
			isAcceptingChanges = false;
			try
			{
				contentChange = Regex.Unescape(contentChange);
			}
			catch (Exception)
			{
			}
			currentDocument = contentChange;

			DocumentContentUpdate(currentDocument);
			
			// Start accepting changes from the user 
			isAcceptingChanges = true;
		}
		/// <summary>
		/// Inserts remote text at the given location. Unlike the other handlers it does not wait
		/// for the window to load; any exception from building or applying the change is logged at
		/// debug level and dropped.
		/// </summary>
		public void DidReceiveDocumentContentChangeAppend(Session session, string contentChange, UInt32 atLocation, UInt32 withLength)
		{
			try
			{
				RCRange range = new RCRange((int)atLocation, (int)withLength);
				RCChange change = new RCChange(RCChangeType.ChangeTypeAdd, range, contentChange);
				DocumentRichTextBox.ApplyRevision(change);
			}
			catch (Exception e)
			{
				SlingshotLog.WriteLine("this exception: " + (e.InnerException != null ? e.InnerException : e).ToString(), SlingshotLog.Level.Debug);
			}
		}
		/// <summary>
		/// Removal carries empty content, and only the range decides what RCTextBox deletes; the
		/// parent session window is alerted when one is set.
		/// </summary>
		public void DidReceiveDocumentContentChangeDelete(Session session, UInt32 atLocation, UInt32 withLength)
		{
			RCRange range = new RCRange((int)atLocation, (int)withLength);
			RCChange change = new RCChange(RCChangeType.ChangeTypeRemove, range, "");
			DocumentRichTextBox.ApplyRevision(change);
			if (ParentSessionWindow != null)
				ParentSessionWindow.SetAlertFromWindows(this);
		}
		/// <summary>
		/// The range gives the text to replace and contentChange the new text; the change is
		/// applied even before the window loads.
		/// </summary>
		public void DidReceiveDocumentContentChangeReplace(Session session, string contentChange, UInt32 atLocation, UInt32 withLength)
		{
			RCRange range = new RCRange((int)atLocation, (int)withLength);
			RCChange change = new RCChange(RCChangeType.ChangeTypeReplace, range, contentChange);
			DocumentRichTextBox.ApplyRevision(change);
			if (ParentSessionWindow != null)
				ParentSessionWindow.SetAlertFromWindows(this);
		}

		/// <summary>
		/// Remote formatting is applied only after load, to the range given by location and length,
		/// and then the parent session window is alerted.
		/// </summary>
		public void DidReceiveDocumentFormatChangeBold(Session session, bool isBold, UInt32 atLocation, UInt32 withLength)
		{
			if (IsLoaded == false) return;
			RCRange range = new RCRange((int)atLocation, (int)withLength);
			DocumentRichTextBox.ApplyBoldFormatChange(isBold, range);

			ParentSessionWindow.SetAlertFromWindows(this);
		}
		public void DidReceiveDocumentFormatChangeItalic(Session session, bool isItalic, UInt32 atLocation, UInt32 withLength)
		{
			if (IsLoaded == false) return;
			RCRange range = new RCRange((int)atLocation, (int)withLength);
			DocumentRichTextBox.ApplyItalicFormatChange(isItalic, range);
			if (ParentSessionWindow != null)
				ParentSessionWindow.SetAlertFromWindows(this);
		}
		public void DidReceiveDocumentFormatChangeUnderline(Session session, bool isUnderline, UInt32 atLocation, UInt32 withLength)
		{
			if (IsLoaded == false) return;
			RCRange range = new RCRange((int)atLocation, (int)withLength);
			DocumentRichTextBox.ApplyUnderlineFormatChange(isUnderline, range);
			if (ParentSessionWindow != null) ParentSessionWindow.SetAlertFromWindows(this);
		}
		#endregion

		#region RCTextBoxListener
		/// <summary>
		/// Forwards edits reported by RCTextBox straight to the session, bypassing the timer queue;
		/// int locations and lengths are cast to UInt32 unchanged.
		/// </summary>
		public void TextBoxDidChangeText(RCTextBox textBox, RCChange change)
		{
			if (change.changeType == RCChangeType.ChangeTypeAdd)
			{
				SessionController.DocumentChangeAppend(session, change.contentChange, (UInt32)change.range.Location, (UInt32)change.range.Length);
			}
			else if (change.changeType == RCChangeType.ChangeTypeRemove)
			{
				SessionController.DocumentChangeDelete(session, (UInt32)change.range.Location, (UInt32)change.range.Length);
			}
			else if (change.changeType == RCChangeType.ChangeTypeReplace)
			{
				SessionController.DocumentChangeReplace(session, change.contentChange, (UInt32)change.range.Location, (UInt32)change.range.Length);
			}
		}
		/// <summary>
		/// Mirrors the formatting at the current selection onto the toolbar toggles, so the buttons
		/// show the state of the text under the caret.
		/// </summary>
		public void SelectionDidChangeWithFormat(RCTextBox textBox, bool isBold, bool isItalic, bool isUnderline)
		{
			BoldButton.IsChecked = isBold;
			ItalicButton.IsChecked = isItalic;
			UnderlineButton.IsChecked = isUnderline;
		}
		/// <summary>
		/// Sends all three flags together for the range, so the session receives the range's full
		/// bold, italic and underline state.
		/// </summary>
		public void FormatDidChangeWithRange(RCTextBox textBox, RCRange range, bool isBold, bool isItalic, bool isUnderline)
		{
			SlingshotLog.WriteLine("format change range: " + range.ToString() + " Bold: " + isBold + " Italic: " + isItalic + " Underline: " + isUnderline, SlingshotLog.Level.Debug);
			SessionController.DocumentFormatChange(session, isBold, isItalic, isUnderline, (UInt32)range.Location, (UInt32)range.Length);
		}
		/// <summary>
		/// With no range, this sets the formatting for text typed next.
		/// </summary>
		public void TypingAttributesDidChange(RCTextBox textBox, bool isBold, bool isItalic, bool isUnderline)
		{
			SessionController.DocumentFormatSetFormat(session, isBold, isItalic, isUnderline);
		}
		#endregion

		#region Actions
		/// <summary>
		/// Focus returns to the textbox so the toggle acts on its selection. Casting IsChecked to
		/// bool throws if the button is ever in its null (indeterminate) state.
		/// </summary>
		void ToggleBold_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("ToggleBold_Click", SlingshotLog.Level.Information);
			DocumentRichTextBox.Focus();
			bool isBold = (bool)BoldButton.IsChecked;
			DocumentRichTextBox.ToggleSelectionBold(isBold);
		}
		void ToggleItalic_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("ToggleItalic_Click", SlingshotLog.Level.Information);

			DocumentRichTextBox.Focus();
			bool isItalic = (bool)ItalicButton.IsChecked;
			DocumentRichTextBox.ToggleSelectionItalic(isItalic);
		}

		void ToggleUnderline_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("ToggleUnderline_Click", SlingshotLog.Level.Information);

			DocumentRichTextBox.Focus();
			bool isUnderline = (bool)UnderlineButton.IsChecked;
			DocumentRichTextBox.ToggleSelectionUnderline(isUnderline);
		}
		/// <summary>
		/// Counts non-overlapping matches by jumping past each one; for example, "\n" in "\r\n\r\n"
		/// gives 2. The pattern must not be empty, because an empty pattern matches at the same
		/// position forever.
		/// </summary>
		uint FindCountOfPattern(string pattern, string inDocument)
		{
			int pos = 0;
			uint count = 0;
			while ((pos = inDocument.IndexOf(pattern, pos)) != -1)
			{
				pos += pattern.Length;
				count++;
			}
			return count;
		}
		/// <summary>
		/// Turns each WPF text change into a queued Change. Offsets here are TextPointer symbol
		/// offsets, which also count element boundaries, so they are adjusted before being sent.
		/// The added text is read between the change's offset and offset plus AddedLength. Every
		/// event then restarts the 3-second send timer.
		/// </summary>
		private void DocumentRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (isAcceptingChanges == false) return;
			if (e.Changes == null || e.Changes.Count == 0) return;
			if (sender is RichTextBox == false) return;

			var rich = (RichTextBox)sender;
			SlingshotLog.WriteLine("Number of changes: " + e.Changes.Count.ToString(), SlingshotLog.Level.Debug);

			foreach (var change in e.Changes.ToList())
			{
				bool isSpecialNewLine = false;

				var range = rich.Document.ContentStart;
				var start = range.GetPositionAtOffset(change.Offset);
				var end = range.GetPositionAtOffset(change.Offset + change.AddedLength);
				string contentChange = new TextRange(start, end).Text;
				string contentChangeUTF8 = new TextRange(start, end).Text;
				int utf8Length = utf8.GetByteCount(contentChangeUTF8);
				SlingshotLog.WriteLine("Added len: " + change.AddedLength.ToString() + " Removed Length: " + change.RemovedLength.ToString() +  " Offset: " + change.Offset.ToString(), SlingshotLog.Level.Debug);
				
				
				// Check if this change is the addition of new paragraph.
				// If so use '\n' as the contentChange and not '\r\n' 
				if (contentChange.EndsWith("\r\n") == true)
				{
					if ("\r\n".Equals(contentChange) == true)
					{
						isSpecialNewLine = true;
					}
					contentChange = contentChange.Substring(0, contentChange.Length - 2);
					contentChangeUTF8 = contentChange;
					utf8Length = utf8.GetByteCount(contentChangeUTF8);
				}
				// Check if this change is the addition of new paragraph.
				// If so use '\n' as the contentChange and not '\r\n' 
				if ("\r\n".Equals(contentChange) == true)
				{
					isSpecialNewLine = true;
				}
				if (isSpecialNewLine)
				{
					SlingshotLog.WriteLine("This is a Special New Line!", SlingshotLog.Level.Debug);
				}
				// Because && binds tighter than ||, this is true when the lengths are equal
				// (including both zero) or when both are nonzero. Such changes are queued as a
				// replace, unless they are a special newline, which falls through to the add path.
				if ((change.AddedLength == change.RemovedLength)
					|| (change.AddedLength > change.RemovedLength) && (change.RemovedLength != 0)
					|| (change.AddedLength < change.RemovedLength) && (change.AddedLength != 0))
				{
					if (isSpecialNewLine == false)
					{
						// Location is the offset minus 2, then minus one more than the count of
						// \n, \r and \t before the change, never going below zero. For offset 10
						// with preceding text "ab\r\ncd": 10-2=8, two matches, 8-3=5.
						UInt32 location = (UInt32)change.Offset;
						location -= Math.Min(location, 2u);

						string preText = new TextRange(range, start).Text;
						UInt32 countOfAdditions = 0;
						countOfAdditions += FindCountOfPattern("\n", preText);
						countOfAdditions += FindCountOfPattern("\r", preText);
						countOfAdditions += FindCountOfPattern("\t", preText);
						location -= Math.Min(location, (countOfAdditions != 0) ? countOfAdditions + 1 : countOfAdditions);

						// Sends RemovedLength as the length unless it equals the new text's
						// length, in which case AddedLength is sent. For example, removed 1 and
						// added "abcd" sends 1.
						globalChangesList.Add(new Change(ChangeType.ChangeTypeReplace, location, (uint)(change.RemovedLength != contentChange.Length ? change.RemovedLength : change.AddedLength), contentChange));
						continue;
					}
				}
				// Add path: there is new text, or it is a paragraph break. The location is the
				// UTF-8 byte count of the preceding text minus its '\r' count; for "ab\r\ncd" that
				// is 6-1=5.
				if ((utf8Length > 0) || isSpecialNewLine)
				{
					string textBeforeChange = new TextRange(range, start).Text;
					string textBeforeChangeD = new TextRange(range, start).Text;

					SlingshotLog.WriteLine("Text Before Change: " + textBeforeChange + " Length: " + textBeforeChange.Length, SlingshotLog.Level.Debug);
					SlingshotLog.WriteLine("Content Change: " + contentChange + " Length: " + utf8Length.ToString(), SlingshotLog.Level.Debug);

					UInt32 addLocation = 0;
					UInt32 countOfAdditions = 0;
					countOfAdditions += FindCountOfPattern("\r", textBeforeChange);
					SlingshotLog.WriteLine("Count Patterns: " + countOfAdditions.ToString(), SlingshotLog.Level.Debug);
					int preUTF8 = utf8.GetByteCount(textBeforeChangeD);
					addLocation = (uint)preUTF8;
					addLocation -= countOfAdditions;
					SlingshotLog.WriteLine("UTF8 pre length: " + preUTF8.ToString(), SlingshotLog.Level.Debug);

					UInt32 addingLength = (UInt32)(contentChange.Length + 1);
					// A paragraph break is sent as the single character "\n". The length sent with
					// an add is 0 in both branches.
					if(isSpecialNewLine)
					{
						contentChange = "\n";
						addingLength = 0;
					}
					else
					{
						addingLength = 0;
					}
					globalChangesList.Add(new Change(ChangeType.ChangeTypeAdd, addLocation, addingLength, contentChange));

				}
				else if (change.RemovedLength > 0)
				{
					//Remove case
					UInt32 location = (UInt32)change.Offset;
					location -= Math.Min(location, 2u);

					string preText = new TextRange(range, start).Text;
					UInt32 countOfAdditions = 0;
					countOfAdditions += FindCountOfPattern("\n", preText);
					countOfAdditions += FindCountOfPattern("\r", preText);
					countOfAdditions += FindCountOfPattern("\t", preText);
					location -= Math.Min(location, (countOfAdditions != 0) ? countOfAdditions + 1 : countOfAdditions);

					globalChangesList.Add(new Change(ChangeType.ChangeTypeRemove, location, (uint)change.RemovedLength, null));
				}
			}
			if (dispatcherTimer.IsEnabled)
			{
				dispatcherTimer.Stop();
			}
			// The handler is removed and then re-added so that one restart never leaves two
			// subscriptions, which would send the queue twice. Stopping and starting resets the
			// 3-second countdown.
			dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
			dispatcherTimer.Tick -= new EventHandler(DocumentShouldSend);
			dispatcherTimer.Tick += new EventHandler(DocumentShouldSend);
			dispatcherTimer.Tag = globalChangesList;
			dispatcherTimer.Start();
		}

		/// <summary>
		/// Sends every queued change in order, then clears the shared list and stops the timer, so
		/// each burst of edits is sent once.
		/// </summary>
		private void DocumentShouldSend(object sender, EventArgs e)
		{
			DispatcherTimer thisDispatcher = (DispatcherTimer)sender;
			List<Change> changeList = (List<Change>)thisDispatcher.Tag;
			foreach(Change change in changeList)
			{
				if (change.changeType == ChangeType.ChangeTypeAdd)
				{
					SessionController.DocumentChangeAppend(session, change.contentChange, change.location, change.length);
				}
				else if (change.changeType == ChangeType.ChangeTypeRemove)
				{
					SessionController.DocumentChangeDelete(session, change.location, change.length);
				}
				else if (change.changeType == ChangeType.ChangeTypeReplace)
				{
				   SessionController.DocumentChangeReplace(session, change.contentChange, change.location , change.length);
				}
			}
			changeList.Clear();
			thisDispatcher.Stop();
		}
		private void DocumentRichTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (isAcceptingChanges == false) return;

		}

		#endregion

		/// <summary>
		/// Only after load, each resize restarts the countdown, so the settings are saved once the
		/// window has been still for 3 seconds.
		/// </summary>
		private void NotesWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (this.IsLoaded)
			{
				LocationAndSizeTrackingTimer.Stop();
				LocationAndSizeTrackingTimer.Start();
			}
		}

		private void NotesWindow_LocationChanged(object sender, EventArgs e)
		{
			if (this.IsLoaded)
			{
				LocationAndSizeTrackingTimer.Stop();
				LocationAndSizeTrackingTimer.Start();
			}
		}

		/// <summary>
		/// Applies the chosen size to the current selection only; the rest of the document keeps
		/// its sizes.
		/// </summary>
		void NotesWindowFontSize_SelectedIndexChanged(object send, System.EventArgs e)
		{
			if (NotesWindowFontSize.SelectedItem != null)
			{
				DocumentRichTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, NotesWindowFontSize.SelectedValue);
			}
		}
		/// <summary>
		/// Stops first so the save runs once per burst; width is not stored, and Loaded always
		/// resets width to NOTESWIDTH.
		/// </summary>
		private void LocationAndSizeTrackingTimer_Tick(object sender, EventArgs e)
		{
			LocationAndSizeTrackingTimer.Stop();
			// Update window position
			SlingshotSettings.NotesWindowTop = Top;
			SlingshotSettings.NotesWindowLeft = Left;
			SlingshotSettings.NotesWindowHeight = Height;
			SlingshotSettings.Save();
		}

		#region File Menu
		/// <summary>
		/// With a selection, it sends a bold toggle for the selected range, using the same location
		/// arithmetic as the text-change handler. The subtraction is skipped if it would go
		/// negative: a selection at offset 10 after "ab\r\ncd" gives 8 and then 5. With no
		/// selection, it sets the typing format to bold only, clearing italic and underline.
		/// </summary>
		void BoldButton_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("BoldButton_Click", SlingshotLog.Level.Information);
			UInt32 newLocation = 0;
			UInt32 selectionLength = 0;

			RichTextBox richTextBox = DocumentRichTextBox;
			TextSelection textRange = richTextBox.Selection;

			if (textRange != null && !textRange.IsEmpty)
			{
				TextPointer start = richTextBox.Document.ContentStart;
				TextPointer selectionStart = textRange.Start;
				TextPointer selectionEnd = textRange.End;

				int selectionStartOffset = start.GetOffsetToPosition(selectionStart);
				string preText = (new TextRange(start, selectionStart)).Text;
				string selectedText = (new TextRange(selectionStart, selectionEnd)).Text;
				selectionLength = (UInt32)selectedText.Length;
				newLocation = (UInt32)(selectionStartOffset - 2);
				UInt32 countOfAdditions = 0;
				countOfAdditions += FindCountOfPattern("\n", preText);
				countOfAdditions += FindCountOfPattern("\r", preText);
				countOfAdditions += FindCountOfPattern("\t", preText);
				if ((int)newLocation - (countOfAdditions + 1) >= 0)
				{
					newLocation = newLocation - (countOfAdditions + 1);
				}
				SessionController.DocumentFormatBoldToggle(session, true, newLocation, selectionLength);
			}
			else
			{
				SessionController.DocumentFormatSetFormat(session, true, false, false);
			}
		}

		/// <summary>
		/// Same range arithmetic as the bold click. With no selection, the typing format becomes
		/// italic only.
		/// </summary>
		void ItalicButton_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("ItalicButton_Click", SlingshotLog.Level.Information);
			UInt32 newLocation = 0;
			UInt32 selectionLength = 0;
			RichTextBox richTextBox = DocumentRichTextBox;
			TextSelection textRange = richTextBox.Selection;

			if (textRange != null && !textRange.IsEmpty)
			{
				TextPointer start = richTextBox.Document.ContentStart;
				TextPointer selectionStart = textRange.Start;
				TextPointer selectionEnd = textRange.End;

				int selectionStartOffset = start.GetOffsetToPosition(selectionStart);
				string preText = (new TextRange(start, selectionStart)).Text;
				string selectedText = (new TextRange(selectionStart, selectionEnd)).Text;
				selectionLength = (UInt32)selectedText.Length;
				newLocation = (UInt32)(selectionStartOffset - 2);

				UInt32 countOfAdditions = 0;
				countOfAdditions += FindCountOfPattern("\n", preText);
				countOfAdditions += FindCountOfPattern("\r", preText);
				countOfAdditions += FindCountOfPattern("\t", preText);
				if ((int)newLocation - (countOfAdditions+1) >= 0)
				{
					newLocation = newLocation - (countOfAdditions+1);
				}
				SessionController.DocumentFormatItalicToggle(session, true, newLocation, selectionLength);
			}
			else
			{
				SessionController.DocumentFormatSetFormat(session, false, true, false);
			}
		}

		/// <summary>
		/// Same range arithmetic as the bold click. With no selection, the typing format becomes
		/// underline only.
		/// </summary>
		void UnderlineButton_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("UnderlineButton_Click", SlingshotLog.Level.Information);
			UInt32 newLocation = 0;
			UInt32 selectionLength = 0;
			RichTextBox richTextBox = DocumentRichTextBox;
			TextSelection textRange = richTextBox.Selection;

			if (textRange != null && !textRange.IsEmpty)
			{
				TextPointer start = richTextBox.Document.ContentStart;
				TextPointer selectionStart = textRange.Start;
				TextPointer selectionEnd = textRange.End;

				int selectionStartOffset = start.GetOffsetToPosition(selectionStart);
				string preText = (new TextRange(start, selectionStart)).Text;
				string selectedText = (new TextRange(selectionStart, selectionEnd)).Text;
				selectionLength = (UInt32)selectedText.Length;
				newLocation = (UInt32)(selectionStartOffset - 2);
				UInt32 countOfAdditions = 0;
				countOfAdditions += FindCountOfPattern("\n", preText);
				countOfAdditions += FindCountOfPattern("\r", preText);
				countOfAdditions += FindCountOfPattern("\t", preText);
				if ((int)newLocation - (countOfAdditions + 1) >= 0)
				{
					newLocation = newLocation - (countOfAdditions + 1);
				}
				SessionController.DocumentFormatUnderlineToggle(session, true, newLocation, selectionLength);
			}
			else
			{
				SessionController.DocumentFormatSetFormat(session, false, false, true);
			}
		}

		/// <summary>
		/// Suggests the upper-cased session ID plus a suffix as the file name, offers only RTF, and
		/// writes the file only when the dialog returns true.
		/// </summary>
		void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("ButtonSave_Click", SlingshotLog.Level.Information);
			Microsoft.Win32.SaveFileDialog saveFile = new SaveFileDialog();
			saveFile.FileName = session.sessionID.ToUpper() + "-MeetingMinutes";
			saveFile.DefaultExt = "*.rtf";
			saveFile.Filter = "RTF Files|*.rtf";
			bool? retbool = saveFile.ShowDialog();
			if (retbool == true)
			{
					string file = saveFile.FileName;
					SlingshotLog.WriteLine("Save file: " + file, SlingshotLog.Level.Debug);
					DocumentRichTextBox.SaveFile(file);
				
			}

		}
		/// <summary>
		/// Pastes from the clipboard at the caret; the resulting TextChanged queues the pasted text
		/// like typed text.
		/// </summary>
		void ButtonPaste_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("ButtonEmail_Click", SlingshotLog.Level.Information);
			DocumentRichTextBox.Paste();
		}

		/// <summary>
		/// Selects the whole document and copies it to the clipboard; the selection is left
		/// covering everything.
		/// </summary>
		void ButtonEmail_Click(object sender, RoutedEventArgs e)
		{
			SlingshotLog.WriteLine("ButtonEmail_Click", SlingshotLog.Level.Information);
			DocumentRichTextBox.SelectAll();
			DocumentRichTextBox.Copy();
		}
		#endregion
		#region format Menu
		void BoldButton_Checked(object sender, RoutedEventArgs e)
		{


		}
		#endregion

		/// <summary>
		/// When participation is disabled the textbox becomes read-only, so local edits and their
		/// queued changes stop.
		/// </summary>
		internal void EnableParticipation(bool enable)
		{
			if (enable == true)
			{
				DocumentRichTextBox.IsReadOnly = false;
			}else
			{
				DocumentRichTextBox.IsReadOnly = true;
			}
		}

		/// <summary>
		/// Kinds of local edit held in the queue, matched one-for-one to the SessionController
		/// calls in DocumentShouldSend.
		/// </summary>
		private enum ChangeType
		{
			ChangeTypeAdd,
			ChangeTypeRemove,
			ChangeTypeReplace
		}
		/// <summary>
		/// One queued local edit; its fields are readonly, and contentChange is null for removals.
		/// </summary>
		private class Change
		{
			public readonly ChangeType changeType;
			public readonly UInt32 location;
			public readonly UInt32 length;
			public readonly string contentChange = null;
			public Change(ChangeType changeType, UInt32 location, UInt32 length, string contentChange)
			{
				this.changeType = changeType;
				this.location = location;
				this.length = length;
				this.contentChange = contentChange;
			}
		}
	}
}
