/*
 * Keeps the user's session, profile and chosen media devices in static properties shared across
 * the app, and mirrors them to and from SlingshotSettings. LoadFromStorage fills only the empty
 * fields from settings, creates a device ID when none is stored and restores the session from a
 * stored token and user ID. SaveToStorage keeps credentials only while RememberMe is set. Display
 * name, device ID and device choices are saved on every call.
 */
using System;

namespace SlingshotWPF.Code {
    class CookieHolder {
        /// <summary>
        /// LoadFromStorage sets this to true once the restored state counts as logged in, and
        /// nothing here sets it back to false.
        /// </summary>
        public static bool RememberMe;
        public static string UserId { get; set; }
        public static string LoginCookie { get; set; }
        public static string GuestCookie { get; set; }
        public static string DisplayName { get; set; }
        public static string Name { get; set; }
        public static string Email { get; set; }
        public static string Password { get; set; }

        public static string DeviceID { get; set; }
        public static string SelectedAudioInputDevice { get; set; }
        public static string SelectedAudioOutputDevice { get; set; }
        public static string SelectedVideoDevice { get; set; }

        /// <summary>
        /// All four values must be non-empty to count as logged in. DisplayName and Name play no
        /// part.
        /// </summary>
        public static bool IsLoggedIn() {
            if (string.IsNullOrEmpty(LoginCookie)
                || string.IsNullOrEmpty(UserId)
                || string.IsNullOrEmpty(Email)
                || string.IsNullOrEmpty(Password)
                ) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the first interface that is up and has a non-empty address, and returns that
        /// address as a hex string. If no interface qualifies, a new GUID string is returned, so
        /// each call on such a machine gives a different value.
        /// </summary>
        public static string GetMacAddress() {
            string macAddress = null;
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) {
                if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && nic.GetPhysicalAddress().ToString().Length != 0) {
                    macAddress = nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            if (macAddress == null) {
                macAddress = Guid.NewGuid().ToString();
            }

            return macAddress;
        }

        /// <summary>
        /// DeviceID and the device choices are kept. The credentials reach settings as null
        /// whatever RememberMe holds.
        /// </summary>
        public static void EnsureLoggedOut() {
            LoginCookie = null;
            UserId = null;
            Email = null;
            Password = null;
            DisplayName = null;
            Name = null;
            SaveToStorage();
        }

        /// <summary>
        /// Only empty properties take stored values, so values already in memory win.
        /// </summary>
        public static void LoadFromStorage() {
            if (string.IsNullOrEmpty(Name)) {
                Name = SlingshotSettings.UserDisplayName;
            }

            if (string.IsNullOrEmpty(Email)) {
                Email = SlingshotSettings.UserEmail;
            }

            string authToken = null;
            string userId = null;

            if (string.IsNullOrEmpty(authToken)) {
                authToken = SlingshotSettings.AuthToken;
            }

            if (string.IsNullOrEmpty(userId)) {
                userId = SlingshotSettings.UserId;
            }

            if (string.IsNullOrEmpty(Password)) {
                Password = SlingshotSettings.UserPassword;
            }

            if (string.IsNullOrEmpty(DeviceID)) {
                DeviceID = SlingshotSettings.DeviceId;
            }

            if (string.IsNullOrEmpty(SelectedAudioInputDevice)) {
                SelectedAudioInputDevice = SlingshotSettings.SelectedAudioInput;
            }

            if (string.IsNullOrEmpty(SelectedAudioOutputDevice)) {
                SelectedAudioOutputDevice = SlingshotSettings.SelectedAudioOutput;
            }

            if (string.IsNullOrEmpty(SelectedVideoDevice)) {
                SelectedVideoDevice = SlingshotSettings.SelectedVideoInput;
            }

            if (string.IsNullOrEmpty(DisplayName)) {
                DisplayName = SlingshotSettings.DisplayName;
            }

            // When no display name is stored, Name is used instead.
            if (string.IsNullOrEmpty(DisplayName)) {
                DisplayName = Name;
            }

            // Saving at once keeps the generated ID stable from one launch to the next.
            if (string.IsNullOrEmpty(DeviceID)) {
                DeviceID = GetMacAddress();
                SaveToStorage();
            }

            // The token and user ID are taken only as a pair. If only one is stored, the session
            // is left unchanged.
            if (!string.IsNullOrEmpty(authToken) && !string.IsNullOrEmpty(userId)) {
                LoginCookie = authToken;
                UserId = userId;
            }

            if (IsLoggedIn()) {
                RememberMe = true;
            }
        }

        public static void SaveToStorage() {
            SlingshotLog.WriteLine("CookieHolder.SaveToStorage", SlingshotLog.Level.Debug);
            if (RememberMe) {
                SlingshotSettings.UserDisplayName = Name;
                SlingshotSettings.UserEmail = Email;
                SlingshotSettings.UserPassword = Password;
                // With RememberMe set but Password empty, the name and email are still written
                // while the token and user ID are cleared.
                if (IsLoggedIn()) {
                    SlingshotSettings.AuthToken = LoginCookie;
                    SlingshotSettings.UserId = UserId;
                } else {
                    SlingshotSettings.AuthToken = null;
                    SlingshotSettings.UserId = null;
                }
            } else {
                SlingshotSettings.UserDisplayName = null;
                SlingshotSettings.UserEmail = null;
                SlingshotSettings.UserPassword = null;
                SlingshotSettings.AuthToken = null;
                SlingshotSettings.UserId = null;
            }

            SlingshotSettings.DisplayName = DisplayName;
            SlingshotSettings.DeviceId = DeviceID;
            SlingshotSettings.SelectedAudioInput = SelectedAudioInputDevice;
            SlingshotSettings.SelectedAudioOutput = SelectedAudioOutputDevice;
            SlingshotSettings.SelectedVideoInput = SelectedVideoDevice;
            // Save runs once, after every value above is assigned.
            SlingshotSettings.Save();
        }
    }
}
