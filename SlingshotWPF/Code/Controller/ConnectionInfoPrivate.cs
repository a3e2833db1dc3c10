/*
 * Holds the state for one connection: the CLI connection object, a COM connection cookie, and one
 * settable listener for each event kind (chat, chat pane, session, user, device, file, document,
 * video). It has no behaviour of its own.
 */
using SlingshotCLI;

namespace SlingshotWPF.Code.Controller
{
    internal sealed class ConnectionInfoPrivate
    {
        public SlingshotConnectionCLI slingshot;
        public uint COMConnectionCookie;
        public IChatListener chatListener { get; set; }
        public IChatPaneListener chatPaneListener { get; set; }
        public ISessionListener sessionListener { get; set; }
        public IUserListener userListener { get; set; }
        public IDeviceListener deviceListener { get; set; }
        public IFileListener fileListener { get; set; }
        public IDocumentListener documentListener { get; set; }
        public IVideoListener videoListener { get; set; }
    }
}
