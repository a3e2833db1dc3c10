using System;

namespace SlingshotCLI
{
    /// <summary>
    /// Each method here is bound to one Notification value in the SlingshotConnectionCLI
    /// constructor, and the enum follows this declaration order. Adding a method, removing one or
    /// changing a signature means changing the enum, a delegate type and the registration together.
    /// </summary>
    public interface ISlingshotNotificationCLI
    {
        void ConnectionDidConnect(uint connectionCookie);
        void ConnectionDidDisconnect(uint connectionCookie);
        void ConnectionDidStart(uint connectionCookie);
        void ConnectionDidStop(uint connectionCookie);
        void ConnectionDidUpdateAudioDevices(uint connectionCookie);
        /// <summary>
        /// bus and deviceID arrive through CookieIntStringCallback as its int and string arguments.
        /// </summary>
        void ConnectionDidUpdateSelectedAudioDevice(uint connectionCookie, int bus, string deviceID);
        /// <summary>
        /// devicePK is an int here but a string in the video window and file notifications. Each
        /// type must match the delegate this method is bound to.
        /// </summary>
        void ConnectionDidReceiveChatMessage(uint connectionCookie, string message, string fromUser, double date, int devicePK);
        void ConnectionDidReceiveTimeDiff(uint connectionCookie, int preciseSeconds, int preciseMicroSeconds, double impreciseSeconds);
        void ConnectionDidReceiveErrorWithInfoCallback(uint connectionCookie, short errorType, string errorMessage);
        void ConnectionDidReceiveVideoStateChange(uint connectionCookie, uint oldVideoState, uint newVideoState);
        /// <summary>
        /// This has the same signature as ConnectionDidUpdateVideoWindow, so both share
        /// VideoWindowCallback. Only the registered Notification tells them apart.
        /// </summary>
        void ConnectionDidReceiveVideoWindow(uint connectionCookie, IntPtr hWnd, int streamID, float width, float height, string devicePK, int orientation);
        void ConnectionDidStopVideoWindow(uint connectionCookie, int streamID);
        void ConnectionDidUpdateVideoWindow(uint connectionCookie, IntPtr hWnd, int streamID, float width, float height, string devicePK, int orientation);
        void ConnectionDidReceiveRequestToShareScreen(uint connectionCookie, string fromUserID, string fromUserName);
        void ConnectionDidChangeCameraState(uint connectionCookie, int streamID, int devicePK, string userID, uint enabled);
        void ConnectionDidLoseSpecificAppWhileMirroring(uint connectionCookie);
        void ConnectionDidReceiveVoiceRating(uint connectionCookie, int streamID, int devicePK, int voiceRating, int averageAmplitude);
        void ConnectionDidReceiveVideoControl(uint connectionCookie, string videoControl);
        void ConnectionDidReceiveUpdatedClientList(uint connectionCookie, string json);
        void ConnectionDidReceiveUserConnect(uint connectionCookie, string userID, string userName);
        void ConnectionDidReceiveUserDisconnect(uint connectionCookie, string userID, string userName);
        /// <summary>
        /// fileSize is a uint, so it can only express sizes up to 4294967295 bytes.
        /// </summary>
        void ConnectionDidReceiveFileInfo(uint connectionCookie, uint fileID, string fileName, string filePath, uint fileSize, string ownerUserId, string devicePK, uint status);
        void ConnectionDidReceiveFileProgress(uint connectionCookie, uint fileID, uint progress);
        void ConnectionDidReceiveFileDownloadComplete(uint connectionCookie, uint fileID, string filePath);
        void ConnectionDidReceiveFileDownloadFailed(uint connectionCookie, uint fileID);
        void ConnectionDidReceiveFileUploadComplete(uint connectionCookie, uint fileID);
        void ConnectionDidReceiveFileUploadFailed(uint connectionCookie, uint fileID);
        void ConnectionDidReceiveFileDeletionNotice(uint connectionCookie, uint fileID);
        void ConnectionDidReceiveDocumentRevision(uint connectionCookie, string json);
        void ConnectionDidReceiveDocumentContentChangeAppend(uint connectionCookie, string contentChange, uint atLocation, uint withLength);
        void ConnectionDidReceiveDocumentContentChangeDelete(uint connectionCookie, uint atLocation, uint withLength);
        void ConnectionDidReceiveDocumentContentChangeReplace(uint connectionCookie, string contentChange, uint atLocation, uint withLength);
        void ConnectionDidReceiveDocumentCurrentDocument(uint connectionCookie, string contentChange, uint atLocation, uint withLength);
        void ConnectionDidReceiveDocumentFormatChangeToggleBold(uint connectionCookie, int isBold, uint atLocation, uint withLength);
        void ConnectionDidReceiveDocumentFormatChangeToggleItalic(uint connectionCookie, int isItalic, uint atLocation, uint withLength);
        void ConnectionDidReceiveDocumentFormatChangeToggleUnderline(uint connectionCookie, int isUnderline, uint atLocation, uint withLength);
    }
}
