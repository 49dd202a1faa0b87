/*
 * Tracks which version of the Evdeza package is installed on one ADB device, compares it with the
 * latest published version, and drives download, install, uninstall and on-device file maintenance
 * for it. Device view model events start UpdateApplicationStatus, whose completion sets
 * ApplicationVersion; that setter calls UpdateDownloaderState, which maps a shared
 * ApplicationDownloader's state onto UpdateState or, if no version info is known yet, starts
 * GetLatestVersionInfo. Each change to ApplicationVersion or UpdateState re-evaluates every
 * command's CanExecute. Slow work runs through BackgroundWorkerkHelper, with results applied in
 * its completion callbacks. Most device-changing commands set the device busy and end by rebooting
 * the device.
 */
using Evdeza.Processes.External;
using Evdeza.Processes.External.ADB;
using Evdeza.WPF.Common;
using Evdeza.WPF.Common.Commands;
using Evdeza.WPF.Common.Helpers;
using Evbevan.Devices;
using Evbevan.DTO;
using Evbevan.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;

namespace Evbevan.Applications
{
    public class ApplicationManager : NotifyPropertyChangedImpl
    {
        private readonly AdbDeviceVM m_AdbDeviceViewModel;
        private readonly AdbProcessLauncher m_AdbProcess;
        private ApplicationVersion m_ApplicationVersion;
        private ApplicationUpdateState m_UpdateState;
        private int m_DownloaderProgress;
        private ApplicationVersionInfo m_LatestVersionInfo;
        /// <summary>
        /// Static, so it is shared by every manager: managers whose device type, preset type and
        /// version match reuse one downloader, along with its state and progress.
        /// </summary>
        private static readonly Dictionary<string, ApplicationDownloader> s_AppDownloaders = new Dictionary<string, ApplicationDownloader>();
        /// <summary>
        /// Filled by UpdateApplicationStatus with those names from
        /// EvdezaAdbDevice.EvdezaApplicationNames that the device reports as installed;
        /// CanUninstallAllEvdezaApplications reads its count.
        /// </summary>
        private readonly List<string> m_InstalledApplications;

        #region Properties

        public ApplicationVersion ApplicationVersion
        {
            get { return m_ApplicationVersion; }
            set
            {
                m_ApplicationVersion = value;
                OnPropertyChanged("ApplicationVersion");
                OnPropertyChanged("StringApplicationVersion");
                OnPropertyChanged("IsBetaVersion");
                // The version gates several commands, so their CanExecute must be re-read here.
                NotifyCommands();
                // Runs after the notifications, so the update state is recomputed against the new
                // version. Unlike UpdateState there is no equality guard, so every status refresh
                // re-runs this mapping even when the version is unchanged.
                UpdateDownloaderState();
            }
        }

        public string StringApplicationVersion
        {
            // Zero means not installed or not parsable; null lets a binding show nothing instead
            // of a zero version.
            get { return ApplicationVersion > ApplicationVersion.Zero ? ApplicationVersion.ToString() : null; }
        }

        public ApplicationUpdateState UpdateState
        {
            get { return m_UpdateState; }
            set
            {
                // Skips redundant notifications and CanExecute re-evaluation when the state does
                // not change.
                if (m_UpdateState == value)
                    return;
                m_UpdateState = value;
                OnPropertyChanged("UpdateState");
                OnPropertyChanged("IsUpdateInit");
                OnPropertyChanged("IsUpdateNeedsDownload");
                OnPropertyChanged("IsUpdateDownloadingFile");
                OnPropertyChanged("IsUpdateFileDownloaded");
                OnPropertyChanged("IsUpdateInstallingFile");
                OnPropertyChanged("IsUpdateUpToDate");
                OnPropertyChanged("IsUpdateError");
                // IsBetaVersion also depends on LatestVersionInfo, whose setter raises no
                // notification, so it is re-raised here.
                OnPropertyChanged("IsBetaVersion");
                NotifyCommands();
            }
        }

        public bool IsUpdateInit
        {
            get { return UpdateState == ApplicationUpdateState.Init; }
        }

        public bool IsUpdateNeedsDownload
        {
            get { return UpdateState == ApplicationUpdateState.NeedsDownload; }
        }

        public bool IsUpdateDownloadingFile
        {
            get { return UpdateState == ApplicationUpdateState.DownloadingFile; }
        }

        public bool IsUpdateFileDownloaded
        {
            get { return UpdateState == ApplicationUpdateState.FileDownloaded; }
        }

        public bool IsUpdateInstallingFile
        {
            get { return UpdateState == ApplicationUpdateState.InstallingFile; }
        }

        public bool IsUpdateUpToDate
        {
            get { return UpdateState == ApplicationUpdateState.UpToDate; }
        }

        public bool IsUpdateError
        {
            get { return UpdateState == ApplicationUpdateState.Error; }
        }

        public bool IsBetaVersion
        {
            // True only when the installed version is newer than the published one, e.g. installed
            // 2.1 with latest 2.0; false while no latest info is known.
            get { return LatestVersionInfo != null && ApplicationVersion > LatestVersionInfo.Version; }
        }

        public int DownloaderProgress
        {
            get { return m_DownloaderProgress; }
            set
            {
                m_DownloaderProgress = value;
                OnPropertyChanged("DownloaderProgress");
            }
        }

        public Command DownloadNewVersionFileCommand { get; }
        public Command InstallNewVersionCommand { get; }
        public Command RefreshUpdateCommand { get; }
        public Command UninstallEvdezaApplicationCommand { get; }
        public Command UninstallAllEvdezaApplicationsCommand { get; }
        public Command ResetAppSessionCommand { get; }
        public Command UnlockApplicationCommand { get; }
        public Command LaunchEvdezaAppConfigCommand { get; }
        /// <summary>
        /// Raises no PropertyChanged; UI refresh follows from the UpdateState changes that callers
        /// make after setting it.
        /// </summary>
        private ApplicationVersionInfo LatestVersionInfo
        {
            get { return m_LatestVersionInfo; }
            set
            {
                // AppDownloader still resolves to the old version's downloader at this point, so
                // an error left on it is reset before the reference to it is dropped.
                if (AppDownloader != null && AppDownloader.State == ApplicationDownloaderState.Error)
                    AppDownloader.ResetState(true);
                // AppDownloader's key depends on LatestVersionInfo, so handlers must be detached
                // before the value changes and attached after, or they would stay on the old
                // downloader.
                SetAppDownloaderEventsAttached(false);
                m_LatestVersionInfo = value;
                SetAppDownloaderEventsAttached(true);
            }
        }

        private ApplicationDownloader AppDownloader
        {
            get
            {
                if (LatestVersionInfo == null)
                    return null;
                // Created lazily per key; e.g. device type A, preset P and version 1.2.3 give
                // "A_P_1.2.3", shared with any other manager producing the same key.
                string downloaderKey = $"{m_AdbDeviceViewModel.Device.Type}_{LatestVersionInfo.PresetType}_{LatestVersionInfo.Version}";
                if (!s_AppDownloaders.ContainsKey(downloaderKey))
                    s_AppDownloaders.Add(downloaderKey, new ApplicationDownloader(m_AdbDeviceViewModel.Device.Type, LatestVersionInfo));
                return s_AppDownloaders[downloaderKey];
            }
        }

        #endregion // Properties

        #region Construction

        /// <summary>
        /// Commands are created before LatestVersionInfo and the installed list are set; the two
        /// event subscriptions at the end are how status refreshes get started.
        /// </summary>
        public ApplicationManager(AdbDeviceVM pAdbDeviceVM)
        {
            m_AdbDeviceViewModel = pAdbDeviceVM;
            m_AdbProcess = new AdbProcessLauncher();
            m_ApplicationVersion = ApplicationVersion.Zero;
            m_UpdateState = ApplicationUpdateState.Init;
            m_DownloaderProgress = 0;
            DownloadNewVersionFileCommand = new Command(DownloadNewVersionFile, CanDownloadNewVersionFile);
            InstallNewVersionCommand = new Command(InstallNewVersion, CanInstallNewVersion);
            RefreshUpdateCommand = new Command(RefreshUpdate);
            UninstallEvdezaApplicationCommand = new Command(UninstallEvdezaApplication, IsApplicationInstalled);
            UninstallAllEvdezaApplicationsCommand = new Command(UninstallAllEvdezaApplications, CanUninstallAllEvdezaApplications);
            ResetAppSessionCommand = new Command(ResetAppSession, IsApplicationInstalled);
            UnlockApplicationCommand = new Command(UnlockApplication, IsApplicationInstalled);
            LaunchEvdezaAppConfigCommand = new Command(LaunchEvdezaAppConfig, IsApplicationInstalled);
            // Goes through the setter; with null, AppDownloader returns null, so both attach calls
            // return without touching the device.
            LatestVersionInfo = null;
            m_InstalledApplications = new List<string>();
            m_AdbDeviceViewModel.OnDataNeedsUpdate += OnDeviceVmDataUpdated;
            m_AdbDeviceViewModel.OnKilled += OnDeviceVmKilled;
        }

        private void OnDeviceVmDataUpdated(AdbDeviceVM pAdbDeviceVM)
        {
            UpdateApplicationStatus();
        }

        /// <summary>
        /// Kills outstanding ADB processes and drops all subscriptions, including those on the
        /// static downloader, which would otherwise keep calling into this manager after the device
        /// is gone.
        /// </summary>
        private void OnDeviceVmKilled(AdbDeviceVM pAdbDeviceVM)
        {
            m_AdbProcess.KillRemainingProcesses();
            pAdbDeviceVM.OnDataNeedsUpdate -= OnDeviceVmDataUpdated;
            pAdbDeviceVM.OnKilled -= OnDeviceVmKilled;
            SetAppDownloaderEventsAttached(false);
        }

        private void SetAppDownloaderEventsAttached(bool pAttached)
        {
            if (AppDownloader == null)
                return;
            if (pAttached)
            {
                AppDownloader.OnStateChanged += DownloaderOnStateChanged;
                AppDownloader.OnProgressChanged += DownloaderOnProgressChanged;
            }
            else
            {
                AppDownloader.OnStateChanged -= DownloaderOnStateChanged;
                AppDownloader.OnProgressChanged -= DownloaderOnProgressChanged;
            }
        }

        private void DownloaderOnStateChanged(ApplicationDownloader pDownloader, ApplicationDownloaderState pState)
        {
            UpdateDownloaderState();
        }

        private void DownloaderOnProgressChanged(ApplicationDownloader pDownloader, int pProgress)
        {
            DownloaderProgress = pProgress;
        }

        #endregion // Construction

        #region Methods

        /// <summary>
        /// The shared clipboard copy command is re-evaluated here along with this manager's own
        /// commands.
        /// </summary>
        private void NotifyCommands()
        {
            ClipboardHelper.CopyCommand.NotifyCanExecuteChanged();
            DownloadNewVersionFileCommand.NotifyCanExecuteChanged();
            InstallNewVersionCommand.NotifyCanExecuteChanged();
            RefreshUpdateCommand.NotifyCanExecuteChanged();
            UninstallEvdezaApplicationCommand.NotifyCanExecuteChanged();
            UninstallAllEvdezaApplicationsCommand.NotifyCanExecuteChanged();
            ResetAppSessionCommand.NotifyCanExecuteChanged();
            UnlockApplicationCommand.NotifyCanExecuteChanged();
            LaunchEvdezaAppConfigCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// A parsed version above Zero is the sole test for installation; it gates uninstall,
        /// session reset, unlock and configuration.
        /// </summary>
        private bool IsApplicationInstalled()
        {
            return ApplicationVersion > ApplicationVersion.Zero;
        }

        /// <summary>
        /// Reads the package version and rebuilds the installed list in the background; the
        /// completion sets ApplicationVersion, which re-evaluates commands and the update state.
        /// </summary>
        private void UpdateApplicationStatus()
        {
            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                string evdezaPackageName = m_AdbDeviceViewModel.Device.EvdezaPackageName;
                string versionOutput = m_AdbProcess.GetApplicationVersion(m_AdbDeviceViewModel.Device, evdezaPackageName);
                args.Result = versionOutput;
                // Cleared before adding so the list holds only packages found in this scan.
                m_InstalledApplications.Clear();
                m_InstalledApplications.AddRange(EvdezaAdbDevice.EvdezaApplicationNames.Where(x => m_AdbProcess.HasInstalledPackage(m_AdbDeviceViewModel.Device, x)));
            }, (sender, args) =>
            {
                ApplicationVersion appVersion;
                // An ADB error or unparsable output both yield Zero, i.e. treated as not
                // installed.
                ApplicationVersion = args.Error == null && ApplicationVersion.TryParse(args.Result as string, out appVersion) ? appVersion : ApplicationVersion.Zero;
            });
        }

        private void UpdateDownloaderState()
        {
            // Nothing is mapped or fetched while the device is not operational; a later
            // ApplicationVersion change or downloader event will call this again.
            if (!m_AdbDeviceViewModel.IsOperational)
                return;
            // When no downloader exists, version info is fetched only if none is known and the
            // state is still Init; after an Error state nothing is fetched until RefreshUpdate
            // resets the state to Init.
            if (AppDownloader != null)
            {
                // Refreshes the downloader before its State is read, so the switch reflects its
                // current condition.
                AppDownloader.RefreshState(false);
                switch (AppDownloader.State)
                {
                    case ApplicationDownloaderState.Init:
                        // E.g. latest 1.3 over installed 1.2: FileDownloaded if the file is
                        // already present, otherwise NeedsDownload; with 1.3 or newer installed
                        // the state is UpToDate.
                        if (LatestVersionInfo.Version > ApplicationVersion)
                            UpdateState = AppDownloader.LatestApplicationFile.Exists ? ApplicationUpdateState.FileDownloaded : ApplicationUpdateState.NeedsDownload;
                        else
                            UpdateState = ApplicationUpdateState.UpToDate;
                        break;
                    case ApplicationDownloaderState.DownloadingApplication:
                        UpdateState = ApplicationUpdateState.DownloadingFile;
                        DownloaderProgress = AppDownloader.Progress;
                        break;
                    // The file is ready, but installing it only makes sense when it is newer than
                    // what is installed.
                    case ApplicationDownloaderState.ApplicationFileDownloaded:
                        UpdateState = LatestVersionInfo.Version > ApplicationVersion ? ApplicationUpdateState.FileDownloaded : ApplicationUpdateState.UpToDate;
                        break;
                    // Any other downloader state, including its error state, shows as an update
                    // error.
                    default:
                        UpdateState = ApplicationUpdateState.Error;
                        break;
                }
            }
            else if (LatestVersionInfo == null && UpdateState == ApplicationUpdateState.Init)
                GetLatestVersionInfo();
        }

        /// <summary>
        /// Clears known info and returns to Init first, then asks the server for the latest version
        /// for this device's serial.
        /// </summary>
        private void GetLatestVersionInfo()
        {
            LatestVersionInfo = null;
            UpdateState = ApplicationUpdateState.Init;
            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                using (WebClient client = WebHelper.GetNewWebClient())
                {
                    string responseString = client.DownloadString(new Uri(string.Format(URL.LAST_VERSION_INFO_FORMAT, m_AdbDeviceViewModel.Device.Serial)));
                    ApplicationVersionInfoDTO latestVersionInfoDto;
                    if (SerializationHelper.TryDeserializeJson(responseString, out latestVersionInfoDto))
                    {
                        ApplicationVersionInfo latestVersionInfo = latestVersionInfoDto.ToApplicationVersionInfo();
                        // Parsed data that fails validation is thrown like a malformed response,
                        // so both end in the Error state.
                        if (!latestVersionInfo.IsValid())
                            throw new Exception("Invalid data in response: " + responseString);
                        args.Result = latestVersionInfo;
                    }
                    else
                    {
                        throw new Exception("Invalid JSON response: " + responseString);
                    }
                }
            }, (sender, args) =>
            {
                // On error LatestVersionInfo stays null and the state is Error, so
                // UpdateDownloaderState will not retry on its own.
                if (args.Error != null)
                    UpdateState = ApplicationUpdateState.Error;
                else
                {
                    // Setting the info attaches to the matching downloader; the mapping that
                    // follows then sets UpdateState from it.
                    LatestVersionInfo = args.Result as ApplicationVersionInfo;
                    UpdateDownloaderState();
                }
            });
        }

        private bool CanDownloadNewVersionFile()
        {
            return UpdateState == ApplicationUpdateState.NeedsDownload;
        }

        /// <summary>
        /// Switches state at once so the command disables immediately; further progress and state
        /// arrive through the downloader event handlers.
        /// </summary>
        private void DownloadNewVersionFile()
        {
            DownloaderProgress = 0;
            UpdateState = ApplicationUpdateState.DownloadingFile;
            AppDownloader.DownloadLatestApplicationFileAsync();
        }

        private bool CanInstallNewVersion()
        {
            return UpdateState == ApplicationUpdateState.FileDownloaded;
        }

        private void InstallNewVersion()
        {
            // Marks the device busy for the whole install; the state change disables the download
            // and install commands.
            UpdateState = ApplicationUpdateState.InstallingFile;
            m_AdbDeviceViewModel.IsBusy = true;
            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                ProcessResponse response = m_AdbProcess.InstallApplication(m_AdbDeviceViewModel.Device, AppDownloader.LatestApplicationFile.FilePath, true);
                // For this specific install error the local package file is deleted, so the next
                // refresh finds no file and offers NeedsDownload again.
                if (response.IsError && response.ErrorContains("install_parse_failed_unexpected_exception", true))
                    File.Delete(AppDownloader.LatestApplicationFile.FilePath);
                // Thrown after the possible delete, so the error still reaches the completion
                // callback.
                response.ThrowIfError();
                // Telemetry is reported only after a successful install, with the version being
                // installed.
                m_AdbDeviceViewModel.MainWindowViewModel.TelemetryManager.NotifyDeviceUpdate(m_AdbDeviceViewModel.Device.Serial, LatestVersionInfo.Version);
            }, (sender, args) =>
            {
                // A device killed meanwhile gets no dialogs or state changes.
                if (m_AdbDeviceViewModel.Killed)
                    return;
                if (args.Error != null)
                {
                    m_AdbDeviceViewModel.ShowError(Texts.MSG_UPDATE_ERROR, args.Error.Message);
                    // On failure the update state is rebuilt from scratch and busy is cleared.
                    RefreshUpdate();
                    m_AdbDeviceViewModel.IsBusy = false;
                }
                else
                {
                    // On success the state is set directly and the device rebooted; busy is not
                    // cleared on this path.
                    UpdateState = ApplicationUpdateState.UpToDate;
                    m_AdbDeviceViewModel.ShowInformation(Texts.MSG_UPDATE_SUCCESS, null);
                    m_AdbDeviceViewModel.RebootDevice(false);
                }
            });
        }

        /// <summary>
        /// Clearing the info and returning to Init lets the status query's completion, via
        /// ApplicationVersion and UpdateDownloaderState, fetch version info again.
        /// </summary>
        private void RefreshUpdate()
        {
            LatestVersionInfo = null;
            UpdateState = ApplicationUpdateState.Init;
            UpdateApplicationStatus();
        }

        /// <summary>
        /// A null or empty confirmation text skips the prompt. Uninstalls run in order and stop at
        /// the first failure, leaving packages already removed uninstalled.
        /// </summary>
        private void UninstallApplications(IEnumerable<string> pApplicationNames, string pSuccessMessage, string pErrorMessage, string pConfirmMessage)
        {
            if (!string.IsNullOrEmpty(pConfirmMessage) && m_AdbDeviceViewModel.ShowYesNo(pConfirmMessage) != MessageBoxResult.Yes)
                return;
            m_AdbDeviceViewModel.IsBusy = true;
            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                foreach (string applicationName in pApplicationNames)
                    m_AdbProcess.UninstallApplication(m_AdbDeviceViewModel.Device, applicationName).ThrowIfError();
            }, (sender, args) =>
            {
                if (m_AdbDeviceViewModel.Killed)
                    return;
                if (args.Error != null)
                    m_AdbDeviceViewModel.ShowError(pErrorMessage, args.Error.Message);
                else
                    m_AdbDeviceViewModel.ShowInformation(pSuccessMessage, null);
                m_AdbDeviceViewModel.IsBusy = false;
                // Runs after both success and failure so the device data is refreshed either way.
                m_AdbDeviceViewModel.NotifyDataUpdate();
            });
        }

        private void UninstallEvdezaApplication()
        {
            UninstallApplications(new[] { m_AdbDeviceViewModel.Device.EvdezaPackageName }, Texts.MSG_UNINSTALL_EVDEZA_APP_SUCCESS,
                Texts.MSG_UNINSTALL_EVDEZA_APP_ERROR, Texts.MSG_UNINSTALL_EVDEZA_APP_CONFIRM);
        }

        private bool CanUninstallAllEvdezaApplications()
        {
            return m_InstalledApplications.Count > 0;
        }

        private void UninstallAllEvdezaApplications()
        {
            // Passes the live list, which the background loop enumerates while uninstalling.
            UninstallApplications(m_InstalledApplications, Texts.MSG_UNINSTALL_ALL_EVDEZA_APPS_SUCCESS,
                Texts.MSG_UNINSTALL_ALL_EVDEZA_APPS_ERROR, Texts.MSG_UNINSTALL_ALL_EVDEZA_APPS_CONFIRM);
        }

        private void ResetAppSession()
        {
            if (m_AdbDeviceViewModel.ShowYesNo(Texts.MSG_RESET_APP_SESSION_CONFIRM) != MessageBoxResult.Yes)
                return;
            m_AdbDeviceViewModel.IsBusy = true;
            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                // Archive folder on the headset, named from the current local time to the second
                // so each reset gets its own folder.
                string applicationDataPath = Path.Combine(Directories.AppDirectories.HeadsetDataRoot, "Archives",
                    string.Format("Archives_{0:yyyyMMddHHmmss}", DateTime.Now));
                // Each pair is a headset path and its name inside the archive; both log folders
                // hold Logs.txt and Logs_Sent.txt, so they are renamed App* and Headset* to avoid
                // clashing.
                var files = new[]
                {
                    new Tuple<string, string>(Path.Combine(Directories.AppDirectories.GetHeadsetEvdezaAppDirectory(m_AdbDeviceViewModel.Device), "files", "LocalEvdeza.db"), "Localevdeza.db"),
                    new Tuple<string, string>(Path.Combine(Directories.AppDirectories.GetHeadsetEvdezaAppDirectory(m_AdbDeviceViewModel.Device), "files", "LogSav.txt"), "LogSav.txt"),
                    new Tuple<string, string>(Path.Combine(Directories.AppDirectories.GetHeadsetEvdezaAppDirectory(m_AdbDeviceViewModel.Device), "files", "LogSav_Archive.txt"), "LogSav_Archive.txt"),
                    new Tuple<string, string>(Path.Combine(Directories.AppDirectories.GetHeadsetEvdezaAppDirectory(m_AdbDeviceViewModel.Device), "files", "Logs", "Logs.txt"), "AppLogs.txt"),
                    new Tuple<string, string>(Path.Combine(Directories.AppDirectories.GetHeadsetEvdezaAppDirectory(m_AdbDeviceViewModel.Device), "files", "Logs", "Logs_Sent.txt"), "AppLogs_Sent.txt"),
                    new Tuple<string, string>(Path.Combine(Directories.AppDirectories.HeadsetDataRoot, "Logs", "Logs.txt"), "HeadsetLogs.txt"),
                    new Tuple<string, string>(Path.Combine(Directories.AppDirectories.HeadsetDataRoot, "Logs", "Logs_Sent.txt"), "HeadsetLogs_Sent.txt")
                };
                // The app is stopped before its files are moved.
                m_AdbProcess.StopApplication(m_AdbDeviceViewModel.Device, m_AdbDeviceViewModel.Device.EvdezaPackageName).ThrowIfError();
                m_AdbProcess.CreateDirectoryHierarchy(m_AdbDeviceViewModel.Device, applicationDataPath);
                foreach (var file in files)
                {
                    var localFileInfo = new FileInfo(Path.Combine(Directories.AppDirectories.GetTempFilesDirectoryForDevice(m_AdbDeviceViewModel.Device), file.Item2));
                    string remoteFilePath = Path.Combine(applicationDataPath, file.Item2);
                    try
                    {
                        // The copy result is not checked; whether the local file exists afterwards
                        // decides if the file was present and should be archived.
                        m_AdbProcess.CopyFromDevice(m_AdbDeviceViewModel.Device, file.Item1, localFileInfo.FullName);
                        localFileInfo.Refresh();
                        if (localFileInfo.Exists)
                        {
                            // Copied into the archive before the original is deleted; any failure
                            // throws and skips the remaining files.
                            m_AdbProcess.CopyToDevice(m_AdbDeviceViewModel.Device, localFileInfo.FullName, remoteFilePath).ThrowIfError();
                            m_AdbProcess.DeleteFile(m_AdbDeviceViewModel.Device, file.Item1).ThrowIfError();
                        }
                    }
                    finally
                    {
                        // The temporary local copy is removed whether or not the transfer
                        // succeeded.
                        localFileInfo.Refresh();
                        if (localFileInfo.Exists)
                            localFileInfo.Delete();
                    }
                }
            }, (sender, args) =>
            {
                if (m_AdbDeviceViewModel.Killed)
                    return;
                if (args.Error != null)
                    m_AdbDeviceViewModel.ShowError(Texts.MSG_RESET_APP_SESSION_ERROR, args.Error.Message);
                // The device is rebooted even after an error, once the error has been shown.
                m_AdbDeviceViewModel.RebootDevice(false);
            });
        }

        /// <summary>
        /// Stops the app and deletes its Scenarios.json on the headset, then reboots, also after an
        /// error.
        /// </summary>
        private void UnlockApplication()
        {
            if (m_AdbDeviceViewModel.ShowYesNo(Texts.MSG_UNLOCK_APPLICATION_CONFIRM) != MessageBoxResult.Yes)
                return;
            m_AdbDeviceViewModel.IsBusy = true;
            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                m_AdbProcess.StopApplication(m_AdbDeviceViewModel.Device, m_AdbDeviceViewModel.Device.EvdezaPackageName).ThrowIfError();
                string scenariosFilePath = Path.Combine(Directories.AppDirectories.GetHeadsetEvdezaAppDirectory(m_AdbDeviceViewModel.Device), "files", "Scenarios.json");
                m_AdbProcess.DeleteFile(m_AdbDeviceViewModel.Device, scenariosFilePath).ThrowIfError();
            }, (sender, args) =>
            {
                if (m_AdbDeviceViewModel.Killed)
                    return;
                if (args.Error != null)
                    m_AdbDeviceViewModel.ShowError(Texts.MSG_UNLOCK_APPLICATION_ERROR, args.Error.Message);
                m_AdbDeviceViewModel.RebootDevice(false);
            });
        }

        const string EVDEZA_APP_CONFIGURATION_FILE_NAME = "EvdezaConfiguration.config";
        /// <summary>
        /// Runs in LaunchEvdezaAppConfig's completion with the current configuration, which is null
        /// if no file was found. Cancelling the dialog removes the temporary file and clears busy
        /// with nothing written to the device.
        /// </summary>
        private void UpdateEvdezaAppconfig(string pHeadsetFilePath, FileInfo pLocalFileInfo, EvdezaAppConfigurationDTO pCurrentConfiguration)
        {
            var settingsWindow = new Configuration.EvdezaAppConfigurationWindow(m_AdbDeviceViewModel, pCurrentConfiguration);
            App.AttachWindow(settingsWindow);
            if (settingsWindow.ShowDialog() != true)
            {
                pLocalFileInfo.Refresh();
                if (pLocalFileInfo.Exists)
                    pLocalFileInfo.Delete();
                m_AdbDeviceViewModel.IsBusy = false;
                return;
            }

            //write json to temporary file
            var configurationDTO = new EvdezaAppConfigurationDTO { isDebugMode = settingsWindow.IsDebugMode, isCongressMode = settingsWindow.IsCongressMode };
            // Encoded as base64 of the JSON text in App.DefaultEncoding, the reverse of how
            // LaunchEvdezaAppConfig reads it.
            var jsonConfig = SerializationHelper.SerializeJson(configurationDTO);
            var b64Config = Convert.ToBase64String(App.DefaultEncoding.GetBytes(jsonConfig));
            File.WriteAllText(pLocalFileInfo.FullName, b64Config);

            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                try
                {
                    // The temporary file is removed in finally whether or not the copy to the
                    // headset succeeds.
                    m_AdbProcess.CopyToDevice(m_AdbDeviceViewModel.Device, pLocalFileInfo.FullName, pHeadsetFilePath).ThrowIfError();
                }
                finally
                {
                    pLocalFileInfo.Refresh();
                    if (pLocalFileInfo.Exists)
                        pLocalFileInfo.Delete();
                }
            }, (sender, args) =>
            {
                if (m_AdbDeviceViewModel.Killed)
                    return;
                // On error busy is cleared and the device is not rebooted; on success the reboot
                // follows.
                if (args.Error != null)
                {
                    m_AdbDeviceViewModel.ShowError(Texts.MSG_EVDEZA_APP_CONFIGURATION_ERROR, args.Error.Message);
                    m_AdbDeviceViewModel.IsBusy = false;
                    return;
                }
                m_AdbDeviceViewModel.ShowInformation(Texts.MSG_EVDEZA_APP_CONFIGURATION_SUCCESS, null);
                m_AdbDeviceViewModel.RebootDevice(false);
            });
        }

        /// <summary>
        /// Sets the device busy, pulls the configuration file into the device's temp directory in
        /// the background, decodes it and then opens the editor through UpdateEvdezaAppconfig.
        /// </summary>
        private void LaunchEvdezaAppConfig()
        {
            m_AdbDeviceViewModel.IsBusy = true;
            string headsetFilePath = Path.Combine(Directories.AppDirectories.GetHeadsetEvdezaAppDirectory(m_AdbDeviceViewModel.Device), "files", EVDEZA_APP_CONFIGURATION_FILE_NAME);
            var localFileInfo = new FileInfo(Path.Combine(Directories.AppDirectories.GetTempFilesDirectoryForDevice(m_AdbDeviceViewModel.Device), EVDEZA_APP_CONFIGURATION_FILE_NAME));
            BackgroundWorkerkHelper.StartNew((sender, args) =>
            {
                // The copy result is not checked. Exists is first read after the copy, so it shows
                // whether a file came back.
                m_AdbProcess.CopyFromDevice(m_AdbDeviceViewModel.Device, headsetFilePath, localFileInfo.FullName);
                if (localFileInfo.Exists)
                {
                    string b64Config = File.ReadAllText(localFileInfo.FullName);
                    string jsonConfig = App.DefaultEncoding.GetString(Convert.FromBase64String(b64Config));
                    // If no file came back, Result stays null and the editor opens with no current
                    // configuration.
                    args.Result = SerializationHelper.DeserializeJson<EvdezaAppConfigurationDTO>(jsonConfig);
                }
            }, (sender, args) =>
            {
                if (args.Error != null)
                {
                    m_AdbDeviceViewModel.ShowError(Texts.MSG_EVDEZA_APP_CONFIGURATION_ERROR, args.Error.Message);
                    m_AdbDeviceViewModel.IsBusy = false;
                    return;
                }
                UpdateEvdezaAppconfig(headsetFilePath, localFileInfo, args.Result as EvdezaAppConfigurationDTO);
            });
        }

        #endregion // Methods
    }
}
