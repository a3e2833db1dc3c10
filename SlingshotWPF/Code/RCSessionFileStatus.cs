/*
 * States of a session file through upload and download, including waits on a control response and
 * failures. Values run consecutively from None at 0 to DownloadWaitingOnControlResponse at 9.
 */
namespace SlingshotWPF.Code
{
    public enum RCSessionFileStatus
    {
        RCSessionFileStatusNone = 0,
        RCSessionFileStatusReadyForDownload,
        RCSessionFileStatusUploading,
        RCSessionFileStatusDownloading,
        RCSessionFileStatusDownloaded,
        RCSessionFileStatusUploadWaitingOnControlResponse,
        RCSessionFileStatusFinishedUpload,
        RCSessionFileStatusUploadFailed,
        RCSessionFileStatusDownloadFailed,
        RCSessionFileStatusDownloadWaitingOnControlResponse
    }
}
