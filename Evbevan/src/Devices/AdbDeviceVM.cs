/*
 * Wraps one connected headset reached over ADB as a view model, turning UI commands into ADB work
 * run through BackgroundWorkerkHelper, with the slow part in a work delegate and the UI follow-up
 * in a completion delegate. Construction and every device replacement go through
 * RefreshDeviceData, which reads battery and MAC data, runs Pico-only setup commands, and then
 * starts a periodic battery poll. The Killed flag is the shared end state: KillDevice sets it,
 * stops the poll and ADB processes, and raises OnKilled, and after that every dialog helper
 * returns a default answer without showing anything. Reboot, data deletion and kiosk setup all end
 * in KillDevice, so the owner is expected to drop this instance once OnKilled fires.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using Newtonsoft.Json;

using Evdeza.Processes.External;
using Evdeza.Processes.External.ADB;
using Evdeza.WPF.Common.Commands;
using Evdeza.WPF.Common.Helpers;
using Evdeza.WPF.Common.ViewModels;

using Evbevan.Applications;
using Evbevan.Directories;
using Evbevan.Logcat;
using Evbevan.Resources;

namespace Evbevan.Devices
{
    public class AdbDeviceVM: ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Battery poll period in milliseconds, so the status refreshes every 20 seconds once the
        /// timer is enabled.
        /// </summary>
        private const int REFRESH_DEVICE_BATTERY_INTERVAL = 20000;
        /// <summary>
        /// Tag passed to the logcat dump in SendTechnicalData so that only entries with this tag
        /// are captured.
        /// </summary>
        private const string LOGCAT_FILTER_UNITY = "Unity";

        /// <summary>
        /// One launcher per device view model; KillDevice uses it to end any ADB processes it still
        /// has running.
        /// </summary>
        private readonly AdbProcessLauncher m_AdbProcess;
        private bool m_Killed;
        private EvdezaAdbDevice m_Device;
        private AdbDeviceBatteryStatus m_BatteryStatus;
        private string m_MacAddress;
        private bool m_IsInstallingCustomApp;
        /// <summary>
        /// Starts disabled and is only enabled by a completed RefreshDeviceData, so polling never
        /// starts before the first read of device data.
        /// </summary>
        private readonly Timer m_RefreshBatteryTimer;
        /// <summary>
        /// Makes the screenshot location message appear only on the first screenshot taken with
        /// this instance.
        /// </summary>
        private bool m_HasSeenScreenshotInfo;

        public event Action<AdbDeviceVM> OnInitialization;
        private void RaiseOnInitialization()
        {
            OnInitialization?.Invoke(this);
        }
        public event Action<AdbDeviceVM> OnDataNeedsUpdate;
        private void RaiseOnDataNeedsUpdate()
        {
            OnDataNeedsUpdate?.Invoke(this);
        }
        public event Action<AdbDeviceVM> OnRequestConfigurationScreen;
        private void RaiseOnRequestConfigurationScreen()
        {
            OnRequestConfigurationScreen?.Invoke(this);
        }
        public event Action<AdbDeviceVM> OnKilled;
        private void RaiseOnKilled()
        {
            OnKilled?.Invoke(this);
        }

        public MainWindowVM MainWindowViewModel { get; }
        /// <summary>
        /// Reads false whenever the device is not operational or has been killed, whatever value
        /// was last set; the setter only stores the base flag.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return  base.IsEnabled &&
                        IsOperational &&
                        !Killed;
            }
            set
            {
                base.IsEnabled = value;
            }
        }
        public bool IsOperational => Device != null &&  Device.IsOperational;
        public bool Killed
        {
            get { return m_Killed; }
            // Also raises IsBusy and IsEnabled so that bindings depending on the kill state
            // re-evaluate.
            private set
            {
                m_Killed = value;
                OnPropertyChanged(nameof(Killed));
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        public EvdezaAdbDevice Device
        {
            get { return m_Device; }
            // Replacing the device raises every dependent property and reruns the full
            // initialization, battery, MAC and Pico setup commands included, on the new device.
            private set
            {
                m_Device = value;
                OnPropertyChanged(nameof(Device));
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(IsOperational));
                OnPropertyChanged(nameof(IsPico));
                OnPropertyChanged(nameof(IsOculusGo));
                RefreshDeviceData(true);
            }
        }
        /// <summary>
        /// Reads Device.Type directly, so it relies on Device being set, which the constructor
        /// enforces.
        /// </summary>
        public bool IsPico => Device.Type == EvdezaAdbDeviceType.Pico;
        public bool IsOculusGo => Device.Type == EvdezaAdbDeviceType.OculusGo;
        public AdbDeviceBatteryStatus BatteryStatus
        {
            get { return m_BatteryStatus; }
            set
            {
                m_BatteryStatus = value;
                OnPropertyChanged(nameof(BatteryStatus));
            }
        }
        public string MacAddress
        {
            get { return m_MacAddress; }
            set
            {
                m_MacAddress = value;
                OnPropertyChanged(nameof(MacAddress));
            }
        }
        public bool IsInstallingCustomApp
        {
            get { return m_IsInstallingCustomApp; }
            set
            {
                m_IsInstallingCustomApp = value;
                OnPropertyChanged(nameof(IsInstallingCustomApp));
            }
        }
        public Command TakeScreenshotCommand { get; }
        public Command OpenScreenshotsDirectoryCommand { get; }
        public Command RebootCommand { get; }
        public Command SendTechnicalDataCommand { get; }
        public Command InstallCustomApplicationCommand { get; }
        public Command LaunchDeviceConfigurationCommand { get; }
        public Command DeleteEvbevanDataCommand { get; }
        public Command InitializeKioskModeCommand { get; }
        public ApplicationManager AppManager { get; }
        public ApplicationDataManager AppDataManager { get; }
        public ScreenCopyManager ScreenCopyManager { get; }
        public LogcatManager LogcatManager { get; }

        #endregion Properties

        #region Methods

        #region Constructors

        /// <summary>
        /// The device is stored in the field, not through the Device setter, because the setter
        /// calls RefreshDeviceData, which touches m_RefreshBatteryTimer before that timer exists;
        /// RefreshDeviceData is called explicitly once everything is built.
        /// </summary>
        public AdbDeviceVM(MainWindowVM pMainWindowVM, EvdezaAdbDevice pDevice)
        {
            if(pDevice == null)
            {
                throw new ArgumentNullException(nameof(pDevice));
            }

            MainWindowViewModel = pMainWindowVM;
            m_Device = pDevice;
            m_Killed = false;
            m_AdbProcess = new AdbProcessLauncher();
            m_BatteryStatus = null;
            m_MacAddress = string.Empty;
            m_IsInstallingCustomApp = false;
            TakeScreenshotCommand = new Command(TakeScreenshot);
            OpenScreenshotsDirectoryCommand = new Command(OpenScreenshotsDirectory, CanOpenScreenshotsDirectory);
            RebootCommand = new Command(RebootDevice);
            SendTechnicalDataCommand = new Command(SendTechnicalData);
            InstallCustomApplicationCommand = new Command(InstallCustomApplication);
            LaunchDeviceConfigurationCommand = new Command(LaunchDeviceConfiguration);
            DeleteEvbevanDataCommand = new Command(DeleteEvbevanData);
            InitializeKioskModeCommand = new Command(InitializeKioskMode);
            AppManager = new ApplicationManager(this);
            AppDataManager = new ApplicationDataManager(this);
            ScreenCopyManager = new ScreenCopyManager(this);
            LogcatManager = new LogcatManager(this);
            m_HasSeenScreenshotInfo = false;
            m_RefreshBatteryTimer = new Timer(REFRESH_DEVICE_BATTERY_INTERVAL) { Enabled = false };
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so battery reads run off
            // the UI thread.
            m_RefreshBatteryTimer.Elapsed += (sender, args) => UpdateBatteryStatus();

            RefreshDeviceData(true);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Each dialog helper forwards to the main window unless the device is killed; then it
        /// shows nothing and returns a neutral result, OK here.
        /// </summary>
        public MessageBoxResult ShowInformation(string pMessage, string pAdvancedDescription = null)
        {
            if(Killed)
            {
                return MessageBoxResult.OK;
            }
            return MainWindowViewModel.ShowInformation(pMessage, pAdvancedDescription);
        }
        public MessageBoxResult ShowWarning(string pMessage, string pAdvancedDescription = null)
        {
            if(Killed)
            {
                return MessageBoxResult.OK;
            }
            return MainWindowViewModel.ShowWarning(pMessage, pAdvancedDescription);
        }
        public MessageBoxResult ShowError(string pMessage, string pAdvancedDescription = null)
        {
            if(Killed)
            {
                return MessageBoxResult.OK;
            }
            return MainWindowViewModel.ShowError(pMessage, pAdvancedDescription);
        }
        /// <summary>
        /// A killed device answers No, so every confirmation-gated action silently does nothing
        /// after KillDevice.
        /// </summary>
        public MessageBoxResult ShowYesNo(string pMessage, string pAdvancedDescription = null)
        {
            if(Killed)
            {
                return MessageBoxResult.No;
            }
            return MainWindowViewModel.ShowYesNo(pMessage, pAdvancedDescription);
        }
        /// <summary>
        /// Idempotent: a second call returns early, so OnKilled is raised at most once per
        /// instance.
        /// </summary>
        public void KillDevice()
        {
            if(Killed)
            {
                return;
            }
            // Setting Killed first makes any completion delegate still pending return early or
            // suppress its dialogs.
            Killed = true;
            m_RefreshBatteryTimer.Enabled = false;
            m_RefreshBatteryTimer.Dispose();
            m_AdbProcess.KillRemainingProcesses();
            RaiseOnKilled();
        }

        private void UpdateBatteryStatus()
        {
            // A null reading from ADB becomes a zeroed status object, so BatteryStatus is never
            // reset to null by a poll.
            BatteryStatus = m_AdbProcess.GetBatteryStatus(Device) ?? new AdbDeviceBatteryStatus(0, 0, false);
        }

        public void NotifyDataUpdate()
        {
            RaiseOnDataNeedsUpdate();
        }

        /// <summary>
        /// Runs an arbitrary ADB command on this device and returns the response without checking
        /// it; callers decide whether to call ThrowIfError.
        /// </summary>
        public ProcessResponse LaunchCustomAdbCommand(string pCommand)
        {
            return m_AdbProcess.GetNewProcessResponse(m_AdbProcess.GetCommandForDevice(Device, pCommand));
        }

        /// <summary>
        /// Runs the Pico setup commands in sequence and ignores each result, so one failed command
        /// does not stop the ones after it; it ends by pushing a local key configuration file into
        /// the device's temporary directory.
        /// </summary>
        private void LaunchPicoCustomInitCommands()
        {
            LaunchCustomAdbCommand("shell setprop persist.pvr.reset_mode 0");
            LaunchCustomAdbCommand("shell setprop persist.pvr.config.eyebuffer_width 1600");
            LaunchCustomAdbCommand("shell setprop persist.pvr.config.eyebuffer_height 1600");
            LaunchCustomAdbCommand("shell setprop persist.pxr.3dof.freedom.calibration 0");
            LaunchCustomAdbCommand("shell setprop persist.pvr.config.target_fps -1");
            LaunchCustomAdbCommand("shell setprop persist.accept.systemupdates 0");
            LaunchCustomAdbCommand("shell setprop persist.pvrpermission.autogrant 1");
            LaunchCustomAdbCommand("shell setprop persist.pvr.show.adb_confirm 0");
            LaunchCustomAdbCommand("shell setprop persist.pvr.charge.policy 3");
            LaunchCustomAdbCommand("shell ime disable com.sohu.inputmethod.sogou.car/.CrossSogouIME");
            m_AdbProcess.CopyToDevice(Device, Path.Combine("ExternalFiles", "Pico", "SystemKeyConfig.prop"), "data/local/tmp");
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// When pIsInitialization is true, battery and MAC data are read and Pico devices get their
        /// setup commands; when false, only the completion steps run, which clears IsBusy, notifies
        /// listeners and restarts the battery timer.
        /// </summary>
        private void RefreshDeviceData(bool pIsInitialization)
        {
            // A non-operational device stops the battery poll and returns before IsBusy is set, so
            // nothing is started in the background.
            if(!IsOperational)
            {
                m_RefreshBatteryTimer.Enabled = false;
                return;
            }
            IsBusy = true;
            BackgroundWorkerkHelper.StartNew
            (
                delegate (object pSender, DoWorkEventArgs pArgs)
                {
                    if(pIsInitialization)
                    {
                        UpdateBatteryStatus();
                        MacAddress = m_AdbProcess.GetMacAddress(Device);
                        if(Device.Type == EvdezaAdbDeviceType.Pico)
                        {
                            LaunchPicoCustomInitCommands();
                        }
                    }
                },
                delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                {
                    // A device killed while the work ran gets no further updates, and IsBusy is
                    // left as it was.
                    if(Killed)
                    {
                        return;
                    }
                    IsBusy = false;
                    if(pIsInitialization)
                    {
                        RaiseOnInitialization();
                    }
                    NotifyDataUpdate();
                    // The battery timer is enabled only here, after the first data read has
                    // completed.
                    m_RefreshBatteryTimer.Enabled = true;
                    // The clipboard copy command is re-evaluated because its availability may
                    // depend on the data just loaded.
                    ClipboardHelper.CopyCommand.NotifyCanExecuteChanged();
                }
            );
        }

        /// <summary>
        /// Throws on null and ignores the same instance; any other value is wrapped in a new
        /// EvdezaAdbDevice, and assigning it through the Device setter reruns the initialization.
        /// </summary>
        public void UpdateDevice(AdbDevice pNewDevice)
        {
            if(pNewDevice == null)
            {
                throw new ArgumentNullException(nameof(pNewDevice));
            }
            if(Device == pNewDevice)
            {
                return;
            }
            Device = new EvdezaAdbDevice(pNewDevice);
        }

        /// <summary>
        /// Capture runs in three ADB steps, each checked with ThrowIfError: screenshot to a headset
        /// path, pull to the per-device local directory, then delete on the headset, so a failure
        /// skips the later steps.
        /// </summary>
        private void TakeScreenshot()
        {
            BackgroundWorkerkHelper.StartNew
            (
                delegate (object pSender, DoWorkEventArgs pArgs)
                {
                    // The file name carries the time down to hundredths of a second, so two
                    // captures in the same second still get different names.
                    string lFileName = $"Evdeza_{DateTime.Now:yyyyMMddHHmmssff}.png";
                    string lHeadsetFilePath = Path.Combine(AppDirectories.HeadsetScreenshotsDirectory, lFileName);
                    string lFinalFilePath = Path.Combine(AppDirectories.GetScreenshotsDirectoryForDevice(Device), lFileName);
                    m_AdbProcess.CreateDirectoryHierarchy(Device, Path.GetDirectoryName(lHeadsetFilePath));
                    m_AdbProcess.TakeScreenshot(Device, lHeadsetFilePath).ThrowIfError();
                    m_AdbProcess.CopyFromDevice(Device, lHeadsetFilePath, lFinalFilePath).ThrowIfError();
                    m_AdbProcess.DeleteFile(this.Device, lHeadsetFilePath).ThrowIfError();
                },
                delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                {
                    // Errors from any of the three steps arrive here and are shown with the
                    // exception message as the detail.
                    if(pArgs.Error != null)
                    {
                        ShowError(Texts.MSG_TAKE_SCREENSHOT_ERROR, pArgs.Error.Message);
                    }

                    // Taking a screenshot can create the local screenshot directory, so the
                    // open-directory command must re-check CanOpenScreenshotsDirectory.
                    OpenScreenshotsDirectoryCommand.NotifyCanExecuteChanged();
                }
            );
            // The info message is shown once per instance, right after the capture is started, and
            // does not wait for it to finish.
            if(!m_HasSeenScreenshotInfo)
            {
                m_HasSeenScreenshotInfo = true;
                ShowInformation(string.Format(Texts.MSG_TAKE_SCREENSHOT_INFO_FORMAT, new DirectoryInfo(AppDirectories.TempHeadsetsDataRoot).FullName));
            }
        }
        /// <summary>
        /// Gates the open-directory command, which stays disabled until this device's screenshot
        /// folder exists on disk.
        /// </summary>
        private bool CanOpenScreenshotsDirectory()
        {
            return Directory.Exists(AppDirectories.GetScreenshotsDirectoryForDevice(Device));
        }
        private void OpenScreenshotsDirectory()
        {
            try
            {
                App.OpenDirectory(AppDirectories.GetScreenshotsDirectoryForDevice(Device));
            }
            catch(Exception lException)
            {
                ShowError(Texts.MSG_OPEN_SCREENSHOTS_DIRECTORY_ERROR, lException.Message);
            }
        }
        private void RebootDevice()
        {
            RebootDevice(true);
        }
        /// <summary>
        /// Completion always kills the view model, whether or not the reboot command succeeded;
        /// with pShowConfirmation false the user is not asked first.
        /// </summary>
        public void RebootDevice(bool pShowConfirmation)
        {
            if(pShowConfirmation)
            {
                if(ShowYesNo(Texts.MSG_REBOOT_CONFIRM) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            IsBusy = true;
            BackgroundWorkerkHelper.StartNew
            (
                delegate (object pSender, DoWorkEventArgs pArgs)
                {
                    m_AdbProcess.RebootDevice(Device);
                },
                delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                {
                    KillDevice();
                }
            );
        }
        /// <summary>
        /// Sorts file names in descending order and keeps the first pMaxFilesCount, so names that
        /// begin with a sortable timestamp give the newest files; for Log_a to Log_d with a count
        /// of 3, Log_d, Log_c and Log_b are copied.
        /// </summary>
        private void CopyLastFiles(string pSourceDirectory, string pDestinationDirectory, int pMaxFilesCount, Func<FileInfo, bool> pFilter)
        {
            if(!Directory.Exists(pSourceDirectory))
            {
                return;
            }

            // A null filter accepts every file, and a count of zero or below is treated as 1, so
            // at least one matching file is copied when any exists.
            FileInfo[] lFilesToCopy =   Directory
                                        .GetFiles(pSourceDirectory)
                                        .Select(x => new FileInfo(x))
                                        .Where(pFilter ?? (x => true))
                                        .OrderByDescending(x => x.Name)
                                        .Take(pMaxFilesCount > 0 ? pMaxFilesCount : 1)
                                        .ToArray();

            foreach(FileInfo lFileToCopy in lFilesToCopy)
            {
                // File.Copy without overwrite throws if the destination file exists, which would
                // fail the whole technical data send.
                File.Copy(lFileToCopy.FullName, Path.Combine(pDestinationDirectory, lFileToCopy.Name));
            }
        }
        /// <summary>
        /// After a confirmation, collects recent local logs, headset log files and a fresh logcat
        /// dump into a temporary folder, zips it, uploads the zip, and deletes both the folder and
        /// the zip whatever the outcome.
        /// </summary>
        private void SendTechnicalData()
        {
            if(ShowYesNo(Texts.MSG_SEND_DATA_CONFIRM) != MessageBoxResult.Yes)
            {
                return;
            }

            IsBusy = true;

            BackgroundWorkerkHelper.StartNew
            (
                delegate (object pSender, DoWorkEventArgs pArgs)
                {
                    string lTempDirectoryPath = Path.Combine(   AppDirectories.GetTempFilesDirectoryForDevice(Device),
                                                                $"Data_{Device.Serial}_{DateTime.Now:yyyyMMddHHmmss}");
                    // The zip sits beside the temporary folder rather than inside it, so
                    // CreateFromDirectory does not try to include its own output.
                    string lZipFilePath = lTempDirectoryPath + ".zip";
                    FileInfo lZipFile = new FileInfo(lZipFilePath);
                    AppDirectories.CreateIfNecessary(lTempDirectoryPath);
                    try
                    {
                        //Any file associated with evbevan
                        CopyLastFiles(AppDirectories.EvbevanLogsRoot, lTempDirectoryPath, 3, x => x.Name.StartsWith("Log_", StringComparison.OrdinalIgnoreCase));
                        CopyLastFiles(AppDirectories.EvbevanLogsRoot, lTempDirectoryPath, 3, x => x.Name.StartsWith("Crash_", StringComparison.OrdinalIgnoreCase));

                        //Headset app files
                        (string /*Source*/, string /*Destination*/)[] lFilesToCopy =
                        {
                            (Path.Combine(AppDirectories.GetHeadsetEvdezaAppDirectory(Device), "files", "LogSav.txt"), "LogSav.txt"),
                            (Path.Combine(AppDirectories.GetHeadsetEvdezaAppDirectory(Device), "files", "LogSav_Archive.txt"), "LogSav_Archive.txt"),
                            (Path.Combine(AppDirectories.GetHeadsetEvdezaAppDirectory(Device), "files", "Logs", "Logs.txt"), "AppLogs.txt"),
                            (Path.Combine(AppDirectories.GetHeadsetEvdezaAppDirectory(Device), "files", "Logs", "Logs_Sent.txt"), "AppLogs_Sent.txt"),

                            (Path.Combine(AppDirectories.HeadsetDataRoot, "Logs", "Logs.txt"), "HeadsetLogs.txt"),
                            (Path.Combine(AppDirectories.HeadsetDataRoot, "Logs", "Logs_Sent.txt"), "HeadsetLogs_Sent.txt"),
                        };
                        // Headset file copies are not checked, so missing log files on the device
                        // are skipped without failing the send.
                        foreach((string lFileToCopyFrom, string lFileToCopyName) in lFilesToCopy)
                        {
                            m_AdbProcess.CopyFromDevice(Device, lFileToCopyFrom, Path.Combine(lTempDirectoryPath, lFileToCopyName));
                        }

                        //New headset logs file
                        string lHeadsetLogFileName = $"Logcat_{DateTime.Now:yyyyMMddHHmmssff}.log";
                        string lHeadsetLogFilePath = Path.Combine(AppDirectories.HeadsetDataRoot, lHeadsetLogFileName);
                        string lDestinationLogFilePath = Path.Combine(lTempDirectoryPath, "Logcat.log");

                        //Transfer
                        m_AdbProcess.WakeUp(Device);
                        m_AdbProcess.CreateDirectoryHierarchy(Device, AppDirectories.HeadsetDataRoot);
                        m_AdbProcess.DumpLogcat(Device, lHeadsetLogFilePath, AdbLogcatLevel.Verbose, LOGCAT_FILTER_UNITY).ThrowIfError();
                        m_AdbProcess.CopyFromDevice(Device, lHeadsetLogFilePath, lDestinationLogFilePath).ThrowIfError();
                        // Removing the dump from the headset is not checked, so a leftover file
                        // there does not fail the send.
                        m_AdbProcess.DeleteFile(Device, lHeadsetLogFilePath);
                        // With includeBaseDirectory true, all entries in the archive sit under the
                        // temporary folder's name.
                        ZipFile.CreateFromDirectory(lTempDirectoryPath, lZipFile.FullName, CompressionLevel.Optimal, true);

                        //Upload
                        lZipFile.Refresh();
                        ApplicationDataUpdater.UploadFile(lZipFile);
                    }
                    finally
                    {
                        // Runs on success and on failure alike, so no temporary folder or zip is
                        // left locally after a send.
                        if(Directory.Exists(lTempDirectoryPath))
                        {
                            AppDirectories.DeleteDirectory(lTempDirectoryPath);
                        }
                        lZipFile.Refresh();
                        if(lZipFile.Exists)
                        {
                            File.Delete(lZipFile.FullName);
                        }
                    }
                },
                delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                {
                    if(pArgs.Error != null)
                    {
                        ShowError(Texts.MSG_SEND_DATA_ERROR, pArgs.Error.Message);
                    }
                    else
                    {
                        ShowInformation(Texts.MSG_SEND_DATA_SUCCESS);
                    }
                    // IsBusy is cleared after the result dialog in both cases.
                    IsBusy = false;
                }
            );
        }
        /// <summary>
        /// Cancelling the file dialog leaves the view model untouched; only a confirmed .apk
        /// selection starts the background install.
        /// </summary>
        private void InstallCustomApplication()
        {
            OpenFileDialog lApkFileDialog = new OpenFileDialog
            {
                Title = Texts.L_APP_TITLE,
                Multiselect = false,
                Filter = Texts.L_APK_FILES_FILTER + "|*.apk",
            };
            bool? lDialogResult = lApkFileDialog.ShowDialog();
            if(lDialogResult == true)
            {
                string lFilePath = lApkFileDialog.FileName;
                IsBusy = true;
                IsInstallingCustomApp = true;
                BackgroundWorkerkHelper.StartNew
                (
                    delegate (object pSender, DoWorkEventArgs pArgs)
                    {
                        // A failed install throws through ThrowIfError so the completion delegate
                        // shows the error message.
                        m_AdbProcess.InstallApplication(Device, lFilePath, true).ThrowIfError();
                    },
                    delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                    {
                        if(pArgs.Error != null)
                        {
                            ShowError(Texts.MSG_INSTALL_ERROR, pArgs.Error.Message);
                        }
                        else
                        {
                            ShowInformation(Texts.MSG_INSTALL_SUCCESS);
                        }
                        IsInstallingCustomApp = false;
                        // IsBusy is not cleared here; RefreshDeviceData(false) clears it in its
                        // own completion and re-notifies listeners.
                        RefreshDeviceData(false);
                    }
                );
            }
        }

        /// <summary>
        /// Opens the device's settings screen over ADB for the two known device types; other types
        /// launch nothing but still get the screen-share prompt.
        /// </summary>
        private void LaunchDeviceConfiguration()
        {
            IsBusy = true;
            BackgroundWorkerkHelper.StartNew
            (
                delegate (object pSender, DoWorkEventArgs pArgs)
                {
                    switch(Device.Type)
                    {
                        case EvdezaAdbDeviceType.Pico:
                            LaunchCustomAdbCommand("shell \"am start -n com.picovr.settings/com.picovr.vrsettingslib.UnityActivity\"");
                            break;
                        case EvdezaAdbDeviceType.OculusGo:
                            LaunchCustomAdbCommand("shell \"am start -a android.settings.SETTINGS\"");
                            break;
                    }
                },
                delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                {
                    // Answering Yes raises OnRequestConfigurationScreen so the owner can show the
                    // device screen while it is being configured.
                    if(ShowYesNo(Texts.MSG_CONFIG_SHARE_SCREEN_CONFIRM) == MessageBoxResult.Yes)
                    {
                        RaiseOnRequestConfigurationScreen();
                    }
                    IsBusy = false;
                }
            );
        }
        /// <summary>
        /// After confirmation, deletes the data through EvbevanData, shows any error, and kills the
        /// view model in both cases.
        /// </summary>
        private void DeleteEvbevanData()
        {
            if(ShowYesNo(Texts.MSG_DELETE_EVBEVAN_DATA_CONFIRM) != MessageBoxResult.Yes)
            {
                return;
            }

            IsBusy = true;
            BackgroundWorkerkHelper.StartNew
            (
                delegate (object pSender, DoWorkEventArgs pArgs)
                {
                    EvbevanData.Delete(m_AdbProcess, Device);
                },
                delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                {
                    if(pArgs.Error != null)
                    {
                        ShowError(Texts.MSG_DELETE_EVBEVAN_DATA_ERROR, pArgs.Error.Message);
                    }
                    KillDevice();
                }
            );
        }

        /// <summary>
        /// Sets the Pico home override property; on success it reboots without a second prompt, and
        /// IsBusy stays set because the reboot ends in KillDevice.
        /// </summary>
        private void InitializeKioskMode()
        {
            if(ShowYesNo(Texts.MSG_INIT_KIOSK_MODE_PICO_CONFIRM) != MessageBoxResult.Yes)
            {
                return;
            }

            IsBusy = true;
            BackgroundWorkerkHelper.StartNew
            (
                delegate (object pSender, DoWorkEventArgs pArgs)
                {
                    LaunchCustomAdbCommand("shell setprop persist.pxr.force.home fr.evdeza.pico,com.unity3d.player.UnityPlayerNativeActivityPico").ThrowIfError();
                },
                delegate (object pSender, RunWorkerCompletedEventArgs pArgs)
                {
                    if(pArgs.Error != null)
                    {
                        ShowError(Texts.MSG_INIT_KIOSK_MODE_PICO_ERROR, pArgs.Error.Message);
                        // Only the error path clears IsBusy, since the device stays alive when no
                        // reboot follows.
                        IsBusy = false;
                        return;
                    }
                    RebootDevice(false);
                }
            );
        }

        #endregion Private Methods

        #endregion Methods
    }
}
