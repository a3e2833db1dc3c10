/*
 * Declares nine callbacks, each taking only an RCUser, for user connect and disconnect and for
 * mirroring and audio state changes; unlike the device and file listeners, no Session is passed.
 */
namespace SlingshotWPF.Code.Controller
{
    public interface IUserListener
    {
        void DidReceiveUserConnect(RCUser user);
        void DidReceiveUserDisconnect(RCUser user);
        void DidReceiveUserMirroringStateConnect(RCUser user);
        void DidReceiveUserMirroringStateDisconnect(RCUser user);
        void DidReceiveAppUserAudioConnect(RCUser user);
        void DidReceiveAppUserAudioDisconnect(RCUser user);
        void DidReceiveAppUserMirroringConnect(RCUser user);
        void DidReceiveAppUserMirroringDeviceNameChange(RCUser user);
        void DidReceiveAppUserMirroringDisconnect(RCUser user);
    }
}
