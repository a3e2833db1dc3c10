/*
 * Wraps one native connection object behind a managed class, so callers work with managed strings,
 * arrays and delegates while the native engine works with raw pointers and function pointers. The
 * constructor creates the native object and registers every notification handler of the supplied
 * callback interface, so engine events flow back into managed code through those handlers. Each
 * command method passes the shared native pointer, a connection cookie and its arguments to one
 * NativeMethods call and returns that call's integer result unchanged. Strings go out as BSTRs
 * that are freed in a finally block once the call returns. Native arrays and strings that come
 * back are copied into managed objects. ConnectionCreate hands out the cookie that the other
 * per-connection calls take.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SlingshotCLI
{
    /// <summary>
    /// Owns one native connection pointer for its whole life and acts as the single bridge between
    /// managed callers and the native engine, in both directions.
    /// </summary>
    public unsafe class SlingshotConnectionCLI
    {
        /// <summary>
        /// Receiver of every native notification; it is set once in the constructor, and each
        /// registered delegate is bound to one of its methods.
        /// </summary>
        private ISlingshotNotificationCLI wpfCallback;

        /// <summary>
        /// Created once in the constructor and passed as the first argument to every native call in
        /// this class, so all cookies and streams are resolved against this one native object.
        /// </summary>
        private unsafe SlingshotNative.SlingshotConnection* nativeSlingshotConnection;

        // The native engine keeps only function pointers: the delegates behind them live as long as this connection.
        private readonly List<Delegate> nativeCallbacks = new List<Delegate>();

        /// <summary>
        /// The native object must exist before any RegisterCallback call, because registration
        /// passes its pointer; creating it first is what makes the rest of the constructor valid. A
        /// null callback makes the first delegate creation throw, but only after ConnectionNew has
        /// already run.
        /// </summary>
        public unsafe SlingshotConnectionCLI(ISlingshotNotificationCLI callback)
        {
            this.wpfCallback = callback;
            this.nativeSlingshotConnection = NativeMethods.ConnectionNew();
            // Each delegate type here must match the native signature of its notification, and it
            // is bound to the interface method of the same event; the Notification value, cast to
            // int, tells the engine which slot the function pointer fills.
            RegisterCallback(Notification.DidConnect, new CookieCallback(wpfCallback.ConnectionDidConnect));
            RegisterCallback(Notification.DidDisconnect, new CookieCallback(wpfCallback.ConnectionDidDisconnect));
            RegisterCallback(Notification.DidStart, new CookieCallback(wpfCallback.ConnectionDidStart));
            RegisterCallback(Notification.DidStop, new CookieCallback(wpfCallback.ConnectionDidStop));
            RegisterCallback(Notification.DidUpdateAudioDevices, new CookieCallback(wpfCallback.ConnectionDidUpdateAudioDevices));
            // The delegate type is chosen per event by its payload shape, for example a cookie
            // plus an int and a string here, and a cookie plus two uints for the video state and
            // file progress events.
            RegisterCallback(Notification.DidUpdateSelectedAudioDevice, new CookieIntStringCallback(wpfCallback.ConnectionDidUpdateSelectedAudioDevice));
            RegisterCallback(Notification.DidReceiveChatMessage, new ChatMessageCallback(wpfCallback.ConnectionDidReceiveChatMessage));
            RegisterCallback(Notification.DidReceiveTimeDiff, new TimeDiffCallback(wpfCallback.ConnectionDidReceiveTimeDiff));
            RegisterCallback(Notification.DidReceiveErrorWithInfoCallback, new ErrorCallback(wpfCallback.ConnectionDidReceiveErrorWithInfoCallback));
            RegisterCallback(Notification.DidReceiveVideoStateChange, new CookieUIntUIntCallback(wpfCallback.ConnectionDidReceiveVideoStateChange));
            RegisterCallback(Notification.DidReceiveVideoWindow, new VideoWindowCallback(wpfCallback.ConnectionDidReceiveVideoWindow));
            RegisterCallback(Notification.DidStopVideoWindow, new CookieIntCallback(wpfCallback.ConnectionDidStopVideoWindow));
            RegisterCallback(Notification.DidUpdateVideoWindow, new VideoWindowCallback(wpfCallback.ConnectionDidUpdateVideoWindow));
            RegisterCallback(Notification.DidReceiveRequestToShareScreen, new CookieStringStringCallback(wpfCallback.ConnectionDidReceiveRequestToShareScreen));
            RegisterCallback(Notification.DidChangeCameraState, new CameraStateCallback(wpfCallback.ConnectionDidChangeCameraState));
            RegisterCallback(Notification.DidLoseSpecificAppWhileMirroring, new CookieCallback(wpfCallback.ConnectionDidLoseSpecificAppWhileMirroring));
            RegisterCallback(Notification.DidReceiveVoiceRating, new VoiceRatingCallback(wpfCallback.ConnectionDidReceiveVoiceRating));
            RegisterCallback(Notification.DidReceiveVideoControl, new CookieStringCallback(wpfCallback.ConnectionDidReceiveVideoControl));
            RegisterCallback(Notification.DidReceiveUpdatedClientList, new CookieStringCallback(wpfCallback.ConnectionDidReceiveUpdatedClientList));
            RegisterCallback(Notification.DidReceiveUserConnect, new CookieStringStringCallback(wpfCallback.ConnectionDidReceiveUserConnect));
            RegisterCallback(Notification.DidReceiveUserDisconnect, new CookieStringStringCallback(wpfCallback.ConnectionDidReceiveUserDisconnect));
            RegisterCallback(Notification.DidReceiveFileInfo, new FileInfoCallback(wpfCallback.ConnectionDidReceiveFileInfo));
            RegisterCallback(Notification.DidReceiveFileProgress, new CookieUIntUIntCallback(wpfCallback.ConnectionDidReceiveFileProgress));
            RegisterCallback(Notification.DidReceiveFileDownloadComplete, new CookieUIntStringCallback(wpfCallback.ConnectionDidReceiveFileDownloadComplete));
            RegisterCallback(Notification.DidReceiveFileDownloadFailed, new CookieUIntCallback(wpfCallback.ConnectionDidReceiveFileDownloadFailed));
            RegisterCallback(Notification.DidReceiveFileUploadComplete, new CookieUIntCallback(wpfCallback.ConnectionDidReceiveFileUploadComplete));
            RegisterCallback(Notification.DidReceiveFileUploadFailed, new CookieUIntCallback(wpfCallback.ConnectionDidReceiveFileUploadFailed));
            RegisterCallback(Notification.DidReceiveFileDeletionNotice, new CookieUIntCallback(wpfCallback.ConnectionDidReceiveFileDeletionNotice));
            RegisterCallback(Notification.DidReceiveDocumentRevision, new CookieStringCallback(wpfCallback.ConnectionDidReceiveDocumentRevision));
            // Append, replace and current-document events share DocumentChangeCallback, while
            // delete uses the two-uint shape, since it carries only a location and a length and no
            // text.
            RegisterCallback(Notification.DidReceiveDocumentContentChangeAppend, new DocumentChangeCallback(wpfCallback.ConnectionDidReceiveDocumentContentChangeAppend));
            RegisterCallback(Notification.DidReceiveDocumentContentChangeDelete, new CookieUIntUIntCallback(wpfCallback.ConnectionDidReceiveDocumentContentChangeDelete));
            RegisterCallback(Notification.DidReceiveDocumentContentChangeReplace, new DocumentChangeCallback(wpfCallback.ConnectionDidReceiveDocumentContentChangeReplace));
            RegisterCallback(Notification.DidReceiveDocumentCurrentDocument, new DocumentChangeCallback(wpfCallback.ConnectionDidReceiveDocumentCurrentDocument));
            // The three format toggles share DocumentToggleCallback, so a change to that
            // delegate's shape affects all three handlers at once.
            RegisterCallback(Notification.DidReceiveDocumentFormatChangeToggleBold, new DocumentToggleCallback(wpfCallback.ConnectionDidReceiveDocumentFormatChangeToggleBold));
            RegisterCallback(Notification.DidReceiveDocumentFormatChangeToggleItalic, new DocumentToggleCallback(wpfCallback.ConnectionDidReceiveDocumentFormatChangeToggleItalic));
            RegisterCallback(Notification.DidReceiveDocumentFormatChangeToggleUnderline, new DocumentToggleCallback(wpfCallback.ConnectionDidReceiveDocumentFormatChangeToggleUnderline));
        }

        /// <summary>
        /// Keeps the delegate reachable and gives the engine a native-callable pointer for it; the
        /// constructor calls this once for each notification it wires up.
        /// </summary>
        private unsafe void RegisterCallback(Notification notification, Delegate callback)
        {
            // Marshal.GetFunctionPointerForDelegate does not keep the delegate alive, so storing
            // it in nativeCallbacks first stops the garbage collector from freeing the thunk the
            // engine will later call; removing this line would leave the engine holding a dangling
            // pointer. A repeated registration adds a second entry rather than replacing the
            // first.
            nativeCallbacks.Add(callback);
            // The delegate instance itself is converted, not a fresh one, so the pointer stays
            // tied to the object kept in the list above.
            NativeMethods.ConnectionRegisterCallback(nativeSlingshotConnection, (int)notification, Marshal.GetFunctionPointerForDelegate(callback));
        }

        /// <summary>
        /// Copies count native null-terminated UTF-16 strings into a new managed array; the native
        /// buffers are not released here, so ownership of that memory stays on the native side.
        /// </summary>
        private static unsafe string[] StringsFromNative(char** strings, uint count)
        {
            // The array length comes straight from the native count, so a count of 0 gives an
            // empty array and the loop never dereferences strings.
            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                // new string(char*) reads up to the first null character; a null element pointer
                // yields an empty string, not null. For count 2 with entries pointing at two
                // strings, result holds copies of both, in the same order.
                result[i] = new string(strings[i]);
            }
            return result;
        }

        /// <summary>
        /// Copies count unsigned values out of a native buffer into a new managed array, with the
        /// same count rules as StringsFromNative; the values are copied bit for bit, with no
        /// conversion.
        /// </summary>
        private static unsafe uint[] NumbersFromNative(uint* numbers, uint count)
        {
            uint[] result = new uint[count];
            for (int i = 0; i < count; i++)
            {
                // Each element is read by pointer offset, so the native buffer must hold at least
                // count values; with count 3, numbers[0] to numbers[2] are read.
                result[i] = numbers[i];
            }
            return result;
        }

        /// <summary>
        /// Converts every string argument to a BSTR, or to a null pointer when the argument is
        /// null, calls the native create, and returns its result; connectionCookie is written by
        /// the native call and identifies this connection in every later call on this class.
        /// </summary>
        public unsafe int ConnectionCreate(out uint connectionCookie, string host, ushort port, string sessionID, string userID, string loginCookie, string displayName, string deviceName, string deviceID, string devicePK, string password)
        {
            // Starting each handle at IntPtr.Zero matters: Marshal.FreeBSTR does nothing for a
            // zero handle, so the finally block can free all nine handles without tracking which
            // arguments were null.
            IntPtr passwordBstr = IntPtr.Zero;
            char* nativePassword;
            if (password == null)
            {
                nativePassword = null;
            }
            else
            {
                // A BSTR points at its first character and ends with a null character, so the
                // native side can read it as an ordinary wide null-terminated string.
                passwordBstr = Marshal.StringToBSTR(password);
                // The char pointer aliases the BSTR memory, so it becomes invalid as soon as
                // passwordBstr is freed.
                nativePassword = (char*)passwordBstr.ToPointer();
            }
            IntPtr devicePKBstr = IntPtr.Zero;
            char* nativeDevicePK;
            if (devicePK == null)
            {
                nativeDevicePK = null;
            }
            else
            {
                devicePKBstr = Marshal.StringToBSTR(devicePK);
                nativeDevicePK = (char*)devicePKBstr.ToPointer();
            }
            IntPtr deviceIDBstr = IntPtr.Zero;
            char* nativeDeviceID;
            if (deviceID == null)
            {
                nativeDeviceID = null;
            }
            else
            {
                deviceIDBstr = Marshal.StringToBSTR(deviceID);
                nativeDeviceID = (char*)deviceIDBstr.ToPointer();
            }
            IntPtr deviceNameBstr = IntPtr.Zero;
            char* nativeDeviceName;
            if (deviceName == null)
            {
                nativeDeviceName = null;
            }
            else
            {
                deviceNameBstr = Marshal.StringToBSTR(deviceName);
                nativeDeviceName = (char*)deviceNameBstr.ToPointer();
            }
            IntPtr displayNameBstr = IntPtr.Zero;
            char* nativeDisplayName;
            if (displayName == null)
            {
                nativeDisplayName = null;
            }
            else
            {
                displayNameBstr = Marshal.StringToBSTR(displayName);
                nativeDisplayName = (char*)displayNameBstr.ToPointer();
            }
            IntPtr loginCookieBstr = IntPtr.Zero;
            char* nativeLoginCookie;
            if (loginCookie == null)
            {
                nativeLoginCookie = null;
            }
            else
            {
                loginCookieBstr = Marshal.StringToBSTR(loginCookie);
                nativeLoginCookie = (char*)loginCookieBstr.ToPointer();
            }
            IntPtr userIDBstr = IntPtr.Zero;
            char* nativeUserID;
            if (userID == null)
            {
                nativeUserID = null;
            }
            else
            {
                userIDBstr = Marshal.StringToBSTR(userID);
                nativeUserID = (char*)userIDBstr.ToPointer();
            }
            IntPtr sessionIDBstr = IntPtr.Zero;
            char* nativeSessionID;
            if (sessionID == null)
            {
                nativeSessionID = null;
            }
            else
            {
                sessionIDBstr = Marshal.StringToBSTR(sessionID);
                nativeSessionID = (char*)sessionIDBstr.ToPointer();
            }
            IntPtr hostBstr = IntPtr.Zero;
            char* nativeHost;
            if (host == null)
            {
                nativeHost = null;
            }
            else
            {
                hostBstr = Marshal.StringToBSTR(host);
                // The strings are converted in the reverse of the parameter order; the order has
                // no effect, because nothing is passed to native code until every conversion is
                // done.
                nativeHost = (char*)hostBstr.ToPointer();
            }

            // The native pointers are valid only for the duration of this call, because the
            // finally block frees every BSTR as soon as the call returns or throws.
            try
            {
                // Arguments are passed in the native parameter order, which differs from the
                // conversion order above, so reordering here would hand the engine the wrong
                // strings.
                return NativeMethods.ConnectionCreate(nativeSlingshotConnection, out connectionCookie, nativeHost, port, nativeSessionID, nativeUserID, nativeLoginCookie, nativeDisplayName, nativeDeviceName, nativeDeviceID, nativeDevicePK, nativePassword);
            }
            finally
            {
                // Each BSTR is freed exactly once, including those of null arguments, which are
                // still IntPtr.Zero and so are skipped by FreeBSTR.
                Marshal.FreeBSTR(passwordBstr);
                Marshal.FreeBSTR(devicePKBstr);
                Marshal.FreeBSTR(deviceIDBstr);
                Marshal.FreeBSTR(deviceNameBstr);
                Marshal.FreeBSTR(displayNameBstr);
                Marshal.FreeBSTR(loginCookieBstr);
                Marshal.FreeBSTR(userIDBstr);
                Marshal.FreeBSTR(sessionIDBstr);
                Marshal.FreeBSTR(hostBstr);
            }
        }

        /// <summary>
        /// Forwards the cookie from ConnectionCreate to the native destroy; the shared native
        /// object and the registered callbacks stay in place.
        /// </summary>
        public unsafe int ConnectionDestroy(uint connectionCookie ) 
        {
            return NativeMethods.ConnectionDestroy(nativeSlingshotConnection, connectionCookie);
        }

        /// <summary>
        /// Start and stop are thin pass-throughs; their integer result is returned exactly as the
        /// engine produced it.
        /// </summary>
        public unsafe int ConnectionStart(uint connectionCookie)
        {
            return NativeMethods.ConnectionStart(nativeSlingshotConnection, connectionCookie);
        }

        public unsafe int ConnectionStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionStop(nativeSlingshotConnection, connectionCookie);
        }

        /// <summary>
        /// Same marshalling pattern as ConnectionCreate, with four optional strings; any of them
        /// may be null and reaches the engine as a null pointer.
        /// </summary>
        public unsafe int ConnectionSetClientInfo(uint connectionCookie, string clientBuild, string clientVersion, string operatingSystem, string hardware)
        {
            IntPtr hardwareBstr = IntPtr.Zero;
            char* nativeHardware;
            if (hardware == null)
            {
                nativeHardware = null;
            }
            else
            {
                hardwareBstr = Marshal.StringToBSTR(hardware);
                nativeHardware = (char*)hardwareBstr.ToPointer();
            }


            IntPtr operatingSystemBstr = IntPtr.Zero;
            char* nativeOperatingSystem;
            if (operatingSystem == null)
            {
                nativeOperatingSystem = null;
            }
            else
            {
                operatingSystemBstr = Marshal.StringToBSTR(operatingSystem);
                nativeOperatingSystem = (char*)operatingSystemBstr.ToPointer();
            }

            IntPtr clientVersionBstr = IntPtr.Zero;
            char* nativeClientVersion;
            if (clientVersion == null)
            {
                nativeClientVersion = null;
            }
            else
            {
                clientVersionBstr = Marshal.StringToBSTR(clientVersion);
                nativeClientVersion = (char*)clientVersionBstr.ToPointer();
            }

            IntPtr clientBuildBstr = IntPtr.Zero;
            char* nativeClientBuild;
            if (clientBuild == null)
            {
                nativeClientBuild = null;
            }
            else
            {
                clientBuildBstr = Marshal.StringToBSTR(clientBuild);
                nativeClientBuild = (char*)clientBuildBstr.ToPointer();
            }





            try
            {
                // The native argument order is build, version, operating system, hardware, which
                // is the reverse of the conversion order above.
                return NativeMethods.ConnectionSetClientInfo(this.nativeSlingshotConnection, connectionCookie, nativeClientBuild, nativeClientVersion, nativeOperatingSystem, nativeHardware);
            }
            finally
            {
                Marshal.FreeBSTR(hardwareBstr);
                Marshal.FreeBSTR(operatingSystemBstr);
                Marshal.FreeBSTR(clientVersionBstr);
                Marshal.FreeBSTR(clientBuildBstr);
            }
        }


        /// <summary>
        /// A null message reaches the engine as a null pointer, while an empty string still becomes
        /// a valid BSTR of length 0.
        /// </summary>
        public unsafe int ConnectionSendChatMessage(uint connectionCookie, string message)
        {


            IntPtr messageBstr = IntPtr.Zero;
            char* nativeMessage;
            if (message == null)
            {
                nativeMessage = null;
            }
            else
            {
                messageBstr = Marshal.StringToBSTR(message);
                nativeMessage = (char*)messageBstr.ToPointer();
            }


            try
            {
                return NativeMethods.ConnectionSendChatMessage(nativeSlingshotConnection, connectionCookie, nativeMessage);
            }
            finally
            {
                Marshal.FreeBSTR(messageBstr);
            }

        }


        /// <summary>
        /// Pass-through that identifies the connection by cookie alone.
        /// </summary>
        public unsafe int ConnectionDisconnectSharingDevice(uint connectionCookie)
        {
            return NativeMethods.ConnectionDisconnectSharingDevice(nativeSlingshotConnection, connectionCookie);
        }


        /// <summary>
        /// The mute flag is a uint passed unchanged, so the engine decides how nonzero values are
        /// read; devicePK names the remote user in the same form ConnectionCreate sends for the
        /// local device.
        /// </summary>
        public unsafe int ConnectionLocallyMuteUser(uint connectionCookie, string devicePK, uint mute)
        {
            IntPtr devicePKBstr = IntPtr.Zero;
            char* nativeDevicePK;
            if (devicePK == null)
            {
                nativeDevicePK = null;
            }
            else
            {
                devicePKBstr = Marshal.StringToBSTR(devicePK);
                nativeDevicePK = (char*)devicePKBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionLocallyMuteUser(nativeSlingshotConnection, connectionCookie, nativeDevicePK, mute);
            }
            finally
            {
                Marshal.FreeBSTR(devicePKBstr);
            }
        }


        /// <summary>
        /// Hold, unhold, mute and unmute each pass only the cookie and return the native status
        /// unchanged.
        /// </summary>
        public unsafe int ConnectionHold(uint connectionCookie)
        {
            return NativeMethods.ConnectionHold(nativeSlingshotConnection, connectionCookie);
        }


        public unsafe int ConnectionUnhold(uint connectionCookie)
        {
            return NativeMethods.ConnectionUnhold(nativeSlingshotConnection, connectionCookie);
        }


        public unsafe int ConnectionMute(uint connectionCookie)
        {
            return NativeMethods.ConnectionMute(nativeSlingshotConnection, connectionCookie);
        }


        public unsafe int ConnectionUnmute(uint connectionCookie)
        {
            return NativeMethods.ConnectionUnmute(nativeSlingshotConnection, connectionCookie);
        }

        /// <summary>
        /// The hide flag is passed through as a uint with no normalisation to 0 or 1 on the managed
        /// side.
        /// </summary>
        public unsafe int ConnectionSetHidesMouseCursorWhileMirroring(uint connectionCookie, uint hide)
        {

            return NativeMethods.ConnectionSetHidesMouseCursorWhileMirroring(nativeSlingshotConnection, connectionCookie, hide);
        }

        public unsafe int ConnectionSetHidesSlingshotWhileMirroring(uint connectionCookie, uint hide)
        {
            return NativeMethods.ConnectionSetHidesSlingshotWhileMirroring(nativeSlingshotConnection, connectionCookie, hide);
        }

        /// <summary>
        /// Like the other setters, this only forwards a uint flag; the managed side keeps none of
        /// these settings.
        /// </summary>
        public unsafe int ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(uint connectionCookie, uint shouldDisconnect)
        {
            return NativeMethods.ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(nativeSlingshotConnection, connectionCookie, shouldDisconnect);
        }


        /// <summary>
        /// Sends the answer to a share request; devicePK should identify the device named in the
        /// request notification, and allowed is passed through unchanged.
        /// </summary>
        public unsafe int ConnectionRespondToPermissionToShare(uint connectionCookie, string devicePK, uint allowed)
        {


            IntPtr devicePKBstr = IntPtr.Zero;
            char* nativeDevicePK;
            if (devicePK == null)
            {
                nativeDevicePK = null;
            }
            else
            {
                devicePKBstr = Marshal.StringToBSTR(devicePK);
                nativeDevicePK = (char*)devicePKBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionRespondToPermissionToShare(nativeSlingshotConnection, connectionCookie, nativeDevicePK, allowed);
            }
            finally
            {
                Marshal.FreeBSTR(devicePKBstr);
            }
        }

        /// <summary>
        /// Single flag setter that forwards enabled as given.
        /// </summary>
        public unsafe int ConnectionSetShowsMirroredDevice(uint connectionCookie, uint enabled)
        {
            return NativeMethods.ConnectionSetShowsMirroredDevice(nativeSlingshotConnection, connectionCookie, enabled);
        }

        /// <summary>
        /// The name string is freed right after the call, so the engine only sees it for the
        /// duration of that call.
        /// </summary>
        public unsafe int ConnectionSetShareDeviceName(uint connectionCookie, string deviceName)
        {
            IntPtr deviceNameBstr = IntPtr.Zero;
            char* nativeDeviceName;
            if (deviceName == null)
            {
                nativeDeviceName = null;
            }
            else
            {
                deviceNameBstr = Marshal.StringToBSTR(deviceName);
                nativeDeviceName = (char*)deviceNameBstr.ToPointer();
            }

            try
            {
                return NativeMethods.ConnectionSetShareDeviceName(nativeSlingshotConnection, connectionCookie, nativeDeviceName);
            }
            finally
            {
                Marshal.FreeBSTR(deviceNameBstr);
            }
        }

        /// <summary>
        /// mdnsRecords travels as a single string; this method neither parses nor checks it.
        /// </summary>
        public unsafe int ConnectionShareDeviceStart(uint connectionCookie, string mdnsRecords)
        {
            IntPtr mdnsRecordsBstr = IntPtr.Zero;
            char* nativeMdnsRecords;
            if (mdnsRecords == null)
            {
                nativeMdnsRecords = null;
            }
            else
            {
                mdnsRecordsBstr = Marshal.StringToBSTR(mdnsRecords);
                nativeMdnsRecords = (char*)mdnsRecordsBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionShareDeviceStart(nativeSlingshotConnection, connectionCookie, nativeMdnsRecords);
            }
            finally
            {
                Marshal.FreeBSTR(mdnsRecordsBstr);
            }
        }


        /// <summary>
        /// Stops the device share by cookie alone, without any string arguments.
        /// </summary>
        public unsafe int ConnectionShareDeviceStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionShareDeviceStop(nativeSlingshotConnection, connectionCookie);
        }

        /// <summary>
        /// desktopIndex picks the desktop to share; the same index is what
        /// ConnectionShareDesktopStop takes, and the desktops JSON from
        /// ConnectionShareDesktopEnumerateDesktops describes the set to choose from.
        /// </summary>
        public unsafe int ConnectionShareDesktopStart(uint connectionCookie, uint desktopIndex, string host, ushort port, string password)
        {

            IntPtr passwordBstr = IntPtr.Zero;
            char* nativePassword;
            if (password == null)
            {
                nativePassword = null;
            }
            else
            {
                passwordBstr = Marshal.StringToBSTR(password);
                nativePassword = (char*)passwordBstr.ToPointer();
            }


            IntPtr hostBstr = IntPtr.Zero;
            char* nativeHost;
            if (host == null)
            {
                nativeHost = null;
            }
            else
            {
                hostBstr = Marshal.StringToBSTR(host);
                nativeHost = (char*)hostBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionShareDesktopStart(nativeSlingshotConnection, connectionCookie, desktopIndex, nativeHost, port, nativePassword);
            }
            finally
            {
                // Both BSTRs are freed whether the native call succeeds, fails or throws.
                Marshal.FreeBSTR(passwordBstr);
                Marshal.FreeBSTR(hostBstr);
            }
        }

        /// <summary>
        /// Stopping needs the same desktopIndex that was used to start the share.
        /// </summary>
        public unsafe int ConnectionShareDesktopStop(uint connectionCookie, uint desktopIndex)
        {
            return NativeMethods.ConnectionShareDesktopStop(nativeSlingshotConnection, connectionCookie, desktopIndex);
        }

        /// <summary>
        /// appHWND is a 64-bit window handle value passed through as Int64, which makes it the same
        /// width on 32-bit and 64-bit processes; ConnectionGetVisibleAppWindows returns the window
        /// list it can be taken from.
        /// </summary>
        public unsafe int ConnectionShareAppStart(uint connectionCookie, string host, ushort port, string password, Int64 appHWND)
        {
            IntPtr passwordBstr = IntPtr.Zero;
            char* nativePassword;
            if (password == null)
            {
                nativePassword = null;
            }
            else
            {
                passwordBstr = Marshal.StringToBSTR(password);
                nativePassword = (char*)passwordBstr.ToPointer();
            }


            IntPtr hostBstr = IntPtr.Zero;
            char* nativeHost;
            if (host == null)
            {
                nativeHost = null;
            }
            else
            {
                hostBstr = Marshal.StringToBSTR(host);
                nativeHost = (char*)hostBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionShareAppStart(nativeSlingshotConnection, connectionCookie, nativeHost, port, nativePassword, appHWND);
            }
            finally
            {
                Marshal.FreeBSTR(passwordBstr);
                Marshal.FreeBSTR(hostBstr);
            }
        }

        /// <summary>
        /// Stops the app share by cookie alone, with no window handle.
        /// </summary>
        public unsafe int ConnectionShareAppStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionShareAppStop(nativeSlingshotConnection, connectionCookie);
        }




        /// <summary>
        /// Same host, port and password marshalling as the share-start methods, with both strings
        /// freed in the finally block.
        /// </summary>
        public unsafe int ConnectionAudioSendStart(uint connectionCookie, string host, ushort port, string password)
        {

            IntPtr passwordBstr = IntPtr.Zero;
            char* nativePassword;
            if (password == null)
            {
                nativePassword = null;
            }
            else
            {
                passwordBstr = Marshal.StringToBSTR(password);
                nativePassword = (char*)passwordBstr.ToPointer();
            }


            IntPtr hostBstr = IntPtr.Zero;
            char* nativeHost;
            if (host == null)
            {
                nativeHost = null;
            }
            else
            {
                hostBstr = Marshal.StringToBSTR(host);
                nativeHost = (char*)hostBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionAudioSendStart(nativeSlingshotConnection, connectionCookie, nativeHost, port, nativePassword);
            }
            finally
            {
                Marshal.FreeBSTR(passwordBstr);
                Marshal.FreeBSTR(hostBstr);
            }
        }

        /// <summary>
        /// The audio send, recording and receive controls below each pass only the cookie.
        /// </summary>
        public unsafe int ConnectionAudioSendStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionAudioSendStop(nativeSlingshotConnection, connectionCookie);
        }

        public unsafe int ConnectionAudioStartRecording(uint connectionCookie)
        {
            return NativeMethods.ConnectionAudioStartRecording(nativeSlingshotConnection , connectionCookie);
        }

        public unsafe int ConnectionAudioReceiveStart(uint connectionCookie)
        {
            return NativeMethods.ConnectionAudioReceiveStart(nativeSlingshotConnection, connectionCookie);
        }

        public unsafe int ConnectionAudioReceiveStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionAudioReceiveStop(nativeSlingshotConnection, connectionCookie);
        }

        /// <summary>
        /// Sets the download folder; ConnectionDownloadFile takes its own path argument per file.
        /// </summary>
        public unsafe int ConnectionSetDefaultDownloadsPath(uint connectionCookie, string path)
        {

            IntPtr pathBstr = IntPtr.Zero;
            char* nativePath;
            if (path == null)
            {
                nativePath = null;
            }
            else
            {
                pathBstr = Marshal.StringToBSTR(path);
                nativePath = (char*)pathBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetDefaultDownloadsPath(nativeSlingshotConnection, connectionCookie, nativePath);
            }
            finally
            {
                Marshal.FreeBSTR(pathBstr);
            }
        }

        /// <summary>
        /// fileID is the number the file notifications carry, so the same value links progress,
        /// completion and cancel calls.
        /// </summary>
        public unsafe int ConnectionCancelFileDownload(uint connectionCookie, uint fileID)
        {
            return NativeMethods.ConnectionCancelFileDownload(nativeSlingshotConnection, connectionCookie, fileID);
        }


        public unsafe int ConnectionCancelFileUpload(uint connectionCookie, uint fileID)
        {
            return NativeMethods.ConnectionCancelFileUpload(nativeSlingshotConnection, connectionCookie, fileID);
        }



        /// <summary>
        /// A null downloadPath is passed on as a null pointer rather than being replaced by a
        /// default on the managed side.
        /// </summary>
        public unsafe int ConnectionDownloadFile(uint connectionCookie, uint fileID, string downloadPath)
        {
            IntPtr downloadPathBstr = IntPtr.Zero;
            char* nativeDownloadPath;
            if (downloadPath == null)
            {
                nativeDownloadPath = null;

            }
            else
            {
                downloadPathBstr = Marshal.StringToBSTR(downloadPath);
                nativeDownloadPath = (char*)downloadPathBstr.ToPointer();
            }

            try
            {
                return NativeMethods.ConnectionDownloadFile(nativeSlingshotConnection, connectionCookie, fileID, nativeDownloadPath );
            }
            finally
            {
                Marshal.FreeBSTR(downloadPathBstr);
            }
        }

        /// <summary>
        /// fileName and filePath are converted independently, so either can be null while the other
        /// is still sent.
        /// </summary>
        public unsafe int ConnectionUploadFile(uint connectionCookie, string fileName, string filePath)
        {
            IntPtr filePathBstr = IntPtr.Zero;
            char* nativeFilePath;
            if (filePath == null)
            {
                nativeFilePath = null;
            }
            else
            {
                filePathBstr = Marshal.StringToBSTR(filePath);
                nativeFilePath = (char*)filePathBstr.ToPointer();
            }
            IntPtr fileNameBstr = IntPtr.Zero;
            char* nativeFileName;
            if (fileName == null)
            {
                nativeFileName = null;
            }
            else
            {
                fileNameBstr = Marshal.StringToBSTR(fileName);
                nativeFileName = (char*)fileNameBstr.ToPointer();
            }
            try
            {
                // The native call takes the name before the path, even though the path is
                // converted first.
                return NativeMethods.ConnectionUploadFile(nativeSlingshotConnection, connectionCookie, nativeFileName, nativeFilePath);
            }
            finally
            {
                Marshal.FreeBSTR(filePathBstr);
                Marshal.FreeBSTR(fileNameBstr);
            }
        }
        
        /// <summary>
        /// Deletion is keyed by fileID alone, with no name or path.
        /// </summary>
        public unsafe int ConnectionDeleteFile(uint connectionCookie, uint fileID)
        {
            return NativeMethods.ConnectionDeleteFile(nativeSlingshotConnection, connectionCookie, fileID);
        }


        /// <summary>
        /// atLocation and withLength are passed through as uints with no range check, so bounds
        /// against the current document are left to the engine.
        /// </summary>
        public unsafe int ConnectionDocumentContentChangeAppend(uint connectionCookie, string contentChange, uint atLocation, uint withLength)
        {
            IntPtr contentChangeBstr = IntPtr.Zero;
            char* nativeContentChange;
            if (contentChange == null)
            {
                nativeContentChange = null;
            }
            else
            {
                contentChangeBstr = Marshal.StringToBSTR(contentChange);
                nativeContentChange = (char*)contentChangeBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionDocumentContentChangeAppend(nativeSlingshotConnection, connectionCookie, nativeContentChange, atLocation, withLength);
            }
            finally
            {
                Marshal.FreeBSTR(contentChangeBstr);
            }
        }

        /// <summary>
        /// Same marshalling as append; only the native entry point differs.
        /// </summary>
        public unsafe int ConnectionDocumentContentChangeReplace(uint connectionCookie, string contentChange, uint atLocation, uint withLength)
        {

            IntPtr contentChangeBstr = IntPtr.Zero;
            char* nativeContentChange;
            if (contentChange == null)
            {
                nativeContentChange = null;
            }
            else
            {
                contentChangeBstr = Marshal.StringToBSTR(contentChange);
                nativeContentChange = (char*)contentChangeBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionDocumentContentChangeReplace(nativeSlingshotConnection, connectionCookie, nativeContentChange, atLocation, withLength);
            }
            finally
            {
                Marshal.FreeBSTR(contentChangeBstr);
            }
        }

        /// <summary>
        /// Needs no string, because a delete is fully described by its location and length.
        /// </summary>
        public unsafe int ConnectionDocumentContentChangeDelete(uint connectionCookie, uint atLocation, uint withLength)
        {
            return NativeMethods.ConnectionDocumentContentChangeDelete(nativeSlingshotConnection, connectionCookie, atLocation, withLength);
        }

        /// <summary>
        /// Asks the engine for the local document; the content arrives later through the
        /// DidReceiveDocumentCurrentDocument handler registered in the constructor.
        /// </summary>
        public unsafe int ConnectionDocumentRequestLocalDocument(uint connectionCookie)
        {
            return NativeMethods.ConnectionDocumentRequestLocalDocument(nativeSlingshotConnection, connectionCookie);
        }


        /// <summary>
        /// Format flags are signed ints here, while the mute and hide flags elsewhere are uints;
        /// each is passed in the width the native call expects.
        /// </summary>
        public unsafe int ConnectionDocumentFormatChange(uint connectionCookie, int isBold, int isItalic, int isUnderline, uint atLocation, uint withLength)
        {
            return NativeMethods.ConnectionDocumentFormatChange(nativeSlingshotConnection, connectionCookie, isBold, isItalic, isUnderline, atLocation, withLength);
        }

        /// <summary>
        /// Each toggle sends one flag for one range, matching the single-flag toggle notifications
        /// registered in the constructor.
        /// </summary>
        public unsafe int ConnectionDocumentFormatChangeToggleBold(uint connectionCookie, int isBold, uint atLocation, uint withLength)
        {
            return NativeMethods.ConnectionDocumentFormatChangeToggleBold(nativeSlingshotConnection, connectionCookie, isBold, atLocation, withLength);
        }


        public unsafe int ConnectionDocumentFormatChangeToggleItalic(uint connectionCookie, int isItalic, uint atLocation, uint withLength)
        {
            return NativeMethods.ConnectionDocumentFormatChangeToggleItalic(nativeSlingshotConnection, connectionCookie, isItalic, atLocation, withLength);
        }

        public unsafe int ConnectionDocumentFormatChangeToggleUnderline(uint connectionCookie, int isUnderline, uint atLocation, uint withLength)
        {
            return NativeMethods.ConnectionDocumentFormatChangeToggleUnderline(nativeSlingshotConnection, connectionCookie, isUnderline, atLocation, withLength);
        }

        /// <summary>
        /// Sets the default format with no range, so only the three flags go to the engine.
        /// </summary>
        public unsafe int ConnectionDocumentSetDefaultFormat(uint connectionCookie, int isBold, int isItalic, int isUnderline)
        {

            return NativeMethods.ConnectionDocumentSetDefaultFormat(nativeSlingshotConnection, connectionCookie, isBold, isItalic, isUnderline);
        }

        /// <summary>
        /// Four independent uint flags, passed in this exact order; swapping two of them would
        /// disable the wrong stream without any error.
        /// </summary>
        public unsafe int ConnectionSetStreamDisabled(uint connectionCookie, uint muteSelf, uint muteAllAudio, uint hideSharedWebcams, uint hideSharedScreens)
        {
            return NativeMethods.ConnectionSetStreamDisabled(nativeSlingshotConnection, connectionCookie, muteSelf, muteAllAudio, hideSharedWebcams, hideSharedScreens);
        }

        /// <summary>
        /// Wraps the native pointer for streamID in an IntPtr without copying; a null native
        /// pointer becomes IntPtr.Zero, and the memory behind it stays owned by the native object.
        /// </summary>
        public unsafe IntPtr GetBackBuffer(uint streamID)
        {
            return new IntPtr(NativeMethods.GetBackBuffer(this.nativeSlingshotConnection, streamID));
        }

        /// <summary>
        /// Returns the native dirty indicator for streamID as an int, unchanged, so the caller can
        /// decide whether to read the back buffer again.
        /// </summary>
        public unsafe int GetBackBufferDirty(uint streamID)
        {
            return NativeMethods.GetBackBufferDirty(this.nativeSlingshotConnection, streamID);
        }

        /// <summary>
        /// Forwards a point for streamID; nothing is returned, so a failure on the native side is
        /// not reported here.
        /// </summary>
        public unsafe void SetBackBufferPoint(uint streamID, int x, int y)
        {
            NativeMethods.SetBackBufferPoint(this.nativeSlingshotConnection, streamID, x, y);
        }

        /// <summary>
        /// Returns two results: the integer return value of the call and a separate status written
        /// through the out parameter by the engine.
        /// </summary>
        public unsafe int ConnectionSetAudioInputDevice(uint connectionCookie, string deviceID, out uint status)
        {
            IntPtr deviceIDBstr = IntPtr.Zero;
            char* nativeDeviceID;
            if (deviceID == null)
            {
                nativeDeviceID = null;
            }
            else
            {
                deviceIDBstr = Marshal.StringToBSTR(deviceID);
                nativeDeviceID = (char*)deviceIDBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetAudioInputDevice(nativeSlingshotConnection, connectionCookie, nativeDeviceID, out status);
            }
            finally
            {
                Marshal.FreeBSTR(deviceIDBstr);
            }
        }

        /// <summary>
        /// Same pattern as the input device setter, using the output entry point.
        /// </summary>
        public unsafe int ConnectionSetAudioOutputDevice(uint connectionCookie, string deviceID, out uint status)
        {
            IntPtr deviceIDBstr = IntPtr.Zero;
            char* nativeDeviceID;
            if (deviceID == null)
            {
                nativeDeviceID = null;
            }
            else
            {
                deviceIDBstr = Marshal.StringToBSTR(deviceID);
                nativeDeviceID = (char*)deviceIDBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetAudioOutputDevice(nativeSlingshotConnection, connectionCookie, nativeDeviceID, out status);
            }
            finally
            {
                Marshal.FreeBSTR(deviceIDBstr);
            }
        }

        /// <summary>
        /// deviceLink is expected in the form that ConnectionEnumerateVideoDevices returns in its
        /// links array.
        /// </summary>
        public unsafe int ConnectionSetVideoDevice(uint connectionCookie, string deviceLink, out uint status)
        {
            IntPtr deviceLinkBstr = IntPtr.Zero;
            char* nativeDeviceLink;
            if (deviceLink == null)
            {
                nativeDeviceLink = null;
            }
            else
            {
                deviceLinkBstr = Marshal.StringToBSTR(deviceLink);
                nativeDeviceLink = (char*)deviceLinkBstr.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetVideoDevice(nativeSlingshotConnection, connectionCookie, nativeDeviceLink, out status);
            }
            finally
            {
                Marshal.FreeBSTR(deviceLinkBstr);
            }
        }

        /// <summary>
        /// videoState is written by the native call; this method adds no mapping of its own.
        /// </summary>
        public unsafe int ConnectionVideoIsStarted(uint connectionCookie, out int videoState)
        {
            return NativeMethods.ConnectionVideoIsStarted(nativeSlingshotConnection, connectionCookie, out videoState);
        }

        /// <summary>
        /// Start and stop both report a status through an out parameter alongside the return value.
        /// </summary>
        public unsafe int ConnectionVideoStart(uint connectionCookie, out uint status)
        {
            return NativeMethods.ConnectionVideoStart(nativeSlingshotConnection, connectionCookie, out status);
        }

        public unsafe int ConnectionVideoStop(uint connectionCookie, out uint status)
        {
            return NativeMethods.ConnectionVideoStop(nativeSlingshotConnection, connectionCookie, out status);
        }

        /// <summary>
        /// Receives a count and four native arrays that run in parallel, then copies each into a
        /// managed array of the same length, so index i in names, ids, isInput and isSelected
        /// describes the same device. For count 2, each array gets elements 0 and 1.
        /// </summary>
        public unsafe int ConnectionEnumerateAudioDevices(uint connectionCookie, out uint count, out string[] names, out string[] ids, out uint[] isInput, out uint[] isSelected)
        {
            char** nativeNames;
            char** nativeIDs;
            uint* nativeIsInput;
            uint* nativeIsSelected;
            int result = NativeMethods.ConnectionEnumerateAudioDevices(nativeSlingshotConnection, connectionCookie, out count, out nativeNames, out nativeIDs, out nativeIsInput, out nativeIsSelected);
            // The copies are made whatever value result holds; with count 0 every array comes back
            // empty and no native pointer is read.
            names = StringsFromNative(nativeNames, count);
            ids = StringsFromNative(nativeIDs, count);
            // isInput and isSelected stay raw uint values, so callers must compare them with 0 and
            // not treat them as booleans.
            isInput = NumbersFromNative(nativeIsInput, count);
            isSelected = NumbersFromNative(nativeIsSelected, count);
            return result;
        }

        /// <summary>
        /// Same parallel-array copy as the audio enumeration, with three arrays; links[i] is the
        /// value to pass to ConnectionSetVideoDevice.
        /// </summary>
        public unsafe int ConnectionEnumerateVideoDevices(uint connectionCookie, out uint count, out string[] names, out string[] links, out uint[] isDefault)
        {
            char** nativeNames;
            char** nativeLinks;
            uint* nativeIsDefault;
            int result = NativeMethods.ConnectionEnumerateVideoDevices(nativeSlingshotConnection, connectionCookie, out count, out nativeNames, out nativeLinks, out nativeIsDefault);
            names = StringsFromNative(nativeNames, count);
            links = StringsFromNative(nativeLinks, count);
            isDefault = NumbersFromNative(nativeIsDefault, count);
            return result;
        }

        /// <summary>
        /// json is a ref parameter but its incoming value is ignored and always overwritten; the
        /// desktop list comes back as one JSON string plus a separate count.
        /// </summary>
        public unsafe int ConnectionShareDesktopEnumerateDesktops(uint connectionCookie, out uint desktopsCount, ref string json)
        {
            char* nativeJson;
            int result = NativeMethods.ConnectionShareDesktopEnumerateDesktops(nativeSlingshotConnection, connectionCookie, out desktopsCount, out nativeJson);
            // A null native pointer maps to a null string, unlike StringsFromNative where a null
            // element becomes an empty string.
            json = nativeJson == null ? null : new string(nativeJson);
            return result;
        }

        /// <summary>
        /// Returns the visible window list as one JSON string copied out of native memory, with the
        /// same null handling as the desktop enumeration.
        /// </summary>
        public unsafe int ConnectionGetVisibleAppWindows(uint connectionCookie, ref string json)
        {
            char* nativeJson;
            int result = NativeMethods.ConnectionGetVisibleAppWindows(nativeSlingshotConnection, connectionCookie, out nativeJson);
            json = nativeJson == null ? null : new string(nativeJson);
            return result;
        }
    }
}
