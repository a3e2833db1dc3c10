/*
 * Keeps the user's settings in static fields that start at built-in defaults, and persists them as
 * a flat XML file, preferences.xml in the app's output directory, with one child element per
 * setting under a Preferences root. Every setting getter except LoggingLevel runs
 * LoadSavedPreferences on first use. That load reads the file into a name-to-text dictionary,
 * overwrites only the fields whose entries are present, and writes the defaults out when the file
 * is missing or empty. The logging level is resolved separately during static initialization by
 * GetLoggingLevel, because SlingshotLog.WriteLine compares against it on every call. Most log
 * calls here are gated by LoggingLevelSet. SavePreferences reads every setting through its getter
 * and rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

namespace SlingshotWPF.Code
{
    public static class SlingshotPreferences
    {
        public static SlingshotPreferencesChangedHandler PreferencesHandler
        {
            get;
            set;
        }

        //indicates logging level has been set
        private static bool LoggingLevelSet = false;
        /// <summary>
        /// Becomes true only when the file held a LoggingLevel entry in the accepted range, from 0
        /// up to GetMaxUserLoggingLevel (Verbose, 8). SavePreferences writes the level back only in
        /// that case, so a level assigned through the setter alone is not persisted.
        /// </summary>
        private static bool LoggingLevelInPreferencesFile = false;

        //indicates individual preference settings have been loaded yet or not
        public static bool PreferencesLoaded = false;

        //actual variables

        private static bool _GeneralShowMouseWhileMirroring = true;
        /// <summary>
        /// Like every setting property below, the getter loads the file once, and the setter only
        /// changes memory. A value set before any getter has run can therefore be replaced when the
        /// first getter triggers the load and the file holds that key. Changes reach disk only
        /// through SavePreferences.
        /// </summary>
        public static bool GeneralShowMouseWhileMirroring
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _GeneralShowMouseWhileMirroring;
            }
            set
            {
                _GeneralShowMouseWhileMirroring = value;
            }
        }

        private static bool _GeneralShowSlingshotWhileMirroring = false;
        public static bool GeneralShowSlingshotWhileMirroring
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _GeneralShowSlingshotWhileMirroring;
            }
            set
            {
                _GeneralShowSlingshotWhileMirroring = value;
            }
        }

        private static bool _FileSharingAutoOpenFolder = true;
        public static bool FileSharingAutoOpenFolder
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _FileSharingAutoOpenFolder;
            }
            set
            {
                _FileSharingAutoOpenFolder = value;
            }
        }

        /// <summary>
        /// Runs during static initialization, so GetDefaultDownloadsPath checks the file system as
        /// soon as the class is first touched. Its result ends in a backslash.
        /// </summary>
        private static string _FileSharingSaveLocation = GetDefaultDownloadsPath();
        public static string FileSharingSaveLocation
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _FileSharingSaveLocation;
            }
            set
            {
                _FileSharingSaveLocation = value;
            }
        }

        private static bool _SessionPlayUserJoinsSound = true;
        public static bool SessionPlayUserJoinsSound
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionPlayUserJoinsSound;
            }
            set
            {
                _SessionPlayUserJoinsSound = value;
            }
        }

        private static bool _SessionPlayUserLeavesSound = true;
        public static bool SessionPlayUserLeavesSound
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionPlayUserLeavesSound;
            }
            set
            {
                _SessionPlayUserLeavesSound = value;
            }
        }

        private static bool _SessionShowMirroredDevice = true;
        public static bool SessionShowMirroredDevice
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionShowMirroredDevice;
            }
            set
            {
                _SessionShowMirroredDevice = value;
            }
        }

        private static bool _SessionDisconnectAppMirroring = true;
        public static bool SessionDisconnectAppMirroring
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionDisconnectAppMirroring;
            }
            set
            {
                _SessionDisconnectAppMirroring = value;
            }
        }

        private static bool _SessionAutomaticallyMuteMyself = false;
        public static bool SessionAutomaticallyMuteMyself
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionAutomaticallyMuteMyself;
            }
            set
            {
                _SessionAutomaticallyMuteMyself = value;
            }
        }

        private static bool _SessionAutomaticallyDisableAllAudio = false;
        public static bool SessionAutomaticallyDisableAllAudio
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionAutomaticallyDisableAllAudio;
            }
            set
            {
                _SessionAutomaticallyDisableAllAudio = value;
            }
        }

        private static bool _SessionHideSharedWebcams = false;
        public static bool SessionHideSharedWebcams
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionHideSharedWebcams;
            }
            set
            {
                _SessionHideSharedWebcams = value;
            }
        }

        private static bool _SessionHideSharedScreens = false;
        public static bool SessionHideSharedScreens
        {
            get
            {
                //before we use any of these settings, load the settings from the disk if needed
                if (!PreferencesLoaded)
                {
                    LoadSavedPreferences();
                }
                return _SessionHideSharedScreens;
            }
            set
            {
                _SessionHideSharedScreens = value;
            }
        }

        /// <summary>
        /// Initialized by reading the file while LoggingLevelSet is still false, so
        /// ReadPreferencesFileToDictionary makes none of its guarded SlingshotLog calls. Those
        /// calls would compare against this very property before it has a value.
        /// </summary>
        private static SlingshotLog.Level _LoggingLevel = GetLoggingLevel();
        public static SlingshotLog.Level LoggingLevel
        {
            // Unlike the other getters, this one does not trigger LoadSavedPreferences; the value
            // already came from the initializer above.
            get { return _LoggingLevel; }
            // Raising LoggingLevelSet makes LoadSavedPreferences skip the file's LoggingLevel
            // entry, so a level assigned here is not replaced by a later load. It also enables the
            // guarded log calls in this class.
            set
            {
                _LoggingLevel = value;
                LoggingLevelSet = true;
            }
        }

        private const SlingshotLog.Level DefaultLoggingLevel = SlingshotLog.Level.Verbose;

        private static string GetDefaultDownloadsPath()
        {
            //get the user directory and make the app store its files there to have write access
            string DefaultPath = null;

            //on windows7/vista so look at the C:\Users directory
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                // GetDirectoryName drops the last path segment, so Downloads is appended to the
                // Personal folder's parent. On a major OS version below 6 this step is skipped and
                // the checks below start from null.
                DefaultPath = Path.GetDirectoryName(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                DefaultPath = Path.Combine(DefaultPath, "Downloads");
            }
            //for pre windows vista, use C:\Documents and Settings
            if (string.IsNullOrEmpty(DefaultPath) || !Directory.Exists(DefaultPath))
            {
                DefaultPath = Path.GetDirectoryName(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            
            if (string.IsNullOrEmpty(DefaultPath) || !Directory.Exists(DefaultPath))
            {
                // The final choice is taken without an existence check.
                DefaultPath = Path.GetDirectoryName(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                
            }

            if (DefaultPath.Substring(DefaultPath.Length - 1, 1) != "\\")
            {
                DefaultPath = DefaultPath + "\\";
            }

            return DefaultPath;
        }

        /// <summary>
        /// Applies the file's entries over the current field values. A flag entry counts as false
        /// when it is "false" in any letter case or "0", and as true for any other non-empty text,
        /// so "no" or "off" read as true. A missing or empty entry leaves that field untouched.
        /// </summary>
        public static void LoadSavedPreferences()
        {
            // Logs only once a level has been established, like the other guarded calls in this
            // class.
            if (LoggingLevelSet)
            {
                SlingshotLog.WriteLine("LoadSavedPreferences", SlingshotLog.Level.Debug);
            }
            // Null means the file is absent. An empty dictionary means no element carried text, or
            // the read failed before the first entry.
            Dictionary<string, string> PreferenceDictionary = ReadPreferencesFileToDictionary();
            if (PreferenceDictionary == null || PreferenceDictionary.Count < 1)
            {
                // Must be set before SavePreferences runs: its getter reads would otherwise call
                // back into LoadSavedPreferences and recurse without end.
                PreferencesLoaded = true;
                 // save the outut of the defaults to the file.
                 SavePreferences();
                // Returning here also skips the LoggingLevel block below, so LoggingLevelSet keeps
                // whatever value it had.
                return;
            }

            string PreferenceValue;
            PreferenceDictionary.TryGetValue("GeneralShowMouseWhileMirroring", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _GeneralShowMouseWhileMirroring = false;
                }
                else
                {
                    _GeneralShowMouseWhileMirroring = true;
                }
            }
            // Cleared between lookups. TryGetValue also writes null on a miss, so a previous key's
            // text cannot carry over to the next setting.
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("GeneralShowSlingshotWhileMirroring", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _GeneralShowSlingshotWhileMirroring = false;
                }
                else
                {
                    _GeneralShowSlingshotWhileMirroring = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("FileSharingAutoOpenFolder", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _FileSharingAutoOpenFolder = false;
                }
                else
                {
                    _FileSharingAutoOpenFolder = true;
                }
            }
            PreferenceValue = null;
            // Unlike the flags, the save folder falls back to the computed default both when the
            // entry is missing and when it names a folder that no longer exists. It always ends up
            // with a value after a load.
            PreferenceDictionary.TryGetValue("FileSharingSaveLocation", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                _FileSharingSaveLocation = PreferenceValue;
                // A stored path is kept verbatim, so it keeps or lacks a trailing backslash
                // exactly as the file has it.
                if (!Directory.Exists(_FileSharingSaveLocation))
                {
                    _FileSharingSaveLocation = GetDefaultDownloadsPath();
                }                
            }
            else
            {
                _FileSharingSaveLocation = GetDefaultDownloadsPath();
            }

            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionPlayUserJoinsSound", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionPlayUserJoinsSound = false;
                }
                else
                {
                    _SessionPlayUserJoinsSound = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionPlayUserLeavesSound", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionPlayUserLeavesSound = false;
                }
                else
                {
                    _SessionPlayUserLeavesSound = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionShowMirroredDevice", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionShowMirroredDevice = false;
                }
                else
                {
                    _SessionShowMirroredDevice = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionDisconnectAppMirroring", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionDisconnectAppMirroring = false;
                }
                else
                {
                    _SessionDisconnectAppMirroring = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionAutomaticallyMuteMyself", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionAutomaticallyMuteMyself = false;
                }
                else
                {
                    _SessionAutomaticallyMuteMyself = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionAutomaticallyDisableAllAudio", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionAutomaticallyDisableAllAudio = false;
                }
                else
                {
                    _SessionAutomaticallyDisableAllAudio = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionHideSharedWebcams", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionHideSharedWebcams = false;
                }
                else
                {
                    _SessionHideSharedWebcams = true;
                }
            }
            PreferenceValue = null;
            PreferenceDictionary.TryGetValue("SessionHideSharedScreens", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                if (PreferenceValue.ToUpperInvariant() == "FALSE" || PreferenceValue == "0")
                {
                    _SessionHideSharedScreens = false;
                }
                else
                {
                    _SessionHideSharedScreens = true;
                }
            }

            PreferenceValue = null;

            // Reached only when neither the setter nor GetLoggingLevel has fixed the level. That
            // happens when the file was missing or empty at static initialization but has entries
            // now.
            if (!LoggingLevelSet)
            {
                // Verbose stays the result when the entry is absent or out of range.
                SlingshotLog.Level NewLoggingLevel = SlingshotLog.Level.Verbose;
                PreferenceDictionary.TryGetValue("LoggingLevel", out PreferenceValue);
                if (!string.IsNullOrEmpty(PreferenceValue))
                {
                    int PreferenceLoggingLevelInt = -1;
                    Int32.TryParse(PreferenceValue, out PreferenceLoggingLevelInt);
                    // Accepted values run from 0 to 8. "6" gives Information, while "10" (Debug)
                    // or a negative number leaves the Verbose default. Odd numbers in range, such
                    // as 3, are accepted too and become Level values with no named member.
                    if (PreferenceLoggingLevelInt >= 0 && PreferenceLoggingLevelInt <= (int)SlingshotLog.GetMaxUserLoggingLevel())
                    {
                        NewLoggingLevel = (SlingshotLog.Level)PreferenceLoggingLevelInt;
                        //indicate this exists in the logging preferences file
                        LoggingLevelInPreferencesFile = true;
                    }
                }

                // Assigned to the field, not through the setter, so LoggingLevelSet is raised
                // explicitly on the next line.
                _LoggingLevel = NewLoggingLevel;
                LoggingLevelSet = true;
            }

            // Set only after every field has been applied; the early-return path above sets it
            // before saving instead.
            PreferencesLoaded = true;
        }

        /// <summary>
        /// Rebuilds the whole file from the current values. Each setting is read through its
        /// getter, so a first call made before any load reads the file first. That load can replace
        /// values assigned through setters beforehand.
        /// </summary>
        public static void SavePreferences()
        {
            SlingshotLog.WriteLine("SavePreferences", SlingshotLog.Level.Information);
            Dictionary<string, string> PreferenceDictionary = new Dictionary<string, string>();

            //load the data into the dictionary
            PreferenceDictionary.Add("GeneralShowMouseWhileMirroring", GeneralShowMouseWhileMirroring.ToString());
            // bool.ToString writes "True" or "False"; LoadSavedPreferences upper-cases before
            // comparing, so these values read back as written.
            PreferenceDictionary.Add("GeneralShowSlingshotWhileMirroring", GeneralShowSlingshotWhileMirroring.ToString());
            PreferenceDictionary.Add("FileSharingAutoOpenFolder", FileSharingAutoOpenFolder.ToString());
            // A null location would be skipped by the writer loop below; the next load would then
            // fall back to the default folder.
            PreferenceDictionary.Add("FileSharingSaveLocation", FileSharingSaveLocation);
            PreferenceDictionary.Add("SessionPlayUserJoinsSound", SessionPlayUserJoinsSound.ToString());
            PreferenceDictionary.Add("SessionPlayUserLeavesSound", SessionPlayUserLeavesSound.ToString());
            PreferenceDictionary.Add("SessionShowMirroredDevice", SessionShowMirroredDevice.ToString());
            PreferenceDictionary.Add("SessionDisconnectAppMirroring", SessionDisconnectAppMirroring.ToString());
            PreferenceDictionary.Add("SessionAutomaticallyMuteMyself", SessionAutomaticallyMuteMyself.ToString());
            PreferenceDictionary.Add("SessionAutomaticallyDisableAllAudio", SessionAutomaticallyDisableAllAudio.ToString());
            PreferenceDictionary.Add("SessionHideSharedWebcams", SessionHideSharedWebcams.ToString());
            PreferenceDictionary.Add("SessionHideSharedScreens", SessionHideSharedScreens.ToString());

            //only write the logging level if the user specified a change to it
            if (LoggingLevelInPreferencesFile)
            {
                //only if it is valid
                if (LoggingLevel >= 0 && LoggingLevel <= SlingshotLog.GetMaxUserLoggingLevel())
                {
                    // Written as the enum's integer, for example Verbose as "8", which is the form
                    // LoadSavedPreferences and GetLoggingLevel parse.
                    PreferenceDictionary.Add("LoggingLevel", ((int)LoggingLevel).ToString());
                }
            }

            //get the full path of where to write the preferences file
            string Path = GetPreferencesFilePath();
            //write out to file
            XmlTextWriter sw = null;
            try
            {
                // Constructing the writer creates the file or overwrites an existing one, so the
                // old contents are gone from this point on, even if a later write fails.
                sw = new XmlTextWriter(Path, System.Text.Encoding.UTF8);
                sw.WriteStartDocument();
                // Produces <Preferences><Key>Value</Key>…</Preferences> with no indentation. The
                // reader ignores the root because the next element start replaces its name before
                // any text node arrives.
                sw.WriteStartElement("Preferences");
                foreach (string key in PreferenceDictionary.Keys)
                {
                    string Value;
                    PreferenceDictionary.TryGetValue(key, out Value);
                    // A key whose value is null is left out of the file entirely, so it takes its
                    // default on the next load.
                    if (Value != null)
                    {
                        sw.WriteStartElement(key);
                        sw.WriteString(Value);
                        sw.WriteEndElement();
                    }
                }
                sw.WriteEndElement();
                sw.WriteEndDocument();
                sw.Flush();
                sw.Close();
            }
            //catch if the file cannot be deleted/written to for whatever reason - most likely it is in use.
            catch (IOException ex)
            {
                // A locked or unwritable file is only logged, and only once a level is known; the
                // in-memory settings stay as they were.
                if (LoggingLevelSet)
                {
                    SlingshotLog.WriteLine("Error saving preferences file. File likely locked. Exception: " + ex.Message, SlingshotLog.Level.Error);
                }
            }
            catch (Exception ex)
            {
                if (LoggingLevelSet)
                {
                    SlingshotLog.WriteLine("Error saving preferences file. Exception: " + ex.Message, SlingshotLog.Level.Error);
                }
            }
            finally
            {
                // Releases the file on the exception paths, where the Close inside the try was not
                // reached.
                sw?.Close();
            }
        }

        /// <summary>
        /// Walks the XML as a flat stream of nodes. Each element start remembers its name, and the
        /// next text node pairs with that name, so nesting is ignored and only an element's own
        /// direct text counts. Returns null only when the file is absent. A read error keeps the
        /// entries gathered before it and returns them.
        /// </summary>
        private static Dictionary<string, string> ReadPreferencesFileToDictionary()
        {
            #region read preferences from xml file
            //get the file path
            string preferencesFilePath = GetPreferencesFilePath();
            //don't bother if it's not there
            if (!File.Exists(preferencesFilePath))
            {
                if (LoggingLevelSet)
                {
                    SlingshotLog.WriteLine("Cannot find preferences file.", SlingshotLog.Level.Error);
                }
                return null;
            }
            Dictionary<string,string> PreferenceDictionary = new Dictionary<string,string>();

            try
            {
                using (XmlTextReader textReader = new XmlTextReader(preferencesFilePath))
                {
                    // With DTD processing prohibited, a document that carries a DOCTYPE throws and
                    // ends up in the catch below.
                    textReader.DtdProcessing = DtdProcessing.Prohibit;

                    if (textReader != null)
                    {
                        string ElementName = null;
                        string ElementValue = null;
                        while (textReader.Read())
                        {
                            // Read the attributes.
                            XmlNodeType nType = textReader.NodeType;
                            switch (nType)
                            {
                                case XmlNodeType.Element:
                                    ElementName = textReader.Name.ToString();
                                    if (LoggingLevelSet)
                                    {
                                        SlingshotLog.WriteLine("Element: " + ElementName.ToString(), SlingshotLog.Level.Debug);
                                    }
                                    break;
                                case XmlNodeType.Text:
                                    // An empty element such as <Key></Key> has no text node at
                                    // all, so it never reaches this point and adds nothing.
                                    ElementValue = textReader.Value.ToString();
                                    if (!string.IsNullOrEmpty(ElementName) && !string.IsNullOrEmpty(ElementValue))
                                    {
                                        // Dictionary.Add throws on a repeated element name. That
                                        // ends the read through the catch below, keeping only the
                                        // entries seen before the duplicate.
                                        PreferenceDictionary.Add(ElementName, ElementValue);
                                    }
                                    if (LoggingLevelSet)
                                    {
                                        SlingshotLog.WriteLine("Text: " + ElementValue.ToString(), SlingshotLog.Level.Debug);
                                    }
                                    // Reset after each pair, so stray text that follows an end tag
                                    // has no name and is skipped.
                                    ElementName = null;
                                    ElementValue = null;
                                    break;
                            }
                        }
                    }
                    textReader.Close();
                }
            }
            catch (Exception ex)
            {
                // The partly filled dictionary is still returned, so a corrupt file can yield some
                // settings, and the callers treat only an empty result as "no preferences".
                if (LoggingLevelSet)
                {
                    SlingshotLog.WriteLine("Unable to read preferences file.  File may be corrupt. Exception: " + ex.Message, SlingshotLog.Level.Error);
                }
            }

            //return it
            return PreferenceDictionary;
            #endregion
        }

        /// <summary>
        /// Uses the same App.GetOutputFileDirectory folder that SlingshotLog uses for its log
        /// files.
        /// </summary>
        private static string GetPreferencesFilePath()
        {
            string Path = App.GetOutputFileDirectory();
            
            return System.IO.Path.Combine(Path, "preferences.xml");
        }

        /// <summary>
        /// Called only by the _LoggingLevel initializer. It repeats the LoggingLevel logic of
        /// LoadSavedPreferences, but marks the level as set only when the file has at least one
        /// entry. A missing or empty file therefore leaves the level for LoadSavedPreferences to
        /// resolve later.
        /// </summary>
        private static SlingshotLog.Level GetLoggingLevel()
        {
            //try and read it off of the preferences file
            Dictionary<string, string> PreferenceDictionary = ReadPreferencesFileToDictionary();
            if (PreferenceDictionary == null || PreferenceDictionary.Count < 1)
            {
                // Verbose is the fallback here, and also below when the entry is missing or out of
                // range.
                return SlingshotLog.Level.Verbose;
            }

            SlingshotLog.Level NewLoggingLevel = SlingshotLog.Level.Verbose;
            string PreferenceValue;
            PreferenceDictionary.TryGetValue("LoggingLevel", out PreferenceValue);
            if (!string.IsNullOrEmpty(PreferenceValue))
            {
                int PreferenceLoggingLevelInt = -1;
                Int32.TryParse(PreferenceValue, out PreferenceLoggingLevelInt);
                // Same range as in LoadSavedPreferences: 0 through 8.
                if (PreferenceLoggingLevelInt >= 0 && PreferenceLoggingLevelInt <= (int)SlingshotLog.GetMaxUserLoggingLevel())
                {
                    NewLoggingLevel = (SlingshotLog.Level)PreferenceLoggingLevelInt;
                    //set as bool
                    LoggingLevelInPreferencesFile = true;
                }
            }

            // Set whether or not a LoggingLevel entry was found, so later loads no longer read the
            // level from the file.
            LoggingLevelSet = true;

            return NewLoggingLevel;
        }

        /// <summary>
        /// Uses the usual sender-and-EventArgs signature, and is the type of PreferencesHandler.
        /// </summary>
        public delegate void SlingshotPreferencesChangedHandler(object sender, EventArgs e);
    }
}
