/*
 * Declares a single callback that hands an implementer an incoming RCChatMessage.
 */
namespace SlingshotWPF.Code.Controller
{
    public interface IChatListener
    {
        void DidReceiveMessageFromUser(RCChatMessage message);
    }
}
