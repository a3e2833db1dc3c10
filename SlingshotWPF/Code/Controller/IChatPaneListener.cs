/*
 * Declares a single callback that passes a pane toggle as a plain mode string.
 */
namespace SlingshotWPF.Code.Controller
{
    public interface IChatPaneListener
    {
        void DidReceivePaneToggle(string mode);
    }
}
