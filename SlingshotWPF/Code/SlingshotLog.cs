using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.IO;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// Appends UI log lines to SlingshotUI.log in the output directory. Every file write runs on
    /// the application dispatcher.
    /// </summary>
    public static class SlingshotLog
    {
        /// <summary>
        /// Lower values are more severe. A line is written only when its level is at or below
        /// SlingshotPreferences.LoggingLevel.
        /// </summary>
        public enum Level
        {
            Critical = 0,
            Error = 2,
            Warning = 4,
            Information = 6,
            Verbose = 8,
            Debug = 10
        }

        private const bool KeepOldLogs = false;
        private const string LogFileNameBase = "SlingshotUI";
        //file paths to write debug to
        private static string FileDirectory;

        /// <summary>
        /// Resolved once during type initialization, which calls App.GetOutputFileDirectory.
        /// </summary>
        private static string _FilePath = GetWPFLogFilePath();
        public static string FilePath
        {
            get
            {
                return _FilePath;
            }
        }

        static bool CreatedLogFile = false;
        static List<string> CachedWriteLines = new List<string>();

        public static void WriteLine(string line, SlingshotLog.Level loggingLevel)
        {
            // With the preference set to Warning (4), Error (2) is written and Information (6) is
            // dropped.
            if (loggingLevel > SlingshotPreferences.LoggingLevel)
            {
                return;
            }

            //create a log file. Try and write to it. if we can't, just continue silently.
            if (!CreatedLogFile)
            {
                CreateLogFile();
            }


            // Requires Application.Current. Because DateTime.Now is read inside the queued
            // delegate, the timestamp is taken when the write runs, not when WriteLine is called.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(delegate()
                    {
                        //write any cached lines first
                        if (CachedWriteLines.Count > 0)
                        {
                            // Successfully written lines are collected here and removed after the
                            // loop, because CachedWriteLines cannot be changed while it is being
                            // enumerated.
                            List<string> lines = new List<string>();
                            //go through each in FIFO order
                            foreach (string item in CachedWriteLines)
                            {
                                try
                                {
                                    using (StreamWriter sr = new StreamWriter(FilePath, true))
                                    {
                                        //try and write it to the file
                                        sr.WriteLine(item);
                                        sr.Flush();
                                        sr.Close();
                                    }
                                    lines.Add(item);
                                }                                
                                catch (Exception ex)
                                {
                                    // A line that fails stays cached and is retried on the next
                                    // logged call.
                                    continue;
                                }
                            }

                            //now go through again and remove the confirmed ones
                            foreach (string item in lines)
                            {
                                // remove it
                                CachedWriteLines.Remove(item);
                            }
                        }

                        //now last log line that we came in to report for
                        //try to write to file
                        try
                        {
                            using (StreamWriter sr = new StreamWriter(FilePath, true))
                            {
                                //try and write it to the file
                                sr.WriteLine(DateTime.Now.ToString() + "     " + line);
                                sr.Flush();
                                sr.Close();
                            }
                        }
                        //but catch the error
                        catch (Exception ex)
                        {
                            // Kept with its original timestamp and written ahead of a later line
                            // once the file is writable again.
                            CachedWriteLines.Add(DateTime.Now.ToString() + "     " + line);
                        }
                    }));
        }

        public static string GetLogFileDirectory()
        {
            if (string.IsNullOrEmpty(FileDirectory))
            {
                FileDirectory = App.GetOutputFileDirectory();
            }
            return FileDirectory;
        }


        private static string GetWPFLogFilePath()
        {
            string fileName = "SlingshotUI.log";
            return Path.Combine(GetLogFileDirectory(), fileName);
        }

        public static string GetSlingshotLogFilePath()
        {
            //get the slingshot one
            return Path.Combine(GetLogFileDirectory(), "Slingshot.log");
        }



        /// <summary>
        /// Starts a fresh log each run. When no current file exists, the legacy SlingshotWPF.log is
        /// deleted instead. All failures are ignored, and CreatedLogFile is still set, so this runs
        /// only once.
        /// </summary>
        private static void CreateLogFile()
        {
            //attempt to create a log file
            bool AlreadyHasAFile = false;
            if (File.Exists(FilePath))
            {
                AlreadyHasAFile = true;

                //delete the old log file
                try
                {
                    File.Delete(FilePath);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // delete the log file of the old name
                string p = Path.Combine(GetLogFileDirectory(), "SlingshotWPF.log");
                if (File.Exists(p))
                {
                    try
                    {
                        File.Delete(p);
                    }
                    catch (Exception ex)
                    {
                    }

                }
            }

            //create the log file
            try
            {
                using (StreamWriter sr = File.CreateText(FilePath))
                {
                    sr.WriteLine("Slingshot Log. Logging Level: " + SlingshotPreferences.LoggingLevel.ToString());

                    sr.Close();
                    if (AlreadyHasAFile)
                    {
                        // Windows can give a file recreated under a just-deleted name the old
                        // creation time, so the creation time is reset to now.
                        File.SetCreationTime(FilePath, DateTime.Now);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            
            //mark as completed
            CreatedLogFile = true;
        }


        /// <summary>
        /// Verbose (8) is the highest level offered to users, so Debug (10) is not included.
        /// </summary>
        public static SlingshotLog.Level GetMaxUserLoggingLevel()
        {
            //return the max level a user is alllowed to see in the logging levels
            return SlingshotLog.Level.Verbose;
        }
    }
}
