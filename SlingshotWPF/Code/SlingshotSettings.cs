/*
 * Keeps the application's window positions, device-connect options, account credentials and
 * selected audio and video devices in static fields, saves them to an XML file under the user's
 * local application data folder, and switches the system's sleep and display timeout on and off.
 * Every property getter calls LoadSavedSettings until one load has completed, while setters only
 * assign, so the file is read lazily on first access. LoadSavedSettings flattens the file's
 * elements into a name-to-text dictionary and converts each known key back into its property,
 * decrypting the account values through SlingshotEncryption. Save reads the properties into a
 * similar dictionary, encrypting the same account values, and queues the actual file write on the
 * WPF dispatcher. DisableScreenSaver and EnableScreenSaver call SleepUtil.SetThreadExecutionState
 * and record the result in IsScreensaverEnabled, which is never written to the file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Threading;

namespace SlingshotWPF.Code
{
    public static class SlingshotSettings
    {
        /// <summary>
        /// Becomes true only on the last line of a LoadSavedSettings call that got through the
        /// whole file. While it stays false, each getter below runs the load again, so with no
        /// settings file every property read repeats the lookup and logs the missing file again.
        /// </summary>
        private static bool SettingsLoaded = false;

        /// <summary>
        /// Keep track of current screensaver state so that when we toggle it we know what we need to do
        /// </summary>
        public static bool IsScreensaverEnabled = true;

        /// <summary>
        /// Null means no stored position. LoadSavedSettings fills it from the file, and Save leaves
        /// the key out while it is null or NaN.
        /// </summary>
        private static double? _SessionWindowTop = null;
        /// <summary>
        /// Reading this property, or any sibling below, before a load has completed runs
        /// LoadSavedSettings first. The setter never loads, so a value assigned before the first
        /// read is replaced once a getter triggers the load, whenever the file holds non-empty text
        /// for that key.
        /// </summary>
        public static double? SessionWindowTop
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SessionWindowTop;
            }
            set
            {
                _SessionWindowTop = value;
            }
        }

        private static double? _SessionWindowLeft = null;
        public static double? SessionWindowLeft
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SessionWindowLeft;
            }
            set
            {
                _SessionWindowLeft = value;
            }
        }

        /// <summary>
        /// The session window keeps top, left and height only, and Save writes each of the three on
        /// its own, so one can be present in the file without the others.
        /// </summary>
        private static double? _SessionWindowHeight = null;
        public static double? SessionWindowHeight
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SessionWindowHeight;
            }
            set
            {
                _SessionWindowHeight = value;
            }
        }

        /// <summary>
        /// The notes window values are saved independently of one another, like the session window
        /// values.
        /// </summary>
        private static double? _NotesWindowTop = null;
        public static double? NotesWindowTop
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _NotesWindowTop;
            }
            set
            {
                _NotesWindowTop = value;
            }
        }

        private static double? _NotesWindowLeft = null;
        public static double? NotesWindowLeft
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _NotesWindowLeft;
            }
            set
            {
                _NotesWindowLeft = value;
            }
        }

        private static double? _NotesWindowHeight = null;
        public static double? NotesWindowHeight
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _NotesWindowHeight;
            }
            set
            {
                _NotesWindowHeight = value;
            }
        }

        /// <summary>
        /// Save writes the four primary video values only as a group. If any of top, left, height
        /// or width is null or NaN, none of the four is written, and the next load leaves all four
        /// at whatever they already hold (null on a fresh start).
        /// </summary>
        private static double? _PrimaryVideoWindowTop = null;
        public static double? PrimaryVideoWindowTop
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _PrimaryVideoWindowTop;
            }
            set
            {
                _PrimaryVideoWindowTop = value;
            }
        }

        private static double? _PrimaryVideoWindowLeft = null;
        public static double? PrimaryVideoWindowLeft
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _PrimaryVideoWindowLeft;
            }
            set
            {
                _PrimaryVideoWindowLeft = value;
            }
        }

        private static double? _PrimaryVideoWindowHeight = null;
        public static double? PrimaryVideoWindowHeight
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _PrimaryVideoWindowHeight;
            }
            set
            {
                _PrimaryVideoWindowHeight = value;
            }
        }

        private static double? _PrimaryVideoWindowWidth = null;
        public static double? PrimaryVideoWindowWidth
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _PrimaryVideoWindowWidth;
            }
            set
            {
                _PrimaryVideoWindowWidth = value;
            }
        }

        /// <summary>
        /// Saved as "True" or "False" from bool.ToString. It also decides whether the four
        /// VideoPreviewWindow values are saved at all.
        /// </summary>
        private static bool _IsVideoPreviewExternal = false;
        public static bool IsVideoPreviewExternal
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _IsVideoPreviewExternal;
            }
            set
            {
                _IsVideoPreviewExternal = value;
            }
        }

        /// <summary>
        /// Saved only while IsVideoPreviewExternal is true and all four preview values are set and
        /// not NaN. Otherwise the keys drop out of the file and a later load keeps these at null.
        /// </summary>
        private static double? _VideoPreviewWindowTop = null;
        public static double? VideoPreviewWindowTop
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _VideoPreviewWindowTop;
            }
            set
            {
                _VideoPreviewWindowTop = value;
            }
        }

        private static double? _VideoPreviewWindowLeft = null;
        public static double? VideoPreviewWindowLeft
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _VideoPreviewWindowLeft;
            }
            set
            {
                _VideoPreviewWindowLeft = value;
            }
        }

        private static double? _VideoPreviewWindowHeight = null;
        public static double? VideoPreviewWindowHeight
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _VideoPreviewWindowHeight;
            }
            set
            {
                _VideoPreviewWindowHeight = value;
            }
        }

        private static double? _VideoPreviewWindowWidth = null;
        public static double? VideoPreviewWindowWidth
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _VideoPreviewWindowWidth;
            }
            set
            {
                _VideoPreviewWindowWidth = value;
            }
        }

        /// <summary>
        /// Gates the saving of SharedVideoWindowTop and SharedVideoWindowLeft in the same way that
        /// IsVideoPreviewExternal gates the preview window values.
        /// </summary>
        private static bool _IsSharedVideoExternal = false;
        public static bool IsSharedVideoExternal
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _IsSharedVideoExternal;
            }
            set
            {
                _IsSharedVideoExternal = value;
            }
        }

        /// <summary>
        /// Saved as a pair with SharedVideoWindowLeft, and only while IsSharedVideoExternal is
        /// true; the shared video window stores no size.
        /// </summary>
        private static double? _SharedVideoWindowTop = null;
        public static double? SharedVideoWindowTop
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SharedVideoWindowTop;
            }
            set
            {
                _SharedVideoWindowTop = value;
            }
        }

        private static double? _SharedVideoWindowLeft = null;
        public static double? SharedVideoWindowLeft
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SharedVideoWindowLeft;
            }
            set
            {
                _SharedVideoWindowLeft = value;
            }
        }

        /// <summary>
        /// Defaults to true. A load turns it false only when the file holds "false" in any letter
        /// case, or "0".
        /// </summary>
        private static bool _ConnectDeviceInstructionsVisible = true;
        public static bool ConnectDeviceInstructionsVisible
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _ConnectDeviceInstructionsVisible;
            }
            set
            {
                _ConnectDeviceInstructionsVisible = value;
            }
        }

        /// <summary>
        /// This default stays in effect when the file lacks the key or holds empty text for it. A
        /// null or empty value set here is skipped by Save's writer, so the default returns on the
        /// next start.
        /// </summary>
        private static string _ConnectDeviceSelectedInstructionsSet = "IOS7";
        public static string ConnectDeviceSelectedInstructionsSet
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _ConnectDeviceSelectedInstructionsSet;
            }
            set
            {
                _ConnectDeviceSelectedInstructionsSet = value;
            }
        }

		/// <summary>
		/// Stored in the file as plain text, unlike the account values that follow.
		/// </summary>
		private static string _UserDisplayName = null;
		public static string UserDisplayName
		{
			get 
			{
				if (!SettingsLoaded)
				{
					LoadSavedSettings();
				}
				return _UserDisplayName;
			} 
			set 
			{ 
				_UserDisplayName = value;
			} 
		}

		/// <summary>
		/// Held decrypted in memory. Only the copy in the file passes through SlingshotEncryption:
		/// EncryptString in Save and DecryptString in LoadSavedSettings.
		/// </summary>
		private static string _UserEmail = null;
		public static string UserEmail
		{
			get 
			{
				if (!SettingsLoaded)
				{
					LoadSavedSettings();
				}
				return _UserEmail;
			} 
			set 
			{ 
				_UserEmail = value;
			} 
		}
		
		/// <summary>
		/// AuthToken, UserId, UserPassword and DeviceId follow the same encrypt-on-save,
		/// decrypt-on-load handling as UserEmail.
		/// </summary>
		private static string _AuthToken = null;
		public static string AuthToken
		{
			get 
			{
				if (!SettingsLoaded)
				{
					LoadSavedSettings();
				}
				return _AuthToken;
			} 
			set 
			{ 
				_AuthToken = value;
			} 
		}

		private static string _UserId = null;
		public static string UserId
		{
			get 
			{
				if (!SettingsLoaded)
				{
					LoadSavedSettings();
				}
				return _UserId;
			} 
			set 
			{ 
				_UserId = value;
			} 
		}

		private static string _UserPassword = null;
		public static string UserPassword
		{
			get 
			{
				if (!SettingsLoaded)
				{
					LoadSavedSettings();
				}
				return _UserPassword;
			} 
			set 
			{ 
				_UserPassword = value;
			} 
		}

		private static string _DeviceId = null;
		public static string DeviceId
		{
			get 
			{
				if (!SettingsLoaded)
				{
					LoadSavedSettings();
				}
				return _DeviceId;
			} 
			set 
			{ 
				_DeviceId = value;
			} 
		}

        /// <summary>
        /// The selected device names are stored as plain text. An absent or empty entry in the file
        /// leaves them null.
        /// </summary>
        private static string _SelectedAudioInput = null;
        public static string SelectedAudioInput
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SelectedAudioInput;
            }
            set
            {
                _SelectedAudioInput = value;
            }
        }

        private static string _SelectedAudioOutput = null;
        public static string SelectedAudioOutput
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SelectedAudioOutput;
            }
            set
            {
                _SelectedAudioOutput = value;
            }
        }

        private static string _SelectedVideoInput = null;
        public static string SelectedVideoInput
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _SelectedVideoInput;
            }
            set
            {
                _SelectedVideoInput = value;
            }
        }

        /// <summary>
        /// Saved under its own "DisplayName" key in the general section, separate from the account
        /// section's UserDisplayName.
        /// </summary>
        private static string _DisplayName = null;
        public static string DisplayName
        {
            get
            {
                if (!SettingsLoaded)
                {
                    LoadSavedSettings();
                }
                return _DisplayName;
            }
            set
            {
                _DisplayName = value;
            }
        }

        /// <summary>
        /// Builds "&lt;LocalApplicationData&gt;\Slingshot\settings.xml". It creates the Slingshot
        /// folder as a side effect, so even a read through LoadSavedSettings can create the folder.
        /// </summary>
        private static string GetSettingsFilePath() 
		{
            string localSlingshotAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Slingshot");
            
            // Create the Slingshot folder in the local app data if it doesn't already exist
            if (!Directory.Exists(localSlingshotAppData))
            {
                // The folder has to exist before Save's XmlTextWriter opens the file, because
                // creating a file inside a missing directory fails.
                Directory.CreateDirectory(localSlingshotAppData);
            }

            return Path.Combine(localSlingshotAppData, "settings.xml");
        }

        /// <summary>
        /// Load saved settings from XML file
        /// </summary>
        public static void LoadSavedSettings()
        {
            // Works in two passes. First it flattens every element that has direct text into a
            // name-to-text dictionary, then it converts each known key into its property. Keys
            // that are absent from the file leave the current value untouched.
            SlingshotLog.WriteLine("LoadSavedSettings", SlingshotLog.Level.Debug);
			string settingsFile = GetSettingsFilePath();
            // Returns early without setting SettingsLoaded, so the defaults stay in effect and the
            // next getter tries the load again.
            if (!File.Exists(settingsFile))
            {
                SlingshotLog.WriteLine("Cannot find settings file", SlingshotLog.Level.Error);
                return;
            }

            // Element names must be unique among elements that carry text. Dictionary.Add throws
            // ArgumentException on a repeated name, and that exception leaves the method before
            // SettingsLoaded is set.
            Dictionary<string, string> settings = new Dictionary<string, string>();
            using (XmlTextReader reader = new XmlTextReader(settingsFile))
            {
                if (reader != null)
                {
                    // A null resolver stops the reader from fetching external resources, such as
                    // DTDs or entities, that the file refers to.
                    reader.XmlResolver = null;
                    string xmlElement = null;
                    string xmlText = null;
                    // Pairs the most recent element name with the next Text node. For
                    // <Settings><UserId>abc</UserId></Settings>, the root sets xmlElement to
                    // "Settings", the child overwrites it with "UserId", and "abc" is stored under
                    // "UserId". Indentation between elements arrives as Whitespace nodes, not
                    // Text, so it is ignored, and CDATA content is ignored too.
                    while (reader.Read())
                    {
                        XmlNodeType nType = reader.NodeType;
                        switch (nType)
                        {
                            // The node is an Element.
                            case XmlNodeType.Element:
                                xmlElement = reader.Name.ToString();
                                SlingshotLog.WriteLine("Element: " + xmlElement.ToString(), SlingshotLog.Level.Debug);
                                break;
                            case XmlNodeType.Text:
                                xmlText = reader.Value.ToString();
								if (!string.IsNullOrEmpty(xmlElement) && !string.IsNullOrEmpty(xmlText))
								{
									settings.Add(xmlElement, xmlText);
                                }
                                SlingshotLog.WriteLine("Text: " + xmlText.ToString(), SlingshotLog.Level.Debug);
                                // Clearing both after each Text node means a second text run
                                // inside the same element, such as text split by a comment, finds
                                // no element name and is dropped.
                                xmlElement = null;
                                xmlText = null;
                                break;
                        }
                    }
                }
                reader.Close();
            }

			// str and dbl are reused for every key. TryGetValue sets str to null when a key is
			// missing, so each IsNullOrEmpty test below skips absent keys.
			string str = null;
            double dbl = 0.0;

            #region Window Positions
            // For each position key: an absent key leaves the property unchanged, text that
            // double.TryParse rejects sets it to null, and anything else stores the parsed number.
            // Parsing uses the current culture, as does Save's ToString, so under one culture
            // 120.5 is written as "120.5" and read back as 120.5.
            settings.TryGetValue("SessionWindowTop", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    SessionWindowTop = dbl;
                }
                else {
                    SessionWindowTop = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("SessionWindowLeft", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    SessionWindowLeft = dbl;
                }
                else {
                    SessionWindowLeft = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("SessionWindowHeight", out str);
            if (!string.IsNullOrEmpty(str))
            {
				if (double.TryParse(str, out dbl))
				{
					SessionWindowHeight = dbl;
                }
                else {
                    SessionWindowHeight = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("NotesWindowTop", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    NotesWindowTop = dbl;
                }
                else {
                    NotesWindowTop = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("NotesWindowLeft", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    NotesWindowLeft = dbl;
                }
                else {
                    NotesWindowLeft = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("NotesWindowHeight", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    NotesWindowHeight = dbl;
                }
                else {
                    NotesWindowHeight = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("PrimaryVideoWindowTop", out str);
            if (!string.IsNullOrEmpty(str))
            {
				if (double.TryParse(str, out dbl))
				{
					PrimaryVideoWindowTop = dbl;
                }
                else {
                    PrimaryVideoWindowTop = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("PrimaryVideoWindowLeft", out str);
            if (!string.IsNullOrEmpty(str))
            {
				if (double.TryParse(str, out dbl))
				{
					PrimaryVideoWindowLeft = dbl;
                }
                else {
                    PrimaryVideoWindowLeft = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("PrimaryVideoWindowHeight", out str);
            if (!string.IsNullOrEmpty(str))
            {
				if (double.TryParse(str, out dbl))
				{
					PrimaryVideoWindowHeight = dbl;
                }
                else {
                    PrimaryVideoWindowHeight = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("PrimaryVideoWindowWidth", out str);
            if (!string.IsNullOrEmpty(str))
            {
				if (double.TryParse(str, out dbl))
				{
					PrimaryVideoWindowWidth = dbl;
                }
                else {
                    PrimaryVideoWindowWidth = null;
                }
            }
            str = null;
            dbl = 0.0;

            // The upper-cased comparison maps "False", "false" and "FALSE" to false, as well as
            // "0". Save's "True", or any other non-empty text, gives true.
            settings.TryGetValue("IsVideoPreviewExternal", out str);
            if (!string.IsNullOrEmpty(str))
            {
                // we only want to convert the value to false if the setting is explicitly set to false. if something was off with the tag than the default is true
                if (str.ToUpperInvariant() == "FALSE" || str == "0")
                {
                    IsVideoPreviewExternal = false;
                }
                else
                {
                    IsVideoPreviewExternal = true;
                }
            }

            // These four keys exist in the file only if the last Save ran with
            // IsVideoPreviewExternal true and a complete, non-NaN set of preview values.
            settings.TryGetValue("VideoPreviewWindowTop", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    VideoPreviewWindowTop = dbl;
                }
                else {
                    VideoPreviewWindowTop = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("VideoPreviewWindowLeft", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    VideoPreviewWindowLeft = dbl;
                }
                else {
                    VideoPreviewWindowLeft = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("VideoPreviewWindowHeight", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    VideoPreviewWindowHeight = dbl;
                }
                else {
                    VideoPreviewWindowHeight = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("VideoPreviewWindowWidth", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    VideoPreviewWindowWidth = dbl;
                }
                else {
                    VideoPreviewWindowWidth = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("IsSharedVideoExternal", out str);
            if (!string.IsNullOrEmpty(str))
            {
                // we only want to convert the value to false if the setting is explicitly set to false. if something was off with the tag than the default is true
                if (str.ToUpperInvariant() == "FALSE" || str == "0")
                {
                    IsSharedVideoExternal = false;
                }
                else
                {
                    IsSharedVideoExternal = true;
                }
            }

            // Present only when the last Save ran with IsSharedVideoExternal true and both values
            // were set and not NaN.
            settings.TryGetValue("SharedVideoWindowTop", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    SharedVideoWindowTop = dbl;
                }
                else {
                    SharedVideoWindowTop = null;
                }
            }
            str = null;
            dbl = 0.0;

            settings.TryGetValue("SharedVideoWindowLeft", out str);
            if (!string.IsNullOrEmpty(str))
            {
                if (double.TryParse(str, out dbl))
                {
                    SharedVideoWindowLeft = dbl;
                }
                else {
                    SharedVideoWindowLeft = null;
                }
            }
            str = null;
            dbl = 0.0;
            #endregion // Window Positions

            #region Device Connect Settings
            settings.TryGetValue("ConnectDeviceInstructionsVisible", out str);
            if (!string.IsNullOrEmpty(str))
            {
                // we only want to convert the value to false if the setting is explicitly set to false. if something was off with the tag than the default is true
                if (str.ToUpperInvariant() == "FALSE" || str == "0")
                {
                    ConnectDeviceInstructionsVisible = false;
                }
                else
                {
                    ConnectDeviceInstructionsVisible = true;
                }
            }

            // Any non-empty text is taken as the instructions set name without checking it against
            // known sets.
            settings.TryGetValue("ConnectDeviceSelectedInstructionsSet", out str);
            if (!string.IsNullOrEmpty(str))
            {
                ConnectDeviceSelectedInstructionsSet = str;
            }
            #endregion // Device Connect Settings
            
            #region Slingshot Account Login Settings
            // The account and general values are assigned to the backing fields directly rather
            // than through the public setters.
            settings.TryGetValue("UserDisplayName", out str);
			if (!string.IsNullOrEmpty(str))
			{
                _UserDisplayName = str;
			}

            settings.TryGetValue("UserEmail", out str);
			if (!string.IsNullOrEmpty(str))
			{
				string encryptedValue = str;
				// DecryptString receives the text exactly as Save's EncryptString produced it, so
				// reading the value back depends on those two calls staying paired.
				_UserEmail = SlingshotEncryption.DecryptString(encryptedValue);
			}

			settings.TryGetValue("AuthToken", out str);
			if (!string.IsNullOrEmpty(str))
			{
				string encryptedValue = str;
				_AuthToken = SlingshotEncryption.DecryptString(encryptedValue);
			}

			settings.TryGetValue("UserId", out str);
			if (!string.IsNullOrEmpty(str))
			{
				string encryptedValue = str;
				_UserId = SlingshotEncryption.DecryptString(encryptedValue);
			}

			settings.TryGetValue("UserPassword", out str);
			if (!string.IsNullOrEmpty(str))
			{
				string encryptedValue = str;
				_UserPassword = SlingshotEncryption.DecryptString(encryptedValue);
			}

			settings.TryGetValue("DeviceId", out str);
			if (!string.IsNullOrEmpty(str))
			{
				string encryptedValue = str;
				_DeviceId = SlingshotEncryption.DecryptString(encryptedValue);
			}
            #endregion // Slingshot Account Login Settings

            #region General Settings
            // Device names are taken verbatim. Only non-empty text replaces the current value.
            settings.TryGetValue("SelectedAudioInput", out str);
            if (!string.IsNullOrEmpty(str))
            {
                _SelectedAudioInput = str;
            }

            settings.TryGetValue("SelectedAudioOutput", out str);
            if (!string.IsNullOrEmpty(str))
            {
                _SelectedAudioOutput = str;
            }

            settings.TryGetValue("SelectedVideoInput", out str);
            if (!string.IsNullOrEmpty(str))
            {
                _SelectedVideoInput = str;
            }

            settings.TryGetValue("DisplayName", out str);
            if (!string.IsNullOrEmpty(str))
            {
                _DisplayName = str;
            }
            #endregion

            // Reached only when the file existed and parsing and decryption finished without
            // throwing. From here on the getters stop reloading.
            SettingsLoaded = true;
        }

        /// <summary>
        /// Save settings to XML file
        /// </summary>
        public static void Save()
        {
            // Builds a key-to-text snapshot by reading every property. If no load has completed
            // yet, the first getter runs LoadSavedSettings, which puts the file's values back over
            // any that were set since startup before they are saved.
            SlingshotLog.WriteLine("SlingshotSettings.Save", SlingshotLog.Level.Debug);
            Dictionary<string, string> settings = new Dictionary<string, string>();

            if (SessionWindowTop != null && !double.IsNaN(Convert.ToDouble(SessionWindowTop)))
            {
                settings.Add("SessionWindowTop", SessionWindowTop.ToString());
            }
            if (SessionWindowLeft != null && !double.IsNaN(Convert.ToDouble(SessionWindowLeft)))
            {
                settings.Add("SessionWindowLeft", SessionWindowLeft.ToString());
            }
            if (SessionWindowHeight != null && !double.IsNaN(Convert.ToDouble(SessionWindowHeight)))
            {
                settings.Add("SessionWindowHeight", SessionWindowHeight.ToString());
            }
            if (NotesWindowTop != null && !double.IsNaN(Convert.ToDouble(NotesWindowTop)))
            {
                settings.Add("NotesWindowTop", NotesWindowTop.ToString());
            }
            if (NotesWindowLeft != null && !double.IsNaN(Convert.ToDouble(NotesWindowLeft)))
            {
                settings.Add("NotesWindowLeft", NotesWindowLeft.ToString());
            }
            if (NotesWindowHeight != null && !double.IsNaN(Convert.ToDouble(NotesWindowHeight)))
            {
                settings.Add("NotesWindowHeight", NotesWindowHeight.ToString());
            }
            // The nested checks write all four primary video values or none. For example, top 10,
            // left 20, height 300 and a null width write nothing for this window.
            if (PrimaryVideoWindowTop != null && !double.IsNaN(Convert.ToDouble(PrimaryVideoWindowTop)))
            {
                if (PrimaryVideoWindowLeft != null && !double.IsNaN(Convert.ToDouble(PrimaryVideoWindowLeft)))
                {
                    if (PrimaryVideoWindowHeight != null && !double.IsNaN(Convert.ToDouble(PrimaryVideoWindowHeight)))
                    {
                        if (PrimaryVideoWindowWidth != null && !double.IsNaN(Convert.ToDouble(PrimaryVideoWindowWidth)))
                        {
                            settings.Add("PrimaryVideoWindowTop", PrimaryVideoWindowTop.ToString());
                            settings.Add("PrimaryVideoWindowLeft", PrimaryVideoWindowLeft.ToString());
                            settings.Add("PrimaryVideoWindowHeight", PrimaryVideoWindowHeight.ToString());
                            settings.Add("PrimaryVideoWindowWidth", PrimaryVideoWindowWidth.ToString());
                        }
                    }
                }
            }
            // The flag is always written, as "True" or "False", even when no positions follow it.
            settings.Add("IsVideoPreviewExternal", IsVideoPreviewExternal.ToString());
            if (IsVideoPreviewExternal)
            {
                // if we are on another screen, save the position
                if (VideoPreviewWindowTop != null && !double.IsNaN(Convert.ToDouble(VideoPreviewWindowTop)))
                {
                    if (VideoPreviewWindowLeft != null && !double.IsNaN(Convert.ToDouble(VideoPreviewWindowLeft)))
                    {
                        if (VideoPreviewWindowHeight != null && !double.IsNaN(Convert.ToDouble(VideoPreviewWindowHeight)))
                        {
                            if (VideoPreviewWindowWidth != null && !double.IsNaN(Convert.ToDouble(VideoPreviewWindowWidth)))
                            {
                                settings.Add("VideoPreviewWindowTop", VideoPreviewWindowTop.ToString());
                                settings.Add("VideoPreviewWindowLeft", VideoPreviewWindowLeft.ToString());
                                settings.Add("VideoPreviewWindowHeight", VideoPreviewWindowHeight.ToString());
                                settings.Add("VideoPreviewWindowWidth", VideoPreviewWindowWidth.ToString());
                            }
                        }
                    }
                }
            }
            // As with the preview window, positions follow only when the flag is true and both
            // values are usable.
            settings.Add("IsSharedVideoExternal", IsSharedVideoExternal.ToString());
            if (IsSharedVideoExternal)
            {
                // if we are on another screen, save the position
                if (SharedVideoWindowTop != null && !double.IsNaN(Convert.ToDouble(SharedVideoWindowTop)))
                {
                    if (SharedVideoWindowLeft != null && !double.IsNaN(Convert.ToDouble(SharedVideoWindowLeft)))
                    {
                        settings.Add("SharedVideoWindowTop", SharedVideoWindowTop.ToString());
                        settings.Add("SharedVideoWindowLeft", SharedVideoWindowLeft.ToString());
                    }
                }
            }

            settings.Add("ConnectDeviceInstructionsVisible", ConnectDeviceInstructionsVisible.ToString());
            // The string values may be null here. The dictionary accepts null values, and the
            // writer loop skips null or empty ones, so those keys simply vanish from the file.
            settings.Add("ConnectDeviceSelectedInstructionsSet", ConnectDeviceSelectedInstructionsSet);

            settings.Add("UserDisplayName", UserDisplayName);
			// Each account value is encrypted before it reaches the dictionary. If EncryptString
			// returns null or empty, the writer omits that key.
			settings.Add("UserEmail", SlingshotEncryption.EncryptString(UserEmail));
			settings.Add("AuthToken", SlingshotEncryption.EncryptString(AuthToken));
			settings.Add("UserId", SlingshotEncryption.EncryptString(UserId));
			settings.Add("UserPassword", SlingshotEncryption.EncryptString(UserPassword));
			settings.Add("DeviceId", SlingshotEncryption.EncryptString(DeviceId));

            settings.Add("SelectedAudioInput", SelectedAudioInput);
            settings.Add("SelectedAudioOutput", SelectedAudioOutput);
            settings.Add("SelectedVideoInput", SelectedVideoInput);
            settings.Add("DisplayName", DisplayName);
            
			// The path is resolved, and the folder created, on the calling thread before the write
			// is queued.
			string settingsFilePath = GetSettingsFilePath();

            // The write is queued on the application dispatcher at Background priority, so Save
            // returns before the file changes, and the write waits behind higher-priority
            // dispatcher work. The lambda captures the dictionary built above, so property changes
            // made after Save do not reach this write. Application.Current must exist, which ties
            // Save to a running WPF application.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                XmlTextWriter writer = null;
                try
                {
                    // create XML file writer, set to encode in UTF-8 
                    writer = new XmlTextWriter(settingsFilePath, Encoding.UTF8);

                    // write the start of our document
                    writer.WriteStartDocument();

                    // write the start of the root element
                    writer.WriteStartElement("Settings");

                    // Each key becomes an element name directly, so keys must stay valid XML
                    // names; the fixed names used above all are.
                    string setting;

                    foreach (string key in settings.Keys)
                    {
                        settings.TryGetValue(key, out setting);
                        
                        // Skipping null or empty values avoids empty elements; LoadSavedSettings
                        // would ignore those anyway because they produce no Text node.
                        if (!string.IsNullOrEmpty(setting))
                        {
                            // write the start of the child element
                            writer.WriteStartElement(key);

                            // write element data
                            writer.WriteString(setting);

                            // write the end of the child element
                            writer.WriteEndElement();
                        }
                    }

                    // write the end of the root element
                    writer.WriteEndElement();

                    // write the end of the document
                    writer.WriteEndDocument();

                    // write the XML to the underlying stream
                    writer.Flush();
                    writer.Close();
                }
                catch (IOException io)
                {
                    // Covers the file being held open elsewhere. The save is then only logged,
                    // with no retry, and the in-memory values remain as they were.
                    SlingshotLog.WriteLine("Settings file is locked and cannot be written to. Exception: " + io.Message, SlingshotLog.Level.Critical);
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and swallowed, since Save has already returned
                    // to its caller and has no way to report it.
                    SlingshotLog.WriteLine("Unable to save Settings. Exception: " + ex.Message, SlingshotLog.Level.Critical);
                }
                finally
                {
                    writer?.Close();
                }
            }));
		}

        /// <summary>
        /// Prevent the computer from going to sleep
        /// </summary>
        public static void DisableScreenSaver()
        {
            try
            {
                // Passing ES_CONTINUOUS with the requirement flags keeps the system and display
                // awake until a later ES_CONTINUOUS call replaces them. A return of 0 means the
                // call failed, and the code then retries without ES_AWAYMODE_REQUIRED; the result
                // of that retry is not checked.
                if (SleepUtil.SetThreadExecutionState(SleepUtil.EXECUTION_STATE.ES_SYSTEM_REQUIRED | SleepUtil.EXECUTION_STATE.ES_DISPLAY_REQUIRED | SleepUtil.EXECUTION_STATE.ES_AWAYMODE_REQUIRED | SleepUtil.EXECUTION_STATE.ES_CONTINUOUS) == 0)
                {
                    SleepUtil.SetThreadExecutionState(SleepUtil.EXECUTION_STATE.ES_SYSTEM_REQUIRED | SleepUtil.EXECUTION_STATE.ES_DISPLAY_REQUIRED | SleepUtil.EXECUTION_STATE.ES_CONTINUOUS);
                }

                // Set to false whenever neither call threw, even if both returned 0, because only
                // an exception skips this line.
                IsScreensaverEnabled = false;
                SlingshotLog.WriteLine("Screen saver disabled", SlingshotLog.Level.Critical);
            }
            catch (Exception ex)
            {
                SlingshotLog.WriteLine("Unable to disable screen saver. Exception: " + ex.Message, SlingshotLog.Level.Critical);
            }
        }

		/// <summary>
        /// Allow the computer to go to sleep
        /// </summary>
        public static void EnableScreenSaver()
        {
            // The parameterless overload always logs the outcome.
            EnableScreenSaver(true);
        }

        /// <summary>
        /// Allow the computer to go to sleep
        /// </summary>
        public static void EnableScreenSaver(bool WriteToLog)
        {
            try
            {
                // ES_CONTINUOUS on its own clears the requirement flags set by DisableScreenSaver,
                // so normal idle sleep and the screen saver can resume. Windows tracks this state
                // per thread, so it takes effect for the thread that made the earlier call only
                // when run on that same thread.
                SleepUtil.SetThreadExecutionState(SleepUtil.EXECUTION_STATE.ES_CONTINUOUS);
                
                IsScreensaverEnabled = true;
                // With WriteToLog false, both the success and failure messages are suppressed, but
                // the state change and the IsScreensaverEnabled update still happen.
                if (WriteToLog)
                {
                    SlingshotLog.WriteLine("Screen saver enabled", SlingshotLog.Level.Critical);
                }
            }
            catch (Exception ex)
            {
                if (WriteToLog)
                {
                    SlingshotLog.WriteLine("Unable to enable screen saver. Exception: " + ex.Message, SlingshotLog.Level.Critical);
                }
            }
        }
	}
}
