/*
 * Declares callbacks from an RCTextBox for text changes as an RCChange and for the bold, italic
 * and underline state of the selection, a range, or typing attributes.
 */
namespace SlingshotWPF.Code.Layout
{
    public interface IRCTextBoxListener
    {
        void TextBoxDidChangeText(RCTextBox textBox, RCChange change);
        void SelectionDidChangeWithFormat(RCTextBox textBox, bool isBold, bool isItalic, bool isUnderline);
        void FormatDidChangeWithRange(RCTextBox textBox, RCRange range, bool isBold, bool isItalic, bool isUnderline);
        void TypingAttributesDidChange(RCTextBox textBox, bool isBold, bool isItalic, bool isUnderline);
    }
}
