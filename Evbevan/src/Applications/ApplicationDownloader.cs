/*
 * Downloads the latest application file for one device type into a per-device temporary folder and
 * reports State and Progress to subscribers through events. The download is written to the final
 * path plus a temporary suffix and is moved onto the final path only after it completes without
 * error, so LatestApplicationFile.Exists indicates a finished download. State starts at Init,
 * becomes DownloadingApplication once the asynchronous download starts, and ends at
 * ApplicationFileDownloaded or Error. RefreshState re-derives Init or ApplicationFileDownloaded
 * from the disk. ResetState cancels a running client, and the completion handler then only
 * disposes it and removes the partial file.
 */
using Evbevan.Directories;
using Evbevan.Devices;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Evbevan.Applications
{
    public class ApplicationDownloader
    {
        private const string FILE_TEMP_SUFFIX = ".simdownload";

        public event Action<ApplicationDownloader, ApplicationDownloaderState> OnStateChanged;
        private void RaiseOnStateChanged() { OnStateChanged?.Invoke(this, this.State); }

        private ApplicationDownloaderState m_State = ApplicationDownloaderState.Init;
        public ApplicationDownloaderState State
        {
            get { return m_State; }
            set
            {
                // Equal values are ignored, so subscribers see only real transitions.
                if (m_State == value)
                    return;

                m_State = value;
                RaiseOnStateChanged();
            }
        }

        public event Action<ApplicationDownloader, int> OnProgressChanged;
        private void RaiseOnProgressChanged() { OnProgressChanged?.Invoke(this, this.Progress); }

        private int m_Progress = 0;
        public int Progress
        {
            get { return m_Progress; }
            set
            {
                if (m_Progress == value)
                    return;

                // Out-of-range values are clamped, for example 130 is stored as 100 and -5 as 0.
                if (value < 0)
                    m_Progress = 0;
                else if (value > 100)
                    m_Progress = 100;
                else
                    m_Progress = value;

                RaiseOnProgressChanged();
            }
        }

        private readonly EvdezaAdbDeviceType m_DeviceType;

        private readonly ApplicationVersionInfo m_LatestVersionInfo;
        public ApplicationFile LatestApplicationFile { get; }

        private WebClient m_CurrentClient = null;
        /// <summary>
        /// False both before any download and after the completion handler has cleared the client.
        /// </summary>
        public bool IsBusy { get { return (m_CurrentClient != null) && (m_CurrentClient.IsBusy); } }

        public ApplicationDownloader(EvdezaAdbDeviceType pDeviceType, ApplicationVersionInfo pLatestVersionInfo)
        {
            State = ApplicationDownloaderState.Init;

            m_DeviceType = pDeviceType;

            m_LatestVersionInfo = pLatestVersionInfo;
            // The path is fixed at construction, for example TempDownloadsRoot/<device
            // type>/<PresetType>_<Version>_<FileName>.
            LatestApplicationFile = new ApplicationFile(m_LatestVersionInfo.Version, GetApplicationFilePath(m_LatestVersionInfo));

            Progress = 0;
            m_CurrentClient = null;

            // Moves straight to ApplicationFileDownloaded when an earlier run already left the
            // file on disk.
            RefreshState(true);
        }

        public void ResetState(bool pNotifyStateChanged = true)
        {
            if (IsBusy)
                m_CurrentClient.CancelAsync();
            // The cancelled branch of the completion handler never touches m_CurrentClient, so
            // clearing it here is what makes IsBusy false after a cancel.
            m_CurrentClient = null;

            // Passing false writes the field directly, so OnStateChanged does not fire.
            if (pNotifyStateChanged)
                State = ApplicationDownloaderState.Init;
            else
                m_State = ApplicationDownloaderState.Init;
        }

        public void RefreshState(bool pNotifyStateChanged = true)
        {
            var newState = this.State;

            // DownloadingApplication and Error are left untouched, so a running download is not
            // overridden just because its final file doesn't exist yet.
            if ((this.State == ApplicationDownloaderState.Init) || (this.State == ApplicationDownloaderState.ApplicationFileDownloaded))
            {
                if (this.LatestApplicationFile.Exists)
                    newState = ApplicationDownloaderState.ApplicationFileDownloaded;
                else
                    newState = ApplicationDownloaderState.Init;
            }

            if (pNotifyStateChanged)
                this.State = newState;
            else
                m_State = newState;
        }

        private string GetDownloadDirectoryPath()
        {
            return Path.Combine(AppDirectories.TempDownloadsRoot, m_DeviceType.ToString());
        }
        private string GetApplicationFilePath(ApplicationVersionInfo pVersionInfo)
        {
            return Path.Combine(GetDownloadDirectoryPath(), string.Format("{0}_{1}_{2}", pVersionInfo.PresetType, pVersionInfo.Version, pVersionInfo.FileName));
        }

        private void CreateDestinationDirectory()
        {
            AppDirectories.CreateIfNecessary(GetDownloadDirectoryPath());
        }

        private void DeleteFile(string pFile)
        {
            try
            {
                if (File.Exists(pFile))
                    File.Delete(pFile);
            }
            catch { }
        }

        public void DownloadLatestApplicationFileAsync()
        {
            // A second call during a running download is ignored.
            if (this.IsBusy)
                return;

            // An existing final file skips the network entirely and reports 100 and
            // ApplicationFileDownloaded.
            if (File.Exists(this.LatestApplicationFile.FilePath))
            {
                this.Progress = 100;
                this.State = ApplicationDownloaderState.ApplicationFileDownloaded;
                return;
            }

            try
            {
                this.Progress = 0;

                this.CreateDestinationDirectory();

                string targetFilePath = this.LatestApplicationFile.FilePath + FILE_TEMP_SUFFIX;
                // Removes a partial file left by an earlier attempt.
                DeleteFile(targetFilePath);

                m_CurrentClient = Evdeza.WPF.Common.Helpers.WebHelper.GetNewWebClient();
                m_CurrentClient.DownloadProgressChanged += (sender, args) =>
                {
                    this.Progress = args.ProgressPercentage;
                };
                m_CurrentClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs args)
                {
                    if (args.Cancelled)
                    {
                        // ResetState already cleared the client and the state: only the client and
                        // the partial file are left to release.
                        ((WebClient)sender).Dispose();
                        DeleteFile(targetFilePath);
                        return;
                    }

                    var currentClient = (WebClient)sender;
                    // Clearing the client before raising events lets a State subscriber start a
                    // new download from within its handler.
                    m_CurrentClient = null;

                    try
                    {
                        this.Progress = 100;
                        if (args.Error != null)
                            throw args.Error;

                        // The old final file is deleted first because File.Move does not overwrite
                        // an existing target.
                        DeleteFile(this.LatestApplicationFile.FilePath);
                        File.Move(targetFilePath, this.LatestApplicationFile.FilePath);

                        this.State = ApplicationDownloaderState.ApplicationFileDownloaded;
                    }
                    catch
                    {
                        this.State = ApplicationDownloaderState.Error;
                    }
                    finally
                    {
                        currentClient.Dispose();
                        // After a successful move the temporary path no longer exists, so this
                        // only removes leftovers after an error.
                        DeleteFile(targetFilePath);
                    }
                };
                m_CurrentClient.DownloadFileAsync(new Uri(m_LatestVersionInfo.FullDownloadUrl), targetFilePath);

                this.State = ApplicationDownloaderState.DownloadingApplication;
            }
            catch
            {
                // Any exception during setup, such as a directory or URI failure, drops the client
                // and reports Error.
                m_CurrentClient = null;
                this.State = ApplicationDownloaderState.Error;
            }
        }
    }
}
