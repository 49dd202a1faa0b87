/*
 * Names the states an application downloader can report, Init through Error.
 */
namespace Evbevan.Applications
{
    public enum ApplicationDownloaderState
    {
        Init,
        DownloadingApplication,
        ApplicationFileDownloaded,
        Error
    }
}
