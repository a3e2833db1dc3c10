/*
 * Process-wide singleton that sits between the WPF windows and one native connection object
 * (SlingshotConnectionCLI) per session. Static methods resolve the current session's
 * ConnectionInfoPrivate through _GetOrCreateConnectionInfo and forward calls with its connection
 * cookie. They also keep user, file and device state that the UI reads. The native object calls
 * back through the ConnectionDid* handlers, which map the cookie to a session, update that state
 * and queue listener notifications on the WPF dispatcher. Command-queue callbacks supply the
 * server's user list and the sharing permission and mirroring data that start sharing. Create must
 * run first: most members read `session` and `User`, which it sets, and Destroy clears everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using SlingshotCLI;
using SlingshotWPF.Code.Bean;

namespace SlingshotWPF.Code.Controller
{
    /// <summary>
    /// Runs as one shared instance held in the static `sessionController` field. It is the
    /// notification sink for the native connection (ISlingshotNotificationCLI) and the callback
    /// target for queued server commands (ICommandCallback). Public static methods use whatever
    /// session Create last connected. Instance handlers run on the native callback thread and use
    /// Application.Current.Dispatcher.BeginInvoke for anything that touches listeners or windows.
    /// </summary>
    public sealed class SessionController : ISlingshotNotificationCLI, ICommandCallback
    {
        /// <summary>
        /// Per-session connection state, keyed by session ID: the native object, its connection
        /// cookie and one listener of each kind. _GetOrCreateConnectionInfo adds entries lazily.
        /// Destroy and ConnectionDidDisconnect remove them.
        /// </summary>
        private readonly IDictionary<string, ConnectionInfoPrivate> connectionInfoDictionary;
        /// <summary>
        /// Resolves the cookie passed to every native callback back to its Session.
        /// ConnectToSSProtocol fills it. TryGetValue leaves the session null when a cookie is
        /// unknown, and _GetOrCreateConnectionInfo then throws on `session.sessionID`.
        /// </summary>
        private readonly IDictionary<uint, Session> cookieToSessionDictionary;
        /// <summary>
        /// Holds the session only while ConnectToSSProtocol is running. ConnectionDidConnect
        /// depends on it, and ConnectionDidStart and ConnectionDidReceiveUpdatedClientList fall
        /// back to it when the cookie lookup finds nothing. It is reset to null as the last step of
        /// ConnectToSSProtocol.
        /// </summary>
        private Session pendingSession;
        /// <summary>
        /// The session used by every static method that takes no Session argument. It is set in
        /// ConnectToSSProtocol, so those methods need Create to have run.
        /// </summary>
        private Session session;
        /// <summary>
        /// The single instance. The static constructor creates it and Destroy sets it to null.
        /// _GetOrCreateConnectionInfo builds a new one on demand, but members that read this field
        /// directly before such a call see null.
        /// </summary>
        private static SessionController sessionController = null;
        /// <summary>
        /// The local user passed to Create. Mute, hold, chat, file ownership and mirroring checks
        /// compare against it, so it must be set before those run.
        /// </summary>
        public RCUser User;

        /// <summary>
        /// Backing field for SharingUser. The property setter only adds a debug log line.
        /// </summary>
        private RCUser _sharingUser;

        /// <summary>
        /// The participant whose screen or device is currently mirrored, or null when nobody is.
        /// UpdateSessionClientList, ConnectionDidReceiveVideoControl and
        /// ConnectionDidReceiveVideoStateChange keep it current.
        /// </summary>
        public RCUser SharingUser
        {
            get { return this._sharingUser; }
            set
            {
                this._sharingUser = value;
                if (this._sharingUser != null)
                {
                    SlingshotLog.WriteLine("Setting Sharing user: " + this._sharingUser.DisplayName, SlingshotLog.Level.Debug);
                }
                else
                {
                    SlingshotLog.WriteLine("Setting Sharing user: null", SlingshotLog.Level.Debug);
                }
            }
        }

        /// <summary>
        /// The session participants the UI shows, keyed by device PK. UpdateSessionClientList
        /// merges serverUsers into it in place, so existing RCUser objects keep their identity
        /// across updates.
        /// </summary>
        public Dictionary<string, RCUser> userList { get; set; }
        /// <summary>
        /// A second participant map keyed by device PK. The camera, voice and video-control
        /// handlers update it when it is non-null.
        /// </summary>
        public Dictionary<string, RCUser> sessionUsers;
        /// <summary>
        /// The latest participant list from the server, keyed by device PK. It comes from the
        /// GetSessionUsersCommand response or from ConnectionDidReceiveUpdatedClientList. It stays
        /// null until one of them arrives, and UpdateSessionClientList does nothing while it is
        /// null.
        /// </summary>
        public Dictionary<string, RCUser> serverUsers;
        /// <summary>
        /// Shared session files keyed by file ID. Entries are created by
        /// ConnectionDidReceiveFileInfo and removed by deletion notices or CancelFileUpload.
        /// </summary>
        public Dictionary<int, RCSessionFile> fileList;
        /// <summary>
        /// Input and output audio device lists, rebuilt by UpdateAudioDevices on the dispatcher.
        /// They are null until the first enumeration completes.
        /// </summary>
        public List<RCAudioDevice> InputDevices;
        public List<RCAudioDevice> OutputDevices;
        /// <summary>
        /// Video capture devices, rebuilt by UpdateVideoDevices. Null until the first enumeration
        /// has run.
        /// </summary>
        public List<RCVideoDevice> VideoDevices;

        private static RCDisabledFeatures _DisabledFeatures = RCDisabledFeatures.Default;

        /// <summary>
        /// Global feature switches shared by every instance. The setter assigns only when the value
        /// differs.
        /// </summary>
        public static RCDisabledFeatures DisabledFeatures
        {
            get { return _DisabledFeatures; }
            set
            {
                if (_DisabledFeatures != value)
                {
                    _DisabledFeatures = value;
                }
            }
        }

        /// <summary>
        /// Cached desktop list. It is null until GetDesktops or UpdateDesktops fills it, and
        /// GetDesktopByIndex reads it as it stands.
        /// </summary>
        public List<RCDesktop> Desktops;
        /// <summary>
        /// Shareable applications, replaced on every GetApplications call.
        /// </summary>
        public List<RCApplication> Applications;
        /// <summary>
        /// Remembered audio input device ID, seeded from CookieHolder. UpdateAudioDevices resets it
        /// to null when the ID no longer appears in the enumeration.
        /// </summary>
        public string audioInputDevice { get; set; }
        public string audioOutputDevice { get; set; }
        /// <summary>
        /// Remembered video device link. Compared with RCVideoDevice.DeviceLink and persisted by
        /// SetVideoDevice.
        /// </summary>
        public string videoDevice { get; set; }
        /// <summary>
        /// What the local user is sharing. The Share* methods set it before the server confirms,
        /// and StopSharing reads it to choose the native stop call.
        /// </summary>
        public Sharing SharingType { get; set; }
        /// <summary>
        /// Reset to null at the start of every ShareDevice, ShareApplication and ShareDesktop call.
        /// </summary>
        static public string SharingWasCancelledUserDevicePk = null;

        /// <summary>
        /// The open "permission to share" dialog, or null. ConnectionDidReceiveRequestToShareScreen
        /// and OnPermissionTimeoutEvent share it, both running on the dispatcher.
        /// </summary>
        private MessageWindow sharingPermissionMessageWindow;
        /// <summary>
        /// Set by OnPermissionTimeoutEvent before it closes the dialog. The code waiting on
        /// ShowDialog then knows to send no answer.
        /// </summary>
        private bool sharingPermissionTimedOut = false;

        /// <summary>
        /// When true, every participant is muted locally, including ones who join later (see the
        /// Added branch of UpdateSessionClientList).
        /// </summary>
        private bool isUsingDialIn { get; set; }

        /// <summary>
        /// Sent as the disable-all-audio stream flag. ConnectToSSProtocol sets it from the
        /// SessionAutomaticallyDisableAllAudio preference on every connect.
        /// </summary>
        public static bool DisableAllAudio = false;

        /// <summary>
        /// Limits RequestLocalDocument to one native request per Create.
        /// </summary>
        public bool hasRequestedLocalDocument = false;

        /// <summary>
        /// The static constructor runs once, before the first static member is used, so the
        /// instance exists for the first call. The null test can only succeed here.
        /// </summary>
        static SessionController()
        {
            if (sessionController == null)
            {
                sessionController = new SessionController();
            }
        }

        /// <summary>
        /// Builds empty user, file and sessionUsers dictionaries but leaves serverUsers null.
        /// Device and desktop lists start null. The remembered devices come from CookieHolder, and
        /// the instance subscribes to preference saves.
        /// </summary>
        private SessionController()
        {
            connectionInfoDictionary = new Dictionary<string, ConnectionInfoPrivate>();
            cookieToSessionDictionary = new Dictionary<uint, Session>();
            userList = new Dictionary<string, RCUser>();
            fileList = new Dictionary<int, RCSessionFile>();
            sessionUsers = new Dictionary<string, RCUser>();
            SharingUser = null;
            Desktops = null;
            SharingType = Sharing.kSharingNone;
            InputDevices = null;
            OutputDevices = null;
            audioInputDevice = CookieHolder.SelectedAudioInputDevice;
            audioOutputDevice = CookieHolder.SelectedAudioOutputDevice;
            videoDevice = CookieHolder.SelectedVideoDevice;
            // PreferencesDidSave is static and works through the `sessionController` field, not
            // through the instance that subscribed it.
            SlingshotPreferences.PreferencesHandler += PreferencesDidSave;
        }

        /// <summary>
        /// Pushes saved preferences to the live connection. It returns early before Create or after
        /// Destroy, when there is no instance or session to update.
        /// </summary>
        public static void PreferencesDidSave(object sender, EventArgs e)
        {
            if (sessionController == null || sessionController.session == null)
            {
                return;
            }
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);

            // The Show preferences are inverted because the native setters take a "hides" flag.
            // For example, GeneralShowMouseWhileMirroring = true gives showMouse 0, which is sent
            // to ConnectionSetHidesMouseCursorWhileMirroring. The disconnect preference is sent as
            // is.
            int showMouse = SlingshotPreferences.GeneralShowMouseWhileMirroring ? 0 : 1;
            int showSlingshot = SlingshotPreferences.GeneralShowSlingshotWhileMirroring ? 0 : 1;
            int disconnectMirroring = SlingshotPreferences.SessionDisconnectAppMirroring ? 1 : 0;

            connectionInfo.slingshot.ConnectionSetHidesMouseCursorWhileMirroring(connectionInfo.COMConnectionCookie, (uint)showMouse);
            connectionInfo.slingshot.ConnectionSetHidesSlingshotWhileMirroring(connectionInfo.COMConnectionCookie, (uint)showSlingshot);
            connectionInfo.slingshot.ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(connectionInfo.COMConnectionCookie, (uint)disconnectMirroring);

            // Re-sends the four stream-disable flags so that changes to the hide preferences take
            // effect immediately.
            ApplyDisabledFlags(connectionInfo);
        }

        /// <summary>
        /// Public entry point for other code that changes mute or audio settings. It needs a
        /// current session and User.
        /// </summary>
        public static void ApplyDisabledFlags()
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            ApplyDisabledFlags(connectionInfo);
        }

        /// <summary>
        /// Packs the mute, disable-all, hide-webcam and hide-screens states into 0/1 values for one
        /// native call. The mute flag follows User.isMuted, while ConnectToSSProtocol sends the
        /// SessionAutomaticallyMuteMyself preference at connect time.
        /// </summary>
        private static void ApplyDisabledFlags(ConnectionInfoPrivate connectionInfo)
        {
            int muteSelf = sessionController.User.isMuted ? 1 : 0;
            int disableAll = SessionController.DisableAllAudio ? 1 : 0;
            int hideWebcam = SlingshotPreferences.SessionHideSharedWebcams ? 1 : 0;
            int hideScreens = SlingshotPreferences.SessionHideSharedScreens ? 1 : 0;

            connectionInfo.slingshot.ConnectionSetStreamDisabled(connectionInfo.COMConnectionCookie, (uint)muteSelf, (uint)disableAll, (uint)hideWebcam, (uint)hideScreens);
        }

        /// <summary>
        /// Returns a new list of the current values. Later adds and removes in userList do not show
        /// in it, but its RCUser objects are the same instances the merge updates.
        /// </summary>
        public static List<RCUser> GetUserList()
        {
            return sessionController.userList.Values.ToList();
        }

        /// <summary>
        /// Looks up a participant by device PK and returns null when the key is absent.
        /// </summary>
        public static RCUser UserForDevicePK(string devicePK)
        {
            RCUser user = null;
            bool found = sessionController.userList.TryGetValue(devicePK, out user);

            if (!found)
            {
                user = null;
            }
            return user;
        }

        public static RCUser GetAppUser()
        {
            return sessionController.User;
        }

        public static RCUser GetSharingUser()
        {
            return sessionController.SharingUser;
        }

        public static List<RCSessionFile> GetFileList()
        {
            return sessionController.fileList.Values.ToList();
        }

        /// <summary>
        /// Count of known shared files, including ones that are uploading or failed.
        /// </summary>
        public static int GetFileCount()
        {
            return sessionController.fileList.Count();
        }

        public static List<RCAudioDevice> GetInputDevices()
        {
            return sessionController.InputDevices;
        }

        public static List<RCAudioDevice> GetOutputDevices()
        {
            return sessionController.OutputDevices;
        }

        /// <summary>
        /// Asynchronous form: the refresh is only queued, so this returns the list from the
        /// previous enumeration (null on the first call).
        /// </summary>
        public static List<RCVideoDevice> GetVideoDevices()
        {
            return GetVideoDevices(false);
        }

        /// <summary>
        /// With synchonous = true, Dispatcher.Invoke finishes the enumeration before the list is
        /// read. With false, the caller gets the previous list.
        /// </summary>
        public static List<RCVideoDevice> GetVideoDevices(bool synchonous)
        {
            UpdateVideoDevices(synchonous);
            return sessionController.VideoDevices;
        }

        /// <summary>
        /// Enumerates desktops only on first use. UpdateDesktops leaves the field unchanged when
        /// the native call returns no JSON, so the result can still be null.
        /// </summary>
        public static List<RCDesktop> GetDesktops()
        {
            if (sessionController.Desktops == null)
            {
                UpdateDesktops();
            }
            return sessionController.Desktops;
        }

        /// <summary>
        /// Linear search of the cached Desktops for a matching Index. It returns "" when none
        /// matches, and Desktops must already be filled, for example by GetDesktops.
        /// </summary>
        public static string GetDesktopByIndex(int index)
        {
            string name = "";

            foreach (RCDesktop desktop in sessionController.Desktops)
            {
                if (desktop.Index == index)
                {
                    name = desktop.Name;
                    break;
                }
            }

            return name;
        }

        /// <summary>
        /// Re-queries the native visible-window list on every call, so the result reflects windows
        /// opened or closed since the last call.
        /// </summary>
        public static List<RCApplication> GetApplications()
        {
            UpdateApplications();
            return sessionController.Applications;
        }

        /// <summary>
        /// Matches an app that has child windows against each child's Hwnd, and an app without
        /// children against its own Hwnd. It returns the owning app's name, or "" when no window
        /// has that handle.
        /// </summary>
        public static string GetApplicationForHWND(int hwnd)
        {
            var appName = "";

            foreach (RCApplication app in sessionController.Applications)
            {
                if (app.Windows.Count > 0)
                {
                    foreach (RCApplication window in app.Windows)
                    {
                        if (window.Hwnd == hwnd)
                        {
                            appName = app.AppName;
                            break;
                        }
                    }
                }
                else if (app.Hwnd == hwnd)
                {
                    appName = app.AppName;
                    break;
                }
            }

            return appName;
        }

        /// <summary>
        /// Returns the native pointer to the frame buffer for a video stream, for the view code
        /// that draws it. The stream ID is cast to uint for the native API.
        /// </summary>
        public static nint GetBackBuffer(int streamID)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            return connectionInfo.slingshot.GetBackBuffer((uint)streamID);
        }

        /// <summary>
        /// The native call returns 1 when the stream's buffer has a frame not yet consumed. Any
        /// other value maps to false.
        /// </summary>
        public static bool GetBackBufferDirty(int streamID)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            return (connectionInfo.slingshot.GetBackBufferDirty((uint)streamID) == 1);
        }

        public static void SetBackBufferPoint(int streamID, int x, int y)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.SetBackBufferPoint((uint)streamID, x, y);
        }

        /// <summary>
        /// Queued on the dispatcher so the native recording call runs on the UI thread.
        /// ConnectionDidStart calls this after queuing the device refreshes, so it runs after them.
        /// </summary>
        public static void BeginRecordingAudio()
        {
            App.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                    connectionInfo.slingshot.ConnectionAudioStartRecording(connectionInfo.COMConnectionCookie);
                })
            );
        }

        /// <summary>
        /// Stores the flag for users who join later, then applies it to every current participant.
        /// The local user is included, and MuteUser routes that case to ToggleMute, so dial-in also
        /// mutes the local user's own audio.
        /// </summary>
        public static void SetIsUsingDialIn(bool isUsingDialIn)
        {
            sessionController.isUsingDialIn = isUsingDialIn;
            foreach (RCUser user in sessionController.userList.Values)
            {
                MuteUser(isUsingDialIn, user);
            }
        }

        /// <summary>
        /// Records the mute on the user object. A remote participant is muted with
        /// ConnectionLocallyMuteUser keyed by device PK, and the requested state is returned. For
        /// the local user the call becomes ToggleMute, which returns the resulting User.isMuted.
        /// </summary>
        public static bool MuteUser(bool mute, RCUser user)
        {
            SlingshotLog.WriteLine("SessionControlle - MuteUser(" + mute + ", " + user.DisplayName + ")", SlingshotLog.Level.Debug);
            user.isMutedBySessionUser = mute;
            if (!sessionController.User.Equals(user))
            {
                SlingshotLog.WriteLine("SessionController - Muting Local User: " + user.devicePK + " aid: " + user.audioStreamID + " muted: " + (mute ? "true" : "false"), SlingshotLog.Level.Debug);
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                uint muteValue = mute ? ((uint)1) : ((uint)0);
                connectionInfo.slingshot.ConnectionLocallyMuteUser(connectionInfo.COMConnectionCookie, user.devicePK, muteValue);
                return mute;
            }
            else
            {
                return ToggleMute(mute);
            }
        }

        /// <summary>
        /// Sets the mute state on both User and the userList entry with the same device PK, since
        /// they can be separate objects. The local user must already be in userList:
        /// UserForDevicePK returns null otherwise, and setting `me.isMuted` throws.
        /// </summary>
        public static bool ToggleMute(bool mute)
        {
            SlingshotLog.WriteLine("SessionController - ToggleMute(" + mute + ")", SlingshotLog.Level.Debug);
            sessionController.User.isMuted = mute;
            RCUser me = UserForDevicePK(sessionController.User.devicePK);
            me.isMuted = mute;

            // Chooses the native call from the state just stored: false sends ConnectionUnmute,
            // true sends ConnectionMute.
            if (!sessionController.User.isMuted)
            {
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                connectionInfo.slingshot.ConnectionUnmute(connectionInfo.COMConnectionCookie);
            }
            else
            {
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                connectionInfo.slingshot.ConnectionMute(connectionInfo.COMConnectionCookie);
            }

            return sessionController.User.isMuted;
        }

        /// <summary>
        /// Flips the current local mute state. For example, isMuted false calls ToggleMute(true)
        /// and returns true.
        /// </summary>
        public static bool ToggleMute()
        {
            SlingshotLog.WriteLine("SessionController - ToggleMute", SlingshotLog.Level.Debug);
            SlingshotLog.WriteLine("     sessionController.User.isMuted = " + sessionController.User.isMuted, SlingshotLog.Level.Debug);
            return ToggleMute(!sessionController.User.isMuted);
        }

        /// <summary>
        /// Flips User.isHeld first, then sends the matching native hold or unhold. Unlike
        /// Hold/Unhold(Session) further down, this keeps the flag in step.
        /// </summary>
        public static void ToggleHold()
        {
            if (sessionController.User.isHeld)
            {
                sessionController.User.isHeld = false;
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                connectionInfo.slingshot.ConnectionUnhold(connectionInfo.COMConnectionCookie);
            }
            else
            {
                sessionController.User.isHeld = true;
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                connectionInfo.slingshot.ConnectionHold(connectionInfo.COMConnectionCookie);
            }
        }

        /// <summary>
        /// Starts or stops the local camera. The return value says whether video is on after the
        /// call: true when a start succeeds, false when a stop succeeds. A failed start returns
        /// false and a failed stop returns true, each with errorMessage filled in.
        /// </summary>
        public static bool ToggleVideo(out string errorMessage)
        {
            errorMessage = null;
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);

            // Checks that the remembered device is still in the cached list (an empty list stands
            // in for a null one). If it is not, a synchronous re-enumeration picks a fallback
            // device before the null test below.
            bool bFoundDevice = false;
            foreach (RCVideoDevice dev in sessionController.VideoDevices ?? new List<RCVideoDevice>())
            {
                if (String.Equals(dev.DeviceLink, sessionController.videoDevice))
                {
                    bFoundDevice = true;
                    break;
                }
            }

            if (!bFoundDevice)
            {
                UpdateVideoDevices(true);
            }

            // videoDevice is still null after a refresh only when no device could be selected, for
            // example when no camera is attached. The call then fails without touching the native
            // video state.
            if (sessionController.videoDevice == null)
            {
                UpdateVideoDevices(true);
                if (sessionController.videoDevice == null)
                {
                    errorMessage = "Unable to start sharing video.  Unable to detect video device.  Please try again.";
                    return false;
                }
            }

            uint status;
            int videoState = 0;
            // A videoState of 1 means the camera stream is running, so this call turns it off.
            connectionInfo.slingshot.ConnectionVideoIsStarted(connectionInfo.COMConnectionCookie, out videoState);

            if (videoState == 1)
            {
                connectionInfo.slingshot.ConnectionVideoStop(connectionInfo.COMConnectionCookie, out status);
                // For ConnectionVideoStop and the calls below, a status of 0 means failure.
                if (status == 0)
                {
                    errorMessage = "Unable to stop sharing video.  Please try again.";
                    return true;
                }
                return false;
            }

            bool success = false;
            // The device is set again before every start so that a selection changed since the
            // last start takes effect.
            connectionInfo.slingshot.ConnectionSetVideoDevice(connectionInfo.COMConnectionCookie, sessionController.videoDevice, out status);
            success = status != 0;
            if (!success)
            {
                errorMessage = "Unable to start sharing video.  Unable to set video device.  Please try again.";
                return false;
            }

            connectionInfo.slingshot.ConnectionVideoStart(connectionInfo.COMConnectionCookie, out status);
            if (status == 0)
            {
                errorMessage = "Unable to start sharing video.  Unable to start the video stream.  Please try again.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queued on the dispatcher. It reads parallel native arrays (name, ID, bus, selected) for
        /// ioDevicesCount entries and splits them by bus: 1 is input, anything else output. The
        /// remembered device is marked selected alongside the native flag. A remembered ID missing
        /// from the new list is reset to null. Both lists are replaced only at the end, so readers
        /// see the old lists until then.
        /// </summary>
        public static void UpdateAudioDevices()
        {
            App.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                uint ioDevicesCount = 0;
                string[] ioDeviceNames;
                string[] ioDeviceIDs;
                uint[] ioDeviceIsInputs;
                uint[] ioDeviceIsSelected;
                connectionInfo.slingshot.ConnectionEnumerateAudioDevices(connectionInfo.COMConnectionCookie, out ioDevicesCount, out ioDeviceNames, out ioDeviceIDs, out ioDeviceIsInputs, out ioDeviceIsSelected);
                List<RCAudioDevice> inputDevices = new List<RCAudioDevice>();
                List<RCAudioDevice> outputDevices = new List<RCAudioDevice>();

                // Every output array is indexed with the same i, so the native call must return
                // arrays of at least ioDevicesCount elements.
                for (int i = 0; i < (int)ioDevicesCount; i++)
                {
                    string name = ioDeviceNames[i];
                    string ID = ioDeviceIDs[i];
                    int bus = (int)ioDeviceIsInputs[i];
                    int selected = (int)ioDeviceIsSelected[i];
                    RCAudioDevice dev = new RCAudioDevice();
                    dev.DeviceName = name;
                    dev.DeviceID = ID;
                    dev.bus = bus;
                    dev.isSelected = (selected == 1);
                    if (bus == 1)
                    {
                        // input
                        if (sessionController.audioInputDevice != null && String.Equals(sessionController.audioInputDevice, dev.DeviceID, StringComparison.Ordinal))
                        {
                            // select!
                            dev.isSelected = true;
                        }

                        inputDevices.Add(dev);
                    }
                    else
                    {
                        // output
                        if (sessionController.audioOutputDevice != null && String.Equals(sessionController.audioOutputDevice, dev.DeviceID, StringComparison.Ordinal))
                        {
                            dev.isSelected = true;
                        }

                        outputDevices.Add(dev);
                    }
                }

                // Example: the remembered input is "A" but the enumeration returns inputs "B" and
                // "C". The search finds nothing and audioInputDevice becomes null, so the next
                // SetAudioInputDevice deselects every other input.
                if (sessionController.audioInputDevice != null)
                {
                    bool foundSelectedDevice = false;
                    foreach (RCAudioDevice dev in inputDevices)
                    {
                        if (String.Equals(sessionController.audioInputDevice, dev.DeviceID, StringComparison.Ordinal))
                        {
                            foundSelectedDevice = true;
                            break;
                        }
                    }

                    if (!foundSelectedDevice)
                    {
                        SlingshotLog.WriteLine("Did not find selected input device, need to switch to other audio input!", SlingshotLog.Level.Debug);
                        sessionController.audioInputDevice = null;
                    }
                }

                // Same check for outputs. A missing remembered output is forgotten so that the
                // native selection flags stand on their own.
                if (sessionController.audioOutputDevice != null)
                {
                    bool foundSelectedDevice = false;
                    foreach (RCAudioDevice dev in outputDevices)
                    {
                        if (String.Equals(sessionController.audioOutputDevice, dev.DeviceID, StringComparison.Ordinal))
                        {
                            foundSelectedDevice = true;
                            break;
                        }
                    }

                    if (!foundSelectedDevice)
                    {
                        SlingshotLog.WriteLine("Did not find selected output device, need to switch to other audio output!", SlingshotLog.Level.Debug);
                        sessionController.audioOutputDevice = null;
                    }
                }

                sessionController.InputDevices = inputDevices;
                sessionController.OutputDevices = outputDevices;
            }));
        }

        public static void UpdateVideoDevices()
        {
            UpdateVideoDevices(false);
        }

        /// <summary>
        /// Builds the video list and enforces one selected device. The remembered link wins, and
        /// the native default flag is overwritten for every entry. When nothing matches and devices
        /// exist, the first one is selected and passed to SetVideoDevice. The work runs on the
        /// dispatcher, with Invoke when synchronous and BeginInvoke otherwise.
        /// </summary>
        public static void UpdateVideoDevices(bool synchronous)
        {
            ThreadStart work = delegate
            {
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                uint deviceCount = 0;
                string[] deviceNames = null;
                string[] deviceLinks = null;
                uint[] deviceIsDefault = null;
                connectionInfo.slingshot.ConnectionEnumerateVideoDevices(connectionInfo.COMConnectionCookie, out deviceCount, out deviceNames, out deviceLinks, out deviceIsDefault);
                List<RCVideoDevice> devices = new List<RCVideoDevice>();
                bool foundSelectedDevice = false;
                for (int i = 0; i < (int)deviceCount; i++)
                {
                    RCVideoDevice dev = new RCVideoDevice();
                    dev.DeviceName = deviceNames[i];
                    dev.DeviceLink = deviceLinks[i];
                    dev.isSelected = (deviceIsDefault[i] != 0);

                    // Example: remembered "X" and devices [P, X] give P unselected and X selected.
                    // The native default flag only matters until this line.
                    if (sessionController.videoDevice != null && String.Equals(sessionController.videoDevice, dev.DeviceLink))
                    {
                        foundSelectedDevice = true;
                        dev.isSelected = true;
                    }
                    else
                    {
                        dev.isSelected = false;
                    }
                    devices.Add(dev);
                }

                // Example: remembered "X" and devices [P, Q] give P selected and
                // SetVideoDevice(P), which sets videoDevice = P if the native call accepts it.
                if (!foundSelectedDevice && devices.Count != 0)
                {
                    RCVideoDevice device = devices[0];
                    device.isSelected = true;
                    SetVideoDevice(device);
                }

                // Covers a null remembered device that the previous block could not replace
                // because SetVideoDevice failed. The first device is tried once more.
                if (sessionController.videoDevice == null && devices.Count != 0)
                {
                    RCVideoDevice device = devices[0];
                    device.isSelected = true;
                    SetVideoDevice(device);
                }

                // Replaced after selection so that readers never see a half-built list.
                sessionController.VideoDevices = devices;
            };

            if (synchronous)
            {
                App.Current.Dispatcher.Invoke(work);
            }
            else
            {
                App.Current.Dispatcher.BeginInvoke(work);
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. It parses a JSON array of objects with
        /// "name", "index" and "rect", and the returned count is not used. Desktops is replaced
        /// only when JSON came back. JArray.Parse throws on malformed text rather than returning
        /// null.
        /// </summary>
        public static void UpdateDesktops()
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            uint desktopsCount = 0;
            string retJson = null;
            connectionInfo.slingshot.ConnectionShareDesktopEnumerateDesktops(connectionInfo.COMConnectionCookie, out desktopsCount, ref retJson);
            List<RCDesktop> desktops = new List<RCDesktop>();
            if (retJson != null)
            {
                JArray jObj = JArray.Parse(retJson);
                if (jObj != null)
                {
                    RCDesktop desktop;
                    // `dynamic` items make the indexer and casts bind at run time through the
                    // Microsoft.CSharp binder. A missing key or wrong type fails here, not at
                    // compile time.
                    foreach (dynamic item in jObj)
                    {
                        desktop = new RCDesktop();
                        desktop.Name = (string)item["name"];
                        desktop.Index = (int)item["index"];
                        desktop.StringRect = (string)item["rect"];
                        desktops.Add(desktop);
                    }
                    sessionController.Desktops = desktops;
                }
            }
        }

        /// <summary>
        /// Gets the visible-window JSON through ShareAppGetWindows and builds one RCApplication per
        /// array element. Applications is always replaced, with an empty list when no JSON came
        /// back.
        /// </summary>
        public static void UpdateApplications()
        {
            string retJson;
            ShareAppGetWindows(sessionController.session, out retJson);
            List<RCApplication> apps = new List<RCApplication>();
            if (retJson != null)
            {
                JArray jObj = JArray.Parse(retJson);
                if (jObj != null)
                {
                    RCApplication app;
                    foreach (JToken item in jObj)
                    {
                        app = new RCApplication(item);

                        apps.Add(app);
                    }
                }
            }
            sessionController.Applications = apps;
        }

        /// <summary>
        /// Returns true without a native call when the device is already marked selected. Otherwise
        /// a native status of exactly 1 counts as success. It then deselects the previously
        /// remembered input, or every other input if none was remembered, and remembers and saves
        /// the new ID. InputDevices must be non-null.
        /// </summary>
        public static bool SetAudioInputDevice(RCAudioDevice device)
        {
            SlingshotLog.WriteLine("SetAudioInputDevice", SlingshotLog.Level.Debug);
            bool success = false;
            uint status = 0;

            if (device.isSelected)
            {
                return true;
            }

            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionSetAudioInputDevice(connectionInfo.COMConnectionCookie, device.DeviceID, out status);
            success = status == 1;
            if (success)
            {
                device.isSelected = true;
                foreach (RCAudioDevice mydevice in sessionController.InputDevices)
                {
                    // Example: nothing remembered and inputs A (native-selected) and B; choosing B
                    // clears A because audioInputDevice is null and A ≠ B. With "A" remembered,
                    // only A is cleared.
                    if (String.Equals(sessionController.audioInputDevice, mydevice.DeviceID, StringComparison.Ordinal) || (sessionController.audioInputDevice == null && !String.Equals(device.DeviceID, mydevice.DeviceID, StringComparison.Ordinal)))
                    {
                        mydevice.isSelected = false;
                    }
                }
                sessionController.audioInputDevice = device.DeviceID;
                CookieHolder.SelectedAudioInputDevice = device.DeviceID;
                CookieHolder.SaveToStorage();
            }

            return success;
        }

        /// <summary>
        /// Same flow as SetAudioOutputDevice's input twin, but it clears only the entry matching
        /// the remembered output and stops at the first match. With nothing remembered,
        /// String.Equals(null, id) is false, so no other entry is cleared.
        /// </summary>
        public static bool SetAudioOutputDevice(RCAudioDevice device)
        {
            SlingshotLog.WriteLine("SetAudioOutputDevice", SlingshotLog.Level.Debug);
            bool success = false;
            uint status = 0;

            if (device.isSelected)
            {
                return true;
            }

            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionSetAudioOutputDevice(connectionInfo.COMConnectionCookie, device.DeviceID, out status);
            success = status == 1;
            if (success)
            {
                device.isSelected = true;
                foreach (RCAudioDevice mydevice in sessionController.OutputDevices)
                {
                    if (String.Equals(sessionController.audioOutputDevice, mydevice.DeviceID, StringComparison.Ordinal))
                    {
                        mydevice.isSelected = false;
                        break;
                    }
                }
                sessionController.audioOutputDevice = device.DeviceID;
                CookieHolder.SelectedAudioOutputDevice = device.DeviceID;
                CookieHolder.SaveToStorage();
            }

            return success;
        }

        /// <summary>
        /// Always calls the native setter, even for the current device. Any non-zero status counts
        /// as success, and only then is the link remembered and saved. The isSelected flags are
        /// left for the caller or the next UpdateVideoDevices to adjust.
        /// </summary>
        public static bool SetVideoDevice(RCVideoDevice device)
        {
            SlingshotLog.WriteLine("SetVideoDevice", SlingshotLog.Level.Debug);
            bool success = false;
            uint status = 0;

            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionSetVideoDevice(connectionInfo.COMConnectionCookie, device.DeviceLink, out status);
            success = status != 0;
            if (success)
            {
                sessionController.videoDevice = device.DeviceLink;
                CookieHolder.SelectedVideoDevice = device.DeviceLink;
                CookieHolder.SaveToStorage();
            }

            return success;
        }

        /// <summary>
        /// Starts Explorer with `/select,"path"`, which opens the containing folder with the file
        /// highlighted. Disposing the Process object only releases this handle; Explorer keeps
        /// running.
        /// </summary>
        public static void ViewFileInExplorer(RCSessionFile file)
        {
            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = "explorer.exe";
                proc.StartInfo.Arguments = "/select,\"" + file.FilePath + "\"";
                proc.Start();
            }
        }

        /// <summary>
        /// Merges serverUsers into userList in two passes. The first adds newcomers, and for known
        /// users detects transitions by comparing old and new flags, copies the new values onto the
        /// existing object and queues listener notifications. The second collects users absent from
        /// the server list, notifies about them, and removes them after enumeration, since removing
        /// from a Dictionary inside its foreach would throw.
        /// </summary>
        public void UpdateSessionClientList()
        {
            if (serverUsers == null) return;

            foreach (var entry in serverUsers)
            {
                {
                    RCUser usr = entry.Value;
                    string devicePK = entry.Key;
                    bool Added = false;

                    RCUser foundUser = null;
                    // serverUsers is keyed by devicePK (see
                    // ConnectionDidReceiveUpdatedClientList), so the entry key and usr.devicePK
                    // agree. A newcomer leaves foundUser null, skips the transition block and is
                    // handled under Added.
                    bool found = userList.TryGetValue(devicePK, out foundUser);
                    if (!found)
                    {
                        SlingshotLog.WriteLine("Didn't find user In userList adding!", SlingshotLog.Level.Debug);
                        userList.Add(usr.devicePK, usr);
                        Added = true;
                    }

                    if (foundUser != null)
                    {
                        bool disconnectedMirroring = false;
                        bool connectedMirroring = false;
                        bool connectedAudio = false;
                        bool disconnectedAudio = false;
                        bool mirroredDeviceNameChange = false;
                        bool mirroredStateDisconnect = false;
                        bool mirroredStateConnect = false;
                        bool changedSharingDeviceName = false;

                        // At most one mirroring transition per user, checked in order: the local
                        // user stopping, the local user starting, someone stopping while a
                        // SharingUser is recorded, then anyone starting. Example: a remote user
                        // whose stored isVideoSharing is false and new value true gives
                        // mirroredStateConnect.
                        if (foundUser.Equals(User)
                            && ((usr.isVideoSharing == false)
                                && (foundUser.isVideoSharing == true)))
                            disconnectedMirroring = true;
                        else if (foundUser.Equals(User)
                            && (((usr.isVideoSharing == true)
                                && (foundUser.isVideoSharing == false))))
                            connectedMirroring = true;
                        else if ((SharingUser != null)
                            && ((usr.isVideoSharing == false)
                                && (foundUser.isVideoSharing == true)))
                            mirroredStateDisconnect = true;
                        else if ((usr.isVideoSharing == true)
                            && (foundUser.isVideoSharing == false))
                            mirroredStateConnect = true;

                        // Audio join and leave are detected independently of the mirroring chain,
                        // so one update can raise both kinds of event.
                        if ((usr.isAudioConnected == true) && (foundUser.isAudioConnected == false))
                            connectedAudio = true;
                        if ((usr.isAudioConnected == false) && (foundUser.isAudioConnected == true))
                            disconnectedAudio = true;

                        if (usr.sharingDeviceName != foundUser.sharingDeviceName)
                            changedSharingDeviceName = true;

                        // The flags are copied only after every comparison above, because the
                        // transition checks read the old values on foundUser.
                        foundUser.isHeld = usr.isHeld;
                        foundUser.isMuted = usr.isMuted;
                        foundUser.isVideoConnected = usr.isVideoConnected;
                        foundUser.isAudioConnected = usr.isAudioConnected;
                        foundUser.isVideoSharing = usr.isVideoSharing;
                        foundUser.sharingDeviceName = usr.sharingDeviceName;
                        foundUser.DisplayName = usr.DisplayName;
                        foundUser.Location = usr.Location;
                        foundUser.AvatarUrl = usr.AvatarUrl;
                        foundUser.UserType = usr.UserType;
                        foundUser.videoStreamID = usr.videoStreamID;

                        // SharingUser changes here synchronously, while listeners are told later
                        // on the dispatcher. The closures capture foundUser, which is a fresh
                        // local per loop iteration.
                        if (disconnectedMirroring)
                        {
                            SharingUser = null;
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserMirroringDisconnect(User);
                                })
                            );
                        }
                        else if (connectedMirroring)
                        {
                            SharingUser = User;
                            SlingshotLog.WriteLine("Sharing User device Name: " + SharingUser.sharingDeviceName, SlingshotLog.Level.Debug);
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserMirroringConnect(User);
                                })
                            );
                        }
                        else if (mirroredStateDisconnect)
                        {
                            SharingUser = null;
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserMirroringDisconnect(foundUser);
                                })
                            );
                        }
                        else if (mirroredStateConnect)
                        {
                            this.SharingUser = foundUser;
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserMirroringConnect(foundUser);
                                })
                            );
                        }

                        if (connectedAudio)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserAudioConnect(foundUser);
                                })
                            );
                        }
                        else if (disconnectedAudio)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserAudioDisconnect(foundUser);
                                })
                            );
                        }

                        if (disconnectedAudio)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserAudioDisconnect(foundUser);
                                })
                            );
                        }

                        // A change of the device or app name someone is sharing is reported
                        // separately, so the UI can relabel the mirrored view.
                        if (changedSharingDeviceName)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                delegate
                                {
                                    ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                    connectionInfo.userListener.DidReceiveAppUserMirroringDeviceNameChange(foundUser);
                                })
                            );
                        }
                    }

                    // For a newcomer the dispatcher work does several things. It mutes them if
                    // dial-in is active and reports the connection. If nobody is recorded as
                    // sharing and they already are, it makes them SharingUser. Their audio-connect
                    // event is queued once more so that it runs after the rest of this work item.
                    if (Added)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                            delegate
                            {
                                if (this.isUsingDialIn)
                                {
                                    MuteUser(true, usr);
                                }
                                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                connectionInfo.userListener.DidReceiveUserConnect(usr);

                                if (this.SharingUser == null && usr.isVideoSharing)
                                {
                                    this.SharingUser = usr;
                                    connectionInfo.userListener.DidReceiveAppUserMirroringConnect(usr);
                                }

                                App.Current.Dispatcher.BeginInvoke(new ThreadStart(
                                     delegate
                                     {
                                         connectionInfo.userListener.DidReceiveAppUserAudioConnect(usr);
                                     })
                                 );
                            })
                        );
                    }

                    // Keeps the separately held local User object in step for the fields shown
                    // about the local participant.
                    if (User.Equals(usr))
                    {
                        User.Location = usr.Location;
                        User.AvatarUrl = usr.AvatarUrl;
                        User.sharingDeviceName = usr.sharingDeviceName;
                    }
                }
            }

            // Second pass: anyone in userList but not in the new server list has left.
            List<RCUser> disconnectedUsers = new List<RCUser>();
            foreach (var entry in userList)
            {
                {
                    RCUser usr = entry.Value;
                    string devicePK = entry.Key;
                    RCUser foundUser = null;
                    bool found = serverUsers.TryGetValue(devicePK, out foundUser);
                    if (!found)
                    {
                        disconnectedUsers.Add(usr);
                        // Disconnect handling runs later on the dispatcher, after the user has
                        // been removed below. It closes the user's webcam window if they had a
                        // stream, and the mirrored window if they were sharing, then resets those
                        // fields.
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                            delegate
                            {
                                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.session);
                                connectionInfo.userListener.DidReceiveUserDisconnect(usr);
                                if (usr.videoStreamID != (int)StreamID.None)
                                {
                                    connectionInfo.videoListener.DidCloseVideoWindow(this.session, usr.videoStreamID);
                                    usr.videoStreamID = (int)StreamID.None;
                                }

                                if (usr.isVideoSharing)
                                {
                                    connectionInfo.videoListener.DidCloseVideoWindow(this.session, (int)StreamID.Mirrored);
                                    usr.isVideoSharing = false;
                                    usr.isAudioConnected = false;
                                }
                            })
                        );
                    }
                }
            }

            // Removal happens only after the enumeration above has finished.
            foreach (RCUser usr in disconnectedUsers)
            {
                if (userList[usr.devicePK] != null)
                {
                    userList.Remove(usr.devicePK);
                }
            }

            if (userList == null)
            {
                SlingshotLog.WriteLine("User list null.", SlingshotLog.Level.Debug);
            }
            else
            {
                SlingshotLog.WriteLine("Session has: " + userList.Count() + " users.", SlingshotLog.Level.Debug);
            }
        }

        /// <summary>
        /// Chooses credentials for server commands. Guests send user ID "0" with the guest cookie;
        /// logged-in users send their user ID and login cookie. The device ID is the same either
        /// way. ConnectToSSProtocol picks its own pair, passing the guest cookie as the user ID for
        /// guests.
        /// </summary>
        public static void GetUserIDDeviceIDAndLoginCookie(out string userId, out string deviceId, out string loginCookie)
        {
            string outDevID;
            string outUserID;
            string outToken;
            if (!CookieHolder.IsLoggedIn())
            {
                outUserID = "0";
                outDevID = CookieHolder.DeviceID;
                outToken = CookieHolder.GuestCookie;
            }
            else
            {
                outUserID = CookieHolder.UserId;
                outDevID = CookieHolder.DeviceID;
                outToken = CookieHolder.LoginCookie;
            }

            userId = outUserID;
            deviceId = outDevID;
            loginCookie = outToken;
        }

        public static Sharing CurrentSharingType()
        {
            return sessionController.SharingType;
        }

        /// <summary>
        /// Sets SharingType and the shared name before queueing, so StopSharing and the command
        /// callback see the pending share. The StartSharingCommand goes to the queue with this
        /// instance as callback, and CommandDidFinishSuccessfully continues once the server
        /// answers. The last argument is 0 because device sharing needs no window or desktop.
        /// </summary>
        public static void ShareDevice()
        {
            SessionController.SharingWasCancelledUserDevicePk = null;
            sessionController.SharingType = Sharing.kSharingiOS;
            SetSharedDeviceName("Device");
            string deviceId;
            string userId;
            string token;
            GetUserIDDeviceIDAndLoginCookie(out userId, out deviceId, out token);
            StartSharingCommand command = new StartSharingCommand(userId, deviceId, token, sessionController.session.sessionID, Sharing.kSharingiOS, 0);
            CommandQueueController.get().AddCommandToQueueWithCallback(command, sessionController);
        }

        /// <summary>
        /// Carries the window handle in the command's last argument. CommandDidFinishSuccessfully
        /// reads it back with GetHWND and passes it to ShareAppStart.
        /// </summary>
        public static void ShareApplication(int HWND, string appName)
        {
            SessionController.SharingWasCancelledUserDevicePk = null;
            sessionController.SharingType = Sharing.kSharingApp;
            SetSharedDeviceName(appName);
            string deviceId;
            string userId;
            string token;
            GetUserIDDeviceIDAndLoginCookie(out userId, out deviceId, out token);
            StartSharingCommand command = new StartSharingCommand(userId, deviceId, token, sessionController.session.sessionID, Sharing.kSharingApp, HWND);
            CommandQueueController.get().AddCommandToQueueWithCallback(command, sessionController);
        }

        /// <summary>
        /// The desktop index travels in the same slot as a window handle. GetHWND returns it, and
        /// it is cast to uint for ShareDesktopStart.
        /// </summary>
        public static void ShareDesktop(int desktopIndex)
        {
            SessionController.SharingWasCancelledUserDevicePk = null;
            sessionController.SharingType = Sharing.kSharingDesktop;
            SetSharedDeviceName("Desktop");
            string deviceId;
            string userId;
            string token;
            GetUserIDDeviceIDAndLoginCookie(out userId, out deviceId, out token);
            StartSharingCommand command = new StartSharingCommand(userId, deviceId, token, sessionController.session.sessionID,
                Sharing.kSharingDesktop, desktopIndex);
            CommandQueueController.get().AddCommandToQueueWithCallback(command, sessionController);
        }

        /// <summary>
        /// Stops the local native share for the current type, then tells the server with a
        /// StopSharingCommand that still carries that type, then resets to none. The command is
        /// queued even when nothing was being shared. Desktop sharing is always stopped with index
        /// 0.
        /// </summary>
        public static void StopSharing()
        {
            switch (sessionController.SharingType)
            {
                case Sharing.kSharingApp:
                    ShareAppStop(sessionController.session);
                    break;
                case Sharing.kSharingDesktop:
                    ShareDesktopStop(sessionController.session, 0);
                    break;
                case Sharing.kSharingiOS:
                    ShareDeviceStop(sessionController.session);
                    break;
                case Sharing.kSharingNone:
                    break;
                default:
                    break;
            }
            string deviceId;
            string userId;
            string token;
            GetUserIDDeviceIDAndLoginCookie(out userId, out deviceId, out token);
            StopSharingCommand command = new StopSharingCommand(userId, token, sessionController.session.sessionID, sessionController.SharingType);
            CommandQueueController.get().AddCommandToQueueWithCallback(command, sessionController);
            sessionController.SharingType = Sharing.kSharingNone;
        }

        /// <summary>
        /// Sets the label other participants see for the local share, for example "Desktop" or the
        /// application name.
        /// </summary>
        public static void SetSharedDeviceName(string deviceName)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionSetShareDeviceName(connectionInfo.COMConnectionCookie, deviceName);
        }

        /// <summary>
        /// Only starts the native upload. The fileList entry appears when the connection reports it
        /// through ConnectionDidReceiveFileInfo.
        /// </summary>
        public static void UploadFile(string fileName, string filePath)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionUploadFile(connectionInfo.COMConnectionCookie, fileName, filePath);
        }

        /// <summary>
        /// Marks a known file as downloading before the request; an unknown ID is still requested.
        /// The file is saved to the FileSharingSaveLocation preference. The complete and failed
        /// callbacks set the final status.
        /// </summary>
        public static void DownloadFile(int fileID)
        {
            SlingshotLog.WriteLine("Session Controller - DownloadFile", SlingshotLog.Level.Debug);
            RCSessionFile file = null;
            sessionController.fileList.TryGetValue(fileID, out file);
            if (file != null)
            {
                file.Status = RCSessionFileStatus.RCSessionFileStatusDownloading;
            }
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionDownloadFile(connectionInfo.COMConnectionCookie, (uint)fileID, SlingshotPreferences.FileSharingSaveLocation);
        }

        /// <summary>
        /// Same as the single-argument overload, but saves to the given path and writes no log
        /// line.
        /// </summary>
        public static void DownloadFile(int fileID, string downloadPath)
        {
            RCSessionFile file = null;
            sessionController.fileList.TryGetValue(fileID, out file);
            if (file != null)
            {
                file.Status = RCSessionFileStatus.RCSessionFileStatusDownloading;
            }
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionDownloadFile(connectionInfo.COMConnectionCookie, (uint)fileID, downloadPath);
        }

        /// <summary>
        /// Drops the entry at once; no further progress callbacks update it.
        /// </summary>
        public static void CancelFileUpload(int fileID)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionCancelFileUpload(connectionInfo.COMConnectionCookie, (uint)fileID);
            sessionController.fileList.Remove(fileID);
        }

        /// <summary>
        /// Keeps the entry and resets it to ready-for-download so that the user can request it
        /// again.
        /// </summary>
        public static void CancelFileDownload(int fileID)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionCancelFileDownload(connectionInfo.COMConnectionCookie, (uint)fileID);
            RCSessionFile file = null;
            sessionController.fileList.TryGetValue(fileID, out file);
            if (file != null)
            {
                file.Status = RCSessionFileStatus.RCSessionFileStatusReadyForDownload;
            }
        }

        /// <summary>
        /// Only asks for deletion. The local entry is removed when
        /// ConnectionDidReceiveFileDeletionNotice arrives.
        /// </summary>
        public static void DeleteFile(int fileID)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
            connectionInfo.slingshot.ConnectionDeleteFile(connectionInfo.COMConnectionCookie, (uint)fileID);
        }

        /// <summary>
        /// Asks the connection for the current shared document only once per Create. Later calls do
        /// nothing until Create resets the flag.
        /// </summary>
        public static void RequestLocalDocument()
        {
            if (!sessionController.hasRequestedLocalDocument)
            {
                sessionController.hasRequestedLocalDocument = true;
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                connectionInfo.slingshot.ConnectionDocumentRequestLocalDocument(connectionInfo.COMConnectionCookie);
            }
        }

        /// <summary>
        /// Order matters. Getting the connection info first also recreates the instance if Destroy
        /// had cleared it. User must be set before ConnectToSSProtocol reads User.DisplayName. The
        /// user fetch is only queued, so its result may arrive after the connection is up.
        /// </summary>
        public static void Create(Session session, RCUser user)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.User = user;
            sessionController.hasRequestedLocalDocument = false;
            sessionController.GetSessionUsers(session);
            sessionController.ConnectToSSProtocol(session, connectionInfo, "Desktop", user.deviceID, user.devicePK, session.Password);
        }

        /// <summary>
        /// Does nothing if the session has no connection info. Otherwise it stops the native
        /// connection, drops the user and file collections and clears the singleton. Members that
        /// read sessionController directly need Create, or any call through
        /// _GetOrCreateConnectionInfo, before they work again.
        /// </summary>
        public static void Destroy(Session session)
        {
            ConnectionInfoPrivate connectionInfo;
            sessionController.connectionInfoDictionary.TryGetValue(session.sessionID, out connectionInfo);
            if (connectionInfo == null)
            {
                return;
            }
            sessionController.connectionInfoDictionary.Remove(session.sessionID);
            sessionController.DisconnectFromSSProtocol(connectionInfo);
            connectionInfo.slingshot = null;
            sessionController.userList = null;
            sessionController.sessionUsers = null;
            sessionController.serverUsers = null;
            sessionController.fileList = null;
            sessionController = null;
        }

        /// <summary>
        /// Get-or-add keyed by session ID. It also rebuilds the singleton when Destroy has cleared
        /// it, and returns a non-null object on every path. An unknown session gets an empty entry
        /// with no native object. A null session throws NullReferenceException on
        /// `session.sessionID`.
        /// </summary>
        private static ConnectionInfoPrivate _GetOrCreateConnectionInfo(Session session)
        {
            if (sessionController == null)
            {
                sessionController = new SessionController();
            }
            ConnectionInfoPrivate connectionInfo;
            sessionController.connectionInfoDictionary.TryGetValue(session.sessionID, out connectionInfo);
            if (connectionInfo == null)
            {
                connectionInfo = new ConnectionInfoPrivate();
                sessionController.connectionInfoDictionary.Add(session.sessionID, connectionInfo);
            }
            return connectionInfo;
        }

        /// <summary>
        /// Each session holds a single listener of each kind, and adding replaces the previous one.
        /// This and the other Add*Listener methods follow the same pattern.
        /// </summary>
        public static void AddChatListenerForSession(Session session, IChatListener chatListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.chatListener = chatListener;
        }

        /// <summary>
        /// Clears the slot whatever listener is passed in. This and the other Remove*Listener
        /// methods can therefore drop a listener added by someone else.
        /// </summary>
        public static void RemoveChatListenerForSession(Session session, IChatListener chatListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.chatListener = null;
        }

        public static void AddSessionListenerForSession(Session session, ISessionListener sessionListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.sessionListener = sessionListener;
        }

        public static void RemoveSessionListenerForSession(Session session, ISessionListener sessionListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.sessionListener = null;
        }

        public static void AddChatPaneListenerForSession(Session session, IChatPaneListener chatPaneListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.chatPaneListener = chatPaneListener;
        }

        public static void RemoveChatPaneListenerForSession(Session session, IChatPaneListener chatPaneListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.chatPaneListener = null;
        }

        public static void AddUserListenerForSession(Session session, IUserListener userListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.userListener = userListener;
        }

        public static void RemoveUserListenerForSession(Session session, IUserListener userListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.userListener = null;
        }

        public static void AddDeviceListenerForSession(Session session, IDeviceListener deviceListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.deviceListener = deviceListener;
        }

        public static void RemoveDeviceListenerForSession(Session session, IDeviceListener deviceListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.deviceListener = null;
        }

        public static void AddFileListenerForSession(Session session, IFileListener fileListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.fileListener = fileListener;
        }

        public static void RemoveFileListenerForSession(Session session, IFileListener fileListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.fileListener = null;
        }

        public static void AddDocumentListenerForSession(Session session, IDocumentListener documentListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.documentListener = documentListener;
        }

        public static void RemoveDocumentListenerForSession(Session session, IDocumentListener documentListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.documentListener = null;
        }

        public static void AddVideoListenerForSession(Session session, IVideoListener videoListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.videoListener = videoListener;
        }

        public static void RemoveVideoListenerForSession(Session session, IVideoListener videoListener)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            connectionInfo.videoListener = null;
        }

        public static void SendChatMessage(Session session, string message)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.ConnectionSendChatMessage(connectionInfo, message);
        }

        /// <summary>
        /// Applies the SessionShowMirroredDevice preference before starting, so the first mirrored
        /// frame already follows it. mdnsRecords is the server's raw StartSharing JSON (see
        /// CommandDidFinishSuccessfully).
        /// </summary>
        public static void ShareDeviceStart(Session session, string mdnsRecords)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.ConnectionSetShowsMirroredDevice(connectionInfo, SlingshotPreferences.SessionShowMirroredDevice);
            sessionController.ConnectionShareDeviceStart(connectionInfo, session, mdnsRecords);
        }

        /// <summary>
        /// Also reports a device disconnect to the device listener, if one is registered.
        /// </summary>
        public static void ShareDeviceStop(Session session)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.ConnectionShareDeviceStop(connectionInfo, session);
        }

        public static void ShareDesktopStart(Session session, uint desktopIndex, string host, ushort port, string password)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.ConnectionShareDesktopStart(connectionInfo, desktopIndex, host, port, password);
        }

        public static void ShareDesktopStop(Session session, uint desktopIndex)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.ConnectionShareDesktopStop(connectionInfo, desktopIndex);
        }

        /// <summary>
        /// Returns the native JSON describing visible application windows, or null when the native
        /// call leaves it unset.
        /// </summary>
        public static void ShareAppGetWindows(Session session, out string json)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo != null)
            {
                json = null;
                sessionController.ConnectionGetVisibleAppWindows(connectionInfo, out json);
            }
            else
            {
                json = null;
            }
        }

        public static void ShareAppStart(Session session, string host, ushort port, string password, int appHWND)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo != null)
            {
                sessionController.ConnectionShareAppStart(connectionInfo, host, port, password, appHWND);
            }
        }

        public static void ShareAppStop(Session session)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.ConnectionShareAppStop(connectionInfo);
        }

        /// <summary>
        /// Makes no native call; it only forwards the mode string to the chat-pane listener, if
        /// any.
        /// </summary>
        public static void ChatPaneToggle(Session session, string mode)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.ChatPaneToggle(connectionInfo, mode);
        }

        /// <summary>
        /// Unlike ToggleHold, these session overloads send only the native command and leave
        /// User.isHeld unchanged.
        /// </summary>
        public static void Hold(Session session)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.Hold(connectionInfo);
        }

        public static void Unhold(Session session)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.Unhold(connectionInfo);
        }

        public static void AudioSendStart(Session session, string host, ushort port, string password)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.AudioSendStart(connectionInfo, host, port, password);
        }

        public static void AudioSendStop(Session session)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.AudioSendStop(connectionInfo);
        }

        /// <summary>
        /// Passes a null save path, and unlike the int overloads it does not touch the file's
        /// status in fileList.
        /// </summary>
        public static void DownloadFile(Session session, uint fileId)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DownloadFile(connectionInfo, fileId);
        }

        public static void UploadFile(Session session, string fileName, string filePath)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.UploadFile(connectionInfo, fileName, filePath);
        }

        public static void DeleteFile(Session session, uint fileId)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DeleteFile(connectionInfo, fileId);
        }

        public static void DocumentChangeAppend(Session session, string contentChange, uint atLocation, uint withLength)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentChangeAppend(connectionInfo, contentChange, atLocation, withLength);
        }

        public static void DocumentChangeDelete(Session session, uint atLocation, uint withLength)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentChangeDelete(connectionInfo, atLocation, withLength);
        }

        public static void DocumentChangeReplace(Session session, string contentChange, uint atLocation, uint withLength)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentChangeReplace(connectionInfo, contentChange, atLocation, withLength);
        }

        /// <summary>
        /// Asks the server for the participant list. The result arrives in
        /// CommandDidFinishSuccessfully as a Dictionary&lt;string, RCUser&gt;.
        /// </summary>
        public void GetSessionUsers(Session session)
        {
            string userId, deviceId, loginCookie;
            GetUserIDDeviceIDAndLoginCookie(out userId, out deviceId, out loginCookie);
            CommandQueueController.get().AddCommandToQueueWithCallback(new GetSessionUsersCommand(userId, loginCookie, session.sessionID), this);
        }

        /// <summary>
        /// Handles command results. A GetSessionUsersCommand result replaces serverUsers and runs
        /// the merge. A StartSharingCommand result is a nested dictionary: the raw JSON under
        /// Original/Original, host and port under MirroringData, and the password under Password.
        /// When all three are present, the password is passed on and the share matching the
        /// command's type starts.
        /// </summary>
        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            if (command is GetSessionUsersCommand)
            {
                serverUsers = (Dictionary<string, RCUser>)responseContext;
                UpdateSessionClientList();
            }
            else if (command is StartSharingCommand)
            {
                Dictionary<string, Dictionary<string, string>> dict = (Dictionary<string, Dictionary<string, string>>)responseContext;
                var originalJSONResultString = dict["Original"]["Original"];
                string host;
                ushort port = 0;
                string password;

                StartSharingCommand startCommand = (StartSharingCommand)command;

                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);

                // A missing key (KeyNotFoundException) or an unparsable port lands in the catch,
                // which treats the response as refused permission.
                try
                {
                    //attempt to get the mirroring data.
                    host = dict["MirroringData"]["host"];
                    port = ushort.Parse(dict["MirroringData"]["port"]);
                    password = dict["Password"]["password"];
                }
                catch (Exception)
                {
                    var originalJSON = JObject.Parse(originalJSONResultString);

                    // Success case sets permission = true
                    var permission = bool.Parse((string)originalJSON["permission"]);

                    // Failure case has a permission_message that we can show the user.
                    var permissionMessage = (string)originalJSON["permission_message"];

                    // Clears the pending share type, tells the device listener that permission
                    // failed, and shows the server's permission_message modally if it sent one.
                    sessionController.SharingType = Sharing.kSharingNone;
                    connectionInfo.deviceListener.DidReceiveFailedPermissionToShareResponse(sessionController.session);
                    if (permissionMessage != null)
                    {
                        var mw = new MessageWindow(permissionMessage);
                        mw.Owner = App.GetCurrentMainWindow();
                        mw.ShowDialog();
                    }

                    return;
                }

                connectionInfo.deviceListener.DidReceiveSharingPassword(sessionController.session, password);

                // Device sharing receives the whole raw JSON as its mdns records. Desktop and app
                // sharing connect to the mirroring host and port with the password.
                if (startCommand.type == Sharing.kSharingiOS)
                {
                    ShareDeviceStart(sessionController.session, originalJSONResultString);
                }
                else if (startCommand.type == Sharing.kSharingDesktop)
                {
                    ShareDesktopStart(sessionController.session, (uint)startCommand.GetHWND(), host, port, password);
                }
                else if (startCommand.type == Sharing.kSharingApp)
                {
                    ShareAppStart(sessionController.session, host, port, password, startCommand.GetHWND());
                }
            }
        }

        /// <summary>
        /// Only StartSharingCommand failures are forwarded, as a failed-permission notice; failures
        /// of other commands are ignored.
        /// </summary>
        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data)
        {
            if (command is StartSharingCommand)
            {
                ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(sessionController.session);
                connectionInfo.deviceListener.DidReceiveFailedPermissionToShareResponse(sessionController.session);
            }
        }

        public void CommandDidTimeout(ICommand command)
        {
        }

        /// <summary>
        /// This and the following formatting methods turn each bool into 1 or 0 for the native
        /// document API. For example, isBold true and isItalic false become 1 and 0.
        /// </summary>
        public static void DocumentFormatChange(Session session, bool isBold, bool isItalic, bool isUnderline, uint atLocation, uint withLength)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentFormatChange(connectionInfo, isBold, isItalic, isUnderline, atLocation, withLength);
        }

        public static void DocumentFormatBoldToggle(Session session, bool isBold, uint atLocation, uint withLength)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentFormatBoldToggle(connectionInfo, isBold, atLocation, withLength);
        }

        public static void DocumentFormatItalicToggle(Session session, bool isItalic, uint atLocation, uint withLength)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentFormatItalicToggle(connectionInfo, isItalic, atLocation, withLength);
        }

        public static void DocumentFormatUnderlineToggle(Session session, bool isUnderline, uint atLocation, uint withLength)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentFormatUnderlineToggle(connectionInfo, isUnderline, atLocation, withLength);
        }

        public static void DocumentFormatSetFormat(Session session, bool isBold, bool isItalic, bool isUnderline)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            sessionController.DocumentFormatSetFormat(connectionInfo, isBold, isItalic, isUnderline);
        }

        /// <summary>
        /// Calls made through the notification interface arrive here and are forwarded to the
        /// public ConnectionDidReceiveTimeDiff.
        /// </summary>
        void ISlingshotNotificationCLI.ConnectionDidReceiveTimeDiff(uint connectionCookie, int preciseSeconds, int preciseMicroSeconds, double impreciseSeconds)
        {
            this.ConnectionDidReceiveTimeDiff(connectionCookie, preciseSeconds, preciseMicroSeconds, impreciseSeconds);
        }

        /// <summary>
        /// Creates the native connection with this instance as its notification sink. If that
        /// fails, it shows an error window with the exception message, stops the main window's
        /// animation and returns, leaving connectionInfo.slingshot unset. Otherwise it records the
        /// session, opens the connection, sends client and OS info, applies preferences and stream
        /// flags, and restores the remembered audio devices.
        /// </summary>
        private void ConnectToSSProtocol(Session session, ConnectionInfoPrivate connectionInfo, string devicename, string deviceID, string devicePK, string sessionPassword)
        {
            SlingshotConnectionCLI slingshot;
            try
            {
                slingshot = new SlingshotConnectionCLI(this);
            }
            catch (Exception e)
            {
                MessageWindow mw = new MessageWindow("An error has occurred.  Slingshot is unable to communicate with the system in order to create a connection to the session.");
                mw.ExceptionText = "Unable to create ISlingshot object.  Exception: " + Environment.NewLine + e.Message;
                mw.Owner = App.GetCurrentMainWindow();
                mw.ShowDialog();
                ((MainWindow)System.Windows.Application.Current.MainWindow).StopAnimating();
                return;
            }
            // Convert.ToUInt16 throws if ssp_port is outside 0 to 65535 or not numeric.
            ushort sspPort = Convert.ToUInt16(session.ssp_port);
            string outUserID;
            string outLoginCookie;

            // Guests pass the guest cookie as both user ID and login cookie; logged-in users pass
            // their real pair.
            if (!CookieHolder.IsLoggedIn())
            {
                outUserID = CookieHolder.GuestCookie;
                outLoginCookie = CookieHolder.GuestCookie;
            }
            else
            {
                outUserID = CookieHolder.UserId;
                outLoginCookie = CookieHolder.LoginCookie;
            }

            connectionInfo.slingshot = slingshot;
            // pendingSession must be set before ConnectionCreate, because ConnectionDidConnect
            // reads it and it is cleared again at the end of this method.
            this.pendingSession = session;
            _GetOrCreateConnectionInfo(session);
            SlingshotLog.WriteLine("did: " + deviceID + " dpk: " + devicePK, SlingshotLog.Level.Debug);
            // Maps cookie value 1 to this session, and every ConnectionDid* handler resolves its
            // cookie through this dictionary. Add throws on a second connect unless
            // ConnectionDidDisconnect has removed the entry.
            this.cookieToSessionDictionary.Add(new KeyValuePair<uint, Session>(1, session));

            this.session = session;
            uint connectionCookie;

            // The session ID is upper-cased before it goes to the native connection. The display
            // name comes from User, so Create must set User first.
            slingshot.ConnectionCreate(out connectionCookie, session.ssp_host, sspPort, session.sessionID.ToUpper(), outUserID, outLoginCookie, sessionController.User.DisplayName, devicename, deviceID, devicePK, sessionPassword);

            // Reports the assembly version as the short version and the file version as the long
            // version, together with the OS version and name.
            Assembly appVersion = Assembly.GetExecutingAssembly();
            FileVersionInfo appFileVersion = FileVersionInfo.GetVersionInfo(appVersion.Location);
            string shortVersion = appVersion.GetName().Version.ToString();
            string longVersion = appFileVersion.FileVersion;
            string osVersion = Environment.OSVersion.VersionString;
            string osName = App.GetOperatingSystemName();
            slingshot.ConnectionSetClientInfo(connectionCookie, longVersion, shortVersion, osVersion, osName);

            // Every later native call uses this stored cookie, not the local variable.
            connectionInfo.COMConnectionCookie = connectionCookie;

            DisableAllAudio = SlingshotPreferences.SessionAutomaticallyDisableAllAudio;

            // Same inversion as in PreferencesDidSave: a true Show preference becomes 0 for the
            // Hides setters.
            int showMouse = SlingshotPreferences.GeneralShowMouseWhileMirroring ? 0 : 1;
            int showSlingshot = SlingshotPreferences.GeneralShowSlingshotWhileMirroring ? 0 : 1;
            int disconnectMirroring = SlingshotPreferences.SessionDisconnectAppMirroring ? 1 : 0;
            int muteSelf = SlingshotPreferences.SessionAutomaticallyMuteMyself ? 1 : 0;
            int disableAll = SessionController.DisableAllAudio ? 1 : 0;
            int hideWebcam = SlingshotPreferences.SessionHideSharedWebcams ? 1 : 0;
            int hideScreens = SlingshotPreferences.SessionHideSharedScreens ? 1 : 0;


            connectionInfo.slingshot.ConnectionSetHidesMouseCursorWhileMirroring(connectionInfo.COMConnectionCookie, (uint)showMouse);
            connectionInfo.slingshot.ConnectionSetHidesSlingshotWhileMirroring(connectionInfo.COMConnectionCookie, (uint)showSlingshot);
            connectionInfo.slingshot.ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(connectionInfo.COMConnectionCookie, (uint)disconnectMirroring);

            // At connect time the mute flag comes from the auto-mute preference. Later
            // ApplyDisabledFlags calls send User.isMuted instead.
            connectionInfo.slingshot.ConnectionSetStreamDisabled(connectionInfo.COMConnectionCookie, (uint)muteSelf, (uint)disableAll, (uint)hideWebcam, (uint)hideScreens);

            if (SlingshotPreferences.SessionAutomaticallyMuteMyself)
            {
                connectionInfo.slingshot.ConnectionMute(connectionInfo.COMConnectionCookie);
            }

            // Remembered devices are re-applied to the new connection; the returned status is not
            // checked.
            uint status = 0;
            if (audioInputDevice != null)
            {
                slingshot.ConnectionSetAudioInputDevice(connectionCookie, audioInputDevice, out status);
            }

            if (audioOutputDevice != null)
            {
                slingshot.ConnectionSetAudioOutputDevice(connectionCookie, audioOutputDevice, out status);
            }
            pendingSession = null;
        }

        /// <summary>
        /// Stops the native connection and drops the reference. Later calls through this connection
        /// info will then hit a null native object.
        /// </summary>
        private void DisconnectFromSSProtocol(ConnectionInfoPrivate connectionInfo)
        {
            connectionInfo.slingshot.ConnectionStop(connectionInfo.COMConnectionCookie);
            connectionInfo.slingshot = null;
        }

        private void ConnectionSendChatMessage(ConnectionInfoPrivate connectionInfo, string message)
        {
            connectionInfo.slingshot.ConnectionSendChatMessage(connectionInfo.COMConnectionCookie, message);
        }

        /// <summary>
        /// Fills the desktop count and JSON through the native enumerate call; json is passed by
        /// ref, so it starts as null.
        /// </summary>
        private void ConnectionEnumerateDesktops(ConnectionInfoPrivate connectionInfo, out uint desktopsCount, out string json)
        {
            desktopsCount = 0;
            json = null;
            connectionInfo.slingshot.ConnectionShareDesktopEnumerateDesktops(connectionInfo.COMConnectionCookie, out desktopsCount, ref json);
        }

        private void ConnectionShareDeviceStart(ConnectionInfoPrivate connectionInfo, Session session, string mdnsRecords)
        {
            connectionInfo.slingshot.ConnectionShareDeviceStart(connectionInfo.COMConnectionCookie, mdnsRecords);
        }

        private void ConnectionSetShowsMirroredDevice(ConnectionInfoPrivate connectionInfo, bool enabled)
        {
            uint ienabled = (uint)(enabled ? 1 : 0);
            connectionInfo.slingshot.ConnectionSetShowsMirroredDevice(connectionInfo.COMConnectionCookie, ienabled);
        }

        private void ConnectionShareDeviceStop(ConnectionInfoPrivate connectionInfo, Session session)
        {
            connectionInfo.slingshot.ConnectionShareDeviceStop(connectionInfo.COMConnectionCookie);
            if (connectionInfo.deviceListener != null)
            {
                connectionInfo.deviceListener.DidReceiveDeviceDisconnect(session, "DeviceName");
            }
        }

        /// <summary>
        /// Desktop and app sharing always turn off showing the mirrored device, while device
        /// sharing follows the SessionShowMirroredDevice preference.
        /// </summary>
        private void ConnectionShareDesktopStart(ConnectionInfoPrivate connectionInfo, uint displayIndex, string host, ushort port, string password)
        {
            connectionInfo.slingshot.ConnectionSetShowsMirroredDevice(connectionInfo.COMConnectionCookie, 0);
            connectionInfo.slingshot.ConnectionShareDesktopStart(connectionInfo.COMConnectionCookie, displayIndex, host, port, password);
        }

        private void ConnectionShareDesktopStop(ConnectionInfoPrivate connectionInfo, uint displayIndex)
        {
            connectionInfo.slingshot.ConnectionShareDesktopStop(connectionInfo.COMConnectionCookie, displayIndex);
        }

        private void ConnectionGetVisibleAppWindows(ConnectionInfoPrivate connectionInfo, out string json)
        {
            json = null;
            connectionInfo.slingshot.ConnectionGetVisibleAppWindows(connectionInfo.COMConnectionCookie, ref json);
        }

        private void ConnectionShareAppStart(ConnectionInfoPrivate connectionInfo, string host, ushort port, string password, int appHWND)
        {
            connectionInfo.slingshot.ConnectionSetShowsMirroredDevice(connectionInfo.COMConnectionCookie, 0);
            connectionInfo.slingshot.ConnectionShareAppStart(connectionInfo.COMConnectionCookie, host, port, password, appHWND);
        }

        private void ConnectionShareAppStop(ConnectionInfoPrivate connectionInfo)
        {
            connectionInfo.slingshot.ConnectionShareAppStop(connectionInfo.COMConnectionCookie);
        }

        private void ChatPaneToggle(ConnectionInfoPrivate connectionInfo, string mode)
        {
            if (connectionInfo.chatPaneListener != null)
            {
                connectionInfo.chatPaneListener.DidReceivePaneToggle(mode);
            }
        }

        private void Hold(ConnectionInfoPrivate connectionInfo)
        {
            connectionInfo.slingshot.ConnectionHold(connectionInfo.COMConnectionCookie);
        }

        private void Unhold(ConnectionInfoPrivate connectionInfo)
        {
            connectionInfo.slingshot.ConnectionUnhold(connectionInfo.COMConnectionCookie);
        }

        private void AudioSendStart(ConnectionInfoPrivate connectionInfo, string host, ushort port, string password)
        {
            connectionInfo.slingshot.ConnectionAudioSendStart(connectionInfo.COMConnectionCookie, host, port, password);
        }

        private void AudioSendStop(ConnectionInfoPrivate connectionInfo)
        {
            connectionInfo.slingshot.ConnectionAudioSendStop(connectionInfo.COMConnectionCookie);
        }

        private void DownloadFile(ConnectionInfoPrivate connectionInfo, uint fileId)
        {
            connectionInfo.slingshot.ConnectionDownloadFile(connectionInfo.COMConnectionCookie, fileId, null);
        }

        private void UploadFile(ConnectionInfoPrivate connectionInfo, string fileName, string filePath)
        {
            connectionInfo.slingshot.ConnectionUploadFile(connectionInfo.COMConnectionCookie, fileName, filePath);
        }

        private void DeleteFile(ConnectionInfoPrivate connectionInfo, uint fileId)
        {
            connectionInfo.slingshot.ConnectionDeleteFile(connectionInfo.COMConnectionCookie, fileId);
        }

        private void DocumentChangeAppend(ConnectionInfoPrivate connectionInfo, string contentChange, uint atLocation, uint withLength)
        {
            connectionInfo.slingshot.ConnectionDocumentContentChangeAppend(connectionInfo.COMConnectionCookie, contentChange, atLocation, withLength);
        }

        private void DocumentChangeDelete(ConnectionInfoPrivate connectionInfo, uint atLocation, uint withLength)
        {
            connectionInfo.slingshot.ConnectionDocumentContentChangeDelete(connectionInfo.COMConnectionCookie, atLocation, withLength);
        }

        private void DocumentChangeReplace(ConnectionInfoPrivate connectionInfo, string contentChange, uint atLocation, uint withLength)
        {
            connectionInfo.slingshot.ConnectionDocumentContentChangeReplace(connectionInfo.COMConnectionCookie, contentChange, atLocation, withLength);
        }

        private void DocumentFormatBoldToggle(ConnectionInfoPrivate connectionInfo, bool isBold, uint atLocation, uint withLength)
        {
            connectionInfo.slingshot.ConnectionDocumentFormatChangeToggleBold(connectionInfo.COMConnectionCookie, isBold ? 1 : 0, atLocation, withLength);
        }

        private void DocumentFormatItalicToggle(ConnectionInfoPrivate connectionInfo, bool isItalic, uint atLocation, uint withLength)
        {
            connectionInfo.slingshot.ConnectionDocumentFormatChangeToggleItalic(connectionInfo.COMConnectionCookie, isItalic ? 1 : 0, atLocation, withLength);
        }

        private void DocumentFormatUnderlineToggle(ConnectionInfoPrivate connectionInfo, bool isUnderline, uint atLocation, uint withLength)
        {
            connectionInfo.slingshot.ConnectionDocumentFormatChangeToggleUnderline(connectionInfo.COMConnectionCookie, isUnderline ? 1 : 0, atLocation, withLength);
        }

        private void DocumentFormatChange(ConnectionInfoPrivate connectionInfo, bool isBold, bool isItalic, bool isUnderline, uint atLocation, uint withLength)
        {
            connectionInfo.slingshot.ConnectionDocumentFormatChange(connectionInfo.COMConnectionCookie, isBold ? 1 : 0, isItalic ? 1 : 0, isUnderline ? 1 : 0, atLocation, withLength);
        }

        private void DocumentFormatSetFormat(ConnectionInfoPrivate connectionInfo, bool isBold, bool isItalic, bool isUnderline)
        {
            connectionInfo.slingshot.ConnectionDocumentSetDefaultFormat(connectionInfo.COMConnectionCookie, isBold ? 1 : 0, isItalic ? 1 : 0, isUnderline ? 1 : 0);
        }

        /// <summary>
        /// The native side reports that the connection is up, and this answers by starting it. It
        /// uses pendingSession, so it must arrive while ConnectToSSProtocol is still running.
        /// </summary>
        public void ConnectionDidConnect(uint connectionCookie)
        {
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(this.pendingSession);
            connectionInfo.slingshot.ConnectionStart(connectionCookie);
        }

        /// <summary>
        /// Tells the session listener on the dispatcher, then removes the session's connection info
        /// and cookie mapping right away. The lookup throws if the cookie was never registered.
        /// </summary>
        public void ConnectionDidDisconnect(uint connectionCookie)
        {
            Session session;

            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.sessionListener.DidReceiveSessionDisconnect(session);
                })
            );
            connectionInfoDictionary.Remove(session.sessionID);
            this.cookieToSessionDictionary.Remove(connectionCookie);
        }

        /// <summary>
        /// Falls back to pendingSession when the cookie is not mapped yet. Its dispatcher items are
        /// queued in order: the session-connect notice, then the audio enumeration, the video
        /// enumeration and the start of recording. Items queued at the same priority run first in,
        /// first out, so recording starts after both device lists are refreshed.
        /// </summary>
        public void ConnectionDidStart(uint connectionCookie)
        {
            Session session;

            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);

            if (session == null && this.pendingSession != null)
            {
                session = this.pendingSession;
            }

            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    if (connectionInfo.sessionListener != null)
                    {
                        connectionInfo.sessionListener.DidReceiveSessionConnect(session);
                    }
                })
            );
            UpdateAudioDevices();
            UpdateVideoDevices();

            BeginRecordingAudio();
        }

        /// <summary>
        /// Reports a disconnect like ConnectionDidDisconnect, but keeps both dictionary entries. It
        /// also reads the dictionary directly instead of creating an entry.
        /// </summary>
        public void ConnectionDidStop(uint connectionCookie)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo;
            this.connectionInfoDictionary.TryGetValue(session.sessionID, out connectionInfo);
            if (connectionInfo == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.sessionListener.DidReceiveSessionDisconnect(session);
                })
            );
        }

        /// <summary>
        /// UpdateAudioDevices queues its own work, so the enumeration runs two dispatcher passes
        /// after this callback.
        /// </summary>
        public void ConnectionDidUpdateAudioDevices(uint connectionCookie)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    UpdateAudioDevices();
                })
            );
        }

        /// <summary>
        /// Bus 0 is output and bus 1 is input, matching the bus values in UpdateAudioDevices.
        /// Exactly the matching device is marked selected and the rest cleared. The update is
        /// dropped if that list has not been loaded yet. The choice is not saved to CookieHolder.
        /// </summary>
        public void ConnectionDidUpdateSelectedAudioDevice(uint connectionCookie, int bus, string deviceID)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                if (bus == 0 && sessionController.OutputDevices != null)
                {
                    sessionController.audioOutputDevice = deviceID;
                    foreach (RCAudioDevice dev in sessionController.OutputDevices)
                    {
                        if (String.Equals(deviceID, dev.DeviceID, StringComparison.Ordinal))
                        {
                            dev.isSelected = true;
                        }
                        else
                        {
                            dev.isSelected = false;
                        }
                    }
                }
                else if (bus == 1 && sessionController.InputDevices != null)
                {
                    sessionController.audioInputDevice = deviceID;
                    foreach (RCAudioDevice dev in sessionController.InputDevices)
                    {
                        if (String.Equals(deviceID, dev.DeviceID, StringComparison.Ordinal))
                        {
                            dev.isSelected = true;
                        }
                        else
                        {
                            dev.isSelected = false;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Looks the sender up in userList by the integer device PK converted to a string; messages
        /// from unknown senders are dropped. The text goes through Regex.Unescape, which turns
        /// escape sequences into characters and throws on malformed ones, in which case the raw
        /// text is kept. It is flagged as local when the PK matches User.
        /// </summary>
        public void ConnectionDidReceiveChatMessage(uint connectionCookie, string message, string fromUser, double date, int devicePK)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            string pkstring = devicePK.ToString();

            RCUser fromUserObj = null;
            bool found = this.userList.TryGetValue(pkstring, out fromUserObj);

            if (found)
            {
                RCChatMessage chatMessage = new RCChatMessage();
                chatMessage.User = fromUserObj;
                string unescaped = message;
                try
                {
                    // Should unescape slashes "\/" to "/"
                    unescaped = System.Text.RegularExpressions.Regex.Unescape(unescaped);
                }
                catch (Exception)
                {
                    SlingshotLog.WriteLine("Failed to Un-escape incoming chat message.", SlingshotLog.Level.Debug);
                }
                chatMessage.Message = unescaped;
                if (String.Equals(this.User.devicePK, pkstring))
                {
                    chatMessage.IsFromLocalUser = true;
                }
                // `date` is seconds since the Unix epoch. The DateTime has Kind Unspecified, which
                // ToLocalTime treats as UTC. For example, date 86400 gives 1970-01-02 00:00 UTC,
                // shown in local time.
                DateTime fromMessageTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                fromMessageTime = fromMessageTime.AddSeconds(date).ToLocalTime();
                chatMessage.Timestamp = fromMessageTime;

                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                    delegate
                    {
                        connectionInfo.chatListener.DidReceiveMessageFromUser(chatMessage);
                    })
                );
            }
        }

        /// <summary>
        /// Calls the session listener directly on the notifying thread, without the dispatcher.
        /// </summary>
        public void ConnectionDidReceiveTimeDiff(uint connectionCookie, int preciseSeconds, int preciseMicroSeconds, double impreciseSeconds)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            connectionInfo.sessionListener.DidReceiveTimeDiff(preciseSeconds, preciseMicroSeconds, impreciseSeconds);
        }

        /// <summary>
        /// Handles only ExceedMaxVideoStreams: the local camera is stopped if it is running, then
        /// the device listener gets the server's message. Other error types are ignored.
        /// </summary>
        public void ConnectionDidReceiveErrorWithInfoCallback(uint connectionCookie, short errorType, string errorMessage)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }

            if ((RCServerErrorType)errorType == RCServerErrorType.ExceedMaxVideoStreams)
            {
                if (sessionController.videoDevice != null)
                {
                    int videoState = 0;
                    connectionInfo.slingshot.ConnectionVideoIsStarted(connectionInfo.COMConnectionCookie, out videoState);
                    if (videoState == 1)
                    {
                        uint status;
                        connectionInfo.slingshot.ConnectionVideoStop(connectionInfo.COMConnectionCookie, out status);
                    }
                }

                connectionInfo.deviceListener.DidReceiveMaxVideoStreamsError(session, errorMessage);
            }
        }

        /// <summary>
        /// A new video state of 0 ends device sharing and clears SharingUser before the listener
        /// hears of the change. Every state change is forwarded, on the dispatcher.
        /// </summary>
        public void ConnectionDidReceiveVideoStateChange(uint connectionCookie, uint oldVideoState, uint newVideoState)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                if (newVideoState == 0)
                {
                    connectionInfo.slingshot.ConnectionShareDeviceStop(connectionInfo.COMConnectionCookie);
                    this.SharingUser = null;
                }
                connectionInfo.sessionListener.DidReceiveVideoStateChange(oldVideoState, newVideoState);
            }));
        }

        /// <summary>
        /// Passes the native window handle, size, owner PK and orientation to the video listener on
        /// the dispatcher.
        /// </summary>
        public void ConnectionDidReceiveVideoWindow(uint connectionCookie, nint hWnd, int streamID, float width, float height, string devicePK, int orientation)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }

            App.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.videoListener.DidReceiveVideoWindow(session, hWnd, streamID, width, height, devicePK, orientation);
                })
             );
        }

        /// <summary>
        /// Every closed stream is reported to the video listener. When it is the preview stream,
        /// the device listener also learns that local video sharing stopped.
        /// </summary>
        public void ConnectionDidStopVideoWindow(uint connectionCookie, int streamID)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.videoListener.DidCloseVideoWindow(session, streamID);
                })
             );

            if (streamID == (int)StreamID.Preview)
            {
                App.Current.Dispatcher.BeginInvoke(new ThreadStart(
                    delegate
                    {
                       connectionInfo.deviceListener.DidStopVideoSharing(session);
                    })
                );
            }
        }

        public void ConnectionDidUpdateVideoWindow(uint connectionCookie, nint hWnd, int streamID, float width, float height, string devicePK, int orientation)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.videoListener.DidUpdateVideoWindow(session, hWnd, streamID, width, height, devicePK, orientation);
                })
            );
        }

        /// <summary>
        /// All the work runs on the dispatcher because it shows a modal dialog. fromUserID is
        /// looked up as a device PK to get a display name, falling back to "Another user". If the
        /// user answers Yes, permission 1 is sent, the local share type is reset and the device
        /// listener is told. If they answer No, or close the dialog, 0 is sent. If the 25-second
        /// timer closed it, nothing is sent.
        /// </summary>
        public void ConnectionDidReceiveRequestToShareScreen(uint connectionCookie, string fromUserID, string fromUserName)
        {
            SlingshotLog.WriteLine("requesting permission to share from: " + fromUserID + " username: " + fromUserName, SlingshotLog.Level.Debug);

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    Session session;
                    this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
					ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
                    if (connectionInfo == null)
                    {
                        return;
                    }

                    RCUser fromUser = SessionController.UserForDevicePK(fromUserID);

                    if (fromUser != null)
                    {
                        fromUserName = fromUser.DisplayName;
                    }

                    if (string.IsNullOrEmpty(fromUserName))
                    {
                        fromUserName = "Another user";
                    }

                    this.sharingPermissionMessageWindow = new MessageWindow(fromUserName + " has requested permission to share their screen, would you like to allow this?", "Permission to Share", "Yes", "No");
                    this.sharingPermissionMessageWindow.Owner = App.GetCurrentMainWindow();

                    this.sharingPermissionTimedOut = false;
                    // One-shot timer: interval in milliseconds, AutoReset false, so Elapsed fires
                    // at most once, on a thread-pool thread.
                    var sharingPermissionTimeoutTimer = new System.Timers.Timer(25 * 1000);
                    sharingPermissionTimeoutTimer.AutoReset = false;
                    sharingPermissionTimeoutTimer.Elapsed += OnPermissionTimeoutEvent;
                    sharingPermissionTimeoutTimer.Enabled = true;

                    // ShowDialog keeps the dispatcher pumping, so the timeout's queued work can
                    // run and close this dialog. The dialog returns false when closed without a
                    // result.
                    var result = this.sharingPermissionMessageWindow.ShowDialog();
                    sharingPermissionTimeoutTimer.Enabled = false;
                    this.sharingPermissionMessageWindow = null;

                    if (!this.sharingPermissionTimedOut && result.Value)
                    {
                        sessionController.SharingType = Sharing.kSharingNone;
                        connectionInfo.slingshot.ConnectionRespondToPermissionToShare(connectionCookie, fromUserID, 1);
                        connectionInfo.deviceListener.DidRespondTrueForRequestToSharePermission(sessionController.session);
                    }
                    else if (!this.sharingPermissionTimedOut && !result.Value)
                    {
                        connectionInfo.slingshot.ConnectionRespondToPermissionToShare(connectionCookie, fromUserID, 0);
                    }

                }));
        }

        /// <summary>
        /// Elapsed comes in on a thread-pool thread, so the work is marshalled to the dispatcher.
        /// It acts only if the dialog is still open, and it sets the timed-out flag before closing,
        /// so the code waiting on ShowDialog sends no answer.
        /// </summary>
        private void OnPermissionTimeoutEvent(object source, ElapsedEventArgs e)
        {
            App.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    // the window is read on its own thread
                    if (this.sharingPermissionMessageWindow != null && this.sharingPermissionMessageWindow.IsVisible)
                    {
                        this.sharingPermissionTimedOut = true;
                        this.sharingPermissionMessageWindow.DialogResult = false;
                        this.sharingPermissionMessageWindow.Close();
                    }
                }
            ));
        }

        /// <summary>
        /// Ignores the mirrored stream, which is tracked through video control instead. The user's
        /// videoStreamID becomes the stream when enabled is 1 and StreamID.None otherwise. The same
        /// value is written to every map holding that device PK, and to User, because they can hold
        /// separate objects for one participant.
        /// </summary>
        public void ConnectionDidChangeCameraState(uint connectionCookie, int streamID, int devicePK, string userID, uint enabled)
        {
            if (streamID == (int)StreamID.Mirrored)
                return;

            SlingshotLog.WriteLine("connection did change camera state!", SlingshotLog.Level.Debug);
            string pkstring = devicePK.ToString();
            int videoStreamID = (enabled == 1) ? streamID : (int)StreamID.None;
            RCUser targetUser = null;

            if (this.sessionUsers != null)
            {
                var found = this.sessionUsers.TryGetValue(pkstring, out targetUser);
                if (found)
                {
                    targetUser.videoStreamID = videoStreamID;
                }
            }

            targetUser = null;

            if (this.serverUsers != null)
            {
                var found = this.serverUsers.TryGetValue(pkstring, out targetUser);
                if (found)
                    targetUser.videoStreamID = videoStreamID;
            }

            targetUser = null;

            if (this.userList != null)
            {
                var found = this.userList.TryGetValue(pkstring, out targetUser);
                if (found)
                    targetUser.videoStreamID = videoStreamID;
            }

            if (String.Equals(this.User.devicePK, pkstring, StringComparison.Ordinal))
            {
                this.User.videoStreamID = videoStreamID;
            }
        }

        public void ConnectionDidLoseSpecificAppWhileMirroring(uint connectionCookie)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    Session session;
                    this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
					ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
                    if (SlingshotPreferences.SessionDisconnectAppMirroring)
                    {
                        connectionInfo.slingshot.ConnectionShareAppStop(connectionInfo.COMConnectionCookie);
                        SessionController.sessionController.SharingType = Sharing.kSharingNone;

                        if (connectionInfo.deviceListener != null)
                        {
                            connectionInfo.deviceListener.DidReceiveDeviceDisconnect(session, "DeviceName");
                        }
                    }
                    else
                    {
                        if (connectionInfo.deviceListener != null)
                        {
                            connectionInfo.deviceListener.DidReceiveAppSharingNameChange(session, "Desktop");
                        }

                        connectionInfo.slingshot.ConnectionSetShareDeviceName(connectionInfo.COMConnectionCookie, "Desktop");
                    }
                })
            );
        }

        /// <summary>
        /// Updates voice level data for one device PK in every map and on User. A streamID of 0
        /// leaves the stored audioStreamID unchanged, while rating and amplitude are always
        /// overwritten.
        /// </summary>
        public void ConnectionDidReceiveVoiceRating(uint connectionCookie, int streamID, int devicePK, int voiceRating, int averageAmplitude)
        {
            string pkstring = devicePK.ToString();

            // update sessionUsers
            RCUser targetUser = null;
            if (this.sessionUsers != null)
            {
                var found = this.sessionUsers.TryGetValue(pkstring, out targetUser);
                if (found)
                {
                    if (streamID != 0)
                        targetUser.audioStreamID = streamID;
                    targetUser.voiceRating = voiceRating;
                    targetUser.averageAmplitude = averageAmplitude;
                }
            }
            // update serverUsers
            targetUser = null;

            if (this.serverUsers != null)
            {
                var found = this.serverUsers.TryGetValue(pkstring, out targetUser);
                if (found)
                {
                    if (streamID != 0)
                        targetUser.audioStreamID = streamID;
                    targetUser.voiceRating = voiceRating;
                    targetUser.averageAmplitude = averageAmplitude;
                }
            }
            // update userList
            targetUser = null;

            if (this.userList != null)
            {
                var found = this.userList.TryGetValue(pkstring, out targetUser);
                if (found)
                {
                    if (streamID != 0)
                        targetUser.audioStreamID = streamID;
                    targetUser.voiceRating = voiceRating;
                    targetUser.averageAmplitude = averageAmplitude;
                }
            }

            if (String.Equals(this.User.devicePK, pkstring, StringComparison.Ordinal))
            {
                if (streamID != 0)
                    this.User.audioStreamID = streamID;
                this.User.voiceRating = voiceRating;
                this.User.averageAmplitude = averageAmplitude;
            }
        }

        /// <summary>
        /// Parses JSON with "dpk" and "enabled" and sets both video flags on each copy of that
        /// user. The new sharer is the first copy found in userList, serverUsers or sessionUsers.
        /// It returns early when an enable names no known user, or when a disable arrives while
        /// nobody was recorded as sharing.
        /// </summary>
        public void ConnectionDidReceiveVideoControl(uint connectionCookie, string videoControl)
        {
            SlingshotLog.WriteLine("Video Control: " + videoControl, SlingshotLog.Level.Debug);
            var dict = JObject.Parse(videoControl);

            // Not using this but it could be helpful later.    
            var uid = (string)dict["uid"];

            string devicePK = (string)dict["dpk"];

            bool enabled = (bool)dict["enabled"];

            RCUser sharingUser = null;
            RCUser previousSharingUser = this.SharingUser;

            bool found = false;
            RCUser targetUser = null;
            if (this.sessionUsers != null)
            {
                found = this.sessionUsers.TryGetValue(devicePK, out targetUser);
                if (found && targetUser.devicePK.Equals(devicePK))
                {
                    targetUser.isVideoConnected = enabled;
                    targetUser.isVideoSharing = enabled;
                }
            }
            RCUser serverUser = null;
            if (this.serverUsers != null)
            {
                found = this.serverUsers.TryGetValue(devicePK, out serverUser);
                if (found && serverUser.devicePK.Equals(devicePK))
                {
                    serverUser.isVideoConnected = enabled;
                    serverUser.isVideoSharing = enabled;
                }
            }
            RCUser userListUser = null;
            if (this.userList != null)
            {
                found = this.userList.TryGetValue(devicePK, out userListUser);
                if (found && userListUser.devicePK.Equals(devicePK))
                {
                    userListUser.isVideoConnected = enabled;
                    userListUser.isVideoSharing = enabled;
                }
            }

            if (User.Equals(devicePK))
            {
                User.isVideoConnected = enabled;
                User.isVideoSharing = enabled;
                if (enabled)
                {
                    sharingUser = User;
                }
            }

            // Preference order is userList, then serverUsers, then sessionUsers, so listeners
            // receive the instance the UI lists when one exists.
            if (enabled && sharingUser == null)
            {
                if (userListUser != null)
                {
                    sharingUser = userListUser;
                }
                else if (serverUser != null)
                {
                    sharingUser = serverUser;
                }
                else if (targetUser != null)
                {
                    sharingUser = targetUser;
                }
            }

            // a stop needs only the user who was sharing
            if (sharingUser == null && (enabled || previousSharingUser == null))
            {
                return;
            }

            // On a disable this sets SharingUser to null, and on an enable to the new sharer.
            sessionController.SharingUser = sharingUser;

            Session session;
            cookieToSessionDictionary.TryGetValue(connectionCookie, out session);

            var conn = _GetOrCreateConnectionInfo(session);

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {

                    // The early return guarantees sharingUser is non-null on an enable and
                    // previousSharingUser is non-null on a disable. The local user gets the
                    // AppUser events, and others get the MirroringState events. Example: remote
                    // dpk enabled with no previous sharer reaches
                    // DidReceiveUserMirroringStateConnect.
                    if (enabled && sharingUser.Equals(User))
                    {
                        conn.userListener.DidReceiveAppUserMirroringConnect(User);
                    }
                    else if (!enabled && previousSharingUser.Equals(User))
                    {
                        conn.userListener.DidReceiveAppUserMirroringDisconnect(User);
                    }
                    else if (enabled && previousSharingUser != sharingUser)
                    {
                        conn.userListener.DidReceiveUserMirroringStateConnect(sharingUser);
                    }
                    else if (!enabled && previousSharingUser != null)
                    {
                        conn.userListener.DidReceiveUserMirroringStateDisconnect(previousSharingUser);
                    }
                    if (SharingUser != null)
                    {
                        SlingshotLog.WriteLine("Sharing User device Name: " + SharingUser.sharingDeviceName, SlingshotLog.Level.Debug);
                    }
                }));
        }

        /// <summary>
        /// Builds a fresh map from the JSON array, one RCUser per element through
        /// LoadFromClientList, keyed by devicePK. A duplicate PK makes Add throw. The map then
        /// replaces serverUsers and the merge runs. It falls back to pendingSession when the cookie
        /// is not mapped yet.
        /// </summary>
        public void ConnectionDidReceiveUpdatedClientList(uint connectionCookie, string json)
        {
            SlingshotLog.WriteLine("Did receive updated client list: " + json, SlingshotLog.Level.Debug);
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            if (session == null && this.pendingSession != null)
            {
                session = this.pendingSession;
            }
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            Dictionary<string, RCUser> newUserList = new Dictionary<string, RCUser>();
            JArray jObj = JArray.Parse(json);
            if (jObj != null)
            {
                RCUser user;
                foreach (JToken item in jObj)
                {
                    user = new RCUser();
                    user.LoadFromClientList(item);
                    newUserList.Add(user.devicePK, user);
                }
                this.serverUsers = newUserList;
                sessionController.UpdateSessionClientList();
            }
        }

        public void ConnectionDidReceiveUserConnect(uint connectionCookie, string userID, string userName)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            if (connectionInfo.userListener == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                })
            );
        }

        public void ConnectionDidReceiveUserDisconnect(uint connectionCookie, string userID, string userName)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                })
            );
        }

        /// <summary>
        /// Only the first notice for a file ID creates its entry. Later notices for a known ID keep
        /// the stored fields but still notify, passing the existing object. Files whose device PK
        /// equals the local user's are marked deletable.
        /// </summary>
        public void ConnectionDidReceiveFileInfo(uint connectionCookie, uint fileID, string fileName, string filePath, uint fileSize, string ownerUserId, string devicePK, uint status)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            RCSessionFile file = null;
            bool found = this.fileList.TryGetValue((int)fileID, out file);
            if (!found)
            {
                file = new RCSessionFile();
                file.ID = (int)fileID;
                file.Name = fileName;
                file.FilePath = filePath;
                file.DevicePK = devicePK;
                file.Size = (int)fileSize;
                file.UserID = ownerUserId;
                file.Status = (RCSessionFileStatus)status;
                if (file.DevicePK == sessionController.User.devicePK)
                {
                    file.IsDeleteable = true;
                }
                this.fileList.Add(file.ID, file);
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    if (connectionInfo.fileListener != null)
                    {
                        connectionInfo.fileListener.DidReceiveFileInfo(session, file);
                    }
                })
            );
        }

        /// <summary>
        /// Updates progress on the stored entry without notifying any listener; unknown IDs are
        /// ignored.
        /// </summary>
        public void ConnectionDidReceiveFileProgress(uint connectionCookie, uint fileID, uint progress)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            RCSessionFile file = null;
            bool worked = this.fileList.TryGetValue((int)fileID, out file);

            if (worked && file != null)
            {
                file.Progress = (int)progress;
            }
        }

        /// <summary>
        /// Replaces the path with where the file was actually saved and marks it downloaded. It
        /// opens Explorer on the file when the FileSharingAutoOpenFolder preference is set, from
        /// the notifying thread.
        /// </summary>
        public void ConnectionDidReceiveFileDownloadComplete(uint connectionCookie, uint fileID, string filePath)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            RCSessionFile file = null;
            bool worked = this.fileList.TryGetValue((int)fileID, out file);

            if (worked && file != null)
            {
                file.FilePath = filePath;
                file.Status = RCSessionFileStatus.RCSessionFileStatusDownloaded;

                if (SlingshotPreferences.FileSharingAutoOpenFolder)
                {
                    SessionController.ViewFileInExplorer(file);
                }
            }
        }

        public void ConnectionDidReceiveFileDownloadFailed(uint connectionCookie, uint fileID)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            RCSessionFile file = null;
            bool worked = this.fileList.TryGetValue((int)fileID, out file);

            if (worked && file != null)
            {
                file.Status = RCSessionFileStatus.RCSessionFileStatusDownloadFailed;
            }
        }

        public void ConnectionDidReceiveFileUploadComplete(uint connectionCookie, uint fileID)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            SlingshotLog.WriteLine("Got Fileupload complete!", SlingshotLog.Level.Debug);

            if (connectionInfo == null)
            {
                return;
            }
            RCSessionFile file = null;
            bool worked = this.fileList.TryGetValue((int)fileID, out file);

            if (worked && file != null)
            {
                file.Status = RCSessionFileStatus.RCSessionFileStatusFinishedUpload;
            }
        }

        public void ConnectionDidReceiveFileUploadFailed(uint connectionCookie, uint fileID)
        {
            SlingshotLog.WriteLine("SessionController - ConnectionDidReceiveFileUploadFailed", SlingshotLog.Level.Debug);

            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);

            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            SlingshotLog.WriteLine("Got File Upload Failed! " + fileID, SlingshotLog.Level.Debug);

            if (connectionInfo == null)
            {
                return;
            }
            RCSessionFile file = null;
            bool worked = this.fileList.TryGetValue((int)fileID, out file);

            if (worked && file != null)
            {
                file.Status = RCSessionFileStatus.RCSessionFileStatusUploadFailed;
            }
        }

        /// <summary>
        /// Removes a known entry. The file listener is then given the removed object, or null when
        /// the ID was unknown.
        /// </summary>
        public void ConnectionDidReceiveFileDeletionNotice(uint connectionCookie, uint fileID)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }
            RCSessionFile file = null;
            bool exists = this.fileList.TryGetValue((int)fileID, out file);
            if (exists && file != null)
            {
                this.fileList.Remove((int)fileID);
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.fileListener.DidReceiveFileDeletionNotice(session, file);
                })
            );
        }

        /// <summary>
        /// This and the following document handlers forward changes to the document listener on the
        /// dispatcher without changing them.
        /// </summary>
        public void ConnectionDidReceiveDocumentRevision(uint connectionCookie, string json)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentRevision(session, json);
                })
            );
        }

        public void ConnectionDidReceiveDocumentContentChangeAppend(uint connectionCookie, string contentChange, uint atLocation, uint withLength)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);
            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentContentChangeAppend(session, contentChange, atLocation, withLength);
                })
            );
        }

        public void ConnectionDidReceiveDocumentContentChangeDelete(uint connectionCookie, uint atLocation, uint withLength)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentContentChangeDelete(session, atLocation, withLength);
                })
            );
        }

        public void ConnectionDidReceiveDocumentContentChangeReplace(uint connectionCookie, string contentChange, uint atLocation, uint withLength)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentContentChangeReplace(session, contentChange, atLocation, withLength);
                })
            );
        }

        public void ConnectionDidReceiveDocumentCurrentDocument(uint connectionCookie, string contentChange, uint atLocation, uint withLength)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentCurrentDocument(session, contentChange, atLocation, withLength);
                })
            );
        }

        /// <summary>
        /// The native API sends the toggle as an int; any non-zero value becomes true.
        /// </summary>
        public void ConnectionDidReceiveDocumentFormatChangeToggleBold(uint connectionCookie, int isBold, uint atLocation, uint withLength)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentFormatChangeBold(session, isBold != 0, atLocation, withLength);
                })
            );
        }

        public void ConnectionDidReceiveDocumentFormatChangeToggleItalic(uint connectionCookie, int isItalic, uint atLocation, uint withLength)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentFormatChangeItalic(session, isItalic != 0, atLocation, withLength);
                })
            );
        }

        public void ConnectionDidReceiveDocumentFormatChangeToggleUnderline(uint connectionCookie, int isUnderline, uint atLocation, uint withLength)
        {
            Session session;
            this.cookieToSessionDictionary.TryGetValue(connectionCookie, out session);
            ConnectionInfoPrivate connectionInfo = _GetOrCreateConnectionInfo(session);

            if (connectionInfo == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(
                delegate
                {
                    connectionInfo.documentListener.DidReceiveDocumentFormatChangeUnderline(session, isUnderline != 0, atLocation, withLength);
                })
            );
        }
    }
}
