/*
 * Names the update states, from Init through download and install to UpToDate.
 */
namespace Evbevan.Applications
{
    public enum ApplicationUpdateState
    {
        Init,
        NeedsDownload,
        DownloadingFile,
        FileDownloaded,
        InstallingFile,
        UpToDate,
        Error
    }
}
