using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SlingshotCLI
{
    public unsafe class SlingshotConnectionCLI
    {
        private ISlingshotNotificationCLI wpfCallback;

        private unsafe SlingshotNative.SlingshotConnection* nativeSlingshotConnection;

        // The native engine keeps only function pointers: the delegates behind them live as long as this connection.
        private readonly List<Delegate> nativeCallbacks = new List<Delegate>();

        public unsafe SlingshotConnectionCLI(ISlingshotNotificationCLI callback)
        {
            this.wpfCallback = callback;
            this.nativeSlingshotConnection = NativeMethods.ConnectionNew();
            RegisterCallback(Notification.DidConnect, new CookieCallback(wpfCallback.ConnectionDidConnect));
            RegisterCallback(Notification.DidDisconnect, new CookieCallback(wpfCallback.ConnectionDidDisconnect));
            RegisterCallback(Notification.DidStart, new CookieCallback(wpfCallback.ConnectionDidStart));
            RegisterCallback(Notification.DidStop, new CookieCallback(wpfCallback.ConnectionDidStop));
            RegisterCallback(Notification.DidUpdateAudioDevices, new CookieCallback(wpfCallback.ConnectionDidUpdateAudioDevices));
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
            RegisterCallback(Notification.DidReceiveDocumentContentChangeAppend, new DocumentChangeCallback(wpfCallback.ConnectionDidReceiveDocumentContentChangeAppend));
            RegisterCallback(Notification.DidReceiveDocumentContentChangeDelete, new CookieUIntUIntCallback(wpfCallback.ConnectionDidReceiveDocumentContentChangeDelete));
            RegisterCallback(Notification.DidReceiveDocumentContentChangeReplace, new DocumentChangeCallback(wpfCallback.ConnectionDidReceiveDocumentContentChangeReplace));
            RegisterCallback(Notification.DidReceiveDocumentCurrentDocument, new DocumentChangeCallback(wpfCallback.ConnectionDidReceiveDocumentCurrentDocument));
            RegisterCallback(Notification.DidReceiveDocumentFormatChangeToggleBold, new DocumentToggleCallback(wpfCallback.ConnectionDidReceiveDocumentFormatChangeToggleBold));
            RegisterCallback(Notification.DidReceiveDocumentFormatChangeToggleItalic, new DocumentToggleCallback(wpfCallback.ConnectionDidReceiveDocumentFormatChangeToggleItalic));
            RegisterCallback(Notification.DidReceiveDocumentFormatChangeToggleUnderline, new DocumentToggleCallback(wpfCallback.ConnectionDidReceiveDocumentFormatChangeToggleUnderline));
        }

        private unsafe void RegisterCallback(Notification notification, Delegate callback)
        {
            nativeCallbacks.Add(callback);
            NativeMethods.ConnectionRegisterCallback(nativeSlingshotConnection, (int)notification, Marshal.GetFunctionPointerForDelegate(callback));
        }

        private static unsafe string[] StringsFromNative(char** strings, uint count)
        {
            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = new string(strings[i]);
            }
            return result;
        }

        private static unsafe uint[] NumbersFromNative(uint* numbers, uint count)
        {
            uint[] result = new uint[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = numbers[i];
            }
            return result;
        }

        public unsafe int ConnectionCreate(out uint connectionCookie, string host, ushort port, string sessionID, string userID, string loginCookie, string displayName, string deviceName, string deviceID, string devicePK, string password)
        {
            IntPtr pJ = IntPtr.Zero;
            char* _J_synthesized_trans_addr_var_3;
            if (password == null)
            {
                _J_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pJ = Marshal.StringToBSTR(password);
                _J_synthesized_trans_addr_var_3 = (char*)pJ.ToPointer();
            }
            IntPtr pI = IntPtr.Zero;
            char* _I_synthesized_trans_addr_var_3;
            if (devicePK == null)
            {
                _I_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pI = Marshal.StringToBSTR(devicePK);
                _I_synthesized_trans_addr_var_3 = (char*)pI.ToPointer();
            }
            IntPtr pH = IntPtr.Zero;
            char* _H_synthesized_trans_addr_var_3;
            if (deviceID == null)
            {
                _H_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pH = Marshal.StringToBSTR(deviceID);
                _H_synthesized_trans_addr_var_3 = (char*)pH.ToPointer();
            }
            IntPtr pG = IntPtr.Zero;
            char* _G_synthesized_trans_addr_var_3;
            if (deviceName == null)
            {
                _G_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pG = Marshal.StringToBSTR(deviceName);
                _G_synthesized_trans_addr_var_3 = (char*)pG.ToPointer();
            }
            IntPtr pF = IntPtr.Zero;
            char* _F_synthesized_trans_addr_var_3;
            if (displayName == null)
            {
                _F_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pF = Marshal.StringToBSTR(displayName);
                _F_synthesized_trans_addr_var_3 = (char*)pF.ToPointer();
            }
            IntPtr pE = IntPtr.Zero;
            char* _E_synthesized_trans_addr_var_3;
            if (loginCookie == null)
            {
                _E_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pE = Marshal.StringToBSTR(loginCookie);
                _E_synthesized_trans_addr_var_3 = (char*)pE.ToPointer();
            }
            IntPtr pD = IntPtr.Zero;
            char* _D_synthesized_trans_addr_var_3;
            if (userID == null)
            {
                _D_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pD = Marshal.StringToBSTR(userID);
                _D_synthesized_trans_addr_var_3 = (char*)pD.ToPointer();
            }
            IntPtr pC = IntPtr.Zero;
            char* _C_synthesized_trans_addr_var_3;
            if (sessionID == null)
            {
                _C_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pC = Marshal.StringToBSTR(sessionID);
                _C_synthesized_trans_addr_var_3 = (char*)pC.ToPointer();
            }
            IntPtr pA = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (host == null)
            {
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pA = Marshal.StringToBSTR(host);
                _A_synthesized_trans_addr_var_3 = (char*)pA.ToPointer();
            }

            try
            {
                return NativeMethods.ConnectionCreate(nativeSlingshotConnection, out connectionCookie, _A_synthesized_trans_addr_var_3, port, _C_synthesized_trans_addr_var_3, _D_synthesized_trans_addr_var_3, _E_synthesized_trans_addr_var_3, _F_synthesized_trans_addr_var_3, _G_synthesized_trans_addr_var_3, _H_synthesized_trans_addr_var_3, _I_synthesized_trans_addr_var_3, _J_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(pJ);
                Marshal.FreeBSTR(pI);
                Marshal.FreeBSTR(pH);
                Marshal.FreeBSTR(pG);
                Marshal.FreeBSTR(pF);
                Marshal.FreeBSTR(pE);
                Marshal.FreeBSTR(pD);
                Marshal.FreeBSTR(pC);
                Marshal.FreeBSTR(pA);
            }
        }

        public unsafe int ConnectionDestroy(uint connectionCookie ) 
        {
            return NativeMethods.ConnectionDestroy(nativeSlingshotConnection, connectionCookie);
        }

        public unsafe int ConnectionStart(uint connectionCookie)
        {
            return NativeMethods.ConnectionStart(nativeSlingshotConnection, connectionCookie);
        }

        public unsafe int ConnectionStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionStop(nativeSlingshotConnection, connectionCookie);
        }

        public unsafe int ConnectionSetClientInfo(uint connectionCookie, string clientBuild, string clientVersion, string operatingSystem, string hardware)
        {
            IntPtr p4 = IntPtr.Zero;
            char* _N_synthesized_trans_addr_var_3;
            if (hardware == null)
            {
                //N is NULL
                _N_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //N is not NULL
                p4 =  Marshal.StringToBSTR(hardware)  ;
                _N_synthesized_trans_addr_var_3 = (char*)p4.ToPointer();
            }


            IntPtr p3 = IntPtr.Zero;
            char* _M_synthesized_trans_addr_var_3;
            if (operatingSystem == null)
            {
                //M is NULL
                _M_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //M is not NULL
                p3 = Marshal.StringToBSTR(operatingSystem);
                _M_synthesized_trans_addr_var_3 = (char*)p3.ToPointer();
            }

            IntPtr p2 = IntPtr.Zero;
            char* _L_synthesized_trans_addr_var_3;
            if (clientVersion == null)
            {
                //L is NULL
                _L_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //L is not NULL
                p2 = Marshal.StringToBSTR(clientVersion);
                _L_synthesized_trans_addr_var_3 = (char*)p2.ToPointer();
            }

            IntPtr p1 = IntPtr.Zero;
            char* _K_synthesized_trans_addr_var_3;
            if (clientBuild == null)
            {
                //K is NULL
                _K_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //K is not NULL
                p1 = (Marshal.StringToBSTR(clientBuild));
                _K_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }





            try
            {
                return NativeMethods.ConnectionSetClientInfo(this.nativeSlingshotConnection, connectionCookie,  _K_synthesized_trans_addr_var_3,  _L_synthesized_trans_addr_var_3,   _M_synthesized_trans_addr_var_3 ,   _N_synthesized_trans_addr_var_3   );
            }
            finally
            {
                Marshal.FreeBSTR(p4);
                Marshal.FreeBSTR(p3);
                Marshal.FreeBSTR(p2);
                Marshal.FreeBSTR(p1);
            }
        }


        public unsafe int ConnectionSendChatMessage(uint connectionCookie, string message)
        {


            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (message == null)
            {
                //A is NULL
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //A is not NULL
                p1 = Marshal.StringToBSTR(message);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }


            try
            {
                return NativeMethods.ConnectionSendChatMessage(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }

        }


        public unsafe int ConnectionDisconnectSharingDevice(uint connectionCookie)
        {
            return NativeMethods.ConnectionDisconnectSharingDevice(nativeSlingshotConnection, connectionCookie);
        }


        public unsafe int ConnectionLocallyMuteUser(uint connectionCookie, string devicePK, uint mute)
        {
            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (devicePK == null)
            {
                //A is NULL
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //A is not NULL
                p1 = Marshal.StringToBSTR(devicePK);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionLocallyMuteUser(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3, mute);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }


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

        public unsafe int ConnectionSetHidesMouseCursorWhileMirroring(uint connectionCookie, uint hide)
        {

            return NativeMethods.ConnectionSetHidesMouseCursorWhileMirroring(nativeSlingshotConnection, connectionCookie, hide);
        }

        public unsafe int ConnectionSetHidesSlingshotWhileMirroring(uint connectionCookie, uint hide)
        {
            return NativeMethods.ConnectionSetHidesSlingshotWhileMirroring(nativeSlingshotConnection, connectionCookie, hide);
        }

        public unsafe int ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(uint connectionCookie, uint shouldDisconnect)
        {
            return NativeMethods.ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(nativeSlingshotConnection, connectionCookie, shouldDisconnect);
        }


        public unsafe int ConnectionRespondToPermissionToShare(uint connectionCookie, string devicePK, uint allowed)
        {


            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (devicePK == null)
            {
                //A is NULL
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //A is not NULL
                p1 = Marshal.StringToBSTR(devicePK);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionRespondToPermissionToShare(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3, allowed);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionSetShowsMirroredDevice(uint connectionCookie, uint enabled)
        {
            return NativeMethods.ConnectionSetShowsMirroredDevice(nativeSlingshotConnection, connectionCookie, enabled);
        }

        public unsafe int ConnectionSetShareDeviceName(uint connectionCookie, string deviceName)
        {
            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (deviceName == null)
            {
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p1 = Marshal.StringToBSTR(deviceName);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }

            try
            {
                return NativeMethods.ConnectionSetShareDeviceName(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionShareDeviceStart(uint connectionCookie, string mdnsRecords)
        {
            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (mdnsRecords == null)
            {
                //A is NULL
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //A is not NULL
                p1 = Marshal.StringToBSTR(mdnsRecords);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionShareDeviceStart(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }


        public unsafe int ConnectionShareDeviceStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionShareDeviceStop(nativeSlingshotConnection, connectionCookie);
        }

        public unsafe int ConnectionShareDesktopStart(uint connectionCookie, uint desktopIndex, string host, ushort port, string password)
        {

            IntPtr p2 = IntPtr.Zero;
            char* _G_synthesized_trans_addr_var_3;
            if (password == null)
            {
                _G_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p2 = Marshal.StringToBSTR(password);
                _G_synthesized_trans_addr_var_3 = (char*)p2.ToPointer();
            }


            IntPtr p1 = IntPtr.Zero;
            char* _F_synthesized_trans_addr_var_3;
            if (host == null)
            {
                _F_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p1 = Marshal.StringToBSTR(host);
                _F_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionShareDesktopStart(nativeSlingshotConnection, connectionCookie, desktopIndex, _F_synthesized_trans_addr_var_3, port, _G_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(p2);
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionShareDesktopStop(uint connectionCookie, uint desktopIndex)
        {
            return NativeMethods.ConnectionShareDesktopStop(nativeSlingshotConnection, connectionCookie, desktopIndex);
        }

        public unsafe int ConnectionShareAppStart(uint connectionCookie, string host, ushort port, string password, Int64 appHWND)
        {
            IntPtr p2 = IntPtr.Zero;
            char* _H_synthesized_trans_addr_var_3;
            if (password == null)
            {
                _H_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p2 = Marshal.StringToBSTR(password);
                _H_synthesized_trans_addr_var_3 = (char*)p2.ToPointer();
            }


            IntPtr p1 = IntPtr.Zero;
            char* _G_synthesized_trans_addr_var_3;
            if (host == null)
            {
                _G_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p1 = Marshal.StringToBSTR(host);
                _G_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionShareAppStart(nativeSlingshotConnection, connectionCookie, _G_synthesized_trans_addr_var_3, port, _H_synthesized_trans_addr_var_3, appHWND);
            }
            finally
            {
                Marshal.FreeBSTR(p2);
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionShareAppStop(uint connectionCookie)
        {
            return NativeMethods.ConnectionShareAppStop(nativeSlingshotConnection, connectionCookie);
        }




        public unsafe int ConnectionAudioSendStart(uint connectionCookie, string host, ushort port, string password)
        {

            IntPtr p2 = IntPtr.Zero;
            char* _E_synthesized_trans_addr_var_3;
            if (password == null)
            {
                _E_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p2 = Marshal.StringToBSTR(password);
                _E_synthesized_trans_addr_var_3 = (char*)p2.ToPointer();
            }


            IntPtr p1 = IntPtr.Zero;
            char* _D_synthesized_trans_addr_var_3;
            if (host == null)
            {
                _D_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p1 = Marshal.StringToBSTR(host);
                _D_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionAudioSendStart(nativeSlingshotConnection, connectionCookie, _D_synthesized_trans_addr_var_3, port, _E_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(p2);
                Marshal.FreeBSTR(p1);
            }
        }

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

        public unsafe int ConnectionSetDefaultDownloadsPath(uint connectionCookie, string path)
        {

            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (path == null)
            {
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p1 = Marshal.StringToBSTR(path);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetDefaultDownloadsPath(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionCancelFileDownload(uint connectionCookie, uint fileID)
        {
            return NativeMethods.ConnectionCancelFileDownload(nativeSlingshotConnection, connectionCookie, fileID);
        }


        public unsafe int ConnectionCancelFileUpload(uint connectionCookie, uint fileID)
        {
            return NativeMethods.ConnectionCancelFileUpload(nativeSlingshotConnection, connectionCookie, fileID);
        }



        public unsafe int ConnectionDownloadFile(uint connectionCookie, uint fileID, string downloadPath)
        {
            IntPtr p1 = IntPtr.Zero;
            char* _B_synthesized_trans_addr_var_3;
            if (downloadPath == null)
            {
                //B is NULL
                _B_synthesized_trans_addr_var_3 = null;

            }
            else
            {
                //B is not NULL
                p1 = Marshal.StringToBSTR(downloadPath);
                _B_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }

            try
            {
                return NativeMethods.ConnectionDownloadFile(nativeSlingshotConnection, connectionCookie, fileID, _B_synthesized_trans_addr_var_3 );
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionUploadFile(uint connectionCookie, string fileName, string filePath)
        {
            IntPtr p2 = IntPtr.Zero;
            char* _G_synthesized_trans_addr_var_3;
            if (filePath == null)
            {
                _G_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p2 = Marshal.StringToBSTR(filePath);
                _G_synthesized_trans_addr_var_3 = (char*)p2.ToPointer();
            }
            IntPtr p1 = IntPtr.Zero;
            char* _F_synthesized_trans_addr_var_3;
            if (fileName == null)
            {
                _F_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                p1 = Marshal.StringToBSTR(fileName);
                _F_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionUploadFile(nativeSlingshotConnection, connectionCookie, _F_synthesized_trans_addr_var_3, _G_synthesized_trans_addr_var_3);
            }
            finally
            {
                Marshal.FreeBSTR(p2);
                Marshal.FreeBSTR(p1);
            }
        }
        
        public unsafe int ConnectionDeleteFile(uint connectionCookie, uint fileID)
        {
            return NativeMethods.ConnectionDeleteFile(nativeSlingshotConnection, connectionCookie, fileID);
        }


        public unsafe int ConnectionDocumentContentChangeAppend(uint connectionCookie, string contentChange, uint atLocation, uint withLength)
        {
            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (contentChange == null)
            {
                //A is NULL
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //A is not NULL
                p1 = Marshal.StringToBSTR(contentChange);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionDocumentContentChangeAppend(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3, atLocation, withLength);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionDocumentContentChangeReplace(uint connectionCookie, string contentChange, uint atLocation, uint withLength)
        {

            IntPtr p1 = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (contentChange == null)
            {
                //A is NULL
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                //A is not NULL
                p1 = Marshal.StringToBSTR(contentChange);
                _A_synthesized_trans_addr_var_3 = (char*)p1.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionDocumentContentChangeReplace(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3, atLocation, withLength);
            }
            finally
            {
                Marshal.FreeBSTR(p1);
            }
        }

        public unsafe int ConnectionDocumentContentChangeDelete(uint connectionCookie, uint atLocation, uint withLength)
        {
            return NativeMethods.ConnectionDocumentContentChangeDelete(nativeSlingshotConnection, connectionCookie, atLocation, withLength);
        }

        public unsafe int ConnectionDocumentRequestLocalDocument(uint connectionCookie)
        {
            return NativeMethods.ConnectionDocumentRequestLocalDocument(nativeSlingshotConnection, connectionCookie);
        }


        public unsafe int ConnectionDocumentFormatChange(uint connectionCookie, int isBold, int isItalic, int isUnderline, uint atLocation, uint withLength)
        {
            return NativeMethods.ConnectionDocumentFormatChange(nativeSlingshotConnection, connectionCookie, isBold, isItalic, isUnderline, atLocation, withLength);
        }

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

        public unsafe int ConnectionDocumentSetDefaultFormat(uint connectionCookie, int isBold, int isItalic, int isUnderline)
        {

            return NativeMethods.ConnectionDocumentSetDefaultFormat(nativeSlingshotConnection, connectionCookie, isBold, isItalic, isUnderline);
        }

        public unsafe int ConnectionSetStreamDisabled(uint connectionCookie, uint muteSelf, uint muteAllAudio, uint hideSharedWebcams, uint hideSharedScreens)
        {
            return NativeMethods.ConnectionSetStreamDisabled(nativeSlingshotConnection, connectionCookie, muteSelf, muteAllAudio, hideSharedWebcams, hideSharedScreens);
        }

        public unsafe IntPtr GetBackBuffer(uint streamID)
        {
            IntPtr nativeptr = new IntPtr(NativeMethods.GetBackBuffer(this.nativeSlingshotConnection, streamID));
            return nativeptr;
        }

        public unsafe int GetBackBufferDirty(uint streamID)
        {
            return NativeMethods.GetBackBufferDirty(this.nativeSlingshotConnection, streamID);
        }

        public unsafe void SetBackBufferPoint(uint streamID, int x, int y)
        {
            NativeMethods.SetBackBufferPoint(this.nativeSlingshotConnection, streamID, x, y);
        }

        public unsafe int ConnectionSetAudioInputDevice(uint connectionCookie, string deviceID, out uint status)
        {
            IntPtr pA = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (deviceID == null)
            {
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pA = Marshal.StringToBSTR(deviceID);
                _A_synthesized_trans_addr_var_3 = (char*)pA.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetAudioInputDevice(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3, out status);
            }
            finally
            {
                Marshal.FreeBSTR(pA);
            }
        }

        public unsafe int ConnectionSetAudioOutputDevice(uint connectionCookie, string deviceID, out uint status)
        {
            IntPtr pA = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (deviceID == null)
            {
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pA = Marshal.StringToBSTR(deviceID);
                _A_synthesized_trans_addr_var_3 = (char*)pA.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetAudioOutputDevice(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3, out status);
            }
            finally
            {
                Marshal.FreeBSTR(pA);
            }
        }

        public unsafe int ConnectionSetVideoDevice(uint connectionCookie, string deviceLink, out uint status)
        {
            IntPtr pA = IntPtr.Zero;
            char* _A_synthesized_trans_addr_var_3;
            if (deviceLink == null)
            {
                _A_synthesized_trans_addr_var_3 = null;
            }
            else
            {
                pA = Marshal.StringToBSTR(deviceLink);
                _A_synthesized_trans_addr_var_3 = (char*)pA.ToPointer();
            }
            try
            {
                return NativeMethods.ConnectionSetVideoDevice(nativeSlingshotConnection, connectionCookie, _A_synthesized_trans_addr_var_3, out status);
            }
            finally
            {
                Marshal.FreeBSTR(pA);
            }
        }

        public unsafe int ConnectionVideoIsStarted(uint connectionCookie, out int videoState)
        {
            return NativeMethods.ConnectionVideoIsStarted(nativeSlingshotConnection, connectionCookie, out videoState);
        }

        public unsafe int ConnectionVideoStart(uint connectionCookie, out uint status)
        {
            return NativeMethods.ConnectionVideoStart(nativeSlingshotConnection, connectionCookie, out status);
        }

        public unsafe int ConnectionVideoStop(uint connectionCookie, out uint status)
        {
            return NativeMethods.ConnectionVideoStop(nativeSlingshotConnection, connectionCookie, out status);
        }

        public unsafe int ConnectionEnumerateAudioDevices(uint connectionCookie, out uint count, out string[] names, out string[] ids, out uint[] isInput, out uint[] isSelected)
        {
            char** nativeNames;
            char** nativeIDs;
            uint* nativeIsInput;
            uint* nativeIsSelected;
            int result = NativeMethods.ConnectionEnumerateAudioDevices(nativeSlingshotConnection, connectionCookie, out count, out nativeNames, out nativeIDs, out nativeIsInput, out nativeIsSelected);
            names = StringsFromNative(nativeNames, count);
            ids = StringsFromNative(nativeIDs, count);
            isInput = NumbersFromNative(nativeIsInput, count);
            isSelected = NumbersFromNative(nativeIsSelected, count);
            return result;
        }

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

        public unsafe int ConnectionShareDesktopEnumerateDesktops(uint connectionCookie, out uint desktopsCount, ref string json)
        {
            char* nativeJson;
            int result = NativeMethods.ConnectionShareDesktopEnumerateDesktops(nativeSlingshotConnection, connectionCookie, out desktopsCount, out nativeJson);
            json = nativeJson == null ? null : new string(nativeJson);
            return result;
        }

        public unsafe int ConnectionGetVisibleAppWindows(uint connectionCookie, ref string json)
        {
            char* nativeJson;
            int result = NativeMethods.ConnectionGetVisibleAppWindows(nativeSlingshotConnection, connectionCookie, out nativeJson);
            json = nativeJson == null ? null : new string(nativeJson);
            return result;
        }
    }
}
