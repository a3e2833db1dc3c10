/*
 * Models one file shared in a session, holding its identity, size and path, and reports progress
 * and status changes to a single listener. The Progress and Status setters store the new value at
 * once but queue the listener call on the WPF application dispatcher, so listeners run on the UI
 * thread after the setter has returned. A finished upload also copies the file into the preferred
 * save location. When that copy succeeds, or is not needed, the status is set again to downloaded,
 * which queues a second notification. FileSize formats byte counts for display, and
 * FileSizeWithProgress builds an "x of y" string from a percentage.
 */
using System;
using System.IO;
using System.Windows;

namespace SlingshotWPF.Code
{
    public class RCSessionFile {
        #region Property Variables

        int progress;
        RCSessionFileStatus status;

        #endregion
        #region Properties

        public int ID { get; set; }
        public int Size { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string DevicePK { get; set; }
        public string UserID { get; set; }
        public bool IsDeleteable { get; set; }
        /// <summary>
        /// Picks the largest binary unit whose threshold size reaches, from 1024 up to 1024 to the
        /// fourth power, and divides as a float. So 1536 gives "1.5 KB" and 500 gives "500.0 B",
        /// and negative sizes fall through to bytes.
        /// </summary>
        public static string FileSize(long size)
        {
            //returns the file size in the largest possible unit possible, down to the byte.
            //ex. value of size of 1024 would return 1.0 KB
            string ext = "";
            float divisor = 1;
            string fileSize = "";
            if (size >= 1099511627776)
            {
                ext = "TB";
                divisor = 1099511627776;
            }
            else if (size >= 1073741824)
            {
                ext = "GB";
                divisor = 1073741824;
            }
            else if (size >= (1024 * 1024))
            {
                ext = "MB";
                divisor = (1048576);
            }
            else if (size >= 1024)
            {
                ext = "KB";
                divisor = 1024;
            }
            else
            {
                ext = "B";
                divisor = 1;
            }
            // Rounding to one decimal can show the next unit's boundary: 1048575 is below the MB
            // threshold, so it divides by 1024 to 1023.999 and prints "1024.0 KB". Formatting
            // follows the current culture.
            fileSize = ((size / divisor).ToString("0.0") + " " + ext);
            return fileSize;
        }
        public string FileSize ()
        {
            return FileSize(Size);
        }

        /// <summary>
        /// The parameter shadows the progress field, so the percentage passed in is used, not the
        /// Progress property. With Size 2048 and progress 50, the uploaded part is 1024 bytes,
        /// giving "1.0 KB of 2.0 KB". The cast to long drops fractional bytes.
        /// </summary>
        public string FileSizeWithProgress(int progress)
        {
            string resultSize = FileSize();
            double inProgessSize = (progress / 100.0) * this.Size;
            string uploadedSize = FileSize((long)inProgessSize);
            return uploadedSize + " of " + resultSize;
        }

        public int Progress 
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                // Application.Current must exist for this to run. The delegate captures value, so
                // each queued call reports the progress that was set, even if Progress changes
                // again before it runs.
                Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate
                {
                    if (FileListener != null)
                    {
                        FileListener.RCSessionFileDidChangeProgress(this, value);
                    }
                }));
            }
        }

        public RCSessionFileStatus Status 
        {
            get
            {
                return status;
            }
            set
            {
                // The old status is captured before it is overwritten so the queued delegate can
                // tell a cancellation from other moves to ready for download.
                RCSessionFileStatus previousStatus = status;
                status = value;
                Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate
                {
                    if (FileListener != null)
                    {
                        // Switches on the captured value, not the current status, which may have
                        // changed again by the time the dispatcher runs this.
                        switch (value)
                        {
                            case RCSessionFileStatus.RCSessionFileStatusDownloaded:
                                {
                                    FileListener.RCSessionFileDidFinishDownload(this);
                                    break;
                                }
                            case RCSessionFileStatus.RCSessionFileStatusDownloadFailed:
                                {
                                    FileListener.RCSessionFileDidFailDownload(this);
                                    break;
                                }
                            case RCSessionFileStatus.RCSessionFileStatusFinishedUpload:
                                {
                                    FileListener.RCSessionFileDidFinishUpload(this);
                                    // The copy runs on the UI thread after the upload listener
                                    // call. Its own Status assignment queues a further dispatch,
                                    // so the downloaded notification comes later.
                                    CopyFileToDownloadDirectory();
                                    break;
                                }
                            case RCSessionFileStatus.RCSessionFileStatusReadyForDownload:
                                {
                                    // If moving from downloading to ready for download, the download was cancelled.
                                    if (previousStatus == RCSessionFileStatus.RCSessionFileStatusDownloading
                                        || previousStatus == RCSessionFileStatus.RCSessionFileStatusDownloadWaitingOnControlResponse)
                                    {
                                        FileListener.RCSessionFileDidCancelDownload(this);
                                    }
                                    break;
                                }
                            case RCSessionFileStatus.RCSessionFileStatusUploadFailed:
                                {
                                    FileListener.RCSessionFileDidFailUpload(this);
                                    break;
                                }
                            // These statuses are stored but produce no listener call.
                            case RCSessionFileStatus.RCSessionFileStatusDownloading:
                            case RCSessionFileStatus.RCSessionFileStatusUploading:
                            case RCSessionFileStatus.RCSessionFileStatusUploadWaitingOnControlResponse:
                            default:
                                break;
                        }
                    }
                }));
            }
        }
        /// <summary>
        /// There is only one listener. When it is null, changes are still stored but not reported.
        /// </summary>
        public IRCSessionFileListener FileListener { get; set; }

        #endregion
        #region File Methods

        /// <summary>
        /// Does nothing when FilePath is empty. A failed delete or copy is logged and leaves the
        /// status at finished upload.
        /// </summary>
        void CopyFileToDownloadDirectory()
        {
            if (String.IsNullOrEmpty(FilePath))
            {
                return;
            }
            string saveLocation = SlingshotPreferences.FileSharingSaveLocation;
            string dest = Path.Combine(saveLocation, Name);
            // A Name holding parent-directory parts or a rooted path can make Path.Combine resolve
            // outside the save location, so such names are refused.
            if (!IsInsideFolder(saveLocation, dest))
            {
                SlingshotLog.WriteLine("Unable to copy shared file to save location. The file name resolves outside the save location.", SlingshotLog.Level.Error);
                return;
            }
            // This is an ordinal, case-sensitive string comparison, so only an identical path
            // string skips the copy.
            if (FilePath.Equals(dest))
            {
                // The file doesn't need to be copied.
                Status = Code.RCSessionFileStatus.RCSessionFileStatusDownloaded;
                return;
            }

            // Delete file before copying in case it exists.
            bool copyFileToDest = true;
            // File.Copy without overwrite throws when the destination exists, so any existing file
            // is removed first. If the removal fails, the copy is skipped.
            if (File.Exists(dest))
            {
                try
                {
                    File.Delete(dest);
                }
                catch (Exception ex)
                {
                    SlingshotLog.WriteLine("Unable to replace the file at the save location. Exception: " + ex.Message, SlingshotLog.Level.Error);
                    copyFileToDest = false;
                }
            }
            if (copyFileToDest)
            {
                try
                {
                    File.Copy(this.FilePath, dest);
                    this.Status = RCSessionFileStatus.RCSessionFileStatusDownloaded;
                }
                catch (Exception ex)
                {
                    SlingshotLog.WriteLine("Unable to copy shared file to save location. Exception: " + ex.Message, SlingshotLog.Level.Error);
                }
            }
        }

        /// <summary>
        /// Both paths are resolved to full form, and an empty folder means the current directory.
        /// The trailing separator stops a folder such as "Save" from matching a sibling such as
        /// "SaveOther". The prefix comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string folderFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            if (!folderFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folderFull += Path.DirectorySeparatorChar;
            }
            string pathFull = Path.GetFullPath(path);
            return pathFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
