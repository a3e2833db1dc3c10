/*
 * Declares the callbacks a device listener implements for sharing events: device connect and
 * disconnect, name and password changes, permission responses, stopped video and a
 * video-stream-limit error. Each method receives the Session the event belongs to as its first
 * argument.
 */
using System;

namespace SlingshotWPF.Code.Controller
{
    public interface IDeviceListener
    {
        void DidReceiveDeviceConnect(SlingshotWPF.Code.Bean.Session session, string deviceName, string password);
        void DidReceiveDeviceDisconnect(SlingshotWPF.Code.Bean.Session session, string deviceName);
        void DidReceiveAppSharingNameChange(SlingshotWPF.Code.Bean.Session session, string deviceName);
        void DidReceiveSharingPassword(SlingshotWPF.Code.Bean.Session session, string password);
        void DidReceiveFailedPermissionToShareResponse(SlingshotWPF.Code.Bean.Session session);
        void DidRespondTrueForRequestToSharePermission(SlingshotWPF.Code.Bean.Session session);
        /** For when Desktop or iOS stops sending video data */
        void DidStopVideoSharing(SlingshotWPF.Code.Bean.Session session);

        void DidReceiveMaxVideoStreamsError(SlingshotWPF.Code.Bean.Session session, String errorMessage);
    }

}
