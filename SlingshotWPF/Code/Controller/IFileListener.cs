/*
 * Declares callbacks for session file events. File info and deletion arrive as RCSessionFile
 * objects, while progress, download and upload results name the file only by a uint id.
 */
using SlingshotWPF.Code.Bean;

namespace SlingshotWPF.Code.Controller
{
    public interface IFileListener
    {
        void DidReceiveFileInfo(Session session, RCSessionFile file);
        void DidReceiveFileProgress(Session session, uint fileId, uint progress);
        void DidReceiveFileDownloadComplete(Session session, uint fileID, string filePath);
        void DidReceiveFileDownloadFailed(Session session, uint fileID);
        void DidReceiveFileUploadComplete(Session session, uint fileID);
        void DidReceiveFileUploadFailed(Session session, uint fileID);
        void DidReceiveFileDeletionNotice(Session session, RCSessionFile file);
    }
}
