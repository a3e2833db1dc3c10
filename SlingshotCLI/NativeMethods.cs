using System;
using System.Runtime.InteropServices;

namespace SlingshotCLI
{
    // The native engine's notifications, one delegate type per signature; strings arrive as UTF-16.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieCallback(uint connectionCookie);
    /// <summary>
    /// Every notification with the same argument list shares one delegate type, so the parameter
    /// names here are generic and may differ from the interface. Argument types and order must
    /// match what the native caller passes exactly, because nothing checks a function pointer's
    /// signature at run time.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieIntStringCallback(uint connectionCookie, int value, string text);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void ChatMessageCallback(uint connectionCookie, string message, string fromUser, double date, int devicePK);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void TimeDiffCallback(uint connectionCookie, int preciseSeconds, int preciseMicroSeconds, double impreciseSeconds);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void ErrorCallback(uint connectionCookie, short errorType, string errorMessage);
    /// <summary>
    /// Used for video state changes (old state, new state), file progress (file id, progress) and
    /// document deletes (location, length).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieUIntUIntCallback(uint connectionCookie, uint first, uint second);
    /// <summary>
    /// Used for both DidReceiveVideoWindow and DidUpdateVideoWindow. hWnd arrives as a raw handle
    /// and is passed on unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void VideoWindowCallback(uint connectionCookie, IntPtr hWnd, int streamID, float width, float height, string devicePK, int orientation);
    /// <summary>
    /// Only DidStopVideoWindow uses this type, and the int is its stream id.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieIntCallback(uint connectionCookie, int value);
    /// <summary>
    /// Used for share-screen requests and for user connect and disconnect, each passed as user id
    /// then user name.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieStringStringCallback(uint connectionCookie, string first, string second);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CameraStateCallback(uint connectionCookie, int streamID, int devicePK, string userID, uint enabled);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void VoiceRatingCallback(uint connectionCookie, int streamID, int devicePK, int voiceRating, int averageAmplitude);
    /// <summary>
    /// Carries the video control text, the client list JSON and the document revision JSON.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieStringCallback(uint connectionCookie, string text);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void FileInfoCallback(uint connectionCookie, uint fileID, string fileName, string filePath, uint fileSize, string ownerUserId, string devicePK, uint status);
    /// <summary>
    /// Only download completion uses this type: the uint is the file id and the string is the
    /// completed file's path.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieUIntStringCallback(uint connectionCookie, uint fileID, string text);
    /// <summary>
    /// Shared by download failure, upload completion, upload failure and deletion notices.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void CookieUIntCallback(uint connectionCookie, uint fileID);
    /// <summary>
    /// Used for append, replace and the current-document notification, each carrying text, location
    /// and length.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void DocumentChangeCallback(uint connectionCookie, string contentChange, uint atLocation, uint withLength);
    /// <summary>
    /// A single type serves the bold, italic and underline toggles, with isOn as an int flag.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] public delegate void DocumentToggleCallback(uint connectionCookie, int isOn, uint atLocation, uint withLength);

    // The notifications, in the order of ISlingshotNotificationCLI; the native side numbers them the same way.
    public enum Notification
    {
        /// <summary>
        /// Each member's value is its position counting from 0, and RegisterCallback sends that int
        /// to the native side. DidConnect is 0, DidReceiveChatMessage is 6 and
        /// DidReceiveDocumentFormatChangeToggleUnderline is 35, for 36 members in all. Inserting,
        /// removing or reordering a member shifts every later number and binds callbacks to the
        /// wrong notifications.
        /// </summary>
        DidConnect, DidDisconnect, DidStart, DidStop, DidUpdateAudioDevices, DidUpdateSelectedAudioDevice,
        DidReceiveChatMessage, DidReceiveTimeDiff, DidReceiveErrorWithInfoCallback, DidReceiveVideoStateChange,
        DidReceiveVideoWindow, DidStopVideoWindow, DidUpdateVideoWindow, DidReceiveRequestToShareScreen,
        DidChangeCameraState, DidLoseSpecificAppWhileMirroring, DidReceiveVoiceRating, DidReceiveVideoControl,
        DidReceiveUpdatedClientList, DidReceiveUserConnect, DidReceiveUserDisconnect, DidReceiveFileInfo,
        DidReceiveFileProgress, DidReceiveFileDownloadComplete, DidReceiveFileDownloadFailed, DidReceiveFileUploadComplete,
        DidReceiveFileUploadFailed, DidReceiveFileDeletionNotice, DidReceiveDocumentRevision,
        DidReceiveDocumentContentChangeAppend, DidReceiveDocumentContentChangeDelete, DidReceiveDocumentContentChangeReplace,
        DidReceiveDocumentCurrentDocument, DidReceiveDocumentFormatChangeToggleBold,
        DidReceiveDocumentFormatChangeToggleItalic, DidReceiveDocumentFormatChangeToggleUnderline
    }

    /// <summary>
    /// These are the raw entry points into the native library. Every char* argument is a
    /// null-terminated UTF-16 string or null, and the BSTR pointers the wrappers pass meet that
    /// rule. Every connection pointer must come from ConnectionNew.
    /// </summary>
    public static unsafe class NativeMethods
    {
        /// <summary>
        /// The runtime loader resolves this name on the first call into any entry point. That first
        /// call is ConnectionNew in the SlingshotConnectionCLI constructor, so a missing library
        /// surfaces there as DllNotFoundException.
        /// </summary>
        private const string Library = "SlingshotNative";

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern SlingshotNative.SlingshotConnection* ConnectionNew();

        /// <summary>
        /// Only a function pointer crosses the boundary, and the native side cannot keep the
        /// delegate behind it alive, so the caller must.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionRegisterCallback(SlingshotNative.SlingshotConnection* connection, int notification, IntPtr callback);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDestroy(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionStart(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionStop(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetClientInfo(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* clientBuild, char* clientVersion, char* operatingSystem, char* hardware);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSendChatMessage(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* message);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDisconnectSharingDevice(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionLocallyMuteUser(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* devicePK, uint mute);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionHold(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionUnhold(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionMute(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionUnmute(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetHidesMouseCursorWhileMirroring(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint hide);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetHidesSlingshotWhileMirroring(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint hide);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint shouldDisconnect);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionRespondToPermissionToShare(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* devicePK, uint allowed);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetShowsMirroredDevice(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint enabled);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetShareDeviceName(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* deviceName);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionShareDeviceStart(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* mdnsRecords);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionShareDeviceStop(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        /// <summary>
        /// port is a ushort, so only 0 to 65535 can be passed.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionShareDesktopStart(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint desktopIndex, char* host, ushort port, char* password);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionShareDesktopStop(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint desktopIndex);

        /// <summary>
        /// appHWND is a 64-bit integer whatever the process bitness, so a window handle must be
        /// widened before the call.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionShareAppStart(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* host, ushort port, char* password, long appHWND);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionShareAppStop(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionAudioSendStart(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* host, ushort port, char* password);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionAudioSendStop(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionAudioStartRecording(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionAudioReceiveStart(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionAudioReceiveStop(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetDefaultDownloadsPath(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* path);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionCancelFileDownload(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint fileID);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionCancelFileUpload(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint fileID);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDownloadFile(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint fileID, char* downloadPath);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionUploadFile(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* fileName, char* filePath);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDeleteFile(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint fileID);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentContentChangeAppend(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* contentChange, uint atLocation, uint withLength);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentContentChangeReplace(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* contentChange, uint atLocation, uint withLength);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentContentChangeDelete(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint atLocation, uint withLength);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentRequestLocalDocument(SlingshotNative.SlingshotConnection* connection, uint connectionCookie);

        /// <summary>
        /// Sets all three flags over the range in one call, whereas each toggle below changes only
        /// one.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentFormatChange(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, int isBold, int isItalic, int isUnderline, uint atLocation, uint withLength);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentFormatChangeToggleBold(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, int isBold, uint atLocation, uint withLength);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentFormatChangeToggleItalic(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, int isItalic, uint atLocation, uint withLength);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentFormatChangeToggleUnderline(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, int isUnderline, uint atLocation, uint withLength);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionDocumentSetDefaultFormat(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, int isBold, int isItalic, int isUnderline);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetStreamDisabled(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, uint muteSelf, uint muteAllAudio, uint hideSharedWebcams, uint hideSharedScreens);

        /// <summary>
        /// The native side writes connectionCookie, and every later call for this connection passes
        /// it back. All ten strings may be null.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionCreate(SlingshotNative.SlingshotConnection* connection, out uint connectionCookie, char* host, ushort port, char* sessionID, char* userID, char* loginCookie, char* displayName, char* deviceName, char* deviceID, char* devicePK, char* password);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetAudioInputDevice(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* deviceID, out uint status);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetAudioOutputDevice(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* deviceID, out uint status);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionSetVideoDevice(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, char* deviceLink, out uint status);

        /// <summary>
        /// videoState is an int here, while DidReceiveVideoStateChange reports states as uint.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionVideoIsStarted(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, out int videoState);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionVideoStart(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, out uint status);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionVideoStop(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, out uint status);

        /// <summary>
        /// On return, names, ids, isInput and isSelected each point to count entries that the
        /// native side owns. The wrapper copies them before returning.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionEnumerateAudioDevices(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, out uint count, out char** names, out char** ids, out uint* isInput, out uint* isSelected);

        /// <summary>
        /// names, links and isDefault each point to count native-owned entries, and the wrapper
        /// copies them.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionEnumerateVideoDevices(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, out uint count, out char** names, out char** links, out uint* isDefault);

        /// <summary>
        /// json comes back as a native null-terminated UTF-16 string or null, and its memory stays
        /// with the native side.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionShareDesktopEnumerateDesktops(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, out uint desktopsCount, out char* json);

        /// <summary>
        /// As with desktops, json is native-owned memory that is read once into a managed string,
        /// or is null.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConnectionGetVisibleAppWindows(SlingshotNative.SlingshotConnection* connection, uint connectionCookie, out char* json);

        /// <summary>
        /// Takes a stream id rather than a cookie. The returned pointer is native memory handed out
        /// as is, and nothing in this class copies or frees it.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* GetBackBuffer(SlingshotNative.SlingshotConnection* connection, uint streamID);

        /// <summary>
        /// The result is an int flag that the wrapper passes on unconverted.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetBackBufferDirty(SlingshotNative.SlingshotConnection* connection, uint streamID);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetBackBufferPoint(SlingshotNative.SlingshotConnection* connection, uint streamID, int x, int y);
    }
}
