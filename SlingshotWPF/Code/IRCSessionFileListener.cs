/*
 * Declares per-file callbacks on RCSessionFile for cancelled, progressing, finished and failed
 * downloads, and for finished or failed uploads. Progress here is an int, whereas IFileListener
 * uses uint.
 */
namespace SlingshotWPF.Code
{
    public interface IRCSessionFileListener
    {
        void RCSessionFileDidCancelDownload(RCSessionFile file);
        void RCSessionFileDidChangeProgress(RCSessionFile file, int progress);
        void RCSessionFileDidFinishDownload(RCSessionFile file);
        void RCSessionFileDidFailDownload(RCSessionFile file);
        void RCSessionFileDidFinishUpload(RCSessionFile file);
        void RCSessionFileDidFailUpload(RCSessionFile file);
    }
}
