/*
 * Extends the WPF RichTextBox so that local edits become small revisions and remote revisions can
 * be played back into it. Local edits are found in the TextChanged handler by comparing the
 * Document's plain text with cachedDocument, a copy refreshed after every handled change. The
 * selection recorded just before the edit by the PreviewKeyDown and SelectionChanged handlers says
 * where the edit happened, and the resulting RCChange goes to rcListener. Incoming revisions and
 * format ranges go through ApplyRevision, ApplyMemoryStream and the Apply*FormatChange methods,
 * which map character offsets to TextPointers inside BeginChange/EndChange so that the handlers
 * skip them. Text-change offsets count the plain text with every carriage return removed.
 */
namespace SlingshotWPF.Code.Layout
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;

    /// <summary>
    /// Holds one baseline copy (cachedDocument) and one pre-edit selection (lastSelectionRange).
    /// Every reported local edit and every applied revision ends by recopying the Document into
    /// cachedDocument, so the next diff starts from the current text.
    /// </summary>
    public class RCTextBox : RichTextBox
    {

        #region Public Types and Data

        /// <summary>
        /// ValidateChanges returns at once while this is 0; any other value turns on its
        /// replay-and-compare debug check.
        /// </summary>
        public int shouldTest = 0;

        public UTF8Encoding utf8 = new UTF8Encoding();

        /// <summary>
        /// Receives text, format, selection and typing-attribute notifications; every call site
        /// checks it for null first, so leaving it unset just drops them.
        /// </summary>
        public IRCTextBoxListener rcListener { get; set; }

        /// <summary>
        /// Copy of the Document whose Text is the baseline for the next diff. It starts with no
        /// blocks, so its text is empty until the first sync, and UpdateSyncedDocument rebuilds it
        /// wholesale rather than editing it.
        /// </summary>
        public FlowDocument cachedDocument = new FlowDocument();

        public TextSelection lastSelection;


        #endregion

        #region Public Methods

        public RCTextBox()
        {

            // The paste handler only rewrites the clipboard as plain text; the paste event's
            // arguments are left unmodified.
            DataObject.AddPastingHandler(this, MyPasteCommand);

            this.TextChanged += new TextChangedEventHandler(DocumentRichTextBox_TextChanged);
            this.SelectionChanged += new RoutedEventHandler(RichTextBox1_SelectionChanged);
            // KeyUp, not KeyDown, is routed to editor_KeyDown, so its Ctrl+B/I/U check runs after
            // the box has already handled the key.
            this.KeyUp += new System.Windows.Input.KeyEventHandler(editor_KeyDown);
            // PreviewKeyDown runs before a key edits the text, so it can capture the selection
            // that the TextChanged diff needs.
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(RCTextBox_PreviewKeyDown);
        }

        /// <summary>
        /// Writes the whole Document as RTF; FileMode.Create replaces any existing file at path.
        /// </summary>
        public void SaveFile(string path)
        {
            TextRange tr = new TextRange(this.Document.ContentStart, this.Document.ContentEnd);
            // open a new file.
            FileStream fs = new FileStream(path, FileMode.Create);
            // save the richtextbox content as a RTF file
            tr.Save(fs, DataFormats.Rtf);
            fs.Close();
        }

        /// <summary>
        /// Steps forward one insertion position at a time, at most charOffset + 1 times because
        /// count runs from 0 to charOffset, and stops early at ContentEnd or a null pointer. Text
        /// and element-end steps add one to actualChars, and each element end also adds two to the
        /// amount subtracted at the end, so it nets minus one. For example, five such steps with
        /// one element end return 5 - 2 = 3. A non-positive offset, or a span with no text, returns
        /// 0.
        /// </summary>
        private int GetCharLengthOfTextPriorToOffset(int charOffset, TextPointer startPointer, FlowDocument document)
        {
            TextPointer startPtr = startPointer;
            
            if (charOffset <= 0)
            {
                return 0;
            }

            // GetPositionAtOffset counts symbols, element tags included, not characters; this
            // range is only used to bail out when that span holds no text.
            TextRange range = new TextRange(startPointer, startPointer.GetPositionAtOffset(charOffset));
   
            if (range.Text.Length == 0)
            {
                return 0; // text not found
            }

            TextPointer navigator = startPtr;
            int count = 0;
            int actualChars = 0;
            int numberOfElementEnds = 0;

            while (navigator != null && count <= charOffset)
            {
                if (navigator.CompareTo(document.ContentEnd) == 0)
                {
                    break;
                }
                TextPointerContext ctx = navigator.GetPointerContext(LogicalDirection.Forward);

                if (ctx == TextPointerContext.Text || ctx == TextPointerContext.ElementEnd)
                {
                    count++;
                    actualChars++;
                    if (ctx == TextPointerContext.ElementEnd)
                    {
                        numberOfElementEnds += 2;
                    }
                    navigator = navigator.GetNextInsertionPosition(LogicalDirection.Forward);
                }
                else
                {
                    navigator = navigator.GetNextInsertionPosition(LogicalDirection.Forward);
                    count++;
                }
            }

            actualChars -= numberOfElementEnds;

            return actualChars;
        }

        
        /// <summary>
        /// Maps an offset to a pointer by stepping over insertion positions from startPointer.
        /// Text, element-end and other contexts each cost one step, and the loop runs while count
        /// &lt;= charOffset, so charOffset 3 takes four steps. Returns startPointer for 0, a
        /// pointer equal to ContentEnd if the walk gets there, and null if GetNextInsertionPosition
        /// runs out first; callers handle the null as running past the end.
        /// </summary>
        public TextPointer GetPointerFromCharOffset(int charOffset, TextPointer startPointer, FlowDocument document)
        {
            TextPointer startPtr = startPointer;

            if (charOffset == 0)
            {
                return startPtr;
            }

            TextPointer navigator = startPtr;
            int count = 0;

            while (navigator != null && count <= charOffset)
            {
                if (navigator.CompareTo(document.ContentEnd) == 0)
                {
                    return navigator;
                }

                TextPointerContext ctx = navigator.GetPointerContext(LogicalDirection.Forward);
                if (ctx == TextPointerContext.Text)
                {
                    navigator = navigator.GetNextInsertionPosition(LogicalDirection.Forward);
                    count++;
                }
                else if (ctx == TextPointerContext.ElementEnd)
                {
                    navigator = navigator.GetNextInsertionPosition(LogicalDirection.Forward);
                    count++;
                }
                else
                {
                    navigator = navigator.GetNextInsertionPosition(LogicalDirection.Forward);
                    count++;
                }
            }

            return navigator;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Appends a copy of from's whole content, formatting included, at the end of to by
        /// round-tripping it through a XamlPackage stream. What to already held is kept, so callers
        /// wanting an exact copy clear its Blocks first. Any exception is logged at Debug level and
        /// swallowed.
        /// </summary>
        public static void AddDocument(FlowDocument from, FlowDocument to)
        {
            try
            {
                TextRange tr = new TextRange(from.ContentStart, from.ContentEnd);        
                using (MemoryStream ms = new MemoryStream())
                {
                    XamlWriter.Save(tr, ms);
                    // only the package is loaded: it replaces the plain XAML and is read from its start
                    ms.SetLength(0);
                    tr.Save(ms, DataFormats.XamlPackage);
                    ms.Seek(0, SeekOrigin.Begin);
                    // An empty range at to.ContentEnd makes Load insert the package there instead
                    // of replacing existing content.
                    TextRange range = new TextRange(to.ContentEnd, to.ContentEnd);
                    range.Load(ms, DataFormats.XamlPackage);
                }
            }
            catch (Exception e)
            {
                SlingshotLog.WriteLine("Exception At add document: " + e.Message, SlingshotLog.Level.Debug);
            }
   
        }

        /// <summary>
        /// Counts non-overlapping occurrences, resuming the search just past each match; for
        /// example, "a\n\nb" with "\n" gives 2.
        /// </summary>
        int FindCountOfPattern(string pattern, string inDocument)
        {
            int index = 0;
            int count = 0;

            while ((index = inDocument.IndexOf(pattern, index)) != -1)
            {
                index += pattern.Length;
                count++;
            }
            return count;
        }

        // Our delegate functions
        private void MyPasteCommand(object sender, DataObjectEventArgs e)
        {
            // Replaces the clipboard's contents with their plain-text form.
            var text = Clipboard.GetText();
            Clipboard.SetText(text, TextDataFormat.Text);
        }

        /// <summary>
        /// Reports a formatting change as a location and a length. The location is the length of
        /// the text before changeStart minus its "\n" and "\t" characters, clamped at 0; the length
        /// is the formatted range's text length. For example, preceding text "Hi\r\nthere" has
        /// length 9 and one "\n", which gives location 8. The flags come from GetFormatForRange
        /// over the whole range.
        /// </summary>
        private void InformDelegateOfFormatChange(TextRange textRange, TextPointer changeStart, TextPointer changeEnd)
        {
            bool isBold = false;
            bool isItalic = false;
            bool isUnderline = false;

            GetFormatForRange(textRange, out isBold, out isItalic, out isUnderline);

            String docString = new TextRange(Document.ContentStart, changeStart).Text;
            int docLen = docString.Length;

            //This is to deal with counting discrepancies when computing the format range start
            //The richtextbox counts new lines and tabs as container elements and adds them to the
            // text when calculating the offset.
            int countOfInvalidChars = 0;

            countOfInvalidChars = countOfInvalidChars + FindCountOfPattern("\n", docString);
            countOfInvalidChars = countOfInvalidChars + FindCountOfPattern("\t", docString);

            docLen -= countOfInvalidChars;

            if (docLen < 0)
            {
                docLen = 0;
            }



            String textString = textRange.Text;
            RCRange formattingRange = new RCRange(docLen, textString.Length);

            if (this.rcListener != null)
            {
                this.rcListener.FormatDidChangeWithRange(this, formattingRange, isBold, isItalic, isUnderline);
            }
            
        }

        /// <summary>
        /// Reports the format at the current selection as typing attributes; it is used when
        /// nothing ranged was formatted, such as a toggle on an empty selection or a Ctrl shortcut.
        /// </summary>
        private void InformDelegateOfTypingChange()
        {
            bool isBold = false;
            bool isItalic = false;
            bool isUnderline = false;

            GetFormatForRange(this.Selection, out isBold, out isItalic, out isUnderline);

            if (this.rcListener != null)
            {
                this.rcListener.TypingAttributesDidChange(this, isBold, isItalic, isUnderline);
            }
        }

        #endregion

        #region Format Text



        /// <summary>
        /// With a non-empty selection, the weight is applied to that span and reported as a ranged
        /// format change. Otherwise it is applied to the empty selection, which in a RichTextBox
        /// sets the weight for text typed next, and is reported as typing attributes. The italic
        /// and underline toggles below follow the same two-branch pattern.
        /// </summary>
        public void ToggleSelectionBold(bool isBold)
        {
            TextSelection slt = Selection;

            if (slt != null && slt.IsEmpty == false)
            {
                TextPointer documentStart = Document.ContentStart;
                TextPointer selectionStart = slt.Start;
                TextPointer selectionEnd = slt.End;

                documentStart.GetOffsetToPosition(selectionStart);

                String beforeText = new TextRange(documentStart, selectionStart).Text;
                String selectedText = new TextRange(selectionStart, selectionEnd).Text;
               
                TextRange range = new TextRange(selectionStart, selectionEnd);

                if (isBold == true)
                {
                    range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                }
                else
                {
                    range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                }

                this.InformDelegateOfFormatChange(range, selectionStart, selectionEnd);

                // The early return keeps the typing-attribute branch below from also running for a
                // ranged change.
                return;
            }

            if (isBold == true)
            {
                Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
            }
            else
            {
                Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
            }

            this.InformDelegateOfTypingChange();
        }

        public void ToggleSelectionItalic(bool isItalic)
        {
            TextSelection slt = Selection;

            if (slt != null && slt.IsEmpty == false)
            {
                TextPointer documentStart = Document.ContentStart;
                TextPointer selectionStart = slt.Start;
                TextPointer selectionEnd = slt.End;


                documentStart.GetOffsetToPosition(selectionStart);

                String beforeText = new TextRange(documentStart, selectionStart).Text;
                String selectedText = new TextRange(selectionStart, selectionEnd).Text;

                TextRange range = new TextRange(selectionStart, selectionEnd);

                if (isItalic == true)
                {
                    range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                }
                else
                {
                    range.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                }

                this.InformDelegateOfFormatChange(range, selectionStart, selectionEnd);

                return;
            }

            if (isItalic == true)
            {
                Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
            }
            else
            {
                Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
            }


            this.InformDelegateOfTypingChange();
        }

        public void ToggleSelectionUnderline(bool isUnderline)
        {
            TextSelection slt = Selection;

            if (slt != null && slt.IsEmpty == false)
            {
                TextPointer startParagraph = Document.ContentStart;
                TextPointer selectionStart = slt.Start;
                TextPointer selectionEnd = slt.End;


                startParagraph.GetOffsetToPosition(selectionStart);

                String beforeText = new TextRange(startParagraph, selectionStart).Text;
                String selectedText = new TextRange(selectionStart, selectionEnd).Text;

                TextRange range = new TextRange(selectionStart, selectionEnd);

                if (isUnderline == true)
                {
                    range.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                }
                else
                {
                    // Setting TextDecorations to null clears every decoration on the span, not
                    // only underline.
                    range.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                }

                this.InformDelegateOfFormatChange(range, selectionStart, selectionEnd);

                return;
            }

            if (isUnderline == true)
            {
                Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
            }
            else
            {
                Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
            }

            this.InformDelegateOfTypingChange();
        }

        /// <summary>
        /// When a property has mixed values across the range, GetPropertyValue returns
        /// DependencyProperty.UnsetValue; the casts then throw and the empty catches leave the flag
        /// false. Bold and italic are therefore reported only when the whole range has them.
        /// Underline is reported for any non-empty decoration collection, so a strikethrough or
        /// overline counts as well.
        /// </summary>
        public void GetFormatForRange(TextRange range, out bool isBold, out bool isItalic, out bool isUnderline)
        {
            bool bold = false, italic = false, underline = false;

            TextDecorationCollection decors = range.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            var fontStyle = range.GetPropertyValue(TextElement.FontStyleProperty);
            var fontWeight = range.GetPropertyValue(TextElement.FontWeightProperty);

            

            
            try
            {
                if ((FontWeight)fontWeight == FontWeights.Bold)
                {
                    bold = true;
                }
            }
            catch (Exception)
            {
                
            }

            try
            {
                if ((FontStyle)fontStyle == FontStyles.Italic)
                {
                    italic = true;
                }
            }
            catch (Exception)
            {
                
            }
            
            
            if (decors != null && decors.Count > 0)
            {
                underline = true;
            }

            isBold = bold;
            isItalic = italic;
            isUnderline = underline;
        }
        #endregion

        #region Applying Changes

        /// <summary>
        /// Because these are private and new, only calls made inside this class reach them; code
        /// holding a RichTextBox reference still calls the base versions. Each one toggles
        /// isAcceptingChanges around the base change block.
        /// </summary>
        private new void BeginChange()
        {
            base.BeginChange();
            this.isAcceptingChanges = false;
        }

        private new void EndChange()
        {
            base.EndChange();
            // The flag is restored only after base.EndChange, because the TextChanged event
            // deferred by the change block is raised inside that call and must still see false.
            this.isAcceptingChanges = true;
        }

        /// <summary>
        /// Applies a remote change to the Document and refreshes cachedDocument inside the change
        /// block. The revision is therefore not reported back, and the next local diff starts from
        /// text that already includes it.
        /// </summary>
        public void ApplyRevision(RCChange change)
        {
            this.BeginChange();
            this.ApplyChange(change, Document);
            this.UpdateSyncedDocument(null);
            this.EndChange();
        }

        /// <summary>
        /// Replaces the entire content with plain text read from memoryStream at its current
        /// position, so any formatting is lost; the cache is resynced before the block ends.
        /// </summary>
        public void ApplyMemoryStream(MemoryStream memoryStream)
        {
            this.BeginChange();

            //delete the existing text of the rich text box
            this.SelectAll();
            //stream the text on the ms into the rich text box.
            Selection.Load(memoryStream, DataFormats.Text);
            
            this.UpdateSyncedDocument(null);
            this.EndChange();
        }

        /// <summary>
        /// Maps an RCRange to a TextRange by passing its start and its start + length through
        /// GetPointerFromCharOffset; returns null when either end cannot be mapped.
        /// </summary>
        public TextRange FormatRangeWithRange(RCRange range)
        {
            TextPointer startPointer = Document.ContentStart;
            TextPointer start = GetPointerFromCharOffset(range.Location, startPointer, Document);
            TextPointer end = GetPointerFromCharOffset(range.Location + range.Length, startPointer, Document);

            if (start != null && end != null)
            {
                TextRange textRange = new TextRange(start, end);

                return textRange;

            }

            return null;
        }

        /// <summary>
        /// Applies a remote bold flag to a character range inside this class's change block. A
        /// range that cannot be mapped does nothing, and exceptions are logged rather than thrown.
        /// </summary>
        public void ApplyBoldFormatChange(bool isBold, RCRange range)
        {
            

            try
            {

                if (range.Location == 0 && range.Length == 13)
                {

                    SlingshotLog.WriteLine("RCTextBox:", SlingshotLog.Level.Debug);
                }
            
            

                this.BeginChange();

                TextRange textRange = FormatRangeWithRange(range);

                // EndChange is called before the early return so the BeginChange above is
                // balanced.
                if (textRange == null)
                {
                    this.EndChange();
                    return;
                }

                if (isBold == true)
                {
                    textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                }
                else
                {
                    textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                }

                this.EndChange();
            }
            catch (Exception e)
            {
                SlingshotLog.WriteLine("RCTextBox: Exception Occurred when Applying BOLD format change!", SlingshotLog.Level.Debug);
            }
            
        }

        /// <summary>
        /// Same flow as ApplyBoldFormatChange, applied to FontStyle.
        /// </summary>
        public void ApplyItalicFormatChange(bool isItalic, RCRange range)
        {

            try
            {
                if (range.Location == 0 && range.Length == 13)
                {
                    SlingshotLog.WriteLine("RCTextBox:", SlingshotLog.Level.Debug);
                }

               

                this.BeginChange();

                TextRange textRange = FormatRangeWithRange(range);

                if (textRange == null)
                {
                    this.EndChange();
                    return;
                }

                if (isItalic == true)
                {
                    textRange.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                }
                else
                {
                    textRange.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                }

                this.EndChange();
            }
            catch (Exception e)
            {
                SlingshotLog.WriteLine("RCTextBox: Exception Occurred when Applying ITALIC format change!", SlingshotLog.Level.Debug);
            }
            
        }


        /// <summary>
        /// Same flow again, using TextDecorations; false clears all decorations on the range.
        /// </summary>
        public void ApplyUnderlineFormatChange(bool isUnderline, RCRange range)
        {
            if (range.Location == 0 && range.Length == 13)
            {
                SlingshotLog.WriteLine("RCTextBox:", SlingshotLog.Level.Debug);
            }

            try
            {

                this.BeginChange();

                TextRange textRange = FormatRangeWithRange(range);

                if (textRange == null)
                {
                    this.EndChange();
                    return;
                }


                if (isUnderline == true)
                {
                    textRange.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                }
                else
                {
                    textRange.ApplyPropertyValue(Inline.TextDecorationsProperty, null);

                }

                this.EndChange();
            }
            catch (Exception e)
            {
                SlingshotLog.WriteLine("RCTextBox: Exception Occurred when Applying UNDERLINE format change!", SlingshotLog.Level.Debug);
            }
        }


        #endregion


        #region Change Tracking

        /// <summary>
        /// Executes one RCChange against document, which is either the live Document or the scratch
        /// copy built by ValidateChanges. Ranges are located with GetPointerFromCharOffset from
        /// document's start. The ChangeTypeCurrentDocument case always works on this box's own
        /// Document through SetString and the Apply*FormatChange methods.
        /// </summary>
        private void ApplyChange(RCChange change, FlowDocument document)
        {

            SlingshotLog.WriteLine("Applying Change: " + change.ToString(), SlingshotLog.Level.Debug);
           

            switch (change.changeType)
            {
                case RCChangeType.ChangeTypeAdd:
                    {
                        // Incoming line breaks are widened from "\n" to "\r\n" before insertion.
                        change.contentChange = change.contentChange.Replace("\n", "\r\n");


                        TextPointer start = document.ContentStart;

                        TextPointer docStart = GetPointerFromCharOffset(change.range.Location, start, document);
                        TextPointer docEnd = GetPointerFromCharOffset(change.range.Location + change.range.Length, start, document);

                        

                        TextPointer firstChangePosition = docStart;


                        // When the end offset cannot be mapped, the insertion point becomes the
                        // last insertion position before ContentEnd, which appends the text.
                        if (docEnd == null)
                        {
                            //appneding to end of the document
                            docEnd = document.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward);
                            docStart = docEnd;
                        }

                        if (docStart != null && docEnd != null)
                        {

                            TextRange textRange = new TextRange(docStart, docEnd);

                            // Setting the range's text to its own text plus the new content
                            // inserts after whatever the range covers. For the zero-length ranges
                            // built by the TextChanged handler, this is a plain insert at the
                            // start offset.
                            textRange.Text = textRange.Text + change.contentChange;

                        }
                        else
                        {

                            SlingshotLog.WriteLine("Failed to Apply Change! Appending to end", SlingshotLog.Level.Debug);

                            // Just append the text.
                            TextRange documentRange = new TextRange(Document.ContentStart, Document.ContentEnd);

                            // This fallback writes to the box's own Document, whatever document
                            // was passed in.
                            documentRange.Text = documentRange.Text + change.contentChange;

                        }
                    }
                    break;

                
                case RCChangeType.ChangeTypeReplace:
                    {
                        TextPointer start = document.ContentStart;

                        TextPointer deleteThis = GetPointerFromCharOffset(change.range.Location, start, document);
                        TextPointer deleteThisTo = GetPointerFromCharOffset(change.range.Location + change.range.Length, start, document);

                        // An end offset that cannot be mapped extends the span to the end of the
                        // document.
                        if (deleteThisTo == null)
                        {
                            deleteThisTo = document.ContentEnd;
                        }

                        if (deleteThis != null && deleteThisTo != null)
                        {




                            SlingshotLog.WriteLine("Deleting: " + new TextRange(deleteThis, deleteThisTo).Text, SlingshotLog.Level.Debug);
                            TextRange textRange = new TextRange(deleteThis, deleteThisTo);
                            // Setting Text replaces the span; contentChange is inserted as given,
                            // without the line-break widening done for adds.
                            textRange.Text = change.contentChange;
                        }
                        else
                        {
                            SlingshotLog.WriteLine("Failed to Apply Change!", SlingshotLog.Level.Debug);
                        }

                    }
                    break;
                case RCChangeType.ChangeTypeRemove:
                    {





                        TextPointer start = document.ContentStart;

                        TextPointer deleteThis = GetPointerFromCharOffset(change.range.Location, start, document);
                        TextPointer deleteThisTo = GetPointerFromCharOffset(change.range.Location + change.range.Length, start, document);

                        if (deleteThisTo == null)
                        {
                            deleteThisTo = document.ContentEnd;
                        }

                        if (deleteThis != null && deleteThisTo != null)
                        {
                            TextRange rangeDel = new TextRange(deleteThis, deleteThisTo);
                            // Setting Text to an empty string deletes the span.
                            rangeDel.Text = "";
                        }
                        else
                        {
                            SlingshotLog.WriteLine("Failed to Apply Change!", SlingshotLog.Level.Debug);
                        }

                    }
                    break;



                case RCChangeType.ChangeTypeCurrentDocument:
                    {
                        // Replaces the whole text, then switches on each format flag that is true
                        // for each listed range; no format is switched off here.
                        SetString(change.contentChange);

                        foreach (RCFormat format in change.Formats)
                        {


                            foreach (RCRange range in format.Ranges)
                            {
                                if (format.IsBold == true)
                                {
                                    ApplyBoldFormatChange(true, range);
                                }

                                if (format.IsItalic == true)
                                {
                                    ApplyItalicFormatChange(true, range);
                                }

                                if (format.IsUnderlined == true)
                                {
                                    ApplyUnderlineFormatChange(true, range);
                                }
                            }
                        }

                    }
                    break;
            }
        }

        /// <summary>
        /// A null string is ignored; otherwise all text is replaced and the cache is refreshed.
        /// </summary>
        private void SetString(string str)
        {
            if (str == null)
            {
                return;
            }

            TextRange range = new TextRange(Document.ContentStart, this.Document.ContentEnd);
            range.Text = str;

            this.UpdateSyncedDocument(null);
        }

        /// <summary>
        /// Debug check, active only when shouldTest is non-zero. It replays changes onto a fresh
        /// copy of cachedDocument and compares the result's text with the live Document, both with
        /// carriage returns removed. It must run while cachedDocument still holds the text from
        /// before those changes. It logs whether the two match and, when their lengths differ, the
        /// first mismatching index or the first extra character of the replay.
        /// </summary>
        private void ValidateChanges(List<RCChange> changes)
        {

            if (shouldTest == 0)
            {
                return;
            }

            FlowDocument fd = new FlowDocument();
            // AddDocument appends, so the target starts empty.
            fd.Blocks.Clear();
            RCTextBox.AddDocument(cachedDocument, fd);



            foreach (RCChange apply in changes)
            {
                ApplyChange(apply, fd);
            }


            TextRange originalRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            TextRange modifiedRange = new TextRange(fd.ContentStart, fd.ContentEnd);

            string original = originalRange.Text;
            original = original.Replace("\r", "");

            string modified = modifiedRange.Text;
            modified = modified.Replace("\r", "");
            SlingshotLog.WriteLine("Org Length: " + original.Length + " Modified Length: " + modified.Length, SlingshotLog.Level.Debug);


            if (original.Equals(modified) == true)
            {
                SlingshotLog.WriteLine("Text Matches with Length: " + originalRange.Text.Length, SlingshotLog.Level.Debug);
            }
            else
            {

                SlingshotLog.WriteLine("Texts DO NOT Match Modified:\n" + modified + "\nOriginal:\n" + original, SlingshotLog.Level.Debug);
            }



            if (original.Length != modified.Length)
            {
                int i = 0;

                // Walks the replayed text and stops at the first mismatch or at the first index
                // past the end of the original.
                for (i = 0; i < modified.Length; i++)
                {

                    char xChar;
 
                    if (i > original.Length - 1)
                    {
                        xChar = 'c';
                    }
                    else
                    {
                        xChar = original[i];
                    }

                    char yChar = modified[i];


                    if (i > original.Length - 1)
                    {

                        
                        SlingshotLog.WriteLine("Char exceeds original: " + yChar, SlingshotLog.Level.Debug);
                        break;
                    }

                    if (yChar != xChar)
                    {


                        SlingshotLog.WriteLine("Character mismatch at index: " + i + " val: " + modified[i], SlingshotLog.Level.Debug);
                        break;
                    }



                }
            }


        }


        /// <summary>
        /// False between this class's BeginChange and EndChange. Both the TextChanged and
        /// SelectionChanged handlers return at once while it is false, so applied revisions are
        /// neither reported nor allowed to move lastSelectionRange.
        /// </summary>
        private bool isAcceptingChanges = true;

        /// <summary>
        /// Rebuilds cachedDocument as a full copy of the Document; content is not read.
        /// </summary>
        private void UpdateSyncedDocument(string content)
        {
            // Clear the synced document
            this.cachedDocument.Blocks.Clear();


            AddDocument(Document, cachedDocument);
        }

        /// <summary>
        /// Builds one RCChange from the length difference between the cached and current text,
        /// placed at the pre-edit selection in lastSelectionRange. It sends the change to
        /// rcListener and then resyncs the cache. No character-by-character diff is made; the edit
        /// is assumed to have happened at that selection.
        /// </summary>
        private void DocumentRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (isAcceptingChanges == false)
            {
                return;
            }

            if (e.Changes == null || e.Changes.Count == 0)
            {
                return;
            }




            if (!(sender is RichTextBox))
            {
                return;
            }

            SlingshotLog.WriteLine(e.UndoAction.ToString(), SlingshotLog.Level.Debug);

            // For an undo, the change is placed at the location saved in undoRange when the
            // previous edit was reported.
            if (e.UndoAction == UndoAction.Undo && undoRange.Length > 0)
            {
                //Its a UNDO, override the undo replacement range
                lastSelectionRange.Location = undoRange.Location;
            }

            RichTextBox editor = (RichTextBox)sender;




            // Only the plain Text of the two documents is compared; formatting differences never
            // reach the diff.
            TextRange cachedRange = new TextRange(cachedDocument.ContentStart, cachedDocument.ContentEnd);
            TextRange modifiedRange = new TextRange(Document.ContentStart, Document.ContentEnd);

            string modifiedStr = modifiedRange.Text;
            string cachedStr = cachedRange.Text;


            // Two characters against an empty cache, such as the "\r\n" of a single empty
            // paragraph, only seed the cache and report nothing.
            if (modifiedStr.Length == 2 && cachedStr.Length == 0)
            {
                this.UpdateSyncedDocument(modifiedStr);
                return;
            }

            // Identical text, for example after a pure formatting change, produces no revision.
            if (modifiedStr.Equals(cachedStr) == true)
            {
                //It matches no change to be found
                return;
            }

            // Both texts drop one trailing "\r\n" and then every "\r", matching the units of
            // TextBeforeSelection and SelectedText; for example, "ab\r\ncd\r\n" becomes "ab\ncd",
            // length 5.
            string last2OfMod;
            if (modifiedStr.Length >= 2)
            {
                last2OfMod = modifiedStr.Substring(modifiedStr.Length - 2, 2);
                if (last2OfMod.Equals("\r\n"))
                {
                    modifiedStr = modifiedStr.Remove(modifiedStr.Length - 2, 2);
                }
            }

            string last2OfCached;
            if (cachedStr.Length >= 2)
            {
                last2OfCached = cachedStr.Substring(cachedStr.Length - 2, 2);
                if (last2OfCached.Equals("\r\n"))
                {
                    cachedStr = cachedStr.Remove(cachedStr.Length - 2, 2);
                }
            }

            modifiedStr = modifiedStr.Replace("\r", "");
            cachedStr = cachedStr.Replace("\r", "");

            int modifiedLength = modifiedStr.Length;
            int cachedLength = cachedStr.Length;


            RCChangeType changeType = RCChangeType.ChangeTypeCurrentDocument;
            RCRange changeRange = new RCRange(0, 0);
            string contentChange = "";


            // With a caret and no selection, a longer text is an insert at the caret and a shorter
            // one a deletion beside it. For example, cached "abc" with the caret at 1 and "X"
            // typed gives "aXbc", which is sent as Add at 1 with "X".
            if (lastSelectionRange.Length == 0)
            {
                //More Text was entered
                if (modifiedStr.Length > cachedStr.Length)
                {
                    int newTextLength = (modifiedStr.Length - cachedStr.Length);

                    if (newTextLength > 0)
                    {
                        String addedText = modifiedStr.Substring(lastSelectionRange.Location, newTextLength);

                        changeType = RCChangeType.ChangeTypeAdd;
                        changeRange.Location = lastSelectionRange.Location;
                        changeRange.Length = 0;
                        contentChange = addedText;
                    }
                }
                else if (modifiedStr.Length < cachedStr.Length)
                {
                    int newTextLength = (cachedStr.Length - modifiedStr.Length);

                    if (newTextLength > 0)
                    {
                        // Backspace is assumed first and then checked. With cached "abcd" and the
                        // caret at 2, Backspace gives "acd", and "abcd".Remove(1, 1) is "acd", so
                        // the removal is at 1. After Delete the text is "abd", the check fails,
                        // and the location stays at 2.
                        int removedLocation = lastSelectionRange.Location - newTextLength;
                        if (removedLocation < 0 || !cachedStr.Remove(removedLocation, newTextLength).Equals(modifiedStr))
                        {
                            // forward delete: the text after the caret was removed
                            removedLocation = lastSelectionRange.Location;
                        }
                        String removedText = cachedStr.Substring(removedLocation, newTextLength);

                        changeType = RCChangeType.ChangeTypeRemove;
                        changeRange.Location = removedLocation;
                        changeRange.Length = removedText.Length;
                        contentChange = "";
                    }
                }
            }

            else if (lastSelectionRange.Length > 0)
            {
                // Same length over a selection means the new text is read at the selection's
                // location. For example, "abcdef" with (1,2) selected and "XY" pasted gives
                // "aXYdef", which is sent as Replace (1,2) with "XY".
                if (modifiedStr.Length == cachedStr.Length)
                {
                    //Replaced some text with other text of the same length
                    String replacedText = modifiedStr.Substring(lastSelectionRange.Location, lastSelectionRange.Length);

                    changeType = RCChangeType.ChangeTypeReplace;
                    changeRange.Location = lastSelectionRange.Location;
                    changeRange.Length = replacedText.Length;
                    contentChange = replacedText;
                }
                else if (modifiedStr.Length > cachedStr.Length)
                {
                    //Replaced some text with other text of the different length
                    int diff = (modifiedStr.Length - cachedStr.Length);
                    if (diff > 0)
                    {
                        String subText = cachedStr.Substring(lastSelectionRange.Location, lastSelectionRange.Length);
                        String str = modifiedStr.Substring(lastSelectionRange.Location, (diff + subText.Length));

                        changeType = RCChangeType.ChangeTypeReplace;
                        changeRange.Location = lastSelectionRange.Location;
                        changeRange.Length = subText.Length;
                        contentChange = str;
                    }
                }
                else if (modifiedStr.Length < cachedStr.Length)
                {
                    // A shorter text either lost only the selection or had it replaced by shorter
                    // text. For example, with "abcdef" and "bcd" at (1,3) selected, typing "X"
                    // gives "aXef", whose length 4 is not 6 - 3 = 3, so "X" replaces (1,3).
                    // Backspace instead gives "aef" of length 3, which is a Remove of (1,3).
                    String removedText = cachedStr.Substring(lastSelectionRange.Location, lastSelectionRange.Length);

                    String replacedText = null;
                    int docStrLenWithRemoved = cachedStr.Length - removedText.Length;


                    if (docStrLenWithRemoved != modifiedLength)
                    {
                        int replaceTextLength = modifiedStr.Length - docStrLenWithRemoved;

                        if (replaceTextLength > 0)
                        {
                            replacedText = modifiedStr.Substring(lastSelectionRange.Location, replaceTextLength);
                        }
                    }


                    // replacedText stays null when the new length equals the text with the
                    // selection removed, so the change is a pure removal.
                    if (replacedText == null)
                    {
                        changeType = RCChangeType.ChangeTypeRemove;
                        changeRange.Location = (lastSelectionRange.Location);
                        changeRange.Length = removedText.Length;
                        contentChange = "";
                    }
                    else
                    {
                        changeType = RCChangeType.ChangeTypeReplace;
                        changeRange.Location = (lastSelectionRange.Location);
                        changeRange.Length = lastSelectionRange.Length;
                        contentChange = replacedText;
                    }
                }

            }
            
            // Keeps this edit's pre-edit selection for the undo branch above.
            undoRange = lastSelectionRange;
            
            // No case matched, for example the same length with no selection. Nothing is sent and
            // the cache is not resynced, so the next diff still starts from the older text.
            if (changeType == RCChangeType.ChangeTypeCurrentDocument)
            {
                SlingshotLog.WriteLine("Failed to create revision!", SlingshotLog.Level.Debug);
                return;
            }
            
            
            RCChange finalChange = new RCChange(changeType, changeRange, contentChange);
            
            if (this.rcListener != null)
            {
                this.rcListener.TextBoxDidChangeText(this, finalChange);
            }
            
            // The resync comes after the listener has been told; modifiedStr is not read by it.
            this.UpdateSyncedDocument(modifiedStr);

        }



        /// <summary>
        /// Gives the selection's location in diff units: the text before it with every "\r"
        /// removed, so "ab\r\nc" before the caret gives 4.
        /// </summary>
        string TextBeforeSelection(TextSelection selection)
        {
            string beforeText = new TextRange(Document.ContentStart, selection.Start).Text;

            beforeText = beforeText.Replace("\r", "");

            return beforeText;
        }

        /// <summary>
        /// Gives the selection's length in diff units. A trailing "\r\n" is dropped first, so a
        /// whole paragraph "abc" selected with its break counts 3, and any remaining "\r" is then
        /// removed.
        /// </summary>
        string SelectedText(TextSelection selection)
        {

            TextPointer selectionStart = selection.Start;
            TextPointer selectionEnd = selection.End;

            string selectedText = new TextRange(selectionStart, selectionEnd).Text;

            if (selectedText.Length >= 2)
            {
                string selection2 = selectedText.Substring(selectedText.Length - 2, 2);
                if (selection2.Equals("\r\n"))
                {
                    selectedText = selectedText.Remove(selectedText.Length - 2, 2);
                }
            }

            selectedText = selectedText.Replace("\r", "");

            return selectedText;
        }


        /// <summary>
        /// Selection just before the next edit, in diff units. The PreviewKeyDown and
        /// SelectionChanged handlers write it and the TextChanged handler reads it; undoRange holds
        /// the value in force when the last edit was reported.
        /// </summary>
        public RCRange lastSelectionRange = new RCRange(0, 0);
        public RCRange undoRange = new RCRange(0, 0);

        /// <summary>
        /// Skipped while a revision is being applied. Otherwise it records the selection in diff
        /// units and reports that selection's bold, italic and underline state to the listener.
        /// </summary>
        private void RichTextBox1_SelectionChanged(object sender, EventArgs e)
        {
            if (this.isAcceptingChanges == false)
            {
                return;
            }

            RichTextBox editor = this;


            TextSelection selection = editor.Selection;




            //If The selection exists
            if (selection != null)
            {
                //Add for all cursor movements



                TextPointer documentStart = editor.Document.ContentStart;

                TextPointer selectionStart = selection.Start;
                TextPointer selectionEnd = selection.End;

                TextRange selectionRange = new TextRange(selectionStart, selectionEnd);




                string textBeforeSelection = TextBeforeSelection(selection);
                string selectedText = SelectedText(selection);

                //Save the history
                lastSelection = selection;

                RCRange noRange = new RCRange(textBeforeSelection.Length, selectedText.Length);

                lastSelectionRange = noRange;

                bool isBold = false;
                bool isItalic = false;
                bool isUnderline = false;

                this.GetFormatForRange(selectionRange, out isBold, out isItalic, out isUnderline);

                if (this.rcListener != null)
                {
                    this.rcListener.SelectionDidChangeWithFormat(this, isBold, isItalic, isUnderline);
                }


            }


            if (selection != null && selection.IsEmpty == false)
            {
                TextPointer documentStart = editor.Document.ContentStart;
                TextPointer selectionStart = selection.Start;
                TextPointer selectionEnd = selection.End;


                documentStart.GetOffsetToPosition(selectionStart);

                String beforeText = new TextRange(documentStart, selectionStart).Text;
                String selectedText = new TextRange(selectionStart, selectionEnd).Text;


                TextRange range = new TextRange(selectionStart, selectionEnd);

            }
        }

        void editor_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ModifierKeys m = e.KeyboardDevice.Modifiers;
            Key key = e.Key;
            // Any modifier set that includes Control passes, so Ctrl+Shift+B is handled too.
            if ((m & ModifierKeys.Control) != 0)
            {
                if (key == Key.B)
                {
                    bool isBold = false;
                    bool isItalic = false;
                    bool isUnderline = false;

                    this.GetFormatForRange(this.Selection, out isBold, out isItalic, out isUnderline);

                    if (this.rcListener != null)
                    {
                        this.rcListener.SelectionDidChangeWithFormat(this, isBold, isItalic, isUnderline);
                    }

                    this.InformDelegateOfTypingChange();
                }
                else if (key == Key.I)
                {
                    bool isBold = false;
                    bool isItalic = false;
                    bool isUnderline = false;

                    this.GetFormatForRange(this.Selection, out isBold, out isItalic, out isUnderline);

                    if (this.rcListener != null)
                    {
                        this.rcListener.SelectionDidChangeWithFormat(this, isBold, isItalic, isUnderline);
                    }

                    this.InformDelegateOfTypingChange();
                }
                else if (key == Key.U)
                {
                    bool isBold = false;
                    bool isItalic = false;
                    bool isUnderline = false;

                    this.GetFormatForRange(this.Selection, out isBold, out isItalic, out isUnderline);

                    if (this.rcListener != null)
                    {
                        this.rcListener.SelectionDidChangeWithFormat(this, isBold, isItalic, isUnderline);
                    }

                    this.InformDelegateOfTypingChange();

                }
            }
        }

        
        /// <summary>
        /// Records the selection before the key is handled, in the same units as the TextChanged
        /// diff. Unlike the SelectionChanged handler, it also runs while isAcceptingChanges is
        /// false, and it reports nothing.
        /// </summary>
        private void RCTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            RichTextBox editor = this;



            TextSelection selection = editor.Selection;


            //If The selection exists
            if (selection != null)
            {
                string textBeforeSelection = TextBeforeSelection(selection);
                string selectedText = SelectedText(selection);

                //Save the history
                lastSelection = selection;


                RCRange noRange = new RCRange(textBeforeSelection.Length, selectedText.Length);

                lastSelectionRange = noRange;

            }

        }

        #endregion










    }   
}
