/*
 * Declares callbacks for changes on one RCUser: hold, mute, camera and sharing each pass the new
 * bool state, and voice rating passes an int.
 */
namespace SlingshotWPF.Code
{
    public interface IRCUserListener
    {
        void RCUserDidHold(RCUser user, bool isHeld);
        void RCUserDidMute(RCUser user, bool isMuted);
        void RCUserDidConnectCamera(RCUser user, bool isCameraConnected);
        void RCUserDidBeginSharing(RCUser user, bool isSharing);
        void RCUserDidChangeVoiceRating(RCUser user, int voiceRating);
    }
}
